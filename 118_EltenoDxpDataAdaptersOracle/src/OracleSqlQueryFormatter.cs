/*
 * Turns a SqlQuery tree into Oracle SQL text by running a private visitor that overrides the base
 * formatter for table names, date-part functions, aggregates, modulo, literals, IN lists, casts
 * and SQL type names. Each entry point builds a fresh visitor from the schema and the query's own
 * parameters and returns what FormatQuery produces. The named-parameter entry also reads the
 * visitor's prepared-statement values, which exist only after FormatQuery has run. versionArray
 * chooses between LISTAGG and WM_CONCAT, and inValuesLimit controls how long IN lists are split.
 * Row limiting is not emitted here, because AppendTopClause throws.
 */
namespace Elteno.Dxp.Data.Adapters.Oracle
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    internal static class OracleSqlQueryFormatter
    {
        public static string FormatQuery(SqlQuery query, DataSchema schema)
        {
            // versionArray is null here, so UNIQUECONCATENATE always becomes WM_CONCAT. The IN
            // limit and prepared-statement mode take the constructor defaults of 1000 and
            // NamedWithUniqueIdentifier.
            return new OracleSqlQueryFormatterVisitor(schema, query.Parameters, null).FormatQuery(query);
        }

        public static string FormatQueryNamedParameters(SqlQuery query, DataSchema schema, out Dictionary<string, SqlConstantValue> parameters, int[] versionArray)
        {
            OracleSqlQueryFormatterVisitor visitor = new OracleSqlQueryFormatterVisitor(schema, query.Parameters, versionArray);
            // Formatting must come first because PreparedStatementValues is filled while the tree
            // is visited.
            string result = visitor.FormatQuery(query);
            parameters = new Dictionary<string, SqlConstantValue>();
            foreach (var preparedStatementValue in visitor.PreparedStatementValues)
            {
                // The indexer is used instead of Add, so a name that appears twice keeps its last
                // value and does not throw.
                parameters[preparedStatementValue.Item1] = preparedStatementValue.Item2;
            }

            return result;
        }

        /// <summary>
        /// Unlike the public overloads, this one lets the caller set the IN-list chunk size and the
        /// prepared-statement mode.
        /// </summary>
        internal static string FormatQuery(SqlQuery query, DataSchema schema, int[] versionArray, int inValuesLimit, SqlQueryFormatter.PreparedStatementMode preparedStatementMode)
        {
            return new OracleSqlQueryFormatterVisitor(schema, query.Parameters, versionArray, inValuesLimit, preparedStatementMode).FormatQuery(query);
        }

        private class OracleSqlQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            #region Fields
            /// <summary>
            /// Matches Oracle type names such as "INTERVAL DAY(2) TO SECOND(6)", with or without
            /// the two precisions and in any case. It decides when a TimeSpan literal is wrapped in
            /// TO_DSINTERVAL.
            /// </summary>
            private static readonly Regex IntervalDayToSecondRegex = new Regex(@"^INTERVAL DAY(\(\d+\))? TO SECOND(\(\d+\))?$", RegexOptions.IgnoreCase);
            /// <summary>
            /// Largest number of values written into a single IN list. Longer lists are split into
            /// chunks of this size.
            /// </summary>
            private readonly int inValuesLimit;
            /// <summary>
            /// May be null. Only element 0 is read, and it is compared with 19 to pick the
            /// concatenation aggregate.
            /// </summary>
            private readonly int[] versionArray;
            #endregion

            #region Constructor

            /// <summary>
            /// Identifiers are not escaped, string literals use the single-quote escape type, no
            /// layout formatting is applied, and named parameters get the ":" prefix.
            /// </summary>
            public OracleSqlQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, int[] versionArray, int inValuesLimit = 1000, SqlQueryFormatter.PreparedStatementMode preparedStatementMode = SqlQueryFormatter.PreparedStatementMode.NamedWithUniqueIdentifier)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.None, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, preparedStatementMode, schema, parameters)
            {
                this.NamedParameterCharacter = ":";
                this.inValuesLimit = inValuesLimit;
                this.versionArray = versionArray;
            }
            #endregion

            #region Visitation
            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                // A row value is written as a parenthesised comma list, for example (a, b).
                this.AppendLeftParenthesis();
                this.AppendCommaSeparated(sqlRowValueExpression.Components);
                this.AppendRightParenthesis();
            }

            public override void Visit(SqlTableName tableName)
            {
                DataTableSchema table;
                // A table found in the schema is written either as a parenthesised custom query or
                // as a qualified name. An unknown name is left to the base formatter.
                if (DataSchema.Tables.TryGet(tableName.Name, out table))
                {
                    if (table.IsCustomQuery)
                    {
                        Append("(");
                        FormatCustomQuery(table.CustomQuery);
                        Append(")");
                        return;
                    }

                    // The table's Group is used as the qualifier in front of the display name.
                    string databaseName = table.Group;
                    string tableNameStr = table.TableDisplayName;

                    // Interpret the escaped composite table name.
                    if (null == databaseName)
                    {
                        // With no Group, the name holds qualifier and table joined by a single
                        // "#", and a literal "#" is doubled. For "my##db#tab", group 1 is "my##db"
                        // and group 3 is "tab", which become "my#db" and "tab". If no single "#"
                        // separator exists the match fails and both parts are empty strings.
                        Regex r = new Regex(@"(.*[^#](##)*)#([^#].*)", RegexOptions.None);

                        Match m = r.Match(tableName.Name);
                        databaseName = m.Groups[1].Value.ReplaceOrdinal("##", "#");
                        tableNameStr = m.Groups[3].Value.ReplaceOrdinal("##", "#");
                    }

                    AppendIdentifier(databaseName);
                    Append(".");
                    AppendIdentifier(tableNameStr);
                }
                else
                {
                    base.Visit(tableName);
                }
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                // The name is upper-cased, so matching ignores case. Each date part maps to a
                // TO_CHAR mask, so YEAR(d) becomes CAST(TO_CHAR(d, 'YYYY') AS NUMBER(4)). Any
                // other function is left to the base formatter.
                switch (sqlFunctionCall.Name.ToUpperInvariant())
                {
                    case "YEAR":
                        FormatDateTimeCall(sqlFunctionCall, "YYYY");
                        return;
                    case "QUARTER":
                        FormatDateTimeCall(sqlFunctionCall, "Q");
                        return;
                    case "MONTH":
                        FormatDateTimeCall(sqlFunctionCall, "MM");
                        return;
                    case "WEEK":
                        FormatDateTimeCall(sqlFunctionCall, "WW");
                        return;
                    case "WEEKOFMONTH":
                        FormatDateTimeCall(sqlFunctionCall, "W");
                        return;
                    case "DAYOFWEEK":
                        FormatDateTimeCall(sqlFunctionCall, "D");
                        return;
                    case "DAY":
                    case "DAYOFMONTH":
                        FormatDateTimeCall(sqlFunctionCall, "DD");
                        return;
                    case "DAYOFYEAR":
                        FormatDateTimeCall(sqlFunctionCall, "DDD");
                        return;
                    case "HOUR":
                        FormatDateTimeCall(sqlFunctionCall, "HH24");
                        return;
                    case "MINUTE":
                        FormatDateTimeCall(sqlFunctionCall, "MI");
                        return;
                    case "SECOND":
                        FormatDateTimeCall(sqlFunctionCall, "SS");
                        return;
                    default:
                        base.Visit(sqlFunctionCall);
                        return;
                }
            }

            public override void Visit(SqlSetFunctionCall call)
            {
                switch (call.Name.ToUpperInvariant())
                {
                    case "UNIQUECONCATENATE":
                        // From Oracle 19c, we can use LISTAGG.
                        if (versionArray != null && versionArray[0] >= 19)
                        {
                            Append("LISTAGG(DISTINCT ");
                            call.Parameter.Accept(this);
                            Append(", ', ')");
                            break;
                        }
                        // Else use the deprecated WM_CONCAT.
                        Append("WM_CONCAT(DISTINCT ");
                        call.Parameter.Accept(this);
                        Append(")");
                        break;
                    // FIRST and LAST have no Oracle translation here and stop formatting with
                    // NotSupportedException.
                    case "FIRST":
                    case "LAST":
                        throw new NotSupportedException();
                    default:
                        base.Visit(call);
                        return;
                }
            }

            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                // Oracle has no % operator, so a % b is written as MOD(a, b). Every other operator
                // goes to the base formatter.
                if (binaryOperatorExpression.OperatorName.ToUpperInvariant() == "%")
                {
                    Append("MOD(");
                    binaryOperatorExpression.Left.Accept(this);
                    Append(", ");
                    binaryOperatorExpression.Right.Accept(this);
                    Append(")");
                    return;
                }

                base.Visit(binaryOperatorExpression);
            }

            public override void Visit(SqlDateTimeValue value)
            {
                // The value's Image is put between quotes and parsed with a mask that takes seven
                // fractional-second digits.
                string formatStr = string.Format(CultureInfo.InvariantCulture, "TO_TIMESTAMP('{0}','YYYY-MM-DD HH24:MI:SS.FF7')", value.Image);
                Append(formatStr);
            }

            public override void Visit(SqlDateValue value)
            {
                // Date literals are parsed with a day-precision mask, so Image must be in
                // year-month-day form.
                string formatStr = string.Format(CultureInfo.InvariantCulture, "TO_DATE('{0}','YYYY-MM-DD')", value.Image);
                Append(formatStr);
            }

            public override void Visit(SqlTimeSpanValue value)
            {
                var value1 = value.Value;

                string timestampString;
                // A negative span is negated (value1 - value1 - value1 is -value1) so the parts
                // format as positive numbers, and the sign is written by hand. For minus 1 day, 2
                // hours and 0.5 seconds this gives "-1 02:00:00.5". FFFFFFF drops trailing zero
                // digits.
                if (value1.Ticks < 0)
                {

                    value1 = value1 - value1 - value1;
                    timestampString = value1.Days != 0 ? string.Format(CultureInfo.InvariantCulture, "-{0} {1}",
                    value1.Days.ToString("d", CultureInfo.InvariantCulture),
                    new DateTime(value1.Ticks).ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture))
                    : new DateTime(value1.Ticks).ToString("-HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                }
                else
                {
                    // Whole days come from Days, and the time of day comes from a DateTime built
                    // from the same ticks. HH therefore shows only the hours left over after whole
                    // days.
                    timestampString = value1.Days != 0 ? string.Format(CultureInfo.InvariantCulture, "{0} {1}",
                    value1.Days.ToString("d", CultureInfo.InvariantCulture),
                    new DateTime(value1.Ticks).ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture))
                    : new DateTime(value1.Ticks).ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                }

                // A TO_DSINTERVAL call is used only when the expected external column type is
                // INTERVAL DAY TO SECOND. In every other case the span is a plain quoted string.
                if (value.ExpectedExternalTypeInfo != null && IntervalDayToSecondRegex.IsMatch(value.ExpectedExternalTypeInfo.TypeName))
                {
                    Append(string.Format(CultureInfo.InvariantCulture, "TO_DSINTERVAL('{0}')", timestampString));
                }
                else
                {
                    Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", timestampString));
                }

            }

            public override void Visit(SqlTruthValue value)
            {
                // A boolean literal is written as a predicate because it appears where a condition
                // is expected: true is 1 = 1 and false is 1 = 0. An unknown value is written as
                // NULL.
                if (value.Value == null)
                {
                    Append("NULL");
                }
                else
                {
                    Append(value.Value == true ? "1 = 1" : "1 = 0");
                }
            }

            public override void Visit(SqlInValuesExpression sqlInValuesExpression)
            {
                // Lists at or below the limit use the base formatting. Longer lists are rebuilt as
                // several IN expressions: with a limit of 1000 and 2500 values this gives chunks
                // of 1000, 1000 and 500.
                if (sqlInValuesExpression.Right.Count <= this.inValuesLimit)
                {
                    base.Visit(sqlInValuesExpression);
                }
                else
                {
                    bool negated = sqlInValuesExpression.Negated;
                    DataValueType expectedType = sqlInValuesExpression.ExpectedType;
                    SqlExpression left = sqlInValuesExpression.Left;
                    // i / inValuesLimit gives each value's chunk index, and GroupBy keeps the
                    // chunks in their original order.
                    var partitions = sqlInValuesExpression.Right.Select((expr, i) => new
                    {
                        expr,
                        partition = i / this.inValuesLimit
                    })
                                       .GroupBy(x => x.partition, x => x.expr);

                    SqlExpression combined = null;
                    foreach (var partition in partitions)
                    {
                        SqlExpression inExpression = SqlQueryFactory.CreateInExpression(left, partition.ToList(), negated, expectedType);
                        if (combined == null)
                        {
                            combined = inExpression;
                        }
                        else
                        {
                            // Positive chunks are joined with OR, so a match in any chunk counts.
                            // Negated chunks are joined with AND, so NOT IN still means absent
                            // from every chunk. The result nests to the left.
                            combined = negated
                                ? SqlQueryFactory.CreateAndExpression(combined, inExpression, DataValueType.Bool)
                                : SqlQueryFactory.CreateOrExpression(combined, inExpression, DataValueType.Bool);
                        }
                    }

                    // Visiting the rebuilt tree sends each chunk back through this method. Every
                    // chunk is within the limit, so each one takes the base path.
                    combined.Accept(this);
                }
            }

            public override void Visit(SqlInQueryExpression sqlInQueryExpression)
            {
                sqlInQueryExpression.Left.Accept(this);
                // The subquery list is written as left [NOT] IN (subquery).
                Append(sqlInQueryExpression.Negated ? " NOT IN " : " IN ");
                AppendLeftParenthesis();
                sqlInQueryExpression.Right.Accept(this);
                AppendRightParenthesis();
            }

            public override void Visit(SqlSubqueryTableReference subqueryTableReference)
            {
                // The subquery is wrapped in parentheses on its own lines, one level deeper. Its
                // alias follows after a space with no AS keyword.
                this.AppendLeftParenthesis();
                this.AppendNewLine();
                this.PushLevel();
                subqueryTableReference.Subquery.Accept(this);
                this.AppendNewLine();
                this.PopLevel();
                this.IndentSection();
                this.AppendRightParenthesis();
                if (!string.IsNullOrEmpty(subqueryTableReference.Alias))
                {
                    this.Append(" ");
                    this.AppendIdentifier(subqueryTableReference.Alias);
                }
            }

            public override void Visit(SqlTableNameReference tableNameReference)
            {
                // DUAL is matched in any case and written bare, with no schema lookup and no
                // alias.
                if (tableNameReference.TableName.Name.Equals("DUAL", StringComparison.OrdinalIgnoreCase))
                {
                    Append("DUAL");
                    return;
                }

                tableNameReference.TableName.Accept(this);
                // When there is no alias, the raw table name is written as the alias after the
                // formatted table name.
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
            /// SQL types become Oracle names: float, decimal, double and numeric become NUMBER;
            /// integer becomes NUMBER(9); long becomes NUMBER(18); and bit becomes NUMBER(1).
            /// </summary>
            public override void Visit(SqlFloatType type)
            {
                this.Append("NUMBER");
            }

            public override void Visit(SqlIntegerType type)
            {
                this.Append("NUMBER(9)");
            }

            public override void Visit(SqlDecimalType type)
            {
                this.Append("NUMBER");
            }

            /// <summary>
            /// Time and date types both become DATE, varchar becomes VARCHAR2 with no length,
            /// datetime becomes TIMESTAMP, and a time span becomes INTERVAL DAY TO SECOND.
            /// </summary>
            public override void Visit(SqlTimeType type)
            {
                this.Append("DATE");
            }

            public override void Visit(SqlVarcharType type)
            {
                this.Append("VARCHAR2");
            }

            public override void Visit(SqlBitType type)
            {
                this.Append("NUMBER(1)");
            }

            public override void Visit(SqlDateType type)
            {
                this.Append("DATE");
            }

            public override void Visit(SqlDoubleType type)
            {
                this.Append("NUMBER");
            }

            public override void Visit(SqlNumericType type)
            {
                this.Append("NUMBER");
            }

            public override void Visit(SqlLongType type)
            {
                this.Append("NUMBER(18)");
            }

            public override void Visit(SqlDateTimeType type)
            {
                this.Append("TIMESTAMP");
            }

            public override void Visit(SqlTimeSpanType type)
            {
                this.Append("INTERVAL DAY TO SECOND");
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                // Oracle does not have an UNKNOWN-type (similar to MS SQL Server NULL), forbidding the statement
                // 'select cast(null as varchar)'. According to Oracle, explicit type-casting is illegal for NULL, and
                // instead a VARCHAR(1)-length of type VARCHAR2 must be used.
                // Additionally, casting NULL AS VARCHAR2 throws exception in Oracle while casting NULL AS VARCHAR throws
                // a warning (with NULL being the result of the expression). The warning condition leads to an exception
                // in the ADO.NET Oracle driver, so VARCHAR2 is the necessary target data type (to not throw exception).
                if (sqlCastExpression.Expression is SqlNull && sqlCastExpression.DataType is SqlVarcharType)
                {
                    // The output is CAST(NULL AS  VARCHAR2(1)), which replaces the base VARCHAR
                    // type mapping.
                    Append("CAST");
                    AppendLeftParenthesis();
                    sqlCastExpression.Expression.Accept(this);
                    Append(" AS ");
                    Append(" VARCHAR2(1)");
                    AppendRightParenthesis();
                }
                else
                {
                    // Every other cast, including casts of non-null values to varchar, uses the
                    // base formatting.
                    base.Visit(sqlCastExpression);
                }
            }
            #endregion

            #region Utility

            protected override void AppendTopClause(int numberOfRows)
            {
                // Row limiting is handled in TopToRowNumTransformation.Execute()
                throw new InvalidOperationException();
            }

            // Functions in Oracle work differently than in other database systems. TO_CHAR here counts the milliseconds instead of rounding them (If the milliseconds are
            // included in the format further up the tree), while CAST rounds. Additionally CAST has to be used to prevent the result being returned as a string in many cases,
            // which is the normal (and sensible given the to_char implementation) implementation for these methods.
            private void FormatDateTimeCall(SqlFunctionCall sqlFunctionCall, string format)
            {
                Append("CAST");
                AppendLeftParenthesis();
                Append("TO_CHAR");
                AppendLeftParenthesis();
                // The parameters are appended one after another with no comma between them. The
                // mask is then added as the last TO_CHAR argument.
                foreach (SqlExpression expr in sqlFunctionCall.Parameters)
                {
                    expr.Accept(this);
                }
                Append(string.Format(CultureInfo.InvariantCulture, ", '{0}'", format));
                AppendRightParenthesis();
                // The outer CAST turns the TO_CHAR text into a number. For example, HOUR(t)
                // becomes CAST(TO_CHAR(t, 'HH24') AS NUMBER(4)).
                Append(" AS NUMBER(4)");
                AppendRightParenthesis();
            }
            #endregion
        }
    }
}
