using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Helpers over sequences of connection settings (name and value pairs).
    /// </summary>
    internal static class KeyValuePairExtensions
    {
        /// <summary>Leaves out the pairs whose key is one of the given keys.</summary>
        public static IEnumerable<KeyValuePair<string, TValue>> ExcludeKeys<TValue>(this IEnumerable<KeyValuePair<string, TValue>> pairs, IEqualityComparer<string> comparer, IEnumerable<string> keys)
        {
            var excluded = new HashSet<string>(keys, comparer);
            return pairs.Where(pair => !excluded.Contains(pair.Key));
        }

        /// <summary>Leaves out the pairs whose key is one of the given keys.</summary>
        public static IEnumerable<KeyValuePair<string, TValue>> ExcludeKeys<TValue>(this IEnumerable<KeyValuePair<string, TValue>> pairs, IEqualityComparer<string> comparer, params string[] keys)
        {
            return ExcludeKeys(pairs, comparer, (IEnumerable<string>)keys);
        }

        /// <summary>
        /// Builds a dictionary of the pairs, with the given key comparer (the default one when
        /// null); a repeated key throws.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, IEqualityComparer<TKey> comparer = null)
        {
            return pairs.ToDictionary(pair => pair.Key, pair => pair.Value, comparer);
        }
    }
}
