/*
 * Presents a resource group as a list of group view models, plus a dummy item whose attribute
 * values the user fills in before adding a real item. StereotypedGroup builds its groups from the
 * model's visible groups, selects the first one, and creates the dummy under that group or under
 * itself. Changing SelectedGroup marks this group as selected in its SuperGroup parent, moves the
 * dummy and its model under the new group, and rechecks constraints. DummyItemVM builds a new item
 * from its type and makes every attribute's value change recheck the failing constraints, and
 * CanAddItem reads the results.
 */
using ContinuousLinq;
using IEDFeatures.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Varios;


namespace IEDFeatures.ViewModels
{
	public class StereotypedGroup : CustomViewModelBase, IDummyManager
	{
		readonly string _name;
		readonly ReadOnlyContinuousCollection<RsGroupVM> _groups;
		DummyItemVM _dummyItem;
		RsGroupVM _selectedGroup;
		IList<ItemVM> _selectedItems;
		public bool AllowGroupAdd;

		public StereotypedGroup(string name, ResourceGroup resourceGroup, string groupId, CustomViewModelBase parent)
		{
			_name = name;
			_parent = parent;
			this._model = resourceGroup;
			// Group adding is allowed only when every visible group is shown; a groupId limits the
			// list to groups with that id.
			AllowGroupAdd = groupId == null;

			// Only the unfiltered list is sorted by Order.
			if (groupId == null)
				this._groups = from gr in resourceGroup.Groups where gr.Show orderby gr.Order select new RsGroupVM(gr, this);
			else
				_groups = from gr in resourceGroup.Groups where gr.Id == groupId && gr.Show select new RsGroupVM(gr, this);

			Children = _groups;
			// With exactly one group, that group is expanded at once; with none, the selection
			// stays null and CreateDummy parents the dummy to this view model.
			if (Groups.Count > 0)
			{
				// The field is set directly rather than through SelectedGroup, so Select and dummy
				// reparenting do not run before the dummy exists.
				_selectedGroup = Groups[0];
				if (Groups.Count == 1)
					_selectedGroup.IsExpanded = true;
			}

			CreateDummy();
		}

		public ContinuousLinq.ReadOnlyContinuousCollection<RsGroupVM> Groups
		{
			get
			{
				return _groups;
			}
		}

		public bool CanReorderGroups
		{
			get
			{
				// This is true for an empty group list, because All returns true on an empty
				// sequence.
				return Groups.All(gr => gr.Model.HasOrder);
			}
		}
		public override string Name { get { return _name; } }

		public DummyItemVM DummyItem
		{
			get
			{
				return _dummyItem;
			}
			set
			{
				_dummyItem = value;
				OnPropertyChanged("DummyItem");
			}
		}

		public RsGroupVM SelectedGroup
		{
			get
			{
				return _selectedGroup;
			}
			set
			{
				// Assigning the same instance again changes nothing and raises no notification.
				if (!ReferenceEquals(value, _selectedGroup))
				{
					_selectedGroup = value;
					Select();
					if (DummyItem != null)
					{
						DummyItem.Parent = _selectedGroup;
						// The model parent follows the view model parent so constraint checks run
						// against the new group; a null selection clears it.
						DummyItem.Model.Parent = _selectedGroup == null ? null : _selectedGroup.Model;
						DummyItem.CheckConstraintsOnDummy();
					}
					OnPropertyChanged("SelectedGroup");

				}
			}
		}
		public IList<ItemVM> SelectedItems
		{
			get
			{
				return _selectedItems;
			}
			set
			{
				_selectedItems = value;
				OnPropertyChanged("SelectedItems");
			}
		}
		public IList<CustomViewModelBase> SelectedChildren
		{
			get
			{
				if (SelectedGroup != null)
					return SelectedGroup.SelectedChildren;
				else
					return null;
			}
		}

		public ICommand SetSelectedRsGroupVMCommand
		{
			get
			{
				return new SimpleCommand()
				{
					ExecuteDelegate = (object element) => {
						SelectedGroup = (RsGroupVM)element;
					}
				};
			}
		}

		public ICommand ExpandRsGroupsCommand
		{
			get
			{
				return new DelegateCommand<bool>((bool action) =>
				{
					VMOperations.ExpandCollapseChildren<RsGroupVM>(this, action);
				});
			}
		}

		public ICommand AddGroupCommand
		{
			get	{ return new DelegateCommand(() =>
				{
					// AddDataUnit may return null, in which case nothing is marked; otherwise the
					// last entry of Groups is made description-editable.
					Cymemex.Common.ICFDataManager.Models.DataUnit addedGroup = Cymemex.Common.ICFDataManager.Operators.DataOperators.AddDataUnit(Model);
					if (addedGroup != null)
					{
						addedGroup._userdata = "true";
						Groups.Last().DescIsRO = false;
					}
				}, CanExecuteAddGroup);}
		}
		bool CanExecuteAddGroup() { return Editable && AllowGroupAdd; }

