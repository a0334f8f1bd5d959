/*
 * Checks the SAP HANA query formatter in three ways. A parsed query with a table mapping is
 * formatted, and the result is checked for a quoted schema-qualified table name and an inline
 * literal. A custom query that uses a parameter the parsed query lacks must be refused. An empty
 * join condition must parse to no associations.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Hana.Tests
{
	public class HanaQueryFormatterTests
	{
		[Fact]
		public void MappedTablesGetTheirSchemaAndValuesStayInline()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("u1", "ORDERS");
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o WHERE o.city = 'it''s'");
			// The mapping sends table id u1 to schema SALES and table ORDERS, which the formatter
			// writes as "SALES"."ORDERS".
			var mapping = new Dictionary<string, Tuple<string, string>> { { "u1", Tuple.Create("SALES", "ORDERS") } };

			string sql = HanaQueryFormatter.FormatQuery(query, new Dictionary<string, string>(), schema.AsImmutable(), mapping);

			Assert.Contains("\"SALES\".\"ORDERS\"", sql);
			// The literal keeps its doubled quote and stays in the SQL text rather than becoming a
			// bound parameter.
			Assert.Contains("'it''s'", sql);
		}

		[Fact]
		public void CustomQueryWithAnUnknownParameterIsRefused()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o");

			// The custom text asks for ?region, but the parsed query declares no parameters. The
			// call therefore fails, gives null text and lists "region" as missing.
			bool formatted = HanaQueryFormatter.TryFormatCustomQuery("SELECT * FROM T WHERE C = ?region", query.Parameters, out string text, out IList<string> missing);

			Assert.False(formatted);
			Assert.Null(text);
			Assert.Contains("region", missing);
		}

		[Fact]
		public void AnEmptyJoinConditionGivesNoAssociations()
		{
			// An empty string is still a successful parse; it simply yields no components.
			Assert.True(UnmanagedJoinCondition.TryParse(string.Empty, out var associations));
			Assert.Empty(associations.Components);
		}
	}
}
