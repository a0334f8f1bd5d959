/*
 * Holds the category, counter and instance names that the diagnostics code compares and formats,
 * plus four preset counter lists written as text. Each preset entry is a category;counter;instance
 * triple joined by Separator, one per line and followed by a comma except the last, the same
 * layout Format builds without the comma. PerformanceCounterReader compares its counter name and
 * category against these constants with exact, case-sensitive string equality, and builds its Name
 * through Format. ProcessIsDxp chooses which host process text to look for from the operating
 * system flag it is given.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Internal.Diagnostics
{
    /// <summary>
    /// Keeps no state of its own: both methods depend only on their arguments and the constants
    /// here.
    /// </summary>
    internal static class CounterStrings
    {
        /// <summary>
        /// ProcessIsDxp looks for this text inside a process name only when its isWindows argument
        /// is true.
        /// </summary>
        internal const string WorkerHostProcessNamePattern = "Elteno.Dxp.Worker.Host";
        /// <summary>
        /// The text ProcessIsDxp looks for when isWindows is false; it is the general .NET host
        /// name rather than a worker-specific one.
        /// </summary>
        internal const string WorkerHostProcessLinux = "dotnet";
        /// <summary>
        /// The instance field of several DefaultCounters and DefaultDebugCounters entries holds
        /// this same text as literal characters, not through this constant, so a change here has to
        /// be made in those strings as well.
        /// </summary>
        internal const string WorkerPlaceholder = "worker";

        /// <summary>
        /// DefaultCounters lists this category with empty counter and instance fields, while
        /// DesktopCounters spells it out as literal text.
        /// </summary>
        internal const string NetCoreCategoryName = "System.Runtime";

        /// <summary>
        /// DefaultCounters reads only current-requests from this category, while
        /// DefaultDebugCounters lists it with empty counter and instance fields; both use literal
        /// text rather than this constant.
        /// </summary>
        internal const string NetCoreCategoryHttpName = "System.Net.Http";

        /// <summary>
        /// Appears again as literal text in DefaultDebugCounters, with empty counter and instance
        /// fields, and in no other preset.
        /// </summary>
        internal const string NetCoreCategorySocketsName = "System.Net.Sockets"; 

        // .net core watched counters
        internal const string GcHeapSize = "gc-heap-size";
        /// <summary>
        /// These names use the lowercase, hyphenated form of System.Runtime counters, unlike the
        /// spaced names of the Elteno and Windows categories, so comparisons against them must keep
        /// that exact spelling.
        /// </summary>
        internal const string CoreTimeInGc = "time-in-gc";
        internal const string CoreGcCommitted = "gc-committed";
        internal const string CoreWorkingSet = "working-set";
        
        /// <summary>
        /// This is a plain display name. The category itself is EltenoDataEngine.
        /// </summary>
        internal const string DataEngineName = "Data Engine";
        // Elteno categories
        internal const string EltenoWebplayer = "Elteno Webplayer";
        /// <summary>
        /// The only category name spliced by reference into DefaultDebugCounters and
        /// DesktopDebugCounters; the other category names appear there as literal text, so renaming
        /// one of those needs the presets edited by hand.
        /// </summary>
        internal const string EltenoAutomationServices = "Elteno Automation Services";
        /// <summary>
        /// DefaultCounters reads MemoryHealthStatus from this category.
        /// </summary>
        internal const string EltenoDataBlock = "Elteno Data Block Storage";
        internal const string EltenoDataCache = "Elteno Data Cache";
        internal const string EltenoDataAccess = "Elteno Data Access Cache";
        internal const string EltenoDataEngine = "Elteno Data Engine";
        /// <summary>
        /// This category holds MasterDocumentCount in DefaultCounters; DesktopCounters has no entry
        /// for it.
        /// </summary>
        internal const string CoreCategoryName = "Elteno Core";
        internal const string DataCategoryName = "Elteno Data";
        internal const string ThreadingCategoryName = "Elteno Threading";
        internal const string FilteringCategoryName = "Elteno Filtering";
        /// <summary>
        /// DefaultCounters and DesktopCounters read DisposeTrackerFinalized and the active dispose
        /// tracker count from this category.
        /// </summary>
        internal const string ApplicationCategoryName = "Elteno Application";
        internal const string VisualizationCategoryName = "Elteno Visualization";
        internal const string EltenoWebService = "Elteno Web Service";

        // Elteno counters Webplayer
        internal const string WpTotalProcTime = "Web Player total processor time";
        internal const string MaxImageRenderTime = "Max image render time";
        internal const string AccImageRenderTime = "Acc image render time";

        // Elteno counters Webservice
        internal const string ActiveRequests = "# web service requests active";
        internal const string FailedRequests = "# web service requests failed";
        internal const string StartedRequests = "# web service requests started";
        internal const string RetriedRequests = "# web service requests retries";
        internal const string WaitingTime = "web service total waiting time in ms";

        // Elteno counters data block
        internal const string SharedNodesCount = "# shared Nodes";

        // Elteno counters Automationservices
        internal const string TotalJobsStarted = "Acc total jobs started";
        internal const string TotalJobsFinished = "Acc total jobs finished";
        internal const string SuccessfulJobs = "Acc # successful jobs";
        internal const string FailedJobs = "Acc # failed jobs";
        internal const string CanceledJobs = "Acc # canceled jobs";
        internal const string ActiveJobs = "# active jobs";
        /// <summary>
        /// Paired with AsCapacitySlots. No automation services counter is listed on its own in any
        /// preset; only the whole category appears, in the two debug lists.
        /// </summary>
        internal const string AsAvailableSlots = "# available automation services slots";
        internal const string AsCapacitySlots = "Automation services slots capacity";

        // Elteno counters Websocket
        internal const string MaxWebSocketQueueLength = "Websocket queue length (max)";
        internal const string MinWebSocketQueueLength = "Websocket queue length (min)";
        internal const string TotalWebSocketQueueLength = "Websocket queue length (total)";

        // Elteno counters Webplayer
        internal const string AnalysesUnderScheduledUpdates = "# analyses under scheduled updates control";
        internal const string AnalysesCurrentlyLoadingByScheduledUpdates = "# analyses currently loading by scheduled updates";
        internal const string CachedDocuments = "# cached documents";
        internal const string OpenDocuments = "# open documents";
        internal const string ImageRenderCount = "# image render executions";
        internal const string RunningServiceInstances = "# running service instances";

        internal const string CurrentMaxNumberOfThreadPoolThreads = "Current max # thread pool threads";
        internal const string LiveWorkItems = "# live WorkItems";
        /// <summary>
        /// DefaultCounters and DesktopCounters read this counter and the next one from the Elteno
        /// Application category.
        /// </summary>
        internal const string DisposeTrackerFinalized = "# dispose tracker finalizations";
        internal const string DisposeTracker = "# active dispose trackers";
        /// <summary>
        /// Counters from this point down to the threading block are published under several Elteno
        /// categories. The default set, for example, reads "# Master documents" from Elteno Core.
        /// </summary>
        internal const string MasterDocumentCount = "# Master documents";
        /// <summary>
        /// DefaultCounters reads this from Elteno Webplayer; it has no DesktopCounters entry.
        /// </summary>
        internal const string WebPlayerUptimeSeconds = "Web Player Uptime sec";

        // Elteno counters threading
        internal const string ThreadPoolQueueLength = "thread pool queue length";
        /// <summary>
        /// Counters with the DotNet prefix sit beside the Elteno pool counters of the same meaning,
        /// for example ThreadPoolQueueLength and DotNetThreadPoolQueueLength. From this block
        /// DefaultCounters reads only queue age, queue length, active threads and threads, all from
        /// Elteno Threading.
        /// </summary>
        internal const string DotNetThreadPoolQueueLength = "DotNet thread pool queue length";
        internal const string ThreadPoolFreeQueueLength = "thread pool queue free length";
        internal const string ThreadPoolActiveThreads = "# active threads in thread pool";
        internal const string ThreadPoolQueueProcessed = "# thread pool queue items processed";
        internal const string ThreadPoolIdleThreads = "# idle threads in thread pool";
        internal const string ThreadPoolThreads = "# threads in thread pool";
        internal const string DotNetThreadPoolActiveThreads = "# DotNet thread pool active threads";
        internal const string DotNetThreadPoolQueueProcessed = "# DotNet thread pool queue items processed";
        internal const string DotNetThreadPoolIdleThreads = "# DotNet thread pool idle threads";
        internal const string DotNetThreadPoolMinThreads = "# DotNet thread pool min threads";
        internal const string DotNetThreadPoolThreads = "# DotNet thread pool threads";
        internal const string DotNetThreadPoolNoProgressMs = "DotNet thread pool ms without progress";
        internal const string ThreadPoolQueueAge = "thread pool queue age in ms";
        internal const string ThreadPoolNoProgressMs = "thread pool ms without progress";

        // CPU health status (Elteno Webplayer)
        internal const string AccOpenDocuments = "Acc # open documents";
        /// <summary>
        /// For the Elteno Webplayer category, the reader divides this value by 10000 before
        /// returning it.
        /// </summary>
        internal const string WebPlayerCpuPercentageAverage = "Web Player average processor %";
        /// <summary>
        /// DefaultCounters reads this counter from Elteno Data Block Storage, not from Elteno
        /// Webplayer like the two health-status counters that follow.
        /// </summary>
        internal const string MemoryHealthStatus = "Web Player memory health status";
        internal const string WebPlayerCpuHealthStatus = "Web Player processor health status";
        internal const string WebPlayerHealthStatus = "Web Player health status";
        /// <summary>
        /// DefaultCounters reads this and WpConcurrentUsers from Elteno Webplayer.
        /// </summary>
        internal const string WpWorkingSetSize = "Web Player MB Working Set Size";
        internal const string WpConcurrentUsers = "# concurrent users";
        internal const string WpQueryCache = "Query Cache Memory";
        /// <summary>
        /// DefaultCounters and DesktopCounters read this counter, WpPagedInBytes, WpNoQueries and
        /// WpFinishedQueries from Elteno Data Engine.
        /// </summary>
        internal const string WpPagedOutBytes = "paged out bytes";
        internal const string WpPagedInBytes = "paged in bytes";
        internal const string WpNoQueries = "no queries";
        internal const string WpFinishedQueries = "acc num queries finished";

        internal const string AccumulatedAjaxQueryForChanges = "Acc # Ajax.queryForChanges calls";
        internal const string SnapshotActiveCount = "# active snapshots";
        internal const string BookmarkApplications = "# bookmark applications";
        internal const string MapChartRenderCount = "# map chart rendering";
        /// <summary>
        /// PerformanceCounterReader turns a value into a per-second rate only when the producer's
        /// Type is RatePerSecond. A /sec ending in the name has no effect on how the value is
        /// computed.
        /// </summary>
        internal const string VisualizationRenderCountPerSecond = "# visualization renderings/sec";
        internal const string CanvasWebViewAbortedRenderings = "# canvas web view renderings that were aborted";
        internal const string AjaxQueryForChangesPerSecond = "# Ajax.queryForChanges calls/sec";
        internal const string WpSuAvailableSlots = "# available scheduled updates slots";
        internal const string WpSuSlotsCapacity = "Scheduled updates slots capacity";

        // CPU health status (Node Manager)
        internal const string NodeCpuPercentageAverage = "Total average processor %";
        /// <summary>
        /// DefaultCounters reads this counter, NodeAvailableTempDisk and NodeCpuPercentageAverage
        /// from Elteno Webplayer. With that category, the reader also divides
        /// NodeCpuPercentageAverage by 10000.
        /// </summary>
        internal const string NodeAvailableMemoryPercentage = "Available memory %";
        internal const string NodeAvailableMemoryPpm = "Available memory PPM";
        internal const string NodeAvailableMemoryMb = "Available MB memory";
        internal const string NodeAvailableTempDisk = "available temp disk space";
        internal const string NodeUsedTempDisk = "disk in use by temp folder";
        internal const string NodeUsedLogDisk = "disk in use by log folder";
        internal const string NodeUsedDisk = "disk in use by application folder";

        /// <summary>
        /// Written in the hyphenated System.Runtime style like GcHeapSize, unlike the three call
        /// counters below it.
        /// </summary>
        internal const string GcFragmentation = "gc-fragmentation";
        internal const string MallocTrimCalled = "# malloc_trim called";
        internal const string BlockingGcCalled = "# blocking GC(2) called";
        internal const string NonBlockingGcCalled = "# non-blocking GC(2) called";

        /// <summary>
        /// Used by Format and spliced into some preset lines. Changing it changes the names Format
        /// builds and those spliced lines. The semicolons typed directly into the rest of the
        /// presets would stay as they are, so the two would no longer agree.
        /// </summary>
        internal const string Separator = ";";
        /// <summary>
        /// Instance name for the summed instance of Windows multi-instance categories. The presets
        /// write it as literal text, as in "Processor;% Processor Time;_Total".
        /// </summary>
        internal const string Total = "_Total";

        // Windows performance counters
        internal const string WinProcess = "Process";
        internal const string WinMemory = "Memory";
        internal const string WinProcessor = "Processor";
        /// <summary>
        /// Together with WinProcessor and Total, this gives the machine-wide processor entry found
        /// in both DefaultCounters and DesktopCounters.
        /// </summary>
        internal const string WinProcTime = "% Processor Time";

        /// <summary>
        /// The presets read these categories for either the worker or Elteno.Dxp instance, or for
        /// the _Global_ instance.
        /// </summary>
        internal const string NetClrMemory = ".NET CLR Memory";
        internal const string NetClrExceptions = ".NET CLR Exceptions";
        internal const string NetClrLocksAndThreads = ".NET CLR LocksAndThreads";

        internal const string PhysicalDisk = "PhysicalDisk";
        /// <summary>
        /// DefaultDebugCounters lists both Network Interface and Network Interface(*) with Bytes
        /// Total/sec, the counter that BytesPerSecond names.
        /// </summary>
        internal const string NetworkInterface = "Network Interface";

        /// <summary>
        /// Counters of the .NET CLR Memory category. Each also appears as literal text in
        /// DefaultCounters with the worker instance, and NetBytesInAllHeaps once more with
        /// _Global_.
        /// </summary>
        internal const string NetInducedGc = "# Induced GC";
        internal const string NetBytesInAllHeaps = "# Bytes in all Heaps";
        internal const string NetTimeInGc = "% Time in GC";

        /// <summary>
        /// DefaultDebugCounters reads this PhysicalDisk counter for the _Total instance.
        /// </summary>
        internal const string AvgDiskQueue = "Avg. Disk Queue Length";
        internal const string BytesPerSecond = "Bytes Total/sec";
        internal const string PrivateBytes = "Private Bytes";
        /// <summary>
        /// This and PercCommittedBytesInUse belong to the Memory category and appear in
        /// DefaultCounters with an empty instance field.
        /// </summary>
        internal const string AvailableBytes = "Available Bytes";
        internal const string PercCommittedBytesInUse = "% Committed Bytes In Use";
        internal const string WpNetworkBytesPerSecond = "Network bytes/sec";

        // "WebSocket reconnect" counters
        internal const string WebSocketReconnectWebControlInvalidate = "# WebSocket reconnect web control tree invalidate";

        // Optional .NET counters
        internal const string LohsString = "Large Object Heap size";
        /// <summary>
        /// With LohsString, this is a .NET CLR Memory counter that DefaultCounters reads for the
        /// worker instance and DesktopCounters reads for Elteno.Dxp.
        /// </summary>
        internal const string Gen2HeapSize = "Gen 2 heap size";

        /// <summary>
        /// Begins with a line break. Only the first System.Runtime line is built from Separator,
        /// giving "System.Runtime;;," with empty counter and instance fields; every other line is
        /// literal text. Most Elteno entries leave the instance empty, CLR memory entries name
        /// worker or _Global_, and processor entries name _Total. The last entry, "Elteno Data
        /// Engine;query cache memory;", has no trailing comma.
        /// </summary>
        internal const string DefaultCounters =
            "\r\n" +
        @"System.Runtime;"+Separator+",\r\n"+
@"System.Net.Http;current-requests;,
TCPv4;Connections Established;,
TCPv4;Connection Failures;,
.NET CLR LocksAndThreads;Contention Rate / sec;worker,
.NET CLR Memory;# Bytes in all Heaps;worker,
.NET CLR Memory;# Bytes in all Heaps;_Global_,
.NET CLR Memory;# Total committed Bytes;_Global_,
.NET CLR Memory;Large Object Heap size;worker,
.NET CLR Memory;Gen 2 heap size;worker,
.NET CLR Memory;% Time in GC;worker,
.NET CLR Memory;# Induced GC;worker,
.NET CLR Memory;# GC Handles;worker,
.NET CLR Memory;# of Pinned Objects;worker,
Memory;Available Bytes;,
Memory;Committed Bytes;,
Memory;Commit Limit;,
Memory;% Committed Bytes In Use;,
Process;Private bytes;worker,
Processor;% Processor Time;_Total,
Processor;% Privileged Time;_Total,
Elteno Application;# dispose tracker finalizations;,
Elteno Application;# Active dispose trackers;,
Elteno Core;# Master documents;,
Elteno Data Block Storage;Web Player memory health status;,
Elteno Web Service;# web service requests active;,
Elteno Web Service;# web service requests started;,
Elteno Web Service;# web service requests failed;,
Elteno Web Service;web service total waiting time in ms;,
Elteno Threading;thread pool queue age in ms;,
Elteno Threading;thread pool queue length;,
Elteno Threading;# active threads in thread pool;,
Elteno Threading;# threads in thread pool;,
Elteno Webplayer;# concurrent users;,
Elteno Webplayer;# open documents;,
Elteno Webplayer;# analyses currently loading by scheduled updates;,
Elteno Webplayer;Acc # open documents;,
Elteno Webplayer;# cached documents;,
Elteno Webplayer;Web Player Uptime sec;,
Elteno Webplayer;Web Player MB Working Set Size;,
Elteno Webplayer;# analyses under scheduled updates control;,
Elteno Webplayer;Max image render time;,
Elteno Webplayer;Web Player processor health status;,
Elteno Webplayer;Web Player health status;,
Elteno Webplayer;Acc image render time;,
Elteno Webplayer;# Image render executions;,
Elteno Webplayer;available temp disk space;,
Elteno Webplayer;Total average processor %;,
Elteno Webplayer;Web Player average processor %;,
Elteno Webplayer;Available memory %;,
Elteno Data Engine;acc num queries finished;,
Elteno Data Engine;no queries;,
Elteno Data Engine;no >1min queries;,
Elteno Data Engine;no >1hr queries;,
Elteno Data Engine;column count;,
Elteno Data Engine;table count;,
Elteno Data Engine;system allocated;,
Elteno Data Engine;paged in bytes;,
Elteno Data Engine;paged out bytes;,
Elteno Data Engine;query cache memory;";

        /// <summary>
        /// Most lines here give a category with an empty counter field. Elteno lines are built as
        /// name, ";", Separator and ",\r\n", giving for example "Elteno Threading;;,". The Windows
        /// lines near the end name single counters, such as the PhysicalDisk ones read for _Total.
        /// The list ends with "System;;" and no comma.
        /// </summary>
        internal const string DefaultDebugCounters =
            @"
System.Net.Http;;,
System.Net.Sockets;;,
"+EltenoAutomationServices+";"+Separator+",\r\n"+
"Elteno Web Service;"+Separator+",\r\n"+
"Elteno Data Access Cache;"+Separator+",\r\n"+
"Elteno Data Engine;"+Separator+",\r\n"+
"Elteno Data Block Storage;"+Separator+",\r\n"+
"Elteno Threading;"+Separator+",\r\n"+
"Elteno Data;"+Separator+",\r\n"+
"Elteno Filtering;"+Separator+",\r\n"+
"Elteno Webplayer;"+Separator+",\r\n"+
"Elteno Application;"+Separator+",\r\n"+
"Elteno Core;"+Separator+",\r\n"+
"Elteno Data Cache;"+Separator+",\r\n"+
"Elteno Visualization;"+Separator+",\r\n"+
@".NET CLR Exceptions;;_Global_,
.NET CLR Exceptions;;worker,
.NET CLR LocksAndThreads;;_Global_,
.NET CLR LocksAndThreads;;worker,
.NET CLR Memory;;_Global_,
.NET CLR Memory;;worker,
LogicalDisk;Free Megabytes;,
Memory;Pages/sec;,
Network Interface;Bytes Total/sec;,
Network Interface(*);Bytes Total/sec;,
PhysicalDisk;% Disk Time;_Total,
PhysicalDisk;Avg. Disk Queue Length;_Total,
PhysicalDisk;% Disk Read Time;_Total,
PhysicalDisk;% Disk Write Time;_Total,
PhysicalDisk;Current Disk Queue Length;_Total,
Process;;worker,
System;;";

        /// <summary>
        /// This is the desktop equivalent of DefaultCounters. The instance is the client process
        /// "Elteno.Dxp" instead of the "worker" placeholder.
        /// </summary>
        internal const string DesktopCounters =
            "\r\n" +
     @"System.Runtime;;,
TCPv4;Connections Established;,
TCPv4;Connection Failures;,
.NET CLR LocksAndThreads;Contention Rate / sec;Elteno.Dxp,
.NET CLR Memory;# Bytes in all Heaps;Elteno.Dxp,
.NET CLR Memory;# Bytes in all Heaps;_Global_,
.NET CLR Memory;# Total committed Bytes;_Global_,
.NET CLR Memory;Large Object Heap size;Elteno.Dxp,
.NET CLR Memory;Gen 2 heap size;Elteno.Dxp,
.NET CLR Memory;% Time in GC;Elteno.Dxp,
.NET CLR Memory;# Induced GC;Elteno.Dxp,
.NET CLR Memory;# GC Handles;Elteno.Dxp,
.NET CLR Memory;# of Pinned Objects;Elteno.Dxp,
Memory;Available Bytes;,
Memory;Committed Bytes;,
Memory;Commit Limit;,
Memory;% Committed Bytes In Use;,
Process;Private bytes;Elteno.Dxp,
Processor;% Processor Time;_Total,
Processor;% Privileged Time;_Total,
Elteno Application;# dispose tracker finalizations;,
Elteno Application;# Active dispose trackers;,
Elteno Web Service;# web service requests active;,
Elteno Web Service;# web service requests started;,
Elteno Web Service;# web service requests failed;,
Elteno Web Service;web service total waiting time in ms;,
Elteno Data Engine;acc num queries finished;,
Elteno Data Engine;no queries;,
Elteno Data Engine;no > 1min queries;,
Elteno Data Engine;no > 1hr queries;,
Elteno Data Engine;column count;,
Elteno Data Engine;table count;,
Elteno Data Engine;system allocated;,
Elteno Data Engine;paged in bytes;,
Elteno Data Engine;paged out bytes;,
Elteno Data Engine;query cache memory;";

        /// <summary>
        /// This is the desktop equivalent of DefaultDebugCounters, with whole categories read for
        /// the "Elteno.Dxp" process.
        /// </summary>
        internal const string DesktopDebugCounters =
            @"
" + EltenoAutomationServices + ";" + Separator + ",\r\n" +
     @"Elteno Web Service;;,
Elteno Data Access Cache;;,
Elteno Data Engine;;,
Elteno Data Block Storage;;,
Elteno Threading;;,
Elteno Data;;,
Elteno Filtering;;,
Elteno Application;;,
Elteno Core;;,
Elteno Data Cache;;,
Elteno Visualization;;,
.NET CLR Exceptions;;_Global_,
.NET CLR Exceptions;;Elteno.Dxp,
.NET CLR LocksAndThreads;;_Global_,
.NET CLR LocksAndThreads;;Elteno.Dxp,
.NET CLR Memory;;Elteno.Dxp,
LogicalDisk;Free Megabytes;C:,
LogicalDisk;Free Megabytes;_Total,
Memory;Pages / sec;,
Network Interface;Bytes Total/ sec;,
Network Interface(*);Bytes Total/ sec;,
PhysicalDisk;% Disk Time;_Total,
PhysicalDisk;Avg.Disk Queue Length;_Total,
PhysicalDisk;% Disk Read Time;_Total,
PhysicalDisk;% Disk Write Time;_Total,
PhysicalDisk;Current Disk Queue Length;_Total,
Process;;Elteno.Dxp,
System;;";

        /// <summary>
        /// Joins the three fields with Separator. Without an instance the result still ends in
        /// Separator: Format("Memory", "Available Bytes") gives "Memory;Available Bytes;".
        /// PerformanceCounterReader.Name is built this way, so reader names follow the preset entry
        /// layout without the comma.
        /// </summary>
        internal static string Format(string category, string counter, string instance = null)
        {
            // A null instance and an empty instance give identical text, so a caller cannot tell
            // them apart from the result.
            if (instance == null)
                return category + Separator + counter + Separator;
            // For example, Format("Processor", "% Processor Time", Total) gives "Processor;%
            // Processor Time;_Total".
            return category + Separator + counter + Separator + instance;
        }

        /// <summary>
        /// Passes name to ContainsOrdinal with WorkerHostProcessNamePattern when isWindows is true
        /// and WorkerHostProcessLinux otherwise. On Windows a name holding "Elteno.Dxp.Worker.Host"
        /// matches. On other systems the test is for "dotnet" alone.
        /// </summary>
        internal static bool ProcessIsDxp(string name, bool isWindows)
        {
            return name.ContainsOrdinal(isWindows ? WorkerHostProcessNamePattern : WorkerHostProcessLinux);
        }
    }
}
