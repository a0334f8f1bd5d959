/*
 * Syntax node for a TypeScript type statement: a named, optionally exported definition with type
 * parameters and a sequence of types, dispatched to visitors through Accept.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    [DebuggerDisplay("type {Identifier}")]
    internal sealed class TypeScriptTypeDeclaration : TypeScriptTypeDefinition
    {
        public TypeScriptTypeDeclaration(
            TypeScriptIdentifier name,
            IEnumerable<TypeScriptTypeParameter> typeParameters,
            IEnumerable<TypeScriptType> types,
            bool export)
            : base(name)
        {
            // Both sequences are stored as passed, not copied into lists, so a lazy sequence is
            // enumerated anew by each reader.
            TypeParameters = typeParameters;
            Types = types;
            Export = export;
        }

        public IEnumerable<TypeScriptTypeParameter> TypeParameters { get; }

        public IEnumerable<TypeScriptType> Types { get; }

        public bool Export { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
