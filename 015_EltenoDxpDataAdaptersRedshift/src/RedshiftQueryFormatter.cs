/*
 * Turns a SqlQuery tree into Redshift SQL text by overriding the visitor methods of the
 * PostgreSQL-base formatter, and falls back to the base class for every case it does not handle
 * itself. FormatQuery puts the query tag on its own line before the base output. Function calls
 * are matched by their upper-cased name and rewritten into Redshift syntax: AT TIME ZONE, EXTRACT
 * wrapped in a cast, INTERVAL_CMP, WITHIN GROUP aggregates and dotted nested column names. Table
 * names found in the nested-tables dictionary are written as the dotted alias path of their
 * RedshiftPath instead of as a base table reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Types;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    internal class RedshiftQueryFormatter : PostgreSqlBaseQueryFormatter
    {
        /// <summary>
        /// Written verbatim as the first line of every formatted query, so whatever it contains
        /// becomes part of the SQL text that is sent.
        /// </summary>
        private readonly string queryTag;
        /// <summary>
        /// Maps a table name to a RedshiftPath. A hit in Visit(SqlTableName) replaces the table
        /// name with that path's alias form.
        /// </summary>
        private readonly IReadOnlyDictionary<string, RedshiftPath> nestedTablesDictionary;

        public RedshiftQueryFormatter(DataSchema schema, SqlParameterCollection parameters, IReadOnlyDictionary<string, RedshiftPath> nestedTablesDictionary, string queryTag) :
            base(schema, parameters, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuoteBackslash)
        {
            this.queryTag = queryTag;
            this.nestedTablesDictionary = nestedTablesDictionary;
        }
        
        public override string FormatQuery(SqlQuery query)
        {
            return queryTag + Environment.NewLine + base.FormatQuery(query);
        }

        public override void Visit(SqlUnaryMinusExpression sqlUnaryMinusExpression)
        {
            // Parenthesizing the operand stops two minus signs from merging into "--", which
            // starts a SQL line comment, and keeps compound operands grouped: -(-1) and -(a + b).
            Append("-(");
            sqlUnaryMinusExpression.Expression.Accept(this);
            Append(")");
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // Invariant upper-casing makes the match case-insensitive, so "listagg" takes the
            // LISTAGG branch; INTERVAL_CMP writes this upper-cased form.
            var normalizedFunctioName = sqlFunctionCall.Name.ToUpperInvariant();
            switch (normalizedFunctioName)
            {
                // ATTIMEZONE(x, tz) becomes "x AT TIME ZONE tz" with no enclosing parentheses; the
                // first two parameters are read by index, so fewer than two throws.
                case "ATTIMEZONE":
                    sqlFunctionCall.Parameters[0].Accept(this);
                    AppendWithPadding("AT TIME ZONE", true, true);
                    sqlFunctionCall.Parameters[1].Accept(this);
                    break;
                case "EXTRACT":
                    // EXTRACT(part, value) becomes CAST(EXTRACT(part FROM value) AS INT4).
                    AppendExtractFunction(sqlFunctionCall.Parameters[0], sqlFunctionCall.Parameters[1]);
                    break;
                case "INTERVAL_CMP":
                    Append(normalizedFunctioName);
                    AppendLeftParenthesis();
                    // Each operand is prefixed with INTERVAL, so INTERVAL_CMP(a, b) becomes
                    // INTERVAL_CMP(INTERVAL a, INTERVAL b).
                    AcceptIntervalLiteral(sqlFunctionCall.Parameters[0]);
                    AppendWithPadding(",", false, true);
                    AcceptIntervalLiteral(sqlFunctionCall.Parameters[1]);
                    AppendRightParenthesis();
                    break;
                case "LISTAGG":
                    FormatListAggFunction(sqlFunctionCall.Parameters);
                    break;
                case "MICROSECOND":
                    AppendDateTimeCall(sqlFunctionCall, "MICROSECONDS");
                    break;
                case "MILLISECOND":
                    AppendDateTimeCall(sqlFunctionCall, "MILLISECONDS");
                    break;
                case "PERCENTILE_CONT":
                    AppendPercentileFunction(normalizedFunctioName, sqlFunctionCall.Parameters);
                    break;
                case "POSITION":
                    Append("POSITION");
                    AppendLeftParenthesis();
                    sqlFunctionCall.Parameters[0].Accept(this);
                    AppendWithPadding("IN", true, true);
                    sqlFunctionCall.Parameters[1].Accept(this);
                    AppendRightParenthesis();
                    break;
                case "NESTED_COLUMN_NAME":
                    var prefix = string.Empty;
                    // Every parameter must be a SqlStringValue, otherwise Cast throws
                    // InvalidCastException. Parameters "a" and "b" are written as two identifiers
                    // joined by a dot with no spaces.
                    foreach (var stringValue in sqlFunctionCall.Parameters.Cast<SqlStringValue>())
                    {
                        Append(prefix);
                        AppendIdentifier(stringValue.Value);
                        prefix = ".";
                    }
                    break;
                default:
                    base.Visit(sqlFunctionCall);
                    break;
            }
        }

        public override void Visit(SqlSetFunctionCall functionCall)
        {
            var normalizedFunctioName = functionCall.Name.ToUpperInvariant();
            switch (normalizedFunctioName)
            {
                case "APPROXIMATECOUNT":
                    // APPROXIMATECOUNT with Distinct set becomes APPROXIMATE COUNT(DISTINCT x).
                    FormatApproximateCountFunction(functionCall.Parameter, functionCall.Distinct);
                    break;
                case "APPROXIMATE_PERCENTILE_DISC":
                    // The two-word name is passed as written; the upper-casing in
                    // AppendWithinGroupFunction leaves it unchanged.
                    AppendPercentileFunction("APPROXIMATE PERCENTILE_DISC", functionCall.Parameters);
                    break;
                case "LISTAGG":
                    FormatListAggFunction(functionCall.Parameters, functionCall.Distinct);
                    break;
                case "PERCENTILE_CONT":
                    AppendPercentileFunction(normalizedFunctioName, functionCall.Parameters);
                    break;
                default:
                    base.Visit(functionCall);
                    break;
            }
        }

        public override void Visit(SqlDateTimeValue value)
        {
            // Literal mode is forced so the value is written inline instead of as a parameter. The
            // earlier mode is put back at the end of the method.
            var previousMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
            var externalTypename = value.ExpectedExternalTypeInfo?.TypeName.ToUpperInvariant();

            // A null ExpectedExternalTypeInfo gives a null name and takes the base path. Only
            // timestamp-with-time-zone targets get an explicit offset.
            if (externalTypename == "TIMESTAMPTZ" || externalTypename == "TIMESTAMP WITH TIME ZONE")
            {
                var dateValue = value.Value;
                // The offset comes from the machine's local time zone at that value's own instant,
                // so daylight saving is applied for the value's date.
                var timeZoneOffsetFromUtc = TimeZoneInfo.Local.GetUtcOffset(dateValue);

                // Fractional seconds are dropped. A negative TimeSpan already formats with a
                // leading "-", so "+" is added only for zero or positive offsets: one hour ahead
                // gives "...03:04:05+01:00:00" and five hours behind gives "...03:04:05-05:00:00".
                Append($"'{dateValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}{(timeZoneOffsetFromUtc.Ticks >= 0 ? "+" : string.Empty)}{timeZoneOffsetFromUtc}'");
            }
            else
            {
                base.Visit(value);
            }

            SetPreparedStatementMode(previousMode);
        }

        public override void Visit(SqlTableName tableName)
        {
            // The lookup uses the plain table name, with the dictionary's own key comparison.
            if (nestedTablesDictionary.TryGetValue(tableName.Name, out var tablePath))
            {
                AppendNestedTableReference(tablePath);
            }
            else
            {
                base.Visit(tableName);
            }
        }

        protected override void AppendGroupIdentifiers(DataTableSchema tableSchema)
        {
            // Both attributes are needed to write the "catalog.schema." prefix; if either one is
            // missing, the base grouping is used instead.
            if (tableSchema.Attributes.TryGetValue("CATALOG_NAME", out var catalog) &&
                tableSchema.Attributes.TryGetValue("SCHEMA_NAME", out var schema))
            {
                AppendIdentifier(catalog);
                Append(".");
                AppendIdentifier(schema);
                Append(".");
            }
            else
            {
                base.AppendGroupIdentifiers(tableSchema);
            }
        }

        /// <summary>
        /// Wraps whatever appendAction writes in CAST(... AS castType).
        /// </summary>
        private void AppendCast(Action appendAction, string castType)
        {
            Append("CAST");
            AppendLeftParenthesis();
            appendAction.Invoke();
            AppendWithPadding("AS", true, true);
            Append(castType);
            AppendRightParenthesis();
        }

        private void AppendNestedTableReference(RedshiftPath tablePath)
        {
            // Joins PathWithAliasExclusive with dots. For an array column "items" under table "t",
            // that path is ["t", "items"], which is written as t.items.
            var previousIdentifier = string.Empty;
            foreach (var identifier in tablePath.PathWithAliasExclusive)
            {
                Append(previousIdentifier);
                AppendIdentifier(identifier);
                previousIdentifier = ".";
            }
        }

        private void FormatApproximateCountFunction(SqlExpression parameter, bool distinct)
        {
            Append("APPROXIMATE COUNT");
            AppendLeftParenthesis();
            if (distinct)
            {
                AppendWithPadding("DISTINCT", false, true);
            }

            parameter.Accept(this);
            AppendRightParenthesis();
        }

        private void AcceptIntervalLiteral(SqlTreeNode parameter)
        {
            AppendWithPadding("INTERVAL", false, true);
            parameter.Accept(this);
        }

        private void FormatListAggFunction(IList<SqlExpression> parameters, bool distinct = false)
        {
            // With exactly three parameters, the first two stay as arguments and the third becomes
            // the WITHIN GROUP ORDER BY. With any other count, all parameters are arguments and no
            // WITHIN GROUP clause is written.
            var functionParameters = parameters.Count == 3 ? new[] { parameters[0], parameters[1] } : parameters;
            var groupParameter = parameters.Count == 3 ? parameters[2] : null;
            AppendWithinGroupFunction("LISTAGG", functionParameters, groupParameter, distinct);
        }

        private void AppendPercentileFunction(string functionName, IList<SqlExpression> parameters)
        {
            // Only the first parameter is a function argument; when there are exactly two, the
            // second becomes the WITHIN GROUP ORDER BY.
            var functionParameters = new[] { parameters[0] };
            var groupParameter = parameters.Count == 2 ? parameters[1] : null;
            AppendWithinGroupFunction(functionName, functionParameters, groupParameter);
        }

        private void AppendWithinGroupFunction<T>(string functionName, IEnumerable<T> functionParameters, SqlTreeNode groupParameter = null, bool distinct = false)
            where T : SqlTreeNode
        {
            // Produces NAME(DISTINCT a, b) WITHIN GROUP (ORDER BY g), leaving out DISTINCT or the
            // group clause when they do not apply, for example PERCENTILE_CONT(0.5) WITHIN GROUP
            // (ORDER BY x).
            Append(functionName.ToUpperInvariant());
            AppendLeftParenthesis();
            if (distinct)
            {
                AppendWithPadding("DISTINCT", false, true);
            }

            AppendCommaSeparated(functionParameters);
            AppendRightParenthesis();
            if (groupParameter != null)
            {
                AppendWithPadding("WITHIN GROUP", true, true);
                AppendLeftParenthesis();
                AppendWithPadding("ORDER BY", false, true);
                groupParameter.Accept(this);
                AppendRightParenthesis();
            }
        }

        private void AppendExtractFunction(SqlTreeNode datepartParameter, SqlTreeNode dateTimeParameter)
        {
            // The cast makes the EXTRACT result always typed as INT4, whatever datepart is
            // requested.
            AppendCast(() => { 
                Append("EXTRACT");
                AppendLeftParenthesis();
                datepartParameter.Accept(this);
                AppendWithPadding("FROM", true, true);
                dateTimeParameter.Accept(this);
                AppendRightParenthesis();
            },
            "INT4");
        }
    }
}
