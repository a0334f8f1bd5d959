/*
 * Binary IS operator node; the base class stores both operands and the operator image, and
 * comparison falls back to the shared sub-expression comparison once the types match.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class IsExpression : BinaryExpression
    {
        #region Constants

        /// <summary>
        /// Operator text handed to the base constructor as the operator image.
        /// </summary>
        public const string Operator = "IS";

        #endregion

        public IsExpression(Expression left, Expression right)
            : base(left, IsExpression.Operator, right)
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

            return StructuralCompareTo((IsExpression)right);
        }

        private int StructuralCompareTo(IsExpression right)
        {
            // Operands are compared through the base helper, as IS adds no state of its own.
            return StructuralCompareSubExpressions(right);
        }
    }
}
