using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	/// <summary>
	/// Used to transform group by clause to select distinct clause (when possible) to improve performance
	/// of group by queries.
	/// </summary>
	[DataAccessApi]
	public sealed class SelectDistinctTransformation : CopyVisitor
	{
		/// <summary>
		/// Transforms a SqlQuery into another query that will return potentially better performing
		/// results.
		/// </summary>
		/// <param name="input"> The query to transform.</param>
		/// <returns> The new query. </returns>
		public SqlQuery Transform(SqlQuery input)
		{
			Visit(input);
			return (SqlQuery)Result;
		}

		/// <summary>
		/// Visits a sql query.
		/// </summary>
		/// <param name="query"> The query to visit. </param>
		public override void Visit(SqlQuery query)
		{
			// Queries that are already DISTINCT, or that have no GROUP BY, are copied without any
			// change.
			if (query.GroupByClause == null || query.SelectClause.Distinct)
			{
				base.Visit(query);
				return;
			}

			var groupByColumns = new SortedSet<string>();

			// We can use the simple select distinct approach
			// when grouping by plain columns or column aliases
			// and the select clause only selects plain columns or column aliases
			// that are grouped by.
			// i.e.
			// GROUP BY A, Alias
			// SELECT A, X as Alias
			// becomes SELECT DISTINCT A, X as Alias
			foreach (var columnRef in query.GroupByClause.Columns)
			{
				SqlColumnName columnName;
				if (TryGetColumnName(columnRef, out columnName))
				{
					// Both the alias and the underlying column name are recorded, so the SELECT
					// side can match either one.
					if (!string.IsNullOrEmpty(columnRef.Alias))
					{
						groupByColumns.Add(columnRef.Alias);
					}
					groupByColumns.Add(columnName.ColumnName);
				}
				else
				{
					base.Visit(query);
					return;
				}
			}

			// The name is misleading: true here means every selected column is a plain grouped
			// column, and that is the case that allows the rewrite.
			bool containsNonGroupingAggregate = true;
			foreach (var columnRef in query.SelectClause.Columns)
			{
				SqlColumnName columnName;
				if (TryGetColumnName(columnRef, out columnName))
				{
					if (groupByColumns.Contains(columnRef.Alias) || groupByColumns.Contains(columnName.ColumnName))
					{
						continue;
					}
					containsNonGroupingAggregate = false;
					break;
				}
				// Any selected expression that is not a plain column, such as an aggregate, blocks
				// the rewrite.
				containsNonGroupingAggregate = false;
				break;
			}

			// all columns in the select clause are also group by columns
			if (containsNonGroupingAggregate && query.HavingClause == null)
			{
				// GROUP BY is dropped and DISTINCT is set, while all other clauses are reused as
				// they are.
				var result = SqlQueryFactory.CreateQuery(
					SqlQueryFactory.CreateSelectClause(query.SelectClause.Columns, true, query.SelectClause.TopClause),
					query.FromClause,
					query.WhereClause,
					null,
					query.HavingClause,
					query.OrderByClause,
					query.Parameters);
				Stack.Push(result);
			}
			else
			{
				base.Visit(query);
			}
		}

		private static bool TryGetColumnName(SqlColumnReference columnRef, out SqlColumnName columnName)
		{
			columnName = columnRef.Expression as SqlColumnName;
			return (columnName != null);
		}
	}
}
