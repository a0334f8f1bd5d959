/*
 * Stores a document's mod definitions inside the .dxp archive as signed .asice entries under
 * Mods/, and attaches them back to the document's managed mods when the archive is read. Writing
 * numbers the entries by position. Reading ignores the entry names and matches each mod to a
 * managed mod by its Id. Reading fails as a whole if any managed mod is left without a definition.
 */
using System;
using System.IO;
using System.Linq;

using log4net;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	[DoNotUseOutsideAssembly]
	internal sealed class ModFileContributor : IDxpFileContributor
	{
		/// <summary>
		/// Entry prefix shared by reading and writing; the trailing slash makes it a folder inside
		/// the archive.
		/// </summary>
		public const string DxpArchiveFolderName = "Mods/";

		private static readonly ILog Log = LogManager.GetLogger(typeof(ModFileContributor));
		private readonly AnalysisApplication application;

		public ModFileContributor(AnalysisApplication analysisApplication)
		{
			application = analysisApplication;
		}

		/// <summary>
		/// Nothing needs to happen before saving or once the save location is known, because mods
		/// are written entirely in OnWriteToDxp.
		/// </summary>
		public void OnBeforeSave()
		{
		}

		public void OnDocumentSaveLocationDetermined(DocumentLocation documentLocation,
			IDocumentSaveSettings saveSettings)
		{
		}

		public void OnReadFromDxp(ZipReader zipReader, DocumentNode doc, LibraryEntryRedirector libraryEntryRedirector)
		{
			// Mods are attached to the document's ModManager, so any other node type is rejected.
			if (!(doc is Document document))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to read without a document", Array.Empty<object>());
			}

			// Only entries under Mods/ with the .asice extension are read; other archive entries
			// are left alone.
			string[] dxpEntries = zipReader.GetEntries()
				.Where(path => path.StartsWithOrdinal(DxpArchiveFolderName) &&
					path.EndsWithOrdinal(".asice")).ToArray();
			int numberOfManagedMods = document.ModManager.ManagedMods.Count;
			Log.Debug(
				$"Found {dxpEntries.Length} mods in the {DxpArchiveFolderName} folder of the .dxp archive and {numberOfManagedMods} ManagedMods in the document.");

			// ToDictionary throws if two managed mods share an Id, so ids must be unique within
			// the document.
			var managedModIdLookup =
				document.ModManager.ManagedMods.ToDictionary(m => m.Id, m => m);

			foreach (string dxpEntry in dxpEntries)
			{
				ModDefinition.ReadResult readResult;
				using (Stream entryStream = zipReader.Stream4Entry(dxpEntry))
				{
					readResult = ModDefinition.TryReadFromAsice(entryStream);
				}

				ModDefinition modDefinition = readResult.ModDefinition;
				if (modDefinition != null)
				{
					// If two entries hold the same Id, the one read later replaces the earlier
					// one.
					if (managedModIdLookup.TryGetValue(modDefinition.Id, out ManagedModDefinition managedMod))
					{
						managedMod.ModDefinition = modDefinition;
					}
					else
					{
						Log.Info("Mod with id '" + modDefinition.Id + "' found at '" + dxpEntry +
							"' in the .dxp archive is not used in the document. Ignoring this mod.");
					}
				}
				else if (readResult.Metadata != null)
				{
					// The payload could not be parsed but its metadata survived, so the id can
					// still be logged.
					ModMetadata modMetadata = readResult.Metadata;
					Log.Info("Mod with id '" + modMetadata.Id + "' found at '" + dxpEntry +
						"' in the .dxp archive. Ignoring this mod since the ModDefinition cannot be parsed: " +
						StringExtensionMethods.UnLines(readResult.Issues));
				}
				else
				{
					// Neither a definition nor metadata is available, so only the entry path can
					// be reported.
					Log.Warn("Mod with id found at '" + dxpEntry +
						"' in the .dxp archive. Failed to parse this Mod. Neither ModDefinition nor ModMetadata can be determined. Ignoring this mod: " +
						StringExtensionMethods.UnLines(readResult.Issues));
				}
			}

			// Every managed mod must have a definition at this point; any that is still null fails
			// the whole read, and the error lists those ids.
			string[] incompleteManagedIds = document.ModManager.ManagedMods.Where(m => m.ModDefinition == null)
				.Select(m => m.Id).ToArray();
			if (incompleteManagedIds.Length > 0)
			{
				string errorMessage = $"Failed to read mods from the .dxp archive. There are {incompleteManagedIds.Length} mods in the document that cannot be found in the archive: {String.Join(", ", incompleteManagedIds)}";
				Log.Error(errorMessage);
				throw ExceptionHelper.InvalidOperation(errorMessage, Array.Empty<object>());
			}
		}

		public void OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter)
		{
			Document document = application.Document;
			if (document == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to save without a document", Array.Empty<object>());
			}

			// Entries are named by position, so the third definition goes to Mods/mod-2.asice; the
			// reader does not rely on these names.
			int i = 0;
			foreach (ModDefinition modDefinition in document.ModManager.ModDefinitions)
			{
				var entryFileName = string.Format("{0}mod-{1}.asice", DxpArchiveFolderName, i);
				using (Stream stream = zipWriter.Stream4Entry(entryFileName))
				{
					modDefinition.WriteAsiceZip(stream);
				}

				i++;
			}
		}
	}
}
