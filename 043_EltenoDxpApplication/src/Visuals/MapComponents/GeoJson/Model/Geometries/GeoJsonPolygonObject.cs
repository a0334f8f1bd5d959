/*
 * Models a GeoJSON Polygon as a list of rings, each an array of number pairs, with the type fixed
 * to Polygon.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonPolygonObject : GeoJsonObject, IGeoJsonGeometryObject<List<Pair<double, double>[]>>
    {
        public override GeoJsonType Type => GeoJsonType.Polygon;

        /// <summary>
        /// Read by the Polygon converter on direct deserialization. GeoJsonConverter reaches the
        /// same conversion through that converter's static method.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonPolygonCoordinatesConverter))]
        public List<Pair<double, double>[]> Coordinates { get; }

        public GeoJsonPolygonObject(List<Pair<double, double>[]> coordinates)
        {
            // Null is rejected, but an empty ring list is accepted.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
