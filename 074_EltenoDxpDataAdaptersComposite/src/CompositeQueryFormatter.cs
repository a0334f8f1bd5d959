/*
 * Turns query expression trees into SQL text for the composite adapter, with double-quoted
 * identifiers, single-quoted strings and positional "?" parameters. CreateFormatterVisitor builds
 * the visitor from the adapter schema and its table mapping. The visitor overrides only selected
 * nodes (row values, bit type, truth values, EXTRACT and SN calls, date and time literals,
 * intervals, table names and TOP) and hands every other node to the base SqlQueryFormatterVisitor.
 * Table names are resolved in order: custom-query tables first, then mapped qualified names, then
 * base formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using static Elteno.Dxp.Data.Access.Query.SqlQueryFormatter;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal static class CompositeQueryFormatter
    {
        public static SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, SqlParameterCollection parameters)
        {
            // Both arguments are null-propagated, so a null schema gives a visitor with no
            // DataSchema and no mapping. If AdapterSchemaInfo is a different non-null type, the
            // cast throws InvalidCastException.
            return new CompositeQueryFormatterVisitor(schema?.DataSchema, ((CompositeAdapterSchemaInfo)schema?.AdapterSchemaInfo)?.TableMapping, parameters);
        }

        private class CompositeQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Maps a schema table name to its catalog, schema and table parts. It may be null, and
            /// table-name formatting checks for that before any lookup.
            /// </summary>
            private readonly IReadOnlyDictionary<string, CompositeQualifiedTableName> mapping;

            public CompositeQueryFormatterVisitor(DataSchema schema, IReadOnlyDictionary<string, CompositeQualifiedTableName> mapping, SqlParameterCollection parameters)
                : base(IdentifierEscapeCharacterType.DoubleQuote, StringLiteralEscapeCharacterType.SingleQuote, Formatting.None, PreparedStatementMode.PositionalWithQuestionMark, schema, parameters)
            {
                this.mapping = mapping;
            }

            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                // Writes a row value as a parenthesized comma list, e.g. (a, b, c).
                this.AppendLeftParenthesis();
                this.AppendCommaSeparated(sqlRowValueExpression.Components);
                this.AppendRightParenthesis();
            }

            public override void Visit(SqlBitType bitType)
            {
                // Bit columns are rendered as TINYINT rather than a boolean type.
                this.Append("TINYINT");
            }

            public override void Visit(SqlTruthValue value)
            {
                // A truth value with no value is written as the bare keyword NULL.
                if (value.Value.HasValue)
                {
                    this.Append(value.Value.Value ? "TRUE" : "FALSE");
                }
                else
                {
                    this.Append("NULL");
                }
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                var upper = sqlFunctionCall.Name.ToUpperInvariant();
                // The name is already uppercased and is then compared ignoring case, so any name
                // beginning with EXTRACT takes this path. Parameter 0 must be a SqlStringValue
                // holding the field, or the cast throws; parameter 1 is the source expression.
                if (upper.StartsWith("EXTRACT", StringComparison.OrdinalIgnoreCase))
                {
                    var extractType = ((SqlStringValue)sqlFunctionCall.Parameters[0]).Value;
                    var expression = sqlFunctionCall.Parameters[1];
                    this.FormatExtractCall(expression, extractType);
                }
                else if (upper == "SN")
                {
                    // Boolean SN is expanded into a CASE with one WHEN per parameter, so the first
                    // non-null parameter is returned. If every parameter is null, the ELSE branch
                    // yields a typed boolean NULL.
                    if (sqlFunctionCall.ExpectedType == Data.Access.DataValueType.Bool)
                    {
                        // SN(bool[]) => COALESCE(CASE WHEN param[0] IS NOT NULL THEN param[0], ..., CASE WHEN param[n] IS NOT NULL THEN param[n], NULL)
                        var whenClauses = new List<SqlWhenClause>();
                        foreach (var param in sqlFunctionCall.Parameters)
                        {
                            whenClauses.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateIsNotNullExpression(param, Data.Access.DataValueType.Bool), param));
                        }
                        var nullExpression = SqlQueryFactory.CreateNull(Data.Access.DataValueType.Bool);
                        var caseExpression = SqlQueryFactory.CreateCaseExpression(whenClauses, nullExpression, Data.Access.DataValueType.Bool);

                        this.Visit(caseExpression);
                    }
                    else
                    {
                        // Non-boolean SN maps directly to COALESCE over the same parameters,
                        // keeping the call's expected type.
                        var coalesceFunction = SqlQueryFactory.CreateCoalesceFunction(sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                        coalesceFunction.Accept(this);
                    }
                }
                else
                {
                    base.Visit(sqlFunctionCall);
                }
            }

            public override void Visit(SqlDateTimeType type)
            {
                this.Append("TIMESTAMP");
            }

            public override void Visit(SqlDateTimeValue value)
            {
                // The value's Image is placed between the quotes exactly as it is, with no
                // reformatting.
                this.Append(string.Format(CultureInfo.InvariantCulture, "TIMESTAMP '{0}'", value.Image));
            }

            public override void Visit(SqlDateValue value)
            {
                this.Append(string.Format(CultureInfo.InvariantCulture, "DATE '{0}'", value.Image));
            }

            public override void Visit(SqlTimeValue value)
            {
                // Uses a 24-hour clock and six fractional digits, so half past 1:05:09 PM becomes
                // TIME '13:05:09.500000'.
                this.Append(string.Format(CultureInfo.InvariantCulture, "TIME '{0}'", value.Value.ToString("HH:mm:ss.ffffff", CultureInfo.InvariantCulture)));
            }

            public override void Visit(SqlTimeSpanValue value)
            {
                // Only targets whose external type name starts with INTERVAL get the day-prefixed
                // literal. All others use base formatting.
                if (value.ExpectedExternalTypeInfo.TypeName.StartsWith("INTERVAL", StringComparison.OrdinalIgnoreCase))
                {
                    // INTERVAL targets get a day-prefixed literal, e.g. 1 day 2 h 3 min 4 s
                    // becomes '01 02:03:04'. The fractional part is only added when the
                    // sub-second component is non-zero, and F trims trailing zeros.
                    var timeSpanFormatString =
                        // Print in days to avoid the argument splitting by colon
                        value.Value.Ticks % TimeSpan.TicksPerSecond == 0 ? @"dd\ hh\:mm\:ss" : @"dd\ hh\:mm\:ss\.FFFFFFF";

                    // Custom TimeSpan format strings never print a sign, so the minus is prefixed
                    // by hand. For example, minus one day two hours gives '-01 02:00:00'. dd pads
                    // to at least two digits, so 123 days prints as 123.
                    var timeSpanString = (value.Value < TimeSpan.Zero ? "-" : string.Empty) + value.Value.ToString(timeSpanFormatString, CultureInfo.InvariantCulture);

                    this.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", timeSpanString));
                }
                else
                {
                    base.Visit(value);
                }
            }

            public override void Visit(SqlTableName tableName)
            {
                // Tables flagged as custom queries are inlined as a parenthesized subquery instead
                // of being referenced by name.
                if (this.DataSchema.Tables.TryGet(tableName.Name, out var table) && table.IsCustomQuery)
                {
                    // Custom query are done with this query + mode = all constants.
                    // This is due to tables with no columns queries generating a "weird" query if just doing table.Name
                    var oldFormat = this.SetPreparedStatementMode(PreparedStatementMode.None);
                    this.Append("(");
                    this.FormatCustomQuery(table.CustomQuery);
                    this.Append(")");
                    // The previous mode is restored only after the subquery is written. Values
                    // inside the subquery are emitted as literals, while parameters in the rest of
                    // the statement still use "?" placeholders.
                    this.SetPreparedStatementMode(oldFormat);
                }
                else if (this.mapping != null && this.mapping.TryGetValue(tableName.Name, out var qualifiedName))
                {
                    // Null or empty parts are dropped, so a mapping of (null, "s", "t") produces
                    // "s"."t". The separator is written before every part except the first.
                    var toJoin = new[] { qualifiedName.CatalogName, qualifiedName.SchemaName, qualifiedName.TableName };
                    var seperator = string.Empty;
                    foreach (var part in toJoin.Where(p => !string.IsNullOrEmpty(p)))
                    {
                        this.Append(seperator);
                        seperator = ".";
                        this.AppendIdentifier(part);
                    }
                }
                else
                {
                    base.Visit(tableName);
                }
            }

            protected override void AppendTopClause(int numberOfRows)
            {
                // Emits the row limit with a trailing space, e.g. 10 becomes "TOP 10 ".
                this.Append(string.Format(CultureInfo.InvariantCulture, "TOP {0} ", numberOfRows));
            }

            private void FormatExtractCall(SqlExpression expression, string extractType)
            {
                // Produces EXTRACT(field FROM expression). The field text is appended as it is,
                // without identifier escaping.
                this.Append("EXTRACT");
                this.AppendLeftParenthesis();
                this.Append(extractType);
                this.Append(" FROM ");
                expression.Accept(this);
                this.AppendRightParenthesis();
            }
        }
    }
}
