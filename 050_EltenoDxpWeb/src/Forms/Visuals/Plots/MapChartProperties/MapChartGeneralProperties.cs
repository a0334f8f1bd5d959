/*
 * Serves the general property panel of a map chart. CreateSettingsCore writes the chart's display
 * toggles, its saved projections and a fixed zoom range of 0 to 18 into a JSON bundle, and
 * ApplyActionCore maps each named callback back onto the chart. The ZoomLevelChanged callback
 * compares against the same 0 and 18, so the constants in both methods must agree. Unhandled
 * identifiers go on to VisualProperties.
 */
using System;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
	[DoNotUseOutsideAssembly]
	internal sealed class MapChartGeneralProperties : VisualProperties<MapChart>
	{
		private readonly MapChart plot;

		public MapChartGeneralProperties(MapChart visualization) : base(visualization)
		{
			plot = visualization;
		}

		/// <inheritdoc/>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			// Label of the chart's projection: the none-CRS resource text for Projection.None,
			// otherwise the service's display name, or null when it returns nothing.
			var currentProjection = plot.Projection == Projection.None ? Resources.NoneCrsString : ProjectionService.GetDisplayName(plot.Projection, null)?.DisplayName;
			bundle["AutoZoom"] = Content.AutoZoom;
			// The settings key here is InteractionOverlay, while the matching callback identifier
			// is ShowInteractionOverlay.
			bundle["InteractionOverlay"] = Content.ShowInteractionOverlay;
			bundle["ShowSearchField"] = Content.ShowSearchField;
			// The key and callback name ShowLayersControlInVisualization map to the
			// ShowLayerHandler property, just as ShowInteractionModeControl maps to
			// ShowInteractionMode.
			bundle["ShowLayersControlInVisualization"] = Content.ShowLayerHandler;
			bundle["ShowNavigationControls"] = Content.ShowNavigationControls;
			bundle["ShowInteractionModeControl"] = Content.ShowInteractionMode;
			bundle["ShowScale"] = Content.ShowScale;
			bundle["ShowDatumShiftWarnings"] = Content.ShowDatumShiftWarnings;
			bundle["ShowGeocodingWarnings"] = Content.ShowGeocodingWarnings;
			// The item whose display name equals currentProjection is checked, so matching is by
			// label, not by identifier.
			var projectionItems = plot.SavedProjections.Select(p => new JsonBundle
			{
				["text"] = p.DisplayName,
				["value"] = p.Identifier,
				["enabled"] = true,
				["checked"] = p.DisplayName == currentProjection,
				["proj4"] = p.Proj4,
				["identifier"] = p.Identifier
			}).ToList();

			// The same item list is sent twice: as SelectedProjections and inside Projection.
			bundle["SelectedProjections"] = projectionItems;
			bundle["Projection"] = new JsonBundle
			{
				["items"] = projectionItems,
				["text"] = currentProjection
			};
			// Fixed slider bounds; ZoomLevelChanged stores a value equal to either bound as null.
			bundle["MinimumZoomLevel"] = 0;
			bundle["MaximumZoomLevel"] = 18;
		}

		/// <inheritdoc/>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			if ("AutoZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.AutoZoom = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowInteractionOverlay".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowInteractionOverlay = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowSearchField".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowSearchField = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowLayersControlInVisualization".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowLayerHandler = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowNavigationControls".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowNavigationControls = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowInteractionModeControl".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowInteractionMode = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowScale".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowScale = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowGeocodingWarnings".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowGeocodingWarnings = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("ShowDatumShiftWarnings".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Content.ShowDatumShiftWarnings = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("Projection".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// Only the text before the first '-' is used as the identifier, so "X1 - Label"
				// gives "X1". If no saved projection matches, SetProjection receives null.
				var projectionIdentifier = arguments.Split('-')[0].Trim();
				ProjectionService.SetProjection(Content, Content.SavedProjections.FirstOrDefault(item => item.Identifier.EqualsOrdinal(projectionIdentifier)));
				return true;
			}

			if ("ZoomLevelChanged".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				var result = JsonBundle.Deserialize(arguments);
				// Arguments carry lowValue, highValue and the target layer's hashCode, each read
				// with Convert.ToInt32.
				var lowValue = Convert.ToInt32(result["lowValue"]);
				var highValue = Convert.ToInt32(result["highValue"]);
				var layerHashCode = Convert.ToInt32(result["hashCode"]);
				// The target is the first layer whose GetHashCode equals the sent value. With no
				// match, nothing changes but the callback still reports handled.
				var layer = plot.Layers.FirstOrDefault(item => item.GetHashCode().Equals(layerHashCode));
				// Ends at the slider bounds become null and other values stay as sent: 0 and 12
				// give (null, 12), and 3 and 18 give (3, null).
				var minimumZoomLevel = lowValue == 0 ? (int?)null : lowValue;
				var maximumZoomLevel = highValue == 18 ? (int?)null : highValue;
				if (layer != null)
				{
					layer.VisibleZoomLevelRange = new ZoomLevelRange(minimumZoomLevel, maximumZoomLevel);
				}

				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}
	}
}
