/*
 * Checks OracleSqlQueryFormatter. After TopToRowNumTransformation, TOP becomes a ROWNUM filter
 * around a subquery and constants become named parameters. A TOP left untransformed is refused.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Oracle.Tests
{
	public class OracleQueryFormatterTests
	{
		private static DataSchema Schema()
		{
			var schema = new MutableDataSchema();
			// The Group and TableDisplayName attributes make the formatter write the table as
			// SALES.ORDERS.
			var table = schema.AddTable("orders", "orders");
			table.Attributes.Add("Group", "SALES");
			table.Attributes.Add("TableDisplayName", "ORDERS");
			return schema.AsImmutable();
		}

		[Fact]
		public void TopBecomesARowNumFilterAndValuesBecomeNamedParameters()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) o.amount FROM orders AS o WHERE o.city = 'it''s'");

			string sql = OracleSqlQueryFormatter.FormatQueryNamedParameters(TopToRowNumTransformation.Execute(query), Schema(), out Dictionary<string, SqlConstantValue> parameters, new[] { 19, 0 });

			Assert.Equal("SELECT * FROM (SELECT o.amount FROM SALES.ORDERS o WHERE o.city = :p1) WHERE ROWNUM <= :p2", sql);
			Assert.Equal("it's", ((SqlStringValue)parameters["p1"]).Value);
			// The string parameter holds the unescaped text, and the TOP count arrives as a long.
			Assert.Equal(5L, parameters["p2"].BoxedValue);
		}

		[Fact]
		public void TopThatWasNotTransformedIsRefused()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) o.amount FROM orders AS o");

			// TopToRowNumTransformation must therefore run before formatting.
			Assert.Throws<System.InvalidOperationException>(() => OracleSqlQueryFormatter.FormatQueryNamedParameters(query, Schema(), out _, new[] { 19, 0 }));
		}
	}
}
