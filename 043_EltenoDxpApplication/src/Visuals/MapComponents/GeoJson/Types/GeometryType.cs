/*
 * The seven GeoJSON geometry kinds. Their numbers sit 2 below the same names in GeoJsonType, so a
 * cast between the two types does not keep the name.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types
{
    /// <summary>
    /// GeoJson geometry types.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum GeometryType
    {
        Point, MultiPoint, LineString, MultiLineString, Polygon, MultiPolygon, GeometryCollection
    }
}
