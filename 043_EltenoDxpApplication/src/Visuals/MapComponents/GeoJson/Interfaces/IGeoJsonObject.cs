using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces
{
    /// <summary>
    /// Represents any GeoJson object - has a type and an optional bounding box.
    /// </summary>
    internal interface IGeoJsonObject
    {
        /// <summary>
        /// Geometry, FeatureCollection or Feature.
        /// </summary>
        GeoJsonType Type { get; }

        /// <summary>
        /// Bounding box of a object stored as array of map coordinates (<see cref="double"/>[]).
        /// </summary>
        double[] BoundingBox { get; set; }
    }
}
