using System.Linq;
using Elteno.Dxp.Data.Access.Query.Transformations;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
    /// <summary>
    /// An adapter specific transformation.
    /// </summary>
    [DataAccessApi]
    public sealed class AdapterSpecificTransformations : CopyVisitor
    {
        /// <summary>
        /// A flags enum, so several transformations can be requested or reported at once; None
        /// means no bits set.
        /// </summary>
        [DataAccessApi]
        [System.Flags]
        public enum Types
        {
            None = 0,

            Union = 1,
            DropFirstLast = 2,
            RemoveOrderByInSubqueries = 4,

            /// <summary>The name Teradata Aster asks by for dropping FIRST and LAST.</summary>
            DropFirstLastAlias = DropFirstLast,

            /// <summary>The transformations that queries to an OData service need.</summary>
            Odata = Union | DropFirstLast,
        }

        /// <summary>Transforms the specified SQL query.</summary>
        /// <param name="sqlQuery">SQL query.</param>
        /// <param name="applyTransformations">
        /// The transformations as specified by <see name="Types"/>.
        /// </param>
        /// <param name="transformedQuery">The transformed query.</param>
        /// <returns>
        /// Failed transformations.
        /// </returns>
        public static Types TryTransform(SqlQuery sqlQuery, Types applyTransformations, out SqlQuery transformedQuery)
        {
            // failedTransformations starts at None and collects a bit for each transformation that
            // could not be applied.
            var visitor = new AdapterSpecificTransformations(applyTransformations)
            {
                failedTransformations = Types.None,
            };

            // The visitor leaves the rebuilt query as its Result, which is cast back to a query
            // for the caller.
            sqlQuery.Accept(visitor);
            transformedQuery = (SqlQuery)visitor.Result;
            return visitor.failedTransformations;
        }

        private readonly Types applyTransformations;
        private Types failedTransformations;
        private int queryDepth;

        private AdapterSpecificTransformations(Types applyTransformations)
        {
            this.applyTransformations = applyTransformations;
        }

        public override void Visit(SqlQuery query)
        {
            // The copy is built first, then popped from the stack so the first and last removal
            // runs on the copied query.
            this.queryDepth++;
            base.Visit(query);
            this.queryDepth--;

            if ((this.applyTransformations & Types.DropFirstLast) == Types.DropFirstLast)
            {
                var originalID = (SqlQuery)Stack.Pop();

                Stack.Push(DropFirstAndLastFunctions.TryTransform(originalID));
            }

            // A subquery is read by the outer query as a set, so its ORDER BY changes no result
            // unless a TOP picks rows by it; only then is it kept.
            if (this.queryDepth > 0 && (this.applyTransformations & Types.RemoveOrderByInSubqueries) == Types.RemoveOrderByInSubqueries)
            {
                var subquery = (SqlQuery)Stack.Pop();
                Stack.Push(subquery.OrderByClause == null || subquery.SelectClause.TopClause != null
                    ? subquery
                    : SqlQueryFactory.CreateQuery(subquery.SelectClause, subquery.FromClause, subquery.WhereClause, subquery.GroupByClause, subquery.HavingClause, null, subquery.Parameters));
            }
        }

        public override void Visit(SqlUnionOperation sqlUnionOperation)
        {
            // When the union transformation is requested, the node is replaced as a whole rather
            // than copied child by child.
            if ((this.applyTransformations & Types.Union) == Types.Union)
            {
                SqlUnionOperation transformedNode = UnionTransformation.TryTransforming(sqlUnionOperation);
                // A null result means the union could not be rewritten; the original node is kept
                // and the failure is recorded for the caller.
                if (transformedNode == null)
                {
                    this.failedTransformations |= Types.Union;
                    Stack.Push(sqlUnionOperation);
                }
                else
                {
                    Stack.Push(transformedNode);
                }
            }
            else
            {
                base.Visit(sqlUnionOperation);
            }
        }
    }
}
