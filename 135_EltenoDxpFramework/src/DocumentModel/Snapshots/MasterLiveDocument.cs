/*
 * Reference-counted holder for the live side of a master document, with the count starting at one
 * and changed only under a lock. When the count drops to zero, it releases its single reference on
 * the shared MasterDocumentDisposer and drops the link. The master is therefore torn down only
 * after this holder and every other holder of that disposer have let go.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class MasterLiveDocument
	{
		private int referenceCount;
		private MasterDocumentDisposer masterDocumentDisposer;

		private DisposeTracker disposeTracker;

		public MasterLiveDocument(MasterDocumentDisposer masterDocumentDisposer)
		{
			this.referenceCount = 1;
			this.masterDocumentDisposer = masterDocumentDisposer;

			this.disposeTracker = DisposeTrackerLog<MasterLiveDocument>.CreateDisposeTracker();
		}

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

				// Called outside the lock, exactly once, because the zero check above makes any
				// later decrement throw first.
				this.masterDocumentDisposer.DecreaseReferenceCount();
				this.masterDocumentDisposer = null;
			}
		}
		#endregion
	}
}
