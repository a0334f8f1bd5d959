/*
 * Exposes the native data engine to managed code through one shared instance, covering sessions,
 * memory and CPU monitoring, query-cache tuning, building expression trees, running query
 * executors, metadata callbacks and logging. Each public method unwraps handle objects to their
 * raw Pointer and forwards the call to a private extern of the same name with a trailing
 * underscore. Most calls go through Helper.SafeExecute, and some results are wrapped back into
 * typed handles. A session from StartSession must exist before the session-based calls, and native
 * objects come in create/free pairs such as QueryExecutorCreate/QueryExecutorFree and
 * QueryCacheInfoCreate/QueryCacheInfoFree. Several process-wide calls check Is32BitProcess first
 * and return neutral values instead of reaching the native library. Logger delegates are kept in
 * the shared delegates list so the native side's function pointers stay valid.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	internal sealed partial class NativeMethods
	{
		/// <summary>
		/// The native data engine library that the declarations below are bound to.
		/// </summary>
		private const string DllName = "EltenoDataEngine64.dll";

		/// <summary>
		/// Number of characters in a GUID string such as a table or column id
		/// (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx).
		/// </summary>
		private const int GuidStringLen = 36;

		/// <summary>
		/// Decodes the UTF-8 strings that the engine returns.
		/// </summary>
		private static readonly UTF8Encoding utf8EncodingWithoutBom;

		/// <summary>
		/// The single shared instance.
		/// </summary>
		public static readonly NativeMethods Instance;

		#region Session.

		/// <summary>
		/// Runs once, before the first use of Instance or any other static member. It creates the
		/// singleton, builds a UTF-8 encoding that writes no byte-order mark, and registers global
		/// native shutdown to run when the application domain unloads.
		/// </summary>
		static NativeMethods()
		{
			Instance = new NativeMethods();
			utf8EncodingWithoutBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
			// The unload handler calls the extern SessionGlobalShutdown_ directly rather than the
			// public SessionGlobalShutdown, so the 32-bit early return in that wrapper does not
			// apply on this path. Only Helper.SafeExecute surrounds the call.
			AppDomain.CurrentDomain.DomainUnload += (sender, args) => Helper.SafeExecute(SessionGlobalShutdown_);
		}

		/// <summary>
		/// The TableHandle is built inside the SafeExecute lambda, so the pointer is wrapped in the
		/// same guarded call that produces it.
		/// </summary>
		public TableHandle ColumnManagerGenerateSystemTable(SessionHandle session)
		{
			return
				Helper.SafeExecute(() => new TableHandle(ColumnManagerGenerateSystemTable_(session.Pointer)));
		}

		public void ReaderEnableSeek(ReaderHandle reader)
		{
			// The reader's raw pointer is passed through unchanged. This wrapper adds no state of
			// its own, so any setting it makes lives on the native reader.
			Helper.SafeExecute(() => ReaderEnableSeek_(reader.Pointer));
		}

		/// <summary>
		/// Moves the cursor of reader to a specific index. Returns the number of rows
		/// skipped.
		/// </summary>
		public ulong ReaderSeek(ReaderHandle reader, ulong index)
		{
			// The index is passed unchanged. The returned count is whatever the native reader
			// reports as rows skipped on the way to that position.
			return Helper.SafeExecute(() => ReaderSeek_(reader.Pointer, index));
		}

		public SessionHandle /*cxx::Session**/ StartSession(string tempDirectory, string dumpFileDirectory, bool createDumpFileOnException)
		{
			// This is the only call in this file that passes alwaysThrow: true, so a 32-bit
			// process gets an InvalidOperationException here before any native code is touched.
			// The other guarded methods quietly return default values instead.
			Is32BitProcess(alwaysThrow: true);
			// Both directory strings cross as UTF-16 because the declaration uses CharSet.Unicode.
			// The returned native session pointer is wrapped in a SessionHandle that later
			// session-based calls unwrap through its Pointer.
			return Helper.SafeExecute(() => new SessionHandle(StartSession_(tempDirectory, dumpFileDirectory, createDumpFileOnException)));
		}

		public void EndSession(SessionHandle handle)
		{
			// Ends the native session behind the handle. Later calls that pass this same handle's
			// Pointer would hand the native side an ended session.
			Helper.SafeExecute(() => EndSession_(handle.Pointer));
		}

		/// <summary>
		/// Shutdown global state in Elteno.Dxp.Data.Cxx.
		/// Should only be called when all sessions have stopped.
		/// </summary>
		public void SessionGlobalShutdown()
		{
			// On a 32-bit process this returns without calling the native library, so nothing is
			// shut down and no exception is raised.
			if (Is32BitProcess()) { return; }
			Helper.SafeExecute(SessionGlobalShutdown_);
		}

		/// <summary>
		/// Trims memory from the data storage.
		/// </summary>
		/// <param name="ticksToWait">Denotes how long a reservation to the data storage can wait before timing out.</param>
		/// <returns>True if any data is trimmed</returns>
		public bool SessionDataStorageTrim(int ticksToWait)
		{
			// This 32-bit branch never reaches the native trimmer, but it still blocks the caller
			// for the requested wait.
			if (Is32BitProcess())
			{
				// Thread.Sleep reads the int as milliseconds. A value of -1 blocks indefinitely,
				// and any other negative value makes Thread.Sleep throw
				// ArgumentOutOfRangeException.
				Thread.Sleep(ticksToWait);
				return false;
			}

			// The native return value arrives as a one-byte bool (MarshalAs U1). True means at
			// least some data was trimmed.
			return Helper.SafeExecute(() => SessionDataStorageTrim_(ticksToWait));
		}

		/// <summary>
		/// Checks if able to allocate any more data (without flushing). If not, subsequent queries will cause a crash.
		/// </summary>
		public bool SessionIsPagerDiskFull()
		{
			// A 32-bit process always reports that the pager disk is not full, so callers that
			// test this before querying will carry on.
			if (Is32BitProcess()) { return false; }
			return Helper.SafeExecute(SessionIsPagerDiskFull_);
		}

		public void SessionTryCompactPageFile(SessionHandle handle)
		{
			// Unlike the process-wide calls above, this one and the following session-scoped calls
			// have no 32-bit guard. They rely on StartSession having already refused 32-bit
			// processes.
			Helper.SafeExecute(() => SessionTryCompactPageFile_(handle.Pointer));
		}

		public void DumpAllocatorDebugData(string filepath)
		{
			// The file path crosses as a UTF-16 string, and the native side decides what is
			// written there.
			Helper.SafeExecute(() => DumpAllocatorDebugData_(filepath));
		}

		public void DumpStorageDebugData(SessionHandle handle, string filepath)
		{
			// This storage dump needs a session pointer, while DumpAllocatorDebugData above takes
			// only a path.
			Helper.SafeExecute(() => DumpStorageDebugData_(handle.Pointer, filepath));
		}

		public void EnableAssertCatching(bool install)
		{
			// The flag crosses as a single byte (MarshalAs U1), so true and false map to 1 and 0
			// on the native side.
			Helper.SafeExecute(() => EnableAssertCatching_(install));
		}

		public double GetMinFreeMemoryPercentage(SessionHandle session)
		{
			// Returns the session's current minimum free-memory percentage as a double. This
			// wrapper does no scaling or range checking.
			return Helper.SafeExecute(() => GetMinFreeMemoryPercentage_(session.Pointer));
		}

		public void SetMinFreeMemoryPercentage(SessionHandle session, double percentage)
		{
			// The percentage is passed exactly as given. Any range check, or the choice between
			// 0–1 and 0–100 scales, is left to the native side.
			Helper.SafeExecute(() => SetMinFreeMemoryPercentage_(session.Pointer, percentage));
		}

		public long GetMaxProcessMemorySize(SessionHandle session)
		{
			// The size comes back as a signed 64-bit long. The native side defines what zero or a
			// negative value means.
			return Helper.SafeExecute(() => GetMaxProcessMemorySize_(session.Pointer));
		}

		public void SetMaxProcessMemorySize(SessionHandle session, long size)
		{
			// The size is forwarded as a signed long without validation, so negative values reach
			// the native library unchanged.
			Helper.SafeExecute(() => SetMaxProcessMemorySize_(session.Pointer, size));
		}

		/// <summary>
		/// Checks the running process through Environment.Is64BitProcess, not the operating system,
		/// so a 32-bit process on 64-bit Windows still counts as 32-bit. With the default
		/// alwaysThrow false it returns true for 32-bit; with alwaysThrow true it throws instead
		/// and can only ever return false.
		/// </summary>
		private static bool Is32BitProcess(bool alwaysThrow = false)
		{
			if (Environment.Is64BitProcess)
			{
				return false;
			}
			else
			{
				// The exception is raised before any value is returned, so callers passing
				// alwaysThrow: true never see true.
				if (alwaysThrow) { throw new InvalidOperationException("32bit process not supported."); }
				return true;
			}
		}

		public void GetGlobalMemoryStatus(out ulong totalPhys, out ulong availPhys)
		{
			// Both outputs are zero on 32-bit. A caller that computes availPhys / totalPhys with
			// integer arithmetic would get a DivideByZeroException here.
			if (Is32BitProcess()) { totalPhys = 0; availPhys = 0; return; }
			(totalPhys, availPhys) = Helper.SafeExecute(() => {
				// A lambda cannot assign a method's out parameters, so the native results go into
				// locals first. The lambda returns them as a tuple, which is then deconstructed
				// into totalPhys and availPhys.
				GetGlobalMemoryStatus_(out ulong totalPhys_, out ulong availPhys_);
				return (totalPhys_, availPhys_);
			});;
		}
		/// <summary>
		/// Uses the same 32-bit guard and tuple pattern as GetGlobalMemoryStatus, but calls a
		/// different native entry point.
		/// </summary>
		public void GetMemoryStatus(out ulong totalPhys, out ulong availPhys)
		{
			// On a 32-bit process both values are reported as zero, without calling the native
			// library.
			if (Is32BitProcess()) { totalPhys = 0; availPhys = 0; return; }
			(totalPhys, availPhys) = Helper.SafeExecute(() => {
				GetMemoryStatus_(out ulong totalPhys_, out ulong availPhys_);
				// The tuple carries the two native out values back out of SafeExecute, which only
				// returns a single value.
				return (totalPhys_, availPhys_);
			});;
		}
		/// <summary>
		/// The result is a double that comes straight from the native side. On a 32-bit process it
		/// is 0.0.
		/// </summary>
		public double GetSystemCpuUsage()
		{
			// On a 32-bit process this returns 0.0, so callers cannot tell "not available" apart
			// from an idle CPU.
			if (Is32BitProcess()) { return 0.0; }
			return Helper.SafeExecute(GetSystemCpuUsage_);
		}
		/// <summary>
		/// Does nothing on 32-bit, so GetSystemCpuUsage then keeps returning 0.0 there.
		/// </summary>
		public void EnableSystemCpuPolling()
		{
			if (Is32BitProcess()) { return; }
			Helper.SafeExecute(EnableSystemCpuPolling_);
		}

		#endregion Session.

		#region Query cache.

		/// <summary>
		/// Gets the current memory usage of all cache entries (in bytes).
		/// </summary>
		public ulong GetQueryCacheMemoryUsage(SessionHandle session)
		{
			// Returns the cache's total memory usage in bytes as an unsigned 64-bit value read
			// from the session.
			return Helper.SafeExecute(() => GetQueryCacheMemoryUsage_(session.Pointer));
		}

		/// <summary>
		/// Gets the current memory usage limit for all cache entries (in bytes).
		/// </summary>
		public ulong GetQueryCacheMemoryUsageLimit(SessionHandle session)
		{
			// Reads back the byte limit that SetQueryCacheMemoryUsageLimit last set on this
			// session.
			return Helper.SafeExecute(() => GetQueryCacheMemoryUsageLimit_(session.Pointer));
		}

		/// <summary>
		/// Sets the memory usage limit for all cache entries (in bytes). The memory usage
		/// limit is used to compute the score for cache entries.
		/// </summary>
		/// <param name="limit">The new limit.</param>
		public void SetQueryCacheMemoryUsageLimit(SessionHandle session, ulong limit)
		{
			// The limit is forwarded unchanged. Zero is not treated specially here.
			Helper.SafeExecute(() => SetQueryCacheMemoryUsageLimit_(session.Pointer, limit));
		}

		/// <summary>
		/// Gets the expected execution time limit for what should be cached (in milliseconds).
		/// </summary>
		public double GetQueryCacheExecutionTimeLimit(SessionHandle session)
		{
			// Returns the execution-time threshold in milliseconds as a double.
			return Helper.SafeExecute(() => GetQueryCacheExecutionTimeLimit_(session.Pointer));
		}

		/// <summary>
		/// Sets the expected execution time limit for what should be cached (in milliseconds).
		/// </summary>
		/// <param name="limit">The new limit</param>
		public void SetQueryCacheExecutionTimeLimit(SessionHandle session, double limit)
		{
			// The limit in milliseconds is passed without validation, so negative or NaN values
			// reach the native side unchanged.
			Helper.SafeExecute(() => SetQueryCacheExecutionTimeLimit_(session.Pointer, limit));
		}

		/// <summary>
		/// Gets the safe time (in seconds) for a cache entry to exist. Entries aren't considered
		/// for pruning until after this amount of time (in seconds) since their last access.
		/// </summary>
		public uint QueryCacheGetNormalSafeTime(SessionHandle session)
		{
			// Seconds come back as an unsigned int, so the value can never be negative.
			return Helper.SafeExecute(() => QueryCacheGetNormalSafeTime_(session.Pointer));
		}

		/// <summary>
		/// Sets the safe time (in seconds) for a cache entry to exist. Entries aren't considered
		/// for pruning until after this amount of time (in seconds) since their last access.
		/// </summary>
		public void QueryCacheSetNormalSafeTime(SessionHandle session, uint safeSeconds)
		{
			// safeSeconds is unsigned, so negative values can't be expressed. The native side
			// applies the value as-is.
			Helper.SafeExecute(() => QueryCacheSetNormalSafeTime_(session.Pointer, safeSeconds));
		}

		/// <summary>
		/// Gets the safe time (in seconds) for a cache entry to exist when there is memory pressure.
		/// Entries aren't considered for pruning until after this amount of time (in seconds) since their last access.
		/// </summary>
		public uint QueryCacheGetCriticalSafeTime(SessionHandle session)
		{
			// Reads the critical safe time, which is separate from the normal safe time read
			// above.
			return Helper.SafeExecute(() => QueryCacheGetCriticalSafeTime_(session.Pointer));
		}

		/// <summary>
		/// Sets the safe time (in seconds) for a cache entry to exist when there is memory pressure.
		/// Entries aren't considered for pruning until after this amount of time (in seconds) since their last access.
		/// </summary>
		public void QueryCacheSetCriticalSafeTime(SessionHandle session, uint safeSeconds)
		{
			// Sets the critical safe time independently of the normal one. This wrapper does not
			// check how the two compare.
			Helper.SafeExecute(() => QueryCacheSetCriticalSafeTime_(session.Pointer, safeSeconds));
		}

		/// <summary>
		/// Sets the maximum age for a cache entry before it is pruned (in minutes).
		/// </summary>
		public void QueryCacheSetMaxAgeTime(SessionHandle session, int maxMinutes)
		{
			// maxMinutes is a signed int passed unchanged, so any meaning given to zero or
			// negative values comes from the native side.
			Helper.SafeExecute(() => QueryCacheSetMaxAgeTime_(session.Pointer, maxMinutes));
		}

		/// <summary>
		/// Gets the score at which we should prune entries in the cache.
		/// </summary>
		public double QueryCacheGetScoreLimit(SessionHandle session)
		{
			// The score limit is returned as a double.
			return Helper.SafeExecute(() => QueryCacheGetScoreLimit_(session.Pointer));
		}

		/// <summary>
		/// Sets the score at which we should prune entries in the cache.
		/// </summary>
		public void QueryCacheSetScoreLimit(SessionHandle session, double scoreLimit)
		{
			// Sets the score threshold for pruning. The value is forwarded as given.
			Helper.SafeExecute(() => QueryCacheSetScoreLimit_(session.Pointer, scoreLimit));
		}

		public QueryCacheInfoHandle QueryCacheInfoCreate(SessionHandle session)
		{
			// Here only the native call runs inside SafeExecute, and the QueryCacheInfoHandle is
			// built from its result afterwards. ColumnManagerGenerateSystemTable does this the
			// other way round.
			return new QueryCacheInfoHandle(Helper.SafeExecute(() => QueryCacheInfoCreate_(session.Pointer)));
		}

		public void QueryCacheInfoFree(QueryCacheInfoHandle cacheInfo)
		{
			// Frees the snapshot made by QueryCacheInfoCreate. The handle object itself is not
			// changed here.
			Helper.SafeExecute(() => QueryCacheInfoFree_(cacheInfo.Pointer));
		}

		public ArrayReaderHandle QueryCacheGetMemoryUsage(QueryCacheInfoHandle cacheInfo)
		{
			// Each of these accessors wraps the native pointer returned for one per-entry column
			// of the cache snapshot in a new ArrayReaderHandle.
			return new ArrayReaderHandle(Helper.SafeExecute(() => QueryCacheGetMemoryUsage_(cacheInfo.Pointer)));
		}

		public ArrayReaderHandle QueryCacheGetExecutionTime(QueryCacheInfoHandle cacheInfo)
		{
			// Same pattern as QueryCacheGetMemoryUsage, but for the execution-time values of each
			// entry.
			return new ArrayReaderHandle(Helper.SafeExecute(() => QueryCacheGetExecutionTime_(cacheInfo.Pointer)));
		}

		public ArrayReaderHandle QueryCacheGetLastAccessed(QueryCacheInfoHandle cacheInfo)
		{
			// Same pattern, for the last-accessed value of each entry.
			return new ArrayReaderHandle(Helper.SafeExecute(() => QueryCacheGetLastAccessed_(cacheInfo.Pointer)));
		}

		public ArrayReaderHandle QueryCacheGetTimesAccessed(QueryCacheInfoHandle cacheInfo)
		{
			// Same pattern, for the access count of each entry.
			return new ArrayReaderHandle(Helper.SafeExecute(() => QueryCacheGetTimesAccessed_(cacheInfo.Pointer)));
		}

		public ArrayReaderHandle QueryCacheGetExecutionPlan(QueryCacheInfoHandle cacheInfo)
		{
			// Same pattern, for the execution plan of each entry.
			return new ArrayReaderHandle(Helper.SafeExecute(() => QueryCacheGetExecutionPlan_(cacheInfo.Pointer)));
		}

		public TableHandle QueryCacheGenerateTable(SessionHandle session)
		{
			// Builds a table from the session's query cache and wraps it in a TableHandle created
			// outside SafeExecute.
			return new TableHandle(Helper.SafeExecute(() => QueryCacheGenerateTable_(session.Pointer)));
		}
		#endregion

		public bool HasDataMethod(SessionHandle session, string methodName, CxxDataType resultType)
		{
			// The method name crosses as UTF-16. The bool result is a one-byte value, per the
			// MarshalAs U1 on the declaration.
			return Helper.SafeExecute(() => HasDataMethod_(session.Pointer, methodName, resultType));
		}

		public bool IsExternalMethod(SessionHandle session, string queryOperatorName, CxxDataType resultType)
		{
			// Same marshalling as HasDataMethod, but the lookup goes by query operator name.
			return Helper.SafeExecute(() => IsExternalMethod_(session.Pointer, queryOperatorName, resultType));
		}

		public void DataTableWriteBlockInfo(SessionHandle session, TableHandle tableHandle, string filePath)
		{
			// Needs both the session and the table pointer, plus a UTF-16 file path.
			Helper.SafeExecute(() => DataTableWriteBlockInfo_(session.Pointer, tableHandle.Pointer, filePath));
		}

		/// <summary>
		/// Get the id for a data table.
		/// </summary>
		public string DataTableGetId(TableHandle table)
		{
			// Starts at 36, which is exactly the length of a GUID string in 8-4-4-4-12 form: 32
			// hex digits and 4 dashes.
			var bufferSize = GuidStringLen;

			// The StringBuilder's capacity becomes the native buffer size. The marshaller copies
			// the written characters back into sb after the call.
			var sb = new StringBuilder(bufferSize);
			// bufferSize is captured by the lambda, so the ref points to the closure's storage,
			// which is the same variable the method sees. Any update the native side makes to it
			// is not read afterwards.
			Helper.SafeExecute(() => DataTableGetId_(table.Pointer, sb, ref bufferSize));
			// The id is whatever text the native side wrote into the builder.
			return sb.ToString();
		}

		public CxxQueryExecutionInfoCodes QueryExecutorGetInfoCodes(QueryExecutorHandle queryExecutor)
		{
			// The info codes come back as the enum type declared on the extern, with no conversion
			// in between.
			return Helper.SafeExecute(() => QueryExecutorGetInfoCodes_(queryExecutor.Pointer));
		}

		public CxxQueryExecutionErrorCodes QueryExecutorGetErrorCodes(QueryExecutorHandle queryExecutor)
		{
			// Same as QueryExecutorGetInfoCodes, for the error codes.
			return Helper.SafeExecute(() => QueryExecutorGetErrorCodes_(queryExecutor.Pointer));
		}

		public double QueryExecutorGetTotalExecutionTime(QueryExecutorHandle queryExecutor)
		{
			// The total execution time is returned as a double.
			return Helper.SafeExecute(() => QueryExecutorGetTotalExecutionTime_(queryExecutor.Pointer));
		}

		public double QueryExecutorGetOverheadTime(QueryExecutorHandle queryExecutor)
		{
			// The overhead time is returned as a double, separately from the total.
			return Helper.SafeExecute(() => QueryExecutorGetOverheadTime_(queryExecutor.Pointer));
		}

		public void QueryExecutorSetExecutionTimeQuota(QueryExecutorHandle handle, double ms)
		{
			// The quota in milliseconds is forwarded without validation.
			Helper.SafeExecute(() => QueryExecutorSetExecutionTimeQuota_(handle.Pointer, ms));
		}

		public void QueryExecutorFree(QueryExecutorHandle queryExecutor)
		{
			// Ends the life of the native executor. Readers or tables obtained from it are
			// separate handles.
			Helper.SafeExecute(() => QueryExecutorFree_(queryExecutor.Pointer));
		}

		/// <summary>
		/// Takes the expression as text, which the native Create entry points parse.
		/// </summary>
		public QueryExecutorHandle CreateQueryExecutor(SessionHandle session, string expression, bool createDot, bool importMode, MetaDataCallbacksHandle metaData, bool doConstantPropagation)
		{
			// When evaluating expressions directly (expressions that does not go through
			// the parser), the code below appears to corrupt the memory (e.g. running
			// the new expression tests from the C# level).
			doConstantPropagation = true;

			// importMode chooses between two native constructors. Both receive false as the
			// reserved fourth argument, plus the doConstantPropagation value forced to true above.
			if (importMode)
			{
				return Helper.SafeExecute(() => new QueryExecutorHandle(QueryExecutorCreateForImport_(session.Pointer, expression, createDot, false, metaData.Pointer, doConstantPropagation)));
			}
			else
			{
				return Helper.SafeExecute(() => new QueryExecutorHandle(QueryExecutorCreate_(session.Pointer, expression, createDot, false, metaData.Pointer, doConstantPropagation)));
			}
		}

		/// <summary>
		/// This overload takes the expression as a native pointer instead of text and routes it to
		/// the NoParse entry points, so no string reaches the native parser. The caller's
		/// doConstantPropagation is likewise replaced by true.
		/// </summary>
		public QueryExecutorHandle CreateQueryExecutor(SessionHandle session, IntPtr expression, bool createDot, bool importMode, MetaDataCallbacksHandle metaData, bool doConstantPropagation)
		{
			// When evaluating expressions directly (expressions that does not go through
			// the parser), the code below appears to corrupt the memory (e.g. running
			// the new expression tests from the C# level).
			doConstantPropagation = true;

			// Same branch as the string overload: import mode uses the import variant, and both
			// pass false for the reserved flag.
			if (importMode)
			{
				return Helper.SafeExecute(() => new QueryExecutorHandle(QueryExecutorCreateForImportNoParse_(session.Pointer, expression, createDot, false, metaData.Pointer, doConstantPropagation)));
			}
			else
			{
				return Helper.SafeExecute(() => new QueryExecutorHandle(QueryExecutorCreateNoParse_(session.Pointer, expression, createDot, false, metaData.Pointer, doConstantPropagation)));
			}
		}

		/// <summary>
		/// Create a query executor that returns a single aggregation of the column.
		/// Uses the same approach as in data functions, e.g RunningSum(X) -> SumConditional(Index <= {ParentCurrentIndex}, X).
		/// </summary>
		/// <remarks>This does only work for native columns, Use <c>MakeColumnReference</c> if
		/// the column is not native, meaning not part of low-level representation of table.</remarks>
		public QueryExecutorHandle CreateQueryExecutor(SessionHandle session, CxxColumnId columnId, int rowIndex)
		{
			// ColumnManagerColumnExists takes the SessionHandle itself, not its Pointer, and is
			// called inside its own SafeExecute. A missing column therefore fails fast with a
			// managed exception before any executor is built.
			if (!Helper.SafeExecute(() => ColumnManagerColumnExists(session, columnId)))
			{
				// Raised when the existence check returns false. The native random-access
				// constructor is never reached in that case.
				throw new QueryExecutionException("Failed to retrieve column.");
			}

			// The column id crosses as its low-level string form in UTF-16, together with the int
			// row index. There is no bounds check on rowIndex here.
			return Helper.SafeExecute(() => new QueryExecutorHandle(QueryExecutorCreateForRandomAccess_(session.Pointer, columnId.LowLevelRepresentation, rowIndex)));
		}

		public CxxQueryExecutionStatus QueryExecutorExecute(QueryExecutorHandle queryExecutor)
		{
			// Runs the executor and returns its status enum unchanged.
			return Helper.SafeExecute(() => QueryExecutorExecute_(queryExecutor.Pointer));
		}

		public CxxQueryExecutionStatus QueryExecutorCreateView(QueryExecutorHandle queryExecutor)
		{
			// Like QueryExecutorExecute, but calls the native view-creation entry point. It also
			// returns a status enum.
			return Helper.SafeExecute(() => QueryExecutorCreateView_(queryExecutor.Pointer));
		}

		public TableHandle QueryExecutorGetMaterializedTable(QueryExecutorHandle queryExecutor)
		{
			// Wraps the executor's materialized table pointer in a new TableHandle inside the
			// guarded call.
			return Helper.SafeExecute(() => new TableHandle(QueryExecutorGetMaterializedTable_(queryExecutor.Pointer)));
		}

		public ReaderHandle QueryExecutorCreateReader(QueryExecutorHandle queryExecutor)
		{
			// Wraps the native reader pointer in a ReaderHandle. That handle is what
			// ReaderEnableSeek and ReaderSeek take.
			return Helper.SafeExecute(() => new ReaderHandle(QueryExecutorCreateReader_(queryExecutor.Pointer)));
		}

		public void QueryExecutorCancel(QueryExecutorHandle queryExecutor)
		{
			// Sends a cancel request for this executor to the native side.
			Helper.SafeExecute(() => QueryExecutorCancel_(queryExecutor.Pointer));
		}

		/// <summary>
		/// Sets the locale to use during the query. Replaces OS locale setting if not set.
		/// </summary>
		/// <param name="queryExecutor">The query executor</param>
		/// <param name="localeName">The locale name according to ICU, e.g 'ja-JP'</param>
		public void QueryExecutorSetLocale(QueryExecutorHandle queryExecutor, string localeName)
		{
			// The locale name crosses as a UTF-16 string.
			Helper.SafeExecute(() => QueryExecutorSetLocale_(queryExecutor.Pointer, localeName));
		}

		public ulong QueryExecutorGetPlannerStepsCount(QueryExecutorHandle queryExecutor)
		{
			// The step count is returned as ulong. It is the natural size for the dots array that
			// QueryExecutorGetPlannerSteps expects.
			return Helper.SafeExecute(() => QueryExecutorGetPlannerStepsCount_(queryExecutor.Pointer));
		}

		public void QueryExecutorGetPlannerSteps(QueryExecutorHandle queryExecutor, [Out] string[] dots /*preallocated to the right size*/)
		{
			// The native length query is given no count, so dots.Length must equal the executor's
			// planner step count. stringLengths is allocated with exactly that many slots for the
			// native side to fill.
			var dotsLength = dots.Length;
			var stringLengths = new uint[dotsLength];
			// uint[] is blittable, so the array is pinned and the lengths the native side writes
			// land directly in stringLengths.
			Helper.SafeExecute(() => QueryExecutorGetPlannerStringLengths_(queryExecutor.Pointer, stringLengths));

			// Total hack:
			for (var i = 0; i < dotsLength; i++)
			{
				// Each slot becomes a placeholder of the exact reported length, so the [In, Out]
				// marshalling of the next call allocates native buffers big enough for the text.
				// For example, lengths {3, 5} give {"000", "00000"}.
				dots[i] = new string('0', (int)stringLengths[i]);
			}

			// The native side writes the step strings into the buffers prepared above. With [In,
			// Out], the marshaller copies the contents back into the dots elements afterwards.
			Helper.SafeExecute(() => QueryExecutorGetPlannerSteps_(queryExecutor.Pointer, dots));
		}

		public string QueryExecutorGetTimingDot(QueryExecutorHandle handle)
		{
			// This is a two-call size query: a null buffer with size 0 asks the native side to
			// report the needed length through size.
			var size = 0;
			Helper.SafeExecute(() => QueryExecutorGetTimingDot_(handle.Pointer, null, ref size));

			// The capacity is set to the length reported by the first call. The second call then
			// fills this buffer, and the result is read from sb.
			var sb = new StringBuilder(size);
			Helper.SafeExecute(() => QueryExecutorGetTimingDot_(handle.Pointer, sb, ref size));
			return sb.ToString();
		}

		/// <summary>
		/// Frees memory allocated for a select statement. Must also be called after
		/// <c>ColumnFactoryMakeSelect</c>
		/// </summary>
		public void SelectStatementFree(IntPtr select)
		{
			// Takes a raw IntPtr rather than a handle type, so the caller must pass a pointer
			// obtained from CreateSelectStatement or a similar call.
			Helper.SafeExecute(() => SelectStatementFree_(select));
		}

		public IntPtr CreateSelectStatement(IntPtr[] selectExpressions, string[] selectAliases, CxxAggregationMode aggregationMode, bool distinct, bool cached, int? topLimit, IntPtr fromTable, IntPtr whereExpression, IntPtr[] groupByExpressions, IntPtr[] orderByExpressions, bool[] orderByAscending, bool materialize, bool containsOverExpression, string[] uniqueMethodNames)
		{
			// A null topLimit becomes -1. Each array's length is read here and passed as a ulong
			// count, so every array must be non-null (empty for none). selectAliases and
			// orderByAscending are expected to match their expression arrays in length, because no
			// separate count is passed for them.
			return Helper.SafeExecute(() => CreateSelectStatement_(selectExpressions, selectAliases, (ulong)selectExpressions.Length, aggregationMode, distinct, cached, topLimit ?? -1, fromTable, whereExpression, groupByExpressions, (ulong)groupByExpressions.Length, orderByExpressions, orderByAscending, (ulong)orderByExpressions.Length, materialize, containsOverExpression, uniqueMethodNames, (uint)uniqueMethodNames.Length));
		}

		public IntPtr CreateColumnReference(CxxColumnId columnId, CxxDataType dataType, CxxMetaDataId metaDataId)
		{
			// A null metaDataId passes a null string to the native side. Otherwise its low-level
			// string form is sent.
			return Helper.SafeExecute(() => CreateColumnReference_(columnId.LowLevelRepresentation, dataType, metaDataId?.LowLevelRepresentation));
		}

		public IntPtr CreateTableReference(CxxTableId tableId)
		{
			// Passes the table id's low-level string form and returns the raw native
			// table-reference pointer.
			return Helper.SafeExecute(() => CreateTableReference_(tableId.LowLevelRepresentation));
		}

		public IntPtr CreateUnpivotTableDefinition(IntPtr table, IntPtr[] configurations)
		{
			// Only the configurations count is passed, taken from configurations.Length.
			return Helper.SafeExecute(() => CreateUnpivotTableDefinition_(table, configurations, (ulong)configurations.Length));
		}

		public IntPtr CreateUnpivotConfiguration(IntPtr valueColumn, IntPtr pivotColumn, IntPtr[] columns, string[] aliases)
		{
			// columns.Length is the only count passed, so aliases is expected to have at least
			// that many entries.
			return Helper.SafeExecute(() => CreateUnpivotConfiguration_(valueColumn, pivotColumn, columns, aliases, (ulong)columns.Length));
		}

		public IntPtr CreateInvalidConstant(CxxDataType dataType)
		{
			// Takes only a data type and no value, so it builds a constant of that type without
			// one.
			return Helper.SafeExecute(() => CreateInvalidConstant_(dataType));
		}

		public IntPtr CreateValidIntConstant(int value)
		{
			// Each of these wrappers passes its value straight through and returns the raw IntPtr
			// of the new constant.
			return Helper.SafeExecute(() => CreateValidIntConstant_(value));
		}

		public IntPtr CreateValidLongConstant(long value)
		{
			// The 64-bit value is passed through unchanged.
			return Helper.SafeExecute(() => CreateValidLongConstant_(value));
		}

		public IntPtr CreateValidFloatConstant(float value)
		{
			// The float is passed as a 32-bit float, not widened to double.
			return Helper.SafeExecute(() => CreateValidFloatConstant_(value));
		}

		public IntPtr CreateValidDoubleConstant(double value)
		{
			// The double is passed through unchanged.
			return Helper.SafeExecute(() => CreateValidDoubleConstant_(value));
		}

		public IntPtr CreateValidBoolConstant(bool value)
		{
			// The bool crosses as a single byte (MarshalAs U1).
			return Helper.SafeExecute(() => CreateValidBoolConstant_(value));
		}

		public IntPtr CreateValidDateTimeConstant(DateTime value)
		{
			// Sends DateTime.Ticks, the count of 100-nanosecond intervals since 0001-01-01. Kind
			// is dropped, so UTC and local values with the same ticks look identical.
			return Helper.SafeExecute(() => CreateValidDateTimeConstant_(value.Ticks));
		}

		public IntPtr CreateValidTimeConstant(DateTime value)
		{
			// The full Ticks value, date part included, is sent. This wrapper does not reduce it
			// to the time of day.
			return Helper.SafeExecute(() => CreateValidTimeConstant_(value.Ticks));
		}

		public IntPtr CreateValidDateConstant(DateTime value)
		{
			// The full Ticks value is sent, time of day included. This wrapper does not truncate
			// it to midnight.
			return Helper.SafeExecute(() => CreateValidDateConstant_(value.Ticks));
		}

		public IntPtr CreateValidTimeSpanConstant(TimeSpan value)
		{
			// TimeSpan.Ticks can be negative, and a negative value is passed as-is.
			return Helper.SafeExecute(() => CreateValidTimeSpanConstant_(value.Ticks));
		}

		public IntPtr CreateValidDecimalConstant(decimal value)
		{
			// The decimal is copied into a DecimalStruct and passed by reference, so the native
			// side reads the struct's memory rather than a managed decimal.
			var dec = new DecimalStruct { Value = value };
			return Helper.SafeExecute(() => CreateValidDecimalConstant_(ref dec));
		}

		public IntPtr CreateValidStringConstant(string value)
		{
			// The string crosses as UTF-16 because of CharSet.Unicode.
			return Helper.SafeExecute(() => CreateValidStringConstant_(value));
		}

		public IntPtr CreateValidBinaryConstant(byte[] data)
		{
			// data.Length is sent as a uint count. A null array throws when its Length is read.
			return Helper.SafeExecute(() => CreateValidBinaryConstant_(data, (uint)data.Length));
		}

		public IntPtr CreateHierarchyReference(IntPtr[] columns)
		{
			// Sends the column expression pointers along with their count as a ulong.
			return Helper.SafeExecute(() => CreateHierarchyReference_(columns, (ulong)columns.Length));
		}

		public IntPtr CreateFunctionCall(string name, IntPtr[] args, CxxDataType resultType, CxxMetaDataId metaDataId, IntPtr[] overExpressions, bool cache, bool distinct, bool disableOverOptimizations)
		{
			// Both args and overExpressions must be non-null, because their lengths are read. Pass
			// empty arrays when there are none. A null metaDataId becomes a null string.
			return Helper.SafeExecute(() => CreateFunctionCall_(name, args, (ulong)args.Length, resultType, metaDataId?.LowLevelRepresentation, overExpressions, (ulong)overExpressions.Length, cache, distinct, disableOverOptimizations));
		}

		public IntPtr CreateScalarSubQuery(IntPtr select)
		{
			return Helper.SafeExecute(() => CreateScalarSubQuery_(select));
		}

		public IntPtr CreateSubQuery(IntPtr select)
		{
			return Helper.SafeExecute(() => CreateSubQuery_(select));
		}

		public IntPtr CreateTupleInExpression(bool isIn, IntPtr[] lhs, IntPtr[,] rhs, CxxMetaDataId metaDataId)
		{
			// The rectangular array is read as rows of tuples: dimension 0 counts the tuples and
			// dimension 1 counts the columns in each tuple.
			var tupleCount = rhs.GetLength(0);
			var columnCount = rhs.GetLength(1);

			// For rhs of shape [3, 2], the call sends columnCount 2 and tupleCount 3. lhs is not
			// measured, so it should hold columnCount entries, and rhs crosses as 6 contiguous
			// pointers in row order.
			return Helper.SafeExecute(() => CreateTupleInExpression_(isIn, lhs, (ulong)columnCount, rhs, (ulong)tupleCount, metaDataId?.LowLevelRepresentation));
		}

		public IntPtr CreateTupleInExpression(bool isIn, IntPtr[] lhs, IntPtr rhs, CxxMetaDataId metaDataId)
		{
			// In this overload rhs is a single subquery pointer, and lhs.Length gives the column
			// count.
			return Helper.SafeExecute(() => CreateTupleInExpressionWithSubQuery_(isIn, lhs, (ulong)lhs.Length, rhs, metaDataId?.LowLevelRepresentation));
		}

		public IntPtr ParseColumnExpression(string lowLevelExpression)
		{
			// Parses low-level expression text on the native side and returns the resulting
			// expression pointer.
			return Helper.SafeExecute(() => CreateColumnExpressionFromString_(lowLevelExpression));
		}

		public IntPtr CreateJoin(IntPtr left, IntPtr right, CxxJoinType type, IntPtr condition)
		{
			// Combines two table pointers with a join type and a condition pointer.
			return Helper.SafeExecute(() => CreateJoin_(left, right, type, condition));
		}

		public IntPtr CreateUnion(IntPtr left, IntPtr right, bool isUnionAll, IntPtr[] leftConditions, IntPtr[] rightConditions, string[] aliases)
		{
			// Only leftConditions.Length is sent, so rightConditions and aliases are expected to
			// have at least that many entries.
			return Helper.SafeExecute(() => CreateUnion_(left, right, isUnionAll, leftConditions, rightConditions, aliases, (ulong)leftConditions.Length));
		}

		public IntPtr CreateInlineTable(IntPtr[,] values, string[] columnAliases)
		{
			// Dimension 0 counts the rows and dimension 1 the columns. Note that the native call
			// takes the columns first.
			var rowCount = values.GetLength(0);
			var columnCount = values.GetLength(1);
			// For values of shape [4, 2], this sends columnCount 2 and rowCount 4. columnAliases
			// should then hold 2 names, and the 8 pointers cross in row-major order.
			return Helper.SafeExecute(() => CreateInlineTable_(values, columnAliases, (ulong)columnCount, (ulong)rowCount));
		}

		#region MetaDataCallbacks

		public MetaDataCallbacksBuilderHandle MetaDataCallbacksBuilderCreate()
		{
			// Starts a metadata-callbacks builder. Cursor builders and Build both take the builder
			// this call returns.
			return Helper.SafeExecute(() => new MetaDataCallbacksBuilderHandle(MetaDataCallbacksBuilderCreate_()));
		}

		public void MetaDataCallbacksBuilderFree(MetaDataCallbacksBuilderHandle builder)
		{
			// Frees the native builder. It is a separate object from the MetaDataCallbacksHandle
			// that Build produces.
			Helper.SafeExecute(() => MetaDataCallbacksBuilderFree_(builder.Pointer));
		}

		public MetaDataCallbacksHandle MetaDataCallbacksBuilderBuild(MetaDataCallbacksBuilderHandle builder, SessionHandle session)
		{
			// Produces the MetaDataCallbacksHandle that CreateQueryExecutor takes as metaData. It
			// needs both the builder and a session.
			return Helper.SafeExecute(() => new MetaDataCallbacksHandle(MetaDataCallbacksBuilderBuild_(builder.Pointer, session.Pointer)));
		}

		public CursorMetaDataBuilderHandle MetaDataCallbacksBuilderCreateCursorBuilder(MetaDataCallbacksBuilderHandle builder, string id)
		{
			// The id string crosses as UTF-16. The returned cursor-builder pointer is wrapped in
			// its own handle type.
			return Helper.SafeExecute(() => new CursorMetaDataBuilderHandle(MetaDataCallbacksBuilderCreateCursorBuilder_(builder.Pointer, id)));
		}

		public void MetaDataCallbacksFree(MetaDataCallbacksHandle callbacks)
		{
			// Frees the callbacks that Build produced. This is a separate call from
			// MetaDataCallbacksBuilderFree.
			Helper.SafeExecute(() => MetaDataCallbacksFree_(callbacks.Pointer));
		}
		#endregion MetaDataCallbacks

		public void ArrayWriterWriteString(ArrayWriterHandle handle, string[] data, uint[] lengths, ulong count)
		{
			// count is passed as given and is not derived from data.Length, so data and lengths
			// need at least count entries.
			Helper.SafeExecute(() => ArrayWriterWriteString_(handle.Pointer, data, lengths, count));
		}

		public bool LogManagerSetLogger(CxxLogMethod logMethod)
		{
			// This delegate decodes both the key and the value pointers as ANSI strings before
			// calling the managed log method.
			LogMethodImpl impl = (keyPtr, logLevel, valuePtr) => logMethod(Marshal.PtrToStringAnsi(keyPtr), logLevel, Marshal.PtrToStringAnsi(valuePtr));

			// Since there's no guarantee that the native side keeps the passed delegate alive we must keep a copy around to keep it from being garbage collected
			lock (delegates)
			{
				// Each call adds two delegates to the shared list and never removes them, so they
				// stay reachable for as long as that list does.
				delegates.Add(impl);
			}
			// The function pointer is only valid while impl is alive, which is what holding it in
			// delegates ensures.
			var implPtr = Marshal.GetFunctionPointerForDelegate(impl);

			// Until .Net String fully supports UTF-8, we'll border-hack this by also offering a wide-string variant of the call
			LogMethodImpl implWide = (keyPtr, logLevel, valuePtr) => logMethod(Marshal.PtrToStringAnsi(keyPtr), logLevel, Marshal.PtrToStringUni(valuePtr));
			// Same locking as above: the list is shared, so concurrent registrations must not add
			// to it at the same time.
			lock (delegates)
			{
				delegates.Add(implWide);
			}
			// This second pointer lets the native side pick the variant whose value decoding
			// matches its string encoding.
			var implWidePtr = Marshal.GetFunctionPointerForDelegate(implWide);

			// Both pointers are handed to the native side in one call, and its one-byte bool
			// result is returned unchanged.
			return Helper.SafeExecute(() => LogManagerSetLogger_(implPtr, implWidePtr));
		}

		#region Native declarations.

		// Arrays of bool cross as 4-byte BOOLs (ArraySubType Bool): Mono marshals bool[] so whatever
		// ArraySubType says, so this is the one layout both runtimes agree on.

		[DllImport(DllName, EntryPoint = "SessionGlobalShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SessionGlobalShutdown_();

		[DllImport(DllName, EntryPoint = "ColumnManagerGenerateSystemTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ColumnManagerGenerateSystemTable_(IntPtr session);

		[DllImport(DllName, EntryPoint = "ReaderEnableSeek", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderEnableSeek_(IntPtr reader);

		[DllImport(DllName, EntryPoint = "ReaderSeek", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong ReaderSeek_(IntPtr reader, ulong index);

		/// <summary>
		/// The directories cross as UTF-16 strings (CharSet.Unicode), and the flag crosses as a
		/// single byte.
		/// </summary>
		[DllImport(DllName, EntryPoint = "StartSession", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr StartSession_(string tempDirectory, string dumpFileDirectory, [MarshalAs(UnmanagedType.U1)] bool createDumpFileOnException);

		[DllImport(DllName, EntryPoint = "EndSession", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void EndSession_(IntPtr handle);

		/// <summary>
		/// The bool result is read as a single byte rather than the default 4-byte BOOL.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SessionDataStorageTrim", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SessionDataStorageTrim_(int ticksToWait);

		[DllImport(DllName, EntryPoint = "SessionIsPagerDiskFull", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SessionIsPagerDiskFull_();

		[DllImport(DllName, EntryPoint = "SessionTryCompactPageFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SessionTryCompactPageFile_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "DumpAllocatorDebugData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void DumpAllocatorDebugData_(string filepath);

		[DllImport(DllName, EntryPoint = "DumpStorageDebugData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void DumpStorageDebugData_(IntPtr handle, string filepath);

		[DllImport(DllName, EntryPoint = "EnableAssertCatching", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void EnableAssertCatching_([MarshalAs(UnmanagedType.U1)] bool install);

		[DllImport(DllName, EntryPoint = "GetMinFreeMemoryPercentage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double GetMinFreeMemoryPercentage_(IntPtr session);

		[DllImport(DllName, EntryPoint = "SetMinFreeMemoryPercentage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SetMinFreeMemoryPercentage_(IntPtr session, double percentage);

		[DllImport(DllName, EntryPoint = "GetGlobalMemoryStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void GetGlobalMemoryStatus_(out ulong totalPhys, out ulong availPhys);

		[DllImport(DllName, EntryPoint = "GetMemoryStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void GetMemoryStatus_(out ulong totalPhys, out ulong availPhys);

		[DllImport(DllName, EntryPoint = "GetSystemCpuUsage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double GetSystemCpuUsage_();

		[DllImport(DllName, EntryPoint = "EnableSystemCpuPolling", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void EnableSystemCpuPolling_();

		[DllImport(DllName, EntryPoint = "GetQueryCacheMemoryUsage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong GetQueryCacheMemoryUsage_(IntPtr session);

		[DllImport(DllName, EntryPoint = "GetQueryCacheMemoryUsageLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong GetQueryCacheMemoryUsageLimit_(IntPtr session);

		[DllImport(DllName, EntryPoint = "SetQueryCacheMemoryUsageLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SetQueryCacheMemoryUsageLimit_(IntPtr session, ulong limit);

		[DllImport(DllName, EntryPoint = "GetQueryCacheExecutionTimeLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double GetQueryCacheExecutionTimeLimit_(IntPtr session);

		[DllImport(DllName, EntryPoint = "SetQueryCacheExecutionTimeLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SetQueryCacheExecutionTimeLimit_(IntPtr session, double limit);

		[DllImport(DllName, EntryPoint = "QueryCacheGetNormalSafeTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern uint QueryCacheGetNormalSafeTime_(IntPtr session);

		[DllImport(DllName, EntryPoint = "QueryCacheSetNormalSafeTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryCacheSetNormalSafeTime_(IntPtr session, uint safeSeconds);

		[DllImport(DllName, EntryPoint = "QueryCacheGetCriticalSafeTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern uint QueryCacheGetCriticalSafeTime_(IntPtr session);

		[DllImport(DllName, EntryPoint = "QueryCacheSetCriticalSafeTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryCacheSetCriticalSafeTime_(IntPtr session, uint safeSeconds);

		[DllImport(DllName, EntryPoint = "QueryCacheSetMaxAgeTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryCacheSetMaxAgeTime_(IntPtr session, int maxMinutes);

		[DllImport(DllName, EntryPoint = "QueryCacheGetScoreLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double QueryCacheGetScoreLimit_(IntPtr session);

		[DllImport(DllName, EntryPoint = "QueryCacheSetScoreLimit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryCacheSetScoreLimit_(IntPtr session, double scoreLimit);

		[DllImport(DllName, EntryPoint = "QueryCacheInfoCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheInfoCreate_(IntPtr session);

		[DllImport(DllName, EntryPoint = "QueryCacheInfoFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryCacheInfoFree_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGetMemoryUsage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGetMemoryUsage_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGetExecutionTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGetExecutionTime_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGetLastAccessed", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGetLastAccessed_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGetTimesAccessed", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGetTimesAccessed_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGetExecutionPlan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGetExecutionPlan_(IntPtr cacheInfo);

		[DllImport(DllName, EntryPoint = "QueryCacheGenerateTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryCacheGenerateTable_(IntPtr session);

		[DllImport(DllName, EntryPoint = "HasDataMethod", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool HasDataMethod_(IntPtr session, string methodName, CxxDataType resultType);

		[DllImport(DllName, EntryPoint = "IsExternalMethod", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IsExternalMethod_(IntPtr session, string queryOperatorName, CxxDataType resultType);

		[DllImport(DllName, EntryPoint = "DataTableWriteBlockInfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void DataTableWriteBlockInfo_(IntPtr session, IntPtr tableHandle, string filePath);

		/// <summary>
		/// The StringBuilder serves as a writable UTF-16 buffer whose capacity sets its size, and
		/// bufferSize goes by reference in both directions.
		/// </summary>
		[DllImport(DllName, EntryPoint = "DataTableGetId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void DataTableGetId_(IntPtr table, StringBuilder sb, ref int bufferSize);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetInfoCodes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxQueryExecutionInfoCodes QueryExecutorGetInfoCodes_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetErrorCodes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxQueryExecutionErrorCodes QueryExecutorGetErrorCodes_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetTotalExecutionTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double QueryExecutorGetTotalExecutionTime_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetOverheadTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern double QueryExecutorGetOverheadTime_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorSetExecutionTimeQuota", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorSetExecutionTimeQuota_(IntPtr handle, double ms);

		[DllImport(DllName, EntryPoint = "QueryExecutorFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorFree_(IntPtr queryExecutor);

		/// <summary>
		/// The fourth, reserved flag is always sent as false by the wrappers above.
		/// </summary>
		[DllImport(DllName, EntryPoint = "QueryExecutorCreateForImport", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreateForImport_(IntPtr session, string expression, [MarshalAs(UnmanagedType.U1)] bool createDot, [MarshalAs(UnmanagedType.U1)] bool reserved, IntPtr metaData, [MarshalAs(UnmanagedType.U1)] bool doConstantPropagation);

		[DllImport(DllName, EntryPoint = "QueryExecutorCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreate_(IntPtr session, string expression, [MarshalAs(UnmanagedType.U1)] bool createDot, [MarshalAs(UnmanagedType.U1)] bool reserved, IntPtr metaData, [MarshalAs(UnmanagedType.U1)] bool doConstantPropagation);

		[DllImport(DllName, EntryPoint = "QueryExecutorCreateForImportNoParse", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreateForImportNoParse_(IntPtr session, IntPtr expression, [MarshalAs(UnmanagedType.U1)] bool createDot, [MarshalAs(UnmanagedType.U1)] bool reserved, IntPtr metaData, [MarshalAs(UnmanagedType.U1)] bool doConstantPropagation);

		[DllImport(DllName, EntryPoint = "QueryExecutorCreateNoParse", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreateNoParse_(IntPtr session, IntPtr expression, [MarshalAs(UnmanagedType.U1)] bool createDot, [MarshalAs(UnmanagedType.U1)] bool reserved, IntPtr metaData, [MarshalAs(UnmanagedType.U1)] bool doConstantPropagation);

		/// <summary>
		/// The column id crosses as a UTF-16 string, and rowIndex as a 32-bit int.
		/// </summary>
		[DllImport(DllName, EntryPoint = "QueryExecutorCreateForRandomAccess", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreateForRandomAccess_(IntPtr session, string columnId, int rowIndex);

		[DllImport(DllName, EntryPoint = "QueryExecutorExecute", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxQueryExecutionStatus QueryExecutorExecute_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorCreateView", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxQueryExecutionStatus QueryExecutorCreateView_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetMaterializedTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorGetMaterializedTable_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorCreateReader", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr QueryExecutorCreateReader_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorCancel", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorCancel_(IntPtr queryExecutor);

		[DllImport(DllName, EntryPoint = "QueryExecutorSetLocale", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorSetLocale_(IntPtr queryExecutor, string localeName);

		[DllImport(DllName, EntryPoint = "QueryExecutorGetPlannerStepsCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong QueryExecutorGetPlannerStepsCount_(IntPtr queryExecutor);

		/// <summary>
		/// The uint[] is pinned rather than copied, so the native side's writes show up directly in
		/// the managed array.
		/// </summary>
		[DllImport(DllName, EntryPoint = "QueryExecutorGetPlannerStringLengths", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorGetPlannerStringLengths_(IntPtr queryExecutor, uint[] stringLengths);

		/// <summary>
		/// [In, Out] makes the marshaller send each string's buffer in and then copy the contents
		/// back into the array elements.
		/// </summary>
		[DllImport(DllName, EntryPoint = "QueryExecutorGetPlannerSteps", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorGetPlannerSteps_(IntPtr queryExecutor, [In, Out] string[] dots);

		/// <summary>
		/// A null sb is allowed on the first call, which only asks for the needed length through
		/// size.
		/// </summary>
		[DllImport(DllName, EntryPoint = "QueryExecutorGetTimingDot", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void QueryExecutorGetTimingDot_(IntPtr handle, StringBuilder sb, ref int size);

		[DllImport(DllName, EntryPoint = "SelectStatementFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SelectStatementFree_(IntPtr select);

		/// <summary>
		/// orderByAscending crosses as 4-byte BOOLs, per the ArraySubType note above. topLimit is
		/// -1 when no limit was given.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateSelectStatement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateSelectStatement_(IntPtr[] selectExpressions, string[] selectAliases, ulong selectExpressionsLength, CxxAggregationMode aggregationMode, [MarshalAs(UnmanagedType.U1)] bool distinct, [MarshalAs(UnmanagedType.U1)] bool cached, int topLimit, IntPtr fromTable, IntPtr whereExpression, IntPtr[] groupByExpressions, ulong groupByExpressionsLength, IntPtr[] orderByExpressions, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] orderByAscending, ulong orderByExpressionsLength, [MarshalAs(UnmanagedType.U1)] bool materialize, [MarshalAs(UnmanagedType.U1)] bool containsOverExpression, string[] uniqueMethodNames, uint uniqueMethodNamesLength);

		[DllImport(DllName, EntryPoint = "CreateColumnReference", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateColumnReference_(string columnId, CxxDataType dataType, string metaDataId);

		[DllImport(DllName, EntryPoint = "CreateTableReference", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateTableReference_(string tableId);

		[DllImport(DllName, EntryPoint = "CreateUnpivotTableDefinition", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateUnpivotTableDefinition_(IntPtr table, IntPtr[] configurations, ulong configurationsLength);

		[DllImport(DllName, EntryPoint = "CreateUnpivotConfiguration", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateUnpivotConfiguration_(IntPtr valueColumn, IntPtr pivotColumn, IntPtr[] columns, string[] aliases, ulong columnsLength);

		[DllImport(DllName, EntryPoint = "CreateInvalidConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateInvalidConstant_(CxxDataType dataType);

		[DllImport(DllName, EntryPoint = "CreateValidIntConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidIntConstant_(int value);

		[DllImport(DllName, EntryPoint = "CreateValidLongConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidLongConstant_(long value);

		[DllImport(DllName, EntryPoint = "CreateValidFloatConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidFloatConstant_(float value);

		[DllImport(DllName, EntryPoint = "CreateValidDoubleConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidDoubleConstant_(double value);

		[DllImport(DllName, EntryPoint = "CreateValidBoolConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidBoolConstant_([MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport(DllName, EntryPoint = "CreateValidDateTimeConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidDateTimeConstant_(long value);

		[DllImport(DllName, EntryPoint = "CreateValidTimeConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidTimeConstant_(long value);

		[DllImport(DllName, EntryPoint = "CreateValidDateConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidDateConstant_(long value);

		[DllImport(DllName, EntryPoint = "CreateValidTimeSpanConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidTimeSpanConstant_(long value);

		/// <summary>
		/// The DecimalStruct is passed by reference, so the native side receives a pointer to it.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateValidDecimalConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidDecimalConstant_(ref DecimalStruct dec);

		[DllImport(DllName, EntryPoint = "CreateValidStringConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidStringConstant_(string value);

		/// <summary>
		/// A byte[] is blittable and is pinned for the call, with its length passed separately.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateValidBinaryConstant", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateValidBinaryConstant_(byte[] data, uint dataLength);

		[DllImport(DllName, EntryPoint = "CreateHierarchyReference", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateHierarchyReference_(IntPtr[] columns, ulong columnsLength);

		[DllImport(DllName, EntryPoint = "CreateFunctionCall", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateFunctionCall_(string name, IntPtr[] args, ulong argsLength, CxxDataType resultType, string metaDataId, IntPtr[] overExpressions, ulong overExpressionsLength, [MarshalAs(UnmanagedType.U1)] bool cache, [MarshalAs(UnmanagedType.U1)] bool distinct, [MarshalAs(UnmanagedType.U1)] bool disableOverOptimizations);

		[DllImport(DllName, EntryPoint = "CreateScalarSubQuery", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateScalarSubQuery_(IntPtr select);

		[DllImport(DllName, EntryPoint = "CreateSubQuery", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateSubQuery_(IntPtr select);

		[DllImport(DllName, EntryPoint = "CreateTupleInExpressionWithSubQuery", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateTupleInExpressionWithSubQuery_([MarshalAs(UnmanagedType.U1)] bool isIn, IntPtr[] lhs, ulong lhsLength, IntPtr rhs, string metaDataId);

		[DllImport(DllName, EntryPoint = "CreateColumnExpressionFromString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateColumnExpressionFromString_(string lowLevelExpression);

		[DllImport(DllName, EntryPoint = "CreateJoin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateJoin_(IntPtr left, IntPtr right, CxxJoinType type, IntPtr condition);

		[DllImport(DllName, EntryPoint = "CreateUnion", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateUnion_(IntPtr left, IntPtr right, [MarshalAs(UnmanagedType.U1)] bool isUnionAll, IntPtr[] leftConditions, IntPtr[] rightConditions, string[] aliases, ulong leftConditionsLength);

		/// <summary>
		/// A rectangular IntPtr[,] is stored contiguously in row-major order, so it crosses as one
		/// flat block of rowCount × columnCount pointers.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateInlineTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateInlineTable_(IntPtr[,] values, string[] columnAliases, ulong columnCount, ulong rowCount);

		[DllImport(DllName, EntryPoint = "MetaDataCallbacksBuilderCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr MetaDataCallbacksBuilderCreate_();

		[DllImport(DllName, EntryPoint = "MetaDataCallbacksBuilderFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void MetaDataCallbacksBuilderFree_(IntPtr builder);

		[DllImport(DllName, EntryPoint = "MetaDataCallbacksBuilderBuild", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr MetaDataCallbacksBuilderBuild_(IntPtr builder, IntPtr session);

		[DllImport(DllName, EntryPoint = "MetaDataCallbacksBuilderCreateCursorBuilder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr MetaDataCallbacksBuilderCreateCursorBuilder_(IntPtr builder, string id);

		[DllImport(DllName, EntryPoint = "MetaDataCallbacksFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void MetaDataCallbacksFree_(IntPtr callbacks);

		[DllImport(DllName, EntryPoint = "ArrayWriterWriteString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayWriterWriteString_(IntPtr handle, string[] data, uint[] lengths, ulong count);

		/// <summary>
		/// Takes the two function pointers made from the ANSI-value and wide-value delegates, and
		/// returns a one-byte bool.
		/// </summary>
		[DllImport(DllName, EntryPoint = "LogManagerSetLogger", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool LogManagerSetLogger_(IntPtr implPtr, IntPtr implWidePtr);

		/// <summary>
		/// The size comes back as a signed 64-bit long.
		/// </summary>
		[DllImport(DllName, EntryPoint = "GetMaxProcessMemorySize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern long GetMaxProcessMemorySize_(IntPtr session);

		/// <summary>
		/// The size crosses as a signed 64-bit long, with no check made on the managed side.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SetMaxProcessMemorySize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SetMaxProcessMemorySize_(IntPtr session, long size);

		#endregion Native declarations.
	}
}
