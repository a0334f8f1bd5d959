using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Determines which labels should be displayed in a plot.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum LabelVisibility
	{
		/// <summary>
		/// No labels should be displayed.
		/// </summary>
		[ApiVersion("2.0")]
		None,

		/// <summary>
		/// Labels should only be displayed for marked data points.
		/// </summary>
		[ApiVersion("2.0")]
		Marked,

		/// <summary>
		/// Labels should be displayed for all visible data points.
		/// </summary>
		[ApiVersion("2.0")]
		All
	}
}
