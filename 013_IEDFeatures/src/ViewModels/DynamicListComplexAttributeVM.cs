using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// A list of complex attributes that the user lengthens and shortens (AddElementCommand and
    /// DeleteElementCommand of MainViewModel); the entries follow the model's list.
    /// </summary>
    public class DynamicListComplexAttributeVM : CustomViewModelBase
    {
        public DynamicListComplexAttributeVM(DynamicListComplexAttrib dynamicListComplexAttrib, CustomViewModelBase parent)
        {
            _model = dynamicListComplexAttrib;
            _parent = parent;
            ComplexAttributes = dynamicListComplexAttrib.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this));
            _children = ComplexAttributes;
        }

        public ReadOnlyContinuousCollection<ComplexAttributeVM> ComplexAttributes { get; private set; }
    }
}
