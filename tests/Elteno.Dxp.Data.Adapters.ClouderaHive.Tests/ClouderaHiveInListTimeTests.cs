/*
 * Shows how the formatter writes an IN list of date-time constants. Format builds a one-column
 * schema and may tag the column with an ExternalDataType attribute. It then parses a query with
 * two _DATETIME_ literals, runs ExternalTypePropagation and formats the result. With no attribute
 * the constants stay plain literals, and with TIMESTAMP each is wrapped in a cast to that type.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive.Tests
{
    /// <summary>
    /// An IN list of date-time constants on a date-time column, as a filter on such a column sends it.
    /// </summary>
    public sealed class ClouderaHiveInListTimeTests
    {
        private static string Format(string externalDataType)
        {
            var schema = new MutableDataSchema();
            var table = schema.AddTable("t", "t");
            var column = table.AddColumn("d", DataValueType.DateTime);
            // Null leaves the attribute off entirely, which is the case where the column type is
            // unknown.
            if (externalDataType != null)
            {
                column.Attributes.Add("ExternalDataType", externalDataType);
            }

            DataSchema immutable = schema.AsImmutable();
            SqlQuery query = SqlQueryParserProxy.ParseQuery(
                "SELECT t.d FROM t WHERE t.d IN (_DATETIME_('2020-01-01 00:00:00'), _DATETIME_('2020-02-01 00:00:00'))",
                new ClouderaHiveCapabilities(), immutable);
            // The propagation pass runs before formatting, so the formatter sees the column's
            // external type on the IN list's constants.
            return ClouderaHiveQueryFormatter.FormatQuery(ExternalTypePropagation.Execute(query), immutable);
        }

        [Fact]
        public void ConstantsAreCastToTheColumnTypeOnlyWhenItIsKnown()
        {
            string withoutType = Format(null);
            Assert.Contains("2020-02-01", withoutType);
            // ToUpperInvariant makes the check catch a cast written in any letter case.
            Assert.DoesNotContain("CAST", withoutType.ToUpperInvariant());

            Assert.Contains("AS TIMESTAMP)", Format("TIMESTAMP"));
        }
    }
}
