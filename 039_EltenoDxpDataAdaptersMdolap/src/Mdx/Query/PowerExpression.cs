/*
 * Binary "^" power node; the base stores both operands and the operator text, and comparison
 * orders by type, then by the operands via the base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class PowerExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "^";

        #endregion

        public PowerExpression(Expression left, Expression right)
            : base(left, PowerExpression.Operator, right)
        {
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
        {
            int lexicalCompare = LexicalCompareTypeWith(right);
            if (lexicalCompare != 0)
            {
                return lexicalCompare;
            }

            return StructuralCompareTo((PowerExpression)right);
        }

        private int StructuralCompareTo(PowerExpression right)
        {
            // Same-type ties are settled by the operands.
            return StructuralCompareSubExpressions(right);
        }
    }
}
