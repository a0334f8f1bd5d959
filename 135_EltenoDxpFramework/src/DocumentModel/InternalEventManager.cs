/*
 * Keeps the internal event handlers and invariant keepers registered on one document node, binds
 * them to their triggers when the node is attached and unbinds them on detach. AddEventHandler
 * sends the two view modes to a list of view handlers and every other mode to a list of
 * connections bound straight to triggers. At attach time the view handlers are expanded by
 * ViewEventHandlerConnectionsMultiplexor into an int-keyed dictionary of connections. Invariant
 * keepers are stored per property name and registered as runtime property dependencies. A keeper
 * is marked dirty when a trigger fires and runs again inside an internal transaction when the
 * transaction completes. All additions must happen before the first AttachEventHandlers call. When
 * the manager is shared, triggers and connections are swapped for the factory's counterparts, and
 * shared state that changes per session lives in SessionOverrides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using log4net;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Provides functionality to add and remove event handlers for internal events.
    /// </summary>
    [ApiVersion("2.0")]
    public sealed class InternalEventManager : ISharedComponent
    {
        /// <summary>
        /// Set at the end of AttachEventHandlers and checked by ValidateAddAllowed, so handlers and
        /// keepers can only be added before the first attach. Nothing in this class clears it
        /// again, so a detach followed by a reattach does not reopen the manager for additions.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// Passed to AddInvariantKeeper as the initial dirty state. With a normal attach, those
        /// keepers start dirty and run when the current transaction completes.
        /// </summary>
        private readonly bool internalEventsWasSetUpByNormalAttach; // a normal attach is when a deserialized object is attached
        /// <summary>
        /// Holds handlers registered with a non-view execution mode, each paired with its trigger
        /// array. The list is null until the first such add, and HasEventHandlers relies on null
        /// meaning that none were added.
        /// </summary>
        private List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>> eventHandlerConnections;
        /// <summary>
        /// Maps each property name to one keeper connection and its triggers.
        /// EnsureInvariantHolds(PropertyName) looks up this map to run a single keeper.
        /// </summary>
        private IDictionary<PropertyName, KeyValuePair<InvariantKeeperConnection, Trigger[]>> invariantKeeperConnections;
        private readonly DocumentNode documentNode;
        /// <summary>
        /// Handlers registered with ExecuteInAffectedViews or ExecuteInCurrentView. They are not
        /// bound to triggers directly. The multiplexor turns them into connections at attach time
        /// and whenever a view is attached.
        /// </summary>
        private List<ViewEventHandler> viewEventHandlers;
        /// <summary>
        /// Flipped by ToShared and FromShared. It decides whether the view multiplexor is read from
        /// the session override mapping or from the field below.
        /// </summary>
        private bool isShared;
        /// <summary>
        /// Null until AttachEventHandlers builds it. ShareOrUnshare indexes it with key 0, so it
        /// expects a view handler manager to have been attached first.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> viewEventHandlerConnectionsMultiplexor;

        [DoNotUseOutsideAssembly]
        internal InternalEventManager(DocumentNode documentNode, bool internalEventsWasSetUpByNormalAttach)
        {
            this.documentNode = documentNode;
            this.internalEventsWasSetUpByNormalAttach = internalEventsWasSetUpByNormalAttach;
            // Every collection starts null and is created lazily on the first add. This keeps
            // HasEventHandlers false until something has been registered.
            isReadOnly = false;
            eventHandlerConnections = null;
            invariantKeeperConnections = null;
            viewEventHandlerConnectionsMultiplexor = null;
            viewEventHandlers = null;
        }

        /// <summary>
        /// Adds an event handler for one or multiple node internal events.
        /// </summary>
        /// <param name="eventHandler">An event handler for internal events.</param>
        /// <param name="triggers">
        /// One or multiple internal event triggers distinguishing the internal events to be handled.
        /// </param>
        /// <exception cref="System.ArgumentNullException"> <paramref name="eventHandler"/> is null or <paramref name="triggers"/> is null, empty, or contains null values. </exception>
        /// <exception cref="System.InvalidOperationException"> The node is in an invalid state or triggers from several documents are used.</exception>
        [ApiVersion("2.0")]
        public void AddEventHandler(InternalEventHandler eventHandler, params Trigger[] triggers)
        {
            // This overload always uses ExecuteInCurrentView.
            AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, eventHandler, triggers);
        }

        /// <summary>
        /// Adds an event handler for one or multiple node internal events.
        /// </summary>
        /// <param name="executionMode">Specifies whether to execute the event in the current document view or in all affected document views.</param>
        /// <param name="eventHandler">An event handler for internal events.</param>
        /// <param name="triggers">
        /// One or multiple internal event triggers distinguishing the internal events to be handled.
        /// </param>
        /// <exception cref="System.ArgumentNullException"> <paramref name="eventHandler"/> is null or <paramref name="triggers"/> is null, empty, or contains null values. </exception>
        /// <exception cref="System.InvalidOperationException"> The node is in an invalid state, or triggers from several documents are used.</exception>
        [ApiVersion("7.5.0")]
        public void AddEventHandler(InternalEventExecutionMode executionMode, InternalEventHandler eventHandler, params Trigger[] triggers)
        {
            // The public overloads never suppress streaming event warnings. Only internal callers
            // can pass true.
            AddEventHandler(executionMode, eventHandler, false, triggers);
        }

        internal void AddEventHandler(InternalEventExecutionMode executionMode, InternalEventHandler eventHandler, bool suppressStreamingEventWarnings, params Trigger[] triggers)
        {
            // Validation runs before anything is stored, so a rejected call leaves the manager
            // unchanged.
            ValidateAddAllowed(triggers);

            // Both view modes go to viewEventHandlers. Every other mode becomes an
            // InternalEventHandlerConnection, which AttachEventHandlers registers directly on each
            // trigger.
            if (executionMode == InternalEventExecutionMode.ExecuteInAffectedViews ||
                executionMode == InternalEventExecutionMode.ExecuteInCurrentView)
            {
                if (viewEventHandlers == null)
                {
                    viewEventHandlers = new List<ViewEventHandler>();
                }
                viewEventHandlers.Add(new ViewEventHandler(documentNode, eventHandler, suppressStreamingEventWarnings, triggers, executionMode));
            }
            else
            {
                if (eventHandlerConnections == null)
                {
                    eventHandlerConnections = new List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>();
                }
                // The caller's triggers array is stored by reference. ShareOrUnshare later
                // overwrites its elements in place.
                eventHandlerConnections.Add(new KeyValuePair<InternalEventHandlerConnection, Trigger[]>(new InternalEventHandlerConnection(documentNode, eventHandler, null, executionMode, suppressStreamingEventWarnings), triggers));
            }

        }

        /// <summary>
        /// Each trigger's ApplyToNode callback accepts only nodes in the Attached or Shared state
        /// and throws for any other state. The read-only check comes after that loop. An empty
        /// triggers array passes the loop and is rejected only if the manager is read-only.
        /// </summary>
        private void ValidateAddAllowed(Trigger[] triggers)
        {
            foreach (Trigger trigger in triggers)
            {
                // This will throw if rejected
                trigger.ApplyToNode((node) =>
                {
                    switch (node.InternalNodeState)
                    {
                        case InternalNodeState.Attached:
                        case InternalNodeState.Shared:
                            break;
                        default:
                            throw ExceptionHelper.InvalidOperation("Adding an internal event handler to a node in state '{0}' is not allowed.", node.InternalNodeState);
                    }
                });
            }

            if (isReadOnly)
            {
                throw ExceptionHelper.InvalidOperation("Event handlers cannot be added to a manager that has been used before.");
            }
        }

        /// <summary>
        /// Tells whether this instance has any event handlers registered.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK since triggered by internal assembly")]
        internal bool HasEventHandlers
        {
            get
            {
                // Any successful add makes this true for good, because the collections are created
                // lazily and this class never sets them back to null.
                return eventHandlerConnections != null || invariantKeeperConnections != null || viewEventHandlers != null;
            }
        }

        #region Machinery for adding and removing event handlers

        /// <summary>
        /// The attach part of this class.
        /// This method is used in two situations:
        /// The first is when a node is attaced through a regular AppendChild operation.
        /// The second usage is at runtime when a node is attached at runtime to resume event handling.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK since triggered by internal assembly")]
        internal void AttachEventHandlers()
        {
            // Plain connections are added to every trigger they were registered with. A connection
            // with three triggers is therefore added three times, once per trigger.
            if (eventHandlerConnections != null)
            {
                foreach (KeyValuePair<InternalEventHandlerConnection, Trigger[]> connectionAndTriggers in eventHandlerConnections)
                {
                    foreach (Trigger trigger in connectionAndTriggers.Value)
                    {
                        trigger.AddInternal(connectionAndTriggers.Key);
                    }
                }
            }

            if (invariantKeeperConnections != null)
            {
                // Keepers are hooked up as runtime property value dependencies rather than through
                // AddInternal. Their triggers then reach them through OnInvalidationTriggerFired.
                foreach (KeyValuePair<InvariantKeeperConnection, Trigger[]> connectionAndTriggers in invariantKeeperConnections.Values)
                {
                    foreach (Trigger trigger in connectionAndTriggers.Value)
                    {
                        trigger.AddRuntimePropertyValueDependencies(connectionAndTriggers.Key);
                    }
                }
            }

            if (viewEventHandlers != null)
            {
                // Each attach starts from a new, empty dictionary, so a reattach after
                // DetachEventHandlers does not reuse connections from the earlier attach.
                viewEventHandlerConnectionsMultiplexor = new Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>>();
                ViewEventHandlerConnectionsMultiplexor.AttachEventHandlers(viewEventHandlers, viewEventHandlerConnectionsMultiplexor);
            }

            // This is set only after every registration above has returned. If one of them throws,
            // the manager still accepts additions.
            isReadOnly = true;
        }

        /// <summary>
        /// For a shared manager, returns this session's own copy of the multiplexor, stored in the
        /// session overrides under this manager. The first call in a session copies the current
        /// dictionary. The Dictionary copy constructor copies the entries only, so both
        /// dictionaries refer to the same connection lists, while adding or removing keys affects
        /// only the session copy. It relies on AttachEventHandlers having built
        /// viewEventHandlerConnectionsMultiplexor.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> GetOrAddViewEventHandlerConnectionsMultiplexor()
        {
            var overrides = SessionOverrides.CurrentOverrides.ViewEventHandlerConnectionsMultiplexorMapping;
            Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> result;
            if (!overrides.TryGetValue(this, out result))
            {
                result = new Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>>(viewEventHandlerConnectionsMultiplexor);
                overrides.Add(this, result);
            }

            return result;
        }

        /// <summary>
        /// The detach part of this class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK since triggered by internal assembly")]
        internal void DetachEventHandlers()
        {
            // Mirrors AttachEventHandlers step by step with the matching Remove calls. The stored
            // handlers, keepers and isReadOnly are left in place, so AttachEventHandlers can bind
            // the same connections again later.
            if (eventHandlerConnections != null)
            {
                foreach (KeyValuePair<InternalEventHandlerConnection, Trigger[]> connectionAndTriggers in eventHandlerConnections)
                {
                    foreach (Trigger trigger in connectionAndTriggers.Value)
                    {
                        trigger.RemoveInternal(connectionAndTriggers.Key);
                    }
                }
            }

            if (invariantKeeperConnections != null)
            {
                foreach (KeyValuePair<InvariantKeeperConnection, Trigger[]> connectionAndTriggers in invariantKeeperConnections.Values)
                {
                    foreach (Trigger trigger in connectionAndTriggers.Value)
                    {
                        trigger.RemoveRuntimePropertyValueDependencies(connectionAndTriggers.Key);
                    }
                }
            }

            if (viewEventHandlers != null)
            {
                // A shared manager detaches from the session copy, leaving the dictionary held in
                // the field untouched.
                if (isShared)
                {
                    ViewEventHandlerConnectionsMultiplexor.DetachEventHandlers(GetOrAddViewEventHandlerConnectionsMultiplexor());
                }
                else
                {
                    ViewEventHandlerConnectionsMultiplexor.DetachEventHandlers(viewEventHandlerConnectionsMultiplexor);
                }
            }
        }
        #endregion

        #region Machinery for adding and removing invariant keepers
        /// <summary>
        /// Whether the new keeper starts dirty follows internalEventsWasSetUpByNormalAttach. A
        /// dirty keeper queues its transaction-completing callback as soon as it is created.
        /// </summary>
        internal void AddInvariantKeeper(Executor invariantKeeper, PropertyName propertyName, params Trigger[] triggers)
        {
            ValidateAddAllowed(triggers);

            if (invariantKeeperConnections == null)
            {
                invariantKeeperConnections = new LinearSearchDictionary<PropertyName, KeyValuePair<InvariantKeeperConnection, Trigger[]>>();
            }
            invariantKeeperConnections.Add(propertyName, new KeyValuePair<InvariantKeeperConnection, Trigger[]>(InvariantKeeperConnection.Create(documentNode, invariantKeeper, internalEventsWasSetUpByNormalAttach), triggers));
        }

        /// <summary>
        /// The keeper always starts clean. It first runs only after a trigger fires and marks it
        /// dirty, because EnsureInvariantHolds does nothing for a clean keeper.
        /// </summary>
        internal void AddInvariantKeeperInitiallyNonDirty(Executor invariantKeeper, PropertyName propertyName, params Trigger[] triggers)
        {
            ValidateAddAllowed(triggers);

            if (invariantKeeperConnections == null)
            {
                invariantKeeperConnections = new LinearSearchDictionary<PropertyName, KeyValuePair<InvariantKeeperConnection, Trigger[]>>();
            }
            invariantKeeperConnections.Add(propertyName, new KeyValuePair<InvariantKeeperConnection, Trigger[]>(InvariantKeeperConnection.Create(documentNode, invariantKeeper, false), triggers));
        }

        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK since triggered by internal assembly")]
        internal void EnsureAllInvariantHolds()
        {
            // Runs every dirty keeper. Clean keepers return at once, and a manager with no keepers
            // does nothing here, unlike EnsureInvariantHolds(PropertyName), which throws in that
            // case.
            if (invariantKeeperConnections != null)
            {
                foreach (KeyValuePair<InvariantKeeperConnection, Trigger[]> connectionAndTriggers in invariantKeeperConnections.Values)
                {
                    connectionAndTriggers.Key.EnsureInvariantHolds();
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal void EnsureInvariantHolds(PropertyName propertyName)
        {
            // This throws when no keeper is registered at all, or when none is registered for the
            // given name. A keeper that is found but clean returns without running.
            if (invariantKeeperConnections == null)
            {
                throw ExceptionHelper.InvalidOperation("There are no invariant keepers registered for this node.");
            }

            KeyValuePair<InvariantKeeperConnection, Trigger[]> connectionAndTriggers;
            if (invariantKeeperConnections.TryGetValue(propertyName, out connectionAndTriggers))
            {
                connectionAndTriggers.Key.EnsureInvariantHolds();
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("There is no invariant keeper associated with property name '{0}'.", propertyName.Internals.Name);
            }
        }

        /// <summary>
        /// Connects one keeper to its triggers through three flags. The dirty flag marks a pending
        /// run, the callback flag records that a transaction-completing callback is queued, and the
        /// executing flag catches reentry. The flags are reached only through virtual properties,
        /// so the shared subclass can redirect them into session overrides. A trigger fires, the
        /// keeper is marked dirty and queued, and OnTransactionCompleting then runs
        /// EnsureInvariantHolds.
        /// </summary>
        private class InvariantKeeperConnection : IThreadSafeInvalidationTarget, ISharedComponent, ITransactionCompletingCallback
        {
            private static readonly ILog Logger = LogManager.GetLogger(typeof(InvariantKeeperConnection));

            private readonly DocumentNode documentNode;
            private readonly Executor invariantKeeper;
            private bool isDirty;
            private bool isCallbackAdded;
            private bool isUnderExecution;

            /// <summary>
            /// Copies the private fields of the other connection directly, not its virtual
            /// properties. Values a session has overridden on a shared connection are therefore not
            /// carried over.
            /// </summary>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            protected InvariantKeeperConnection(InvariantKeeperConnection other, SharedComponentFactory sharedComponentFactory)
            {
                Robustness.ValidateArgumentNotNull(nameof(sharedComponentFactory), sharedComponentFactory);

                this.documentNode = other.documentNode;
                this.invariantKeeper = other.invariantKeeper;
                this.isDirty = other.isDirty;
                this.isCallbackAdded = other.isCallbackAdded;
                this.isUnderExecution = other.isUnderExecution;
            }

            /// <summary>
            /// FromSharedCore uses this constructor to turn a shared connection back into a plain
            /// one.
            /// </summary>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            [SuppressMessage("Microsoft.Usage", "RS0030:Do not used banned APIs")]
            public InvariantKeeperConnection(SharedInvariantKeeperConnection sharedInvariantKeeperConnection, SharedComponentFactory sharedComponentFactory)
                : this((InvariantKeeperConnection) sharedInvariantKeeperConnection, sharedComponentFactory)
            {
            }

            private InvariantKeeperConnection(DocumentNode documentNode, Executor invariantKeeper)
            {
                this.documentNode = documentNode;
                this.invariantKeeper = invariantKeeper;
                isDirty = false;
                isCallbackAdded = false;
                isUnderExecution = false;
            }

            protected virtual bool IsDirty
            {
                get { return isDirty; }
                set { isDirty = value; }
            }

            protected virtual bool IsCallbackAdded
            {
                get { return isCallbackAdded; }
                set { isCallbackAdded = value; }
            }

            protected virtual bool IsUnderExecution
            {
                get { return isUnderExecution; }
                set { isUnderExecution = value; }
            }

            /// <summary>
            /// With initiallyDirty, both flags are set and the callback is queued at once. The
            /// keeper then runs when the current transaction completes, without waiting for a
            /// trigger.
            /// </summary>
            public static InvariantKeeperConnection Create(DocumentNode documentNode, Executor invariantKeeper, bool initiallyDirty)
            {
                InvariantKeeperConnection result = new InvariantKeeperConnection(documentNode, invariantKeeper);
                if (initiallyDirty)
                {
                    result.IsDirty = true;
                    result.IsCallbackAdded = true;
                    result.documentNode.CommandHistory.AddTransactionCompletingCallback(result);
                }
                return result;
            }

            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK since triggered by internal assembly")]
            internal void EnsureInvariantHolds()
            {
                // A clean keeper returns without any work or transaction.
                if (IsDirty)
                {
                    // Reaching this point while already executing means the keeper's own run led
                    // back into itself, for example by completing a transaction or asking for its
                    // own invariant.
                    if (IsUnderExecution)
                    {
                        throw ExceptionHelper.InvalidOperation("Cyclic dependency detected when executing invariant keeper.");
                    }

                    using (TransactionHandle transactionHandle = documentNode.NodeInternals.BeginInternalTransaction())
                    {
                        // The flag is cleared before the keeper runs, so an invalidation that
                        // arrives during the run sets it dirty again instead of being lost. The
                        // rollback callback restores the dirty state if this internal transaction
                        // is rolled back.
                        IsDirty = false;
                        documentNode.CommandHistory.AddInternalTransactionRollbackCallback(() => IsDirty = true);
                        try
                        {
                            IsUnderExecution = true;

                            if (TraceLogger.IsTraceEnabled(Logger))
                            {
                                string message = Localization.FormatInvariant("Start running invariant keeper for node {0} of type {1}: {2}", documentNode.DocumentNodeId, documentNode.GetType().Name, invariantKeeper.Method.Name);
                                TraceLogger.Trace(Logger, message);
                            }

                            // Runs the keeper in the current document view with the
                            // ExecutingInvariantKeeper execution state.
                            DocumentView.Use(DocumentView.UnsafeCurrent, DocumentViewExecutionState.ExecutingInvariantKeeper, () => invariantKeeper());

                            if (TraceLogger.IsTraceEnabled(Logger))
                            {
                                string message = Localization.FormatInvariant("Stop running invariant keeper for node {0} of type {1}: {2}", documentNode.DocumentNodeId, documentNode.GetType().Name, invariantKeeper.Method.Name);
                                TraceLogger.Trace(Logger, message);
                            }
                        }
                        catch
                        {
                            // On failure the keeper stays dirty, so a later EnsureInvariantHolds
                            // tries it again. FlagForCommit below is reached only when the keeper
                            // returns normally.
                            IsDirty = true;
                            throw;
                        }
                        finally
                        {
                            // The executing flag is cleared on every path, so a keeper that threw
                            // can run again without being reported as a cycle.
                            IsUnderExecution = false;
                        }

                        transactionHandle.FlagForCommit();
                    }
                }
            }

            /// <summary>
            /// Reacts only to OutOfBandPropertyChanged and ignores every other invalidation reason.
            /// A change to a view-scoped property is rejected. A change that carries a streaming
            /// trace is only logged and does not mark the keeper dirty.
            /// </summary>
            public void OnInvalidationTriggerFired(RuntimeProperties.InvalidationLevel invalidationLevel, RuntimeProperties.InvalidationReason invalidationReason, ChangedProperty changedProperty)
            {
                if (invalidationReason == RuntimeProperties.InvalidationReason.OutOfBandPropertyChanged)
                {
                    if (changedProperty.DocumentViewKey != null)
                    {
                        throw new InvalidOperationException("A view property triggers an invariant keeper.");
                    }

                    DocumentNode node = changedProperty.Node;
                    PropertyName propertyName = changedProperty.PropertyName;
                    var streamingTriggerTrace = changedProperty.Trace;
                    if (streamingTriggerTrace != null)
                    {
                        // This is a fishy situation.
                        // Tell client that a streaming event has caused an invariant to be temporarily broken. This should normally be fine.
                        string message = "Invariant keeper triggered due to streaming";
                        string messageFull = string.Format(CultureInfo.InvariantCulture, "The invariant keeper {0} on node {1} of type {2} was triggered by the property {3} on a node of type {4}",
                            invariantKeeper.Method.Name, documentNode.DocumentNodeId, documentNode.GetType().Name, propertyName.Internals.Name, node.GetType().FullName);
                        string extendedMessage = streamingTriggerTrace.ToString();
                        Logger.Warn(message);
                        TraceLogger.Trace(Logger, extendedMessage);
                    }
                    else
                    {
                        /* Why didn't I mark it dirty straight here?
                         **
                         ** It is easier to get the dirty flags correctly in the face of exceptions if we rather wait until we intend to run the code, rather
                         ** than mark it dirty when the dependency definitely was triggerd.
                         **
                         ** The alternative is to attach an event handler to every node that is listened to, and make the event handler clear the dirty state under exception.
                         **
                         ** We need to be thread safe when adding callbacks.
                         */
                        if (!IsDirty)
                        {
                            // Suppose two triggers fire in one transaction. The first sets the
                            // dirty flag and queues the callback. The second finds the keeper
                            // already dirty and does nothing, so the keeper runs once when the
                            // transaction completes.
                            IsDirty = true;
                            if (!IsCallbackAdded)
                            {
                                documentNode.CommandHistory.AddTransactionCompletingCallback(this);
                                IsCallbackAdded = true;
                            }

                        }
                    }
                }
            }

            public void OnTransactionCompleting()
            {
                // The callback is still in place, we just remove the state saying so.
                IsCallbackAdded = false;
                // A keeper on a detached node stays dirty. Later triggers find it dirty and queue
                // nothing, so it runs next through EnsureInvariantHolds or
                // EnsureAllInvariantHolds.
                if (documentNode.IsAttached)
                {
                    EnsureInvariantHolds();
                }
            }

            /// <summary>
            /// A rolled-back outer transaction drops any pending run and the callback state, so the
            /// next trigger marks the keeper dirty and queues it again.
            /// </summary>
            public void OnTransactionRollbacking()
            {
                if (IsDirty)
                {
                    IsDirty = false;
                }
                IsCallbackAdded = false;
            }

            /// <summary>
            /// Wraps this connection in a shared subclass that starts from the current flag values.
            /// </summary>
            ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
            {
                return new SharedInvariantKeeperConnection(this, sharedComponentFactory);
            }

            ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
            {
                return FromSharedCore(sharedComponentFactory);
            }

            /// <summary>
            /// A plain connection cannot be unshared. Only SharedInvariantKeeperConnection
            /// overrides this.
            /// </summary>
            protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
            }


            /// <summary>
            /// Drops the override entry keyed by this connection, which for the shared subclass is
            /// its per-session flag array.
            /// </summary>
            void ISharedComponent.RemoveSessionOverrides()
            {
                SessionOverrides.CurrentOverrides.RemoveValue(this);
            }
        }

        /// <summary>
        /// Handles the scenario where a node gets shared, so references to the node which are not owning will from
        /// now on also have the same shared node, e.g. a ReferencedNodeProperty referring an IHadsFixedDataTable will
        /// also refer to the shared node.
        /// </summary>
        /// <remarks>
        /// The sharing here does not mean shared between document view. This is in contrast to all other shared objects and shared manager
        /// in Elteno.Dxp.Framework.DocumentModel.State.
        /// </remarks>
        private class SharedInvariantKeeperConnection : InvariantKeeperConnection
        {
            public SharedInvariantKeeperConnection(InvariantKeeperConnection invariantKeeperConnection, SharedComponentFactory sharedComponentFactory)
                : base(invariantKeeperConnection, sharedComponentFactory)
            {
            }

            /// <summary>
            /// Each flag is read from this session's override array if one exists, and from the
            /// base field otherwise. Index 0 holds dirty, 1 holds callback added and 2 holds
            /// executing.
            /// </summary>
            protected override bool IsDirty
            {
                get
                {
                    bool[] overrides;
                    if (SessionOverrides.CurrentOverrides.TryGetValue(this, out overrides))
                    {
                        return overrides[0];
                    }
                    else
                    {
                        return base.IsDirty;
                    }
                }
                set
                {
                    var overrides = GetOverridesForModification();
                    overrides[0] = value;
                }
            }

            protected override bool IsCallbackAdded
            {
                get
                {
                    bool[] overrides;
                    if (SessionOverrides.CurrentOverrides.TryGetValue(this, out overrides))
                    {
                        return overrides[1];
                    }
                    else
                    {
                        return base.IsCallbackAdded;
                    }
                }
                set
                {
                    var overrides = GetOverridesForModification();
                    overrides[1] = value;
                }
            }

            protected override bool IsUnderExecution
            {
                get
                {
                    bool[] overrides;
                    if (SessionOverrides.CurrentOverrides.TryGetValue(this, out overrides))
                    {
                        return overrides[2];
                    }
                    else
                    {
                        return base.IsUnderExecution;
                    }
                }
                set
                {
                    var overrides = GetOverridesForModification();
                    overrides[2] = value;
                }
            }

            protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
            {
                return new InvariantKeeperConnection(this, sharedComponentFactory);
            }

            /// <summary>
            /// The first write in a session copies all three base values into a new array, and
            /// later writes change only that array. For example, setting IsDirty to true with base
            /// flags false, true, false stores the array true, true, false. Other sessions keep
            /// reading the base fields.
            /// </summary>
            private bool[] GetOverridesForModification()
            {
                bool[] overrides;
                if (!SessionOverrides.CurrentOverrides.TryGetValue(this, out overrides))
                {
                    overrides = new[] { base.IsDirty, base.IsCallbackAdded, base.IsUnderExecution };
                    SessionOverrides.CurrentOverrides.SetValue(this, overrides);
                }
                return overrides;
            }
        }

        #endregion

        #region support for handling shared state

        /// <summary>
        /// The manager keeps no override entry under itself in CurrentOverrides, so there is
        /// nothing to remove here.
        /// </summary>
        void ISharedComponent.RemoveSessionOverrides()
        {
        }

        /// <summary>
        /// Sharing happens in place. The same manager object is returned, with its triggers and
        /// connections swapped for the factory's counterparts.
        /// </summary>
        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            ShareOrUnshare(sharedComponentFactory);
            isShared = true;
            return this;
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            ShareOrUnshare(sharedComponentFactory);
            isShared = false;
            return this;
        }

        /// <summary>
        /// Asks the factory for the counterpart of every trigger and connection. The callbacks
        /// write the results back in place: trigger arrays are changed element by element, and
        /// connection entries are replaced at the same key or index. The keeper map is first copied
        /// into an array, so entries can be reassigned through the indexer while the copy is
        /// iterated. Each loop index is copied into a fresh local because a for-loop variable is
        /// shared by all closures, and a callback run after the loop would otherwise see its final
        /// value.
        /// </summary>
        private void ShareOrUnshare(SharedComponentFactory sharedComponentFactory)
        {
            if (invariantKeeperConnections != null)
            {
                var keyValuesPair = new KeyValuePair<PropertyName, KeyValuePair<InvariantKeeperConnection, Trigger[]>>[invariantKeeperConnections.Count];
                invariantKeeperConnections.CopyTo(keyValuesPair, 0);
                foreach (var kvp in keyValuesPair)
                {
                    var triggers = kvp.Value.Value;
                    for (int i = 0; i < triggers.Length; i++)
                    {
                        int index = i;
                        sharedComponentFactory.Get(triggers[i], (value) => { triggers[index] = value; });
                    }

                    var key = kvp.Key;
                    var connection = kvp.Value.Key;
                    // The stored pair is replaced rather than changed, because KeyValuePair is
                    // immutable. The triggers array is the same one whose elements were just
                    // swapped.
                    sharedComponentFactory.Get(connection, (sharedConnection) => invariantKeeperConnections[key] = new KeyValuePair<InvariantKeeperConnection, Trigger[]>(sharedConnection, triggers));
                }
            }

            if (eventHandlerConnections != null)
            {
                for (int i = 0; i < eventHandlerConnections.ToArray().Length; i++)
                {
                    var kvp = eventHandlerConnections[i];
                    var triggers = kvp.Value;
                    for (int j = 0; j < triggers.Length; j++)
                    {
                        int index = j;
                        sharedComponentFactory.Get(triggers[index], (value) => { triggers[index] = value; });
                    }

                    var connection = kvp.Key;
                    int eventHandlerI = i;
                    sharedComponentFactory.Get(connection, (sharedConnection) => eventHandlerConnections[eventHandlerI] = new KeyValuePair<InternalEventHandlerConnection, Trigger[]>(sharedConnection, triggers));
                }
            }

            if (viewEventHandlers != null)
            {
                // Only the connection list stored under key 0 of the multiplexor is converted.
                var viewEventHandlerConnections = viewEventHandlerConnectionsMultiplexor[0];
                for (int i = 0; i < viewEventHandlerConnections.ToArray().Length; i++)
                {
                    var kvp = viewEventHandlerConnections[i];
                    var triggers = kvp.Value;
                    for (int j = 0; j < triggers.Length; j++)
                    {
                        int index = j;
                        sharedComponentFactory.Get(triggers[index], (value) => { triggers[index] = value; });
                    }

                    var connection = kvp.Key;
                    int eventHandlerI = i;
                    sharedComponentFactory.Get(connection, (sharedConnection) => viewEventHandlerConnections[eventHandlerI] = new KeyValuePair<InternalEventHandlerConnection, Trigger[]>(sharedConnection, triggers));
                }
            }
        }

        /// <summary>
        /// Builds connections for a newly attached view from the stored view handlers. A shared
        /// manager adds them to the session copy instead of the dictionary held in the field.
        /// </summary>
        internal void AttachDocumentView(DocumentView documentView)
        {
            if (viewEventHandlers != null)
            {
                if (isShared)
                {
                    var multiplexor = GetOrAddViewEventHandlerConnectionsMultiplexor();
                    ViewEventHandlerConnectionsMultiplexor.AttachDocumentView(viewEventHandlers, documentView, multiplexor);
                }
                else
                {
                    ViewEventHandlerConnectionsMultiplexor.AttachDocumentView(viewEventHandlers, documentView, viewEventHandlerConnectionsMultiplexor);
                }
            }
        }

        /// <summary>
        /// Removes the connections of the given view, using the session copy when the manager is
        /// shared, as AttachDocumentView does.
        /// </summary>
        internal void DetachDocumentView(DocumentView documentView)
        {
            if (viewEventHandlers != null)
            {
                if (isShared)
                {
                    var multiplexor = GetOrAddViewEventHandlerConnectionsMultiplexor();
                    ViewEventHandlerConnectionsMultiplexor.DetachDocumentView(documentView, multiplexor);
                }
                else
                {
                    ViewEventHandlerConnectionsMultiplexor.DetachDocumentView(documentView, viewEventHandlerConnectionsMultiplexor);
                }
            }
        }

        #endregion
    }
}
