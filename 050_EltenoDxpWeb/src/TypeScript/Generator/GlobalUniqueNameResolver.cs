/*
 * Hands out namespace-free type references whose names stay unique for the lifetime of one
 * resolver instance.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class GlobalUniqueNameResolver : ITypeScriptReferenceResolver
    {
        private readonly HashSet<string> usedNames = new HashSet<string>();

        public TypeScriptTypeReference Create(TypeScriptGenerator generator, Type type, string suggestedName)
        {
            string name = suggestedName;
            int digit = 2;
            // A taken name gets a counter suffix starting at 2, so three requests for Item yield
            // Item, Item2 and Item3. A suffixed name already taken is skipped as well.
            while (!usedNames.Add(name))
            {
                name = suggestedName + digit++;
            }

            return new TypeScriptTypeReference(null, name);
        }
    }
}
