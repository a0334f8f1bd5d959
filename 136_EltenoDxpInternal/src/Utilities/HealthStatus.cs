using System;
using log4net;
using Elteno.Dxp.Internal.Diagnostics;
using CorePC = Elteno.Dxp.Internal.Diagnostics.CorePerformanceCounters;

namespace Elteno.Dxp.Internal.Utilities
{
	internal static class HealthStatus
	{
		private static bool cpuStrainedDisabled = false;
		private static bool memoryStrainedDisabled = false;
		private static bool cpuExhaustedDisabled = false;
		private static bool memoryExhaustedDisabled = false;

		internal enum HealthStatusType
		{
			Memory,
			Cpu
		}

		/// <summary>
		/// The numeric values are ordered so Combine can pick the worse status with a plain
		/// comparison.
		/// </summary>
		internal enum Status
		{
			Ok = 0,
			Strained = 5,
			Exhausted = 8
		}

		internal enum RecoveryAction
		{
			DoNothing = 0,
			/// <summary>
			/// These are bit flags with overlapping combinations: RunMallocTrim is 3,
			/// RunNonBlockingGcAndMallocTrim is 5 and RunNonBlockingGc is 6.
			/// </summary>
			RunGcAndMallocTrim = 1 << 0,
			Recycle = 1 << 1,
			RunMallocTrim = 1 << 1 | RunGcAndMallocTrim,
			RunGc = 1 << 2,
			RunNonBlockingGcAndMallocTrim = 1 << 2 | RunGcAndMallocTrim,
			RunNonBlockingGc = RunGc | Recycle
		}

		private static object LockObject = new object();

		private static ILog Log = LogManager.GetLogger(typeof(HealthStatus));

		private static Status previousStatus = Status.Ok;
		private static DateTime turnedExhaustedAtTime = DateTime.MinValue;

		private static readonly int processorCount = Environment.ProcessorCount;

		internal static float CurrentMemoryAvailablePercentageFloat
		{
			get
			{
				int value = CurrentMemoryAvailablePercentage;
				return (value > 100) ? 100.0f : ((value < 0) ? 0.0f : value);
			}
		}

		internal static long MaxProcessMemoryBytes { get; set; }

		internal static int CurrentMemoryAvailablePercentage { get; set; }

		internal static int CurrentMemoryAvailablePpm { get; set; }

		internal static int CurrentMemoryAvailableMb { get; set; }

		internal static long PhysicalMemorySize { get; set; }

		/// <summary>
		/// Limits of cpu exhausted status.
		/// </summary>
		internal static int ExhaustedCpuLimitUpper { get; set; }

		internal static int ExhaustedCpuLimitLower { get; set; }

		/// <summary>
		/// Limits of cpu strained status.
		/// </summary>
		internal static int StrainedCpuLimitUpper { get; set; }

		internal static int StrainedCpuLimitLower { get; set; }

		internal static bool CpuCountOnlyCurrentProcess { get; set; }

		internal static int ExhaustedCooldownSeconds { get; set; }

		/// <summary>
		/// Minimum Non-lock memory before we start triggering alarms ("Strained")
		/// </summary>
		internal static int ExhaustedMemoryLimitUpper { get; set; }

		/// <summary>
		/// Hysteresis you need to before we return to normal from a "Strained" state
		/// </summary>
		internal static int ExhaustedMemoryLimitLower { get; set; }

		/// <summary>
		/// Minimum Non-lock memory before we start triggering alarms ("Strained")
		/// </summary>
		internal static int StrainedMemoryLimitUpper
		{
			get
			{
				// Round-robin simulation forces memory limits of 2 and 1 so the strained
				// thresholds are reachable.
				return SimulateRoundRobin ? 2 : strainedMemoryLimitUpper;
			}
			set
			{
				strainedMemoryLimitUpper = value;
			}
		}

		private static int strainedMemoryLimitUpper;

		/// <summary>
		/// Hysteresis you need to before we return to normal from a "Strained" state
		/// </summary>
		internal static int StrainedMemoryLimitLower
		{
			get
			{
				return SimulateRoundRobin ? 1 : strainedMemoryLimitLower;
			}
			set
			{
				strainedMemoryLimitLower = value;
			}
		}
		private static int strainedMemoryLimitLower;

