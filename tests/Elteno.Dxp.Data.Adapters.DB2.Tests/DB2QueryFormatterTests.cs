using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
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
            var mapping = new Dictionary<string, Tuple<string, string>> { ["t"] = Tuple.Create("SALES", "ORDERS") };

            string sql = DB2QueryFormatter.FormatQuery(query, new MutableDataSchema().AsImmutable(), mapping, out Dictionary<string, SqlConstantValue> parameters);

            Assert.Contains("\"SALES\".\"ORDERS\" AS \"t\"", sql);
            Assert.StartsWith("SELECT \"", sql.Trim());
            Assert.DoesNotContain("TOP", sql);
            Assert.EndsWith("FETCH FIRST 5 ROWS ONLY", sql.Trim());
            Assert.Empty(parameters);
        }
    }
}
