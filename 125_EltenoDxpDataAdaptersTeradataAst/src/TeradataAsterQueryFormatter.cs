/*
 * Turns SqlQuery trees into Teradata Aster SQL text through a private visitor derived from
 * SqlQueryFormatterVisitor, with identifiers in double quotes and strings in single quotes. Each
 * static entry point builds a fresh visitor: FormatQuery writes values inline,
 * FormatQueryQuestionMark writes positional question marks and then reads the collected values
 * back from the visitor, and FormatValue formats one constant. The visitor's overrides rewrite
 * dialect differences: SN becomes COALESCE, date-part functions become EXTRACT, FIRST and LAST
 * become MIN and MAX, aliases are written without AS, and a row limit is written as a trailing
 * LIMIT. An optional mapping renames tables to quoted qualifier.table pairs. Custom-query tables
 * and single values are formatted with prepared-statement mode switched off, and the previous mode
 * is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	using TM = SqlQueryFormatter.PreparedStatementMode;

	/// <summary>
	/// A formatter for TERADATA ASTER queries.
	/// </summary>
	internal static class TeradataAsterQueryFormatter
	{
		/// <summary>
		/// Formats the specified SQL query.
		/// </summary>
		/// <param name="query">The SQL query.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="mapping">The Elteno table name to TERADATA ASTER-qualifier.table mapping.</param>
		/// <returns></returns>
		public static string FormatQuery(SqlQuery query, DataSchema schema, Dictionary<string, Tuple<string, string>> mapping)
		{
			// With mode None no placeholders are produced, so every constant appears as a literal
			// in the returned text.
			return new TeradataAsterQueryFormatterVisitor(schema, mapping, query.Parameters, TM.None).FormatQuery(query);
		}

		/// <summary>
		/// Formats the specified SQL query to a form using question mark for prepared statements.
		/// </summary>
		/// <param name="query">The SQL query.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="mapping"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		/// <remarks>Ordered parameter assignment is used.</remarks>
		public static string FormatQueryQuestionMark(SqlQuery query, DataSchema schema, Dictionary<string, Tuple<string, string>> mapping, out Dictionary<string, SqlConstantValue> parameters)
		{
			// Positional mode means the order of question marks in the text matches the order in
			// which the visitor records their values.
			var visitor = new TeradataAsterQueryFormatterVisitor(schema, mapping, query.Parameters, TM.PositionalWithQuestionMark);

			string sqlPreparedStatement = visitor.FormatQuery(query);

			parameters = new Dictionary<string, SqlConstantValue>();

			// PreparedStatementValues is only filled while FormatQuery runs, so it must be read
			// after the call above, never before.
			foreach (var entry in visitor.PreparedStatementValues)
			{
				// Indexer assignment means a repeated name keeps the value of its last occurrence
				// instead of throwing.
				parameters[entry.Item1] = entry.Item2;
			}

			return sqlPreparedStatement;
		}

		/// <summary>
		/// Formats a value.
		/// </summary>
		/// <param name="value">The SQL constant value.</param>
		/// <returns></returns>
		public static string FormatValue(SqlConstantValue value)
		{
			// Schema, mapping and parameters are null because a lone constant touches none of
			// them; the mode passed here is overridden by FormatValue.
			var visitor = new TeradataAsterQueryFormatterVisitor(null, null, null, TM.PositionalWithQuestionMark);
			return visitor.FormatValue(value);
		}

		private class TeradataAsterQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			private readonly Dictionary<string, Tuple<string, string>> mapping;

			public TeradataAsterQueryFormatterVisitor(DataSchema schema, Dictionary<string, Tuple<string, string>> mapping, SqlParameterCollection parameters, TM mode)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, mode, schema, parameters)
			{
				this.mapping = mapping;
			}

			/// <summary>
			/// Formats the specified value.
			/// </summary>
			/// <param name="value">The SQL constant value.</param>
			/// <returns></returns>
			public string FormatValue(SqlConstantValue value)
			{
				// Turning placeholders off makes Format emit the literal itself; restoring the
				// saved mode keeps the visitor's mode as it was before this call.
				TM previousMode = SetPreparedStatementMode(TM.None);
				string formattedValue = Format(value);
				SetPreparedStatementMode(previousMode);
				return formattedValue;
			}

			/// <summary>
			/// Visits the specified SQL constant value.
			/// </summary>
			/// <param name="value">The value.</param>
			public override void Visit(SqlTruthValue value)
			{
				// When the current mode turns the value into a placeholder, nothing else may be
				// appended, or the literal would follow the question mark.
				if (TryFormatForPreparedStatement(value))
				{
					return;
				}

				// A nullable truth value without a value is written as the SQL keyword NULL rather
				// than as FALSE.
				if (value.Value.HasValue)
				{
					Append(value.Value.Value ? "TRUE" : "FALSE");
				}
				else
				{
					Append("NULL");
				}
			}

			public override void Visit(SqlColumnReference aliasedColumnName)
			{
				//Not supported in query, column alias must not use AS.
				//http://www.teradata.com/Documents/Aster/Aster-SQL-MR-Reference.pdf?v=5.10.0.13
				//Section B.2.1 Common Parser Features
				aliasedColumnName.Expression.Accept(this);
				// A null or empty alias writes only the expression; otherwise the alias follows
				// after a single space.
				if (!string.IsNullOrEmpty(aliasedColumnName.Alias))
				{
					Append(" ");
					AppendIdentifier(aliasedColumnName.Alias);
				}
			}

			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				// Upper-casing makes the match case-insensitive, so "dayOfWeek(x)" and
				// "DAYOFWEEK(x)" both become EXTRACT('DOW' FROM x).
				string functionName = sqlFunctionCall.Name.ToUpperInvariant();
				SqlFunctionCall newCall = sqlFunctionCall;
				switch (functionName)
				{
					case "SN":
						// Only SN falls through to the base call after the switch, now named
						// COALESCE with the same parameters and expected type.
						newCall = SqlQueryFactory.CreateFunctionCall("COALESCE", newCall.Parameters, newCall.ExpectedType);
						break;
					case "MILLENNIUM":
					case "CENTURY":
					case "QUARTER":
					case "DECADE":
					case "MINUTE":
					case "SECOND":
					case "YEAR":
					case "WEEK":
					case "HOUR":
					case "MONTH":
					case "MILLISECONDS":
					case "MICROSECONDS":
						// These names are valid Aster field names as they are, so the upper-cased
						// name is passed on unchanged.
						FormatDateTimeCall(sqlFunctionCall, functionName);
						// Returning here stops the base visitor from also writing the original
						// function call.
						return;
					case "DAYOFMONTH":
					case "DAY":
						FormatDateTimeCall(sqlFunctionCall, "DAY");
						return;
					case "DAYOFWEEK":
						FormatDateTimeCall(sqlFunctionCall, "DOW");
						return;
					case "DAYOFYEAR":
						FormatDateTimeCall(sqlFunctionCall, "DOY");
						return;
				}

				// Names not matched above reach the base formatter unchanged.
				base.Visit(newCall);
			}

			public override void Visit(SqlSetFunctionCall call)
			{
				SqlSetFunctionCall newCall;
				// Calls other than FIRST and LAST are passed to the base formatter as they are.
				switch (call.Name.ToUpperInvariant())
				{
						//Derived (case-insensitive, might be dependent on aggregate order).
						//http://www.teradata.com/Documents/Aster/Aster-SQL-Functions-and-Expressions.pdf?v=5.10.0.13
					case "FIRST":
						newCall = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
						break;
					case "LAST":
						newCall = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
						break;
					default:
						newCall = call;
						break;
				}

				base.Visit(newCall);
			}

			public override void Visit(SqlTableNameReference tableName)
			{
				// Without a mapping, table references keep the base formatting, including how it
				// handles aliases.
				if (mapping == null)
				{
					base.Visit(tableName);
					return;
				}

				// This dispatches to Visit(SqlTableName) below, which may write a mapped
				// qualifier.table name or a parenthesized custom query.
				tableName.TableName.Accept(this);
				Append(" AS ");
				// With no alias, the original unqualified table name becomes the alias, so that
				// name can still qualify columns after the table itself is renamed.
				if (String.IsNullOrEmpty(tableName.Alias))
					AppendIdentifier(tableName.TableName.Name);
				else
					AppendIdentifier(tableName.Alias);
			}

			public override void Visit(SqlTableName tableName)
			{
				// A custom-query table is written as a parenthesized subquery; prepared-statement
				// mode is off while it is formatted and then restored.
				if (DataSchema.Tables.TryGet(tableName.Name, out var dataTableSchema) && dataTableSchema.IsCustomQuery)
				{
					Append("(");
					var previousMode = SetPreparedStatementMode(TM.None);
					FormatCustomQuery(dataTableSchema.CustomQuery);
					SetPreparedStatementMode(previousMode);
					Append(")");
					return;
				}

				// Tables missing from the mapping, or any table when there is no mapping, get the
				// base formatting.
				if (mapping == null || !mapping.TryGetValue(tableName.Name, out var newName))
				{
					base.Visit(tableName);
					return;
				}

				string catalog = newName.Item1;
				string table = newName.Item2;
				// An empty qualifier gives just "orders"; the pair ("sales", "orders") gives
				// "sales"."orders", each part escaped and quoted separately.
				if (String.IsNullOrEmpty(catalog))
				{
					AppendLeftEscapeCharacter();
					Append(EscapeIdentifier(table));
					AppendRightEscapeCharacter();
				}
				else
				{
					AppendLeftEscapeCharacter();
					Append(EscapeIdentifier(catalog));
					AppendRightEscapeCharacter();
					Append(".");
					AppendLeftEscapeCharacter();
					Append(EscapeIdentifier(table));
					AppendRightEscapeCharacter();
				}
			}

			/// <summary>
			/// Visits the specified query.
			/// </summary>
			/// <param name="query">The query.</param>
			public override void Visit(SqlQuery query)
			{
				// The select-clause override below never writes a TOP clause, so the row limit
				// only appears here, after the rest of the query.
				base.Visit(query);

				// TERADATA ASTER only supports LIMIT.
				if (query.SelectClause.TopClause != null)
					AppendTopClause(query.SelectClause.TopClause.Value);
			}

			/// <summary>
			/// Visits the specified select clause.
			/// </summary>
			/// <param name="selectClause">The select clause.</param>
			public override void Visit(SqlSelectClause selectClause)
			{
				IndentSection();
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				// A select clause with no columns selects every column with *.
				if (selectClause.Columns.Count > 0)
				{
					AppendColumnReferences(selectClause.Columns);
				}
				else
				{
					Append("*");
				}
			}

			public override void Visit(SqlDateTimeType type)
			{
				// Call it just TIMESTAMP, otherwise can't cast TIMESTAMP '...'
				Append("TIMESTAMP");
			}

			public override void Visit(SqlDateTimeValue value)
			{
				string dateTimeString;
				// The fractional digits follow the expected external precision: 3 gives ss.fff, 0
				// gives whole seconds with no dot, and an unknown precision gives six digits.
				if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision != null)
				{
					int precision = value.ExpectedExternalTypeInfo.Precision.Value;
					string format = "{0:yyyy-MM-dd HH:mm:ss" + (precision > 0 ? "." + new string('f', precision) : string.Empty) + "}";
					dateTimeString = string.Format(CultureInfo.InvariantCulture, format, value.Value);
				}
				else
				{
					dateTimeString = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.ffffff}", value.Value);
				}

				Append(string.Format(CultureInfo.InvariantCulture, "TIMESTAMP '{0}'", dateTimeString));
			}

			public override void Visit(SqlDateValue value)
			{
				// The date's Image text is quoted as it stands, without reformatting.
				Append(string.Format(CultureInfo.InvariantCulture, "DATE '{0}'", value.Image));
			}

			public override void Visit(SqlTimeValue value)
			{
				string dateTimeString;
				if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision != null)
				{
					int precision = value.ExpectedExternalTypeInfo.Precision.Value;
					// Same precision rule as for timestamps, applied to the time of day only.
					string format = "HH:mm:ss" + (precision > 0 ? "." + new string('f', precision) : string.Empty);
					dateTimeString = value.Value.ToString(format, CultureInfo.InvariantCulture);
				}
				else
				{
					dateTimeString = string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.ffffff}", value.Value);
				}

				Append(string.Format(CultureInfo.InvariantCulture, "TIME '{0}'", dateTimeString));
			}

			protected override void AppendTopClause(int numberOfRows)
			{
				// http://www.teradata.com/Documents/Aster/Aster-SQL-MR-Reference.pdf
				// Statement: SELECT
				// Clause: LIMIT
				// OFFSET is not supported
				Append(" LIMIT ");
				// Invariant culture keeps the number in plain ASCII digits whatever the current
				// culture is.
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
			}

			protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
			{
				//Not supported in query, column alias must not use AS.
				//http://www.teradata.com/Documents/Aster/Aster-SQL-MR-Reference.pdf?v=5.10.0.13
				//Section B.2.1 Common Parser Features
				int left = columnReferences.Count;
				foreach (SqlColumnReference aliasedColumnName in columnReferences)
				{
					aliasedColumnName.Expression.Accept(this);
					if (!string.IsNullOrEmpty(aliasedColumnName.Alias))
					{
						Append(" ");
						AppendIdentifier(aliasedColumnName.Alias);
					}
					// left counts the columns still to write, so with three columns ", " follows
					// the first and second but not the last.
					if (--left > 0)
						Append(", ");
				}
			}

			private void FormatDateTimeCall(SqlFunctionCall sqlFunctionCall, string functionName)
			{
				//http://www.teradata.com/Documents/Aster/Aster-SQL-Functions-and-Expressions.pdf?v=5.10.0.13
				Append("EXTRACT");
				AppendLeftParenthesis();
				// The field name is written as a quoted string, giving for example EXTRACT('DOY'
				// FROM x); each parameter is then visited in order.
				Append(string.Format(CultureInfo.InvariantCulture, "'{0}' FROM ", functionName));
				foreach (var param in sqlFunctionCall.Parameters)
				{
					param.Accept(this);
				}
				AppendRightParenthesis();
			}
		}
	}
}
