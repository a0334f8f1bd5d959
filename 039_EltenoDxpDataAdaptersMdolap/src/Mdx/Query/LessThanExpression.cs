/*
 * Binary "<" comparison node; the base stores the operands and operator image, and structural
 * comparison orders by type, then by the operands through the base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class LessThanExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "<";

        #endregion

        public LessThanExpression(Expression left, Expression right)
            : base(left, LessThanExpression.Operator, right)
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

            return StructuralCompareTo((LessThanExpression)right);
        }

        private int StructuralCompareTo(LessThanExpression right)
        {
            // Ties between two less-than nodes are broken by their operands.
            return StructuralCompareSubExpressions(right);
        }
    }
}
