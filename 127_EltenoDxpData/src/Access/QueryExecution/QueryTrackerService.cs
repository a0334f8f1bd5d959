/*
 * Tracks native queries while they run and after they finish, for diagnostics. ExecuteQuery
 * registers a query in executingQueries, runs the supplied executor, and then either moves the
 * query into bounded, time-windowed sorted sets of latest, failed and slow queries, or on
 * cancellation just drops it. It raises QueriesChanged before and after the run and writes a
 * query-log record when that log has debug enabled. The properties return counts, counters and
 * snapshots of these collections, each taken under the same lock. Limits and thresholds are read
 * from Settings.Default on every save, so a changed setting applies to the next finished query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Properties;
using Settings = Elteno.Dxp.Data.Properties.Settings;
using static Elteno.Dxp.Internal.Diagnostics.QueryLogger;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Log4NET = log4net;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    internal class QueryTrackerService : IQueryTrackerService, INativeQueryTrackerService
    {
        /// <summary>
        /// One lock guards executingQueries, all three sorted sets and both cumulative counters;
        /// every member here that reads or writes them takes it.
        /// </summary>
        private readonly object myLock = new object();

        /// <summary>
        /// Keyed by UniqueIdentification; an entry is added when a query starts and removed when it
        /// stops or is cancelled.
        /// </summary>
        private readonly Dictionary<Guid, NativeQueryDiagnosticsInfo> executingQueries = new Dictionary<Guid, NativeQueryDiagnosticsInfo>();

        /// <summary>
        /// The latest queries comparer
        /// </summary>
        private class LatestQueriesComparer : IComparer<NativeQueryDiagnosticsInfo>
        {
            /// <summary>
            /// Compares the specified information.
            /// </summary>
            /// <param name="x">The x</param>
            /// <param name="y">The y</param>
            /// <returns></returns>
            public int Compare(NativeQueryDiagnosticsInfo x, NativeQueryDiagnosticsInfo y)
            {
                // Orders by StartTime ascending with null first, so in a set using it Min is the
                // oldest entry; two distinct entries with equal StartTime compare as 0, and
                // SortedSet then keeps only the first one added.
                if (ReferenceEquals(x, y)) return 0;
                if (ReferenceEquals(x, null)) return -1;
                if (!ReferenceEquals(y, null)) return x.StartTime.CompareTo(y.StartTime);
                return 1;
            }
        }

        /// <summary>
        /// The reversed execution time comparer.
        /// </summary>
        private class ReversedExecutionTimeComparer : IComparer<NativeQueryDiagnosticsInfo>
        {
            /// <summary>
            /// Compares the execution times.
            /// </summary>
            /// <param name="x">The x</param>
            /// <param name="y">The y</param>
            /// <returns>The int</returns>
            public int Compare(NativeQueryDiagnosticsInfo x, NativeQueryDiagnosticsInfo y)
            {
                // Null counts as 0 ms, so it sorts with the fastest queries.
                var xTime = x == null ? 0 : x.ExecutionTimeInMilliSeconds;
                var yTime = y == null ? 0 : y.ExecutionTimeInMilliSeconds;
                // Descending order: x = 500 ms and y = 200 ms gives diff 300, returns -1, so x
                // sorts first; equal times return 0 and a SortedSet keeps only one of them.
                var diff = xTime - yTime;
                if (diff == 0)
                {
                    return 0;
                }
                else if (diff < 0)
                {
                    return 1;
                }
                return -1;
            }
        }

        /// <summary>
        /// Latest and failed sets are ordered oldest first, while the slow set is ordered slowest
        /// first, so its Max is the fastest query it holds.
        /// </summary>
        private readonly SortedSet<NativeQueryDiagnosticsInfo> latestQueries = new SortedSet<NativeQueryDiagnosticsInfo>(new LatestQueriesComparer());
        private readonly SortedSet<NativeQueryDiagnosticsInfo> failedQueries = new SortedSet<NativeQueryDiagnosticsInfo>(new LatestQueriesComparer());
        private readonly SortedSet<NativeQueryDiagnosticsInfo> slowQueries = new SortedSet<NativeQueryDiagnosticsInfo>(new ReversedExecutionTimeComparer());
        private static readonly ILog Logger = LogManager.GetLogger(typeof(QueryTrackerService));

        /// <summary>
        /// Gets the number of currently executing queries.
        /// </summary>
        public long InstanceOverviewInfo
        {
            get
            {
                lock (myLock)
                {
                    // Counts only started queries not yet stopped or cancelled.
                    return executingQueries.Count;
                }
            }
        }

        /// <summary>
        /// Gets the performance counter values
        /// </summary>
        public TrackedQueryCounters PerformanceCounterValues
        {
            get
            {
                lock (myLock)
                {
                    long numberOfLongRunningCurrentQueries = 0;
                    // The threshold setting is in seconds; multiplying by 1000L gives milliseconds
                    // in long arithmetic, e.g. 30 s becomes 30000 ms.
                    var currentQueriesThresholdMilliseconds = Settings.Default.DiagnosticsLongRunningExternalQueryThresholdInSecs * 1000L;
                    // Counts over the retained slow-query history, not over executingQueries.
                    foreach (var query in slowQueries)
                    {
                        if (query.ExecutionTimeInMilliSeconds > currentQueriesThresholdMilliseconds)
                        {
                            ++numberOfLongRunningCurrentQueries;
                        }
                    }
                    // Pairs the live count and the slow-set count with the cumulative totals kept
                    // by SaveExecutedQuery.
                    return new TrackedQueryCounters(executingQueries.Count, numberOfLongRunningCurrentQueries, longRunningQueriesCount, failedQueriesCount);
                }
            }
        }

        /// <summary>
        /// Cumulative since construction and never reset here; both are only incremented inside
        /// SaveExecutedQuery under myLock.
        /// </summary>
        private long longRunningQueriesCount;
        private long failedQueriesCount;

        /// <summary>
        /// Gets the current queries.
        /// </summary>
        public IReadOnlyCollection<NativeQueryDiagnosticsInfo> CurrentQueries
        {
            get
            {
                List<NativeQueryDiagnosticsInfo> list;
                lock (myLock)
                {
                    // Only the copy is made under the lock; sorting happens after release to keep
                    // the lock held briefly.
                    list = new List<NativeQueryDiagnosticsInfo>(executingQueries.Values);
                }
                list.Sort(new ReversedExecutionTimeComparer());
                return list;
            }
        }

        /// <summary>
        /// Creates a copy of the set of queries.
        /// </summary>
        public TrackedExecutedQueries ExecutedQueries
        {
            get
            {
                lock (myLock)
                {
                    // Each set is copied into a new list under one lock, so the three lists form a
                    // consistent snapshot in their sets' orders.
                    return new TrackedExecutedQueries(new List<NativeQueryDiagnosticsInfo>(latestQueries), new List<NativeQueryDiagnosticsInfo>(failedQueries), new List<NativeQueryDiagnosticsInfo>(slowQueries));
                }
            }
        }

        /// <summary>
        /// Execute query
        /// </summary>
        /// <param name="queryExecutionInfo">The query execution info</param>
        /// <param name="queryExecutor">The query executor</param>
        /// <param name="cancellationToken">The cancellation token</param>
        public DataAdapterMethodError ExecuteQuery(QueryExecutionInfo queryExecutionInfo, QueryExecutor queryExecutor, System.Threading.CancellationToken cancellationToken)
        {
            Stopwatch stopwatch = new Stopwatch();
            // UTC start time is what the time-window pruning later compares against
            // DateTime.UtcNow; the stopwatch supplies the duration.
            var startTime = DateTime.UtcNow;
            stopwatch.Start();

            MutableNativeQueryDiagnosticsInfo queryDiagnosticsInfo = new MutableNativeQueryDiagnosticsInfo(queryExecutionInfo, startTime);
            lock (myLock)
            {
                // Registered before the executor runs, so CurrentQueries and InstanceOverviewInfo
                // see the query while it executes.
                this.executingQueries[queryDiagnosticsInfo.UniqueIdentification] = queryDiagnosticsInfo.AsImmutable();
            }

            // Stats updateable from the actual native query:
            var executionDiagnostics = new NativeQueryExecutionDiagnostics();

            try
            {
                // Raised after registration so listeners already find the new query.
                OnQueriesChanged();
                // The executor fills executionDiagnostics with rows and columns returned; its
                // returned error, possibly null, becomes the query's error.
                queryDiagnosticsInfo.Error = queryExecutor(executionDiagnostics);

                // A cancellation seen after the executor returns normally is handled as cancelled:
                // the query is dropped without entering any history or counter, yet its error is
                // still returned.
                if (cancellationToken.IsCancellationRequested == true)
                {
                    this.QueryCancelled(stopwatch, queryDiagnosticsInfo);
                    return queryDiagnosticsInfo.Error;
                }
                else
                {
                    this.QueryStopped(executionDiagnostics, stopwatch, queryDiagnosticsInfo);
                }

                return queryDiagnosticsInfo.Error;
            }
            catch (OperationCanceledException)
            {
                // Cancellation by exception gets the same cleanup, then propagates to the caller.
                this.QueryCancelled(stopwatch, queryDiagnosticsInfo);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is recorded as an unknown external error, so the query is
                // counted and stored as failed before the exception is rethrown.
                queryDiagnosticsInfo.Error = DataAdapterMethodError.CreateUnknownExternalError(ex.ToString());
                this.QueryStopped(executionDiagnostics, stopwatch, queryDiagnosticsInfo);
                throw;
            }
            finally
            {
                // Runs on every path, including rethrows, so listeners always see the query leave
                // the executing set.
                this.OnQueriesChanged();
            }
        }

        public event EventHandler QueriesChanged;

        private void OnQueriesChanged()
        {
            // Invoked synchronously on the executing thread; the null-conditional skips the call
            // when nobody has subscribed.
            this.QueriesChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private void QueryStopped(NativeQueryExecutionDiagnostics executionDiagnostics, Stopwatch stopwatch, MutableNativeQueryDiagnosticsInfo queryDiagnosticsInfo)
        {
            // Timing and the executor's statistics are copied before saving, so the stored and
            // logged snapshots include them.
            stopwatch.Stop();
            queryDiagnosticsInfo.ExecutionTimeInMilliSeconds = stopwatch.ElapsedMilliseconds;
            queryDiagnosticsInfo.RecordsReturned = executionDiagnostics.RecordsReturned;
            queryDiagnosticsInfo.NumberOfColumns = executionDiagnostics.NumberOfColumns;

            SaveExecutedQuery(queryDiagnosticsInfo.AsImmutable());
            // Failure whenever an error is set, including errors built from exceptions in
            // ExecuteQuery.
            OperationStatus status = queryDiagnosticsInfo.Error == null ? OperationStatus.Success : OperationStatus.Failure;
            LogQuery(queryDiagnosticsInfo.AsImmutable(), status);

            if (Logger.IsDebugEnabled)
            {
                if (queryDiagnosticsInfo.Error == null)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "{0}: Executing query ({1}) took {2} ms. Rows returned = {3}. Number of columns returned = {4}",
                        queryDiagnosticsInfo.UniqueIdentification,
                        queryDiagnosticsInfo.QueryExecutionInfo.QueryString,
                        queryDiagnosticsInfo.ExecutionTimeInMilliSeconds,
                        queryDiagnosticsInfo.RecordsReturned != null ? queryDiagnosticsInfo.RecordsReturned.Value.ToString(CultureInfo.InvariantCulture) : "N/A",
                        queryDiagnosticsInfo.NumberOfColumns != null ? queryDiagnosticsInfo.NumberOfColumns.Value.ToString(CultureInfo.InvariantCulture) : "N/A");
                }
                else
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "{0}: Executing query ({1}) failed after {2} ms (Number of columns = {3}). Cause: {4}",
                        queryDiagnosticsInfo.UniqueIdentification,
                        queryDiagnosticsInfo.QueryExecutionInfo.QueryString,
                        queryDiagnosticsInfo.ExecutionTimeInMilliSeconds,
                        queryDiagnosticsInfo.NumberOfColumns != null ? queryDiagnosticsInfo.NumberOfColumns.Value.ToString(CultureInfo.InvariantCulture) : "N/A",
                        queryDiagnosticsInfo.Error.GetDetailedError());
                }
            }
        }

        /// <summary>
        /// Unlike QueryStopped, this removes the query from executingQueries without touching any
        /// history set or counter.
        /// </summary>
        private void QueryCancelled(Stopwatch stopwatch, MutableNativeQueryDiagnosticsInfo queryDiagnosticsInfo)
        {
            stopwatch.Stop();
            queryDiagnosticsInfo.ExecutionTimeInMilliSeconds = stopwatch.ElapsedMilliseconds;

            OperationStatus status = OperationStatus.Cancelled;

            // Remove the successfully cancelled query:
            lock (myLock)
            {
                this.executingQueries.Remove(queryDiagnosticsInfo.UniqueIdentification);
            }

            LogQuery(queryDiagnosticsInfo.AsImmutable(), status);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "{0}: Cancelled query ({1}) after {2} ms.",
                    queryDiagnosticsInfo.UniqueIdentification,
                    queryDiagnosticsInfo.QueryExecutionInfo.QueryString,
                    queryDiagnosticsInfo.ExecutionTimeInMilliSeconds);
            }
        }

        private static void LogQuery(NativeQueryDiagnosticsInfo queryDiagnosticsInfo, OperationStatus status)
        {
            // Extraction, parameter joining and JSON serialization of the data source info happen
            // only when the query log has debug enabled.
            if (QueryLog.IsDebugEnabled)
            {
                var (databaseServer,
                        databaseName,
                        userName) = ExtractDatabaseDetails(queryDiagnosticsInfo.QueryExecutionInfo.DataSourceInfo,
                                                            queryDiagnosticsInfo.QueryExecutionInfo.KnownKeyLookup);

                var data = new QueryEventData(
                    queryDiagnosticsInfo.UniqueIdentification,
                    status,
                    queryDiagnosticsInfo.ExecutionTimeInMilliSeconds,
                    queryDiagnosticsInfo.QueryExecutionInfo.QueryString,
                    queryDiagnosticsInfo.RecordsReturned,
                    queryDiagnosticsInfo.NumberOfColumns,
                    queryDiagnosticsInfo.QueryExecutionInfo.DataSourceType.ToString(),
                    databaseServer,
                    databaseName,
                    userName,
                    queryDiagnosticsInfo.QueryExecutionInfo.Analysis,
                    queryDiagnosticsInfo.QueryExecutionInfo.Visualization,
                    queryDiagnosticsInfo.QueryExecutionInfo.Operation,
                    string.Join(", ", queryDiagnosticsInfo.QueryExecutionInfo.QueryParameters),
                    JsonSerializer.Serialize(queryDiagnosticsInfo.QueryExecutionInfo.DataSourceInfo),
                    Log4NET.Core.Level.Debug,
                    null,
                    null);

                QueryLog.LogToQueryLog(data);
            }
        }

        private void SaveExecutedQuery(NativeQueryDiagnosticsInfo queryDiagnosticsInfo)
        {
            DateTime currentDateTime = DateTime.UtcNow;

            lock (myLock)
            {
                // Removal and the history update share one lock, so a reader never sees a query
                // both executing and in history.
                this.executingQueries.Remove(queryDiagnosticsInfo.UniqueIdentification);

                if (queryDiagnosticsInfo.Error != null)
                {
                    // Failed queries are counted and stored only in failedQueries, never in the
                    // latest or slow sets.
                    ++failedQueriesCount;
                    PotentiallyAdd(queryDiagnosticsInfo, failedQueries, Settings.Default.DiagnosticsFailedExternalQueriesLimitInHours, Settings.Default.DiagnosticsFailedExternalQueriesMax, currentDateTime);
                }
                else
                {
                    var slowestQueriesThresholdMilliseconds = Settings.Default.DiagnosticsLongRunningExternalQueryThresholdInSecs * 1000L;
                    // Strictly greater: with a 30 s setting, a 30000 ms query is not counted but a
                    // 30001 ms one is.
                    if (queryDiagnosticsInfo.ExecutionTimeInMilliSeconds > slowestQueriesThresholdMilliseconds)
                    {
                        ++longRunningQueriesCount;
                    }
                    PotentiallyAdd(queryDiagnosticsInfo, latestQueries, Settings.Default.DiagnosticsLatestExternalQueriesLimitInHours, Settings.Default.DiagnosticsLatestExternalQueriesMax, currentDateTime);
                    this.PotentiallyAddToSlowQueries(queryDiagnosticsInfo, Settings.Default.DiagnosticsSlowExternalQueriesLimitInHours,
                        Settings.Default.DiagnosticsSlowExternalQueriesMax, currentDateTime);
                }
            }
        }

        private void PotentiallyAddToSlowQueries(NativeQueryDiagnosticsInfo queryDiagnosticsInfo, int timeWindowSizeInHours, int maxSize, DateTime now)
        {
            // A negative window disables pruning; with 24 hours, an entry that started 25 hours
            // before now is removed.
            if (timeWindowSizeInHours >= 0)
            {
                this.slowQueries.RemoveWhere(elem => { return elem.StartTime.AddHours(timeWindowSizeInHours) < now; });
            }

            // A limit of 0 empties the set and does not add the new query; a negative limit means
            // unbounded.
            if (maxSize == 0)
            {
                this.slowQueries.Clear();
            }
            else if (maxSize < 0 || this.slowQueries.Count < maxSize)
            {
                this.slowQueries.Add(queryDiagnosticsInfo);
            }
            else
            {
                // Max is the fastest retained query; with limit 3 holding 900, 700 and 400 ms, a
                // new 500 ms query evicts the 400, while a new 300 ms query is dropped. An equal
                // time still replaces.
                var minQuery = this.slowQueries.Max;
                if (minQuery.ExecutionTimeInMilliSeconds > queryDiagnosticsInfo.ExecutionTimeInMilliSeconds)
                {
                    return;
                }
                this.slowQueries.Remove(minQuery);
                this.slowQueries.Add(queryDiagnosticsInfo);
            }
        }

        private static void PotentiallyAdd(NativeQueryDiagnosticsInfo queryDiagnosticsInfo, SortedSet<NativeQueryDiagnosticsInfo> collection, int timeWindowSizeInHours, int maxSize, DateTime now)
        {
            // Same window rule as the slow set: negative hours keep everything.
            if (timeWindowSizeInHours >= 0)
            {
                collection.RemoveWhere(elem => elem.StartTime.AddHours(timeWindowSizeInHours) < now);
            }

            if (maxSize < 0)
            {
                collection.Add(queryDiagnosticsInfo);
            }
            else if (maxSize == 0)
            {
                collection.Clear();
            }
            else
            {
                // When full, Min, the oldest entry by StartTime, is evicted to make room for the
                // new query.
                if (collection.Count >= maxSize)
                {
                    collection.Remove(collection.Min);
                }
                collection.Add(queryDiagnosticsInfo);
            }
        }

        /// <summary>
        /// Extracts <b>Server</b>, <b>Database</b>, and <b>DatabaseUser</b> from the <paramref name="dataSourceInfo"/>
        /// using key translations provided by <paramref name="knownKeyLookup"/> if needed.
        /// </summary>
        /// <param name="dataSourceInfo">Data source info from library known database engines (e.g. "SQL Server", "Oracle",...)</param>
        /// <param name="knownKeyLookup">Provides translation from generic keys (e.g. "Server") to the concrete keys used by the engine of the specific<paramref name="dataSourceInfo"/>.</param>
        /// <returns>A value tuple of <b>(server, database, user)</b></returns>
        internal static (string, string, string) ExtractDatabaseDetails(ReadOnlyAttributes dataSourceInfo, ReadOnlyAttributes knownKeyLookup)
        {
            // Translates a generic key such as "Server" through knownKeyLookup and falls back to
            // the generic key itself when no translation exists, then reads that key from
            // dataSourceInfo.
            string ExtractFieldValue(string lookupKey)
            {
                knownKeyLookup.TryGetValue(lookupKey, out string engineKey);
                engineKey = engineKey ?? lookupKey; // some engines already uses the same keys as the lookup table.

                dataSourceInfo.TryGetValue(engineKey, out String value);

                return value;
            }

            var server = ExtractFieldValue("Server");
            var database = ExtractFieldValue("Database");
            var user = ExtractFieldValue("DatabaseUser");

            return (server, database, user);
        }
    }
}
