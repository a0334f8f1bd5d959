/*
 * Tracks the owners of a snapshot node and whether it is still the current snapshot, using the
 * same rules as SnapshotNodeState. As a separate object, its RemoveOwner and
 * ReleaseAsCurrentSnapshot report whether disposal is due instead of disposing anything
 * themselves. Add, RemoveOwner and ReleaseAsCurrentSnapshot make their changes under a lock on the
 * instance.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class SnapshotOwnerCollection
    {
        private IDocumentNodeOwner[] owners;
        private bool isCurrent;

        public SnapshotOwnerCollection(IDocumentNodeOwner[] owners, bool isCurrent)
        {
            this.isCurrent = isCurrent;
            this.owners = owners;
        }

        public bool IsCurrent
        {
            get { return isCurrent; }
        }

        public static SnapshotOwnerCollection Create(SharedSnapshotNodeState sharedSnapshotNodeState)
        {
            return sharedSnapshotNodeState.CreateSnapshotOwnerCollection();
        }

        public void Add(IDocumentNodeOwner owner)
        {
            lock (this)
            {
                owners = SnapshotOwnerArray.AddOwner(owners, owner);
            }
        }

        public bool RemoveOwner(IDocumentNodeOwner owner)
        {
            lock (this)
            {
                owners = SnapshotOwnerArray.RemoveOwner(owners, owner);
                return ShallBeDisposed();
            }
        }

        public IDocumentNodeOwner GetOwner(int currentGeneration)
        {
            return SnapshotOwnerArray.GetOwner(owners, currentGeneration);
        }

        public bool ReleaseAsCurrentSnapshot()
        {
            lock (this)
            {
                isCurrent = false;
                return ShallBeDisposed();
            }
        }

        private bool ShallBeDisposed()
        {
            // Disposal is due only when the current flag is cleared and no owners remain;
            // SnapshotOwnerArray.RemoveOwner returns null once the last owner is removed.
            return isCurrent == false && owners == null;
        }
    }
}
