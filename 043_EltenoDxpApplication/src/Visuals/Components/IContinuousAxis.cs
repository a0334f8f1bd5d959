/*
 * Exposes the continuous row mapper of an axis with a continuous view.
 */
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal interface IContinuousAxis
	{
		ContinuousRowMapper RowMapper { get; }
	}
}
