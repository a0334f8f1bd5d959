/*
 * Base state of a node queued to be attached, holding at most one owner and an encountered flag.
 * It moves to a plain attached or detached state with the same owner; subclasses override these
 * factories to carry their data.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedNodeState : NodeState
	{
		private IDocumentNodeOwner owner;
		/// <summary>
		/// Starts false and is only ever set to true, by MarkAsEncountered; nothing here resets it.
		/// </summary>
		private bool encountered;

		public EnqueuedToBeAttachedNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
			encountered = false;
		}

		public override InternalNodeState InternalNodeState => InternalNodeState.EnqueuedToBeAttached;

		public override EnqueuedToBeAttachedNodeState AsEnqueuedToBeAttachedNodeState => this;

		public virtual NodeState CreateAttachedNodeState()
		{
			return new AttachedNodeState(Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(Owner);
		}

		public override IDocumentNodeOwner Owner => owner;

		public override void AddOwner(IDocumentNodeOwner owner)
		{
			// Same rules as the detached state: null owners are refused, and a second owner throws
			// even when it is the same one.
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

		public void MarkAsEncountered()
		{
			encountered = true;
		}

		public bool Encountered => encountered;
	}
}
