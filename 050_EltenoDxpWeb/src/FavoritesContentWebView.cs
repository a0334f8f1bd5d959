/*
 * Serves a web view that lists the user's favorited library items and lets the page open them or
 * change their favorite state. Read requests arrive on a background thread: GetFavorites keeps
 * only favorites whose item type the add-data engine supports, drops data functions that don't fit
 * the current analysis, and turns each remaining entry into a JSON item through CreateItem, while
 * UpdateFavorites sets one entry's favorite flag. Preview images are cached as PNG bytes in
 * imageLookup under a key that GetImageDataCore later serves. Modify requests open an entry,
 * sending mods to the mod management view and every other type to the add-data engine.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Drawing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Web.Mods;
using log4net;
using System.Text;
using Elteno.Dxp.Application;


namespace Elteno.Dxp.Web
{
    internal sealed class FavoritesContentWebView : NonDocumentWebView
    {
        readonly IInternalLibraryManager libraryManager;
        private readonly ModManagementWebView modManagementWebView;
        private readonly AddDataEngine addDataEngine;
        private readonly ILibraryFunctionDefinitions libraryFunctionDefinitions;

        /// <summary>
        /// PNG preview bytes keyed by entry id plus modification ticks, filled by GetPreviewUrl and
        /// read back by GetImageDataCore; ordinal comparison means keys must match exactly.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> imageLookup = new ConcurrentDictionary<string, byte[]>(StringComparer.Ordinal);

        public FavoritesContentWebView(IAnalysisApplication analysisApplication, AddDataEngine addDataEngine, ModManagementWebView modManagementWebView) : base(analysisApplication)
        {
            libraryManager = analysisApplication.RequireService<IInternalLibraryManager>();
            this.addDataEngine = addDataEngine;
            this.modManagementWebView = modManagementWebView;
            this.libraryFunctionDefinitions = analysisApplication.RequireService<ILibraryFunctionDefinitions>();
        }

        /// <summary>
        /// Appends a script call that hands the page a JSON object holding only this view's Id.
        /// </summary>
        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            JsonBundle bundle = new JsonBundle
            {

                ["id"] = Id
            };

            scriptBuilder.AppendFormat("Elteno.Application.FavoriteContent.initialize({0});", bundle.ToJson());
        }

        /// <summary>
        /// Only the OpenFromLibrary command is handled, with args passed on unchanged as the entry
        /// id string; any other method name is ignored without error.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args)
        {
            if (FavoriteContentCommandId.OpenFromLibrary.ToString().Equals(method, StringComparison.Ordinal))
            {
                OpenLibraryEntry(args);
            }
        }

        /// <summary>
        /// Dispatches on the ordinal method name; unknown methods, offline updates and failures all
        /// return null.
        /// </summary>
        protected override IReadResult? InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            if (FavoriteContentCommandId.GetFavorites.ToString().Equals(method, StringComparison.Ordinal))
            {
                List<JsonBundle> items = new List<JsonBundle>();
                try
                {
                    // The same tables-exist flag is used both as the imported-table flag and as
                    // the has-document flag in the data function check.
                    bool importedTableExists = addDataEngine.TablesExist;
                    bool hasDocument = importedTableExists;
                    DataDestination dataDestination = addDataEngine.CurrentAddDataInfo.DataDestination;
                    // A destination that doesn't support multiselect limits data functions to a
                    // single table.
                    bool onlySingleTable = !AddDataCapabilities.SupportsMultiselect(dataDestination);

                    // Every field except Preview is requested; each preview is loaded separately
                    // in GetPreviewUrl when the item is built.
                    List<LibraryEntry> favoriteLibraryEntries = libraryManager.ListFavoritedItems(LibraryEntry.Fields.All & ~LibraryEntry.Fields.Preview);
                    Framework.ImmutableCollections.ImmutableSet<InternalLibraryItemType> supportedTypes = addDataEngine.GetSupportedLibraryItemTypes();
                    foreach (LibraryEntry libraryEntry in favoriteLibraryEntries.Where(e => supportedTypes.Contains(e.ItemType)))
                    {
                        // Data functions are filtered out here only when the destination is not a
                        // mod visualization; entries that are kept can still get an
                        // openDisabledReason from CreateItem.
                        if (
                            libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.DataFunction &&
                            dataDestination != DataDestination.AsModVisualization)
                        {
                            // Only add functions that are supported in the context of the analysis that is open
                            if (DataFunctionDefinition.TryGetOpenDisabledReason(libraryFunctionDefinitions, libraryEntry, importedTableExists, onlySingleTable, hasDocument, out _))
                            {
                                // Skip this entry since it is not compatible with the current analysis
                                continue;
                            }
                        }

                        items.Add(CreateItem(libraryEntry));
                    }
                }
                catch (Exception e)
                {
                    // Any failure while listing throws away the partial list: the error is logged,
                    // the user sees a notification, and null is returned.
                    Logger.Error(e);
                    this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.NotificationPopout_GetFavoritesError_Title, new LibraryException(LibraryExceptionFaultCode.UnexpectedResult, WebControlResources.NotificationPopout_GetFavoritesError_Summary.Format()));
                    return null;
                }

                return items.AsReadResult();
            }
            else if (FavoriteContentCommandId.UpdateFavorites.ToString().Equals(method, StringComparison.Ordinal))
            {
                // When the library is offline the change is not attempted and null is returned.
                if (!libraryManager.IsOnline())
                    return null;

                string entryItemId = JsonBundle.Deserialize(args).GetString("itemId");
                bool entryIsFavorite = JsonBundle.Deserialize(args).GetBool("isFavorite");

                return UpdateFavoritesLibraryManager(entryItemId, entryIsFavorite, libraryManager);
            }

            return null;
        }

        /// <summary>
        /// Returns the updated entry's Id as the read result, or null when the id is null or empty
        /// or when the library call throws, in which case the error is also logged and the user is
        /// notified.
        /// </summary>
        public IReadResult? UpdateFavoritesLibraryManager(string? entryItemId, bool entryIsFavorite, IInternalLibraryManager libraryManager)
        {
            if (string.IsNullOrEmpty(entryItemId))
                return null;

            LibraryEntry libraryEntry;
            try
            {
                libraryEntry = libraryManager.SetFavoritedItem(entryItemId, entryIsFavorite);
            }
            catch (Exception e)
            {
                var notificationService = this.RequireService<NotificationService>();
                Logger.Error(e);
                notificationService.AddErrorNotification(WebControlResources.NotificationPopout_UpdateFavoriteError_Title, new LibraryException(LibraryExceptionFaultCode.UnexpectedResult, WebControlResources.NotificationPopout_UpdateFavoriteError_Summary.Format()));
                return null;
            }

            return libraryEntry.Id.AsReadResult();
        }

        /// <summary>
        /// Keys that are not in the preview cache fall through to the base lookup.
        /// </summary>
        protected override ImageData? GetImageDataCore(string key)
        {
            if (imageLookup.TryGetValue(key, out byte[]? bytes))
                return ImageData.Create(bytes, false);
            else
                return base.GetImageDataCore(key);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing on dispose drops every cached preview byte array.
                imageLookup.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the JSON object the page renders for one entry; the nested icon object carries
        /// the type, id, preview URL and folder type.
        /// </summary>
        internal JsonBundle CreateItem(LibraryEntry libraryEntry)
        {
            LicenseManager licenseManager = this.GetService<LicenseManager>();

            JsonBundle icon = new JsonBundle
            {
                ["type"] = libraryEntry.ItemType.Type,
                ["id"] = libraryEntry.Id,
                ["previewImageUrl"] = GetPreviewUrl(libraryEntry),
                ["folderType"] = libraryEntry.FolderType,
            };

            // lastModifiedMs counts milliseconds from 1970-01-01 after converting to UTC, so
            // 1970-01-02 00:00 UTC gives 86400000; lastModified is a short date and time string,
            // left empty when the date is DateTime.MinValue; parentId becomes null for an empty
            // Guid.
            JsonBundle item = new JsonBundle
            {
                ["title"] = libraryEntry.DisplayName,
                ["description"] = libraryEntry.Description,
                ["webViewId"] = Id,
                ["type"] = libraryEntry.ItemType.Type,
                ["typeDisplayName"] = LibraryContentWebView.GetDisplayName(libraryEntry.ItemType),
                ["id"] = libraryEntry.Id,
                ["path"] = libraryEntry.Path,
                ["parentId"] = libraryEntry.ParentId != Guid.Empty ? libraryEntry.ParentId.ToString() : null,
                ["icon"] = icon,
                ["permissions"] = libraryEntry.Permissions,
                ["lastModifiedMs"] = libraryEntry.ModifiedDate.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds,
                ["lastModified"] = libraryEntry.ModifiedDate != DateTime.MinValue ? (libraryEntry.ModifiedDate.ToShortDateString() + " " + libraryEntry.ModifiedDate.ToShortTimeString()) : string.Empty,
                ["size"] = libraryEntry.Size,
                ["isFavoriteField"] = libraryEntry.IsFavoriteField,
                ["favoriteCount"] = libraryEntry.FavoriteCount,
                ["isFavoriteSpecified"] = true,
                ["hasFavoriteCountLicense"] = licenseManager.IsEnabled(LicensedFeatures.FavoriteCounter),
            };

            // Disabled reasons are added only when one applies, so the keys are absent for entries
            // that can be opened or viewed.
            if (TryGetOpenDisabledReason(libraryEntry, out string? openDisabledReason))
            {
                item["openDisabledReason"] = openDisabledReason;
            }

            if (TryGetViewDetailsDisabledReason(libraryEntry, out string? viewDetailsDisabledReason))
            {
                item["viewDetailsDisabledReason"] = viewDetailsDisabledReason;
            }

            return item;
        }

        /// <summary>
        /// Viewing details needs the Read permission bit; without it the reason text includes the
        /// entry's title.
        /// </summary>
        private bool TryGetViewDetailsDisabledReason(LibraryEntry libraryEntry, out string? disabledReason)
        {
            if ((libraryEntry.Permissions & Framework.Library.Permissions.Read) == 0)
            {
                disabledReason = WebControlResources.LibraryItemViewDetailsInsufficientPermissions.Format(libraryEntry.Title);
                return true;
            }

            disabledReason = null;
            return false;
        }

        /// <summary>
        /// Checks run in order and the first match wins: mods are blocked while a file is open or
        /// when no tables exist, data functions defer to the definition's own check, and any entry
        /// lacking Read permission is blocked last. For example, a mod with no tables and no Read
        /// permission reports the analysis-required reason, not the permission one.
        /// </summary>
        private bool TryGetOpenDisabledReason(LibraryEntry libraryEntry, out string? disabledReason)
        {
            if (libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.Mod)
            {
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
                var hasDocument = addDataEngine.TablesExist;
                var onlySingleTable = !AddDataCapabilities.SupportsMultiselect(addDataEngine.CurrentAddDataInfo.DataDestination);

                if (DataFunctionDefinition.TryGetOpenDisabledReason(libraryFunctionDefinitions, libraryEntry, hasDocument, onlySingleTable, hasDocument, out disabledReason))
                {
                    return true;
                }
            }

            if ((libraryEntry.Permissions & Framework.Library.Permissions.Read) == 0)
            {
                disabledReason = WebControlResources.LibraryInsufficientPermissions.Format(libraryEntry.Title);
                return true;
            }

            disabledReason = null;
            return false;
        }

        internal string? GetPreviewUrl(LibraryEntry libraryEntry)
        {
            // The using declaration disposes the preview image once its PNG bytes have been taken.
            using var image = Application.LibraryPreviews.GetLibraryPropertyPreviewImage(libraryEntry);

            if (image == null)
            {
                return null;
            }

            // Putting the modification ticks in the key gives an edited entry a new key, so its
            // newer preview is cached separately from the older one.
            var key = $"{libraryEntry.IdAsString}_{libraryEntry.ModifiedDate.Ticks}";

            byte[]? imageData = image.UnsafeGetPngBytes();

            if (imageData == null)
                return null;

            // TryAdd leaves any bytes already stored under the same key in place.
            imageLookup.TryAdd(key, imageData);

            return GetImageUrl(key);
        }

        private string GetImageUrl(string key)
        {
            // The factory yields a URL generator for this view's Id, which is then applied to the
            // key.
            return this.ImageUrlGeneratorFactory.Invoke(Id)(key).ToString();
        }

        static readonly ILog Logger = LogManager.GetLogger(typeof(FavoritesContentWebView));

        /// <summary>
        /// Args must parse as a Guid; library errors are logged as warnings, and an id with no
        /// matching entry does nothing.
        /// </summary>
        public void OpenLibraryEntry(string args)
        {
            try
            {
                // Only the id type, item type and path fields are fetched for the entry.
                LibraryEntry? libraryEntry = libraryManager.GetEntry(Guid.Parse(args), LibraryEntry.Fields.IdType | LibraryEntry.Fields.ItemType | LibraryEntry.Fields.Path);

                if (libraryEntry is not null)
                {
                    OpenLibraryEntry(libraryEntry);
                }
            }
            catch (LibraryException ex)
            {
                Logger.Warn("Failed to open from library", ex);
            }
        }

        /// <summary>
        /// Mods go through the mod management flow; every other item type goes to the add-data
        /// engine with the given label string.
        /// </summary>
        public void OpenLibraryEntry(LibraryEntry libraryEntry)
        {
            if (libraryEntry.ItemType.Type.Equals(InternalLibraryItemType.KnownType.Mod))
            {
                OpenModFromLibraryEntry(libraryEntry);
            }
            else
            {
                addDataEngine.OpenLibraryEntry(libraryEntry, "Add data from library (plus)");
            }
        }

        /// <summary>
        /// When the mod definition can't be read, its issues are shown as a notification and
        /// nothing is added; otherwise the mod is added with a library origin after confirmation,
        /// and the callback places its visualization on the active page.
        /// </summary>
        private void OpenModFromLibraryEntry(LibraryEntry libraryEntry)
        {
            var readResult = libraryEntry.LoadModDefinition(libraryManager);

            var modDefinition = readResult.ModDefinition;
            if (modDefinition is null)
            {
                ModManagementWebView.AddFailedToReadModNotification(this.RequireService<NotificationService>(), null, readResult.Issues);
                return;
            }

            ModOrigin origin = ModOrigin.CreateLibrary(libraryManager, libraryEntry);
            modManagementWebView.AddModWithConfirmation(modDefinition, origin, (managedMod) =>
            {
                managedMod.AddModVisualizationToActivePage("OpenModFromLibraryEntry");
            }, null);
        }
    }
}
