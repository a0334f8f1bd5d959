/*
 * Syntax node for a generic type parameter with an optional constraint and default type. Each is
 * null when omitted rather than set to a placeholder type.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal class TypeScriptTypeParameter : TypeScriptNode
    {
        public TypeScriptTypeParameter(string identifier, TypeScriptType? constraint = null, TypeScriptType? defaultValue = null)
        {
            Identifier = identifier;
            Constraint = constraint;
            DefaultValue = defaultValue;
        }

        public TypeScriptType? Constraint { get; }

        public TypeScriptType? DefaultValue { get; }

        public string Identifier { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
