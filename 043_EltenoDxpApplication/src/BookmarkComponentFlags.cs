using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The parts of the analysis state a bookmark captures and applies. The names are stored with
	/// the bookmarks, so a member is never renamed.
	/// </summary>
	[PersistenceVersion(8, 0)]
	[Serializable]
	[Flags]
	public enum BookmarkComponentFlags
	{
		/// <summary>
		/// Nothing is captured.
		/// </summary>
		None = 0,

		/// <summary>
		/// The active page.
		/// </summary>
		ActivePage = 1,

		/// <summary>
		/// The active visualization of the page.
		/// </summary>
		ActiveVisual = 2,

		/// <summary>
		/// The configuration of the page and its visualizations.
		/// </summary>
		PageConfiguration = 4,

		/// <summary>
		/// The filter settings.
		/// </summary>
		FilterSettings = 8,

		/// <summary>
		/// The organization of the filters.
		/// </summary>
		FilterOrganization = 16,

		/// <summary>
		/// The document properties.
		/// </summary>
		Properties = 32,

		/// <summary>
		/// The marked records.
		/// </summary>
		MarkedRecords = 64,

		/// <summary>
		/// All of the components.
		/// </summary>
		All = ActivePage | ActiveVisual | PageConfiguration | FilterSettings | FilterOrganization | Properties | MarkedRecords
	}
}
