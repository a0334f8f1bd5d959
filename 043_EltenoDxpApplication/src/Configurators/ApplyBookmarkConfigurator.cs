/*
 * Applies one bookmark to a document, chosen either by identifier or by name, as a configurator
 * that runs under the Bookmark filter. ValidateSettings must accept the settings before ApplyCore
 * runs: it requires exactly one of BookmarkId and BookmarkName, and the identifier must parse as a
 * GUID. ApplyCore searches two sources, the BookmarkManager service from the document context and
 * the document's own Bookmarks collection. It reports lookup failures to the issue collection
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
    internal class ApplyBookmarkConfigurator : Configurator
    {
        private string bookmarkId;
        private string bookmarkName;

        public string BookmarkId
        {
            get { return bookmarkId; }
            set { bookmarkId = value; }
        }

        public string BookmarkName
        {
            get { return bookmarkName; }
            set { bookmarkName = value; }
        }

        protected override ConfiguratorFilter Filter
        {
            get { return ConfiguratorFilter.Bookmark; }
        }

        protected override void ApplyCore(Document document, ConfigurationIssueCollection issues)
        {
            var bookmarks = document.Bookmarks;
            // The service may be absent, so each use below either checks for null or runs only
            // after the manager has returned a match.
            var bookmarksManager = document.Context.GetService<BookmarkManager>();

            if (this.BookmarkId != null)
            {
                // This cannot fail once ValidateSettings has run, because ValidateSettings rejects
                // identifiers that Guid.TryParse does not accept.
                var id = new Guid(this.BookmarkId);

                // When both sources hold the same id, the manager's bookmark is applied and the
                // document collection is not searched.
                if (bookmarksManager != null && bookmarksManager.TryGetBookmark(id, out var bookmark))
                {
                    bookmarksManager.Apply(bookmark);
                }
                else
                {
                    var visualizationBookmark = bookmarks.Find(b => id.Equals(b.Id));

                    if (visualizationBookmark != null)
                    {
                        visualizationBookmark.Apply();
                    }
                    else
                    {
                        issues.Add("Failed to set bookmark. There is no bookmark with id '{0}'.",
                            this.BookmarkId);
                    }
                }
            }
            else if (this.BookmarkName != null)
            {
                // Both searches ignore case, but the document search compares DisplayName while
                // the manager search compares Name.
                var matchingVizBookmarks = bookmarks.ToList().FindAll(b => this.BookmarkName.Equals(b.DisplayName, StringComparison.OrdinalIgnoreCase));
                // With no manager this list is empty, so a manager match below implies the manager
                // is non-null.
                var matchingAnBookmarks = EmptyIfNull(bookmarksManager?.GetBookmarks(true)).ToList().FindAll(b => this.BookmarkName.Equals(b.Name, StringComparison.OrdinalIgnoreCase));

                // One document match alone is applied. One manager match alone is applied. No
                // match is reported as missing. Exactly one of each prefers the document bookmark.
                // Two or more in either list is reported as ambiguous: for example, 2 document
                // matches and 0 manager matches reach the final branch.
                if (matchingVizBookmarks.Count == 1 && matchingAnBookmarks.Count == 0)
                {
                    matchingVizBookmarks[0].Apply();
                }
                else if (matchingVizBookmarks.Count == 0 && matchingAnBookmarks.Count == 1)
                {
                    bookmarksManager.Apply(matchingAnBookmarks[0]);
                }
                else if (matchingVizBookmarks.Count + matchingAnBookmarks.Count == 0)
                {
                    issues.Add("Failed to apply bookmark. There is no bookmark with name '{0}'.",
                        this.BookmarkName);
                }
                else if (matchingVizBookmarks.Count == 1 && matchingAnBookmarks.Count == 1)
                {
                    matchingVizBookmarks[0].Apply();
                }
                else
                {
                    issues.Add(
                        "Failed to apply bookmark. There are several bookmarks with name '{0}'.",
                        this.BookmarkName);
                }
            }
        }

        internal override void ValidateSettings()
        {
            // This counts the non-null settings, so both null (0) and both set (2) throw.
            if ((this.BookmarkId != null ? 1 : 0) + (this.BookmarkName != null ? 1 : 0) != 1)
            {
                throw new ConfiguratorSettingsException(this.GetType(),
                    Localization.Format("The bookmark must be specified using a single argument."));
            }

            Guid id;
            // Only the id form is checked for format; the name is used as given.
            if (this.BookmarkId != null && !Guid.TryParse(this.BookmarkId, out id))
            {
                throw new ConfiguratorSettingsException(this.GetType(),
                    Localization.Format("Invalid guid: {0}", this.BookmarkId));
            }
        }

        private static IEnumerable<T> EmptyIfNull<T>(IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }
    }
}
