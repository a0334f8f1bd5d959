namespace Elteno.Dxp.Application.SearchCommands
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Application.AnalyticItems;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Data.Search;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Represents a command that is related to bookmarks.
    /// </summary>
    internal sealed class BookmarkCommand : SearchableCommand
    {
        private readonly string authorDisplayName;
        private readonly Guid id;
        private readonly DateTime modified;

        /// <summary>
        /// Only name, author, id and modified date are copied; Invoke applies by id, so a bookmark
        /// deleted since then is handled by BookmarkManager.Apply.
        /// </summary>
        private BookmarkCommand(Bookmark bookmark)
            : base(bookmark.Name)
        {
            this.authorDisplayName = bookmark.AuthorDisplayName;
            this.id = bookmark.Id;
            this.modified = bookmark.Modified;
        }

        /// <summary>
        /// Gets the category name of the command as it should be displayed to the user.
        /// </summary>
        public override string Category
        {
            get { return Elteno.Dxp.Application.Properties.Resources.BookmarkCommand_Category_Apply_Bookmark; }
        }

        /// <summary>
        /// Gets a description of the bookmark.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                return Localization.Format(
                    Resources.BookmarkCommand_DisplayDescription,
                    this.authorDisplayName,
                    BookmarkManager.FormatDate(this.modified));
            }
        }

        /// <summary>
        /// Lazy sequence: bookmarks are read when it is enumerated, not when this method is called.
        /// </summary>
        public static IEnumerable<SearchableCommand> GetBookmarkCommands(BookmarkManager bookmarkManager)
        {
            // Before the manager is initialized there are no commands, and GetBookmarks is never
            // called.
            if (!bookmarkManager.IsInitialized)
            {
                yield break;
            }

            foreach (var b in bookmarkManager.GetBookmarks())
            {
                yield return new BookmarkCommand(b);
            }
        }

        /// <summary>
        /// Invokes the command.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider.
        /// </param>
        public override void Invoke(IServiceProvider serviceProvider)
        {
            BookmarkManager bookmarkManager = serviceProvider.GetService<Elteno.Dxp.Application.AnalyticItems.BookmarkManager>();
            bookmarkManager.Apply(this.id);
        }
    }
}
