using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Cymemex.Common.Infrastructure.Wpf.Controls
{
    /// <summary>
    /// A TreeView in which several items can be selected with the mouse: a click selects one item,
    /// Ctrl+click adds or removes an item, Shift+click selects the shown items between the last
    /// clicked one and this one. A click on an item already selected keeps the selection until the
    /// button is released, so the whole selection can be dragged. Moving the selection with the
    /// keyboard selects that one item. SelectedItems holds the selected data items in selection
    /// order; those that are ISelectable get IsSelected set, and their containers are highlighted.
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        /// <summary>
        /// A data item that is told when this tree selects or deselects it.
        /// </summary>
        public interface ISelectable
        {
            bool IsSelected { get; set; }
        }

        #region Fields

        private readonly List<object> selectedItems = new List<object>();
        private readonly Dictionary<object, TreeViewItem> highlighted = new Dictionary<object, TreeViewItem>();
        private object anchorItem;
        private object pendingSingleItem;
        private bool updatingSelection;

        #endregion

        #region Properties

        /// <summary>
        /// The selected data items, in the order they were selected.
        /// </summary>
        public IList<object> SelectedItems
        {
            get { return new ReadOnlyCollection<object>(selectedItems); }
        }

        /// <summary>
        /// Raised whenever SelectedItems has been set, by the mouse, the keyboard or from code.
        /// </summary>
        public event EventHandler SelectionChanged;

        #endregion

        #region Mouse and keyboard

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            pendingSingleItem = null;

            TreeViewItem container = ClickedContainer(e.OriginalSource as DependencyObject);
            if (container == null)
            {
                return;
            }
            object item = ItemOf(container);

            ModifierKeys modifiers = Keyboard.Modifiers;
            if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                List<object> selection = new List<object>(selectedItems);
                if (!selection.Remove(item))
                {
                    selection.Add(item);
                }
                SetSelection(selection);
                anchorItem = item;
            }
            else if ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && anchorItem != null)
            {
                SetSelection(ShownItemsBetween(anchorItem, item));
            }
            else if (selectedItems.Contains(item))
            {
                // Decided on release: a drag that starts here takes the whole selection along.
                pendingSingleItem = item;
            }
            else
            {
                SetSelection(new List<object> { item });
                anchorItem = item;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (pendingSingleItem != null)
            {
                SetSelection(new List<object> { pendingSingleItem });
                anchorItem = pendingSingleItem;
                pendingSingleItem = null;
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // A click is handled above; here only the moves of the selection made with the keyboard
            // or from code.
            if (updatingSelection || Mouse.LeftButton == MouseButtonState.Pressed || e.NewValue == null)
            {
                return;
            }
            SetSelection(new List<object> { e.NewValue });
            anchorItem = e.NewValue;
        }

        #endregion

        #region Selection

        private void SetSelection(List<object> newSelection)
        {
            updatingSelection = true;
            try
            {
                foreach (object item in selectedItems.ToArray())
                {
                    if (!newSelection.Contains(item))
                    {
                        selectedItems.Remove(item);
                        Mark(item, false);
                    }
                }
                foreach (object item in newSelection)
                {
                    if (!selectedItems.Contains(item))
                    {
                        selectedItems.Add(item);
                        Mark(item, true);
                    }
                }
            }
            finally
            {
                updatingSelection = false;
            }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Mark(object item, bool selected)
        {
            ISelectable selectable = item as ISelectable;
            if (selectable != null)
            {
                selectable.IsSelected = selected;
            }

            TreeViewItem container;
            if (selected)
            {
                container = FindContainer(this, item);
                if (container != null)
                {
                    container.Background = SystemColors.HighlightBrush;
                    highlighted[item] = container;
                }
            }
            else if (highlighted.TryGetValue(item, out container))
            {
                container.ClearValue(BackgroundProperty);
                highlighted.Remove(item);
            }
        }

        /// <summary>
        /// The items from <paramref name="from"/> to <paramref name="to"/> (either order) among those
        /// shown, top to bottom; only <paramref name="to"/> when <paramref name="from"/> is not shown.
        /// </summary>
        private List<object> ShownItemsBetween(object from, object to)
        {
            List<object> shown = new List<object>();
            AddShownItems(this, shown);
            int start = shown.IndexOf(from);
            int end = shown.IndexOf(to);
            if (start < 0 || end < 0)
            {
                return new List<object> { to };
            }
            if (start > end)
            {
                int swap = start;
                start = end;
                end = swap;
            }
            return shown.GetRange(start, end - start + 1);
        }

        private static void AddShownItems(ItemsControl parent, List<object> shown)
        {
            foreach (object item in parent.Items)
            {
                shown.Add(item);
                TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null && container.IsExpanded)
                {
                    AddShownItems(container, shown);
                }
            }
        }

        #endregion

        #region Containers

        /// <summary>
        /// The item container under the mouse; null on the expander button or outside any item.
        /// </summary>
        private TreeViewItem ClickedContainer(DependencyObject source)
        {
            while (source != null && source != this)
            {
                if (source is ToggleButton)
                {
                    return null;
                }
                TreeViewItem container = source as TreeViewItem;
                if (container != null)
                {
                    return container;
                }
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            return null;
        }

        private static object ItemOf(TreeViewItem container)
        {
            ItemsControl owner = ItemsControlFromItemContainer(container);
            if (owner != null)
            {
                object item = owner.ItemContainerGenerator.ItemFromContainer(container);
                if (item != DependencyProperty.UnsetValue)
                {
                    return item;
                }
            }
            return container;
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                return container;
            }
            foreach (object child in parent.Items)
            {
                TreeViewItem childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childContainer != null)
                {
                    container = FindContainer(childContainer, item);
                    if (container != null)
                    {
                        return container;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
