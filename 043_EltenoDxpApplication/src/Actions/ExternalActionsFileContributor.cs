/*
 * Stores each external action's signed content as a separate .asice entry under the
 * ExternalActions/ folder of a DXP archive, and loads it back. Writing walks the application's
 * current document and emits an entry only for actions whose signed form exists. Reading matches
 * archive entries to the document's actions using an entry name built from each action's node id.
 * Both directions go through EntryName, so the names they produce always agree.
 */
using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// File contributor for external actions in dxp documents.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExternalActionsFileContributor : IDxpFileContributor
	{
		/// <summary>File contributor will store external actions under this folder in the DXP file.</summary>
		public const string DxpArchiveFolderName = "ExternalActions/";

		private readonly AnalysisApplication application;

		/// <summary>
		/// Creates a new external actions file contributor. The contributor depends on an analysis application
		/// instance to extract information about the current analysis document.
		/// </summary>
		/// <param name="analysisApplication"></param>
		public ExternalActionsFileContributor(AnalysisApplication analysisApplication)
		{
			application = analysisApplication;
		}

		public void OnBeforeSave()
		{
		}

		public void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings)
		{
		}

		public void OnReadFromDxp(ZipReader zipReader, DocumentNode doc, LibraryEntryRedirector libraryEntryRedirector)
		{
			var document = doc as Document;
			if (document == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to read without a document");
			}

			var entryNames = zipReader.GetEntries().Where(path => path.StartsWithOrdinal(DxpArchiveFolderName) && path.EndsWithOrdinal(".asice")).ToArray();
			// Keys each action by the entry name it would have been written under. ToDictionary
			// throws if two actions share a node id.
			var externalActions = document.ExternalActions.ToDictionary(externalAction => EntryName(externalAction.ManagedSignedExternalAction.DocumentNodeId), m => m);
			var persistenceManager = doc.Context.GetService<PersistenceManager>();
			foreach (var entryName in entryNames)
			{
				ExternalAction externalAction;
				// Entries with no matching action in the document are skipped, so other files in
				// the folder are ignored.
				if (externalActions.TryGetValue(entryName, out externalAction))
				{
					using (var stream = zipReader.Stream4Entry(entryName))
					{

						externalAction.ManagedSignedExternalAction.ReadFromAsice(stream, persistenceManager, externalAction.ValidSignatureVersion);
					}
				}
			}
		}

		public void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter)
		{
			var document = application.Document;
			if (document == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to save without a document");
			}

			foreach (var externalAction in document.ExternalActions)
			{
				// Actions without a signed form get no entry, and on reading they find no match
				// and are left as they are.
				if (externalAction.ManagedSignedExternalAction.SignedExternalAction != null)
				{
					var entryName = EntryName(externalAction.ManagedSignedExternalAction.DocumentNodeId);
					using (var stream = zipWriter.Stream4Entry(entryName))
					{
						externalAction.ManagedSignedExternalAction.SignedExternalAction.WriteAsiceZip(stream);
					}
				}
			}
		}

		private static string EntryName(Guid id)
		{
			// Produces names of the form ExternalActions/externalAction-{id}.asice, with the Guid
			// in its default format. OnReadFromDxp filters entries on this prefix and suffix.
			return string.Format("{0}externalAction-{1}.asice", DxpArchiveFolderName, id);
		}
	}
}
