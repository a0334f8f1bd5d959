using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Model that represents the Group Marked tool in the UI of Elteno's Visual Analytics client.
    /// </summary>
    internal class GroupMarkedModel
    {
        private readonly Visualization visualization;

        private readonly List<bool> includeNulls;
        private readonly List<HashSet<string>> items;
        private readonly Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> usedAxes;
        private readonly List<string> columnNames;

        public GroupMarkedModel(Visualization visualization)
        {
            // Works on the interactive visualization when there is one, so marking and axes refer
            // to what the user actually clicks in.
            this.visualization = visualization.GetInteractiveVisualization() ?? visualization;

            DataView2WithHierarchies dataView = this.visualization.PlotDataModel.InnerView ?? this.visualization.PlotDataModel.View;
            DataTable dataTable = this.visualization.Data.DataTableReference;
            IEnumerable<PlotDataAxisConfiguration> axes = this.visualization.DataConfiguration.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning((dataView.ViewType == DataViewType.Inner));
            // Axes reported by the visualization as unfit for grouping are never offered as
            // candidates.
            axes = axes.Where((axis) => { return !this.visualization.GetUnfitGroupingAxisNames().Contains(axis.Name); });

            this.includeNulls = new List<bool>();
            List<IDataColumn> columns;
            DataRowCursorBuilder rowCursorBuilder;
            List<IDataRowCompatibleCursor> cursors;

            // The four candidate lists are parallel, so index i in columnNames, cursors, columns,
            // items and includeNulls all refer to the same column.
            FindColumnCandidates(visualization, axes, dataTable, dataView, out this.columnNames, out this.usedAxes, out rowCursorBuilder, out cursors, out columns);

            this.items = new List<HashSet<string>>();

            foreach (string name in this.columnNames)
            {
                this.items.Add(new HashSet<string>());
                this.includeNulls.Add(false);
            }

            // No list in view, so it has no values. The menu option will be disabled. 
            using (DataRowCursor2 cursor = rowCursorBuilder.Build()) 
            { 
                // Only marked rows are visited, because the builder filters on the marking column.
                // Duplicate values collapse in the per-column HashSet.
                while (cursor.MoveNext())
                {
                    int index = 0;
                    foreach (IDataRowCompatibleCursor dataRowCompatibleCursor in cursors)
                    {
                        if (dataRowCompatibleCursor.IsCurrentValueValid)
                        {
                            // Values are formatted with the source column's data type, so the
                            // strings match the literals used in the bin expression.
                            FormatConstantVisitor formatVisitor = new FormatConstantVisitor(dataRowCompatibleCursor.CurrentValueAsObject);
                            // Retain leading and trailing whitespace in the value, do not use TrimValue.
                            string value = columns[index].Properties.DataType.Accept(formatVisitor);
                            this.items[index].Add(value);
                        }
                        else
                        {
                            // A null value gets no item; instead the flag makes TryGroup route
                            // null rows into the new category.
                            this.includeNulls[index] = true;
                        }
                        index++;
                    }
                }
            }
        }

        internal static string MenuText
        {
            get { return Elteno.Dxp.Application.Properties.Resources.GroupMarkedTool_MenuText; }
        }

        internal static string MenuTextWeb
        {
            get { return Elteno.Dxp.Application.Properties.Resources.GroupMarkedTool_MenuTextWeb; }
        }

        /// <summary>
        /// Returns a list of the source string column names for the group marked tool.
        /// </summary>
        internal List<string> Columns
        {
            get { return this.columnNames; }
        }

        /// <summary>
        /// Returns the axis configurations, dictionary from column names to a list containing for each axis configuration the configuration and the axis expression index.
        /// </summary>
        internal Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> AxisConfigurations
        {
            get { return this.usedAxes; }
        }

        /// <summary>
        /// Returns the group items. In other words, for each new category, the list of marked items is given.
        /// </summary>
        internal List<HashSet<string>> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Returns whether an empty string category should be added for null values.
        /// </summary>
        internal List<bool> IncludeNulls
        {
            get { return this.includeNulls; }
        }

        /// <summary>
        /// Returns the visualization given in construction.
        /// </summary>
        internal Visualization Visualization
        {
            get { return this.visualization; }
        }


        /// <summary>
        /// Creates a bin by values expression.
        /// </summary>
        /// <param name="nullCategory">The name of the category for null values, or <code>null</code> to not create category.</param>
        /// <param name="columnName">The column name, unescaped.</param>
        /// <param name="bins">The bin by values bins.</param>
        /// <param name="escapeStrings">Whether to escape strings, if set to false it is expected to be done beforehand.</param>
        /// <returns>The bin by values expression.</returns>
        internal static string CreateBinBySpecificValuesExpression(string nullCategory, string columnName, Dictionary<string, List<string>> bins, bool escapeStrings)
        {
            // Only the null category and the identifier are escaped here. Bin keys and values are
            // escaped in the loop below when escapeStrings is set.
            if (escapeStrings)
            {
                if (nullCategory != null)
                {
                    nullCategory = ExpressionUtilities.EscapeStringLiteral(nullCategory);
                }
                columnName = ExpressionUtilities.EscapeIdentifier(columnName);
            }
            StringBuilder builder = new StringBuilder();

            // The outer if wraps the whole case expression so nulls are caught before the case
            // runs. For example, "if ([c] is null, 'G', case  when [c] in ('a') then 'G' else [c]
            // end)".
            if (nullCategory != null)
            {
                builder.AppendFormat("if ({0} is null, {1}, ", columnName, nullCategory);
            }

            // With neither bins nor a null category the result is an empty string.
            if (bins.Count > 0)
            {
                builder.Append("case ");

                foreach (var group in bins)
                {
                    builder.AppendFormat(" when {0} in ({1}) then {2}", columnName,
                                         string.Join(",", group.Value.Select((v) => escapeStrings ? ExpressionUtilities.EscapeStringLiteral(v) : v)),
                                         escapeStrings ? ExpressionUtilities.EscapeStringLiteral(group.Key) : group.Key);
                }

                // Values that are in no bin keep their own value.
                builder.AppendFormat(" else {0} end", columnName);
            }

            if (nullCategory != null)
            {
                // With no bins the expression becomes "if (col is null, cat, col)", so the if
                // always has an else branch.
                if (bins.Count <= 0)
                {
                    builder.AppendFormat("{0}", columnName);
                }

                builder.Append(')');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns whether the given axis expression should be excluded in the calculation of what columns are candidates for grouping.
        /// This method is only used from web client. Returns the number of added levels in the view.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool ExcludeFromColumnCandidates(AxisExpressionParsed exp, bool ignoreColumnNames, out int viewColumnLevelCount)
        {
            // Filter out categories that does not have a 1-1 relation with the column, such as bin categories.
            if (exp.IsSimpleColumn && !exp.IsColumnNamesOrSubsets)
            {
                viewColumnLevelCount = 0;
                return false;
            }
            else if (exp.IsSimplePrunedHierarchyLevel)
            {
                // All pruned levels results in only one subset, we take the highest one to make sure the number of levels are correct.
                viewColumnLevelCount = exp.PruneLevel + 1;
                return true;
            }
            else if (exp.IsBinByDateTime)
            {
                viewColumnLevelCount = exp.BinByDateTimeParameters.PruneLevel + 1;
                return true;
            }
            else if (exp.IsColumnNamesLevel && ignoreColumnNames)
            {
                // An ignored column names level adds no level to the view.
                viewColumnLevelCount = 0;
                return true;
            }
            viewColumnLevelCount = 1;
            return true;
        }

        /// <summary>
        /// Returns true if given visualization control currently fulfils all conditions for the group marked feature to be available; false otherwise.
        /// This method is only used from web client.
        /// </summary>
        internal static bool IsEnabled(Visualization visualization)
        {
            visualization = visualization.GetInteractiveVisualization() ?? visualization;
            // The feature needs calculated column support and a marking, because grouping adds a
            // calculated column and acts on the marked rows.
            if (visualization.Data.DataTableReference == null || !visualization.Data.DataTableReference.Capabilites.SupportsCalculatedColumns || visualization.Data.MarkingReference == null)
            {
                return false;
            }
            DataView2WithHierarchies dataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
            DataTable dataTable = visualization.Data.DataTableReference;
            // Without an evaluated view that has marked rows there is nothing to group.
            if (dataView == null || !dataView.IsEvaluatedAndValidInLive() || !dataView.IsAnyMarked())
            {
                return false;
            }
            IEnumerable<PlotDataAxisConfiguration> axes = visualization.DataConfiguration.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning((dataView.ViewType == DataViewType.Inner));
            axes = axes.Where((axis) => { return !visualization.GetUnfitGroupingAxisNames().Contains(axis.Name); });

            List<string> m_columnNames;
            List<IDataColumn> columns;
            DataRowCursorBuilder rowCursorBuilder;
            List<IDataRowCompatibleCursor> cursors;
            Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> m_usedAxes;

            FindColumnCandidates(visualization, axes, dataTable, dataView, out m_columnNames, out m_usedAxes, out rowCursorBuilder, out cursors, out columns);
            // Only whether a candidate exists matters here; the cursors are built but never read
            // in this method.
            return m_columnNames.Count > 0;
        }

        /// <summary>
        /// Returns whether this visualization should show the Group Marked functionality.
        /// </summary>
        internal static bool IsVisible(Visualization visualization)
        {
            visualization = visualization.GetInteractiveVisualization();
            // Table plots and summary tables never show the tool, and neither does a visualization
            // with no interactive counterpart.
            if (visualization == null || visualization is TablePlot || visualization is SummaryTable || visualization.Data.DataTableReference == null || !visualization.Data.DataTableReference.Capabilites.SupportsCalculatedColumns || visualization.Data.MarkingReference == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns whether the first and second axis expressions are equal, except that an equal simple column is not required if they are equivalent.
        /// Two expressions are equivalent when they are either equal, or the underlying columns are the same, and this function applies recursively to bin by value expression parameters.
        /// </summary>
        internal static bool GroupedColumnEquivalent(PlotExpressionParsed plotExpression, PlotExpressionParsed previousExpression, DataManager dm, DataTable defaultTable)
        {
            ImmutableList<AxisExpressionParsed> plotAxes = plotExpression.AxisExpressions;
            ImmutableList<AxisExpressionParsed> previousAxes = previousExpression.AxisExpressions;
            int j = 0;
            // Continuity and the number of axis expressions must match before the per-expression
            // comparison can pair indices.
            if (plotExpression.IsContinuous != previousExpression.IsContinuous || plotAxes.Count != previousAxes.Count)
            {
                return false;
            }
            foreach (AxisExpressionParsed expPair in previousAxes)
            {
                if (expPair.IsEqualTo(plotAxes[j], false, true))
                {
                    j++;
                }
                else if (expPair.IsSimpleColumn && plotAxes[j].IsSimpleColumn)
                {
                    DataColumn prev = GetColumn(expPair.FirstColumnNameQualified, dm, defaultTable);
                    DataColumn cur = GetColumn(plotAxes[j].FirstColumnNameQualified, dm, defaultTable);

                    if (prev == null || cur == null)
                    {
                        // A column that cannot be resolved makes the expressions non-equivalent;
                        // breaking leaves j short, so the final check returns false.
                        break;
                    }

                    QualifiedName prevName = GetColumnName(prev, dm, defaultTable);
                    QualifiedName curName = GetColumnName(cur, dm, defaultTable);
                    if (prevName == null)
                    {
                        break;
                    }
                    if (!prevName.Equals(curName))
                    {
                        break;
                    }
                    j++;
                }
                else
                {
                    break;
                }
            }

            // True only when every expression pair matched.
            return j >= plotAxes.Count;
        }

        /// <summary>
        /// Returns true if Elteno is licensed to use this feature.
        /// </summary>
        /// <param name="licenseManager">The license manager to check.</param>
        /// <returns><code>true</code> if the insert new column feature is enabled, <code>false</code> otherwise.</returns>
        internal static bool IsLicenced(LicenseManager licenseManager)
        {
            return LicensedFeatures.InsertNewColumn.IsEnabled(licenseManager);
        }

        /// <summary>
        /// Returns whether a group was created or not.
        /// note should only be called on main thread
        /// </summary>
        internal bool TryGroup(int index, string newCategory)
        {
            DataColumn unused;
            return TryGroup(index, newCategory, out unused);
        }

        /// <summary>
        /// Returns whether a group was created or not.
        /// note should only be called on main thread
        /// </summary>
        internal bool TryGroup(int index, string newCategory, out DataColumn dataColumn)
        {
            DataTable dataTable = this.visualization.Data.DataTableReference;
            // The column was found by name at construction, so a TryGetValue miss here would leave
            // dataColumn null and the next line would throw.
            dataTable.Columns.TryGetValue(this.columnNames[index], out dataColumn);
            Dictionary<string, List<string>> bins = null;
            bool oldColumn = false;
            ColumnExpressionParsed parms = null;
            HashSet<string> keepSet = this.items[index];
            string nullCategory = null;
            string columnName = null;

            // An existing calculated bin-by-values column is edited in place rather than wrapped
            // in another grouped column. Without this check each regrouping would stack a new
            // column on top of the previous one.
            if (dataColumn.Properties.ColumnType == DataColumnType.Calculated || dataColumn.Properties.ColumnType == DataColumnType.Binned)
            {
                // Check this in order to not recreate or chain color/marking palettes
                ColumnExpressionParsed expr = ColumnExpressionParsed.Create(dataColumn.Properties.Expression);
                if (!expr.IsPreprocessorEntitiesUsed && expr.TryGetBinByValuesParameters(out parms, out bins, out nullCategory))
                {
                    oldColumn = true;
                }
            }

            // Note that the data is ordinal sorted; revisit this if that is ever changed in the core.
            string escapedNewCategory = ExpressionUtilities.EscapeStringLiteral(newCategory);

            // Remove or rename all old groups
            if (oldColumn)
            {
                // The existing expression already holds escaped literals, so the bins and the
                // inner column text are used as they are. That is why escapeStrings is false
                // further down.
                columnName = parms.ToString();
                List<string> added = new List<string>();
                HashSet<string> removed = new HashSet<string>();
                // A marked value that is itself an earlier group name is replaced by that group's
                // members. For example, marking "A" where bins has A -> ["x","y"] removes bin A
                // and adds "x" and "y" to the new group.
                foreach (string v in keepSet)
                {
                    if (bins.ContainsKey(v))
                    {
                        added.AddRange(bins[v]);
                        // Keep all items that are removed from another category.
                        bins.Remove(v);
                        removed.Add(v);
                    }
                    // If the marked value is the current null category name, the null rows move
                    // into the new group as well.
                    if (nullCategory != null && nullCategory.EqualsOrdinal(v))
                    {
                        nullCategory = escapedNewCategory;
                    }
                }
                keepSet.ExceptWith(removed);
                keepSet.UnionWith(added);
                // Gives up when the new name already exists as a bin, so no duplicate key is
                // added. This check comes after the old groups are removed, so reusing the name of
                // a group that is being absorbed is still allowed.
                if (bins.ContainsKey(escapedNewCategory))
                {
                    return false;
                }
            }
            else
            {
                bins = new Dictionary<string, List<string>>();
                columnName = ExpressionUtilities.EscapeIdentifier(this.columnNames[index]);
            }
            // When only null values were marked, no empty "in ()" bin is added; the null category
            // alone carries the group.
            if (keepSet.Count > 0)
            {
                bins.Add(escapedNewCategory, keepSet.ToList());
            }
            if (this.includeNulls[index])
            {
                nullCategory = escapedNewCategory;
            }
            string expression = CreateBinBySpecificValuesExpression(nullCategory, columnName, bins, false);
            // The lambda captures this local instead of the out parameter, which a lambda cannot
            // capture; it is later reassigned to the new column.
            DataColumn dataCol = dataColumn; // Needed for the lambda.
            string newColumn = dataTable.Columns.CreateUniqueName(Localization.Format(Resources.GroupMarkedTool_GroupedColumnNameFormatString, this.columnNames[index]));
            // Runs inside a transaction so the new column and the axis changes are applied
            // together. The closure reassigns dataCol, so dataColumn below is the new column only
            // after the transaction has run the executor.
            this.visualization.Transactions.ExecuteTransaction(new Executor(() =>
            {
                if (oldColumn)
                {
                    dataCol.As<CalculatedColumn>().Expression = expression;
                    return;
                }
                DataColumn dataColumnNew = dataTable.Columns.AddCalculatedColumn(newColumn, expression);
                // The column type must be Binned for GetColumnName to later walk back
                // through it to its source column.
                dataColumnNew.Properties.ColumnType = DataColumnType.Binned; // Get the binned coloring/marking.
                dataColumnNew.Properties.Comparer = dataCol.Properties.Comparer; // User expects sort continues.
                AxisExpressionParsed continuous = AxisExpressionParsed.Continuous(ColumnExpressionParsed.Create(ExpressionUtilities.EscapeIdentifier(newColumn)));

                List<Pair<PlotDataAxisConfiguration, int>> axes = this.usedAxes[this.columnNames[index]];
                foreach (IDataAxis ax in this.visualization.GetAxes())
                {
                    Axis axis = ax as Axis;
                    // Only axes recorded for this column in FindColumnCandidates are changed, at
                    // the recorded expression index.
                    Pair<PlotDataAxisConfiguration, int> userAx = axes.FirstOrDefault((ua) => { return ua.First.Name == ax.Name; });
                    if (userAx != null && axis != null && !axis.IsParameterized)
                    {
                        // Don't use ax.ExpressionTextBlocks.Count.
                        PlotExpressionParsed exp = ax.PlotExpressionParsed;
                        // The stored index can be stale if the axis expression changed after
                        // construction; throwing here aborts the transaction.
                        if (userAx.Second < exp.AxisExpressions.Count)
                        {
                            // userAx.Second is the index at which the current column occur.
                            ax.PlotExpressionParsed = exp.ReplaceAxisExpression(continuous, userAx.Second);
                        }
                        else
                        {
                            throw ExceptionHelper.InvalidOperation("Attempt to replace axis expression using an invalid index.");
                        }
                    }
                }
                // Lets the caller receive the newly created column through the out parameter.
                dataCol = dataColumnNew;
            }));
            dataColumn = dataCol;
            return true;
        }

        private static void FindColumnCandidates(Visualization visualization, IEnumerable<PlotDataAxisConfiguration> axes, DataTable dataTable, DataView2WithHierarchies view, out List<string> columnNames, out Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> usedAxes, out DataRowCursorBuilder rowCursorBuilder, out List<IDataRowCompatibleCursor> cursors, out List<IDataColumn> columns)
        {
            columnNames = new List<string>();
            usedAxes = new Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>>();
            cursors = new List<IDataRowCompatibleCursor>();

            rowCursorBuilder = new DataRowCursorBuilder(view);
            // Restricts the cursor to marked rows of the view.
            rowCursorBuilder.WhereColumnIs<bool>(view.GetColumn("__Marking__"), true);
            columns = new List<IDataColumn>();

            foreach (PlotDataAxisConfiguration axis in axes)
            {
                int totalLevels = 0;
                int j = -1;
                foreach (AxisExpressionParsed expressionPair in axis.Expressions)
                {
                    j++;
                    int viewColumnLevelCount;
                    // Excluded expressions still advance totalLevels by their level count, keeping
                    // the level index in step with the view columns.
                    if (ExcludeFromColumnCandidates(expressionPair, visualization.DataConfiguration.IgnoreColumnNames, out viewColumnLevelCount))
                    {
                        totalLevels += viewColumnLevelCount;
                        continue;
                    }

                    string columnName = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, totalLevels);
                    IDataColumn viewColumn = view.GetColumn(columnName);
                    DataType viewColumnDataType = viewColumn.Properties.DataType;
                    string unqualifiedName = expressionPair.FirstColumnNameQualified.Name;
                    // Only string levels can be grouped, because the bin expression compares
                    // values as string literals.
                    if (!viewColumnDataType.Equals(DataType.String))
                    {
                        totalLevels++;
                        continue;
                    }
                    // A column that appears on several axes is collected once, and each further
                    // axis use is only recorded for replacement.
                    if (columnNames.Contains(unqualifiedName))
                    {
                        usedAxes[unqualifiedName].Add(new Pair<PlotDataAxisConfiguration, int>(axis, j));
                        totalLevels++;
                        continue;
                    }

                    DataColumn dataColumn;
                    dataTable.Columns.TryGetValue(unqualifiedName, out dataColumn);
                    cursors.Add(rowCursorBuilder.Create(viewColumn));
                    usedAxes.Add(unqualifiedName, new List<Pair<PlotDataAxisConfiguration, int>>() { new Pair<PlotDataAxisConfiguration, int>(axis, j) });
                    columnNames.Add(unqualifiedName);
                    columns.Add(dataColumn);
                    totalLevels++;
                }
            }
        }

        // Gets the inmost qualified name that named this column when it was created. I.e name when group by marked is used on "GroupOrUntagged", then the result is "Group".
        private static QualifiedName GetColumnName(DataColumn column, DataManager dm, DataTable defaultTable)
        {
            Dictionary<string, List<string>> bins = null;
            string ignoreNative = null;
            ColumnExpressionParsed columnName = null;
            // Follows a chain of grouped columns down to the first column that is not a
            // bin-by-values column. It returns null when a link in the chain cannot be resolved.
            while (column != null)
            {
                if (column.Properties.ColumnType == DataColumnType.Binned && ColumnExpressionParsed.Create(column.Properties.Expression).TryGetBinByValuesParameters(out columnName, out bins, out ignoreNative))
                {
                    // Switch to the inner column.
                    column = GetColumn(columnName.FirstColumnNameQualified, dm, defaultTable);
                }
                else
                {
                    return column.QualifiedName;
                }
            }
            return null;
        }

        private static DataColumn GetColumn(QualifiedName columnName, DataManager dm, DataTable defaultTable)
        {
            DataTable dataTable;
            // A name without a table refers to the default table. An unknown table or column gives
            // null.
            if (columnName.HasTableName)
            {
                dm.Tables.TryGetValue(columnName.TableName, out dataTable);
            }
            else
            {
                dataTable = defaultTable;
            }
            DataColumn dataColumn = null;
            if (dataTable != null)
            {
                dataTable.Columns.TryGetValue(columnName.Name, out dataColumn);
            }
            return dataColumn;
        }
    }
}
