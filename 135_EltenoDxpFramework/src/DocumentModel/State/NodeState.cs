namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Elteno.Dxp.Framework.Commands;
    using Elteno.Dxp.Framework.DocumentModel.Snapshots;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    /// <summary>
    /// The base class of all node states.
    /// </summary>
    /// <remarks>
    /// A node state consists of all members of a node that differ between different states 
    /// that a node may have such as create state, attached state, detached state, etc.
    /// Node states are mainly used to define the behavior of node members.
    /// </remarks>
    internal abstract class NodeState
    {
        #region NodeStateSpecialization Members

        #region InvalidAs

        /// <summary>
        /// Used only by the As... accessors, so asking a state for a type it does not override
        /// fails with a message naming both the requested state and the actual state type.
        /// </summary>
        private InvalidOperationException InvalidAs(string targetState) => ExceptionHelper.InvalidOperation(
                "Attempt to get {0} from a node in state '{1}'.",
                targetState,
                GetType().Name);

        #endregion

        #region InvalidOperation

        /// <summary>
        /// Gets an exception informing about an invalid operation to the calling thread.
        /// </summary>
        protected InvalidOperationException InvalidOperation(string operation)
        => ExceptionHelper.InvalidOperation(
                "Attempt to {0} a node state of type '{1}'.",
                operation,
                GetType().Name);

        #endregion

        #region AttemptToAddOwnerToOwnedNode

        /// <summary>
        /// Gets an exception informing about an attempt to add an owner to a node that has already have an owner.
        /// </summary>
        protected InvalidOperationException AttemptToAddOwnerToOwnedNode() =>
            InvalidOperation("add an owner to");

        #endregion

        #region AttemptToAddNullOwner

        /// <summary>
        /// Gets an exception informing about an attempt to add a null owner to a node.
        /// </summary>
        protected InvalidOperationException AttemptToAddNullOwner() =>
            InvalidOperation("add a null owner to");

        #endregion

        #region AttemptToRemoveNonOwner

        /// <summary>
        /// Gets an exception informing about an attempt to remove an incorrect owner from a node.
        /// </summary>
        protected InvalidOperationException AttemptToRemoveNonOwner() =>
            InvalidOperation("remove an incorrect owner from");

        #endregion
        #endregion

        #region Main Members
        /// <summary>
        /// Gets an enumerator to the internal states of nodes.
        /// </summary>
        public abstract InternalNodeState InternalNodeState { get; }

        /// <summary>
        /// Gets the type of the node for which this is the node state or the most basic type if all node states
        /// have the same type.
        /// </summary>
        public virtual Type NodeType => typeof(Node);

        /// <totalComment>
        /// The types of functionality that are available for a specified node.
        /// </totalComment>
        #region AsSomething
        #region StateType

        /// <summary>
        /// Gets itself if it is a <see cref="SnapshotNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SnapshotNodeState AsSnapshotNodeState => throw InvalidAs("SnapshotNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SharedSnapshotNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SharedSnapshotNodeState AsSharedSnapshotNodeState => throw InvalidAs("SharedSnapshotNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SnapshotUndoableNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SnapshotUndoableNodeState AsSnapshotUndoableNodeState => throw InvalidAs("SnapshotUndoableNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="AttachedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual AttachedNodeState AsAttachedNodeState => throw InvalidAs("AttachedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="AttachedUndoableNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual AttachedUndoableNodeState AsAttachedUndoableNodeState => throw InvalidAs("AttachedUndoableNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="AttachedDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual AttachedDocumentNodeState AsAttachedDocumentNodeState => throw InvalidAs("AttachedDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="DetachedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual DetachedNodeState AsDetachedNodeState => throw InvalidAs("DetachedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="DetachedDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual DetachedDocumentNodeState AsDetachedDocumentNodeState => throw InvalidAs("DetachedDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="RuntimeAttachedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual RuntimeAttachedNodeState AsRuntimeAttachedNodeState => throw InvalidAs("RuntimeAttachedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="RuntimeAttachedDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual RuntimeAttachedDocumentNodeState AsRuntimeAttachedDocumentNodeState => throw InvalidAs("RuntimeAttachedDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="RuntimeAttachedDocumentNodeSubtreeRootState"/>, otherwise throws an exception.
        /// </summary>
        public virtual RuntimeAttachedDocumentNodeSubtreeRootState AsRuntimeAttachedDocumentNodeSubtreeRootState => throw InvalidAs("RuntimeAttachedDocumentNodeSubtreeRootState");

        /// <summary>
        /// Gets itself if it is a <see cref="FrozenNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual FrozenNodeState AsFrozenNodeState => throw InvalidAs("FrozenNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="FrozenDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual FrozenDocumentNodeState AsFrozenDocumentNodeState => throw InvalidAs("FrozenDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="NewNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual NewNodeState AsNewNodeState => throw InvalidAs("NewNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="NewDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual NewDocumentNodeState AsNewDocumentNodeState => throw InvalidAs("NewDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ConfiguringForRuntimeAttachNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ConfiguringForRuntimeAttachNodeState AsConfiguringForRuntimeAttachNodeState =>
                                        throw InvalidAs("ConfiguringForRuntimeAttachNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ConfiguringForRuntimeAttachDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ConfiguringForRuntimeAttachDocumentNodeState AsConfiguringForRuntimeAttachDocumentNodeState =>
                                        throw InvalidAs("ConfiguringForRuntimeAttachDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ConfiguringNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ConfiguringNodeState AsConfiguringNodeState => throw InvalidAs("ConfiguringNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ConfiguringDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ConfiguringDocumentNodeState AsConfiguringDocumentNodeState => throw InvalidAs("ConfiguringDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ReconfiguringNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ReconfiguringNodeState AsReconfiguringNodeState => throw InvalidAs("ReconfiguringNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="ReconfiguringDocumentNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual ReconfiguringDocumentNodeState AsReconfiguringDocumentNodeState => throw InvalidAs("ReconfiguringDocumentNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="EnqueuedToBeAttachedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual EnqueuedToBeAttachedNodeState AsEnqueuedToBeAttachedNodeState => throw InvalidAs("EnqueuedToBeAttachedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="EnqueuedToBeFrozenNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual EnqueuedToBeFrozenNodeState AsEnqueuedToBeFrozenNodeState => throw InvalidAs("EnqueuedToBeFrozenNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="DisposedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual DisposedNodeState AsDisposedNodeState => throw InvalidAs("DisposedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SharedUndoableNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SharedUndoableNodeState AsSharedUndoableNodeState => throw InvalidAs("SharedUndoableNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SharedRuntimeAttachedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SharedRuntimeAttachedNodeState AsSharedRuntimeAttachedNodeState => throw InvalidAs("SharedRuntimeAttachedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SharedNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SharedNodeState AsSharedNodeState => throw InvalidAs("SharedNodeState");

        /// <summary>
        /// Gets itself if it is a <see cref="SharedFrozenNodeState"/>, otherwise throws an exception.
        /// </summary>
        public virtual SharedFrozenNodeState AsSharedFrozenNodeState => throw InvalidAs("SharedFrozenNodeState");
        #endregion
        #endregion

        #region State Handling
        #region CreateDetachedNodeState

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public virtual NodeState CreateDetachedNodeState() =>
       throw InvalidOperation("create a detached node state from");

        #endregion

        #region CreateDisposedNodeState

        /// <summary>
        /// Creates a node state that represents this node state when its node is disposed.
        /// </summary>
        public virtual NodeState CreateDisposedNodeState() =>
            throw InvalidOperation("create a disposed node state from");

        #endregion

        #region CreateSharedFrozenNodeState

        /// <summary>
        /// Creates a node state that represents this node state when its node is shared frozen.
        /// </summary>
        public virtual NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory) =>
            throw InvalidOperation("create shared frozen node state");

        #endregion

        #region CreateSharedNodeState

        /// <summary>
        /// Creates a node state that represents this node state when its node is shared.
        /// </summary>
        public virtual NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory) =>
            throw InvalidOperation("create shared node state");
        #endregion
        #endregion

        #region OwnerHandling
        #region Owner

        /// <totalComment>
        /// Gets the owner of this node if it is owned by another object, otherwise <c>null</c>.
        /// </totalComment>
        public virtual IDocumentNodeOwner Owner => throw InvalidOperation("get the owner of");

        #endregion

        #region AddOwner
        /// <totalComment>
        ///  Adds an owner to this node state.
        /// An owner may e.g. be a history record of a command.
        /// The node may have only one owner, otherwise an exception is thrown.
        /// This owner is checked when running undo and redo.
        /// When the owner is removed no other owner may not be added
        /// because a command given its node may not be added in world again.
        /// </totalComment>
        /// <param name="owner">The owner to be added.</param>
        public virtual void AddOwner(IDocumentNodeOwner owner) =>
            throw InvalidOperation("add an owner to");

        #endregion

        #region RemoveOwner
        /// <totalComment>
        /// Removes an owner of this node.
        /// An owner may e.g. be a history record of a command.
        /// The node may have only one owner, otherwise an exception is thrown.
        /// This owner is checked when running undo and redo.
        /// </totalComment>
        /// <param name="owner">The owner to remove.</param>
        public virtual void RemoveOwner(IDocumentNodeOwner owner) =>
            throw InvalidOperation("remove an owner of");

        #endregion

        #region OwnerCount
        /// <summary>
        /// The number of owners of this node.
        /// </summary>
        public virtual int OwnerCount => throw InvalidOperation("get owner count of");

        #endregion
        #endregion

        #region CrossReferenceHandling
        #region IUndoableNodeBaseCrossReference

        /// <summary>
        /// Gets the list of cross references that point at this node. If <c>create</c> is 
        /// <c>true</c> the list will be created if needed.
        /// </summary>
        protected virtual IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create) =>
            throw InvalidOperation("cross references shouldn't be modified in this node state");

        #endregion

        /// <summary>
        /// Called once the backward pointer list becomes empty, so states that store the list can
        /// go back to null and GetCrossReferenceList(false) returns null again.
        /// </summary>
        protected virtual void ClearCrossReferenceList() =>
                throw InvalidOperation("cross references shouldn't be modified in this node state");

        /// <summary>
        /// Gets the document nodes that will be affected if this node is modified.
        /// </summary>
        public Set<DocumentNode> GetReferringNodes()
        {
            // Passing false means states with no list return null rather than allocating, and that
            // null is handled below as "no referring nodes".
            var crossReferenceList = GetCrossReferenceList(false);
            var referringNodes = new Set<DocumentNode>();
            if (crossReferenceList == null)
                return referringNodes;
            // A node referred to several times from the same document node appears only once,
            // because the results are collected in a Set.
            foreach (var backwardPointer in crossReferenceList)
            {
                // Every backward pointer must be a Node so its owning DocumentNode can be found;
                // anything else, including a null entry, is reported as an error rather than
                // skipped.
                var baseNode = backwardPointer as Node;
                if (baseNode == null)
                    throw ExceptionHelper.InvalidOperation("Unexpected cross reference type: '{0}'.", backwardPointer == null ? "null" : backwardPointer.GetType().FullName);
                // The referring node is the nearest DocumentNode above the cross reference, not
                // the cross reference itself; a reference with no such ancestor is an error.
                var referringNode = baseNode.NodeInternals.GetAncestor<DocumentNode>();
                if (referringNode == null)
                    throw ExceptionHelper.InvalidOperation("The undoable cross reference does not have a document node as owner.");
                referringNodes.Add(referringNode);
            }
            return referringNodes;
        }

        /// <summary>
        /// Lazily filters the backward pointers by the exact zombie interface type; the list is
        /// read while the caller enumerates, so it should not be changed during enumeration.
        /// </summary>
        public IEnumerable<IUndoableZombieCrossReference<TNode, TZombie>> GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>()
        {
            var crossReferenceList = GetCrossReferenceList(false);

            if (crossReferenceList == null)
            {
                yield break;
            }

            foreach (var potentialCrossReference in crossReferenceList)
            {
                if (potentialCrossReference is IUndoableZombieCrossReference<TNode, TZombie> crossReference)
                {
                    yield return crossReference;
                }
            }
        }

        /// <summary>
        /// Creates the list on first use; duplicates are not checked, so adding the same reference
        /// twice records it twice and it then needs two removals.
        /// </summary>
        public void AddBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference)
        {
            GetCrossReferenceList(true).Add(crossReference);
        }

        /// <summary>
        /// Removes a backwards pointer to the cross reference. 
        /// </summary>
        public void RemoveBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference, string nodeTypeName)
        {
            // Asks with create set to true so that states that keep a list always return one; the
            // null check still covers states that override it and return null.
            var crossReferenceList = GetCrossReferenceList(true);
            // Removing a pointer that was never added throws rather than being ignored, so an add
            // and remove mismatch shows up immediately.
            if (crossReferenceList == null || !crossReferenceList.Remove(crossReference))
            {
                throw ExceptionHelper.InvalidOperation(
                        "Attempt to remove a non existing backwards pointer from a node of type '{0}' to a node of type '{1}'.",
                        nodeTypeName,
                        crossReference.GetType().FullName);
            }
            // When the last pointer is removed the list is released, keeping the invariant that an
            // empty list is stored as null; ValidateNoBackwardsPointersToCrossReferences relies on
            // this because it only checks for null.
            if (crossReferenceList.Count == 0)
            {
                ClearCrossReferenceList();
            }
        }

        /// <summary>
        /// This method is used to determine whether it is possible to reconfigure the node.
        /// </summary>
        /// <param name="nodeTypeName">The name of the node type.</param>
        public void ValidateNoBackwardsPointersToCrossReferences(string nodeTypeName)
        {
            // Only the presence of a list is checked, which is valid because removal clears the
            // list once it becomes empty.
            if (GetCrossReferenceList(false) != null)
            {
                throw ExceptionHelper.InvalidOperation(
                        "There are illegal cross references to a node of type {0} in state {1}.",
                        nodeTypeName,
                        InternalNodeState);
            }
        }

        /// <summary>
        /// Implemented to ensure that nodes can be shortly detached using backwards pointers in attach state without events.
        /// </summary>
        /// <charmComment>
        /// This works since all nodes being a subnode of this node that can be detached will 
        /// get the detach notification for any detach in the subtree. 
        /// </charmComment>
        public void NotifyCrossReferencesThatNodeIsGoingToDetach(DocumentNode documentNode)
        {
            var crossReferenceList = GetCrossReferenceList(false);
            if (crossReferenceList != null)
            {
                // Walks backwards so a reference that removes itself from this list during its
                // reaction does not shift entries that are still to be visited.
                for (int i = crossReferenceList.Count - 1; i >= 0; --i)
                {
                    crossReferenceList[i].ReactToDetachOfReferencedNode(documentNode);
                }
                // The list is dropped afterwards regardless of what each reaction did, so after a
                // detach notification the node holds no backward pointers.
                ClearCrossReferenceList();
            }
        }

        /// <summary>
        /// Validates that there are no cross references to this node. If there are any, an exception is thrown.
        /// </summary>
        public void ValidateNoCrossReferencesDuringDispose(DocumentNode thisDocumentNode)
        {
            var crossReferenceList = GetCrossReferenceList(false);
            // Also checks Count, so an empty but non-null list from a state that does not clear it
            // is not reported.
            if (crossReferenceList != null && crossReferenceList.Count > 0)
            {
                // Example: two leftover references produce one heading counting '2', followed by
                // one line for each reference type.
                var messageBuilder = new StringBuilder(Localization.Format("There are '{0}' backwards refrences from node of type '{1}'.", crossReferenceList.Count, thisDocumentNode.GetType().FullName));
                foreach (var crossReference in crossReferenceList)
                {
                    messageBuilder.Append(Localization.Format("Reference to node of type '{0}'", crossReference.GetType().FullName));
                }
                throw ExceptionHelper.InvalidOperation(messageBuilder.ToString());
            }
        }
        #endregion

        #region EventTriggers
        #region EventTriggers
        /// <summary>
        /// Gets the event triggers in the node.
        /// </summary>
        public virtual EventTriggers EventTriggers => throw InvalidOperation("get the event triggers from");

        /// <summary>
        /// Gets a value indicating whether there are any event triggers in the node.
        /// </summary>
        public virtual bool HasEventTriggers => throw InvalidOperation("check whether there are any event triggers in");
        #endregion
        #region ValiditySpan
        /// <summary>
        /// Gets or sets the validity span of the node.
        /// </summary>
        public virtual ValiditySpan ValiditySpan
        {
            get => throw InvalidOperation("get ValiditySpan in");
            set => throw InvalidOperation("set ValiditySpan on");
        }

        /// <summary>
        /// Restores the validity span of the node.
        /// </summary>
        public virtual void RestoreValiditySpan(ValiditySpan validitySpan)
           => throw InvalidOperation("restore ValiditySpan in");

        #endregion
        #region ValidateNoEventTrigger

        /// <summary>
        /// The command grouping may not be used when create triggers, thus they must first be removed.
        /// This method is called in the validation pass.s
        /// </summary>
        public virtual void ValidateNoEventTriggers(DocumentNode documentNode) =>
            throw InvalidOperation("validate that there are no event triggers in");

        #endregion
        #endregion

        #region DocumentNodeChildHandling
        #region ForEachChild

        /// <summary>
        /// Iterates over the children of this node.
        /// </summary>
        public virtual void ForEachChild(Action<IDocumentNodeChild> action) =>
            throw InvalidOperation("iterate over the children in");

        /// <summary>
        /// Iterates over the children of this node that are managed nodes.
        /// </summary>
        public void ForEachManagedChild(Action<Node> action) =>
            ForEachChild(documentNodeChild =>
            {
                // Children that are not Node instances are skipped silently, not reported.
                if (documentNodeChild is Node node)
                {
                    action(node);
                }
            });

        #endregion

        #region AddChild/RemoveChild

        // Serialization of nodes is open for node children so when a child is added
        // the DocumentNode that has it will not know. It will not know either when a child for any other reason 
        // is added since it was decided not to intercept all places where internal nodes are operated.
        // Therefore the parent must manage those children that lacks the knowledge about this by intercepting
        // the calls to AddChild and RemoveChild.

        /// <summary>
        /// Adds a managed child to this node.
        /// </summary>
        public virtual void AddChild(IDocumentNodeChild child) =>
            throw InvalidOperation("add managed child to");

        /// <summary>
        /// Removes a managed child from this node.
        /// </summary>
        public virtual void RemoveChild(IDocumentNodeChild child) =>
            throw InvalidOperation("remove managed child from");

        #endregion

        /// <summary>
        /// Gets a count of all the child document nodes.
        /// </summary>
        public virtual int GetDocumentNodeChildCount() { return 0; }

        #endregion

        #region NotPersistedPropertyHandling

        #region ForEachNotPersistedProperty

        /// <summary>
        /// Iterates over the not persisted properties.
        /// </summary>
        public virtual void ForEachNotPersistedProperty(Action<INotPersistedProperty> action)
        {
            throw InvalidOperation("iterate over the not persisted properties in");
        }

        #endregion

        #region AddNotPersistedProperty

        /// <summary>
        /// Adds a not persisted propery.
        /// </summary>
        public virtual void AddNotPersistedProperty(INotPersistedProperty notPersistedProperty)
        {
            throw InvalidOperation("add a not persisted property");
        }
        #endregion
        #endregion

        #region GetKeyedCollectionListener
        /// <summary>
        /// Gets the keyed collection listener (if this property is a key property in a keyed collection).
        /// </summary>
        /// <typeparam name="T">The type of the undoable property.</typeparam>
        /// <param name="undoableProperty">The property for which to get the keyed collection listener.</param>
        /// <returns>The keyed collection listener, or <c>null</c> if this property is not a key property in a keyed collection.</returns>
        public IKeyedCollectionEntry<T> GetKeyedCollectionListenerForUndobaleProperty<T>(UndoableProperty<T> undoableProperty)
        {
            // The keyed collection entry is found two levels up: the node's owner, then that
            // owner's own owner. Either being missing, or the property not being a key, gives
            // null.
            var owner = Owner;
            if (owner != null)
            {
                if (owner.Owner is IKeyedCollectionEntry<T> collectionEntry)
                {
                    if (collectionEntry.IsKeyProperty(undoableProperty))
                    {
                        return collectionEntry;
                    }
                }
            }
            return null;
        }

        #endregion
        #region ForEachChild
        /// <summary>
        /// Iterates over children in an array.
        /// </summary>
        protected static void ForEachChild(IDocumentNodeChild[] children, Action<IDocumentNodeChild> action)
        {
            // Indexed loops over the array or list the caller passes in; if the action adds or
            // removes children, the reconfiguring state swaps in a new array, so the loop keeps
            // walking the old one.
            for (var i = 0; i < children.Length; ++i)
            {
                action(children[i]);
            }
        }
        /// <summary>
        /// Iterates over children in an array.
        /// </summary>
        protected static void ForEachChild(List<IDocumentNodeChild> children, Action<IDocumentNodeChild> action)
        {
            for (var i = 0; i < children.Count; ++i)
            {
                action(children[i]);
            }
        }
        #endregion

        #region IUndoablePropertiesNodeState<T>
        /// <summary>
        /// Gets or sets the changed flag. Note that getting the flag is only allowed in attached node,
        /// and its value might be inaccurate if the node has not been validated after the last change.
        /// </summary>
        /// <seealso cref="Node.Changed"/>
        public virtual bool Changed
        {
            // Reading is allowed in every state and reports false unless overridden; only setting
            // is rejected by default.
            get => false;
            set => throw InvalidOperation("set changed flag on");
        }
        #endregion

        #region ISnapshotSource
        /// <summary>
        /// The information of the snapshot for this snapshot is a snapshot of.
        /// </summary>
        public virtual ISnapshotInfo SnapshotInfo => throw InvalidOperation("get snapshot info of");

        #endregion

        #region IsSnapshot
        /// <summary>
        /// Gets a value indicating whether this node state is a snapshot node state. 
        /// </summary>
        public virtual bool IsSnapshot => false;
        #endregion

        #region TearDownEventHandlers
        /// <summary>
        /// Tears down all event handlers.
        /// </summary>
        public virtual void TearDownEventHandlers()
            => throw InvalidOperation("tear down event handlers on");

        #endregion

        #region AttachDocumentView
        /// <summary>
        /// Associates a document view to this document node.
        /// </summary>
        /// <param name="documentView">The document view to attach.</param>
        public virtual void AttachDocumentView(DocumentView documentView) =>
            throw InvalidOperation("AttachDocumentView");

        #endregion

        #region DetachDocumentView
        /// <summary>
        /// Removes an association of a document view to this document node.
        /// </summary>
        /// <param name="documentView">The document view to detach.</param>
        public virtual void DetachDocumentView(DocumentView documentView) =>
            throw InvalidOperation("DetachDocumentView");
        #endregion

        #region GetInternalEventManager
        /// <summary>
        /// Gets the event manager.
        /// </summary>
        public virtual InternalEventManager GetInternalEventManager() =>
            throw InvalidOperation("get internal event manager from");
        #endregion

        #region RemoveSessionOverrides
        /// <summary>
        /// Removes all session overrides that corresponds to this node state,
        /// this node state must be a subtree root node state.
        /// </summary>
        public virtual void RemoveSessionOverrides()
        {
            // This and LimitGenerationUsedByRuntimeProperty throw NotSupported rather than
            // InvalidOperation, so callers that catch by exception type see them differently.
            throw ExceptionHelper.NotSupported("Attempt to remove session overrides from a {0}.", this.GetType().Name);
        }
        #endregion

        #region LimitGenerationUsedByRuntimeProperty

        /// <summary>
        /// Limits generations used by run time properties. 
        /// </summary>
        public virtual void LimitGenerationUsedByRuntimeProperty()
        {
            throw ExceptionHelper.NotSupported("Attempt to limit generations used by runtime property from a {0}.", this.GetType().Name);
        }
        #endregion

        #region AddNullValueToChildren
        /// <summary>
        /// Adds a validity span defining the span of validity of the added null value to child nodes.
        /// </summary>
        /// <param name="nullValue">The null value defining the span.</param>
        public virtual void AddNullValueToChildren(NullableUndoablePropertyNullValue nullValue)        
        {
            throw InvalidOperation("add validity span for nullable property");
        }
        #endregion

        #region UpdateValiditySpanInSnapshots

        /// <summary>
        /// Update the validity span.
        /// </summary>
        public virtual bool UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            throw InvalidOperation("update the validity span");
        }
        #endregion


        #endregion
    }
}
