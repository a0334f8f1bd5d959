/*
 * Splits column search text into tokens for an ANTLR CharScanner: parentheses, the four colon
 * comparison operators, plain words, double-quoted strings, and spaces that are dropped. nextToken
 * picks a rule from the first one or two lookahead characters. Each m-rule matches its characters
 * and leaves its token in returnToken_, and nextToken returns that token or loops again when the
 * rule produced none. Plain words whose text is and, or or not, in any case, get keyword types
 * through the literals table filled in by initialize. Every rule raises the shared _nestingDepth
 * and checks it against MaxNestingDepth before matching.
 */
using System.Diagnostics.CodeAnalysis;
using antlr;
using antlr.collections.impl;
using System.Collections;
using System;
namespace Elteno.Dxp.Internal.Search.Parser {
  [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification="Used in ANTLR generated code")]
internal 	class ColumnSearchLexer : antlr.CharScanner, TokenStream
 {
	/// <summary>
	/// Raised on entry to each rule and lowered on its normal exit; the rules here don't call one
	/// another, so it is 1 while a token is being scanned.
	/// </summary>
	private	int _nestingDepth = 0;
	/// <summary>
	/// Token type numbers that the tokens carry; the values in the literals table below must agree
	/// with AND, OR and NOT.
	/// </summary>
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int BIOP = 4;
	public const int AND = 5;
	public const int OR = 6;
	public const int SOP = 7;
	public const int LPAREN = 8;
	public const int NOT = 9;
	public const int ASCIINonQuotedStringLiteral = 10;
	public const int ASCIIQuotedStringLiteral = 11;
	public const int RPAREN = 12;
	public const int COP = 13;
	public const int WS = 14;
	public const int LESSTHANOREQUALTO = 15;
	public const int GREATERTHANOREQUALTO = 16;
	public const int CONTAINS = 17;
	public const int EXACTMATCH = 18;
	public ColumnSearchLexer(System.IO.Stream ins) : this(new ByteBuffer(ins))
	{
	}
	public ColumnSearchLexer(System.IO.TextReader r) : this(new CharBuffer(r))
	{
	}
	public ColumnSearchLexer(InputBuffer ib)		 : this(new LexerSharedInputState(ib))
	{
	}
         /// <summary>
         /// With the default int.MaxValue the depth check never fires; setting it to 0 makes the
         /// first rule entered throw ExpressionTooDeepException.
         /// </summary>
         public int MaxNestingDepth = int.MaxValue;
		public ColumnSearchLexer(LexerSharedInputState state) : base(state)
	{
		initialize();
	}
	private void initialize()
	{
		caseSensitiveLiterals = false;
		setCaseSensitive(false);
		// Lookup is case-insensitive and uses the invariant culture, so "Or", "OR" and "or" all
		// find the same entry.
		literals = new System.Collections.Hashtable(100, (float) 0.4, new System.Collections.CaseInsensitiveHashCodeProvider(System.Globalization.CultureInfo.InvariantCulture), System.StringComparer.InvariantCultureIgnoreCase);
		// The numbers 9, 6 and 5 equal NOT, OR and AND, so a plain word with this text is given
		// that token type.
		literals.Add("not", 9);
		literals.Add("or", 6);
		literals.Add("and", 5);
	}

	public override IToken nextToken()
	{
		for (;;)
		{
			// Clears the text buffer, so the text of each token starts at index 0.
			resetText();
			try
			{
				try
				{
					switch (cached_LA1)
					{
						case '(':
							mLPAREN(true);
							break;
						case ')':
							mRPAREN(true);
							break;
						case ' ':
							mWS(true);
							break;
						case '"':
							mASCIIQuotedStringLiteral(true);
							break;
						default:
							// The two-character operators are tested before the lone colon;
							// otherwise ":<" would lex as CONTAINS followed by a separate '<', and
							// "::" as two CONTAINS tokens.
							if (cached_LA1 == ':' && cached_LA2 == '<')
							{
								mLESSTHANOREQUALTO(true);
							}
							else if (cached_LA1 == ':' && cached_LA2 == '>')
							{
								mGREATERTHANOREQUALTO(true);
							}
							else if (cached_LA1 == ':' && cached_LA2 == ':')
							{
								mEXACTMATCH(true);
							}
							else if (cached_LA1 == ':')
							{
								mCONTAINS(true);
							}
							else if (tokenSet_0_.member(cached_LA1))
							{
								mASCIINonQuotedStringLiteral(true);
							}
							else if (cached_LA1 == EOF_CHAR)
							{
								// At the end of input an EOF token is returned, so the caller sees
								// EOF rather than an exception.
								uponEOF();
								returnToken_ = makeToken(EOF);
							}
							else
							{
								// Any other character, such as one outside tokenSet_0_, fails with
								// the current file name, line and column.
								throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
							}
							break;
					}
					// mWS leaves returnToken_ null, so a space is consumed and the loop goes on to
					// read the next token.
					if (returnToken_ == null)
					{
						continue;
					}
					int _ttype = returnToken_.Type;
					returnToken_.Type = _ttype;
					return returnToken_;
				}
				catch (RecognitionException e)
				{
					// Recognition and character stream failures are rewrapped as TokenStream
					// exception types for the consumer of this stream.
					throw new TokenStreamRecognitionException(e);
				}
			}
			catch (CharStreamException cse)
			{
				if (cse is CharStreamIOException)
				{
					throw new TokenStreamIOException(((CharStreamIOException)cse).io);
				}
				throw new TokenStreamException(cse.Message);
			}
		}
	}

	public void mLESSTHANOREQUALTO(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			// Offset where this rule's characters start in text; the token text is the slice from
			// here to the end of the buffer.
			int _begin = text.Length;
			int _ttype = LESSTHANOREQUALTO;
		match(":<");
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mGREATERTHANOREQUALTO(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = GREATERTHANOREQUALTO;
		match(":>");
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mCONTAINS(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = CONTAINS;
		match(':');
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mEXACTMATCH(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = EXACTMATCH;
		match("::");
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mASCIINonQuotedStringLiteral(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = ASCIINonQuotedStringLiteral;
		// One or more consecutive tokenSet_0_ members form a single word, matched greedily.
		match(tokenSet_0_);
		while (tokenSet_0_.member(cached_LA1))
		{
			match(tokenSet_0_);
		}
		// Swaps the type for AND, OR or NOT when the whole word is in the literals table; for
		// example "Not" becomes 9, while "note" stays 10.
		_ttype = testLiteralsTable(_ttype);
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mLPAREN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = LPAREN;
		match('(');
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mRPAREN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = RPAREN;
		match(')');
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mWS(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = WS;
		match(' ');
		// Marking the type SKIP stops the block below from building a token, which nextToken
		// treats as nothing to return.
		_ttype = Token.SKIP; 
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}

	public void mASCIIQuotedStringLiteral(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			IToken _token = null;
			int _begin = text.Length;
			int _ttype = ASCIIQuotedStringLiteral;
		// A quoted literal is one or more back-to-back quoted segments, so a doubled quote stays
		// inside one token: for "a""b" the first segment ends at the second quote, the next
		// character is a quote, and the loop then matches "b", giving the text "a""b" with its
		// outer quotes kept.
		match('"');
		while (tokenSet_1_.member(cached_LA1))
		{
			matchNot('"');
		}
		match('"');
		while (cached_LA1 == '"')
		{
			match('"');
			while (tokenSet_1_.member(cached_LA1))
			{
				matchNot('"');
			}
			match('"');
		}
		if (_createToken && (_token == null) && (_ttype != Token.SKIP))
		{
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length - _begin));
		}
		returnToken_ = _token;
					--_nestingDepth;
	}
	
	/// <summary>
	/// Character sets tested with member, one bit per character code; tokenSet_0_ decides which
	/// characters start and continue a plain word, and tokenSet_1_ decides which may appear between
	/// quotes.
	/// </summary>
	public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
	public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
	/// <summary>
	/// Builds the 64-bit words behind tokenSet_0_; word i holds the bits for character codes 64*i
	/// through 64*i+63.
	/// </summary>
	private static long[] mk_tokenSet_0_() {
		long[] data = new long[2048];
		data[0]=-288233696161431553L;
		for (int i = 1; i<=1022; i++) { data[i]=-1L; }
		data[1023]=9223372036854775807L;
		for (int i = 1024; i<=2047; i++) { data[i]=0L; }
		return data;
	}
	/// <summary>
	/// Builds the words behind tokenSet_1_ in the same layout as tokenSet_0_.
	/// </summary>
	private static long[] mk_tokenSet_1_() {
		long[] data = new long[2048];
		data[0]=-17179869185L;
		for (int i = 1; i<=1022; i++) { data[i]=-1L; }
		data[1023]=9223372036854775807L;
		for (int i = 1024; i<=2047; i++) { data[i]=0L; }
		return data;
	}
	}
}
