/*
 * Draws a horizontal insertion marker over an adorned element, along its top edge or its bottom
 * edge. Both the pen and the edge are dependency properties, so they can be styled or bound. They
 * default to a 2-unit dark gray line on top.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IEDFeatures.Views.Adorners
{
    public class ElementInsertAdorner : Adorner
    {
        public static readonly DependencyProperty BorderProperty = DependencyProperty.Register("Border", typeof(Pen), typeof(ElementInsertAdorner), new UIPropertyMetadata(new Pen(Brushes.DarkGray, 2)));
        /// <summary>
        /// When true the line goes along the top edge; when false it goes along the bottom edge.
        /// </summary>
        public static readonly DependencyProperty OnTopProperty = DependencyProperty.Register("OnTop", typeof(bool), typeof(ElementInsertAdorner), new UIPropertyMetadata(true));

        public Pen Border
        {
            get { return (Pen)GetValue(BorderProperty); }
            set { SetValue(BorderProperty, value); }
        }

        public bool OnTop
        {
            get { return (bool)GetValue(OnTopProperty); }
            set { SetValue(OnTopProperty, value); }
        }

        public ElementInsertAdorner(UIElement adornerElement) : base(adornerElement)
        {
            // Allowing drop lets the adorner take part in drag-and-drop over the element.
            AllowDrop = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The rectangle starts at the origin and has the adorner's measured size, so its
            // corners are the ends of the drawn line.
            Rect adornedElementRect = new Rect(DesiredSize);

            if (OnTop)
            {
                drawingContext.DrawLine(Border, adornedElementRect.TopLeft, adornedElementRect.TopRight);
            }
            else
            {
                // With OnTop false, the line runs from the bottom-left corner to the bottom-right
                // corner.
                drawingContext.DrawLine(Border, adornedElementRect.BottomLeft, adornedElementRect.BottomRight);
            }
            base.OnRender(drawingContext);
        }
    }
}
