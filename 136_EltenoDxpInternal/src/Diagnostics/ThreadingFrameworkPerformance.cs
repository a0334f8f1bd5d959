using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Storage of performance counters for Elteno metrics
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ThreadingFrameworkPerformance : PerformanceObject
	{
		#region Meta data

		/* Note that there are two primary types of counters:
		 *
		 * 	(a count)  represents the number of instances or actions over
		 * 			   some period of time.  For example, the number of
		 * 			   updated events we've received over the last time
		 * 			   period or the number of remote calls we've completed.
		 *
		 *  (a rate)  represents some rate or percentage of events or
		 *  		  actions over the period of time.  For example,
		 *  		  the number of events we've handled over a minute.
		 *
		 * Some counters can contain both counts and a corresponding rate
		 * measure.  For example, a single remote call has a duration and a
		 * single rate.  The count represents the number of remote calls
		 * and the rate over a time period.
		 *
		 * It's best to use these naming conventions:
		 *
		 * For averages:
		 *
		 *  - final measure:  things or whatnot
		 *  - base measure:   things or whatnot base
		 *  - your call try to avoid the "avg" or "average" modifier, but it is okay
		 *    to use the "(avg)" modifier.  The counter description won't actually show
		 *    something that is the average unless the type specifes average.
		 *
		 * For counts (these are instances or actions over a period of time):
		 *
		 *  - instance count:     things or whatnot (typically just a number); display in Scalar view
		 *  - instance count/sec: things or whatnot per sec  -- the /sec indicates
		 *    that you want to see the value we've logged in the scalar view
		 *    but you want to see the rate over a set unit of time.
		 *
		 * For rates:
		 *
		 *  - rate: things or whatnot
		 *  - rate base: things or whatnot base
		 *  - rate/sec: things or whatnot per sec
		 */

		/// <summary>
		/// Number of WorkItems processed per second.
		/// Shows the rate at which number of WorkItems get processed per second.
		/// </summary>
		private const string WorkItemsServedPerSecond = "# WorkItems/Sec";

		/// <summary>
		/// Total number of WorkItems accumulated in thread pool since process start.
		/// Shows the sum of all WorkItems that have been created.
		/// </summary>
		private const string AccumulatedWorkItems = "Acc # WorkItems";

		/// The minimum number of threads that are kept alive
		/// even if they are not used
		private const string DotNetThreadPoolMinThreadsDesc = "The minimum number of threads that are kept alive even if they are not used";

		/// <summary>
		/// The maximum number of threads the ThreadPool will put to work.
		/// </summary>
		private const string CurrentMaxNumberOfThreadPoolThreadsDesc = "The maximum number of thread pool threads that can be created";
		private const string VirtualValueRequests = "Acc # virtual value requests";

		/// <summary>
		/// The rate at which items in the ThreadPool Queue are processed.
		/// </summary>
		private const string ThreadPoolQueueProcessedRate = "# thread pool queue items processed/sec";
		private const string ThreadPoolActiveThreadsAvgLifetime = "The average life time for all active threads in thread pool";
		private const string ThreadPoolActiveThreadsMaxLifetime = "The maximum life time for all active threads in thread pool";

		private const string GcFinalizerQueueDelayMs =
			"Elapsed ms until finalizer queue empty"; // > 0 means finalizers were blocked by a running finalizer: should be around 0 in GUI client, relevant in server.
		private const string GcPossiblePauseTimeMs =
			"Pause in ms possibly related to GC"; // > 0 indicates a pause, which should be elapsed ms. Finalizer queue length on other side gives better clue.

		/// <summary>
		/// These short aliases keep the creation list readable. Count holds a plain value, and Rate
		/// is shown per second.
		/// </summary>
		private const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;
		private const EltenoPerformanceCounterType Rate = EltenoPerformanceCounterType.RatePerSecond;

		#endregion

		#region Private Data Members

		private PerformanceCounterValueProducer accumulatedWorkItems;
		private PerformanceCounterValueProducer liveWorkItems;
		private PerformanceCounterValueProducer maxNumberOfThreadPoolThreads;
		private PerformanceCounterValueProducer workItemsServedPerSecond;
		private PerformanceCounterValueProducer threadPoolQueueLength;
		private PerformanceCounterValueProducer threadPoolFreeQueueLength;
		private PerformanceCounterValueProducer threadPoolQueueProcessed;
		private PerformanceCounterValueProducer threadPoolQueueProcessedRate;
		private PerformanceCounterValueProducer threadPoolActiveThreads;
		private PerformanceCounterValueProducer threadPoolIdleThreads;
		private PerformanceCounterValueProducer threadPoolThreads;
		private PerformanceCounterValueProducer threadPoolQueueAge;
		private PerformanceCounterValueProducer dotNetThreadPoolActiveThreads;
		private PerformanceCounterValueProducer dotNetThreadPoolIdleThreads;
		private PerformanceCounterValueProducer dotNetThreadPoolThreads;
		private PerformanceCounterValueProducer dotNetThreadPoolMinThreads;
		private PerformanceCounterValueProducer dotNetThreadPoolNoProgressMs;
		private PerformanceCounterValueProducer dotNetThreadPoolQueueProcessed;
		private PerformanceCounterValueProducer dotNetThreadPoolQueueLength;
		private PerformanceCounterValueProducer virtualValueRequests;
		private PerformanceCounterValueProducer threadPoolActiveThreadsAvgLifetime;
		private PerformanceCounterValueProducer threadPoolActiveThreadsMaxLifetime;
		private PerformanceCounterValueProducer threadPoolNoProgressMs;
		private PerformanceCounterValueProducer gcFinalizerQueueDelayMs;
		private PerformanceCounterValueProducer gcPossiblePauseTimeMs;

		#endregion

		#region Constructors

		/// <summary>
		/// This constructor is public so user code may get a hold of a ThreadingFrameworkPerformance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public ThreadingFrameworkPerformance(string categoryName)
			: base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
		{
		}

		#endregion

		#region GetCounterCreationData

		/// <summary>
		/// Returns a collection of CounterCreationData that are derived based on the availability level.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			// Levels are compared with >=, so each higher AvailabilityLevel includes every counter
			// of the lower ones. Below DevelopmentOnly the collection stays empty and no counters
			// are installed.
			CounterCreationDataCollectionWrapper collection = new CounterCreationDataCollectionWrapper();
			if (availability >= AvailabilityLevel.DevelopmentOnly)
			{
				collection.Add(new EltenoCounterCreationData(AccumulatedWorkItems, Count));
				collection.Add(new EltenoCounterCreationData("# live WorkItems", Count));
				collection.Add(new EltenoCounterCreationData(WorkItemsServedPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData("thread pool queue length", Count));
				collection.Add(new EltenoCounterCreationData("# active threads in thread pool", Count));
				collection.Add(new EltenoCounterCreationData("# idle threads in thread pool", Count));
				collection.Add(new EltenoCounterCreationData("# threads in thread pool", Count));
				collection.Add(new EltenoCounterCreationData("# thread pool queue items processed", Count));

				collection.Add(new EltenoCounterCreationData("DotNet thread pool queue length", Count));
				collection.Add(new EltenoCounterCreationData("# DotNet thread pool active threads", Count));
				collection.Add(new EltenoCounterCreationData("# DotNet thread pool idle threads", Count));
				collection.Add(new EltenoCounterCreationData("# DotNet thread pool min threads", DotNetThreadPoolMinThreadsDesc, Count));
				collection.Add(new EltenoCounterCreationData("# DotNet thread pool threads", Count));
				collection.Add(new EltenoCounterCreationData("# DotNet thread pool queue items processed", Count));

				collection.Add(new EltenoCounterCreationData(ThreadPoolQueueProcessedRate, Rate));
				collection.Add(new EltenoCounterCreationData(VirtualValueRequests, Count));

				collection.Add(new EltenoCounterCreationData("Current max # thread pool threads", CurrentMaxNumberOfThreadPoolThreadsDesc, Count));
			}
			// The queue age counter is only installed at UseGui or above, on top of the
			// DevelopmentOnly set.
			if (availability >= AvailabilityLevel.UseGui)
			{
				collection.Add(new EltenoCounterCreationData("thread pool queue age in ms", Count));
			}
			return collection;
		}

		#endregion

		/// <summary>
		/// The first counter is created without a category flag, and its CategoryExists result is
		/// stored and passed to every later counter, so the category is probed only once. The
		/// optional counters below stay null when their WhatToLog flag is off, and every setter
		/// checks for null before writing.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void CreateCounters(WhatToLog whatToLog)
		{
			accumulatedWorkItems = CreatePerformanceCounter(AccumulatedWorkItems);
			CategoryExists = accumulatedWorkItems.CategoryExists;

			liveWorkItems = CreatePerformanceCounter("# live WorkItems", CategoryExists);
			maxNumberOfThreadPoolThreads = CreatePerformanceCounter("Current max # thread pool threads", CategoryExists);
			workItemsServedPerSecond = CreatePerformanceCounter(WorkItemsServedPerSecond, CategoryExists);
			threadPoolQueueLength = CreatePerformanceCounter("thread pool queue length", CategoryExists);
			threadPoolFreeQueueLength = CreatePerformanceCounter("thread pool queue free length", CategoryExists);
			threadPoolActiveThreads = CreatePerformanceCounter("# active threads in thread pool", CategoryExists);
			threadPoolIdleThreads = CreatePerformanceCounter("# idle threads in thread pool", CategoryExists);
			threadPoolThreads = CreatePerformanceCounter("# threads in thread pool", CategoryExists);
			threadPoolQueueProcessed = CreatePerformanceCounter("# thread pool queue items processed", CategoryExists);
			threadPoolQueueProcessedRate = CreatePerformanceCounter(ThreadPoolQueueProcessedRate, CategoryExists);
			threadPoolQueueAge = CreatePerformanceCounter("thread pool queue age in ms", CategoryExists);
			virtualValueRequests = CreatePerformanceCounter(VirtualValueRequests, CategoryExists);
			threadPoolNoProgressMs = CreatePerformanceCounter("thread pool ms without progress", CategoryExists);
			dotNetThreadPoolQueueLength = CreatePerformanceCounter("DotNet thread pool queue length", CategoryExists);
			dotNetThreadPoolActiveThreads = CreatePerformanceCounter("# DotNet thread pool active threads", CategoryExists);
			dotNetThreadPoolIdleThreads = CreatePerformanceCounter("# DotNet thread pool idle threads", CategoryExists);
			dotNetThreadPoolMinThreads = CreatePerformanceCounter("# DotNet thread pool min threads", CategoryExists);
			dotNetThreadPoolThreads = CreatePerformanceCounter("# DotNet thread pool threads", CategoryExists);
			dotNetThreadPoolQueueProcessed = CreatePerformanceCounter("# DotNet thread pool queue items processed", CategoryExists);
			dotNetThreadPoolNoProgressMs = CreatePerformanceCounter("DotNet thread pool ms without progress", CategoryExists);

			// The lifetime counters exist only when LogThreadStats is set. Otherwise
			// SetActiveThreadStats writes nothing.
			if (whatToLog.LogThreadStats)
			{
				threadPoolActiveThreadsAvgLifetime = CreatePerformanceCounter(ThreadPoolActiveThreadsAvgLifetime, CategoryExists);
				threadPoolActiveThreadsMaxLifetime = CreatePerformanceCounter(ThreadPoolActiveThreadsMaxLifetime, CategoryExists);
			}
			if(whatToLog.LogFinalizerQueueWait)
			{
				gcFinalizerQueueDelayMs = CreatePerformanceCounter(GcFinalizerQueueDelayMs, CategoryExists);
			}
			if(whatToLog.LogGcPauses)
			{
				gcPossiblePauseTimeMs = CreatePerformanceCounter(GcPossiblePauseTimeMs, CategoryExists);
			}
		}

		/// <summary>
		/// Call this when executing a work item that is derived from <see cref="IVirtualValue"/> and the value
		/// is retrieved from the object.
		/// </summary>
		public void IncrementVirtualValueRequests()
		{
			// The counter is null until CreateCounters runs, and the call does nothing until then.
			virtualValueRequests?.Increment();
		}

		#region Thread stats

		/// <summary>
		/// Registers calculated average and max times elapsed since all threads in
		/// the ThreadPool starting.
		/// </summary>
		/// <param name="avgMs"></param>
		/// <param name="maxMs"></param>
		public void SetActiveThreadStats(int avgMs, int maxMs)
		{
			// Both counters are required, so the average and the maximum are always published
			// together or not at all.
			if (threadPoolActiveThreadsMaxLifetime != null && threadPoolActiveThreadsAvgLifetime != null)
			{
				threadPoolActiveThreadsMaxLifetime.RawValue = maxMs;
				threadPoolActiveThreadsAvgLifetime.RawValue = avgMs;
			}
		}

		#endregion

		#region ThreadPool counters

		/// <summary>
		/// Registers the maximum number of thread pool threads likely to be active (lower bound).
		/// </summary>
		/// <param name="count"></param>
		public void SetMaxNumberOfThreadPoolThreads(int count)
		{
			if (maxNumberOfThreadPoolThreads != null)
				maxNumberOfThreadPoolThreads.RawValue = count;
		}


		/// <summary>
		/// call this when items are added to worker queue, on the caller's thread
		/// </summary>
		public void IncrementLiveWorkItems()
		{
			// The accumulated total only grows. The live count goes back down in
			// DecrementLiveWorkItems, so each increment must be paired with exactly one decrement,
			// or the live count drifts.
			accumulatedWorkItems?.Increment();
			liveWorkItems?.Increment();
		}

		/// <summary>
		/// Decrements the number of live WorkItems.
		/// </summary>
		public void DecrementLiveWorkItems()
		{
			liveWorkItems?.Decrement();
			// The served rate is counted when an item finishes, not when it is queued.
			workItemsServedPerSecond?.Increment();
		}

		/// <summary>
		/// Update counters for thread pool work queue when a WorkItem is added.
		/// </summary>
		/// <param name="free">If WorkItem is from the free queue or the background tasks queue</param>
		public void ThreadPoolQueueAdded(bool free)
		{
			// The total queue length always moves, but the free queue length moves only when free
			// is true. ThreadPoolQueueAdded and ThreadPoolQueueRemoved must pass the same free
			// flag for a given item, or the free length drifts.
			ThreadPoolQueueDelta(1, free);
		}

		/// <summary>
		/// Update counters for thread pool work queue when a WorkItem is removed.
		/// </summary>
		/// <param name="canceled">If the WorkItem is cancelled/disposed or actually executed.</param>
		/// <param name="free">If the WorkItem is from the Free queue or the background tasks queue.</param>
		public long ThreadPoolQueueRemoved(bool canceled, bool free)
		{
			ThreadPoolQueueDelta(-1, free);
			// A canceled item is not counted as processed. For a canceled item, the current
			// processed total is returned without incrementing it, and the result is 0 when the
			// counter does not exist.
			return canceled ? threadPoolQueueProcessed?.RawValue ?? 0L : ThreadPoolProcessed();
		}

		/// <summary>
		/// When a active thread has joined the thread pool for the first time that has not had any WorkItem queued
		/// either way will the thread count be incremented.
		/// </summary>
		public void ThreadPoolActiveAdded()
		{
			// A new thread counts both as active and in the total thread count.
			ThreadPoolActiveDelta(1);
			ThreadPoolDelta(1);
		}

		/// <summary>
		/// When a thread is shut down - as have happened when load shedding is occuring.
		/// </summary>
		public void ThreadPoolActiveRemoved()
		{
			// This assumes the removed thread was active. The idle count is not touched.
			ThreadPoolActiveDelta(-1);
			ThreadPoolDelta(-1);
		}

		/// <summary>
		/// This moves one thread from active to idle. The total thread count is unchanged.
		/// </summary>
		public void ThreadPoolActiveToIdle()
		{
			ThreadPoolActiveDelta(-1);
			ThreadPoolIdleDelta(1);
		}

		public void ThreadPoolIdleToActive()
		{
			ThreadPoolIdleDelta(-1);
			ThreadPoolActiveDelta(1);
		}

		public void SetThreadPoolQueueAge(long milliseconds)
		{
			if (threadPoolQueueAge != null)
				threadPoolQueueAge.RawValue = milliseconds;
		}

		/// <summary>
		/// The cast truncates toward zero, so 12.9 ms is published as 12.
		/// </summary>
		public void SetThreadPoolNoProgressMs(double milliseconds)
		{
			if (threadPoolNoProgressMs != null)
				threadPoolNoProgressMs.RawValue = (long)milliseconds;
		}

		public void SetGcPossiblePauseTimeMs(long milliseconds)
		{
			if (gcPossiblePauseTimeMs != null)
				gcPossiblePauseTimeMs.RawValue = milliseconds;
		}

		public void SetGcFinalizerQueueDelayMs(long milliseconds)
		{
			if (gcFinalizerQueueDelayMs != null)
				gcFinalizerQueueDelayMs.RawValue = milliseconds;
		}

		/// <summary>
		/// For dotnet counters, set the counter values based on .NET Framework's ThreadPool (as opposed to Elteno's ThreadPool).
		/// Counter names use "DotNet".
		///
		///	Not available counters: active threads, idle threads, work items pending in queues, work items executed.
		///		Active threads and idle threads are instead derived from threads and max_threads - available_threads(="idle").
		///	Variables available:
		///		threads: Number of alive threads for CLRs thread pool, will be max(#cpu, min_threads) unless explicitly asking for more.
		///		max_threads: Maximum # of threads for CLRs thread pool, will be 32767 default unless explicitly configured.
		///		min_threads: Minimum # of threads for CLRs thread pool, will be #cpu without configuration.
		///		available_threads: Maximum(0, max_threads - threads), i.e. always zero unless the CLR fails to start a thread.
		///</summary>
		public void SetDotNetThreadCounters()
		{
			// The completion-port counts are fetched only to satisfy the out parameters and are
			// not used.
			int threads, maxThreads, minThreads, availableThreads, ignoreCompletion;
			ThreadPool.GetAvailableThreads(out availableThreads, out ignoreCompletion);
			ThreadPool.GetMaxThreads(out maxThreads, out ignoreCompletion);
			ThreadPool.GetMinThreads(out minThreads, out ignoreCompletion);
			// The busy count is derived from max minus available. For example, max 32767 and
			// available 32757 give 10.
			threads = maxThreads - availableThreads; // do not trust 'threads', since ThreadPool.GetAvailableThreads tells us that this is what is used to derive it.

			// The derived busy count goes to the active counter, the available count to the idle
			// counter, and the maximum to the threads counter.
			SetCounterRawValue(dotNetThreadPoolActiveThreads, threads);
			SetCounterRawValue(dotNetThreadPoolMinThreads, minThreads);
			SetCounterRawValue(dotNetThreadPoolIdleThreads, availableThreads);
			SetCounterRawValue(dotNetThreadPoolThreads, maxThreads);
			// there is no need to set the queue / process counters since their origin point is not correlated with .NET TP module loading, unlike the threads number.
		}

		/// <summary>
		/// A null counter means it was not created, and the value is then dropped.
		/// </summary>
		private static void SetCounterRawValue(PerformanceCounterValueProducer counter, long value)
		{
			if (counter != null) counter.RawValue = value;
		}
		/// <summary>
		/// Update counters for thread pool work queue when a WorkItem is processed by a thread.
		/// </summary>
		public long ThreadPoolProcessed()
		{
			// The count and the per-second rate are incremented together, so the rate follows the
			// same events as the total.
			threadPoolQueueProcessed?.Increment();
			threadPoolQueueProcessedRate?.Increment();
			// This returns the running total after the increment, or 0 when the counter does not
			// exist.
			return threadPoolQueueProcessed?.RawValue ?? 0L;
		}

		private void ThreadPoolQueueDelta(long delta, bool free)
		{
			// Callers pass a delta of +1 or -1.
			threadPoolQueueLength?.IncrementBy(delta);
			if (free) threadPoolFreeQueueLength?.IncrementBy(delta);
		}

		private void ThreadPoolActiveDelta(long delta)
		{
			threadPoolActiveThreads?.IncrementBy(delta);
		}

		private void ThreadPoolIdleDelta(long delta)
		{
			threadPoolIdleThreads?.IncrementBy(delta);
		}

		private void ThreadPoolDelta(long delta)
		{
			threadPoolThreads?.IncrementBy(delta);
		}

		#endregion
	}
}
