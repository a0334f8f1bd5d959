/*
 * Folds a cast of a literal truth value to an integer type into a plain integer constant, leaving
 * every other cast to the base copy visitor.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Odbc.Transforms
{

    internal class ReduceBoolConstCastToConst
    {
        internal static SqlQuery Transform(SqlQuery query)
        {
            var visitor = new Visitor();

            query.Accept(visitor);
            return (SqlQuery)visitor.Result;
        }

        private class Visitor : CopyVisitor
        {
            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                if (sqlCastExpression.Expression is SqlTruthValue truth && sqlCastExpression.DataType is SqlIntegerType)
                {
                    // TRUE gives 1 and FALSE gives 0 with the cast's expected type and no external
                    // type; a truth literal with no value becomes NULL of that type.
                    if (truth.Value.HasValue)
                    {
                        Visit(SqlQueryFactory.CreateValue(truth.Value.Value ? 1L : 0L, sqlCastExpression.ExpectedType, null));
                    }
                    else
                    {
                        Visit(SqlQueryFactory.CreateNull(sqlCastExpression.ExpectedType));
                    }
                }
                else
                {
                    base.Visit(sqlCastExpression);
                }
            }
        }
    }
}
