/*
 * Base state for a node just created. It starts with no owner, allows one owner to be set and
 * removed, and offers a virtual factory for each next state. The base factories create plain
 * states with the same owner.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class NewNodeState : NodeState
	{
		public NewNodeState()
		{
			// A new node is unowned until AddOwner is called.
			this.owner = null;
		}

		public override InternalNodeState InternalNodeState
		{
			get { return InternalNodeState.New; }
		}

		public override NewNodeState AsNewNodeState
		{
			get { return this; }
		}

		public virtual NodeState CreateAttachedNodeState()
		{
			return new AttachedNodeState(this.owner);
		}

		public virtual NodeState CreateFrozenNodeState()
		{
			return new FrozenNodeState(this.Owner);
		}

		public virtual NodeState CreateConfiguringNodeState()
		{
			return new ConfiguringNodeState(this.Owner);
		}
	
		public virtual NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringNodeState(this.Owner);
		}
	
		public virtual NodeState CreateConfiguringForRuntimeAttachNodeState()
		{
			return new ConfiguringForRuntimeAttachNodeState(this.Owner);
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
		/// A null owner is rejected, and adding an owner when one is already set throws.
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
			// Only the current owner can be removed; removing null from an unowned node succeeds.
			if (this.owner == owner)
			{
				this.owner = null;
			}
			else
			{
				throw AttemptToRemoveNonOwner();
			}
		}

		private IDocumentNodeOwner owner;
	}
}
