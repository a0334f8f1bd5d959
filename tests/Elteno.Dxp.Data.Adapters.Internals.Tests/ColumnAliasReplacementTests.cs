using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Internals.Tests
{
    /// <summary>
    /// Column aliases a back end refuses are renamed, and every reference to a renamed alias in
    /// an outer query follows the new name.
    /// </summary>
    public class ColumnAliasReplacementTests
    {
        [Fact]
        public void OuterQueryReadsTheRenamedAliasOfItsSubquery()
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery(
                "SELECT s.total, s.total AS again FROM (SELECT o.amount AS total FROM orders AS o) AS s");

            SqlQuery result = ReplaceColumnAliasesTransformer.Transform(query, alias => "c_" + alias);
            string sql = new SqlQueryFormatter().FormatQuery(result);

            Assert.Contains("AS \"c_total\"", sql);
            Assert.DoesNotContain("\"s\".\"total\"", sql);
            Assert.Contains("\"s\".\"c_total\" AS \"c_again\"", sql);
        }
    }
}
