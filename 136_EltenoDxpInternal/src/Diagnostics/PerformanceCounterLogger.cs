/*
 * Turns "category;counter;instance" spec strings into PerformanceCounterReader lists and runs a
 * background loop that samples them at clock-aligned intervals. Each sampled value goes to
 * WebLogger.PerformanceCounterLog, and the latest set is exposed as LatestCounterValues.
 * FindReaders is the shared path: it matches a spec against
 * PerformanceCounterValueProducer.Counters first, and only when none match does it search the
 * operating-system categories cached by CacheListOfCategoriesIfNeeded. StartLogging builds the
 * readers and filters them by ClientType. It then rebuilds them when the CLR or process instance
 * changes, drops readers that keep failing, and can read Process counters in one WMI query. WCF
 * service counters come from a separate WMI query, and optional side threads time sleep overshoot
 * and finalizer waits.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Elteno.Dxp.Internal.Threading;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal static class PerformanceCounterLogger
    {
        /// <summary>
        /// Guards the check-and-build of the category cache in CacheListOfCategoriesIfNeeded and
        /// its reset in ResetPerformanceCounterCategoryCache. Two threads therefore never build the
        /// map at the same time, and a reset can't interleave with a build.
        /// </summary>
        private static readonly object listOfCategoriesLock = new object();

        /// <summary>
        /// Spec strings built by CounterStrings.Format from category, counter name and instance.
        /// They serve both as keys into CounterIds and as input that FindReaders splits on ';' into
        /// exactly three parts. The instance "worker" is resolved by FindReaders to the current
        /// .NET CLR or Process instance, "_Total" is matched literally against a category's
        /// instances, and null is handed to CounterStrings.Format as given.
        /// </summary>
        private static readonly string PrivateBytes = CounterStrings.Format("Process", "Private Bytes", "worker");
        private static readonly string AvailableBytes = CounterStrings.Format("Memory", "Available Bytes", null);
        private static readonly string CommittedBytes = CounterStrings.Format("Memory", "Committed Bytes", null);
        private static readonly string PercentCommittedBytesInUse = CounterStrings.Format("Memory", "% Committed Bytes In Use", null);
        private static readonly string CurrentCpu = CounterStrings.Format("Processor", "% Processor Time", "_Total");
        private static readonly string WpCurrentCpu = CounterStrings.Format("Process", "% Processor Time", "worker");
        private static readonly string WpLiveWorkItems = CounterStrings.Format("Elteno Threading", "# live WorkItems", null);
        private static readonly string WpMasterDocuments = CounterStrings.Format("Elteno Core", "# Master documents", null);
        private static readonly string WpDisposeTrackerFinalizations = CounterStrings.Format("Elteno Application", "# dispose tracker finalizations", null);
        private static readonly string PrivilegedTime = CounterStrings.Format("Processor", "% Privileged Time", "_Total");
        private static readonly string InducedGcProcess = CounterStrings.Format(".NET CLR Memory", "# Induced GC", "worker");
        private static readonly string BytesInAllHeapsProcess = CounterStrings.Format(".NET CLR Memory", "# Bytes in all Heaps", "worker");
        private static readonly string GcHeapSizeNetCore = CounterStrings.Format("System.Runtime", "gc-heap-size", null);
        private static readonly string BytesInLohProcess = CounterStrings.Format(".NET CLR Memory", "Large Object Heap size", "worker");
        private static readonly string BytesInGen2Process = CounterStrings.Format(".NET CLR Memory", "Gen 2 heap size", "worker");
        private static readonly string WpMbWorkingSetSize = CounterStrings.Format("Elteno Webplayer", "Web Player MB Working Set Size", null);
        private static readonly string WpCpuTime = CounterStrings.Format("Elteno Webplayer", "Web Player total processor time", null);
        private static readonly string WpCachedDocs = CounterStrings.Format("Elteno Webplayer", "# cached documents", null);
        private static readonly string WpOpenDocs = CounterStrings.Format("Elteno Webplayer", "# open documents", null);
        private static readonly string WpSuAvailableSlots = CounterStrings.Format("Elteno Webplayer", "# available scheduled updates slots", null);
        private static readonly string AsAvailableSlots = CounterStrings.Format("Elteno Automation Services", "# available automation services slots", null);
        private static readonly string AsCapacitySlots = CounterStrings.Format("Elteno Automation Services", "Automation services slots capacity", null);
        private static readonly string WpUsers = CounterStrings.Format("Elteno Webplayer", "# concurrent users", null);
        private static readonly string WpContentionRate = CounterStrings.Format(".NET CLR LocksAndThreads", "Contention Rate / sec", "worker");
        private static readonly string ImageRenderExecs = CounterStrings.Format("Elteno Webplayer", "# Image render executions", null);
        private static readonly string WpDataSystemAllocated = CounterStrings.Format("Elteno Data Engine", "system allocated", null);
        private static readonly string WpDataQueries = CounterStrings.Format("Elteno Data Engine", "acc num queries finished", null);
        private static readonly string WpDataQueryCache = CounterStrings.Format("Elteno Data Engine", "Query Cache Memory", null);
        private static readonly string WpDataPagedOut = CounterStrings.Format("Elteno Data Engine", "paged out bytes", null);
        private static readonly string WpDataPagedIn = CounterStrings.Format("Elteno Data Engine", "paged in bytes", null);
        private static readonly string WpDataNoQueries = CounterStrings.Format("Elteno Data Engine", "no queries", null);
        private static readonly string WpUptime = CounterStrings.Format("Elteno Webplayer", "Web Player Uptime sec", null);
        private static readonly string WpRunningServiceInstances = CounterStrings.Format("Elteno Webplayer", "# running service instances", null);
        private static readonly string ThreadpoolQueueLength = CounterStrings.Format("Elteno Threading", "thread pool queue length", null);
        private static readonly string ThreadpoolQueueProcessed = CounterStrings.Format("Elteno Threading", "# thread pool queue items processed", null);
        private static readonly string ThreadpoolActive = CounterStrings.Format("Elteno Threading", "# active threads in thread pool", null);
        private static readonly string DotNetThreadPoolActiveThreads = CounterStrings.Format("Elteno Threading", "# DotNet thread pool active threads", null);
        private static readonly string DotNetThreadPoolMinThreads = CounterStrings.Format("Elteno Threading", "# DotNet thread pool min threads", null);
        private static readonly string ThreadpoolIdle = CounterStrings.Format("Elteno Threading", "# idle threads in thread pool", null);
        private static readonly string WpProcessorTimePpmAverage = CounterStrings.Format("Elteno Webplayer", "Web Player average processor %", null);
        private static readonly string MemoryHealthStatus = CounterStrings.Format("Elteno Data Block Storage", "Web Player memory health status", null);
        private static readonly string CpuHealthStatus = CounterStrings.Format("Elteno Webplayer", "Web Player processor health status", null);
        private static readonly string HealthStatus = CounterStrings.Format("Elteno Webplayer", "Web Player health status", null);
        private static readonly string SharedNodes = CounterStrings.Format("Elteno Core", "# shared Nodes", null);
        private static readonly string TimeInGc = CounterStrings.Format(".NET CLR Memory", "% Time in GC", "worker");
        private static readonly string CoreTimeInGc = CounterStrings.Format("System.Runtime", "time-in-gc", "worker");
        private static readonly string CoreGcFragmentation = CounterStrings.Format("System.Runtime", "gc-fragmentation", null);
        private static readonly string AnalysesUnderScheduledUpdates = CounterStrings.Format("Elteno Webplayer", "# analyses under scheduled updates control", null);
        private static readonly string AvgDiskQueue = CounterStrings.Format("PhysicalDisk", "Avg. Disk Queue Length", "_Total");
        private static readonly string BytesPerSecond = CounterStrings.Format("Network Interface", "Bytes Total/sec", null);
        private static readonly string WebBytesPerSecond = CounterStrings.Format("Elteno Webplayer", "Network bytes/sec", null);
        private static readonly string NodeAvailableMemoryPercentage = CounterStrings.Format("Elteno Webplayer", "Available memory %", null);
        private static readonly string NodeProcessorTimeAverage = CounterStrings.Format("Elteno Webplayer", "Total average processor %", null);
        private static readonly string NodeAvailableTempDisk = CounterStrings.Format("Elteno Webplayer", "available temp disk space", null);

        private static readonly string ThreadPoolQueueAgeCounter = CounterStrings.Format("Elteno Threading", "thread pool queue age in ms", null);
        private static readonly string AccOpenDocumentsCounter = CounterStrings.Format("Elteno Webplayer", "Acc # open documents", null);
        private static readonly string MaxImageRenderTimeCounter = CounterStrings.Format("Elteno Webplayer", "Max image render time", null);
        private static readonly string AccImageRenderTimeCounter = CounterStrings.Format("Elteno Webplayer", "Acc image render time", null);
        private static readonly string ActiveRequestsCounter = CounterStrings.Format("Elteno Web Service", "# web service requests active", null);
        private static readonly string StartedRequestsCounter = CounterStrings.Format("Elteno Web Service", "# web service requests started", null);
        private static readonly string FailedRequestsCounter = CounterStrings.Format("Elteno Web Service", "# web service requests failed", null);
        private static readonly string WaitingTimeCounter = CounterStrings.Format("Elteno Web Service", "web service total waiting time in ms", null);
        /// <summary>
        /// Gives each spec a stable numeric id, which GetCounterId hands to each
        /// PerformanceCounterReader; a spec not listed gets 0. Keys are the exact spec strings,
        /// compared case-sensitively. Ids 50 and 54 to 62 are not assigned. Several specs declared
        /// above, such as AsCapacitySlots, the two DotNet thread-pool specs and the System.Runtime
        /// ones, have no entry and so get 0.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> CounterIds = new ConcurrentDictionary<string, int>(new Dictionary<string, int>
        {
            // ids up to 30, should be reserved for webplayers sake, since we don't want to change them
            { WpCachedDocs, 1 },
            { WpOpenDocs, 2 },
            { WpUptime, 3 },
            { AvailableBytes, 4 },
            { NodeAvailableTempDisk, 5 },
            { PrivateBytes, 6 },
            { MemoryHealthStatus, 7 },
            { CpuHealthStatus, 8 },
            { BytesPerSecond, 9 },
            { AvgDiskQueue, 10 },
            { CurrentCpu, 11 },
            { PrivilegedTime, 12 },
            { ThreadPoolQueueAgeCounter, 13 },
            { CommittedBytes, 14 },
            { WpDataSystemAllocated, 15 },
            { WpDataQueries, 16 },
            { WpDataNoQueries, 17 },
            { WpDataPagedOut, 18 },
            { WpDataPagedIn, 19 },
            { WpDataQueryCache, 20 },
            { ThreadpoolActive, 21 },
            { ThreadpoolIdle, 22 },
            { WpLiveWorkItems, 23 },
            { AccOpenDocumentsCounter, 24 },
            { WpUsers, 25 },
            { WpMbWorkingSetSize, 26 },
            { WpCpuTime, 27 },
            { ImageRenderExecs, 28 },
            { MaxImageRenderTimeCounter, 29 },
            { AccImageRenderTimeCounter, 30 },

            // user action counters reserved, id up to 40
            { ActiveRequestsCounter, 31 },
            { StartedRequestsCounter, 32 },
            { FailedRequestsCounter, 33 },
            { WaitingTimeCounter, 34 },
            { WpContentionRate, 35 },
            { BytesInAllHeapsProcess, 36 },
            { BytesInLohProcess, 37 },
            { BytesInGen2Process, 38 },
            { TimeInGc, 39 },
            { InducedGcProcess, 40 },

            { WpCurrentCpu, 41 },
            { NodeAvailableMemoryPercentage, 42 },
            { SharedNodes, 43 },
            { ThreadpoolQueueLength, 44 },
            { ThreadpoolQueueProcessed, 45 },
            { NodeProcessorTimeAverage, 46 },
            { WpProcessorTimePpmAverage, 47 },
            { WebBytesPerSecond, 48 },
            { AnalysesUnderScheduledUpdates, 49 },
            { WpRunningServiceInstances, 51 },
            { WpMasterDocuments, 52 },
            { WpDisposeTrackerFinalizations, 53 },
            { HealthStatus, 63 },
            { WpSuAvailableSlots, 64 },
            { AsAvailableSlots, 65 },
            { PercentCommittedBytesInUse, 66 }
        });

        /// <summary>
        /// Matches one spec part against a real name. When wildcards are enabled, an empty spec
        /// part matches anything; otherwise the two strings must be equal under ordinal comparison
        /// ignoring case. For example, Smatch("", "Process", true) is true, Smatch("", "Process",
        /// false) is false, and Smatch("process", "Process", false) is true. s1 must not be null,
        /// since its Length is read first.
        /// </summary>
        private static bool Smatch(string s1, string s2, bool wildCardsEnabled)
        {
            return (s1.Length == 0 && wildCardsEnabled) || string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Specs looked up for every list built by GetUserActionsReaders. When its debug flag is
        /// set, LogUserActionCountersExtra is looked up after these.
        /// </summary>
        private static readonly string[] LogUserActionCountersStandard = new string[]
                                                            {
                                                                AnalysesUnderScheduledUpdates,
                                                                WpSuAvailableSlots,
                                                                AsAvailableSlots,
                                                                WpCachedDocs,
                                                                WpOpenDocs,
                                                                WpUsers,
                                                                WpUptime,
                                                                AvailableBytes,
                                                                NodeAvailableTempDisk,
                                                                PrivateBytes,
                                                                HealthStatus,
                                                                BytesPerSecond,
                                                                AvgDiskQueue,
                                                                CurrentCpu,
                                                                WpProcessorTimePpmAverage,
                                                                WpCurrentCpu
                                                            };

        /// <summary>
        /// Specs added by GetUserActionsReaders only when its debug flag is true. Their readers
        /// come after the standard ones, and Distinct keeps the first reader per name, so a name
        /// produced by both lists keeps the standard reader.
        /// </summary>
        private static readonly string[] LogUserActionCountersExtra = new string[]
                                                                           {
                                                                               PrivilegedTime,
                                                                               ThreadPoolQueueAgeCounter,
                                                                               CommittedBytes,
                                                                               WpDataSystemAllocated,
                                                                               WpDataQueries,
                                                                               WpDataNoQueries,
                                                                               WpDataPagedOut,
                                                                               WpDataPagedIn,
                                                                               WpDataQueryCache,
                                                                               ThreadpoolActive,
                                                                               ThreadpoolIdle,
                                                                               WpLiveWorkItems,
                                                                               WpMasterDocuments,
                                                                               AccOpenDocumentsCounter,
                                                                               WpRunningServiceInstances,
                                                                               WpMbWorkingSetSize,
                                                                               WpCpuTime,
                                                                               ImageRenderExecs,
                                                                               MaxImageRenderTimeCounter,
                                                                               AccImageRenderTimeCounter,
                                                                               ActiveRequestsCounter,
                                                                               StartedRequestsCounter,
                                                                               FailedRequestsCounter,
                                                                               WaitingTimeCounter,
                                                                               WpContentionRate,
                                                                               BytesInAllHeapsProcess,
                                                                               BytesInLohProcess,
                                                                               BytesInGen2Process,
                                                                               TimeInGc,
                                                                               InducedGcProcess,
                                                                               WpDisposeTrackerFinalizations
                                                                           };

        /// <summary>
        /// Specs used by GetMonitoringReaders. The six inline automation-service specs have no
        /// CounterIds entry, so their readers get id 0 from GetCounterId, as do those for
        /// AsCapacitySlots and the DotNet thread-pool specs.
        /// </summary>
        private static readonly string[] MonitoringCounters = new string[]
                                                                  {
                                                                      WpUptime,
                                                                      NodeAvailableTempDisk,
                                                                      WpRunningServiceInstances,
                                                                      WpCachedDocs,
                                                                      WpMasterDocuments,
                                                                      AnalysesUnderScheduledUpdates,
                                                                      WpSuAvailableSlots,
                                                                      AsAvailableSlots,
                                                                      AsCapacitySlots,
                                                                      WpOpenDocs,
                                                                      WpUsers,
                                                                      AvailableBytes,
                                                                      NodeAvailableMemoryPercentage,
                                                                      PrivateBytes,
                                                                      PercentCommittedBytesInUse,
                                                                      WpMbWorkingSetSize,
                                                                      WpDataSystemAllocated,
                                                                      WpDataQueryCache,
                                                                      WpDataPagedOut,
                                                                      WpDataPagedIn,
                                                                      BytesInAllHeapsProcess,
                                                                      SharedNodes,
                                                                      ImageRenderExecs,
                                                                      WpDataQueries,
                                                                      WpDataNoQueries,
                                                                      ThreadpoolQueueLength,
                                                                      ThreadpoolActive,
                                                                      ThreadpoolIdle,
                                                                      DotNetThreadPoolActiveThreads,
                                                                      DotNetThreadPoolMinThreads,
                                                                      ThreadpoolQueueProcessed,
                                                                      WpLiveWorkItems,
                                                                      CurrentCpu,
                                                                      NodeProcessorTimeAverage,
                                                                      WpCurrentCpu,
                                                                      WpProcessorTimePpmAverage,
                                                                      WpCpuTime,
                                                                      TimeInGc,
                                                                      AvgDiskQueue,
                                                                      WebBytesPerSecond,
                                                                      InducedGcProcess,
                                                                      WpDisposeTrackerFinalizations,
                                                                      CounterStrings.Format("Elteno Automation Services", "Acc total jobs started", null),
                                                                      CounterStrings.Format("Elteno Automation Services", "Acc total jobs finished", null),
                                                                      CounterStrings.Format("Elteno Automation Services", "Acc # successful jobs", null),
                                                                      CounterStrings.Format("Elteno Automation Services", "Acc # failed jobs", null),
                                                                      CounterStrings.Format("Elteno Automation Services", "Acc # canceled jobs", null),
                                                                      CounterStrings.Format("Elteno Automation Services", "# active jobs", null),
                                                                      MemoryHealthStatus,
                                                                      CpuHealthStatus,
                                                                      HealthStatus,
                                                                  };

        private static readonly ILog Log = LogManager.GetLogger(typeof(PerformanceCounterLogger));
        /// <summary>
        /// Lower-cased ids of counters that an addToCurrent FindReaders call has already turned
        /// into readers; in-process counters are keyed without an instance and OS counters with
        /// one. This set makes a spec listed at both INFO and DEBUG yield one reader. It also keeps
        /// a removed reader from returning until StartLogging swaps in an empty set after an
        /// instance change.
        /// </summary>
        private static HashSet<String> AddedCounters = new HashSet<string>();
        /// <summary>
        /// Instance names per OS category, filled by CacheListOfCategoriesIfNeeded in the same step
        /// that adds the category to PerformanceCounterCategories. That is why FindReaders can
        /// index it directly with a category taken from that map.
        /// </summary>
        private static readonly Dictionary<PerformanceCounterCategory, IList<string>> InstanceNames = new Dictionary<PerformanceCounterCategory, IList<string>>();
        /// <summary>
        /// Set whenever a WMI process read throws or finds no row. The next successful
        /// ReadProcessCounters clears it and logs the recovery once.
        /// </summary>
        private static bool WmiFailedPreviousTime = false;
        /// <summary>
        /// Latest sampled values. Each logging cycle fills a new list and then assigns it here, and
        /// the published list is not added to afterwards, so a caller of LatestCounterValues
        /// holding a list sees one complete cycle.
        /// </summary>
        private static IList<Pair<PerformanceCounterReader, float>> Snapshot = new List<Pair<PerformanceCounterReader, float>>();

        /// <summary>
        /// Holds -1 until the logging loop reads a reader whose name contains "gc-fragmentation".
        /// After that it holds the last value read, error values included, since it is assigned
        /// before any error check.
        /// </summary>
        internal static float GcFragmentation { get; set; } = -1;

        /// <summary>
        /// Set once a caching attempt ends, including an attempt where GetCategories threw. It only
        /// stops CacheListOfCategoriesIfNeededInBackground from starting another thread;
        /// CacheListOfCategoriesIfNeeded itself tries again whenever the map is still null.
        /// </summary>
        private static bool cacheListOfCategoriesDone = false;
        /// <summary>
        /// Maps a lower-cased category name to its category. It is null until cached and again
        /// after ResetPerformanceCounterCategoryCache, is written with Volatile.Write, and is read
        /// without the lock.
        /// </summary>
        private static Dictionary<string, PerformanceCounterCategory> PerformanceCounterCategories;
        /// <summary>
        /// Result of GetCounters per category and instance, created lazily by FindReaders. Later
        /// specs on the same instance reuse one counter array instead of asking the OS again.
        /// </summary>
        private static Dictionary<Pair<PerformanceCounterCategory, string>, IList<PerformanceCounter>> performanceCounters;

        /// <summary>
        /// Seconds between rounds of the pause and finalizer measuring threads. 0 keeps a thread
        /// from starting and makes a running one exit after its current sleep.
        /// </summary>
        internal static int MeasurePausesHowOften { get; set; }
        internal static int MeasureFinalizersHowOften { get; set; }

        /// <summary>
        /// True while the matching measuring thread runs. MeasurePauses and MeasureFinalizers
        /// return early while it is set, and each thread clears it as it exits.
        /// </summary>
        private static bool measurePausesThreadRunning;
        private static bool measureFinalizersThreadRunning;

        /// <summary>
        /// Same list object as Snapshot; it is empty until the first logging cycle completes.
        /// </summary>
        public static IList<Pair<PerformanceCounterReader, float>> LatestCounterValues { get { return Snapshot; } }

        /// <summary>
        /// Removes and disposes readers whose Name contains, ignoring case, any term chosen for the
        /// client type. The terms are joined with '|' into a regular expression, so each one
        /// matches as a substring anywhere in the name. Every client type gets at least one term:
        /// types other than AutomationServices get "automation services", and AutomationServices,
        /// not being WebPlayer, gets the document terms. The pattern is therefore never empty, and
        /// the list is changed in place.
        /// </summary>
        internal static void FilterOutNonRelevantCounters(List<PerformanceCounterReader> counters, ClientType clientType, bool isDataAccessCapabilityEnabled)
        {
            List<string> filtered = new List<string>();

            if (clientType != ClientType.AutomationServices)
            {
                filtered.Add("automation services");
            }

            if (clientType == ClientType.DesktopClient)
            {
                // A DesktopClient also drops counters whose names contain any of these terms, the
                // thread-pool ones included.
                filtered.AddRange(new[] { "Webplayer", "DotNet thread pool", "thread pool threads", "threads in thread pool", "thread pool queue", "thread pool ms" });
            }
            if (clientType != ClientType.WebPlayer)
            {
                // Any client other than WebPlayer drops the document, shared-node and
                // scheduled-update counters. With data access enabled it also drops the terms
                // listed next, where "thread pool" alone covers every name containing it.
                filtered.AddRange(new[] { "cached documents", "open documents", "shared nodes", "scheduled updates" });
                if (isDataAccessCapabilityEnabled)
                {
                    filtered.AddRange(new[] { "thread pool", "threading jobs", "system allocated", "query cache memory", "private bytes", "paged out bytes", "paged in bytes", "# image render executions", "live workitems", "acc num queries finished", "no queries", "# dispose tracker finalizations", "master documents" });
                }
            }

            var regex = string.Join("|", filtered);

            // Walks backwards so that RemoveAt only shifts entries already visited; a forward walk
            // would skip the element after each removal.
            for (int i = counters.Count - 1; i >= 0; i--)
            {
                if (Regex.IsMatch(counters[i].Name, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                {
                    counters[i].DisposeCounter();
                    counters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns readers for the network Bytes Total/sec spec alone. The Aggregate result is
        /// discarded, so a failed lookup is not reported to the caller and does not trigger the
        /// registry check that the other Get methods make.
        /// </summary>
        public static List<PerformanceCounterReader> GetNetworkBytesTotalSecCounters(ClientType clientType)
        {
            var allCounters = new List<PerformanceCounterReader>();
            var comparer = new Comparer<PerformanceCounterReader>();

            string[] NetworkBytesTotalSecCounters = new string[] {
                BytesPerSecond
            };

            try
            {
                // Aggregate with the non-short-circuit '&' calls FindReaders for every spec even
                // after one fails, so all readers that can be found are still collected.
                NetworkBytesTotalSecCounters.Aggregate(true, (current, counter) => current & FindReaders(counter, ref allCounters, clientType));
            }
            catch (Exception x)
            {
                Log.Error("Failed to create network bytes per second performance counters.", x);
            }

            // Comparer treats readers with the same Name as equal, and Distinct keeps the first
            // one met, so spec order decides which reader survives a duplicate.
            return allCounters.Distinct(comparer).ToList();
        }

        /// <summary>
        /// Collects readers for MonitoringCounters through the three-argument FindReaders, which
        /// uses wildcards, INFO level and addToCurrent false. It therefore neither reads nor
        /// updates AddedCounters and can return readers for counters the logging loop also reads.
        /// </summary>
        public static List<PerformanceCounterReader> GetMonitoringReaders(string instanceProcess, string instanceNetClr, ClientType clientType)
        {
            bool success = true;
            var allCounters = new List<PerformanceCounterReader>();
            var comparer = new Comparer<PerformanceCounterReader>();
            try
            {
                success = MonitoringCounters.Aggregate(true, (current, counter) => current & FindReaders(counter, ref allCounters, clientType));
            }
            catch (Exception x)
            {
                Log.Error("Failed to create monitoring performance counters.", x);
            }

            // If any spec failed, PerformanceCounterUtils checks the performance counter registry
            // setup; the readers that were found are returned either way.
            if (!success)
            {
                PerformanceCounterUtils.VerifyPerformanceCounterRegistryStuff();
            }

            return allCounters.Distinct(comparer).ToList();
        }

        /// <summary>
        /// Builds INFO readers only for in-process producers whose category has an entry in
        /// counterCreationData and whose exact name appears in that entry's
        /// CounterCreationDataCollection. Producers outside counterCreationData are left out, and
        /// OS categories are never searched here.
        /// </summary>
        public static List<PerformanceCounterReader> GetInfoReaders(string instanceProcess, Dictionary<string, CounterCreationDataCollectionWrapper> counterCreationData)
        {
            var allCounters = new List<PerformanceCounterReader>();
            var comparer = new Comparer<PerformanceCounterReader>();
            try
            {
                foreach (var counter in PerformanceCounterValueProducer.Counters)
                {
                    CounterCreationDataCollectionWrapper counterCreationDataCollection;
                    if (counterCreationData.TryGetValue(counter.CategoryName, out counterCreationDataCollection))
                    {
                        foreach (var creationData in counterCreationDataCollection.CounterCreationDataCollection)
                        {
                            // Case-sensitive ordinal comparison; break stops at the first matching
                            // creation data, so each producer yields at most one reader.
                            if (creationData.Name.Equals(counter.Name))
                            {
                                // The id is the larger of two lookups, with and without the
                                // instance, built as plain "category;name;instance" text, so it
                                // only finds a CounterIds key stored in exactly that form. For
                                // example, if only the key without instance is listed, say with id
                                // 7, the instance lookup gives 0 and Math.Max picks 7. If neither
                                // key is listed, the id is 0.
                                var id = Math.Max(GetCounterId(counter.CategoryName + ";" + counter.Name + ";" + instanceProcess), GetCounterId(counter.CategoryName + ";" + counter.Name + ";"));
                                var perfCounterReader = new PerformanceCounterReader(counter, instanceProcess, log4net.Core.Level.Info, id);
                                allCounters.Add(perfCounterReader);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Failed to create info counters.", x);
            }

            return allCounters.Distinct(comparer).ToList();
        }

        public static List<PerformanceCounterReader> GetUserActionsStandardReaders(ClientType clientType)
        {
            return GetUserActionsReaders(false, clientType);
        }

        public static List<PerformanceCounterReader> GetUserActionsExtraReaders(ClientType clientType)
        {
            return GetUserActionsReaders(true, clientType);
        }

        /// <summary>
        /// Standard specs are always looked up, and the extra ones only when
        /// performanceCounterDebugLoggingEnabled is true. '&amp;=' keeps looking up the remaining
        /// specs after a failure, and one failure is enough to trigger the registry check below.
        /// </summary>
        public static List<PerformanceCounterReader> GetUserActionsReaders(bool performanceCounterDebugLoggingEnabled, ClientType clientType)
        {
            var allCounters = new List<PerformanceCounterReader>();
            var comparer = new Comparer<PerformanceCounterReader>();
            bool success = true;

            try
            {
                foreach (var readerSpec in LogUserActionCountersStandard)
                {
                    success &= FindReaders(readerSpec, ref allCounters, clientType);
                }

                if (performanceCounterDebugLoggingEnabled)
                {
                    foreach (var readerSpec in LogUserActionCountersExtra)
                    {
                        success &= FindReaders(readerSpec, ref allCounters, clientType);
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Failed to create user action performance counters.", x);
            }

            if (!success)
            {
                PerformanceCounterUtils.VerifyPerformanceCounterRegistryStuff();
            }

            return allCounters.Distinct(comparer).ToList();
        }

        /// <summary>
        /// Equality by Name alone, case-sensitive, with the hash taken from the same Name so
        /// Distinct groups consistently; level, id and instance play no part.
        /// </summary>
        class Comparer<T> : IEqualityComparer<T> where T : PerformanceCounterReader
        {
            public bool Equals(T x, T y)
            {
                return x.Name.Equals(y.Name);
            }

            public int GetHashCode(T obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Starts one background thread and returns at once. The thread resolves the INFO and DEBUG
        /// spec lists and filters them for the client type. It then loops until an exception
        /// escapes, sampling every infoLogInterval seconds, or every debugLogInterval seconds while
        /// the performance counter log has DEBUG on. instanceNames maps WCF service names reported
        /// by WMI to the instance text logged for them. Each call starts another thread, and such
        /// threads share AddedCounters, Snapshot and the other statics.
        /// </summary>
        public static void StartLogging(
            ClientType clientType,
            bool isDataAccessCapabilityEnabled,
            int infoLogInterval,
            int debugLogInterval,
            IList<string> infoCounters,
            IList<string> debugCounters,
            bool wildCardsEnabled,
            bool logWcfCounters,
            bool removeOnlyIfNeverSucceeded,
            int maxNumberOfFailedReadAttemptsBeforeRemoval,
            Dictionary<string, string> instanceNames,
            bool readProcessCountersUsingWmi)
        {
            // Both catch blocks only log. After either one the thread ends, and logging stays
            // stopped until StartLogging is called again.
            Thread t = new Thread(state =>
            {
                try
                {
                    // Switches this thread to en-US, so numbers and dates formatted through the
                    // current culture, as in the string.Format messages, use one fixed style
                    // whatever the host culture is. The earlier culture is used only for the log
                    // message.
                    var cultureBeforeLoggingThreadStarted = Thread.CurrentThread.CurrentCulture;
                    var cultureForLoggingThread = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentCulture = cultureForLoggingThread;
                    if (cultureBeforeLoggingThreadStarted.Name != cultureForLoggingThread.Name)
                    {
                        Log.Info("StartLogging: switch culture from " + cultureBeforeLoggingThreadStarted.DisplayName + " to " + cultureForLoggingThread.DisplayName + " for performance counter logging thread.");
                    }

                    var readers = new List<PerformanceCounterReader>();
                    var failedReaders = new Dictionary<PerformanceCounterReader, int>();
                    var removedByAttempts = new Dictionary<PerformanceCounterReader, int>();
                    bool success = true;

                    // Find the counter readers to use.
                    Log.Info("StartLogging: setting up performance counter logging.");
                    // INFO specs are resolved before DEBUG ones. With addToCurrent true, a counter
                    // matched by both lists is added once, at INFO: the first add records its id
                    // in AddedCounters, and the DEBUG pass then skips it.
                    foreach (var readerSpec in infoCounters)
                    {
                        success &= FindReaders(readerSpec, ref readers, wildCardsEnabled, log4net.Core.Level.Info, true);
                    }
                    foreach (var readerSpec in debugCounters)
                    {
                        success &= FindReaders(readerSpec, ref readers, wildCardsEnabled, log4net.Core.Level.Debug, true);
                    }

                    // A failed spec only triggers the registry check; the readers that were found
                    // are still used.
                    if (!success)
                    {
                        PerformanceCounterUtils.VerifyPerformanceCounterRegistryStuff();
                    }

                    // When no spec produced a reader, the thread ends here without entering the
                    // loop. WCF logging and the pause and finalizer measuring threads are then not
                    // started either.
                    if (readers.Count > 0)
                    {
                        var beforeFilter = readers.Count;
                        FilterOutNonRelevantCounters(readers, clientType, isDataAccessCapabilityEnabled);
                        var logOnInfo = 0;
                        var logOnDebug = 0;
                        var afterFilter = readers.Count;
                        foreach (var reader in readers)
                        {
                            if (reader.Level == log4net.Core.Level.Info)
                            {
                                logOnInfo++;
                            }
                            else if (reader.Level == log4net.Core.Level.Debug)
                            {
                                logOnDebug++;
                            }
                        }

                        Log.Info(string.Format("Found {0} performance counters, {1} left after filtering out non-relevant, {2} at INFO level (from {3} patterns) and {4} at DEBUG level (from {5} patterns).", beforeFilter, afterFilter, logOnInfo, infoCounters.Count, logOnDebug, debugCounters.Count));
                        try
                        {
                            // Builds a WQL filter with one Name = "..." term per key of
                            // instanceNames, joined with OR. Backslashes and double quotes in a
                            // key are escaped first, so a key a"b becomes Name = "a\"b". An empty
                            // map leaves the clause empty, and each LogWcfCounters call then
                            // returns false without querying, which counts as a failure.
                            string whereClause = string.Empty;
                            if (instanceNames != null && logWcfCounters)
                            {
                                var wcfWhereClauses = instanceNames.Select((i) => { return "Name = \"" + i.Key.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; });
                                whereClause = string.Join(" OR ", wcfWhereClauses);
                                Log.Info("LogWcfCounters will use whereClause: " + whereClause);
                            }

                            // We need a consistent NetClr instance, which might change inside an app domain since the PID is included.
                            // It never should happen that we find a Process instance and NetClr instance that don't match though.
                            DateTime lastNetClrTopup = DateTime.MinValue;

                            // If the WMI-part of the code fail for a large number of reasons. Count that and disable heavier WMI-calls if needed.
                            int wcfFailures = 0;
                            var lastLoggingStart = DateTime.MinValue;
                            int lastLogInterval = 0;

                            // Previous raw WMI process reading and the UTC ticks it was taken at;
                            // ReadProcessCounters needs both to turn raw cumulative values into
                            // rates. Both start empty, so the first WMI cycle has no previous
                            // reading.
                            ManagementObject processObject = null;
                            long processObjectTicks = 0;

                            // Last seen .NET CLR and Process instance names. Because they start
                            // empty, the first probe rebuilds the readers unless both probes
                            // return empty strings.
                            string netClrLast = string.Empty;
                            string processLast = string.Empty;

                            Log.Info("StartLogging: Start logging loop.");
                            while (true)
                            {
                                int logCount = 0;
                                int skippedCount = 0;

                                // Each cycle may start the measuring threads, but they start only
                                // when none is running and the interval is non-zero. Setting
                                // MeasurePausesHowOften from 0 to a positive value therefore takes
                                // effect on the next cycle while INFO logging is on.
                                if (Log.IsInfoEnabled)
                                {
                                    MeasurePauses();
                                    MeasureFinalizers();
                                }

                                // All reading is skipped while the performance counter log has
                                // INFO off. The wait below still runs, so the loop keeps its
                                // schedule and resumes reading once INFO is turned on.
                                if (WebLogger.PerformanceCounterLog.IsInfoEnabled)
                                {
                                    var t0 = new Stopwatch();
                                    t0.Start();
                                    var startNow = DateTime.UtcNow;

                                    // Re-probes the instance names at most every 15 minutes.
                                    // lastNetClrTopup starts at DateTime.MinValue, so the first
                                    // cycle always probes.
                                    if (startNow.Subtract(lastNetClrTopup).TotalSeconds >= 15 * 60)
                                    {
                                        lastNetClrTopup = startNow;
                                        var netClrInstance = PerformanceCounterUtils.FindNetClrInstance();
                                        var processInstance = PerformanceCounterUtils.FindProcessInstance();
                                        if (Log.IsDebugEnabled)
                                        {
                                            Log.Debug(string.Format("Found current performance counter instances for .NET CLR {0} and for Process {1}, (probing took {2} ms) .", netClrInstance, processInstance, Math.Round(DateTime.UtcNow.Subtract(startNow).TotalMilliseconds)));
                                        }
                                        // When either instance name changed, all readers are
                                        // disposed and rebuilt from the same specs. AddedCounters
                                        // must be replaced with an empty set first; otherwise
                                        // every spec would be skipped as already added and the
                                        // rebuilt list would be empty. failedReaders also starts
                                        // over, so failure counts from the old instances do not
                                        // carry across.
                                        if (netClrInstance != netClrLast || processInstance != processLast)
                                        {
                                            PerformanceCounterUtils.EnsureToDisposeCounters(readers);
                                            PerformanceCounterUtils.EnsureToDisposeCounters(failedReaders);

                                            readers = new List<PerformanceCounterReader>();
                                            failedReaders = new Dictionary<PerformanceCounterReader, int>();
                                            AddedCounters = new HashSet<string>();

                                            // Inside this branch at least one name differs, so the
                                            // condition is false here and the message always
                                            // includes the old names.
                                            var changed = (netClrInstance == netClrLast && processInstance == processLast) ? "" : " (old ones were \"" + netClrLast + "\" for .NET CLR and \"" + processLast + "\" for Process)";
                                            Log.Info(string.Format("Instance id {0} (process {1}) has performance counter instances {2} for .NET CLR and {3} for Process now{4}.", PerformanceCounterUtils.SiteManagerInstanceId, ProductConstants.GetProcessId(), netClrInstance, processInstance, changed));

                                            netClrLast = netClrInstance;
                                            processLast = processInstance;

                                            success = true;
                                            foreach (var readerSpec in infoCounters)
                                            {
                                                success &= FindReaders(readerSpec, ref readers, wildCardsEnabled, log4net.Core.Level.Info, true);
                                            }
                                            foreach (var readerSpec in debugCounters)
                                            {
                                                success &= FindReaders(readerSpec, ref readers, wildCardsEnabled, log4net.Core.Level.Debug, true);
                                            }

                                            if (!success)
                                            {
                                                PerformanceCounterUtils.VerifyPerformanceCounterRegistryStuff();
                                            }

                                            // We re-do this here to get rid of the general .NET CLR counters.
                                            FilterOutNonRelevantCounters(readers, clientType, isDataAccessCapabilityEnabled);
                                        }
                                    }

                                    // Collects this cycle's values. It replaces Snapshot only
                                    // after the WMI process read below has added its values too.
                                    var newSnapshot = new List<Pair<PerformanceCounterReader, float>>();


                                    string now;
                                    string nowUtc;
                                    WebLogger.SetNowString(out now, out nowUtc);
                                    // WCF counters are tried while wcfFailures is at most 5, and a
                                    // success resets the count to 0. Traced: five failures in a
                                    // row reach 5 and log the warning once. The next cycle still
                                    // tries, because 5 <= 5. If that try fails, the count becomes
                                    // 6 and WCF logging stops for the life of the thread; if it
                                    // succeeds, the count goes back to 0.
                                    if (logWcfCounters && wcfFailures <= 5)
                                    {
                                        if (LogWcfCounters(instanceNames, whereClause, now, nowUtc))
                                        {
                                            wcfFailures = 0;
                                        }
                                        else
                                        {
                                            wcfFailures++;
                                            if (wcfFailures == 5)
                                            {
                                                Log.Warn(string.Format("LogWcfCounters has failed {0} times in a row and will not be logged any more.", wcfFailures));
                                            }
                                        }
                                    }

                                    var processCounters = new List<PerformanceCounterReader>();

                                    foreach (var reader in readers)
                                    {
                                        // DEBUG-level readers are read only while the performance
                                        // counter log has DEBUG on; otherwise they are neither
                                        // read nor counted.
                                        if (reader.Level == log4net.Core.Level.Info || WebLogger.PerformanceCounterLog.IsDebugEnabled)
                                        {
                                            // Reading process counters using System.Diagnostics.PerformanceCounter uses too much CPU and will fail once in a while.
                                            if (readProcessCountersUsingWmi && reader.CounterCategory.Equals("Process"))
                                            {
                                                // Process readers are held back so
                                                // ReadProcessCounters can fetch them in one WMI
                                                // query. They are not counted in failedReaders, so
                                                // the failure removal below never drops them. The
                                                // category check is case-sensitive.
                                                processCounters.Add(reader);
                                            }
                                            else
                                            {
                                                // NextValue is read once, and that one value feeds
                                                // the log, the snapshot, GcFragmentation and the
                                                // failure count.
                                                var value = reader.NextValue;
                                                var eventData = new WebLogger.PerformanceCounterEventData(
                                                    reader.Level,
                                                    now,
                                                    nowUtc,
                                                    reader.CounterCategory,
                                                    reader.CounterName,
                                                    reader.CounterInstance,
                                                    value,
                                                    reader.Type);

                                                // A false return means the log call skipped the
                                                // value; the debug summary below reports skipped
                                                // values as unchanged since the last cycle.
                                                if (WebLogger.PerformanceCounterLog.LogToPerformanceCounterLog(eventData, false))
                                                {
                                                    logCount++;
                                                }
                                                else
                                                {
                                                    skippedCount++;
                                                }

                                                if (reader.Name.Contains("gc-fragmentation"))
                                                {
                                                    GcFragmentation = value;
                                                }

                                                newSnapshot.Add(new Pair<PerformanceCounterReader, float>(reader, value));
                                                // An error value adds one to the reader's count in
                                                // failedReaders, and a good value adds one to its
                                                // count in removedByAttempts. removedByAttempts
                                                // therefore records every reader that has ever read
                                                // successfully. A failure count is not lowered by a
                                                // later good read.
                                                AddOne(PerformanceCounterUtils.IsErrorValue(value) ? failedReaders : removedByAttempts, reader);
                                            }
                                        }
                                    }

                                    // Remove any counters that failed to read too many times in a row.
                                    if (failedReaders.Count > 0)
                                    {
                                        // Removal runs only when some count exceeds
                                        // maxNumberOfFailedReadAttemptsBeforeRemoval. With a
                                        // maximum of 3, a reader is removed on its fourth error
                                        // value, and the warning reports 3 + 1 = 4. With
                                        // removeOnlyIfNeverSucceeded set, a reader that has ever
                                        // read a good value is kept and its count keeps growing. A
                                        // removed reader's id stays in AddedCounters, so the
                                        // reader only comes back when an instance change rebuilds
                                        // the readers.
                                        if (failedReaders.Any(rdr => rdr.Value > maxNumberOfFailedReadAttemptsBeforeRemoval))
                                        {
                                            Dictionary<PerformanceCounterReader, int> remaining = new Dictionary<PerformanceCounterReader, int>();
                                            foreach (var kvp in failedReaders)
                                            {
                                                var keepAllways = removeOnlyIfNeverSucceeded && removedByAttempts.ContainsKey(kvp.Key);
                                                if (kvp.Value > maxNumberOfFailedReadAttemptsBeforeRemoval && !keepAllways)
                                                {
                                                    readers.Remove(kvp.Key);
                                                    Log.Warn(string.Format("Failed to read performance counter {0};{1};{2} {3} times - removing it.", kvp.Key.CounterCategory, kvp.Key.CounterName, kvp.Key.CounterInstance, maxNumberOfFailedReadAttemptsBeforeRemoval + 1));
                                                }
                                                else
                                                {
                                                    remaining.Add(kvp.Key, kvp.Value);
                                                }
                                            }
                                            failedReaders = remaining;
                                        }
                                    }

                                    // Read a collection of process counters by using WMI, which is much more efficient when several counters are involved.
                                    if (processCounters.Count > 0 && readProcessCountersUsingWmi)
                                    {
                                        // An exception only logs a warning and marks WMI as
                                        // failed. processObject is then left as it was, so the
                                        // next cycle still diffs against the last stored reading.
                                        try
                                        {
                                            ManagementObject _processObject;
                                            long _processObjectTicks;
                                            // The boolean result is not used: whatever nowObj
                                            // comes back replaces the stored reading, and the
                                            // previous object is disposed. On Linux nowObj is
                                            // null, so each later call has no previous reading and
                                            // measures from zero.
                                            ReadProcessCounters(processCounters, ref newSnapshot, now, nowUtc, processObject, processObjectTicks, out _processObject, out _processObjectTicks);
                                            processObject?.Dispose();
                                            processObject = _processObject;
                                            processObjectTicks = _processObjectTicks;
                                        }
                                        catch (Exception x)
                                        {
                                            // Logging of warnings is quite noisy, but this can never be known to be as harmless as the other examples so logging warning.
                                            Log.Warn($"Failed to read process counters using WMI", x);
                                            WmiFailedPreviousTime = true;
                                        }
                                    }

                                    Snapshot = newSnapshot;

                                    t0.Stop();

                                    if (Log.IsDebugEnabled)
                                    {
                                        // Reports cycles that took longer than 999 ms, measured by
                                        // the stopwatch started before the instance probe.
                                        if (t0.ElapsedMilliseconds > 999)
                                        {
                                            string startTimeIso8601 = WebLogger.FormatTimeIso8601(startNow);
                                            double duration = t0.ElapsedMilliseconds / 1000.0;
                                            Log.Debug(string.Format("PerformanceCounterLogger startUtc={0}, duration={1}", startTimeIso8601, duration));
                                        }
                                    }
                                }

                                // Prepare to wait until the next logging interval.
                                var nowT = DateTime.UtcNow;
                                // Re-evaluated every cycle, so turning DEBUG on or off for the
                                // performance counter log switches the interval at the next wait.
                                var logInterval = GetLogInterval(debugLogInterval, infoLogInterval);
                                // Sampling times are aligned to the clock. Intervals up to 60
                                // seconds start from the current minute, and longer ones from the
                                // current minute rounded down to a multiple of ten; the interval
                                // is then added until the time lies in the future. At 12:07:40
                                // with 60 seconds, the start is 12:07:00 and the target is
                                // 12:08:00. With 300 seconds, the start is 12:00:00, and the steps
                                // give 12:05:00 and then 12:10:00.
                                var minute = (logInterval <= 60) ? nowT.Minute : ((nowT.Minute / 10) * 10);
                                var sampleT = new DateTime(nowT.Year, nowT.Month, nowT.Day, nowT.Hour, minute, 0, 0);
                                while (sampleT.CompareTo(nowT) <= 0)
                                {
                                    sampleT = sampleT.AddSeconds(logInterval);
                                }

                                // Reduce drift (sets of webplayers, each begining logging at slighty different times)
                                // Remember last log time, if the new wanted intervall is not changed and more than expected we will assume an "overshoot"
                                // and want a synchronized sampling time.

                                var lastTarget = lastLoggingStart.AddSeconds(logInterval);
                                // If the aligned target is earlier than one interval after the
                                // previous target, and the interval is unchanged, that later time
                                // is used instead. For example, with 60 seconds and a previous
                                // target of 12:05:00, a cycle that woke early at 12:04:59.8 aligns
                                // to 12:05:00. That is before 12:06:00, so the loop waits for
                                // 12:06:00 rather than sampling the same slot twice.
                                if (sampleT.CompareTo(lastTarget) < 0 && lastLogInterval == logInterval)
                                {
                                    sampleT = lastTarget;
                                }

                                // The wait is clamped to at least half the interval and at most
                                // twice the interval plus two minutes, in milliseconds. With 60
                                // seconds it lies between 30 000 and 240 000 ms, so a target only
                                // 5 seconds away still waits 30 seconds.
                                var millisToWait = (int)sampleT.Subtract(DateTime.UtcNow).TotalMilliseconds;
                                millisToWait = Math.Min(Math.Max(millisToWait, logInterval * 500), (logInterval + 60) * 2000);

                                // Stores the target rather than the actual wake time, so the drift
                                // rule compares against the planned schedule.
                                lastLoggingStart = sampleT;
                                lastLogInterval = logInterval;

                                if (Log.IsDebugEnabled)
                                {
                                    var counterStatus = (skippedCount > 0) ? string.Format(" Didn't log {0} counters because they had the same value as last time.", skippedCount) : string.Empty;
                                    Log.Debug(string.Format("Logged {0} performance counters and will now sleep {1} ms before next time that is targeted to {2}.{3}", logCount, millisToWait, sampleT, counterStatus));
                                }
                                Thread.Sleep(millisToWait);
                            }
                        }
                        catch (Exception x)
                        {
                            Log.Error("Failed to create performance counters.", x);
                        }
                    }
                }
                catch (Exception x)
                {
                    Log.Error("Failed to create performance counters.", x);
                }
            });
            // A background thread does not keep the process alive, so the endless loop ends with
            // the process.
            t.IsBackground = true;
            BackgroundThread.SetName("Perf Counter Logging", t);
            t.Start();
        }

        /// <summary>
        /// Adds one to key's count, inserting the key with 1 when absent; a null dictionary is
        /// ignored.
        /// </summary>
        private static void AddOne(Dictionary<PerformanceCounterReader,int> dictionary, PerformanceCounterReader key)
        {
            if (dictionary == null)
                return;
            if (dictionary.ContainsKey(key))
            {
                dictionary[key]++;
            }
            else
            {
                dictionary.Add(key, 1);
            }
        }

        /// <summary>
        /// Reads the process counters and makes a snapshot reading by using WMI. 
        /// WMI is very efficient for this because it syncronizes all the reads in a single sceanrio.
        /// </summary>
        /// <param name="processCounters">process counters to read</param>
        /// <param name="newSnapshot"></param>
        /// <param name="now"></param>
        /// <param name="nowUtc"></param>
        /// <param name="prevObj">old WMI reading</param>
        /// <param name="prevTicks">Old UTC ticks</param>
        /// <param name="nowObj">new WMI reading</param>
        /// <param name="nowTicks">new UTC ticks</param>
        internal static bool ReadProcessCounters(List<PerformanceCounterReader> processCounters, ref List<Pair<PerformanceCounterReader, float>> newSnapshot, string now, string nowUtc, ManagementObject prevObj, long prevTicks, out ManagementObject nowObj, out long nowTicks)
        {
            // On Linux it returns false and leaves nowObj null; nowTicks is set first, so the
            // caller always gets a time. Only the first reader's instance is queried, so readers
            // naming another instance are read from that instance's row. Each mapped name adds
            // ",Property" to the select list: readers for Private Bytes and % Processor Time give
            // SELECT Name,PrivateBytes,PercentProcessorTime, and unmapped names are left out of
            // the query.
            var nowT = DateTime.UtcNow;
            nowTicks = nowT.Ticks;
            nowObj = null;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            if (processCounters == null || processCounters.Count == 0)
            {
                WmiFailedPreviousTime = true;
                Log.Warn("ReadProcessCounters called with and empty processCounters list.");
                return false;
            }

            var comma = new StringBuilder();
            string instanceName = null;
            foreach (PerformanceCounterReader reader in processCounters)
            {
                float factor;
                bool diff;
                var id = GetQueryName(reader.CounterName, out factor, out diff);

                if (id != null)
                {
                    comma.Append("," + id);
                }
                if (instanceName == null)
                {
                    instanceName = reader.CounterInstance;
                }
            }

            // Backslashes and single quotes are escaped for the single-quoted WQL literal. A null
            // instance interpolates as an empty comparison value.
            var escapedInstanceName = instanceName?.Replace("\\", "\\\\").Replace("'", "\\'");
            // When GetFirstManagementObject reports no object, the method marks WMI as failed and
            // returns false before adding any values to the snapshot.
            if (!WmiQuery.GetFirstManagementObject($"SELECT Name{comma} FROM Win32_PerfRawData_PerfProc_Process where Name='{escapedInstanceName}'", out nowObj))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Could not read process counters using WMI for: " + string.Join(", ", processCounters.Select(pc => pc.Name)));
                }
                WmiFailedPreviousTime = true;
                return false;
            }

            foreach (PerformanceCounterReader reader in processCounters)
            {
                // These two names stay in the select list, but their readers are neither added to
                // the snapshot nor logged.
                if (reader.CounterName == "Elapsed Time" || reader.CounterName == "Working Set - Private")
                {
                    continue;
                }

                float factor;
                bool diff;
                var id = GetQueryName(reader.CounterName, out factor, out diff);

                float value = DiffValue(id, nowObj, prevObj, nowTicks, prevTicks, factor, diff);

                newSnapshot.Add(new Pair<PerformanceCounterReader, float>(reader, value));

                // Values are logged only when a previous reading exists. On the first call, rates
                // are measured against zero and a start time of zero ticks, so they only reach the
                // snapshot.
                if (prevObj != null)
                {
                    WebLogger.PerformanceCounterEventData eventData = new WebLogger.PerformanceCounterEventData(
                        reader.Level, 
                        now, 
                        nowUtc,
                        reader.CounterCategory, 
                        reader.CounterName, 
                        reader.CounterInstance, 
                        value, 
                        reader.Type);
                    WebLogger.PerformanceCounterLog.LogToPerformanceCounterLog(eventData, false);
                }
            }

            // The flag is cleared here, so recovery is logged once per failure streak.
            if (WmiFailedPreviousTime)
            {
                WmiFailedPreviousTime = false;
                Log.Info("Reading process counters using WMI failed earlier but has recovered.");
            }

            return true;
        }

        /// <summary>
        /// Non-rate values are the factor times the raw value. Rates divide the change since
        /// prevObj by the elapsed time, and for most keys that time is in seconds:
        /// IOReadOperationsPerSec going from 1200 to 1500 over 10 s gives 30. Keys starting with
        /// "Percent" divide by the tick difference instead, because those raw WMI values count
        /// 100-nanosecond units: 5 000 000 units over 10 000 000 ticks with factor 100 gives 50. A
        /// null prevObj counts as a previous value of 0.
        /// </summary>
        private static float DiffValue(string key, ManagementObject nowObj, ManagementObject prevObj, long nowTicks, long prevTicks, float factor, bool diff)
        {
            // Reads one property. A key the WMI object lacks raises ManagementException, which is
            // logged at INFO and read as 0.
            float SafeCast(string name, ManagementObject mo, string propertyName)
            {
                try
                {
                    object result = mo[propertyName];

                    if (TraceLogger.IsTraceEnabled(Log))
                        TraceLogger.Trace(Log, "Successfully read " + name + " value with key '" + propertyName + "' using WMI");

                    return CastObj(result);
                }
                catch (ManagementException mex)
                {
                    Log.Info("Unknown key '" + propertyName + "' when trying to read value " + name + " using WMI", mex);
                    return 0.0f;
                }
            }

            var now = SafeCast("NOW", nowObj, key);
            if (!diff)
            {
                return factor * now;
            }

            var prev = (prevObj == null) ? 0.0f : SafeCast("PREV", prevObj, key);

            var ticksDiff = nowTicks - prevTicks;
            float secondsDiff = (float)TimeSpan.FromTicks(ticksDiff).TotalSeconds;
            var valueDiff = now - prev;
            if (key.StartsWith("Percent"))
            {
                return (factor * valueDiff) / ticksDiff;
            }
            return (factor * valueDiff) / secondsDiff;
        }

        /// <summary>
        /// ulong, uint and long values are converted to float, which rounds values beyond 2^24 to
        /// the nearest representable float; any other type gives 0.
        /// </summary>
        private static float CastObj(object v)
        {
            if (v.GetType() == typeof(ulong))
            {
                return (float)((ulong)v);
            }
            if (v.GetType() == typeof(uint))
            {
                return (float)((uint)v);
            }
            if (v.GetType() == typeof(Int64))
            {
                return (Int64)v;
            }
            return 0.0f;
        }

        /// <summary>
        /// Maps a Process counter display name to its Win32_PerfRawData_PerfProc_Process property.
        /// factor becomes 100 for the three percentage counters, and diff marks counters that must
        /// be turned into rates. Unknown names return null with factor 1 and diff false.
        /// </summary>
        private static string GetQueryName(string counterName, out float factor, out bool diff)
        {
            factor = 1;
            diff = false;
            switch (counterName)
            {
                case "Private Bytes":
                    return "PrivateBytes";
                case "% Processor Time":
                    factor = 100;
                    diff = true;
                    return "PercentProcessorTime";
                case "% User Time":
                    diff = true;
                    factor = 100;
                    return "PercentUserTime";
                case "% Privileged Time":
                    factor = 100;
                    diff = true;
                    return "PercentPrivilegedTime";
                case "Virtual Bytes Peak":
                    return "VirtualBytesPeak";
                case "Virtual Bytes":
                    return "VirtualBytes";
                case "Working Set Peak":
                    return "WorkingSetPeak";
                case "Working Set":
                    return "WorkingSet";
                case "Page File Bytes Peak":
                    return "PageFileBytesPeak";
                case "Page File Bytes":
                    return "PageFileBytes";
                case "Thread Count":
                    return "ThreadCount";
                case "Priority Base":
                    return "PriorityBase";
                case "Elapsed Time":
                    return "ElapsedTime";
                case "ID Process":
                    return "IDProcess";
                case "Creating Process ID":
                    return "CreatingProcessID";
                case "Pool Paged Bytes":
                    return "PoolPagedBytes";
                case "Pool Nonpaged Bytes":
                    return "PoolNonpagedBytes";
                case "Handle Count":
                    return "HandleCount";
                case "IO Read Operations/sec":
                    diff = true;
                    return "IOReadOperationsPerSec";
                case "IO Write Operations/sec":
                    diff = true;
                    return "IOWriteOperationsPerSec";
                case "IO Data Operations/sec":
                    diff = true;
                    return "IODataOperationsPerSec";
                case "IO Other Operations/sec":
                    diff = true;
                    return "IOOtherOperationsPerSec";
                case "IO Read Bytes/sec":
                    diff = true;
                    return "IOReadBytesPerSec";
                case "IO Write Bytes/sec":
                    diff = true;
                    return "IOWriteBytesPerSec";
                case "IO Data Bytes/sec":
                    diff = true;
                    return "IODataBytesPerSec";
                case "IO Other Bytes/sec":
                    diff = true;
                    return "IOOtherBytesPerSec";
                // Shares the WorkingSet property with "Working Set"; ReadProcessCounters skips
                // readers of this name when adding values.
                case "Working Set - Private":
                    return "WorkingSet";
                case "Page Faults/sec":
                    diff = true;
                    return "PageFaultsPerSec";
            }
            return null;
        }


        /// <summary>
        /// Starts a thread that, every MeasurePausesHowOften seconds, sleeps 200 ms and treats any
        /// overshoot as a possible pause. The overshoot is logged at INFO above one second and
        /// passed to the threading counters. The interval is read once here, so a later change to
        /// another positive value takes effect only after the thread has exited and been started
        /// again.
        /// </summary>
        private static void MeasurePauses()
        {
            if (measurePausesThreadRunning || MeasurePausesHowOften == 0)
            {
                return;
            }

            var timer = new Stopwatch();
            int interval = MeasurePausesHowOften * 1000;
            Thread t = new Thread(state =>
            {
                measurePausesThreadRunning = true; // Don't start a new one until this one is dead, even though it's a memory leak

                // The condition is read every round, so setting MeasurePausesHowOften to 0 ends
                // the thread after its current sleep and clears the flag.
                while (MeasurePausesHowOften > 0)
                {
                    timer.Restart();
                    Thread.Sleep(200);
                    timer.Stop();

                    // Overshoot beyond the requested 200 ms, never negative. A sleep measured at
                    // 1450 ms gives 1250 ms and an INFO entry; one measured at 230 ms gives 30 ms.
                    long pauseMs = Math.Max(0, timer.ElapsedMilliseconds - 200);
                    if (pauseMs > 1000)
                    {
                        Log.Info(string.Format("Pause Measuring: possibly GC-related pause {0} ms.", pauseMs));
                    }
                    else if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format("Pause Measuring: response time {0} ms.", pauseMs));
                    }
                    CorePerformanceCounters.ThreadingFramework.SetGcPossiblePauseTimeMs(pauseMs);
                    // Sleeps the rest of the interval, so a round lasts about the interval: with
                    // 10 seconds, that is 200 plus 9800 ms.
                    Thread.Sleep(interval - 200);
                }

                // Gone stale, so it can be done again
                measurePausesThreadRunning = false;
            });

            BackgroundThread.SetupBackgroundThread("Pause Logger thread", t, ApartmentState.Unknown, true);
        }

        /// <summary>
        /// Follows the same pattern as MeasurePauses, but each round times
        /// GC.WaitForPendingFinalizers, which blocks until the finalizer queue has been processed.
        /// It reports that delay and then sleeps the full interval.
        /// </summary>
        private static void MeasureFinalizers()
        {
            if (measureFinalizersThreadRunning || MeasureFinalizersHowOften == 0)
            {
                return;
            }

            var timer = new Stopwatch();
            int interval = MeasureFinalizersHowOften * 1000;
            Thread t = new Thread(state =>
            {
                // The count is reread every round, so setting MeasureFinalizersHowOften to 0 ends
                // the thread after its current sleep. The running flag is set again at the top of
                // each round.
                while (MeasureFinalizersHowOften > 0)
                {
                    measureFinalizersThreadRunning = true; // Don't start a new one until this one is dead, even though it's a memory leak
                    timer.Restart();
                    GC.WaitForPendingFinalizers();
                    timer.Stop();
                    var finalizerMs = timer.ElapsedMilliseconds;
                    if (finalizerMs > 1000)
                    {
                        Log.InfoFormat("Finalizer Measuring: took long to WaitForPendingFinalizers {0} ms.", finalizerMs);
                    }
                    else if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Finalizer Measuring: WaitForPendingFinalizers response time {0} ms.", finalizerMs);
                    }
                    CorePerformanceCounters.ThreadingFramework.SetGcFinalizerQueueDelayMs(finalizerMs);
                    Thread.Sleep(interval);
                }

                // Gone stale, so it can be done again
                measureFinalizersThreadRunning = false;
            });

            BackgroundThread.SetupBackgroundThread("Finalizer Logger thread", t, ApartmentState.Unknown, true);
        }

        /// <summary>
        /// Exact, case-sensitive lookup in CounterIds; unlisted specs get 0.
        /// </summary>
        private static int GetCounterId(string counter)
        {
            int id;
            if (!CounterIds.TryGetValue(counter, out id))
            {
                id = 0;
            }
            return id;
        }

        /// <summary>
        /// The DEBUG interval applies only while the performance counter log has DEBUG on and the
        /// interval is positive; otherwise the INFO interval is used.
        /// </summary>
        private static int GetLogInterval(int debugLogInterval, int infoLogInterval)
        {
            if (WebLogger.PerformanceCounterLog.IsDebugEnabled && debugLogInterval > 0)
            {
                return debugLogInterval;
            }

            return infoLogInterval;
        }

        private static bool LogProcessCounters(string instanceProcess)
        {
            return true;
        }

        /// <summary>
        /// Queries raw WCF service counters over WMI for the services named in whereClause and logs
        /// chosen properties per service. The four call counters are logged at INFO and the others
        /// only while DEBUG is on, plus three percent-of-maximum values. It returns false for an
        /// empty clause, a null map, a run over 30 seconds or any exception, and StartLogging
        /// counts each false toward disabling WCF logging.
        /// </summary>
        private static bool LogWcfCounters(IReadOnlyDictionary<string, string> instanceNames, string whereClause, string nowLocal, string nowUtc)
        {
            var wcfValues = new Dictionary<string, PropertyData>(48);
            if (string.IsNullOrEmpty(whereClause) || instanceNames == null)
            {
                return false;
            }

            // Selects every property of the raw WCF service class for the matched names.
            string indexQueryString = "select * from Win32_PerfRawData_ServiceModel4000_ServiceModelService4000 WHERE " + whereClause;
            Log.Debug("LogWcfCounters starting.");
            try
            {
                var sw = new Stopwatch();
                sw.Start();


                // One event object is reused: its instance, name, value and level are overwritten
                // before each log call, and the value is passed on as the property's text.
                var eventData = new WebLogger.PerformanceCounterEventData(
                    log4net.Core.Level.Info,
                    nowLocal,
                    nowUtc,
                    "ServiceModelService4000",
                    string.Empty,
                    PerformanceCounterUtils.PerformanceCounterProcessInstance,
                    -1,
                    string.Empty);

                
                // Only these property names are logged one by one; all properties are still stored
                // for the percent-of-maximum values.
                var logProperties = new[]
                {
                    "CallsFailed","CallsFaulted","Calls","CallsOutstanding","CallsDuration","Instances",
                    "QueuedMessagesDropped","QueuedMessagesRejected","QueuedPoisonMessages",
                    "ReliableMessagingMessagesDropped","ReliableMessagingSessionsFaulted","SecurityCallsNotAuthorized",
                    "SecurityValidationandAuthenticationFailures","TransactedOperationsAborted","TransactedOperationsCommitted",
                    "TransactedOperationsInDoubt","TransactionsFlowed"
                };

                using (var searcher = new ManagementObjectSearcher(indexQueryString))
                {
                    
                    // Caps the WMI query at 30 seconds.
                    searcher.Options.Timeout = new TimeSpan(0, 0, 30);
                    foreach (var wcfValue in searcher.Get())
                    {
                        using (wcfValue)
                        {
                            // The WMI Name is looked up in instanceNames to get the logged
                            // instance; a name not in the map is logged as it is.
                            var name = wcfValue.GetPropertyValue("Name").ToString();

                            string counterInstance;
                            if (!instanceNames.TryGetValue(name, out counterInstance))
                            {
                                counterInstance = name;
                            }
                            eventData.CounterInstance = counterInstance;

                            foreach (var property in wcfValue.Properties)
                            {
                                // Every property is stored by name, logged or not, so
                                // LogPercentOfMaxCounter can find both a percentage and its _Base
                                // partner. The dictionary is not cleared between services.
                                wcfValues[property.Name] = property;

                                // Only non-null values of the listed properties are logged. The
                                // raw text is logged even when it doesn't parse as a double; a
                                // failed parse only adds a debug message.
                                if (property.Value != null && logProperties.Contains(property.Name))
                                {
                                    var counterName = GetCounterName(property);
                                    var counterValue = property.Value.ToString();
                                    double parsedValue;
                                    if (!double.TryParse(counterValue, out parsedValue) && Log.IsDebugEnabled)
                                    {
                                        Log.Debug("Failed to parse " + counterValue + " as a double for " + counterName + " " + counterInstance + ".");
                                    }

                                    eventData.CounterName = counterName;
                                    eventData.CounterValue = counterValue;
                                    // The check uses the name from GetCounterName, which is the
                                    // DisplayName qualifier when the property has one, so these
                                    // four are matched by that name.
                                    if (counterName.Equals("Calls") || counterName.Equals("CallsFailed") || counterName.Equals("CallsFaulted") || counterName.Equals("CallsOutstanding"))
                                    {
                                        eventData.Level = log4net.Core.Level.Info;
                                        WebLogger.PerformanceCounterLog.LogToPerformanceCounterLog(eventData, false);
                                    }
                                    else if (WebLogger.PerformanceCounterLog.IsDebugEnabled)
                                    {
                                        eventData.Level = log4net.Core.Level.Debug;
                                        WebLogger.PerformanceCounterLog.LogToPerformanceCounterLog(eventData, false);
                                    }
                                }
                            }
                        }

                        // Logged once per service object, after all of its properties have been
                        // stored.
                        LogPercentOfMaxCounter(wcfValues, "PercentOfMaxConcurrentCalls", eventData, log4net.Core.Level.Info);
                        LogPercentOfMaxCounter(wcfValues, "PercentOfMaxConcurrentSessions", eventData, log4net.Core.Level.Info);
                        LogPercentOfMaxCounter(wcfValues, "PercentOfMaxConcurrentInstances", eventData, log4net.Core.Level.Info);

                        // Code should return 25-40 ms for localhost, but has a worst-case time (30s) now.
                        if (sw.ElapsedMilliseconds > 30000)
                        {
                            Log.Info(string.Format("LogWcfCounters stopped because it took too long: {0} s).", sw.ElapsedMilliseconds / 1000.0));
                            return false;
                        }
                    }
                    sw.Stop();
                    if (Log.IsDebugEnabled && sw.ElapsedMilliseconds > 999)
                    {
                        Log.Debug(string.Format("LogWcfCounters start={0}, duration={1}", nowLocal, sw.ElapsedMilliseconds / 1000.0));
                    }
                }
            }
            catch (Exception x)
            {
                Log.Info("LogWcfCounters failed, using query: " + indexQueryString, x);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the property's DisplayName qualifier when present, the last one if there are
        /// several, and the property name otherwise.
        /// </summary>
        private static string GetCounterName(PropertyData property)
        {
            var counterName = property.Name;
            foreach (var qualifier in property.Qualifiers)
            {
                if (qualifier.Name == "DisplayName")
                {
                    counterName = qualifier.Value.ToString();
                }
            }
            return counterName;
        }

        /// <summary>
        /// Logs value divided by base as a percentage capped at 100, but only when both counterName
        /// and counterName_Base are stored and both parse as doubles. For 5 over 20 it logs 25, and
        /// for 30 over 20 Math.Min caps the ratio at 1 and logs 100. A base of 0 with a positive
        /// value gives infinity, which is also capped to 100. The text uses the invariant culture.
        /// </summary>
        private static void LogPercentOfMaxCounter(Dictionary<string, PropertyData> wcfValues, string counterName, WebLogger.PerformanceCounterEventData eventData, log4net.Core.Level level)
        {
            string baseCounter = counterName + "_Base";
            if (!wcfValues.ContainsKey(counterName) || !wcfValues.ContainsKey(baseCounter))
            {
                return;
            }
            var counterValue = wcfValues[counterName];
            var baseValue = wcfValues[baseCounter];
            if (!double.TryParse(counterValue.Value.ToString(), out double parsedValue) || !double.TryParse(baseValue.Value.ToString(), out double parsedBase))
            {
                return;
            }
            var percentage = 100.0 * Math.Min(1.0, parsedValue / parsedBase);
            eventData.CounterName = GetCounterName(counterValue);
            eventData.CounterValue = percentage.ToString(Localization.InvariantCulture);
            eventData.Level = level;
            WebLogger.PerformanceCounterLog.LogToPerformanceCounterLog(eventData, false);
        }

        /// <summary>
        /// Convenience overload with wildcards on, INFO level and addToCurrent false, so it leaves
        /// AddedCounters untouched.
        /// </summary>
        private static bool FindReaders(string counterSpec, ref List<PerformanceCounterReader> readers, ClientType clientType)
        {
            return FindReaders(counterSpec, ref readers, true, log4net.Core.Level.Info, false);
        }

        /// <summary>
        /// Runs the main overload at ERROR level, with wildcards and addToCurrent chosen by the
        /// caller.
        /// </summary>
        internal static bool FindReaders_test(string counterSpec, ref List<PerformanceCounterReader> readers, bool wildCardsEnabled, bool addToCurrent)
        {
            return FindReaders(counterSpec, ref readers, wildCardsEnabled, log4net.Core.Level.Error, addToCurrent);
        }

        /// <summary>
        /// Resolves one spec into readers appended to readers. A spec must split into exactly three
        /// parts with a non-empty category, or nothing is found. Matching in-process producers take
        /// precedence, and OS categories are searched only when no producer matched. Returns false
        /// when an OS lookup threw, and also when nothing matched, but the second case only on
        /// Windows with DEBUG logging on.
        /// </summary>
        private static bool FindReaders(string counterSpec, ref List<PerformanceCounterReader> readers, bool wildCardsEnabled, log4net.Core.Level level, bool addToCurrent)
        {
            var newReaders = new List<PerformanceCounterReader>();
            bool exists = false;
            bool success = true;

            var entries = counterSpec.Split(';');

            // One id covers the whole spec, so every reader a wildcard spec yields shares that id.
            int id = GetCounterId(counterSpec);

            if (entries.Length == 3 && entries[0].Length > 0)
            {
                var category = entries[0].Trim();
                var counter = entries[1].Trim();
                var instance = entries[2].Trim();

                string defaultNetClrInstance = PerformanceCounterUtils.PerformanceCounterNetClrInstance;
                string defaultProcess = PerformanceCounterUtils.PerformanceCounterProcessInstance;
                // A named instance other than "worker" replaces both defaults, except in specs
                // starting with the prefix tested here. The pinned value only reaches in-process
                // readers, since the OS search below uses a non-"worker" instance directly.
                if (!instance.Equals("worker") && !counterSpec.StartsWith("Elteno", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Pins down the specified process/clr instance
                    defaultProcess = defaultNetClrInstance = instance;
                }

                // *** First try to find our own reader, if they exist.
                foreach (var counterProducer in PerformanceCounterValueProducer.Counters)
                {
                    // Category and counter are matched with Smatch, so with wildcards an empty
                    // counter part selects every producer in the category. Each match gives one
                    // reader, with defaultProcess as its instance.
                    if (Smatch(category, counterProducer.CategoryName, wildCardsEnabled) && Smatch(counter, counterProducer.Name, wildCardsEnabled))
                    {
                        // Keyed without an instance, so with addToCurrent a producer is added only
                        // once, however many specs name it.
                        var counterId = CounterStrings.Format(counterProducer.CategoryName, counterProducer.Name, null).ToLowerInvariant();
                        if (addToCurrent)
                        {
                            if (!AddedCounters.Contains(counterId))
                            {
                                //Our counters don't support instances
                                newReaders.Add(new PerformanceCounterReader(counterProducer, defaultProcess, level, id));
                                AddedCounters.Add(counterId);
                            }
                        }
                        else
                        {
                            //Our counters don't support instances
                            newReaders.Add(new PerformanceCounterReader(counterProducer, defaultProcess, level, id));
                        }
                        exists = true;
                    }
                }

                if (!exists)
                {
                    // *** The counter was not one of our own, so let's find it (and all its associated instances) in the OS.
                    CacheListOfCategoriesIfNeeded();
                    try
                    {
                        PerformanceCounterCategory counterCategory;

                        // Categories are looked up by lower-cased name; an unknown category, or a
                        // map that could not be built, leaves exists false.
                        if (PerformanceCounterCategories != null && PerformanceCounterCategories.TryGetValue(category.ToLowerInvariant(), out counterCategory))
                        {
                            var instanceToUse = instance;
                            // "worker" resolves to the current .NET CLR instance in any category
                            // whose name contains ".NET CLR", and to the current Process instance
                            // in Process. In any other category it stays the literal text
                            // "worker".
                            if (instanceToUse == "worker")
                            {
                                var categoryName = counterCategory.CategoryName;
                                if (categoryName.ContainsOrdinal(".NET CLR"))
                                {
                                    instanceToUse = defaultNetClrInstance;
                                }
                                else if (categoryName == "Process")
                                {
                                    instanceToUse = defaultProcess;
                                }
                            }

                            // Categories enter the map in the same step that records their
                            // instance names, and this indexer relies on that.
                            var currentCategoryInstances = InstanceNames[counterCategory];

                            // The single empty instance then matches through Smatch, and
                            // GetCounters is called without an instance for it.
                            if (currentCategoryInstances.Count == 0)
                            {
                                //If it has no instances, make it a category with one empty instance anyway (fixes error for the ".NET Memory Cache 4.0" category)
                                currentCategoryInstances = new List<string>(1) { string.Empty };
                            }
                            if (performanceCounters == null)
                            {
                                performanceCounters = new Dictionary<Pair<PerformanceCounterCategory, string>, IList<PerformanceCounter>>();
                            }

                            foreach (string inst in currentCategoryInstances)
                            {
                                // Instances are matched with wildcards on whatever
                                // wildCardsEnabled says, so an empty instance part, as in
                                // "Process;Private Bytes;", selects every instance of the category
                                // and makes a reader for each.
                                if (Smatch(instanceToUse, inst, true))
                                {
                                    var key = new Pair<PerformanceCounterCategory, string>(counterCategory, inst);
                                    IList<PerformanceCounter> currentInstanceCounters;
                                    // GetCounters is asked once per category and instance; later
                                    // specs reuse the cached array and the same PerformanceCounter
                                    // objects.
                                    if (!performanceCounters.TryGetValue(key, out currentInstanceCounters))
                                    {
                                        currentInstanceCounters = string.IsNullOrEmpty(inst)
                                            ? counterCategory.GetCounters()
                                            : counterCategory.GetCounters(inst);
                                        performanceCounters.Add(key, currentInstanceCounters);
                                    }

                                    foreach (var cntr in currentInstanceCounters)
                                    {
                                        // Counter names are also matched with wildcards on, so an
                                        // empty counter part selects every counter of the
                                        // instance.
                                        if (Smatch(counter, cntr.CounterName, true))
                                        {
                                            // The id includes the instance, so the same counter on
                                            // two instances makes two entries in AddedCounters.
                                            var counterId = CounterStrings.Format(category, cntr.CounterName, inst).ToLowerInvariant();
                                            try
                                            {
                                                if (addToCurrent)
                                                {
                                                    if (!AddedCounters.Contains(counterId))
                                                    {
                                                        AddReaders(cntr, newReaders, level, id);
                                                        AddedCounters.Add(counterId);
                                                    }
                                                }
                                                else
                                                {
                                                    AddReaders(cntr, newReaders, level, id);
                                                }
                                            }
                                            catch (InvalidOperationException)
                                            {
                                                // Call was NextValue
                                                Log.InfoFormat("Could not read performance counter {0}, skipping it.", counterId);
                                                // If NextValue throws, AddReaders has already
                                                // appended the reader, but its id is not recorded in
                                                // AddedCounters and exists is not set for it.
                                                continue;
                                            }
                                            exists = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // Any other exception marks the spec failed; readers gathered before it
                        // are still appended below.
                        success = false;
                        PerformanceCounterUtils.HandleException(x, "setting up the performance counters", category, counter);
                    }
                }
            }

            if (!exists)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && Log.IsDebugEnabled)
                {
                    Log.Debug("Could not find performance counters matching: " + counterSpec);
                    success = false;
                }
            }
            // New readers reach the caller's list in one step, after the search.
            readers.AddRange(newReaders);
            return success;
        }

        /// <summary>
        /// Wraps an OS counter in a reader and, except for Process counters, reads it once to prime
        /// it. An InvalidOperationException from that read reaches FindReaders after the reader was
        /// added.
        /// </summary>
        private static void AddReaders(System.Diagnostics.PerformanceCounter counter, List<PerformanceCounterReader> newReaders, log4net.Core.Level level, int id)
        {
            newReaders.Add(new PerformanceCounterReader(counter, level, id));

            if (counter.CategoryName != "Process")
            {
                // This reads the value for the first time, but we won't save it. It's needed by some counters.
                counter.NextValue();
            }
        }

        /// <summary>
        /// Builds the category cache on a background thread when that hasn't been done yet and the
        /// platform is Windows, so a later FindReaders call can find the cache ready. The lock
        /// keeps this build from overlapping one started elsewhere.
        /// </summary>
        internal static void CacheListOfCategoriesIfNeededInBackground()
        {
            if (cacheListOfCategoriesDone || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }
            Thread t = new Thread(state => { CacheListOfCategoriesIfNeeded(); });
            BackgroundThread.SetupBackgroundThread("Run CacheListOfCategoriesIfNeeded", t, ApartmentState.Unknown, true);
        }

        /// <summary>
        /// Drops the cached category map so the next lookup rebuilds it from the OS. InstanceNames
        /// and performanceCounters are left as they are.
        /// </summary>
        internal static void ResetPerformanceCounterCategoryCache()
        {
            lock (listOfCategoriesLock)
            {
                cacheListOfCategoriesDone = false;
                PerformanceCounterCategories = null;
            }
        }

        /// <summary>
        /// Double-checked build: a cheap null check outside the lock, repeated inside so a thread
        /// that waited doesn't build the map again. On non-Windows platforms it does nothing and
        /// the map stays null. If GetCategories throws, the map stays null and the next call tries
        /// again.
        /// </summary>
        private static void CacheListOfCategoriesIfNeeded()
        {
            if (PerformanceCounterCategories != null || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }
            lock (listOfCategoriesLock)
            {
                if (PerformanceCounterCategories == null)
                {
                    try
                    {
                        // Lists every category on the machine; the instance names of each one are
                        // read below.
                        PerformanceCounterCategory[] categories = PerformanceCounterCategory.GetCategories();
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug(string.Format("Got {0} categories from PerformanceCounterCategory.GetCategories().", categories.Length));
                        }
                        var categoryMap = new Dictionary<string, PerformanceCounterCategory>();

                        foreach (PerformanceCounterCategory category in categories)
                        {
                            try
                            {

                                // A category whose instance names can't be read is logged and left
                                // out of both the map and InstanceNames; the other categories are
                                // still cached.
                                var categoryName = category.CategoryName.ToLowerInvariant();
                                var instanceNames = category.GetInstanceNames();
                                categoryMap.Add(categoryName, category);
                                InstanceNames.Add(category, instanceNames);
                                if (categoryName.StartsWith(".net clr", StringComparison.OrdinalIgnoreCase) && Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("Found {0} performance counter instances in category {1}.", instanceNames.Length, category.CategoryName);
                                }
                            }
                            catch (Exception x)
                            {
                                Log.Info("Failed to get performance counter instances from the system call " + category.CategoryName + ".GetInstanceNames().", x);
                            }
                        }
                        // Publishes the fully built map in one volatile write, so a thread reading
                        // the field outside the lock sees either null or the complete dictionary.
                        Volatile.Write(ref PerformanceCounterCategories, categoryMap);
                    }
                    catch (Exception x)
                    {
                        Log.Info("Failed to get performance counter categories from the system call \"PerformanceCounterCategory.GetCategories()\".", x);
                    }
                    cacheListOfCategoriesDone = true;
                }
            }
        }
    }
}
