/*
 * Creates a TypeScript type reference for a .NET Type within a generator, using a suggested name.
 */
using Elteno.Dxp.Web.TypeScript.SyntaxTree;
using System;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal interface ITypeScriptReferenceResolver
    {
        TypeScriptTypeReference Create(TypeScriptGenerator generator, Type type, string suggestedName);
    }
}
