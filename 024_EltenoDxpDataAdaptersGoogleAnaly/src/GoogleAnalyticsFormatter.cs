/*
 * Turns a SQL query over a Google Analytics table into a GoogleAnalyticsQuery. Select columns are
 * split into dimensions and metrics by their GaColumnType attribute, while output metadata and
 * types keep the select order. A map records where each output column sits in the
 * dimensions-then-metrics order the request uses. The table's attributes supply the view id, an
 * optional segment definition and the date range kind, which GetDateRange resolves against today's
 * date or a prompted query parameter.
 */
namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

    internal static class GoogleAnalyticsFormatter
    {
        /// <summary>
        /// Carries the start and end dates that FormatQuery passes to the query.
        /// </summary>
        private sealed class DateRange
        {
            public DateRange(DateTime start, DateTime end)
            {
                this.Start = start;
                this.End   = end;
            }

            public DateTime Start { get; private set; }
            public DateTime End { get; private set; }
        }

        /// <summary>
        /// Parses the GaDateRangeKind attribute by enum member name, so a missing or unknown name
        /// throws. Relative ranges are computed from DateTime.Today, the local date at midnight.
        /// </summary>
        private static DateRange GetDateRange(DataTableSchema table, SqlParameterCollection queryParameters)
        {
            DateRangeKind rangeKind = (DateRangeKind)Enum.Parse(typeof(DateRangeKind), table.Attributes["GaDateRangeKind"]);
            DateTime today = DateTime.Today;

            switch (rangeKind)
            {
                case DateRangeKind.Today:
                    return new DateRange(today, today);

                case DateRangeKind.Yesterday:
                    DateTime yesterday = today.AddDays(-1);
                    return new DateRange(yesterday, yesterday);

                case DateRangeKind.LastWeek:
                    // The +7 keeps the remainder non-negative. With Sunday as first day and today
                    // a Wednesday, (3 - 0 + 7) % 7 = 3, giving today-10 (previous Sunday) to
                    // today-4 (previous Saturday).
                    var daysSinceLastWeekEnd = ((int)today.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                    return new DateRange(today.AddDays(-daysSinceLastWeekEnd - 7), today.AddDays(-daysSinceLastWeekEnd - 1));

                case DateRangeKind.LastMonth:
                    // AddDays(1 - Day) moves to the 1st of this month and AddMonths(-1) to the 1st
                    // of the previous one. AddDays(-Day) lands on the previous month's last day,
                    // so on day 15 it steps back 15 days.
                    return new DateRange(today.AddDays(1 - today.Day).AddMonths(-1), today.AddDays(-today.Day));
                
                case DateRangeKind.Last7Days:
                    // Both rolling ranges end yesterday, so today's partial data is left out.
                    return new DateRange(today.AddDays(-7), today.AddDays(-1));

                case DateRangeKind.Last30Days:
                    return new DateRange(today.AddDays(-30), today.AddDays(-1));

                case DateRangeKind.FixedInterval:
                    // Fixed dates are parsed with the invariant culture, so stored attributes must
                    // use that format or parsing throws FormatException.
                    return new DateRange(
                        DateTime.Parse(table.Attributes["GaDateRangeStart"], CultureInfo.InvariantCulture),
                        DateTime.Parse(table.Attributes["GaDateRangeEnd"], CultureInfo.InvariantCulture)
                    );

                case DateRangeKind.FixedStartDate:
                    return new DateRange(
                        DateTime.Parse(table.Attributes["GaDateRangeStart"], CultureInfo.InvariantCulture),
                        today
                    );

                case DateRangeKind.Prompt:
                    // A prompted range needs exactly two values, used as start and end; any other
                    // count falls back to the 30 days ending yesterday.
                    SqlParameterValue dateRangeValue = queryParameters["Date range"];

                    return dateRangeValue.Values.Count == 2 ?
                        new DateRange((DateTime)dateRangeValue.Values[0], (DateTime)dateRangeValue.Values[1]) :
                        new DateRange(today.AddDays(-30), today.AddDays(-1));

                default:
                    throw Internals.ExceptionHelper.InvalidOperation("Unexpected DateRange enum value.");
            }
        }

        public static GoogleAnalyticsQuery FormatQuery(SqlQuery query, DataSchema schema)
        {
            int? topCount = query.SelectClause.TopClause;

            List<Tuple<string, string, DataValueType, bool>> outputSettings = query.SelectClause.Columns.Select(column =>
            {
                // The cast requires every select expression to be a plain column reference; other
                // expressions throw InvalidCastException.
                SqlColumnName columnName = (SqlColumnName)column.Expression;

                string attr = columnName.Metadata.Attributes["GaColumnType"];

                string alias = string.IsNullOrWhiteSpace(column.Alias) ? columnName.ColumnName : column.Alias;

                return Tuple.Create(columnName.ColumnName, alias, columnName.ExpectedType, attr == "M"); // name, outputName, type, isMetric
            }).ToList();

            // Metrics are indexed after all dimensions. Selecting metric A, dimension B and metric
            // C gives numDimensions = 1 and a map of [1, 0, 2], the position of each output column
            // in B, A, C order.
            int numDimensions = outputSettings.Count(c => !c.Item4);
            int dimensionCount = 0, metricCount = 0;
            StdfTableMetadataBuilder outputMetadataBuilder = new StdfTableMetadataBuilder();
            List<int> mapOutputColumns = new List<int>();
            foreach (Tuple<string, string, DataValueType, bool> c in outputSettings) {
                outputMetadataBuilder.AddColumn(new StdfColumnMetadata(c.Item2, DataValueTypeConverter.ToSbdfValueType(c.Item3)));
                if (c.Item4) { // isMetric
                    mapOutputColumns.Add(numDimensions + metricCount);
                    ++metricCount;
                } else {
                    mapOutputColumns.Add(dimensionCount);
                    ++dimensionCount;
                }
            }

            // Only a single named table in the FROM clause is accepted; its schema is looked up by
            // that name.
            SqlTableNameReference outerTable = (SqlTableNameReference)query.FromClause.TableReference;
            var tableSchema = schema.Tables[outerTable.TableName.Name];
            string viewID = tableSchema.Attributes["GaViewId"];
            string advSegments = tableSchema.Attributes["GaSegmentDefinition"];
            // An empty segment attribute becomes null, so only a non-empty definition is passed
            // on.
            if (string.IsNullOrEmpty(advSegments)) {
                advSegments = null;
            }
            DateRange dateRange = GetDateRange(tableSchema, query.Parameters);

            // Dimension and metric name lists keep their relative select order, which the map
            // built above relies on.
            return new GoogleAnalyticsQuery(
                viewID,
                outputSettings.Where(c => !c.Item4).Select(c => c.Item1).ToList(), // !isMetric
                outputSettings.Where(c => c.Item4).Select(c => c.Item1).ToList(), // isMetric
                dateRange.Start, dateRange.End,
                advSegments,
                topCount,
                outputMetadataBuilder.Build(),
                outputSettings.Select(c => c.Item3).ToList(),
                mapOutputColumns
            );
        }
    }
}
