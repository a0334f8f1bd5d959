using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The text of a query sent to a DraraNor LiveView server.
	/// </summary>
	public class DraraNorLdmQueryFormatterTests
	{
		/// <summary>
		/// A grouped query with a time window (WHEN) and no filter of its own: the server takes WHEN
		/// only after a WHERE, so the always-true WHERE stands before it.
		/// </summary>
		[Fact]
		public void GroupedQueryWithATimeWindowKeepsAWhereBeforeItsWhen()
		{
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t GROUP BY t.a");
			var window = (SqlBetweenExpression)SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t WHERE t.b BETWEEN 2 AND 3").WhereClause.Expression;

			string text = DraraNorLdmQueryFormatter.FormatQuery(new LdmSqlQuery(query, window));

			Assert.Matches(@"WHERE\s+true\s+WHEN\s", text);
		}
	}
}
