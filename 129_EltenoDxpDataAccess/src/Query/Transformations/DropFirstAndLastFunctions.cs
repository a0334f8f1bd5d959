using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Transformations
{
    /// <summary>
    /// Class for transforming FIRST and LAST function calls into something more suitable
    /// for OLAP databases that do not support these types of functions.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal static class DropFirstAndLastFunctions {

        /// <summary>
        /// Transforms out FIRST and LAST functions in a query, if the OLAP DB does not support it,
        /// using GROUP BY only.
        /// </summary>
        /// <param name="sqlQuery">The query to potentially transform</param>
        /// <returns>The potentially transformed query</returns>
		internal static SqlQuery TryTransform(SqlQuery sqlQuery) {

			// Without GROUP BY columns nothing can prove a FIRST or LAST redundant, so the query
			// is returned unchanged, and an empty list is treated like no clause at all.
			if (sqlQuery.GroupByClause == null || sqlQuery.GroupByClause.Columns.Count == 0) {
				return sqlQuery;
			}

			// If a first or last occurs as a select with an expression that is the same as a group by
			// it is safe to not execute this aggregate at all.
			// 
			// If it the column in the group by does not occur, we must execute the aggregate or suffer the consequence
			SortedSet<string>	groupByColumns = null;

			// Here we store all columns except first/ last function calls, or those that are going to be removed
			var columns = new List<SqlColumnReference>(sqlQuery.SelectClause.Columns.Count);
			var didTransform = false;

			foreach (var column in sqlQuery.SelectClause.Columns) {
				var setFunctionCall = column.Expression as SqlSetFunctionCall;
				// For our first check we only care about set functions that are FIRST or LAST
				if (setFunctionCall != null) {
					var name = setFunctionCall.Name.ToUpperInvariant();
					
					if (name == "FIRST" || name == "LAST") {
						// The GROUP BY strings are built lazily, only once the first FIRST or LAST
						// is seen, and then reused for every later column.
						if (groupByColumns == null) {
							groupByColumns = GroupByColumnsAsStrings(sqlQuery.GroupByClause.Columns);
						}

						// Matching is by formatted SQL text, so FIRST(a) matches GROUP BY a only
						// if both format identically; differently written but equal expressions
						// are kept as aggregates.
						var setArgument = new SqlQueryFormatter().DoFormat(setFunctionCall.Parameter);

						if (groupByColumns.Contains(setArgument)) {
							didTransform = true;
							
							// Within a group the grouped expression has a single value, so FIRST
							// and LAST of it equal the expression itself. The alias is kept so the
							// output column name does not change.
							columns.Add(SqlQueryFactory.CreateAliasColumnReference(setFunctionCall.Parameter, column.Alias));
							continue;
						}
					}
				}
				
				// if the query is not a FIRST(<column>) or LAST(<column>) we should keep it and not transform it
				columns.Add(column);
			}

			// If nothing changed, the original query object is returned as is; otherwise only the
			// select clause is replaced and all other clauses are reused.
			if (didTransform) {
				// gogo fresh new select clause
				return SqlQueryFactory.CreateQuery(SqlQueryFactory.CreateSelectClause(columns, sqlQuery.SelectClause.Distinct, sqlQuery.SelectClause.TopClause), 
					sqlQuery.FromClause, sqlQuery.WhereClause, sqlQuery.GroupByClause, sqlQuery.HavingClause, 
					sqlQuery.OrderByClause, sqlQuery.Parameters);
			}

            return sqlQuery;
		}

		private static SortedSet<string> GroupByColumnsAsStrings(IEnumerable<SqlColumnReference> groupByColumns) {
			var stringGroupBy = new SortedSet<string>();

			foreach (var groupByColumn in groupByColumns) {
				// A set, so duplicate GROUP BY expressions collapse; only membership is used, not
				// the sorted order.
				stringGroupBy.Add(new SqlQueryFormatter().DoFormat(groupByColumn.Expression));
			}

            return stringGroupBy;
		}
	}
}
