/*
 * Holds the stroke widths for line, point and polygon features and the polygon border color, all
 * fixed at construction. It also maps a feature type to its stroke width.
 */
using Elteno.Dxp.Framework.Styles;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    [DoNotUseOutsideAssembly]
    internal class FeatureRenderingInfo
    {
        public FeatureRenderingInfo(float lineStrokeWidth, float pointStrokeWidth, float polygonBorderStrokeWidth, ColorInfo polygonBorderColor)
        {
            LineStrokeWidth = lineStrokeWidth;
            PointStrokeWidth = pointStrokeWidth;
            PolygonBorderStrokeWidth = polygonBorderStrokeWidth;
            PolygonBorderColor = polygonBorderColor;
        }

        public float LineStrokeWidth
        {
            get;
            private set;
        }

        public float PointStrokeWidth
        {
            get;
            private set;
        }

        public float PolygonBorderStrokeWidth
        {
            get;
            private set;
        }

        public ColorInfo PolygonBorderColor
        {
            get;
            private set;
        }

        /// <summary>
        /// Polygons use the border width because their stroke is the outline. For example, with
        /// constructor widths (2, 3, 1.5), a Line feature returns 2 and a Polygon returns 1.5.
        /// </summary>
        public float GetStrokeWidth(FeatureType featureType)
        {
            if (featureType == FeatureType.Polygon)
            {
                return PolygonBorderStrokeWidth;
            }
            else if (featureType == FeatureType.Line)
            {
                return LineStrokeWidth;
            }
            else if (featureType == FeatureType.Point)
            {
                return PointStrokeWidth;
            }
            else
            {
                // Any other feature type falls back to a width of 1.
                return 1;
            }
        }
    }
}
