/*
 * Lists Feature and FeatureCollection ahead of the seven GeoJSON geometry kinds, so Point is 2
 * here but 0 in GeometryType.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types
{
    /// <summary>
    /// GeoJson object types.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum GeoJsonType
    {
        Feature, FeatureCollection, Point, MultiPoint, LineString, MultiLineString, Polygon, MultiPolygon, GeometryCollection
    }
}
