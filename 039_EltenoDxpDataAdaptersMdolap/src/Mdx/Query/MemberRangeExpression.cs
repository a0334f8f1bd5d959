/*
 * Binary ":" node for a member range; the base stores both ends and the operator image, and
 * structural comparison orders by type, then by the two ends through the base helper.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class MemberRangeExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text passed to the base as the operator image.
        /// </summary>
        public const string Operator = ":";

        #endregion

        public MemberRangeExpression(Expression left, Expression right)
            : base(left, MemberRangeExpression.Operator, right)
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

            return StructuralCompareTo((MemberRangeExpression)right);
        }

        private int StructuralCompareTo(MemberRangeExpression right)
        {
            // Ranges of the same type are ordered by their two ends through the base helper.
            return StructuralCompareSubExpressions(right);
        }
    }
}
