namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData
{
    using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

    /// <summary>
    /// Supported geometry types.
    /// </summary>
    internal enum GeometryType
    {
        /// <summary>
        /// Geometry.
        /// </summary>
        Geometry = 0,
        
        /// <summary>
        /// Point.
        /// </summary>
        Point = 1,

        /// <summary>
        /// Line string.
        /// </summary>
        LineString = 2,

        /// <summary>
        /// Polygon.
        /// </summary>
        Polygon = 3,
        
        /// <summary>
        /// Multi point.
        /// </summary>
        MultiPoint = 4,
        
        /// <summary>
        /// Multi Line string.
        /// </summary>
        MultiLineString = 5,
        
        /// <summary>
        /// MultiPolygon.
        /// </summary>
        MultiPolygon = 6,

        /// <summary>
        /// Geometry collection.
        /// </summary>
        GeometryCollection = 7,

        /// <summary>
        /// Circular string.
        /// </summary>
        CircularString = 8,

        /// <summary>
        /// Compound Curve.
        /// </summary>
        CompoundCurve = 9,

        /// <summary>
        /// Curve Polygon.
        /// </summary>
        CurvePolygon = 10,

        /// <summary>
        /// Multi Curve.
        /// </summary>
        MultiCurve = 11,

        /// <summary>
        /// Multi Surface.
        /// </summary>
        MultiSurface = 12,

        /// <summary>
        /// Curve.
        /// </summary>
        Curve = 13,

        /// <summary>
        /// Surface.
        /// </summary>
        [UsedImplicitly]
        Surface = 14,
        
        /// <summary>
        /// Polyhedral surface.
        /// </summary>
        PolyhedralSurface = 15,

        /// <summary>
        /// TIN.
        /// </summary>
        Tin = 16,

        /// <summary>
        /// Triangle.
        /// </summary>
        Triangle = 17
    }
}
