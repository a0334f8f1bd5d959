/*
 * Caches cube metadata in two levels: first by connection ID, then by a key that joins the
 * MDX-safe catalog and cube names with a dot. TryAdd reports whether the stored entry changed, and
 * MetadataFor lists the entries held for one connection. Neither dictionary is locked.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Metadata cache, kept per connection and cube.
    /// </summary>
    internal sealed class CubeMetadataCache
    {
        internal bool TryAdd(string connectionId, string catalogName, string cubeName, CubeMetadata metadata)
        {
            string key = MdolapUtilityMethods.MakeMdxSafeName(catalogName) + "." + MdolapUtilityMethods.MakeMdxSafeName(cubeName);
            if (!this.metadataCache.TryGetValue(connectionId, out Dictionary<string, CubeMetadata> connectionData))
            {
                connectionData = new Dictionary<string, CubeMetadata>();
                this.metadataCache[connectionId] = connectionData;
                connectionData[key] = metadata;
                return true;
            }

            // An entry counts as unchanged only when both the schema and data modification times
            // match ordinally. In that case the cached object is kept and false is returned;
            // otherwise the entry is added or replaced and true is returned.
            if (connectionData.TryGetValue(key, out CubeMetadata oldMetadata) && string.Equals(oldMetadata.SchemaModificationTime, metadata.SchemaModificationTime, StringComparison.Ordinal) && string.Equals(oldMetadata.DataModificationTime, metadata.DataModificationTime, StringComparison.Ordinal))
            {
                return false;
            }
            connectionData[key] = metadata;
            return true;
        }

        internal IEnumerable<CubeMetadata> MetadataFor(string connectionId)
        {
            // An unknown connection yields an empty sequence rather than null, and the temporary
            // dictionary is not stored.
            if (!this.metadataCache.TryGetValue(connectionId, out Dictionary<string, CubeMetadata> connectionData))
            {
                connectionData = new Dictionary<string, CubeMetadata>();
            }
            return connectionData.Values;
        }

        private readonly Dictionary<string, Dictionary<string, CubeMetadata>> metadataCache = new Dictionary<string, Dictionary<string, CubeMetadata>>();
    }
}
