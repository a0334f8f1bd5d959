/*
 * Copies a SQL query while adding a filter expression to its WHERE clause, joined by AND to any
 * condition already there. Execute starts the copy, and the Visit override rebuilds the query
 * clause by clause, taking each copied part off the shared stack right after accepting it. The
 * filter is added only where the FROM clause is a plain table name reference; any other query goes
 * to the base copy.
 */
namespace Elteno.Dxp.Data.Access.Query.Visitors
{
    internal sealed class AddWhereClauseVisitor : CopyVisitor
    {
        private readonly SqlExpression whereExpression;

        private AddWhereClauseVisitor(SqlExpression whereExpression)
        {
            this.whereExpression = whereExpression;
        }

        public static SqlQuery Execute(SqlQuery query, SqlExpression whereExpression)
        {
            var visitor = new AddWhereClauseVisitor(whereExpression);
            visitor.Visit(query);
            return (SqlQuery)visitor.Result;
        }

        public override void Visit(SqlQuery query)
        {
            // Any other kind of table reference is handed to the base visitor, which copies the
            // query without adding the filter here.
            if (!(query.FromClause.TableReference is SqlTableNameReference))
            {
                base.Visit(query);
                return;
            }

            // Each clause's copy is popped right after its Accept, so every cast below matches the
            // node just visited.
            query.SelectClause.Accept(this);
            SqlSelectClause selectClause = (SqlSelectClause)Stack.Pop();

            query.FromClause.Accept(this);
            SqlFromClause fromClause = (SqlFromClause)Stack.Pop();

            SqlGroupByClause groupByClause = null;
            if (query.GroupByClause != null)
            {
                query.GroupByClause.Accept(this);
                groupByClause = (SqlGroupByClause)Stack.Pop();
            }

            SqlHavingClause havingClause = null;
            if (query.HavingClause != null)
            {
                query.HavingClause.Accept(this);
                havingClause = (SqlHavingClause)Stack.Pop();
            }

            SqlOrderByClause orderByClause = null;
            if (query.OrderByClause != null)
            {
                query.OrderByClause.Accept(this);
                orderByClause = (SqlOrderByClause)Stack.Pop();
            }

            SqlExpression expression = this.whereExpression;
            if (query.WhereClause != null)
            {
                // Only the inner expression is copied so it can be combined: with an existing
                // condition c the new WHERE is filter AND c, otherwise just the filter.
                query.WhereClause.Expression.Accept(this);
                SqlExpression updatedExpression = (SqlExpression)Stack.Pop();

                expression = SqlQueryFactory.CreateAndExpression(expression, updatedExpression,
                    DataValueType.Bool);
            }

            SqlWhereClause whereClause = SqlQueryFactory.CreateWhereClause(expression);

            query.Parameters.Accept(this);
            SqlParameterCollection parameterCollection = (SqlParameterCollection)Stack.Pop();

            Stack.Push(
                SqlQueryFactory.CreateQuery(
                    selectClause, fromClause, whereClause, groupByClause, havingClause, orderByClause,
                    parameterCollection));
        }
    }
}
