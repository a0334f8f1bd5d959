using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using static Elteno.Dxp.Data.Access.Query.SqlQueryFactory;
using System;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive {
	/// <summary>
	/// A helper class used to format a SqlQuery into a ClouderaHive query string ready for execution.
	/// </summary>
	internal static class ClouderaHiveQueryFormatter {
		/// <summary>
		/// Generates an executable query string to execute against a Apache Hive database.
		/// </summary>
		public static string FormatQuery(SqlQuery query, DataSchema schema) {
			// The schema is needed here because table names that map to a custom query are
			// expanded inline as subqueries.
			var visitor = new ClouderaHiveQueryFormatterVisitor(schema, query.Parameters);
			return visitor.FormatQuery(query);
		}

		/// <summary>
		/// Generates a block of constant values as a string; the string keeps the constant values separated and can be used in an IN-clause.
		/// </summary>
		public static string FormatConstantValues(IEnumerable<SqlConstantValue> constantValues) {
			// No schema or parameters are given, so this instance only suits constant values, not
			// table references or prepared-statement parameters.
			ClouderaHiveQueryFormatterVisitor visitor = new ClouderaHiveQueryFormatterVisitor(null, null);
			visitor.Format(constantValues);
			return visitor.Result;
		}

		/// <summary>
		/// Formats a SqlQuery into a string.
		/// </summary>
		private class ClouderaHiveQueryFormatterVisitor : SqlQueryFormatterVisitor {
			public ClouderaHiveQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick,
						SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote,
						SqlQueryFormatter.Formatting.None,
						SqlQueryFormatter.PreparedStatementMode.None, false, schema, parameters) {
			}
			public void Format(IEnumerable<SqlConstantValue> constantValues) {
				string sep = string.Empty;
				// Values come out comma-separated with no surrounding parentheses; an empty
				// sequence yields an empty string.
				foreach (SqlConstantValue constantValue in constantValues) {
					this.Append(sep);
					constantValue.Accept(this);
					sep = ", ";
				}
			}

			public override void Visit(SqlQuery query) {
				// LIMIT is appended after the whole query has been written, so a row limit always
				// lands at the very end of the statement.
				base.Visit(query);
				if (query.SelectClause.TopClause != null) {
					AppendTopClause(query.SelectClause.TopClause.Value);
				}
			}

			public override void Visit(SqlSelectClause selectClause) {
				IndentSection();
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");

				if (selectClause.Columns.Count > 0)
					AppendColumnReferences(selectClause.Columns);
				else
					Append("*");
			}

			public override void Visit(SqlWhereClause whereClause) {
				SqlTruthValue constant = whereClause.Expression as SqlTruthValue;
				if (constant != null) {
					// A constant true condition writes no WHERE clause at all, and a false one
					// becomes "1=0" so that no rows are returned.
					if (constant.Value == false)
						Append(" WHERE 1=0");
				} else {
					// A bare boolean column is written as an explicit comparison with true rather
					// than being used alone as the condition.
					if (whereClause.Expression is SqlColumnName) {
						Append(" WHERE ");
						whereClause.Expression.Accept(this);
						Append(" = true");
					} else
						base.Visit(whereClause);
				}
			}

			public override void Visit(SqlGroupByClause groupByClause) {
				List<SqlColumnReference> columnList = new List<SqlColumnReference>();
				// Columns whose expressions compare structurally equal are dropped, keeping only
				// the first of each, so GROUP BY never repeats an expression.
				foreach (SqlColumnReference column in groupByClause.Columns.Where(column => columnList.All(t => t.Expression.StructuralCompareTo(column.Expression) != 0))) {
					columnList.Add(column);
				}
				var updatedGroupByClause = groupByClause = CreateGroupByClause(columnList);
				base.Visit(updatedGroupByClause);
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a string value.
			/// </summary>
			/// <param name="value">The value.</param>
			public override void Visit(SqlStringValue value) {
				if (TryFormatForPreparedStatement(value))
					return;

				var expectedSpecificType = value.ExpectedExternalTypeInfo;
				var tempValue = value.Value;
				// CHAR values are compared with trailing spaces removed, so the padding from a
				// fixed-width value does not stop matches.
				if ((expectedSpecificType?.TypeName ?? string.Empty).ToUpperInvariant() == "CHAR") {
					tempValue = tempValue.TrimEnd();
				}

				Append("'");
				// Backslashes are doubled before quotes are escaped; in the other order, the
				// backslash added for a quote would be doubled as well. For example, it's becomes
				// 'it\'s'.
				Append(tempValue.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("'", "\\'"));
				Append("'");
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a truth value.
			/// </summary>
			/// <param name="value">The SqlTruthValue object.</param>
			public override void Visit(SqlTruthValue value) {
				if (TryFormatForPreparedStatement(value))
					return;

				if (value.Value.HasValue)
					Append(value.Value.Value ? "TRUE" : "FALSE");
				else
					Append("NULL");
			}

			#region Function Implementations
			public override void Visit(SqlFunctionCall sqlFunctionCall) {
				string name = sqlFunctionCall.Name.ToUpperInvariant();
				SqlFunctionCall functionCall = sqlFunctionCall;
				switch (name) {
					case "SN": {
							var o = CreateCoalesceFunction(sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
							o.Accept(this);
							return;
						}
					case "WEEK":
						functionCall = CreateFunctionCall("WeekOfYear", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;

					// The quarter is worked out from the month: Floor((Month(d) - 1) / 3 + 1). May
					// gives (5 - 1) / 3 + 1 = 2.33, which floors to 2.
					case "QUARTER":
						Append("Floor");
						AppendLeftParenthesis();
						AppendLeftParenthesis();
						Append("Month");
						AppendLeftParenthesis();
						foreach (var sqlExpression in sqlFunctionCall.Parameters) {
							sqlExpression.Accept(this);
						}
						AppendRightParenthesis();
						Append(" - 1");
						AppendRightParenthesis();
						Append(" / 3 + 1");
						AppendRightParenthesis();
						return;

				}
				base.Visit(functionCall);
			}
			#endregion


			public override void Visit(SqlDateTimeType type) {
				Append("TIMESTAMP");
			}

			/// <summary>
			/// Casts the constant values of an IN list to the type of the left expression when that type is a time type.
			/// </summary>
			/// <param name="sqlInValuesExpression">The SqlInValuesExpression object.</param>
			public override void Visit(SqlInValuesExpression sqlInValuesExpression) {
				SqlExpression left = sqlInValuesExpression.Left;
				var expectedSqlType = left.ExpectedType;
				bool isExpectedSqlTimeType = DataValueType.TimeTypes.Contains(expectedSqlType);
				List<SqlExpression> correctedRhs = new List<SqlExpression>();

				foreach (SqlExpression expression in sqlInValuesExpression.Right) {
					var value = expression as SqlConstantValue;
					// Time-typed left sides get each constant cast to that type, named by the
					// external type the column gave the constant; constants without one and other
					// expressions are passed through unchanged.
					if (value != null && isExpectedSqlTimeType && value.ExpectedExternalTypeInfo != null) {
						correctedRhs.Add(CreateCast((SqlExpression)value, value.ExpectedExternalTypeInfo.TypeName, expectedSqlType));
					} else {
						correctedRhs.Add(expression);
					}
				}

				var negated = sqlInValuesExpression.Negated;
				var returnType = sqlInValuesExpression.ExpectedType;
				var correctedConstantValues = CreateInExpression(left, correctedRhs, negated, returnType);
				base.Visit((SqlInValuesExpression)correctedConstantValues);
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a SqlDoubleType.
			/// </summary>
			public override void Visit(SqlDoubleType type) {
				Append("DOUBLE");
			}

			public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
				string functionCall = binaryOperatorExpression.OperatorName.ToUpper(CultureInfo.InvariantCulture);
				if (functionCall == "AND" || functionCall == "OR") {
					AppendLeftParenthesis();
					binaryOperatorExpression.Left.Accept(this);
					// Boolean columns that are direct operands of AND or OR get "=true" added, the
					// same as in the WHERE clause; other operands are left as they are.
					if (binaryOperatorExpression.Left is SqlColumnName) {
						Append("=true");
					}
					Append(" " + functionCall + " ");
					binaryOperatorExpression.Right.Accept(this);
					if (binaryOperatorExpression.Right is SqlColumnName) {
						Append("=true");
					}
					AppendRightParenthesis();
				} else {
					base.Visit(binaryOperatorExpression);
				}
			}


			public override void Visit(SqlSetFunctionCall call) {
				SqlSetFunctionCall functionCall;
				switch (call.Name.ToUpperInvariant()) {
					case "FIRST":
						functionCall = CreateMinFunction(call.Parameter, false, call.ExpectedType);
						break;

					case "LAST":
						functionCall = CreateMaxFunction(call.Parameter, false, call.ExpectedType);
						break;

					// AVG is written as SUM / COUNT of the same expression, wrapped in parentheses
					// so that it works inside a larger expression.
					case "AVG":
						AppendLeftParenthesis();
						Append("SUM");
						AppendLeftParenthesis();
						call.Parameter.Accept(this);
						AppendRightParenthesis();
						Append("/");
						Append("COUNT");
						AppendLeftParenthesis();
						call.Parameter.Accept(this);
						AppendRightParenthesis();
						AppendRightParenthesis();
						return;

					default:
						functionCall = call;
						break;
				}
				base.Visit(functionCall);
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a cast expression.
			/// </summary>
			/// <param name="sqlCastExpression">The SqlCastExpression object.</param>
			public override void Visit(SqlCastExpression sqlCastExpression) {
				// Decimal casts are rewritten as DOUBLE, and varchar casts as VARCHAR(50), so a
				// longer value can be truncated.
				if (sqlCastExpression.DataType is SqlDecimalType) {
					var updatedSqlCastExpression = CreateCast(sqlCastExpression.Expression, "DOUBLE", DataValueType.Double);
					Visit(updatedSqlCastExpression);
				} else if (sqlCastExpression.DataType is SqlVarcharType) {
					var updatedSqlCastExpression = CreateCast(sqlCastExpression.Expression, "VARCHAR(50)", DataValueType.String);
					Visit(updatedSqlCastExpression);
				} else
					base.Visit(sqlCastExpression);
			}

			public override void Visit(SqlCoalesceExpression sqlCoalesceExpression) {
				// When every argument is NULL, only the first one is written instead of a COALESCE
				// call.
				if (sqlCoalesceExpression.Parameters.Count > 0 && sqlCoalesceExpression.Parameters.All(m => m is SqlNull)) {
					sqlCoalesceExpression.Parameters[0].Accept(this);
				} else {
					base.Visit(sqlCoalesceExpression);
				}
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a like expression.
			/// </summary>
			/// <param name="sqlLikeExpression">The SqlLikeExpression object.</param>
			public override void Visit(SqlLikeExpression sqlLikeExpression) {
				var rhs = sqlLikeExpression.Pattern as SqlStringValue;
				if (rhs == null) {
					base.Visit(sqlLikeExpression);
					return;
				}

				// Any match expression other than a column or a string literal is put in
				// parentheses, so that LIKE binds to the whole of it.
				var needsParenthesis = !((sqlLikeExpression.MatchExpression is SqlColumnName) || (sqlLikeExpression.MatchExpression is SqlStringValue));
				if (needsParenthesis) AppendLeftParenthesis();
				sqlLikeExpression.MatchExpression.Accept(this);
				if (needsParenthesis) AppendRightParenthesis();

				if (sqlLikeExpression.Negated) Append(" NOT");
				Append(" LIKE '");
				// A literal pattern uses the same backslash-then-quote escaping as string values,
				// and it is always written inline, never as a parameter.
				Append(rhs.Value.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("'", "\\'"));
				Append("'");
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a table name binding.
			/// </summary>
			/// <param name="tableName">The table name binding object.</param>
			public override void Visit(SqlTableNameReference tableName) {
				tableName.TableName.Accept(this);

				// When no alias is given, the table name itself is repeated as the alias, so that
				// qualified column references still resolve.
				if (string.IsNullOrEmpty(tableName.Alias)) {
					Append(" ");
					AppendIdentifier(tableName.TableName.Name);
				} else {
					Append(" ");
					AppendIdentifier(tableName.Alias);
				}
			}

			/// <summary>
			/// This function converts the current visitor object to semantically match a table name.
			/// </summary>
			/// <param name="tableName">The table name object.</param>
			public override void Visit(SqlTableName tableName) {
				DataTableSchema ts;
				// A table defined by a custom query is written in parentheses as an inline
				// subquery in place of its name.
				if (DataSchema.Tables.TryGet(tableName.Name, out ts) && ts.IsCustomQuery) {
					Append("(");
					FormatCustomQuery(ts.CustomQuery);
					Append(")");
				} else {
					base.Visit(tableName);
				}
			}

			public override void Visit(SqlSubqueryTableReference subqueryTableReference) {
				AppendLeftParenthesis();
				subqueryTableReference.Subquery.Accept(this);
				AppendRightParenthesis();
				if (!string.IsNullOrEmpty(subqueryTableReference.Alias)) {
					Append(" ");
					AppendIdentifier(subqueryTableReference.Alias);
				}
			}

			public override void Visit(SqlColumnName columnName) {
				// Columns are always qualified with their table name or alias;
				// Visit(SqlTableNameReference) makes sure that such an alias exists.
				AppendIdentifier(columnName.TableName);
				Append(".");
				AppendIdentifier(columnName.ColumnName);
			}

			protected override void AppendTopClause(int numberOfRows) {
				Append(" LIMIT ");
				// The invariant culture keeps culture-specific digits and signs out of the number.
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
			}

		}
	}
}
