/*
 * Reads a GeoJSON Polygon coordinates array into a list of rings, each turned into a
 * coordinate-pair array by the line-string converter; GeoJSON puts the exterior ring first and
 * holes after, and the list keeps that order. Writing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
	internal class GeoJsonPolygonCoordinatesConverter : JsonConverter
	{
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ConvertGeoJsonPolygonCoordinates(JArray.Load(reader));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			throw new NotSupportedException();
		}

		internal static List<Pair<double, double>[]> ConvertGeoJsonPolygonCoordinates(JToken coordinates)
		{
			return coordinates.Select(GeoJsonLineStringCoordinatesConverter.ConvertGeoJsonLineStringCoordinates).ToList();
		}
	}
}
