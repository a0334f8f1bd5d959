namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	using System;
	using System.Collections.Generic;

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A visitor that substitutes names in a sql query.
	/// </summary>
	[DataAccessApi]
	public sealed class NameSubstitutionVisitor : CopyVisitor
	{
		private readonly Dictionary<string, string> tableNameSubstitutions;

		private readonly Dictionary<string, string> columnNameSubstitutions;

		private readonly bool respectScope;

		/// <summary>
		/// Substitute lowers this by one for a root query, so the root's own Visit brings it back
		/// to zero and only nested queries count as &gt; 0.
		/// </summary>
		private int queryDepth;

		/// <summary>
		/// Initializes a new instance of the <see cref="NameSubstitutionVisitor"/> class with the specified table and column name substitutions.
		/// </summary>
		/// <param name="tableNameSubstitutions">The substitutions for table names.</param>
		/// <param name="columnNameSubstitutions">The substitutions for column names.</param>
		/// <param name="respectScope">When <c>true</c>, the substitution visitor will respect scopes.</param>
		public NameSubstitutionVisitor(Dictionary<string, string> tableNameSubstitutions, Dictionary<string, string> columnNameSubstitutions, bool respectScope)
		{
			this.tableNameSubstitutions = tableNameSubstitutions ?? new Dictionary<string, string>();
			this.columnNameSubstitutions = columnNameSubstitutions ?? new Dictionary<string, string>();
			this.respectScope = respectScope;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NameSubstitutionVisitor"/> class with the specified table and column name substitutions.
		/// </summary>
		/// <param name="tableNameSubstitutions">The substitutions for table names.</param>
		/// <param name="columnNameSubstitutions">The substitutions for column names.</param>
		[Obsolete("Obsoleted in Elteno Dxp 6.5.0 - Use NameSubstitutionVisitor(Dictionary<string, string> tableNameSubstitutions, Dictionary<string, string> columnNameSubstitutions, bool respectScope) instead")]
		public NameSubstitutionVisitor(Dictionary<string, string> tableNameSubstitutions, Dictionary<string, string> columnNameSubstitutions)
			: this(tableNameSubstitutions, columnNameSubstitutions, false)
		{
		}

		/// <summary>
		/// Make the substitutions in the passed in <paramref name="obj"/>.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="obj">The object where substitutions should be made.</param>
		/// <returns>The object with substituted names.</returns>
		public T Substitute<T>(T obj) where T : SqlTreeNode
		{
			if (obj is SqlQuery)
			{
				// The depth is lowered before the visit, so a query given directly is treated as
				// the outer scope and not as nested.
				queryDepth--;
			}
			obj.Accept(this);
			return (T)Result;
		}

		/// <inheritdoc />
		public override void Visit(SqlQuery query)
		{
			queryDepth++;
			// The depth is raised around the base visit, so every node inside a subquery sees
			// depth > 0 when respectScope is set.
			base.Visit(query);
			queryDepth--;
		}

		/// <inheritdoc />
		public override void Visit(SqlColumnName columnName)
		{
			// Nodes inside nested queries are passed through as they are, so names in an inner
			// scope are never substituted.
			if (IsInNestedQuery())
			{
				Stack.Push(columnName);
				return;
			}

			string newColumnName;
			// The column and table substitutions apply independently, so either one or both parts
			// of the qualified name can change.
			bool hasColumnNameSub = columnNameSubstitutions.TryGetValue(columnName.ColumnName, out newColumnName);
			
			string newTableName;
			if (tableNameSubstitutions.TryGetValue(columnName.TableName, out newTableName))
			{
				Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(newTableName, hasColumnNameSub ? newColumnName : columnName.ColumnName, columnName.ExpectedType, columnName.Metadata));
			}
			else if (hasColumnNameSub)
			{
				Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, newColumnName, columnName.ExpectedType, columnName.Metadata));
			}
			else
			{
				Stack.Push(columnName);
			}
		}

		/// <inheritdoc />
		public override void Visit(SqlOrderBySpecification orderBySpecification)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(orderBySpecification);
				return;
			}

			string newColumnName;
			if (!columnNameSubstitutions.TryGetValue(orderBySpecification.Column, out newColumnName))
			{
				newColumnName = orderBySpecification.Column;
			}

			Stack.Push(SqlQueryFactory.CreateOrderBySpecification(newColumnName, orderBySpecification.SortOrder));
		}

		/// <inheritdoc />
		public override void Visit(SqlColumnReference columnReference)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(columnReference);
				return;
			}

			columnReference.Expression.Accept(this);
			var expr = (SqlExpression)Stack.Pop();

			string newAlias;
			if (!columnNameSubstitutions.TryGetValue(columnReference.Alias, out newAlias))
			{
				newAlias = columnReference.Alias;
			}

			Stack.Push(SqlQueryFactory.CreateAliasColumnReference(expr, newAlias));
		}

		/// <inheritdoc />
		public override void Visit(SqlTableName tableName)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(tableName);
				return;
			}

			string newTableName;
			if (!tableNameSubstitutions.TryGetValue(tableName.Name, out newTableName))
			{
				newTableName = tableName.Name;
			}

			Stack.Push(SqlQueryFactory.CreateTableName(newTableName));
		}

		/// <inheritdoc />
		public override void Visit(SqlTableNameReference tableNameReference)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(tableNameReference);
				return;
			}

			tableNameReference.TableName.Accept(this);
			var tableName = (SqlTableName)Stack.Pop();

			string newAlias;
			// Table aliases are looked up in the table name dictionary, so one entry can rename a
			// table and an alias with the same text.
			if (!tableNameSubstitutions.TryGetValue(tableNameReference.Alias, out newAlias))
			{
				newAlias = tableNameReference.Alias;
			}

			Stack.Push(SqlQueryFactory.CreateTableNameReference(tableName, newAlias));
		}

		/// <inheritdoc />
		public override void Visit(SqlSubqueryTableReference subqueryTableReference)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(subqueryTableReference);
				return;
			}

			subqueryTableReference.Subquery.Accept(this);
			var subquery = (SqlTableReference)Stack.Pop();

			string newAlias;
			if (!tableNameSubstitutions.TryGetValue(subqueryTableReference.Alias, out newAlias))
			{
				newAlias = subqueryTableReference.Alias;
			}

			Stack.Push(SqlQueryFactory.CreateSubqueryTableReference(subquery, newAlias));
		}

		/// <inheritdoc />
		public override void Visit(SqlUnpivotExpression unpivotExpression)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(unpivotExpression);
				return;
			}

			unpivotExpression.InputTable.Accept(this);
			var newInputExpression = (SqlTableReference) Stack.Pop();

			unpivotExpression.ValueColumn.Accept(this);
			var newValueColumn = (SqlColumnName) Stack.Pop();

			unpivotExpression.PivotColumn.Accept(this);
			var newPivotColumn = (SqlColumnName) Stack.Pop();

			var newNarrowedColumns = new List<SqlColumnReference>();
			foreach (var wideColumn in unpivotExpression.NarrowedColumns)
			{
				wideColumn.Accept(this);
				newNarrowedColumns.Add((SqlColumnReference)Stack.Pop());
			}

			string newAlias;
			if (!tableNameSubstitutions.TryGetValue(unpivotExpression.Alias, out newAlias))
			{
				newAlias = unpivotExpression.Alias;
			}

			Stack.Push(SqlQueryFactory.CreateUnpivotExpression(newInputExpression, newValueColumn, newPivotColumn, newNarrowedColumns, newAlias));
		}

		/// <inheritdoc />
		public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
		{
			if (IsInNestedQuery())
			{
				Stack.Push(sqlCorrespondingColumnSpecification);
				return;
			}

			sqlCorrespondingColumnSpecification.FirstColumnName.Accept(this);
			var newFirstColumnName = (SqlColumnName) Stack.Pop();

			sqlCorrespondingColumnSpecification.SecondColumnName.Accept(this);
			var newSecondColumnName = (SqlColumnName) Stack.Pop();

			string newResultColumnName;
			if (!columnNameSubstitutions.TryGetValue(sqlCorrespondingColumnSpecification.ResultColumnName, out newResultColumnName))
			{
				newResultColumnName = sqlCorrespondingColumnSpecification.ResultColumnName;
			}

			Stack.Push(SqlQueryFactory.CreateCorrespondingColumnSpecification(newFirstColumnName, newSecondColumnName, newResultColumnName));
		}
	
		/// <summary>
		/// This is always false when respectScope is off, and then every depth gets substituted.
		/// </summary>
		private bool IsInNestedQuery()
		{
			return respectScope && queryDepth > 0;
		}
	}
}
