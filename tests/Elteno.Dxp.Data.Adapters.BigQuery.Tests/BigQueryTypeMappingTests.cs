/*
 * Checks the adapter's type table in both of its uses. It turns remote field types into schema
 * columns, and it converts field values, which arrive as text, into .NET values. Read looks up a
 * converter by schema type, source type string and external type name, asserts that one exists,
 * and applies it to the text.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.BigQuery.Tests
{
	public class BigQueryTypeMappingTests
	{
		private static object Read(DataValueType schemaType, string externalType, string text)
		{
			// If no converter is mapped for the key, the assert fails the test before a null
			// delegate could be called.
			Assert.True(BigQueryCapabilities.TypeMappings.TryGetValueConverter(new ValueConverterKey(schemaType, typeof(string), externalType), out var converter));
			return converter(text);
		}

		[Fact]
		public void TableFieldTypesMapToColumnsAndUnknownTypesAreLeftOut()
		{
			var table = new MutableDataSchema().AddTable("t", "t");
			var mappings = BigQueryCapabilities.TypeMappings;

			Assert.Equal(DataValueType.Long, mappings.AddColumn(table, "id", new TypeInfo("INTEGER")).ValueType);
			Assert.Equal(DataValueType.Double, mappings.AddColumn(table, "ratio", new TypeInfo("FLOAT64")).ValueType);
			Assert.Equal(DataValueType.Decimal, mappings.AddColumn(table, "price", new TypeInfo("NUMERIC")).ValueType);
			Assert.Equal(DataValueType.DateTime, mappings.AddColumn(table, "at", new TypeInfo("TIMESTAMP")).ValueType);
			// GEOGRAPHY becomes a binary column, and its attributes record the WKB content type
			// and the original external type name.
			var place = mappings.AddColumn(table, "place", new TypeInfo("GEOGRAPHY"));
			Assert.Equal(DataValueType.Binary, place.ValueType);
			Assert.Equal("application/x-wkb", place.Attributes["ContentType"]);
			Assert.Equal("GEOGRAPHY", place.Attributes["ExternalDataType"]);
			// A type with no mapping adds no column, and AddColumn returns null.
			Assert.Null(mappings.AddColumn(table, "span", new TypeInfo("INTERVAL")));
		}

		[Fact]
		public void ValuesReadAsTheTextTheRestApiGives()
		{
			Assert.Equal(42L, Read(DataValueType.Long, "INTEGER", "42"));
			Assert.Equal(true, Read(DataValueType.Bool, "BOOLEAN", "true"));
			Assert.Equal(12.5m, Read(DataValueType.Decimal, "NUMERIC", "12.5"));
			// 1.4767488E9 is 1476748800 seconds after the Unix epoch, which is 2016-10-18 00:00
			// UTC.
			Assert.Equal(new DateTime(2016, 10, 18, 0, 0, 0, DateTimeKind.Utc), Read(DataValueType.DateTime, "TIMESTAMP", "1.4767488E9"));
			// DateTime equality ignores Kind, so only the clock value of the zone-less DATETIME
			// text is checked.
			Assert.Equal(new DateTime(2020, 1, 31, 12, 34, 56), Read(DataValueType.DateTime, "DATETIME", "2020-01-31T12:34:56"));
			Assert.Equal(new DateTime(2020, 1, 31), Read(DataValueType.Date, "DATE", "2020-01-31"));
			// BYTES text is base64, and AQID decodes to the bytes 1, 2, 3.
			Assert.Equal(new byte[] { 1, 2, 3 }, Read(DataValueType.Binary, "BYTES", "AQID"));
			// Text that is not a number throws FormatException rather than yielding null, and the
			// INT64 name has its own converter.
			Assert.Throws<FormatException>(() => Read(DataValueType.Long, "INT64", "forty-two"));
		}
	}
}
