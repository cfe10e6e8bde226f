using System;
using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Searches over lists of items that cover consecutive spans [start, end) in order (lines by
    /// their top, fragments by their left, edges by their position), and grouping of sequences.
    /// </summary>
    internal static class Algorithms
    {
        /// <summary>
        /// Finds by binary search the item whose span holds the value. Of several items starting at
        /// the value, the first is found; a value in a gap between two items gives the item before
        /// the gap. Gives -1 for a value before the first item and Count for a value at or after the
        /// end of the last one (0 for an empty list).
        /// </summary>
        public static int FindValue<T, V>(IList<T> list, Func<T, V> getStart, Func<T, V> getEnd, V value)
            where V : IComparable<V>
        {
            int low = 0, high = list.Count;
            // first item whose start is not below the value
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (getStart(list[mid]).CompareTo(value) < 0)
                    low = mid + 1;
                else
                    high = mid;
            }
            if (low < list.Count && getStart(list[low]).CompareTo(value) == 0)
                return low;

            int index = low - 1;
            if (index < 0)
                return list.Count == 0 ? 0 : -1;
            if (index == list.Count - 1 && getEnd(list[index]).CompareTo(value) <= 0)
                return list.Count;
            return index;
        }

        /// <summary>
        /// Gives, in order, the items whose span [start, end) meets the span from start to end.
        /// </summary>
        public static IEnumerable<T> FindRange<T>(IList<T> list, Func<T, double> getStart, Func<T, double> getEnd, double start, double end)
        {
            int index = Math.Max(0, FindValue(list, getStart, getEnd, start));
            for (int i = index; i < list.Count && getStart(list[i]) <= end; i++)
                if (getEnd(list[i]) >= start)
                    yield return list[i];
        }

        /// <summary>
        /// Splits a sequence into runs of consecutive items, each item joining the run of the one
        /// before it when sameGroup(previous, item) holds.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupSequences<T>(IEnumerable<T> items, Func<T, T, bool> sameGroup)
        {
            List<T> group = null;
            T previous = default(T);
            foreach (var item in items)
            {
                if (group != null && !sameGroup(previous, item))
                {
                    yield return group;
                    group = null;
                }
                if (group == null)
                    group = new List<T>();
                group.Add(item);
                previous = item;
            }
            if (group != null)
                yield return group;
        }
    }
}
