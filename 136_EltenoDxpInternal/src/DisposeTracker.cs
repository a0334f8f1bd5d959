using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Properties = global::Elteno.Dxp.Internal.Properties;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Tracks instances that were allocated which the garbage collector
	/// did not clean up.
	/// </summary>
	internal abstract class DisposeTracker : IDisposable
	{
		/// <summary>
		/// Keyed by tracked type full name; the pair holds last hit time and the count of logged
		/// hits that carried a stack trace.
		/// </summary>
		private static readonly Dictionary<string, Pair<DateTime, int>> disposeTrackerHits = new Dictionary<string, Pair<DateTime, int>>();
		private static readonly object disposeTrackerHitsLock = new object();
		/// <summary>
		/// Zero or less turns off stack trace escalation and the cleanup of old hits.
		/// </summary>
		private static int enableDisposeTrackerStackTracesAfterHits = Properties.Settings.Default.EnableDisposeTrackerStackTracesAfterHits;
		private static int clearDisposeTrackerHitsAfterHours = Properties.Settings.Default.ClearDisposeTrackerHitsAfterHours;

		private readonly DateTime utcAllocationTime;

		/// <summary>
		/// Subclasses must implement this function and log the message to the
		/// approprite logger.
		/// </summary>
		/// <param name="message">
		/// The message to log.
		/// </param>
		protected abstract void LogMessage(string message);

		/// <summary>
		/// Subclasses must implement this function to return the real type of the instance being tracked.
		/// </summary>
		protected abstract Type GetTrackedType();

		/// <summary>
		/// Sets new values for EnableDisposeTrackerStackTracesAfterHits and ClearDisposeTrackerHitsAfterHours.
		/// </summary>
		internal static void SetEnableDisposeTrackerStackTracesAfterHits(int hits, int hours)
		{
			enableDisposeTrackerStackTracesAfterHits = hits;
			clearDisposeTrackerHitsAfterHours = hours;
		}

		/// <summary>
		/// Reverts EnableDisposeTrackerStackTracesAfterHits and ClearDisposeTrackerHitsAfterHours to their defaults.
		/// </summary>
		internal static void RevertEnableDisposeTrackerStackTracesAfterHits()
		{
			enableDisposeTrackerStackTracesAfterHits = global::Elteno.Dxp.Internal.Properties.Settings.Default.EnableDisposeTrackerStackTracesAfterHits;
			clearDisposeTrackerHitsAfterHours = global::Elteno.Dxp.Internal.Properties.Settings.Default.ClearDisposeTrackerHitsAfterHours;
		}

		/// <summary>
		/// Clears any dispose tracker hit that is older than clearDisposeTrackerHitsAfterHours.
		/// </summary>
		internal static void ClearOldDisposeTrackerHits()
		{
			if (enableDisposeTrackerStackTracesAfterHits <= 0 || clearDisposeTrackerHitsAfterHours <= 0)
			{
				return;
			}
			lock (disposeTrackerHitsLock)
			{
				DateTime now = DateTime.UtcNow;
				List<string> discardedHits = new List<string>();
				foreach (KeyValuePair<string, Pair<DateTime, int>> hit in disposeTrackerHits)
				{
					// Entries whose last hit is older than the limit are collected first and
					// removed afterwards, since a dictionary cannot change during enumeration.
					if (now.Subtract(hit.Value.First).TotalHours > clearDisposeTrackerHitsAfterHours)
					{
						discardedHits.Add(hit.Key);
					}
				}

				foreach (string key in discardedHits)
				{
					disposeTrackerHits.Remove(key);
				}
			}
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public DisposeTracker()
		{
			CorePerformanceCounters.Application.IncreaseDisposeTrackers();
			this.utcAllocationTime = DateTime.UtcNow;
		}

		/// <summary>
		/// A subclass may override this function to append to the log message
		/// that is created in case the instance was not disposed.
		/// </summary>
		protected virtual bool AppendToLogMessage(StringBuilder strBuilder)
		{
			return false;
		}

		/// <summary>
		/// If this gets called it means the dispose-pattern has not been
		/// correctly followed and resources that the class uses will not be
		/// released until the application exits.
		/// </summary>
		~DisposeTracker()
		{
			// The tracker was never disposed; Dispose suppresses this finalizer, so the counter is
			// decreased exactly once on either path.
			CorePerformanceCounters.Application.IncreaseDisposeTrackerFinalized();
			CorePerformanceCounters.Application.DecreaseDisposeTrackers();
			OnFinalized();
		}

		/// <summary>
		/// This function is called once an object's Dispose method is called
		/// to make sure that no warning about missing dispose methods is given.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			CorePerformanceCounters.Application.DecreaseDisposeTrackers();
		}

		private void OnFinalized()
		{
			string logMessage = this.GetLogMessage();

			LogMessage(logMessage);

			if (enableDisposeTrackerStackTracesAfterHits > 0)
			{
				string trackedTypeFullName = GetTrackedType().FullName;
				if (trackedTypeFullName != null)
				{
					AddDisposeTrackerHit(false, trackedTypeFullName);
				}
			}
		}

		private static void AddDisposeTrackerHit(bool hasStackTrace, string type)
		{
			// A finalization without a stack trace adds 0, only refreshing the timestamp; so a
			// type first gets an entry with count 0, which makes ShouldAddStackTrace true.
			int hitIncrement = hasStackTrace ? 1 : 0;
			lock (disposeTrackerHitsLock)
			{
				if (disposeTrackerHits.ContainsKey(type))
				{
					int newHitCount = disposeTrackerHits[type].Second + hitIncrement;
					disposeTrackerHits[type] = Pair.Create(DateTime.UtcNow, newHitCount);
				}
				else
				{
					disposeTrackerHits[type] = Pair.Create(DateTime.UtcNow, hitIncrement);
				}
			}
		}

		internal static bool ShouldAddStackTrace(string type)
		{
			if (enableDisposeTrackerStackTracesAfterHits <= 0)
			{
				return false;
			}
			lock (disposeTrackerHitsLock)
			{
				if (!disposeTrackerHits.ContainsKey(type))
				{
					return false;
				}

				// Stack traces are captured until the count of traced hits exceeds the limit; with
				// limit 3, hits 0 to 3 still trace, and from 4 on they stop.
				return disposeTrackerHits[type].Second <= enableDisposeTrackerStackTracesAfterHits;
			}
		}

		private string GetLogMessage()
		{
			var strBuilder = new StringBuilder();

			string typeFullName = GetTrackedType().FullName;
			// Allocation time is stored in UTC and printed in local time with offset, using the
			// invariant culture so the format does not depend on the user's settings.
			string formattedDateTime = utcAllocationTime.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss,fffK", CultureInfo.InvariantCulture);
			strBuilder.AppendLine(Localization.FormatInvariant("An instance of type {0} allocated at {1} has been finalized before the associated resources have been released.", typeFullName, formattedDateTime));

			bool hasFootnote = AppendToLogMessage(strBuilder);

			if (hasFootnote)
			{
				// Counted here, before OnFinalized adds its untraced hit, so one finalization may
				// refresh the entry twice.
				AddDisposeTrackerHit(true, typeFullName);
			}

			// Trailing line breaks from AppendLine are trimmed so the log entry does not end in
			// empty lines.
			return strBuilder.ToString().TrimEnd('\n', '\r', ' ');
		}

		/// <summary>
		/// Checks for a null-value for the supplied reference and invokes the Dispose-method on it if not null.
		/// </summary>
		/// <param name="disposeTracker">A potentially null reference to a dispose tracker.</param>
		public static void DisposeAndClear(ref DisposeTracker disposeTracker)
		{
			if (disposeTracker != null)
			{
				disposeTracker.Dispose();

				disposeTracker = null;
			}
		}
	}

	//
	// The class below handles creation and logging of the different kinds
	// of DisposeTracker instances that exist.
	//
	internal static class DisposeTrackerLog<T>
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DisposeTrackerLog<T>));

		// This class either logs in trace-mode, which doesn't pollute the log but may require
		// client/support to turn trace-level logging on for the right categories.
		// The alternative is to log in warn-mode which always logs but so it might provide noise
		// in case of the garbage popping up usually because external EDA supplier gubber fighting bugs.
		private class TraceLoggingDisposeTrackerWithAllocationCallstack : DisposeTrackerWithAllocationCallstack
		{
			protected override void LogMessage(string message)
			{
				TraceLogger.Trace(Log, message);
			}

			protected override Type GetTrackedType()
			{
				return typeof(T);
			}
		}

		private class WarnLoggingDisposeTrackerWithoutAllocationCallstack : DisposeTrackerWithoutAllocationCallstack
		{
			protected override void LogMessage(string message)
			{
				Log.Warn(message);
			}

			protected override Type GetTrackedType()
			{
				return typeof(T);
			}
		}

		private class WarnLoggingDisposeTrackerWithAllocationCallstack : DisposeTrackerWithAllocationCallstack
		{
			protected override void LogMessage(string message)
			{
				Log.Warn(message);
			}

			protected override Type GetTrackedType()
			{
				return typeof(T);
			}
		}

		public static DisposeTracker CreateDisposeTracker(DisposeTrackerLogOverhead overhead = DisposeTrackerLogOverhead.Normal)
		{
			// Any of these forces capture of the allocation stack, overriding the requested
			// overhead.
			if (Diagnostics.WebLogger.AlwaysTrackAllocationCallstack ||
				TraceLogger.IsTraceEnabled(Log) || 
				DisposeTracker.ShouldAddStackTrace(typeof(T).FullName))
			{
				return new WarnLoggingDisposeTrackerWithAllocationCallstack();
			}

			if (overhead == DisposeTrackerLogOverhead.High)
			{
				return new WarnLoggingDisposeTrackerWithAllocationCallstack();
			}

			if (overhead == DisposeTrackerLogOverhead.Low)
			{
				return new WarnLoggingDisposeTrackerWithoutAllocationCallstack();
			}

			// Other overhead values get no tracker, so callers must accept null.
			return null;
		}
	}

	///<summary>
	/// A dispose tracker that also tracks the allocation call stack for the
	/// object. Use this when debugging this garbage collection issues. Switch
	/// manually to this version by modifying the call to DisposeTrackerLog^lt;T^gt;.CreateDisposeTracker().
	///</summary>
	///<remarks>
	/// This class has the advantage of letting us track where instances are allocated when debugging, but it also comes with a high cost of
	/// capturing the allocation call stack.
	///</remarks>
	[DoNotUseOutsideAssembly]
	internal abstract class DisposeTrackerWithAllocationCallstack : DisposeTracker
	{
		private readonly StackTrace stacktrace;

		protected DisposeTrackerWithAllocationCallstack()
		{
			// Captured with file information at construction, which is the cost this class carries
			// for every allocation.
			this.stacktrace = new StackTrace(true);
		}

		protected sealed override bool AppendToLogMessage(StringBuilder strBuilder)
		{
			strBuilder.AppendLine("Allocation call stack:");

			strBuilder.AppendLine(this.stacktrace.ToString());

			return true;
		}
	}

	///<summary>
	/// A dispose tracker that does not track the object's allocation call stack.
	///</summary>
	[DoNotUseOutsideAssembly]
	internal abstract class DisposeTrackerWithoutAllocationCallstack : DisposeTracker
	{
		protected DisposeTrackerWithoutAllocationCallstack()
		{
		}
	}
}
