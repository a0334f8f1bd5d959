/*
 * Records one thread that is evaluating a runtime property, together with its progress, its
 * transaction info and the threads blocked waiting for the result. Waiting threads are sorted
 * against an inclusive generation span [firstGeneration, lastGeneration] by the generation in
 * their transaction info. Those inside the span can be read without removal, those outside can be
 * taken out, or the whole list can be drained. Every query returns null rather than an empty list
 * when nothing matches, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	internal class ThreadEvaluatingRuntimeProperty
	{
		private readonly Thread thread;
		private readonly MonitorableProgress progress;
		private readonly ThreadTransactionInfo threadTransactionInfo;
		private readonly ThreadContext.ILimitationTarget surroundingLimitationTarget;
		private readonly List<ThreadWaitingForRuntimeProperty> threadsWaitingForEvaluation;

		public ThreadEvaluatingRuntimeProperty(Thread thread, MonitorableProgress progress, ThreadTransactionInfo threadTransactionInfo)
		{
			this.thread = thread;
			this.progress = progress;
			this.threadTransactionInfo = threadTransactionInfo;
			// Taken once at construction, so a limitation target set on the transaction info later
			// is not seen here.
			this.surroundingLimitationTarget = threadTransactionInfo.CurrentLimitationTarget;
			this.threadsWaitingForEvaluation = new List<ThreadWaitingForRuntimeProperty>();
		}

		public Thread Thread
		{
			get { return thread; }
		}

		public MonitorableProgress Progress
		{
			get { return progress; }
		}

		public ThreadTransactionInfo ThreadTransactionInfo
		{
			get { return threadTransactionInfo; }
		}

		/// <summary>
		/// Hands out the live list, not a copy; whatever a caller adds or removes changes what the
		/// methods below see.
		/// </summary>
		public List<ThreadWaitingForRuntimeProperty> ThreadsWaitingForEvaluation
		{
			get { return threadsWaitingForEvaluation; }
		}

		public ThreadContext.ILimitationTarget SurroundingLimitationTarget
		{
			get { return surroundingLimitationTarget; }
		}

		/// <summary>
		/// For span 5..8 and waiters at generations 4, 6 and 9, this returns only the waiter at 6
		/// and leaves all three in the list.
		/// </summary>
		public List<ThreadWaitingForRuntimeProperty> GetWaitingThreadsThatStillIsInValiditySpan(int firstGeneration, int lastGeneration)
		{
			// Created only on the first match, so no list is allocated when no waiter is in the
			// span.
			List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpan = null;
			foreach (var threadWaitingForRuntimeProperty in threadsWaitingForEvaluation)
			{
				int generation = threadWaitingForRuntimeProperty.ThreadTransactionInfo.Generation;
				if (firstGeneration <= generation && generation <= lastGeneration)
				{
					if (waitingThreadsThatStillIsInValiditySpan == null)
						waitingThreadsThatStillIsInValiditySpan = new List<ThreadWaitingForRuntimeProperty>();
					waitingThreadsThatStillIsInValiditySpan.Add(threadWaitingForRuntimeProperty);
				}
			}
			return waitingThreadsThatStillIsInValiditySpan;
		}

		public List<ThreadWaitingForRuntimeProperty> ExtractWaitingThreadsThatIsNoLongerInValiditySpan(int firstGeneration, int lastGeneration)
		{
			List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan = null;
			// Loops over a snapshot array because removing from the list inside a foreach over the
			// same list would throw.
			foreach (var threadWaitingForRuntimeProperty in threadsWaitingForEvaluation.ToArray())
			{
				int generation = threadWaitingForRuntimeProperty.ThreadTransactionInfo.Generation;
				if (!(firstGeneration <= generation && generation <= lastGeneration))
				{
					threadsWaitingForEvaluation.Remove(threadWaitingForRuntimeProperty);
					if (waitingThreadsThatIsNoLongerInValiditySpan == null)
						waitingThreadsThatIsNoLongerInValiditySpan = new List<ThreadWaitingForRuntimeProperty>();
					waitingThreadsThatIsNoLongerInValiditySpan.Add(threadWaitingForRuntimeProperty);
				}
			}
			return waitingThreadsThatIsNoLongerInValiditySpan;
		}

		public List<ThreadWaitingForRuntimeProperty> ExtractWaitingThreads()
		{
			// Returns null rather than an empty list, in line with the two methods above.
			if (threadsWaitingForEvaluation.Count == 0)
				return null;

			// Copied before clearing so the caller keeps the waiters while this object starts
			// again with an empty list.
			List<ThreadWaitingForRuntimeProperty> copyOfThreadsWaitingForEvaluation = new List<ThreadWaitingForRuntimeProperty>(threadsWaitingForEvaluation);
			threadsWaitingForEvaluation.Clear();
			return copyOfThreadsWaitingForEvaluation;
		}
	}
}
