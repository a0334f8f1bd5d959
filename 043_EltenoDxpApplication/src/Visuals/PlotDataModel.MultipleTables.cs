/*
 * Splits axis and expression-column expressions that read from several data tables into per-table
 * sub-expressions plus a combining expression, then joins per-table query sources and applies
 * filter rules. DecomposeMultipleTablesExpressions produces three outputs: unpivot column
 * information per axis, combine expressions paired with an alias, and the sub-expressions each
 * table must compute. JoinMultipleTables takes a list of that same pair type as its last argument.
 * It chains the per-table sources into one source through cross or inner joins, projects the
 * result back under the first source's table name and evaluates the combine expressions there.
 * AddFilterRules wraps a source with rule-index columns and keeps only the rows whose filtering
 * index is in a list built from the filter rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Filters;
using static Elteno.Dxp.Application.Visuals.Trellis;
using static Elteno.Dxp.Application.Visuals.MapChart;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Plotdata data model.
    /// </summary>
    sealed internal partial class PlotDataModel : DocumentNode
    {
        /// <summary>
        /// Will decompose the conf expressions into per table expressions
        /// appropriate for multiple base table cases.
        /// 
        /// Outputs:
        /// - List of axes that have columns to explode
        /// - List of combine expressions (together with expression alias)
        /// - List of per-table exploded expressions (to add back to the QPM per table)
        /// </summary>
        static private void DecomposeMultipleTablesExpressions(
                IList<DataTable> referencedTables,
                PlotDataConfiguration conf,
                bool isInner,
                out Dictionary<string, SortedSet<UnpivotColumnInformation>> axisToColumns,
                out List<Pair<ColumnExpressionParsed, string>> multipleTablesCombineExpressions,
                out Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd)
        {
            // All three outputs are created before the table-count check, so with zero or one
            // referenced table the caller gets empty collections, never null.
            axisToColumns = new Dictionary<string, SortedSet<UnpivotColumnInformation>>();
            multipleTablesCombineExpressions = new List<Pair<ColumnExpressionParsed, string>>();
            tableNameToExpressionsToAdd = new Dictionary<string, List<ColumnExpressionParsed>>();

            if (referencedTables.Count > 1)
            {
                // Maps each referenced table's name to its type-check registry for the decomposer;
                // Dictionary.Add throws ArgumentException if two referenced tables share a name.
                Dictionary<string, ITypeCheckMethodRegistry> replaceFieldFunction = new Dictionary<string, ITypeCheckMethodRegistry>();
                foreach (DataTable t in referencedTables)
                    replaceFieldFunction.Add(t.Name, t.Capabilites.MethodRegistry.TypeCheckMethodRegistry);

                // The configuration's own table is the base: unqualified field names are qualified
                // with it, and only expressions reaching beyond it are decomposed.
                string baseTable = conf.DataTable.Name;

                foreach (PlotDataAxisConfiguration conf2 in conf.ContinuousNonEmptyAxisConfigurations)
                {
                    //Only decompose inner if handling the inner queries
                    if (conf2.IsInner && !isInner)
                        continue;

                    //We do not yet implement support for multiple base table binning
                    if (conf2.IsContinuousBinning)
                        continue;

                    // An axis counts as unpivoted only when it annotates the unpivot axis and
                    // there are at least two categories; with a single category the axis goes to
                    // the else branch and is read from conf2.Expressions.
                    bool isUnpivoted = conf.UnpivotAxisConfiguration != null && 
                                       string.Equals(conf2.AnnotatesAxis, conf.UnpivotAxisConfiguration.Name, StringComparison.Ordinal)
                                       && conf.UnpivotCategories.Count > 1;

                    // If not unpivoted (complex pivot plot) we can have many expressions per axis
                    List<UnpivotColumnInformation> columnInformations = new List<UnpivotColumnInformation>();
                    if (isUnpivoted)
                    {
                        // The loop index is the category's position in UnpivotCategories and is
                        // stored in the column information, so skipped categories leave gaps in
                        // the indices.
                        for (int i = 0; i < conf.UnpivotCategories.Count; i++)
                        {
                            string displayName = conf.UnpivotCategories[i];

                            AxisExpressionParsed axisExpression;
                            // Categories that have no annotation expression, or a null one, add no
                            // column for this axis.
                            if (!conf2.AnnotationExpressions.TryGetValue(displayName, out axisExpression) || axisExpression == null) 
                                continue;

                            // We qualify field names with base table name, so that extracted names are always qualified
                            AxisExpressionParsed axisExpressionQualified = axisExpression.QualifyNames(baseTable);

                            // Expressions that read only the base table need no decomposition and
                            // produce no alias or column information.
                            if (!axisExpressionQualified.IsReferencingMultipleTables(baseTable)) 
                                continue;

                            // A fresh decomposer is made for each expression because
                            // CombineExpression and TableToDecomposedExpressions hold the result
                            // of one tree walk.
                            MultipleTablesExpressionDecomposer multipleTablesExpressionDecomposer
                                = new MultipleTablesExpressionDecomposer(baseTable, replaceFieldFunction);

                            axisExpressionQualified.SyntaxTree.Accept(multipleTablesExpressionDecomposer);

                            ColumnExpressionParsed combineExpression = multipleTablesExpressionDecomposer.CombineExpression;

                            // Axis name plus a new GUID, e.g. "Y_" followed by 32 hex digits with
                            // dashes, gives each category its own combine column even when several
                            // categories share an axis; the name differs on every call.
                            string aliasName = conf2.Name + "_" + Guid.NewGuid();

                            columnInformations.Add(new UnpivotColumnInformation(aliasName, displayName, i));
                            multipleTablesCombineExpressions.Add(new Pair<ColumnExpressionParsed, string>(combineExpression, aliasName));

                            // Per-table sub-expressions are appended with no de-duplication, so
                            // the same piece produced by two categories appears twice in that
                            // table's list.
                            foreach (KeyValuePair<string, List<ColumnExpressionParsed>> tableNameExpression in multipleTablesExpressionDecomposer.TableToDecomposedExpressions)
                            {
                                string tableName = tableNameExpression.Key;
                                List<ColumnExpressionParsed> decomposedExpressions = tableNameExpression.Value;

                                if (!tableNameToExpressionsToAdd.ContainsKey(tableName))
                                {
                                    tableNameToExpressionsToAdd[tableName] = new List<ColumnExpressionParsed>();
                                }
                                tableNameToExpressionsToAdd[tableName].AddRange(decomposedExpressions);
                            }
                        }
                    }
                    else
                    {
                        // With one expression the combined column takes the plain axis name and no
                        // column information is recorded; with several, each gets a GUID alias and
                        // a display name.
                        bool isMultiple = conf2.Expressions.Count > 1;
                        // Tracks which category names are still free, so two identical expressions
                        // on one axis are matched to two different display names.
                        HashSet<string> unusedDisplayNames = new HashSet<string>(conf.UnpivotCategoriesMap.Keys);
                        for (int i = 0; i < conf2.Expressions.Count; i++)
                        {
                            AxisExpressionParsed axisExpression = conf2.Expressions[i];

                            AxisExpressionParsed axisExpressionQualified 
                                = axisExpression.QualifyNames(baseTable);

                            if (axisExpressionQualified.IsReferencingMultipleTables(baseTable))
                            {
                                MultipleTablesExpressionDecomposer multipleTablesExpressionDecomposer
                                    = new MultipleTablesExpressionDecomposer(baseTable, replaceFieldFunction);

                                axisExpressionQualified.SyntaxTree.Accept(multipleTablesExpressionDecomposer);

                                ColumnExpressionParsed combineExpression 
                                    = multipleTablesExpressionDecomposer.CombineExpression;

                                string aliasName = conf2.Name;

                                if (isMultiple)
                                {
                                    // Picks the first still-unused category whose mapped
                                    // expression equals this one; First throws
                                    // InvalidOperationException when no unused category matches.
                                    // For two equal expressions the first call takes the first
                                    // matching key and the second call takes the next.
                                    string displayName = conf.UnpivotCategoriesMap.First(kvp => kvp.Value.IsEqualTo(axisExpression, false, true) && unusedDisplayNames.Contains(kvp.Key)).Key;
                                    unusedDisplayNames.Remove(displayName);

                                    aliasName = conf2.Name + "_" + Guid.NewGuid();
                                    columnInformations.Add(new UnpivotColumnInformation(aliasName, displayName, i));
                                }
                                multipleTablesCombineExpressions.Add(new Pair<ColumnExpressionParsed, string>(combineExpression, aliasName));

                                foreach (KeyValuePair<string, List<ColumnExpressionParsed>> tableNameExpression in multipleTablesExpressionDecomposer.TableToDecomposedExpressions)
                                {
                                    string tableName = tableNameExpression.Key;
                                    List<ColumnExpressionParsed> decomposedExpressions = tableNameExpression.Value;

                                    if (!tableNameToExpressionsToAdd.ContainsKey(tableName))
                                    {
                                        tableNameToExpressionsToAdd[tableName] = new List<ColumnExpressionParsed>();
                                    }
                                    tableNameToExpressionsToAdd[tableName].AddRange(decomposedExpressions);
                                }
                            }
                        }
                    }

                    // Axes where nothing was decomposed, and single-expression axes outside the
                    // unpivot case, get no entry in axisToColumns.
                    if (columnInformations.Count > 0)
                    {
                        SortedSet<UnpivotColumnInformation> existingSet;
                        // An axis name already present has the new column information merged into
                        // its existing sorted set.
                        if (axisToColumns.TryGetValue(conf2.Name, out existingSet))
                        {
                            existingSet.AddRange(columnInformations);
                        }
                        else
                        {
                            axisToColumns[conf2.Name] = new SortedSet<UnpivotColumnInformation>(columnInformations);
                        }
                    }
                }

                // Expression columns follow the same decomposition, but the combine alias is the
                // column's own name and they add nothing to axisToColumns.
                foreach (PlotDataExpressionColumnConfiguration conf2 in conf.ValidExpressionColumns)
                {
                    //Only decompose inner if handling the inner queries
                    if (conf2.IsInner && !isInner)
                        continue;

                    AxisExpressionParsed axisExpressionQualified
                        = conf2.Expression.QualifyNames(baseTable);

                    if (axisExpressionQualified.IsReferencingMultipleTables(baseTable))
                    {
                        MultipleTablesExpressionDecomposer multipleTablesExpressionDecomposer
                            = new MultipleTablesExpressionDecomposer(baseTable, replaceFieldFunction);

                        axisExpressionQualified.SyntaxTree.Accept(multipleTablesExpressionDecomposer);

                        ColumnExpressionParsed combineExpression
                            = multipleTablesExpressionDecomposer.CombineExpression;

                        multipleTablesCombineExpressions.Add(new Pair<ColumnExpressionParsed, string>(combineExpression, conf2.ColumnName.Name));

                        foreach (KeyValuePair<string, List<ColumnExpressionParsed>> tableNameExpression in multipleTablesExpressionDecomposer.TableToDecomposedExpressions)
                        {
                            string tableName = tableNameExpression.Key;
                            List<ColumnExpressionParsed> decomposedExpressions = tableNameExpression.Value;

                            if (!tableNameToExpressionsToAdd.ContainsKey(tableName))
                            {
                                tableNameToExpressionsToAdd[tableName] = new List<ColumnExpressionParsed>();
                            }
                            tableNameToExpressionsToAdd[tableName].AddRange(decomposedExpressions);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folds the aggregations left to right: aggregations[0] is the starting source and each
        /// later one is joined using joinColumns at the same index, so joinColumns[0] is never read
        /// for joining. An empty aggregations list throws at the first index access.
        /// </summary>
        static private QuerySource JoinMultipleTables(
                PlotDataConfiguration conf,
                List<QuerySource> aggregations,
                List<Dictionary<string, MatchedColumnRelation>> joinColumns,
                List<Pair<ColumnExpressionParsed, string>> multipleTablesCombineExpressions)
        {
            QuerySource currentSource = aggregations[0];
            // The base name comes from the first aggregation's table, not from conf.DataTable.
            string baseTable = currentSource.TableName;

            for (int i = 1; i < aggregations.Count; i++)
            {
                QuerySource aggregation = aggregations[i];
                Dictionary<string, MatchedColumnRelation> joinColumnDict = joinColumns[i];

                // With no column relation for this table every row is paired with every row of the
                // accumulated source.
                if (joinColumnDict.Count == 0)
                {
                    // We just do cross join here, selectors in QPM will reduce down size
                    currentSource = new QuerySourceFromJoin(conf, currentSource, aggregation, InternalJoinType.CrossJoin, null);
                }
                else
                {
                    StringBuilder joinExpression = new StringBuilder();
                    string separator = string.Empty;
                    foreach (KeyValuePair<string, MatchedColumnRelation> kvp in joinColumnDict)
                    {
                        string columnName = kvp.Key;

                        // When the relation uses keys, only the base-side column name swaps
                        // "_Level" for "_Key", e.g. "Region_Level" becomes "Region_Key"; the
                        // matched side keeps the original key.
                        if (kvp.Value.UseKeyOf)
                        {
                            columnName = columnName.ReplaceOrdinal("_Level", "_Key");
                        }

                        QualifiedName sourceColumnName = new QualifiedName(columnName, baseTable);
                        // Each transform is written over a placeholder column
                        // ColumnRelation.ValueColumnName with an empty table name; renaming puts
                        // the real qualified column in its place, base side under the base table
                        // name and matched side under the aggregation's table.
                        ColumnExpressionParsed sourceColumn = kvp.Value.SourceTransform.RenameColumn(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty), sourceColumnName);

                        QualifiedName matchedColumnName = new QualifiedName(kvp.Key, aggregation.TableName);
                        ColumnExpressionParsed matchedColumn = kvp.Value.MatchedTransform.RenameColumn(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty), matchedColumnName);

                        // The separator is empty for the first pair and " AND " afterwards, so two
                        // relations give "a <=> b AND c <=> d".
                        joinExpression.Append(separator);
                        separator = " AND ";
                        joinExpression.Append(sourceColumn.Expression);
                        joinExpression.Append(" <=> ");
                        joinExpression.Append(matchedColumn.Expression);
                    }


                    currentSource = new QuerySourceFromJoin(conf, currentSource, aggregation, InternalJoinType.InnerJoin, joinExpression.ToString());
                }
            }

            //We must combine back to base table here
            if (aggregations.Count > 1)
            {
                // Projects the joined result again with the base table name as the builder's name
                // so later steps see one source.
                QueryBuilder qbCurrent = QueryBuilder.CreateNonAggregated(baseTable, currentSource);

                foreach (QualifiedName qn in currentSource.ColumnNames)
                {
                    // Columns of the base table are always kept.
                    if (qn.TableName == baseTable)
                    {
                        qbCurrent.AddColumn(qn);
                    }
                    else
                    {
                        //Find if this table comes from one of our joined tables so we do not duplicates
                        HashSet<string> joinedNames = new HashSet<string>();
                        // Finds the first aggregation with this column's table name and takes its
                        // join-key names; if none matches the set stays empty and the column is
                        // kept.
                        for (int i = 0; i < aggregations.Count; i++)
                        {
                            if (aggregations[i].TableName == qn.TableName)
                            {
                                joinedNames = new HashSet<string>(joinColumns[i].Keys);
                                break;
                            }
                        }

                        // A joined table's own join-key columns are dropped, since the base side
                        // already supplies matching values.
                        if (!joinedNames.Contains(qn.Name))
                        {
                            qbCurrent.AddColumn(qn);
                        }
                    }
                }

                // Wrapping in a subquery makes the projected columns the only ones visible to the
                // next step.
                currentSource = new QuerySourceFromSubQuery(conf, qbCurrent.Build());
            }

            //We may combine to base table here
            if (multipleTablesCombineExpressions.Count > 0)
            {
                // Each combine expression becomes a new column under its alias, computed over the
                // joined source.
                QueryBuilder qbCurrent = QueryBuilder.CreateNonAggregated(baseTable, currentSource);

                Set<QualifiedName> qnSet = new Set<QualifiedName>();

                foreach (Pair<ColumnExpressionParsed, string> pair in multipleTablesCombineExpressions)
                {
                    ColumnExpressionParsed cpe = pair.First;
                    string alias = pair.Second;

                    // We qualify field names with base table name, so that extracted names are always qualified
                    ColumnExpressionParsed cpeq = cpe.QualifyNames(baseTable);

                    // Collects every column the combine expressions read; those inputs are left
                    // out of the projection below, so for an alias Y over T1.x and T2.y the output
                    // has Y but neither input.
                    qnSet.AddRange(cpeq.ColumnNamesQualified);

                    ColumnOrigin origin;

                    qbCurrent.AddExpression(cpeq.Expression, alias, out origin);
                }

                foreach (QualifiedName qn in currentSource.ColumnNames)
                {
                    if (qnSet.Contains(qn)) continue;

                    qbCurrent.AddColumn(qn);
                }

                currentSource = new QuerySourceFromSubQuery(conf, qbCurrent.Build());
            }
            return currentSource;
        }

        static private QuerySource AddFilterRules(
                PlotDataConfiguration conf,
                QuerySource viewSource,
                string viewNamePrefix,
                bool inner)
        {
            // Configurations without filter-rule support get their source back unchanged.
            if (!conf.SupportsFilterRules)
            {
                return viewSource;
            }

            QuerySource currentSource = viewSource;
            // Feature columns are added before rule columns; note that the early return below
            // hands back viewSource, so these feature columns are dropped when there are no filter
            // rules.
            if (conf.PrunedFeatureMapDefinitions.Count > 0)
            {
                currentSource = PlotDataQueryGenerator.AddFeatureColumns(conf, viewSource, true);
            }

            string ruleIndexViewSuffix = "WithFilterRuleIndex";
            // The builder passes every source column through and AddRuleColumns adds the
            // rule-index columns, reporting through hasFilterRules whether any filter rule exists.
            QueryBuilder qbCurrent = QueryBuilder.CreateNonAggregated(viewNamePrefix + ruleIndexViewSuffix, currentSource);
            qbCurrent.PropagateAllSourceColumns();

            bool hasFilterRules;
            Query ruleQuery = AddRuleColumns(conf, currentSource, viewNamePrefix + ruleIndexViewSuffix, qbCurrent, inner, true, out hasFilterRules);

            if (!hasFilterRules)
            {
                return viewSource;
            }

            // Collect the indices of the filter rules whose matched rows are kept
            StringBuilder keptIndices = new StringBuilder();
            // Filter rules are numbered from 1 in RuleDefinitions order; only rules that do not
            // hide matched items contribute their number to the kept list.
            bool hasKeptIndex = false;
            int ruleIndex = 1;
            bool hideMatchedItems = false;
            foreach (RuleDefinition rule in conf.RuleDefinitionConfiguration.RuleDefinitions.Where(d => d.IsFilterRule))
            {
                // After the loop this holds the flag of the last filter rule only, and that alone
                // decides whether index 0 is kept.
                hideMatchedItems = rule.HideMatchedItems;
                if (!rule.HideMatchedItems)
                {
                    if (hasKeptIndex)
                    {
                        keptIndices.Append(',');
                    }
                    else
                    {
                        hasKeptIndex = true;
                    }
                    keptIndices.Append(ruleIndex);
                }
                ruleIndex++;
            }

            // Example: three filter rules with HideMatchedItems false, true, true give "1" from
            // the loop, then the last rule's true flag appends ", 0" for "1, 0".
            if (hideMatchedItems)
            {
                if (hasKeptIndex)
                {
                    keptIndices.Append(", ");
                }
                keptIndices.Append('0');
            }

            string indexList = keptIndices.ToString();
            QuerySourceFromSubQuery ruleSource = new QuerySourceFromSubQuery(conf, ruleQuery);

            string filterExpression;
            // The list is empty only when the loop saw no filter rule; the filter is then the
            // literal "false" and no rows pass.
            if (string.IsNullOrEmpty(indexList))
            {
                filterExpression = "false";
            }
            else
            {
                // Keeps rows whose "Filtering" rule-index column, qualified with the rule
                // subquery's table name, is in the list, e.g. "... in (1, 0)".
                filterExpression = ExpressionUtilities.EscapeQualifiedName(PlotDataModelNames.GetRuleIndexColumnName("Filtering"), ruleSource.TableName) + " in (" + indexList + ")";
            }

            qbCurrent = new QueryBuilder("FilteredByRules", ruleSource, filterExpression, false, false);
            // Every column reaches the result except the trellis feature-map column added for rule
            // evaluation.
            qbCurrent.PropagateAllSourceColumnsExcept("Feature_TRELLIS_FEATURE_MAP");

            return new QuerySourceFromSubQuery(conf, qbCurrent.Build());
        }
    }
}
