/*
 * Binary "<>" comparison node; the base holds the operands and operator text, and structural
 * comparison orders by type, then by the operands through the base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class NotEqualsExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "<>";

        #endregion

        public NotEqualsExpression(Expression left, Expression right)
            : base(left, NotEqualsExpression.Operator, right)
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

            return StructuralCompareTo((NotEqualsExpression)right);
        }

        private int StructuralCompareTo(NotEqualsExpression right)
        {
            // Two not-equals nodes are ordered by their operands.
            return StructuralCompareSubExpressions(right);
        }
    }
}
