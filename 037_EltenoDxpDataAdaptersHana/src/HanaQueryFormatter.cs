/*
 * Turns the adapter's SQL query tree into HANA SQL text. Each static entry point builds a fresh
 * visitor that quotes identifiers with double quotes and string literals with single quotes, adds
 * no layout, and runs with prepared-statement mode None. It then reads the visitor's output. The
 * visitor changes the shared formatter only where HANA syntax differs. Some functions and
 * operators are rewritten before the base formats them. Logical table names are resolved through
 * the mapping and placeholder dictionaries, or replaced by an inlined custom query. A row limit is
 * moved to a trailing LIMIT clause.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal static class HanaQueryFormatter
    {
        /// <summary>
        /// The query's own parameters are handed to the visitor, while mapping and placeHolderSql
        /// control how table names are written.
        /// </summary>
        public static string FormatQuery(
            SqlQuery query,
            IDictionary<string, string> placeHolderSql,
            DataSchema schema,
            Dictionary<string, Tuple<string, string>> mapping)
        {
            HanaQueryFormatterVisitor visitor = new(schema, mapping, query.Parameters, placeHolderSql, SqlQueryFormatter.PreparedStatementMode.None);
            return visitor.FormatQuery(query);
        }

        /// <summary>
        /// No schema or mapping is supplied, so only the text and the given parameters take part.
        /// On failure formattedQuery is null and missingParameters holds what the visitor reported.
        /// On success the visitor's accumulated Result is returned.
        /// </summary>
        public static bool TryFormatCustomQuery(string query, SqlParameterCollection parameters, out string formattedQuery, out IList<string> missingParameters)
        {
            HanaQueryFormatterVisitor formatterVisitor = new(null, null, parameters, null, SqlQueryFormatter.PreparedStatementMode.None);
            if (!formatterVisitor.TryFormatCustomQuery(query, out missingParameters))
            {
                formattedQuery = null;
                return false;
            }

            formattedQuery = formatterVisitor.Result;
            return true;
        }

        /// <summary>
        /// Needs no schema, mapping or parameters, because only a single literal is written, for
        /// example 2.0 for a floating value of 2.
        /// </summary>
        public static string FormatConstant(SqlConstantValue constantValue)
        {
            HanaQueryFormatterVisitor formatter = new(null, null, null, null, SqlQueryFormatter.PreparedStatementMode.None);
            return formatter.Format(constantValue);
        }

        /// <summary>
        /// Uses the same mapping and custom-query handling as a full query, but appends no
        /// placeholder text, since the null placeHolderSql becomes an empty dictionary.
        /// </summary>
        public static string FormatTableName(
            SqlTableName tableName,
            DataSchema schema,
            Dictionary<string, Tuple<string, string>> mapping)
        {
            HanaQueryFormatterVisitor formatter = new(schema, mapping, null, null, SqlQueryFormatter.PreparedStatementMode.None);
            return formatter.Format(tableName);
        }

        private class HanaQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Keyed by logical table name. Item1 is the HANA schema, which may be blank, and Item2
            /// is the table or view name, so "Sales" -&gt; ("SCH", "SALES_V") is written as
            /// "SCH"."SALES_V".
            /// </summary>
            private readonly Dictionary<string, Tuple<string, string>> mapping;
            private readonly IDictionary<string, string> placeHolderSql;

            public HanaQueryFormatterVisitor(DataSchema schema, Dictionary<string, Tuple<string, string>> mapping, SqlParameterCollection parameters, IDictionary<string, string> placeHolderSql, SqlQueryFormatter.PreparedStatementMode mode)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, mode, schema, parameters)
            {
                this.mapping = mapping;
                // An empty dictionary lets Visit(SqlTableName) call TryGetValue without a null
                // check.
                this.placeHolderSql = placeHolderSql ?? new Dictionary<string, string>();
            }

            public override void Visit(SqlFloatingPointValue value)
            {
                if (this.TryFormatForPreparedStatement(value))
                {
                    return;
                }

                // G17 keeps enough digits to round-trip a double. When no decimal point appears,
                // .0 goes before any exponent: 3 gives "3" and then "3.0", 1e20 gives "1E+20" and
                // then "1.0E+20", and 0.5 is left as "0.5".
                string valueAsString = value.Value.ToString("G17", CultureInfo.InvariantCulture);
                if (!valueAsString.ContainsOrdinal("."))
                {
                    int index = valueAsString.IndexOfAny(new char[] { 'e', 'E' });
                    if (index == -1)
                    {
                        valueAsString += ".0";
                    }
                    else
                    {
                        valueAsString = valueAsString.Substring(0, index) + ".0" + valueAsString.Substring(index);
                    }
                }

                this.Append(valueAsString);
            }

            public override void Visit(SqlTruthValue value)
            {
                if (this.TryFormatForPreparedStatement(value))
                {
                    return;
                }

                // A truth value with no value is written as NULL; otherwise TRUE or FALSE is
                // written.
                if (value.Value.HasValue)
                {
                    this.Append(value.Value.Value ? "TRUE" : "FALSE");
                }
                else
                {
                    this.Append("NULL");
                }
            }

            public override void Visit(SqlBitType type)
            {
                this.Append("TINYINT");
            }

            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                this.AppendLeftParenthesis();
                this.AppendCommaSeparated(sqlRowValueExpression.Components);
                this.AppendRightParenthesis();
            }

            public override void Visit(SqlSetFunctionCall call)
            {
                SqlSetFunctionCall replacement;

                // FIRST and LAST become non-distinct MIN and MAX over the same argument with the
                // same expected type. Every other set function is passed on unchanged.
                switch (call.Name.ToUpperInvariant())
                {
                    case "FIRST":
                        replacement = SqlQueryFactory.CreateMinFunction(call.Parameter, distinct: false, expectedType: call.ExpectedType);
                        break;
                    case "LAST":
                        replacement = SqlQueryFactory.CreateMaxFunction(call.Parameter, distinct: false, expectedType: call.ExpectedType);
                        break;
                    default:
                        replacement = call;
                        break;
                }

                base.Visit(replacement);
            }

            public override void Visit(SqlTableName tableName)
            {
                // Custom-query tables are checked before any mapping, and the stored query is
                // inlined as a parenthesized subquery. Prepared-statement mode is forced to None
                // while it is formatted and restored afterwards, so the change does not spill into
                // the rest of the statement.
                if (this.DataSchema.Tables.TryGet(tableName.Name, out DataTableSchema currentSchema) && currentSchema.IsCustomQuery)
                {
                    this.Append("(");
                    SqlQueryFormatter.PreparedStatementMode mode = this.SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
                    this.FormatCustomQuery(currentSchema.CustomQuery);
                    this.SetPreparedStatementMode(mode);
                    this.Append(")");
                    return;
                }

                // With no mapping, or no entry for this name, the logical name is formatted by the
                // base.
                if (this.mapping is null || !this.mapping.TryGetValue(tableName.Name, out Tuple<string, string> mappedTableName))
                {
                    base.Visit(tableName);
                    return;
                }

                string schema = mappedTableName.Item1;
                string table = mappedTableName.Item2;

                // A blank schema gives just the quoted table name. Otherwise schema and table are
                // quoted separately and joined by a dot.
                if (!string.IsNullOrWhiteSpace(schema))
                {
                    this.AppendLeftEscapeCharacter();
                    this.Append(this.EscapeIdentifier(schema));
                    this.AppendRightEscapeCharacter();
                    this.Append(".");
                }

                this.AppendLeftEscapeCharacter();
                this.Append(this.EscapeIdentifier(table));
                this.AppendRightEscapeCharacter();

                // Placeholder SQL for the logical name follows the mapped name in parentheses, for
                // example "SCH"."V" (text).
                if (this.placeHolderSql.TryGetValue(tableName.Name, out string value))
                {
                    this.Append(" (");
                    this.Append(value);
                    this.Append(")");
                }
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                string name = sqlFunctionCall.Name.ToUpperInvariant();

                SqlFunctionCall replacementQueryCall = sqlFunctionCall;
                switch (name)
                {
                    // SN is rewritten as COALESCE over the same parameters and formatted through
                    // its own visit. The method returns early, so the base never sees SN.
                    case "SN":
                        SqlCoalesceExpression coalesceFunction = SqlQueryFactory.CreateCoalesceFunction(sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                        this.Visit(coalesceFunction);
                        return;
                    case "DAYOFWEEK":
                        replacementQueryCall = SqlQueryFactory.CreateFunctionCall("WEEKDAY", replacementQueryCall.Parameters, replacementQueryCall.ExpectedType);
                        break;
                    case "MILLISECOND":
                        // MILLISECOND becomes TO_INTEGER(TO_VARCHAR(x, 'FF3')). The first argument
                        // is rendered as its three fractional-second digits and turned back into a
                        // number, so a time ending in .045 yields 45.
                        SqlFunctionCall replacement = CreateToVarcharCall(replacementQueryCall, "FF3");
                        replacementQueryCall = SqlQueryFactory.CreateFunctionCall("TO_INTEGER", new List<SqlExpression> { replacement }, sqlFunctionCall.ExpectedType);
                        break;
                    default:
                        break;
                }

                base.Visit(replacementQueryCall);
            }

            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                // The % operator is written as a function, so a % 3 becomes MOD(a, 3). All other
                // binary operators go to the base.
                if (binaryOperatorExpression.OperatorName.ToUpperInvariant() == "%")
                {
                    this.Append("MOD(");
                    binaryOperatorExpression.Left.Accept(this);
                    this.Append(", ");
                    binaryOperatorExpression.Right.Accept(this);
                    this.Append(")");
                    return;
                }

                base.Visit(binaryOperatorExpression);
            }

            public override void Visit(SqlSelectClause selectClause)
            {
                this.IndentSection();

                this.Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");

                // An empty column list is written as *. This override writes no TOP clause;
                // Visit(SqlQuery) adds the limit instead.
                if (selectClause.Columns.Count > 0)
                {
                    this.AppendColumnReferences(selectClause.Columns);
                }
                else
                {
                    this.Append("*");
                }
            }

            public override void Visit(SqlTableNameReference tableName)
            {
                tableName.TableName.Accept(this);

                // Both branches write an AS alias: the explicit alias when one is present,
                // otherwise the logical name. This keeps a mapped table referable by its logical
                // name, as in "SCH"."SALES_V" AS "Sales".
                if (string.IsNullOrEmpty(tableName.Alias))
                {
                    this.Append(" AS ");
                    this.AppendLeftEscapeCharacter();
                    this.Append(this.EscapeIdentifier(tableName.TableName.Name));
                    this.AppendRightEscapeCharacter();
                }
                else
                {
                    this.Append(" AS ");
                    this.AppendLeftEscapeCharacter();
                    this.Append(this.EscapeIdentifier(tableName.Alias));
                    this.AppendRightEscapeCharacter();
                }
            }

            public override void Visit(SqlQuery query)
            {
                base.Visit(query);
                // Hana does not support a TOP SELECT clause
                // we have to add the clause after all using statements
                if (query.SelectClause?.TopClause.HasValue == true)
                {
                    // The limit is appended only after the base has written the whole statement,
                    // so it ends up last, for example " LIMIT 10" for a top of 10.
                    this.AppendTopClause(query.SelectClause.TopClause.Value);
                }
            }

            protected override void AppendTopClause(int numberOfRows)
            {
                this.Append(" LIMIT ");
                this.Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Create a call to the TO_VARCHAR function.
            /// </summary>
            /// <param name="sqlFunctionCall">The outer function.</param>
            /// <param name="format">The format for TO_VARCHAR.</param>
            /// <returns>A function call to TO_VARCHAR.</returns>
            private static SqlFunctionCall CreateToVarcharCall(SqlFunctionCall sqlFunctionCall, string format)
            {
                // Only the first parameter of the outer call is kept, paired with the format
                // string, so the outer call needs at least one parameter.
                List<SqlExpression> parameters = new()
                {
                    sqlFunctionCall.Parameters[0],
                    SqlQueryFactory.CreateValue(format, null, null)
                };

                return SqlQueryFactory.CreateFunctionCall("TO_VARCHAR", parameters, sqlFunctionCall.ExpectedType);
            }
        }
    }
}
