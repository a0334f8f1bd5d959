/*
 * Binds an expression to an alias name; comparison orders by type, then by alias, then by
 * expression structure.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class SetDefinitionExpression : Expression
    {
        public SetDefinitionExpression(Expression expression, string aliasName)
        {
            Expression = expression;
            // The alias is kept as plain text; QueryWalker walks only Expression.
            AliasName = aliasName;
        }

        public string AliasName
        {
            get;
            private set;
        }

        public Expression Expression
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

            return StructuralCompareTo((SetDefinitionExpression)right);
        }

        private int StructuralCompareTo(SetDefinitionExpression right)
        {
            // Ordinal alias comparison decides first, so "A" sorts before "a"; equal aliases fall
            // back to the expressions' structure.
            int result = string.CompareOrdinal(AliasName, right.AliasName);
            if (result == 0)
            {
                return Expression.StructuralCompareTo(right.Expression);
            }

            return result;
        }
    }
}
