// Stand-in for Continuous LINQ (ContinuousLinq.Collections): the weak listener that ties a query to its source and the source's items.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ContinuousLinq.Collections
{
    /// <summary>What a query does when its source or one of the source's items changes.</summary>
    internal interface ISourceObserver
    {
        void OnSourceChanged(NotifyCollectionChangedEventArgs e);

        void OnItemChanged(object item);
    }

    /// <summary>
    /// Listens to the source's CollectionChanged and, where the query reads item properties, to its items' PropertyChanged,
    /// and hands them on to the query while it lives. It holds the query weakly, so the source doesn't keep a result alive;
    /// once the query is gone, the next event unhooks the listener.
    /// </summary>
    internal sealed class SourceListener
    {
        private readonly WeakReference<ISourceObserver> observer;
        private readonly INotifyCollectionChanged source;
        private readonly Dictionary<INotifyPropertyChanged, int> watched =
            new Dictionary<INotifyPropertyChanged, int>(new SameObject());

        public SourceListener(ISourceObserver observer, INotifyCollectionChanged source)
        {
            this.observer = new WeakReference<ISourceObserver>(observer);
            this.source = source;
            source.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>Listens to the PropertyChanged of exactly these items (those that raise it), once each.</summary>
        public void WatchItems<T>(IEnumerable<T> items)
        {
            Dictionary<INotifyPropertyChanged, int> now = new Dictionary<INotifyPropertyChanged, int>(new SameObject());
            foreach (T item in items)
            {
                INotifyPropertyChanged notifier = item as INotifyPropertyChanged;
                if (notifier != null)
                    now[notifier] = 0;
            }
            foreach (INotifyPropertyChanged old in new List<INotifyPropertyChanged>(watched.Keys))
            {
                if (!now.ContainsKey(old))
                {
                    old.PropertyChanged -= OnItemPropertyChanged;
                    watched.Remove(old);
                }
            }
            foreach (INotifyPropertyChanged item in now.Keys)
            {
                if (!watched.ContainsKey(item))
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                    watched.Add(item, 0);
                }
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ISourceObserver target;
            if (observer.TryGetTarget(out target))
                target.OnSourceChanged(e);
            else
                Detach();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ISourceObserver target;
            if (observer.TryGetTarget(out target))
                target.OnItemChanged(sender);
            else
                Detach();
        }

        private void Detach()
        {
            source.CollectionChanged -= OnCollectionChanged;
            foreach (INotifyPropertyChanged item in watched.Keys)
                item.PropertyChanged -= OnItemPropertyChanged;
            watched.Clear();
        }

        private sealed class SameObject : IEqualityComparer<INotifyPropertyChanged>
        {
            public bool Equals(INotifyPropertyChanged x, INotifyPropertyChanged y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(INotifyPropertyChanged obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
