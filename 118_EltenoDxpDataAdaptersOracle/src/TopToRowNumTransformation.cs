namespace Elteno.Dxp.Data.Adapters.Oracle
{
    using System.Collections.Generic;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;

    /// <summary>
    /// Transformation of TOP directives into an enclosing query with rownum references.
    /// </summary>
    internal class TopToRowNumTransformation : CopyVisitor
    {
        private TopToRowNumTransformation()
        {
        }

        public static SqlQuery Execute(SqlQuery query)
        {
            TopToRowNumTransformation t = new TopToRowNumTransformation();
            query.Accept(t);
            return (SqlQuery)t.Result;
        }

        /// <summary>
        /// Outer queries with TOP become: SELECT * FROM (inner query without TOP) WHERE ROWNUM
        /// &lt;= n. The inner query keeps its ORDER BY, so the limit applies after sorting.
        /// </summary>
        public override void Visit(SqlQuery query)
        {
            int? topClause = (query.SelectClause != null) ? query.SelectClause.TopClause : default(int?);

            if (topClause.HasValue)
            {
                // Create a copy query without topClause to establish the inner query
                SqlQuery q = SqlQueryFactory.CreateQuery(
                        SqlQueryFactory.CreateSelectClause(query.SelectClause.Columns, query.SelectClause.Distinct, default(int?)),
                        query.FromClause,
                        query.WhereClause,
                        query.GroupByClause,
                        query.HavingClause,
                        query.OrderByClause
                        );

                // Accept copied query and pop resulting copy from copy process stack
                q.Accept(this);
                // The inner query is the result of visiting q, so any nested subqueries with TOP
                // are rewritten as well.
                SqlTreeNode outerSelect = Stack.Pop();

                // Create subquery reference out of the processed query
                SqlSubqueryTableReference subReference = SqlQueryFactory.CreateSubqueryTableReference(
                                                             SqlQueryFactory.CreateSelectTableReference(
                                                                 (SqlQuery)outerSelect), null);

                // Create filtering expression based on row number
                SqlExpression rowNumberExpression = SqlQueryFactory.CreateLessThanOrEqualExpression(
                        SqlQueryFactory.CreateLiteralValue("ROWNUM"),
                        SqlQueryFactory.CreateValue((long)topClause, DataValueType.Long)
                    );

                // Create final query with just a select clause, selecting from the subquery
                SqlQuery query2 = SqlQueryFactory.CreateQuery(
                        SqlQueryFactory.CreateSelectClause(new List<SqlColumnReference>()),
                        SqlQueryFactory.CreateFromClause(subReference),
                        SqlQueryFactory.CreateWhereClause(rowNumberExpression),
                        null,
                        null,
                        null,
                        query.Parameters
                    );

                this.Stack.Push(query2);
            }
            else
            {
                base.Visit(query);
            }
        }
    }
}
