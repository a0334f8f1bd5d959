using System.Collections.Concurrent;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A dictionary that many threads may read, add to and remove from at once; its Values may be
    /// enumerated while other threads change it.
    /// </summary>
    internal class ThreadSafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, IThreadSafeDictionary<TKey, TValue>
    {
        /// <summary>
        /// Adds the entry, or replaces the value already held for the key.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Removes the key; false when it was not there.
        /// </summary>
        public bool Remove(TKey key)
        {
            TValue old;
            return TryRemove(key, out old);
        }

        /// <inheritdoc/>
        public void MergeSafe(TKey key, TValue newValue)
        {
            AddOrUpdate(key, newValue, (k, v) => newValue);
        }

        /// <inheritdoc/>
        public void RemoveSafe(TKey key)
        {
            Remove(key);
        }
    }
}
