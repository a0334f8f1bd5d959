using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	/// <summary>
	/// This class contains a master document that contains two sub-documents:
	/// 
	/// A a live master document
	/// A master snapshot document
	/// 
	/// A master document is sharable between sessions in a distributed client.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MasterDocument<T> where T : DocumentNode
	{
		public MasterDocument(MasterSnapshotDocument masterSnapshotDocument, MasterLiveDocument masterLiveDocument, int masterGenerationNumber)
		{
			this.masterSnapshotDocument = masterSnapshotDocument;
			this.masterLiveDocument = masterLiveDocument;
			this.masterGenerationNumber = masterGenerationNumber;

			this.disposeTracker = DisposeTrackerLog<MasterDocument<T>>.CreateDisposeTracker();
		}

		/// <summary>
		/// The snapshot gets its own reference before sharing so it outlives this method; the
		/// subtree is shared and the factory run before the command history can be used from other
		/// threads.
		/// </summary>
		public static MasterDocument<T> Create(T document, CommandHistory commandHistory)
		{
			SnapshotDocument snapshotDocument = commandHistory.SnapshotDocumentManager.CreateSnapshotDocument(document, commandHistory);
			snapshotDocument.IncreaseReferenceCount();

			MasterLiveDocument masterLiveDocument;
			using (Timing.BeginBlock("Node.ShareSubTree"))
			{
				SharedComponentFactory sharedComponentFactory = new SharedComponentFactory(true);
				snapshotDocument.Share();
				document.ShareSubTree(sharedComponentFactory);
				sharedComponentFactory.Run();
			}

			// Note! The root node is not shared! Therefore the snapshot root node must be the first actor to set stuff
			// on the root node since after this point the commandHistory can be shared between threads.

			MasterDocumentDisposer masterDocumentDisposer = new MasterDocumentDisposer(commandHistory, document, snapshotDocument);
			masterLiveDocument = new MasterLiveDocument(masterDocumentDisposer);
			// The disposer is counted once for the live document; the snapshot wrapper is built on
			// the same disposer.
			masterDocumentDisposer.IncreaseReferenceCount();

			MasterDocument<T> retval = new MasterDocument<T>(new MasterSnapshotDocument(masterDocumentDisposer), masterLiveDocument, commandHistory.CurrentGenerationNumber);

			return retval;
		}

		/// <summary>
		/// Drops the references taken at creation; each session history holds its own pair, so the
		/// document lives until the last one is released.
		/// </summary>
		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);

			masterLiveDocument.DecreaseReferenceCount();
			masterLiveDocument = null;

			masterSnapshotDocument.DecreaseReferenceCount();
			masterSnapshotDocument = null;
		}

		/// <summary>
		/// Each session adds one reference to both master parts and gets a fresh undo manager, so
		/// undo history is never shared between sessions.
		/// </summary>
		public CommandHistory CreateCommandHistoryForSession(ApplicationThread applicationThread, IServiceProvider serviceProvider, DocumentViewManager documentViewManager)
		{
			SessionOverrides.CurrentOverrides.EnableOverridesForSessionOnSharedDocument();

			masterLiveDocument.IncreaseReferenceCount();
			masterSnapshotDocument.IncreaseReferenceCount();
			SnapshotDocument snapshotDocument = masterSnapshotDocument.SnapshotDocument;

			UndoRedoManager undoRedoManager = new UndoRedoManager(false);
			// The initial view is attached before the command history is built, and the snapshot
			// is bound to that history afterwards.
			documentViewManager.AttachInitialDocumentView();
			CommandHistory commandHistory = new CommandHistory(applicationThread, serviceProvider, masterGenerationNumber, undoRedoManager, masterLiveDocument, masterSnapshotDocument, snapshotDocument, documentViewManager);

			snapshotDocument.InitForSession(commandHistory);

			return commandHistory;
		}

		#region Data members
		private readonly int masterGenerationNumber;
		private MasterSnapshotDocument masterSnapshotDocument;
		private MasterLiveDocument masterLiveDocument;
		private Internal.DisposeTracker disposeTracker;
		#endregion
	}
}
