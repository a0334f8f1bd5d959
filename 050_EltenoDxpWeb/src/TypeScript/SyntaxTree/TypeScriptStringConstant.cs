namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a string literal.
	/// </summary>
	internal sealed class TypeScriptStringConstant : TypeScriptConstant
	{
		/// <summary>Creates a new <see cref="TypeScriptStringConstant"/> instance.</summary>
		/// <param name="value">The value of the literal.</param>
		public TypeScriptStringConstant(string value)
		{
			// Stored without quotes, so quoting and escaping happen when the code is emitted.
			Value = value;
		}

		/// <summary>The value of the literal, without quotes.</summary>
		public string Value { get; }

		/// <summary>
		/// Provides an implementation of the visitor pattern to the node.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>Overloaded "+" operator that returns a new <see cref="TypeScriptExpression"/> that represents the addition 
		/// of the two expressions.</summary>
		/// <param name="a">The left-hand expression of the addition.</param>
		/// <param name="b">The right-hand expression of the operator.</param>
		/// <returns>A new instance of <see cref="TypeScriptExpression"/>.</returns>
		public static TypeScriptExpression operator +(TypeScriptStringConstant a, TypeScriptExpression b)
		{
			// Lets "a" + expr build a tree; the constant must be the left operand for this
			// operator to apply.
			return new TypeScriptAdditionExpression(a, b);
		}
	}
}
