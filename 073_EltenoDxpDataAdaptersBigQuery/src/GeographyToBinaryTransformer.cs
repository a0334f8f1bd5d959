/*
 * Rewrites a query so that geography-valued select columns are returned as binary through
 * ST_ASBINARY, keeping their aliases. Detection runs on an aggressively unnested copy of the
 * query, while the wrapped expression comes from the original column.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.BigQuery.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	internal class GeographyToBinaryTransformer
	{
		public static SqlQuery Transform(SqlQuery query)
		{
			var resultColumns = new List<SqlColumnReference>();
			// Original and unnested columns are paired by position; Zip stops at the shorter list.
			foreach (var (original, unnested) in query.SelectClause.Columns.Zip(UnnestSqlQueryTransformation.UnnestAggressive(query).SelectClause.Columns, (original, unnested) => (Original: original, Unnested: unnested)))
			{
				SqlColumnReference resultColumn = original;
				if (IsGeography(unnested.Expression))
				{
					SqlFunctionCall functionCall = SqlQueryFactory.CreateFunctionCall("ST_ASBINARY", new SqlExpression[] { original.Expression }, DataValueType.Binary);
					resultColumn = SqlQueryFactory.CreateAliasColumnReference(functionCall, original.Alias);
				}
				resultColumns.Add(resultColumn);
			}
			// Only the select list changes; DISTINCT, TOP, all other clauses and the parameters
			// are reused as given.
			return SqlQueryFactory.CreateQuery(SqlQueryFactory.CreateSelectClause(resultColumns, query.SelectClause.Distinct, query.SelectClause.TopClause), query.FromClause, query.WhereClause, query.GroupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
		}

		/// <summary>
		/// Geography means a column marked as geography, a function returning geography, or a
		/// subquery whose single column is an aggregate returning geography.
		/// </summary>
		private static bool IsGeography(SqlExpression expression)
		{
			switch (expression)
			{
				case SqlColumnName columnName when columnName.IsGeographyColumn():
				case SqlFunctionCall function when BigQueryCapabilities.CheckFunctionReturnsGeography(function.Name):
				case SqlSubquery subquery when IsAggregateFunctionInSubQuery(subquery):
					return true;
				default:
					return false;
			}
		}

		private static bool IsAggregateFunctionInSubQuery(SqlSubquery subQuery)
		{
			if (subQuery.Query.SelectClause.Columns.Count == 1 && subQuery.Query.SelectClause.Columns[0].Expression is SqlSetFunctionCall setFunction)
			{
				return BigQueryCapabilities.CheckFunctionReturnsGeography(setFunction.Name);
			}
			return false;
		}
	}

}
