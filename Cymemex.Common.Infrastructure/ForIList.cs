using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// ConcatSingle for a non-generic list, such as a view model's Children, its items taken as T.
    /// It stands apart from ExtensionMethods.ForIEnumerable so that a generic list, which is an
    /// IList too, keeps calling the IEnumerable&lt;T&gt; form without ambiguity.
    /// </summary>
    public static class ForIList
    {
        public static IEnumerable<T> ConcatSingle<T>(this IList source, T item)
        {
            return ForIEnumerable.ConcatSingle(source?.Cast<T>(), item);
        }
    }
}
