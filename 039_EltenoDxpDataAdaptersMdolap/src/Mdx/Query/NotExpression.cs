/*
 * Unary NOT node built on UnaryExpression with fixed operator text; comparison orders by type,
 * then by the negated operand.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class NotExpression : UnaryExpression
    {
        /// <summary>
        /// The operator text is fixed, so callers pass only the operand.
        /// </summary>
        internal NotExpression(Expression expression)
            : base("NOT", expression)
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

            return StructuralCompareTo((NotExpression)right);
        }

        private int StructuralCompareTo(NotExpression right)
        {
            // Two NOT nodes order exactly as their operands do.
            return Expression.StructuralCompareTo(right.Expression);
        }
    }
}
