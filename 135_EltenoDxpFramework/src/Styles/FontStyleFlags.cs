using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// Style flags of a font.
	/// </summary>
	[ApiVersion("12.5.0")]
	[SystemEnumCopy(typeof(System.Drawing.FontStyle))]
	[Flags]
	public enum FontStyleFlags
	{
		/// <summary>
		/// Regular text.
		/// </summary>
		[ApiVersion("12.5.0")]
		Regular = 0,

		/// <summary>
		/// Bold text.
		/// </summary>
		[ApiVersion("12.5.0")]
		Bold = 1,

		/// <summary>
		/// Italic text.
		/// </summary>
		[ApiVersion("12.5.0")]
		Italic = 2,

		/// <summary>
		/// Underlined text.
		/// </summary>
		[ApiVersion("12.5.0")]
		Underline = 4,

		/// <summary>
		/// Text with a line through it.
		/// </summary>
		[ApiVersion("12.5.0")]
		Strikeout = 8
	}
}
