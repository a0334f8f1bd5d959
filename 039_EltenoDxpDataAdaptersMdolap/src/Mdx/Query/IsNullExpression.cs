/*
 * Null test over a single operand; comparison orders by type, then by the operand's structure.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class IsNullExpression : Expression
    {
        public IsNullExpression(Expression expression)
        {
            Left = expression;
        }

        /// <summary>
        /// The tested expression; QueryWalker descends into it only when it is not null.
        /// </summary>
        public Expression Left
        {
            get;
            private set;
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

            return StructuralCompareTo((IsNullExpression)right);
        }

        private int StructuralCompareTo(IsNullExpression right)
        {
            // Two null tests are ordered exactly as their operands are.
            return Left.StructuralCompareTo(right.Left);
        }
    }
}
