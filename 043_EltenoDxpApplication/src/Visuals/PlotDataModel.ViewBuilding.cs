using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// The data model that represents a plot.
    /// </summary>
    internal sealed partial class PlotDataModel : DocumentNode
    {
        /// <summary>
        /// Generates the iteration, <see cref="PlotDataConfiguration.FilteringSchemeColumnName">filtering</see>,
        /// and local join rule index columns, returning them in a view described by
        /// the supplied <paramref name="viewName"/> and <paramref name="viewSource"/>
        /// objects.
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="viewSource"></param>
        /// <param name="viewName"></param>
        /// <param name="builder">Query builder holding query in-progress.</param>
        /// <param name="inner">True if should only perform calculations belonging to an inner view.</param>
        /// <param name="isFilterStage">True to generate only rule columns used for filtering replacement.</param>
        /// <param name="rulesAdded"></param>
        private static Query AddRuleColumns(PlotDataConfiguration conf, QuerySource viewSource, string viewName, QueryBuilder builder, bool inner, bool isFilterStage, out bool rulesAdded)
        {
            rulesAdded = false;

            Dictionary<string, List<string>> filteringRuleIndicesMap = new Dictionary<string, List<string>>();

            Set<string> ruleColumnNames = new Set<string>();

            string baseTableName = viewSource.TableName;

            // Controls whether boolean columns references in a rule expression are retained in the final views
            bool keepBooleanColumns = conf.RuleDefinitionConfiguration.KeepBooleanColumns;

            // Adds expression for each multi-value rule column to view
            {
                bool multiCalcColumnsAdded = false;
                bool colNameSmearingColumnsNeeded = false;

                ColumnOrigin colOrigin = default(ColumnOrigin);
                foreach (RuleDefinition rule in conf.RuleDefinitionConfiguration.RuleDefinitions)
                {
                    // Filter rules are built only in the filter stage and other rules only outside
                    // it, so each rule is emitted in exactly one stage.
                    if (rule.IsFilterRule != isFilterStage)
                    {
                        continue;
                    }

                    // Inner rules are skipped when building the outer view, but rules that are not
                    // inner are still built for inner views.
                    if (rule.IsInner && !inner)
                    {
                        continue;
                    }

                    // add multi-aggregations to view
                    if (rule.UsesMultiCalculations)
                    {
                        foreach (KeyValuePair<string, ColumnExpressionParsed> kvp in rule.MultiAggregations)
                        {
                            ColumnExpressionParsed expr = kvp.Value;
                            Set<string> exprTableNames = expr.TableNames;

                            if (exprTableNames.Count > 0)
                            {
                                if (exprTableNames.Count > 1)
                                {
                                    throw ExceptionHelper.InvalidOperation("Expected only one table reference in rule expression");
                                }

                                // Rule expressions may refer to one table only, which is renamed
                                // to the view's source table so the reference resolves in this
                                // query.
                                expr = expr.RenameTable(exprTableNames.First(), viewSource.TableName);
                            }

                            string aggName = kvp.Key;
                            builder.AddExpression(expr.WithAlias(aggName), rule.GetMultiAggregationType(aggName, out colOrigin), colOrigin);
                            multiCalcColumnsAdded = true;
                        }
                    }

                    // check if we'll need to add the column name smearing columns (they're only needed for partial substitution)
                    if (rule.NeedsColumnNameSmearing)
                    {
                        colNameSmearingColumnsNeeded = true;
                    }
                }

                // multi-aggregations added, need to make new, non-aggregated QuerySource
                if (multiCalcColumnsAdded)
                {
                    // The multi-aggregations are wrapped in a subquery so the later rule
                    // conditions can refer to their aliases as plain columns on a non-aggregated
                    // source.
                    baseTableName = viewName;
                    QuerySourceFromSubQuery subQuery = new QuerySourceFromSubQuery(conf, builder.Build());
                    builder = QueryBuilder.CreateNonAggregated(baseTableName, subQuery);

                    // propagate over all columns
                    builder.PropagateAllSourceColumns();
                }

                string firstUnpivotedValueColumnName = string.Empty;

                // smear the value of first instance of unpivoted value over all instances of the unpivot column
                // to handle cases in which aggregated column doesn't have a matching unpivot instance
                if (conf.HasColumnNames & colNameSmearingColumnsNeeded)
                {
                    QualifiedName unpivotIdCol = new QualifiedName("__UnpivotId__", baseTableName);
                    firstUnpivotedValueColumnName = string.Format(CultureInfo.InvariantCulture, "__First{0}", unpivotIdCol.Name);

                    builder.AddExpression(
                        string.Format(CultureInfo.InvariantCulture,
                            "First({0}) OVER ({1}, {2})",
                            ExpressionUtilities.EscapeQualifiedName(unpivotIdCol),
                            ExpressionUtilities.EscapeQualifiedName("__Subset__", baseTableName),
                            ExpressionUtilities.EscapeQualifiedName("__PivotId__", baseTableName)),
                        firstUnpivotedValueColumnName,
                        out colOrigin);

                    baseTableName = viewName;
                    QuerySourceFromSubQuery subQuery = new QuerySourceFromSubQuery(conf, builder.Build());
                    builder = QueryBuilder.CreateNonAggregated(baseTableName, subQuery);

                    // propagate over all columns
                    builder.PropagateAllSourceColumns();
                }

                Set<string> aggregatedColumnAliases = new Set<string>();

                // add expression for each rule condition column to view
                foreach (RuleDefinition rule in conf.RuleDefinitionConfiguration.RuleDefinitions)
                {
                    if (rule.IsFilterRule != isFilterStage)
                    {
                        continue;
                    }

                    if (rule.IsInner && !inner)
                    {
                        continue;
                    }

                    // Set only when a rule passes both stage filters, so callers learn whether any
                    // condition column exists.
                    rulesAdded = true;

                    // adds expression for rule condition columns to view
                    var addRulesWithAndColumn = rule.Conditions.Count > 1;

                    string ruleOneExpressionStr = rule.RuleId.ToString();

                    // Conditions, ConditionOrigins and ColumnStrings are read by the same
                    // position, so the three lists must stay the same length and order.
                    int expressionIndex = 0;
                    foreach (string ruleConditionStr in rule.ColumnStrings)
                    {
                        string ruleIndexName = ruleOneExpressionStr;

                        if (addRulesWithAndColumn)
                        {
                            // With several conditions the alias includes the position and
                            // condition text, e.g. rule 7, second condition "X" gives "7_1_X", so
                            // the aliases of one rule do not collide.
                            ruleIndexName = ruleOneExpressionStr + "_" + expressionIndex + "_" + ruleConditionStr;
                        }

                        ColumnExpressionParsed exprParsed = rule.Conditions[expressionIndex];
                        ColumnOrigin origin = rule.ConditionOrigins[expressionIndex];

                        if (exprParsed != null)
                        {
                            Set<string> exprTableNames = exprParsed.TableNames;

                            if (exprTableNames.Count > 0)
                            {
                                if (exprTableNames.Count > 1)
                                {
                                    throw ExceptionHelper.InvalidOperation("Expected only one table reference in rule expression");
                                }

                                // After a subquery wrap the base table name becomes viewName, so a
                                // condition that names the original table is renamed to match.
                                if (exprTableNames.First() != baseTableName)
                                {
                                    exprParsed = exprParsed.RenameTable(exprTableNames.First(), baseTableName);
                                }
                            }
                        }
                        else
                        {
                            // If this is  a rule that for some reason post transform doesn't have a column and is not identified as needing smearing.
                            exprParsed = new ColumnExpressionParsed(ParsedSelectItem.Cast(ParsedSelectItem.Null, DataType.Boolean));
                            origin = ColumnOrigin.InvalidConstant(DataType.Boolean);
                        }

                        // create expression that smears the expression out over all
                        // instances of all unpivot columns
                        if (conf.HasColumnNames && rule.NeedsColumnNameSmearing)
                        {
                            // Keeps the condition value only on the row whose unpivot id equals
                            // the first unpivot id in its subset and pivot group, and null
                            // elsewhere; the MAX OVER pass below then spreads that value to every
                            // instance.
                            exprParsed = new ColumnExpressionParsed(
                                ParsedSelectItem.If(
                                    ParsedSelectItem.Equal(
                                        ParsedSelectItem.Column(new QualifiedName("__UnpivotId__", baseTableName)),
                                        ParsedSelectItem.Column(new QualifiedName(firstUnpivotedValueColumnName, baseTableName))),
                                    exprParsed.SyntaxTree,
                                    ParsedSelectItem.Null));

                            // Only smeared columns are recorded here, and only they get the MAX
                            // OVER pass.
                            ruleColumnNames.Add(ruleIndexName);
                        }

                        // Filter-stage conditions all share one "Filtering" scheme, while other
                        // rules are grouped by their condition string, so each distinct string
                        // gets its own index column.
                        string filteringSchemeType = isFilterStage ? "Filtering" : ruleConditionStr;

                        List<string> ruleIndexMaps;
                        if (!filteringRuleIndicesMap.TryGetValue(filteringSchemeType, out ruleIndexMaps))
                        {
                            ruleIndexMaps = new List<string>();
                            filteringRuleIndicesMap[filteringSchemeType] = ruleIndexMaps;
                        }

                        builder.AddExpression(exprParsed.WithAlias(ruleIndexName), DataType.Boolean, origin);
                        aggregatedColumnAliases.Add(ruleIndexName);
                        // A condition that is the literal true is recorded as "true" rather than a
                        // column reference, which lets the index column collapse to the constant 1
                        // below.
                        if (exprParsed.IsLiteral && (bool)exprParsed.GetLiteralValue())
                        {
                            ruleIndexMaps.Add("true");
                        }
                        else
                        {
                            ruleIndexMaps.Add(ExpressionUtilities.EscapeQualifiedName(ruleIndexName, viewName));
                        }
                        expressionIndex++;
                    }
                }

                // finalize joins made in rule expressions
                QuerySource source = new QuerySourceFromSubQuery(conf, builder.Build());

                QuerySource addMaxColumnsViewSource;

                // The extra MAX OVER view is built only when some condition needed smearing;
                // otherwise the source is used directly.
                if (ruleColumnNames.Count > 0)
                {
                    builder = QueryBuilder.CreateNonAggregated(viewName, source);

                    foreach (QualifiedName colName in source.ColumnNames)
                    {
                        // max-across all instances of prop column-containing columns
                        if (ruleColumnNames.Contains(colName.Name))
                        {
                            builder.AddExpression(
                                string.Format(CultureInfo.InvariantCulture, "MAX({0}) OVER ({1}, {2})",
                                    ExpressionUtilities.EscapeQualifiedName(colName),
                                    ExpressionUtilities.EscapeQualifiedName("__Subset__", colName.TableName),
                                    ExpressionUtilities.EscapeQualifiedName("__PivotId__", colName.TableName)),
                                colName.Name,
                                out colOrigin);
                        }
                        else
                        {
                            builder.AddColumn(colName);
                        }
                    }

                    addMaxColumnsViewSource = new QuerySourceFromSubQuery(conf, builder.Build());
                }
                else
                {
                    addMaxColumnsViewSource = source;
                }

                // select all columns in the last view, but don't select
                // them in the index maps
                builder = QueryBuilder.CreateNonAggregated(viewName, addMaxColumnsViewSource);
                foreach (var colName in addMaxColumnsViewSource.ColumnNames)
                {
                    // Condition columns are dropped from the final view unless KeepBooleanColumns
                    // is set, and the helper first-unpivot column is always dropped; the index
                    // columns below still refer to them through the inner view.
                    if (keepBooleanColumns || !aggregatedColumnAliases.Contains(colName.Name))
                    {
                        if (colName.Name != firstUnpivotedValueColumnName)
                        {
                            builder.AddColumn(colName);
                        }
                    }
                }

                // add all filtering rule columns
                foreach (KeyValuePair<string, List<string>> kvp in filteringRuleIndicesMap)
                {
                    string colName = PlotDataModelNames.GetRuleIndexColumnName(kvp.Key);
                    var colExpressions = kvp.Value;
                    // A lone "true" entry means this scheme's only condition is the literal true,
                    // so every row matches index 1 and no CASE is needed.
                    if (colExpressions.Count == 1 && colExpressions[0].Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.AddExpression("1", colName, out colOrigin);
                        continue;
                    }

                    // Builds "CASE WHEN SN(a, false) THEN 1 WHEN SN(b, false) THEN 2 ELSE 0 END":
                    // the value is the 1-based position of the first true condition, null
                    // conditions count as false, and 0 means no condition matched. With three
                    // conditions where only the second holds, the column is 2.
                    StringBuilder sb = new StringBuilder();
                    int indexVal = 1;
                    sb.Append("CASE");
                    foreach (var colExpression in colExpressions)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, " WHEN SN({0}, false) THEN {1}", colExpression, indexVal);
                        indexVal++;
                    }
                    sb.Append(" ELSE 0 END");
                    builder.AddExpression(sb.ToString(), colName, out colOrigin);
                }
            }

            return builder.Build();
        }

        /// Generates and stores the "Final_Bar_Statistics" view containing the totals that should appear as width and height on bar statistics per break.
        private void GenerateBarStatisticsView(string viewNamePrefix, PlotDataConfiguration conf, QuerySource mainView)
        {
            // Without aggregating columns no bar statistics view is created, and any earlier one
            // stays cleared because views is cleared before a build.
            if (conf.AggregatingColumnsForBarStatisticsView == null)
            {
                return;
            }

            QuerySourceFromSubQuery viewSource = PlotDataQueryGenerator.GenerateBarStatisticsView(conf, mainView, conf.AggregatingColumnsForBarStatisticsView);

            if (viewSource == null)
            {
                return;
            }

            QueryBuilder builder = QueryBuilder.CreateNonAggregated(viewNamePrefix + "_Final_Bar_Statistics", viewSource);
            builder.PropagateAllSourceColumns();

            views[viewNamePrefix + BarStatisticsViewKey] = builder.Build().CreateView(conf.DataTable, new List<DataSelection> { }, DataViewType.BarStatistics);
        }

        /// <summary>
        /// Create tables representing the scales xo and yo over the whole data set...
        /// </summary>
        /// <param name="viewNamePrefix"></param>
        /// <param name="baseView">The source with the columns over which summaries should be calculated.</param>
        /// <param name="conf"></param>
        /// <param name="isInner"></param>
        private void CreateContinuousScaleTables(string viewNamePrefix, QuerySource baseView, PlotDataConfiguration conf, bool isInner)
        {
            // for calculating the limits of a continuous axis over the whole data set.
            // Used when a) scaling limits are on and b) multiaxis is unchecked
            foreach (var axis in conf.ContinuousNonEmptyAxisConfigurations)
            {
                // Inner and outer scale tables are created in separate calls, and binned
                // continuous axes get none.
                if (axis.IsInner != isInner) continue;
                if (axis.IsContinuousBinning) continue;
                {
                    Query finalQuery = PlotDataQueryGenerator.CreateContinuousScaleTable(axis, baseView, conf);

                    string finalTableName2 = PlotDataModelNames.GetFilteredContinuousScaleTableName(viewNamePrefix, axis.Name);
                    CreateViewFromQuery(conf.DataTable, finalTableName2, finalQuery, DataViewType.ContinuousScaleTable);
                }
            }
        }

        /// <summary>
        /// Perform the actual building of the data views in this data model.
        /// </summary>
        private void PerformBuildViews()
        {
            using (Timing.BeginBlock("PlotDataModel.Build"))
            {
                PerformBuildViewsCount++;
                PlotDataConfiguration conf = GetDataConfiguration();

                // Views and the result are reset first so a build that fails or finds the
                // configuration invalid never exposes views from a previous build.
                views.Clear(); // Clear all views from this data model.
                BuildResult = null;

                Dictionary<string, string> errorsMap = conf.Errors;
                ColumnNameMap columnNameMap = new ColumnNameMap(conf.ColumnNameMap);

                if (conf.IsValid)
                {
                    CorePerformanceCounters.Visualization.IncreasePlotDataModelBuildCount();

                    Exception caughtException = null;

                    try
                    {
                        List<int> prefix = new List<int>();
                        BuildConfigurationViews(conf, prefix);
                    }
                    catch (ExpressionException expressionException)
                    {
                        caughtException = expressionException;
                    }
                    catch (ArgumentException argumentException)
                    {
                        caughtException = argumentException;
                    }
                    catch (CanceledException)
                    {
                        throw;
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("PerformBuildViews failed.", exception);
                        throw;
                    }

                    if (caughtException != null)
                    {
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.Info("Exception caught in PerformBuildViews.", caughtException);
                        }

                        string errorMessage = ExceptionHelper.GetUserMessage(caughtException);

                        // Only the first build error message is kept under this key.
                        if (!errorsMap.ContainsKey("BuildConfigurationViews"))
                        {
                            errorsMap.Add("BuildConfigurationViews", errorMessage ?? caughtException.Message);
                        }

                        // In the case of any build view errors, always clear all
                        // data views. This will prevent leaking of state such as
                        // pivot ids. This is the only way to guarantee that we
                        // don't leave the data model in a half-baked construction
                        // result.
                        views.Clear();
                    }
                }

                // A result is produced even when the configuration is invalid or the build failed,
                // so errors can be shown.
                BuildResult = new PlotDataBuildResult(columnNameMap.DisplayNameToName, errorsMap, conf.UnpivotAxisConfiguration, conf.UnpivotCategories);
            }
        }

        /// <summary>
        /// Traverse <paramref name="conf"/> as well as any additional data configurations
        /// recursively, adding a data model for each one.
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="prefix"></param>
        /// <exception cref="ApplicationException">Plot data configuration could not be built.</exception>
        private void BuildConfigurationViews(PlotDataConfiguration conf, List<int> prefix)
        {
            // Nested configurations get prefixes from their path, e.g. path [0, 2] gives "0.2_",
            // and the top level gets none.
            string prefixAsString = prefix.Count > 0 ? string.Join(".", prefix) + "_" : string.Empty;

            BuildViews(prefixAsString, conf);

            // Build shadow view if needed
            if (conf.GenerateShadowView)
            {
                PlotDataConfiguration shadowConf = new PlotDataConfiguration(conf, "Shadow" + conf.ViewName);
                BuildViews(prefixAsString + "Shadow", shadowConf);
            }

            // Build grand total views if needed
            if (conf.TotalsDefinition.GrandTotalDefinitions.Count > 0)
            {
                foreach (PlotDataConfiguration grandTotalConf in conf.GetGrandTotalConfigurations())
                {
                    // Grand-total configurations with no valid expression columns are skipped, so
                    // they produce no view.
                    if (grandTotalConf.ValidExpressionColumns.Count <= 0)
                    {
                        continue;
                    }

                    string viewName = grandTotalConf.ViewName + "Total";
                    BuildViews(prefixAsString + viewName, grandTotalConf);
                }
            }

            // Build feature statistics views if needed
            if (conf.FeatureStatisticsDefinitions.Count > 0)
            {
                foreach (Pair<PlotDataConfiguration, IList<FeatureMapDefinition>> pair in conf.GetFeatureStatisticsConfigurations())
                {
                    string prefixWithinMainConf = "FeatureStatistics" + pair.First.ViewName;
                    BuildViews(prefixAsString + prefixWithinMainConf, pair.First, pair.Second);
                }
            }

            // prefix is shared across recursion: this level's slot is appended, deeper entries
            // added by the recursive call are trimmed, and the slot is incremented so siblings get
            // 0, 1, 2 and so on.
            var numberOfAdditionalConfigs = prefix.Count;
            prefix.Add(0);
            foreach (PlotDataConfiguration additionalConfig in conf.AdditionalDataConfigurations)
            {
                BuildConfigurationViews(additionalConfig, prefix);
                prefix.RemoveRange(numberOfAdditionalConfigs + 1, prefix.Count - (numberOfAdditionalConfigs + 1));
                prefix[numberOfAdditionalConfigs]++;
            }
        }

        /// <summary>
        /// Build all views required to build the given plot.
        /// </summary>
        /// <param name="viewNamePrefix">A prefix which identifies the configuration to be built.</param>
        /// <param name="conf"></param>
        /// <param name="featureIndexMapFromMainViewDefinitions">In case this is a feature map view, computed feature definitions will be provided from the main view.</param>
        private void BuildViews(string viewNamePrefix, PlotDataConfiguration conf, IList<FeatureMapDefinition> featureIndexMapFromMainViewDefinitions = null)
        {
            QuerySource baseView = BuildView(viewNamePrefix, conf, null, featureIndexMapFromMainViewDefinitions);
            GenerateBarStatisticsView(viewNamePrefix, conf, baseView);
            CreateContinuousScaleTables(viewNamePrefix, baseView, conf, false);

            if (conf.HasInner)
            {
                // The inner view is built on top of the outer base view, so the outer one must be
                // built first.
                QuerySource innerBaseView = BuildView(viewNamePrefix + "Inner", conf, baseView, featureIndexMapFromMainViewDefinitions);
                GenerateBarStatisticsView(viewNamePrefix + "Inner", conf, innerBaseView);
                CreateContinuousScaleTables(viewNamePrefix + "Inner", innerBaseView, conf, true);
            }
        }
    }
}
