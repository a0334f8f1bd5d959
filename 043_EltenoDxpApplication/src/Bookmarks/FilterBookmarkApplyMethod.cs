using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Bookmarks
{
	/// <summary>
	/// How the filters of a filter bookmark are applied to the document.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	public enum FilterBookmarkApplyMethod
	{
		/// <summary>
		/// Every filter is set to its state in the bookmark.
		/// </summary>
		SetAllFilters,

		/// <summary>
		/// Only the filters that were adjusted when the bookmark was made are set; the others
		/// keep their current state.
		/// </summary>
		SetOnlyAdjustedFilters,

		/// <summary>
		/// The filters are left as they are; the rows the bookmark's filtering keeps are marked
		/// instead.
		/// </summary>
		MarkRowsFromFiltering
	}
}
