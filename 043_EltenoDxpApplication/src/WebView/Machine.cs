/*
 * Runs one background job at a time for a view and decides, when it ends, whether the view must be
 * computed again. A subclass calls BeginExecute to mark the machine busy and runs its work through
 * ExecuteTask, which lets the job's tokens cancel it. It then calls Done once when the work ends.
 * Invalidations that arrive while busy record a reason on the JobState and may arm a delayed
 * cancellation; Done clears the state on the application thread and raises OnInvalidated if a
 * reason was recorded. A machine built without a trigger is static: it skips application thread
 * checks and clears its job synchronously.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elteno.Dxp.Application.WebView
{
    internal class Machine : IDisposable
    {
        private readonly ApplicationThread applicationThread;
        /// <summary>
        /// Milliseconds between a delayed cancellation request and the matching token being
        /// cancelled.
        /// </summary>
        private readonly int cancellationTimeMs;
        private readonly bool isStatic;
        private readonly Action<bool> onInvalidated;
        /// <summary>
        /// Guards reads and writes of jobState and disposed.
        /// </summary>
        private readonly object lockObject = new object();
        private volatile bool disposed;
        private DisposeTracker disposeTracker;
        private ExternalEventManager eventManager;
        /// <summary>
        /// Non-null from BeginExecute until ClearJobState; Busy is defined by it.
        /// </summary>
        private JobState jobState;

        public Machine(ApplicationThread applicationThread, Trigger invalidationTrigger, Action<bool> onInvalidated, int cancellationTimeMs = 200)
        {
            this.applicationThread = applicationThread;
            this.onInvalidated = onInvalidated;
            this.cancellationTimeMs = cancellationTimeMs;

            // Without a trigger the machine never subscribes to invalidation events.
            this.isStatic = invalidationTrigger == null;
            if (!this.isStatic)
            {
                this.eventManager = new ExternalEventManager();
                this.eventManager.AddThreadSafeStreamingEventHandler(this.OnInvalidationTriggerFired, invalidationTrigger);
            }

            this.disposeTracker = DisposeTrackerLog<Machine>.CreateDisposeTracker();
        }

        public bool Busy
        {
            get
            {
                lock (lockObject) { return jobState != null; }
            }
        }

        public int CancellationTimeout => cancellationTimeMs;

        public bool IsCancelledOrPendingCancellation
        {
            get
            {
                // Also true when only the view was invalidated, because JobState.Cancelled
                // includes that flag.
                lock (lockObject) { return jobState != null && jobState.Cancelled; }
            }
        }

        public bool IsDisposed
        {
            get
            {
                lock (lockObject) { return disposed; }
            }
        }

        protected ApplicationThread ApplicationThread => applicationThread;

        private bool IsStatic => isStatic;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void InvalidateView()
        {
            lock (lockObject)
            {
                if (this.jobState != null)
                {
                    // While busy only the view token is armed; the recorded flag makes Done raise
                    // OnInvalidated(false) after the job ends.
                    this.jobState.InvalidateAndCancelView();
                    return;
                }
            }
            this.OnInvalidated(false);
        }


        /// <summary>
        /// Invalidates this machine, causing it to compute again. The computation is restarted automatically if this method is called
        /// while a previous computation is ongoing.
        /// </summary>
        /// <param name="isStreamingUpdate">true if kpi should be updated once using the streamed data.</param>
        public void Invalidate(bool isStreamingUpdate = false)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            lock (lockObject)
            {
                if (this.jobState != null)
                {
                    // Streaming updates leave the running job alone and only record a reason, so
                    // it is recomputed once it finishes.
                    if (!isStreamingUpdate)
                    {
                        this.jobState.CancelWithDelay();
                    }
                    this.jobState.Invalidate(isStreamingUpdate ? InvalidReason.InvalidatedByStreaming : InvalidReason.Invalidated);
                    // Returning here defers the notification until Done clears the current job.
                    return;
                }
            }
            this.OnInvalidated(isStreamingUpdate);
        }

        protected void BeginExecute()
        {
            if (!this.IsStatic)
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            }

            lock (lockObject)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (jobState != null)
                {
                    // Every BeginExecute must be matched by Done before the next one.
                    throw new InvalidOperationException("Don't call BeginExecute on busy machine");
                }

                this.jobState = new JobState(cancellationTimeMs);
            }

            CorePerformanceCounters.Visualization.IncreasePlotCanvasMachineBusyCount();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposables disposables = new Disposables();

                // The event manager is taken under the lock but disposed after the lock is
                // released.
                lock (lockObject)
                {
                    this.disposed = true;
                    if (this.eventManager != null)
                    {
                        disposables.Add(this.eventManager);
                        this.eventManager = null;
                    }

                    if (this.jobState != null)
                    {
                        // The running job is cancelled but its state stays; its later Done sees
                        // disposed and only clears it.
                        this.jobState.CancelAll();
                    }
                }

                disposables.Dispose();
                DisposeTracker.DisposeAndClear(ref disposeTracker);
            }
        }

        protected void DoneContinuation(Task task)
        {
            ExecuteTask(() =>
            {
                Done();
                return true;
            });
        }

        protected void Done()
        {
            CorePerformanceCounters.Visualization.DecreasePlotCanvasMachineBusyCount();

            // A static machine clears at once on the calling thread and never raises invalidation
            // again.
            if (this.IsStatic)
            {
                this.ClearJobState();
                return;
            }

            applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                if (this.disposed)
                {
                    this.ClearJobState();
                    return;
                }

                InvalidReasons invalidReasons = this.ClearJobState();

                // Anything recorded while busy triggers a recompute: a streaming reason alone
                // gives OnInvalidated(true), but a view invalidation forces false even if
                // streaming was also recorded.
                if (invalidReasons.InvalidReason != InvalidReason.None || invalidReasons.ViewInvalidated)
                {
                    bool streaming = invalidReasons.InvalidReason == InvalidReason.InvalidatedByStreaming && !invalidReasons.ViewInvalidated;

                    this.OnInvalidated(streaming);
                }
            }));
        }

        protected TTaskResult ExecuteTask<TTaskResult>(Func<TTaskResult> action)
        {
            return applicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(action);
        }

        protected TTaskResult ExecuteTask<TDocumentNode, TTaskResult>(Snapshot<TDocumentNode> snapshot, Func<TDocumentNode, TTaskResult> action, bool checkViewCancellation = true) where TDocumentNode : DocumentNode
        {
            return this.ExecuteTask(() =>
            {
                Progress currentProgress = ProgressService.CurrentProgress;
                try
                {
                    JobState jobState = this.GetJobState();

                    // Reports cancellation when the job token fires, or the view token too when
                    // checkViewCancellation is true; it wraps the previous progress.
                    ProgressService.CurrentProgress = new CancellationDelegateProgress("PlotRendererProgress", "PlotRenderer-ExecuteTask-Progress", () => jobState.CancellationToken.IsCancellationRequested || (checkViewCancellation && jobState.ViewCancellationToken.IsCancellationRequested), currentProgress);
                    try
                    {
                        TTaskResult result = default(TTaskResult);
                        snapshot.Read(node =>
                            {
                                result = action(node);
                            },
                            this.NotValidInLiveCallback
                        );
                        return result;
                    }
                    catch (ProgressCanceledException)
                    {
                        Timing.Event("Machine.ExecuteTask got ProgressCanceledException");
                        // If CancelWithDelay already set the cancelled flag, CancelAll skips the
                        // immediate cancel, so the token may not be set yet and the default result
                        // is returned instead of throwing.
                        jobState.CancelAll();
                        jobState.CancellationToken.ThrowIfCancellationRequested();
                    }
                }
                finally
                {
                    // Restores the caller's progress on every exit path.
                    ProgressService.CurrentProgress = currentProgress;
                }

                return default(TTaskResult);
            });
        }

        private InvalidReasons ClearJobState()
        {
            JobState finishedJobState;
            lock (this.lockObject)
            {
                finishedJobState = this.jobState;
                if (finishedJobState == null)
                {
                    throw new InvalidOperationException("ClearJobState should only be called when not null.");
                }

                this.jobState = null;
            }

            // The job's token sources are disposed after its reasons are read.
            using (finishedJobState)
            {
                return finishedJobState.InvalidReasons;
            }
        }

        private JobState GetJobState()
        {
            JobState jobState = this.jobState;
            if (jobState == null)
            {
                // Also thrown after Done has cleared the state, since no job is running then.
                throw new InvalidOperationException("Trying to retrieve job state when no job in progress.");
            }

            return jobState;
        }

        private void NotValidInLiveCallback(bool isStreaming)
        {
            Timing.Event("Machine.NotValidInLiveCallback");
            lock (this.lockObject)
            {
                JobState jobState = this.GetJobState();
                // Static machines and streaming changes only record a reason; otherwise the job
                // token is cancelled after the delay.
                if (!this.isStatic && !isStreaming)
                {
                    jobState.CancelWithDelay();
                }
                InvalidReason invalidReason = isStreaming ? InvalidReason.InvalidatedByStreaming : InvalidReason.Invalidated;
                jobState.Invalidate(invalidReason);
            }
        }

        protected virtual void OnInvalidated(bool isStreaming)
        {
            this.onInvalidated(isStreaming);
        }

        private void OnInvalidationTriggerFired(bool isStreaming)
        {
            if (this.Busy)
            {
                lock (this.lockObject)
                {
                    JobState jobState = this.GetJobState();
                    if (!this.isStatic && !isStreaming)
                    {
                        jobState.CancelWithDelay();
                    }

                    jobState.Invalidate(isStreaming ? InvalidReason.InvalidatedByStreaming : InvalidReason.Invalidated);
                }
            }
            // Unlike Invalidate, this raises OnInvalidated even while busy, as well as recording
            // the reason on the job.
            this.OnInvalidated(isStreaming);
        }

        /// <summary>
        /// Cancellation state of one job: a token for the computation and one for the view, each
        /// armed at most once, plus the highest invalidation reason seen.
        /// </summary>
        private class JobState : IDisposable
        {
            private readonly int cancellationTimeoutMs;
            private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            private readonly CancellationTokenSource viewCancellationTokenSource = new CancellationTokenSource();
            private bool cancelled;
            private InvalidReason invalidReason;
            private bool viewInvalidated;

            public JobState(int cancellationTimeoutMs)
            {
                this.cancellationTimeoutMs = cancellationTimeoutMs;
            }

            public CancellationToken CancellationToken
            {
                get
                {
                    return this.cancellationTokenSource.Token;
                }
            }

            public CancellationToken ViewCancellationToken
            {
                get
                {
                    return this.viewCancellationTokenSource.Token;
                }
            }

            public bool Cancelled
            {
                get
                {
                    return this.cancelled || this.viewInvalidated;
                }
            }

            public InvalidReasons InvalidReasons
            {
                get
                {
                    return new InvalidReasons(this.invalidReason, this.viewInvalidated);
                }
            }

            public void CancelAll()
            {
                // Skips any token already flagged, even when the flag came from a delayed cancel
                // that has not fired yet.
                if (!this.cancelled)
                {
                    this.cancellationTokenSource.Cancel();
                    this.cancelled = true;
                }

                if (!this.viewInvalidated)
                {
                    this.viewCancellationTokenSource.Cancel();
                    this.viewInvalidated = true;
                }
            }

            public void CancelWithDelay()
            {
                if (!this.cancelled)
                {
                    // The work keeps running for the timeout, e.g. 500 ms for KPI tiles, before
                    // the token is cancelled; later calls do nothing.
                    this.cancellationTokenSource.CancelAfter(this.cancellationTimeoutMs);
                    this.cancelled = true;
                }
            }

            public void Dispose()
            {
                this.cancellationTokenSource.Dispose();
                this.viewCancellationTokenSource.Dispose();
            }

            public void Invalidate(InvalidReason reason)
            {
                // Keeps the reason with the greater enum value, so repeated calls never lower the
                // recorded one.
                if (reason > this.invalidReason)
                {
                    this.invalidReason = reason;
                }
            }

            public void InvalidateAndCancelView()
            {
                if (!this.viewInvalidated)
                {
                    // The view token is cancelled after the delay, not at once.
                    this.viewCancellationTokenSource.CancelAfter(this.cancellationTimeoutMs);
                    this.viewInvalidated = true;
                }
            }
        }
        /// <summary>
        /// Copies a finished job's reasons before its token sources are disposed.
        /// </summary>
        private struct InvalidReasons
        {
            public InvalidReasons(InvalidReason invalidReason, bool viewInvalidated)
            {
                InvalidReason = invalidReason;
                ViewInvalidated = viewInvalidated;
            }

            public InvalidReason InvalidReason { get; }

            public bool ViewInvalidated { get; }
        }
    }
}
