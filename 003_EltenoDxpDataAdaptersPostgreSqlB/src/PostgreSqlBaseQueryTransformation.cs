/*
 * Rewrites a query tree into a form suited to PostgreSQL by copying it with CopyVisitor. Transform
 * first runs TransformQuery, which pulls out null comparisons and rewrites string concatenation
 * operators, and then walks the result with the same instance. During the walk, FIRST and LAST
 * aggregates become MIN and MAX, or bool_and and bool_or for a boolean argument, and SN calls
 * become COALESCE. The copied tree is read back from Result.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using log4net;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    internal abstract class PostgreSqlBaseQueryTransformation : CopyVisitor
    {
        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            string functionName = sqlSetFunctionCall.Name.ToUpperInvariant();
            // Calls with several arguments are copied as they are, because the rewrites below only
            // look at the single Parameter.
            if (sqlSetFunctionCall.Parameters.Count > 1)
            {
                base.Visit(sqlSetFunctionCall);
            }
            else if (sqlSetFunctionCall.Parameter != null && sqlSetFunctionCall.Parameter.ExpectedType == DataValueType.Bool)
            {
                // PostgreSql doesnt have First and Last aggregate for bool values, they are implemented here
                switch (functionName)
                {
                    // For booleans, false sorts before true, so MIN is true only when every value
                    // is true, which is what bool_and gives. For example, true and false give
                    // false.
                    case "FIRST":
                    case "MIN":
                        base.Visit(SqlQueryFactory.CreateSetFunctionCall("bool_and", sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
                        break;
                    // MAX is true when any value is true, which bool_or gives.
                    case "LAST":
                    case "MAX":
                        base.Visit(SqlQueryFactory.CreateSetFunctionCall("bool_or", sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
                        break;
                    default:
                        base.Visit(sqlSetFunctionCall);
                        break;
                }

            }
            else
            {
                switch (functionName)
                {
                    // For other types FIRST and LAST are mapped onto MIN and MAX; a null
                    // Parameter, as with COUNT(*), reaches the default branch and is copied
                    // unchanged.
                    case "FIRST":
                        base.Visit(SqlQueryFactory.CreateMinFunction(sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
                        break;
                    case "LAST":
                        base.Visit(SqlQueryFactory.CreateMaxFunction(sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
                        break;
                    default:
                        base.Visit(sqlSetFunctionCall);
                        break;
                }
            }
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            string functionName = sqlFunctionCall.Name.ToUpperInvariant();
            if (functionName == "SN")
            {
                // The COALESCE call is passed to this class's Visit rather than base.Visit, so it
                // goes through this visitor's own dispatch.
                Visit(SqlQueryFactory.CreateCoalesceFunction(sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType));
            }
            else
            {
                base.Visit(sqlFunctionCall);
            }
        }

        /// <summary>
        /// Order matters: TransformQuery runs before the visit, so the copy is made from the
        /// already rewritten query.
        /// </summary>
        protected static SqlQuery Transform(SqlQuery query, PostgreSqlBaseQueryTransformation transformation)
        {
            query = transformation.TransformQuery(query);
            query.Accept(transformation);
            return (SqlQuery)transformation.Result;
        }

        /// <summary>
        /// Transforms the SQL query before it's transformed to Postgre SQL flavor.
        /// </summary>
        /// <param name="query">A reference to a query; this references is never null.</param>
        /// <returns>The transformed query.</returns>
        protected virtual SqlQuery TransformQuery(SqlQuery query)
        {
            query = RowValuesTransformation.ExtractNullComparisons<SqlQuery>(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after null comparisons have been extracted: {0}", query);
            }

            // Item1 is the rewritten query and Item2 says whether anything changed; Item2 only
            // decides whether to log.
            var rewriteConcatOperators = PostgreSqlMethods.Concat.RewriteOperators(query);
            query = rewriteConcatOperators.Item1;

            if (rewriteConcatOperators.Item2 && Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after rewriting string concatenation operators: {0}", query);
            }

            return query;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PostgreSqlBaseQueryTransformation));
    }
}
