namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a line comment in TypeScript code.
	/// </summary>
	internal sealed class TypeScriptLineComment : TypeScriptStatement
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptLineComment"/> class.</summary>
		/// <param name="text">The text of the comment.</param>
		public TypeScriptLineComment(string text)
		{
			// Holds the comment text; walkers treat it as a leaf.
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
