/*
 * Rewrites a query tree so that each Date or DateTime column reference becomes a CASE expression,
 * except where the enclosing query reads from a subquery. The CASE keeps NULL as NULL and replaces
 * any value for which week() returns NULL with the minimum date. Transform drives a single
 * CopyVisitor pass over the tree. A stack of enclosing queries tells each column visit which FROM
 * clause it sits under.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    // Elteno does not support 0 dates Date(0, 0, 0) and DateTime(0, 0, 0, 0, 0, 0).
    // MySql only has 0 dates.
    // This is needed in order to replace 0 date values with a minimum values.
    internal sealed class ZeroDateTimeToMinConverter : CopyVisitor
    {
        public static SqlQuery Transform(SqlQuery query)
        {
            var visitor = new ZeroDateTimeToMinConverter();
            query.Accept(visitor);
            return visitor.Result as SqlQuery;
        }

	/// <summary>
	/// Holds the enclosing queries, innermost on top. Pushing and popping around base.Visit
	/// restores the outer query after a nested one is done. Column visits peek at this stack, which
	/// works because Transform always starts from a SqlQuery.
	/// </summary>
	private readonly Stack<SqlQuery> currentQuery = new Stack<SqlQuery>();
        

        public override void Visit(SqlQuery query)
        {
            currentQuery.Push(query);
            base.Visit(query);
            currentQuery.Pop();
        }

        public override void Visit(SqlColumnName columnName)
        {
            // If FromClause is null, the null-conditional gives null and the is test fails, so the
            // column is still rewritten below.
            if (currentQuery.Peek().FromClause?.TableReference is SqlSubqueryTableReference) // Not doing anything on subqueries, other code should suffice.
            {
                base.Visit(columnName);
                return;
            }

            if (columnName.ExpectedType == DataValueType.Date || columnName.ExpectedType == DataValueType.DateTime)
            {
                var whenClause1 = SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateIsNullExpression(columnName, DataValueType.Bool), SqlQueryFactory.CreateNull(columnName.ExpectedType));
                // Calls week() on the same column; a NULL result for a non-null value selects the
                // minimum date of the column's type.
                var whenClause2 = SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateIsNullExpression(SqlQueryFactory.CreateFunctionCall("week", new[] { columnName }, DataValueType.Int), DataValueType.Bool), GetMinDateValue(columnName.ExpectedType));
                var caseExpression = SqlQueryFactory.CreateCaseExpression(new[] { whenClause1, whenClause2 }, columnName, columnName.ExpectedType);
                // Pushes the CASE onto the copy result stack instead of calling base, so it
                // replaces the column. The same columnName object sits in both WHEN clauses and
                // the CASE itself.
                Stack.Push(caseExpression);
                return;
            }
            base.Visit(columnName);
        }

        /// <summary>
        /// Returns a DateTime constant for DateTime columns and a Date constant for any other type,
        /// both built from DateTime.MinValue.
        /// </summary>
        private static SqlConstantValue GetMinDateValue(DataValueType type)
        {
            var min = System.DateTime.MinValue;

            if (type == DataValueType.DateTime)
            {
                return SqlQueryFactory.CreateDateTimeValue(min, type);
            }
            return SqlQueryFactory.CreateDateValue(min, type);
        }
    }
}
