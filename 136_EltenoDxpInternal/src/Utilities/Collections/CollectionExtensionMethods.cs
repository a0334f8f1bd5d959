using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// Extension methods that fill or refill lists and dictionaries in place.
    /// </summary>
    internal static class CollectionExtensionMethods
    {
        /// <summary>
        /// Replaces the items of the collection with the given items, in their order; the
        /// collection object itself stays the same.
        /// </summary>
        public static void Replace<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // The items are copied first, so the collection may be refilled from itself.
            List<T> copy = new List<T>(items);
            collection.Clear();
            foreach (T item in copy)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds the given items to the collection, in their order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds the given entries to the dictionary; a key already held throws.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            foreach (KeyValuePair<TKey, TValue> entry in entries)
            {
                dictionary.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Makes a dictionary of the given entries; a key given twice throws.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            foreach (KeyValuePair<TKey, TValue> entry in entries)
            {
                result.Add(entry.Key, entry.Value);
            }

            return result;
        }

        /// <summary>
        /// Replaces the entries of the dictionary with the given entries; the dictionary object
        /// itself stays the same.
        /// </summary>
        public static void Replace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            List<KeyValuePair<TKey, TValue>> copy = new List<KeyValuePair<TKey, TValue>>(entries);
            dictionary.Clear();
            foreach (KeyValuePair<TKey, TValue> entry in copy)
            {
                dictionary.Add(entry.Key, entry.Value);
            }
        }
    }
}
