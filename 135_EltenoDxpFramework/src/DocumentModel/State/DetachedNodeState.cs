/*
 * Base detached state for any node. It records at most one owner and, by default, moves to the
 * plain enqueued-to-be-attached, reconfiguring, enqueued-to-be-frozen or disposed state, passing
 * that owner on. Subclasses override these factories to carry their own data.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedNodeState : NodeState
	{
		private IDocumentNodeOwner owner;

		public DetachedNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
		}

		public override InternalNodeState InternalNodeState => InternalNodeState.Detached;

		public override DetachedNodeState AsDetachedNodeState => this;

		public virtual NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedNodeState(Owner);
		}

		public virtual NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringNodeState(Owner);
		}

		public virtual NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			return new EnqueuedToBeFrozenNodeState(Owner);
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedNodeState.Create();
		}

		public override IDocumentNodeOwner Owner => owner;

		public override void AddOwner(IDocumentNodeOwner owner)
		{
			// A node holds one owner: null is refused, and adding to an owned node throws even
			// when the same owner is added again.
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
			// Comparison is by reference; removing null from an unowned node succeeds and changes
			// nothing.
			if (this.owner == owner)
			{
				this.owner = null;
			}
			else
			{
				throw AttemptToRemoveNonOwner();
			}
		}
	}
}
