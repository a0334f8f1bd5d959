/*
 * Snapshots the host's health for monitoring. The constructor stores the statuses and counters
 * passed in, while several getters query HealthStatus again on every read, so serialized or logged
 * output mixes construction-time figures with the live state at read time. Each area status is
 * exposed as a string that parses back case-insensitively, and text that does not parse leaves the
 * field unchanged. Explanation turns the combined status into a sentence naming every area that
 * matches it, building the text in two static fields shared by all instances. Contents puts
 * everything on one log line by reading each getter again.
 */
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class MemoryStatusChangedMonitoringEvent : LifeCycleEvent
    {
        /// <summary>
        /// These are the seven area statuses: Status combines them through HealthStatus.CombineAll,
        /// and Explanation compares each one with that combined value.
        /// </summary>
        private HealthStatus.Status cpuStatus;
        private HealthStatus.Status memoryStatus;
        private HealthStatus.Status pagingStatus;
        private HealthStatus.Status sharedNodesStatus;
        private HealthStatus.Status wcfStatus;
        private HealthStatus.Status threadPoolStatus;
        private HealthStatus.Status diskStatus;
        private int uptimeMinutes;
        /// <summary>
        /// averageNodeCpuUsage, averageInstanceCpuUsage, averageCpuUsage, memoryAvailableMb and
        /// memoryAvailablePercentage are never set by the constructor; their getters overwrite them
        /// on each read.
        /// </summary>
        private int averageNodeCpuUsage;
        private int averageInstanceCpuUsage;
        private int averageCpuUsage;
        private readonly double currentNodeCpuUsage;
        private readonly double currentInstanceCpuUsage;
        private readonly double currentInstanceMemoryUsage;
        private readonly int availableScheduledUpdatesSlots;
        private readonly int maxScheduledUpdatesSlots;
        private readonly int outstandingWcfCalls;
        private int memoryAvailableMb;
        private string activeLoggingConfiguration;
        private double numberOfCores;
        private string osVersion;
        private string runsInKubernetes;
        private int memoryAvailablePercentage;
        private readonly int cachedDocs;
        private readonly int openDocs;
        private readonly long runningQueries;
        private readonly bool isAutomationServices;

        public MemoryStatusChangedMonitoringEvent(HealthStatus.Status cpuStatus, HealthStatus.Status memoryStatus,
                                                  HealthStatus.Status pagingStatus, HealthStatus.Status diskStatus,
                                                  HealthStatus.Status sharedNodesStatus, HealthStatus.Status wcfStatus, HealthStatus.Status threadPoolStatus,
                                                  double nodeCurrentCpu, double instanceCurrentCpu, long instanceCurrentMemory,
                                                  int cachedDocs, int openDocs, long runningQueries, int outstandingWcfCalls, 
                                                  int availableScheduledUpdatesSlots, int maxScheduledUpdatesSlots, bool isAutomationServices,
                                                  string activeLoggingConfiguration, double numberOfCores, string osVersion, string runsInKubernetes,
                                                  int uptimeMinutes)
        {
            this.cpuStatus = cpuStatus;
            this.memoryStatus = memoryStatus;
            this.pagingStatus = pagingStatus;
            this.sharedNodesStatus = sharedNodesStatus;
            this.diskStatus = diskStatus;
            this.wcfStatus = wcfStatus;
            this.threadPoolStatus = threadPoolStatus;
            // CPU figures are rounded to two decimals, so 37.456 becomes 37.46. Memory is
            // converted from long without rounding.
            currentInstanceCpuUsage = Math.Round(instanceCurrentCpu, 2);
            currentNodeCpuUsage = Math.Round(nodeCurrentCpu, 2);
            currentInstanceMemoryUsage = instanceCurrentMemory;
            this.availableScheduledUpdatesSlots = availableScheduledUpdatesSlots;
            this.maxScheduledUpdatesSlots = maxScheduledUpdatesSlots;
            this.outstandingWcfCalls = outstandingWcfCalls;
            this.cachedDocs = cachedDocs;
            this.openDocs = openDocs;
            this.runningQueries = runningQueries;
            this.isAutomationServices = isAutomationServices;
            this.activeLoggingConfiguration = activeLoggingConfiguration;
            this.numberOfCores = numberOfCores;
            this.osVersion = osVersion;
            this.runsInKubernetes = runsInKubernetes;
            this.uptimeMinutes = uptimeMinutes;
        }

        [DataMember]
        public string Status
        {
            // The combined status is computed on every read rather than stored.
            get { return HealthStatus.CombineAll(cpuStatus, memoryStatus, diskStatus, pagingStatus, sharedNodesStatus, wcfStatus, threadPoolStatus).ToString(); }
            private set
            {
                // A parsed value is copied into six area fields, and sharedNodesStatus keeps its
                // own value. Text that does not parse changes nothing.
                if (Enum.TryParse(value, true, out HealthStatus.Status status))
                {
                    cpuStatus = memoryStatus = pagingStatus = diskStatus = wcfStatus = threadPoolStatus = status;
                }
            }
        }

        /// <summary>
        /// Each area status is written as its enum name and read back with case-insensitive
        /// TryParse, so "ok" parses to Ok. A failed parse keeps the current value.
        /// </summary>
        [DataMember]
        public string CpuStatus
        {
            get { return cpuStatus.ToString(); }
            private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { cpuStatus = status; } }
        }

        [DataMember]
        public string MemoryStatus
        {
            get { return memoryStatus.ToString(); }
            private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { memoryStatus = status; } }
        }

        [DataMember]
        public string PagingStatus
        {
            get { return pagingStatus.ToString(); }
            private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { pagingStatus = status; } }
        }

        [DataMember]
        public string ThreadPoolStatus
        {
            get { return threadPoolStatus.ToString(); }
            private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { threadPoolStatus = status;  } }
        }

        [DataMember]
        public string WcfStatus
        {
            get { return wcfStatus.ToString(); }
            private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { wcfStatus = status; } }
        }

        [DataMember]
        public string DiskStatus { get { return diskStatus.ToString(); } private set { if (Enum.TryParse(value, true, out HealthStatus.Status status)) { diskStatus = status; } } }
        /// <summary>
        /// Reads HealthStatus live, clamps the value with GetPercentage and truncates toward zero:
        /// 87.9 gives 87, 130 gives 100, and any negative reading gives -1. The empty private
        /// setter lets the serializer treat the member as read-write, so an incoming value is
        /// dropped and the next read recomputes it.
        /// </summary>
        [DataMember]
        public int AverageCpuUsage { get { averageCpuUsage = (int) GetPercentage(HealthStatus.AverageCpuNodeOrInstance); return averageCpuUsage; } private set { } }
        [DataMember] 
        public int AverageInstanceCpuUsage { get { averageInstanceCpuUsage = (int) GetPercentage(HealthStatus.AverageInstanceCpu); return averageInstanceCpuUsage; } private set { } }
        /// <summary>
        /// This is a truncating cast of the live HealthStatus.AvailableDiskSpace, and no clamping
        /// applies.
        /// </summary>
        [DataMember]
        public int AvailableDiskMb { get { return (int)HealthStatus.AvailableDiskSpace; } private set { } }
        [DataMember]
        public int AverageNodeCpuUsage { get { averageNodeCpuUsage = (int)GetPercentage(HealthStatus.AverageNodeCpu); return averageNodeCpuUsage; } private set { } }
        /// <summary>
        /// UptimeMinutes and the plain counters below return the constructor values, and their
        /// empty setters discard anything read in.
        /// </summary>
        [DataMember]
        public int UptimeMinutes { get { return uptimeMinutes; } private set { } }
        [DataMember]
        public double CurrentInstanceCpuUsage { get { return currentInstanceCpuUsage; } private set { } }
        [DataMember]
        public double CurrentInstanceMemoryUsage { get { return currentInstanceMemoryUsage; } private set { } }
        [DataMember]
        public int OutstandingWcfCalls { get { return outstandingWcfCalls; } private set { } }
        /// <summary>
        /// Negative usage is reported as -1.0. Otherwise the value is usage * 100 /
        /// PhysicalMemorySize rounded to two places, so 2048 against 8192 gives 25.
        /// </summary>
        [DataMember]
        public double CurrentInstanceMemoryUsagePercentage { get { return currentInstanceMemoryUsage >= 0.0 ? Math.Round(currentInstanceMemoryUsage * 100/ HealthStatus.PhysicalMemorySize, 2) : -1.0; } private set { } }
        [DataMember]
        public double CurrentNodeCpuUsage { get { return currentNodeCpuUsage; } private set { } }
        /// <summary>
        /// Live percentage, clamped and truncated the same way as the CPU averages.
        /// </summary>
        [DataMember]
        public int MemoryAvailablePercentage { get { memoryAvailablePercentage = (int)GetPercentage(HealthStatus.CurrentMemoryAvailablePercentage); return memoryAvailablePercentage; } private set { } }
        [DataMember]
        public int AvailableScheduledUpdatesSlots { get { return availableScheduledUpdatesSlots; } private set { } }
        [DataMember]
        public int MaxScheduledUpdatesSlots { get { return maxScheduledUpdatesSlots; } private set { } }
        [DataMember]
        public int CachedDocuments { get { return cachedDocs; } private set { } }
        [DataMember]
        public int OpenDocuments { get { return openDocs; } private set { } }
        [DataMember]
        public long CurrentRunningQueries { get { return runningQueries; } private set { } }
        /// <summary>
        /// Reads HealthStatus on every call and keeps the last value in memoryAvailableMb.
        /// </summary>
        [DataMember]
        public int MemoryAvailableMb { get { memoryAvailableMb = HealthStatus.CurrentMemoryAvailableMb; return memoryAvailableMb; } private set { } }
        [DataMember]
        public string ActiveLoggingConfiguration { get { return activeLoggingConfiguration; } private set { } }
        [DataMember]
        public double NumberOfCores { get { return numberOfCores; } private set { } }
        [DataMember]
        public string OsVersion { get { return osVersion; } private set { } }
        [DataMember]
        public string RunsInKubernetes { get { return runsInKubernetes; } private set { } }

        /// <summary>
        /// Both fields are static, so every instance and every call of Explanation share this state
        /// with AddReason. The getter resets addedReason before it builds the text.
        /// </summary>
        private static bool addedReason = false;
        private static string explanation;
        [DataMember]
        public string Explanation
        {
            get
            {
                // The same CombineAll call also reports onCooldown, which adds a clause after the
                // area reasons.
                var status = HealthStatus.CombineAll(cpuStatus, memoryStatus, diskStatus, pagingStatus, sharedNodesStatus, wcfStatus, threadPoolStatus, out bool onCooldown);
                if (status == HealthStatus.Status.Ok)
                {
                    return "Health status is Ok.";
                }
                // Only areas whose status equals the combined one are named, in the fixed order
                // CPU, memory, WCF, thread pool, disk, paging, shared nodes. For example, Warning
                // with CPU and WCF at Warning yields "Health status is Warning because current CPU
                // % is ... and the number of active WCF calls is ...".
                explanation = $"Health status is {status}";
                addedReason = false;
                if (cpuStatus == status)
                {
                    AddReason(
                        $"current CPU % is {HealthStatus.AverageCpuNodeOrInstance} which is above the limit {HealthStatus.GetCpuLimit(status)}");
                }

                if (memoryStatus == status)
                {
                    // Used memory is derived from the live available percentage, so 30 percent
                    // available reports 70.
                    var currentUsedMemoryPercentage = 100 - MemoryAvailablePercentage;
                    AddReason(
                        $"current RAM usage % is {currentUsedMemoryPercentage} which is above the limit {HealthStatus.GetMemoryLimit(status)}");
                }

                if (wcfStatus == status)
                {
                    AddReason(
                        $"the number of active WCF calls is {outstandingWcfCalls} which is above the limit {HealthStatus.GetWcfLimit(status)}");
                }

                if (threadPoolStatus == status)
                {
                    AddReason(
                        $"the thread pool has been blocked for {HealthStatus.BlockedThreadPoolSeconds:0.0} seconds which is above the limit {HealthStatus.BlockedThreadPoolAfterSecondsExhausted}");
                }

                if (diskStatus == status)
                {
                    // The disk reason reads live free space through AvailableDiskMb and is the one
                    // reason phrased as falling below a limit.
                    AddReason(
                        $"the amount of free MB temp disk space is {AvailableDiskMb} which is below the limit {HealthStatus.GetDiskLimit(status)}");
                }

                if (pagingStatus == status)
                {
                    // The paging reason reports the recently paged out and paged in amounts and
                    // names no limit.
                    AddReason(
                        "the amount of recently paged out data is " + HealthStatus.NewlyPagedOutMB + " MB and paged in " +
                        HealthStatus.NewlyPagedInMB + " MB");
                }

                if (sharedNodesStatus == status)
                {
                    AddReason(
                        $"the number of shared nodes is {HealthStatus.SharedNodesCount} which is above the limit {HealthStatus.GetSharedNodesLimit(status)}");
                }

                // If no area clause was added, the cooldown clause is joined with "because"
                // instead of "and".
                if (onCooldown)
                {
                    AddReason("Still in cooldown from Exhausted");
                }

                // A final period closes the sentence, while the Ok case above returns its own
                // complete text.
                return explanation + ".";
            }
            private set
            {
            }
        }

        /// <summary>
        /// Appends to the static explanation, joining the first reason with "because" and each
        /// later one with "and".
        /// </summary>
        private static void AddReason(string reason)
        {
            string sep = (addedReason) ? "and" : "because";
            explanation = $"{explanation} {sep} {reason}";
            addedReason = true;
        }

        internal override string Contents
        {
            get
            {
                // Automation services hosts log the same two slot counts under different labels,
                // and the values come from the same fields either way.
                string maxScheduledUpdatesSlotsString = isAutomationServices ? "AutomationServicesSlotsCapacity" : "MaxScheduledUpdatesSlots";
                string availableScheduledUpdatesSlotsString = isAutomationServices ? "AutomationServicesSlotsAvailable" : "AvailableScheduledUpdatesSlots";

                // Every getter, including Explanation, runs again here, so the live figures are
                // the ones current when Contents is read. The 0.## format on the int averages has
                // no decimals to trim.
                return $"MemoryStatusChangedMonitoringEvent: Status {Status}, CpuStatus {CpuStatus}, MemoryStatus {MemoryStatus}, PagingStatus {PagingStatus}, WcfStatus {WcfStatus}, ThreadPoolStatus {ThreadPoolStatus}, " +
                    $"DiskStatus {DiskStatus}, AverageCpuUsage {AverageCpuUsage:0.##}, AverageInstanceCpuUsage {AverageInstanceCpuUsage:0.##}, AverageNodeCpuUsage {AverageNodeCpuUsage}, CurrentInstanceCpuUsage {CurrentInstanceCpuUsage:0.##}, CurrentNodeCpuUsage {CurrentNodeCpuUsage:0.##}, MemoryAvailablePercentage {MemoryAvailablePercentage}, " +
                    $"MemoryAvailableMb {MemoryAvailableMb}, CurrentInstanceMemoryUsage {CurrentInstanceMemoryUsage}, CurrentInstanceMemoryUsagePercentage {CurrentInstanceMemoryUsagePercentage:0.##}, AvailableDiskMb {AvailableDiskMb}, OutstandingWcfCalls {OutstandingWcfCalls}, CachedDocuments {CachedDocuments}, OpenDocuments {OpenDocuments}, CurrentRunningQueries {CurrentRunningQueries}, " +
                    $"{availableScheduledUpdatesSlotsString} {AvailableScheduledUpdatesSlots}, {maxScheduledUpdatesSlotsString} {MaxScheduledUpdatesSlots}, UptimeMinutes {uptimeMinutes}, Explanation {Explanation}, ActiveLoggingConfiguration {ActiveLoggingConfiguration}, NumberOfCores {NumberOfCores}, OsVersion {OsVersion}, RunsInKubernetes {RunsInKubernetes}.";
            }
        }
        /// <summary>
        /// Clamps a percentage: values above 100 become 100, negative values become -1, and values
        /// from 0 to 100 pass through unchanged.
        /// </summary>
        private static double GetPercentage(double v)
        {
            if (v > 100)
            {
                return 100f;
            }

            return v < 0 ? -1 : v;
        }
    }
}
