/*
 * Binary OR node; the base keeps both operands and the operator text, and structural comparison
 * orders by type, then by the operands through the base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class OrExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = "OR";

        #endregion

        public OrExpression(Expression left, Expression right)
            : base(left, OrExpression.Operator, right)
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

            return StructuralCompareTo((OrExpression)right);
        }

        private int StructuralCompareTo(OrExpression right)
        {
            // Two OR nodes are ordered by their operands.
            return StructuralCompareSubExpressions(right);
        }
    }
}
