/*
 * Rewrites a parsed SQL query tree into a form BigQuery accepts, running a fixed chain of
 * tree-to-tree passes. The chain is: a geography-to-binary pass, a partition pass using the data
 * source schema, and extraction of NULL row-value comparisons. After those, this CopyVisitor maps
 * casts, column names and functions, and a final pass cleans column aliases. Each pass takes the
 * previous pass's output, and the query is logged at debug level between steps. Instances are
 * created only inside Transform, and each instance is used for a single copy.
 */
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Visitors;
using System;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// Applies some BigQuery specific transformations on a SQL query tree.
    /// </summary>
    internal class BigQueryTransformer : CopyVisitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQueryTransformer));

        /// <summary>
        /// Private, so the visitor can only be driven through Transform.
        /// </summary>
        private BigQueryTransformer()
        {
        }

        /// <summary>
        ///  Transform a TIBCO SQL query into a BigQuery compliant SQL query.
        /// </summary>
        /// <param name="query">A SQL query in TIBCO SQL.</param>
        /// <param name="schema">The schema of the BigQuery data source.</param>
        public static SqlQuery Transform(SqlQuery query, DataSchema schema)
        {
            query = GeographyToBinaryTransformer.Transform(query);
            Logger.DebugFormat("Query after geography to binary transformation: '{0}'", query);

            query = PartitionTransformer.Transform(query, schema);
            Logger.DebugFormat("Query after partition transformation: '{0}'", query);

            // BigQuery doesn't understand NULL as column name
            // Replace RowValues with NULL with comparisons on NULL
            query = RowValuesTransformation.ExtractNullComparisons(query);
            Logger.DebugFormat("Query after extract null comparisons transformation: '{0}'", query);

            var transformation = new BigQueryTransformer();
            // CopyVisitor builds a new tree while visiting; Result holds the copied root, which is
            // cast back to SqlQuery.
            query.Accept(transformation);
            var transformedQuery = (SqlQuery)transformation.Result;
            Logger.DebugFormat("Query after applying BigQuery specific transformations: '{0}'", transformedQuery);

            // FixColumnAlias is applied to the column aliases of the already rewritten query, so
            // it runs last.
            var resultQuery = ReplaceColumnAliasesTransformer.Transform(transformedQuery, FixColumnAlias);
            Logger.DebugFormat("Query after replace column aliases transformation: '{0}'", resultQuery);
            return resultQuery;
        }

        public override void Visit(SqlCastExpression castExpression)
        {
            // BigQuery doesn't accept Cast(SqlIntegerValue to String), so create a new long value instead
            if (castExpression.Expression is SqlIntegerValue integerValue)
            {
                // Only integer literals are affected. The cast node itself is dropped and replaced
                // by a Long literal carrying the same value and external type info; casts of any
                // other expression are copied unchanged.
                SqlQueryFactory.CreateValue(integerValue.Value, DataValueType.Long, integerValue.ExpectedExternalTypeInfo).Accept(this);
                return;
            }

            base.Visit(castExpression);
        }

        public override void Visit(SqlColumnName columnName)
        {
            // Brackets are stripped everywhere in the name, e.g. "tags[].name" becomes
            // "tags.name". The table name, expected type and metadata are carried over to the new
            // node, so a RepeatedLevels attribute survives.
            var columnNameString = RemoveArraySymbols(columnName.ColumnName);
            columnName = SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, columnNameString, columnName.ExpectedType, columnName.Metadata);

            base.Visit(columnName);
        }

        public override void Visit(SqlSetFunctionCall functionCall)
        {
            SqlSetFunctionCall resultFunctionCall;
            // Matching is case-insensitive. FIRST becomes MIN and LAST becomes MAX over the same
            // parameter, with the distinct flag set to false; other set functions are copied as
            // they are.
            switch (functionCall.Name.ToUpperInvariant())
            {
                case "FIRST":
                    resultFunctionCall = SqlQueryFactory.CreateMinFunction(functionCall.Parameter, false, functionCall.ExpectedType);
                    break;
                case "LAST":
                    resultFunctionCall = SqlQueryFactory.CreateMaxFunction(functionCall.Parameter, false, functionCall.ExpectedType);
                    break;
                default:
                    resultFunctionCall = functionCall;
                    break;
            }
            base.Visit(resultFunctionCall);
        }

        /// <summary>
        /// Maps some functions to their BigQuery equivalents.
        /// </summary>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            SqlFunctionCall resultFunctionCall;
            // Date and time part functions become EXTRACT calls; LEN, SUBSTRING and SN are
            // renamed, keeping all of their parameters. Any other name passes through unchanged.
            switch (sqlFunctionCall.Name.ToUpperInvariant())
            {
                case "YEAR":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "YEAR");
                    break;
                case "QUARTER":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "QUARTER");
                    break;
                case "MONTH":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "MONTH");
                    break;
                case "WEEK":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "WEEK");
                    break;
                case "DAY":
                case "DAYOFMONTH":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "DAY");
                    break;
                case "DAYOFYEAR":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "DAYOFYEAR");
                    break;
                case "DAYOFWEEK":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "DAYOFWEEK");
                    break;
                case "HOUR":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "HOUR");
                    break;
                case "MINUTE":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "MINUTE");
                    break;
                case "SECOND":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "SECOND");
                    break;
                case "MILLISECOND":
                    resultFunctionCall = CreateExtractFunctionCall(sqlFunctionCall, "MILLISECOND");
                    break;
                case "LEN":
                    resultFunctionCall = SqlQueryFactory.CreateFunctionCall("LENGTH", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                    break;
                case "SUBSTRING":
                    resultFunctionCall = SqlQueryFactory.CreateFunctionCall("SUBSTR", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                    break;
                case "SN":
                    resultFunctionCall = SqlQueryFactory.CreateFunctionCall("COALESCE", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType);
                    break;
                default:
                    resultFunctionCall = sqlFunctionCall;
                    break;
            }
            base.Visit(resultFunctionCall);
        }

        private static SqlFunctionCall CreateExtractFunctionCall(SqlFunctionCall functionCall, string part)
        {
            // The part name is passed as a string value ahead of the original first parameter, and
            // any further parameters are dropped. Example: YEAR(d) becomes EXTRACT with the
            // parameters "YEAR" and d.
            return SqlQueryFactory.CreateFunctionCall("EXTRACT", new[] { SqlQueryFactory.CreateValue(part, DataValueType.String), functionCall.Parameters[0] }, functionCall.ExpectedType);
        }

        private static string FixColumnAlias(string columnAlias)
        {
            // BigQuery column names must contain only letters (a-z, A-Z), numbers (0-9), or underscores (_), and it must start with a letter or underscore
            string columnNameWithoutBrackets = RemoveArraySymbols(columnAlias);
            // Each run of disallowed characters collapses to a single underscore, e.g. "a - b"
            // becomes "a_b".
            var cleanColumnName = Regex.Replace(columnNameWithoutBrackets, @"[^a-zA-Z0-9_]+", "_");
            // Example: "1st value[]" becomes "1st value" after bracket removal, then "1st_value",
            // and finally "_1st_value".
            if (Regex.IsMatch(cleanColumnName, @"^\d"))
            {
                // we do not want names starting with numbers
                cleanColumnName = "_" + cleanColumnName;
            }
            return cleanColumnName;
        }

        // BigQuery doesn't seem to like array symbols in column names
        private static string RemoveArraySymbols(string str) =>
            Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(str, "[", string.Empty), "]", string.Empty);
    }
}
