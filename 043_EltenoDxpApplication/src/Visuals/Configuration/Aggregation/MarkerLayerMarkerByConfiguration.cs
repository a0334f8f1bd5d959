/*
 * Binds the marker-by property to a map marker layer's MarkerByAxis. Create is the only way to
 * build one, since the constructor is private.
 */
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal sealed class MarkerLayerMarkerByConfiguration : MarkerByConfiguration<MarkerLayerVisualization>
	{
		private MarkerLayerMarkerByConfiguration(MarkerLayerVisualization visualization)
			: base(visualization) { }

		private MarkerLayerVisualization MarkerLayer => Node;

		public static MarkerLayerMarkerByConfiguration Create(MarkerLayerVisualization visualization)
			=> new MarkerLayerMarkerByConfiguration(visualization);

		internal override Axis GetGroupByAxis(MarkerLayerVisualization visualizationSnapshot)
		{
			// Reads from the argument, which may be a snapshot rather than the held node.
			return visualizationSnapshot.MarkerByAxis;
		}
	}
}
