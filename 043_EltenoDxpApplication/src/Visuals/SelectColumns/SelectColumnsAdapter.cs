using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
    /// <summary>
    /// Provides ways to create available and selected list item collections for a
    /// visualization model and its data axis.
    /// </summary>
    internal static class SelectColumnsAdapter
    {
        /// <summary>
        /// Returns a list of dialog list items representing columns in a data view dataTable and its related data tables that match a specific search expression.
        /// These objects are cast to IDataTableListItems here. For other usages, consult the constructors on the implemenatations of IDataTableListItem
        /// </summary>
        /// <param name="searchPattern">The search pattern used to match parts of the column name or parts of a virtual column's unqualifed name.</param>
        /// <param name="dataTable">The data table for which to fetch matching columns. This, and its ancestors, are assumed to live in the same data manager as all of the other data tables.</param>
        /// <param name="columnIncludePredicate">The column predicate to match found columns against to determine whether or not to include the column.</param>
        /// <param name="additionalItemsBefore">A hook for including additional items before all columns.</param>
        /// <param name="additionalItemsAfter">A hook for including additional items after all columns.</param>
        /// <param name="excludedItems">An enumerable of items to exclude from the returned results. Ex: Returned items that are already selected.</param>
        /// <param name="virtualColumns">The virtual columns to include. Always included on the dataTable if it is not null.</param>
        /// <param name="showVirtualColumns">Whether or not to include virtual columns or not</param>
        /// <param name="showDateParts">Whether or not to include data data hierarchy levels for data nodes with time types.</param>
        /// <param name="showHierarchies">Whether or not to include hierarchy columns.</param>
        /// <returns>A new collection of IDataTableListItem</returns>
        public static IEnumerable<DataTableItem> GetAvailableColumns(string searchPattern, IDataTable dataTable, Predicate<IDataColumn> columnIncludePredicate, List<DataTableItem> additionalItemsBefore, List<DataTableItem> additionalItemsAfter, Set<DataTableItem> excludedItems,
            IEnumerable<VirtualColumn> virtualColumns, bool showVirtualColumns, bool showDateParts, bool showHierarchies)
        {
            // Items before the columns are yielded as given, without the excludedItems check that
            // the items after the columns get.
            foreach (var item in additionalItemsBefore)
            {
                yield return item;
            }

            if (showVirtualColumns && virtualColumns != null)
            {
                // Virtual columns are not matched against the search pattern; every one passed in
                // is offered unless it is excluded.
                foreach (var virtualColumn in virtualColumns)
                {
                    var item = new VirtualColumnDataTableItem(virtualColumn);
                    if (!excludedItems.Contains(item))
                    {
                        yield return item;
                    }
                }
            }

            // Fix the search string for the search. This is required for hierarchy columns, whose name must be enclosed in square brackets
            string fixedSearchString = ExpressionParser.FixColumnSearchExpression(searchPattern);
            foreach (IDataColumn dataColumn in MatchingColumns(dataTable, fixedSearchString, columnIncludePredicate))
            {
                var asDataColumn = dataColumn as DataColumn; // For some actual columns implementations, we can also check the visibility here.
                // Only concrete DataColumn instances expose Visible; other IDataColumn
                // implementations are always listed.
                if (asDataColumn != null && !asDataColumn.Visible)
                {
                    continue;
                }

                // Hierarchy columns are skipped here and listed by the separate pass further down,
                // so they always come after all regular columns and their date parts.
                if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
                {
                    continue;
                }
                
                var item = new DataColumnDataTableItem(dataTable, dataColumn, new QualifiedName(dataColumn.Properties.Name, dataTable.Name), null);
                if (!excludedItems.Contains(item))
                {
                    yield return item;
                }

                // Each date part item directly follows its own column item, and it is offered even
                // when the column item itself was excluded.
                if (showDateParts && dataColumn.Properties.DataType.IsTime)
                {
                    var supportedLevelsForType = new List<TimeHierarchyLevel>();
                    DataType timeType = dataColumn.Properties.DataType;
                    // DateTime matches both checks, so it gets all eleven levels: the seven date
                    // levels first, then the four time levels.
                    if (timeType == DataType.Date || timeType == DataType.DateTime)
                    {
                        supportedLevelsForType.Add(TimeHierarchyLevel.Year);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Quarter);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Month);
                        supportedLevelsForType.Add(TimeHierarchyLevel.DayOfYear);
                        supportedLevelsForType.Add(TimeHierarchyLevel.DayOfMonth);
                        supportedLevelsForType.Add(TimeHierarchyLevel.DayOfWeek);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Week);
                    }

                    if (timeType == DataType.Time || timeType == DataType.DateTime)
                    {
                        supportedLevelsForType.Add(TimeHierarchyLevel.Hour);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Minute);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Second);
                        supportedLevelsForType.Add(TimeHierarchyLevel.Millisecond);
                    }

                    // The cast can fail for other IDataTable implementations. A null table skips
                    // the capability check below, so every level for the type is offered.
                    DataTable table = dataTable as DataTable;

                    foreach (var timeHierarchy in supportedLevelsForType)
                    {
                        if (table == null || table.Capabilites.SupportsTimeHierarchyLevel(timeHierarchy))
                        {
                            var dateItem = new TimeHierarchyDataViewItem(dataTable, dataColumn, timeHierarchy);
                            if (!excludedItems.Contains(dateItem))
                            {
                                yield return dateItem;
                            }
                        }
                    }
                }
            }

            if (showHierarchies)
            {
                // This is a second enumeration of MatchingColumns with the same pattern and
                // predicate, kept apart so that hierarchies are listed after all other columns.
                foreach (IDataColumn dataColumn in MatchingColumns(dataTable, fixedSearchString, columnIncludePredicate))
                {
                    if (dataColumn.Properties.ColumnType != DataColumnType.Hierarchy)
                    {
                        continue;
                    }

                    var item = new HierarchyDataTableItem(dataTable, dataColumn);
                    if (!excludedItems.Contains(item))
                    {
                        yield return item;
                    }
                }
            }

            // Unlike the items before the columns, these are checked against excludedItems.
            foreach (var item in additionalItemsAfter)
            {
                if (!excludedItems.Contains(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets an adapter that supports modification of the object model.
        /// </summary>
        /// <remarks>
        /// 1. Do NOT add a public constructor to this class. If you must, consider adding an overload to this method.
        /// 2. Do NOT return a model that does not support all the public methods on ISelectColumns. If you must, consider adding an IModifiedSelectColumns interface and a null-ish result.
        /// </remarks>
        /// <param name="model">model</param>
        /// <param name="searchPattern">search pattern</param>
        /// <param name="dataTableName">data table name</param>
        /// <returns>an adapter instance</returns>
        public static ISelectColumns GetAdapter(object model, string searchPattern, string dataTableName)
        {
            // The model types are tested in this order. A model that is none of them gives null,
            // so callers must handle a null adapter.
            var pcp = model as ParallelCoordinatePlot;
            if (pcp != null)
            {
                return new PcpSelectColumnsAdapter(pcp, searchPattern);
            }

            var tablePlot = model as TablePlot;
            if (tablePlot != null)
            {
                return new TablePlotSelectColumnsAdapter(tablePlot, searchPattern);
            }

            var axis = model as Axis;
            if (axis != null)
            {
                var dataManager = axis.Context.GetService<DataManager>();
                var axisAdapter = new PlotAxisExpressionAdapter(axis);
                var relatedTables = dataManager.ColumnRelations.GetRelatedTables(axisAdapter.DataTable);
                DataTable dataTable;
                if (dataTableName != null)
                {
                    // If no table has this name, TryGetValue leaves dataTable null and the adapter
                    // is built with a null table. The related tables are still taken from the
                    // axis's own table.
                    dataManager.Tables.TryGetValue(dataTableName, out dataTable);
                }
                else
                {
                    dataTable = axisAdapter.DataTable;
                }
                var adapter = new AxisAdapter(axis);
                return new ExpressionSelectColumnsAdapter(axisAdapter, adapter, relatedTables, searchPattern, dataTable, false);
            }

            return null;
        }

        /// <summary>
        /// Since data status columns are added dynamically, we have no columns to search after in this data table.
        /// Instead, we store these column names available and search after those.
        /// </summary>
        /// <remarks>
        /// Evidently, these columns are added dynamically since virtual columns cannot be aggregated.
        /// </remarks>
        /// <param name="expressions">the expressions to look up matches for</param>
        /// <param name="mainDataTable">the data table to search</param>
        /// <param name="virtualColumns">the virtual columns to check for matches among columns matching to expressions</param>
        /// <returns>an enumerable of matching columns</returns>
        public static IEnumerable<DataTableItem> GetDataTableItemsFromExpressions(PlotExpressionParsed expressions, DataTable mainDataTable, IEnumerable<VirtualColumn> virtualColumns)
        {
            DataManager manager = mainDataTable.Context.GetAncestor<DataManager>();
            // The virtual columns are copied to an array once, because they are searched again for
            // every axis expression.
            VirtualColumn[] forSearch = virtualColumns != null ? virtualColumns.ToArray() : null;
            foreach (var axisExpression in expressions.AxisExpressions)
            {
                DataTable dataTable;
                // An expression naming no table, or more than one table, is placed on the main
                // table. Only an expression naming exactly one table is looked up by name in the
                // manager.
                if (axisExpression.TableNames.Count == 0)
                {
                    dataTable = mainDataTable;
                }
                else if (axisExpression.TableNames.Count == 1)
                {
                    string dataTableName = axisExpression.TableNames.First();
                    dataTable = manager.Tables[dataTableName];
                }
                else
                {
                    dataTable = mainDataTable;
                }
                DataTableItem item = null;
                // An expression with a post-aggregate part is kept whole as a generic item. It is
                // never broken down into a column, hierarchy or date part item.
                if (axisExpression.HasPostAggregateExpression)
                {
                    item = new DataTableItem(dataTable, axisExpression.AsPlotExpressionWithoutPreprocessor());
                }
                else
                {
                    TimeHierarchyLevel timeHierarchyLevel = default(TimeHierarchyLevel);
                    // The branches are tried in this order and the first match wins. An expression
                    // counts as a plain column item only when its first column exists in the table
                    // and is not a hierarchy column.
                    if ((axisExpression.IsSimple || axisExpression.IsSimpleBinning) && dataTable.Columns.TryGetValue(axisExpression.FirstColumnNameQualified.Name, out var column) && !column.IsHierarchyColumn)
                    {
                        var dataColumnListItem = new DataColumnDataTableItem(dataTable, column, new QualifiedName(column.Name, dataTable.Name), axisExpression.Alias);
                        if (axisExpression.IsSimpleBinning)
                        {
                            dataColumnListItem.Bins = axisExpression.BinCount;
                        }
                        var typecheckContext = new QualifiedTypeCheckContext(dataTable, null);
                        // If typechecking fails, the item keeps no aggregation but is still
                        // returned as a plain column item.
                        try
                        {
                            PlotExpressionTypeChecked typecheckedExpression = axisExpression.AsPlotExpressionWithoutPreprocessor().QualifyNames(dataTable.Name).CreateTypecheckedExpression(typecheckContext, dataTable.Name);
                            if (typecheckedExpression.AxisExpressions[0].IsAggregating)
                            {
                                // Only a licensed method whose name equals the expression's simple
                                // method is copied onto the item. An aggregating expression with
                                // an unlicensed method gets no aggregation set.
                                foreach (var method in dataTable.Context.GetService<LicensedMethodRegistry>().FindLicensedAggregationMethods(new[] { dataColumnListItem.Column.Properties.DataType }))
                                {
                                    if (axisExpression.SimpleMethod == method.Name)
                                    {
                                        dataColumnListItem.Aggregation = method.Name;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (ExpressionTypeException)
                        {
                        }

                        item = dataColumnListItem;
                    }
                    else if (axisExpression.IsSimplePrunedHierarchyLevel && dataTable.Columns.TryGetValue(axisExpression.DataTableHierarchyNames.First().Name, out column) && column.IsHierarchyColumn)
                    {
                        var hierarchyListItem = new HierarchyDataTableItem(dataTable, column);
                        hierarchyListItem.Level = axisExpression.PruneLevel;
                        item = hierarchyListItem;
                    }
                    else if (axisExpression.TryGetSimpleTimeHierarchyLevel(out timeHierarchyLevel) && dataTable.Columns.TryGetValue(axisExpression.FirstColumnNameQualified.Name, out column) && !column.IsHierarchyColumn)
                    {
                        item = new TimeHierarchyDataViewItem(dataTable, column, timeHierarchyLevel);
                    }
                    else if (axisExpression.IsBinByDateTime && axisExpression.BinByDateTimeParameters?.IsSimple == true && dataTable.Columns.TryGetValue(axisExpression.BinByDateTimeParameters.ColumnExpression.FirstColumnNameQualified.Name, out column) && !column.IsHierarchyColumn)
                    {
                        BinByDateTimeParameters binParameters = axisExpression.BinByDateTimeParameters;
                        TimeHierarchyLevelsExpression levels = binParameters.Levels;
                        // Each pass overwrites item, so only the last level reached is kept: the
                        // level at index min(Levels.Count - 1, PruneLevel). For example, with
                        // levels Year, Quarter, Month and PruneLevel 1, the item is for Quarter.
                        // With no levels, item stays null and nothing is yielded.
                        for (int i = 0; i < levels.Levels.Count && i <= binParameters.PruneLevel; ++i)
                        {
                            item = new TimeHierarchyDataViewItem(dataTable, column, levels.Levels[i]);
                        }
                    }
                    else if (forSearch != null && axisExpression.IsSimple)
                    {
                        string dataStatusColumnName = axisExpression.FirstColumnNameQualified.Name;
                        foreach (var vc in forSearch)
                        {
                            if (dataStatusColumnName == vc.Name)
                            {
                                item = new VirtualColumnDataTableItem(vc);
                                break;
                            }
                        }
                    }
                    else
                    {
                        item = new DataTableItem(dataTable, axisExpression.AsPlotExpressionWithoutPreprocessor());
                    }
                }

                if (item != null)
                {
                    // The tables are compared by reference. Items from any table other than the
                    // main one show their table name.
                    if (dataTable != mainDataTable)
                    {
                        item.ShowDataTableName = true;
                    }

                    yield return item;
                }
            }
        }

        /// <summary>
        /// Concatenates the expressions of the given items into a single plot expression.
        /// </summary>
        /// <param name="dataTableItems">items to create expressions from</param>
        /// <returns>the concatenated expression</returns>
        public static PlotExpressionParsed GetExpressionFromDataTableItems(IEnumerable<DataTableItem> dataTableItems)
        {
            // The items' expressions are concatenated in the order the items are enumerated.
            return PlotExpressionParsed.Concatenate(dataTableItems.Select(item => item.Expression).ToList());
        }

        /// <summary>
        /// Provides auto bin capabilities to the select axis dialog.
        /// </summary>
        /// <param name="axis">The axis being edited.</param>
        /// <param name="selectedItems">The items that have been selected</param>
        /// <param name="mainDataTable">The main data table on the visualziation.</param>
        /// <param name="commonSelectedDataTable">The single data table amongst the items, if applicable.</param>
        /// <returns>A new auto bin settings object.</returns>
        public static AutoBinSettings GetAutoBinSettings(AxisAdapter axis, IEnumerable<DataTableItem> selectedItems, DataTable mainDataTable, DataTable commonSelectedDataTable)
        {
            // -1 marks that no bin count has been seen yet. It stays -1 when auto binning is
            // disabled or there are no items.
            int numberOfBins = -1;

            bool hasCommonNumberOfBins = true;
            int numberOfColumnsWithoutBinning = 0;
            int numberOfColumnsWithBinning = 0;
            // Auto binning is offered only when the axis is categorical and every selected item
            // comes from the main table, and that table supports binning.
            bool enabled = axis.SupportsCategorical && commonSelectedDataTable != null && commonSelectedDataTable.Equals(mainDataTable) && commonSelectedDataTable.Capabilites.SupportsBinning;
            if (enabled)
            {
                foreach (DataTableItem item in selectedItems)
                {
                    var dataColumnListItem = item as DataColumnDataTableItem;
                    DataType dataType = dataColumnListItem?.Column.Properties.DataType;
                    // Any item that is not a plain column item makes dataType null, so the feature
                    // is turned off for the whole selection.
                    if (dataType == null)
                    {
                        enabled = false;
                        break;
                    }

                    // Only numeric, time and TimeSpan columns can be binned; one other column
                    // disables the setting for all.
                    if (!(dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan))
                    {
                        enabled = false;
                        break;
                    }

                    if (dataColumnListItem != null)
                    {
                        // A bin count of zero or less counts as not binned.
                        if (dataColumnListItem.Bins <= 0)
                        {
                            numberOfColumnsWithoutBinning++;
                        }
                        else
                        {
                            numberOfColumnsWithBinning++;
                        }
                    }

                    // The number of bins is only common if all selected items share it.
                    if (numberOfBins == -1)
                    {
                        numberOfBins = dataColumnListItem.Bins;
                    }
                    else if (numberOfBins != dataColumnListItem.Bins)
                    {
                        hasCommonNumberOfBins = false;
                    }
                }
            }

            return new AutoBinSettings(enabled, hasCommonNumberOfBins, numberOfBins, numberOfColumnsWithBinning, numberOfColumnsWithoutBinning);
        }

        /// <summary>
        /// Provides aggregation method settings to the select columns dialog.
        /// </summary>
        /// <param name="axis">The axis being edited.</param>
        /// <param name="selectedItems">The items that have been selected.</param>
        /// <param name="commonAggregationMethod">A resulting output giving the common aggregation method, if there is one.</param>
        /// <param name="commonSelectedDataTable">A resulting output giving the common data table for all items, if there is one.</param>
        /// <returns>A list of applicable aggregation options</returns>
        public static IReadOnlyList<AggregationMethodWrapper> GetAggregationMethods(AxisAdapter axis, IEnumerable<DataTableItem> selectedItems, out string commonAggregationMethod, out DataTable commonSelectedDataTable)
        {
            // The keys are display names, so methods are intersected across items by display name.
            IDictionary<string, AggregationMethodWrapper> commonMethods = new Dictionary<string, AggregationMethodWrapper>();

            commonAggregationMethod = null;
            bool enabled = true;
            bool hasCommonDataTable = true;
            commonSelectedDataTable = null;
            foreach (DataTableItem item in selectedItems)
            {

                // This starts empty so that an item with no usable table adds no methods. That
                // empties the common set and ends the loop.
                IDictionary<string, AggregationMethodWrapper> aggregationMethods = new Dictionary<string, AggregationMethodWrapper>();
                var dataColumnListItem = item as DataColumnDataTableItem;
                if (dataColumnListItem == null)
                {
                    // One selected item that is not a plain column item makes the result empty.
                    enabled = false;
                    break;
                }

                // A binned item disables aggregation but does not end the loop, so the common
                // table is still worked out for the caller.
                if (dataColumnListItem.Bins > 0)
                {
                    enabled = false;
                }

                var dataTable = dataColumnListItem.DataTable as DataTable;
                if (dataTable == null)
                {
                    hasCommonDataTable = false;
                }
                else if (hasCommonDataTable && commonSelectedDataTable == null)
                {
                    commonSelectedDataTable = dataTable;
                }
                else if (commonSelectedDataTable != dataTable)
                {
                    hasCommonDataTable = false;
                }

                // NOTE: The hasDataTable check and the early out are both safe today, since theoretically, we should NEVER
                // have an item for which we do not have a data table. These are given together in case this does happen though.
                if (dataTable != null)
                {
                    aggregationMethods = GetAggregationMethods(dataColumnListItem, axis, dataTable);
                }

                // The first item seeds the common set and the common method. Because an empty set
                // also means "not seeded yet", the early out below must stop the loop as soon as
                // the set becomes empty.
                if (commonMethods.Count == 0)
                {
                    commonMethods = aggregationMethods;
                    commonAggregationMethod = dataColumnListItem.Aggregation;
                }
                else
                {
                    // The keys to drop are copied to a list first, because removing from the
                    // dictionary while enumerating its keys would throw.
                    foreach (var key in commonMethods.Keys.Where(key => !aggregationMethods.ContainsKey(key)).ToList())
                    {
                        commonMethods.Remove(key);
                    }

                    // A single item whose aggregation differs clears the common method for good,
                    // because no later item can match null unless its own aggregation is null.
                    if (commonAggregationMethod != dataColumnListItem.Aggregation)
                    {
                        commonAggregationMethod = null;
                    }
                }

                // Early out
                if (commonMethods.Count == 0)
                {
                    break;
                }
            }

            if (!hasCommonDataTable)
            {
                commonSelectedDataTable = null;
            }

            var result = new List<AggregationMethodWrapper>();
            // Both conditions are always evaluated here, and both must hold for any method to be
            // returned.
            if ((commonMethods.Count > 0) & enabled)
            {
                result.AddRange(commonMethods.Values);
            }

            return result;
        }

        /// <summary>
        /// Gets the columns in a data table and its related data tables represented by the search pattern and column include predicate.
        /// </summary>
        /// <param name="dataTable">The main dataTable.</param>
        /// <param name="fixedSearchString">The search pattern that was fixed. This is a fixed copy of the orignal search string.</param>
        /// <param name="columnIncludePredicate">The column include predicate.</param>
        /// <returns>An enumerable of matching data columns</returns>
        private static IEnumerable<IDataColumn> MatchingColumns(IDataTable dataTable, string fixedSearchString, Predicate<IDataColumn> columnIncludePredicate) 
            => dataTable.FindAll(fixedSearchString).Where(dataColumn => (columnIncludePredicate == null) || columnIncludePredicate(dataColumn));

        /// <summary>
        /// Gets the aggregation methods that the axis supports for the column of the given item.
        /// </summary>
        /// <param name="item">The data column list item</param>
        /// <param name="axis">The axis to compute</param>
        /// <param name="dataTable">The data table</param>
        /// <returns>Ordered collection of valid aggregation methods.</returns>
        private static IDictionary<string, AggregationMethodWrapper> GetAggregationMethods(DataColumnDataTableItem item, AxisAdapter axis, DataTable dataTable)
        {
            var aggregationMethods = new Dictionary<string, AggregationMethodWrapper>();
            // The column is looked up by name in this table only. A column from another table
            // yields no methods, not even the None entry.
            if (!(axis.SupportsAggregation && dataTable.Columns.Contains(item.Column.Properties.Name)))
            {
                return aggregationMethods;
            }

            // The None entry comes first in insertion order and carries no method, so its Name is
            // the empty string.
            if (axis.SupportsSplit)
            {
                string none = Resources.SelectColumnsDialog_AggregationMethodNone;
                aggregationMethods.Add(none, new AggregationMethodWrapper(none, null));
            }

            // Candidates come from the table's method registry, not the licensed registry used
            // when reading expressions.
            foreach (var aggregationMethod in dataTable.Capabilites.MethodRegistry.FindAggregationMethods(item.Column.Properties.DataType))
            {
                ColumnExpressionParsed plotExpression = ColumnExpressionParsed.SingleColumnMethod(aggregationMethod.Name, item.QualifiedName).QualifyNames(dataTable.Name);
                var typecheckContext = new QualifiedTypeCheckContext(dataTable, null);
                // Each candidate is typechecked as a single-column call on the item's qualified
                // name. It is kept only if the axis accepts the result type.
                ColumnExpressionTypeChecked typecheckedExpression = plotExpression.CreateTypecheckedExpression(typecheckContext, dataTable.Name);
                if (axis.IsSupportingAggregation(typecheckedExpression.ReturnType.DataType))
                {
                    // Two methods with the same display name would make Add throw.
                    aggregationMethods.Add(aggregationMethod.DisplayName, new AggregationMethodWrapper(aggregationMethod.DisplayName, aggregationMethod));
                }
            }
            return aggregationMethods;
        }

        /// <summary>
        /// Implements settings for allowed aggregation types.
        /// </summary>
        internal enum AggregationTypeSupport
        {
            /// <summary>
            /// All data types are supported.
            /// </summary>
            All,
            /// <summary>
            /// Only a limited number of aggregation types are supported.
            /// </summary>
            Specific
        }

        /// <summary>
        /// Provides an adapter for the data axis from an IVisualModel.
        /// </summary>
        internal class AxisAdapter
        {
            private readonly AggregationTypeSupport aggregationTypeSupport;
            private readonly IDataAxis dataAxis;
            private readonly bool shouldIncludeColumnNamesExpression;
            private readonly bool shouldIncludeRowNumberExpression;
            private readonly bool supportsAggregation;
            private readonly bool supportsCategorical;
            private readonly bool supportsMultipleExpressions;
            private readonly bool supportsNoExpressions;
            private readonly bool supportsSplit;

            /// <summary>
            /// Create a new axis adapter with the given axis.
            /// </summary>
            /// <remarks>
            /// Do NOT add another constructor to this. Instead, consider an overload to the axis adapter.
            /// </remarks>
            /// <param name="axis">The axis.</param>
            public AxisAdapter(IDataAxis axis)
            {
                this.shouldIncludeColumnNamesExpression = false;
                dataAxis = axis;
                if (axis.Categorical != null)
                {
                    // A categorical axis includes the column names expression when another
                    // continuous axis supports multiple expressions.
                    foreach (var otherAxis in axis.GetAncestor<Visualization>().GetAxes())
                    {
                        if (otherAxis.Continuous != null && otherAxis.Configuration.SupportsMultipleExpressions)
                        {
                            this.shouldIncludeColumnNamesExpression = !ReferenceEquals(otherAxis, axis);
                            break;
                        }
                    }
                }

                supportsSplit = axis.Configuration.SupportsSplit;
                // Aggregation also depends on whether the owning visualization has it enabled, not
                // just on the axis configuration.
                supportsAggregation = axis.Configuration.SupportsAggregation && axis.GetAncestor<Visualization>().IsAggregationEnabled();
                shouldIncludeRowNumberExpression = axis.Categorical != null;
                supportsMultipleExpressions = axis.Categorical != null || (axis.Continuous != null && axis.Configuration.SupportsMultipleExpressions);
                // An axis built from a model always allows an empty selection.
                supportsNoExpressions = true;
                aggregationTypeSupport = axis.Configuration.SupportsAllNonComplexTypes ? AggregationTypeSupport.All : AggregationTypeSupport.Specific;
                supportsCategorical = axis.Categorical != null;
            }

            /// <summary>
            /// Create a new axis adapter including the data.
            /// </summary>
            /// <param name="shouldIncludeColumnNamesExpression">are column name expressions included?</param>
            /// <param name="supportsSplit">does the axis support split?</param>
            /// <param name="supportsAggregation">does the axis support aggregation?</param>
            /// <param name="shouldIncludeRowNumberExpression">is the row number expression included?</param>
            /// <param name="supportsMultipleExpressions">does the axis support multiple expressions?</param>
            /// <param name="supportsNoExpressions">is no expression supported by  this axis?</param>
            /// <param name="aggregationTypeSupport">which data types can be aggregated</param>
            /// <param name="supportsCategorical">does the axis support categorical data?</param>
            public AxisAdapter(bool shouldIncludeColumnNamesExpression, bool supportsSplit, bool supportsAggregation, bool shouldIncludeRowNumberExpression, bool supportsMultipleExpressions, bool supportsNoExpressions,
                AggregationTypeSupport aggregationTypeSupport, bool supportsCategorical)
            {
                this.shouldIncludeColumnNamesExpression = shouldIncludeColumnNamesExpression;
                this.supportsSplit = supportsSplit;
                this.supportsAggregation = supportsAggregation;
                this.shouldIncludeRowNumberExpression = shouldIncludeRowNumberExpression;
                this.supportsMultipleExpressions = supportsMultipleExpressions;
                this.supportsNoExpressions = supportsNoExpressions;
                this.aggregationTypeSupport = aggregationTypeSupport;
                this.supportsCategorical = supportsCategorical;
            }

            /// <summary>
            /// Gets whether or not this axis includes the column names expression.
            /// </summary>
            public bool ShouldIncludeColumnNamesExpression
            {
                get { return shouldIncludeColumnNamesExpression; }
            }

            /// <summary>
            /// Gets whether or not this axis includes the row number expression hierarchy.
            /// </summary>
            public bool ShouldIncludeRowNumberExpression
            {
                get { return shouldIncludeRowNumberExpression; }
            }

            /// <summary>
            /// Gets whether or not this axis supports aggregation.
            /// </summary>
            public bool SupportsAggregation
            {
                get { return supportsAggregation; }
            }

            /// <summary>
            /// Gets whether or not this axis supports categorical data.
            /// </summary>
            public bool SupportsCategorical
            {
                get { return supportsCategorical; }
            }

            /// <summary>
            /// Gets whether or not this axis supports multiple expressions.
            /// </summary>
            public bool SupportsMultipleExpressions
            {
                get { return supportsMultipleExpressions; }
            }

            /// <summary>
            /// Gets whether or not this axis supports having no expressions.
            /// </summary>
            public bool SupportsNoExpressions
            {
                get { return supportsNoExpressions; }
            }

            /// <summary>
            /// Gets whether or not this axis supports splitting data.
            /// </summary>
            public bool SupportsSplit
            {
                get { return supportsSplit; }
            }

            /// <summary>
            /// Gets whether or not this axis supports aggregation of a specific type.
            /// </summary>
            /// <param name="dataType">the data type</param>
            /// <returns>true if aggregation to the data type is supported</returns>
            public bool IsSupportingAggregation(DataType dataType)
            {
                // With All, every data type is accepted without asking the axis configuration.
                if (aggregationTypeSupport == AggregationTypeSupport.All)
                {
                    return true;
                }

                // An adapter built with the flag constructor has no data axis, so with Specific
                // support it accepts no type at all.
                return dataAxis != null && dataAxis.Configuration.IsSupportedDataType(dataType);
            }
        }

        /// <summary>
        /// Settings for autobinning in the dialog.
        /// </summary>
        internal class AutoBinSettings
        {
            private readonly int numberOfBins;
            private readonly bool enabled;
            private readonly bool hasCommonNumberOfBins;
            private readonly int numberOfColumnsWithoutBinning;
            private readonly int numberOfColumnsWithBinning;

            /// <summary>
            /// Create new autobin settings with the given option sets
            /// </summary>
            /// <param name="enabled">auto bin enabled?</param>
            /// <param name="hasCommonNumberOfBins">common number of bins?</param>
            /// <param name="numberOfBins">number of bins</param>
            /// <param name="numberOfColumnsWithBinning">columns with bins</param>
            /// <param name="numberOfColumnsWithoutBinning">columns without bins</param>
            public AutoBinSettings(bool enabled, bool hasCommonNumberOfBins, int numberOfBins, int numberOfColumnsWithBinning, int numberOfColumnsWithoutBinning)
            {
                this.enabled = enabled;
                this.hasCommonNumberOfBins = hasCommonNumberOfBins;
                this.numberOfBins = numberOfBins;
                this.numberOfColumnsWithBinning = numberOfColumnsWithBinning;
                this.numberOfColumnsWithoutBinning = numberOfColumnsWithoutBinning;
            }

            /// <summary>
            /// Gets whether or not this autobin setting option is enabled
            /// </summary>
            public bool Enabled
            {
                get { return enabled; }
            }

            /// <summary>
            /// Gets the number of columns without binning.
            /// </summary>
            public int NumberOfColumnsWithoutBinning
            {
                get { return numberOfColumnsWithoutBinning; }
            }

            /// <summary>
            /// Gets the number of columns with binning
            /// </summary>
            public int NumberOfColumnsWithBinning
            {
                get { return numberOfColumnsWithBinning; }
            }

            /// <summary>
            /// Gets whether or not number of bins is enabled for this axis.
            /// </summary>
            public bool NumberOfBinsEnabled
            {
                // Editing the bin count needs auto binning enabled, one shared bin count and every
                // selected column already binned.
                get { return Enabled && hasCommonNumberOfBins && NumberOfColumnsWithoutBinning == 0; }
            }

            /// <summary>
            /// Gets the number of bins.
            /// </summary>
            public int NumberOfBins
            {
                // When no column is binned the default of 5 is shown. Otherwise the stored count
                // is shown, but never below 1. For example, 0 and 10 bins give Max(1, 0) = 1.
                get { return NumberOfColumnsWithBinning != 0 ? Math.Max(1, numberOfBins) : 5; }
            }
        }

        /// <summary>
        /// Aggregation methods are publicly represented by their own object.
        /// </summary>
        internal class AggregationMethodWrapper
        {
            private readonly string display;
            private readonly string name;

            /// <summary>
            /// Creates a new aggregation method object
            /// </summary>
            /// <param name="display">display name</param>
            /// <param name="wrapped">the method</param>
            public AggregationMethodWrapper(string display, IPublicMethod wrapped)
            {
                // A wrapper with no method, such as the None entry, has an empty Name but still
                // keeps its display text.
                name = wrapped != null ? wrapped.Name : string.Empty;
                this.display = display;
            }

            /// <summary>
            /// Gets the display name.
            /// </summary>
            public string Display
            {
                get { return display; }
            }

            /// <summary>
            /// Gets the name, which should appear in code and on disk.
            /// </summary>
            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// Create a computed hash code from display name
            /// </summary>
            /// <returns>the hash code</returns>
            public override int GetHashCode()
            {
                // Equality and hashing use only the display name, compared ordinally, so two
                // wrappers with the same display are equal even if their Names differ. This
                // matches the dictionary keys used above.
                return display.GetHashCodeOrdinal();
            }

            /// <summary>
            /// Check for equivalence with the given agg mthod
            /// </summary>
            /// <param name="obj">the object to compare to</param>
            /// <returns>true iff this object is equal to that agg method</returns>
            public override bool Equals(object obj)
            {
                var param = obj as AggregationMethodWrapper;
                return param != null && display.EqualsOrdinal(param.display);
            }

            /// <summary>
            /// Return the display string
            /// </summary>
            /// <returns>the display name</returns>
            public override string ToString()
            {
                return display;
            }
        }
    }
}
