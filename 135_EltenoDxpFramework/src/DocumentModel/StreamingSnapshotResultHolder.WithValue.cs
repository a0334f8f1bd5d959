using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[Elteno.Dxp.Internal.FriendVisibleAttribute(false)]
	internal sealed class StreamingSnapshotResultHolder<TNode, TValue> where TNode : DocumentNode
	{
		public StreamingSnapshotResultHolder(Snapshot<TNode> currentSnapshot, TNode liveNode, TValue value)
		{
			this.currentSnapshot = currentSnapshot;
			this.liveNode = liveNode;
			this.value = value;
			// The creator holds the first reference; the snapshot is released when DecRefCount
			// brings this back to zero.
			refCount = 1;
		}

		public Snapshot<TNode> CurrentSnapshot
		{
			get { return currentSnapshot; }
		}

		public TNode LiveNode
		{
			get { return liveNode; }
		}

		public TValue Value
		{
			get { return value; }
		}

		/// <summary> If we have a snapshot, destroy it and create a new one based on the current live state
		/// Other threads using the old snapshot probably don't want this done under them 
		/// therefore, this method should only be called when no snapshots have been retrieved (and not disposed)</summary>
		[Elteno.Dxp.Internal.FriendVisibleAttribute(false)]
		internal void ExchangeSnapshot()
		{
			// A null snapshot means the count has reached zero, so there is nothing to replace.
			if (currentSnapshot == null) return;
			var old = currentSnapshot;
			// The replacement is created before the old snapshot is disposed, so currentSnapshot
			// never refers to a disposed snapshot.
			currentSnapshot = Snapshot<TNode>.Create(liveNode);
			old.Dispose();
		}

		public void Read([Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandleAttribute] Action<TNode> action)
		{
			if (currentSnapshot == null) throw new InvalidOperationException("Attempt to read from a disposed instance");
			// Each read works on its own clone, which is disposed afterwards, so the held snapshot
			// stays valid for later reads.
			using (var snapshot = currentSnapshot.Clone())
			{
				snapshot.Read(action);
			}
		}

		public void DecRefCount()
		{
			// Zero means the snapshot was already released; the count never goes back up from
			// zero.
			if (refCount == 0)
				throw new InvalidOperationException("Attempt to decrement the reference count on an object which has been disposed");
			refCount--;
			if (refCount == 0 && currentSnapshot != null)
			{
				currentSnapshot.Dispose();
				currentSnapshot = null;
			}
		}

		public void IncRefCount()
		{
			if (refCount == 0)
				throw new InvalidOperationException("Attempt to increment the reference count on an object which has been disposed");
			refCount++;
		}

		private int refCount;
		private Snapshot<TNode> currentSnapshot;
		private readonly TValue value;
		private readonly TNode liveNode;
	}
}
