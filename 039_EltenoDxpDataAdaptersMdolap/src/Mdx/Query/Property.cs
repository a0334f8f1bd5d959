/*
 * Node carrying a property name; it prints as that name and compares by type, then by ordinal name
 * order.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal sealed class Property : Expression
    {
        public Property(string name)
        {
            Name = name;
        }

        public string Name
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return Name;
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

            return CompareTo((Property)right);
        }

        private int CompareTo(Property right)
        {
            // Ordinal comparison, so case matters: "B" sorts before "a" because it has the lower
            // character code.
            return string.CompareOrdinal(Name, right.Name);
        }
    }
}
