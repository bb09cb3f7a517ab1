/*
 * Builds the view model of a fixed list of complex attributes. It maps each of the model's four
 * child collections to view models, with this list as their parent, and joins them into _children.
 * A nested list builds its own children the same way, so deeper levels follow through recursion.
 */
using System.Linq;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// A fixed list of complex attributes (with attributes and nested lists of its own). The child
    /// collections follow the model's.
    /// </summary>
    public class ListComplexAttributeVM : CustomViewModelBase
    {
        public ListComplexAttributeVM(ListComplexAttrib listComplexAttrib, CustomViewModelBase parent)
        {
            _model = listComplexAttrib;
            _parent = parent;
            var attributes = listComplexAttrib.Attributes.Select(attrib => new AttributeVM(attrib, this, true));
            var complexAttributes = listComplexAttrib.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this));
            var listComplexAttributes = listComplexAttrib.ListComplexAttributes.Select(lcattrib => new ListComplexAttributeVM(lcattrib, this));
            var dynamicListComplexAttributes = listComplexAttrib.DynamicListComplexAttribs.Select(dlcattrib => new DynamicListComplexAttributeVM(dlcattrib, this));
            // Cast gives the four differently typed sequences a common element type so they can be
            // joined. The join order puts attributes first, then complex attributes, nested lists
            // and dynamic lists.
            _children = attributes.Cast<CustomViewModelBase>().Concat(complexAttributes).Concat(listComplexAttributes).Concat(dynamicListComplexAttributes);
        }
    }
}
