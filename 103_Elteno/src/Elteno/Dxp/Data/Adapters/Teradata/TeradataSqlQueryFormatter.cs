/*
 * Turns query object trees into SQL text for a dialect that uses TOP, `**`, MOD, EXTRACT and typed
 * INTERVAL literals. Values are either written inline or replaced by positional `?` placeholders,
 * with a name-to-value map returned alongside. Each static entry point builds a fresh visitor,
 * runs it over a query, a single value or an identifier, and reads back its text. The visitor
 * overrides the base formatting for functions, operators, types and literals. Its `inSelect` depth
 * counter, raised while select columns, GROUP BY, ORDER BY and HAVING are written, keeps literals
 * inline in those clauses instead of turning them into placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
	internal static class TeradataSqlQueryFormatter
	{
		public static string FormatQuery(SqlQuery query, DataSchema schema)
		{
			return new TdSqlQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.None).FormatQuery(query);
		}

		/// <summary>
		/// Same walk as FormatQuery, but values become `?` placeholders. The out map is filled only
		/// after FormatQuery returns, because the visitor collects the placeholder values during
		/// the walk.
		/// </summary>
		public static string FormatQueryQuestionMark(SqlQuery query, DataSchema schema, out Dictionary<string, SqlConstantValue> parameters)
		{
			var visitor = new TdSqlQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark);
			string sqlString = visitor.FormatQuery(query);
			parameters = new Dictionary<string, SqlConstantValue>();
			foreach (var parameter in visitor.PreparedStatementValues)
			{
				// The indexer is used rather than Add, so a name seen twice keeps its last value
				// instead of throwing.
				parameters[parameter.Item1] = parameter.Item2;
			}

			return sqlString;
		}

		/// <summary>
		/// Formats one value with no schema and no parameter collection, with placeholder mode off.
		/// </summary>
		public static string Format(SqlConstantValue value)
		{
			return new TdSqlQueryFormatterVisitor(null, null, SqlQueryFormatter.PreparedStatementMode.None).Format(value);
		}

		public static string FormatIdentifier(DataTableSchema table)
		{
			return FormatIdentifier(table.Group, table.DisplayName);
		}

		/// <summary>
		/// A null group gives just the quoted name; otherwise the result is the quoted group, a
		/// dot, then the quoted name.
		/// </summary>
		public static string FormatIdentifier(string group, string name)
		{
			var visitor = new TdSqlQueryFormatterVisitor(null, null, SqlQueryFormatter.PreparedStatementMode.None);
			visitor.AppendIdentifier(group, name);
			return visitor.Result;
		}

		private class TdSqlQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			/// <summary>
			/// Nesting depth of clauses whose literals must stay inline. Each override raises it
			/// before calling into its clause and lowers it afterwards. While it is above zero,
			/// number, string and binary values print verbatim, and date, time and interval values
			/// skip the placeholder attempt.
			/// </summary>
			private int inSelect;

			/// <summary>
			/// Identifiers are quoted with double quotes and string literals with single quotes; no
			/// layout formatting is added.
			/// </summary>
			public TdSqlQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, SqlQueryFormatter.PreparedStatementMode mode) : base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, mode, false, schema, parameters)
			{
			}

			/// <summary>
			/// TOP goes straight after SELECT or SELECT DISTINCT, and an empty column list becomes
			/// `*`. For example, distinct with a top of 10 gives "SELECT DISTINCT  TOP 10 " before
			/// the columns, with a double space because AppendTopClause adds its own leading space.
			/// </summary>
			public override void Visit(SqlSelectClause selectClause)
			{
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				if (selectClause.TopClause.HasValue)
				{
					AppendTopClause(selectClause.TopClause.Value);
				}

				if (selectClause.Columns.Count > 0)
				{
					inSelect++;
					AppendColumnReferences(selectClause.Columns);
					inSelect--;
				}
				else
				{
					Append("*");
				}
			}
			/// <summary>
			/// A cast of NULL is written as the bare null, without any CAST wrapper around it.
			/// </summary>
			public override void Visit(SqlCastExpression sqlCastExpression)
			{
				if (sqlCastExpression.Expression is SqlNull)
				{
					Visit(sqlCastExpression.Expression as SqlNull);
				}
				else
				{
					base.Visit(sqlCastExpression);
				}
			}

			/// <summary>
			/// An empty GROUP BY writes nothing at all, because the base is not called.
			/// </summary>
			public override void Visit(SqlGroupByClause groupByClause)
			{
				if (groupByClause.Columns.Count > 0)
				{
					inSelect++;
					base.Visit(groupByClause);
					inSelect--;
				}
			}

			/// <summary>
			/// An empty ORDER BY writes nothing, in the same way as GROUP BY.
			/// </summary>
			public override void Visit(SqlOrderByClause orderByClause)
			{
				if (orderByClause.OrderedColumns.Count > 0)
				{
					inSelect++;
					base.Visit(orderByClause);
					inSelect--;
				}
			}

			/// <summary>
			/// HAVING is always counted as an inline-literal clause, even when it is empty.
			/// </summary>
			public override void Visit(SqlHavingClause havingClause)
			{
				inSelect++;
				base.Visit(havingClause);
				inSelect--;
			}

			/// <summary>
			/// Truth values are written as comparisons: true gives "1 = 1", false gives "0 = 1",
			/// and an unknown value gives NULL.
			/// </summary>
			public override void Visit(SqlTruthValue value)
			{
				if (value.Value.HasValue)
				{
					Append(value.Value.Value ? "1 = 1" : "0 = 1");
				}
				else
				{
					Append("NULL");
				}
			}

			public override void Visit(SqlBitType bitType)
			{
				Append("BYTEINT");
			}

			/// <summary>
			/// The name is upper-cased only for matching, so XMLSERIALIZE still prints the caller's
			/// casing. POWER(a, b) becomes a parenthesized `a ** b` that reads only the first two
			/// parameters.
			/// </summary>
			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				string functionName = sqlFunctionCall.Name.ToUpperInvariant();
				switch (functionName)
				{
					case "POWER":
						AppendBinaryExpressionWithParentheses(sqlFunctionCall.Parameters[0], sqlFunctionCall.Parameters[1], "**");
						break;
					case "MONTH":
					case "YEAR":
					case "HOUR":
					case "MINUTE":
					case "SECOND":
						FormatDateTimeCall(sqlFunctionCall, functionName);
						break;
					case "DAY":
					case "DAYOFMONTH":
						FormatDateTimeCall(sqlFunctionCall, "DAY");
						break;
					// Writes ((EXTRACT(MONTH FROM x) - 1) / 3 + 1). For month 8, this gives (8 -
					// 1) / 3 + 1 = 3 when the division truncates. Parameters are appended with no
					// separator, so a single argument is expected.
					case "QUARTER":
						AppendLeftParenthesis();
						AppendLeftParenthesis();
						Append("EXTRACT");
						AppendLeftParenthesis();
						Append("MONTH FROM ");
						foreach (SqlExpression parameter in sqlFunctionCall.Parameters)
						{
							parameter.Accept(this);
						}

						AppendRightParenthesis();
						Append(" - 1");
						AppendRightParenthesis();
						Append(" / 3 + 1");
						AppendRightParenthesis();
						break;
					// Produces XMLSERIALIZE(DOCUMENT x AS VARCHAR(32000)) from the first parameter
					// only.
					case "XMLSERIALIZE":
						Append(sqlFunctionCall.Name);
						AppendLeftParenthesis();
						Append("DOCUMENT ");
						sqlFunctionCall.Parameters[0].Accept(this);
						Append(" AS VARCHAR(32000)");
						AppendRightParenthesis();
						break;
					default:
						base.Visit(sqlFunctionCall);
						break;
				}
			}

			/// <summary>
			/// `^` is rewritten as `**` and `%` as MOD; every other operator goes to the base.
			/// </summary>
			public override void Visit(SqlBinaryExpression binaryOperatorExpression)
			{
				string operatorName = binaryOperatorExpression.OperatorName.ToUpperInvariant();
				switch (operatorName)
				{
					case "^":
						AppendBinaryExpressionWithParentheses(binaryOperatorExpression.Left, binaryOperatorExpression.Right, "**");
						break;
					case "%":
						AppendBinaryExpressionWithParentheses(binaryOperatorExpression.Left, binaryOperatorExpression.Right, "MOD");
						break;
					default:
						base.Visit(binaryOperatorExpression);
						break;
				}
			}

			public override void Visit(SqlDateTimeType type)
			{
				Append("TIMESTAMP");
			}

			public override void Visit(SqlTimeSpanType type)
			{
				Append("INTERVAL DAY TO SECOND");
			}

			/// <summary>
			/// Outside the inline clauses, a placeholder is tried first. Otherwise the fractional
			/// digits follow the expected precision: 3 gives ".fff", 0 drops both the dot and the
			/// fraction, and a missing precision gives six digits.
			/// </summary>
			public override void Visit(SqlDateTimeValue value)
			{
				if (this.inSelect == 0 && TryFormatForPreparedStatement(value))
				{
					return;
				}

				string literalText;
				if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision.HasValue)
				{
					int precision = value.ExpectedExternalTypeInfo.Precision.Value;
					// The custom date pattern is built first and then placed inside the composite
					// format braces.
					literalText = Localization.FormatInvariant("{0:yyyy-MM-dd HH:mm:ss" + (precision > 0 ? "." + new string('f', precision) : string.Empty)+ "}", value.Value);
				}
				else
				{
					literalText = Localization.FormatInvariant("{0:yyyy-MM-dd HH:mm:ss.ffffff}", value.Value);
				}

				Append(Localization.FormatInvariant("TIMESTAMP '{0}'", literalText));
			}

			/// <summary>
			/// Inside the inline clauses, the value's Image text is written verbatim; elsewhere the
			/// base decides, which may use a placeholder. The decimal, floating-point and binary
			/// overrides below follow the same rule.
			/// </summary>
			public override void Visit(SqlIntegerValue value)
			{
				if (inSelect > 0)
				{
					Append(value.Image);
				}
				else
				{
					base.Visit(value);
				}
			}

			public override void Visit(SqlDecimalValue value)
			{
				if (inSelect > 0)
				{
					Append(value.Image);
				}
				else
				{
					base.Visit(value);
				}
			}

			public override void Visit(SqlFloatingPointValue value)
			{
				if (inSelect > 0)
				{
					Append(value.Image);
				}
				else
				{
					base.Visit(value);
				}
			}

			/// <summary>
			/// Inside the inline clauses, the string is wrapped in single quotes with its content
			/// escaped, instead of going through the base.
			/// </summary>
			public override void Visit(SqlStringValue value)
			{
				if (inSelect > 0)
				{
					AppendStringLiteralEscapeCharacter();
					Append(EscapeStringLiteral(value.Value));
					AppendStringLiteralEscapeCharacter();
				}
				else
				{
					base.Visit(value);
				}
			}

			public override void Visit(SqlBinaryValue value)
			{
				if (inSelect > 0)
				{
					Append(value.Image);
				}
				else
				{
					base.Visit(value);
				}
			}

			/// <summary>
			/// Written as DATE followed by the value's Image text in single quotes.
			/// </summary>
			public override void Visit(SqlDateValue value)
			{
				if (inSelect == 0 && TryFormatForPreparedStatement(value))
				{
					return;
				}

				Append(Localization.FormatInvariant("DATE '{0}'", value.Image));
			}

			/// <summary>
			/// Uses the same precision rule as timestamps, but formats the value directly with
			/// ToString and the invariant culture.
			/// </summary>
			public override void Visit(Access.Query.SqlTimeValue value)
			{
				if (inSelect == 0 && TryFormatForPreparedStatement(value))
				{
					return;
				}

				string literalText;
				if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision.HasValue)
				{
					int precision = value.ExpectedExternalTypeInfo.Precision.Value;
					string format = "HH:mm:ss" + (precision > 0 ? "." + new string('f', precision) : string.Empty);
					literalText = value.Value.ToString(format, CultureInfo.InvariantCulture);
				}
				else
				{
					literalText = Localization.FormatInvariant("{0:HH:mm:ss.ffffff}", value.Value);
				}

				Append(Localization.FormatInvariant("TIME '{0}'", literalText));
			}

			public override void Visit(SqlTimeSpanValue value)
			{
				if (inSelect == 0 && TryFormatForPreparedStatement(value))
				{
					return;
				}

				// TimeSpan custom formats print no sign, so the span is made positive here and the
				// minus is placed before the quoted literal. For example, minus 2 hours with an
				// HOUR qualifier gives INTERVAL -'02' HOUR.
				TimeSpan timeSpan = value.Value;
				string minusSign = string.Empty;
				if (timeSpan.Ticks < 0L)
				{
					timeSpan = timeSpan.Negate();
					minusSign = "-";
				}

				// The dot is escaped because TimeSpan custom formats need literal characters
				// escaped. A precision of 0 leaves this empty, so no fraction is printed.
				string timeAppend = "\\.ffffff";
				var typeName = string.Empty;
				if (value.ExpectedExternalTypeInfo != null)
				{
					if (value.ExpectedExternalTypeInfo.Precision.HasValue)
					{
						var precision = value.ExpectedExternalTypeInfo.Precision.Value;
						timeAppend = precision > 0 ? "\\." + new string('f', precision) : string.Empty;
					}

					typeName = value.ExpectedExternalTypeInfo.TypeName ?? string.Empty;
				}

				var literalText = string.Empty;
				// The expected type name picks the interval qualifier; a missing or unrecognized
				// name falls back to DAY TO SECOND.
				switch (typeName.ToUpperInvariant())
				{
					case "INTERVAL DAY":
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' DAY", minusSign, timeSpan.ToString("dd", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL DAY TO HOUR":
						literalText = "dd\\ hh";
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' DAY TO HOUR", minusSign, timeSpan.ToString(literalText, CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL DAY TO MINUTE":
						literalText = "dd\\ hh\\:mm";
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' DAY TO MINUTE", minusSign, timeSpan.ToString(literalText, CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL HOUR":
						// Whole days are counted into the hours, so a span of 1 day 2 hours prints
						// as 26.
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' HOUR", minusSign, ((long)timeSpan.Days * 24 + timeSpan.Hours).ToString("00", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL HOUR TO MINUTE":
						// Days are folded into the hours, so 1 day, 2 hours and 5 minutes prints
						// '26:05'.
						literalText = ((long)timeSpan.Days * 24 + timeSpan.Hours).ToString("00", CultureInfo.InvariantCulture) + ":" + timeSpan.ToString("mm", CultureInfo.InvariantCulture);
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' HOUR TO MINUTE", minusSign, literalText));
						break;
					case "INTERVAL HOUR TO SECOND":
						literalText = ((long)timeSpan.Days * 24 + timeSpan.Hours).ToString("00", CultureInfo.InvariantCulture) + ":" + timeSpan.ToString("mm\\:ss" + timeAppend, CultureInfo.InvariantCulture);
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' HOUR TO SECOND", minusSign, literalText));
						break;
					case "INTERVAL MINUTE":
						// Whole hours and days are counted into the minutes.
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' MINUTE", minusSign, ((long)timeSpan.Days * 1440 + timeSpan.Hours * 60 + timeSpan.Minutes).ToString("00", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL MINUTE TO SECOND":
						// Hours and days are folded into the minutes. For example, 1 hour, 2
						// minutes and 3.5 seconds with precision 1 prints '62:03.5'.
						literalText = ((long)timeSpan.Days * 1440 + timeSpan.Hours * 60 + timeSpan.Minutes).ToString("00", CultureInfo.InvariantCulture) + ":" + timeSpan.ToString("ss" + timeAppend, CultureInfo.InvariantCulture);
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' MINUTE TO SECOND", minusSign, literalText));
						break;
					case "INTERVAL SECOND":
						// Total whole seconds come first, then the escaped fraction. For example,
						// 1 minute and 5.25 seconds with precision 2 gives "65" plus ".25", so the
						// literal is '65.25'.
						literalText = ((long)timeSpan.Days * 86400 + timeSpan.Hours * 3600 + timeSpan.Minutes * 60 + timeSpan.Seconds).ToString("00", CultureInfo.InvariantCulture) + (timeAppend.Length > 0 ? timeSpan.ToString(timeAppend, CultureInfo.InvariantCulture) : string.Empty);
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' SECOND", minusSign, literalText));
						break;
					default:
						// Example: 1 day, 2 hours, 3 minutes and 4 seconds with no precision
						// prints '01 02:03:04.000000'.
						literalText = "dd\\ hh\\:mm\\:ss" + timeAppend;
						Append(Localization.FormatInvariant("INTERVAL {0}'{1}' DAY TO SECOND", minusSign, timeSpan.ToString(literalText, CultureInfo.InvariantCulture)));
						break;
				}
			}

			/// <summary>
			/// A table found in the schema as a custom query becomes a parenthesized subquery.
			/// Placeholder mode is switched off while the inner text is written and then restored,
			/// so that text holds literal values. Other tables found in the schema use their group
			/// and display name; unknown tables go to the base.
			/// </summary>
			public override void Visit(SqlTableName tableName)
			{
				DataTableSchema tableSchema;
				if (DataSchema != null && DataSchema.Tables.TryGet(tableName.Name, out tableSchema))
				{
					if (tableSchema.IsCustomQuery)
					{
						Append("(");
						var origPeriod = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
						FormatCustomQuery(tableSchema.CustomQuery);
						SetPreparedStatementMode(origPeriod);
						Append(")");
					}
					else
					{
						this.AppendIdentifier(tableSchema.Group, tableSchema.DisplayName);
					}
				}
				else
				{
					base.Visit(tableName);
				}
			}

			/// <summary>
			/// Group and name are each quoted separately, so a dot inside a name stays part of that
			/// name.
			/// </summary>
			public void AppendIdentifier(string group, string name)
			{
				if (group != null)
				{
					AppendIdentifier(group);
					Append(".");
				}

				AppendIdentifier(name);
			}

			/// <summary>
			/// An alias is always written: the given alias, or else the table's own name repeated.
			/// </summary>
			public override void Visit(SqlTableNameReference tableNameReference)
			{
				tableNameReference.TableName.Accept(this);

				if (!string.IsNullOrEmpty(tableNameReference.Alias))
				{
					Append(" ");
					AppendIdentifier(tableNameReference.Alias);
				}
				else
				{
					Append(" ");
					AppendIdentifier(tableNameReference.TableName.Name);
				}
			}

			/// <summary>
			/// Surrounded by spaces so the row count never runs into the keyword before it or the
			/// columns after it.
			/// </summary>
			protected override void AppendTopClause(int numberOfRows)
			{
				Append(" TOP ");
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
				Append(" ");
			}

			/// <summary>
			/// DataSchema must be set here, and a table missing from it throws. The inner query is
			/// written with placeholders off. The alias defaults to the schema's Name, not its
			/// DisplayName.
			/// </summary>
			protected override void FormatCustomQuery(SqlTableNameReference tableNameReference)
			{
				AppendLeftParenthesis();
				var tableName = tableNameReference.TableName.Name;
				DataTableSchema tableSchema;
				if (!DataSchema.Tables.TryGet(tableName, out tableSchema))
				{
					throw new InvalidOperationException("Tried to format custom query with no query defined.");
				}

				var origPeriod = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
				FormatCustomQuery(tableSchema.CustomQuery);
				SetPreparedStatementMode(origPeriod);
				AppendRightParenthesis();
				Append(" ");
				if (!string.IsNullOrEmpty(tableNameReference.Alias))
				{
					AppendIdentifier(tableNameReference.Alias);
				}
				else
				{
					AppendIdentifier(tableSchema.Name);
				}
			}

			/// <summary>
			/// Writes EXTRACT(&lt;unit&gt; FROM arg). DAY and DAYOFMONTH both arrive here as DAY.
			/// </summary>
			private void FormatDateTimeCall(SqlFunctionCall sqlFunctionCall, string functionName)
			{
				Append("EXTRACT");
				AppendLeftParenthesis();
				Append(Localization.FormatInvariant("{0} FROM ", functionName));
				foreach (var expression in sqlFunctionCall.Parameters)
				{
					expression.Accept(this);
				}

				AppendRightParenthesis();
			}
		}
	}
}
