using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The unit of a font size.
	/// </summary>
	[ApiVersion("12.5.0")]
	public enum FontUnit
	{
		/// <summary>
		/// Size in pixels.
		/// </summary>
		[ApiVersion("12.5.0")]
		Pixel = 0,

		/// <summary>
		/// Size in points.
		/// </summary>
		[ApiVersion("12.5.0")]
		Point = 1
	}
}
