namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Limits names of columns, aliases, and table aliases to a certain size
	/// or less as some databases (Oracle) have quite small limits.
	/// </summary>
	[DataAccessApi]
	public sealed class LimitIdentifierNameLengths : CopyVisitor
	{
		private readonly int identifierMaxLength;

		// the counter is unseeded, so that data connections opened at about the same
		// time will use the same aliases and column names and CachePolicy can be applied
		private uint identifierCounter;

		// maps the short generated identifiers to the long identifiers that aren't supported
		private readonly Dictionary<string, string> columnIdentifierMap = new Dictionary<string, string>();

		// inverse map of the above dictionary so we can use short identifiers on all levels which
		// will increase the amount of query results that can be reused
		private readonly Dictionary<string, string> inverseColumnIdentifierMap = new Dictionary<string, string>();

		// maps Table aliases to mapped names
		private readonly Dictionary<string, string> tableAliasMap = new Dictionary<string, string>();

		/// <summary>
		/// Only Transform creates instances, so the maps and the counter live for exactly one query
		/// tree.
		/// </summary>
		private LimitIdentifierNameLengths(int identifierMaxLength)
		{
			this.identifierMaxLength = identifierMaxLength;
		}

		/// <summary>
		/// Transforms <paramref name="sqlQuery"/> by replacing long identifiers with shorter ones.
		/// </summary>
		/// <param name="sqlQuery">the <see cref="SqlQuery"/> to transform</param>
		/// <param name="identifierMaxLength">the max allowed length for identifiers</param>
		/// <param name="columnIdentifierMap">out parameter to be populated by a map
		/// (short generated name to long identifier)</param>
		/// <returns>the transformed <see cref="SqlQuery"/></returns>
		public static SqlQuery Transform(SqlQuery sqlQuery, int identifierMaxLength, out IDictionary<string, string> columnIdentifierMap)
		{
			var transformer = new LimitIdentifierNameLengths(identifierMaxLength);
			sqlQuery.Accept(transformer);
			var result = (SqlQuery) transformer.Result;
			// The map handed out is a copy, so later changes to the caller's dictionary do not
			// affect this visitor and the reverse.
			columnIdentifierMap = new Dictionary<string, string>(transformer.columnIdentifierMap);
			return result;
		}

		/// <inheritdoc />
		public override void Visit(SqlQuery query)
		{
			SqlSelectClause selectClause;
			SqlFromClause fromClause;

			// The FROM clause is visited before SELECT so table aliases are in tableAliasMap
			// before any column name that refers to them is rewritten.
			if (query.FromClause != null)
			{
				query.FromClause.Accept(this);
				fromClause = (SqlFromClause) Stack.Pop();
			}
			else
			{
				fromClause = null;
			}

			// SELECT is visited before WHERE, GROUP BY, HAVING and ORDER BY, so its aliases are
			// mapped before those clauses look them up in the inverse map.
			if (query.SelectClause != null)
			{
				query.SelectClause.Accept(this);
				selectClause = (SqlSelectClause) Stack.Pop();
			}
			else
			{
				selectClause = null;
			}

			SqlWhereClause whereClause;
			if (query.WhereClause != null)
			{
				query.WhereClause.Accept(this);
				whereClause = (SqlWhereClause) Stack.Pop();
			}
			else
			{
				whereClause = null;
			}

			SqlGroupByClause groupByClause;
			if (query.GroupByClause != null)
			{
				query.GroupByClause.Accept(this);
				groupByClause = (SqlGroupByClause) Stack.Pop();
			}
			else
			{
				groupByClause = null;
			}

			SqlHavingClause havingClause;
			if (query.HavingClause != null)
			{
				query.HavingClause.Accept(this);
				havingClause = (SqlHavingClause) Stack.Pop();
			}
			else
			{
				havingClause = null;
			}

			SqlOrderByClause orderByClause;
			if (query.OrderByClause != null)
			{
				query.OrderByClause.Accept(this);
				orderByClause = (SqlOrderByClause) Stack.Pop();
			}
			else
			{
				orderByClause = null;
			}

			Stack.Push(SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupByClause,
				havingClause, orderByClause, query.Parameters));
		}

		/// <inheritdoc />
		public override void Visit(SqlColumnName columnName)
		{
			string tableName = columnName.TableName;
			string mappedAlias;
			// Table names that were never registered as aliases are kept as they are, so base
			// table names are never shortened here.
			if (tableAliasMap.TryGetValue(tableName, out mappedAlias))
			{
				tableName = mappedAlias;
			}

			string columnIdentifier = columnName.ColumnName;

			string mappedIdentifier;
			// Plain column names are only replaced when an alias of the same text was already
			// mapped; this lookup never creates a new mapping.
			if (inverseColumnIdentifierMap.TryGetValue(columnName.ColumnName, out mappedIdentifier))
			{
				columnIdentifier = mappedIdentifier;
			}

			Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(tableName, columnIdentifier, columnName.ExpectedType,
				columnName.Metadata));
		}

		/// <inheritdoc />
		public override void Visit(SqlColumnReference columnReference)
		{
			columnReference.Expression.Accept(this);
			SqlExpression result = (SqlExpression) Stack.Pop();
			Stack.Push(SqlQueryFactory.CreateAliasColumnReference(result, MapColumnIdentifier(columnReference.Alias)));
		}

		/// <inheritdoc />
		public override void Visit(SqlTableName tableName)
		{
			string name = tableName.Name;
			string mappedAlias;
			if (tableAliasMap.TryGetValue(tableName.Name, out mappedAlias))
			{
				name = mappedAlias;
			}

			Stack.Push(SqlQueryFactory.CreateTableName(name));
		}

		/// <inheritdoc />
		public override void Visit(SqlTableNameReference tableNameReference)
		{
			SqlTableName tableName = tableNameReference.TableName != null
				? SqlQueryFactory.CreateTableName(tableNameReference.TableName.Name)
				: null;
			Stack.Push(SqlQueryFactory.CreateTableNameReference(tableName, MapTableAlias(tableNameReference.Alias)));
		}

		/// <inheritdoc />
		public override void Visit(SqlSubqueryTableReference subqueryTableReference)
		{
			SqlTableReference result;
			if (subqueryTableReference.Subquery != null)
			{
				subqueryTableReference.Subquery.Accept(this);
				result = (SqlTableReference) Stack.Pop();
			}
			else
			{
				result = null;
			}

			Stack.Push(SqlQueryFactory.CreateSubqueryTableReference(result, MapTableAlias(subqueryTableReference.Alias)));
		}

		/// <inheritdoc />
		public override void Visit(SqlUnpivotExpression unpivotExpression)
		{
			SqlTableReference inputTable;
			if (unpivotExpression.InputTable != null)
			{
				unpivotExpression.InputTable.Accept(this);
				inputTable = (SqlTableReference) Stack.Pop();
			}
			else
			{
				inputTable = null;
			}

			SqlColumnName valueColumn;
			if (unpivotExpression.ValueColumn != null)
			{
				unpivotExpression.ValueColumn.Accept(this);
				valueColumn = (SqlColumnName) Stack.Pop();
			}
			else
			{
				valueColumn = null;
			}

			SqlColumnName pivotColumn;
			if (unpivotExpression.PivotColumn != null)
			{
				unpivotExpression.PivotColumn.Accept(this);
				pivotColumn = (SqlColumnName) Stack.Pop();
			}
			else
			{
				pivotColumn = null;
			}

			List<SqlColumnReference> narrowedColumns;
			if (unpivotExpression.NarrowedColumns != null)
			{
				narrowedColumns = new List<SqlColumnReference>();
				foreach (SqlColumnReference wideColumn in unpivotExpression.NarrowedColumns)
				{
					wideColumn.Accept(this);
					narrowedColumns.Add((SqlColumnReference) Stack.Pop());
				}
			}
			else
			{
				narrowedColumns = null;
			}

			Stack.Push(SqlQueryFactory.CreateUnpivotExpression(inputTable, valueColumn, pivotColumn, narrowedColumns,
				MapTableAlias(unpivotExpression.Alias)));
		}

		/// <inheritdoc />
		public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
		{
			SqlColumnName firstColumnName;
			if (sqlCorrespondingColumnSpecification.FirstColumnName != null)
			{
				sqlCorrespondingColumnSpecification.FirstColumnName.Accept(this);
				firstColumnName = (SqlColumnName) Stack.Pop();
			}
			else
			{
				firstColumnName = null;
			}

			SqlColumnName secondColumnName;
			if (sqlCorrespondingColumnSpecification.SecondColumnName != null)
			{
				sqlCorrespondingColumnSpecification.SecondColumnName.Accept(this);
				secondColumnName = (SqlColumnName) Stack.Pop();
			}
			else
			{
				secondColumnName = null;
			}

			Stack.Push(SqlQueryFactory.CreateCorrespondingColumnSpecification(firstColumnName, secondColumnName,
				MapColumnIdentifier(sqlCorrespondingColumnSpecification.ResultColumnName)));
		}

		/// <inheritdoc />
		public override void Visit(SqlOrderBySpecification orderBySpecification)
		{
			string column = MapColumnIdentifier(orderBySpecification.Column);
			Stack.Push(SqlQueryFactory.CreateOrderBySpecification(column, orderBySpecification.SortOrder));
		}

		/// <summary>
		/// Returns the same short name for a long identifier every time. Null and empty input are
		/// returned unchanged, and names within the limit are also recorded in both maps.
		/// </summary>
		private string MapColumnIdentifier(string identifier)
		{
			if (string.IsNullOrEmpty(identifier))
			{
				return identifier;
			}

			string mappedIdentifier;
			if (inverseColumnIdentifierMap.TryGetValue(identifier, out mappedIdentifier))
			{
				// we have already seen this name so send the same mapped name for consistency
				return mappedIdentifier;
			}

			// A limit of zero or less makes every non-empty identifier count as too long, and then
			// the length check below throws.
			if (identifierMaxLength > 0 && identifier.Length <= identifierMaxLength)
			{
				// identifier is fine as it is, don't map
				mappedIdentifier = identifier;
			}
			else
			{
				// The counter is shared with table aliases, so column and alias suffixes never
				// repeat within one transform.
				string shortIdentifier = (++identifierCounter).ToString(CultureInfo.InvariantCulture);
				// shorten the new identifier to the maximum allowed length
				// we will check if we use almost all bytes of the counter and throw, then that should be enough!
				if (shortIdentifier.Length < (identifierMaxLength - 1))
				{
					shortIdentifier = identifier.Substring(0, identifierMaxLength - shortIdentifier.Length) + shortIdentifier;
				}
				else
				{
					throw new InvalidOperationException("The generated identifier became too long");
				}

				mappedIdentifier = shortIdentifier;
			}

			// save mapping for consistency
			columnIdentifierMap.Add(mappedIdentifier, identifier);
			inverseColumnIdentifierMap.Add(identifier, mappedIdentifier);

			return mappedIdentifier;
		}

		/// <summary>
		/// Does the same work as MapColumnIdentifier, but for table aliases, and records the
		/// mapping in one direction only.
		/// </summary>
		private string MapTableAlias(string alias)
		{
			if (string.IsNullOrEmpty(alias))
			{
				return alias;
			}

			string mappedAlias;
			if (tableAliasMap.TryGetValue(alias, out mappedAlias))
			{
				// we have already seen this name so send the same mapped alias for consistency
				return mappedAlias;
			}

			if (identifierMaxLength > 0 && alias.Length <= identifierMaxLength)
			{
				// identifier is fine as it is, don't map
				mappedAlias = alias;
			}
			else
			{
				string shortIdentifier = (++identifierCounter).ToString(CultureInfo.InvariantCulture);
				// shorten the new identifier to the maximum allowed length
				// we will check if we use almost all bytes of the counter and throw, then that should be enough!
				if (shortIdentifier.Length < (identifierMaxLength - 1))
				{
					shortIdentifier = alias.Substring(0, identifierMaxLength - shortIdentifier.Length) + shortIdentifier;
				}
				else
				{
					throw new InvalidOperationException("The generated alias identifier became too long");
				}

				mappedAlias = shortIdentifier;
			}

			// save mapping for consistency
			tableAliasMap.Add(alias, mappedAlias);

			return mappedAlias;
		}
	}
}
