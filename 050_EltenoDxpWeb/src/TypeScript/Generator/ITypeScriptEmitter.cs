/*
 * Emitter contract for a TypeScriptGenerator: it maps a .NET Type to a TypeScript type declaration
 * and writes its definition for a given reference.
 */
using Elteno.Dxp.Web.TypeScript.SyntaxTree;
using System;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal interface ITypeScriptEmitter
    {
        TypeScriptType GetTypeDeclaration(TypeScriptGenerator generator, Type type);
        void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference);
    }
}
