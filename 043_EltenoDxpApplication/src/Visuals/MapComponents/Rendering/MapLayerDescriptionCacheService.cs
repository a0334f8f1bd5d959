using System;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Cache per instance of Elteno for caching map tile meta data and WMS capabilities.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class MapLayerDescriptionCacheService : IDisposableService
    {
        /// <summary>
        /// Tile descriptions and WMS data have separate locks, so tile lookups do not wait behind a
        /// WMS download.
        /// </summary>
        private readonly object tileCacheLock = new object();
        private readonly DataCache<string, MapTileMetaData> mapTileDescriptionCache = new DataCache<string, MapTileMetaData>();

        private readonly object wmsCapabilitiesCacheLock = new object();
        private readonly DataCache<string, WmsCapabilities> mapWmsCapabilitiesCache = new DataCache<string, WmsCapabilities>();
        private readonly DataCache<string, WmsRawDataResult> wmsTimeoutCache = new DataCache<string, WmsRawDataResult>();

        /// <summary>Initializes a new instance of the <see cref="MapLayerDescriptionCacheService" /> class.</summary>
        public MapLayerDescriptionCacheService()
        {
            // Tile metadata is kept longest, capabilities for a shorter time, and failed WMS
            // results only briefly, so an unreachable service is retried after five minutes.
            this.mapTileDescriptionCache.DefaultMaxAge = TimeSpan.FromHours(2);
            this.mapWmsCapabilitiesCache.DefaultMaxAge = TimeSpan.FromMinutes(30);
            this.wmsTimeoutCache.DefaultMaxAge = TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Adds the tile description.
        /// </summary>
        /// <param name="layer">The layer to use as description.</param>
        /// <param name="mapTileMetaData">The map tile meta data.</param>
        public void AddMapTileDescriptionForLayer(TileLayer layer, MapTileMetaData mapTileMetaData)
        {
            // The layer's tile description string is the key, so layers with equal descriptions
            // share one cache entry.
            var key = layer.GetTileDescriptionString();
            lock (this.tileCacheLock)
            {
                this.mapTileDescriptionCache.Set(key, mapTileMetaData);
            }
        }

        /// <summary>
        /// Removes the tile description.
        /// </summary>
        /// <param name="layer">The layer to use for removing.</param>
        public void RemoveMapTileDescriptionForLayer(TileLayer layer)
        {
            var key = layer.GetTileDescriptionString();
            lock (this.tileCacheLock)
            {
                this.mapTileDescriptionCache.Remove(key);
            }
        }

        /// <summary>
        /// Removes the WMS capabilities description for layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public void RemoveMapWmsDescriptionForLayer(WmsLayer layer)
        {
            // Layers without a base URI have no key, so there is nothing to remove.
            if (layer.ServiceBaseUri == null)
            {
                return;
            }

            lock (this.wmsCapabilitiesCacheLock)
            {
                // Both the capabilities and any stored failure are removed, so the next lookup
                // downloads again.
                this.mapWmsCapabilitiesCache.Remove(layer.ServiceBaseUri.ToString());
                this.wmsTimeoutCache.Remove(layer.ServiceBaseUri.ToString());
            }
        }

        /// <summary>
        /// Tries the get map tile description for layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="mapTileMetaData">The map tile meta data.</param>
        /// <returns>True if the result was found in the cache.</returns>
        public bool TryGetMapTileDescriptionForLayer(TileLayer layer, out MapTileMetaData mapTileMetaData)
        {
            var key = layer.GetTileDescriptionString();
            lock (this.tileCacheLock)
            {
                return this.mapTileDescriptionCache.TryGetValue(key, out mapTileMetaData);
            }
        }

        /// <summary>
        /// Try getting description for the WMS layer.
        /// </summary>
        /// <param name="layer">The layer to get description for.</param>
        /// <param name="wmsCapabilities">> WMS capabilities.</param>
        /// <returns>True if description associated with given layer exists in the cache</returns>
        public bool TryGetMapWmsDescriptionForLayer(WmsLayer layer, out WmsCapabilities wmsCapabilities)
        {
            // Without a base URI no cache key exists; this reports a miss rather than throwing.
            if (layer.ServiceBaseUri == null)
            {
                wmsCapabilities = null;
                return false;
            }

            lock (this.wmsCapabilitiesCacheLock)
            {
                // This overload only reads the cache and never downloads.
                return this.mapWmsCapabilitiesCache.TryGetValue(layer.ServiceBaseUri.ToString(), out wmsCapabilities);
            }
        }

        /// <summary>
        /// Tries the get map WMS description for layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="downloader">The downloader.</param>
        /// <param name="issueCollection">The issue collection.</param>
        /// <param name="wmsCapabilities">The capabilities.</param>
        /// <returns>True if the result was found in the cache.</returns>
        public bool TryGetMapWmsDescriptionForLayer(WmsLayer layer, Func<bool, WmsRawDataResult> downloader, VisualizationIssueCollection issueCollection, out WmsCapabilities wmsCapabilities)
        {
            if (layer.ServiceBaseUri == null)
            {
                wmsCapabilities = null;
                return false;
            }

            // The base URI string is the key, so all layers on the same service share capabilities
            // and failure state.
            var key = layer.ServiceBaseUri.ToString();
            // The download runs while the lock is held, so concurrent requests for any WMS service
            // wait for it and do not download twice.
            lock (this.wmsCapabilitiesCacheLock)
            {
                if (this.mapWmsCapabilitiesCache.TryGetValue(key, out wmsCapabilities) == true)
                {
                    return true;
                }

                // A stored failure for this key stops a new download until its five minute age
                // runs out.
                if (this.wmsTimeoutCache.TryGetValue(key, out var wmsResult) == false || wmsResult == null)
                {
                    wmsResult = downloader(false);

                    // A null result is neither cached nor reported, so the next call tries the
                    // download again.
                    if (wmsResult == null)
                    {
                        return false;
                    }

                    wmsCapabilities = wmsResult.WmsCapabilities;
                    if (wmsCapabilities == null)
                    {
                        // A failed download is reported and remembered, so repeated renders within
                        // the timeout report the same issue without contacting the service.
                        issueCollection.Report(wmsResult.IssueTitle, wmsResult.IssueMessage, wmsResult.IssueRank);
                        this.wmsTimeoutCache.Set(key, wmsResult);
                        return false;
                    }
                }
                else
                {
                    // The stored failure is reported again on each call, so every render shows the
                    // issue.
                    issueCollection.Report(wmsResult.IssueTitle, wmsResult.IssueMessage, wmsResult.IssueRank);
                    return false;
                }

                // do not cache authenticated stream/s
                if (layer.UseCredentials == false)
                {
                    this.mapWmsCapabilitiesCache.Set(key, wmsCapabilities);
                }
                return true;
            }
        }

        /// <summary>
        /// Disposes members of the cache, such as the cache instances.
        /// </summary>
        public void Dispose()
        {
            // Each cache is disposed under its own lock, so disposal waits for any lookup or
            // download in progress.
            lock (this.tileCacheLock)
            {
                this.mapTileDescriptionCache.Dispose();
            }

            lock (this.wmsCapabilitiesCacheLock)
            {
                this.mapWmsCapabilitiesCache.Dispose();
            }
        }
    }
}
