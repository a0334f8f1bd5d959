using System;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents an object type.</summary>
	internal sealed class TypeScriptObjectType : TypeScriptType
	{
		/// <summary>Creates a new object type.</summary>
		/// <param name="entries">The entries in the object type.</param>
		public TypeScriptObjectType(params (string Name, TypeScriptType Type)[] entries)
		{
			// The array is kept as given, so duplicate names are allowed and insertion order is
			// kept.
			Entries = entries;
		}

		/// <summary>The entries in the object type.</summary>
		public (string Name, TypeScriptType Type)[] Entries { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
