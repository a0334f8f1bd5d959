/*
 * AvlNode is the abstract base for tree nodes that belong to an undoable collection, and it keeps
 * each node's lifecycle state in step with that collection. The constructor takes its initial
 * state from the collection. Helper methods add or remove the node as owner of stored items, drop
 * its snapshot and detach it. Paired get/set helpers route height, key, value, left, right and
 * other child, and secondary owner through SessionOverrides.CurrentOverrides only while the node
 * is a shared live node. Otherwise the getters return the caller's default and the setters store
 * nothing.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal abstract class AvlNode : Node {
        /// <summary>
        /// Copies the state of the owning collection into the new node. States Configuring,
        /// Attached and Reconfiguring also install a snapshot multiplexor. For example, a
        /// collection in Shared produces a node initialized as Attached, with a multiplexor.
        /// </summary>
        public AvlNode(UndoableCollectionNode undoableCollectionNode) {
            NodeInternals.NodeState = null;         // Allow overriding the state via ILease-mechanism (this may not be optimal...)

            InternalNodeState undoableNodeState = undoableCollectionNode.InternalNodeState;

            // A new node is never initialized as Shared. It takes the Attached path instead, and
            // so also gets the snapshot multiplexor set below.
            if (undoableNodeState == InternalNodeState.Shared)
                undoableNodeState = InternalNodeState.Attached;

            switch (undoableNodeState) {
                case InternalNodeState.EnqueuedToBeFrozen:
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.New:
                case InternalNodeState.Frozen:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Detached:
                    NodeInternals.InitializeNodeState(undoableNodeState);
                    break;

                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                    NodeInternals.InitializeNodeState(undoableNodeState);
                    NodeInternals.SetSnapshotMultiplexor(); // It is assumed that we are in a live tree, an attachment is requested
                    break;

                // Any state not listed above throws, with the offending state in the message.
                default:
                    throw new InvalidOperationException(
                        Localization.Format("Attempt to create an AVL-node in state '{0}'", undoableNodeState));
            }
        }

        /// <summary>
        /// The snapshot is dropped first, while the node still has its current state, because
        /// DropSnapshotOfThisAvlNode chooses its action from that state. The node state is then
        /// replaced by a detached state created from the current one.
        /// </summary>
        protected void DetachAvlNode() {
            DropSnapshotOfThisAvlNode();
            NodeInternals.NodeState = NodeInternals.NodeState.CreateDetachedNodeState();
        }

        /// <summary>
        /// Only items implementing IDocumentNode have an owner link to remove. Plain values and
        /// null items are ignored.
        /// </summary>
        protected void RemoveAvlNodeAsOwnerToItem(object item) {
            IDocumentNode documentNodeToItem = item as IDocumentNode;
            if (documentNodeToItem != null)
                documentNodeToItem.RemoveOwner(this);
        }

        /// <summary>
        /// Mirror of RemoveAvlNodeAsOwnerToItem: it registers this node as owner only on items that
        /// are IDocumentNode and ignores all other items, including null.
        /// </summary>
        protected void AddAvlNodeAsOwnerToItem(object item) {
            IDocumentNode documentNodeToItem = item as IDocumentNode;
            if (documentNodeToItem != null)
                documentNodeToItem.AddOwner(this);
        }

        /// <summary>
        /// Only Attached and Shared nodes have a snapshot to drop. The six listed states do
        /// nothing. Any other state, for example Frozen or EnqueuedToBeFrozen, throws
        /// InvalidOperationException.
        /// </summary>
        protected void DropSnapshotOfThisAvlNode() {
            switch (InternalNodeState) {
                case InternalNodeState.Attached:
                case InternalNodeState.Shared:
                    NodeInternals.DropSnapshotOfThisNode();
                    break;

                case InternalNodeState.New:                 // nothing to do
                case InternalNodeState.Configuring:         // nothing to do
                case InternalNodeState.EnqueuedToBeAttached:// nothing to do
                case InternalNodeState.Reconfiguring:       // nothing to do
                case InternalNodeState.Detached:            // nothing to do
                case InternalNodeState.ConfiguringForRuntimeAttach: // nothing to do
                    break;

                default:
                    throw ExceptionHelper.InvalidOperation(
                        "Attempt to drop the snapshot from a node in state '{0}'", InternalNodeState);
            }
        }

        /// <summary>
        /// Removes the existing owner, if there is one, before adding newOwner. After the call the
        /// node's state holds newOwner in place of the previous owner, rather than both.
        /// </summary>
        public void SetOwnerOfAvlNode(Node newOwner) {
            IDocumentNodeOwner owner = NodeInternals.NodeState.Owner;
            if (owner != null)
                NodeInternals.NodeState.RemoveOwner(owner);

            NodeInternals.NodeState.AddOwner(newOwner);
        }

        /// <summary>
        /// Serialization constructor. All data is restored by the base Node constructor, because
        /// AvlNode adds no fields of its own.
        /// </summary>
        protected AvlNode(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Adds nothing beyond the base serialization data, matching the serialization constructor.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
        }

        #region Session overrides

        /// <summary>
        /// Reads a height override only for a shared live node. If the node is not shared live, or
        /// no override is recorded, defaultValue is returned. Example: with a recorded height of 3,
        /// a call with defaultValue 5 returns 3.
        /// </summary>
        protected int GetAvlNodeHeightSessionOverride(int defaultValue) {
            int height;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeHeight(this, out height)) {
                #region session override
                return height;//#session override
                #endregion
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns true only when the height was stored as a session override. For a node that is
        /// not a shared live node it stores nothing and returns false.
        /// </summary>
        protected bool SetAvlNodeHeightSessionOverride(int height) {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeHeight(this, height);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as the height getter. The stored object is cast to TValue, so an override of
        /// another type throws InvalidCastException here.
        /// </summary>
        protected TValue GetAvlNodeValueSessionOverride<TValue>(TValue defaultValue) {
            object value;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeValue(this, out value)) {
                #region session override
                return (TValue)value;//#session override
                #endregion
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        /// Records the value as a session override and returns true only for a shared live node.
        /// Otherwise it returns false and stores nothing.
        /// </summary>
        protected bool SetAvlNodeValueSessionOverride<TValue>(TValue value) {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeValue(this, value);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Key counterpart of the value getter, with the same shared-live condition, fallback to
        /// defaultValue and cast to TValue.
        /// </summary>
        protected TValue GetAvlNodeKeySessionOverride<TValue>(TValue defaultValue) {
            object key;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeKey(this, out key)) {
                #region session override
                return (TValue)key;//#session override
                #endregion
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores the key override only for a shared live node and reports by the return value
        /// whether it did.
        /// </summary>
        protected bool SetAvlNodeKeySessionOverride<TValue>(TValue value) {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeKey(this, value);//#session override
                #endregion
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Overrides are stored as AvlNode and cast to TNode. A recorded child of another AvlNode
        /// subtype throws InvalidCastException.
        /// </summary>
        protected TNode GetAvlNodeLeftChildSessionOverride<TNode>(TNode defaultChild) where TNode : AvlNode {
            AvlNode child;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeLeftChild(this, out child)) {
                #region session override
                return (TNode)child;//#session override
                #endregion
            }
            else {
                return defaultChild;
            }
        }

        /// <summary>
        /// Returns true and records the left child as an override only for a shared live node.
        /// Otherwise it returns false and stores nothing.
        /// </summary>
        protected bool SetAvlNodeLeftChildSessionOverride<TNode>(TNode child) where TNode : AvlNode {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeLeftChild(this, child);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Right-child counterpart of the left-child getter, with the same condition, fallback and
        /// cast.
        /// </summary>
        protected TNode GetAvlNodeRightChildSessionOverride<TNode>(TNode defaultChild) where TNode : AvlNode {
            AvlNode child;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeRightChild(this, out child)) {
                #region session override
                return (TNode)child;//#session override
                #endregion
            }
            else {
                return defaultChild;
            }
        }

        /// <summary>
        /// Records the right child as an override only for a shared live node and returns whether
        /// it did.
        /// </summary>
        protected bool SetAvlNodeRightChildSessionOverride<TNode>(TNode child) where TNode : AvlNode {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeRightChild(this, child);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Looks up the other-child override under the same shared-live condition, casting the
        /// stored AvlNode to TNode or returning defaultChild.
        /// </summary>
        protected TNode GetAvlNodeOtherChildSessionOverride<TNode>(TNode defaultChild) where TNode : AvlNode {
            AvlNode child;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlNodeOtherChild(this, out child)) {
                #region session override
                return (TNode)child;//#session override
                #endregion
            }
            else {
                return defaultChild;
            }
        }

        /// <summary>
        /// Records the other child as an override only for a shared live node and returns whether
        /// it did.
        /// </summary>
        protected bool SetAvlNodeOtherChildSessionOverride<TNode>(TNode child) where TNode : AvlNode {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlNodeOtherChild(this, child);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Uses TryGetSecondaryOwner. A recorded owner is cast to TNode, and defaultOwner is
        /// returned when the node is not shared live or has no override.
        /// </summary>
        protected TNode GetAvlNodeSecondaryOwnerOverride<TNode>(TNode defaultOwner) where TNode : AvlNode {
            AvlNode owner;
            if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetSecondaryOwner(this, out owner)) {
                #region session override
                return (TNode)owner;//#session override
                #endregion
            }
            else {
                return defaultOwner;
            }
        }

        /// <summary>
        /// Stores the secondary owner through SetAvlSecondaryOwner only for a shared live node. It
        /// returns false, storing nothing, in every other state.
        /// </summary>
        protected bool SetAvlNodeSecondaryOwnerOverride<TNode>(TNode owner) where TNode : AvlNode {
            if (NodeInternals.IsSharedLiveNode) {
                #region session override
                SessionOverrides.CurrentOverrides.SetAvlSecondaryOwner(this, owner);//#session override
                #endregion
                return true;
            }
            else {
                return false;
            }
        }
        #endregion
    }
}
