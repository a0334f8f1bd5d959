/*
 * Keeps a reference count for a master document and, when the last reference is released, tears
 * down the live tree, its snapshot and the command history on the application thread. The count
 * starts at one. IncreaseReferenceCount and DecreaseReferenceCount change it under a lock and
 * throw once it has reached zero. The final decrement clears the dispose tracker immediately and
 * queues the teardown asynchronously. The teardown runs under a fresh SessionOverrides bound to
 * the command history, and the caller's overrides are put back afterwards.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel.State;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class MasterDocumentDisposer
	{
		private readonly CommandHistory commandHistory;

		private int referenceCount;
		private DocumentNode rootNode;
		private SnapshotDocument snapshotDocument;

		private DisposeTracker disposeTracker;

		public MasterDocumentDisposer(CommandHistory commandHistory, DocumentNode rootNode, SnapshotDocument snapshotDocument)
		{
			this.referenceCount = 1;

			this.rootNode = rootNode;
			this.commandHistory = commandHistory;
			this.snapshotDocument = snapshotDocument;

			this.disposeTracker = DisposeTrackerLog<MasterDocumentDisposer>.CreateDisposeTracker();

			CorePerformanceCounters.DocumentModelFramework.MasterDocumentCreated();
		}

		#region public methods
		public SnapshotDocument SnapshotDocument
		{
			get
			{
				return this.snapshotDocument;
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
			// The decision is taken inside the lock but acted on after it, so the teardown is
			// queued without holding the lock.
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

				this.commandHistory.ApplicationThread.InvokeAsynchronously2(new ApplicationInvocation(delegate
				{
					SessionOverrides oldOverrides = SessionOverrides.CurrentOverrides;
					try
					{
						// The teardown runs under its own session overrides so that session-scoped
						// lookups resolve against this command history.
						SessionOverrides.CurrentOverrides = new SessionOverrides();
						SessionOverrides.CurrentOverrides.AssignCommandHistoryToSession(this.commandHistory);

						using (Timing.BeginBlock("Node.UnshareSubTree"))
						{
							SharedComponentFactory sharedComponentFactory = new SharedComponentFactory(false);
							// The snapshot's shared flag is cleared first. The snapshot and live
							// subtrees are then handed to one factory, and it is run only after
							// both have been given to it.
							this.snapshotDocument.UnShare();
							this.snapshotDocument.RootSnapshotNode.UnShareSnapshotSubTree(sharedComponentFactory);
							this.rootNode.UnshareSubTree(sharedComponentFactory);
							sharedComponentFactory.Run();
						}

						// This releases the disposer's reference on the snapshot document. If it
						// was the last one, the snapshot detaches and removes itself from the
						// manager.
						this.snapshotDocument.DecreaseReferenceCount();

						// Stepping the generation also drops the manager's cached current
						// snapshot.
						this.commandHistory.SnapshotDocumentManager.StepGeneration();

						using (DocumentView.BeginUse(this.commandHistory.LiveDocumentViewManager.GetMasterDocumentView()))
						{
							this.rootNode.ImmediateDispose();
						}
						this.commandHistory.Dispose();

						SessionOverrides.CurrentOverrides.ClearCommandHistory();

						CorePerformanceCounters.DocumentModelFramework.MasterDocumentDisposed();
					}
					finally
					{
						// Restored in finally so that a failure during teardown still leaves the
						// thread's previous overrides in place.
						SessionOverrides.CurrentOverrides = oldOverrides;
					}
				}));
			}
		}
		#endregion
	}
}
