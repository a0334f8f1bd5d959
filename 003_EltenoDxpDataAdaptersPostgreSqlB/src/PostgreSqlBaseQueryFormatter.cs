using System;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    /// <summary>
    /// Emits PostgreSQL-flavoured SQL on one line, quoting identifiers in double quotes and, by
    /// default, sending values as prepared-statement parameters.
    /// </summary>
    internal class PostgreSqlBaseQueryFormatter : SqlQueryFormatterVisitor
    {
        /// <summary>
        /// Set once FormatQuery finds the FROM target is a table with a custom definition; from
        /// then on the table reference gets no alias and column names are written unqualified.
        /// </summary>
        private bool isJustProcedure;
        public PostgreSqlBaseQueryFormatter(DataSchema schema, SqlParameterCollection parameters, SqlQueryFormatter.StringLiteralEscapeCharacterType stringLiteralEscapeCharacter = default(SqlQueryFormatter.StringLiteralEscapeCharacterType))
                        : base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, stringLiteralEscapeCharacter, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark, schema, parameters)
        {
        }

        /// <summary>
        /// Formats a select query into SQL syntax.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The resulting sql syntax expression for the select query.</returns>
        public virtual string FormatQuery(SqlQuery query)
        {
            // test if it is an "interesting" subset of SQL that can be a prepared statement or not
            // if it is not, we can not use prepared statements
            if (!SupportsPreparedStatements(query))
            {
                // The switch happens before any text is produced, so every value in this query is
                // written inline.
                SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
            }

            // if the where part is a procedure with parameters, dont use parameters but inline them
            if ((query.FromClause.TableReference as SqlTableNameReference) is SqlTableNameReference reference 
                && DataSchema != null)
            {
                // Only a plain table-name reference is checked; joins and subqueries in the FROM
                // clause leave isJustProcedure false.
                if (DataSchema.Tables.TryGet(reference.TableName.Name, out var customTable) && customTable.SupportsCustomDefinition)
                {
                    isJustProcedure = true;
                }
            }
            // isJustProcedure is never reset, so an instance should format just one such query.
            return base.FormatQuery(query);
        }

        /// <summary>
        /// Visits a select query
        /// </summary>
        /// <param name="query">Query to visit.</param>
        public override void Visit(SqlQuery query)
        {
            // The base visit writes the whole query first, so the LIMIT always ends up after ORDER
            // BY and every other clause.
            base.Visit(query);

            if (query.SelectClause != null)
            {
                if (query.SelectClause.TopClause != null)
                {
                    AppendTopClause(query.SelectClause.TopClause.Value);
                }
            }
        }

        /// <summary>
        /// Visits the select clauses for a select query.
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
                // Select all columns
                Append("*");
            }
        }

        /// <summary>
        /// Visits a table name.
        /// </summary>
        /// <param name="tableName">Table name to visit.</param>
        public override void Visit(SqlTableName tableName)
        {
            // Tables the schema doesn't know, or any table when there is no schema, fall back to
            // the base formatting.
            if (DataSchema != null && DataSchema.Tables.TryGet(tableName.Name, out var tableSchema))
            {
                if (tableSchema.IsCustomQuery)
                {
                    // A custom query is embedded as a subquery with its values inline, and the
                    // previous mode is restored afterwards so the rest of the statement keeps its
                    // own mode.
                    SqlQueryFormatter.PreparedStatementMode psm = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
                    Append("(");
                    FormatCustomQuery(tableSchema.CustomQuery);
                    Append(")");
                    SetPreparedStatementMode(psm);
                }
                else
                {
                    // do we need to append catalog definitions?
                    if (!string.IsNullOrEmpty(tableSchema.Group))
                    {
                        AppendGroupIdentifiers(tableSchema);
                    }

                    string displayName = tableSchema.DisplayName;

                    // A dotted display name keeps only its last segment, since the group is
                    // prepended separately; "sales.orders" becomes "orders". A leading dot (index
                    // 0) is left as is.
                    if (tableSchema.DisplayName.IndexOfOrdinal('.') > 0)
                    {
                        displayName = tableSchema.DisplayName.Split('.').Last();
                    }

                    AppendIdentifier(displayName);

                    if (tableSchema.SupportsCustomDefinition)
                    {
                        // add parameters
                        Append("(");
                        // One "?" placeholder is written per parameter, in the collection's order,
                        // and each gets a matching entry in PreparedStatementValues. Only the
                        // first constant of each parameter value is bound.
                        int cnt = 0;
                        foreach (var param in  Parameters)
                        {
                            if (cnt++ > 0)
                                Append(", ");
                           
                            Append("?");

                            PreparedStatementValues.Add(new Tuple<string, SqlConstantValue>(param.Key, param.Value.AsSqlConstantValues().First()));
                        }
                        Append(")");
                    }
                }
            }
            else
            {
                base.Visit(tableName);
            }
        }

        /// <summary>
        /// Visits a table name reference.
        /// </summary>
        /// <param name="tableNameReference">Table name reference to visit.</param>
        public override void Visit(SqlTableNameReference tableNameReference)
        {
            // A procedure call gets no " AS alias", which matches columns being written
            // unqualified.
            if (isJustProcedure)
            {
                tableNameReference.TableName.Accept(this);
            }
            else
            {
                tableNameReference.TableName.Accept(this);
                Append(" AS ");
                AppendIdentifier(string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias);
            }
        }

        /// <summary>
        /// Visits a column name.
        /// </summary>
        /// <param name="columnName">Column name to visit.</param>
        public override void Visit(SqlColumnName columnName)
        {
            if (isJustProcedure)
            {
                AppendIdentifier(columnName.ColumnName);
            }
            else
            {
                base.Visit(columnName);
            }
        }

        /// <summary>
        /// Visits a cast expression.
        /// </summary>
        /// <param name="sqlCastExpression">Cast expression to handle</param>
        public override void Visit(SqlCastExpression sqlCastExpression)
        {
            Append("CAST");
            AppendLeftParenthesis();
            sqlCastExpression.Expression.Accept(this);
            Append(" AS ");
            sqlCastExpression.DataType.Accept(this);
            AppendRightParenthesis();
        }

        /// <summary>
        /// Visits a function call.
        /// </summary>
        /// <param name="sqlFunctionCall">SqlFunctionCall to visit.</param>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // The name is compared in upper case, so matching ignores case; names not listed here
            // pass through to the base formatter unchanged.
            string functionName = sqlFunctionCall.Name.ToUpperInvariant();
            switch (functionName)
            {
                case "MILLENNIUM":
                case "YEAR":
                case "WEEK":
                case "HOUR":
                case "QUARTER":
                case "MONTH":
                case "MINUTE":
                case "SECOND":
                    AppendDateTimeCall(sqlFunctionCall, functionName);
                    return;
                // Day names are mapped to EXTRACT fields: DAYOFMONTH becomes DAY, DAYOFYEAR
                // becomes DOY, WEEKDAY and DAYOFWEEK become DOW, WEEKOFYEAR becomes WEEK.
                case "DAYOFMONTH":
                case "DAY":
                    AppendDateTimeCall(sqlFunctionCall, "DAY");
                    return;
                case "DAYOFYEAR":
                    AppendDateTimeCall(sqlFunctionCall, "DOY");
                    return;
                case "WEEKDAY":
                case "DAYOFWEEK":
                    AppendDateTimeCall(sqlFunctionCall, "DOW");
                    return;
                case "WEEKOFYEAR":
                    AppendDateTimeCall(sqlFunctionCall, "WEEK");
                    return;
                case "CONCAT":
                    // CONCAT(a, b, c) is written as a chain of || operators instead of a function
                    // call.
                    var pipeExpr = SqlQueryFactory.CreateBinaryOperatorExpressions("||", sqlFunctionCall.Parameters, DataValueType.String);
                    pipeExpr.Accept(this);
                    return;
                case "LEFTSTR":
                    // The call is replaced and then falls through to the base visit, which writes
                    // it under the new name.
                    sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Left", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                    break;
                case "RIGHTSTR":
                    sqlFunctionCall = SqlQueryFactory.CreateFunctionCall("Right", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                    break;
            }

            base.Visit(sqlFunctionCall);
        }

        /// <summary>
        /// Handling special cases for binary operator string concat operators.
        /// </summary>
        /// <param name="binaryOperatorExpression">Binary operator expression.</param>
        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            var sqlBinaryExpression = binaryOperatorExpression;
            // When neither side is a string, an empty string literal is put in front, giving (''
            // || a) || b, so that the operands are concatenated as text.
            if (sqlBinaryExpression.OperatorName == "||" && sqlBinaryExpression.Left.ExpectedType != DataValueType.String && sqlBinaryExpression.Right.ExpectedType != DataValueType.String)  
            {
                SqlStringValue emptyString = SqlQueryFactory.CreateValue(string.Empty, DataValueType.String, null);
                var expr = SqlQueryFactory.CreateBinaryOperatorExpression(sqlBinaryExpression.OperatorName, SqlQueryFactory.CreateBinaryOperatorExpression(sqlBinaryExpression.OperatorName, emptyString, sqlBinaryExpression.Left, sqlBinaryExpression.ExpectedType), sqlBinaryExpression.Right, sqlBinaryExpression.ExpectedType);
                expr.Accept(this);
            }
            else
            {
                base.Visit(sqlBinaryExpression);
            }
        }

        /// <summary>
        /// Visits truth value.
        /// </summary>
        /// <param name="value">Truth value to visit.</param>
        public override void Visit(SqlTruthValue value)
        {
            // Inline form is used only when the value was not sent as a parameter; an empty truth
            // value becomes NULL.
            if (TryFormatForPreparedStatement(value) == false)
            {
                if (value.Value.HasValue)
                {
                    Append(value.Value.Value ? "TRUE" : "FALSE");
                }
                else
                {
                    Append("NULL");
                }
            }
        }

        /// <summary>
        /// Visits a row value expression.
        /// </summary>
        /// <param name="sqlRowValueExpression">Row value expression.</param>
        public override void Visit(SqlRowValueExpression sqlRowValueExpression)
        {
            AppendLeftParenthesis();
            AppendCommaSeparated(sqlRowValueExpression.Components);
            AppendRightParenthesis();
        }

        /// <summary>
        /// Formats a value literal
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Formatting of the given value</returns>
        public string FormatValue(SqlConstantValue value)
        {
            // Always gives the inline literal text, then puts the caller's mode back.
            SqlQueryFormatter.PreparedStatementMode psm = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
            string result = Format(value);
            SetPreparedStatementMode(psm);
            return result;
        }

        /// <summary>
        /// Appends the group-specific identifiers for SQL tables defined within a group.
        /// </summary>
        /// <param name="tableSchema">The data table for which to append the identifiers.</param>
        protected virtual void AppendGroupIdentifiers(DataTableSchema tableSchema)
        {
            AppendIdentifier(tableSchema.Group);
            Append(".");
        }

        /// <summary>
        /// Determines whether this instance supports prepared statements.
        /// </summary>
        /// <param name="query"> query </param>
        /// <returns>
        ///   <c>true</c> if it is possible to run this query as a prepared statement; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool SupportsPreparedStatements(SqlQuery query)
        {
            // Subclasses return false to force inline values for queries that can't be prepared.
            return true;
        }

        /// <summary>
        /// Appends the TOP clause.
        /// </summary>
        /// <param name="numberOfRows"> number of rows</param>
        protected override void AppendTopClause(int numberOfRows)
        {
            Append(" LIMIT ");
            Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
         /// Appends date time call.
         /// </summary>
         /// <param name="sqlFunctionCall">The sql function call.</param>
         /// <param name="format">The format.</param>
        protected void AppendDateTimeCall(SqlFunctionCall sqlFunctionCall, string format)
        {
            Append("CAST");
            AppendLeftParenthesis();
            Append("EXTRACT");
            AppendLeftParenthesis();
            // Produces CAST(EXTRACT(field FROM expr) AS INT4). Every parameter is visited with no
            // separator, so one argument is expected. The result is an integer because EXTRACT
            // returns a non-integer type.
            AppendWithPadding(format, false, true);
            AppendWithPadding("FROM", false, true);
            foreach (var param in sqlFunctionCall.Parameters)
            {
                param.Accept(this);
            }
            AppendRightParenthesis();
            Append(" AS INT4");
            AppendRightParenthesis();
        }
    }
}
