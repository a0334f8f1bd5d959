/*
 * Binary "*" arithmetic node; the base keeps the operands and operator image, and two nodes
 * compare by type first and then by their operands via the shared helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class MultiplyExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "*";

        #endregion

        public MultiplyExpression(Expression left, Expression right)
            : base(left, MultiplyExpression.Operator, right)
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

            return StructuralCompareTo((MultiplyExpression)right);
        }

        private int StructuralCompareTo(MultiplyExpression right)
        {
            // Same-type ties are settled by comparing the operands.
            return StructuralCompareSubExpressions(right);
        }
    }
}
