/*
 * Serves a web view of the library for browsing it and for the add-data panel's library content,
 * turning library entries into JSON bundles and answering the page's named read and modify calls.
 * Background reads are routed by method name in InvokeReadOnBackgroundThreadCore to helpers that
 * list, look up, search, delete, create, rename and favorite entries, and to GetDetails, which for
 * information links also resolves the referenced model elements into names. Two pieces of state
 * are shared between calls: lastFolderId, the folder being browsed, which GetLibraryItems moves
 * before LibraryEntries lists that folder's children; and imageLookup, filled with preview PNG
 * bytes as bundles are built and later read back by GetImageDataCore. Opening an entry either
 * installs a mod through the mod management view or hands the entry to the add-data engine.
 */
using Elteno.Dxp.Drawing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// WebView for generation of webview data for the library and the add-data panel's library content.
	/// </summary>
	internal sealed class LibraryContentWebView : NonDocumentWebView, ILibraryEntryOpener
	{
		static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LibraryContentWebView));
		/// <summary>
		/// Preview PNG bytes keyed by "&lt;entry id&gt;_&lt;modified ticks&gt;", added by
		/// GetPreviewUrl while bundles are built on background reads and served by
		/// GetImageDataCore; a concurrent dictionary lets both paths touch it, and Dispose clears
		/// it.
		/// </summary>
		private readonly ConcurrentDictionary<string, byte[]> imageLookup = new ConcurrentDictionary<string, byte[]>(StringComparer.Ordinal);
		private readonly AddDataEngine addDataEngine;
		private readonly InstalledMods installedMods;
		private readonly PinnedFunctionDefinitions pinnedFunctions;
		private readonly InternalInformationModelManager internalInformationModelManager;
		private readonly IInternalLibraryManager libraryManager;
		private readonly ILibraryMods libraryMods;
		private readonly Mods.ModManagementWebView modManagementWebView;
		private readonly ILibraryFunctionDefinitions libraryFunctionDefinitions;
		/// <summary>
		/// Folder whose children LibraryEntries lists; it starts at the library root when online
		/// and stays Guid.Empty otherwise, and each GetLibraryItems request moves it to the folder
		/// it resolves.
		/// </summary>
		private Guid lastFolderId;
		private readonly Framework.License.LicenseManager licenseManager;
		private readonly bool isFavoritesEnabled;

		/// <summary>
		/// All fields are requested for listing, search and lookup so that ToBundle and GetDetails
		/// find every property they read already loaded.
		/// </summary>
		internal static Framework.Library.LibraryEntry.Fields FieldsToGet { get; } = Framework.Library.LibraryEntry.Fields.All;

		/// <summary>
		/// Every service is required except the information model manager, which may be null; the
		/// GetDetails and UpdateFavorites reads return null while it is missing.
		/// </summary>
		public LibraryContentWebView(AnalysisApplication analysisApplication, AddDataEngine addDataEngine, Mods.ModManagementWebView modManagementWebView, bool isFavoritesEnabled)
			: base(analysisApplication)
		{
			this.addDataEngine = addDataEngine;
			this.modManagementWebView = modManagementWebView;
			this.isFavoritesEnabled = isFavoritesEnabled;
			this.installedMods = analysisApplication.RequireService<InstalledMods>();
			this.libraryMods = analysisApplication.RequireService<ILibraryMods>();
			this.pinnedFunctions = analysisApplication.RequireService<PinnedFunctionDefinitions>();
			this.internalInformationModelManager = analysisApplication.GetService<InternalInformationModelManager>();
			this.libraryFunctionDefinitions = analysisApplication.RequireService<ILibraryFunctionDefinitions>();
			this.libraryManager = analysisApplication.RequireService<IInternalLibraryManager>();
			this.licenseManager = analysisApplication.RequireService<Framework.License.LicenseManager>();
			// Only an online library has a root, so offline the starting folder stays Guid.Empty.
			if (libraryManager.IsOnline())
			{
				lastFolderId = libraryManager.GetRoot().Id;
			}
		}

		/// <summary>
		/// Re-read from the add-data engine on each access; it limits both the search item types
		/// and the children listed for a folder.
		/// </summary>
		public Elteno.Dxp.Framework.ImmutableCollections.ImmutableSet<Elteno.Dxp.Framework.Library.InternalLibraryItemType> SupportedLibraryItemTypes => addDataEngine.GetSupportedLibraryItemTypes();
		/// <summary>
		/// Known types map to localized resource strings, folders get an empty string so no type
		/// label appears, and any other type falls back to the item type's own display name.
		/// </summary>
		public static string GetDisplayName(InternalLibraryItemType itemType)
		{
			switch (itemType.Type)
			{
				case InternalLibraryItemType.KnownType.Folder:
					return "";
				case InternalLibraryItemType.KnownType.DxpAnalysis:
					return WebControlResources.LibraryItemTypeDisplayName_AnalysisDxp;
				case InternalLibraryItemType.KnownType.DataServicesInputParameters:
					return WebControlResources.LibraryItemTypeDisplayName_ConnectionDataSource;
				case InternalLibraryItemType.KnownType.DataServicesDataSource:
					return WebControlResources.LibraryItemTypeDisplayName_DataConnection;
				case InternalLibraryItemType.KnownType.DataFunction:
					return WebControlResources.LibraryItemTypeDisplayName_DataFunction;
				case InternalLibraryItemType.KnownType.SbdfFile:
					return WebControlResources.LibraryItemTypeDisplayName_Sbdf;
				case InternalLibraryItemType.KnownType.JobSpec:
					return WebControlResources.LibraryItemTypeDisplayName_InformationLink;
			}
			return itemType.DisplayName;
		}

		/// <summary>
		/// Mods take the mod install path and stop there; every other type is handed to the
		/// add-data engine with a fixed label string.
		/// </summary>
		public void OpenLibraryEntry(LibraryEntry libraryEntry)
		{
			if (libraryEntry.ItemType.Type.Equals(InternalLibraryItemType.KnownType.Mod))
			{
				OpenModFromLibraryEntry(libraryEntry);
				return;
			}
			addDataEngine.OpenLibraryEntry(libraryEntry, "Add data from library (plus)");
		}

		/// <summary>
		/// args is expected to be the entry id as a GUID string; only ItemType and ParentId are
		/// fetched because that is all routing needs. A null entry is ignored, and a
		/// LibraryException is logged rather than passed on.
		/// </summary>
		public void OpenLibraryEntry(string args)
		{
			try
			{
				var entry = libraryManager.GetEntry(Guid.Parse(args), Framework.Library.LibraryEntry.Fields.ItemType | Framework.Library.LibraryEntry.Fields.ParentId);
				if (entry != null)
				{
					OpenLibraryEntry(entry);
				}
			}
			catch (LibraryException e)
			{
				Logger.Warn("Failed to open from library", e);
			}
		}

		/// <summary>
		/// Deletes in up to two attempts and reports status, the paths of dependent items and, on
		/// failure, a reason. A first TryDelete returning true ends it; a false triggers a
		/// dependency search, and only when that finds nothing is Delete called again, so its
		/// exception message becomes the reason.
		/// </summary>
		public JsonBundle TryDeleteLibraryItem(Guid itemId)
		{
			bool success;
			List<string> folderDependenciesPaths = new List<string>();
			try
			{
				// Try to delete
				success = libraryManager.TryDelete(new List<Guid> { itemId });
			}
			catch (LibraryException e)
			{
				// The dependency list is still empty here because no search has run yet.
				return new JsonBundle() { { "status", false }, { "itemDependencies", folderDependenciesPaths }, { "failReason", e.GetDefaultMessage() } };
			}
			// The item was deleted
			if (success)
			{
				return new JsonBundle() { { "status", true }, { "itemDependencies", folderDependenciesPaths } };
			}

			// The search runs only after TryDelete reports failure, so a clean delete never pays
			// for it.
			folderDependenciesPaths = GetFolderDependenciesPaths(itemId);
			// The item has dependencies
			if (folderDependenciesPaths.Count > 0)
			{
				return new JsonBundle() { { "status", false }, { "itemDependencies", folderDependenciesPaths }, { "failReason", "The item has dependencies!" } };
			}

			// Item has no detected dependencies, try to delete again
			try
			{
				// Delete throws instead of returning false, so its exception supplies the failure
				// message on this path.
				libraryManager.Delete(new List<Guid> { itemId });
			}
			catch (LibraryException e)
			{
				// Deletion still failed, return error
				return new JsonBundle() { { "status", false }, { "itemDependencies", folderDependenciesPaths }, { "failReason", e.GetDefaultMessage() } };
			}

			return new JsonBundle() { { "status", true }, { "itemDependencies", folderDependenciesPaths } };
		}

		/// <summary>
		/// Deletes directly with no dependency search; any LibraryException is returned as its
		/// default message under failReason.
		/// </summary>
		public JsonBundle DeleteLibraryItem(Guid itemId)
		{
			try
			{
				libraryManager.Delete(new List<Guid> { itemId });
			}
			catch (LibraryException e)
			{
				return new JsonBundle() { { "status", false }, { "failReason", e.GetDefaultMessage() } };
			}

			return new JsonBundle() { { "status", true } };
		}

		/// <summary>
		/// Always creates a folder under parent, taking title and description from the "title" and
		/// "description" keys; a null args returns null. The folder is saved with all fields so the
		/// bundle returned under "item" has the full entry.
		/// </summary>
		public JsonBundle CreateLibraryItem(JsonBundle args, Guid parent)
		{
			if (args == null)
			{
				return null;
			}

			try
			{
				var libraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder), parent, args.GetString("title", null), args.GetString("description", null));
				// The unsaved entry gets an empty property collection before it is saved.
				libraryEntry.Properties = new LibraryPropertyCollection();
				var saved = libraryManager.Save(libraryEntry, Framework.Library.LibraryEntry.Fields.All);

				return new JsonBundle() { { "item", ToBundle(saved, true) }, { "status", true } };
			}
			catch (LibraryException e)
			{
				// An invalid title gets its own localized reason in both the notification and
				// failReason; any other library fault uses the exception's default message.
				if (e.FaultCode == LibraryExceptionFaultCode.EntryTitleInvalid)
				{
					this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToCreateFolder, WebControlResources.VisualizationFlyout_RenameUsingInvalidCharacters);
					return new JsonBundle() { { "status", false }, { "failReason", WebControlResources.VisualizationFlyout_RenameUsingInvalidCharacters } };
				}

				this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToCreateFolder, e.GetDefaultMessage());
				return new JsonBundle() { { "status", false }, { "failReason", e.GetDefaultMessage() } };
			}
		}

		/// <summary>
		/// Fetches the entry with no fields, clones it and saves it again with no fields, so only
		/// the title changes.
		/// </summary>
		public JsonBundle RenameLibraryItem(Guid id, string title)
		{
			// Try to save the entry and return the success value in an Object Bundle
			try
			{
				var item = libraryManager.GetEntry(id, Framework.Library.LibraryEntry.Fields.None).Clone(Framework.Library.LibraryEntry.Fields.None);
				item.Title = title;
				libraryManager.Save(item, Framework.Library.LibraryEntry.Fields.None);
			}
			catch (LibraryException exception)
			{
				return new JsonBundle() { { "status", false }, { "failReason", exception.GetDefaultMessage() } };
			}
			return new JsonBundle() { { "status", true } };
		}

		/// <summary>
		/// Loads the mod definition from the library; when none can be read, the read issues are
		/// shown as a notification and nothing is installed. Otherwise the mod is added after
		/// confirmation with a library origin.
		/// </summary>
		public void OpenModFromLibraryEntry(LibraryEntry libraryEntry)
		{
			var readResult = libraryEntry.LoadModDefinition(libraryManager);
			if (readResult.ModDefinition == null)
			{
				Mods.ModManagementWebView.AddFailedToReadModNotification(this.RequireService<NotificationService>(), null, readResult.Issues);
				return;
			}

			var modOrigin = Elteno.Dxp.Application.Mods.ModOrigin.CreateLibrary(libraryManager, libraryEntry);
			// The callback runs only once the mod is installed, which is when its visualization
			// can be placed on the active page.
			this.modManagementWebView.AddModWithConfirmation(readResult.ModDefinition, modOrigin, managedMod =>
			{
				// Need to add mod visualization after the mod has been installed, and web view created
				managedMod.AddModVisualizationToActivePage("OpenModFromLibraryEntry");
			}, null);
		}

		/// <summary>
		/// Collects the element ids an information link references into sets (all elements, visible
		/// columns, prompted filters, static filters), resolves them to model elements and sorts
		/// their names into lists by element type. Any InformationModelException leaves the lists
		/// empty or partly filled instead of failing.
		/// </summary>
		internal static EntryDetails GetLibraryEntryDetails(LibraryEntry entry, InternalInformationModelManager informationModelManager)
		{
			var informationModelElementIds = new Set<Guid>();
			var informationModelColumnIds = new Set<Guid>();
			var informationModelPromtableFilterIds = new Set<Guid>();
			var informationModelStaticFilterIds = new Set<Guid>();
			string transformationType = null;
			var itemsWithNoPermissions = false;

			InformationLinkElement informationLinkElement = null;
			try
			{
				// When loading the job spec throws, informationLinkElement stays null and every
				// list comes back empty.
				informationLinkElement = new InformationLinkElement(informationModelManager.GetJobSpecForId(entry.Id));

				foreach (var elementReference in informationLinkElement.ElementReferences)
				{
					// Hidden column references are left out of both the element and the column
					// sets, so they never show as columns.
					if (elementReference.IsHidden)
					{
						continue;
					}
					informationModelElementIds.Add(elementReference.ElementId);
					informationModelColumnIds.Add(elementReference.ElementId);
				}
				foreach (var joinref in informationLinkElement.JoinReferences)
				{
					informationModelElementIds.Add(joinref);
				}
				foreach (var postref in informationLinkElement.PostProcedureReferences)
				{
					informationModelElementIds.Add(postref);
				}
				foreach (var preRef in informationLinkElement.PreProcedureReferences)
				{
					informationModelElementIds.Add(preRef);
				}
				foreach (var staticFilter in informationLinkElement.StaticFilters)
				{
					informationModelElementIds.Add(staticFilter.ElementId);
					informationModelStaticFilterIds.Add(staticFilter.ElementId);
				}
				foreach (var promptableFilter in informationLinkElement.PromptableFilters)
				{
					informationModelElementIds.Add(promptableFilter.ElementId);
					informationModelPromtableFilterIds.Add(promptableFilter.ElementId);
				}
				if (informationLinkElement.Transformation != null)
				{
					transformationType = informationLinkElement.Transformation.TypeDisplayName;
				}
			}
			catch (InformationModelException)
			{
				// Possible to get a InformationModelException, despite the entry is a JobSpec. If so, we just ignore this.
			}

			var columns = new List<string>();
			var filters = new List<string>();
			var joins = new List<string>();
			var procedures = new List<string>();
			var prompts = new List<string>();
			var staticFilters = new List<string>();

			if (informationLinkElement != null)
			{
				// Starts from every referenced id; each id found among the cached elements is
				// removed, leaving only those still to be loaded from the manager.
				var allElementIds = new Set<Guid>(informationModelElementIds);
				var informationModelElements = new Set<InformationModelElement>();
				if (informationLinkElement.CachedElements != null)
				{
					foreach (var element in informationLinkElement.CachedElements.Values)
					{
						informationModelElements.Add(element);
						allElementIds.Remove(element.Id);
					}
				}
				try
				{
					// A failed load is ignored, leaving only the cached elements in the set.
					informationModelElements.AddRange(informationModelManager.LoadElements(new List<Guid>(allElementIds)));
				}
				catch (InformationModelException)
				{
				}

				// True when fewer elements resolved than ids were referenced; for example 5
				// referenced ids with 3 resolved elements gives 5 - 3 = 2 > 0.
				itemsWithNoPermissions = informationModelElementIds.Count - informationModelElements.Count > 0;

				// Ids of column elements already handled, so a column is sorted into prompts,
				// static filters and columns only once; one element can land in all three lists.
				var parameters = new Set<Guid>();
				foreach (var element in informationModelElements)
				{
					switch (element.ElementType)
					{
						case ElementType.Column:
							if (!parameters.Contains(element.Id))
							{
								if (informationModelPromtableFilterIds.Contains(element.Id))
								{
									prompts.Add(element.Name);
								}
								if (informationModelStaticFilterIds.Contains(element.Id))
								{
									staticFilters.Add(element.Name);
								}
								if (informationModelColumnIds.Contains(element.Id))
								{
									columns.Add(element.Name);
								}
								parameters.Add(element.Id);
							}
							break;

						case ElementType.Filter:
							filters.Add(element.Name);
							break;

						case ElementType.Join:
							joins.Add(element.Name);
							break;

						case ElementType.Procedure:
							procedures.Add(element.Name);
							break;

						default:
							// Any element type other than column, filter, join or procedure
							// throws, aborting the whole details request.
							throw ExceptionHelper.Argument("{0} is not an expected itemtype", element.ElementType);
					}
				}
			}

			return new EntryDetails(transformationType, columns, filters, joins, procedures, prompts, staticFilters, itemsWithNoPermissions);
		}

		/// <summary>
		/// Read-only holder for the details lists. Its parameterless form, used by GetDetails for
		/// entries that are not information links, gives null lists and a false flag.
		/// </summary>
		internal class EntryDetails
		{
			public EntryDetails(string transformationType = null, List<string> columns = null, List<string> filters = null, List<string> joins = null, List<string> procedures = null, List<string> prompts = null, List<string> staticFilters = null, bool itemsWithNoPermissions = false)
			{
				ItemsWithNoPermissions = itemsWithNoPermissions;
				TransformationType = transformationType;
				Columns = columns;
				Filters = filters;
				Joins = joins;
				Procedures = procedures;
				Prompts = prompts;
				StaticFilters = staticFilters;
			}

			public List<string> Columns { get; }
			public List<string> Filters { get; }
			public bool ItemsWithNoPermissions { get; }
			public List<string> Joins { get; }
			public List<string> Procedures { get; }
			public List<string> Prompts { get; }
			public List<string> StaticFilters { get; }
			internal string TransformationType { get; }
		}

		internal bool IsOnline()
		{
			return libraryManager.IsOnline();
		}

		/// <summary>
		/// Wraps the result list and the timeout flag in the shape the page expects.
		/// </summary>
		internal static JsonBundle SearchResult(IEnumerable<JsonBundle> items, bool searchTimedOut = false)
		{
			return new JsonBundle { { "items", items.ToList() }, { "searchTimedOut", searchTimedOut } };
		}

		/// <summary>
		/// Searches the library for supported item types with up to 100 results. acceptedResults is
		/// shared by the caller across calls: the first call to see an id marks the entry visible,
		/// and later calls still return it but with visible false. Offline it returns an empty
		/// result.
		/// </summary>
		internal JsonBundle Search(string searchExpression, ConcurrentDictionary<Guid, bool> acceptedResults)
		{
			var searchResults = new List<JsonBundle>();
			if (!libraryManager.IsOnline())
			{
				return SearchResult(searchResults);
			}
			// The user's search text is translated into the library query syntax using the
			// licensed data adapters.
			var expression = new LibraryDataSearchExpression(this.RequireService<Dxp.Data.Access.DataAccessClient>().LicensedAdapters);
			var searchParameters = new SearchParameters
			{
				SearchPattern = expression.TranslateExpression(searchExpression),
				ItemTypes = SupportedLibraryItemTypes.ToList(),
				MaxResults = 100
			};
			try
			{
				var importedTablesExist = addDataEngine.TablesExist;
				// Whether tables exist stands in for whether a document is open, in the same way
				// as in LibraryEntries.
				var hasDocument = importedTablesExist;
				var dataDestination = addDataEngine.CurrentAddDataInfo.DataDestination;
				var onlySingleTable = !dataDestination.SupportsMultiselect();
				var entries = libraryManager.Search(searchParameters, FieldsToGet);
				foreach (var entry in entries)
				{
					var isData = entry.ItemType.Type == InternalLibraryItemType.KnownType.DataFunction;
					// Data functions are kept only when they could be used at the current data
					// destination; every other type passes.
					if (!isData || ShouldShowDataFunction(libraryFunctionDefinitions, entry, dataDestination, importedTablesExist, onlySingleTable, hasDocument))
					{
						// TryAdd succeeds only for an id not yet recorded, which decides the
						// visible flag.
						if (acceptedResults.TryAdd(entry.Id, true))
						{
							searchResults.Add(ToBundle(entry, true));
						}
						else
						{
							searchResults.Add(ToBundle(entry, false));
						}
					}
				}
			}
			catch (LibraryException e)
			{
				// A query timeout discards partial results and sets the flag; any other library
				// fault returns whatever was collected before it.
				if (e.FaultCode == LibraryExceptionFaultCode.QueryTimeout)
				{
					return SearchResult(new List<JsonBundle>(), searchTimedOut: true);
				}
			}
			return SearchResult(searchResults);
		}

		/// <summary>
		/// DateTime.MinValue means no date and yields an empty string; otherwise short date and
		/// short time are joined by a space in the current culture.
		/// </summary>
		internal static string FormatLastModifiedDate(DateTime lastModified)
		{
			if (lastModified == DateTime.MinValue)
			{
				return string.Empty;
			}
			return lastModified.ToShortDateString() + " " + lastModified.ToShortTimeString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops the cached preview bytes when disposing.
				imageLookup.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the JSON the page uses for one entry, including the icon sub-bundle, the pinned
		/// state, the favorites flags and, only when one applies, the reasons opening or viewing
		/// details is disabled.
		/// </summary>
		internal JsonBundle ToBundle(LibraryEntry libraryEntry, bool visible = true)
		{
			string previewUrl = GetPreviewUrl(libraryEntry);
			DateTime lastModified = libraryEntry.ModifiedDate;
			// Subtracting a DateTime ignores its Kind, so this is the milliseconds since the Unix
			// epoch; for example 1970-01-02 00:00 UTC gives 86,400,000.
			double lastModifiedMs = lastModified.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1)).TotalMilliseconds; // milliseconds since 1970/1/1 UTC

			JsonBundle icon = new JsonBundle()
			{
				["type"] = libraryEntry.ItemType.Type, ["id"] = libraryEntry.Id, ["previewImageUrl"] = previewUrl, ["folderType"] = libraryEntry.FolderType
			};

			var bundle = new JsonBundle
			{
				["title"] = libraryEntry.DisplayName,
				["description"] = libraryEntry.Description,
				["webViewId"] = Id,
				["type"] = libraryEntry.ItemType.Type,
				["typeDisplayName"] = GetDisplayName(libraryEntry.ItemType),
				["id"] = libraryEntry.Id,
				["path"] = libraryEntry.Path,
				["isPinned"] = (installedMods.IsInstalled(libraryEntry) || pinnedFunctions.IsPinned(libraryEntry.Id)),
				["parentId"] = libraryEntry.ParentId != Guid.Empty ? libraryEntry.ParentId.ToString() : null,
				["icon"] = icon,
				["permissions"] = libraryEntry.Permissions,
				["lastModifiedMs"] = lastModifiedMs,
				["lastModified"] = FormatLastModifiedDate(lastModified),
				["size"] = libraryEntry.Size,
				["visible"] = visible,
				["isFavoriteField"] = libraryEntry.IsFavoriteField,
				["favoriteCount"] = libraryEntry.FavoriteCount,
				["isFavoriteSpecified"] = isFavoritesEnabled,
				["hasFavoriteCountLicense"] = licenseManager.IsEnabled(Framework.Licenses.LicensedFeatures.FavoriteCounter)
			};

			// These keys are added only when a reason exists, so their absence means the action is
			// allowed.
			if (OpenDisabledReason(out var openDisabledReason))
			{
				bundle["openDisabledReason"] = openDisabledReason;
			}
			if (ViewDetailsDisabledReason(out var viewDetailsDisabledReason))
			{
				bundle["viewDetailsDisabledReason"] = viewDetailsDisabledReason;
			}
			return bundle;

			// The checks run in order and the first match wins: mods need no open file and
			// existing tables, data functions defer to their definition's own reason, and every
			// type needs the Read permission bit.
			bool OpenDisabledReason(out string disabledReason)
			{
				if (libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.Mod)
				{
					// A mod cannot be opened while the add-data engine reports a file open, nor
					// before any tables exist.
					if (addDataEngine.FileOpen)
					{
						disabledReason = WebControlResources.OpenNew_UnsupportedType;
						return true;
					}
					if (!addDataEngine.TablesExist)
					{
						disabledReason = WebControlResources.VisualizationFlyout_AnalysisRequired;
						return true;
					}
				}

				if (libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.DataFunction)
				{
					// The same three inputs are derived as in Search and LibraryEntries, so an
					// entry disabled here is the same kind of entry those methods filter out.
					var importedTablesExist = addDataEngine.TablesExist;
					var hasDocument = importedTablesExist;
					var onlyOneTable = !addDataEngine.CurrentAddDataInfo.DataDestination.SupportsMultiselect();
					if (DataFunctionDefinition.TryGetOpenDisabledReason(libraryFunctionDefinitions, libraryEntry, importedTablesExist, onlyOneTable, hasDocument, out disabledReason))
					{
						return true;
					}
				}

				// Read is tested as a bit, so an entry with any other permissions but not Read is
				// still blocked.
				if ((libraryEntry.Permissions & Framework.Library.Permissions.Read) == Framework.Library.Permissions.None)
				{
					disabledReason = Localization.Format(WebControlResources.LibraryInsufficientPermissions, libraryEntry.Title);
					return true;
				}

				disabledReason = null;
				return false;
			}

			// Viewing details depends only on the Read bit.
			bool ViewDetailsDisabledReason(out string disabledReason)
			{
				if ((libraryEntry.Permissions & Framework.Library.Permissions.Read) == Framework.Library.Permissions.None)
				{
					disabledReason = Localization.Format(WebControlResources.LibraryItemViewDetailsInsufficientPermissions, libraryEntry.Title);
					return true;
				}

				disabledReason = null;
				return false;
			}
		}

		/// <summary>
		/// Builds the details panel data for an entry; a null entry gives null, and a
		/// LibraryException raises a notification and also gives null.
		/// </summary>
		internal JsonBundle GetDetails(LibraryEntry libEntry)
		{
			if (libEntry == null)
			{
				return null;
			}

			try
			{
				// The accessed date is shown only for the two data services types and only when
				// one is set; otherwise it is an empty string.
				var dateAccessed = (libEntry.ItemType.Type == InternalLibraryItemType.KnownType.DataServicesDataSource || libEntry.ItemType.Type == InternalLibraryItemType.KnownType.DataServicesInputParameters)
				    && libEntry.AccessedDate > DateTime.MinValue ? libEntry.AccessedDate.ToString(System.Globalization.CultureInfo.CurrentCulture) : string.Empty;
				// Folders show no size; other entries show their byte size formatted by the
				// converter.
				var size = (libEntry.ItemType.Type == InternalLibraryItemType.KnownType.Folder) ? string.Empty : ByteMeasureConverter.Convert(libEntry.Size);
				// Only information links get column, filter, join and procedure lists; other types
				// get null lists.
				var entryDetails = (libEntry.ItemType.Type == InternalLibraryItemType.KnownType.JobSpec)
				    ? GetLibraryEntryDetails(libEntry, internalInformationModelManager)
				    : new EntryDetails();

				var itemLinks = new List<JsonBundle>();
				// When no link can be made, itemLinks stays empty; when one exists, three links
				// are added with types 0, 1 and 2, each an empty string if its URI is null.
				MelbeNoLink.TryCreateLink(libEntry, out var link);
				if (link != null)
				{
					var uri = link.GetUri(MelbeNoLink.PreferredOutput.DefaultMelbeNo);
					var preferredOutputUri = uri != null ? uri.AbsoluteUri : string.Empty;
					itemLinks.Add(new JsonBundle
					{
						{"type", 0},
						{"link", preferredOutputUri},
					});

					uri = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.DefaultHttp);
					preferredOutputUri = uri != null ? uri.AbsoluteUri : string.Empty;
					itemLinks.Add(new JsonBundle
					{
						{"type", 1},
						{"link", preferredOutputUri},
					});

					uri = link.GetRedirectUrl(MelbeNoLink.PreferredOutput.DefaultHttp);
					preferredOutputUri = uri != null ? uri.AbsoluteUri : string.Empty;
					itemLinks.Add(new JsonBundle
					{
						{"type", 2},
						{"link", preferredOutputUri},
					});
				}

				return new JsonBundle
				{
					{"name", libEntry.Title},
					{"description", libEntry.Description},
					{"keywords", LibraryPropertyCollection.MakeKeywordString(libEntry.Properties.Keywords)},
					{"dateCreated", libEntry.CreatedDate.ToString(System.Globalization.CultureInfo.CurrentCulture)},
					{"modifiedBy", libEntry.ModifiedByDisplayName},
					{"createdBy", libEntry.CreatedByDisplayName},
					{"dateAccessed", dateAccessed},
					{"size", size},
					{"version", libEntry.FormatVersion},
					{"columns", entryDetails.Columns},
					{"filters", entryDetails.Filters},
					{"joins", entryDetails.Joins},
					{"procedures", entryDetails.Procedures},
					{"prompts", entryDetails.Prompts},
					{"staticFilters", entryDetails.StaticFilters},
					{"guid", libEntry.IdAsString},
					{"folderPermissions", GetCurrentFolderPermissions(libEntry)}, // Null when the entry is not a folder.
					{"itemLinks", itemLinks},
					{"isFavoriteField", libEntry.IsFavoriteField},
					{"favoriteCount", libEntry.FavoriteCount},
					{"isFavoriteSpecified", isFavoritesEnabled},
					{"hasFavoriteCountLicense", licenseManager.IsEnabled(Framework.Licenses.LicensedFeatures.FavoriteCounter)}
				};
			}
			catch (LibraryException e)
			{
				// The notification carries the library's message, and null tells the page there
				// are no details.
				this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToAccessLibraryItemDetails, e.GetDefaultMessage());
				return null;
			}
		}

		/// <summary>
		/// Previews cached by GetPreviewUrl are served from memory; any other key falls through to
		/// the base lookup.
		/// </summary>
		protected override ImageData GetImageDataCore(string key)
		{
			if (imageLookup.TryGetValue(key, out byte[] pngImageData))
			{
				return ImageData.Create(pngImageData);
			}
			return base.GetImageDataCore(key);
		}

		/// <summary>
		/// Emits the page's init call with this view's id, the root folder id (Guid.Empty when
		/// offline) and the favorites flag.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			var rootLibraryId = Guid.Empty;
			if (libraryManager.IsOnline())
			{
				rootLibraryId = libraryManager.GetRoot().Id;
			}

			var initData = new JsonBundle { ["id"] = Id, ["rootLibraryId"] = rootLibraryId, ["isFavoritesEnabled"] = isFavoritesEnabled };
			scriptBuilder.AppendFormat("Elteno.Application.LibraryContent.initialize({0});", initData.ToJson());
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Only "OpenFromLibrary" is handled; other modify calls are ignored.
			if ("OpenFromLibrary".Equals(method, StringComparison.Ordinal))
			{
				OpenLibraryEntry(args);
			}
		}

		/// <summary>
		/// Dispatches background reads by exact method name; names not matched here are offered to
		/// the mod SVG icon reader and then to the base class.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("GetLibraryItems".Equals(method, StringComparison.Ordinal))
			{
				if (!libraryManager.IsOnline())
				{
					// If the library is null, there is no root. If there is no root there is no item to fetch.
					return null;
				}

				Guid id;
				// A missing or empty id keeps browsing the folder already stored in lastFolderId.
				if (!JsonBundle.Deserialize(args).TryGetGuid("id", out id) || id.Equals(Guid.Empty))
				{
					id = lastFolderId;
				}
				Guid previousFolder;
				// When previousFolder is missing, or the id is still empty, the root becomes the
				// fallback folder.
				if (!JsonBundle.Deserialize(args).TryGetGuid("previousFolder", out previousFolder) || id.Equals(Guid.Empty))
				{
					previousFolder = libraryManager.GetRoot().Id;
				}
				try
				{
					LibraryEntry currentLibraryEntry = libraryManager.TryGetEntry(id, FieldsToGet, true);

					// The requested folder is gone, so the view moves back to previousFolder and
					// logs it.
					if (currentLibraryEntry == null)
					{
						lastFolderId = previousFolder;
						currentLibraryEntry = libraryManager.TryGetEntry(lastFolderId, FieldsToGet, true);
						Logger.Warn("The folder " + id + " does no longer exist. Returns to library root.");
					}
					else
					{
						lastFolderId = currentLibraryEntry.Id;
					}

					// If the fallback is gone too, the root is used as the last resort.
					if (currentLibraryEntry == null)
					{
						currentLibraryEntry = libraryManager.GetRoot();
						lastFolderId = currentLibraryEntry.Id;
					}

					// The ancestor chain is taken from lastFolderId, so it always matches the
					// folder whose children are listed.
					var aggregateParentChain = libraryManager.GetParentBranchForEntry(lastFolderId, FieldsToGet);

					// LibraryEntries reads lastFolderId, which is why it is called only after
					// lastFolderId has been updated above.
					var libraryEntries = LibraryEntries();
					var jsonData = new JsonBundle
					{
						{"items", libraryEntries.Select(libraryEntry => ToBundle(libraryEntry, true)).ToArray()},
						{"current", ToBundle(currentLibraryEntry, true)},
						{"ancestors", aggregateParentChain.Select(libraryEntry => ToBundle(libraryEntry, true)).ToArray()},
					};
					return jsonData.AsReadResult();
				}
				catch (LibraryException e)
				{
					this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToAccessLibraryItems, e.GetDefaultMessage());
					return null;
				}
			}
			else if ("GetLibraryItem".Equals(method, StringComparison.Ordinal))
			{
				if (!libraryManager.IsOnline())
				{
					// If the library is null, there is no root. If there is no root there is no item to fetch.
					return null;
				}
				Guid id;
				// The result of TryGetGuid is not checked; the lookup below returning null is what
				// ends the request.
				JsonBundle.Deserialize(args).TryGetGuid("id", out id);
				var item = libraryManager.TryGetEntry(id, FieldsToGet, true);
				if (item == null)
				{
					return null;
				}

				var jsonData = new JsonBundle
				{
					{"item", ToBundle(item, true)}
				};
				return jsonData.AsReadResult();
			}
			else if ("GetDetails".Equals(method, StringComparison.Ordinal))
			{
				// Details need the information model manager even for entries that are not
				// information links.
				if (!libraryManager.IsOnline() || internalInformationModelManager == null)
				{
					// No details can be fetched if we are offline or if information model manager is not available.
					return null;
				}
				// Fetch the metadata for an entry that you want to show the details for
				Guid id;
				if (!JsonBundle.Deserialize(args).TryGetGuid("id", out id))
				{
					return null;
				}
				var item = libraryManager.TryGetEntry(id, FieldsToGet, true);

				return GetDetails(item).AsReadResult();
			}
			else if ("GetParent".Equals(method, StringComparison.Ordinal))
			{
				if (!libraryManager.IsOnline())
				{
					// If the library is null, there is no root. If there is no root there is no item to fetch.
					return null;
				}
				Guid id;
				if (!JsonBundle.Deserialize(args).TryGetGuid("id", out id))
				{
					return null;
				}
				var item = libraryManager.TryGetEntry(id, Framework.Library.LibraryEntry.Fields.None, true);
				if (item == null)
				{
					return null;
				}

				var jsonData = new JsonBundle
				{
					{"id", item.ParentId}
				};
				return jsonData.AsReadResult();
			}
			else if ("TryDeleteLibraryItem".Equals(method, StringComparison.Ordinal))
			{
				// args is the raw GUID string of the item, not JSON.
				Guid itemId = Guid.Parse(args);
				return TryDeleteLibraryItem(itemId).AsReadResult();
			}
			else if ("DeleteLibraryItem".Equals(method, StringComparison.Ordinal))
			{
				Guid itemId = Guid.Parse(args);
				return DeleteLibraryItem(itemId).AsReadResult();
			}
			else if ("CreateLibraryItem".Equals(method, StringComparison.Ordinal))
			{
				Guid currentFolderId;
				// parentId must be present; the whole args object is passed on so the title and
				// description can be read from it.
				if (!JsonBundle.Deserialize(args).TryGetGuid("parentId", out currentFolderId))
				{
					return null;
				}

				return CreateLibraryItem(JsonBundle.Deserialize(args), currentFolderId).AsReadResult();
			}
			else if ("RenameLibraryItem".Equals(method, StringComparison.Ordinal))
			{
				var argObj = JsonBundle.Deserialize(args);
				// Missing keys are not checked here; RenameLibraryItem receives whatever values
				// the lookups leave.
				argObj.TryGet("title", out string title);
				argObj.TryGetGuid("itemId", out var id);

				return RenameLibraryItem(id, title).AsReadResult();
			}
			else if ("CopyLinkNotification".Equals(method, StringComparison.Ordinal))
			{
				// args is the plain text "true" or "false" sent by the page once it has tried to
				// copy the links.
				if (bool.Parse(args)) // args is of type bool(true/false)
				{
					// Depending on if all links are copied in JsonBuilder.js, display notification accordingly
					this.RequireService<NotificationService>().AddInformationNotification(WebControlResources.VisualizationFlyout_CopyLinkMessage, string.Empty);
				}
				else
				{
					this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToCopyLinkTitle, WebControlResources.VisualizationFlyout_FailToCopyLinkMessage);
				}
				// The read always reports true; the outcome is shown only through the
				// notification.
				return true.AsReadResult();
			}
			else if ("GetDataFunctionIcon".Equals(method, StringComparison.Ordinal))
			{
				var icon = FxPanelWebView.GetDataFunctionIcon(Guid.Parse(args), pinnedFunctions, libraryFunctionDefinitions);
				// A data function without an icon gives a null result.
				return icon?.AsReadResult();
			}
			else if ("UpdateFavorites".Equals(method, StringComparison.Ordinal))
			{
				// Uses the same online and information model manager gate as GetDetails, since the
				// result is built by GetDetails.
				if (!libraryManager.IsOnline() || internalInformationModelManager == null)
				{
					// No details can be fetched if we are offline or if information model manager is not available.
					return null;
				}
				var id = JsonBundle.Deserialize(args).GetString("itemId", null);
				bool isFavorite = JsonBundle.Deserialize(args).GetBool("isFavorite", false);
				// Without an item id there is nothing to update.
				if (string.IsNullOrEmpty(id))
				{
					return null;
				}

				LibraryEntry updatedItem;
				try
				{
					updatedItem = libraryManager.SetFavoritedItem(id, isFavorite);
				}
				catch
				{
					// Any failure, not only a library fault, produces the same generic
					// favorite-update error notification and a null result.
					this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.NotificationPopout_UpdateFavoriteError_Title, new LibraryException(LibraryExceptionFaultCode.LibraryServiceException, Localization.Format(WebControlResources.NotificationPopout_UpdateFavoriteError_Summary)));
					return null;
				}

				return GetDetails(updatedItem).AsReadResult(); // Grabbing the entry through GetLibraryItem does not fetch correct updated count due to old library cache.
			}

			// Mod icon reads are recognized by method name inside ModSvgIcon; a null result means
			// the name was not one of them.
			SvgReadResult result = Mods.ModSvgIcon.WebViewRead(method, args, libraryMods);
			if (result != null)
			{
				return result;
			}
			return base.InvokeReadOnBackgroundThreadCore(method, args);
		}

		/// <summary>
		/// Lists the paths of library items that depend on the given item by running a depends_on
		/// query over the listed item types, up to 1000 results; for an id g the pattern is
		/// "depends_on(ITEM_ID::g)".
		/// </summary>
		private List<string> GetFolderDependenciesPaths(Guid currentFolderId)
		{
			SearchParameters searchParameters = new SearchParameters();
			// add all types of items
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DxpAnalysis));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.EltenoText));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Parameter));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Attachment));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.ColorScheme));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.MapChart));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.JobSpec));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.SbdfFile));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataServicesDataSource));
			searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataServicesInputParameters));
			searchParameters.MaxResults = 1000;
			//Construct search string, depends_on(ITEM_ID::itemId)
			StringBuilder sb = new StringBuilder();
			sb.Append("depends_on(");
			sb.Append("ITEM_ID::");  // Item id is always needed to get all recursive dependencies
			sb.Append(currentFolderId.ToString());
			sb.Append(')');
			searchParameters.SearchPattern = sb.ToString();

			// Only ParentId is requested on top of the defaults because just the path of each hit
			// is returned.
			return (from item in libraryManager.Search(searchParameters, LibraryEntry.Fields.ParentId) select item.Path).ToList();
		}

		private string GetImageUrl(string key)
		{
			// Builds the URL through which the page fetches an image cached under this view's id
			// and the given key.
			return ImageUrlGeneratorFactory(Id)(key).ToString();
		}

		/// <summary>
		/// Returns a URL for the entry's preview image, or null when it has none or no PNG bytes.
		/// The key includes the modified ticks, so editing an entry produces a new key and URL;
		/// TryAdd keeps the first bytes stored under a key.
		/// </summary>
		private string GetPreviewUrl(LibraryEntry libraryEntry)
		{
			using (var image = LibraryPreviews.GetLibraryPropertyPreviewImage(libraryEntry))
			{
				if (image != null)
				{
					var key = Localization.FormatInvariant("{0}_{1}", libraryEntry.IdAsString, libraryEntry.ModifiedDate.Ticks);
					var imageBytes = image.UnsafeGetPngBytes();
					if (imageBytes != null)
					{
						imageLookup.TryAdd(key, imageBytes);
						return GetImageUrl(key);
					}
				}
			}
			return null;
		}

		private static bool ShouldShowDataFunction(ILibraryFunctionDefinitions libraryFunctionDefinitions, LibraryEntry entry, DataDestination dataDestination, bool importedTableExists, bool onlySingleTable, bool hasDocument)
		{
			// For a new analysis every data function is shown; for any other destination one is
			// hidden whenever its definition gives a reason it cannot be opened.
			switch (dataDestination)
			{
				case DataDestination.NewAnalysis:
					return true;
				default:
					return !DataFunctionDefinition.TryGetOpenDisabledReason(libraryFunctionDefinitions, entry, importedTableExists, onlySingleTable, hasDocument, out _);
			}
		}

		/// <summary>
		/// Lists the children of lastFolderId that have supported types, drops data functions
		/// unusable at the current destination, and sorts the rest.
		/// </summary>
		private List<LibraryEntry> LibraryEntries()
		{
			var importedTableExists = addDataEngine.TablesExist;
			var hasDocument = importedTableExists;
			var dataDestination = addDataEngine.CurrentAddDataInfo.DataDestination;
			var onlySingleTable = !dataDestination.SupportsMultiselect();
			var supportedLibraryItemTypes = SupportedLibraryItemTypes;
			var childItems = new List<LibraryEntry>();
			foreach (var childItem in libraryManager.ListSubItems(lastFolderId, supportedLibraryItemTypes, FieldsToGet))
			{
				var isData = childItem.ItemType.Type == InternalLibraryItemType.KnownType.DataFunction;
				if (!isData || ShouldShowDataFunction(libraryFunctionDefinitions, childItem, dataDestination, importedTableExists, onlySingleTable, hasDocument))
				{
					// If item is not a data function, or if the data function within the library allows us to import it.
					childItems.Add(childItem);
				}
			}

			// Sorts the children such that Folders are displayed first, followed by the remaining items grouped by type and ordered by name.
			childItems.Sort((entry1, entry2) =>
			{
				// Folders come before every other type, other types are ordered by their type
				// value, and entries of the same type are ordered by display name ordinally, so
				// "Beta" sorts before "alpha" because uppercase letters have lower code points.
				if (entry1.ItemType.Type != entry2.ItemType.Type)
				{
					if (entry1.ItemType.Type == InternalLibraryItemType.KnownType.Folder)
					{
						return -1;
					}
					if (entry2.ItemType.Type == InternalLibraryItemType.KnownType.Folder)
					{
						return 1;
					}
					// Compare using the InternalLibraryItemType
					return entry1.ItemType.Type.CompareTo(entry2.ItemType.Type);
				}
				return string.Compare(entry1.DisplayName, entry2.DisplayName, StringComparison.Ordinal);
			});
			return childItems;
		}

		// Gets the current folder's permissions, or null when the entry is not a folder.
		internal JsonBundle GetCurrentFolderPermissions(LibraryEntry libraryEntry)
		{
			// Each principal lands in one bucket only, chosen by its highest bit in the order
			// Owner, Write, Read, Execute; for example Write|Read goes to modify alone. Entries
			// without a principal are skipped, a non-folder returns null, and after a
			// LibraryException the lists gathered so far are still returned.
			var fullAccess = new List<string>();
			var modify = new List<string>();
			var browseAccess = new List<string>();
			var access = new List<string>();
			try
			{
				if (!libraryEntry.IsFolder)
				{
					return null;
				}

				var permissions = libraryManager.GetAccessControlEntries(libraryEntry);

				foreach (var entry in permissions)
				{
					if (entry.Principal != null)
					{
						var permission = entry.Permissions;

						if ((permission & Framework.Library.Permissions.Owner) != Framework.Library.Permissions.None)
						{
							fullAccess.Add(entry.Principal.displayName);
						}
						else if ((permission & Framework.Library.Permissions.Write) != Framework.Library.Permissions.None)
						{
							modify.Add(entry.Principal.displayName);
						}
						else if ((permission & Framework.Library.Permissions.Read) != Framework.Library.Permissions.None)
						{
							browseAccess.Add(entry.Principal.displayName);
						}
						else if ((permission & Framework.Library.Permissions.Execute) != Framework.Library.Permissions.None)
						{
							access.Add(entry.Principal.displayName);
						}
					}
				}
			}
			catch (LibraryException e)
			{
				this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToCreateFolder, e);
			}

			return new JsonBundle()
			{
				{ "full", fullAccess },
				{ "browseAccess", browseAccess },
				{ "modify", modify },
				{ "access", access}
			};
		}
	}
}
