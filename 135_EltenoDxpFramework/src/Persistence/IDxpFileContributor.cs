/*
 * Takes part in dxp files: it writes entries through a ZipWriter, reads them back into a document,
 * and is notified before save and when the save location is known.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
	interface IDxpFileContributor
	{
		void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter);

		void OnReadFromDxp(ZipReader zipReader, DocumentNode document, LibraryEntryRedirector libraryEntryRedirector);

		void OnBeforeSave();

		void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings);
	}
}
