/*
 * Prepares a query by flattening nested subqueries with the framework's aggressive unnesting, and
 * returns the rewritten query.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    internal static class SharepointQueryTransformer
    {
        public static SqlQuery Transform(SqlQuery query)
        {
            return UnnestSqlQueryTransformation.UnnestAggressive(query);
        }
    }
}
