/*
 * Turns a parsed SQL query against a schema table into a GA4Query. Selected columns are split into
 * dimensions and metrics by their ColumnType attribute. The property id, segment definition and
 * date range come from the table's attributes. The result also carries output metadata in the
 * query's column order, plus one ordinal per column that maps it into a dimensions-first,
 * metrics-after layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.GA4 {
	internal static class GA4Formatter {
		private class DateRange {
			public DateRange(DateTime start, DateTime end) {
				Start = start;
				End = end;
			}
			public DateTime Start { get; private set; }
			public DateTime End { get; private set; }
		}

		public static GA4Query FormatQuery(SqlQuery query, DataSchema schema) {
			int? maxRows = query.SelectClause.TopClause;

			// Each selected column must be a plain column name, because the cast fails on any
			// other expression. A blank alias falls back to the column name.
			var resultColumns = query.SelectClause.Columns.Select(column => {
				var name = (SqlColumnName) column.Expression;
				var columnType = name.Metadata.Attributes["ColumnType"];
				return new { Name = name.ColumnName, Alias = string.IsNullOrWhiteSpace(column.Alias) ? name.ColumnName : column.Alias, Type = name.ExpectedType, IsMetric = columnType == "M" };
			}).ToList();

			int dimensionCount = resultColumns.Count(c => !c.IsMetric);
			int currentDimension = 0;
			int currentMetric = 0;
			var tableMetadataBuilder = new StdfTableMetadataBuilder();
			// Example: selecting metric m1, dimension d1 and metric m2 gives dimensionCount 1 and
			// ordinals [1, 0, 2], because metrics are numbered after all dimensions.
			var columnOrdinals = new List<int>();
			foreach (var column in resultColumns) {
				tableMetadataBuilder.AddColumn(new StdfColumnMetadata(column.Alias, DataValueTypeConverter.ToSbdfValueType(column.Type)));
				if (column.IsMetric) {
					columnOrdinals.Add(dimensionCount + currentMetric);
					currentMetric++;
				} else {
					columnOrdinals.Add(currentDimension);
					currentDimension++;
				}
			}
			var fromClause = (SqlTableNameReference) query.FromClause.TableReference;
			var table = schema.Tables[fromClause.TableName.Name];
			var propertyId = table.Attributes["PropertyId"];
			var segmentDefinition = table.Attributes["SegmentDefinition"];
			// An empty segment attribute becomes null, so GA4Query gets null instead of an empty
			// string.
			if (string.IsNullOrEmpty(segmentDefinition)) {
				segmentDefinition = null;
			}
			var dateRange = GetDateRange(table, query.Parameters);
			return new GA4Query(propertyId, resultColumns.Where(c => !c.IsMetric).Select(c => c.Name).ToList(), resultColumns.Where(c => c.IsMetric).Select(c => c.Name).ToList(), dateRange.Start, dateRange.End, segmentDefinition, maxRows, tableMetadataBuilder.Build(), resultColumns.Select(c => c.Type).ToList(), columnOrdinals);
		}

		private static DateRange GetDateRange(DataTableSchema table, SqlParameterCollection queryParameters) {
			var dateRangeKind = (DateRangeKind) Enum.Parse(typeof(DateRangeKind), table.Attributes["DateRangeKind"]);
			var now = DateTime.Today;
			switch (dateRangeKind) {
				case DateRangeKind.Today:
					return new DateRange(now, now);
				case DateRangeKind.Yesterday:
					var yesterday = now.AddDays(-1);
					return new DateRange(yesterday, yesterday);
				case DateRangeKind.LastWeek:
					// This counts the days back to the culture's first day of the week. For
					// Wednesday with Monday first it gives 2, so the range runs from the Monday
					// through the Sunday of the previous week.
					var daysSinceLastWeek = ((int)now.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
					return new DateRange(now.AddDays(-daysSinceLastWeek - 7), now.AddDays(-daysSinceLastWeek - 1));
				case DateRangeKind.LastMonth:
					// On day 15 of a month, AddDays(-15) lands on the previous month's last day.
					// AddDays(-14) lands on this month's first day, which AddMonths(-1) moves back
					// one month.
					return new DateRange(now.AddDays(1 - now.Day).AddMonths(-1), now.AddDays(-now.Day));
				case DateRangeKind.Last7Days:
					return new DateRange(now.AddDays(-7), now.AddDays(-1));
				case DateRangeKind.Last30Days:
					return new DateRange(now.AddDays(-30), now.AddDays(-1));
				case DateRangeKind.FixedInterval:
					return new DateRange(DateTime.Parse(table.Attributes["DateRangeStart"], CultureInfo.InvariantCulture), DateTime.Parse(table.Attributes["DateRangeEnd"], CultureInfo.InvariantCulture));
				case DateRangeKind.FixedStartDate:
					return new DateRange(DateTime.Parse(table.Attributes["DateRangeStart"], CultureInfo.InvariantCulture), now);
				case DateRangeKind.Prompt:
					var value = queryParameters["Date range"];
					// If the Date range parameter does not have exactly two values, this falls
					// back to the Last30Days window.
					if (value.Values.Count != 2) {
						return new DateRange(now.AddDays(-30), now.AddDays(-1));
					}
					return new DateRange((DateTime) value.Values[0], (DateTime) value.Values[1]);
			}
			throw ExceptionHelper.InvalidOperation("Unexpected DateRange enum value.");
		}
	}
}
