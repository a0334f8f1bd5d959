/*
 * String constants for the member names of GeoJSON objects, such as the "type" and "coordinates"
 * members that GeoJsonConverter looks up.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model
{
    internal class GeoJsonText
    {
        public const string BoundingBox = "bbox";
        public const string Coordinates = "coordinates";
        public const string Features = "features";
        public const string Geometry = "geometry";
        public const string Geometries = "geometries";
        public const string Id = "id";
        public const string Properties = "properties";
        public const string Type = "type";
    }
}
