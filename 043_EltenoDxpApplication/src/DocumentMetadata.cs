using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Document information (filename, state etc.)
	///</summary>
    [ApiVersion("2.0")]
	public class DocumentMetadata
	{
        private readonly AnalysisApplication analysisApplication;
		
        internal DocumentMetadata(AnalysisApplication analysisApplication) {
            this.analysisApplication = analysisApplication;
        }

		/// <summary>
		/// Gets the last used filename for saving the document. Null if the document has never been saved.
		/// </summary>
        [ApiVersion("2.0")]
		public string FileNameUsedBySave {
            [ApiVersion("2.0")]
			get {
                analysisApplication.ValidateCurrentThreadMayAccessApplication();
				// With no document manager there is no document, so the getter reports that
				// nothing was ever saved.
				if (analysisApplication.DocumentManager == null) {
					return null;
				} else {
                    return analysisApplication.DocumentManager.CurrentFileName;
				}
			}
		}

		/// <summary>
		/// Gets the filename of the last loaded document. Null if the document has never been loaded or if it was't loaded from a file.
		/// 
		/// Note that this differs from <see cref="FileNameUsedBySave" /> if Save has not been done, if Save was done with a different
		/// filename or if the Save was not done to a file.
		/// </summary>
        [ApiVersion("2.0")]
		public string LoadedFromFileName {
            [ApiVersion("2.0")]
			get {
				// Unlike FileNameUsedBySave, this getter does not validate the calling thread.
				if (analysisApplication.DocumentManager == null) {
					return null;
				}

                // A document property origin also counts as a file origin here; library origins
                // are reported by LoadedFromLibraryPath instead.
                var documentOrigin = analysisApplication.DocumentManager.DocumentOrigin;
                var originType = documentOrigin.OriginType;
                if (originType == DocumentLocationType.DocumentProperty
                    || originType == DocumentLocationType.File) {
					return documentOrigin.Path;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the path to the library entry of the last loaded document. Returns null if the document has not been loaded or was not loaded from a library entry.
		/// </summary>
        [ApiVersion("2.2.0")]
		public string LoadedFromLibraryPath {
            [ApiVersion("2.2.0")]
			get {
				if (analysisApplication.DocumentManager == null) {
					return null;
				}

                var documentOrigin = analysisApplication.DocumentManager.DocumentOrigin;
                if (documentOrigin.OriginType == DocumentLocationType.Library) {
					return documentOrigin.Path;
				}

				return null;
			}
		}

		/// <summary>
		/// True if the document contains unsaved changes. False if the document has never been saved or if all changes have been saved.
		/// </summary>
        [ApiVersion("2.0")]
		public bool IsDirty {
            [ApiVersion("2.0")]
			get {
                analysisApplication.ValidateCurrentThreadMayAccessApplication();
				if (analysisApplication.DocumentManager == null) {
					// No document manager means no unsaved changes, so false is returned rather
					// than throwing.
					return false;
				}
                return analysisApplication.DocumentManager.IsDirty;
			}
		}

		/// <summary>
		/// Gets the library item that was used when saving the document. Returns null if saving was not done to the library.
		/// </summary>
		public LibraryItem LibraryItemUsedBySave { 
            [ApiVersion("3.0.0")]
			get { 
				if (this.analysisApplication.DocumentManager == null) {
					return null;
				}
                // A null save location means the document has not been saved yet.
                DocumentLocation documentSaveLocation = this.analysisApplication.DocumentManager.DocumentSaveLocation;
				if (documentSaveLocation == null) {
					return null;
				}

                // A file save has no library entry, so null here means the last save went to a
                // file.
                LibraryEntry libraryEntry = documentSaveLocation.LibraryEntry;
				if (libraryEntry == null) {
					return null;
				}

				// A new wrapper is created on every call, so callers should not rely on reference
				// equality.
				return new LibraryItem(libraryEntry);
			}
		}

		/// <summary>
		/// Gets the library item of the last loaded document. Null if the document has never been loaded or was not loaded from the library.
		/// </summary>
        public LibraryItem LoadedFromLibraryItem { 
			[ApiVersion("3.0.0")]
			get { 
				if (this.analysisApplication.DocumentManager == null) {
					return null;
				}

                DocumentLocation documentOrigin = this.analysisApplication.DocumentManager.DocumentOrigin;
                // Each null check here means the document was not loaded from the library.
                if (documentOrigin == null)
                {
                    return null;
                }

                LibraryEntry libraryEntry = documentOrigin.LibraryEntry;
				if (libraryEntry == null) {
					return null;
				}

				return new LibraryItem(libraryEntry);
			}
		}
	}
}
