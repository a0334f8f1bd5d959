/*
 * Helpers for library save and open flows: choosing a start folder, deriving a title and checking
 * write access. Library calls run through ExecuteLibraryOperationSilent, which turns four
 * exception types into a false result. Start-folder lookup falls back step by step: the document's
 * writable parent folder, then the last save folder, then the first top-level item that resolves,
 * and finally the library root.
 */
using System;
using System.IO;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserSettings;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application {
    static class LibraryUtils {
        /// <summary>
        /// Only LibraryException, ArgumentException, InvalidOperationException and
        /// CanceledException become false; any other exception propagates to the caller.
        /// </summary>
        internal static bool ExecuteLibraryOperationSilent(Executor executor) {
            try {
                executor();
                return true;
            } catch (LibraryException) {
                return false;
            } catch (ArgumentException) {
                return false;
            } catch (InvalidOperationException) {
                return false;
            } catch (CanceledException) {
                return false;
            }
        }

        internal static LibraryEntry GetStartFolder(InternalLibraryManager libraryManager, PreferenceManager prefManager, TcsLibraryManager tcsLibraryManager) {
            bool result = false;
            LibraryEntry startFolder = null;

            // Guid.Empty means no last save folder is recorded.
            var lastSavePath = prefManager.GetPreference<LibraryUserSettings>().LastSaveFolderGuid;
            if (lastSavePath != Guid.Empty) {
                // TryGetEntry can succeed and still return null. The result is then true, the item
                // scan is skipped, and the root fallback below supplies the folder.
                result = LibraryUtils.ExecuteLibraryOperationSilent(() => startFolder = libraryManager.TryGetEntry(lastSavePath, LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path));
            }

            if (!result) {
                var items = tcsLibraryManager.GetItems();

                foreach (var item in items) {
                    foreach (var subItem in item.Items) {
                        // Items with a library id qualify, as do the two shared views matched by
                        // id, which may carry an empty LibraryId.
                        if (subItem.LibraryId != Guid.Empty || subItem.Id == "sharedByMe" || subItem.Id == "sharedWithMe") {
                            result = LibraryUtils.ExecuteLibraryOperationSilent(() => startFolder = libraryManager.TryGetEntry(subItem.LibraryId, LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path));

                            // The first item that resolves to a non-null entry wins; failed items
                            // are skipped.
                            if (result && startFolder != null)
                                return startFolder;
                        }
                    }
                }
            }

            // If GetRoot itself fails with a caught exception type, the method returns null.
            if (!result || startFolder == null)
                LibraryUtils.ExecuteLibraryOperationSilent(() => startFolder = libraryManager.GetRoot());

            return startFolder;
        }

        internal static LibraryEntry GetStartFolder(InternalLibraryManager libraryManager, DocumentLocation documentLocation, PreferenceManager prefManager, TcsLibraryManager tcsLibraryManager) {
            bool foundParent = false;
            LibraryEntry newParentEntry = null;
            if (documentLocation.OriginType == Dxp.Internal.DocumentLocationType.Library) {
                foundParent = LibraryUtils.ExecuteLibraryOperationSilent(() => {
                    var id = documentLocation.Id;
                    if (id != Guid.Empty) {
                        // GetEntry, unlike TryGetEntry, throws for a missing entry, so a removed
                        // document or parent leads to the general fallback.
                        var entry = libraryManager.GetEntry(id, LibraryEntry.Fields.Default);
                        var parentEntry = libraryManager.GetEntry(entry.ParentId, LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path);
                        // A read-only parent is turned into a caught LibraryException, so it falls
                        // back just like a lookup failure.
                        if (!parentEntry.Permissions.HasFlag(Permissions.Write))
                            throw new LibraryException("Invalid permissions for the parent folder");

                        newParentEntry = parentEntry;
                    }
                });
            }

            if (foundParent && newParentEntry != null)
                return newParentEntry;
            else
                return GetStartFolder(libraryManager, prefManager, tcsLibraryManager);
        }

        /// <summary>
        /// 	Gets the analysis title from the current document name
        /// </summary>
        internal static string GetValidAnalysisTitle(DocumentManager<Document> dm) {
            // Example: title "Sales.dxp" gives "Sales", while "Q1.v2" is kept whole. Without a
            // title, the file name minus its extension is used, and otherwise the localized
            // untitled text. The result is URL-decoded and passed through CreateValidTitle.
            string analysisTitle = String.Empty;

            if (!String.IsNullOrEmpty(dm.Title)) {
                if (dm.Title.EndsWith(".dxp", StringComparison.OrdinalIgnoreCase))
                    analysisTitle = Path.GetFileNameWithoutExtension(dm.Title);
                else
                    analysisTitle = dm.Title;
            } else if (!String.IsNullOrEmpty(dm.CurrentFileName))
                analysisTitle = Path.GetFileNameWithoutExtension(dm.CurrentFileName);

            if (String.IsNullOrEmpty(analysisTitle))
                analysisTitle = Resources.FileUntitledText;

            return LibraryEntry.CreateValidTitle(Framework.Utilities.WebLink.DecodeUrl(analysisTitle));
        }

        internal static bool HasWriteAccess(AnalysisApplication analysisApplication) {
            // A null application or location leaves OriginType null, which is not Library, so the
            // method returns true.
            var documentLocation = analysisApplication?.DocumentManager?.DocumentSaveLocation;
            // Locations outside the library always count as writable; library locations need a
            // path-loaded entry with Write permission.
            if (documentLocation?.OriginType == Dxp.Internal.DocumentLocationType.Library) {
                if (documentLocation.LibraryEntry != null && documentLocation.LibraryEntry.HasField(LibraryEntry.Fields.Path) && (documentLocation.LibraryEntry.Permissions & Permissions.Write) != 0) {
                    return true;
                }
            }
            else {
                return true;
            }

            return false;
        }
    }
}
