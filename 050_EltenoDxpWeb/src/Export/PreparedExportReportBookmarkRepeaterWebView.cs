/*
 * Web view for a prepared export report section that repeats over an ordered list of bookmark ids.
 * GetSettings gathers everything the client needs: the apply flags and filtering schemes, the
 * current bookmarks with display names, and the bookmarks not yet in the list. That JSON is
 * written into the client initializer script. InvokeModifyImpl handles client edits by name
 * ("Add", "SetComponent", "SetFilteringScheme", "Move", "Delete") and changes the model. After
 * list edits it calls UpdateBookmarksOnClient, which re-sends the current and available bookmark
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class PreparedExportReportBookmarkRepeaterWebView : PreparedExportReportRepeaterWebView<PreparedExportReportSectionBookmarkRepeater>
    {
        internal PreparedExportReportBookmarkRepeaterWebView(PreparedExportReportSectionBookmarkRepeater model, IdempotentAggregatedTransactionHandler transactionHandler) : base(model, transactionHandler)
        {
        }

        /// <summary>
        /// Each bookmark component flag becomes a boolean by masking BookmarkComponents. The
        /// selected scheme is sent as its node id string, or null when none is set. All of the
        /// document's filtering schemes are listed as value/text pairs.
        /// </summary>
        private static JsonBundle GetApplySettings(PreparedExportReportSectionBookmarkRepeater repeater)
        {
            JsonBundle applySettings = new JsonBundle()
                {
                    { "MarkedRecords", (repeater.BookmarkComponents & BookmarkComponentFlags.MarkedRecords) == BookmarkComponentFlags.MarkedRecords },
                    { "Properties", (repeater.BookmarkComponents & BookmarkComponentFlags.Properties) == BookmarkComponentFlags.Properties },
                    { "FilterSettings", (repeater.BookmarkComponents & BookmarkComponentFlags.FilterSettings) == BookmarkComponentFlags.FilterSettings },
                };

            applySettings["filteringScheme"] = repeater.FilteringScheme != null ? repeater.FilteringScheme.DocumentNodeId.ToString() : null;

            var document = repeater.Context.GetAncestor<Document>();

            applySettings["filteringSchemes"] = document.FilteringSchemes.Select(fs => new JsonBundle()
                {
                    { "value", fs.DocumentNodeId},
                    { "text", fs.FilteringSelectionReference.Name }
                })
                .ToArray();

            return applySettings;
        }

        /// <summary>
        /// Lists the manager's bookmarks minus those already in the repeater, so a bookmark can
        /// only be offered once; each entry carries name and id.
        /// </summary>
        private static JsonBundle[] GetAvailableBookmarks(PreparedExportReportSectionBookmarkRepeater bookmarkRepeater)
        {
            BookmarkManager bookmarkManager = bookmarkRepeater.Context.GetService<BookmarkManager>();

            Guid[] currentBookmarks = bookmarkRepeater.Bookmarks;

            return bookmarkManager.GetBookmarks()
                .Where(bookmark => !currentBookmarks.Contains(bookmark.Id))
                .Select(bm => new JsonBundle().Add("name", bm.Name).Add("id", bm.Id)).ToArray();
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, PreparedExportReportSectionBookmarkRepeater snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            scriptBuilder.Append(GetInitScript(snapshotNode));
        }

        /// <summary>
        /// The view id is quoted into the script and the settings bundle is serialized to a JSON
        /// literal as the second argument.
        /// </summary>
        internal string GetInitScript(PreparedExportReportSectionBookmarkRepeater repeater)
        {
            var settings = GetSettings(repeater);

            return Localization.FormatInvariant("Elteno.Export.Prepared.BookmarkRepeater.initialize('{0}', {1});",
                                                Id,
                                                JsonSerializer.Serialize(settings));
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            base.InvokeModifyImpl(method, args);

            if ("Add".Equals(method, StringComparison.Ordinal))
            {
                // "bookmarks" is an array of GUID strings. When it is absent, the call returns
                // with no change. A malformed entry makes Guid.Parse throw before anything is
                // added.
                JsonBundle bundle = JsonBundle.Deserialize(args);
                var bookmarks = bundle.GetStringArray("bookmarks", true);
                if (bookmarks == null)
                {
                    return;
                }

                var ids = bookmarks.Select(val => Guid.Parse(val)).ToArray();

                if (ids.Any())
                {
                    Guid dropBeforeId;
                    int index = -1;
                    // If "dropBefore" parses and is found in the list, the new ids are inserted
                    // before it; otherwise they are appended. E.g. [A,B,C] with dropBefore B and
                    // ids [X] gives [A,X,B,C].
                    if (bundle.TryGetGuid("dropBefore", out dropBeforeId))
                        index = CollectionUtilities.IndexOf(Model.Bookmarks, dropBeforeId);

                    if (index >= 0)
                        Model.InsertRange(index, ids);
                    else
                        Model.AddRange(ids);

                    UpdateBookmarksOnClient();
                }

                return;
            }

            if ("SetComponent".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                Model.Transactions.ExecuteTransaction(
                    delegate
                        {
                            BookmarkComponentFlags flag;
                            // An unknown component name is ignored. "checked" sets the flag bit
                            // and unchecked clears it, leaving the other bits as they are.
                            if (Enum.TryParse(bundle.GetString("component"), out flag))
                            {
                                if (bundle.GetBool("checked"))
                                    Model.BookmarkComponents |= flag;
                                else
                                    Model.BookmarkComponents &= ~flag;
                            }
                        });
            }

            if ("SetFilteringScheme".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                Model.Transactions.ExecuteTransaction(
                    delegate
                    {
                        Guid filteringSchemeId;
                        // An unparseable id leaves the scheme unchanged. A parseable id that
                        // matches no document scheme sets it to null through FirstOrDefault.
                        if (Guid.TryParse(bundle.GetString("filteringScheme"), out filteringSchemeId))
                        {
                            var document = Model.Context.GetAncestor<Document>();
                            Model.FilteringScheme = document.FilteringSchemes.FirstOrDefault(fs => fs.DocumentNodeId == filteringSchemeId);
                        }
                    });
            }

            if ("Move".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                var bookmarks = bundle.GetStringArray("bookmarks", true);

                // If "dropBefore" is missing, it stays Guid.Empty; when the target is not in the
                // list, the moved bookmarks go to the end.
                var dropBefore = Guid.Empty;
                bundle.TryGetGuid("dropBefore", out dropBefore);

                if (bookmarks != null)
                {
                    Model.Transactions.ExecuteTransaction(
                        delegate
                            {
                                foreach (var str in bookmarks)
                                {
                                    // Ids not present in the list are skipped. The target index is
                                    // looked up again for every bookmark because each move shifts
                                    // positions.
                                    var id = Guid.Parse(str);
                                    var idx = CollectionUtilities.IndexOf(Model.Bookmarks, id);
                                    if (idx >= 0)
                                    {
                                        var newIdx = CollectionUtilities.IndexOf(Model.Bookmarks, dropBefore);
                                        if (newIdx == -1)
                                            newIdx = Model.Bookmarks.Length;

                                        // A target after the source is lowered by one, since
                                        // taking the item out shifts later items left. E.g. moving
                                        // A before D in [A,B,C,D]: idx 0, newIdx 3 becomes 2.
                                        if (newIdx > idx)
                                            newIdx--;

                                        Model.Move(idx, newIdx);
                                    }
                                }
                            });
                }

                // The client is refreshed even when no "bookmarks" array was sent.
                UpdateBookmarksOnClient();
                return;
            }

            if ("Delete".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                var bookmarks = bundle.GetStringArray("bookmarks", true);

                if (bookmarks != null)
                {
                    Model.Transactions.ExecuteTransaction(
                        delegate
                            {
                                foreach (var str in bookmarks)
                                {
                                    var id = Guid.Parse(str);
                                    // Each listed id is removed inside one transaction; a
                                    // malformed id throws from Guid.Parse.
                                    Model.Remove(id);
                                }
                            });
                }

                UpdateBookmarksOnClient();
                return;
            }

            base.InvokeModifyImpl(method, args);
        }

        /// <summary>
        /// Sends only the current and available bookmark lists; apply settings are not re-sent
        /// here.
        /// </summary>
        private void UpdateBookmarksOnClient()
        {
            var bookmarkUpdate = new JsonBundle();
            bookmarkUpdate["bookmarks"] = GetBookmarkFilters(Model);
            bookmarkUpdate["availableBookmarks"] = GetAvailableBookmarks(Model);

            Update("Elteno.Export.Prepared.BookmarkRepeater.update('{0}', {1});", this.Id, bookmarkUpdate.ToJson());
        }

        internal static JsonBundle GetSettings(PreparedExportReportSectionBookmarkRepeater repeater)
        {
            return new JsonBundle()
                    {
                        { "applySettings", GetApplySettings(repeater) },
                        { "availableBookmarks", GetAvailableBookmarks(repeater) },
                        { "bookmarks", GetBookmarkFilters(repeater) }
                    };
        }

        /// <summary>
        /// Keeps the repeater's order. A bookmark id the manager no longer knows is still listed,
        /// with a localized missing-bookmark text as its name.
        /// </summary>
        private static List<JsonBundle> GetBookmarkFilters(PreparedExportReportSectionBookmarkRepeater snapshotPreparedExportReportSection)
        {
            Elteno.Dxp.Application.AnalyticItems.Bookmark bookmark;

            var bookmarkManager = snapshotPreparedExportReportSection.Context.GetService<BookmarkManager>();
            var bundle = new List<JsonBundle>();
            if (snapshotPreparedExportReportSection != null)
            {

                foreach (Guid id in snapshotPreparedExportReportSection.Bookmarks)
                {
                    var value = new JsonBundle();
                    value["id"] = id;
                    if (bookmarkManager.TryGetBookmark(id, out bookmark))
                    {
                        value["name"] = bookmark.Name;
                    }
                    else
                    {
                        value["name"] = Elteno.Dxp.Application.Properties.Resources.PreparedExportReportIssueBookmarkIsMissing;
                    }
                    bundle.Add(value);
                }
            }

            return bundle;
        }
    }
}
