using System.Linq;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// A complex attribute: a structure of attributes, complex attributes and lists, shown as a
    /// block of its own. The child collections follow the model's.
    /// </summary>
    public class ComplexAttributeVM : CustomViewModelBase
    {
        public ComplexAttributeVM(ComplexAttrib complexAttrib, CustomViewModelBase parent)
        {
            _model = complexAttrib;
            _parent = parent;
            var attributes = complexAttrib.Attributes.Select(attrib => new AttributeVM(attrib, this, true));
            var complexAttributes = complexAttrib.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this));
            var listComplexAttributes = complexAttrib.ListComplexAttributes.Select(lcattrib => new ListComplexAttributeVM(lcattrib, this));
            var dynamicListComplexAttributes = complexAttrib.DynamicListComplexAttribs.Select(dlcattrib => new DynamicListComplexAttributeVM(dlcattrib, this));
            _children = attributes.Cast<CustomViewModelBase>().Concat(complexAttributes).Concat(listComplexAttributes).Concat(dynamicListComplexAttributes);
        }
    }
}
