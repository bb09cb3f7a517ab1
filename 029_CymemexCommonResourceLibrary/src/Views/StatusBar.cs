/*
 * Adds a HasStatusBar switch to any ContentControl: turning it on moves the control's content into
 * a new BusyIndicator that becomes the control's content, and turning it off puts the content
 * back. The wrapper is kept in a private attached property, so GetStatusBar can find it and a long
 * task can pass it to SetBusyContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace Cymemex.Common.ResourceLibrary.Views
{
    /// <summary>
    /// Gives a window (or any content control) a busy indicator around its content, so that a
    /// long task can show its progress there. SetBusyContent may be called from any thread.
    /// </summary>
    public static class StatusBar
    {
        /// <summary>
        /// Every change of this value runs OnHasStatusBarChanged; the default false means no
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty HasStatusBarProperty =
            DependencyProperty.RegisterAttached("HasStatusBar", typeof(bool), typeof(StatusBar), new PropertyMetadata(false, OnHasStatusBarChanged));

        /// <summary>
        /// Private so that only OnHasStatusBarChanged sets or clears it; null means the control is
        /// not wrapped.
        /// </summary>
        private static readonly DependencyProperty StatusBarProperty =
            DependencyProperty.RegisterAttached("StatusBar", typeof(BusyIndicator), typeof(StatusBar));

        public static bool GetHasStatusBar(ContentControl control)
        {
            return (bool)control.GetValue(HasStatusBarProperty);
        }

        public static void SetHasStatusBar(ContentControl control, bool value)
        {
            control.SetValue(HasStatusBarProperty, value);
        }

        /// <summary>
        /// The busy indicator that wraps the control's content, or null when it has none.
        /// </summary>
        public static BusyIndicator GetStatusBar(ContentControl control)
        {
            return (BusyIndicator)control.GetValue(StatusBarProperty);
        }

        public static void SetBusyContent(BusyIndicator busyIndicator, object content)
        {
            if (busyIndicator == null)
            {
                return;
            }
            // Off the indicator's thread the change is queued with BeginInvoke, so the caller
            // returns before BusyContent changes.
            if (busyIndicator.Dispatcher.CheckAccess())
            {
                busyIndicator.BusyContent = content;
            }
            else
            {
                busyIndicator.Dispatcher.BeginInvoke(new Action(() => busyIndicator.BusyContent = content));
            }
        }

        private static void OnHasStatusBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Anything that is not a ContentControl is ignored.
            ContentControl control = d as ContentControl;
            if (control == null)
            {
                return;
            }
            BusyIndicator busyIndicator = GetStatusBar(control);
            // Wrapping only happens when no wrapper is stored, so setting true twice does not nest
            // indicators.
            if ((bool)e.NewValue && busyIndicator == null)
            {
                object content = control.Content;
                busyIndicator = new BusyIndicator();
                // The control gives up its content first: an element has one logical parent, so it
                // must leave the control before the indicator can take it.
                control.Content = busyIndicator;
                busyIndicator.Content = content;
                control.SetValue(StatusBarProperty, busyIndicator);
            }
            else if (!(bool)e.NewValue && busyIndicator != null)
            {
                object content = busyIndicator.Content;
                // Emptied first for the same single-parent reason, before the content returns to
                // the control.
                busyIndicator.Content = null;
                control.Content = content;
                // Cleared so GetStatusBar returns null and a later true wraps again.
                control.ClearValue(StatusBarProperty);
            }
        }
    }
}
