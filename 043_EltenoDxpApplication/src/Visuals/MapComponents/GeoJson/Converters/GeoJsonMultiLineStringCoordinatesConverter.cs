/*
 * Reads MultiLineString coordinates, an array of LineString coordinate arrays, into a list of
 * LineGeometry objects. It hands each inner array to the LineString converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
    internal class GeoJsonMultiLineStringCoordinatesConverter : JsonConverter
    {
        /// <summary>
        /// Loads the current token as an array, so a non-array token fails here.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ConvertGeoJsonMultiLineStringCoordinates(JArray.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }
        internal static IList<LineGeometry> ConvertGeoJsonMultiLineStringCoordinates(JToken coordinates)
        {
            var positions = new List<LineGeometry>();

            // Builds one LineGeometry per inner array, in input order. For example,
            // [[p1,p2],[p3,p4,p5]] yields two lines of two and three pairs, and an empty outer
            // array yields an empty list.
            foreach (var token in coordinates)
            {
                Pair<double, double>[] _positions = GeoJsonLineStringCoordinatesConverter.ConvertGeoJsonLineStringCoordinates(token);
                positions.Add(new LineGeometry(_positions));
            }

            return positions;
        }
    }
}
