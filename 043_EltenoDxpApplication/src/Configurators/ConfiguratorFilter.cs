using System;

namespace Elteno.Dxp.Application.Configurators
{
	/// <summary>
	/// The kinds of configurators in a configuration block. A configurator runs when all the flags
	/// of its own kind are in the filter it is applied with.
	/// </summary>
	[Flags]
	internal enum ConfiguratorFilter
	{
		/// <summary>
		/// Configurators that change the document in general.
		/// </summary>
		GeneralPurpose = 1,

		/// <summary>
		/// Configurators that apply a bookmark.
		/// </summary>
		Bookmark = 2,

		/// <summary>
		/// Configurators that set the active page.
		/// </summary>
		SetPage = 4,

		/// <summary>
		/// All configurators.
		/// </summary>
		All = GeneralPurpose | Bookmark | SetPage,

		/// <summary>
		/// All configurators except those that apply a bookmark.
		/// </summary>
		AllExceptBookmark = GeneralPurpose | SetPage
	}
}
