using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The style of a border.
	/// </summary>
	[ApiVersion("7.5.0")]
	public enum BorderStyle
	{
		/// <summary>
		/// No border.
		/// </summary>
		[ApiVersion("7.5.0")]
		None = 0,

		/// <summary>
		/// A solid border.
		/// </summary>
		[ApiVersion("7.5.0")]
		Solid = 1,

		/// <summary>
		/// A dashed border.
		/// </summary>
		[ApiVersion("7.5.0")]
		Dashed = 2,

		/// <summary>
		/// A dotted border.
		/// </summary>
		[ApiVersion("7.5.0")]
		Dotted = 3,

		/// <summary>
		/// A double border.
		/// </summary>
		[ApiVersion("7.5.0")]
		Double = 4
	}
}
