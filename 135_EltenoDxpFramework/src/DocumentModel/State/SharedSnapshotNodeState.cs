/*
 * Base state for snapshot nodes; it captures the generation and the single owner of the
 * SnapshotNodeState it is built from. Per-session owner tracking lives in
 * SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping, keyed by this instance. Owner
 * lookups and the current check read that map and fall back to the captured owner, or to true,
 * when no entry exists. AddOwner, RemoveOwner and ReleaseAsCurrentSnapshot create the entry on
 * demand with GetOrAdd. When the collection reports true from a removal or release,
 * DisposeSnapshotNode detaches the node from its snapshot multiplexor and children and then drops
 * the map entry.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssembly]
    internal class SharedSnapshotNodeState : NodeState, ISnapshotInfo
    {
        /// <summary>
        /// Fixed at construction and exposed through both ISnapshotInfo.Generation and the public
        /// Generation property.
        /// </summary>
        private readonly int generation;
        private readonly IDocumentNodeOwner owner;

        public SharedSnapshotNodeState(SnapshotNodeState snapshotNodeState)
        {
            generation = snapshotNodeState.SnapshotInfo.Generation;
            owner = snapshotNodeState.GetSingletonOwner();
        }

        public override InternalNodeState InternalNodeState
        {
            get { return InternalNodeState.SharedSnapshot; }
        }

        public override SharedSnapshotNodeState AsSharedSnapshotNodeState
        {
            get { return this; }
        }

        public override bool IsSnapshot
        {
            get { return true; }
        }

        /// <summary>
        /// Resolves the owner for the generation of the calling thread's transaction, going through
        /// SnapshotInfo, which is this instance.
        /// </summary>
        public override IDocumentNodeOwner Owner
        {
            get
            {
                int currentThreadGeneration = ThreadTransactionInfo.CurrentInfo.Generation;
                return SnapshotInfo.GetOwner(currentThreadGeneration);
            }
        }

        public override ISnapshotInfo SnapshotInfo
        {
            get { return this; }
        }

        int ISnapshotInfo.Generation
        {
            get { return generation; }
        }

        public int Generation
        {
            get { return generation; }
        }

        public IDocumentNodeOwner MasterDocumentOwner
        {
            get { return owner; }
        }

        private bool IsCurrent
        {
            get
            {
                SnapshotOwnerCollection collection;
                // A missing map entry counts as current; once an entry exists, the collection
                // decides. Dispose removes the entry, so after disposal this reads true again.
                return !SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping.TryGetValue(this, out collection) || collection.IsCurrent;
            }
        }

        public virtual SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotNodeState(this);
        }

        public override void AddOwner(IDocumentNodeOwner owner)
        {
            SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping
                .GetOrAdd(this, SnapshotOwnerCollection.Create)
                .Add(owner);
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedNodeState.Create();
        }

        void ISnapshotInfo.AddOwner(IDocumentNodeOwner owner)
        {
            AddOwner(owner);
        }

        IDocumentNodeOwner ISnapshotInfo.GetOwner(int currentThreadGeneration)
        {
            return GetOwner(currentThreadGeneration);
        }

        void ISnapshotInfo.ReleaseAsCurrentSnapshot(Node thisNode)
        {
            ReleaseAsCurrentSnapshot(thisNode);
        }

        void ISnapshotInfo.RemoveOwner(IDocumentNodeOwner owner, Node thisNode)
        {
            // GetOrAdd creates a collection even when none existed yet; a true result from
            // RemoveOwner triggers disposal of the node.
            if (SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping
                .GetOrAdd(this, SnapshotOwnerCollection.Create)
                .RemoveOwner(owner))
            {
                DisposeSnapshotNode(thisNode);
            }
        }

        bool ISnapshotInfo.IsSnapshotOfLive()
        {
            return IsSnapshotOfLive();
        }

        public SnapshotOwnerCollection CreateSnapshotOwnerCollection()
        {
            return new SnapshotOwnerCollection(new IDocumentNodeOwner[] { owner }, true);
        }

        protected virtual void Dispose()
        {
            SnapshotOwnerCollection collection;
            SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping.TryRemove(this, out collection);
        }

        private bool IsSnapshotOfLive()
        {
            return IsCurrent;
        }

        private IDocumentNodeOwner GetOwner(int currentThreadGeneration)
        {
            SnapshotOwnerCollection collection;
            // Example: with no entry, every generation gets the captured owner; once AddOwner has
            // created an entry, the collection picks the owner for the given generation.
            if (SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping.TryGetValue(this, out collection))
            {
                return collection.GetOwner(currentThreadGeneration);
            }
            else
            {
                return owner;
            }
        }

        private void ReleaseAsCurrentSnapshot(Node thisNode)
        {
            if (SessionOverrides.CurrentOverrides.SnapshotOwnerCollectionMapping.GetOrAdd(this, SnapshotOwnerCollection.Create).ReleaseAsCurrentSnapshot())
            {
                DisposeSnapshotNode(thisNode);
            }
        }

        private void DisposeSnapshotNode(Node thisNode)
        {
            // The node leaves the multiplexor and its non-frozen children drop it as snapshot
            // owner before Dispose clears the map entry; after that, owner lookups fall back to
            // the captured owner.
            thisNode.NodeInternals.SnapshotMultiplexor.Remove(thisNode);
            thisNode.NodeInternals.ForEachNonFrozenChild(childNode => childNode.NodeInternals.RemoveSnapshotOwner(thisNode));
            Dispose();
        }
    }
}
