/*
 * Runs one background thread that creates a worker, takes batches of work items from a warehouse
 * and hands them to that worker until a dispose task stops it. Callers queue create and destroy
 * tasks. The thread starts only through CreateWorker, and its loop waits on three event handles
 * and serves the lowest-index signalled one. A reentrant threading model gets its worker through a
 * ReentrantWorkerHandle and sends batches through an application thread's ExecuteOnWorkerThread,
 * throttled and counted; any other model runs batches inline on this thread. WorkerStats hooks
 * wrap each wait and batch, and a thread group monitor from the WorkManager, if any, hears when
 * the thread starts and stops working.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading
{
    [DoNotUseOutsideAssembly]
    internal class WorkerThread : IDisposable
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(WorkerThread));
        /// <summary>
        /// These tasks run on the worker thread. Their bool result tells the run loop whether to
        /// continue: create tasks return true and the dispose task returns false.
        /// </summary>
        private readonly SynchronizedQueue<Func<bool>> createTasks = new SynchronizedQueue<Func<bool>>();
        private readonly SynchronizedQueue<Func<bool>> destroyTasks = new SynchronizedQueue<Func<bool>>();
        /// <summary>
        /// Captured at construction as the current thread's application thread, or else the
        /// registered service, and may be null. It is the default target for reentrant batches and
        /// for error reports.
        /// </summary>
        private readonly Dxp.Framework.ApplicationModel.ApplicationThread randomApplicationThread;
        private readonly WorkItemWarehouse warehouse;
        private readonly WorkerStats workerStats;
        private readonly Thread thread;
        private readonly WorkManager workManager;
        private readonly string groupId;
        private readonly object startedLock = new object();
        /// <summary>
        /// Guards workItemsCount, the number of reentrant batches handed off and not yet finished.
        /// </summary>
        private readonly object workItemsCountLock = new object();
        /// <summary>
        /// Throttle is called before each reentrant batch is handed off, and Signal after that
        /// batch finishes.
        /// </summary>
        private readonly WorkerThreadThrottler throttler = new WorkerThreadThrottler(25, 500);

        private int workItemsCount = 0;
        private Worker dedicatedWorker;
        private ReentrantWorkerHandle reentrantWorkerHandle;
        private ThreadGroupMonitor threadGroupMonitor;
        private bool started = false;
        /// <summary>
        /// Thread-static, so each worker thread's own Run sees its own flag and looks up its group
        /// monitor once.
        /// </summary>
        [ThreadStatic]
        private static bool HasCalledTryGetThreadGroupMonitor = false;
        /// <summary>
        /// Taken from the first factory passed to EnsureStarted; ProcessWorkItems uses it to choose
        /// between the reentrant and the inline path.
        /// </summary>
        ThreadingModel threadingModel = null;

        public WorkerThread(WorkItemWarehouse warehouse, WorkerStats workerStats, ThreadPriority threadPriority, WorkManager workManager, string groupId, string threadGroupDisplayName)
        {
            log.Debug("Creating worker thread.");
            this.warehouse = warehouse;
            this.workerStats = workerStats;
            this.randomApplicationThread = Dxp.Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread ?? Dxp.Framework.ApplicationModel.AnalysisServices.GetService<Dxp.Framework.ApplicationModel.ApplicationThread>();
            this.workManager = workManager;
            this.groupId = groupId;
            this.thread = new System.Threading.Thread(Run);
            this.thread.Name = Localization.FormatInvariant("TF {0}", threadGroupDisplayName);
            // A background thread does not keep the process alive.
            this.thread.IsBackground = true;
            this.thread.Priority = threadPriority;
        }

        public WorkItemWarehouse WarehouseForDebug
        {
            get { return warehouse; }
        }

        private void EnsureStarted(WorkerFactory workerFactory)
        {
            // Only the first call starts the thread. Later calls, even with another factory, keep
            // the first threading model.
            lock (startedLock)
            {
                if (!started)
                {
                    threadingModel = workerFactory.ThreadingModel;
                    // Reentrant models get a multithreaded apartment and others a single-threaded
                    // one. The apartment can only be set before Start, and the code sets it only
                    // on Windows.
                    ApartmentState apartmentState = (workerFactory.ThreadingModel.IsReentrant) ? ApartmentState.MTA : ApartmentState.STA;
                    if (TraceLogger.IsTraceEnabled(log))
                    {
                        TraceLogger.TraceFormat(log, "Setting apartment state: {0}.", apartmentState);
                    }
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        this.thread.SetApartmentState(apartmentState);
                    }
                    TraceLogger.Trace(log, "Starting thread.");
                    this.thread.Start();
                    // Blocks the caller until Run has set started and pulsed the lock, so
                    // CreateWorker returns only once the loop is running. Monitor.Wait releases
                    // startedLock meanwhile, which lets Run take it.
                    while (!started)
                    {
                        Monitor.Wait(startedLock);
                    }
                    TraceLogger.Trace(log, "Finished starting thread.");
                }
            }
        }

        public void CreateWorker(WorkerFactory factory)
        {
            // The settings are read on the calling thread and captured, so the task can
            // impersonate them later on the worker thread. Without an application thread, the
            // worker is created without impersonation.
            ApplicationThreadSettings applicationThreadSettings = this.randomApplicationThread?.ApplicationThreadSettings;

            // Because createTasks is index 0 in Run's wait set, a pending creation is picked
            // before any signalled work items.
            if (factory.ThreadingModel.IsReentrant)
            {
                TraceLogger.Trace(log, "Enqueing reentrant worker creation.");
                createTasks.Enqueue(() =>
                {
                    TraceLogger.Trace(log, "Creating reentrant worker handler.");
                    try
                    {
                        if (applicationThreadSettings == null)
                        {
                            this.reentrantWorkerHandle = ReentrantWorkerHandle.CreateReentrantWorkerHandle(factory);
                        }
                        else
                        {
                            applicationThreadSettings.Impersonate(() =>
                            {
                                this.reentrantWorkerHandle = ReentrantWorkerHandle.CreateReentrantWorkerHandle(factory);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed creation leaves the handle null and reports the exception.
                        // ProcessWorkItems then reports a creation failure whenever items are
                        // signalled.
                        reentrantWorkerHandle = null;
                        this.randomApplicationThread?.UnhandledWorkerThreadException(ex);
                    }

                    TraceLogger.Trace(log, "Finished creating reentrant worker handler.");
                    return true;
                });
            }
            else
            {
                TraceLogger.Trace(log, "Enqueing non-reentrant worker creation.");
                createTasks.Enqueue(() =>
                {
                    TraceLogger.Trace(log, "Creating non-reentrant worker handler.");
                    try
                    {
                        if (applicationThreadSettings == null)
                        {
                            this.dedicatedWorker = factory.Create();
                        }
                        else
                        {
                            applicationThreadSettings.Impersonate(() =>
                            {
                                this.dedicatedWorker = factory.Create();
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same failure handling as the reentrant branch: the worker stays null and
                        // the exception goes to the application thread, if any.
                        dedicatedWorker = null;
                        this.randomApplicationThread?.UnhandledWorkerThreadException(ex);
                    }

                    TraceLogger.Trace(log, "Finished creating non-reentrant worker handler.");
                    return true;
                });
            }

            EnsureStarted(factory);
        }

        public void Dispose()
        {
            TraceLogger.Trace(log, "Enqueing disposing task..");
            // Disposal is queued, so it runs on the worker thread after any in-flight reentrant
            // batches finish. This call returns without waiting for it.
            destroyTasks.Enqueue(() =>
            {
                log.Debug("Executing disposing task.");
                if (this.reentrantWorkerHandle != null)
                {
                    this.reentrantWorkerHandle.Dispose();
                    this.reentrantWorkerHandle = null;
                }
                if (this.dedicatedWorker != null)
                {
                    this.dedicatedWorker.Dispose();
                    this.dedicatedWorker = null;
                }
                if (this.createTasks != null)
                {
                    this.createTasks.Dispose();
                }
                if (this.destroyTasks != null)
                {
                    this.destroyTasks.Dispose();
                }
                if (this.throttler != null)
                {
                    this.throttler.Dispose();
                }
                TraceLogger.Trace(log, "Finished executing disposing task.");
                // Returning false ends the run loop once this task completes.
                return false;
            });
        }

        void Run()
        {
            TraceLogger.Trace(log, "Starting run loop.");

            lock (startedLock)
            {
                // Releases EnsureStarted, which is waiting on the same lock.
                started = true;
                Monitor.PulseAll(startedLock);
            }

            // Order matters: WaitAny returns the lowest signalled index, so create tasks come
            // before work items, and work items before destroy tasks.
            WaitHandle[] tasks = new WaitHandle[] { createTasks.SyncHandle, warehouse.SyncHandle, destroyTasks.SyncHandle };
            int managedThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                bool running = true;
                // Waits until every handed-off reentrant batch has finished. It runs before each
                // create or destroy task so a worker is not replaced or disposed while a batch
                // still uses it.
                Action waitForItemsDone = () =>
                {
                    lock (workItemsCountLock)
                    {
                        while (workItemsCount > 0)
                        {
                            Monitor.Wait(workItemsCountLock);
                        }
                    }
                };

                while (running)
                {
                    workerStats.BeginListen(this);
                    TraceLogger.Trace(log, "Waiting for tasks.");
                    int i = WaitHandle.WaitAny(tasks);
                    if (i == 0)
                    {
                        TraceLogger.Trace(log, "Running admin create task.");
                        Func<bool> task = createTasks.Dequeue();
                        waitForItemsDone();
                        running = task();
                    }
                    else if (i == 1)
                    {
                        // The group monitor is looked up on the first processing task, not at
                        // start. If no monitor is found, the null is kept and the lookup is not
                        // repeated.
                        if (!HasCalledTryGetThreadGroupMonitor)
                        {
                            workManager.TryGetThreadGroupMonitor(this.groupId, out threadGroupMonitor);
                            if (threadGroupMonitor != null)
                            {
                                threadGroupMonitor.RegisterThread(managedThreadId, warehouse);
                            }
                            HasCalledTryGetThreadGroupMonitor = true;
                        }
                        TraceLogger.Trace(log, "Running processing task.");
                        ProcessWorkItems(managedThreadId);
                    }
                    else
                    {
                        TraceLogger.Trace(log, "Running admin destroy task.");
                        Func<bool> task = destroyTasks.Dequeue();
                        waitForItemsDone();
                        running = task();
                    }

                    // After the dispose task, running is false, so the loop exits and the thread
                    // ends.
                    workerStats.EndListen(this, running);
                }
            }
            finally
            {
                // Unregisters from the group monitor even if the loop throws.
                if (threadGroupMonitor != null)
                {
                    threadGroupMonitor.UnRegisterThread(managedThreadId);
                }
            }
        }

        private void ProcessWorkItems(int threadId)
        {
            List<WorkItem> items;
            // A dedicated worker is used ahead of a reentrant handle when both are set.
            Worker worker = GetWrappedWorker();
            if (worker == null)
            {
                if (this.randomApplicationThread != null)
                {
                    this.randomApplicationThread.UnhandledWorkerThreadException(ExceptionHelper.InvalidOperation("Worker creation failed."));
                }
                return;
            }

            // The warehouse picks the batch for this worker. If it returns none, nothing happens
            // and the loop waits again.
            if (warehouse.TryGetBatch(worker, out items))
            {
                this.workerStats.BeginProcessItems(this, items);
                // The reentrant path needs an application thread; without one, a reentrant model
                // runs on the inline path below.
                if (this.randomApplicationThread != null && threadingModel.IsReentrant)
                {
                    lock (workItemsCountLock)
                    {
                        // Only the change from 0 to 1 in-flight batches marks the thread as
                        // working, so overlapping batches report the start once.
                        if (++workItemsCount == 1)
                        {
                            if (this.threadGroupMonitor != null)
                            {
                                this.threadGroupMonitor.ThreadStartWork(threadId);
                            }
                        }
                    }
                    ApplicationThread applicationThread = this.randomApplicationThread;
                    WorkItem workItem = items.FirstOrDefault();
                    // An application thread found through the first item's dispatcher is used
                    // instead of the captured one.
                    if (workItem != null && workItem.WorkDispatcher != null && workItem.WorkDispatcher.ApplicationThread != null)
                    {
                        applicationThread = workItem.WorkDispatcher.ApplicationThread;
                    }

                    // Each Throttle here is matched by the Signal in the callback's finally, even
                    // when the batch throws.
                    throttler.Throttle();

                    applicationThread.ExecuteOnWorkerThread(this.thread.Name, () =>
                    {
                        try
                        {
                            worker.HandleWorkItems(items);
                            workerStats.EndProcessItems(this, items);
                        }
                        finally
                        {
                            throttler.Signal();

                            lock (workItemsCountLock)
                            {
                                // The last batch to finish wakes waitForItemsDone and reports the
                                // thread idle. For example, two overlapping batches raise the
                                // count to 2; the first to end lowers it to 1 and does nothing,
                                // and the second lowers it to 0.
                                if (--workItemsCount == 0)
                                {
                                    Monitor.Pulse(workItemsCountLock);
                                    if (threadGroupMonitor != null)
                                    {
                                        threadGroupMonitor.ThreadGoIdle(threadId);
                                    }
                                }
                            }
                        }
                    });
                }
                else
                {
                    if (this.threadGroupMonitor != null)
                    {
                        this.threadGroupMonitor.ThreadStartWork(threadId);
                    }
                    // On the inline path, the batch runs to completion on this thread before the
                    // loop waits again, so workItemsCount stays at zero.
                    worker.HandleWorkItems(items);
                    this.workerStats.EndProcessItems(this, items);
                    if (this.threadGroupMonitor != null)
                    {
                        this.threadGroupMonitor.ThreadGoIdle(threadId);
                    }
                }
            }
        }

        private Worker GetWrappedWorker()
        {
            if (dedicatedWorker != null)
            {
                return dedicatedWorker;
            }
            if (reentrantWorkerHandle != null)
            {
                return reentrantWorkerHandle.ReentrantWorker;
            }
            return null;
        }

        /// <summary>
        /// A queue paired with a manual-reset event that stays set while items remain, so Run's
        /// WaitAny keeps returning until the queue is drained.
        /// </summary>
        class SynchronizedQueue<T> : IDisposable
        {
            private readonly Queue<T> queue = new Queue<T>();
            private ManualResetEvent syncHandle = new ManualResetEvent(false);

            public WaitHandle SyncHandle
            {
                get { return syncHandle; }
            }

            public void Enqueue(T item)
            {
                lock (queue)
                {
                    queue.Enqueue(item);
                    // Setting the event inside the lock keeps it in step with the queue as Dequeue
                    // sees it.
                    syncHandle.Set();
                }
            }

            public T Dequeue()
            {
                T retVal;

                lock (queue)
                {
                    // Queue.Dequeue throws on an empty queue; Run only calls this after the handle
                    // has reported an item.
                    retVal = queue.Dequeue();
                    // Reset when drained; otherwise the event stays set so the next wait returns
                    // at once for the remaining items.
                    if (queue.Count == 0)
                        syncHandle.Reset();
                    else
                        syncHandle.Set();
                }

                return retVal;
            }

            public void Dispose()
            {
                syncHandle.Close();
                syncHandle = null;
            }
        }        
    }

    /// <summary>
    /// Hooks that WorkerThread calls around each wait and each batch. They do nothing here, and
    /// subclasses override the ones they need.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WorkerStats
    {
        public virtual void BeginListen(WorkerThread thread)
        {
        }

        public virtual void EndListen(WorkerThread thread, bool running)
        {
        }

        public virtual void BeginProcessItems(WorkerThread thread, IList<WorkItem> items)
        {
        }

        public virtual void EndProcessItems(WorkerThread thread, IList<WorkItem> items)
        {
        }
    }
}
