/*
 * Maps row indexes between a base data table and a derived view built from it, in both directions.
 * The base direction reads a row-index column over the chosen derived rows. The derived direction
 * either scans that column's stored values when no base table is held, or builds and runs an
 * engine query that joins view rows to the base rows selected by an index set, once per subset
 * filter, and collects the resulting derived row indexes. GetQueryForKMeans builds a similar join
 * as text and returns it without running it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using log4net;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data.Cxx {

	/// <summary>
	/// Document nodes are held through handles and read via Node at call time, so a released table
	/// or view shows up as null there.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CxxNonAggregatedBaseMap : BaseMap2 {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CxxNonAggregatedBaseMap));

		private readonly int baseRowCount;
		private readonly DocumentNodeHandle<DataTable> baseTableHandle;
		private readonly CxxDataColumn rowIndexColumn;
		private readonly List<string> unpivotCategories;
		private readonly DocumentNodeHandle<DataView2> viewHandle;
		/// <summary>
		/// Parallel lists: subsetFilters[i] is a filter condition on the base table and
		/// subsetNames[i] the value matched against the view's subset column.
		/// </summary>
		private readonly List<string> subsetFilters;
		private readonly List<string> subsetNames;

		public CxxNonAggregatedBaseMap(int baseRowCount, CxxDataColumn rowIndexColumn, DataTable baseTable, DataView2 view, IList<string> unpivotCategories, List<string> subsetFilters, List<string> subsetNames) {
			this.baseRowCount = baseRowCount;
			this.rowIndexColumn = rowIndexColumn;
			baseTableHandle = new DocumentNodeHandle<DataTable>(baseTable);
			viewHandle = new DocumentNodeHandle<DataView2>(view);
			this.unpivotCategories = new List<string>(unpivotCategories);
			// With no filters each list holds one empty string, so the query loops still run once
			// and add no filter clause.
			if (subsetFilters == null) {
				this.subsetFilters = new List<string> { string.Empty };
				this.subsetNames = new List<string> { string.Empty };
			} else {
				Robustness.ValidateHasElements(subsetFilters, "Must have atleast one filtering, otherwise pass null");
				// When filters are given, subsetNames must be non-null and the same length.
				Robustness.Validate(subsetFilters.Count == subsetNames.Count, "Must have one name for each filtering.");
				this.subsetFilters = subsetFilters;
				this.subsetNames = subsetNames;
			}
		}

		/// <summary>
		/// Values in rowIndexColumn for the derived rows in derivedIndexSet are base row indexes;
		/// negative values are skipped.
		/// </summary>
		public override IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet) {
			var builder = new IndexSetBuilder(baseRowCount);
			var cursorBuilder = new DataRowCursorBuilder(rowIndexColumn.CursorContext);
			var cursor = cursorBuilder.Create<int>(rowIndexColumn);
			cursorBuilder.Where(derivedIndexSet);
			using (DataRowCursor2 dataRowCursor = cursorBuilder.Build()) {
				while (dataRowCursor.MoveNext()) {
					var val = cursor.CurrentValue;
					if (val >= 0) {
						builder.AddIndex(val);
					}
				}
			}

			return builder.Build();
		}

		/// <summary>
		/// Builds a one-element base set and runs the full derived query for it; returns First of
		/// the result, or -1 when no derived row maps to that base row.
		/// </summary>
		public override int GetDerivedRowIndex_POOR_PERFORMANCE(int baseRowIndex) {
			var baseIndexSet = new IndexSet(baseRowCount, false);
			baseIndexSet.AddIndex(baseRowIndex);

			var derivedIndexSet = GetDerivedRowIndexes(baseIndexSet);
			if (derivedIndexSet.Count == 0) {
				return -1;
			}

			return derivedIndexSet.First;
		}

		public override IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet) {
			// Special case when we don't have a data table in the object
			if (baseTableHandle.Node == null) {
				var internalRowValues = rowIndexColumn.InternalRowValues;
				var newIndexSet = new IndexSet(internalRowValues.Count, false);
				var pos = 0;
				foreach (int index in internalRowValues) {
					if(baseIndexSet.HasIndex(index)) { newIndexSet.AddIndex(pos); }
					pos++;
				}

				return newIndexSet;
			}

			var derivedView = viewHandle.Node;

			// Fresh GUID names keep every alias and temporary column in the generated query
			// distinct from real table and column names.
			var itemName = Guid.NewGuid().ToString();
			var itemName2 = Guid.NewGuid().ToString();
			var rowIndexName = Guid.NewGuid().ToString();
			var rowIndexName2 = Guid.NewGuid().ToString();
			var tmpTableName = Guid.NewGuid().ToString();
			var tmpColumnName = Guid.NewGuid().ToString();

			// Alias of the first subset (suffix 0); it also names the accumulated union on every
			// later iteration.
			var qualifiedArgName = ExpressionUtilities.EscapeIdentifier(tmpTableName + 0);

			var cxxSession = derivedView.Context.GetService<CxxSession>();
			string fullQuery = null;
			var tableRootDataSource = baseTableHandle.Node;

			// Disposing removes any temporary column made for the index set, so everything that
			// runs HighLevelQuery stays inside this block.
			using (var indexSetUtilities = new CxxIndexSetUtilities(cxxSession, baseIndexSet, tableRootDataSource.LowLevelId, tableRootDataSource.Name)) {
				// Each subset gives one inner query: view rows with their row id and derived row
				// index, joined to base rows that pass the index set condition and the subset
				// filter, ordered by base row index.
				for (int i = 0; i < subsetFilters.Count; i++) {
					string currentSubsetName = tmpTableName + i.ToString();
					StringBuilder innerQuery = new StringBuilder();
					innerQuery.Append("SELECT ");
					Utilities.AppendIdentifier(innerQuery, tmpColumnName, currentSubsetName);
					innerQuery.Append(" AS ");
					Utilities.AppendIdentifier(innerQuery, tmpColumnName);
					innerQuery.Append(" FROM (");

						innerQuery.Append("SELECT ");
						Utilities.AppendIdentifier(innerQuery, tmpColumnName, itemName);
						innerQuery.Append(" AS ");
						Utilities.AppendIdentifier(innerQuery, tmpColumnName);
						innerQuery.Append(", ");
						Utilities.AppendIdentifier(innerQuery, rowIndexName2, rowIndexName);
						innerQuery.Append(" AS ");
						Utilities.AppendIdentifier(innerQuery, rowIndexName2);
						innerQuery.Append(" FROM (");

							innerQuery.Append("(SELECT ");
							Utilities.AppendIdentifier(innerQuery, "__RowId__", derivedView.GetName());
							innerQuery.Append(" AS ");
							Utilities.AppendIdentifier(innerQuery, itemName2);
							innerQuery.Append(", ");
							innerQuery.Append("_InternalRowIndex()");
							innerQuery.Append(" AS ");
							Utilities.AppendIdentifier(innerQuery, tmpColumnName);
							innerQuery.Append(" FROM ");
							Utilities.AppendIdentifier(innerQuery, derivedView.GetName());
							// The subset restriction on the view needs both a filter and a name,
							// so the null-input case adds no WHERE clause.
							if (!String.IsNullOrWhiteSpace(subsetFilters[i]) && !String.IsNullOrWhiteSpace(subsetNames[i])) {
								innerQuery.Append(" WHERE ");
								Utilities.AppendIdentifier(innerQuery, "__Subset__", derivedView.GetName());
								innerQuery.Append(" = ");
								innerQuery.Append(ExpressionUtilities.FormatValue(subsetNames[i]));
							}

							innerQuery.Append(") AS ");
							Utilities.AppendIdentifier(innerQuery, itemName);
							innerQuery.Append(" INNER JOIN ");
						innerQuery.Append("(SELECT ");
						innerQuery.Append("_InternalRowIndex() AS ");
						Utilities.AppendIdentifier(innerQuery, rowIndexName2);
						innerQuery.Append(" FROM ");
						Utilities.AppendIdentifier(innerQuery, derivedView.GetRootTable().Name);
						// The condition is "True", "False" or the escaped name of the temporary
						// index column.
						innerQuery.Append(" WHERE ");
							innerQuery.Append(indexSetUtilities.HighLevelQuery); // This is the important part!
						// The filter text is appended unchanged, so it must already be a valid
						// condition on the root table.
						if (!String.IsNullOrWhiteSpace(subsetFilters[i])) {
							innerQuery.Append(" AND ");
							innerQuery.Append(subsetFilters[i]);
						}
						
						innerQuery.Append(") AS ");
						Utilities.AppendIdentifier(innerQuery, rowIndexName);
						innerQuery.Append(" ON ");
						Utilities.AppendIdentifier(innerQuery, itemName2, itemName);
						innerQuery.Append(" <=> ");
						Utilities.AppendIdentifier(innerQuery, rowIndexName2, rowIndexName);

						innerQuery.Append(')');

					innerQuery.Append(" ORDER BY ");
					Utilities.AppendIdentifier(innerQuery, rowIndexName2);
					innerQuery.Append(" ASC");
					innerQuery.Append(") AS ");
					Utilities.AppendIdentifier(innerQuery, currentSubsetName);

					// With three subsets, iteration 0 gives "(q0) AS t0", iteration 1 "((q0) AS t0
					// UNIONALL (q1) AS t1 ON (t0.c, t1.c) AS c ) AS t0", and iteration 2 wraps
					// that again with t2; the alias stays t0 throughout.
					if (!String.IsNullOrWhiteSpace(fullQuery)) {
						fullQuery = Localization.FormatInvariant("({0} UNIONALL ({2}) AS {3} ON ({1}.{4}, {3}.{4}) AS {4} ) AS {1}", fullQuery, qualifiedArgName, innerQuery, ExpressionUtilities.EscapeIdentifier(currentSubsetName), ExpressionUtilities.EscapeIdentifier(tmpColumnName));
					}
					else {
						// A single subset needs no alias, because no union and no outer select
						// follow.
						if (subsetFilters.Count > 1) {
							fullQuery = Localization.FormatInvariant("({0}) AS {1}", innerQuery, qualifiedArgName);
						}
						else {
							fullQuery = innerQuery.ToString();
						}
					}
				}

				var outerQuery = new StringBuilder();

				// The outer select reads the column from alias tmpTableName + "0", the same alias
				// the union ends with.
				if (subsetFilters.Count > 1) {
					outerQuery.Append("SELECT ");
					Utilities.AppendIdentifier(outerQuery, tmpColumnName, tmpTableName + 0.ToString());
					outerQuery.Append(" AS ");
					Utilities.AppendIdentifier(outerQuery, tmpColumnName);
					outerQuery.Append(" FROM ");
				}

				outerQuery.Append(fullQuery);

				var expression = QueryExpressionParsed.Create(outerQuery.ToString());

				var typeCheckContext = CreateTypeCheckContextIncludingRelatedTables(derivedView.Context.GetService<DataManager>(), derivedView);
				typeCheckContext.HorribleHackForFreeColumnsDoNotUse(expression);
				// The expression is type-checked against the root table name, with related tables
				// included so the view and root table names resolve.
				var typechecked = expression.CreateTypecheckedExpression(typeCheckContext, tableRootDataSource.Name);

				// Sized to the view's row count because the query returns derived row indexes.
				var indexSetBuilder = new IndexSetBuilder(derivedView.GetRowCount());

				var metadataBuilder = new MetadataBuilder(derivedView.Context.GetService<IDataPropertyRegistry>());
				// Metadata covers the view, its root table and that table's group, matching the
				// names the query refers to.
				metadataBuilder.Add(derivedView);

				metadataBuilder.Add(derivedView.GetRootTable(), true);

				metadataBuilder.Add(derivedView.GetRootTable().TableGroup);
				metadataBuilder.HorribleHackForFreeColumnsDoNotUse(expression);

				using (CxxQueryExecutor queryExecutor = CxxQueryExecutorUtilities.Create(typechecked, derivedView, metadataBuilder.Build())) {
					CxxReader reader = queryExecutor.Reader;
					// Results arrive in chunks: each pass runs Execute, then reads every available
					// value from column 0, the single selected column, and advances past them.
					// Finished ends the loop, Cancelled throws ProgressCanceledException, and
					// Failure logs the query and throws with the executor's error codes.
					while (true) {
						CxxQueryExecutionStatus status = queryExecutor.Execute();
						if (status == CxxQueryExecutionStatus.Finished) {
							break;
						}

						if (status == CxxQueryExecutionStatus.Cancelled) {
							throw new ProgressCanceledException();
						}

						if (status == CxxQueryExecutionStatus.Failure) {
							Logger.ErrorFormat("Failed to execute query: {0}", typechecked.TypecheckedSyntaxTree.Parsed);
							throw new QueryExecutionException("Failed to execute query: " + queryExecutor.ErrorCodes);
						}

						ulong available = reader.Available;
						var x = new int[available];
						var isValid = new bool[available];
						reader.ReadInt(0, x, isValid, available);
						indexSetBuilder.AddIndexes(x);
						reader.Advance(available);
					}
				}

				return indexSetBuilder.Build();
			}
		}

		/// <summary>
		/// Builds query text pairing each view row's expression value with its base row index,
		/// ordered by that index; only the first subset filter is used and nothing is executed
		/// here.
		/// </summary>
		public override string GetQueryForKMeans(ColumnExpressionParsed expression) {
			if (baseTableHandle.Node == null) { throw ExceptionHelper.InvalidOperation("Base table queries are not supported for non data table based views."); }
			var derivedView = viewHandle.Node;
			var columnName = Guid.NewGuid().ToString();
			var rowIndexName = Guid.NewGuid().ToString();
			var tmpTableName = Guid.NewGuid().ToString();

			var tmpTableName2 = Guid.NewGuid().ToString();
			var tmpColumnName = Guid.NewGuid().ToString();
			var tmpColumnName2 = Guid.NewGuid().ToString();

			var outerQuery = new StringBuilder();
			outerQuery.Append("SELECT ");
			Utilities.AppendIdentifier(outerQuery, tmpColumnName2, tmpColumnName);
			outerQuery.Append(", ");
			Utilities.AppendIdentifier(outerQuery, tmpTableName2, tmpColumnName);
			outerQuery.Append(" FROM (");
				outerQuery.Append("SELECT ");
				Utilities.AppendIdentifier(outerQuery, tmpColumnName2, columnName);
				outerQuery.Append(" AS ");
				Utilities.AppendIdentifier(outerQuery, tmpColumnName2);
				outerQuery.Append(", ");
				Utilities.AppendIdentifier(outerQuery, tmpTableName2, tmpTableName);
				outerQuery.Append(" AS ");
				Utilities.AppendIdentifier(outerQuery, tmpTableName2);
				outerQuery.Append(" FROM (");
					outerQuery.Append("(SELECT ");
					Utilities.AppendIdentifier(outerQuery, "__RowId__", derivedView.GetName());
					outerQuery.Append(" AS ");
					Utilities.AppendIdentifier(outerQuery, rowIndexName);
					outerQuery.Append(", ");
					// Names in the expression are qualified with the view name so they resolve
					// inside the nested select.
					expression = expression.QualifyNames(derivedView.GetName());
					outerQuery.Append(expression.Expression);
					outerQuery.Append(" AS ");
					Utilities.AppendIdentifier(outerQuery, tmpColumnName2);
					outerQuery.Append(" FROM ");
					Utilities.AppendIdentifier(outerQuery, derivedView.GetName());
					// With more than one unpivot category only rows whose unpivot id equals the
					// first category are kept.
					if (unpivotCategories.Count > 1) {
						outerQuery.Append(" WHERE ");
						Utilities.AppendIdentifier(outerQuery, "__UnpivotId__", derivedView.GetName());
						outerQuery.Append(" = ");
						outerQuery.Append(ExpressionUtilities.EscapeStringLiteral(unpivotCategories[0]));
					}
					outerQuery.Append(") AS ");
					Utilities.AppendIdentifier(outerQuery, columnName);
					// The outer join keeps view rows even when the subset filter removes their
					// base row, leaving the row index side empty for them.
					outerQuery.Append(" LEFT OUTER JOIN ");
				outerQuery.Append("(SELECT ");
				outerQuery.Append("_InternalRowIndex() AS ");
				Utilities.AppendIdentifier(outerQuery, tmpTableName2);
				outerQuery.Append(" FROM ");
				Utilities.AppendIdentifier(outerQuery, derivedView.GetRootTable().Name);
				if (!string.IsNullOrWhiteSpace(subsetFilters[0])) {
					outerQuery.Append(" WHERE ");
					outerQuery.Append(subsetFilters[0]);
				}

				outerQuery.Append(") AS ");
				Utilities.AppendIdentifier(outerQuery, tmpTableName);
				outerQuery.Append(" ON ");
				Utilities.AppendIdentifier(outerQuery, rowIndexName, columnName);
				outerQuery.Append(" <=> ");
				Utilities.AppendIdentifier(outerQuery, tmpTableName2, tmpTableName);
				outerQuery.Append(')');
			outerQuery.Append(" ORDER BY ");
			Utilities.AppendIdentifier(outerQuery, tmpTableName2);
			outerQuery.Append(" ASC");
			outerQuery.Append(") AS ");
			Utilities.AppendIdentifier(outerQuery, tmpColumnName);
			return outerQuery.ToString();
		}
	}
}
