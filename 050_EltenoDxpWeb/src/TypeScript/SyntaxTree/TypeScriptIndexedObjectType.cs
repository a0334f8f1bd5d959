using System;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents an indexed object type, i.e. an object with keys and values.
	/// </summary>
	internal sealed class TypeScriptIndexedObjectType : TypeScriptType
	{
		/// <summary>Creates an indexed object type.</summary>
		/// <param name="key">The Type of the key in the object.</param>
		/// <param name="value">The Type of the values in the object.</param>
		public TypeScriptIndexedObjectType(TypeScriptType key, TypeScriptType value)
		{
			// Both types are required, since the walker visits them without null checks.
			Key = key;
			Value = value;
		}

		/// <summary>The Type of the key.</summary>
		public TypeScriptType Key { get; }

		/// <summary>The Type of the values.</summary>
		public TypeScriptType Value { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
