// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// A CommonAST that keeps the hidden tokens (whitespace, comments) of the token it was made
	/// from, so layout can be read back from the tree.
	/// </summary>
	public class CommonASTWithHiddenTokens : CommonAST
	{
		protected IHiddenStreamToken hiddenBefore;
		protected IHiddenStreamToken hiddenAfter;

		public CommonASTWithHiddenTokens()
		{
		}

		public virtual IHiddenStreamToken getHiddenAfter()
		{
			return hiddenAfter;
		}

		public virtual IHiddenStreamToken getHiddenBefore()
		{
			return hiddenBefore;
		}

		public override void initialize(AST t)
		{
			base.initialize(t);
			CommonASTWithHiddenTokens other = t as CommonASTWithHiddenTokens;
			if (other != null)
			{
				hiddenBefore = other.getHiddenBefore();
				hiddenAfter = other.getHiddenAfter();
			}
		}

		/// <summary>
		/// Takes type and text, and the hidden links when the token came through a
		/// TokenStreamHiddenTokenFilter (a lexer given CommonHiddenStreamToken.Creator).
		/// </summary>
		public override void initialize(IToken tok)
		{
			base.initialize(tok);
			IHiddenStreamToken t = tok as IHiddenStreamToken;
			if (t != null)
			{
				hiddenBefore = t.getHiddenBefore();
				hiddenAfter = t.getHiddenAfter();
			}
		}
	}
}
