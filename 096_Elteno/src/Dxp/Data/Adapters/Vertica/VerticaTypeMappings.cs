/*
 * Maps Vertica column type names to data value types, then registers the default numeric casts and
 * loads the provider mappings, in that order, when RegisterMappings runs. The decimal-family names
 * carry several conditional targets keyed on precision and scale, with Double as the target that
 * has no condition.
 */
namespace Elteno.Dxp.Data.Adapters.Vertica
{
	using System;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

	/// <summary>
	/// Type mapping definitions for the Vertica backend.
	/// </summary>
	internal sealed class VerticaTypeMappings : TypeMappingsBuilder
	{
		/// <summary>
		/// Both zone-aware and zone-free timestamp spellings are listed, so all of them map to
		/// DateTime.
		/// </summary>
		private static readonly string[] DateTimeTypes = new string[]
		{
			"TIMESTAMP",
			"TIMESTAMP WITHOUT TIME ZONE",
			"TIMESTAMPTZ",
			"TIMESTAMP WITH TIME ZONE",
			"DATETIME",
			"SMALLDATETIME",
		};

		/// <summary>
		/// Every interval qualifier listed here maps to TimeSpan.
		/// </summary>
		private static readonly string[] TimeSpanIntervalTypes = new string[]
		{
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

		/// <summary>
		/// Registers the type mappings.
		/// </summary>
		public override void RegisterMappings()
		{
			MapTypes();

			RegisterConverters();

			LoadProviderMappings();
		}

		private void MapTypes()
		{
			Map("INTEGER", "INT", "SMALLINT", "TINYINT", "INT8", "BIGINT")
				.To(DataValueType.Long);

			Map("BINARY", "BYTEA", "RAW", "VARBINARY")
				.To(DataValueType.Binary);

			Map("BOOL", "BOOLEAN")
				.To(DataValueType.Bool);

			Map("CHAR", "VARCHAR", "LONG VARCHAR")
				.To(DataValueType.String);

			var decimalVariant = new string[] { "NUMERIC", "DECIMAL", "NUMBER", "MONEY" };
			// For example, NUMERIC(9,0) meets this Int condition, NUMERIC(15,0) meets only the
			// Long and Decimal conditions, and NUMERIC(12,2) fails both scale-zero checks but
			// meets Precision <= 28.
			Map(decimalVariant).To(DataValueType.Int).When(t => t.Precision <= 9 && t.Scale == 0);
			Map(decimalVariant).To(DataValueType.Long).When(t => t.Precision <= 18 && t.Scale == 0);
			Map(decimalVariant).To(DataValueType.Decimal).When(t => t.Precision <= 28);
			Map(decimalVariant).To(DataValueType.Double);

			Map("DOUBLE", "DOUBLE PRECISION", "FLOAT", "FLOAT8", "REAL").To(DataValueType.Double);

			Map(DateTimeTypes).To(DataValueType.DateTime);

			Map("DATE").To(DataValueType.Date);

			Map("TIME", "TIME WITHOUT TIME ZONE", "TIMETZ", "TIME WITH TIME ZONE").To(DataValueType.Time);

			Map(TimeSpanIntervalTypes).To(DataValueType.TimeSpan);
		}

		private void RegisterConverters()
		{
			this.DefaultCastNumericTypes();
		}
	}
}
