using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence {
  /// <summary>
  /// Class exposing contributors registered in the service manager to the DXP file.
  /// </summary>
  sealed class DxpFileContributorRegistry {
    private readonly List<IDxpFileContributor> fileContributors = new List<IDxpFileContributor>();

    /// <summary>
    /// Contributors are called in registration order for every event; duplicates are called once
    /// per registration.
    /// </summary>
    public void Register(IDxpFileContributor fileContributor) {
      this.fileContributors.Add(fileContributor);
    }

    /// <summary>
    /// Called before a document is saved.
    /// </summary>
    public void OnBeforeSave() {
      foreach (var contributor in this.fileContributors) {
        contributor.OnBeforeSave();
      }
    }

    /// <summary>
    /// Called when the document save location has been determined.
    /// Contributors may use this event to determine if the save is to be performed to a different location.
    /// This event is also raised when performing a normal Save, so that it is always guaranteed that
    /// OnDocumentSaveLocationDetermined and OnWriteToDxp is invoked for a particular save.
    /// </summary>
    public void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings) {
      foreach (var contributor in this.fileContributors) {
        contributor.OnDocumentSaveLocationDetermined(documentLocation, saveSettings);
      }
    }

    /// <summary>
    /// Called after a document has been read from a file
    /// </summary>
    public void OnReadFromDxp(ZipReader zipReader, DocumentNode document, LibraryEntryRedirector libraryEntryRedirector) {
      // An exception from one contributor stops the rest and propagates to the loader.
      foreach (var contributor in this.fileContributors) {
        contributor.OnReadFromDxp(zipReader, document, libraryEntryRedirector);
      }
    }

    /// <summary>
    /// Called before a document is saved to a file
    /// <param name="documentLocationType">The type of location to which the document will be saved</param>
    /// </summary>
    public void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter) {
      foreach (var contributor in this.fileContributors) {
        contributor.OnWriteToDxp(documentLocationType, zipWriter);
      }
    }
  }
}
