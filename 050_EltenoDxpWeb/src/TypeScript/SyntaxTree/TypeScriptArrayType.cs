using System;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents the array type.
	/// </summary>
	internal sealed class TypeScriptArrayType : TypeScriptType
	{
		/// <summary>Creates an array type.</summary>
		/// <param name="itemType">The Type of the items in the array.</param>
		public TypeScriptArrayType(TypeScriptType itemType)
		{
			// The item type is not checked for null, and the walker visits it without a null
			// check.
			ItemType = itemType;
		}

		/// <summary>The type of the item contained in the array.</summary>
		public TypeScriptType ItemType { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
