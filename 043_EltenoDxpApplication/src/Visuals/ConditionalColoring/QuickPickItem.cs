/*
 * Quick-pick choices for a value picker, numbered Value = 0 through CustomExpression = 7.
 */
namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal enum QuickPickItem
	{
		Value,
		Min,
		Max,
		Average,
		Median,
		Percent,
		Percentile,
		CustomExpression
	}
}
