using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Maps
{

/// <summary>
/// Enumerates all available map chart layer types.
/// </summary>
internal abstract class MapChartLayerTypeIdentifiers : TypeIdentifiers
{
	private MapChartLayerTypeIdentifiers()
	{
	}
	/// <summary>
	/// Gets the layer type identifier of the specified layer.
	/// </summary>
	/// <param name="layer">The layer to get the type identifier for.</param>
	/// <returns>The layer type identifier, or an empty identifier if the layer type is unknown.</returns>
	internal static MapChartLayerTypeIdentifier GetLayerType(MapChartLayer layer)
	{
		// Data layers are told apart only by their visualization; a data layer with any other
		// visualization falls through to the checks below and ends with the empty identifier.
		var dataLayer = layer as MapChartDataLayer;
		if (dataLayer != null)
		{
			if (dataLayer.Visualization is FeatureLayerVisualization)
			{
				return FeatureLayer;
			}
			if (dataLayer.Visualization is MarkerLayerVisualization)
			{
				return MarkerLayer;
			}
		}
		if ((layer as StandardTileLayer) != null)
		{
			return StandardTileLayer;
		}
		if ((layer as TmsLayer) != null)
		{
			return TmsLayer;
		}
		if (layer is WmsLayer)
		{
			return WebMapServiceLayer;
		}
		if ((layer as ImageLayer) != null)
		{
			return ImageLayer;
		}


		// A new empty identifier is returned on each call, so callers cannot compare it by
		// reference; EnsureUniqueTitle would then use an empty display name as the base title.
		return new MapChartLayerTypeIdentifier(string.Empty, string.Empty, string.Empty);
	}

	#region Basic values

	/// <summary>
	/// The layer type identifier for a feature layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier FeatureLayer =
		CreateLayerTypeIdentifier("Elteno.WebFeatureLayer",
									Resources.MapChartFeatureLayerDefaultTitle, Resources.MapChartFeatureLayerDescription);

	/// <summary>
	/// The layer type identifier for a marker layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier MarkerLayer =
		CreateLayerTypeIdentifier("Elteno.WebMarkerLayer",
									Resources.MapChartMarkerLayerDefaultTitle, Resources.MapChartMarkerLayerDescription);

	/// <summary>
	/// The layer type identifier for an image layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier ImageLayer =
		CreateLayerTypeIdentifier("Elteno.WebImageLayer",
									Resources.MapChartImageLayerDefaultTitle, Resources.MapChartImageLayerDescription);

	/// <summary>
	/// The layer type identifier for a map layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier StandardTileLayer =
		CreateLayerTypeIdentifier("Elteno.StandardTileLayer",
									Resources.MapChartStandardTileLayerDefaultTitle, Resources.MapChartStandardTileLayerDescription);

	/// <summary>
	/// The layer type identifier for a TMS layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier TmsLayer =
		CreateLayerTypeIdentifier("Elteno.TmsLayer",
									Resources.MapChartTmsLayerDefaultTitle, Resources.MapChartTmsLayerDescription);

	/// <summary>
	/// The layer type identifier for a WMS layer.
	/// </summary>
	public static readonly MapChartLayerTypeIdentifier WebMapServiceLayer =
		CreateLayerTypeIdentifier("Elteno.WebMapServiceLayer",
									Resources.MapLayerWmsLayerDefaultTitle, Resources.MapChartWmsLayerDescription);




	#endregion //Basic values

	[DoNotUseOutsideAssembly]
	internal static MapChartLayerTypeIdentifier CreateLayerTypeIdentifier(string name, string displayName, string description)
	{
		#region Parameter verification

		// The display name must be non-empty because it becomes the default title of new layers;
		// the description may be empty.
		Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
		Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
		Robustness.ValidateArgumentNotNull("description", description);

		// The check is ordinal, so the prefix must match exactly, including case.
		if (!name.StartsWith("Elteno.", StringComparison.Ordinal))
		{
			throw new ArgumentException(Localization.Format("The name '{0}' must start with 'Elteno.'.", name));
		}

		#endregion //Parameter verification

		return new MapChartLayerTypeIdentifier(name, displayName, description);
	}
}
}
