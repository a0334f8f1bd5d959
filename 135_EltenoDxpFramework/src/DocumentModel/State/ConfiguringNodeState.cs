/*
 * Base state for a node being configured to attach to its owner. It stores the owner, allows at
 * most one owner, and holds a visited flag that MarkAsVisited sets. The transition methods build
 * attached, reconfiguring or detached states from the same owner. The document, undoable and
 * property subclasses override them to carry their own data along.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in which a <see cref="DocumentNode"/> is under (re)configuration to become attached to its
	/// owner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringNodeState : NodeState
	{
		//
		// Instance members
		//
		private bool visited;
		/// <summary>
		/// Null means the node currently has no owner; AddOwner and RemoveOwner move it between
		/// null and a single owner.
		/// </summary>
		private IDocumentNodeOwner owner;

		//
		// Constructor
		//
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguringNodeState"/> class.
		/// </summary>
		public ConfiguringNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
			// Each new configuring state starts unvisited.
			visited = false;
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.InternalNodeState"/> property.
		/// </summary>
		/// <value>The internal node state.</value>
		public override InternalNodeState InternalNodeState
		{
			get
			{
				// Subclasses such as the undoable and property configuring states report this same
				// value, since they do not override it.
				return InternalNodeState.Configuring;
			}
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.AsConfiguringNodeState"/> property.
		/// </summary>
		/// <value>As configuring node state.</value>
		public override ConfiguringNodeState AsConfiguringNodeState
		{
			get
			{
				return this;
			}
		}

		//
		// Node state transitions
		//
		/// <summary>
		/// Creates the attached node state.
		/// </summary>
		/// <returns>The attached node state.</returns>
		public virtual NodeState CreateAttachedNodeState()
		{
			// Only the owner is carried over; subclasses with extra data override this to pass
			// that data on.
			return new AttachedNodeState(Owner);
		}
		/// <summary>
		/// Creates the reconfiguring node state.
		/// </summary>
		/// <returns>The reconfiguring node state.</returns>
		public virtual NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringNodeState(Owner);
		}
		/// <summary>
		/// Creates the detached node state.
		/// </summary>
		/// <returns>The detached node state.</returns>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(Owner);
		}

		//
		// IDocumentNodeStateBase presentation
		//
		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.Owner"/> property.
		/// </summary>
		/// <value>The owner.</value>
		public override IDocumentNodeOwner Owner
		{
			get
			{
				return owner;
			}
		}

		/// <summary>
		/// Adds the owner method.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public override void AddOwner(IDocumentNodeOwner owner)
		{
			// A null owner is rejected first, so it can never be stored through this method.
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
			// A node holds at most one owner: adding to an owned node throws, even when the same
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
		/// <summary>
		/// Removes the owner method.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			// Compared by reference; with no owner and a null argument this matches and leaves the
			// owner null, and any other mismatch throws.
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
		/// Marks as visited.
		/// </summary>
		public void MarkAsVisited()
		{
			// Nothing in this class clears the flag again.
			visited = true;
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.Visited"/> property.
		/// </summary>
		/// <value>true if <see cref="MarkAsVisited"/> has been called.</value>
		public bool Visited
		{
			get
			{
				return visited;
			}
		}
	}
}
