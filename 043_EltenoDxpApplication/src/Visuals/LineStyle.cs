using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies which line style to use when rendering a line.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum LineStyle
	{
		/// <summary>
		/// Use a single solid line.
		/// </summary>
		[ApiVersion("2.0")]
		Single,

		/// <summary>
		/// Use a dotted line.
		/// </summary>
		[ApiVersion("2.0")]
		Dot,

		/// <summary>
		/// Use a dashed line.
		/// </summary>
		[ApiVersion("2.0")]
		Dash,

		/// <summary>
		/// Use a double solid line.
		/// </summary>
		[ApiVersion("2.0")]
		Double
	}
}
