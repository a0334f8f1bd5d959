/*
 * Rewrites a select that reads from the main table view so that its source becomes a chain of
 * nested sub-selects. The chain carries each hierarchy's level values and joins in each hierarchy
 * table's index. Replace builds the layers from the inside out: a core select of every needed
 * column plus a row index, then a layer adding the first hierarchy's levels. After that, each
 * hierarchy gets a join on those levels, followed by a layer computing the next hierarchy's
 * levels. A final select orders by the row index. PropagateSelectColumns carries the aliased
 * columns from one layer to the next, and each layer is wrapped as a subquery named after the main
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	[DoNotUseOutsideAssembly]
	internal sealed class RewriteOverExpressionsVisitor : ParsedCreator
	{
		/// <summary>
		/// Order matters: the first entry's level columns are added before any join, and the joins
		/// follow the list order.
		/// </summary>
		readonly List<HierarchyInformation> sortedHierarchies;
		readonly string mainTableName;

		/// <summary>
		/// The same instance is handed to every creator from GetNewCreator, and Replace marks it
		/// applicable whenever it rewrites a statement.
		/// </summary>
		readonly InsertAxisHierarchyMarkerVisitor hierarchyMarkerVisitor;
		/// <summary>
		/// A plain column reference in the select list with this name is left out of the required
		/// columns; null or empty disables the exclusion.
		/// </summary>
		readonly string hierarchyIndicesMarker;

		public RewriteOverExpressionsVisitor(
			List<HierarchyInformation> sortedHierarchies,
			string mainTableName,
			InsertAxisHierarchyMarkerVisitor hierarchyMarkerVisitor,
			string hierarchyIndicesMarker)
		{
			this.sortedHierarchies = sortedHierarchies;
			this.mainTableName = mainTableName;
			this.hierarchyMarkerVisitor = hierarchyMarkerVisitor;
			this.hierarchyIndicesMarker = hierarchyIndicesMarker;
		}

		public override ParsedCreator GetNewCreator() {
			return new RewriteOverExpressionsVisitor(
				sortedHierarchies,
				mainTableName,
				hierarchyMarkerVisitor,
				hierarchyIndicesMarker);
		}

		protected override ParsedSqlAst Replace(ParsedSelectStatement selectStatement) {
			// Only statements reading directly from the view of the main table are rewritten; any
			// other source kind comes back unchanged.
			if (!(selectStatement.FromClause.SourceTables is ParsedViewObject objectRef) || (objectRef.MainTableName != mainTableName))
				return selectStatement;

			// With no hierarchies there is nothing to join, and the marker visitor is left
			// untouched.
			if (sortedHierarchies.Count == 0)
				return selectStatement;

			hierarchyMarkerVisitor.Applicable = true;

			ParsedSelectStatement basicTable = selectStatement;

			// A set, so a column named both in the select list and in a level expression is
			// selected only once in the core select.
			Set<QualifiedName> requiredStarting = new Set<QualifiedName>();

			foreach (ParsedSelectItem column in selectStatement.SelectClause.Columns) {
				ColumnExpressionParsed parsedColumn = new ColumnExpressionParsed(column).QualifyNames(mainTableName);

				if (string.IsNullOrEmpty(hierarchyIndicesMarker)) {
					requiredStarting.AddRange(parsedColumn.GetQualifiedColumnNames(false));
				} else {
					if (!(column is ParsedColumnObject columnObject) || (columnObject.QualifiedColumnName.Name != hierarchyIndicesMarker))
						requiredStarting.AddRange(parsedColumn.GetQualifiedColumnNames(false));
				}
			}

			// Level expressions are evaluated in outer layers, so every column they read must
			// already be present in the core select.
			foreach (HierarchyInformation hierarchy in sortedHierarchies) {
				foreach (ColumnExpressionParsed expression in hierarchy.Expression.LevelExpressions) {
					requiredStarting.AddRange(expression.QualifyNames(mainTableName).ColumnNamesQualified);
				}
			}


			ImmutableListBuilder<ParsedSelectItem> lastSelect = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());

			foreach (QualifiedName name in requiredStarting) {
				// These names are not selected from the source; a constant string column is
				// emitted under the same alias instead, so outer layers can still reference them.
				if (name.Name.Equals("__UnpivotId__", StringComparison.OrdinalIgnoreCase) ||
				    name.Name.Equals("__Subset__", StringComparison.OrdinalIgnoreCase)) {
					// we cannot select these directly  like __UnpivotId__ as __UnpivotId__
					ParsedSelectItem configuration = ParsedSelectItem.Constant("__Dummy__", DataType.String);
					ColumnExpressionParsed configurationExpression = new ColumnExpressionParsed(configuration);
					lastSelect.Add(configurationExpression.WithAlias(name.Name).SyntaxTree);
				} else {
					lastSelect.Add(ParsedSelectItem.Column(name, name.Name));
				}
			}

			// A fresh GUID is used as the alias so that the captured row index does not coincide
			// with a selected column name; the final select sorts on it.
			string internalRowIndexId = Guid.NewGuid().ToString();
			lastSelect.Add(new ColumnExpressionParsed(ParsedSelectItem.InternalRowIndex).WithAlias(internalRowIndexId).SyntaxTree);

			ParsedSelectStatement preHierarchyCoreSelect = ParsedSelectStatement.SelectNotAggregated(lastSelect.Build()).From(selectStatement.FromClause);

			// propagate the columns selected so far
			lastSelect = PropagateSelectColumns(preHierarchyCoreSelect.SelectClause.Columns);

			// The first hierarchy's levels get their own layer before the loop; each later
			// hierarchy's levels are computed at the end of the preceding iteration.
			HierarchyInformation mainHierarchy = sortedHierarchies[0];

			// This prefix must match the one recomputed in the join loop, because the join
			// condition refers to these aliases by name.
			string axisPrefix = mainHierarchy.HierarchyNameInExpression.HasTableName ? "__OVER_HIERARCHY_" : "__OVER_AXIS_";

			for (int i = 0; i < mainHierarchy.Expression.LevelExpressions.Count; i++) {
				ColumnExpressionParsed parsedColumn = mainHierarchy.Expression.LevelExpressions[i].QualifyNames(mainTableName).WithAlias(axisPrefix + PlotDataModelNames.GetAxisLevelColumnName(mainHierarchy.HierarchyNameInExpression.Name, i));
				lastSelect.Add(parsedColumn.SyntaxTree);
			}

			// Wrapping the core under the main table name lets PropagateSelectColumns and the
			// qualified level expressions refer to its columns as mainTableName.column.
			ParsedSelectStatement mainHierarchySelect = ParsedSelectStatement.SelectNotAggregated(lastSelect.Build()).From(preHierarchyCoreSelect.AsSubQuery(mainTableName));

			for (int i = 0; i < sortedHierarchies.Count; i++) {
				// propagate the columns selected so far
				lastSelect = PropagateSelectColumns(mainHierarchySelect.SelectClause.Columns);

				// join the current hierarchy
				HierarchyInformation currentHierarchy = sortedHierarchies[i];

				string hierarchyPrefix = currentHierarchy.HierarchyNameInExpression.HasTableName ? "__OVER_HIERARCHY_" : "__OVER_AXIS_";

				// add the hierarchy aliases and also modify the join expression to use <=>
				System.Text.StringBuilder hierarchyExpression = new System.Text.StringBuilder();

				// mod is empty before the first pair and " AND " afterwards. For two levels, the
				// condition reads A0 <=> Level0 AND A1 <=> Level1, where A0 and A1 are the escaped
				// level aliases and Level0 and Level1 are qualified by the hierarchy table.
				string mod = string.Empty;

				bool first = true;
				for (int j = 0; j < currentHierarchy.Expression.LevelExpressions.Count; j++) {

					hierarchyExpression.Append(mod);

					if (first) {
						mod = " AND ";
						first = false;
					}

					hierarchyExpression.Append(ExpressionUtilities.EscapeQualifiedName(hierarchyPrefix + PlotDataModelNames.GetAxisLevelColumnName( currentHierarchy.HierarchyNameInExpression.Name, j)
						, mainTableName));
					hierarchyExpression.Append(" <=> ");
					hierarchyExpression.Append(ExpressionUtilities.EscapeQualifiedName("Level" + j.ToString(), currentHierarchy.HierarchyTableName));
				}

				// The condition is built as text and then reparsed with an empty preprocessor
				// context.
				ColumnExpressionParsed hierarchyExpressionParsed = ColumnExpressionParsed.Create(hierarchyExpression.ToString(), PreprocessorContext.Empty);

				// Only the hierarchy table's Index column is added here, under the prefixed axis
				// index name; the level columns arrive through propagation.
				lastSelect.Add(ParsedSelectItem.Column(new QualifiedName("Index", currentHierarchy.HierarchyTableName), hierarchyPrefix + PlotDataModelNames.GetAxisIndexColumnName(currentHierarchy.HierarchyNameInExpression.Name)));

				ParsedJoinDefinition parsedJoinDefinition = mainHierarchySelect.AsSubQuery(mainTableName).LeftSingleMatchJoin(currentHierarchy.HierarchyTableName, hierarchyExpressionParsed.SyntaxTree);

				// select the right things from that and join
				mainHierarchySelect = ParsedSelectStatement.SelectNotAggregated(lastSelect.Build()).From(parsedJoinDefinition);

				// The last hierarchy has no follower, so no further level layer is added after its
				// join.
				if (i < sortedHierarchies.Count - 1) {
					// propagate the columns selected so far
					lastSelect = PropagateSelectColumns(mainHierarchySelect.SelectClause.Columns);

					// add the columns to the selection
					HierarchyInformation nextHierarchy = sortedHierarchies[i + 1];

					string nextHierarchyPrefix = nextHierarchy.HierarchyNameInExpression.HasTableName ? "__OVER_HIERARCHY_" : "__OVER_AXIS_";

					for (int j = 0; j < nextHierarchy.Expression.LevelExpressions.Count; j++) {
						ColumnExpressionParsed parsedColumn = nextHierarchy.Expression.LevelExpressions[j].QualifyNames(mainTableName).WithAlias(nextHierarchyPrefix + PlotDataModelNames.GetAxisLevelColumnName( nextHierarchy.HierarchyNameInExpression.Name, j));
						lastSelect.Add(parsedColumn.SyntaxTree);
					}

					// select the level columns of the next hierarchy
					mainHierarchySelect = ParsedSelectStatement.SelectNotAggregated(lastSelect.Build()).From(mainHierarchySelect.AsSubQuery(mainTableName));
				}
			}

			// propagate the columns selected so far
			lastSelect = PropagateSelectColumns(mainHierarchySelect.SelectClause.Columns);

			// final sorting select
			ParsedSubQuery sortedQuery = ParsedSelectStatement.SelectNotAggregated(lastSelect.Build()).
				From(mainHierarchySelect.
				AsSubQuery(mainTableName)).
				OrderBy(new QualifiedName(internalRowIndexId), SortOrder.Ascending).
				AsSubQuery(mainTableName);

			// The original select list, WHERE, GROUP BY, ORDER BY and unpivot expressions are
			// kept. Only the source is swapped for the sorted chain, which still exposes each
			// required column under its own name.
			return new ParsedSelectStatement(basicTable.SelectClause,
				new ParsedFromClause(sortedQuery, basicTable.FromClause.UnpivotExpressions),
				basicTable.WhereClause, basicTable.GroupByClause, basicTable.OrderByClause);
		}

		/// <summary>
		/// Re-selects each column of a layer by its alias, qualified with the main table name, and
		/// keeps the alias. Reading item.Alias.Name relies on every layer built in Replace aliasing
		/// all of its items.
		/// </summary>
		ImmutableListBuilder<ParsedSelectItem> PropagateSelectColumns(IEnumerable<ParsedSelectItem> oldColumns) {
			ImmutableListBuilder<ParsedSelectItem> lastSelect = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());

			foreach (ParsedSelectItem item in oldColumns) {
				lastSelect.Add(ParsedSelectItem.Column(new QualifiedName(item.Alias.Name, mainTableName), item.Alias));
			}

			return lastSelect;
		}
	}
}
