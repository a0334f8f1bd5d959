/*
 * Reads MultiPoint coordinates, an array of positions, into PointGeometry objects. The static
 * method serves both ReadJson and the GeoJSON geometry converter.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
    internal class GeoJsonMultiPointCoordinatesConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ConvertGeoJsonMultiPointCoordinates(JArray.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        internal static IEnumerable<PointGeometry> ConvertGeoJsonMultiPointCoordinates(JToken coordinates)
        {
            // Each position is parsed by the Point converter and rebuilt as a PointGeometry with
            // longitude first, dropping altitude. ToList builds the points at once, so the result
            // is not a lazy query over the JSON tokens.
            return coordinates.Select(GeoJsonPointCoordinatesConverter.ConvertGeoJsonPosition).Select(position => new PointGeometry(position.Longitude, position.Latitude)).ToList();
        }
    }
}
