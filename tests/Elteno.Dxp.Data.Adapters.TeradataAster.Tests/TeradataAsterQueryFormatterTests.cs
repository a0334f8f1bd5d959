/*
 * Checks TeradataAsterQueryFormatter. A mapping from table id to a schema and table pair turns the
 * id into a quoted two-part name, and values then become ? parameters. Without a mapping, the id
 * is quoted as it stands and values stay inline. The last test first runs the DropFirstLastAlias
 * rewrite from AdapterSpecificTransformations and then formats its result.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.TeradataAster.Tests
{
	public class TeradataAsterQueryFormatterTests
	{
		[Fact]
		public void MappedTablesGetTheirSchemaAndValuesBecomeQuestionMarks()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("u1", "orders");
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o WHERE o.city = 'Oslo'");
			// The key is the table id used in the query. The tuple holds the schema and the table
			// name for the output.
			var mapping = new Dictionary<string, Tuple<string, string>> { { "u1", Tuple.Create("sales", "orders") } };

			string sql = TeradataAsterQueryFormatter.FormatQueryQuestionMark(query, schema.AsImmutable(), mapping, out Dictionary<string, SqlConstantValue> parameters);

			Assert.Contains("\"sales\".\"orders\"", sql);
			Assert.Contains("= ?", sql);
			Assert.Equal("Oslo", ((SqlStringValue)Assert.Single(parameters).Value).Value);
		}

		[Fact]
		public void WithoutMappingTheTableNameIsQuotedAsItIsAndValuesStayInline()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("u1", "orders");
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o WHERE o.city = 'it''s'");

			// With a null mapping, the schema is not consulted for a schema part, so u1 is written
			// as "u1".
			string sql = TeradataAsterQueryFormatter.FormatQuery(query, schema.AsImmutable(), null);

			Assert.Contains("\"u1\"", sql);
			Assert.Contains("'it''s'", sql);
		}
	
		[Fact]
		public void FirstOfAGroupedColumnIsDroppedAndFirstOfAnotherStays()
		{
			// FIRST is applied to the grouped column o.city, and LAST to o.amount, which is not
			// grouped.
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT FIRST(o.city) AS c, LAST(o.amount) AS a FROM orders AS o GROUP BY o.city");

			// TryTransform returns the transformation types that could not be applied, so None
			// means the rewrite fully succeeded.
			var failed = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.DropFirstLastAlias, out SqlQuery transformed);
			string sql = TeradataAsterQueryFormatter.FormatQuery(transformed, new MutableDataSchema().AsImmutable(), null);

			Assert.Equal(AdapterSpecificTransformations.Types.None, failed);
			// FIRST over a grouped column reduces to the column itself, because it is constant
			// within each group. LAST over the other column becomes MAX. Both aliases are kept.
			Assert.StartsWith("SELECT \"o\".\"city\" \"c\", MAX(\"o\".\"amount\") \"a\"", sql.Trim());
		}
	}
}