		public bool CanAddItem()
		{
			// Adding needs a selected group, a dummy, an editable group, and nested attributes
			// that pass CheckAttribs.
			if (VMOperations.IsNull(SelectedGroup))
				return false;

			if (DummyItem == null)
				return false;

			AttributeVM[] atts = DummyItem.GetAllChildrenDeep().OfType<AttributeVM>().ToArray();
			return SelectedGroup.Editable && VMOperations.CheckAttribs(atts);
		}

		public void CreateDummy()
		{
			ResourceGroup g = (ResourceGroup)this._model;
			ResourceGroupType resGroupType = (ResourceGroupType)g.ModelType();

			if (resGroupType == null)  // rsGroup is not structured
				return;

			RsGroupType groupTypeDummyItemType;
			// If allowed types exist, the first group type's stereotype model is used; otherwise
			// the first existing group's type is used, which requires at least one group.
			if (resGroupType.AllowedTypes.Count() != 0)
				groupTypeDummyItemType = (RsGroupType)resGroupType._rsGroupTypes.First().StereotypeModel;  // there may be multiple types (at a given level)
			else
				groupTypeDummyItemType = (RsGroupType)g.Groups[0].ModelType();

			// Only the first allowed type is used; if it is not an ItemType, dummyItemType is
			// null.
			IDataType itypeFromGroupType = groupTypeDummyItemType.AllowedTypes.First();
			ItemType dummyItemType = itypeFromGroupType as ItemType;
			// At construction the first group is already selected when one exists, so the dummy
			// starts under it.
			var rsGroupVM = (SelectedGroup == null) ? this : (CustomViewModelBase)SelectedGroup;
			DummyItem = new DummyItemVM(dummyItemType, rsGroupVM);

		}

		public void ResetDummy()
		{
			DummyItem.Model.SetChildrenAttribsValueToDefaultValue();
		}

		public void Select()
		{
			IsSelected = true;
			((SuperGroup)Parent).SelectedStereoGroup = this;
		}
	}

	public class DummyItemVM : ItemVM  
	{
		readonly List<PropertyObserver<AttributeVM>> _dummyAttribsValueChangeObserver = new List<PropertyObserver<AttributeVM>>();

		public DummyItemVM(ItemType dummyItemType, CustomViewModelBase parent)
		{			
			this._parent = parent;
			DataUnit pm = parent == null ? null : parent.Model;
			Item dummyIt = DataOperators.NewDataUnit(pm, dummyItemType, null, null, DataSource.ICF) as Item;
			// The dummy is built under the parent's model, or under none when parent is null, and
			// its Id is cleared.
			dummyIt.Id = null;

			List<DataUnit> children = dummyIt.GetAllChildrenDeep().ToList();

			foreach (Attrib at in children.OfType<Attrib>())  
			{
				at.ValueCorrectionEnabled = false;   
				if (at.Config == "Auto" && !string.IsNullOrEmpty(at.DefaultValue) && ((Attrib)at.StructuredStereotypeModel())._defaultValue != null)
				{
					at._value = at.DefaultValue;   // its CanValueBeCorrected is false so it doesnt set its value to _defaultValue if it is null;
				}
			}

			children.ForEach(child => 
			{
				// Every nested unit treats the dummy item as its top-most parent.
				child.TopMostParent = dummyIt;
			});
		
			this.Populate(dummyIt);

// Check dummy items to enable or disable the add button.
			// I don't know why but the binding in the view happens to work on the first TextBox is deseable and if deseable then 
			//   enables it but it doesn't on the second TextBox so we must subscribe to every AttributeVM Value change
			foreach(AttributeVM at in GetAllChildrenDeep().OfType<AttributeVM>())
			{
				
				at.CanBeInModeAuto = true;
				var obs = new PropertyObserver<AttributeVM>(at).RegisterHandler(
					att => att.Value, (AttributeVM att) => {
						CheckConstraintsOnDummy(true);
					}
				);
				// Observers are kept in this list so they stay referenced for the dummy's
				// lifetime.
				_dummyAttribsValueChangeObserver.Add(obs);
			}

			ChangeProperty("CanUndoRedo", false);   // we do not have to set its value in the engine
		}

		public void CheckConstraintsOnDummy(bool checkOnlyKOs = false)  // checkOnlyKOs: we only need to check constraints KO (to enable add button)
		{
			IEnumerable<Attrib> atts = Model.GetAllChildrenDeep().OfType<Attrib>();

			// With checkOnlyKOs, attributes already passing are skipped; the filter is evaluated
			// only when ForEach runs.
			if (checkOnlyKOs)
				atts = atts.Where(at => !at.ConstraintsOK);

			atts.ForEach(attrib =>		// otherwise it does not check the constraints
			{
				attrib.CheckConstraints();
			});
		}
	}
}
