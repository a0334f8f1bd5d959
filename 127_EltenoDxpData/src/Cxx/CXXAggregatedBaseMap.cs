/*
 * Maps row selections between a base data table and a derived, aggregated view. It builds query
 * text and runs it through the Cxx query executor. Each direction builds one subquery per subset
 * filter, pairs derived rows with base rows by comparing each view expression with its base
 * expression, and chains the subqueries with UNIONALL when there are several subsets.
 * Base-to-derived lookups mark the base groups that hold selected rows and keep the derived rows
 * that join to them; derived-to-base lookups stream (derived index, base index) pairs into
 * IndexSets. When the multiple non-aggregating flag is set, each unpivot category is queried
 * separately and the results are unioned.
 */
namespace Elteno.Dxp.Data.Cxx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using global::Elteno.Dxp.Data;
    using global::Elteno.Dxp.Data.Computations.Internals;
    using global::Elteno.Dxp.Data.Expressions;
    using global::Elteno.Dxp.Data.Expressions.Preprocessing;
    using global::Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
    using global::Elteno.Dxp.Data.Hub;
    using global::Elteno.Dxp.Data.Visuals;
    using global::Elteno.Dxp.Framework.ApplicationModel;
    using global::Elteno.Dxp.Framework.DocumentModel;
    using global::Elteno.Dxp.Internal;
    using global::Elteno.Dxp.Internal.Utilities;
    using global::Elteno.Dxp.Internal.Utilities.Collections;

    using log4net;

    /// <summary>
    /// Holds the mapping configuration as fixed lists and answers selection-mapping calls from it;
    /// the view and base table are kept in document node handles and read through Node on each
    /// call.
    /// </summary>
    internal class CxxAggregatedBaseMap : BaseMap2
    {
        /// <summary>
        /// Used only to record the query text just before a failed execution is turned into a
        /// QueryExecutionException.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CxxAggregatedBaseMap));

        /// <summary>
        /// Base expressions are indexed in step with viewExpressions: the join-building loops use
        /// one index for both lists and for the per-expression alias lists, so the two lists are
        /// expected to have the same length and order.
        /// </summary>
        private readonly IList<BaseMapConfiguration.BaseExpression> baseExpressions;
        private readonly DocumentNodeHandle<DataTable> baseTableHandle;
        private readonly IList<string> viewExpressions;
        private readonly DocumentNodeHandle<DataView2> derivedViewHandle;
        /// <summary>
        /// Maps an unpivot category name to the expression text of its unpivot axis; the name is
        /// matched against the derived view's __UnpivotId__ column, and the expression decides
        /// which unpivot-axis join condition stays in the ON clause.
        /// </summary>
        private readonly Dictionary<string, string> unpivotCategoryToExpression;
        /// <summary>
        /// Subset filters and subset names are parallel lists; entry i drives the i-th subquery,
        /// and an empty filter means that subset is unfiltered.
        /// </summary>
        private readonly List<string> subsetFilters;
        private readonly List<string> subsetNames;
        /// <summary>
        /// When set, GetBaseRowIndexes and GetDerivedRowIndexes loop over
        /// unpivotCategoryToExpression, run one query per category and union the per-category
        /// results.
        /// </summary>
        private readonly bool containsMultipleNonAggregatingExpressions;

        public CxxAggregatedBaseMap(
            IList<BaseMapConfiguration.BaseExpression> baseExpressions,
            IList<string> viewExpressions,
            DataView2 derivedView,
            DataTable baseTable,
            Dictionary<string, string> unpivotCategoryToExpression,
            List<string> subsetFilters,
            List<string> subsetNames,
            bool containsMultipleNonAggregatingExpressions)
        {
            this.baseExpressions = baseExpressions;
            this.viewExpressions = viewExpressions;
            this.derivedViewHandle = new DocumentNodeHandle<DataView2>(derivedView);
            // BaseRowCount and GetQueryForKMeans allow this handle's node to be null, either
            // falling back to the derived view's base table or throwing.
            this.baseTableHandle = new DocumentNodeHandle<DataTable>(baseTable);
            this.unpivotCategoryToExpression = unpivotCategoryToExpression;
            this.containsMultipleNonAggregatingExpressions = containsMultipleNonAggregatingExpressions;
            // A null list stands for one unfiltered pass: one empty filter with one empty name.
            // Every loop over subsets still runs exactly once, and the fast paths that test for a
            // single blank filter apply.
            if (subsetFilters == null)
            {
                this.subsetFilters = new List<string> { string.Empty };
                this.subsetNames = new List<string> { string.Empty };
            }
            else
            {
                // A non-null list must hold at least one filter and exactly one name per filter,
                // because the queries index both lists with the same subset index.
                Robustness.ValidateHasElements(subsetFilters, "Must have atleast one filtering, otherwise pass new List<string>(){null}");
                Robustness.Validate(subsetFilters.Count == subsetNames.Count, "Must have one name for each filtering.");
                this.subsetFilters = subsetFilters;
                this.subsetNames = subsetNames;
            }
        }

        /// <summary>
        /// Get the number of rows in the base table.
        /// </summary>
        private int BaseRowCount
        {
            get
            {
                // Prefers the row count of the base table node; if that handle yields no node, the
                // count comes from the base table of the derived view instead.
                return this.baseTableHandle.Node != null
                    ? this.baseTableHandle.Node.RowCount
                    : this.derivedViewHandle.Node.GetBaseTable().GetRowCount();
            }
        }

        /// <summary>
        /// Get the number of rows in the derived view.
        /// </summary>
        private int DerivedRowCount
        {
            get
            {
                // Used to size derived index sets, so every result of GetDerivedRowIndexes spans
                // the full derived row range.
                return this.derivedViewHandle.Node.GetRowCount();
            }
        }

        /// <summary>
        /// Derived-to-base mapping: returns the union of base rows that feed any row in
        /// derivedIndexSet, as one set over all base rows.
        /// </summary>
        public override IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
        {
            // Starts as an empty set over all base rows. It is also the result when the derived
            // selection is empty, because the worker yields nothing then.
            var result = new IndexSet(this.BaseRowCount);
            if (this.containsMultipleNonAggregatingExpressions)
            {
                // Each unpivot category is mapped on its own and OR-ed in place, so a base row is
                // selected if it feeds a selected derived row through any category.
                foreach (var kvp in this.unpivotCategoryToExpression)
                {
                    var unpivotCategoryName = kvp.Key;
                    var unpivotCategoryExpression = kvp.Value;

                    foreach (var indexSet in this.GetRootDataTableIndexesImpl(derivedIndexSet, true, unpivotCategoryName, unpivotCategoryExpression))
                    {
                        result.Or(indexSet);
                    }
                }
            }
            else
            {
                // With combineResult set, the worker yields exactly one set for a non-empty
                // selection, so this loop just keeps that set; an empty selection leaves the empty
                // set created above.
                foreach (var indexSet in this.GetRootDataTableIndexesImpl(derivedIndexSet, true, null, null))
                {
                    result = indexSet;
                }
            }

            return result;
        }

        [Obsolete]
        public override int GetDerivedRowIndex_POOR_PERFORMANCE(int baseRowIndex)
        {
            // Wraps the single base row in a one-element set and reuses the set-based mapping, so
            // the full query runs for one row.
            var baseIndexSet = new IndexSet(this.BaseRowCount);
            baseIndexSet.AddIndex(baseRowIndex);
            var derivedIndexSet = this.GetDerivedRowIndexes(baseIndexSet);
            // Returns the set's First index, or -1 when the base row maps to no derived row.
            return derivedIndexSet.Count == 0 ? -1 : derivedIndexSet.First;
        }

        /// <summary>
        /// Base-to-derived mapping: returns every derived row fed by at least one row of
        /// baseIndexSet, as one set over all derived rows.
        /// </summary>
        public override IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
        {
            // With no base expressions and no subset filtering every base row feeds every derived
            // row, so any non-empty base selection maps to all derived rows without a
            // query.
            if (!baseIndexSet.IsEmpty && this.baseExpressions.Count == 0 && this.subsetFilters.Count == 1 && string.IsNullOrWhiteSpace(this.subsetFilters[0]))
            {
                return new IndexSet(this.DerivedRowCount, true);
            }

            if (this.containsMultipleNonAggregatingExpressions)
            {
                // if there are multiple non-aggregating expressions combining, we just have to perform query for each separately and join the results
                var derivedRows = new IndexSet(this.DerivedRowCount);
                foreach (var kvp in this.unpivotCategoryToExpression)
                {
                    var unpivotCategoryName = kvp.Key;
                    var unpivotCategoryExpression = kvp.Value;
                    // Each call restricts the derived side to one category through __UnpivotId__
                    // and drops the join conditions of the other unpivot axes.
                    var derivedIndexesForCategory = this.GetDerivedTableIndexes(baseIndexSet, unpivotCategoryName, unpivotCategoryExpression);
                    // we are combining indexsets (union) here. 
                    // modifying derivedRows directly is faster than doing copying (derivedRows = derivedRows.Or(...))
                    derivedRows.Or(derivedIndexesForCategory);
                }

                return derivedRows;
            }

            // Without unpivot splitting, one query covers all derived rows and keeps every join
            // condition.
            return this.GetDerivedTableIndexes(baseIndexSet, null, null);
        }

        /// <summary>
        /// Builds, but does not run, a query that lists for each base row passing the first subset
        /// filter the given expression's value on its matching derived row, together with the base
        /// row index, sorted by that index.
        /// </summary>
        public override string GetQueryForKMeans(ColumnExpressionParsed expression)
        {
            var columnExpressionParsed = expression;
            // A base table node is required, because GetBaseTableSubQuery reads the base table
            // from this handle.
            if (this.baseTableHandle.Node == null)
            {
                throw ExceptionHelper.InvalidOperation("Base table queries are not supported for non data table based views.");
            }

            var derivedView = this.derivedViewHandle.Node;
            // Every column and subquery alias is a fresh GUID string, distinct on each call and
            // from one another.
            var derivedIndexColumnName = Guid.NewGuid().ToString();
            var baseIndexColumnName = Guid.NewGuid().ToString();
            var columnAlias = Guid.NewGuid().ToString();
            var columnAliasExpression = Guid.NewGuid().ToString();
            var alias = Guid.NewGuid().ToString();

            var viewColumnIfAvailableExpressionAliases = new List<string>();
            var viewColumnIfAvailableJoinAliases = new List<string>();
            var results = new StringBuilder();

            // Query shape: an outer SELECT reads two columns from a middle projection aliased
            // columnAliasExpression. The middle projection takes the expression value from the
            // derived side of the join and the base row index from the base side. The join itself
            // is opened inside the parentheses that follow.
            results.Append("SELECT ");
            Utilities.AppendIdentifier(results, alias, columnAliasExpression);
            results.Append(", ");
            Utilities.AppendIdentifier(results, columnAlias, columnAliasExpression);
            results.Append(" FROM (");

            results.Append("SELECT ");
            Utilities.AppendIdentifier(results, alias, derivedIndexColumnName);
            results.Append(" AS ");
            Utilities.AppendIdentifier(results, alias);
            results.Append(", ");
            Utilities.AppendIdentifier(results, columnAlias, baseIndexColumnName);
            results.Append(" AS ");
            Utilities.AppendIdentifier(results, columnAlias);
            results.Append(" FROM (");
            results.Append("(SELECT ");

            var separator = string.Empty;
            var viewColumnValidMarkers = new List<bool>();

            // View expressions equal to "[Y]" are marked in viewColumnValidMarkers and left out of
            // the derived select, the base subquery and the ON clause. Every other expression gets
            // a select alias on the derived side and a matching join alias for the base side.
            foreach (var baseExpression in this.viewExpressions)
            {
                var isAlwaysTrueExpression = baseExpression.EqualsOrdinal("[Y]");
                viewColumnValidMarkers.Add(isAlwaysTrueExpression);
                if (!isAlwaysTrueExpression)
                {
                    results.Append(separator);
                    separator = ", ";
                    var typeChecked = ColumnExpressionParsed.Create(baseExpression, PreprocessorContext.Empty);
                    typeChecked = typeChecked.QualifyNames(derivedView.GetName());
                    results.Append(typeChecked.Expression);
                    var alias1 = Guid.NewGuid().ToString();
                    viewColumnIfAvailableExpressionAliases.Add(alias1);
                    // The join alias list holds only the kept expressions. This matches
                    // GetBaseTableSubQuery, which advances its alias index only past expressions
                    // it does not skip.
                    viewColumnIfAvailableJoinAliases.Add(Guid.NewGuid().ToString());
                    results.Append(" AS ");
                    Utilities.AppendIdentifier(results, alias1);
                }
            }

            results.Append(separator);
            // The requested expression is qualified with the derived view name and evaluated on
            // the derived rows, under the alias that the outer selects read back.
            columnExpressionParsed = columnExpressionParsed.QualifyNames(derivedView.GetName());
            results.Append(columnExpressionParsed.Expression);
            results.Append(" AS ");
            Utilities.AppendIdentifier(results, alias);
            results.Append(" FROM ");
            Utilities.AppendIdentifier(results, derivedView.GetName());

            // With more than one unpivot category, the derived rows are restricted to the category
            // that the dictionary enumerates first.
            if (this.unpivotCategoryToExpression.Count > 1)
            {
                results.Append(" WHERE ");
                Utilities.AppendIdentifier(results, "__UnpivotId__", derivedView.GetName());
                results.Append(" = ");
                results.Append(ExpressionUtilities.EscapeStringLiteral(this.unpivotCategoryToExpression.First().Key));
            }

            results.Append(") AS ");
            Utilities.AppendIdentifier(results, derivedIndexColumnName);

            // The base subquery is placed on the right of this right join, so the base rows are
            // the side the output is built from; the derived value comes from the matching derived
            // row.
            results.Append(" RIGHT SINGLE MATCH JOIN ");

            results.Append('(');
            // Only the first subset filter is applied. viewColumnValidMarkers is passed as the
            // skip list, so the base subquery computes exactly the expressions the derived side
            // kept.
            results.Append(this.GetBaseTableSubQuery(this.subsetFilters[0], columnAlias, viewColumnIfAvailableJoinAliases, viewColumnValidMarkers));
            results.Append(") AS ");
            Utilities.AppendIdentifier(results, baseIndexColumnName);

            if (this.viewExpressions.Count > 0)
            {
                results.Append(" ON ");
            }

            separator = string.Empty;
            // Two counters run here. viewExpressionIndex walks all view expressions, while
            // baseColumnIndex advances only on kept ones, because both alias lists hold entries
            // for kept expressions only. Example: expressions [Y], A, B put the aliases for A and
            // B at positions 0 and 1.
            for (int viewExpressionIndex = 0, baseColumnIndex = 0; viewExpressionIndex < this.viewExpressions.Count; ++viewExpressionIndex)
            {
                if (!viewColumnValidMarkers[viewExpressionIndex])
                {
                    results.Append(separator);
                    separator = " AND ";
                    Utilities.AppendIdentifier(results, viewColumnIfAvailableExpressionAliases[baseColumnIndex], derivedIndexColumnName);
                    results.Append(" <=> ");
                    Utilities.AppendIdentifier(results, viewColumnIfAvailableJoinAliases[baseColumnIndex], baseIndexColumnName);
                    ++baseColumnIndex;
                }
            }

            results.Append(')');
            // The ORDER BY on the base row index sits inside the middle projection, so rows come
            // out in base row order.
            results.Append(" ORDER BY ");
            Utilities.AppendIdentifier(results, columnAlias);
            results.Append(" ASC");

            results.Append(") AS ");
            Utilities.AppendIdentifier(results, columnAliasExpression);

            return results.ToString();
        }

        /// <summary>
        /// Yields one base index set for each requested derived row that the derived query returns,
        /// in ascending derived row index, with no unpivot restriction. The query runs only when
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<IndexSet> GetRootDataTableIndexes_ForHeatMapOnly(IndexSet derivedRows)
        {
            return GetRootDataTableIndexesImpl(derivedRows, false, null, null);
        }

        /// <summary>
        /// Like the per-row mapping, but it groups base rows by the derived view's axis index
        /// column for the given axis instead of by derived row, and it covers all derived rows
        /// rather than a selection. Each distinct axis index value yields one set, in ascending
        /// order.
        /// </summary>
        public IEnumerable<IndexSet> GetRootDataTableIndexesForNodes_ForHeatMapOnly(string axisName)
        {
            // Fast path: with no expressions and no filtering, each derived row is fed by every
            // base row, so one full base set per derived row is yielded without a query.
            if (this.baseExpressions.Count == 0 && this.subsetFilters.Count == 1 && string.IsNullOrWhiteSpace(this.subsetFilters[0]))
            {
                for (int derivedIndex = 0; derivedIndex < this.DerivedRowCount; ++derivedIndex)
                {
                    yield return new IndexSet(this.BaseRowCount, true);
                }

                yield break;
            }
            
            DataView2 derivedView = this.derivedViewHandle.Node;
            DataTable baseTable = this.baseTableHandle.Node;
            string derivedIndexColumnName = Guid.NewGuid().ToString();
            string baseIndexColumnName = Guid.NewGuid().ToString();

            // Escaped alias of the first subset's piece (the name with "0" appended); the UNIONALL
            // template reuses it as the alias of the accumulated query.
            string derivedIndexColumn = ExpressionUtilities.EscapeIdentifier(derivedIndexColumnName + 0);

            var addColumnAliases = new List<string>();
            var addJoinColumnAliases = new List<string>();
            // One select alias and one join alias per base expression; the ON loop indexes these
            // by view expression position.
            for (int i = 0; i < baseExpressions.Count; ++i)
            {
                addColumnAliases.Add(Guid.NewGuid().ToString());
                addJoinColumnAliases.Add(Guid.NewGuid().ToString());
            }

            // Accumulates the chained subset queries and stays null until the first subset has
            // been processed.
            string hackedQuery = null;

            // Each subset produces one join of the derived rows, restricted to the subset name,
            // with the base rows that pass that subset's filter; the pieces are then chained into
            // hackedQuery.
            for (int i = 0; i < subsetFilters.Count; ++i)
            {
                string currentDerivedIndexColumnName = derivedIndexColumnName + i;
                string currentBaseIndexColumnName = baseIndexColumnName + i;

                var stringBuilder = new StringBuilder();
                stringBuilder.Append("SELECT ");
                Utilities.AppendIdentifier(stringBuilder, derivedIndexColumnName, currentDerivedIndexColumnName);
                stringBuilder.Append(" AS ");
                Utilities.AppendIdentifier(stringBuilder, derivedIndexColumnName);
                stringBuilder.Append(", ");
                Utilities.AppendIdentifier(stringBuilder, baseIndexColumnName, currentBaseIndexColumnName);
                stringBuilder.Append(" AS ");
                Utilities.AppendIdentifier(stringBuilder, baseIndexColumnName);
                stringBuilder.Append(" FROM (");

                stringBuilder.Append("(SELECT ");
                {
                    if (this.baseExpressions.Count > 0)
                    {
                        int currentViewExpressionIndex = 0;
                        foreach (var currentViewExpression in this.viewExpressions)
                        {
                            ColumnExpressionParsed typeChecked = ColumnExpressionParsed.Create(currentViewExpression, PreprocessorContext.Empty);
                            typeChecked = typeChecked.QualifyNames(derivedView.GetName());
                            stringBuilder.Append(typeChecked.Expression);
                            stringBuilder.Append(" AS ");
                            Utilities.AppendIdentifier(stringBuilder, addColumnAliases[currentViewExpressionIndex++]);
                            stringBuilder.Append(", ");
                        }
                    }

                    // The axis index column of the derived view, named from the axis through
                    // PlotDataModelNames, takes the place of the row index as the grouping key.
                    Utilities.AppendIdentifier(stringBuilder, new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName(axisName), derivedView.GetName()));
                    stringBuilder.Append(" AS ");
                    Utilities.AppendIdentifier(stringBuilder, derivedIndexColumnName);
                    stringBuilder.Append(" FROM ");
                    Utilities.AppendIdentifier(stringBuilder, derivedView.GetName());

                    // The derived side is restricted by subset name, while the subset filter
                    // itself is applied to base rows in GetBaseTableSubQuery. Both the name and
                    // the filter must be non-blank for this WHERE to be written.
                    if (!string.IsNullOrWhiteSpace(this.subsetFilters[i]) && !string.IsNullOrWhiteSpace(this.subsetNames[i]))
                    {
                        stringBuilder.Append(" WHERE ");
                        Utilities.AppendIdentifier(stringBuilder, "__Subset__", derivedView.GetName());
                        stringBuilder.Append(" IN ");
                        stringBuilder.AppendFormat("({0})", ExpressionUtilities.FormatValue(this.subsetNames[i]));
                    }
                }
                stringBuilder.Append(") AS ");
                Utilities.AppendIdentifier(stringBuilder, currentDerivedIndexColumnName);

                // Without base expressions there is nothing to match on, so every derived row
                // pairs with every base row that passes the filter. Otherwise a left outer join
                // keeps derived rows that match no base row, with a null base index.
                stringBuilder.Append(this.baseExpressions.Count == 0 ? " CROSS JOIN " : " LEFT OUTER JOIN ");

                stringBuilder.Append('(');
                stringBuilder.Append(this.GetBaseTableSubQuery(this.subsetFilters[i], baseIndexColumnName, addJoinColumnAliases, null));
                stringBuilder.Append(") AS ");
                Utilities.AppendIdentifier(stringBuilder, currentBaseIndexColumnName);

                if (this.baseExpressions.Count > 0)
                {
                    stringBuilder.Append(" ON ");
                    string sep = string.Empty;
                    for (int viewExpressionIndex = 0; viewExpressionIndex < this.viewExpressions.Count; ++viewExpressionIndex)
                    {
                        stringBuilder.Append(sep);
                        sep = " AND ";
                        Utilities.AppendIdentifier(stringBuilder, addColumnAliases[viewExpressionIndex], currentDerivedIndexColumnName);
                        stringBuilder.Append(" <=> ");
                        Utilities.AppendIdentifier(stringBuilder, addJoinColumnAliases[viewExpressionIndex], currentBaseIndexColumnName);
                    }
                }

                stringBuilder.Append(')');

                // Chains subsets. With several subsets, the first piece is wrapped and aliased as
                // derivedIndexColumn. Each later piece is joined by UNIONALL, with both output
                // columns mapped from the accumulated alias and the new piece's alias, and the
                // result is aliased as derivedIndexColumn again. Example with three subsets: (q0)
                // AS d0, then ((q0) AS d0 UNIONALL (q1) AS d1 ON ...) AS d0, then that nested once
                // more with q2.
                if (!string.IsNullOrWhiteSpace(hackedQuery))
                {
                    hackedQuery = Localization.FormatInvariant(
                        "({0} UNIONALL ({2}) AS {3} ON ({1}.{4}, {3}.{4}) AS {4}, ({1}.{5}, {3}.{5}) AS {5} ) AS {1}",
                        hackedQuery,
                        derivedIndexColumn,
                        stringBuilder,
                        ExpressionUtilities.EscapeIdentifier(currentDerivedIndexColumnName),
                        ExpressionUtilities.EscapeIdentifier(derivedIndexColumnName),
                        ExpressionUtilities.EscapeIdentifier(baseIndexColumnName));
                }
                else if (this.subsetFilters.Count > 1)
                {
                    // Specify projection columns with aliases to avoid ambiguity when joining two projection queries
                    hackedQuery = Localization.FormatInvariant("({0}) AS {1}", stringBuilder, derivedIndexColumn);
                }
                else
                {
                    hackedQuery = stringBuilder.ToString();
                }
            }

            var query = new StringBuilder();

            if (this.subsetFilters.Count > 1)
            {
                // Previous head invocation builds a two column projection. We restrict to the column needed to build result for keeping the Cpp side nice and fast.
                query.Append("SELECT ");
                Utilities.AppendIdentifier(query, derivedIndexColumnName, derivedIndexColumnName + 0);
                query.Append(" AS ");
                Utilities.AppendIdentifier(query, derivedIndexColumnName);
                query.Append(", ");
                Utilities.AppendIdentifier(query, baseIndexColumnName, derivedIndexColumnName + 0);
                query.Append(" AS ");
                Utilities.AppendIdentifier(query, baseIndexColumnName);
                query.Append(" FROM ");
            }

            query.Append(hackedQuery);

            query.Append(" ORDER BY ");
            Utilities.AppendIdentifier(query, derivedIndexColumnName);
            query.Append(" ASC"); // We need to sort the output so that when in plot we control index we can guarantee that we apply it to the correct rows.
            // Type checking uses the view together with its related tables. Free columns named in
            // the query text are registered before the typed expression is created against the
            // base table name.
            var typeCheckContext = CreateTypeCheckContextIncludingRelatedTables(derivedView.Context.GetService<DataManager>(), derivedView);
            var parsedQuery = QueryExpressionParsed.Create(query.ToString());
            typeCheckContext.HorribleHackForFreeColumnsDoNotUse(parsedQuery);
            var typechecked = parsedQuery.CreateTypecheckedExpression(typeCheckContext, baseTable.Name);

            // Executor metadata is gathered from the derived view, its root table and that table's
            // group, plus the free columns of the parsed query.
            MetadataBuilder builder = new MetadataBuilder(derivedView.Context.GetService<global::Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry>());
            builder.Add(derivedView);
            builder.Add(derivedView.GetRootTable(), true);
            builder.Add(derivedView.GetRootTable().TableGroup);
            builder.HorribleHackForFreeColumnsDoNotUse(parsedQuery);

            // Because this is an iterator method, the executor handle is disposed when enumeration
            // finishes or the enumerator is disposed; a caller that stops early ends the query at
            // that point.
            using (var handle = CxxQueryExecutorUtilities.Create(typechecked, derivedView, builder.Build()))
            {
                var reader = handle.Reader;
                // -1 marks that no group has started yet; the builder created before the loop is
                // replaced at the first row.
                int nodeIdToReturn = -1;
                int baseRowCount = derivedView.GetRootTable().RowCount;
                IndexSetBuilder idxBuilder = new IndexSetBuilder(baseRowCount);
                while (true)
                {
                    // The size of the CxxReader internal buffer limit the chunk we get here, usually 128 rows, we just read the number of rows available in the buffer.
                    var status = handle.Execute();
                    // Each Execute call moves to the next chunk. Finished ends reading, Cancelled
                    // becomes ProgressCanceledException, and Failure logs the query text and
                    // throws QueryExecutionException with the handle's error codes.
                    if (status == CxxQueryExecutionStatus.Finished)
                    {
                        break;
                    }
                    else if (status == CxxQueryExecutionStatus.Cancelled)
                    {
                        throw new ProgressCanceledException();
                    }
                    else if (status == CxxQueryExecutionStatus.Failure)
                    {
                        Logger.ErrorFormat("Failed to execute query: {0}", typechecked.TypecheckedSyntaxTree.Parsed);
                        throw new QueryExecutionException("Failed to execute query: " + handle.ErrorCodes);
                    }

                    // Pull out the index column.
                    ulong available = reader.Available;
                    // Column 0 holds the axis index and column 1 the base row index, in the order
                    // of the final projection.
                    int[] nodeId = new int[available];
                    bool[] nodeIdValid = new bool[available];
                    // Each column is read with its own validity array, so base indexes that are
                    // null are not added.
                    reader.ReadInt(0, nodeId, nodeIdValid, available);
                    int[] baseRowId = new int[available];
                    bool[] baseRowIdValid = new bool[available];
                    reader.ReadInt(1, baseRowId, baseRowIdValid, available);

                    // Consume the rows in the read chunk.
                    int available_ = (int)available;
                    // Rows arrive sorted by node id, so a change of id closes the previous group:
                    // its set is built and yielded, and a fresh builder starts for the new id. The
                    // same id continuing across a chunk boundary keeps adding to the same builder.
                    for (int i = 0; i < available_; ++i)
                    {
                        int currentNodeId = nodeId[i];
                        if (nodeIdToReturn != currentNodeId)
                        {
                            if (nodeIdToReturn != -1)
                            {
                                yield return idxBuilder.Build();
                            }

                            idxBuilder = new IndexSetBuilder(baseRowCount);
                            nodeIdToReturn = currentNodeId;
                        }

                        // A node whose rows all carry null base indexes still yields a set, an
                        // empty one.
                        if (baseRowIdValid[i])
                        {
                            idxBuilder.AddIndex(baseRowId[i]);
                        }
                    }

                    // We're done with that chunk and ready for the next block of rows.
                    reader.Advance(available);
                }

                // The last group is yielded after the reader is exhausted; if no rows were
                // returned at all, nothing is yielded.
                if (nodeIdToReturn != -1)
                {
                    yield return idxBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Shared worker for derived-to-base mapping. With combineResult true it yields one set
        /// holding every base row that feeds any requested derived row. With false it yields one
        /// set per requested derived row that the query returns, in ascending derived index. A
        /// non-null unpivot category restricts derived rows to that category and drops the join
        /// conditions of other unpivot axes.
        /// </summary>
        private IEnumerable<IndexSet> GetRootDataTableIndexesImpl(IndexSet derivedRows, bool combineResult, string unpivotCategoryName, string unpivotCategoryExpression)
        {
            // An empty selection yields no sets in either mode, so GetBaseRowIndexes keeps its
            // empty result.
            if (derivedRows.IsEmpty)
            {
                yield break;
            }

            // Fast path: no expressions to join on and a single blank filter mean every derived
            // row is fed by all base rows. Combined mode yields one full set; per-row mode yields
            // one full set per selected row, so three selected rows give three full sets.
            if (this.baseExpressions.Count == 0 && this.subsetFilters.Count == 1 && string.IsNullOrWhiteSpace(this.subsetFilters[0]))
            {
                if (combineResult)
                {
                    yield return new IndexSet(this.BaseRowCount, true);
                }
                else
                {
                    for (int derivedIndex = 0; derivedIndex < derivedRows.Count; ++derivedIndex)
                    {
                        yield return new IndexSet(this.BaseRowCount, true);
                    }
                }

                yield break;
            }

            var derivedView = this.derivedViewHandle.Node;
            var baseTable = this.baseTableHandle.Node;
            var derivedIndexColumnName = Guid.NewGuid().ToString();
            var baseIndexColumnName = Guid.NewGuid().ToString();

            var derivedIndexColumn = ExpressionUtilities.EscapeIdentifier(derivedIndexColumnName + 0);

            var addColumnAliases = new List<string>();
            var addJoinColumnAliases = new List<string>();
            for (int i = 0; i < this.baseExpressions.Count; ++i)
            {
                addColumnAliases.Add(Guid.NewGuid().ToString());
                addJoinColumnAliases.Add(Guid.NewGuid().ToString());
            }

            string hackedQuery = null;

            for (int i = 0; i < this.subsetFilters.Count; ++i)
            {
                string currentDerivedIndexColumnName = derivedIndexColumnName + i;
                string currentBaseIndexColumnName = baseIndexColumnName + i;

                StringBuilder innerQueryForEachDerivedRow = new StringBuilder();
                innerQueryForEachDerivedRow.Append("SELECT ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, derivedIndexColumnName, currentDerivedIndexColumnName);
                innerQueryForEachDerivedRow.Append(" AS ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, derivedIndexColumnName);
                innerQueryForEachDerivedRow.Append(", ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, baseIndexColumnName, currentBaseIndexColumnName);
                innerQueryForEachDerivedRow.Append(" AS ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, baseIndexColumnName);
                innerQueryForEachDerivedRow.Append(" FROM (");

                innerQueryForEachDerivedRow.Append("(SELECT ");
                {
                    if (this.baseExpressions.Count > 0)
                    {
                        int currentViewExpressionIndex = 0;
                        foreach (var currentViewExpression in this.viewExpressions)
                        {
                            ColumnExpressionParsed typeChecked = ColumnExpressionParsed.Create(currentViewExpression, PreprocessorContext.Empty);
                            typeChecked = typeChecked.QualifyNames(derivedView.GetName());
                            innerQueryForEachDerivedRow.Append(typeChecked.Expression);
                            innerQueryForEachDerivedRow.Append(" AS ");
                            Utilities.AppendIdentifier(innerQueryForEachDerivedRow, addColumnAliases[currentViewExpressionIndex++]);
                            innerQueryForEachDerivedRow.Append(", ");
                        }
                    }

                    // _InternalRowIndex() supplies the derived row index that the result loop
                    // checks against derivedRows and groups by.
                    innerQueryForEachDerivedRow.Append("_InternalRowIndex() AS ");
                    Utilities.AppendIdentifier(innerQueryForEachDerivedRow, derivedIndexColumnName);
                    innerQueryForEachDerivedRow.Append(" FROM ");
                    Utilities.AppendIdentifier(innerQueryForEachDerivedRow, derivedView.GetName());

                    // Subset and unpivot conditions are joined with AND. For example, subset name
                    // S and category C give a WHERE on __Subset__ equal to S and __UnpivotId__
                    // equal to C on the derived view.
                    bool addSubsetCondition = !string.IsNullOrEmpty(this.subsetFilters[i]) && !string.IsNullOrEmpty(this.subsetNames[i]);
                    bool addUnpivotCondition = unpivotCategoryName != null;

                    if (addSubsetCondition || addUnpivotCondition)
                    {
                        innerQueryForEachDerivedRow.Append(" WHERE ");

                        var and = string.Empty;
                        if (addSubsetCondition)
                        {
                            Utilities.AppendIdentifier(innerQueryForEachDerivedRow, "__Subset__", derivedView.GetName());
                            innerQueryForEachDerivedRow.Append(" = ");
                            innerQueryForEachDerivedRow.Append(ExpressionUtilities.FormatValue(this.subsetNames[i]));

                            and = " AND ";
                        }
                        
                        if (addUnpivotCondition)
                        {
                            innerQueryForEachDerivedRow.Append(and);
                            Utilities.AppendIdentifier(innerQueryForEachDerivedRow, "__UnpivotId__", derivedView.GetName());
                            innerQueryForEachDerivedRow.Append(" = ");
                            innerQueryForEachDerivedRow.Append(ExpressionUtilities.EscapeStringLiteral(unpivotCategoryName));
                        }
                    }
                }
                innerQueryForEachDerivedRow.Append(") AS ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, currentDerivedIndexColumnName);

                innerQueryForEachDerivedRow.Append(this.baseExpressions.Count == 0 ? " CROSS JOIN " : " LEFT OUTER JOIN ");

                innerQueryForEachDerivedRow.Append('(');
                innerQueryForEachDerivedRow.Append(this.GetBaseTableSubQuery(this.subsetFilters[i], baseIndexColumnName, addJoinColumnAliases, null));
                innerQueryForEachDerivedRow.Append(") AS ");
                Utilities.AppendIdentifier(innerQueryForEachDerivedRow, currentBaseIndexColumnName);

                if (this.baseExpressions.Count > 0)
                {
                    innerQueryForEachDerivedRow.Append(" ON ");
                    string sep = string.Empty;
                    // Unpivot axes other than the current category's are skipped, compared
                    // case-insensitively by expression text, while non-unpivot axes always join.
                    // Example: unpivot axes A and B with category expression A keep A's condition
                    // and drop B's. With no category, every condition is kept.
                    for (int viewExpressionIndex = 0; viewExpressionIndex < this.viewExpressions.Count; ++viewExpressionIndex)
                    {
                        var baseExpression = this.baseExpressions[viewExpressionIndex].Expression;
                        var isUnpivotAxis = this.baseExpressions[viewExpressionIndex].IsUnpivotAxis;
                        if (unpivotCategoryExpression != null && isUnpivotAxis && !unpivotCategoryExpression.Equals(baseExpression, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        innerQueryForEachDerivedRow.Append(sep);
                        sep = " AND ";
                        Utilities.AppendIdentifier(innerQueryForEachDerivedRow, addColumnAliases[viewExpressionIndex], currentDerivedIndexColumnName);
                        innerQueryForEachDerivedRow.Append(" <=> ");
                        Utilities.AppendIdentifier(innerQueryForEachDerivedRow, addJoinColumnAliases[viewExpressionIndex], currentBaseIndexColumnName);
                    }
                }

                innerQueryForEachDerivedRow.Append(')');

                // Chained exactly as in the axis-based method above, so the final projection reads
                // both columns from the first subset's alias.
                if (!string.IsNullOrWhiteSpace(hackedQuery))
                {
                    hackedQuery = Localization.FormatInvariant(
                        "({0} UNIONALL ({2}) AS {3} ON ({1}.{4}, {3}.{4}) AS {4}, ({1}.{5}, {3}.{5}) AS {5} ) AS {1}",
                        hackedQuery,
                        derivedIndexColumn,
                        innerQueryForEachDerivedRow,
                        ExpressionUtilities.EscapeIdentifier(currentDerivedIndexColumnName),
                        ExpressionUtilities.EscapeIdentifier(derivedIndexColumnName),
                        ExpressionUtilities.EscapeIdentifier(baseIndexColumnName));
                }
                else if (this.subsetFilters.Count > 1)
                {
                    // Specify projection columns with aliases to avoid ambiguity when joining two projection queries
                    hackedQuery = Localization.FormatInvariant("({0}) AS {1}", innerQueryForEachDerivedRow, derivedIndexColumn);
                }
                else
                {
                    hackedQuery = innerQueryForEachDerivedRow.ToString();
                }
            }

            var query = new StringBuilder();

            if (this.subsetFilters.Count > 1)
            {
                // Previous head invocation builds a two column projection. We restrict to the column needed to build result for keeping the Cpp side nice and fast.
                query.Append("SELECT ");
                Utilities.AppendIdentifier(query, derivedIndexColumnName, derivedIndexColumnName + 0);
                query.Append(" AS ");
                Utilities.AppendIdentifier(query, derivedIndexColumnName);
                query.Append(", ");
                Utilities.AppendIdentifier(query, baseIndexColumnName, derivedIndexColumnName + 0);
                query.Append(" AS ");
                Utilities.AppendIdentifier(query, baseIndexColumnName);
                query.Append(" FROM ");
            }

            query.Append(hackedQuery);

            if (!combineResult)
            {
                // if we do not combine the results, we have to sort it here so that we can split the results of the query by the different derivedRows
                query.Append(" ORDER BY ");
                Utilities.AppendIdentifier(query, derivedIndexColumnName);
                query.Append(" ASC");
            }

            var typeCheckContext = CreateTypeCheckContextIncludingRelatedTables(derivedView.Context.GetService<DataManager>(), derivedView);
            var parsedQuery = QueryExpressionParsed.Create(query.ToString());
            typeCheckContext.HorribleHackForFreeColumnsDoNotUse(parsedQuery);
            var typechecked = parsedQuery.CreateTypecheckedExpression(typeCheckContext, baseTable.Name);

            MetadataBuilder builder = new MetadataBuilder(derivedView.Context.GetService<global::Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry>());
            builder.Add(derivedView);
            builder.Add(derivedView.GetRootTable(), true);
            builder.Add(derivedView.GetRootTable().TableGroup);
            builder.HorribleHackForFreeColumnsDoNotUse(parsedQuery);

            using (var handle = CxxQueryExecutorUtilities.Create(typechecked, derivedView, builder.Build()))
            {
                var reader = handle.Reader;
                int nodeIdToReturn = -1;
                // Result sets are sized by the row count of the derived view's root table.
                int baseRowCount = derivedView.GetRootTable().RowCount;
                IndexSetBuilder idxBuilder = new IndexSetBuilder(baseRowCount);
                while (true)
                {
                    // The size of the CxxReader internal buffer limit the chunk we get here, usually 128 rows, we just read the number of rows available in the buffer.
                    var status = handle.Execute();
                    if (status == CxxQueryExecutionStatus.Finished)
                    {
                        break;
                    }
                    else if (status == CxxQueryExecutionStatus.Cancelled)
                    {
                        throw new ProgressCanceledException();
                    }
                    else if (status == CxxQueryExecutionStatus.Failure)
                    {
                        Logger.ErrorFormat("Failed to execute query: {0}", typechecked.TypecheckedSyntaxTree.Parsed);
                        throw new QueryExecutionException("Failed to execute query: " + handle.ErrorCodes);
                    }

                    // Pull out the index column.
                    ulong available = reader.Available;
                    int[] rowId = new int[available];
                    bool[] rowIdValid = new bool[available];
                    // Column 0 is the derived row index and column 1 the base row index, matching
                    // the two-column final projection.
                    reader.ReadInt(0, rowId, rowIdValid, available);
                    int[] baseRowId = new int[available];
                    bool[] baseRowIdValid = new bool[available];
                    reader.ReadInt(1, baseRowId, baseRowIdValid, available);

                    // Consume the rows in the read chunk.
                    int available_ = (int)available;
                    for (int i = 0; i < available_; ++i)
                    {
                        // Every returned row must carry a derived row index; a null one aborts
                        // enumeration with InvalidOperationException.
                        if (!rowIdValid[i])
                        {
                            throw new InvalidOperationException("Unexpected invalid row id.");
                        }

                        int currentRowId = rowId[i];
                        // The query covers all derived rows of the view, so rows outside the
                        // requested selection are dropped here rather than in the query.
                        if (derivedRows[currentRowId])
                        {
                            // Only per-row mode splits by derived index, and it relies on the
                            // ORDER BY added above; combined mode keeps adding to one builder
                            // whatever the order.
                            if (!combineResult && nodeIdToReturn != currentRowId)
                            {
                                if (nodeIdToReturn != -1)
                                {
                                    yield return idxBuilder.Build();
                                }

                                idxBuilder = new IndexSetBuilder(baseRowCount);
                                nodeIdToReturn = currentRowId;
                            }

                            if (baseRowIdValid[i])
                            {
                                idxBuilder.AddIndex(baseRowId[i]);
                            }
                        }
                    }

                    // We're done with that chunk and ready for the next block of rows.
                    reader.Advance(available);
                }

                // Combined mode always yields its single builder, even when nothing matched, which
                // is what lets GetBaseRowIndexes take the last yielded set. Per-row mode yields
                // the last group only if some row was seen.
                if (combineResult || nodeIdToReturn != -1)
                {
                    yield return idxBuilder.Build();
                }
            }
        }

        /// <summary>
        /// Creates a subquery over the base table that selects the base expressions and the base row index,
        /// restricted to the rows that fulfill the subset filter.
        /// </summary>
        private string GetBaseTableSubQuery(string subsetFilter, string baseRowIdColumnName, IList<string> baseColumnAliases, List<bool> skipExpression)
        {
            // Builds two levels. The inner NOTAGGREGATED select over the base table computes the
            // filter flag, the BeforeFiltering expressions and the row index, and passes through
            // the columns the other expressions need. The outer select keeps flagged rows and
            // evaluates the remaining expressions on them. When skipExpression is given, it drops
            // expressions by position, and the alias list holds one entry per kept expression.
            var baseTable = this.baseTableHandle.Node;
            var filterColumnName = Guid.NewGuid().ToString();
            var query = new StringBuilder();
            query.Append("SELECT ");

            // A set, so a column used by several expressions is passed through only once.
            var columnsUsed = new HashSet<QualifiedName>();
            int aliasIndex = 0;
            int expressionIndex = 0;
            foreach (var baseExpression in this.baseExpressions)
            {
                if (skipExpression == null || !skipExpression[expressionIndex])
                {
                    // BeforeFiltering values are already computed in the inner select, so the
                    // outer select only reads their alias. Other modes are parsed, qualified with
                    // the base table name and evaluated on filtered rows, and their referenced
                    // columns are collected for the inner select to pass through.
                    if (baseExpression.EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering)
                    {
                        Utilities.AppendIdentifier(query, baseColumnAliases[aliasIndex], baseTable.Name);
                    }
                    else
                    {
                        var parsed = ColumnExpressionParsed.Create(baseExpression.Expression, PreprocessorContext.Empty);
                        parsed = parsed.QualifyNames(baseTable.Name);
                        columnsUsed.AddRange(parsed.GetQualifiedColumnNames(false));
                        query.Append(parsed.Expression);
                    }

                    query.Append(" AS ");
                    Utilities.AppendIdentifier(query, baseColumnAliases[aliasIndex++]);
                    query.Append(", ");
                }

                ++expressionIndex;
            }

            // The base row index column is read from the inner select, which gives it the same
            // name.
            Utilities.AppendIdentifier(query, baseRowIdColumnName, baseTable.Name);
            query.Append(" AS ");
            Utilities.AppendIdentifier(query, baseRowIdColumnName);
            // The inner select is aliased with the base table name at the end, so names qualified
            // with the base table resolve against it in the outer select.
            query.Append(" FROM (SELECT NOTAGGREGATED ");
            foreach (var column in columnsUsed)
            {
                Utilities.AppendIdentifier(query, column);
                query.Append(" AS ");
                Utilities.AppendIdentifier(query, column.Name);
                query.Append(", ");
            }

            // A null or empty subset filter becomes TRUE, which keeps every base row.
            query.Append(string.IsNullOrEmpty(subsetFilter) ? "TRUE" : subsetFilter);
            query.Append(" AS ");
            Utilities.AppendIdentifier(query, filterColumnName);
            query.Append(", ");

            // This second pass must advance aliasIndex exactly as the first did, once per kept
            // expression, so that each BeforeFiltering expression lands under the alias the outer
            // select reads.
            aliasIndex = 0;
            expressionIndex = 0;
            foreach (var baseExpression in this.baseExpressions)
            {
                if (skipExpression == null || !skipExpression[expressionIndex])
                {
                    if (baseExpression.EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering)
                    {
                        var parsed = ColumnExpressionParsed.Create(baseExpression.Expression, PreprocessorContext.Empty);
                        parsed = parsed.QualifyNames(baseTable.Name);
                        query.Append(parsed.Expression);
                        query.Append(" AS ");
                        Utilities.AppendIdentifier(query, baseColumnAliases[aliasIndex]);
                        query.Append(", ");
                    }

                    ++aliasIndex;
                }

                ++expressionIndex;
            }

            query.Append("_InternalRowIndex() AS ");
            Utilities.AppendIdentifier(query, baseRowIdColumnName);
            query.Append(" FROM ");
            Utilities.AppendIdentifier(query, baseTable.Name);
            query.Append(") AS ");
            Utilities.AppendIdentifier(query, baseTable.Name);
            // The outer WHERE is only the filter flag column, so only rows where the subset filter
            // holds remain.
            query.Append(" WHERE ");
            Utilities.AppendIdentifier(query, filterColumnName, baseTable.Name);
            return query.ToString();
        }

        /// <summary>
        /// Base-to-derived mapping for one unpivot category, or for all rows when the category is
        /// null. For each subset, the grouped base query marks groups that contain selected base
        /// rows; derived rows that join to a marked group are kept, and their indexes are collected
        /// into one set over the derived rows.
        /// </summary>
        private IndexSet GetDerivedTableIndexes(IndexSet baseIndexSet, string unpivotCategoryName, string unpivotCategoryExpression)
        {
            // An empty base selection maps to an empty derived set without running any query.
            if (baseIndexSet.IsEmpty)
            {
                return new IndexSet(this.DerivedRowCount, false);
            }

            var derivedView = this.derivedViewHandle.Node;
            var baseTable = this.baseTableHandle.Node;
            var derivedViewName = derivedView.Name;
            var derivedAliasPrefix = Guid.NewGuid().ToString();
            var derivedIndexColumnName = Guid.NewGuid().ToString();
            var baseTableAlias = Guid.NewGuid().ToString();
            var filterColumnName = Guid.NewGuid().ToString();
            var derivedIndexColumn = ExpressionUtilities.EscapeIdentifier(derivedAliasPrefix + 0);

            var viewColumnAliases = new List<string>();
            var baseColumnAliases = new List<string>();
            var qualifiedBaseExpressions = new List<string>();
            var columnsUsed = new HashSet<QualifiedName>();
            // For each base expression this creates a view-side alias, a base-side alias and the
            // expression qualified with the base table name. Only AfterFiltering expressions
            // contribute referenced columns, because those are evaluated after the first stage and
            // need the columns carried through.
            foreach (var baseExpression in this.baseExpressions)
            {
                viewColumnAliases.Add(Guid.NewGuid().ToString());
                baseColumnAliases.Add(Guid.NewGuid().ToString());
                var parsed = ColumnExpressionParsed.Create(baseExpression.Expression, PreprocessorContext.Empty);
                parsed = parsed.QualifyNames(baseTable.Name);
                qualifiedBaseExpressions.Add(parsed.Expression);
                if (baseExpression.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering)
                {
                    columnsUsed.AddRange(parsed.GetQualifiedColumnNames(false));
                }
            }

            string combinedQuery = null;
            // The base selection is wrapped in a handle whose HighLevelQuery expression is
            // embedded in the generated query, so building and executing the query both happen
            // inside this using block, which disposes the handle.
            using (var indexSetHandle = new CxxIndexSetUtilities(derivedView.Context.GetService<CxxSession>(), baseIndexSet, baseTable.LowLevelId, baseTable.Name))
            {
                var dataManager = baseTable.Context.GetService<DataManager>();
                // A separate context for the base side, created without a property registry. A
                // base table that is a DataView is added to it, and the free columns of the
                // index-set expression are registered before the grouped query is built.
                var baseTypeCheckContext = new QualifiedTypeCheckContext(dataManager, (global::Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry)null);
                if (baseTable is DataView)
                {
                    baseTypeCheckContext.Add(baseTable);
                }

                var indexSetFilter = ColumnExpressionParsed.Create(indexSetHandle.HighLevelQuery, PreprocessorContext.Empty);
                baseTypeCheckContext.HorribleHackForFreeColumnsDoNotUse(indexSetFilter);

                for (int i = 0; i < this.subsetFilters.Count; ++i)
                {
                    string currentDerivedAlias = derivedAliasPrefix + i;

                    var subQuery = new StringBuilder();
                    subQuery.Append("SELECT ");
                    Utilities.AppendIdentifier(subQuery, derivedIndexColumnName, currentDerivedAlias);
                    subQuery.Append(" AS ");
                    Utilities.AppendIdentifier(subQuery, derivedIndexColumnName);
                    subQuery.Append(" FROM ((");
                    // Each subset piece joins the grouped base query, aliased baseTableAlias, with
                    // the derived rows of that subset, then keeps the rows whose group carries the
                    // filter mark.
                    subQuery.Append(this.GetBaseTableQueryForDerivedIndexes(i, baseTypeCheckContext, qualifiedBaseExpressions, baseColumnAliases, indexSetHandle, columnsUsed, baseTableAlias, filterColumnName));
                    subQuery.Append(") AS ");
                    Utilities.AppendIdentifier(subQuery, baseTableAlias);
                    // An inner join drops derived rows that have no matching group; with no base
                    // expressions, a cross join pairs every derived row with every row of the base
                    // query.
                    subQuery.Append(this.baseExpressions.Count == 0 ? " CROSS JOIN " : " INNER JOIN ");
                    subQuery.Append("(SELECT ");

                    int viewColumnIndex = 0;
                    foreach (var viewExpression in this.viewExpressions)
                    {
                        var typeChecked = ColumnExpressionParsed.Create(viewExpression, PreprocessorContext.Empty);
                        typeChecked = typeChecked.QualifyNames(derivedView.GetName());
                        subQuery.Append(typeChecked.Expression);
                        subQuery.Append(" AS ");
                        Utilities.AppendIdentifier(subQuery, viewColumnAliases[viewColumnIndex++]);
                        subQuery.Append(", ");
                    }

                    subQuery.Append("_InternalRowIndex() AS ");
                    Utilities.AppendIdentifier(subQuery, derivedIndexColumnName);
                    subQuery.Append(" FROM ");
                    Utilities.AppendIdentifier(subQuery, derivedViewName);

                    bool addSubsetCondition = !string.IsNullOrEmpty(this.subsetFilters[i]) && !string.IsNullOrEmpty(this.subsetNames[i]);
                    bool addUnpivotCondition = unpivotCategoryName != null;

                    if (addSubsetCondition || addUnpivotCondition)
                    {
                        subQuery.Append(" WHERE ");

                        var and = string.Empty;
                        if (addSubsetCondition)
                        {
                            Utilities.AppendIdentifier(subQuery, "__Subset__", derivedViewName);
                            subQuery.Append(" in (");
                            subQuery.Append(ExpressionUtilities.FormatValue(this.subsetNames[i]));
                            subQuery.Append(')');
                            and = " AND ";
                        }

                        if (addUnpivotCondition)
                        {
                            subQuery.Append(and);
                            Utilities.AppendIdentifier(subQuery, "__UnpivotId__", derivedViewName);
                            subQuery.Append(" = ");
                            subQuery.Append(ExpressionUtilities.EscapeStringLiteral(unpivotCategoryName));
                        }
                    }

                    subQuery.Append(") AS ");
                    Utilities.AppendIdentifier(subQuery, currentDerivedAlias);

                    if (this.baseExpressions.Count != 0)
                    {
                        subQuery.Append(" ON ");
                        string sep = string.Empty;
                        for (int viewExpressionIndex = 0; viewExpressionIndex < this.viewExpressions.Count; ++viewExpressionIndex)
                        {
                            var baseExpression = this.baseExpressions[viewExpressionIndex];
                            // Same unpivot skip rule as in GetRootDataTableIndexesImpl: the other
                            // unpivot axes lose their condition for this category.
                            if (unpivotCategoryExpression != null && baseExpression.IsUnpivotAxis && !unpivotCategoryExpression.Equals(baseExpression.Expression, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            subQuery.Append(sep);
                            sep = " AND ";
                            Utilities.AppendIdentifier(subQuery, viewColumnAliases[viewExpressionIndex], currentDerivedAlias);
                            subQuery.Append(" <=> ");
                            Utilities.AppendIdentifier(subQuery, baseColumnAliases[viewExpressionIndex], baseTableAlias);
                        }
                    }

                    subQuery.Append(')');
                    // Keeps only joined rows whose group's Max of the index-set expression is set,
                    // that is, groups holding at least one selected base row that passed the
                    // subset filter.
                    subQuery.Append(" WHERE ");
                    Utilities.AppendIdentifier(subQuery, new QualifiedName(filterColumnName, baseTableAlias));

                    // Chained like the other methods, but with the single derived index column
                    // only.
                    if (!string.IsNullOrWhiteSpace(combinedQuery))
                    {
                        combinedQuery = Localization.FormatInvariant(
                            "({0} UNIONALL ({2}) AS {3} ON ({1}.{4}, {3}.{4}) AS {4} ) AS {1}",
                            combinedQuery,
                            derivedIndexColumn,
                            subQuery,
                            ExpressionUtilities.EscapeIdentifier(currentDerivedAlias),
                            ExpressionUtilities.EscapeIdentifier(derivedIndexColumnName));
                    }
                    else if (this.subsetFilters.Count > 1)
                    {
                        // Specify projection columns with aliases to avoid ambiguity when joining two projection queries
                        combinedQuery = Localization.FormatInvariant("({0}) AS {1}", subQuery, derivedIndexColumn);
                    }
                    else
                    {
                        combinedQuery = subQuery.ToString();
                    }
                }

                var query = new StringBuilder();
                // With several subsets, only the derived index column is read back from the first
                // subset's alias.
                if (this.subsetFilters.Count > 1)
                {
                    query.Append("SELECT ");
                    Utilities.AppendIdentifier(query, derivedIndexColumnName, derivedAliasPrefix + 0);
                    query.Append(" AS ");
                    Utilities.AppendIdentifier(query, derivedIndexColumnName);
                    query.Append(" FROM ");
                }

                query.Append(combinedQuery);

                var parsedQuery = QueryExpressionParsed.Create(query.ToString());
                var typeCheckContext = CreateTypeCheckContextIncludingRelatedTables(dataManager, derivedView);
                typeCheckContext.HorribleHackForFreeColumnsDoNotUse(parsedQuery);
                var typechecked = parsedQuery.CreateTypecheckedExpression(typeCheckContext, baseTable.Name);
                // Indexes returned by every subset piece go into this one builder, which spans the
                // derived row range.
                var resultBuilder = new IndexSetBuilder(this.DerivedRowCount);

                MetadataBuilder builder = new MetadataBuilder(typeCheckContext.PropertyRegistry);
                builder.Add(derivedView);
                builder.Add(derivedView.GetRootTable(), true);
                builder.Add(derivedView.GetRootTable().TableGroup);
                builder.HorribleHackForFreeColumnsDoNotUse(parsedQuery);

                using (var handle = CxxQueryExecutorUtilities.Create(typechecked, derivedView, builder.Build()))
                {
                    var reader = handle.Reader;
                    while (true)
                    {
                        var status = handle.Execute();
                        if (status == CxxQueryExecutionStatus.Finished)
                        {
                            break;
                        }
                        else if (status == CxxQueryExecutionStatus.Cancelled)
                        {
                            throw new ProgressCanceledException();
                        }
                        else if (status == CxxQueryExecutionStatus.Failure)
                        {
                            Logger.ErrorFormat("Failed to execute query: {0}", typechecked.TypecheckedSyntaxTree.Parsed);
                            throw new QueryExecutionException("Failed to execute query: " + handle.ErrorCodes);
                        }

                        ulong available = reader.Available;
                        int[] rowId = new int[available];
                        bool[] rowIdValid = new bool[available];
                        reader.ReadInt(0, rowId, rowIdValid, available);
                        // All row indexes of the chunk are added to the builder in one call.
                        resultBuilder.AddIndexes(rowId);
                        reader.Advance(available);
                    }
                }

                // Built inside the using block, before the index-set handle is disposed.
                return resultBuilder.Build();
            }
        }

        /// <summary>
        /// Creates a subquery that selects derived values from the base expressions and marks, per group of values,
        /// whether any of its rows is part of the base index set and fulfills the subset filtering.
        /// </summary>
        private string GetBaseTableQueryForDerivedIndexes(int subsetIndex, QualifiedTypeCheckContext typeCheckContext, List<string> qualifiedBaseExpressions, List<string> baseColumnAliases, CxxIndexSetUtilities indexSetHandle, IEnumerable<QualifiedName> columnsUsed, string tableAlias, string filterName)
        {
            // Builds three query stages with QueryBuilder: a smeared select over the base table, a
            // smeared select over that one, and an aggregated select named tableAlias that groups
            // by every base alias. The result is returned as query text for GetDerivedTableIndexes
            // to embed.
            DataTable baseTable = this.baseTableHandle.Node;
            string annotationColumnName = Guid.NewGuid().ToString();
            string resultFilterColumnName = Guid.NewGuid().ToString();

            // The filter is parsed only so that its free columns are registered in the context,
            // which is shared across subsets; the parsed form is not used further.
            if (!string.IsNullOrEmpty(this.subsetFilters[subsetIndex]))
            {
                ColumnExpressionParsed filter = ColumnExpressionParsed.Create(this.subsetFilters[subsetIndex], PreprocessorContext.Empty);
                typeCheckContext.HorribleHackForFreeColumnsDoNotUse(filter); // This is probably not right, however we can not do the normal typechecking here, we need to reference the view.
            }

            QuerySourceFromTable fromTable = new QuerySourceFromTable(baseTable, typeCheckContext);
            QueryBuilder builder = QueryBuilder.CreateSmeared(baseTable.Name, fromTable, null);
            // Stage one computes the BeforeFiltering expressions over all base rows, the index-set
            // expression as the annotation column, the columns used by later expressions, and the
            // subset filter, or TRUE, as the result filter column.
            for (int i = 0; i < qualifiedBaseExpressions.Count; ++i)
            {
                if (this.baseExpressions[i].EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering)
                {
                    ColumnOrigin dummyColumnOrigin;
                    builder.AddExpression(qualifiedBaseExpressions[i], baseColumnAliases[i], out dummyColumnOrigin);
                }
            }

            ColumnOrigin remove;
            builder.AddExpression(indexSetHandle.HighLevelQuery, annotationColumnName, out remove);

            foreach (var column in columnsUsed)
            {
                builder.AddColumn(column);
            }

            // lets find out if we fulfill the subsetfilter.
            if (string.IsNullOrEmpty(this.subsetFilters[subsetIndex]))
            {
                builder.AddExpression("TRUE", resultFilterColumnName, out remove);
            }
            else
            {
                builder.AddExpression(this.subsetFilters[subsetIndex], resultFilterColumnName, out remove);
            }

            QuerySourceFromSubQuery subQuery = new QuerySourceFromSubQuery(builder.Build());
            // Stage two is built over stage one, with the result filter column as its third
            // argument. It carries the BeforeFiltering values and the annotation forward and
            // evaluates the remaining expressions here.
            builder = QueryBuilder.CreateSmeared(baseTable.Name, subQuery, ExpressionUtilities.EscapeQualifiedName(resultFilterColumnName, baseTable.Name));
            for (int i = 0; i < qualifiedBaseExpressions.Count; ++i)
            {
                if (this.baseExpressions[i].EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering)
                {
                    builder.PropagateSourceColumn(baseColumnAliases[i]);
                }
                else
                {
                    builder.AddExpression(qualifiedBaseExpressions[i], baseColumnAliases[i], out remove);
                }
            }

            builder.PropagateSourceColumn(annotationColumnName);

            QuerySourceFromSubQuery subQuery2 = new QuerySourceFromSubQuery(builder.Build());
            // Stage three groups by every base alias, so each distinct combination of base values
            // becomes one row, and takes Max of the annotation as filterName; the caller's WHERE
            // on filterName keeps the groups where it is set.
            builder = QueryBuilder.CreateAggregated(tableAlias, subQuery2);

            foreach (var columnName in baseColumnAliases)
            {
                builder.AddGroupByColumn(new QualifiedName(columnName, baseTable.Name));
                builder.PropagateSourceColumn(columnName);
            }

            builder.AddExpression("Max(" + ExpressionUtilities.EscapeQualifiedName(annotationColumnName, baseTable.Name) + ")", filterName, out remove);
            return builder.Build().GetQuery();
        }
    }
}
