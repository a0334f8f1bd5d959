/*
 * Caches SBDF tables imported from the library inside the Cxx column manager, keyed by library
 * entry id, so a later import of an unchanged entry reuses the stored table instead of reading the
 * file again. CacheData turns an incoming reader into a CxxCreateViewResult, records it in a
 * concurrent dictionary and returns a reader over the stored view. TryGetCachedData looks the id
 * up, requires an identical modified date and strengthens the table again if it had been weakened.
 * When enabled, Init starts a background thread that periodically demotes idle entries to weak
 * tables and drops entries whose table is gone. Init must run before the instance methods, and
 * Dispose stops the thread, which then deletes what is left.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    using log4net;

    /// <summary>
    /// For internal use only. The SBDF cache service should not be kept around after being disposed of.
    /// 
    /// This is an implementation of a cache service for SBDF files stored in the library. When creating a new datasource from a SBDF file a ID for the SBDF data is used.
    /// The datasource will contain the SBDF files library ID, so we can use it to create a unique ID. If the modified time for that file is newer than what is saved in the cache
    /// then the previous data is not valid anymore.
    /// 
    /// The data will be kept in the cache for a timeout time where it will be accessed from there. After that time elapsed the cache will release its handles to the data, and the weak
    /// data source will be cloned by the CXX layer on new accesses so that the cache does not need to perform reads.
    /// </summary>
    internal sealed class SbdfLibraryCacheService : IDisposableService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SbdfLibraryCacheService));
        /// <summary>
        /// One entry per library entry id. The cleaner thread enumerates and removes from this
        /// dictionary while request threads add to it, which ConcurrentDictionary allows without
        /// extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SbdfCacheEntry> cachedTables = new ConcurrentDictionary<Guid, SbdfCacheEntry>();

        /// <summary>
        /// Both guards the shutdown flag and serves as the monitor the cleaner thread waits on, so
        /// the pulse in Dispose can end a wait before the full interval has passed.
        /// </summary>
        private readonly object shutdownLock = new object();
        private bool shutdown;

        /// <summary>
        /// These three are set only by Init; each method copies them into locals and throws if any
        /// is still null, which is how a call made before Init is detected.
        /// </summary>
        private CxxSession session;
        private RegisteredDataPropertyRegister propertyRegistry;
        private GlobalMethodRegistry methodRegistry;

        /// <summary>
        /// Only created when the cache is enabled; it stays null otherwise, and Dispose then skips
        /// the join.
        /// </summary>
        private Thread cleanerThread;

        private ISbdfLibraryCacheConfigurationSettings configurationSettings;

        /// <summary>
        /// Copied once from the settings in Init and false until then, so Preload, TryGetCachedData
        /// and CacheData all do nothing on an uninitialized service.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Preloads SBDF data into cache.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="libraryId">Library ID.</param>
        [CLSCompliant(false)]
        public static void Preload(IServiceProvider serviceProvider, Guid libraryId)
        {
            // Only LibraryException and ImportException are caught and logged; any other exception
            // escapes to the caller.
            try
            {
                SbdfLibraryCacheService sbdfLibraryCacheService = serviceProvider.GetService<SbdfLibraryCacheService>();

                if (sbdfLibraryCacheService == null)
                {
                    Logger.Debug("Could not find sbdf library cache service.");
                    return;
                }

                // Unlike the other overload, a disabled cache returns here without logging.
                if (!sbdfLibraryCacheService.enabled)
                {
                    return;
                }

                InternalLibraryManager libraryManager = serviceProvider.GetService<InternalLibraryManager>();
                if (libraryManager == null)
                {
                    Logger.Debug("Could not find library manager service.");
                    return;
                }

                // An offline library cannot supply the entry, so the preload is skipped quietly
                // instead of letting GetEntry fail.
                if (!libraryManager.IsOnline())
                {
                    return;
                }

                // The entry is fetched with default fields and handed to the overload below, which
                // does the actual load.
                LibraryEntry entry = libraryManager.GetEntry(libraryId, LibraryEntry.Fields.Default);

                Preload(serviceProvider, entry);
            }
            catch (LibraryException exception)
            {
                Logger.Error("Failed to pre-load sbdf file from the library with id " + libraryId, exception);
            }
            catch (ImportException exception)
            {
                Logger.Error("Failed to pre-load sbdf file from the library with id " + libraryId, exception);
            }
        }

        /// <summary>
        /// Preloads SBDF data into cache.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="libraryEntry">Library entry.</param>
        [CLSCompliant(false)]
        public static void Preload(IServiceProvider serviceProvider, LibraryEntry libraryEntry)
        {
            // Repeats the service and enabled checks because this overload can also be called
            // directly with an entry.
            SbdfLibraryCacheService sbdfLibraryCacheService = serviceProvider.GetService<SbdfLibraryCacheService>();

            if (sbdfLibraryCacheService == null)
            {
                Logger.Debug("Could not find sbdf library cache service.");
                return;
            }

            if (!sbdfLibraryCacheService.enabled)
            {
                Logger.Debug("Cache is not enabled.");
                return;
            }

            try
            {
                Logger.DebugFormat("Preloading SBDF file {0}.", libraryEntry.Id);

                SbdfLibraryDataSource dataSource = new SbdfLibraryDataSource(libraryEntry, false);

                // No rows are read here; the query is executed and its reader disposed
                // immediately, and any caching happens on the path that produces the reader.
                using (DataSourceConnection connection = dataSource.Connect(serviceProvider, DataSourcePromptMode.None))
                {
                    using (DataRowReader reader = connection.ExecuteQuery2())
                    {
                        // Return the reader which will immediately be disposed, but the data will stay in the cache.
                    }
                }
            }
            catch (LibraryException exception)
            {
                Logger.Error("Failed to pre-load sbdf file from the library with id " + libraryEntry.IdAsString, exception);
            }
            catch (ImportException exception)
            {
                Logger.Error("Failed to pre-load sbdf file from the library with id " + libraryEntry.IdAsString, exception);
            }
        }

        /// <summary>
        /// Must be called once before the service is used. A null settings object falls back to
        /// DefaultSettings, which enables the cache with a ten-minute sweep interval and a
        /// five-minute timeout.
        /// </summary>
        public void Init(
            CxxSession session,
            RegisteredDataPropertyRegister registeredDataPropertyRegister,
            GlobalMethodRegistry methodRegistry,
            ISbdfLibraryCacheConfigurationSettings configurationSettings)
        {
            this.configurationSettings = configurationSettings ?? new DefaultSettings();

            this.session = session;
            this.propertyRegistry = registeredDataPropertyRegister;
            this.methodRegistry = methodRegistry;

            this.enabled = this.configurationSettings.Enabled;

            Logger.Debug("Initializing SBDF Library Cache Service, enabled: " + this.enabled);

            if (this.enabled)
            {
                // Background so that the thread cannot keep the process alive; Dispose still
                // signals and joins it for an orderly stop.
                this.cleanerThread = new Thread(this.BackgroundCleaner) { IsBackground = true };
                this.cleanerThread.Start();
            }
        }

        /// <summary>
        /// Returns true only when an entry exists for the id, its modified date matches exactly and
        /// its table can still be made strong. On success the caller owns the returned reader and
        /// must dispose it.
        /// </summary>
        public bool TryGetCachedData(LibraryEntry libraryEntry, out DataRowReader dataRowReader)
        {
            // A disabled cache reports a miss before any argument checks, so a non-SBDF entry only
            // throws when the cache is on.
            if (!this.enabled)
            {
                dataRowReader = null;
                return false;
            }

            if (TraceLogger.IsTraceEnabled(Logger))
            {
                TraceLogger.TraceFormat(Logger, "Trying to get cached data for library entry: {0}.", libraryEntry.IdAsString);
            }

            // A wrong item type is a caller error and throws rather than counting as a miss.
            if (libraryEntry.ItemType.Type != InternalLibraryItemType.KnownType.SbdfData)
            {
                Logger.ErrorFormat("Trying to get cached data for library entry which is not sbdf: {0}.", libraryEntry.IdAsString);
                throw new InvalidOperationException("Trying to get cached data for library entry which is not sbdf.");
            }

            // Each field is read once into a local so the whole lookup uses one consistent set of
            // references.
            Elteno.Dxp.Data.Cxx.CxxSession cachedSession = this.session;
            GlobalMethodRegistry cachedMethodRegistry = this.methodRegistry;
            RegisteredDataPropertyRegister cachedRegisteredDataPropertyRegistry = this.propertyRegistry;

            if (cachedSession == null || cachedRegisteredDataPropertyRegistry == null || cachedMethodRegistry == null)
            {
                Logger.Error("Could not find cached data since the cache is not initialized.");
                throw new InvalidOperationException("Could not cache library data since the cache is not initialized.");
            }

            SbdfCacheEntry cacheEntry;

            // Try to get registered cache info
            if (!this.cachedTables.TryGetValue(libraryEntry.Id, out cacheEntry))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Could not get cached data for library entry: {0}.", libraryEntry.IdAsString);
                }

                dataRowReader = null;
                return false;
            }

            // Return false if it is too old data
            if (cacheEntry.LibraryEntry.ModifiedDate != libraryEntry.ModifiedDate)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Could not get cached data for library entry since data is too old: {0}.", libraryEntry.IdAsString);
                }

                dataRowReader = null;
                return false;
            }

            // Clone a strong reference to the data
            CxxCreateViewResult cxxCreateViewResult;
            // Fails when the entry was demoted to a weak table and the column manager has since
            // let it go; the entry itself stays in the dictionary until the cleaner removes it.
            if (!cacheEntry.TryGetView(cachedSession.ColumnManager, out cxxCreateViewResult))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Could not get cached data for library entry since the weak table was removed: {0}.", libraryEntry.IdAsString);
                }

                dataRowReader = null;
                return false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Found cached data for library entry: {0}.", libraryEntry.IdAsString);
            }

            // Return DataRowReader wrapping the data
            dataRowReader = new CxxCreateViewResultReader(
                cxxCreateViewResult,
                cacheEntry.ResultProperties,
                cachedSession,
                cachedMethodRegistry,
                cachedRegisteredDataPropertyRegistry);

            return true;
        }

        /// <summary>
        /// Consumes the given reader and returns a reader over the cached copy. When the cache is
        /// disabled or the title is null the original reader is returned untouched, so callers must
        /// always use the returned reader.
        /// </summary>
        public DataRowReader CacheData(LibraryEntry libraryEntry, DataRowReader dataRowReader)
        {
            if (!this.enabled)
            {
                return dataRowReader;
            }

            if (TraceLogger.IsTraceEnabled(Logger))
            {
                TraceLogger.TraceFormat(Logger, "Trying to cache data for library entry: {0}.", libraryEntry.IdAsString);
            }

            if (libraryEntry.ItemType.Type != InternalLibraryItemType.KnownType.SbdfData)
            {
                Logger.ErrorFormat("Trying to cache data for library entry which is not sbdf: {0}.", libraryEntry.IdAsString);
                throw new InvalidOperationException("Trying to cache data for library entry which is not sbdf.");
            }

            // The title is passed as the name when the view is created below, so an entry without
            // one is not cached and the import proceeds uncached.
            if (libraryEntry.Title == null)
            {
                Logger.ErrorFormat("Trying to cache data for library entry which has null title: {0}.", libraryEntry.IdAsString);
                return dataRowReader;
            }

            CxxSession cachedSession = this.session;
            RegisteredDataPropertyRegister cachedRegisteredDataPropertyRegistry = this.propertyRegistry;
            GlobalMethodRegistry cachedMethodRegistry = this.methodRegistry;

            if (cachedSession == null || cachedRegisteredDataPropertyRegistry == null || cachedMethodRegistry == null)
            {
                Logger.Error("Could not cache library data since the cache is not initialized.");
                throw new InvalidOperationException("Could not cache library data since the cache is not initialized.");
            }

            // From here the incoming reader is disposed when the method returns, including on
            // exceptions; everything the caller gets back comes from the Cxx view.
            using (dataRowReader)
            {
                // Create cxxCreateViewResult from data
                CxxCreateViewResult cxxCreateViewResult = CxxCreateViewResult.Create(dataRowReader, cachedSession, libraryEntry.Title, ulong.MaxValue, false);

                // A new entry starts as a strong table with its last access set to now, so it
                // survives at least one full timeout.
                SbdfCacheEntry tableInfo = new SbdfCacheEntry(cxxCreateViewResult, dataRowReader.ResultProperties, libraryEntry);

                // Built before the dictionary update on purpose: the reader clones the table in
                // its constructor, so it stays valid even when this entry loses the race and is
                // deleted a few lines below.
                CxxCreateViewResultReader reader = new CxxCreateViewResultReader(
                    cxxCreateViewResult,
                    tableInfo.ResultProperties,
                    cachedSession,
                    cachedMethodRegistry,
                    cachedRegisteredDataPropertyRegistry);

                // The weak node is disposed when the strong node is disposed, so the extra references will not leak.
                // The tableInfo will be removed from the dictionary once the strong node is deleted.
                SbdfCacheEntry existing = this.cachedTables.AddOrUpdate(libraryEntry.Id, id => tableInfo, (id, old) =>
                {
                    if (old.LibraryEntry.ModifiedDate < libraryEntry.ModifiedDate)
                    {
                        old.Delete(cachedSession.ColumnManager);
                        return tableInfo;
                    }

                    return old;
                });

                // Reference comparison tells whether this call's entry ended up in the dictionary;
                // if not, its table is deleted so it is not orphaned in the column manager.
                if (existing != tableInfo)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Could not cache since there was already newer data: {0}.", libraryEntry.IdAsString);
                    }

                    tableInfo.Delete(cachedSession.ColumnManager);
                }
                else
                {
                    if (TraceLogger.IsTraceEnabled(Logger))
                    {
                        TraceLogger.TraceFormat(Logger, "Successfully cached data for library entry: {0}.", libraryEntry.IdAsString);
                    }
                }

                // Returned from inside the using block, so the incoming reader is disposed while
                // this reader, backed by its own cloned table, remains usable.
                return reader;
            }
        }

        /// <summary>
        /// Sets the shutdown flag and wakes the cleaner, then waits up to ten seconds. Remaining
        /// entries are deleted by the cleaner thread after it leaves its loop, not here; on timeout
        /// Dispose returns anyway.
        /// </summary>
        public void Dispose()
        {
            Logger.Debug("Disposing the sbdf library cache service.");

            // Tell background thread to exit from the loop
            lock (this.shutdownLock)
            {
                this.shutdown = true;
                Monitor.PulseAll(this.shutdownLock);
            }

            if (this.cleanerThread != null)
            {
                Logger.Debug("Waiting for cleaner thread to close.");
                if (this.cleanerThread.Join(10000))
                {
                    Logger.Debug("Cleaner thread closed.");
                }
                else
                {
                    Logger.Debug("Timeout when waiting for cleaner thread to close.");
                }
            }
        }

        /// <summary>
        /// Tracks one cached view and whether the column manager holds it as a strong or a weak
        /// table. All state changes happen under lockObject, so the cleaner's demotion cannot
        /// interleave with a lookup's promotion.
        /// </summary>
        private sealed class SbdfCacheEntry
        {
            private readonly CxxCreateViewResult view;
            private readonly ResultProperties resultProperties;
            private readonly LibraryEntry libraryEntry;
            private readonly object lockObject = new object();

            private bool isWeakRef;
            /// <summary>
            /// Local wall-clock time; the cleaner's cutoff is also computed from DateTime.Now, so
            /// the two are compared consistently.
            /// </summary>
            private DateTime lastAccessed;

            public SbdfCacheEntry(CxxCreateViewResult view, ResultProperties resultProperties, LibraryEntry libraryEntry)
            {
                this.view = view;
                this.resultProperties = resultProperties;
                this.isWeakRef = false;
                this.lastAccessed = DateTime.Now;

                // Clone the library entry to not hold on to the data source of it.
                this.libraryEntry = libraryEntry.Clone(LibraryEntry.Fields.Default);
            }

            /// <summary>
            /// Result properties.
            /// </summary>
            public ResultProperties ResultProperties
            {
                get
                {
                    return this.resultProperties;
                }
            }

            /// <summary>
            /// Library entry.
            /// </summary>
            public LibraryEntry LibraryEntry
            {
                get
                {
                    return this.libraryEntry;
                }
            }

            /// <summary>
            /// A weak entry is promoted back to strong first; if that fails the view is gone and
            /// false is returned. A successful call resets the last access time, which restarts the
            /// timeout for this entry.
            /// </summary>
            public bool TryGetView(CxxColumnManager columnManager, out CxxCreateViewResult resultView)
            {
                lock (this.lockObject)
                {
                    if (this.isWeakRef)
                    {
                        if (!columnManager.TryMakeStrongTable(this.view.ViewId))
                        {
                            resultView = null;
                            return false;
                        }
                        else
                        {
                            this.isWeakRef = false;
                        }
                    }

                    this.lastAccessed = DateTime.Now;
                    resultView = this.view;
                    return true;
                }
            }

            /// <summary>
            /// Removes whichever form the column manager currently holds, weak or strong. The entry
            /// is not marked as deleted, so callers must also drop it from the dictionary or have
            /// already replaced it.
            /// </summary>
            public void Delete(CxxColumnManager columnManager)
            {
                lock (this.lockObject)
                {
                    if (this.isWeakRef)
                    {
                        columnManager.RemoveWeakTable(this.view.ViewId);
                    }
                    else
                    {
                        columnManager.Tables.Remove(this.view.ViewId);
                    }
                }
            }

            /// <summary>
            /// Returns whether the entry should remain in the cache. A weak entry stays only while
            /// the view id is still in the manager's tables; a strong entry always stays, but is
            /// demoted when idle.
            /// </summary>
            public bool PerformCleanup(CxxColumnManager columnManager, DateTime cutoffTime)
            {
                lock (this.lockObject)
                {
                    if (this.isWeakRef)
                    {
                        return columnManager.Tables.Contains(this.view.ViewId);
                    }
                    else
                    {
                        // With a five-minute timeout and a sweep at 12:00, the cutoff is 11:55: an
                        // entry last read at 11:50 is demoted, one read at 11:57 stays strong.
                        if (this.lastAccessed < cutoffTime)
                        {
                            // The weak table is registered while the strong one still exists, and
                            // only then is the strong table removed, so there is no moment where
                            // the view is held by neither.
                            columnManager.MakeWeakTable(this.view.ViewId);
                            this.isWeakRef = true;

                            columnManager.Tables.Remove(this.view.ViewId);
                        }

                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Class to wrap CxxCreateViewResult into a data reader that can be queried.
        /// </summary>
        private sealed class CxxCreateViewResultReader : DataRowReader
        {
            private readonly CxxCreateViewResult result;
            private readonly ResultProperties resultProperties;
            private readonly CxxSession session;
            private readonly GlobalMethodRegistry methodRegistry;
            private readonly RegisteredDataPropertyRegister registeredDataPropertyRegistry;

            private readonly List<DataRowReaderColumn> columns;

            /// <summary>
            /// CxxTable containing all the data columns.
            /// </summary>
            private CxxTableId clonedTable;

            /// <summary>
            /// Row cursor for iterating over the wrapped cxxTable.
            /// </summary>
            private DataRowCursor2 cursor;

            /// <summary>
            /// Create a wrapper over a CxxCreateViewResult.
            /// </summary>
            /// <param name="result">Result to wrap.</param>
            /// <param name="resultProperties">Result properties of the result.</param>
            /// <param name="session">Cxx session to use when creating cursor.</param>
            /// <param name="methodRegistry">Method registry for creating cursor.</param>
            /// <param name="registeredDataPropertyRegistry">Data property registry for creating cursor.</param>
            public CxxCreateViewResultReader(
                CxxCreateViewResult result,
                ResultProperties resultProperties,
                CxxSession session,
                GlobalMethodRegistry methodRegistry,
                RegisteredDataPropertyRegister registeredDataPropertyRegistry)
            {
                this.result = result;
                this.resultProperties = resultProperties;
                this.session = session;
                this.methodRegistry = methodRegistry;
                this.registeredDataPropertyRegistry = registeredDataPropertyRegistry;

                // Create columns
                List<CxxDataColumn> cxxColumns = this.result.CreateColumns(session, methodRegistry);

                this.columns = new List<DataRowReaderColumn>();
                // ColumnNames, Properties, ColumnOrigins and the created columns are read at the
                // same index, so all must be as long as ColumnIds.
                for (int i = 0; i < this.result.ColumnIds.Count; i++)
                {
                    DataRowReaderColumn columns = new DataRowReaderColumn(
                        this.result.ColumnNames[i],
                        this.result.Properties[i].DataType,
                        new DataColumnProperties(new WrappedPropertyContainer(this.result.Properties[i])),
                        DataValueCursor.Create(cxxColumns[i]),
                        this.result.ColumnOrigins[i]);

                    this.columns.Add(columns);
                }

                // Clone and store the table since this needs to keep the data alive.
                this.clonedTable = this.session.ColumnManager.CloneTable(this.result.ViewId);
            }

            /// <summary>
            /// Try to convert to Cxx nodes. This can be used for performance reasons,when the data reader is not flexible enough.
            /// </summary>
            /// <param name="session">Cxx session.</param>
            /// <param name="exclusiveStartRowIndex">Exclusive start row index.</param>
            /// <param name="maxRowsThatWillBeRead">Max rows that will be read.</param>
            /// <param name="pendingViewRequestsManager">Pending view requests.</param>
            /// <param name="table">Out parameter for table.</param>
            /// <returns>True if it works to convert. Otherwise false.</returns>
            internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
            {
                // Only a full read, starting before the first row with no row limit, can be served
                // as a Cxx table; any other window returns false, so the caller has to read rows
                // through the cursor instead.
                if (exclusiveStartRowIndex == -1 && maxRowsThatWillBeRead == ulong.MaxValue)
                {
                    // Clones the view's table before the CxxTable over the original view id and
                    // columns is handed out.
                    this.session.ColumnManager.CloneTable(this.result.ViewId);
                    table = new CxxTable(this.result.ViewId, this.result.ColumnIds);
                    return true;
                }

                table = null;
                return false;
            }

            /// <summary>
            /// Both handles are set to null after release, so a second Dispose call has nothing
            /// left to remove.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (this.clonedTable != null)
                {
                    this.session.ColumnManager.Tables.Remove(this.clonedTable);
                    this.clonedTable = null;
                }

                if (this.cursor != null)
                {
                    this.cursor.Dispose();
                    this.cursor = null;
                }
            }

            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return this.columns;
            }

            protected override ResultProperties GetResultPropertiesCore()
            {
                return this.resultProperties;
            }

            /// <summary>
            /// The first call builds one row cursor over all columns, adding their value cursors in
            /// column order; later calls only advance it.
            /// </summary>
            protected override bool MoveNextCore()
            {
                if (this.cursor == null)
                {
                    DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(this.result, this.resultProperties, this.registeredDataPropertyRegistry, this.methodRegistry, this.session);

                    foreach (DataRowReaderColumn column in this.Columns)
                    {
                        cursorBuilder.Add(column.Cursor);
                    }

                    this.cursor = cursorBuilder.Build();
                }

                return this.cursor.MoveNext();
            }

            /// <summary>
            /// Before the first MoveNext there is no cursor and nothing to reset; the next MoveNext
            /// will build one from the start.
            /// </summary>
            protected override void ResetCore()
            {
                if (this.cursor != null)
                {
                    this.cursor.Reset();
                }
            }
        }

        /// <summary>
        /// Reads the interval and timeout once at start, so later setting changes are not picked
        /// up. Each pass waits, checks for shutdown, then sweeps every entry; after shutdown it
        /// deletes all remaining entries.
        /// </summary>
        private void BackgroundCleaner()
        {
            Logger.Debug("Starting sbdf cache cleaner thread.");

            TimeSpan cleanerThreadInterval = this.configurationSettings.CleanerThreadInterval;
            TimeSpan cacheTimeout = this.configurationSettings.CacheTimeout;

            CxxSession cachedSession = this.session;
            if (cachedSession == null)
            {
                Logger.Error("No cxx session so not starting cleaner thread.");
                return;
            }

            for (; ; )
            {
                lock (this.shutdownLock)
                {
                    // Returns early on the pulse from Dispose or after the interval, and the lock
                    // is held again afterwards, so the sweep below runs with shutdownLock held and
                    // Dispose cannot set the flag mid-sweep.
                    Monitor.Wait(this.shutdownLock, cleanerThreadInterval);

                    if (this.shutdown)
                    {
                        Logger.Debug("Closing sbdf cache cleaner thread.");
                        break;
                    }

                    // Entries whose last access is before this cutoff are demoted. With the
                    // defaults, an entry read at 12:00 is demoted at the first sweep after 12:05,
                    // so somewhere between 12:05 and 12:15.
                    DateTime dateTimeOffset = DateTime.Now.Subtract(cacheTimeout);

                    foreach (KeyValuePair<Guid, SbdfCacheEntry> cachedTable in this.cachedTables)
                    {
                        if (!cachedTable.Value.PerformCleanup(cachedSession.ColumnManager, dateTimeOffset))
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Removing cached SBDF entry: {0}", cachedTable.Value.LibraryEntry.IdAsString);
                            }

                            // No references to the table, remove it from the cache
                            SbdfCacheEntry cacheInfo;
                            // Only the dictionary entry is removed; no Delete call is made for an
                            // entry whose table the manager no longer lists.
                            this.cachedTables.TryRemove(cachedTable.Key, out cacheInfo);
                        }
                    }
                }
            }

            Logger.Debug("Removing all entries in the SBDF cache.");

            // Deletes only the entries it manages to remove itself, so an entry taken out by
            // another thread meanwhile is not deleted twice from here.
            foreach (KeyValuePair<Guid, SbdfCacheEntry> cachedTable in this.cachedTables)
            {
                SbdfCacheEntry tableInfo;
                if (this.cachedTables.TryRemove(cachedTable.Key, out tableInfo))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Removing table for cache key: {0}", cachedTable.Value.LibraryEntry.IdAsString);
                    }

                    tableInfo.Delete(cachedSession.ColumnManager);
                }
            }
        }

        /// <summary>
        /// Used when Init receives no settings: the cache is enabled, swept every ten minutes, and
        /// entries idle for five minutes become weak.
        /// </summary>
        private class DefaultSettings : ISbdfLibraryCacheConfigurationSettings
        {
            public bool Enabled
            {
                get
                {
                    return true;
                }
            }

            public TimeSpan CleanerThreadInterval
            {
                get
                {
                    return new TimeSpan(0, 10, 0);
                }
            }

            public TimeSpan CacheTimeout
            {
                get
                {
                    return new TimeSpan(0, 5, 0);
                }
            }
        }
    }
}