		/// <summary>
		/// Uses dedicated memory (private bytes) to estimate the process size for health.
		/// </summary>
		internal static bool UseProcessSizeForHealthStatus { get; set; }

		internal static int MaxProcessSizeLimit { get; set; }

		internal static int MaxConcurrentWebServiceCalls { get; set; }

		/// <summary>
		/// These are for paging.  Right now we are only setting the typeflags, not using the status value itself.
		/// </summary>
		internal static Status PagingStatus { get; set; }

		/// <summary>
		/// These are for shared nodes.  Right now we are only setting the typeflags, not using the status value itself.
		/// </summary>
		internal static Status SharedNodesStatus { get; set; }

		/// <summary>
		/// Number of shared instanced nodes.
		/// </summary>
		internal static long SharedNodesCount { get; set; }

		/// <summary>
		/// Number of shared instanced nodes for strained status.
		/// </summary>
		internal static long SharedNodesStrained { get; set; }

		/// <summary>
		/// Number of shared instanced nodes for exhausted status.
		/// </summary>
		internal static long SharedNodesExhausted { get; set; }

		/// <summary>
		/// WcfCallsPerCore for strained status.
		/// </summary>
		internal static int WcfCallsPerCoreStrained { get; set; }

		/// <summary>
		/// WcfCallsPerCore for exhausted status.
		/// </summary>
		internal static int WcfCallsPerCoreExhausted { get; set; }

		internal static long AvailableDiskSpace { get; set; } = -1;

		/// <summary>
		/// Number of seconds to use for exhausted status.
		/// </summary>
		internal static int BlockedThreadPoolAfterSecondsExhausted { get; set; }
		internal static double BlockedThreadPoolSeconds { get; set; }
		internal static Status BlockedThreadPoolStatus
		{
			get
			{
				//When there are no active WCF calls, the blocked time is not changing and you want to show 
				//zero blocked time but keep showing the value it changed at last and not reset even if 
				//it exceeds the limits.
				//If (for any reason), a snapshot for health is not requested, the blocked time is not 
					//updated and will therefore also keep its value.
				return (BlockedThreadPoolAfterSecondsExhausted > 0 && BlockedThreadPoolSeconds >
					BlockedThreadPoolAfterSecondsExhausted) ? Status.Exhausted : Status.Ok;
			}
		}

		internal static double AverageCpuNodeOrInstance { get; set; }

		internal static double AverageNodeCpu { get; set; }

		internal static double AverageInstanceCpu { get; set; }

		internal static double PagedOutBytes { get; set; }

		internal static double PagedInBytes { get; set; }

		internal static string PagedOutMB
		{
			get { return WebLogger.BytesAsMbString(PagedOutBytes); }
		}

		internal static string PagedInMB
		{
			get { return WebLogger.BytesAsMbString(PagedInBytes); }
		}

		internal static double NewlyPagedOutBytes { get; set; }

		internal static string NewlyPagedOutMB
		{
			get { return WebLogger.BytesAsMbString(NewlyPagedOutBytes); }
		}

		internal static string NewlyPagedInMB
		{
			get { return WebLogger.BytesAsMbString(NewlyPagedInBytes); }
		}

		internal static double NewlyPagedInBytes { get; set; }

		internal static double WorkingSetSize { get; set; }

		internal static string WorkingSetSizeMB
		{
			get { return WebLogger.BytesAsMbString(WorkingSetSize); }
		}

		public static bool UsePagingForHealth { get; set; }

		public static bool UseSharedNodesForHealth { get; set; }

		public static int RecentPagingMinutes { get; set; }

		public static double MaxRecentPagingOutShareOfHeap { get; set; }

		public static double MaxRecentPagingInShareOfHeap { get; set; }

		public static bool UseTempDiskForHealth { get; set; }

		public static bool UseWcfStatsForHealth { get; set; }

		/// <summary>
		/// Severe temp disk problem which affects all operations. ExhaustedTempDiskMb
		/// </summary>
		public static int PanicTempDiskMb { get; set; }

		/// <summary>
		/// Warn when users can't upload/import data, ExhaustedTempDiskInfoMb?
		/// </summary>
		public static int WarnTempDiskMb { get; set; }

