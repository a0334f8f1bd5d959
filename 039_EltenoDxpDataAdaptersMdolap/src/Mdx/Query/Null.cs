/*
 * Null literal node with no state; it is compared by type alone, so nothing else distinguishes two
 * of them.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class Null : Expression
    {
        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
        {
            return LexicalCompareTypeWith(right);
        }
    }
}
