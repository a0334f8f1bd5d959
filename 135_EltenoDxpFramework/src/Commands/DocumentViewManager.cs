using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using log4net;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
	// This class is thread safe.  To access it outside the application thread, you must hold the document model read lock.

	internal class DocumentViewManager : IDocumentViewManager
	{
		/// <summary>
		/// Warnings and debug messages from ReportIssue are written to this logger, and each one
		/// carries a full stack trace.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentViewManager));

		/// <summary>
		/// Sets how ReportIssue reacts. None only logs, Break stops in an attached debugger and
		/// then logs, and Throw raises InvalidOperationException.
		/// </summary>
		public enum ErrorReportType
		{
			None,
			Break,
			Throw
		}

		private readonly bool multipleViewsEnabled;
		private readonly ErrorReportType strictChecks;
		private readonly ApplicationThread applicationThread;

		/// <summary>
		/// This stays null until AttachInitialDocumentView runs or a persisted layout is loaded.
		/// Until then, code that touches it directly must allow for null.
		/// </summary>
		private List<DocumentView> allDocumentViews;
		/// <summary>
		/// These keys form a tree. A key whose parent is null is the root, and when a view is split
		/// its key gains two children.
		/// </summary>
		private List<DocumentViewKey> documentViewKeys;
		/// <summary>
		/// Holds the live views in the order they were attached. A view removed with RemoveView
		/// leaves this list but stays in allDocumentViews, so it is still persisted.
		/// </summary>
		private readonly List<DocumentView> documentViews;
		/// <summary>
		/// Holds views created before the layout tree exists. AttachUnattachedDocumentViews sets
		/// this to null, and after that AddUnattachedView and RemoveUnattachedView would throw.
		/// </summary>
		private List<DocumentView> unattachedDocumentViews;

		private DocumentView defaultDocumentView;

		/// <summary>
		/// Ids are handed out with post-increment and are never reused. When the layout is
		/// persisted they are saved with it, so restored documents keep issuing fresh ids.
		/// </summary>
		private int nextDocumentViewId;
		private int nextDocumentViewKeyId;

		/// <summary>
		/// Rebuilt after every change to the default or live views. This lets readers off the
		/// application thread see a consistent copy.
		/// </summary>
		private SnapshotDocumentViewManager currentSnapshot;

		[DoNotUseOutsideAssemblyAttribute]
		public DocumentViewManager(bool multipleViewsEnabled, ErrorReportType strictChecks)
		{
			this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			this.multipleViewsEnabled = multipleViewsEnabled;
			this.strictChecks = strictChecks;
			this.nextDocumentViewId = 0;
			this.nextDocumentViewKeyId = 0;
			this.unattachedDocumentViews = new List<DocumentView>();
			this.documentViewKeys = null;
			this.documentViews = new List<DocumentView>();
			this.allDocumentViews = null;
			this.defaultDocumentView = null;
		}

		public DocumentViewManager(bool multipleViewsEnabled, ErrorReportType strictChecks, List<Elteno.Dxp.Framework.ApplicationModel.AnalysisView> analysisViews, List<PersistedAnalysisView> persistedAnalysisViews, PersistedDocumentViewManager persistedDocumentViewManager)
		{
			this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			this.multipleViewsEnabled = multipleViewsEnabled;
			this.strictChecks = strictChecks;

			// The counters are restored before any new key or view is created below. Otherwise new
			// ids could collide with persisted ones.
			this.nextDocumentViewKeyId = persistedDocumentViewManager.NextDocumentViewKeyId;
			this.nextDocumentViewId = persistedDocumentViewManager.NextDocumentViewId;
			this.unattachedDocumentViews = new List<DocumentView>();

			this.documentViewKeys = new List<DocumentViewKey>();
			var vkeyDict = new Dictionary<int, DocumentViewKey>();
			// Parents must come before their children in the persisted list, because
			// vkeyDict[parentId] throws if the parent has not been read yet. A ParentId of -1
			// marks the root.
			foreach (var pvk in persistedDocumentViewManager.DocumentViewKeys)
			{
				int id = pvk.Id;
				int parentId = pvk.ParentId;
				DocumentViewKey parent = (parentId != -1) ? vkeyDict[parentId] : null;
				DocumentViewKey key = new DocumentViewKey(id, parent);
				if (parent != null)
				{
					parent.AddChild(key);
				}
				this.documentViewKeys.Add(key);
				vkeyDict.Add(id, key);
			}

			// When no analysis view list was persisted, each live view id gets an empty
			// placeholder. That keeps the positional pairing below working.
			if (!persistedAnalysisViews.Any())
			{
				persistedAnalysisViews = new List<PersistedAnalysisView>();
				foreach (int documentViewId in persistedDocumentViewManager.DocumentViewIds)
				{
					PersistedAnalysisView persisted = new PersistedAnalysisView(documentViewId);
					persistedAnalysisViews.Add(persisted);
				}
			}

			// Add the analysis views to a dictionary.
			var analysisViewDict = new Dictionary<int, Elteno.Dxp.Framework.ApplicationModel.AnalysisView>();
			int n;
			int count;
			// Pairs analysis views with persisted ids by position, up to the shorter list. For
			// example, with 3 analysis views and 2 persisted ids, n ends at 2 and the third view
			// is handled by the fix-up further down.
			for (n = 0, count = Math.Min(analysisViews.Count, persistedAnalysisViews.Count); n < count; ++n)
			{
				int id = persistedAnalysisViews[n].DocumentViewid;
				analysisViewDict.Add(id, analysisViews[n]);
			}

			// Add the document views to a dictionary.
			this.allDocumentViews = new List<DocumentView>();
			var documentDict = new Dictionary<int, DocumentView>();
			foreach (var persisted in persistedDocumentViewManager.AllDocumentViews)
			{
				int documentViewId = persisted.Id;
				int id = persisted.DocumentViewKeyId;

				DocumentViewKey key = vkeyDict[id];
				Elteno.Dxp.Framework.ApplicationModel.AnalysisView analysisView;
				// A persisted view with no paired analysis view gets a fresh one, so every entry
				// in allDocumentViews has an analysis view.
				if (!analysisViewDict.TryGetValue(documentViewId, out analysisView))
				{
					analysisView = new Elteno.Dxp.Framework.ApplicationModel.AnalysisView();
				}
				DocumentView documentView = new DocumentView(documentViewId, key, this.applicationThread, analysisView, this);
				analysisView.DocumentView = documentView;
				this.allDocumentViews.Add(documentView);
				documentDict.Add(documentViewId, documentView);
			}

			// Add the (live) document views.
			this.documentViews = new List<DocumentView>();
			foreach (int documentViewId in persistedDocumentViewManager.DocumentViewIds)
			{
				// Only add the document view if there is an analysis view
				if (analysisViewDict.ContainsKey(documentViewId))
				{
					this.documentViews.Add(documentDict[documentViewId]);
				}
			}

			// If there are no views, we need to create a new view and key for it
			// and add it to the collection of analysis views.  This can happen
			// when loading a document saved using an older version of the
			// software.
			if (n < analysisViews.Count)
			{
				var analysisView = analysisViews[0];
				var documentView = analysisView.DocumentView;
				var initialKey = documentView.DocumentViewKey;
				var newDocumentViewKey = new DocumentViewKey(nextDocumentViewKeyId++, initialKey);
				initialKey.AddChild(newDocumentViewKey);
				this.documentViewKeys.Add(newDocumentViewKey);
				documentView.DocumentViewKey = newDocumentViewKey;

				for (; n < analysisViews.Count; ++n)
				{
					var av = analysisViews[n];
					DocumentViewKey key = new DocumentViewKey(nextDocumentViewKeyId++, initialKey);
					initialKey.AddChild(key);
					documentViewKeys.Add(key);

					var newDocumentView = new DocumentView(nextDocumentViewId++, key, this.applicationThread, av, this);
					av.DocumentView = newDocumentView;
					this.documentViews.Add(newDocumentView);
					this.allDocumentViews.Add(newDocumentView);
				}
			}

			// The default is taken from the ambient current analysis view, not from anything
			// persisted.
			this.defaultDocumentView = Elteno.Dxp.Framework.ApplicationModel.AnalysisView.Current.DocumentView;

			UpdateCurrentSnapshot();
		}

		internal SnapshotDocumentViewManager CurrentSnapshot { get { return this.currentSnapshot; } }

		internal List<DocumentView> AllDocumentViews
		{
			get { return this.allDocumentViews; }
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal List<DocumentView> DocumentViews
		{
			get { return this.documentViews; }
		}

		internal bool MultipleViewsEnabled
		{
			get { return this.multipleViewsEnabled; }
		}

		internal DocumentView DefaultDocumentView
		{
			get
			{
				// Old style replay code can call before setting the default.
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();
				return this.defaultDocumentView;
			}
			set
			{
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();
				this.defaultDocumentView = value;
				this.UpdateCurrentSnapshot();
			}
		}

		/// <summary>
		/// Returns the field with no thread check and no reporting, and can return null.
		/// </summary>
		public DocumentView GetRawDefaultDocumentView()
		{
			return this.defaultDocumentView;
		}

		/// <summary>
		/// Runs the specified action once for each attached document view,
		/// in the order that the views were added.
		/// </summary>
		public void ForEachDocumentView(Action action)
		{
			foreach (DocumentView documentView in this.documentViews)
			{
				DocumentView.Use(documentView, action);
			}
		}

		public DocumentView GetCurrentDocumentViewOrDefaultForPropertyGetOrSet()
		{
			var current = InternalGetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
			// The ambient view can belong to a different document's manager. Using it here would
			// read or write properties on the wrong document.
			if (current.DocumentViewManager != this)
			{
				throw new InvalidOperationException("The current document view is not from the current document");
			}
			return current;
		}

		public DocumentView GetDefaultDocumentViewForAddExternalEvent()
		{
			// Both branches report an issue. Under ErrorReportType.Throw this therefore throws
			// even when a default exists.
			if (this.defaultDocumentView != null)
			{
				ReportIssue("Attempt to add an external event when no document view is set. Using default document view instead.");
				return this.defaultDocumentView;
			}
			ReportIssue("Attempt to add an external event when no document view is set.");
			return null;
		}

		#region internal

		/// <summary>
		/// This method is called when a new document is created; it is never called for a shared document.
		/// </summary>
		internal static DocumentViewManager Create(bool multipleViewsEnabled)
		{
			DocumentViewManager.ErrorReportType strictChecks = ErrorReportType.None;
			return new DocumentViewManager(multipleViewsEnabled, strictChecks);
		}

		internal PersistedDocumentViewManager CreatePersistedDocumentViewManager()
		{
			// The sequences are materialized with ToList, so the persisted object does not change
			// if the manager changes afterwards. This throws if no view has been attached yet,
			// because the lists are still null.
			var persistedDocumentViewKeys = documentViewKeys.Select(key => key.CreatePersistedDocumentViewKey());
			var persistedAllDocumentViews = allDocumentViews.Select(documentView => documentView.CreatePersistedDocumentView());
			var persistedDocumentViewIds = documentViews.Select(documentView => documentView.Id);
			return new PersistedDocumentViewManager(nextDocumentViewKeyId, nextDocumentViewId, persistedDocumentViewKeys.ToList(), persistedAllDocumentViews.ToList(), persistedDocumentViewIds.ToList());
		}

		internal DocumentView GetDefaultDocumentView()
		{
			// No views have been created for this document.
			ReportIssue("Attempt to get document view when no document view is set.  Using default document view instead.");

			if (this.defaultDocumentView != null)
			{
				return this.defaultDocumentView;
			}
			throw new InvalidOperationException("No default document view set.");
		}

		// The initial view is only created if document is written to or if a visualization is added.
		// This method fixes up the tree structure when the first view is created.
		[DoNotUseOutsideAssemblyAttribute]
		internal void AttachInitialDocumentView()
		{
			// This replaces any earlier lists, so it must run only once, while documentViews is
			// still empty.
			this.allDocumentViews = new List<DocumentView>();
			this.documentViewKeys = new List<DocumentViewKey>();

			// Create the key for the entire document.
			var initialDocumentViewKey = new DocumentViewKey(nextDocumentViewKeyId++, null);
			this.documentViewKeys.Add(initialDocumentViewKey);

			// Update the view keys for all the unattached views.
			foreach (var documentView in this.unattachedDocumentViews)
			{
				documentView.DocumentViewKey = initialDocumentViewKey;
			}

			// Find and attach the live view.
			var current = GetCurrentDocumentViewOrDefault();
			bool wasRemoved = this.unattachedDocumentViews.Remove(current);
			// Fails when the current view was never added as unattached or was already attached.
			// In that case the tree now holds a root key with no live view.
			if (!wasRemoved)
			{
				throw new InvalidOperationException("Attempt to create a document manager when the current document view is not attached.");
			}
			this.documentViews.Add(current);

			// Mark the view as attached.
			this.allDocumentViews.Add(current);

			this.UpdateCurrentSnapshot();
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal List<DocumentView> AttachUnattachedDocumentViews()
		{
			if (this.unattachedDocumentViews.Count != 0)
			{
				// Create a new view for the initial view since the tree must contain at least two.
				if (documentViews.Count != 1)
				{
					throw new InvalidOperationException("Attempt to attach the unattached document views when there is not a unique attached view.");
				}
				var masterView = documentViews[0];
				var masterViewKey = masterView.DocumentViewKey;
				var child1 = new DocumentViewKey(nextDocumentViewKeyId++, masterViewKey);
				masterViewKey.AddChild(child1);
				documentViewKeys.Add(child1);
				masterView.DocumentViewKey = child1;

				// Assign new view keys to the unattached view.  The key of the first child cannot
				// be safely modified after the initial document view has be hooked up to analysis view.
				foreach (var documentView in unattachedDocumentViews)
				{
					var child2 = new DocumentViewKey(nextDocumentViewKeyId++, masterViewKey);
					masterViewKey.AddChild(child2);
					documentViewKeys.Add(child2);
					documentView.DocumentViewKey = child2;

					// Add all the views to the document.
					documentViews.Add(documentView);
					allDocumentViews.Add(documentView);
				}
			}

			// Returns the old list to the caller and clears the field. Later calls see null and
			// will fail.
			var result = unattachedDocumentViews;
			unattachedDocumentViews = null;

			this.UpdateCurrentSnapshot();

			return result;
		}

		internal DocumentView GetFirstAttachedDocumentView()
		{
			// Throws ArgumentOutOfRangeException when no view is attached.
			return documentViews[0];
		}

		// Adds a visualization with an initial view.  The tree structure is updated and any
		// necessary locking is performed in the caller.
		[DoNotUseOutsideAssemblyAttribute]
		internal void AddView(DocumentView parent, Elteno.Dxp.Framework.ApplicationModel.AnalysisView analysisView)
		{
			// After the split, the parent view keeps the first child key and the new view gets the
			// second. For example, key 3 gets children 4 and 5.
			DocumentViewKey singleKey = parent.DocumentViewKey;

			// Add child keys for the split.
			DocumentViewKey first = new DocumentViewKey(nextDocumentViewKeyId++, singleKey);
			singleKey.AddChild(first);
			DocumentViewKey second = new DocumentViewKey(nextDocumentViewKeyId++, singleKey);
			singleKey.AddChild(second);

			documentViewKeys.Add(first);
			documentViewKeys.Add(second);

			// Update the existing view with the new child key.
			parent.DocumentViewKey = first;

			DocumentView newDocumentView = new DocumentView(nextDocumentViewId++, second, ApplicationThread.ApplicationThreadOfCurrentThread, analysisView, this);
			analysisView.DocumentView = newDocumentView;

			documentViews.Add(newDocumentView);
			allDocumentViews.Add(newDocumentView);
			this.UpdateCurrentSnapshot();
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void ApplyDocumentViewsState(DocumentViewStateCollection documentViewStateCollection)
		{
			// This method assumes:
			//	1. The document must not be shared
			//	2. There is only one view (with Id zero)
			//	3. The default view is the first/initial/main view
			if (nextDocumentViewKeyId != 1 || nextDocumentViewId != 1 || documentViewKeys.Count != 1 || documentViewKeys[0].Id != 0 || documentViewKeys[0].Parent != null
				|| allDocumentViews.Count != 1 || allDocumentViews[0].Id != 0 || allDocumentViews[0].DocumentViewKey != documentViewKeys[0] || documentViews.Count != 1 || documentViews[0] != allDocumentViews[0])
			{
				throw new InvalidOperationException("Attempt to apply a document view state when the view state is not the initial state.");
			}

			// The restored state must also start with root key 0, whose ParentId is -1, and with
			// view 0.
			if (documentViewStateCollection.DocumentViewKeyStates.Count == 0 || documentViewStateCollection.DocumentViewKeyStates[0].Id != 0 || documentViewStateCollection.DocumentViewKeyStates[0].ParentId != -1
				|| documentViewStateCollection.AllDocumentViewStates.Count == 0 || documentViewStateCollection.AllDocumentViewStates[0].Id != 0)
			{
				throw new InvalidOperationException("Attempt to apply a corrupt document view state.");
			}

			// Reset data structures to original setting
			nextDocumentViewKeyId = documentViewStateCollection.NextDocumentViewKeyId;
			nextDocumentViewId = documentViewStateCollection.NextDocumentViewId;

			// Recreate the document view keys tree structure and store it in list document view keys and dictionary for quick lookup
			var addedDocumentViewKeyById = new Dictionary<int, DocumentViewKey>();
			// The existing root key object is reused for id 0 so that view 0 keeps the same tree
			// root. Keys must be listed with parents before children, as in the constructor.
			addedDocumentViewKeyById.Add(0, documentViewKeys[0]);
			for (int i = 1; i < documentViewStateCollection.DocumentViewKeyStates.Count; i++)
			{
				var documentViewKeyState = documentViewStateCollection.DocumentViewKeyStates[i];
				int docViewKeyId = documentViewKeyState.Id;
				int docViewKeyParentId = documentViewKeyState.ParentId;
				DocumentViewKey docViewKeyParent = addedDocumentViewKeyById[docViewKeyParentId];
				DocumentViewKey newDocumentViewKey = new DocumentViewKey(docViewKeyId, docViewKeyParent);
				docViewKeyParent.AddChild(newDocumentViewKey);
				documentViewKeys.Add(newDocumentViewKey);
				addedDocumentViewKeyById.Add(docViewKeyId, newDocumentViewKey);
			}

			// The Id for the master DocumentView is already ok and no analysis views has been attached to it
			allDocumentViews[0].DocumentViewKey = addedDocumentViewKeyById[documentViewStateCollection.AllDocumentViewStates[0].DocumentViewKeyId];

			var addedDocumentViewById = new Dictionary<int, DocumentView>();
			addedDocumentViewById.Add(0, documentViews[0]);
			for (int i = 1; i < documentViewStateCollection.AllDocumentViewStates.Count; i++)
			{
				var documentViewState = documentViewStateCollection.AllDocumentViewStates[i];
				int docViewKeyId = documentViewState.Id;
				int docViewKeyKeyId = documentViewState.DocumentViewKeyId;
				DocumentViewKey docViewKey = addedDocumentViewKeyById[docViewKeyKeyId];
				// Each restored view after view 0 gets a new, empty analysis view.
				Elteno.Dxp.Framework.ApplicationModel.AnalysisView analysisView = new Elteno.Dxp.Framework.ApplicationModel.AnalysisView();
				DocumentView newDocumentView = new DocumentView(docViewKeyId, docViewKey, ApplicationThread.ApplicationThreadOfCurrentThread, analysisView, this);
				analysisView.DocumentView = newDocumentView;
				allDocumentViews.Add(newDocumentView);
				addedDocumentViewById.Add(docViewKeyId, newDocumentView);
			}

			// Only the listed ids become live. A duplicate id would add the same view twice, and
			// an unknown id throws KeyNotFoundException.
			documentViews.Clear();
			for (int i = 0; i < documentViewStateCollection.DocumentViewIds.Count; i++)
			{
				int docViewId = documentViewStateCollection.DocumentViewIds[i];
				DocumentView visibleDocumentView = addedDocumentViewById[docViewId];
				documentViews.Add(visibleDocumentView);
			}

			this.UpdateCurrentSnapshot();
		}

		internal DocumentViewStateCollection CreateDocumentViewsState()
		{
			var documentViewKeyStates = new List<DocumentViewKeyState>();
			foreach (var documentViewKey in documentViewKeys)
			{
				int id = documentViewKey.Id;
				DocumentViewKey parent = documentViewKey.Parent;
				// The root is written with ParentId -1, which is what the constructor and
				// ApplyDocumentViewsState expect.
				int parentId = parent != null ? parent.Id : -1;
				var documentViewKeyState = new DocumentViewKeyState(id, parentId);
				documentViewKeyStates.Add(documentViewKeyState);
			}

			var allDocumentViewStates = new List<DocumentViewState>();
			foreach (DocumentView documentView in allDocumentViews)
			{
				int id = documentView.Id;
				int documentViewKeyId = documentView.DocumentViewKey.Id;
				var documentViewState = new DocumentViewState(id, documentViewKeyId);
				allDocumentViewStates.Add(documentViewState);
			}

			var documentViewIds = new List<int>();
			foreach (var doc in documentViews)
			{
				int docId = doc.Id;
				documentViewIds.Add(docId);
			}

			return new DocumentViewStateCollection(nextDocumentViewKeyId, nextDocumentViewId, documentViewKeyStates, allDocumentViewStates, documentViewIds);
		}

		// Get a document view given an Id.
		[DoNotUseOutsideAssemblyAttribute]
		internal DocumentView GetDocumentView(int documentViewId)
		{
			// Searches only live views, so a removed or unattached view returns null here.
			foreach (DocumentView documentView in this.documentViews)
			{
				if (documentView.Id == documentViewId)
				{
					return documentView;
				}
			}
			return null;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DocumentView GetDocumentViewFromAllOrUnattached(int documentViewId)
		{
			foreach (DocumentView documentView in allDocumentViews ?? Enumerable.Empty<DocumentView>())
			{
				if (documentView.Id == documentViewId)
				{
					return documentView;
				}
			}
			foreach (DocumentView documentView in unattachedDocumentViews)
			{
				if (documentView.Id == documentViewId)
				{
					return documentView;
				}
			}

			// Unlike GetDocumentView, a missing id throws here instead of returning null.
			throw new InvalidOperationException("There is no document view for the specified document view id.");
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DocumentViewKey GetDocumentViewKey(int documentViewKeyId)
		{
			foreach (DocumentViewKey documentViewKey in this.documentViewKeys)
			{
				if (documentViewKey.Id == documentViewKeyId)
				{
					return documentViewKey;
				}
			}

			throw new InvalidOperationException("view key not found");
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DocumentView GetSingleScheduledUpdateRefreshDocumentView()
		{
			if (this.documentViews.Count != 1)
			{
				throw new InvalidOperationException("Attempt to get the single initial document view when additional views have been created.");
			}
			return this.documentViews[0];
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DocumentView GetMasterDocumentView()
		{
			if (this.documentViews.Count != 1)
			{
				throw new InvalidOperationException("Attempt to get the master document view when additional views have been created.");
			}
			DocumentView initialView = this.documentViews[0];
			if (initialView.Id != 0)
			{
				throw new InvalidOperationException("Attempt to get the master document view when the view is not the master document view.");
			}
			return initialView;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void RemoveView(DocumentView view)
		{
			// The view remains in allDocumentViews and keeps its key, so it is still persisted.
			this.documentViews.Remove(view);
			if (this.defaultDocumentView == view)
			{
				this.defaultDocumentView = null;
			}

			this.UpdateCurrentSnapshot();
		}

		internal void RemoveUnattachedView(DocumentView view)
		{
			this.unattachedDocumentViews.Remove(view);
			// The snapshot is not rebuilt here, because unattached views are never part of it.
			if (this.defaultDocumentView == view)
			{
				this.defaultDocumentView = null;
			}
		}

		internal void AddUnattachedView(Elteno.Dxp.Framework.ApplicationModel.AnalysisView analysisView, ApplicationThread applicationThread)
		{
			// The view has no key until AttachInitialDocumentView or AttachUnattachedDocumentViews
			// assigns one.
			DocumentView view = new DocumentView(nextDocumentViewId++, null, applicationThread,
					               analysisView, this);
			analysisView.DocumentView = view;
			this.unattachedDocumentViews.Add(view);
		}

		// Documents with more than one view cannot be shared since the master view document
		// path will be inconsistent with the expectations of the other apps.
		[DoNotUseOutsideAssemblyAttribute]
		internal void ValidateCanBeShared()
		{
			if (this.documentViews.Count != 1 || this.allDocumentViews.Count != 1)
			{
				throw new InvalidOperationException("Attempt to create a master document when there is more than one view");
			}
			if (this.documentViews[0].Id != 0)
			{
				throw new InvalidOperationException("Attempt to create a master document when the single attached view is not the initial view.");
			}
			if (this.unattachedDocumentViews != null && this.unattachedDocumentViews.Count != 0)
			{
				throw new InvalidOperationException("Attempt to create a master document when there are unattached views.");
			}
		}
		
		internal void ReportIssue(string message)
		{
			// Break only stops when a debugger is attached. With no debugger attached it just
			// logs.
			if (strictChecks == ErrorReportType.Break && Debugger.IsAttached)
			{
				Debugger.Break();
			}
			else if (strictChecks == ErrorReportType.Throw)
			{
				throw new InvalidOperationException(message);
			}
			
			// Only warn if it is already broken
			// This will generate log warnings in some normal characterization tests, but
			// log spamming is a less severe problem and we can filter those instances.
			// Unfortunately, there is no good way to hide the cause of a lazily computed
			// document view key unless all data table rows have been accessed, so in production
			// mode active data tables may still generate the warning regardless.
			if (!multipleViewsEnabled)
			{
				return;
			}
			// Counts attached and unattached views together. When more than one exists, a missing
			// view is a real ambiguity and is logged as a warning, not at debug level.
			int documentViewCount = 0;
			if (allDocumentViews != null)
			{
				documentViewCount += allDocumentViews.Count;
			}
			if (unattachedDocumentViews != null)
			{
				documentViewCount += unattachedDocumentViews.Count;
			}

			if (documentViewCount > 1)
			{
				if (Log.IsWarnEnabled)
				{
					StackTrace stackTrace = new StackTrace(true);
					Log.WarnFormat("{0}: {1}", message, stackTrace);
				}
			}
			else if (Log.IsDebugEnabled)
			{
				StackTrace stackTrace = new StackTrace(true);
				Log.DebugFormat("{0}: {1}", message, stackTrace);
			}
		}

		/// <summary>
		/// Should never fail unless there is corruption.
		/// </summary>
		internal DocumentView GetLiveDocumentViewCurrentDefaultOrFirst()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			// This is called when loading property values from a collection of replay commands.
			// Not returning a document view here will cause a null reference exception.
			// Returning an arbitrary document view, instead of raising an error, may introduce
			// bugs into random replay commands. We do not expect this path to execute, but it
			// is better to expect something invalid rather than something completely wrong.
			DocumentView current = DocumentView.Current;
			// The current view is used only if it is live in this manager. Otherwise the default
			// is used, then the first live view, and the result can be null.
			if (current != null && DocumentViews.Contains(current))
			{
				return current;
			}
			// For shared documents first is not great since it might go through org report map.
			else
			{
				return defaultDocumentView ?? DocumentViews.FirstOrDefault();
			}
		}

		internal DocumentView GetCurrentDocumentViewOrDefault()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			DocumentView current = DocumentView.Current;
			if (current != null)
			{
				return current;
			}
			else
			{
				return GetDefaultDocumentView();
			}
		}

		internal DocumentView GetUnsafeCurrentDocumentViewOrDefault()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			DocumentView current = DocumentView.UnsafeCurrent;
			if (current != null)
			{
				return current;
			}
			else
			{
				return GetDefaultDocumentView();
			}
		}

		#endregion

		private void UpdateCurrentSnapshot()
		{
			this.currentSnapshot = new SnapshotDocumentViewManager(this.defaultDocumentView, this.documentViews.ToArray(), this);
		}

		[DoNotUseOutsideAssemblyAttribute]
		private DocumentView InternalGetCurrentDocumentViewOrDefaultForPropertyGetOrSet()
		{
			DocumentView current = DocumentView.GetCurrent(this);
			if (current != null)
			{
				return current;
			}

			// Falling back to the default is allowed only on this manager's own thread. Other
			// threads must have a current view set.
			if (ApplicationThread.ApplicationThreadOfCurrentThread == this.applicationThread)
			{
				this.ReportIssue("Attempt to get or set view property when no document view is set. Using default document view instead.");

				if (defaultDocumentView != null)
				{
					return defaultDocumentView;
				}
				else
				{
					throw new InvalidOperationException("No default document view set.");
				}
			}
			throw new InvalidOperationException("Attempt to get or set view property when no document view is set.");
		}
	}
}
