/*
 * Runs a fixed chain of rewrites that prepares a query for MySQL formatting. The chain applies
 * adapter-specific transformations, unnesting, constant folding and propagation, identifier
 * shortening, simplification, an optional zero-date conversion and null-comparison extraction,
 * then ends with a final copy pass through this visitor. Each stage takes the output of the stage
 * before it, so the order below is the order the query sees. When debug logging is on, the
 * intermediate query is logged after four of the stages.
 */
using System.Collections.Generic;
using System.Globalization;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    /// <summary>
    /// Converts a SqlTreeNode by prepping it for use on a <c>MySql</c>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class implements a <c>null</c> query transformation.
    /// </para>
    /// </remarks>
    internal class MySqlQueryTransformer : CopyVisitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MySqlQueryTransformer));

        internal static SqlQuery Transform(SqlQuery query, bool convertZeroDateTimeToMin)
        {
            SqlQuery rewritten;
            // TryTransform is called with None as the requested type. Any result other than None
            // counts as failure here: it is logged as an error and Transform returns null, so
            // callers must be ready for a null query.
            AdapterSpecificTransformations.Types appliedTransformation = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.None, out rewritten);
            if (appliedTransformation != AdapterSpecificTransformations.Types.None)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to apply the {0} transformation to the supplied query.", appliedTransformation.ToString()));
                return null;
            }
            // Unnesting runs on the output of the adapter-specific step; every later stage works
            // on this rewritten tree, not on the caller's query.
            rewritten = UnnestSqlQueryTransformation.Unnest(rewritten);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", rewritten);
            }
            rewritten = ConstantFoldingAndPropagation.Execute(rewritten);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation '{0}'", rewritten);
            }

            IDictionary<string, string> changedNames;
            // Passes 128 as the identifier length limit; the renamed-name map comes back through
            // changedNames.
            rewritten = LimitIdentifierNameLengths.Transform(rewritten, 128, out changedNames);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after limit identifier name length transformation '{0}'", rewritten);
            }
            rewritten = SqlQuerySimplifier.Simplify(rewritten);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transform '{0}'", rewritten);
            }
            // The zero-date conversion runs only when the caller asks for it. Because it comes
            // after simplification, it wraps the column references of the already simplified tree.
            if (convertZeroDateTimeToMin)
            {
               rewritten = ZeroDateTimeToMinConverter.Transform(rewritten);
            }
            

            rewritten = RowValuesTransformation.ExtractNullComparisons(rewritten); //Not needed for MySql, but should not harm.

            // The class adds no visit overrides, so this pass rebuilds the tree with CopyVisitor
            // behaviour. The as cast yields null if Result is not a SqlQuery.
            var mySqlQueryTransformer = new MySqlQueryTransformer();
            rewritten.Accept(mySqlQueryTransformer);
            rewritten = mySqlQueryTransformer.Result as SqlQuery;

            return rewritten;
        }
    }
}
