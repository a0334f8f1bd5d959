/*
 * Expression node naming a variable, optionally as a member of an owning expression; a null owner
 * means a bare name.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal sealed class TypeScriptVariableReference : TypeScriptExpression
    {
        public TypeScriptVariableReference(TypeScriptExpression? owningExpression, string name)
        {
            OwningExpression = owningExpression;
            Name = name;
        }

        public TypeScriptExpression? OwningExpression { get; }

        public string Name { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
