/*
 * Prepares a SqlQuery for Spark SQL by running a fixed chain of generic transformations, then a
 * copying pass of its own. Transform first rejects any query that needs a union or first/last
 * transformation, logs an error and returns null. Otherwise it limits identifier lengths, unnests
 * subqueries, folds constants, simplifies, propagates external types and extracts null
 * comparisons, in that order, logging each result at debug level. The final visitor copies the
 * tree and only replaces IN tests on row values that hold approximate numeric components.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    /// <summary>
    /// Visitor implementation which performs SqlQuery transformations for SparkSql.
    /// </summary>
    internal class SparkSqlQueryTransformer : CopyVisitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (SparkSqlQueryTransformer));

        /// <summary>
        /// Transforms SqlQueries so that they can be executed against a SparkSql.
        /// </summary>
        /// <param name="query">The SqlQuery to transform.</param>
        /// <returns>The transformed SqlQuery.</returns>
        public static SqlQuery Transform(SqlQuery query)
        {
            SqlQuery transformedQuery;
            // Any result other than None means one of the two requested transformations applied,
            // which this adapter cannot run. Callers must handle the null return.
            var usedTransformations = AdapterSpecificTransformations.TryTransform(query,
                AdapterSpecificTransformations.Types.Union | AdapterSpecificTransformations.Types.DropFirstLast, out transformedQuery);
            if (usedTransformations != AdapterSpecificTransformations.Types.None)
            {
                // A transformation is not supported by this system.
                Logger.Error(
                    string.Format(CultureInfo.InvariantCulture,
                        "Unable to apply the {0} transformation to the supplied query.", usedTransformations.ToString()));
                return null;
            }

            IDictionary<string, string> changedNames;
            // Identifiers are capped at 128 characters. The renamed identifiers are returned in
            // changedNames but are not used further here.
            transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 128, out changedNames);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Query after limit identifier name lengths transformation '{0}'", transformedQuery);
            }

            transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'",
                    transformedQuery);
            }

            transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Query after constant folding and propagation transformation '{0}'", transformedQuery);
            }

            transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("SparkSql - after query simplification transform '{0}'", transformedQuery);
            }

            transformedQuery = ExternalTypePropagation.Execute(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Query after external type propagation transformation '{0}'", transformedQuery);
            }

            transformedQuery = RowValuesTransformation.ExtractNullComparisons(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Query after null comparisons have been extracted: {0}", transformedQuery);
            }

            var visitor = new SparkSqlQueryTransformer();
            transformedQuery.Accept(visitor);
            // The copy visitor's Result holds the rebuilt root, which is always a SqlQuery here
            // because the walk started from one.
            transformedQuery = (SqlQuery)visitor.Result;

            return transformedQuery;
        }

        /// <summary>
        /// InValuesExpressions containing SqlRowValueExpressions are not allowed when at least one of
        /// the components in the SqlRowValueExpression is an approximate numeric value.
        /// This implementation instead rewrites the expression into a set of relational expression.
        /// </summary>
        /// <param name="sqlInValuesExpression">In values expression to process.</param>
        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            SqlRowValueExpression left = sqlInValuesExpression.Left as SqlRowValueExpression;
            if (left != null)
            {
                // Rewrites only when a component is expected to be Decimal, Double or Float. For
                // example, (a, b) IN ((1, 2.5)) with b as Double becomes relational comparisons.
                if (left.Components.Any(col => col.ExpectedType.Equals(DataValueType.Decimal) || col.ExpectedType.Equals(DataValueType.Double) || col.ExpectedType.Equals(DataValueType.Float)))
                {
                    SqlTreeNode result = RowValuesTransformation.RewriteToRelationalExpressions<SqlTreeNode>(sqlInValuesExpression);
                    // The rewritten node is pushed onto the copy stack in place of a copied IN
                    // expression, so the parent node picks it up.
                    this.Stack.Push(result);
                    return;
                }
            }

            base.Visit(sqlInValuesExpression);
        }
    }
}
