/*
 * Exposes one typed column of a table held in a native query engine session, by building query
 * text and running it through the session's executor helpers. The generic column class answers
 * questions about values, ranges, distinct values and hashes. Its two nested helpers cache
 * distinct-value counts, the sorted distinct list, the row count and validity flags, each behind
 * its own lock. Most queries refer to the column as a bracketed expression tagged with a fresh
 * metadata id, and that same id must be registered through CreateCallbacks on the execution
 * context that runs the query. A row mask that is not full is first copied into a temporary
 * boolean column, which is removed when the surrounding disposable collection is disposed.
 */
namespace Elteno.Dxp.Data.Cxx {
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Expressions.Search;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Data.Selections;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Search;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using static Elteno.Dxp.Internal.Utilities.Localization;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Column whose values are read as T through readerMethodGetter. Identity, table and properties
    /// are fixed per instance, and derived results are computed on first demand and then kept for
    /// that instance.
    /// </summary>
    internal sealed class CxxDataColumn<T> : CxxDataColumn
    {
        /// <summary>
        /// Session that runs every query issued by this column and by its nested helpers.
        /// </summary>
        private readonly CxxSession session;
        /// <summary>
        /// Guards cachedMinAndMax only. The two hash fields are read and written without it.
        /// </summary>
        private readonly object cacheLock = new object();
        /// <summary>
        /// Whole-table minimum and maximum. Stays null until the first full-mask computation;
        /// results for a partial mask are never stored here.
        /// </summary>
        private MinAndMax? cachedMinAndMax;
        /// <summary>
        /// Hash for the current compatibility version, filled on the first GetHashValue call. Null
        /// means it has not been computed yet.
        /// </summary>
        private HashValue hashValue;
        /// <summary>
        /// Hash for the older Pre50 compatibility version, filled on the first GetHashValuePre50
        /// call.
        /// </summary>
        private HashValue hashValuePre50;
        private readonly GlobalMethodRegistry globalMethodRegistry;
        /// <summary>
        /// Tells the executor how to read values of T from a result reader. It is passed wherever
        /// query results become DataValue&lt;T&gt; items.
        /// </summary>
        private readonly ReaderMethodGetter<T> readerMethodGetter;
        /// <summary>
        /// Distinct-value helper bound to this instance. It holds the count bounds and the sorted
        /// value list.
        /// </summary>
        private readonly CxxDistinctValues distinctValues;
        /// <summary>
        /// Row-level helper bound to this instance. It holds the row count, the validity flags and
        /// the set of invalid rows.
        /// </summary>
        private readonly CxxInternalRowValues internalRowValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="CxxDataColumn&lt;T&gt;"/> class.
        /// </summary>
        public CxxDataColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, ImmutableDataColumnProperties properties, CxxColumnId columnId, CxxTableId tableId, ReaderMethodGetter<T> readerMethodGetter, ColumnOrigin columnOrigin)
            : base(columnId, tableId, properties, columnOrigin) {
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            // Both helpers keep a reference to this instance and read Id, TableId, Expression and
            // session through it, so they are created after session is assigned.
            distinctValues = new CxxDistinctValues(this);
            this.readerMethodGetter = readerMethodGetter;
            internalRowValues = new CxxInternalRowValues(this);
        }

        /// <summary>
        /// Used by WithNewProperties. It shares the session, reader getter, registry and any
        /// computed hashes, but creates new helpers and leaves cachedMinAndMax empty, so counts,
        /// lists and min/max are recomputed under the new properties.
        /// </summary>
        private CxxDataColumn(CxxDataColumn<T> that, ImmutableDataColumnProperties newProperties)
            : base(that.Id, that.TableId, newProperties, that.ColumnOrigin) {
            session = that.session;
            distinctValues = new CxxDistinctValues(this);
            hashValue = that.hashValue;
            hashValuePre50 = that.hashValuePre50;
            this.readerMethodGetter = that.readerMethodGetter;
            internalRowValues = new CxxInternalRowValues(this);
            this.globalMethodRegistry = that.globalMethodRegistry;
        }

        /// <summary>
        /// Gets the row values.
        /// </summary>
        public override DataValueCollection RowValues {
            // A new collection wrapper over this column is created on every access.
            get { return new CachedDataValueCollection(this); }
        }

        /// <summary>
        /// Gets DistinctValueMap
        /// </summary>
        public override ValueMap DistinctValueMap {
            // A new value map over this column is created on every access, so it holds no state
            // between calls.
            get { return new CxxValueMap<T>(this); }
        }

        /// <summary>
        /// Gets the distinct values.
        /// </summary>
        public override DistinctValues DistinctValues {
            get { return distinctValues; }
        }

        /// <summary>
        /// Gets the internal row values.
        /// </summary>
        public override InternalRowValues InternalRowValues {
            get { return internalRowValues; }
        }

        /// <summary>
        /// Delegates to FindMaxAndMin, so a full mask can be answered from cachedMinAndMax without
        /// a query.
        /// </summary>
        public override object FindMinValuePublicAPI(IndexSet rowMask)
        {
            return FindMaxAndMin(rowMask).Min;
        }

        /// <summary>
        /// Same delegation as the minimum variant, using the Max half of the pair.
        /// </summary>
        public override object FindMaxValuePublicAPI(IndexSet rowMask)
        {
            return FindMaxAndMin(rowMask).Max;
        }

