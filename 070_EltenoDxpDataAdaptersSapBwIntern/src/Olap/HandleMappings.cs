/*
 * Wraps a Dictionary keyed by long handles so that lookup, add and remove each run under a lock on
 * the instance itself. Add overwrites an existing key instead of throwing, and Remove ignores a
 * key that is not present.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides thread-safe mappings for collection of long keys with values.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    internal sealed class HandleMappings<T>
    {
        private readonly Dictionary<long, T> mappings = new Dictionary<long, T>();

        internal bool TryGetValue(long key, out T value)
        {
            lock (this)
            {
                return this.mappings.TryGetValue(key, out value);
            }
        }

        internal void Add(long key, T value)
        {
            lock (this)
            {
                this.mappings[key] = value;
            }
        }

        internal void Remove(long key)
        {
            lock (this)
            {
                this.mappings.Remove(key);
            }
        }
    }
}
