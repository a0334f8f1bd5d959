/*
 * Reports whether every method in a typechecked tree is row based, apart from methods whose names
 * are listed as exceptions. The result starts true and is set to false at the first node whose
 * implementation method is neither row based nor exempt. It never returns to true. Each node is
 * also passed to the base visitor for its default handling. A tree without any method nodes leaves
 * the result true.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    [DoNotUseOutsideAssembly]
    internal class ContainsOnlyRowMethodsVisitor : TypecheckedSqlAstVisitor
    {
        /// <summary>
        /// Method names exempt from the row-based check, copied into a set when the visitor is
        /// constructed.
        /// </summary>
        private readonly Set<string> exceptions;
        private bool containsOnlyRowMethods;

        public ContainsOnlyRowMethodsVisitor(IEnumerable<string> exceptions)
        {
            containsOnlyRowMethods = true;
            this.exceptions = new Set<string>(exceptions);
        }

        public bool ContainsOnlyRowMethods
        {
            get { return containsOnlyRowMethods; }
        }

        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            CheckMethod(functionCall.ImplementationMethod);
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

        private void CheckMethod(DataMethodInformation method)
        {
            // Both conditions must hold to fail the check. For example, a method that is not row
            // based but whose name is in exceptions leaves the result true.
            if (method.IsRowBased == false && exceptions.Contains(method.Name) == false)
            {
                containsOnlyRowMethods = false;
            }
        }
    }
}
