/*
 * Type node for TypeScript void, with no data; it only dispatches to visitors.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal sealed class TypeScriptVoidType : TypeScriptType
    {
        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
