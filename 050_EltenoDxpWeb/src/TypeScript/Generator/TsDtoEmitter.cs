/*
 * Matches types marked with TypeScriptDtoAttribute and refers to them under the attribute's name.
 * For the definition step it adds a type import from the attribute's module to the header section
 * instead of declaring the type locally.
 */
using System;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class TsDtoEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {
            var typeInfo = type.GetTypeInfo().GetCustomAttribute<TypeScriptDtoAttribute>();
            if (typeInfo == null)
            {
                return null;
            }

            return generator.CreateTypeReference(this, type, typeInfo.Name);
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
            // Assumes the type carries the attribute, as GetTypeDeclaration required before
            // creating the reference.
            var typeInfo = type.GetTypeInfo().GetCustomAttribute<TypeScriptDtoAttribute>();
            generator.AddTypeImport(typeInfo.Name, typeInfo.Module, TypeScriptGenerator.Section.Header, TypeScriptGenerator.Placement.Last);
        }
    }
}
