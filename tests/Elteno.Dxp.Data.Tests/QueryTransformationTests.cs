using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The rewrites the data adapters run on a parsed query before they format it for their
	/// database; each must return a query that selects the same rows.
	/// </summary>
	public class QueryTransformationTests
	{
		private static string Format(SqlQuery query) => new SqlQueryFormatter().FormatQuery(query);

		[Fact]
		public void ConstantFolding_CaseWithAnAlwaysTrueLaterBranch_KeepsTheEarlierBranches()
		{
			var query = SqlQueryParserProxy.ParseQuery("SELECT CASE WHEN t.a > 1 THEN 'x' WHEN 1 = 1 THEN 'y' ELSE 'z' END AS c FROM t");

			Assert.Equal("SELECT CASE WHEN \"t\".\"a\" > 1 THEN 'x' ELSE 'y' END AS \"c\" FROM \"t\"", Format(ConstantFoldingAndPropagation.Execute(query)));
		}

		[Fact]
		public void SelectDistinct_GroupByWithHaving_KeepsTheGroupBy()
		{
			var query = SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t GROUP BY t.a HAVING COUNT(t.b) > 1");

			// HAVING filters groups, so without GROUP BY it would filter the whole table as one.
			Assert.Equal(Format(query), Format(new SelectDistinctTransformation().Transform(query)));
		}
	}
}
