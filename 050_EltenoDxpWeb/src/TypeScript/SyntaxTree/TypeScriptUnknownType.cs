/*
 * Type node for TypeScript's unknown type, with no data beyond visitor dispatch.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal sealed class TypeScriptUnknownType : TypeScriptType
    {
        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
