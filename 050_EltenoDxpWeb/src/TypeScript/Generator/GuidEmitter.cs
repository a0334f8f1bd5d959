/*
 * Maps System.Guid, compared as that exact type, to a dedicated TypeScript Guid type node; no
 * definition is emitted.
 */
using System;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class GuidEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {
            return type == typeof(Guid) ? new TypeScriptGuidType() : null;
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
        }
    }
}
