/*
 * Handles Nullable<T> by resolving T through the generator and joining it with the null type, so
 * int? becomes number | null when int maps to number. Reference types and non-nullable value types
 * yield null, and no definition is emitted.
 */
using System;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class NullableEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                return generator.GetTypeDeclaration(underlyingType) | new TypeScriptNullType();
            }
            
            return null;
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
        }
    }
}
