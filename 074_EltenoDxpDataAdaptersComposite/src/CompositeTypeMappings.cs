/*
 * Maps the provider's SQL type names to data value types, registers read and parameter converters,
 * and supplies the interval text formatting and parsing those converters use. RegisterMappings
 * runs type mapping, then converter registration, then LoadProviderMappings. TimeSpanIntervals is
 * shared by the TimeSpan mapping and the parameter converter, so both cover the same interval
 * names.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using CompositeDbType = Composite.Data.CompositeClient.CompositeDbType;

namespace Elteno.Dxp.Data.Adapters.Composite
{
	#pragma warning disable CA1812 // Unused internal type
	internal sealed class CompositeTypeMappings : TypeMappingsBuilder
	#pragma warning restore CA1812 // Unused internal type
	{
		/// <summary>
		/// Each name here must also have a case in the TimeSpan ToCompositeDbFormat switch, or
		/// converting a parameter of that type throws ArgumentException.
		/// </summary>
		private static readonly string[] TimeSpanIntervals = new[] {
			"INTERVAL",
			"INTERVAL DAY",
			"INTERVAL DAY TO HOUR",
			"INTERVAL DAY TO MINUTE",
			"INTERVAL DAY TO SECOND",
			"INTERVAL HOUR",
			"INTERVAL HOUR TO MINUTE",
			"INTERVAL HOUR TO SECOND",
			"INTERVAL MINUTE",
			"INTERVAL MINUTE TO SECOND",
			"INTERVAL SECOND",
		};

		public override void RegisterMappings() {
			MapTypes();
			RegisterConverters();
			LoadProviderMappings();
		}

		private void MapTypes() {
			Map("BIT", "BOOLEAN", "BOOL").To(DataValueType.Bool);

			Map("SMALLINT", "INTEGER", "INTERVAL YEAR", "INTERVAL MONTH").To(DataValueType.Int);
			
			// TINYINT reads as Bool only when the provider reports BOOLEAN. Otherwise the next
			// mapping applies and treats it as Int when the provider type is null or TINYINT.
			Map("TINYINT").To(DataValueType.Bool).When(t => t.ProviderType == (int)CompositeDbType.BOOLEAN).ProviderType<CompositeDbType>(CompositeDbType.BOOLEAN);
			
			Map("TINYINT").To(DataValueType.Int).When(t => t.ProviderType == null || t.ProviderType == (int)CompositeDbType.TINYINT).ProviderType<CompositeDbType>(CompositeDbType.TINYINT);
			
			Map("BIGINT").To(DataValueType.Long);
			
			// Whole-number decimals narrow by precision. For example, DECIMAL(12,0) fails this
			// test because 12 > 9, but it meets the Long test below because 12 < 19.
			Map("DECIMAL", "NUMERIC").To(DataValueType.Int).When(m => m.Precision <= 9 && m.Scale == 0);
			
			Map("DECIMAL", "NUMERIC").To(DataValueType.Long).When(m => m.Precision < 19 && m.Scale == 0);
			
			Map("DECIMAL", "NUMERIC", "DOUBLE", "REAL").To(DataValueType.Double);
			
			Map("FLOAT").To(DataValueType.Float);

			Map("DATE", "INTERVAL YEAR TO MONTH").To(DataValueType.Date);
			
			Map("DATETIME", "TIMESTAMP").To(DataValueType.DateTime);
			
			Map("TIME").To(DataValueType.Time);

			Map("VARCHAR", "STRING", "CHAR", "LONGVARCHAR").To(DataValueType.String);
			
			Map("CLOB", "XML").To(DataValueType.String).WithoutFiltering();
			
			Map("VARBINARY", "BINARY", "BLOB").To(DataValueType.Binary);

			Map(TimeSpanIntervals).To(DataValueType.TimeSpan);
		}

		private void RegisterConverters() {
			this.DefaultCastNumericTypes();
			this.DefaultConvertBools();
			this.TrimEndSpaces();

			// Ticks are counted from 0001-01-01, so a one-day interval reads as 0001-01-02 00:00.
			Read<TimeSpan>().As<DateTime>().With(v => new DateTime(v.Ticks));

			Read<string>().As<TimeSpan>().With(CompositeValueParser.ParseTimeSpan);
			
			ConvertParameter(DataValueType.TimeSpan, TimeSpanIntervals).With(x => x.Value<TimeSpan>().ToCompositeDbFormat(x.TypeInfo.ExternalName));
			
			ConvertParameter(DataValueType.Date, "INTERVAL YEAR TO MONTH").With(x => x.Value<DateTime>().ToCompositeDbFormat());
		}
	}

	internal static class CompositeValueParser
	{
		/// <summary>
		/// Writes the month minus one without padding, so March 2020 becomes "2020-2".
		/// </summary>
		public static string ToCompositeDbFormat(this DateTime dateTime) => $@"{dateTime.Year}-{dateTime.Month - 1}";

		public static TimeSpan ParseTimeSpan(string value) {
			// The exact pattern needs a literal '.', so "3 4:05:06" becomes "3 4:05:06.0" and
			// parses as 3 days, 4:05:06.
			var timeSpan = value.ContainsOrdinal('.') ? value : value + ".0";
			return TimeSpan.ParseExact(timeSpan, @"d' 'h\:m\:s\.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string ToCompositeDbFormat(this TimeSpan timeSpan, string externalType) {
			// The format is picked from the upper-cased type name. For example, INTERVAL HOUR TO
			// MINUTE with 1 h 30 m gives "01:30".
			var format = externalType.ToUpperInvariant() switch
			{
				"INTERVAL DAY" => "dd",
				"INTERVAL HOUR" => "hh",
				"INTERVAL MINUTE" => "mm",
				"INTERVAL SECOND" => "ss",
				"INTERVAL DAY TO HOUR" => @"dd\ hh",
				"INTERVAL DAY TO MINUTE" => @"dd\ hh\:mm",
				"INTERVAL DAY TO SECOND" => @"dd\ hh\:mm\:ss",
				"INTERVAL" => @"dd\ hh\:mm\:ss",
				"INTERVAL HOUR TO MINUTE" => @"hh\:mm",
				"INTERVAL HOUR TO SECOND" => @"hh\:mm\:ss",
				"INTERVAL MINUTE TO SECOND" => @"mm\:ss",
				_ => throw new ArgumentException($@"'{externalType}' is not a valid INTERVAL type.", nameof(externalType))
			};
			// Any sub-second part adds the fraction, and F trims trailing zeros.
			if (timeSpan.Ticks % TimeSpan.TicksPerSecond != 0)
				format = format + @"\.FFFFFFF";

			// A custom format drops the sign, so a negative interval gets its "-" here.
			return (timeSpan < TimeSpan.Zero ? "-" : string.Empty) + timeSpan.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
