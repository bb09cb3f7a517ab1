// Stand-in for Continuous LINQ (ContinuousLinq): ReadOnlyContinuousCollection, the read-only, observable result of a continuous query.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ContinuousLinq
{
    /// <summary>
    /// The result of a continuous Where, OrderBy or Select: a read-only list that raises CollectionChanged as it follows
    /// its source. Only the query that made it changes it. It keeps its source alive; the source holds it only weakly,
    /// so a result nobody holds any more stops following and is collected.
    /// </summary>
    public abstract class ReadOnlyContinuousCollection<T> : ReadOnlyObservableCollection<T>
    {
        private readonly ObservableCollection<T> output;

        internal ReadOnlyContinuousCollection(ObservableCollection<T> output) : base(output)
        {
            this.output = output;
        }

        /// <summary>Raised after each change that the query makes.</summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }

        internal ObservableCollection<T> Output
        {
            get { return output; }
        }

        /// <summary>
        /// Brings the list to the wanted sequence with removes, moves and inserts of the items that differ, so views
        /// keep the items (and their selection) that stay.
        /// </summary>
        internal void Sync(IList<T> wanted)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            Dictionary<Key, int> left = new Dictionary<Key, int>();
            foreach (T item in wanted)
            {
                int count;
                left.TryGetValue(new Key(item), out count);
                left[new Key(item)] = count + 1;
            }
            for (int i = output.Count - 1; i >= 0; i--)
            {
                Key key = new Key(output[i]);
                int count;
                if (left.TryGetValue(key, out count) && count > 0)
                    left[key] = count - 1;
                else
                    output.RemoveAt(i);
            }
            for (int i = 0; i < wanted.Count; i++)
            {
                if (i < output.Count && comparer.Equals(output[i], wanted[i]))
                    continue;
                int found = -1;
                for (int j = i + 1; j < output.Count; j++)
                {
                    if (comparer.Equals(output[j], wanted[i]))
                    {
                        found = j;
                        break;
                    }
                }
                if (found >= 0)
                    output.Move(found, i);
                else
                    output.Insert(i, wanted[i]);
            }
        }

        /// <summary>Dictionary key that also takes null items.</summary>
        private struct Key
        {
            private readonly T value;

            public Key(T value)
            {
                this.value = value;
            }

            public override bool Equals(object obj)
            {
                return obj is Key && EqualityComparer<T>.Default.Equals(value, ((Key)obj).value);
            }

            public override int GetHashCode()
            {
                return value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(value);
            }
        }
    }
}
