/*
 * Base for a document that is only partly opened: it holds the Document being built, its origin,
 * whether it may be shared, and a disposable key to an embedded data-pool section. Subclasses
 * supply data loading, the embedded check and cloning. Clone duplicates the Document while keeping
 * node IDs, whereas Share reuses the same Document object, and both give the copy a new origin
 * from the library entry plus its own clone of the section key. Dispose releases the tracker and
 * the key once, and GetAndClearEmbeddedDataSectionKey hands the key to the caller so that Dispose
 * no longer releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
	internal abstract class PartiallyOpenedDocument : IDisposable {
		internal enum CloneMode {
			Default,
			SharedNodes
		}

		/// <summary>
		/// Bit flags that combine with |; for example, VisualizationsOnAllPages | Relations is 2 |
		/// 4 = 6, the default returned by PrecomputeSettings.
		/// </summary>
		[Flags]
		internal enum Precompute {
			None = 0,
			VisualizationsOnActivePage = (1 << 0),
			VisualizationsOnAllPages = (1 << 1),
			Relations = (1 << 2),
			SortColumnValues = (1 << 3),
			All = VisualizationsOnActivePage | VisualizationsOnAllPages | Relations | SortColumnValues
		}

		private readonly DocumentLocation documentOrigin;
		private bool disposed;
		private DisposeTracker disposeTracker;

		protected internal Document Document { get; private set; }
		protected internal bool IsShareable { get; protected set; }

		internal abstract bool ShallAutoConfigure { get; }
		internal abstract bool ShallConfigure { get; }

		protected DisposableDataPoolSectionKey EmbeddedDataSectionKey { get; set; }

		internal DocumentLocation DocumentOrigin {
			get { return this.documentOrigin; }
		}

		internal virtual Elteno.Dxp.Framework.Persistence.FileFormat.FileMetadata DxpFileMetaData {
			get { return null; }
		}

		internal abstract IEnumerable<PromptRequest> LoadData(DocumentManager<Document> documentManager, DataLoadSettings loadSettings);

		internal bool CheckIfEmbedded(IServiceProvider serviceProvider) {
			return CheckIfEmbedded(serviceProvider.GetService<DataPool>());
		}

		protected PartiallyOpenedDocument(DocumentLocation documentOrigin, Document document) {
			Robustness.ValidateArgumentNotNull("documentOrigin", documentOrigin);

			disposeTracker = DisposeTrackerLog<PartiallyOpenedDocument>.CreateDisposeTracker();

			this.Document = document;
			this.documentOrigin = documentOrigin;
			IsShareable = false;
			EmbeddedDataSectionKey = null;
		}

		protected PartiallyOpenedDocument(PartiallyOpenedDocument other, CloneMode cloneMode, LibraryEntry libraryEntry) {
			disposeTracker = DisposeTrackerLog<PartiallyOpenedDocument>.CreateDisposeTracker();

			switch (cloneMode) {
				case CloneMode.Default:
					// Default mode gives the new object its own Document copy, while SharedNodes
					// makes both objects point to one Document, so changes made through either are
					// seen by both.
					Document = other.Document.DuplicateSubtreeKeepDocumentNodeIDs<Document>();
					break;
				case CloneMode.SharedNodes:
					Document = other.Document;
					break;
				default:
					throw new ArgumentOutOfRangeException("cloneMode");
			}

			this.documentOrigin = new DocumentLocation(libraryEntry);
			IsShareable = other.IsShareable;
			// Cloned rather than assigned, because each object disposes its own
			// EmbeddedDataSectionKey in Dispose.
			EmbeddedDataSectionKey = (other.EmbeddedDataSectionKey != null) ? (DisposableDataPoolSectionKey)other.EmbeddedDataSectionKey.Clone() : null;
		}

		protected abstract bool CheckIfEmbedded(DataPool dataPool);

		public void Dispose() {
			// The disposed flag makes repeated calls do nothing.
			if (!disposed) {
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				disposed = true;
				if (EmbeddedDataSectionKey != null) {
					EmbeddedDataSectionKey.Dispose();
					EmbeddedDataSectionKey = null;
				}
			}
		}

		protected bool CheckIfShareable(DataPool dataPool) {
			// A configuration block that has parameters, or block text that fails to parse with an
			// ArgumentException, makes the document not shareable; with no block text, the answer
			// depends only on the embedded check.
			if (ConfigurationBlockText != null) {
				try {
					var configurationBlock = new ConfigurationBlock(ConfigurationBlockText);

					if (configurationBlock.ContainsParameters) {
						return false;
					}
				}
				catch (ArgumentException) {
					return false;
				}
			}
			return CheckIfEmbedded(dataPool);
		}

		internal PartiallyOpenedDocument Clone(LibraryEntry libraryEntry) {
			return Clone(CloneMode.Default, libraryEntry);
		}

		protected abstract PartiallyOpenedDocument Clone(CloneMode cloneMode, LibraryEntry libraryEntry);

		[DoNotUseOutsideAssembly]
		internal virtual string ConfigurationBlockText {
			get { return null; }
		}

		internal virtual void InvokeCompatibilityCallbacks() { }

		internal virtual PartiallyOpenedDocument.Precompute PrecomputeSettings {
			get { return PartiallyOpenedDocument.Precompute.VisualizationsOnAllPages | Precompute.Relations; }
		}

		internal DisposableDataPoolSectionKey GetEmbeddedDataSectionKey() {
			return EmbeddedDataSectionKey;
		}

		internal DisposableDataPoolSectionKey GetAndClearEmbeddedDataSectionKey() {
			// Clearing the property passes ownership to the caller, who must then dispose the
			// returned key, since Dispose will skip it.
			var embeddedKey = EmbeddedDataSectionKey;
			EmbeddedDataSectionKey = null;

			return embeddedKey;
		}

		internal PartiallyOpenedDocument Share(LibraryEntry libraryEntry) {
			return Clone(CloneMode.SharedNodes, libraryEntry);
		}

		internal virtual void SetDataSaveSettings(DocumentManager<Document> documentManager) { }

		internal void SetForcedShareable() {
			IsShareable = true;
		}

		internal virtual void UpdateTrustServices(ScriptTrustService scriptTrustService, InternalLibraryManager internalLibraryManager) { }
	}
}
