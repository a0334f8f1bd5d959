using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// How the size of a background image is determined.
	/// </summary>
	[PersistenceVersion(18, 0)]
	internal enum BackgroundSizeType
	{
		/// <summary>
		/// The values are persisted, so existing numbers must not be changed.
		/// </summary>
		Auto = 0,

		Contain = 1,

		Cover = 2,

		/// <summary>
		/// Size comes from explicit width and height values.
		/// </summary>
		WidthAndHeightSpecified = 3
	}
}
