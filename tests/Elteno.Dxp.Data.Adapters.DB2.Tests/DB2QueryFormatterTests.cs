/*
 * Checks the query formatter. It takes a parsed query, a schema, and a map from logical table
 * names to a schema and table pair. It returns SQL together with a dictionary of constants it
 * pulled out as parameters. The second test first runs the adapter-specific pass that removes
 * ORDER BY from subqueries and then formats the result, so both stages are exercised together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.DB2.Tests
{
    /// <summary>
    /// The SQL the DB2 adapter sends for a query: tables under their DB2 schema, an alias on
    /// every table, and the row limit as a trailing FETCH FIRST clause.
    /// </summary>
    public sealed class DB2QueryFormatterTests
    {
        [Fact]
        public void QueryNamesTheMappedTableAndLimitsRowsAtTheEnd()
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) t.name FROM t");
            // Maps the logical table t to schema SALES and table ORDERS. The formatter quotes both
            // parts and keeps t as the alias.
            var mapping = new Dictionary<string, Tuple<string, string>> { ["t"] = Tuple.Create("SALES", "ORDERS") };

            string sql = DB2QueryFormatter.FormatQuery(query, new MutableDataSchema().AsImmutable(), mapping, out Dictionary<string, SqlConstantValue> parameters);

            Assert.Contains("\"SALES\".\"ORDERS\" AS \"t\"", sql);
            Assert.StartsWith("SELECT \"", sql.Trim());
            Assert.DoesNotContain("TOP", sql);
            Assert.EndsWith("FETCH FIRST 5 ROWS ONLY", sql.Trim());
            // The query has no constants, so none are collected as parameters.
            Assert.Empty(parameters);
        }

        [Fact]
        public void SubqueryOrderByIsDroppedUnlessATopPicksRowsByIt()
        {
            // Three ORDER BY clauses: one in the FROM subquery without TOP, one in the IN subquery
            // with TOP (2), and one on the outer query.
            SqlQuery query = SqlQueryParserProxy.ParseQuery(
                "SELECT s.name FROM (SELECT t.name FROM t ORDER BY name) AS s WHERE s.name IN (SELECT TOP (2) u.name FROM u ORDER BY id) ORDER BY name");

            // TryTransform returns the transformation types that failed, so None means the
            // requested removal succeeded.
            var failed = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.RemoveOrderByInSubqueries, out SqlQuery transformed);
            string sql = DB2QueryFormatter.FormatQuery(transformed, new MutableDataSchema().AsImmutable(), new Dictionary<string, Tuple<string, string>>(), out _);

            Assert.Equal(AdapterSpecificTransformations.Types.None, failed);
            // Only ORDER BY id, which TOP (2) depends on, and the outer ORDER BY name remain, in
            // that order. The FROM subquery's ORDER BY name is gone.
            Assert.Equal(new[] { "ORDER BY \"id\"", "ORDER BY \"name\"" }, Regex.Matches(sql, "ORDER BY \"\\w+\"").Cast<Match>().Select(m => m.Value));
            // The inner TOP (2) is written as FETCH FIRST inside its own subquery.
            Assert.Contains("FETCH FIRST 2 ROWS ONLY", sql);
        }
    }
}
