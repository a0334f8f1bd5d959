namespace Elteno.Dxp.Data.Adapters.Impala
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Globalization;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// Formats SQL queries and constant values for Impala.
    /// </summary>
    internal static class ImpalaQueryFormatter
    {
        #region Public Methods 

        /// <summary>
        /// Should return a string representation for a formatted query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="schemaName">The name of the schema.</param>
        /// <returns>A String.</returns>
        public static String FormatQuery(SqlQuery query, DataSchema schema, String schemaName)
        {
            return new ImpalaQueryFormatterVisitor(schema, query.Parameters, schemaName).FormatQuery(query);
        }

        /// <summary>
        /// Formats a list of constant values to a string representation.
        /// </summary>
        /// <param name="constantValues">A list of constants values.</param>
        /// <returns>A String.</returns>
        public static String FormatConstantValues(IEnumerable<SqlConstantValue> constantValues)
        {
            // No schema, parameters or schema name are given, so this visitor is only fit for
            // constant values and must not be used on table references.
            ImpalaQueryFormatterVisitor visitor = new ImpalaQueryFormatterVisitor(null, null, null);
            visitor.Format(constantValues);
            return visitor.Result;
        }
        #endregion

        #region Impala Query Formatter Visitor 

        /// <summary>
        /// This class is a visitor that visits an SQL query and generates a 
        /// string representation of it as it would look for Impala.
        /// </summary>
        private class ImpalaQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            #region Private fields 

            private readonly String schemaName;

            #endregion

            #region Constructors and methods

            /// <summary>
            /// Initializes a new instance of the <see cref="ImpalaQueryFormatterVisitor" /> class.
            /// </summary>
            /// <param name="schema">The schema.</param>
            /// <param name="parameters">The parameters.</param>
            /// <param name="schemaName">The name of the schema.</param>
            public ImpalaQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, String schemaName)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.None, schema, parameters)
            {
                this.schemaName = schemaName;
            }

            /// <summary>
            /// Should generate a string representation of a list of constant values.
            /// </summary>
            /// <param name="constantValues">The constant values to generate a string representation for.</param>
            public void Format(IEnumerable<SqlConstantValue> constantValues)
            {
                String separator = String.Empty;
                // An empty sequence yields an empty string; otherwise values are joined with a
                // comma and a space, e.g. 1, 'a', true.
                foreach (SqlConstantValue value in constantValues)
                {
                    this.Append(separator);
                    value.Accept(this);
                    separator = ", ";
                }
            }

            /// <summary>
            /// Visits the given SQL query.
            /// </summary>
            /// <param name="query">The query.</param>
            public override void Visit(SqlQuery query)
            {
                // The row limit is written after the whole query because Impala puts LIMIT at the
                // end rather than TOP after SELECT.
                base.Visit(query);
                if (query.SelectClause.TopClause.HasValue)
                {
                    this.AppendTopClause(query.SelectClause.TopClause.Value);
                }
            }

            /// <summary>
            /// Appends the distinct and columns id to the output.
            /// </summary>
            /// <param name="selectClause">The column query.</param>
            public override void Visit(SqlSelectClause selectClause)
            {
                this.IndentSection();
                this.Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");

                if (selectClause.Columns.Count > 0)
                {
                    this.AppendColumnReferences(selectClause.Columns);
                }
                else
                {
                    // With no columns listed the query selects every column.
                    this.Append("*");
                }
            }

            /// <summary>
            /// Converts to string the WHERE clause of the given query.
            /// </summary>
            /// <param name="whereClause">The WHERE clause to convert to SQL.</param>
            public override void Visit(SqlWhereClause whereClause)
            {
                // The WHERE expression is wrapped in a pseudo function so the function-call
                // visitor below can decide how to render a bare boolean condition.
                whereClause = SqlQueryFactory.CreateWhereClause(
                                    SqlQueryFactory.CreateFunctionCall(
                                        "WherePackage",
                                        new List<SqlExpression>() { whereClause.Expression },
                                        DataValueType.Bool));
                base.Visit(whereClause);
            }

            /// <summary>
            /// Appends a truth value.
            /// </summary>
            /// <param name="value">The value to write.</param>
            /// <remarks>
            /// Impala does not support that boolean literals are surrounded by quoation marks, when literals are 
            /// both sent to the database AND fetched for display in the result area in the query editor. Consider
            /// the following statement:
            /// 
            /// SELECT 'true' = true
            /// 
            /// As the left hand expression is a string literal, Impala will cast it to a boolean. The first step
            /// is to remove the quoation marks. As this string is contained within the fetched data, we cannot simply
            /// convert it to a boolean constant in the statement. Instead the fetched result is compared to a set of allowed
            /// boolean literals '1', '0', 'true' and 'false' and if it is one of these, it is displayed as 
            /// True/False in the Elteno query editor.
            /// </remarks>
            public override void Visit(SqlTruthValue value)
            {
                if (TryFormatForPreparedStatement(value))
                {
                    return;
                }

                if (value.Value.HasValue)
                {
                    this.Append(value.Value.Value ? "true" : "false");
                }
                else
                {
                    this.Append("NULL");
                }
            }

            /// <summary>
            /// Visits string values.
            /// </summary>
            /// <param name="value">The string value.</param>
            public override void Visit(SqlStringValue value)
            {
                if (TryFormatForPreparedStatement(value))
                {
                    return;
                }

                string str = value.Value;
                string typeName = value.ExpectedExternalTypeInfo?.TypeName;
                if (typeName == null)
                {
                    typeName = String.Empty;
                }

                // CHAR values come back padded with trailing spaces, so those are trimmed before
                // comparison.
                if (typeName.ToUpperInvariant() == "CHAR")
                {
                    str = str.TrimEnd();
                }

                Append("'");
                // Backslashes are doubled before quotes are escaped; doing it in the other order
                // would double the backslash added for each quote.
                Append(Internals.Common.Strings.ReplaceOrdinal(Internals.Common.Strings.ReplaceOrdinal(str, @"\", @"\\"), "'", @"\'"));
                Append("'");
            }

            /// <summary>
            /// Visits LIKE expressions and constructs a string representation of it.
            /// </summary>
            /// <param name="sqlLikeExpression">The SQL like expression.</param>
            public override void Visit(SqlLikeExpression sqlLikeExpression)
            {
                SqlStringValue constant = sqlLikeExpression.Pattern as SqlStringValue;
                if (constant == null)
                {
                    base.Visit(sqlLikeExpression);
                    return;
                }

                // Only column names and string literals are left bare; any other match expression
                // is parenthesised so LIKE binds to the whole of it.
                bool parenthesis = !(sqlLikeExpression.MatchExpression is SqlColumnName ||
                                     sqlLikeExpression.MatchExpression is SqlStringValue);

                if (parenthesis)
                    this.AppendLeftParenthesis();

                sqlLikeExpression.MatchExpression.Accept(this);

                if (parenthesis)
                    this.AppendRightParenthesis();

                if (sqlLikeExpression.Negated)
                    this.Append(" NOT");

                this.Append(" LIKE '");
                // The pattern is escaped the same way as ordinary string literals, backslashes
                // first, then single quotes.
                this.Append(Internals.Common.Strings.ReplaceOrdinal(Internals.Common.Strings.ReplaceOrdinal(constant.Value, @"\", @"\\"), "'", @"\'"));
                this.Append("'");
            }

            /// <summary>
            /// Visits a function call.
            /// </summary>
            /// <param name="sqlFunctionCall">The function call to visit.</param>
            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                string functionName = sqlFunctionCall.Name.ToUpperInvariant();
                var function = sqlFunctionCall;

                switch (functionName)
                {
                    // SN calls are sent as COALESCE with the same parameters and type.
                    case "SN":
                        {
                            function = SqlQueryFactory.CreateFunctionCall("COALESCE", sqlFunctionCall.Parameters,
                                function.ExpectedType);
                            break;
                        }

                    case "WEEK":
                        {
                            function = SqlQueryFactory.CreateFunctionCall("WeekOfYear", sqlFunctionCall.Parameters,
                                function.ExpectedType);
                            break;
                        }

                    case "QUARTER":
                        {
                            // Quarter is derived from the month: for month 5, (5 - 1) / 3 + 1 =
                            // 2.33, and Floor gives 2.
                            this.Append("Floor");
                            this.AppendLeftParenthesis();
                            this.AppendLeftParenthesis();
                            this.Append("Month");
                            this.AppendLeftParenthesis();

                            // Parameters are written back to back with no separator, so this
                            // expects a single date argument.
                            foreach (var param in sqlFunctionCall.Parameters)
                            {
                                param.Accept(this);
                            }

                            this.AppendRightParenthesis();
                            this.Append(" - 1");
                            this.AppendRightParenthesis();
                            this.Append(" / 3 + 1");
                            this.AppendRightParenthesis();
                            return;
                        }

                    case "WHEREPACKAGE":
                        {
                            // WHERE can handle boolean columns but does not understand expressions such as TRUE or FALSE
                            SqlExpression parameter = sqlFunctionCall.Parameters[0];
                            // A bare column or function result is compared to true so WHERE
                            // receives an explicit comparison.
                            if (parameter is SqlColumnName || parameter is SqlFunctionCall)
                            {
                                parameter.Accept(this);
                                this.Append(" = true");
                            }
                            else if (parameter is SqlTruthValue truthValue)
                            {
                                // A constant true becomes the always-true test 1 = 1; a false or
                                // null constant becomes the always-false test 1 = 0.
                                if (truthValue.Value == true)
                                {
                                    this.Append("1 = 1");
                                }
                                else
                                {
                                    this.Append("1 = 0");
                                }
                            }
                            else
                            {
                                parameter.Accept(this);
                            }

                            return;
                        }

                }

                base.Visit(function);
            }

            /// <summary>
            /// Outputs the type of time stamp.
            /// </summary>
            /// <param name="type">The time stamp type.</param>
            public override void Visit(SqlDateTimeType type)
            {
                this.Append("TIMESTAMP");
            }

            /// <summary>
            /// Outputs the data type of double.
            /// </summary>
            /// <param name="type">The double type.</param>
            public override void Visit(SqlDoubleType type)
            {
                this.Append("DOUBLE");
            }

            /// <summary>
            /// Visits a set function call type.
            /// </summary>
            /// <param name="call">The call type.</param>
            public override void Visit(SqlSetFunctionCall call)
            {
                SqlSetFunctionCall mappedSetFunction;
                string functionName = call.Name.ToUpperInvariant();
                switch (functionName)
                {
                    case "FIRST":
                        // FIRST and LAST are approximated by MIN and MAX, non-distinct, keeping
                        // the expected type.
                        mappedSetFunction = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    case "LAST":
                        mappedSetFunction = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    default:
                        mappedSetFunction = call;
                        break;
                }

                base.Visit(mappedSetFunction);
            }

            /// <summary>
            /// Visits a SQL table name referenmce and writes out the results.
            /// </summary>
            /// <param name="tableName">The table name reference.</param>
            public override void Visit(SqlTableNameReference tableName)
            {
                tableName.TableName.Accept(this);

                // Without an alias the table's own name is reused as its alias, so column
                // references qualified by table name still resolve.
                if (String.IsNullOrEmpty(tableName.Alias))
                {
                    this.Append(" ");
                    this.AppendAlias(tableName.TableName.Name);
                    return;
                }

                this.Append(" ");
                this.AppendAlias(tableName.Alias);
            }

            /// <summary>
            /// Appends table name and checks if TableName.IsCustomQuery to handle the string directly without escaping.
            /// Checks if the table is in the schema directly, if not it will add a owner to the query.
            /// </summary>
            /// <param name="tableName">Name of the table.</param>
            public override void Visit(SqlTableName tableName)
            {
                DataTableSchema temp;
                // Only tables known to the schema are qualified with the schema name or replaced
                // by their custom query; unknown names fall back to the base formatting.
                if (this.DataSchema.Tables.TryGet(tableName.Name, out temp))
                {
                    if (temp.IsCustomQuery)
                    {
                        // A custom query is inlined as a parenthesised subquery.
                        this.Append("(");
                        this.FormatCustomQuery(temp.CustomQuery);
                        this.Append(")");
                    }
                    else
                    {
                        this.AppendIdentifier(this.schemaName);
                        this.Append(".");
                        this.AppendIdentifier(tableName.Name);
                    }
                }
                else
                {
                    base.Visit(tableName);
                }
            }

            /// <summary>
            /// Appends an subquery table.
            /// </summary>
            /// <param name="subqueyTableReference">The subqueyTableReference.</param>
            public override void Visit(SqlSubqueryTableReference subqueyTableReference)
            {
                this.AppendLeftParenthesis();
                subqueyTableReference.Subquery.Accept(this);
                this.AppendRightParenthesis();

                if (!String.IsNullOrEmpty(subqueyTableReference.Alias))
                {
                    this.Append(" ");
                    this.AppendAlias(subqueyTableReference.Alias);
                }
            }

            /// <summary>
            /// Appends the expression and the alias.
            /// </summary>
            /// <param name="aliasedColumnName">The aliasedColumnName.</param>
            public override void Visit(SqlColumnReference aliasedColumnName)
            {
                aliasedColumnName.Expression.Accept(this);
                if (!String.IsNullOrEmpty(aliasedColumnName.Alias))
                {
                    this.Append(" ");
                    this.AppendAlias(aliasedColumnName.Alias);
                }
            }

            /// <summary>
            /// Visits the given column name.
            /// </summary>
            /// <param name="columnName">The column name to visit.</param>
            public override void Visit(SqlColumnName columnName)
            {
                // The table part goes through the same alias escaping as table aliases so it
                // matches the alias written in FROM.
                this.AppendAlias(columnName.TableName);
                this.Append(".");
                this.AppendIdentifier(columnName.ColumnName);
            }

            /// <summary>
            /// Generates a correct formulation of the cast since 
            /// limitation in Impala.
            /// </summary>
            /// <param name="sqlCastExpression">The cast node in the query.</param>
            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                // Casts to DECIMAL are sent as casts to DOUBLE.
                if (sqlCastExpression.DataType is SqlDecimalType)
                {
                    // The .NET Decimal type does not have the same precision as the
                    // real equivalence to DECIMAL for Impala. Hence, the result of the
                    // statement might be different when calculations are done on the 
                    // database. Converting it to DOUBLE might solve some of the precision issues
                    var newCast = SqlQueryFactory.CreateCast(sqlCastExpression.Expression, "DOUBLE", DataValueType.Double);
                    ((SqlQueryVisitor)this).Visit(newCast);
                }
                else if (sqlCastExpression.Expression is SqlNull nullValue)
                {
                    // Casting a null gives a null, nothing special needs
                    // to be performed in this case.
                    ((SqlQueryVisitor)this).Visit(nullValue);
                }
                else
                {
                    base.Visit(sqlCastExpression);
                }
            }

            /// <summary>
            /// Wraps divisions in parentheses and compares boolean columns and SN calls to true
            /// in AND and OR expressions.
            /// </summary>
            /// <param name="binaryOperatorExpression">The sql query comparison- or logical(and, or) binary operator node.</param>
            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                string op = binaryOperatorExpression.OperatorName.ToUpperInvariant();
                if (op.Equals("/", StringComparison.Ordinal))
                {
                    // Divisions are always parenthesised so surrounding operators cannot regroup
                    // their operands.
                    this.AppendLeftParenthesis();
                    this.AppendBinaryExpression(
                        (SqlExpression)binaryOperatorExpression.Left,
                        (SqlExpression)binaryOperatorExpression.Right,
                        binaryOperatorExpression.OperatorName);
                    this.AppendRightParenthesis();
                    return;
                }

                if (op == "AND" || op == "OR")
                {
                    this.AppendLeftParenthesis();
                    binaryOperatorExpression.Left.Accept(this);
                    // A bare boolean column or SN call used as an AND/OR operand is compared to
                    // true so the operand is an explicit comparison.
                    if (binaryOperatorExpression.Left is SqlColumnName ||
                        ((binaryOperatorExpression.Left is SqlFunctionCall leftFunction) &&
                            leftFunction.Name.Equals("SN", StringComparison.OrdinalIgnoreCase)))
                    {
                        this.Append("=true");
                    }

                    this.Append(" " + op + " ");

                    binaryOperatorExpression.Right.Accept(this);
                    if (binaryOperatorExpression.Right is SqlColumnName ||
                        ((binaryOperatorExpression.Right is SqlFunctionCall rightFunction) &&
                            rightFunction.Name.Equals("SN", StringComparison.OrdinalIgnoreCase)))
                    {
                        this.Append("=true");
                    }

                    this.AppendRightParenthesis();
                    return;
                }

                base.Visit(binaryOperatorExpression);
            }

            /// <summary>
            /// Appends the NOT-expression. If the expression is a column it is using only one = in order to be accepted in all places.
            /// </summary>
            /// <param name="notExpression">An NOT expression.</param>
            public override void Visit(SqlNotExpression notExpression)
            {
                // NOT on a bare column is written as a comparison to false.
                if (notExpression.Expression is SqlColumnName)
                {
                    notExpression.Expression.Accept(this);
                    this.Append("=false");
                    return;
                }

                base.Visit(notExpression);
            }

            /// <summary>
            /// Appends column references.
            /// </summary>
            /// <param name="columnReferences">The column references.</param>
            protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
            {
                int index = columnReferences.Count;
                foreach (var reference in columnReferences)
                {
                    reference.Expression.Accept(this);
                    if (!String.IsNullOrEmpty(reference.Alias))
                    {
                        this.Append(" ");
                        this.AppendAlias(reference.Alias);
                    }

                    // The countdown puts a separator after every reference except the last.
                    if (--index > 0)
                    {
                        this.Append(", ");
                    }
                }
            }

            /// <summary>
            /// Impala uses LIMIT instead of TOP for limiting the number of rows.
            /// </summary>
            /// <param name="numberOfRows">The number of rows.</param>
            protected override void AppendTopClause(Int32 numberOfRows)
            {
                this.Append(" LIMIT ");
                // The invariant culture keeps the row count free of group separators, e.g. 1000
                // not 1,000.
                this.Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Escape alias.
            /// </summary>
            /// <param name="alias">The alias to be escaped.</param>
            private void AppendAlias(String alias)
            {
                // Spaces become double underscores, parentheses are dropped and # becomes an
                // underscore before the alias is quoted; for example "Sales (#1)" turns into
                // Sales___1.
                alias = Internals.Common.Strings.ReplaceOrdinal(Internals.Common.Strings.ReplaceOrdinal(Internals.Common.Strings.ReplaceOrdinal(Internals.Common.Strings.ReplaceOrdinal(alias, " ", "__"), "(", string.Empty), ")", string.Empty), "#", "_");
                this.AppendIdentifier(alias);
            }
            #endregion
        }

        #endregion
    }
}
