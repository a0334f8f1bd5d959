/*
 * Checks the parts of the generic ODBC adapter that depend on what a driver reports: table
 * references built from catalog and schema info, ODBC type codes mapped to data types, conversion
 * targets per source type, floating-point constants, and the value writers the query executor
 * uses. Driver info comes from FileInfoProvider dictionaries, not a live driver. Each test fixes
 * those answers and then checks the SQL or types derived from them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Odbc;
using Elteno.Dxp.Data.Adapters.Odbc.Formatting;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Odbc.Tests
{
	/// <summary>
	/// The generic ODBC adapter (Elteno.Dxp.Data.Adapters.Odbc): the SQL and types it derives from
	/// a driver's SQLGetInfo and SQLGetTypeInfo answers.
	/// </summary>
	public class OdbcAdapterTests
	{
		/// <summary>
		/// Builds the driver's answers from three dictionaries keyed by InfoType, holding strings,
		/// integers and booleans. The boolean dictionary is empty here.
		/// </summary>
		private static IInfoProvider Driver(int catalogLocation, string separator, int schemaUsage, string quote)
		{
			return new LazyInfoProviderProxy(new FileInfoProvider(
				new Dictionary<InfoType, string> { { InfoType.CatalogNameSeparator, separator }, { InfoType.IdentifierQuoteChar, quote } },
				new Dictionary<InfoType, int> { { InfoType.CatalogLocation, catalogLocation }, { InfoType.SchemaUsage, schemaUsage } },
				new Dictionary<InfoType, bool>()));
		}

		/// <summary>As the connection builder makes the table reference formatter from the driver's answers.</summary>
		private static string TableReference(IInfoProvider info, string catalog, string schema, string table)
		{
			// Quote chars, catalog location and separator go to TableReferenceFormatter. The
			// schema part is used only when the schema usage flags include TableDml.
			var identifiers = IdentifierFormatter.Create(info.GetIdentifierQuoteChars().Value, new string[0], new char[0]);
			return TableReferenceFormatter.Create(
				info.GetCatalogLocation().Value,
				info.GetQualifierNameSeparator().Value,
				identifiers,
				info.GetSchemaUsage().Value.HasFlag(SqlSchemaUsage.TableDml)).Format(catalog, schema, table);
		}

		[Fact]
		public void TableReferencesFollowTheDriversCatalogAndSchemaRules()
		{
			// Catalog location 1 with '.' puts the catalog first, 2 with '@' puts it after the
			// table, and 0 leaves it out. Schema usage 1 keeps the schema and 0 drops it, as the
			// expected strings show.
			Assert.Equal("\"sales\".\"public\".\"orders\"", TableReference(Driver(1, ".", 1, "\""), "sales", "public", "orders"));
			Assert.Equal("`public`.`orders`@`sales`", TableReference(Driver(2, "@", 1, "`"), "sales", "public", "orders"));
			Assert.Equal("\"orders\"", TableReference(Driver(0, ".", 0, "\""), "sales", "public", "orders"));
			// A quote inside a name is doubled.
			Assert.Equal("\"sales\".\"or\"\"ders\"", TableReference(Driver(1, ".", 0, "\""), "sales", "public", "or\"ders"));
		}

		[Fact]
		public void TypeScopeMapsOdbcTypesToDataTypes()
		{
			Assert.Equal(DataValueType.Date, SqlTypeScope.DataValueTypeFromOdbcTypeCode(OdbcTypeCode.Date));
			Assert.Equal(DataValueType.Time, SqlTypeScope.DataValueTypeFromOdbcTypeCode(OdbcTypeCode.Time));
			Assert.Equal(DataValueType.DateTime, SqlTypeScope.DataValueTypeFromOdbcTypeCode(OdbcTypeCode.Timestamp));
			Assert.Equal(DataValueType.DateTime, SqlTypeScope.DataValueTypeFromOdbcTypeCode(OdbcTypeCode.DateTime));
			// Bookmark has no data type, so the mapping answers null.
			Assert.Null(SqlTypeScope.DataValueTypeFromOdbcTypeCode(OdbcTypeCode.Bookmark));
			Assert.Equal("SQL_INTEGER", SqlTypeScope.ConvertTypeKeyword(OdbcTypeCode.Integer));

			// A boolean cast falls back to the smallest numeric type the driver reports.
			var scope = new SqlTypeScope
			{
				Types = new List<SqlTypeInfo>
				{
					new SqlTypeInfo { TypeName = "varchar", DataType = (short)OdbcTypeCode.VarChar },
					new SqlTypeInfo { TypeName = "int4", DataType = (short)OdbcTypeCode.Integer },
					new SqlTypeInfo { TypeName = "int2", DataType = (short)OdbcTypeCode.SmallInt },
					new SqlTypeInfo { TypeName = "float8", DataType = (short)OdbcTypeCode.Double },
				}
			};
			// int2, the SmallInt entry, is chosen over int4 and float8, and varchar is passed
			// over. With varchar alone there is no numeric type, so the result is null.
			Assert.Equal("int2", scope.MinimalNumeric().TypeName);
			Assert.Null(new SqlTypeScope { Types = scope.Types.Take(1).ToList() }.MinimalNumeric());
		}

		[Fact]
		public void ConversionTargetsAreReadPerSourceType()
		{
			var info = new FileInfoProvider(
				new Dictionary<InfoType, string>(),
				new Dictionary<InfoType, int>
				{
					{ InfoType.ConversionInteger, (int)(TypeConversionTarget.Char | TypeConversionTarget.Double) },
					{ InfoType.ConversionDate, (int)TypeConversionTarget.Timestamp },
				},
				new Dictionary<InfoType, bool>());

			var targets = info.GetConversionTargets();

			// ConversionInteger is read into the Integer key and ConversionDate into the TypeDate
			// key, with the flag values unchanged.
			Assert.Equal(TypeConversionTarget.Char | TypeConversionTarget.Double, targets[OdbcTypeCode.Integer]);
			Assert.Equal(TypeConversionTarget.Timestamp, targets[OdbcTypeCode.TypeDate]);
			// A type the driver says nothing about has no entry: unknown, not "no conversions".
			Assert.False(targets.ContainsKey(OdbcTypeCode.Double));
		}

		[Fact]
		public void FloatingPointConstantsKeepEveryDigit()
		{
			var sql = new StringBuilder();
			new ValueFormatter.DefaultFormatter(new SqlTypeScope()).Format(SqlQueryFactory.CreateValue(1234.56789012345, DataValueType.Double), sql);

			// The written text must parse back, under the invariant culture, to exactly the same
			// double. A text that dropped digits would parse to a different value and fail here.
			Assert.Equal(1234.56789012345, double.Parse(sql.ToString(), CultureInfo.InvariantCulture));
		}

		[Fact]
		public void AnUnreadableDateKeepsTheRowsInPlace()
		{
			var metadata = new StdfTableMetadataBuilder();
			metadata.AddColumn(new StdfColumnMetadata("When", StdfValueType.DateTime));
			metadata.AddColumn(new StdfColumnMetadata("Name", StdfValueType.String));
			var writer = new SbdfTableWriter(new BinaryWriter(new MemoryStream()), metadata.Build());
			// Each delegate takes a string source value and writes exactly one cell into a column
			// of the second type. The calls alternate, When then Name, to fill the rows.
			var when = StandardQueryExecutor.CreateValueWriter(writer, typeof(string), typeof(DateTime));
			var name = StandardQueryExecutor.CreateValueWriter(writer, typeof(string), typeof(string));

			// If the bad date wrote no cell, "a" would land in the When column and every later
			// value would shift. Reading two rows after Dispose shows that each call filled
			// exactly one cell.
			when("not a date");
			name("a");
			when("2020-01-02");
			name("b");
			writer.Dispose();

			Assert.Equal(2, writer.RowsWritten);
		}
	}
}
