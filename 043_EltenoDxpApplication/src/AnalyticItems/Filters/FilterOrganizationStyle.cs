namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary>
	/// How much of a table group's filter organization a bookmark holds. The name is written to
	/// and read from the bookmark XML.
	/// </summary>
	internal enum FilterOrganizationStyle
	{
		/// <summary>
		/// The filters are in their default order, all visible and without sub groups, so only that
		/// fact is kept.
		/// </summary>
		Default,

		/// <summary>
		/// The filters are rearranged, hidden or grouped, so the whole arrangement is kept.
		/// </summary>
		Full
	}
}
