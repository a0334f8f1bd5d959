/*
 * Models a GeoJSON MultiPoint as a sequence of PointGeometry objects, with the type fixed to
 * MultiPoint.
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

    internal class GeoJsonMultiPointObject : GeoJsonObject, IGeoJsonGeometryObject<IEnumerable<PointGeometry>>
    {
        public override GeoJsonType Type => GeoJsonType.MultiPoint;

        /// <summary>
        /// Read by the MultiPoint converter when this type is deserialized directly, which yields a
        /// list rather than a lazy sequence. A missing member throws.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonMultiPointCoordinatesConverter))]
        public IEnumerable<PointGeometry> Coordinates { get; }

        public GeoJsonMultiPointObject(IEnumerable<PointGeometry> coordinates)
        {
            // Null is rejected, and the sequence is stored as given.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
