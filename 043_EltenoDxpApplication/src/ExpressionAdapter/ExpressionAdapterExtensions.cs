using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Globalization;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    /// <summary>
    /// Static class that provides extension methods for the IPlotExpressionAdapter interface.
    /// </summary>
    static class ExpressionAdapterExtensions
    {
        #region GetParameterizedTooltip
        /// <summary>
        /// Returns the tooltip to show when an expression is parameterized.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <returns>Returns null if the exression is not parameterized. Otherwise, returns a localized tooltip with the expression text.</returns>
        public static string GetParameterizedTooltip(this IExpressionAdapter adapter)
        {
            // If the expression isn't parameterized, return null.
            if (!adapter.IsParameterized)
                return null;

            // Return a tooltip with the expression text.
            return Localization.Format(Properties.Resources.AxisTray_ParameterizedTooltip, adapter.Expression);
        } 
        #endregion

        #region GetDefaultDisplayName
        /// <summary>
        /// Gets the default display name of the expression at the given index.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="expressionIndex">Index of the expression.</param>
        /// <returns>The display name.</returns>
        /// <remarks>When the property <see cref="IExpressionAdapter.DisplayName"/> is <code>null</code>, this will returns the actual display name, otherwise it returns the display name property.</remarks>
        public static string GetDefaultDisplayName(this IExpressionAdapter adapter, int expressionIndex, bool excludeAlias, bool useShortName)
        {
            AxisExpressionParsed expression = adapter.InternalExpressions.AxisExpressions[expressionIndex];
            // Without a visualization no axis name map is passed.
            return expression.GetDisplayName(adapter.DataTable, excludeAlias, useShortName, adapter.Visualization?.GetAxisNameMap());
        } 
        #endregion

        #region SupportsAggregation
        /// <summary>
        /// Determines whether the visualization supports aggregation in the specified adapter.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <returns>
        ///   <c>true</c> if the visualization supports aggregation in the specified adapter; otherwise, <c>false</c>.
        /// </returns>
        public static bool SupportsAggregation(this IExpressionAdapter adapter)
        {
            // Check if visualization supports aggregation.
            if (adapter.Visualization != null && !adapter.Visualization.IsAggregationEnabled())
                return false;

            // Check if axis supports aggregation
            if (adapter.Node is Axis axis && !axis.Configuration.SupportsAggregation)
                return false;

            // Check if expression is an aggregation.
            return adapter.IsAggregationEnabled;
        }
        #endregion

        #region SupportsAutoBinning
        /// <summary>
        /// Determines whether the expression at the specified index supports auto binning in the specified adapter.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="index">The index of the expression to test.</param>
        /// <returns>
        ///   <c>true</c> if the expression supports auto binning in the specified adapter; otherwise, <c>false</c>.
        /// </returns>
        public static bool SupportsAutoBinning(this IExpressionAdapter adapter, int index)
        {
            if (index < 0 || index >= adapter.InternalExpressions.AxisExpressions.Count)
                return false;

            AxisExpressionParsed axisExpression = adapter.InternalExpressions.AxisExpressions[index];
            // Simple binning is accepted before any table or column checks.
            if (axisExpression.IsSimpleBinning)
                return true;

            if (axisExpression.ColumnNamesQualified.Count == 0)
                return false;

            DataTable dataTable = adapter.DataTable;
            if (dataTable == null || !dataTable.Capabilites.SupportsBinning)
                return false;

            // If columns belong to different data tables, the expression cannot contain both columns. See test 36101
            foreach(QualifiedName qualifiedName in axisExpression.ColumnNamesQualified)
            {
                // Table names are compared ignoring case. A column from another table makes auto
                // binning unavailable.
                if (qualifiedName.HasTableName && !qualifiedName.TableName.Equals(dataTable.Name, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            // Auto binning is offered only on data axes that have a categorical part.
            if (!(adapter.Node is IDataAxis axis) || axis.Categorical == null)
                return false;

            if (adapter.Visualization == null)
                return false;

            if (TryGetFirstDataColumn(adapter, index, out var firstDataColumn) == false)
                return false;

            DataType dataType = firstDataColumn.DataType;

            // For external tables only numeric columns are offered. In-memory tables also allow
            // time and TimeSpan columns.
            if (dataTable.IsExternal)
                return dataType.IsNumeric;
            else
                return dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan;
        }
        #endregion

        #region TryGetFirstDataColumn
        /// <summary>
        /// Tries to get the first data column.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="index">The index.</param>
        /// <param name="dataColumn">The data column.</param>
        /// <returns><c>true</c> if successful otherwise <c>false</c></returns>
        public static bool TryGetFirstDataColumn(this IExpressionAdapter adapter, int index, out DataColumn dataColumn)
        {
            dataColumn = null;

            if (index < 0 || index >= adapter.InternalExpressions.AxisExpressions.Count)
                return false;

            AxisExpressionParsed axisExpression = adapter.InternalExpressions.AxisExpressions[index];
            DataTable dataTable = adapter.DataTable;

            if (dataTable == null)
                return false;

            DataManager dataManager = dataTable.Context.GetAncestor<DataManager>();

            if (dataManager == null)
                return false;

            // If columns belong to different data tables, the expression cannot contain both columns. See test 36101
            foreach (QualifiedName qualifiedName in axisExpression.ColumnNamesQualified)
            {
                // A column without a table name is looked up in the adapter's table. Columns whose
                // table or name cannot be found are skipped, and the first column that resolves is
                // returned.
                DataTable referencedDataTable = dataTable;
                if (qualifiedName.HasTableName)
                {
                    if (!dataManager.Tables.TryGetValue(qualifiedName.TableName, out referencedDataTable))
                        referencedDataTable = null;
                }

                if (referencedDataTable != null && referencedDataTable.Columns.TryGetValue(qualifiedName.Name, out dataColumn))
                    return true;
            }

            return false;
        }
        #endregion

        #region TryMergeIntoHierarchy

        /// <summary>
        /// Attempts to replace current expression with casted list of simple columns into a hierarchy with prune hierarchy expression.
        /// </summary>
        /// <param name="expressionAdapter"></param>
        /// <returns>True if method succeeds. False if method cannot succeed because of problems.</returns>
        public static bool TryMergeIntoHierarchy(this IExpressionAdapter expressionAdapter, bool onlyTestIfPossible = false)
        {
            //BEGIN EARLY EXIT TESTS

            DataTable dataTable = expressionAdapter.DataTable;
            // A merge needs a valid type-checked expression, a categorical axis, at least two axis
            // expressions, and a table that does not aggregate implicitly. It is also refused
            // while a multi-selection has mixed values.
            if (dataTable == null ||
                !expressionAdapter.TypeChecked.IsValid ||
                !expressionAdapter.AllowCategorical ||
                expressionAdapter.InternalExpressions.AxisExpressions.Count < 2 ||
                dataTable.Capabilites.PerformsImplicitAggregation ||
                ((expressionAdapter as IMultiSelectExpressionAdapter)?.IsIndeterminate ?? false))
            {
                return false;
            }

            //END EARLY TESTS


            string hierarchyName = String.Empty;

            string hierarchyNameSeparator = String.Empty;
            List<string> expressions = new List<string>();

            bool canBinDateTime = true;
            string binByHierarchyName = string.Empty;
            string binByLevelsExpression = string.Empty;
            string binByLevelsSeparator = string.Empty;
            int index = 0;

            foreach (AxisExpressionParsed expression in expressionAdapter.InternalExpressions.AxisExpressions)
            {
                // Any column qualified with a table other than the adapter's table stops the
                // merge, because the hierarchy column is created in the adapter's table.
                if (expression.ColumnNamesQualified.Any(c => c.HasTableName && c.TableName != dataTable.Name))
                    return false;

                // This stays true only while every axis expression is a simple time level. Line
                // 259 also clears it when two time levels refer to different columns.
                canBinDateTime &= expression.IsSimpleTimeLevel;

                if (expression.IsSimplePrunedHierarchyLevel && expression.PrunedHierarchyParameters != null)
                {
                    //Flatten PruneHierarchy
                    string cH = expression.PrunedHierarchyParameters.HierarchyName;
                    // A pruned hierarchy axis is replaced by all the level expressions of its
                    // hierarchy column, so that its levels become levels of the new hierarchy.
                    DataColumn cHCol = dataTable.Columns[cH];
                    expressions.AddRange(cHCol.As<HierarchyColumn>().HierarchyDefinition.LevelExpressions);
                }
                else if (expression.IsBinByDateTime)
                {
                    BinByDateTimeParameters binByDateTimeParameters = expression.BinByDateTimeParameters;

                    // A date-time binning without parameters cannot be expanded into levels, so
                    // the merge is refused.
                    if (binByDateTimeParameters == null)
                        return false;

                    string columnName = expression.ColumnNamesQualified.First().Name;

                    for (int i = 0; i < binByDateTimeParameters.Levels.Levels.Count; i++)
                    {
                        // Each date-time level becomes its own level expression with an alias made
                        // from the column and level. For example, level Year on column Order Date
                        // gives Year(Order Date) AS "Order Date (Year)", with the identifiers
                        // escaped.
                        string levelName = binByDateTimeParameters.Levels.Levels[i] + "(" + ExpressionUtilities.EscapeIdentifier(columnName) + ")";
                        string newAlias = String.Format(CultureInfo.InvariantCulture, "{0} ({1})", columnName, binByDateTimeParameters.Levels.Levels[i]);
                        expressions.Add(levelName + " AS " + ExpressionUtilities.EscapeIdentifier(newAlias));
                    }
                }
                else if (expression.IsSimpleColumn)
                {
                    //Normal column
                    string newColName = expressionAdapter.GetDisplayName(index, true, false);
                    expressions.Add(ExpressionUtilities.EscapeIdentifier(expression.ColumnNamesQualified.First().Name) + " AS " + ExpressionUtilities.EscapeIdentifier(newColName));
                }
                else if (expression.IsSimpleTimeLevel && expression.ColumnNamesQualified.Count == 1)
                {
                    //Time level
                    string columnName = expression.ColumnNamesQualified.First().Name;

                    if (String.IsNullOrEmpty(binByHierarchyName))
                        binByHierarchyName = columnName;
                    else if (columnName != binByHierarchyName)
                        canBinDateTime = false;

                    string newName = expressionAdapter.GetDisplayName(index, true, false);
                    expressions.Add(expression.PrettyPrint() + " AS " + ExpressionUtilities.EscapeIdentifier(newName));

                    TimeHierarchyLevel level = default;
                    if (expression.TryGetSimpleTimeHierarchyLevel(out level))
                    {
                        // The collected levels are joined with "." in axis order, for example
                        // "Year.Quarter.Month". A level that TryGetSimpleTimeHierarchyLevel cannot
                        // resolve is left out of the string.
                        binByLevelsExpression += binByLevelsSeparator + level.ToString();
                        binByLevelsSeparator = ".";
                    }
                }
                else
                {
                    //Not recognized. Return false.
                    return false;
                }

                // Time levels use the full display name in the hierarchy name, and the other
                // expressions use the short name. The alias is included here, unlike the level
                // aliases above.
                hierarchyName += hierarchyNameSeparator + expressionAdapter.GetDisplayName(index, false, !expression.IsSimpleTimeLevel);
                hierarchyNameSeparator = " » ";
                index++;
            }

            if (canBinDateTime)
            {
                if (onlyTestIfPossible == false)
                    expressionAdapter.Expression = "<BinByDateTime(" + ExpressionUtilities.EscapeIdentifier(binByHierarchyName) + ",\"" + binByLevelsExpression + "\", " + (expressionAdapter.InternalExpressions.AxisExpressions.Count - 1) + ")>";

                return true;
            }


            // The name comes from the joined display names, such as "A » B » C". CreateUniqueName
            // makes sure the new column does not clash with an existing one. The name is only used
            // if no matching hierarchy is found below.
            string uniqueColumnName = dataTable.Columns.CreateUniqueName(hierarchyName);

            //Remove duplicates expressions whilst preserving order
            List<string> calculatedExpressions = expressions;
            // The same level can be produced twice, for example when a flattened pruned hierarchy
            // already contains a column that also appears on its own. Only the first occurrence is
            // kept, so the level order follows the axis order.
            Set<string> addedExpressions = new Set<string>();
            expressions = new List<string>();
            foreach (string innerExpression in calculatedExpressions)
            {
                if (!addedExpressions.Contains(innerExpression))
                {
                    expressions.Add(innerExpression);
                    addedExpressions.Add(innerExpression);
                }
            }
            // A hierarchy needs at least two distinct levels. If duplicates leave one or none,
            // nothing is merged.
            if (expressions.Count <= 1)
                return false;

            // Test mode stops here, before any column is created or the expression changes. All
            // checks above still run, so the answer matches a real merge.
            if (onlyTestIfPossible)
                return true;

            // An existing hierarchy column is reused only when its level expressions are the same
            // as the new ones, in the same order and compared as exact strings. This prevents
            // repeated merges from adding copies of the same hierarchy.
            DataColumn hierarchy = dataTable.Columns.FindFirst(dataColumn =>
            {
                if (dataColumn.IsHierarchyColumn == false)
                    return false;

                IList<string> levelExpressions = dataColumn.As<HierarchyColumn>().HierarchyDefinition.LevelExpressions;
                
                bool matches = (levelExpressions.Count == expressions.Count);
                if (matches)
                {
                    for(int i = 0; i < levelExpressions.Count; i++)
                    {
                        matches &= levelExpressions[i] == expressions[i];
                        if (!matches)
                            break;
                    }
                }

                return matches;
            });

            if (hierarchy == null)
            {
                //If none exist, create the hierarchy
                hierarchy = dataTable.Columns.AddHierarchyColumn(uniqueColumnName, "CREATE Nested Hierarchy " + ExpressionUtilities.EscapeIdentifier(uniqueColumnName) + " " +
                    String.Join(",", expressions));
            }

            //Set default level from expression
            QualifiedName hierarchyColumnName = new QualifiedName("Hierarchy." + hierarchy.QualifiedName.Name, hierarchy.QualifiedName.TableName);
            // The pruning level is the index of the deepest remaining level after duplicates are
            // removed. For example, four axes that collapse to three distinct levels give 2.
            expressionAdapter.Expression = "<PruneHierarchy(" + ExpressionUtilities.EscapeQualifiedName(hierarchyColumnName) + ", " + (expressions.Count - 1).ToString() + ")>";

            return true;
        }

        /// <summary>
        /// Attempts to replace current expression with casted list of simple columns into a hierarchy with prune hierarchy expression. Shows wait-cursor.
        /// </summary>
        /// <param name="expressionAdapter"></param>
        public static void TryMergeIntoHierarchyWithProgress(this IExpressionAdapter expressionAdapter)
        {
            try
            {
                // The merge runs inside a transaction and under the progress service.
                ProgressService progressService = expressionAdapter.Node.GetService<ProgressService>();

                progressService.ExecuteWithProgress(Properties.Resources.CreateHierarchyProgressTitle,
                    Properties.Resources.CreateHierarchyProgressDescription,
                    () => expressionAdapter.Node.Transactions.ExecuteTransaction(() => TryMergeIntoHierarchy(expressionAdapter)));
            }
            catch (CanceledException)
            {
                // We don't want to expose that the operation was cancelled.
            }
        }

        #endregion

        #region CreatePlotExpression
        /// <summary>
        /// Creates and initializes a <see cref="PlotExpressionParsed"/> instance and validates result
        /// </summary>
        /// <param name="expressionAdapter">Expression adapter.</param>
        /// <param name="expression">Expression.</param>
        /// <returns>Initialized expression.</returns>
        public static PlotExpressionParsed CreatePlotExpression(this IExpressionAdapter expressionAdapter, string expression)
        {
            PlotExpressionParsed parsedExpression = PlotExpressionParsed.Create(expression, expressionAdapter.Node);
            if (!parsedExpression.IsValid)
                throw parsedExpression.ParseException;

            // Case fixing is applied only when no preprocessor entities are used.
            if (parsedExpression.IsPreprocessorEntitiesUsed == false)
                parsedExpression = parsedExpression.FixCaseSensitivity(expressionAdapter.DataTable);

            if (!expressionAdapter.SupportsPostAggregation)
            {
                if (parsedExpression.AxisExpressions.Any(parsed => parsed.HasPostAggregateExpression))
                    throw new ExpressionException("Invalid expression.").SetUserMessage(Properties.Resources.CustomExpression_PostAggregationNotSupported, true);
            }

            // An expression is either continuous or categorical, so exactly one of these two
            // checks can reject it.
            if (parsedExpression.IsContinuous && !expressionAdapter.AllowContinuous)
                throw new ExpressionException("Continuous expression not allowed.").SetUserMessage(Properties.Resources.CustomExpression_ContinuouslNotSupported, true);
            
            if (!parsedExpression.IsContinuous && !expressionAdapter.AllowCategorical)
                throw new ExpressionException("Categorical expression not allowed.").SetUserMessage(Properties.Resources.CustomExpression_CategoricalNotSupported, true);

            expressionAdapter.Validate(parsedExpression);

            DataTable dataTable = expressionAdapter.DataTable;
            // The expression in this case always come from DataTable so it is always relative to DataTable. 
            // Because of this we don't want the TypeCheckContext's fallback table to be set (~ that we want to ignore the first part of a two part column name). If we do 
            // see this being a problem we need to revisit this. 
            QualifiedTypeCheckContext typeCheckContext = null;
            if (expressionAdapter.Visualization != null)
                typeCheckContext = expressionAdapter.Visualization.DataConfiguration.TypeCheckContext;
            // If there is no visualization context, a context with no fallback table is created.
            // Names are then resolved only through the qualification with the adapter's table on
            // the next line.
            if (typeCheckContext == null)
                typeCheckContext = new QualifiedTypeCheckContext(dataTable.Context.GetAncestor<DataManager>(), null);
            // Names are qualified with the adapter's table before type checking, and licenses are
            // checked on the type-checked result.
            parsedExpression.QualifyNames(dataTable.Name).CreateTypecheckedExpression(typeCheckContext, dataTable.Name).ValidateLicenses(expressionAdapter.GetService<LicenseManager>());
            return parsedExpression;
        } 
        #endregion

        #region internal helper methods
        internal delegate void SetExpressionDelegate(PlotExpressionParsed expression, bool useHeuristics);

        /// <summary>
        /// Sets the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="expressionAdapter">The expression adapter.</param>
        /// <param name="index">The index of the expression to set.</param>
        /// <param name="useHeuristics">If set to true the heuristics is applied.</param>
        internal static void SetExpression(PlotExpressionParsed expression, IExpressionAdapter expressionAdapter, ref int index, bool useHeuristics)
        {
            PlotExpressionParsed expressions;
            // A negative index replaces the whole expression list. The index is then reset to 0,
            // and the caller sees that value through ref.
            if (index > -1)
            {
                PlotExpressionParsed axisExpressions = expressionAdapter.InternalExpressions;
                // A single expression at index 0 is replaced outright instead of going through
                // ReplaceOrAdd.
                if (axisExpressions.IsSingle && index == 0)
                    expressions = expression;
                else
                    expressions = axisExpressions.ReplaceOrAdd(index, expression);
            }
            else
            {
                expressions = expression;
                index = 0;
            }

            // The result is converted to the one mode the adapter accepts before it is set.
            if (!expressionAdapter.AllowContinuous && expressions.IsContinuous)
                expressions = expressions.MakeCategorical();
            else if (!expressionAdapter.AllowCategorical && !expressions.IsContinuous)
                expressions = expressions.MakeContinuous();

            var dataTable = expressionAdapter.DataTable;

            // Heuristics can't be used when showing Elteno Time Hierarchy
            var showTimeHierarchy = !ContainsTimeColumn(dataTable, expressions) || !expressionAdapter.AllowCategorical;

            if (useHeuristics && showTimeHierarchy)
                expressionAdapter.SetExpressionsWithHeuristics(expressions, index, index);
            else
            {
                // Names are made relative to the adapter's table only when no preprocessor
                // entities are used.
                if (dataTable != null && expressions.IsPreprocessorEntitiesUsed == false)
                    expressions = expressions.Unqualify(dataTable.Name);

                expressionAdapter.SetExpressionsWithoutHeuristics(expressions);
            }
        }
        #endregion

        #region ChangeAutobinState

        /// <summary>
        /// Sets Autobinning expression
        /// </summary>
        /// <param name="turnOnAutoBin"></param>
        /// <param name="expressionAdapter"></param>
        /// <param name="index">Index of expression to modify</param>
        internal static void ChangeAutobinState(bool turnOnAutoBin, AxisExpressionParsed expression, IExpressionAdapter expressionAdapter, int index, SetExpressionDelegate setExpressionDelegate)
        {
            // Determine if auto binning is supported... Data manager, column and types must be valid and such...   
            if (!TryGetFirstDataColumn(expressionAdapter, index, out DataColumn dataColumn))
                return;

            if (expression.FirstColumnNameQualified == null)
                return;

            QualifiedName qualifiedName = expression.FirstColumnNameQualified;
            // AutoBinNumeric is used for numeric columns when the table registers that method.
            // Otherwise binning uses BinByEvenIntervals. Both are created with 5 as the count
            // argument.
            PlotExpressionParsed newWithAutoBin = dataColumn.Context.GetAncestor<DataTable>().Capabilites.MethodRegistry.HasMethod("AutoBinNumeric") && dataColumn.DataType.IsNumeric ?
                PlotExpressionParsed.BinnedColumnLevelContinuous(qualifiedName, 5, true) :
                PlotExpressionParsed.BinnedColumnLevelContinuousWithMethod("BinByEvenIntervals", qualifiedName, 5, true, null);

            // Auto binning on gives the binned expression. Auto binning off gives the plain
            // continuous column.
            PlotExpressionParsed newWithoutAutoBin = turnOnAutoBin ? newWithAutoBin : PlotExpressionParsed.ColumnContinuous(qualifiedName);

            setExpressionDelegate.Invoke(newWithoutAutoBin, true);
        }
        #endregion

        #region private helper methods
        /// <summary>
        /// Determines if an expression contains an expression that is a time column (no aggregation or binning)
        /// </summary>
        /// <param name="expressions">Expression to test</param>
        /// <returns>True, if it is a time column, else false</returns>
        private static bool ContainsTimeColumn(DataTable dataTable, PlotExpressionParsed expressions)
        {
            if (dataTable != null)
            {
                foreach (AxisExpressionParsed expression in expressions.AxisExpressions)
                {
                    if (expression.IsSimpleColumn)
                    {
                        QualifiedName columnName = expression.QualifyNames(dataTable.Name).FirstColumnNameQualified;
                        // Only simple columns of the adapter's own table are tested. Without a
                        // table the result is always false.
                        if (columnName != null && columnName.TableName.EqualsOrdinal(dataTable.Name))
                            if (dataTable.Columns.TryGetValue(columnName.Name, out DataColumn dataColumn))
                                if (dataColumn.DataType.IsTime)
                                    return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
