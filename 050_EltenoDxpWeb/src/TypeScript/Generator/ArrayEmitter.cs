/*
 * Maps any type that implements IEnumerable<T> to a TypeScript array. The element type is resolved
 * recursively through the generator, and this emitter writes no separate definition.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class ArrayEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {
            var runtimeType = TypeScriptReflectHelper.FindGenericInterface(type, typeof(IEnumerable<>));
            if (runtimeType != null)
            {
                var args = runtimeType.GetGenericArguments();
                // The single generic argument is the element type, so a List<Guid> becomes an
                // array of whatever the generator resolves Guid to.
                return new TypeScriptArrayType(generator.GetTypeDeclaration(args[0]));
            }
            
            return null;
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
        }
    }
}
