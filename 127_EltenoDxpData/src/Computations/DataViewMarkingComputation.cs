/*
 * Ways a data view's marking may be computed: before or after aggregation, from a plot view index
 * set, or by a separate query.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[DoNotUseOutsideAssembly]
	internal enum DataViewMarkingComputation
	{
		BeforeAggregation,
		AfterAggregation,
		PlotViewIndexSet,
		SeparateQuery
	}
}
