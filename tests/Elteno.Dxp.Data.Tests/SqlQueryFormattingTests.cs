using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Writes parsed queries back as SQL text through <see cref="SqlQueryFormatter"/>, as the data
	/// adapters do before they send a query to their database.
	/// </summary>
	public class SqlQueryFormattingTests
	{
		[Fact]
		public void FormatQuery_NegatedNegation_WritesNoCommentMarker()
		{
			var query = SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t WHERE t.a = -(-t.b)");

			// Two adjacent minus signs would start an SQL comment and cut the query short.
			Assert.Equal("SELECT \"t\".\"a\" FROM \"t\" WHERE \"t\".\"a\" = - -\"t\".\"b\"", new SqlQueryFormatter().FormatQuery(query));
		}
	}
}
