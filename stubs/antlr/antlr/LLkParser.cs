// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>A parser with k tokens of lookahead, read through a TokenBuffer.</summary>
	public class LLkParser : Parser
	{
		protected internal int k;

		public LLkParser(ParserSharedInputState state, int k_) : base(state)
		{
			k = k_;
		}

		public LLkParser(TokenBuffer tokenBuf, int k_) : base(new ParserSharedInputState())
		{
			k = k_;
			inputState.input = tokenBuf;
		}

		public LLkParser(TokenStream lexer, int k_) : this(new TokenBuffer(lexer), k_)
		{
		}

		public override int LA(int i)
		{
			return inputState.input.LA(i);
		}

		public override IToken LT(int i)
		{
			return inputState.input.LT(i);
		}

		public override void consume()
		{
			inputState.input.consume();
		}
	}
}
