// Stand-in for AvalonDock 1.x (AvalonDock): Pane, the base of the panes that show content under a title bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AvalonDock
{
    /// <summary>
    /// Shows one piece of content (Content: a DockableContent, or a view that a region puts there) under a title bar.
    /// The title is Header, else the Title of the DockableContent it shows.
    /// </summary>
    public abstract class Pane : HeaderedContentControl
    {
        static Pane()
        {
            HeaderProperty.OverrideMetadata(typeof(Pane), new FrameworkPropertyMetadata(null, null, CoerceHeader));
            FocusableProperty.OverrideMetadata(typeof(Pane), new FrameworkPropertyMetadata(false));
        }

        /// <summary>The content the pane shows.</summary>
        public object SelectedItem
        {
            get { return Content; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            CoerceValue(HeaderProperty);
            UpdateState();
        }

        /// <summary>Called when what the pane shows, or how, changes.</summary>
        internal virtual void UpdateState()
        {
            ResizingPanel.Relayout(this);
        }

        private static object CoerceHeader(DependencyObject d, object value)
        {
            DockableContent content = ((Pane)d).Content as DockableContent;
            return value ?? (content != null ? content.Title : null);
        }
    }
}
