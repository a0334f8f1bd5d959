namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents an operator expression with a left and right side.
	/// </summary>
	internal abstract class TypeScriptBinaryOperatorExpression : TypeScriptExpression
	{
		/// <summary>Creates a new instance of the <see cref="TypeScriptBinaryOperatorExpression"/> class.</summary>
		/// <param name="left">The expression on the left side of the operator.</param>
		/// <param name="right">The expression on the right side of the operator.</param>
		protected TypeScriptBinaryOperatorExpression(TypeScriptExpression left, TypeScriptExpression right)
		{
			// Both sides are required; the walker visits Left and Right of its subclasses without
			// null checks.
			Left = left;
			Right = right;
		}

		/// <summary>The expression on the left side of the operator.</summary>
		public TypeScriptExpression Left { get; }

		/// <summary>The expression on the right side of the operator.</summary>
		public TypeScriptExpression Right { get; }
	}
}
