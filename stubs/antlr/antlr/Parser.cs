// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The base of the generated parsers: token names for messages, the tree factory, the tree the
	/// last rule built (returnAST), and matching of the lookahead token.
	/// </summary>
	public abstract class Parser
	{
		protected internal ParserSharedInputState inputState;

		/// <summary>Token names by type, as the grammar writes them (literals in quotes).</summary>
		protected internal string[] tokenNames;

		/// <summary>The tree built by the last rule that ran.</summary>
		protected internal AST returnAST;

		protected internal ASTFactory astFactory = new ASTFactory();

		protected Parser(ParserSharedInputState state)
		{
			inputState = state;
		}

		/// <summary>The type of the i-th token ahead (1 is the next one).</summary>
		public abstract int LA(int i);

		/// <summary>The i-th token ahead (1 is the next one).</summary>
		public abstract IToken LT(int i);

		public abstract void consume();

		/// <summary>Consumes the next token if it has type t, else throws MismatchedTokenException.</summary>
		public virtual void match(int t)
		{
			if (LA(1) != t)
			{
				throw new MismatchedTokenException(tokenNames, LT(1), t, false, getFilename());
			}
			consume();
		}

		/// <summary>The tree the last rule built.</summary>
		public virtual AST getAST()
		{
			return returnAST;
		}

		public virtual ASTFactory getASTFactory()
		{
			return astFactory;
		}

		public virtual string getFilename()
		{
			return inputState.filename;
		}

		/// <summary>The grammar's name for token type num, or null for a type it does not name.</summary>
		public virtual string getTokenName(int num)
		{
			if (tokenNames == null || num < 0 || num >= tokenNames.Length)
			{
				return null;
			}
			return tokenNames[num];
		}
	}
}
