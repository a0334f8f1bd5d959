/*
 * Base state for a node inside a document snapshot. One unsigned field packs the snapshot
 * generation together with a flag marking the snapshot as current, and an owner array, null when
 * empty, records who holds the node. Owner resolves the owner for the calling thread's transaction
 * generation. Once the node is neither current nor owned, ReleaseAsCurrentSnapshot and RemoveOwner
 * detect this under a lock on the instance and then dispose the node outside the lock.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal class SnapshotNodeState : NodeState, ISnapshotInfo
    {
        /// <summary>
        /// The top bit of generationAndIsCurrent marks the snapshot as current; the lower 31 bits
        /// hold the generation.
        /// </summary>
        private const uint CURRENT_SNAPSHOT = 1U << 31;

        private uint generationAndIsCurrent;
        private IDocumentNodeOwner[] owners;

        public SnapshotNodeState(int generation)
        {
            // A fresh snapshot starts as current with no owners. Generation 5 packs to 0x80000005,
            // and Generation masks it back to 5.
            generationAndIsCurrent = SnapshotNodeState.CURRENT_SNAPSHOT | (uint)generation;
        }

        public SnapshotNodeState(SharedSnapshotNodeState sharedSnapshotNodeState)
        {
            // Built from a shared snapshot state, the node is not current and has the master
            // document owner as its only owner.
            generationAndIsCurrent = (uint)sharedSnapshotNodeState.Generation;
            owners = new[] { sharedSnapshotNodeState.MasterDocumentOwner };
        }

        public override InternalNodeState InternalNodeState
        {
            get { return InternalNodeState.Snapshot; }
        }

        public override SnapshotNodeState AsSnapshotNodeState
        {
            get { return this; }
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedNodeState.Create();
        }

        public override IDocumentNodeOwner Owner
        {
            get
            {
                // The owner is chosen by the calling thread's transaction generation, not by the
                // snapshot's own generation.
                int currentGeneration = ThreadTransactionInfo.CurrentInfo.Generation;
                return SnapshotInfo.GetOwner(currentGeneration);
            }
        }

        public override ISnapshotInfo SnapshotInfo
        {
            get { return this; }
        }

        protected int Generation
        {
            get { return (int)(generationAndIsCurrent & ~(SnapshotNodeState.CURRENT_SNAPSHOT)); }
        }

        internal IDocumentNodeOwner GetSingletonOwner()
        {
            lock (this)
            {
                // Exactly one owner is required, as is the case right after construction from a
                // shared state.
                if (owners.Length != 1)
                {
                    throw ExceptionHelper.InvalidOperation(
                        "Attempt to get singleton owner from a snapshot node with {0} owners.", owners.Length);
                }
                return owners[0];
            }
        }

        private bool IsCurrent
        {
            get
            {
                return (generationAndIsCurrent & SnapshotNodeState.CURRENT_SNAPSHOT) == SnapshotNodeState.CURRENT_SNAPSHOT;
            }

            set
            {
                if (value)
                {
                    generationAndIsCurrent |= SnapshotNodeState.CURRENT_SNAPSHOT;
                }
                else
                {
                    generationAndIsCurrent &= ~SnapshotNodeState.CURRENT_SNAPSHOT;
                }
            }
        }

        private bool ShallBeDisposed()
        {
            return !IsCurrent && owners == null;
        }

        private void ReleaseAsCurrentSnapshot(Node thisNode)
        {
            bool shallBeDisposed;
            lock (this)
            {
                IsCurrent = false;
                // The disposal decision is taken under the lock, but the disposal itself runs
                // after the lock is released.
                shallBeDisposed = ShallBeDisposed();
            }

            if (shallBeDisposed)
            {
                DisposeSnapshotNode(thisNode);
            }
        }

        private IDocumentNodeOwner GetOwner(int currentThreadGeneration)
        {
            // SnapshotOwnerArray.GetOwner scans from the end for the first owner whose generation
            // is not above the given one. With owners of generations 3 and 7, generation 5 yields
            // the generation 3 owner, and generation 2 yields none, which throws here.
            IDocumentNodeOwner owner = SnapshotOwnerArray.GetOwner(owners, currentThreadGeneration);
            if (owner == null)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Snapshot has no owner in generation '{0}'.", currentThreadGeneration);
            }

            return owner;
        }

        public override void AddOwner(IDocumentNodeOwner owner)
        {
            lock (this)
            {
                // Owners are appended, so the array stays in insertion order for the backward scan
                // in GetOwner.
                owners = SnapshotOwnerArray.AddOwner(owners, owner);
            }
        }

        bool ISnapshotInfo.IsSnapshotOfLive()
        {
            return IsSnapshotOfLive();
        }

        private bool IsSnapshotOfLive()
        {
            lock (this)
            {
                return IsCurrent;
            }
        }

        void ISnapshotInfo.ReleaseAsCurrentSnapshot(Node thisNode)
        {
            ReleaseAsCurrentSnapshot(thisNode);
        }

        void ISnapshotInfo.RemoveOwner(IDocumentNodeOwner owner, Node thisNode)
        {
            bool shallBeDisposed;
            lock (this)
            {
                // Removing an owner that is not present throws. Removing the last one leaves null,
                // so ShallBeDisposed can then become true.
                owners = SnapshotOwnerArray.RemoveOwner(owners, owner);
                shallBeDisposed = ShallBeDisposed();
            }

            if (shallBeDisposed)
            {
                DisposeSnapshotNode(thisNode);
            }
        }

        private void DisposeSnapshotNode(Node thisNode)
        {
            // First the node leaves the snapshot multiplexor, then each non-frozen child drops
            // this node as a snapshot owner. Only after that is the state replaced by the disposed
            // one from CreateDisposedNodeState, which subclasses override.
            thisNode.NodeInternals.SnapshotMultiplexor.Remove(thisNode);
            thisNode.NodeInternals.ForEachNonFrozenChild(childNode => childNode.NodeInternals.RemoveSnapshotOwner(thisNode));
            thisNode.NodeInternals.NodeState = CreateDisposedNodeState();
        }

        void ISnapshotInfo.AddOwner(IDocumentNodeOwner owner)
        {
            AddOwner(owner);
        }

        IDocumentNodeOwner ISnapshotInfo.GetOwner(int currentThreadGeneration)
        {
            return GetOwner(currentThreadGeneration);
        }

        int ISnapshotInfo.Generation
        {
            get { return Generation; }
        }

        public override bool IsSnapshot
        {
            get { return true; }
        }

        public virtual NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedSnapshotNodeState(this);
        }
    }
}
