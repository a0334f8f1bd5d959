namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Base class for all TypeScript types.
	/// </summary>
	internal abstract class TypeScriptType : TypeScriptNode
	{
		/// <summary>Combines two types into a <see cref="TypeScriptUnionType"/>.</summary>
		/// <param name="left">The left-hand type in the union.</param>
		/// <param name="right">The right-hand type in the union.</param>
		/// <returns>A new instance of <see cref="TypeScriptUnionType"/>.</returns>
		public static TypeScriptType operator |(TypeScriptType left, TypeScriptType right)
		{
			// Chains such as a | b | c nest to the left, giving Union(Union(a, b), c).
			return new TypeScriptUnionType(left, right);
		}

		/// <summary>Combines two types into a <see cref="TypeScriptIntersectionType"/>.</summary>
		/// <param name="left">The left-hand type in the intersection.</param>
		/// <param name="right">The right-hand type in the intersection.</param>
		/// <returns>A new instance of <see cref="TypeScriptIntersectionType"/>.</returns>
		public static TypeScriptType operator &(TypeScriptType left, TypeScriptType right)
		{
			return new TypeScriptIntersectionType(left, right);
		}
	}
}
