/*
 * Compares key-value pairs by calling Equals on both key and value, and hashes them by combining
 * both hash codes; one shared Instance serves all callers.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class KeyValuePairEqualityComparer<TKey, TValue> : IEqualityComparer<KeyValuePair<TKey, TValue>>
    {
        public static readonly IEqualityComparer<KeyValuePair<TKey, TValue>> Instance = new KeyValuePairEqualityComparer<TKey, TValue>();

        public bool Equals(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y)
        {
            return x.Key.Equals(y.Key) && x.Value.Equals(y.Value);
        }

        public int GetHashCode(KeyValuePair<TKey, TValue> obj)
        {
            const int HASH_FACTOR = 37;
            unchecked    // Allow arithmetic overflow.
            {
                // Example: key hash 5 and value hash 7 give ((23 * 37) + 5) * 37 + 7 = 31679;
                // overflow wraps instead of throwing.
                var hash = 23;
                hash = (hash * HASH_FACTOR) + obj.Key.GetHashCode();
                return (hash * HASH_FACTOR) + obj.Value.GetHashCode();
            }
        }
    }
}
