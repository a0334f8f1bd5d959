/*
 * Declares one Visit overload for each TypeScript syntax tree node class, following the visitor
 * pattern, so an implementation can walk a TypeScriptDocument and handle every node kind
 * separately. Because these are overloads, C# picks the method from the argument's compile-time
 * type, so each node must be passed typed as its concrete class. Adding a node class means adding
 * an overload here, and every implementation must then supply it.
 */
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript
{
    internal interface ITypeScriptVisitor
    {
        void Visit(TypeScriptDocument node);
        void Visit(TypeScriptLineComment node);
        void Visit(TypeScriptBlockComment node);
        void Visit(TypeScriptImport node);
        void Visit(TypeScriptFunctionDeclaration node);
        void Visit(TypeScriptFunctionParameter node);
        void Visit(TypeScriptFunctionCall node);
        void Visit(TypeScriptPropertyDeclaration node);
        void Visit(TypeScriptEnum node);
        void Visit(TypeScriptInterface node);
        void Visit(TypeScriptTypeDeclaration node);
        void Visit(TypeScriptClass node);
        void Visit(TypeScriptTypeReference node);
        void Visit(TypeScriptObject node);
        void Visit(TypeScriptStringConstant node);
        void Visit(TypeScriptFunctionReference node);
        /// <summary>
        /// The void, any, number, bool, string, null, date and unknown types each get their own
        /// overload rather than sharing one.
        /// </summary>
        void Visit(TypeScriptVoidType node);
        void Visit(TypeScriptAnyType node);
        void Visit(TypeScriptNumberType node);
        void Visit(TypeScriptBoolType node);
        void Visit(TypeScriptStringType node);
        void Visit(TypeScriptIndexedObjectType node);
        void Visit(TypeScriptArrayType node);
        void Visit(TypeScriptNullType node);
        void Visit(TypeScriptUnionType node);
        void Visit(TypeScriptIntersectionType node);
        void Visit(TypeScriptStringConstantType node);
        void Visit(TypeScriptFunctionDefinition node);
        void Visit(TypeScriptVariableReference node);
        void Visit(TypeScriptAdditionExpression node);
        void Visit(TypeScriptNamespace node);
        void Visit(TypeScriptTypeImport node);
        void Visit(TypeScriptFunctionType node);
        void Visit(TypeScriptObjectType node);
        void Visit(TypeScriptAccessorDeclaration node);
        void Visit(TypeScriptDateType node);
        void Visit(TypeScriptUnknownType node);
        void Visit(TypeScriptTypeofOperator node);
        void Visit(TypeScriptTypeParameter node);
        void Visit(TypeScriptIdentifier node);
    }
}
