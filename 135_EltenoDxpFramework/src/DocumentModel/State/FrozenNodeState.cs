/*
 * Base frozen state that keeps a single owner. It can be built from an owner, or from a shared
 * frozen state, where it takes the master document owner. It creates a plain detached state or
 * wraps itself in a SharedFrozenNodeState.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class FrozenNodeState : NodeState
	{
		public FrozenNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
		}

		public FrozenNodeState(SharedFrozenNodeState frozenNodeState)
		{
			this.owner = frozenNodeState.MasterDocumentOwner;
		}

		public override InternalNodeState InternalNodeState
		{
			get { return InternalNodeState.Frozen; }
		}

		public override FrozenNodeState AsFrozenNodeState
		{
			get { return this; }
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(this.Owner);
		}

		public override IDocumentNodeOwner Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// Same one-owner rule as the other states: null is rejected, and a second owner throws.
		/// </summary>
		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}

			if (this.owner == null)
			{
				this.owner = owner;
			}
			else
			{
				throw AttemptToAddOwnerToOwnedNode();
			}
		}

		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			if (this.owner == owner)
			{
				this.owner = null;
			}
			else
			{
				throw AttemptToRemoveNonOwner();
			}
		}

		/// <summary>
		/// The factory argument is not used by this base version.
		/// </summary>
		public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedFrozenNodeState(this);
		}

		private IDocumentNodeOwner owner;
	}
}
