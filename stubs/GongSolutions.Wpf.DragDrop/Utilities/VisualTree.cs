// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop.Utilities): helpers that find items and their containers in the visual tree.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    internal static class VisualTree
    {
        /// <summary>The visual parent, or the logical one for content elements (a Run in a TextBlock).</summary>
        public static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
                return VisualTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>The first element of type T from element up to (not past) top, or null.</summary>
        public static T FindAncestor<T>(DependencyObject element, DependencyObject top) where T : DependencyObject
        {
            for (DependencyObject d = element; d != null; d = GetParent(d))
            {
                if (d is T)
                    return (T)d;
                if (d == top)
                    break;
            }
            return null;
        }

        /// <summary>The first element of type T in element's visual subtree (element included), breadth first.</summary>
        public static T FindDescendant<T>(DependencyObject element) where T : DependencyObject
        {
            System.Collections.Generic.Queue<DependencyObject> queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject d = queue.Dequeue();
                if (d is T)
                    return (T)d;
                if (d is Visual || d is Visual3D)
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                        queue.Enqueue(VisualTreeHelper.GetChild(d, i));
            }
            return null;
        }

        /// <summary>
        /// The innermost item container of itemsControl that holds hit: a container of itemsControl itself, or, in a
        /// tree, of one of its tree items. Null when hit is outside every item.
        /// </summary>
        public static UIElement GetItemContainer(ItemsControl itemsControl, DependencyObject hit)
        {
            for (DependencyObject d = hit; d != null && d != itemsControl; d = GetParent(d))
            {
                UIElement container = d as UIElement;
                if (container == null)
                    continue;
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
                if (owner != null && (owner == itemsControl || owner is TreeViewItem))
                    return container;
            }
            return null;
        }

        /// <summary>The item that a container shows.</summary>
        public static object GetItem(UIElement container)
        {
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            object item = owner.ItemContainerGenerator.ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue ? container : item;
        }

        /// <summary>
        /// The part of a container that stands for its item alone: a tree item's header row (its children lie below it),
        /// else the whole container.
        /// </summary>
        public static FrameworkElement GetItemBody(UIElement container)
        {
            TreeViewItem treeItem = container as TreeViewItem;
            if (treeItem != null && treeItem.Template != null && treeItem.Template.FindName("PART_Header", treeItem) is FrameworkElement header)
                return header;
            return container as FrameworkElement;
        }

        /// <summary>Whether the items of the panel that holds the container run side by side.</summary>
        public static bool IsHorizontal(UIElement container)
        {
            DependencyObject panel = VisualTreeHelper.GetParent(container);
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation == Orientation.Horizontal;
            return false;
        }

        /// <summary>Whether a mouse press on hit belongs to a control of its own (scroll bar, grip, text box, button) rather than to the item.</summary>
        public static bool IsOnOwnControl(DependencyObject hit, DependencyObject top)
        {
            for (DependencyObject d = hit; d != null && d != top; d = GetParent(d))
            {
                if (d is ScrollBar || d is Thumb || d is TextBoxBase || d is ButtonBase)
                    return true;
            }
            return false;
        }
    }
}
