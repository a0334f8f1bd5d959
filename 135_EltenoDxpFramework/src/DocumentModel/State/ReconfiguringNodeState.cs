using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// The reconfiguring node state.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReconfiguringNodeState : NodeState
    {
        private IDocumentNodeOwner owner;
        private bool visited;

        #region Main Members
        /// <charmComment>
        /// Constructs a new reconfiguring node state where the given owner owns the node.
        /// </charmComment>
        /// <param name="owner">The owner of the node.</param>
        public ReconfiguringNodeState(IDocumentNodeOwner owner)
        {
            // The owner may be null here; a null owner is what lets AddOwner succeed later.
            this.owner = owner;
            // Every reconfiguring state starts unvisited; MarkAsVisited records that the node was
            // reached during reconfiguration.
            visited = false;
        }
        #endregion

        #region NodeState Members

        /// <totalComment>
        /// Gets an enumerator to the internal states of nodes.
        /// </totalComment>
        public override InternalNodeState InternalNodeState => InternalNodeState.Reconfiguring;

        #region AsSomething

        /// <summary>
        /// Gets itself if this is a reconfiguring undoable node state, otherwise, throws an exception.
        /// </summary>
        public override ReconfiguringNodeState AsReconfiguringNodeState => this;
        #endregion
        #region StateHandling

        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public virtual NodeState CreateAttachedNodeState() => new AttachedNodeState(Owner);

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState() => new DetachedNodeState(Owner);

        #endregion

        #region OwnerHandling

        /// <charmComment>
        /// Gets the owner of this node if it is owned by another object, otherwise null.
        /// </charmComment>
        public override IDocumentNodeOwner Owner => owner;

        #region AddOwner
        /// <totalComment>
        /// Adds an owner to this node state.
        /// An owner may e.g. be a history record of a command.
        /// The node may have only one owner, otherwise an exception is thrown.
        /// This owner is checked when running undo and redo.
        /// When the owner is removed no other owner may not be added
        /// because a command given its node may not be added in world again.
        /// </totalComment>
        /// <param name="owner">The owner to be added.</param>
        /// <summary>
        /// Adds an owner to this node state.
        /// </summary>
        /// <param name="owner">The owner to add.</param>
        public override void AddOwner(IDocumentNodeOwner owner)
        {
            // A node has at most one owner: a null owner is rejected, and a second owner is
            // rejected until the first one is removed.
            if (owner == null)
            {
                throw AttemptToAddNullOwner();
            }
            if (this.owner != null)
            {
                throw AttemptToAddOwnerToOwnedNode();
            }
            this.owner = owner;
        }

        #endregion

        #region RemoveOwner
        /// <totalComment>
        /// Removes an owner of this node.
        /// An owner may e.g. be a history record of a command.
        /// The node may have only one owner, otherwise an exception is thrown.
        /// This owner is checked when running undo and redo.
        /// </totalComment>
        /// <param name="owner">The owner to remove.</param>
        /// <summary>
        /// Removes an owner of this node.
        /// </summary>
        /// <param name="owner">The owner to remove.</param>
        public override void RemoveOwner(IDocumentNodeOwner owner)
        {
            // Compares by reference; passing null when there is no owner succeeds and leaves the
            // owner null.
            if (this.owner != owner)
            {
                throw AttemptToRemoveNonOwner();
            }
            this.owner = null;
        }
        #endregion
        #endregion

        #endregion

        #region ReconfiguringNodeState Members
        /// <summary>
        /// Marks the node as visited during reconfigure (i.e. this node has been re-configured).
        /// </summary>
        public void MarkAsVisited()
        {
            visited = true;
        }

        /// <summary>
        /// Gets a value indicating whether the node has been visited during reconfigure (i.e. this node has been re-configured).
        /// </summary>
        public bool Visited => visited;

        #endregion
    }
}
