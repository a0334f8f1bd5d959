/*
 * Counts subscribers to one streaming property of a live node and keeps at most one
 * StreamingPropertyStream running while anyone is subscribed. Subscribe starts a stream for the
 * first subscriber. When UnSubscribe brings the count to zero, it either posts a check to the
 * application thread or arms a one-shot grace timer that posts a re-check. A check that still
 * finds no subscribers detaches the stream under lock(this), resets the property to its initial
 * value and disposes the stream outside the lock. While a detached stream is being torn down, new
 * streams wait until OnStreamingPropertyStreamStoppedOnWorkerThread runs.
 */
using System;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Monitoring;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal class StreamSubscriptionManager<T, TNode> : IStreamSubscriptionManager
		where TNode : DocumentNode
	{
		private readonly TNode liveNode;
		private readonly PropertyName propertyName;
		private readonly ApplicationThread applicationThread;
		private readonly InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate;
		private readonly StatelessDependencyDeclarer createStreamerDependencyDeclarer;
		private readonly TimeSpan subscriptionGracePeriod;
		private readonly T initialValue;
		private AssignableRuntimePropertyValueManager<T> valueManager;
		private int subscriptionCount;
		/// <summary>
		/// Moment the count last dropped to zero; the grace check measures the remaining wait from
		/// this value.
		/// </summary>
		private DateTime timeOfNosubscribers;
		/// <summary>
		/// Non-null only while a grace period is pending; a later drop to zero reuses this timer
		/// instead of arming another.
		/// </summary>
		private Timer gracePeriodTimer;
		private StreamingPropertyStream<T, TNode> streamingPropertyStream;
		/// <summary>
		/// Set when a stream is detached and cleared by the stopped notification; while it is true,
		/// Subscribe does not start a second stream.
		/// </summary>
		private bool isDisposingStreamSubscription;

		public StreamSubscriptionManager(InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate,
			StatelessDependencyDeclarer createStreamerDependencyDeclarer,
			T initialValue,
			TNode liveNode,
			PropertyName propertyName,
			TimeSpan subscriptionGracePeriod,
			AssignableRuntimePropertyValueManager<T> valueManager)
		{
			// Captured at construction so the timer callback, which runs on a pool thread, can
			// marshal checks back to this application thread.
			this.applicationThread = SessionOverrides.CurrentOverrides.CommandHistory.ApplicationThread;
			this.initializeStreamingQueryDelegate = initializeStreamingQueryDelegate;
			this.createStreamerDependencyDeclarer = createStreamerDependencyDeclarer;
			this.initialValue = initialValue;
			this.liveNode = liveNode;
			this.propertyName = propertyName;
			this.subscriptionGracePeriod = subscriptionGracePeriod;
			this.valueManager = valueManager;
			subscriptionCount = 0;
			streamingPropertyStream = null;
			isDisposingStreamSubscription = false;
			timeOfNosubscribers = DateTime.MinValue;
		}

		[DoNotUseOutsideAssembly]
		internal PropertyName PropertyName
		{
			get { return propertyName; }
		}

		public void UnSubscribe()
		{
			lock (this)
			{
				if (subscriptionCount == 0)
					throw new InvalidOperationException(
						"Attempt to unsubscribe to a streaming property when there is no subscription");
				subscriptionCount--;
				if (subscriptionCount == 0 && streamingPropertyStream != null)
				{
					timeOfNosubscribers = DateTime.Now;
					if (subscriptionGracePeriod == TimeSpan.Zero)
					{
						applicationThread.InvokeAsynchronously(CheckSubscriptionCountOnApplicationThread);
						return;
					}
					if (gracePeriodTimer == null)
					{
						// A period of zero makes the timer fire once. Example: with a 10 s grace,
						// the count hits zero at t=0, someone resubscribes at t=3 and the count is
						// zero again at t=6. The timer still fires at t=10, computes (6 + 10) - 10
						// = 6 s remaining and is rescheduled for t=16.
						gracePeriodTimer = new Timer(TimerCallback, null, subscriptionGracePeriod, TimeSpan.Zero);
					}
				}
			}
		}

		private void TimerCallback(object state)
		{
			applicationThread.InvokeAsynchronously(CheckGracePeriodOnApplicationThread);
		}

		private void CheckGracePeriodOnApplicationThread()
		{
			StreamingPropertyStream<T, TNode> streamingPropertyStreamToDispose = null;
			lock (this)
			{
				if (gracePeriodTimer != null)
				{
					if (subscriptionCount > 0)
					{
						gracePeriodTimer.Dispose();
						gracePeriodTimer = null;
					}
					else
					{
						TimeSpan timeUntilGracePeriodEnd = (timeOfNosubscribers + subscriptionGracePeriod) - DateTime.Now;
						if (timeUntilGracePeriodEnd <= TimeSpan.Zero)
						{
							streamingPropertyStreamToDispose = streamingPropertyStream;
							isDisposingStreamSubscription = streamingPropertyStreamToDispose != null;
							streamingPropertyStream = null;
							gracePeriodTimer.Dispose();
							gracePeriodTimer = null;
						}
						else
						{
							gracePeriodTimer.Change(timeUntilGracePeriodEnd, TimeSpan.Zero);
						}
					}
				}
			}
			StopStreamOnApplicationThread(streamingPropertyStreamToDispose);
		}

		private void
			StopStreamOnApplicationThread(
				StreamingPropertyStream<T, TNode> streamingPropertyStreamToDispose)
		{
			if (streamingPropertyStreamToDispose != null)
			{
				// The property is reset before the stream is disposed, so once the stream is gone
				// the node no longer shows the last streamed value.
				RestoreInitialValue();
				streamingPropertyStreamToDispose.DisposeOnApplicationThread();
			}
		}

		private void CheckSubscriptionCountOnApplicationThread()
		{
			StreamingPropertyStream<T, TNode> streamingPropertyStreamToDispose = null;
			lock (this)
			{
				if (subscriptionCount == 0 && streamingPropertyStream != null)
				{
					streamingPropertyStreamToDispose = streamingPropertyStream;
					isDisposingStreamSubscription = streamingPropertyStreamToDispose != null;
					streamingPropertyStream = null;
				}
			}
			StopStreamOnApplicationThread(streamingPropertyStreamToDispose);
		}

		/// <summary>
		/// Clears the disposing flag. If subscribers arrived in the meantime, Subscribe skipped
		/// starting a stream because of that flag, so a replacement is created here and started
		/// synchronously outside the lock.
		/// </summary>
		public void OnStreamingPropertyStreamStoppedOnWorkerThread()
		{
			StreamingPropertyStream<T, TNode> newStreamingPropertyStream = null;
			lock (this)
			{
				isDisposingStreamSubscription = false;
				// A null valueManager, set on detach or invalidation, blocks any restart.
				if (subscriptionCount > 0 && streamingPropertyStream == null && valueManager != null)
				{
					newStreamingPropertyStream =
						new StreamingPropertyStream<T, TNode>(initializeStreamingQueryDelegate,
							createStreamerDependencyDeclarer, liveNode,
							applicationThread, this);
					streamingPropertyStream = newStreamingPropertyStream;
				}
			}
			if (newStreamingPropertyStream != null)
			{
				newStreamingPropertyStream.StartOnWorkerThread();
			}
		}

		/// <summary>
		/// Only the 0 to 1 transition creates a stream, and only with no current stream, a live
		/// value manager and no teardown in progress; the stream is started asynchronously outside
		/// the lock.
		/// </summary>
		public StreamingSubscriptionHandle Subscribe()
		{
			StreamingPropertyStream<T, TNode> streamingPropertyStreamToStart = null;
			lock (this)
			{
				subscriptionCount++;
				if (subscriptionCount == 1 && streamingPropertyStream == null && valueManager != null &&
				    !isDisposingStreamSubscription)
				{
					streamingPropertyStreamToStart =
						new StreamingPropertyStream<T, TNode>(initializeStreamingQueryDelegate,
							createStreamerDependencyDeclarer, liveNode,
							applicationThread, this);
					streamingPropertyStream = streamingPropertyStreamToStart;
				}
			}
			if (streamingPropertyStreamToStart != null)
			{
				streamingPropertyStreamToStart.StartAsync();
			}
			return new PropertyStreamingSubscriptionHandle(this);
		}

		/// <summary>
		/// Shuts the manager down for good: it drops valueManager, cancels any pending timer and
		/// disposes the stream outside the lock, without restoring the initial value as the grace
		/// path does.
		/// </summary>
		public void OnAncestorDetachedOrInvalidated()
		{
			StreamingPropertyStream<T, TNode> streamingPropertyStreamToDispose;
			lock (this)
			{
				valueManager = null;
				streamingPropertyStreamToDispose = streamingPropertyStream;
				isDisposingStreamSubscription = streamingPropertyStreamToDispose != null;
				streamingPropertyStream = null;
				if (gracePeriodTimer != null)
				{
					gracePeriodTimer.Dispose();
					gracePeriodTimer = null;
				}
			}
			if (streamingPropertyStreamToDispose != null)
			{
				streamingPropertyStreamToDispose.DisposeOnApplicationThread();
			}
		}

		public void OnNewValueOnApplicationThread(T value)
		{
			CorePerformanceCounters.DocumentModelFramework.StreamingPropertyAssigned();
			LogNewValue();
			valueManager.Value = value;
		}

		public void RestoreInitialValue()
		{
			// This skip only applies when both are the same reference; for value types the boxed
			// operands are always distinct objects, so the assignment always runs.
			if (ReferenceEquals(valueManager.Value, initialValue))
				return;
			valueManager.Value = initialValue;
		}

		public void CreateTransientTransactionOverride(TransientTransactionContext transientTransactionContext)
		{
			valueManager.CreateTransientTransactionOverride(transientTransactionContext, initialValue);
		}

		private void LogNewValue()
		{
			IPerformanceLogger performanceLogger = liveNode.Context.GetService<IPerformanceLogger>();
			if (performanceLogger != null && performanceLogger.IsEnabled)
			{
				performanceLogger.LogStreamingPropertyUpdate(liveNode);
			}
		}
	}
}
