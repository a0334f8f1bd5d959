/*
 * Turns a GeoJSON position array into a GeoJsonPosition, accepting exactly two or three numbers
 * and throwing ArgumentException for any other count. An enumerator walks the elements so each
 * count gets its own message, and ReadJson hands the loaded array straight to this routine.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model;
using System;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters
{
	internal class GeoJsonPointCoordinatesConverter : JsonConverter
	{
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ConvertGeoJsonPosition(JArray.Load(reader));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			throw new NotSupportedException();
		}

		internal static GeoJsonPosition ConvertGeoJsonPosition(JToken coordinates)
		{
			using (var enumerator = coordinates.ToList().GetEnumerator())
			{
				if (!enumerator.MoveNext())
				{
					throw new ArgumentException("Expected 2 or 3 coordinates but got 0");
				}
				var x = enumerator.Current;

				if (!enumerator.MoveNext())
				{
					throw new ArgumentException("Expected 2 or 3 coordinates but got 1");
				}
				var y = enumerator.Current;

				if (!enumerator.MoveNext())
				{
					// GeoJSON orders positions longitude first, so the second element is passed as
					// the first argument; for [10.5, 59.9] the call is GeoJsonPosition(59.9,
					// 10.5).
					return new GeoJsonPosition((double)y, (double)x);
				}
				var z = enumerator.Current;

				if (enumerator.MoveNext())
				{
					throw new ArgumentException("Expected 2 or 3 coordinates but got >= 4");
				}

				return new GeoJsonPosition((double)y, (double)x, (double)z);
			}
		}
	}
}
