using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This class is the interface for the Node class in the compound dxp scoped "DocumentModel".
    /// </summary>
    internal interface INode : IDocumentNodeOwner, IDocumentNodeChild
    {
        /// <summary>
        /// This gets the snapshot the node currently uses.
        /// </summary>
        Node CurrentSnapshot { get; }

        SnapshotMultiplexor SnapshotMultiplexor { get; }

        /// <summary>
        /// This sets up the node's snapshot multiplexor.
        /// </summary>
        void SetSnapshotMultiplexor();

        /// <summary>
        /// The snapshot gets source and destination streaming contexts, as in cloning.
        /// </summary>
        Node CreateSnapshot(StreamingContext sContext, StreamingContext dContext);

        /// <summary>
        /// This drops one owner of a snapshot.
        /// </summary>
        void RemoveSnapshotOwner(IDocumentNodeOwner owner);

        void ForEachNonFrozenChild(Action<Node> action);

        /// <summary>
        /// DropSnapshots and DropSnapshotOfThisNode differ in scope, as their names show.
        /// </summary>
        void DropSnapshots();

        void DropSnapshotOfThisNode();

        void CreateValiditySpansInSubTree();

        void CreateSnapshotMultiplexorsInSubTree();

        /// <summary>
        /// This releases the node from being the current snapshot.
        /// </summary>
        void ReleaseAsCurrentSnapshot();

        void ActivateAndUnfoldMutablePropertyTriggersInSubTree();

        void InactivateAndFoldMutablePropertyTriggersInSubTree();

        /// <summary>
        /// Inactivates and folds all property triggers on this documentNode and all child document nodes recursively but ignores
        /// nodes that are in a enqueuedToBeAttached state but not yet attached because of a runtimerestore.
        /// </summary>
        void InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(RestoreContext restoreContext);

        /// <summary>
        /// Freezing applies to the whole subtree.
        /// </summary>
        void MarkSubtreeAsFrozen();

        /// <summary>
        /// This holds the bit flags from InternalNodeState; a node can combine several of them.
        /// </summary>
        InternalNodeState InternalNodeState { get; }

        /// <summary>
        /// This sets the starting state flags.
        /// </summary>
        void InitializeNodeState(InternalNodeState internalNodeState);

        /// <summary>
        /// NodeState can be both read and set, unlike InternalNodeState.
        /// </summary>
        NodeState NodeState { get; set; }

        /// <summary>
        /// There are three configure passes: first configure, reconfigure, and configure for
        /// runtime attach.
        /// </summary>
        void ConfigureSubTree();

        void ReconfigureSubTree();

        void ConfigureSubTreeForRuntimeAttach();

        /// <summary>
        /// This marks even frozen nodes as detached.
        /// </summary>
        void MarkSubtreeIncludingFrozenNodesAsDetached();

        /// <summary>
        /// Performs a search for nodes that have four properties:
        /// 1. Node is not attached.
        /// 2. All parent nodes are attached in RuntimeConfigure state.
        /// 3. No child or sibling node fulfills requirement #2.
        /// 4. At least one child node is attached or enqueued as attached/frozen.
        ///
        /// The nodes that fulfills these properties will be frozen. Their subtrees
        /// will then also be frozen. This operation is to ensure that all other state
        /// is detached. The purpose is to not allow partial trees, i.e. not allow
        /// the constraint - If a node is enqueued or attached to undo then its
        /// parent chain is also attached/enqueued.
        /// </summary>
        void FindNodesThatShallBeFrozenAndMarkThem();

        /// <summary>
        /// Marks subtree as enqueued to be attached except for subtrees that are currently
        /// in the enqueued to be frozen state.
        /// </summary>
        void MarkSubtreeAsEnqueuedToBeAttachedOrFrozen();

        /// <summary>
        /// Marks subtree as enqueued to be frozen.
        /// </summary>
        void MarkSubtreeAsEnqueuedToBeFrozen();

        /// <summary>
        /// This moves a configured subtree to runtime attached.
        /// </summary>
        void RuntimeAttachedFromConfiguredSubTree();

        void DisposeRuntimeAttachedSubTree();

        /// <summary>
        /// This gives the command history as a property, beside GetCommandHistory on the owner.
        /// </summary>
        CommandHistory CommandHistory { get; }

        /// <summary>
        /// Shared and shared-live are separate checks.
        /// </summary>
        bool IsSharedNode { get; }

        bool IsSharedLiveNode { get; }

        /// <summary>
        /// This method wil try to dispose the node.
        /// </summary>
        void Dispose();

        /// <summary>
        /// A sticky transaction is keyed by a Guid; ExecuteStickyTransaction skips a second one
        /// with the same Guid.
        /// </summary>
        TransactionHandle BeginInternalTransaction();

        TransactionHandle BeginStickyTransaction(Guid guid);

        /// <summary>
        /// The overload adds a flag for rolling back nested internal transactions on an exception,
        /// and a streaming flag.
        /// </summary>
        void InternalTransaction(Executor executor);

        void InternalTransaction(Executor executor, bool rollbackNestedInternalTransactionAtException, bool isStreamingProperty);

        /// <summary>
        /// This runs an undoable command through this node.
        /// </summary>
        void ExecuteCommand(UndoableCommandBase command);

        /// <summary>
        /// These add or remove backwards pointers across the whole subtree.
        /// </summary>
        void AddBackwardsPointersInSubTree();

        void RemoveBackwardsPointersInSubTree();

        /// <summary>
        /// Removes or frozen the backwards pointers of all nodes under the
        /// actual node. Nodes that 'HasEnqueuedToBeAttached' flag and is attached is ignored.
        /// </summary>
        void RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached();

        /// <summary>
        /// This takes the same arguments as IExplicitlyClonable.Clone but returns a Node.
        /// </summary>
        Node Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext);

        /// <summary>
        /// A node can have several owners; RemoveOwner acts on the last one removed.
        /// </summary>
        void AddOwner(IDocumentNodeOwner owner);

        /// <summary>
        /// Removes an owner of the node. If the node is a document node it will attach or
        /// detach at the very end depending if the owner removed was the last one.
        /// </summary>
        void RemoveOwner(IDocumentNodeOwner owner);

        /// <summary>
        /// This finds the nearest ancestor of type T.
        /// </summary>
        T GetAncestor<T>() where T : Node;

        void TeardownInternalEventHandlersInSubTree();
    }
}
