using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Persisted; Automatic is the first member and so the default (0).
	/// </summary>
	[PersistenceVersion(6, 0)]
	enum ScaleModel
	{
		Automatic,
		Integer,
		Float,
		DateTime,
		TimeSpan,
		Percent,
		/// <summary>A density scale: it shows how many rows fall at each value.</summary>
		Density,
		Binning,
		/// <summary>A color bar scale: it shows the colors of a continuous color axis.</summary>
		Colorbar
	}
}
