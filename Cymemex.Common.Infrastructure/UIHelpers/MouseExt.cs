using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cymemex.Common.Infrastructure.UIHelpers
{
    /// <summary>
    /// Reads and sets the application-wide override cursor from any thread: the change is made on the
    /// application's UI thread, or on the caller's thread when there is no application (command-line
    /// mode).
    /// </summary>
    public static class MouseExt
    {
        /// <summary>
        /// The current override cursor; null when none is set.
        /// </summary>
        public static Cursor SafeOverrideCursor()
        {
            Dispatcher dispatcher = UIDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return Mouse.OverrideCursor;
            }
            return dispatcher.Invoke(new Func<Cursor>(() => Mouse.OverrideCursor));
        }

        /// <summary>
        /// Sets the override cursor; null gives the normal cursors back.
        /// </summary>
        public static void SafeOverrideCursor(Cursor cursor)
        {
            Dispatcher dispatcher = UIDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = cursor;
            }
            else
            {
                dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = cursor));
            }
        }

        private static Dispatcher UIDispatcher()
        {
            Application application = Application.Current;
            return application == null ? null : application.Dispatcher;
        }
    }
}
