/*
 * Exposes one integer weight for a feature layer, stored in a different attribute depending on the
 * shape type of the active geocoding table: border width for polygons, point size for points and
 * line width for lines. Get picks the attribute, truncates its value and returns it with the fixed
 * bounds. Set works out the type again from the live node and writes the bounded value to the
 * matching attribute. The change trigger watches all three attributes, since which one is in use
 * depends on the table.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.Weight
{
    internal class WeightConfiguration : ConfigurableProperty<FeatureLayerVisualization, WeightSettings>
    {
        /// <summary>
        /// Inclusive bounds that Get reports to callers and that Set passes to Clamp when writing.
        /// </summary>
        private const int MinimumWeight = 0;
        private const int MaximumWeight = 6;

        protected WeightConfiguration(FeatureLayerVisualization node) : base(node)
        {
        }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.Weight;

        public static WeightConfiguration Create(FeatureLayerVisualization visualization)
        {
            return new WeightConfiguration(visualization);
        }

        public override WeightSettings Get(FeatureLayerVisualization visualizationSnapshot)
        {
            // GetVisualizationType returns only Polygon, Point or Line, so the throwing default is
            // not reached with the current mapping.
            float GetWeight(VisualizationType visualizationType)
            {
                switch (visualizationType)
                {
                    case VisualizationType.Polygon:
                        return visualizationSnapshot.PolygonFeatureVisualAttributes.BorderWidth;

                    case VisualizationType.Point:
                        return visualizationSnapshot.PointFeatureVisualAttributes.PointSize;

                    case VisualizationType.Line:
                        return visualizationSnapshot.LineFeatureVisualAttributes.LineWidth;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            var visualizationType = GetVisualizationType(visualizationSnapshot);
            // The cast truncates toward zero, so a stored 2.7 is reported as 2; no bounds are
            // applied here, so a stored value outside 0..6 is reported as it is.
            var weight = (int) GetWeight(visualizationType);

            return new WeightSettings(visualizationType, MinimumWeight, MaximumWeight, weight);
        }

        public override Trigger GetOnChangeTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Node.PolygonFeatureVisualAttributes,
                    PolygonFeatureVisualAttributes.PropertyNames.BorderWidth),
                Trigger.CreatePropertyTrigger(Node.PointFeatureVisualAttributes,
                    PointFeatureVisualAttributes.PropertyNames.PointSize),
                Trigger.CreatePropertyTrigger(Node.LineFeatureVisualAttributes,
                    LineFeatureVisualAttributes.PropertyNames.LineWidth));
        }

        /// <summary>
        /// Only the appearance tab and the polygon border label are offered, whatever the layer
        /// type.
        /// </summary>
        public override IEnumerable<string> GetSearchStrings(FeatureLayerVisualization modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
            yield return Resources.VisualizationPropertiesPanel_Weight_Polygon_Border_Label;
        }

        public override (WeightSettings, bool) Set(WeightSettings settings)
        {
            // A null weight means there is nothing to write, and the node is left unchanged.
            if (!settings.Weight.HasValue) return (settings, false);
            var weight = settings.Weight.Value;
            // The target attribute comes from the node's current geocoding table, not from the
            // VisualizationType carried in settings; in every case the value goes through Clamp
            // with the same bounds Get reports.
            switch (GetVisualizationType(Node))
            {
                case VisualizationType.Polygon:
                    Node.PolygonFeatureVisualAttributes.BorderWidth = weight.Clamp(MinimumWeight, MaximumWeight);
                    break;

                case VisualizationType.Line:
                    Node.LineFeatureVisualAttributes.LineWidth = weight.Clamp(MinimumWeight, MaximumWeight);
                    break;

                case VisualizationType.Point:
                    Node.PointFeatureVisualAttributes.PointSize = weight.Clamp(MinimumWeight, MaximumWeight);
                    break;
            }

            return (settings, false);
        }

        /// <summary>
        /// PolyLine variants map to Line and every point or multipoint variant maps to Point; all
        /// other shape types, polygons included, fall back to Polygon.
        /// </summary>
        private static VisualizationType GetVisualizationType(FeatureLayerVisualization featureLayerVisualization)
        {
            var shapeFileType =
                ShapeFile.GetShapeFileType(featureLayerVisualization.ActiveGeocodingTableReference);
            switch (shapeFileType)
            {
                case ShapeFileType.PolyLine:
                case ShapeFileType.PolyLineZ:
                case ShapeFileType.PolyLineM:
                    return VisualizationType.Line;

                case ShapeFileType.Point:
                case ShapeFileType.MultiPoint:
                case ShapeFileType.PointZ:
                case ShapeFileType.MultiPointZ:
                case ShapeFileType.PointM:
                case ShapeFileType.MultiPointM:
                    return VisualizationType.Point;

                default:
                    return VisualizationType.Polygon;
            }
        }
    }
}
