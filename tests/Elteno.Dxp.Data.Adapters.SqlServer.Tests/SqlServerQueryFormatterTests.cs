/*
 * Checks how SqlServerQueryFormatter renders a parsed query. Table ids of the form "schema#table"
 * become bracketed two-part names. String literals are either moved into named @ parameters or
 * kept inline with their quotes doubled.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.SqlServer.Tests
{
	public class SqlServerQueryFormatterTests
	{
		/// <summary>
		/// With a group, the table carries Group and TableDisplayName attributes that supply the
		/// two name parts. With null it has neither, and the formatter has only the id "dbo#orders"
		/// to go on.
		/// </summary>
		private static DataSchema Schema(string group)
		{
			var schema = new MutableDataSchema();
			var table = schema.AddTable("dbo#orders", "orders");
			if (group != null)
			{
				table.Attributes.Add("Group", group);
				table.Attributes.Add("TableDisplayName", "orders");
			}

			return schema.AsImmutable();
		}

		[Fact]
		public void QueryIsWrittenWithBracketedTwoPartNamesAndNamedParameters()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM \"dbo#orders\" AS o WHERE o.city = 'Oslo'");

			string sql = SqlServerQueryFormatter.FormatQueryNamedParameters(query, Schema("dbo"), out Dictionary<string, SqlConstantValue> parameters);

			Assert.Contains("FROM [dbo].[orders] AS [o]", sql);
			// The literal is taken out of the statement text completely and appears only in the
			// parameters dictionary.
			Assert.DoesNotContain("Oslo", sql);
			var parameter = Assert.Single(parameters);
			// The dictionary key is the parameter name, and the statement refers to it with an @
			// prefix.
			Assert.Contains("@" + parameter.Key, sql);
			Assert.Equal("Oslo", ((SqlStringValue)parameter.Value).Value);
		}

		[Fact]
		public void WithoutGroupTheNameIsSplitAtTheHashAndValuesStayInline()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM \"dbo#orders\" AS o WHERE o.city = 'it''s'");

			string sql = SqlServerQueryFormatter.FormatQuery(query, Schema(null));

			Assert.Contains("[dbo].[orders]", sql);
			// Inline, the parsed value it's is written back as a literal with the quote doubled.
			Assert.Contains("'it''s'", sql);
		}
	}
}
