namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces
{
    /// <summary>
    /// Represent a shape. Has a type and coordinates and an optional bounding box (of type <see cref="double"/>[]).
    /// See: http://geojson.org/geojson-spec.html#geometry-objects
    /// </summary>
    /// <typeparam name="TCoordinates">Coordinate type, different for each geometry type.
    /// E.g. for Polygon it will be double[][][], for Point it will be double[].</typeparam>
    internal interface IGeoJsonGeometryObject<out TCoordinates> : IGeoJsonObject
    {
        /// <summary>
        /// Coordinates of a geometry.
        /// </summary>
        TCoordinates Coordinates { get; }
    }
}
