/*
 * Bridges mods and library entries. Mod properties live on an entry under a shared prefix. A mod
 * is loaded by fetching the entry's content to a temporary file and reading it. A definition is
 * saved by copying its metadata onto the entry and writing its package zip through the library
 * manager.
 */
using System;
using System.Linq;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	internal static class ModLibraryEntryExtensions
	{
		/// <summary>
		/// Mod properties are stored under this prefix, so "Version" becomes "Elteno.Mod.Version".
		/// </summary>
		private const string Prefix = "Elteno.Mod.";

		public static ModMetadata GetModMetadata(this LibraryEntry libraryEntry)
		{
			return ModMetadata.FromLibraryEntry(libraryEntry);
		}

		public static string GetModPropertyValue(this LibraryEntry entry, string propertyName)
		{
			string value = null;
			if (entry.Properties.TryGetProperty(Prefix + propertyName, out var values))
			{
				value = values.FirstOrDefault();
			}
			// A missing property, or one with no values, gives an empty string rather than null.
			return value ?? string.Empty;
		}

		public static ModDefinition.ReadResult LoadModDefinition(this LibraryEntry libraryEntry, IInternalLibraryManager libraryManager)
		{
			string temporaryFile = null;
			try
			{
				temporaryFile = libraryManager.LoadContent(libraryEntry);
				return ModDefinition.TryReadFromAsice(temporaryFile);
			}
			finally
			{
				// The temporary file is deleted whether the read succeeds or throws.
				InternalIOUtilities.TryDeleteFile(temporaryFile);
			}
		}

		public static LibraryEntry SaveToLibrary(this ModDefinition modDefinition, InternalLibraryManager libraryManager, LibraryEntry libraryEntry)
		{
			// An entry with an empty Id counts as not yet saved. It is replaced by a new unsaved
			// VisualizationMod entry that keeps its parent, title and description.
			if (libraryEntry.Id == Guid.Empty)
			{
				libraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.VisualizationMod), libraryEntry.ParentId, libraryEntry.Title, libraryEntry.Description);
			}
			UpdateModMetadata(libraryEntry, modDefinition.GetMetadata());
			try
			{
				return libraryManager.Save(libraryEntry, modDefinition.WriteAsiceZip, LibraryEntry.Fields.Default, asUpdate: true);
			}
			catch (LibraryException)
			{
			}
			// Reached only when the save throws a LibraryException, which makes the method return
			// null instead of an entry.
			return null;
		}

		public static void SetModPropertyValue(this LibraryEntry entry, string propertyName, string value)
		{
			entry.Properties.SetProperty(Prefix + propertyName, value);
		}

		public static void UpdateModMetadata(this LibraryEntry libraryEntry, ModMetadata modMetadata)
		{
			modMetadata.UpdateLibraryEntry(libraryEntry);
		}
	}
}
