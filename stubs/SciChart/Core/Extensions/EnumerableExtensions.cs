// Stand-in for the SciChart charting library (not the original).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Core.Extensions
{
    /// <summary>
    /// Helpers over sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence has no element.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Runs the action on each element, in order.
        /// </summary>
        public static void ForEachDo<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
