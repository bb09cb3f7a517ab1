using System;
using System.Collections.Generic;
using System.Linq;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// Array helpers for the XML-serialized models, whose lists are arrays (null when empty): each
    /// returns a new array, to be assigned back (a.GSE = a.GSE.AddToArray(gse)).
    /// </summary>
    public static class ForArray
    {
        /// <summary>
        /// A copy with the item appended; a null array gives a one-item array.
        /// </summary>
        public static T[] AddToArray<T>(this T[] array, T item)
        {
            return array.Insert(array == null ? 0 : array.Length, item);
        }

        /// <summary>
        /// A copy without the item (every occurrence of it); a null array stays null.
        /// </summary>
        public static T[] DeleteFromArray<T>(this T[] array, T item)
        {
            if (array == null)
                return null;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            return array.Where(element => !comparer.Equals(element, item)).ToArray();
        }

        /// <summary>
        /// A copy without the count items that start at index: DeleteRangeFromArray(0, 1) drops the
        /// first item.
        /// </summary>
        public static T[] DeleteRangeFromArray<T>(this T[] array, int index, int count)
        {
            List<T> list = new List<T>(array);
            list.RemoveRange(index, count);
            return list.ToArray();
        }

        /// <summary>
        /// A copy with the item inserted at index: Insert(lines, 0, first) puts it first.
        /// </summary>
        public static T[] Insert<T>(this T[] array, int index, T item)
        {
            List<T> list = array == null ? new List<T>() : new List<T>(array);
            list.Insert(index, item);
            return list.ToArray();
        }

        /// <summary>
        /// A copy with the items inserted at index, in their order: InsertRange(2, new[] { a, b })
        /// puts a at 2 and b at 3.
        /// </summary>
        public static T[] InsertRange<T>(this T[] array, int index, IEnumerable<T> items)
        {
            List<T> list = array == null ? new List<T>() : new List<T>(array);
            list.InsertRange(index, items);
            return list.ToArray();
        }

        /// <summary>
        /// A copy with the item at oldIndex moved before the item now at newIndex (a drop position
        /// counted before the move); newIndex equal to Length moves it to the end.
        /// </summary>
        public static T[] Move<T>(this T[] array, int oldIndex, int newIndex)
        {
            List<T> list = new List<T>(array);
            T item = list[oldIndex];
            list.RemoveAt(oldIndex);
            if (newIndex > oldIndex)
                newIndex--;
            list.Insert(newIndex, item);
            return list.ToArray();
        }
    }
}
