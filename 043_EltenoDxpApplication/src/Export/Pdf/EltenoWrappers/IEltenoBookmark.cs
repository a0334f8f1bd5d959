/*
 * Read-only view of a bookmark: its Guid identity, its name, and the underlying bookmark as an
 * untyped object, matching the object parameters of the bookmark manager's CanApply and Remove.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{   /// <summary>
	/// Wrapper for Elteno.Dxp.Application.Bookmarks.Bookmark
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoBookmark
	{
		Guid Id
		{
			get;
		}

		string Name
		{
			get;
		}

		object BookmarkObject
		{
			get;
		}
	}
}
