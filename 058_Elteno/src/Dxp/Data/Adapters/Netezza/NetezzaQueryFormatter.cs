/*
 * Turns an SqlQuery tree into Netezza SQL text by running a private formatter visitor over it.
 * Values are either written inline or replaced by question marks, and in that case the values are
 * collected for a prepared statement. The visitor overrides the shared formatter wherever Netezza
 * syntax differs: boolean literals, the power operator, FIRST/LAST aggregates, date-part functions
 * (written as EXTRACT), row limits (written as a trailing limit clause) and the bit type (written
 * as INT4). Table names resolve to an inlined custom query, or through the optional mapping to a
 * physical table that keeps the query's own name as alias.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Netezza {
	
	internal static class NetezzaQueryFormatter {

		public static string FormatQuery(SqlQuery query, DataSchema schema, Dictionary<String, Tuple<String, String>> mapping) {
			// The mapping goes to the visitor as is; when it is null, table names and table
			// references fall back to the base formatter.
			NetezzaQueryFormatterVisitor visitor = new NetezzaQueryFormatterVisitor(schema, mapping, query.Parameters, SqlQueryFormatter.PreparedStatementMode.None);
			return visitor.FormatQuery(query);
		}

		/// <summary>
		/// Like FormatQuery, but writes a question mark for each value and returns the values as
		/// prepared-statement arguments, keyed by placeholder name; a repeated name keeps the last value.
		/// </summary>
		public static string FormatQueryQuestionMark(SqlQuery query, DataSchema schema, Dictionary<String, Tuple<String, String>> mapping, out Dictionary<String, SqlConstantValue> parameters) {
			NetezzaQueryFormatterVisitor visitor = new NetezzaQueryFormatterVisitor(schema, mapping, query.Parameters, SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark);
			string queryStr = visitor.FormatQuery(query);
			parameters = new Dictionary<String, SqlConstantValue>();
			// The visitor fills PreparedStatementValues while it writes the text, so this loop
			// must run after FormatQuery.
			foreach (var tuple in visitor.PreparedStatementValues) {
				parameters[tuple.Item1] = tuple.Item2;
			}
			return queryStr;
		}



		private class NetezzaQueryFormatterVisitor : SqlQueryFormatterVisitor {
			/// <summary>
			/// Keyed by the table name used in the query; each value holds the schema and the
			/// table, and a blank schema writes the table unqualified.
			/// </summary>
			private readonly Dictionary<String, Tuple<String, String>> mapping;
			
			public NetezzaQueryFormatterVisitor(DataSchema schema, Dictionary<String, Tuple<String, String>> mapping, SqlParameterCollection parameters, SqlQueryFormatter.PreparedStatementMode preparedStatementMode)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, preparedStatementMode, schema, parameters) {
				this.mapping = mapping;
			}

			public override void Visit(SqlTruthValue value) {
				// If the prepared-statement mode takes the value as a placeholder, nothing more is
				// written; otherwise the literal TRUE, FALSE or NULL is written.
				if (!TryFormatForPreparedStatement(value)) {
					if (value.Value.HasValue) {
						Append(value.Value.Value ? "TRUE" : "FALSE");
					} else {
						Append("NULL");
					}
				}
			}

			public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
				// Netezza raises to a power with **, so a ^ b is written as a ** b inside
				// parentheses.
				if (binaryOperatorExpression.OperatorName.ToUpperInvariant() == "^") {
					AppendBinaryExpressionWithParentheses(binaryOperatorExpression.Left, binaryOperatorExpression.Right, "**");
				} else {
					base.Visit(binaryOperatorExpression);
				}
			}

			public override void Visit(SqlCastExpression sqlCastExpression) {
				// A cast of NULL drops the cast and writes only the null itself.
				if (sqlCastExpression.Expression is SqlNull) {
					Visit(sqlCastExpression.Expression as SqlNull);
				} else {
					base.Visit(sqlCastExpression);
				}
			}

			public override void Visit(SqlWhereClause whereClause) {
				var constant = whereClause.Expression as SqlTruthValue;

				// A bare boolean constant is compared with TRUE, so a FALSE condition becomes
				// WHERE FALSE = TRUE; the constant still passes through the truth-value visit and
				// may become a placeholder.
				if (constant != null) {
					Append(" WHERE ");
					constant.Accept(this);
					Append(" = TRUE");
				} else {
					base.Visit(whereClause);
				}
			}
			
			public override void Visit(SqlSetFunctionCall call) {
				SqlSetFunctionCall result;
				// FIRST becomes MIN and LAST becomes MAX over the same parameter and expected
				// type; other set functions pass through unchanged.
				switch (call.Name.ToUpperInvariant()) {
					case "FIRST":
					result = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
					break;
					case "LAST":
					result = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
					break;
					default:
					result = call;
					break;
				}
				base.Visit(result);
			}

			public override void Visit(SqlFunctionCall sqlFunctionCall) {
				var upperCaseName = sqlFunctionCall.Name.ToUpperInvariant();

				SqlFunctionCall result = sqlFunctionCall;
				
				// SN is renamed to coalesce and then formatted by the base, while every date-part
				// name writes its own EXTRACT text and returns before the base visit.
				switch (upperCaseName) {
					case "SN":
					result = SqlQueryFactory.CreateFunctionCall("coalesce", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
					break;
					case "QUARTER":
					// Quarter is derived from the month as ((EXTRACT(MONTH FROM x) - 1) / 3 + 1);
					// for month 5 this is (4 / 3 + 1), which gives 2 when the division truncates.
					AppendLeftParenthesis();
					AppendLeftParenthesis();
					DateTypeFormatter(sqlFunctionCall, "MONTH");
					Append(" - 1");
					AppendRightParenthesis();
					Append(" / 3 + 1");
					AppendRightParenthesis();
					return;
					case "YEAR":
					DateTypeFormatter(sqlFunctionCall, "YEAR");
					return;
					case "MONTH":
					DateTypeFormatter(sqlFunctionCall, "MONTH");
					return;
					case "WEEK":
					DateTypeFormatter(sqlFunctionCall, "WEEK");
					return;
					case "DAY":
					DateTypeFormatter(sqlFunctionCall, "DAY");
					return;
					case "DAYOFMONTH":
					DateTypeFormatter(sqlFunctionCall, "DAY");
					return;
					case "DAYOFYEAR":
					DateTypeFormatter(sqlFunctionCall, "DOY");
					return;
					case "DAYOFWEEK":
					DateTypeFormatter(sqlFunctionCall, "DOW");
					return;
					case "HOUR":
					DateTypeFormatter(sqlFunctionCall, "HOUR");
					return;
					case "MINUTE":
					DateTypeFormatter(sqlFunctionCall, "MINUTE");
					return;
					case "SECOND":
					DateTypeFormatter(sqlFunctionCall, "SECOND");
					return;
					case "MILLISECOND":
					DateTypeFormatter(sqlFunctionCall, "MILLISECOND");
					return;
				}
				base.Visit(result);
			}
			
			public override void Visit(SqlTableNameReference tableName) {
				// With a mapping, the alias is always written, and it falls back to the query's
				// table name, so the query's own name stays usable as the alias even when the
				// mapped physical table differs.
				if (mapping != null) {
					tableName.TableName.Accept(this);
					if (String.IsNullOrEmpty(tableName.Alias)) {
						Append(" as ");
						AppendIdentifier(tableName.TableName.Name);
					} else {
						Append(" as ");
						AppendIdentifier(tableName.Alias);
					}
				} else {
					base.Visit(tableName);
				}
			}

			public override void Visit(SqlTableName tableName) {
				// Custom query case
				DataTableSchema tableSchema;
				// A schema table defined by a custom query is inlined as a parenthesised subquery
				// in place of the name.
				if (base.DataSchema.Tables.TryGet(tableName.Name, out tableSchema) && tableSchema.IsCustomQuery) {
					Append("(");
					// Placeholders are switched off while the custom query text is written and
					// then restored, so its values stay literal and the outer query's prepared
					// mode is unchanged.
					var oldMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
					FormatCustomQuery(tableSchema.CustomQuery);
					SetPreparedStatementMode(oldMode);
					Append(")");
				} else {
					// Mapping should map the specified drill query back to the table in the schema, if any. Schema, catalog and column names will be ignored.
					Tuple<String, String> schemaTableNames;
					// A name missing from the mapping, or a null mapping, falls back to the base
					// formatting of the name.
					if (mapping != null && mapping.TryGetValue(tableName.Name, out schemaTableNames)) {
						string schema = schemaTableNames.Item1;
						string table = schemaTableNames.Item2;
						if (!String.IsNullOrWhiteSpace(schema)) {
							AppendIdentifier(EscapeIdentifier(schema));
							Append(".");
						}
						AppendIdentifier(EscapeIdentifier(table));
					} else {
						base.Visit(tableName);
					}
				}
			}
			
			public override void Visit(SqlSelectClause selectClause) {
				IndentSection();
				// No TOP is written here, because Visit(SqlQuery) adds the row limit as a trailing
				// limit clause; an empty column list selects *.
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				if (selectClause.Columns.Count > 0) {
					AppendColumnReferences(selectClause.Columns);
				} else {
					Append("*");
				}
			}
			
			public override void Visit(SqlBitType bitType) {
				Append("INT4");
			}

			public override void Visit(SqlQuery query) {
				// Clauses are emitted in SQL order, and any that are null are skipped.
				if (query.SelectClause != null) {
					query.SelectClause.Accept(this);
				}
				if (query.FromClause != null) {
					query.FromClause.Accept(this);
				}
				if (query.WhereClause != null) {
					query.WhereClause.Accept(this);
				}
				if (query.GroupByClause != null) {
					query.GroupByClause.Accept(this);
				}
				if (query.HavingClause != null) {
					query.HavingClause.Accept(this);
				}
				if (query.OrderByClause != null) {
					query.OrderByClause.Accept(this);
				}

				// The select clause's TopClause becomes a trailing limit after ORDER BY, as
				// required by Netezza's limit syntax.
				if (query.SelectClause != null) {
					if (query.SelectClause.TopClause.HasValue) {
						AppendTopClause(query.SelectClause.TopClause.Value);
					}
				}
			}

			protected override void AppendTopClause(int topClause) {
				Append(" limit ");
				Append(topClause.ToString(CultureInfo.InvariantCulture));
			}

			/// <summary>
			/// Writes EXTRACT(&lt;part&gt; FROM &lt;argument&gt;), visiting each parameter in turn
			/// as the argument.
			/// </summary>
			protected void DateTypeFormatter(SqlFunctionCall sqlFunctionCall, string dateType) {
				Append("EXTRACT");
				AppendLeftParenthesis();
				Append(dateType + " FROM ");
				foreach (SqlExpression p in sqlFunctionCall.Parameters) {
					p.Accept(this);
				}
				AppendRightParenthesis();
			}
		}
	}
}
