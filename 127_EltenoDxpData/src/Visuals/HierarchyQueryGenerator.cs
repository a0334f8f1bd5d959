/*
 * Builds the query for an axis hierarchy table, with one row per distinct combination of level
 * values holding LevelN columns (and KeyN columns where keys are given), Min and Max bounds, and
 * NodeId-based Index columns. CreateHierarchyTable is the only entry point; it picks a builder for
 * continuous binning, a row-number level, or a nested, cross or dot (date-time) hierarchy. Each
 * builder stacks QueryBuilder steps into subquery, join and view sources. Shared helpers cross
 * join unpivot-category and subset-name tables, join label columns, and finish with
 * AddMinMaxAndIndexColumns or AddIndexColumns. The viewCreator callback materializes intermediate
 * queries, and external sources get separate paths that compute bin bounds from Min and Max
 * aggregates run in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Holds no fields; every member is static and works only on builders and sources it creates
    /// locally or receives as arguments.
    /// </summary>
    internal sealed class HierarchyQueryGenerator
    {
        /// <summary>
        /// Chooses a builder in a fixed order: continuous binning on the axis first, then a lone
        /// row-number level on internal data, then the hierarchy type. A null plotDataConfiguration
        /// skips continuous binning, depth-based totals and the view-based nested path. The nested
        /// and cross builders index keyExpressions by level, so it needs an entry, possibly null,
        /// for every level expression.
        /// </summary>
        public static QuerySourceFromSubQuery CreateHierarchyTable(PlotDataConfiguration plotDataConfiguration,
            PlotDataAxisConfiguration axisConfiguration,
            QuerySource sourceTable, string freeColumnMarker, string viewName, string axisName,
            HierarchyExpressionParsed hierarchyExpression,
            IList<ColumnExpressionParsed> keyExpressions, bool usedInOverExpression,
            QuerySourceFromView aggregatedView,
            Func<Query, QuerySource> viewCreator,
            Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd,
            bool isInner)
        {
            // Continuous binning is checked only when a configuration exists; a null configuration
            // goes straight to the row-number and type tests below.
            if (plotDataConfiguration != null && plotDataConfiguration.IsContinuousBinning(axisName))
            {
                // A binning or time-span first level passes this test even with several levels,
                // but only a single-level hierarchy returns here; a longer one falls through to
                // the dot check and then the general dispatch.
                if (hierarchyExpression.LevelExpressions[0].IsBinning ||
                    hierarchyExpression.LevelExpressions[0].IsBinByTimeSpan)
                {
                    // Continuous binning on nested axes produce hierarchy tables with just one level.
                    if (hierarchyExpression.LevelExpressions.Count == 1)
                    {
                        ColumnExpressionParsed binningExpression = hierarchyExpression.LevelExpressions[0];

                        // External sources get bin bounds from Min and Max queries materialized
                        // through viewCreator, while internal ones use the engine's bin limit
                        // functions.
                        if (sourceTable.IsExternal)
                        {
                            return CreateExternalContinuousBinningHierarchyTable(sourceTable, freeColumnMarker,
                                binningExpression, viewCreator, viewName);
                        }
                        else
                        {
                            return CreateInternalContinuousBinningHierarchyTable(plotDataConfiguration, sourceTable,
                                binningExpression, viewName);
                        }
                    }
                }

                // A continuous dot axis takes Min and Max from date-time bin limits rather than
                // from row positions.
                if (hierarchyExpression.HierarchyType == NestingMode.Dot)
                {
                    return CreateContinuousDotHierarchyTable(plotDataConfiguration, sourceTable, viewName,
                        hierarchyExpression, viewCreator);
                }
            }

            // A single row-number level on internal data maps each row to its own node; an
            // external source with the same level goes on to the type switch.
            if (hierarchyExpression.LevelExpressions.Count == 1 &&
                 hierarchyExpression.LevelExpressions[0].IsRowNumber && !sourceTable.IsExternal)
            {
                return CreateRowIdentifierHierarchy(plotDataConfiguration, sourceTable, viewName,
                    hierarchyExpression);
            }

            switch (hierarchyExpression.HierarchyType)
            {
                case NestingMode.Nested:
                    // True when any grand total definition has subtotal definitions; such totals
                    // disable the single-binning shortcut below.
                    bool containsDepthBasedTotals = plotDataConfiguration != null && plotDataConfiguration.TotalsDefinition.GrandTotalDefinitions.Any(x => x.SubTotalDefinitions.Count > 0);
                    if (hierarchyExpression.LevelExpressions.Count == 1 && hierarchyExpression.LevelExpressions[0].IsBinning)
                    {
                        // Only these four binning functions can take the shortcut; other binning
                        // functions, such as AutoBinNumeric, build the full nested table.
                        if (hierarchyExpression.LevelExpressions[0].BinningFunctionName == "BinByEvenIntervals"
                            || hierarchyExpression.LevelExpressions[0].BinningFunctionName == "FiscalBinByDateTime"
                            || hierarchyExpression.LevelExpressions[0].BinningFunctionName == "BinBySpecificLimits"
                            || hierarchyExpression.LevelExpressions[0].BinningFunctionName == "BinByStdDev")
                        {
                            // Grouping on a single binned column supports null values (i.e. they will be counted in the null group at the top)
                            if (!usedInOverExpression && !containsDepthBasedTotals)
                                return CreateSingleBinningHierarchyTable(plotDataConfiguration, sourceTable, viewName,
                                    hierarchyExpression.LevelExpressions[0], 0, true, viewCreator);
                        }
                    }

                    // The view path needs an aggregated view and a configuration, and is not used
                    // when the table feeds an OVER expression or any level bins; it reads
                    // precomputed axis columns from the view instead of evaluating level
                    // expressions.
                    if (aggregatedView != null && plotDataConfiguration != null && !usedInOverExpression)
                    {
                        if (!hierarchyExpression.LevelExpressions.Any(level => level.IsBinning))
                        {
                            return CreateNestedHierarchyTableFromView(plotDataConfiguration, aggregatedView, viewName, axisName, hierarchyExpression, keyExpressions, axisConfiguration, viewCreator);
                        }
                    }

                    // Every remaining nested case, including binned levels and OVER usage,
                    // evaluates the level expressions on the source rows.
                    return CreateNestedHierarchyTable(plotDataConfiguration, sourceTable, freeColumnMarker, viewName, axisName, hierarchyExpression, keyExpressions, usedInOverExpression, viewCreator, axisConfiguration, tableNameToExpressionsToAdd, isInner);
                case NestingMode.Cross:
                    return CreateCrossHierarchyTable(plotDataConfiguration, sourceTable, aggregatedView, viewName, axisName, hierarchyExpression, keyExpressions, usedInOverExpression, viewCreator, axisConfiguration);
                case NestingMode.Dot:
                    return CreateDotHierarchyTable(plotDataConfiguration, axisConfiguration, sourceTable, viewName, hierarchyExpression, viewCreator);
                default:
                    // A NestingMode value not handled above raises an ExpressionException naming
                    // the type.
                    throw new ExpressionException(Localization.FormatInvariant("Unknown hierarchy type: {0}.", hierarchyExpression.HierarchyType));
            }
        }
        /// <summary>
        /// Builds a cached aggregated query in which Level0 is the row-number expression and Min,
        /// Max and Index come from _InternalRowIndex(); Min and Max sit half a unit either side, so
        /// an index of 4 spans 3.5 to 4.5. No KeyN or NodeId Index columns are added.
        /// </summary>
        private static QuerySourceFromSubQuery CreateRowIdentifierHierarchy(PlotDataConfiguration plotDataConfiguration,
            QuerySource sourceTable, string viewName, HierarchyExpressionParsed hierarchyExpression)
        {
            QueryBuilder builder = QueryBuilder.CreateAggregated(viewName, sourceTable);
            ColumnExpressionParsed levelExpression = hierarchyExpression.LevelExpressions[0];
            builder.AddExpression(levelExpression.Expression, "Level0", out _);
            builder.AddExpression("_InternalRowIndex() - 0.5", "Min", out _);
            builder.AddExpression("_InternalRowIndex() + 0.5", "Max", out _);
            builder.AddExpression("_InternalRowIndex()", "Index", out _);

            builder.Cached = true;
            return new QuerySourceFromSubQuery(plotDataConfiguration, builder.Build());
        }

        /// <summary>
        /// Builds a nested hierarchy in stages: a per-row query computes each row's LevelN, KeyN
        /// and sort columns, an aggregated query keeps one row per distinct grouping combination,
        /// column-name and subset levels are filled by cross joins, labels are joined, the rows are
        /// sorted, and Min, Max and Index are appended. Levels whose values do not come from the
        /// data rows, such as unpivot ids and subset names, get no expression in the first stage
        /// and are supplied by the joined tables.
        /// </summary>
        private static QuerySourceFromSubQuery CreateNestedHierarchyTable(PlotDataConfiguration plotDataConfiguration, QuerySource sourceTable,
            string freeColumnMarker, string viewName, string axisName, HierarchyExpressionParsed hierarchyExpressionParsed,
            IList<ColumnExpressionParsed> keyExpressions, bool usedInOverExpression,
            Func<Query, QuerySource> viewCreator, PlotDataAxisConfiguration axisConf,
            Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd, bool isInner)
        {
            int levelCount = hierarchyExpressionParsed.LevelExpressions.Count;

            // One sort-column list per level; they are flattened in level order at the final sort,
            // so outer levels sort before inner ones.
            List<string>[] sortOrders = new List<string>[levelCount];
            // LevelN names whose values come from the unpivot category table (here) and the subset
            // table (next list) instead of from the grouped data.
            List<string> unpivotIndexNames = new List<string>();
            List<string> subsetIndexNames = new List<string>();
            // Becomes true once a regular data level is seen; it decides whether the unpivot table
            // is cross joined with the grouped data, and lets only the first regular level use the
            // external sort order column.
            bool containsNonColumnNamesLevels = false;
            // Names the aggregation groups on: a key expression adds KeyN, a regular level adds
            // LevelN, or KeyN when it is externally binned, and a column-name or subset level adds
            // LevelN only under an OVER expression.
            List<string> keyToCountAgainst = new List<string>();
            // Expression text with its type and origin, added to the grouping query after the
            // group-by columns: scalar Min and Max subqueries for external binning, and cube
            // measure expressions.
            List<Tuple<string, DataType, ColumnOrigin>> additionalExpressions = new List<Tuple<string, DataType, ColumnOrigin>>();
            // Callbacks run on a non-aggregated query over the grouped result, for columns
            // computed on grouped rows, such as external bin names and the SortOrder3 row index.
            List<Action<QueryBuilder>> additionalLevelExpressions = new List<Action<QueryBuilder>>();

            string freeColumnGrouping = axisName + "GroupingColumns";
            // Smeared builder over the source; all per-row level, key and sort expressions are
            // added to it before any grouping query is built.
            QueryBuilder freeColumnBuilder = QueryBuilder.CreateSmeared(freeColumnGrouping, sourceTable);

            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                sortOrders[levelIdx] = new List<string>();
                ColumnExpressionParsed levelExpression = hierarchyExpressionParsed.LevelExpressions[levelIdx];
                string levelName = "Level" + levelIdx;
                string keyName = "Key" + levelIdx;

                // Qualifying names and redirecting master-table and free-column references comes
                // first, so that every expression added to the builder resolves against
                // sourceTable.
                levelExpression = QualifyAndReplaceSubQueryReferences(plotDataConfiguration, sourceTable,
                    freeColumnMarker, levelExpression);

                string orderBy = levelName;
                string expression = null;

                // A key becomes the level's sort column and a grouping column, so rows with equal
                // level values but different keys stay separate.
                ColumnExpressionParsed keyExpression = keyExpressions[levelIdx];
                if (keyExpression != null)
                {
                    keyExpression = QualifyAndReplaceSubQueryReferences(plotDataConfiguration, sourceTable,
                        freeColumnMarker, keyExpression);
                    orderBy = keyName;
                    keyToCountAgainst.Add(keyName);
                    freeColumnBuilder.AddExpression(keyExpression.Expression, keyName, out _);

                }

                // Under an OVER expression a column-name level collapses to the constant
                // "__Dummy__" group; otherwise its value comes from the unpivot table later and it
                // sorts by that table's SortOrder.
                if (levelExpression.IsInternalUnpivotId)
                {
                    if (usedInOverExpression)
                    {
                        keyToCountAgainst.Add(levelName);
                        expression = "\"__Dummy__\"";
                    }
                    else
                    {
                        // With IgnoreColumnNames the level is left out of unpivotIndexNames, so no
                        // unpivot join is made for it, although orderBy is still set to SortOrder.
                        if (!plotDataConfiguration.IgnoreColumnNames)
                        {
                            unpivotIndexNames.Add(levelName);
                        }
                        orderBy = "SortOrder";
                    }
                }
                else if (levelExpression.IsInternalSubsetsName)
                {
                    // Subset-name levels follow the same pattern as column-name levels, using the
                    // subset table and SortOrder2.
                    if (usedInOverExpression)
                    {
                        keyToCountAgainst.Add(levelName);
                        expression = "\"__Dummy__\"";
                    }
                    else
                    {
                        subsetIndexNames.Add(levelName);
                        orderBy = "SortOrder2";
                    }
                }
                else
                {
                    // Binned levels sort by a lower-limit column under a Guid-based name, so two
                    // binned levels cannot share a name; the external sort order check below may
                    // still replace or clear this choice.
                    var sortBy = TryGetSortByExpression(levelExpression);
                    if (sortBy != null)
                    {
                        string name = "SortOrder_" + Guid.NewGuid().ToString();
                        freeColumnBuilder.AddExpression(sortBy.Expression, name, out _);
                        orderBy = name;
                    }
                    // Called before containsNonColumnNamesLevels is set, so only the first regular
                    // level can be given SortOrder3; a later level whose column uses the external
                    // sort order gets no sort column.
                    orderBy = DetectAndHandleSortOrderFromExternalSystem(sourceTable, levelExpression,
                        containsNonColumnNamesLevels, orderBy, additionalLevelExpressions);
                    containsNonColumnNamesLevels = true;

                    // External binning groups on the key and queues whole-source Min and Max
                    // subqueries; the bin name for LevelN is computed after grouping by the
                    // callback that HandleExternalBinning queues.
                    if (sourceTable.IsExternal && levelExpression.IsBinning)
                    {
                        keyToCountAgainst.Add(keyName);
                        HandleExternalBinning(sourceTable, levelExpression, keyName, levelIdx, additionalExpressions, levelName, additionalLevelExpressions);
                    }
                    else
                    {
                        keyToCountAgainst.Add(levelName);
                        expression = levelExpression.Expression;
                    }
                }

                // A null expression means no LevelN column is computed here, because unpivot,
                // subset and externally binned levels are filled in later stages.
                if (expression != null)
                    freeColumnBuilder.AddExpression(expression, levelName, out _);
                // orderBy is null only after the external sort order check cleared it; that level
                // then adds nothing to the final sort.
                if (orderBy != null)
                    sortOrders[levelIdx].Add(orderBy);
            }

            // Aggregate by distinct levels
            HashSet<string> addedCubeMeasures = new HashSet<string>();
            HashSet<string> addedCubeMeasureExpressionAliases = new HashSet<string>();
            // Cube measures are gathered only when at least one regular level exists.
            if (containsNonColumnNamesLevels)
            {
                var cubeMeasureExpressionsToBeAdded = GetCubeMeasureExpressions(plotDataConfiguration, isInner, axisConf, tableNameToExpressionsToAdd);
                // GetCubeMeasureExpressions returns an empty list when axisConf is null, so
                // axisConf is set whenever the IsSyncedWithHost test is reached.
                if (cubeMeasureExpressionsToBeAdded.Count > 0 && axisConf.IsSyncedWithHost == false)
                {
                    AddCubeMeasures(sourceTable, freeColumnBuilder, freeColumnGrouping, additionalExpressions, addedCubeMeasures, addedCubeMeasureExpressionAliases, cubeMeasureExpressionsToBeAdded);
                }
            }

            // The per-row query becomes the source of the grouping query; its columns are
            // addressed through freeColumnsTable.TableName.
            QuerySource freeColumnsTable = new QuerySourceFromSubQuery(freeColumnBuilder.Build());
            QueryBuilder groupedByDistinctLevelsBuilder = QueryBuilder.CreateAggregated(axisName + "GroupByWithoutColumnNames", freeColumnsTable);

            // Group-by columns follow the order in which the level loop collected them, each
            // qualified with the per-row table name.
            foreach (string levelNameToGroupOn in keyToCountAgainst)
            {
                var levelNameToGroupOnQualified = new QualifiedName(levelNameToGroupOn, freeColumnsTable.TableName);
                groupedByDistinctLevelsBuilder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(levelNameToGroupOnQualified));
            }
            // Every per-row column is carried through except the raw columns copied in for cube
            // measures, which only feed the measure expressions.
            groupedByDistinctLevelsBuilder.PropagateAllSourceColumnsExcept(addedCubeMeasures);

            // Preprocessing context for the additional expressions: the configuration's data table
            // when a configuration is given, else the table behind a plain table source, else the
            // default context.
            PreprocessorContext preprocessorContext = plotDataConfiguration == null
                ? sourceTable is QuerySourceFromTable tableSource
                    ? PreprocessorContext.From(tableSource.DataTable)
                    : PreprocessorContext.Default
                : PreprocessorContext.From(plotDataConfiguration.DataTable);

            // Each additional expression is added with the type and origin computed when it was
            // created against the source table.
            foreach (Tuple<string, DataType, ColumnOrigin> additionalExpression in additionalExpressions)
            {
                groupedByDistinctLevelsBuilder.AddExpression(ColumnExpressionParsed.Create(additionalExpression.Item1, preprocessorContext), additionalExpression.Item2, additionalExpression.Item3);
            }

            Query unpivotDataQuery = groupedByDistinctLevelsBuilder.Build();
            QuerySource tableWithLevels;

            // viewCreator is skipped for an empty query, which is wrapped directly as a subquery.
            if (!unpivotDataQuery.IsEmpty)
                tableWithLevels = viewCreator(unpivotDataQuery);
            else
                tableWithLevels = new QuerySourceFromSubQuery(plotDataConfiguration, unpivotDataQuery);

            // Cube measure columns are dropped right after materialization, so later joins and the
            // final table never carry their Guid aliases.
            tableWithLevels = RemoveCubeMeasures(tableWithLevels, addedCubeMeasureExpressionAliases, axisName);

            // Columns that are computed on grouped rows, such as externally binned LevelN and
            // SortOrder3, are added in this extra pass over the grouped table.
            if (additionalLevelExpressions.Count > 0)
            {
                QueryBuilder levelsAdjustmentBuilder = QueryBuilder.CreateNonAggregated(axisName + "GroupByWithoutColumnNames", tableWithLevels);
                levelsAdjustmentBuilder.PropagateAllSourceColumns();
                foreach (Action<QueryBuilder> additionalLevelExpression in additionalLevelExpressions)
                {
                    additionalLevelExpression(levelsAdjustmentBuilder);
                }
                tableWithLevels = new QuerySourceFromSubQuery(levelsAdjustmentBuilder.Build());
            }

            // Unpivot column names
            QuerySource tableToDoJoins = tableWithLevels;
            // Column-name levels are filled from the unpivot table: cross joined with the grouped
            // data when regular levels exist, or used as the only source otherwise.
            if (unpivotIndexNames.Count > 0)
            {
                QuerySourceFromSubQuery unpivotInfoTable = CreateUnpivotCategoryTable(plotDataConfiguration);
                QueryBuilder withUnpivotIndexNamesBuilder;
                if (containsNonColumnNamesLevels)
                {
                    QuerySourceFromJoin crossJoined =
                        new QuerySourceFromJoin(plotDataConfiguration, tableWithLevels, unpivotInfoTable,
                            InternalJoinType.CrossJoin, null);
                    withUnpivotIndexNamesBuilder = QueryBuilder.CreateNonAggregated("CrossJoinedWithColumnNames",
                        crossJoined);
                }
                else
                {
                    withUnpivotIndexNamesBuilder = QueryBuilder.CreateNonAggregated("WithColumnNames",
                        unpivotInfoTable);
                }
                // SortOrder orders rows by unpivot category, and each column-name level copies the
                // category from __UnpivotId__ into its LevelN name.
                withUnpivotIndexNamesBuilder.AddColumn(new QualifiedName("SortOrder", unpivotInfoTable.TableName));
                foreach (var unpivotIndexName in unpivotIndexNames)
                {
                    withUnpivotIndexNamesBuilder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__UnpivotId__", unpivotInfoTable.TableName)), unpivotIndexName, out _);
                }
                // All grouped columns are carried across, so KeyN, LevelN and the sort columns
                // reach the later stages.
                foreach (var columnName in tableWithLevels.ColumnNames)
                {
                    withUnpivotIndexNamesBuilder.AddColumn(columnName);
                }
                tableToDoJoins = new QuerySourceFromSubQuery(plotDataConfiguration, withUnpivotIndexNamesBuilder.Build());
            }

            // Subsets
            if (subsetIndexNames.Count > 0)
            {
                // Same pattern as the unpivot stage, applied to its output; the cross join is
                // skipped only when every level is a subset level.
                QuerySourceFromSubQuery subsetInfoTable = CreateSelectionNameTable(plotDataConfiguration);
                QueryBuilder withSubsetIndexNamesBuilder;
                if (subsetIndexNames.Count != levelCount)
                {
                    QuerySourceFromJoin crossJoined =
                        new QuerySourceFromJoin(plotDataConfiguration, tableToDoJoins, subsetInfoTable,
                            InternalJoinType.CrossJoin, null);
                    withSubsetIndexNamesBuilder = QueryBuilder.CreateNonAggregated("CrossJoinedWithSubsetsNames",
                        crossJoined);
                }
                else
                {
                    // On the outermost level we don't have to do a cross join.
                    withSubsetIndexNamesBuilder = QueryBuilder.CreateNonAggregated("WithSubsetsNames",
                        subsetInfoTable);
                }
                withSubsetIndexNamesBuilder.AddColumn(new QualifiedName("SortOrder2", subsetInfoTable.TableName));
                foreach (var subsetIndexName in subsetIndexNames)
                {
                    withSubsetIndexNamesBuilder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__Subset__", subsetInfoTable.TableName)), subsetIndexName, out _);
                }
                foreach (var columnName in tableToDoJoins.ColumnNames)
                {
                    withSubsetIndexNamesBuilder.AddColumn(columnName);
                }
                tableToDoJoins = new QuerySourceFromSubQuery(plotDataConfiguration, withSubsetIndexNamesBuilder.Build());
            }

            // Labels
            HashSet<QualifiedName> columnsThatShouldBeExcluded = new HashSet<QualifiedName>();
            // AddLabelColumns may prepend LabelN to sortOrders[levelIdx] and records the label
            // view's own LevelN in columnsThatShouldBeExcluded.
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                tableToDoJoins = AddLabelColumns(plotDataConfiguration, axisConf, hierarchyExpressionParsed,
                    viewCreator, columnsThatShouldBeExcluded, tableToDoJoins, sortOrders[levelIdx], levelIdx);
            }

            // Do the sorting, uses different names if the value is from an external system
            QueryBuilder sortedHierarchyTableBuilder = QueryBuilder.CreateNonAggregated("SortedHierarchyTable", tableToDoJoins);
            // Dropping the label views' LevelN copies leaves each LevelN once in the sorted table.
            sortedHierarchyTableBuilder.PropagateAllSourceColumnsExcept(columnsThatShouldBeExcluded);
            // Sort columns are flattened level by level and deduplicated, keeping the first
            // occurrence; level lists [SortOrder], [Label1, Level1], [SortOrder] give SortOrder,
            // Label1, Level1, all ascending.
            foreach (var levelToOrderBy in sortOrders.SelectMany(x => x).Distinct())
            {
                sortedHierarchyTableBuilder.AddOrderBySpecification(levelToOrderBy, SortOrder.Ascending);
            }

            // The row-index based Min and Max added next are computed over this sorted table;
            // Index columns use KeyN instead of LevelN wherever a key expression was given.
            QuerySourceFromSubQuery sortedHierarchyTable = new QuerySourceFromSubQuery(plotDataConfiguration, sortedHierarchyTableBuilder.Build());

            // Add MinMax and Index columns
            var finalHierarchyQuery = AddMinMaxAndIndexColumns(viewName, levelCount, sortedHierarchyTable,
                keyExpressions, true);
            return new QuerySourceFromSubQuery(plotDataConfiguration, finalHierarchyQuery);
        }

        /// <summary>
        /// Left-joins LabelN for one level onto querySource, reading the label either from the
        /// master table or from a related table through the axis' secondary expressions. Returns
        /// querySource unchanged when there is no axis configuration, no label for the level, or no
        /// relation for the label's table. The distinct LevelN and LabelN pairs are materialized
        /// with viewCreator and joined with a left single-match join.
        /// </summary>
        private static QuerySource AddLabelColumns(PlotDataConfiguration plotDataConfiguration, PlotDataAxisConfiguration axisConf,
            HierarchyExpressionParsed hierarchyExpressionParsed, Func<Query, QuerySource> viewCreator, HashSet<QualifiedName> columnsToExclude, QuerySource querySource,
            List<string> orderByColumns, int level)
        {
            if (axisConf?.LabelExpressions[level].Item1 == null)
                return querySource;

            var labelExpressionInfo = axisConf.LabelExpressions[level];
            var labelExpression = labelExpressionInfo.Item1;
            var sortMode = labelExpressionInfo.Item2;

            var referredTables = labelExpression.TableNames;
            // All tables are default if referenced tables list is empty
            var tableName = referredTables.Count == 0 ? plotDataConfiguration.DataTable.Name : referredTables.First();
            // The label's table is the first table its expression references, or the master table
            // when it references none; it is looked up by name in the DataManager service.
            var labelSourceTable = plotDataConfiguration.DataTable.Context.GetService<DataManager>().Tables[tableName];

            QuerySource labelSource = new QuerySourceFromTable(labelSourceTable, new QualifiedTypeCheckContext(labelSourceTable));
            // The view name joins table, axis and level, e.g. table Sales, axis X and level 1 give
            // LabelsFromSalesForXLevel1.
            string viewName = "LabelsFrom" + tableName + "For" + axisConf.Name + "Level" + level;
            var builder = QueryBuilder.CreateNonAggregated(viewName, labelSource);
            var joinExpressionBuilder = new StringBuilder();

            // Same table as the plot data: the level expression is re-evaluated on the label table
            // and the join is plain equality of the two LevelN columns.
            if (ReferenceEquals(labelSourceTable, plotDataConfiguration.DataTable))
            {
                var levelExpression = hierarchyExpressionParsed.LevelExpressions[level];
                builder.AddExpression(levelExpression.QualifyNames(labelSourceTable.Name).Expression, "Level" + level, out _);
                Utilities.AppendIdentifier(joinExpressionBuilder, "Level" + level, querySource.TableName);
                joinExpressionBuilder.Append(" = ");
                Utilities.AppendIdentifier(joinExpressionBuilder, "Level" + level, viewName);
            }
            else
            {
                // Other table: the relation's matched expression yields LevelN on the label side,
                // and the source and matched transforms, with the relation value column renamed to
                // each side's LevelN, form the join condition.
                var relationTransforms = axisConf.GetSecondaryExpressions(tableName)[level];
                if (relationTransforms == null)
                    return querySource;

                builder.AddExpression(relationTransforms.MatchedExpression.ToString(), "Level" + level, out _);

                var sourceTransforms = relationTransforms.SourceTransform
                    .RenameColumn(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty), new QualifiedName("Level" + level, querySource.TableName));
                var matchedTransforms = relationTransforms.MatchedTransform
                    .RenameColumn(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty), new QualifiedName("Level" + level, viewName));

                joinExpressionBuilder.Append(sourceTransforms.Expression);
                joinExpressionBuilder.Append(" = ");
                joinExpressionBuilder.Append(matchedTransforms.Expression);
            }

            // Mark it for the final ordering
            if (sortMode == DisplayValueSortMode.DisplayValues)
                orderByColumns.Insert(0, "Label" + level);

            // The label expression is qualified with the label table and stripped of any alias so
            // that it is named LabelN.
            builder.AddExpression(labelExpression.QualifyNames(labelSourceTable.Name).WithoutAlias(false).ToString(), "Label" + level, out _);
            columnsToExclude.Add(new QualifiedName("Level" + level, viewName)); // Level is already in data
            labelSource = new QuerySourceFromSubQuery(plotDataConfiguration, builder.Build());

            // Need to aggregate in case we don't have a m:1 relationship
            builder = QueryBuilder.CreateAggregated(viewName, labelSource);
            // Grouping on every column of the label view keeps one row per distinct LevelN and
            // LabelN pair before the join.
            foreach (var qualifiedName in labelSource.ColumnNames)
            {
                builder.AddGroupByColumn(qualifiedName);
                builder.AddColumn(qualifiedName);
            }
            // The distinct label table is materialized through viewCreator and becomes the right
            // side of the join.
            QuerySource aggregatedLabelTable = viewCreator(builder.Build());
            querySource = new QuerySourceFromJoin(plotDataConfiguration, querySource,
                aggregatedLabelTable, InternalJoinType.LeftSingleMatchJoin, joinExpressionBuilder.ToString());

            return querySource;
        }

        /// <summary>
        /// For an externally binned level, queues two scalar subqueries over the whole source, Min
        /// and Max of the binned column named MinN and MaxN, as grouped-query expressions, plus a
        /// callback that later computes LevelN with BinByEvenIntervals_BinName from KeyN, the bin
        /// count, MinN and MaxN. The first function argument is the binned column and the second
        /// the bin count text, so at least two arguments are used.
        /// </summary>
        private static void HandleExternalBinning(QuerySource sourceTable, ColumnExpressionParsed levelExpression,
            string keyName,
            int levelIndex, List<Tuple<string, DataType, ColumnOrigin>> additionalExpressions,
            string levelName, List<Action<QueryBuilder>> additionalLevelExpressions)
        {
            List<ColumnExpressionParsed> arguments;
            string functionName;
            levelExpression.TryGetFunctionCall(out functionName, out arguments);
            string minName = "Min" + levelIndex;
            string maxName = "Max" + levelIndex;

            // Additional model expressions that find entire table boundaries
            QueryBuilder externalMinMaxQueryBuilder = QueryBuilder.CreateAggregated(minName, sourceTable);
            DataType minDataType = externalMinMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Min({0})", arguments[0]), null, out var columnOrigin);
            // The built query text is embedded as a parenthesized scalar subquery with an alias,
            // e.g. (min query) as Min0.
            string minExpressionString = Localization.FormatInvariant("({0}) as {1}", externalMinMaxQueryBuilder.Build().GetQuery(), minName);
            additionalExpressions.Add(new Tuple<string, DataType, ColumnOrigin>(minExpressionString, minDataType, columnOrigin));
            QueryBuilder externalMaxQueryBuilder = QueryBuilder.CreateAggregated(maxName, sourceTable);
            DataType maxDataType = externalMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Max({0})", arguments[0]), null, out var columnOrigin2);
            string maxExpressionString = Localization.FormatInvariant("({0}) as {1}", externalMaxQueryBuilder.Build().GetQuery(), maxName);
            additionalExpressions.Add(new Tuple<string, DataType, ColumnOrigin>(maxExpressionString, maxDataType, columnOrigin2));

            // Adjust level with level column reference replaced by a plain expression with min max columns added
            var binCount = arguments[1];
            // The callback qualifies names with the table of the builder it runs on, so that
            // builder's source must hold KeyN, MinN and MaxN, as the levels-adjustment query over
            // the grouped table does.
            additionalLevelExpressions.Add(qb =>
            {
                // Need a new plain expression for the level
                var groupedOnTableName = qb.SourceTable.TableName;
                string binNameExpression = Localization.FormatInvariant("BinByEvenIntervals_BinName({0}, {1}, {2}, {3})",
                    ExpressionUtilities.EscapeQualifiedName(keyName, groupedOnTableName), binCount,
                    ExpressionUtilities.EscapeQualifiedName(minName, groupedOnTableName),
                    ExpressionUtilities.EscapeQualifiedName(maxName, groupedOnTableName));
                qb.AddExpression(binNameExpression, levelName, out _);
            });
        }

        /// <summary>
        /// For a simple column level, checks whether that column's values use a sort order defined
        /// by an external system and, if so, returns SortOrder3 for the first regular level or null
        /// for a later one, queuing the SortOrder3 row index callback in the first case. Non-simple
        /// levels and columns without that flag keep the given orderBy.
        /// </summary>
        private static string DetectAndHandleSortOrderFromExternalSystem(QuerySource sourceTable, ColumnExpressionParsed levelExpression, bool containsNonColumnNamesLevels, string orderBy,
            List<Action<QueryBuilder>> additionalLevelExpressions)
        {
            if (!levelExpression.IsSimple)
                return orderBy;

            QualifiedName columnNameQualified = levelExpression.FirstColumnNameQualified;

            // Gathers the tables behind sourceTable and matches the level's qualified table name;
            // the loop stops at the first table with that name and column, whether or not it uses
            // the external sort order.
            var tables = new HashSet<DataTable>();
            var views = new HashSet<DataView2>();
            sourceTable.AddSources(tables, views);

            foreach (DataTable table in tables)
            {
                if (table.Name == columnNameQualified.TableName &&
                    table.Columns.TryGetValue(columnNameQualified.Name, out DataColumn column))
                {
                    if (column.Values.UseSortOrderDefinedByExternalSystem)
                    {
                        if (containsNonColumnNamesLevels)
                        {
                            // Multiple sorting columns are part of the grouping and can be confusing when they
                            // produce duplicates, so remove them.
                            orderBy = null;
                        }
                        else
                        {
                            orderBy = "SortOrder3"; // Keep SortOrder free for unpivot column names index
                            // SortOrder3 is the row index of the grouped result, added in the
                            // adjustment pass after grouping.
                            additionalLevelExpressions.Add(qb =>
                            {
                                qb.AddExpression("_InternalRowIndex()", "SortOrder3", out _);
                            });
                        }
                    }
                    break;
                }
            }
            return orderBy;
        }

        /// <summary>
        /// Rewrites a level or key expression for use on sourceTable: names are qualified with its
        /// table name, references to the plot's master table are redirected to sourceTable's FROM
        /// part, and free-column markers are resolved against the master-table columns the
        /// expression used. Without a configuration data table only the qualification is done.
        /// </summary>
        private static ColumnExpressionParsed QualifyAndReplaceSubQueryReferences(PlotDataConfiguration plotDataConfiguration, QuerySource sourceTable, string freeColumnMarker,
            ColumnExpressionParsed levelExpression)
        {
            ColumnExpressionParsed result = levelExpression.QualifyNames(sourceTable.TableName);

            if (plotDataConfiguration?.DataTable != null)
            {
                // Allowed columns are collected before ReplaceTableReferences, while the
                // expression still names the master table.
                Dictionary<string, List<string>> tableToAllowedColumnNasmes = new Dictionary<string, List<string>>();
                if (freeColumnMarker != null)
                {
                    tableToAllowedColumnNasmes.Add(freeColumnMarker,
                        new List<string>(result.GetColumnNamesForTable(plotDataConfiguration.DataTable.Name)));
                }

                result = result.ReplaceTableReferences(plotDataConfiguration.DataTable.Name,
                    sourceTable.FromPartExpression);
                if (freeColumnMarker != null)
                {
                    result = result.ReplaceFreeColumnMarkers(tableToAllowedColumnNasmes);
                }
            }

            return result;
        }

        /// <summary>
        /// If there are no binning expressions, it does not add any, otherwise map the input column to one if useable
        /// </summary>
        /// <param name="levelExpression">The column expression to use to derive the output column, may be empty</param>
        /// <returns>Parsed expression to use when sorting on a column, or null if the input is not helpful</returns>
        private static ColumnExpressionParsed TryGetSortByExpression(ColumnExpressionParsed levelExpression)
        {
            // Always make it explicit that we want the lower limit in binning expressions.
            if (levelExpression.IsBinning)
            {
                // Only AutoBinNumeric and BinByEvenDistance have lower-limit counterparts here;
                // other binning functions return null and their level sorts by LevelN or KeyN.
                if (levelExpression.BinningFunctionName == "AutoBinNumeric")
                {
                    return levelExpression.ReplaceBinningFunction("_InternalAutoBinNumericLowerLimit");
                }
                else if (levelExpression.BinningFunctionName == "BinByEvenDistance")
                {
                    return levelExpression.ReplaceBinningFunction("_InternalBinByEvenDistanceLowerLimit");
                }
            }
            return null;
        }

        /// <summary>
        /// Variant of the nested builder for an aggregated view that already holds each level's
        /// values and keys under PlotDataModelNames axis column names. It copies those columns
        /// instead of evaluating level expressions, adds no cube measures, has no OVER-expression
        /// case, and wraps the grouped query directly instead of passing it to viewCreator; the
        /// unpivot, subset, label, sort and Min/Max/Index stages match CreateNestedHierarchyTable.
        /// </summary>
        private static QuerySourceFromSubQuery CreateNestedHierarchyTableFromView(PlotDataConfiguration conf, QuerySourceFromView sourceTable,
                    string viewName, string axisName, HierarchyExpressionParsed hierarchyExpressionParsed,
            IList<ColumnExpressionParsed> keyExpressions, PlotDataAxisConfiguration axisConf,
            Func<Query, QuerySource> viewCreator)
        {
            string viewNameWithLevel = viewName;

            // Read once; decides below whether string group-by columns are upper-cased.
            bool hasCaseInsensitiveCollation = conf.DataTable.Capabilites.HasCaseInsensitiveCollation;

            int levelCount = hierarchyExpressionParsed.LevelExpressions.Count;

            List<string>[] sortOrders = new List<string>[levelCount];
            List<string> unpivotIndexNames = new List<string>();
            List<string> subsetIndexNames = new List<string>();
            bool containsNonColumnNamesLevels = false;
            List<string> keysWithLevelsToDistinct = new List<string>();
            List<Action<QueryBuilder>> additionalLevelExpressions = new List<Action<QueryBuilder>>();

            string freeColumnGrouping = axisName + "GroupingColumns";
            QueryBuilder freeColumnBuilder = QueryBuilder.CreateNonAggregated(freeColumnGrouping, sourceTable);
            for (int levelIndex = 0; levelIndex < levelCount; levelIndex++)
            {
                ColumnExpressionParsed levelExpression = hierarchyExpressionParsed.LevelExpressions[levelIndex];

                string levelName = "Level" + levelIndex;
                string keyName = "Key" + levelIndex;

                sortOrders[levelIndex] = new List<string>();

                string orderBy = levelName;
                // A key column is copied from the view's axis key column for this level, grouped
                // on, and used as the level's sort column.
                if (keyExpressions[levelIndex] != null)
                {
                    orderBy = keyName;
                    keysWithLevelsToDistinct.Add(keyName);
                    freeColumnBuilder.AddColumn(new QualifiedName(PlotDataModelNames.GetAxisKeyColumnName(axisName, levelIndex), sourceTable.TableName), keyName);
                }

                // Both current and older column-name level forms get their values from the unpivot
                // table and always sort by SortOrder.
                if (levelExpression.IsColumnNamesLevel || levelExpression.IsOldColumnNamesLevel)
                {
                    if (!conf.IgnoreColumnNames)
                    {
                        unpivotIndexNames.Add(levelName);
                    }
                    sortOrders[levelIndex].Add("SortOrder");
                }
                else if (levelExpression.IsSubsetsName || levelExpression.IsInternalSubsetsName)
                {
                    subsetIndexNames.Add(levelName);
                    sortOrders[levelIndex].Add("SortOrder2");
                }
                else
                {
                    // In case the column name matches a different column name in external data, use the external table sort order instead
                    // Has some side effects in case we have Level0, Level1, Level2 and Level0 is ascending, Level1 descending and Level2
                    // is use sort order defined by external table, the nested sort order will be done in 2nd sorting operation after all
                    // levels has been determined.
                    var dataTable = conf.DataTable;
                    // The external sort order check looks the column up by unqualified name in the
                    // configuration's data table; it runs before TryGetSortByExpression, which
                    // overrides orderBy for binned levels.
                    if (levelExpression.IsSimple && dataTable.Columns.TryGetValue(levelExpression.FirstColumnName, out DataColumn column) &&
                        column.Values.UseSortOrderDefinedByExternalSystem)
                    {
                        if (containsNonColumnNamesLevels)
                        {
                            orderBy = null;
                        }
                        else
                        {
                            orderBy = "SortOrder3";
                            additionalLevelExpressions.Add(qb =>
                            {
                                qb.AddExpression("_InternalRowIndex()", "SortOrder3", out _);
                            });
                        }
                    }

                    var sortBy = TryGetSortByExpression(levelExpression);
                    if (sortBy != null)
                    {
                        string name = "SortOrder_" + Guid.NewGuid().ToString();
                        freeColumnBuilder.AddExpression(sortBy.Expression, name, out _);
                        orderBy = name;
                    }

                    if (orderBy != null)
                    {
                        sortOrders[levelIndex].Add(orderBy);
                    }
                    // Set after the check above, so only the first regular level can be ordered by
                    // SortOrder3.
                    containsNonColumnNamesLevels = true;
                    keysWithLevelsToDistinct.Add(levelName);
                    QualifiedName levelNameQualified = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisName, levelIndex), sourceTable.TableName);
                    freeColumnBuilder.AddColumn(levelNameQualified, levelName);
                }
            }

            QuerySource freeColumnsTable = new QuerySourceFromSubQuery(freeColumnBuilder.Build());

            QueryBuilder groupByBuilder = QueryBuilder.CreateAggregated(axisName + "GroupByWithoutColumnNames", freeColumnsTable);
            foreach (var levelNameToGroupOn in keysWithLevelsToDistinct)
            {
                var levelNameToGroupOnQualified = new QualifiedName(levelNameToGroupOn, freeColumnsTable.TableName);
                string sql = ExpressionUtilities.EscapeQualifiedName(levelNameToGroupOnQualified);
                // With case-insensitive collation a string level is grouped on Upper of its value,
                // so "north" and "North" form one group.
                if (freeColumnsTable.QualifiedTypeCheckContext.GetColumnDataType(
                            new QualifiedName(levelNameToGroupOn, freeColumnsTable.TableName)) == DataType.String && hasCaseInsensitiveCollation)
                {
                    // For some string types we need to ignore any case difference
                    sql = "Upper(" + sql + ")";
                }
                groupByBuilder.AddGroupByExpression(sql);
            }
            // All copied columns pass through; grouping only reduces the rows to distinct
            // combinations.
            groupByBuilder.PropagateAllSourceColumns();

            Query levelQuery = groupByBuilder.Build();
            QuerySource tableWithLevels = new QuerySourceFromSubQuery(conf, levelQuery);

            if (additionalLevelExpressions.Count > 0)
            {
                QueryBuilder levelsAdjustmentBuilder = QueryBuilder.CreateNonAggregated(
                    axisName + "GroupByWithoutColumnNames", tableWithLevels);
                levelsAdjustmentBuilder.PropagateAllSourceColumns();
                foreach (var additionalLevelExpression in additionalLevelExpressions)
                {
                    additionalLevelExpression(levelsAdjustmentBuilder);
                }
                tableWithLevels = new QuerySourceFromSubQuery(levelsAdjustmentBuilder.Build());
            }

            // Unpivot column names
            QuerySource tableToDoJoins = tableWithLevels;
            // Column-name levels get their values and SortOrder from the unpivot table as in the
            // source-based builder, cross joined only when regular levels exist.
            if (unpivotIndexNames.Count > 0)
            {
                var unpivotInfoTable = CreateUnpivotCategoryTable(conf);
                QueryBuilder withUnpivotIndexNamesBuilder;
                if (containsNonColumnNamesLevels)
                {
                    var crossJoined = new QuerySourceFromJoin(conf, tableWithLevels, unpivotInfoTable, InternalJoinType.CrossJoin, null);
                    withUnpivotIndexNamesBuilder = QueryBuilder.CreateNonAggregated("CrossJoinedWithColumnNames", crossJoined);
                }
                else
                {
                    withUnpivotIndexNamesBuilder = QueryBuilder.CreateNonAggregated("WithColumnNames", unpivotInfoTable);
                }
                withUnpivotIndexNamesBuilder.AddColumn(new QualifiedName("SortOrder", unpivotInfoTable.TableName));
                foreach (var unpivotIndexName in unpivotIndexNames)
                {
                    withUnpivotIndexNamesBuilder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__UnpivotId__", unpivotInfoTable.TableName)), unpivotIndexName, out _);
                }
                foreach (var columnName in tableWithLevels.ColumnNames)
                {
                    withUnpivotIndexNamesBuilder.AddColumn(columnName);
                }
                tableToDoJoins = new QuerySourceFromSubQuery(conf, withUnpivotIndexNamesBuilder.Build());
            }

            // Subsets
            if (subsetIndexNames.Count > 0)
            {
                // Subset levels are filled the same way from the selection name table, cross
                // joined unless every level is a subset level.
                var subsetInfoTable = CreateSelectionNameTable(conf);
                QueryBuilder withSubsetIndexNamesBuilder;
                if (subsetIndexNames.Count != levelCount)
                {
                    var crossJoined = new QuerySourceFromJoin(conf, tableToDoJoins, subsetInfoTable, InternalJoinType.CrossJoin, null);
                    withSubsetIndexNamesBuilder = QueryBuilder.CreateNonAggregated("CrossJoinedWithSubsetsNames", crossJoined);
                }
                else
                {
                    withSubsetIndexNamesBuilder = QueryBuilder.CreateNonAggregated("WithSubsetsNames", subsetInfoTable);
                }
                withSubsetIndexNamesBuilder.AddColumn(new QualifiedName("SortOrder2", subsetInfoTable.TableName));
                foreach (var subsetIndexName in subsetIndexNames)
                {
                    withSubsetIndexNamesBuilder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__Subset__", subsetInfoTable.TableName)), subsetIndexName, out _);
                }
                foreach (var columnName in tableToDoJoins.ColumnNames)
                {
                    withSubsetIndexNamesBuilder.AddColumn(columnName);
                }
                tableToDoJoins = new QuerySourceFromSubQuery(conf, withSubsetIndexNamesBuilder.Build());
            }

            // Labels
            var columnsToExclude = new HashSet<QualifiedName>();
            // Labels are joined per level, possibly prepending LabelN to that level's sort
            // columns.
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                tableToDoJoins = AddLabelColumns(conf, axisConf, hierarchyExpressionParsed, viewCreator,
                    columnsToExclude, tableToDoJoins, sortOrders[levelIdx], levelIdx);
            }

            // Do the sorting, uses different names if the value is from an external system
            QueryBuilder sortedHierarchyTableBuilder = QueryBuilder.CreateNonAggregated("SortedHierarchyTable", tableToDoJoins);
            sortedHierarchyTableBuilder.PropagateAllSourceColumnsExcept(columnsToExclude);

            // Sort columns are flattened in level order and deduplicated before being applied
            // ascending.
            foreach (var levelToOrderBy in sortOrders.SelectMany(x => x).Distinct())
            {
                sortedHierarchyTableBuilder.AddOrderBySpecification(levelToOrderBy, SortOrder.Ascending);
            }

            QuerySourceFromSubQuery levelTableWithSubsetAndUnpivotIndex =
                new QuerySourceFromSubQuery(conf, sortedHierarchyTableBuilder.Build());

            // viewNameWithLevel equals viewName; KeyN replaces LevelN in the NodeId Index
            // expressions for levels that have keys.
            var finalHierarchyQuery = AddMinMaxAndIndexColumns(viewNameWithLevel, levelCount, levelTableWithSubsetAndUnpivotIndex,
                keyExpressions, true);
            return new QuerySourceFromSubQuery(conf, finalHierarchyQuery);
        }

        /// <summary>
        /// Builds a cross hierarchy: each level becomes its own ordered table of distinct values,
        /// and the level tables are cross joined left to right, so 3 values on Level0 and 4 on
        /// Level1 give 12 rows. Internal sources cap the row count through TopClause. Keys are not
        /// passed to the final step, so the Index columns are built from LevelN columns, and the
        /// result is not cached.
        /// </summary>
        private static QuerySourceFromSubQuery CreateCrossHierarchyTable(PlotDataConfiguration conf, QuerySource sourceTable, QuerySourceFromView aggregatedView,
            string viewName, string axisName, HierarchyExpressionParsed hierarchyExpressionParsed,
            IList<ColumnExpressionParsed> keyExpressions, bool usedInOverExpression,
            Func<Query, QuerySource> viewCreator, PlotDataAxisConfiguration axisConfiguration)
        {
            string finalViewName = viewName;

            QuerySource hierarchyTable = null;
            int levelCount = hierarchyExpressionParsed.LevelExpressions.Count;
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                // Each level table gets its own view name, e.g. viewName Axis and level 2 give
                // AxisLevel2.
                string levelViewName = finalViewName + "Level" + levelIdx;
                string levelExpression = "Level" + levelIdx;
                string keyName = "Key" + levelIdx;
                var level = hierarchyExpressionParsed.LevelExpressions[levelIdx].QualifyNames(sourceTable.TableName);
                QueryBuilder builder;
                QuerySource levelTable = null;
                // A column-name level is one constant "__Dummy__" group under an OVER expression,
                // otherwise one row per unpivot category.
                if (level.IsSimpleColumn && level.FirstColumnName == "__UnpivotId__")
                {
                    if (usedInOverExpression)
                    {
                        builder = QueryBuilder.CreateAggregated(levelViewName, sourceTable);
                        builder.AddExpression("\"__Dummy__\"", levelExpression, out _);
                        builder.AddGroupByExpression("\"__Dummy__\"");
                        builder.AddOrderBySpecification(levelExpression, SortOrder.Ascending);
                    }
                    else
                    {
                        var unpivotInfoTable = CreateUnpivotCategoryTable(conf);
                        builder = QueryBuilder.CreateNonAggregated(levelViewName, unpivotInfoTable);
                        builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__UnpivotId__", unpivotInfoTable.TableName)), levelExpression, out _);
                    }
                }
                else if (level.IsSimpleColumn && level.FirstColumnName == "__Subset__")
                {
                    // Subset levels mirror the column-name case, using the selection name table
                    // and its __Subset__ column.
                    if (usedInOverExpression)
                    {
                        builder = QueryBuilder.CreateAggregated(levelViewName, sourceTable);
                        builder.AddExpression("\"__Dummy__\"", levelExpression, out _);
                        builder.AddGroupByExpression("\"__Dummy__\"");
                        builder.AddOrderBySpecification(levelExpression, SortOrder.Ascending);
                    }
                    else
                    {
                        var subsetInfoTable = CreateSelectionNameTable(conf);
                        builder = QueryBuilder.CreateNonAggregated(levelViewName, subsetInfoTable);
                        builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__Subset__", subsetInfoTable.TableName)), levelExpression, out _);
                    }
                }
                else if (level.IsBinning && level.BinningFunctionName != "BinByEvenDistribution" && level.BinningFunctionName != "BinByEvenDistance" && level.BinningFunctionName != "AutoBinNumeric")
                {
                    // Binned levels other than BinByEvenDistribution, BinByEvenDistance and
                    // AutoBinNumeric take their rows from CreateSingleBinningHierarchyTable
                    // without Min, Max or Index; those three fall through to the distinct-value
                    // path below.
                    builder = null;
                    levelTable = CreateSingleBinningHierarchyTable(conf, sourceTable, levelViewName, level, levelIdx, false, viewCreator);
                }
                else
                {
                    // The external sort order applies only to a simple column whose table resolves
                    // through the source's type-check context and whose values use the external
                    // system's order.
                    bool useExternalSortOrder = false;
                    if (level.IsSimpleColumn && sourceTable.QualifiedTypeCheckContext.TryGetDataTable(sourceTable.TableName, out var table) && table.Columns.TryGetValue(level.FirstColumnName, out var column) && column.Values.UseSortOrderDefinedByExternalSystem)
                    {
                        useExternalSortOrder = true;
                    }

                    var labelExpression = axisConfiguration?.LabelExpressions[levelIdx].Item1;
                    // Without an axis configuration the level has no label and sorts by data
                    // values.
                    var sortMode = axisConfiguration != null ? axisConfiguration.LabelExpressions[levelIdx].Item2 : DisplayValueSortMode.DataValues;
                    // DataValues mode sorts by the level value unless an external sort order
                    // applies. Otherwise sorting is left to AddLabelColumns, or to the source
                    // order.
                    string sortOrder = sortMode == DisplayValueSortMode.DataValues && useExternalSortOrder == false ? levelExpression : null;

                    ColumnExpressionParsed keyExpression = keyExpressions[levelIdx];
                    // Distinct values come straight from the aggregated view's axis level column
                    // when there is no key, no external sort order and a view exists; otherwise
                    // the level and optional key are computed per row and then grouped.
                    if (useExternalSortOrder == false && keyExpression == null && aggregatedView != null)
                    {
                        builder = QueryBuilder.CreateAggregated(levelViewName, aggregatedView);
                        QualifiedName levelNameQualified = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisName, levelIdx), aggregatedView.TableName);
                        builder.AddGroupByColumn(levelNameQualified);
                        builder.AddColumn(levelNameQualified, levelExpression);
                    }
                    else
                    {
                        // Per-row stage computing LevelN, an optional KeyN and an optional
                        // Guid-named lower-limit sort column, all grouped in the next query.
                        var builderBeforeAggregation = QueryBuilder.CreateNonAggregated(levelViewName, sourceTable);
                        builderBeforeAggregation.AddExpression(level.Expression, levelExpression, out _);
                        if (keyExpression != null)
                        {
                            keyExpression = keyExpression.QualifyNames(sourceTable.TableName);
                            builderBeforeAggregation.AddExpression(keyExpression.Expression, keyName, out _);
                            // A key becomes the sort column unless the external sort order is in
                            // force, in which case the level stays unsorted.
                            if (useExternalSortOrder == false)
                            {
                                sortOrder = keyName;
                            }
                        }

                        // A lower-limit column overrides any earlier sort choice, including the
                        // external sort order.
                        var sortBy = TryGetSortByExpression(level);
                        if (sortBy != null)
                        {
                            string name = "SortOrder_" + Guid.NewGuid().ToString();
                            builderBeforeAggregation.AddExpression(sortBy.Expression, name, out _);
                            sortOrder = name;
                        }

                        QuerySource querySource = new QuerySourceFromSubQuery(builderBeforeAggregation.Build());
                        builder = QueryBuilder.CreateAggregated(levelViewName, querySource);

                        if (keyExpression != null)
                        {
                            // Grouping is on KeyN first, when present, and then on LevelN.
                            builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(keyName, levelViewName));
                        }
                        builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(levelExpression, levelViewName));

                        builder.PropagateAllSourceColumns();
                    }

                    // These columns become the level table's ORDER BY; in DisplayValues mode
                    // AddLabelColumns puts LabelN first.
                    var sortOrders = new List<string>();
                    if (sortOrder != null)
                    {
                        sortOrders.Add(sortOrder);
                    }
                    // With a label, the level table is materialized, the label view joined on, and
                    // a fresh builder over the join carries every column except the label view's
                    // duplicate LevelN.
                    if (labelExpression != null)
                    {
                        var columnsToExclude = new HashSet<QualifiedName>();
                        var joinedHierarchyTable = AddLabelColumns(conf, axisConfiguration, hierarchyExpressionParsed, viewCreator, columnsToExclude,
                            viewCreator(builder.Build()), sortOrders, levelIdx);
                        builder = QueryBuilder.CreateNonAggregated("SubQueryAfterJoin" + levelIdx, joinedHierarchyTable);
                        builder.PropagateAllSourceColumnsExcept(columnsToExclude);
                    }
                    foreach (var orderBy in sortOrders)
                    {
                        builder.AddOrderBySpecification(orderBy, SortOrder.Ascending);
                    }
                }

                // Binned levels already have their table; the others are materialized through
                // viewCreator here.
                if (levelTable == null)
                    levelTable = viewCreator(builder.Build());

                // The first level table starts the chain and each later one is cross joined on, so
                // the row count is the product of the level row counts.
                hierarchyTable = hierarchyTable == null
                    ? levelTable
                    : new QuerySourceFromJoin(conf, hierarchyTable, levelTable, InternalJoinType.CrossJoin, null);
            }

            QueryBuilder hierarchyTableBuilder = QueryBuilder.CreateNonAggregated("SubQueryAfterJoin", hierarchyTable);
            hierarchyTableBuilder.PropagateAllSourceColumns();

            // Avoid generating massive amounts of rows as it will almost always freeze the client
            if (!sourceTable.IsExternal)
            {
                // The cap comes from the DataOptimizationSettings service and is applied only to
                // internal sources.
                DataOptimizationSettings dataOptimizationSettings = AnalysisServices.GetService<DataOptimizationSettings>();
                hierarchyTableBuilder.TopClause = dataOptimizationSettings.MaxCrossHierarchyLeafNodeCount;
            }

            QuerySourceFromSubQuery levelTableWithColumns = new QuerySourceFromSubQuery(conf, hierarchyTableBuilder.Build());

            var finalHierarchyQuery = AddMinMaxAndIndexColumns(finalViewName, levelCount, levelTableWithColumns,
                    null, false);
            return new QuerySourceFromSubQuery(conf, finalHierarchyQuery);
        }

        // Have to use the hierarchy expression so we get all levels, the visible levels may have been binned further for actual display.
        private static QuerySourceFromSubQuery CreateDotHierarchyTable(PlotDataConfiguration plotDataConfiguration,
            PlotDataAxisConfiguration axisConfiguration,
            QuerySource sourceTable, string viewName, HierarchyExpressionParsed hierarchyExpressionParsed,
            Func<Query, QuerySource> viewCreator)
        {
            // A dot hierarchy is a date-time path such as Year.Quarter.Month, and each level
            // applies its own function to the bin lower limit of that whole path. The first
            // level's arguments give the value expression and, when there are exactly two, an
            // offset used by the fiscal functions.
            int levelCount = hierarchyExpressionParsed.LevelExpressions.Count;
            List<string> functionCalls = new List<string>();
            StringBuilder lastLevelType = new StringBuilder();

            string valueExpression = string.Empty;
            string offsetExpression = string.Empty;
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                var level = hierarchyExpressionParsed.LevelExpressions[levelIdx].QualifyNames(sourceTable.TableName);

                // Only the first level's arguments are read; later levels contribute only their
                // function name.
                if (levelIdx == 0)
                {
                    var args = level.Arguments;
                    if (args.Count > 0)
                    {
                        valueExpression = args[0];
                        if (args.Count == 2)
                        {
                            offsetExpression = args[1];
                        }
                    }
                }
                else
                    lastLevelType.Append('.');

                // Fiscal functions map to calendar names in the path, so FiscalYear then
                // FiscalMonth give "Year.Month", while functionCalls keeps FiscalYear and
                // FiscalMonth.
                string lastLevelName = level.FunctionName;
                if (lastLevelName.Equals("FiscalYear", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Year";
                }
                else if (lastLevelName.Equals("FiscalQuarter", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Quarter";
                }
                else if (lastLevelName.Equals("FiscalMonth", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Month";
                }

                lastLevelType.Append(lastLevelName);

                functionCalls.Add(level.FunctionName);
            }

            // Extension applies only when the first item of ExtendTimeHierarchyForAxisName equals
            // this axis name (ordinal comparison); the second item is the amount added at the
            // lowest time level.
            bool extendHiearchy = plotDataConfiguration != null && axisConfiguration != null && plotDataConfiguration.ExtendTimeHierarchyForAxisName != null &&
                    plotDataConfiguration.ExtendTimeHierarchyForAxisName.First.EqualsOrdinal(axisConfiguration.Name);
            QuerySource sourceLevelTable;
            // External data: an offset raises InvalidOperationException, Min and Max of the value
            // are fetched through viewCreator, and each level is computed from that range rather
            // than per source row.
            if (sourceTable.IsExternal)
            {
                if (!string.IsNullOrEmpty(offsetExpression))
                {
                    throw new InvalidOperationException("Fiscal binning not supported for in-db");
                }

                QueryBuilder minMaxBuilders = QueryBuilder.CreateAggregated("MinMaxForBinning", sourceTable);
                minMaxBuilders.AddExpression(Localization.FormatInvariant("Min({0})", valueExpression), "Min", out _);
                minMaxBuilders.AddExpression(Localization.FormatInvariant("Max({0})", valueExpression), "Max", out _);
                sourceTable = viewCreator(minMaxBuilders.Build());


                QueryBuilder bigBuilder = QueryBuilder.CreateNonAggregated("LevelColumns", sourceTable);
                for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
                {
                    string levelName = "Level" + levelIdx;
                    string maxName = ExpressionUtilities.EscapeQualifiedName("Max", sourceTable.TableName);

                    // When extending, Max becomes DateAdd at the lowest time level by the
                    // configured amount before it is passed to the limit function.
                    if (extendHiearchy)
                    {
                        var lowestTimeLevel = axisConfiguration.TryGetLowestTimeHierarchyLevel();
                        if (lowestTimeLevel != null)
                        {
                            maxName = Localization.FormatInvariant("DateAdd(\"{0}\", {1}, {2})", TimeHierarchy.GetInvariantLevelName(lowestTimeLevel.Value),
                                plotDataConfiguration.ExtendTimeHierarchyForAxisName.Second, maxName);
                        }
                    }

                    // For level 0 Year with path Year.Month this reads
                    // Year(BinByDateTime_Hierarchy_BinLowerLimit(null, "Year.Month", 0, Min,
                    // Max)), with Min and Max qualified by the min/max view name.
                    string expression = Localization.FormatInvariant(
                        "{0}(BinByDateTime_Hierarchy_BinLowerLimit(null, \"{1}\", 0, {2}, {3}))", functionCalls[levelIdx],
                        lastLevelType,
                        ExpressionUtilities.EscapeQualifiedName("Min", sourceTable.TableName), maxName);
                    bigBuilder.AddExpression(expression, levelName, out _);
                }
                sourceLevelTable = new QuerySourceFromSubQuery(plotDataConfiguration, bigBuilder.Build());
            }
            else
            {
                // Internal data: each level is computed per row from the value expression; offset
                // defaults to "0" and is appended as an extra function argument only when one was
                // given.
                QueryBuilder bigBuilder = QueryBuilder.CreateNonAggregated("LevelColumns", sourceTable);

                var offset = string.IsNullOrEmpty(offsetExpression) ? "0" : offsetExpression;
                for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
                {
                    string levelName = "Level" + levelIdx;
                    string maxExpr = null;

                    if (extendHiearchy)
                    {
                        var lowestTimeLevel = axisConfiguration.TryGetLowestTimeHierarchyLevel();
                        if (lowestTimeLevel != null)
                        {
                            // The extended form passes null and DateAdd(lowest level, amount,
                            // value) as two extra arguments to the limit function.
                            maxExpr = Localization.FormatInvariant("{0}(BinByDateTime_Hierarchy_BinLowerLimit({1}, \"{2}\", {3}, null, DateAdd(\"{5}\", {6}, {1})){4})", functionCalls[levelIdx],
                                valueExpression,
                                lastLevelType, offset, string.IsNullOrEmpty(offsetExpression) ? string.Empty : ", " + offsetExpression, TimeHierarchy.GetInvariantLevelName(lowestTimeLevel.Value),
                                plotDataConfiguration.ExtendTimeHierarchyForAxisName.Second);
                        }
                    }

                    if (maxExpr == null)
                    {
                        // For levels FiscalYear(d, 3) and FiscalMonth(d), level 1 becomes
                        // FiscalMonth(BinByDateTime_Hierarchy_BinLowerLimit(d, "Year.Month", 3),
                        // 3), with d the qualified value expression.
                        maxExpr = Localization.FormatInvariant("{0}(BinByDateTime_Hierarchy_BinLowerLimit({1}, \"{2}\", {3}){4})", functionCalls[levelIdx],
                            valueExpression,
                            lastLevelType, offset, string.IsNullOrEmpty(offsetExpression) ? string.Empty : ", " + offsetExpression);
                    }
                    bigBuilder.AddExpression(maxExpr, levelName, out _);
                }

                sourceLevelTable = new QuerySourceFromSubQuery(plotDataConfiguration, bigBuilder.Build());
            }

            // No keys are used, Min and Max are row positions, and the result is cached.
            var finalHierarchyQuery = AddMinMaxAndIndexColumns(viewName, levelCount, sourceLevelTable, null, true);

            return new QuerySourceFromSubQuery(plotDataConfiguration, finalHierarchyQuery);
        }

        /// <summary>
        /// Uses the same path and function parsing as CreateDotHierarchyTable, without hierarchy
        /// extension. Min and Max are the lower and upper limits of the full path's bin instead of
        /// row positions, and AddIndexColumns adds only the NodeId Index columns.
        /// </summary>
        private static QuerySourceFromSubQuery CreateContinuousDotHierarchyTable(PlotDataConfiguration conf, QuerySource sourceTable, string viewName, HierarchyExpressionParsed hierarchyExpressionParsed,
            Func<Query, QuerySource> viewCreator)
        {
            int levelCount = hierarchyExpressionParsed.LevelExpressions.Count;
            List<string> functionCalls = new List<string>();
            StringBuilder lastLevelType = new StringBuilder();

            string valueExpression = string.Empty;
            string offsetExpression = string.Empty;
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                var level = hierarchyExpressionParsed.LevelExpressions[levelIdx].QualifyNames(sourceTable.TableName);

                if (levelIdx == 0)
                {
                    var args = level.Arguments;
                    if (args.Count > 0)
                    {
                        valueExpression = level.Arguments[0];
                        if (args.Count == 2)
                        {
                            offsetExpression = args[1];
                        }
                    }

                }
                else
                    lastLevelType.Append('.');

                string lastLevelName = level.FunctionName;
                if (lastLevelName.Equals("FiscalYear", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Year";
                }
                else if (lastLevelName.Equals("FiscalQuarter", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Quarter";
                }
                else if (lastLevelName.Equals("FiscalMonth", StringComparison.OrdinalIgnoreCase))
                {
                    lastLevelName = "Month";
                }

                lastLevelType.Append(lastLevelName);

                functionCalls.Add(level.FunctionName);
            }

            QuerySource sourceLevelTable;
            if (sourceTable.IsExternal)
            {
                // An offset is rejected for external data here as in CreateDotHierarchyTable.
                if (!string.IsNullOrEmpty(offsetExpression))
                {
                    throw new InvalidOperationException("Fiscal binning not supported for in-db");
                }

                QueryBuilder minMaxBuilders = QueryBuilder.CreateAggregated("MinMaxForBinning", sourceTable);
                minMaxBuilders.AddExpression(Localization.FormatInvariant("Min({0})", valueExpression), "Min", out _);
                minMaxBuilders.AddExpression(Localization.FormatInvariant("Max({0})", valueExpression), "Max", out _);
                sourceTable = viewCreator(minMaxBuilders.Build());

                QueryBuilder bigBuilder = QueryBuilder.CreateNonAggregated("LevelColumns", sourceTable);
                for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
                {
                    string levelName = "Level" + levelIdx;

                    string expression = Localization.FormatInvariant(
                        "{0}(BinByDateTime_Hierarchy_BinLowerLimit(null, \"{1}\", 0, {2}, {3}))", functionCalls[levelIdx],
                        lastLevelType,
                        ExpressionUtilities.EscapeQualifiedName("Min", sourceTable.TableName), ExpressionUtilities.EscapeQualifiedName("Max", sourceTable.TableName));
                    bigBuilder.AddExpression(expression, levelName, out _);
                }

                // Min and Max use the full path with no level function, e.g.
                // BinByDateTime_Hierarchy_BinUpperLimit(null, "Year.Month", 0, Min, Max) for Max,
                // where Min and Max are the fetched range columns.
                string minExpression = Localization.FormatInvariant("BinByDateTime_Hierarchy_BinLowerLimit(null, \"{0}\", 0, {1}, {2})",
                    lastLevelType,
                    ExpressionUtilities.EscapeQualifiedName("Min", sourceTable.TableName), ExpressionUtilities.EscapeQualifiedName("Max", sourceTable.TableName));
                bigBuilder.AddExpression(minExpression, "Min", out _);
                string maxExpression = Localization.FormatInvariant("BinByDateTime_Hierarchy_BinUpperLimit(null, \"{0}\", 0, {1}, {2})",
                    lastLevelType,
                    ExpressionUtilities.EscapeQualifiedName("Min", sourceTable.TableName), ExpressionUtilities.EscapeQualifiedName("Max", sourceTable.TableName));
                bigBuilder.AddExpression(maxExpression, "Max", out _);

                sourceLevelTable = new QuerySourceFromSubQuery(conf, bigBuilder.Build());
            }
            else
            {
                QueryBuilder bigBuilder = QueryBuilder.CreateNonAggregated("LevelColumns", sourceTable);
                var offset = string.IsNullOrEmpty(offsetExpression) ? "0" : offsetExpression;
                for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
                {
                    string levelName = "Level" + levelIdx;

                    // The appended argument is offset, which equals offsetExpression whenever
                    // offsetExpression is not empty.
                    string expression = Localization.FormatInvariant("{0}(BinByDateTime_Hierarchy_BinLowerLimit({1}, \"{2}\", {3}){4})", functionCalls[levelIdx],
                        valueExpression,
                        lastLevelType, offset, string.IsNullOrEmpty(offsetExpression) ? string.Empty : ", " + offset);
                    bigBuilder.AddExpression(expression, levelName, out _);
                }
                // Unlike the level columns, Min and Max have no trailing offset argument.
                string minExpression = Localization.FormatInvariant("BinByDateTime_Hierarchy_BinLowerLimit({0}, \"{1}\", {2})",
                    valueExpression,
                    lastLevelType, offset);
                bigBuilder.AddExpression(minExpression, "Min", out _);
                string maxExpression = Localization.FormatInvariant("BinByDateTime_Hierarchy_BinUpperLimit({0}, \"{1}\", {2})",
                    valueExpression,
                    lastLevelType, offset);
                bigBuilder.AddExpression(maxExpression, "Max", out _);
                sourceLevelTable = new QuerySourceFromSubQuery(conf, bigBuilder.Build());
            }

            // No row-position Min and Max are added, so the bin limits above stay as the node
            // bounds.
            var query = AddIndexColumns(viewName, levelCount, sourceLevelTable);
            return new QuerySourceFromSubQuery(conf, query);
        }

        /// <summary>
        /// Builds a one-level continuous bin table on internal data with Level0, Min, Max and
        /// Index. Time-span, even-distance and auto-bin functions group rows by bin, take Min and
        /// Max from the matching internal limit functions, sort by the lower bound and then number
        /// the rows for Index. Any other binning function is rewritten into its _Hierarchy_
        /// BinName, BinLowerLimit, BinUpperLimit and BinIndex forms in one cached non-aggregated
        /// query.
        /// </summary>
        private static QuerySourceFromSubQuery CreateInternalContinuousBinningHierarchyTable(
            PlotDataConfiguration conf,
            QuerySource sourceTable, ColumnExpressionParsed binningExpression, string finalViewName)
        {
            if (binningExpression.IsBinByTimeSpan)
            {
                // A Guid names the inner grouped view, while finalViewName goes to the outer query
                // that adds Index.
                Guid viewName = Guid.NewGuid();
                var baseQueryBuilder = QueryBuilder.CreateAggregated(viewName.ToString(), sourceTable);

                var lowerLimitExpression = binningExpression.QualifyNames(sourceTable.TableName);

                // For time spans Level0 and Min are the same lower-bound expression, and that
                // expression is also the group-by and sort key.
                ColumnExpressionParsed expression = lowerLimitExpression.ReplaceBinningFunction("_InternalBinByTimeSpanMin");
                baseQueryBuilder.AddExpression(expression.Expression, "Level0", out _);
                baseQueryBuilder.AddGroupByExpression(expression.Expression);
                baseQueryBuilder.AddOrderBySpecification("Level0", SortOrder.Ascending);

                baseQueryBuilder.AddExpression(expression.Expression, "Min", out _);

                expression = lowerLimitExpression.ReplaceBinningFunction("_InternalBinByTimeSpanMax");
                baseQueryBuilder.AddExpression(expression.Expression, "Max", out _);

                baseQueryBuilder.Cached = true;

                var queryBuilder = QueryBuilder.CreateNonAggregated(finalViewName,
                    new QuerySourceFromSubQuery(conf, baseQueryBuilder.Build()));
                queryBuilder.PropagateAllSourceColumns();

                // Index is the row index over the grouped, sorted bins, added in an outer query so
                // it counts bins rather than source rows.
                queryBuilder.AddExpression("_InternalRowIndex()", "Index", out _);
                return new QuerySourceFromSubQuery(conf, queryBuilder.Build());
            }
            else if (binningExpression.FunctionName.Equals("BinByEvenDistance", StringComparison.OrdinalIgnoreCase))
            {
                Guid viewName = Guid.NewGuid();
                var baseQueryBuilder = QueryBuilder.CreateAggregated(viewName.ToString(), sourceTable);

                var lowerLimitExpression = binningExpression.QualifyNames(sourceTable.TableName);

                // Level0 is the bin expression itself, but the rows are ordered by the lower limit
                // in Min.
                baseQueryBuilder.AddExpression(lowerLimitExpression.Expression, "Level0", out _);
                baseQueryBuilder.AddGroupByExpression(lowerLimitExpression.Expression);

                var additionalExpression = lowerLimitExpression.ReplaceBinningFunction("_InternalBinByEvenDistanceLowerLimit");
                baseQueryBuilder.AddExpression(additionalExpression.Expression, "Min", out _);
                baseQueryBuilder.AddOrderBySpecification("Min", SortOrder.Ascending);

                additionalExpression = lowerLimitExpression.ReplaceBinningFunction("_InternalBinByEvenDistanceUpperLimit");
                baseQueryBuilder.AddExpression(additionalExpression.Expression, "Max", out _);

                baseQueryBuilder.Cached = true;

                var queryBuilder = QueryBuilder.CreateNonAggregated(finalViewName,
                    new QuerySourceFromSubQuery(conf, baseQueryBuilder.Build()));
                queryBuilder.PropagateAllSourceColumns();

                queryBuilder.AddExpression("_InternalRowIndex()", "Index", out _);
                return new QuerySourceFromSubQuery(conf, queryBuilder.Build());
            }
            else if (binningExpression.FunctionName.Equals("AutoBinNumeric", StringComparison.OrdinalIgnoreCase))
            {
                Guid viewName = Guid.NewGuid();
                var baseQueryBuilder = QueryBuilder.CreateAggregated(viewName.ToString(), sourceTable);

                var lowerLimitExpression = binningExpression.QualifyNames(sourceTable.TableName);

                baseQueryBuilder.AddExpression(lowerLimitExpression.Expression, "Level0", out _);
                baseQueryBuilder.AddGroupByExpression(lowerLimitExpression.Expression);

                var additionalExpression = lowerLimitExpression.ReplaceBinningFunction("_InternalAutoBinNumericLowerLimit");
                baseQueryBuilder.AddExpression(additionalExpression.Expression, "Min", out _);
                baseQueryBuilder.AddOrderBySpecification("Min", SortOrder.Ascending);

                additionalExpression = lowerLimitExpression.ReplaceBinningFunction("_InternalAutoBinNumericUpperLimit");
                baseQueryBuilder.AddExpression(additionalExpression.Expression, "Max", out _);

                baseQueryBuilder.Cached = true;

                var queryBuilder = QueryBuilder.CreateNonAggregated(finalViewName,
                    new QuerySourceFromSubQuery(conf, baseQueryBuilder.Build()));
                queryBuilder.PropagateAllSourceColumns();

                queryBuilder.AddExpression("_InternalRowIndex()", "Index", out _);
                return new QuerySourceFromSubQuery(conf, queryBuilder.Build());
            }
            else
            {
                QueryBuilder builder = QueryBuilder.CreateNonAggregated(finalViewName, sourceTable);

                var binExpression = binningExpression.QualifyNames(sourceTable.TableName);
                string originalFunctionName = binExpression.BinningFunctionName;
                // For example BinByEvenIntervals becomes BinByEvenIntervals_Hierarchy_BinName with
                // the same arguments.
                ColumnExpressionParsed expression = binExpression.ReplaceBinningFunction(originalFunctionName + "_Hierarchy_BinName");
                builder.AddExpression(expression.Expression, "Level0", out _);
                expression = binExpression.ReplaceBinningFunction(originalFunctionName + "_Hierarchy_BinLowerLimit");
                builder.AddExpression(expression.Expression, "Min", out _);
                expression = binExpression.ReplaceBinningFunction(originalFunctionName + "_Hierarchy_BinUpperLimit");
                builder.AddExpression(expression.Expression, "Max", out _);
                expression = binExpression.ReplaceBinningFunction(originalFunctionName + "_Hierarchy_BinIndex");
                builder.AddExpression(expression.Expression, "Index", out _);

                builder.Cached = true;
                return new QuerySourceFromSubQuery(conf, builder.Build());
            }
        }
        /// <summary>
        /// Builds a one-level continuous bin table for external data from
        /// ExternalBinningKeyAndLevelTable, then replaces the whole-range Min and Max with each
        /// bin's own bounds using the bin count text from the second binning argument. With Min 0,
        /// Max 10 and 5 bins, Key0 = 1 gives Min 0 + (10 - 0) * 1 / 5 = 2 and Max 0 + (10 - 0) * 2
        /// / 5 = 4.
        /// </summary>
        private static QuerySourceFromSubQuery CreateExternalContinuousBinningHierarchyTable(QuerySource sourceTable, string freeColumnMarker,
            ColumnExpressionParsed binningExpression,
            Func<Query, QuerySource> viewCreator, string finalViewName)
        {
            binningExpression.TryGetFunctionCall(out string functionName, out List<ColumnExpressionParsed> arguments);

            var sourceTableWithKeyAndBinInfo = new QuerySourceFromSubQuery(ExternalBinningKeyAndLevelTable(finalViewName, sourceTable, freeColumnMarker, binningExpression, true, 0, viewCreator).Build());

            // Final query that does not depend on runtime situation to calculate min and max levels
            QueryBuilder builder = QueryBuilder.CreateNonAggregated(finalViewName, sourceTableWithKeyAndBinInfo);
            // Only Level0 and Key0 are copied; the source Min and Max appear only inside the new
            // bound expressions.
            builder.AddColumn(new QualifiedName("Level0", sourceTableWithKeyAndBinInfo.TableName));
            builder.AddColumn(new QualifiedName("Key0", sourceTableWithKeyAndBinInfo.TableName));

            var minExpressionString = Localization.FormatInvariant("{0} + ({1} - {0}) * {2} / {3}",
                ExpressionUtilities.EscapeQualifiedName("Min", sourceTableWithKeyAndBinInfo.TableName),
                ExpressionUtilities.EscapeQualifiedName("Max", sourceTableWithKeyAndBinInfo.TableName),
                ExpressionUtilities.EscapeQualifiedName("Key0", sourceTableWithKeyAndBinInfo.TableName),
                arguments[1]);
            builder.AddExpression(minExpressionString, "Min", out _);

            var maxExpressionString = Localization.FormatInvariant("{0} + ({1} - {0}) * ({2} + 1) / {3}",
                ExpressionUtilities.EscapeQualifiedName("Min", sourceTableWithKeyAndBinInfo.TableName),
                ExpressionUtilities.EscapeQualifiedName("Max", sourceTableWithKeyAndBinInfo.TableName),
                ExpressionUtilities.EscapeQualifiedName("Key0", sourceTableWithKeyAndBinInfo.TableName),
                arguments[1]);


            builder.AddExpression(maxExpressionString, "Max", out _);
            // Index is the row index of the bin rows, which ExternalBinningKeyAndLevelTable
            // ordered by key when there is more than one bin.
            builder.AddExpression("_InternalRowIndex()", "Index", out _);

            builder.Cached = true;
            return new QuerySourceFromSubQuery(builder.Build());
        }

        /// <summary>
        /// Lists every bin of one binning expression as rows of LevelN; the axisName parameter
        /// serves as the view name. Internal data replaces the binning function with its
        /// _BinNameList form, while external data first fetches Min, Max and HasInvalidRows, passes
        /// them to that form and then adds KeyN as the row index. includeMinMaxIndex adds Min, Max
        /// and Index; without it the level table is cached as is, as the cross hierarchy uses it.
        /// </summary>
        static QuerySourceFromSubQuery CreateSingleBinningHierarchyTable(PlotDataConfiguration conf, QuerySource sourceTable,
            string axisName, ColumnExpressionParsed binningExpression, int levelIndex, bool includeMinMaxIndex, Func<Query, QuerySource> viewCreator)
        {
            string levelName = "Level" + levelIndex;
            string keyName = "Key" + levelIndex;

            // Replace function with all bin values function
            string viewName = axisName;
            var binExpression = binningExpression.QualifyNames(sourceTable.TableName);
            // The expression must be a function call; otherwise an InvalidOperation exception is
            // thrown.
            if (!binExpression.TryGetFunctionCall(out string functionName, out List<ColumnExpressionParsed> arguments))
            {
                throw ExceptionHelper.InvalidOperation("Invalid binning expression");
            }

            if (!sourceTable.IsExternal)
            {
                QueryBuilder builder = QueryBuilder.CreateNonAggregated(axisName + "LevelBuilder", sourceTable);
                ColumnExpressionParsed expression = binExpression.ReplaceBinningFunction(functionName + "_BinNameList");
                builder.AddExpression(expression.Expression, levelName, out _);
                if (includeMinMaxIndex)
                {
                    QuerySourceFromSubQuery levelTable = new QuerySourceFromSubQuery(conf, builder.Build());
                    // With levelCount 1 and no keys, Index is NodeId over Level0 alone.
                    var query = AddMinMaxAndIndexColumns(viewName, 1, levelTable, null, true);

                    return new QuerySourceFromSubQuery(conf, query);
                }
                else
                {
                    builder.Cached = true;
                    return new QuerySourceFromSubQuery(conf, builder.Build());
                }
            }
            else
            {
                // External data: bin names come from the source's overall Min and Max and whether
                // any value is null, not from each row.
                QuerySource minMaxHasInvalidsTable = ExternalMinMaxTable(sourceTable, arguments[0], viewCreator);
                QueryBuilder builder = QueryBuilder.CreateNonAggregated(axisName + "LevelBuilder", minMaxHasInvalidsTable);

                // Second argument to the function was expression with number of bins, and third the invalid columns handling
                string expression = Localization.FormatInvariant("{0}_BinNameList({2}, {1}, {2}, {3}, cast({4} as Boolean))",
                    functionName, arguments[1],
                    ExpressionUtilities.EscapeQualifiedName("Min", minMaxHasInvalidsTable.TableName),
                    ExpressionUtilities.EscapeQualifiedName("Max", minMaxHasInvalidsTable.TableName),
                    ExpressionUtilities.EscapeQualifiedName("HasInvalidRows", minMaxHasInvalidsTable.TableName));
                // Placeholder {2}, the Min column, appears twice, so the call reads
                // FunctionName_BinNameList(Min, n, Min, Max, cast(HasInvalidRows as Boolean)) with
                // n the bin count text.
                builder.AddExpression(expression, levelName, out _);

                QuerySource binNameTable = new QuerySourceFromSubQuery(conf, builder.Build());

                QueryBuilder withKeyBuilder = QueryBuilder.CreateNonAggregated(viewName, binNameTable);
                withKeyBuilder.PropagateAllSourceColumns();

                // Done after to preserve NULL/missing value row from min max table above
                withKeyBuilder.AddExpression("_InternalRowIndex()", keyName, out _);

                if (includeMinMaxIndex)
                {
                    // Min and Max are the row index minus and plus 0.5, so a bin at index 3 spans
                    // 2.5 to 3.5.
                    withKeyBuilder.AddExpression("_InternalRowIndex() - 0.5", "Min", out _);
                    withKeyBuilder.AddExpression("_InternalRowIndex() + 0.5", "Max", out _);
                    withKeyBuilder.AddExpression("_InternalRowIndex()", "Index", out _);
                }

                withKeyBuilder.Cached = true;
                return new QuerySourceFromSubQuery(conf, withKeyBuilder.Build());
            }
        }

        /// <summary>
        /// For each cube measure expression, copies its referenced columns into the per-row query,
        /// finds the aggregated result type against sourceTable with a throwaway builder, and
        /// queues the expression, requalified to the per-row view and given a Guid alias, for the
        /// grouping query. The Guids go into addedCubeMeasureExpressionAliases so
        /// RemoveCubeMeasures can drop those columns afterwards.
        /// </summary>
        private static void AddCubeMeasures(QuerySource sourceTable, QueryBuilder groupingColumnsBuilder, string groupingColumnsViewName, List<Tuple<string, DataType, ColumnOrigin>> additionalExpressions, ISet<string> addedCubeMeasures, ISet<string> addedCubeMeasureExpressionAliases, List<ColumnExpressionParsed> cubeMeasureExpressions)
        {
            foreach (ColumnExpressionParsed expression in cubeMeasureExpressions)
            {
                foreach (QualifiedName qualifiedName in expression.ColumnNamesQualified)
                {
                    // Set.Add returns false for a name already copied, so two measures over one
                    // column copy it once.
                    if (addedCubeMeasures.Add(qualifiedName.Name))
                    {
                        groupingColumnsBuilder.AddColumn(new QualifiedName(qualifiedName.Name, sourceTable.TableName));
                    }
                }

                QueryBuilder typeBuilder = QueryBuilder.CreateAggregated("TempBuilder", sourceTable);
                string columnExpressionAsString = expression.QualifyNames(sourceTable.TableName).PrettyPrint();
                DataType resultType = typeBuilder.AddExpression(columnExpressionAsString, null, out ColumnOrigin columnOrigin);

                // Unique alias to avoid clash with other columns
                string uniqueAlias = Guid.NewGuid().ToString();
                addedCubeMeasureExpressionAliases.Add(uniqueAlias);

                // Unqualify followed by QualifyNames moves the expression from the source table
                // onto the per-row view, where the copied columns live.
                string groupingBasedExpression = expression.Unqualify().QualifyNames(groupingColumnsViewName).WithAlias(uniqueAlias).PrettyPrint();

                additionalExpressions.Add(new Tuple<string, DataType, ColumnOrigin>(groupingBasedExpression, resultType, columnOrigin));
            }
        }

        /// <summary>
        /// Collects measure expressions to compute alongside the grouping, but only when the axis
        /// evaluates after filtering, the master table is external and aggregates implicitly, and
        /// its schema has no default member other than the All member; otherwise the list is empty.
        /// Candidates come from the continuous non-empty axes, the valid expression columns and the
        /// master table's entry in tableNameToExpressionsToAdd, each filtered by
        /// AddCubeMeasureExpression.
        /// </summary>
        private static List<ColumnExpressionParsed> GetCubeMeasureExpressions(PlotDataConfiguration conf, bool isInner,
            PlotDataAxisConfiguration axisConf, Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd)
        {
            List<ColumnExpressionParsed> addedCubeMeasureExpressions = new List<ColumnExpressionParsed>();
            // Add any cube measures from any table without an internal relation to the master table. These are calculated grouped by the axis
            if (axisConf != null && tableNameToExpressionsToAdd != null)
            {
                if (axisConf.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering
                    && conf.DataTable.IsExternal && conf.DataTable.Capabilites.PerformsImplicitAggregation)
                {
                    // The producer of such a table is cast to IConnectorInDbColumnProducer; a
                    // default member other than All leaves the list empty.
                    if (((IConnectorInDbColumnProducer)conf.DataTable.Producer).TableSchema.IsAnyDefaultMemberNotTheAllMember())
                        return addedCubeMeasureExpressions;
                    foreach (PlotDataAxisConfiguration continuousAxisConfiguration in conf.ContinuousNonEmptyAxisConfigurations)
                    {
                        // Inner axes contribute only when the table is built for an inner axis.
                        if (continuousAxisConfiguration.IsInner && !isInner)
                            continue;

                        // Continuous-binning axes contribute no measures.
                        if (!continuousAxisConfiguration.IsContinuousBinning)
                        {
                            // With more than one unpivot category, an axis annotating the unpivot
                            // axis contributes only its non-null per-category annotation
                            // expressions, never its ordinary expressions.
                            if (conf.UnpivotAxisConfiguration != null &&
                                string.Equals(continuousAxisConfiguration.AnnotatesAxis,
                                    conf.UnpivotAxisConfiguration.Name, StringComparison.Ordinal) &&
                                conf.UnpivotCategories.Count > 1)
                            {
                                // This axis is annotating unpivot axis. Only add internal unpivot expressions defined for it.
                                foreach (string category in conf.UnpivotCategories)
                                {
                                    if (continuousAxisConfiguration.AnnotationExpressions.TryGetValue(category,
                                        out AxisExpressionParsed expression))
                                    {
                                        if (expression != null)
                                        {
                                            AddCubeMeasureExpression(expression, addedCubeMeasureExpressions, conf.DataTable.Name);
                                        }
                                    }
                                }
                                continue;
                            }

                            foreach (AxisExpressionParsed expression in continuousAxisConfiguration.Expressions)
                            {
                                AddCubeMeasureExpression(expression, addedCubeMeasureExpressions, conf.DataTable.Name);
                            }
                        }
                    }
                    foreach (var expressionColumn in conf.ValidExpressionColumns)
                    {
                        if (expressionColumn.IsInner && !isInner)
                            continue;
                        AddCubeMeasureExpression(expressionColumn.Expression, addedCubeMeasureExpressions, conf.DataTable.Name);
                    }

                    if (tableNameToExpressionsToAdd.TryGetValue(conf.DataTable.Name, out var fromOtherTable))
                    {
                        foreach (var expression in fromOtherTable)
                        {
                            AddCubeMeasureExpression(expression.AsAxisExpression(), addedCubeMeasureExpressions, conf.DataTable.Name);
                        }
                    }
                }
            }
            return addedCubeMeasureExpressions;
        }

        /// <summary>
        /// Skips an expression that references multiple tables, one whose named tables do not
        /// include the master table (naming no table counts as master-only), or one with a
        /// post-aggregation but no initial expression; the stored form drops post-aggregations and
        /// the alias.
        /// </summary>
        private static void AddCubeMeasureExpression(AxisExpressionParsed expression, List<ColumnExpressionParsed> addedCubeMeasureExpressions, string masterTableName)
        {
            var qualifiedExpression = expression.QualifyNames(masterTableName);
            bool addAsAggregationMeasure = qualifiedExpression.IsReferencingMultipleTables(masterTableName);
            var expressionReferencedTables = expression.TableNames;
            bool onlyReferencingMasterTables = expressionReferencedTables.Count == 0 || expressionReferencedTables.Contains(masterTableName); 
            if (addAsAggregationMeasure || !onlyReferencingMasterTables ||
                expression.HasPostAggregateExpressionWithoutInitialExpression)
                return;
            addedCubeMeasureExpressions.Add(expression.WithoutPostAggregations().WithoutAlias().AsValidatedColumnExpression);
        }

        /// <summary>
        /// Wraps the source in a query passing every column except the Guid-aliased measure
        /// columns; with no aliases it returns the source unchanged.
        /// </summary>
        private static QuerySource RemoveCubeMeasures(QuerySource querySource, ISet<string> addedCubeMeasureExpressionAliases, string axisName)
        {
            if (addedCubeMeasureExpressionAliases.Count == 0)
            {
                return querySource;
            }

            QueryBuilder cubeMeasureFreeBuilder = QueryBuilder.CreateNonAggregated(axisName + "WithoutCubeMeasures", querySource);
            cubeMeasureFreeBuilder.PropagateAllSourceColumnsExcept(new HashSet<string>(addedCubeMeasureExpressionAliases));
            return new QuerySourceFromSubQuery(cubeMeasureFreeBuilder.Build());
        }

        /// <summary>
        /// Builds a table with one row per entry of conf.UnpivotCategories by unpivoting a
        /// single-row inline table, adding each category as an unpivot column. Callers read each
        /// row's category from __UnpivotId__ and order rows by SortOrder, the row index added last.
        /// </summary>
        private static QuerySourceFromSubQuery CreateUnpivotCategoryTable(PlotDataConfiguration conf)
        {
            GlobalMethodRegistry gmr = conf.DataTable.Context.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry dpr = conf.DataTable.Context.GetService<IDataPropertyRegistry>();
            CxxSession cxx = conf.DataTable.Context.GetService<CxxSession>();
            QualifiedTypeCheckContext tcc = new QualifiedTypeCheckContext(gmr, dpr, cxx);

            string unpivotCategoryTableDefinitionName = Guid.NewGuid().ToString();
            var inline = QuerySourceFromInlineTable.CreateSingleColumnSingleRowTable("OneRowTable", unpivotCategoryTableDefinitionName, tcc);
            QueryBuilder dummyStartTableBuilder = QueryBuilder.CreateNonAggregated("DummyUnpivotStartTable", inline);
            dummyStartTableBuilder.PropagateAllSourceColumns();
            QuerySourceFromSubQuery inlineTableQuery = new QuerySourceFromSubQuery(conf, dummyStartTableBuilder.Build());
            QueryBuilder unpivotCategoryTableBuilder = QueryBuilder.CreateNonAggregated("UnpivotCategoryTable", inlineTableQuery);
            unpivotCategoryTableBuilder.BeginUnpivot("__UnpivotId__", Guid.NewGuid().ToString());
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (string category in conf.UnpivotCategories)
            {
                unpivotCategoryTableBuilder.AddUnpivotColumn(new QualifiedName(unpivotCategoryTableDefinitionName, inlineTableQuery.TableName), category, out ColumnOrigin origin);
                columnOrigins.Add(origin);
            }
            unpivotCategoryTableBuilder.AddUnpivotIndexColumn(ColumnOrigin.Combine(columnOrigins.Build()));
            Query unpivotCategoryTableQuery = unpivotCategoryTableBuilder.Build();
            QuerySource unpivotCategoryTable = new QuerySourceFromSubQuery(conf, unpivotCategoryTableQuery);
            QueryBuilder unpivotCategoryTableWithSortOrderBuilder = QueryBuilder.CreateNonAggregated("WithUnpivotSortOrder", unpivotCategoryTable);
            unpivotCategoryTableWithSortOrderBuilder.PropagateAllSourceColumns();
            unpivotCategoryTableWithSortOrderBuilder.AddExpression("_InternalRowIndex()", "SortOrder", out _);
            return new QuerySourceFromSubQuery(conf, unpivotCategoryTableWithSortOrderBuilder.Build());
        }

        /// <summary>
        /// Built like CreateUnpivotCategoryTable, with one unpivot column per selection
        /// configuration name, values under __Subset__ and the row index in SortOrder2.
        /// </summary>
        private static QuerySourceFromSubQuery CreateSelectionNameTable(PlotDataConfiguration conf)
        {
            GlobalMethodRegistry gmr = conf.DataTable.Context.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry dpr = conf.DataTable.Context.GetService<IDataPropertyRegistry>();
            CxxSession cxx = conf.DataTable.Context.GetService<CxxSession>();
            QualifiedTypeCheckContext tcc = new QualifiedTypeCheckContext(gmr, dpr, cxx);

            string unpivotCategoryTableDefinitionName = Guid.NewGuid().ToString();
            var inline = QuerySourceFromInlineTable.CreateSingleColumnSingleRowTable("OneRowTable", unpivotCategoryTableDefinitionName, tcc);
            QueryBuilder dummyStartTableBuilder = QueryBuilder.CreateNonAggregated("DummyUnpivotStartTable", inline);
            dummyStartTableBuilder.PropagateAllSourceColumns();
            QuerySourceFromSubQuery inlineTableQuery = new QuerySourceFromSubQuery(conf, dummyStartTableBuilder.Build());
            QueryBuilder unpivotCategoryTableBuilder = QueryBuilder.CreateNonAggregated("UnpivotCategoryTable", inlineTableQuery);
            unpivotCategoryTableBuilder.BeginUnpivot("__Subset__", Guid.NewGuid().ToString()); // Need guid since special chars are allowed
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (var subsetConf in conf.SelectionConfigurations)
            {
                unpivotCategoryTableBuilder.AddUnpivotColumn(new QualifiedName(unpivotCategoryTableDefinitionName, inlineTableQuery.TableName), subsetConf.Name, out ColumnOrigin origin);
                columnOrigins.Add(origin);
            }
            // Here the index column is given the __Subset__ name explicitly.
            unpivotCategoryTableBuilder.AddUnpivotIndexColumn("__Subset__", ColumnOrigin.Combine(columnOrigins.Build()));
            Query unpivotCategoryTableQuery = unpivotCategoryTableBuilder.Build();
            QuerySource unpivotCategoryTable = new QuerySourceFromSubQuery(conf, unpivotCategoryTableQuery);
            QueryBuilder unpivotCategoryTableWithSortOrderBuilder = QueryBuilder.CreateNonAggregated("WithUnpivotSortOrder", unpivotCategoryTable);
            unpivotCategoryTableWithSortOrderBuilder.PropagateAllSourceColumns();
            unpivotCategoryTableWithSortOrderBuilder.AddExpression("_InternalRowIndex()", "SortOrder2", out _);
            return new QuerySourceFromSubQuery(conf, unpivotCategoryTableWithSortOrderBuilder.Build());
        }


        /// <summary>
        /// Appends row-position Min and Max (row index minus and plus 0.5, so index 2 spans 1.5 to
        /// 2.5) and one NodeId column per level. Levels 0 to levelCount-2 are named Index0, Index1
        /// and so on, and the deepest level is named Index. Each level contributes KeyN where
        /// keyExpressions has a key at N, otherwise LevelN.
        /// </summary>
        private static Query AddMinMaxAndIndexColumns(string viewName, int levelCount, QuerySource sourceTable, IList<ColumnExpressionParsed> keyExpressions, bool cached)
        {
            var builder = QueryBuilder.CreateNonAggregated(viewName, sourceTable);
            builder.PropagateAllSourceColumns();

            builder.AddExpression("_InternalRowIndex() - 0.5", "Min", out _);
            builder.AddExpression("_InternalRowIndex() + 0.5", "Max", out _);

            string indexExpression = string.Empty;
            string separator = string.Empty;

            // indexExpression is not reset between levels, so each deeper column wraps the
            // previous one: with three levels Index0 = NodeId(L0), Index1 = NodeId(NodeId(L0), L0,
            // L1) and Index = NodeId(NodeId(NodeId(L0), L0, L1), L0, L1, L2), with Ln the
            // qualified level or key column.
            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                string indexName = "Index";
                if (levelIdx < levelCount - 1)
                {
                    indexName += levelIdx;
                }
                for (int levelExpressionIdx = 0; levelExpressionIdx <= levelIdx; levelExpressionIdx++)
                {
                    // A null keyExpressions list means LevelN is used at every level.
                    bool useKey = (keyExpressions != null ? keyExpressions[levelExpressionIdx] : null) != null;
                    string letter = useKey ? "Key" : "Level";
                    var levelNameQualified = new QualifiedName(letter + levelExpressionIdx, sourceTable.TableName);

                    indexExpression += separator;
                    indexExpression += ExpressionUtilities.EscapeQualifiedName(levelNameQualified);
                    separator = ", ";
                }
                indexExpression = "NodeId(" + indexExpression + ")";
                builder.AddExpression(indexExpression, indexName, out _);
            }

            // Callers choose caching; the cross hierarchy passes false.
            builder.Cached = cached;
            return builder.Build();
        }

        /// <summary>
        /// Adds the same NodeId Index columns as AddMinMaxAndIndexColumns, always over LevelN, with
        /// no Min or Max and always cached; the continuous dot table uses it because it already
        /// holds bin-limit Min and Max.
        /// </summary>
        private static Query AddIndexColumns(string viewName, int levelCount, QuerySource sourceTable)
        {
            var builder = QueryBuilder.CreateNonAggregated(viewName, sourceTable);
            builder.PropagateAllSourceColumns();

            string indexExpression = string.Empty;
            string separator = string.Empty;

            for (int levelIdx = 0; levelIdx < levelCount; levelIdx++)
            {
                string indexName = "Index";
                if (levelIdx < levelCount - 1)
                {
                    indexName += levelIdx;
                }
                for (int levelExpressionIdx = 0; levelExpressionIdx <= levelIdx; levelExpressionIdx++)
                {
                    string letter = "Level";
                    var levelNameQualified = new QualifiedName(letter + levelExpressionIdx, sourceTable.TableName);

                    indexExpression += separator;
                    indexExpression += ExpressionUtilities.EscapeQualifiedName(levelNameQualified);
                    separator = ", ";
                }
                indexExpression = "NodeId(" + indexExpression + ")";
                builder.AddExpression(indexExpression, indexName, out _);
            }

            builder.Cached = true;
            return builder.Build();
        }

        /// <summary>
        /// Builds, for external data, a table with one row per occupied bin key holding KeyN, the
        /// whole-range Min and Max, and LevelN from BinByEvenIntervals_BinName. The binning
        /// expression must have exactly two arguments with an integer literal bin count, or an
        /// InvalidOperation exception is thrown. includeMinMax keeps every key-table column in the
        /// output; otherwise only KeyN and LevelN remain.
        /// </summary>
        private static QueryBuilder ExternalBinningKeyAndLevelTable(string viewName, QuerySource sourceTable, string freeColumnMarker,
            ColumnExpressionParsed binningExpression, bool includeMinMax, int levelIndex,
            Func<Query, QuerySource> externalViewCreator)
        {
            string levelKey = "Key" + levelIndex;
            string levelName = "Level" + levelIndex;

            int binCount;

            binningExpression.TryGetFunctionCall(out string functionName, out List<ColumnExpressionParsed> arguments);
            if (arguments.Count != 2 || !arguments[1].TryGetLiteralValue<int>(out binCount))
            {
                throw ExceptionHelper.InvalidOperation("Invalid binning expression");
            }
            ColumnExpressionParsed qualifiedColumnExpression = arguments[0].QualifyNames(sourceTable.TableName);
            Dictionary<string, List<string>> tableToAllowedColumnNasmes = new Dictionary<string, List<string>>();
            if (freeColumnMarker != null)
            {
                tableToAllowedColumnNasmes.Add(freeColumnMarker,
                    new List<string>(qualifiedColumnExpression.GetColumnNamesForTable(sourceTable.TableName)));
            }

            // Normal expressions are not required to have unique names in their alias form, so base the query names on the view that is being created
            // (which is assumed to have been made unique already)
            string minMaxSameColumnSourceViewName = "KeyMinMaxFor_" + viewName;

            DataType minValueType;
            DataType maxValueType;
            ColumnOrigin minMaxColumnOrigin;
            ColumnOrigin maxColumnOrigin;

            QuerySource keyTable;
            // With more than one bin, each row's key comes from the standard SQL Width_Bucket;
            // otherwise a single aggregated row with key 0 carries Min and Max.
            if (binCount > 1)
            {
                QueryBuilder minBuilder = QueryBuilder.CreateAggregated("X_Min", sourceTable);
                minValueType = minBuilder.AddExpression(Localization.FormatInvariant("Min({0})", qualifiedColumnExpression), null, out minMaxColumnOrigin);
                string minValueQueryExpression = Localization.FormatInvariant("({0})", minBuilder.Build().GetQuery());

                QueryBuilder maxBuilder = QueryBuilder.CreateAggregated("X_Max", sourceTable);
                maxValueType = maxBuilder.AddExpression(Localization.FormatInvariant("Max({0})", qualifiedColumnExpression), null, out maxColumnOrigin);
                string maxValueQueryExpression = Localization.FormatInvariant("({0})", maxBuilder.Build().GetQuery());

                // Due to floating point imprecision Width_Bucket will believe that the max bucket extends to higher number than the source data actually has.
                QueryBuilder maxLastBucketBuilder = QueryBuilder.CreateAggregated("X_MinForLastBucket", sourceTable);
                // Width_Bucket gets Max minus one bin width as its upper bound and binCount-1
                // buckets, so each bucket is one bin wide and values at or above the bound land in
                // overflow bucket binCount. With Min 0, Max 10 and 5 bins: width 2, bound 8, 4
                // buckets; value 3 gives bucket 2, key 1, and values 9 and 10 give bucket 5, key
                // 4, so keys run 0 to 4.
                maxLastBucketBuilder.AddExpression(Localization.FormatInvariant("Max({0}) - (Max({0}) - Min({0}))/({1})", qualifiedColumnExpression, binCount), null, out ColumnOrigin origin2);
                string minForLastBucketQueryExpression = Localization.FormatInvariant("({0})", maxLastBucketBuilder.Build().GetQuery());

                QueryBuilder keyBuilder = QueryBuilder.CreateNonAggregated(minMaxSameColumnSourceViewName, sourceTable);
                string keyExpression = Localization.FormatInvariant("Width_Bucket({0}, {1}, {2}, {3}) - 1", qualifiedColumnExpression, minValueQueryExpression,
                    minForLastBucketQueryExpression, binCount - 1);
                if (freeColumnMarker != null)
                {
                    // Free column, cannot be aggregated since all data rows will be on single node -> no granularity
                    keyExpression = ColumnExpressionParsed.Create(keyExpression).ReplaceFreeColumnMarkers(tableToAllowedColumnNasmes).ToString();
                }
                // Wrap in an aggregation since Min and Max needs to be grouped by same column in all situations. Even though it should give same result.
                keyBuilder.AddExpression(keyExpression, levelKey, out var originX);

                QuerySourceFromSubQuery keyQuerySourceUnAggregated = new QuerySourceFromSubQuery(keyBuilder.Build());
                // Grouping the per-row keys yields one row per occupied bin, with the scalar Min
                // and Max subqueries repeated on each row and the rows ordered by key.
                QueryBuilder keyQueryBuilder = QueryBuilder.CreateAggregated(keyQuerySourceUnAggregated.TableName, keyQuerySourceUnAggregated);
                keyQueryBuilder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(levelKey, keyQuerySourceUnAggregated.TableName));
                keyQueryBuilder.PropagateAllSourceColumns();
                keyQueryBuilder.AddExpression(ColumnExpressionParsed.Create(minValueQueryExpression + " as Min"), minValueType, minMaxColumnOrigin);
                keyQueryBuilder.AddExpression(ColumnExpressionParsed.Create(maxValueQueryExpression + " as Max"), maxValueType, maxColumnOrigin);
                keyQueryBuilder.AddOrderBySpecification(levelKey, SortOrder.Ascending);
                keyTable = externalViewCreator(keyQueryBuilder.Build());
            }
            else
            {
                QueryBuilder minMaxQueryBuilder = QueryBuilder.CreateAggregated(minMaxSameColumnSourceViewName, sourceTable);
                minMaxQueryBuilder.AddExpression("0", levelKey, out minMaxColumnOrigin);
                minMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Min({0})", qualifiedColumnExpression), "Min", out minMaxColumnOrigin);
                minMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Max({0})", qualifiedColumnExpression), "Max", out minMaxColumnOrigin);
                keyTable = externalViewCreator(minMaxQueryBuilder.Build());
            }

            QueryBuilder levelBuilder = QueryBuilder.CreateNonAggregated(viewName, keyTable);
            if (includeMinMax)
            {
                levelBuilder.PropagateAllSourceColumns();
            }
            else
            {
                levelBuilder.PropagateSourceColumn(levelKey);
            }

            // LevelN is the bin name for each key, computed from the key, the literal bin count
            // and the row's Min and Max columns.
            string levelBuilderExpression = Localization.FormatInvariant("BinByEvenIntervals_BinName({0}.[{1}], {2}, {0}.[Min], {0}.[Max])",
                ExpressionUtilities.EscapeIdentifier(keyTable.TableName),
                levelKey, binCount);
            levelBuilder.AddExpression(levelBuilderExpression, levelName, out _);
            return levelBuilder;
        }

        /// <summary>
        /// Produces one aggregated external row with Min and Max of the argument and HasInvalidRows
        /// as Max over the argument-is-null test, which CreateSingleBinningHierarchyTable casts to
        /// Boolean.
        /// </summary>
        private static QuerySource ExternalMinMaxTable(QuerySource sourceTable, ColumnExpressionParsed argument, Func<Query, QuerySource> externalViewCreator)
        {
            QueryBuilder externalMinMaxQueryBuilder = QueryBuilder.CreateAggregated("ExternalMinMaxTable", sourceTable);
            externalMinMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Min({0})", argument), "Min", out _);
            externalMinMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Max({0})", argument), "Max", out _);
            externalMinMaxQueryBuilder.AddExpression(Localization.FormatInvariant("Max({0} is null)", argument), "HasInvalidRows", out _);
            return externalViewCreator(externalMinMaxQueryBuilder.Build());
        }
    }
}
