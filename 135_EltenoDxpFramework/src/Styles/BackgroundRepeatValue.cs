using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// How a background image is repeated.
	/// </summary>
	[PersistenceVersion(18, 0)]
	internal enum BackgroundRepeatValue
	{
		/// <summary>
		/// The values are persisted, so existing numbers must not be changed.
		/// </summary>
		Repeat = 0,

		/// <summary>
		/// Repeats with even spacing between the tiles.
		/// </summary>
		Space = 1,

		/// <summary>
		/// Repeats, scaling the tiles to fit whole.
		/// </summary>
		Round = 2,

		NoRepeat = 3
	}
}
