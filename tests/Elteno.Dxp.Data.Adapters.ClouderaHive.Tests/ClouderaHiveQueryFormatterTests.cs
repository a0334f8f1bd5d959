using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive.Tests
{
    /// <summary>
    /// The HiveQL the Cloudera Hive adapter sends for a query: identifiers in back ticks, and the
    /// aggregations Hive lacks written with the ones it has.
    /// </summary>
    public sealed class ClouderaHiveQueryFormatterTests
    {
        private static string Format(string sql)
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery(sql);
            return ClouderaHiveQueryFormatter.FormatQuery(query, new MutableDataSchema().AsImmutable());
        }

        [Fact]
        public void QueryQuotesIdentifiersWithBackTicks()
        {
            string sql = Format("SELECT t.name FROM t");

            Assert.Contains("`name`", sql);
            Assert.Contains("`t`", sql);
            Assert.DoesNotContain("\"", sql);
        }

        [Fact]
        public void AverageFirstAndLastAreRewritten()
        {
            // Avg is Sum / Count of the same expression; First and Last are Min and Max.
            string average = Format("SELECT Avg(t.x) AS a FROM t");
            Assert.Contains("SUM(", average.ToUpperInvariant());
            Assert.Contains("COUNT(", average.ToUpperInvariant());

            Assert.Contains("MIN(", Format("SELECT First(t.x) AS f FROM t").ToUpperInvariant());
            Assert.Contains("MAX(", Format("SELECT Last(t.x) AS l FROM t").ToUpperInvariant());
        }
    }
}
