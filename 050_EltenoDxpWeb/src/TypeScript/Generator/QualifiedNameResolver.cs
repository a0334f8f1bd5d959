/*
 * Builds type references whose identifier carries the CLR namespace plus any enclosing types. Its
 * type arguments are the generic arguments, resolved through the generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class QualifiedNameResolver : ITypeScriptReferenceResolver
    {
        public TypeScriptTypeReference Create(TypeScriptGenerator generator, Type type, string suggestedName)
        {
            var genericArguments = new List<TypeScriptType>();
            if (type.IsGenericType)
            {
                // For generic types the suggested name is discarded and replaced by the CLR name
                // without its arity suffix, so Page`1 becomes Page.
                suggestedName = Regex.Replace(type.Name, "`\\d+", string.Empty);
                genericArguments.AddRange(type.GetGenericArguments().Select(generator.GetTypeDeclaration));
            }

            var @namespace = type.Namespace;
            if (type.IsNested && !type.IsGenericParameter)
            {
                var namspace = string.Empty;
                // Each enclosing type is prepended with its arity stripped. Inner nested in
                // Outer`1 within namespace A.B gives namespace A.B.Outer.
                while (type.IsNested)
                {
                    type = type.DeclaringType;
                    namspace = "." + Regex.Replace(type.Name, "`\\d+", string.Empty) + namspace;
                }
                @namespace += namspace;
            }

            // The trim removes the leading dot left when a nested type has no namespace, since
            // null plus ".Outer" gives ".Outer". A null namespace on a top-level type stays null.
            return new TypeScriptTypeReference(new TypeScriptIdentifier(@namespace?.Trim('.'), suggestedName), genericArguments);
        }
    }
}