		/// <summary>
		/// Too much used, evict users and tell them. StrainedTempDiskMb
		/// </summary>
		public static int InfoTempDiskMb { get; set; }

		/// <summary>
		/// For analysis eviction too small, WarningTempDiskMb?
		/// </summary>
		public static int DebugTempDiskMb { get; set; }

		public static bool SimulateRoundRobin { get; set; }

		internal static string GetMemoryLimit(Status status)
		{
			if (status == Status.Exhausted)
			{
				return string.Format("{0}/{1}", ExhaustedMemoryLimitLower, ExhaustedMemoryLimitUpper);
			}
			else if (status == Status.Strained)
			{
				return string.Format("{0}/{1}", StrainedMemoryLimitLower, StrainedMemoryLimitUpper);
			}
			return string.Empty;
		}

		internal static long GetSharedNodesLimit(Status status)
		{
			return (status == Status.Strained) ? SharedNodesStrained : ((status == Status.Exhausted) ? SharedNodesExhausted : -1);
		}

		internal static int GetWcfLimit(Status status)
		{
			// Limits scale by core count, e.g. 10 calls per core on 8 cores gives 80; -1 means no
			// limit applies to that status.
			return (status == Status.Exhausted) ? WcfCallsPerCoreExhausted * processorCount : ((status == Status.Strained) ? WcfCallsPerCoreStrained * processorCount : -1);
		}

		internal static string GetCpuLimit(Status status)
		{
			if (status == Status.Exhausted)
			{
				return string.Format("{0}/{1}", ExhaustedCpuLimitLower, ExhaustedCpuLimitUpper);
			}
			else if (status == Status.Strained)
			{
				return string.Format("{0}/{1}", StrainedCpuLimitLower, StrainedCpuLimitUpper);
			}
			return string.Empty;
		}

		internal static int GetDiskLimit(Status status)
		{
			return (status == Status.Exhausted) ? PanicTempDiskMb : ((status == Status.Strained) ? InfoTempDiskMb  : -1);
		}

		internal static void ValidateAndSetLevels(HealthStatusType statusType, int exhaustedUpper, int exhaustedLower, int strainedUpper, int strainedLower)
		{
			lock (LockObject)
			{
				if (statusType == HealthStatusType.Cpu)
				{
					//initialize to false, modify to true only when there is an invalid condition
					EvaluateDisabled(exhaustedUpper, exhaustedLower, strainedUpper, strainedLower, out cpuExhaustedDisabled, out cpuStrainedDisabled);
					ExhaustedCpuLimitUpper = cpuExhaustedDisabled ? -1 : exhaustedUpper;
					ExhaustedCpuLimitLower = cpuExhaustedDisabled ? -1 : exhaustedLower;
					StrainedCpuLimitUpper = cpuStrainedDisabled ? -1 : strainedUpper;
					StrainedCpuLimitLower = cpuStrainedDisabled ? -1 : strainedLower;

					Log.Info("ExhaustedCpuLimit: " + ExhaustedCpuLimitUpper + "/" + ExhaustedCpuLimitLower + ", StrainedCpuLimit: " + StrainedCpuLimitUpper + "/" + StrainedCpuLimitLower);
				}
				else
				{
					//initialize to false, modify to true only when there is an invalid condition
					EvaluateDisabled(exhaustedUpper, exhaustedLower, strainedUpper, strainedLower, out memoryExhaustedDisabled, out memoryStrainedDisabled);
					ExhaustedMemoryLimitUpper = memoryExhaustedDisabled ? -1 : exhaustedUpper;
					ExhaustedMemoryLimitLower = memoryExhaustedDisabled ? -1 : exhaustedLower;
					StrainedMemoryLimitUpper = memoryStrainedDisabled ? -1 : strainedUpper;
					StrainedMemoryLimitLower = memoryStrainedDisabled ? -1 : strainedLower;

					Log.Info("ExhaustedMemoryLimit: " + ExhaustedMemoryLimitUpper + "/" + ExhaustedMemoryLimitLower + ", StrainedMemoryLimit: " + StrainedMemoryLimitUpper + "/" + StrainedMemoryLimitLower);
				}
			}
		}

		#region Health Status

		private static Status Combine(Status a, Status b)
		{
			return a >= b ? a : b;
		}

