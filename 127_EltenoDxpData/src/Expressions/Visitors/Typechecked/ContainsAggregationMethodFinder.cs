/*
 * Reports whether a typechecked tree uses any method in the aggregation category. Each node kind
 * that carries an implementation method is checked and then handed to the base visitor for its
 * default handling. The flag starts false, is only ever set to true and is never reset, so an
 * instance reused on a second tree keeps a true result from the first.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Finds if the typechecked sql tree contains aggregation methods.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ContainsAggregationMethodFinder : TypecheckedSqlAstVisitor
    {
        private bool containsAggregationMethod;

        public bool ContainsAggregationMethod
        {
            get { return containsAggregationMethod; }
        }

        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            CheckMethod(functionCall.ImplementationMethod);
            // Visiting does not stop once an aggregation is found; every later node is still
            // visited, although the result can no longer change.
            base.Visit(functionCall);
        }

        public override void Visit(TypecheckedBinaryOperator binaryOperator)
        {
            CheckMethod(binaryOperator.ImplementationMethod);
            base.Visit(binaryOperator);
        }

        public override void Visit(TypecheckedNullComparison nullComparison)
        {
            CheckMethod(nullComparison.ImplementationMethod);
            base.Visit(nullComparison);
        }

        public override void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            CheckMethod(searchComparisonOperator.ImplementationMethod);
            base.Visit(searchComparisonOperator);
        }

        public override void Visit(TypecheckedUnaryOperator unaryOperator)
        {
            CheckMethod(unaryOperator.ImplementationMethod);
            base.Visit(unaryOperator);
        }

        /// <summary>
        /// The category is matched by reference identity against the shared AggregationMethod
        /// instance.
        /// </summary>
        private void CheckMethod(DataMethodInformation method)
        {
            if (ReferenceEquals(method.MethodCategory, DataMethodCategory.AggregationMethod))
            {
                containsAggregationMethod = true;
            }
        }
    }
}
