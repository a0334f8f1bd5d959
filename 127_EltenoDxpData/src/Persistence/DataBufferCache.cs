/*
 * Maps buffer ids to buffers, with every access to the map made under the syncRoot lock. Buffers
 * enter only through AddDeserializedBuffer and are read by id through GetBuffer, and a copy of the
 * whole map is available for cloning.
 */
namespace Elteno.Dxp.Data.Persistence
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// Helper class that caches all data buffers in the analysis.
    /// </summary>
    internal class DataBufferCache
    {
        private readonly Dictionary<string, IList> idToBuffer;

        private readonly object syncRoot = new object();

        public DataBufferCache()
        {
            this.idToBuffer = new Dictionary<string, IList>();
        }

        [DoNotUseOutsideAssembly]
        internal Dictionary<string, IList> DictionaryForClone
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Returns a copy of the map taken under the lock. The buffers in the copy are
                    // the same objects, not copies.
                    return new Dictionary<string, IList>(this.idToBuffer);
                }
            }
        }

        public IList GetBuffer(string id)
        {
            lock (this.syncRoot)
            {
                IList buffer;
                if (this.idToBuffer.TryGetValue(id, out buffer))
                {
                    return buffer;
                }
            }

            // A missing id throws ArgumentException, which is raised after the lock has been
            // released.
            throw new ArgumentException("The buffer does not exist.");
        }

        [DoNotUseOutsideAssembly]
        internal void AddDeserializedBuffer(string guid, IList buffer)
        {
            lock (this.syncRoot)
            {
                // Dictionary.Add throws ArgumentException if the id is already present, so each id
                // can be added only once.
                this.idToBuffer.Add(guid, buffer);
            }
        }
    }
}
