/*
 * Reads a LineString coordinates array into an array of number pairs, one per position. The static
 * method is also called directly by the GeoJSON geometry converter and by the MultiLineString
 * converter.
 */
using Elteno.Dxp.Internal.Utilities.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
    internal class GeoJsonLineStringCoordinatesConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ConvertGeoJsonLineStringCoordinates(JArray.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        internal static Pair<double, double>[] ConvertGeoJsonLineStringCoordinates(JToken coordinates)
        {
            List<Pair<double, double>> positions = new List<Pair<double, double>>();

            foreach (var token in coordinates)
            {
                var position = GeoJsonPointCoordinatesConverter.ConvertGeoJsonPosition(token);
                // Each pair is stored longitude first, then latitude, and any altitude is dropped.
                // Two positions give a two-element array, and an empty input gives an empty array.
                positions.Add(new Pair<double, double>(position.Longitude, position.Latitude));
            }

            return positions.ToArray();
        }
    }
}
