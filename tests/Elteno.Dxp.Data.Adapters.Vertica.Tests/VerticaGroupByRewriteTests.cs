using System.Reflection;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Vertica.Tests
{
    /// <summary>
    /// A query whose select list holds only grouped columns gets all of them as its Group By;
    /// the Vertica rewrites still apply to the rest of that rebuilt query.
    /// </summary>
    public sealed class VerticaGroupByRewriteTests
    {
        private static SqlQuery Transform(string sql)
        {
            MethodInfo transform = typeof(VerticaQueryTransformer)
                .GetNestedType("VerticaQueryTransformerVisitor", BindingFlags.NonPublic)
                .GetMethod("TransformQuery", BindingFlags.Public | BindingFlags.Static);
            return (SqlQuery)transform.Invoke(null, new object[] { SqlQueryParserProxy.ParseQuery(sql) });
        }

        [Fact]
        public void RebuiltGroupByQueryStillHasSafeNullRewritten()
        {
            SqlQuery query = Transform("SELECT t.a, t.b FROM t WHERE SN(t.c, 0) > 1 GROUP BY t.a");

            Assert.Equal(2, query.GroupByClause.Columns.Count);
            string sql = query.ToString().ToUpperInvariant();
            Assert.Contains("COALESCE(", sql);
            Assert.DoesNotContain("SN(", sql);
        }
    }
}
