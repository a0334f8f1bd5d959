/*
 * Persisted list of plot kinds. The members have no explicit values, so each one's value is its
 * position counting from zero, and inserting or reordering members changes those values.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	[PersistenceVersion(25, 0)]
	enum PlotType
	{
		BarChart,
		WaterfallChart,
		ParallelCoordinatePlot,
		PieChart,
		TablePlot,
		CrossTablePlot,
		LineChart,
		ScatterPlot,
		ScatterPlot3D,
		Treemap,
		MapChart,
		TextArea,
		BoxPlot,
		SummaryTable,
		HeatMap,
		CombinationChart,
		GraphicalTable,
		KpiChart,
		PredictiveModelSummaryArea,
		DiagnosticVisualizationsListArea
    }
}
