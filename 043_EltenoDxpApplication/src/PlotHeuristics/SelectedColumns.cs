/*
 * Gathers what the plot heuristics need to know about one column selection beyond its plain column
 * lists: which categorical columns can be geocoded, which numerical pair can serve as latitude and
 * longitude, and which categorical columns can be grouped on together. Create first searches for
 * map-related columns, then sorts categorical columns into a small grouping and a set of columns
 * with too many categories, using a limit of 10000 and queries against the data table. The results
 * go to the private constructor and are then only read. The column-list properties read straight
 * through to the wrapped ColumnSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class SelectedColumns
    {
        #region Fields
        private readonly ColumnSelection columnSelection;
        /// <summary>
        /// Categorical columns kept out of the grouping: those whose own category count exceeds the
        /// limit, plus those trimmed because the combined grouping had too many combinations.
        /// </summary>
        private readonly List<DataColumn> columnsThatGenerateLargeGroupBy;
        /// <summary>
        /// Categorical columns chosen to group on together, ordered by ascending category count.
        /// </summary>
        private readonly List<DataColumn> columnsThatGenerateSmallGroupBy;
        /// <summary>
        /// Geocodable categorical columns paired with a rule, or with a null rule for columns that
        /// already carry geocoding properties, sorted by ascending distinct-value count. Empty when
        /// geocoding is not allowed or there are more than six categorical columns.
        /// </summary>
        private readonly List<GeocodingColumnRulePair> geocodingColumnRulePairs;
        /// <summary>
        /// latColumn and longColumn are either both set or both null, because
        /// ExtractMapChartRelatedColumnsIfAny clears both when only one is found.
        /// </summary>
        private readonly DataColumn latColumn;
        private readonly DataColumn longColumn;
        #endregion

        #region Constructors
        private SelectedColumns(ColumnSelection columnSelection, List<GeocodingColumnRulePair> geocodingColumnRulePairs, DataColumn latColumn, DataColumn longColumn, List<DataColumn> columnsThatGenerateSmallGroupBy, List<DataColumn> columnsThatGenerateLargeGroupBy)
        {
            this.columnSelection = columnSelection;
            this.geocodingColumnRulePairs = geocodingColumnRulePairs;
            this.latColumn = latColumn;
            this.longColumn = longColumn;
            this.columnsThatGenerateSmallGroupBy = columnsThatGenerateSmallGroupBy;
            this.columnsThatGenerateLargeGroupBy = columnsThatGenerateLargeGroupBy;
        }
        #endregion

        #region Properties
        /// <summary>
        /// True when at least one categorical column ended up outside the small grouping, whether
        /// it exceeded the limit on its own or was trimmed from a combination.
        /// </summary>
        public bool CanCreateLargeGrouping
        {
            get { return columnsThatGenerateLargeGroupBy.Count > 0; }
        }

        public List<DataColumn> CategoricalColumns
        {
            get { return columnSelection.CategoricalColumns; }
        }

        public List<DataColumn> ColumnsThatGenerateLargeGroupBy
        {
            get { return columnsThatGenerateLargeGroupBy; }
        }

        public List<DataColumn> ColumnsThatGenerateSmallGroupBy
        {
            get { return columnsThatGenerateSmallGroupBy; }
        }

        public DataTable DataTable
        {
            get { return columnSelection.DataTable; }
        }

        public List<GeocodingColumnRulePair> GeocodingColumnRulePairs
        {
            get { return geocodingColumnRulePairs; }
        }

        public bool HasValidLongLatColumns
        {
            get { return latColumn != null && longColumn != null; }
        }

        public DataColumn LatitudeColumn
        {
            get { return latColumn; }
        }

        public DataColumn LongitudeColumn
        {
            get { return longColumn; }
        }

        public List<DataColumn> NumericalColumns
        {
            get { return columnSelection.NumericalColumns; }
        }

        public List<DataColumn> TextColumns
        {
            get { return columnSelection.TextColumns; }
        }

        public List<DataColumn> TimeColumns
        {
            get { return columnSelection.TimeColumns; }
        }
        #endregion

        #region Methods
        public static SelectedColumns Create(ColumnSelection columnSelection, bool allowGeocoding)
        {
            List<GeocodingColumnRulePair> geocodingColumnRulePairs;
            DataColumn latColumn;
            DataColumn longColumn;
            // Map columns are resolved first. Their result does not affect the grouping
            // classification below, which looks at every categorical column, geocodable or not.
            ExtractMapChartRelatedColumnsIfAny(columnSelection.CategoricalColumns, columnSelection.NumericalColumns,
                                               allowGeocoding, out geocodingColumnRulePairs, out latColumn, out longColumn);


            List<DataColumn> columnsToGroupOn;
            List<DataColumn> columnsWithManyCategories;
            // columnsToGroupOn fills the small-group slot and columnsWithManyCategories fills the
            // large-group slot, which matches the constructor's parameter order.
            ClassifyGroupingColumns(columnSelection.DataTable, columnSelection.CategoricalColumns, 10000, out columnsToGroupOn, out columnsWithManyCategories);
            return new SelectedColumns(columnSelection, geocodingColumnRulePairs, latColumn, longColumn, columnsToGroupOn, columnsWithManyCategories);
        }

        /// <summary>
        /// A hierarchy column is counted by its first level expression. That expression is parsed
        /// against the table, stripped of its alias and qualified with the table name. Throws
        /// InvalidOperationException when the hierarchy has no levels or the expression does not
        /// parse.
        /// </summary>
        public static string GetExpressionForCountingCategories(DataTable dataTable, DataColumn column)
        {
            if (!column.IsHierarchyColumn)
            {
                return ExpressionUtilities.EscapeQualifiedName(column.QualifiedName);
            }
            else
            {
                HierarchyDefinition def = column.As<HierarchyColumn>().HierarchyDefinition;
                if (def.LevelExpressions.Count == 0)
                {
                    throw new InvalidOperationException("no levels in hierarchy");
                }

                var levelExpresssion = ColumnExpressionParsed.Create(def.LevelExpressions[0], dataTable);
                if (!levelExpresssion.IsValid)
                {
                    throw new InvalidOperationException("Invalid level expression", levelExpresssion.ParseException);
                }

                levelExpresssion = levelExpresssion.WithoutAlias(false).QualifyNames(dataTable.Name);
                return levelExpresssion.ToString();
            }
        }

        /// <summary>
        /// Passes the limit into the distinct-count query. ClassifyGroupingColumns treats any
        /// returned count above the limit as too many categories.
        /// </summary>
        public static int GetCategoryCountWithLimit(DataTable dataTable, DataColumn column, int categoryCountLimit)
        {
            string expression = GetExpressionForCountingCategories(dataTable, column);
            return GetCategoryCountWithLimit(dataTable, expression, categoryCountLimit);
        }

        private static int GetCategoryCountWithLimit(DataTable dataTable, string expression, int categoryCountLimit)
        {
            StringBuilder predicate = new StringBuilder();
            // The expression and limit are formatted straight into the query text, and the table
            // name is appended as an identifier.
            predicate.AppendFormat("SELECT _InternalDistinctValueCount({0}, {1}) FROM ", expression, categoryCountLimit);
            Utilities.AppendIdentifier(predicate, dataTable.Name);
            return (int)QueryExecutionUtilities.CalculateSingleRowOneColumn(predicate.ToString(), dataTable);
        }

        /// <summary>
        /// Splits columns into a grouping set and a too-many set. It first counts each column, then
        /// accepts either all columns whose counts pass, or the longest prefix of them (fewest
        /// categories first) whose actual combinations stay within the limit.
        /// </summary>
        private static void ClassifyGroupingColumns(DataTable dataTable, IEnumerable<DataColumn> columns, int categoryCountLimit, out List<DataColumn> columnsToGroupOn, out List<DataColumn> columnsWithManyCategories)
        {
            List<Tuple<DataColumn, int>> columnsWithCounts = new List<Tuple<DataColumn, int>>();
            columnsWithManyCategories = new List<DataColumn>();
            foreach (DataColumn column in columns)
            {
                int categoryCount = GetCategoryCountWithLimit(dataTable, column, categoryCountLimit);
                // A count equal to the limit still qualifies. Only counts above it go straight to
                // columnsWithManyCategories.
                if (categoryCount <= categoryCountLimit)
                {
                    columnsWithCounts.Add(new Tuple<DataColumn, int>(column, categoryCount));
                }
                else
                {
                    columnsWithManyCategories.Add(column);
                }
            }

            // Fewest categories first
            List<DataColumn> sortedColumns = new List<DataColumn>(columnsWithCounts.OrderBy(tuple => tuple.Item2).Select(t => t.Item1));
            columnsToGroupOn = new List<DataColumn>();
            // With zero or one qualifying column there is nothing to combine, so that column (if
            // any) is the grouping.
            if (sortedColumns.Count <= 1)
            {
                columnsToGroupOn.AddRange(sortedColumns);
                return;
            }

            // The cheap product bound is tried only when no column was rejected outright.
            // Otherwise the query loop below decides.
            if (columnsWithManyCategories.Count == 0)
            {
                bool exceedsLimit = false;
                int combinationCount = 1;
                foreach (var columnWithCount in columnsWithCounts)
                {
                    // The bound multiplies each count plus one. For counts 5, 20 and 30 it gives
                    // 6*21*31 = 3906, which is within 10000, so all three are used. For counts 50
                    // and 300 it gives 51*301 = 15351, so the query loop runs. The loop stops as
                    // soon as the limit is passed, which keeps the product within int range.
                    combinationCount *= 1 + columnWithCount.Item2;
                    if (combinationCount > categoryCountLimit)
                    {
                        exceedsLimit = true;
                        break;
                    }
                }

                if (!exceedsLimit)
                {
                    columnsToGroupOn.AddRange(sortedColumns);
                    return;
                }
            }

            DataColumn firstColumn = sortedColumns.First();
            // Tries the first columnCount sorted columns, dropping the one with the most
            // categories on each pass, down to a pair. Each pass counts the real distinct
            // combinations with a GROUP BY subquery.
            for (int columnCount = sortedColumns.Count; columnCount > 1; columnCount--)
            {
                StringBuilder query = new StringBuilder();
                query.AppendFormat("SELECT count() > {0} FROM (SELECT 1 AS [TheOne] FROM ", categoryCountLimit);
                Utilities.AppendIdentifier(query, dataTable.Name);
                query.Append(" GROUP BY ");
                string separator = string.Empty;
                for (int i = 0; i < columnCount; i++)
                {
                    query.Append(separator);
                    separator = ", ";
                    query.Append(GetExpressionForCountingCategories(dataTable, sortedColumns[i]));
                }

                query.Append(") AS [Dummy]");
                // False means the real combinations fit within the limit, so this prefix becomes
                // the grouping even if the product bound was exceeded.
                if (!(bool)QueryExecutionUtilities.CalculateSingleRowOneColumn(query.ToString(), dataTable))
                {
                    columnsToGroupOn.AddRange(sortedColumns.Take(columnCount));
                    return;
                }

                // The dropped column joins the too-many list, so CanCreateLargeGrouping becomes
                // true.
                columnsWithManyCategories.Add(sortedColumns[columnCount - 1]);
            }

            // Reached when even the two lowest-count columns combine to more than the limit. The
            // single lowest-count column is then kept on its own.
            columnsToGroupOn.Add(firstColumn);
        }

        /// <summary>
        /// Picks up categorical columns that already have all three geocoding properties and pairs
        /// each one with a null rule.
        /// </summary>
        private static void ExtractExistingGeocodingColumns(List<DataColumn> categoricalColumns, List<GeocodingColumnRulePair> geocodingColumnRulePairs)
        {
            foreach (var column in categoricalColumns)
            {
                bool hasGeocodingHierarchyProp = column.Properties.HasPropertyValue("GeocodingHierarchyName");
                bool hasGeocodingType = column.Properties.HasPropertyValue("GeocodingType");
                bool hasGeocodingRepresentation = column.Properties.HasPropertyValue("GeocodingRepresentation");

                if (hasGeocodingHierarchyProp && hasGeocodingType && hasGeocodingRepresentation)
                {
                    geocodingColumnRulePairs.Add(new GeocodingColumnRulePair(column, null));

                }
            }
        }

        /// <summary>
        /// Fills the geocoding pairs and then looks for a latitude/longitude pair among the
        /// numerical columns. It tries exact map-chart center names first, then strict matching on
        /// all numerical columns, then strict matching again on only numeric-typed columns of the
        /// Numbers category.
        /// </summary>
        private static void ExtractMapChartRelatedColumnsIfAny(List<DataColumn> categoricalColumns, List<DataColumn> numericalColumns, bool allowGeocoding, out List<GeocodingColumnRulePair> geocodingColumnRulePairs, out DataColumn latColumn, out DataColumn longColumn)
        {
            geocodingColumnRulePairs = new List<GeocodingColumnRulePair>();

            // Geocoding is skipped entirely for more than six categorical columns, and the list
            // stays empty.
            if (allowGeocoding && categoricalColumns.Count <= 6)
            {
                // Rule-based matches come first and columns with existing geocoding properties are
                // appended. The sort then orders the combined list by distinct-value count.
                var extractedGeocodingColumns = Geocoder.ExtractMatchingGeocodingColumnsAndRules(categoricalColumns);
                geocodingColumnRulePairs.AddRange(extractedGeocodingColumns);
                ExtractExistingGeocodingColumns(categoricalColumns, geocodingColumnRulePairs);

                //Sort geocodingColumnRulePairs by number of unique values
                geocodingColumnRulePairs.Sort((GeocodingColumnRulePair pair1, GeocodingColumnRulePair pair2) => pair1.Column.DistinctValues.Count.CompareTo(pair2.Column.DistinctValues.Count));
            }

            // Use aggregated names if matching mapchart columns exist
            latColumn = numericalColumns.FirstOrDefault(MapDataSourceColumn.YCenter.Matches);
            // Latitude is matched against YCenter and longitude against XCenter.
            longColumn = numericalColumns.FirstOrDefault(MapDataSourceColumn.XCenter.Matches);

            // Both center columns found: return without running the broader matching.
            if (longColumn != null && latColumn != null)
            {
                return;
            }

            // Try all matching logic for the columns
            HashSet<DataColumn> uncommittedColumns = new HashSet<DataColumn>();
            // A found latitude column is added to uncommittedColumns before that set is passed to
            // the longitude search.
            latColumn = MarkerLayerVisualization.FindLatitudeColumnStrict(numericalColumns, uncommittedColumns);
            if (latColumn != null)
            {
                uncommittedColumns.Add(latColumn);
            }
            longColumn = MarkerLayerVisualization.FindLongitudeColumnStrict(numericalColumns, uncommittedColumns);

            //if a lat or long is missing, then let us do some more fallback matching in order to make it less likely that there not will be missing values for lat and/or long.
            List<DataColumn> numericFields = numericalColumns.Where(c => c.DataType.IsNumeric && c.Category == ColumnCategory.Numbers).ToList();
            // Retries only when a coordinate is still missing and at least two numeric-typed
            // Numbers columns exist to form a pair.
            if (latColumn == null || longColumn == null)
            {
                if (numericFields.Count > 1)
                {
                    // Clearing the set keeps the latitude result of the first attempt from
                    // carrying into the retry.
                    uncommittedColumns.Clear();
                    latColumn = MarkerLayerVisualization.FindLatitudeColumnStrict(numericFields, uncommittedColumns);
                    if (latColumn != null)
                    {
                        uncommittedColumns.Add(latColumn);
                    }
                    longColumn = MarkerLayerVisualization.FindLongitudeColumnStrict(numericFields, uncommittedColumns);
                }
            }

            if (latColumn != null && longColumn != null)
            {
                return;
            }

            // A single found coordinate is discarded so that HasValidLongLatColumns is
            // all-or-nothing.
            latColumn = null;
            longColumn = null;
        }
        #endregion
    }
}
