/*
 * Splits search text into tokens for ColumnSearchParser, one per nextToken call. The first
 * character picks the rule: a bracket, a space that is skipped, a double-quoted literal, or a run
 * of tokenSet_0_ characters. Such a run becomes an unquoted literal unless its text is or, and or
 * not in any letter case, in which case it becomes that keyword. Character stream and matching
 * errors are rethrown as token stream exceptions.
 */
using System;
namespace Elteno.Dxp.Internal.Search.Parser
{
	using CultureInfo = System.Globalization.CultureInfo;
	using StringComparer = System.StringComparer;
	using Stream = System.IO.Stream;
	using TextReader = System.IO.TextReader;
	using Hashtable = System.Collections.Hashtable;
	using ArrayList = System.Collections.ArrayList;
	using CaseInsensitiveHashCodeProvider = System.Collections.CaseInsensitiveHashCodeProvider;
	using InputBuffer = antlr.InputBuffer;
	using ByteBuffer = antlr.ByteBuffer;
	using CharBuffer = antlr.CharBuffer;
	using Token = antlr.Token;
	using IToken = antlr.IToken;
	using TokenStreamException = antlr.TokenStreamException;
	using TokenStreamIOException = antlr.TokenStreamIOException;
	using TokenStreamRecognitionException = antlr.TokenStreamRecognitionException;
	using CharStreamException = antlr.CharStreamException;
	using CharStreamIOException = antlr.CharStreamIOException;
	using ANTLRException = antlr.ANTLRException;
	using RecognitionException = antlr.RecognitionException;
	using NoViableAltForCharException = antlr.NoViableAltForCharException;
	using LexerSharedInputState = antlr.LexerSharedInputState;
	using BitSet = antlr.collections.impl.BitSet;
	
	internal class SearchLexer : antlr.CharScanner, antlr.TokenStream
	{
		private int _nestingDepth = 0;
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
		public SearchLexer(Stream ins) : this(new ByteBuffer(ins))
		{
		}
		public SearchLexer(TextReader r) : this(new CharBuffer(r))
		{
		}
		public SearchLexer(InputBuffer ib) : this(new LexerSharedInputState(ib))
		{
		}
		
		/// <summary>
		/// Lexer rules are entered only from nextToken, so depth reaches 1 per token and any limit
		/// below 1 rejects every token.
		/// </summary>
		public int MaxNestingDepth = System.Int32.MaxValue;
		public SearchLexer(LexerSharedInputState state) : base(state)
		{
			initialize();
		}
		private void initialize()
		{
			caseSensitiveLiterals = false;
			setCaseSensitive(false);
			// The literals table uses an invariant-culture case-insensitive comparer, so OR, Or
			// and or all map to 6; these numbers must equal OR, AND and NOT in the parsers.
			literals = new Hashtable(100, (float) 0.4, new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture), StringComparer.Create(CultureInfo.InvariantCulture, true));
			literals.Add("or", 6);
			literals.Add("and", 5);
			literals.Add("not", 9);
		}
		
