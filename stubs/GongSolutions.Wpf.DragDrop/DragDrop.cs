// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): DragDrop, the attached properties that make an element a drag source or a drop target.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// IsDragSource hooks an element's mouse: a press on an item (in an items control; else on the element, whose
    /// DataContext is the item) and a move past the system drag distance start a WPF drag whose data the DragHandler
    /// (or the default: the item, or the selected items) sets. IsDropTarget hooks its drag events: each DragOver and
    /// the Drop build a drop info (data, target item and list, insert position) and hand it to the DropHandler (or the
    /// default: insert into the target list), show the adorner it asks for and scroll near the edges.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>The data format the drag's data travels under.</summary>
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private const double ScrollMargin = 20;

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly IDragSource DefaultDragHandler = new DefaultDragHandler();
        private static readonly IDropTarget DefaultDropHandler = new DefaultDropHandler();

        /// <summary>The drag that the last mouse press may start, or the one under way.</summary>
        private static DragInfo dragInfo;
        private static bool dragging;
        /// <summary>The drop that ended the drag under way, for the source's Dropped.</summary>
        private static DropInfo droppedInfo;
        /// <summary>A press on one of several selected items: it selects that item alone on release, unless a drag starts.</summary>
        private static object clickedSelectedItem;
        private static MouseButtonEventArgs lastPress;
        private static DropTargetAdorner adorner;
        private static DragDropEffects lastEffects;

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        #region Drag source

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement source = (UIElement)sender;
            if (lastPress != e)
            {
                // The first (outermost) drag source on the press's route: forget the last press.
                lastPress = e;
                dragInfo = null;
                clickedSelectedItem = null;
            }
            if (e.ClickCount != 1 || VisualTree.IsOnOwnControl(e.OriginalSource as DependencyObject, source))
                return;
            // A drag source nested in another takes the press when it is on one of its own items.
            DragInfo info = DragInfo.FromMouse(source, e);
            if (info == null)
                return;
            dragInfo = info;
            clickedSelectedItem = null;
            if (info.VisualSourceItem == null || info.SourceItems.Count < 2
                || (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                return;
            // The press would select this item alone and lose the others before they can be dragged together.
            clickedSelectedItem = dragInfo.SourceItem;
            e.Handled = true;
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (clickedSelectedItem != null && dragInfo != null && dragInfo.VisualSourceItem != null)
            {
                Selector owner = ItemsControl.ItemsControlFromItemContainer(dragInfo.VisualSourceItem) as Selector;
                if (owner is ListBox)
                    ((ListBox)owner).UnselectAll();
                else if (owner is MultiSelector)
                    ((MultiSelector)owner).UnselectAll();
                if (owner != null)
                    owner.SelectedItem = clickedSelectedItem;
            }
            clickedSelectedItem = null;
            dragInfo = null;
            lastPress = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo info = dragInfo;
            if (info == null || dragging || info.VisualSource != sender)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragInfo = null;
                return;
            }
            Vector moved = e.GetPosition(info.VisualSource) - info.DragStartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            IDragSource handler = GetDragHandler(info.VisualSource) ?? DefaultDragHandler;
            clickedSelectedItem = null;
            dragInfo = null;
            if (!handler.CanStartDrag(info))
                return;
            handler.StartDrag(info);
            if (info.Data == null || info.Effects == DragDropEffects.None)
                return;

            info.DragHandler = handler;
            dragInfo = info;
            dragging = true;
            droppedInfo = null;
            try
            {
                DragDropEffects result = System.Windows.DragDrop.DoDragDrop(info.VisualSource, new DataObject(DataFormat, info.Data), info.Effects);
                if (result != DragDropEffects.None && droppedInfo != null)
                    handler.Dropped(droppedInfo);
                else
                    handler.DragCancelled();
            }
            catch (Exception ex)
            {
                if (!handler.TryCatchOccurredException(ex))
                    throw;
            }
            finally
            {
                dragging = false;
                dragInfo = null;
                droppedInfo = null;
                RemoveAdorner();
            }
        }

        #endregion

        #region Drop target

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            if (!IsNearestDropTarget(target, e.OriginalSource as DependencyObject))
                return;
            DropInfo dropInfo = new DropInfo(target, e, CurrentDrag(e));
            (GetDropHandler(target) ?? DefaultDropHandler).DragOver(dropInfo);
            ShowAdorner(target, dropInfo);
            ScrollNearEdge(target, e);
            lastEffects = dropInfo.Effects;
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            if (!IsNearestDropTarget(target, e.OriginalSource as DependencyObject))
                return;
            RemoveAdorner();
            DropInfo dropInfo = new DropInfo(target, e, CurrentDrag(e));
            dropInfo.Effects = lastEffects;
            (GetDropHandler(target) ?? DefaultDropHandler).Drop(dropInfo);
            droppedInfo = dropInfo;
            e.Effects = lastEffects;
            e.Handled = true;
        }

        /// <summary>The drag under way from a drag source here, else one built from what another source put in the data object.</summary>
        private static DragInfo CurrentDrag(DragEventArgs e)
        {
            if (dragging && dragInfo != null && e.Data.GetDataPresent(DataFormat))
                return dragInfo;
            return DragInfo.FromData(e.Data, e.AllowedEffects);
        }

        /// <summary>False when a drop target nested inside this one holds the element under the mouse: that one handles it.</summary>
        private static bool IsNearestDropTarget(UIElement target, DependencyObject hit)
        {
            for (DependencyObject d = hit; d != null && d != target; d = VisualTree.GetParent(d))
            {
                if (d is UIElement && GetIsDropTarget((UIElement)d))
                    return false;
            }
            return true;
        }

        private static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            Type type = dropInfo.DropTargetAdorner;
            if (type == null || !typeof(DropTargetAdorner).IsAssignableFrom(type))
            {
                RemoveAdorner();
                return;
            }
            if (adorner != null && adorner.GetType() == type && adorner.AdornedElement == target)
            {
                adorner.DropInfo = dropInfo;
                adorner.InvalidateVisual();
                return;
            }
            RemoveAdorner();
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null)
                return;
            adorner = (DropTargetAdorner)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { target, dropInfo }, null);
            layer.Add(adorner);
        }

        private static void RemoveAdorner()
        {
            if (adorner == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
            if (layer != null)
                layer.Remove(adorner);
            adorner = null;
        }

        /// <summary>Scrolls the target a line when the mouse is near the edge of its scroll viewer.</summary>
        private static void ScrollNearEdge(UIElement target, DragEventArgs e)
        {
            ScrollViewer viewer = VisualTree.FindDescendant<ScrollViewer>(target);
            if (viewer == null)
                return;
            Point position = e.GetPosition(viewer);
            if (position.Y < ScrollMargin)
                viewer.LineUp();
            else if (position.Y > viewer.ActualHeight - ScrollMargin)
                viewer.LineDown();
            if (position.X < ScrollMargin)
                viewer.LineLeft();
            else if (position.X > viewer.ActualWidth - ScrollMargin)
                viewer.LineRight();
        }

        #endregion
    }
}
