/*
 * Turns a query tree into SQL Server SQL text, either with values written inline or with named
 * prepared-statement placeholders whose values are returned alongside the text. Both entry points
 * build a private visitor on top of the shared formatter and run it over the whole query. The
 * visitor renames or reshapes a few functions into SQL Server forms: FIRST and LAST become MIN and
 * MAX, date-part functions become DATEPART, and STAsBinary is written as a method call. It also
 * renders table references as bracketed [group].[name] identifiers, always with an AS alias. It
 * casts uniqueidentifier columns to text and writes row limits as TOP(n).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.SqlServer {
	internal static class SqlServerQueryFormatter {
        public static string FormatQuery(SqlQuery query, DataSchema schema) {
            return new SqlServerQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.None).FormatQuery(query);
        }

        /// <summary>
        /// Formatting must finish before the loop below runs, because PreparedStatementValues is
        /// filled while the visitor walks the query. Assigning through the indexer means a repeated
        /// name keeps the last value rather than throwing.
        /// </summary>
        public static string FormatQueryNamedParameters(SqlQuery query, DataSchema schema, out Dictionary<string, SqlConstantValue> parameters) {
		    var visitor = new SqlServerQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.NamedWithUniqueIdentifier);
		    var formattedQuery = visitor.FormatQuery(query);
			parameters = new Dictionary<string, SqlConstantValue>();
		    foreach (var t in visitor.PreparedStatementValues) {
                parameters[t.Item1] = t.Item2;
		    }

		    return formattedQuery;
		}

        /// <summary>
        /// Configured for double-quote identifier escaping, single-quote string literals and no
        /// layout formatting, in the given prepared-statement mode.
        /// </summary>
        private class SqlServerQueryFormatterVisitor : SqlQueryFormatterVisitor {
            public SqlServerQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, SqlQueryFormatter.PreparedStatementMode mode)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, mode, schema, parameters) {
            }

			/// <summary>
			/// Names are matched case-insensitively, so "first" is handled the same as "FIRST". Any
			/// other set function passes to the base unchanged.
			/// </summary>
			public override void Visit(SqlSetFunctionCall call) {
                SqlSetFunctionCall intermediate;
                switch (call.Name.ToUpperInvariant()) {
                    case "FIRST":
                        intermediate = SqlQueryFactory.CreateMinFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    case "LAST":
                        intermediate = SqlQueryFactory.CreateMaxFunction(call.Parameter, false, call.ExpectedType);
                        break;
                    default:
                        intermediate = call;
                        break;
                }

            base.Visit(intermediate);
			}

            /// <summary>
            /// Each date-part name is rewritten to DATEPART with a SQL Server part code, and the
            /// rewritten call is then formatted by the base.
            /// </summary>
            public override void Visit(SqlFunctionCall sqlFunctionCall) {
                var function = sqlFunctionCall.Name.ToUpperInvariant();
                SqlFunctionCall intermediate = sqlFunctionCall;

                switch (function) {
                    case "QUARTER":
                        intermediate = CreateDatePartCall("q", sqlFunctionCall.Parameters);
                        break;
                    case "WEEK":
                        intermediate = CreateDatePartCall("ww", sqlFunctionCall.Parameters);
                        break;
                    case "DAYOFMONTH":
                        intermediate = CreateDatePartCall("dd", sqlFunctionCall.Parameters);
                        break;
                    case "DAYOFYEAR":
                        intermediate = CreateDatePartCall("y", sqlFunctionCall.Parameters);
                        break;
                    case "DAYOFWEEK":
                        intermediate = CreateDatePartCall("dw", sqlFunctionCall.Parameters);
                        break;
                    case "HOUR":
                        intermediate = CreateDatePartCall("hh", sqlFunctionCall.Parameters);
                        break;
                    case "MINUTE":
                        intermediate = CreateDatePartCall("n", sqlFunctionCall.Parameters);
                        break;
                    case "SECOND":
                        intermediate = CreateDatePartCall("s", sqlFunctionCall.Parameters);
                        break;
                    case "MILLISECOND":
                        intermediate = CreateDatePartCall("ms", sqlFunctionCall.Parameters);
                        break;
                    // Written as method syntax, so STASBINARY(col) becomes col.STAsBinary().
                    // Single() throws unless there is exactly one parameter, and the early return
                    // skips normal function formatting.
                    case "STASBINARY":
                        intermediate.Parameters.Single().Accept(this);
                        Append(".STAsBinary()");
                        return;
                }

				base.Visit(intermediate);
			}


            /// <summary>
            /// An alias is always emitted. Without an explicit alias, the table's own schema name
            /// is used, so later column references have a stable name to qualify.
            /// </summary>
            public override void Visit(SqlTableNameReference tableName) {
                tableName.TableName.Accept(this);

                if (string.IsNullOrEmpty(tableName.Alias)) {
                    Append(" AS [");
                    Append(EscapeIdentifier(tableName.TableName.Name));
                    Append("]");
                } else {
                    Append(" AS [");
                    Append(EscapeIdentifier(tableName.Alias));
                    Append("]");
                }
            }

            /// <summary>
            /// Custom-query tables are inlined as a parenthesised subquery in place of a table
            /// name.
            /// </summary>
            public override void Visit(SqlTableName tableName) {
                var table = DataSchema.Tables[tableName.Name];

                if (table.IsCustomQuery) {
                    Append("(");
                    FormatCustomQuery(table.CustomQuery);
                    Append(")");
                    return;
                }

                string group = table.Group;
                string name = table.TableDisplayName;

                // When no group is stored, the schema name is split at a '#' that is not part of a
                // '##' pair, and each '##' is then unescaped to '#'. For example, "dbo#Orders"
                // gives [dbo].[Orders], and "a##b#c" gives group "a#b" and name "c". The greedy
                // first group makes the last such '#' the split point.
                if (group == null) {
                    Regex regex = new Regex("(.*[^#](##)*)#([^#].*)");
                    Match match = regex.Match(tableName.Name);
                    group = match.Groups[1].Value.ReplaceOrdinal("##", "#");
                    name = match.Groups[3].Value.ReplaceOrdinal("##", "#");
                }

                Append("[");
                Append(EscapeIdentifier(group));
                Append("].[");
                Append(EscapeIdentifier(name));
                Append("]");
            }

            /// <summary>
            /// Columns whose external type is UNIQUEIDENTIFIER, compared case-insensitively, are
            /// wrapped as Cast(col as CHAR(36)), so the value is read as its 36-character text
            /// form.
            /// </summary>
            public override void Visit(SqlColumnName columnName) {
                string externalType;
                if (columnName != null && columnName.Metadata != null && columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out externalType)
                    && externalType.ToUpperInvariant() == "UNIQUEIDENTIFIER") {
                    Append(" Cast(");
                    base.Visit(columnName);
                    Append(" as CHAR(36)) ");
                } else {
                    base.Visit(columnName);
                }
            }

            /// <summary>
            /// Emits " TOP(n) ", using invariant culture so the count never picks up locale digit
            /// grouping. For example, 100 gives " TOP(100) ".
            /// </summary>
            protected override void AppendTopClause(int numberOfRows) {
                Append(" TOP");
                AppendLeftParenthesis();
                Append(numberOfRows.ToString(System.Globalization.CultureInfo.InvariantCulture));
                AppendRightParenthesis();
                Append(" ");
            }

            /// <summary>
            /// Only the first original parameter is kept, and First() throws if there are none. For
            /// example, WEEK(d) becomes DATEPART with the literal "ww" followed by d.
            /// </summary>
            private static SqlFunctionCall CreateDatePartCall(string format, IEnumerable<SqlExpression> parameters) {
                var newParameters = new List<SqlExpression> {
                    SqlQueryFactory.CreateLiteralValue(format),
                    parameters.First()
                };
                return SqlQueryFactory.CreateFunctionCall("DATEPART", newParameters);
            }
        }
    }
}
