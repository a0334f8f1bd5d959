/*
 * A shared runtime-attached subtree root can have more than one owner. The owners live in a
 * SharedSingletonList seeded with the source state's single owner, so owners added or removed in a
 * session go into that session's copy of the list. Every owner read and change locks on this
 * instance. When there are several owners, Owner returns the first one that is itself owned.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimeAttachedDocumentNodeSubtreeRootState : SharedRuntimeAttachedDocumentNodeState
	{
		private readonly IList<IDocumentNodeOwner> owners;



		public SharedRuntimeAttachedDocumentNodeSubtreeRootState(RuntimeAttachedDocumentNodeSubtreeRootState runtimeAttachedDocumentNodeSubtreeRootState,
		                                                         IList<IUndoableNodeBaseCrossReference>
		                                                         	crossReferencesThatReferenceMe,
		                                                         SharedComponentFactory sharedComponentFactory)
			: base(runtimeAttachedDocumentNodeSubtreeRootState, crossReferencesThatReferenceMe, sharedComponentFactory)
		{
			// If the source's owner is null, the list starts empty.
			owners = new SharedSingletonList<IDocumentNodeOwner>(runtimeAttachedDocumentNodeSubtreeRootState.Owner, sharedComponentFactory);
		}



		public override IDocumentNodeOwner Owner
		{
			get
			{
                lock (this)
                {
                    // One owner is returned directly and zero gives null. For [A, B] where A.Owner
                    // is null and B.Owner is set, B is returned; if none is owned, null is
                    // returned.
                    switch (owners.Count)
                    {
                        case 1:
                            return owners[0];

                        case 0:
                            return null;

                        default:
                            foreach (var owner in owners)
                            {
                                if (owner.Owner != null)
                                {
                                    return owner;
                                }
                            }
                            return null;
                    }
                }
			}
		}


		public override int OwnerCount
		{
			get 
            {
                lock (this)
                {
                    return owners.Count;
                }
			}
		}



		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
            lock(this)
            {
                // Duplicate owners are rejected; in a session without its own copy of the list,
                // Contains compares with Equals against the shared owner.
                if (owners.Contains(owner))
                {
                    throw AttemptToAddOwnerToOwnedNode();
                }
                owners.Add(owner);
            }
		}



		public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new RuntimeAttachedDocumentNodeSubtreeRootState(this, MasterDocumentCrossReferencesThatReferenceMe, sharedComponentFactory);
		}



		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			lock (this)
			{
				// Removing an owner that is not in the list throws; a valid removal creates the
				// session's copy of the list if it has none.
				if (!owners.Contains(owner))
				{
					throw AttemptToRemoveNonOwner();
				}
				owners.Remove(owner);
			}
		}
	}
}
