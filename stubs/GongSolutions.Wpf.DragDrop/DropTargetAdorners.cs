// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): DropTargetAdorners and the adorners that show where a drop would go.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>The adorners a drop handler can ask for in IDropInfo.DropTargetAdorner.</summary>
    public static class DropTargetAdorners
    {
        /// <summary>A frame around the target item: the data goes into it.</summary>
        public static Type Highlight
        {
            get { return typeof(DropTargetHighlightAdorner); }
        }

        /// <summary>A line between items: the data goes in there.</summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    /// <summary>Drawn over the drop target while data is dragged over it; lets the mouse through.</summary>
    internal abstract class DropTargetAdorner : Adorner
    {
        protected static readonly Pen Pen = CreatePen();

        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        /// <summary>The bounds of an item (a tree item's header row) in the adorned element, or Rect.Empty.</summary>
        protected Rect ItemBounds(UIElement container)
        {
            FrameworkElement body = container == null ? null : VisualTree.GetItemBody(container);
            if (body == null || !body.IsVisible || !AdornedElement.IsAncestorOf(body))
                return Rect.Empty;
            return body.TransformToAncestor(AdornedElement).TransformBounds(new Rect(body.RenderSize));
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }
    }

    internal sealed class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds = ItemBounds(DropInfo.VisualTargetItem);
            if (bounds.IsEmpty)
                bounds = new Rect(AdornedElement.RenderSize);
            bounds.Inflate(-1, -1);
            drawingContext.DrawRectangle(null, Pen, bounds);
        }
    }

    internal sealed class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            UIElement container = DropInfo.VisualTargetItem;
            bool after = (DropInfo.InsertPosition & RelativeInsertPosition.AfterTargetItem) != 0;
            ItemsControl itemsControl = DropInfo.VisualTarget as ItemsControl;
            if (container == null && itemsControl != null && itemsControl.Items.Count > 0)
            {
                // Over the empty part: the data goes after the last item.
                container = itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as UIElement;
                after = true;
            }
            Rect bounds = ItemBounds(container);
            Size size = AdornedElement.RenderSize;
            if (bounds.IsEmpty)
            {
                drawingContext.DrawLine(Pen, new Point(0, 1), new Point(size.Width, 1));
            }
            else if (DropInfo.IsHorizontal)
            {
                double x = after ? bounds.Right : bounds.Left;
                drawingContext.DrawLine(Pen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
            }
            else
            {
                double y = after ? bounds.Bottom : bounds.Top;
                drawingContext.DrawLine(Pen, new Point(bounds.Left, y), new Point(Math.Max(bounds.Right, size.Width), y));
            }
        }
    }
}
