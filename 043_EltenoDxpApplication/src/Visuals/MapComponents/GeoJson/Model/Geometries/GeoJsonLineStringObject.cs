/*
 * Models a GeoJSON LineString as an array of number pairs, longitude first, with the type fixed to
 * LineString.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;

using System;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonLineStringObject : GeoJsonObject, IGeoJsonGeometryObject<Pair<double, double>[]>
    {
        public override GeoJsonType Type => GeoJsonType.LineString;

        /// <summary>
        /// These attributes apply only when this type is deserialized directly, and then a missing
        /// member throws. GeoJsonConverter builds the object with the constructor instead.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonLineStringCoordinatesConverter))]
        public Pair<double, double>[] Coordinates { get; }

        public GeoJsonLineStringObject(Pair<double, double>[] coordinates)
        {
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
