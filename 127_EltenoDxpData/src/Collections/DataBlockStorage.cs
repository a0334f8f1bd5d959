using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Environment = System.Environment;

namespace Elteno.Dxp.Data.Collections
{
    internal sealed class DataBlockStorage : IDisposable
    {
        #region Fields
        /// <summary>
        /// A worker thread that fails is allowed to swallow its exception this many times when each
        /// failure comes within threadRestartMeasurementInterval of that thread's start; with 2,
        /// the third such quick failure is rethrown instead of being logged and dropped.
        /// </summary>
        private const int MaxNoOfThreadRestarts = 2;
        /// <summary>
        /// Bytes in front of every serialized block: one DataTypeIdentifier byte plus a four-byte
        /// item count. ConvertFromByteArray jumps to this offset before reading items, and
        /// DeterminePageFileId subtracts it from each slot size when checking whether a block fits.
        /// </summary>
        private const int OverheadSizeOnDisk = 5;
        /// <summary>
        /// Largest fixed slot, 512 * 120 = 61440 bytes; both slot tables end with this value, and
        /// blocks that do not fit below it minus the header go to the large-block file instead.
        /// </summary>
        private const int DefaultBlockSizeInPageFile = 512 * 120;
        /// <summary>
        /// Added to the FileOptions flags by CreatePageFile when buffered file IO is turned off in
        /// settings; the FileOptions enum has no named member for this bit, hence the cast.
        /// </summary>
        private const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;
        /// <summary>
        /// Slot sizes for volumes with 512-byte sectors, one page file per entry: 512, 1024, 2048,
        /// 4096, 8192, 15360, 30720, 48128 and 61440. Each is a multiple of 512, and the list must
        /// stay ascending because GetByteArrayLength and DeterminePageFileId take the first entry
        /// that fits.
        /// </summary>
        private static readonly int[] blockSizes512 = new int[] { 512, 
                                                        512 * 1 * 2, 512 * 1 * 4, 512 * 1 * 8, 512 * 1 * 16,
                                                        512 * 30, 512 * 60,                                     // 512 * 30 =  15360, 512 *  60 =  30720
                                                        512 * 94,                                               // 512 * 94 =  48128, 512 * 120 =  61440
                                                        512 * 120};
        /// <summary>
        /// Slot sizes for volumes whose sector size is not 512: 4096, 8192, 12288, 16384, 28672,
        /// 32768, 45056, 53248 and 61440, all multiples of 4096. Same nine-file layout and the same
        /// ascending-order rule as the 512 table.
        /// </summary>
        private static readonly int[] blockSizes4096 = new int[] { 4096, 
                                                        4096 * 2, 4096 * 3, 4096 * 4, 4096 * 7,                 // 4096 * 15 =  61440
                                                        4096 * 8, 4096 * 11, 4096 * 13, 4096 * 15};
        /// <summary>
        /// Cluster size of the paging volume, set in Init; DataStorageStream rounds every file
        /// extension up to a whole number of clusters using it.
        /// </summary>
        private static int bytesPerCluster;
        /// <summary>
        /// Sector size of the paging volume, set in Init; it selects the slot table and rounds up
        /// serialized blocks larger than the biggest slot in GetByteArrayLength.
        /// </summary>
        private static int volumeSectorSize;
        /// <summary>
        /// Bytes added to a page file each time a write passes its current physical length,
        /// converted from the MB setting; a larger value means fewer SetLength calls on the file.
        /// </summary>
        private static long pageFileSizeIncrement;
        /// <summary>
        /// When false, page files are opened with inputOutputSize as buffer size and the
        /// FileFlagNoBuffering bit instead of a plain 4096-byte buffer.
        /// </summary>
        private static bool useBufferedFileIO;
        /// <summary>
        /// Buffer size in bytes for unbuffered page files, never below 4096 as enforced by
        /// ReadConfigurationSettings.
        /// </summary>
        private static int inputOutputSize;
        /// <summary>
        /// Active slot table, either blockSizes512 or blockSizes4096. An index into it is the
        /// PageFileId of a fixed-size slot and also indexes the page file, lock and free-list
        /// arrays, so all of them have its length.
        /// </summary>
        private static int[] blockSizes;
        // List data page files
        private string[] fixedBlocksPageFileName;
        /// <summary>
        /// One open stream per entry of blockSizes. The matching entry in
        /// fixedBlocksPageFileLockObjects is held by PageOutObject and PageInObject around each
        /// seek plus read or write, so two threads never interleave on one file position.
        /// </summary>
        private Stream[] fixedBlocksPageFile;
        private object[] fixedBlocksPageFileLockObjects;

        private string largeBlocksPageFileName;
        /// <summary>
        /// Page file for blocks whose PageFileId is -1; slots in it are written without padding and
        /// are never put on a free list for reuse.
        /// </summary>
        private Stream largeBlocksPageFile;
        private object largeBlocksPageFileLockObject;
        /// <summary>
        /// Every file in this directory is deleted at startup by Init, so it must hold nothing but
        /// page files of this class.
        /// </summary>
        private static readonly string baseDirectory = Path.Combine(PathUtilities.GetTempPath(), "DataStorage");
        private static readonly ILog log = LogManager.GetLogger(typeof(DataBlockStorage));
        /// <summary>
        /// The single instance, built while the class's static fields are initialized. C# runs
        /// static initializers in declaration order, so while this constructor runs, static fields
        /// declared further down still hold their default values; moving declarations changes what
        /// Init and ReadEnvironmentVariablesAndGetMaxProcessMemorySize see at that moment.
        /// </summary>
        private static readonly DataBlockStorage privateInstance = new DataBlockStorage();
        /// <summary>
        /// The budget recorded by the first DoUpdateMaxStorageSize call, -1 until then;
        /// DoTrimStorage compares bytes paged out since the last GC with a share of it to decide
        /// when a forced GC is due.
        /// </summary>
        private long initialMaxStorageSize;
        /// <summary>
        /// Estimated bytes paged out by DoTrimStorage since the last GC; PerformGc sets it back to
        /// zero whenever a GC actually runs.
        /// </summary>
        private long bytesPagedOutSinceLastGC;
        /// <summary>
        /// Serializes DoUpdateMaxStorageSize. The background thread and UpdateMaxStorageSize only
        /// try to enter it and skip the refresh when it is busy, while IsMemoryExhaustedInstance
        /// and the thread's first refresh wait for it.
        /// </summary>
        private readonly object memoryStatusUpdaterObject = new object();
        /// <summary>
        /// Held while blocks are paged out in bulk. TrimStorage and DoTrimStorage only try to enter
        /// it, so a thread that finds a trim running returns at once; PageOutAllBlocks and the
        /// predefined-list TrimStorage wait for it instead.
        /// </summary>
        private readonly object trimStorageLock = new object();
        private readonly TimeSpan threadRestartMeasurementInterval = new TimeSpan(0, 1, 0);
        /// <summary>
        /// MonitorStorageSize considers trimming only after this many net block additions to memory
        /// since the last trim.
        /// </summary>
        private int deltaBlocksLimitForStorageTrimming;
        /// <summary>
        /// Fraction, between 0 and 1, of current storage that DoTrimStorage aims to keep in memory;
        /// it also scales the data cache limit in ReduceDataCacheStorageSize.
        /// </summary>
        private double percentageOfCurrentStorageToKeepDuringTrimming;
        /// <summary>
        /// Net count of blocks moved into memory (adds and page-ins minus removals and page-outs)
        /// since DoUpdateMaxStorageSize last ran. It can go negative, which is why
        /// MonitorStorageSize compares its absolute value.
        /// </summary>
        private int deltaBlocksAddedSinceLastUpdateOfMaxStorageSize;
        /// <summary>
        /// Same net count measured since the last DoTrimStorage, which sets it back to zero.
        /// </summary>
        private int deltaBlocksAddedSinceLastStorageTrimming;
        private int deltaBlocksLimitForUpdateOfMaxStorage;
        /// <summary>
        /// Sum of column counts of open column-building contexts; UpdateBuildBlockSize divides
        /// memory among them.
        /// </summary>
        private int noOfColumnsToProcess;
        private int minSecondsBetweenGC;
        /// <summary>
        /// Upper bound on the bytes one DoTrimStorage pass aims to page out, whatever the keep
        /// percentage would allow.
        /// </summary>
        private long maxMemoryToPageOut;
        private double maxShareOfMaxStorageForWideDataSets;
        private double percentageOfInitialMaxStorageSizePagedOutBeforeForcedGC;
        /// <summary>
        /// Bytes held back from the free budget when deciding how much to page in, both in
        /// PageInMaxBlocks and the background pass.
        /// </summary>
        private long pageInBlockMargin;
        /// <summary>
        /// Blocks whose in-memory size is below this are never chosen by DoTrimStorage, as paging
        /// them out would free little.
        /// </summary>
        private int minBlockSizeToPageOut;

        private double minPercentageOfStorageDedicatedToDataCacheStorage;
        /// <summary>
        /// Block size for new buffer blocks while columns are being built; it shrinks below 61440
        /// when many columns are open, as computed in UpdateBuildBlockSize.
        /// </summary>
        private int blockSizeDuringBufferBuild = DefaultBlockSizeInPageFile;
        /// <summary>
        /// Maps a block's hash code to a weak reference to the one instance that blocks with equal
        /// content are redirected to by ShareDataBlock; guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<int, DisposableWeakReference> sharedDataBlockList;
        /// <summary>
        /// Each list contains all blocks of a certain size which has had some, but is now not in use anymore => free to use
        /// </summary>
        private LinkedList<PagingInfo>[] freeFixedSizeBlockList;

        /// <summary>
        /// Time of the last GC run by PerformGc; non-forced runs wait at least minSecondsBetweenGC
        /// after it.
        /// </summary>
        private DateTime latestGcTime = DateTime.UtcNow;
        /// <summary>
        /// Time of the last completed DoTrimStorage; the updater thread trims at most once per
        /// minSecondsBetweenThreadInitializedTrimStorage after it.
        /// </summary>
        private DateTime latestTrimStorageTime = DateTime.UtcNow;

        /// <summary>
        /// Total physical memory in bytes from the last CxxMemoryStatus read; basis for
        /// minFreePhysicalMemory, maxProcessSize and the upper clamp of maxStorageSize.
        /// </summary>
        private static ulong physicalMemorySize;
        private long maxProcessSize = 0;
        /// <summary>
        /// Physical memory that should stay free: (100 - memoryLoadPageOutLimit) percent of
        /// physicalMemorySize, computed in SetPhysicalMemoryValues.
        /// </summary>
        private long minFreePhysicalMemory;

        /// <summary>
        /// Memory load percentage up to which physical memory counts as usable: 100 minus the
        /// MinFreeMemoryPercent setting.
        /// </summary>
        private uint memoryLoadPageOutLimit;
        private uint criticalMemoryLoadLimit;

        private HealthStatus.Status memoryHealthStatus;
        /// <summary>
        /// When true, maxStorageSize follows process and system memory; when false,
        /// UpdateMaxStorageSize and the updater thread skip that recomputation.
        /// </summary>
        private bool dynamicStorageSize = true;
        private bool useInstalledRamForMaxProcessSize;
        /// <summary>
        /// Memory budget in bytes for blocks held in memory; CurrentStorageSize above it triggers
        /// trimming. DoUpdateMaxStorageSize raises it to 10,000,000 whenever it computes less.
        /// </summary>
        private long maxStorageSize = 10000000;
        private DateTime latestMemoryLoadUpdateTime = DateTime.UtcNow;
        /// <summary>
        /// Minimum gap in milliseconds between budget refreshes requested through
        /// IsMemoryExhausted.
        /// </summary>
        private int minMilliSecondsBetweenMemoryLoadUpdate;
        /// <summary>
        /// Setting that turns ShareDataBlock into a pass-through returning the block it was given.
        /// </summary>
        private bool dataBlockSharingEnabled;
        /// <summary>
        /// Sentinel-headed lists of links for pageable blocks in memory: walks start at the list's
        /// NextItem or PreviousItem and stop when they reach the list object again. Trimming walks
        /// from the back, so links moved to the front by page-in requests are taken last.
        /// </summary>
        private DataStorageList inMemoryNormalPriorityBlocks;
        private DataStorageList inMemoryLowPriorityBlocks;
        /// <summary>
        /// Links of pageable blocks whose data lives only on disk; IsPagedOut and the counters
        /// decide by comparing a link's List with this object.
        /// </summary>
        private DataStorageList pagedOutBlocks;
        /// <summary>
        /// Non-pageable blocks get no link and are tracked only by this count and
        /// nonPageableBlocksSize, which CurrentStorageSize includes.
        /// </summary>
        private int nonPageableBlocksCount;
        private long nonPageableBlocksSize;
        /// <summary>
        /// True only after NewPagingFiles opened every page file; both TrimStorage overloads return
        /// without paging while it is false.
        /// </summary>
        private bool canPage;
        private Thread memoryStatusUpdaterThread;
        /// <summary>
        /// Token passed to the updater thread; Dispose cancels it and then interrupts the thread.
        /// </summary>
        private CancellationTokenSource memoryStatusUpdaterCancellationSource;
        /// <summary>
        /// Start time of the current updater run, used with memoryStatusThreadRestartCount to count
        /// failures that come soon after a start.
        /// </summary>
        private DateTime lastMemoryStatusThreadStart;
        private int memoryStatusThreadRestartCount;

        private Thread pageInThread;
        private CancellationTokenSource pageInCancellationSource;
        /// <summary>
        /// Makes the alive check and the replacement of each worker thread one step, so two callers
        /// never start two copies of the same thread.
        /// </summary>
        private readonly object threadStartLock = new object();
        private DateTime lastPageInThreadStart;
        private int pageInThreadRestartCount;
        /// <summary>
        /// Whether the pager disk was last seen as full; the warning notification is raised only on
        /// the change from not full to full.
        /// </summary>
        private bool lowDiskSpace;
        private NotificationService notificationService;
        /// <summary>
        /// Pending page-in requests keyed by caller object, so several requests from one caller
        /// merge into one list that the background pass serves in round-robin with other callers.
        /// The dictionary itself is the lock, and it also guards blocksInPageInQueue.
        /// </summary>
        private Dictionary<object, List<DataBlock>> blocksToPageIn;
        /// <summary>
        /// Blocks some thread is blocked on in AddBlockToPageInListAndWait; the background pass
        /// takes them before any other request and without a budget check.
        /// </summary>
        private List<DataBlock> blocksToPageInAndWait;
        private int blocksInPageInQueue;
        /// <summary>
        /// Guards the three lists, the free slot lists, the block counters and every move of a
        /// block's DataStorageLinkItem between lists.
        /// </summary>
        private readonly object dataBlockStorageLock = new object();
        /// <summary>
        /// Auto-reset event that wakes the page-in thread; each Set lets exactly one WaitOne
        /// through.
        /// </summary>
        private EventWaitHandle pageInEventHandler;
        /// <summary>
        /// When true, page-in runs synchronously on the calling thread instead of being queued for
        /// the background thread.
        /// </summary>
        private bool pageInThreadDisabled;
        private int memoryStatusUpdaterTimeout;
        /// <summary>
        /// memoryStatusUpdaterTimeout converted to whole seconds; the updater thread waits at least
        /// this long between its own trims.
        /// </summary>
        private int minSecondsBetweenThreadInitializedTrimStorage;
        /// <summary>
        /// Set once Init has called NewPagingFiles and cleared by Dispose; the updater thread trims
        /// only while it is true.
        /// </summary>
        private bool pagingFilesExists;
        private int minBlockCountForBackgroundPageIn;
        /// <summary>
        /// Data cache storages whose byte limits are recomputed by every budget refresh and trim.
        /// </summary>
        private List<DataCacheStorage> dataCacheStorages;

        private const string MaxAllowedMemoryUsageVariable = "MAX_ALLOWED_MEMORY_USAGE";
        private const string MallocArenaMaxVariable = "MALLOC_ARENA_MAX";
        private const string PodResourceLimitsVariable = "POD_RESOURCE_LIMITS_MEMORY";
        private const string PodResourceRequestsVariable = "POD_RESOURCE_REQUESTS_MEMORY";

        /// <summary>
        /// Time the updater loop last began an iteration, read through
        /// SecondsSinceLastMemoryStatusUpdate; it stops advancing if the loop stops running.
        /// </summary>
        private static DateTime lastMemoryStatusUpdate = DateTime.MinValue;
        /// <summary>
        /// Consecutive times the updater loop found memoryStatusUpdaterObject busy; reset to zero
        /// whenever it gets in.
        /// </summary>
        private static int failedAttemptsToEnterMemoryStatusUpdater = 0;
        /// <summary>
        /// Process private bytes cached for one DoUpdateMaxStorageSize call and zeroed at its end,
        /// so each call reads a fresh value once.
        /// </summary>
        private static long privateMemorySize64;
        private static double maxProcessMemorySize = -1.0; // <0 not yet initialized, 0 means use default maxProcessMemorySize from settings
        /// <summary>
        /// Pod memory request and limit in bytes, parsed only when both environment variables are
        /// set; -1 means not read.
        /// </summary>
        private static double podResourceRequestMemory = -1.0;
        private static double podResourceLimitMemory = -1.0;
        /// <summary>
        /// Makes the one-time read of memory limits from environment and settings run on a single
        /// thread.
        /// </summary>
        private static readonly object maxProcessMemorySizeLock = new object();
        /// <summary>
        /// Memory snapshot shared within one DoUpdateMaxStorageSize call and cleared at its end so
        /// the next call reads a fresh one.
        /// </summary>
        private static CxxMemoryStatus memoryStatus;
        /// <summary>
        /// Additional environment variables to report to the logs.
        /// </summary>
        private static readonly string[] UsedVariablesToLog = { MallocArenaMaxVariable, "LD_PRELOAD" };
        #endregion

