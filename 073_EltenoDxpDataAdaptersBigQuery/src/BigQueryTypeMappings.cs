using System;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.GeometryData;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	/// <summary>
	/// Type mapping definitions for Google BigQuery: its standard SQL type names and the legacy
	/// names that the REST API gives in table and result schemas (INTEGER, FLOAT, BOOLEAN), and
	/// the converters from the text the REST API returns each value as.
	/// </summary>
	internal sealed class BigQueryTypeMappings : TypeMappingsBuilder
	{
		private static readonly string[] LongTypes = { "INT64", "INTEGER" };
		private static readonly string[] DoubleTypes = { "FLOAT64", "FLOAT", "BIGNUMERIC", "BIGDECIMAL" };
		private static readonly string[] DecimalTypes = { "NUMERIC", "DECIMAL" };
		private static readonly string[] BoolTypes = { "BOOL", "BOOLEAN" };
		private static readonly string[] StringTypes = { "STRING", "JSON" };
		private static readonly string[] DateTimeTypes = { "TIMESTAMP", "DATETIME" };

		/// <summary>
		/// Registers the type mappings.
		/// </summary>
		public override void RegisterMappings()
		{
			MapTypes();

			RegisterConverters();
		}

		private void MapTypes()
		{
			Map(LongTypes).To(DataValueType.Long);

			Map(DoubleTypes).To(DataValueType.Double);

			Map(DecimalTypes).To(DataValueType.Decimal);

			Map(BoolTypes).To(DataValueType.Bool);

			Map(StringTypes).To(DataValueType.String);

			Map("BYTES").To(DataValueType.Binary);

			// Geography values are read as well-known binary, with the geometry attributes on the
			// column.
			Map("GEOGRAPHY").ToGeography();

			Map("DATE").To(DataValueType.Date);

			Map(DateTimeTypes).To(DataValueType.DateTime);

			Map("TIME").To(DataValueType.Time);
		}

		private void RegisterConverters()
		{
			foreach (var type in LongTypes)
			{
				FromText(DataValueType.Long, type, text => long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
			}

			foreach (var type in DoubleTypes)
			{
				FromText(DataValueType.Double, type, text => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
			}

			foreach (var type in DecimalTypes)
			{
				FromText(DataValueType.Decimal, type, text => decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
			}

			foreach (var type in BoolTypes)
			{
				FromText(DataValueType.Bool, type, text => bool.Parse(text));
			}

			FromText(DataValueType.Binary, "BYTES", text => Convert.FromBase64String(text));

			// GEOGRAPHY comes as well-known text; text that is no geometry becomes no value.
			FromText(DataValueType.Binary, "GEOGRAPHY", text => WktParser.TryReadWkt(text, out var geometry) ? geometry.AsWkb() : null);

			FromText(DataValueType.Date, "DATE", text => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture));

			// DATETIME is a civil date and time such as "2020-01-31T12:34:56.123456".
			FromText(DataValueType.DateTime, "DATETIME", text => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None));

			// TIMESTAMP is seconds since the Unix epoch in UTC, such as "1.4767488E9".
			FromText(DataValueType.DateTime, "TIMESTAMP", text => ParseTimestamp(text));

			// TIME is a time of day such as "12:34:56.123456", on the date the engine uses for times.
			FromText(DataValueType.Time, "TIME", text => DateTime.MinValue.Add(TimeSpan.Parse(text, CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Registers the converter from the text the REST API returns for values of the given
		/// external type.
		/// </summary>
		private void FromText(DataValueType schemaType, string externalTypeName, Func<string, object> convert)
		{
			AddRowValueConverter(new ValueConverterKey(schemaType, typeof(string), externalTypeName), value => convert((string)value));
		}

		private static DateTime ParseTimestamp(string text)
		{
			var seconds = decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks((long)(seconds * TimeSpan.TicksPerSecond));
		}
	}
}
