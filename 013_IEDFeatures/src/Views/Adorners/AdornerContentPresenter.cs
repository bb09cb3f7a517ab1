/*
 * Hosts a single ContentPresenter as the adorner's only visual child, and Content passes straight
 * through to it. Layout measures the presenter at the adorned element's rendered size and arranges
 * it over the whole final rectangle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IEDFeatures.Views.Adorners
{
    /// <summary>
    /// An adorner that shows any content (a warning text, for example) over the adorned element,
    /// laid out at the element's size.
    /// </summary>
    public class AdornerContentPresenter : Adorner
    {
        private readonly ContentPresenter presenter = new ContentPresenter();

        public AdornerContentPresenter(UIElement adornedElement)
            : base(adornedElement)
        {
            // Registering the presenter as a visual child lets it render and take part in hit
            // testing. It works together with VisualChildrenCount and GetVisualChild below.
            AddVisualChild(presenter);
        }

        public object Content
        {
            get { return presenter.Content; }
            set { presenter.Content = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Any index returns the presenter, since there is only one child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The constraint is ignored, so the adorner always takes the adorned element's current
            // size.
            presenter.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
