/*
 * Reference-counted holder for the snapshot side of a master document, mirroring
 * MasterLiveDocument. The count starts at one and changes under a lock. Reaching zero releases one
 * reference on the shared MasterDocumentDisposer and clears the link. SnapshotDocument forwards to
 * the disposer, so it can be read only while the count is above zero.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class MasterSnapshotDocument
	{
		private int referenceCount;
		private MasterDocumentDisposer masterDocumentDisposer;

		private DisposeTracker disposeTracker;

		public MasterSnapshotDocument(MasterDocumentDisposer masterDocumentDisposer)
		{
			this.referenceCount = 1;
			this.masterDocumentDisposer = masterDocumentDisposer;

			this.disposeTracker = DisposeTrackerLog<MasterSnapshotDocument>.CreateDisposeTracker();
		}

		#region public methods
		public SnapshotDocument SnapshotDocument
		{
			get
			{
				// After the count reaches zero the disposer field is null, so this must not be
				// read then.
				return this.masterDocumentDisposer.SnapshotDocument;
			}
		}
		#endregion

		#region internal methods
		internal void IncreaseReferenceCount()
		{
			lock (this)
			{
				if (this.referenceCount <= 0)
				{
					throw ExceptionHelper.InvalidOperation("Corrupt reference count.");
				}
				this.referenceCount++;
			}
		}

		internal void DecreaseReferenceCount()
		{
			bool dispose = false;

			lock (this)
			{
				if (this.referenceCount <= 0)
				{
					throw ExceptionHelper.InvalidOperation("Corrupt reference count.");
				}
				this.referenceCount--;
				if (this.referenceCount == 0)
				{
					dispose = true;
				}
			}
			if (dispose)
			{
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);

				this.masterDocumentDisposer.DecreaseReferenceCount();
				this.masterDocumentDisposer = null;
			}
		}
		#endregion
	}
}
