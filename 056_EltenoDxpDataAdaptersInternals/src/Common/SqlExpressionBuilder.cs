/*
 * Wraps SqlQueryFactory calls in short helpers so callers can nest them into SQL expression trees,
 * for example Case(Const(0), (Gt(a, b), Const(1))). Arithmetic helpers and Minus take their result
 * type from the first or only operand. Comparison and logical helpers always declare Bool.
 * Function, SetFunction and Cast take the type from the caller. The helpers keep no state, so they
 * can be nested in any order.
 */
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    static class SqlExpressionBuilder
    {
        public static SqlExpression Add(SqlExpression x1, SqlExpression x2)
        {
            // The result takes x1's ExpectedType and ignores x2's, so swapping the operands can
            // change the declared type; Sub, Mul and Div follow the same rule.
            return SqlQueryFactory.CreateAddExpression(x1, x2, x1.ExpectedType);
        }

        public static SqlExpression Sub(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateSubtractExpression(x1, x2, x1.ExpectedType);
        }

        public static SqlExpression Mul(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateMultiplyExpression(x1, x2, x1.ExpectedType);
        }

        public static SqlExpression Div(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateDivideExpression(x1, x2, x1.ExpectedType);
        }

        public static SqlExpression Const(int x)
        {
            // The int is widened to long before it is passed, while the declared type stays
            // DataValueType.Int and no external type info is attached.
            return SqlQueryFactory.CreateValue((long)x, DataValueType.Int, (ExternalTypeInfo)null);
        }

        public static SqlExpression Const(string x)
        {
            return SqlQueryFactory.CreateValue(x, DataValueType.String, (ExternalTypeInfo)null);
        }

        public static SqlExpression Case(SqlExpression elseClause, params (SqlExpression condition, SqlExpression then)[] cases)
        {
            // Each (condition, then) pair becomes one WHEN clause, in the order given; calling
            // with no pairs passes an empty clause list along with the else expression.
            return SqlQueryFactory.CreateCaseExpression(cases.Select(c => SqlQueryFactory.CreateWhenClause(c.condition, c.then)).ToList(), elseClause, null);
        }

        public static SqlExpression Gt(SqlExpression x1, SqlExpression x2)
        {
            // The Bool type is fixed here whatever the operand types are.
            return SqlQueryFactory.CreateGreaterThanExpression(x1, x2, DataValueType.Bool);
        }

        public static SqlExpression Lt(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateLessThanExpression(x1, x2, DataValueType.Bool);
        }

        public static SqlExpression Eq(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateEqualsExpression(x1, x2, DataValueType.Bool);
        }

        public static SqlExpression Or(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateOrExpression(x1, x2, DataValueType.Bool);
        }

        public static SqlExpression And(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateAndExpression(x1, x2, DataValueType.Bool);
        }

        public static SqlExpression Cast(SqlExpression x, string dataType, DataValueType expectedType = null)
        {
            // The two Cast overloads differ only in whether the target type is a string or a
            // SqlDataType; expectedType is forwarded as given, null by default.
            return SqlQueryFactory.CreateCast(x, dataType, expectedType);
        }

        public static SqlExpression Cast(SqlExpression x, SqlDataType dataType, DataValueType expectedType = null)
        {
            return SqlQueryFactory.CreateCast(x, dataType, expectedType);
        }

        public static SqlExpression Function(string name, DataValueType expectedType, params SqlExpression[] arguments)
        {
            // The params array is copied into a new List, so a call with no arguments passes an
            // empty list.
            return SqlQueryFactory.CreateFunctionCall(name, arguments.ToList(), expectedType);
        }

        public static SqlExpression SetFunction(string name, DataValueType expectedType, bool distinct, params SqlExpression[] arguments)
        {
            return SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(name, arguments.ToList(), distinct, expectedType);
        }

        public static SqlExpression Minus(SqlExpression x)
        {
            // Negation keeps the operand's ExpectedType, matching the arithmetic helpers.
            return SqlQueryFactory.CreateUnaryMinusExpression(x, x.ExpectedType);
        }
    }
}
