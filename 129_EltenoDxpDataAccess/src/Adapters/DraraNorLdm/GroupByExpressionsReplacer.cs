/*
 * Rewrites a grouped query so that each grouping expression that is not a plain column gets an
 * alias. Select items with the same formatted text then refer to that alias as a column of the
 * FROM table. Grouping expressions are compared by their formatted SQL text, ignoring case, and
 * duplicates are dropped from the new GROUP BY. Queries without a GROUP BY are returned unchanged;
 * all other clauses are carried over.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	[DoNotUseOutsideAssembly]
	internal static class GroupByExpressionsReplacer
	{
		private const string AliasFormat = "GroupingExpression_{0}";

		public static SqlQuery Execute(SqlQuery query)
		{
			if (query.GroupByClause == null)
			{
				return query;
			}

			var fromTable = query.FromClause.TableReference as SqlTableNameReference;
			// Select items are requalified with the table alias, or with the table name when no
			// alias is set, so a FROM over anything but a plain table name fails validation.
			Robustness.Validate(fromTable != null, "The query must select from a table name reference.");

			string tableAliasOrName = string.IsNullOrWhiteSpace(fromTable.Alias) ? fromTable.TableName.Name : fromTable.Alias;
			var columnExpressions = new Dictionary<string, SqlColumnReference>(StringComparer.OrdinalIgnoreCase);

			var modifiedGroupByColumns = new List<SqlColumnReference>();
			int aliasNumber = 1;
			foreach (SqlColumnReference column in query.GroupByClause.Columns)
			{
				SqlColumnReference modifiedColumn = column;
				if (!(column.Expression is SqlColumnName))
				{
					string format = Format(column.Expression);
					if (columnExpressions.ContainsKey(format))
					{
						continue;
					}

					string alias = column.Alias;
					if (string.IsNullOrWhiteSpace(alias))
					{
						// Unaliased expressions are numbered by first appearance, so the first two
						// become GroupingExpression_1 and GroupingExpression_2; expressions that
						// have aliases do not use up a number.
						alias = Localization.FormatInvariant(AliasFormat, aliasNumber++);
					}

					modifiedColumn = SqlQueryFactory.CreateAliasColumnReference(column.Expression, alias);
					columnExpressions[format] = modifiedColumn;
				}

				modifiedGroupByColumns.Add(modifiedColumn);
			}

			var selectedColumns = new List<SqlColumnReference>();
			foreach (SqlColumnReference column in query.SelectClause.Columns)
			{
				SqlColumnReference modifiedColumn = column;
				// For example, SELECT a+b AS s FROM T GROUP BY a+b becomes a select of
				// T.GroupingExpression_1 AS s.
				if (columnExpressions.TryGetValue(Format(column.Expression), out SqlColumnReference matchingColumnExpression))
				{
					SqlColumnName qualifiedName = SqlQueryFactory.CreateQualifiedColumnName(tableAliasOrName, matchingColumnExpression.Alias, matchingColumnExpression.Expression.ExpectedType);
					modifiedColumn = SqlQueryFactory.CreateAliasColumnReference(qualifiedName, column.Alias);
				}

				selectedColumns.Add(modifiedColumn);
			}

			var selectClause = SqlQueryFactory.CreateSelectClause(selectedColumns, query.SelectClause.Distinct, query.SelectClause.TopClause);
			var groupByClause = SqlQueryFactory.CreateGroupByClause(modifiedGroupByColumns);
			return SqlQueryFactory.CreateQuery(selectClause, query.FromClause, query.WhereClause, groupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
		}

		private static string Format(SqlExpression expression)
		{
			var formatter = new SqlQueryFormatter();
			return formatter.DoFormat(expression);
		}
	}
}
