/*
 * Base for grid view models that show a list of items with a template Dummy row, track selected
 * cells and rows, and support reordering and dropping data by drag and drop. Subclasses supply
 * ItemsList and the add, delete and reorder rules. External drops are handed to IDropValidation,
 * which the subclass must implement for them to work. Deleting runs DeleteElement and then the
 * AfterDeleteElement hook for each selected item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace IECConfig.ViewModels
{
	public abstract class IECDataGridVM : IECDataViewModel, IDropTarget
	{
		public event EventHandler RefreshRow;

		public Dummy Dummy { get; protected set; }

		public IList SelectedGridCells { get; set; }

		public IList SelectedGridRows { get; set; }

		private bool dummyVisible = true;

		public bool DummyVisible { get { return dummyVisible; } protected set { dummyVisible = value; } }

		public abstract IList ItemsList { get; }

		#region IDropTarget

		public virtual void DragOver(IDropInfo dropInfo)
		{
			if (dropInfo.DragInfo == null)
			{
				return;
			}
			var sourceItem = dropInfo.DragInfo.Data;
			if (sourceItem == null)
			{
				return;
			}
			// internal drag (up-down)
			if (sourceItem is IECItemVM) 
			{
				dropInfo.Effects = DragDropEffects.Move;
				dropInfo.DropTargetAdorner = CanReorderItems ? DropTargetAdorners.Insert : null;
			}
			// global drag from GooseSubscriberTree
			else if (((IDropValidation)this).ValidateDragValues(sourceItem))
			{
				// Reaching here means the subclass's IDropValidation accepted the data; the cast
				// above throws if the subclass does not implement it, which IsDropTarget reports.
				dropInfo.Effects = DragDropEffects.Copy;
				dropInfo.DropTargetAdorner = CanReorderItems ? DropTargetAdorners.Insert : null;
			}
		}

		public virtual void Drop(IDropInfo dropInfo)
		{
			var targetItem = dropInfo.TargetItem as IECItemVM;
			// With no target item, the drop appends at the end.
			int insertIndex = ItemsList.Count;
			if (targetItem != null)
			{
				// dragging up or down?
				int insertOffset = dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem ? 0 : 1;
				insertIndex = ItemsList.IndexOf(targetItem) + insertOffset;
			}
			// internal drag (up-down)
			if (dropInfo.DragInfo.Data is IECItemVM) 
			{	
				var sourceItem = dropInfo.DragInfo.Data as IECItemVM;
				if (sourceItem != null && targetItem != sourceItem)
				{
					// Removing the source first shifts later indices down by one. Example: in
					// [A,B,C,D], dropping A after C gives index 3, reduced to 2, so the result is
					// [B,C,A,D].
					if (insertIndex > ItemsList.IndexOf(sourceItem))
					{
						insertIndex--;
					}
					ItemsList.Remove(sourceItem);
				
					ItemsList.Insert(insertIndex, sourceItem);
				}
			}
			// global drag from GooseSubscriberTree
			else 
			{
				((IDropValidation)this).ApplyDragValues(insertIndex, dropInfo.DragInfo.Data);
			}
		}

		#endregion

		protected IECDataGridVM()
		{
		}


		public void OnRefreshRow(IECItemVM item)
		{
			if (RefreshRow != null)
			{
				RefreshRow(item, EventArgs.Empty);
			}
		}

		public string GetNewInstance()
		{
			// Example: with 4 items this returns "05"; beyond 99 items the number simply has more
			// digits.
			return (ItemsList.Count + 1).ToString("D2");
		}

		public string GetNewInstance(IEnumerable<string> usedNames, string name, int offSet = 0)
		{
			string newInstance = name + (ItemsList.Count + 1 + offSet).ToString("D2");
			// Steps the number up until the name is unused; for example, name "X" with 4 items and
			// "X05" taken gives "X06".
			while (usedNames.Contains(newInstance))
			{
				offSet++;
				newInstance = name + (ItemsList.Count + 1 + offSet).ToString("D2");
			}
			return newInstance;
		}

		public virtual bool CanAddItems => false;

		public virtual bool CanUserAddRows => false;
		public abstract bool CanDeleteItems { get; }
		public abstract bool CanReorderItems { get; }
		public bool IsDropTarget => this is IDropValidation;

		#region Commands

		public ICommand AddItemCommand => new DelegateCommand(AddElements);

		public virtual void AddElements()
		{
		}

		public ICommand DeleteElementsCommand => new DelegateCommand(DeleteElements, CanExecuteDeleteElements);

		protected virtual void DeleteElements()
		{
			// A copy of the selection is taken so the loop does not enumerate SelectedGridRows
			// while deletions may change it.
			foreach (var item in SelectedGridRows.OfType<IECItemVM>().ToList())
			{
				DeleteElement(item);
			}
		}

		public virtual void DeleteElement(IECItemVM item)
		{
			ItemsList.Remove(item);
			AfterDeleteElement(item);
		}

		public virtual void AfterDeleteElement(IECItemVM item)
		{
			
		}

		private bool CanExecuteDeleteElements()
		{
			var selected = SelectedGridRows;
			if (selected == null || selected.Count == 0)
			{
				return false;
			}
			return true;
		}
		#endregion
	}
}
