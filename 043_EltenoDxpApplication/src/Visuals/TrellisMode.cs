using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies the trellis mode to use when splitting the coordinate system into subpanels.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum TrellisMode
	{
		/// <summary>
		/// Create a subpanel for each rows/columns combination.
		/// </summary>
		[ApiVersion("2.0")]
		RowsColumns,

		/// <summary>
		/// Create a new subpanel when the <b>Panel By</b> expression change.
		/// </summary>
		[ApiVersion("2.0")]
		Panels
	}
}
