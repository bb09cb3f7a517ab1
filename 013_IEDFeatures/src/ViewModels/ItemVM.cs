/*
 * Wraps a model Item, exposing its four attribute kinds as ContinuousLinq projections and merging
 * them into one children sequence plus a name lookup. The public constructor calls Populate at
 * once; the protected one lets a subclass call Populate later, and a later call rebuilds every
 * projection for the new item.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;

namespace IEDFeatures.ViewModels
{
	public class ItemVM : CustomViewModelBase
	{
		protected ItemVM() { }

		public ItemVM(Item item, CustomViewModelBase parent = null)
		{
			_parent = parent;
			Populate(item);
		}

		public ReadOnlyContinuousCollection<AttributeVM> Attributes { get; private set; }
		public ReadOnlyContinuousCollection<ComplexAttributeVM> ComplexAttributes { get; private set; }
		public ReadOnlyContinuousCollection<ListComplexAttributeVM> ListComplexAttributes { get; private set; }
		public ReadOnlyContinuousCollection<DynamicListComplexAttributeVM> DynamicListComplexAttributes { get; private set; }
		public Dictionary<string, AttributeVM> AttributesDictionary
		{
			get
			{
				// Built anew on each read; ToDictionary throws if two attributes share a name.
				return Attributes.ToDictionary(at => at.Name);
			}
		}
		public Dictionary<string, CustomViewModelBase> ChildrenDictionary { get; private set; }
		internal void Populate(Item item)
		{
			_model = item;
			Attributes = item.Attributes.Select(attrib => new AttributeVM(attrib, this, true));
			ComplexAttributes = item.ComplexAttributes.Select(cattrib => new ComplexAttributeVM(cattrib, this));
			ListComplexAttributes = item.ListComplexAttributes.Select(listcattrib => new ListComplexAttributeVM(listcattrib, this));
			DynamicListComplexAttributes = item.DynamicListComplexAttribs.Select(dlistcattrib => new DynamicListComplexAttributeVM(dlistcattrib, this));
			_children = Attributes.Cast<CustomViewModelBase>().Concat(ComplexAttributes).Concat(ListComplexAttributes).Concat(DynamicListComplexAttributes);
			// A snapshot taken when Populate runs, so later changes to the continuous collections
			// are not reflected; a name repeated across any of the four kinds throws.
			ChildrenDictionary = _children.ToDictionary(child => child.Name);
		}
		public AttributeVM AttributeByName(string name)
		{
			// Single throws when no attribute, or more than one, has that name.
			return Attributes.Single(at => at.Name == name);
		}
		public bool IsExpandable
		{
			get { return false; }
		}
		public Thickness Margin { get; internal set; }
	}
}
