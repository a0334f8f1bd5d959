namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// The attached node state.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RuntimeAttachedNodeState : NodeState
    {
        private IDocumentNodeOwner owner;

        /// <totalComment>
        /// Constructs a new attached node state where the given owner owns the node.
        /// </totalComment>
        /// <param name="owner">The owner of the node.</param>
        public RuntimeAttachedNodeState(IDocumentNodeOwner owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Constructs a new run time attached node state where the given owner owns the node.
        /// </summary>
        /// <param name="sharedRuntimeAttachedNodeState">The source of the node.</param>
        /// <param name="sharedComponentFactory">Shared component factory.</param>
        public RuntimeAttachedNodeState(
            SharedRuntimeAttachedNodeState sharedRuntimeAttachedNodeState,
            SharedComponentFactory sharedComponentFactory)
        {
            // The factory is checked only to be non-null and is otherwise unused; the owner comes
            // from the shared state's MasterDocumentOwner.
            Robustness.ValidateArgumentNotNull(
                "sharedComponentFactory",
                sharedComponentFactory);

            // A null shared state causes a NullReferenceException here, as it is not checked.
            this.owner = sharedRuntimeAttachedNodeState.MasterDocumentOwner;
        }

        #region NodeState Members

        /// <totalComment>
        /// Gets an enumerator to the internal states of nodes.
        /// </totalComment>
        /// <summary>
        /// Gets an enumerator to the internal states of nodes.
        /// </summary>
        public override InternalNodeState InternalNodeState => InternalNodeState.RuntimeAttached;
        #region AsSomething
        /// <totalComment>
        /// Gets itself if it is a runtime attached node state, otherwise throws an exception.
        /// </totalComment>
        public override RuntimeAttachedNodeState AsRuntimeAttachedNodeState => this;

        #endregion
        #region State Handling

        /// <totalComment>
        /// Creates a node state that represents this node state when its node is disposed.
        /// </totalComment>
        /// <returns>A node state that represents this node state when its node is disposed.</returns>
        public override NodeState CreateDisposedNodeState() => DisposedNodeState.Create();

        /// <summary>
        /// Creates a shared node state that represents this node state.
        /// </summary>
        /// <param name="sharedComponentFactory">Factory for creation of shared component.</param>
        /// <returns>A shared node state that represents this node state.</returns>
        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory) =>
            new SharedRuntimeAttachedNodeState(this, sharedComponentFactory);
        #endregion

        #endregion

        #region OwnerHandling

        /// <totalComment>
        /// Gets the owner of this node if it is owned by another object, otherwise null.
        /// </totalComment>
        /// <summary>
        /// Gets the owner of this node if it is owned by another object, otherwise null.
        /// </summary>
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
        /// <summary>
        /// Adds an owner to this node state.
        /// </summary>
        /// <param name="owner">The owner to add.</param>
        public override void AddOwner(IDocumentNodeOwner owner)
        {
            // Same single-owner rule as the reconfiguring state: null is rejected, and replacing
            // an existing owner is rejected.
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
        /// <summary>
        /// Removes an owner of this node.
        /// </summary>
        /// <param name="owner">The owner to remove.</param>
        public override void RemoveOwner(IDocumentNodeOwner owner)
        {
            // Owners are matched by reference; after a successful removal the slot is empty and a
            // new owner may be added.
            if (this.owner != owner)
            {
                throw AttemptToRemoveNonOwner();
            }
            this.owner = null;
        }
        #endregion
        #endregion
    }
}
