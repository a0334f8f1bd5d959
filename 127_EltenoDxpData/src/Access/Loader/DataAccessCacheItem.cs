/*
 * Holds one cached query result and makes concurrent requests for it compute it only once.
 * GetQueryResult waits while another thread computes, then returns a stored error or revives the
 * stored weak table. Otherwise it runs the supplied query outside its lock and stores either the
 * error or a weak table with its metadata. MarkForRelease and ReleaseResources let the cache drop
 * the table, even while a computation is running.
 */
using System;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;



namespace Elteno.Dxp.Data.Access.Loader
{
    using System.Diagnostics.CodeAnalysis;

    [DoNotUseOutsideAssembly]
    internal sealed class DataAccessCacheItem
    {
        /// <summary>
        /// True while one thread runs the query; other callers wait on this object's monitor until
        /// it is reset.
        /// </summary>
        private bool isComputing;

        private DataBundle dataBundle;

        /// <summary>
        /// Once set, this is never cleared, so every later caller gets the same error without
        /// rerunning the query.
        /// </summary>
        private DataAdapterError error;
        private bool isMarkedForRelease;

        [DoNotUseOutsideAssembly]
        internal DataAccessCacheItem(DataAccessCacheKey key)
        {
            this.Key = key;
        }

        public DataAccessCacheKey Key { get; }

        public DateTime BestBefore
        {
            get { return this.Key.BestBefore; }
        }

        internal DataAdapterMethodResult<DataAdapterQueryResultContent> GetQueryResult(CxxSession cxxSession, Func<DataAdapterMethodResult<DataAdapterQueryResultContent>> executeExternalQuery)
        {
            var columnManager = new CxxColumnManager(cxxSession);

            // Locks on the item itself; ReleaseResources takes the same lock, which is reentrant
            // for the thread that already holds it.
            lock (this) // Make sure only one thread can compute a missing cache item at a time
            {
                while (this.isComputing) // Wait for any other thread currently busy computing I'm supposed to compute
                {
                    Monitor.Wait(this);
                }

                if (this.error != null)
                {
                    return new DataAdapterMethodResult<DataAdapterQueryResultContent>(this.error);
                }

                if (this.dataBundle != null)
                {
                    // The table is held weakly and may have been reclaimed; if it can be made
                    // strong again, the stored table is returned with its current columns.
                    if (columnManager.TryMakeStrongTable(this.dataBundle.Data))
                    {
                        var metadata = this.dataBundle.Metadata;
                        return new DataAdapterMethodResult<DataAdapterQueryResultContent>(
                            new DataAdapterQueryResultContent(
                                cxxSession,
                                CxxTable.WithAllCurrentColumns(this.dataBundle.Data, cxxSession),
                                metadata));
                    }

                    // The weak table was lost, so its entry is removed and the query runs again
                    // below.
                    DataAccessCachePerformanceCounters.DataAccessCachePerformanceData.RegisterLostWeakTable();
                    this.ReleaseResources(columnManager);
                }

                this.isComputing = true;
            }

            DataAdapterMethodResult<DataAdapterQueryResultContent> result = null;
            try
            {
                // Runs outside the lock, so waiters block on isComputing rather than on the lock.
                // If it throws, result stays null, nothing is stored, and the next waiter computes
                // afresh.
                result = executeExternalQuery();
            }
            finally
            {
                lock (this) // The thread which get the error Removes the item from the Cacheed items dictionary.
                {
                    this.isComputing = false;

                    if (result != null)
                    {
                        if (result.Error != null)
                        {
                            this.error = result.Error;
                        }
                        else
                        {
                            // Only the table id and metadata are kept, and the table is made weak
                            // so the column manager may reclaim it.
                            columnManager.MakeWeakTable(result.Content.Data);
                            this.dataBundle = new DataBundle(result.Content.Metadata, result.Content.Data.Id);
                        }
                    }

                    // Covers eviction that happened during the computation: the table just stored
                    // is released at once, while this caller still gets its result.
                    if (this.isMarkedForRelease)
                    {
                        this.ReleaseResources(columnManager);
                    }

                    // Wakes every waiter; each rechecks isComputing and then the stored error or
                    // table.
                    Monitor.PulseAll(this);
                }
            }

            return result;
        }

        internal void MarkForRelease()
        {
            lock (this)
            {
                this.isMarkedForRelease = true;
            }
        }

        internal void ReleaseResources(CxxColumnManager columnManager)
        {
            lock (this)
            {
                if (this.dataBundle != null)
                {
                    columnManager.RemoveWeakTable(this.dataBundle.Data);
                    this.dataBundle = null;
                }
            }
        }
    }
}
