/*
 * Adapts a bookmark manager to IEltenoBookmarkManager. Bookmarks travel out as
 * EltenoBookmarkWrapper instances, and come back in as the plain objects that the wrappers expose
 * through BookmarkObject.
 */
using System;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
	[DoNotUseOutsideAssembly]
	internal class EltenoBookmarkManagerWrapper : IEltenoBookmarkManager
	{
		private readonly BookmarkManager bookmarkManager;

		public EltenoBookmarkManagerWrapper(BookmarkManager bookmarkManager)
		{
			this.bookmarkManager = bookmarkManager;
		}

		public bool TryGetBookmark(Guid id, out IEltenoBookmark bookmark)
		{
			Bookmark bookmarkInstance;

			// The out value is wrapped whatever the lookup returns, so callers must rely on the
			// returned flag to know whether a bookmark was found.
			var result = bookmarkManager.TryGetBookmark(id, out bookmarkInstance);
			bookmark = new EltenoBookmarkWrapper(bookmarkInstance);

			return result;
		}

		/// <summary>
		/// The argument must be a Bookmark, normally IEltenoBookmark.BookmarkObject; any other type
		/// makes the cast throw InvalidCastException.
		/// </summary>
		public bool CanApply(object bookmark)
		{
			return bookmarkManager.CanApply((Bookmark)bookmark);
		}

		public void Apply(Guid id)
		{
			bookmarkManager.Apply(id);
		}

		public IEltenoBookmark AddNew(string name)
		{
			return new EltenoBookmarkWrapper(bookmarkManager.AddNew(name));
		}

		/// <summary>
		/// Same cast rule as CanApply: pass the object taken from BookmarkObject.
		/// </summary>
		public void Remove(object bookmark)
		{
			bookmarkManager.Remove((Bookmark)bookmark);
		}
	}
}
