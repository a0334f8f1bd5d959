using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a fully qualified identifier in TypeScript.</summary>
	[DebuggerDisplay("{Namespace}.{Name}")]
	internal class TypeScriptIdentifier : TypeScriptNode
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptIdentifier"/> class.</summary>
		/// <param name="namespace">The namespace of the identifier, i.e. the enclosing package or module name.</param>
		/// <param name="name">The name of the type without the namespace.</param>
		public TypeScriptIdentifier(string @namespace, string name)
		{
			// Either part may be null or empty; QualifiedName leaves empty parts out, so ("",
			// "Foo") gives "Foo" and ("ns", "Foo") gives "ns.Foo".
			Namespace = @namespace;
			Name = name;
		}

		/// <summary>The name of the type without the namespace.</summary>
		public string Name { get; }

		/// <summary>The namespace of the type, i.e. the enclosing package or module name.</summary>
		public string Namespace { get; }

		/// <summary>The fully qualified name of the type, including the namespace.</summary>
		public string QualifiedName => string.Join(".", new[] {Namespace, Name}.Where(n => !string.IsNullOrEmpty(n)));

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
