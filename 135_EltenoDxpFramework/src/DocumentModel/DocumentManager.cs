/*
 * Holds one live document node together with its command history, file name, title, save location,
 * save settings, data section keys and dirty state, and tears all of these down again. Each
 * factory builds the instance through the private constructor and then calls SetCommandHistory,
 * which hooks the history into the session overrides, the document node and the progress service.
 * After Share, the same document can be served by extra session managers, each with its own
 * command history obtained from the master document. Dirty tracking compares the undo stack state
 * id with the one stored at the last save. As a service provider, the manager answers three
 * service types itself and passes every other request to its owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Document nodes reach this manager as their owner through IDocumentNodeOwner, and reach
	/// services through it as an IServiceProvider.
	/// </summary>
	internal sealed class DocumentManager<T> : IDocumentManager, IDocumentNodeOwner, IServiceProvider
		where T : DocumentNode
	{
		/// <summary>
		/// Fallback provider: GetService hands every service type it does not answer itself to this
		/// object.
		/// </summary>
		private readonly IServiceProvider owner;
		/// <summary>
		/// Set to a new Guid in the constructor, so each session manager built for a shared
		/// document gets its own id.
		/// </summary>
		private readonly Guid id;
		private T document;
		private CommandHistory commandHistory;
		private string currentFileName;
		/// <summary>
		/// Undo state id recorded at the last SetNotDirty, or a fresh random Guid after SetDirty;
		/// IsDirty compares against it.
		/// </summary>
		private Guid stateIdOfUndoStackAtLastSave;
		private string title;
		private object saveSettings;
		private object loadReport;
		private object compatibilityData;
		/// <summary>
		/// Stays null until SetDataSectionKeys runs; a non-null value marks the keys as already
		/// set.
		/// </summary>
		private List<IDisposableValue<string>> readableDataSectionKeys;
		private IDisposableValue<string> readWriteDataSectionKey;
		private readonly ParameterManager parameterManager;
		private FileMetadata dxpFileMetadata;
		private readonly DocumentLocation documentOrigin;
		/// <summary>
		/// Stays null until a save or an explicit assignment; until then the getter falls back to
		/// documentOrigin.
		/// </summary>
		private DocumentLocation documentSaveLocation;
		/// <summary>
		/// Non-null only after Share; it allows session managers to be created and sends Dispose
		/// down the shared path.
		/// </summary>
		private MasterDocument<T> masterDocument;
		/// <summary>
		/// Needs document to be non-null, because it makes this manager the node's owner. For a
		/// shared document, each new session manager takes over that owner role.
		/// </summary>
		private void SetCommandHistory(CommandHistory commandHistory)
		{
			this.commandHistory = commandHistory;
			SessionOverrides.CurrentOverrides.AssignCommandHistoryToSession(commandHistory);
			document.DocumentNodeInternals.SetDocumentManagerAsOwner(this);
			Services.Extensions.GetService<ProgressService>(this).SetCommandHistory(commandHistory);
		}
		/// <summary>
		/// Builds a manager for a new or loaded document with an empty UndoRedoManager. The initial
		/// document view is attached before the CommandHistory is built around the view manager.
		/// </summary>
		internal static DocumentManager<T> Create(T document, IServiceProvider owner, FileMetadata dxpFileMetadata, DocumentLocation documentOrigin, ParameterManager parameterManager, bool serializeUsingWorkerThread, DocumentViewManager documentViewManager)
		{
			var dm = new DocumentManager<T>(document, owner, dxpFileMetadata, documentOrigin, parameterManager);

			var cm = new UndoRedoManager(serializeUsingWorkerThread);

			documentViewManager.AttachInitialDocumentView();

			var ch = new CommandHistory(owner.GetService<ApplicationThread>(), dm, 0, cm, null, null, null, documentViewManager);
			dm.SetCommandHistory(ch);

			return dm;
		}

		/// <summary>
		/// Rebuilds the undo and redo stacks from the "UndoStack" and "RedoStack" zip entries and
		/// leaves file metadata null. The two streams are closed as soon as the UndoRedoManager
		/// constructor returns, so it must read everything it needs during construction.
		/// </summary>
		internal static DocumentManager<T> CreateForCrashDump(T document, IServiceProvider owner, DocumentLocation documentOrigin, ParameterManager parameterManager, bool serializeUsingWorkerThread, PersistedUndoRedoManager persistedUndoRedoManager, ZipReader zReader, DocumentViewManager documentViewManager)
		{
			var dm = new DocumentManager<T>(document, owner, null, documentOrigin, parameterManager);
			UndoRedoManager cm = null;
			using (Stream undoStackStream = zReader.Stream4Entry("UndoStack"))
			using (Stream redoStackStream = zReader.Stream4Entry("RedoStack"))
			{
				cm = new UndoRedoManager(serializeUsingWorkerThread, persistedUndoRedoManager, undoStackStream, redoStackStream, dm);
			}

			var ch = new CommandHistory(owner.GetService<ApplicationThread>(), dm, 0, cm, null, null, null, documentViewManager);
			dm.SetCommandHistory(ch);
			return dm;
		}

		/// <summary>
		/// Reuses this manager's parameter manager and origin for the new session.
		/// </summary>
		internal DocumentManager<T> CreateSessionDocumentManagerForSharedDocument(IServiceProvider owner, DocumentViewManager documentViewManager)
		{
			return this.CreateSessionDocumentManagerForSharedDocument(owner, this.parameterManager, this.documentOrigin, documentViewManager);
		}

		/// <summary>
		/// Session document managers created by this method are supposed to be used along with master document manager
		/// </summary>
		/// <param name="owner">Service Provider.</param>
		/// <param name="parameterManager">Parameter manager.</param>
		/// <param name="documentLocation">Document location.</param>
		/// <param name="documentViewManager">Document view manager.</param>
		public DocumentManager<T> CreateSessionDocumentManagerForSharedDocument(IServiceProvider owner, ParameterManager parameterManager, DocumentLocation documentLocation, DocumentViewManager documentViewManager)
		{
			// The session manager shares this manager's document instance and file metadata. It is
			// built before the shared check, so for an unshared document it is dropped without
			// ever getting a command history.
			DocumentManager<T> sessionDm = new DocumentManager<T>(document, owner, dxpFileMetadata, documentLocation, parameterManager);

			sessionDm.Title = Title;

			if (masterDocument == null)
			{
				throw new InvalidOperationException("Attempt to create a document session for a document that is not shared.");
			}

			// Construct session-level command history.
			CommandHistory sessionCommandHistory = masterDocument.CreateCommandHistoryForSession(owner.GetService<ApplicationThread>(), sessionDm, documentViewManager);

			// Also makes sessionDm the owner of the shared document node.
			sessionDm.SetCommandHistory(sessionCommandHistory);
			return sessionDm;
		}

		/// <summary>
		/// Leaves commandHistory null, so the caller must follow up with SetCommandHistory. Until
		/// then IsDirty reads the undo state id as Guid.Empty.
		/// </summary>
		private DocumentManager(T document, IServiceProvider owner, FileMetadata dxpFileMetadata, DocumentLocation documentOrigin, ParameterManager parameterManager)
		{
			this.id = Guid.NewGuid();
			this.document = document;
			this.owner = owner;
			this.dxpFileMetadata = dxpFileMetadata;
			this.documentOrigin = documentOrigin;
			this.parameterManager = parameterManager;
		}

		/// <summary>
		/// The keys can be set only once, under a lock on this instance. ToList copies the
		/// sequence, so later changes to the caller's collection have no effect here. A first call
		/// with no readable keys still stores an empty list, so a second call throws.
		/// </summary>
		internal void SetDataSectionKeys(IEnumerable<IDisposableValue<string>> readableDataSectionKeys, IDisposableValue<string> readWriteDataSectionKey)
		{
			lock (this)
			{
				if (this.readableDataSectionKeys != null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to overwrite the embedded data section key.");
				}
				else
				{
					this.readableDataSectionKeys = readableDataSectionKeys.ToList();
					this.readWriteDataSectionKey = readWriteDataSectionKey;
				}
			}
		}

		/// <summary>
		/// A null readable key becomes an empty array rather than null, so the one-time guard still
		/// takes effect.
		/// </summary>
		internal void SetDataSectionKeys(IDisposableValue<string> readableDataSectionKey, IDisposableValue<string> readWriteDataSectionKey)
		{
			if (readableDataSectionKey != null)
			{
				SetDataSectionKeys(new IDisposableValue<string>[] { readableDataSectionKey }, readWriteDataSectionKey);
			}
			else
			{
				SetDataSectionKeys(new IDisposableValue<string>[0], readWriteDataSectionKey);
			}
		}

		/// <summary>
		/// Yields a clone of each readable key and then of the writable key, in the same order as
		/// ReadableDataSectionKeys. Being an iterator, it runs only when enumerated, outside the
		/// lock, and needs SetDataSectionKeys to have run first.
		/// </summary>
		internal IEnumerable<IDisposableValue<string>> CloneReadableDataSectionKeys()
		{
			foreach (var key in readableDataSectionKeys)
			{
				yield return key.Clone();
			}
			yield return readWriteDataSectionKey.Clone();
		}

		/// <summary>
		/// Every assignment raises SaveSettingsChanged, even when the value is unchanged.
		/// </summary>
		internal object SaveSettings
		{
			get
			{
				return saveSettings;
			}
			set
			{
				saveSettings = value;
				var ev = SaveSettingsChanged;
				if (ev != null)
				{
					ev(this, EventArgs.Empty);
				}
			}
		}

		internal object LoadReport
		{
			get
			{
				return loadReport;
			}
			set
			{
				loadReport = value;
			}
		}

		internal ParameterManager ParameterManager
		{
			get { return this.parameterManager; }
		}

		internal object CompatibilityData
		{
			get
			{
				return compatibilityData;
			}
			set
			{
				compatibilityData = value;
			}
		}

		internal FileMetadata DxpFileMetadata
		{
			get { return dxpFileMetadata; }
		}

		internal DocumentLocation DocumentOrigin
		{
			get { return this.documentOrigin; }
		}

		/// <summary>
		/// Example: right after loading, documentSaveLocation is null and the getter returns
		/// documentOrigin. Once a Save or SaveAs has run, it returns the saved file location.
		/// </summary>
		internal DocumentLocation DocumentSaveLocation
		{
			get { return documentSaveLocation ?? documentOrigin; }
			set
			{
				documentSaveLocation = value;
				SaveLocationChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		internal CommandHistory CommandHistory
		{
			get { return this.commandHistory; }
		}

		CommandHistory IDocumentNodeOwner.GetCommandHistory()
		{
			return commandHistory;
		}

		internal string CurrentFileName
		{
			get
			{
				return currentFileName;
			}
			set
			{
				currentFileName = value;
			}
		}

		internal event Action TitleChanged;

		/// <summary>
		/// Every assignment raises TitleChanged, including from Save in SaveAs mode and when a
		/// session is created.
		/// </summary>
		internal string Title
		{
			get { return title; }
			set
			{
				title = value;
				TitleChanged?.Invoke();
			}
		}

		internal T Document
		{
			get
			{
				return document;
			}
		}

		/// <summary>
		/// True whenever the history's current undo state id differs from the stored one. If the
		/// history reports the stored id again, the document reads as clean. Once the history is
		/// gone, the current id is Guid.Empty.
		/// </summary>
		internal bool IsDirty
		{
			get { return this.stateIdOfUndoStackAtLastSave != GetUndoStackStateId(); }
		}

		internal void SetNotDirty()
		{
			this.stateIdOfUndoStackAtLastSave = GetUndoStackStateId();
		}

		/// <summary>
		/// Stores a new random Guid that no recorded undo state id should equal, so the document
		/// stays dirty until the next SetNotDirty.
		/// </summary>
		internal void SetDirty()
		{
			this.stateIdOfUndoStackAtLastSave = Guid.NewGuid();
		}

		/// <summary>
		/// Every save mode writes the file, replaces dxpFileMetadata and notifies the contributor
		/// registry when one exists. SaveAs also renames and retitles the manager. Every mode
		/// except SaveCopy moves the save location and marks the document clean. When a progress
		/// operation is already running, the work runs inline instead of opening another progress
		/// scope.
		/// </summary>
		internal void Save(string fileName, IDocumentSaveSettings settings)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
			Robustness.ValidateArgumentNotNull("settings", settings);

			FileInfo fi = new FileInfo(fileName);

			ProgressService progress = Services.Extensions.GetService<ProgressService>(this);
			ProgressOperation operation = new ProgressOperation(() =>
			{
				DocumentTypes docType = DocumentTypes.Analysis;

				DocumentManager<T> that = this;
				if (that == null)
				{
					throw ExceptionHelper.InvalidOperation("Node owner was null.");
				}

				// The clock is read only when debug logging is on, so timing costs nothing
				// otherwise.
				DateTime timeStart = DateTime.MinValue;
				if (log.IsDebugEnabled)
				{
					timeStart = DateTime.UtcNow;
					log.Debug("Saving document to " + fileName);
				}
				PersistenceManager pm = Services.Extensions.GetService<PersistenceManager>(that);

				// The metadata is replaced even for SaveCopy, where the file name and dirty state
				// stay as they were.
				dxpFileMetadata = pm.Save(docType, this.document, settings, fileName);

				if (log.IsDebugEnabled)
				{
					TimeSpan timeElapsed = DateTime.UtcNow.Subtract(timeStart);
					log.Debug("Saved document. Time elapsed: " + timeElapsed);
				}

				DocumentLocation documentLocation = new DocumentLocation(DocumentLocationType.File, fileName);
				if (settings.SaveMode == SaveMode.SaveAs)
				{
					CurrentFileName = fileName;
					// Example: saving as "reports/q1.dxp" sets the title to "q1.dxp".
					Title = Path.GetFileName(fileName);
				}

				if (settings.SaveMode != SaveMode.SaveCopy)
				{
					DocumentSaveLocation = documentLocation;
					SetNotDirty();
				}

				DxpFileContributorRegistry reg = Services.Extensions.GetService<DxpFileContributorRegistry>(that);
				if (reg != null)
				{
					reg.OnDocumentSaveLocationDetermined(documentLocation, settings);
				}
			});

			if (progress.InProgress)
			{
				operation();
			}
			else
			{
				progress.ExecuteWithProgress(
					Properties.Resources.ProgressTitle_SaveFile,
					Localization.Format(Properties.Resources.ProgressDescription_SavingFile, fi.Name),
					operation
				);
			}
		}

		/// <summary>
		/// Attaches a document to the document manager owning the document, configures the document, init and open analytics (if not already done).
		/// </summary>
		/// <param name="shallConfigure">Indication if the node should be configured.</param>
		/// <returns>Returns a AggregatedTransactionHandle wrapping the whole operation.</returns>
		internal AggregatedTransactionHandle AttachDocument(bool shallConfigure)
		{
			// Everything the attach does runs inside one aggregated transaction. The caller owns
			// the returned handle and must commit it or roll it back. If the attach throws, the
			// transaction is disposed here, the error is logged and the exception is rethrown.
			AggregatedTransactionHandle att = this.CommandHistory.BeginAggregatedTransaction("initial transaction", false, null);
			try
			{
				if (shallConfigure)
				{
					using (Timing.BeginBlock("ConfigureAndAttachFromNew"))
					{
						document.DocumentNodeInternals.ConfigureAndAttachFromNew();
					}
				}
				else
				{
					using (Timing.BeginBlock("AttachDocumentFromNew"))
					{
						document.DocumentNodeInternals.AttachDocumentFromNew();
					}
				}

				// The outer handle pairs the attach-specific handle with the same transaction, so
				// committing it also runs AttachDocumentTransactionHandle.Commit.
				return new AggregatedTransactionHandle(new AttachDocumentTransactionHandle(att, document), att);
			}
			catch (Exception e)
			{
				log.Error("Attaching the document failed.", e);
				att.Dispose();
				throw;
			}
		}

		internal void StartUndoRedoManager()
		{
			commandHistory.StartUndoRedoManager();
		}

		/// <summary>
		/// Returns Guid.Empty when there is no history, for example after Dispose or before
		/// SetCommandHistory.
		/// </summary>
		private Guid GetUndoStackStateId()
		{
			return commandHistory == null ? Guid.Empty : commandHistory.UndoStateId;
		}

		/// <summary>
		/// One logger per closed generic type, named by GetTypeName.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(GetTypeName(typeof(DocumentManager<T>)));

		/// <summary>
		/// This builds a log4net logger name without the backtick arity. For example,
		/// DocumentManager`1 over a type named Foo becomes
		/// "Elteno.Dxp.Framework.DocumentModel.DocumentManager.Foo".
		/// </summary>
		private static string GetTypeName(Type type)
		{
			// Each type argument contributes only its simple name, without its namespace, so
			// arguments that share a simple name produce the same logger name.
			if (type.IsGenericType)
			{
				string fullName = type.Namespace + "." + GetNonGenericTypeName(type);
				List<string> names = new List<string>();
				foreach (Type arg in type.GetGenericArguments())
				{
					names.Add(GetNonGenericTypeName(arg));
				}
				if (names.Count > 0)
				{
					return fullName + "." + String.Join(".", names.ToArray());
				}

				return fullName;
			}
			return type.FullName;
		}

		/// <summary>
		/// The index &gt; 0 check leaves a name that starts with a backtick, or has none,
		/// unchanged; "List`1" becomes "List".
		/// </summary>
		private static string GetNonGenericTypeName(Type type)
		{
			string name = type.Name;
			int index = name.IndexOf('`');
			if (index > 0)
			{
				name = name.Substring(0, index);
			}
			return name;
		}

		internal event EventHandler SaveSettingsChanged;
		internal event EventHandler SaveLocationChanged;

		/// <summary>
		/// Answers CommandHistory, IDocumentManager and ParameterManager itself and passes any
		/// other type to owner. After Dispose the CommandHistory answer is null.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == typeof(CommandHistory))
			{
				return commandHistory;
			}

			if (serviceType == typeof(IDocumentManager))
			{
				return this;
			}

			if (serviceType == typeof(ParameterManager))
			{
				return this.ParameterManager;
			}

			return owner.GetService(serviceType);
		}

		/// <summary>
		/// A live document has no generation, so reading this always throws.
		/// </summary>
		int IDocumentNodeOwner.Generation
		{
			get { throw ExceptionHelper.InvalidOperation("Attempt to get Generation on live document."); }
		}

		/// <summary>
		/// Returns null, so the owner chain ends at this manager.
		/// </summary>
		IDocumentNodeOwner IDocumentNodeOwner.Owner
		{
			get { return null; }
		}

		DocumentLocation IDocumentManager.DocumentOrigin
		{
			get { return DocumentOrigin; }
		}

		Guid IDocumentManager.Id
		{
			get { return this.id; }
		}

		DocumentLocation IDocumentManager.DocumentSaveLocation
		{
			get { return DocumentSaveLocation; }
		}

		object IDocumentManager.SaveSettings
		{
			get
			{
				return SaveSettings;
			}
			set
			{
				SaveSettings = value;
			}
		}

		object IDocumentManager.LoadReport
		{
			get
			{
				return LoadReport;
			}
			set
			{
				LoadReport = value;
			}
		}

		void IDocumentManager.SetDirty()
		{
			SetDirty();
		}

		void IDocumentManager.SetNotDirty()
		{
			SetNotDirty();
		}

		bool IDocumentManager.IsDirty
		{
			get { return IsDirty; }
		}

		/// <summary>
		/// Needs SetDataSectionKeys to have run, and Dispose not to have cleared the key yet.
		/// </summary>
		string IDocumentManager.WritableDataSectionKey
		{
			get { return readWriteDataSectionKey.Value; }
		}

		/// <summary>
		/// Yields the readable keys first and the writable key last, evaluated lazily each time it
		/// is enumerated.
		/// </summary>
		IEnumerable<string> IDocumentManager.ReadableDataSectionKeys
		{
			get
			{
				foreach (var key in readableDataSectionKeys)
				{
					yield return key.Value;
				}
				yield return readWriteDataSectionKey.Value;
			}
		}

		/// <summary>
		/// A second call returns at once, because commandHistory is already null. For a shared
		/// document, disposing the master document replaces the history and document teardown done
		/// here. Otherwise the document is disposed and then the history, and the history is
		/// dropped even if the document teardown fails. The data section keys and the progress
		/// service's history reference are released in the outer finally whatever happens. Every
		/// exception is logged and rethrown.
		/// </summary>
		internal void Dispose()
		{
			if (this.commandHistory == null)
			{
				return;
			}

			try
			{
				try
				{
					if (this.masterDocument != null)
					{
						this.masterDocument.Dispose();
						this.masterDocument = null;
						// On this path the history is only dropped from this manager; it is not
						// disposed here.
						this.commandHistory = null;
					}
					else
					{
						// Runs before the generation step and the node disposal, so the history
						// knows a document disposal has begun.
						this.commandHistory.BeginDisposeOfDocument();
						try
						{
							if (log.IsDebugEnabled)
							{
								log.DebugFormat(Localization.InvariantCulture, "Dispose document for {0}.", this.Title);
							}

							// During the dispose further cleanup actions are called.
							// This actions must not create a new snapshot within the command history.
							commandHistory.SnapshotDocumentManager.StepGeneration();
							if (document != null)
							{
								document.ImmediateDispose();
								document = null;
							}
						}
						catch (Exception e)
						{
							log.Error("DocumentNode.DisposeDocument threw an exception", e);
							throw;
						}
						finally
						{
							if (log.IsDebugEnabled)
							{
								log.DebugFormat(Localization.InvariantCulture, "Dispose commandHistory for {0}.", this.Title);
							}

							commandHistory.Dispose();
							commandHistory = null;
							SessionOverrides.CurrentOverrides.ClearCommandHistory();
						}
					}
				}
				finally
				{
					lock (this)
					{
						if (readableDataSectionKeys != null)
						{
							foreach (var key in readableDataSectionKeys)
							{
								if (log.IsDebugEnabled)
								{
									log.DebugFormat(Localization.InvariantCulture, "Dispose embeddedDataSectionKey {0} for {1}.", key.Value, this.Title);
								}

								key.Dispose();
								// When the writable key is also in the readable list, clearing it
								// here keeps the block below from disposing it a second time.
								if (key == readWriteDataSectionKey)
								{
									readWriteDataSectionKey = null;
								}
							}
							readableDataSectionKeys = null;
						}
						if (readWriteDataSectionKey != null)
						{
							if (log.IsDebugEnabled)
							{
								log.DebugFormat(Localization.InvariantCulture, "Dispose linkedDataSectionKey {0} for {1}.", readWriteDataSectionKey.Value, this.Title);
							}
							readWriteDataSectionKey.Dispose();
							readWriteDataSectionKey = null;
						}
					}
					// Runs after commandHistory has been cleared, so the progress service keeps no
					// reference to the old history.
					var progress = Services.Extensions.GetService<ProgressService>(this);
					if (progress != null)
					{
						progress.ClearCommandHistory();
					}
				}
			}
			catch (Exception e)
			{
				log.Error("DocumentManager.Dispose threw an exception", e);
				throw;
			}
		}

		/// <summary>
		/// The view is registered with the live view manager first, then attached to the document.
		/// </summary>
		public void AddView(DocumentView parentView, AnalysisView analysisView)
		{
			this.CommandHistory.LiveDocumentViewManager.AddView(parentView, analysisView);
			this.Document.DocumentNodeInternals.AttachDocumentView(analysisView.DocumentView);
		}

		public void AttachUnattachedDocumentViews()
		{
			var documentViews = this.CommandHistory.LiveDocumentViewManager.AttachUnattachedDocumentViews();
			foreach (var documentView in documentViews)
			{
				this.Document.DocumentNodeInternals.AttachDocumentView(documentView);
			}
		}

		/// <summary>
		/// The view scheduled for update refresh is detached before the new state is applied. Every
		/// resulting view is then re-attached to the document inside DocumentView.Use.
		/// </summary>
		public void ApplyDocumentViewsState(DocumentViewStateCollection documentViewStateCollection)
		{
			var viewMan = this.commandHistory.LiveDocumentViewManager;

			this.Document.DocumentNodeInternals.DetachDocumentView(viewMan.GetSingleScheduledUpdateRefreshDocumentView());

			viewMan.ApplyDocumentViewsState(documentViewStateCollection);

			foreach (var dv in viewMan.DocumentViews)
			{
				DocumentView.Use(dv, () =>
				{
					this.Document.DocumentNodeInternals.AttachDocumentView(dv);
				});
			}
		}

		/// <summary>
		/// Does nothing when only one view is left, so the last view is never removed.
		/// </summary>
		public void RemoveView(DocumentView documentView)
		{
			if (this.CommandHistory.LiveDocumentViewManager.DocumentViews.Count > 1)
			{
				this.Document.DocumentNodeInternals.DetachDocumentView(documentView);
				this.CommandHistory.LiveDocumentViewManager.RemoveView(documentView);
			}
		}

		/// <summary>
		/// The view manager validates first that sharing is allowed. The master document is then
		/// built from this manager's document and history, which enables session creation and the
		/// shared Dispose path.
		/// </summary>
		public void Share()
		{
			this.commandHistory.LiveDocumentViewManager.ValidateCanBeShared();
			this.masterDocument = MasterDocument<T>.Create(this.document, this.commandHistory);
		}

		#region Nested types: AttachDocumentTransactionHandle

		/// <summary>
		/// Commit runs an empty transaction on the node before committing the inner handle;
		/// Rollback only rolls back the inner handle.
		/// </summary>
		private class AttachDocumentTransactionHandle : AggregatedTransactionHandleImpl
		{
			private readonly AggregatedTransactionHandle innerHandle;
			private readonly DocumentNode node;

			public AttachDocumentTransactionHandle(AggregatedTransactionHandle innerHandle, DocumentNode node)
				: base(node.CommandHistory, "attach document")
			{
				this.innerHandle = innerHandle;
				this.node = node;
			}

			public override void Commit()
			{
				node.Transactions.ExecuteTransaction(() => { });
				innerHandle.Commit();
			}

			public override void Rollback()
			{
				innerHandle.Rollback();
			}
		}

		#endregion Nested types: AttachDocumentTransactionHandle
	}
}
