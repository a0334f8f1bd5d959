/*
 * Copies analysis metadata between document-level data properties and library storage. OnSave
 * pushes description, keywords, the web-player-resume flag and an optional versioning flag into
 * AnalysisMetadata, and OnOpen reads a LibraryEntry back into the same four document properties.
 * The remaining getters and setters touch only one side, and SetDocumentProperties skips most
 * writes that would leave a value unchanged. Booleans are stored as invariant "True"/"False" text
 * and compared case-insensitively, so any text other than "False" reads as true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	internal static class AnalysisLibraryProperties
	{
		/// <summary>
		/// Keys of the document data properties; AllowWebPlayerResume is also the metadata key,
		/// while keywords are saved under lowercase "keywords".
		/// </summary>
		public const string Description = "Description";
		public const string Keywords = "Keywords";
		public const string AllowWebPlayerResume = "AllowWebPlayerResume";

		public static void OnSave(AnalysisMetadata metadata, Document document)
		{
			DataProperty dp = document.Data.Properties.GetProperty(DataPropertyClass.Document, Description);
			// A missing or non-string value is saved as an empty description rather than null.
			metadata.Description = (dp.Value as string) ?? string.Empty;

			IList<string> keywords = document.Data.Properties.GetProperty(DataPropertyClass.Document, Keywords).Value as IList<string>;
			// A value that is not a string list is saved as an empty array.
			metadata.SetProperty("keywords", keywords != null ? keywords.ToArray() : Array.Empty<string>());

			DataProperty allowWebPlayerResume = document.Data.Properties.GetProperty(DataPropertyClass.Document, AllowWebPlayerResume);
			// Saved as a one-element array; an unset flag becomes "", which
			// GetLibraryPropertyWebPlayerResume later reads as true.
			metadata.SetProperty(AllowWebPlayerResume, new[] { (allowWebPlayerResume.Value as string) ?? string.Empty });

			DataProperty versioningEnabled = document.Data.Properties.GetProperty(DataPropertyClass.Document, "elteno.versioning.enabled");
			// Written only when the document holds a value, so GetLibraryPropertyVersionEnabled
			// returns null for entries saved without it.
			if (versioningEnabled.Value != null)
				metadata.SetProperty("elteno.versioning.enabled", new[] { versioningEnabled.Value as string });
		}

		public static void OnOpen(LibraryEntry entry, Document document)
		{
			document.Data.Properties.GetProperty(DataPropertyClass.Document, Description).Value = entry.Description;
			document.Data.Properties.GetProperty(DataPropertyClass.Document, Keywords).Value = entry.Properties.Keywords;
			DataProperty allowWebPlayerResume = document.Data.Properties.GetProperty(DataPropertyClass.Document, AllowWebPlayerResume);
			// Kept as "True"/"False" text so the document-side getter and SetDocumentProperties
			// can compare it as a string.
			allowWebPlayerResume.Value = GetLibraryPropertyWebPlayerResume(entry).ToString(CultureInfo.InvariantCulture);
			DataProperty versioningEnabled = document.Data.Properties.GetProperty(DataPropertyClass.Document, "elteno.versioning.enabled");
			// An entry without the flag yields null, which clears the document property instead of
			// storing a default.
			versioningEnabled.Value = GetLibraryPropertyVersionEnabled(entry)?.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetDocumentPropertyDescription(Document document)
		{
			return (document.Data.Properties.GetProperty(DataPropertyClass.Document, Description).Value as string);
		}
		public static string GetDocumentPropertyKeywords(Document document)
		{
			return LibraryPropertyCollection.MakeKeywordString((IEnumerable<string>)(document.Data.Properties.GetProperty(DataPropertyClass.Document, Keywords).Value as IList<string>));
		}

		public static bool GetDocumentPropertyAllowWebPlayerResume(Document document)
		{
			DataProperty dataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, AllowWebPlayerResume);
			// Null, empty or any text but "False" in any case counts as allowed: "false" gives
			// false and null gives true.
			return !StringComparer.OrdinalIgnoreCase.Equals("False", dataProperty.Value);
		}

		public static void SetDocumentProperties(Document document, string newDescription, string newKeywords, bool allowWebPlayerResume, bool versionEnabled)
		{
			DataProperty descriptionDataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, Description);
			var oldDescription = descriptionDataProperty.Value as string;
			// An empty stored description is always overwritten; otherwise the value is assigned
			// only when the culture-sensitive comparison finds a difference.
			if (string.IsNullOrEmpty(oldDescription) || !oldDescription.Equals(newDescription, StringComparison.CurrentCulture))
				descriptionDataProperty.Value = newDescription;

			DataProperty keywordsDataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, Keywords);
			var oldKeywords = keywordsDataProperty.Value as IList<string>;
			// The new text is parsed into a list and compared with KeywordListEquals, so
			// formatting-only differences need not trigger a write.
			var newKeywordsList = LibraryPropertyCollection.MakeKeywordList(newKeywords);
			if (oldKeywords == null || !LibraryPropertyCollection.KeywordListEquals(oldKeywords, newKeywordsList))
				keywordsDataProperty.Value = newKeywordsList;

			DataProperty allowWebPlayerResumeDataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, AllowWebPlayerResume);
			var oldAllowWebPlayerResume = allowWebPlayerResumeDataProperty.Value as string;
			// Writes when nothing is stored, when "False" is stored and resume is now allowed, or
			// when "True" is stored and it is now disallowed. Other stored text is left as it is.
			if (string.IsNullOrEmpty(oldAllowWebPlayerResume) || (StringComparer.OrdinalIgnoreCase.Equals("False", oldAllowWebPlayerResume) & allowWebPlayerResume) || (StringComparer.OrdinalIgnoreCase.Equals("True", oldAllowWebPlayerResume) && !allowWebPlayerResume))
				allowWebPlayerResumeDataProperty.Value = allowWebPlayerResume.ToString(CultureInfo.InvariantCulture);

			DataProperty versionDataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, "elteno.versioning.enabled");
			// The default is true only when the AnalysisDxp item type uses OptOut versioning; a
			// missing type or setting gives null and so false.
			var librarySettings = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp)?.Versioning;
			bool versionEnabledDefault = InternalLibraryItemType.VersioningType.OptOut.Equals(librarySettings);
			// Writes when a value is already stored or the choice differs from the default, so a
			// document that matches the default and has no value stays unset.
			if (!string.IsNullOrEmpty(versionDataProperty.Value as string) || !versionEnabled.Equals(versionEnabledDefault))
				versionDataProperty.Value = versionEnabled.ToString(CultureInfo.InvariantCulture);
		}

		public static bool GetLibraryPropertyWebPlayerResume(LibraryEntry entry)
		{
			List<string> allowWebPlayerResumeLibaryProperties;
			// True when the property is missing or empty, or when its first entry is anything but
			// "False".
			return !entry.Properties.TryGetProperty(AllowWebPlayerResume, out allowWebPlayerResumeLibaryProperties) || allowWebPlayerResumeLibaryProperties.Count <= 0 || !StringComparer.OrdinalIgnoreCase.Equals("False", allowWebPlayerResumeLibaryProperties[0]);
		}
		public static bool? GetLibraryPropertyVersionEnabled(LibraryEntry entry)
		{
			List<string> versionEnabledLibaryProperty;
			// Only the first entry is read; null means the flag was never set, which callers can
			// tell apart from false.
			if (entry.Properties.TryGetProperty("elteno.versioning.enabled", out versionEnabledLibaryProperty) && versionEnabledLibaryProperty.Count > 0)
				return !StringComparer.OrdinalIgnoreCase.Equals("False", versionEnabledLibaryProperty[0]);
			return null;
		}

		public static void SetLibraryPropertyWebPlayerResume(LibraryEntry entry, bool allowWebPlayerResume)
		{
			// Stores "True"/"False", the form both library getters parse.
			entry.Properties.SetProperty(AllowWebPlayerResume, allowWebPlayerResume.ToString(CultureInfo.InvariantCulture));
		}
	}
}
