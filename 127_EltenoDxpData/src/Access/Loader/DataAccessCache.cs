/*
 * Caches adapter query results per key so that repeated requests share one computed item, and
 * evicts entries on a background thread. GetAdapterQueryResult finds or adds a DataAccessCacheItem
 * under the dictionary lock and records the hit or miss in the counters and listeners. It then
 * lets the item compute or return the result outside that lock. A failed result whose error is not
 * irrevocable drops the entry again, so the next call retries. The cleaner thread wakes about
 * every five seconds, evicts items whose BestBefore has passed and releases their tables; Clear
 * does the same for every item, and Dispose stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;



namespace Elteno.Dxp.Data.Access.Loader
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataAccessCache : IDisposable
    {
        /// <summary>
        /// Guards the shutdown flag and is the monitor the cleaner waits on, so Dispose can wake it
        /// at once instead of after the five-second timeout.
        /// </summary>
        private readonly object shutdownLock = new object();

        /// <summary>
        /// The dictionary itself is the lock for every read or change of it. Keys compare only by
        /// hash value, so a lookup with a fresh key of the same hash finds the old entry, which
        /// keeps its old expiration.
        /// </summary>
        private readonly IDictionary<DataAccessCacheKey, DataAccessCacheItem> cachedItems = new Dictionary<DataAccessCacheKey, DataAccessCacheItem>();

        private readonly CxxSession session;

        private Thread cleaner;

        private bool shutdown;

        internal DataAccessCache(CxxSession session)
        {
            this.session = session;
            // A background thread does not keep the process alive; this one runs until Dispose
            // sets shutdown.
            this.cleaner = new Thread(this.CleanUp)
            {
                Name = "DataAccessCache.CleanUp", IsBackground = true, Priority = ThreadPriority.BelowNormal
            };
            this.cleaner.Start();
        }

        public delegate void CacheEventHandler(object sender, CacheEventArgs args);

        public event CacheEventHandler CacheEvent;

        public int ItemCount
        {
            get
            {
                lock (this.cachedItems)
                {
                    return this.cachedItems.Count;
                }
            }
        }

        /// <summary>
        /// The lock is taken when enumeration starts and held until enumeration ends or the
        /// enumerator is disposed, so every other cache operation waits until the caller finishes
        /// iterating.
        /// </summary>
        public IEnumerable<Tuple<DataAccessCacheKey, DataAccessCacheItem>> GetEntriesForMonitoring()
        {
            lock (this.cachedItems)
            {
                foreach (var kvp in this.cachedItems.ToList())
                {
                    yield return new Tuple<DataAccessCacheKey, DataAccessCacheItem>(kvp.Key, kvp.Value);
                }
            }
        }

        public DataAdapterMethodResult<DataAdapterQueryResultContent> GetAdapterQueryResult(
            CxxSession cxxSession, 
            DataAccessCacheKey key, 
            Func<DataAdapterMethodResult<DataAdapterQueryResultContent>> executeExternalQuery)
        {
            var isCacheHit = false;
            DataAccessCacheItem item;

            // Only the lookup and insert happen under the dictionary lock; the query itself runs
            // later inside the item, so slow queries for one key do not block callers of other
            // keys.
            lock (this.cachedItems)
            {
                if (!this.cachedItems.TryGetValue(key, out item))
                {
                    item = new DataAccessCacheItem(key);
                    this.cachedItems.Add(key, item);
                }
                else
                {
                    isCacheHit = true;
                }
            }

            DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.RegisterCacheRequest(isCacheHit);
            this.NotifyListeners(isCacheHit);

            // Concurrent callers with the same key share this item, and the item's own lock makes
            // them wait for a single computation.
            var result = item.GetQueryResult(cxxSession, executeExternalQuery);

            // Errors that are not irrevocable are removed so a later call runs the query again;
            // irrevocable errors stay stored in the item until the cleaner evicts it.
            if (result.Successful == false && result.Error.IsIrrevocable() == false) // dont cache certain errors
            {
                lock (this.cachedItems)
                {
                    this.cachedItems.Remove(item.Key);
                    item.ReleaseResources(this.session.ColumnManager);
                }
            }

            return result;
        }

        public void Clear()
        {
            // Items are collected under the lock but released after it, so table cleanup does not
            // hold up other callers.
            var clear = new List<DataAccessCacheItem>();
            lock (this.cachedItems)
            {
                clear.AddRange(this.cachedItems.Values);
                this.cachedItems.Clear();
                DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.SetCurrentItemCount(0);
            }

            if (clear.Count > 0)
            {
                DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.RegisterGarbageCollection(clear.Count);
            }

            var columnManager = new CxxColumnManager(this.session);
            clear.ForEach(
                item =>
                    {
                        // Marking first makes an item that is still computing release the table it
                        // stores as soon as its query finishes.
                        item.MarkForRelease();
                        item.ReleaseResources(columnManager);
                    });

            clear.Clear();
        }

        public void Dispose()
        {
            // Only the first call finds a thread; later calls do nothing.
            var t = this.cleaner;

            if (t != null)
            {
                lock (this.shutdownLock)
                {
                    this.shutdown = true;
                    // Wakes the cleaner from its timed wait so it sees the flag and exits its
                    // loop.
                    Monitor.PulseAll(this.shutdownLock);
                }

                this.cleaner = null;
            }
        }

        private void CleanUp()
        {
            while (true)
            {
                lock (this.shutdownLock)
                {
                    if (this.shutdown)
                    {
                        break;
                    }

                    // Wait gives up the lock for up to 5000 ms; shutdown is checked again after
                    // waking because Dispose pulses this monitor.
                    Monitor.Wait(this.shutdownLock, 5000);
                    if (this.shutdown)
                    {
                        break;
                    }
                }

                var currentTime = DateTime.Now;

                var removed = new List<DataAccessCacheItem>();
                lock (this.cachedItems)
                {
                    // One timestamp is used for the whole pass. A key built without an expiration
                    // has default(DateTime), which every current time is later than, so such an
                    // entry is evicted on the next pass.
                    removed.AddRange(this.cachedItems.Values.Where(item => currentTime > item.BestBefore));
                    removed.ForEach(item => this.cachedItems.Remove(item.Key));
                }

                if (removed.Count > 0)
                {
                    DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.RegisterGarbageCollection(removed.Count);
                }

                var columnManager = new CxxColumnManager(this.session);
                removed.ForEach(
                    item =>
                        {
                            item.MarkForRelease();
                            item.ReleaseResources(columnManager);
                        });

                lock (this.cachedItems)
                {
                    // The counter gets the count left after eviction, read under the lock so it
                    // matches the dictionary at that moment.
                    DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.SetCurrentItemCount(this.cachedItems.Count);
                }

                if (removed.Count > 0)
                {
                    // Evictions are reported to listeners as a non-hit event.
                    this.NotifyListeners(false);
                }
            }
        }

        private void NotifyListeners(bool cacheHit)
        {
            // Handlers run on the calling thread: the requesting thread for lookups, the cleaner
            // thread for evictions.
            if (this.CacheEvent != null)
            {
                this.CacheEvent(this, new CacheEventArgs(cacheHit));
            }
        }

        public class CacheEventArgs : EventArgs
        {
            public CacheEventArgs(bool hit)
            {
                this.CacheHit = hit;
            }

            public bool CacheHit { get; private set; }
        }
    }
}
