using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using log4net;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Reader over the pivoted result; valuesCursor and currentValuesRow must advance together,
    /// because the row counter is what indexes categoryPositions.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class PivotReader : DataRowReader
    {
        /// <summary>
        /// Logs the missing-columns report at Info level, in addition to the error added to the
        /// load report.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (PivotReader));

        /// <summary>
        /// The C++ table that holds the results that have been processed.
        /// </summary>
        private CxxViewResult input;
        /// <summary>
        /// One entry per value column, in value-column order, holding what that aggregation yields
        /// over zero rows. A category cell whose identity has no result row for that category
        /// receives this value. It is only filled when there is at least one value column.
        /// </summary>
        private readonly List<DataValue> defaultValues;
        /// <summary>
        /// One updater per generated category column; the index in this list is the updater id
        /// stored in categoryPositions. Passing true copies the current source value, passing false
        /// writes the matching default value.
        /// </summary>
        private readonly List<Action<bool>> cursorUpdaters;
        /// <summary>
        /// Signatures that LookupColumn could not resolve, in lookup order and possibly repeated;
        /// they are reported once per name after construction.
        /// </summary>
        private readonly IList<DataColumnSignature> missingColumns = new List<DataColumnSignature>();
        private readonly string resultNamingExpression = Resources.PivotResultNamingExpression;
        private readonly string transferNamingExpression = "%A(%T)";
        /// <summary>
        /// Output columns in their final order: identity columns, then the category columns of each
        /// value column sorted by name, then transfer columns.
        /// </summary>
        private readonly IList<DataRowReaderColumn> resultColumns = new List<DataRowReaderColumn>();
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;
        /// <summary>
        /// Properties of every valuesCursor column after the per-column updaters from ConstructCore
        /// have been applied, indexed like valuesCursor.Cursors.
        /// </summary>
        private List<ImmutableDataColumnProperties> valuesProperties = new List<ImmutableDataColumnProperties>();
        /// <summary>
        /// Integer placeholder created on first use for a column-less Count aggregation; reference
        /// equality with it marks a source as having an empty visible name.
        /// </summary>
        private CxxDataColumn dummyColumn;
        /// <summary>
        /// Placed between the formatted category values when building the key string that replaces
        /// %C in result column names.
        /// </summary>
        private readonly string categorySeparator;
        /// <summary>
        /// Index of the first category column in valuesCursor; it equals the value-column count
        /// plus the identity-column count.
        /// </summary>
        private int firstCategoryCursorIndex;
        /// <summary>
        /// Index of the first identity column in valuesCursor, which also makes it the number of
        /// value columns that passed type checking; it is the row stride of categoryPositions.
        /// </summary>
        private int firstIdentityCursorIndex;
        /// <summary>
        /// Index of the first transfer column; the transfer block runs up to the second-to-last
        /// cursor, because the last one is the grouping marker.
        /// </summary>
        private int firstTransferIndex;

        // Lookup
        private Dictionary<DataColumnSignature, int> signatureToIndex;
        /// <summary>
        /// Typed view of the last valuesCursor column; consecutive result rows with an equal value
        /// here make up one output row.
        /// </summary>
        private ExpressionCursor<int> newIdentityRowsColumnCursor;

        /// <summary>
        /// Row-major table of updater ids: entry row * firstIdentityCursorIndex + position names
        /// the category updater for that value position in that result row. With 2 value columns,
        /// result row 3 uses entries 6 and 7.
        /// </summary>
        private readonly IList<int> categoryPositions;
        /// <summary>
        /// Cursor over the grouped result table; it stays null when there were no columns to query,
        /// and then the reader yields no rows.
        /// </summary>
        private DataRowCursor2 valuesCursor;

        /// <summary>
        /// The C++ table that holds the results of the main SQL select.
        /// </summary>
        private CxxCreateViewResult valuesTable;
        /// <summary>
        /// Zero-based number of the result row valuesCursor is on, or -1 when the result is empty.
        /// </summary>
        private int currentValuesRow;
        /// <summary>
        /// Set once valuesCursor runs past its last row, so the output row built from the final
        /// group is still returned and the following call stops.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Updaters that copy identity columns, transfer columns and the marker from the first
        /// result row of each group; null when valuesCursor is null.
        /// </summary>
        private readonly ImmutableList<Action> identityDependentUpdaters;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="input">A data row reader that provides the input.</param>
        /// <param name="identityColumns">An entumeration of column signatures that identify which columns
        /// to use as identity columns. In this case they can be regarded as grouping columns as
        /// only the unique combinations of these columns will be returned from the transformation.</param>
        /// <param name="categoryColumns">An enumeration of column signatures that identify which columns
        /// to use as category columns. In this case the values in the row identified by the combination
        /// of identity columns will be stretched horisontally as unique columns are created for each 
        /// category.</param>
        /// <param name="valueColumns">An enumeration of aggregations that specify which columns to
        /// aggregate and how. These values will end up as the star, that is the values within the stretched
        /// category columns.</param>
        /// <param name="transferColumns">An enumeration of aggregations that specify which columns to
        /// aggregate and how. These columns will carry over values to the transformation result.</param>
        /// <param name="resultNamingExpression">The specification of how to name the result columns.</param>
        /// <param name="transferNamingExpression">The specification of how to name the transfer columns.</param>
        /// <param name="categorySeparator">The string to insert between categories in concatenations, such as results column names.</param>
        /// <param name="loadReport">The load report to populate any warnings and errors in.</param>
        /// <param name="session">The CXX session.</param>
        /// <param name="globalMethodRegistry">The global method registry to use.</param>
        /// <param name="propertyRegistry">The property registry to use.</param>
        public static PivotReader Create(
            DataRowReader input,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<DataColumnSignature> categoryColumns,
            IEnumerable<ColumnAggregation> valueColumns,
            IEnumerable<ColumnAggregation> transferColumns,
            string resultNamingExpression,
            string transferNamingExpression,
            string categorySeparator,
            PartialDataLoadReport loadReport,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IDataPropertyRegistry propertyRegistry)
        {
            // Parallel builders: entry n of each describes input column n, which is also column n
            // of the temporary table.
            var columnNamesBuilder = new ImmutableListBuilder<string>();
            var columnBuilder = new ImmutableListBuilder<CxxColumnId>();
            var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var managedColumnProperties = new List<ImmutableDataColumnProperties>();
            var columnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>();
            // Declared outside the try block so the finally block can remove the table whether
            // construction succeeds or throws.
            CxxTable tempCxxTable = null;
            try
            {
                // Copy the input into a temporary table
                tempCxxTable = CxxDataTransfer.CreateTable(input, session, new PartialDataLoadReport(), true, ulong.MaxValue);
                // Temporary table columns are addressed by position, in the same order as the
                // input columns.
                ulong columnIndex = 0;
                foreach (var column in input.Columns)
                {
                    columnNamesBuilder.Add(column.Name);
                    columnBuilder.Add(tempCxxTable[columnIndex]);
                    // Type-check properties go into the view, while the plain copies built on the
                    // next line become the input column properties used for lookup and metadata.
                    columnPropertiesBuilder.Add(ImmutableDataColumnProperties.CreateForTypeCheck(column.Properties, propertyRegistry));
                    managedColumnProperties.Add(new ImmutableDataColumnProperties(column.Properties));
                    columnOriginsBuilder.Add(column.ColumnOrigin);
                    columnIndex++;
                }

                const string tableName = "__InputTable__";
                // Use a unique name for the view on the temporary table
                var view = new CxxViewResult(
                    new CxxCreateViewResult(
                        tableName + Guid.NewGuid().ToString(),
                        tempCxxTable.Id,
                        columnNamesBuilder.Build(),
                        columnBuilder.Build(),
                        columnPropertiesBuilder.Build(),
                        columnOriginsBuilder.Build(),
                        CxxQueryExecutionInfoCodes.None,
                        CxxQueryExecutionErrorCodes.None),
                        input.ResultProperties,
                        session,
                        globalMethodRegistry);

                // The constructor does all query building and cursor creation against the view
                // before control returns here.
                var reader = new PivotReader(view, identityColumns, categoryColumns, valueColumns, transferColumns, 
                    resultNamingExpression, transferNamingExpression, categorySeparator, loadReport, session, globalMethodRegistry, propertyRegistry, managedColumnProperties);

                // We must cold-reset the reader here. If the input uses a cursor as its source, copying it
                // into the table above will have moved it to the end. By resetting it here we can ensure that
                // the "external view" of the reader will have its cursor at the start position.
                input.Reset();
                return reader;
            }
            finally
            {
                // Runs in every case; on success the constructor has already built its cursor and
                // default values over the view by this point.
                if (tempCxxTable != null)
                    session.ColumnManager.Tables.Remove(tempCxxTable.Id);
            }
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="input">A CxxViewResult that provides the input.</param>
        /// <param name="identityColumns">An entumeration of column signatures that identify which columns
        /// to use as identity columns. In this case they can be regarded as grouping columns as
        /// only the unique combinations of these columns will be returned from the transformation.</param>
        /// <param name="categoryColumns">An enumeration of column signatures that identify which columns
        /// to use as category columns. In this case the values in the row identified by the combination
        /// of identity columns will be stretched horisontally as unique columns are created for each 
        /// category.</param>
        /// <param name="valueColumns">An enumeration of aggregations that specify which columns to
        /// aggregate and how. These values will end up as the star, that is the values within the stretched
        /// category columns.</param>
        /// <param name="transferColumns">An enumeration of aggregations that specify which columns to
        /// aggregate and how. These columns will carry over values to the transformation result.</param>
        /// <param name="resultNamingExpression">The specification of how to name the result columns.</param>
        /// <param name="transferNamingExpression">The specification of how to name the transfer columns.</param>
        /// <param name="categorySeparator">The string to insert between categories in concatenations, such as results column names.</param>
        /// <param name="loadReport">The load report to populate any warnings and errors in.</param>
        /// <param name="session">The CXX session.</param>
        /// <param name="globalMethodRegistry">The global method registry to use.</param>
        /// <param name="propertyRegistry">The property registry to use.</param>
        public static PivotReader Create(
            CxxViewResult input,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<DataColumnSignature> categoryColumns,
            IEnumerable<ColumnAggregation> valueColumns,
            IEnumerable<ColumnAggregation> transferColumns,
            string resultNamingExpression,
            string transferNamingExpression,
            string categorySeparator,
            PartialDataLoadReport loadReport,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IDataPropertyRegistry propertyRegistry)
        {
            // For a view input, the properties already on the view's columns serve as the input
            // column properties, and no data is copied.
            var managedColumnProperties = new List<ImmutableDataColumnProperties>();
            foreach (CxxDataColumn column in input.Columns)
            {
                managedColumnProperties.Add(column.Properties);
            }

            return new PivotReader(input, identityColumns, categoryColumns, valueColumns, transferColumns,
                resultNamingExpression, transferNamingExpression, categorySeparator, loadReport, session, globalMethodRegistry, propertyRegistry, managedColumnProperties);
        }

        private PivotReader(
            CxxViewResult input,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<DataColumnSignature> categoryColumns,
            IEnumerable<ColumnAggregation> valueColumns,
            IEnumerable<ColumnAggregation> transferColumns,
            string resultNamingExpression,
            string transferNamingExpression,
            string categorySeparator,
            PartialDataLoadReport loadReport,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IDataPropertyRegistry propertyRegistry,
            List<ImmutableDataColumnProperties> inputColumnProperties)
            : base(loadReport, true)
        {
            this.input = input;
            this.categorySeparator = categorySeparator;
            this.resultNamingExpression = resultNamingExpression;
            this.transferNamingExpression = transferNamingExpression;
            resultColumns = new List<DataRowReaderColumn>();
            cursorUpdaters = new List<Action<bool>>();
            defaultValues = new List<DataValue>();
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            categoryPositions = new ChunkedList<int>();
            // The context is given the input view, so expressions qualified with its name
            // type-check against it.
            var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, this.session);
            typeCheckContext.Add(this.input.View);
            // ConstructCore must run before InitializeColumns: it fills valuesCursor,
            // valuesProperties, defaultValues and the block boundaries that InitializeColumns
            // reads.
            ConstructCore(valueColumns, this.input.View.ViewName, categoryColumns, propertyRegistry, typeCheckContext, this.input.View.ViewId, inputColumnProperties, this.input.View.ColumnIds, identityColumns, transferColumns, loadReport);

            // Unresolved columns produce a single error, and construction continues without them.
            if (missingColumns.Count > 0)
            {
                string report = GetMissingColumnsReport();
                Logger.Info(report);
                loadReport.AddError(report);
            }

            // identityDependentUpdaters is readonly, so it can only be assigned through this out
            // parameter inside the constructor.
            InitializeColumns(propertyRegistry, globalMethodRegistry, out identityDependentUpdaters);
        }

        /// <summary>
        /// Guarded on valuesCursor, so a second dispose, or a reader that never built a cursor,
        /// skips releasing the result table.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && valuesCursor != null)
            {
                valuesCursor.Dispose();
                valuesCursor = null;
                var manager = new CxxColumnManager(session);
                // Removes the grouped result table from the session by its view id, after its
                // cursor has been disposed.
                manager.Tables.Remove(valuesTable.ViewId);
                valuesTable = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Empty when no cursor was built, because InitializeColumns adds nothing in that case.
        /// </summary>
        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return resultColumns;
        }

        /// <summary>
        /// Carries over the input's result properties and marks the result as produced by the pivot
        /// transformation.
        /// </summary>
        protected override ResultProperties GetResultPropertiesCore()
        {
            var result = new ResultProperties(input.ResultProperties, false);
            result.SetProperty("Transformation", PivotTransformation.PropertyPrefix);
            return result;
        }

        /// <summary>
        /// Precondition: valuesCursor already sits on the first result row of the next group, which
        /// both construction and ResetCore ensure. Each call consumes all consecutive rows sharing
        /// one marker value and leaves the cursor on the first row of the following group.
        /// </summary>
        protected override bool MoveNextCore()
        {
            if (valuesCursor == null)
                return false;

            if (finished)
                return false;

            // Update identity-relevant cursors (columns bound to the cursor built from "all identity-relevant columns")
            foreach (Action updater in identityDependentUpdaters)
            {
                // Runs before the row loop, so identity and transfer columns take their values
                // from the group's first result row.
                updater();
            }

            // Update diff-relevant cursors (columns bound to cursors build from the category columns)
            var updatedUpdaterIds = new HashSet<int>();
            // Marker value of the group's first row; the loop stops at the first row carrying a
            // different value.
            int groupingResult = newIdentityRowsColumnCursor.CurrentValue;

            do
            {
                // (first motion always updates the first value as identity and diff columns are
                // always considered to be identical before stepping into the value-row iterator 
                // below)
                for (int position = 0; position < firstIdentityCursorIndex; position++)
                {
                    // Example: with 2 value columns, result row 3 at position 1 reads entry 7.
                    int updaterId = categoryPositions[(currentValuesRow * firstIdentityCursorIndex) + position];
                    // true means this group has a result row for this category, so the cell copies
                    // from the result.
                    cursorUpdaters[updaterId](true);
                    updatedUpdaterIds.Add(updaterId);
                }
                // Incremented before MoveNext so the counter keeps pointing at the row
                // valuesCursor is on.
                currentValuesRow++;
                if (!valuesCursor.MoveNext())
                {
                    // The group just collected is still returned as a row; the next call returns
                    // false because finished is set.
                    finished = true;
                    break;
                }
            } while (groupingResult == newIdentityRowsColumnCursor.CurrentValue);

            // Reflect identitites that have not been updated (as they miss in the values result set)
            for (int i = 0; i < cursorUpdaters.Count; i++)
            {
                // Category cells not touched by this group receive their default, so values from
                // an earlier group never carry over into this row.
                if (!updatedUpdaterIds.Contains(i))
                {
                    cursorUpdaters[i](false);
                }
            }

            return true;
        }

        /// <summary>
        /// Only a column-less "Count" aggregation qualifies, matched case-insensitively, and it
        /// maps to the shared dummy column. Anything else returns false and is resolved through
        /// LookupColumn.
        /// </summary>
        private bool TryGetSpecialAggregationColumn(ColumnAggregation columnAggregation, out CxxDataColumn target)
        {
            if (columnAggregation.Column == null && "Count".ToUpperInvariant().Equals(columnAggregation.Aggregation.ToUpperInvariant()))
            {
                if (dummyColumn == null)
                    dummyColumn = CxxDataColumn.Create(session, globalMethodRegistry, DataType.Integer.DefaultProperties,
                        CxxColumnId.None, CxxTableId.None, Resources.Formatter_EmptyString, ColumnOrigin.Temporary);
                target = dummyColumn;
                return true;
            }
            target = null;
            return false;
        }

        /// <summary>
        /// Rewinds the cursor and places it on its first row again, restoring the state
        /// MoveNextCore expects; with no cursor there is nothing to reset.
        /// </summary>
        protected override void ResetCore()
        {
            if (valuesCursor != null)
            {
                valuesCursor.Reset();
                if (valuesCursor.MoveNext())
                {
                    finished = false;
                    currentValuesRow = 0;
                }
                else
                {
                    finished = true;
                    currentValuesRow = -1;
                }
            }
        }

        /// <summary>
        /// Builds SELECT ... FROM inputTableName with an optional WHERE clause, a GROUP BY only
        /// when the list is non-empty, and an ascending ORDER BY on a single named column.
        /// </summary>
        private static ParsedSelectStatement CreateQuery(IEnumerable<ParsedSelectItem> expressions, string inputTableName,
            ParsedSelectItem whereExpr = null, IList<ParsedSelectItem> groupBy = null, string orderBy = null)
        {
            var selectClause = new ParsedSelectClause(new ImmutableList<ParsedSelectItem>(expressions));
            var fromClause = new ParsedFromClause(new ParsedViewObject(inputTableName));
            ParsedWhereClause whereClause = whereExpr != null ? new ParsedWhereClause(whereExpr) : null;
            ParsedGroupByClause groupByClause = groupBy != null && groupBy.Count > 0 ? new ParsedGroupByClause(groupBy) : null;
            ParsedOrderByClause orderByClause = orderBy != null ? new ParsedOrderByClause(new[] { new ParsedSortSpecification(new QualifiedName(orderBy, null), SortOrder.Ascending) }) : null;

            return new ParsedSelectStatement(selectClause, fromClause, whereClause, groupByClause, orderByClause);
        }

        /// <summary>
        /// Builds the grouped query whose columns are, in order, the value aggregations, identity
        /// columns, category columns, transfer aggregations and the marker, together with one
        /// property updater per column in the same order. Every item added to transfromDescriptions
        /// must be paired with exactly one entry in columnPropertiesUpdateActions, because
        /// CreateCursor applies them by index. It also sets the three block boundaries and the
        /// default values, and opens the cursor on its first row when any column exists.
        /// </summary>
        private void ConstructCore(IEnumerable<ColumnAggregation> valueColumns, string inputTableName,
            IEnumerable<DataColumnSignature> categoryColumns, IDataPropertyRegistry propertyRegistry,
            QualifiedTypeCheckContext typeCheckContext, CxxTableId inputTableId,
            IList<ImmutableDataColumnProperties> inputColumnProperties,
            IList<CxxColumnId> inputColumnIds,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<ColumnAggregation> transferColumns, PartialDataLoadReport loadReport)
        {
            const string mainResultTable = "__ResultGroupByTable__";
            // The random suffix keeps the name of the result view distinct.
            string groupByVectorName = mainResultTable + Guid.NewGuid();

            // Track the column names used so far to be able to uniquify the next one
            var usedColumnNames = new HashSet<string>();
            var transfromDescriptions = new List<ParsedSelectItem>();

            // First: Add the category columns in order to be able to sort the results
            // according to the expected output.
            var actualCategoryColumns = new List<CxxDataColumn>();
            // Unresolved category signatures are dropped here and recorded as missing by
            // LookupColumn.
            if (categoryColumns != null)
            {
                foreach (var categorySignature in categoryColumns)
                {
                    CxxDataColumn match;
                    if (LookupColumn(inputColumnProperties, categorySignature, out match))
                    {
                        actualCategoryColumns.Add(match);
                    }
                }
            }

            // Preserve properties for all non-paired columns. For paired columns we must overwrite the
            // data source properties with our own:
            var columnPropertiesUpdateActions = new List<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>>();

            // Second: Add the value columns
            firstIdentityCursorIndex = 0;
            if (valueColumns != null)
            {
                foreach (var valueColumn in valueColumns)
                {
                    CxxDataColumn sourceColumn;
                    // A column-less Count uses the dummy column; any other aggregation needs its
                    // signature to resolve against the input.
                    if (TryGetSpecialAggregationColumn(valueColumn, out sourceColumn) || LookupColumn(inputColumnProperties, valueColumn.Column, out sourceColumn))
                    {
                        var noAggregation = string.IsNullOrEmpty(valueColumn.Aggregation);
                        var expressionText = new StringBuilder();
                        // Example: aggregation "Sum" on column Sales gives Sum(...) around the
                        // identifier written for Sales and the input table; an empty aggregation
                        // uses None, and a column-less Count gives Count() with no argument.
                        expressionText.Append(noAggregation ? "None" : valueColumn.Aggregation);
                        expressionText.Append("(");
                        if (valueColumn.Column != null)
                        {
                            Utilities.AppendIdentifier(expressionText, sourceColumn.Name, inputTableName);
                        }
                        expressionText.Append(")");
                        var expressionString =
                            ColumnExpressionParsed.Create(expressionText.ToString(),
                                                          PreprocessorContext.Empty);

                        // Only an empty aggregation or the lowercase "none" leaves %M empty; any
                        // other spelling is kept as written.
                        var aggregationName = noAggregation || valueColumn.Aggregation == "none" ? string.Empty : valueColumn.Aggregation;
                        var visibleColumnName = dummyColumn != null && dummyColumn == sourceColumn ? string.Empty : sourceColumn.Name;
                        // Example: with the naming expression "%C %M(%V)", Sum of Sales becomes
                        // "%C Sum(Sales)"; %C is left for InitializeColumns to replace with each
                        // category key.
                        var candidateColumnName =
                            resultNamingExpression.ReplaceOrdinal("%M", aggregationName).ReplaceOrdinal("%V", visibleColumnName);

                        // A value aggregation that fails type checking is reported and skipped
                        // before it takes a name, a column slot or a property updater.
                        try
                        {
                            expressionString.CreateTypecheckedExpression(typeCheckContext, inputTableName);
                        }
                        catch (ExpressionTypeException exception)
                        {
                            loadReport.AddError(Localization.Format(Resources.PivotValueTypecheckError, candidateColumnName, expressionString.Unqualify().PrettyPrint(), exception.GetUserMessageOrMessage()));
                            continue;
                        }

                        bool changed;
                        // usedColumnNames is shared by value, identity, category and transfer
                        // names, so every output name is unique across all four groups; a rename
                        // is reported as a warning.
                        var generatedName = NameString.CreateUniqueNameAllowEmpty(candidateColumnName, usedColumnNames, out changed);
                        loadReport.WarnIfRenamed(candidateColumnName, generatedName, changed);
                        usedColumnNames.Add(generatedName);

                        // Counts the accepted value columns; the final count becomes the start
                        // index of the identity block.
                        firstIdentityCursorIndex++;
                        transfromDescriptions.Add(expressionString.WithAlias(generatedName).SyntaxTree);

                        // Applied to this result column's properties inside CreateCursor;
                        // sourceColumn and visibleColumnName are declared inside the loop body, so
                        // each closure keeps its own values.
                        columnPropertiesUpdateActions.Add(targetProperties =>
                        {
                            var target = new ImmutableDataColumnPropertiesBuilder(targetProperties);
                            target.SetProperty(PivotTransformation.ColumnCategoryProperty, "result");

                            string externalId = sourceColumn.Properties.PropertyExists("ExternalId") ? (string) sourceColumn.Properties.GetProperty("ExternalId") : null;
                            target.SetProperty(PivotTransformation.SourceColumnExternalIdsProperty, "{" + externalId + "}");
                            target.SetProperty(PivotTransformation.SourceColumnNamesProperty, "{" + visibleColumnName + "}");

                            target.SetProperty(PivotTransformation.SourceColumnTypesProperty, "{" + sourceColumn.DataType.Name + "}");
                            target.SetProperty(PivotTransformation.ColumnNamingExpressionProperty, resultNamingExpression);

                            // The braces hold a comma-separated list of the category source
                            // columns, matching the single-source lists set just above.
                            var catIds = new StringBuilder("{");
                            var catNames = new StringBuilder("{");
                            var catTypes = new StringBuilder("{");
                            foreach (var actualCategoryColumn in actualCategoryColumns)
                            {
                                // A separator goes before every entry except the first, so
                                // categories Region and Year give "{Region, Year}". A category
                                // without an external id still receives its separator, which gives
                                // "{, 12}" when only the second column has id 12.
                                if (catNames.Length > 1)
                                {
                                    catIds.Append(", ");
                                    catNames.Append(", ");
                                    catTypes.Append(", ");
                                }
                                if (actualCategoryColumn.Properties.PropertyExists("ExternalId"))
                                {
                                    catIds.Append((string) actualCategoryColumn.Properties.GetProperty("ExternalId"));                                    
                                }
                                catNames.Append(actualCategoryColumn.Name);
                                catTypes.Append(actualCategoryColumn.DataType.Name);
                            }
                            catIds.Append("}");
                            catNames.Append("}");
                            catTypes.Append("}");

                            target.SetProperty(PivotTransformation.CategorySourceColumnExternalIdsProperty, catIds.ToString());
                            target.SetProperty(PivotTransformation.CategorySourceColumnNamesProperty, catNames.ToString());
                            target.SetProperty(PivotTransformation.CategorySourceColumnTypesProperty, catTypes.ToString());

                            target.ExternalId = null; // No column has an external id.
                            target.ExternalName = null; // No column has an external name.

                            if (!noAggregation)
                                target.SetProperty(PivotTransformation.AggregationMethodProperty, valueColumn.Aggregation);

                            return target.Build();
                        });
                    }
                }
            }

            // Create a query on this table
            ParsedSelectStatement valueStatement = CreateQuery(transfromDescriptions, inputTableName, ParsedSelectItem.False);

            // Third: Add the identity columns to the output (restriction)
            var identityItems = new List<ParsedSelectItem>();
            if (identityColumns != null)
            {
                foreach (var identityColumn in identityColumns)
                {
                    CxxDataColumn column;
                    if (LookupColumn(inputColumnProperties, identityColumn, out column))
                    {
                        bool changed;
                        // The output alias is made unique, while the grouping item keeps the
                        // source name so that it still refers to the input column.
                        var columnName = NameString.CreateUniqueNameAllowEmpty(column.Name, usedColumnNames, out changed);
                        loadReport.WarnIfRenamed(column.Name, columnName, changed);
                        usedColumnNames.Add(columnName);

                        // identityItems holds unaliased references that are reused for grouping
                        // and as the identity list of the transfer and marker aggregations.
                        identityItems.Add(ParsedSelectItem.Column(new QualifiedName(column.Name, inputTableName)));
                        transfromDescriptions.Add(ParsedSelectItem.Column(new QualifiedName(column.Name, inputTableName), columnName));

                        var boundColumn = column;
                        columnPropertiesUpdateActions.Add(p =>
                            {
                                var target = new ImmutableDataColumnPropertiesBuilder(p);
                                // Identity columns keep the source's external id and name, unlike
                                // value and transfer columns, which clear both.
                                target.ExternalId = boundColumn.Properties.PropertyExists("ExternalId") ? boundColumn.Properties.ExternalId : null;
                                target.ExternalName = boundColumn.Properties.PropertyExists("ExternalName") ? boundColumn.Properties.ExternalName : null;
                                // No need to add the column properties of the source column since all identity columns already carries those:
                                target.SetProperty(PivotTransformation.ColumnCategoryProperty, "identity");
                                return target.Build();
                            });
                    }
                }
            }

            // Fourth: Add the diff columns to the output (restriction).
            var transferGroupByItems = new List<ParsedSelectItem>(identityItems);

            // Example: 2 value columns and 1 identity column place the first category column at
            // index 3.
            firstCategoryCursorIndex = firstIdentityCursorIndex + identityItems.Count;
            foreach (var column in actualCategoryColumns)
            {
                bool changed;
                string columnName = NameString.CreateUniqueNameAllowEmpty(column.Name, usedColumnNames, out changed);
                loadReport.WarnIfRenamed(column.Name, columnName, changed);
                usedColumnNames.Add(columnName);
                
                // Grouping covers the identity items followed by the category columns, so each
                // result row stands for one identity and category combination.
                transferGroupByItems.Add(ParsedSelectItem.Column(new QualifiedName(column.Name, inputTableName)));

                transfromDescriptions.Add(ParsedSelectItem.Column(new QualifiedName(column.Name, inputTableName), columnName));

                // No changes, just save the source properties:
                columnPropertiesUpdateActions.Add(properties => properties);
            }

            // Identity list passed to the transfer and marker aggregations: empty when there are
            // no category columns, the identity items when both kinds exist, and All over the
            // first category column when there are categories but no identity columns.
            var emptyIdentityList = ParsedSelectItem.EmptyList;
            if (actualCategoryColumns.Count > 0)
            {
                if (identityItems.Count > 0)
                {
                    emptyIdentityList = new ImmutableList<ParsedSelectItem>(identityItems);
                }
                else
                {
                    ParsedColumnObject firstCategory = ParsedSelectItem.Column(new QualifiedName(actualCategoryColumns.First().Name, inputTableName));
                    emptyIdentityList = new ImmutableList<ParsedSelectItem>(new[] { ParsedSelectItem.FunctionCall("All", firstCategory) });
                }
            }

            // Continuing the example, 2 category columns place the first transfer column at index
            // 5, and with one transfer column the marker ends up at index 6.
            firstTransferIndex = firstCategoryCursorIndex + actualCategoryColumns.Count;

            // Fifth: Add the tranfer values columns to the output
            bool hasValuesColumns = false;
            if (transferColumns != null)
            {
                foreach (var transferColumn in transferColumns)
                {
                    CxxDataColumn sourceColumn;
                    if (TryGetSpecialAggregationColumn(transferColumn, out sourceColumn) || LookupColumn(inputColumnProperties, transferColumn.Column, out sourceColumn))
                    {
                        var noAggregation = string.IsNullOrEmpty(transferColumn.Aggregation);
                        var visibleColumnName = dummyColumn != null && dummyColumn == sourceColumn ? string.Empty : sourceColumn.Name;

                        // Example with "%A(%T)": Avg of Price gives "Avg(Price)"; with no
                        // aggregation, or with "none", the source name is used unchanged.
                        string candidateColumnName = noAggregation || transferColumn.Aggregation == "none" ? sourceColumn.Name :
                            transferNamingExpression.ReplaceOrdinal("%A", transferColumn.Aggregation).ReplaceOrdinal("%T", visibleColumnName);

                        // Sometimes the name will be blank if the source name is blank and there is no aggregation.
                        if (string.IsNullOrWhiteSpace(candidateColumnName))
                            candidateColumnName = Resources.Formatter_EmptyString;

                        var originalColumnName = candidateColumnName;
                        bool changed;
                        // The name before this step is kept so the rename warning can show the
                        // name that was requested.
                        candidateColumnName = NameString.CreateUniqueNameAllowEmpty(candidateColumnName, usedColumnNames, out changed);
                        loadReport.WarnIfRenamed(originalColumnName, candidateColumnName, changed);

                        string function = noAggregation ? "None" : transferColumn.Aggregation;
                        var aggregationArgs = transferColumn.Column != null
                                                  ? new ImmutableList<ParsedSelectItem>(ParsedSelectItem.Column(new QualifiedName(sourceColumn.Name, inputTableName)))
                                                  : ParsedSelectItem.EmptyList;

                        // Transfer aggregations get emptyIdentityList as their last argument;
                        // value aggregations are parsed from text and carry no such list.
                        var aggregationAsParsed = new ColumnExpressionParsed(ParsedSelectItem.FunctionCall(function, aggregationArgs, new ParsedAlias(candidateColumnName), emptyIdentityList));

                        // A transfer column that fails type checking is reported and skipped
                        // before any name, slot or updater is recorded for it.
                        try
                        {
                            aggregationAsParsed.CreateTypecheckedExpression(typeCheckContext, inputTableName);
                        }
                        catch (ExpressionTypeException exception)
                        {
                            loadReport.AddError(Localization.Format(Resources.PivotTransferTypecheckError, candidateColumnName, aggregationAsParsed.Unqualify().PrettyPrint(), exception.GetUserMessageOrMessage()));
                            continue;
                        }

                        // Registered only after type checking, so a rejected column does not use
                        // up a name.
                        usedColumnNames.Add(candidateColumnName);

                        columnPropertiesUpdateActions.Add(targetProperties =>
                        {
                            var target = new ImmutableDataColumnPropertiesBuilder(targetProperties);

                            // The final unique name is also written into the column's properties.
                            target.Name = candidateColumnName;
                            target.SetProperty(PivotTransformation.ColumnCategoryProperty, "transfer");
                            string externalId = sourceColumn.Properties.PropertyExists("ExternalId") ? (string) sourceColumn.Properties.GetProperty("ExternalId") : null;
                            target.SetProperty(PivotTransformation.SourceColumnExternalIdsProperty, "{" + externalId + "}");
                            target.SetProperty(PivotTransformation.SourceColumnNamesProperty, "{" + visibleColumnName + "}");
                            target.SetProperty(PivotTransformation.SourceColumnTypesProperty, "{" + sourceColumn.DataType.Name + "}");
                            target.SetProperty(PivotTransformation.ColumnNamingExpressionProperty, transferNamingExpression);
                            if (!noAggregation)
                                target.SetProperty(PivotTransformation.AggregationMethodProperty, transferColumn.Aggregation);

                            target.ExternalId = null; // No column has an external id.
                            target.ExternalName = null; // No column has an external name.

                            return target.Build();
                        });

                        // Makes sure a cursor is built even when only transfer columns resolved.
                        hasValuesColumns = true;
                        transfromDescriptions.Add(aggregationAsParsed.SyntaxTree);
                    }
                }
            }

            // Marker column: First of the internal row index with the identity list. MoveNextCore
            // treats consecutive result rows with an equal marker as one output row.
            transfromDescriptions.Add(ParsedSelectItem.FunctionCall("First",
                                          new ImmutableList<ParsedSelectItem>(ParsedSelectItem.InternalRowIndex),
                                          new ParsedAlias("__IdentityCategory__" + Guid.NewGuid()), emptyIdentityList));

            // Pairs the marker with an updater that leaves its properties unchanged, so the
            // updater count keeps matching the column count.
            columnPropertiesUpdateActions.Add(p => p);

            // With category columns, the result is sorted by the marker so that rows of one
            // identity are adjacent; without them, no ORDER BY is added.
            string orderName = actualCategoryColumns.Count > 0 ? transfromDescriptions.Last().ImplicitAlias : null;
            ParsedSelectStatement transferStatement = CreateQuery(transfromDescriptions, inputTableName, null, transferGroupByItems, orderName);

            var inputViews = new Dictionary<string, TableMetadata>();
            // Metadata describes the input view by name so that the low-level queries can resolve
            // its columns.
            inputViews.Add(inputTableName, new TableMetadata(propertyRegistry, input.ResultProperties, inputTableId, inputColumnProperties.Cast<IDataPropertiesAccessor>().ToList(), inputColumnIds));
            var metadata = new Metadata(propertyRegistry, inputViews);

            // A cursor is only built when at least one column of any kind exists; otherwise
            // valuesCursor stays null and the reader is empty.
            if ((identityItems.Count > 0 || actualCategoryColumns.Count > 0 || firstIdentityCursorIndex > 0) || hasValuesColumns)
            {
                var createViewExpression = new CreateViewExpressionParsed(new ParsedCreateViewExpression(groupByVectorName, transferStatement));
                valuesCursor = CreateCursor(createViewExpression, metadata, columnPropertiesUpdateActions, typeCheckContext,
                    inputTableName, out valuesTable, out valuesProperties);
            }

            if (firstIdentityCursorIndex > 0)
            {
                // valueStatement was built while transfromDescriptions held only the value
                // aggregations, and its always-false WHERE clause makes each aggregation run over
                // zero rows. Its single result row therefore lines up with value positions 0 to
                // firstIdentityCursorIndex - 1.
                var valueStatementParsed = new QueryExpressionParsed(valueStatement);
                CreateDefaultValues(valueStatementParsed, typeCheckContext, metadata, inputTableName);
            }

            if (valuesCursor != null)
            {
                // The marker is the last select item, so its cursor is the last one.
                newIdentityRowsColumnCursor = (ExpressionCursor<int>) valuesCursor.Cursors[valuesCursor.Cursors.Count - 1];

                // Places the cursor on the first row, as MoveNextCore expects.
                if (valuesCursor.MoveNext())
                {
                    finished = false;
                    currentValuesRow = 0;
                }
                else
                {
                    finished = true;
                    currentValuesRow = -1;
                }
            }
        }

        /// <summary>
        /// Type-checks the create-view expression, creates the result table and one cursor per
        /// result column, and returns each column's properties passed through the updater with the
        /// same index. propertyUpdaters must have at least as many entries as the result has
        /// columns.
        /// </summary>
        private static DataRowCursor2 CreateCursor(
            CreateViewExpressionParsed parsed,
            Metadata metadata,
            IList<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>> propertyUpdaters,
            QualifiedTypeCheckContext typeCheckContext,
            string mainTableName,
            out CxxCreateViewResult resultTable,
            out List<ImmutableDataColumnProperties> properties)
        {
            CreateViewExpressionTypeChecked typecheckedTableExpression = parsed.CreateTypecheckedExpression(typeCheckContext, mainTableName);
            CxxSession session = typeCheckContext.Session;
            resultTable = CxxCreateViewResult.Create(typecheckedTableExpression, metadata, session, true);
            List<CxxDataColumn> columns = resultTable.CreateColumns(session, typeCheckContext.GlobalMethodRegistry);
            var builder = new DataRowCursorBuilder(resultTable, new ResultProperties(), typeCheckContext.PropertyRegistry, typeCheckContext.GlobalMethodRegistry, session);

            foreach (CxxDataColumn column in columns)
            {
                builder.Create(column);
            }

            properties = new List<ImmutableDataColumnProperties>();

            for (int i = 0; i < columns.Count; i++)
            {
                ImmutableDataColumnProperties originalProperties = columns[i].Properties;
                properties.Add(propertyUpdaters[i](originalProperties));
            }

            return builder.Build();
        }

        /// <summary>
        /// Runs the value statement, which yields a single row, and wraps each returned value as a
        /// DataValue of the matching select column's return type, appending the values to
        /// defaultValues in column order.
        /// </summary>
        private void CreateDefaultValues(QueryExpressionParsed parsed, QualifiedTypeCheckContext typeCheckContext, Metadata metadata, string mainTableName)
        {
            QueryExpressionTypeChecked typecheckedTableExpression = parsed.CreateTypecheckedExpression(typeCheckContext, mainTableName);

            using (var queryExecutionContext = new CxxQueryExecutionContext(session))
            {
                CxxSelectStatement lowLevelQuery = typecheckedTableExpression.CreateLowLevelQuery(session, metadata, queryExecutionContext);
                int i = 0;

                foreach (object value in CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(session, lowLevelQuery, queryExecutionContext))
                {
                    defaultValues.Add(DataValue.Create(typecheckedTableExpression.TypecheckedSyntaxTree.Select.Columns[i].ReturnType.DataType, value));
                    i++;
                }
            }
        }
        
        /// <summary>
        /// Lists each missing name once, followed by its external identifier in brackets when there
        /// is one. Example: two misses of Sales and one of Region list Sales, then Region.
        /// </summary>
        private string GetMissingColumnsReport()
        {
            var stringBuilder = new StringBuilder(Resources.Pivot_ColumnNotFound);
            var duplicateCheck = new HashSet<string>();

            foreach (var column in missingColumns)
            {
                if (!duplicateCheck.Contains(column.Name))
                {
                    stringBuilder.Append("\n ");
                    stringBuilder.Append(column.Name);

                    if (!string.IsNullOrEmpty(column.ExternalIdentifier))
                    {
                        stringBuilder.Append(" [");
                        stringBuilder.Append(column.ExternalIdentifier);
                        stringBuilder.Append("]");
                    }

                    duplicateCheck.Add(column.Name);
                }
            }

            stringBuilder.Append("\n");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Lazily yields one signature per input column in input order, so a matched index
        /// addresses both inputColumnProperties and input.Columns.
        /// </summary>
        private static IEnumerable<DataColumnSignature> SigsGenerator(IList<ImmutableDataColumnProperties> inputColumnProperties)
        {
            foreach (var properties in inputColumnProperties)
            {
                yield return new DataColumnSignature(new DataColumnProperties(properties, true));
            }
        }

        /// <summary>
        /// The signature-to-index lookup is built through the ref parameter on first use and reused
        /// afterwards; the matched column comes from the input view with the corresponding input
        /// column properties attached.
        /// </summary>
        private bool LookupColumn(IList<ImmutableDataColumnProperties> inputColumnProperties, DataColumnSignature signature, out CxxDataColumn target)
        {
            int index;
            if (DataRowReaderColumnCollection.TryGetColumn(signature, DataColumnSignature.MatchBehavior.Default, 
                ref signatureToIndex, () => SigsGenerator(inputColumnProperties), out index))
            {
                target = input.Columns[index].WithNewProperties(inputColumnProperties[index]);
                return true;
            }
            target = null;
            missingColumns.Add(signature);
            return false;
        }

        /// <summary>
        /// Builds resultColumns and all updaters from the layout that ConstructCore produced.
        /// Identity and transfer columns map one to one onto result columns, while category columns
        /// are discovered by scanning every result row once.
        /// </summary>
        private void InitializeColumns(IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, out ImmutableList<Action> outIdentityDependentUpdaters)
        {
            if (valuesCursor != null)
            {
                var identityDependentUpdatersBuilder = new ImmutableListBuilder<Action>();
            
                // Create the values columns (columns that only move after every cache line in the sql result)
                for (int i = firstIdentityCursorIndex; i < firstCategoryCursorIndex; i++)
                {
                    // Covers the identity block, from firstIdentityCursorIndex up to
                    // firstCategoryCursorIndex; ConfiguredPosition is zero-based within that
                    // block.
                    var properties = new DataColumnProperties(new WrappedPropertyContainer(valuesProperties[i]));
                    properties.SetProperty(PivotTransformation.ConfiguredPosition, i - firstIdentityCursorIndex);
                    IDataRowCompatibleCursor sourceCursor = valuesCursor.Cursors[i];
                    var mutableCursor = DataValueCursor.CreateMutableCursor(properties.DataType);
                    resultColumns.Add(new DataRowReaderColumn(properties.Name, properties.DataType, properties, mutableCursor, valuesTable.ColumnOrigins[i]));
                    // The updater copies this column's current result value, or null, into the
                    // column's own mutable cursor.
                    identityDependentUpdatersBuilder.Add(properties.DataType.Accept(new CursorUpdaterGetter(mutableCursor, sourceCursor)));
                }

                // Prepare for category columns (distinct values of the category columns cause additional columns to appear)
                var uniqueColumns = new Dictionary<string, int>();
                // Builds a separate set of cursors over the same result table, used only for the
                // discovery scan below.
                var cursorsBuilder = new DataRowCursorBuilder(valuesTable, new ResultProperties(), propertyRegistry, methodRegistry, session);
                var categorySeparatorConstant = ParsedSelectItem.Constant(categorySeparator, DataType.String);
                var reducedCategoryColumns = new ImmutableListBuilder<ParsedSelectItem>();
                var reducedCategoryOrigins = new ImmutableListBuilder<ColumnOrigin>();
                bool isFirst = true;
                // Produces one key expression per result row: the formatted category columns with
                // the separator constant between them, so three category columns give two
                // separators.
                for (int i = firstCategoryCursorIndex; i < firstTransferIndex; i++)
                {
                    if (isFirst)
                        isFirst = false;
                    else // Sort directions are irrelevant as in this case the vector is exactly replicated in the output representation:
                        reducedCategoryColumns.Add(categorySeparatorConstant);
                    var columnDescription = ParsedSelectItem.Column(new QualifiedName(valuesTable.ColumnNames[i], valuesTable.ViewName));
                    reducedCategoryColumns.Add(ParsedSelectItem.Format(columnDescription, true, false));
                    reducedCategoryOrigins.Add(valuesTable.ColumnOrigins[i]);
                }
                ParsedSelectItem source;
                ColumnOrigin sourceOrigin;
                // Without category columns the key is a constant empty string, so every row gets
                // the same %C replacement and each value column gets exactly one column.
                if (reducedCategoryColumns.Count > 0)
                {
                    source = ParsedSelectItem.ConcatenateRow(reducedCategoryColumns.Build());
                    sourceOrigin = ColumnOrigin.Combine(reducedCategoryOrigins.Build());
                }
                else
                {
                    source = ParsedSelectItem.Constant(string.Empty, DataType.String);
                    sourceOrigin = ColumnOrigin.ValidConstant(DataType.String, string.Empty);
                }
                ExpressionCursor<string> decodedDistinctValuesCursor = cursorsBuilder.Create<string>(new ColumnExpressionParsed(source), sourceOrigin);
                
                // Defer adding the columns as they are sorted by name before being added

                // Cache first-encountered-category-string->name since the name creation is costly and typically repeated
                var categoryStringUniquenessLookup = new Dictionary<Tuple<string, int>, string>();
                // categoryStringUniquenessLookup is keyed by category key and value position, so a
                // repeated key reuses the name it received the first time instead of asking this
                // generator again.
                var columnNameGenerator = new UniqueNameGenerator();

                // One list per value position, so the category columns of each value column are
                // sorted among themselves.
                var deferredColumns = new List<List<DataRowReaderColumn>>();
                for (var i = 0; i < firstIdentityCursorIndex; i++)
                {
                    deferredColumns.Add(new List<DataRowReaderColumn>());
                }

                ColumnOrigin gridOrigin = decodedDistinctValuesCursor.Origin;
                // categoryPositions is filled in the row order of this scan, and MoveNextCore
                // indexes it by currentValuesRow.
                foreach (var cursorRow in cursorsBuilder.Build())
                {
                    var value = decodedDistinctValuesCursor.CurrentValue;

                    for (int position = 0; position < firstIdentityCursorIndex; position++)
                    {
                        // Determine or gather uniqueness-information for each value component (this would typically be an integer or a string)
                        string uniqueColumnName;
                        if (!categoryStringUniquenessLookup.TryGetValue(Tuple.Create(value, position), out uniqueColumnName))
                        {
                            uniqueColumnName = valuesTable.ColumnNames[position];
                            // Example: a result name "%C Sum(Sales)" with the key "East" becomes
                            // "East Sum(Sales)".
                            uniqueColumnName = uniqueColumnName.ReplaceOrdinal("%C", value);
                            if (string.IsNullOrWhiteSpace(uniqueColumnName))
                                uniqueColumnName = Resources.Formatter_EmptyString;
                            uniqueColumnName = columnNameGenerator.CreateUniqueName(uniqueColumnName);
                            categoryStringUniquenessLookup.Add(Tuple.Create(value, position), uniqueColumnName);
                        }
                        int cursorIndex;
                        // Exactly one id is appended per row and value position, whether the
                        // column is new or already known, which keeps the stride equal to
                        // firstIdentityCursorIndex.
                        if (uniqueColumns.TryGetValue(uniqueColumnName, out cursorIndex))
                        {
                            // For each row, record all value updaters in a ChunkedList (list of them) in order to know
                            // which updaters to execute (finer resolution than pre-binding just one category cursor updater):
                            categoryPositions.Add(cursorIndex);
                        }
                        else
                        {
                            // New ids are handed out in order of first appearance and are not
                            // affected by the later sort.
                            cursorIndex = cursorUpdaters.Count;
                            uniqueColumns.Add(uniqueColumnName, cursorIndex);

                            // Register a value updater for this category and for each row:
                            categoryPositions.Add(cursorIndex);

                            var unpivotedProperties = new DataColumnProperties(new WrappedPropertyContainer(valuesProperties[position]))
                            {
                                Name = uniqueColumnName
                            };
                            // CategoryValueProperty stores the whole key string, not the
                            // individual category values.
                            unpivotedProperties.SetProperty(PivotTransformation.CategoryValueProperty, value);
                            unpivotedProperties.SetProperty(PivotTransformation.ConfiguredPosition, position);

                            DataValueCursor mutableCursor = DataValueCursor.CreateMutableCursor(unpivotedProperties.DataType);
                            // The default for this column is the value aggregation's result over
                            // zero rows at the same position.
                            cursorUpdaters.Add(unpivotedProperties.DataType.Accept(new CategoryCursorUpdaterGetter(mutableCursor, valuesCursor.Cursors[position], defaultValues[position])));
                            ColumnOrigin uniqueColumnOrigin = ColumnOrigin.Combine(valuesTable.ColumnOrigins[position], gridOrigin);
                            deferredColumns[position].Add(new DataRowReaderColumn(uniqueColumnName, unpivotedProperties.DataType, unpivotedProperties, mutableCursor, uniqueColumnOrigin));
                        }
                    }
                }

                // NameComparer uses current-culture comparison, so column order can differ between
                // cultures; the sort is stable, so equal names keep their discovery order.
                var comparer = new NameComparer();
                foreach (var partition in deferredColumns)
                {
                    Sorter.Sort(partition, 0, partition.Count, comparer, SorterPolicy.Stable);
                    foreach (var column in partition)
                        resultColumns.Add(column);
                }

                // Restore remaining column properties and send source column to appropriate cursor bindings (to existing columns)
                for (int i = firstTransferIndex; i < valuesCursor.Cursors.Count - 1; i++)
                {
                    // Covers the transfer block, from firstTransferIndex up to but not including
                    // the marker; ConfiguredPosition is zero-based within that block.
                    var properties = new DataColumnProperties(new WrappedPropertyContainer(valuesProperties[i]));
                    properties.SetProperty(PivotTransformation.ConfiguredPosition, i - firstTransferIndex);
                    IDataRowCompatibleCursor sourceCursor = valuesCursor.Cursors[i];
                    var mutableCursor = DataValueCursor.CreateMutableCursor(properties.DataType);
                    resultColumns.Add(new DataRowReaderColumn(properties.Name, properties.DataType, properties, mutableCursor, valuesTable.ColumnOrigins[i]));
                    identityDependentUpdatersBuilder.Add(properties.DataType.Accept(new CursorUpdaterGetter(mutableCursor, sourceCursor)));
                }

                // The marker is also copied on every output row, into a cursor that is not exposed
                // as a result column.
                var identityResultCursor = valuesCursor.Cursors[valuesCursor.Cursors.Count - 1];
                var identityIndicatorValueCursor = DataValueCursor.CreateMutableCursor(DataType.Integer);
                identityDependentUpdatersBuilder.Add(DataType.Integer.Accept(new CursorUpdaterGetter(identityIndicatorValueCursor, identityResultCursor)));
                outIdentityDependentUpdaters = identityDependentUpdatersBuilder.Build();
            }
            else
            {
                // Without a cursor there are no result columns and no updaters; MoveNextCore
                // returns false before it would read this list.
                outIdentityDependentUpdaters = null;
            }
        }

        /// <summary>
        /// This class acts as a type visitor that creates an action that updates a certain target cursor for columns
        /// in the transform holder. The action (which is a generic delegate) is created given a type. I.e. a valid 
        /// action will only update the target value with a value with the right type.
        /// </summary>
        private sealed class CursorUpdaterGetter : DataTypeVisitorAdapter<Action>
        {
            private readonly IDataRowCompatibleCursor sourceCursor;
            private readonly DataValueCursor targetCursor;

            public CursorUpdaterGetter(DataValueCursor targetCursor, IDataRowCompatibleCursor sourceCursor)
            {
                this.targetCursor = targetCursor;
                this.sourceCursor = sourceCursor;
            }

            /// <summary>
            /// The casts assume T matches the column's data type; a mismatch throws
            /// InvalidCastException when the updater is created, not when it runs.
            /// </summary>
            protected override Action Visit<T>(DataType dataType)
            {
                var mutableCursor = (MutableValueCursor<T>)(object)targetCursor;
                var typedSourceCursor = (ExpressionCursor<T>)(object)sourceCursor;
                return () =>
                {
                    if (typedSourceCursor.IsCurrentValueValid)
                        mutableCursor.MutableDataValue.ValidValue = typedSourceCursor.CurrentValue;
                    else
                        mutableCursor.MutableDataValue.SetNullValue();
                };
            }
        }

        /// <summary>
        /// This class acts as a type visitor that creates an action that updates a certain target cursor for columns
        /// in the transform holder. The action (which is a generic delegate) is created given a type. I.e. a valid 
        /// action will only update the target value with a value with the right type.
        /// </summary>
        private sealed class CategoryCursorUpdaterGetter : IDataTypeVisitor<Action<bool>>
        {
            private readonly DataValue defaultValue;
            private readonly IDataRowCompatibleCursor sourceCursor;
            private readonly DataValueCursor targetCursor;

            public CategoryCursorUpdaterGetter(DataValueCursor targetCursor, IDataRowCompatibleCursor sourceCursor, DataValue defaultValue)
            {
                this.targetCursor = targetCursor;
                this.sourceCursor = sourceCursor;
                this.defaultValue = defaultValue;
            }

            public Action<bool> VisitBinary()
            {
                return Create<BinaryLargeObject>();
            }

            public Action<bool> VisitBoolean()
            {
                return Create<bool>();
            }

            /// <summary>
            /// Currency values are read and written as decimal.
            /// </summary>
            public Action<bool> VisitCurrency()
            {
                return Create<decimal>();
            }

            /// <summary>
            /// Date, DateTime and Time all use DateTime values.
            /// </summary>
            public Action<bool> VisitDate()
            {
                return Create<DateTime>();
            }

            public Action<bool> VisitDateTime()
            {
                return Create<DateTime>();
            }

            public Action<bool> VisitInteger()
            {
                return Create<int>();
            }

            public Action<bool> VisitLongInteger()
            {
                return Create<long>();
            }

            public Action<bool> VisitReal()
            {
                return Create<double>();
            }

            public Action<bool> VisitSingleReal()
            {
                return Create<float>();
            }

            public Action<bool> VisitString()
            {
                return Create<string>();
            }

            public Action<bool> VisitTime()
            {
                return Create<DateTime>();
            }

            public Action<bool> VisitTimeSpan()
            {
                return Create<TimeSpan>();
            }

            /// <summary>
            /// The Undefined type cannot produce a category updater, so building a column of that
            /// type fails here.
            /// </summary>
            public Action<bool> VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("Undefined datatype not supported");
            }

            /// <summary>
            /// The returned action receives whether the current group has a result row for this
            /// category: true copies the source value or null, and false copies the default value.
            /// </summary>
            private Action<bool> Create<T>()
            {
                var mutableCursor = (MutableValueCursor<T>)(object)targetCursor;
                var typedSourceCursor = (ExpressionCursor<T>)(object)sourceCursor;
                return existingIdentity =>
                {
                    if (existingIdentity)
                    {
                        if (typedSourceCursor.IsCurrentValueValid)
                            mutableCursor.MutableDataValue.ValidValue = typedSourceCursor.CurrentValue;
                        else
                            mutableCursor.MutableDataValue.SetNullValue();
                    }
                    else
                        mutableCursor.MutableDataValue.AssignFrom(defaultValue);
                };
            }
        }

        /// <summary>
        /// Orders result columns by name using current-culture string comparison.
        /// </summary>
        private sealed class NameComparer : IComparer<DataRowReaderColumn>
        {
            readonly StringComparer comparer = StringComparer.CurrentCulture;

            public int Compare(DataRowReaderColumn x, DataRowReaderColumn y)
            {
                return comparer.Compare(x.Name, y.Name);
            }
        }
    }
}
