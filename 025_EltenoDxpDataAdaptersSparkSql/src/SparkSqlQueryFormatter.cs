/*
 * Turns a SqlQuery tree into Spark SQL text. FormatQuery builds a visitor bound to the target
 * system, the schema and the query's own parameters, and that visitor walks the tree. It overrides
 * the shared formatter wherever Spark SQL differs: backtick identifiers, question-mark positional
 * parameters, a trailing LIMIT instead of TOP, explicit "= true" after bare boolean columns, and
 * rewrites of functions and aggregates that Spark lacks. The system value only changes how string
 * literals are escaped. The schema decides whether a table is written as an inlined custom query,
 * qualified by a database, or left to the base formatter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    internal static class SparkSqlQueryFormatter
    {
        public static string FormatQuery(SqlQuery query, DataSchema schema, SparkSqlSystem system)
        {
            // The parameter collection comes from the query, so string and truth values can become
            // "?" placeholders through TryFormatForPreparedStatement.
            var visitor = new SparkSqlQueryFormatterVisitor(system, schema, query.Parameters);
            return visitor.FormatQuery(query);
        }

        // SqlQueryVisitor instance that formats a SQL SqlQuery for Spark SQL expectations
        private class SparkSqlQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Read only when escaping string literals, to tell SnappyData apart from other Spark
            /// systems.
            /// </summary>
            private readonly SparkSqlSystem system;

            /// <summary>
            /// Initializes a new instance of the <see cref="SparkSqlQueryFormatterVisitor"/> class.
            /// </summary>
            /// <param name="system">The SparkSql system.</param>
            /// <param name="schema">Database schema.</param>
            /// <param name="parameters">The SqlQuery parameter collection.</param>
            public SparkSqlQueryFormatterVisitor(SparkSqlSystem system, DataSchema schema, SqlParameterCollection parameters)
                : base(
                    SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick, 
                    SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, 
                    SqlQueryFormatter.Formatting.None, 
                    SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark, 
                    schema, 
                    parameters)
            {
                this.system = system;
            }

            public override void Visit(SqlQuery query)
            {
                // The row limit is written after the base formatter has produced the whole query,
                // so it ends up as a trailing " LIMIT n". The SELECT override below never writes
                // TOP.
                base.Visit(query);
                if (query.SelectClause.TopClause.HasValue)
                {
                    AppendTopClause(query.SelectClause.TopClause.Value);
                }
            }

            public override void Visit(SqlSelectClause selectClause)
            {
                IndentSection();
                Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
                // An empty column list gives "SELECT *" or "SELECT DISTINCT *".
                if (selectClause.Columns.Count > 0)
                {
                    AppendColumnReferences(selectClause.Columns);
                }
                else
                {
                    Append("*");
                }
            }

            public override void Visit(SqlWhereClause whereClause)
            {
                // Both TRUE and a null truth value write nothing, so the WHERE clause drops out
                // entirely. Only FALSE produces output.
                if (whereClause.Expression is SqlTruthValue)
                {
                    // SparkSql does not allow a bare boolean expression in the where statement.  
                    // Omit WHERE TRUE and replace WHERE FALSE with WHERE 1=0.
                    if (((SqlTruthValue)whereClause.Expression).Value == false)
                    {
                        Append(" WHERE 1=0");
                    }
                }
                // WHERE BOOLEAN_COLUMN is not valid syntax in SparkSql.
                else if (whereClause.Expression is SqlColumnName)
                {
                    // Gives, for example, " WHERE `t`.`flag` = true".
                    Append(" WHERE ");
                    whereClause.Expression.Accept(this);
                    Append(" = true");
                }
                else
                {
                    base.Visit(whereClause);
                }
            }

            public override void Visit(SqlGroupByClause groupByClause)
            {
                // Keeps the first of each set of structurally equal expressions and preserves
                // their order. For example, GROUP BY a, b, a is written as GROUP BY a, b.
                List<SqlColumnReference> uniqueColumns = new List<SqlColumnReference>();
                foreach (SqlColumnReference column in groupByClause.Columns)
                {
                    if (
                        !uniqueColumns.Any(
                            t => t.Expression.StructuralCompareTo(column.Expression) == 0))
                    {
                        uniqueColumns.Add(column);
                    }
                }

                var group = SqlQueryFactory.CreateGroupByClause(uniqueColumns);
                base.Visit(group);
            }

            public override void Visit(SqlStringValue value)
            {
                // When the value is sent as a placeholder, no literal is written.
                if (TryFormatForPreparedStatement(value))
                {
                    return;
                }

                Append("'");

                // SnappyData only doubles single quotes, so O'Brien becomes 'O''Brien'.
                if (system == SparkSqlSystem.SnappyData)
                {
                    Append(Strings.ReplaceOrdinal(value.Value, "'", "''"));
                }
                else
                {
                    // Backslashes are doubled before quotes are escaped with a backslash. If the
                    // order were reversed, the escaping backslash would be doubled too. For
                    // example, a\b'c becomes 'a\\b\'c'.
                    Append(Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(value.Value, "\\", "\\\\"), "'", "\\'"));
                }

                Append("'");
            }

            public override void Visit(SqlTruthValue value)
            {
                if (TryFormatForPreparedStatement(value))
                {
                    return;
                }

                // A truth value with no value is written as NULL.
                if (value.Value.HasValue)
                {
                    Append(value.Value.Value ? "TRUE" : "FALSE");
                }
                else
                {
                    Append("NULL");
                }
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                switch (sqlFunctionCall.Name.ToUpperInvariant())
                {
                    case "SN":
                        // SN becomes COALESCE with the same parameters and expected type. It is
                        // visited through this visitor, so the coalesce override below applies to
                        // it.
                        var coalsce = SqlQueryFactory.CreateCoalesceFunction(sqlFunctionCall.Parameters,
                            sqlFunctionCall.ExpectedType);
                        coalsce.Accept(this);
                        break;
                    case "WEEK":
                        // WEEK becomes WeekOfYear with the same parameters, written by the base
                        // formatter.
                        var weekOfYear = SqlQueryFactory.CreateFunctionCall("WeekOfYear", sqlFunctionCall.Parameters,
                            sqlFunctionCall.ExpectedType);
                        base.Visit(weekOfYear);
                        break;
                    case "QUARTER":
                        // Writes Floor((Month(x) - 1) / 3 + 1). For month 5 this is (5 - 1) / 3 +
                        // 1 = 2.33, which floors to 2. For month 12 it is 11 / 3 + 1 = 4.67, which
                        // floors to 4.
                        Append("Floor");
                        AppendLeftParenthesis();
                        AppendLeftParenthesis();
                        Append("Month");
                        AppendLeftParenthesis();
                        foreach (var column in sqlFunctionCall.Parameters)
                        {
                            column.Accept(this);
                        }
                        AppendRightParenthesis();
                        Append(" - 1");
                        AppendRightParenthesis();
                        Append(" / 3 + 1");
                        AppendRightParenthesis();
                        break;
                    default:
                        base.Visit(sqlFunctionCall);
                        break;
                }
            }

            public override void Visit(SqlDateTimeType type)
            {
                // Every datetime type is written as TIMESTAMP.
                Append("TIMESTAMP");
            }

            public override void Visit(SqlDoubleType type)
            {
                Append("DOUBLE");
            }

            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                string name = binaryOperatorExpression.OperatorName.ToUpper(CultureInfo.InvariantCulture);
                // AND and OR are always parenthesized. A bare column operand gets "=true", giving
                // for example (`t`.`a`=true AND `t`.`b` > 1). All other operators use the base
                // formatting.
                if (name == "AND" || name == "OR")
                {
                    AppendLeftParenthesis();
                    binaryOperatorExpression.Left.Accept(this);
                    // if operand is boolean column need to add = true
                    if (binaryOperatorExpression.Left is SqlColumnName)
                    {
                        Append("=true");
                    }
                    Append(string.Concat(" ", name, " "));
                    binaryOperatorExpression.Right.Accept(this);
                    // if operand is boolean column need to add = true
                    if (binaryOperatorExpression.Right is SqlColumnName)
                    {
                        Append("=true");
                    }
                    AppendRightParenthesis();
                }
                else
                {
                    base.Visit(binaryOperatorExpression);
                }
            }

            public override void Visit(SqlSetFunctionCall call)
            {
                switch (call.Name.ToUpperInvariant())
                {
                    case "FIRST":
                        // FIRST and LAST are swapped for non-distinct MIN and MAX. The swapped
                        // call is then written by the base formatter below.
                        call = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    case "LAST":
                        call = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    case "AVG":
                        // AVG is written as (SUM(x)/COUNT(x)) and returns early, so the base
                        // formatter never writes it.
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
                        break;
                }

                base.Visit(call);
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                if (sqlCastExpression.DataType is SqlDecimalType)
                {
                    // Decimal casts become DOUBLE casts. The rebuilt cast is passed through this
                    // same override before it is written.
                    var doubleCast = SqlQueryFactory.CreateCast(sqlCastExpression.Expression, "DOUBLE",
                        DataValueType.Double);
                    Visit(doubleCast);
                }
                else if (sqlCastExpression.DataType is SqlVarcharType)
                {
                    // Varchar casts become VARCHAR(50) casts with a string expected type.
                    var stringCast = SqlQueryFactory.CreateCast(sqlCastExpression.Expression, "VARCHAR(50)",
                        DataValueType.String);
                    Visit(stringCast);
                }
                else
                {
                    base.Visit(sqlCastExpression);
                }
            }

            public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
            {
                if (sqlCoalesceExpression.Parameters.Count > 0)
                {
                    // If all the parameters are null then we want to just return the first null we encounter. If we don't
                    // check this we will return a string "null".
                    if (sqlCoalesceExpression.Parameters.All(m => m is SqlNull))
                    {
                        sqlCoalesceExpression.Parameters[0].Accept(this);
                        return;
                    }
                }

                base.Visit(sqlCoalesceExpression);
            }

            public override void Visit(SqlLikeExpression sqlLikeExpression)
            {
                // Only literal patterns are handled here. The pattern is written like any string
                // value, so backslashes in it still reach LIKE as escape characters.
                SqlStringValue pattern = sqlLikeExpression.Pattern as SqlStringValue;
                if (pattern == null)
                {
                    base.Visit(sqlLikeExpression);
                    return;
                }

                // Any match expression other than a column or a string literal is wrapped in
                // parentheses before LIKE.
                var parentheses =
                    !(sqlLikeExpression.MatchExpression is SqlColumnName || sqlLikeExpression.MatchExpression is SqlStringValue);
                if (parentheses)
                {
                    AppendLeftParenthesis();
                }
                sqlLikeExpression.MatchExpression.Accept(this);
                if (parentheses)
                {
                    AppendRightParenthesis();
                }
                if (sqlLikeExpression.Negated)
                {
                    Append(" NOT");
                }
                Append(" LIKE ");
                // The pattern goes through Visit(SqlStringValue), so it gets the same placeholder
                // and escaping rules as any other string.
                pattern.Accept(this);
            }

            public override void Visit(SqlTableNameReference tableName)
            {
                // Written as the table, a space and then an alias. With no alias, the table's own
                // name is used as the alias.
                tableName.TableName.Accept(this);
                var name = tableName.TableName.Name;
                Append(" ");

                // table aliases cannot contain spaces.
                AppendIdentifier(string.IsNullOrEmpty(tableName.Alias)
                                    ? name
                                    : Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(tableName.Alias, " ", "__"), "#", "___"));
            }

            public override void Visit(SqlTableName tableName)
            {
                DataTableSchema tableSchema;

                // Only tables found in the schema can be inlined or qualified by database. Unknown
                // names fall back to the base formatter.
                if (DataSchema.Tables.TryGet(tableName.Name, out tableSchema))
                {
                    if (tableSchema.IsCustomQuery)
                    {
                        Append("(");
                        // A custom-query table is written as its own query text in parentheses, in
                        // place of a table name.
                        FormatCustomQuery(tableSchema.CustomQuery);
                        Append(")");
                    }
                    else if (tableSchema.Attributes.TryGetValue("DATABASE", out string databaseName))
                    {
                        // A DATABASE attribute gives a qualified name such as `db`.`table`.
                        AppendIdentifier(databaseName);
                        Append(".");
                        AppendIdentifier(tableName.Name);
                    }
                    else
                    {
                        base.Visit(tableName);
                    }
                }
                else
                {
                    base.Visit(tableName);
                }
            }

            public override void Visit(SqlSubqueryTableReference subqueyTableReference)
            {
                AppendLeftParenthesis();
                subqueyTableReference.Subquery.Accept(this);
                AppendRightParenthesis();
                if (!string.IsNullOrEmpty(subqueyTableReference.Alias))
                {
                    Append(" ");
                    // Uses the same replacements as table aliases, so outer column qualifiers
                    // match the alias written here.
                    AppendIdentifier(Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(subqueyTableReference.Alias, " ", "__"), "#", "___"));
                }
            }

            public override void Visit(SqlColumnName columnName)
            {
                // The table part is cleaned the same way as aliases, so it names the alias written
                // for that table. In the column part only spaces are replaced. For example, `Order
                // Lines`.`Unit Price` becomes `Order__Lines`.`Unit__Price`.
                AppendIdentifier(Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(columnName.TableName, " ", "__"), "#", "___"));
                Append(".");
                AppendIdentifier(Strings.ReplaceOrdinal(columnName.ColumnName, " ", "__"));
            }

            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                AppendLeftParenthesis();
                // Written as a parenthesized, comma-separated list, such as (a, b).
                AppendCommaSeparated(sqlRowValueExpression.Components);
                AppendRightParenthesis();
            }

            protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
            {
                // Counts down so that a comma follows every column except the last.
                int count = columnReferences.Count;
                foreach (SqlColumnReference column in columnReferences)
                {
                    column.Expression.Accept(this);

                    if (!string.IsNullOrEmpty(column.Alias))
                    {
                        Append(" ");
                        // In column aliases, spaces become "__" but "#" is kept.
                        AppendIdentifier(Strings.ReplaceOrdinal(column.Alias, " ", "__"));
                    }
                    if (--count > 0)
                    {
                        Append(", ");
                    }
                }
            }

            protected override void AppendTopClause(Int32 numberOfRows)
            {
                // Invariant culture keeps the number free of group separators, for example LIMIT
                // 1000.
                Append(" LIMIT ");
                Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
