/*
 * Checks that MySqlQueryFormatter writes a parsed query in MySQL form: identifiers in backticks, a
 * doubled quote inside a string literal rewritten as a backslash escape, and TOP turned into a
 * trailing LIMIT.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.MySql.Tests
{
	public class MySqlQueryFormatterTests
	{
		private static DataSchema Schema()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("orders", "orders");
			return schema.AsImmutable();
		}

		[Fact]
		public void IdentifiersGetBackTicksStringsBackslashEscapesAndTopBecomesLimit()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) o.amount FROM orders AS o WHERE o.city = 'it''s'");

			string sql = MySqlQueryFormatter.FormatQuery(query, Schema());

			Assert.Equal("SELECT `o`.`amount` FROM `orders` AS `o` WHERE `o`.`city` = 'it\\'s' LIMIT 5", sql);
		}
	}
}
