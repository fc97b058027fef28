/*
 * Extension helpers for lists: head/tail deconstruction, index access that checks bounds, and
 * sequence comparison that accepts a null first sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Script.Util
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Allows "var (first, rest) = list"; an empty list gives default and an empty rest, and
        /// rest is always a new list.
        /// </summary>
        public static void Deconstruct<T>(this IList<T> list, out T first, out IList<T> rest)
        {
            first = list.Count > 0 ? list[0] : default;
            rest = list.Skip(1).ToList();
        }

        public static void Deconstruct<T>(this IList<T> list, out T first, out T second, out IList<T> rest)
        {
            first = list.Count > 0 ? list[0] : default;
            second = list.Count > 1 ? list[1] : default;
            rest = list.Skip(2).ToList();
        }

        /// <summary>
        /// A null list or an out-of-range index returns def, e.g. index 5 on three items.
        /// </summary>
        public static T GuardedIndex<T>(this IList<T> list, int index, T def=default)
        {
            if (list is null || index < 0 || index >= list.Count)
            {
                return def;
            }
            return list[index];
        }

        /// <summary>
        /// Compares the elements in order; a null first sequence equals only a null second.
        /// </summary>
        public static bool Compare<T>(this IEnumerable<T> first, List<T> second)
        {
            if (first == null)
            {
                return second == null;
            }
            
            return first.SequenceEqual(second);
        }
    }
}
