/*
 * Represents a node in shared state. The owner taken from the attached state is the master owner,
 * and ownership changes made in a session are stored as overrides keyed by this state. Owner
 * returns the session override when one is found, otherwise the master owner. Creating this state,
 * and creating an attached state from it, each report a transition to the performance counters.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedNodeState : NodeState
	{
		private readonly IDocumentNodeOwner owner;



		public SharedNodeState(AttachedNodeState attachedNodeState, SharedComponentFactory sharedComponentFactory)
		{
			Robustness.ValidateArgumentNotNull("sharedComponentFactory", sharedComponentFactory);
			owner = attachedNodeState.Owner;
			Internal.Diagnostics.CorePerformanceCounters.DocumentModelFramework.NodeTransitionToShared();
		}



		public override SharedNodeState AsSharedNodeState
		{
			get { return this; }
		}



		public override InternalNodeState InternalNodeState
		{
			get { return Framework.DocumentModel.InternalNodeState.Shared; }
		}



		public override IDocumentNodeOwner Owner
		{
            get
            {
                IDocumentNodeOwner ownerOverride;

                if (SessionOverrides.CurrentOverrides.TryGetOwner(this, out ownerOverride))
                {
                    return ownerOverride;
                }
                return this.owner;
            }
		}



        public IDocumentNodeOwner MasterDocumentOwner
        {
            get { return owner; }
        }



		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
			// Owner includes the master owner, so a node owned in the master document cannot gain
			// a second owner in a session unless an override has replaced it.
			if (Owner != null)
			{
				throw AttemptToAddOwnerToOwnedNode();
			}
			SessionOverrides.CurrentOverrides.SetOwner(this, owner);
		}



		public override NodeState CreateDetachedNodeState()
		{
			// Built from the master owner, not from any session override.
			return new DetachedNodeState(owner);
		}



		public virtual NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			Internal.Diagnostics.CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
			return new AttachedNodeState(this, sharedComponentFactory);
		}



		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			// The comparison is by reference; passing null when the node has no owner passes this
			// check.
			if (Owner != owner)
			{
				throw AttemptToRemoveNonOwner();
			}

            // Stores null as the session's owner instead of removing the entry.
            SessionOverrides.CurrentOverrides.SetOwner(this, null);
		}



		public override void RemoveSessionOverrides()
        {
            // Dropping the entry makes Owner fall back to the master owner.
            SessionOverrides.CurrentOverrides.RemoveOwner(this);
        }
	}
}
