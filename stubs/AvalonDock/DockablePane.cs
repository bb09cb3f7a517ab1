// Stand-in for AvalonDock 1.x (AvalonDock): DockablePane, a tool pane that can be auto-hidden down to its title bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AvalonDock
{
    /// <summary>
    /// A tool pane. It leaves the layout while it has no content or its DockableContent is hidden. Auto-hidden, it shrinks
    /// to its title bar; a click on the title bar (or DockableContent.Show) slides it open again until the mouse leaves it
    /// with the focus elsewhere. The title bar's button (or ToggleAutoHide) switches between docked and auto-hidden.
    /// </summary>
    public class DockablePane : Pane
    {
        private FrameworkElement header;
        private FrameworkElement contentPart;
        private ButtonBase autoHideButton;
        private bool isFlyoutOpen;

        static DockablePane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockablePane), new FrameworkPropertyMetadata(typeof(DockablePane)));
        }

        public DockablePane()
        {
            UpdateState();
        }

        /// <summary>Whether the pane is auto-hidden (shrunk to its title bar unless slid open).</summary>
        public bool IsAutoHidden { get; private set; }

        /// <summary>Auto-hidden and not slid open: the layout gives the pane only its title bar.</summary>
        internal bool IsCollapsedToStrip
        {
            get { return IsAutoHidden && !isFlyoutOpen; }
        }

        /// <summary>Docks an auto-hidden pane, or auto-hides a docked one.</summary>
        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
            isFlyoutOpen = false;
            UpdateState();
        }

        internal void OpenFlyout()
        {
            isFlyoutOpen = true;
            UpdateState();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (header != null)
                header.MouseLeftButtonDown -= Header_MouseLeftButtonDown;
            if (autoHideButton != null)
                autoHideButton.Click -= AutoHideButton_Click;
            header = GetTemplateChild("PART_Header") as FrameworkElement;
            if (header != null)
                header.MouseLeftButtonDown += Header_MouseLeftButtonDown;
            autoHideButton = GetTemplateChild("PART_AutoHideButton") as ButtonBase;
            if (autoHideButton != null)
                autoHideButton.Click += AutoHideButton_Click;
            contentPart = GetTemplateChild("PART_Content") as FrameworkElement;
            UpdateState();
        }

        internal override void UpdateState()
        {
            DockableContent dockable = Content as DockableContent;
            bool hasContent = Content != null && (dockable == null || dockable.Visibility != Visibility.Collapsed);
            Visibility = hasContent ? Visibility.Visible : Visibility.Collapsed;
            if (contentPart != null)
                contentPart.Visibility = IsCollapsedToStrip ? Visibility.Collapsed : Visibility.Visible;
            if (autoHideButton != null)
            {
                autoHideButton.Content = IsAutoHidden ? "+" : "-";
                autoHideButton.ToolTip = IsAutoHidden ? "Dock" : "Auto hide";
            }
            base.UpdateState();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (isFlyoutOpen && !IsKeyboardFocusWithin)
                CloseFlyout();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (isFlyoutOpen && !(bool)e.NewValue && !IsMouseOver)
                CloseFlyout();
        }

        private void CloseFlyout()
        {
            isFlyoutOpen = false;
            UpdateState();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsAutoHidden)
                return;
            if (isFlyoutOpen)
                CloseFlyout();
            else
                OpenFlyout();
            e.Handled = true;
        }

        private void AutoHideButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleAutoHide();
        }
    }
}
