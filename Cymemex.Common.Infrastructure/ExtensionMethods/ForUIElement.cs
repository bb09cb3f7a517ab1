using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// WPF element helpers.
    /// </summary>
    public static class ForUIElement
    {
        private static readonly Action EmptyAction = delegate { };

        /// <summary>
        /// Makes the element show its pending changes now, while the caller keeps the UI thread busy: runs the
        /// dispatcher down to render priority, which lays out and renders what was changed.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyAction);
        }

        /// <summary>
        /// Adds the element as the panel's last child, docked at the given side.
        /// </summary>
        public static void AddToDockPanel(this DockPanel dockPanel, UIElement element, Dock dock)
        {
            DockPanel.SetDock(element, dock);
            dockPanel.Children.Add(element);
        }
    }
}
