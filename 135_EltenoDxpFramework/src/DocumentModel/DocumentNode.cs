using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// The base class for all document nodes.
    /// </summary>
    [ApiVersion("2.0")]
    [Serializable]
    [PersistenceVersion(3, 0)]
    [ApiExtendable]
    public abstract class DocumentNode : Node, IDocumentNode, INode, IDocumentNodeOwner, IServiceProvider, IDocumentNodeChild, ITransactions, INodeContext
    {
        /// <summary>
        /// The base class for all property names for subclasses of <see cref="DocumentNode"/>.
        /// </summary>
        [ApiVersion("2.0")]
        [ApiExtendable]
        public abstract class PropertyNames
        {
            /// <summary>
            /// A constructor for the Property Names class. This class should never be instantiated.
            /// </summary>
            [ApiVersion("2.0")]
            protected PropertyNames()
            {
                // The only constructor throws, so no subclass of PropertyNames can ever be
                // instantiated. Subclasses only serve as holders of static PropertyName fields.
                // GetPropertyNamesDeclaredOnType later reads those static fields by reflection to
                // learn which names belong to a node type.
                throw ExceptionHelper.InvalidOperation("This class should never be instantiated.");
            }

            /// <summary>
            /// Create a property name used by the DocumentNode API.
            /// </summary>
            /// <param name="name">The name</param>
            /// <returns>A static, persistent instance of <see cref="PropertyName"/>.</returns>
            [ApiVersion("2.0")]
            protected static PropertyName CreatePropertyName(string name)
            {
                // A name kept in a static field of a nested PropertyNames subclass is found by the
                // reflection scan in GetPropertyNamesDeclaredOnType. A name stored anywhere else
                // is not counted as relevant when ValidateProperyNameIsRelevantForNode is enabled.
                return PropertyName.InternalCreatePropertyName(name);
            }

            /// <summary>
            /// A styled name also carries a default value, an inherited flag and an optional unit.
            /// The nullable-property methods further down treat a missing override child as "use
            /// this default". For example, GetNullableProperty returns null when no
            /// UndoableProperty with this name exists, leaving the caller to fall back to the
            /// default.
            /// </summary>
            internal static StyledPropertyName<T> CreateStyledPropertyName<T>(string name, T defaultValue, bool inherited = false, string unit = null)
            {
                return new StyledPropertyName<T>(name, defaultValue, inherited, unit);
            }           

            /// <summary>
            /// IsAttachedCommand reports a change of this name. Detaching or attaching a live
            /// subtree therefore surfaces as a property change of IsAttached on the subtree root,
            /// even though no property object by that name exists on the node.
            /// </summary>
            internal static readonly PropertyName IsAttached = CreatePropertyName("IsAttached");
        }

        #region Private fields

        /// <summary>
        /// Identity of this node within a command history. It is assigned with Guid.NewGuid by the
        /// constructor, and by the deserialization constructor when the context says ids are not
        /// deserialized. RecordDocumentNodeIdInSubTree registers it and
        /// TearDownInternalEventHandlersOfThisNode removes it again. CopySubtree also uses it as
        /// the external id of fragment holes.
        /// </summary>
        private Guid documentNodeId;

        /// <summary>
        /// Per-type cache of the property names declared by the nested PropertyNames types of a
        /// node class. Entries are filled lazily under a lock in GetPropertyNamesDeclaredOnType and
        /// are never removed, so each type is reflected over once per process.
        /// </summary>
        private static readonly Dictionary<Type, Set<PropertyName>> typeToRelevantPropertyNamesMap = new Dictionary<Type, Set<PropertyName>>();

        /// <summary>
        /// Starts as false, so ValidateProperyNameIsRelevantForNode returns at once unless the
        /// ValidatePropertyNames setter turns the check on.
        /// </summary>
        private static bool validatePropertyNames = false;

        #endregion

#pragma warning disable 1591
        #region Internal members

        /// <summary>
        /// GetObjectData writes the id as a string under this key, and the deserialization
        /// constructor parses it back with new Guid(string).
        /// </summary>
        internal const string SerializationKeyDocumentNodeId = "DocumentNodeId";

        internal Guid DocumentNodeId
        {
            get
            {
                return this.documentNodeId;
            }
        }
        
        [DoNotUseOutsideAssembly]
        internal bool New
        {
            get
            {
                // The && short-circuits, so the node state is only cast to an attached document
                // state when the node really is Attached. Every other state, Shared included,
                // reports false.
                return this.InternalNodeState == InternalNodeState.Attached && NodeInternals.NodeState.AsAttachedDocumentNodeState.New;
            }
        }

        [DoNotUseOutsideAssembly]
        internal void ClearNewFlag()
        {
            // In any state other than Attached the call does nothing. This mirrors the New getter,
            // which never reads the flag outside Attached.
            if (this.InternalNodeState == InternalNodeState.Attached)
            {
                NodeInternals.NodeState.AsAttachedDocumentNodeState.New = false;
            }
        }

        internal EventTriggers EventTriggers
        {
            get
            {
                // Delegates directly to the node state, with no state check. Callers such as
                // CollectInternalEventHandlers guard with HasEventTriggers first.
                return NodeInternals.NodeState.EventTriggers;
            }
        }

        internal bool HasEventTriggers
        {
            get
            {
                return NodeInternals.NodeState.HasEventTriggers;
            }
        }

        private void ValidateNoEventTriggers()
        {
            // Called from DisposeDocumentNode for detached nodes. Disposing a detached node that
            // still has event triggers registered on it is rejected there.
            NodeInternals.NodeState.ValidateNoEventTriggers(this);
        }

        [ApiVersion("2.0")]
        protected virtual void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            // The protected virtual hook forwards to an internal virtual. Code inside the assembly
            // can override InternalDeclareInternalEventHandlers, while external subclasses
            // override this method. InternalSetupInternalEventHandlers calls the hook once per
            // attached document node, with a fresh InternalEventManager.
            this.InternalDeclareInternalEventHandlers(eventManager);
        }

        [Protected]
        internal virtual void InternalDeclareInternalEventHandlers(InternalEventManager eventManager)
        {
        }

        /// <summary>
        /// A constructor for the <see cref="DocumentNode"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        protected DocumentNode()
        {
            // The type check runs before the id is assigned. A subclass that breaks the expected
            // design pattern fails while it is being constructed, not later during attach.
            FailEarlyHelper.ValidateDocumentNodeConformsToDesignPattern(this.GetType());
            this.SetNewDocumentNodeId();
        }

        internal void SetNewDocumentNodeId()
        {
            // Also used by the deserialization constructor when ids are not taken from the stream.
            // A clone made with keepDocumentNodeIDsForClone false thus gets an identity distinct
            // from its original.
            this.documentNodeId = Guid.NewGuid();
        }

        internal sealed override NodeState CreateNodeState(InternalNodeState internalNodeState)
        {
            // Only the New and Detached states are created from scratch here. Configuring,
            // Attached, Reconfiguring and the other states are reached by transition methods on
            // the current state object (CreateConfiguringNodeState, CreateAttachedNodeState and so
            // on), as used in Configure and Reconfigure.
            switch (internalNodeState)
            {
                case InternalNodeState.New:
                    return new NewDocumentNodeState();
                case InternalNodeState.Detached:
                    return new DetachedDocumentNodeState();
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create node state for a document node for internal node state '{0}'", internalNodeState);
            }
        }

        internal sealed override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
        {
            // Snapshot copies of a document node get a document-specific snapshot state that knows
            // the generation and the child count.
            return new SnapshotDocumentNodeState(generation, childCount);
        }

        internal sealed override SnapshotMultiplexor CreateSnapshotMultiplexor()
        {
            // The DocumentNodeSnapshotMultiplexor property casts NodeInternals.SnapshotMultiplexor
            // back to this type. That cast depends on this factory producing the document variant.
            return new DocumentNodeSnapshotMultiplexor(this);
        }

        internal void ForEachDocumentView(System.Action action)
        {
            // Uses the session-wide view manager from SessionOverrides, not anything stored on
            // this node, so the same views are visited whatever node the call is made on.
            var views = SessionOverrides.CurrentOverrides.DocumentViewManager;
            views.ForEachDocumentView(action);
        }

        private bool IsDescendantOf(DocumentNode node)
        {
            // The walk starts at the owner, so a node is not its own descendant. For example, with
            // A owning B and B owning C, C.IsDescendantOf(A) checks B, then A, and returns true,
            // while A.IsDescendantOf(A) returns false. Non-document owners such as property nodes
            // are stepped through as well.
            var owner = this.NodeInternals.Owner;
            while (owner != null)
            {
                if (owner == node)
                {
                    return true;
                }
                owner = owner.Owner;
            }
            return false;
        }

        void IDocumentNode.InvalidateRuntimeNodes(PropertyName propertyName, DocumentViewKey documentViewKey, InvalidationLevel invalidationLevel, InvalidationReason invalidationReason)
        {
            // The explicit interface member forwards to the private method. The same pattern
            // recurs throughout this class, keeping the lifecycle operations off the public
            // surface of DocumentNode.
            this.InvalidateRuntimeNodes(propertyName, documentViewKey, invalidationLevel, invalidationReason);
        }

        private void InvalidateRuntimeNodes(PropertyName propertyName, DocumentViewKey documentViewKey, InvalidationLevel invalidationLevel, InvalidationReason invalidationReason)
        {
            var multiplexor = this.DocumentNodeSnapshotMultiplexor;
            // Fires invalidation triggers for the property and view key through this node's
            // multiplexor. EnqueueEventAndFireInvalidationTriggers_OBSOLETE_DO_NOT_USE makes the
            // same call with false and the change's trace instead of true and null.
            multiplexor.FireRuntimePropertyValueInvalidationTriggers(propertyName, documentViewKey, invalidationLevel, invalidationReason, true, null);
        }

        /// <summary>
        /// Throws an exception if this node is not attached to a document.
        /// </summary>
        [ApiVersion("2.0")]
        protected void ValidateAttached()
        {
            // Uses IsAttached, so a Shared node also passes this check.
            if (!this.IsAttached)
            {
                throw ExceptionHelper.InvalidOperation("The node {0} is not attached to a document.", this.GetType().FullName);
            }
        }

        /// <summary>
        /// Gets whether this node is attached to a document (live or snapshot).
        /// </summary>
        [ApiVersion("2.0")]
        public bool IsAttached
        {
            [ApiVersion("2.0")]
            get
            {
                // Only Attached and Shared return true. Snapshot, runtime-attached, configuring,
                // detached and New nodes all return false.
                switch (this.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                    case InternalNodeState.Shared:
                        return true;
                }
                return false;
            }
        }

        internal bool IsSnapshot
        {
            get
            {
                // Covers both plain and shared snapshot copies. Runtime-attached nodes are not
                // snapshots by this test.
                switch (this.InternalNodeState)
                {
                    case InternalNodeState.Snapshot:
                    case InternalNodeState.SharedSnapshot:
                        return true;
                }
                return false;
            }
        }

        internal bool CanBeModified
        {
            get
            {
                // InternalNodeState values act as bit flags here, and MayBeModified is a mask of
                // the states that allow changes. A state sharing any bit with the mask makes the
                // node modifiable.
                return (this.InternalNodeState & InternalNodeStateInvariants.MayBeModified) != 0;
            }
        }

        internal DocumentNodeCopy<T> CopySubtree<T>(PersistenceManager persistenceManager) where T : DocumentNode
        {
            // The overload taking a manager lets callers choose the PersistenceManager explicitly.
            // The overload without one resolves it from this node's context.
            Robustness.ValidateArgumentNotNull("persistenceManager", persistenceManager);

            var subtreeNodes = new List<Node>();
            // Every node of the subtree is handed to the pruner, so the serializer can tell
            // references that stay inside the copy from those that leave it. The outside
            // references become holes in the fragment.
            this.ForEachNodeInSubTree(subtreeNodes.Add);
            var pruner = new SubtreePruner(subtreeNodes);
            // The cast to T throws when T does not match this node's runtime type, before anything
            // is serialized.
            var fragment = PersistenceManager.SerializeFragmentForNodeCopy((T)this, pruner, null).First;

            // Re-seed holes with document node id's.
            var commandHistory = this.CommandHistory;
            // Without a command history the holes are left holding their replaced objects, and no
            // ids are recorded.
            if (commandHistory != null)
            {
                foreach (var hole in fragment.GetHoles())
                {
                    var referee = (DocumentNode)hole.ReplacedObject;
                    // Registers the referee under its id unless something is already registered
                    // under that id. After ClearReplacedObject the hole refers to the referee by
                    // id alone, so the registration is what later connects that id back to a node.
                    if (commandHistory.LookupDocumentNode(referee.documentNodeId) == null)
                    {
                        commandHistory.RecordDocumentNodeId(referee.documentNodeId, referee);
                    }

                    hole.ExternalId = referee.documentNodeId;
                    hole.ClearReplacedObject();
                }
            }

            return new DocumentNodeCopy<T>(fragment);
        }

        internal DocumentNodeCopy<T> CopySubtree<T>() where T:DocumentNode
        {
            // Use the persistence manager in the context of this node.
            var persistenceManager = this.Context.GetService<PersistenceManager>();
            // Throws when the node's context offers no PersistenceManager, so copying needs a
            // context that provides one, typically through an attached owner chain.
            Robustness.ValidateServiceAvailable(typeof(PersistenceManager), persistenceManager);

            return this.CopySubtree<T>(persistenceManager);
        }

        /// <summary>
        /// Duplicate a subtree rooted in this node by re-reading and re-building it. The values of the properties of the nodes in the subtree are duplicated, but any relationships to nodes outside the subtree are redirected to null. All nodes in the copy are unattached.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown when this method is called on a node that cannot be attached to a document due to internal constraints.</exception>
        [ApiVersion("2.0")]
        protected T DuplicateSubtree<T>() where T : DocumentNode
        {
            // Passes false for keeping ids. The clone's nodes obtain new ids through
            // SetNewDocumentNodeId in the deserialization constructor, unless the context says ids
            // are deserialized.
            return (T)this.DuplicateSubtreeInternal(false, null);
        }

        /// <summary>
        /// Duplicate a subtree rooted in this node by re-reading and re-building it. The values of the properties of the nodes in the subtree are duplicated, but any relationships to nodes outside the subtree are redirected to null. All nodes in the copy are unattached.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown when this method is called on a node that cannot be attached to a document due to internal constraints.</exception>
        internal T DuplicateSubtree<T>(CloneTransformations transformations) where T : DocumentNode
        {
            return (T)this.DuplicateSubtreeInternal(false, transformations);
        }

        /// <summary>
        /// Passes true, so the copy carries the same document node ids as the original nodes. The
        /// two trees then share identities, which matters for anything that records or looks up
        /// nodes by id.
        /// </summary>
        internal T DuplicateSubtreeKeepDocumentNodeIDs<T>() where T : DocumentNode
        {
            return (T)this.DuplicateSubtreeInternal(true, null);
        }
        
        private DocumentNode DuplicateSubtreeInternal(bool keepDocumentNodeIDsForClone, CloneTransformations transformations)
        {
            // Cloning is allowed from New, Configuring, Attached, Reconfiguring and Shared.
            // Detached, snapshot, frozen and runtime-attached nodes throw.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                    return this.DocumentNodeInternals.Clone(keepDocumentNodeIDsForClone, transformations);
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to call DuplicateSubtree on a node in state '{0}'.", this.InternalNodeState);
            }
        }

        DocumentNode IDocumentNode.Clone(bool keepDocumentNodeIDsForClone, CloneTransformations transformations)
        {
            // The interface path always asks for the Clone target state, which the private method
            // also demands.
            return this.Clone(PersistenceContextState.Clone, keepDocumentNodeIDsForClone, transformations);
        }

        private DocumentNode Clone(PersistenceContextState targetState, bool keepDocumentNodeIDsForClone, CloneTransformations transformations)
        {
            // Any target state other than Clone is rejected up front, so the contexts below are
            // only ever prepared for cloning.
            if (targetState != PersistenceContextState.Clone)
            {
                throw ExceptionHelper.InvalidOperation("A document can only be cloned to states Clone. The state '{0}' is not allowed.", targetState);
            }
            // CloneDict gathers the original-to-clone map and the explicitly clonable objects
            // while NodeInternals.Clone runs. The two fix-up loops below depend on it.
            var cloneDict = new CloneDict(this, transformations);
            var serializationContext = new SerializationContext(null, null, null);
            var deserializationContext = new DeserializationContext((FragmentHoleBinder)null, null);
            // Both contexts share one table of serialized types, so types written by the
            // serialization side are known when the deserialization side reads them back within
            // the same in-memory round trip.
            deserializationContext.ShareSerializedTypesWith(serializationContext);
            deserializationContext.State = targetState;
            serializationContext.State = targetState;
            // The flag travels on the deserialization context. The deserialization constructor
            // asks the context whether ids are deserialized and otherwise calls
            // SetNewDocumentNodeId.
            deserializationContext.KeepDocumentNodeIDsForClone = (targetState == PersistenceContextState.Clone) ? keepDocumentNodeIDsForClone : true;
            var serializationStreamingContext = new StreamingContext(StreamingContextStates.Clone, serializationContext);
            var deserializationStreamingContext = new StreamingContext(StreamingContextStates.Clone, deserializationContext);
            // NodeInternals.Clone serializes and deserializes the subtree using these two
            // contexts. Both are marked StreamingContextStates.Clone, so SerializeProperty and
            // DeserializeProperty take their non-persistence branches and move whole property
            // objects.
            var cloned = NodeInternals.Clone(cloneDict, targetState, serializationStreamingContext, deserializationStreamingContext);

            // Check references.
            foreach (var clonedNode in cloneDict.OriginalToCloneMap.Values)
            {
                // Each clone that is a cross reference is checked for a target inside the cloned
                // subtree, and such targets are redirected to their clones. Example: original
                // property R targets sibling node B; its clone R' initially targets B, the map
                // holds B → B', so R'.Target becomes B'. Targets not found in the map keep
                // whatever the cloning produced.
                var asNodeCrossReference = clonedNode as IUndoableNodeCrossReferenceProperty;
                if (asNodeCrossReference != null)
                {
                    var target = asNodeCrossReference.Target;
                    Node cloneTarget;
                    if (target != null && cloneDict.OriginalToCloneMap.TryGetValue(target, out cloneTarget))
                    {
                        asNodeCrossReference.Target = (DocumentNode)cloneTarget;
                    }
                    // The zombie check sits inside the cross-reference branch, so only cross
                    // references that are also zombie cross references get their ZombieHolder
                    // remapped to the cloned holder.
                    var asZombieCrossReference = clonedNode as IUndoableZombieCrossReference;
                    if (asZombieCrossReference != null)
                    {
                        var zombieHolder = asZombieCrossReference.ZombieHolder;
                        Node cloneZombieHolder;
                        if (zombieHolder != null && cloneDict.OriginalToCloneMap.TryGetValue((Node)zombieHolder, out cloneZombieHolder))
                        {
                            asZombieCrossReference.ZombieHolder = (IZombieHolder)cloneZombieHolder;
                        }
                    }
                }
                // View cross references implement a separate interface and are remapped on their
                // own, by the same map lookup as ordinary cross references.
                var asNodeViewCrossReference = clonedNode as IUndoableCrossReferenceViewProperty;
                if (asNodeViewCrossReference != null)
                {
                    var target = asNodeViewCrossReference.Target;
                    Node cloneTarget;
                    if (target != null && cloneDict.OriginalToCloneMap.TryGetValue((Node)target, out cloneTarget))
                    {
                        asNodeViewCrossReference.Target = (DocumentNode)cloneTarget;
                    }
                }
            }

            // Update stored references to whole nodes not corresponding to cross references.
            foreach (var explicitlyClonable in cloneDict.Clonables)
            {
                // Objects that registered themselves as explicitly clonable fix any other stored
                // node references against the same map, after the cross references above are
                // settled.
                explicitlyClonable.UpdateReferences(cloneDict);
            }

            return (DocumentNode)cloned;
        }

        [DoNotUseOutsideAssembly]
        internal void ImmediateDispose()
        {
            // In New or Configuring the node has not been attached, so there is nothing to detach
            // or dispose.
            if (this.InternalNodeState == InternalNodeState.New ||
                this.InternalNodeState == InternalNodeState.Configuring)
            {
                // Ignored. The document node id assigned in the constructor is not yet registered anywhere.
                return;
            }
            // Detaches as when closing, with no commands recorded and no zombies created. The node
            // internals are then disposed.
            this.DetachSubTreeWhileClosing();
            this.NodeInternals.Dispose();
        }

        internal void AddTransactionCompletingCallback(Executor executor)
        {
            Robustness.ValidateArgumentNotNull("executor", executor);

            if (this.CommandHistory == null)
            {
                // There is no command history, the executor will never be called.
                // So, we must call the executor manually.
                executor();
            }
            else
            {
                // With a command history, the callback is wrapped together with this node and
                // registered on the history, so it runs when the history completes the current
                // transaction rather than now.
                this.CommandHistory.AddTransactionCompletingCallback(new RollbackAgnosticTransactionCompletingCallback(this, executor));
            }
        }

        [Protected]
        internal void EnsureInvariantHolds(PropertyName propertyName)
        {
            var state = this.InternalNodeState;
            // Invariants are only re-established for live nodes (Attached or Shared) and only
            // inside an open transaction. Otherwise the call does nothing.
            if (state == InternalNodeState.Attached || state == InternalNodeState.Shared)
            {
                var info = ThreadTransactionInfo.GetCurrentInfoIfTransactionIsOpen();
                if (info != null)
                {
                    var oldFlag = true;
                    try
                    {
                        // The fail-early checks for runtime and facade properties are switched off
                        // while the invariant keeper runs. The finally block puts back the
                        // previous value even when the keeper throws, so the thread's transaction
                        // info is never left with the checks disabled.
                        oldFlag = info.AreFailEarlyChecksForRuntimeAndFacadePropertiesEnabled;
                        info.AreFailEarlyChecksForRuntimeAndFacadePropertiesEnabled = false;
                        this.NodeInternals.NodeState.GetInternalEventManager().EnsureInvariantHolds(propertyName);
                    }
                    finally
                    {
                        info.AreFailEarlyChecksForRuntimeAndFacadePropertiesEnabled = oldFlag;
                    }
                }
            }
        }

        private void Transaction(string displayName, Executor executor)
        {
            // Both arguments are validated and a pending cancellation is checked before the state
            // dispatch. A cancelled operation therefore throws before the executor runs in any
            // state.
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            Robustness.ValidateArgumentNotNull("executor", executor);

            ProgressService.CurrentProgress.CheckCancel();

            switch (this.InternalNodeState)
            {
                // In New, Configuring and ConfiguringForRuntimeAttach there is no history to
                // record into, so changes made by the executor cannot be undone.
                case InternalNodeState.New:
                case InternalNodeState.Configuring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    // This node is unattached, so we don't need any command history to handle undo and redo.
                    executor.Invoke();
                    break;
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                    // Live and reconfiguring nodes route through the command history, which
                    // records the transaction under the display name.
                    this.CommandHistory.Transaction(displayName, executor);
                    break;
                default:
                    // Detached, snapshot, frozen and runtime-attached nodes reject transactions.
                    throw ExceptionHelper.InvalidOperation("Attempt to execute a transaction on node in state '{0}'.", this.InternalNodeState);
            }
        }

        internal TransactionHandle BeginTransaction()
        {
            ProgressService.CurrentProgress.CheckCancel();
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Configuring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    // Unattached states get a dummy handle, mirroring the direct execution in
                    // Transaction, so callers can use the same begin/end pattern in every allowed
                    // state.
                    return TransactionHandle.CreateDummyHandle();
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                    // This assumes CommandHistory is present in Attached, Reconfiguring and
                    // Shared, as Transaction above does too.
                    return this.CommandHistory.BeginTransaction();
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to execute a transaction on node in state '{0}'.", this.InternalNodeState);
            }
        }

        /// <summary>
        /// Performs modification to the document as an internal transaction. This method can only be called from an internal event handler or during the <see cref="OnConfigure"/> method.
        /// </summary>
        /// <param name="executor">The delegate that executes the transaction.</param>
        [ApiVersion("2.0")]
        protected void InternalTransaction([Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle] Executor executor)
        {
            // The public variant passes false for both NodeInternals flags; the internal overload
            // lets callers choose whether a nested internal transaction is rolled back on an
            // exception.
            this.NodeInternals.InternalTransaction(executor, false, false);
        }

        /// <summary>
        /// Performs modification to the document as an internal transaction.
        /// </summary>
        [Protected]
        internal void InternalTransaction([Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle] Executor executor, bool rollbackNestedInternalTransactionAtException)
        {
            this.NodeInternals.InternalTransaction(executor, rollbackNestedInternalTransactionAtException, false);
        }

        internal TransactionHandle BeginInternalTransaction()
        {
            return this.NodeInternals.BeginInternalTransaction();
        }

        internal TransactionHandle BeginStickyTransaction(Guid guid)
        {
            return this.NodeInternals.BeginStickyTransaction(guid);
        }

        internal void ExecuteReadTransaction(Executor executor)
        {
            // No null check: read transactions require a node that has a command history.
            this.CommandHistory.ReadTransaction(executor);
        }

        internal SnapshotReadValiditySpan ExecuteReadTransactionWithSpan(Executor executor)
        {
            return this.CommandHistory.ReadTransactionWithSpan(executor);
        }

        private void InvisibleTransaction(Executor executor)
        {
            Robustness.ValidateArgumentNotNull("executor", executor);
            var commandHistory = CommandHistory;
            // Without a history the executor simply runs. Nothing is recorded, so there is nothing
            // to hide from the undo list.
            if (commandHistory != null)
            {
                this.CommandHistory.InvisibleTransaction(executor, false);
            }
            else
            {
                executor.Invoke();
            }
        }

        private void StickyTransaction(Guid guid, Executor executor)
        {
            Robustness.ValidateArgumentNotNull("executor", executor);
            var commandHistory = this.CommandHistory;
            // Same fallback as InvisibleTransaction: with no history the guid is ignored and the
            // executor runs directly.
            if (commandHistory != null)
            {
                this.CommandHistory.StickyTransaction(guid, executor);
            }
            else
            {
                executor.Invoke();
            }
        }
        
        [ApiVersion("2.0")]
        AggregatedTransactionHandle ITransactions.BeginAggregatedTransaction()
        {
            // Interface callers get a fixed display name, and the null-history check below still
            // applies.
            return BeginAggregatedTransaction("Anonymous aggregated transaction");
        }

        internal AggregatedTransactionHandle BeginAggregatedTransaction(string displayName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);

            var commandHistory = this.CommandHistory;
            // Unlike InvisibleTransaction and StickyTransaction, there is no direct-execution
            // fallback here. A node without a command history throws.
            if (commandHistory == null)
            {
                throw ExceptionHelper.InvalidOperation("Aggregated transactions can only be begun when a CommandHistory is available.");
            }
            return commandHistory.BeginAggregatedTransaction(displayName, false, null);
        }

        internal IDisposable BeginTransientTransaction()
        {
            var commandHistory = this.CommandHistory;
            if (commandHistory == null)
            {
                throw ExceptionHelper.InvalidOperation("Transient transactions can only be begun when a CommandHistory is available.");
            }
            // The returned handle ends the transient transaction when disposed.
            // TransientTransaction wraps it in a using block, so the transaction ends even when
            // the executor throws.
            return commandHistory.BeginTransientTransaction(this);
        }

        internal void TransientTransaction(Executor executor)
        {
            using (BeginTransientTransaction())
            {
                executor();
            }
        }

        private void ValidateExternalEventSubscriber(Delegate subscriber)
        {
            Robustness.ValidateArgumentNotNull("subscriber", subscriber);
            // A static method or a closure whose target is not a document node has no command
            // history, so it passes. A subscriber node attached to a different history also
            // passes. Only a subscriber under this node's own history is rejected for external
            // events.
            var subscribingNode = subscriber.Target as DocumentNode;
            if (subscribingNode == null)
            {
                // The subscriber target is a pure closure - no constraints on command history imposed.
                return;
            }
            else if (subscribingNode.CommandHistory == null)
            {
                // The subscriber is a node that is not attached to a command history, no constraints on command history imposed.
                return;
            }
            else if (subscribingNode.CommandHistory == CommandHistory)
            {
                throw new ArgumentException(Localization.Format("Subscriber to external must not have the same command history."));
            }
        }

        private void ValidateInternalEventSubscriber(Delegate subscriber)
        {
            Robustness.ValidateArgumentNotNull("subscriber", subscriber);
            var subscribingNode = subscriber.Target as DocumentNode;
            // Internal subscribers must be instance methods of a document node: a static method
            // has a null Target and fails this test. When both histories exist they must be the
            // same one, and the target type must be serializable.
            if (subscribingNode == null)
            {
                throw new ArgumentException(Localization.Format("Event subscriber is not a document node."));
            }
            if (subscribingNode.CommandHistory != null && this.CommandHistory != null && subscribingNode.CommandHistory != this.CommandHistory)
            {
                throw new ArgumentException(Localization.Format("Event subscriber does not have the same command history."));
            }
            if (subscriber.Target != null && !subscriber.Target.GetType().IsSerializable)
            {
                throw new ArgumentException(Localization.Format("Event subscribers to internal events must be serializable. Anonymous functions are not serializable and cannot be used as callbacks for internal events."));
            }
        }

        void IDocumentNode.SetDocumentManagerAsOwner(IDocumentManager documentManager)
        {
            this.SetDocumentManagerAsOwner(documentManager);
        }

        private void SetDocumentManagerAsOwner(IDocumentManager documentManager)
        {
            switch (this.InternalNodeState)
            {
                // A New or Detached document gets the manager added as owner. A Shared one first
                // gives up its current owner, so it ends up owned by the manager alone. Every
                // other state throws.
                case InternalNodeState.New:
                    this.NodeInternals.NodeState.AddOwner(documentManager);
                    break;
                case InternalNodeState.Shared:
                    this.NodeInternals.NodeState.RemoveOwner(this.NodeInternals.Owner);
                    this.NodeInternals.NodeState.AddOwner(documentManager);
                    break;
                case InternalNodeState.Detached:
                    this.NodeInternals.NodeState.AddOwner(documentManager);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create a document manager with a document in state '{0}'", this.InternalNodeState);
            }
        }

        void IDocumentNode.AttachToUndoableNode(UndoableNodeBase undoableNodeBaseToAttachTo)
        {
            this.AttachToUndoableNode(undoableNodeBaseToAttachTo);
        }

        private void AttachToUndoableNode(UndoableNodeBase newOwner)
        {
            // A node created without a state takes its initial state from the new owner's internal
            // state, so a property-less node constructed outside the usual path still has a state
            // before the dispatch below.
            if (this.NodeInternals.NodeState == null)
            {
                this.NodeInternals.InitializeNodeState(newOwner.NodeInternals.InternalNodeState);
            }

            // Lazy undoable values in the subtree are registered with the session's command
            // history evaluator. The session history is used because this subtree may not yet
            // reach a history through its own owners.
            this.ForEachDocumentNodeInSubTree((node) =>
            {
                LazyUndoableValueBase lazyExpr = node as LazyUndoableValueBase;
                if (lazyExpr != null)
                {
                    CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
                    if (commandHistory != null)
                    {
                        commandHistory.LazyUndoableEvaluator.Add(lazyExpr.ValueContainer);
                    }
                }
            });

            var newParentState = newOwner.InternalNodeState;

            // The owner's state decides the path. Live owners record commands through
            // AttachSubTreeWhileExecuting. Reconfiguring owners use
            // AttachSubTreeWhileReconfiguring. Configuring and ConfiguringForRuntimeAttach owners
            // accept only New nodes, add the owner directly without a command, and configure the
            // subtree. A New owner just becomes the owner.
            switch (newParentState)
            {
                case InternalNodeState.Attached:
                case InternalNodeState.Shared:
                    this.AttachSubTreeWhileExecuting(newOwner);
                    break;
                case InternalNodeState.Reconfiguring:
                    this.AttachSubTreeWhileReconfiguring(newOwner);
                    break;
                case InternalNodeState.Configuring:
                    if (this.InternalNodeState != InternalNodeState.New)
                    {
                        throw ExceptionHelper.InvalidOperation("This node is in state '{0}', but the specified new owner is in state '{1}'. Only a 'New' node can have its owner set to an owner in state '{1}'.", this.InternalNodeState, newParentState);
                    }
                    // The owner must be added before Configure, because Configure activates
                    // not-persisted properties at the command history's current generation, and
                    // that history is reached through the owner chain.
                    this.NodeInternals.AddOwner(newOwner);
                    this.Configure();
                    break;
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    if (this.InternalNodeState != InternalNodeState.New)
                    {
                        throw ExceptionHelper.InvalidOperation("This node is in state '{0}', but the specified new owner is in state '{1}'. Only a 'New' node can have its owner set to an owner in state '{1}'.", this.InternalNodeState, newParentState);
                    }
                    this.NodeInternals.AddOwner(newOwner);
                    this.ConfigureForRuntimeAttach();
                    break;
                case InternalNodeState.New:
                    if (this.InternalNodeState != InternalNodeState.New)
                    {
                        throw ExceptionHelper.InvalidOperation("This node is in state '{0}', but the specified new owner is in state 'New'. Only a 'New' node can have its owner set to an owner in state 'New'.", this.InternalNodeState);
                    }
                    this.NodeInternals.AddOwner(newOwner);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("New owner has illegal node state: '{0}'.", newParentState);
            }
        }

        void IDocumentNode.DetachFromUndoableNode(UndoableNodeBase undoableNodeBaseToDetachFrom)
        {
            this.DetachFromUndoableNode(undoableNodeBaseToDetachFrom);
        }

        private void DetachFromUndoableNode(UndoableNodeBase undoableNodeBaseToDetachFrom)
        {
            // A live subtree is detached with recorded commands. A reconfiguring one records a
            // DetachCommand and stays alive for undo. Configuring subtrees are detached and
            // disposed outright. A New node only loses its owner.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.Shared:
                case InternalNodeState.Attached:
                    // Live subtree.
                    this.DetachSubTreeWhileExecuting(undoableNodeBaseToDetachFrom);
                    break;
                case InternalNodeState.Reconfiguring:
                    this.DetachReconfiguringSubtree(undoableNodeBaseToDetachFrom);
                    break;
                case InternalNodeState.Configuring:
                    this.DetachAndDisposeConfiguringSubtree(undoableNodeBaseToDetachFrom);
                    break;
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    this.DetachAndDisposeConfiguringForRuntimeAttachSubtree(undoableNodeBaseToDetachFrom);
                    break;
                case InternalNodeState.New:
                    this.NodeInternals.RemoveOwner(undoableNodeBaseToDetachFrom);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to detach a document node in state: '{0}' from an undoable node.", this.InternalNodeState);
            }
        }

        private void EnqueuedToBeAttachedFromUndo()
        {
            // Used by the Unexecute and Reexecute paths of AttachCommand and DetachCommand, just
            // before the subtree is handed to RestoreContext.AddNodeToAttach for later processing
            // by AttachFromUndo.
            this.NodeInternals.MarkSubtreeAsEnqueuedToBeAttachedOrFrozen();
        }

        void IDocumentNode.EnqueuedToBeAttachedFromUndo()
        {
            this.EnqueuedToBeAttachedFromUndo();
        }

        private static void MarkNodesAndPruneNonOverLappingubTrees(Node subTree, Set<Node> nonOverlappingTrees)
        {
            // Marks every node of a tree as encountered. Reaching a node already encountered means
            // an earlier recorded root lies inside this tree: that root is removed from the set
            // and the walk stops there. Example: with roots listed as [B, A] and B a child of A, B
            // is added and marked first; while A is marked, B is reached again and dropped,
            // leaving {A}.
            switch (subTree.InternalNodeState)
            {
                case InternalNodeState.EnqueuedToBeAttached:
                    if (subTree.NodeInternals.NodeState.AsEnqueuedToBeAttachedNodeState.Encountered)
                    {
                        if (!nonOverlappingTrees.Remove(subTree))
                        {
                            // An already-marked node that is not a recorded root cannot be
                            // explained by nesting of roots, so the walk throws instead of
                            // silently skipping it.
                            throw ExceptionHelper.InvalidOperation("Attempt to remove an overlapping subtree that has not been recorded.");
                        }
                        return;
                    }
                    subTree.NodeInternals.NodeState.AsEnqueuedToBeAttachedNodeState.MarkAsEncountered();
                    break;
                case InternalNodeState.EnqueuedToBeFrozen:
                    if (subTree.NodeInternals.NodeState.AsEnqueuedToBeFrozenNodeState.Encountered)
                    {
                        if (!nonOverlappingTrees.Remove(subTree))
                        {
                            throw ExceptionHelper.InvalidOperation("Attempt to remove an overlapping subtree that has not been recorded.");
                        }
                        return;
                    }
                    subTree.NodeInternals.NodeState.AsEnqueuedToBeFrozenNodeState.MarkAsEncountered();
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
            }
            // Frozen children are included, so enqueued-to-be-frozen nodes inside the tree are
            // marked too.
            subTree.ForEachChild(node => MarkNodesAndPruneNonOverLappingubTrees(node, nonOverlappingTrees), true);
        }

        private static Set<Node> FindNonOverLappingSubtrees(List<Node> treesToPossiblyAttach)
        {
            var nonOverlappingTrees = new Set<Node>();
            foreach (var tree in treesToPossiblyAttach)
            {
                // Roots already encountered during an earlier tree's walk are skipped. Example:
                // with [A, B] and B inside A, marking A also marks B, so B is never added.
                // Together with the pruning inside MarkNodesAndPruneNonOverLappingubTrees, either
                // order yields {A}. Detached roots are skipped, and any other state throws.
                switch (tree.InternalNodeState)
                {
                    case InternalNodeState.EnqueuedToBeAttached:
                    {
                        var notPruned = !tree.NodeInternals.NodeState.AsEnqueuedToBeAttachedNodeState.Encountered;
                        if (notPruned)
                        {
                            nonOverlappingTrees.Add(tree);
                            MarkNodesAndPruneNonOverLappingubTrees(tree, nonOverlappingTrees);
                        }
                        break;
                    }
                    case InternalNodeState.EnqueuedToBeFrozen:
                    {
                        var notPruned = !tree.NodeInternals.NodeState.AsEnqueuedToBeFrozenNodeState.Encountered;
                        if (notPruned)
                        {
                            nonOverlappingTrees.Add(tree);
                            MarkNodesAndPruneNonOverLappingubTrees(tree, nonOverlappingTrees);
                        }
                        break;
                    }
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", tree.InternalNodeState);
                    // This case label comes after default, but C# matches labels independently of
                    // their order, so Detached roots are skipped with continue and do not reach
                    // the throw.
                    case InternalNodeState.Detached:
                        continue;
                }
            }
            return nonOverlappingTrees;
        }

        private static void MarkSubtreeToAttachWithState(Node subTree)
        {
            // Flips enqueued nodes to their final Attached or Frozen state recursively, frozen
            // children included. A node in any other state inside a root's subtree throws, so a
            // whole subtree must have been enqueued together.
            switch (subTree.InternalNodeState)
            {
                case InternalNodeState.EnqueuedToBeAttached:
                    subTree.NodeInternals.NodeState = subTree.NodeInternals.NodeState.AsEnqueuedToBeAttachedNodeState.CreateAttachedNodeState();
                    subTree.ForEachChild(MarkSubtreeToAttachWithState, true);
                    break;
                case InternalNodeState.EnqueuedToBeFrozen:
                    subTree.NodeInternals.NodeState = subTree.NodeInternals.NodeState.AsEnqueuedToBeFrozenNodeState.CreateFrozenNodeState();
                    subTree.ForEachChild(MarkSubtreeToAttachWithState, true);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
            }
        }

        [DoNotUseOutsideAssembly]
        internal static void AttachFromUndo(List<Node> treesToPossiblyAttach, Set<IMutableProperty> changedMutableProperties)
        {
            // Collects changed mutable properties that are already live (Attached, Shared, Frozen
            // or SharedFrozen). Their triggers are reactivated after the subtree phases below.
            // Enqueued and detached ones are skipped, since they are handled as part of the
            // restored subtrees or are not live.
            var attachedMutableProperties = new List<IMutableProperty>();

            foreach (IMutableProperty mutableProperty in changedMutableProperties)
            {
                var mutablePropertyAsNode = (Node)mutableProperty;
                var state = mutablePropertyAsNode.InternalNodeState;
                switch (state)
                {
                    case InternalNodeState.Attached:
                    case InternalNodeState.SharedFrozen:
                    case InternalNodeState.Frozen:
                    case InternalNodeState.Shared:
                        attachedMutableProperties.Add(mutableProperty);
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("MutableProperty added by undo/redo is in unexpected state: {0}", state);
                    case InternalNodeState.EnqueuedToBeAttached:
                    case InternalNodeState.EnqueuedToBeFrozen:
                    case InternalNodeState.Detached:
                        break;
                }
            }

            // The phases below each run over all roots before the next phase starts. A later phase
            // thus sees every restored root already in its final state; for instance, triggers are
            // activated only once all multiplexors and validity spans exist.
            var nonOverlappingSubtrees = FindNonOverLappingSubtrees(treesToPossiblyAttach);
            foreach (Node subTree in nonOverlappingSubtrees)
            {
                MarkSubtreeToAttachWithState(subTree);
            }

            // Only document-node roots record ids, activate not-persisted properties and set up
            // handlers. Other roots, such as an UndoableProperty re-added by
            // NullablePropertyOverrideCommand, take part only in the phases that iterate plain
            // Nodes.
            foreach (DocumentNode subTree in nonOverlappingSubtrees.OfType<DocumentNode>())
            {
                subTree.RecordDocumentNodeIdInSubTree();
            }

            foreach (Node subTree in nonOverlappingSubtrees)
            {
                switch (subTree.InternalNodeState)
                {
                    // Attached roots get their multiplexors. Frozen roots skip this phase, and any
                    // other state throws.
                    case InternalNodeState.Attached:
                        subTree.NodeInternals.CreateSnapshotMultiplexorsInSubTree();
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
                    case InternalNodeState.Frozen:
                        break;
                }
            }

            foreach (Node subTree in nonOverlappingSubtrees)
            {
                switch (subTree.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                        // Validity spans are created only after every root's multiplexors exist.
                        subTree.NodeInternals.CreateValiditySpansInSubTree();
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
                    case InternalNodeState.Frozen:
                        break;
                }
            }

            foreach (DocumentNode subTree in nonOverlappingSubtrees.OfType<DocumentNode>())
            {
                switch (subTree.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                        // Document-node triggers are activated and unfolded before the triggers of
                        // the separately collected live mutable properties.
                        subTree.DocumentNodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
                    case InternalNodeState.Frozen:
                        break;
                }
            }

            foreach (var mutableProperty in attachedMutableProperties)
            {
                // Properties that stayed live during the undo or redo have their triggers
                // reactivated after the restored subtrees' triggers are in place.
                mutableProperty.ActivateAndUnfoldMutablePropertyTriggers();
            }

            foreach (DocumentNode subTree in nonOverlappingSubtrees.OfType<DocumentNode>())
            {
                switch (subTree.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                        // Not-persisted properties are activated after the triggers, using the
                        // current generation of the live history, matching the order in
                        // AttachDocumentFromNew.
                        subTree.ActivateNotPersistedPropertiesInLiveSubTree();
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
                    case InternalNodeState.Frozen:
                        break;
                }
            }

            foreach (Node subTree in nonOverlappingSubtrees)
            {
                // Backwards pointers are added for every root, frozen ones included, before event
                // handlers are set up.
                subTree.NodeInternals.AddBackwardsPointersInSubTree();
            }

            foreach (DocumentNode subTree in nonOverlappingSubtrees.OfType<DocumentNode>())
            {
                switch (subTree.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                        // Event handlers come last and use the undo variant, which sets them up
                        // with setUpByNormalAttach false instead of the true passed on a normal
                        // attach.
                        subTree.SetupInternalEventHandlersInvariantKeepersInitiallyNonDirty();
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Node added by undo/redo is in unexpected state: {0}", subTree.InternalNodeState);
                    case InternalNodeState.Frozen:
                        break;
                }
            }
        }

        private void RecordDocumentNodeIdInSubTree()
        {
            this.ForEachNonFrozenDocumentNodeInSubTree(documentNode =>
            {
                // Each node's own history is used, so every non-frozen document node reached here
                // must have one. An id already registered is left alone, so the first node
                // recorded under an id keeps it.
                var commandHistory = documentNode.CommandHistory;
                if (commandHistory.LookupDocumentNode(documentNode.documentNodeId) == null)
                {
                    commandHistory.RecordDocumentNodeId(documentNode.documentNodeId, documentNode);
                }
            });
        }

        private void Reconfigure()
        {
            // Each non-frozen node must currently be Detached, because the cast to the detached
            // state throws otherwise. The whole subtree becomes Reconfiguring before any
            // reconfigure work starts.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsDetachedNodeState.CreateReconfiguringNodeState());

            this.NodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.AddBackwardsPointersInSubTree();
            this.ActivateNotPersistedPropertiesInLiveSubTree();

            // The subtree reconfiguration runs only after triggers, backwards pointers and
            // not-persisted properties are active, so reconfiguration code can read them.
            this.NodeInternals.ReconfigureSubTree();
        }

        private void AttachFromReconfigured()
        {
            // Every non-frozen node must be Reconfiguring here. After the flip the subtree gets
            // validity spans, registered ids and internal event handlers, in that order.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsReconfiguringNodeState.CreateAttachedNodeState());
            this.NodeInternals.CreateValiditySpansInSubTree();
            this.RecordDocumentNodeIdInSubTree();
            this.SetupInternalEventHandlers();
        }

        private void ReconfigureAndAttachFromDetached()
        {
            // Reattaching a detached subtree always passes through Reconfiguring first, so the
            // subtree is revalidated against its new position before it becomes Attached.
            this.Reconfigure();
            this.AttachFromReconfigured();
        }

        private void SetupInternalEventHandlers()
        {
            // A normal attach passes true; the undo path in AttachFromUndo passes false through
            // SetupInternalEventHandlersInvariantKeepersInitiallyNonDirty.
            this.CommandHistory.SetupInternalEventHandlers(this, true);
        }

        private void SetupInternalEventHandlersInvariantKeepersInitiallyNonDirty()
        {
            this.CommandHistory.SetupInternalEventHandlers(this, false);
        }

        [DoNotUseOutsideAssembly]
        internal void InternalSetupInternalEventHandlers(bool setUpByNormalAttach)
        {
            InternalSetupInternalEventHandlers(this, setUpByNormalAttach);
        }

        private static void InternalSetupInternalEventHandlers(DocumentNode subTree, bool setUpByNormalAttach)
        {
            subTree.ForEachNonFrozenDocumentNodeInSubTree(documentNode =>
            {
                // Every non-frozen document node of the subtree must be Attached, otherwise this
                // throws with the node's type name.
                if (documentNode.InternalNodeState != InternalNodeState.Attached)
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to SetupInternalEventHandlers a node that is in state {0}: '{1}'", documentNode.InternalNodeState, documentNode.GetType().FullName);
                }

                var eventManager = new InternalEventManager(documentNode, setUpByNormalAttach);
                documentNode.DeclareInternalEventHandlers(eventManager);
                // The manager is stored on the node only when the node declared at least one
                // handler, so nodes without handlers carry no manager.
                if (eventManager.HasEventHandlers)
                {
                    eventManager.AttachEventHandlers();
                    documentNode.NodeInternals.NodeState.AsAttachedDocumentNodeState.InternalEventManager = eventManager;
                }

                // External handlers are set up inside DocumentView.Use with a null view, so the
                // setup runs under that view scope rather than whichever view is active.
                DocumentView.Use(null, () => 
                {
                    documentNode.WPS_SetupExternalEventHandlers();
                });
            });
        }

        /// <summary>
        /// Empty hooks that subclasses inside the assembly may override. Setup is called from
        /// InternalSetupInternalEventHandlers and teardown from
        /// TearDownInternalEventHandlersOfThisNode.
        /// </summary>
        internal virtual void WPS_SetupExternalEventHandlers() { }

        internal virtual void WPS_TearDownExternalEventHandlers() { }

        void IDocumentNode.ForEachNotPersistedPropertyInSubTree(Action<INotPersistedProperty> action)
        {
            this.ForEachNotPersistedPropertyInSubTree(action);
        }

        private void ForEachNotPersistedPropertyInSubTree(Action<INotPersistedProperty> action)
        {
            // Visits the not-persisted properties of each non-frozen document node, one node at a
            // time.
            this.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.ForEachNotPersistedProperty(action));
        }

        void IDocumentNode.ForEachNotPersistedProperty(Action<INotPersistedProperty> action)
        {
            this.ForEachNotPersistedProperty(action);
        }
        
        private void ForEachNotPersistedProperty(Action<INotPersistedProperty> action)
        {
            // Not-persisted properties share the node state's child collection with the persisted
            // property nodes, so this filters that collection by interface. The visiting order
            // follows the order in which the children were added.
            this.NodeInternals.NodeState.ForEachChild(delegate(IDocumentNodeChild documentNodeChild)
                                                      {
                                                          var notPersistedProperty = documentNodeChild as INotPersistedProperty;
                                                          if (notPersistedProperty != null)
                                                          {
                                                              action(notPersistedProperty);
                                                          }
                                                      });
        }

        private void AddNotPersistedProperty(INotPersistedProperty notPersistedProperty)
        {
            this.NodeInternals.NodeState.AddChild(notPersistedProperty);
        }

        void IDocumentNode.ForEachRuntimePropertyInSubTree(Action<IRuntimeProperty> action)
        {
            this.ForEachRuntimePropertyInSubTree(action);
        }

        private void ForEachRuntimePropertyInSubTree(Action<IRuntimeProperty> action)
        {
            this.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.ForEachRuntimeProperty(action));
        }

        void IDocumentNode.ForEachRuntimeProperty(Action<IRuntimeProperty> action)
        {
            this.ForEachRuntimeProperty(action);
        }
        
        private void ForEachRuntimeProperty(Action<IRuntimeProperty> action)
        {
            // Same filtering as ForEachNotPersistedProperty, but for runtime properties only.
            this.NodeInternals.NodeState.ForEachChild(delegate(IDocumentNodeChild documentNodeChild)
                                                      {
                                                          var runtimeProperty = documentNodeChild as IRuntimeProperty;
                                                          if (runtimeProperty != null)
                                                          {
                                                              action(runtimeProperty);
                                                          }
                                                      });
        }

        private void ValidatePropertyDuplicates()
        {
            ValidatePropertyDuplicates(this);
        }

        private static void ValidatePropertyDuplicates(DocumentNode subTree)
        {
            subTree.ForEachNonFrozenDocumentNodeInSubTree(documentNode =>
                                                              {
                                                                  var propertyNames = new Set<PropertyName>();
                                                                  // Persisted property nodes, frozen ones included,
                                                                  // are checked against one set per document node. For
                                                                  // example, two UndoableProperty children sharing a
                                                                  // name throw.
                                                                  documentNode.ForEachChild(node =>
                                                                                            {
                                                                                                var undoableNode = node as IUndoableNodeBase;
                                                                                                if (undoableNode != null)
                                                                                                {
                                                                                                    documentNode.ValidatePropertyIsNotDuplicate(propertyNames, undoableNode.PropertyName);
                                                                                                }
                                                                                            }, true);
                                                                  // An event relay or runtime property may take the name of a persisted
                                                                  // property (a public name for a private one): they are checked apart.
                                                                  var notPersistedPropertyNames = new Set<PropertyName>();
                                                                  // Not-persisted properties get a separate set, so a
                                                                  // RuntimeProperty may share a name with an
                                                                  // UndoableProperty without throwing, while two
                                                                  // runtime properties with the same name still throw.
                                                                  documentNode.ForEachNotPersistedProperty(notPersistedProperty => documentNode.ValidatePropertyIsNotDuplicate(notPersistedPropertyNames, notPersistedProperty.PropertyName));
                                                              });
        }

        private void ValidatePropertyIsNotDuplicate(Set<PropertyName> propertyNames, PropertyName property)
        {
            // Properties without a name are skipped, so several of them can coexist on one node.
            if (property == null)
            {
                // Runtime constant without a property name, no possible duplicate.
                return;
            }
            if (propertyNames.Contains(property))
            {
                throw ExceptionHelper.InvalidOperation("Node '{0}' has two properties named '{1}'.", this.GetType().FullName, property.Internals.Name);
            }
            propertyNames.Add(property);
        }

        CompatibilityCallbackCollection IDocumentNode.PropagateResolveCompatibility(CompatibilityItemCollection compatibilityItems, IServiceProvider serviceProvider)
        {
            // A temporary owner relays service lookups to the given provider, so that
            // ResolveCompatibility code in the subtree can reach services before the tree has a
            // real owner.
            var dummyOwner = new ServiceRelayingDocumentNodeOwner(serviceProvider);
            this.NodeInternals.NodeState.AddOwner(dummyOwner);

            var compatibilityCallbacks = new CompatibilityCallbackCollection();
            // Each document node of the subtree adds its callbacks to the shared collection, and
            // the collection is returned after the temporary owner is removed.
            this.ForEachDocumentNodeInSubTree(node => node.ResolveCompatibility(compatibilityItems, compatibilityCallbacks));

            this.NodeInternals.NodeState.RemoveOwner(dummyOwner);

            return compatibilityCallbacks;
        }

        [Protected]
        internal virtual void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
        }

        void IDocumentNode.ConfigureAndRuntimeAttach()
        {
            this.ConfigureAndRuntimeAttach();
        }

        private void ConfigureAndRuntimeAttach()
        {
            // After configuring for runtime attach, the backwards pointers added during
            // configuration are removed again before the subtree becomes runtime-attached. The
            // reason is that runtime-attached nodes ignore backwards-pointer changes, as the Add
            // and Remove methods below show.
            this.ConfigureForRuntimeAttach();
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NodeInternals.RuntimeAttachedFromConfiguredSubTree();
        }

        private void ConfigureForRuntimeAttach()
        {
            // Every non-frozen node must be New. It moves to ConfiguringForRuntimeAttach, which
            // Transaction and BeginTransaction treat as unattached.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsNewNodeState.CreateConfiguringForRuntimeAttachNodeState());

            this.NodeInternals.CreateSnapshotMultiplexorsInSubTree();
            this.NodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.AddBackwardsPointersInSubTree();

            // Unlike Configure, not-persisted properties use a dedicated activation that takes no
            // generation number, so no command history is needed on this path.
            this.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.ActivateForConfigureForRuntimeAttach());

            this.NodeInternals.ConfigureSubTreeForRuntimeAttach();
        }

        private void Configure()
        {
            // Every non-frozen node must be New; the cast throws otherwise. The steps that follow
            // mirror AttachDocumentFromNew, except that validity spans are not created here:
            // ConfigureAndAttachFromNew creates them after the Attached flip.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsNewNodeState.CreateConfiguringNodeState());

            this.NodeInternals.CreateSnapshotMultiplexorsInSubTree();
            this.NodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.AddBackwardsPointersInSubTree();
            // Requires a command history through the owner chain, which is why
            // AttachToUndoableNode adds the owner before calling Configure.
            this.ActivateNotPersistedPropertiesInLiveSubTree();

            this.NodeInternals.ConfigureSubTree();
        }

        private void ActivateNotPersistedPropertiesInLiveSubTree()
        {
            // Reads the current generation of the live command history, so CommandHistory must not
            // be null here.
            var firstGeneration = this.CommandHistory.SnapshotDocumentManager.CurrentGenerationNumber;
            ActivateNotPersistedPropertiesInSubTree(this, firstGeneration);
        }
        
        private static void ActivateNotPersistedPropertiesInSubTree(DocumentNode subTree, int firstGeneration)
        {
            subTree.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.ActivateNotPersistedPropertiesOfThisNode(firstGeneration));
        }

        private void ActivateNotPersistedPropertiesOfThisNode(int firstGeneration)
        {
            this.ForEachNotPersistedProperty(notPersistedProperty => notPersistedProperty.Activate(firstGeneration));
        }

        /// <summary>
        /// Implement this method to perform runtime-checks and transactions on subtrees that will be right-multiplied onto this node.
        /// This method is executed after validation, and is not permitted to introduce document node ids. Use <see cref="OnConfigured"/> if you want to introduce document node ids.
        /// </summary>
        [ApiVersion("2.0")]
        protected virtual void OnConfigure()
        {
        }

        /// <summary>
        /// The interface forwarding lets framework code in other classes invoke the protected hook.
        /// </summary>
        void IDocumentNode.OnConfigure()
        {
            this.OnConfigure();
        }

        /// <summary>
        /// Implement this method to change the node after it has been right-multiplied onto this node.
        /// This method is executed after the final validation, and is permitted to introduce document node ids.
        /// </summary>
        [ApiVersion("2.0")]
        protected virtual void OnConfigured()
        {
        }

        void IDocumentNode.OnConfigured()
        {
            this.OnConfigured();
        }


        /// <summary>
        /// Override this method to re-configure this node when the rest of document is in <see cref="InternalNodeState.Reconfiguring"/> state.
        /// No commands to <see cref="CommandHistory"/> are permitted in this method, since it is supposed
        /// to both produce the correct final state, and validate conditions in both the old and final state.
        /// </summary>
        [ApiVersion("2.0")]
        protected virtual void OnReconfigure()
        {
        }

        void IDocumentNode.OnReconfigure()
        {
            this.OnReconfigure();
        }

        /// <summary>
        /// Implement this method to fix-up the node after it has been reconfigured.
        /// </summary>
        [ApiVersion("2.0")]
        protected virtual void OnReconfigured()
        {
        }

        void IDocumentNode.OnReconfigured()
        {
            this.OnReconfigured();
        }

        void IDocumentNode.ConfigureAndAttachFromNew()
        {
            this.ConfigureAndAttachFromNew();
        }

        private void ConfigureAndAttachFromNew()
        {
            // Only New subtrees can be configured and attached this way; Detached ones take
            // ReconfigureAndAttachFromDetached.
            if (this.InternalNodeState != InternalNodeState.New)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to configure node in state '{0}'", this.InternalNodeState);
            }

            // Duplicate names are checked before any state changes, so a failure here leaves the
            // subtree New.
            this.ValidatePropertyDuplicates();

            // Configuration runs as a progress subtask with an indeterminate formatter, so a long
            // configure shows progress.
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_Configure, new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_Configure, false), () => this.Configure());

            // Configuring → Attached for each non-frozen node; validity spans and internal
            // handlers follow only after the whole subtree is Attached.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsConfiguringNodeState.CreateAttachedNodeState());
            this.NodeInternals.CreateValiditySpansInSubTree();
            this.SetupInternalEventHandlers();
        }

        void IDocumentNode.AttachDocumentView(DocumentView documentView)
        {
            this.AttachDocumentView(documentView);
        }
        
        private void AttachDocumentView(DocumentView documentView)
        {
            // Each non-frozen document node's state is told about the view.
            this.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.DocumentNodeInternals.NodeState.AttachDocumentView(documentView));
        }

        void IDocumentNode.DetachDocumentView(DocumentView documentView)
        {
            this.DeatchDocumentView(documentView);
        }

        private void DeatchDocumentView(DocumentView documentView)
        {
            this.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.DocumentNodeInternals.NodeState.DetachDocumentView(documentView));
        }        

        void IDocumentNode.AttachDocumentFromNew()
        {
            this.AttachDocumentFromNew();
        }

        DocumentNodeSnapshotMultiplexor IDocumentNode.DocumentNodeSnapshotMultiplexor
        {
            get
            {
                return this.DocumentNodeSnapshotMultiplexor;
            }
        }

        private DocumentNodeSnapshotMultiplexor DocumentNodeSnapshotMultiplexor
        {
            get
            {
                // The cast depends on CreateSnapshotMultiplexor producing a
                // DocumentNodeSnapshotMultiplexor for document nodes.
                return (DocumentNodeSnapshotMultiplexor)this.NodeInternals.SnapshotMultiplexor;
            }
        }

        private void AttachDocumentFromNew()
        {
            // Nodes that are to be frozen are marked first, so the New → Attached flip below and
            // the non-frozen walks that follow skip them.
            this.NodeInternals.FindNodesThatShallBeFrozenAndMarkThem();

            // Unlike ConfigureAndAttachFromNew, there is no configure phase and no duplicate check
            // here. Nodes move straight from New to Attached, and validity spans are created
            // before not-persisted properties are activated.
            this.ForEachNonFrozenNodeInSubTree(node => node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsNewNodeState.CreateAttachedNodeState());
            this.NodeInternals.CreateSnapshotMultiplexorsInSubTree();
            this.NodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.CreateValiditySpansInSubTree();
            this.ActivateNotPersistedPropertiesInLiveSubTree();
            this.NodeInternals.AddBackwardsPointersInSubTree();

            this.SetupInternalEventHandlers();
        }

        Set<DocumentNode> IDocumentNode.GetReferringNodes()
        {
            return this.GetReferringNodes();
        }

        internal Set<DocumentNode> GetReferringNodes()
        {
            return this.NodeInternals.NodeState.GetReferringNodes();
        }

        IEnumerable<IUndoableZombieCrossReference<TNode, TZombie>> IDocumentNode.GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>()
        {
            return this.GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>();
        }

        private IEnumerable<IUndoableZombieCrossReference<TNode, TZombie>> GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>()
        {
            // Backward lookups for zombie cross references are allowed only in configuring,
            // enqueued, attached, reconfiguring and shared states. Other states throw with the
            // same message used for adding backwards pointers.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.Configuring:
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Shared:
                    return this.NodeInternals.NodeState.GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>();
                default:
                    throw FailEarlyHelper.InvalidStateError("add backwards pointer", this);
            }
        }

        void IDocumentNode.AddBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference)
        {
            this.AddBackwardsPointerToCrossReference(crossReference);
        }

        private void AddBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference)
        {
            // Every state that undo can affect keeps backwards pointers to cross references.
            // Snapshot and runtime-attached states ignore the request, and unknown states throw.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Configuring:
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.Attached:
                case InternalNodeState.Frozen:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Detached:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Shared:
                    this.NodeInternals.NodeState.AddBackwardsPointerToCrossReference(crossReference);
                    break;
                case InternalNodeState.Snapshot:
                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.SharedSnapshot:
                case InternalNodeState.SharedRuntimeAttached:
                    // Nop, since these nodes are not affected by undo.
                    break;
                default:
                    throw FailEarlyHelper.InvalidStateError("add backwards pointer", this);
            }
        }

        void IDocumentNode.RemoveBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference)
        {
            this.RemoveBackwardsPointerToCrossReference(crossReference);
        }

        private void RemoveBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference)
        {
            // Mirrors AddBackwardsPointerToCrossReference state for state. The type name is passed
            // along for use by the state object.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Configuring:
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.Attached:
                case InternalNodeState.Frozen:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Detached:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Shared:
                    this.NodeInternals.NodeState.RemoveBackwardsPointerToCrossReference(crossReference, GetType().FullName);
                    break;
                case InternalNodeState.Snapshot:
                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.SharedSnapshot:
                case InternalNodeState.SharedRuntimeAttached:
                    // Nop, since these nodes are not affected by undo.
                    break;
                default:
                    throw FailEarlyHelper.InvalidStateError("remove backwards pointer", this);
            }
        }


        void IDocumentNode.ValidateNoBackwardsPointersToCrossReferences()
        {
            this.ValidateNoBackwardsPointersToCrossReferences();
        }
                                          
        private void ValidateNoBackwardsPointersToCrossReferences()
        {
            this.NodeInternals.NodeState.ValidateNoBackwardsPointersToCrossReferences(this.GetType().FullName);
        }
        
        void IDocumentNode.ShareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory)
        {
            this.ShareRuntimeAttachedSubTree(sharedComponentFactory);
        }

        void IDocumentNode.UnshareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory)
        {
            this.UnshareRuntimeAttachedSubTree(sharedComponentFactory);
        }

        private void DetachAndDisposeConfiguringSubtree(IDocumentNodeOwner ownerToDetachFrom)
        {
            // A configuring subtree has no recorded commands to undo, so it is detached and
            // disposed immediately without a DetachCommand. Backwards pointers are removed and
            // cross references notified before the owner link is cut.
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NotifyCrossReferencesThatSubTreeIsGoingToDetach();

            this.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidated(false));

            this.NodeInternals.RemoveOwner(ownerToDetachFrom);
            this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
            this.NodeInternals.Dispose();
        }

        private void DetachAndDisposeConfiguringForRuntimeAttachSubtree(IDocumentNodeOwner ownerToDetachFrom)
        {
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NotifyCrossReferencesThatSubTreeIsGoingToDetach();
            // Uses the runtime-attach variant of the notification for not-persisted properties.
            // Otherwise the steps match DetachAndDisposeConfiguringSubtree.
            this.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach());
            this.NodeInternals.RemoveOwner(ownerToDetachFrom);
            this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
            this.NodeInternals.Dispose();
        }

        private void DetachReconfiguringSubtree(IDocumentNodeOwner ownerToDetachFrom)
        {
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NotifyCrossReferencesThatSubTreeIsGoingToDetach();
            this.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidated(false));
            // Unlike the configuring case, a DetachCommand is executed, making the command the
            // subtree's owner. The subtree is not disposed, so undo can put it back.
            this.NodeInternals.ExecuteCommand(new DetachCommand(this, ownerToDetachFrom));
            this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
        }

        private void NotifyReferencedZombieHoldersThatRefererIsGoingToDetach()
        {
            NotifyReferencedZombieHoldersThatRefererIsGoingToDetach(this);
        }

        private static void NotifyReferencedZombieHoldersThatRefererIsGoingToDetach(DocumentNode subTree)
        {
            // Visits every node of the subtree, frozen ones included. Each zombie cross reference
            // that holds a zombie holder asks that holder to remove itself from its owner if
            // nothing references it anymore.
            subTree.ForEachNodeInSubTree<Node>(node =>
                                               {
                                                   var referer = node as IUndoableZombieCrossReference;
                                                   if (referer != null && referer.ZombieHolder != null)
                                                   {
                                                       referer.ZombieHolder.RemoveFromOwnerIfNotReferenced();
                                                   }
                                               });
        }

        private void NotifyCrossReferencesThatSubTreeIsGoingToDetach()
        {
            NotifyCrossReferencesThatSubTreeIsGoingToDetach(this);
        }

        private static void NotifyCrossReferencesThatSubTreeIsGoingToDetach(DocumentNode subTree)
        {
            // Each non-frozen document node's state notifies the cross references pointing at it.
            subTree.ForEachNonFrozenDocumentNodeInSubTree(documentNode => documentNode.NodeInternals.NodeState.NotifyCrossReferencesThatNodeIsGoingToDetach(documentNode));
        }

        private void AttachSubTreeWhileExecuting(UndoableNodeBase newOwner)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                    {
                        // The AttachCommand runs first, so the owner is in place before
                        // configuration reaches for the history. IsAttachedCommand then records
                        // the IsAttached change, and finally zombie references stored in the new
                        // owner are matched back to the nodes of this subtree.
                        newOwner.NodeInternals.ExecuteCommand(new AttachCommand(this, newOwner));
                        this.ConfigureAndAttachFromNew();
                        newOwner.NodeInternals.ExecuteCommand(new IsAttachedCommand(this));
                        this.RestoreMatchingZombieReferencesToNodesInSubTree(newOwner);
                        break;
                    }
                case InternalNodeState.Detached:
                    {
                        // A detached node can only be moved when it is the root of its detached
                        // subtree, which is when its owner is the DetachCommand that detached it.
                        // Example: removing X from one collection makes X's DetachCommand its
                        // owner; inserting X elsewhere removes that owner, then executes an
                        // AttachCommand for the new one.
                        var ownerDetachInfo = this.NodeInternals.Owner as DetachCommand;
                        if (ownerDetachInfo == null)
                        {
                            throw ExceptionHelper.InvalidOperation("Attempt to move a detached node which is not at the root of a detached sub tree.");
                        }
                        this.NodeInternals.RemoveOwner(ownerDetachInfo);
                        newOwner.NodeInternals.ExecuteCommand(new AttachCommand(this, newOwner));
                        this.ReconfigureAndAttachFromDetached();
                        newOwner.NodeInternals.ExecuteCommand(new IsAttachedCommand(this));
                        this.RestoreMatchingZombieReferencesToNodesInSubTree(newOwner);
                        break;
                    }
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to attach a subtree in state '{0}'.", this.InternalNodeState);
            }
        }

        private void CreateZombieReferencesToNodesInSubTree(IDocumentNodeOwner ownerToDetachFrom)
        {
            // Zombies are created only when the owner being left is a zombie collection; otherwise
            // nothing is done.
            var ownerZombieCollection = ownerToDetachFrom as IUndoableZombieCollection;
            if (ownerZombieCollection != null)
            {
                CreateZombieReferencesToNodesInZombieCollection(this, ownerZombieCollection);
            }
        }

        /// <summary>
        /// For a document node, its subtree may hold at most one nested zombie collection with
        /// zombies; a second one throws. The owning collection creates zombie references for the
        /// document, told whether nested zombies exist, and nested zombies are moved to the new
        /// holder. Returns whether a holder was created. Non-document nodes pass the call on to
        /// their children.
        /// </summary>
        private static bool CreateZombieReferencesToNodesInZombieCollection(Node node, IUndoableZombieCollection owningZombieCollection)
        {
            var document = node as DocumentNode;
            if (document != null)
            {
                IUndoableZombieCollection childZombieCollection = null;
                document.ForEachNonFrozenChild(childNode =>
                                               {
                                                   var collection = CreateZombieReferencesToNodesInSubTree(childNode);
                                                   if (collection != null)
                                                   {
                                                       if (childZombieCollection == null)
                                                       {
                                                           childZombieCollection = collection;
                                                       }
                                                       else
                                                       {
                                                           throw ExceptionHelper.InvalidOperation("Multiple zombie collections found in sub-tree.");
                                                       }
                                                   }
                                               });
                IZombieHolder zombieHolder = null;
                if (childZombieCollection != null)
                {
                    zombieHolder = owningZombieCollection.CreateZombieReferences(document, true);
                    childZombieCollection.TransferZombiesToAncestorHolder(zombieHolder);
                }
                else
                {
                    zombieHolder = owningZombieCollection.CreateZombieReferences(document, false);
                }
                return zombieHolder != null;
            }
            else
            {
                var anyZombiesInSubTree = false;
                // Passing false skips frozen children, and the |= keeps the flag true once any
                // child reports a holder.
                node.ForEachChild(childNode => anyZombiesInSubTree |= CreateZombieReferencesToNodesInZombieCollection(childNode, owningZombieCollection), false);
                return anyZombiesInSubTree;
            }
        }

        /// <summary>
        /// Finds the single zombie collection in a subtree that holds zombies. Document nodes
        /// search their non-frozen children, throwing if two children report one. A zombie
        /// collection first creates zombies for its items and returns itself when any exist or it
        /// already holds zombie items. Nodes of other kinds return null without looking at their
        /// children.
        /// </summary>
        private static IUndoableZombieCollection CreateZombieReferencesToNodesInSubTree(Node node)
        {
            var document = node as DocumentNode;
            if (document != null)
            {
                IUndoableZombieCollection childZombieCollection = null;
                document.ForEachNonFrozenChild(childNode =>
                                               {
                                                   var collection = CreateZombieReferencesToNodesInSubTree(childNode);
                                                   if (collection != null)
                                                   {
                                                       if (childZombieCollection == null)
                                                       {
                                                           childZombieCollection = collection;
                                                       }
                                                       else
                                                       {
                                                           throw ExceptionHelper.InvalidOperation("Multiple zombie collections found in sub-tree.");
                                                       }
                                                   }
                                               });
                return childZombieCollection;
            }
            else
            {
                var zombieCollection = node as IUndoableZombieCollection;
                if (zombieCollection != null)
                {
                    var anyZombiesInSubTree = false;
                    node.ForEachChild(childNode => anyZombiesInSubTree |= CreateZombieReferencesToNodesInZombieCollection(childNode, zombieCollection), false);
                    return (anyZombiesInSubTree || zombieCollection.HasItemsInZombieState()) ? zombieCollection : null;
                }
                return null;
            }
        }

        [DoNotUseOutsideAssembly]
        internal void RestoreMatchingZombieReferencesToNodesInSubTree(UndoableNodeBase newOwner)
        {
            // Restoration happens only when attaching into a zombie collection. The collection
            // returns a matching holder and a command for this node, or a null holder.
            var ownerZombieCollection = newOwner as IUndoableZombieCollection;
            if (ownerZombieCollection != null)
            {
                UndoableCommandBase command;
                var ownerZombieHolder = ownerZombieCollection.RestoreMatchingZombieReferences(this, out command);
                if (ownerZombieHolder != null)
                {
                    if (ownerZombieHolder.HasNestedZombies())
                    {
                        // Nested zombies are pushed down into the subtree's own zombie collections
                        // before the restoring command is executed.
                        RestoreMatchingZombieReferencesToNodesInSubTree(this, ownerZombieHolder);
                    }
                    NodeInternals.ExecuteCommand(command);
                }
            }
        }

        private static void RestoreMatchingZombieReferencesToNodesInSubTree(Node node, IZombieHolder ancestorZombieHolder)
        {
            var document = node as DocumentNode;
            if (document != null)
            {
                // Document nodes pass the holder down to their non-frozen children. Zombie
                // collections take their share of the ancestor holder, then restore zombie
                // references for their items. Other nodes are left untouched.
                document.ForEachNonFrozenChild(childNode => RestoreMatchingZombieReferencesToNodesInSubTree(childNode, ancestorZombieHolder));
            }
            else
            {
                var zombieCollection = node as IUndoableZombieCollection;
                if (zombieCollection != null)
                {
                    zombieCollection.AcceptZombiesFromAncestorHolder(ancestorZombieHolder);
                    node.ForEachChild(childNode => RestoreMatchingZombieReferencesToNodesInZombieCollection(childNode, zombieCollection), false);
                }
            }
        }

        private static void RestoreMatchingZombieReferencesToNodesInZombieCollection(Node node, IUndoableZombieCollection owningZombieCollection)
        {
            var document = node as DocumentNode;
            if (document != null)
            {
                UndoableCommandBase command;
                // Each document node under a zombie collection is matched against that collection.
                // A match restores nested zombies first, then executes the collection's command on
                // the node. Non-document nodes are searched through for document nodes.
                var zombieHolder = owningZombieCollection.RestoreMatchingZombieReferences(document, out command);
                if (zombieHolder != null)
                {
                    if (zombieHolder.HasNestedZombies())
                    {
                        RestoreMatchingZombieReferencesToNodesInSubTree(document, zombieHolder);
                    }
                    node.NodeInternals.ExecuteCommand(command);
                }
            }
            else
            {
                node.ForEachChild(childNode => RestoreMatchingZombieReferencesToNodesInZombieCollection(childNode, owningZombieCollection), false);
            }
        }

        private void AttachSubTreeWhileReconfiguring(UndoableNodeBase newOwner)
        {
            switch (this.InternalNodeState)
            {
                // When the new owner is Reconfiguring, a New subtree is configured, then moved
                // from Configuring to Reconfiguring and marked visited, so it joins the
                // reconfiguration already in progress. A Detached subtree is reconfigured from
                // Detached directly. Both paths record an AttachCommand first.
                case InternalNodeState.New:
                {
                    newOwner.NodeInternals.ExecuteCommand(new AttachCommand(this, newOwner));
                    this.Configure();
                    this.ForEachNonFrozenNodeInSubTree(node =>
                                                       {
                                                           node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsConfiguringNodeState.CreateReconfiguringNodeState();
                                                           node.NodeInternals.NodeState.AsReconfiguringNodeState.MarkAsVisited();
                                                       });
                    break;
                }
                case InternalNodeState.Detached:
                {
                    newOwner.NodeInternals.ExecuteCommand(new AttachCommand(this, newOwner));
                    this.Reconfigure();
                    break;
                }
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to attach a subtree in state '{0}'.", this.InternalNodeState);
            }
        }

        private void DetachSubTreeWhileExecuting(IDocumentNodeOwner ownerToDetachFrom)
        {
            // Triggers are folded and backwards pointers removed first. Then zombie holders
            // referenced from the subtree are released, zombie references are created in the owner
            // being left, and cross references to the subtree are notified. Handlers are torn down
            // before the DetachCommand makes the command the owner. IsAttachedCommand records the
            // change, and the subtree is marked Detached last.
            this.NodeInternals.InactivateAndFoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NotifyReferencedZombieHoldersThatRefererIsGoingToDetach();
            this.CreateZombieReferencesToNodesInSubTree(ownerToDetachFrom);
            this.NotifyCrossReferencesThatSubTreeIsGoingToDetach();
            this.NodeInternals.TeardownInternalEventHandlersInSubTree();
            this.NodeInternals.ExecuteCommand(new DetachCommand(this, ownerToDetachFrom));
            this.NodeInternals.ExecuteCommand(new IsAttachedCommand(this));
            this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
        }

        private void DetachSubtreeDuringUndoRedo(RestoreContext restoreContext)
        {
            // During undo or redo the history is replaying, so no commands are executed here.
            // Attached or enqueued subtrees skip nodes still enqueued for attach while folding
            // triggers and removing pointers. Configuring or reconfiguring subtrees release their
            // not-persisted values directly.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.Attached:
                    this.NodeInternals.InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(restoreContext);
                    this.NodeInternals.RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached();
                    this.NodeInternals.TeardownInternalEventHandlersInSubTree();
                    this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
                    break;
                case InternalNodeState.Configuring:
                case InternalNodeState.Reconfiguring:
                    this.NodeInternals.RemoveBackwardsPointersInSubTree();
                    this.ForEachNotPersistedPropertyInSubTree(notPersistedProperty =>
                                                              {
                                                                  notPersistedProperty.OnAncestorDetachedOrInvalidated(false);
                                                                  notPersistedProperty.ReleaseValueManager();
                                                              });
                    this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
                    break;
                default:
                    throw FailEarlyHelper.InvalidStateError("detach subtree during undo/redo", this);
            }
        }

        private void DetachSubTreeWhileClosing()
        {
            // Closing follows the live detach steps without zombies and without commands, since
            // the document is going away.
            this.NodeInternals.InactivateAndFoldMutablePropertyTriggersInSubTree();
            this.NodeInternals.RemoveBackwardsPointersInSubTree();
            this.NotifyCrossReferencesThatSubTreeIsGoingToDetach();
            this.NodeInternals.TeardownInternalEventHandlersInSubTree();
            this.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
        }

        void IDocumentNode.TearDownInternalEventHandlersOfThisNode()
        {
            this.TearDownInternalEventHandlersOfThisNode();
        }

        private void TearDownInternalEventHandlersOfThisNode()
        {
            // Teardown order: node event handlers, external handlers, then not-persisted
            // properties, whose value managers are released. Finally the node's id is removed from
            // the command history registry.
            this.NodeInternals.NodeState.TearDownEventHandlers();
            this.WPS_TearDownExternalEventHandlers();
            this.ForEachNotPersistedProperty(notPersistedProperty =>
                                             {
                                                 notPersistedProperty.OnAncestorDetachedOrInvalidated(false);
                                                 notPersistedProperty.ReleaseValueManager();
                                             });
            if (this.documentNodeId != Guid.Empty)
            {
                this.CommandHistory.RemoveDocumentNodeId(this.documentNodeId);
            }
        }

        /// <summary>
        /// Sealing this override stops subclasses from changing the step, while the behaviour stays
        /// that of the base class.
        /// </summary>
        internal sealed override void MarkSubtreeIncludingFrozenNodesAsDetachedCore()
        {
            base.MarkSubtreeIncludingFrozenNodesAsDetachedCore();
        }

        [DoNotUseOutsideAssembly]
        internal sealed override void ForEachChild(Action<Node> action, bool includeFrozen)
        {
            // Only managed children of the node state are visited. When includeFrozen is false,
            // both Frozen and SharedFrozen children are skipped, and the rest are visited in the
            // state's order.
            this.NodeInternals.NodeState.ForEachManagedChild(child =>
                                                             {
                                                                 if (includeFrozen || (child.InternalNodeState != InternalNodeState.Frozen && child.InternalNodeState != InternalNodeState.SharedFrozen))
                                                                 {
                                                                     action(child);
                                                                 }
                                                             });
        }

        private void ForEachNonFrozenChild(Action<Node> action)
        {
            // A thin wrapper used by the zombie walks, which ignore frozen parts of the tree.
            this.ForEachChild(action, false);
        }

        void IDocumentNode.ForEachDocumentNodeInSubTree(Action<DocumentNode> action)
        {
            this.ForEachDocumentNodeInSubTree(action);
        }
                                
        private void ForEachDocumentNodeInSubTree(Action<DocumentNode> action)
        {
            // Visits the whole subtree, frozen nodes included, and passes on only the nodes that
            // are DocumentNodes.
            this.ForEachNodeInSubTree<Node>(node =>
                                            {
                                                var asDocument = node as DocumentNode;
                                                if (asDocument != null)
                                                {
                                                    action(asDocument);
                                                }
                                            });
        }

        /// <summary>
        /// Performs the given delegate for every node of the specified type reachable from the
        /// DocumentNode 'this'. Cross references are not followed.
        /// </summary>
        [ApiVersion("14.5.0")]
        public void ForEachNodeInSubTree<TNode>([Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle] Action<TNode> action) where TNode : class
        {
            // The type filter uses as, so TNode may be an interface. Nodes of other types are
            // skipped silently, and the action is invoked during the call.
            this.ForEachNodeInSubTree(node =>
                                      {
                                          var asNode = node as TNode;
                                          if (asNode != null)
                                          {
                                              action(asNode);
                                          }
                                      });
        }

        internal List<TNode> FindNodesInSubTree<TNode>([Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle] Func<TNode, bool> predicate) where TNode : class
        {
            // Collects matches in visiting order; an empty list means no node matched.
            var nodes = new List<TNode>();
            this.ForEachNodeInSubTree<TNode>(node =>
                {
                    if (predicate(node))
                    {
                        nodes.Add(node);
                    }
                });
            return nodes;
        }

        void IDocumentNode.ForEachNonFrozenIDocumentNodeInSubTree(Action<IDocumentNode> action)
        {
            this.ForEachNonFrozenIDocumentNodeInSubTree(action);
        }

        private void ForEachNonFrozenIDocumentNodeInSubTree(Action<IDocumentNode> action)
        {
            // Walks non-frozen nodes and passes on those implementing IDocumentNode.
            this.ForEachNonFrozenNodeInSubTree(node =>
                                               {
                                                   var asDocument = node as IDocumentNode;
                                                   if (asDocument != null)
                                                   {
                                                       action(asDocument);
                                                   }
                                               });
        }

        void IDocumentNode.ForEachNonFrozenDocumentNodeInSubTree(Action<DocumentNode> action)
        {
            this.ForEachNonFrozenDocumentNodeInSubTree(action);
        }

        private void ForEachNonFrozenDocumentNodeInSubTree(Action<DocumentNode> action)
        {
            // Like ForEachDocumentNodeInSubTree, but frozen nodes are left out.
            this.ForEachNonFrozenNodeInSubTree(node =>
                                               {
                                                   var asDocument = node as DocumentNode;
                                                   if (asDocument != null)
                                                   {
                                                       action(asDocument);
                                                   }
                                               });
        }

        IUndoableProperty<T> IDocumentNode.GetUndoableProperty<T>(PropertyName propertyName)
        {
            IUndoableProperty<T> foundUndoableProperty = null;
            // Scans all children, frozen ones included. The last match wins, and null is returned
            // when none matches.
            this.ForEachChild(child =>
            {
                var undoableProperty = child as IUndoableProperty<T>;
                if (undoableProperty != null && undoableProperty.GetPropertyName() == propertyName)
                {
                    foundUndoableProperty = undoableProperty;
                }
            },true);
            return foundUndoableProperty;
        }

        IMutableProperty<T> IDocumentNode.GetMutableProperty<T>(PropertyName propertyName)
        {
            IMutableProperty<T> foundMutableProperty = null;
            this.ForEachChild(child =>
            {
                var mutableProperty = child as IMutableProperty<T>;
                if (mutableProperty != null && mutableProperty.GetPropertyName() == propertyName)
                {
                    foundMutableProperty = mutableProperty;
                }
            }, true);
            return foundMutableProperty;
        }

        IRuntimeProperty IDocumentNode.GetRuntimeProperty(PropertyName propertyName)
        {
            IRuntimeProperty runtimeProperty = null;
            // Only not-persisted properties are searched, compared by Equals. With several matches
            // the last one wins.
            this.ForEachNotPersistedProperty(notPersistedProperty =>
                                             {
                                                 var property = notPersistedProperty as IRuntimeProperty;
                                                 if (property != null && property.PropertyName.Equals(propertyName))
                                                 {
                                                     runtimeProperty = property;
                                                 }
                                             });

            return runtimeProperty;
        }

        IMutablePropertyTriggerHost<T> IDocumentNode.GetMutablePropertyTriggerHost<T>(PropertyName propertyName)
        {
            IMutablePropertyTriggerHost<T> propertyTriggerHost = null;
            // Mutable properties are checked first and not-persisted runtime properties second.
            // When both carry the name, the runtime property's value manager is the host returned.
            this.ForEachChild(child =>
            {
                var mutableProperty = child as IMutableProperty<T>;
                if (mutableProperty != null && mutableProperty.GetPropertyName() == propertyName)
                {
                    propertyTriggerHost = mutableProperty.GetMutablePropertyTriggerHost();
                }
            }, true);
            this.ForEachNotPersistedProperty(notPersistedProperty =>
            {
                var nppTrigger = notPersistedProperty as IRuntimeProperty<T>;
                if (nppTrigger != null && nppTrigger.PropertyName == propertyName)
                {
                    propertyTriggerHost = nppTrigger.ValueManager;
                }                                
            });
            return propertyTriggerHost;
        }

        void IDocumentNode.DisposeDocumentNode()
        {
            this.DisposeDocumentNode();
        }

        private void DisposeDocumentNode()
        {
            // A detached node must have no event triggers left. Cross references are validated in
            // every state.
            if (this.InternalNodeState == InternalNodeState.Detached)
            {
                this.ValidateNoEventTriggers();
            }
            this.NodeInternals.NodeState.ValidateNoCrossReferencesDuringDispose(this);
        }

        private void ValidateCreatePropertyCalledInStateNew()
        {
            // Properties can only be created while the node is New, which is the state during the
            // constructor.
            if (this.InternalNodeState != InternalNodeState.New)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to call CreateProperty on a node in state '{0}'. CreateProperty may only be called in the constructor, when the node is in state New.", this.InternalNodeState);
            }
        }

        /// <summary>
        /// Adds an undoable property to a document node.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the undoable property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        /// <param name="initialValue">Initial value for the property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<T>(PropertyName propertyName, out UndoableProperty<T> field, T initialValue)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            // The new property becomes a child of this node, with this node as its owner, before
            // it is assigned to the caller's field.
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableProperty<T>(initialValue, propertyName));
        }

        /// <summary>
        /// Adds an undoable cross reference property to a document node.
        /// </summary>
        /// <typeparam name="TNode">The type of document node that the cross reference property will reference.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        /// <param name="initialValue">Initial value for the property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<TNode>(PropertyName propertyName, out UndoableCrossReferenceProperty<TNode> field, TNode initialValue) where TNode : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableCrossReferenceProperty<TNode>(initialValue, propertyName));
        }

        /// <summary>
        /// Adds an undoable property to a document node, starting at the default value of its type.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the undoable property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        protected void CreateProperty<T>(PropertyName propertyName, out UndoableProperty<T> field)
        {
            // Starts from default(T), so value types start at zero and reference types at null.
            this.CreateProperty(propertyName, out field, default(T));
        }

        /// <summary>
        /// Adds an undoable cross reference property to a document node, referencing no node at first.
        /// </summary>
        /// <typeparam name="TNode">The type of document node that the cross reference property will reference.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        protected void CreateProperty<TNode>(PropertyName propertyName, out UndoableCrossReferenceProperty<TNode> field) where TNode : DocumentNode
        {
            // Starts with no target node.
            this.CreateProperty(propertyName, out field, null);
        }

        [Protected]
        internal void CreateProperty<TNode>(PropertyName propertyName, out UndoableCrossReferenceViewProperty<TNode> field, TNode initialValue) where TNode : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            // Same creation pattern for the view, zombie, node-copy and highlight variants: a
            // state check, then the child is added and the node set as owner.
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableCrossReferenceViewProperty<TNode>(initialValue, propertyName));
        }

        [Protected]
        internal void CreateProperty<TNode>(PropertyName propertyName, out UndoableViewProperty<TNode> field, TNode initialValue)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableViewProperty<TNode>(initialValue, propertyName));
        }

        [Protected]
        internal void CreateProperty<TNode, TZombie>(PropertyName propertyName, out UndoableZombieCrossReferenceProperty<TNode, TZombie> field, TNode initialValue) where TNode : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableZombieCrossReferenceProperty<TNode, TZombie>(initialValue, propertyName));
        }

        /// <summary>
        /// Adds an undoable node copy to a document node.
        /// </summary>
        /// <typeparam name="T">The type of node to be stored in the undoable node copy.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [Protected]
        internal void CreateProperty<T>(PropertyName propertyName, out UndoableNodeCopy<T> field) where T : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableNodeCopy<T>(propertyName));
        }

        /// <summary>
        /// Adds a highlight property to a document node.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the highlight property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [Protected]
        internal void CreateHighlightProperty<T>(PropertyName propertyName, out HighlightProperty<T> field)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new HighlightProperty<T>(propertyName));
        }

        /// <summary>
        /// Adds an undoable list to a document node.
        /// </summary>
        /// <typeparam name="T">The type of values to be stored in the undoable list.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<T>(PropertyName propertyName, out UndoableList<T> field)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableList<T>(propertyName));
        }

        /// <summary>
        /// Adds an undoable set to a document node.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the undoable set.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<T>(PropertyName propertyName, out UndoableSet<T> field)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableSet<T>(propertyName));
        }

        /// <summary>
        /// Create a cross reference property to a list.
        /// </summary>
        /// <typeparam name="T">The type of document node that hte list can contain a reference to.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [Protected]
        internal void CreateProperty<T>(PropertyName propertyName, out UndoableCrossReferenceList<T> field) where T : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableCrossReferenceList<T>(propertyName));
        }

        /// <summary>
        /// Adds an undoable dictionary to a document node.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys of the undoable dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values of the undoable dictionary.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<TKey, TValue>(PropertyName propertyName, out UndoableDictionary<TKey, TValue> field)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableDictionary<TKey, TValue>(propertyName));
        }

        /// <summary>
        /// Adds an undoable keyed collection to a document node.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys of the undoable keyed collection.</typeparam>
        /// <typeparam name="TNode">The type of the nodes of the undoable keyed collection.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="keyPropertyName">The name used for the original key property in XML serialization of the object</param>
        /// <param name="field">The actual property.</param>
        [ApiVersion("2.0")]
        protected void CreateProperty<TKey, TNode>(PropertyName propertyName, PropertyName keyPropertyName, out UndoableKeyedCollection<TKey, TNode> field) where TNode : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableKeyedCollection<TKey, TNode>(propertyName, keyPropertyName));
        }

        [Protected]
        internal void CreateProperty<TKey, TNode, TZombie>(PropertyName propertyName, PropertyName keyPropertyName, UndoableKeyedZombieCollection<TKey, TNode, TZombie>.ZombieComputer zombieComputer, out UndoableKeyedZombieCollection<TKey, TNode, TZombie> field) where TNode : DocumentNode
        {
            this.ValidateCreatePropertyCalledInStateNew();
            field = this.AddDocumentNodeAsOwnerToNode(new UndoableKeyedZombieCollection<TKey, TNode, TZombie>(propertyName, keyPropertyName, zombieComputer));
        }

        /// <summary>
        /// Adds a read-only property to a document node.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the read-only property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="field">The actual property.</param>
        [ApiVersion("2.0")]
        protected void CreateReadOnlyProperty<T>(PropertyName propertyName, T value, out T field)
        {
            this.ValidateCreatePropertyCalledInStateNew();
            // Only DocumentNode values become children. Other values are just stored in the field,
            // so they are not visited by ForEachChild and are not seen by the duplicate-name
            // check.
            var node = value as DocumentNode;
            if (node != null)
            {
                // The read-only property can be a node itself, in which case it also has to be made a child of this node.
                this.AddDocumentNodeAsOwnerToNode(node);
            }
            field = value;
        }

        private T AddDocumentNodeAsOwnerToNode<T>(T childNode) where T : Node
        {
            // A child created without a state takes this node's current internal state, so it
            // starts in step with its parent.
            if (childNode.NodeInternals.NodeState == null)
            {
                childNode.NodeInternals.InitializeNodeState(this.NodeInternals.InternalNodeState);
            }

            this.NodeInternals.NodeState.AddChild(childNode);
            // The child is added to this node's child list before this node is set as its owner,
            // and the child itself is returned so callers can assign it in one expression.
            childNode.NodeInternals.AddOwner(this);
            return childNode;
        }

        #region Serialization/deserialization related methods

        /// <summary>
        /// A constructor used by the serialization infrastructure when a document node is reconstructed from a document package.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that holds all the data needed to reconstruct the document node object.</param>
        /// <param name="context">The <see cref="StreamingContext"/> value encapsulates the source or destination of the stream information, and any additional information from the caller. The state field of the encapsulated streaming context is used to determine if the object is dearisylized from a document package, from a clone operation or from a terminated undo state.</param>
        [ApiVersion("2.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2229:ImplementSerializationConstructors"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
        protected DocumentNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The streaming context decides whether the stored id is reused. When it is not, a
            // fresh id is generated, giving the deserialized node a new identity.
            if (context.AreDocumentNodeIDsDeserialized(info))
            {
                this.documentNodeId = new Guid(info.GetString(DocumentNode.SerializationKeyDocumentNodeId));
            }
            else
            {
                this.SetNewDocumentNodeId();
            }
        }
        
        /// <summary>
        /// Serializes the data of this document node.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        [ApiVersion("2.0")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The document node id is not serialized for persistence fragments.
            if (!context.IsPersistenceFragmentSerialization())
            {
                // The id is written as its string form, matching the Guid(string) parse in the
                // deserialization constructor.
                info.AddValue(SerializationKeyDocumentNodeId, this.documentNodeId.ToString());
            }
        }

        private static object GetSerializationInfoValue(SerializationInfo info, StreamingContext context, PropertyName propertyName)
        {
            // SerializationInfo offers no try-get, so the entries are scanned linearly. A present
            // entry with a null value returns null; only a missing entry throws.
            var propName = propertyName.Internals.Name;
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == propName)
                {
                    return entry.Value;
                }
            }
            // The failure message lists the serialized type and every stored field with its type,
            // so a missing or renamed property can be diagnosed from the exception alone.
            var serializedType = ((DeserializationContext)context.Context).GetSerializedType(info);
            var exceptionMessageBuilder = new StringBuilder();
            exceptionMessageBuilder.AppendLine(Localization.Format("Cannot find a serialized value for entry '{0}'." + Environment.NewLine, propName));
            BuildSerializationInfoValueExceptionMessage(exceptionMessageBuilder, serializedType, info);
            throw new SerializationException(exceptionMessageBuilder.ToString());
        }

        internal static T GetSerializationInfoValue<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName)
        {
            var val = GetSerializationInfoValue(info, context, propertyName);
            
            // An exact type match returns straight away. Otherwise two conversions are tried
            // before the plain cast.
            if (val is T)
            {
                return (T)val;
            }
            var propType = typeof(T);
            try
            {
                // Handle a serialized Color read as ColorInfo, and a missing FontInfo value.
                if (propType == typeof(ColorInfo) && val is Color)
                {
                    // Example: a property of type ColorInfo stored as a Color is converted with
                    // ColorInfo.FromColor.
                    var color = (Color)val;
                    return (T)(object)ColorInfo.FromColor(color);
                }

                // A FontInfo entry stored as null yields a new FontInfo rather than null.
                if (propType == typeof(FontInfo) && val == null)
                {
                    return (T)(object)new FontInfo();
                }
                // For reference types, a null value passes this cast and is returned as null.
                // Other mismatches throw an InvalidCastException, which is rewrapped below with
                // details.
                return (T)val;
            }
            catch (InvalidCastException e)
            {
                var serializedType = ((DeserializationContext)context.Context).GetSerializedType(info);
                var valTypeName = val != null ? val.GetType().ToString() : "null";
                var exceptionMessageBuilder = new StringBuilder();
                exceptionMessageBuilder.AppendLine(Localization.Format("Cannot convert a serialized value for entry '{0}' from '{1}' to '{2}'." + Environment.NewLine, propertyName.Internals.Name, valTypeName, propType));
                BuildSerializationInfoValueExceptionMessage(exceptionMessageBuilder, serializedType, info);
                throw new SerializationException(exceptionMessageBuilder.ToString(), e);
            }
        }

        internal static KeyValuePair<TKey, TValue>[] GetSerializationInfoArrayOfKeyValuePairs<TKey, TValue>(SerializationInfo info, StreamingContext context, PropertyName propertyName)
        {
            var val = GetSerializationInfoValue(info, context, propertyName);
            // A stored null returns null rather than an empty array.
            if (val == null)
            {
                return null;
            }
            var kvps = val as KeyValuePair<TKey, TValue>[];
            if (kvps != null)
            {
                return kvps;
            }
            try
            {
                // Arrays of another pair type are converted element by element, through reflection
                // on the element type's Key and Value properties. Example: an array of
                // KeyValuePair<string, object> holding boxed ints, read as KeyValuePair<string,
                // int>, casts each key to string and unboxes each value to int.
                var dynArray = val as Array;
                if (dynArray == null)
                {
                    // Anything that is not an array is routed into the same diagnostic path as a
                    // failed element cast.
                    throw new InvalidCastException();
                }
                var elementType = val.GetType().GetElementType();
                if (elementType == null)
                {
                    throw new InvalidCastException();
                }
                var keyProp = elementType.GetProperty("Key");
                var valProp = elementType.GetProperty("Value");
                kvps = new KeyValuePair<TKey, TValue>[dynArray.Length];
                for (var i = 0; i < dynArray.Length; i++)
                {
                    var elem = dynArray.GetValue(i);
                    var key = (TKey)keyProp.GetValue(elem, null);
                    var value = (TValue)valProp.GetValue(elem, null);
                    kvps[i] = new KeyValuePair<TKey, TValue>(key, value);
                }
                return kvps;
            }
            catch (InvalidCastException e)
            {
                var serializedType = ((DeserializationContext)context.Context).GetSerializedType(info);
                var valTypeName = val.GetType().ToString();
                var exceptionMessageBuilder = new StringBuilder();
                exceptionMessageBuilder.AppendLine(Localization.Format("Cannot convert a serialized value for entry '{0}' from '{1}' to '{2}'." + Environment.NewLine, propertyName.Internals.Name, valTypeName, typeof(KeyValuePair<TKey, TValue>[])));
                BuildSerializationInfoValueExceptionMessage(exceptionMessageBuilder, serializedType, info);
                throw new SerializationException(exceptionMessageBuilder.ToString(), e);
            }
        }

        private static void BuildSerializationInfoValueExceptionMessage(StringBuilder messageBuilder, SerializedTypeInfo serializedTypeInfo, SerializationInfo info)
        {
            // Each field is listed as "  name : type". Fields of types not available in the
            // running instance are flagged as unknown, with their recorded type name when there is
            // one.
            messageBuilder.AppendLine("The serialized type is: " + Environment.NewLine + serializedTypeInfo.ToString());
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("The serialized fields are:");
            foreach (SerializationEntry entry in info)
            {
                messageBuilder.Append("  ");
                messageBuilder.Append(entry.Name);
                messageBuilder.Append(" : ");
                if (typeof(UnknownObject).IsAssignableFrom(entry.ObjectType))
                {
                    var objValue = entry.Value as UnknownObject;
                    if (objValue != null)
                    {
                        messageBuilder.Append("(Unknown type, not available in the running instance.) ");
                        messageBuilder.AppendLine(objValue.TypeInfo.FullName);
                    }
                    else
                    {
                        messageBuilder.AppendLine("(Null value of unknown type, not available in the running instance.)");
                    }
                }
                else
                {
                    messageBuilder.AppendLine(entry.ObjectType.FullName);
                }
            }
        }

        /// <summary>
        /// Deserializes an undoable property.
        /// </summary>
        /// <typeparam name="T">The type of the values stored in the property.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableProperty<T> field)
        {
            // For persistence only the raw value is stored, so a new property is built around it.
            // Other contexts store the property object itself; its name is set again from the
            // caller's argument, so the field carries this PropertyName instance.
            if (context.State == StreamingContextStates.Persistence)
            {
                var val = GetSerializationInfoValue<T>(info, context, propertyName);
                field = new UndoableProperty<T>(val, propertyName);
            }
            else
            {
                field = (UndoableProperty<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableProperty<T>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            // The property is attached as a child in both branches.
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, StyledPropertyName<T> propertyName)
        {            
            // Styled properties are written only when overridden. A missing entry means no
            // override, so no child is added and the default applies.
            bool isSerialized = false;
            var name = propertyName.Internals.Name;
            object serVal = null;                       
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    isSerialized = true;
                    serVal = entry.Value;
                    break;
                }
            }

            //styled properties are not by default serialized
            if (!isSerialized)
            {
                return;
            }

            // A black color is not deserialized as an override when the default value is black.
            if (typeof(T) == typeof(ColorInfo) && serVal is Color && ColorInfo.FromColor((Color)serVal) == ColorInfo.Black && (ColorInfo)propertyName.DefaultValueAsObject == ColorInfo.Black)
            {
                // Example: with a black default, a stored black Color creates no override; with a
                // white default, the same stored value becomes an override.
                return;
            }

            // Create nulls for read nodes.
            if (context.IsSnapshotSerialization())
            {
                // In snapshot serialization a null-value marker child is restored as is, keeping
                // the record that the property had no override in that snapshot.
                var nullValue = serVal as NullableUndoablePropertyNullValue;
                if (nullValue != null)
                {
                    this.NodeInternals.NodeState.AddChild(nullValue);
                    return;
                }
            }

            UndoableProperty<T> asUndoableProperty;
            // All other cases fall through to the ordinary deserialization, which reads the entry
            // again and adds an UndoableProperty override child.
            this.DeserializeProperty(info, context, propertyName, out asUndoableProperty);
        }

        /// <summary>
        /// Deserializes an undoable node copy.
        /// </summary>
        /// <typeparam name="T">The type of node to be stored in the undoable node copy.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [Protected]
        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableNodeCopy<T> field) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence stores only the subtree node, which is placed into a fresh node
                // copy; other contexts restore the node copy object itself.
                var val = GetSerializationInfoValue<T>(info, context, propertyName);
                field = new UndoableNodeCopy<T>(propertyName);
                ((IUndoableNodeCopy)field).SubTree = val;
            }
            else
            {
                field = (UndoableNodeCopy<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableNodeCopy<T>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Deserializes a highlight property.
        /// </summary>
        /// <typeparam name="T">The type of value to be stored in the highlight property.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out HighlightProperty<T> field)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // SerializeProperty writes nothing for highlight properties under persistence, so
                // a fresh empty highlight property is created rather than read.
                field = new HighlightProperty<T>(propertyName);
            }
            else
            {
                field = (HighlightProperty<T>)info.GetValue(propertyName.Internals.Name, typeof(HighlightProperty<T>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Deserializes an undoable cross reference property. The property in the serialized form refers to a document node that is defined external to this subtree.
        /// </summary>
        /// <typeparam name="T">The type of document node that hte undoable property can reference.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableCrossReferenceProperty<T> field) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                var val = GetSerializationInfoValue<T>(info, context, propertyName);              
                field = new UndoableCrossReferenceProperty<T>(val, propertyName);
            }
            else
            {
                // Outside persistence the property object comes back whole, and only its name is
                // reset.
                field = (UndoableCrossReferenceProperty<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableCrossReferenceProperty<T>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        [Protected]
        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableCrossReferenceViewProperty<T> field) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                var val = GetSerializationInfoValue<T>(info, context, propertyName);
                field = new UndoableCrossReferenceViewProperty<T>(val, propertyName);
            }
            else
            {
                field = (UndoableCrossReferenceViewProperty<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableCrossReferenceViewProperty<T>));
                // The view variants reach the name through UndoableNodeBaseInternals, unlike the
                // UndoableNodeInternals used for the other property kinds.
                field.UndoableNodeBaseInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        [Protected]
        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableViewProperty<T> field)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                var val = GetSerializationInfoValue<T>(info, context, propertyName);
                field = new UndoableViewProperty<T>(val, propertyName);
            }
            else
            {
                field = (UndoableViewProperty<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableViewProperty<T>));
                field.UndoableNodeBaseInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        [Protected]
        internal void DeserializeProperty<TNode, TZombie>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableZombieCrossReferenceProperty<TNode, TZombie> field) where TNode : DocumentNode
        {
            // The same name serves as both the stored and the new name.
            this.DeserializeProperty(info, context, propertyName, propertyName, out field);
        }

        [Protected]
        internal void DeserializeProperty<TNode, TZombie>(SerializationInfo info, StreamingContext context, PropertyName serializedPropertyName, PropertyName newPropertyName, out UndoableZombieCrossReferenceProperty<TNode, TZombie> field) where TNode : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // The persisted form is applied in a post-deserialization callback, so the
                // reference is resolved after the rest of the object graph has been read. Storing
                // under one name and creating the property under another allows a field to be
                // renamed while its old stored name is still read.
                var persistedZombieCrossReference = GetSerializationInfoValue<PersistedZombieCrossReference<TNode>>(info, context, serializedPropertyName);
                var zRef = new UndoableZombieCrossReferenceProperty<TNode, TZombie>(default(TNode), newPropertyName);
                DeserializationContext.AddPostDeserializationCallback(context, () => zRef.PerformPostDeserializationInitialization(persistedZombieCrossReference));
                field = zRef;
            }
            else
            {
                field = (UndoableZombieCrossReferenceProperty<TNode, TZombie>)info.GetValue(serializedPropertyName.Internals.Name, typeof(UndoableZombieCrossReferenceProperty<TNode, TZombie>));
                field.UndoableNodeInternals.PropertyName = newPropertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        [Protected]
        internal void DeserializePropertyFromValue<TNode, TZombie>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableZombieCrossReferenceProperty<TNode, TZombie> field) where TNode : DocumentNode
        {
            // This overload only handles persisted data that stored a plain node value instead of
            // a persisted zombie reference. Any other context throws.
            if (context.State != StreamingContextStates.Persistence)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to deserialize zombie reference from value when not deserializing from persistence.");
            }
            var node = GetSerializationInfoValue<TNode>(info, context, propertyName);
            field = new UndoableZombieCrossReferenceProperty<TNode, TZombie>(node, propertyName);
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        internal static bool HasSerializedProperty(SerializationInfo info, PropertyName propertyName)
        {
            // A linear scan like GetSerializationInfoValue, used to test for optional entries
            // without triggering its exception.
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == propertyName.Internals.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deserializes a read-only property.
        /// </summary>
        /// <typeparam name="T">The type of value that is stored in the read-only property.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeReadOnlyProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out T field)
        {
            var propertyType = typeof(T);
            // Undoable property types cannot be read as read-only values, because they need the
            // dedicated DeserializeProperty overloads to be owned correctly.
            if (typeof(UndoableNodeBase).IsAssignableFrom(propertyType))
            {
                throw ExceptionHelper.InvalidOperation("Attempt to deserialize mutable node as read-only property. Use Deserialize() method.");
            }
            field = GetSerializationInfoValue<T>(info, context, propertyName);

            // The read-only property can be a node itself, in which case it also has to be made a child of this node.
            var node = field as DocumentNode;
            if (node != null)
            {
                this.AddDocumentNodeAsOwnerToNode(node);
            }
        }

        /// <summary>
        /// Serializes a read-only property.
        /// </summary>
        /// <typeparam name="T">The type of value that is stored in the read-only property.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The value of the read-only property.</param>
        [ApiVersion("2.0")]
        protected void SerializeReadOnlyProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, T value)
        {
            var propertyType = typeof(T);
            // Undoable property types are rejected for the same reason, since writing the value
            // directly would bypass SerializeProperty's per-context handling.
            if (typeof(UndoableNodeBase).IsAssignableFrom(propertyType))
            {
                throw ExceptionHelper.InvalidOperation("Attempt to serialize mutable node as read-only property. Use Serialize() method.");
            }
            // The declared type of T is recorded, not the runtime type of the value.
            info.AddValue(propertyName.Internals.Name, value, propertyType);
        }

        /// <summary>
        /// Deserializes an undoable list.
        /// </summary>
        /// <typeparam name="T">The type of values to be stored in the undoable list.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableList<T> field)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence stores a T[]. The list is created empty and filled in a
                // post-deserialization callback, once the elements' own deserialization is
                // complete.
                var elements = GetSerializationInfoValue<T[]>(info, context, propertyName);
                var collection = new UndoableList<T>(propertyName);
                field = collection;
                DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(elements));
            }
            else
            {
                // Outside persistence the entry may hold either the list object itself or a plain
                // element array. Both are accepted, and anything else throws.
                var serValue = info.GetValue(propertyName.Internals.Name, typeof(object));
                field = serValue as UndoableList<T>;
                if (field != null)
                {
                    field.UndoableNodeInternals.PropertyName = propertyName;
                }
                else
                {
                    var deserializedElements = serValue as T[];
                    if (deserializedElements != null)
                    {
                        var collection = new UndoableList<T>(propertyName);
                        field = collection;
                        DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(deserializedElements));
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Unexpected object when deserializing {0}", typeof(UndoableList<T>).FullName);
                    }
                }
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Deserializes an undoable cross reference list. The elements in the serialized form refer to document nodes that are defined external to this subtree.
        /// </summary>
        /// <typeparam name="T">The type of document node that the collection can contain references to.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [Protected]
        internal void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableCrossReferenceList<T> field) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Same two-form handling as for UndoableList, with cross-reference elements.
                var deserializedElements = GetSerializationInfoValue<T[]>(info, context, propertyName);
                var collection = new UndoableCrossReferenceList<T>(propertyName);
                field = collection;
                DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(deserializedElements));
            }
            else
            {
                var serValue = info.GetValue(propertyName.Internals.Name, typeof(object));
                field = serValue as UndoableCrossReferenceList<T>;
                if (field != null)
                {
                    field.UndoableNodeInternals.PropertyName = propertyName;
                }
                else
                {
                    var deserializedElements = serValue as T[];
                    if (deserializedElements != null)
                    {
                        var collection = new UndoableCrossReferenceList<T>(propertyName);
                        field = collection;
                        DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(deserializedElements));
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Unexpected object when deserializing {0}", typeof(UndoableCrossReferenceList<T>).FullName);
                    }
                }
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Serializes an undoable set.
        /// </summary>
        /// <typeparam name="T">The type of the values to be stored in the undoable set.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="set">The undoable set to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableSet<T> set)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence writes the set as a plain T[] in CopyTo order; other contexts write
                // the set object.
                var elements = new T[set.Count];
                set.CopyTo(elements, 0);
                info.AddValue(set.Name, elements, typeof(T[]));
            }
            else
            {
                info.AddValue(set.Name, set);
            }
        }

        /// <summary>
        /// Deserializes an undoable set.
        /// </summary>
        /// <typeparam name="T">The type of values to be stored in the undoable set.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableSet<T> field)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Elements are read as T[] and handed to the new set after deserialization.
                var elements = GetSerializationInfoValue<T[]>(info, context, propertyName);
                var collection = new UndoableSet<T>(propertyName);
                field = collection;
                DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(elements));
            }
            else
            {
                field = (UndoableSet<T>)info.GetValue(propertyName.Internals.Name, typeof(UndoableSet<T>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Serializes an undoable dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the undoable dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values in the undoable dictionary.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="dictionary">The undoable dictionary to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<TKey, TValue>(SerializationInfo info, StreamingContext context, UndoableDictionary<TKey, TValue> dictionary)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence flattens the dictionary into a KeyValuePair array in enumeration
                // order. GetSerializationInfoArrayOfKeyValuePairs reads it back, converting pair
                // types if needed.
                var kvps = new KeyValuePair<TKey, TValue>[dictionary.Count];
                var i = 0;
                foreach (var kvp in dictionary)
                {
                    kvps[i] = kvp;
                    i++;
                }
                info.AddValue(dictionary.Name, kvps, typeof(KeyValuePair<TKey, TValue>[]));
            }
            else
            {
                info.AddValue(dictionary.Name, dictionary);
            }
        }

        /// <summary>
        /// Deserializes an undoable dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the undoable dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values in the undoable hdictionary.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<TKey, TValue>(SerializationInfo info, StreamingContext context, PropertyName propertyName, out UndoableDictionary<TKey, TValue> field)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // A null entry yields null entries for the initialization callback.
                var entries = GetSerializationInfoArrayOfKeyValuePairs<TKey, TValue>(info, context, propertyName);
                var collection = new UndoableDictionary<TKey, TValue>(propertyName);
                field = collection;
                DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(entries));
            }
            else
            {
                field = (UndoableDictionary<TKey, TValue>)info.GetValue(propertyName.Internals.Name, typeof(UndoableDictionary<TKey, TValue>));
                field.UndoableNodeInternals.PropertyName = propertyName;
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        /// <summary>
        /// Serializes an undoable keyed collection.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the undoable keyed collection.</typeparam>
        /// <typeparam name="TNode">The type of nodes in the undoable keyed collection.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="keyedCollection">The undoable keyed collection to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<TKey, TNode>(SerializationInfo info, StreamingContext context, UndoableKeyedCollection<TKey, TNode> keyedCollection) where TNode : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence writes only the node array. The key property name is supplied again
                // by the deserializing code, not stored.
                var nodes = keyedCollection.ToArray();
                info.AddValue(keyedCollection.Name, nodes, typeof(TNode[]));
            }
            else
            {
                info.AddValue(keyedCollection.Name, keyedCollection);
            }
        }

        /// <summary>
        /// Deserializes an undoable keyed collection.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the undoable keyed collection.</typeparam>
        /// <typeparam name="TNode">The type of nodes in the undoable keyed collection.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="keyPropertyName">The name of the property holding the original key.</param>
        /// <param name="field">The actual deserialized property.</param>
        [ApiVersion("2.0")]
        protected void DeserializeProperty<TKey, TNode>(SerializationInfo info, StreamingContext context, PropertyName propertyName, PropertyName keyPropertyName, out UndoableKeyedCollection<TKey, TNode> field) where TNode : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                var elements = GetSerializationInfoValue<TNode[]>(info, context, propertyName);
                var collection = new UndoableKeyedCollection<TKey, TNode>(propertyName, keyPropertyName);
                field = collection;
                DeserializationContext.AddPostDeserializationCallback(context, () => collection.PerformPostDeserializationInitialization(elements));
            }
            else
            {
                // The key property name is not restored with the object, so it is set again from
                // the caller's argument.
                field = (UndoableKeyedCollection<TKey, TNode>)info.GetValue(propertyName.Internals.Name, typeof(UndoableKeyedCollection<TKey, TNode>));
                field.UndoableNodeInternals.PropertyName = propertyName;
                field.SetKeyPropertyName(keyPropertyName);
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        [Protected]
        internal void SerializeProperty<TKey, TNode, TZombie>(SerializationInfo info, StreamingContext context, UndoableKeyedZombieCollection<TKey, TNode, TZombie> keyedZombieCollection) where TNode : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence stores a PersistedZombieCollection, which carries the items together
                // with their zombie state.
                var persisted = keyedZombieCollection.GetPersistedZombieCollection();
                info.AddValue(keyedZombieCollection.Name, persisted, typeof(PersistedZombieCollection<TNode>));
            }
            else
            {
                info.AddValue(keyedZombieCollection.Name, keyedZombieCollection);
            }
        }

        [Protected]
        internal void DeserializeProperty<TKey, TNode, TZombie>(SerializationInfo info, StreamingContext context, PropertyName propertyName, PropertyName keyPropertyName, UndoableKeyedZombieCollection<TKey, TNode, TZombie>.ZombieComputer zombieComputer, out UndoableKeyedZombieCollection<TKey, TNode, TZombie> field) where TNode : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // The zombie computer is a delegate and is not read from the stream, so it is
                // supplied by the caller in both branches.
                var persistedZombieCollection = GetSerializationInfoValue<PersistedZombieCollection<TNode>>(info, context, propertyName);
                var zCollection = new UndoableKeyedZombieCollection<TKey, TNode, TZombie>(propertyName, keyPropertyName, zombieComputer);
                field = zCollection;
                DeserializationContext.AddPostDeserializationCallback(context, () => zCollection.PerformPostDeserializationInitialization(persistedZombieCollection));
            }
            else
            {
                field = (UndoableKeyedZombieCollection<TKey, TNode, TZombie>)info.GetValue(propertyName.Internals.Name, typeof(UndoableKeyedZombieCollection<TKey, TNode, TZombie>));
                field.UndoableNodeInternals.PropertyName = propertyName;
                field.SetKeyPropertyName(keyPropertyName);
                field.SetZombieComputer(zombieComputer);
            }
            this.AddDocumentNodeAsOwnerToNode(field);
        }

        internal void AddCompatibilityItem(StreamingContext context, string name, object value)
        {
            ((DeserializationContext)context.Context).AddCompatibilityItem(this, name, value);
        }

        /// <summary>
        /// Retrieves the persisted version of the given type within this document node.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="type">The type which persisted version should be retrieved.</param>
        /// <returns>The persisted version of the given type, or the version of the running instance if not found in the document.</returns>
        [ApiVersion("2.0")]
        protected PersistenceVersionAttribute GetPersistedVersion(SerializationInfo info, StreamingContext context, Type type)
        {
            // The context answers with the persisted version, or the running instance's version
            // when the type is not found in the document.
            return context.GetPersistedVersion(info, type);
        }

        /// <summary>
        /// Retrieves the persisted type name of the given type within this document node.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="type">The type which persisted name should be retrieved.</param>
        /// <returns>The persisted type name of the given type, or an empty string if not found in the document.</returns>
        [ApiVersion("2.0")]
        protected string GetPersistedTypeName(SerializationInfo info, StreamingContext context, Type type)
        {
            // A type absent from the document yields an empty name instead of null.
            var typeInfo = ((DeserializationContext)context.Context).GetPersistedType(info, type);
            if (typeInfo == null)
            {
                return string.Empty;
            }

            return typeInfo.FullTypeName;
        }

        /// <summary>
        /// Serializes an undoable property.
        /// </summary>
        /// <typeparam name="T">The type of the values stored in the property.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="property">The value of the the property to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableProperty<T> property)
        {
            // The property's own name becomes the field name.
            SerializeProperty(info, context, property, property.Name);
        }

        [Protected]
        internal static void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableProperty<T> property, string fieldNameOverride)
        {
            // Persistence writes just the value under the declared type T; other contexts write
            // the whole property object.
            if (context.State == StreamingContextStates.Persistence)
            {
                info.AddValue(fieldNameOverride, property.Value, typeof(T));
            }
            else
            {
                info.AddValue(fieldNameOverride, property);
            }
        }

        /// <summary>
        /// Serializes an undoable node copy.
        /// </summary>
        /// <typeparam name="T">The type of node to be stored in the undoable node copy.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="property">The undoable node copy to be serialized.</param>
        [Protected]
        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableNodeCopy<T> property) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Only the subtree node is persisted, matching the node-copy deserializer.
                var val = (T)((IUndoableNodeCopy)property).SubTree;
                info.AddValue(property.Name, val, typeof(T));
            }
            else
            {
                info.AddValue(property.Name, property);
            }
        }

        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, HighlightProperty<T> property)
        {
            // Highlight properties are written only in non-persistence contexts, such as clones
            // and snapshots.
            if (context.State != StreamingContextStates.Persistence)
            {
                // NOTE: Non-durable property. It is not serialized for persistence.
                info.AddValue(property.Name, property);
            }
        }

        /// <summary>
        /// Serializes an undoable cross reference property. The property refers to a node that may be defined external to this subtree.
        /// </summary>
        /// <typeparam name="T">The type of document node that the property can contain references to.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="property">The undoable cross reference property to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableCrossReferenceProperty<T> property) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // The value is wrapped in a NonOwningReference with the declared node type, so
                // persistence records a reference to the target rather than storing it as owned
                // data.
                info.AddValue(property.Name, new NonOwningReference(property.Value, typeof(T)));
            }
            else
            {
                info.AddValue(property.Name, property);
            }
        }

        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableCrossReferenceViewProperty<T> property) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Uses the name from UndoableNodeBaseInternals, matching the view deserializer.
                info.AddValue(property.UndoableNodeBaseInternals.PropertyName.Internals.Name, new NonOwningReference(property.Value, typeof(T)));
            }
            else
            {
                info.AddValue(property.UndoableNodeBaseInternals.PropertyName.Internals.Name, property);
            }
        }

        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableViewProperty<T> property)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                info.AddValue(property.Name, property.Value, typeof(T));
            }
            else
            {
                info.AddValue(property.Name, property);
            }
        }

        [Protected]
        internal void SerializeProperty<TNode, TZombie>(SerializationInfo info, StreamingContext context, UndoableZombieCrossReferenceProperty<TNode, TZombie> property, string fieldNameOverride = null) where TNode : DocumentNode
        {
            // The optional override lets the stored field name differ from the property name,
            // pairing with the two-name zombie deserializer.
            var fieldName = fieldNameOverride ?? property.Name;
            if (context.State == StreamingContextStates.Persistence)
            {
                var persistedZombieCrossReference = property.GetPersistedZombieCrossReference();
                info.AddValue(fieldName, persistedZombieCrossReference, typeof(PersistedZombieCrossReference<TNode>));
            }
            else
            {
                info.AddValue(fieldName, property);
            }
        }

        /// <summary>
        /// Serializes an undoable list.
        /// </summary>
        /// <typeparam name="T">The type of values to be stored in the undoable list.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="list">The undoable list to be serialized.</param>
        [ApiVersion("2.0")]
        protected void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableList<T> list)
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                // Persistence writes the elements as a T[] in list order.
                var elements = list.ToArray();
                info.AddValue(list.Name, elements, typeof(T[]));
            }
            else
            {
                info.AddValue(list.Name, list);
            }
        }

        /// <summary>
        /// Serializes an undoable cross reference list.
        /// </summary>
        /// <typeparam name="T">The type of document nodes that the collection can contain references to.</typeparam>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <param name="list">The undoable cross reference list to be serialized.</param>
        [Protected]
        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableCrossReferenceList<T> list) where T : DocumentNode
        {
            if (context.State == StreamingContextStates.Persistence)
            {
                var elements = list.ToArray();
                // Cross-reference elements are wrapped in a NonOwningReferenceArray rather than
                // written as owned nodes.
                info.AddValue(list.Name, new NonOwningReferenceArray(elements));
            }
            else
            {
                info.AddValue(list.Name, list);
            }
        }

        #endregion

        [ApiVersion("2.0")]
        void ITransactions.ExecuteTransaction(Executor executor)
        {
            // Interface callers get a fixed display name; state dispatch and validation happen in
            // Transaction.
            this.Transaction("Anonymous transaction", executor);
        }

        void ITransactions.ExecuteTransaction2(Action action)
        {
            // The Action overloads wrap the call in an Executor lambda and take the same path as
            // their Executor counterparts.
            this.Transaction("Anonymous transaction", () => action());
        }

        [ApiVersion("2.0")]
        void ITransactions.ExecuteInvisibleTransaction(Executor executor)
        {
            this.InvisibleTransaction(executor);
        }

        void ITransactions.ExecuteInvisibleTransaction2(Action action)
        {
            this.InvisibleTransaction(() => action());
        }

        [ApiVersion("2.0")]
        void ITransactions.ExecuteStickyTransaction(Guid guid, Executor executor)
        {
            this.StickyTransaction(guid, executor);
        }

        void ITransactions.ExecuteStickyTransaction2(Guid guid, Action action)
        {
            this.StickyTransaction(guid, () => action());
        }
        
        [ApiVersion("2.0")]
        public INodeContext Context
        {
            [ApiVersion("2.0")]
            get
            {
                // The node is its own context and transactions object; INodeContext and
                // ITransactions are implemented explicitly, so these properties are how callers
                // reach them.
                return this;
            }
        }

        [ApiVersion("2.0")]
        public ITransactions Transactions
        {
            [ApiVersion("2.0")]
            get
            {
                return this;
            }
        }

        [ApiVersion("2.0")]
        bool INodeContext.IsDescendantOf(DocumentNode node)
        {
            return this.IsDescendantOf(node);
        }

        [ApiVersion("2.0")]
        T INodeContext.GetService<T>()
        {
            // Service lookup goes through the node internals, which search along the owner chain.
            return this.NodeInternals.GetService<T>();
        }

        [ApiVersion("2.0")]
        T INodeContext.GetAncestor<T>()
        {
            return this.NodeInternals.GetAncestor<T>();
        }

        internal void EnqueueEventAndFireInvalidationTriggers_OBSOLETE_DO_NOT_USE(PropertyName propertyName, InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
        {
            // Enqueue events before invalidating to make events executed before invalidation error events.
            this.EnqueueEventForNotPersistedProperty(propertyName, changedProperty.DocumentViewKey, changedProperty.Trace);
            // Fires with false and the change's trace, where InvalidateRuntimeNodes passes true
            // and null.
            this.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(propertyName, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
        }

        [DoNotUseOutsideAssembly]
        internal void EnqueueEventForNotPersistedProperty(PropertyName propertyName, DocumentViewKey documentViewKey, StreamingTriggerTrace streamingTriggerTrace)
        {
            switch (InternalNodeState)
            {
                // Events are queued on the command history for live and runtime-attached nodes.
                // Configuring states queue nothing, and other states throw.
                case InternalNodeState.Attached:
                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.Shared:
                case InternalNodeState.SharedRuntimeAttached:
                    var changedProperty = new ChangedProperty(this, propertyName, documentViewKey, streamingTriggerTrace);
                    CommandHistory.EnqueuePropertyChanged(changedProperty);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to process RuntimeProperty changed in state '{0}'.", InternalNodeState);
                case InternalNodeState.Configuring:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    // No events should be enqueued, but invalidation should happen synchronously.
                    break;
            }
        }
                
        private void CollectInternalEventHandlers(PropertyName propertyName, Dictionary<DocumentNode, List<InternalEventHandlerConnection>> ancestors)
        {
            // Collects handlers registered on this node's own property triggers first, then
            // subtree triggers on this node and its ancestors.
            if (this.HasEventTriggers)
            {
                this.EventTriggers.FireInternalEventPropertyTriggers(propertyName, eventHandler => AddInternalEventHandlerToAncestorDictionary(ancestors, eventHandler));
            }
            this.FireInternalEventSubTreeTriggers(propertyName, ancestors);
        }
        
        private static void AddInternalEventHandlerToAncestorDictionary(Dictionary<DocumentNode, List<InternalEventHandlerConnection>> ancestors, InternalEventHandlerConnection eventHandlerConnection)
        {
            // Starts at the node that hosts the handler and climbs until it reaches a key of the
            // dictionary. The keys are the event source and its ancestors, so the first hit is the
            // nearest common ancestor. Example: with source S under A under Root and host H under
            // B under Root, the keys are {S, A, Root}; the walk goes H, B, Root and files the
            // handler under Root.
            IDocumentNodeOwner ancestorNode = eventHandlerConnection.DocumentNode;

            while (ancestorNode != null)
            {
                var documentNode = ancestorNode as DocumentNode;
                if (documentNode != null)
                {
                    List<InternalEventHandlerConnection> eventHandlers;
                    if (ancestors.TryGetValue(documentNode, out eventHandlers))
                    {
                        // Lists start as null placeholders and are created on first use, so
                        // ancestors without handlers stay null and are skipped when raising.
                        if (eventHandlers == null)
                        {
                            eventHandlers = new List<InternalEventHandlerConnection>();
                            ancestors[documentNode] = eventHandlers;
                        }
                        eventHandlers.Add(eventHandlerConnection);
                        return;
                    }
                }
                ancestorNode = ancestorNode.Owner;
            }
            // No common ancestor means the host does not share a tree with the source.
            throw ExceptionHelper.InvalidOperation("Failed to find common ancestor node of node that generated an event and the node that hosts an event handler.");
        }

        private bool CanBeSourceOfEvents()
        {
            switch (InternalNodeState)
            {
                // Live nodes can always raise events. A runtime-attached node climbs its owners
                // until it finds an IRuntimePropertyValue and uses that value's IsValidInLive.
                // Every other state returns false.
                case InternalNodeState.Attached:
                case InternalNodeState.Shared:
                    return true;

                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.SharedRuntimeAttached:
                    IRuntimePropertyValue value = null;
                    IDocumentNodeOwner owner = this;
                    while (value == null)
                    {
                        owner = owner.Owner;
                        value = owner as IRuntimePropertyValue;
                    }
                    return value.IsValidInLive; 

                default:
                    return false;
            }
        }

        void IDocumentNode.RaiseInternalEventsThatOriginatesFromThisNode(PropertyName propertyName, DocumentViewKey documentViewKey, DocumentView activeDocumentView, StreamingTriggerTrace streamingTriggerTrace)
        {
            this.RaiseInternalEventsThatOriginatesFromThisNode(propertyName, documentViewKey, activeDocumentView, streamingTriggerTrace);
        }

        private void RaiseInternalEventsThatOriginatesFromThisNode(PropertyName propertyName, DocumentViewKey documentViewKey, DocumentView activeDocumentView, StreamingTriggerTrace streamingTriggerTrace)
        {
            if (!this.CanBeSourceOfEvents())
            {
                return;
            }

            var eventHandlers = new Dictionary<DocumentNode, List<InternalEventHandlerConnection>>();

            // The source itself and each document ancestor are registered as keys with null lists
            // before handlers are collected.
            var ancestorNode = this as IDocumentNodeOwner;
            while (ancestorNode != null)
            {
                var ancestorDocument = ancestorNode as DocumentNode;
                if (ancestorDocument != null)
                {
                    eventHandlers.Add(ancestorDocument, null);
                }
                ancestorNode = ancestorNode.Owner;
            }

            this.CollectInternalEventHandlers(propertyName, eventHandlers);

            // Handlers are raised from the source upwards, so those filed under nearer common
            // ancestors run before those under farther ones. Example: a handler filed under S runs
            // before one filed under Root.
            ancestorNode = this;
            while (ancestorNode != null)
            {
                var ancestorDocument = ancestorNode as DocumentNode;
                if (ancestorDocument != null)
                {
                    var eventHandlerList = eventHandlers[ancestorDocument];
                    if (eventHandlerList != null)
                    {
                        foreach (var eventHandler in eventHandlerList)
                        {
                            // The source is checked again before each handler, because a handler
                            // may invalidate it. Once it can no longer raise events, all remaining
                            // handlers are skipped.
                            if (!CanBeSourceOfEvents())
                            {
                                // Can no longer be the source of events probably because the react event handler removed itself and invalidated the expression.
                                // Therefore, stop iterating the remaining event handlers.
                                return;
                            }
                            // Each handler receives this node as the source together with the
                            // property, view key, active view and trace.
                            eventHandler.Raise(this, propertyName, documentViewKey, activeDocumentView, streamingTriggerTrace);
                        }
                    }
                }
                ancestorNode = ancestorNode.Owner;
            }
        }
        
        private void FireInternalEventSubTreeTriggers(PropertyName propertyName, Dictionary<DocumentNode, List<InternalEventHandlerConnection>> ancestors)
        {
            FireInternalEventSubTreeTriggers(this, propertyName, ancestors);
        }

        private static void FireInternalEventSubTreeTriggers(DocumentNode changedNode, PropertyName propertyName, Dictionary<DocumentNode, List<InternalEventHandlerConnection>> ancestors)
        {
            // The walk includes the changed node itself, so its own subtree triggers fire along
            // with those of its ancestors.
            var ancestorNode = changedNode as IDocumentNodeOwner;
            while (ancestorNode != null)
            {
                var ancestorDocument = ancestorNode as DocumentNode;
                if (ancestorDocument != null)
                {
                    if (ancestorDocument.HasEventTriggers)
                    {
                        ancestorDocument.EventTriggers.FireInternalEventSubTreePropertyTriggers(changedNode, propertyName, eventHandlerConnection => AddInternalEventHandlerToAncestorDictionary(ancestors, eventHandlerConnection));
                    }
                }

                ancestorNode = ancestorNode.Owner;
            }
        }

        [DoNotUseOutsideAssembly]
        internal void FireExternalEventTriggers(PropertyName propertyName, DocumentViewKey documentViewKey, List<ExternalEventHandlerConnection> connectionQueue)
        {
            // A node that cannot raise events returns without firing anything.
            if (!this.CanBeSourceOfEvents())
            {
                // May happen if an expression register an external react event handler during invalidation. This is an error so it will be handled, but we will not allow it to drive other events.
                return;
            }

            if (this.HasEventTriggers)
            {
                // Property triggers on this node fire first. Then subtree triggers on this node
                // and each ancestor fire, all into the same connection queue.
                this.EventTriggers.FireExternalEventPropertyTriggers(propertyName, connection => connection.Fire(connectionQueue, documentViewKey, this, propertyName));
            }

            IDocumentNodeOwner ancestorNode = this;
            while (ancestorNode != null)
            {
                var ancestorDocument = ancestorNode as DocumentNode;
                if (ancestorDocument != null && ancestorDocument.HasEventTriggers)
                {
                    ancestorDocument.EventTriggers.FireExternalEventSubTreePropertyTriggers(this, propertyName, connection => connection.Fire(connectionQueue, documentViewKey, this, propertyName));
                }
                ancestorNode = ancestorNode.Owner;
            }
        }
        
        /// <summary>
        /// Create a runtime constant during construction.
        /// </summary>
        /// <typeparam name="T">The result type of the runtime constant.</typeparam>
        /// <param name="field">The runtime constant that has been created.</param>
        /// <param name="factoryMethod">A delegate that computes the result from the other properties of a document view.</param>
        [ApiVersion("2.0")]
        protected void CreateRuntimeConstant<T>(out RuntimeConstant<T> field, PropertyComputer<T> factoryMethod)
        {
            Robustness.ValidateArgumentNotNull("factoryMethod", factoryMethod);

            // Runtime members can be created only in New, Snapshot or Detached. Any other state
            // throws, so nothing is added once a node is configuring, attached or shared.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    var property = new RuntimeConstant<T>(this, factoryMethod);
                    // The constant's inner runtime property is what gets registered as a
                    // not-persisted child, not the wrapper.
                    this.AddNotPersistedProperty(property.RuntimeProperty);
                    field = property;

                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create a runtime constant on a node in state '{0}'. Runtime constants may only be created when a node is constructed.", this.InternalNodeState);
            }
        }
        
        /// <summary>
        /// Create a runtime property during construction.
        /// </summary>
        /// <typeparam name="T">The result type of the runtime property.</typeparam>
        /// <param name="propertyName">The name of the runtime property.</param>
        /// <param name="field">The runtime property that has been created.</param>
        /// <param name="dependencyDeclarer">A delegate that declares dependencies of <paramref name="propertyComputer"/>.</param>
        /// <param name="propertyComputer">A delegate that computes the new value of the runtime property.</param>
        [ApiVersion("2.0")]
        [Obsolete("Use CreateRuntimeProperty<T> with StatelessDependencyDeclarer instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void CreateRuntimeProperty<T>(PropertyName propertyName, out RuntimeProperty<T> field, DependencyDeclarer dependencyDeclarer, PropertyComputer<T> propertyComputer)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    // Adapts the older parameterless delegates to the stateless signature by
                    // ignoring the node argument.
                    var property = new RuntimeProperty<T>(this, propertyName, (node) => dependencyDeclarer(), (node) => propertyComputer());      
                    this.AddNotPersistedProperty(property);
                    field = property;
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create a runtime property on a node in state '{0}'. Runtime properties may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        /// <summary>
        /// Creates a runtime property on the document node.
        /// A runtime property stores a value that can be computed from the state of the document node itself.
        /// </summary>
        /// <typeparam name="T">The result type of the runtime property.</typeparam>
        /// <param name="propertyName">The name of the runtime property.</param>
        /// <param name="field">The resulting runtime property.</param>
        /// <param name="dependencyDeclarer">A delegate that declares dependencies of <paramref name="propertyComputer"/>.</param>
        /// <param name="propertyComputer">A delegate that computes the new value of the runtime property.</param>
        [ApiVersion("2.2.0")]
        protected void CreateRuntimeProperty<T>(PropertyName propertyName, out RuntimeProperty<T> field, StatelessDependencyDeclarer dependencyDeclarer, StatelessPropertyComputer<T> propertyComputer)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    var property = new RuntimeProperty<T>(this, propertyName, dependencyDeclarer, propertyComputer);
                    this.AddNotPersistedProperty(property);
                    field = property;
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create a runtime property on a node in state '{0}'. Runtime properties may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        [Protected]
        internal void CreateAssignableRuntimeProperty<T>(PropertyName propertyName, out AssignableRuntimeProperty<T> field, T initialValue)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    var property = new AssignableRuntimeProperty<T>(this, propertyName, initialValue);
                    this.AddNotPersistedProperty(property);
                    field = property;
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create an assignable runtime property on a node in state '{0}'. Runtime properties may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        [Protected]
        internal void CreateStreamingProperty<T, TNode>(PropertyName propertyName, out StreamingProperty<T, TNode> field, T initialValue, InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StatelessDependencyDeclarer createStreamerDeclarer) where TNode : DocumentNode
        {
            // Uses the default grace period from StreamingPropertyTimeouts.
            this.CreateStreamingProperty(propertyName, out field, initialValue, initializeStreamingQueryDelegate, createStreamerDeclarer, StreamingPropertyTimeouts.Default);
        }

        [Protected]
        internal void CreateStreamingProperty<T, TNode>(PropertyName propertyName, out StreamingProperty<T, TNode> field, T initialValue, InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StatelessDependencyDeclarer createStreamerDeclarer, TimeSpan subscriptionGracePeriod) where TNode : DocumentNode
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    // The cast through object throws InvalidCastException when TNode is not a type
                    // of this node.
                    var property = new StreamingProperty<T, TNode>((TNode)(object)this, propertyName, initialValue, initializeStreamingQueryDelegate, createStreamerDeclarer, subscriptionGracePeriod);
                    this.AddNotPersistedProperty(property);
                    field = property;
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create an assignable runtime property on a node in state '{0}'. Runtime properties may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        [ApiVersion("2.2.0")]
        protected void CreateEventRelay(PropertyName propertyName, StatelessDependencyDeclarer dependencyDeclarer)
        {
            this.CreateEventRelay(propertyName, dependencyDeclarer, EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Creates an event relay that takes the exact events that was raised, and repeat them. The is useful when an event from a collection needs to be relayed through a runtime node that is descendant of the document node to which all event handlers are registered.
        /// </summary>
        /// <param name="propertyName">The name of the event relay.</param>
        /// <param name="dependencyDeclarer">The delegate that declares the collection/object to evaluate for events.</param>
        /// <param name="eventRelayMode">Whether the events shall be relayed only in affected views, or verbatim as raised.</param>
        [ApiVersion("7.5.0")]
        protected void CreateEventRelay(PropertyName propertyName, StatelessDependencyDeclarer dependencyDeclarer, EventRelayMode eventRelayMode)
        {
            // PropagateEventsInAffectedViews selects a ViewEventRelay; any other mode selects a
            // plain EventRelay.
            var propagateInAffectedViews = eventRelayMode == EventRelayMode.PropagateEventsInAffectedViews;
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    if (propagateInAffectedViews)
                    {
                        var eventRelay = new ViewEventRelay(this, propertyName, dependencyDeclarer);
                        this.AddNotPersistedProperty(eventRelay);
                    }
                    else
                    {
                        var eventRelay = new EventRelay(this, propertyName, dependencyDeclarer);
                        this.AddNotPersistedProperty(eventRelay);
                    }
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create an event relay on a node in state '{0}'. Event relays may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        [Protected]
        internal void CreateEventRelay(PropertyName[] propertyNames, StatelessDependencyDeclarer dependencyDeclarer)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    // One relay covers several property names at once, under the same state rule
                    // as the other factories.
                    var eventRelay = new MultipleEventRelay(this, propertyNames, dependencyDeclarer);
                    this.AddNotPersistedProperty(eventRelay);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create an event relay on a node in state '{0}'. Event relays may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        [Protected]
        internal void CreateEventRouter(StatelessEventRouter routeMethod, StatelessDependencyDeclarer dependencyDeclarer)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Detached:
                    // The router is registered as a not-persisted child like the relays and
                    // runtime properties.
                    var eventRouter = new EventRouter(this, routeMethod, dependencyDeclarer);
                    this.AddNotPersistedProperty(eventRouter);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to create an event router on a node in state '{0}'. Event routers may only be created when a node is constructed.", this.InternalNodeState);
            }
        }

        void IDocumentNode.TransferStateToSnapshot(DocumentNode snapshotNode)
        {
            this.TransferStateToSnapshot(snapshotNode);
        }

        private void TransferStateToSnapshot(DocumentNode thisSnapshot)
        {
            // Not-persisted properties are paired by position, so the live node and its snapshot
            // must create them in the same order. Example: live node adds RuntimeProperty P then
            // AssignableRuntimeProperty Q; the snapshot's P' shares P's multiplexor and Q' takes
            // Q's state.
            List<INotPersistedProperty> thisProperties = new List<INotPersistedProperty>();
            this.ForEachNotPersistedProperty(thisProperties.Add);

            List<INotPersistedProperty> snapshotProperties = new List<INotPersistedProperty>();
            thisSnapshot.ForEachNotPersistedProperty(snapshotProperties.Add);

            // Different counts mean the two nodes were built differently, so the transfer stops
            // before any pairing.
            if (thisProperties.Count != snapshotProperties.Count)
            {
                throw ExceptionHelper.InvalidOperation("Inconsistent initialization of node of type '{0}'. The probable cause is that the deserialization constructor of this class and/or one of its base classes do not initialize runtime and facade properties.", this.GetType());
            }

            for (int i = 0; i < thisProperties.Count; i++)
            {
                var runtimeProperty = snapshotProperties[i] as IRuntimeProperty;
                if (runtimeProperty != null)
                {
                    // A position whose kinds differ makes the interface cast on the live property
                    // throw.
                    runtimeProperty.ShareMultiplexorFrom((IRuntimeProperty)thisProperties[i]);
                }

                var assignableRuntimeProperty = snapshotProperties[i] as IAssignableRuntimeProperty;
                if (assignableRuntimeProperty != null)
                {
                    assignableRuntimeProperty.TransferStateToSnapshot((IAssignableRuntimeProperty)thisProperties[i]);
                }

                var streamingProperty = snapshotProperties[i] as IStreamingProperty;
                if (streamingProperty != null)
                {
                    streamingProperty.TransferStateToSnapshot((IStreamingProperty)thisProperties[i]);
                }
            }
        }

        internal IDocumentNode DocumentNodeInternals
        {
            get
            {
                // Returns the node itself typed as IDocumentNode, giving code in this class access
                // to the explicitly implemented lifecycle members.
                return this;
            }
        }
        
        internal static Set<PropertyName> GetPropertyNamesForType(Type nodeType)
        {
            var propertyNames = new Set<PropertyName>();
            // Unions the names declared on the type and on each base type that is still a
            // DocumentNode. Example: for a subclass B of subclass A, the names come from B's and
            // A's nested PropertyNames types plus DocumentNode's own IsAttached.
            for (var type = nodeType; type != null && typeof(DocumentNode).IsAssignableFrom(type); type = type.BaseType)
            {
                propertyNames.AddRange(GetPropertyNamesDeclaredOnType(type));
            }
            return propertyNames;
        }

        internal static Set<PropertyName> GetPropertyNamesDeclaredOnType(Type nodeType)
        {
            var propertyNamesBaseType = typeof(PropertyNames);
            // One lock covers both the cache lookup and the reflection scan, so a type's set is
            // built once even under concurrent calls.
            lock (typeToRelevantPropertyNamesMap)
            {
                Set<PropertyName> relevantPropertyNames = null;
                if (!typeToRelevantPropertyNamesMap.TryGetValue(nodeType, out relevantPropertyNames))
                {
                    relevantPropertyNames = new Set<PropertyName>();
                    // The empty set is cached before it is filled. Non-DocumentNode types
                    // therefore keep an empty cached set.
                    typeToRelevantPropertyNamesMap.Add(nodeType, relevantPropertyNames);

                    if (typeof(DocumentNode).IsAssignableFrom(nodeType))
                    {
                        var nestedTypes = nodeType.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
                        foreach (var nestedType in nestedTypes)
                        {
                            var fixedNestedType = nestedType;
                            if (propertyNamesBaseType.IsAssignableFrom(fixedNestedType))
                            {
                                // A nested PropertyNames type of a generic node class is itself
                                // open generic, so it is closed with the node type's own generic
                                // arguments before its fields are read.
                                if (fixedNestedType.ContainsGenericParameters)
                                {
                                    var typeArguments = nodeType.GetGenericArguments();
                                    fixedNestedType = fixedNestedType.MakeGenericType(typeArguments);
                                }

                                // Only static fields declared directly on the nested type are
                                // read. Names inherited from base PropertyNames classes are
                                // reached through the base-type loop in GetPropertyNamesForType.
                                var nestedFields = fixedNestedType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                                foreach (var nestedField in nestedFields)
                                {
                                    if (typeof(PropertyName).IsAssignableFrom(nestedField.FieldType))
                                    {
                                        relevantPropertyNames.Add((PropertyName)nestedField.GetValue(null));
                                    }
                                }
                            }
                        }
                    }

                }
                return relevantPropertyNames;
            }
        }

        internal static bool ValidatePropertyNames
        {
            get { return validatePropertyNames; }
            // A process-wide switch, read by every call of ValidateProperyNameIsRelevantForNode.
            set { validatePropertyNames = value; }
        }

        [DoNotUseOutsideAssembly]
        internal static void ValidateProperyNameIsRelevantForNode(Type nodeType, params PropertyName[] propertyNames)
        {
            if (!ValidatePropertyNames)
            {
                return;
            }
            var nodeTypePropertyNames = GetPropertyNamesForType(nodeType);
            foreach (var propertyName in propertyNames)
            {
                // Example: passing a name declared only on an unrelated node class throws an
                // ArgumentException naming both the property and the node type.
                if (!nodeTypePropertyNames.Contains(propertyName))
                {
                    throw new ArgumentException(Localization.Format("The PropertyName '{0}' is not relevant for nodes of type '{1}'.", propertyName.Internals.Name, nodeType.FullName));
                }
            }
        }
        #endregion

        /// <summary>
        /// This make this method available for un-migrated code. No feature/usecase of the product shall rely on this method.
        /// </summary>
        internal void ExecuteCommand_HACK_DO_NOT_USE(UndoableCommandBase command)
        {
            // Executes the command directly through the node internals, without the state dispatch
            // that the transaction methods apply.
            this.NodeInternals.ExecuteCommand(command);
        }

        internal Nullable<T> GetNullableProperty<T>(StyledPropertyName<T> propertyName) where T : struct
        {   
            Nullable<T> value = null;
            // Returns the override's value, or null when no override child exists. A null-value
            // marker limits the generations used by the reading runtime property, through its
            // validity span. The return inside the callback only ends that callback, and
            // ForEachChild continues with later children.
            NodeInternals.NodeState.ForEachChild(child =>
                                                     {
                                                         var property = child as UndoableProperty<T>;
                                                         if (property != null && property.UndoableNodeInternals.PropertyName == propertyName)
                                                         {
                                                             value = property.Value;                                                             
                                                             return;
                                                         }

                                                         var nullValue = child as NullableUndoablePropertyNullValue;
                                                         if (nullValue != null && nullValue.PropertyName == propertyName)
                                                         {
                                                             nullValue.ValiditySpan.LimitGenerationsUsedByRuntimeProperty();
                                                         }
                                                     });
            return value;
        }

        internal void SerializeProperty<T>(SerializationInfo info, StreamingContext context, StyledPropertyName<T> propertyName)
        {
            // An override is serialized as an ordinary property. In snapshot serialization a
            // null-value marker is written instead. Without either, nothing is written, which the
            // styled deserializer reads as "use the default".
            var child = GetNullablePropertyOverride(propertyName);
            var asProp = child as UndoableProperty<T>;
            if (asProp != null)
            {
                this.SerializeProperty(info, context, asProp);
                return;
            }
            
            // Create nulls for read nodes.
            if (context.IsSnapshotSerialization())
            {
                var nullValue = child as NullableUndoablePropertyNullValue;
                if (nullValue != null)
                {
                    info.AddValue(propertyName.Internals.Name, nullValue);
                }
            }
        }

        internal void SetNullableProperty<T>(StyledPropertyName<T> propertyName, Nullable<T> value) where T : struct
        {           
            // A value sets the override, while null removes it.
            if (value != null)
            {
                 SetNullablePropertyValue<T>(propertyName, value.Value);
            } 
            else
            {
                 this.ResetNullableProperty(propertyName);
            }
        }

        private void SetNullablePropertyValue<T>(StyledPropertyName<T> propertyName, T value)
        {
            // A struct that reports itself null through INullableStruct counts as a reset, just
            // like passing null.
            var asNullableStruct = value as INullableStruct;
            if (asNullableStruct != null && asNullableStruct.IsNull)
            {
                this.ResetNullableProperty(propertyName);
                return;
            }

            // An existing override is simply assigned. Otherwise the node's state decides how the
            // override child is added.
            var prop = GetNullablePropertyOverride(propertyName) as UndoableProperty<T>;
            if (prop == null)
            {
                switch (this.InternalNodeState)
                {
                    case InternalNodeState.Configuring:
                        // In Configuring or Reconfiguring the new property is added directly,
                        // moved into the parent's state and given a multiplexor, without a
                        // command.
                        prop = this.AddDocumentNodeAsOwnerToNode(new UndoableProperty<T>(value, propertyName));
                        prop.NodeInternals.NodeState = prop.NodeInternals.NodeState.AsNewNodeState.CreateConfiguringNodeState();
                        prop.NodeInternals.SetSnapshotMultiplexor();
                        break;
                    case InternalNodeState.Reconfiguring:
                        prop = this.AddDocumentNodeAsOwnerToNode(new UndoableProperty<T>(value, propertyName));
                        prop.NodeInternals.NodeState = prop.NodeInternals.NodeState.AsNewNodeState.CreateReconfiguringNodeState();
                        prop.NodeInternals.SetSnapshotMultiplexor();
                        break;
                    case InternalNodeState.Attached:
                    case InternalNodeState.Shared:
                        // Live nodes record the change as an undoable override command inside an
                        // internal transaction.
                        NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new NullablePropertyOverrideCommand<T>(this, value, propertyName)));
                        break;
                    case InternalNodeState.New:
                        UndoableProperty<T> asProp;
                        // A New node uses the ordinary constructor-time creation path.
                        this.CreateProperty(propertyName, out asProp, value);
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", this.InternalNodeState);
                }
            }
            else
            {
               prop.Value = value;
            }
        }

        private IDocumentNodeChild GetNullablePropertyOverride<T>(StyledPropertyName<T> propertyName)
        {
            IDocumentNodeChild result = null;
            // Returns either the override property or a null-value marker with this name. A
            // matching property ends its own callback, and a marker on a later child would replace
            // the result.
            NodeInternals.NodeState.ForEachChild(child =>
            {
                var prop = child as UndoableProperty<T>;
                if (prop != null && prop.UndoableNodeInternals.PropertyName == propertyName)
                {
                    result = prop;
                    return;
                }

                var nullProp = child as NullableUndoablePropertyNullValue;
                if (nullProp != null && nullProp.PropertyName == propertyName)
                {
                    result = nullProp;
                }
            });
            return result;
        }

        private void ResetNullableProperty<T>(StyledPropertyName<T> propertyName)
        {
            // Only an existing UndoableProperty override is removed. A marker or no child at all
            // means there is nothing to do.
            var prop = GetNullablePropertyOverride(propertyName) as UndoableProperty<T>;
            if (prop != null)
            {
                switch (this.InternalNodeState)
                {
                    case InternalNodeState.Configuring:
                    case InternalNodeState.Attached:
                    case InternalNodeState.Reconfiguring:
                    case InternalNodeState.Shared:
                        // Removal always goes through the override command inside an internal
                        // transaction, including during Configuring and Reconfiguring.
                        NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new NullablePropertyOverrideCommand<T>(this, propertyName)));
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Attempt to reset a styled property of a node that is in state '{0}'.", this.InternalNodeState);
                }
            }
            // Nop if it's already null.
        }

        /// <summary>
        /// Temporary owner used by PropagateResolveCompatibility. It has no command history and no
        /// owner, forwards service requests to the supplied provider (null when there is none), and
        /// throws when asked for a generation.
        /// </summary>
        private class ServiceRelayingDocumentNodeOwner : IDocumentNodeOwner
        {
            private readonly IServiceProvider serviceProvider;

            public ServiceRelayingDocumentNodeOwner(IServiceProvider serviceProvider)
            {
                this.serviceProvider = serviceProvider;
            }

            public CommandHistory GetCommandHistory()
            {
                return null;
            }

            public int Generation
            {
                get { throw new NotSupportedException(); }
            }

            public IDocumentNodeOwner Owner
            {
                get { return null; }
            }

            public object GetService(Type serviceType)
            {
                if (this.serviceProvider != null)
                {
                    return this.serviceProvider.GetService(serviceType);
                }
                return null;
            }
        }
        
        #region SetOwnerCommands
        
        /// <summary>
        /// Base for the attach and detach commands. While a subtree is detached, the command itself
        /// acts as its owner. Dispose and ForEachOwnedNode act on the subtree only if it is still
        /// Detached and owned by this command, so a subtree that was later reattached is not
        /// disposed.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [Serializable]
        internal abstract class SetOwnerCommand : UndoableCommandBase, IDisposable, IDocumentNodeOwner
        {
            protected DocumentNode subTree;
            protected IDocumentNodeOwner owner;

            protected SetOwnerCommand(DocumentNode subTree, IDocumentNodeOwner owner)
            {
                this.subTree = subTree;
                this.owner = owner;
            }

            public override String DisplayName
            {
                get { return "SetOwner"; }
            }

            protected virtual void Dispose(bool disposing)
            {
                // The subtree is disposed only while it is still detached and owned by this
                // command.
                if (disposing && subTree.InternalNodeState == InternalNodeState.Detached && subTree.NodeInternals.Owner == this)
                {
                    subTree.DocumentNodeInternals.Dispose();
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            #region IDocumentNodeOwner Members

            CommandHistory IDocumentNodeOwner.GetCommandHistory()
            {
                return null;
            }

            int IDocumentNodeOwner.Generation
            {
                get { throw ExceptionHelper.InvalidOperation("Attempt to get generation owned by command."); }
            }

            IDocumentNodeOwner IDocumentNodeOwner.Owner
            {
                get { return null; }
            }

            public object GetService(Type serviceType)
            {
                return null;
            }

            public override void ForEachOwnedNode(Action<Node> action)
            {
                if (subTree.InternalNodeState == InternalNodeState.Detached && subTree.NodeInternals.Owner == this)
                {
                    action(subTree);
                }
            }
            #endregion
           
        }

        /// <summary>
        /// DetachCommand swaps the subtree's owner from the real owner to the command on execution
        /// and on redo, and swaps back on undo.
        /// </summary>
        [Serializable]
        private class DetachCommand : SetOwnerCommand
        {           
            public DetachCommand(DocumentNode subTree, IDocumentNodeOwner owner)
                : base(subTree, owner)
            {
            }

            public override void Execute()
            {
                // After execution the command is the subtree's owner. AttachSubTreeWhileExecuting
                // relies on this to recognise the root of a detached subtree.
                subTree.NodeInternals.RemoveOwner(owner);
                subTree.NodeInternals.AddOwner(this);
            }

            public override void Unexecute(RestoreContext restoreContext)
            {
                // On undo the subtree is owned by this command, or by an AttachCommand if it was
                // later attached elsewhere and that attach has been undone first. Example: detach
                // X (owner D), attach X elsewhere (owner becomes the new parent), undo the attach
                // (owner A), undo the detach: D finds A and removes it.
                var parent = subTree.NodeInternals.Owner;
                if (parent != null)
                {
                    if (parent == this)
                    {
                        subTree.NodeInternals.RemoveOwner(this);
                    }
                    else if (parent is AttachCommand)
                    {
                        subTree.NodeInternals.RemoveOwner(parent);
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Inconsitent ownership of detached subtree.");
                    }
                }
                subTree.NodeInternals.AddOwner(owner);
                // The subtree is restored to its original owner and queued. AttachFromUndo
                // completes the attach later, once all commands of the undo have run.
                subTree.EnqueuedToBeAttachedFromUndo();
                restoreContext.AddNodeToAttach(subTree);
            }

            public override void Reexecute(RestoreContext restoreContext)
            {
                // Redo detaches through the undo/redo path, which executes no new commands, before
                // handing ownership back to this command.
                subTree.DetachSubtreeDuringUndoRedo(restoreContext);
                subTree.NodeInternals.RemoveOwner(owner);
                subTree.NodeInternals.AddOwner(this);
            }
        }

        /// <summary>
        /// AttachCommand mirrors DetachCommand: execution adds the real owner, undo detaches and
        /// makes the command the owner, and redo restores the real owner and queues the subtree for
        /// AttachFromUndo.
        /// </summary>
        [Serializable]
        private class AttachCommand : SetOwnerCommand
        {
            public AttachCommand(DocumentNode subTree, IDocumentNodeOwner owner)
                : base(subTree, owner)
            {
            }

            public override void Execute()
            {
                subTree.NodeInternals.AddOwner(owner);
            }

            public override void Unexecute(RestoreContext restoreContext)
            {
                subTree.DetachSubtreeDuringUndoRedo(restoreContext);
                subTree.NodeInternals.RemoveOwner(owner);
                subTree.NodeInternals.AddOwner(this);
            }

            public override void Reexecute(RestoreContext restoreContext)
            {
                // On redo the subtree is owned by this command, or by a DetachCommand whose detach
                // was redone before.
                var parent = subTree.NodeInternals.Owner;
                if (parent != null)
                {
                    if (parent == this)
                    {
                        subTree.NodeInternals.RemoveOwner(this);
                    }
                    else if (parent is DetachCommand)
                    {
                        subTree.NodeInternals.RemoveOwner(parent);
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Inconsistent ownership of attached subtree.");
                    }
                }

                subTree.NodeInternals.AddOwner(owner);
                subTree.EnqueuedToBeAttachedFromUndo();
                restoreContext.AddNodeToAttach(subTree);
            }
        }

        /// <summary>
        /// A no-op command whose only effect is to report a change of IsAttached on the subtree, so
        /// attach and detach produce a property change notification.
        /// </summary>
        [Serializable]
        private class IsAttachedCommand : UndoableCommandBase
        {
            private DocumentNode subTree;

            public IsAttachedCommand(DocumentNode subTree)
            {
                this.subTree = subTree;
            }

            public override void Execute()
            {
            }

            public override ChangedProperty GetChangedProperty()
            {
                return new ChangedProperty(subTree, PropertyNames.IsAttached);
            }
        }

        #endregion

        /// <summary>
        /// When a validity span is restored, the target's current null-value marker for the
        /// property receives it. If the target has no marker, nothing happens.
        /// </summary>
        private class NullablePropertyValiditySpanRestoreTarget<T> : IValiditySpanRestoreTarget
        {
            private readonly DocumentNode target;
            private readonly StyledPropertyName<T> propertyName;
            public NullablePropertyValiditySpanRestoreTarget(DocumentNode target, StyledPropertyName<T> propertyName)
            {
                this.target = target;
                this.propertyName = propertyName;                
            }

            public void RestoreValiditySpan(ValiditySpan validitySpan)
            {               
                var nullValue = target.GetNullablePropertyOverride(propertyName) as NullableUndoablePropertyNullValue;
                if (nullValue != null)
                {
                    nullValue.ValiditySpan = validitySpan;
                }
            }
        }

        /// <summary>
        /// A single command type both sets and resets a styled override. The undoableProperty field
        /// records which side the command is holding. For set, it holds the new property until
        /// Execute hands it to the target; the later undo takes it back. For reset, it starts empty
        /// and receives the removed property, so undo and redo decide direction by whether the
        /// field is null.
        /// </summary>
        [Serializable]
        private sealed class NullablePropertyOverrideCommand<T> : UndoableCommandBase, IDocumentNodeOwner, IDisposable
        {            
            /// <summary>
            /// Only the id of the styled name is kept. The name is recovered with
            /// StyledPropertyName.GetInstance whenever it is needed.
            /// </summary>
            private readonly int propertyId;
            private readonly DocumentNode target;
            private UndoableProperty<T> undoableProperty;

            public NullablePropertyOverrideCommand(DocumentNode target, T value, StyledPropertyName<T> propertyName)
            {
                this.target = target;
                this.propertyId = propertyName.Id;
                undoableProperty = new UndoableProperty<T>(value, propertyName);
            }

            public NullablePropertyOverrideCommand(DocumentNode target, StyledPropertyName<T> propertyName)
            {
                this.target = target;
                this.propertyId = propertyName.Id;               
                undoableProperty = null;
            }

            public override String DisplayName
            {
                get { return "Set an override of a styled property"; }
            }

            public override string Name
            {
                get { return GetType().FullName; }
            }

            #region IDocumentNodeOwner Members

            int IDocumentNodeOwner.Generation
            {
                get { throw ExceptionHelper.InvalidOperation("Attempt to get generation owned by command."); }
            }

            IDocumentNodeOwner IDocumentNodeOwner.Owner
            {
                get { return null; }
            }            
            
            public override void ForEachOwnedNode(Action<Node> action)
            {
                if (undoableProperty != null && undoableProperty.InternalNodeState == InternalNodeState.Detached && undoableProperty.NodeInternals.Owner == this)
                {
                    action(undoableProperty);
                }
            }

            #endregion

            private ValiditySpan AddNullValueToSnapshots(StyledPropertyName<T> propertyName)
            {         
                ValiditySpan nullValiditySpan;
                ValiditySpan propertyValiditySpan;

                var transientContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
                var currentGenerationNumber = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;

                if (transientContext != null)
                {
                    // In a transient transaction the null marker's span covers all generations,
                    // and it is registered for restoring. The property gets a span tied to the
                    // transient context.
                    nullValiditySpan = new ValiditySpan(0, int.MaxValue);
                    var restoreTarget = new NullablePropertyValiditySpanRestoreTarget<T>(target, propertyName);
                    transientContext.AddValiditySpanToRestore(restoreTarget, nullValiditySpan);
                    var ttContext = transientContext.ThreadSafeTransientTransactionContext;
                    propertyValiditySpan = new TTValiditySpan(currentGenerationNumber, ttContext, currentGenerationNumber);
                }
                else
                {
                    // Otherwise snapshots before the current generation see no override and the
                    // current generation onward sees the property. Example: at generation 10 the
                    // null marker covers 0 to 9 and the property covers 10 to int.MaxValue.
                    nullValiditySpan = new ValiditySpan(0, currentGenerationNumber - 1);
                    propertyValiditySpan = new ValiditySpan(currentGenerationNumber, int.MaxValue);
                }

                target.NodeInternals.SnapshotMultiplexor.AddNullValueToSnapshots(propertyName, nullValiditySpan);

                return propertyValiditySpan;
            }

            #region UndoableCommand Members

            public override void Execute()
            {
                if (undoableProperty != null)
                {
                    // Set path: an existing null marker is closed and replaced, yielding the
                    // property's span. Without a marker, one is added to the snapshots covering
                    // earlier generations.
                    var propertyName = (StyledPropertyName<T>) StyledPropertyName.GetInstance(this.propertyId);

                    ValiditySpan propertyValiditySpan;
                    
                    var nullProperty = target.GetNullablePropertyOverride(propertyName) as NullableUndoablePropertyNullValue;
                    if (nullProperty != null)
                    {                                            
                        var nullValiditySpan = nullProperty.ValiditySpan;
                        propertyValiditySpan = ValiditySpan.CloseAndCreateValiditySpan(new NullablePropertyValiditySpanRestoreTarget<T>(target, propertyName), nullValiditySpan);
                        target.NodeInternals.NodeState.RemoveChild(nullProperty); 
                    }
                    else
                    {
                        propertyValiditySpan = AddNullValueToSnapshots(propertyName);
                    }

                    // The property is added and owned, moved from New to Attached, given
                    // multiplexors, triggers and its validity span. Cached snapshots are then
                    // dropped. Clearing the field afterwards switches the command to "holding
                    // nothing", which Unexecute reads as "remove".
                    target.NodeInternals.NodeState.AddChild(undoableProperty);
                    undoableProperty.NodeInternals.AddOwner(target);
                    undoableProperty.NodeInternals.NodeState = undoableProperty.NodeInternals.NodeState.AsNewNodeState.CreateAttachedNodeState();
                    undoableProperty.NodeInternals.CreateSnapshotMultiplexorsInSubTree();
                    undoableProperty.NodeInternals.ActivateAndUnfoldMutablePropertyTriggersInSubTree();                               
                    undoableProperty.UndoablePropertyInternals.CreateValiditySpanInSubTreeForNullableProperty(propertyValiditySpan);
                    target.NodeInternals.DropSnapshots();
                    undoableProperty = null;
                }
                else
                {   
                    // Reset path: the current override is removed and kept in the field for undo.
                    RemoveOverrideFromTarget();
                }
            }

            public override ChangedProperty GetChangedProperty()
            {
                var propertyName = StyledPropertyName.GetInstance(this.propertyId); 
                return new ChangedProperty(target, propertyName);
            }

            public override void Reexecute(RestoreContext restoreContext)
            {
                // Holding a property means it must be put back on the target. Holding none means
                // the override on the target must be taken off.
                if (undoableProperty != null)
                {
                    AddOverrideToTargetDuringUndoRedo(restoreContext);
                }
                else
                {
                    RemoveOverrideFromTarget();
                }
            }

            public override void Unexecute(RestoreContext restoreContext)
            {
                // The direction is reversed relative to Reexecute, since undo takes back what the
                // last execution did.
                if (undoableProperty == null)
                {
                    RemoveOverrideFromTarget();
                }
                else
                {
                    AddOverrideToTargetDuringUndoRedo(restoreContext);
                }
            }

            public void Dispose()
            {
                // The held property is disposed only while it is detached and still owned by this
                // command. A property that was handed back to its target is left alone.
                if (undoableProperty != null && undoableProperty.InternalNodeState == InternalNodeState.Detached && undoableProperty.NodeInternals.Owner == this)
                {
                    undoableProperty.NodeInternals.Dispose();
                }
            }

            #endregion

            public object GetService(Type serviceType)
            {
                return null;
            }

            #region IDocumentNodeOwner Members

            CommandHistory IDocumentNodeOwner.GetCommandHistory()
            {
                return null;
            }
            #endregion


            private void AddOverrideToTargetDuringUndoRedo(RestoreContext restoreContext)
            {
                // The property's name is set again from the id before it is reinserted, then any
                // null marker is closed at the current generation and removed.
                var propertyName = (StyledPropertyName<T>) StyledPropertyName.GetInstance(this.propertyId);
                undoableProperty.UndoableNodeInternals.PropertyName = propertyName;
                var nullValue = target.GetNullablePropertyOverride(propertyName) as NullableUndoablePropertyNullValue;
                if (nullValue != null)
                {
                    var generationNumber = target.CommandHistory.CurrentGenerationNumber;

                    nullValue.ValiditySpan.Close(generationNumber);
                    target.NodeInternals.NodeState.RemoveChild(nullValue);
                }
                else
                {
                    // Without a marker, a live target gets null values added to its snapshots.
                    // Enqueued targets skip this, since they are not yet live.
                    switch (target.InternalNodeState)
                    {
                        case InternalNodeState.Attached:
                        case InternalNodeState.Shared:
                            AddNullValueToSnapshots(propertyName);
                            break;
                    }
                }
                
                target.NodeInternals.NodeState.AddChild(undoableProperty);

                // We cannot use SetOwnerCommand, since it's an undoable command, and only one owner is allowed for each node
                // at any given time.
                var propertyOwner = undoableProperty.NodeInternals.Owner;
                // Before reinsertion the property may be owned only by this command; any other
                // owner throws.
                if (propertyOwner != null)
                {
                    if (propertyOwner == this)
                    {
                        undoableProperty.NodeInternals.RemoveOwner(this);
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Inconsitent ownership of detached subtree.");
                    }
                }
                undoableProperty.NodeInternals.AddOwner(target);
                // The property is queued for attach rather than attached here. AttachFromUndo
                // completes it together with the other restored nodes.
                undoableProperty.NodeInternals.NodeState = undoableProperty.NodeInternals.NodeState.AsDetachedNodeState.CreateEnqueuedToBeAttachedNodeState();
                restoreContext.AddNodeToAttach(undoableProperty);

                undoableProperty = null;

                // Live targets drop cached snapshots. Targets still enqueued have none to drop,
                // and any other state throws.
                switch (target.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                    case InternalNodeState.Shared:
                        target.NodeInternals.DropSnapshots();
                        break;
                    case InternalNodeState.EnqueuedToBeAttached:
                    case InternalNodeState.EnqueuedToBeFrozen:
                        break;
                    default:
                        throw new InvalidOperationException(Localization.Format("Attempt to change the value of a nullable undoable property during undo/redo that is in state '{0}'", target.InternalNodeState));
                }
            }

            private void RemoveOverrideFromTarget()
            {
                var propertyName = (StyledPropertyName<T>) StyledPropertyName.GetInstance(this.propertyId);
                // The current override must exist; removing a missing override throws.
                undoableProperty = target.GetNullablePropertyOverride(propertyName) as UndoableProperty<T>;
                if (undoableProperty == null)
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to unexecute a style property override command when the property has not been overridden.");
                }

                ValiditySpan newSpan;

                // For a live target the property's span is closed and snapshots dropped, and that
                // closed span becomes the marker's. Configuring, enqueued and reconfiguring
                // targets get a fresh attach span.
                switch (this.target.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                    case InternalNodeState.Shared:
                        undoableProperty.UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
                        newSpan = undoableProperty.UndoablePropertyInternals.ValiditySpan;
                        break;
                    case InternalNodeState.Configuring:
                    case InternalNodeState.EnqueuedToBeAttached:
                    case InternalNodeState.EnqueuedToBeFrozen:
                    case InternalNodeState.Reconfiguring:
                        newSpan = ValiditySpan.CreateForAttach();
                        break;
                    default:
                        throw new InvalidOperationException(Localization.Format("Attempt to change the value of a nullable undoable property during undo/redo that is in state '{0}'", target.InternalNodeState));
                }
           
                undoableProperty.NodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();

                // We cannot use SetOwnerCommand, since it's an undoable command, and only one owner is allowed for each node
                // at any given time.
                undoableProperty.NodeInternals.RemoveOwner(this.target);
                // The command becomes the property's owner, so Dispose and ForEachOwnedNode can
                // reach it while the command is held.
                undoableProperty.NodeInternals.AddOwner(this);

                target.NodeInternals.NodeState.RemoveChild(undoableProperty);
                var nullValue = new NullableUndoablePropertyNullValue(newSpan, propertyName);
                // A null-value marker replaces the removed property, so snapshot reads and
                // GetNullableProperty see "no override" with the right validity span.
                target.NodeInternals.NodeState.AddChild(nullValue);
            }
        }
    }
}
