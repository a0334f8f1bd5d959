using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This class is the interface for the DocumentNode class in the compound dxp scoped "DocumentModel".
    /// </summary>
    internal interface IDocumentNode : INode, IDocumentNodeOwner, IDocumentNodeChild
    {
        /// <summary>
        /// This copies this node's state into the given snapshot node.
        /// </summary>
        void TransferStateToSnapshot(DocumentNode snapshotNode);

        DocumentNodeSnapshotMultiplexor DocumentNodeSnapshotMultiplexor { get; }

        /// <summary>
        /// Make sure all internal event handler of directly attached properties that has a change flag on,
        /// will be called. The change flags of these properties will be removed before calling. Normally
        /// this function will be called after all internal event handlers in the whole document has been removed.
        /// </summary>
        void RaiseInternalEventsThatOriginatesFromThisNode(PropertyName propertyName,
            DocumentViewKey documentViewKey, DocumentView activeDocumentView, StreamingTriggerTrace streamingTriggerTrace);

        /// <summary>
        /// The configure and reconfigure hooks come in pairs, each with a before and an after call.
        /// </summary>
        void OnConfigure();

        /// <summary>
        /// For documentation see <see cref="DocumentNode.OnConfigured"/>
        /// </summary>
        void OnConfigured();

        void OnReconfigure();

        void OnReconfigured();

        /// <summary>
        /// This method is named apart from INode.Dispose, which only tries to dispose the node.
        /// </summary>
        void DisposeDocumentNode();

        /// <summary>
        /// Attach and detach take the undoable node being attached to or detached from.
        /// </summary>
        void AttachToUndoableNode(UndoableNodeBase undoableNodeBaseToAttachTo);

        void DetachFromUndoableNode(UndoableNodeBase undoableNodeBaseToDetachFrom);

        /// <summary>
        /// A document manager can own this node directly.
        /// </summary>
        void SetDocumentManagerAsOwner(IDocumentManager documentManager);

        /// <summary>
        /// The non-frozen variants skip frozen nodes; this one visits every node in the subtree.
        /// </summary>
        void ForEachDocumentNodeInSubTree(Action<DocumentNode> action);

        void ForEachNonFrozenDocumentNodeInSubTree(Action<DocumentNode> action);

        /// <summary>
        /// This variant passes the interface type instead of DocumentNode.
        /// </summary>
        void ForEachNonFrozenIDocumentNodeInSubTree(Action<IDocumentNode> action);

        /// <summary>
        /// The invalidation is scoped by property name and view key, with a level and a reason.
        /// </summary>
        void InvalidateRuntimeNodes(PropertyName propertyName, DocumentViewKey documentViewKey, RuntimeProperties.InvalidationLevel invalidationLevel, RuntimeProperties.InvalidationReason invalidationReason);

        /// <summary>
        /// Make sure that the backwards pointer to the cross reference is set up.
        /// The cross reference must be decorated by the CrossReferenceAttribute.
        /// </summary>
        void AddBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference);


        /// <summary>
        /// This pairs with AddBackwardsPointerToCrossReference.
        /// </summary>
        void RemoveBackwardsPointerToCrossReference(IUndoableNodeBaseCrossReference crossReference);

        /// <summary>
        /// This checks that no backwards pointers to cross references are left.
        /// </summary>
        void ValidateNoBackwardsPointersToCrossReferences();

        /// <summary>
        /// The generic arguments pick which zombie cross-reference kind is returned.
        /// </summary>
        System.Collections.Generic.IEnumerable<IUndoableZombieCrossReference<TNode, TZombie>>
            GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>();

        /// <summary>
        /// This looks up an undoable property by name, with T giving its value type.
        /// </summary>
        IUndoableProperty<T> GetUndoableProperty<T>(PropertyName propertyName);

        /// <summary>
        /// This looks up the trigger host for a mutable property.
        /// </summary>
        IMutablePropertyTriggerHost<T> GetMutablePropertyTriggerHost<T>(PropertyName propertyName);

        /// <summary>
        /// Makes a clone (deep copy) of the document node, along with all document nodes underneath the
        /// document node in the document node tree.
        /// </summary>
        DocumentNode Clone(bool keepDocumentNodeIDsForClone, CloneTransformations transformations);

        /// <summary>
        /// make sure that the whole runtime attached subtree has a SnapshotMultiplexor set
        /// </summary>
        void ShareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory);

        /// <summary>
        /// This undoes ShareRuntimeAttachedSubTree, using the same factory type.
        /// </summary>
        void UnshareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory);

        /// <summary>
        /// Compatibility items are sent down the tree and the callbacks are collected.
        /// </summary>
        CompatibilityCallbackCollection PropagateResolveCompatibility(CompatibilityItemCollection compatibilityItems, IServiceProvider serviceProvider);

        /// <summary>
        /// This tears down only this node, unlike TeardownInternalEventHandlersInSubTree.
        /// </summary>
        void TearDownInternalEventHandlersOfThisNode();

        /// <summary>
        /// The subtree variants add the descendants to what is visited.
        /// </summary>
        void ForEachNotPersistedProperty(Action<INotPersistedProperty> action);

        void ForEachNotPersistedPropertyInSubTree(Action<INotPersistedProperty> action);

        void ForEachRuntimeProperty(Action<IRuntimeProperty> action);

        void ForEachRuntimePropertyInSubTree(Action<IRuntimeProperty> action);

        /// <summary>
        /// This looks up a mutable property by name, typed by T.
        /// </summary>
        IMutableProperty<T> GetMutableProperty<T>(PropertyName propertyName);

        IRuntimeProperty GetRuntimeProperty(PropertyName propertyName);

        /// <summary>
        /// This returns a set, so each referring node appears at most once.
        /// </summary>
        Set<DocumentNode> GetReferringNodes();

        /// <summary>
        /// Called when doing a RestoreAndConfigure and the nodes are not sent through the "oldPath"
        /// </summary>
        void ConfigureAndAttachFromNew();

        /// <summary>
        /// Attach and detach take one document view at a time.
        /// </summary>
        void AttachDocumentView(DocumentView documentView);

        void DetachDocumentView(DocumentView documentView);

        /// <summary>
        /// This pairs with ConfigureAndAttachFromNew, for nodes that come through new.
        /// </summary>
        void AttachDocumentFromNew();

        /// <summary>
        /// Restores the snapshotMultiplexor of this node.
        /// This resulted in a call to ConfigureAndRuntimeAttach earlier but this call overwrote the
        /// current state of the runtime nodes.
        /// </summary>
        void ConfigureAndRuntimeAttach();

        /// <summary>
        /// This method is used after RuntimeRestoreAndConfigure and sets up all not persisted variables
        /// so the nodes can be runtimeattached.
        /// Is called top down.
        /// </summary>
        void EnqueuedToBeAttachedFromUndo();
    }
}
