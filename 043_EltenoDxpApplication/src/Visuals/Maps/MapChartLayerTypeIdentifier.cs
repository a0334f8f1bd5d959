/*
 * Defines the serializable identifier for map chart layer kinds and turns each kind into an image
 * path, a tooltip string and an icon identifier. Each lookup compares this instance against the
 * six static identifiers in MapChartLayerTypeIdentifiers with Equals, in a fixed order, and
 * returns the first match. The lookups differ on an identifier that matches none of them: the
 * image lookup falls back to a general image, the tooltip lookup returns an empty string, and the
 * icon lookup throws.
 */
namespace Elteno.Dxp.Application.Visuals.Maps
{
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.Visuals.Configuration;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;

	/// <summary>
	/// Enumerates all available map chart layer types.
	/// Used internally.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	internal sealed class MapChartLayerTypeIdentifier : TypeIdentifier
	{
		/// <summary>
		/// The constructor does no checks of its own, so GetLayerType can build an empty identifier
		/// for an unknown layer. The "Elteno." prefix rule applies only through
		/// CreateLayerTypeIdentifier.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal MapChartLayerTypeIdentifier(string name, string displayName, string description)
			: base(name, displayName, description)
		{
		}

		/// <summary>
		/// Used when a persisted document is loaded; the base constructor restores the stored name,
		/// display name and description.
		/// </summary>
		private MapChartLayerTypeIdentifier(System.Runtime.Serialization.SerializationInfo info,
						System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Returns a relative image path. An unmatched identifier, such as the empty one from
		/// GetLayerType, gets the general map chart image instead of failing.
		/// </summary>
		internal string GetImageUrlFromLayer()
		{
			if (this.Equals(MapChartLayerTypeIdentifiers.StandardTileLayer))
			{
				return "Images/Visualizations/MapChartStandardLayer.png";
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.TmsLayer))
			{
				return "Images/Visualizations/MapChartTmsLayer.png";
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.MarkerLayer))
			{
				return "Images/Visualizations/MapChartMarkerLayer.png";
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.FeatureLayer))
			{
				return "Images/Visualizations/MapChartFeatureLayer.png";
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.WebMapServiceLayer))
			{
				return "Images/Visualizations/MapChartWMSLayer.png";
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.ImageLayer))
			{
				return "Images/Visualizations/MapChartImageLayer.png";
			}
			return "Images/Visualizations/MapChart_BA.png";
		}
		/// <summary>
		/// An unmatched identifier yields string.Empty, so callers must handle an empty tooltip.
		/// </summary>
		internal string GetTooltipFromLayer()
		{
			if (this.Equals(MapChartLayerTypeIdentifiers.StandardTileLayer))
			{
				return Resources.MapChartStandardTileLayerName;
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.TmsLayer))
			{
				return Resources.MapChartTMSLayerName;
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.MarkerLayer))
			{
				return Resources.MapChartMarkerLayerName;
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.FeatureLayer))
			{
				return Resources.MapChartFeatureLayerName;
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.WebMapServiceLayer))
			{
				return Resources.MapChartWMSLayerName;
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.ImageLayer))
			{
				return Resources.MapChartImageLayerName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the icon identifier corresponding to the layer type.
		/// </summary>
		internal IconIdentifier GetIconIdentifier()
		{
			// This lookup has no fallback: an identifier matching none of the six checks throws
			// InvalidOperationException. Note that StandardTileLayer maps to the MapLayer icon
			// name.
			if (this.Equals(MapChartLayerTypeIdentifiers.MarkerLayer))
			{
				return new IconIdentifier("Elteno.MapChart.MarkerLayer", null);
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.FeatureLayer))
			{
				return new IconIdentifier("Elteno.MapChart.FeatureLayer", null);
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.ImageLayer))
			{
				return new IconIdentifier("Elteno.MapChart.ImageLayer", null);
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.StandardTileLayer))
			{
				return new IconIdentifier("Elteno.MapChart.MapLayer", null);
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.WebMapServiceLayer))
			{
				return new IconIdentifier("Elteno.MapChart.WMSLayer", null);
			}
			if (this.Equals(MapChartLayerTypeIdentifiers.TmsLayer))
			{
				return new IconIdentifier("Elteno.MapChart.TMSLayer", null);
			}
			// Unknown MapChartLayerTypeIdentifier
			throw ExceptionHelper.InvalidOperation("Unknown icon identifier '" + this.Name + "'");
		}
	}
}
