/*
 * Rewrites each cast whose operand is expected to be Bool and whose result is expected to be Int
 * into a simple CASE on that operand, copying the rest of the query tree. Transform runs a fresh
 * copy visitor over the query and returns its result, and the visitor tags the new literals with
 * the external bool and int types given to the constructor.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Odbc.Transforms
{

    internal class BoolCastToSimpleCase
    {
        private readonly ExternalTypeInfo extBool;
        private readonly ExternalTypeInfo extInt;

        public BoolCastToSimpleCase(ExternalTypeInfo boolType, ExternalTypeInfo intType)
        {
            extBool = boolType;
            extInt = intType;
        }

        internal SqlQuery Transform(SqlQuery query)
        {
            var visitor = new Visitor(extBool, extInt);
            query.Accept(visitor);
            return (SqlQuery)visitor.Result;
        }

        private class Visitor : CopyVisitor
        {
            private readonly ExternalTypeInfo extBool;
            private readonly ExternalTypeInfo extInt;

            public Visitor(ExternalTypeInfo extBool, ExternalTypeInfo extInt)
            {
                this.extBool = extBool;
                this.extInt = extInt;
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                if (sqlCastExpression.Expression.ExpectedType == DataValueType.Bool &&
                    sqlCastExpression.ExpectedType == DataValueType.Int)
                {
                    // The replacement is visited rather than pushed directly, so the copy visitor
                    // builds the result from it and also reaches casts nested in the operand.
                    TransformCast(sqlCastExpression).Accept(this); ;
                }
                else
                {
                    base.Visit(sqlCastExpression);
                }
            }

            private SqlTreeNode TransformCast(SqlCastExpression expression)
            {
                SqlWhenClause WAHT0 = SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, extBool),
                    SqlQueryFactory.CreateValue(1L, DataValueType.Int, extInt));

                SqlWhenClause WAHT1 = SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool, extBool),
                    SqlQueryFactory.CreateValue(0L, DataValueType.Int, extInt));

                SqlNull WAHTTHEN = SqlQueryFactory.CreateNull(DataValueType.Int);

                // CAST(flag AS INT) becomes CASE flag WHEN TRUE THEN 1 WHEN FALSE THEN 0 ELSE NULL
                // END, so an unknown bool gives an Int NULL.
                return SqlQueryFactory.CreateCaseExpression(expression.Expression,
                    new List<SqlWhenClause> { WAHT0, WAHT1 },
                    WAHTTHEN, DataValueType.Int);
            }
        }
    }
}
