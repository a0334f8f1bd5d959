/*
 * Detects an aggregation function call that appears within the arguments of another aggregation
 * call. Only function calls are handled here; other node kinds go through the base visitor. The
 * walk stops early once a nested aggregation is found.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Finds if an aggregate method is nested inside another aggregate method.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ContainsNestedAggregationMethods : TypecheckedSqlAstVisitor
    {
        /// <summary>
        /// True while the walk is inside the arguments of an aggregation call.
        /// </summary>
        private bool insideAggregationMethod;
        private bool containsNestedAggregations;

        public bool ContainsNestedAggregations
        {
            get { return containsNestedAggregations; }
        }

        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            if (containsNestedAggregations)
            {
                return;
            }

            // The outer state is saved and restored after the arguments, so sibling calls are not
            // treated as nested. With Sum(Max(x)), Max is reached while Sum has set the flag and
            // is reported as nested. With Sum(x) and Avg(y) as siblings, the flag is back to false
            // before Avg, so nothing is reported.
            bool wasInsideAggregationMethod = insideAggregationMethod;
            if (ReferenceEquals(functionCall.ImplementationMethod.MethodCategory, DataMethodCategory.AggregationMethod))
            {
                if (wasInsideAggregationMethod)
                {
                    containsNestedAggregations = true;
                    return;
                }

                insideAggregationMethod = true;
            }

            foreach (TypecheckedColumnExpression expression in functionCall.Arguments)
            {
                expression.Accept(this);
                // On this early return the saved state is not restored; the result is final and
                // every later visit returns at once.
                if (containsNestedAggregations)
                {
                    return;
                }
            }

            insideAggregationMethod = wasInsideAggregationMethod;
        }
    }
}
