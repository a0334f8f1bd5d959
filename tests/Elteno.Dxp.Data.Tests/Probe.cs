using Elteno.Dxp.Data.Access.Query;
using Xunit;
namespace Elteno.Dxp.Data.Tests
{
	public class Probe
	{
		[Theory]
		[InlineData("SELECT a FROM t")]
		[InlineData("select a from t")]
		[InlineData("SELECT a, b FROM t")]
		[InlineData("SELECT SUM(b) FROM t")]
		[InlineData("SELECT b AS s FROM t")]
		[InlineData("SELECT a FROM t WHERE a > 1")]
		[InlineData("SELECT a FROM t WHERE c BETWEEN 2 AND 3")]
		[InlineData("SELECT a FROM t WHERE a > 1 AND c BETWEEN 2 AND 3")]
		[InlineData("SELECT a FROM t GROUP BY a")]
		[InlineData("SELECT a FROM t ORDER BY a DESC")]
		[InlineData("SELECT [a] FROM [t]")]
		public void P(string q) { var r = SqlQueryParserProxy.ParseQuery(q); Assert.NotNull(r); }
	}
}
