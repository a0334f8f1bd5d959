// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.Collections.Generic;

	/// <summary>
	/// Passes a lexer's tokens on to the parser but holds back the hidden types (whitespace,
	/// comments): each passed token links the hidden tokens before and after it, so they stay
	/// reachable from the tree. The lexer must make IHiddenStreamTokens
	/// (CommonHiddenStreamToken.Creator).
	/// </summary>
	public class TokenStreamHiddenTokenFilter : TokenStream
	{
		protected internal TokenStream input;
		private readonly HashSet<int> hidden = new HashSet<int>();

		/// <summary>The next token of the lexer, not yet handed on.</summary>
		private IHiddenStreamToken lookahead;

		/// <summary>The last hidden token seen, to become the hidden-before of the next passed token.</summary>
		private IHiddenStreamToken lastHiddenToken;

		/// <summary>Whether the end token was handed on already; it is handed on again as it is.</summary>
		private bool eofPassed;

		public TokenStreamHiddenTokenFilter(TokenStream input)
		{
			this.input = input;
		}

		/// <summary>Tokens of type m are held back from the parser and linked as hidden tokens.</summary>
		public virtual void hide(int m)
		{
			hidden.Add(m);
		}

		private void consume()
		{
			lookahead = (IHiddenStreamToken) input.nextToken();
		}

		private bool lookaheadIsHidden()
		{
			return lookahead != null && hidden.Contains(lookahead.Type);
		}

		/// <summary>Reads the first token; hidden tokens at the start chain back from the first passed one.</summary>
		private void consumeFirst()
		{
			consume();
			IHiddenStreamToken p = null;
			while (lookaheadIsHidden())
			{
				if (p != null)
				{
					p.setHiddenAfter(lookahead);
					lookahead.setHiddenBefore(p);
				}
				p = lookahead;
				lastHiddenToken = p;
				consume();
			}
		}

		public virtual IToken nextToken()
		{
			if (lookahead == null)
			{
				consumeFirst();
			}
			IHiddenStreamToken monitored = lookahead;
			if (monitored.Type == Token.EOF_TYPE && eofPassed)
			{
				// Nothing follows the end: the lexer is not read past it.
				return monitored;
			}
			monitored.setHiddenBefore(lastHiddenToken);
			lastHiddenToken = null;
			if (monitored.Type == Token.EOF_TYPE)
			{
				eofPassed = true;
				return monitored;
			}
			consume();
			IHiddenStreamToken p = monitored;
			while (lookaheadIsHidden())
			{
				p.setHiddenAfter(lookahead);
				if (p != monitored)
				{
					lookahead.setHiddenBefore(p);
				}
				p = lookahead;
				lastHiddenToken = p;
				consume();
			}
			return monitored;
		}
	}
}
