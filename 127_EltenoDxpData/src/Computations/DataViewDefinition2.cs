/*
 * Builds an immutable view definition from a parsed query. The constructor first gives every
 * select item a validated, unique alias, then builds a type-check context from the source views
 * and axis hierarchies, and type-checks a create-view expression built from the renamed query.
 * From the type-checked handle it fills the result column definitions: unpivot columns for unpivot
 * queries, otherwise one entry per calculated column, followed by the aggregation decision and
 * function-call validation. The marking, streaming and issue values are stored as passed.
 * Disposing the definition disposes the collection handed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;




namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// The immutable definition of a view.
    /// </summary>
    [Immutable]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal sealed class DataViewDefinition2 : IDisposableRuntimePropertyValue
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DataViewDefinition2));
        private readonly Expressions.CreateViewExpressionTypeChecked expressionHandle;
        /// <summary>
        /// Keyed by result column name; each value pairs the column's properties with its origin.
        /// The constructor fills it, and it is not changed afterwards.
        /// </summary>
        private readonly Dictionary<string, Internal.Utilities.Collections.Pair<DataProperties.ImmutableDataColumnProperties, ColumnOrigin>> resultColumnDefinitions;
        /// <summary>
        /// Shared with the caller that created it; Dispose disposes this same instance.
        /// </summary>
        private readonly Internal.Utilities.Collections.DisposableCollection disposableCollection;
        private readonly IDictionary<string, string> markingExpressions;
        private readonly bool hasFilteringTranslationIssue;
        private readonly string markingIssue;
        private readonly bool waitingForData;
        private readonly string streamingIssue;
        private readonly DataViewMarkingComputation markingMode;
        /// <summary>
        /// Built from the same dictionary that the constructor also hands to the type-check
        /// context.
        /// </summary>
        private readonly ImmutableDictionary<string, List<string>> tableNameToColumnsToAdd;

        /// <summary>
        /// Create a data view definition from a set of source views and view expression.
        /// </summary>
        /// <param name="tableName">The visible table name.</param>
        /// <param name="inputExpression">The expression to use to create the view.</param>
        /// <param name="sourceTables">Source tables used by the view.</param>
        /// <param name="sourceViews">Source views used by the view.</param>
        /// <param name="axisToHierarchyTable">The axis hierarchies used.</param>
        /// <param name="axisToHierarchyTableInOverExpressions">The axis hierarchies used in over expressions.</param>
        /// <param name="dataManager">The data manager to be used.</param>
        /// <param name="propertyRegistry">The property registry to be used.</param>
        /// <param name="aggregationBehavior">Possible values are DataViewAggregationBehavior.</param>
        public DataViewDefinition2(string mainTableName,
                                   string tableName,
                                   Expressions.QueryExpressionParsed inputExpression,
                                   IEnumerable<DataTable> sourceTables,
                                   IEnumerable<DataView2> sourceViews,
                                   IDictionary<string, DataView2> axisToHierarchyTable,
                                   IDictionary<Visuals.AxisInformation, DataView2> axisToHierarchyTableInOverExpressions,
                                   DataManager dataManager,
                                   DataProperties.IDataPropertyRegistry propertyRegistry,
                                   DataViewAggregationBehavior aggregationBehavior,
                                   Dictionary<string, List<string>> tableNameToColumnsToAdd,
                                   Internal.Utilities.Collections.DisposableCollection disposableCollection,
                                   DataViewMarkingComputation markingMode,
                                   IDictionary<string, string> markingExpressions,
                                   bool gapFillingEnabled,
                                   bool hasFilteringTranslationIssue,
                                   string markingIssue,
                                   bool waitingForData,
                                   string streamingIssue)
        {

            // Times the whole construction, including type checking, under a single timing block.
            using (Internal.Utilities.Timing.BeginBlock("DataViewDefiniton.ctor"))
            {
                this.markingExpressions = markingExpressions;
                this.hasFilteringTranslationIssue = hasFilteringTranslationIssue;
                this.markingIssue = markingIssue;
                this.waitingForData = waitingForData;
                this.streamingIssue = streamingIssue;

                this.markingMode = markingMode;
                this.disposableCollection = disposableCollection;

                this.resultColumnDefinitions = new Dictionary<string, Internal.Utilities.Collections.Pair<DataProperties.ImmutableDataColumnProperties, ColumnOrigin>>();

                this.tableNameToColumnsToAdd = new ImmutableDictionary<string, List<string>>(tableNameToColumnsToAdd);

                // Column names are fixed before type checking. This throws NameArgumentException
                // when a name is invalid or when two names clash case-insensitively, so no
                // definition is built for such a query.
                var preparedInputExpressionHandle = DataViewDefinition2.ValidateSelectColumnNames(inputExpression);

                // When we are free columning we dont want the hidden columns to be visible in the expression. So we first create the context with hidden columns, then we free column and finaly we remove the hidden columns. If we create the context free column and then add the hidden column the hidden columns need to be free columned to and the free column expression will get to big and take up time.
                var typeCheckContext = DataViewDefinition2.BuildInitialTypeCheckContext(dataManager, propertyRegistry, sourceTables.OfType<DataView>(), sourceViews, axisToHierarchyTable, axisToHierarchyTableInOverExpressions);
                // Runs after the context already holds the hidden source columns and before type
                // checking, which is the order the comment above requires.
                typeCheckContext.HorribleHackForFreeColumnsDoNotUse(tableNameToColumnsToAdd);
                // Only the renamed syntax tree from the validated query is used here, so later
                // steps see the validated aliases and not the original ones.
                Expressions.CreateViewExpressionParsed createViewExpressionParsed = new Expressions.CreateViewExpressionParsed(new Expressions.SyntaxTree.Parsed.ParsedCreateViewExpression(tableName, preparedInputExpressionHandle.SyntaxTree));

                try
                {
                    // Errors are logged here only for ExpressionException, and that exception is
                    // rethrown with its stack intact. Other exception types propagate without
                    // being logged.
                    expressionHandle = createViewExpressionParsed.CreateTypecheckedExpression(typeCheckContext, mainTableName, gapFillingEnabled);
                }
                catch (Exceptions.ExpressionException e)
                {

                    // Unexpected expception errors.
                    DataViewDefinition2.logger.Error("Unexpected expression exception", e);

                    throw;
                }

                // Unpivot queries take their column definitions straight from the type-checked
                // handle and skip the aggregation checks. Dictionary.Add throws if the same name
                // is returned twice.
                if (inputExpression.HasUnpivotExpression)
                {
                    foreach (KeyValuePair<string, Internal.Utilities.Collections.Pair<DataProperties.ImmutableDataColumnProperties, ColumnOrigin>> kvp in expressionHandle.CreateUnpivotColumnDefinitions())
                    {
                        resultColumnDefinitions.Add(kvp.Key, kvp.Value);
                    }
                }
                else
                {
                    // Fills resultColumnDefinitions before the aggregation checks, so the
                    // definitions exist even when a later check throws.
                    this.CreateCalculatedColumnDefinitions(expressionHandle);

                    // Determine if the view is aggregated or not, and perform some validation.
                    bool definitionIsAlwaysAggregated;
                    switch (aggregationBehavior)
                    {
                        case DataViewAggregationBehavior.Auto:
                            // Without GROUP BY, the flag is true when some column is outside
                            // aggregation methods. It is also true when there are no non-unpivot
                            // columns and no aggregation method at all. For example, with no GROUP
                            // BY and one column outside aggregation the flag is true; with zero
                            // such columns, two named columns and no GROUP BY it is false.
                            definitionIsAlwaysAggregated = !expressionHandle.HasGroupBy && (expressionHandle.GetColumnsNotInsideAggregationMethods().Count != 0 || (expressionHandle.ColumnNamesExceptUnpivot.Count == 0 && !expressionHandle.ContainsAggregationMethod()));
                            break;
                        // An explicit Aggregate request always clears the flag, whatever the
                        // expression contains.
                        case DataViewAggregationBehavior.Aggregate:
                            definitionIsAlwaysAggregated = false;
                            break;
                        // An explicit DoNotAggregate request always sets the flag.
                        case DataViewAggregationBehavior.DoNotAggregate:
                            definitionIsAlwaysAggregated = true;
                            break;
                        // Reached only for enum values outside the three handled cases.
                        default:
                            throw Internal.Utilities.ExceptionHelper.InvalidOperation("Invalid aggregation behavior");
                    }

                    // GROUP BY is rejected for DoNotAggregate even though the flag is already set,
                    // because a grouped query cannot be left unaggregated.
                    if (expressionHandle.HasGroupBy && aggregationBehavior == DataViewAggregationBehavior.DoNotAggregate)
                    {
                        throw new InvalidOperationException("Group by not allowed for non aggregated views.");
                    }

                    // Passes true whenever GROUP BY is present or the flag is false. Aggregate
                    // therefore always passes true, and DoNotAggregate always passes false, since
                    // grouped queries were rejected above. In Auto mode the value depends on the
                    // trace above.
                    expressionHandle.ValidateFunctionCalls(expressionHandle.HasGroupBy || !definitionIsAlwaysAggregated);
                }
            }
        }

        /// <summary>
        /// Get the resulting column definitions.
        /// </summary>
        public IDictionary<string, Internal.Utilities.Collections.Pair<DataProperties.ImmutableDataColumnProperties, ColumnOrigin>> ResultColumnDefinitions
        {
            get
            {
                // Returns the same dictionary instance that was filled in the constructor.
                return this.resultColumnDefinitions;
            }
        }

        /// <summary>
        /// Get hold of the internal handle, has to be locked when accessing.
        /// </summary>
        public Expressions.CreateViewExpressionTypeChecked ExpressionHandle
        {
            get
            {
                return expressionHandle;
            }
        }

        public IDictionary<string, string> MarkingExpressions
        {
            get
            {
                return this.markingExpressions;
            }
        }

        public bool HasFilteringTranslationIssue
        {
            get
            {
                return this.hasFilteringTranslationIssue;
            }
        }

        public string MarkingIssue
        {
            get
            {
                return this.markingIssue;
            }
        }

        public string StreamingIssue
        {
            get
            {
                return this.streamingIssue;
            }
        }

        public DataViewMarkingComputation MarkingMode
        {
            get
            {
                return this.markingMode;
            }
        }

        public ImmutableDictionary<string, List<string>> TableNameToColumnsToAdd
        {
            get { return tableNameToColumnsToAdd; }
        }

        public bool WaitingForData
        {
            get
            {
                return this.waitingForData;
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposes the collection passed to the constructor, so other holders of that
            // collection see it disposed too.
            this.disposableCollection.Dispose();
        }

        /// <summary>
        /// Renames on a clash instead of throwing. If "Sales" is taken, the result is "Sales_"
        /// followed by a new GUID. The returned name is added to takenNames, and the set's own
        /// comparer decides what counts as taken.
        /// </summary>
        internal static string CreateValidName(string name, HashSet<string> takenNames)
        {
            if (takenNames.Contains(name))
            {
                name = name + "_" + System.Guid.NewGuid();
            }

            takenNames.Add(name);
            return name;
        }

        internal static string CreateValidName(Expressions.SyntaxTree.Parsed.ParsedSelectItem column, HashSet<string> takenNames)
        {
            // Uses the implicit alias when present, otherwise the trimmed text of the select item.
            string name = string.IsNullOrEmpty(column.ImplicitAlias) ? column.ToString().Trim() : column.ImplicitAlias;
            if (takenNames.Contains(name))
            {
                name = name + "_" + System.Guid.NewGuid();
            }

            takenNames.Add(name);
            return name;
        }

        /// <summary>
        /// Unlike CreateValidName, this throws on a duplicate. An item with an explicit Alias is
        /// never truncated.
        /// </summary>
        internal static string ValidateUniqueColumnName(Expressions.SyntaxTree.Parsed.ParsedSelectItem column, HashSet<string> takenNames)
        {
            string columnName = string.IsNullOrEmpty(column.ImplicitAlias) ? column.ToString().Trim() : column.ImplicitAlias;
            return ValidateUniqueColumnName(takenNames, columnName, column.Alias != null);
        }

        private static string ValidateUniqueColumnName(HashSet<string> columnNames, string name, bool hasAlias)
        {
            try
            {
                NameString.ValidateNameArgument("name", name);
            }
            catch (Internal.Exceptions.NameArgumentException e)
            {
                // Only an over-long name without an explicit alias is forgiven. It is cut to
                // NameString.MaxLength - 10 characters and given "...", ending 7 characters under
                // the limit. Every other validation failure is rethrown.
                if (!hasAlias && e.TooLongName)
                {
                    name = name.Substring(0, NameString.MaxLength - 10);
                    name += "...";
                }
                else
                {
                    throw;
                }
            }

            // Uniqueness is checked after truncation. Two long unaliased names that share their
            // first MaxLength - 10 characters therefore collide and throw here.
            if (columnNames.Contains(name))
            {
                throw new Internal.Exceptions.NameArgumentException("Not unique names.");
            }

            columnNames.Add(name);
            return name;
        }

        /// <summary>
        /// Order matters. Old DataView sources are added unconditionally first, then the plain axis
        /// hierarchies with a null hierarchy expression. Next come the over-expression hierarchies,
        /// skipped when a hierarchy of that name is already present, so the earlier entry wins.
        /// Last come the DataView2 sources, skipped when ContainsTable already reports their name.
        /// </summary>
        private static Expressions.QualifiedTypeCheckContext BuildInitialTypeCheckContext(DataManager dataManager, DataProperties.IDataPropertyRegistry propertyRegistry, IEnumerable<DataView> oldSourceViews, IEnumerable<DataView2> sourceViews, IDictionary<string, DataView2> hierarchyTables, IDictionary<Visuals.AxisInformation, DataView2> hierarchyTablesInOverExpressions)
        {
            Expressions.QualifiedTypeCheckContext typeCheckContext = new Expressions.QualifiedTypeCheckContext(dataManager, propertyRegistry);
            foreach (DataView table in oldSourceViews)
            {
                typeCheckContext.Add(table);
            }

            foreach (KeyValuePair<string, DataView2> keyValuePair in hierarchyTables)
            {
                typeCheckContext.AddAxisHierarchy(keyValuePair.Key, keyValuePair.Value, null);
            }

            foreach (KeyValuePair<Visuals.AxisInformation, DataView2> keyValuePair in hierarchyTablesInOverExpressions)
            {
                var visualAxisHierarchy = keyValuePair.Key;
                Expressions.HierarchyExpressionParsed handle = visualAxisHierarchy.Expression;
                DataView2 hierarchyView = keyValuePair.Value;
                if (!typeCheckContext.ContainsAxisHierarchy(visualAxisHierarchy.Name))
                {
                    typeCheckContext.AddAxisHierarchy(visualAxisHierarchy.Name, hierarchyView, handle);
                }
            }

            foreach (DataView2 sourceView in sourceViews)
            {
                if (!typeCheckContext.ContainsTable(sourceView.Name))
                {
                    typeCheckContext.Add(sourceView);
                }
            }

            return typeCheckContext;
        }

        private static Expressions.QueryExpressionParsed ValidateSelectColumnNames(Expressions.QueryExpressionParsed expressionHandle)
        {
            // Case-insensitive, so "Sales" and "sales" count as the same column and the second one
            // throws.
            HashSet<string> columnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var columns = new ImmutableListBuilder<Expressions.SyntaxTree.Parsed.ParsedSelectItem>(new Expressions.SyntaxTree.Parsed.ParsedSelectItem[0]);
            var selectStatement = expressionHandle.SyntaxTree;
            foreach (Expressions.SyntaxTree.Parsed.ParsedSelectItem selectItem in selectStatement.SelectClause.Columns)
            {
                // Each item keeps its position, and its top-level alias is replaced with the
                // validated name.
                var aliasReplacer = new Expressions.Visitors.Parsed.TopLevelAliasReplacer(new Expressions.SyntaxTree.Parsed.ParsedAlias(ValidateUniqueColumnName(selectItem, columnNames)));
                columns.Add(selectItem.Accept(aliasReplacer));
            }

            // Rebuilds the statement with the new column list. The cached, not-aggregated,
            // distinct and top settings and the from, where, group by and order by clauses are all
            // carried over.
            var selectStatementWithValidatedColumnNames = new Expressions.SyntaxTree.Parsed.ParsedSelectStatement(new Expressions.SyntaxTree.Parsed.ParsedSelectClause(columns.Build(), selectStatement.SelectClause.Cached, selectStatement.SelectClause.NotAggregated, selectStatement.SelectClause.Distinct, selectStatement.SelectClause.TopClause), selectStatement.FromClause, selectStatement.WhereClause, selectStatement.GroupByClause, selectStatement.OrderByClause);
            return new Expressions.QueryExpressionParsed(selectStatementWithValidatedColumnNames, null);
        }

        private void CreateCalculatedColumnDefinitions(Expressions.CreateViewExpressionTypeChecked typeCheckedQueryHandle)
        {
            foreach (Expressions.ColumnExpressionTypeChecked columnExpression in typeCheckedQueryHandle.ColumnExpressions)
            {
                // Uses the explicit alias if there is one, otherwise the expression text.
                string columnName = columnExpression.Alias != null ? columnExpression.Alias : columnExpression.ToString();

                // The first column with a given name wins, and later duplicates are skipped
                // silently, unlike the unpivot branch, which throws on a duplicate.
                if (!this.resultColumnDefinitions.ContainsKey(columnName))
                {
                    this.resultColumnDefinitions.Add(columnName, new Internal.Utilities.Collections.Pair<DataProperties.ImmutableDataColumnProperties, ColumnOrigin>(columnExpression.Properties, columnExpression.TypecheckedSyntaxTree.ColumnOrigin));
                }
            }
        }
    }
}
