// Stand-in for AvalonDock 1.x (AvalonDock): DockableContent, content that a DockablePane shows and that can be hidden and shown again.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockableContent : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DockableContent), new FrameworkPropertyMetadata(null, OnTitleChanged));

        /// <summary>Shown in the title bar of the pane that holds it.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Whether closing the content only hides it, so that Show brings it back. This stand-in has no close button, so the
        /// content is only ever hidden.
        /// </summary>
        public bool HideOnClose { get; set; }

        /// <summary>The pane that holds the content, or null.</summary>
        public Pane ContainerPane
        {
            get { return Parent as Pane; }
        }

        /// <summary>Shows the content (and its pane); in an auto-hidden pane, slides the pane open.</summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
            DockablePane pane = ContainerPane as DockablePane;
            if (pane != null && pane.IsAutoHidden)
                pane.OpenFlyout();
            else if (ContainerPane != null)
                ContainerPane.UpdateState();
        }

        /// <summary>Hides the content; its pane leaves the layout while it shows nothing else.</summary>
        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            if (ContainerPane != null)
                ContainerPane.UpdateState();
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Pane pane = ((DockableContent)d).ContainerPane;
            if (pane != null)
                pane.CoerceValue(HeaderedContentControl.HeaderProperty);
        }
    }
}