		internal static string CombineAll(Status cpu, Status memory, Status disk,
			Status paging, Status sharedNodes, Status wcf, Status threadPool)
		{
			bool onCooldown;
			Status status = CombineAll(cpu, memory, disk, paging, sharedNodes, wcf, threadPool, out onCooldown);
			return GetHealthString(onCooldown, status);
		}

		/// <summary>
		/// A negative lower bound means it is derived as three below upper, with a floor of zero,
		/// e.g. upper 2 gives 0.
		/// </summary>
		internal static int CalculateLowerValue(int upper, int lower)
		{
			return (lower >= 0) ? lower : Math.Max(upper - 3, 0);
		}

		internal static string GetHealthString(bool cooldown, Status status)
		{
			if (cooldown)
			{
				return string.Format("{0} (Still in cooldown from Exhausted)", status);
			}
			return string.Format("{0}", status);
		}

		internal static Status CombineAll(Status cpu, Status memory, Status disk,
			Status paging, Status sharedNodes, Status wcf, Status threadPool, out bool coolDown)
		{
			coolDown = false;
			Status retval = Combine(cpu, memory);

			if (UsePagingForHealth)
			{
				retval = Combine(retval, paging);
			}

			if (UseTempDiskForHealth)
			{
				retval = Combine(retval, disk);
			}

			if (UseSharedNodesForHealth)
			{
				retval = Combine(retval, sharedNodes);
			}

			if (UseWcfStatsForHealth)
			{
				retval = Combine(retval, wcf);
			}

			// Thread pool status is always included, whatever the Use* switches say.
			retval = Combine(retval, threadPool);

			// Cooldown is tracked only when configured. Once Exhausted, the result stays Exhausted
			// until ExhaustedCooldownSeconds have passed since it was entered, even when all
			// inputs improve.
			if (ExhaustedCooldownSeconds > 0)
			{
				if (previousStatus == Status.Exhausted && retval != Status.Exhausted)
				{
					if ((DateTime.UtcNow - turnedExhaustedAtTime).TotalSeconds < ExhaustedCooldownSeconds)
					{
						retval = previousStatus;
						coolDown = true;
					}
				}
				else if (previousStatus != Status.Exhausted && retval == Status.Exhausted)
				{
					turnedExhaustedAtTime = DateTime.UtcNow;
				}

				// previousStatus holds the reported, possibly held, status, so the cooldown start
				// time is not reset while it is being held.
				previousStatus = retval;
			}

			return retval;
		}

		internal static string FormatLimitSet(int low, int high)
		{
			return (high >= 0) ? Localization.FormatInvariant("{0}-{1}", low, high) : "Disabled";
		}

		internal static Status GetNewLevel(HealthStatusType statusType, double currentValue, Status previousLevel)
		{
			return GetNewLevel(statusType, currentValue, currentValue, previousLevel);
		}

