using System.Drawing;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
	/// <summary>
	/// Gives the forms the layer type and image of a map chart layer.
	/// </summary>
	internal static class MapChartResourceExtensions
	{
		/// <summary>
		/// Gets the layer type identifier of the layer, or the empty identifier for an unknown layer.
		/// </summary>
		internal static MapChartLayerTypeIdentifier GetLayerType(this MapChartLayer layer)
		{
			return MapChartLayerTypeIdentifiers.GetLayerType(layer);
		}

		/// <summary>
		/// Gets the image of the layer type; unknown types get the generic map chart image.
		/// </summary>
		internal static Image GetImageFromLayer(this MapChartLayerTypeIdentifier layerType)
		{
			if (layerType.Equals(MapChartLayerTypeIdentifiers.StandardTileLayer))
			{
				return Resources.MapChartStandardLayer;
			}
			if (layerType.Equals(MapChartLayerTypeIdentifiers.TmsLayer))
			{
				return Resources.MapChartTmsLayer;
			}
			if (layerType.Equals(MapChartLayerTypeIdentifiers.MarkerLayer))
			{
				return Resources.MapChartMarkerLayer;
			}
			if (layerType.Equals(MapChartLayerTypeIdentifiers.FeatureLayer))
			{
				return Resources.MapChartFeatureLayer;
			}
			if (layerType.Equals(MapChartLayerTypeIdentifiers.WebMapServiceLayer))
			{
				return Resources.MapChartWMSLayer;
			}
			if (layerType.Equals(MapChartLayerTypeIdentifiers.ImageLayer))
			{
				return Resources.MapChartImageLayer;
			}
			return Resources.MapChart;
		}
	}
}
