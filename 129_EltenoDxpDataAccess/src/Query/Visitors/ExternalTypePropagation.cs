namespace Elteno.Dxp.Data.Access.Query.Visitors {
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using Elteno.Dxp.Internal;


	/// <summary>
	/// Implements the propagation of external data types.
	/// </summary>
	[DataAccessApi]
	public sealed class ExternalTypePropagation : CopyVisitor {
		/// <summary>
		/// Contains information about a query. Used to connect information from a
		/// sub-query to external queries.
		/// </summary>
		class QueryInfo {
			internal QueryInfo() {
				AliasMap = new Dictionary<string, SqlColumnName>();
				Columns = new Dictionary<string, SqlColumnName>();
				SubQueries = new List<QueryInfo>();
			}

			/// <summary>
			/// Gets a map from aliases to table columns aliased within this query.
			/// </summary>
			internal Dictionary<string, SqlColumnName> AliasMap { get; private set; }

			/// <summary>
			/// Gets a map from column name to columns used in this query.
			/// </summary>
			internal Dictionary<string, SqlColumnName> Columns { get; private set; }

			/// <summary>
			/// Gets a list of sub-queries to this query.
			/// </summary>
			internal List<QueryInfo> SubQueries { get; private set; }

			/// <summary>
			/// Returns the column used in this query (or sub-queries), if and only if
			/// it aliases/uses a table column, otherwise returns null.
			/// </summary>
			internal SqlColumnName Find(string columnName) {
				SqlColumnName result;
				// An alias takes precedence over a plain column of the same name.
				if (!AliasMap.TryGetValue(columnName, out result)) {
					if (!Columns.TryGetValue(columnName, out result)) {
						return null;
					}
				}

				// The name found here is then looked up in sub-queries, so a column selected from
				// a sub-query resolves to the deepest table column it aliases. The first sub-query
				// with a match wins.
				foreach (QueryInfo subQueryInfo in SubQueries) {
					SqlColumnName subResult = subQueryInfo.Find(result.ColumnName);
					if (subResult != null) {
						return subResult;
					}
				}

				return result;
			}
		}


		/// <summary>
		/// One entry per nested query being visited; the top is the query whose columns and aliases
		/// are currently being recorded.
		/// </summary>
		private readonly Stack<QueryInfo> queryInfoStack = new Stack<QueryInfo>();


		private ExternalTypePropagation() {
		}


		/// <summary>
		/// Implements the propagation of external data types.
		/// </summary>
		public static T Execute<T>(T obj) where T : SqlTreeNode {
			var visitor = new ExternalTypePropagation();
			obj.Accept(visitor);
			return (T)visitor.Result;
		}

		/// <summary>
		/// Visits a <see cref="SqlQuery"/> node in the SQL tree.
		/// </summary>
		/// <param name="query">The query node to visit.</param>
		public override void Visit(SqlQuery query) {
			var queryInfo = new QueryInfo();
			if (queryInfoStack.Count != 0) {
				// Links the nested query to its parent before descending, so Find on the parent
				// can search into it.
				queryInfoStack.Peek().SubQueries.Add(queryInfo);
			}
			queryInfoStack.Push(queryInfo);

			base.Visit(query);

			// Pops after the base visit so that column references inside this query are recorded
			// against its own entry.
			queryInfoStack.Pop();
		}

		/// <summary>
		/// Visits a <see cref="SqlColumnReference"/> node in the SQL tree.
		/// </summary>
		/// <param name="columnReference">The column reference node to visit.</param>
		public override void Visit(SqlColumnReference columnReference) {
			var columnName = columnReference.Expression as SqlColumnName;
			if (columnName == null) {
				// A column wrapped in a single cast is still treated as that column, so its alias
				// can carry the column's external type.
				var castExpression = columnReference.Expression as SqlCastExpression;
				columnName = castExpression == null ? null : castExpression.Expression as SqlColumnName;
			}

			if (columnName != null) {
				QueryInfo queryInfo = queryInfoStack.Peek();
				// When an alias or column name repeats within one query, the last reference
				// visited replaces the earlier entry.
				queryInfo.AliasMap[columnReference.Alias] = columnName;
				queryInfo.Columns[columnName.ColumnName] = columnName;
			}

			base.Visit(columnReference);
		}

		/// <summary>
		/// Visits a <see cref="SqlInValuesExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlInValuesExpression">The IN values expression node to visit.</param>
		public override void Visit(SqlInValuesExpression sqlInValuesExpression) {
			var column = sqlInValuesExpression.Left as SqlColumnName;
			if (column == null) {
				base.Visit(sqlInValuesExpression);
				return;
			}

			var inValues = new List<SqlExpression>();
			foreach (SqlExpression inValue in sqlInValuesExpression.Right) {
				var rightConstant = inValue as SqlConstantValue;
				if (rightConstant == null) {
					// Only constants are retyped; any other value is visited normally and its
					// rebuilt copy is popped off the result stack.
					inValue.Accept(this);
					inValues.Add((SqlExpression)Stack.Pop());
				} else {
					inValues.Add(PropagateExternalType(column, rightConstant));
				}
			}

			Stack.Push(SqlQueryFactory.CreateInExpression(column, inValues, sqlInValuesExpression.Negated, sqlInValuesExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a <see cref="SqlBetweenExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlBetweenExpression">The BETWEEN expression node to visit.</param>
		public override void Visit(SqlBetweenExpression sqlBetweenExpression) {
			var column = sqlBetweenExpression.Expression as SqlColumnName;
			var lowerBound = sqlBetweenExpression.LowerBound as SqlConstantValue;
			var upperBound = sqlBetweenExpression.UpperBound as SqlConstantValue;

			// Falls back to the plain copy when neither bound is a constant, since there is
			// nothing to retype.
			if (column == null || (lowerBound == null && upperBound == null)) {
				base.Visit(sqlBetweenExpression);
				return;
			}

			SqlExpression newLowerBound;
			if (lowerBound == null) {
				sqlBetweenExpression.LowerBound.Accept(this);
				newLowerBound = (SqlExpression)Stack.Pop();
			} else {
				newLowerBound = PropagateExternalType(column, lowerBound);
			}

			SqlExpression newUpperBound;
			if (upperBound == null) {
				sqlBetweenExpression.UpperBound.Accept(this);
				newUpperBound = (SqlExpression)Stack.Pop();
			} else {
				newUpperBound = PropagateExternalType(column, upperBound);
			}

			Stack.Push(SqlQueryFactory.CreateBetweenExpression(column, newLowerBound, newUpperBound, sqlBetweenExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a <see cref="SqlLikeExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlLikeExpression">The LIKE expression node to visit.</param>
		public override void Visit(SqlLikeExpression sqlLikeExpression) {
			var column = sqlLikeExpression.MatchExpression as SqlColumnName;
			var pattern = sqlLikeExpression.Pattern as SqlConstantValue;
			var escapeCharacter = sqlLikeExpression.EscapeCharacter != null ? sqlLikeExpression.EscapeCharacter as SqlConstantValue : null;

			// The escape character is retyped with the column's type just like the pattern.
			if (column == null || (pattern == null && escapeCharacter == null)) {
				base.Visit(sqlLikeExpression);
				return;
			}

			SqlExpression newPattern;
			if (pattern == null) {
				sqlLikeExpression.Pattern.Accept(this);
				newPattern = (SqlExpression)Stack.Pop();
			} else {
				newPattern = PropagateExternalType(column, pattern);
			}

			SqlExpression newEscapeCharacter;
			if (sqlLikeExpression.EscapeCharacter == null) {
				newEscapeCharacter = null;
			} else {
				if (escapeCharacter == null) {
					sqlLikeExpression.EscapeCharacter.Accept(this);
					newEscapeCharacter = (SqlExpression)Stack.Pop();
				} else {
					newEscapeCharacter = PropagateExternalType(column, escapeCharacter);
				}
			}

			Stack.Push(SqlQueryFactory.CreateLikeExpression(column, newPattern, newEscapeCharacter, sqlLikeExpression.Negated, sqlLikeExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a <see cref="SqlCoalesceExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlCoalesceExpression">The COALESCE expression node to visit.</param>
		public override void Visit(SqlCoalesceExpression sqlCoalesceExpression) {
			string externalDataType = null;
			int? externalPrecision = null;
			int? externalScale = null;
			bool allColumns = true;

			var coalesceArguments = new List<SqlExpression>();
			int i = 0;
			foreach (SqlExpression argument in sqlCoalesceExpression.Parameters) {
				// Every argument except the last is visited normally. The final argument, if it is
				// a constant, takes the shared external type, but only when all earlier arguments
				// are columns with the same ExternalDataType (compared case-insensitively).
				// Precision and scale come from the first column that supplies them.
				if (++i < sqlCoalesceExpression.Parameters.Count) {
					argument.Accept(this);
					coalesceArguments.Add((SqlExpression)Stack.Pop());
					if (allColumns) {
						var asColumn = argument as SqlColumnName;
						if (asColumn != null && asColumn.Metadata.Attributes.TryGetValue("ExternalDataType", out var columnDataType)) {
							if (externalPrecision == null)
								externalPrecision = GetExternalPrecision(asColumn);
							if (externalScale == null)
								externalScale = GetExternalScale(asColumn);
							if (externalDataType == null) {
								externalDataType = columnDataType;
							} else if (!externalDataType.Equals(columnDataType, StringComparison.OrdinalIgnoreCase)) {
								allColumns = false;
							}
						} else {
							allColumns = false;
						}
					}
				} else {
					var asConstantValue = argument as SqlConstantValue;
					if (allColumns && asConstantValue != null && externalDataType != null) {
						coalesceArguments.Add(asConstantValue.CopyWith(new ExternalTypeInfo(externalDataType, externalPrecision, externalScale)));
					} else {
						argument.Accept(this);
						coalesceArguments.Add((SqlExpression)Stack.Pop());				
					}
				}
			}
			
			Stack.Push(SqlQueryFactory.CreateCoalesceFunction(coalesceArguments, sqlCoalesceExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a <see cref="SqlSimpleCaseExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlSimpleCaseExpression">The simple CASE expression node to visit.</param>
		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression) {
			var column = sqlSimpleCaseExpression.Condition as SqlColumnName;

			if (column == null) {
				base.Visit(sqlSimpleCaseExpression);
				return;
			}

			var whenClauses = new List<SqlWhenClause>();

			foreach (SqlWhenClause whenClause in sqlSimpleCaseExpression.WhenClauses) {
				var condition = whenClause.Condition as SqlConstantValue;
				if (condition == null) {
					whenClause.Accept(this);
					whenClauses.Add((SqlWhenClause)Stack.Pop());
				} else {
					// The result of a when-clause is reused as it is; only the compared constant
					// is retyped.
					whenClauses.Add(SqlQueryFactory.CreateWhenClause(PropagateExternalType(column, condition), whenClause.Result));
				}
			}

			SqlExpression elseClause;
			if (sqlSimpleCaseExpression.ElseClause != null) {
				sqlSimpleCaseExpression.ElseClause.Accept(this);
				elseClause = (SqlExpression)Stack.Pop();
			} else {
				elseClause = null;
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(column, whenClauses, elseClause, sqlSimpleCaseExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a <see cref="SqlBinaryExpression"/> node in the SQL tree.
		/// </summary>
		/// <param name="binaryOperatorExpression">The binary operator node to visit.</param>
		public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
			var leftColumn = binaryOperatorExpression.Left as SqlColumnName;
			SqlConstantValue rightExpression;

			if (leftColumn != null) {
				rightExpression = binaryOperatorExpression.Right as SqlConstantValue;
				if (rightExpression != null) {

					// The type is copied only when both sides share an ExpectedType. Otherwise the
					// constant is kept unchanged, but the expression is still rebuilt here rather
					// than passed to the base visit.
					if (leftColumn.ExpectedType == rightExpression.ExpectedType) {
						rightExpression = PropagateExternalType(leftColumn, rightExpression);
					}
					Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, leftColumn, rightExpression,
						binaryOperatorExpression.ExpectedType));
					return;
				}
			} else {
				var rightColumn = binaryOperatorExpression.Right as SqlColumnName;
				var leftExpression = binaryOperatorExpression.Left as SqlConstantValue;
				if (rightColumn != null && leftExpression != null) {
					if (rightColumn.ExpectedType == leftExpression.ExpectedType) {
						leftExpression = PropagateExternalType(rightColumn, leftExpression);
					}
					Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, leftExpression, rightColumn,
						binaryOperatorExpression.ExpectedType));
					return;
				}
			}

			base.Visit(binaryOperatorExpression);
		}

		/// <summary>
		/// Visits a <see cref="SqlFunctionCall"/> node in the SQL tree.
		/// </summary>
		/// <param name="sqlFunctionCall">The function call node to visit.</param>
		public override void Visit(SqlFunctionCall sqlFunctionCall) {
			// The only function call that we explicitly propagate external types through.
			// The legacy behavior emits the SN function with the external type of the first
			// parameter. The parameter in the SN must match, otherwise the comparison will
			// fail.
			const string supernaturalFunctionName = "SN";

			// Assumes at least two parameters; a shorter SN call makes the indexer throw.
			if (sqlFunctionCall.Name.ToUpperInvariant() == supernaturalFunctionName) {
				var column = sqlFunctionCall.Parameters[0] as SqlColumnName;
				var parameter = sqlFunctionCall.Parameters[1] as SqlConstantValue;
				if (column == null || parameter == null) {
					base.Visit(sqlFunctionCall);
					return;
				}

				var newParameters = new List<SqlExpression>(2) { column, PropagateExternalType(column, parameter) };
				Stack.Push(SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, newParameters, sqlFunctionCall.ExpectedType));
				return;
			}

			base.Visit(sqlFunctionCall);
		}


		private static int? GetExternalPrecision(SqlColumnName column) {
			// A missing value or a value that is not an integer under invariant culture gives
			// null, so for example "12" becomes 12 and "12.0" becomes null.
			if (column.Metadata.Attributes.TryGetValue("ExternalPrecision", out string precision)
			    && int.TryParse(precision, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)) {
				return result;
			}

			return null;
		}

		private static int? GetExternalScale(SqlColumnName column) {
			if (column.Metadata.Attributes.TryGetValue("ExternalScale", out string scale)
			    && int.TryParse(scale, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)) {
				return result;
			}

			return null;
		}

		private SqlConstantValue PropagateExternalType(SqlColumnName from, SqlConstantValue to) {
			// Looking the column up through the query info lets a column that reaches outward
			// through aliases or sub-queries take on the originating table column's metadata. If
			// nothing is found, the column's own metadata is used.
			SqlColumnName fromMetadata = queryInfoStack.Peek().Find(from.ColumnName) ?? from;
			// Without an ExternalDataType the constant is returned unchanged, and precision and
			// scale are ignored.
			if (!fromMetadata.Metadata.Attributes.TryGetValue("ExternalDataType", out string externalDataType)) {
				return to;
			}

			return to.CopyWith(new ExternalTypeInfo(externalDataType, GetExternalPrecision(fromMetadata), GetExternalScale(fromMetadata)));
		}
	}
}
