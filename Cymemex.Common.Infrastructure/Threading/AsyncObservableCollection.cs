using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Cymemex.Common.Infrastructure.Threading
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: its change notifications are
    /// raised on the thread (synchronization context) that created it, normally the UI thread whose
    /// views are bound to it, and the change waits for them.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext creatorContext = SynchronizationContext.Current;

        public AsyncObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (creatorContext == null || SynchronizationContext.Current == creatorContext)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                creatorContext.Send(state => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (creatorContext == null || SynchronizationContext.Current == creatorContext)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                creatorContext.Send(state => base.OnPropertyChanged(e), null);
            }
        }
    }
}
