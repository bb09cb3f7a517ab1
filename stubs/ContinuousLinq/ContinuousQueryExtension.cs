// Stand-in for Continuous LINQ (ContinuousLinq): the continuous Where, OrderBy and Select over observable collections.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ContinuousLinq.Collections;

namespace ContinuousLinq
{
    /// <summary>
    /// Queries over an ObservableCollection (or over another query's result) whose result follows the source: items
    /// added, removed, moved or replaced there show up in the result. Where and OrderBy also test or sort an item again
    /// whenever it raises PropertyChanged. Select maps each source item once and keeps that result while the item stays.
    /// </summary>
    public static class ContinuousQueryExtension
    {
        public static ReadOnlyContinuousCollection<TSource> Where<TSource>(this ObservableCollection<TSource> source, Func<TSource, bool> filter)
        {
            return Filtered(source, source, filter);
        }

        public static ReadOnlyContinuousCollection<TSource> Where<TSource>(this ReadOnlyContinuousCollection<TSource> source, Func<TSource, bool> filter)
        {
            return Filtered(source, source, filter);
        }

        public static ReadOnlyContinuousCollection<TSource> OrderBy<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            return Sorted(source, source, keySelector);
        }

        public static ReadOnlyContinuousCollection<TSource> OrderBy<TSource, TKey>(this ReadOnlyContinuousCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            return Sorted(source, source, keySelector);
        }

        public static ReadOnlyContinuousCollection<TResult> Select<TSource, TResult>(this ObservableCollection<TSource> source, Func<TSource, TResult> selector)
        {
            return new SelectingCollection<TSource, TResult>(source, source, selector);
        }

        public static ReadOnlyContinuousCollection<TResult> Select<TSource, TResult>(this ReadOnlyContinuousCollection<TSource> source, Func<TSource, TResult> selector)
        {
            return new SelectingCollection<TSource, TResult>(source, source, selector);
        }

        /// <summary>
        /// The result of a query over the source items (the filtered items in source order, or the items sorted by key with
        /// equal keys in source order), run again whenever the source or one of its items changes.
        /// </summary>
        private sealed class RequeryingCollection<T> : ReadOnlyContinuousCollection<T>, ISourceObserver
        {
            private readonly IList<T> source;
            private readonly Func<IList<T>, IEnumerable<T>> query;
            private readonly SourceListener listener;

            public RequeryingCollection(IList<T> source, INotifyCollectionChanged notifier, Func<IList<T>, IEnumerable<T>> query)
                : base(new ObservableCollection<T>())
            {
                this.source = source;
                this.query = query;
                listener = new SourceListener(this, notifier);
                Refresh();
            }

            public void OnSourceChanged(NotifyCollectionChangedEventArgs e)
            {
                Refresh();
            }

            public void OnItemChanged(object item)
            {
                Refresh();
            }

            private void Refresh()
            {
                listener.WatchItems(source);
                Sync(query(source).ToList());
            }
        }

        private static ReadOnlyContinuousCollection<T> Filtered<T>(IList<T> source, INotifyCollectionChanged notifier, Func<T, bool> filter)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            return new RequeryingCollection<T>(source, notifier, items => Enumerable.Where(items, filter));
        }

        private static ReadOnlyContinuousCollection<T> Sorted<T, TKey>(IList<T> source, INotifyCollectionChanged notifier, Func<T, TKey> keySelector)
        {
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            return new RequeryingCollection<T>(source, notifier, items => Enumerable.OrderBy(items, keySelector));
        }

        /// <summary>One result per source item, at the same index; an item's result is made when the item comes in.</summary>
        private sealed class SelectingCollection<TSource, TResult> : ReadOnlyContinuousCollection<TResult>, ISourceObserver
        {
            private readonly IList<TSource> source;
            private readonly Func<TSource, TResult> selector;
            private readonly SourceListener listener;

            public SelectingCollection(IList<TSource> source, INotifyCollectionChanged notifier, Func<TSource, TResult> selector)
                : base(new ObservableCollection<TResult>())
            {
                if (selector == null) throw new ArgumentNullException(nameof(selector));
                this.source = source;
                this.selector = selector;
                listener = new SourceListener(this, notifier);
                Rebuild();
            }

            public void OnSourceChanged(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                        for (int i = 0; i < e.NewItems.Count; i++)
                            Output.Insert(e.NewStartingIndex + i, selector((TSource)e.NewItems[i]));
                        break;
                    case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                        for (int i = 0; i < e.OldItems.Count; i++)
                            Output.RemoveAt(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                        for (int i = 0; i < e.NewItems.Count; i++)
                            Output[e.NewStartingIndex + i] = selector((TSource)e.NewItems[i]);
                        break;
                    case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0 && e.NewItems.Count == 1:
                        Output.Move(e.OldStartingIndex, e.NewStartingIndex);
                        break;
                    default:
                        Rebuild();
                        return;
                }
                if (Output.Count != source.Count)
                    Rebuild();
            }

            public void OnItemChanged(object item)
            {
            }

            private void Rebuild()
            {
                Output.Clear();
                foreach (TSource item in source)
                    Output.Add(selector(item));
            }
        }
    }
}
