/*
 * Checks that the Impala formatter writes a literal TRUE or FALSE WHERE condition as a comparison,
 * 1 = 1 or 1 = 0, at the end of the query text.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Impala.Tests
{
    /// <summary>
    /// The Impala query text for a constant WHERE condition.
    /// </summary>
    public sealed class ImpalaQueryFormatterTests
    {
        [Fact]
        public void ConstantWhereConditionsBecomeComparisons()
        {
            var schema = new MutableDataSchema();
            schema.AddTable("u1", "orders");

            // The third argument is the database name the query text is formatted for.
            string whereTrue = ImpalaQueryFormatter.FormatQuery(SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o WHERE TRUE"), schema.AsImmutable(), "sales");
            string whereFalse = ImpalaQueryFormatter.FormatQuery(SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM u1 AS o WHERE FALSE"), schema.AsImmutable(), "sales");

            // Trim removes any trailing whitespace or line break so that EndsWith sees the
            // condition as the last text.
            Assert.EndsWith("WHERE 1 = 1", whereTrue.Trim());
            Assert.EndsWith("WHERE 1 = 0", whereFalse.Trim());
        }
    }
}
