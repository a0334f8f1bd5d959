/*
 * Drives one run of a streaming property query. On a worker thread it snapshots the live node and
 * calls the initialize delegate with a sink that routes produced values back here. Each value then
 * moves to the application thread, where it is handed to the owning StreamingPropertyStream. The
 * current StreamingPropertyQueryState makes each decision; it is replaced under lock(this) and
 * reports through out parameters which value computers to run or discard and whether to close the
 * streamer. The query carries out those actions after releasing the lock. When a query closes it
 * notifies the stream, which creates a replacement query unless it is stopping.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A non-shared class tracking the state and flow of a streaming function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StreamingPropertyQuery<T, TNode>
        where TNode : DocumentNode
    {
        private readonly ApplicationThread applicationThread;
        private readonly TNode liveNode;
        private readonly InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate;
        private readonly StreamingPropertyStream<T, TNode> streamingPropertyStream;
        /// <summary>
        /// Current state object. It is read and replaced only inside lock(this), and each
        /// transition returns the next state, so the swap is a single assignment.
        /// </summary>
        private StreamingPropertyQueryState<T> state;
        /// <summary>
        /// Shared with the owning stream and with every query it creates, so a user invalidation
        /// seen before this query's snapshot still marks its start as user-triggered.
        /// </summary>
        private readonly StreamingPropertyStreamInvalidationState invalidationState;


        public StreamingPropertyQuery(ApplicationThread applicationThread, StreamingPropertyStream<T, TNode> streamingPropertyStream, TNode liveNode, InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StreamingPropertyStreamInvalidationState invalidationState)
        {
            this.applicationThread = applicationThread;
            this.streamingPropertyStream = streamingPropertyStream;
            this.liveNode = liveNode;
            this.initializeStreamingQueryDelegate = initializeStreamingQueryDelegate;
            this.invalidationState = invalidationState;
            // Every query starts in the initializing state. Its first transition is either
            // OnInitialSnapshotFailed or OnHandleReturned, both reached from StartOnWorkerThread.
            this.state = new InitializingStreamingPropertyQueryState<T>(null, false, false);
        }

        /// <summary>
        /// Runs on a worker thread. It takes a snapshot, starts the streamer from it, and lets the
        /// state decide what to do with the returned handle and the first value.
        /// </summary>
        public void StartOnWorkerThread(bool triggeredByUser)
        {
            bool disposeStreamerAndNotify, invalid = false, invalidByStreaming = false;
            StreamingPropertyQueryValue<T> valueComputerToRun = null;
            System.IDisposable streamerHandleToDispose = null;
            StreamingPropertyQueryValue<T> valueComputerToDispose = null;

            // The callback given to Create ORs the invalidation state's pending user flag into
            // triggeredByUser and clears the shared flags, so a user change recorded earlier makes
            // this start count as user-triggered.
            using (var snapShot = Snapshot<TNode>.Create(this.liveNode, () => triggeredByUser |= this.invalidationState.OnSnapshotCreated()))
            {
                // A null snapshot means the node could not be read, and the state decides whether
                // to close and notify. No handle exists yet, so streamerHandleToDispose is still
                // null and only the stream notification happens.
                if (snapShot == null)
                {
                    lock (this) {
                        this.state = this.state.OnInitialSnapshotFailed(out disposeStreamerAndNotify);
                    }
                    if (disposeStreamerAndNotify)
                    {
                        CloseQueryAction closeQueryAction = new CloseQueryAction(streamerHandleToDispose, triggeredByUser: true);
                        this.DisposeStreamerAndNotifyOnWorkerThread(closeQueryAction);
                    }
                    return;
                }

                StreamingQueryInitializationResult<T> streamingQuery = null;
                // The first callback runs the initialize delegate on the snapshot node. The second
                // records that the node changed during the read and whether only a streaming
                // transaction caused it; OnHandleReturned uses both flags to judge whether the
                // result is already stale.
                snapShot.Read(snapShotNode =>
                {
                    var sink = new StreamingPropertySink<T, TNode>(this);
                    streamingQuery = this.initializeStreamingQueryDelegate(snapShotNode, triggeredByUser, sink);
                },
                isStreaming =>
                {
                    invalid = true;
                    invalidByStreaming = isStreaming;
                });

                // The transition happens under the lock, but the discards, disposals and value
                // computation below run after it is released, so slow work and callbacks do not
                // run while holding it.
                lock (this)
                {
                    this.state = this.state.OnHandleReturned(streamingQuery, invalid: invalid, isQueryInvalidatedByStreaming: invalidByStreaming,
                        valueComputerToRun: out valueComputerToRun, disposeStreamerAndNotify: out disposeStreamerAndNotify,
                        streamerHandleToDispose: out streamerHandleToDispose, valueComputerToDispose: out valueComputerToDispose);
                }
            }
            if (valueComputerToDispose != null)
            {
                valueComputerToDispose.DiscardValue();
            }

            if (disposeStreamerAndNotify)
            {
                var closeQueryAction = new CloseQueryAction(streamerHandleToDispose, triggeredByUser: true);
                this.DisposeStreamerAndNotifyOnWorkerThread(closeQueryAction);
            }
            else
            {
                if (valueComputerToRun != null)
                {
                    // A computer that needs a worker thread runs inline here, because this method
                    // is already on one; otherwise the ready value is extracted. Both paths post
                    // the result to the application thread.
                    if (valueComputerToRun.ComputeOnWorkerThread)
                    {
                        this.ComputeValueOnWorkerThread(valueComputerToRun);
                    }
                    else
                    {
                        var value = valueComputerToRun.ExtractValue();
                        this.AssignValueAsync(value);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the value to the application thread for OnNewValueOnApplicationThread; every
        /// delivery path in this class goes through here.
        /// </summary>
        private void AssignValueAsync(T value)
        {
            this.applicationThread.InvokeAsynchronously2(() =>
            this.OnNewValueOnApplicationThread(value));
        }

        private void ComputeValueOnWorkerThread(StreamingPropertyQueryValue<T> valueComputer)
        {
            var value = valueComputer.ComputeValue();
            this.AssignValueAsync(value);
        }

        /// <summary>
        /// Entry point for values pushed by the streamer through StreamingPropertySink. The state
        /// decides whether this computer runs now, replaces a pending one (which is then discarded
        /// and counted), or waits. A computer that needs a worker thread is dispatched to a new
        /// worker task rather than run on the calling thread.
        /// </summary>
        public void OnNewValue(StreamingPropertyQueryValue<T> valueComputer)
        {
            StreamingPropertyQueryValue<T> valueComputerToRun;
            CorePerformanceCounters.DocumentModelFramework.StreamingPropertyOnNewValueOccured();

            StreamingPropertyQueryValue<T> valueComputerToDispose;
            lock (this)
            {
                this.state = this.state.OnNewValue(valueComputer, out valueComputerToDispose, out valueComputerToRun);
            }

            if (valueComputerToDispose != null)
            {
                CorePerformanceCounters.DocumentModelFramework.StreamingPropertyOnNewValueDiscardedOccured();
                valueComputerToDispose.DiscardValue();
            }

            if (valueComputerToRun != null)
            {
                if (valueComputerToRun.ComputeOnWorkerThread)
                {
                    this.applicationThread.ExecuteOnWorkerThread("streaming value computer thread", () => this.ComputeValueOnWorkerThread(valueComputerToRun));
                }
                else
                {
                    var value = valueComputerToRun.ExtractValue();
                    this.AssignValueAsync(value);
                }
            }
        }

        /// <summary>
        /// Runs on the application thread for each delivered value. It defers while a transient
        /// transaction is open and asks the state whether the value is stale. A fresh value goes to
        /// the stream, and then the state may release the next queued computer or close the query.
        /// </summary>
        private void OnNewValueOnApplicationThread(T value)
        {
            var transaction = SessionOverrides.CurrentOverrides.CommandHistory?.TransientTransactionContext;
            if (transaction != null)
            {
                // If the current transaction is transient, execute this callback once it closes
                transaction.AddStreamingPropertyCallback(() => this.AssignValueAsync(value));
                return;
            }

            bool discardValue;
            bool disposeStreamer;
            IDisposable streamerHandleToDispose;
            StreamingPropertyQueryValue<T> nextValueComputerToInvoke;
            lock (this)
            {
                this.state.OnNewValueOnApplicationThread(out discardValue);
            }

            if (discardValue)
            {
                // A dropped value that owns resources is disposed here, since nothing else will
                // receive it.
                if (value is IDisposableRuntimePropertyValue disposable)
                {
                    disposable.Dispose();
                }
                return;
            }

            // The stream passes the value to its subscription manager, or disposes it if the
            // stream is already stopping.
            this.streamingPropertyStream.OnNewValueOnApplicationThread(value);

            lock (this)
            {
                this.state = this.state.OnValueAssigned(out disposeStreamer, out streamerHandleToDispose, out nextValueComputerToInvoke);
            }

            // A computer queued while this value was in flight is started only now, after the
            // assignment has completed.
            if (nextValueComputerToInvoke != null)
            {
                if (nextValueComputerToInvoke.ComputeOnWorkerThread)
                {
                    this.applicationThread.ExecuteOnWorkerThread("streaming value computer thread", () => this.ComputeValueOnWorkerThread(nextValueComputerToInvoke));
                }
                else
                {
                    var nextValue = nextValueComputerToInvoke.ExtractValue();
                    this.AssignValueAsync(nextValue);
                }
            }

            if (disposeStreamer)
            {
                // triggeredByUser is false because this close follows a value assignment. The
                // replacement query the stream starts is therefore not treated as user-caused
                // unless the invalidation state says so.
                CloseQueryAction closeQueryAction = new CloseQueryAction(streamerHandleToDispose, triggeredByUser: false);
                this.DisposeStreamerAndNotifyAsync(closeQueryAction);
            }
        }

        /// <summary>
        /// Disposes the streamer handle if one was produced, then tells the stream this query
        /// stopped. The stream responds by creating and starting a replacement query unless it is
        /// stopping.
        /// </summary>
        private void DisposeStreamerAndNotifyOnWorkerThread(CloseQueryAction closeQueryAction)
        {
            var streamerHandle = closeQueryAction.StreamerHandleToDispose;
            if (streamerHandle != null)
            {
                streamerHandle.Dispose();
            }
            this.streamingPropertyStream.OnStreamManagerStoppedOnWorkerThread(closeQueryAction.TriggeredByUser);
        }

        /// <summary>
        /// Does the same work, scheduled on a worker thread, for callers on the application thread.
        /// </summary>
        private void DisposeStreamerAndNotifyAsync(CloseQueryAction closeQueryAction)
        {
            this.applicationThread.ExecuteOnWorkerThread("streamer disposer thread", () => this.DisposeStreamerAndNotifyOnWorkerThread(closeQueryAction));
        }

        /// <summary>
        /// Called when the owning stream is disposed. The state returns which value computer to
        /// discard and whether a started streamer must be closed.
        /// </summary>
        public void DisposeOnApplicationThread()
        {
            bool disposeStreamerAndNotify;
            System.IDisposable streamerHandleToDispose;
            StreamingPropertyQueryValue<T> valueComputerToDispose;

            lock (this)
            {
                this.state = this.state.DisposeOnApplicationThread(out disposeStreamerAndNotify,
                    out streamerHandleToDispose, out valueComputerToDispose);
            }
            if (valueComputerToDispose != null)
            {
                valueComputerToDispose.DiscardValue();
            }
            if (disposeStreamerAndNotify)
            {
                CloseQueryAction closeQueryAction = new CloseQueryAction(streamerHandleToDispose, triggeredByUser: true);
                this.DisposeStreamerAndNotifyAsync(closeQueryAction);
            }
        }

        /// <summary>
        /// Called by the stream after its invalidation state accepted a change. The state decides
        /// whether the running streamer must be closed, which leads to a fresh query on a new
        /// snapshot.
        /// </summary>
        public void OnInvalidationTriggerFired(bool isStreaming)
        {
            CloseQueryAction closeQueryAction;
            StreamingPropertyQueryValue<T> valueComputerToDispose;
            lock (this)
            {
                this.state = this.state.OnInvalidationTriggerFired(isStreaming, out closeQueryAction, out valueComputerToDispose);
            }

            // A change from a non-streaming transaction makes the current value obsolete, so the
            // stream restores the initial value.
            if (!isStreaming)
            {
                this.streamingPropertyStream.RestoreInitialValue();
            }

            if (valueComputerToDispose != null)
            {
                valueComputerToDispose.DiscardValue();
            }

            if (closeQueryAction != null)
            {
                this.DisposeStreamerAndNotifyAsync(closeQueryAction);
            }
        }
    }
}
