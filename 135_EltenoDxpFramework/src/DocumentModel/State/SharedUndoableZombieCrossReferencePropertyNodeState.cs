/*
 * Shared state for an attached zombie cross-reference property. It stores the holder taken from
 * the attached state as the master document's holder, and ZombieHolder reads and writes go through
 * the current session overrides first. Moving back to attached counts a node transition from
 * shared and passes this state along. RemoveSessionOverrides drops the holder override after the
 * base overrides.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : SharedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		//
		// instance members
		//
		private ZombieHolder<TNode, TZombie> zombieHolder;


		public SharedUndoableZombieCrossReferencePropertyNodeState
		        (AttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		                 attachedUndoableZombieCrossReferencePropertyNodeState,
		         SharedComponentFactory sharedComponentFactory)
			: base(attachedUndoableZombieCrossReferencePropertyNodeState, sharedComponentFactory)
		{
			zombieHolder = attachedUndoableZombieCrossReferencePropertyNodeState.ZombieHolder;
		}


		/// <summary>
		/// Always returns the captured field and ignores any session override, unlike ZombieHolder.
		/// </summary>
		public ZombieHolder<TNode, TZombie> MasterDocumentZombieHolder
		{
			get
			{
				return zombieHolder;
			}
		}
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
				// An override for this state in the current session takes priority. With none, the
				// captured master holder is returned, so both getters agree until the setter is
				// used.
				if (SessionOverrides.CurrentOverrides.TryGetZombieHolder(this,
				    out zombieHolderOverride))
				{
					return zombieHolderOverride;
				}
				return zombieHolder;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetZombieHolder(this, value);
			}
		}

		//
		// methods and node state transitions -- long-range states
		//
		public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// Counted before the attached state is built, so the counter rises even if that
			// construction throws.
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
			return new AttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		

		public override void RemoveSessionOverrides()
		{
			base.RemoveSessionOverrides();
			// Same order as the shared frozen state: base overrides first, then the holder
			// override.
			SessionOverrides.CurrentOverrides.RemoveZombieHolder(this);
		}
	}
}