        #region Construction and finalization
        private DataBlockStorage()
        {
            // With tracing enabled, the logged stack shows which first use of the class caused the
            // singleton to be created.
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, "DataBlockStorage.Create: " + Environment.StackTrace);
            }
            // Init reads settings, builds the lists, detects the volume geometry, sets memory
            // limits and opens the page files; everything below depends on it having run.
            Init();
            DynamicStorageSize = true;
            // -1 tells DoUpdateMaxStorageSize that no initial budget has been recorded yet, so its
            // first result is stored as the reference value.
            initialMaxStorageSize = -1;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips stopping threads and closing the event, and only
        /// closes the page files.
        /// </summary>
        ~DataBlockStorage()
        {
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
            Dispose(false);
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised on every assignment of MemoryHealthStatus, including ones that leave the status
        /// unchanged.
        /// </summary>
        internal event EventHandler<EventArgs<HealthStatus.Status>> EvaluateMemoryHealthStatus;
        #endregion

        #region Properties
        internal static DataBlockStorage Instance
        {
            get { return privateInstance; }
        }

        internal long MaxStorageSize
        {
            get { return maxStorageSize; }
            set { maxStorageSize = value; }
        }

        internal bool DynamicStorageSize
        {
            get { return dynamicStorageSize; }
            set { dynamicStorageSize = value; }
        }

        /// <summary>
        /// Usable bytes in the largest fixed slot: 61440 - 16 = 61424.
        /// </summary>
        internal static int BlockSizeInPageFile => DefaultBlockSizeInPageFile - 2 * 8;

        /// <summary>
        /// The same 16-byte deduction applied to the current build block size; with the default
        /// 61440 it gives 61424, and with a shrunk 40,000 it gives 39,984.
        /// </summary>
        internal int BlockSizeDuringBufferBuild => (blockSizeDuringBufferBuild - (16));

        internal static int[] BlockSizes => blockSizes;

        internal double MinPercentageOfStorageDedicatedToDataCacheStorage
        {
            get { return minPercentageOfStorageDedicatedToDataCacheStorage; }
            set { minPercentageOfStorageDedicatedToDataCacheStorage = value; }
        }

        internal int MemoryStatusUpdaterTimeout
        {
            get { return memoryStatusUpdaterTimeout; }
            set
            {
                memoryStatusUpdaterTimeout = value;
                // Also derives the updater thread's trim spacing in seconds: 5000 ms gives 5
                // seconds, and integer division turns anything below 1000 ms into 0.
                minSecondsBetweenThreadInitializedTrimStorage = memoryStatusUpdaterTimeout / 1000;
            }
        }

        internal int MinBlockCountForBackgroundPageIn => minBlockCountForBackgroundPageIn;

        internal double PercentageOfCurrentStorageToKeepDuringTrimming
        {
            get { return percentageOfCurrentStorageToKeepDuringTrimming; }
            set { percentageOfCurrentStorageToKeepDuringTrimming = value; }
        }

        internal long MaxProcessSize
        {
            get { return maxProcessSize; }
            set { maxProcessSize = value; }
        }

        internal long MinFreePhysicalMemory
        {
            get { return minFreePhysicalMemory; }
            set { minFreePhysicalMemory = value; }
        }

        /// <summary>
        /// Total physical memory, read in Init and refreshed by each DoUpdateMaxStorageSize through
        /// SetPhysicalMemoryValues.
        /// </summary>
        internal static long PhysicalMemorySize => (long)physicalMemorySize;

        internal static long AvailablePhysicalMemory
        {
            get
            {
                var memoryStatus = CxxMemoryStatus.Current;
                if (memoryStatus == null)
                {
                    // Without a memory snapshot the available memory is reported as 0.
                    return 0L;
                }
                return (long)memoryStatus.AvailPhys;
            }
        }

        /// <summary>
        /// Reset max memory, and re-read max memory on next call.
        /// </summary>
        internal static void Test_ResetMaxProcessMemorySize()
        {
            // A negative value makes the next ReadEnvironmentVariablesAndGetMaxProcessMemorySize
            // call read environment and settings again.
            maxProcessMemorySize = -1;
            podResourceLimitMemory = -1;
            podResourceRequestMemory = -1;
        }

        /// <summary>
        /// Determines the process memory cap in bytes, 0 meaning none configured so callers use
        /// system values, and publishes it to HealthStatus.MaxProcessMemoryBytes. Once set, later
        /// calls return the cached value without taking the lock.
        /// </summary>
        internal static double ReadEnvironmentVariablesAndGetMaxProcessMemorySize()
        {
            // Double-checked: the outer test skips the lock once a value exists, and the inner
            // test stops a thread that waited on the lock from reading everything a second time.
            if (maxProcessMemorySize < 0)
            {
                lock (maxProcessMemorySizeLock)
                {
                    if (maxProcessMemorySize < 0)
                    {
                        // Marks the read as started; the values found below overwrite this 0.
                        maxProcessMemorySize = 0;
                        // First try to read from environment variables (on multiple levels).
                        string text = string.Empty;
                        // Targets are tried in enum value order (process, user, machine) and the
                        // loop stops at the first one holding the variable; for each target tried
                        // before that, the extra variables are logged and MALLOC_ARENA_MAX is
                        // applied when it parses as an integer.
                        foreach (EnvironmentVariableTarget environmentVariableTarget in Enum.GetValues(typeof(EnvironmentVariableTarget)))
                        {
                            text = Environment.GetEnvironmentVariable(MaxAllowedMemoryUsageVariable, environmentVariableTarget);
                            if (!string.IsNullOrEmpty(text))
                            {
                                log.Info($"Found maxProcessMemorySize in environment variable ({environmentVariableTarget}) {MaxAllowedMemoryUsageVariable} ({text}).");
                                break;
                            }
                            foreach (var variable in UsedVariablesToLog)
                            {
                                var variableValue = Environment.GetEnvironmentVariable(variable, environmentVariableTarget);
                                if (!string.IsNullOrEmpty(variableValue))
                                {
                                    log.Info($"Found environment variable {variable} (target {environmentVariableTarget}) with value {variableValue}.");
                                    if (variable == MallocArenaMaxVariable)
                                    {
                                        if (int.TryParse(variableValue, out int arenas))
                                        {
                                            SystemInformation.MallocArenaMax = arenas;
                                        }
                                    }
                                }
                                else
                                {
                                    log.Debug($"Environment variable {variable} (target {environmentVariableTarget}) was not set.");
                                }
                            }
                        }
                        // Falls back to a plain process-level read when no target yielded a value.
                        if (string.IsNullOrEmpty(text))
                        {
                            text = Environment.GetEnvironmentVariable(MaxAllowedMemoryUsageVariable);
                            if (!string.IsNullOrEmpty(text))
                            {
                                log.Info("Found maxProcessMemorySize in environment variable " + MaxAllowedMemoryUsageVariable + " (" + text + ").");
                            }
                        }
                        // A parsed value above 0 becomes the cap; empty or unparsable text gives 0
                        // and falls through to the MB setting. Example: "3Gi" gives 3 * 2^30 =
                        // 3221225472 bytes.
                        double maxAllowedCloudContainerMemory = ParseCloudMemorySizes(text);
                        if (maxAllowedCloudContainerMemory > 0)
                        {
                            maxProcessMemorySize = maxAllowedCloudContainerMemory;
                            log.Info($"Found maxProcessMemorySize in environment variable {MaxAllowedMemoryUsageVariable} = {text} -> {maxProcessMemorySize}.");
                        }
                        else
                        {
                            // Not found environment variable, use configured size
                            long maxProcessMemorySizeMB = Data.Properties.Settings.Default.MaxProcessMemorySizeMB;
                            // Megabytes to bytes: a setting of 4096 gives 4294967296, and 0 stays
                            // 0, meaning system values are used.
                            maxProcessMemorySize = maxProcessMemorySizeMB * 1024L * 1024L;
                            log.Info(Math.Abs(maxProcessMemorySize) < 0.5 ? "maxProcessMemorySize not set in configuration or environment variable MAX_ALLOWED_MEMORY_USAGE, using system value." : $"Found maxProcessMemorySize from setting  MaxProcessMemorySizeMB = {maxProcessMemorySizeMB} -> {maxProcessMemorySize}.");
                        }

                        string podResourceRequest = Environment.GetEnvironmentVariable(PodResourceRequestsVariable);
                        string podResourceLimit = Environment.GetEnvironmentVariable(PodResourceLimitsVariable);
                        // Pod request and limit are read only when both are set; either one alone
                        // is ignored.
                        if (!string.IsNullOrEmpty(podResourceLimit) && !string.IsNullOrEmpty(podResourceRequest))
                        {
                            podResourceLimitMemory = ParseCloudMemorySizes(podResourceLimit);
                            podResourceRequestMemory = ParseCloudMemorySizes(podResourceRequest);
                            log.Info($"Related to maxProcessMemorySize, {PodResourceLimitsVariable}={podResourceLimit} -> {podResourceLimitMemory} and {PodResourceRequestsVariable}={podResourceRequest} -> {podResourceRequestMemory}.");
                        }
                    }

                    // A negative cap or one above installed physical memory falls back to 0, so
                    // system-derived limits apply instead.
                    if (maxProcessMemorySize < 0 || maxProcessMemorySize > PhysicalMemorySize)
                    {
                        log.Info($"maxProcessMemorySize was configured to the illegal value {maxProcessMemorySize}, using system value.");
                        maxProcessMemorySize = 0;
                    }
                }

                // With no cap configured, the pod limit becomes the cap; the two checks before it
                // only log unexpected combinations and change nothing.
                if (maxProcessMemorySize >= 0 && podResourceLimitMemory > 0)
                {
                    if (podResourceLimitMemory < podResourceRequestMemory)
                    {
                        log.Info($"podResourceLimitMemory ({podResourceLimitMemory}) < podResourceRequestMemory ({podResourceRequestMemory}), which is not expected.");
                    }
                    if (maxProcessMemorySize > podResourceLimitMemory)
                    {
                        log.Info($"maxProcessMemorySize ({maxProcessMemorySize}) < podResourceLimitMemory ({podResourceLimitMemory}), which is not expected.");
                    }
                    // The cap is a double holding whole bytes, so anything below 0.5 counts as
                    // unset.
                    if (Math.Abs(maxProcessMemorySize) < 0.5 && podResourceLimitMemory > 0)
                    {
                        // If maxProcessMemorySize is not set, but podResourceLimitMemory is
                        log.Info($"maxProcessMemorySize is not configured but podResourceLimitMemory={podResourceLimitMemory}. Using maxProcessMemorySize={podResourceLimitMemory}.");
                        maxProcessMemorySize = podResourceLimitMemory;
                    }
                }
                // Published so DoUpdateMaxStorageSize can rate private bytes as a percentage of
                // this cap when choosing the health level.
                HealthStatus.MaxProcessMemoryBytes = (long)maxProcessMemorySize;
            }

            return maxProcessMemorySize;
        }

        /// <summary>
        /// Parse a memory string such as "15G" or "1500m" or "3Gi".
        /// </summary>
        /// <param name="size">A string representing memory size.</param>
        /// <returns>The size in bytes. Zero if it could not be parsed</returns>
        internal static double ParseCloudMemorySizes(string size)
        {
            // Blank or null input counts as unknown and gives 0.
            if (string.IsNullOrWhiteSpace(size))
            {
                return 0;
            }

            // Scale stays 1 when no unit is found, so a bare number is taken as bytes.
            double scale = 1.0;
            int unitIndex;
            var originalSize = size;
            size = size.Trim();
            // Suffixes are tested binary first (PiB, Pi, TiB down to Ki), then decimal (PB, P down
            // to K), each B form before its short form, so "Gi" is found before "G"; matching
            // ignores case, uses the first occurrence, and everything from that index on is cut
            // off before parsing.
            if ((unitIndex = size.IndexOf("PiB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 50);
            }
            if ((unitIndex = size.IndexOf("Pi", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 50);
            }
            else if ((unitIndex = size.IndexOf("TiB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 40);
            }
            else if ((unitIndex = size.IndexOf("Ti", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 40);
            }
            else if ((unitIndex = size.IndexOf("GiB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 30);
            }
            else if ((unitIndex = size.IndexOf("Gi", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 30);
            }
            else if ((unitIndex = size.IndexOf("MiB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 20);
            }
            else if ((unitIndex = size.IndexOf("Mi", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 20);
            }
            else if ((unitIndex = size.IndexOf("KiB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 10);
            }
            else if ((unitIndex = size.IndexOf("Ki", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = Math.Pow(2, 10);
            }
            else if ((unitIndex = size.IndexOf("PB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e15;
            }
            else if ((unitIndex = size.IndexOf("P", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e15;
            }
            else if ((unitIndex = size.IndexOf("TB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e12;
            }
            else if ((unitIndex = size.IndexOf("T", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e12;
            }
            else if ((unitIndex = size.IndexOf("GB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e9;
            }
            else if ((unitIndex = size.IndexOf("G", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                // Example "15G": no binary suffix or longer decimal suffix matches, "G" is found
                // at index 2, "15" is parsed, and the result is 15e9 bytes.
                scale = 1e9;
            }
            else if ((unitIndex = size.IndexOf("MB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e6;
            }
            else if ((unitIndex = size.IndexOf("M", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                // A lowercase m also lands here because matching ignores case, so "1500m" gives
                // 1500 * 1e6 = 1.5e9 bytes.
                scale = 1e6;
            }
            else if ((unitIndex = size.IndexOf("KB", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e3;
            }
            else if ((unitIndex = size.IndexOf("K", StringComparison.InvariantCultureIgnoreCase)) >= 0)
            {
                scale = 1e3;
            }

            // Parsing uses the invariant culture, so only '.' works as decimal separator; a
            // FormatException is logged and leaves the result at 0.
            double sizeInUnits = 0.0;
            try
            {
                sizeInUnits = double.Parse(unitIndex >= 0 ? size.Remove(unitIndex) : size, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                log.Info($"Failed to parse '{originalSize}'", e);
            }
            return sizeInUnits * scale;
        }

        /// <summary>
        /// Whole seconds since the updater loop last started an iteration; it keeps growing if that
        /// loop stops running.
        /// </summary>
        internal static int SecondsSinceLastMemoryStatusUpdate => (int)DateTime.UtcNow.Subtract(lastMemoryStatusUpdate).TotalSeconds;

        internal static int FailedAttemptsToEnterMemoryStatusUpdater => failedAttemptsToEnterMemoryStatusUpdater;

        internal int DeltaBlocksLimitForStorageTrimming
        {
            get { return deltaBlocksLimitForStorageTrimming; }
            set { deltaBlocksLimitForStorageTrimming = value; }
        }
        internal int BlocksInPageInQueue
        {
            get
            {
                // Read under the dictionary lock that guards every update of the counter.
                lock (blocksToPageIn)
                {
                    return blocksInPageInQueue;
                }
            }
        }
        internal bool PageInThreadDisabled
        {
            get { return pageInThreadDisabled; }
            set { pageInThreadDisabled = value; }
        }
        internal long CurrentStorageSize
        {
            // Bytes held in memory: both pageable lists plus non-pageable blocks; paged-out blocks
            // do not count toward the budget.
            get { return inMemoryNormalPriorityBlocks.TotalByteSize + inMemoryLowPriorityBlocks.TotalByteSize + nonPageableBlocksSize; }
        }
        internal long InMemoryNormalPrioritySize
        {
            get { return inMemoryNormalPriorityBlocks.TotalByteSize; }
        }
        internal long InMemoryLowPrioritySize
        {
            get { return inMemoryLowPriorityBlocks.TotalByteSize; }
        }
        internal long NonPageableSize
        {
            get { return nonPageableBlocksSize; }
        }
        internal long CurrentPageOutSize
        {
            get { return pagedOutBlocks.TotalByteSize; }
        }
        internal long TotalStorageSize
        {
            get { return CurrentStorageSize + CurrentPageOutSize; }
        }
        internal int InMemoryItemCount
        {
            get { return inMemoryNormalPriorityBlocks.Count + inMemoryLowPriorityBlocks.Count + nonPageableBlocksCount; }
        }
        internal int InMemoryNormalPriorityCount
        {
            get { return inMemoryNormalPriorityBlocks.Count; }
        }
        internal int InMemoryLowPriorityCount
        {
            get { return inMemoryLowPriorityBlocks.Count; }
        }
        internal int NonPageableCount
        {
            get { return nonPageableBlocksCount; }
        }
        internal int PagedOutItemCount
        {
            get { return pagedOutBlocks.Count; }
        }
        internal int TotalItemCount
        {
            get { return InMemoryItemCount + PagedOutItemCount; }
        }
        internal int LockedBlocksCount
        {
            get
            {
                int lockedBlocksCount = 0;
                lock (dataBlockStorageLock)
                {
                    // Walks each list from the sentinel's NextItem until it comes back to the
                    // sentinel, skipping links that have no owning block.
                    DataStorageLink dataStorageLink = inMemoryNormalPriorityBlocks.NextItem;
                    while (dataStorageLink != inMemoryNormalPriorityBlocks)
                    {
                        DataBlock block = (DataBlock)dataStorageLink.OwningObject;
                        if (block != null)
                        {
                            if (block.Locked)
                            {
                                lockedBlocksCount++;
                            }
                        }
                        dataStorageLink = dataStorageLink.NextItem;
                    }
                    dataStorageLink = inMemoryLowPriorityBlocks.NextItem;
                    while (dataStorageLink != inMemoryLowPriorityBlocks)
                    {
                        DataBlock block = (DataBlock)dataStorageLink.OwningObject;
                        if (block != null)
                        {
                            if (block.Locked)
                            {
                                lockedBlocksCount++;
                            }
                        }
                        dataStorageLink = dataStorageLink.NextItem;
                    }
                }
                return lockedBlocksCount;
            }
        }
        internal HealthStatus.Status MemoryHealthStatus
        {
            get
            {
                return memoryHealthStatus;
            }
            private set
            {
                // The performance counter is touched only on a real change, while the event fires
                // on every assignment so subscribers re-evaluate after each update.
                if (memoryHealthStatus != value)
                {
                    DataBlockStoragePerformanceCounters.DataBlockStorage.SetMemoryHealthStatus(value);
                    memoryHealthStatus = value;
                }
                var evaluateMemoryHealthStatusHandler = EvaluateMemoryHealthStatus;
                evaluateMemoryHealthStatusHandler?.Invoke(this, new EventArgs<HealthStatus.Status>(value));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Both threads also start on demand, the page-in thread from AddBlocksToPageInList and the
        /// updater from UpdateMaxStorageSize; this starts them up front.
        /// </summary>
        public void InitializeBackgroundThreads()
        {
            StartMemoryStatusUpdaterThread();
            StartPageInThread();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Refreshes memory figures if they are stale, may trim, and reports whether the health
        /// level is Exhausted or worse.
        /// </summary>
        internal static bool IsMemoryExhausted()
        {
            return Instance.IsMemoryExhaustedInstance();
        }

        internal static uint GetMemoryLoad()
        {
            return CxxMemoryStatus.Current.MemoryLoad;
        }

        internal void Add(DataBlock dataBlock, bool lowPriorityBlock, bool nonPageableBlock)
        {
            // Assign the block to a new location
            if (nonPageableBlock)
            {
                // Non-pageable blocks get neither link nor slot; only their count and size are
                // kept, so they can never be moved to disk and no trim check follows.
                lock (dataBlockStorageLock)
                {
                    nonPageableBlocksCount += 1;
                    nonPageableBlocksSize += dataBlock.ByteSize;
                }
                DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryAdded(dataBlock.ByteSize);
            }
            else
            {
                // The slot is chosen by size before the lock below; RegisterBlock takes
                // dataBlockStorageLock on its own.
                PagingInfo pagingInfo = RegisterBlock(dataBlock.ByteSize);
                pagingInfo.LowPriorityBlock = lowPriorityBlock;
                pagingInfo.NonPageableBlock = false;

                lock (dataBlockStorageLock)
                {
                    // The link is the block's handle for every later list move;
                    // DataStorageLinkItem is set before the lock is released so other threads
                    // never see a listed link whose block does not point to it.
                    DataStorageLink dataStorageLink = new DataStorageLink(dataBlock, pagingInfo, dataBlock.ByteSizeInMemory);
                    if (lowPriorityBlock)
                    {
                        inMemoryLowPriorityBlocks.AddToList(dataStorageLink);
                    }
                    else
                    {
                        inMemoryNormalPriorityBlocks.AddToList(dataStorageLink);
                    }

                    dataBlock.DataStorageLinkItem = dataStorageLink;
                    deltaBlocksAddedSinceLastUpdateOfMaxStorageSize += 1;
                    deltaBlocksAddedSinceLastStorageTrimming += 1;
                }

                DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryAdded(dataBlock.ByteSize);

                // Runs after every pageable add; once deltaBlocksLimitForStorageTrimming net
                // additions have built up it may trim or refresh the budget on this thread.
                MonitorStorageSize();
            }
        }

        /// <summary>
        /// Applies a size change; if the new size belongs in a different page file, the block is
        /// paged in and given a slot in the matching file.
        /// </summary>
        internal void UpdatePagingInfoForVariableSize(DataBlock dataBlock, int deltaSize)
        {
            // Example with the 512 table: 1000 bytes belongs to file 1 (fits 1024 - 5); adding 100
            // gives 1100, which needs file 2 (2048 - 5), so the slot changes; adding 10 keeps file
            // 1 and returns early.
            int newByteSize = dataBlock.ByteSize + deltaSize;
            lock (dataBlock)
            {
                dataBlock.ByteSize = newByteSize;

                if (DeterminePageFileId(newByteSize) == dataBlock.DataStorageLinkItem.PagingInfo.PageFileId)
                {
                    return;
                }

                // Paged in first so the data is in memory before its old slot is handed back for
                // reuse.
                PageInBlock(dataBlock);

                PagingInfo newPagingInfo = RegisterBlock(newByteSize);
                PagingInfo oldPagingInfo = dataBlock.DataStorageLinkItem.PagingInfo;
                newPagingInfo.LowPriorityBlock = oldPagingInfo.LowPriorityBlock;
                newPagingInfo.NonPageableBlock = oldPagingInfo.NonPageableBlock;
                // A fixed-size old slot goes to its file's free list; a large-file slot (-1) is
                // simply dropped.
                if (oldPagingInfo.PageFileId >= 0)
                {
                    lock (dataBlockStorageLock)
                    {
                        freeFixedSizeBlockList[oldPagingInfo.PageFileId].AddLast(oldPagingInfo);
                    }
                }
                dataBlock.DataStorageLinkItem.PagingInfo = newPagingInfo;
            }
        }

        internal void RemoveBlock(DataBlock dataBlock, int hashCode)
        {
            // Sharing is dropped under its own lock before dataBlockStorageLock is taken, so the
            // two locks are not held together on this path.
            UnshareDataBlock(dataBlock, hashCode);

            lock (dataBlockStorageLock)
            {
                // A null link means the block was already removed, so a second call does nothing.
                if (dataBlock.DataStorageLinkItem == null)
                {
                    return;
                }

                // Which counter is updated depends on the list the link is on: disk for
                // pagedOutBlocks, memory for either in-memory list.
                if (dataBlock.DataStorageLinkItem.List == pagedOutBlocks)
                {
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockOnDiskRemoved(dataBlock.ByteSize);
                }
                else
                {
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryRemoved(dataBlock.ByteSize);
                }
                dataBlock.DataStorageLinkItem.List.Remove(dataBlock.DataStorageLinkItem);
                dataBlock.DataStorageLinkItem.Dispose();
                // These decrements can drive the deltas below zero; they only measure net change
                // since their last reset.
                deltaBlocksAddedSinceLastUpdateOfMaxStorageSize -= 1;
                deltaBlocksAddedSinceLastStorageTrimming -= 1;

                var pagingInfo = dataBlock.DataStorageLinkItem.PagingInfo;
                // Only a slot that was already written has a place reserved in its file, so only
                // such a fixed-size slot is recycled; unwritten and large-file slots are dropped.
                if ((pagingInfo.PageFileId >= 0) && (pagingInfo.HasBeenPaged))
                {
                    freeFixedSizeBlockList[pagingInfo.PageFileId].AddLast(pagingInfo);
                }
                dataBlock.DataStorageLinkItem = null;
            }
        }

        internal void RemoveNonPageableBlock(DataBlock dataBlock, int hashCode)
        {
            UnshareDataBlock(dataBlock, hashCode);

            lock (dataBlockStorageLock)
            {
                DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryRemoved(dataBlock.ByteSize);
                // Undoes the count and size that Add recorded for the non-pageable block.
                nonPageableBlocksCount -= 1;
                nonPageableBlocksSize -= dataBlock.ByteSize;
                dataBlock.DataStorageLinkItem?.List.Remove(dataBlock.DataStorageLinkItem);
                dataBlock.DataStorageLinkItem?.Dispose();
            }
        }

        /// <summary>
        /// Returns the instance callers should keep: an equal, live block already registered under
        /// the same hash code, or dataBlock itself, which becomes the registered instance when no
        /// live one exists.
        /// </summary>
        internal DataBlock ShareDataBlock(DataBlock dataBlock)
        {
            if (!dataBlockSharingEnabled)
            {
                return dataBlock;
            }

            DataBlock mainInstanceDataBlock;

            int hashCode = dataBlock.GetHashCode();
            bool takeMainInstance = false;
            lock (sharedDataBlockList)
            {
                // A missing entry, or one whose target was collected, makes dataBlock the
                // registered instance marked Shared.
                if (!sharedDataBlockList.TryGetValue(hashCode, out DisposableWeakReference wr))
                {
                    sharedDataBlockList.Add(hashCode, new DisposableWeakReference(dataBlock));
                    mainInstanceDataBlock = dataBlock;
                    dataBlock.Shared = true;
                }
                else
                {
                    mainInstanceDataBlock = (DataBlock)wr.Target;
                    if (mainInstanceDataBlock == null)
                    {
                        wr.Dispose();
                        sharedDataBlockList[hashCode] = new DisposableWeakReference(dataBlock);
                        mainInstanceDataBlock = dataBlock;
                        dataBlock.Shared = true;
                    }
                    else
                    {
                        takeMainInstance = true;
                    }
                }
            }

            // Shared flag and content are checked under the main instance's lock, so it cannot be
            // unshared between the check and IncreaseShare.
            lock (mainInstanceDataBlock)
            {
                if (takeMainInstance)
                {
                    if (!mainInstanceDataBlock.Shared)
                    {
                        // This case is very strange, but is possible
                        return dataBlock;
                    }

                    // Different contents can share a hash code, so content is compared before
                    // another instance is handed out.
                    if (!dataBlock.IsEqual(mainInstanceDataBlock))
                    {
                        // Or this might happen if 0=null is sloppily used (or other cases...)
                        return dataBlock;
                    }
                }
                // Also reached for a block that just registered itself, so its own share count
                // goes up as well.
                mainInstanceDataBlock.IncreaseShare();
            }

            return mainInstanceDataBlock;
        }

        /// <summary>
        /// Returns true when the caller holds the only use of the block and, for a shared block,
        /// removes its sharing entry; returns false while SharingCount is above 1. Unshared blocks
        /// give true at once.
        /// </summary>
        internal bool UnshareIfNotShared(DataBlock dataBlock, int hashCode)
        {
            if (dataBlock.Shared)
            {
                lock (sharedDataBlockList)
                {
                    if (dataBlock.SharingCount > 1)
                    {
                        return false;
                    }
                    else
                    {
                        if (sharedDataBlockList.TryGetValue(hashCode, out var wr))
                        {
                            wr.Dispose();
                            sharedDataBlockList.Remove(hashCode);
                        }
                        dataBlock.Shared = false;
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Moves in-memory blocks to the front of their list, marking them recently used, and
        /// queues paged-out ones for background page-in with this instance as caller key; blocks
        /// without a link are skipped.
        /// </summary>
        internal void PageInBlocks(DataBlock[] dataBlocks)
        {
            if (dataBlocks == null)
            {
                return;
            }

            List<DataBlock> pagedOutList = new List<DataBlock>();

            lock (dataBlockStorageLock)
            {
                for (int blockNumber = 0; blockNumber < dataBlocks.Length; blockNumber++)
                {
                    if (dataBlocks[blockNumber].DataStorageLinkItem == null)
                    {
                        continue;
                    }
                    if (dataBlocks[blockNumber].DataStorageLinkItem.List == pagedOutBlocks)
                    {
                        pagedOutList.Add(dataBlocks[blockNumber]);
                    }
                    else
                    {
                        var dataStorageLink = dataBlocks[blockNumber].DataStorageLinkItem;
                        dataStorageLink.List.MoveFirst(dataStorageLink);
                    }
                }
            }

            // Queued after the storage lock is released, since AddBlocksToPageInList may start the
            // thread and takes the queue lock.
            if (pagedOutList.Count > 0)
            {
                AddBlocksToPageInList(this, pagedOutList);
            }
        }

        internal void PageInMaxBlocks()
        {
            // Free room in the budget, e.g. a 2,000 MB budget, 1,800 MB stored and a 100 MB margin
            // leave 100 MB.
            long availableSpaceInMemoryForCache = maxStorageSize - CurrentStorageSize - pageInBlockMargin;
            long memorySizeUsed = 0;

            List<DataBlock> pagedOutList = new List<DataBlock>();

            lock (dataBlockStorageLock)
            {
                DataStorageLink tmp = pagedOutBlocks.NextItem;
                while (tmp != pagedOutBlocks)
                {
                    DataBlock tmpBlock = (DataBlock)tmp.OwningObject;
                    if (tmpBlock != null)
                    {
                        if (!tmpBlock.Locked)
                        {
                            pagedOutList.Add(tmpBlock);
                            memorySizeUsed += tmpBlock.ByteSize;
                        }
                    }
                    // The check follows the add, so the block that crosses the limit is still
                    // included: with 100 MB free and 60 MB blocks, two are taken (120 MB).
                    if (memorySizeUsed > availableSpaceInMemoryForCache)
                    {
                        break;
                    }
                    tmp = tmp.NextItem;
                }
            }

            // The blocks are only queued here and paged in later by the background thread; the
            // budget is then refreshed.
            PageInBlocks(pagedOutList.ToArray());
            UpdateMaxStorageSize();
        }

        internal void PageOutAllBlocks()
        {
            List<DataBlock> blocksList = new List<DataBlock>();

            lock (dataBlockStorageLock)
            {
                // Low-priority blocks are collected first, each list from the back, so the least
                // recently used come first before sorting.
                DataStorageLink tmp = inMemoryLowPriorityBlocks.PreviousItem;
                while (tmp != inMemoryLowPriorityBlocks)
                {
                    DataBlock block = (DataBlock)tmp.OwningObject;
                    if (block != null)
                    {
                        if (!block.Locked)
                        {
                            blocksList.Add(block);
                        }
                    }
                    tmp = tmp.PreviousItem;
                }
                tmp = inMemoryNormalPriorityBlocks.PreviousItem;
                while (tmp != inMemoryNormalPriorityBlocks)
                {
                    DataBlock block = (DataBlock)tmp.OwningObject;
                    if (block != null)
                    {
                        if (!block.Locked)
                        {
                            blocksList.Add(block);
                        }
                    }
                    tmp = tmp.PreviousItem;
                }
            }

            long bytesActuallyPagedOut = 0;
            lock (trimStorageLock)
            {
                DataBlock[] pagingArray = blocksList.ToArray();
                blocksList.Clear();
                // Sorting by file and position makes the writes mostly sequential within each page
                // file.
                Array.Sort(pagingArray, new PagingInfoDiskComparer());
                for (var i = 0; i < pagingArray.Length; i++)
                {
                    if (PageOutBlock(pagingArray[i]))
                    {
                        bytesActuallyPagedOut += pagingArray[i].ByteSizeInMemory;
                    }
                }
                pagingArray = null;
            }
            blocksList = null;

            DataBlockStoragePerformanceCounters.DataBlockStorage.CacheWasTrimmed(bytesActuallyPagedOut);

            // Then a blocking GC runs, the budget is refreshed, and every data cache is limited to
            // 0 before the reduced limit is applied again.
            PerformGc(true);
            UpdateMaxStorageSize();
            ReduceDataCacheStorageSize(true);
        }

        /// <summary>
        /// Add a block to the list of blocks to be page in. Then block until that block is paged in.
        /// </summary>
        /// <param name="block"></param>
        internal void AddBlockToPageInListAndWait(DataBlock block)
        {
            // Without the background thread this thread retries itself, sleeping 1 ms whenever
            // PageInBlock could not lock the block.
            if (pageInThreadDisabled)
            {
                while (!block.BlockIsInMemory)
                {
                    if (!PageInBlock(block))
                    {
                        Thread.Sleep(1);
                    }
                }
                return;
            }

            // Monitor.Wait releases the block's lock, letting the page-in thread lock the block
            // and pulse it; the 1000 ms timeout re-queues the block when no pulse comes, so a
            // missed pulse costs at most a second per round.
            lock (block)
            {
                while (!block.BlockIsInMemory)
                {
                    lock (blocksToPageInAndWait)
                    {
                        blocksToPageInAndWait.Add(block);
                        blocksInPageInQueue++;
                    }
                    pageInEventHandler.Set();
                    block.WaitingForPageIn = true;
                    Monitor.Wait(block, 1000);
                    block.WaitingForPageIn = false;
                }
                // Wakes any other thread waiting on the same block now that it is in memory.
                Monitor.PulseAll(block);
            }
        }

        internal void AddBlocksToPageInList(object caller, List<DataBlock> blocks)
        {
            if (blocks == null || blocks.Count == 0)
            {
                return;
            }

            // Synchronous path: blocks are read in disk order on this thread, and a block whose
            // lock is busy is skipped since PageInBlock's result is not checked.
            if (pageInThreadDisabled)
            {
                var pageInArray = blocks.ToArray();
                Array.Sort(pageInArray, new PagingInfoDiskComparer());
                foreach (DataBlock dataBlock in pageInArray)
                {
                    PageInBlock(dataBlock);
                }
                return;
            }

            // Makes sure the worker is alive before anything is queued for it.
            StartPageInThread();
            lock (blocksToPageIn)
            {
                // Requests from the same caller are merged into one list, which keeps the
                // round-robin in DoPageInBlocksInBackground fair across callers; when the caller
                // has nothing queued, the given list object itself is stored.
                if (blocksToPageIn.TryGetValue(caller, out List<DataBlock> existingDataBlocks))
                {
                    existingDataBlocks.AddRange(blocks);
                }
                else
                {
                    blocksToPageIn.Add(caller, blocks);
                }
                blocksInPageInQueue += blocks.Count;
            }
            pageInEventHandler.Set();
        }

        internal void BlocksCanBePagedOut(DataBlock[] dataBlocks, bool forcePageOut)
        {
            // Above 80 percent of the budget, e.g. 800 MB of 1,000 MB, or when forced, the given
            // blocks are paged out right away.
            if (forcePageOut || CurrentStorageSize > (long)(0.8 * maxStorageSize))
            {
                TrimStorage(dataBlocks);
                return;
            }

            lock (dataBlockStorageLock)
            {
                for (var i = 0; i < dataBlocks.Length; i++)
                {
                    if (dataBlocks[i].DataStorageLinkItem == null)
                    {
                        continue;
                    }
                    // Otherwise they move to the back of their list, where DoTrimStorage starts,
                    // so they are among the first to go in the next trim.
                    if ((dataBlocks[i].DataStorageLinkItem.List == inMemoryNormalPriorityBlocks) || (dataBlocks[i].DataStorageLinkItem.List == inMemoryLowPriorityBlocks))
                    {
                        var dataStorageLink = dataBlocks[i].DataStorageLinkItem;
                        dataStorageLink.List.MoveLast(dataStorageLink);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a collection's in-memory blocks next to each other in LRU order by moving the
        /// block to just after the nearest earlier in-memory block of the same array.
        /// </summary>
        internal void MarkBlockLRULocallyInCollection(DataBlock[] blocks, int blockNumber)
        {
            if (blocks.Length <= 1 || blockNumber >= blocks.Length || !blocks[blockNumber].BlockIsInMemory)
            {
                return;
            }

            // The search goes backwards and wraps: with four blocks and blockNumber 0 it tries
            // index 3, then 2, then 1, and ends at 0 when none is in memory, in which case nothing
            // moves.
            var prevIndex = blockNumber - 1;
            if (prevIndex < 0)
            {
                prevIndex = blocks.Length - 1;
            }
            //Find previous block that is in memory, max goes through all blocks
            while ((blocks[prevIndex].BlockIsInMemory == false) && (prevIndex != blockNumber))
            {
                prevIndex--;
                if (prevIndex < 0)
                {
                    prevIndex = blocks.Length - 1;
                }
            }

            // Links are read before taking the lock; a missing link or finding only the block
            // itself as neighbour leaves the order unchanged.
            if ((blocks[blockNumber].DataStorageLinkItem != null) && (blocks[prevIndex].DataStorageLinkItem != null) && (prevIndex != blockNumber))
            {
                lock (dataBlockStorageLock)
                {
                    // First we need to check one more time if the object is in memory.
                    if (blocks[blockNumber].DataStorageLinkItem != null)
                    {
                        blocks[blockNumber].DataStorageLinkItem.List.MoveAfter(blocks[blockNumber].DataStorageLinkItem, blocks[prevIndex].DataStorageLinkItem);
                    }
                }
            }
        }

        /// <summary>
        /// Registered caches get their byte limits recomputed by every budget refresh and trim.
        /// </summary>
        internal void RegisterDataCacheStorage(DataCacheStorage dataCacheStorage)
        {
            dataCacheStorages.Add(dataCacheStorage);
        }

        internal void UnregisterDataCacheStorage(DataCacheStorage dataCacheStorage)
        {
            dataCacheStorages.Remove(dataCacheStorage);
        }

        /// <summary>
        /// Adds the column count and recomputes the build block size; disposing the returned
        /// context subtracts the same count once.
        /// </summary>
        internal IDisposable AddColumnBuildingContext(int columnCount)
        {
            lock (dataBlockStorageLock)
            {
                noOfColumnsToProcess += columnCount;
                UpdateBuildBlockSize();

                return new DataBlockStorageAnalysisContext(columnCount);
            }
        }

        /// <summary>
        /// Runs a GC when forced, or when minSecondsBetweenGC have passed and memory load is at or
        /// above the exhausted upper limit; returns whether one ran.
        /// </summary>
        internal bool PerformGc(bool force)
        {
            if (force || (DateTime.UtcNow.Subtract(latestGcTime).TotalSeconds > minSecondsBetweenGC && GetMemoryLoad() >= HealthStatus.ExhaustedMemoryLimitUpper))
            {
                if (force)
                {
                    log.Warn("Running forced blocking GC(2) to prevent memory problems");
                }
                else
                {
                    log.Info("Running non-blocking GC(2) to prevent memory problems");
                }
                // Asks the next full GC to also compact the large object heap; this setting
                // returns to its default by itself after that collection.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                MemoryInternals.RunTheActualGc(force, false);
                lock (dataBlockStorageLock)
                {
                    latestGcTime = DateTime.UtcNow;
                    bytesPagedOutSinceLastGC = 0;
                }
                return true;
            }
            return false;
        }

        internal bool IsPagedOut(DataBlock dataBlock)
        {
            return ((dataBlock.DataStorageLinkItem != null) && (dataBlock.DataStorageLinkItem.List == pagedOutBlocks));
        }

        internal void CleanUpTemporaryObjects(int columnCount)
        {
            // Estimates 40,000 bytes per column of follow-up work, e.g. 50 columns need 2,000,000
            // bytes. If the gap between maxProcessSize and private bytes is smaller, blocks are
            // paged out; otherwise only an opportunistic GC is tried.
            long memoryAfterComputations = columnCount * 40000L;
            using (Process processForMemoryStatus = Process.GetCurrentProcess())
            {
                if ((maxProcessSize - processForMemoryStatus.PrivateMemorySize64) < memoryAfterComputations)
                {
                    DoTrimStorage();
                }
                else
                {
                    PerformGc(false);
                }
            }
        }

        /// <summary>
        /// A new service clears the low-disk flag, so the next full-disk check raises a fresh
        /// warning through it.
        /// </summary>
        internal void SetNotificationService(NotificationService notificationService)
        {
            this.notificationService = notificationService;
            lowDiskSpace = false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Writes a serialized block to its slot: a new slot is appended at the logical end of the
        /// file and padded to the slot size, an existing one is overwritten in place; position,
        /// size on disk and flags in PagingInfo are updated.
        /// </summary>
        private static void PageOutObject(Stream pageFile, object lockObject, byte[] objectToPageOut, PagingInfo pagingInfo)
        {
            try
            {
                lock (lockObject)
                {
                    long blockStartPosition;
                    // HasBeenPaged means StartPositionInFile and NextBlockStartPosition already
                    // bound a reserved slot to write into.
                    if (pagingInfo.HasBeenPaged)
                    {
                        blockStartPosition = pageFile.Seek(pagingInfo.StartPositionInFile, SeekOrigin.Begin);
                    }
                    else
                    {
                        blockStartPosition = pageFile.Seek(0, SeekOrigin.End);
                    }
                    pageFile.Write(objectToPageOut, 0, objectToPageOut.Length);
                    objectToPageOut = null;
                    var posAfterWrite = pageFile.Seek(0, SeekOrigin.Current);

                    // The size actually written, taken from the stream position, is what
                    // PageInObject will read back later.
                    var diffInSize = (int)(posAfterWrite - blockStartPosition);
                    pagingInfo.ByteSizeOnDisk = diffInSize;

                    // reserve disk space for further write backs for this buffer block
                    if (!pagingInfo.HasBeenPaged)
                    {
                        int leftOverSpace = 0;
                        // Example with the 512 table and file id 2: a 1500-byte write is followed
                        // by 2048 - 1500 = 548 zero bytes, so a later rewrite of up to 2048 bytes
                        // fits. Large-file slots and LargeObjectStorage slots get no padding.
                        if (!pagingInfo.LargeObjectStorage && pagingInfo.PageFileId >= 0)
                        {
                            leftOverSpace = blockSizes[pagingInfo.PageFileId] - diffInSize;
                        }

                        if (leftOverSpace > 0)
                        {
                            pageFile.Write(new byte[leftOverSpace], 0, leftOverSpace);
                            posAfterWrite = pageFile.Seek(0, SeekOrigin.Current);
                        }

                        // End of the reserved slot; a rewrite must not go past it.
                        pagingInfo.NextBlockStartPosition = posAfterWrite;
                    }
                    else
                    {
                        // This check comes after the write, so bytes past the slot end are already
                        // in the file when it throws.
                        if (posAfterWrite > pagingInfo.NextBlockStartPosition)
                        {
                            throw new InvalidOperationException("DataStorageBase.PageOut.Overflow during page out. Size on disk was " +
                                                                (posAfterWrite - blockStartPosition) + " instead of allowed size " +
                                                                blockSizes[pagingInfo.PageFileId]);
                        }
                    }

                    // Set last, so a new slot whose write throws stays marked as not yet written.
                    pagingInfo.StartPositionInFile = blockStartPosition;
                    pagingInfo.HasBeenPaged = true;
                    pagingInfo.Dirty = false;
                }
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                log.Error("DataStorageBase, could not write to data page file ", e);
            }
        }

        /// <summary>
        /// Reads the ByteSizeOnDisk bytes written by PageOutObject, excluding padding, from the
        /// slot start under the file's lock; Dirty is then cleared because memory and file now
        /// match.
        /// </summary>
        private static byte[] PageInObject(Stream pageFile, object lockObject, PagingInfo pagingInfo)
        {
            var inputByteSize = pagingInfo.ByteSizeOnDisk;
            var inputBytes = new byte[inputByteSize];

            lock (lockObject)
            {
                pageFile.Seek(pagingInfo.StartPositionInFile, SeekOrigin.Begin);
                pageFile.Read(inputBytes, 0, inputByteSize);
            }

            pagingInfo.Dirty = false;

            return inputBytes;
        }

        /// <summary>
        /// Type tag stored in the first byte of every serialized block. Page files are deleted at
        /// startup, so these values only need to agree between ConvertToByteArray and
        /// ConvertFromByteArray within one process.
        /// </summary>
        private enum DataTypeIdentifier : byte
        {
            IdInt = 0,
            IdUInt = 1,
            IdUShort = 2,
            IdByte = 3,
            IdString = 4,
            IdDouble = 5,
            IdDateTime = 6,
            IdDecimal = 7,
            IdBool = 8,
            IdLong = 9,
            IdByteArray = 10,
            IdTimeSpan = 11,
            IdFloat = 12,
        }

        /// <summary>
        /// Buffer length for a serialized block: the smallest slot that holds the data plus the
        /// 5-byte header, or above the largest slot the size rounded up to a whole sector. E.g. 100
        /// ints need 405 bytes and get 512; 20,000 ints need 80,005 and, with 512-byte sectors, get
        /// 80,384.
        /// </summary>
        private static int GetByteArrayLength(int typeSize, int noOfItems)
        {
            var sizeNeeded = (typeSize * noOfItems) + OverheadSizeOnDisk;
            foreach (var size in blockSizes)
            {
                if (size >= sizeNeeded)
                {
                    return size;
                }
            }
            var remainder = sizeNeeded % volumeSectorSize;
            if (remainder != 0)
            {
                sizeNeeded += volumeSectorSize - remainder;
            }
            return sizeNeeded;
        }

        /// <summary>
        /// Serializes a block array as type byte, item count and items into a buffer sized by
        /// GetByteArrayLength, so small blocks come out exactly one slot long; any other element
        /// type throws InvalidOperationException.
        /// </summary>
        private static byte[] ConvertToByteArray(Array block)
        {
            var itsType = block.GetType();
            byte[] retdata;

            if (itsType == typeof(int[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(int), block.Length)];
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdInt;
                ByteArrayConverter.ToByteArrayInt(((int[])block).Length, retdata, ref i);
                ByteArrayConverter.ToByteArray((int[])block, retdata, ref i, ((int[])block).Length);
            }
            else if (itsType == typeof(ushort[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(ushort), block.Length)];
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdUShort;
                ByteArrayConverter.ToByteArrayInt(((ushort[])block).Length, retdata, ref i);
                ByteArrayConverter.ToByteArray((ushort[])block, retdata, ref i);
            }
            else if (itsType == typeof(byte[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(byte), block.Length)];
                var tmp = (byte[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdByte;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                Buffer.BlockCopy(tmp, 0, retdata, i, block.Length);
            }
            else if (itsType == typeof(string[]))
            {
                var tmp = (string[])block;
                var i = 0;

                var dataLength = 0;
                // The estimate counts each string's characters plus 2, then 2 bytes per unit:
                // ["ab", null] gives 2 + 2 + 2 = 6 units, i.e. 12 bytes plus the header, which
                // fits a 512-byte slot.
                for (var j = 0; j < tmp.Length; j++)
                {
                    if (tmp[j] != null)
                    {
                        dataLength += tmp[j].Length;
                    }
                    dataLength += 2;
                }
                retdata = new byte[GetByteArrayLength(sizeof(ushort), dataLength)];
                i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdString;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }

            else if (itsType == typeof(double[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(double), block.Length)];
                var tmp = (double[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdDouble;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i, tmp.Length);
            }
            else if (itsType == typeof(DateTime[]))
            {
                // DateTime items are sized at 8 bytes each, the same as double.
                retdata = new byte[GetByteArrayLength(sizeof(double), block.Length)];
                var tmp = (DateTime[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdDateTime;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }
            else if (itsType == typeof(decimal[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(decimal), block.Length)];
                var tmp = (decimal[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdDecimal;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }
            else if (itsType == typeof(bool[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(bool), block.Length)];
                var tmp = (bool[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdBool;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i, tmp.Length);
            }
            else if (itsType == typeof(long[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(long), block.Length)];
                var tmp = (long[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdLong;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i, tmp.Length);
            }
            else if (itsType == typeof(byte[][]))
            {
                var tmp = (byte[][])block;
                var i = 0;

                var dataLength = 0;
                // Each inner array counts its length plus 4 bytes; a null entry counts only the 4.
                for (var j = 0; j < tmp.Length; j++)
                {
                    if (tmp[j] != null)
                    {
                        dataLength += tmp[j].Length;
                    }
                    dataLength += 4;
                }
                retdata = new byte[GetByteArrayLength(sizeof(byte), dataLength)];
                i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdByteArray;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }
            else if (itsType == typeof(uint[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(uint), block.Length)];
                var tmp = (uint[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdUInt;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }
            else if (itsType == typeof(TimeSpan[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(double), block.Length)];
                var tmp = (TimeSpan[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdTimeSpan;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i);
            }
            else if (itsType == typeof(float[]))
            {
                retdata = new byte[GetByteArrayLength(sizeof(float), block.Length)];
                var tmp = (float[])block;
                var i = 0;
                retdata[i++] = (byte)DataTypeIdentifier.IdFloat;
                ByteArrayConverter.ToByteArrayInt(tmp.Length, retdata, ref i);
                ByteArrayConverter.ToByteArray(tmp, retdata, ref i, tmp.Length);
            }
            else
            {
                throw new InvalidOperationException(Localization.FormatInvariant("Invalid data type '{0}'.", itsType));
            }

            return retdata;
        }

        /// <summary>
        /// Deserialize a byte array.
        /// The format is a single byte describing what type of array it is, followed by array length
        /// as a four byte intenger followed by the array contents.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static Array ConvertFromByteArray(byte[] bytes)
        {
            Array retdata = null;
            var i = 0;

            var dataType = bytes[i++];
            ByteArrayConverter.FromByteArray(bytes, out int noOfItems, ref i);

            // Items always start right after the 5-byte header, whatever position reading the
            // count left i at.
            i = OverheadSizeOnDisk;

            // A tag that matches no case leaves the result null.
            switch ((DataTypeIdentifier)dataType)
            {
                case DataTypeIdentifier.IdInt:
                    var intArray = new int[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, intArray, ref i);
                    retdata = intArray;
                    break;
                case DataTypeIdentifier.IdUShort:
                    var ushortArray = new ushort[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, ushortArray, ref i);
                    retdata = ushortArray;
                    break;
                case DataTypeIdentifier.IdByte:
                    var byteArray = new byte[noOfItems];
                    // Bytes are copied straight from the end of the header without a converter.
                    Buffer.BlockCopy(bytes, OverheadSizeOnDisk, byteArray, 0, noOfItems);
                    retdata = byteArray;
                    break;
                case DataTypeIdentifier.IdString:
                    var stringArray = new String[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, stringArray, ref i);
                    retdata = stringArray;
                    break;
                case DataTypeIdentifier.IdDouble:
                    var dblArray = new double[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, dblArray, ref i);
                    retdata = dblArray;
                    break;
                case DataTypeIdentifier.IdDateTime:
                    var dateTimeArray = new DateTime[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, dateTimeArray, ref i);
                    retdata = dateTimeArray;
                    break;
                case DataTypeIdentifier.IdDecimal:
                    var decimalArray = new decimal[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, decimalArray, ref i);
                    retdata = decimalArray;
                    break;
                case DataTypeIdentifier.IdBool:
                    var boolArray = new bool[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, boolArray, ref i);
                    retdata = boolArray;
                    break;
                case DataTypeIdentifier.IdLong:
                    var longArray = new long[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, longArray, ref i);
                    retdata = longArray;
                    break;
                case DataTypeIdentifier.IdByteArray:
                    var byteArrayArray = new byte[noOfItems][];
                    ByteArrayConverter.FromByteArray(bytes, byteArrayArray, ref i);
                    retdata = byteArrayArray;
                    break;
                case DataTypeIdentifier.IdUInt:
                    var uintArray = new uint[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, uintArray, ref i);
                    retdata = uintArray;
                    break;
                case DataTypeIdentifier.IdTimeSpan:
                    var timeSpanArray = new TimeSpan[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, timeSpanArray, ref i);
                    retdata = timeSpanArray;
                    break;
                case DataTypeIdentifier.IdFloat:
                    var floatArray = new float[noOfItems];
                    ByteArrayConverter.FromByteArray(bytes, floatArray, ref i);
                    retdata = floatArray;
                    break;
            }

            return retdata;
        }

        /// <summary>
        /// Creates a new exclusive page file that is deleted when closed and wraps it in
        /// DataStorageStream; returns null and logs a warning when it cannot be created.
        /// </summary>
        private static Stream CreatePageFile(string fileName)
        {
            FileStream datafile = null;
            try
            {
                // Buffered mode uses a 4096-byte stream buffer; unbuffered mode passes the
                // configured IO size and the FileFlagNoBuffering bit.
                if (useBufferedFileIO)
                {
                    datafile = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096,
                        FileOptions.DeleteOnClose);
                }
                else
                {
                    datafile = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                        inputOutputSize, FileOptions.DeleteOnClose | FileFlagNoBuffering);
                }
            }
            catch (IOException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            if (datafile == null)
            {
                if (log.IsWarnEnabled)
                {
                    log.Warn("DataStorageBase, could not create page file '" + fileName + "'");
                }
                return null;
            }
            var wrapperStream = new DataStorageStream(datafile);
            // On platforms other than Windows, remove the file name right away while keeping the open stream.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    // Failures are ignored; the file then stays in the directory until it is
                    // closed or the startup cleanup in Init removes it.
                    File.Delete(fileName);
                }
                catch (IOException)
                {
                }
                catch (NotSupportedException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            return wrapperStream;
        }

        private static void CreatePagingDirectory()
        {
            if (!Directory.Exists(baseDirectory))
            {
                try
                {
                    Directory.CreateDirectory(baseDirectory);
                }
                catch (UnauthorizedAccessException)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn("DataBlockStorage, could not create the paging directory '" + baseDirectory + "'");
                    }
                    // Only access errors are caught here; with no directory, CreatePageFile fails
                    // as well and paging stays off.
                    return;
                }
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("DataBlockStorage, paging directory: " + baseDirectory);
            }
        }

        /// <summary>
        /// Maps a block size to the first fixed file whose slot minus the 5-byte header holds it,
        /// or -1 for the large file. With the 512 table: 500 goes to 0, 1000 to 1, 61435 to 8, and
        /// 61436 to -1.
        /// </summary>
        private static int DeterminePageFileId(int blockSize)
        {
            int pageFileId;
            if (blockSize <= DefaultBlockSizeInPageFile - OverheadSizeOnDisk)
            {
                for (pageFileId = 0; pageFileId < blockSizes.Length; pageFileId++)
                {
                    if (blockSize <= (blockSizes[pageFileId] - OverheadSizeOnDisk))
                    {
                        break;
                    }
                }
            }
            else
            {
                pageFileId = -1; //Large block!!
            }
            return pageFileId;
        }

        /// <summary>
        /// Reads a paged-out block back and moves its link to its priority list; returns true when
        /// the block is in memory afterwards, false when its lock was busy or it is disposed.
        /// </summary>
        private bool PageInBlock(DataBlock dataBlock)
        {
            // Returns true if block is in memory after this operation.

            // If the datablock cannot be locked, false is returned and the caller may retry.
            if (!Monitor.TryEnter(dataBlock))
            {
                return false;
            }
            try
            {
                // A thread already holding the block's lock, as DoPageInBlocksInBackground does,
                // gets in through TryEnter because monitors are reentrant.
                if (dataBlock.BlockIsInMemory)
                {
                    return true;
                }
                if (dataBlock.Disposed)
                {
                    // Unclear if this can happern, but if so we should not do anything as the buffer is inactive.
                    return false;
                }
                // The file is read under its own lock only, not dataBlockStorageLock, so list work
                // by other threads continues meanwhile.
                PagingInfo pagingInfo = dataBlock.DataStorageLinkItem.PagingInfo;
                Stream dataPageFile = GetPageFileStream(pagingInfo, out var pageFileLockObject);

                var storageBytes = PageInObject(dataPageFile, pageFileLockObject, pagingInfo);

                Array cacheBlock;
                try
                {
                    cacheBlock = ConvertFromByteArray(storageBytes);
                }
                catch (OutOfMemoryException)
                {
                    // On out-of-memory a blocking GC is forced and the conversion tried once more;
                    // a second failure propagates to the caller.
                    log.Error($"DataBlockStorage, out of memory during page out. In memory blocks count = {InMemoryItemCount}. In memory size before = {CurrentStorageSize}");
                    PerformGc(true);
                    cacheBlock = ConvertFromByteArray(storageBytes);
                }
                // BlockWasPagedIn and the list move happen together under the storage lock, so no
                // thread sees the block in memory while its link is still on the paged-out list.
                lock (dataBlockStorageLock)
                {
                    dataBlock.BlockWasPagedIn(cacheBlock);
                    pagedOutBlocks.Remove(dataBlock.DataStorageLinkItem);
                    if (pagingInfo.LowPriorityBlock)
                    {
                        inMemoryLowPriorityBlocks.AddToList(dataBlock.DataStorageLinkItem);
                    }
                    else
                    {
                        inMemoryNormalPriorityBlocks.AddToList(dataBlock.DataStorageLinkItem);
                    }
                    deltaBlocksAddedSinceLastUpdateOfMaxStorageSize += 1;
                    deltaBlocksAddedSinceLastStorageTrimming += 1;
                    // The file copy still matches memory, so a later PageOutBlock skips the write
                    // unless the slot is marked Dirty again.
                    pagingInfo.Dirty = false;
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockWasPagedIn(dataBlock.ByteSize);
                }
            }
            finally
            {
                Monitor.Exit(dataBlock);
            }

            // As in Add, a page-in counts toward the trim threshold and may trigger trimming on
            // this thread.
            MonitorStorageSize();
            return true;
        }

        private void ReadConfigurationSettings()
        {
            deltaBlocksLimitForStorageTrimming = Properties.Settings.Default.DataBlockStorage_DeltaBlocksLimitForCacheTrimming;
            minBlockCountForBackgroundPageIn = Properties.Settings.Default.DataBlockStorage_MinBlockCountForBackgroundPageIn;
            deltaBlocksLimitForUpdateOfMaxStorage = Properties.Settings.Default.DataBlockStorage_DeltaBlocksLimitForUpdateOfMaxCache;
            minSecondsBetweenGC = Properties.Settings.Default.DataBlockStorage_MinSecondsBetweenGC;
            maxMemoryToPageOut = Properties.Settings.Default.DataBlockStorage_MaxMemoryToPageOut;
            maxShareOfMaxStorageForWideDataSets = Properties.Settings.Default.DataBlockStorage_MaxShareOfMaxCacheForWideDataSets;
            percentageOfInitialMaxStorageSizePagedOutBeforeForcedGC = Properties.Settings.Default.DataBlockStorage_PercentageOfInitialMaxCacheSizePagedOutBeforeForcedGC;
            pageInBlockMargin = Properties.Settings.Default.DataBlockStorage_PageInBlockMargin;
            minBlockSizeToPageOut = Properties.Settings.Default.DataBlockStorage_MinBlockSizeToPageOut;
            minMilliSecondsBetweenMemoryLoadUpdate = Properties.Settings.Default.DataBlockStorage_MinMilliSecondsBetweenMemoryLoadUpdate;
            percentageOfCurrentStorageToKeepDuringTrimming = Properties.Settings.Default.DataBlockStorage_PercentageOfCurrentCacheToKeepDuringCacheTrimming;
            // E.g. MinFreeMemoryPercent 20 gives a page-out memory load limit of 80.
            memoryLoadPageOutLimit = (uint)(100 - Data.Properties.Settings.Default.MinFreeMemoryPercent);

            HealthStatus.ValidateAndSetLevels(HealthStatus.HealthStatusType.Memory,
                (int)Properties.Settings.Default.DataBlockStorage_MemoryLoadExhaustedLimit,
                (int)Properties.Settings.Default.DataBlockStorage_MemoryLoadNotExhaustedLimit,
                (int)Properties.Settings.Default.DataBlockStorage_MemoryLoadStrainedLimit,
                (int)Properties.Settings.Default.DataBlockStorage_MemoryLoadNotStrainedLimit);
            HealthStatus.UseProcessSizeForHealthStatus = Properties.Settings.Default.DataBlockStorage_UseProcessSizeForExhaustedStatus;
            HealthStatus.MaxProcessSizeLimit = Properties.Settings.Default.DataBlockStorage_MaxProcessSizeLimit;
            memoryStatusUpdaterTimeout = Properties.Settings.Default.DataBlockStorage_MemoryStatusUpdaterTimeoutMs;
            minPercentageOfStorageDedicatedToDataCacheStorage = Properties.Settings.Default.DataBlockStorage_MinPercentageOfCacheDedicatedToObjectCache;
            criticalMemoryLoadLimit = Properties.Settings.Default.DataBlockStorage_MemoryLoadCriticalLimit;
            useInstalledRamForMaxProcessSize = Properties.Settings.Default.DataBlockStorage_UseInstalledRamForMaxProcessSize;
            dataBlockSharingEnabled = Properties.Settings.Default.DataBlockStorage_DataBlockSharingEnabled;
            // The long cast comes before multiplying, so large MB values do not overflow int: 100
            // gives 104857600 bytes.
            pageFileSizeIncrement = (long)Properties.Settings.Default.DataBlockStorage_PageFileSizeIncrement_MB * 1024 * 1024;
            useBufferedFileIO = Properties.Settings.Default.DataBlockStorage_UseBufferedFileIO;
            // Kilobytes to bytes with a floor of 4 KB: 2 gives 4096, 64 gives 65536.
            inputOutputSize = (Properties.Settings.Default.DataBlockStorageIOSizeKB < 4 ? 4 : Properties.Settings.Default.DataBlockStorageIOSizeKB) * 1024;
        }

        // Initiate all variables and create page file
        private void Init()
        {
            // Settings come first; sector detection, memory limits and page file creation below
            // all use them.
            ReadConfigurationSettings();

            inMemoryNormalPriorityBlocks = new DataStorageList("inMemoryNormalPriorityBlocks");
            inMemoryLowPriorityBlocks = new DataStorageList("inMemoryLowPriorityBlocks");
            pagedOutBlocks = new DataStorageList("pagedOutBlocks");
            dataCacheStorages = new List<DataCacheStorage>();
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // On Windows the volume holding the paging directory is queried; other platforms,
                // and a failed query, assume 512-byte sectors and 4096-byte clusters.
                if (NativeMethods.GetDiskFreeSpace(Path.GetPathRoot(baseDirectory), out var sectorsPerCluster, out var bytesPerSector, out _, out _))
                {
                    volumeSectorSize = (int)bytesPerSector;
                    bytesPerCluster = (int)(bytesPerSector * sectorsPerCluster);
                }
                else
                {
                    volumeSectorSize = 512;
                    bytesPerCluster = 512 * 8;
                }
            }
            else
            {
                volumeSectorSize = 512;
                bytesPerCluster = 512 * 8;
            }

            // Any sector size other than 512 selects the 4096 table.
            blockSizes = volumeSectorSize == 512 ? blockSizes512 : blockSizes4096;

            freeFixedSizeBlockList = new LinkedList<PagingInfo>[blockSizes.Length];
            for (var i = 0; i < blockSizes.Length; i++)
            {
                freeFixedSizeBlockList[i] = new LinkedList<PagingInfo>();
            }

            // Requires pointers of 8 bytes, i.e. a 64-bit process.
            Robustness.Validate(Marshal.SizeOf<IntPtr>() == 8, "Only 64-bit operating systems are supported.");

            // Sets physicalMemorySize, minFreePhysicalMemory, maxProcessSize and maxStorageSize
            // before any block can be added.
            SetPhysicalMemoryValues(CxxMemoryStatus.Current);

            #region Clean up old paging files
            if (Directory.Exists(baseDirectory))
            {
                foreach (var currentFile in Directory.GetFiles(baseDirectory))
                {
                    InternalIOUtilities.TryDeleteFile(currentFile);
                }
            }

            // Page files from earlier runs are deleted above; files that remain are counted, and
            // only the first five are named in the log.
            const int tooManyOldFile = 5;
            if (Directory.Exists(baseDirectory))
            {
                var notDeletedFilesCount = 0;
                foreach (var currentFile in Directory.GetFiles(baseDirectory))
                {
                    if (notDeletedFilesCount < tooManyOldFile)
                    {
                        log.WarnFormat("Old page file left in '{0}' that could not be removed: '{1}'", currentFile, baseDirectory);
                    }
                    notDeletedFilesCount += 1;
                }
                if (notDeletedFilesCount > 0)
                {
                    log.WarnFormat("In total old page that could not be removed from'{0}'", baseDirectory);
                }
            }
            #endregion

            // Opens one file per slot size plus the large file; canPage becomes true only if all
            // of them opened.
            NewPagingFiles();

            pagingFilesExists = true;

            //in milliseconds
            minSecondsBetweenThreadInitializedTrimStorage = memoryStatusUpdaterTimeout / 1000;
            
            sharedDataBlockList = new Dictionary<int, DisposableWeakReference>();

            blocksToPageIn = new Dictionary<object, List<DataBlock>>();
            blocksToPageInAndWait = new List<DataBlock>();

            pageInEventHandler = new EventWaitHandle(false, EventResetMode.AutoReset);
        }


        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((pageInThread != null) && (pageInThread.IsAlive))
                {
                    // Cancel comes before Set, so the woken thread sees the cancellation after
                    // WaitOne and exits before Join returns.
                    pageInCancellationSource.Cancel();
                    pageInEventHandler.Set();
                    pageInThread.Join();
                    pageInCancellationSource.Dispose();
                }
                pageInThread = null;

                if ((memoryStatusUpdaterThread != null) && memoryStatusUpdaterThread.IsAlive)
                {
                    memoryStatusUpdaterCancellationSource.Cancel();
                    // Interrupt breaks the updater out of a blocking wait; it then either sees the
                    // token or ends through its general exception handler.
                    memoryStatusUpdaterThread.Interrupt();
                    memoryStatusUpdaterThread.Join();
                    memoryStatusUpdaterCancellationSource.Dispose();
                }
                memoryStatusUpdaterThread = null;

                pageInEventHandler.Close();
            }
            // Stops the updater from trimming; runs on both the dispose and the finalizer path.
            pagingFilesExists = false;

            // Close data files if exists
            if (largeBlocksPageFile != null)
            {
                largeBlocksPageFile.Dispose();
                largeBlocksPageFile = null;
            }

            if (fixedBlocksPageFile != null)
            {
                foreach (var fileToClose in fixedBlocksPageFile)
                {
                    fileToClose?.Dispose();
                }
                fixedBlocksPageFile = null;
            }
        }

        /// <summary>
        /// Starts the updater only when none is alive, which also replaces a thread that ended
        /// after an exception; each start gets a fresh token source.
        /// </summary>
        private void StartMemoryStatusUpdaterThread()
        {
            lock (threadStartLock)
            {
                if ((memoryStatusUpdaterThread != null) && memoryStatusUpdaterThread.IsAlive)
                {
                    return;
                }
                memoryStatusUpdaterThread = new Thread(MemoryStatusUpdater)
                {
                    Name = "DataBlockStorage.MemoryStatusUpdater"
                };
                memoryStatusUpdaterCancellationSource = new CancellationTokenSource();
                memoryStatusUpdaterThread.IsBackground = true;
                // Runs as a background thread, so it does not keep the process alive, at
                // above-normal priority.
                memoryStatusUpdaterThread.Priority = ThreadPriority.AboveNormal;
                memoryStatusUpdaterThread.Start(memoryStatusUpdaterCancellationSource.Token);
            }
        }

        private void StartPageInThread()
        {
            lock (threadStartLock)
            {
                if ((pageInThread != null) && (pageInThread.IsAlive))
                {
                    return;
                }
                pageInThread = new Thread(PageInBlocksInBackground)
                {
                    Name = "DataBlockStorage.BackgroundPageIn"
                };
                pageInCancellationSource = new CancellationTokenSource();
                pageInThread.IsBackground = true;
                pageInThread.Start(pageInCancellationSource.Token);
            }
        }

        private void MemoryStatusUpdater(object cancellationTokenObj)
        {
            var cancellationToken = (CancellationToken)cancellationTokenObj;
            try
            {
                // Start time used by the restart rule in the catch block below.
                lastMemoryStatusThreadStart = DateTime.UtcNow;
                lock (memoryStatusUpdaterObject)
                {
                    if (dynamicStorageSize)
                    {
                        DoUpdateMaxStorageSize();
                    }
                }

                while (true)
                {
                    lastMemoryStatusUpdate = DateTime.UtcNow;
                    
                    // Called with the timeout on every pass; this loop has no other delay, so this
                    // call sets its pace.
                    Data.Cxx.CxxSession.DataStorageTrim(memoryStatusUpdaterTimeout);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // The warning is raised once per full-disk period and re-armed when space
                    // becomes available again.
                    if (Data.Cxx.CxxSession.IsPagerDiskFull())
                    {
                        if (!lowDiskSpace)
                        {
                            lowDiskSpace = true;
                            notificationService?.AddWarningNotification(Data.Properties.Resources.DataBlockStorageLowDiskSpaceTitle, Data.Properties.Resources.DataBlockStorageLowDiskSpaceSummary, string.Empty);
                        }
                    }
                    else
                    {
                        if (lowDiskSpace)
                        {
                            lowDiskSpace = false;
                        }
                    }
                    // TryEnter skips the refresh when another thread is already doing it, and the
                    // skip is counted for FailedAttemptsToEnterMemoryStatusUpdater.
                    if (Monitor.TryEnter(memoryStatusUpdaterObject))
                    {
                        failedAttemptsToEnterMemoryStatusUpdater = 0;
                        try
                        {
                            if (dynamicStorageSize)
                            {
                                DoUpdateMaxStorageSize();
                            }
                        }
                        finally
                        {
                            Monitor.Exit(memoryStatusUpdaterObject);
                        }
                    }
                    else
                    {
                        failedAttemptsToEnterMemoryStatusUpdater++;
                        log.InfoFormat(Localization.InvariantCulture, "Failed to enter memoryStatusUpdaterObject lock ({0}).",
                            failedAttemptsToEnterMemoryStatusUpdater);
                    }
                    // Trims only while page files exist, storage is over budget and the last trim
                    // is older than minSecondsBetweenThreadInitializedTrimStorage.
                    if (pagingFilesExists)
                    {
                        if (CurrentStorageSize > maxStorageSize)
                        {
                            if (DateTime.UtcNow.Subtract(latestTrimStorageTime).TotalSeconds > minSecondsBetweenThreadInitializedTrimStorage)
                            {
                                log.Debug("DataBlockStorage.MemoryStatusUpdater calling DataBlockStorage.TrimStorage");
                                TrimStorage();
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception exception)
            {
                if (log != null && log.IsErrorEnabled)
                {
                    log.Error("Unhandled exception in DataBlockStorage.MemoryStatusUpdater", exception);
                }
                // A failure more than a minute after start resets the count; quicker ones add to
                // it, and the third in a row is rethrown. Either way this run ends, and
                // UpdateMaxStorageSize starts a new thread later.
                if (DateTime.UtcNow.Subtract(lastMemoryStatusThreadStart) > threadRestartMeasurementInterval)
                {
                    memoryStatusThreadRestartCount = 0;
                }
                else
                {
                    memoryStatusThreadRestartCount++;
                    if (memoryStatusThreadRestartCount > MaxNoOfThreadRestarts)
                    {
                        throw; //this may crash the application, but if we dont rethrow then we risk screwing the machine :)
                    }
                }
            }
        }

        private void RemoveColumnBuildingContext(int columnCount)
        {
            lock (dataBlockStorageLock)
            {
                noOfColumnsToProcess -= columnCount;
                UpdateBuildBlockSize();
            }
        }

        private void UpdateBuildBlockSize()
        {
            lock (dataBlockStorageLock)
            {
                if (noOfColumnsToProcess > 0)
                {
                    // Splits a share of maxProcessSize across open columns, e.g. 0.5 *
                    // 8,000,000,000 / 100,000 columns = 40,000 bytes, which is used since it is
                    // below 61440; a result at or above 61440 leaves the current value as it is.
                    var buildBlockSize = (long)(maxShareOfMaxStorageForWideDataSets * maxProcessSize) / noOfColumnsToProcess;
                    if (buildBlockSize < DefaultBlockSizeInPageFile)
                    {
                        blockSizeDuringBufferBuild = (int)buildBlockSize;
                    }
                }
                else
                {
                    // With no open columns the default 61440 is restored.
                    blockSizeDuringBufferBuild = DefaultBlockSizeInPageFile;
                }
            }
        }

        /// <summary>
        /// Unlike UnshareIfNotShared, this removes the sharing entry whatever the share count is.
        /// </summary>
        private void UnshareDataBlock(DataBlock dataBlock, int hashCode)
        {
            if (!dataBlock.Shared)
            {
                return;
            }

            lock (sharedDataBlockList)
            {
                if (sharedDataBlockList.TryGetValue(hashCode, out var wr))
                {
                    wr.Dispose();
                    sharedDataBlockList.Remove(hashCode);
                }
                dataBlock.Shared = false;
            }
        }

        private void PageInBlocksInBackground(object cancellationTokenObj)
        {
            var cancellationToken = (CancellationToken)cancellationTokenObj;

            try
            {
                lastPageInThreadStart = DateTime.UtcNow;

                while (true)
                {
                    // Sleeps until AddBlocksToPageInList, AddBlockToPageInListAndWait or Dispose
                    // sets the event; several Sets before it wakes collapse into one pass, which
                    // drains both queues anyway.
                    pageInEventHandler.WaitOne();
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    using (Timing.BeginBlock("DataBlockStorage.PageInBlocksInBackground"))
                    {
                        DoPageInBlocksInBackground();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception exception)
            {
                if (log != null && log.IsErrorEnabled)
                {
                    log.Error("Unhandled exception in DataBlockStorage.PageInBlocksInBackground", exception);
                }
                // Same restart rule as the updater thread; a new page-in thread is started by the
                // next AddBlocksToPageInList call.
                if (DateTime.UtcNow.Subtract(lastPageInThreadStart) > threadRestartMeasurementInterval)
                {
                    pageInThreadRestartCount = 0;
                }
                else
                {
                    pageInThreadRestartCount++;
                    if (pageInThreadRestartCount > MaxNoOfThreadRestarts)
                    {
                        throw; //this may crash the application, but if we dont rethrow then we risk screwing the machine :)
                    }
                }
            }
        }

        /// <summary>
        /// One pass: snapshot and empty both queues, promote blocks already in memory, read
        /// paged-out ones in disk order as far as the budget allows, requeue the rest, then wake
        /// waiting threads.
        /// </summary>
        private void DoPageInBlocksInBackground()
        {
            var pageInListOfLists = new List<List<DataBlock>>();
            var pageInCallers = new List<object>();
            var futureBlocksPaged = new Dictionary<object, List<DataBlock>>();
            var defWaitingBlocks = new List<DataBlock>();
            // The budget is computed once at the start of the pass and not refreshed as blocks
            // come in.
            long availableSpaceInMemoryForCache = maxStorageSize - CurrentStorageSize - pageInBlockMargin;
            int noOfBlocks = 0;
            long memorySizeUsed = 0;
            long missingSizeInMemory = 0;

            // Waiting blocks are taken first and are not limited by the budget, since a thread is
            // blocked on each of them.
            lock (blocksToPageInAndWait)
            {
                foreach (var dataBlock in blocksToPageInAndWait)
                {
                    defWaitingBlocks.Add(dataBlock);
                    noOfBlocks++;
                }
                blocksToPageInAndWait.Clear();
            }
            lock (blocksToPageIn)
            {
                foreach (KeyValuePair<object, List<DataBlock>> kv in blocksToPageIn)
                {
                    pageInListOfLists.Add(kv.Value);
                    noOfBlocks += kv.Value.Count;
                    pageInCallers.Add(kv.Key);
                }
                blocksToPageIn.Clear();
                // The counter is zeroed with the queue; deferred blocks requeued at the end add to
                // it again.
                blocksInPageInQueue = 0;
            }

            if (noOfBlocks == 0)
            {
                // This case should only happen if something weird happens with locks.
                return;
            }

            var inMemoryBlocks = new List<DataBlock>();
            var pagedOutBlocks = new List<DataBlock>();

            var currentListNoUsed = 0;
            var noOfBlocksLeft = noOfBlocks;

            foreach (var dataBlock in defWaitingBlocks)
            {
                if (dataBlock.BlockIsInMemory)
                {
                    inMemoryBlocks.Add(dataBlock);
                }
                else
                {
                    pagedOutBlocks.Add(dataBlock);
                    memorySizeUsed += dataBlock.ByteSizeInMemory;
                }
                noOfBlocksLeft--;
            }

            // Round-robin: each turn of the while takes item k from every caller's list, so
            // callers A with three blocks and B with one give A0, B0, A1, A2. Blocks in memory are
            // promoted; paged-out ones are taken while memorySizeUsed is below the budget and
            // deferred for their caller otherwise.
            while (noOfBlocksLeft > 0)
            {

                for (var i = 0; i < pageInListOfLists.Count; i++)
                {
                    if (currentListNoUsed < pageInListOfLists[i].Count)
                    {
                        var dataBlock = pageInListOfLists[i][currentListNoUsed];
                        if (dataBlock.BlockIsInMemory)
                        {
                            inMemoryBlocks.Add(dataBlock);
                        }
                        else
                        {
                            if (memorySizeUsed < availableSpaceInMemoryForCache)
                            {
                                pagedOutBlocks.Add(dataBlock);
                                memorySizeUsed += dataBlock.ByteSizeInMemory;
                            }
                            else
                            {
                                List<DataBlock> blocksToPageInForCaller;
                                if (futureBlocksPaged.TryGetValue(pageInCallers[i], out blocksToPageInForCaller))
                                {
                                    blocksToPageInForCaller.Add(dataBlock);
                                }
                                else
                                {
                                    blocksToPageInForCaller = new List<DataBlock>();
                                    blocksToPageInForCaller.Add(dataBlock);
                                    futureBlocksPaged.Add(pageInCallers[i], blocksToPageInForCaller);
                                }
                                missingSizeInMemory += dataBlock.ByteSizeInMemory;
                            }
                        }
                        noOfBlocksLeft--;
                    }
                }
                currentListNoUsed++;
            }

            pageInListOfLists.Clear();
            pageInListOfLists = null;

            pageInCallers.Clear();
            pageInCallers = null;

            lock (dataBlockStorageLock)
            {
                // For this operation to be efficient, all the blocks from the inMemoryBlocks list MUST be present in one of the Data Storages, indicated
                // by if DataStorageLinkItem is not null. Else MoveFirst will try to remove this item from a null list and throw exception. We currently do not
                // have test coverage for this.

                for (int i = inMemoryBlocks.Count - 1; i >= 0; i--)
                {
                    // Iterating backwards means the first collected block ends up at the very
                    // front after all the MoveFirst calls.
                    var dataStorageLink = inMemoryBlocks[i].DataStorageLinkItem;
                    if (dataStorageLink != null)
                    {
                        dataStorageLink.List.MoveFirst(dataStorageLink);
                    }
                }
            }

            inMemoryBlocks.Clear();
            inMemoryBlocks = null;

            var pageInArray = pagedOutBlocks.ToArray();
            // Sorted by file and position for sequential reads; disposed blocks are skipped, and
            // each block's lock is held so PageInBlock's TryEnter re-enters it instead of failing.
            Array.Sort(pageInArray, new PagingInfoDiskComparer());
            for (var i = 0; i < pageInArray.Length; i++)
            {
                if (!pageInArray[i].Disposed)
                {
                    DataBlock dataBlock = pageInArray[i];
                    lock (dataBlock)
                    {
                        PageInBlock(pageInArray[i]);
                    }
                }
            }

            pageInArray = null;
            pagedOutBlocks.Clear();
            pagedOutBlocks = null;

            // Deferred blocks go back on the queue without setting the event, so they are read on
            // the next wake-up of the thread.
            if (futureBlocksPaged.Count > 0)
            {
                lock (blocksToPageIn)
                {
                    foreach (KeyValuePair<object, List<DataBlock>> kv in futureBlocksPaged)
                    {
                        List<DataBlock> existingDataBlocks;
                        if (blocksToPageIn.TryGetValue(kv.Key, out existingDataBlocks))
                        {
                            existingDataBlocks.AddRange(kv.Value);
                        }
                        else
                        {
                            blocksToPageIn.Add(kv.Key, kv.Value);
                        }
                        blocksInPageInQueue++;
                    }
                }
                futureBlocksPaged.Clear();
                futureBlocksPaged = null;
            }
            foreach (var dataBlock in defWaitingBlocks)
            {
                // Waits at most 10 ms per waiting block; a waiter that is not pulsed here
                // re-queues itself after its own one-second timeout.
                if (Monitor.TryEnter(dataBlock, 10))
                {
                    if (dataBlock.BlockIsInMemory)
                    {
                        Monitor.PulseAll(dataBlock);
                    }
                    Monitor.Exit(dataBlock);
                }
            }

            defWaitingBlocks.Clear();
            defWaitingBlocks = null;

            // Integer division makes the ratio exceed 1 only when deferred bytes are at least
            // twice the bytes read: 500,000 read and 1,200,000 deferred gives 2. Then, for reads
            // under 1,000,000 bytes, memory is trimmed and the budget refreshed to make room.
            if ((memorySizeUsed > 0) && ((missingSizeInMemory / memorySizeUsed) > 1) && (memorySizeUsed < 1000000))
            {
                DoTrimStorage();
                if (Monitor.TryEnter(memoryStatusUpdaterObject))
                {
                    try
                    {
                        DoUpdateMaxStorageSize();
                    }
                    finally
                    {
                        Monitor.Exit(memoryStatusUpdaterObject);
                    }
                }
            }
        }

        private void MonitorStorageSize()
        {
            // A cheap check after each add or page-in: nothing happens until
            // deltaBlocksAddedSinceLastStorageTrimming reaches its limit.
            if (deltaBlocksAddedSinceLastStorageTrimming >= deltaBlocksLimitForStorageTrimming)
            {
                if (CurrentStorageSize > maxStorageSize)
                {
                    TraceLogger.Trace(log, "DataBlockStorage.MonitorStorageSize calling DataBlockStorage.TrimStorage");

                    // Both branches trim; memory load at or above criticalMemoryLoadLimit only
                    // adds a trace message.
                    if (GetMemoryLoad() >= criticalMemoryLoadLimit)
                    {
                        if (TraceLogger.IsTraceEnabled(log) && log.IsInfoEnabled)
                        {
                            TraceLogger.Trace(log, "DataBlockStorage.MonitorStorageSize acquired lock (memory load critical)");
                        }
                        TrimStorage();
                    }
                    else
                    {
                        TrimStorage();
                    }
                }
                else if (Math.Abs(deltaBlocksAddedSinceLastUpdateOfMaxStorageSize) >= deltaBlocksLimitForUpdateOfMaxStorage)
                {
                    // An additional interval is used (and a counter increment is used), to avoid a loop
                    // If the system is operating at max capacity and all traffic is diverted to here
                    UpdateMaxStorageSize();
                }
            }
        }

        /// <summary>
        /// Reuses the first freed slot of the file for this size, or creates a new, unwritten slot;
        /// large blocks always get a new one.
        /// </summary>
        private PagingInfo RegisterBlock(int blockSize)
        {
            PagingInfo pagingInfo = null;
            var gotPagingInfoFromFreeList = false;

            var pageFileId = DeterminePageFileId(blockSize);

            lock (dataBlockStorageLock)
            {
                if ((pageFileId >= 0) && (freeFixedSizeBlockList[pageFileId].Count > 0))
                {
                    pagingInfo = freeFixedSizeBlockList[pageFileId].First.Value;
                    gotPagingInfoFromFreeList = true;
                    freeFixedSizeBlockList[pageFileId].RemoveFirst();
                }
            }

            if (gotPagingInfoFromFreeList)
            {
                // A reused slot is marked Dirty, so PageOutBlock writes the new content over it
                // even though HasBeenPaged is already true.
                pagingInfo.Dirty = true;
            }
            else
            {
                //allocate a new block
                pagingInfo = new PagingInfo(pageFileId);
            }
            return pagingInfo;
        }

        /// <summary>
        /// Picks the file and its lock for the slot's PageFileId, -1 meaning the large-block file.
        /// </summary>
        private Stream GetPageFileStream(PagingInfo pagingInfo, out object lockObject)
        {
            Stream dataPageFile;
            if (pagingInfo.PageFileId < 0)
            {
                dataPageFile = largeBlocksPageFile;
                lockObject = largeBlocksPageFileLockObject;
            }
            else
            {
                dataPageFile = fixedBlocksPageFile[pagingInfo.PageFileId];
                lockObject = fixedBlocksPageFileLockObjects[pagingInfo.PageFileId];
            }

            return dataPageFile;
        }

        /// <summary>
        /// Writes a block to disk when needed and moves its link to pagedOutBlocks; returns false
        /// when its lock is busy or it is locked, disposed, already out or non-pageable.
        /// </summary>
        private bool PageOutBlock(DataBlock dataBlock)
        {
            if (!Monitor.TryEnter(dataBlock))
            {
                return false;
            }
            try
            {
                // this double check must be done since the block may have been paged in while it was locked.
                if (dataBlock.Locked || dataBlock.Disposed || !dataBlock.BlockIsInMemory)
                {
                    return false;
                }
                var pagingInfo = dataBlock.DataStorageLinkItem.PagingInfo;
                if (pagingInfo.NonPageableBlock)
                {
                    return false;
                }

                // A clean block that was written before still has a current copy on disk, so no IO
                // happens and only the list move and BlockWasPagedOut follow.
                if (!pagingInfo.HasBeenPaged || pagingInfo.Dirty)
                {
                    var dataPageFile = GetPageFileStream(pagingInfo, out var pageFileLockObject);

                    byte[] byteArray;
                    try
                    {
                        byteArray = ConvertToByteArray(dataBlock.Block);
                    }
                    catch (OutOfMemoryException)
                    {
                        // As in PageInBlock, out-of-memory forces a blocking GC and one more try;
                        // a second failure propagates.
                        log.Error($"DataBlockStorage, out of memory during page out. In memory blocks count = {InMemoryItemCount}. In memory size before = {CurrentStorageSize}");
                        PerformGc(true);
                        byteArray = ConvertToByteArray(dataBlock.Block);
                    }

                    PageOutObject(dataPageFile, pageFileLockObject, byteArray, pagingInfo);
                }

                lock (dataBlockStorageLock)
                {
                    // The list move and BlockWasPagedOut happen together under the storage lock,
                    // keeping list membership and block state in step.
                    dataBlock.DataStorageLinkItem.List.Remove(dataBlock.DataStorageLinkItem);
                    pagedOutBlocks.AddToList(dataBlock.DataStorageLinkItem);
                    deltaBlocksAddedSinceLastUpdateOfMaxStorageSize -= 1;
                    deltaBlocksAddedSinceLastStorageTrimming -= 1;
                    dataBlock.BlockWasPagedOut();
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockWasPagedOut(dataBlock.ByteSize);
                }
            }
            finally
            {
                Monitor.Exit(dataBlock);
            }

            return true;
        }

        /// <summary>
        /// Frees memory in rising order of cost: first a GC, then smaller data caches, then paging
        /// blocks out to disk.
        /// </summary>
        private void TrimStorage()
        {
            if (!canPage)
            {
                TraceLogger.Trace(log, "DataBlockStorage.TrimStorage, !canPage");
                return;
            }

            if (!Monitor.TryEnter(trimStorageLock))
            {
                // trimStorage is in process, so no need to wait DO NOT BLOCK THE HANGING THREAD
                return;
            }

            try
            {
                using (Timing.BeginBlock("DataBlockStorage.TrimStorage"))
                {
                    // First try to perform a GC
                    if (PerformGc(false))
                    {
                        // The budget is refreshed after the GC; if storage is now under it,
                        // nothing needs to be paged out.
                        UpdateMaxStorageSize();
                        if (CurrentStorageSize < maxStorageSize)
                        {
                            TraceLogger.Trace(log, "DataBlockStorage.TrimStorage, PerformGC released enough memory");
                            return;
                        }
                    }

                    // Shrinks each data cache to percentageOfCurrentStorageToKeepDuringTrimming of
                    // its computed limit.
                    ReduceDataCacheStorageSize(false);

                    lock (dataBlockStorageLock)
                    {
                        // Lowers the budget by the bytes held by DataCacheStorage.Instance before
                        // blocks are paged out.
                        maxStorageSize = CurrentStorageSize - DataCacheStorage.Instance.TotalByteSize;
                        if (CurrentStorageSize < maxStorageSize)
                        {
                            TraceLogger.Trace(log, "DataBlockStorage.TrimStorage, ReduceDataCacheStorageSize released enough memory");
                            return;
                        }
                    }

                    // DoTrimStorage enters trimStorageLock again, which succeeds because this
                    // thread already holds it.
                    DoTrimStorage();
                    UpdateMaxStorageSize();
                }
            }
            finally
            {
                Monitor.Exit(trimStorageLock);
            }
        }

        private void DoTrimStorage()
        {
            if (!Monitor.TryEnter(trimStorageLock))
            {
                TraceLogger.Trace(log, "DataBlockStorage.DoTrimStorage could not obtain lock");
                return;
            }
            try
            {
                log.Debug("Entering DataBlockStorage.DoTrimStorage");
                using (Timing.BeginBlock("DataBlockStorage.DoTrimStorage"))
                {
                    long currentStorageSize = CurrentStorageSize;
                    // Keeps percentageOfCurrentStorageToKeepDuringTrimming of current storage
                    // unless that would page out more than maxMemoryToPageOut. E.g. 1,000 MB
                    // current and 0.7 keeps 700 MB (300 MB out); with a 200 MB cap it keeps 800 MB
                    // and pages out 200 MB.
                    var percentageSize = (long)(percentageOfCurrentStorageToKeepDuringTrimming * currentStorageSize);
                    long minSizeToKeep = currentStorageSize - percentageSize > maxMemoryToPageOut ? currentStorageSize - maxMemoryToPageOut : percentageSize;
                    var noOfBytesToPageOut = CurrentStorageSize - minSizeToKeep;
                    long estimatedSize = 0;

                    var blocksList = new List<DataBlock>();

                    int i;
                    lock (dataBlockStorageLock)
                    {
                        // Candidates come from the back of the low-priority list, then the back of
                        // the normal list, skipping locked and small blocks, until their sizes
                        // plus link overhead reach the amount to page out.
                        DataStorageLink tmp = inMemoryLowPriorityBlocks.PreviousItem;
                        while (tmp != inMemoryLowPriorityBlocks)
                        {
                            DataBlock block = (DataBlock)tmp.OwningObject;
                            if (block != null)
                            {
                                if (!block.Locked && (block.ByteSizeInMemory >= minBlockSizeToPageOut))
                                {
                                    blocksList.Add(block);
                                    estimatedSize += block.ByteSizeInMemory + tmp.OverheadSize;
                                    if (estimatedSize >= noOfBytesToPageOut)
                                    {
                                        break;
                                    }
                                }
                            }
                            tmp = tmp.PreviousItem;
                        }
                        tmp = inMemoryNormalPriorityBlocks.PreviousItem;
                        while (tmp != inMemoryNormalPriorityBlocks)
                        {
                            if (estimatedSize >= noOfBytesToPageOut)
                            {
                                break;
                            }

                            DataBlock block = (DataBlock)tmp.OwningObject;
                            if (block != null)
                            {
                                if (!block.Locked && (block.ByteSizeInMemory >= minBlockSizeToPageOut))
                                {
                                    blocksList.Add(block);
                                    estimatedSize += block.ByteSizeInMemory + tmp.OverheadSize;
                                }
                            }

                            tmp = tmp.PreviousItem;
                        }
                    }

                    var pagingArray = blocksList.ToArray();

                    lock (trimStorageLock)
                    {
                        Array.Sort(pagingArray, new PagingInfoDiskComparer());
                    }

                    var noSeeks = 0;
                    // Debug-only seek count, indexed by 1 + PageFileId so the large file uses
                    // entry 0; a seek is counted when a block does not start where the previous
                    // block in the same file ended.
                    var lastBlockPosition = new long[1 + blockSizes.Length];
                    i = pagingArray.Length;

                    long bytesActuallyPagedOut = 0;

                    // Blocks are paged out inside a progress subtask sized by their count, with
                    // progress reported after each block.
                    ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_TrimDataBlockStorage, pagingArray.Length, new SimpleDeterminateProgressFormatter(Data.Properties.Resources.Progress_TrimDataBlockStorage),
                        delegate
                        {
                            for (var index = 0; index < pagingArray.Length; index++)
                            {
                                if (PageOutBlock(pagingArray[index]))
                                {
                                    bytesActuallyPagedOut += pagingArray[index].ByteSizeInMemory;
                                }
                                if (log.IsDebugEnabled)
                                {
                                    DataStorageLink storageLink = pagingArray[index].DataStorageLinkItem;
                                    PagingInfo pagingInfo = null;
                                    if (storageLink != null)
                                    {
                                        pagingInfo = storageLink.PagingInfo;
                                    }
                                    if (pagingInfo != null)
                                    {
                                        var fileOffset = 1 + pagingInfo.PageFileId;
                                        if (lastBlockPosition[fileOffset] != pagingInfo.StartPositionInFile)
                                        {
                                            noSeeks++;
                                        }
                                        lastBlockPosition[fileOffset] = pagingInfo.NextBlockStartPosition;
                                    }
                                }
                                ProgressService.CurrentProgress.TryReportProgress();
                            }
                        });
                    pagingArray = null;
                    blocksList = null;

                    DataBlockStoragePerformanceCounters.DataBlockStorage.CacheWasTrimmed(bytesActuallyPagedOut);

                    lock (dataBlockStorageLock)
                    {
                        // The estimate, not bytesActuallyPagedOut, drives the forced-GC rule: once
                        // the total since the last GC passes
                        // percentageOfInitialMaxStorageSizePagedOutBeforeForcedGC times
                        // initialMaxStorageSize (e.g. 0.5 of 4 GB, so 2 GB), a blocking GC runs;
                        // otherwise an opportunistic one.
                        bytesPagedOutSinceLastGC += estimatedSize;
                        if (bytesPagedOutSinceLastGC > percentageOfInitialMaxStorageSizePagedOutBeforeForcedGC * initialMaxStorageSize)
                        {
                            PerformGc(true);
                        }
                        else
                        {
                            PerformGc(false);
                        }
                        // Resets the add counter that MonitorStorageSize compares with
                        // deltaBlocksLimitForStorageTrimming.
                        deltaBlocksAddedSinceLastStorageTrimming = 0;
                        latestTrimStorageTime = DateTime.UtcNow;
                    }
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(Localization.FormatInvariant("Leaving DataBlockStorage.DoTrimStorage, paged out {0} blocks with {1} seeks, total {2} bytes", i, noSeeks, noOfBytesToPageOut));
                    }
                }
            }
            finally
            {
                Monitor.Exit(trimStorageLock);
            }
        }

        /// <summary>
        /// Pages out the given blocks that are in memory and unlocked, waiting for trimStorageLock
        /// rather than skipping, then tries an opportunistic GC.
        /// </summary>
        private void TrimStorage(DataBlock[] predefinedListOfBlocks)
        {
            if (!canPage)
            {
                return;
            }
            TraceLogger.Trace(log, "Entering DataBlockStorage.TrimStorage(DataBlock[] predefinedListOfBlocks)");

            using (Timing.BeginBlock("DataBlockStorage.TrimStorage(int[] predefinedListOfBlocks)"))
            {
                if (predefinedListOfBlocks != null)
                {
                    var blocksToPageOut = new List<DataBlock>();
                    for (var i = 0; i < predefinedListOfBlocks.Length; i++)
                    {
                        if (predefinedListOfBlocks[i].DataStorageLinkItem == null)
                        {
                            continue;
                        }
                        if ((predefinedListOfBlocks[i].DataStorageLinkItem.List == inMemoryNormalPriorityBlocks)
                                                    || (predefinedListOfBlocks[i].DataStorageLinkItem.List == inMemoryLowPriorityBlocks))
                        {
                            if (!predefinedListOfBlocks[i].Locked)
                            {
                                blocksToPageOut.Add(predefinedListOfBlocks[i]);
                            }
                        }
                    }
                    lock (trimStorageLock)
                    {
                        var pagingArray = blocksToPageOut.ToArray();
                        Array.Sort(pagingArray, new PagingInfoDiskComparer());
                        for (var i = 0; i < pagingArray.Length; i++)
                        {
                            PageOutBlock(pagingArray[i]);
                        }
                        pagingArray = null;
                    }
                    blocksToPageOut = null;

                    PerformGc(false);
                }
            }
            TraceLogger.Trace(log, "Leaving DataBlockStorage.TrimStorage(DataBlock[] predefinedListOfBlocks)");
        }

        /// <summary>
        /// Returns the maximum number of bytes the data cache storages should use, based on the current size of all object storages.
        /// By limiting the data cache storages we leave more space for buffer blocks that we can page out to disk, which dramatically reduces
        /// memory requirements for numeric ranging.
        /// </summary>
        /// <returns>The maximum number of bytes the sum of all data cache storages should be allowed to use.</returns>
        private long CalculateMaxDataCacheStorageSize()
        {
            long byteSizeOfDataCacheStorages = 0;
            foreach (var dataCacheStorage in dataCacheStorages)
            {
                byteSizeOfDataCacheStorages += dataCacheStorage.TotalByteSize;
            }

            // Room the caches could fill: the free part of the budget plus what the caches already
            // hold.
            long blockStorageSizeExcludingCaches = maxStorageSize - CurrentStorageSize + byteSizeOfDataCacheStorages;

            // Use half of the remaining space.
            var maxByteSizeOfDataCacheStorages = blockStorageSizeExcludingCaches / 2;
            // Half of that room, but never less than the minimum share of maxStorageSize. E.g.
            // budget 1,000 MB, stored 900 MB, caches 100 MB: room 200 MB, half 100 MB; with a 0.15
            // minimum the limit becomes 150 MB.
            if (1.0 * maxByteSizeOfDataCacheStorages / maxStorageSize < minPercentageOfStorageDedicatedToDataCacheStorage)
            {
                maxByteSizeOfDataCacheStorages = (long)(minPercentageOfStorageDedicatedToDataCacheStorage * maxStorageSize);
            }

            return maxByteSizeOfDataCacheStorages;
        }

        private void ReduceDataCacheStorageSize(bool removeAllObjects)
        {
            if (dataCacheStorages.Count <= 0)
            {
                return;
            }

            if (removeAllObjects)
            {
                // With removeAllObjects every cache is first limited to 0, and then all get the
                // reduced limit computed below.
                foreach (var dataCacheStorage in dataCacheStorages)
                {
                    dataCacheStorage.UpdateMaxStorageSize(0);
                }
            }

            // Trimming scales the normal limit down, e.g. 0.7 of 150 MB gives 105 MB.
            long maxByteSizeOfCaches = (long)(percentageOfCurrentStorageToKeepDuringTrimming * CalculateMaxDataCacheStorageSize());

            foreach (var dataCacheStorage in dataCacheStorages)
            {
                dataCacheStorage.UpdateMaxStorageSize(maxByteSizeOfCaches);
            }

            PerformGc(false);
        }

        /// <summary>
        /// Applies the full computed limit to every cache; DoUpdateMaxStorageSize calls it at the
        /// end of each refresh.
        /// </summary>
        private void UpdateDataCacheStorageSize()
        {
            long maxByteSizeOfCaches = CalculateMaxDataCacheStorageSize();

            foreach (var dataCacheStorage in dataCacheStorages)
            {
                dataCacheStorage.UpdateMaxStorageSize(maxByteSizeOfCaches);
            }
        }

        private void DoUpdateMaxStorageSize()
        {
            using (Timing.BeginBlock("DoUpdateMaxStorageSize"))
            {
                // This is expensive (like 300microseconds) so we don't want to do it often.
                if (privateMemorySize64 == 0)
                {
                    using (var process = Process.GetCurrentProcess())
                    {
                        privateMemorySize64 = process.PrivateMemorySize64;
                    }
                }
                // Headroom under the process cap, computed before SetPhysicalMemoryValues
                // recomputes maxProcessSize.
                long freeSpaceInMaxStorageSize = maxProcessSize - privateMemorySize64;
                // GetPhysicalAvailableMemory is expensive (like 9000 microseconds)
                // memoryStatus gets cleared at the end of the method
                if (memoryStatus == null)
                {
                    memoryStatus = CxxMemoryStatus.Current;
                }
                long freePhysicalMemory = 0;
                if (memoryStatus != null)
                {
                    SetPhysicalMemoryValues(memoryStatus);
                    // Budget = current storage plus the smaller of process headroom and physical
                    // memory above the free reserve. E.g. a 12 GB cap with 4 GB private (8 GB
                    // headroom), 6 GB available with a 3.2 GB reserve (2.8 GB), and 1 GB stored
                    // give 3.8 GB.
                    freePhysicalMemory = (long)(useInstalledRamForMaxProcessSize ? memoryStatus.TotalPhys : memoryStatus.AvailPhys);
                    long extendedCacheSize = freePhysicalMemory - minFreePhysicalMemory;
                    maxStorageSize = CurrentStorageSize + (Math.Min(freeSpaceInMaxStorageSize, extendedCacheSize));
                }

                // Clamped to at least 10,000,000 bytes and at most physical memory minus the
                // reserve.
                if (maxStorageSize < 10000000)
                {
                    maxStorageSize = 10000000;
                }
                else if (maxStorageSize > (long)physicalMemorySize - minFreePhysicalMemory)
                {
                    maxStorageSize = (long)physicalMemorySize - minFreePhysicalMemory;
                }
                if (TraceLogger.IsTraceEnabled(log))
                {
                    string logMessage = Localization.FormatInvariant("DataBlockStorage.DoUpdateMaxStorageSize, currentStorageSize = {0},  maxStorageSize = {1}, freePhysicalMemory = {2}, processSize = {3}",
                        CurrentStorageSize, maxStorageSize, freePhysicalMemory, privateMemorySize64);
                    TraceLogger.Trace(log, logMessage);
                }
                DataBlockStoragePerformanceCounters.DataBlockStorage.MaxCacheSizeUpdated(maxStorageSize);
                deltaBlocksAddedSinceLastUpdateOfMaxStorageSize = 0;

                // The first budget computed becomes the reference for the forced-GC rule in
                // DoTrimStorage.
                if (initialMaxStorageSize == -1)
                {
                    initialMaxStorageSize = maxStorageSize;
                }

                if (memoryStatus != null)
                {
                    HealthStatus.CurrentMemoryAvailableMb = (int)((float)memoryStatus.AvailPhys / 1048576.0f);
                    HealthStatus.PhysicalMemorySize = (long)memoryStatus.TotalPhys;
                    HealthStatus.CurrentMemoryAvailablePercentage = 100 - (int)memoryStatus.MemoryLoad;
                    // Available memory in parts per million of total, e.g. 4 GB available of 16 GB
                    // gives 250,000.
                    HealthStatus.CurrentMemoryAvailablePpm = (int)(1000000.0 * memoryStatus.AvailPhys / memoryStatus.TotalPhys);
                }

                var previousMemoryHealthStatus = MemoryHealthStatus;
                // The health level comes from private bytes as a percentage of the configured cap
                // if one exists, else from private bytes of maxProcessSize together with memory
                // load, else from memory load alone; GetNewLevel also receives the current level.
                if (HealthStatus.MaxProcessMemoryBytes > 0)
                {
                    MemoryHealthStatus = HealthStatus.GetNewLevel(HealthStatus.HealthStatusType.Memory,
                        (int)(100.0 * privateMemorySize64 / HealthStatus.MaxProcessMemoryBytes), memoryHealthStatus);

                }
                else if (HealthStatus.UseProcessSizeForHealthStatus)
                {
                    MemoryHealthStatus = HealthStatus.GetNewLevel(
                        HealthStatus.HealthStatusType.Memory,
                        (int)(100.0 * privateMemorySize64 / maxProcessSize),
                        (int)memoryStatus.MemoryLoad,
                        memoryHealthStatus);
                }
                else if (memoryStatus != null)
                {
                    MemoryHealthStatus = HealthStatus.GetNewLevel(HealthStatus.HealthStatusType.Memory, (int)memoryStatus.MemoryLoad, memoryHealthStatus);
                }
                if (previousMemoryHealthStatus != MemoryHealthStatus)
                {
                    log.Info(Localization.FormatInvariant(
                        "Health status {0}->{1}, MemoryLoadExhaustedLimit: {2}, MemoryLoadStrainedLimit {3}, useProcessSizeForExhausted={4}, currentValue={5}, processSizeShare={6:0.00}",
                        previousMemoryHealthStatus,
                        MemoryHealthStatus,
                        HealthStatus.FormatLimitSet(HealthStatus.ExhaustedMemoryLimitUpper, HealthStatus.ExhaustedMemoryLimitLower),
                        HealthStatus.FormatLimitSet(HealthStatus.StrainedMemoryLimitUpper, HealthStatus.StrainedMemoryLimitLower),
                        HealthStatus.UseProcessSizeForHealthStatus,
                        (int)memoryStatus.MemoryLoad,
                        (100.0 * privateMemorySize64 / maxProcessSize)));
                }

                // Clearing the cached readings makes the next call read them fresh.
                privateMemorySize64 = 0;
                memoryStatus = null;
                latestMemoryLoadUpdateTime = DateTime.UtcNow;

                // Cache limits are recomputed after every budget change.
                UpdateDataCacheStorageSize();
            }
        }

        /// <summary>
        /// Derives reserve and caps from total physical memory: 16 GB with a page-out limit of 80
        /// reserves 3.2 GB and gives a maxProcessSize of 12.8 GB, or 14.4 GB with
        /// UseProcessSizeForHealthStatus and a MaxProcessSizeLimit of 90.
        /// </summary>
        private void SetPhysicalMemoryValues(CxxMemoryStatus memoryStatus)
        {
            if (memoryStatus != null)
            {
                physicalMemorySize = memoryStatus.TotalPhys;
            }
            minFreePhysicalMemory = (long)((100ul - memoryLoadPageOutLimit) * (ulong)physicalMemorySize) / 100;
            if (HealthStatus.UseProcessSizeForHealthStatus)
            {
                maxProcessSize = HealthStatus.MaxProcessSizeLimit * (long)physicalMemorySize / 100;
            }
            else
            {
                maxProcessSize = (long)physicalMemorySize - minFreePhysicalMemory;
            }
            // Resets the budget to the process cap; DoUpdateMaxStorageSize overwrites it right
            // after its call here.
            maxStorageSize = maxProcessSize;
            // The return value is ignored; only the one-time reading and publishing of the cap to
            // HealthStatus matters here.
            ReadEnvironmentVariablesAndGetMaxProcessMemorySize();
        }

        private bool IsMemoryExhaustedInstance()
        {
            // Refreshes at most once per minMilliSecondsBetweenMemoryLoadUpdate and, unlike
            // UpdateMaxStorageSize, waits for the lock instead of skipping.
            if (DateTime.UtcNow.Subtract(latestMemoryLoadUpdateTime).TotalMilliseconds >= minMilliSecondsBetweenMemoryLoadUpdate)
            {
                lock (memoryStatusUpdaterObject)
                {
                    DoUpdateMaxStorageSize();
                }
            }
            // Exhausted or worse triggers a trim when any block is in memory; the returned level
            // includes any refresh that the trim performed.
            if ((long)memoryHealthStatus >= (long)HealthStatus.Status.Exhausted)
            {
                if (InMemoryItemCount > 0)
                {
                    if (log.IsInfoEnabled)
                    {
                        log.Info("DataBlockStorage.IsMemoryExhaustedInstance calling DataBlockStorage.TrimStorage");
                    }
                    TrimStorage();
                }
            }
            return (long)memoryHealthStatus >= (long)HealthStatus.Status.Exhausted;
        }

        private void UpdateMaxStorageSize()
        {
            if (dynamicStorageSize)
            {

                using (Timing.BeginBlock("UpdateMaxStorageSize"))
                {
                    // Skips the refresh when another thread is already doing it.
                    if (Monitor.TryEnter(memoryStatusUpdaterObject))
                    {
                        try
                        {
                            DoUpdateMaxStorageSize();
                        }
                        finally
                        {
                            Monitor.Exit(memoryStatusUpdaterObject);
                        }
                    }
                    // Also replaces the updater thread if it has ended.
                    StartMemoryStatusUpdaterThread();
                }
            }
        }

        private void NewPagingFiles()
        {
            //create a paging directory
            CreatePagingDirectory();
            fixedBlocksPageFileName = new string[blockSizes.Length];
            fixedBlocksPageFile = new Stream[blockSizes.Length];
            fixedBlocksPageFileLockObjects = new object[blockSizes.Length];
            for (var i = 0; i < blockSizes.Length; i++)
            {
                // Each name holds the file index and a short id from GetShortGuid, so files of
                // different instances get distinct names.
                fixedBlocksPageFileName[i] = Path.Combine(baseDirectory, "F" + i.ToString(new NumberFormatInfo()) + "_" + ProductConstants.GetShortGuid() + ".tmp");
            }

            largeBlocksPageFileName = Path.Combine(baseDirectory, "L_" + ProductConstants.GetShortGuid() + ".tmp");

            // canPage stays false until the last file is open; an early return leaves paging off,
            // with files already opened left open.
            canPage = false;
            for (var i = 0; i < blockSizes.Length; i++)
            {
                fixedBlocksPageFile[i] = CreatePageFile(fixedBlocksPageFileName[i]);
                if (fixedBlocksPageFile[i] == null)
                {
                    //we can not create or open the data file
                    return;
                }
                fixedBlocksPageFileLockObjects[i] = new object();
            }
            largeBlocksPageFile = CreatePageFile(largeBlocksPageFileName);
            if (largeBlocksPageFile == null)
            {
                //we can not create or open the data file
                return;
            }
            largeBlocksPageFileLockObject = new object();
            canPage = true;

            if (log.IsDebugEnabled)
            {
                for (var i = 0; i < blockSizes.Length; i++)
                {
                    log.Debug("Fixed size paging file[" + i + "]: " + fixedBlocksPageFileName[i]);
                }
                log.Debug("large size paging file: " + largeBlocksPageFileName);
            }
        }
        #endregion

        #region DataStorageList utility class
        /// <summary>
        /// Orders blocks for IO: by PageFileId, the large file (-1) first, then written slots by
        /// position in their file, then unwritten slots; blocks without a link go last.
        /// </summary>
        private class PagingInfoDiskComparer : IComparer<DataBlock>
        {
            public int Compare(DataBlock x, DataBlock y)
            {
                if (x == y)
                {
                    return 0;
                }

                DataStorageLink xDataStorageLink = x.DataStorageLinkItem;
                DataStorageLink yDataStorageLink = y.DataStorageLinkItem;
                if (xDataStorageLink == null && yDataStorageLink == null)
                {
                    return 0;
                }
                if (xDataStorageLink == null)
                {
                    return 1;
                }
                if (yDataStorageLink == null)
                {
                    return -1;
                }

                PagingInfo xPagingInfo = xDataStorageLink.PagingInfo;
                PagingInfo yPagingInfo = yDataStorageLink.PagingInfo;
                if (xPagingInfo.PageFileId < yPagingInfo.PageFileId)
                {
                    return -1;
                }
                if (xPagingInfo.PageFileId > yPagingInfo.PageFileId)
                {
                    return 1;
                }

                if (xPagingInfo.HasBeenPaged)
                {
                    if (yPagingInfo.HasBeenPaged)
                    {
                        if (xPagingInfo.StartPositionInFile < yPagingInfo.StartPositionInFile)
                        {
                            return -1;
                        }
                        return 1;
                    }
                    return -1;
                }
                if (yPagingInfo.HasBeenPaged)
                {
                    return 1;
                }
                return 0;
            }
        }

        #endregion

        #region Statistics
        /// <summary>
        /// Static front for Instance used for diagnostics; percentage properties convert between
        /// percent values and the 0 to 1 fractions the instance stores.
        /// </summary>
        internal sealed class DataBlockStorageStatistics
        {
            public static int TotalItemCount => Instance.TotalItemCount;
            public static int InMemoryNormalPriorityCount => Instance.InMemoryNormalPriorityCount;
            public static int InMemoryLowPriorityCount => Instance.InMemoryLowPriorityCount;
            public static int NonPageableCount => Instance.NonPageableCount;
            public static int InMemoryItemCount => Instance.InMemoryItemCount;
            public static int PagedOutBlocks => Instance.PagedOutItemCount;
            public static long MaxStorageSize => Instance.MaxStorageSize;
            /// <summary>
            /// Whole MiB left in the budget, never negative: a 1,500 MiB budget with 1,000 MiB
            /// stored gives 500.
            /// </summary>
            public static int AvailableMBytesBeforePageOut => Math.Max(0, (int)((MaxStorageSize - CurrentStorageSize) / (1024 * 1024)));
            public static long CurrentStorageSize => Instance.CurrentStorageSize;
            public static long InMemoryNormalPrioritySize => Instance.InMemoryNormalPrioritySize;
            public static long InMemoryLowPrioritySize => Instance.InMemoryLowPrioritySize;
            public static long NonPageableSize => Instance.NonPageableSize;
            public static long CurrentPageOutSize => Instance.CurrentPageOutSize;
            public static long TotalItemSize => Instance.TotalStorageSize;
            public static long MaxRAMSize
            {
                get { return Instance.MaxProcessSize; }
                set { Instance.MaxProcessSize = value; }
            }
            public static long PhysicalMemorySize => DataBlockStorage.PhysicalMemorySize;

            public static long MinFreePhysicalMemory
            {
                get { return Instance.MinFreePhysicalMemory; }
                set { Instance.MinFreePhysicalMemory = value; }
            }
            public static long AvailablePhysicalMemory => DataBlockStorage.AvailablePhysicalMemory;
            public static int PercentageOfCurrentStorageToPageOut
            {
                get
                {
                    // Paging out 30 percent means keeping 0.7; the getter turns 0.7 back into 30.
                    return (int)(100.0 * (1.0 - Instance.PercentageOfCurrentStorageToKeepDuringTrimming));
                }
                set
                {
                    Instance.PercentageOfCurrentStorageToKeepDuringTrimming = (100 - value) / 100.0;
                }
            }
            public static int LockedBlocksCount => Instance.LockedBlocksCount;

            public static long SizeOfPagedOutBlocks => Instance.CurrentPageOutSize;
            public static int MemoryStatusUpdaterTimeout
            {
                get { return Instance.MemoryStatusUpdaterTimeout; }
                set { Instance.MemoryStatusUpdaterTimeout = value; }
            }
            public static double MinPercentageOfStorageDedicatedToDataCacheStorage
            {
                // Percent outside, fraction inside: 15 here becomes 0.15 on the instance.
                get { return 100.0 * Instance.MinPercentageOfStorageDedicatedToDataCacheStorage; }
                set { Instance.MinPercentageOfStorageDedicatedToDataCacheStorage = value / 100.0; }
            }

            public static void ResetPagingTimer()
            {
            }
            public static void PageOutAllBlocks()
            {
                Instance.PageOutAllBlocks();
            }
            public static void PageInMaxBlocks()
            {
                Instance.PageInMaxBlocks();
            }
        }
        #endregion

        #region Stream Wrapper

        /// <summary>
        /// Wraps a page file with its own position and a logical length (end of the data written)
        /// kept apart from the physical length, which grows in large cluster-aligned steps. Seeking
        /// to End uses the logical length, so appends in PageOutObject land right after the last
        /// slot written.
        /// </summary>
        private class DataStorageStream : Stream
        {
            private long absPosition;
            /// <summary>
            /// Logical length: the highest position written so far.
            /// </summary>
            private long length;
            /// <summary>
            /// Physical file length as last set by ExtendStream or reached by writing; never below
            /// length.
            /// </summary>
            private long privateLength;
            private Stream stream;
            public DataStorageStream(Stream stream)
            {
                // Both lengths start at the file's current length, which is 0 for a freshly
                // created file.
                privateLength = length = stream.Length;
                absPosition = stream.Position;
                this.stream = stream;

                //cf MSDN documentation about FileStream
                GC.SuppressFinalize(stream);
            }

            public override bool CanRead => stream.CanRead;

            public override bool CanSeek => stream.CanSeek;

            public override bool CanWrite => stream.CanWrite;

            public override long Length => length;

            public override long Position
            {
                get => absPosition;
                set
                {
                    if (value != absPosition)
                    {
                        // Positions beyond the logical end are rejected, so a seek cannot move
                        // into the preallocated area.
                        if (value < 0 || value > length)
                        {
                            throw new IOException("set_Position out bounds.");
                        }
                        stream.Position = value;
                        absPosition = value;
                    }
                }
            }

            public override void Flush()
            {
                stream.Flush();
            }

            public override int Read([In, Out] byte[] array, int offset, int count)
            {
                // Reads stop at the logical end; bytes past it are only preallocation.
                if (count + absPosition > length)
                {
                    count = (int)(length - absPosition);
                }
                var _retNumRead = stream.Read(array, offset, count);
                absPosition += _retNumRead;
                return _retNumRead;
            }

            public override int ReadByte()
            {
                throw new NotSupportedException("ReadByte");
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                var _position = offset;
                if (origin == SeekOrigin.Current)
                {
                    _position += absPosition;
                }
                else if (origin == SeekOrigin.End)
                {
                    _position += length;
                }
                // Goes through Position, so the same bounds check applies to every seek.
                Position = _position;
                return Position;
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException("SetLength");
            }

            public override void Write(byte[] array, int offset, int count)
            {
                // Grows the physical file before a write would go past it.
                if (absPosition + count > privateLength)
                {
                    ExtendStream(count);
                }
                stream.Write(array, offset, count);
                absPosition += count;
                if (absPosition > length)
                {
                    length = absPosition;
                }
                if (length > privateLength)
                {
                    privateLength = length;
                }
            }

            public override void WriteByte(byte value)
            {
                throw new NotSupportedException("WriteByte");
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    var _str = stream;
                    _str?.Close();
                }
                finally
                {
                    stream = null;
                    base.Dispose(disposing);
                }
            }

            private void ExtendStream(int bytes)
            {
                // Grows by pageFileSizeIncrement, or further if the write needs more, rounded up
                // to whole clusters. E.g. with no increment, 4096-byte clusters, position 1000 and
                // a 405-byte write: 1405 rounds up to 4096.
                long desiredLength = privateLength + pageFileSizeIncrement;
                long minDesiredLength = absPosition + bytes;
                if (desiredLength < minDesiredLength)
                {
                    desiredLength = minDesiredLength;
                }
                var remainder = (int)(desiredLength % bytesPerCluster);
                if (remainder != 0)
                {
                    desiredLength += bytesPerCluster - remainder;
                }
                try
                {
                    stream.SetLength(desiredLength);
                    privateLength = desiredLength;
                }
                catch (IOException)
                {
                    // On IOException privateLength stays unchanged, so the next write past it
                    // tries to extend again; the pending write still goes ahead.
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handle returned by AddColumnBuildingContext; the disposed flag makes sure its column
        /// count comes off the total only once.
        /// </summary>
        private sealed class DataBlockStorageAnalysisContext : IDisposable
        {
            private bool disposed;
            private readonly int columnCount;
            public DataBlockStorageAnalysisContext(int columnCount)
            {
                this.columnCount = columnCount;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (disposing && !disposed)
                {
                    Instance.RemoveColumnBuildingContext(columnCount);
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Windows functions used by the storage.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Reads the cluster and sector sizes of the volume that holds rootPathName.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceW", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetDiskFreeSpace(string rootPathName, out uint sectorsPerCluster, out uint bytesPerSector, out uint numberOfFreeClusters, out uint totalNumberOfClusters);
        }
    }
}
