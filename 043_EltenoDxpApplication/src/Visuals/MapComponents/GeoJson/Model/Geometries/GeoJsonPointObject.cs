/*
 * Models a GeoJSON Point as one position object, not the number pair that the line forms use.
 */
using System;

using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonPointObject : GeoJsonObject, IGeoJsonGeometryObject<IGeoJsonPosition>
    {
        public override GeoJsonType Type => GeoJsonType.Point;

        /// <summary>
        /// Read by the Point converter on direct deserialization, and a missing member throws.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonPointCoordinatesConverter))]
        public IGeoJsonPosition Coordinates { get; }

        public GeoJsonPointObject(IGeoJsonPosition coordinates)
        {
            // Null is rejected, so every point has a position.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
