/*
 * Sorts ItemVM grid rows for one column. If the column's Tag holds an AttributeVM, rows are
 * ordered by a natural string comparison of that attribute's values. Any other Tag leaves every
 * row equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.IComparers;

namespace IEDFeatures.ViewModels
{
	public class ItemComparer : IComparer
	{
		#region members
		private static NaturalStringComparer naturalComp = new NaturalStringComparer();
		#endregion

		private delegate int TwoArgDelegate(ItemVM arg1, ItemVM arg2);
		private TwoArgDelegate myCompare;

		public ItemComparer
		(ListSortDirection direction,
			DataGridColumn column)
		{
			// This sign scales every comparison, so a descending sort reverses the ascending
			// order.
			int dir = (direction == ListSortDirection.Ascending) ? +1 : -1;
			switch (column.GetValue(System.Windows.FrameworkElement.TagProperty))
			{
				case AttributeVM:
					string atName = (column.GetValue(System.Windows.FrameworkElement.TagProperty) as AttributeVM)!.Name;
					myCompare = (a, b) =>
						naturalComp.Compare(a.AttributeByName(atName)!.Value!.ToString()!, b.AttributeByName(atName)!.Value!.ToString()!) * dir;
					break;
				default:
					// A zero result for every pair means the sort imposes no order on untagged
					// columns.
					myCompare = (a, b) => 0;
					break;
			}
		}
		int IComparer.Compare(object? x, object? y) =>
			myCompare((ItemVM)x!, (ItemVM)y!);
	}
}
