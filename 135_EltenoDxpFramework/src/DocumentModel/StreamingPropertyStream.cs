/*
 * Manages one streaming property on a live document node for its whole lifetime. Starting runs on
 * a worker thread: it snapshots the node, builds the dependency trigger with this stream as its
 * target, and creates the first StreamingPropertyQuery. Each time a query closes it calls
 * OnStreamManagerStoppedOnWorkerThread, and a replacement query is created. Values from queries
 * pass through to the StreamSubscriptionManager. DisposeOnApplicationThread sets isStopping, which
 * blocks further queries, makes late values be disposed, and releases the trigger; lock(this)
 * guards isStopping, the current query and the trigger.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Non-shared class managing a single streaming property.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StreamingPropertyStream<T, TNode> : IThreadSafeInvalidationTarget, ITriggerTarget, ISharedComponent
        where TNode : DocumentNode
    {
        private readonly InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate;
        private readonly StatelessDependencyDeclarer createStreamerDependencyDeclarer;
        private readonly TNode liveNode;
        private readonly ApplicationThread applicationThread;
        private readonly StreamSubscriptionManager<T, TNode> streamSubscriptionManager;
        /// <summary>
        /// One instance is shared by every query this stream creates. It filters repeated
        /// invalidations and carries a pending user change into the next query's start.
        /// </summary>
        private readonly StreamingPropertyStreamInvalidationState invalidationState;
        /// <summary>
        /// Set only by DisposeOnApplicationThread and never cleared. Every path that would create a
        /// query or accept a value checks it under lock(this).
        /// </summary>
        private bool isStopping;
        /// <summary>
        /// The currently running query. It is overwritten each time a new one is created and set to
        /// null on disposal.
        /// </summary>
        private StreamingPropertyQuery<T, TNode> streamingPropertyQuery;
        /// <summary>
        /// Trigger whose dependencies point at this stream, kept so that disposal can remove them.
        /// </summary>
        private Trigger trigger;

        public StreamingPropertyStream(
            InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate,
            StatelessDependencyDeclarer createStreamerDependencyDeclarer,
            TNode liveNode, ApplicationThread applicationThread,
            StreamSubscriptionManager<T, TNode> streamSubscriptionManager)
        {
            this.initializeStreamingQueryDelegate = initializeStreamingQueryDelegate;
            this.createStreamerDependencyDeclarer = createStreamerDependencyDeclarer;
            this.liveNode = liveNode;
            this.applicationThread = applicationThread;
            this.streamSubscriptionManager = streamSubscriptionManager;
            this.invalidationState = new StreamingPropertyStreamInvalidationState();
            this.streamingPropertyQuery = null;
            this.isStopping = false;
        }

        /// <summary>
        /// Values arriving after disposal has started are disposed, if they own resources, instead
        /// of reaching subscribers.
        /// </summary>
        public void OnNewValueOnApplicationThread(T value)
        {
            bool stopping;
            lock (this)
            {
                stopping = this.isStopping;
            }
            if (stopping)
            {
                var disposable = value as IDisposableRuntimePropertyValue;
                disposable?.Dispose();
            }
            else
            {
                this.streamSubscriptionManager.OnNewValueOnApplicationThread(value);
            }
        }

        /// <summary>
        /// Schedules StartOnWorkerThread, so no setup work runs on the calling thread.
        /// </summary>
        public void StartAsync()
        {
            this.applicationThread.ExecuteOnWorkerThread("create streaming property streamer thread", this.StartOnWorkerThread);
        }

        public void StartOnWorkerThread()
        {
            Trigger triggerThatWasSetup = null;
            StreamingPropertyQuery<T, TNode> loopToStart = null;
            // If no snapshot can be created, no trigger is set up, but a query is still created
            // and handles the snapshot itself.
            using (var snapshot = Snapshot<TNode>.Create(this.liveNode))
            {
                if (snapshot != null)
                {
                    snapshot.Read(node =>
                    {
                        // The declarer returns the trigger for the node's dependencies, and this
                        // stream is registered as the target of those dependencies.
                        triggerThatWasSetup = this.createStreamerDependencyDeclarer(node);
                        triggerThatWasSetup.AddRuntimePropertyValueDependencies(this);
                    }
                    );
                }
                Trigger triggerToRelease = null;
                lock (this)
                {
                    // If disposal ran while the trigger was being set up, the trigger was never
                    // stored, so it is released here rather than by DisposeOnApplicationThread.
                    if (this.isStopping)
                    {
                        triggerToRelease = triggerThatWasSetup;
                    }
                    else
                    {
                        loopToStart = new StreamingPropertyQuery<T, TNode>(this.applicationThread, this, this.liveNode, this.initializeStreamingQueryDelegate, this.invalidationState);
                        this.streamingPropertyQuery = loopToStart;

                        this.trigger = triggerThatWasSetup;
                    }
                }
                if (triggerToRelease != null)
                {
                    triggerToRelease.RemoveRuntimePropertyValueDependencies(this);
                }
            }
            if (loopToStart != null)
            {
                // The first query is always started as user-triggered.
                loopToStart.StartOnWorkerThread(true);
            }
            else
            {
                // When stopping, the subscription manager is told the stream ended instead of a
                // query being started.
                this.streamSubscriptionManager.OnStreamingPropertyStreamStoppedOnWorkerThread();
            }
        }

        /// <summary>
        /// Instantiates a manager
        /// </summary>
        /// <param name="triggeredByUser">True iff this function was triggered by a change to the owner node.
        /// This can be used e.g. to determine whether an event should happen or not</param>
        public void CreateAndStartStreamerManagerOnWorkerThread(bool triggeredByUser)
        {
            // Follows the same creation step as StartOnWorkerThread but sets up no trigger; the
            // field is simply overwritten with the new query.
            StreamingPropertyQuery<T, TNode> loopToStart;
            lock (this)
            {
                if (this.isStopping)
                {
                    loopToStart = null;
                }
                else
                {
                    loopToStart = new StreamingPropertyQuery<T, TNode>(this.applicationThread, this, this.liveNode, this.initializeStreamingQueryDelegate, this.invalidationState);
                    this.streamingPropertyQuery = loopToStart;
                }
            }
            if (loopToStart != null)
            {
                loopToStart.StartOnWorkerThread(triggeredByUser);
            }
            else
            {
                this.streamSubscriptionManager.OnStreamingPropertyStreamStoppedOnWorkerThread();
            }
        }

        /// <summary>
        /// Every closed query leads here, so streaming continues with a fresh query on a new
        /// snapshot until the stream is disposed.
        /// </summary>
        public void OnStreamManagerStoppedOnWorkerThread(bool triggeredByUser)
        {
            this.CreateAndStartStreamerManagerOnWorkerThread(triggeredByUser);
        }

        public void RestoreInitialValue()
        {
            this.streamSubscriptionManager.RestoreInitialValue();
        }

        /// <summary>
        /// Stops processing.
        /// </summary>
        public void DisposeOnApplicationThread()
        {
            // The fields are swapped out under the lock and the query and trigger are released
            // after it. A start running concurrently then sees isStopping and backs out.
            StreamingPropertyQuery<T, TNode> queryToDispose;
            Trigger triggerToRelease = null;
            lock (this)
            {
                this.isStopping = true;
                queryToDispose = this.streamingPropertyQuery;
                this.streamingPropertyQuery = null;

                triggerToRelease = this.trigger;
                this.trigger = null;
            }
            if (queryToDispose != null)
            {
                queryToDispose.DisposeOnApplicationThread();
            }
            if (triggerToRelease != null)
            {
                triggerToRelease.RemoveRuntimePropertyValueDependencies(this);
            }
        }

        /// <summary>
        /// This component cannot be shared or moved between session overrides; these three members
        /// all throw NotSupportedException.
        /// </summary>
        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            throw new NotSupportedException();
        }

        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            throw new NotSupportedException();
        }

        public void RemoveSessionOverrides()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called when a declared dependency changes. During a transient transaction, the
        /// subscription manager gets a transaction override and the query keeps running. Otherwise
        /// the shared invalidation state drops repeats, and only an accepted change is forwarded to
        /// the current query, and only if the stream is not stopping.
        /// </summary>
        public void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason,
            ChangedProperty changedProperty)
        {
            var user = SessionOverrides.CurrentOverrides.CommandHistory;
            var transientTransaction = user.TransientTransactionContext;
            if (transientTransaction != null)
            {
                this.streamSubscriptionManager.CreateTransientTransactionOverride(transientTransaction);
                return;
            }
            bool isStreaming = user.IsStreamingTransaction;
            bool invalidationTriggerActuallyFired = this.invalidationState.OnInvalidationTriggerFired(isStreaming);
            if (!invalidationTriggerActuallyFired)
            {
                return;
            }
            StreamingPropertyQuery<T, TNode> streamingPropertyQuery;
            lock (this)
            {
                if (this.isStopping)
                {
                    return;
                }
                streamingPropertyQuery = this.streamingPropertyQuery;
            }
            streamingPropertyQuery?.OnInvalidationTriggerFired(isStreaming);
        }
    }

    /// <summary>
    /// Used for synchronization of handling of snapshot creation.
    /// </summary>
    internal sealed class StreamingPropertyStreamInvalidationState
    {
        /// <summary>
        /// Tracks whether the node changed since the last query snapshot and whether any such
        /// change came from a non-streaming transaction. Both flags start true, so the first
        /// snapshot reports a user change.
        /// </summary>
        public StreamingPropertyStreamInvalidationState()
        {
            this.invalid = true;
            this.isInvalidDueToUser = true;
        }

        private bool invalid;
        private bool isInvalidDueToUser;

        /// <summary>
        /// Called as a query's snapshot is created. It reports whether a user change was pending
        /// and marks the state valid again.
        /// </summary>
        public bool OnSnapshotCreated()
        {
            lock (this)
            {
                bool wasInvalidDueToUser = this.isInvalidDueToUser;
                this.invalid = false;
                this.isInvalidDueToUser = false;
                return wasInvalidDueToUser;
            }
        }

        /// <summary>
        /// Returns true only when the change adds information: the first change after a snapshot,
        /// or the first user change after only streaming ones. Example: from valid, a streaming
        /// change returns true with the user flag false; another streaming change returns false; a
        /// user change then returns true; any further change returns false until the next snapshot.
        /// </summary>
        public bool OnInvalidationTriggerFired(bool isStreaming)
        {
            lock (this)
            {
                if (!this.invalid)
                {
                    this.invalid = true;
                    this.isInvalidDueToUser = !isStreaming;
                    return true;
                }
                if (!this.isInvalidDueToUser && !isStreaming)
                {
                    this.isInvalidDueToUser = true;
                    return true;
                }
                return false;
            }
        }
    }
}
