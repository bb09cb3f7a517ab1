/*
 * Presents an RsGroup's shown items and tracks what the user selects in a DataGrid, plus whether
 * the group description is read-only. Choosing an item marks this group as its parent's selected
 * group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IEDFeatures.Commands;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
	public class RsGroupVM : CustomViewModelBase
	{
		protected RsGroupVM() { }

		public RsGroupVM(RsGroup mgroup, CustomViewModelBase parent)
		{
			_model = mgroup;
			_parent = parent;
			Items = mgroup.Items.Where(item => item.Show).Select(item => new ItemVM(item, this));
			_children = Items;
		}

		public ReadOnlyContinuousCollection<ItemVM> Items { get; protected set; }

		public IList<ItemVM> SelectedItems
		{
			get { return _selectedItems; }
			set
			{
				_selectedItems = value;
				OnPropertyChanged("SelectedItems");
			}
		}

		public ItemVM SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				// Selecting a non-null item requires the parent to be a StereotypedGroup; setting
				// null leaves the parent's SelectedGroup as it was.
				if(_selectedItem != null)
					((StereotypedGroup)Parent).SelectedGroup = this;
				OnPropertyChanged("SelectedItem");
			}
		}

		public IList<CustomViewModelBase> SelectedChildren
		{
			get { return _selectedChildren; }
			set
			{
				_selectedChildren = value;
				OnPropertyChanged("SelectedChildren");
			}
		}
		public void SetSelectedChildren(object sender, SelectedCellsChangedEventArgs e)
		{
			var dgrid = sender as DataGrid;
			if(dgrid == null)
				return;
			var selChildren = new List<CustomViewModelBase>();
			// A cell counts when its column Tag is a view model and its row is an ItemVM; the row
			// child whose Name matches the tag's Name is collected, or null if none matches. The
			// first cell that does not count is removed from the selection and the method returns,
			// leaving SelectedChildren unchanged.
			foreach(var selcell in dgrid.SelectedCells.Where(cell => cell.Column != null))
			{
				var colTag = selcell.Column.GetValue(FrameworkElement.TagProperty) as CustomViewModelBase;
				if(colTag != null && selcell.Item is ItemVM)
				{
					var itm = ((ItemVM)selcell.Item).Children.SingleOrDefault(tat => tat.Name == colTag.Name);
					selChildren.Add(itm);
				}
				else
				{
					dgrid.SelectedCells.Remove(selcell);
					return;
				}
			}
			SelectedChildren = selChildren;
		}
		public bool DescIsRO
		{
			get { return _descIsRO; }
			set
			{
				_descIsRO = value;
				OnPropertyChanged("DescIsRO");
			}
		}
		public ICommand RenameGroupCommand
		{
			// A new command is made on each read; running it unlocks the description for editing.
			get { return new DelegateCommand(() => DescIsRO = false, CanExecuteRenameGroup); }
		}
		bool CanExecuteRenameGroup()
		{
			// Renaming is allowed unless Userdata is exactly the string "false".
			return Model.Userdata != "false";
		}

		ItemVM _selectedItem;
		IList<ItemVM> _selectedItems;
		IList<CustomViewModelBase> _selectedChildren;
		bool _descIsRO = true;
	}
}
