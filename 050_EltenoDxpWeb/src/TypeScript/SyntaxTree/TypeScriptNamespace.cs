using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a TypeScript namespace (sometimes called module).
	/// </summary>
	[DebuggerDisplay("namespace {Name}")]
	internal sealed class TypeScriptNamespace : TypeScriptStatement
	{
		/// <summary>
		/// The statements are copied into a list, so the sequence must be non-null.
		/// </summary>
		public TypeScriptNamespace(string name, IEnumerable<TypeScriptStatement> statements)
		{
			Name = name;
			Statements = statements.ToList();
		}

		/// <summary>The name of the namespace.</summary>
		public string Name { get; }

		/// <summary>
		/// All root-level statements in the namespace.
		/// </summary>
		public IReadOnlyList<TypeScriptStatement> Statements { get; }

		/// <summary>
		/// Provides an implementation of the visitor pattern to the node.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
