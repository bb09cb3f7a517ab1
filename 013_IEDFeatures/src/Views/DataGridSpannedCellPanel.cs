/*
 * Arranges a data grid row so its first cell spans the whole row width, aligned left. The
 * remaining cells are arranged into a zero-size rectangle, so they occupy no space.
 */
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    public class DataGridSpannedCellPanel : DataGridCellsPanel
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Requires at least one child; the first cell receives the full arrange size.
            UIElement first = this.Children[0];
            first.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            first.Arrange(new Rect(arrangeSize));
            for (int i = 1; i < this.Children.Count; ++i)
            {
                this.Children[i].Arrange(new Rect(0, 0, 0, 0));
            }
            return arrangeSize;
        }
    }
}
