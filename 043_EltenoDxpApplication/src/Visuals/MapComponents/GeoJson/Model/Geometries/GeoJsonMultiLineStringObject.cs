/*
 * Models a GeoJSON MultiLineString as a list of LineGeometry objects, one per line, with the type
 * fixed to MultiLineString.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonMultiLineStringObject : GeoJsonObject, IGeoJsonGeometryObject<IList<LineGeometry>>
    {
        public override GeoJsonType Type => GeoJsonType.MultiLineString;

        /// <summary>
        /// Read by the MultiLineString converter when this type is deserialized directly;
        /// Required.Always makes a missing member throw.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonMultiLineStringCoordinatesConverter))]
        public IList<LineGeometry> Coordinates { get; }

        public GeoJsonMultiLineStringObject(IList<LineGeometry> coordinates)
        {
            // Null is rejected, but an empty list is accepted.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
