/*
 * Connects a map chart's feature layer to the web properties panel. CreateSettingsCore writes
 * label, projection and feature-weight settings into a JsonBundle, and ApplyActionCore takes panel
 * callbacks by identifier and writes the values back to the visualization. Both go through
 * Content.Visualization cast to FeatureLayerVisualization, and the feature-specific steps are
 * skipped when that cast gives null. Projections come from Content.SavedProjections: settings
 * match them by display name and callbacks match them by identifier. Identifiers not handled here
 * are passed to the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
    /// <summary>
    /// An implementation of the <see cref="VisualProperties{T}"/> class for data layers on maps.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class FeatureLayerProperties : LayerPropertiesBase<MapChartDataLayer>
    {
        public FeatureLayerProperties(MapChartDataLayer layer) : base(layer)
        {
            var visualization = Content.Visualization as FeatureLayerVisualization;

            // The composite trigger fires when either the layer's label visibility or the label
            // column's expression changes, so HandleUpdates runs for both kinds of label edit.
            Trigger labelTriggers = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(visualization, FeatureLayerVisualization.PropertyNames.LabelVisibility),
                Trigger.CreatePropertyTrigger(visualization.LabelColumn, ExpressionColumn.PropertyNames.Expression));

            AddEventHandler(HandleUpdates, labelTriggers);

            // Each axis tray control is registered under a key and wraps one axis of the same
            // visualization: color, label column and geocoding.
            AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(visualization.ColorAxis));
            AddAdditionalControl("LabelColumn", new AxisTrayWebViewControl(visualization.LabelColumn));
            AddAdditionalControl("FeatureByAxis", new AxisTrayWebViewControl(visualization.GeocodingAxis));
        }

        /// <summary>
        /// Forwards directly to the feature layer visualization, so the base class reads and writes
        /// the layer's own transparency.
        /// </summary>
        protected override double Transparency
        {
            get
            {
                return (Content.Visualization as FeatureLayerVisualization).Transparency;
            }

            set
            {
                (Content.Visualization as FeatureLayerVisualization).Transparency = value;
            }
        }

        protected override bool EnableAddColorRules
        {
            get
            {
                var visualization = Content.Visualization as FeatureLayerVisualization;
                // Color rules can be added only when the layer is a feature layer and its color
                // axis has a non-empty plot expression.
                return visualization != null && !visualization.ColorAxis.PlotExpression.IsEmpty;
            }
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            // The base settings are written first, and the feature-layer keys are then added to
            // the same bundle.
            base.CreateSettingsCore(bundle);

            //Add Specific Propeties For Feature Layer

            var visualization = Content.Visualization as FeatureLayerVisualization;
            if (visualization == null)
            {
                return;
            }

            // The current projection's display name is the None resource string when no projection
            // is set, otherwise the name from ProjectionService. If that lookup returns null, the
            // value is null and no saved projection below is marked checked.
            string currentProjection = visualization.Projection == Projection.None ? Dxp.Application.Properties.Resources.NoneCrsString : ProjectionService.GetDisplayName(visualization.Projection, null)?.DisplayName;
            bundle["LayerVisualizationType"] = MapChartLayerTypeIdentifiers.FeatureLayer.Name;
            bundle["LabelBy"] = visualization.LabelColumn.Expression;
            bundle["LabelVisibility"] = visualization.LabelVisibility.ToString();
            // Each saved projection becomes a menu item, with "checked" set where its display name
            // equals the current one. The same list instance is stored under both
            // SelectedProjections and Projection.items.
            List<JsonBundle> projections = Content.SavedProjections
                .Select(p => new JsonBundle
                {
                    ["text"] = p.DisplayName,
                    ["value"] = p.Identifier,
                    ["enabled"] = true,
                    ["checked"] = p.DisplayName == currentProjection,
                    ["proj4"] = p.Proj4,
                    ["identifier"] = p.Identifier
                })
                .ToList();
            bundle["SelectedProjections"] = projections;
            bundle["Projection"] = new JsonBundle
            {
                ["items"] = projections,
                ["text"] = currentProjection
            };
            bundle["PointWeight"] = visualization.PointFeatureVisualAttributes.PointSize;
            bundle["LineWeight"] = visualization.LineFeatureVisualAttributes.LineWidth;
            bundle["PolygonBorderWeight"] = visualization.PolygonFeatureVisualAttributes.BorderWidth;
            bundle["PolygonBorderColor"] = ColorTranslator.ConvertToJavaScriptColor(visualization.PolygonFeatureVisualAttributes.BorderColor);
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            var visualization = Content.Visualization as FeatureLayerVisualization;

            // Each handled identifier returns true even when the visualization is null or the
            // value is ignored, so that callback never reaches the base class.
            if (callbackIdentifier.Equals("LabelBy", StringComparison.Ordinal))
            {
                if (visualization != null)
                {
                    visualization.LabelColumn.Expression = arguments;
                }
                return true;
            }

            if (callbackIdentifier.Equals("LabelVisibility", StringComparison.Ordinal))
            {
                {
                    LabelVisibility labelVisibility;
                    // The text must name a LabelVisibility member, matched case-sensitively.
                    // Unparsable text leaves the setting unchanged.
                    if (visualization != null && Enum.TryParse(arguments, out labelVisibility))
                    {
                        visualization.LabelVisibility = labelVisibility;
                    }
                }
                return true;
            }

            if (callbackIdentifier.Equals("Projection", StringComparison.Ordinal))
            {
                // Only the text before the first hyphen is used, trimmed. For example, "abc -
                // Name" becomes "abc", which is then looked up by ordinal identifier match among
                // the saved projections.
                string projectionIdentifier = arguments.Split('-')[0].Trim();
                ProjectionService.SetProjection(Content, Content.SavedProjections.FirstOrDefault(item => item.Identifier.EqualsOrdinal(projectionIdentifier)));
                return true;
            }

            if (callbackIdentifier.Equals("PointWeight", StringComparison.Ordinal))
            {
                if (visualization != null)
                {
                    // The invariant culture means "." is always the decimal separator, so "2.5"
                    // reads as 2.5 whatever the server culture is. The same parsing is used for
                    // the line and border weights below.
                    visualization.PointFeatureVisualAttributes.PointSize = float.Parse(arguments, CultureInfo.InvariantCulture.NumberFormat);
                }
                return true;
            }

            if (callbackIdentifier.Equals("LineWeight", StringComparison.Ordinal))
            {
                if (visualization != null)
                {
                    visualization.LineFeatureVisualAttributes.LineWidth = float.Parse(arguments, CultureInfo.InvariantCulture.NumberFormat);
                }
                return true;
            }

            if (callbackIdentifier.Equals("PolygonBorderWeight", StringComparison.Ordinal))
            {
                if (visualization != null)
                {
                    visualization.PolygonFeatureVisualAttributes.BorderWidth = float.Parse(arguments, CultureInfo.InvariantCulture.NumberFormat);
                }
                return true;
            }

            if (callbackIdentifier.Equals("PolygonBorderColor", StringComparison.Ordinal))
            {
                if (visualization != null)
                {
                    // The color text is read with System.Drawing.ColorTranslator.FromHtml, which
                    // takes forms such as "#RRGGBB" or a known color name.
                    visualization.PolygonFeatureVisualAttributes.BorderColor = System.Drawing.ColorTranslator.FromHtml(arguments);
                }
                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }
    }
}
