// Stand-in for AvalonDock 1.x (AvalonDock): ResizingPanel, a split panel whose parts the user resizes by dragging the gaps between them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AvalonDock
{
    /// <summary>
    /// Lays its children side by side (Horizontal) or one above the other (Vertical), filling its area, with a gap between
    /// two children that the mouse drags to move room from one to the other. Room is shared by weight: the part that holds
    /// the documents starts with three times the room of the others. Children that are collapsed (an empty or hidden pane,
    /// a panel with nothing visible) leave the layout; an auto-hidden pane keeps only its title bar.
    /// </summary>
    public class ResizingPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ResizingPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>A child's share of the room; NaN until the user resizes it.</summary>
        private static readonly DependencyProperty WeightProperty =
            DependencyProperty.RegisterAttached("Weight", typeof(double), typeof(ResizingPanel), new PropertyMetadata(double.NaN));

        private const double GapSize = 5;
        private const double MinLength = 20;

        /// <summary>The gaps of the last arrange: where each lies and the children on either side.</summary>
        private readonly List<Tuple<Rect, UIElement, UIElement>> gaps = new List<Tuple<Rect, UIElement, UIElement>>();
        private Tuple<Rect, UIElement, UIElement> draggedGap;
        private Point dragStart;
        private double startFirst, startSecond;

        public ResizingPanel()
        {
            Background = Brushes.Transparent;
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private bool IsHorizontal
        {
            get { return Orientation == Orientation.Horizontal; }
        }

        /// <summary>Lays out again every panel that holds the element, after it changed whether or how much room it takes.</summary>
        internal static void Relayout(DependencyObject element)
        {
            for (DependencyObject d = Parent(element); d != null; d = Parent(d))
            {
                if (d is UIElement)
                    ((UIElement)d).InvalidateMeasure();
                if (d is DockingManager)
                    break;
            }
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        private static bool TakesRoom(UIElement child)
        {
            ResizingPanel panel = child as ResizingPanel;
            return child.Visibility != Visibility.Collapsed && (panel == null || panel.Visible().Any());
        }

        /// <summary>Whether the child gets only the room it asks for (an auto-hidden pane's title bar).</summary>
        private static bool IsShrunk(UIElement child)
        {
            DockablePane pane = child as DockablePane;
            ResizingPanel panel = child as ResizingPanel;
            return (pane != null && pane.IsCollapsedToStrip) || (panel != null && panel.Visible().All(IsShrunk));
        }

        private static bool HoldsDocuments(UIElement child)
        {
            ResizingPanel panel = child as ResizingPanel;
            return child is DocumentPane || (panel != null && panel.Children.OfType<UIElement>().Any(HoldsDocuments));
        }

        private static double Weight(UIElement child)
        {
            double weight = (double)child.GetValue(WeightProperty);
            return double.IsNaN(weight) ? (HoldsDocuments(child) ? 3 : 1) : weight;
        }

        private List<UIElement> Visible()
        {
            return Children.OfType<UIElement>().Where(TakesRoom).ToList();
        }

        private double Along(Size size)
        {
            return IsHorizontal ? size.Width : size.Height;
        }

        private double Across(Size size)
        {
            return IsHorizontal ? size.Height : size.Width;
        }

        private Size MakeSize(double along, double across)
        {
            return IsHorizontal ? new Size(along, across) : new Size(across, along);
        }

        /// <summary>The length of each visible child along the orientation, out of total (shrunk children measured already).</summary>
        private List<double> Lengths(List<UIElement> visible, double total)
        {
            bool anyFull = visible.Any(child => !IsShrunk(child));
            Func<UIElement, bool> fixedLength = child => anyFull && IsShrunk(child);
            double room = total - GapSize * Math.Max(0, visible.Count - 1)
                          - visible.Where(fixedLength).Sum(child => Along(child.DesiredSize));
            room = Math.Max(0, room);
            double weights = visible.Where(child => !fixedLength(child)).Sum(child => Weight(child));
            return visible.Select(child => fixedLength(child) ? Along(child.DesiredSize) : room * Weight(child) / weights).ToList();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            List<UIElement> visible = Visible();
            foreach (UIElement child in Children.OfType<UIElement>().Where(child => !visible.Contains(child)))
                child.Measure(new Size(0, 0));
            double total = Along(availableSize);
            double across = Across(availableSize);
            foreach (UIElement child in visible.Where(child => IsShrunk(child) || double.IsInfinity(total)))
                child.Measure(MakeSize(double.PositiveInfinity, across));
            if (!double.IsInfinity(total))
            {
                List<double> lengths = Lengths(visible, total);
                for (int i = 0; i < visible.Count; i++)
                    if (!IsShrunk(visible[i]))
                        visible[i].Measure(MakeSize(lengths[i], across));
            }
            double wantedAlong = double.IsInfinity(total)
                ? visible.Sum(child => Along(child.DesiredSize)) + GapSize * Math.Max(0, visible.Count - 1)
                : total;
            double wantedAcross = double.IsInfinity(across)
                ? visible.Select(child => Across(child.DesiredSize)).DefaultIfEmpty(0).Max()
                : across;
            return MakeSize(wantedAlong, wantedAcross);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            List<UIElement> visible = Visible();
            foreach (UIElement child in Children.OfType<UIElement>().Where(child => !visible.Contains(child)))
                child.Arrange(new Rect());
            List<double> lengths = Lengths(visible, Along(finalSize));
            double across = Across(finalSize);
            double position = 0;
            gaps.Clear();
            for (int i = 0; i < visible.Count; i++)
            {
                Rect rect = IsHorizontal ? new Rect(position, 0, lengths[i], across) : new Rect(0, position, across, lengths[i]);
                visible[i].Arrange(rect);
                position += lengths[i];
                if (i + 1 < visible.Count)
                {
                    Rect gap = IsHorizontal ? new Rect(position, 0, GapSize, across) : new Rect(0, position, across, GapSize);
                    if (!IsShrunk(visible[i]) && !IsShrunk(visible[i + 1]))
                        gaps.Add(Tuple.Create(gap, visible[i], visible[i + 1]));
                    position += GapSize;
                }
            }
            return finalSize;
        }

        private Tuple<Rect, UIElement, UIElement> GapAt(Point point)
        {
            return gaps.FirstOrDefault(gap => gap.Item1.Contains(point));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Tuple<Rect, UIElement, UIElement> gap = GapAt(e.GetPosition(this));
            if (gap == null || !CaptureMouse())
                return;
            draggedGap = gap;
            dragStart = e.GetPosition(this);
            startFirst = Along(gap.Item2.RenderSize);
            startSecond = Along(gap.Item3.RenderSize);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = e.GetPosition(this);
            if (draggedGap == null)
            {
                if (GapAt(point) != null)
                    Cursor = IsHorizontal ? Cursors.SizeWE : Cursors.SizeNS;
                else
                    ClearValue(CursorProperty);
                return;
            }
            // The two children share their room as it was; each keeps at least MinLength.
            double both = startFirst + startSecond;
            if (both < 2 * MinLength)
                return;
            double first = startFirst + (IsHorizontal ? point.X - dragStart.X : point.Y - dragStart.Y);
            first = Math.Max(MinLength, Math.Min(both - MinLength, first));
            double weights = Weight(draggedGap.Item2) + Weight(draggedGap.Item3);
            draggedGap.Item2.SetValue(WeightProperty, weights * first / both);
            draggedGap.Item3.SetValue(WeightProperty, weights * (both - first) / both);
            InvalidateMeasure();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (draggedGap == null)
                return;
            draggedGap = null;
            ReleaseMouseCapture();
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            draggedGap = null;
        }
    }
}
