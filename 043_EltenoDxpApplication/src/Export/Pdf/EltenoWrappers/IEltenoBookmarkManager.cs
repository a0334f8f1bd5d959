/*
 * Looks up, applies, creates and removes bookmarks. Lookup and Apply go by Guid, creation goes by
 * name, and CanApply and Remove take an untyped bookmark object.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Bookmarks.BookmarkManager
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoBookmarkManager
	{
		bool TryGetBookmark(Guid id, out IEltenoBookmark bookmark);

		bool CanApply(object bookmark);

		void Apply(Guid id);

		IEltenoBookmark AddNew(string name);

		void Remove(object bookmark);
	}
}
