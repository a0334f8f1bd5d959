/*
 * Base state for a node queued to be frozen. It keeps at most one owner and a one-way encountered
 * flag, and it builds a plain frozen or detached state with the same owner. Subclasses override
 * these factories to carry extra data.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeFrozenNodeState : NodeState
	{
		public EnqueuedToBeFrozenNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
			this.encountered = false;
		}

		public override InternalNodeState InternalNodeState
		{
			get { return InternalNodeState.EnqueuedToBeFrozen; }
		}

		public override EnqueuedToBeFrozenNodeState AsEnqueuedToBeFrozenNodeState
		{
			get { return this; }
		}

		public virtual NodeState CreateFrozenNodeState()
		{
			return new FrozenNodeState(this.Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(this.Owner);
		}

		public override IDocumentNodeOwner Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// A node has at most one owner: a null owner is rejected, and adding an owner while one is
		/// already set throws.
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
			// Removing anyone but the current owner throws; passing null when no owner is set
			// succeeds and leaves it null.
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
		/// The flag only goes from false to true; nothing here resets it.
		/// </summary>
		public void MarkAsEncountered()
		{
			this.encountered = true;
		}

		public bool Encountered
		{
			get { return this.encountered; }
		}

		private bool encountered;
		private IDocumentNodeOwner owner;
	}
}
