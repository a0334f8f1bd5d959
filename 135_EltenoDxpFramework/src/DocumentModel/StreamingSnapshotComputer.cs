/*
 * Recomputes a value from snapshots of a live node on worker threads and delivers each result,
 * with its snapshot, to a callback on the application thread. On each change, the trigger calls
 * OnTriggerFired: a new job starts if the last result was still current, otherwise the running
 * job's JobState is marked invalid. A non-streaming change disables interaction through a second
 * callback. A finished result that still matches the live node is kept until the next change. A
 * stale result is delivered only if streaming changes alone made it stale, and another job then
 * starts. Create builds and starts the first job, and Dispose unhooks events and drops later
 * results.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class StreamingSnapshotComputer<TNode, TValue> : IDisposable
        where TNode : DocumentNode
    {
        /// <summary>
        /// Per-job validity flags, written by the trigger and by the snapshot's invalidation
        /// callback. Giving each job a new JobState lets late callbacks from an old job be
        /// recognised and ignored.
        /// </summary>
        class JobState
        {
            private readonly MonitorableProgress progress;
            private bool isValidInLive;
            private bool isValidIfStreamingIsIgnored;

            public JobState()
            {
                // Each job gets its own progress, so cancelling one job does not touch the next
                // job's progress.
                this.progress = new MonitorableProgress(string.Empty, String.Empty);
                this.isValidInLive = true;
                this.isValidIfStreamingIsIgnored = true;
            }

            public MonitorableProgress Progress
            {
                get
                {
                    return this.progress;
                }
            }

            public bool IsValidInLive
            {
                get
                {
                    return this.isValidInLive;
                }
            }

            public bool IsValidIfStreamingIsIgnored
            {
                get
                {
                    return this.isValidIfStreamingIsIgnored;
                }
            }

            /// <summary>
            /// Marks the job stale and returns true only for its first non-streaming change.
            /// Example: a streaming change keeps isValidIfStreamingIsIgnored true and returns
            /// false; a later non-streaming change clears it and returns true; further changes
            /// return false.
            /// </summary>
            public bool OnInvalid(bool isStreaming)
            {
                lock (this)
                {
                    var wasValidIfStreamingIsIgnored = this.isValidIfStreamingIsIgnored;
                    this.isValidInLive = false;
                    this.isValidIfStreamingIsIgnored &= isStreaming;
                    return wasValidIfStreamingIsIgnored && !this.isValidIfStreamingIsIgnored;
                }
            }
        }

        private readonly ApplicationThread applicationThread;
        private readonly TNode liveNode;
        private readonly Func<TNode, TValue> computer;
        private readonly Action<StreamingSnapshotResult<TNode,TValue>> newResultCallback;
        private readonly Action disableInteractionCallback;

        /// <summary>
        /// Starts true, so DisableUi does nothing until a result matching the live node has been
        /// delivered and has re-enabled interaction.
        /// </summary>
        private bool isInteractionDisabled = true;
        private bool isDisposed = false;
        /// <summary>
        /// Set when a delivered result matches the live node, and cleared when the trigger next
        /// fires and a new job starts.
        /// </summary>
        private StreamingSnapshotResultHolder<TNode> resultValidInLive;
        private ExternalEventManager externalEventManager;
        /// <summary>
        /// JobState of the running job; it is cleared once that job's result has been handled.
        /// </summary>
        private JobState currentJobState;

        private StreamingSnapshotComputer(ApplicationThread applicationThread, TNode liveNode, Trigger trigger, Func<TNode, TValue> computer,
            Action<StreamingSnapshotResult<TNode, TValue>> newResultCallback, Action disableInteractionCallback)
        {
            this.applicationThread = applicationThread;
            this.liveNode = liveNode;
            this.computer = computer;
            this.newResultCallback = newResultCallback;
            this.disableInteractionCallback = disableInteractionCallback;
            this.externalEventManager = new ExternalEventManager();
            // Trigger changes arrive through OnTriggerFired with a flag saying whether they came
            // from a streaming transaction.
            this.externalEventManager.AddThreadSafeStreamingEventHandler(this.OnTriggerFired, trigger);
            this.currentJobState = null;

            // Registered with the command history so the kept result can exchange its snapshot;
            // Dispose removes it again.
            SessionOverrides.CurrentOverrides.CommandHistory.AddExchangeSnapshotCallback(ExchangeSnapshotCallback);
        }

        private void ExchangeSnapshotCallback()
        {
            if (this.resultValidInLive != null)
            {
                this.resultValidInLive.ExchangeSnapshot();
            }
        }

        private void OnTriggerFired(bool isStreaming)
        {
            // A kept result means no job is running, so the result is dropped, interaction is
            // disabled on a user change, and the value is recomputed. Otherwise a running job is
            // only flagged, and interaction is disabled on its first non-streaming change.
            if (this.resultValidInLive != null)
            {
                this.resultValidInLive = null;
                if (!isStreaming)
                {
                    this.DisableUi();
                }
                this.CreateAndStartJob();
            }
            else if (this.currentJobState != null)
            {
                if (this.currentJobState.OnInvalid(isStreaming))
                {
                    this.DisableUi();
                }
            }
        }

        public static StreamingSnapshotComputer<TNode, TValue> Create(ApplicationThread applicationThread, TNode liveNode, Trigger trigger, Func<TNode, TValue> computer,
            Action<StreamingSnapshotResult<TNode, TValue>> newResultCallback, Action disableInteractionCallback)
        {
            var manager = new StreamingSnapshotComputer<TNode, TValue>(applicationThread, liveNode, trigger, computer, newResultCallback, disableInteractionCallback);
            manager.CreateAndStartJob();
            return manager;
        }

        private void CreateAndStartJob()
        {
            // A detached node gets no job, and the current job state is left as it is.
            if (!this.liveNode.IsAttached)
            {
                return;
            }
            var jobState = new JobState();
            this.currentJobState = jobState;
            // The snapshot is taken here on the calling thread, so the job computes on the node as
            // it is now even though the job runs later.
            var snapshot = Snapshot<TNode>.Create(this.liveNode);

            this.applicationThread.ExecuteOnWorkerThread(this.GetType().ToString(), () => this.ExecuteJobOnWorkerThread(snapshot, jobState));
        }

        private void InvokeDisableInteractionCallback(JobState jobstate)
        {
            // Only the current job may disable interaction; a request from a job already
            // superseded is ignored.
            if (!object.ReferenceEquals(jobstate, this.currentJobState))
            {
                return;
            }
            this.DisableUi();
        }

        /// <summary>
        /// Runs the computer on a snapshot, and passes the result on to the application thread.
        /// </summary>
        private void ExecuteJobOnWorkerThread(Snapshot<TNode> snapshot, JobState jobState)
        {
            // The job's progress becomes the current progress while the computer runs, and the
            // previous progress is restored in finally, on cancellation too.
            var priorProgress = ProgressService.CurrentProgress;
            try
            {
                var progress = jobState.Progress;
                ProgressService.CurrentProgress = progress;
                using (snapshot)
                {
                    var value = default(TValue);
                    snapshot.Read(node =>
                    {
                        value = this.computer(node);
                    }, isStreaming =>
                    {
                        // The first non-streaming change during the read cancels this job's
                        // progress and asks the application thread to disable interaction.
                        if (jobState.OnInvalid(isStreaming))
                        {
                            progress.Cancel();
                            this.applicationThread.InvokeAsynchronously(() => this.InvokeDisableInteractionCallback(jobState));
                        }
                    });

                    // The using block disposes the job's snapshot, so a clone is handed to the
                    // application thread together with the value.
                    var snapShotClone = snapshot.Clone();

                    this.applicationThread.InvokeAsynchronously(() => this.HandleResultOnApplicationThread(snapShotClone, value));
                }
            }
            catch (ProgressCanceledException)
            {
                // A cancelled job is replaced, from the application thread, by a new job on a
                // fresh snapshot.
                this.applicationThread.InvokeAsynchronously(() => this.OnJobCancelled());
            }
            finally
            {
                ProgressService.CurrentProgress = priorProgress;
            }
        }

        private void OnJobCancelled()
        {
            this.CreateAndStartJob();
        }
        private void HandleResultOnApplicationThread(Snapshot<TNode> snapshot, TValue value)
        {
            // The flags are read from the current job state, which is then cleared so later
            // triggers no longer flag it.
            var isValidInLive = this.currentJobState.IsValidInLive;
            var isValidIfStreamingIsIgnored = this.currentJobState.IsValidIfStreamingIsIgnored;

            this.currentJobState = null;

            using (snapshot)
            {
                // After Dispose the result is dropped, and the snapshot is still disposed by the
                // using block.
                if (this.isDisposed)
                {
                    return;
                }

                // A result still matching the live node is paired with a fresh snapshot of that
                // node, kept in resultValidInLive, and re-enables interaction. No new job starts
                // until the trigger fires.
                if (isValidInLive)
                {
                    var clone = Snapshot<TNode>.Create(this.liveNode);
                    this.resultValidInLive = new StreamingSnapshotResultHolder<TNode>(clone, this.liveNode);
                    var streamingSnapshotResult = new StreamingSnapshotResult<TNode, TValue>(this.resultValidInLive, value);
                    this.isInteractionDisabled = false;
                    this.newResultCallback(streamingSnapshotResult);
                    return;
                }
                else if (isValidIfStreamingIsIgnored)
                {
                    var clonedSnapshot = snapshot.Clone();
                    var streamingSnapshotResult = new StreamingSnapshotResult<TNode, TValue>(new StreamingSnapshotResultHolder<TNode>(clonedSnapshot, this.liveNode), value);
                    this.newResultCallback(streamingSnapshotResult);
                }
                else
                {
                    // A result made stale by a user change is not delivered.
                    this.DisableUi();
                }
                this.CreateAndStartJob();
            }
        }

        /// <summary>
        /// Calls the disable callback only on the change from enabled to disabled, so repeated
        /// requests produce a single call.
        /// </summary>
        private void DisableUi()
        {
            if (!this.isInteractionDisabled)
            {
                this.isInteractionDisabled = true;
                this.disableInteractionCallback();
            }
        }

        /// <summary>
        /// Only the first call has an effect: it stops trigger events and removes the exchange
        /// callback. Results from jobs still running are dropped when they arrive.
        /// </summary>
        public void Dispose()
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;

                if (this.externalEventManager != null)
                {
                    this.externalEventManager.Dispose();
                    this.externalEventManager = null;
                }

                SessionOverrides.CurrentOverrides.CommandHistory.RemoveExchangeSnapshotCallback(ExchangeSnapshotCallback);
            }
        }
    }
}
