/*
 * Turns a SqlQuery tree into BigQuery SQL text by subclassing the shared formatter visitor, set up
 * for backtick identifiers, single-quoted strings, indented output and no prepared parameters. The
 * overrides rewrite the parts whose BigQuery syntax differs: LIMIT in place of TOP, BigQuery type
 * names in CASTs, date and time functions whose part argument becomes an unquoted keyword once
 * checked against a per-function allow-list, SPLIT with one-based indexes mapped to SAFE_OFFSET,
 * and dotted names split into separately escaped segments. Each visitor holds one
 * BigQueryRepeatedFormatter that Visit(SqlQuery) starts and ends, and the table and column visits
 * ask it whether to format repeated columns in its own way. Unsupported part values and types
 * raise DataAdapterException with a known runtime error.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    internal static class BigQueryFormatter
    {
        /// <summary>
        /// Creates a new visitor for each query, so the visitor's state is not shared between
        /// calls, and returns the text it builds.
        /// </summary>
        public static string FormatQuery(SqlQuery query, DataSchema schema)
        {
            SqlQueryFormatterVisitor visitor = new BigQuerySqlFormatterVisitor(schema, query.Parameters);
            return visitor.FormatQuery(query);
        }

        public class BigQuerySqlFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Holds repeated-column state for the query being formatted. Visit(SqlQuery) calls
            /// StartFormattingQuery before walking the tree and EndFormattingQuery after it, and
            /// the table and column visits query it in between.
            /// </summary>
            private readonly BigQueryRepeatedFormatter repeatedFormatter;

            /// <summary>
            /// With qualifyColumnNames true, which is the default, columns are written with their
            /// table name in front; with false, only the column path is written.
            /// </summary>
            public BigQuerySqlFormatterVisitor(DataSchema? schema, SqlParameterCollection? parameters, bool qualifyColumnNames = true)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote,
                    SqlQueryFormatter.Formatting.Indented, SqlQueryFormatter.PreparedStatementMode.None, schema, parameters)
            {
                QualifyColumnNames = qualifyColumnNames;

                repeatedFormatter = new BigQueryRepeatedFormatter();
            }

            /// <summary>
            /// An instance without schema or parameters, used only by FormatIdentifier to escape a
            /// name outside any query.
            /// </summary>
            private BigQuerySqlFormatterVisitor()
                : this(null, null)
            {
            }

            private bool QualifyColumnNames { get; }

            /// <summary>
            /// Appends the text with a space before and after it, unless told otherwise.
            /// </summary>
            private void AppendWithPadding(string str, bool leftPadding = true, bool rightPadding = true) => base.AppendWithPadding(str, leftPadding, rightPadding);
            
            /// <summary>
            /// Escapes an optional group and a name and joins them with a dot, e.g. group "ds" and
            /// name "t" give `ds`.`t`, and a null group gives just `t`.
            /// </summary>
            public static string FormatIdentifier(string? group, string name)
            {
                BigQuerySqlFormatterVisitor visitor = new BigQuerySqlFormatterVisitor();
                visitor.AppendIdentifier(group, name);
                return visitor.Result;
            }

            /// <summary>
            /// BigQuery has no TOP, so the row limit is written as LIMIT after the whole base
            /// output. The select-clause override below makes sure TOP never appears inside SELECT.
            /// </summary>
            public override void Visit(SqlQuery query)
            {
                repeatedFormatter.StartFormattingQuery(query);

                base.Visit(query);
                if (query.SelectClause?.TopClause.HasValue == true)
                {
                    AppendTopClause(query.SelectClause.TopClause.Value);
                }
                repeatedFormatter.EndFormattingQuery();
            }
            /// <summary>
            /// Replaces the base select clause so that TOP is never written. With an empty column
            /// list, only "SELECT " (and "DISTINCT " when set) is written.
            /// </summary>
            public override void Visit(SqlSelectClause selectClause)
            {
                Append("SELECT ");
                if (selectClause.Distinct)
                    Append("DISTINCT ");
                if (selectClause.Columns.Count > 0)
                    AppendColumnReferences(selectClause.Columns);
            }
            public override void Visit(SqlTableName tableName)
            {
                AppendQualifiedIdentifier(tableName.Name);
            }
            /// <summary>
            /// The repeated formatter is keyed by the alias, or by the table name when the alias is
            /// null or empty. When that key has repeated columns, the table reference and the text
            /// the repeated formatter adds are wrapped together in one pair of parentheses.
            /// </summary>
            public override void Visit(SqlTableNameReference tableNameReference)
            {
                var alias = string.IsNullOrEmpty(tableNameReference.Alias)
                    ? tableNameReference.TableName.Name
                    : tableNameReference.Alias;

                if (repeatedFormatter.HasRepeatedColumns(alias!))
                {
                    Append("(");
                    base.Visit(tableNameReference);
                    repeatedFormatter.AppendUnnestForRepeatedColumns(alias!, this);
                    Append(")");
                }
                else
                {
                    base.Visit(tableNameReference);
                }
            }

            /// <summary>
            /// When the repeated formatter writes the column itself it returns true, and nothing
            /// more is appended. Otherwise the table name is one escaped identifier and the column
            /// name is split on dots, e.g. table "t" and column "rec.field" give `t`.`rec`.`field`.
            /// </summary>
            public override void Visit(SqlColumnName columnName)
            {
                if (repeatedFormatter.FormatColumnIfRepeated(columnName, this))
                {
                    return;
                }
                if (QualifyColumnNames)
                {
                    AppendIdentifier(columnName.TableName);
                    Append(".");
                }

                AppendQualifiedIdentifier(columnName.ColumnName);
            }

            /// <summary>
            /// One case-insensitive allow-list for each function family. A part value is compared
            /// after its spaces and tabs are removed, so "week ( monday )" matches "WEEK(MONDAY)".
            /// The TIME list has only units below a day, the DATE add/sub list only units of a day
            /// and above, and the diff/trunc lists add the WEEK(weekday), ISOWEEK and ISOYEAR
            /// forms.
            /// </summary>
            private static readonly HashSet<string> SupportedTimePartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "HOUR",
                    "MINUTE",
                    "SECOND",
                    "MILLISECOND",
                    "MICROSECOND"
                };

            private static readonly HashSet<string> SupportedDateAddSubPartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "DAY",
                    "WEEK",
                    "MONTH",
                    "QUARTER",
                    "YEAR"
                };

            private static readonly HashSet<string> SupportedDateDiffTruncPartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "DAY",
                    "WEEK",
                    "WEEK(SUNDAY)",
                    "WEEK(MONDAY)",
                    "WEEK(TUESDAY)",
                    "WEEK(WEDNESDAY)",
                    "WEEK(THURSDAY)",
                    "WEEK(FRIDAY)",
                    "WEEK(SATURDAY)",
                    "ISOWEEK",
                    "MONTH",
                    "QUARTER",
                    "YEAR",
                    "ISOYEAR"
                };

            private static readonly HashSet<string> SupportedTimestampTruncPartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "MICROSECOND",
                    "MILLISECOND",
                    "SECOND",
                    "MINUTE",
                    "HOUR",
                    "DAY",
                    "WEEK",
                    "WEEK(SUNDAY)",
                    "WEEK(MONDAY)",
                    "WEEK(TUESDAY)",
                    "WEEK(WEDNESDAY)",
                    "WEEK(THURSDAY)",
                    "WEEK(FRIDAY)",
                    "WEEK(SATURDAY)",
                    "ISOWEEK",
                    "MONTH",
                    "QUARTER",
                    "YEAR",
                    "ISOYEAR"
                };

            private static readonly HashSet<string> SupportedDateTimeAddSubPartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "MICROSECOND",
                    "MILLISECOND",
                    "SECOND",
                    "MINUTE",
                    "HOUR",
                    "DAY",
                    "WEEK",
                    "MONTH",
                    "QUARTER",
                    "YEAR"
                };

            private static readonly HashSet<string> SupportedDateTimeDiffTruncPartArgumentValues =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "MICROSECOND",
                    "MILLISECOND",
                    "SECOND",
                    "MINUTE",
                    "HOUR",
                    "DAY",
                    "WEEK",
                    "WEEK(SUNDAY)",
                    "WEEK(MONDAY)",
                    "WEEK(TUESDAY)",
                    "WEEK(WEDNESDAY)",
                    "WEEK(THURSDAY)",
                    "WEEK(FRIDAY)",
                    "WEEK(SATURDAY)",
                    "ISOWEEK",
                    "MONTH",
                    "QUARTER",
                    "YEAR",
                    "ISOYEAR"
                };

            public override void Visit(SqlFunctionCall functionCall)
            {
                // Names are matched in upper case, so "date_add" takes the same path as
                // "DATE_ADD". Any name not listed here goes to the base formatter.
                switch (functionCall.Name.ToUpperInvariant())
                {
                    case "TIME_ADD":
                    case "TIME_SUB":
                    case "TIMESTAMP_ADD":
                    case "TIMESTAMP_SUB":
                        FormatTimeAddAndSubFunction(functionCall);
                        return;
                    case "TIME_DIFF":
                    case "TIME_TRUNC":
                    case "TIMESTAMP_DIFF":
                        FormatTimeDiffAndTruncFunction(functionCall);
                        return;
                    case "TIMESTAMP_TRUNC":
                        FormatTimestampTruncFunction(functionCall);
                        return;
                    case "DATE_ADD":
                    case "DATE_SUB":
                        FormatDateAddAndSubFunction(functionCall);
                        return;
                    case "DATE_DIFF":
                    case "DATE_TRUNC":
                        FormatDateDiffAndTruncFunction(functionCall);
                        return;
                    case "DATETIME_ADD":
                    case "DATETIME_SUB":
                        FormatDateTimeAddAndSubFunction(functionCall);
                        return;
                    case "DATETIME_DIFF":
                    case "DATETIME_TRUNC":
                        FormatDateTimeDiffAndTruncFunction(functionCall);
                        return;
                    case "EXTRACT":
                        FormatExtractFunction(functionCall);
                        return;
                    case "SPLIT":
                        FormatSplitFunctionCall(functionCall);
                        return;
                    // Each argument is written as an escaped identifier, joined by dots, e.g. "p"
                    // and "col" give `p`.`col`. The Cast throws InvalidCastException if any
                    // argument is not a SqlStringValue.
                    case "PARTITION_COLUMN_NAME":
                        var separator = string.Empty;
                        foreach (var argument in functionCall.Parameters.Cast<SqlStringValue>())
                        {
                            Append(separator);
                            AppendIdentifier(argument.Value);
                            separator = ".";
                        }
                        return; 
                    default:
                        base.Visit(functionCall);
                        return;
                }
            }

            /// <summary>
            /// Formats SPLIT(text, delimiter, n), where n counts from 1 on the left, or from the
            /// right when negative. Positive n reads offset n-1. Negative n reverses the array and
            /// reads offset |n|-1, so n = -1 gives ARRAY_REVERSE(SPLIT(text,
            /// delimiter))[SAFE_OFFSET(0)], the last piece. SAFE_OFFSET gives NULL when the index
            /// is past the end.
            /// </summary>
            private void FormatSplitFunctionCall(SqlFunctionCall functionCall)
            {
                // The index must be known when the query is formatted, so zero, or an n that is
                // not an integer literal, is rejected.
                if (!(functionCall.Parameters[2] is SqlIntegerValue {Value:not 0} nth))
                {
                    throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(
                        Resources.SplitFunctionError));
                }
                
                // BigQuery array indexes start at 0, and negative values are an offset from the end.
                // In Elteno, negative values count from the right, and indexes start at 1
                bool negative = nth.Value < 0;
                if (negative)
                {
                    Append("ARRAY_REVERSE");
                    AppendLeftParenthesis();
                }

                Append("SPLIT");
                AppendLeftParenthesis();
                functionCall.Parameters[0].Accept(this);
                // Writes the comma with a trailing space only, giving "a, b" rather than "a , b".
                AppendWithPadding(",", false, true);
                functionCall.Parameters[1].Accept(this);
                AppendRightParenthesis();
                if (negative)
                    AppendRightParenthesis();
                Append("[SAFE_OFFSET(");
                // The zero-based offset goes through the normal visitor as an Int value, so it is
                // formatted like any other integer literal.
                SqlQueryFactory.CreateValue(Math.Abs(nth.Value) - 1, DataValueType.Int, null).Accept(this);
                Append(")]");
            }


            /// <summary>
            /// Splits on every dot and escapes each segment, e.g. "proj.ds.tbl" becomes
            /// `proj`.`ds`.`tbl`. A name without dots becomes a single escaped segment.
            /// </summary>
            private void AppendQualifiedIdentifier(string qualifiedIdentifier)
            {
                var parts = qualifiedIdentifier.Split('.');
                var separator = string.Empty;
                foreach (var part in parts)
                {
                    Append(separator);
                    separator = ".";
                    AppendIdentifier(part);
                }
            }


            /// <summary>
            /// These overrides map the shared SQL types to BigQuery names: both integer widths
            /// become INT64, float and double FLOAT64, bit BOOL, decimal NUMERIC, and char and
            /// varchar STRING with no length written.
            /// </summary>
            public override void Visit(SqlLongType longType)
            {
                Append("INT64");
            }

            public override void Visit(SqlIntegerType longType)
            {
                Append("INT64");
            }

            public override void Visit(SqlFloatType floatType)
            {
                Append("FLOAT64");
            }

            public override void Visit(SqlBitType type)
            {
                Append("BOOL");
            }

            public override void Visit(SqlDecimalType floatType)
            {
                Append("NUMERIC");
            }

            public override void Visit(SqlCharType floatType)
            {
                Append("STRING");
            }

            public override void Visit(SqlDoubleType type)
            {
                Append("FLOAT64");
            }

            public override void Visit(SqlVarcharType type)
            {
                Append("STRING");
            }

            /// <summary>
            /// Time spans have no BigQuery type here, so a CAST to this type fails with an
            /// unsupported-type error that names the type.
            /// </summary>
            public override void Visit(SqlTimeSpanType type)
            {
                throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(
                    Localization.Format(Resources.Error_UnsupportedType, type.TypeName)));
            }

            /// <summary>
            /// A truth value whose Value is null is written as the NULL literal; any other value is
            /// formatted by the base.
            /// </summary>
            public override void Visit(SqlTruthValue sqlTruthValue)
            {
                if (sqlTruthValue.Value != null)
                {
                    base.Visit(sqlTruthValue);
                }
                else
                {
                    Append("NULL");
                }
            }

            /// <summary>
            /// Column names and string literals are written bare. Any other match expression or
            /// pattern is wrapped in parentheses so its operators stay grouped apart from LIKE,
            /// e.g. a function call becomes (f(x)) NOT LIKE 'a%'.
            /// </summary>
            public override void Visit(SqlLikeExpression sqlLikeExpression)
            {
                var skipMatchExpressionParentheses = sqlLikeExpression.MatchExpression is SqlColumnName
                                                     || sqlLikeExpression.MatchExpression is SqlStringValue;

                if (!skipMatchExpressionParentheses)
                {
                    AppendLeftParenthesis();
                }

                sqlLikeExpression.MatchExpression.Accept(this);

                if (!skipMatchExpressionParentheses)
                {
                    AppendRightParenthesis();
                }

                if (sqlLikeExpression.Negated)
                {
                    Append(" NOT");
                }

                Append(" LIKE ");

                var skipPattern = sqlLikeExpression.Pattern is SqlStringValue;

                if (!skipPattern)
                {
                    AppendLeftParenthesis();
                }

                sqlLikeExpression.Pattern.Accept(this);

                if (!skipPattern)
                {
                    AppendRightParenthesis();
                }
            }

            /// <summary>
            /// Writes CAST(expr AS type), taking the type name from the type overrides above.
            /// </summary>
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
            /// Writes a row value as a comma-separated list in parentheses, e.g. (a, b).
            /// </summary>
            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                AppendLeftParenthesis();
                AppendCommaSeparated(sqlRowValueExpression.Components);
                AppendRightParenthesis();
            }
            
            /// <summary>
            /// Writes `group`.`name`, or only `name` when the group is null; FormatIdentifier uses
            /// it for its result.
            /// </summary>
            public void AppendIdentifier(string? group, string name)
            {
                if (group != null)
                {
                    AppendIdentifier(group);
                    Append(".");
                }

                AppendIdentifier(name);
            }
            
            /// <summary>
            /// Makes the base Append public, so code outside this class that holds the visitor can
            /// write raw text.
            /// </summary>
            public new void Append(string str)
            {
                base.Append(str);
            }
            
            /// <summary>
            /// A top clause of 10 appends " LIMIT 10". The count is printed with the invariant
            /// culture so the digits do not depend on the thread culture.
            /// </summary>
            protected override void AppendTopClause(int rowCount)
            {
                Append(" LIMIT ");
                Append(rowCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// The part argument must be a string literal. Its spaces and tabs are removed but its
            /// case is kept, so "week (monday)" becomes "week(monday)"; callers write it in upper
            /// case.
            /// </summary>
            private static string FormatPartArgument(SqlExpression sqlExpression)
            {
                if (!(sqlExpression is SqlStringValue stringValue))
                {
                    throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(
                        Resources.Error_UnsupportedPartArgumentType));
                }
                return RemoveSpacesAndTabs(stringValue.Value);
            }

            private static string RemoveSpacesAndTabs(string stringValue)
            {
                return Regex.Replace(stringValue, @"[ \t]+", string.Empty);
            }

            /// <summary>
            /// When the part is not in the list, the error names the part and all supported values,
            /// separated by commas.
            /// </summary>
            private static void ValidatePartArgument(string part, ICollection<string> supportedPartArgumentValues)
            {
                if (!supportedPartArgumentValues.Contains(part))
                {
                    throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(
                        Localization.Format(Resources.Error_UnsupportedPartArgumentValueFormat,
                            part, string.Join(", ", supportedPartArgumentValues))));
                }
            }

            /// <summary>
            /// Writes EXTRACT(part FROM expr), taking the part from the first argument without an
            /// allow-list check. " AT TIME ZONE tz" is added only when there are exactly three
            /// arguments.
            /// </summary>
            private void FormatExtractFunction(SqlFunctionCall sqlFunctionCall)
            {
                var merged = FormatPartArgument(sqlFunctionCall.Parameters.First());
                Append("EXTRACT");
                AppendLeftParenthesis();
                AppendWithPadding(merged.ToUpperInvariant());
                AppendWithPadding("FROM");
                sqlFunctionCall.Parameters[1].Accept(this);
                if (sqlFunctionCall.Parameters.Count == 3)
                {
                    AppendWithPadding("AT TIME ZONE", true);
                    sqlFunctionCall.Parameters[2].Accept(this);
                }
                AppendRightParenthesis();
            }

            /// <summary>
            /// Here the part is the last argument, e.g. TIME_ADD(t, 5, 'minute') becomes
            /// TIME_ADD(t, INTERVAL 5 MINUTE), apart from spacing.
            /// </summary>
            private void FormatTimeAddAndSubFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedTimePartArgumentValues);
                FormatTimeLikeAddAndSubFunction(sqlFunctionCall, extractedTimePart);
            }

            private void FormatTimeDiffAndTruncFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedTimePartArgumentValues);
                FormatTimeLikeDiffAndTruncFunction(sqlFunctionCall, extractedTimePart);
            }

            /// <summary>
            /// Unlike the other families, the part is the second argument here, with an optional
            /// third argument for the time zone, so it is read from index 1 rather than from the
            /// end.
            /// </summary>
            private void FormatTimestampTruncFunction(SqlFunctionCall sqlFunctionCall)
            {
                Append(sqlFunctionCall.Name.ToUpperInvariant());
                AppendLeftParenthesis();
                sqlFunctionCall.Parameters[0].Accept(this);
                AppendWithPadding(",");

                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters[1]);
                ValidatePartArgument(extractedTimePart, SupportedTimestampTruncPartArgumentValues);
                Append(extractedTimePart.ToUpperInvariant());

                if (sqlFunctionCall.Parameters.Count == 3)
                {
                    AppendWithPadding(",");
                    sqlFunctionCall.Parameters[2].Accept(this);
                }

                AppendRightParenthesis();
            }

            private void FormatDateAddAndSubFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedDateAddSubPartArgumentValues);
                FormatTimeLikeAddAndSubFunction(sqlFunctionCall, extractedTimePart);
            }

            private void FormatDateDiffAndTruncFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedDateDiffTruncPartArgumentValues);
                FormatTimeLikeDiffAndTruncFunction(sqlFunctionCall, extractedTimePart);
            }
            private void FormatDateTimeAddAndSubFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedDateTimeAddSubPartArgumentValues);
                FormatTimeLikeAddAndSubFunction(sqlFunctionCall, extractedTimePart);
            }

            private void FormatDateTimeDiffAndTruncFunction(SqlFunctionCall sqlFunctionCall)
            {
                var extractedTimePart = FormatPartArgument(sqlFunctionCall.Parameters.Last());
                ValidatePartArgument(extractedTimePart, SupportedDateTimeDiffTruncPartArgumentValues);
                FormatTimeLikeDiffAndTruncFunction(sqlFunctionCall, extractedTimePart);
            }

            /// <summary>
            /// Shared by the TIME, TIMESTAMP, DATE and DATETIME add and sub functions. Only
            /// arguments 0 and 1 are written: the amount follows INTERVAL and the checked part
            /// follows the amount.
            /// </summary>
            private void FormatTimeLikeAddAndSubFunction(SqlFunctionCall sqlFunctionCall, string partValue)
            {
                var functionName = sqlFunctionCall.Name.ToUpperInvariant();
                Append(functionName);
                AppendLeftParenthesis();
                sqlFunctionCall.Parameters[0].Accept(this);
                AppendWithPadding(",");
                AppendWithPadding("INTERVAL");
                sqlFunctionCall.Parameters[1].Accept(this);
                AppendWithPadding(partValue.ToUpperInvariant(), true, false);
                AppendRightParenthesis();
            }

            /// <summary>
            /// Shared by every diff and trunc form except TIMESTAMP_TRUNC. It writes each argument
            /// but the last with a comma after it, then the part keyword, e.g. DATE_DIFF(a, b,
            /// 'week(monday)') becomes DATE_DIFF(a, b, WEEK(MONDAY)).
            /// </summary>
            private void FormatTimeLikeDiffAndTruncFunction(SqlFunctionCall sqlFunctionCall, string partValue)
            {
                var functionName = sqlFunctionCall.Name.ToUpperInvariant();
                Append(functionName);
                AppendLeftParenthesis();
                for (var i = 0; i < sqlFunctionCall.Parameters.Count - 1; i++)
                {
                    sqlFunctionCall.Parameters[i].Accept(this);
                    AppendWithPadding(",");
                }
                Append(partValue.ToUpperInvariant());
                AppendRightParenthesis();
            }
        }
    }
}
