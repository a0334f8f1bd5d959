using System;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using System.Collections.Generic;

    /// <summary>
    /// A facility to maintain a map between the reference-string of a connection
    /// and it's associated client-ID (from the C++-code).  Notice that this could
    /// have been an IDictionary<string, long> except that we need some methods
    /// not supported by this interface.
    /// </summary>
    internal sealed class ConnectionMappings
    {
        private readonly Dictionary<string, long> mappings = new Dictionary<string, long>();
        private readonly object thisLock = new object();

        /// <summary>
        /// Gets or sets the client-ID for the supplied connection reference-string.
        /// </summary>
        internal long this[string key]
        {
            // IDictionray<,> indexer
            get { lock (this.thisLock) { return this.mappings[key]; } }
            // Setting an existing key replaces its client ID.
            set { lock (this.thisLock) { this.mappings[key] = value; } }
        }

        /// <summary>
        /// Empty the set of stored mappings.
        /// </summary>
        internal void Clear()
        {
            lock (this.thisLock) { this.mappings.Clear(); }
        }

        /// <summary>
        /// Perform the supplied action on each map entry.
        /// </summary>
        /// <param name="action">An action taking the connection string and its client-ID as arguments.</param>
        internal void ForEachEntryDo(Action<string, long> action)
        {
            // The action runs while the lock is held, so it must not call back into this object
            // from another thread, and must not change the map.
            lock (this.thisLock) { foreach (KeyValuePair<string, long> entry in this.mappings) { action(entry.Key, entry.Value); } }
        }
    }
}
