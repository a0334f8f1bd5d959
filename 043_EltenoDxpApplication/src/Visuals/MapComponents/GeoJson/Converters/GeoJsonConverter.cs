/*
 * Turns a GeoJSON geometry, or a JSON array of geometries, into the matching geometry object, and
 * it only reads. ReadJson records the serializer and loads the current token. ReadGeoJson then
 * checks the type member and requires coordinates for every type except GeometryCollection. It
 * hands the coordinates array to the static Convert method of the matching per-type coordinate
 * converter. A GeometryCollection is rebuilt with ToObject, and its geometries property points
 * back at this converter, so nested collections recurse through the array branch.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
    internal class GeoJsonConverter : JsonConverter
    {
        /// <summary>
        /// Set on each ReadJson call and read by ReadGeoJson, so ReadGeoJson only works after
        /// ReadJson has run on this instance.
        /// </summary>
        private JsonSerializer serializer = null;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            this.serializer = serializer;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = JObject.Load(reader);
                    return ReadGeoJson(obj);
                case JsonToken.StartArray:
                    var array = JArray.Load(reader);
                    // Each element is loaded as a JObject, so every array item must itself be a
                    // JSON object. The result is a List of geometry objects, which is the shape
                    // the geometries property of a collection expects.
                    return array.Select(token => (IGeoJsonGeometryObject<object>)ReadGeoJson(JObject.Load(token.CreateReader()))).ToList();
                // A null token yields null, which is how a feature with a null geometry member is
                // read.
                case JsonToken.Null:
                    return null;
                default:
                    throw new JsonReaderException("expected null, object or array token but received " + reader.TokenType);
            }
        }

        private object ReadGeoJson(JObject value)
        {
            if (!value.TryGetValue("type", StringComparison.OrdinalIgnoreCase, out var typeToken))
                throw new JsonReaderException("json must contain a \"type\" property");

            // Matching ignores case, so "point" and "POINT" both give Point. A name that parses
            // but has no geometry case below, such as Feature, reaches the default branch.
            if (!Enum.TryParse<GeoJsonType>(typeToken.Value<string>(), true, out var type))
                throw new JsonReaderException("type must be a valid geojson geometry object type");

            JToken coordinates = null;
            if (type != GeoJsonType.GeometryCollection && !value.TryGetValue("coordinates", StringComparison.OrdinalIgnoreCase, out coordinates))
                throw new JsonReaderException("json must contain a \"coordinates\" property");

            // Null for GeometryCollection, whose branch reads the whole object instead.
            var geoReader = coordinates?.CreateReader();

            switch (type)
            {
                case GeoJsonType.Point:
                    return new GeoJsonPointObject(GeoJsonPointCoordinatesConverter.ConvertGeoJsonPosition(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.MultiPoint:
                    return new GeoJsonMultiPointObject(GeoJsonMultiPointCoordinatesConverter.ConvertGeoJsonMultiPointCoordinates(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.LineString:
                    return new GeoJsonLineStringObject(GeoJsonLineStringCoordinatesConverter.ConvertGeoJsonLineStringCoordinates(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.MultiLineString:
                    return new GeoJsonMultiLineStringObject(GeoJsonMultiLineStringCoordinatesConverter.ConvertGeoJsonMultiLineStringCoordinates(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.Polygon:
                    return new GeoJsonPolygonObject(GeoJsonPolygonCoordinatesConverter.ConvertGeoJsonPolygonCoordinates(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.MultiPolygon:
                    return new GeoJsonMultiPolygonObject(GeoJsonMultiPolygonCoordinatesConverter.ConvertGeoJsonMultiPolygonCoordinates(serializer.Deserialize<JArray>(geoReader)));
                case GeoJsonType.GeometryCollection:
                    return value.ToObject<GeoJsonGeometryCollectionObject>();
                default:
                    throw new NotSupportedException("Feature and FeatureCollection types are Feature objects and not Geometry objects");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing is not supported, so serializing a property that carries this converter
            // throws.
            throw new NotSupportedException();
        }
        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }
    }
}