		/// <summary>
		/// Determines the new level based on the current value and the previous level supplied.
		/// </summary>
		/// <param name="statusType">Which type of level are we calculating for, memory or cpu.</param>
		/// <param name="currentStrainedValue">The current real value of cpu or memory.</param>
		/// <param name="currentExhaustedValue">The current real value of cpu or memory.</param>
		/// <param name="previousLevel">The previous level that needs adjustment.</param>
		/// <returns>The current new level.</returns>
		internal static Status GetNewLevel(HealthStatusType statusType, double currentStrainedValue, double currentExhaustedValue, Status previousLevel)
		{
			bool strainedDisabled;
			bool exhaustedDisabled;
			int exhaustedUpper;
			int exhaustedLower;
			int strainedUpper;
			int strainedLower;

			if (statusType == HealthStatusType.Cpu)
			{
				exhaustedDisabled = cpuExhaustedDisabled;
				strainedDisabled = cpuStrainedDisabled;
				exhaustedUpper = HealthStatus.ExhaustedCpuLimitUpper;
				exhaustedLower = HealthStatus.ExhaustedCpuLimitLower;
				strainedUpper = HealthStatus.StrainedCpuLimitUpper;
				strainedLower = HealthStatus.StrainedCpuLimitLower;
			}
			else
			{
				strainedDisabled = memoryStrainedDisabled;
				exhaustedDisabled = memoryExhaustedDisabled;
				exhaustedUpper = HealthStatus.ExhaustedMemoryLimitUpper;
				exhaustedLower = HealthStatus.ExhaustedMemoryLimitLower;
				strainedUpper = HealthStatus.StrainedMemoryLimitUpper;
				strainedLower = HealthStatus.StrainedMemoryLimitLower;
			}

			// With both bands disabled, the level is Ok, or Strained under round-robin simulation.
			if (exhaustedDisabled && strainedDisabled)
			{
				return (SimulateRoundRobin) ? Status.Strained : Status.Ok;
			}

			Status newLevel = previousLevel;
			// Separate lower and upper bounds give hysteresis: a level is left only after the
			// value crosses back past the lower bound, not just below the upper one.
			bool newLevelOk = (currentStrainedValue <= strainedLower);
			bool newLevelStrained = (currentStrainedValue >= strainedUpper);
			bool newLevelOkExhausted = (currentExhaustedValue <= exhaustedLower);
			bool newLevelExhausted = (currentExhaustedValue >= exhaustedUpper);

			if (strainedDisabled)
			{
				switch (previousLevel)
				{
					case Status.Ok:
					{
						if (newLevelExhausted)
						{
							newLevel = Status.Exhausted;
						}
					}
					break;
					case Status.Strained:
					{
						// With strained disabled, a leftover Strained level goes straight to
						// either Exhausted or Ok.
						newLevel = (newLevelExhausted) ? Status.Exhausted : Status.Ok;
					}
					break;
					case Status.Exhausted:
					{
						if (newLevelOkExhausted)
						{
							newLevel = Status.Ok;
						}
					}
					break;
				}
			}
			else if (exhaustedDisabled)
			{
				switch (previousLevel)
				{
					case Status.Ok:
					{
						if (newLevelStrained)
						{
							newLevel = Status.Strained;
						}
					}
					break;

					case Status.Strained:
					{
						if (newLevelOk)
						{
							newLevel = Status.Ok;
						}
					}
					break;

					case Status.Exhausted:
					{
						newLevel = (newLevelOk) ? Status.Ok : Status.Strained;
					}
					break;
				}
			}
			else
			{
				switch (previousLevel)
				{
					case Status.Ok:
					{
						if (newLevelExhausted)
						{
							newLevel = Status.Exhausted;
						}
						else if (newLevelStrained)
						{
							newLevel = Status.Strained;
						}
					}
					break;

					case Status.Strained:
					{
						if (newLevelOk)
						{
							newLevel = Status.Ok;
						}
						else if (newLevelExhausted)
						{
							newLevel = Status.Exhausted;
						}
					}
					break;

					case Status.Exhausted:
					{
						// Dropping from Exhausted goes to Ok only when the value is already below
						// the strained lower bound, and otherwise to Strained once it is below the
						// exhausted lower bound.
						if (newLevelOk)
						{
							newLevel = Status.Ok;
						}
						else if (newLevelOkExhausted)
						{
							newLevel = Status.Strained;
						}
					}
					break;
				}
			}
			return (SimulateRoundRobin && (newLevel == Status.Ok)) ? Status.Strained : newLevel;
		}

		private static void EvaluateDisabled(int exhaustedUpper, int exhaustedLower, int strainedUpper, int strainedLower, out bool exhaustedDisabled, out bool strainedDisabled)
		{
			// A band is disabled when its limits fall outside 0..100 or lower is not below upper.
			// Strained is also disabled when it is not below an enabled exhausted upper.
			exhaustedDisabled = (exhaustedUpper > 100 || exhaustedUpper < 0 || exhaustedLower < 0 || (exhaustedLower >= exhaustedUpper));
			strainedDisabled = (strainedUpper > 100 || strainedUpper < 0 || strainedLower < 0 || (!exhaustedDisabled && (strainedUpper >= exhaustedUpper)) || (strainedLower >= strainedUpper));
		}
		public static int OutstandingWcfCalls
		{
			get
			{
				return WebServicePerformanceCounters.WebService.OutstandingWcfCalls;
			}
		}
		#endregion
		#region Evaluation

