/*
 * Blocks one thread until the runtime property it waits for is either published or falls out of
 * that thread's validity span, using the monitor of this object as the handshake. It also forwards
 * invalidations to the limitation target that was current on the waiting thread at construction.
 */
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	internal class ThreadWaitingForRuntimeProperty
	{
		private readonly ILimitationTarget limitationTarget;
		private readonly ThreadTransactionInfo threadTransactionInfo;
		private bool isNoLongerValid;
		private bool hasPublishedValue;

		public ThreadWaitingForRuntimeProperty(ThreadTransactionInfo threadTransactionInfo)
		{
			this.isNoLongerValid = false;
			this.hasPublishedValue = false;
			this.threadTransactionInfo = threadTransactionInfo;
			this.limitationTarget = threadTransactionInfo.CurrentLimitationTarget;
		}

		public ThreadTransactionInfo ThreadTransactionInfo
		{
			get { return threadTransactionInfo; }
		}

		public void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming)
		{
			// A waiter with no limitation target simply gets no propagation.
			if (limitationTarget == null)
				return;

			limitationTarget.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, 
																								isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, false);
		}

		public void PropagateValiditySpanClosedDueToModificationInLive(int currentGeneration, bool isStreaming)
		{
			if (limitationTarget != null)
			{
				limitationTarget.PropagateValiditySpanClosedDueToModificationInLive(currentGeneration, isStreaming);
			}
		}

		/// <summary>
		/// Returns true when the waiter was told it is no longer in span and false when a value was
		/// published; if both flags are set, true wins.
		/// </summary>
		public bool WaitForComputation()
		{
			lock (this)
			{
				while (!isNoLongerValid && !hasPublishedValue)
				{
					// The 10 ms timeout wakes the loop regularly so the current progress can be
					// checked for cancel, even if no pulse arrives.
					Monitor.Wait(this, 10);
					ProgressService.CurrentProgress.CheckCancel();
				}
				return isNoLongerValid;
			}
		}

		public void OnNoLongerInSpan()
		{
			lock (this)
			{
				this.isNoLongerValid = true;
				// PulseAll wakes the waiter at once instead of letting it sit out the rest of its
				// timeout.
				Monitor.PulseAll(this);
			}
		}

		public void OnValuePublished()
		{
			lock (this)
			{
				this.hasPublishedValue = true;
				Monitor.PulseAll(this);
			}
		}
	}
}
