/*
 * Reads a GeoJSON MultiPolygon coordinates array into one list of rings per polygon, each ring an
 * array of coordinate pairs built by the line-string converter. Only reading works: WriteJson and
 * CanConvert throw, so the converter fits only where Newtonsoft does not consult CanConvert, such
 * as a JsonConverter attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
	internal class GeoJsonMultiPolygonCoordinatesConverter : JsonConverter
	{
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ConvertGeoJsonMultiPolygonCoordinates(JArray.Load(reader));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			throw new NotSupportedException();
		}

		internal static IList<List<Pair<double, double>[]>> ConvertGeoJsonMultiPolygonCoordinates(JToken coordinates)
		{
			List<Pair<double, double>[]>[] polygons = new List<Pair<double, double>[]>[coordinates.Count()];
			foreach (var polygonCoordinates in coordinates)
			{
				var polygon = polygonCoordinates.Select(GeoJsonLineStringCoordinatesConverter.ConvertGeoJsonLineStringCoordinates).ToList();
				// Each polygon is stored at its own index in the input, so output order follows
				// the GeoJSON order.
				polygons[coordinates.IndexOf(polygonCoordinates)] = polygon;
			}

			return polygons;
		}
	}
}
