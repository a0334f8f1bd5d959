namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a block comment in TypeScript code.
	/// </summary>
	internal sealed class TypeScriptBlockComment : TypeScriptStatement
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptBlockComment"/> class.</summary>
		/// <param name="text">The text of the comment.</param>
		public TypeScriptBlockComment(string text)
		{
			// Holds the comment text; walkers treat the comment as a leaf.
			Text = text;
		}

		/// <summary>The text of the comment.</summary>
		public string Text { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
