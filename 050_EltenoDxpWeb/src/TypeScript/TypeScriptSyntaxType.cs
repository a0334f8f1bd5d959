/*
 * Enumerates TypeScript syntax kinds, from None through declarations, calls, parameters, return
 * types, extends and implements clauses, and type parameters.
 */
namespace Elteno.Dxp.Web.TypeScript
{
    internal enum TypeScriptSyntaxType
    {
        None,
        FunctionDeclaration,
        Class,
        GenericArgument,
        Parameter,
        Interface,
        Enum,
        TypeDeclaration,
        ReturnType,
        PropertyDeclaration,
        Namespace,
        AccessorDeclaration,
        FunctionCall,
        Extends,
        Implements,
        TypeParameter,
    }
}
