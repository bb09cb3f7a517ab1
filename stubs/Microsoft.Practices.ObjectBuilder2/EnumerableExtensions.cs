// Stand-in for ObjectBuilder2 (Microsoft.Practices.ObjectBuilder2, shipped with Unity 2): the ForEach extension the code calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on every item of the sequence, in order.</summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            if (sequence == null) throw new ArgumentNullException("sequence");
            if (action == null) throw new ArgumentNullException("action");
            foreach (TItem item in sequence)
            {
                action(item);
            }
        }
    }
}
