using System.Linq;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// A complex item of a group: its attributes and complex attributes, then its items and
    /// complex items. The child collections follow the model's.
    /// </summary>
    public class ComplexItemVM : CustomViewModelBase
    {
        public ComplexItemVM(ComplexItem complexItem, CustomViewModelBase parent)
        {
            _model = complexItem;
            _parent = parent;
            var attributes = complexItem.Attributes.Select(attrib => new AttributeVM(attrib, this, true));
            var complexAttributes = complexItem.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this));
            var listComplexAttributes = complexItem.ListComplexAttributes.Select(lcattrib => new ListComplexAttributeVM(lcattrib, this));
            var items = complexItem.Items.Select(item => new ItemVM(item, this));
            var complexItems = complexItem.ComplexItems.Select(citem => new ComplexItemVM(citem, this));
            _children = attributes.Cast<CustomViewModelBase>().Concat(complexAttributes).Concat(listComplexAttributes).Concat(items).Concat(complexItems);
        }
    }
}
