/*
 * Builds the recommended-content page of a web view as JSON bundles and handles the page's calls
 * back into it. The bundles hold recently used analyses and data files, library items, sample
 * files and existing data connections. The page's calls open, remove, favorite or reorder these
 * items. Read calls go through InvokeReadOnBackgroundThreadCore to MruEntries and LibraryEntries,
 * then to GetRecentItems or GetUnverifiedRecentItems, and RecommendedItemsBundle groups the result
 * with samples and connections. Preview images are stored as PNG bytes in imageLookup under a key,
 * and GetImageDataCore serves them back by that key. NotFoundIds is filled by a verified pass so
 * that a later unverified pass can skip entries already known to be missing.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using log4net;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Web
{
	[DoNotUseOutsideAssembly]
	internal class RecommendedContentWebView : NonDocumentWebView
	{
		/// <summary>
		/// Caps on how many analysis and data items the page receives. For example, 30 recent data
		/// entries yield 24 items with hasMoreItems true in GetRecentDataItems.
		/// </summary>
		private const int MaxRecentAnalysis = 24;
		private const int MaxRecentData = 24;
		/// <summary>
		/// These are the method names the page sends back to InvokeModifyCore. Because of nameof,
		/// each string equals its constant's name. CreateRecentItem and CreateSampleItem put them
		/// in each item's method field, which tells the page which call to make.
		/// </summary>
		private const string OpenFromFile = nameof(OpenFromFile);
		private const string OpenFromHiddenFile = nameof(OpenFromHiddenFile);
		private const string OpenFromLibrary = nameof(OpenFromLibrary);
		private const string RemoveItemFromRecommended = nameof(RemoveItemFromRecommended);
		private const string SetState = nameof(SetState);
		private static readonly ILog Logger = LogManager.GetLogger(typeof(RecommendedContentWebView));
		/// <summary>
		/// Maps each sample file path to the Guid used as its image key, so a sample's preview is
		/// read from disk only the first time GetSamples sees that path.
		/// </summary>
		private readonly ConcurrentDictionary<string, Guid> imagePathToGuid = new ConcurrentDictionary<string, Guid>();
		/// <summary>
		/// PNG bytes of preview images, keyed by string. GetPreviewUrl, GetSamples and
		/// RecentFileItem fill it, and GetImageDataCore reads it. Entries are only added with
		/// TryAdd, so a key keeps its first bytes until Dispose clears the map.
		/// </summary>
		private readonly ConcurrentDictionary<string, byte[]> imageLookup = new ConcurrentDictionary<string, byte[]>(StringComparer.Ordinal);

		private readonly AddDataEngine addDataEngine;
		private readonly AnalysisApplication analysisApplication;
		/// <summary>
		/// Section names whose nrShown values are compared when SetState saves new section state.
		/// </summary>
		private readonly string[] types = { "analysis", "existingConnections", "data", "sample" };
		private readonly CurrentDocumentDataConnections existingDataConnections;
		private readonly LibraryContentWebView libraryContentWebView;
		private readonly ILibraryFunctionDefinitions libraryFunctionDefinitions;
		private readonly InternalLibraryManager libraryManager;
		private readonly ModulesService modulesService;
		private readonly MRUListService mruListService;
		private readonly PinnedFunctionDefinitions pinnedFunctions;
		private readonly ContentBrowserPreferences preferences;
		private readonly TcsLibraryManager tscLibraryManager;
		/// <summary>
		/// Volatile so that a value written by OnDocumentChanged is visible to readers on other
		/// threads, such as InitializeCore.
		/// </summary>
		private volatile bool hasDocument;
		/// <summary>
		/// Makes the scan for the samples folder in SearchLibrarySamples run at most once.
		/// samplesId keeps the scan's result and stays Guid.Empty when no item has the id samples.
		/// </summary>
		private bool hasFetchedLibrarySamples;
		private readonly bool isFavoritesEnabled;

		private Guid samplesId = Guid.Empty;

		/// <summary>
		/// Captures whether a document is open now, so the first initialize script reports it
		/// before any DocumentChanged event arrives. The DocumentChanged subscription made here is
		/// removed in Dispose.
		/// </summary>
		public RecommendedContentWebView(AnalysisApplication analysisApplication, AddDataEngine addDataEngine, LibraryContentWebView libraryContentWebView, ContentBrowserPreferences preferences, bool isFavoritesEnabled) : base(analysisApplication)
		{
			this.addDataEngine = addDataEngine;
			this.analysisApplication = analysisApplication;
			this.analysisApplication.DocumentChanged += OnDocumentChanged;
			this.libraryContentWebView = libraryContentWebView;
			libraryManager = analysisApplication.RequireService<InternalLibraryManager>();
			mruListService = analysisApplication.RequireService<MRUListService>();
			modulesService = analysisApplication.RequireService<ModulesService>();
			tscLibraryManager = analysisApplication.RequireService<TcsLibraryManager>();
			pinnedFunctions = this.analysisApplication.RequireService<PinnedFunctionDefinitions>();
			existingDataConnections = new CurrentDocumentDataConnections(analysisApplication);
			hasDocument = analysisApplication.Document != null;
			NotFoundIds = new HashSet<string>();
			libraryFunctionDefinitions = analysisApplication.RequireService<ILibraryFunctionDefinitions>();
			this.preferences = preferences;
			this.isFavoritesEnabled = isFavoritesEnabled;
		}

		/// <summary>
		/// Holds the paths and library ids of MRU entries found missing during the last verified
		/// pass. GetRecentItems replaces the set when it starts, and GetUnverifiedRecentItems and
		/// RecentFileItem consult it.
		/// </summary>
		private HashSet<string> NotFoundIds { get; set; }

		private ImmutableSet<InternalLibraryItemType> SupportedLibraryItemTypes => addDataEngine.GetSupportedLibraryItemTypes();

		/// <summary>
		/// Will return a CEF ready bundle with analysis, sample and data.
		/// </summary>
		/// <param name="analysis">The analysis files that should be displayed. Defaults to an empty list.</param>
		/// <param name="samples">The sample files that should be displayed. Defaults to an empty list.</param>
		/// <param name="data">The data that should be displayed. Defaults to an empty data bundle.</param>
		/// <param name="existingConnections">The existing connections that should be shown. Defaults to an empty list.</param>
		public static JsonBundle GetRecommendedItemsBundle(IEnumerable<JsonBundle> analysis = null, IEnumerable<JsonBundle> samples = null, JsonBundle data = null, IEnumerable<JsonBundle> existingConnections = null)
		{
			// Missing sections become empty lists, and missing data becomes an empty items list
			// with hasMoreItems false, so the page receives all four keys.
			JsonBundle json = new JsonBundle
			{
				["analysis"] = analysis ?? new List<JsonBundle>(),
				["samples"] = samples ?? new List<JsonBundle>(),
				["recommendedData"] = data ?? new JsonBundle { ["items"] = new List<JsonBundle>(), ["hasMoreItems"] = false },
				["existingConnections"] = existingConnections ?? new List<JsonBundle>()
			};

			return json;
		}

		/// <summary>
		/// Used to search the Recommended MRU list for entries that match the search text.
		/// </summary>
		/// <param name="searchText">The search text entered by the user.</param>
		[DoNotUseOutsideAssembly]
		internal IEnumerable<JsonBundle> Search(string searchText, ConcurrentDictionary<Guid, bool> acceptedResults)
		{
			// The filter tokens type:alldata and type:dxp are matched as whole words in any case,
			// recorded as flags, then removed so they take no part in the text match. For example,
			// 'Type:DXP sales ' becomes 'sales'.
			var searchAll = new Regex(@"\btype:alldata\b", RegexOptions.IgnoreCase);
			var searchDxp = new Regex(@"\btype:dxp\b", RegexOptions.IgnoreCase);

			bool searchingData = searchAll.IsMatch(searchText);
			bool searchingAnalyses = searchDxp.IsMatch(searchText);
			
			searchText = searchAll.Replace(searchText, string.Empty);
			searchText = searchDxp.Replace(searchText, string.Empty);
			
			searchText = searchText.Trim().ToLower(CultureInfo.CurrentCulture);

			// Existing connections join the searched items only when the add-data license is
			// present.
			var existingConnectionsToSearch =
				addDataEngine.HasAddDataLicense
					? existingDataConnections.GetExistingConnectionsJson(false)
					: Enumerable.Empty<JsonBundle>();

			IList<MRUListItem> mruEntries = MruEntries();
			// Library entries are fetched in one request for all library MRU ids. The combined
			// sequence is lazy, so each item is built only when the loop below reaches it.
			Dictionary<Guid, LibraryEntry> libraryEntries = LibraryEntries(acceptedResults, mruEntries);
			var combinedResults = GetRecentItems(mruEntries, libraryEntries).Concat(existingConnectionsToSearch);

			foreach (var json in combinedResults)
			{
				var jsonTitle = json.GetString("title", string.Empty);
				var jsonFileType = json.GetString("previewUrl", string.Empty);
				var jsonDescription = json.GetString("description", string.Empty);
			
				if ((searchingData && jsonFileType != null) || (searchingAnalyses && jsonFileType == null))
				{
					continue;
				}

				// Both title and description are lowered with the current culture before an
				// ordinal substring test, which makes the match case-insensitive.
				if (!jsonTitle.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchText) &&
				    !jsonDescription.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchText))
				{
					continue;
				}

				// Items without a webViewId get this view's Id, so calls made from the search
				// result come back to this view.
				if (!json.ContainsKey("webViewId"))
				{
					json["webViewId"] = Id;
				}

				// acceptedResults de-duplicates results by Guid. An item whose id parses as a Guid
				// is yielded only if TryAdd succeeds, meaning no earlier result claimed that id.
				// Items without a Guid id are always yielded.
				if (!json.TryGetGuid("id", out var id) || acceptedResults.TryAdd(id, true))
				{
					yield return json;
				}
			}
		}

		/// <summary>
		/// Detaching from DocumentChanged stops the application from calling OnDocumentChanged
		/// after disposal. Clearing the image maps drops their references to the cached byte
		/// arrays.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				imagePathToGuid.Clear();
				imageLookup.Clear();
				existingDataConnections.Dispose();
				analysisApplication.DocumentChanged -= OnDocumentChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Serves preview bytes cached in imageLookup; keys not found there fall back to the base
		/// view.
		/// </summary>
		protected override ImageData GetImageDataCore(string key)
		{
			if (imageLookup.TryGetValue(key, out var image))
			{
				return ImageData.Create(image, false);
			}

			return base.GetImageDataCore(key);
		}

		/// <summary>
		/// Initializes the page with this view's Id and the current document and favorites flags.
		/// Later document changes reach the page through fastUpdate in OnDocumentChanged.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			JsonBundle json = new JsonBundle
			{
				["id"] = Id,
				["hasDocument"] = hasDocument,
				["isFavoritesEnabled"] = isFavoritesEnabled
			};
			scriptBuilder.AppendFormat("Elteno.Application.RecommendedContent.initialize({0});", json.ToJson());
		}

		/// <summary>
		/// args is JSON that is parsed once for all branches. Method names not listed here fall to
		/// the default branch, which treats the call as a request to open an existing connection.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args)
		{
			JsonBundle json = JsonBundle.Deserialize(args);
			switch (method)
			{
				case OpenFromFile:
					addDataEngine.OpenLocalFiles(new[] { json.GetString("path") });
					AnalysisApplication.LogAction(AnalysisAction.OpenedFromRecommended, true, json.GetString("title"), "Other: " + json.GetString("path"), json.GetString("section"));
					break;
				// Sample items use this method, and the open runs inside the scope returned by
				// mruListService.Block(), unlike the other open branches. A path that parses as a
				// Guid is a library sample id from SearchLibrarySamples. Any other path is a
				// sample file from the configuration.
				case OpenFromHiddenFile:
					using (mruListService.Block())
					{
						if (Guid.TryParse(json.GetString("path"), out var id))
						{
							libraryContentWebView.OpenLibraryEntry(id.ToString());
						}
						else
						{
							addDataEngine.OpenLocalFiles(new[] { json.GetString("path") });
						}
					}

					break;
				case OpenFromLibrary:
					libraryContentWebView.OpenLibraryEntry(json.GetString("path"));
					AnalysisApplication.LogAction(AnalysisAction.OpenedFromRecommended, true, json.GetString("title"), "Library: " + json.GetString("path"), json.GetString("section"));
					break;
				// The whole args string replaces the saved section state. The previous state is
				// parsed first so each section's nrShown can be compared. A change logs
				// ChangeNrShown with the old and new counts, for example data going from 6 to 12.
				case SetState:
					var previousPreferences = JsonBundle.Deserialize(preferences.SectionsState);
					preferences.SectionsState = args;
					preferences.Save();

					// compare previous and current state to get statistics of what state the types are in
					foreach (var type in types)
					{
						var prevNrShown = previousPreferences.GetBundle(type).GetInt("nrShown");
						var nrShown = json.GetBundle(type).GetInt("nrShown");
						if (prevNrShown != nrShown)
						{
							AnalysisApplication.LogAction(AnalysisAction.ChangeNrShown, true, type, prevNrShown.ToString(), nrShown.ToString());
						}
					}
					break;
				case RemoveItemFromRecommended:
					RemoveMruEntry(json);
					break;
				default:
					existingDataConnections.OpenIfExistingConnection(addDataEngine, method, json.GetString("path"));
					break;
			}
		}

		/// <summary>
		/// Dispatches the page's read calls by exact ordinal method name. Unknown names return
		/// null.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			const string GetRecommended = nameof(GetRecommended);
			const string GetUnverifiedRecommended = nameof(GetUnverifiedRecommended);
			const string GetState = nameof(GetState);
			const string UpdateFavorites = nameof(UpdateFavorites);

			if (GetRecommended.Equals(method, StringComparison.Ordinal))
			{
				// Builds the verified list: library entries are looked up in the library, and file
				// entries are read from disk.
				IList<MRUListItem> mruEntries = MruEntries();
				Dictionary<Guid, LibraryEntry> libraryEntries =
					LibraryEntries(null, mruEntries);
				return RecommendedItemsBundle(() => GetRecentItems(mruEntries, libraryEntries));
			}

			if (GetUnverifiedRecommended.Equals(method, StringComparison.Ordinal))
			{
				// Builds the unverified list from data stored in the MRU entries plus NotFoundIds
				// from the last verified pass, without library queries or file reads.
				IList<MRUListItem> mruEntries = MruEntries();
				return RecommendedItemsBundle(() => GetUnverifiedRecentItems(mruEntries));
			}

			if (GetState.Equals(method, StringComparison.Ordinal))
			{
				return JsonBundle.Deserialize(preferences.SectionsState).AsReadResult();
			}

			if (UpdateFavorites.Equals(method, StringComparison.Ordinal))
            {
                // Favorites change only while the library is online. Being offline, a missing
                // itemId and a failed update all return null.
                if (!libraryManager.IsOnline())
                {
                    return null;
                }

                string id = JsonBundle.Deserialize(args).GetString("itemId");
				bool isFavorite = JsonBundle.Deserialize(args).GetBool("isFavorite");

				if (string.IsNullOrEmpty(id))
                {
					return null;
                }

				LibraryEntry item;

				// A failed update is logged and shown as an error notification instead of being
				// thrown to the caller.
				try
				{
					item = libraryManager.SetFavoritedItem(id, isFavorite);
				}
				catch (Exception ex)
				{
					var notificationService = this.RequireService<NotificationService>();
					Logger.Error(ex);
					notificationService.AddErrorNotification(WebControlResources.NotificationPopout_UpdateFavoriteError_Title,
						new LibraryException(LibraryExceptionFaultCode.Other, Localization.Format(
							WebControlResources.NotificationPopout_UpdateFavoriteError_Summary)));
					return null;
				}

				// On success, the id of the updated entry is returned to the page.
				return item.Id.AsReadResult();
			}

			return null;
		}

		/// <summary>
		/// Builds the item shape shared by library and file entries. A lastModified of
		/// DateTime.MinValue marks an unknown date and is shown as '-'. Otherwise the short date
		/// and short time in the current culture are joined by a space.
		/// </summary>
		private static JsonBundle CreateRecentItem(string title, Guid webViewId, string method, string args, string path, string description,
			DateTime lastModified, string modifiedBy, string fileType, InternalLibraryItemType.KnownType itemType, string previewUrl, string id, bool isFavoriteField, long favoriteCount, bool isFavoriteSpecified, bool hasFavoriteCounterLicense)
		{
			return new JsonBundle
			{
				["webViewId"] = webViewId,
				["title"] = title,
				["method"] = method,
				["args"] = args,
				["path"] = path,
				["description"] = description,
				["lastModified"] = lastModified != DateTime.MinValue ? lastModified.ToShortDateString() + " " + lastModified.ToShortTimeString() : "-",
				["modifiedBy"] = modifiedBy,
				["previewUrl"] = previewUrl,
				["fileType"] = fileType,
				["itemType"] = itemType,
				["id"] = id,
				["isFavoriteField"] = isFavoriteField,
				["favoriteCount"] = favoriteCount,
				["isFavoriteSpecified"] = isFavoriteSpecified,
				["hasFavoriteCountLicense"] = hasFavoriteCounterLicense
			};
		}

		/// <summary>
		/// Sample items carry no webViewId or id and open through OpenFromHiddenFile.
		/// </summary>
		private static JsonBundle CreateSampleItem(string title, string args, string description, string previewUrl)
		{
			return new JsonBundle
			{
				["title"] = title,
				["args"] = args,
				["method"] = OpenFromHiddenFile,
				["description"] = description,
				["previewUrl"] = previewUrl
			};
		}

		/// <summary>
		/// Returns DateTime.MinValue when the path is invalid or unreadable, or when access is
		/// denied; CreateRecentItem then shows the date as '-'.
		/// </summary>
		private static DateTime GetLastModifiedTime(string path)
		{
			try
			{
				return File.GetLastWriteTime(path);
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}

			return DateTime.MinValue;
		}

		/// <summary>
		/// Data items are all items whose fileType is not the analysis display name. hasMoreItems
		/// reports whether the cap cut any of them.
		/// </summary>
		private static JsonBundle GetRecentDataItems(IEnumerable<JsonBundle> recentItems)
		{
			var allDataFiles = recentItems.Where(json => !json.GetString("fileType", null)
				.Equals(WebControlResources.LibraryItemTypeDisplayName_AnalysisDxp, StringComparison.OrdinalIgnoreCase));

			var allDataFilesList = allDataFiles.ToList();

			return new JsonBundle
			{
				["items"] = allDataFilesList.Take(MaxRecentData),
				["hasMoreItems"] = allDataFilesList.Count > MaxRecentData
			};
		}

		/// <summary>
		/// Builds the page-facing URL for an image key from this view's Id.
		/// </summary>
		private string GetImageUrl(string key)
		{
			var imageUrlGenerator = ImageUrlGeneratorFactory(Id);
			return imageUrlGenerator(key).ToString();
		}

		/// <summary>
		/// Caches the entry's preview PNG under the entry id plus its modified ticks. An edited
		/// entry therefore gets a new key and URL, while an unchanged one reuses its cached bytes.
		/// Returns null when there is no preview image or no PNG bytes.
		/// </summary>
		private string GetPreviewUrl(LibraryEntry libraryEntry)
		{
			using (var previewImage = LibraryPreviews.GetLibraryPropertyPreviewImage(libraryEntry))
			{
				if (previewImage != null)
				{
					var key = FormattableString.Invariant($"{libraryEntry.IdAsString}_{libraryEntry.ModifiedDate.Ticks}");
					if (previewImage.UnsafeGetPngBytes() is { } previewImageBytes)
					{
						_ = imageLookup.TryAdd(key, previewImageBytes);
						return GetImageUrl(key);
					}
				}
			}

			return null;
		}

		private IEnumerable<JsonBundle> GetRecentItems(IList<MRUListItem> mruEntries, Dictionary<Guid, LibraryEntry> libraryEntries)
		{
			// NotFoundIds is replaced at the start of each verified pass. This is an iterator, so
			// the reset happens when enumeration begins. RecommendedItemsBundle enumerates twice,
			// and each enumeration resets the set again.
			NotFoundIds = new HashSet<string>();
			DocumentTypes supportedFileTypes = addDataEngine.FileTypesSupportedInCurrentContext;
			var licenseManager = this.GetService<LicenseManager>();
		
			foreach (MRUListItem mruEntry in mruEntries)
			{
				// A library MRU entry with no match in libraryEntries is recorded as not found and
				// skipped. This covers the library being offline and entries that LibraryEntries
				// filtered out.
				if (mruEntry is MRUListLibraryItem libraryMruEntry)
				{
					LibraryEntry libraryEntry;
					if (libraryEntries.TryGetValue(libraryMruEntry.Id, out libraryEntry) == false)
					{
						NotFoundIds.Add(libraryMruEntry.Id.ToString());
						continue;
					}
				
					// Refreshes the MRU entry with the current type, server and display name.
					// GetUnverifiedRecentItems relies on these stored values later.
					libraryMruEntry.ItemType = libraryEntry.ItemType.Type;
					libraryMruEntry.Server = libraryManager.ConnectivityService.Server?.PublicEndpointUriOrNull?.ToString();
					libraryMruEntry.UpdateDisplayName(libraryEntry.DisplayName);
					var previewUrl = GetPreviewUrl(libraryEntry);

					var libraryJson = CreateRecentItem(libraryMruEntry.DisplayName, Id, OpenFromLibrary,
						libraryEntry.IdAsString, libraryEntry.Path, libraryEntry.Description, libraryEntry.ModifiedDate,
						libraryEntry.ModifiedByDisplayName, LibraryContentWebView.GetDisplayName(libraryEntry.ItemType), libraryEntry.ItemType.Type,
						previewUrl, libraryEntry.Id.ToString(), libraryEntry.IsFavoriteField, libraryEntry.FavoriteCount,
						isFavoritesEnabled,
						licenseManager.IsEnabled(LicensedFeatures.FavoriteCounter)
						);

					if (libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.Function)
					{
						libraryJson["isPinned"] = pinnedFunctions.IsPinned(libraryEntry.Id);
					}
					yield return libraryJson;
				}

				// A file entry that RecentFileItem rejects is recorded as not found, even when it
				// was rejected only because its file type is unsupported in the current context.
				if (mruEntry is MRUListFileItem mruFileEntry)
				{
					var fileJson = RecentFileItem(mruFileEntry, supportedFileTypes, true);
					if (fileJson != null)
					{
						yield return fileJson;
					}
					else
					{

						NotFoundIds.Add(mruFileEntry.FilePath);
					}

				}
			}
		}

		/// <summary>
		/// A custom configuration that loads wins over the default, even when it lists no existing
		/// file. When neither configuration loads, the empty array makes GetSamples fall back to
		/// library samples.
		/// </summary>
		private IList<string> GetSampleFilePaths()
		{
			List<string> sampleFilePaths;

			if (TryGetSampleFilePaths("CustomSampleFileConfiguration", out sampleFilePaths))
			{
				return sampleFilePaths;
			}

			if (TryGetSampleFilePaths("DefaultSampleFileConfiguration", out sampleFilePaths))
			{
				return sampleFilePaths;
			}

			return Array.Empty<string>();
		}

		private JsonBundle[] GetSamples()
		{
			List<JsonBundle> sampleResult = new List<JsonBundle>();

			IList<string> sampleFilePaths = GetSampleFilePaths();

			if (!sampleFilePaths.Any())
			{
				sampleResult = SearchLibrarySamples();
				return sampleResult.ToArray();
			}

			//Loop through each sample file and create bundles for them
			foreach (string sampleFilePath in sampleFilePaths)
			{
				if (File.Exists(sampleFilePath))
				{
					// A fresh Guid is drawn on every call, but TryAdd keeps only the first one per
					// path, so a sample's image key stays stable across calls.
					var id = Guid.NewGuid(); // We make up an id for the sample in case one didn't already exist for some reason

					if (imagePathToGuid.TryAdd(sampleFilePath, id))
					{
						// The preview is read only when the path is newly added. If reading fails,
						// the path keeps its Guid without any bytes, and no preview URL is
						// produced for it on any later call.
						if (DxpDocumentFileReader.TryGetFilePreview(sampleFilePath, out var previewImage))
						{
							using(previewImage)
							{
								_ = imageLookup.TryAdd(id.ToString(), previewImage?.UnsafeGetPngBytes());
							}
						}
					}

					string previewUri = null;

					// The Guid is looked up again because the TryAdd above fails for a path seen
					// before.
					imagePathToGuid.TryGetValue(sampleFilePath, out Guid guid);

					string key = guid.ToString();

					if (imageLookup.TryGetValue(key, out var imagePath))
					{
						previewUri = GetImageUrl(key);
					}

					if (!DxpDocumentFileReader.TryGetFileDescription(sampleFilePath, out var description))
					{
						description = string.Empty;
					}

					// The title is the file name without its extension, and args is the full path.
					var jsonSample = CreateSampleItem(Path.GetFileNameWithoutExtension(sampleFilePath),
						sampleFilePath,
						description,
						previewUri);

					if (jsonSample != null)
					{
						sampleResult.Add(jsonSample);
					}
				}
			}

			return sampleResult.ToArray();
		}

		/// <summary>
		/// Builds items without contacting the library or reading files. Library entries appear
		/// only if they were not found missing earlier and were recorded against the currently
		/// connected server, compared ordinally. Such entries get the previewUrl 'unknown' and a
		/// date shown as '-'.
		/// </summary>
		private IEnumerable<JsonBundle> GetUnverifiedRecentItems(IList<MRUListItem> mruEntries)
		{
			var serverUri = libraryManager.ConnectivityService.Server?.PublicEndpointUriOrNull?.ToString();
			DocumentTypes supportedFileTypes = addDataEngine.FileTypesSupportedInCurrentContext;
			var licenseManager = this.GetService<LicenseManager>();
			foreach (MRUListItem mruEntry in mruEntries)
			{
				if (mruEntry is MRUListLibraryItem libraryMruEntry)
				{
					if (NotFoundIds.Contains(libraryMruEntry.Id.ToString()))
					{
						continue;
					}

					var libraryEntryType = InternalLibraryItemType.Get(libraryMruEntry.ItemType);

					if(serverUri != null && libraryEntryType != null && !string.IsNullOrEmpty(libraryMruEntry.Server) && serverUri.EqualsOrdinal(libraryMruEntry.Server))
					{
						yield return CreateRecentItem(libraryMruEntry.DisplayName, Id, OpenFromLibrary, libraryMruEntry.Id.ToString(), string.Empty, string.Empty,
							DateTime.MinValue, string.Empty, LibraryContentWebView.GetDisplayName(libraryEntryType), libraryEntryType.Type, "unknown", libraryMruEntry.Id.ToString(), libraryMruEntry.IsFavorite, libraryMruEntry.FavoriteCount,
							isFavoritesEnabled,
							licenseManager.IsEnabled(LicensedFeatures.FavoriteCounter));
					}
				}

				if (mruEntry is MRUListFileItem mruFileEntry)
				{
					var fileJson = RecentFileItem(mruFileEntry, supportedFileTypes, false);
					if (fileJson != null)
					{
						yield return fileJson;
					}
				}
			}
		}

		/// <summary>
		/// Fetches all library MRU ids in one request when online. It keeps only entries whose type
		/// is supported in the current add-data context, and functions only when they can be opened
		/// now; the result is keyed by id. Offline, or with no library MRU entries, the dictionary
		/// is empty.
		/// </summary>
		private Dictionary<Guid, LibraryEntry> LibraryEntries(ConcurrentDictionary<Guid, bool> acceptedResults,
			IList<MRUListItem> mruEntries)
		{
			var libraryEntries = new Dictionary<Guid, LibraryEntry>();
			var mruEntryIdsOfLibraryItems = mruEntries.OfType<MRUListLibraryItem>().Select(libraryMruEntry => libraryMruEntry.Id)
				.ToList();
			if (mruEntryIdsOfLibraryItems.Count > 0 && libraryManager.IsOnline())
			{
				var libraryEntriesForGuids = libraryManager.TryGetEntries(mruEntryIdsOfLibraryItems, LibraryEntry.Fields.Id |
					LibraryEntry.Fields.Title | LibraryEntry.Fields.Path |
					LibraryEntry.Fields.Description | LibraryEntry.Fields.Type);
				if (libraryEntriesForGuids != null)
				{
					var hasTables = addDataEngine.TablesExist;
					var addDataNotAllowDataDestinationMultiselect =
						!AddDataCapabilities.SupportsMultiselect(addDataEngine.CurrentAddDataInfo.DataDestination);
					var supportedTypes = addDataEngine.GetSupportedLibraryItemTypes();
					foreach (LibraryEntry libraryEntry in libraryEntriesForGuids.Where(e => supportedTypes.Contains(e.ItemType)))
					{
						if (libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.Function)
						{
							// A function that TryGetOpenDisabledReason reports as disabled is left
							// out; the reason itself is not used.
							var isFunctionDisabled = DataFunctionDefinition.TryGetOpenDisabledReason(libraryFunctionDefinitions,
								libraryEntry, hasTables, addDataNotAllowDataDestinationMultiselect, hasTables,
								out var disabledReason);
							if (isFunctionDisabled)
							{
								continue;
							}
						}

						libraryEntries[libraryEntry.Id] = libraryEntry;
					}
				}
			}
			return libraryEntries;
		}

		/// <summary>
		/// Returns an empty list when no MRU service is held.
		/// </summary>
		private IList<MRUListItem> MruEntries()
		{
			if (mruListService == null)
			{
				IList<MRUListItem> list = new List<MRUListItem>();
				return list;
			}

			return mruListService.GetEntries();
		}

		/// <summary>
		/// Removes the first MRU entry whose file path or library id string equals identifier,
		/// using a case-sensitive ordinal comparison. A missing identifier or no match changes
		/// nothing.
		/// </summary>
		private void RemoveMruEntry(JsonBundle mruEntryToRemove)
		{
			if (!mruEntryToRemove.TryGet("identifier", out string mruId))
			{
				return;
			}

			IList<MRUListItem> mruEntries = MruEntries();
			foreach (MRUListItem mruEntry in mruEntries)
			{
				var matchingFileEntry = mruEntry is MRUListFileItem mruFileEntry && mruFileEntry.FilePath.Equals(mruId);
				var matchingLibraryEntry = mruEntry is MRUListLibraryItem libraryMruEntry &&
				                           libraryMruEntry.Id.ToString().Equals(mruId);
				
				if (matchingFileEntry || matchingLibraryEntry)
				{
					mruListService.RemoveEntry(mruEntry);
					break;
				}
			}
		}

		/// <summary>
		/// Pushes only the new hasDocument flag to the page instead of re-initializing it.
		/// </summary>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			hasDocument = analysisApplication.Document != null;
			Update("Elteno.Application.RecommendedContent.fastUpdate({0});", new JsonBundle
			{
				["hasDocument"] = hasDocument
			}.ToJson());
		}

		private JsonBundle RecentFileItem(MRUListFileItem mruFileEntry, DocumentTypes supportedFileTypes, bool readFromDisk)
		{
			var licenseManager = this.GetService<LicenseManager>();
			var itemTypeDisplayName = "unknown";
			string path = mruFileEntry.FilePath;
			string extension = Path.GetExtension(mruFileEntry.FilePath);
			string description = null;
			var modifiedDate = DateTime.MinValue;

			// Analysis files need the Analysis flag and get the analysis display name as their
			// fileType. RecommendedItemsBundle and GetRecentDataItems use that fileType to
			// separate analyses from data. Other files need every bit of DocumentTypes.All.
			if (".dxp".Equals(extension, StringComparison.OrdinalIgnoreCase))
			{
				if (supportedFileTypes.HasFlag(DocumentTypes.Analysis) == false)
				{
					return null;
				}
				extension = WebControlResources.LibraryItemTypeDisplayName_AnalysisDxp;
			}
			else
			{
				if (!supportedFileTypes.HasFlag(DocumentTypes.All))
				{
					return null;
				}
			}

			// Only the verified pass touches the disk, and it adds a missing file to NotFoundIds.
			// The unverified pass later drops any path found in that set.
			if (readFromDisk)
			{
				if (!File.Exists(mruFileEntry.FilePath))
				{
					NotFoundIds.Add(path);
					return null;
				}

				// The image key joins an ordinal hash of the path with the file's write ticks, so
				// a rewritten file gets a new key. For example, hash 123 and ticks 638 give
				// '123_638'.
				var key = FormattableString.Invariant($"{Dxp.Internal.StringExtensions.GetHashCodeOrdinal(mruFileEntry.FilePath)}_{File.GetLastWriteTime(mruFileEntry.FilePath).Ticks}");

				if (DxpDocumentFileReader.TryGetFilePreview(path, out var preview))
				{
					using(preview)
					{
						_ = imageLookup.TryAdd(key, preview?.UnsafeGetPngBytes());

						// Despite its name, itemTypeDisplayName holds the preview URL passed as
						// previewUrl. It is 'unknown' when the disk is not read and null when no
						// preview exists.
						itemTypeDisplayName = GetImageUrl(key);
					}
				}
				else
				{
					itemTypeDisplayName = null;
				}

				if (!DxpDocumentFileReader.TryGetFileDescription(path, out description))
				{
					description = null;
				}

				modifiedDate = GetLastModifiedTime(path);
			}
			else if (NotFoundIds.Contains(path))
			{
				return null;
			}

			// For file items, modifiedBy is fixed as 'Local Account', and the path is used as
			// path, args and id.
			return CreateRecentItem(mruFileEntry.DisplayName, Id, OpenFromFile, path, path, description,
				modifiedDate, "Local Account", extension, InternalLibraryItemType.KnownType.File, itemTypeDisplayName,
				mruFileEntry.FilePath, false, 0, isFavoritesEnabled,
				licenseManager.IsEnabled(LicensedFeatures.FavoriteCounter));
		}

		/// <summary>
		/// recentItems is a factory called once for analyses and once for data, so each section
		/// enumerates a fresh sequence. Without the add-data license, data is null and connections
		/// are empty, and GetRecommendedItemsBundle fills in defaults. Connections are also omitted
		/// while addDataEngine.FileOpen is true.
		/// </summary>
		private IReadResult RecommendedItemsBundle(Func<IEnumerable<JsonBundle>> recentItems)
		{
			JsonBundle[] samplesJson = GetSamples();
			bool hasAddDataLicense = addDataEngine.HasAddDataLicense;
			var supportedFileTypes = addDataEngine.FileTypesSupportedInCurrentContext;
			

			// Analyses are listed only when the context supports them, capped at the first 24
			// items whose fileType is the analysis display name.
			List<JsonBundle> analysisJson = supportedFileTypes.HasFlag(DocumentTypes.Analysis)
				? recentItems().Where(json => json.GetString("fileType", null)
					.Equals(WebControlResources.LibraryItemTypeDisplayName_AnalysisDxp, StringComparison.OrdinalIgnoreCase))
					.Take(MaxRecentAnalysis)
					.ToList()
				: new List<JsonBundle>();

			IEnumerable<JsonBundle> existingConnectionJson =
				hasAddDataLicense && !addDataEngine.FileOpen
					? existingDataConnections.GetExistingConnectionsJson(false)
					: Enumerable.Empty<JsonBundle>();
			var dataJson = hasAddDataLicense ? GetRecentDataItems(recentItems()) : null;

			var recentBundle = GetRecommendedItemsBundle(analysisJson, samplesJson, dataJson, existingConnectionJson);
			return recentBundle.AsReadResult();
		}

		private List<JsonBundle> SearchLibrarySamples()
		{
			var results = new List<JsonBundle>();

			if (!hasFetchedLibrarySamples)
			{
				hasFetchedLibrarySamples = true;

				var items = tscLibraryManager.GetItems();

				// Nested items are searched for the id 'samples'; when several match, the last one
				// wins.
				foreach (var item in items)
				{
					var innerItems = item.Items;
					foreach (var libraryItem in innerItems)
					{
						if (libraryItem.Id == "samples")
						{
							samplesId = libraryItem.LibraryId;
						}
					}
				}
			}

			// Without a samples folder, no library samples are listed.
			if (samplesId == Guid.Empty)
			{
				return results;
			}

			var libraryEntrys = libraryManager.ListSubItems(samplesId, SupportedLibraryItemTypes, LibraryEntry.Fields.Id |
				LibraryEntry.Fields.Title | LibraryEntry.Fields.Path |
				LibraryEntry.Fields.Description | LibraryEntry.Fields.Type);

			foreach (var libraryEntry in libraryEntrys)
			{
				// Library samples use the entry id as args, which OpenFromHiddenFile recognizes as
				// a Guid.
				results.Add(CreateSampleItem(libraryEntry.Title, libraryEntry.IdAsString, libraryEntry.Description, GetPreviewUrl(libraryEntry)));
			}

			return results;
		}

		/// <summary>
		/// Reads an XML list of sampleFile elements, each naming a path relative to the
		/// configuration file's folder. Only paths that exist are kept; for example, 'a.file' next
		/// to C:\cfg\s.xml becomes C:\cfg\a.file.
		/// </summary>
		private bool TryGetSampleFilePaths(string resourceName, out List<string> sampleFilePaths)
		{
			sampleFilePaths = new List<string>();

			// Read the xml file that contains a list of sample files specified
			var filePath = modulesService.GetResourcePath(resourceName);

			if (filePath == null)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(string.Format(CultureInfo.InvariantCulture, "The optional resource {0} has not been defined.", resourceName));
				}

				return false;
			}

			if (!File.Exists(filePath))
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(string.Format(CultureInfo.InvariantCulture, "The file {0} did not exist.", filePath));
				}

				return false;
			}

			string fullDirectoryPath = Path.GetDirectoryName(filePath);
			if (string.IsNullOrEmpty(fullDirectoryPath) || !Directory.Exists(fullDirectoryPath))
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(string.Format(CultureInfo.InvariantCulture, "The folder {0} did not exist.", fullDirectoryPath));
				}

				return false;
			}

			try
			{
				using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				{
					XmlDocument document = SafeXmlHelper.LoadXmlDocument(fileStream);
					var sampleNodes = document.GetElementsByTagName("sampleFile");
					for (int i = 0; i < sampleNodes.Count; i++)
					{
						var file = sampleNodes[i].InnerXml;

						var sampleFilePath = Path.Combine(fullDirectoryPath, file);

						if (File.Exists(sampleFilePath))
						{
							sampleFilePaths.Add(sampleFilePath);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (ex is FileNotFoundException ||
					ex is IOException ||
					ex is UnauthorizedAccessException ||
					ex is System.Security.SecurityException ||
					ex is XmlException)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("Failed to load sample configuration file", ex);
					}

					sampleFilePaths = new List<string>();

					return false;
				}

				throw;
			}


			// Returns true even when no listed file exists, which stops GetSampleFilePaths from
			// trying another configuration.
			return true;
		}
	}
}
