/*
 * Builds the JSON bundles behind a web data overview panel and applies the edits the panel sends
 * back. The bundles describe a table, a selected column or hierarchy, per-column statistics,
 * null-value counts, a window of hierarchy nodes, and theme colours. Incoming requests are
 * JsonBundle arguments whose "tableId" and "columnId" GUIDs are resolved through the DataManager
 * by the TryGet helpers before any work starts. GetColumnBundle is the largest path: it calls the
 * sort-order, formatting, data-type and stats-type helpers in turn and nests their results into
 * one bundle. The only shared state is a static dictionary of formatter-settings factories whose
 * keys match the command ids that CreateFormattingBundle emits. ValidateNullValueSettings runs the
 * same parse and validate steps as ReplaceNullValues but never changes the column.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using DataOverview = Elteno.Dxp.Application.DataOverview;
using DataColumnType = Elteno.Dxp.Data.DataColumnType;
using EltenoDataProperties = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Stateless apart from the static formatter-settings dictionary, so every method can be called
	/// in any order; each one works only on the arguments and model objects passed in.
	/// </summary>
	static class DataOverviewUtils
	{
       
        /// <summary>
        /// Maps a formatting command id such as "ColumnFormattingNumberPercentage" to a factory, so
        /// each lookup builds a fresh settings object instead of sharing one; the keys are the same
        /// strings InsertAvailableFormattingOptions produces through CreateFormattingBundle.
        /// </summary>
        public static Dictionary<string, Func<IFormatterSettings>> FormatterSettingsCreators
        {
            get { return formatterSettingsCreators; }
        }

        /// <summary>
        /// Gets whether the sort order is enabled for the data column.
        /// </summary>
        public static bool IsSortOrderEnabled(DataColumn column)
        {
            // For tags columns only a custom sort order is possible, so the check depends solely
            // on whether custom sort order is allowed. For any other column the check requires a
            // string column that is not an Imported column, not of column type 128, and not sorted by
            // an external system.
            if (column.Properties.ColumnType == DataColumnType.Tags)
            {
                return IsCustomSortOrderEnabled(column);
            }
            else
            {
                // For example, a String column of type Calculated passes as long as its values do
                // not use an external sort order, while an Integer column fails at the first test
                // whatever its column type is.
                return column.DataType == DataType.String &&
                    column.Properties.ColumnType != (DataColumnType)128 &&
                    column.Properties.ColumnType != DataColumnType.Imported &&
                    !column.Values.UseSortOrderDefinedByExternalSystem;
            }
        }

        /// <summary>
        /// Returns the first null-replacement expression on the column, or null when there is none;
        /// the result decides which entry GetNullSettings marks as selected.
        /// </summary>
        public static ReplaceNullValuesConversion GetReplaceNullValueType(DataColumn column)
        {
            return (ReplaceNullValuesConversion)column.ConversionExpressions.FirstOrDefault(
                n => n.ExpressionType == ConversionExpressionType.ReplaceNullValues);
        }

        /// <summary>
        /// Replaces any null-value conversions on the column with the single one described by
        /// settings["conversion"], inside one column transaction. A column therefore carries at
        /// most one ReplaceNullValues expression after this runs.
        /// </summary>
        public static void ReplaceNullValues(DataColumn column, JsonBundle settings)
        {
            column.Transactions.ExecuteTransaction(() =>
            {
                // The matches are copied into a list first, so removal does not happen while the
                // Where query is still enumerating the same ConversionExpressions collection.
                List<ConversionExpression> nullValueConversions = new List<ConversionExpression>();
                nullValueConversions.AddRange(column.ConversionExpressions.Where(
                    n => n.ExpressionType == ConversionExpressionType.ReplaceNullValues));
                foreach (ConversionExpression c in nullValueConversions){
                    column.ConversionExpressions.Remove(c);
                }

                // Add the new setting
                string conversion = settings.GetString("conversion");
                // An unknown or missing conversion name matches no case, so the column ends with
                // no null replacement at all, the same result as "None".
                switch (conversion)
                {
                    case "None":
                        break;
                    case "ReplaceNullWithSpecificValue":
                        // The type's default value is the fallback when no "value" string is
                        // supplied; for example, a request without "value" on an Integer column
                        // uses that type's DefaultValue.
                        DataType type = column.Properties.DataType;
                        object defaultValue = type.DefaultValue;
                        string valueString = settings.GetString("value");
                        if (valueString != null)
                        {
                            // A value the column formatter cannot parse exits the transaction body
                            // early; the old conversions have already been removed, so no
                            // conversion is added.
                            if (!column.Properties.Formatter.TryParse(valueString, out defaultValue))
                            {
                                return;
                            }
                        }
                        // A null value, whether the type default or a parsed one, also exits
                        // without adding a conversion.
                        if (defaultValue == null)
                        {
                            return;
                        }
                        string errorMessage;
                        // The value must pass the data type's own validation; the error message is
                        // discarded here because ValidateNullValueSettings is what reports
                        // problems to the client.
                        if (!type.Validate(defaultValue, out errorMessage))
                        {
                            return;
                        }
                        column.ConversionExpressions.Add(new ReplaceNullValuesWithSpecficValueConversion(type, defaultValue));
                        break;
                    case "ReplaceNullWithPreviousValue":
                        column.ConversionExpressions.Add(new ReplaceNullValuesWithPreviousValueConversion());
                        break;
                    case "ReplaceNullWithNextValue":
                        column.ConversionExpressions.Add(new ReplaceNullValuesWithNextValueConversion());
                        break;
                    case "ReplaceNullWithAverage":
                        column.ConversionExpressions.Add(new ReplaceNullValuesWithAverageConversion());
                        break;
                    case "ReplaceNullWithMedian":
                        column.ConversionExpressions.Add(new ReplaceNullValuesWithMedianConversion());
                        break;
                }
            });
        }

        /// <summary>
        /// Answers {"ok": bool, "error"?: string} for a proposed null-replacement setting without
        /// touching the column. An unknown column or an unknown conversion name yields ok=false
        /// with no error text.
        /// </summary>
        public static JsonBundle ValidateNullValueSettings(DataOverview dataOverview, JsonBundle settings)
        {
            DataColumn column;
            if (!TryGetColumn(dataOverview.Context.GetService<DataManager>(), settings, out column))
            {
                return new JsonBundle { { "ok", false } };
            }

            string conversion = settings.GetString("conversion");
            switch (conversion)
            {
                case "None":
                    return new JsonBundle { { "ok", true } };
                case "ReplaceNullWithSpecificValue":
                    DataType type = column.Properties.DataType;
                    object defaultValue = type.DefaultValue;
                    string valueString = settings.GetString("value");
                    // Unlike ReplaceNullValues, an empty string is treated here like a missing
                    // value, so the type default is checked instead of parsing "".
                    if (!String.IsNullOrEmpty(valueString))
                    {
                        if (!column.Properties.Formatter.TryParse(valueString, out defaultValue))
                        {
                            IDataFormatter formatter = column.Properties.Formatter;
                            return new JsonBundle
                            {
                                { "ok", false },
                                { "error", type.GetParseErrorMessage(formatter) },
                            };
                        }
                    }
                    // A null value is reported as ok here, even though ReplaceNullValues adds no
                    // conversion in that case.
                    if (defaultValue == null)
                    {
                        return new JsonBundle { { "ok", true } };
                    }
                    string errorMessage;
                    // The error text comes from the type's parse-error message for the column
                    // formatter, so a validation failure and a parse failure show the same
                    // message.
                    if (!type.Validate(defaultValue, out errorMessage))
                    {
                        IDataFormatter formatter = column.Properties.Formatter;
                        return new JsonBundle
                        {
                            { "ok", false },
                            { "error", type.GetParseErrorMessage(formatter) },
                        };
                    }
                    return new JsonBundle { { "ok", true } };
                case "ReplaceNullWithAverage":
                case "ReplaceNullWithMedian":
                case "ReplaceNullWithPreviousValue":
                case "ReplaceNullWithNextValue":
                    return new JsonBundle { { "ok", true } };
            }
            // Reached only for conversion names none of the cases list, including a null
            // "conversion".
            return new JsonBundle { { "ok", false } };
        }

        /// <summary>
        /// The AllowCustomSortOrder read happens while a
        /// DataViewEvaluationOnApplicationThreadSuppression is in scope; the using block disposes
        /// it even if the read throws.
        /// </summary>
        public static bool IsCustomSortOrderEnabled(DataColumn column)
        {
            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                return column.AllowCustomSortOrder;
            }
        }

        /// <summary>
        /// Formatting is offered only for types other than String and Binary, and only when the
        /// column formatter derives from DataFormatterBase and the data type maps to a formatting
        /// type. For example, a Date column with a standard formatter returns true.
        /// </summary>
        public static bool IsFormattingEnabled(DataColumn column)
        {
            if (column.DataType == DataType.String ||
                column.DataType == DataType.Binary)
            {
                return false;
            }
            var formatter = column.Properties.Formatter as DataFormatterBase;
            var formattingType = column.DataType.GetFormattingType();
            if (formatter == null || !formattingType.HasValue)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the panel-level bundle. A null table (All mode), an external cube, or a
        /// multi-selection turns on the disabled-content state with an image and a text. Table
        /// metadata is added whenever a table exists. The selected column or hierarchy bundle is
        /// filled only when exactly one column is selected.
        /// </summary>
        public static JsonBundle GetSettingsBundle(DataOverview dataOverview, DataTable dataTable, IEnumerable<DataColumn> selectedColumns, bool hasVisibleDataTables, JsonBundle labelExpressionSettings)
        {
            var settings = new JsonBundle();
            var selectedColumnsList = selectedColumns.ToList();

            // Both sub-branches disable content with the same image and differ only in the
            // message: no visible tables at all, or All mode with tables present.
            if (dataTable == null) // dataPanel is in All Mode and no datatable is visible.
            {
                if (!hasVisibleDataTables)
                {
                    settings["recommendations"] = false;
                    settings["contentDisabled"] = true;
                    settings["contentDisabledImage"] = "Images/EmptyState/Empty_column.svg";
                    settings["contentDisabledText"] = WebControlResources.DataOverviewWebView_DisabledForNoDataTable;
                }
                else
                {
                    settings["recommendations"] = false;
                    settings["contentDisabled"] = true;
                    settings["contentDisabledImage"] = "Images/EmptyState/Empty_column.svg";
                    settings["contentDisabledText"] = WebControlResources.DataOverviewWebView_DisabledForAllMode;
                }
            }
            else if (dataTable.IsExternalCube)
            {
                settings["recommendations"] = false;
                settings["contentDisabled"] = true;
                settings["contentDisabledImage"] = "Images/EmptyState/Empty_cube.svg";
                settings["contentDisabledText"] = WebControlResources.DataOverviewWebView_DisabledForCubes;
            }
            else if (selectedColumnsList.Count > 1)
            {
                // Multi-selection is the only disabled state that keeps recommendations on.
                settings["recommendations"] = true;
                settings["contentDisabled"] = true;
                settings["contentDisabledImage"] = "Images/EmptyState/Empty_column.svg";
                settings["contentDisabledText"] = WebControlResources.DataOverview_MultiselectEmptyState;
            }
            else if (dataTable.IsContinuousStreaming)
            {
                // A streaming table keeps its content enabled and only drops recommendations;
                // later it also gets showColumnValues=false.
                settings["recommendations"] = false;
            }

            if (dataTable != null)
            {
                settings["tableName"] = dataTable.Name;
                settings["tableId"] = dataTable.Id.ToString();
                settings["newAddData"] = true;
                settings["columnValuesMode"] = dataOverview.ValuesMode;
                // The same streaming flag also turns off the column values view.
                settings["showColumnValues"] = !dataTable.IsContinuousStreaming;

                var licenseManager = dataOverview.GetService<LicenseManager>();
                // Calculated-column insertion depends on the license feature, not on the table.
                settings["allowCalculatedColumn"] = licenseManager.IsEnabled(LicensedFeatures.InsertNewColumn);
            }

            JsonBundle selColumn = null;
            JsonBundle selHierachy = null;
            // The first selected column fills one of the two bundles; a second column finds one
            // already set, clears both and stops. For example, one selected column gives
            // tableMode=false, while zero or two give tableMode=true.
            foreach (var column in selectedColumnsList)
            {
                if (selColumn != null || selHierachy != null)
                {
                    selColumn = null;
                    selHierachy = null;
                    break;
                }
                if (column.IsHierarchyColumn)
                {
                    selHierachy = GetHierarchyBundle(column);
                }
                else
                {
                    selColumn = GetColumnBundle(column, labelExpressionSettings);
                }
            }
            // Table mode means no single column or hierarchy is being described.
            bool tableMode = selColumn == null && selHierachy == null;

            settings["tableMode"] = tableMode;
            settings["selectedColumn"] = selColumn;
            settings["selectedHierarchy"] = selHierachy;

            return settings;
        }

        /// <summary>
        /// Returns the null count and the list of replacement choices for one column, with
        /// "nullValueIndex" pointing at the active choice. An unresolved table or column yields an
        /// empty bundle.
        /// </summary>
        public static JsonBundle GetNullSettings(DataOverview dataOverview, JsonBundle args)
        {
            var settings = new JsonBundle();
			// Validate data table and column.
			DataTable table;
			DataColumn column;
			// Fails when either GUID is missing or malformed, or when either lookup misses.
			if (!TryGetTableAndColumn(dataOverview.Context.GetService<DataManager>(), args, out table, out column))
			{
				return settings;
			}

            // External tables are not queried; they get fixed zero counts and cannot change null
            // handling.
            if (table.IsExternal)
            {
                settings["nullValueCount"] = 0;
                settings["nullValueCountFormatted"] = "0";
                settings["allowChangeNullValue"] = false;
                settings["nullValueIndex"] = 0;
                return settings;
            }

            // Add statistics.
            string sql = Localization.FormatInvariant("SELECT Count() - Count({0}) FROM {1}", column.EscapedQualifiedName, table.NameEscapedForExpression);
            // The query counts all rows minus non-null values of the column, which gives the null
            // count; for example, 100 rows with 93 non-null values give 7. The value stays 0 if
            // the cursor yields no row.
            int nullCount = 0;
            using (var cursor = new DataRowCursor2(sql, table))
            {
                // The first sub-cursor carries the single aggregate of the SELECT, read as an int.
                var measure = (IDataRowCompatibleCursor<int>)cursor.Cursors[0];
                // Only the first row is read; the aggregate query has no grouping, so it has one
                // result row.
                while (cursor.MoveNext())
                {
                    nullCount = measure.CurrentValue;
                    break;
                }
            }
            settings["nullValueCount"] = nullCount;
            settings["nullValueCountFormatted"] = nullCount.ToString("N0", Localization.CurrentCulture);

            // The flag comes from the column itself, independent of which conversion is active.
            settings["allowChangeNullValue"] = column.AllowReplaceNullValues;
            var rnvType = GetReplaceNullValueType(column);
            var replaceTypes = new List<JsonBundle>();
            var none = new JsonBundle
            {
                { "id", ("None") },
                { "text", (WebControlResources.NullValueReplacement_None_Text) },
            };

            replaceTypes.Add(none);
            // No active conversion selects "None" at index 0; each later block sets the index when
            // the active conversion's ConversionType equals that entry's id.
            if (rnvType == null)
            {
                settings["nullValueIndex"] = 0;
            }
            var specificValue = new JsonBundle
            {
                { "id", ("ReplaceNullWithSpecificValue") },
                { "text", (WebControlResources.NullValueReplacement_SpecificValue_Text) },
            };
            replaceTypes.Add(specificValue);
            // The index values here (1, 2, 3, and 4, 5 below) equal each entry's position in
            // replaceTypes, because entries are added in that same order.
            if (rnvType != null && rnvType.ConversionType == specificValue.GetString("id"))
            {
                settings["nullValueIndex"] = 1;
                settings["nullValueSettings"] = rnvType.GetSettings(column);
            }
            var previous = new JsonBundle
            {
                { "id", ("ReplaceNullWithPreviousValue") },
                { "text", (WebControlResources.NullValueReplacement_NearestBefore_Text) },
            };

            replaceTypes.Add(previous);
            if (rnvType != null && rnvType.ConversionType == previous.GetString("id"))
            {
                settings["nullValueIndex"] = 2;
                settings["nullValueSettings"] = rnvType.GetSettings(column);
            }
            var next = new JsonBundle
            {
                { "id", ("ReplaceNullWithNextValue") },
                { "text", (WebControlResources.NullValueReplacement_NearestAfter_Text) },
            };

            replaceTypes.Add(next);
            if (rnvType != null && rnvType.ConversionType == next.GetString("id"))
            {
                settings["nullValueIndex"] = 3;
                settings["nullValueSettings"] = rnvType.GetSettings(column);
            }

            // Average and median are offered only for numeric columns, so they occupy positions 4
            // and 5 only when the list has six entries.
            if (column.DataType.IsNumeric)
            {
                var average = new JsonBundle
                {
                    { "id", ("ReplaceNullWithAverage") },
                    { "text", (WebControlResources.NullValueReplacement_Average) },
                };

                replaceTypes.Add(average);
                if (rnvType != null && rnvType.ConversionType == average.GetString("id"))
                {
                    settings["nullValueIndex"] = 4;
                    settings["nullValueSettings"] = rnvType.GetSettings(column);
                }
                var median = new JsonBundle
                {
                    { "id", ("ReplaceNullWithMedian") },
                    { "text", (WebControlResources.NullValueReplacement_Median) },
                };

                replaceTypes.Add(median);
                if (rnvType != null && rnvType.ConversionType == median.GetString("id"))
                {
                    settings["nullValueIndex"] = 5;
                    settings["nullValueSettings"] = rnvType.GetSettings(column);
                }
            }
            else
            {
                // A non-numeric column whose active conversion is average or median has no
                // matching entry in the list, so the selection falls back to "None" at index 0.
                if (rnvType != null)
                {
                    if (rnvType.ConversionType == "ReplaceNullWithAverage" || rnvType.ConversionType == "ReplaceNullWithMedian")
                    {
                        settings["nullValueIndex"] = 0;
                    }
                }
            }

            // The table id is taken from the column's ancestor, not from args; both should name
            // the same table after the lookup above.
            settings["tableId"] = column.Context.GetAncestor<DataTable>().Id.ToString();
            settings["id"] = column.Id.ToString();
            settings["nullValueTypes"] = replaceTypes;

            return settings;
        }
        

        /// <summary>
        /// Computes the statistics for one column and the statsType in args: "numeric", "timespan",
        /// "time", "categories" or "identifiers". The result has type plus measures/categories, an
        /// "info" message, or error info. A missing statsType or an unknown one throws.
        /// </summary>
        public static JsonBundle GetStats(DataOverview dataOverview, JsonBundle args)
        {
            var bundle = new JsonBundle();
            DataTable table;
            DataColumn column;
            // Captures table and column by reference; it is called only after TryGetTableAndColumn
            // has assigned both, and it adds nothing for external tables. The histogram is
            // requested with 20 bins.
            void AddHistogram()
            {
                if (!table.IsExternal)
                {
                    bundle["histogram"] = DataOverview.GetHistogram(column, 20);
                    bundle["canAddHistogram"] = dataOverview.Context.GetAncestor<DataPanel>().CanAddHistogram;
                }
            }

            if (!TryGetTableAndColumn(dataOverview.Context.GetService<DataManager>(), args, out table, out column))
            {
                return bundle;
            }
            // The table and column lookup runs before this check, so an unknown column returns an
            // empty bundle even when statsType is missing.
            var stats = args.GetString("statsType");
            if (stats == null)
            {
                throw ExceptionHelper.InvalidOperation("No statsType");
            }

            // Used to drop aggregations the column's data type does not support before any query
            // is built.
            var methodRegistry = table.Capabilites.MethodRegistry.TypeCheckMethodRegistry;

            try
            {
                switch (stats)
                {
                    case "numeric":
                        // Numeric and timespan request the same four aggregations; "time" below
                        // asks only for Min and Max.
                        var numericCandidates = new[]
                            {
                                new MeasureCandidate(EltenoDataProperties.MinAggregation_DisplayName, "Min"),
                                new MeasureCandidate(EltenoDataProperties.MaxAggregation_DisplayName, "Max"),
                                new MeasureCandidate(EltenoDataProperties.AverageAggregation_DisplayName, "Avg"),
                                new MeasureCandidate(EltenoDataProperties.MedianAggregation_DisplayName, "Median"),
                            };

                        IList<JsonBundle> numericMeasures;
                        // A non-null result is an execution error; measures is then not read, and
                        // the bundle carries error info instead.
                        var numericExecutionError = GetFormattedMeasures(methodRegistry, column, numericCandidates, out numericMeasures);
                        if (numericExecutionError != null)
                        {
                            AddErrorInfo(bundle, numericExecutionError);
                        }
                        else
                        {
                            // An empty list means either no aggregation applied to the type or
                            // every value came back null; both cases show the no-statistics
                            // message instead of a histogram.
                            if (numericMeasures.Count > 0)
                            {
                                bundle["type"] = stats;
                                bundle["measures"] = numericMeasures;

                                AddHistogram();
                            }
                            else
                            {
                                bundle["type"] = "info";
                                bundle["message"] = WebControlResources.DataOverview_NoStatisticsAvailable;
                            }
                        }
                        break;

                    case "timespan":
                        // Same flow as "numeric", with the timespan candidates.
                        var timeSpanCandidates = new[]
                            {
                                new MeasureCandidate(EltenoDataProperties.MinAggregation_DisplayName, "Min"),
                                new MeasureCandidate(EltenoDataProperties.MaxAggregation_DisplayName, "Max"),
                                new MeasureCandidate(EltenoDataProperties.AverageAggregation_DisplayName, "Avg"),
                                new MeasureCandidate(EltenoDataProperties.MedianAggregation_DisplayName, "Median"),
                            };

                        IList<JsonBundle> formattedTimeSpanMeasures;
                        var timeSpanExecutionError = GetFormattedMeasures(methodRegistry, column, timeSpanCandidates, out formattedTimeSpanMeasures);
                        if(timeSpanExecutionError != null)
                        {
                            AddErrorInfo(bundle, timeSpanExecutionError);
                        }
                        else
                        {
                            if (formattedTimeSpanMeasures.Count > 0)
                            {
                                bundle["type"] = stats;
                                bundle["measures"] = formattedTimeSpanMeasures;
                                AddHistogram();
                            }
                            else
                            {
                                bundle["type"] = "info";
                                bundle["message"] = WebControlResources.DataOverview_NoStatisticsAvailable;
                            }
                        }
                        break;

                    case "time":
                        // Only Min and Max are requested for dates and times.
                        var dateCandidates = new[]
                            {
                                new MeasureCandidate(EltenoDataProperties.MinAggregation_DisplayName, "Min"),
                                new MeasureCandidate(EltenoDataProperties.MaxAggregation_DisplayName, "Max"),
                            };

                        IList<JsonBundle> dateMeasures;
                        var dateExecutionError = GetFormattedMeasures(methodRegistry, column, dateCandidates, out dateMeasures);
                        if(dateExecutionError != null)
                        {
                            AddErrorInfo(bundle, dateExecutionError);
                        }
                        else
                        {
                            if (dateMeasures.Count > 0)
                            {
                                bundle["type"] = stats;
                                bundle["measures"] = dateMeasures;

                                AddHistogram();
                            }
                            else
                            {
                                bundle["type"] = "info";
                                bundle["message"] = WebControlResources.DataOverview_NoStatisticsAvailable;
                            }
                        }
                        break;

                    case "categories":
                        // Works only from a valid distinct-keys snapshot; an invalid snapshot
                        // reports its stored error.
                        if (column.Values.DistinctKeysSnapshot.IsValid)
                        {
                            int uniquecount = column.Values.DistinctKeysSnapshot.Count;
                            bundle["type"] = stats;
                            bundle["uniquecount"] = uniquecount.ToString("N0", Localization.CurrentCulture);
                            // With fewer than 6 distinct values all of them are listed. Otherwise
                            // up to 4 most and least common are listed, capped at half the count:
                            // 6 distinct values give 3 each, 9 or more give 4 each.
                            if (uniquecount < 6)
                            {
                                bundle["categories"] = DataOverview.GetAllCategories(column).Select(CreateCategoryBundle).ToList();
                            }
                            else
                            {
                                List<Tuple<string, object>> mostCategoriesTuple, leastCategoriesTuple;
                                DataOverview.GetMostAndLeastCommonCategories(column, Math.Min(4, uniquecount / 2),
                                    out mostCategoriesTuple, out leastCategoriesTuple);
                                bundle["topCategories"] = mostCategoriesTuple.Select(CreateCategoryBundle).ToList();
                                bundle["botCategories"] = leastCategoriesTuple.Select(CreateCategoryBundle).ToList();
                            }
                        }
                        else
                        {
                            AddErrorInfo(bundle, column.Values.DistinctKeysSnapshot.Error);
                        }
                        break;

                    case "identifiers":
                        // A column that cannot take the Identifiers category gets an info message
                        // even if the client asked for it.
                        if (!column.IsValidCategoryForColumn(ColumnCategory.Identifiers))
                        {
                            bundle["type"] = "info";
                            bundle["message"] = WebControlResources.DataOverview_NoStatisticsAvailable;
                        }
                        else if (column.Values.DistinctKeysSnapshot.IsValid)
                        {
                            bundle["type"] = stats;
                            List<JsonBundle> measures = new List<JsonBundle>();
                            var uniqueCountBundle = new JsonBundle();
                            uniqueCountBundle["measure"] = WebControlResources.DataOverview_IdentifiersUniqueCount;
                            uniqueCountBundle["value"] = column.Values.DistinctKeysSnapshot.Count;
                            measures.Add(uniqueCountBundle);
                            // The unique count is always listed; the row count is added only for
                            // tables that are not external.
                            if (!table.IsExternal)
                            {
                                var rowCountBundle = new JsonBundle();
                                rowCountBundle["measure"] = WebControlResources.DataOverview_IdentifiersRowCount;
                                rowCountBundle["value"] = table.RowCount;
                                measures.Add(rowCountBundle);
                            }
                            bundle["measures"] = measures;
                        }
                        else
                        {
                            AddErrorInfo(bundle, column.Values.DistinctKeysSnapshot.Error);
                        }
                        break;

                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown stats type '{0}'", stats);
                }
            }
            catch (ExpressionException ex)
            {
                // Expression errors raised while building the statistics are rethrown as
                // InvalidOperationException with the original as inner exception; other exception
                // types pass through unchanged.
                throw new InvalidOperationException("Internal error", ex);
            }
            return bundle;
        }

        /// <summary>
        /// A nodeId that cannot be converted is ignored, so the request has no effect.
        /// </summary>
        public static void ToggleExpandHierarchyNode(DataOverview dataOverview, JsonBundle args)
        {
            HierarchyNodeId expandNode;
            if (HierarchyNodeId.TryConvertFromJson(args.GetBundle("nodeId"), out expandNode))
            {
                dataOverview.ToggleExpandHierarchyNode(expandNode);
            }
        }

        /// <summary>
        /// Returns the slice of hierarchy view nodes from index low to high inclusive, plus the
        /// total count and the start index actually used. Missing "low" and "high" default to 0.
        /// </summary>
        public static JsonBundle GetHierarchyVisibleValues(HierarchyFilterView hierarchyView, bool initial, JsonBundle args)
        {
            int low = args.GetInt("low", 0);
            int high = args.GetInt("high", 0);
            var viewNodes = hierarchyView.ViewNodes;
            // On the initial request a window that runs past the end is slid back while low stays
            // non-negative. For example, with 10 nodes, low=8 and high=12 give shift=min(8,3)=3,
            // so the window becomes 5..9.
            if (initial == true && high >= viewNodes.Count)
            {
                var shift = Math.Min(low, high - viewNodes.Count + 1);
                low -= shift;
                high -= shift;
            }
            var visibleItems = new List<JsonBundle>();
            // The loop also stops at the node count, so a window past the end yields fewer items;
            // a low beyond the count yields none.
            for (int i = low; i < viewNodes.Count && i <= high; ++i)
            {
                var item = viewNodes[i];
                var bundle = new JsonBundle();
                bundle["NodeId"] = item.NodeId.CreateJsonBundle();
                bundle["Text"] = item.FormattedValue;
                bundle["IsLeaf"] = item.HierarchyFilterViewNodeType == HierarchyFilterViewNodeType.Leaf;
                // Nodes are always sent as not in progress.
                bundle["IsInProgress"] = false;
                bundle["IsExpanded"] = item.IsExpanded;
                bundle["Level"] = item.Level;
                visibleItems.Add(bundle);
            }
            return new JsonBundle
            {
                ["TotalVisibleValues"] = viewNodes.Count,
                ["TopIndex"] = low,
                ["Items"] = visibleItems.ToArray()
            };
        }

        /// <summary>
        /// Returns false when "tableId" is missing or not a GUID, or when no table has that id;
        /// table is then null.
        /// </summary>
        public static bool TryGetTable(DataManager dataManager, JsonBundle args, out DataTable table)
        {
            table = null;
            Guid tableId;
            if (!args.TryGetGuid("tableId", out tableId))
            {
                return false;
            }
            return dataManager.Tables.TryGetValue(tableId, out table);
        }

        /// <summary>
        /// column is set to null first, so it is null on every failure path; table may still be set
        /// when only the column lookup fails.
        /// </summary>
        public static bool TryGetTableAndColumn(DataManager dataManager, JsonBundle args, out DataTable table, out DataColumn column)
        {
            column = null;
            if (!TryGetTable(dataManager, args, out table))
            {
                return false;
            }
            Guid columnId;
            if (!args.TryGetGuid("columnId", out columnId))
            {
                return false;
            }
            return table.Columns.TryGetValue(columnId, out column);
        }

        /// <summary>
        /// Same lookup as TryGetTableAndColumn, with the table discarded.
        /// </summary>
        public static bool TryGetColumn(DataManager dataManager, JsonBundle args, out DataColumn column)
        {
            DataTable table;
            return TryGetTableAndColumn(dataManager, args, out table, out column);
        }

        /// <summary>
        /// Lists the data types a column may switch to, in display order, and reports the positions
        /// of the current and original types. An index stays -1 if its type is not in the list.
        /// </summary>
        public static List<JsonBundle> GetDataTypesBundle(DataType currentDataType, DataType originalDataType, out int currentDataTypeIndex, out int originalDataTypeIndex)
        {
            currentDataTypeIndex = -1;
            originalDataTypeIndex = -1;
            List<JsonBundle> data = new List<JsonBundle>();

            int index = 0;
            // When both types are Binary the list contains Binary alone, so both indexes are 0.
            if (currentDataType == DataType.Binary && originalDataType == DataType.Binary)
            {
                var bundle = new JsonBundle
                {
                    {"id", DataType.Binary.Name},
                    {"text", DataType.Binary.Name},
                };
                data.Add(bundle);
                currentDataTypeIndex = 0;
                originalDataTypeIndex = 0;
            }
            else
            {
                foreach (DataType dataType in DataType.AvailableDataTypesInDisplayOrder)
                {
                    // Binary is listed only if the current or the original type is Binary. For
                    // example, for a current Integer and an original String column, Binary is
                    // skipped and the indexes count only the listed types.
                    if (currentDataType == DataType.Binary ||
                        originalDataType == DataType.Binary ||
                        dataType != DataType.Binary)
                    {
                        var bundle = new JsonBundle
                        {
                            {"id", dataType.Name},
                            {"text", dataType.Name},
                        };
                        data.Add(bundle);

                        // index grows only for listed types, so it always matches the entry's
                        // position in data.
                        if (dataType == currentDataType)
                        {
                            currentDataTypeIndex = index;
                        }

                        if (dataType == originalDataType)
                        {
                            originalDataTypeIndex = index;
                        }

                        ++index;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// The Number keys follow "ColumnFormatting" + "Number" + a NumberFormatCategory name, plus
        /// DatePart; Time, DateTime and Date each have a standard and a Custom key, and so does
        /// TimeSpan. The Boolean key is the only one with a single entry.
        /// </summary>
        private static Dictionary<string, Func<IFormatterSettings>> GetFormatterSettingsCreators()
        {
            return new Dictionary<string, Func<IFormatterSettings>>
            {
                { "ColumnFormattingNumberGeneral", () => new NumberSettings(NumberFormatCategory.General) },
                { "ColumnFormattingNumberNumber", () => new NumberSettings(NumberFormatCategory.Number) },
                { "ColumnFormattingNumberPercentage", () => new NumberSettings(NumberFormatCategory.Percentage) },
                { "ColumnFormattingNumberCurrency", () => new NumberSettings(NumberFormatCategory.Currency) },
                { "ColumnFormattingNumberScientific", () => new NumberSettings(NumberFormatCategory.Scientific) },
                { "ColumnFormattingNumberCustom", () => new NumberSettings(NumberFormatCategory.Custom) },
                { "ColumnFormattingNumberDatePart", () => new DatePartSettings() },
                { "ColumnFormattingTime", () => new DateSettings(FormattingTypes.Time, false, CultureInfo.CurrentCulture) },
                { "ColumnFormattingTimeCustom", () => new DateSettings(FormattingTypes.Time, true, CultureInfo.CurrentCulture) },
                { "ColumnFormattingDateTime", () => new DateSettings(FormattingTypes.DateTime, false, CultureInfo.CurrentCulture) },
                { "ColumnFormattingDateTimeCustom", () => new DateSettings(FormattingTypes.DateTime, true, CultureInfo.CurrentCulture) },
                { "ColumnFormattingDate", () => new DateSettings(FormattingTypes.Date, false, CultureInfo.CurrentCulture) },
                { "ColumnFormattingDateCustom", () => new DateSettings(FormattingTypes.Date, true, CultureInfo.CurrentCulture) },
                { "ColumnFormattingTimeSpan", () => new TimeSpanSettings(false) },
                { "ColumnFormattingTimeSpanCustom", () => new TimeSpanSettings(true) },
                { "ColumnFormattingBoolean", () => new BooleanSettings() },
            };
        }

        /// <summary>
        /// Runs the requested aggregations on the column and returns the display-name/value pairs
        /// as bundles. The return value is the execution error, or null on success, in which case
        /// formattedMeasures is never null.
        /// </summary>
        private static ViewHandleError GetFormattedMeasures(ITypeCheckMethodRegistry methodRegistry, DataColumn column, IEnumerable<MeasureCandidate> requestedMeasures, out IList<JsonBundle> formattedMeasures)
        {
            formattedMeasures = null;
            // Only candidates the registry reports as aggregations for the column's data type are
            // kept, in their requested order.
            var candidates = requestedMeasures.Where(m => methodRegistry.HasAggregationMethod(m.Name, column.DataType)).ToList();
            // Returns an empty list with no error; the caller turns that into the no-statistics
            // message.
            if (!candidates.Any())
            {
                // No aggregation methods are applicable - return instead of submitting an expression like 'First([My String Column])'.
                formattedMeasures = new List<JsonBundle>();
                return null;
            }

            IList<string> rawMeasures;
            var executionError = DataOverview.GetFormattedMeasures(column, candidates.Select(mc => mc.Name), out rawMeasures);
            if (executionError != null)
            {
                return executionError;
            }

            // Display names are paired with results by position; pairs whose value is null are
            // dropped. For example, Min, Max and Avg with results "1", "9" and null yield two
            // measures.
            formattedMeasures = candidates.Select(mc => mc.DisplayName).Zip(rawMeasures, Tuple.Create)
                .Where(t => t.Item2 != null)
                .Select(CreateMeasureBundle)
                .ToList();

            return null;
        }

        /// <summary>
        /// Pairs an aggregation's display text with the method name sent to the data layer;
        /// equality and hashing use the Name alone.
        /// </summary>
        class MeasureCandidate : IEquatable<MeasureCandidate>
        {
            public MeasureCandidate(IPublicMethod method)
            {
                DisplayName = method.DisplayName;
                Name = method.Name;
            }

            public MeasureCandidate(string displayName, string name)
            {
                DisplayName = displayName;
                Name = name;
            }

            public string DisplayName
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            /// <summary>
            /// Ordinal hashing on Name matches the ordinal comparison of the == test in Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return Name.GetHashCodeOrdinal();
            }

            public override bool Equals(object rhs)
            {
                // Reference equality short-circuits; any other object falls back to the typed
                // Equals, which returns false for non-candidates and null.
                return this == rhs || Equals(rhs as MeasureCandidate);
            }

            public bool Equals(MeasureCandidate rhs)
            {
                if (rhs == null)
                {
                    return false;
                }
                return Name == rhs.Name;
            }
        }

        /// <summary>
        /// Builds the full description of one non-hierarchy column: identity, category choices,
        /// stats type, data types, sort order, formatting, geocoding, extra actions and aggregation
        /// settings. labelExpressionSettings is passed through unchanged.
        /// </summary>
        static JsonBundle GetColumnBundle(DataColumn column, JsonBundle labelExpressionSettings)
        {
            // Turns the geocoding menu tree into nested bundles by recursion; child lists and
            // command data are added only when present.
            JsonBundle Convert(ColumnGeocodingSettings.MenuEntry menuEntry)
            {
                var entryBundle = new JsonBundle();
                // The separator is recognised by reference to the shared Separator instance, not
                // by its contents.
                if (ReferenceEquals(menuEntry, ColumnGeocodingSettings.MenuEntry.Separator))
                {
                    entryBundle["separator"] = true;
                }
                else
                {
                    entryBundle["text"] = menuEntry.Title;
                    entryBundle["enabled"] = menuEntry.Enabled;
                    entryBundle["tooltip"] = menuEntry.Tooltip;
                    entryBundle["checked"] = menuEntry.Check;
                    var children = new List<JsonBundle>();
                    foreach (var child in menuEntry.Children)
                    {
                        children.Add(Convert(child));
                    }
                    if (children.Count > 0)
                    {
                        entryBundle["children"] = children;
                    }
                    if (menuEntry.CommandId != null)
                    {
                        var data = new JsonBundle();
                        data["commandId"] = menuEntry.CommandId;
                        // Only the SetGeocoding command carries the hierarchy, representation and
                        // type it should apply.
                        if (menuEntry.CommandId == "SetGeocoding")
                        {
                            data["hierarchyName"] = menuEntry.HierarchyName;
                            data["representation"] = menuEntry.Representation;
                            data["type"] = menuEntry.Type;
                        }
                        entryBundle["data"] = data;
                    }
                }
                return entryBundle;
            }

            // The owning table is needed for the streaming check and for split support.
            var dataTable = column.Context.GetAncestor<DataTable>();

            var bundle = new JsonBundle();
            bundle["name"] = column.Name;
            bundle["description"] = column.Properties.Description;
            bundle["id"] = column.Id.ToString();
            bundle["dataType"] = column.DataType.Name;
            // The column's current category; it is always shown in the category list even if the
            // validity check would reject it.
            ColumnCategory columnType = ColumnCategories.GetCategory(column);
            bundle["category"] = columnType.ToString();
            bundle["allowChangeDataType"] = column.AllowChangeDataType;
            bundle["allowChangeNullValue"] = column.AllowReplaceNullValues;
            bundle["allowDelete"] = column.IsDeletable;
            bundle["labelExpressionSettings"] = labelExpressionSettings;

            if (column.Properties.ColumnType == DataColumnType.Calculated || column.Properties.ColumnType == DataColumnType.Binned)
            {
                var fullExpression = column.Properties.Expression;
                var maxExpressionLength = 250;

                // Long expressions are cut to 250 characters plus "..."; for example, a
                // 300-character expression becomes a 253-character preview.
                if (fullExpression.Length > maxExpressionLength)
                {
                    fullExpression = fullExpression.Substring(0, maxExpressionLength) + "...";
                }
                bundle["expressionPreview"] = fullExpression;

                bundle["isBinned"] = column.Properties.ColumnType == DataColumnType.Binned;
            }

            var categoriesBundle = new List<JsonBundle>();

            var count = 0;
            // categoryIndex counts only the categories that are shown, so it indexes into
            // categoriesBundle rather than into the full category list.
            foreach (var category in ColumnCategories.GetCategories())
            {
                // Only show possible categories
                if (category == columnType || column.IsValidCategoryForColumn(category))
                {
                    var categoryItemBundle = new JsonBundle();
                    categoryItemBundle["id"] = category.ToString();
                    categoryItemBundle["text"] = ColumnCategories.GetDisplayNameForCategory(category);
                    categoriesBundle.Add(categoryItemBundle);

                    if (category == columnType)
                    {
                        bundle["categoryIndex"] = count;
                    }
                    ++count;
                }
            }

            bundle["categories"] = categoriesBundle;
            // The statsType chosen here is the value the client later sends to GetStats.
            if (dataTable.IsContinuousStreaming)
            {
                // Statistics are not available for continuous streams.
                bundle["statsType"] = null;
            }
            else
            {
                // Numbers and Currency columns get numeric or timespan statistics. Time columns
                // get timespan or time statistics. Binary columns get none. Any other category
                // is decided by the data type alone.
                switch (columnType)
                {
                    case ColumnCategory.Numbers:
                    case ColumnCategory.Currency:
                        bundle["statsType"] = GetNumericStatsFromDataType(column.DataType);
                        break;

                    case ColumnCategory.Time:
                        bundle["statsType"] = GetTimeStatsFromDataType(column.DataType);
                        break;

                    case ColumnCategory.Categories:
                        bundle["statsType"] = "categories";
                        break;

                    case ColumnCategory.Identifiers:
                        bundle["statsType"] = "identifiers";
                        break;

                    case ColumnCategory.Binary:
                        bundle["statsType"] = null;
                        break;

                    default:
                        bundle["statsType"] = GetDefaultStatsTypeFromDataType(column.DataType);
                        break;
                }
            }

            {
                // Block scope keeps these locals separate from the rest of the method.
                int dataTypeIndex;
                int originalDataType;
                bundle["dataTypes"] = GetDataTypesBundle(column.DataType, column.OriginalDataType, out dataTypeIndex, out originalDataType);
                bundle["dataTypeIndex"] = dataTypeIndex;
                bundle["originalDataTypeIndex"] = originalDataType;

                // The sort-order options and sortOrderIndex are added only when IsSortOrderEnabled
                // holds; otherwise neither key exists.
                if (IsSortOrderEnabled(column))
                {
                    bundle["sortOrderEnabled"] = true;
                    var sortOrderCandidates = new List<JsonBundle>();
                    int sorder;
                    // Tags columns get the custom option alone, at index 0.
                    if (column.Properties.ColumnType == DataColumnType.Tags)
                    {
                        // Only custom sort order is allowed.
                        sortOrderCandidates.Add(CreateSortOrderBundle("ColumnSortOrderCustomSettings", "ColumnSortOrderCustomSettings", WebControlResources.SortOrder_Custom));
                        sorder = 0;
                    }
                    else
                    {
                        sortOrderCandidates.Add(CreateSortOrderBundle("ColumnSortOrderStandard", "ColumnSortOrderStandard", WebControlResources.SortOrder_Alphabetical));
                        sortOrderCandidates.Add(CreateSortOrderBundle("ColumnSortOrderNatural", "ColumnSortOrderNatural", WebControlResources.SortOrder_Natural));

                        if (IsCustomSortOrderEnabled(column))
                        {
                            sortOrderCandidates.Add(CreateSortOrderBundle("ColumnSortOrderCustomSettings", "ColumnSortOrderCustomSettings", WebControlResources.SortOrder_Custom));
                        }
                        // Index 0 is Standard, 1 is Natural, and 2 is the custom entry that
                        // follows them.
                        sorder = column.IsStandardSortOrder ? 0 : column.IsNaturalSortOrder ? 1 : 2;
                    }
                    bundle["sortOrderOptions"] = sortOrderCandidates;
                    bundle["sortOrderIndex"] = sorder;
                }

                // Formatting options go into a nested bundle; see InsertAvailableFormattingOptions
                // for how the selected index is set.
                if (IsFormattingEnabled(column))
                {
                    var formattingBundle = new JsonBundle();
                    bundle["formatting"] = formattingBundle;
                    bundle["formattingEnabled"] = true;
                    InsertAvailableFormattingOptions(column, formattingBundle);
                }
                else
                {
                    bundle["formattingEnabled"] = false;
                }

                // The geocoding bundle is built only while this feature toggle is on, and
                // geocodingEnabled tells the client which case applies.
                bool enableGeocoding = FeatureToggles.EnableGeocodingInDataPanel;
                bundle["geocodingEnabled"] = enableGeocoding;
                if (enableGeocoding)
                {
                    var colGeoSettings = new ColumnGeocodingSettings(column);
                    var geocodingBundle = new JsonBundle();
                    // Any one of hierarchy name, representation or type counts as a partial
                    // configuration unless the later checks accept it.
                    var isInconsistent = colGeoSettings.HasHierarchyName || colGeoSettings.HasRepresentation || colGeoSettings.HasType;
                    geocodingBundle["isUnconfigured"] = false;
                    geocodingBundle["isInconsistent"] = false;
                    // All three legacy properties with no map column type id are shown as three
                    // name/value rows.
                    if (colGeoSettings.HasHierarchyName && colGeoSettings.HasRepresentation && colGeoSettings.HasType && !colGeoSettings.HasMapColumnTypeId)
                    {
                        geocodingBundle["propertyNames"] =
                            new List<string> { WebControlResources.DataOverview_GeocodingHierarchyName, WebControlResources.DataOverview_GeocodingType, WebControlResources.DataOverview_GeocodingRepresentation };
                        geocodingBundle["propertyValues"] =
                            new List<string> { colGeoSettings.HierarchyName, colGeoSettings.Type, colGeoSettings.Representation };
                    }
                    else if (colGeoSettings.TryGetMapColumnTypeIdDisplayName(out var displayName) && !isInconsistent)
                    {
                        // A map column type id with a display name is used only when no legacy
                        // property is set.
                        geocodingBundle["propertyNames"] = new List<string> { displayName };
                    }
                    else if (isInconsistent)
                    {
                        // A partial legacy setup, or one mixed with a type id, is flagged as
                        // inconsistent.
                        geocodingBundle["propertyNames"] = new List<string> { WebControlResources.DataOverview_GeocodingInconsistentState };
                        geocodingBundle["propertyValues"] = new List<string> { "NoGeocoding" };
                        geocodingBundle["isInconsistent"] = true;
                    }
                    else
                    {
                        // Reached when nothing is set and no display name exists.
                        geocodingBundle["propertyNames"] = new List<string> { WebControlResources.DataOverview_GeocodingNotConfigured };
                        geocodingBundle["isUnconfigured"] = true;
                    }
                    // The menu is built in every case, so the client can change the geocoding from
                    // any of the states above.
                    var menuItems = colGeoSettings.CreateGeocodingHierarchyMenuItems(column.Context.GetService<GeocodingLibraryEntryCacheService>());
                    var menu = new List<JsonBundle>();
                    foreach (var menuItem in menuItems)
                    {
                        menu.Add(Convert(menuItem));
                    }
                    geocodingBundle["menu"] = menu;
                    bundle["geocoding"] = geocodingBundle;
                }

                var extraActions = new List<JsonBundle>();
                bundle["extraActions"] = extraActions;
                // Split is offered only for String columns on tables whose capabilities support
                // it.
                if (column.DataType == DataType.String && dataTable.Capabilites.SupportsSplit)
                {
                    extraActions.Add(GetExtraColumnActionBundle(WebControlResources.SplitColumn_ButtonLabel, WebControlResources.SplitColumn_ButtonTooltip, "SplitColumn"));
                }

                // Aggregation preferences are shown only for numeric types.
                bool showAggregationSettings = column.DataType.IsNumeric;
                bundle["aggregationSettingsEnabled"] = showAggregationSettings;
                if (showAggregationSettings)
                {
                    var container = new JsonBundle();
                    bundle["aggregationSettings"] = container;

                    // A missing preference is stored as the empty string, which is the id of the
                    // default entry inserted below.
                    var currentMethod = string.IsNullOrEmpty(column.Properties.PreferredAggregationMethod) ? String.Empty : column.Properties.PreferredAggregationMethod;
                    var allSuitable = ColumnCategories.GetSuitableAggregationMethods(column).ToList();
                    var container2 = allSuitable.Select(m => new JsonBundle().Add("id", m).Add("text", m)).ToList();
                    // The default entry's text names the method the heuristics would suggest when
                    // no preference is set.
                    var defaultMethod = Localization.Format(WebControlResources.DataOverview_PreferredAggregationMethod_DefaultHeuristicsMethod, ColumnCategories.GetSuggestedAggregationMethod(column, string.Empty));
                    container2.Insert(0, new JsonBundle().Add("id", string.Empty).Add("text", defaultMethod));
                    container["suitableMethods"] = container2;
                    // IndexOf gives -1 for no match, so adding 1 selects the default entry at 0.
                    // For example, a preferred method third in allSuitable gives index 3.
                    container["preferredMethodIndex"] = allSuitable.IndexOf(currentMethod) + 1;
                }
            }
            return bundle;
        }

        /// <summary>
        /// Numeric types give "numeric" and TimeSpan gives "timespan"; anything else gives null.
        /// </summary>
        static string GetNumericStatsFromDataType(DataType type)
        {
            if(type.IsNumeric)
            {
                return "numeric";
            }
            if (type == DataType.TimeSpan)
            {
                return "timespan";
            }
            return null;
        }

        /// <summary>
        /// TimeSpan is tested first, so it gives "timespan"; time and numeric types give "time",
        /// others null.
        /// </summary>
        static string GetTimeStatsFromDataType(DataType type)
        {
            if (type == DataType.TimeSpan)
            {
                return "timespan";
            }
            if (type.IsTime || type.IsNumeric)
            {
                return "time";
            }
            return null;
        }

        /// <summary>
        /// Falls through numeric, then time, then categories for simple types; because the numeric
        /// check runs first, a numeric type never reaches "time" here.
        /// </summary>
        static string GetDefaultStatsTypeFromDataType(DataType type)
        {
            string stats = GetNumericStatsFromDataType(type);
            if(stats != null)
            {
                return stats;
            }
            stats = GetTimeStatsFromDataType(type);
            if(stats != null)
            {
                return stats;
            }
            if(type.IsSimple)
            {
                return "categories";
            }
            return null;
        }

        /// <summary>
        /// The method id names the action the client invokes, for example "SplitColumn".
        /// </summary>
        static JsonBundle GetExtraColumnActionBundle(string label, string tooltip, string methodId)
        {
            return new JsonBundle
            {
                { "label", label },
                { "tooltip", tooltip },
                { "method", methodId },
            };
        }

        /// <summary>
        /// Describes a hierarchy column: identity, category list and any hierarchy table error. The
        /// data type cannot be changed.
        /// </summary>
        static JsonBundle GetHierarchyBundle(DataColumn column)
        {
            var bundle = new JsonBundle();
            var hierarchyColumn = column.Source as IHierarchyColumnImpl;
            // The source must be a hierarchy implementation; the next line dereferences it.
            Robustness.Validate(hierarchyColumn != null, "The DataColumn.Source should be a IHierarchyColumnImpl");
            var tableError = hierarchyColumn.CxxDataHierarchyImpl.HierarchyTable.Error;
            // A table error adds error info but does not stop the bundle; name, id and categories
            // are still filled in.
            if (tableError != null)
            {
                AddErrorInfo(bundle, WebControlResources.DataOverview_NoHierachyTitle,
                    tableError.GetShortDisplayMessage(), tableError.GetShortDisplayMessage(),
                    tableError.GetErrorDetails(), tableError.GetHelpTopicId());
            }
            bundle["name"] = column.Name;
            bundle["description"] = column.Properties.Description;
            bundle["id"] = column.Id.ToString();
            bundle["allowChangeDataType"] = false;

            // Same category listing as GetColumnBundle, with the index counting only shown
            // categories.
            ColumnCategory columnType = ColumnCategories.GetCategory(column);
            bundle["category"] = columnType.ToString();

            {
                var categoriesBundle = new List<JsonBundle>();
                int count = 0;
                foreach (var category in ColumnCategories.GetCategories())
                {
                    // Only show possible categories
                    if (category == columnType || column.IsValidCategoryForColumn(category))
                    {
                        var categoryItemBundle = new JsonBundle();
                        categoryItemBundle["id"] = category.ToString();
                        categoryItemBundle["text"] = ColumnCategories.GetDisplayNameForCategory(category);
                        categoriesBundle.Add(categoryItemBundle);

                        if (category == columnType)
                        {
                            bundle["categoryIndex"] = count;
                        }
                        ++count;
                    }
                }
                bundle["categories"] = categoriesBundle;
            }
            return bundle;
        }

        /// <summary>
        /// Counts that are int or long are formatted with N0 in the current culture, for example
        /// 12345 becomes "12,345" under a culture that groups with commas; any other count object
        /// is passed through as it is.
        /// </summary>
        static JsonBundle CreateCategoryBundle(Tuple<string, object> tuple)
        {
            var bundle = new JsonBundle();
            bundle["value"] = tuple.Item1;
            var count = tuple.Item2;
            if (count is int)
            {
                bundle["count"] = ((int)count).ToString("N0", Localization.CurrentCulture);
            }
            else if(count is long)
            {
                bundle["count"] = ((long)count).ToString("N0", Localization.CurrentCulture);
            }
            else
            {
                bundle["count"] = count;
            }
            return bundle;
        }

        /// <summary>
        /// Item1 is the display name and Item2 the formatted value from GetFormattedMeasures.
        /// </summary>
        static JsonBundle CreateMeasureBundle(Tuple<string, string> measureAndValue)
        {
            return new JsonBundle
            {
                {"measure", measureAndValue.Item1},
                {"value", measureAndValue.Item2},
            };
        }

        /// <summary>
        /// The command id and the settings command id are passed separately, though every caller
        /// here passes the same value for both.
        /// </summary>
        static JsonBundle CreateSortOrderBundle(string commandId, string settingsCommandId, string displayName)
        {
            return new JsonBundle()
            {
                    {"commandId", commandId},
                    {"settingsCommandId", settingsCommandId},
                    {"text", displayName},
            };
        }

        /// <summary>
        /// Fills the options list and formattingIndex for the column's formatting type. formatName
        /// is the formatting type's name, so the command ids built here match the
        /// FormatterSettingsCreators keys.
        /// </summary>
        static void InsertAvailableFormattingOptions(DataColumn column, JsonBundle bundle)
        {
            var formattingOptions = new List<JsonBundle>();
            bundle["formattingOptions"] = formattingOptions;

            var formatter = column.Properties.Formatter as DataFormatterBase;
            var formattingTypes = column.DataType.GetFormattingType();
            // For example, Number plus the Percentage category gives
            // "ColumnFormattingNumberPercentage" once CreateFormattingBundle adds its prefix.
            var formatName = formattingTypes.ToString();
            int optionIndex = 0;
            // Options are added in enum order without Custom, then DatePart for Integer columns
            // only, then Custom last; formattingIndex follows the same count. If the formatter is
            // neither a NumberFormatter nor a DatePartFormatter, formattingIndex is never written.
            if (formattingTypes == FormattingTypes.Number)
            {
                var numberFormatter = formatter as NumberFormatter;
                foreach (NumberFormatCategory category in Enum
                    .GetValues(typeof(NumberFormatCategory))
                    .Cast<NumberFormatCategory>()
                    .Where(c => c != NumberFormatCategory.Custom))
                {
                    if (numberFormatter != null && numberFormatter.Category == category)
                    {
                        bundle["formattingIndex"] = optionIndex;
                    }

                    formattingOptions.Add(CreateFormattingBundle(formatName + category.ToString(),
                        NumberSettings.GetLocalizedNumberFormatCategory(category)));
                    ++optionIndex;
                }

                // The comment below explains why DatePart is always listed for Integer; the index
                // is chosen only when the current formatter is a DatePartFormatter.
                if (column.DataType == DataType.Integer)
                {
                    //  Always present DatePart (even if Expression is null or is not DatePart) in order to allow resp. dialog to round-trip.
                    formattingOptions.Add(CreateFormattingBundle(formatName + "DatePart", EltenoDataProperties.FormattingWebAdapter_DatePart));

                    if (formatter is DatePartFormatter)
                    {
                        bundle["formattingIndex"] = optionIndex;
                    }
                    ++optionIndex;
                }

                // Custom is kept out of the loop so that it is always the last option.
                formattingOptions.Add(CreateFormattingBundle(formatName + NumberFormatCategory.Custom.ToString(),
                    NumberSettings.GetLocalizedNumberFormatCategory(NumberFormatCategory.Custom)));

                if (numberFormatter != null && numberFormatter.Category == NumberFormatCategory.Custom)
                {
                    bundle["formattingIndex"] = optionIndex;
                }
            }
            else if (formattingTypes == FormattingTypes.Date ||
                     formattingTypes == FormattingTypes.DateTime ||
                     formattingTypes == FormattingTypes.Time)
            {
                // The display name for the standard option depends on which of the three date/time
                // types this is.
                string displayName = string.Empty;
                if (formattingTypes != null)
                {
                    switch (formattingTypes.Value)
                    {
                        case FormattingTypes.Date:
                            displayName = EltenoDataProperties.FormattingWebAdapter_Date;
                            break;
                        case FormattingTypes.DateTime:
                            displayName = EltenoDataProperties.FormattingWebAdapter_DateTime;
                            break;
                        case FormattingTypes.Time:
                            displayName = EltenoDataProperties.FormattingWebAdapter_Time;
                            break;
                    }
                }

                formattingOptions.Add(CreateFormattingBundle(formatName, displayName));
                formattingOptions.Add(CreateFormattingBundle(formatName + "Custom", EltenoDataProperties.FormattingWebAdapter_Custom));

                // Default to Custom format or Default format
                bool showCustomIfAvailable = true;

                // Loads the column's formatter into non-custom settings and rebuilds a formatter
                // from them; if that rebuilt formatter equals the current one, the standard option
                // at 0 is chosen, otherwise Custom at 1.
                var dateSettings = new DateSettings(formattingTypes.Value, false, CultureInfo.CurrentCulture);
                dateSettings.SetFormatter(formatter);
                var standardFormatter = dateSettings.GetFormatter();
                if (standardFormatter.Equals(formatter))
                {
                    showCustomIfAvailable = false;
                }
                bundle["formattingIndex"] = showCustomIfAvailable ? 1 : 0;
            }
            else if (formattingTypes == FormattingTypes.TimeSpan)
            {
                formattingOptions.Add(CreateFormattingBundle(formatName, EltenoDataProperties.FormattingWebAdapter_TimeSpan));
                formattingOptions.Add(CreateFormattingBundle(formatName + "Custom", EltenoDataProperties.FormattingWebAdapter_Custom));

                // Default to Custom format or Default format
                bool showCustomIfAvailable = true;

                // Same test as for dates, using non-custom TimeSpan settings.
                var timeSpanSettings = new TimeSpanSettings(false);
                timeSpanSettings.SetFormatter(formatter);
                var standardFormatter = timeSpanSettings.GetFormatter();
                if (standardFormatter.Equals(formatter))
                {
                    showCustomIfAvailable = false;
                }
                bundle["formattingIndex"] = showCustomIfAvailable ? 1 : 0;
            }
            else if (formattingTypes == FormattingTypes.Boolean)
            {
                // Boolean has a single option, so the index is 0.
                formattingOptions.Add(CreateFormattingBundle(formatName, EltenoDataProperties.FormattingWebAdapter_Boolean));
                bundle["formattingIndex"] = 0;
            }
        }

        /// <summary>
        /// Prefixes "ColumnFormatting" to the category so the command id matches a
        /// FormatterSettingsCreators key.
        /// </summary>
        static JsonBundle CreateFormattingBundle(string category, string displayName)
        {
            return new JsonBundle()
            {
                {"commandId","ColumnFormatting" + category},
                {"text",displayName}
            };
        }

        /// <summary>
        /// Reads the theme colours the web panel needs by building style boxes along the
        /// containment path and by looking up stylesheet variables; each result is sent as a CSS
        /// colour string.
        /// </summary>
        internal static JsonBundle GetStyleBundle(StyleSheet styleSheet)
        {
            //Data Overview Header button.
            Box hDataOverviewHeader = new Box(ContainmentModel.Button, Box.CreatePath(ContainmentModel.DataOverviewHeader, styleSheet));

            //Left Panel Area.
            Box hPanelArea = Box.CreatePath(ContainmentModel.PanelArea, styleSheet);
            hPanelArea.AddPseudoClass("left");

            //Right Panel Area.
            Box vPanelArea = Box.CreatePath(ContainmentModel.PanelArea, styleSheet);
            vPanelArea.AddPseudoClass("right");

            var environment = new StyleExpressionEnvironment(styleSheet, null);
            // Each lookup passes a default ColorInfo along with the variable name.
            var blue = StyleManager.GetStylesheetVariableValue(styleSheet, environment, "accent3", new ColorInfo(38, 162, 237));
            var textColor = StyleManager.GetStylesheetVariableValue(styleSheet, environment, "textColor", new ColorInfo(0));

            var buttonActiveColor = StyleManager.GetStylesheetVariableValue(styleSheet, environment, "data-overview-add-column-active-color", new ColorInfo(0xDADADA));
            var uniqueCoundColor = StyleManager.GetStylesheetVariableValue(styleSheet, environment, "data-overview-uniquecount-color", new ColorInfo(0xE3E3E3));

            // "left" and "right" come from the same panel chain under panel areas marked with the
            // left and right pseudo-classes.
            var bundle = new JsonBundle
            {
                {"accentColor", (blue.ToCssColor())},
                {"buttonTextColor",(textColor.ToCssColor()) },
                {"buttonActiveColor" ,(buttonActiveColor.ToCssColor())},
                {"uniqueCountColor" , (uniqueCoundColor.ToCssColor())},
                {"headerButtonColor", (hDataOverviewHeader.Color.ToCssColor())},
                { "left", (GetPanelStyleBundle(hPanelArea)) },
                { "right", (GetPanelStyleBundle(vPanelArea)) }
            };

            return bundle;
        }

        /// <summary>
        /// Nests boxes Panel, PanelContent (class data-panel), header, button, list and search
        /// field, so each colour is resolved in the same context the page uses.
        /// </summary>
        static JsonBundle GetPanelStyleBundle(Box panelAreaBox)
        {
            var panelBox = new Box(ContainmentModel.Panel, panelAreaBox);
            var panelContentBox = new Box(ContainmentModel.PanelContent, panelBox);
            panelContentBox.AddClass("data-panel");
            var dataPanelHeaderBox = new Box(ContainmentModel.DataPanelHeader, panelContentBox);
            var buttonBox = new Box(ContainmentModel.Button, dataPanelHeaderBox);
            var dataPanelList = new Box(ContainmentModel.DataPanelList, panelContentBox);
            var searchField = new Box(ContainmentModel.SearchField, dataPanelList);
            // NOTE! Whenever the Panel rule in our stylesheet is changed to something dynamic, we must recreate
            // this panelBox2 "in a way" from an overall perspective in our logic. Webview does not make use of
            // background-colors for the "panel" level domains, but instead all "panel" level domains gets default 
            // colors from the core stylesheet which does not change based on theme (well, unless High Contrast).
            // But the app does make use of such Background-colors. Thus we need to force such default overall colors 
            // on the Panel-level objects in app, as the app themeing can change some of them.
            var panelBox2 = new Box(ContainmentModel.Panel, panelAreaBox);
            panelBox2.AddClass("details-on-demand");

            // The horizontal line colour is taken from the search field's background, and the
            // border colour from the panel's top border.
            var bundle = new JsonBundle
            {
                {"backgroundColor", (panelContentBox.BackgroundColor.ToCssColor())},
                {"dodBackgroundColor", (panelBox2.BackgroundColor.ToCssColor())},
                {"borderColor",(panelBox.BorderTopColor.ToCssColor()) },
                {"horizLineColor",(searchField.BackgroundColor.ToCssColor()) },
                {"buttonColor" ,(buttonBox.Color.ToCssColor())},
            };

            return bundle;
        }

        /// <summary>
        /// Turns a view error into the error fields of the bundle; limit-exceeded errors from the
        /// data adapter get fixed texts and no details.
        /// </summary>
        static void AddErrorInfo(JsonBundle bundle, ViewHandleError viewError) {
            string title, dataOverviewMessage, errorDialogMessage;
            string details = null;
            // Only a DataAdapterViewHandleError can be a limit-exceeded case; every other error
            // takes the generic path.
            if (viewError is DataAdapterViewHandleError dataAdapterViewHandleError && dataAdapterViewHandleError.IsLimitExceededError())
            {
                title = WebControlResources.DataOverview_NoStatisticsLimitExceededTitle;
                dataOverviewMessage = WebControlResources.DataOverview_NoStatisticsLimitExceededMessage;
                errorDialogMessage = WebControlResources.DataOverview_NoStatisticsLimitExceededDialogMessage;
            }
            else
            {
                title = WebControlResources.DataOverview_NoStatisticsErrorTitle;
                // The short message serves both the inline panel text and the error dialog.
                dataOverviewMessage = errorDialogMessage = viewError.GetShortDisplayMessage();
                details = viewError.GetErrorDetails();
            }

            AddErrorInfo(bundle, title, dataOverviewMessage, errorDialogMessage, details, viewError.GetHelpTopicId());
        }
        /// <summary>
        /// Sets type to "error", replacing any type written earlier, and writes all five fields
        /// even when some are null.
        /// </summary>
        static void AddErrorInfo(JsonBundle bundle, string title, string dataOverviewMessage, string errorDialogMessage, string details, string helpTopicId)
        {
            bundle["type"] = "error";
            bundle["title"] = title;
            bundle["dataOverviewMessage"] = dataOverviewMessage;
            bundle["errorDialogMessage"] = errorDialogMessage;
            bundle["details"] = details;
            bundle["helpTopicId"] = helpTopicId;
        }

        /// <summary>
        /// A static field initializer, so the dictionary is built once, before first use of the
        /// class, and then shared by every caller.
        /// </summary>
        private static readonly Dictionary<string, Func<IFormatterSettings>> formatterSettingsCreators = GetFormatterSettingsCreators();

		// Include expressions in the dependency graph.
		internal sealed class ExpressionComponent : IDependentComponent
		{
			/// <summary>
			/// The parsed expression supplies both the names to resolve and the display text.
			/// </summary>
			readonly ColumnExpressionParsed expression;
			/// <summary>
			/// A set, so a column referenced several times in the expression is stored once.
			/// </summary>
			readonly HashSet<IDependentComponent> dependencies = new HashSet<IDependentComponent>();

			/// <summary>
			/// Resolves every column and hierarchy name used by the expression against the table;
			/// names with no matching column are skipped, so only existing columns become hard
			/// dependencies.
			/// </summary>
			public ExpressionComponent(DataTable dataTable, ColumnExpressionParsed expression)
			{
				this.expression = expression;

				List<QualifiedName> names = new List<QualifiedName>();
				names.AddRange(expression.ColumnNamesQualified);
				names.AddRange(expression.DataTableHierarchyNames);
				foreach (var name in names)
				{
					DataColumn column;
					// Only the plain name is used for the lookup; the qualifier is not compared.
					dataTable.Columns.TryGetValue(name.Name, out column);
					if (column != null)
					{
						dependencies.Add(column);
					}
				}
			}

			/// <summary>
			/// Always false, so this component is left out of cycle descriptions.
			/// </summary>
			public bool ShouldBePresentInCycleDescriptions
			{
				get { return false; }
			}

			public string DisplayName
			{
				get { return expression.Expression; }
			}

			/// <summary>
			/// Returns the internal set itself rather than a copy, so callers see the live
			/// collection.
			/// </summary>
			public ICollection<IDependentComponent> GetHardDependencies()
			{
				return dependencies;
			}

			/// <summary>
			/// Soft dependencies are always empty; a new list is returned on each call.
			/// </summary>
			public ICollection<IDependentComponent> GetSoftDependencies()
			{
				return new List<IDependentComponent>();
			}
		}
	}
}
