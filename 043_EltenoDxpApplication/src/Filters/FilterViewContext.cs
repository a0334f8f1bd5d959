/*
 * A store of arbitrary values keyed by Guid. It is backed by a concurrent dictionary, so it can be
 * read and written from more than one thread, and setting an existing key replaces its value.
 */
using System;
using System.Collections.Concurrent;

namespace Elteno.Dxp.Application.Filters
{
    internal sealed class FilterViewContext
    {
        private readonly ConcurrentDictionary<Guid, object> items = new ConcurrentDictionary<Guid, object>();

        public void SetValue(Guid id, object value)
        {
            items[id] = value;
        }

        public bool TryGetValue<T>(Guid id, out T value)
        {
            object obj;
            if (items.TryGetValue(id, out obj))
            {
                // The cast throws InvalidCastException when the stored value is not a T. A stored
                // null unboxed to a value type T throws instead of returning false.
                value = (T) obj;
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
