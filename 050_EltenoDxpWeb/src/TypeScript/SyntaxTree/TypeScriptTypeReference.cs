/*
 * Syntax node referring to a named type by identifier, optionally with type arguments. IsGeneric
 * is true exactly when at least one argument is present.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    [DebuggerDisplay("{Identifier}")]
    internal sealed class TypeScriptTypeReference : TypeScriptType
    {
        /// <summary>
        /// The namespace may be null, and the type argument list starts empty, so the reference is
        /// not generic.
        /// </summary>
        public TypeScriptTypeReference(string? @namespace, string name)
        {
            Identifier = new TypeScriptIdentifier(@namespace, name);
            TypeArguments = new List<TypeScriptType>();
        }

        public TypeScriptTypeReference(TypeScriptIdentifier identifier)
        {
            Identifier = identifier;
            TypeArguments = new List<TypeScriptType>();
        }

        public TypeScriptTypeReference(TypeScriptIdentifier identifier, IEnumerable<TypeScriptType> typeArguments)
        {
            Identifier = identifier;
            // Arguments are copied into a new list, so the caller's sequence is enumerated once,
            // here.
            TypeArguments = typeArguments.ToList();
        }

        /// <summary>
        /// Wraps a single argument in an array and reuses the list-copying constructor.
        /// </summary>
        public TypeScriptTypeReference(TypeScriptIdentifier identifier, TypeScriptType typeArgument)
            : this(identifier, new[] { typeArgument })
        {
        }

        public bool IsGeneric => TypeArguments.Any();

        public TypeScriptIdentifier Identifier { get; }

        public IReadOnlyList<TypeScriptType> TypeArguments { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
