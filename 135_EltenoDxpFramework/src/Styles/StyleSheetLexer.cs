/*
 * Splits style sheet text into tokens, one for each nextToken call. nextToken looks at the next
 * one or two characters and sends control to a single m-rule. Each m-rule consumes its characters
 * into the shared text buffer and leaves its token in returnToken_. Rules that skip their input
 * leave returnToken_ null, and nextToken then loops. Rules such as mIDENT are also called from
 * other rules with false, which adds their characters to the caller's token without making one of
 * their own. The static bit sets define the character classes that both the dispatch and the
 * matching test against.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	using Stream                           = System.IO.Stream;
	using TextReader                       = System.IO.TextReader;
	using InputBuffer                      = antlr.InputBuffer;
	using ByteBuffer                       = antlr.ByteBuffer;
	using CharBuffer                       = antlr.CharBuffer;
	using Token                            = antlr.Token;
	using IToken                           = antlr.IToken;
	using TokenStreamException             = antlr.TokenStreamException;
	using TokenStreamIOException           = antlr.TokenStreamIOException;
	using TokenStreamRecognitionException  = antlr.TokenStreamRecognitionException;
	using CharStreamException              = antlr.CharStreamException;
	using CharStreamIOException            = antlr.CharStreamIOException;
	using RecognitionException             = antlr.RecognitionException;
	using NoViableAltForCharException      = antlr.NoViableAltForCharException;
	using LexerSharedInputState            = antlr.LexerSharedInputState;
	using BitSet                           = antlr.collections.impl.BitSet;

	/// <summary>
	/// The lexer of the style sheet grammar (see <see cref="StyleSheetParser"/>, whose token types
	/// it shares). Comments are skipped. Whitespace is skipped too, except that it is kept as the
	/// start of the token that follows it when that token is a name, '.', '*' or ':' (WSIDENT,
	/// WSDOT, WSSTAR, WSCOLON), so the parser can tell the descendant selector "a .b" from "a.b".
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class StyleSheetLexer : antlr.CharScanner, antlr.TokenStream
	{
		/// <summary>
		/// These are the type codes written into the tokens returned. NULL_TREE_LOOKAHEAD, NMSTART,
		/// NMCHAR, HEXCHAR, COMMENT and WHITESPACE are never put on a returned token here.
		/// </summary>
		public const int EOF = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
		public const int EQUALS = 4;
		public const int SEMI = 5;
		public const int MINUS = 6;
		public const int PLUS = 7;
		public const int IDENT = 8;
		public const int WSIDENT = 9;
		public const int VARIABLE = 10;
		public const int COMMA = 11;
		public const int LBRACE = 12;
		public const int RBRACE = 13;
		public const int DOT = 14;
		public const int WSDOT = 15;
		public const int COLON = 16;
		public const int STAR = 17;
		public const int WSSTAR = 18;
		public const int WSCOLON = 19;
		public const int SLASH = 20;
		public const int NUMBER = 21;
		public const int STRING = 22;
		public const int LPAREN = 23;
		public const int RPAREN = 24;
		public const int HEXNUMBER = 25;
		public const int HEXCHAR = 26;
		public const int NMSTART = 27;
		public const int NMCHAR = 28;
		public const int COMMENT = 29;
		public const int INCLUDES = 30;
		public const int DASHMATCH = 31;
		public const int GREATER = 32;
		public const int LBRACKET = 33;
		public const int RBRACKET = 34;
		public const int PERCENT = 35;
		public const int HASH = 36;
		public const int DOLLAR = 37;
		public const int WHITESPACE = 38;
		
		/// <summary>
		/// Stream input is read through a ByteBuffer and TextReader input through a CharBuffer.
		/// Both end up in the shared input state.
		/// </summary>
		public StyleSheetLexer(Stream ins) : this(new ByteBuffer(ins))
		{
		}
		
		public StyleSheetLexer(TextReader r) : this(new CharBuffer(r))
		{
		}
		
		public StyleSheetLexer(InputBuffer ib) : this(new LexerSharedInputState(ib))
		{
		}
		
		/// <summary>
		/// Every constructor ends here, so initialize always runs before the first nextToken.
		/// </summary>
		public StyleSheetLexer(LexerSharedInputState state) : base(state)
		{
			initialize();
		}
		
		private void initialize()
		{
			// Literals and character matches compare exact case.
			caseSensitiveLiterals = true;
			setCaseSensitive(true);
		}
		
		/// <summary>
		/// Returns the next token, or an EOF token at the end of the input. Errors leave this
		/// method as TokenStream exceptions.
		/// </summary>
		override public IToken nextToken()			{
			int _ttype; IToken _token = null;
			// Loops again when a rule returns no token (skipped whitespace and comments).
			for (;;) {
				_ttype = Token.INVALID_TYPE;
				// Clears the text buffer, so each token's text starts at its own first character
				// and the characters of skipped input are dropped.
				resetText();
				
				try {   // for char stream error handling
					try {   // for lexical error handling
						// cached_LA1 is the next character and cached_LA2 the one after it. The
						// rule is chosen from these alone, before anything is consumed.
						switch ( cached_LA1 )
						{
						case '=':
						{
							mEQUALS(true);
							break;
						}
						case ';':
						{
							mSEMI(true);
							break;
						}
						case '+':
						{
							mPLUS(true);
							break;
						}
						case ',':
						{
							mCOMMA(true);
							break;
						}
						case '{':
						{
							mLBRACE(true);
							break;
						}
						case '}':
						{
							mRBRACE(true);
							break;
						}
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
						case '>':
						{
							mGREATER(true);
							break;
						}
						case '[':
						{
							mLBRACKET(true);
							break;
						}
						case ']':
						{
							mRBRACKET(true);
							break;
						}
						case '%':
						{
							mPERCENT(true);
							break;
						}
						case ':':
						{
							mCOLON(true);
							break;
						}
						case '*':
						{
							mSTAR(true);
							break;
						}
						case '-':
						{
							mMINUS(true);
							break;
						}
						case '~':
						{
							mINCLUDES(true);
							break;
						}
						case '|':
						{
							mDASHMATCH(true);
							break;
						}
						case '"':
						{
							mSTRING(true);
							break;
						}
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						case '9':
						{
							mNUMBER(true);
							break;
						}
						case ' ':
						case '\t':
						case '\f':
						case '\r':
						case '\n':
						{
							mWHITESPACE(true);
							break;
						}
						case '.':
						{
							// A dot followed by a digit starts a number: ".5" becomes one NUMBER,
							// while ".a" becomes DOT and then IDENT.
							if (((cached_LA2 >= '0' && cached_LA2 <= '9'))) {
								mNUMBER(true);
							}
							else {
								mDOT(true);
							}
							break;
						}
						case '/':
						{
							if ((cached_LA2=='*')) {
								mCOMMENT(true);
							}
							else {
								mSLASH(true);
							}
							break;
						}
						case '#':
						{
							// Only a hexadecimal digit right after '#' makes a HEXNUMBER. "#abc"
							// is one token, and "#" followed by a space is HASH.
							if ((tokenSet_2_.member(cached_LA2))) {
								mHEXNUMBER(true);
							}
							else {
								mHASH(true);
							}
							break;
						}
						case '$':
						{
							// '$' followed by a name character makes VARIABLE, and otherwise
							// DOLLAR. So mVARIABLE's need for at least one character is always met
							// when it is called from here.
							if ((tokenSet_1_.member(cached_LA2))) {
								mVARIABLE(true);
							}
							else {
								mDOLLAR(true);
							}
							break;
						}
						default:
							// Every other character either starts a name, ends the input, or is an
							// error that reports the file, line and column.
							if ((tokenSet_0_.member(cached_LA1))) {
								mIDENT(true);
							}
							else {
								if (cached_LA1 == EOF_CHAR) {
									// The EOF token is stored in returnToken_, so the loop ends
									// and the parser sees the end of the input.
									uponEOF(); returnToken_ = makeToken(Token.EOF_TYPE);
								}
								else {
									throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
								}
							}
							
							break;
						}
						// COMMENT, and WHITESPACE that joins no token, leave returnToken_ null.
						// The loop then reads the token after them.
						if ( null==returnToken_ ) continue; // found SKIP token
						_ttype = returnToken_.Type;
						returnToken_.Type = _ttype;
						_token = returnToken_;
						break;
					}
					catch (RecognitionException e) {
						// Lexical errors are rethrown as token-stream errors, which is what a
						// caller reading tokens expects.
						throw new TokenStreamRecognitionException(e);
					}
				}
				catch (CharStreamException cse) {
					// An I/O failure keeps its inner I/O exception. Any other stream error passes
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
		
		/// <summary>
		/// Every single-character rule works the same way. It marks where its text starts, matches
		/// the character (a mismatch throws), and builds a token from the text added since that
		/// mark.
		/// </summary>
		public void mEQUALS(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = EQUALS;
			
			match('=');
			// The token is built only when this rule was called from nextToken with true and its
			// type was not set to SKIP. A nested call with false leaves returnToken_ null and its
			// characters in the caller's text.
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mSEMI(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = SEMI;
			
			match(';');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mMINUS(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = MINUS;
			
			// A minus is always its own token, because NUMBER never starts with '-'. So "-5"
			// reaches the parser as MINUS followed by NUMBER.
			match('-');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mPLUS(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = PLUS;
			
			match('+');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mCOMMA(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = COMMA;
			
			match(',');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mLBRACE(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = LBRACE;
			
			match('{');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mRBRACE(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = RBRACE;
			
			match('}');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mDOT(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = DOT;
			
			// This rule is reached only for a dot with no digit after it. After whitespace, a dot
			// is taken into WSDOT instead.
			match('.');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mCOLON(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = COLON;
			
			// A colon that comes right after whitespace is taken into WSCOLON and never reaches
			// this rule.
			match(':');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mSTAR(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = STAR;
			
			// A star right after whitespace becomes WSSTAR. A star after a slash is part of a
			// comment.
			match('*');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mSLASH(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = SLASH;
			
			match('/');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mLPAREN(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = LPAREN;
			
			match('(');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mRPAREN(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = RPAREN;
			
			match(')');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mGREATER(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = GREATER;
			
			match('>');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mLBRACKET(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = LBRACKET;
			
			match('[');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mRBRACKET(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = RBRACKET;
			
			match(']');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mPERCENT(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = PERCENT;
			
			match('%');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mDOLLAR(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = DOLLAR;
			
			// This rule is reached only when no name character follows the '$'.
			match('$');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mINCLUDES(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = INCLUDES;
			
			// nextToken sends every '~' here, so a '~' without '=' after it fails with a mismatch
			// instead of becoming a token of its own.
			match("~=");
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mDASHMATCH(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = DASHMATCH;
			
			// Likewise, every '|' must be followed by '=', or this throws.
			match("|=");
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mNMSTART(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = NMSTART;
			
			// This and the two rules after it are called here only with false, as parts of IDENT,
			// VARIABLE and HEXNUMBER.
			match(tokenSet_0_);
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mNMCHAR(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = NMCHAR;
			
			match(tokenSet_1_);
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		public void mHEXCHAR(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = HEXCHAR;
			
			match(tokenSet_2_);
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// IDENT: NMSTART (NMCHAR)* ; a name such as visual, first-row or margin-top.
		/// </summary>
		public void mIDENT(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = IDENT;
			
			mNMSTART(false);
			{		// ( ... )*
				for (;;)
				{
					// The loop is greedy: it takes name characters until the first one outside
					// tokenSet_1_, and that character starts the next token.
					if ((tokenSet_1_.member(cached_LA1))) {
						mNMCHAR(false);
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
		}
		
		/// <summary>
		/// VARIABLE: '$' (NMCHAR)+ ; the text keeps the '$', which the parser drops.
		/// </summary>
		public void mVARIABLE(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = VARIABLE;
			
			match('$');
			{		// ( ... )+
				int _cnt=0;
				for (;;)
				{
					if ((tokenSet_1_.member(cached_LA1))) {
						mNMCHAR(false);
					}
					else
					{
						// The throw fires when '$' has no name character after it. From nextToken
						// that cannot happen, since the dispatch checks for one first.
						if (_cnt >= 1) { break; } else { throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
					}
					
					_cnt++;
				}
			}		// ( ... )+
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// HEXNUMBER: '#' (HEXCHAR)+ ; the text keeps the '#' (HexColorExpression takes "#rgb" and "#rrggbb").
		/// </summary>
		public void mHEXNUMBER(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = HEXNUMBER;
			
			match('#');
			{		// ( ... )+
				int _cnt=0;
				for (;;)
				{
					if ((tokenSet_2_.member(cached_LA1))) {
						mHEXCHAR(false);
					}
					else
					{
						// As with VARIABLE, the dispatch checks for a hexadecimal digit after '#'
						// before calling this rule, so the throw is not reached from nextToken.
						// Length is not checked: "#abcd" is one token.
						if (_cnt >= 1) { break; } else { throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
					}
					
					_cnt++;
				}
			}		// ( ... )+
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// HASH: a '#' that no hexadecimal digit follows.
		/// </summary>
		public void mHASH(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = HASH;
			
			// A '#' not followed by a hexadecimal digit becomes a one-character HASH.
			match('#');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// NUMBER: ('0'..'9')+ ('.' ('0'..'9')+)? | '.' ('0'..'9')+ ; a following unit such as px is an IDENT of its own.
		/// </summary>
		public void mNUMBER(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = NUMBER;
			
			// This branch takes the integer part when the number starts with a digit. For ".5" it
			// is skipped and the fraction branch below does all the work.
			if (((cached_LA1 >= '0' && cached_LA1 <= '9'))) {
				{		// ( ... )+
					int _cnt=0;
					for (;;)
					{
						if (((cached_LA1 >= '0' && cached_LA1 <= '9'))) {
							matchRange('0','9');
						}
						else
						{
							if (_cnt >= 1) { break; } else { throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
						}
						
						_cnt++;
					}
				}		// ( ... )+
			}
			// A '.' belongs to the number only when a digit follows it, so "12.px" is not one number.
			if ((cached_LA1=='.') && ((cached_LA2 >= '0' && cached_LA2 <= '9'))) {
				// For "12.5" the integer part has taken "12". Here the '.' and the digits "5"
				// follow, and the text becomes "12.5".
				match('.');
				{		// ( ... )+
					int _cnt=0;
					for (;;)
					{
						if (((cached_LA1 >= '0' && cached_LA1 <= '9'))) {
							matchRange('0','9');
						}
						else
						{
							if (_cnt >= 1) { break; } else { throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
						}
						
						_cnt++;
					}
				}		// ( ... )+
			}
			else if ((_begin == text.Length)) {
				throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
			}
			
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// STRING: '"' (~('"'|'\\'|'\n'|'\r') | '\\' .)* '"' ; the text keeps the quotes, which StringExpression trims.
		/// A string does not run over a line end.
		/// </summary>
		public void mSTRING(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = STRING;
			
			match('\"');
			{		// ( ... )*
				for (;;)
				{
					// Characters outside tokenSet_3_ and other than a backslash end the loop. The
					// closing match below then decides whether that character is a valid end.
					if ((tokenSet_3_.member(cached_LA1))) {
						match(tokenSet_3_);
					}
					else if ((cached_LA1=='\\')) {
						// An escape keeps the backslash and takes the next character whatever it is.
						match('\\');
						// Any character is taken after a backslash, the quote included, so \" does
						// not end the string. A backslash at the very end of the input throws.
						matchNot(EOF_CHAR);
					}
					else
					{
						break;
					}
					
				}
			}		// ( ... )*
			// Throws unless the loop stopped on a quote. So a string that meets a line end or the
			// end of the input fails here.
			match('\"');
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// COMMENT: "/*" (.)* "*/" ; skipped.
		/// </summary>
		public void mCOMMENT(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = COMMENT;
			
			// Unlike STRING, a comment may span lines. The line count is kept up to date while it
			// is read.
			match("/*");
			{		// ( ... )*
				for (;;)
				{
					if ((cached_LA1=='*') && (cached_LA2=='/')) {
						break;
					}
					else if ((cached_LA1=='\n')) {
						match('\n');
						newline();
					}
					else if ((cached_LA1=='\r')) {
						match('\r');
						// "\r\n" counts as one line end, counted on its '\n', and a lone '\r'
						// counts by itself.
						if ((cached_LA1!='\n')) {
							newline();
						}
					}
					else if ((cached_LA1!=EOF_CHAR)) {
						matchNot(EOF_CHAR);
					}
					else
					{
						break;
					}
					
				}
			}		// ( ... )*
			// An unclosed comment fails here, at the end of the input.
			match("*/");
			// SKIP is set after the comment has been matched, so no token is built and nextToken
			// moves on.
			_ttype = Token.SKIP;
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// WHITESPACE: (' '|'\t'|'\f'|'\r'|'\n')+ ; skipped, or the start of a WSIDENT, WSDOT, WSSTAR or WSCOLON.
		/// </summary>
		public void mWHITESPACE(bool _createToken) 		{
			int _ttype; IToken _token=null; int _begin=text.Length;
			_ttype = WHITESPACE;
			
			{		// ( ... )+
				int _cnt=0;
				for (;;)
				{
					switch ( cached_LA1 )
					{
					case ' ':  case '\t':  case '\f':
					{
						// Matching cached_LA1 itself accepts whichever of the three blank
						// characters is next.
						match(cached_LA1);
						break;
					}
					case '\n':
					{
						match('\n');
						newline();
						break;
					}
					case '\r':
					{
						match('\r');
						// "\r\n" counts as one line end, on its '\n'.
						if ((cached_LA1!='\n')) {
							newline();
						}
						break;
					}
					default:
					{
						// goto is needed because break would leave only the switch. At least one
						// character is required, and the dispatch calls this rule only on a
						// whitespace character.
						if (_cnt >= 1) { goto _loop_end; } else { throw new NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
					}
					}
					_cnt++;
				}
_loop_end:
				;
			}		// ( ... )+
			// Whitespace joins the token that follows it when the parser must know it was there:
			// before a name, '.', '*' or ':' it makes WSIDENT, WSDOT, WSSTAR or WSCOLON (for
			// descendant selectors); before anything else it is skipped.
			if ((tokenSet_0_.member(cached_LA1))) {
				// mIDENT with false adds the name to this token's text. The WSIDENT text therefore
				// begins with the whitespace: "  b" gives the text "  b".
				mIDENT(false);
				_ttype = WSIDENT;
			}
			else if ((cached_LA1=='.') && !((cached_LA2 >= '0' && cached_LA2 <= '9'))) {
				// A '.' with a digit after it is left for NUMBER, so " .5" skips the space and
				// then reads NUMBER ".5".
				match('.');
				_ttype = WSDOT;
			}
			else if ((cached_LA1=='*')) {
				match('*');
				_ttype = WSSTAR;
			}
			else if ((cached_LA1==':')) {
				match(':');
				_ttype = WSCOLON;
			}
			else {
				// Whitespace before anything else is dropped. For example, the space in "a ,b"
				// yields no token.
				_ttype = Token.SKIP;
			}
			if (_createToken && (null == _token) && (_ttype != Token.SKIP)) {
				_token = makeToken(_ttype);
				// The text runs from the first whitespace character to the end of the joined name
				// or symbol.
				_token.setText(text.ToString(_begin, text.Length-_begin));
			}
			returnToken_ = _token;
		}
		
		/// <summary>
		/// NMSTART: the characters that start a name (letters, '_' and every character past ASCII).
		/// </summary>
		private static long[] mk_tokenSet_0_()
		{
			// The array holds 1024 words of 64 bits, one bit per character code, which covers
			// every UTF-16 code unit. The middle words are filled in a loop rather than written
			// out.
			long[] data = new long[1024];
			data[0]=0L;
			data[1]=576460745995190270L;
			for (int i = 2; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			return data;
		}
		/// <summary>
		/// Each set is built once, when the type is first used, and is shared by all lexer
		/// instances. The dispatch and match(BitSet) read it and never change it.
		/// </summary>
		public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
		/// <summary>
		/// NMCHAR: the characters of a name after its first (NMSTART, digits and '-').
		/// </summary>
		private static long[] mk_tokenSet_1_()
		{
			long[] data = new long[1024];
			data[0]=287984085547089920L;
			data[1]=576460745995190270L;
			for (int i = 2; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			return data;
		}
		public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
		/// <summary>
		/// HEXCHAR: the hexadecimal digits.
		/// </summary>
		private static long[] mk_tokenSet_2_()
		{
			long[] data = new long[1024];
			data[0]=287948901175001088L;
			data[1]=541165879422L;
			// Unlike the other sets, this loop clears every higher word, including the last one.
			for (int i = 2; i<=1023; i++) { data[i]=0L; }
			return data;
		}
		public static readonly BitSet tokenSet_2_ = new BitSet(mk_tokenSet_2_());
		/// <summary>
		/// The characters a string holds as they are: all but the quote, the backslash and line ends.
		/// </summary>
		private static long[] mk_tokenSet_3_()
		{
			long[] data = new long[1024];
			data[0]=-17179878401L;
			data[1]=-268435457L;
			for (int i = 2; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			return data;
		}
		/// <summary>
		/// mSTRING uses this set both to test for and to match the characters a string holds as
		/// they are.
		/// </summary>
		public static readonly BitSet tokenSet_3_ = new BitSet(mk_tokenSet_3_());

		
	}
}
