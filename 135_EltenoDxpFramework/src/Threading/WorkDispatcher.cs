/*
 * Distributes work items to a queue held by a warehouse, with an optional result cache and a
 * notification path for changes to a worker model. Every queue change goes through UpdateQueue,
 * which runs the change under the dispatcher's own lock, or runs a fallback once disposal has
 * detached the warehouse. Items are bound to the dispatcher once, through TryInit. When caching is
 * on, each item is looked up under a key built from a model key and an item key; hits are returned
 * at once and misses get a handler that stores their result. Items that leave the queue are
 * gathered in a list and returned only after the lock is released. Changes to the worker model
 * rerun the registered handlers on the application thread inside a read transaction.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using log4net;
using System.Threading;
using System.Globalization;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading
{
    /// <summary>
    /// Provides a mechanism to distribute work to worker instances.
    /// </summary>
    [ApiVersion("2.2.0")]
    public sealed class WorkDispatcher<TItem> : WorkDispatcher
        where TItem : WorkItem
    {
        /// <summary>
        /// Constructs a new <code>WorkDispatcher</code>.
        /// </summary>
        /// <param name="workManager">The work manager.</param>
        /// <param name="workerFactory">The worker factory.</param>
        /// <param name="warehouse">The warehouse.</param>
        /// <param name="workerModelHandle">The worker model handle.</param>
        /// <param name="workerModelTrigger">The worker model trigger.</param>
        [DoNotUseOutsideAssembly]
        internal WorkDispatcher(WorkManager workManager, WorkerFactory workerFactory, WorkItemWarehouse warehouse, DocumentNodeHandle workerModelHandle, Trigger workerModelTrigger)
        {
            // The trigger is wired up only when the handle exists and still has a node; otherwise
            // worker model changes never reach OnWorkerModelChanged through this path.
            TraceLogger.Trace(log, "Creating WorkDispatcher.");
            this.workManager = workManager;
            this.workerFactory = workerFactory;
            this.warehouse = warehouse;
            this.workerModelHandle = workerModelHandle;
            this.eventManager = new ExternalEventManager();
            if (workerModelHandle != null && workerModelHandle.Node != null)
            {
                // The worker factory decides whether the change handler runs in the current view
                // or on the plain thread-safe path.
                if (workerFactory.DoWorkInCurrentView)
                {
                    this.eventManager.AddThreadSafeEventHandlerExecutingInCurrentView(ResetTransientErrorsTimeoutAndCallOnWorkerModelChanged, workerModelTrigger);
                }
                else
                {
                    this.eventManager.AddThreadSafeEventHandler(ResetTransientErrorsTimeoutAndCallOnWorkerModelChanged, workerModelTrigger);
                }
            }

            // cacheHandle stays null when the caching behavior is None, so every later use of it
            // is guarded by a null check or by CachingBehavior.IsCachingEnabled.
            if (!workerFactory.CachingBehavior.Equals(CachingBehavior.None))
            {
                this.cacheHandle = CacheHandle.Create<TItem>(workerFactory);
                // When the cache reports that transient errors were cleared, the handlers rerun so
                // they can submit items again for keys that had failed.
                this.cacheHandle.TransientErrorsCleared += this.HandleTransientErrorCleared;
                // Starts the transient-error window as soon as the cache exists.
                this.ResetTransientErrorsTimeout();
            }
        }

        internal override WorkerFactory GetWorkerFactory()
        {
            return this.workerFactory;
        }

        /// <summary>
        /// Does nothing without a cache, so callers may invoke it whatever the caching behavior.
        /// </summary>
        internal override void ResetTransientErrorsTimeout()
        {
            if (this.cacheHandle != null)
            {
                this.cacheHandle.ResetTransientErrorsTimeout();
            }
        }

        private void HandleTransientErrorCleared(object sender, EventArgs e)
        {
            // Queued on the application thread rather than called inline from the cache event.
            ApplicationThread.InvokeAsynchronously(this.OnWorkerModelChanged);
        }

        private void ResetTransientErrorsTimeoutAndCallOnWorkerModelChanged()
        {
            // The reset comes before the notification, so any items the handlers submit in
            // response see a fresh transient-error window.
            this.ResetTransientErrorsTimeout();
            this.OnWorkerModelChanged();
        }

        /// <summary>
        /// Disposal detaches the warehouse under the lock, then cancels and returns the former
        /// queue contents outside it. It then releases the dispatcher from the manager, drops the
        /// handlers, event manager and cache. Finally, it parks the dispatcher as lingering if
        /// dispatched items are still running.
        /// </summary>
        internal override void Dispose(bool disposing)
        {
            TraceLogger.Trace(log, "Disposing WorkDispatcher.");
            if (disposing)
            {
                // Starts empty, so that if the warehouse is already gone and the fallback runs,
                // the loops below do nothing.
                TItem[] itemsToReturnAfterDisconnectingWarehouse = new TItem[0];
                this.UpdateQueue(
                    queue =>
                    {
                        this.IncrementCurrentGeneration();
                        // GetItems calls UpdateQueue again on the same thread; the C# lock is
                        // re-entrant, so this does not block.
                        itemsToReturnAfterDisconnectingWarehouse = this.GetItems();
                        this.warehouse.RemoveDispatcherQueue(this);
                        // Once warehouse is null, every later UpdateQueue call takes the fallback
                        // branch instead of touching a queue.
                        this.warehouse = null;
                    },
                    () => { });

                // All items are canceled before any is returned, and both loops run after the lock
                // has been released.
                foreach (TItem item in itemsToReturnAfterDisconnectingWarehouse)
                {
                    item.Cancel();
                }
                foreach (TItem item in itemsToReturnAfterDisconnectingWarehouse)
                {
                    item.ReturnItem();
                }
                this.workManager.ReleaseDispatcher(this);

                lock (this.workerModelChangedHandlers)
                {
                    this.workerModelChangedHandlers.Clear();
                }
                if (this.eventManager != null)
                {
                    this.eventManager.Dispose();
                    this.eventManager = null;
                }
                if (this.cacheHandle != null)
                {
                    this.cacheHandle.TransientErrorsCleared -= this.HandleTransientErrorCleared;
                    this.cacheHandle.Dispose();
                }
                // If items are still running, the manager keeps this dispatcher as lingering; the
                // completion callback set up in TryInitializeWorkItem removes it when the last
                // item finishes after disposal.
                lock (this.dispatchedWorkItems)
                {
                    if (this.dispatchedWorkItems.Count > 0)
                    {
                        this.workManager.AddLingeringDispatcher(this);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a handler for worker model changes. The handler will be invoked for any worker model changes. 
        /// Trigger(s) used to monitor the worker model is added when calling the constructor <see cref="WorkManager.CreateWorkDispatcher{TItem}(WorkerFactory,WorkItemWarehouse,DocumentNode,Elteno.Dxp.Framework.DocumentModel.Trigger)">WorkManager.CreateWorkDispatcher{TItem}(WorkerFactory,WorkItemWarehouse,DocumentNode,Elteno.Dxp.Framework.DocumentModel.Trigger)</see>.
        /// </summary>
        /// <param name="handler">The handler to add.</param>
        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void AddWorkerModelChangedHandler(WorkerModelChangedHandler<TItem> handler)
        {
            // Handlers are copied under the same lock before each invocation, so a handler added
            // while a notification is running takes effect from the next change on.
            Robustness.ValidateArgumentNotNull("handler", handler);
            lock (this.workerModelChangedHandlers)
            {
                this.workerModelChangedHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Removes a handler for worker model changes.
        /// </summary>
        /// <param name="handler">The handler to remove.</param>
        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void RemoveWorkerModelChangedHandler(WorkerModelChangedHandler<TItem> handler)
        {
            Robustness.ValidateArgumentNotNull("handler", handler);
            lock (this.workerModelChangedHandlers)
            {
                // List.Remove drops only the first matching entry, so a handler added twice must
                // be removed twice.
                this.workerModelChangedHandlers.Remove(handler);
            }
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void AddFirst(TItem workItem)
        {
            // The public overload initializes the item in the dispatcher's own DocumentView.
            AddFirst(workItem, DocumentView);
        }

        internal void AddFirst(TItem workItem, DocumentView documentViewForItem)
        {
            Robustness.ValidateArgumentNotNull("workItem", workItem);
            // The same MaxQueueSize check is made in AddLast, ExecuteSynchronously and SetItems.
            Robustness.Validate(this.MaxQueueSize > 0, "MaxQueueSize must be set to a positive value.");
            List<WorkItem> returnList = new List<WorkItem>();
            InitItemState initItemState = InitItemState.None;

            bool neededInitialization;
            // Initialization, including any model key read through the item, happens while the
            // given view is in use.
            using (DocumentView.BeginUse(documentViewForItem))
            {
                // initItemState is set only if the callback runs; on the already-initialized path
                // it stays None and is worked out again under the lock below.
                neededInitialization = workItem.NeededInitialization(this, () => { initItemState = this.EnsureItemInitialized(workItem, returnList); });
            }

            if (neededInitialization)
            {
                // Add to queue after initialization.
                this.AddFirstOrLast(workItem, returnList, initItemState, (item, queue) => queue.AddFirst(item));
            }
            else
            {
                // The item is already initialized and might already be added to a queue. Need to move it to the start of the queue.
                this.UpdateQueue(
                    queue =>
                    {
                        // Checked under the warehouse lock because a worker may have taken the
                        // item off the queue since it was initialized.
                        initItemState = this.HandleEnqueuedItem(workItem, returnList);
                        switch (initItemState)
                        {
                            // A cache hit for a queued item is already on returnList from
                            // HandleEnqueuedItem, so it only needs to leave the queue.
                            case InitItemState.FoundInCacheAndInQueue:
                                queue.Remove(workItem);
                                break;
                            case InitItemState.FoundInQueue:
                                queue.Remove(workItem);
                                queue.AddFirst(workItem);
                                break;
                            // Any other state, such as None, New or FoundInCache, means
                            // initialization and queue state disagree.
                            default:
                                throw ExceptionHelper.InvalidOperation("Unexpected init item state for updating queue: {0}.", initItemState);
                            // The item has already left the queue, so there is nothing to move.
                            case InitItemState.AlreadyProcessed:
                                break;
                        }
                    },
                    () => workItem.Cancel());
            }

            // Return the result after the lock is released to prevent deadlocks between WorkItem locks and WorkDispatcher locks.
            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void AddLast(TItem workItem)
        {
            // Same flow as AddFirst, except that initialization runs without switching document
            // view and moved items go to the tail.
            Robustness.ValidateArgumentNotNull("workItem", workItem);
            Robustness.Validate(this.MaxQueueSize > 0, "MaxQueueSize must be set to a positive value.");
            List<WorkItem> returnList = new List<WorkItem>();
            InitItemState initItemState = InitItemState.None;
            // initItemState stays None when the item was initialized earlier; the else branch
            // recomputes it under the lock.
            if (workItem.NeededInitialization(this, () => { initItemState = this.EnsureItemInitialized(workItem, returnList); }))
            {
                // Add to queue after initialization.
                this.AddFirstOrLast(workItem, returnList, initItemState, (item, queue) => queue.AddLast(item));
            }
            else
            {
                // The item is already initialized and might already be added to a queue. Need to move it to the end of the queue.
                this.UpdateQueue(
                    queue =>
                        {
                            initItemState = this.HandleEnqueuedItem(workItem, returnList);
                            // A cache hit is dropped from the queue; HandleEnqueuedItem has
                            // already put it on returnList.
                            if (initItemState.Equals(InitItemState.FoundInCacheAndInQueue))
                            {
                                queue.Remove(workItem);
                            }
                            else if (initItemState.Equals(InitItemState.FoundInQueue))
                            {
                                queue.Remove(workItem);
                                queue.AddLast(workItem);
                            }
                            else
                            {
                                // Any remaining state must be AlreadyProcessed, where the item is
                                // no longer queued and nothing is done.
                                Robustness.Validate(
                                    initItemState.Equals(InitItemState.AlreadyProcessed),
                                    "The item should have been dequeued.");
                            }
                        },
                    () => workItem.Cancel());
            }

            // Return the result after the lock is released to prevent deadlocks between WorkItem locks and WorkDispatcher locks.
            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }
        }

        /// <summary>
        /// Inserts a freshly initialized item; the action passed in chooses head or tail.
        /// </summary>
        private void AddFirstOrLast(TItem workItem, List<WorkItem> returnList, InitItemState initItemState, Action<TItem, WorkItemQueue> action)
        {
            this.UpdateQueue(
                                queue =>
                                {
                                    // FoundInCache items are never queued; they already sit on
                                    // returnList with their result.
                                    if (!initItemState.Equals(InitItemState.FoundInCache))
                                    {
                                        if (initItemState.Equals(InitItemState.AlreadyProcessed))
                                        {
                                            // AlreadyProcessed here means TryInit failed and the
                                            // item was canceled, so it is returned without being
                                            // queued.
                                            returnList.Add(workItem);
                                        }
                                        else if (initItemState.Equals(InitItemState.New))
                                        {
                                            // Trims with a count of 1 to leave one free slot. For
                                            // example, with MaxQueueSize 3 and 3 queued, the last
                                            // item is canceled and returned, then the new item
                                            // makes 3 again.
                                            this.MakeRoom(queue, 1, returnList);
                                            action(workItem, queue);
                                        }
                                        else
                                        {
                                            // Reached for None or for any queue-related state,
                                            // none of which a fresh initialization produces.
                                            throw ExceptionHelper.InvalidOperation("Attempt to add item in itemstate {0}",
                                                initItemState);
                                        }
                                    }
                                },
                                () =>
                                    {
                                        // New and failed items are returned here. A cache hit is already
                                        // on returnList, and adding it again would return it
                                        // twice.
                                        bool isNew = initItemState.Equals(InitItemState.New) || initItemState.Equals(InitItemState.AlreadyProcessed);
                                        workItem.Cancel();
                                        if (isNew)
                                        {
                                            returnList.Add(workItem);
                                        }
                                    });
        }

        [ApiVersion("3.0.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void ExecuteSynchronously(TItem workItem, WorkItemHandler<TItem> resultHandler)
        {
            // Submits one new item and blocks the caller until its first-pushed result handler has
            // run. It either queues the item at the head, runs it on the calling thread through a
            // reentrant worker, or relies on a cache hit.
            Robustness.ValidateArgumentNotNull("workItem", workItem);
            Robustness.Validate(this.MaxQueueSize > 0, "MaxQueueSize must be set to a positive value.");
            List<WorkItem> returnList = new List<WorkItem>();
            // The local lock and continueWait form a one-shot signal between the result handler
            // and the wait at the end of this method.
            object localLockObject = new object();
            bool continueWait = true;
            bool executeReentrantWorkerFromCurrentThread = false;
            bool warehouseClosed = false;
            InitItemState initItemState = InitItemState.None;
            // Throws if the item was initialized before, so a queued or finished item cannot be
            // executed synchronously.
            Robustness.Validate(
                workItem.NeededInitialization(this, () => { initItemState = this.EnsureItemInitialized(workItem, returnList); }),
                "The item has already been added to a dispatcher.");
            // The state must be New or FoundInCache; AlreadyProcessed, from a failed TryInit, is
            // rejected here.
            Robustness.Validate(initItemState.Equals(InitItemState.New) || initItemState.Equals(InitItemState.FoundInCache), "The item should be new (and can additionally be found in cache).");
            workItem.PushResultHandler<TItem>(
                almostFinishedWorkItem =>
                    {
                        // The flag is cleared and pulsed under the same lock the waiter uses, so
                        // the wakeup cannot slip in between the waiter's check and its Wait.
                        lock (localLockObject)
                        {
                            continueWait = false;
                            Monitor.PulseAll(localLockObject);
                        }
                        almostFinishedWorkItem.ReturnItem();
                    });
            workItem.PushResultHandler(resultHandler);
            this.UpdateQueue(
                queue =>
                    {
                        switch (initItemState)
                        {
                            case InitItemState.New:
                                // The item is queued when the worker is not reentrant or when the
                                // caller is on an STA thread; otherwise the caller itself runs the
                                // worker below.
                                if (!this.workerFactory.ThreadingModel.IsReentrant ||
                                    Thread.CurrentThread.GetApartmentState().Equals(ApartmentState.STA))
                                {
                                    this.MakeRoom(queue, 1, returnList);
                                    // Put at the head so the blocking caller is served before the
                                    // items already waiting.
                                    queue.AddFirst(workItem);
                                }
                                else
                                {
                                    executeReentrantWorkerFromCurrentThread = true;
                                }
                                break;
                            default:
                                throw ExceptionHelper.InvalidOperation("Unexpected init item state {0} for ExecuteSynchronously.", initItemState);
                            // A cache hit needs neither queue nor worker; it is on returnList and
                            // gets returned below.
                            case InitItemState.FoundInCache:
                                break;
                        }
                    },
                () =>
                    {
                        // Recorded so the reentrant worker is skipped once the item has been
                        // canceled for a closed warehouse.
                        warehouseClosed = true;
                        // Only a New item is added to returnList here; a FoundInCache item is on
                        // it already.
                        bool isNew = initItemState.Equals(InitItemState.New);
                        workItem.Cancel();
                        if (isNew)
                        {
                            returnList.Add(workItem);
                        }
                    });

            if (executeReentrantWorkerFromCurrentThread && !warehouseClosed)
            {
                ApplicationThreadSettings settings = AnalysisServices.GetService<ApplicationModel.ApplicationThread>().ApplicationThreadSettings;
                // The reentrant worker handle is created per call and disposed once the single
                // item has been handled.
                using (ReentrantWorkerHandle reentrantWorkerHandle = ReentrantWorkerHandle.CreateReentrantWorkerHandle(this.workerFactory))
                {
                    // The worker is run through ImpersonateWithNoCheck on the application thread's
                    // settings.
                    settings.ImpersonateWithNoCheck(() => reentrantWorkerHandle.ReentrantWorker.HandleWorkItems(new WorkItem[] { workItem }));
                }
            }

            // Items are returned before the wait, so the wait is never entered while this thread
            // still holds an item on returnList, which can include the item itself.
            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }

            lock (localLockObject)
            {
                // The loop rechecks the flag after each wakeup and returns immediately if the
                // handler already ran before the lock was taken.
                while (continueWait)
                {
                    Monitor.Wait(localLockObject);
                }
            }
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void SetItems(IEnumerable<TItem> workItems)
        {
            // Replaces the queue contents with the given items, in their order. Queued items that
            // were not requested are canceled and returned, and items beyond MaxQueueSize are
            // canceled and returned too.
            Robustness.ValidateArgumentNotNull("workItems", workItems);
            Robustness.Validate(MaxQueueSize > 0, "MaxQueueSize must be set to a positive value.");
            var returnList = new List<WorkItem>();
            // Initialization is done for every item before the warehouse lock is taken. The state
            // recorded for each item decides later whether this call owns returning it. Duplicate
            // items in workItems make Dictionary.Add throw.
            IDictionary<WorkItem, InitItemState> item2InitItemState = new Dictionary<WorkItem, InitItemState>();
            foreach (TItem workItem in workItems)
            {
                InitItemState initItemState = InitItemState.None;
                // Items initialized before keep the state None here and are classified again under
                // the lock.
                workItem.NeededInitialization(this, () => { initItemState = this.EnsureItemInitialized(workItem, returnList); });
                item2InitItemState.Add(workItem, initItemState);
            }

            this.UpdateQueue(
                queue =>
                    {
                        // Remove items that are no longer needed.
                        HashSet<WorkItem> itemSet = new HashSet<WorkItem>();
                        foreach (TItem item in workItems)
                        {
                            itemSet.Add(item);
                        }
                        // Next is read before Remove, because a node taken out of its linked list
                        // loses its links.
                        for (LinkedListNode<WorkItem> node = queue.First; node != null; )
                        {
                            LinkedListNode<WorkItem> nextNodeToRemove = node.Next;
                            if (!itemSet.Contains(node.Value))
                            {
                                node.Value.Cancel();
                                returnList.Add(node.Value);
                                queue.Remove(node);
                            }
                            node = nextNodeToRemove;
                        }

                        // Rebuild the queue.
                        queue.FastClear();
                        // Items are appended until the queue holds MaxQueueSize. For example, with
                        // MaxQueueSize 2 and three new items, the third is canceled and returned.
                        int queueSpaceLeft = this.MaxQueueSize;
                        foreach (TItem item in workItems)
                        {
                            InitItemState initItemState = item2InitItemState[item];
                            // New and FoundInCache states from initialization stand; items
                            // recorded as None or AlreadyProcessed are checked against the queue
                            // again.
                            if (!IsNew(initItemState))
                            {
                                initItemState = this.HandleEnqueuedItem(item, returnList);
                            }

                            switch (initItemState)
                            {
                                case InitItemState.New:
                                case InitItemState.FoundInQueue:
                                    if(queue.Count < queueSpaceLeft)
                                    {
                                        queue.AddLast(item);
                                    }
                                    else
                                    {
                                        item.Cancel();
                                        returnList.Add(item);
                                    }
                                    break;
                                case InitItemState.FoundInCacheAndInQueue:
                                    // The item is not re-added after the clear, so its stale
                                    // QueueNode is cleared by hand.
                                    item.QueueNode = null;
                                    break;
                                default:
                                    throw ExceptionHelper.InvalidOperation("Unexpected init item state {0} for ExecuteSynchronously.", initItemState);
                                // The cache hit was put on returnList during initialization.
                                case InitItemState.FoundInCache:
                                    break;
                                case InitItemState.AlreadyProcessed:
                                    // The item is returned only when this call's own
                                    // initialization failed. An item that a worker took off the
                                    // queue earlier is not this call's to return.
                                    if (item2InitItemState[item].Equals(InitItemState.AlreadyProcessed))
                                    {
                                        returnList.Add(item);
                                    }
                                    break;
                            }
                        }
                    },
                () =>
                        {
                            // With the warehouse closed, every item is canceled, but only those
                            // this call initialized or failed to initialize are returned.
                            foreach (TItem item in workItems)
                            {
                                bool isNew = IsNew(item2InitItemState[item]) || item2InitItemState[item].Equals(InitItemState.AlreadyProcessed);
                                item.Cancel();
                                if (isNew)
                                {
                                    returnList.Add(item);
                                }
                            }
                        });

            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }
        }

        /// <summary>
        /// Both New and FoundInCache count as new here, which is why SetItems skips reclassifying
        /// cache hits.
        /// </summary>
        private static bool IsNew(InitItemState initItemState)
        {
            return initItemState.Equals(InitItemState.New) || initItemState.Equals(InitItemState.FoundInCache);
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public TItem[] GetItems()
        {
            // Returns a snapshot taken under the lock; the result is empty once the warehouse has
            // been detached.
            List<TItem> workItems = new List<TItem>();
            UpdateQueue(queue =>
            {
                foreach (TItem item in queue)
                {
                    workItems.Add(item);
                }
            }, () => { });
            return workItems.ToArray();
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void Cancel(TItem workItem)
        {
            Robustness.ValidateArgumentNotNull("workItem", workItem);
            // Throws for items of other dispatchers, and for items never initialized, whose
            // WorkDispatcher is not this one.
            if (!ReferenceEquals(workItem.WorkDispatcher, this))
            {
                throw new ArgumentException("The work item is not managed by this dispatcher.", "workItem");
            }

            // Optimization: If the item isn't queued, we canel it without entering a warehouse lock.
            if (workItem.QueueNode == null)
            {
                workItem.Cancel();
                return;
            }

            this.CancelCore(new[] { workItem });
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void Cancel(IEnumerable<TItem> workItems)
        {
            Robustness.ValidateArgumentNotNull("workItems", workItems);
            this.CancelCore(workItems);
        }

        /// <summary>
        /// Both the queue action and the fallback run under warehouseLockHandle, so the null check
        /// on warehouse cannot race with Dispose setting it to null.
        /// </summary>
        private void UpdateQueue(Action<WorkItemQueue> queueAction, Executor warehouseClosedExecutor)
        {
            lock (this.warehouseLockHandle)
            {
                if (this.warehouse != null)
                {
                    this.warehouse.UpdateQueue(this, queueAction);
                }
                else
                {
                    warehouseClosedExecutor();
                }
            }
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0",
            ActionModsApproval.Scripting | ActionModsApproval.Recalculation,
            ActionModCapability.Read,
            "Elteno.Dxp.Framework.Threading.WorkDispatcher",
            false,
            null,
            ActionModsApiAttribute.TransactionMode.Any,
            null,
            false,
            null
        )]
        public void WaitAll()
        {
            // Blocks until every dispatched item has completed; the completion callback in
            // TryInitializeWorkItem pulses this monitor when the set becomes empty.
            lock (this.dispatchedWorkItems)
            {
                while (this.dispatchedWorkItems.Count > 0)
                {
                    Monitor.Wait(this.dispatchedWorkItems);
                }
            }
        }

        internal override void OnWorkerModelChangedCore()
        {
            // Checks for disposal again inside the delegate, because it may run later, after the
            // dispatcher has been disposed.
            ApplicationInvocation applicationInvocation = delegate
            {
                if (this.IsDisposed || this.workerModelHandle == null)
                {
                    log.Debug("OnWorkerModelChangedCore, dispatcher disposed.");
                    return;
                }

                IList<WorkerModelChangedHandler<TItem>> handlers;
                lock (this.workerModelChangedHandlers)
                {
                    // The handlers run on a copy, so they may add or remove handlers without
                    // touching the list being iterated.
                    handlers = new List<WorkerModelChangedHandler<TItem>>(this.workerModelChangedHandlers);
                }
                if (TraceLogger.IsTraceEnabled(log))
                {
                    TraceLogger.Trace(log, String.Format(CultureInfo.InvariantCulture, "OnWorkerModelChangedCore {0} handlers.", handlers.Count));
                }
                DocumentNode liveNode = this.workerModelHandle.LiveNode;
                // Handlers run only while the live node exists and is attached to its document.
                if (liveNode != null && liveNode.IsAttached && handlers.Count > 0)
                {
                    TraceLogger.Trace(log, "OnWorkerModelChangedCore reading model.");
                    liveNode.CommandHistory.ReadTransaction(delegate
                    {
                        // Since we might use caching in the new read, the snapshot might be different after the transaction starts.
                        this.modelKeyOnApplicationThread = null;
                        foreach (WorkerModelChangedHandler<TItem> handler in handlers)
                        {
                            handler(this, liveNode);
                        }
                    });
                    TraceLogger.Trace(log, "OnWorkerModelChangedCore finished reading model.");
                }
                else
                {
                    log.Debug("OnWorkerModelChangedCore no handlers or livenode disposed.");
                }
            };

            // Instead of invoking asynchronously, we invoke directly if we're on the application thread and any transaction currently in progress operates on the live root.
            if (ApplicationThread.IsCurrentThreadApplicationThread)
            {
                if (this.IsDisposed || this.workerModelHandle == null)
                {
                    log.Debug("OnWorkerModelChangedCore, dispatcher disposed.");
                    return;
                }
                // If the node behind the handle is gone, nothing is done, not even queuing the
                // work for later.
                if (this.workerModelHandle.Node == null)
                {
                    log.Debug("OnWorkerModelChangedCore livenode disposed.");
                    return;
                }
                ThreadTransactionInfo currentInfo = ThreadTransactionInfo.GetCurrentInfoIfTransactionIsOpen();
                // A null info means no transaction is open, which also allows a direct call.
                if (currentInfo == null || currentInfo.OperatesOnLive)
                {
                    log.Debug("OnWorkerModelChangedCore calling directly.");
                    applicationInvocation();
                    return;
                }
            }
            log.Debug("OnWorkerModelChangedCore queueing asynchronously.");
            // Reached from other threads, or on the application thread while a transaction works
            // on something other than the live node.
            ApplicationThread.InvokeAsynchronously(applicationInvocation);
        }

        /// <summary>
        /// Takes a snapshot of the dispatched items that are not yet canceled under the set's lock,
        /// then cancels them outside it. This way the set's lock is not held while CancelCore takes
        /// the warehouse lock.
        /// </summary>
        internal override void CancelAllCore()
        {
            List<TItem> workItems = new List<TItem>();
            lock (this.dispatchedWorkItems)
            {
                foreach (WorkItem item in this.dispatchedWorkItems)
                {
                    TItem tItem = (TItem)item;
                    if (!tItem.IsCanceled)
                    {
                        workItems.Add(tItem);
                    }
                }
            }
            this.CancelCore(workItems);
        }

        private void CancelCore(IEnumerable<TItem> workItems)
        {
            TraceLogger.Trace(log, "CancelCore");
            List<WorkItem> returnList = new List<WorkItem>();
            // Counted only for the trace message below.
            int itemCount = 0;
            this.UpdateQueue(
                (queue) =>
                    {
                        foreach (TItem item in workItems)
                        {
                            itemCount++;
                            if (!ReferenceEquals(item.WorkDispatcher, this))
                            {
                                // A foreign item aborts the loop, and the items before it stay
                                // canceled.
                                throw new ArgumentException("Found a work item that is not managed by this dispatcher.", "workItems");
                            }
                            item.Cancel();

                            // It could happen that the canceling of the item immediately and synchronously return the item,
                            // for instance if all progress handlers returned true. In that case the item should not be added again.
                            if (item.QueueNode != null)
                            {
                                queue.Remove(item);
                                returnList.Add(item);
                            }
                        }
                    },
                () =>
                    {
                        // With the warehouse closed, the items are only canceled; none are
                        // returned by this call.
                        foreach (TItem item in workItems)
                        {
                            item.Cancel();
                        }
                    });

            // Return the result after the lock is released to prevent deadlocks between WorkItem locks and WorkDispatcher locks.
            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }

            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, String.Format(CultureInfo.InvariantCulture, "CancelCore canceled {0} items.", itemCount));
            }
        }

        /// <summary>
        /// Trims the queue from the tail, with a count of 0, to at most MaxQueueSize items. For
        /// example, with MaxQueueSize 3 and 5 queued, the last two are canceled and returned.
        /// </summary>
        internal override void PruneQueue()
        {
            // Return the result after the lock is released to prevent deadlocks between WorkItem locks and WorkDispatcher locks.
            List<WorkItem> returnList = new List<WorkItem>();
            this.UpdateQueue(queue => this.MakeRoom(queue, 0, returnList), () => { });
            foreach (WorkItem item in returnList)
            {
                item.ReturnItem();
            }
        }

        internal override WorkItemWarehouse Warehouse
        {
            get { return this.warehouse; }
        }

        /// <summary>
        /// Classifies an item on first contact. An item of this dispatcher gets its queue state, an
        /// item of another dispatcher is rejected, and a failed TryInit gives AlreadyProcessed.
        /// Otherwise the result is New, or FoundInCache when a cached result could be populated.
        /// </summary>
        private InitItemState EnsureItemInitialized(TItem workItem, List<WorkItem> returnList)
        {
            if (ReferenceEquals(workItem.WorkDispatcher, this))
            {
                log.Debug("EnsureItemInitialized item in queue.");
                return this.HandleEnqueuedItem(workItem, returnList);
            }
            if (workItem.WorkDispatcher != null)
            {
                throw new ArgumentException("The work item is not managed by this dispatcher.", "workItem");
            }
            if (!this.TryInitializeWorkItem(workItem))
            {
                log.Debug("EnsureItemInitialized TryInitializeWorkItem failed.");
                workItem.Cancel();
                return InitItemState.AlreadyProcessed;
            }

            // With caching off, no keys are built and the item is plainly New.
            if (!workerFactory.CachingBehavior.IsCachingEnabled)
            {
                return InitItemState.New;
            }

            CacheableObject modelKey;
            // Other threads compute the model key for each item. On the application thread, one
            // key is kept until OnWorkerModelChangedCore clears it.
            if (!ApplicationThread.IsCurrentThreadApplicationThread)
            {
                modelKey = this.ComputeModelKey(workItem);
            }
            else
            {
                if (this.modelKeyOnApplicationThread == null)
                {
                    this.modelKeyOnApplicationThread = this.ComputeModelKey(workItem);
                }
                modelKey = this.modelKeyOnApplicationThread;
            }
            CacheableObject itemKey = this.GetItemKey(workItem);
            CacheableObject cacheKey = CacheableObject.Combine(modelKey, itemKey);
            // The key is stored on the item, and the result handler below writes under the same
            // key.
            workItem.CacheKey = cacheKey;
            if (this.cacheHandle.TryPopulateResult(workItem))
            {
                // A hit is returned by the caller after the lock, without ever being queued.
                returnList.Add(workItem);
                return InitItemState.FoundInCache;
            }
            else
            {
                workItem.PushResultHandler<TItem>(
                    processedItem =>
                        {
                            // Only items with an immutable result are written to the cache.
                            if (processedItem.HasImmutableResult)
                            {
                                CacheableObject result = CacheableObject.Create(processedItem.ImmutableResult, processedItem.ImmutableResultByteSize);
                                // A temporary service failure is stored as an error with the
                                // item's retry delay instead of as a normal entry.
                                if (!processedItem.ServiceWasTemporarilyUnavailable)
                                {
                                    this.cacheHandle.Set(cacheKey, result);
                                }
                                else
                                {
                                    this.cacheHandle.SetError(cacheKey, result, processedItem.DelayTimeBeforeRetry);
                                }
                            }
                            // The item is returned after caching.
                            processedItem.ReturnItem();
                        });
                return InitItemState.New;
            }
        }

        /// <summary>
        /// A set QueueNode means the item is still queued; in that case, and with caching on, a
        /// cached result moves it straight to returnList. A null QueueNode means it has already
        /// left the queue.
        /// </summary>
        private InitItemState HandleEnqueuedItem(TItem workItem, List<WorkItem> returnList)
        {
            if (workItem.QueueNode != null)
            {
                if (workerFactory.CachingBehavior.IsCachingEnabled)
                {
                    if (this.cacheHandle.TryPopulateResult(workItem))
                    {
                        returnList.Add(workItem);
                        return InitItemState.FoundInCacheAndInQueue;
                    }
                    else
                    {
                        return InitItemState.FoundInQueue;
                    }
                }
                else
                {
                    return InitItemState.FoundInQueue;
                }
            }
            return InitItemState.AlreadyProcessed;
        }

        private CacheableObject GetItemKey(TItem workItem)
        {
            CacheableObject cObj;
            // The factory's key is unwrapped when it already carries a CacheableObject and wrapped
            // otherwise; a null key fails validation.
            object itemObj = workerFactory.GetItemKey(workItem);
            CacheableObjectWrapper wrapper = itemObj as CacheableObjectWrapper;
            if (wrapper != null)
            {
                cObj = wrapper.CacheableObject;
            }
            else
            {
                cObj = CacheableObject.AsCachableObject(itemObj);
            }

            Robustness.Validate(cObj.WrappedObject != null, "Null is not allowed as an item key.");
            return cObj;
        }

        private CacheableObject ComputeModelKey(TItem workItem)
        {
            CacheableObject safeModelKey = null;
            // Without a model handle, every item shares the same Constant model part, so the item
            // key alone tells entries apart.
            if (this.workerModelHandle == null)
            {
                safeModelKey = CacheableObject.Constant;
            }
            else
            {
                // Leave existing snapshot in the workItem as is.
                workItem.ReadModel<DocumentNode>((node) =>
                {
                    // Throws when the item holds no model snapshot to read.
                    Robustness.Validate(node != null, "No snapshot in the work item.");
                    object item = workerFactory.GetModelKey(node);
                    CacheableObject cObj;
                    CacheableObjectWrapper wrapper = item as CacheableObjectWrapper;
                    if (wrapper != null)
                    {
                        cObj = wrapper.CacheableObject;
                    }
                    else
                    {
                        cObj = CacheableObject.AsCachableObject(item);
                    }

                    Robustness.Validate(cObj.WrappedObject != null, "Null is not allowed as a model key.");
                    safeModelKey = cObj;
                });
            }
            // Fails if ReadModel returned without running the callback.
            Robustness.Validate(safeModelKey != null, "Failed to calculate model key.");
            return safeModelKey;
        }

        private bool TryInitializeWorkItem(WorkItem originalWorkItem)
        {   
            // AutoDisposeItems is read once here, so the completion callback follows the setting
            // in force when the item was initialized.
            bool autoDisposeItem = this.AutoDisposeItems;
            // The callback passed to TryInit removes the item from the dispatched set. When the
            // set empties, it removes a disposed dispatcher from the lingering list, disposes the
            // item if asked, and wakes WaitAll.
            bool result = originalWorkItem.TryInit(this, this.workerModelHandle, item =>
                {
                    bool isEmpty = false;
                    lock (this.dispatchedWorkItems)
                    {
                        this.dispatchedWorkItems.Remove(item);
                        if (this.dispatchedWorkItems.Count == 0)
                        {
                            isEmpty = true;
                            if (this.IsDisposed)
                            {
                                this.workManager.RemoveLingeringDispatcher(this);
                            }
                        }
                    }

                    if (autoDisposeItem)
                    {
                        // The item is disposed outside the lock on the dispatched set.
                        item.Dispose();
                    }

                    if (isEmpty)
                    {
                        // The lock is taken again because Monitor.PulseAll requires holding the
                        // monitor it pulses.
                        lock (this.dispatchedWorkItems)
                        {
                            Monitor.PulseAll(this.dispatchedWorkItems);
                        }
                    }
                });
            lock (this.dispatchedWorkItems)
            {
                // The item is added to the dispatched set even when TryInit reports failure.
                this.dispatchedWorkItems.Add(originalWorkItem);
            }
            return result;
        }

        private void MakeRoom(WorkItemQueue items, int count, List<WorkItem> returnList)
        {
            // Trims from the tail until count free slots remain, with the limit never below zero.
            // For example, with MaxQueueSize 4, count 1 and 6 queued, the last three are canceled
            // and returned.
            int itemCountMax = Math.Max(0, this.MaxQueueSize - count);
            while (items.Count > itemCountMax)
            {
                WorkItem workItem = items.Last.Value;
                items.Remove(workItem);
                workItem.Cancel();
                returnList.Add(workItem);
            }
        }

        private enum InitItemState
        {
            /// <summary>
            /// None is the state before classification, or of an item that was already initialized
            /// when it was handed in again.
            /// </summary>
            None,
            New,
            FoundInCache,
            FoundInCacheAndInQueue,
            FoundInQueue,
            AlreadyProcessed
        }


        private static readonly ILog log = LogManager.GetLogger(typeof(WorkDispatcher<TItem>));

        /// <summary>
        /// May be null; the trigger wiring and the model notification are then skipped, and model
        /// keys fall back to Constant.
        /// </summary>
        private readonly DocumentNodeHandle workerModelHandle;
        private readonly WorkManager workManager;

        /// <summary>
        /// Guards the warehouse field and serializes every UpdateQueue call on this dispatcher.
        /// </summary>
        private readonly object warehouseLockHandle = new object();
        private WorkItemWarehouse warehouse;
        private ExternalEventManager eventManager;

        /// <summary>
        /// Holds items from initialization until their completion callback runs. It also serves as
        /// the monitor that WaitAll waits on.
        /// </summary>
        private readonly HashSet<WorkItem> dispatchedWorkItems = new HashSet<WorkItem>();
        private readonly List<WorkerModelChangedHandler<TItem>> workerModelChangedHandlers = new List<WorkerModelChangedHandler<TItem>>();

        /// <summary>
        /// Reused only on the application thread, and reset at the start of each handler read
        /// transaction.
        /// </summary>
        private CacheableObject modelKeyOnApplicationThread;

        private readonly WorkerFactory workerFactory;
        private readonly CacheHandle cacheHandle;
    }
}
