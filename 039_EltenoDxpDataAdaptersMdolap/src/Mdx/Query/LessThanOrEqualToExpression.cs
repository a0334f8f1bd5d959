/*
 * Binary "<=" comparison node; the base holds both operands and the operator text, and structural
 * comparison orders by type first, then by the operands through the shared base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class LessThanOrEqualToExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "<=";

        #endregion

        public LessThanOrEqualToExpression(Expression left, Expression right)
            : base(left, LessThanOrEqualToExpression.Operator, right)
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

            return StructuralCompareTo((LessThanOrEqualToExpression)right);
        }

        private int StructuralCompareTo(LessThanOrEqualToExpression right)
        {
            // Two such nodes are ordered by their operands alone.
            return StructuralCompareSubExpressions(right);
        }
    }
}
