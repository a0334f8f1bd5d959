/*
 * Read-only view of a bookmark's id and name. It also exposes the wrapped instance so that
 * EltenoBookmarkManagerWrapper.CanApply and Remove can cast it back to Bookmark.
 */
using System;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
	[DoNotUseOutsideAssembly]
	internal class EltenoBookmarkWrapper : IEltenoBookmark
	{
		private readonly Bookmark bookmark;

		public EltenoBookmarkWrapper(Bookmark bookmark)
		{
			this.bookmark = bookmark;
		}

		public Guid Id
		{
			get { return bookmark.Id; }
		}

		public string Name
		{
			get { return bookmark.Name; }
		}

		/// <summary>
		/// Typed as object so callers outside this layer can hand the bookmark back without
		/// referencing the Bookmark type.
		/// </summary>
		public object BookmarkObject
		{
			get { return bookmark; }
		}
	}
}
