using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents an object literal.
	/// </summary>
	[DebuggerDisplay("object")]
	internal sealed class TypeScriptObject : TypeScriptExpression
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptObject"/> class.</summary>
		/// <param name="values">The literal object's values.</param>
		public TypeScriptObject(params (string Key, TypeScriptExpression Value)[] values)
		{
			// ToDictionary throws when two entries share a key or a key is null, and
			// IReadOnlyDictionary does not promise to keep the order of the entries.
			Values = values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}

		/// <summary>
		/// The object literal values.
		/// </summary>
		public IReadOnlyDictionary<string,TypeScriptExpression> Values { get; }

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
