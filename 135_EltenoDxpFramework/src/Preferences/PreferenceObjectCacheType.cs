using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Type of cache to use or clean for a preference object.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum PreferenceObjectCacheType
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
		/// Object holding user preferences which can be modified
		/// </summary>
		Modified
	}
}
