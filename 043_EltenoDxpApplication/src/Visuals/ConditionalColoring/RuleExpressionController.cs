/*
 * Checks a conditional-coloring rule expression against a reduced table built from the coloring's
 * context. GetFilteredDataTable must run first: it picks a source table and adds a placeholder
 * column. That column's type, properties and origin come from either the rule itself or the
 * columns whose coloring is this rule collection. Validate then parses the expression against the
 * root table and points the placeholder reference at that column. It type-checks the result
 * through TypecheckExpression, which registers the filtered table's columns as a fake table, and
 * finally applies the checks required by the expression mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    internal class RuleExpressionController
    {
        /// <summary>
        /// Used only when GetFilteredDataTable is called with getRuleColumnFromRule set; the
        /// placeholder column then takes these properties and their data type unchanged.
        /// </summary>
        private readonly DataColumnProperties properties;
        /// <summary>
        /// Origin given to the placeholder column in the getRuleColumnFromRule case, alongside
        /// properties.
        /// </summary>
        private readonly ColumnOrigin ruleColumnOrigin;
        /// <summary>
        /// Serves two roles: cast to DocumentNode to find ancestor plots and colorings, and
        /// compared by reference with the coloring found for each column or category to decide
        /// which columns feed the placeholder.
        /// </summary>
        private readonly IRuleCollection rules;
        /// <summary>
        /// Validate uses its Name as the hierarchy to replace and its UnescapedExpression as the
        /// column name; GetFilteredDataTable uses the parameter of the same name instead.
        /// </summary>
        private readonly PlaceHolderColumn placeHolderColumn;
        /// <summary>
        /// Chooses the extra check in Validate: Bool requires a Boolean result, Aggregation
        /// requires fully aggregated columns and no OVER; any other mode gets no extra check.
        /// </summary>
        private readonly RuleExpressionMode expressionMode;

        internal RuleExpressionController(IRuleCollection rules, DataColumnProperties properties, PlaceHolderColumn placeHolderColumn, RuleExpressionMode expressionMode, ColumnOrigin ruleColumnOrigin)
        {
            this.rules = rules;
            this.properties = properties;
            this.placeHolderColumn = placeHolderColumn;
            this.expressionMode = expressionMode;
            this.ruleColumnOrigin = ruleColumnOrigin;
        }

        /// <summary>
        /// Returns nothing on success and signals every failure by throwing. filteredTable is
        /// expected to come from GetFilteredDataTable so that it holds the placeholder column.
        /// </summary>
        internal void Validate(string expression, FilteredDataTable filteredTable)
        {
            IDataTable rootTable = filteredTable.RootTable;
            // Parsing is done against the underlying root table, so a DataView2 is unwrapped to
            // its root before column names are resolved.
            DataView2? view = rootTable as DataView2;
            if (view != null)
            {
                rootTable = view.GetRootTable();
            }
            // Throws on syntax errors or unknown names, before any type checking happens.
            var parsedExpression = ExpressionParser.ParseColumnExpressionWithException(expression, rootTable);
            // Rewrites references to the placeholder hierarchy into a column reference qualified
            // with filteredTable.Name, which is the wrapped table's name. It therefore resolves to
            // the column added under UnescapedExpression.
            parsedExpression = parsedExpression.ReplaceHierarchyWithColumn(placeHolderColumn.Name, new QualifiedName(placeHolderColumn.UnescapedExpression, filteredTable.Name));

            ColumnExpressionTypeChecked typechecked = TypecheckExpression(parsedExpression, filteredTable);
            // Nested aggregation is rejected in every mode, before the mode-specific checks.
            if (typechecked.ContainsNestedAggregationMethods())
            {
                throw ExpressionTypeException.NestedAggregationMethods();
            }

            switch (expressionMode)
            {
                case RuleExpressionMode.Bool:
                    // Example: "[Placeholder] > 5" yields Boolean and passes, while "[Placeholder]
                    // + 1" yields a numeric type and throws.
                    if (!DataType.Boolean.Equals(typechecked.ReturnType.DataType))
                    {
                        throw ExceptionHelper.SetUserMessage(new ExpressionException(Localization.Format("The expression does not result in a bool: {0}", expression)), Properties.Resources.RuleExpression_NotBooleanResult, true);
                    }
                    break;
                case RuleExpressionMode.Aggregation:
                    // Example: "Sum([Placeholder])" passes, while "[Placeholder]" or "Sum([A]) +
                    // [B]" throws, because a column appears outside an aggregation method.
                    if (!typechecked.AllColumnsInsideAggregationMethods())
                    {
                        throw ExceptionHelper.SetUserMessage(new ExpressionException(Localization.Format("The expression is not aggregated: {0}", expression)), Properties.Resources.RuleExpression_NotAggregated, true);
                    }

                    // This check runs on the parsed expression rather than the type-checked one,
                    // and the exception gets no user message set, unlike the two above.
                    if (parsedExpression.HasOverMethod)
                    {
                        throw new ExpressionException(Localization.Format("The expression contains over expressions: {0}", expression));
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false with a null out table only when the source table is missing. Otherwise it
        /// returns true even when no placeholder column could be added, for example when no column
        /// matched or the axis column was not found. The placeHolderColumn parameter hides the
        /// field of the same name.
        /// </summary>
        internal bool GetFilteredDataTable(PlotDataModel model, bool getRuleColumnFromRule, PlaceHolderColumn placeHolderColumn, out FilteredDataTable filteredDataTable)
        {
            // Used for cross tables and heat maps: gathers the plot view columns behind the
            // measure axis expressions and adds one placeholder column of their combined type.
            void BuildFromMeasureAxis(PlotExpressionParsed measureAxisExpression, CategoryKey colorCategory, FilteredDataTable filteredTable)
            {
                ColoringCollection? colorings = ((DocumentNode)rules).Context.GetAncestor<ColoringCollection>();
                IList<DataType> dataTypes = new List<DataType>();
                DataColumnProperties newProperties = new DataColumnProperties();
                var origins = new ImmutableListBuilder<ColumnOrigin>();
                foreach (AxisExpressionParsed axisExpression in measureAxisExpression.AxisExpressions)
                {
                    string displayName = axisExpression.GetDisplayName(null, false, false, null);
                    // With an empty color category, only expressions whose category coloring is
                    // this same rule collection are taken; with a set category, every measure
                    // expression is taken.
                    if (CategoryKey.Empty.Equals(colorCategory))
                    {
                        Coloring coloring = colorings.GetColoringForCategory(new CategoryKey(displayName));
                        if (!ReferenceEquals(rules, coloring))
                        {
                            continue;
                        }

                        string columnName = model.GetPlotViewColumnNameFromDisplayName(displayName);
                        IDataColumn column = model.View.GetColumn(columnName);
                        // Keeps the properties of the last matched column; these survive only when
                        // exactly one column matched.
                        newProperties = column.Properties;
                        dataTypes.Add(column.Properties.DataType);
                        origins.Add(column.GetImplementationColumn().ColumnOrigin);
                    }
                    else
                    {
                        string columnName = model.GetPlotViewColumnNameFromDisplayName(displayName);
                        IDataColumn column = model.View.GetColumn(columnName);
                        newProperties = column.Properties;
                        dataTypes.Add(column.Properties.DataType);
                        origins.Add(column.GetImplementationColumn().ColumnOrigin);
                    }
                }

                // Undefined, for example when nothing matched or the types cannot combine without
                // losing range, means no placeholder column is added.
                DataType combinedType = DataType.FindCombinedDataTypeWithoutLossOfRange(dataTypes);
                if (combinedType != DataType.Undefined)
                {
                    // Example: one matched column keeps its own properties, while three matched
                    // columns get fresh properties holding only the combined type, its formatter
                    // and its default comparer.
                    if (dataTypes.Count != 1)
                    {
                        newProperties = new DataColumnProperties();
                        newProperties.DataType = combinedType;
                        newProperties.Formatter = combinedType.Formatter;
                        newProperties.Comparer = combinedType.DefaultComparer;
                    }
                    // The placeholder's origin merges the origins of every contributing column.
                    filteredTable.AddColumn(placeHolderColumn.UnescapedExpression, combinedType, newProperties, ColumnOrigin.Combine(origins.Build()));
                }
            }

            DocumentNode documentNode = (DocumentNode)rules;
            bool isInTable = documentNode.Context.GetAncestor<TablePlot>() != null;
            // Table plots read from the base table and all other plots from the plot view, so
            // column names differ between the two cases.
            IDataTable? table; // Table column is added from, commonly base table or view.
            filteredDataTable = null;
            if (!isInTable)
            {
                table = model.View;
            }
            else
            {
                table = model.BaseTable;
            }
            if (table == null)
            {
                return false;
            }
            filteredDataTable = new FilteredDataTable(table);
            // Skips all context lookups and uses the properties and origin given to the
            // constructor.
            if (getRuleColumnFromRule)
            {
                filteredDataTable.AddColumn(placeHolderColumn.UnescapedExpression, properties.DataType, properties, ruleColumnOrigin);
            }
            else
            {
                if (isInTable)
                {
                    ColoringCollection? colorings = documentNode.Context.GetAncestor<ColoringCollection>();
                    List<DataType> dataTypes = new List<DataType>();
                    DataColumnProperties newProperties = new DataColumnProperties();
                    var origins = new ImmutableListBuilder<ColumnOrigin>();
                    // Each base table column whose name maps to a coloring that is this rule
                    // collection contributes its type, properties and origin; the rules for one or
                    // many matches are the same as in BuildFromMeasureAxis.
                    for (int i = 0; i < table.ColumnCount; i++)
                    {
                        IDataColumn column = table[i];
                        Coloring coloring = colorings.GetColoringForCategory(new CategoryKey(column.Properties.Name));
                        if (ReferenceEquals(rules, coloring))
                        {
                            dataTypes.Add(column.Properties.DataType);
                            newProperties = column.Properties;
                            CxxDataColumn? columnImpl = column.GetImplementationColumn();
                            // A column without an implementation column contributes a temporary
                            // origin.
                            origins.Add(columnImpl != null ? columnImpl.ColumnOrigin : ColumnOrigin.Temporary);
                        }
                    }

                    DataType combinedType = DataType.FindCombinedDataTypeWithoutLossOfRange(dataTypes);

                    if (combinedType != DataType.Undefined)
                    {
                        if (dataTypes.Count != 1)
                        {
                            newProperties = new DataColumnProperties();
                            newProperties.DataType = combinedType;
                            newProperties.Formatter = combinedType.Formatter;
                            newProperties.Comparer = combinedType.DefaultComparer;
                        }
                        filteredDataTable.AddColumn(placeHolderColumn.UnescapedExpression, combinedType, newProperties, ColumnOrigin.Combine(origins.Build()));
                    }

                    // Every source column is also added under its own name, after the placeholder.
                    // If one has the same name as the placeholder, AddColumn throws on the
                    // duplicate key.
                    for (int i = 0; i < table.ColumnCount; i++)
                    {
                        IDataColumn column = table[i];
                        CxxDataColumn? columnImpl = column.GetImplementationColumn();
                        filteredDataTable.AddColumn(column.Properties.Name, column.Properties.DataType, column.Properties, columnImpl != null ? columnImpl.ColumnOrigin : ColumnOrigin.Temporary);
                    }
                }
                else if (documentNode.Context.GetAncestor<CrossTablePlot>() != null)
                {
                    CrossTablePlot crossTablePlot = documentNode.Context.GetAncestor<CrossTablePlot>();
                    BuildFromMeasureAxis(crossTablePlot.MeasureAxis.PlotExpression, crossTablePlot.ColorCategory, filteredDataTable);
                }
                else if (documentNode.Context.GetAncestor<HeatMap>() != null)
                {
                    HeatMap heatMap = documentNode.Context.GetAncestor<HeatMap>();
                    BuildFromMeasureAxis(heatMap.MeasureAxis.PlotExpression, heatMap.ColorCategory, filteredDataTable);
                }
                else
                {
                    // Falls back to the view when the model has no inner view.
                    DataView2 innerTable = model.InnerView ?? model.View;
                    bool found = false;
                    IDataColumn? column = null;
                    // Without an Axis ancestor, found stays false and the table is returned with
                    // no columns.
                    IDataAxis? axis = documentNode.Context.GetAncestor<Axis>();
                    if (axis != null)
                    {
                        found = innerTable.TryGetColumn(axis.Name, out column);

                        // If the column is hidden, color rules no longer work. Add inner column of the forced measure column if the found column is hidden.
                        if (!found || (column as DataColumn)?.Visible == false)
                        {
                            found = innerTable.TryGetColumn(axis.ForcedMeasureName, out column);
                        }
                    }

                    if (found)
                    {
                        // A single found column passes its own type, properties and origin to the
                        // placeholder without any combining.
                        filteredDataTable.AddColumn(placeHolderColumn.UnescapedExpression, column.Properties.DataType, column.Properties, column.GetImplementationColumn().ColumnOrigin);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a type-check context from the table's registries and session and registers every
        /// added column as a fake table under the table's name. The expression's names are
        /// qualified with that same name, so references resolve only to the filtered columns.
        /// </summary>
        private static ColumnExpressionTypeChecked TypecheckExpression(ColumnExpressionParsed expression, FilteredDataTable table)
        {
            IDataPropertyRegistry propertyRegistry = table.PropertyRegistry;
            GlobalMethodRegistry methodRegistry = table.GlobalMethodRegistry;
            QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, table.CxxSession);

            var columnNames = new ImmutableListBuilder<string>();
            var propertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var origins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (FilteredDataTable.ColumnHandle column in table.GetAllColumns())
            {
                columnNames.Add(column.Properties.Name);
                // Type checking gets immutable copies of the properties; names, properties and
                // origins are appended in the same order so their positions line up.
                propertiesBuilder.Add(ImmutableDataColumnProperties.CreateForTypeCheck(column.Properties, propertyRegistry));
                origins.Add(column.Origin);
            }

            context.AddFakeTable(table.Name, columnNames.Build(), propertiesBuilder.Build(), origins.Build(), methodRegistry);

            return expression
                .QualifyNames(table.Name)
                .CreateTypecheckedExpression(context, table.Name, false);
        }

        /// <summary>
        /// Table that exposes only explicitly added column metadata and delegates name, registries
        /// and session to the wrapped table. It supports lookup and search but not previews or row
        /// data.
        /// </summary>
        internal sealed class FilteredDataTable : IDataTable
        {
            private readonly IDataTable dataTable;
            /// <summary>
            /// Dictionary for lookup by name and list for order and indexing; both are filled only
            /// by AddColumn.
            /// </summary>
            private readonly Dictionary<string, ColumnHandle> columnNameToColumn = new Dictionary<string, ColumnHandle>();
            private readonly List<ColumnHandle> columns = new List<ColumnHandle>();

            public FilteredDataTable(IDataTable table)
            {
                dataTable = table;
            }

            public IDataTable RootTable => dataTable;

            public bool SupportsUnaggregatedQueries => dataTable.SupportsUnaggregatedQueries;

            public string Name => dataTable.Name;

            public int ColumnCount => columns.Count;

            public IMethodRegistry MethodRegistry => dataTable.MethodRegistry;

            public IDataPropertyRegistry PropertyRegistry => dataTable.PropertyRegistry;

            public IEnumerable<ColumnHandle> GetAllColumns() => columns;

            /// <summary>
            /// A preview needs row data, which this table does not hold, so it throws.
            /// </summary>
            PreviewTable IDataTable.CreatePreviewTable(int requestedRowCountHint)
            {
                throw ExceptionHelper.NotSupported("Not supported.");
            }

            public GlobalMethodRegistry GlobalMethodRegistry => dataTable.GlobalMethodRegistry;

            public Data.Cxx.CxxSession CxxSession => dataTable.CxxSession;

            /// <summary>
            /// An unknown name throws from the dictionary lookup; TryGetColumn and Contains are the
            /// non-throwing options.
            /// </summary>
            public IDataColumn this[string name] => columnNameToColumn[name];

            public IDataColumn this[int index] => columns[index];

            public bool Contains(string name) => columnNameToColumn.ContainsKey(name);

            public bool TryGetColumn(string name, out IDataColumn? column)
            {
                if (!columnNameToColumn.TryGetValue(name, out ColumnHandle? handle))
                {
                    column = null;
                    return false;
                }

                column = handle;
                return true;
            }

            public bool TryGetColumnInfo(string name, out DataColumnProperties? properties, out ColumnOrigin? origin)
            {
                if (!columnNameToColumn.TryGetValue(name, out ColumnHandle? handle))
                {
                    properties = null;
                    origin = null;
                    return false;
                }

                properties = handle.Properties;
                origin = handle.Origin;
                return true;
            }

            /// <summary>
            /// Accepts any name, with no check against existing columns.
            /// </summary>
            public bool IsValidColumnName(string name) => true;

            public IEnumerable<IDataColumn> FindAll(string searchString)
            {
                // Searches only the added columns, never the wrapped table's columns.
                foreach (ColumnHandle column in SearchableCollection.FindAll(searchString, columns))
                {
                    yield return column;
                }
            }

            /// <summary>
            /// A duplicate name throws in Dictionary.Add before the list is touched, so the two
            /// collections stay the same length.
            /// </summary>
            public void AddColumn(string name, DataType dataType, DataColumnProperties properties, ColumnOrigin origin)
            {
                ColumnHandle newHandle = new ColumnHandle(name, dataType, properties, origin);
                columnNameToColumn.Add(name, newHandle);
                columns.Add(newHandle);
            }

            /// <summary>
            /// Column made only of metadata: name, type, properties and origin; asking it for a
            /// hierarchy or row values throws.
            /// </summary>
            internal sealed class ColumnHandle : IDataColumn, INamable
            {
                public ColumnHandle(string name, DataType dataType, DataColumnProperties properties, ColumnOrigin origin)
                {
                    this.origin = origin;
                    // The given name and data type override those in the passed properties, the
                    // column is marked Imported, and the result is set read-only.
                    DataColumnProperties newProperties = new DataColumnProperties(properties, false);
                    newProperties.Name = name;
                    newProperties.DataType = dataType;
                    newProperties.ColumnType = DataColumnType.Imported;
                    newProperties.SetReadOnly(true);
                    this.newProperties = newProperties;
                }

                public DataColumnProperties Properties => this.newProperties;

                public DataHierarchy Hierarchy => throw ExceptionHelper.NotImplemented("Should not be called.");

                public DataValueCollection RowValues => throw ExceptionHelper.NotImplemented("Should not be called.");

                public string Name => this.Properties.Name;

                public ColumnOrigin Origin => origin;

                private readonly ColumnOrigin origin;
                private readonly DataColumnProperties newProperties;
            }
        }
    }
}
