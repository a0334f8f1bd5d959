/*
 * Binds the marker-by property to a scatter plot's MarkerByAxis. Instances are built only through
 * Create, since the constructor is private.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal sealed class ScatterPlotMarkerByConfiguration : MarkerByConfiguration<ScatterPlot>
	{
		private ScatterPlotMarkerByConfiguration(ScatterPlot visualization)
			: base(visualization) { }

		private ScatterPlot ScatterPlot => Node;

		public static ScatterPlotMarkerByConfiguration Create(ScatterPlot visualization)
			=> new ScatterPlotMarkerByConfiguration(visualization);

		internal override Axis GetGroupByAxis(ScatterPlot visualizationSnapshot)
		{
			return visualizationSnapshot.MarkerByAxis;
		}
	}
}
