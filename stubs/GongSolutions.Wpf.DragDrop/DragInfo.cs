// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): DragInfo, built from the item under the mouse where a drag starts.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    internal class DragInfo : IDragInfo
    {
        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public object SourceItem { get; private set; }

        /// <summary>The items the drag takes: the selected items when the source item is one of several selected, else the source item.</summary>
        public IList SourceItems { get; private set; }

        /// <summary>The list the source item is in.</summary>
        public IEnumerable SourceCollection { get; private set; }

        /// <summary>The element the drag started from; null for a drag that another source started.</summary>
        public UIElement VisualSource { get; private set; }

        public UIElement VisualSourceItem { get; private set; }

        public Point DragStartPosition { get; private set; }

        /// <summary>The handler of the drag source, told when the drag ends.</summary>
        public IDragSource DragHandler { get; set; }

        /// <summary>The drag that a press of the mouse on source may start, or null when it isn't on an item.</summary>
        public static DragInfo FromMouse(UIElement source, MouseButtonEventArgs e)
        {
            DragInfo info = new DragInfo { VisualSource = source, DragStartPosition = e.GetPosition(source), Effects = DragDropEffects.Copy | DragDropEffects.Move };
            ItemsControl itemsControl = source as ItemsControl;
            if (itemsControl != null)
            {
                UIElement container = VisualTree.GetItemContainer(itemsControl, e.OriginalSource as DependencyObject);
                if (container == null)
                    return null;
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
                info.VisualSourceItem = container;
                info.SourceItem = VisualTree.GetItem(container);
                info.SourceCollection = owner.ItemsSource ?? owner.Items;
                IList selected = SelectedItems(owner);
                info.SourceItems = selected != null && selected.Count > 1 && selected.Contains(info.SourceItem)
                    ? selected.Cast<object>().ToList()
                    : new List<object> { info.SourceItem };
            }
            else
            {
                FrameworkElement element = source as FrameworkElement;
                info.SourceItem = element != null ? element.DataContext : null;
                if (info.SourceItem == null)
                    return null;
                info.SourceItems = new List<object> { info.SourceItem };
            }
            return info;
        }

        /// <summary>A drag that a plain WPF source started: its data is what that source put in the data object.</summary>
        public static DragInfo FromData(IDataObject data, DragDropEffects allowed)
        {
            string[] formats = data.GetFormats(false);
            object payload = formats.Length > 0 ? data.GetData(formats[0]) : null;
            return new DragInfo { Data = payload, Effects = allowed, SourceItems = new List<object>() };
        }

        /// <summary>The selected items of a list or grid that can select several, else null.</summary>
        public static IList SelectedItems(ItemsControl owner)
        {
            if (owner is ListBox && ((ListBox)owner).SelectionMode != SelectionMode.Single)
                return ((ListBox)owner).SelectedItems;
            if (owner is MultiSelector)
                return ((MultiSelector)owner).SelectedItems;
            return null;
        }
    }
}
