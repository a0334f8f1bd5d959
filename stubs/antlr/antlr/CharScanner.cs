// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.Collections;
	using System.Globalization;
	using System.Text;
	using BitSet = antlr.collections.impl.BitSet;

	/// <summary>
	/// The base of the generated lexers. It keeps two characters of lookahead in cached_LA1 and
	/// cached_LA2 (lowercased when the lexer is not case sensitive), collects the characters that
	/// the rules consume in text, tracks line and column, and makes the tokens. The generated
	/// nextToken picks a rule by the lookahead; the rules call match, matchNot and matchRange.
	/// </summary>
	public abstract class CharScanner : TokenStream
	{
		/// <summary>The character LA gives at the end of the input.</summary>
		public const char EOF_CHAR = (char) 0xFFFF;

		private const int TAB_SIZE = 8;

		/// <summary>The text of the token being scanned (from its first character on).</summary>
		protected internal StringBuilder text = new StringBuilder();

		protected internal LexerSharedInputState inputState;

		/// <summary>The token the last rule made, or null when it made none (a skipped token).</summary>
		protected internal IToken returnToken_;

		protected internal char cached_LA1;
		protected internal char cached_LA2;

		protected internal bool caseSensitive = true;
		protected internal bool caseSensitiveLiterals = true;

		/// <summary>Keyword text to token type; testLiteralsTable turns a scanned word into its keyword.</summary>
		protected internal Hashtable literals;

		protected internal TokenCreator tokenCreator = CommonToken.Creator;

		public CharScanner(LexerSharedInputState state)
		{
			inputState = state;
			refreshLookahead();
		}

		public abstract IToken nextToken();

		private void refreshLookahead()
		{
			cached_LA1 = LA(1);
			cached_LA2 = LA(2);
		}

		/// <summary>The i-th character ahead, lowercased when the lexer is not case sensitive.</summary>
		public virtual char LA(int i)
		{
			char c = inputState.input.LA(i);
			if (caseSensitive || c == EOF_CHAR)
			{
				return c;
			}
			return char.ToLower(c, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Takes the next character into the token text as it stands in the input, and moves the
		/// column on (to the next tab stop for a tab). Lines move on only through newline().
		/// </summary>
		public virtual void consume()
		{
			char c = inputState.input.LA(1);
			if (c != EOF_CHAR)
			{
				text.Append(c);
				if (c == '\t')
				{
					tab();
				}
				else
				{
					inputState.column++;
				}
			}
			inputState.input.consume();
			refreshLookahead();
		}

		private void tab()
		{
			int c = inputState.column;
			inputState.column = ((c - 1) / TAB_SIZE + 1) * TAB_SIZE + 1;
		}

		/// <summary>Counts a line: the next character is in column 1 of the next line.</summary>
		public virtual void newline()
		{
			inputState.line++;
			inputState.column = 1;
		}

		public virtual void match(char c)
		{
			if (cached_LA1 != c)
			{
				throw new MismatchedCharException(cached_LA1, c, false, this);
			}
			consume();
		}

		public virtual void match(string s)
		{
			foreach (char c in s)
			{
				match(c);
			}
		}

		public virtual void match(BitSet b)
		{
			if (!b.member(cached_LA1))
			{
				throw new MismatchedCharException(cached_LA1, b, false, this);
			}
			consume();
		}

		/// <summary>Takes any character but c (the end of the input is no character).</summary>
		public virtual void matchNot(char c)
		{
			if (cached_LA1 == c || cached_LA1 == EOF_CHAR)
			{
				throw new MismatchedCharException(cached_LA1, c, true, this);
			}
			consume();
		}

		public virtual void matchRange(char c1, char c2)
		{
			if (cached_LA1 < c1 || cached_LA1 > c2)
			{
				throw new MismatchedCharException(cached_LA1, c1, c2, false, this);
			}
			consume();
		}

		/// <summary>Starts a new token: empty text, starting at the current line and column.</summary>
		public virtual void resetText()
		{
			text.Length = 0;
			inputState.tokenStartLine = inputState.line;
			inputState.tokenStartColumn = inputState.column;
		}

		/// <summary>A token of type t from the token creator, placed where the current token started.</summary>
		protected internal virtual IToken makeToken(int t)
		{
			IToken tok = tokenCreator.Create();
			tok.Type = t;
			tok.setLine(inputState.tokenStartLine);
			tok.setColumn(inputState.tokenStartColumn);
			tok.setFilename(inputState.filename);
			return tok;
		}

		public virtual void setTokenCreator(TokenCreator tc)
		{
			tokenCreator = tc;
		}

		/// <summary>Called once the end of the input is reached, before the EOF token is made.</summary>
		public virtual void uponEOF()
		{
		}

		/// <summary>The keyword type of the token text so far, or ttype when it is no keyword.</summary>
		public virtual int testLiteralsTable(int ttype)
		{
			return testLiteralsTable(text.ToString(), ttype);
		}

		/// <summary>
		/// The keyword type of the text, or ttype when it is no keyword. Without case-sensitive
		/// literals a word is also looked up in lower case, as the keywords are written.
		/// </summary>
		public virtual int testLiteralsTable(string someText, int ttype)
		{
			if (literals == null)
			{
				return ttype;
			}
			object type = literals[someText];
			if (type == null && !caseSensitiveLiterals)
			{
				type = literals[someText.ToLower(CultureInfo.InvariantCulture)];
			}
			return type == null ? ttype : (int) type;
		}

		/// <summary>Whether lookahead keeps the input's case; turning it off lowercases LA from now on.</summary>
		public virtual void setCaseSensitive(bool t)
		{
			caseSensitive = t;
			refreshLookahead();
		}

		public virtual string getFilename()
		{
			return inputState.filename;
		}

		public virtual int getLine()
		{
			return inputState.line;
		}

		public virtual int getColumn()
		{
			return inputState.column;
		}
	}
}
