/*
 * Renders one parsed query in both of TeradataSqlQueryFormatter's modes: with question-mark
 * parameters and with inline literals.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Teradata.Tests
{
	public class TeradataQueryFormatterTests
	{
		private static DataSchema Schema()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("orders", "orders");
			return schema.AsImmutable();
		}

		[Fact]
		public void TopStaysAndValuesBecomeQuestionMarksOrInlineLiterals()
		{
			// 'it''s' in the SQL text parses to the string it's.
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) o.amount FROM orders AS o WHERE o.city = 'it''s'");

			string prepared = TeradataSqlQueryFormatter.FormatQueryQuestionMark(query, Schema(), out Dictionary<string, SqlConstantValue> parameters);
			string inline = TeradataSqlQueryFormatter.FormatQuery(query, Schema());

			// TOP (5) is written as TOP 5, identifiers are double-quoted, and the table alias
			// follows without AS.
			Assert.Contains("TOP 5 \"o\".\"amount\"", prepared);
			Assert.Contains("FROM \"orders\" \"o\"", prepared);
			Assert.Contains("= ?", prepared);
			// The parameter holds the unescaped value. Only the inline form doubles the quote.
			Assert.Equal("it's", ((SqlStringValue)Assert.Single(parameters).Value).Value);
			Assert.Contains("= 'it''s'", inline);
		}
	}
}