		override public IToken nextToken()			{
			int _ttype; IToken _token = null;
			// Repeats until a rule yields a token; a skipped space leaves returnToken_ null and
			// the loop reads again, so spaces never reach the parser.
			for (;;) {
				_ttype = Token.INVALID_TYPE;
				resetText();
				
				try {   // for char stream error handling
					try {   // for lexical error handling
						// The explicit cases are tested before the character set, so a bracket,
						// space or quote always takes its own rule.
						switch ( cached_LA1 )
						{
						case '(':
						{
							mLPAREN(true);
							break;
						}
						case ')':
						{
							mRPAREN(true);
							break;
						}
						case ' ':
						{
							mWS(true);
							break;
						}
						case '"':
						{
							mASCIIQuotedStringLiteral(true);
							break;
						}
						default:
							if ((tokenSet_0_.member(cached_LA1))) {
								mASCIINonQuotedStringLiteral(true);
							}
							else {
								if (cached_LA1 == EOF_CHAR) {
									uponEOF(); returnToken_ = makeToken(Token.EOF_TYPE);
								}
								else {
									throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
								}
							}
							
							break;
						}
						if ( null==returnToken_ ) continue; // found SKIP token
						_ttype = returnToken_.Type;
						returnToken_.Type = _ttype;
						_token = returnToken_;
						break;
					}
					catch (RecognitionException e) {
						throw new TokenStreamRecognitionException(e);
					}
				}
				catch (CharStreamException cse) {
					// An I/O failure keeps its underlying exception; any other stream error passes
					// on only its message.
					if ( cse is CharStreamIOException ) {
					throw new TokenStreamIOException(((CharStreamIOException)cse).io);
				}
				else {
						throw new TokenStreamException(cse.Message);
					}
				}
			}
			return _token;
		}
		
	public void mLPAREN(bool _createToken) 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = LPAREN;
			
			match('(');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				// Token text is what this rule matched: from _begin, the text length at entry, to
				// the end.
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
			_nestingDepth--;
		}
		
		public void mRPAREN(bool _createToken) 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = RPAREN;
			
			match(')');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
			_nestingDepth--;
		}
		
		public void mWS(bool _createToken) 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = WS;
			
			match(' ');
			// Setting SKIP before the check means no token is made and returnToken_ ends up null.
			_ttype = Token.SKIP;
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
			_nestingDepth--;
		}
		
	/** Double-quoted string, with escape sequences */
	public void mASCIIQuotedStringLiteral(bool _createToken) 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = ASCIIQuotedStringLiteral;
			
			match('\"');
			{			// ( ... )*
				for (;;)
				{
					if ((tokenSet_1_.member(cached_LA1))) {
						matchNot('\"');
					}
					else
					{
						break;
					}
					
				}
			}	// ( ... )*
			// A missing closing quote fails in match and surfaces from nextToken as
			// TokenStreamRecognitionException.
			match('\"');
			{			// ( ... )*
				// Quoted segments right after the closing quote join the same token, so "a""b" is
				// one token whose text keeps all four quotes.
				for (;;)
				{
					if ((cached_LA1=='\"')) {
						match('\"');
						{			// ( ... )*
							for (;;)
							{
								if ((tokenSet_1_.member(cached_LA1))) {
									matchNot('\"');
								}
								else
								{
									break;
								}
								
							}
						}	// ( ... )*
						match('\"');
					}
					else
					{
						break;
					}
					
				}
			}		// ( ... )*
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
			_nestingDepth--;
		}
		
		public void mASCIINonQuotedStringLiteral(bool _createToken) 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = ASCIINonQuotedStringLiteral;
			
			// One character is required; the loop then takes the longest run.
			match(tokenSet_0_);
			{		// ( ... )*
				for (;;)
				{
					if ((tokenSet_0_.member(cached_LA1))) {
						match(tokenSet_0_);
					}
					else
					{
						break;
					}
					
				}
			}		// ( ... )*
			// Only unquoted words are checked against the literals table, so a quoted "and" stays
			// a string while a bare and becomes AND.
			_ttype = testLiteralsTable(_ttype);
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
			_nestingDepth--;
		}
		
		/// <summary>
		/// Builds the words of a bit set indexed by character code; tokenSet_0_ decides which
		/// characters make up an unquoted literal.
		/// </summary>
		private static long[] mk_tokenSet_0_()
		{
			long[] data = new long[2048];
			data[0]=-3320009719809L;
			for (int i = 1; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L; 
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
		/// <summary>
		/// Same layout; tokenSet_1_ is tested before each matchNot inside quotes.
		/// </summary>
		private static long[] mk_tokenSet_1_()
		{
			long[] data = new long[2048];
			data[0]=-17179869185L;
			for (int i = 1; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L; 
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
		
		}
}
