/*
 * Type node joining two types as a binary union; longer unions are built by nesting unions as
 * operands.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal sealed class TypeScriptUnionType : TypeScriptType
    {
        public TypeScriptUnionType(TypeScriptType left, TypeScriptType right)
        {
            Left = left;
            Right = right;
        }

        public TypeScriptType Left { get; }

        public TypeScriptType Right { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
