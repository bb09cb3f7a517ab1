// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): DropInfo, built from the target element and the mouse position over it.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    internal class DropInfo : IDropInfo
    {
        /// <summary>
        /// The library's DropInfo fills more members than this stub, among them DropPosition,
        /// KeyStates and VisualTargetOrientation, none of which exist here.
        /// </summary>
        public DropInfo(UIElement target, DragEventArgs e, DragInfo dragInfo)
        {
            DragInfo = dragInfo;
            // Data always comes from dragInfo here, so a null dragInfo throws; the library's
            // DropInfo reads the data from the drag event's data object instead.
            Data = dragInfo.Data;
            VisualTarget = target;
            Point position = e.GetPosition(target);
            ItemsControl itemsControl = target as ItemsControl;
            if (itemsControl == null)
            {
                FrameworkElement element = target as FrameworkElement;
                TargetItem = element != null ? element.DataContext : null;
                return;
            }
            UIElement container = VisualTree.GetItemContainer(itemsControl, target.InputHitTest(position) as DependencyObject);
            if (container == null)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                InsertIndex = itemsControl.Items.Count;
                return;
            }
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            VisualTargetItem = container;
            TargetItem = VisualTree.GetItem(container);
            TargetCollection = owner.ItemsSource ?? owner.Items;
            IsHorizontal = VisualTree.IsHorizontal(container);

            FrameworkElement body = VisualTree.GetItemBody(container);
            Point inItem = e.GetPosition(body);
            double along = IsHorizontal ? inItem.X : inItem.Y;
            double length = IsHorizontal ? body.ActualWidth : body.ActualHeight;
            int index = owner.ItemContainerGenerator.IndexFromContainer(container);
            if (along < length / 2)
            {
                InsertPosition = RelativeInsertPosition.BeforeTargetItem;
                InsertIndex = index;
            }
            else
            {
                InsertPosition = RelativeInsertPosition.AfterTargetItem;
                InsertIndex = index + 1;
            }
            if (container is TreeViewItem && along > length / 4 && along < length * 3 / 4)
                InsertPosition |= RelativeInsertPosition.TargetItemCenter;
        }

        public object Data { get; private set; }

        public IDragInfo DragInfo { get; private set; }

        public object TargetItem { get; private set; }

        public RelativeInsertPosition InsertPosition { get; private set; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>The list the target item is in (for an items control target).</summary>
        public IEnumerable TargetCollection { get; private set; }

        /// <summary>Where in TargetCollection the data would go.</summary>
        public int InsertIndex { get; private set; }

        public UIElement VisualTarget { get; private set; }

        /// <summary>The container of the target item, or null.</summary>
        public UIElement VisualTargetItem { get; private set; }

        /// <summary>Whether the target's items run side by side.</summary>
        public bool IsHorizontal { get; private set; }
    }
}
