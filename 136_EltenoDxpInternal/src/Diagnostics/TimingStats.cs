using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using static Elteno.Dxp.Internal.Utilities.TimingLogEntry;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Running count, sum, sum of squares, min and max of timings in seconds, so mean and deviation
	/// need no stored samples.
	/// </summary>
	internal class TimingStats
	{
		/// <summary>
		/// Stopwatch ticks per second; ticks divided by this gives seconds.
		/// </summary>
		internal static double TicksPerSecond => Stopwatch.Frequency;

		private readonly string name;
		private int count;
		private double timeMax;
		private double timeMin;
		private double timeTotal;
		private double timeSquaredTotal;

		internal TimingStats(string name)
		{
			count = 0;
			timeTotal = 0.0;
			timeSquaredTotal = 0.0;
			timeMax = -1.0;                // Force the first time to come in as max.
			timeMin = 1e99;                // Force the first time to come in as min.
			this.name = name;
		}

		internal string Name => name;

		/// <summary>
		/// Gets the sum of all the times in the set.
		/// </summary>
		internal double Total => timeTotal;

		/// <summary>
		/// Gets the maximum value in the set.
		/// </summary>
		internal double Max => timeMax;

		/// <summary>
		/// Gets the minimum value in the set.
		/// </summary>
		internal double Min => timeMin;

		/// <summary>
		/// Gets the number of items in the set.
		/// </summary>
		internal int Count => count;

		/// <summary>
		/// Gets the mean value of the set.
		/// </summary>
		internal double Average
		{
			get
			{
				if (count == 0)
				{
					// -1 marks an empty set, since a real mean is never negative.
					return -1.0;
				}
				return timeTotal / count;
			}
		}

		/// <summary>
		/// Gets the standard deviation of the set.
		/// </summary>
		internal double StdDev
		{
			get
			{
				// The sample deviation divides by count minus 1, so it is undefined for one sample
				// and 0 is returned.
				if (count <= 1)
				{
					return 0.0;
				}
				// According to http://mathworld.wolfram.com/StandardDeviation.html
				return
				  Math.Sqrt((timeSquaredTotal / count - Average * Average) * count / (count - 1));
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddOne(long ticks)
		{
			count++;
			var seconds = ticks / TicksPerSecond;
			timeTotal += seconds;
			timeSquaredTotal += seconds * seconds;
			if (seconds > timeMax)
			{
				timeMax = seconds;
			}
			if (seconds < timeMin)
			{
				timeMin = seconds;
			}
		}
	}

	/// <summary>
	///     Keeps track of timings for specified blocks in a test.
	/// </summary>
	internal class TimingStatsCollection
	{
		private readonly Dictionary<string, TimingStats> timingStatsDictionary;
		private readonly double minTimeToLog;

		internal TimingStatsCollection(double minTimeToLog)
		{
			timingStatsDictionary = new Dictionary<string, TimingStats>();
			this.minTimeToLog = minTimeToLog;
		}

		/// <summary>
		/// Pairs BEGIN/END entries from the stopped timing lists into stats and the detailed log,
		/// restarting timing unless finalCall. Returns the number of lists, or 0 when timing is
		/// off.
		/// </summary>
		internal int CalculateTimings(bool finalCall)
		{
			if (!Timing.IsLogging)
			{
				return 0;
			}

			// A block of timing statements is terminated by the
			// continuation timing of the arrow/reference entry that follows it.
			DateTime timeStampDateTime = WebLogger.SetNowString(out string timeStamp, out string timeStampUtc);
			// This reference row is logged before Stop so it falls inside the block being closed.
			DetailedTimingLog("CalculateTimings", RowType.Reference, 0, Timing.StopwatchElapsedTicks, timeStamp, timeStampUtc, timeStampDateTime);

			IList<TimingLogEntry>[] lists = Timing.Stop(out _, out _);

			if (!finalCall)
			{
				Timing.Start();
			}

			// Calculate time for each datum by finding match.
			foreach (var loggingList in lists)
			{
				for (int k = 0; k < loggingList.Count; k++)
				{
					if (IsBegin(loggingList[k]))
					{
						int i = k;
						string name = EntryName(loggingList[k]);
						// Each BEGIN pairs with the nearest later non-BEGIN entry of the same
						// name; nested same-name blocks therefore pair inner-first only when the
						// inner BEGIN comes later.
						for (int j = i + 1; j < loggingList.Count; j++)
						{
							if (EntryName(loggingList[j]).EqualsOrdinal(name) && !IsBegin(loggingList[j]))
							{
								long ticks = loggingList[j].Tick - loggingList[k].Tick;
								Add(name, ticks);
								DetailedTimingLog(name, RowType.Timing, ticks / TimingStats.TicksPerSecond, loggingList[k].Tick, timeStamp, timeStampUtc, timeStampDateTime);
								// Matched entries are nulled so they are not paired again and are
								// skipped as unmatched below.
								loggingList[k] = null;
								loggingList[j] = null;
								break;
							}
						}
					}
				}
				// Entries left unpaired are logged as Entry or Exit rows with zero duration.
				for (int k = 0; k < loggingList.Count; k++)
				{
					if (loggingList[k] != null)
					{
						RowType type = IsBegin(loggingList[k]) ? RowType.Entry : RowType.Exit;
						DetailedTimingLog(EntryName(loggingList[k]), type, 0, loggingList[k].Tick, timeStamp, timeStampUtc, timeStampDateTime);
					}
				}
			}
			return lists.Length;
		}

		internal void DetailedTimingLog(string eventName, RowType type, double time, long tick, string timeStamp, string timeStampUtc, DateTime timeStampDateTime)
		{
			if (WebLogger.DetailedTimingLog.IsInfoEnabled)
			{
				// Timing rows shorter than minTimeToLog are dropped; other row types are always
				// logged, at Debug level.
				if (time >= minTimeToLog || type != RowType.Timing)
				{
					double ticksToSeconds = tick / TimingStats.TicksPerSecond;
					var level = type == RowType.Timing ? log4net.Core.Level.Info : log4net.Core.Level.Debug;

					WebLogger.DetailedTimingLog.LogDetailedTimingEvent(level, ticksToSeconds, eventName, type, time, timeStamp, timeStampUtc, timeStampDateTime);
				}
			}
		}

		internal List<TimingStats> SortedTimingStatistics(double minimumTime)
		{
			var list = new List<TimingStats>();
			foreach (TimingStats item in timingStatsDictionary.Values)
			{
				if (item.Total >= minimumTime)
				{
					list.Add(item);
				}
			}
			// Sorts by total time, largest first.
			list.Sort(CompareTimingStatsTotal);
			return list;
		}

		private static bool IsBegin(TimingLogEntry entry)
		{
			if (entry == null)
			{
				return false;
			}
			return entry.Message.StartsWith("BEGIN", StringComparison.Ordinal);
		}

		private static string EntryName(TimingLogEntry entry)
		{
			if (entry == null)
			{
				return string.Empty;
			}
			// The name is the message without a leading BEGIN or END and following spaces, so
			// "BEGIN Load" and "END Load" both give "Load".
			return Regex.Replace(entry.Message, "^(END|BEGIN) *", string.Empty);
		}

		private static int CompareTimingStatsTotal(TimingStats a, TimingStats b)
		{
			if (a.Total == b.Total)
			{
				return 0;
			}
			if (a.Total > b.Total)
			{
				return -1;
			}
			return 1;
		}

		private void Add(string name, long ticks)
		{
			timingStatsDictionary.TryGetValue(name, out TimingStats timingStats);
			if (timingStats == null)
			{
				timingStats = new TimingStats(name);
				timingStatsDictionary.Add(name, timingStats);
			}
			timingStats.AddOne(ticks);
		}
	}
}
