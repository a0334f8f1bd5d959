using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Records timed blocks while logging is on: <see cref="BeginBlock"/> writes a "BEGIN name"
	/// entry and disposing its result an "END name" entry, on a list per thread. TimingStats pairs
	/// them after <see cref="Stop"/>.
	/// </summary>
	internal static class Timing
	{
		private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();
		private static readonly object SyncRoot = new object();
		private static readonly List<List<TimingLogEntry>> Lists = new List<List<TimingLogEntry>>();
		private static long startTicks;

		[ThreadStatic]
		private static List<TimingLogEntry> threadList;

		[ThreadStatic]
		private static int threadListGeneration;

		private static int generation = 1;

		private static volatile bool isLogging;

		/// <summary>
		/// Whether entries are being recorded.
		/// </summary>
		internal static bool IsLogging
		{
			get { return isLogging; }
		}

		/// <summary>
		/// The ticks of the timing stopwatch now.
		/// </summary>
		internal static long StopwatchElapsedTicks
		{
			get { return Stopwatch.ElapsedTicks; }
		}

		/// <summary>
		/// Starts recording, with empty lists.
		/// </summary>
		internal static void Start()
		{
			lock (SyncRoot)
			{
				Lists.Clear();
				generation++;
				startTicks = Stopwatch.ElapsedTicks;
				isLogging = true;
			}
		}

		/// <summary>
		/// Stops recording and returns the lists recorded since <see cref="Start"/>, one a thread.
		/// </summary>
		internal static IList<TimingLogEntry>[] Stop(out long startTick, out long stopTick)
		{
			lock (SyncRoot)
			{
				isLogging = false;
				startTick = startTicks;
				stopTick = Stopwatch.ElapsedTicks;
				var result = new IList<TimingLogEntry>[Lists.Count];
				for (int i = 0; i < Lists.Count; i++)
				{
					lock (Lists[i])
					{
						result[i] = Lists[i].ToArray();
					}
				}
				Lists.Clear();
				generation++;
				return result;
			}
		}

		/// <summary>
		/// Records the start of the block <paramref name="name"/>; disposing the result records
		/// its end.
		/// </summary>
		internal static BlockTimer BeginBlock(string name)
		{
			if (!isLogging)
			{
				return new BlockTimer(null);
			}
			Add("BEGIN " + name);
			return new BlockTimer(name);
		}

		/// <summary>
		/// Records the start of the block <paramref name="name"/> and returns the name, which is
		/// passed to <see cref="EndBlock"/> at its end (the form before <see cref="BeginBlock"/>).
		/// </summary>
		internal static string BeginBlockOld(string name)
		{
			if (isLogging)
			{
				Add("BEGIN " + name);
			}
			return name;
		}

		/// <summary>
		/// Records the end of the block <paramref name="name"/>.
		/// </summary>
		internal static void EndBlock(string name)
		{
			if (isLogging)
			{
				Add("END " + name);
			}
		}

		/// <summary>
		/// Records a single event.
		/// </summary>
		internal static void Event(string message)
		{
			if (isLogging)
			{
				Add(message);
			}
		}

		private static void Add(string message)
		{
			var list = threadList;
			if (list == null || threadListGeneration != generation)
			{
				lock (SyncRoot)
				{
					list = new List<TimingLogEntry>();
					Lists.Add(list);
					threadList = list;
					threadListGeneration = generation;
				}
			}
			lock (list)
			{
				list.Add(new TimingLogEntry(message, Stopwatch.ElapsedTicks));
			}
		}
	}
}
