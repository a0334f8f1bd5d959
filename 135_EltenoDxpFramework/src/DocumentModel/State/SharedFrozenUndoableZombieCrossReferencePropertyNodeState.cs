/*
 * Shared frozen state for a zombie cross-reference property. The holder captured from the frozen
 * state acts as a default: reads first check the current session overrides, and writes go only to
 * those overrides. RemoveSessionOverrides clears the holder override after the base overrides, and
 * reads then fall back to the captured holder.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedFrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : SharedFrozenUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		//
		// instance members
		//
		private ZombieHolder<TNode, TZombie> zombieHolder;

		//
		// constructor
		//
		public SharedFrozenUndoableZombieCrossReferencePropertyNodeState(FrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState, SharedComponentFactory sharedComponentFactory)
			: base(previousState, sharedComponentFactory)
		{
			zombieHolder = previousState.ZombieHolder;
		}

		//
		// properties
		//
		public TZombie SnapshotZombie
		{
			get
			{
				throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotZombie from node in state {0}.", InternalNodeState);
			}
			set
			{
				throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotZombie from node in state {0}.", InternalNodeState);
			}
		}

		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get
			{
				ZombieHolder<TNode, TZombie> zombieHolderOverride;
				// An override stored for this state in the current session wins: after the setter
				// stores H2, the getter returns H2 instead of the captured H1 until the override
				// is removed.
				if (SessionOverrides.CurrentOverrides.TryGetZombieHolder(this,
				    out zombieHolderOverride))
				{
					return zombieHolderOverride;
				}
				return zombieHolder;
			}
			set
			{
				// Writes only the session override and never the field.
				SessionOverrides.CurrentOverrides.SetZombieHolder(this, value);
			}
		}

		//
		// methods and node state transitions -- long-range states
		//
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// The frozen state's constructor reads ZombieHolder through the getter, so it takes
			// the override if one exists.
			return new FrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
		}

		public override void RemoveSessionOverrides()
		{
			// Base overrides are removed first, then this state's holder override.
			base.RemoveSessionOverrides();
			SessionOverrides.CurrentOverrides.RemoveZombieHolder(this);
		}
	}
}
