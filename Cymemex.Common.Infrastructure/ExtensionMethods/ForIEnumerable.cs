using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// Sequence and list helpers. The SCL and ICF models keep optional children in null lists, so
    /// the Any/Where/Concat helpers here take a null sequence as an empty one.
    /// </summary>
    public static class ForIEnumerable
    {
        /// <summary>
        /// False for a null sequence, otherwise Any().
        /// </summary>
        public static bool AnyAndNotNull<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// False for a null sequence, otherwise Any(predicate).
        /// </summary>
        public static bool AnyAndNotNull<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source != null && source.Any(predicate);
        }

        /// <summary>
        /// The items that are not null; a null sequence gives an empty one.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
        {
            return source == null ? Enumerable.Empty<T>() : source.Where(item => item != null);
        }

        /// <summary>
        /// Runs the action on every item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Concat that takes a null sequence as empty: null + b gives b, a + null gives a, and null +
        /// null gives null.
        /// </summary>
        public static IEnumerable<T> ConcatWNulls<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null)
                return second;
            if (second == null)
                return first;
            return first.Concat(second);
        }

        /// <summary>
        /// The item as a sequence of one, e.g. to take one element out with Except(item.AsEnumerable()).
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The sequence (none when null) followed by the item, unless the item is null:
        /// null.ConcatSingle(a).ConcatSingle(null).ConcatSingle(b) gives a, b.
        /// </summary>
        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> source, T item)
        {
            if (source != null)
            {
                foreach (T element in source)
                    yield return element;
            }
            if (item != null)
                yield return item;
        }

        /// <summary>
        /// Each value that occurs more than once, given once: a, b, a, c, a gives a.
        /// </summary>
        public static IEnumerable<T> GetDuplicates<T>(this IEnumerable<T> source)
        {
            return source.GroupBy(item => item).Where(group => group.Count() > 1).Select(group => group.Key);
        }

        /// <summary>
        /// Every item whose key is shared with another item, all of them, in groups of equal key.
        /// </summary>
        public static IEnumerable<T> GetDuplicates<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.GroupBy(keySelector).Where(group => group.Count() > 1).SelectMany(group => group);
        }

        /// <summary>
        /// The values present in every one of the lists; no lists give none.
        /// </summary>
        public static IEnumerable<T> IntersectAll<T>(this IEnumerable<IEnumerable<T>> lists)
        {
            IEnumerable<T> result = null;
            foreach (IEnumerable<T> list in lists)
            {
                result = result == null ? list.Distinct() : result.Intersect(list);
            }
            return (result ?? Enumerable.Empty<T>()).ToList();
        }

        /// <summary>
        /// The list seen as a list of the base type: reads and writes go through to the list itself
        /// (what is put in must be a TFrom), so a SyncCollection over it keeps the model's own list in
        /// step. A null list gives a new empty one.
        /// </summary>
        public static IList<TTo> CastList<TFrom, TTo>(this IList<TFrom> source) where TFrom : TTo
        {
            return new CastListView<TFrom, TTo>(source ?? new List<TFrom>());
        }

        private sealed class CastListView<TFrom, TTo> : IList<TTo> where TFrom : TTo
        {
            private readonly IList<TFrom> source;

            public CastListView(IList<TFrom> source)
            {
                this.source = source;
            }

            public TTo this[int index]
            {
                get { return source[index]; }
                set { source[index] = (TFrom)value; }
            }

            public int Count => source.Count;
            public bool IsReadOnly => source.IsReadOnly;
            public void Add(TTo item) => source.Add((TFrom)item);
            public void Insert(int index, TTo item) => source.Insert(index, (TFrom)item);
            public void Clear() => source.Clear();
            public bool Contains(TTo item) => item is TFrom from && source.Contains(from);
            public int IndexOf(TTo item) => item is TFrom from ? source.IndexOf(from) : -1;
            public bool Remove(TTo item) => item is TFrom from && source.Remove(from);
            public void RemoveAt(int index) => source.RemoveAt(index);

            public void CopyTo(TTo[] array, int arrayIndex)
            {
                foreach (TFrom item in source)
                    array[arrayIndex++] = item;
            }

            public IEnumerator<TTo> GetEnumerator()
            {
                foreach (TFrom item in source)
                    yield return item;
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// The items and all their descendants, read through childrenSelector (null children are
        /// none). Depth first gives each item followed by its descendants; otherwise level by level.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childrenSelector, bool depthFirst = true)
        {
            if (source == null)
                yield break;

            if (depthFirst)
            {
                foreach (T item in source)
                {
                    yield return item;
                    foreach (T descendant in childrenSelector(item).GetChildren(childrenSelector, true))
                        yield return descendant;
                }
            }
            else
            {
                List<T> level = source.ToList();
                while (level.Count > 0)
                {
                    foreach (T item in level)
                        yield return item;
                    level = level.SelectMany(item => childrenSelector(item) ?? Enumerable.Empty<T>()).ToList();
                }
            }
        }

        /// <summary>
        /// Adds the item unless the collection already contains it.
        /// </summary>
        public static void AddUnique<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Contains(item))
                collection.Add(item);
        }

        /// <summary>
        /// Adds the entry unless the key is already there; an existing entry keeps its value.
        /// </summary>
        public static void AddUnique<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, value);
        }

        /// <summary>
        /// Inserts the item before the first item that the comparer puts after it, so a sorted list
        /// stays sorted (equal items keep their order of insertion).
        /// </summary>
        public static void InsertSorted<T>(this IList<T> list, T item, IComparer comparer)
        {
            int index = 0;
            while (index < list.Count && comparer.Compare(list[index], item) <= 0)
                index++;
            list.Insert(index, item);
        }

        /// <summary>
        /// Moves the items of the collection into the order they have in order; items that order
        /// does not hold stay after them.
        /// </summary>
        public static void SortUsingObservableCollection<T>(this ObservableCollection<T> collection, IEnumerable<T> order)
        {
            int position = 0;
            foreach (T item in order)
            {
                int index = collection.IndexOf(item);
                if (index < 0)
                    continue;
                if (index != position)
                    collection.Move(index, position);
                position++;
            }
        }

        /// <summary>
        /// Moves the item at oldIndex to the place before the item now at newIndex (a drop position
        /// counted before the move); newIndex equal to Count moves it to the end.
        /// </summary>
        public static void Move(this IList list, int oldIndex, int newIndex)
        {
            object item = list[oldIndex];
            list.RemoveAt(oldIndex);
            if (newIndex > oldIndex)
                newIndex--;
            list.Insert(newIndex, item);
        }
    }
}
