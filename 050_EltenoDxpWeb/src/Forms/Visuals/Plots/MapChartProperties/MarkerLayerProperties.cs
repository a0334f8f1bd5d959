/*
 * Connects a marker map layer's visualization to a web properties panel. The constructor records
 * whether shape-by-column mode is active, registers triggers so that changes to size, jitter,
 * labels, line connections, shapes and drawing order all call HandleUpdates, and attaches an axis
 * tray control for each axis. CreateSettingsCore writes the current state into a JSON bundle for
 * the client: positioning, shape mode, rotation and projections. ApplyActionCore takes callback
 * identifiers and string arguments from the client and applies them to the visualization. The
 * shapeByColumn field is shared by both methods, so a shape-by-column choice stays visible while
 * the shape axis is still empty.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
    [DoNotUseOutsideAssembly]
    internal sealed class MarkerLayerProperties : LayerPropertiesBase<MapChartDataLayer>
    {
        /// <summary>
        /// Records that shape-by-column was chosen even before any shape expression exists. Without
        /// it, a Simple marker class with an empty shape axis would be reported as "FixedShape".
        /// Each ShapeByMode callback resets it to false, and only "ShapeByColumn" sets it to true.
        /// </summary>
        private bool shapeByColumn;
        
        public MarkerLayerProperties(MapChartDataLayer layer)
            : base(layer)
        {
            // The result is used below without a null check, so the constructor requires the
            // layer's visualization to be a MarkerLayerVisualization.
            var viz = Content.Visualization as MarkerLayerVisualization;

            // Starts true only for Simple markers that already have a shape expression; a Tile
            // layer with a shape expression starts false.
            shapeByColumn = viz.MarkerClass == MarkerClass.Simple && !viz.ShapeAxis.PlotExpression.IsEmpty;

            //visual triggers
            var triggerMarkerSize = Trigger.CreatePropertyTrigger(viz, MarkerLayerVisualization.PropertyNames.MarkerSize);
            var triggerJitter = Trigger.CreatePropertyTrigger(viz, MarkerLayerVisualization.PropertyNames.XJitter, MarkerLayerVisualization.PropertyNames.YJitter);
            var triggerLabelSettings =
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(viz, MarkerLayerVisualization.PropertyNames.LabelVisibility,
                                                  MarkerLayerVisualization.PropertyNames.MaxNumberOfLabels, MarkerLayerVisualization.PropertyNames.LabelLayout, MarkerLayerVisualization.PropertyNames.ShowEmptyLabels),
                    Trigger.CreatePropertyTrigger(viz.LabelColumn, ExpressionColumn.PropertyNames.Expression));
            var triggerLineConnectionExpression =
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(viz.LineConnection.ConnectionAxis, Axis.PropertyNames.Expression),
                    Trigger.CreatePropertyTrigger(viz.LineConnection.OrderAxis, Axis.PropertyNames.Expression));
            var triggerLineConnection =
                Trigger.CreatePropertyTrigger(viz.LineConnection, LineConnection.PropertyNames.Color,
                                              LineConnection.PropertyNames.IsBackground,
                                              LineConnection.PropertyNames.ShowArrows,
                                              LineConnection.PropertyNames.UseMarkerColor,
                                              LineConnection.PropertyNames.Width);
            // A subtree trigger, unlike the property triggers above, watches DefaultShape on
            // ShapeAxis nodes under the visualization rather than on one fixed object.
            var triggerDefaultShape = Trigger.CreateSubTreeTrigger(viz, typeof(ShapeAxis), ShapeAxis.PropertyNames.DefaultShape);
            // A change to either the shape expression or the marker class can change the reported
            // ShapeByMode, so both are watched.
            var triggerShapeByExpression = Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(viz.ShapeAxis, Axis.PropertyNames.Expression),
                    Trigger.CreatePropertyTrigger(viz, MarkerLayerVisualization.PropertyNames.MarkerClass));
            var triggerReverseDrawingOrder = Trigger.CreatePropertyTrigger(viz.ScatterLayer.DrawingOrderAxis, OrderByAxis.PropertyNames.Reversed);
            // All eight triggers share the one HandleUpdates handler.
            AddEventHandler(HandleUpdates, triggerJitter, triggerMarkerSize, triggerDefaultShape, triggerLabelSettings, triggerLineConnectionExpression, triggerLineConnection, triggerShapeByExpression, triggerReverseDrawingOrder);

            // The keys do not always match property names: "FeatureByAxis" is bound to
            // GeocodingAxis and "ShapeByExpression" to ShapeAxis.
            AddAdditionalControl("XAxis", new AxisTrayWebViewControl(viz.XAxis));
            AddAdditionalControl("YAxis", new AxisTrayWebViewControl(viz.YAxis));
            AddAdditionalControl("ConnectionAxis", new AxisTrayWebViewControl(viz.LineConnection.ConnectionAxis));
            AddAdditionalControl("OrderAxis", new AxisTrayWebViewControl(viz.LineConnection.OrderAxis));
            AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(viz.ColorAxis));
            AddAdditionalControl("SizeAxis", new AxisTrayWebViewControl(viz.SizeAxis));
            AddAdditionalControl("RotationAxis", new AxisTrayWebViewControl(viz.RotationAxis));
            AddAdditionalControl("MarkerByAxis", new AxisTrayWebViewControl(viz.MarkerByAxis));
            AddAdditionalControl("FeatureByAxis", new AxisTrayWebViewControl(viz.GeocodingAxis));
            AddAdditionalControl("ShapeByExpression", new AxisTrayWebViewControl(viz.ShapeAxis));
            AddAdditionalControl("LabelColumn", new AxisTrayWebViewControl(viz.LabelColumn));
            AddAdditionalControl("DrawingOrderAxis", new AxisTrayWebViewControl(viz.ScatterLayer.DrawingOrderAxis));
        }

        #region implementation

        /// <summary>
        /// Uses direct casts, so a visualization of another type throws InvalidCastException
        /// instead of returning a default.
        /// </summary>
        protected override double Transparency
        {
            get { return ((MarkerLayerVisualization) Content.Visualization).Transparency; }
            set { ((MarkerLayerVisualization) Content.Visualization).Transparency = value; }
        }

        protected override bool EnableAddColorRules
        {
            get
            {
                var viz = Content.Visualization as MarkerLayerVisualization;
                // Color rules can be added only once a color expression is set. A visualization
                // that is not a marker layer also gives false.
                return viz != null && !viz.ColorAxis.PlotExpression.IsEmpty;
            }
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            base.CreateSettingsCore(bundle);

            var mapChartLayerVisualization = Content.Visualization as MarkerLayerVisualization;
            if (mapChartLayerVisualization == null)
            {
                //Should not happen
                return;
            }

            // Holds a display name, not an identifier. Projection.None maps to the resource
            // string, and a null lookup result gives null through ?., which leaves no projection
            // item checked.
            var selectedProjection = mapChartLayerVisualization.Projection == Projection.None
                                         ? Resources.NoneCrsString
                                         : ProjectionService.GetDisplayName(mapChartLayerVisualization.Projection, null)?.DisplayName;

            // The geocoding button is enabled only when the geocoding axis has an expression.
            bundle["GeocodingButtonEnabled"] = !mapChartLayerVisualization.GeocodingAxis.PlotExpression.IsEmpty;
            bundle["LayerVisualizationType"] = MapChartLayerTypeIdentifiers.MarkerLayer.Name;

            ScatterLayerPropertiesButton.CreateSettings(bundle, mapChartLayerVisualization.ScatterLayer);

            //positioning method
            if (mapChartLayerVisualization.PositioningMethod == PositioningMethod.Identifier)
            {
                bundle["PositioningMethod"] = "Identifier";
            }
            else
            {
                // Any positioning method other than Identifier is reported as LongitudeLatitude.
                bundle["PositioningMethod"] = "LongitudeLatitude";
            }

            //point type
            if (mapChartLayerVisualization.MarkerClass == MarkerClass.Simple)
            {
                // Simple with an empty axis and shapeByColumn false gives "FixedShape". Simple
                // with an empty axis right after choosing ShapeByColumn gives "ShapeByColumn", and
                // Simple with any shape expression also gives "ShapeByColumn".
                bundle["ShapeByMode"] = mapChartLayerVisualization.ShapeAxis.PlotExpression.IsEmpty && !shapeByColumn ? "FixedShape" : "ShapeByColumn";
            }
            else if (mapChartLayerVisualization.MarkerClass == MarkerClass.Tile)
            {
                bundle["ShapeByMode"] = "Tile";
            }
            else
            {
                // Any marker class other than Simple or Tile is reported as "Chart".
                bundle["ShapeByMode"] = "Chart";
            }

            //rotation
            bundle["RotateClockwise"] = mapChartLayerVisualization.RotationAxis.RotateClockwise ? "true" : "false";
            // RotateClockwise is sent as the strings "true" or "false", which ApplyActionCore
            // reads back with bool.TryParse. The rotate controls are enabled only when a rotation
            // expression is set.
            bundle["RotateControlsEnabled"] = !mapChartLayerVisualization.RotationAxis.PlotExpression.IsEmpty;

            // projections

            var projections = (from p in Content.SavedProjections
                               select new JsonBundle
                               {
                                   ["text"] = p.DisplayName,
                                   ["value"] = p.Identifier,
                                   ["enabled"] = true,
                                   ["checked"] = p.DisplayName == selectedProjection,
                                   ["proj4"] = p.Proj4,
                                   ["identifier"] = p.Identifier
                               }).ToList();
            // One list instance serves as both SelectedProjections and Projection.items. Items are
            // checked by display name, but the Projection callback matches by Identifier.
            bundle["SelectedProjections"] = projections;
            bundle["Projection"] = new JsonBundle
            {
                ["items"] = projections,
                ["text"] = selectedProjection,
            };
        }

        /// <summary>
        /// Scatter-layer button actions are tried first, and identifiers they handle never reach
        /// the checks below. Each recognised identifier returns true even when its argument is not
        /// recognised. Unknown identifiers go to the base class.
        /// </summary>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            var mlv = Content.Visualization as MarkerLayerVisualization;
            
            if ( ScatterLayerPropertiesButton.ApplyAction(callbackIdentifier, arguments, mlv.ScatterLayer))
            {
                return true;
            }

            //This method will be called whenever a change with this name was received from JavaScript
            if ("PositioningMethod".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (arguments.Equals("Identifier", StringComparison.Ordinal))
                {
                    mlv.PositioningMethod = PositioningMethod.Identifier;
                    // Choosing Identifier also runs geocoding auto-configuration with progress.
                    // Arguments other than the two names change nothing but are still reported as
                    // handled.
                    mlv.AutoConfigureGeocodingWithProgress(true, false, true);
                }
                if (arguments.Equals("LongitudeLatitude", StringComparison.Ordinal))
                {
                    mlv.PositioningMethod = PositioningMethod.LongitudeLatitude;
                }
                return true;
            }

            if ("ShapeByMode".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Reset before branching, so FixedShape, Tile and Chart all leave the flag false.
                shapeByColumn = false;
                if (arguments.Equals("FixedShape", StringComparison.Ordinal))
                {
                    // One transaction applies the marker class and the cleared shape expression
                    // together.
                    mlv.Transactions.ExecuteTransaction(() =>
                    {
                        mlv.MarkerClass = MarkerClass.Simple;
                        mlv.ShapeAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
                    });
                    if (mlv.MarkerClass == MarkerClass.Simple)
                    {
                        //Recreate settings since the axis settings control does not support
                        //toggling its visibility.
                        HandleUpdates();
                    }
                }
                else if (arguments.Equals("ShapeByColumn", StringComparison.Ordinal))
                {
                    // Set before MarkerClass changes, so settings rebuilt by HandleUpdates or by
                    // triggers report "ShapeByColumn" even though the shape axis is still empty.
                    shapeByColumn = true;
                    mlv.MarkerClass = MarkerClass.Simple;
                    if (mlv.MarkerClass == MarkerClass.Simple)
                    {
                        HandleUpdates();
                    }
                }
                else if (arguments.Equals("Tile", StringComparison.Ordinal))
                {
                    mlv.MarkerClass = MarkerClass.Tile;
                }
                else if (arguments.Equals("Chart", StringComparison.Ordinal))
                {
                    mlv.MarkerClass = MarkerClass.Chart;
                }
                return true;
            }

            if ("RotateClockwise".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // An argument that does not parse leaves the current value unchanged.
                if (bool.TryParse(arguments, out var rotateClockwise))
                {
                    mlv.RotationAxis.RotateClockwise = rotateClockwise;
                }
                return true;
            }

            if ("Projection".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Matches a saved projection by ordinal identifier. If none matches,
                // FirstOrDefault passes null to SetProjection.
                ProjectionService.SetProjection(Content, Content.SavedProjections.FirstOrDefault(item => item.Identifier.EqualsOrdinal(arguments)));

                return true;
            }
            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        #endregion
    }
}
