/*
 * Type node for a TypeScript typeof query over a referenced name, dispatched to visitors through
 * Accept.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal class TypeScriptTypeofOperator: TypeScriptType
    {
        public TypeScriptTypeofOperator(TypeScriptTypeReference type)
        {
            Type = type;
        }

        public TypeScriptTypeReference Type { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
