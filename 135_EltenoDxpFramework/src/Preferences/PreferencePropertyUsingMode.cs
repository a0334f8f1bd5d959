using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// The mode for how the settings should be used.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum PreferencePropertyUsingMode
	{
		/// <summary>
		/// Normal usage of preferences.
		/// </summary>
		Standard,

		/// <summary>
		/// Administration usage of preferences.
		/// </summary>
		Administration
	}
}
