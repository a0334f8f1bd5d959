using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents an import of types from a module in TypeScript.</summary>
	internal sealed class TypeScriptImport : TypeScriptStatement
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptImport"/> class.</summary>
		/// <param name="imports">A collection with the names of the imported types.</param>
		/// <param name="source">The source of the import, must be the name of a TypeScript module.</param>
		public TypeScriptImport(IEnumerable<string> imports, string source)
		{
			// The names are copied into a list; duplicates are kept.
			Imports = imports.ToList();
			Source = source;
		}

		/// <summary>A list of all the imported type names.</summary>
		public IReadOnlyList<string> Imports { get; }

		/// <summary>Where to import the types from, usually a module file name, without extension.</summary>
		public string Source { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
