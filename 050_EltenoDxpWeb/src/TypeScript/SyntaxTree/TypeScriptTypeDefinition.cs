/*
 * Abstract base for statement nodes that define a named type, holding the identifier all such
 * definitions share.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    internal abstract class TypeScriptTypeDefinition : TypeScriptStatement
    {
        protected TypeScriptTypeDefinition(TypeScriptIdentifier identifier)
        {
            Identifier = identifier;
        }

        public TypeScriptIdentifier Identifier { get; }
    }
}
