/*
 * Holds a template row whose child values can be stamped onto the cells selected in the owning
 * data grid. ReplaceValues groups the selected cells by Desc, finds the template child with the
 * same Desc and runtime type, and copies that child's values into every cell of the group, walking
 * nested children by Desc. The grid comes from ParentDataGrid, and the command is enabled only
 * when that grid is set and has selected cells.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace IECConfig.ViewModels
{
	public class Dummy : IECItemVM
	{
		public IECDataGridVM ParentDataGrid;

		public Dummy(IECDataGridVM dataGridVM = null)
		{
			ParentDataGrid = dataGridVM;
		}

		public Dummy(IECItemVM baseItem, IECDataGridVM dataGridVM = null)
		{
			ParentDataGrid = dataGridVM;

			// The child objects themselves are added, so this row and baseItem share the same
			// instances.
			foreach (IECDataViewModel ch in baseItem.Children)
			{
				Children.Add(ch);
			}	
		}

		public ICommand ReplaceValuesCommand => new DelegateCommand(ReplaceValues, CanExecuteReplaceValues);

		private void ReplaceValues()
		{
			using (new UndoTransaction(MainViewModel.UndoRedo, "ReplaceValues", false))
			{
				// Null cells are dropped, and each group's first cell serves only as the key for
				// finding the matching template child.
				var targets = (ParentDataGrid.SelectedGridCells.Cast<IECDataViewModel>().Where(el => el != null).GroupBy(el => el.Desc));

				foreach (var target in targets)
				{
					var source = target.First();
					var sourceDummy = FindDummyChild(source, Children);

					if (sourceDummy == null)
					{
						continue;
					}

					target.ForEach(t => ReplaceValues(sourceDummy, t));
				}
			}
		}

		private IECDataViewModel FindDummyChild(IECDataViewModel source, IList<IECDataViewModel> children)
		{
			foreach (IECDataViewModel child in children)
			{
				// The search is depth-first and descends only into IECComplexAttribVM nodes; a
				// match needs both the same Desc and exactly the same runtime type.
				if (child.Desc == source.Desc && child.GetType() == source.GetType())
				{
					return child;
				}
				if (child is IECComplexAttribVM)
				{
					IECDataViewModel target = FindDummyChild(source, child.Children);
					if (target != null)
					{
						return target;
					}
				}
			}
			return null;
		}

		private void ReplaceValues(IECDataViewModel source, IECDataViewModel target)
		{
			var attribSource = source as IECAttributeVM;
			if (attribSource != null)
			{
				var attribTarget = target as IECAttributeVM;

				if (attribTarget != null && !attribTarget.IsReadOnly)
				{
					attribTarget.Value = attribSource.Value;	
				}
			}
			else
			{
				foreach (IECDataViewModel sourceChild in source.Children)
				{
					IECDataViewModel targetChild = target.Children.SingleOrDefault(t => t.Desc == sourceChild.Desc);
					ReplaceValues(sourceChild, targetChild);
				}
			}
		}

		private bool CanExecuteReplaceValues()
		{
			return ParentDataGrid != null && ParentDataGrid.SelectedGridCells != null && ParentDataGrid.SelectedGridCells.Count > 0;
		}
	}
}
