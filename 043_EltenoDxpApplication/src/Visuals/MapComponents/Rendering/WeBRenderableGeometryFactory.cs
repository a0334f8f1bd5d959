/*
 * Turns parsed WKB geometries into web-renderable geometry objects, first running their
 * coordinates through an optional CRS transformation. Create switches on the geometry's WKB type
 * and sends each point, line string, polygon and multi-variant, in 2D, Z, M and ZM form, to a
 * matching builder; every other type yields an empty WebRenderableNullGeometry. Each builder
 * copies coordinates out as PointD arrays, runs them through TryTransform, and wraps the results
 * with a bounding box projected by the same transformation. If any transform step fails, the
 * builder returns null instead of an object. GetFeatureType classifies geometries into point,
 * line, polygon or null using the same type mapping.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Stateless factory: every member is static and works only on its arguments, so calls need no
    /// set-up or ordering.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WebRenderableGeometryFactory
    {
        #region WKBGeometry To GeometryCollection

        /// <summary>
        /// Convenience overload for callers that do not want simplification; it forwards with
        /// GeometrySimplificationSettings.Off.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static WebRenderableGeometry Create(WKBGeometry geometry, CrsTransformation transformation, Matrix2D crsToPixel)
        {
            // Only the polygon and multi-line branches use the settings; points and single line
            // strings ignore them.
            return Create(geometry, transformation, crsToPixel, GeometrySimplificationSettings.Off);
        }

        /// <summary>
        /// Maps a WKB geometry to its renderable form. A null geometry or an unhandled WKB type
        /// gives a WebRenderableNullGeometry, while a failed coordinate transform inside a builder
        /// gives a null reference, so callers may see either.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static WebRenderableGeometry Create(WKBGeometry geometry, CrsTransformation transformation, Matrix2D crsToPixel, GeometrySimplificationSettings simplificationSettings)
        {
            // A missing geometry is reported as an empty renderable object rather than null, so
            // callers can draw it without a null check.
            if (geometry == null)
            {
                return new WebRenderableNullGeometry();
            }

            // Each handled case casts to the concrete WKB class that matches the tag, so the Type
            // value and the runtime class must agree or the cast throws InvalidCastException.
            switch (geometry.Type)
            {
                // 2D types
                case WKBType.Geometry:
                    // The generic Geometry tag, collections, curves, surfaces, TINs and triangles
                    // all break out of the switch and fall through to the null geometry at the
                    // end.
                    break;
                case WKBType.Point:
                    return CreateFromWKBPoint((WKBPoint)geometry, transformation);
                case WKBType.LineString:
                    return CreateFromWKBLineString((WKBLineString)geometry, transformation);
                case WKBType.Polygon:
                    // Polygons and multi-variants with area or length receive the pixel matrix and
                    // simplification settings.
                    return CreateFromWKBPolygon((WKBPolygon)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPoint:
                    return CreateFromWKBMultiPoint((WKBMultiPoint)geometry, transformation);
                case WKBType.MultiLineString:
                    return CreateFromWKBMultiLineString((WKBMultiLineString)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPolygon:
                    return CreateFromWKBMultiPolygon((WKBMultiPolygon)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.GeometryCollection:
                    break;
                case WKBType.CircularString:
                    break;
                case WKBType.CompoundCurve:
                    break;
                case WKBType.CurvePolygon:
                    break;
                case WKBType.MultiCurve:
                    break;
                case WKBType.MultiSurface:
                    break;
                case WKBType.Curve:
                    break;
                case WKBType.Surface:
                    break;
                case WKBType.PolyhedralSurface:
                    break;
                case WKBType.Tin:
                    break;
                case WKBType.Triangle:
                    break;

                // 3D types
                case WKBType.GeometryZ:
                    // The Z block mirrors the 2D block: the same six simple types are handled and
                    // the rest break.
                    break;
                case WKBType.PointZ:
                    return CreateFromWKBPointZ((WKBPointZ)geometry, transformation);
                case WKBType.LineStringZ:
                    return CreateFromWKBLineStringZ((WKBLineStringZ)geometry, transformation);
                case WKBType.PolygonZ:
                    // This builder takes the matrix as its first argument, unlike its siblings, so
                    // the argument order here has to match its signature.
                    return CreateFromWKBPolygonZ(crsToPixel, (WKBPolygonZ)geometry, transformation, simplificationSettings);
                case WKBType.MultiPointZ:
                    return CreateFromWKBMultiPointZ((WKBMultiPointZ)geometry, transformation);
                case WKBType.MultiLineStringZ:
                    return CreateFromWKBMultiLineStringZ((WKBMultiLineStringZ)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPolygonZ:
                    return CreateFromWKBMultiPolygonZ((WKBMultiPolygonZ)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.GeometryCollectionZ:
                    break;
                case WKBType.CircularStringZ:
                    break;
                case WKBType.CompoundCurveZ:
                    break;
                case WKBType.CurvePolygonZ:
                    break;
                case WKBType.MultiCurveZ:
                    break;
                case WKBType.MultiSurfaceZ:
                    break;
                case WKBType.CurveZ:
                    break;
                case WKBType.SurfaceZ:
                    break;
                case WKBType.PolyhedralSurfaceZ:
                    break;
                case WKBType.TinZ:
                    break;
                case WKBType.TriangleZ:
                    break;

                // 2D with Measure types
                case WKBType.GeometryM:
                    // The M block also handles only the six simple types; the measure value is
                    // never read by the builders.
                    break;
                case WKBType.PointM:
                    return CreateFromWKBPointM((WKBPointM)geometry, transformation);
                case WKBType.LineStringM:
                    return CreateFromWKBLineStringM((WKBLineStringM)geometry, transformation);
                case WKBType.PolygonM:
                    return CreateFromWKBPolygonM((WKBPolygonM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPointM:
                    return CreateFromWKBMultiPointM((WKBMultiPointM)geometry, transformation);
                case WKBType.MultiLineStringM:
                    return CreateFromWKBMultiLineStringM((WKBMultiLineStringM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPolygonM:
                    return CreateFromWKBMultiPolygonM((WKBMultiPolygonM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.GeometryCollectionM:
                    break;
                case WKBType.CircularStringM:
                    break;
                case WKBType.CompoundCurveM:
                    break;
                case WKBType.CurvePolygonM:
                    break;
                case WKBType.MultiCurveM:
                    break;
                case WKBType.MultiSurfaceM:
                    break;
                case WKBType.CurveM:
                    break;
                case WKBType.SurfaceM:
                    break;
                case WKBType.PolyhedralSurfaceM:
                    break;
                case WKBType.TinM:
                    break;
                case WKBType.TriangleM:
                    break;

                // 3D with Measure types
                case WKBType.GeometryZM:
                    // ZM types follow the same pattern as the other three dimension groups.
                    break;
                case WKBType.PointZM:
                    return CreateFromWKBPointZM((WKBPointZM)geometry, transformation);
                case WKBType.LineStringZM:
                    return CreateFromWKBLineStringZM((WKBLineStringZM)geometry, transformation);
                case WKBType.PolygonZM:
                    return CreateFromWKBPolygonZM((WKBPolygonZM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPointZM:
                    return CreateFromWKBMultiPointZM((WKBMultiPointZM)geometry, transformation);
                case WKBType.MultiLineStringZM:
                    return CreateFromWKBMultiLineStringZM((WKBMultiLineStringZM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.MultiPolygonZM:
                    return CreateFromWKBMultiPolygonZM((WKBMultiPolygonZM)geometry, transformation, crsToPixel, simplificationSettings);
                case WKBType.GeometryCollectionZM:
                    break;
                case WKBType.CircularStringZM:
                    break;
                case WKBType.CompoundCurveZM:
                    break;
                case WKBType.CurvePolygonZM:
                    break;
                case WKBType.MultiCurveZM:
                    break;
                case WKBType.MultiSurfaceZM:
                    break;
                case WKBType.CurveZM:
                    break;
                case WKBType.SurfaceZM:
                    break;
                case WKBType.PolyhedralSurfaceZM:
                    break;
                case WKBType.TinZM:
                    break;
                case WKBType.TriangleZM:
                    break;
            }

            // Reached for every type that broke out of the switch and for any enum value with no
            // case at all.
            return new WebRenderableNullGeometry();
        }
        /// <summary>
        /// Classifies a geometry as Point, Line, Polygon or Null. Multi-types map to the same class
        /// as their single form, so MultiPointZ gives Point. The non-Null results fall on exactly
        /// the 24 types that Create builds, so the two switches must be kept in step when a type is
        /// added.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static FeatureType GetFeatureType(WKBGeometry geometry)
        {

            // A null geometry is classed Null, matching the empty object Create returns for it.
            if (geometry == null)
            {
                return FeatureType.Null;
            }

            // The dimension suffix does not affect the result: Polygon, PolygonZ, PolygonM and
            // PolygonZM all give FeatureType.Polygon.
            switch (geometry.Type)
            {
                // 2D types
                case WKBType.Geometry:
                    // The abstract Geometry tag has no concrete shape, so it is classed Null like
                    // the other types Create skips.
                    return FeatureType.Null;
                case WKBType.Point:
                    return FeatureType.Point;
                case WKBType.LineString:
                    return FeatureType.Line;
                case WKBType.Polygon:
                    return FeatureType.Polygon;
                case WKBType.MultiPoint:
                    // A multi-point is still a point feature; only the count of coordinates
                    // differs.
                    return FeatureType.Point;
                case WKBType.MultiLineString:
                    return FeatureType.Line;
                case WKBType.MultiPolygon:
                    return FeatureType.Polygon;
                case WKBType.GeometryCollection:
                    // Collections may mix shapes, so no single feature type is given.
                    return FeatureType.Null;
                case WKBType.CircularString:
                    return FeatureType.Null;
                case WKBType.CompoundCurve:
                    return FeatureType.Null;
                case WKBType.CurvePolygon:
                    return FeatureType.Null;
                case WKBType.MultiCurve:
                    return FeatureType.Null;
                case WKBType.MultiSurface:
                    return FeatureType.Null;
                case WKBType.Curve:
                    return FeatureType.Null;
                case WKBType.Surface:
                    return FeatureType.Null;
                case WKBType.PolyhedralSurface:
                    return FeatureType.Null;
                case WKBType.Tin:
                    return FeatureType.Null;
                case WKBType.Triangle:
                    return FeatureType.Null;

                // 3D types
                case WKBType.GeometryZ:
                    return FeatureType.Null;
                case WKBType.PointZ:
                    return FeatureType.Point;
                case WKBType.LineStringZ:
                    return FeatureType.Line;
                case WKBType.PolygonZ:
                    return FeatureType.Polygon;
                case WKBType.MultiPointZ:
                    return FeatureType.Point;
                case WKBType.MultiLineStringZ:
                    return FeatureType.Line;
                case WKBType.MultiPolygonZ:
                    return FeatureType.Polygon;
                case WKBType.GeometryCollectionZ:
                    return FeatureType.Null;
                case WKBType.CircularStringZ:
                    return FeatureType.Null;
                case WKBType.CompoundCurveZ:
                    return FeatureType.Null;
                case WKBType.CurvePolygonZ:
                    return FeatureType.Null;
                case WKBType.MultiCurveZ:
                    return FeatureType.Null;
                case WKBType.MultiSurfaceZ:
                    return FeatureType.Null;
                case WKBType.CurveZ:
                    return FeatureType.Null;
                case WKBType.SurfaceZ:
                    return FeatureType.Null;
                case WKBType.PolyhedralSurfaceZ:
                    return FeatureType.Null;
                case WKBType.TinZ:
                    return FeatureType.Null;
                case WKBType.TriangleZ:
                    return FeatureType.Null;

                // 2D with Measure types
                case WKBType.GeometryM:
                    return FeatureType.Null;
                case WKBType.PointM:
                    return FeatureType.Point;
                case WKBType.LineStringM:
                    return FeatureType.Line;
                case WKBType.PolygonM:
                    return FeatureType.Polygon;
                case WKBType.MultiPointM:
                    return FeatureType.Point;
                case WKBType.MultiLineStringM:
                    return FeatureType.Line;
                case WKBType.MultiPolygonM:
                    return FeatureType.Polygon;
                case WKBType.GeometryCollectionM:
                    return FeatureType.Null;
                case WKBType.CircularStringM:
                    return FeatureType.Null;
                case WKBType.CompoundCurveM:
                    return FeatureType.Null;
                case WKBType.CurvePolygonM:
                    return FeatureType.Null;
                case WKBType.MultiCurveM:
                    return FeatureType.Null;
                case WKBType.MultiSurfaceM:
                    return FeatureType.Null;
                case WKBType.CurveM:
                    return FeatureType.Null;
                case WKBType.SurfaceM:
                    return FeatureType.Null;
                case WKBType.PolyhedralSurfaceM:
                    return FeatureType.Null;
                case WKBType.TinM:
                    return FeatureType.Null;
                case WKBType.TriangleM:
                    return FeatureType.Null;

                // 3D with Measure types
                case WKBType.GeometryZM:
                    return FeatureType.Null;
                case WKBType.PointZM:
                    return FeatureType.Point;
                case WKBType.LineStringZM:
                    return FeatureType.Line;
                case WKBType.PolygonZM:
                    return FeatureType.Polygon;
                case WKBType.MultiPointZM:
                    return FeatureType.Point;
                case WKBType.MultiLineStringZM:
                    return FeatureType.Line;
                case WKBType.MultiPolygonZM:
                    return FeatureType.Polygon;
                case WKBType.GeometryCollectionZM:
                    return FeatureType.Null;
                case WKBType.CircularStringZM:
                    return FeatureType.Null;
                case WKBType.CompoundCurveZM:
                    return FeatureType.Null;
                case WKBType.CurvePolygonZM:
                    return FeatureType.Null;
                case WKBType.MultiCurveZM:
                    return FeatureType.Null;
                case WKBType.MultiSurfaceZM:
                    return FeatureType.Null;
                case WKBType.CurveZM:
                    return FeatureType.Null;
                case WKBType.SurfaceZM:
                    return FeatureType.Null;
                case WKBType.PolyhedralSurfaceZM:
                    return FeatureType.Null;
                case WKBType.TinZM:
                    return FeatureType.Null;
                case WKBType.TriangleZM:
                    return FeatureType.Null;
            }
            // Fallback for enum values not listed above, which also map to Null.
            return FeatureType.Null;
        }
        #endregion
        #region WKBGeometryM To GeometryCollection

        /// <summary>
        /// Flattens every ring of every polygon into one list, in polygon order and ring order
        /// within each polygon. Two polygons with one and two rings yield three arrays, with
        /// nothing marking where the first polygon ends.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPolygonZM(WKBMultiPolygonZM multiPolygon, CrsTransformation transformation, Matrix2D crsToPixel, GeometrySimplificationSettings simplificationSettings)
        {
            // Accumulates the transformed ring arrays that are handed to the polygon renderable.
            List<PointD[]> rings = new List<PointD[]>();
            foreach (var polygon in multiPolygon.Polygons)
            {
                foreach (var ring in polygon.Rings)
                {
                    PointD[] ringPoints;
                    // Select plus ToArray builds a fresh array of the ring's PointD values, so the
                    // array passed to TryTransform is owned by this call.
                    if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                    {
                        // A single failing ring aborts the whole multi-polygon; rings already
                        // transformed are discarded with the list.
                        return null;
                    }

                    rings.Add(ringPoints);
                }
            }

            // The bounding box is projected from the source box with the same transformation
            // rather than recomputed from the transformed rings.
            return new WebRenderablePolygonGeometry(rings, crsToPixel, multiPolygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Builds one polyline part per line string, keeping the parts in the order they appear in
        /// the multi-line string.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiLineStringZM(WKBMultiLineStringZM multiLineString, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            // Each entry is one separate line string, so parts are not joined end to end.
            List<PointD[]> lines = new List<PointD[]>();
            foreach (var lineString in multiLineString.Lines)
            {
                PointD[] points;
                // Each line string is copied and transformed on its own, so one call is made per
                // part.
                if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
                {
                    // Any part failing returns null for the whole multi-line string.
                    return null;
                }

                lines.Add(points);
            }

            // This overload takes the pixel matrix and simplification settings, unlike the single
            // line-string form further down.
            return new WebRenderablePolyLineGeometry(lines, crsToGdiMatrix, multiLineString.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Transforms points one at a time, so a multi-point of four points makes four TryTransform
        /// calls, each with a one-element array.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPointZM(WKBMultiPointZM multiPoint, CrsTransformation transformation)
        {
            // The output array is sized from the input up front and filled by index, keeping point
            // order.
            PointD[] points = new PointD[multiPoint.Points.Length];
            for (int i = 0; i < multiPoint.Points.Length; i++)
            {
                PointD[] transformedPoint;
                // The point is wrapped in a new one-element array, which TryTransform returns as
                // its output.
                if (!TryTransform(transformation, new PointD[] { multiPoint.Points[i].Point.PointD }, out transformedPoint))
                {
                    // Stops at the first point that fails; later points are not tried.
                    return null;
                }
                // Index 0 is the only element of the one-point array built above.
                points[i] = transformedPoint[0];
            }

            // The multi-point renderable gets a projected bounding box; the single-point form does
            // not.
            return new WebRenderableMultiPointGeometry(points, multiPoint.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Keeps the rings of one polygon in source order, each as its own transformed array.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPolygonZM(WKBPolygonZM polygon, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            // All rings of the polygon go into one list, in the same order as polygon.Rings.
            List<PointD[]> rings = new List<PointD[]>();
            foreach (var ring in polygon.Rings)
            {
                PointD[] ringPoints;
                // Each ring is copied to a new array before it is transformed.
                if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                {
                    return null;
                }

                rings.Add(ringPoints);
            }

            // The ring list, pixel matrix, projected box and settings are passed together to build
            // the polygon renderable.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, polygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// A single line string is built without the pixel matrix or simplification settings, using
        /// the two-argument polyline constructor.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBLineStringZM(WKBLineStringZM lineString, CrsTransformation transformation)
        {

            PointD[] points;
            // All vertices are transformed in one call; a failure on that call fails the whole
            // line.
            if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
            {
                return null;
            }

            // Only the transformed points and the projected bounding box are passed on.
            return new WebRenderablePolyLineGeometry(points, lineString.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Single points transform one coordinate and produce a one-point multi-point renderable.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPointZM(WKBPointZM point, CrsTransformation transformation)
        {

            PointD[] points;
            // Any failure of that single transform yields null.
            if (!TryTransform(transformation, new PointD[] { point.Point.PointD }, out points))
            {
                return null;
            }

            // The single-point constructor is used, so no bounding box is passed.
            return new WebRenderableMultiPointGeometry(points[0]);
        }

        /// <summary>
        /// Same flattening as the ZM multi-polygon: every ring of every polygon ends up in one
        /// list.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPolygonM(WKBMultiPolygonM multiPolygon, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {
            List<PointD[]> rings = new List<PointD[]>();
            foreach (var polygon in multiPolygon.Polygons)
            {
                foreach (var ring in polygon.Rings)
                {
                    PointD[] ringPoints;
                    // The M coordinate is dropped here, since only PointD is taken from each
                    // point.
                    if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                    {
                        // The first ring that fails aborts the whole multi-polygon.
                        return null;
                    }

                    rings.Add(ringPoints);
                }
            }

            // The projected source bounding box travels with the flattened rings.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, multiPolygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// One polyline part is built per line string, with parts kept in source order.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiLineStringM(WKBMultiLineStringM multiLineString, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> lines = new List<PointD[]>();
            foreach (var lineString in multiLineString.Lines)
            {
                PointD[] points;
                if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
                {
                    // Any part that fails to transform discards the whole multi-line string.
                    return null;
                }

                lines.Add(points);
            }

            // The matrix and settings are passed through unchanged to the polyline constructor.
            return new WebRenderablePolyLineGeometry(lines, crsToGdiMatrix, multiLineString.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Like the ZM version, points are transformed one by one into an array sized from the
        /// input.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPointM(WKBMultiPointM multiPoint, CrsTransformation transformation)
        {
            PointD[] points = new PointD[multiPoint.Points.Length];
            for (int i = 0; i < multiPoint.Points.Length; i++)
            {
                PointD[] transformedPoint;
                // Each point gets its own one-element array and its own transform call.
                if (!TryTransform(transformation, new PointD[] { multiPoint.Points[i].Point.PointD }, out transformedPoint))
                {
                    return null;
                }
                points[i] = transformedPoint[0];
            }

            // The result carries the transformed points and a projected bounding box.
            return new WebRenderableMultiPointGeometry(points, multiPoint.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Rings are transformed one by one and collected in source order.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPolygonM(WKBPolygonM polygon, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> rings = new List<PointD[]>();
            foreach (var ring in polygon.Rings)
            {
                PointD[] ringPoints;
                // Each ring is copied into a fresh array before it is transformed.
                if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                {
                    return null;
                }

                rings.Add(ringPoints);
            }

            // Same construction as the other polygon builders.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, polygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Single line string: one transform call for all vertices, no matrix and no
        /// simplification.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBLineStringM(WKBLineStringM lineString, CrsTransformation transformation)
        {

            PointD[] points;
            if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
            {
                return null;
            }

            // The result holds the transformed vertices and the projected bounding box.
            return new WebRenderablePolyLineGeometry(points, lineString.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Single M point, handled like the other single-point builders.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPointM(WKBPointM point, CrsTransformation transformation)
        {

            PointD[] points;
            if (!TryTransform(transformation, new PointD[] { point.Point.PointD }, out points))
            {
                return null;
            }

            // Index 0 is the only transformed point.
            return new WebRenderableMultiPointGeometry(points[0]);
        }
        #endregion
        #region WKBGeometryZ To GeometryCollection

        /// <summary>
        /// Flattens all rings of all polygons into one list, exactly as the M and ZM variants do.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPolygonZ(WKBMultiPolygonZ multiPolygon, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {
            List<PointD[]> rings = new List<PointD[]>();
            foreach (var polygon in multiPolygon.Polygons)
            {
                foreach (var ring in polygon.Rings)
                {
                    PointD[] ringPoints;
                    // The Z value is not carried over; only the PointD of each point is
                    // transformed.
                    if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                    {
                        // A failing ring gives null for the whole geometry.
                        return null;
                    }

                    rings.Add(ringPoints);
                }
            }

            // The bounding box is projected from the source box, not computed from the rings.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, multiPolygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// One polyline part per line string, each transformed separately.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiLineStringZ(WKBMultiLineStringZ multiLineString, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> lines = new List<PointD[]>();
            foreach (var lineString in multiLineString.Lines)
            {
                PointD[] points;
                if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
                {
                    // Any part that fails yields null for the whole multi-line string.
                    return null;
                }

                lines.Add(points);
            }

            // The pixel matrix and settings go to the polyline renderable unchanged.
            return new WebRenderablePolyLineGeometry(lines, crsToGdiMatrix, multiLineString.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Unlike the M and ZM variants, all points are gathered into one array and transformed in
        /// a single call.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPointZ(WKBMultiPointZ multiPoint, CrsTransformation transformation)
        {
            PointD[] points;
            // Each multi-point member wraps a point, so the coordinate is reached through
            // p.Point.PointD.
            if (!TryTransform(transformation, multiPoint.Points.Select(p => { return p.Point.PointD; }).ToArray(), out points))
            {
                // One failure anywhere in the batch fails the whole multi-point.
                return null;
            }

            // The transformed array is used as-is for the renderable, together with the projected
            // box.
            return new WebRenderableMultiPointGeometry(points, multiPoint.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Rings are transformed one per call and collected in source order.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPolygonZ(Matrix2D crsToGdiMatrix, WKBPolygonZ polygon, CrsTransformation transformation, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> rings = new List<PointD[]>();
            foreach (var ring in polygon.Rings)
            {
                PointD[] ringPoints;
                // Each ring is copied to a fresh array before it is transformed.
                if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                {
                    return null;
                }

                rings.Add(ringPoints);
            }

            // Same polygon construction as the other dimension variants.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, polygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// Single Z line string; vertices are transformed in one call.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBLineStringZ(WKBLineStringZ lineString, CrsTransformation transformation)
        {

            // This array is replaced by the out argument of TryTransform, which is the array built
            // on the next line.
            PointD[] points = new PointD[lineString.Points.Length];
            // points receives the array built by Select and ToArray, so its length equals the
            // vertex count.
            if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
            {
                return null;
            }

            // Built without a pixel matrix or simplification settings, like the other single line
            // strings.
            return new WebRenderablePolyLineGeometry(points, lineString.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// Single Z point; the Z value is dropped and only PointD is transformed.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPointZ(WKBPointZ point, CrsTransformation transformation)
        {

            PointD[] points;
            if (!TryTransform(transformation, new PointD[] { point.Point.PointD }, out points))
            {
                return null;
            }

            // Only the single-point constructor is used, so there is no bounding box.
            return new WebRenderableMultiPointGeometry(points[0]);
        }
        #endregion
        #region WKBGeometryD To GeometryCollection

        /// <summary>
        /// 2D multi-polygon: rings of all polygons are flattened into one list in source order.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPolygon(WKBMultiPolygon multiPolygon, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplicatSettings)
        {
            List<PointD[]> rings = new List<PointD[]>();
            foreach (var polygon in multiPolygon.Polygons)
            {
                foreach (var ring in polygon.Rings)
                {
                    PointD[] ringPoints;
                    // Each ring is copied into its own array and transformed by itself.
                    if (!TryTransform(transformation, ring.Points.Select(p => { return p.PointD; }).ToArray(), out ringPoints))
                    {
                        // One failing ring makes the whole multi-polygon null.
                        return null;
                    }

                    rings.Add(ringPoints);
                }
            }

            // The settings argument is passed through to the polygon renderable like the others.
            return new WebRenderablePolygonGeometry(rings, crsToGdiMatrix, multiPolygon.BoundingBox.ToProjectedRectangle(transformation), simplicatSettings);
        }

        /// <summary>
        /// 2D multi-line string; each line string becomes one polyline part.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiLineString(WKBMultiLineString multiLineString, CrsTransformation transformation, Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> lines = new List<PointD[]>();
            foreach (var lineString in multiLineString.Lines)
            {
                PointD[] points;
                if (!TryTransform(transformation, lineString.Points.Select(p => { return p.PointD; }).ToArray(), out points))
                {
                    // A failure in any part makes the whole multi-line string null.
                    return null;
                }

                lines.Add(points);
            }

            // The pixel matrix and simplification settings are passed on with the parts.
            return new WebRenderablePolyLineGeometry(lines, crsToGdiMatrix, multiLineString.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// 2D multi-point, transformed as one batch just like the Z variant.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBMultiPoint(WKBMultiPoint multiPoint, CrsTransformation transformation)
        {

            PointD[] points;
            // All member points are gathered into one new array for a single transform call.
            if (!TryTransform(transformation, multiPoint.Points.Select(p => { return p.Point.PointD; }).ToArray(), out points))
            {
                return null;
            }

            // The resulting points go to the renderable with the projected bounding box.
            return new WebRenderableMultiPointGeometry(points, multiPoint.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// 2D polygon: each ring is transformed on its own and kept in source order.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPolygon(WKBPolygon polygon, CrsTransformation transformation, Matrix2D crsToPixel, GeometrySimplificationSettings simplificationSettings)
        {

            List<PointD[]> rings = new List<PointD[]>();
            foreach (var ring in polygon.Rings)
            {
                PointD[] ringPoints;
                // A fresh array per ring is built before each transform call.
                if (!TryTransform(transformation, ring.Points.Select(x => { return x.PointD; }).ToArray(), out ringPoints))
                {
                    return null;
                }

                rings.Add(ringPoints);
            }

            // The polygon renderable receives the rings, the pixel matrix, the projected box and
            // the settings.
            return new WebRenderablePolygonGeometry(rings, crsToPixel, polygon.BoundingBox.ToProjectedRectangle(transformation), simplificationSettings);
        }

        /// <summary>
        /// 2D line string; no matrix and no simplification, as with the other single line strings.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBLineString(WKBLineString lineString, CrsTransformation transformation)
        {

            PointD[] points;
            if (!TryTransform(transformation, lineString.Points.Select(x => { return x.PointD; }).ToArray(), out points))
            {
                return null;
            }

            // Only the transformed points and the projected box are passed.
            return new WebRenderablePolyLineGeometry(points, lineString.BoundingBox.ToProjectedRectangle(transformation));
        }

        /// <summary>
        /// 2D point; the one transformed coordinate becomes a single-point renderable.
        /// </summary>
        private static WebRenderableGeometry CreateFromWKBPoint(WKBPoint point, CrsTransformation transformation)
        {

            PointD[] points;
            if (!TryTransform(transformation, new PointD[] { point.Point.PointD }, out points))
            {
                return null;
            }

            // Index 0 is the single transformed coordinate.
            return new WebRenderableMultiPointGeometry(points[0]);
        }
        #endregion


        #region Private Helper Methods

        /// <summary>
        /// Returns in pointsOut the same array object it was given, so whatever the transformation
        /// call does to that array is what callers receive; that is why every caller passes a
        /// freshly built array. The return value is the transformation's own success flag.
        /// </summary>
        private static bool TryTransform(CrsTransformation transformation, PointD[] pointsToTransform, out PointD[] pointsOut)
        {
            // With no transformation the coordinates are treated as already in the target system
            // and passed through unchanged with success.
            if (transformation == null)
            {
                pointsOut = pointsToTransform;
                return true;
            }

            // The result of this call decides whether the caller keeps the geometry or returns
            // null.
            bool transformSuccessfull = transformation.TryTransform(pointsToTransform, true);
            // The output is assigned even on failure, so pointsOut is never left unset; callers
            // ignore it when false is returned.
            pointsOut = pointsToTransform;
            return transformSuccessfull;
        }
        #endregion
    }
}