		internal static Status CalculateWcfStatus()
		{
			int outstandingWcfCalls = OutstandingWcfCalls;
			
			// A per-core exhausted limit of 0 or less switches off the exhausted check. The
			// strained check is switched off the same way by a strained limit of 0 or less.
			if (WcfCallsPerCoreExhausted > 0 && outstandingWcfCalls >= WcfCallsPerCoreExhausted * processorCount)
			{
				return Status.Exhausted;
			}
			if (WcfCallsPerCoreStrained > 0 && outstandingWcfCalls >= WcfCallsPerCoreStrained * processorCount)
				return Status.Strained;

			return Status.Ok;
		}

		internal static Status CalculateSharedNodesStatus()
		{
			SharedNodesCount = CorePC.DocumentModelFramework.SharedNodesCount;
			if (SharedNodesExhausted > 0 && SharedNodesCount > SharedNodesExhausted)
			{
				SharedNodesStatus = Status.Exhausted;
			}
			else if (SharedNodesStrained > 0 && SharedNodesCount > SharedNodesStrained)
			{
				SharedNodesStatus = Status.Strained;
			}
			else
			{
				SharedNodesStatus = Status.Ok;
			}
			return SharedNodesStatus;
		}

		public static Status CalculateDiskStatus()
		{
			// A negative value means the free space could not be read, and this is reported as Ok.
			if (AvailableDiskSpace < 0)
			{
				//-1 means AvailableDiskSpace could not be read. We don't want that error counter to make the health unknown.
				return Status.Ok;
			}
			if (AvailableDiskSpace < PanicTempDiskMb)
			{
				return Status.Exhausted;
			}
			if (AvailableDiskSpace < InfoTempDiskMb)
			{
				return Status.Strained;
			}
			return Status.Ok;
		}
		#endregion
		#region Configuration

		public static void ValidateAndSetTempDiskLimits(bool useTempDiskForHealth, int panicTempDiskMb, int warningTempDiskMb, int infoTempDiskMb, int debugTempDiskMb)
		{
			UseTempDiskForHealth = useTempDiskForHealth;
			PanicTempDiskMb = panicTempDiskMb;
			// This forces Panic <= Warn <= Info <= Debug, so each threshold is at least the one
			// before it.
			WarnTempDiskMb = Math.Max(warningTempDiskMb, PanicTempDiskMb);
			InfoTempDiskMb = Math.Max(infoTempDiskMb, WarnTempDiskMb);
			DebugTempDiskMb = Math.Max(debugTempDiskMb, InfoTempDiskMb);
		}
		public static void ValidateAndSetWcfLimits(bool useWcfStatsForHealth, int wcfCallsPerCoreExhausted, int wcfCallsPerCoreStrained)
		{
			UseWcfStatsForHealth = useWcfStatsForHealth;
			WcfCallsPerCoreExhausted = wcfCallsPerCoreExhausted;
			// The strained limit is capped at the exhausted one, so Strained never needs more
			// calls than Exhausted.
			WcfCallsPerCoreStrained = Math.Min(wcfCallsPerCoreStrained, WcfCallsPerCoreExhausted);
		}

		public static void ValidateAndSetSharedNodesLimits(bool useSharedNodesForHealth, long sharedNodesExhausted, long sharedNodesStrained)
		{
			UseSharedNodesForHealth = useSharedNodesForHealth;
			SharedNodesExhausted = sharedNodesExhausted;
			SharedNodesStrained = Math.Min(sharedNodesStrained, sharedNodesExhausted);
		}

		public static void ValidateAndSetBlockedThreadPoolLimits(int blockedThreadPoolAfterSecondsExhausted)
		{
			BlockedThreadPoolAfterSecondsExhausted = blockedThreadPoolAfterSecondsExhausted;
		}

		public static void ValidateAndSetPagingLimits(bool usePagingForHealth, int recentPagingMinutes, int maxRecentPagingInShareOfHeapPercentage, int maxRecentPagingOutShareOfHeapPercentage)
		{
			UsePagingForHealth = usePagingForHealth;
			RecentPagingMinutes = recentPagingMinutes;
			// Percentages are stored as fractions, e.g. 25 becomes 0.25.
			MaxRecentPagingInShareOfHeap = 0.01 * maxRecentPagingInShareOfHeapPercentage;
			MaxRecentPagingOutShareOfHeap = 0.01 * maxRecentPagingOutShareOfHeapPercentage;
		}
		#endregion
	}
}
