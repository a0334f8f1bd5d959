/*
 * Maps any type implementing a generic read-only or mutable dictionary interface to a TypeScript
 * indexed object type. Key and value types are resolved through the generator, and no separate
 * definition is emitted.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class IndexedObjectEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {
            var runtimeType = TypeScriptReflectHelper.FindGenericInterface(type, typeof(IReadOnlyDictionary<,>), typeof(IDictionary<,>));
            if (runtimeType != null)
            {
                var args = runtimeType.GetGenericArguments();
                // Generic arguments are key then value, so Dictionary<string, int> becomes an
                // object keyed by string's TypeScript type with values of int's.
                return new TypeScriptIndexedObjectType(generator.GetTypeDeclaration(args[0]), generator.GetTypeDeclaration(args[1]));
            }
            
            return null;
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
        }
    }
}
