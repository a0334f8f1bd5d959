/*
 * Holds the state captured for a crash dump (the document, its persisted data container, undo/redo
 * history, document view manager and analysis views) as one object that serializes itself.
 * GetObjectData writes each piece under a string key and the serialization constructor reads them
 * back by the same keys, so the two sets of keys must stay identical.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Crash dump information
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class CrashDump : ISerializable
	{
		private readonly Document document;
		private readonly PersistentDataContainer persistentDataContainer;
		private readonly PersistedUndoRedoManager persistedUndoRedoManager;
		private readonly PersistedDocumentViewManager persistedDocumentViewManager;
		private readonly List<PersistedAnalysisView> persistedAnalysisViews;

		/// <summary>
		/// References are stored as given, with no null checks.
		/// </summary>
		public CrashDump(Document document, PersistentDataContainer persistentDataContainer, PersistedUndoRedoManager persistedUndoRedoManager, PersistedDocumentViewManager persistedDocumentViewManager, List<PersistedAnalysisView> persistedAnalysisViews)
		{
			this.document = document;
			this.persistentDataContainer = persistentDataContainer;
			this.persistedUndoRedoManager = persistedUndoRedoManager;
			this.persistedDocumentViewManager = persistedDocumentViewManager;
			this.persistedAnalysisViews = persistedAnalysisViews;
		}

		/// <summary>
		/// Each value is read by name and cast to its field type; GetValue throws when a key is
		/// absent, so renaming a key in GetObjectData stops dumps written earlier from loading.
		/// </summary>
		public CrashDump(SerializationInfo info, StreamingContext context)
		{
			document = (Document)info.GetValue("Document", typeof(Document));
			persistentDataContainer = (PersistentDataContainer)info.GetValue("PersistantDataContainer", typeof(PersistentDataContainer));
			persistedUndoRedoManager = (PersistedUndoRedoManager)info.GetValue("PersistedUndoRedoManager", typeof(PersistedUndoRedoManager));
			persistedDocumentViewManager = (PersistedDocumentViewManager)info.GetValue("PersistedDocumentViewManager", typeof(PersistedDocumentViewManager));
			persistedAnalysisViews = (List<PersistedAnalysisView>)info.GetValue("PersistedAnalysisViews", typeof(List<PersistedAnalysisView>));
		}

		public Document Document
		{
			get { return document; }
		}

		public PersistentDataContainer PersistentDataContainer
		{
			get { return persistentDataContainer; }
		}

		public PersistedUndoRedoManager PersistedUndoRedoManager
		{
			get { return persistedUndoRedoManager; }
		}

		public PersistedDocumentViewManager PersistedDocumentViewManager
		{
			get { return persistedDocumentViewManager; }
		}

		/// <summary>
		/// Returns the stored list itself, so changes made through it show up when the dump is next
		/// serialized.
		/// </summary>
		public List<PersistedAnalysisView> PersistedAnalysisViews
		{
			get { return persistedAnalysisViews; }
		}

		/// <summary>
		/// Writes all five fields; their order does not matter because they are read back by name.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Document", document);
			info.AddValue("PersistantDataContainer", persistentDataContainer);
			info.AddValue("PersistedUndoRedoManager", persistedUndoRedoManager);
			info.AddValue("PersistedDocumentViewManager", persistedDocumentViewManager);
			info.AddValue("PersistedAnalysisViews", persistedAnalysisViews);
		}
	}
}
