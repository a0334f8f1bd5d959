/*
 * Turns a SqlQuery tree into Hive SQL text by overriding the shared SqlQueryFormatterVisitor.
 * FormatQuery builds a visitor holding the schema, schema name, parameters and data source
 * version. The base walk then calls back into these overrides, which rename functions, rewrite
 * aggregates and casts, escape literals and shape the WHERE, LIKE, IN and join output. Tables and
 * subqueries get a simplified alias that column references reuse, so both print the same name. For
 * a TOP query, an always-true column condition and LIMIT are appended after the whole query is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
	internal static class HortonworksQueryFormatter
	{
		/// <summary>
		/// Each call creates a fresh visitor, so no output carries over between queries. A null
		/// dataSourceVersion is treated by the AVG handling as a version below 0.13.
		/// </summary>
		public static string FormatQuery(SqlQuery query, DataSchema schema, string schemaName, Version dataSourceVersion)
		{
			var visitor = new HortonworksQueryFormatterVisitor(schema, schemaName, query.Parameters, dataSourceVersion);
			string formatQuery = visitor.FormatQuery(query);
			return formatQuery;
		}

		/// <summary>
		/// Formats constants alone, with no schema, schema name, parameters or version. Values are
		/// joined by ", ", so three constants print as a, b, c in their literal forms, and an empty
		/// list appends nothing.
		/// </summary>
		public static string FormatConstantValues(IEnumerable<SqlConstantValue> constantValues)
		{
			var visitor = new HortonworksQueryFormatterVisitor(null, null, null, null);
			visitor.Format(constantValues);
			return visitor.Result;
		}

		class HortonworksQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			readonly Version dataSourceVersion;
			readonly string schemaName;

			public HortonworksQueryFormatterVisitor(DataSchema schema, string schemaName, SqlParameterCollection parameters, Version dataSourceVersion)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.None, schema, parameters)
			{
				this.dataSourceVersion = dataSourceVersion;
				this.schemaName = schemaName;
			}

			/// <summary>
			/// True when the version is unknown or below 0.13: 0.12 and null give true, while 0.13
			/// and 1.2 give false.
			/// </summary>
			bool VersionLessThanV13 { get { return dataSourceVersion == null || dataSourceVersion < new Version(0, 13); } }

			public void Format(IEnumerable<SqlConstantValue> constantValues)
			{
				string sep = string.Empty;
				foreach (SqlConstantValue value in constantValues)
				{
					Append(sep);
					value.Accept(this);
					sep = ", ";
				}
			}

			/// <summary>
			/// The base writes the full query first, and only then are the extra condition and
			/// LIMIT added. This places the condition after any WHERE text and keeps LIMIT last.
			/// </summary>
			public override void Visit(SqlQuery query)
			{
				base.Visit(query);

				// hacky workaround to support "SELECT TOP n" for at least one non-trivial query
				if (query.SelectClause.TopClause.HasValue)
				{
					ComplicateSimpleQuery(query);
					AppendTopClause(query.SelectClause.TopClause.Value);
				}
			}

			public override void Visit(SqlSelectClause selectClause)
			{
				IndentSection();
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				if (selectClause.Columns.Count > 0)
					AppendColumnReferences(selectClause.Columns);
				else
					Append("*");
			}

			public override void Visit(SqlTruthValue value)
			{
				if (value.Value.HasValue)
					Append(value.Value.Value ? "TRUE" : "FALSE");
				else
					Append("NULL");
			}

			/// <summary>
			/// Drops group-by columns whose expression compares structurally equal to one already
			/// kept, preserving first-seen order, so GROUP BY a, b, a becomes GROUP BY a, b. The
			/// base then formats the rebuilt clause.
			/// </summary>
			public override void Visit(SqlGroupByClause groupByClause)
			{
				var columnsWithoutDuplicates = new List<SqlColumnReference>();
				foreach (SqlColumnReference column in groupByClause.Columns)
				{
					if (!columnsWithoutDuplicates.Any(t => t.Expression.StructuralCompareTo(column.Expression) == 0))
					{
						columnsWithoutDuplicates.Add(column);
					}
				}
				SqlGroupByClause duplicatesRemoved = SqlQueryFactory.CreateGroupByClause(columnsWithoutDuplicates);
				base.Visit(duplicatesRemoved);
			}

			public override void Visit(SqlStringValue value)
			{
				// A missing expected type counts as an empty name, so only values typed CHAR, in
				// any letter case, are trimmed; "ab  " then prints as 'ab'.
				string expectedTypeName = value.ExpectedExternalTypeInfo?.TypeName ?? string.Empty;
				string stringValue = value.Value;

				// CHAR types needs to be trimmed: the Comparator system treats all CHAR types as STRING type
				if (expectedTypeName.ToUpperInvariant() == "CHAR")
				{
					stringValue = stringValue.TrimEnd();
				}

				AppendStringLiteralEscapeCharacter();
				// Backslashes are doubled before the quotes are escaped, so the backslashes added
				// for quotes are not doubled again: it's prints as 'it\'s' and a\b as 'a\\b'.
				Append(stringValue.ReplaceOrdinal(@"\", @"\\").ReplaceOrdinal("\"", "\\\"").ReplaceOrdinal("'", "\\'")); // special characters are encoded in string constants
				AppendStringLiteralEscapeCharacter();
			}

			public override void Visit(SqlBinaryExpression binaryOperatorExpression)
			{
				// Only AND and OR directly under WHERE are rewritten here; other operators, and
				// AND/OR elsewhere, go to the base. A bare column operand gets = TRUE, so flag AND
				// x > 1 prints as (`t`.`flag` = TRUE AND ...). The operator keeps its original
				// spelling in the output.
				string operatorName = binaryOperatorExpression.OperatorName.ToUpperInvariant();

				if (IsDirectlyInsideWhereClause)
				{
					if (operatorName == "OR" || operatorName == "AND")
					{
						// operators OR, AND needs to be used as logical operators in the where clause

						AppendLeftParenthesis();

						binaryOperatorExpression.Left.Accept(this);
						if (binaryOperatorExpression.Left is SqlColumnName)
						{	// boolean type expressions needs to be converted to logical expression in the where clause
							Append(" = TRUE");
						}

						Append(" ");
						Append(binaryOperatorExpression.OperatorName);
						Append(" ");

						binaryOperatorExpression.Right.Accept(this);
						if (binaryOperatorExpression.Right is SqlColumnName)
						{
							// boolean type expressions needs to be converted to logical expression in the where clause
							Append(" = TRUE");
						}

						AppendRightParenthesis();

						return;
					}
				}

				base.Visit(binaryOperatorExpression);
			}

			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				// Names match case-insensitively. SN and WEEK keep their parameters and expected
				// type under a new name and go to the base, QUARTER is written out here, and every
				// other function passes to the base unchanged.
				string functionNameUpper = sqlFunctionCall.Name.ToUpperInvariant();

				SqlFunctionCall adaptedCall = sqlFunctionCall;

				switch (functionNameUpper)
				{
					case "SN":
						// SN -> COALESCE
						adaptedCall = SqlQueryFactory.CreateFunctionCall("COALESCE", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					case "WEEK":
						// WEEK needs to be converted since WEEK might return a week in a year
						adaptedCall = SqlQueryFactory.CreateFunctionCall("WeekOfYear", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
						break;
					case "QUARTER":
						// Prints Floor((Month(x) - 1) / 3 + 1): month 11 gives 10 / 3 + 1, which
						// floors to 4, and month 1 gives 1.
						Append("Floor");
						AppendLeftParenthesis();
						AppendLeftParenthesis();
						Append("Month");
						AppendLeftParenthesis();
						foreach (SqlExpression sqlExpression in sqlFunctionCall.Parameters)
						{
							sqlExpression.Accept(this);
						}
						AppendRightParenthesis();
						Append(" - 1");
						AppendRightParenthesis();
						Append(" / 3 + 1");
						AppendRightParenthesis();
						return;
				}

				base.Visit(adaptedCall);
			}

			public override void Visit(SqlDateTimeType type)
			{
				Append("TIMESTAMP");
			}

			public override void Visit(SqlDoubleType type)
			{
				Append("DOUBLE");
			}

			public override void Visit(SqlCastExpression sqlCastExpression)
			{
				// A cast to a decimal type becomes a cast to DOUBLE with a Double value type,
				// formatted through the system-specific cast visit. Other casts go to the base.
				if (sqlCastExpression.DataType is SqlDecimalType)
				{
					SqlSystemSpecificCastExpression castExpression = SqlQueryFactory.CreateCast(sqlCastExpression.Expression, "DOUBLE", Elteno.Dxp.Data.Access.DataValueType.Double);

					// DecimalType is converted to DoubleType.
					Visit(castExpression);
					return;
				}

				base.Visit(sqlCastExpression);
			}

			public override void Visit(SqlSetFunctionCall setFunctionCall)
			{
				// FIRST and LAST become MIN and MAX over the same parameter and expected type, and
				// the rebuilt call is visited in their place.
				switch (setFunctionCall.Name.ToUpperInvariant())
				{
				case "FIRST":
					SqlQueryFactory.CreateMinFunction(setFunctionCall.Parameter, false, setFunctionCall.ExpectedType).Accept(this);
					return;
				case "LAST":
					SqlQueryFactory.CreateMaxFunction(setFunctionCall.Parameter, false, setFunctionCall.ExpectedType).Accept(this);
					return;
				case "AVG":
					{
						// For an unknown version or one below 0.13, AVG(x) is written as
						// (SUM(x)/COUNT(x)), printing the parameter twice. Newer versions fall
						// through to the base.
						if (VersionLessThanV13)
						{
							AppendLeftParenthesis();
							Append("SUM");
							AppendLeftParenthesis();
							setFunctionCall.Parameter.Accept(this);
							AppendRightParenthesis();
							Append("/");
							Append("COUNT");
							AppendLeftParenthesis();
							setFunctionCall.Parameter.Accept(this);
							AppendRightParenthesis();
							AppendRightParenthesis();
							return;
						}
						break; // AVG handled by base class
					}
				}

				base.Visit(setFunctionCall);
			}

			public override void Visit(SqlLikeExpression sqlLikeExpression)
			{
				// Only string-literal patterns are handled here; any other pattern expression is
				// left to the base.
				var value = sqlLikeExpression.Pattern as SqlStringValue;
				if (value == null)
				{
					base.Visit(sqlLikeExpression);
					return;
				}

				// Since Hortonworks Hive 0.13.0: No parentheses should be used around columns and string values e.g 'NAME' when using the LIKE function
				// On the other hand - parentheses doesn't hurt with earlier versions. (You get a syntax error otherwise)
				// So we add parenthesis in all other cases than for columns and string values
				bool isColumnNameOrStringValue = sqlLikeExpression.MatchExpression is SqlColumnName || sqlLikeExpression.MatchExpression is SqlStringValue;

				if (!isColumnNameOrStringValue)
				{
					AppendLeftParenthesis();
				}

				sqlLikeExpression.MatchExpression.Accept(this);

				if (!isColumnNameOrStringValue)
				{
					AppendRightParenthesis();
				}

				// The pattern is always single-quoted here, so a'b% prints as LIKE 'a\'b%', or as
				// NOT LIKE when negated.
				if (sqlLikeExpression.Negated)
					Append(" NOT");
				Append(" LIKE '");
				// Backslashes are doubled first and single quotes escaped, so the literal reads
				// back as the original pattern and LIKE escapes keep their meaning.
				Append(value.Value.ReplaceOrdinal(@"\", @"\\").ReplaceOrdinal("'", "\\'"));
				Append("'");
			}

			public override void Visit(SqlTableNameReference tableName)
			{
				// An alias always follows the table name: the simplified alias if one is set, else
				// the simplified table name. This matches what column references print, so table
				// sales-2 gets the alias sales__2.
				tableName.TableName.Accept(this);

				if (string.IsNullOrEmpty(tableName.Alias))
				{
					Append(" ");
					AppendIdentifier(SimplifyTableName(tableName.TableName.Name));
				}
				else
				{
					Append(" ");
					AppendIdentifier(SimplifyTableName(tableName.Alias));
				}
			}

			public override void Visit(SqlTableName tableName)
			{
				// A custom-query table prints as a parenthesized subquery. Any other table prints
				// as schemaName.table when a schema name is set, else as the bare table name.
				DataTableSchema schema;
				if (DataSchema.Tables.TryGet(tableName.Name, out schema) && schema.IsCustomQuery)
				{
					AppendLeftParenthesis();

					// Custom queries are formatted without query parameters.
					SqlQueryFormatter.PreparedStatementMode originalPreparedStatementMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
					FormatCustomQuery(schema.CustomQuery);
					SetPreparedStatementMode(originalPreparedStatementMode);

					AppendRightParenthesis();
					return;
				}

				if (!string.IsNullOrEmpty(schemaName))
				{
					AppendIdentifier(schemaName);
					Append(".");
				}

				AppendIdentifier(tableName.Name);
			}

			public override void Visit(SqlSubqueryTableReference subqueryTableReference)
			{
				AppendLeftParenthesis();
				subqueryTableReference.Subquery.Accept(this);
				AppendRightParenthesis();

				// Simplified the same way as table aliases so that column references match it;
				// with no alias, none is printed.
				if (!string.IsNullOrEmpty(subqueryTableReference.Alias))
				{
					Append(" ");
					AppendIdentifier(SimplifyTableName(subqueryTableReference.Alias));
				}
			}

			public override void Visit(SqlColumnName columnName)
			{
				// The table part goes through the same simplification as aliases, so it matches
				// the alias printed in FROM for that table.
				AppendIdentifier(SimplifyTableName(columnName.TableName));
				Append(".");
				AppendIdentifier(columnName.ColumnName);
			}

			public override void Visit(SqlCrossJoinOperation crossJoinOperation)
			{
				AppendJoinOperationWithParentheses(crossJoinOperation, "CROSS JOIN");
			}

			public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
			{
				AppendJoinOperationWithParentheses(fullOuterJoinOperation, "FULL OUTER JOIN");
			}

			public override void Visit(SqlInnerJoinOperation innerJoinOperation)
			{
				AppendJoinOperationWithParentheses(innerJoinOperation, "JOIN");
			}

			public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
			{
				AppendJoinOperationWithParentheses(leftOuterJoinOperation, "LEFT OUTER JOIN");
			}

			public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
			{
				AppendJoinOperationWithParentheses(rightOuterJoinOperation, "RIGHT OUTER JOIN");
			}

			public override void Visit(SqlInValuesExpression sqlInValuesExpression)
			{
				// When the left side has a time type, each right-hand constant that carries
				// external type info is wrapped in a cast to that type name, using the left side's
				// value type. Other entries stay as they are, and the list is rebuilt into a new
				// IN expression for the base.
				SqlExpression left = sqlInValuesExpression.Left;
				DataValueType leftExpectedType = left.ExpectedType;
				bool isTimeType = DataValueType.TimeTypes.Contains(leftExpectedType);
				List<SqlExpression> right = new List<SqlExpression>();
				foreach (SqlExpression rightSqlExpression in sqlInValuesExpression.Right)
				{
					SqlConstantValue constantValue = rightSqlExpression as SqlConstantValue;
					if (constantValue != null && isTimeType && constantValue.ExpectedExternalTypeInfo != null)
					{
						// Implicit cast expression is needed for TIME_TYPE
						right.Add(SqlQueryFactory.CreateCast(rightSqlExpression, constantValue.ExpectedExternalTypeInfo.TypeName, leftExpectedType));
					}
					else
					{
						right.Add(rightSqlExpression);
					}
				}

				bool negated = sqlInValuesExpression.Negated;
				DataValueType expectedType = sqlInValuesExpression.ExpectedType;
				SqlInOperator inExpression = SqlQueryFactory.CreateInExpression(left, right, negated, expectedType);
				base.Visit((SqlInValuesExpression)inExpression);
			}

			public override void Visit(SqlWhereClause whereClause)
			{
				// A bare column prints WHERE col = TRUE, and a constant FALSE prints WHERE 1 = 0.
				// A constant TRUE or NULL prints no WHERE at all, since Value == false is false
				// for both. Anything else goes to the base.
				SqlExpression whereClauseExpression = whereClause.Expression;
				SqlColumnName columnName = whereClauseExpression as SqlColumnName;
				if (columnName != null)
				{
					Append(" WHERE ");
					whereClauseExpression.Accept(this);
					Append(" = TRUE");
					return;
				}

				SqlTruthValue truthValue = whereClauseExpression as SqlTruthValue;
				if (truthValue != null)
				{
					if (truthValue.Value == false)
					{
						Append(" WHERE 1 = 0");
						return;
					}
				}
				else
				{
					base.Visit(whereClause);
				}
			}

			/// <summary>
			/// Invariant culture keeps locale grouping out of the row count, so 1000 prints as
			/// LIMIT 1000.
			/// </summary>
			protected override void AppendTopClause(int numberOfRows)
			{
				Append(" LIMIT ");
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
			}

			/// <summary>
			/// Each character that is not a letter, digit or underscore becomes two underscores, so
			/// my-table.x becomes my__table__x. The result is used both for aliases and for the
			/// table prefixes of columns.
			/// </summary>
			static string SimplifyTableName(string tableName)
			{
				var stringBuilder = new StringBuilder();
				foreach (char c in tableName.ToCharArray())
				{
					if (char.IsLetterOrDigit(c) || (c == '_'))
					{
						stringBuilder.Append(c);
					}
					else
					{
						stringBuilder.Append("__");
					}
				}
				return stringBuilder.ToString();
			}

			void AppendJoinOperationWithParentheses(SqlJoinOperation joinOperation, string joinType)
			{
				// Each join opens a new indentation level on a new line and pops it at the end.
				// Nested joins on either side recurse through these overrides at deeper levels.
				// When a condition is present, ON wraps it in parentheses.
				AppendNewLine();
				PushLevel();
				IndentSection();

				joinOperation.Left.Accept(this);

				AppendWithPadding(joinType, true, true);
				joinOperation.Right.Accept(this);

				if (joinOperation.Condition != null)
				{
					Append(" ON ");

					AppendLeftParenthesis();
					joinOperation.Condition.Accept(this);
					AppendRightParenthesis();
				}

				PopLevel();
			}

			void ComplicateSimpleQuery(SqlQuery query)
			{
				// Acts only when FROM is one plain table, with no DISTINCT, GROUP BY or ORDER BY,
				// with no WHERE or only a constant one, and with every column having an external
				// type name. Item1 serves as the column name and Item2 as its type name.
				IList<Tuple<string, string>> externalTypeNames = HortonworksAdapterConnection.GetExternalTypeNames(query);

				if (query.FromClause.TableReference is SqlTableNameReference &&
					!query.SelectClause.Distinct &&
					(query.WhereClause == null || query.WhereClause.Expression is SqlConstantValue) &&
					query.GroupByClause == null &&
					query.OrderByClause == null &&
					externalTypeNames.All(m => !string.IsNullOrEmpty(m.Item2)))
				{
					string[] specialTypeNames = {"CHAR", "VARCHAR"};

					// Text is added only if some column is CHAR or VARCHAR. It tests the first
					// listed column, not necessarily a CHAR one, with (x is null or x is not
					// null), which holds for every row and so filters nothing.
					if (externalTypeNames.Any(m => specialTypeNames.Contains(m.Item2.ToUpperInvariant())))
					{
						// The alias, or the table name when there is no alias, is simplified the same
						// way as in the FROM clause.
						var tableReference = (SqlTableNameReference) query.FromClause.TableReference;
						string tableName = SimplifyTableName(string.IsNullOrEmpty(tableReference.Alias) ? tableReference.TableName.Name : tableReference.Alias);
						string columnName = externalTypeNames.First(m => !string.IsNullOrEmpty(m.Item2)).Item1;

						// A constant TRUE or NULL WHERE writes no clause, so the condition then starts
						// the WHERE; after any other constant WHERE it is joined with AND.
						var whereTruthValue = query.WhereClause?.Expression as SqlTruthValue;
						Append(query.WhereClause == null || (whereTruthValue != null && whereTruthValue.Value != false) ? " WHERE " : " AND ");
						Append("(");

						AppendIdentifier(tableName);
						Append(".");
						AppendIdentifier(columnName);
						Append(" is null");

						Append(" or ");

						AppendIdentifier(tableName);
						Append(".");
						AppendIdentifier(columnName);
						Append(" is not null");

						Append(")");
					}
				}
			}
		}
	}
}
