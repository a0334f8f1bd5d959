/*
 * Builds a one-table schema, parses a DAYNAME select against it with the Impala capabilities, and
 * checks the expected type that the parser gives the result column.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Impala.Tests
{
    /// <summary>
    /// The type of a calculated column that takes the day name of a date.
    /// </summary>
    public sealed class ImpalaDaynameTypeTests
    {
        [Theory]
        [InlineData("String")]
        [InlineData("DateTime")]
        public void DaynameGivesTextWhateverTheDateColumnsType(string columnType)
        {
            var schema = new MutableDataSchema();
            var table = schema.AddTable("t", "t");
            // The theory's text argument picks the column type, so the same query runs once over a
            // string column and once over a date-time column.
            table.AddColumn("d", columnType == "String" ? DataValueType.String : DataValueType.DateTime);

            SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT DAYNAME(t.d) FROM t", new ImpalaCapabilities(), schema.AsImmutable());

            Assert.Equal(DataValueType.String, query.SelectClause.Columns[0].Expression.ExpectedType);
        }
    }
}
