/*
 * Geometry type codes from the Well-Known Binary format. They are held as uint to match the 32-bit
 * type field that follows the byte-order marker in each WKB geometry. Codes under 1000 are plain
 * 2D types, and the Z, M and ZM variants add 1000, 2000 and 3000. Any code therefore splits into a
 * dimension group, value / 1000, and a base type, value % 1000.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    /// <summary>
    /// Geometry type in Well-Known Binary format
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum WKBType : uint
    {
        /// <summary>
        /// Base 2D types, 0 through 17. Geometry, 0, is also the default value of the enum, so an
        /// unset field reads as the generic Geometry type.
        /// </summary>
        Geometry = 0,
        Point = 1,
        LineString = 2,
        Polygon = 3,
        MultiPoint = 4,
        MultiLineString = 5,
        MultiPolygon = 6,
        GeometryCollection = 7,
        CircularString = 8,
        CompoundCurve = 9,
        CurvePolygon = 10,
        MultiCurve = 11,
        MultiSurface = 12,
        Curve = 13,
        Surface = 14,
        PolyhedralSurface = 15,
        Tin = 16,
        Triangle = 17,

        /// <summary>
        /// Z variants carry a third coordinate per point; for example, PointZ is 1 + 1000 = 1001.
        /// </summary>
        GeometryZ = Geometry + 1000,
        PointZ = Point + 1000,
        LineStringZ = LineString + 1000,
        PolygonZ = Polygon + 1000,
        MultiPointZ = MultiPoint + 1000,
        MultiLineStringZ = MultiLineString + 1000,
        MultiPolygonZ = MultiPolygon + 1000,
        GeometryCollectionZ = GeometryCollection + 1000,
        CircularStringZ = CircularString + 1000,
        CompoundCurveZ = CompoundCurve + 1000,
        CurvePolygonZ = CurvePolygon + 1000,
        MultiCurveZ = MultiCurve + 1000,
        MultiSurfaceZ = MultiSurface + 1000,
        CurveZ = Curve + 1000,
        SurfaceZ = Surface + 1000,
        PolyhedralSurfaceZ = PolyhedralSurface + 1000,
        TinZ = Tin + 1000,
        TriangleZ = Triangle + 1000,

        /// <summary>
        /// M variants carry a measure value instead of Z; MultiPolygonM is 6 + 2000 = 2006.
        /// </summary>
        GeometryM = Geometry + 2000,
        PointM = Point + 2000,
        LineStringM = LineString + 2000,
        PolygonM = Polygon + 2000,
        MultiPointM = MultiPoint + 2000,
        MultiLineStringM = MultiLineString + 2000,
        MultiPolygonM = MultiPolygon + 2000,
        GeometryCollectionM = GeometryCollection + 2000,
        CircularStringM = CircularString + 2000,
        CompoundCurveM = CompoundCurve + 2000,
        CurvePolygonM = CurvePolygon + 2000,
        MultiCurveM = MultiCurve + 2000,
        MultiSurfaceM = MultiSurface + 2000,
        CurveM = Curve + 2000,
        SurfaceM = Surface + 2000,
        PolyhedralSurfaceM = PolyhedralSurface + 2000,
        TinM = Tin + 2000,
        TriangleM = Triangle + 2000,

        /// <summary>
        /// ZM variants carry both. PolygonZM is 3 + 3000 = 3003, which splits into group 3 and base
        /// 3, Polygon.
        /// </summary>
        GeometryZM = Geometry + 3000,
        PointZM = Point + 3000,
        LineStringZM = LineString + 3000,
        PolygonZM = Polygon + 3000,
        MultiPointZM = MultiPoint + 3000,
        MultiLineStringZM = MultiLineString + 3000,
        MultiPolygonZM = MultiPolygon + 3000,
        GeometryCollectionZM = GeometryCollection + 3000,
        CircularStringZM = CircularString + 3000,
        CompoundCurveZM = CompoundCurve + 3000,
        CurvePolygonZM = CurvePolygon + 3000,
        MultiCurveZM = MultiCurve + 3000,
        MultiSurfaceZM = MultiSurface + 3000,
        CurveZM = Curve + 3000,
        SurfaceZM = Surface + 3000,
        PolyhedralSurfaceZM = PolyhedralSurface + 3000,
        TinZM = Tin + 3000,
        TriangleZM = Triangle + 3000
    }
}
