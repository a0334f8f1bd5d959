/*
 * Keeps one WorkItemQueue per WorkDispatcher and hands the queued items to workers, taking turns
 * between dispatchers. Dispatcher queues are reference counted, so a dispatcher added twice must
 * be removed twice before its queue and pending items go away. All state changes happen under
 * lockHandle. After each change the total item count is recomputed, and syncHandle is set or reset
 * from it, so workers can wait on SyncHandle until work exists. UpdateQueue blocks on the same
 * lock until AddDispatcherQueue has registered the dispatcher. TryGetBatch takes one item in turn
 * and may then pull matching items from the same dispatcher's queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;

/// <remarks>
/// This class handles a list of dispatchers and their queues with work items.
/// Will give out items in round robin fashion.
/// Thread safe.
/// </remarks>
namespace Elteno.Dxp.Framework.Threading;

[DoNotUseOutsideAssembly]
internal class WorkItemWarehouse {
	private static readonly ILog log = LogManager.GetLogger(typeof(WorkItemWarehouse));

	/// <summary>
	/// Manual-reset and initially unsignalled; UpdateCountAndSignal keeps it signalled exactly
	/// while the total count is above zero.
	/// </summary>
	private readonly ManualResetEvent syncHandle = new ManualResetEvent(false);
	private readonly WorkManager workManager;
	private readonly string groupId;

	// Any changes to these fields should be ok with acquired lock on lockHandle.
	private readonly object lockHandle = new object();
	/// <summary>
	/// dispatcherItems and workOrder always hold the same dispatchers: both are added only when the
	/// key is absent and removed together. workOrder gives the index order used for taking turns.
	/// </summary>
	private readonly Dictionary<WorkDispatcher, WorkItemQueue> dispatcherItems = new Dictionary<WorkDispatcher, WorkItemQueue>();
	private readonly List<WorkDispatcher> workOrder = new List<WorkDispatcher>();
	/// <summary>
	/// Index of the dispatcher served last; TryGet advances it before reading, so with three
	/// dispatchers and index 2 the next pick is index 0.
	/// </summary>
	private int currentDispatcherIndex;
	private int totalWorkItemCount;

	public WorkItemWarehouse(WorkManager workManager, string groupId) {
		this.workManager = workManager;
		this.groupId = groupId;
		if (log.IsDebugEnabled) log.Debug("Creating new work item warehouse.");
	}

	[DoNotUseOutsideAssembly]
	internal void AddDispatcherQueue(WorkDispatcher dispatcher) {
		TraceLogger.Trace(log, "Adding dispatcher queue.");
		lock (this.lockHandle) {
			// We might already have a queue if this was a lingering dispatcher that was being re-added.
			if (!this.dispatcherItems.ContainsKey(dispatcher)) {
				WorkItemQueue newQueue = new WorkItemQueue(this.workManager, this.groupId);
				this.dispatcherItems.Add(dispatcher, newQueue);
				this.workOrder.Add(dispatcher);
			}

			this.dispatcherItems[dispatcher].IncrementReferenceCount();
			// Wakes the threads blocked in UpdateQueue; each one rechecks its own dispatcher in
			// its wait loop.
			Monitor.PulseAll(this.lockHandle);
		}
	}

	[DoNotUseOutsideAssembly]
	internal void RemoveDispatcherQueue(WorkDispatcher dispatcher) {
		TraceLogger.Trace(log, "Removing dispatcher queue.");
		lock (this.lockHandle) {
			var index = this.workOrder.IndexOf(dispatcher);
			Robustness.Validate(this.dispatcherItems.ContainsKey(dispatcher) && index >= 0, "The dispatcher does not have a queue to remove.");

			var referenceCount = this.dispatcherItems[dispatcher].DecrementReferenceCount();
			if (referenceCount == 0) {
				TraceLogger.Trace(log, "Last instance of dispatcher queue, removing.");

				var dispatcherItemQueue = this.dispatcherItems[dispatcher];

				this.dispatcherItems.Remove(dispatcher);
				this.workOrder.RemoveAt(index);
				// Removing an earlier entry shifts later ones left, so the index moves with them:
				// with [A,B,C] and index 2 on C, removing A leaves index 1, still on C.
				if (this.currentDispatcherIndex > index)
					this.currentDispatcherIndex--;
				// The total is recomputed from the remaining queues, so the dropped items stop
				// counting, and syncHandle resets if nothing is left.
				this.UpdateCountAndSignal(-dispatcherItemQueue.Count);
			}
		}
	}

	public WaitHandle SyncHandle {
		get {
			return this.syncHandle;
		}
	}

	public int TotalWorkItemCount {
		get {
			return this.totalWorkItemCount;
		}
	}

	/// <remarks>
	/// Used to take care of the update of queue and signal in a thread safe manner.
	/// </remarks>
	public void UpdateQueue(WorkDispatcher dispatcher, Action<WorkItemQueue> queueAction) {
		TraceLogger.Trace(log, "Updating queue.");
		lock (this.lockHandle) {
			// If the dispatcher has no queue yet, wait for a pulse; otherwise, continue without waiting.
			TraceLogger.Trace(log, "Waiting for dispatcher queue to be added.");
			while (!this.dispatcherItems.ContainsKey(dispatcher))
				Monitor.Wait(this.lockHandle);
			TraceLogger.Trace(log, string.Format(CultureInfo.InvariantCulture, "Finished waiting for dispatcher queue to be added."));

			WorkItemQueue queue = this.dispatcherItems[dispatcher];
			int oldCount = queue.Count;

			queueAction(queue);

			int queueCountDiff = queue.Count - oldCount;
			this.UpdateCountAndSignal(queueCountDiff);
		}
	}

	#region Private methods
	/// <summary>
	/// Returns false with an empty list when there is no work. If MaxBatchSize is above 1, the
	/// predicate is built and applied under the first item's ApplicationThreadSettings. A second
	/// pass runs only if the first left the batch short of MaxBatchSize.
	/// </summary>
	internal bool TryGetBatch(Worker worker, out List<WorkItem> items) {
		var itemsLocal = new List<WorkItem>();

		lock (this.lockHandle) {
			WorkItem item;
			if (!this.TryGet(out item)) {
				items = itemsLocal;
				return false;
			}

			itemsLocal.Add(item);

			if (worker.MaxBatchSize > 1) {
				item.ApplicationThreadSettings.ImpersonateWithNoCheck(() => {
					var predicate = worker.CreateBatchPredicate(item);

					this.TryGetBatch(item, worker.MaxBatchSize, predicate, itemsLocal);

					if (itemsLocal.Count < worker.MaxBatchSize) {
						this.TryGetBatch(item, worker.MaxBatchSize, predicate, itemsLocal);
					}
				});
			}

			items = itemsLocal;
			return true;
		}
	}

	private bool TryGet(out WorkItem workItem) {
		lock (this.lockHandle) {
			// Because the total always equals the sum of the queue counts, a nonzero total
			// guarantees that some queue has items, so the do-while below finds one and ends.
			if (this.totalWorkItemCount == 0 || this.workOrder.Count == 0) {
				workItem = null;
				return false;
			}

			TraceLogger.Trace(log, "Trying to get work item.");

			WorkDispatcher workDispatcher;
			WorkItemQueue queue;
			do {
				this.currentDispatcherIndex = (this.currentDispatcherIndex + 1) % this.workOrder.Count;
				workDispatcher = this.workOrder[this.currentDispatcherIndex];
				queue = this.dispatcherItems[workDispatcher];
			} while (queue.Count <= 0);

			// Takes the item at the head of the chosen dispatcher's queue.
			LinkedListNode<WorkItem> queueNode = queue.First;
			workItem = queueNode.Value;
			queue.Remove(queueNode);

			this.UpdateCountAndSignal(-1);

			TraceLogger.Trace(log, "Retrieved work item.");
			return true;
		}
	}

	/// <summary>
	/// Returns at once if the batch is already full. It looks in the base item's dispatcher queue
	/// only if that dispatcher is still registered, and then recomputes the total.
	/// </summary>
	private void TryGetBatch(WorkItem baseItem, int maxCount, Predicate<WorkItem> predicate, ICollection<WorkItem> items) {
		if (items.Count >= maxCount)
			return;

		lock (this.lockHandle) {
			var queue = this.dispatcherItems.ContainsKey(baseItem.WorkDispatcher) ? this.dispatcherItems[baseItem.WorkDispatcher] : null;
			if (queue != null) {
				var oldQueueCount = queue.Count;

				TryGetBatch(queue, baseItem, maxCount, predicate, items);

				var queueCountDiff = queue.Count - oldQueueCount;
				this.UpdateCountAndSignal(queueCountDiff);
			}
		}
	}

	/// <summary>
	/// Recomputes the sum over every queue instead of applying the difference, so the total cannot
	/// drift from the real counts; a negative total raises an InvalidOperation exception.
	/// </summary>
	private void UpdateCountAndSignal(int workItemCountDiff) {
		// Update total count.
		int count = 0;
		foreach (var itemQueue in this.dispatcherItems.Values)
			count += itemQueue.Count;
		this.totalWorkItemCount = count;

		if (this.totalWorkItemCount == 0)
			this.syncHandle.Reset();
		else if (this.totalWorkItemCount > 0)
			this.syncHandle.Set();
		else
			throw ExceptionHelper.InvalidOperation("Negative totalWorkItemCount: " + this.totalWorkItemCount);
	}

	/// <summary>
	/// Scans the whole queue, not just its head, removing each item that is batchable with the base
	/// item and passes the predicate. It stops at maxCount: with one item already taken, maxCount 3
	/// and matches at the second and fourth nodes, both are taken and the scan ends.
	/// </summary>
	private static void TryGetBatch(WorkItemQueue queue, WorkItem baseItem, int maxCount, Predicate<WorkItem> predicate, ICollection<WorkItem> items) {
		for (var node = queue.First; node != null;) {
			// Saved before any removal, so the walk can continue after the current node is
			// unlinked.
			var nextNode = node.Next;

			var item = node.Value;
			if (item.IsBatchable(baseItem) && predicate(item)) {
				queue.Remove(node);
				items.Add(item);
				if (items.Count >= maxCount)
					break;
			}

			node = nextNode;
		}
	}
	#endregion
}
