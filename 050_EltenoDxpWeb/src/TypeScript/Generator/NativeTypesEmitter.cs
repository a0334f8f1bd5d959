/*
 * Maps a fixed set of primitive .NET types to TypeScript built-ins by exact type lookup. The
 * numeric kinds become number, string, bool and void keep their own types, and object becomes any.
 * No definition is emitted.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class NativeTypesEmitter : ITypeScriptEmitter
    {
        /// <summary>
        /// One static table serves all instances, and each lookup returns the same node object for
        /// a given type. Unlisted types such as byte, uint or char miss here and yield null.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, TypeScriptType> NativeTypes = new Dictionary<Type, TypeScriptType> 
            {
                [typeof(string)] = new TypeScriptStringType(),
                [typeof(short)] = new TypeScriptNumberType(),
                [typeof(int)] = new TypeScriptNumberType(),
                [typeof(long)] = new TypeScriptNumberType(),
                [typeof(float)] = new TypeScriptNumberType(),
                [typeof(double)] = new TypeScriptNumberType(),
                [typeof(decimal)] = new TypeScriptNumberType(),
                [typeof(bool)] = new TypeScriptBoolType(),
                [typeof(void)] = new TypeScriptVoidType(),
                [typeof(object)] = new TypeScriptAnyType()
            };

        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type) =>
            NativeTypes.TryGetValue(type, out var native) ? native : null;

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
        }
    }
}
