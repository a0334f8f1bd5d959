/*
 * Turns a qualified SqlQuery tree into DB2 SQL text by running a visitor derived from the shared
 * formatter over it, and gathers the values bound to positional question-mark placeholders.
 * FormatQuery builds the visitor from the schema, the query's parameters and a table name mapping,
 * formats the query, then copies the visitor's collected values into the out dictionary.
 * FormatConstantValues reuses the visitor only to print a comma-separated list of constants. The
 * overrides rewrite function names, types, casts, table names and the row limit into DB2 forms,
 * mostly before handing the node to the base visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.DB2
{
	/// <summary>
	/// Formats a qualified SqlQuery tree for IBM DB2.
	/// </summary>
	internal static class DB2QueryFormatter
	{
		/// <summary>
		/// Formats a query for IBM DB2.
		/// </summary>
		public static string FormatQuery(SqlQuery query, DataSchema schema, Dictionary<string, Tuple<string, string>> mapping, out Dictionary<string, SqlConstantValue> parameters)
		{
			var formatterVisitor = new DB2QueryFormatterVisitor(schema, query.Parameters, mapping);
			// Formatting must run before PreparedStatementValues is read, because the visitor
			// collects placeholder values while it walks the tree.
			string formattedQuery = formatterVisitor.FormatQuery(query);
			parameters = new Dictionary<string, SqlConstantValue>();
			foreach (var entry in formatterVisitor.PreparedStatementValues)
			{
				// Indexer assignment means a later entry with the same name replaces an earlier
				// one instead of throwing.
				parameters[entry.Item1] = entry.Item2;
			}
			return formattedQuery;
		}

		/// <summary>
		/// Formats a collection of constant values for IBM DB2.
		/// </summary>
		/// <param name="constantValues">The constant values to format.</param>
		/// <returns>The formatted SQL text.</returns>
		public static string FormatConstantValues(IEnumerable<SqlConstantValue> constantValues)
		{
			// Only constant values are visited here, so no schema, parameters or mapping are
			// supplied.
			var formatterVisitor = new DB2QueryFormatterVisitor(null, null, null);
			formatterVisitor.Format(constantValues);
			return formatterVisitor.Result;
		}

		private class DB2QueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			private readonly Dictionary<string, Tuple<string, string>> mapping;

			public DB2QueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, Dictionary<string, Tuple<string, string>> mapping)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark, schema, parameters)
			{
				this.mapping = mapping;
			}

			public void Format(IEnumerable<SqlConstantValue> constantValues)
			{
				// The separator is empty for the first constant and ", " afterwards, so three
				// constants print as "a, b, c". An empty sequence appends nothing.
				var separator = string.Empty;
				foreach (var constant in constantValues)
				{
					this.Append(separator);
					constant.Accept(this);
					separator = ", ";
				}
			}

			public override void Visit(SqlTruthValue value)
			{
				// When the prepared statement mode turns the value into a placeholder, no literal
				// is written.
				if (TryFormatForPreparedStatement(value))
				{
					return;
				}
				if (value.Value.HasValue)
				{
					// A known value becomes an always-true or always-false predicate rather than a
					// literal. A value with no setting becomes NULL.
					Append(value.Value.Value ? "1 = 1" : "1 = 0");
				}
				else
				{
					Append("NULL");
				}
			}

			public override void Visit(SqlBitType type)
			{
				// Bit columns are declared as INTEGER in DB2 casts and definitions.
				Append("INTEGER");
			}

			public override void Visit(SqlDateTimeType type)
			{
				Append("TIMESTAMP");
			}

			public override void Visit(SqlSetFunctionCall call)
			{
				// http://pic.dhe.ibm.com/infocenter/iseries/v7r1m0/topic/db2/udpfirst.htm
				// http://pic.dhe.ibm.com/infocenter/iseries/v7r1m0/topic/db2/udplast.htm

				SqlSetFunctionCall modifiedCall = call;
				// FIRST becomes MIN and LAST becomes MAX over the same parameter and expected
				// type. Any other set function passes through unchanged.
				switch (call.Name.ToUpperInvariant())
				{
					case "FIRST":
						modifiedCall = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
						break;
					case "LAST":
						modifiedCall = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
						break;
				}
				base.Visit(modifiedCall);
			}

			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				// Matching ignores case, so "dayofmonth" and "DAYOFMONTH" both become Day. Names
				// not listed reach the base visitor unchanged.
				var analysis = sqlFunctionCall.Name.ToUpperInvariant();
				switch (analysis)
				{
					case "SN":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Coalesce", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
					case "DAYOFMONTH":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Day", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
					case "SECONDOFDAY":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("MIDNIGHT_SECONDS", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
					case "WEEKOFMONTH":
					{
						// CEILING((DAYOFWEEK(TRUNC(<targetexpr>, 'month')) - 1 + DAY(<targetexpr>)) / 7.0)

						Append("Ceiling");
						AppendLeftParenthesis();
						AppendLeftParenthesis();
						Append("DayOfWeek");
						AppendLeftParenthesis();
						// This is rendered as CEILING((DAYOFWEEK(TRUNC(x, 'month')) - 1 + DAY(x)) /
						// 7.0). For example, if the month starts on day-of-week 4 and x is the
						// 10th, (4 - 1 + 10) / 7.0 is about 1.86 and the result is week 2. Only the first
						// parameter is passed to Trunc.
						var expressions = new List<SqlExpression>() { sqlFunctionCall.Parameters[0], SqlQueryFactory.CreateValue("month", null, null) };
						// The Trunc call gets only the first parameter plus the 'month' literal,
						// and is formatted through this visitor, so its own rewrites apply.
						SqlQueryFactory.CreateFunctionCall("Trunc", expressions, sqlFunctionCall.ExpectedType).Accept(this);
						AppendRightParenthesis();
						Append(" - 1 + ");
						// Day receives the full parameter list, unlike the Trunc call above.
						SqlQueryFactory.CreateFunctionCall("Day", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType).Accept(this);
						AppendRightParenthesis();
						Append(" / 7.0");
						AppendRightParenthesis();
						// Returning here skips base.Visit, because the whole expression has
						// already been appended.
						return;
					}
					case "WEEKOFYEAR":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Week", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
					case "LEFTSTR":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Left", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
					case "RIGHTSTR":
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Right", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					}
				}
				base.Visit(sqlFunctionCall);
			}

			public override void Visit(SqlSelectClause selectClause)
			{
				IndentSection();
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				if (selectClause.Columns.Count > 0)
				{
					// With no columns listed the clause falls back to "*". The base implementation
					// is not called.
					AppendColumnReferences(selectClause.Columns);
				}
				else
				{
					Append("*");
				}
			}

			public override void Visit(SqlQuery query)
			{
				// The row limit is appended after the complete query text, so it ends up as the
				// last clause.
				base.Visit(query);

				if (query.SelectClause != null)
				{
					if (query.SelectClause.TopClause != null)
					{
						// For a top value of 10 the query ends with " FETCH FIRST 10 ROWS ONLY".
						AppendTopClause(query.SelectClause.TopClause.Value);
					}
				}
			}

			public override void Visit(SqlTableName tableName)
			{
				DataTableSchema tableSchema;
				// A custom-query table takes precedence over any mapping entry for the same name.
				if (DataSchema.Tables.TryGet(tableName.Name, out tableSchema) && tableSchema.IsCustomQuery)
				{
					// Custom queries are surrounded with parenthesis.
					Append("(");
					// Placeholders are switched off while the custom query text is inlined, and
					// the previous mode is restored afterwards so later values are parameterized
					// again.
					SqlQueryFormatter.PreparedStatementMode previous = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
					FormatCustomQuery(tableSchema.CustomQuery);
					SetPreparedStatementMode(previous);
					Append(")");
				}
				else
				{
					Tuple<string, string> mappedName;
					// The mapping is null in the constant-only visitor. A mapped pair such as
					// ("S", "T") prints as two quoted identifiers, "S"."T", and an empty schema
					// prints only the table name.
					if (mapping != null && mapping.TryGetValue(tableName.Name, out mappedName))
					{
						var schemaName = mappedName.Item1;
						var name = mappedName.Item2;
						if (!string.IsNullOrEmpty(schemaName))
						{
							this.AppendIdentifier(schemaName);
							this.Append(".");
						}
						this.AppendIdentifier(name);
					}
					else
					{
						base.Visit(tableName);
					}
				}
			}

			public override void Visit(SqlTableNameReference tableName)
			{
				tableName.TableName.Accept(this);
				// Without an alias the table name itself becomes the alias, so every table
				// reference carries an AS clause.
				if (string.IsNullOrEmpty(tableName.Alias))
				{
					Append(" AS ");
					AppendIdentifier(tableName.TableName.Name);
				}
				else
				{
					Append(" AS ");
					AppendIdentifier(tableName.Alias);
				}
			}

			public override void Visit(SqlCastExpression sqlCastExpression)
			{
				// http://pic.dhe.ibm.com/infocenter/iseries/v7r1m0/topic/db2/rbafzch8timestampsqlcon.htm

				if (sqlCastExpression.Expression.ExpectedType.Equals(DataValueType.Time) && sqlCastExpression.DataType is SqlDateTimeType)
				{
					// A Time-typed expression cast to the datetime type is written without any
					// CAST.
					sqlCastExpression.Expression.Accept(this);
					return;
				}
				if (sqlCastExpression.DataType is SqlVarcharType)
				{
					// Every varchar cast is replaced by a cast to VARCHAR(50), and that new node
					// is formatted through the Visit overload again.
					var modifiedNode = SqlQueryFactory.CreateCast(sqlCastExpression.Expression, "VARCHAR(50)", DataValueType.String);
					Visit(modifiedNode);
				}
				else
				{
					base.Visit(sqlCastExpression);
				}
			}

			public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
			{
				bool isDirectlyInsideWhereClause = this.IsDirectlyInsideWhereClause;
				// The flag is cleared while the CASE expression is formatted, so conditions inside
				// its branches are not treated as direct WHERE predicates. The saved value is
				// restored afterwards.
				this.IsDirectlyInsideWhereClause = false;

				base.Visit(sqlSimpleCaseExpression);

				this.IsDirectlyInsideWhereClause = isDirectlyInsideWhereClause;
			}

			public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
			{
				bool isDirectlyInsideWhereClause = this.IsDirectlyInsideWhereClause;
				// Same save, clear and restore of the WHERE flag as for simple CASE expressions.
				this.IsDirectlyInsideWhereClause = false;

				base.Visit(sqlSearchedCaseExpression);

				this.IsDirectlyInsideWhereClause = isDirectlyInsideWhereClause;
			}

			/// <summary>
			/// The row count is formatted with the invariant culture, so the number never carries
			/// culture-specific digit grouping.
			/// </summary>
			protected override void AppendTopClause(int numberOfRows)
			{
				// http://pic.dhe.ibm.com/infocenter/iseries/v7r1m0/topic/db2/rbafzcselect.htm
				Append(Strings.FormatInvariant(" FETCH FIRST {0} ROWS ONLY", numberOfRows));
			}
		}
	}
}
