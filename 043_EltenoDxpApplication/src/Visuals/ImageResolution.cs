using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies resolution used when rendering an image to look good under Windows Vista.
	/// </summary>
	[ApiVersion("7.12.0")]
	public enum ImageResolution
	{
		/// <summary>
		/// Standard resolution.
		/// </summary>
		[ApiVersion("7.12.0")]
		Normal,
		/// <summary>
		/// High resolution suitable when the rendered image is to be shown in a text sheet.
		/// </summary>
		[ApiVersion("7.12.0")]
		High
	}
}
