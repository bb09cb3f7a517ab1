/*
 * Wraps a model Group as a view-model node whose children are its attribute view models, shown
 * subgroups, items and complex items. Subgroups, items and complex items are ContinuousLinq
 * projections that follow the model collections, and subgroups recurse through GroupVM.
 */
using System.Collections.Generic;
using System.Linq;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
	public class GroupVM : CustomViewModelBase
	{
		List<GroupAttribs> _groupAttributes;
		public GroupVM(Group mgroup, CustomViewModelBase parent)
		{
			_groupAttributes = new List<GroupAttribs>();
			_model = mgroup;
			_parent = parent;
			var ga = new GroupAttribs {
				Attributes = mgroup.Attributes.Select(attrib => new AttributeVM(attrib, this, true)).ToList(),
				ComplexAttributes = mgroup.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this)).ToList(),
				ListComplexAttributes = mgroup.ListComplexAttributes.Select(lcattrib => new ListComplexAttributeVM(lcattrib, this)),
				DynamicListComplexAttributes = mgroup.DynamicListComplexAttributes.Select(dlcattrib => new DynamicListComplexAttributeVM(dlcattrib, this)).ToList()
			};
			// The attribute bundle is listed in GroupAttributes only when it has children, but its
			// Children still feed _children below.
			if (ga.Children.Count() != 0)
				_groupAttributes.Add(ga);

			// Subgroups whose Show is false get no view model.
			_groups = mgroup.Groups.Where(gr => gr.Show).Select(child => new GroupVM(child, this));
			_items = mgroup.Items.Select(item => new ItemVM(item, this));
			_complexitems = mgroup.ComplexItems.Select(citem => new ComplexItemVM(citem, this));
			// Must run after the three assignments above, because Groups, Items and ComplexItems
			// read those fields.
			_children = ga.Children.Concat<CustomViewModelBase>(Groups).Concat(Items).Concat(ComplexItems);
		}
		public ReadOnlyContinuousCollection<ItemVM> Items
		{
			get { return _items; }
		}
		public ReadOnlyContinuousCollection<ComplexItemVM> ComplexItems
		{
			get { return _complexitems; }
		}
		public ReadOnlyContinuousCollection<GroupVM> Groups
		{
			get { return _groups; }
		}
		public List<GroupAttribs> GroupAttributes
		{
			get { return _groupAttributes; }
		}
		ReadOnlyContinuousCollection<GroupVM> _groups;
		ReadOnlyContinuousCollection<ItemVM> _items;
		ReadOnlyContinuousCollection<ComplexItemVM> _complexitems;
	}
}
