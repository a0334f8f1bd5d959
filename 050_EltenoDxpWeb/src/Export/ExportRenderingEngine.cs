/*
 * Renders export sheets on a fixed set of background threads, one per slot of the renderer pool. A
 * package holds a queue of sheets, a list of sheets being rendered and a result cache keyed by
 * sheet id. It registers with the engine, whose threads pick the unfinished package with the
 * fewest workers, borrow a renderer from the pool and drain that package's queue into the cache.
 * Callers either wait on the handle the engine returns or iterate results that are polled from the
 * cache. Engine state is guarded by locking the handle list, and package state by its own sync
 * object. The report type wraps a fixed array of sheets, owns their disposal and builds a JSON
 * summary with error pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using PreparedExportReport = Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExportRenderingEngine : IDisposable, IDisposableService
    {
        /// <summary>
        /// Engine-side bookkeeping for one registered package. Done makes worker threads skip the
        /// package until Register clears it again, and IdleEvent is set once, when a worker removes
        /// the completed package.
        /// </summary>
        class Handle
        {
            private int workerThreadCount = 0;

            public bool Done { get; set; }
            public ManualResetEvent IdleEvent { get; private set; }
            public ExportRenderingPackage Package { get; private set; }
            /// <summary>
            /// The setter changes the performance counter only on transitions, so the counter
            /// tracks packages that have at least one worker, not threads. Example: 0→1 increments
            /// it, 1→2 and 2→1 leave it alone, and 1→0 decrements it. Callers change the count only
            /// while holding the handle-list lock.
            /// </summary>
            public int WorkerThreadCount
            {
                get { return this.workerThreadCount; }
                set
                {
                    int count = this.workerThreadCount;
                    this.workerThreadCount = value;
                    if (count == 0 && value > 0)
                    {
                        CorePerformanceCounters.Application.IncrementExportRenderingEngineRenderingPackages();
                    }
                    else if (count > 0 && value == 0)
                    {
                        CorePerformanceCounters.Application.DecrementExportRenderingEngineRenderingPackages();
                    }
                }
            }

            public Handle(ExportRenderingPackage package)
            {
                // Starts unsignaled. A package that registers again after removal gets a new
                // Handle and therefore a new event.
                this.IdleEvent = new ManualResetEvent(false);
                this.Package = package;
            }
        }

        /// <summary>
        /// Its capacity sets the number of worker threads, and each thread holds one renderer from
        /// it while working on a package.
        /// </summary>
        private readonly ResourcePool<ExportRenderer> rendererPool;
        /// <summary>
        /// Locked for all engine state and also used as the monitor that idle threads wait on and
        /// that Register and Dispose pulse.
        /// </summary>
        private readonly List<Handle> packageHandles = new List<Handle>();
        /// <summary>
        /// Written only under the handle-list lock. Waiting threads see it and leave DoWork.
        /// </summary>
        private bool disposed;

        public ExportRenderingEngine(ResourcePool<ExportRenderer> rendererPool)
        {
            Robustness.ValidateArgumentNotNull("rendererPool", rendererPool);
            this.rendererPool = rendererPool;

            // Background threads, so they do not keep the process alive. Each runs DoWork until
            // the engine is disposed.
            for (int i = 0; i < rendererPool.Capacity; i++)
            {
                Thread t = new Thread(DoWork);
                t.Name = StringExtensions.Printf("Export Renderer Engine Thread #{0}", i + 1);
                t.IsBackground = true;
                t.Start();
            }
        }

        public ResourcePool<ExportRenderer> Pool { get { return this.rendererPool; } }

        public void Dispose()
        {
            // PulseAll wakes threads idling in Monitor.Wait so they see the flag and exit. A
            // thread busy with a package notices only after it finishes that package and returns
            // to the outer loop.
            this.rendererPool.Dispose();

            lock (this.packageHandles)
            {
                this.disposed = true;
                Monitor.PulseAll(this.packageHandles);
            }
        }

        /// <summary>
        /// The timer starts only when the package is first added, not on each call. Clearing Done
        /// and pulsing lets idle threads pick the package up again, and the returned event signals
        /// when a worker finds the package complete.
        /// </summary>
        public WaitHandle Register(ExportRenderingPackage package)
        {
            lock (this.packageHandles)
            {
                Handle handle = this.packageHandles.FirstOrDefault(h => package == h.Package);
                if (handle == null)
                {
                    package.StartTimer();
                    handle = new Handle(package);
                    this.packageHandles.Add(handle);
                    CorePerformanceCounters.Application.IncrementExportRenderingEngineRegisteredPackages();
                }
                handle.Done = false;
                Monitor.PulseAll(this.packageHandles);
                return handle.IdleEvent;
            }
        }

        /// <summary>
        /// Finds only packages still in the list. Once a worker has removed a completed package,
        /// this returns false.
        /// </summary>
        public bool TryGetDoneEvent(ExportRenderingPackage package, out WaitHandle waitHandle)
        {
            lock (this.packageHandles)
            {
                Handle handle = this.packageHandles.FirstOrDefault(h => package == h.Package);
                if (handle != null)
                {
                    waitHandle = handle.IdleEvent;
                    return true;
                }
            }

            waitHandle = null;
            return false;
        }

        /// <summary>
        /// Each thread repeats three steps: claim a package, render its sheets with one pooled
        /// renderer, then release its claim. A thread leaves the loop only when disposed is set.
        /// </summary>
        private void DoWork()
        {
            while (true)
            {
                Handle handle = null;
                lock (this.packageHandles)
                {
                    while (!this.disposed)
                    {
                        // Ordering by worker count spreads threads across packages. Example: with
                        // packages A and B and four threads, they claim A, B, A, B in turn, giving
                        // two each.
                        handle = this.packageHandles.Where(p => !p.Done).OrderBy(p => p.WorkerThreadCount).FirstOrDefault();
                        if (handle != null)
                        {
                            handle.WorkerThreadCount++;
                            break;
                        }

                        // Releases the lock while waiting. Register and Dispose wake the thread.
                        Monitor.Wait(this.packageHandles);
                    }

                    // A null handle here can only mean the engine was disposed, so the thread
                    // ends.
                    if (handle == null)
                    {
                        break;
                    }
                }

                // Every 10 seconds the thread checks whether another package is less served than
                // the one it holds.
                DateTime endTime = DateTime.Now.AddMilliseconds(10000);
                ExportRenderer renderer;
                // The renderer goes back to the pool when the inner loop breaks and this block
                // ends.
                using (this.rendererPool.Acquire(out renderer))
                {
                    while (true)
                    {
                        // Check if we should exit
                        if (DateTime.Now > endTime)
                        {
                            lock (this.packageHandles)
                            {
                                // Min includes this package's own count, so it is never larger
                                // than that count; the thread leaves only when some package has
                                // strictly fewer workers. Example: own count 3 and another package
                                // at 1 → leave; both at 2 → stay and push the deadline another 10
                                // s. A Count of 0 means this package was already removed.
                                if (this.packageHandles.Count == 0 || this.packageHandles.Min(h => h.WorkerThreadCount) < handle.WorkerThreadCount)
                                {
                                    break;
                                }
                            }

                            endTime = DateTime.Now.AddMilliseconds(10000);
                        }

                        ExportRenderingPackage package = handle.Package;
                        bool idle = false;
                        ExportSheet sheet;
                        // Returns false when the queue is empty or when the package timed out.
                        if (package.TryDequeueForRendering(out sheet))
                        {
                            try
                            {
                                package.RenderSheet(sheet, renderer);
                            }
                            catch (Exception ex)
                            {
                                // The failure is only traced. RenderSheet has already dropped the
                                // sheet from pending, so the loop goes on with the next sheet.
                                Trace.TraceError(ex.ToString());
                            }
                        }
                        else
                        {
                            idle = true;
                        }

                        lock (this.packageHandles)
                        {
                            // Remove returns true for only one thread, so the counter decrement
                            // and the event Set happen once even when several threads see
                            // completion together.
                            if (package.IsComplete && this.packageHandles.Remove(handle))
                            {
                                CorePerformanceCounters.Application.DecrementExportRenderingEngineRegisteredPackages();
                                handle.IdleEvent.Set();
                                idle = true;
                            }

                            // Idle means the queue is empty, though other threads may still be
                            // rendering pending sheets. Done keeps threads from reclaiming the
                            // package until Register runs again.
                            if (idle)
                            {
                                handle.Done = true;
                                break;
                            }
                        }
                    }
                }

                lock (this.packageHandles)
                {
                    // Done under the lock because the setter reads and writes the count
                    // non-atomically and the selection in DoWork reads it.
                    handle.WorkerThreadCount--;
                }
            }
        }
    }

    internal sealed class ExportRenderingPackage : IDisposable
    {
        /// <summary>
        /// Applies to the whole package and starts at first registration, not per sheet.
        /// </summary>
        public static int TimeoutMs
        {
            get;
            set;
        }

        static ExportRenderingPackage()
        {
            // It's a setting in seconds, but everything is in milliseconds for timeouts
            int timeout = Elteno.Dxp.Application.Properties.Settings.Default.ExportRenderingTimeout;
            // A negative setting becomes 3600 s. Example: 30 → 30000 ms and −1 → 3600000 ms, while
            // 0 stays 0.
            TimeoutMs = (timeout < 0 ? 3600 : timeout) * 1000;
        }

        /// <summary>
        /// Sheets dequeued and being rendered. The package is complete only when this list and the
        /// queue are both empty.
        /// </summary>
        private readonly List<ExportSheet> pending = new List<ExportSheet>();
        /// <summary>
        /// Filled while a render runs so that Cancel can reach the renderer and progress in use.
        /// </summary>
        private readonly List<ExportRenderer> acquiredRenderers = new List<ExportRenderer>();
        private readonly List<MonitorableProgress> progresses = new List<MonitorableProgress>();
        private readonly Queue<ExportSheet> renderQueue = new Queue<ExportSheet>();
        /// <summary>
        /// Holds a Pending placeholder while a sheet renders, then the final or error result. An id
        /// present here keeps UpdateQueue from queueing that sheet again.
        /// </summary>
        private readonly Dictionary<Guid, RenderSheetResult> resultCache = new Dictionary<Guid, RenderSheetResult>();
        private readonly object syncRoot = new object();
        private readonly ExportRenderingEngine engine;
        /// <summary>
        /// True while a synchronous render is iterating. It makes UpdateQueue refuse to replace the
        /// queue.
        /// </summary>
        private bool queueLocked;
        private readonly ExportRenderContext renderContext;

        public bool IsComplete
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.renderQueue.Count == 0 && this.pending.Count == 0;
                }
            }
        }

        public ExportRenderingPackage(ExportRenderContext renderContext, ExportRenderingEngine engine)
        {
            Robustness.ValidateArgumentNotNull("renderContext", renderContext);
            Robustness.ValidateArgumentNotNull("engine", engine);

            this.renderContext = renderContext;
            this.engine = engine;
        }

        /// <summary>
        /// Uses the given context when supplied and otherwise builds one from services.
        /// DevicePixelRatio is assigned only when it differs from 1.
        /// </summary>
        public static ExportRenderingPackage Create(IServiceProvider serviceProvider, OutputFormat format, int devicePixelRatio = 1, ExportRenderContext renderResultContext = null)
        {
            var engine = serviceProvider.GetService<ExportRenderingEngine>();
            var context = renderResultContext ?? new ExportRenderContext(
                serviceProvider.GetService<ApplicationThread>(),
                serviceProvider.GetService<ProgressService>(),
                format);
            if (devicePixelRatio != 1)
            {
                context.DevicePixelRatio = devicePixelRatio;
            }
            return new ExportRenderingPackage(context, engine);
        }

        /// <summary>
        /// With nothing new queued, it returns the engine's event if the package is still
        /// registered. Otherwise it returns an already signaled event, so waiters do not block.
        /// </summary>
        public WaitHandle RenderAsynchronously(IEnumerable<ExportSheet> sheets)
        {
            if (this.UpdateQueue(sheets))
            {
                return this.engine.Register(this);
            }

            return this.engine.TryGetDoneEvent(this, out WaitHandle waitHandle) ? waitHandle : new ManualResetEvent(true);
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing is queued until enumeration starts. Results come
        /// back in input order; a negative timeoutMs means no limit. A timeout or cancellation ends
        /// the sequence early without an exception, so the caller can receive fewer results than
        /// sheets.
        /// </summary>
        public IEnumerable<RenderSheetResult> RenderSynchronously(IEnumerable<ExportSheet> sheets, int timeoutMs = -1)
        {
            Stopwatch stopWatch = timeoutMs >= 0 ? Stopwatch.StartNew() : null;

            // Copied to an array so indexing by count stays stable during the loop.
            var sheetsArray = sheets.ToArray();
            if (sheetsArray.Length == 0)
            {
                yield break;
            }

            try
            {
                lock (this.syncRoot)
                {
                    if (this.queueLocked)
                    {
                        // Only one synchronous render per package may run at a time.
                        throw ExceptionHelper.InvalidOperation("Attempt to render synchronously in parallell.");
                    }

                    // Register is called even when every sheet is already cached. In that case a
                    // worker finds the package complete at once and the loop below yields straight
                    // from the cache.
                    this.UpdateQueue(sheetsArray);
                    this.queueLocked = true;
                }

                WaitHandle waitHandle = this.engine.Register(this);
                int count = 0;
                while (count < sheetsArray.Length)
                {
                    // Checked before each sheet, so a slow sheet can overrun the limit by up to
                    // one 100 ms wait.
                    if (stopWatch != null && stopWatch.ElapsedMilliseconds >= timeoutMs)
                    {
                        yield break;
                    }

                    var sheet = sheetsArray[count];
                    RenderSheetResult result;
                    bool found;
                    lock (this.syncRoot)
                    {
                        found = this.resultCache.TryGetValue(sheet.Id, out result);
                    }

                    if (found && !result.IsPending)
                    {
                        yield return result;
                        count++;
                    }
                    else
                    {
                        // The event is set only on completion, so in practice this is a 100 ms
                        // polling interval.
                        waitHandle.WaitOne(100);
                    }

                    try
                    {
                        // Checks the calling thread's current progress, not the worker's progress.
                        ProgressService.CurrentProgress.CheckCancel();
                    }
                    catch (ProgressCanceledException)
                    {
                        yield break;
                    }
                }
            }
            finally
            {
                // Runs when enumeration ends or when the enumerator is disposed early, for example
                // by leaving a foreach.
                lock (this.syncRoot)
                {
                    this.queueLocked = false;
                }
            }
        }

        public void StartTimer()
        {
            this.renderContext.Timer.Start(ExportRenderingPackage.TimeoutMs);
        }

        /// <summary>
        /// Replaces the queue with the given sheets that have no cache entry yet, whether pending,
        /// rendered or errored. Example: sheets A, B, C with A cached → queue B, C and return true.
        /// Queued sheets from an earlier call that are not in this set are dropped.
        /// </summary>
        private bool UpdateQueue(IEnumerable<ExportSheet> sheets)
        {
            lock (this.syncRoot)
            {
                if (this.queueLocked)
                {
                    return false;
                }

                this.renderQueue.Clear();
                foreach (var sheet in sheets)
                {
                    if (!this.resultCache.ContainsKey(sheet.Id))
                    {
                        this.renderQueue.Enqueue(sheet);
                    }
                }

                return this.renderQueue.Count > 0;
            }
        }

        public bool TryDequeueForRendering(out ExportSheet sheet)
        {
            lock (this.syncRoot)
            {
                if (this.renderQueue.Count == 0)
                {
                    sheet = null;
                    return false;
                }

                // On timeout, every queued sheet gets an error result, so synchronous callers
                // receive an error instead of waiting forever.
                if (this.renderContext.Timer.TimedOut)
                {
                    while (this.renderQueue.Count > 0)
                    {
                        sheet = this.renderQueue.Dequeue();
                        this.resultCache.Add(sheet.Id, RenderSheetResult.CreateError("Rendering timed out"));
                    }

                    sheet = null;
                    return false;
                }

                sheet = this.renderQueue.Dequeue();
                // The sheet moves to pending and gets a Pending placeholder before rendering, so a
                // concurrent UpdateQueue will not queue it again.
                this.pending.Add(sheet);
                this.resultCache.Add(sheet.Id, RenderSheetResult.Pending);
                return true;
            }
        }

        /// <summary>
        /// Runs on a worker thread under an asynchronous progress so Cancel can reach it. On
        /// failure or cancellation the pending cache entry is dropped, so a later UpdateQueue can
        /// queue the sheet again; a render that meets a disposed object caches an error result
        /// instead, so a synchronous caller waiting for the sheet gets that error.
        /// </summary>
        public void RenderSheet(ExportSheet sheet, ExportRenderer renderer)
        {
            bool success = false;

            MonitorableProgress progress = null;
            var exceptions = new List<Exception>();
            try
            {
                this.renderContext.ProgressService.ExecuteWithAsynchronousProgress(
                    WebControlResources.ExportSheetProgressTitle,
                    StringExtensions.Printf(WebControlResources.ExportSheetProgressDescription, sheet.Id),
                    null,
                    () =>
                    {
                        // Captured so the finally block can unregister it. It stays null if the
                        // delegate never ran.
                        progress = (MonitorableProgress)ProgressService.CurrentProgress;
                        lock (this.syncRoot)
                        {
                            this.acquiredRenderers.Add(renderer);
                            this.progresses.Add(progress);
                        }

                        try
                        {
                            // Rendering runs under the application thread's impersonation. The
                            // result is stored only after the guard below.
                            var result = this.renderContext.ApplicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(
                                () => sheet.Render(renderer, this.renderContext));
                            lock (this.syncRoot)
                            {
                                // Only a Pending entry, or no entry at all as after Cancel, may be
                                // overwritten by a finished result.
                                if (this.resultCache.TryGetValue(sheet.Id, out var previousResult) && !previousResult.IsPending)
                                {
                                    throw ExceptionHelper.InvalidOperation("Attempt to replace a non-pending result.");
                                }

                                this.resultCache[sheet.Id] = result;
                            }

                            success = true;
                        }
                        catch (ObjectDisposedException ex)
                        {
                            // Replaces only a Pending entry, so a result that Cancel cleared or
                            // another path filled is left as it is.
                            lock (this.syncRoot)
                            {
                                if (this.resultCache.TryGetValue(sheet.Id, out var pendingResult) && pendingResult.IsPending)
                                {
                                    this.resultCache[sheet.Id] = RenderSheetResult.CreateError(ex.Message);
                                }
                            }
                        }
                    });
            }
            catch (ProgressCanceledException)
            {
                success = false;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
            finally
            {
                lock (this.syncRoot)
                {
                    // Entries that already hold a result are kept.
                    if (!success && this.resultCache.TryGetValue(sheet.Id, out var result) && result.IsPending)
                    {
                        this.resultCache.Remove(sheet.Id);
                    }

                    // Bookkeeping mismatches are collected, not thrown at once, so every list is
                    // still cleaned up.
                    if (!this.pending.Remove(sheet))
                    {
                        exceptions.Add(ExceptionHelper.InvalidOperation("Attempt to remove non-pending sheet."));
                    }

                    if (progress == null || !this.progresses.Remove(progress))
                    {
                        exceptions.Add(ExceptionHelper.InvalidOperation("Attempt to remove non-existing progress."));
                    }


                    if (!this.acquiredRenderers.Remove(renderer))
                    {
                        exceptions.Add(ExceptionHelper.InvalidOperation("Attempt to remove renderer that was not acquired."));
                    }
                }
            }


            // Thrown only after cleanup. A single error is rethrown as it is; more than one is
            // wrapped in an AggregateException.
            if (exceptions.Count > 0)
            {
                throw exceptions.Count == 1 ? exceptions[0] : new AggregateException((IEnumerable<Exception>)exceptions);
            }
        }

        /// <summary>
        /// Null when the sheet was never dequeued, or when its entry was removed after a failure or
        /// by Cancel.
        /// </summary>
        public RenderSheetResult GetResultFromCache(Guid sheetId)
        {
            lock (this.syncRoot)
            {
                return this.resultCache.TryGetValue(sheetId, out var result) ? result : null;
            }
        }

        public bool HasRendered(Guid sheetId)
        {
            lock (this.syncRoot)
            {
                return this.resultCache.TryGetValue(sheetId, out var result) && !result.IsPending;
            }
        }

        /// <summary>
        /// Pending sheets remain in their list, so IsComplete stays false until running renders
        /// finish and remove themselves. Because the cache is emptied, a later UpdateQueue queues
        /// every sheet again.
        /// </summary>
        public void Cancel()
        {
            lock (this.syncRoot)
            {
                this.renderQueue.Clear(); // So it won't be picked up by any worker threads
                this.resultCache.Clear(); // So it won't be stuck in a pending state forever
                foreach (var progress in this.progresses)
                {
                    progress.Cancel();
                }

                foreach (var renderer in this.acquiredRenderers)
                {
                    renderer.Cancel();
                }
            }
        }

        public void Dispose()
        {
            this.Cancel();
        }
    }

    /// <summary>
    /// An immutable snapshot of sheets that owns them: disposing the report disposes each sheet.
    /// </summary>
    internal sealed class ExportReport : IReadOnlyCollection<ExportSheet>, IDisposable
    {
        private readonly ExportSheet[] sheets;
        private DisposeTracker disposeTracker;

        public ExportReport(IEnumerable<ExportSheet> sheets)
        {
            this.sheets = sheets.ToArray();
            this.disposeTracker = DisposeTrackerLog<ExportReport>.CreateDisposeTracker();
        }

        public int Count { get { return this.sheets.Length; } }

        public void Dispose()
        {
            // The tracker is cleared first, then each sheet is disposed.
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);
            foreach (var sheet in this.sheets)
            {
                sheet.Dispose();
            }
        }

        public IEnumerator<ExportSheet> GetEnumerator()
        {
            return ((IEnumerable<ExportSheet>)this.sheets).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public ExportSheet GetSheet(Guid sheetId)
        {
            return this.sheets.FirstOrDefault(s => s.Id == sheetId);
        }

        public IEnumerable<Guid> GetSheetIds()
        {
            return this.sheets.Select(sheet => sheet.Id);
        }

        /// <summary>
        /// Pages are 1-based, and only the last exception context of each sheet counts. Each
        /// description is reported once, at its first page. Example: pages 1 and 3 with the same
        /// message → only (1, message).
        /// </summary>
        public IEnumerable<Tuple<int, string>> GetPagesWithError()
        {
            var reportedErrors = new HashSet<string>();
            for (int page = 0; page < this.sheets.Length; ++page)
            {
                var context = this.sheets[page].ContextStack.Contexts;
                if (context != null)
                {
                    var error = context.OfType<PreparedExportReport.ExportSheetExceptionContext>().LastOrDefault();
                    if (error != null && !reportedErrors.Contains(error.ErrorDescription))
                    {
                        reportedErrors.Add(error.ErrorDescription);
                        yield return new Tuple<int, string>(page + 1, error.ErrorDescription);
                    }
                }
            }
        }

        /// <summary>
        /// sheetCount is the full count, while ids and sizes are cut to maxCount and the error list
        /// covers all sheets. Example: 50 sheets with maxCount 10 → sheetCount 50 and 10 ids.
        /// </summary>
        public JsonBundle ToBundle(int maxCount)
        {
            var bundle = new JsonBundle();
            bundle["sheetCount"] = sheets.Length;
            bundle["sheetIds"] = sheets.Take(maxCount).Select(s => s.Id.ToString()).ToArray();
            bundle["sheetSizes"] = sheets.Take(maxCount).Select(s => s.SheetSettings.SheetSizeInPixels.ToBundle()).ToArray();
            var error = new List<JsonBundle>();
            foreach (var errorPage in this.GetPagesWithError())
            {
                error.Add(new JsonBundle().Add("page", errorPage.Item1).Add("message", errorPage.Item2));
            }

            bundle["error"] = error;

            return bundle;
        }
    }
}
