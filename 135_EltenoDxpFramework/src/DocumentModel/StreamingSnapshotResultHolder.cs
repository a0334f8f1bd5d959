/*
 * Shares one document snapshot among StreamingSnapshotResult instances by reference counting, with
 * every mutable field accessed under threadLock. The count starts at 1 for the creator. When the
 * count returns to 0, the snapshot is disposed and nulled; after that, increments and decrements
 * throw and Read fails. While references remain, ExchangeSnapshot swaps in a fresh snapshot of the
 * live node.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal sealed class StreamingSnapshotResultHolder<TNode>
		where TNode : DocumentNode
	{
		private int refCount;
		private Snapshot<TNode> currentSnapshot;
		private readonly TNode liveNode;
		private readonly object threadLock = new object();

		public StreamingSnapshotResultHolder(Snapshot<TNode> currentSnapshot, TNode liveNode)
		{
			this.liveNode = liveNode;
			lock (threadLock)
			{
				this.currentSnapshot = currentSnapshot;
				refCount = 1;
			}
		}

		public Snapshot<TNode> CurrentSnapshot
		{
			get
			{
				lock (threadLock)
				{
					return currentSnapshot;
				}
			}
		}

		public TNode LiveNode
		{
			get { return liveNode; }
		}

		[DoNotUseOutsideAssembly]
		internal void ExchangeSnapshot()
		{
			lock (threadLock)
			{
				// A null snapshot means the count already reached zero, so there is nothing to
				// replace.
				if (currentSnapshot == null)
					return;
				Snapshot<TNode> oldSnapshot = currentSnapshot;
				currentSnapshot = Snapshot<TNode>.Create(liveNode);
				oldSnapshot.Dispose();
			}
		}

		public void Read([InstantHandle] Action<TNode> action)
		{
			Snapshot<TNode> snapshotReference;
			lock (threadLock)
			{
				if (currentSnapshot == null)
					throw new InvalidOperationException("Attempt to read from a disposed instance");
				// A clone is taken under the lock and read outside it. A concurrent exchange or
				// final release that disposes the current snapshot therefore leaves a running
				// action untouched, and the lock is not held while the action runs.
				snapshotReference = currentSnapshot.Clone();
			}
			try
			{
				snapshotReference.Read(action);
			}
			finally
			{
				snapshotReference.Dispose();
			}
		}

		public void DecRefCount()
		{
			lock (threadLock)
			{
				if (refCount == 0)
					throw new InvalidOperationException(
						"Attempt to decrement the reference count on an object which has been disposed");
				refCount--;
				if (refCount == 0 && currentSnapshot != null)
				{
					currentSnapshot.Dispose();
					currentSnapshot = null;
				}
			}
		}

		public void IncRefCount()
		{
			lock (threadLock)
			{
				if (refCount == 0)
					throw new InvalidOperationException(
						"Attempt to increment the reference count on an object which has been disposed");
				refCount++;
			}
		}
	}
}
