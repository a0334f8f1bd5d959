/*
 * Types a SQL NULL by adopting whatever type the context suggests, so solving never fails, even
 * when the suggestion is null and the node ends up untyped.
 */
namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class NullNode : TypeExpressionNode
    {
        internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
        {
            resultType = this.ResultType = suggestedType;
            explicitCastDataType = this.ExplicitCastDataType = null;
            return true;
        }

        internal override int CompareTo(TypeExpressionNode right)
        {
            // NullNode holds no state of its own, so ordering rests entirely on
            // LexicalCompareTypeWith.
            return this.LexicalCompareTypeWith(right);
        }
    }
}
