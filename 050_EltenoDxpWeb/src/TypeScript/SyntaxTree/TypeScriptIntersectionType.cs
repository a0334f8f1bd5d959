/*
 * Intersection of two types, built by the & operator on TypeScriptType; a & b & c groups leftward,
 * so Left holds the a & b intersection.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents the intersection type.
	/// </summary>
	internal sealed class TypeScriptIntersectionType : TypeScriptType
	{
		public TypeScriptIntersectionType(TypeScriptType left, TypeScriptType right)
		{
			Left = left;
			Right = right;
		}

		public TypeScriptType Left { get; }

		public TypeScriptType Right { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
