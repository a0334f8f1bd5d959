using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Type of cache to use or clean for the preferences component.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum PreferenceCacheType
	{
		/// <summary>
		/// All caches
		/// </summary>
		GlobalAndGroup = 0,

		/// <summary>
		/// Cache holding user preferences
		/// </summary>
		User,

		/// <summary>
		/// User preferences which can be modified
		/// </summary>
		LocalUser,

		/// <summary>
		/// Object holding user preferences which can be modified
		/// </summary>
		Modified
	}
}