        /// <summary>
        /// Largest numeric value over the masked rows. It applies the engine's real-valued Max to
        /// NumericValue of the column, so non-real columns are compared through their numeric
        /// value. When the query yields null, the result is a DataValue created without a value.
        /// </summary>
        public override DataValue<double> FindMaxNumericValue(IndexSet rowMask)
        {
            // Disposing the collection at the end of the using removes the temporary mask column,
            // even when the query throws.
            using (var disposeAfter = new DisposableCollection()) {
                CxxColumnManager column_manager = new CxxColumnManager(session);

                CxxMetaDataId metaDataId = new CxxMetaDataId();
                string select;
                // A null or full mask needs no filter, so the aggregation runs straight over the
                // table.
                if (rowMask == null || rowMask.IsFull) {
                    select = SingleInnerNumericAggregation(CxxMethodNames.Max(DataType.Real), metaDataId);
                } else {
                    // Copies the mask into a temporary boolean column of this table so it can
                    // appear in a WHERE clause; the delegate below removes it afterwards.
                    CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(TableId, rowMask, session);
                    disposeAfter.Add(delegate { column_manager.RemoveColumn(indexSetColumn); });

                    select = SingleInnerNumericAggregation(
                        CxxMethodNames.Max(DataType.Real),
                        ColumnNoMetaData(indexSetColumn, DataType.Boolean),
                        metaDataId);
                }

                // CreateCallbacks registers metadata under the same metaDataId that the query text
                // references through NumericValueCallForAggregation.
                object result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(select),
                    CreateCallbacks(metaDataId));

                // A null aggregate is returned as an empty DataValue rather than as zero.
                if (result == null) {
                    return DataValue.Create<double>();
                }

                // The unboxing cast requires the engine to return the aggregate as a boxed double.
                return DataValue.Create<double>((double)result, true);
            }
        }

        /// <summary>
        /// Mirror of FindMaxNumericValue using the real-valued Min aggregation, with the same mask
        /// handling and the same empty result when the query yields null.
        /// </summary>
        public override DataValue<double> FindMinNumericValue(IndexSet rowMask)
        {
            using (var disposeAfter = new DisposableCollection()) {
                CxxColumnManager column_manager = new CxxColumnManager(session);

                CxxMetaDataId metaDataId = new CxxMetaDataId();
                string select;
                if (rowMask == null || rowMask.IsFull) {
                    select = SingleInnerNumericAggregation(CxxMethodNames.Min(DataType.Real), metaDataId);
                } else {
                    CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(TableId, rowMask, session);
                    disposeAfter.Add(delegate {
                        column_manager.RemoveColumn(indexSetColumn);
                    });

                    select = SingleInnerNumericAggregation(
                        CxxMethodNames.Min(DataType.Real),
                        ColumnNoMetaData(indexSetColumn, DataType.Boolean),
                        metaDataId);
                }

                object result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(select),
                    CreateCallbacks(metaDataId));

                if (result == null) {
                    return DataValue.Create<double>();
                }

                return DataValue.Create<double>((double)result, true);
            }
        }

        /// <summary>
        /// Numeric range of the masked rows as a Range from minimum to maximum, or an invalid range
        /// when no numeric value is found.
        /// </summary>
        public override Data.Range FindNumericRange(IndexSet rowMask)
        {
            // For a string column with no mask, the range covers positions in the sorted distinct
            // list rather than values. For example, 5 distinct strings give 0 to 4, and none gives
            // an invalid range.
            if (rowMask == null || rowMask.IsFull) {
                if (this.Properties.DataType == DataType.String) {
                    int count = this.DistinctValues.Count;
                    if (count == 0) {
                        return Data.Range.CreateInvalidRange();
                    }

                    return new Data.Range(0, count - 1);
                }
            }

            // This path serves masked string columns and every non-string column.
            CxxMetaDataId metaDataId = new CxxMetaDataId();
            CxxColumnManager column_manager = new CxxColumnManager(session);
            // A fresh GUID alias names the NumericValue column of the derived table, so each call
            // uses its own alias.
            string numAsReal = FormatInvariant("[{0}]", Guid.NewGuid().ToString());
            // The same alias with the Real type suffix, the form the outer query uses to reference
            // it.
            string numAsRealQuoted = FormatInvariant("{0}{{{1}}}", numAsReal, DataType.Real);
            // Derived table exposing NumericValue of the column under the alias, one row per table
            // row, with metadata attached through metaDataId.
            string numerickValueListWhereNull = FormatInvariant(
                "(SELECT {0}({1}[{3}]) AS {2} FROM [{4}])",
                CxxMethodNames.NumericValue(),
                this.Expression,
                numAsReal,
                metaDataId.LowLevelRepresentation,
                TableId.LowLevelRepresentation);

            // The outer query selects Max first and Min second from the derived table; the order
            // matters when the result array is read below.
            string minMax = FormatInvariant(
                "SELECT CACHED {0}({2}), {1}({2}) FROM {3}",
                CxxMethodNames.Max(DataType.Real), //First
                CxxMethodNames.Min(DataType.Real), //Second
                numAsRealQuoted,
                numerickValueListWhereNull);

            using (var disposeAfter = new DisposableCollection()) {
                // A partial mask appends a WHERE on the temporary index-set column to the outer
                // query.
                if (rowMask != null && !rowMask.IsFull) {
                    CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(TableId, rowMask, session);
                    disposeAfter.Add(delegate {
                        column_manager.RemoveColumn(indexSetColumn);
                    });

                    minMax = FormatInvariant("{0} WHERE {1}", minMax, ColumnNoMetaData(indexSetColumn, DataType.Boolean));
                }

                // Returns one row with two columns: index 0 holds the maximum and index 1 the
                // minimum.
                object[] result = CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(session, new CxxSelectStatement(minMax),
                    CreateCallbacks(metaDataId));

                // If either aggregate is null, an invalid range is returned rather than a
                // half-filled one.
                if (result[0] == null || result[1] == null) {
                    return Data.Range.CreateInvalidRange();
                }

                // The minimum from column 1 comes first, then the maximum from column 0.
                return new Data.Range((double)result[1], (double)result[0]);
            }
        }

        /// <summary>
        /// Returns the minimum and maximum values within the specified mask.
        /// </summary>
        /// <param name="rowMask">The mask.</param>
        /// <returns>The minimum and maximum values within the specified mask.</returns>
        public override MinAndMax FindMaxAndMin(IndexSet rowMask)
        {
            // Unlike the numeric variants, this method reads rowMask.IsFull directly, so the mask
            // must be non-null. A full mask is served from cachedMinAndMax when present; otherwise
            // it is computed and stored.
            using (var disposeAfter = new DisposableCollection()) {
                CxxMetaDataId metaDataId = new CxxMetaDataId();
                CxxColumnManager columnManager = new CxxColumnManager(session);

                string sql;
                if (rowMask.IsFull) {
                    // Only the cache read is locked; the query below runs outside the lock, so
                    // concurrent first callers may each compute the same pair.
                    lock (cacheLock) {
                        if (cachedMinAndMax.HasValue) {
                            return cachedMinAndMax.Value;
                        }
                    }

                    // Whole-table form, with the CACHED keyword and with metadata attached to both
                    // aggregations. The Max and Min method names follow the column's own data
                    // type, not Real.
                    sql = FormatInvariant(
                        "SELECT CACHED {0}({2}[{4}]), {1}({2}[{4}]) FROM [{3}]",
                        CxxMethodNames.Max(DataType),
                        CxxMethodNames.Min(DataType),
                        Expression,
                        TableId.LowLevelRepresentation,
                        metaDataId.LowLevelRepresentation);
                } else {
                    // The masked form filters on a temporary boolean copy of the mask, removed
                    // when disposeAfter is disposed.
                    CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(TableId, rowMask, session);
                    disposeAfter.Add(delegate { columnManager.RemoveColumn(indexSetColumn); });

                    // The masked query omits CACHED, and its result is not kept in
                    // cachedMinAndMax.
                    sql = FormatInvariant(
                        "SELECT {0}({2}[{5}]), {1}({2}[{5}]) FROM [{3}] WHERE {4}",
                        CxxMethodNames.Max(DataType),
                        CxxMethodNames.Min(DataType),
                        Expression,
                        TableId.LowLevelRepresentation,
                        ColumnNoMetaData(indexSetColumn, DataType.Boolean),
                        metaDataId.LowLevelRepresentation);
                }

                CxxSelectStatement statement = new CxxSelectStatement(sql);
                object[] result = CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(session, statement,
                    CreateCallbacks(metaDataId));

                // Max is column 0 and Min is column 1, hence the swapped indices.
                MinAndMax minAndMax = new MinAndMax(result[1], result[0]);
                // Only full-mask results are cached, because a masked result depends on the mask.
                if (rowMask.IsFull) {
                    lock (cacheLock) {
                        cachedMinAndMax = minAndMax;
                    }
                }

                return minAndMax;
            }
        }

        /// <summary>
        /// Returns the minimum and maximum values.
        /// </summary>
        /// <returns>The minimum and maximum values.</returns>
        public override MinAndMax FindMaxAndMin()
        {
            // Parameterless form: the same whole-table query and the same cache as FindMaxAndMin
            // with a full mask.
            CxxMetaDataId metaDataId = new CxxMetaDataId();
            // The cache is checked under the lock, and the query runs without holding it.
            lock (cacheLock) {
                if (cachedMinAndMax.HasValue) {
                    return cachedMinAndMax.Value;
                }
            }

            string select = FormatInvariant(
                "SELECT CACHED {0}({2}[{4}]), {1}({2}[{4}]) FROM [{3}]",
                CxxMethodNames.Max(DataType),
                CxxMethodNames.Min(DataType),
                Expression,
                TableId.LowLevelRepresentation,
                metaDataId.LowLevelRepresentation);
            object[] result = CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(session, new CxxSelectStatement(select),
                CreateCallbacks(metaDataId));

            // Column 1 holds the minimum and column 0 the maximum, as in the masked overload.
            MinAndMax minAndMax = new MinAndMax(result[1], result[0]);
            lock (cacheLock) {
                cachedMinAndMax = minAndMax;
            }

            return minAndMax;
        }

        /// <summary>
        /// Returns the values of the column.
        /// </summary>
        /// <returns>The values of the column.</returns>
        public override IEnumerable<DataValue> GetRowValuesPublicAPI()
        {
            // Reads every row in table order without an execution context; the reader getter turns
            // each result into a DataValue<T>.
            CxxSelectStatement statement = Column();
            return CxxQueryExecutorUtilities.CalculateSingleColumnValues(session, statement, null, readerMethodGetter);
        }

        /// <summary>
        /// Find lhs that is the 'highest' value that is lower than or equal to rhs
        /// </summary>
        public override object FindPreviousValue(object value, SearchMode searchMode)
        {
            // Returns the largest value below value, or at most value unless the mode is
            // ExcludeExactMatch. If nothing qualifies, it returns the column minimum. For example,
            // with values 2, 5 and 9, an input of 6 gives 5 and an input of 1 gives 2.
            CxxMetaDataId metaDataId = new CxxMetaDataId();

            // ExcludeExactMatch uses LESS THAN, since we are working in reverse right now.
            string coercion = searchMode == SearchMode.ExcludeExactMatch ? CxxMethodNames.LessThan(DataType) : CxxMethodNames.LessThanOrEqual(DataType);
            // The visitor formats value as a literal of the column's data type when DataType
            // accepts it below.
            CxxFormatConstantVisitor formatter = new CxxFormatConstantVisitor(value);

            // Comparison between the column, with metadata, and the literal, used as the WHERE
            // condition.
            string where = FormatInvariant(
                "{0}({1}[{2}], {3})", // {1}=[col]{integer}
                coercion,
                this.Expression,
                metaDataId.LowLevelRepresentation,
                DataType.Accept(formatter));

            // Max over the rows that pass the comparison.
            string select = FormatInvariant(
                "SELECT {0}({1}[{2}]) FROM [{3}] WHERE {4}",
                CxxMethodNames.Max(DataType),
                this.Expression,
                metaDataId.LowLevelRepresentation,
                TableId.LowLevelRepresentation,
                where);

            object result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(select),
                CreateCallbacks(metaDataId));
            // No qualifying row makes the query yield null, so the whole-column minimum, possibly
            // cached, is used instead.
            if (result == null) {
                result = FindMaxAndMin().Min;
            }

            return result;
        }

        /// <summary>
        /// Find rhs that is the 'lowest' value that is larger than or equal to lhs.
        /// </summary>
        /// <param name="value">The lhs value. Will be converted to the type of the column.</param>
        /// <param name="searchMode">Search mode used.</param>
        /// <returns>The result. NULL if there was not possible to convert the argument to the proper type. Otherwise the type of the column or NULL.</returns>
        public override object FindNextValue(object value, SearchMode searchMode)
        {
            CxxMetaDataId metaDataId = new CxxMetaDataId();

            // ExcludeExactMatch uses LARGER THAN, since we are working in forward right now.
            string coercion = searchMode == SearchMode.ExcludeExactMatch ? CxxMethodNames.GreaterThan(DataType) : CxxMethodNames.GreaterThanOrEqual(DataType);
            // The literal is formatted for the column's type, the same way as in
            // FindPreviousValue.
            CxxFormatConstantVisitor formatter = new CxxFormatConstantVisitor(value);

            // Greater-than or greater-or-equal test between the column and the literal, chosen by
            // searchMode.
            string where = FormatInvariant(
                "{0}({1}[{2}], {3})", // {1}=[col]{integer}
                coercion,
                this.Expression,
                metaDataId.LowLevelRepresentation,
                DataType.Accept(formatter));

            // Min over the rows that pass. For example, with values 2, 5 and 9, an input of 5
            // gives 5, or 9 under ExcludeExactMatch.
            string select = FormatInvariant(
                "SELECT {0}({1}[{2}]) FROM [{3}] WHERE {4}",
                CxxMethodNames.Min(DataType),
                this.Expression,
                metaDataId.LowLevelRepresentation,
                TableId.LowLevelRepresentation,
                where);

            object result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(select),
                CreateCallbacks(metaDataId));
            // No qualifying row falls back to the column maximum. For example, an input of 10 over
            // values 2, 5 and 9 gives 9.
            if (result == null) {
                result = FindMaxAndMin().Max;
            }

            return result;
        }

        /// <summary>
        /// Returns the value in this column that matches the given match expression and is ordered first (ascending) e.g. closest to the start of the list.
        /// </summary>
        /// <param name="expression">The match expression to get the first match for.</param>
        /// <returns>The value that matches the expression and is ordered first, or null if there is no match.</returns>
        public override object GetFirstMatch(string expression)
        {
            // Both public forms pass the aggregation name that GetMatch wraps around the filtered,
            // ordered distinct values.
            return GetMatch(expression, "First");
        }

        /// <summary>
        /// Returns the value in this column that matches the given match expression and is ordered last (ascending) e.g. closest to the end of the list.
        /// </summary>
        /// <param name="expression">The match expression to get the last match for.</param>
        /// <returns>The value that matches the expression and is ordered last, or null if there is no match.</returns>
        public override object GetLastMatch(string expression)
        {
            // Same as GetFirstMatch but selects the last matching value in ascending order.
            return GetMatch(expression, "Last");
        }

        /// <summary>
        /// Performs an SQL 'IN' on the represented values to find the corresponding index set row mask.
        /// The order of the values has no relevance.
        /// Pre 3.5 this method returned the row mask on a format and ordering that does not fit with the
        /// public API specification of this method. Make sure not to recreate such mistakes in the future.
        /// </summary>
        /// <param name="values">The values to find.</param>
        /// <returns>Returns an index set containing the rows which were found to be contained in the set of values. The index sets increasing index will correspond to increasing entries in the <paramref name="values"/>.</returns>
        public IndexSet GetRowIndexes(IList<object> values)
        {
            // An empty list returns an all-false mask of RowCount rows without running a query.
            if (values.Count == 0) {
                return new IndexSet(RowCount, false);
            }

            // Metadata id registered by CreateCallbacks for the index-set query.
            CxxMetaDataId id = new CxxMetaDataId();

            string orClause = null;
            // Each value becomes an Equal test on the column, folded into a nested Or with the
            // newest test first. For values a, b and c the clause is Or(Eq c, Or(Eq b, Eq a)).
            // Duplicate values add repeated terms without changing which rows match.
            foreach (object value in values) {
                CxxFormatConstantVisitor constantVisitor = new CxxFormatConstantVisitor(value);

                string compOperation = FormatInvariant(
                    "{0}({1}, {2})",
                    CxxMethodNames.Equal(DataType),
                    Expression,
                    DataType.Accept(constantVisitor));

                // The first value starts the chain, and later values wrap the existing clause.
                if (orClause == null) {
                    orClause = compOperation;
                } else {
                    orClause = FormatInvariant(
                        "{0}({1}, {2})",
                        CxxMethodNames.Or(),
                        compOperation,
                        orClause);
                }
            }

            // Selects the row index of each matching row, and CalculateIndexSet turns those
            // indexes into a set sized RowCount.
            string select = FormatInvariant(
                "SELECT {0}() FROM [{1}] WHERE {2}",
                CxxMethodNames.RowIndex(),
                TableId.LowLevelRepresentation,
                orClause);

            CxxSelectStatement statement = new CxxSelectStatement(select);
            IndexSet indexSet = CxxQueryExecutorUtilities.CalculateIndexSet(session, statement, RowCount,
                CreateCallbacks(id));

            return indexSet;
        }

        /// <summary>
        /// Gets the numeric value in a single row.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>A DataValue containing the numeric value in a specific row</returns>
        public override DataValue<double> GetNumericValue(int rowIndex)
        {
            // For string and binary columns, NumericValue is computed in a subquery whose column
            // gets a fresh GUID alias, and the outer query reads that alias as Real for the
            // requested row. Other types apply NumericValue directly in a single select of that
            // row.
            using (Timing.BeginBlock("CxxInternalRowValues.GetNumericValue")) {
                string sql;

                // The branch depends on the declared data type in Properties.
                DataType columnDataType = this.Properties.DataType;

                // The subquery alias is used twice: once in the inner select and once in the outer
                // read as a Real column without metadata.
                if (columnDataType == DataType.String || columnDataType == DataType.Binary) {
                    // Strings are not directly castable to real, so always go via a subquery.
                    string sharedSubquery = Guid.NewGuid().ToString();
                    string textExpression = FormatInvariant(
                        "SELECT {0} FROM [{1}]",
                        string.Join(",", new[] { FormatInvariant("{0} AS [{1}]", NumericColumnNoMetadata(), sharedSubquery) }),
                        TableId.LowLevelRepresentation);
                    sql = FormatInvariant(
                        "SELECT {0} FROM ({1}) WHERE {2}",
                        string.Join(", ", new[] { ColumnNoMetaData(new CxxColumnId(sharedSubquery), DataType.Real) }),
                        textExpression,
                        WhereRow(rowIndex));
                } else {
                    // Single select of NumericValue for the one row chosen by WhereRow.
                    sql = SelectFromTableWhere(NumericColumnNoMetadata(), TableId, WhereRow(rowIndex));
                }

                // No execution context is passed, since this query carries no metadata references.
                object value = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(sql), null);

                // Create with DataType.Real returns a DataValue<double>, hence the cast.
                // ValidValue is set only for a non-null result, so a null row stays without a
                // value.
                DataValue<double> result = (DataValue<double>)DataValue.Create(DataType.Real);
                if (value != null) {
                    result.ValidValue = (double)value;
                }
                return result;
            }
        }

        /// <summary>
        /// Find the current set of distinct values.
        /// Note that the ordering is 'sort ascending'.
        /// </summary>
        /// <param name="rowMask">Rowmask.</param>
        /// <returns>All distinct values in column.</returns>
        public IEnumerable<T> FindDistinctValues(IndexSet rowMask)
        {
            // A null or full mask uses the distinct-value helper, which serves the cached sorted
            // list when it is present. As an iterator, this method runs nothing until enumeration
            // starts, and the temporary mask column lives until enumeration ends or the enumerator
            // is disposed.
            if (rowMask == null || rowMask.IsFull) {
                foreach (T value in distinctValues) {
                    yield return value;
                }
                yield break;
            }

            // Timing block around the masked path only.
            using (Timing.BeginBlock("CxxDataColumn.FindDistinctValues")) {
                using (var disposeAfter = new DisposableCollection()) {
                    CxxMetaDataId metaDataId = new CxxMetaDataId();
                    CxxColumnManager columnManager = new CxxColumnManager(session);
                    // Mask copied into a temporary boolean column, removed when disposeAfter is
                    // disposed at the end of enumeration.
                    CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(TableId, rowMask, session);
                    disposeAfter.Add(delegate { columnManager.RemoveColumn(indexSetColumn); });

                    // Keeps rows where the column is not null and the mask column is true, groups
                    // them by value, and orders the groups ascending under a fixed alias. This
                    // matches the order of the unmasked path.
                    string select = FormatInvariant(
                        "SELECT {0}[{4}] AS [ADC33100-4B63-4FDE-BB84-D4CF3A0F1205] FROM [{1}] " +
                            " WHERE And{{Boolean}}{{False}}" +
                            "([Is Not Null${3}]{{Boolean}}{{False}}({0}[{4}]), {2}) " +
                            " GROUP BY {0}[{4}] " +
                            " ORDER BY [ADC33100-4B63-4FDE-BB84-D4CF3A0F1205]{{{3}}} ASC",
                        Expression,
                        TableId.LowLevelRepresentation,
                        ColumnNoMetaData(indexSetColumn, DataType.Boolean),
                        DataType,
                        metaDataId.LowLevelRepresentation);

                    // The context built by CreateCallbacks carries the metadata that the query
                    // references through metaDataId, and it is disposed after the last value is
                    // produced.
                    using (CxxQueryExecutionContext context = CreateCallbacks(metaDataId)) {
                        foreach (DataValue<T> item in CxxQueryExecutorUtilities.CalculateSingleColumnValues(session, new CxxSelectStatement(select), context, readerMethodGetter)) {
                            yield return item.ValidValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct values in this column.
        /// When a rowmask is set, only values from the subset of rows is returned.
        /// </summary>
        /// <param name="rowMask">A rowmask specifying which rows are to be selected.</param>
        /// <param name="dataTable">The table the column belongs to.</param>
        /// <returns>The distinct values.</returns>
        public override IEnumerable FindDistinctValues(Selection rowMask, DataTable dataTable)
        {
            // Builds query text in the high-level expression language against dataTable: it
            // selects the column under a fresh alias, groups by the column and orders by the
            // alias. GetLowlevelQuery then translates that text for the engine. Null values are
            // dropped in code rather than in the query.
            StringBuilder newIndexSetBuilder = new StringBuilder();
            newIndexSetBuilder.Append("SELECT ");
            newIndexSetBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(Properties.Name, dataTable.Name)));
            newIndexSetBuilder.Append(" AS [");
            string tmpColName = Guid.NewGuid().ToString();
            newIndexSetBuilder.Append(tmpColName);
            newIndexSetBuilder.Append("] FROM ");
            newIndexSetBuilder.Append(dataTable.NameEscapedForExpression);
            using (DisposableCollection toDispose = new DisposableCollection()) {
                // if we have a mask add it to the query
                if (rowMask != null && !rowMask.IsFull()) {
                    // A partial selection adds its WHERE text; toDispose is handed to
                    // GetWhereQuery and disposed after enumeration ends.
                    newIndexSetBuilder.Append(" WHERE ");
                    newIndexSetBuilder.Append(rowMask.GetWhereQuery(dataTable, toDispose));
                }

                // Grouping by the column yields one row per distinct value.
                newIndexSetBuilder.Append(" GROUP BY ");

                // yes, we cannot use tmpColName here as that (SQlite at least) will interpret is as
                // the column name and create an error
                newIndexSetBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(Properties.Name, dataTable.Name)));

                // Ordering uses the alias, which gives ascending value order.
                newIndexSetBuilder.Append(" ORDER BY [");
                newIndexSetBuilder.Append(tmpColName);
                newIndexSetBuilder.Append("] ASC ");

                // The context is shared between query translation and execution, so it must
                // outlive both.
                using (CxxQueryExecutionContext queryContext = new CxxQueryExecutionContext(session)) {

                    // Translates the expression-language text into a low-level statement for this
                    // session.
                    CxxSelectStatement lowLevelQuery = QueryExecutionUtilities.GetLowlevelQuery(newIndexSetBuilder.ToString(),
                        dataTable, queryContext);

                    // Values are produced as untyped objects, and null values are skipped.
                    foreach (object o in CxxQueryExecutorUtilities.CalculateSingleColumnValues(session, lowLevelQuery, queryContext)) {
                        if (o != null) {
                            yield return o;
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Gets the values of rows startIndex (inclusive) to endIndex (exclusive).
        /// </summary>
        public override IEnumerable<DataValue> GetRowValues(int startIndex, int endIndex)
        {
            // WhereRowRange keeps rows whose index is at least startIndex and below endIndex. For
            // example, 10 and 15 give rows 10 to 14, and equal bounds give no rows.
            string sql = FormatInvariant("SELECT {0} FROM [{1}] WHERE {2}", Expression, TableId.LowLevelRepresentation,
                WhereRowRange(startIndex, endIndex));

            foreach (DataValue<T> value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(session, new CxxSelectStatement(sql), null, readerMethodGetter)) {
                yield return value;
            }
        }
        /// <summary>
        /// Creates a copy of this column with new properties.
        /// </summary>
        internal override CxxDataColumn WithNewProperties(ImmutableDataColumnProperties newProperties)
        {
            // The copy constructor keeps identity and hashes but starts new caches for the new
            // properties.
            return new CxxDataColumn<T>(this, newProperties);
        }

        internal override HashValue GetHashValue()
        {
            // Computed once per instance and reused afterwards. The copy constructor carries the
            // value over to columns with new properties.
            if (hashValue == null) {
                hashValue = ComputeHashValue(CompatibilityHashVersion.Current);
            }

            return hashValue;
        }

        internal override HashValue GetHashValuePre50()
        {
            // Same lazy pattern for the older compatibility version, stored separately.
            if (hashValuePre50 == null) {
                hashValuePre50 = ComputeHashValue(CompatibilityHashVersion.Pre50);
            }

            return hashValuePre50;
        }
        /// <summary>
        /// Gets CursorBuilderContext
        /// </summary>
        internal override DataRowCursorBuilderContext CursorContext {
            get {
                // A new context is built on every access, with an empty property registry and an
                // invented table name, over this column alone.
                return DataRowCursorBuilderContext.CreateWithInventedTableName(EmptyDataPropertyRegistry.Instance, globalMethodRegistry, this);
            }
        }

        /// <summary>
        /// Gets a reference to the internal implementation datastructure.
        /// </summary>
        internal override CxxSession CxxSession {
            get { return session; }
        }

        internal override GlobalMethodRegistry GlobalMethodRegistry{
			get { return globalMethodRegistry; }
		}

		internal override int RowCount
		{
			// Delegates to the row-value helper, which caches the count after its first query.
			get { return InternalRowValues.Count; }
		}

		/// <summary>
		/// Gets the expression - including surrounding brackets.
		/// </summary>
		/// <example>
		/// [ColName]{Real}[column_id]
		/// </example>
		internal override string Expression {
            // Produces [column id]{DataType}. Callers append [metadata id] themselves where
            // metadata is needed.
            get {
                StringBuilder builder = new StringBuilder();

                builder.Append('[');
                builder.Append(Id.LowLevelRepresentation);
                builder.Append(']');
                builder.Append('{');
                builder.Append(DataType);
                builder.Append('}');

                return builder.ToString();
            }
        }
        #region Helpers
        private static string ColumnNoMetaData(CxxColumnId id, DataType dataType) {
            // Column reference in [id]{TypeName} form without metadata. Used for temporary mask
            // columns and derived-table aliases.
            return FormatInvariant("[{0}]{{{1}}}", id.LowLevelRepresentation, dataType.Name);
        }

        private static string Constant<TV>(TV value, DataType dataType)
        {
            // Formats value as a literal of dataType through the constant visitor.
            CxxFormatConstantVisitor visitor = new CxxFormatConstantVisitor(value);
            return dataType.Accept(visitor);
        }

        private static string WhereRow(int rowIndex) {
            // Condition that compares the internal row index with an integer literal, selecting
            // exactly that row.
            return FormatInvariant("[=$Integer]{{Boolean}}{{False}}([_InternalRowIndex]{{Integer}}{{}}(), %{{Integer}}{0})", rowIndex);
        }

        private static string WhereRowRange(int startIndex, int endIndex) {
            // And of two conditions: row index at least startIndex, and row index below endIndex.
            return FormatInvariant("And{{Boolean}}{{}}([>=$Integer]{{Boolean}}{{}}([_InternalRowIndex]{{Integer}}{{}}(), %{{Integer}}{0}),[<$Integer]{{Boolean}}{{}}([_InternalRowIndex]{{Integer}}{{}}(), %{{Integer}}{1}))", startIndex, endIndex);
        }

        private static string SelectFromTableWhere(string selectItem, CxxTableId tableId, string @where) {
            // Plain select of one item from the table, filtered by the given condition.
            return FormatInvariant("SELECT {0} FROM [{1}] WHERE {2}",
                                   selectItem,
                                   tableId.LowLevelRepresentation,
                                   @where);
        }
        #endregion

        /// <summary>
        /// Returns the value in this column that matches the given match expression and has the specified order.
        /// </summary>
        /// <param name="expression">The match expression to get the match for.</param>
        /// <param name="method">Method determining which matching value to return, eg. "First" or "Last".</param>
        /// <returns>The value that matches the expression, or null if there is no match.</returns>
        private object GetMatch(string expression, string method)
        {
            // A null or invalid parse returns null before any query runs.
            SearchExpression parsedExpression = ExpressionParser.ParseSearchExpression(expression);

            // Return null if there was a parsing or validation error.
            if (parsedExpression == null || !parsedExpression.IsValid) {
                return null;
            }

            // The variable holds the column's property name; it serves as the column name inside
            // the alias Table in the queries below.
            string tableName = this.Properties.Name;

            // Inner query: the distinct non-null values of the column, grouped and sorted
            // ascending, read through the table alias Table.
            string orderedValuesSelect = FormatInvariant("SELECT CACHED {0} AS {1} FROM {2} WHERE {0} IS NOT NULL GROUP BY {0} ORDER BY {1} ASC",
              ExpressionUtilities.EscapeQualifiedName(tableName, "Table"),
              ExpressionUtilities.EscapeIdentifier(tableName),
              ExpressionUtilities.EscapeIdentifier("Table"));

            // The visitor turns the search syntax tree into a condition on Table's column. Its
            // flag is true for every T except string.
            GenerateExpressionVisitor visitor = new GenerateExpressionVisitor(new QualifiedName(tableName, "Table"), !(typeof(T) == typeof(string)));
            // The outer query applies method, such as First or Last, to the ordered values that
            // satisfy the condition.
            QueryExpressionParsed realExpressionOfTypeReal = QueryExpressionParsed.Create(FormatInvariant("SELECT {4}({0}) FROM ({1}) AS {2} WHERE {3}",
              ExpressionUtilities.EscapeQualifiedName(tableName, "Table"),
              orderedValuesSelect,
              ExpressionUtilities.EscapeIdentifier("Table"),
              parsedExpression.SyntaxTree.Accept(visitor),
              method));

            // The column is registered as table Table, so the type checker resolves the column
            // name against this column.
            QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(this.CursorContext.TypeCheckContext.GlobalMethodRegistry, this.CursorContext.TypeCheckContext.PropertyRegistry, this.session);
            context.AddColumnAsTable("Table", this);

            QueryExpressionTypeChecked selectClause = realExpressionOfTypeReal.CreateTypecheckedExpression(context, "Table");

            using (CxxQueryExecutionContext queryContext = new CxxQueryExecutionContext(this.session)) {

                MetadataBuilder metaData = new MetadataBuilder(this.CursorContext.TypeCheckContext.PropertyRegistry);
                // Metadata maps Table to this column's table id and adds the column under its name
                // and id, so the low-level query reads this column.
                metaData.AddEmpty("Table", this.TableId).AddExtraColumn(tableName, this.Properties, this.Id);

                // Translation and execution share queryContext, which is disposed after the single
                // value is read.
                CxxSelectStatement query = selectClause.CreateLowLevelQuery(this.session, metaData.Build(), queryContext);
                return CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(this.session, query, queryContext);
            }
        }

        private CxxQueryExecutionContext CreateCallbacks(CxxMetaDataId metaDataId) {
            // Each call returns a new execution context whose callbacks know this column's
            // metadata under metaDataId. The query text must reference the same id.
            CxxQueryExecutionContext context = new CxxQueryExecutionContext(session);
            AddToMetaDataBuilder(context.CallbacksBuilder, metaDataId, Properties);
            return context;
        }

        private HashValue ComputeHashValue(CompatibilityHashVersion compabitility) {
            // The hash starts with the data type name, followed by all values in row order and
            // then the set of invalid rows.
            HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder(compabitility);
            builder.Add(Properties.DataType.Name);

            // bufferSize is the smaller of RowCount and 4096. For example, 10000 rows are added in
            // chunks of 4096, 4096 and 1808, and 0 rows give an empty buffer with no chunks.
            int totalRowCount = RowCount;
            int bufferSize = 4096;
            if (totalRowCount < bufferSize) {
                bufferSize = RowCount;
            }

            // One buffer is reused for every chunk; only the first bufferIndex entries are added
            // each time.
            T[] buffer = new T[bufferSize];

            IndexSetBuilder missingData = new IndexSetBuilder(totalRowCount);
            // missingReferences lists invalid row indexes in order for the older version, and
            // missingData builds the set for the current one. missingCount is the number of filled
            // entries.
            int[] missingReferences = new int[totalRowCount];

            int missingCount = 0;

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(CursorContext);
            ExpressionCursor<T> cursor = cursorBuilder.Create<T>(this);
            using (DataRowCursor2 rowCursor = cursorBuilder.Build()) {
                int startIndex = 0;
                int bufferIndex = 0;
                // Each cursor step is one row. An invalid row stores default(T), which keeps
                // buffer positions aligned with row indexes, and its absolute index startIndex +
                // bufferIndex is recorded.
                while (rowCursor.MoveNext()) {
                    // Hash value computation needs to compute a 'unique' value for invalid data
                    // Note that there is no fixed value that can be used to calculate this, since
                    // they will not match on a per-table and inter-engine level.
                    if (cursor.IsCurrentValueValid) {
                        buffer[bufferIndex] = cursor.CurrentValue;
                    } else {
                        missingData.AddIndex(startIndex + bufferIndex);
                        missingReferences[missingCount++] = startIndex + bufferIndex;
                        buffer[bufferIndex] = default(T);
                    }

                    bufferIndex++;

                    // A full buffer is added to the hash, and startIndex advances by the chunk
                    // length.
                    if (bufferIndex == bufferSize) {
                        builder.AddArray(buffer, 0, bufferIndex);
                        startIndex += bufferIndex;
                        bufferIndex = 0;
                    }
                }

                // The last partial chunk is added after the loop.
                if (bufferIndex > 0) {
                    builder.AddArray(buffer, 0, bufferIndex);
                }
            }


            IndexSet missing;

            // Both branches describe the same invalid rows but build the index set differently:
            // the older version fills an all-false set from the index array, and the current one
            // takes the builder's set.
            if(compabitility == CompatibilityHashVersion.Pre50) {
                // This is here to hack around a hashing bug in Elteno 4.5.1 and Earlier. Column with the string ToString()
                // representation of the whole table were created and added to the index set data used for data table hashing.
                // Due to the calculation done with an unsigned integer the ordering of the columns in a table influenced the
                // final hash value. This meant that a table with two columns 'p' and 'q' would be different from an otherwise
                // equivalent table with 'q' + 'p'.
                missing = new IndexSet(totalRowCount, false);
                missing.SetRange_PRE50_COMPATIBILITY_HACK_DO_NOT_USE(missingReferences, 0, missingCount);
            }
            else {
                missing = missingData.Build();
            }

            // The invalid-row set is hashed after the values, so a row holding default(T) and an
            // invalid row give different hash input.
            missing.AddToHashValue(builder);

            return builder.Build();
        }

        private void AddToMetaDataBuilder(CxxMetaDataCallbacksBuilder builder, CxxMetaDataId metaDataId, IDataPropertiesAccessor properties) {
            // Registers metadata callbacks for properties from the session's metadata storage
            // under metaDataId.
            MetaDataCallbacksConstructor.Add(builder, metaDataId, properties, this.session.MetaDataStorage, false);
        }

        private CxxSelectStatement Column() {
            // Plain select of the column expression for every row, with no metadata.
            return new CxxSelectStatement(FormatInvariant("SELECT {0} FROM [{1}]", Expression, TableId.LowLevelRepresentation));
        }

        private string Column(CxxMetaDataId metaDataId) {
            // Column reference with type name and metadata id, used by the sampling queries so
            // their results carry metadata.
            return FormatInvariant("[{0}]{{{1}}}[{2}]", Id.LowLevelRepresentation, this.Properties.DataType.Name, metaDataId.LowLevelRepresentation);
        }

        private string NumericColumnNoMetadata() {
            // NumericValue of the column expression without metadata, typed Real.
            return FormatInvariant("NumericValue{{Real}}{{False}}({0})", Expression);
        }

        /// <remarks>
        /// Will not handle pushing metadata calls from the inner query to the outer query.
        /// </remarks>
        private string SingleInnerNumericAggregation(string aggregationMethod, CxxMetaDataId metaDataId) {
            // Without a filter, the aggregation is applied directly to NumericValue of the column
            // over the table.
            return FormatInvariant(
                "SELECT {0}({1}) FROM [{2}]",
                aggregationMethod,
                NumericValueCallForAggregation(metaDataId),
                TableId.LowLevelRepresentation);
        }

        /// <remarks>
        /// Will not handle pushing metadata calls from the inner query to the outer query.
        /// </remarks>
        private string SingleInnerNumericAggregation(string aggregationMethod, string whereClause, CxxMetaDataId metaDataId) {
            // With a filter, NumericValue is first projected into a derived table under a fresh
            // GUID alias, and the aggregation and the WHERE condition then run over that derived
            // table.
            string numAsRealDerivedTable = FormatInvariant("[{0}]", Guid.NewGuid().ToString());
            string numAsRealDerivedTableQuoted = FormatInvariant("{0}{{{1}}}", numAsRealDerivedTable, DataType.Real);
            string numAsRealReferenced = FormatInvariant(
                "(SELECT {0} AS {1} FROM [{2}])",
                NumericValueCallForAggregation(metaDataId),
                numAsRealDerivedTable,
                TableId.LowLevelRepresentation);

            return FormatInvariant(
                "SELECT {0}({1}) FROM {2} WHERE {3}",
                aggregationMethod,
                numAsRealDerivedTableQuoted,
                numAsRealReferenced,
                whereClause);
        }

        private string NumericValueCallForAggregation(CxxMetaDataId metaDataId) {
            // NumericValue call on the column with its metadata id attached.
            return FormatInvariant(
                "{0}({1}[{2}])",
                CxxMethodNames.NumericValue(),
                Expression,
                metaDataId.LowLevelRepresentation);
        }

        #region Internal classes
        /// <summary>
        /// Distinct non-null values of the column in ascending order. The count is tracked as a
        /// lower and upper bound that starts at 0 and int.MaxValue and only narrows; equal bounds
        /// mean the exact count is known. Once ObsoleteGetIList loads the sorted list, it serves
        /// enumeration and indexing and fixes both bounds.
        /// </summary>
        private sealed class CxxDistinctValues : DistinctValues<T>
        {
            private readonly CxxDataColumn<T> impl;
            private readonly object cacheLock = new object();
            /// <summary>
            /// int.MaxValue means no upper bound is known yet.
            /// </summary>
            private int cachedCountUpperBound = int.MaxValue;
            /// <summary>
            /// Zero until a query proves more distinct values exist.
            /// </summary>
            private int cachedCountLowerBound;
            /// <summary>
            /// Set while one thread runs the count query, so other threads wait rather than start
            /// the same query.
            /// </summary>
            private bool computingCount;
            /// <summary>
            /// Sorted distinct values, null until ObsoleteGetIList loads them.
            /// </summary>
            private ImmutableList<T> cachedValues;

            /// <summary>
            /// Initializes a new instance of the <see cref="CxxDistinctValues" /> class.
            /// </summary>
            public CxxDistinctValues(CxxDataColumn<T> impl) {
                this.impl = impl;
            }

            /// <summary>
            /// Gets the number of distinct values that the concrete implementation keeps track of
            /// This <b>does not</b> include invalid values; the number of NULLs in the
            /// database. Invalid values (NULLs, DataValue.Invalid) are handled by the internalRowValues.
            /// </summary>
            /// <returns>Count.</returns>
            public override int Count {
                get {
                    // Count enters and exits the monitor by hand so it can release the lock during
                    // the query. A thread that finds exact bounds returns them. A thread that
                    // finds another computation running waits up to 500 ms per round, rechecks,
                    // and takes over only once nothing else is computing.
                    using (Timing.BeginBlock("CxxDistinctValues.Count")) {
                        try {
                            // The outer finally exits the monitor only if this thread still holds
                            // it.
                            Monitor.Enter(cacheLock);
                            while (true) {
                                if (cachedCountLowerBound == cachedCountUpperBound) {
                                    // Will never be bigger than Int32.MaxValue
                                    return cachedCountLowerBound;
                                }
                                // With no computation in progress, this thread goes on to compute
                                // the count itself.
                                if (!computingCount) {
                                    break;
                                }

                                // Arbitrary timeout value.
                                Monitor.Wait(cacheLock, 500);
                                if (cachedCountLowerBound == cachedCountUpperBound) {
                                    return cachedCountLowerBound;
                                }
                            }
                            // Claims the computation and releases the lock while the engine runs,
                            // so waiters and cache readers are not blocked.
                            computingCount = true;
                            int cachedValue = -1;
                            // cachedValue stays -1 if the query throws, and that leaves the bounds
                            // unchanged.
                            Monitor.Exit(cacheLock);
                            try {
                                CxxMetaDataId metaDataId = new CxxMetaDataId();
                                string selectStatement = FormatInvariant("SELECT {0}({1}[{3}]) FROM [{2}]",
                                    CxxMethodNames.UniqueCount(impl.DataType),
                                    impl.Expression,
                                    impl.TableId.LowLevelRepresentation,
                                    metaDataId.LowLevelRepresentation);

                                // UniqueCount counts the distinct values of the column with
                                // metadata attached. The unboxing cast requires an int result.
                                cachedValue = (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session, new CxxSelectStatement(selectStatement), impl.CreateCallbacks(metaDataId));

                            } finally {
                                // Reacquires the lock and wakes all waiters. Only a successful
                                // query makes the bounds exact; after a failure, waiters find no
                                // computation running and compute the count themselves.
                                Monitor.Enter(cacheLock);
                                Monitor.PulseAll(cacheLock);

                                computingCount = false;
                                // A non-negative result fixes both bounds at the exact count.
                                if (cachedValue >= 0) {
                                    cachedCountLowerBound = cachedValue;
                                    cachedCountUpperBound = cachedValue;
                                }
                            }

                            return cachedValue;
                        } finally {
                            // Depending on where an exception left this path, the lock may or may
                            // not be held, so the flag is cleared and the lock released only when
                            // held.
                            if (Monitor.IsEntered(cacheLock)) {
                                computingCount = false;
                                Monitor.Exit(cacheLock);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the <see cref="System.Object"/> value (in sort ascending) at the specified index.
            /// </summary>
            public override object this[int index] {
                // Indexing loads and caches the full sorted list, then reads the position from it.
                get {
                    // Will rarely do selects on this.
                    return ObsoleteGetIList()[index];
                }
            }

            /// <summary>
            /// Tries to get the count of distinct values without computing it.
            /// </summary>
            /// <remarks>Must only be used as an optimization.</remarks>
            public override bool TryGetCountFast(out int count)
            {
                // Returns true only when the bounds are equal. count then holds the exact value;
                // otherwise it holds the upper bound, which may still be int.MaxValue.
                lock (cacheLock) {
                    count = cachedCountUpperBound;
                    return cachedCountLowerBound == cachedCountUpperBound;
                }
            }

            /// <summary>
            /// Sample values in for the purpose of presenting a GUI.
            /// </summary>
            public override IEnumerable<string> SampleAndFormatNValues(GlobalMethodRegistry methodRegistry, uint sampleCount, uint rowsToLookAt)
            {
                // Groups the non-null values, numbers the groups with BaseRowId, keeps those
                // numbered up to sampleCount and sorts them ascending. When rowsToLookAt is below
                // uint.MaxValue, the inner filter also keeps only rows with RowId up to
                // rowsToLookAt. The outer & expression makes each result string-valued, and the
                // results are read with the string reader.
                string select = FormatInvariant(
                    "SELECT [OrderedTable].[Unformatted] & \"\" FROM " +
                        "(SELECT [DistinctValues].[Unformatted] AS [Unformatted] " +
                            "FROM (SELECT [InnerTable].[Unformatted] AS [Unformatted], {2}() AS [RowId] FROM " +
                                "(SELECT {1} AS [Unformatted]" +
                                  "FROM {0} WHERE {1} IS NOT NULL {4} GROUP BY {1}) AS [InnerTable]) AS [DistinctValues] WHERE [DistinctValues].[RowId] <= {3} " +
                         "ORDER BY [Unformatted] ASC) AS [OrderedTable]",
                    ExpressionUtilities.EscapeIdentifier("Table"),
                    ExpressionUtilities.EscapeQualifiedName(new QualifiedName(impl.Properties.Name, "Table")),
                    "BaseRowId",
                    sampleCount,
                    rowsToLookAt < uint.MaxValue ? " AND RowId() <= " + rowsToLookAt : string.Empty);

                // The query runs in the column's own session even though methodRegistry comes from
                // the caller.
                CxxSession session = impl.session;
                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, EmptyDataPropertyRegistry.Instance, session);
                typeCheckContext.AddColumnAsTable("Table", impl);
                // The query is written in the expression language against the column registered as
                // table Table, then type-checked and translated to a low-level statement.
                QueryExpressionTypeChecked selectClause = QueryExpressionParsed.Create(select).CreateTypecheckedExpression(typeCheckContext, "Table");

                using (CxxQueryExecutionContext queryContext = new CxxQueryExecutionContext(session)) {

                    MetadataBuilder metaData = new MetadataBuilder(EmptyDataPropertyRegistry.Instance);
                    metaData.AddEmpty("Table", impl.TableId).AddExtraColumn(impl.Properties.Name, impl.Properties, impl.Id);

                    CxxSelectStatement query = selectClause.CreateLowLevelQuery(session, metaData.Build(), queryContext);

                    foreach (DataValue<string> value in CxxQueryExecutorUtilities.CalculateSingleColumnValues<string>(impl.session, query, queryContext, CxxReader.StringMethodGetter)) {
                        yield return (string)value.ValidValue;
                    }
                }
            }

            public override void TryCacheDistinctValueCountBounds()
            {
                // Asks the engine for quick lower and upper bounds and only narrows the cached
                // range. For example, a stored range of 3 to 100 and new bounds of 5 and 120 give
                // 5 to 100.
                string sql = FormatInvariant(
                    "SELECT {0}({2}), {1}({2}) FROM [{3}]",
                    CxxMethodNames.DistinctValueCountLowerBound(),
                    CxxMethodNames.DistinctValueCountUpperBound(),
                    impl.Expression,
                    impl.TableId.LowLevelRepresentation);

                object[] result = CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(impl.session,
                    new CxxSelectStatement(sql), null);
                // Math.Max and Math.Min keep earlier and tighter knowledge, so a looser result
                // never widens the range.
                lock (cacheLock) {
                    cachedCountLowerBound = Math.Max(cachedCountLowerBound, (int)result[0]);
                    cachedCountUpperBound = Math.Min(cachedCountUpperBound, (int)result[1]);
                }
            }

            /// <summary>
            /// Returns the cached list's enumerator when the list is loaded.
            /// </summary>
            public override IEnumerator<T> GetEnumerator() {
                lock (cacheLock) {
                    if (cachedValues != null) {
                        return cachedValues.GetEnumerator();
                    }
                }
                // Otherwise each enumeration runs the query again and does not fill the cache.
                return CreateIteratorFromQuery().GetEnumerator();
            }

            private IEnumerable<T> CreateIteratorFromQuery() {
                CxxMetaDataId metaDataId = new CxxMetaDataId();

                // Groups the non-null values and orders them ascending under a fixed alias, the
                // same order as the masked path of FindDistinctValues.
                string select = FormatInvariant(
                     "SELECT CACHED {0}[{3}] AS [ADC33100-4B63-4FDE-BB84-D4CF3A0F1205] FROM [{1}] " +
                         " WHERE [Is Not Null${2}]{{Boolean}}{{False}}({0}[{3}]) " +
                         " GROUP BY {0} " +
                         " ORDER BY [ADC33100-4B63-4FDE-BB84-D4CF3A0F1205]{{{2}}} ASC",
                     impl.Expression,
                     impl.TableId.LowLevelRepresentation,
                     impl.DataType.Name,
                     metaDataId.LowLevelRepresentation);

                // The context carries the metadata referenced through metaDataId and is disposed
                // once enumeration ends.
                using (CxxQueryExecutionContext context = impl.CreateCallbacks(metaDataId)) {
                    foreach (DataValue<T> item in CxxQueryExecutorUtilities.CalculateSingleColumnValues(impl.session, new CxxSelectStatement(select), context, impl.readerMethodGetter)) {
                        yield return item.ValidValue;
                    }
                }
            }

            public override IndexSet GetIndicesFor(IEnumerable<object> values) {
                using (Timing.BeginBlock("CxxDistinctValues.GetIndicesFor")) {
                    // Marks positions in the sorted distinct order for the given values. Each
                    // value is cast to T, so a value of another type makes the cast throw, and
                    // values that are not present mark nothing.
                    HashSet<T> valueSet = new HashSet<T>();
                    int setIndex = 0;

                    foreach (object value in values) {
                        valueSet.Add((T)value);
                    }
                    // The mask is sized by Count, which may run the count query, before
                    // enumeration walks the same sorted order.
                    IndexSet distinctValuesMask = new IndexSet(Count, false);
                    foreach (T value in this) {
                        if (valueSet.Contains(value)) {
                            distinctValuesMask.AddIndex(setIndex);
                        }
                        setIndex++;
                    }
                    return distinctValuesMask.SetReadOnly();
                }
            }

            /// <summary>
            /// Behaves exactly like GetIndicesFor, because absent values simply leave no mark.
            /// </summary>
            public override IndexSet GetIndicesForPossiblyNonPresentValues(IEnumerable<object> values) {
                return GetIndicesFor(values);
            }

            public override int IndexOf(object value) {
                // A value that is not a T, including null, returns -1 without loading the list.
                if (!(value is T)) {
                    return -1;
                }
                // Binary search of the cached sorted list with the column's comparer; a negative
                // result becomes -1.
                int index = ((ImmutableList<T>)ObsoleteGetIList()).IndexOfSortedList((T)value, (IComparer<T>)impl.Properties.Comparer);
                if (index >= 0) {
                    return index;
                }

                return -1;
            }

            /// <summary>
            /// Determines whether [contains] [the specified value] disregarding case.
            /// </summary>
            /// <param name="value">The value.</param>
            public override bool Contains(object value) {
                // A null value returns false without running a query.
                if (value == null) {
                    return false;
                }

                // The query tests whether the formatted literal is IN the single column of a fake
                // table T, evaluated once over an inline one-row table named Dummy.
                StringBuilder selectQueryBuilder = new StringBuilder();
                selectQueryBuilder.Append("SELECT ");
                selectQueryBuilder.Append(impl.DataType.Accept(new FormatConstantVisitor(value)));
                selectQueryBuilder.Append(" IN ((SELECT T.Column FROM T)) FROM INLINETABLE({0} AS Dummy) AS Dummy");
                QueryExpressionParsed expressionParsed = QueryExpressionParsed.Create(selectQueryBuilder.ToString());

                // T is registered as an empty fake table with one fake column, named Column and
                // given the data type's default properties.
                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(impl.globalMethodRegistry, EmptyDataPropertyRegistry.Instance, impl.session);
                typeCheckContext.AddEmptyFakeTable("T", impl.globalMethodRegistry);
                typeCheckContext.AddAdditionalFakeColumn(new QualifiedName("Column", "T"), impl.DataType.DefaultProperties, impl.ColumnOrigin);
                MetadataBuilder metadataBuilder = new MetadataBuilder(EmptyDataPropertyRegistry.Instance);
                // Metadata maps T to this column's table and id, so T.Column reads this column's
                // values.
                metadataBuilder.AddEmpty("T", impl.TableId).AddExtraColumn("Column", impl.DataType.DefaultProperties, impl.Id);

                using (CxxQueryExecutionContext queryContext = new CxxQueryExecutionContext(impl.session)) {
                        CxxSelectStatement query = QueryExecutionUtilities.GetLowlevelQuery(expressionParsed, typeCheckContext, "Dummy", queryContext, metadataBuilder);

                    // The unboxing cast requires the query to yield a boolean.
                    return (bool)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session, query, queryContext);
                }
            }

            public override IList ObsoleteGetIList() {
                using (Timing.BeginBlock("CxxDistinctValues.ObsoleteGetIList")) {
                    // The lock is held only to read and to store the list. The query runs outside
                    // the lock, and storing the list also fixes both count bounds at its length.
                    lock (cacheLock) {
                        if (cachedValues != null) {
                            return cachedValues;
                        }
                    }

                    // The list is built fully before it is published, so readers never see a
                    // partial list.
                    var result = new ImmutableList<T>(CreateIteratorFromQuery());

                    // Whichever load finishes last replaces cachedValues, and its count sets both
                    // bounds.
                    lock (cacheLock) {
                        cachedValues = result;
                        cachedCountLowerBound = cachedValues.Count;
                        cachedCountUpperBound = cachedValues.Count;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Similar to <see cref="HasCountEqualTo"/> but allows for a range to be specified.
            /// </summary>
            /// <param name="minCount">The number to compare with.</param>
            /// <param name="maxCount">The number to compare with.</param>
            public override bool HasCountBetween(int minCount, int maxCount)
            {
                using (Timing.BeginBlock("CxxDistinctValues.HasCountBetween")) {
                    lock (cacheLock) {
                        // Decides from the cached bounds when it can. For example, bounds of 3 and
                        // 7 answer a range of 0 to 10 as true and 8 to 9 as false without a query.
                        if (maxCount < cachedCountLowerBound) {
                            return false;
                        }
                        if (cachedCountUpperBound < minCount) {
                            return false;
                        }
                        if (minCount <= cachedCountLowerBound && cachedCountUpperBound <= maxCount) {
                            return true;
                        }
                    }

                    // An ambiguous case, such as 5 to 6 with bounds of 3 and 7, runs a count
                    // limited to maxCount, and that count also narrows the bounds.
                    int doGetValue = GetUniqueCountWithLimit(maxCount);

                    return minCount <= doGetValue && doGetValue <= maxCount;
                }
            }

            /// <summary>
            /// Determines whether this instance has less count than the specified value.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <returns></returns>
            public override bool HasCountLessThan(int value)
            {
                // Less than value means between 0 and value - 1. A value of 0 gives a range of 0
                // to -1, which the bounds check answers false because maxCount is below any lower
                // bound.
                return HasCountBetween(0, value - 1);
            }

            /// <summary>
            /// Determines whether this instance has count larger than the specified value.
            /// </summary>
            /// <param name="value">The value.</param>
            public override bool HasCountLargerThan(int value)
            {
                // A lower bound above value answers true without a query.
                using (Timing.BeginBlock("CxxDistinctValues.HasCountLargerThan")) {
                    lock (cacheLock) {
                        if (cachedCountLowerBound > value) {
                            return true;
                        }
                    }

                    // Otherwise a count limited to value + 1 is compared with value. For example,
                    // value 4 with an engine result of 5 gives true.
                    return GetUniqueCountWithLimit(value + 1) > value;
                }
            }

            /// <summary>
            /// Determines whether this instance has count different from the specified value.
            /// </summary>
            /// <param name="value">The value.</param>
            public override bool HasCountDifferentFrom(int value)
            {
                // Negation of HasCountEqualTo, so it shares that method's bound checks and its
                // fallback to the full Count.
                return !HasCountEqualTo(value);
            }

            /// <summary>
            /// Whether the underlying list of distinct values has any values in it.
            /// </summary>
            /// <returns></returns>
            public override bool IsEmpty()
            {
                // Empty means exactly zero distinct non-null values.
                return HasCountEqualTo(0);
            }

            public override bool HasCountEqualTo(int value)
            {
                using (Timing.BeginBlock("CxxDistinctValues.HasCountEqualTo")) {
                    // Bounds that exclude value answer false.
                    lock (cacheLock) {
                        if (value < cachedCountLowerBound) {
                            return false;
                        }
                        if (cachedCountUpperBound < value) {
                            return false;
                        }
                    }
                    // Otherwise the exact Count is needed, which may run the count query.
                    return Count == value;
                }
            }

            /// <summary>
            /// Gets the valid distinct value count, with a specified limit. The value between [0..limit+1]. The return value is the actual
            /// count if that is less or equal to limit, otherwise limit+1.
            /// </summary>
            /// <param name="limit"></param>
            /// <param name="dataTable"></param>
            /// <param name="selection"></param>
            public override int GetUniqueCountWithLimit(int limit, Selection selection, DataTable dataTable) {
                // if selection is plain handle with no selection
                if (selection.IsFull()) {
                    // A full selection needs no filter and uses the table-wide limited count,
                    // which updates the cached bounds. The filtered path below leaves the cache
                    // untouched.
                    return GetUniqueCountWithLimit(limit);
                }

                using (DisposableCollection toDispose = new DisposableCollection()) {
                    // Turns the selection into WHERE text on dataTable, with any temporaries
                    // registered in toDispose.
                    string whereQuery = selection.GetWhereQuery(dataTable, toDispose);
                    CxxMetaDataId id = new CxxMetaDataId();
                    // Callbacks are registered under id, although the parsed query below does not
                    // mention it.
                    CxxQueryExecutionContext queryContext = impl.CreateCallbacks(id);

                    IDataPropertyRegistry propertyRegistry = dataTable.Context.GetService<IDataPropertyRegistry>();
                    QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(impl.globalMethodRegistry, propertyRegistry, impl.session);

                    // Type checking sees the whole table group, and also the table itself when it
                    // is a DataView.
                    typeCheckContext.Add(dataTable.TableGroup);
                    if (dataTable is DataView) {
                        typeCheckContext.Add(dataTable);
                    }

                    // The WHERE text is parsed against the data table as a column expression.
                    ColumnExpressionParsed whereClause = ColumnExpressionParsed.Create(whereQuery, (DocumentNode)dataTable);
                    typeCheckContext.HorribleHackForFreeColumnsDoNotUse(whereClause);

                    // Builds the parsed select directly: an internal distinct-value count of the
                    // column, limited by limit, over dataTable filtered by the selection.
                    QueryExpressionParsed selectClause = new QueryExpressionParsed(
                        ParsedSelectStatement.Select(new ParsedSelectItem[] {
                            ParsedSelectItem.InternalDistinctValueCount(ParsedSelectItem.Column(new QualifiedName(impl.Properties.Name, dataTable.Name)), limit)
                        }).From(dataTable.Name).Where(whereClause.SyntaxTree), null);

                    QueryExpressionTypeChecked query = selectClause.CreateTypecheckedExpression(typeCheckContext, dataTable.Name);

                    // Metadata comes from the data manager's property registry and covers the
                    // whole table group.
                    MetadataBuilder metaData = new MetadataBuilder(dataTable.Context.GetService<DataManager>().Properties);
                    metaData.Add(dataTable.TableGroup);
                    metaData.HorribleHackForFreeColumnsDoNotUse(whereClause);
                    CxxSelectStatement lowLevelQuery = query.CreateLowLevelQuery(impl.session, metaData.Build(), queryContext);
                    object result =
                        CxxQueryExecutorUtilities.
                        CalculateSingleRowOneColumn(impl.session, lowLevelQuery, queryContext);

                    // The unboxing cast requires an int result.
                    return (int)result;
                }
            }

            /// <summary>
            /// Gets values that represents a good 'sampling' of an equidistributed range between
            /// <paramref name="minNumericValue"/> and <paramref name="maxNumericValue"/>, inclusive. The method guarantees that between [2..<paramref name="maxItems"/>]
            /// </summary>
            /// <param name="minNumericValue">Minimum numeric value to consider. Counted inclusive.</param>
            /// <param name="maxNumericValue">Maximum numeric value to consider (inclusive range).</param>
            /// <param name="maxItems">Maximum number of items to return.</param>
            /// <param name="keepSortOrder">Will keep sort order of distinct values, not on numeric values.</param>
            /// <returns>Sampled distinct values. Note that this can contain old invalid numeric values, so when testing with <paramref name="keepSortOrder"/> false use <c>numericValue</c> of the element to filter out irrelevant values.</returns>
            public override IEnumerable<object> GetEquiDistSampledValues(double minNumericValue, double maxNumericValue, int maxItems, bool keepSortOrder)
            {
                string sql;
                CxxMetaDataId metaDataId = new CxxMetaDataId();
                DataType columnDataType = impl.Properties.DataType;

                // Both forms keep rows whose value is not null and whose numeric value lies
                // between minNumericValue and maxNumericValue inclusive, with one row per distinct
                // value. With keepSortOrder, the inner query also selects the row index under a
                // GUID alias and orders by it; otherwise results are ordered by value.
                if (keepSortOrder) {
                    // Keeps order from "InnerTable" by using "RowOrder" in OrderBy, note guid column here to help the Cxx rewriter.
                    string tableOrderColumnIdentity = Guid.NewGuid().ToString();
                    // Inner query, grouped by the column with metadata, carrying the row index
                    // column that sets the order.
                    string innerTable = FormatInvariant(
                        "SELECT {0} AS [{10}], {11}() AS [{12}] FROM [{1}] " +
                            "WHERE {2}({3}({0}), {2}({4}({5}({0}), {6}), {7}({5}({0}), {8}))) " + // '=IsNotNull(@0)' & numericValue(@0) <= 42 & numericValue(@0) >= 32
                            "GROUP BY {0} " +
                            "ORDER BY [{12}]{{{9}}} ASC",
                        impl.Column(metaDataId),
                        impl.TableId.LowLevelRepresentation,
                        CxxMethodNames.And(),
                        CxxMethodNames.IsNotNull(columnDataType), CxxMethodNames.LessThanOrEqual(DataType.Real), CxxMethodNames.NumericValue(), Constant(maxNumericValue, DataType.Real), CxxMethodNames.GreaterThanOrEqual(DataType.Real), Constant(minNumericValue, DataType.Real),
                        DataType.Integer.Name, tableOrderColumnIdentity, CxxMethodNames.RowIndex(), Guid.NewGuid().ToString()); // RowOrder or _InternalRowIndex not allowed in order by

                    // The outer query keeps only the value column, re-reading it under its GUID
                    // alias with type and metadata.
                    sql = FormatInvariant("SELECT [{0}]{{{1}}}[{2}] AS [{3}] FROM ({4})", tableOrderColumnIdentity, impl.Properties.DataType.Name, metaDataId.LowLevelRepresentation, tableOrderColumnIdentity, innerTable);
                } else {
                    // Unordered-by-row form: grouped values ordered ascending under a fresh alias
                    // typed with the column's own data type.
                    sql = FormatInvariant(
                        "SELECT {0} AS [{10}] FROM [{1}] " +
                            "WHERE {2}({3}({0}), {2}({4}({5}({0}), {6}), {7}({5}({0}), {8}))) " + // '=IsNotNull(@0)' & numericValue(@0) <= 42 & numericValue(@0) >= 32
                            "GROUP BY {0} " +
                            "ORDER BY [{10}]{{{9}}} ASC",
                            impl.Column(metaDataId),
                            impl.TableId.LowLevelRepresentation,
                            CxxMethodNames.And(),
                            CxxMethodNames.IsNotNull(columnDataType), CxxMethodNames.LessThanOrEqual(DataType.Real), CxxMethodNames.NumericValue(), Constant(maxNumericValue, DataType.Real), CxxMethodNames.GreaterThanOrEqual(DataType.Real), Constant(minNumericValue, DataType.Real),
                            columnDataType.Name, Guid.NewGuid().ToString()); // RowOrder or _InternalRowIndex not allowed in order by
                }

                // All matching values are collected first, because the sampling positions depend
                // on their total count.
                using (CxxQueryExecutionContext context = impl.CreateCallbacks(metaDataId)) {
                    List<DataValue<T>> all = new List<DataValue<T>>();

                    foreach (DataValue<T> value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(impl.session, new CxxSelectStatement(sql), context, impl.readerMethodGetter)) {
                        // Each value is cloned before being stored in the list.
                        all.Add((DataValue<T>)value.Clone());
                    }

                    // No matching values produce an empty sequence.
                    if (all.Count == 0) {
                        yield break;
                    }

                    // A single requested item is the first value in the chosen order.
                    if (maxItems == 1) {
                        yield return all[0].ValidValue;
                        yield break;
                    }

                    // If fewer values exist than maxItems, all of them are returned.
                    if (maxItems > all.Count) {
                        foreach (var a in all) {
                            yield return a.ValidValue;
                        }
                        yield break;
                    }
                    // Picks maxItems evenly spaced positions that include both ends, rounding up.
                    // For example, 10 values and maxItems 4 give positions 0, 3, 6 and 9, and
                    // equal counts give every position.
                    for (int i = 0; i < maxItems; i++) {
                        int itemIndex = (int)Math.Ceiling((double)(all.Count - 1) * (double)i / (maxItems - 1));
                        yield return all[itemIndex].ValidValue;
                    }
                }
            }

            public override int GetUniqueCountWithLimit(int limit)
            {
                // Table-wide distinct count capped by limit, run with metadata attached.
                CxxMetaDataId metaDataId = new CxxMetaDataId();

                // DistinctValueCount receives limit as its second argument, so the engine may stop
                // counting beyond it.
                string sql = FormatInvariant(
                    "SELECT {0}({1}[{2}], {3}) FROM [{4}]",
                    CxxMethodNames.DistinctValueCount(impl.DataType),
                    impl.Expression,
                    metaDataId.LowLevelRepresentation,
                    limit,
                    impl.TableId.LowLevelRepresentation);

                int result = (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                    new CxxSelectStatement(sql),
                    impl.CreateCallbacks(metaDataId));

                // Bounds are updated under the lock after the query, which itself runs without the
                // lock.
                lock (cacheLock) {
                    // A result within limit is exact and fixes both bounds. A larger result only
                    // proves the count is at least that result, so it can only raise the lower
                    // bound; for example, limit 5 with a result of 6 sets the lower bound to at
                    // least 6.
                    if (result <= limit) {
                        cachedCountLowerBound = result;
                        cachedCountUpperBound = result;
                    } else {
                        cachedCountLowerBound = Math.Max(cachedCountLowerBound, result);
                    }
                }
                return result;
            }
        }

        private sealed class CxxInternalRowValues : InternalRowValues<T>
        {
            /// <summary>
            /// Owning column, used for its id, table, expression and session.
            /// </summary>
            private readonly CxxDataColumn<T> impl;
            private readonly object cacheLock = new object();
            /// <summary>
            /// -1 until the first Count query fills it.
            /// </summary>
            private int cachedRowCount = -1;
            /// <summary>
            /// Read-only set of null rows, filled by ObsoleteInvalidValues only on its query path.
            /// </summary>
            private IndexSet cachedInvalidRows;
            /// <summary>
            /// Null means unknown. ObsoleteInvalidValues and HasValidRows fill it.
            /// </summary>
            private bool? cachedHasValid;
            private bool? cachedHasInvalid;

            public CxxInternalRowValues(CxxDataColumn<T> impl) {
                this.impl = impl;
            }

            public override bool HasValidRows
            {
                get
                {
                    // Max of IsNotNull over all rows is true when at least one row is not null. A
                    // null result counts as false, and the query runs while the lock is held.
                    using (Timing.BeginBlock("CxxInternalRowValues.HasValidRows")) {
                        lock (cacheLock) {
                            if (cachedHasValid.HasValue) {
                                return cachedHasValid.Value;
                            }

                            CxxColumnId columnId = impl.Id;
                            CxxTableId tableId = impl.TableId;
                            var dataType = impl.DataType;

                            // Boolean Max of the IsNotNull test, built with the simplified query
                            // builder.
                            var aggregations = SimplifiedQueryBuilder.IsNotNull(SimplifiedQueryBuilder.Max(SimplifiedQueryBuilder.Select, DataType.Boolean), dataType);
                            string sql = SimplifiedQueryBuilder.Column(aggregations, columnId, dataType).From(tableId).Query;

                            // The nullable cast allows a null aggregate, which becomes false.
                            bool result = (bool?)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                                new CxxSelectStatement(sql),
                                null) ?? false;

                            cachedHasValid = result;
                            return result;
                        }
                    }
                }
            }

            public override bool HasInvalidRows
            {
                get
                {
                    // The engine's HasInvalidRows aggregate answers the question, and the query
                    // runs while the lock is held.
                    lock (cacheLock) {
                        if (cachedHasInvalid.HasValue) {
                            return cachedHasInvalid.Value;
                        }

                        CxxTableId tableId = impl.TableId;
                        var dataType = impl.DataType;
                        string sqlInvalidRows = FormatInvariant(
                            "SELECT {0}({1}) FROM [{2}]",
                            CxxMethodNames.HasInvalidRows(dataType),
                            impl.Expression,
                            tableId.LowLevelRepresentation);

                        // A null result counts as true, meaning invalid rows are assumed.
                        bool result = (bool?)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                            new CxxSelectStatement(sqlInvalidRows),
                            null) ?? true;

                        cachedHasInvalid = result;
                        return result;
                    }
                }
            }

            public override bool HasNoInvalidRows
            {
                get
                {
                    // Min of IsNotNull is true only when every row is not null. A null result
                    // counts as true.
                    using (Timing.BeginBlock("CxxInternalRowValues.HasNoInvalidRows")) {
                        lock (cacheLock) {
                            if (cachedHasInvalid.HasValue) {
                                return !cachedHasInvalid.Value;
                            }

                            CxxColumnId columnId = impl.Id;
                            CxxTableId tableId = impl.TableId;
                            var dataType = impl.DataType;

                            // Boolean Min of IsNotNull, the counterpart of the Max used in
                            // HasValidRows.
                            var aggregations = SimplifiedQueryBuilder.IsNotNull(SimplifiedQueryBuilder.Min(SimplifiedQueryBuilder.Select, DataType.Boolean), dataType);
                            string sql = SimplifiedQueryBuilder.Column(aggregations, columnId, dataType).From(tableId).Query;

                            bool result = (bool?)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                                new CxxSelectStatement(sql),
                                null) ?? true;

                            // The answer is stored inverted in cachedHasInvalid, which
                            // HasInvalidRows then reuses.
                            cachedHasInvalid = !result;
                            return result;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the number of rows that the InternalRowValues,
            /// obviously this is the same as all the other types of row enumerators.
            /// </summary>
            /// <returns>Number of rows in internal representation before Row Rules is applied.</returns>
            public override int Count
            {
                get
                {
                    // Counted once under the lock and reused for the lifetime of this helper,
                    // which RowCount relies on.
                    using (Timing.BeginBlock("CxxInternalRowValues.Count")) {
                        lock (cacheLock) {
                            if (cachedRowCount < 0) {
                                CxxMetaDataId metaDataId = new CxxMetaDataId();
                                // Row count of the table, independent of the column's values.
                                string sql = SimplifiedQueryBuilder.RowCount(SimplifiedQueryBuilder.Select).From(impl.TableId).Query;

                                cachedRowCount =
                                    (int)
                                    CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                                        new CxxSelectStatement(sql),
                                        impl.CreateCallbacks(metaDataId));
                            }

                            return cachedRowCount;
                        }
                    }
                }
            }

            public override object this[int index] {
                get {
                    // Executes a query for this column at the given row until the reader has data.
                    // Failure, Cancelled and NotSupported statuses throw, and any other status
                    // with nothing available runs Execute again.
                    using (CxxQueryExecutor queryExecutor = new CxxQueryExecutor(impl.session, impl.Id, index)) {
                        CxxReader reader = queryExecutor.Reader;

                        CxxQueryExecutionStatus status;
                        bool isNotEmpty;
                        // The loop ends only when at least one value is available or an exception
                        // leaves it.
                        do {
                            status = queryExecutor.Execute();
                            switch (status) {
                                case CxxQueryExecutionStatus.Failure: {
                                    Cxx.InternalRowValues.Logger.ErrorFormat(
                                        "Failed to execute query to get value for row {0} for column {1}", index, impl.Properties.Name);

                                    throw new QueryExecutionException("Failed to execute query: " + queryExecutor.ErrorCodes);
                                }
                                case CxxQueryExecutionStatus.Cancelled:
                                    throw new ProgressCanceledException();
                                case CxxQueryExecutionStatus.NotSupported:
                                    throw new InvalidOperationException("Should return exactly one value");
                            }

                            // Availability is checked after each execution step.
                            isNotEmpty = reader.Available > 0;
                        } while (!isNotEmpty);

                        // Exactly one value must be available for a single-row read.
                        if (reader.Available != 1) {
                            throw new InvalidOperationException("Should only return one value!");
                        }

                        // Each case reads a one-element array for the engine data type and boxes
                        // the value, or returns null when the not-null flag is false.
                        bool[] notNull = new bool[1];
                        switch (impl.DataType.CxxDataType) {
                            case CxxDataType.Integer: {
                                    int[] dest = new int[1];
                                    reader.ReadInt(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.Real: {
                                    double[] dest = new double[1];
                                    reader.ReadDouble(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;

                                }
                            case CxxDataType.String: {
                                        string[] dest = new string[1];
                                        reader.ReadString(0, dest, notNull, 1);
                                        return notNull[0] ? dest[0] : (object)null;
                                    }
                            case CxxDataType.Boolean: {
                                    bool[] dest = new bool[1];
                                    reader.ReadBool(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.LongInteger: {
                                    long[] dest = new long[1];
                                    reader.ReadLong(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;

                                }
                            case CxxDataType.SingleReal: {
                                    float[] dest = new float[1];
                                    reader.ReadFloat(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;

                                }
                            case CxxDataType.Binary: {
                                    BinaryLargeObject[] dest = new BinaryLargeObject[1];
                                    reader.ReadBinary(0, dest, notNull, 1, BinaryLargeObject.Create);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.Currency: {
                                    decimal[] dest = new decimal[1];
                                    reader.ReadDecimal(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.Time: {
                                    DateTime[] dest = new DateTime[1];
                                    reader.ReadTime(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.DateTime: {
                                    DateTime[] dest = new DateTime[1];
                                    reader.ReadDateTime(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.Date: {
                                    DateTime[] dest = new DateTime[1];
                                    reader.ReadDate(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            case CxxDataType.TimeSpan: {
                                    TimeSpan[] dest = new TimeSpan[1];
                                    reader.ReadTimeSpan(0, dest, notNull, 1);
                                    return notNull[0] ? dest[0] : (object)null;
                                }
                            // Engine data types not listed above are rejected.
                            default:
                                throw ExceptionHelper.InvalidOperation("Invalid data type.");
                        }
                    }
                }
            }

            /// <summary>
            /// Returns an enumerator that iterates through all rows.
            /// </summary>
            public override IEnumerator<T> GetEnumerator() {
                // Enumerates every row's ValidValue in table order, running the query again on
                // each enumeration.
                IEnumerable<DataValue<T>> values = CxxQueryExecutorUtilities.CalculateSingleColumnValues(impl.session, impl.Column(), null, impl.readerMethodGetter);

                foreach (DataValue<T> value in values) {
                    yield return value.ValidValue;
                }
            }

            /// <summary>
            /// Determines whether all values in the column are unique.
            /// </summary>
            public override bool AllValuesAreUnique()
            {
                // Runs the engine's AllValuesUnique aggregate over the column on every call; the
                // result is not cached.
                using (Timing.BeginBlock("CxxInternalRowValues.AllValuesAreUnique")) {
                    DataType dataType = impl.DataType;
                    // The unboxing cast below requires the query to yield a boolean.
                    string sqlAllUnique = FormatInvariant(
                        "SELECT CACHED {0}({1}) FROM [{2}]",
                        CxxMethodNames.AllValuesUnique(dataType),
                        impl.Expression,
                        impl.TableId.LowLevelRepresentation);

                    return (bool)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                        new CxxSelectStatement(sqlAllUnique),
                        null);
                }
            }

            public override bool IsInvalid(int rowIndex)
            {
                using (Timing.BeginBlock("CxxInternalRowValues.IsInvalid")) {
                    DataType dataType = impl.DataType;
                    // Evaluates IsNull for the one row whose row index equals rowIndex, formatted
                    // as an integer literal.
                    string sqlValueNull = FormatInvariant(
                        "SELECT {0}({1}) FROM [{2}] WHERE {3}({4}(), {5})",
                        CxxMethodNames.IsNull(dataType),
                        impl.Expression,
                        impl.TableId.LowLevelRepresentation,
                        CxxMethodNames.Equal(DataType.Integer),
                        CxxMethodNames.RowIndex(),
                        CxxDataColumn<T>.Constant(rowIndex, DataType.Integer));

                    // The unboxing cast requires the query to return a boolean for that row.
                    return (bool)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                        new CxxSelectStatement(sqlValueNull),
                        null);
                }
            }

            public override bool IsValid(int rowIndex)
            {
                using (Timing.BeginBlock("CxxInternalRowValues.IsValid")) {
                    DataType dataType = impl.DataType;
                    // Same single-row query as IsInvalid, with IsNotNull instead.
                    string sqlValueNotNull = FormatInvariant(
                        "SELECT {0}({1}) FROM [{2}] WHERE {3}({4}(), {5})",
                        CxxMethodNames.IsNotNull(dataType),
                        impl.Expression,
                        impl.TableId.LowLevelRepresentation,
                        CxxMethodNames.Equal(DataType.Integer),
                        CxxMethodNames.RowIndex(),
                        CxxDataColumn<T>.Constant(rowIndex, DataType.Integer));

                    return (bool)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(impl.session,
                        new CxxSelectStatement(sqlValueNotNull),
                        null);
                }
            }

            /// <summary>
            /// Gets the invalid value <see cref="IndexSet"/> of rows containing invalid values in a column.
            /// Pre 3.5 this was just called - InvalidValues. For backwards compatibility sake the API does still allow
            /// for the name ObsoleteInvalidValues.
            /// </summary>
            /// <returns><see cref="IndexSet"/> with rows containing invalid value.</returns>
            public override IndexSet ObsoleteInvalidValues()
            {
                using (Timing.BeginBlock("CxxInternalRowValues.ObsoleteInvalidValues")) {
                    // Shortcuts avoid a query. An empty table gives an empty read-only set of size
                    // 0, and a column without invalid rows gives an empty read-only set of the row
                    // count; these shortcut sets are not cached.
                    int rowCount = Count;
                    if (rowCount == 0) {
                        return new IndexSet(0, false).SetReadOnly();
                    }

                    // HasInvalidRows may answer from its cache, which HasNoInvalidRows also fills.
                    if (!HasInvalidRows) {
                        return new IndexSet(rowCount, false).SetReadOnly();
                    }

                    // The set is loaded and cached under the lock.
                    lock (cacheLock) {
                        if (cachedInvalidRows != null) {
                            return cachedInvalidRows;
                        }

                        // Selects the row index of every row where the column is null.
                        string sqlAllUnique = FormatInvariant(
                            "SELECT {0}() FROM [{1}] WHERE {2}({3})",
                            CxxMethodNames.RowIndex(),
                            impl.TableId.LowLevelRepresentation,
                            CxxMethodNames.IsNull(impl.DataType),
                            impl.Expression);

                        IndexSet result = CxxQueryExecutorUtilities.CalculateIndexSet(impl.session,
                            new CxxSelectStatement(sqlAllUnique),
                            rowCount,
                            null);

                        // The read-only set is cached and settles both validity flags: a full set
                        // means no valid row, and a non-empty set means invalid rows exist.
                        result.SetReadOnly();
                        cachedInvalidRows = result;
                        cachedHasValid = !result.IsFull;
                        cachedHasInvalid = !result.IsEmpty;

                        return result;
                    }
                }
            }

            public override DataValue GetDataValue(int rowindex)
            {
                using (Timing.BeginBlock("CxxInternalRowValues.GetDataValue")) {
                    // Selects the row chosen by WhereRow and returns the first DataValue the
                    // reader produces.
                    string sql = CxxDataColumn<T>.SelectFromTableWhere(impl.Expression, impl.TableId, CxxDataColumn<T>.WhereRow(rowindex));

                    using (var iterator = CxxQueryExecutorUtilities.CalculateSingleColumnValues(impl.session,
                        new CxxSelectStatement(sql),
                        null,
                        impl.readerMethodGetter).GetEnumerator()) {

                        // Only the first item is read, and disposing the enumerator ends the
                        // query.
                        iterator.MoveNext();
                        return iterator.Current;
                    }
                }
            }
        }
        #endregion
    }
}
