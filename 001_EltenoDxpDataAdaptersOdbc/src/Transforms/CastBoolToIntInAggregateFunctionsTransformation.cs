/*
 * Wraps Bool arguments of FIRST, LAST, MIN and MAX aggregate calls in a cast to an integer type,
 * so these aggregates work on Int values; every other node is copied by the base copy visitor.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Odbc.Transforms
{
    internal class CastBoolToIntInAggregateFunctionsTransformation : CopyVisitor
    {
        public static SqlQuery Transform(SqlQuery sqlQuery)
        {
            CastBoolToIntInAggregateFunctionsTransformation transformer = new CastBoolToIntInAggregateFunctionsTransformation();
            sqlQuery.Accept(transformer);
            return (SqlQuery)transformer.Result;
        }

        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            // Names match case-insensitively, while the rebuilt call keeps the original spelling.
            switch (sqlSetFunctionCall.Name.ToUpperInvariant())
            {
                case "FIRST":
                case "LAST":
                case "MIN":
                case "MAX":
                        SqlExpression expression = Transform<SqlExpression>(sqlSetFunctionCall.Parameter);
                        if (expression.ExpectedType == DataValueType.Bool)
                        {
                            expression = CastToInt(expression);
                        }
                        // The rebuilt call takes its expected type from the possibly cast
                        // argument, so MAX(flag) over a Bool column becomes MAX(CAST(flag AS
                        // INTEGER)) typed Int; a non-Bool argument keeps its own type.
                        Stack.Push(SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name, expression,
                            sqlSetFunctionCall.Distinct, expression.ExpectedType));
                        break;

                default:
                    base.Visit(sqlSetFunctionCall);
                    break;
            }
        }

        private static SqlExpression CastToInt(SqlExpression expression)
        {
            return SqlQueryFactory.CreateCast(expression, SqlQueryFactory.CreateIntegerType(), DataValueType.Int);
        }
    }
}
