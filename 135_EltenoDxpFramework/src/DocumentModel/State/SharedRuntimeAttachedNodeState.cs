/*
 * Shared form of a runtime-attached node. It captures the owner once as the master owner and keeps
 * each session's ownership changes through the SharedRuntimeAttached owner overrides. Owner
 * prefers the override and falls back to the master owner. AddOwner and RemoveOwner only write
 * overrides. Disposal produces a plain DisposedNodeState, and CreateRuntimeAttachedNodeState turns
 * it back into a RuntimeAttachedNodeState.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimeAttachedNodeState : NodeState
	{
		private readonly IDocumentNodeOwner owner;



		public SharedRuntimeAttachedNodeState(RuntimeAttachedNodeState runtimeAttachedNodeState,
			SharedComponentFactory sharedComponentFactory)
		{
			Robustness.ValidateArgumentNotNull("sharedComponentFactory", sharedComponentFactory);
			// Captured once; later changes to the source state's owner are not seen here.
			owner = runtimeAttachedNodeState.Owner;
		}



		public override SharedRuntimeAttachedNodeState AsSharedRuntimeAttachedNodeState
		{
			get { return this; }
		}



		public override InternalNodeState InternalNodeState
		{
			get { return Framework.DocumentModel.InternalNodeState.SharedRuntimeAttached; }
		}


        public IDocumentNodeOwner MasterDocumentOwner
        {
            get { return owner; }
        }



		public override IDocumentNodeOwner Owner
		{
            get
            {
                IDocumentNodeOwner ownerOverride;

                if (SessionOverrides.CurrentOverrides.TryGetOwnerForSharedRuntimeAttached(this, out ownerOverride))
                {
                    return ownerOverride;
                }
                return this.owner;
            }
		}



		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
			// Owner includes the master owner, so a node owned in the master document refuses a
			// new owner unless a session override has cleared it.
			if (Owner != null)
			{
				throw AttemptToAddOwnerToOwnedNode();
			}
			SessionOverrides.CurrentOverrides.SetOwnerForSharedRuntimeAttached(this, owner);
		}



		public override NodeState CreateDisposedNodeState()
		{
            return Framework.DocumentModel.State.DisposedNodeState.Create();
		}



		public virtual NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new RuntimeAttachedNodeState(this, sharedComponentFactory);
		}



		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			// The check compares references. On success, null is stored as the session owner
			// instead of the override being removed.
			if (Owner != owner)
			{
				throw AttemptToRemoveNonOwner();
			}
            SessionOverrides.CurrentOverrides.SetOwnerForSharedRuntimeAttached(this, null);
		}
	}
}
