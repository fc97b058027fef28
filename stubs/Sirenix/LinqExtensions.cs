// Stand-in for Sirenix.Utilities.LinqExtensions (Odin's utility library): the collection helpers the code calls, as working code.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>True when the list is null or holds no element.</summary>
        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

        /// <summary>Calls the action on each element, in order; returns the source.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) action(item);
            return source;
        }

        /// <summary>Adds each element of the collection to the end of the list.</summary>
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> collection)
        {
            foreach (T item in collection) list.Add(item);
        }
    }
}
