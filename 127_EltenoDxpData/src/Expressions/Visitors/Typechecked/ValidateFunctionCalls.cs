/*
 * Rejects aggregation calls in a group-by context that carry an OVER part that is not a navigation
 * expression, by throwing an ExpressionTypeException. When isGroupBy is false nothing is thrown,
 * and other calls are traversed normally.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    [DoNotUseOutsideAssembly]
    internal class ValidateFunctionCalls : TypecheckedSqlAstVisitor
    {
        private readonly bool isGroupBy;

        public ValidateFunctionCalls(bool isGroupBy)
        {
            this.isGroupBy = isGroupBy;
        }

        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            if (functionCall.ImplementationMethod.MethodCategory == DataMethodCategory.AggregationMethod && functionCall.OverExpressions.Count > 0 && !functionCall.Parsed.HasOverNavigationExpression && isGroupBy)
            {
                throw ExpressionTypeException.GroupByOverInAggregatedView();
            }
            // The base visit continues the traversal from this call; a throw ends the whole walk
            // at the first call that fails the check.
            base.Visit(functionCall);
        }
    }
}
