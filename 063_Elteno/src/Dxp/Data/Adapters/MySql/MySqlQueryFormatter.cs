using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    /// <summary>
    /// Converts a SqlTreeNode to a SQL query string.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A query formatter converts a SqlTreeNode into a SQL string representation suitable for
    /// consumption by an external data source.  The formatter needs to know which data source(s)
    /// the query is intended for.  The formatter uses a simple visitor pattern to traverse the
    /// tree and generate the output query which is equivalent to the input query.  The formatter
    /// may also use query analysis and transformation to prepare the query, e.g. ensuring that
    /// column aliases are unique, etc.
    /// </para>
    /// </remarks>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This is an exception")]
    internal static class MySqlQueryFormatter
    {
        /// <overloads>
        /// <summary>
        /// Format a query into a SQL statement.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Format a query into a SQL statement.
        /// </summary>
        /// <param name="query">The query node to format as a SQL query string.</param>
        /// <param name="schema">The schema of the SQL source the query is intended for.</param>
        /// <returns>
        /// A SQL query string for the query, optimized for the supplied schema.
        /// </returns>
        public static string FormatQuery(SqlQuery query, DataSchema schema)
        {
            // Plain formatting: prepared statement mode is off, so every constant is written
            // inline as a literal.
            MySqlQueryFormatterVisitor visitor = new MySqlQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.None);
            return visitor.FormatQuery(query);
        }

        /// <summary>
        /// Format any node into SQL fragment.
        /// </summary>
        /// <param name="node">The node to format as SQL.</param>
        /// <returns>A SQL expression for the node.</returns>
        public static string Format(SqlTreeNode node)
        {
            // With no schema and an empty parameter collection, this visitor is only fit for
            // standalone fragments; schema lookups such as custom query tables assume a schema.
            var visitor = new MySqlQueryFormatterVisitor(null, SqlQueryFactory.CreateParameterCollection(), SqlQueryFormatter.PreparedStatementMode.None);
            node.Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Format a query into a SQL statement, using prepared statement formatting.
        /// </summary>
        /// <param name="query">The query node to format as a SQL query string.</param>
        /// <param name="schema">The schema of the SQL source the query is intended for.</param>
        /// <param name="parameters">The parameters that are used in the prepared statement.</param>
        /// <returns>
        /// A SQL query string for the query, optimized for the supplied schema.
        /// </returns>
        public static string FormatQueryQuestionMark(SqlQuery query, DataSchema schema, out Dictionary<string, SqlConstantValue> parameters)
        {
            // Question mark mode collects constants into PreparedStatementValues while formatting,
            // so they can be read only after FormatQuery has run.
            var queryFormatterVisitor = new MySqlQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark);

            string result = queryFormatterVisitor.FormatQuery(query);
            parameters = new Dictionary<string, SqlConstantValue>();
            // Later entries with the same key overwrite earlier ones, so the dictionary keeps one
            // value per key.
            foreach (var keyValue in queryFormatterVisitor.PreparedStatementValues)
            {
                parameters[keyValue.Item1] = keyValue.Item2;
            }

            return result;
        }

        private class MySqlQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Initializes a new instance of the <c>QueryFormatterVisitor</c> class.
            /// </summary>
            public MySqlQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, SqlQueryFormatter.PreparedStatementMode mode)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote,
                    SqlQueryFormatter.Formatting.None, mode, schema, parameters)
            {
            }

            public override void Visit(SqlTruthValue value)
            {
                // In prepared statement mode the value becomes a placeholder and nothing else is
                // appended.
                if (TryFormatForPreparedStatement(value))
                {
                    return;
                }

                // SqlTruthValue is a handling of row-existentiality.
                // Example: WITH A as (SELECT 1,NULL UNION ALL SELECT 2,2)
                //          SELECT      A1,A2,A3
                //          FROM        A
                //          LEFT JOIN   A AS B
                //          ON          A.A1=B.A1
                //          ON          A.A2=B.A2
                //
                // The left join condition A.A2=B.A2 will be translated to an inner join condition
                // with the boolean expressions are needed to preserve the left join semantics.
                // A.A2=B.A2 AND
                // CASE WHEN B.A1 IS NOT NULL THEN B.A1
                //      WHEN B.A2 IS NOT NULL THEN B.A2
                //      ELSE TRUE
                //      END
                if (value.Value.HasValue)
                {
                    // A truth value with no value is written as NULL, keeping three-valued logic
                    // instead of collapsing to FALSE.
                    Append(value.Value.Value ? "TRUE" : "FALSE");
                }
                else
                {
                    Append("NULL");
                }
            }

            /// <inheritdoc />
            public override void Visit(SqlTableName tableName)
            {
                DataTableSchema tableSchema;
                if (DataSchema.Tables.TryGet(tableName.Name, out tableSchema) && tableSchema.IsCustomQuery)
                {
                    Append("(");
                    // Custom query text is inlined verbatim and cannot take placeholders, so
                    // prepared statement mode is turned off while it is written and restored
                    // afterwards.
                    var savedMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);

                    FormatCustomQuery(tableSchema.CustomQuery);

                    SetPreparedStatementMode(savedMode);
                    Append(")");
                }
                else
                {
                    base.Visit(tableName);
                }
            }

            /// <inheritdoc />
            public override void Visit(SqlInValuesExpression sqlInValuesExpression)
            {
                // MySql does not support any comparison operators on RowValueExpressions.
                // Instead we need to transform the IN expression into one without RowValueExpression.
                if (sqlInValuesExpression.ExpectedType != null)
                {
                    var left = sqlInValuesExpression.Left;
                    var right = sqlInValuesExpression.Right;
                    // A single boolean in the list rewrites "col IN (TRUE)" as a numeric test on
                    // the column, since booleans are compared as 0 and non-zero here.
                    if (right.Count == 1 && right[0].ExpectedType == DataValueType.Bool)
                    {
                        var column = left as SqlColumnName;
                        var sqlBool = (SqlTruthValue)right[0];
                        if (column != null && column.ExpectedType != null && column.ExpectedType.Equals(DataValueType.Bool))
                        {
                            // The reference is built from the raw names without escaping back
                            // quotes inside them.
                            string reference = string.Format(CultureInfo.InvariantCulture, "`{0}`.`{1}`", column.TableName, column.ColumnName);
                            if (sqlBool.Image == "TRUE")
                            {
                                // Non-negated TRUE also excludes NULL rows explicitly; negated
                                // TRUE matches only rows equal to 0, so NULL rows drop out as
                                // well.
                                Append(sqlInValuesExpression.Negated ? $" {reference} = 0" : $" {reference} IS NOT NULL AND {reference} <> 0");
                            }
                            else
                            {
                                Append(sqlInValuesExpression.Negated ? $" {reference} <> 0" : $" {reference} = 0 ");
                            }
                        }
                        else
                        {
                            base.Visit(sqlInValuesExpression);
                        }
                    }
                    else if (right.Count == 2 && right[0].ExpectedType == DataValueType.Bool && right[1].ExpectedType == DataValueType.Bool)
                    {
                        var sqlBool1 = (SqlTruthValue)right[0];
                        var sqlBool2 = (SqlTruthValue)right[1];
                        // A list holding both TRUE and FALSE matches any non-null value; the
                        // negated form never matches and is emitted as the comparison TRUE = FALSE.
                        if (!sqlInValuesExpression.Negated && ((sqlBool1.Image == "FALSE" && sqlBool2.Image == "TRUE") || (sqlBool2.Image == "FALSE" && sqlBool1.Image == "TRUE")))
                        {
                            AppendLeftParenthesis();
                            left.Accept(this);
                            Append(" IS NOT NULL");
                            AppendRightParenthesis();
                        }
                        else if ((sqlBool1.Image == "FALSE" && sqlBool2.Image == "TRUE") || (sqlBool2.Image == "FALSE" && sqlBool1.Image == "TRUE"))
                        {
                            SqlTruthValue tru = SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool);
                            SqlTruthValue fals = SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool);
                            var expression = SqlQueryFactory.CreateEqualsExpression(tru, fals, DataValueType.Bool);
                            // The cast selects the binary expression overload so the comparison is
                            // written by the normal binary path.
                            Visit((SqlBinaryExpression)expression);
                        }
                        else
                        {
                            base.Visit(sqlInValuesExpression);
                        }
                    }
                    else
                    {
                        base.Visit(sqlInValuesExpression);
                    }
                }
                else
                {
                    base.Visit(sqlInValuesExpression);
                }
            }

            public override void Visit(SqlFloatingPointValue value)
            {
                // The "R" round-trip format keeps full double precision; GetImage then forces a
                // decimal point.
                string image = GetImage(value.Value, "R");
                Append(image);
            }

            public override void Visit(SqlStringValue value)
            {
                AppendStringLiteralEscapeCharacter();
                // Backslashes are doubled before quotes are escaped; in the other order the
                // backslash added for a quote would itself be doubled and the quote would end the
                // literal. For example, a'b\c becomes a\'b\\c.
                var escapedValue = value.Value.ReplaceOrdinal(@"\", @"\\").ReplaceOrdinal("'", @"\'");
                Append(escapedValue);
                AppendStringLiteralEscapeCharacter();
            }

            /// <summary>
            /// Visit a set function call.
            /// </summary>
            /// <param name="call">The call.</param>
            public override void Visit(SqlSetFunctionCall call)
            {
                SqlSetFunctionCall rewrittenCall;
                // FIRST and LAST have no MySQL equivalent and become MIN and MAX, which pick by
                // value rather than by row order.
                switch (call.Name.ToUpperInvariant())
                {
                    case "FIRST":
                        rewrittenCall = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    case "LAST":
                        rewrittenCall = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    default:
                        rewrittenCall = call;
                        break;
                }

                base.Visit(rewrittenCall);
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                string functionName = sqlFunctionCall.Name.ToUpperInvariant();
                var newFunctionCall = sqlFunctionCall;

                switch (functionName)
                {
                    case "SN":
                        // SN maps to COALESCE, and LEFTSTRING and RIGHTSTRING to LEFT and RIGHT,
                        // with parameters and type kept.
                        newFunctionCall = SqlQueryFactory.CreateFunctionCall("COALESCE", newFunctionCall.Parameters, newFunctionCall.ExpectedType);
                        break;
                    case "LEFTSTRING":
                        newFunctionCall = SqlQueryFactory.CreateFunctionCall("LEFT", newFunctionCall.Parameters, newFunctionCall.ExpectedType);
                        break;
                    case "RIGHTSTRING":
                        newFunctionCall = SqlQueryFactory.CreateFunctionCall("RIGHT", newFunctionCall.Parameters, newFunctionCall.ExpectedType);
                        break;
                    default:
                        break;
                }
                base.Visit(newFunctionCall);
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                // In MySql CAST can only target certain data types.  Supported Targets are Binary, Char, Date, DateTime, Time, Decimal, Signed (integer) and Unsigned (integer).
                // Floats, Doubles, DateTimeOffsets seems to cause errors - we try to rewrite them into Ints.
                //
                // Consider the following query: SELECT CAST(COALESCE((SELECT CAST(0 AS DOUBLE)), 0) AS DOUBLE) AS "Expr1"
                // The COALESCE function was rewritten to this before we get here: (SELECT CASE WHEN NOT A1 IS NULL THEN A1 ELSE 0 END) AS A0 FROM(SELECT CAST(0 AS DOUBLE) AS A1) AS A2)
                // This errors with SQL error near 'A0 FROM(SELECT CAST(0 AS DOUBLE) AS A1' - so we rewrite to CAST(0 AS DECIMAL) instead.
                if (sqlCastExpression.DataType is SqlDoubleType ||
                    sqlCastExpression.DataType is SqlIntegerType ||
                    sqlCastExpression.DataType is SqlDecimalType ||
                    sqlCastExpression.DataType is SqlLongType)
                {
                    // Without an expected type for the operand, the numeric cast falls through to
                    // the base formatting below.
                    if (sqlCastExpression.Expression.ExpectedType != null)
                    {
                        Append("CAST");
                        AppendLeftParenthesis();
                        sqlCastExpression.Expression.Accept(this);
                        Append(" AS ");

                        var castTarget = sqlCastExpression.Expression.ExpectedType;

                        // The target is chosen from the operand's type, not the requested cast
                        // type. DECIMAL(9,0) has no fractional digits, so a Float operand such as
                        // 2.5 is rounded to an integer.
                        if (castTarget.Equals(DataValueType.Int) || castTarget.Equals(DataValueType.Float))
                        {
                            // Integer and Float expressions are cast to a Decimal instead.
                            Append("DECIMAL(9,0)");
                        }
                        else
                        {
                            sqlCastExpression.DataType.Accept(this);
                        }

                        AppendRightParenthesis();
                        return;
                    }
                }

                // CHAR is written with no length, so the result is not bounded as a VARCHAR length
                // would be.
                if (sqlCastExpression.DataType is SqlVarcharType)
                {
                    // MySql will not accept VarChars as a Cast target.
                    Append("CAST");
                    AppendLeftParenthesis();
                    sqlCastExpression.Expression.Accept(this);
                    Append(" AS ");
                    Append(" CHAR");
                    AppendRightParenthesis();
                    return;
                }

                base.Visit(sqlCastExpression);
            }

            /// <summary>
            /// Visit a selection clause.
            /// </summary>
            /// <param name="selectClause">The select clause.</param>
            public override void Visit(SqlSelectClause selectClause)
            {
                IndentSection();
                Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");

                if (selectClause.Columns.Count > 0)
                {
                    AppendColumnReferences(selectClause.Columns);
                }
                else
                {
                    Append("*");
                }
            }

            /// <summary>
            /// Visit a query node.
            /// </summary>
            /// <param name="query">The query node.</param>
            public override void Visit(SqlQuery query)
            {
                // The base writes the query first; the row limit is appended afterwards as a
                // trailing LIMIT, because MySQL has no TOP keyword after SELECT.
                base.Visit(query);

                if (query.SelectClause != null)
                {
                    if (query.SelectClause.TopClause.HasValue)
                    {
                        AppendTopClause(query.SelectClause.TopClause.Value);
                    }
                }
            }

            /// <summary>
            /// Visits a <c>SqlTableNameReference</c> and appends the quoted table name
            ///  to the output.
            /// </summary>
            /// <param name="tableName">The table name.</param>
            public override void Visit(SqlTableNameReference tableName)
            {
                tableName.TableName.Accept(this);
                // Without an alias the table name is repeated as its own alias, so every table
                // reference has an AS clause.
                if (string.IsNullOrEmpty(tableName.Alias))
                {
                    Append(" AS ");
                    AppendLeftEscapeCharacter();
                    Append(tableName.TableName.Name);
                    AppendRightEscapeCharacter();
                }
                else
                {
                    Append(" AS ");
                    AppendLeftEscapeCharacter();
                    Append(tableName.Alias);
                    AppendRightEscapeCharacter();
                }
            }

            /// <summary>
            /// Visit a row value expression.
            /// </summary>
            /// <param name="sqlRowValueExpression">The row value expression.</param>
            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                AppendLeftParenthesis();
                AppendCommaSeparated(sqlRowValueExpression.Components);
                AppendRightParenthesis();
            }

            /// <summary>
            /// Appends a Top Clause to the output.
            /// </summary>
            /// <param name="numberOfRows">The number of rows.</param>
            protected override void AppendTopClause(int numberOfRows)
            {
                Append(" LIMIT ");
                Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Converts a valid input parameter with the specified format to
            /// a string.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="format">The format string.</param>
            /// <returns>A string representing the specified value.</returns>
            private static string GetImage(double value, string format)
            {
                // With "R", large or small magnitudes come out in exponent form, such as 1E+20,
                // which has no decimal point.
                string image = value.ToString(format, CultureInfo.InvariantCulture);

                // The result must contain a decimal point, even if it is zero
                // to be interpreted as a floating point number.
                if (!image.ContainsOrdinal('.'))
                {
                    var exp = image.IndexOfAny(new char[] { 'e', 'E' });
                    if (exp == -1)
                    {
                        // 5 becomes 5.0, and 1E+20 becomes 1.0E+20, with the point placed before
                        // the exponent.
                        image = image + ".0";
                    }
                    else
                    {
                        image = image.Substring(0, exp) + ".0" + image.Substring(exp);
                    }
                }

                return image;
            }
        }
    }
}
