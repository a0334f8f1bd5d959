/*
 * Visitor over the concrete visualization types: each Visit overload takes one type, so the
 * compiler picks the matching overload and an implementer handles every kind of visualization in
 * one class. Adding an overload here obliges every implementer to provide it.
 */
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Application.Visuals
{
	interface IVisualizationVisitor
	{
		void Visit(CrossTablePlot plot);
		void Visit(GraphicalTable plot);
		void Visit(BulletGraphMiniatureVisualization plot);
		void Visit(CalculatedValueMiniatureVisualization plot);
		void Visit(IconMiniatureVisualization plot);
		void Visit(SparklineMiniatureVisualization plot);
		void Visit(SummaryTable plot);
		void Visit(DetailsOnDemandTablePlot plot);
		void Visit(TablePlot plot);
		void Visit(BarChart plot);
		void Visit(WaterfallChart plot);
		void Visit(BoxPlot plot);
		void Visit(CombinationChart plot);
		void Visit(HeatMap plot);
		void Visit(FeatureLayerVisualization plot);
		void Visit(MarkerLayerVisualization plot);
		void Visit(MapChart plot);
		/// <summary>
		/// This is a different type from the MapChart above, which resolves to the enclosing
		/// namespace's type; two overloads on one type would not compile.
		/// </summary>
		void Visit(Maps.MapChart plot);
		void Visit(LineChart plot);
		void Visit(ParallelCoordinatePlot plot);
		void Visit(PieChart plot);
		void Visit(ScatterPlot plot);
		void Visit(ScatterPlot3D plot);
		void Visit(Treemap plot);
		void Visit(CustomVisual plot);
		void Visit(HtmlTextArea plot);
		void Visit(TextArea plot);
		void Visit(VisualStandIn plot);
		void Visit(KpiChart plot);
		void Visit(KpiVisualization plot);

	}
}
