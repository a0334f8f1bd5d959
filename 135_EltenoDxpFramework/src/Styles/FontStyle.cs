using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The style of a font.
	/// </summary>
	[ApiVersion("7.5.0")]
	public enum FontStyle
	{
		/// <summary>
		/// Normal font.
		/// </summary>
		[ApiVersion("7.5.0")]
		Normal = 0,

		/// <summary>
		/// Italic font.
		/// </summary>
		[ApiVersion("7.5.0")]
		Italic = 1,

		/// <summary>
		/// Oblique font.
		/// </summary>
		[ApiVersion("7.5.0")]
		Oblique = 2
	}
}
