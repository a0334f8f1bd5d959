using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Cxx
{
    // Represents a session in the native data engine.
    internal class CxxSession : IDisposable
    {
        internal delegate CxxMetadataStorage MetaDataStorageCreator(CxxSession session);

        public const string DataStorageDirectoryName = "DataStorage";

        private static readonly log4net.ILog Log;

        private const string DebugDllKey = "EF725206-25AF-420E-A8FE-DBACA677C315";

        private readonly CxxMetadataStorage metaDataStorage;
        private readonly JobQueue jobQueue;

        private SessionHandle handle;
        private bool disposed;

        static CxxSession()
        {
            Log = log4net.LogManager.GetLogger(typeof(CxxSession));
            CxxLogManager.EnableLogging();

            if (Environment.GetEnvironmentVariable(DebugDllKey) != null)
            {
                NativeMethods.Instance.EnableAssertCatching(true);
                CxxLogManager.SetLogLevel("data.assert", CxxLogLevel.Error);
            }
        }

        /// <summary>
        /// Prepares the paging directory before the native session starts, so the engine never sees
        /// files left over from an earlier run in it.
        /// </summary>
        protected CxxSession(MetaDataStorageCreator metaDataStorageCreator, string tempDirectory, string suggestedDumpDirectory, long maxProcessMemorySize)
        {
            InitPagingDirectory(tempDirectory);

            // The dump directory falls back in order: the configured setting, then the suggested
            // directory, then the temp directory. An empty string counts as unset at each step.
            string dumpFileDir = Properties.Settings.Default.DumpFileDirectory;
            if (string.IsNullOrEmpty(dumpFileDir))
                dumpFileDir = suggestedDumpDirectory;
            if (string.IsNullOrEmpty(dumpFileDir))
                dumpFileDir = tempDirectory;

            this.handle = NativeMethods.Instance.StartSession(tempDirectory, dumpFileDir, Properties.Settings.Default.CreateDumpFileOnException);

            // Zero or a negative value leaves the engine's own process memory limit untouched.
            if (maxProcessMemorySize > 0L)
                NativeMethods.Instance.SetMaxProcessMemorySize(handle, maxProcessMemorySize);

            NativeMethods.Instance.SetMinFreeMemoryPercentage(handle, Properties.Settings.Default.MinFreeMemoryPercent);
            // The setting is in accesses per minute, and the engine takes a per-second score. For
            // example, 30 per minute becomes 0.5.
            NativeMethods.Instance.QueryCacheSetScoreLimit(handle, Properties.Settings.Default.QueryCacheAccessPerMinuteNeededAfterSafeLimit / 60.0);
            NativeMethods.Instance.QueryCacheSetNormalSafeTime(handle, Properties.Settings.Default.QueryCacheLowRamSafeTime);
            NativeMethods.Instance.QueryCacheSetCriticalSafeTime(handle, Properties.Settings.Default.QueryCacheCriticalRamSafeTime);
            // Converts megabytes to bytes in double arithmetic before the cast. For example, 1.5
            // MB becomes 1572864 bytes. A negative setting would give an undefined ulong.
            NativeMethods.Instance.SetQueryCacheMemoryUsageLimit(handle, (ulong)(Properties.Settings.Default.QueryCacheEntryMaxSizeMB * 1024.0 * 1024.0));
            NativeMethods.Instance.SetQueryCacheExecutionTimeLimit(handle, Properties.Settings.Default.QueryCacheEntryMinExecutionTimeMS);
            // A TimeSpan.MaxValue setting gives far more minutes than an int can hold, so it is
            // clamped to int.MaxValue. Fractional minutes round up, so 0.2 minutes becomes 1. Zero
            // or negative leaves the engine default unchanged.
            var maxAge = Properties.Settings.Default.QueryCacheEntryMaxAge.TotalMinutes;
            if (maxAge >= int.MaxValue)
                NativeMethods.Instance.QueryCacheSetMaxAgeTime(handle, int.MaxValue);
            else if (maxAge > 0)
                NativeMethods.Instance.QueryCacheSetMaxAgeTime(handle, (int)Math.Ceiling(maxAge));
            // The storage creator receives this partly built session. It runs last among the
            // engine calls so that Handle is already valid when the creator uses it.
            this.metaDataStorage = metaDataStorageCreator(this);

            this.jobQueue = new JobQueue();
        }

        public CxxMetadataStorage MetaDataStorage { get { return metaDataStorage; } }

        /// <summary>
        /// Each access returns a new manager wrapping this session, so callers should not expect
        /// the same instance twice.
        /// </summary>
        public CxxColumnManager ColumnManager { get { return new CxxColumnManager(this); } }

        public double QueryCacheExecutionTimeLimit
        {
            get { return NativeMethods.Instance.GetQueryCacheExecutionTimeLimit(handle); }
            set { NativeMethods.Instance.SetQueryCacheExecutionTimeLimit(handle, value); }
        }

        internal SessionHandle Handle { get { return handle; } }

        public bool IsDisposed { get { return disposed; } }

        /// <summary>
        /// DataStorageTrim.
        /// </summary>
        /// <returns>DataStorageTrim.</returns>
        public static bool DataStorageTrim(int ticksToWait)
        {
            return NativeMethods.Instance.SessionDataStorageTrim(ticksToWait);
        }

        /// <summary>
        /// IsPagerDiskFull.
        /// </summary>
        /// <returns>True/false.</returns>
        public static bool IsPagerDiskFull()
        {
            return NativeMethods.Instance.SessionIsPagerDiskFull();
        }

        /// <summary>
        /// Fetch the number of world wide performance counters. The value may change as new counters are added.
        /// </summary>
        /// <returns>The number of counters.</returns>
        public static int PerformanceCounterGetCount()
        {
            return NativeMethods.Instance.PerformanceCounterGetCount();
        }

        /// <summary>
        /// Fetch the key for the subscript'th performance counter.
        /// For sanity sake counters should be fetched using: Look up the count, allocate a values
        /// vector and a keys vector of the right length. Fetch the values vector and the keys
        /// along with getting the count. The callback methods may take time to return the name 
        /// string.
        /// 
        /// Values use lazy updating, i.e. they are sampled when the method is called. 
        /// 
        /// Counters are append-only. 
        /// </summary>
        /// <param name="index">Index of key.</param>
        /// <returns>The key of the specific counter.</returns>
        public static string PerformanceCounterGetKey(int index)
        {
            return NativeMethods.Instance.PerformanceCounterGetKey(index);
        }

        /// <summary>
        /// Gets the description of a counter for documentation purposes.
        /// </summary>
        /// <param name="index">Index of counter.</param>
        /// <returns>Description of the counter at the index.</returns>
        public static string PerformanceCounterGetDescription(int index)
        {
            return NativeMethods.Instance.PerformanceCounterGetDescription(index);
        }

        /// <summary>
        /// Fetches the values of all performance counters in one go, and returns them in a value array. The array must be of the correct size.
        /// </summary>
        /// <param name="values">Values.</param>
        public static void PerformanceCounterGetValues(long[] values)
        {
            NativeMethods.Instance.PerformanceCounterGetValues(values);
        }

        /// <summary>
        /// Compact the paging file if possible.
        /// </summary>
        public void TryCompactPageFile()
        {
            NativeMethods.Instance.SessionTryCompactPageFile(handle);
        }

        /// <summary>
        /// Gets an approximation of the memory usage of the query cache in bytes.
        /// </summary>
        /// <returns>approximative memory usage in bytes.</returns>
        public ulong GetApproximateQueryCacheMemoryUsage()
        {
            return NativeMethods.Instance.GetQueryCacheMemoryUsage(Handle);
        }

        /// <summary>
        /// Gets memory usage limit set for the query cache.
        /// </summary>
        /// <returns>Memory usage limit.</returns>
        public ulong GetQueryCacheMemoryUsageLimit()
        {
            return NativeMethods.Instance.GetQueryCacheMemoryUsageLimit(Handle);
        }

        /// <summary>
        /// Sets a limit to how much memory the query cache is allowed to occupy.
        /// </summary>
        /// <param name="bytes">Limit in bytes.</param>
        public void SetQueryCacheMemoryUsageLimit(ulong bytes)
        {
            NativeMethods.Instance.SetQueryCacheMemoryUsageLimit(Handle, bytes);
        }

        /// <summary>
        /// Gets the normal ram safety time.
        /// The unit is seconds.
        /// </summary>
        /// <returns>normal safety time in seconds.</returns>
        public uint GetQueryCacheNormalSafeTime()
        {
            return NativeMethods.Instance.QueryCacheGetNormalSafeTime(this.handle);
        }

        /// <summary>
        /// Sets normal safe time.
        /// </summary>
        /// <param name="safeSeconds">Safe time.</param>
        public void SetQueryCacheNormalSafeTime(uint safeSeconds)
        {
            NativeMethods.Instance.QueryCacheSetNormalSafeTime(this.handle, safeSeconds);
        }

        /// <summary>
        /// Gets the critical safe-time.
        /// </summary>
        /// <returns>Safe-time.</returns>
        public uint GetQueryCacheCriticalSafeTime()
        {
            return NativeMethods.Instance.QueryCacheGetCriticalSafeTime(this.handle);
        }

        /// <summary>
        /// Sets critical safe time.
        /// </summary>
        /// <param name="safeSeconds">Safe time in seconds.</param>
        public void SetQueryCacheCriticalSafeTime(uint safeSeconds)
        {
            NativeMethods.Instance.QueryCacheSetCriticalSafeTime(this.handle, safeSeconds);
        }

        /// <summary>
        /// Gets score limit.
        /// </summary>
        /// <returns>Score limit.</returns>
        public double GetQueryCacheScoreLimit()
        {
            return NativeMethods.Instance.QueryCacheGetScoreLimit(this.handle);
        }

        /// <summary>
        /// Sets score limit.
        /// </summary>
        /// <param name="scoreLimit">Score limit.</param>
        public void SetQueryCacheScoreLimit(double scoreLimit)
        {
            NativeMethods.Instance.QueryCacheSetScoreLimit(this.handle, scoreLimit);
        }

        /// <summary>
        /// Register an externally defined method with row context.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <param name="worker">To be called.</param>
        public void RegisterExternalRowOp(string methodName, CxxDataType resultType, CxxRowOpWorker worker)
        {
            // Adapts the native callback to the managed worker. The delegate is handed to native
            // code, so it has to stay reachable for as long as the engine may call it.
            RowOpWorker nativeWorker = delegate (ReaderHandle[] readerHandles, WriterHandle writerHandle)
            {
                // The worker's result is cast to uint as the native status code.
                return (uint)worker(ConvertReaderArray(readerHandles), new CxxWriter(writerHandle));
            };

            NativeMethods.Instance.RegisterExternalRowOp(handle,
                         methodName,
                         resultType,
                         nativeWorker);
        }

        /// <summary>
        /// Register an externally defined method in column context.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <param name="worker">To be called.</param>
        public void RegisterExternalColumnOp(string methodName, CxxDataType resultType, CxxColumnOpWorker worker)
        {
            ColumnOpWorker nativeWorker = delegate (TableHandle tempTableHandle, WriterHandle writerHandle, PropertiesWorker[] properties)
            {
                // Wraps the temporary native table with every column it currently holds, read when
                // the callback runs.
                return (uint)worker(this, CxxTable.WithAllCurrentColumns(tempTableHandle), new CxxWriter(writerHandle), properties);
            };

            NativeMethods.Instance.RegisterExternalColumnOp(handle,
                        methodName,
                        resultType,
                        nativeWorker);
        }

        /// <summary>
        /// Register an externally defined iterative aggregation operator. First the same scan is performed for each operand and for each dependency, then rounds are performed until no row changes or a maximum number of rounds are performed.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <param name="dependencies">Dependencies.</param>
        /// <param name="worker">Worker to be called.</param>
        public void RegisterExternalIterativeAggregationOp(string methodName, CxxDataType resultType, IList<CxxAggregationDependency> dependencies, CxxIterativeAggregationOpWorker worker)
        {
            // Native code calls this once per evaluation and passes the number of groups and one
            // reader for each dependency.
            IterativeAggregationOpWorker nativeWorker = delegate (UInt64 groupCount,
                                                                  TableHandle tableHandle,
                                                                  ReaderHandle[] dependencyHandles,
                                                                  WriterHandle writerHandle,
                                                                  PropertiesWorker[] properties)
            {
                return (uint)worker(this, groupCount,
                                     CxxTable.WithAllCurrentColumns(tableHandle),
                                     ConvertReaderArray(dependencyHandles),
                                     new CxxWriter(writerHandle),
                                     properties);
            };

            NativeMethods.Instance.RegisterExternalIterativeAggregationOp(handle, methodName, resultType, dependencies, nativeWorker);
        }

        /// <summary>
        /// Register an externally defined sorted aggregation operator. The operator is performed for each grouping.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="argumentType">Argument type.</param>
        /// <param name="resultType">Result type.</param>
        /// <param name="dependencies">Dependencies.</param>
        /// <param name="worker">Worker to be called.</param>
        public void RegisterExternalSortedAggregationOp(string methodName, CxxDataType argumentType, CxxDataType resultType, IList<CxxAggregationDependency> dependencies, CxxSortedAggregationOpWorker worker)
        {
            SortedAggregationOpWorker nativeWorker = delegate (ReaderHandle readerHandle,
                                                                   UInt64 valueCount,
                                                                   ReaderHandle[] dependencyHandles,
                                                                   WriterHandle writerHandle,
                                                                   PropertiesWorker properties)
            {
                return (uint)worker(this, new CxxReader(readerHandle),
                                     valueCount,
                                     ConvertReaderArray(dependencyHandles),
                                     new CxxWriter(writerHandle),
                                     properties);
            };

            NativeMethods.Instance.RegisterExternalSortedAggregationOp(handle, methodName, argumentType, resultType, dependencies, nativeWorker);
        }

        /// <summary>
        /// Register an externally defined dependent aggregation.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <param name="dependencies">Dependencies.</param>
        /// <param name="worker">Worker to be called.</param>
        public void RegisterExternalDependentAggregationOp(string methodName, CxxDataType resultType, IList<CxxAggregationDependency> dependencies, CxxRowOpWorker worker)
        {
            RowOpWorker nativeWorker = delegate (ReaderHandle[] readerHandles, WriterHandle writerHandle)
            {
                return (uint)worker(ConvertReaderArray(readerHandles), new CxxWriter(writerHandle));
            };

            NativeMethods.Instance.RegisterExternalDependentAggregationOp(handle, methodName, resultType, dependencies, nativeWorker);
        }

        /// <summary>
        /// Checks if an operator for a function name and argument types exists.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <returns>true if it exists</returns>
        public bool HasDataMethod(string methodName, CxxDataType resultType)
        {
            return NativeMethods.Instance.HasDataMethod(handle, methodName, resultType);
        }

        /// <summary>
        /// Checks if an operator for a function_name and argument_types exists and is external.
        /// </summary>
        /// <param name="methodName">Name of method.</param>
        /// <param name="resultType">Result type.</param>
        /// <returns>true if it is an external method</returns>
        public bool IsExternalMethod(string methodName, CxxDataType resultType)
        {
            return NativeMethods.Instance.IsExternalMethod(handle, methodName, resultType);
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of integer keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(int[] keys, int[] values, bool isOperatorDefined)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerInt(keys,
                                                                                                    values,
                                                                                                    (ulong)keys.Length,
                                                                                                    isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of float keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(float[] keys, int[] values, bool isOperatorDefined)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerFloat(keys,
                                                                                                      values,
                                                                                                      (ulong)keys.Length,
                                                                                                      isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of long keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(long[] keys, int[] values, bool isOperatorDefined)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerLong(keys,
                                                                                                    values,
                                                                                                    (ulong)keys.Length,
                                                                                                    isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of bool keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(bool[] keys, int[] values, bool isOperatorDefined)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerBool(keys,
                                                                                                        values,
                                                                                                        (ulong)keys.Length,
                                                                                                        isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of double keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(double[] keys, int[] values, bool isOperatorDefined)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerDouble(keys,
                          values,
                          (ulong)keys.Length,
                          isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of decimal keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(decimal[] keys, int[] values, bool isOperatorDefined)
        {
            // Decimal keys are copied into DecimalStruct so they marshal in a layout the engine
            // can read. Keys and values must pair up index by index.
            ulong count = (ulong)keys.Length;
            DecimalStruct[] nativeKeys = new DecimalStruct[count];

            for (ulong i = 0; i < count; i++)
                nativeKeys[i].Value = keys[i];

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerDecimal(nativeKeys,
                                                                                                        values,
                                                                                                        (ulong)keys.Length,
                                                                                                        isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of string keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparer(string[] keys, int[] values, bool isOperatorDefined)
        {
            ulong count = (ulong)keys.Length;
            // String keys go with a parallel array of UTF-16 lengths. A null key throws here
            // before any native call is made.
            uint[] keyLengths = new uint[count];

            for (uint i = 0; i < count; i++)
                keyLengths[i] = (uint)keys[i].Length;

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerString(keys,
                                                                                                       values,
                                                                                                       keyLengths,
                                                                                                       count,
                                                                                                       isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of DateTime keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparerDate(DateTime[] keys, int[] values, bool isOperatorDefined)
        {
            ulong count = (ulong)keys.Length;
            long[] nativeKeys = new long[count];

            // Dates are passed as DateTime ticks, 100 ns units counted from 0001-01-01.
            for (uint i = 0; i < count; i++)
                nativeKeys[i] = keys[i].Ticks;

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerDate(nativeKeys,
                                                                                                     values,
                                                                                                     count,
                                                                                                     isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of DateTime keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparerDateTime(DateTime[] keys, int[] values, bool isOperatorDefined)
        {
            ulong count = (ulong)keys.Length;
            long[] nativeKeys = new long[count];

            for (uint i = 0; i < count; i++)
                nativeKeys[i] = keys[i].Ticks;

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerDateTime(nativeKeys,
                                                                                                         values,
                                                                                                         count,
                                                                                                         isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of DateTime keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparerTime(DateTime[] keys, int[] values, bool isOperatorDefined)
        {
            ulong count = (ulong)keys.Length;
            long[] nativeKeys = new long[count];

            // Only the time of day goes to the engine, so two keys on different days with the same
            // clock time collide and break key uniqueness.
            for (uint i = 0; i < count; i++)
                nativeKeys[i] = keys[i].TimeOfDay.Ticks;

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerTime(nativeKeys,
                                                                                                             values,
                                                                                                             count,
                                                                                                             isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer defined by ordering given a set of TimeSpan keys and assigned order values. The keys must be unique.
        /// </summary>
        /// <param name="keys">Keys.</param>
        /// <param name="values">Values.</param>
        /// <param name="isOperatorDefined">true if operator is defined.</param>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateCustomOrderComparerTimeSpan(TimeSpan[] keys, int[] values, bool isOperatorDefined)
        {
            ulong count = (ulong)keys.Length;
            long[] nativeKeys = new long[count];

            for (uint i = 0; i < count; i++)
                nativeKeys[i] = keys[i].Ticks;

            return new CxxComparer(NativeMethods.Instance.SessionCreateCustomOrderComparerTimeSpan(nativeKeys,
                                                                                                         values,
                                                                                                         count,
                                                                                                         isOperatorDefined));
        }

        /// <summary>
        /// Creates a custom order comparer, for use with binary columns only. This comparer is only used internally in elteno.cxx.
        /// </summary>
        /// <returns>CxxComparer with custom order.</returns>
        public static CxxComparer CreateBinaryCustomOrderComparer()
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateBinaryCustomOrderComparer());
        }

        /// <summary>
        /// Adds a binary key to a binary comparer. The values are inferred by the orders of addition.
        /// </summary>
        /// <param name="comparer">Cxx comparer.</param>
        /// <param name="key">key.</param>
        public static void AddBinaryToCustomOrderComparer(CxxComparer comparer, byte[] key)
        {
            // Order is set by the sequence of calls, so keys must be added in the order they
            // should sort.
            NativeMethods.Instance.AddToBinaryCustomOrderComparer(comparer.Handle, key, (uint)key.LongLength);
        }

        /// <summary>
        /// Creates a string comparer that orders strings by sorting numbers in natural order.
        /// </summary>
        /// <param name="cultureName">Culture name.</param>
        /// <returns>CxxComparer with natural string comparer.</returns>
        public static CxxComparer CreateNaturalStringComparer(string cultureName)
        {
            var handle = NativeMethods.Instance.SessionCreateNaturalStringComparer(cultureName);
            // A zero native pointer means the comparer could not be created, for example for an
            // unknown culture. Callers get null and must handle it.
            if (handle.Pointer != IntPtr.Zero)
                return new CxxComparer(handle);

            return null;
        }

        /// <summary>
        /// Generates a table in the query cache
        /// </summary>
        /// <returns>The id of the table.</returns>
        public CxxTableId GenerateQueryCacheTable()
        {
            return new CxxTableId(NativeMethods.Instance.QueryCacheGenerateTable(Handle));
        }

        public void EnqueueJob(Action job)
        {
            jobQueue.Enqueue(job);
        }

        /// <summary>
        /// Dispose the session object and shut down the cxx session.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Pending jobs are drained before the native handle is released, so no running job
                // sees a freed session. A second Dispose call does nothing.
                jobQueue.Dispose();

                handle.Dispose();
                handle = null;

                disposed = true;
            }
        }

        public override string ToString()
        {
            return "Session";
        }

        private static CxxReader[] ConvertReaderArray(ReaderHandle[] handles)
        {
            CxxReader[] cxxReaders = new CxxReader[handles.Length];
            for (int i = 0; i < handles.Length; ++i)
                cxxReaders[i] = new CxxReader(handles[i]);

            return cxxReaders;
        }

        private static void InitPagingDirectory(string baseTempDirectory)
        {
            // The DataStorage folder is wiped and recreated. Delete or create failures from locks
            // or permissions are ignored, and the session starts anyway.
            string dataStorageDir = Path.Combine(baseTempDirectory, DataStorageDirectoryName);

            if (Directory.Exists(dataStorageDir))
            {
                try
                {
                    Directory.Delete(dataStorageDir, true);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            try
            {
                Directory.CreateDirectory(dataStorageDir);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Runs jobs on the thread pool with at most half the processors busy, and at least one.
        /// Any overflow waits in a FIFO queue fed by a single background thread.
        /// </summary>
        private sealed class JobQueue : IDisposable
        {
            /// <summary>
            /// For example, 8 processors allow 4 concurrent jobs, and 1 processor still allows 1.
            /// </summary>
            private static readonly int MaxConcurrentJobs = Math.Max(1, Environment.ProcessorCount / 2);

            private readonly Queue<Action> jobQueue = new Queue<Action>();
            private readonly object mutex = new object();

            private int jobsInProgress;
            private Thread thread;

            public void Enqueue(Action job)
            {
                Action wrappedJob = () =>
                    {
                        ThreadPool.QueueUserWorkItem(_ =>
                                                        {
                                                            // If the job throws, the exception is logged and
                                                            // the counter below is still decremented.
                                                            try
                                                            {
                                                                job();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.Error("Enqueued job failed.", ex);
                                                            }
                                                            finally
                                                            {
                                                                // Frees the slot and wakes both the dispatcher
                                                                // thread and a waiting Dispose.
                                                                lock (this.mutex)
                                                                {
                                                                    --this.jobsInProgress;
                                                                    Monitor.PulseAll(this.mutex);
                                                                }
                                                            }
                                                        });
                    };

                lock (this.mutex)
                {
                    // The job runs straight away while a slot is free. Otherwise it is queued, and
                    // one dispatcher thread is started lazily if none is running.
                    if (this.jobsInProgress < MaxConcurrentJobs)
                    {
                        ++this.jobsInProgress;
                        wrappedJob();
                    }
                    else
                    {
                        this.jobQueue.Enqueue(wrappedJob);

                        if (this.thread == null)
                        {
                            this.thread = new Thread(this.ThreadProc) { Name = "Job queue mgr", IsBackground = true };
                            this.thread.Start();
                        }
                    }
                }
            }

            public void Dispose()
            {
                lock (this.mutex)
                {
                    // Queued jobs are dropped, and running ones are awaited. A single wait longer
                    // than 60 seconds without any completion makes Dispose give up and return.
                    this.jobQueue.Clear();
                    while (this.jobsInProgress > 0)
                    {
                        if (!Monitor.Wait(this.mutex, 60 * 1000))
                            return;
                    }
                }
            }

            private void ThreadProc()
            {
                lock (this.mutex)
                {
                    try
                    {
                        // Runs while holding the lock. Monitor.Wait releases it, so Enqueue can
                        // still add work. The loop exits once the queue is empty.
                        while (this.jobQueue.Count > 0)
                        {
                            while (this.jobsInProgress >= MaxConcurrentJobs)
                                Monitor.Wait(this.mutex);

                            // The queue is checked again after waking, because Dispose may have
                            // cleared it during the wait.
                            if (this.jobQueue.Count > 0)
                            {
                                Action job = this.jobQueue.Dequeue();
                                ++this.jobsInProgress;
                                job();
                            }
                        }
                    }
                    finally
                    {
                        // Reset under the lock, so the next Enqueue that overflows starts a fresh
                        // dispatcher.
                        this.thread = null;
                    }
                }
            }
        }
    }
}
