/*
 * Binds the marker-by property to a 3D scatter plot's MarkerByAxis. Instances are built only
 * through Create, since the constructor is private.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal sealed class ScatterPlot3DMarkerByConfiguration : MarkerByConfiguration<ScatterPlot3D>
	{
		private ScatterPlot3DMarkerByConfiguration(ScatterPlot3D visualization)
			: base(visualization) { }
		
		private ScatterPlot3D ScatterPlot3D => Node;

		public static ScatterPlot3DMarkerByConfiguration Create(ScatterPlot3D visualization)
			=> new ScatterPlot3DMarkerByConfiguration(visualization);

		internal override Axis GetGroupByAxis(ScatterPlot3D visualizationSnapshot)
		{
			return visualizationSnapshot.MarkerByAxis;
		}
	}
}
