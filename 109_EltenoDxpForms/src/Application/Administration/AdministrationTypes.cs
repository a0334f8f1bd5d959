using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// How groups are listed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum GroupViewMode
	{
		/// <summary>
		/// Groups listed as a tree, or flat by name.
		/// </summary>
		Hierarchical = 0,
		Alphabetical = 1
	}

	/// <summary>
	/// To what extent a license is enabled.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum LicenseEnabled
	{
		/// <summary>
		/// All, Some or None tells whether a license is enabled for every, some or no principal.
		/// </summary>
		All = 0,
		Some = 1,
		None = 2
	}

	/// <summary>
	/// The kind of principals to search for.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum PrincipalType
	{
		/// <summary>
		/// All searches both groups and users.
		/// </summary>
		All = 0,
		Groups = 1,
		Users = 2
	}

	/// <summary>
	/// Called when page navigation has changed.
	/// </summary>
	internal delegate void PageNavigationChangedHandler(object sender, PageNavigationChangedArgs args);
}
