using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The weight of a font.
	/// </summary>
	[ApiVersion("7.5.0")]
	public enum FontWeight
	{
		/// <summary>
		/// Normal weight.
		/// </summary>
		[ApiVersion("7.5.0")]
		Normal = 0,

		/// <summary>
		/// Bold weight.
		/// </summary>
		[ApiVersion("7.5.0")]
		Bold = 1,

		/// <summary>
		/// Bolder weight.
		/// </summary>
		[ApiVersion("7.5.0")]
		Bolder = 2,

		/// <summary>
		/// Lighter weight.
		/// </summary>
		[ApiVersion("7.5.0")]
		Lighter = 3,

		/// <summary>
		/// Weight 100.
		/// </summary>
		[ApiVersion("7.5.0")]
		W100 = 4,

		/// <summary>
		/// Weight 200.
		/// </summary>
		[ApiVersion("7.5.0")]
		W200 = 5,

		/// <summary>
		/// Weight 300.
		/// </summary>
		[ApiVersion("7.5.0")]
		W300 = 6,

		/// <summary>
		/// Weight 400.
		/// </summary>
		[ApiVersion("7.5.0")]
		W400 = 7,

		/// <summary>
		/// Weight 500.
		/// </summary>
		[ApiVersion("7.5.0")]
		W500 = 8,

		/// <summary>
		/// Weight 600.
		/// </summary>
		[ApiVersion("7.5.0")]
		W600 = 9,

		/// <summary>
		/// Weight 700.
		/// </summary>
		[ApiVersion("7.5.0")]
		W700 = 10,

		/// <summary>
		/// Weight 800.
		/// </summary>
		[ApiVersion("7.5.0")]
		W800 = 11,

		/// <summary>
		/// Weight 900.
		/// </summary>
		[ApiVersion("7.5.0")]
		W900 = 12
	}
}
