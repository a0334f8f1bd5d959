/*
 * Maps one live node to the snapshot copies made of it, so that a lookup can pick the node that
 * fits the calling thread's transaction. GetNode returns the live node when no transaction is open
 * or the transaction works on live data. Otherwise it returns the snapshot for the transaction's
 * generation. State is kept in two modes: unshared, where the live node and the snapshot array sit
 * in fields guarded by locking this instance, and shared, where writes go to per-session overrides
 * in SessionOverrides.CurrentOverrides. In shared mode, reads fall back to the fields when the
 * current session has no override. Share and UnShare switch the mode.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A snapshot multiplexor contains a single union of snapshot nodes, enabling lookup by generation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SnapshotMultiplexor
    {
        /// <summary>
        /// Captured once at construction, so it keeps the first live node's hash even after
        /// LiveNode is replaced or set to null.
        /// </summary>
        private readonly int liveNodeHashCode;
        private Node liveNode;

        // Access to non-shared fields are protected by locking this instance.
        // Shared fields must be protected using a shared set of locks (e.g., in the Runtime).
        private bool isShared;
        /// <summary>
        /// Starts null; the SnapshotMultiplexorArray helpers take it and return the array to store
        /// back.
        /// </summary>
        private Node[] snapshots;

        internal SnapshotMultiplexor(Node liveNode)
        {
            isShared = false;
            // Calling GetHashCode on a null liveNode throws here, so a multiplexor always starts
            // with a live node.
            liveNodeHashCode = liveNode.GetHashCode();
            this.liveNode = liveNode;
        }

        internal int LiveNodeHashCode
        {
            get { return liveNodeHashCode; }
        }

        internal Node LiveNode
        {
            get
            {
                // In shared mode the current session's override wins, and the field is the
                // fallback when there is none.
                if (isShared)
                {
                    return SharedGetLiveNode();
                }
                else
                {
                    return liveNode;
                }
            }
            set
            {
                // Shared mode writes only the current session's override and leaves the field
                // unchanged for other sessions.
                if (isShared)
                {
                    SharedSetLiveNode(value);
                }
                else
                {
                    liveNode = value;
                }
            }
        }


        internal DocumentNode LiveDocumentNode
        {
            get
            {
                // Direct cast, so a live node that is not a DocumentNode throws
                // InvalidCastException, while null is returned as null.
                return (DocumentNode)LiveNode;
            }
        }

        internal void DetachFromLiveNode()
        {
            // Goes through the setter, so in shared mode only the current session sees the node as
            // detached.
            LiveNode = null;
        }

        internal void Add(Node node)
        {
            // Only nodes in the Snapshot internal state are accepted; any other state throws
            // before anything is stored.
            if (node.InternalNodeState != InternalNodeState.Snapshot)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to add non-snapshot node to cross-reference mux.");
            }
            if (!isShared)
            {
                lock(this)
                {
                    // The helper returns the array to keep, so the read and the reassignment must
                    // stay inside one lock.
                    snapshots = SnapshotMultiplexorArray.AddNode(snapshots, node);
                }
            }
            else
            {
                // The first shared write in a session creates this multiplexor's override through
                // GetOrAdd, and later changes in that session go to the override.
                SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping.GetOrAdd(this,
                    SnapshotMultiplexorCollection.CreateOverride).AddNode(node);
            }
        }

        internal void Remove(Node node)
        {
            if (!isShared)
            {
                // Locking is required since the nodes are being accessed by other snapshots.

                lock (this)
                {
                    snapshots = SnapshotMultiplexorArray.Remove(snapshots, node);
                }
            }
            else
            {
                SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping.GetOrAdd(this,
                    SnapshotMultiplexorCollection.CreateOverride).Remove(node);
            }
        }

        internal Node GetNode()
        {
            // CurrentInfo is read only after HasOpenTransaction confirms that a transaction
            // exists.
            if (!ThreadTransactionInfo.HasOpenTransaction)
            {
                return LiveNode;
            }
            ThreadTransactionInfo txInfo = ThreadTransactionInfo.CurrentInfo;
            if (txInfo.OperatesOnLive)
            {
                return LiveNode;
            }
            // The transaction's generation picks the snapshot, so two reads opened at different
            // generations can get different nodes.
            int generation = txInfo.Generation;
            
            if (!isShared)
            {
                return SnapshotMultiplexorArray.GetNode(this.snapshots, generation);
            }
            else
            {
                SnapshotMultiplexorCollection snapshotMultiplexorCollection;

                if (!SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping
                    .TryGetValue(this, out snapshotMultiplexorCollection))
                {
                    // When the session has no override yet, the shared base array is used.
                    return SnapshotMultiplexorArray.GetNode(this.snapshots, generation);
                }

                return snapshotMultiplexorCollection.GetNode(generation);
            }
        }

        /// <summary>
        /// Removes the &quot;active-ness&quot; of the node by kicking it out as the thread shapshot.
        /// If this node is currently thread-current snapshot of a multiplexor, this method causes subsequent
        /// calls to GetNode() to return the live node instead of the snapshot. It is only possible direct effects of this 
        /// method on this node. Since all parent nodes are also currently multiplexing their snapshots, calling GetNode
        /// on a detached node will find a parent that is still valid. 
        /// </summary>
        public bool DropSnapshot()
        {
            // Returns true only when a current snapshot existed and was released; when false,
            // nothing changes.
            Node currentSnapshot = GetCurrentSnapshot();

            if (currentSnapshot != null)
            {
                currentSnapshot.NodeInternals.ReleaseAsCurrentSnapshot();
                return true;
            }
            return false;
        }

        internal Node GetCurrentSnapshot()
        {
            if (!isShared)
            {
                lock (this)
                {
                    return SnapshotMultiplexorArray.GetCurrentSnapshot(this.snapshots);
                }
            }
            else
            {
                SnapshotMultiplexorCollection snapshotMultiplexorCollection;

                if (!SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping
                    .TryGetValue(this, out snapshotMultiplexorCollection))
                {
                    // The fallback reads the base array under the same lock that unshared writers
                    // take.
                    lock (this)
                    {
                        return SnapshotMultiplexorArray.GetCurrentSnapshot(this.snapshots);
                    }
                }
                else
                {
                    return snapshotMultiplexorCollection.GetCurrentSnapshot();
                }
            }
        }

        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }

        protected void SharedSetLiveNode(Node value)
        {
            SessionOverrides.CurrentOverrides.SetLiveNode(this, value);
        }

        protected Node SharedGetLiveNode()
        {
            Node liveNode;
            // When the session has no override, the field is returned, so sessions that never set
            // a live node see the value from before sharing.
            if (SessionOverrides.CurrentOverrides.TryGetLiveNode(this, out liveNode))
            {
                return liveNode;
            }
            else
            {
                return this.liveNode;
            }
        }

        protected bool IsShared
        {
            get
            {
                return this.isShared;
            }
        }

        public virtual void Share(SharedComponentFactory sharedComponentFactory)
        {
            // Only the flag flips; the existing fields stay as the fallback for sessions without
            // overrides.
            this.isShared = true;
        }

        public virtual void UnShare(SharedComponentFactory sharedComponentFactory)
        {
            this.isShared = false;
        }

        public SnapshotMultiplexorCollection CreateOverride()
        {
            // The new collection is built from the current snapshots array at the time of the
            // call.
            return new SnapshotMultiplexorCollection(snapshots);
        }

        public void AddNullValueToSnapshots(StyledPropertyName propertyName, ValiditySpan validitySpan)
        {
            // A single null-value object is built for the property and validity span and handed to
            // the array helper or the session override.
            var nullValue = new NullableUndoablePropertyNullValue(validitySpan, propertyName);
            if (!isShared)
            {
                lock (this)
                {
                    SnapshotMultiplexorArray.AddNullValueToSnapshots(nullValue, snapshots);
                }
            }
            else
            {
                SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping.GetOrAdd(this,
                    SnapshotMultiplexorCollection.CreateOverride).AddNullValueToSnapshots(nullValue);
            }
        }

        public void UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            // Unshared updates run under the lock because other snapshots read the same array.
            if (!isShared)
            {
                lock (this)
                {
                    SnapshotMultiplexorArray.UpdateValiditySpanInSnapshots(snapshots, snapshotGeneration, documentViewKey, validitySpan);
                }
            }
            else
            {
                SessionOverrides.CurrentOverrides.SnapshotMultiplexorCollectionMapping.GetOrAdd(this,
                                   SnapshotMultiplexorCollection.CreateOverride).UpdateValiditySpanInSnapshots(snapshotGeneration, documentViewKey, validitySpan);
            }
        }
    }
}
