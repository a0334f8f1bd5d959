/*
 * Base for operator nodes that keeps the operator text and a list of operands; the two-operand
 * constructor wraps left and right in a two-element list.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal abstract class OperatorExpression : Expression
    {
        protected OperatorExpression(Expression left, string operatorImage, Expression right)
            : this(operatorImage, new List<Expression>(2) { left, right })
        {
        }

        protected OperatorExpression(string operatorImage, IList<Expression> operands)
        {
            OperatorImage = operatorImage;
            // A null list becomes an empty one, so walkers can iterate Operands without a null
            // check.
            Operands = operands ?? new List<Expression>();
        }

        public string OperatorImage
        {
            get;
            private set;
        }

        public System.Collections.Generic.IList<Expression> Operands
        {
            get;
            private set;
        }
    }
}
