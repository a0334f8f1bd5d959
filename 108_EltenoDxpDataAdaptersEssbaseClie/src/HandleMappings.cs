/*
 * A lock-guarded map from numeric keys to open handles, which the handlers share to look up,
 * register and release them.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    /// <summary>
    /// This represents the list of open handles.
    /// </summary>
    internal sealed class HandleMappings<T>
    {
        internal bool TryGetValue(long key, out T value)
        {
            // Every operation locks on the instance, because Dictionary does not support
            // concurrent writers. Add replaces an existing key, and removing an absent key does
            // nothing.
            lock (this)
            {
                return mappings.TryGetValue(key, out value);
            }
        }

        internal void Add(long key, T value)
        {
            lock (this)
            {
                mappings[key] = value;
            }
        }

        internal void Remove(long key)
        {
            lock (this)
            {
                mappings.Remove(key);
            }
        }

        private readonly Dictionary<long, T> mappings = new Dictionary<long, T>();
    }
}
