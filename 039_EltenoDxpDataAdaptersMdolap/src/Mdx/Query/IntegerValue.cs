/*
 * Integer literal node holding a 64-bit value; it renders as invariant-culture text and compares
 * with other nodes first by type, then numerically.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal sealed class IntegerValue : NumericConstant
    {
        public IntegerValue(long value)
        {
            Value = value;
        }

        public long Value
        {
            get;
            private set;
        }

        public override string Image
        {
            get
            {
                // Invariant culture keeps the text the same whatever the machine's locale, so -5
                // always renders as "-5".
                return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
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

            return CompareTo((IntegerValue)right);
        }

        private int CompareTo(IntegerValue right)
        {
            // Numeric comparison, so 9 sorts before 10, where text order would put "10" first.
            return Value.CompareTo(right.Value);
        }
    }
}
