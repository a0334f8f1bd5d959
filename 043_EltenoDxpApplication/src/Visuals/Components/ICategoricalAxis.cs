/*
 * Exposes an axis's categorical side: nesting mode, a settable category mode and its category row
 * mapper.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal interface ICategoricalAxis
	{
		PlotExpressionNestingMode NestingMode { get; }
		CategoryMode CategoryMode { get; set; }
		CategoryMapper RowMapper { get; }
	}
}
