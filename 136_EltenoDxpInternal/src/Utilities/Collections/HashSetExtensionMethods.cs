/*
 * Extension methods that add or remove a whole sequence of items on a HashSet, one item at a time.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    internal static class HashSetExtensionMethods
    {
        public static void AddRange<T, T2>(this HashSet<T> @set, IEnumerable<T2> items)
            where T2 : T
        {
            foreach (var item in items)
            {
                @set.Add(item);
            }
        }

        public static void RemoveAll<T>(this HashSet<T> @set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Items that are not in the set are skipped without error.
                @set.Remove(item);
            }
        }
    }
}
