/*
 * Syntax node for importing named types from a module source, dispatched to visitors through
 * Accept.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
    [DebuggerDisplay("import {Type}")]
    internal sealed class TypeScriptTypeImport : TypeScriptStatement
    {
        public TypeScriptTypeImport(IEnumerable<string> imports, string source)
        {
            // The names are copied into a list once, so a lazy input sequence is not enumerated
            // again later.
            Imports = imports.ToList();
            Source = source;
        }

        public IReadOnlyList<string> Imports { get; }

        public string Source { get; }

        public override void Accept(ITypeScriptVisitor visitor) => visitor.Visit(this);
    }
}
