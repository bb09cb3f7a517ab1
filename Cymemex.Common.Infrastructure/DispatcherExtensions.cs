using System;
using System.Windows.Threading;

namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// Runs an action on a dispatcher's thread and waits for it: directly when the caller already is
    /// on that thread (or there is no dispatcher, as in command-line mode), through Invoke otherwise.
    /// So whatever the action sets can be read as soon as the call returns.
    /// </summary>
    public static class DispatcherExtensions
    {
        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priority);
            }
        }

        /// <summary>
        /// As InvokeIfRequired, queued at Background priority when it has to go through the
        /// dispatcher, so pending input and rendering run first.
        /// </summary>
        public static void InvokeInBackgroundIfRequired(this Dispatcher dispatcher, Action action)
        {
            InvokeIfRequired(dispatcher, action, DispatcherPriority.Background);
        }
    }
}
