/*
 * Wraps the result of reading a DXP file as a document that is opened in stages. The constructor
 * loads embedded data from the read result, then calls ReleaseZipArchiveAndCleanup, copies the
 * load-info entries onto the document and turns optional string parameters into caching and
 * precompute settings. Later calls refresh script trust, run compatibility callbacks only when
 * file metadata exists, and load data with a linked-data cache tried first. Clones share the read
 * result, while the compatibility collections are either shared or copied depending on the clone
 * mode.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.ScriptTrust;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Persistence.DataShelf;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a partially opened document stored on a .DXP file
	/// </summary>
	internal class PartiallyOpenedDxpFile : PartiallyOpenedDocument
	{
		private readonly DxpFileReadResult dxpFileReadResult;
		private readonly CompatibilityCallbackCollection compatibilityCallbacks;
		private readonly CompatibilityItemCollection compatibilityItems;
		/// <summary>
		/// Passed to the linked-data cache read in LoadData; it is cleared to null when the
		/// AllowCaching parameter is false.
		/// </summary>
		private readonly DateTime? lastNormalizedUpdateTime;
		/// <summary>
		/// The default has all-page visualizations and relations on, and active-page and
		/// sort-column precompute off. A non-null parameters dictionary overrides every flag: an
		/// empty dictionary gives VisualizationsOnAllPages | VisualizationsOnActivePage |
		/// Relations, because PrecomputeActivePage defaults to true there.
		/// </summary>
		private readonly Precompute precomputeFlags = Precompute.VisualizationsOnAllPages | Precompute.Relations;

		internal PartiallyOpenedDxpFile(DxpFileReadResult dxpFileReadResult, DataPool dataPool, PersistenceManager persistenceManager, DocumentLocation documentOrigin, DateTime? lastNormalizedUpdateTime = null, Dictionary<string, string> parameters = null) : base(documentOrigin, (Document)dxpFileReadResult.Document)
		{
			Robustness.ValidateArgumentNotNull("dxpFileReadResult", dxpFileReadResult);
			Robustness.ValidateArgumentNotNull("dataPool", dataPool);
			Robustness.ValidateArgumentNotNull("persistenceManager", persistenceManager);
			this.dxpFileReadResult = dxpFileReadResult;
			compatibilityCallbacks = this.dxpFileReadResult.CompatibilityCallbacks;
			compatibilityItems = this.dxpFileReadResult.CompatibilityItems;
			this.lastNormalizedUpdateTime = lastNormalizedUpdateTime;
			PersistentDataContainer persistentDataContainer = dxpFileReadResult.PersistentData as PersistentDataContainer;
			// Embedded data is loaded from the read result before the cleanup call on the next
			// line. PersistentData that is not a PersistentDataContainer reaches LoadEmbeddedData
			// as null.
			EmbeddedDataSectionKey = Document.Data.LoadEmbeddedData(persistentDataContainer, dataPool, persistenceManager, dxpFileReadResult.FileMetadata);
			dxpFileReadResult.ReleaseZipArchiveAndCleanup();

			foreach (string key in dxpFileReadResult.DocumentLoadInfo.LoadEntries.AllKeys)
			{
				Document.LoadInfo.SetDocumentLoadInfo(key, dxpFileReadResult.DocumentLoadInfo.LoadEntries[key]);
			}

			// Evaluated only after EmbeddedDataSectionKey and the load info have been set.
			IsShareable = CheckIfShareable(dataPool);

			if(parameters != null)
			{
				// Each key is read through GetSetting, so a missing key or a value other than true
				// or false keeps that key's default.
				if (!GetSetting(parameters, "AllowCaching", true))
				{
					this.lastNormalizedUpdateTime = null;
				}
				// Each flag is set or cleared explicitly, so the result does not depend on the
				// field initializer. For example, PrecomputeAllPages="FALSE" clears
				// VisualizationsOnAllPages, while "no" keeps the default, which sets the flag.
				if (GetSetting(parameters, "PrecomputeAllPages", true))
				{
					precomputeFlags |= Precompute.VisualizationsOnAllPages;
				}
				else
				{
					precomputeFlags &= ~Precompute.VisualizationsOnAllPages;
				}
				if (GetSetting(parameters, "PrecomputeActivePage", true))
				{
					precomputeFlags |= Precompute.VisualizationsOnActivePage;
				}
				else
				{
					precomputeFlags &= ~Precompute.VisualizationsOnActivePage;
				}
				if (GetSetting(parameters, "PrecomputeRelations", true))
				{
					precomputeFlags |= Precompute.Relations;
				}
				else
				{
					precomputeFlags &= ~Precompute.Relations;
				}
				if (GetSetting(parameters, "PrecomputeSortColumnValues", false))
				{
					precomputeFlags |= Precompute.SortColumnValues;
				}
				else
				{
					precomputeFlags &= ~Precompute.SortColumnValues;
				}
			}
		}

		/// <summary>
		/// Copy constructor used by Clone. The read result, cache time and precompute flags are
		/// always carried over unchanged.
		/// </summary>
		private PartiallyOpenedDxpFile(PartiallyOpenedDxpFile other, CloneMode cloneMode, LibraryEntry libraryEntry) : base(other, cloneMode, libraryEntry)
		{
			dxpFileReadResult = other.dxpFileReadResult;
			lastNormalizedUpdateTime = other.lastNormalizedUpdateTime;
			precomputeFlags = other.precomputeFlags;

			// SharedNodes reuses the source's collections. Any other mode clones them against this
			// instance's Document, so callbacks act on the new document.
			if (cloneMode == CloneMode.SharedNodes)
			{
				compatibilityItems = other.compatibilityItems;
				compatibilityCallbacks = other.compatibilityCallbacks;
			}
			else
			{
				// When file metadata is missing, the clone starts
				// with an empty callback collection instead of copying the source's callbacks.
				if (dxpFileReadResult.FileMetadata != null)
				{
					compatibilityCallbacks = other.compatibilityCallbacks.Clone(Document);
				}
				else
				{
					compatibilityCallbacks = new CompatibilityCallbackCollection();
				}
				compatibilityItems = other.compatibilityItems.Clone(Document);
			}
		}

		[DoNotUseOutsideAssembly]
		internal override string ConfigurationBlockText => dxpFileReadResult.ConfigurationBlockText;

		internal override FileMetadata DxpFileMetaData => dxpFileReadResult.FileMetadata;

		internal override bool ShallAutoConfigure => false; // Handled by compatibility callbacks

		internal override bool ShallConfigure => false; // Handled by compatibility callbacks

		internal override Precompute PrecomputeSettings => precomputeFlags;

		/// <summary>
		/// Null when the read result's persistent data is not a PersistentDataContainer;
		/// SetDataSaveSettings and CheckIfEmbedded handle that case differently.
		/// </summary>
		private DataSaveSettings DataSaveSettings => (dxpFileReadResult.PersistentData as PersistentDataContainer)?.SaveSettings;

		/// <summary>
		/// Approves scripts already trusted by being installed with the application or previously
		/// accepted; and searches the library for any unknown scripts to see if they are approved.
		/// </summary>
		/// <param name="scriptTrustService">The script trust service.</param>
		/// <param name="internalLibraryManager">The library manager.</param>
		internal override void UpdateTrustServices(ScriptTrustService scriptTrustService, InternalLibraryManager internalLibraryManager)
		{
			// Get the scripts from the document.
			var scripts = Document.GetAllScripts(true, true).ToList();
			// Is debug logging enabled?
			if (ScriptTrustService.Log.IsDebugEnabled)
			{
				// Builds one debug message that lists each document script and each trusted hash
				// stored in the file.
				var sb = new System.Text.StringBuilder("PartiallyOpenedDxpFile.UpdateScriptTrustService - ");
				if (scripts.Count == 0)
				{
					sb.Append("Document does not contain any scripts. ");
				}
				else
				{
					sb.AppendLine("Document contains {0} scripts:".Printf(scripts.Count));
					foreach (IApprovedScriptTrustIdentity script in scripts)
					{
						sb.AppendLine("   {0} ({1}) Hash:{2}".Printf(script.Name, script.LanguageName, script.Hash));
					}
				}
				if (dxpFileReadResult.TrustedScriptHashes.Count == 0)
				{
					sb.Append("There are no TrustedScript hashes.");
				}
				else
				{
					sb.Append("There are {0} TrustedScript hashes:".Printf(dxpFileReadResult.TrustedScriptHashes.Count));
					foreach (var kvp in dxpFileReadResult.TrustedScriptHashes)
					{
						sb.AppendLine("   {0} ({1})".Printf(kvp.Value, kvp.Key.ToString()));
					}
				}
				ScriptTrustService.Log.Debug(sb.ToString());
			}

			// Trust is only updated when the library is online.
			if (!internalLibraryManager.IsOnline())
			{
				return;
			}

			// Approve trusted scripts loaded from the embedded document settings, and collect the unknown scripts.
			var search = new Dictionary<KeyValuePair<ScriptTrustService.ScriptType, string>, bool>();
			// The search map goes from script type and hash to approval. It is seeded with every
			// hash the file lists as trusted, all set to true.
			foreach (var kvp in dxpFileReadResult.TrustedScriptHashes)
			{
				search[kvp] = true;
			}
			var unknownScripts = new HashSet<KeyValuePair<ScriptTrustService.ScriptType, string>>();
			foreach (var script in scripts)
			{
				// Scripts covered by built-in trust are skipped and never enter the map or the
				// library search.
				if (!scriptTrustService.IsTrustedWithBuiltInTrust(script.ScriptType, script.Hash))
				{
					var kvp = new KeyValuePair<ScriptTrustService.ScriptType, string>(script.ScriptType, script.Hash);
					// With a non-short-circuit &, approved is false when the key is absent, so
					// only hashes already seeded as true stay approved. Every other hash is marked
					// false and queued for the library search.
					if (search.TryGetValue(kvp, out var approved) & approved)
					{
						search[kvp] = true;
					}
					else
					{
						// The HashSet keeps a script that appears several times from being
						// searched more than once.
						unknownScripts.Add(kvp);
						search[kvp] = false;
					}
				}
			}

			// Determine the search scope. Limit the number of hits.
			int scanLimit = Document.RequireService<PreferenceManager>().GetPreference<LibraryPreferences>().ScriptTrustSearchMaxResults;
			// A preference of zero or below is raised to 1, so the search always allows at least
			// one hit.
			scanLimit = Math.Max(1, scanLimit);

			// Perform the library search to learn which scripts are approved. We add the hashes we find to the trusted set.
			var timeStart = DateTime.UtcNow;
			if (ScriptTrustService.Log.IsDebugEnabled)
			{
				ScriptTrustService.Log.DebugFormat("Searching library to determine trust. Search contains {0} hashes.", unknownScripts.Count);
			}
			var trustedHashes = ScriptTrustService.AreTrustedInLibrary(internalLibraryManager, unknownScripts, scanLimit);
			int foundHashes = 0;
			int duplicateHashes = 0;
			// A hash counts as a duplicate when it was already approved in the map. If the library
			// returns 3 hashes and 1 was already true, the log reports 2 new trust hashes.
			foreach (var hash in trustedHashes)
			{
				foundHashes++;
				if (search.TryGetValue(hash, out var approved) & approved)
				{
					duplicateHashes++;
				}
				// Any returned hash is marked approved, even one that was not queued as unknown.
				search[hash] = true;
			}
			if (ScriptTrustService.Log.IsDebugEnabled)
			{
				double searchMs = DateTime.UtcNow.Subtract(timeStart).TotalMilliseconds;
				ScriptTrustService.Log.DebugFormat("Search for trust finished. Duration: {0:F} ms, got {1} trust hashes, of which {2} are duplicates, resulting in {3} new trust hashes.", searchMs, foundHashes, duplicateHashes, foundHashes - duplicateHashes);
			}
			// The whole map is passed, including the false entries for scripts that are still
			// untrusted.
			scriptTrustService.Update(search, null);

			// Log any IronPython scripts.
			if (ScriptTrustService.Log.IsDebugEnabled && Elteno.Dxp.Application.Properties.Settings.Default.LogIronPythonScriptsOnFileOpen)
			{
				// Writes the full source of each IronPython script, but only when debug logging
				// and the application setting are both on.
				foreach (var iPy in Document.ScriptManager.GetScripts().Where(s => s.Language.IsIronPython()))
				{
					var message = $"The script '{iPy.Name}' with hash '{iPy.Hash}', description '{iPy.Description}' and language '{iPy.Language.GetDisplayString()}' contains the following code:{Environment.NewLine}{iPy.ScriptCode}";
					ScriptTrustService.Log.Debug(message);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal override void InvokeCompatibilityCallbacks()
		{
			// This guard also keeps IsOkToRun from reading a null FileMetadata.
			if (dxpFileReadResult.FileMetadata != null)
			{
				compatibilityCallbacks.InvokeCompatibilityConfigureCallbacks(compatibilityItems, IsOkToRun);
			}
		}

		internal override IEnumerable<PromptRequest> LoadData(DocumentManager<Document> documentManager, DataLoadSettings loadSettings)
		{
			// As an iterator, this method does nothing, including the cache read, until
			// enumeration starts. The handle and the timing block stay open across every yield
			// until enumeration ends or is disposed.
			using (ShelfDataHandle handle = Document.Data.TryReadLinkedDataFromCache(DocumentOrigin, lastNormalizedUpdateTime, loadSettings))
			{
				DataLoadInfo info = new DataLoadInfo(Document.LoadInfo);
				using (info.BeginLoadBlock(DataLoadInfo.InfoType.TotalTableLoadTime))
				{
					//Will only try to load the data from origin if the cache did not contain the data
					DataLoadSettings loadSettingsWithScheduledUpdates = loadSettings.CloneWithNewTryLoad(!handle.FoundCachedData);

					//Update the save settings depending on if the document should be saved as linked or not    
					SetDataSaveSettings(documentManager);

					foreach (var promptRequest in Document.Data.LoadData(loadSettingsWithScheduledUpdates))
						yield return promptRequest;

					// This runs only if the caller enumerates every prompt request. Stopping early
					// leaves loadSettings without the mutable values.
					loadSettings.CopyMutablesFrom(loadSettingsWithScheduledUpdates);
				}
			}
		}

		internal override void SetDataSaveSettings(DocumentManager<Document> documentManager)
		{
			// Without a PersistentDataContainer, fresh settings are built from the document's
			// data.
			documentManager.SaveSettings = DataSaveSettings ?? new DataSaveSettings(Document.Data);
		}

		protected override PartiallyOpenedDocument Clone(CloneMode cloneMode, LibraryEntry libraryEntry)
		{
			return new PartiallyOpenedDxpFile(this, cloneMode, libraryEntry);
		}

		/// <summary>
		/// Unlike SetDataSaveSettings, this throws when save settings are missing instead of
		/// building defaults. It also requires that the constructor has already set
		/// EmbeddedDataSectionKey.
		/// </summary>
		protected override bool CheckIfEmbedded(DataPool dataPool)
		{
			Robustness.Validate(EmbeddedDataSectionKey != null, "The embedded data section key must not be null.");
			var saveSettings = DataSaveSettings;
			if (saveSettings == null)
			{
				throw ExceptionHelper.InvalidOperation("No save settings");
			}
			return Document.Data.CheckIfShareable(saveSettings);
		}

		/// <summary>
		/// Matches "true" and "false" case-insensitively. A missing key or any other text, such as
		/// "1" or "", returns defaultValue.
		/// </summary>
		private static bool GetSetting(IDictionary<string, string> settings, string key, bool defaultValue)
		{
			if (!settings.TryGetValue(key, out var value))
			{
				return defaultValue;
			}
			if ("false".Equals(value, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			if ("true".Equals(value, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return defaultValue;
		}

		private bool IsOkToRun(bool runOnAllVersions)
		{
			// A callback runs when it is flagged for all versions, or when the file was not
			// written by the current version.
			return runOnAllVersions || !dxpFileReadResult.FileMetadata.IsCurrentVersion();
		}
	}
}
