using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Oracle.Tests
{
	public class OracleInSubqueryTests
	{
		/// <summary>
		/// A NOT IN over a subquery keeps its NOT, so the rows outside the subquery are asked for.
		/// </summary>
		[Fact]
		public void NotInSubqueryKeepsItsNegation()
		{
			var schema = new MutableDataSchema();
			foreach (string name in new[] { "orders", "blocked" })
			{
				var table = schema.AddTable(name, name);
				table.Attributes.Add("Group", "SALES");
				table.Attributes.Add("TableDisplayName", name.ToUpperInvariant());
			}
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM orders AS o WHERE o.city NOT IN (SELECT b.city FROM blocked AS b)");

			string sql = OracleSqlQueryFormatter.FormatQueryNamedParameters(query, schema.AsImmutable(), out Dictionary<string, SqlConstantValue> _, new[] { 19, 0 });

			Assert.Equal("SELECT o.amount FROM SALES.ORDERS o WHERE o.city NOT IN (SELECT b.city FROM SALES.BLOCKED b)", sql);
		}
	}
}
