/*
 * Serves as the base state for a node being configured to attach at run time. It records the
 * owner, allows at most one owner, and tracks a visited flag. Subclasses override the two
 * transition methods to produce the matching runtime-attached or detached state.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in which a <see cref="DocumentNode"/> is under (re)configuration to become attached to its
	/// owner at run time.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringForRuntimeAttachNodeState : NodeState
	{
		//
		// Instance members
		//
		private bool visited;
		/// <summary>
		/// Null means unowned, and AddOwner succeeds only in that case.
		/// </summary>
		private IDocumentNodeOwner owner;

		//
		// Constructor
		//
		public ConfiguringForRuntimeAttachNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
			visited = false;
		}

		public override InternalNodeState InternalNodeState
		{
			get
			{
				return InternalNodeState.ConfiguringForRuntimeAttach;
			}
		}

		public override ConfiguringForRuntimeAttachNodeState AsConfiguringForRuntimeAttachNodeState
		{
			get
			{
				return this;
			}
		}

		//
		// Node state transitions
		//
		public virtual NodeState CreateRuntimeAttachedNodeState()
		{
			return new RuntimeAttachedNodeState(Owner);
		}
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(Owner);
		}

		//
		// IDocumentNodeStateBase presentation
		//
		public override IDocumentNodeOwner Owner
		{
			get
			{
				return owner;
			}
		}

		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
			// A node has at most one owner, so adding a second one throws, even when the same
			// owner is passed again.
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
			// Compared by reference; passing null while unowned also matches and leaves the owner
			// null.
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
		/// One-way flag: nothing here resets it, so Visited stays true for the rest of this state's
		/// life.
		/// </summary>
		public void MarkAsVisited()
		{
			visited = true;
		}

		public bool Visited
		{
			get
			{
				return visited;
			}
		}
	}
}
