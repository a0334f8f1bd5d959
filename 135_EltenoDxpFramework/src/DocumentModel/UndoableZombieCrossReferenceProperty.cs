using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Provides a complete strongly typed cross reference that also wraps a zombie.
	/// </summary>
	[Serializable]
	internal sealed class UndoableZombieCrossReferenceProperty<TNode, TZombie> : UndoableCrossReferenceProperty<TNode>, IUndoableZombieCrossReference<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UndoableZombieCrossReferenceProperty{TNode,TZombie}"/> class.
		/// </summary>
		/// <param name="initialValue"></param>
		/// <param name="propertyName"></param>
		internal UndoableZombieCrossReferenceProperty([CanBeNull] TNode initialValue, PropertyName propertyName)
			: base(initialValue, propertyName)
		{
		}

		/// <summary>
		/// Called after the node has been deserialized, normally by a node manager.
		/// </summary>
		/// <param name="persistedZombieCrossReference"></param>
		[DoNotUseOutsideAssembly]
		internal void PerformPostDeserializationInitialization(PersistedZombieCrossReference<TNode> persistedZombieCrossReference)
		{
			this.PerformPostDeserializationInitialization(persistedZombieCrossReference.Value);
			// Set after the base initialization so the node state reached through NodeState is the
			// one the base set up; the cast throws if the persisted holder is of another zombie
			// type.
			this.NodeState.ZombieHolder = (ZombieHolder<TNode, TZombie>)persistedZombieCrossReference.ZombieHolder;
		}

		/// <summary>
		/// Gets the node state object associated with this node.
		/// </summary>
		/// <remarks>
		/// The node state object captures all state that behaves differently with respect to the internal state of
		/// the referenced node.
		/// </remarks>
		private IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> NodeState
		{
			// The base node state is created by CreateNodeState, so the cast holds only while
			// every state built for this class implements the zombie node state interface.
			get { return (IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>)((INode)this).NodeState; }
		}

		/// <inheritdoc/>
		internal override Elteno.Dxp.Framework.DocumentModel.State.NodeState CreateNodeState(InternalNodeState internalNodeState)
		{
			// Only New and Detached states are created here; any other state reaching this factory
			// is a programming error and throws.
			switch (internalNodeState)
			{
				case InternalNodeState.New:
					return new NewUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>();
				case InternalNodeState.Detached:
					return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>();
				default:
					throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable node for internal node state '{0}'", internalNodeState));
			}
		}

		/// <inheritdoc/>
		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
		{
			// childCount is not used, because a cross reference has no children; only the
			// generation is kept.
			return new SnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(generation);
		}

		/// <inheritdoc/>
		public TZombie Zombie
		{
			get
			{
				switch (this.InternalNodeState)
				{
					case InternalNodeState.New:
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.Shared:
                        // A reference whose target is alive has no holder, so the zombie reads as
                        // default(TZombie) rather than throwing.
                        if (this.NodeState.ZombieHolder == null)
                        {
                            return default(TZombie);
                        }
                        else
                        {
                            return this.NodeState.ZombieHolder.Zombie;
                        }
					// A snapshot holds a copy of the zombie taken at serialization, not a holder,
					// so it is read from SnapshotZombie.
					case InternalNodeState.Snapshot:
						return this.NodeState.SnapshotZombie;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to read zombie on a node in an invalid state: '{0}'", this.InternalNodeState);
				}
			}
		}

		internal override void ExecuteSetCommand(TNode value, TNode oldValue)
		{
			// It is the responsibility of the
			// ExecuteSetCommand in UndoableCrossReferenceProperty
			// to check for any false execution
			// due to assignment of a reference
			// to the identical value.
			base.ExecuteSetCommand(value, oldValue);
			
			// If the base call above succeeded, and if there was a previous zombie holder, remove the zombie from its owner
			if (this.NodeState.ZombieHolder != null)
			{
				// Captured before the command runs, because SetZombieCommand swaps the holder out
				// of the node state and the old one would otherwise be lost.
				ZombieHolder<TNode, TZombie> holderToRemoveFromOwnerIfNotReferenced = this.NodeState.ZombieHolder;
				// Clearing goes through a command so that undo restores the holder together with
				// the base value change.
				NodeInternals.ExecuteCommand(new SetZombieCommand(this, null));
				((IZombieHolder)holderToRemoveFromOwnerIfNotReferenced).RemoveFromOwnerIfNotReferenced();
			}
		}

		/// <summary>
		/// Runs the base checks first, so the owner checks below only see values the base has
		/// accepted.
		/// </summary>
		internal override void ValidateValueCore(TNode value)
		{
			base.ValidateValueCore(value);

			// Make sure that the value has an owner that supports zombies, and that the zombie type matches
			if (value != null)
			{
				IDocumentNodeOwner owner = value.NodeInternals.Owner;
				// AVL nodes are internal tree nodes of a collection, so climb past them to reach
				// the collection that really owns the value.
				while (owner is AvlNode)
				{
					owner = owner.Owner;
				}
				IUndoableZombieCollection zombieCollectionOwner = owner as IUndoableZombieCollection;
				if (!(owner is IUndoableZombieCollection))
				{
					throw ExceptionHelper.InvalidOperation("Attempt to assign a zombie cross reference to a node that is not owned by a zombie collection.");
				}
				// A collection with a different zombie type would hand back holders that fail the
				// cast to ZombieHolder<TNode, TZombie>.
				if (zombieCollectionOwner.GetZombieType() != typeof(TZombie))
				{
					throw ExceptionHelper.InvalidOperation("Attempt to assign a zombie cross reference to a node that is owned by a zombie collection" +
					                                       "with a zombie type that differs from the cross reference zombie type.");
				}
			}
		}

        /// <summary>
        /// Exposed through the non-generic interface so collections can get and set the holder
        /// without knowing TZombie; the setter throws on a holder of another zombie type.
        /// </summary>
        IZombieHolder IUndoableZombieCrossReference.ZombieHolder
        {
            get
            {
                return this.NodeState.ZombieHolder;
            }

            set
            {
                this.NodeState.ZombieHolder = (ZombieHolder<TNode, TZombie>)value;
            }
        }

		/// <summary>
		/// Holder pointers are managed apart from the base node pointers, so the collection can
		/// route events through the holder while the value is gone.
		/// </summary>
		void IUndoableZombieCrossReference.AddZombieBackwardsPointer()
		{
			this.AddZombieBackwardsPointer();
		}

		/// <summary>
		/// Adds a backwards pointer from the value referenced by this cross reference, to this cross reference,
		/// to enable event propagation.
		/// </summary>
		private void AddZombieBackwardsPointer()
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
                    // With no holder there is nothing to point back from, and the call is a no-op.
                    if (this.NodeState.ZombieHolder != null)
                    {
                        this.NodeState.ZombieHolder.AddBackwardsPointerToCrossReference(this);
                    }
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to add backwards pointer to a node in state '{0}'", this.InternalNodeState);
			}
		}

        void IUndoableZombieCrossReference.RemoveZombieBackwardsPointer()
        {
            this.RemoveZombieBackwardsPointer();
        }

		/// <summary>
		/// Removes the backwards pointer from the zombie holder referenced by this cross reference to this cross reference,
		/// to disable event propagation.
		/// </summary>
		private void RemoveZombieBackwardsPointer()
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
                    if (this.NodeState.ZombieHolder != null)
                    {
                        this.NodeState.ZombieHolder.RemoveBackwardsPointerToCrossReference(this);
                    }
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to remove zombie backwards pointer to a node in state '{0}'", this.InternalNodeState);
			}
		}

		void IUndoableZombieCrossReference<TNode, TZombie>.ReactToDetachOfReferencedNode(ZombieHolder<TNode, TZombie> zombieHolder)
		{
			this.ReactToDetachOfReferencedNode(zombieHolder);
		}

		/// <summary>
		/// Do not use outside the undoable zombie collection. Called to indicate that the zombie holder content has been removed.
		/// </summary>
		/// <param name="zombieHolder"></param>
		private void ReactToDetachOfReferencedNode(ZombieHolder<TNode, TZombie> zombieHolder)
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
					// Goes through a command so that undoing the detach also takes the holder back
					// off the reference.
					NodeInternals.ExecuteCommand(new SetZombieCommand(this, zombieHolder));
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to set the zombie of zombie reference in state '{0}'.", this.InternalNodeState);
			}
		}

		void IUndoableZombieCrossReference<TNode, TZombie>.ReactToAttachOfMatchingNode(TNode item)
		{
			this.ReactToAttachOfMatchingNode(item);
		}

		void IUndoableZombieCrossReference<TNode, TZombie>.SetZombieHolder(ZombieHolder<TNode, TZombie> zombieHolder)
		{
			// Sets the holder directly, with no command and no backwards pointer change, so it is
			// not recorded for undo.
			this.NodeState.ZombieHolder = zombieHolder;
		}

		/// <summary>
		/// Do not use outside the undoable zombie collection. Called to indicate that there is a new node with the same id
		/// as the zombie. Give the front node to the reference and remove the zombie.
		/// </summary>
		/// <param name="item"></param>
		private void ReactToAttachOfMatchingNode(TNode item)
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
					((IUndoableNodeCrossReferenceProperty)this).ExecuteSetCommand(item);
					// Clearing is a separate command, recorded after the set, so undo runs the two
					// in reverse order.
					NodeInternals.ExecuteCommand(new SetZombieCommand(this, null));
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to set the zombie of zombie reference in state '{0}'.", this.InternalNodeState);
			}
		}

		/// <summary>
		/// Removes the backwards pointer from the node referenced by this cross reference to this cross reference,
		/// to disable event propagation.
		/// </summary>
        private void RemoveBackwardsPointer()
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.Frozen:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
                    if (this.NodeState.ZombieHolder != null)
                    {
                        this.NodeState.ZombieHolder.RemoveBackwardsPointerToCrossReference(this);
                    }
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to remove backwards zombie pointer to a node in state '{0}'", this.InternalNodeState);
            }
        }

		/// <summary>
		/// Adds a backwards pointer from the value referenced by this cross reference, to this cross reference,
		/// to enable event propagation.
		/// </summary>
		private void AddBackwardsPointer()
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
				    if (this.NodeState.ZombieHolder != null)
				    {
				    	this.NodeState.ZombieHolder.AddBackwardsPointerToCrossReference(this);
				    }
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to add backwards zombie pointer to a node in state '{0}'", this.InternalNodeState);
			}
		}

		/// <summary>
		/// Do not call; for serialization only.
		/// </summary>
		private UndoableZombieCrossReferenceProperty(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Snapshot serialization stores the zombie itself, since a snapshot keeps no live
			// holder; other serialization stores the holder by reference.
			if (context.IsSnapshotSerialization())
			{
				this.NodeState.SnapshotZombie = (TZombie)info.GetValue("Zombie", typeof(TZombie));
			}
			else
			{
				this.NodeState.ZombieHolder = (ZombieHolder<TNode, TZombie>)info.GetValue("ZombieHolder", typeof(ZombieHolder<TNode, TZombie>));
			}
		}

		/// <summary>
		/// Internal method; not for public or protected use.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (context.IsSnapshotSerialization())
			{
                if (this.NodeState.ZombieHolder == null)
                {
                    // An absent holder is written as the default zombie so the snapshot reader
                    // always finds the "Zombie" entry.
                    info.AddValue("Zombie", default(TZombie), typeof(TZombie));
                }
                else
                {
    				info.AddValue("Zombie", this.NodeState.ZombieHolder.Zombie, typeof(TZombie));
                }
			}
			else
			{
				// Wrapped as a non-owning reference so the holder is written as a link and not as
				// a child of this property.
				info.AddValue("ZombieHolder", new NonOwningReference(this.NodeState.ZombieHolder, typeof(ZombieHolder<TNode, TZombie>)));
			}
		}

		/// <summary>
		/// Gets the value and the zombie holder of this cross reference in a form that can be persisted.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PersistedZombieCrossReference<TNode> GetPersistedZombieCrossReference()
		{
			return new PersistedZombieCrossReference<TNode>(this.Value, (IZombieHolder)this.NodeState.ZombieHolder);
		}

		/// <summary>
		/// A command that sets the zombie of the cross reference.
		/// </summary>
		[Serializable]
		private class SetZombieCommand : UndoableCommandBase, IDisposable
		{
			private readonly UndoableZombieCrossReferenceProperty<TNode, TZombie> target;
			/// <summary>
			/// Not readonly because SwapZombieHolder stores the previous holder here, so one field
			/// serves execute, undo and redo.
			/// </summary>
			private ZombieHolder<TNode, TZombie> zombieHolder;

			public SetZombieCommand(UndoableZombieCrossReferenceProperty<TNode, TZombie> target, ZombieHolder<TNode, TZombie> zombieHolder)
			{
				this.target = target;
				this.zombieHolder = zombieHolder;
			}

			public override string Name
			{
				get { return this.GetType().FullName; }
			}

			public override string DisplayName
			{
				get { return "Set the value of a zombie"; }
			}

			public override void Execute()
			{
				switch (this.target.InternalNodeState)
				{
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Frozen:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
					case InternalNodeState.SharedFrozen:
						// Remove the pointer from the old holder before the swap and add it to the
						// new one after, so the reference is never registered with both or with
						// neither.
						this.target.RemoveBackwardsPointer();
						this.SwapZombieHolder();
						this.target.AddBackwardsPointer();
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to set zombie of an UndoableZombieCrossReference in state '{0}'.", this.target.InternalNodeState.ToString());
				}
			}

			public override void Unexecute()
			{
				this.ChangeTargetValueDuringUndoRedo();
			}

			public override void Reexecute()
			{
				this.ChangeTargetValueDuringUndoRedo();
			}

			public override ChangedProperty GetChangedProperty()
			{
				// Returns null, since no public property value changes when the zombie is set.
				return null;
			}

			private void ChangeTargetValueDuringUndoRedo()
			{
				switch (this.target.InternalNodeState)
				{
					case InternalNodeState.Attached:
					case InternalNodeState.Frozen:
					case InternalNodeState.Shared:
					case InternalNodeState.SharedFrozen:
						this.target.RemoveBackwardsPointer();
						this.SwapZombieHolder();
						this.target.AddBackwardsPointer();
						break;
					// Nodes queued for attach or freeze get only the swap; their pointers are
					// added when the attach completes.
					case InternalNodeState.EnqueuedToBeAttached:
					case InternalNodeState.EnqueuedToBeFrozen:
						this.SwapZombieHolder();
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to change the zombie of an undoable zombie cross reference during undo/redo that is in state '{0}'", this.target.InternalNodeState);
				}
			}

			/// <summary>
			/// A swap is its own inverse, so each further call undoes the one before.
			/// </summary>
			private void SwapZombieHolder()
			{
				ZombieHolder<TNode, TZombie> temp = this.target.NodeState.ZombieHolder;
				this.target.NodeState.ZombieHolder = this.zombieHolder;
				this.zombieHolder = temp;
			}

			protected virtual void Dispose(bool disposing)
			{
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
	}
}
