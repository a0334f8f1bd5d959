/*
 * Splits SQL-like expression text into ANTLR tokens. nextToken looks at one to three characters of
 * lookahead and picks a rule method such as mNumber or mStringLiteral. That rule consumes
 * characters into the shared text buffer and leaves its token, or null, in returnToken_.
 * Whitespace and newline rules produce no token, so nextToken loops until a rule yields one or
 * input ends. Identifiers are checked against a static, case-insensitive keyword table that
 * initialize attaches to every instance, which turns words such as SELECT into their keyword type.
 * Each rule raises _nestingDepth on entry and lowers it when it finishes, and throws
 * ExpressionTooDeepException once MaxNestingDepth is exceeded.
 */
using System;
using antlr.collections.impl;
using Token = antlr.Token;
using TokenStream = antlr.TokenStream;
using TokenStreamException = antlr.TokenStreamException;
using TokenStreamIOException = antlr.TokenStreamIOException;
using TokenStreamRecognitionException = antlr.TokenStreamRecognitionException;
using CharStreamException = antlr.CharStreamException;
using CharStreamIOException = antlr.CharStreamIOException;
using ANTLRException = antlr.ANTLRException;
using CaseInsensitiveHashCodeProvider = System.Collections.CaseInsensitiveHashCodeProvider;
using StringComparer = System.StringComparer;
using CultureInfo = System.Globalization.CultureInfo;
using System.IO;
using System.Collections;
using BitSet = antlr.collections.impl.BitSet;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Exceptions;

namespace Elteno.Dxp.Data.Expressions.Parser
{
	
	/// <summary>
	/// The class is a character scanner and a token stream in one. The CharScanner base supplies
	/// lookahead, match and the text buffer, and nextToken fulfils the TokenStream side by
	/// returning one token per call.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SqlLexer : antlr.CharScanner, TokenStream
	{
		/// <summary>
		/// Count of rule methods currently running. Nested calls such as mNumber into mDigit, or
		/// mNumber into mExponent into mDigit, add one level each, and every entry compares the
		/// count against MaxNestingDepth.
		/// </summary>
		private int _nestingDepth = 0;
		/// <summary>
		/// These numbers are the token types carried in IToken.Type. The keyword entries in
		/// staticLiterals map to the same values, for example "select" to 36 (SELECT).
		/// </summary>
		public const int EOF = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
		/// <summary>
		/// Types 4 through 76 are keyword types. Each has an entry in staticLiterals, and a keyword
		/// type reaches the caller only through testLiteralsTable, when an identifier's full text
		/// matches the entry.
		/// </summary>
		public const int ASC = 4;
		public const int AND = 5;
		public const int AS = 6;
		public const int BY = 7;
		public const int CASE = 8;
		public const int CAST = 9;
		public const int CREATE = 10;
		public const int DISTINCT = 11;
		public const int DESC = 12;
		public const int ELSE = 13;
		public const int END = 14;
		public const int ERROR = 15;
		public const int FALSE = 16;
		public const int FOR = 17;
		public const int FROM = 18;
		public const int FULL = 19;
		public const int GROUP = 20;
		public const int IF = 21;
		public const int IN = 22;
		public const int INNER = 23;
		public const int IS = 24;
		public const int JOIN = 25;
		public const int LEFT = 26;
		public const int NOT = 27;
		public const int NOTAGGREGATED = 28;
		public const int NULL = 29;
		public const int ON = 30;
		public const int OR = 31;
		public const int ORDER = 32;
		public const int OUTER = 33;
		public const int OVER = 34;
		public const int RIGHT = 35;
		public const int SELECT = 36;
		public const int SELECTION = 37;
		public const int THEN = 38;
		public const int TRUE = 39;
		public const int UNPIVOT = 40;
		public const int VIEW = 41;
		public const int WHEN = 42;
		public const int WHERE = 43;
		public const int XOR = 44;
		public const int PIVOT = 45;
		public const int TABLE = 46;
		public const int LIKE = 47;
		public const int BETWEEN = 48;
		public const int CONSTRAINT = 49;
		/// <summary>
		/// DOT is the type for a lone '.' that mNumber produces when no digit follows. It is
		/// separate from DOTTED (71), which is the type the word "dot" maps to.
		/// </summary>
		public const int FOREIGN = 50;
		public const int EXCEPT = 51;
		public const int NATURAL = 52;
		public const int HAVING = 53;
		public const int KEY = 54;
		public const int LEADING = 55;
		public const int LIMIT = 56;
		public const int WHILE = 57;
		public const int SET = 58;
		public const int TO = 59;
		public const int UNIONALL = 60;
		public const int UNION = 61;
		public const int INLINETABLE = 62;
		public const int UNIQUE = 63;
		public const int WITH = 64;
		public const int WITHOUT = 65;
		public const int HIERARCHY = 66;
		public const int LEVEL = 67;
		public const int NESTED = 68;
		public const int NEST = 69;
		public const int CROSS = 70;
		public const int DOTTED = 71;
		public const int DERIVED = 72;
		public const int CACHED = 73;
		public const int TOP = 74;
		public const int SINGLE = 75;
		public const int MATCH = 76;
		public const int DOT = 77;
		public const int COMMA = 78;
		public const int ASSIGNEQUAL = 79;
		public const int NOTEQUAL1 = 80;
		public const int NOTEQUAL2 = 81;
		public const int NULLEQUAL = 82;
		public const int LESSTHANOREQUALTO = 83;
		public const int LESSTHAN = 84;
		public const int GREATERTHANOREQUALTO = 85;
		public const int RXEQUAL = 86;
		public const int GREATERTHAN = 87;
		public const int HASH = 88;
		public const int POW = 89;
		public const int NAMESPACE = 90;
		public const int LPAREN = 91;
		public const int RPAREN = 92;
		public const int LANGULARBRACKET = 93;
		public const int RANGULARBRACKET = 94;
		public const int DIVIDE = 95;
		public const int PLUS = 96;
		public const int MINUS = 97;
		public const int STAR = 98;
		public const int MOD = 99;
		public const int CONCAT = 100;
		/// <summary>
		/// The types from here to 116 are named after lexer rules. Whitespace and NewLine never
		/// reach the caller because those rules switch to SKIP, and Letter, Digit and Exponent are
		/// called only as pieces of larger tokens.
		/// </summary>
		public const int CommentSlash = 101;
		public const int Whitespace = 102;
		public const int NewLine = 103;
		public const int Letter = 104;
		public const int Digit = 105;
		/// <summary>
		/// mNumber assigns Integer, Real, Float, Decimal, Long and HexLiteral by the literal's
		/// shape and suffix. Number is only the starting value, and every successful path through
		/// mNumber overwrites it.
		/// </summary>
		public const int Integer = 106;
		public const int Real = 107;
		public const int Float = 108;
		public const int Decimal = 109;
		public const int Long = 110;
		public const int Exponent = 111;
		public const int Number = 112;
		public const int NonQuotedIdentifier = 113;
		public const int QuotedIdentifier = 114;
		public const int StringLiteral = 115;
		public const int HexLiteral = 116;
		public const int BIOP = 117;
		public const int COMP = 118;
		public const int ISNULL = 119;
		public const int ISERROR = 120;
		public const int INEXPR = 121;
		public const int FUNCTION = 122;
		public const int SIMPLECASE = 123;
		public const int SEARCHEDCASE = 124;

		/// <summary>
		/// Keyword table built once in the static constructor and shared by every instance through
		/// initialize. Keys compare case-insensitively, so "Select", "SELECT" and "select" all find
		/// the same entry.
		/// </summary>
		private static readonly Hashtable staticLiterals;

		// Maximum nesting depth.
		public int MaxNestingDepth = 2147483647;
	
		/// <summary>
		/// Reads bytes through an ANTLR ByteBuffer. Every constructor funnels into the shared-state
		/// overload, so initialize runs whichever one the caller uses.
		/// </summary>
		public SqlLexer(Stream ins) : this(new antlr.ByteBuffer(ins))
		{
		}
		
		/// <summary>
		/// Reads characters from a TextReader through an ANTLR CharBuffer.
		/// </summary>
		public SqlLexer(TextReader r) : this(new antlr.CharBuffer(r))
		{
		}
		
		public SqlLexer(antlr.InputBuffer ib) : this(new antlr.LexerSharedInputState(ib))
		{
		}
		
		/// <summary>
		/// The base constructor sets up lookahead over the shared input state. initialize must
		/// follow it so that case-insensitive matching and the keyword table are in place before
		/// the first nextToken call.
		/// </summary>
		public SqlLexer(antlr.LexerSharedInputState state) : base(state)
		{
			initialize();
		}
		
		/// <summary>
		/// Builds the bit words behind tokenSet_0_. Each long holds 64 membership bits, so word i
		/// covers character codes 64*i through 64*i+63, and the trailing loop zeroes the remaining
		/// words.
		/// </summary>
		private static long[] mk_tokenSet_0_()
		{
			long[] data = new long[3072];
			data[0]=0L;
			data[1]=576460745860972544L;
			for (int i = 2; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			for (int i = 1024; i<=3071; i++) { data[i]=0L; }
			return data;
		}
		/// <summary>
		/// Set of characters that lets an unquoted identifier start in nextToken's fallback branch
		/// and continue in mNonQuotedIdentifier's loop. nextToken tests it only after the
		/// punctuation, digit, quote and bracket cases have been ruled out.
		/// </summary>
		public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
		
		/// <summary>
		/// Word data for tokenSet_1_, laid out the same way as tokenSet_0_.
		/// </summary>
		private static long[] mk_tokenSet_1_()
		{
			long[] data = new long[2048];
			data[0]=-1025L;
			for (int i = 1; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		/// <summary>
		/// Characters accepted inside a // comment. mCommentSlash consumes members one at a time
		/// and stops at the first non-member.
		/// </summary>
		public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
		
		/// <summary>
		/// Word data for tokenSet_2_, laid out the same way as the other sets.
		/// </summary>
		private static long[] mk_tokenSet_2_()
		{
			long[] data = new long[2048];
			data[0]=-1025L;
			data[1]=-536870913L;
			for (int i = 2; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		/// <summary>
		/// Characters accepted as they are inside a [bracketed] identifier. Newline is handled by
		/// its own branch so that the line counter advances.
		/// </summary>
		public static readonly BitSet tokenSet_2_ = new BitSet(mk_tokenSet_2_());
		
		private static long[] mk_tokenSet_3_()
		{
			long[] data = new long[2048];
			data[0]=-549755814913L;
			for (int i = 1; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		/// <summary>
		/// Characters accepted inside a single-quoted string. The loop ends at the first
		/// non-member, and the match that follows requires that character to be the closing quote.
		/// </summary>
		public static readonly BitSet tokenSet_3_ = new BitSet(mk_tokenSet_3_());
		
		private static long[] mk_tokenSet_4_()
		{
			long[] data = new long[2048];
			data[0]=-17179870209L;
			for (int i = 1; i<=1022; i++) { data[i]=-1L; }
			data[1023]=9223372036854775807L;
			for (int i = 1024; i<=2047; i++) { data[i]=0L; }
			return data;
		}
		/// <summary>
		/// The double-quoted counterpart of tokenSet_3_, used the same way by mStringLiteral's '"'
		/// branch.
		/// </summary>
		public static readonly BitSet tokenSet_4_ = new BitSet(mk_tokenSet_4_());
		
		/// <summary>
		/// Runs once before the type is first used and fills the table that initialize hands to
		/// every instance. The invariant-culture case-insensitive hash provider and comparer must
		/// agree, or a word typed in different case would hash to a different bucket and miss its
		/// entry.
		/// </summary>
		static SqlLexer()
		{
			staticLiterals = new Hashtable(100, 0.400000f, new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture), StringComparer.InvariantCultureIgnoreCase);
			// Values equal the token constants above: "unionall" gives 60 (UNIONALL) and "union"
			// gives 61 (UNION). Lookup uses the whole word, so "unionall" is one token, while
			// "union all" gives UNION followed by an identifier "all".
			staticLiterals.Add("unionall", 60);
			staticLiterals.Add("cached", 73);
			staticLiterals.Add("between", 48);
			staticLiterals.Add("pivot", 45);
			staticLiterals.Add("case", 8);
			staticLiterals.Add("while", 57);
			// "dot" maps to DOTTED (71), not to DOT (77), which is the type for the '.' character.
			staticLiterals.Add("dot", 71);
			staticLiterals.Add("end", 14);
			staticLiterals.Add("without", 65);
			staticLiterals.Add("view", 41);
			staticLiterals.Add("limit", 56);
			staticLiterals.Add("distinct", 11);
			staticLiterals.Add("where", 43);
			staticLiterals.Add("match", 76);
			staticLiterals.Add("then", 38);
			staticLiterals.Add("select", 36);
			staticLiterals.Add("to", 59);
			staticLiterals.Add("selection", 37);
			staticLiterals.Add("and", 5);
			staticLiterals.Add("outer", 33);
			staticLiterals.Add("not", 27);
			staticLiterals.Add("constraint", 49);
			staticLiterals.Add("key", 54);
			staticLiterals.Add("from", 18);
			staticLiterals.Add("null", 29);
			staticLiterals.Add("over", 34);
			staticLiterals.Add("like", 47);
			staticLiterals.Add("natural", 52);
			staticLiterals.Add("when", 42);
			staticLiterals.Add("inner", 23);
			staticLiterals.Add("leading", 55);
			staticLiterals.Add("hierarchy", 66);
			staticLiterals.Add("with", 64);
			staticLiterals.Add("set", 58);
			staticLiterals.Add("foreign", 50);
			staticLiterals.Add("join", 25);
			staticLiterals.Add("is", 24);
			staticLiterals.Add("or", 31);
			staticLiterals.Add("create", 10);
			staticLiterals.Add("notaggregated", 28);
			staticLiterals.Add("if", 21);
			staticLiterals.Add("full", 19);
			staticLiterals.Add("as", 6);
			staticLiterals.Add("xor", 44);
			staticLiterals.Add("by", 7);
			staticLiterals.Add("unpivot", 40);
			staticLiterals.Add("union", 61);
			staticLiterals.Add("nest", 69);
			staticLiterals.Add("order", 32);
			staticLiterals.Add("derived", 72);
			staticLiterals.Add("for", 17);
			staticLiterals.Add("cross", 70);
			staticLiterals.Add("single", 75);
			staticLiterals.Add("false", 16);
			staticLiterals.Add("table", 46);
			staticLiterals.Add("asc", 4);
			// This key is written in upper case but is matched case-insensitively like the rest,
			// so "except" and "Except" also give 51.
			staticLiterals.Add("EXCEPT", 51);
			staticLiterals.Add("left", 26);
			staticLiterals.Add("desc", 12);
			staticLiterals.Add("inlinetable", 62);
			staticLiterals.Add("on", 30);
			staticLiterals.Add("cast", 9);
			staticLiterals.Add("nested", 68);
			staticLiterals.Add("top", 74);
			staticLiterals.Add("else", 13);
			staticLiterals.Add("right", 35);
			staticLiterals.Add("level", 67);
			staticLiterals.Add("in", 22);
			staticLiterals.Add("true", 39);
			staticLiterals.Add("group", 20);
			staticLiterals.Add("having", 53);
			staticLiterals.Add("unique", 63);
			staticLiterals.Add("error", 15);
		}
		
		/// <summary>
		/// Turns off case sensitivity for both character matching and literal lookup. With it off,
		/// the scanner lowers lookahead before the rules see it. That is why the rules test only
		/// 'a'..'z' and the 'x' of "0x", yet upper-case input is still accepted, and token text
		/// keeps the characters as they were read.
		/// </summary>
		private void initialize()
		{
			caseSensitiveLiterals = false;
			setCaseSensitive(false);
			// Assigns the shared static table by reference, so every lexer instance looks words up
			// in the same keyword set.
			literals = staticLiterals;
		}

		/// <summary>
		/// Returns the next token in the stream.
		/// </summary>
		public override antlr.IToken nextToken()
		{
			// Each pass of the loop tries to read one token. A rule that leaves returnToken_ null,
			// as whitespace and newline do, sends the loop round again from the next character.
			int _ttype;
			antlr.IToken _returnToken = null;
			for (;;)
			{
				_ttype = antlr.Token.INVALID_TYPE;
				// Clears the text buffer so that a token's text starts at its own first character
				// and skipped whitespace never leaks into it.
				resetText();
				try     // for char stream error handling
				{
					try     // for lexical error handling
					{
						// One character of lookahead picks most rules directly. Characters that
						// need a second or third look ('<', '>', '/') or a set test fall through
						// to the default branch.
						switch ( cached_LA1 )
						{
						
						case ',':  
						{
							// The rule consumes ',' and leaves a COMMA token in returnToken_.
							// Every case below repeats this call, the null check and the copy into
							// _returnToken.
							mCOMMA(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							// The type is read back and stored again unchanged, and then the token
							// is copied into _returnToken, which the method returns after the
							// switch.
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '=':  
						{
							mASSIGNEQUAL(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// '!' is valid only as the start of "!=". A lone '!' makes match inside
						// mNOTEQUAL2 throw, and that error surfaces as a
						// TokenStreamRecognitionException.
						case '!':  
						{
							mNOTEQUAL2(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// '~' must likewise be followed by '='.
						case '~':  
						{
							mRXEQUAL(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '#':  
						{
							mHASH(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '^':  
						{
							mPOW(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// ':' must be doubled: a single colon fails inside mNAMESPACE.
						case ':':  
						{
							mNAMESPACE(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '(':  
						{
							mLPAREN(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case ')':  
						{
							mRPAREN(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '{':  
						{
							mLANGULARBRACKET(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '}':  
						{
							mRANGULARBRACKET(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '+':  
						{
							mPLUS(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '-':  
						{
							mMINUS(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '*':  
						{
							mSTAR(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '%':  
						{
							mMOD(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						case '&':  
						{
							mCONCAT(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// Each whitespace character is skipped on its own, so three spaces mean
						// three trips round the loop and none of them returns a token.
						case '\t': case '\x000D': case ' ':
						{
							mWhitespace(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// Newline goes through its own rule so that the line counter advances and
						// later error positions stay correct.
						case '\n':
						{
							mNewLine(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// A leading '.' also goes to mNumber, which returns DOT when no digit
						// follows. So ".5" is a number, while "a.b" gives DOT between two
						// identifiers.
						case '.': case '0': case '1': case '2':
						case '3': case '4': case '5': case '6':
						case '7': case '8': case '9':
						{
							mNumber(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// '[' starts a bracketed identifier. Unquoted identifiers are reached only
						// through the set test in the default branch.
						case '[':
						{
							mQuotedIdentifier(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						// Both quote kinds share one rule, which keeps them apart by the opening
						// character.
						case '"': case '\'':
						{
							mStringLiteral(true);
							if ((null == returnToken_))
								continue; // found SKIP token
							_ttype = returnToken_.Type;
							returnToken_.Type = _ttype;
							_returnToken = returnToken_;
							break;
						}
						default:
							// Longest operator first: "<=>" checks three characters before "<>"
							// and "<=" are tried, and those are tried before a bare '<'. For "<=5"
							// this first test fails on LA(3), so "<=" wins.
							if ((cached_LA1 == '<') && (cached_LA2 == '=') && (LA(3) == '>'))
							{
								mNULLEQUAL(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '<') && (cached_LA2 == '>'))
							{
								mNOTEQUAL1(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '<') && (cached_LA2 == '='))
							{
								mLESSTHANOREQUALTO(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '>') && (cached_LA2 == '='))
							{
								mGREATERTHANOREQUALTO(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '/') && (cached_LA2 == '/'))
							{
								// "//" starts a comment. This rule does not switch to SKIP, so the
								// comment is handed back to the caller as a CommentSlash token.
								mCommentSlash(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '<'))
							{
								// This branch is reached only when '<' is not followed by '=' or
								// '>', so it yields a plain less-than token.
								mLESSTHAN(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '>'))
							{
								mGREATERTHAN(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == '/'))
							{
								// This branch is reached only when the next character is not '/',
								// so a single '/' is division.
								mDIVIDE(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((tokenSet_0_.member(cached_LA1)))
							{
								// The character can start an identifier or a keyword, and
								// mNonQuotedIdentifier decides which by looking the text up in the
								// literals table.
								mNonQuotedIdentifier(true);
								if ((null == returnToken_))
									continue; // found SKIP token
								_ttype = returnToken_.Type;
								returnToken_.Type = _ttype;
								_returnToken = returnToken_;
							}
							else if ((cached_LA1 == EOF_CHAR))
							{
								// At end of input uponEOF runs first, and then a token of EOF_TYPE
								// is built and returned.
								uponEOF(); returnToken_ = makeToken(Token.EOF_TYPE);
								_returnToken = returnToken_;
							}
							else
							{
								// A character that no rule can start with ends lexing here with
								// its file, line and column, and the catch below wraps the error
								// for the caller.
								throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
							}
							break;
						}
						return _returnToken;
					}
					catch (antlr.RecognitionException e) {
						// Lexical errors leave as TokenStreamRecognitionException, so callers of
						// the token stream see only token-stream exception types.
						throw new TokenStreamRecognitionException(e);
					}
				}
				catch (CharStreamException cse) {
					// A failure to read input keeps its underlying IO exception, while other
					// character-stream errors keep only their message.
					if (cse is CharStreamIOException) {
						throw new TokenStreamIOException(((CharStreamIOException)cse).io);
					}
					else {
						throw new TokenStreamException(cse.Message);
					}
				}
			}
		}
		
	/// <summary>
	/// Stamps the DOT type without consuming input. The '.' punctuation that reaches nextToken is
	/// typed DOT inside mNumber instead.
	/// </summary>
	protected void mDOT(bool _createToken) {
		// Every rule opens with this guard. With MaxNestingDepth left at int.MaxValue (2147483647)
		// it cannot fire, so it matters only when a caller lowers the limit.
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		// _begin marks where this rule's characters start in text, so the token text is the slice
		// added since entry. Sub-rules called with false add to the same buffer without building
		// tokens of their own.
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = DOT;
		// A token is built only when the caller asked for one and the type is not SKIP. Otherwise
		// returnToken_ is left null, and nextToken treats that as a skip.
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes the single ',' that nextToken has already seen in lookahead.
	/// </summary>
	public void mCOMMA(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = COMMA;
		match(',');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	public void mASSIGNEQUAL(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = ASSIGNEQUAL;
		match('=');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches the two characters "&lt;&gt;". nextToken calls this rule only after "&lt;=&gt;" has
	/// been ruled out.
	/// </summary>
	public void mNOTEQUAL1(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NOTEQUAL1;
		match("<>");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches "!=" and types it NOTEQUAL2, a type distinct from NOTEQUAL1, which "&lt;&gt;"
	/// produces.
	/// </summary>
	public void mNOTEQUAL2(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NOTEQUAL2;
		match("!=");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches the three characters "&lt;=&gt;" as a single token.
	/// </summary>
	public void mNULLEQUAL(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NULLEQUAL;
		match("<=>");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches "&lt;=". nextToken tries it only once "&lt;&gt;" and "&lt;=&gt;" have failed.
	/// </summary>
	public void mLESSTHANOREQUALTO(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = LESSTHANOREQUALTO;
		match("<=");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches one '&lt;'. It is the last '&lt;' alternative nextToken tries.
	/// </summary>
	public void mLESSTHAN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = LESSTHAN;
		match("<");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches "&gt;=". nextToken tries it before a bare '&gt;'.
	/// </summary>
	public void mGREATERTHANOREQUALTO(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = GREATERTHANOREQUALTO;
		match(">=");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches "~=". The '~' case in nextToken leads only here, so '~' followed by anything other
	/// than '=' fails.
	/// </summary>
	public void mRXEQUAL(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = RXEQUAL;
		match("~=");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches one '&gt;'. nextToken calls it only when '=' does not follow.
	/// </summary>
	public void mGREATERTHAN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = GREATERTHAN;
		match(">");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '#'.
	/// </summary>
	public void mHASH(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = HASH;
		match('#');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '^' and types it POW.
	/// </summary>
	public void mPOW(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = POW;
		match('^');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches "::" as one token. nextToken sends every ':' here.
	/// </summary>
	public void mNAMESPACE(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NAMESPACE;
		match("::");
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '(' on its own, with no pairing or depth tracking of parentheses.
	/// </summary>
	public void mLPAREN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = LPAREN;
		match('(');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	public void mRPAREN(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = RPAREN;
		match(')');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Braces produce these types: '{' gives LANGULARBRACKET and '}' gives RANGULARBRACKET, rather
	/// than '&lt;' and '&gt;'.
	/// </summary>
	public void mLANGULARBRACKET(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = LANGULARBRACKET;
		match('{');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	public void mRANGULARBRACKET(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = RANGULARBRACKET;
		match('}');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches a single '/'. nextToken reaches it only when "//" has been ruled out.
	/// </summary>
	public void mDIVIDE(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = DIVIDE;
		match('/');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches a single '+'. A sign in front of a number is a separate PLUS token, not part of the
	/// literal.
	/// </summary>
	public void mPLUS(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = PLUS;
		match('+');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches a single '-'. Like '+', it stays a separate token ahead of a number, so "-5" gives
	/// MINUS then Integer "5".
	/// </summary>
	public void mMINUS(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = MINUS;
		match('-');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '*' and types it STAR.
	/// </summary>
	public void mSTAR(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = STAR;
		match('*');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '%' and types it MOD.
	/// </summary>
	public void mMOD(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = MOD;
		match('%');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Matches '&amp;' and types it CONCAT.
	/// </summary>
	public void mCONCAT(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = CONCAT;
		match('&');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes "//" and the rest of the line. The loop stops at the first character outside
	/// tokenSet_1_, and a newline there is left in the input for mNewLine to count. For example,
	/// "// total" followed by a newline and then x gives a CommentSlash token with text "// total",
	/// then a skipped newline, then identifier x.
	/// </summary>
	public void mCommentSlash(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = CommentSlash;
		match("//");
		{
		for (;;)
		{
			if ((tokenSet_1_.member(cached_LA1)))
			{
				// matchNot('\n') consumes the character that was already tested, and it would
				// throw if that character were a newline.
				matchNot('\n');
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes exactly one tab, carriage return or space and then switches the type to SKIP, so no
	/// token is built.
	/// </summary>
	public void mWhitespace(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Whitespace;
		{
		switch ( cached_LA1 )
		{
		case '\t':
		{
			match('\t');
			break;
		}
		case '\x000D':
		{
			match('\x000D');
			break;
		}
		case ' ':
		{
			match(' ');
			break;
		}
		default:
		{
			throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
		}
		}
		}
		 // Setting SKIP after matching keeps the characters consumed while suppressing the token,
		 // so returnToken_ ends up null.
		 _ttype = antlr.Token.SKIP;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes one '\n' and calls newline() to raise the line number used in error positions. A
	/// '\r' before it is consumed separately as whitespace, so "\r\n" still counts as one line.
	/// </summary>
	public void mNewLine(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NewLine;
		match('\n');
		 newline(); 
		 _ttype = antlr.Token.SKIP; 
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes one identifier character: a letter in 'a'..'z' (upper case arrives lowered), '_',
	/// or any code from U+0080 to U+FFFE. mNonQuotedIdentifier calls it with false, so its
	/// character joins the identifier's text.
	/// </summary>
	protected void mLetter(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Letter;
		switch ( cached_LA1 )
		{
		case 'a': case 'b': case 'c': case 'd':
		case 'e': case 'f': case 'g': case 'h':
		case 'i': case 'j': case 'k': case 'l':
		case 'm': case 'n': case 'o': case 'p':
		case 'q': case 'r': case 's': case 't':
		case 'u': case 'v': case 'w': case 'x':
		case 'y': case 'z':
		{
			matchRange('a','z');
			break;
		}
		case '_':
		{
			match('_');
			break;
		}
		default:
			if ((cached_LA1 >= '\u0080' && cached_LA1 <= '\ufffe'))
			{
				matchRange('\u0080', '\ufffe');
			}
			else
			{
				throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
			}
			break;
		}
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes a single character in '0'..'9'. The numeric rules call it in loops to build runs of
	/// digits.
	/// </summary>
	protected void mDigit(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Digit;
		matchRange('0','9');
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes nothing and only stamps the Integer type. The Integer, Real, Float, Decimal and
	/// Long tokens that callers see get their type inside mNumber.
	/// </summary>
	protected void mInteger(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Integer;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	protected void mReal(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Real;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	protected void mFloat(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Float;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	protected void mDecimal(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Decimal;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	protected void mLong(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Long;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes 'e' (or 'E', lowered), an optional sign and then one or more digits. So "e+10",
	/// "e-3" and "e7" pass, while 'e' followed by a non-digit, as in "1e" then a space, throws
	/// NoViableAltForCharException.
	/// </summary>
	protected void mExponent(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Exponent;
		match('e');
		{
		switch ( cached_LA1 )
		{
		case '+':
		{
			match('+');
			{
			// _cnt151 counts the digits so the loop can tell an empty run, which is an error, from
			// the normal end of a run.
			int _cnt151=0;
			for (;;)
			{
				if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
				{
					mDigit(false);
				}
				else
				{
					if (_cnt151 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
				}
				
				_cnt151++;
			}
			}    // ( ... )+
			break;
		}
		case '-':
		{
			match('-');
			{
			int _cnt153=0;
			for (;;)
			{
				if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
				{
					mDigit(false);
				}
				else
				{
					if (_cnt153 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
				}
				
				_cnt153++;
			}
			}    // ( ... )+
			break;
		}
		// This is the unsigned case, where the digits follow 'e' directly.
		case '0': case '1': case '2': case '3':
		case '4': case '5': case '6': case '7':
		case '8': case '9':
		{
			{
			int _cnt155=0;
			for (;;)
			{
				if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
				{
					mDigit(false);
				}
				else
				{
					if (_cnt155 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
				}
				
				_cnt155++;
			}
			}    // ( ... )+
			break;
		}
		default:
		{
			throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
		}
		}
		}
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Reads every numeric literal and the lone '.' token, and chooses the type from the literal's
	/// shape. "0x1F" gives HexLiteral, "42" gives Integer, and "42l", "42m", "42f" give Long,
	/// Decimal and Float. "3.5", "3." and "3e5" give Real, and a trailing 'f' or 'm' turns that
	/// into Float or Decimal. ".5" gives Real, and '.' with no digit after it gives DOT. The token
	/// text is the whole literal, suffix included.
	/// </summary>
	public void mNumber(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = Number;
		// This check comes before the plain-digit branch. Otherwise "0x1f" would be read as
		// Integer "0" followed by an identifier "x1f".
		if ((cached_LA1 == '0') && (cached_LA2 == 'x'))
		{
			{
			match("0x");
			{
			int _cnt166=0;
			for (;;)
			{
				// Only lowercase 'a'..'f' appear because lookahead is lowered, so upper-case hex
				// digits are still accepted. At least one hex digit is required: "0x" followed by
				// a space throws.
				if ((cached_LA1 >= 'a' && cached_LA1 <= 'f'))
				{
					matchRange('a','f');
				}
				else if ((cached_LA1 >= '0' && cached_LA1 <= '9'))
				{
					mDigit(false);
				}
				else
				{
					if (_cnt166 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
				}
				_cnt166++;
			}
			}    // ( ... )+
			}
			_ttype = HexLiteral;
		}
		else if ((cached_LA1 >= '0' && cached_LA1 <= '9'))
		{
			{
			int _cnt170=0;
			for (;;)
			{
				if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
				{
					mDigit(false);
				}
				else
				{
					if (_cnt170 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
				}
				
				_cnt170++;
			}
			}    // ( ... )+
			// Provisional type; the suffix switch below may change it.
			_ttype = Integer;
			{
			switch ( cached_LA1 )
			{
			case 'l':
			{
				match('l');
				_ttype = Long;
				break;
			}
			case 'm':
			{
				match('m');
				_ttype = Decimal;
				break;
			}
			case 'f':
			{
				match('f');
				_ttype = Float;
				break;
			}
			// A fraction or an exponent makes the literal Real. The fraction digits may be empty,
			// so "3." becomes Real with text "3.".
			case '.': case 'e':
			{
				{
				switch ( cached_LA1 )
				{
				case '.':
				{
					match('.');
					{
					for (;;)
					{
						if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
						{
							mDigit(false);
						}
						else
						{
							break;
						}
						
					}
					} // ( ... )*
					{
					// An exponent may follow the fraction, as in "1.5e-3".
					if ((cached_LA1 == 'e'))
					{
						mExponent(false);
					}
					else
					{
					}
					
					}
					break;
				}
				case 'e':
				{
					mExponent(false);
					break;
				}
				default:
				{
					throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
				}
				}
				}
				// An optional 'f' or 'm' then turns Real into Float or Decimal, so "2.5m" gives
				// Decimal. 'l' is not accepted after a fraction, so "2.5l" gives Real "2.5"
				// followed by identifier "l".
				_ttype = Real;
				{
				switch ( cached_LA1 )
				{
				case 'f':
				{
					match('f');
					_ttype = Float;
					break;
				}
				case 'm':
				{
					match('m');
					_ttype = Decimal;
					break;
				}
				default:
				{
				}
				break; }
				}
				break;
			}
			// With no suffix the literal stays Integer.
			default:
			{
			}
			break; }
			}
		}
		else if ((cached_LA1 == '.'))
		{
			// A leading '.' is DOT unless a digit follows. This is how '.' punctuation tokens get
			// produced, since nextToken routes every '.' here.
			match('.');
			_ttype = DOT;
			{
			if ((cached_LA1 >= '0' && cached_LA1 <= '9'))
			{
				{
				int _cnt177=0;
				for (;;)
				{
					if (((cached_LA1 >= '0' && cached_LA1 <= '9')))
					{
						mDigit(false);
					}
					else
					{
						if (_cnt177 >= 1) { break; } else { throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn()); }
					}
					
					_cnt177++;
				}
				}    // ( ... )+
				{
				if ((cached_LA1 == 'e'))
				{
					mExponent(false);
				}
				else
				{
				}
				
				}
				// ".25" gives Real, ".25f" gives Float and ".5e2" gives Real.
				_ttype = Real;
				{
				switch ( cached_LA1 )
				{
				case 'f':
				{
					match('f');
					_ttype = Float;
					break;
				}
				case 'm':
				{
					match('m');
					_ttype = Decimal;
					break;
				}
				default:
				{
				}
				break; }
				}
			}
			else
			{
			}
			
			}
		}
		else
		{
			throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
		}
		
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Reads a letter, '_' or a character in U+0080 through U+FFFE, then any run of tokenSet_0_
	/// members or digits. Digits may follow the first character but never start an identifier,
	/// because nextToken sends digits to mNumber.
	/// </summary>
	public void mNonQuotedIdentifier(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = NonQuotedIdentifier;
		switch ( cached_LA1 )
		{
		case 'a': case 'b': case 'c': case 'd':
		case 'e': case 'f': case 'g': case 'h':
		case 'i': case 'j': case 'k': case 'l':
		case 'm': case 'n': case 'o': case 'p':
		case 'q': case 'r': case 's': case 't':
		case 'u': case 'v': case 'w': case 'x':
		case 'y': case 'z':
		{
			matchRange('a','z');
			break;
		}
		case '_':
		{
			match('_');
			break;
		}
		default:
			if ((cached_LA1 >= '\u0080' && cached_LA1 <= '\ufffe'))
			{
				matchRange('\u0080', '\ufffe');
			}
			else
			{
				throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
			}
			break;
		}
		{
		for (;;)
		{
			if ((tokenSet_0_.member(cached_LA1)))
			{
				mLetter(false);
			}
			else if (((cached_LA1 >= '0' && cached_LA1 <= '9'))) {
				mDigit(false);
			} else {
				break;
			}
			
		}
		} // ( ... )*
		// Replaces the identifier type with a keyword type when the whole text is in the literals
		// table. "Where" gives WHERE (43), while "wherever" stays NonQuotedIdentifier.
		_ttype = testLiteralsTable(_ttype);
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Reads '[' ... ']', where "]]" inside stands for a literal bracket. "[a]]b]" is one token
	/// whose text, brackets and doubling included, is "[a]]b]". Newlines may appear inside and
	/// advance the line count.
	/// </summary>
	public void mQuotedIdentifier(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = QuotedIdentifier;
		match('[');
		{
		for (;;)
		{
			if ((tokenSet_2_.member(cached_LA1)))
			{
				match(tokenSet_2_);
			}
			else if ((cached_LA1 == '\n')) {
				match('\n');
				 newline(); 
			} else {
				break;
			}
			
		}
		} // ( ... )*
		// The first loop stops at the first character that is neither in tokenSet_2_ nor a
		// newline. That character must be ']', otherwise this match throws.
		match(']');
		{
		for (;;)
		{
			// Another ']' straight after a closing one marks an escaped bracket, so scanning
			// resumes up to the next ']'.
			if ((cached_LA1 == ']'))
			{
				match(']');
				{
				for (;;)
				{
					if ((tokenSet_2_.member(cached_LA1)))
					{
						match(tokenSet_2_);
					}
					else if ((cached_LA1 == '\n')) {
						match('\n');
						 newline(); 
					} else {
						break;
					}
					
				}
				} // ( ... )*
				match(']');
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Reads a string in double or single quotes. A doubled quote of the same kind continues the
	/// string, so 'it''s' is one StringLiteral whose text keeps the quotes and the doubling.
	/// Newlines inside the string advance the line count.
	/// </summary>
	public void mStringLiteral(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = StringLiteral;
		switch ( cached_LA1 )
		{
		case '\"':
		{
			match('\"');
			{
			for (;;)
			{
				if ((tokenSet_4_.member(cached_LA1)))
				{
					match(tokenSet_4_);
				}
				else if ((cached_LA1 == '\n')) {
					match('\n');
					 newline(); 
				} else {
					break;
				}
				
			}
			} // ( ... )*
			// After the closing quote, a quote that follows directly reopens the string, and any
			// other character ends the token.
			match('\"');
			{
			for (;;)
			{
				if ((cached_LA1 == '\"'))
				{
					match('\"');
					{
					for (;;)
					{
						if ((tokenSet_4_.member(cached_LA1)))
						{
							match(tokenSet_4_);
						}
						else if ((cached_LA1 == '\n')) {
							match('\n');
							 newline(); 
						} else {
							break;
						}
						
					}
					} // ( ... )*
					match('\"');
				}
				else
				{
					break;
				}
				
			}
			} // ( ... )*
			break;
		}
		case '\'':
		{
			match('\'');
			{
			for (;;)
			{
				if ((tokenSet_3_.member(cached_LA1)))
				{
					match(tokenSet_3_);
				}
				else if ((cached_LA1 == '\n')) {
					match('\n');
					 newline(); 
				} else {
					break;
				}
				
			}
			} // ( ... )*
			// The single-quoted branch follows the same rule: "''" inside continues the literal,
			// and the first unpaired quote ends it.
			match('\'');
			{
			for (;;)
			{
				if ((cached_LA1 == '\''))
				{
					match('\'');
					{
					for (;;)
					{
						if ((tokenSet_3_.member(cached_LA1)))
						{
							match(tokenSet_3_);
						}
						else if ((cached_LA1 == '\n')) {
							match('\n');
							 newline(); 
						} else {
							break;
						}
						
					}
					} // ( ... )*
					match('\'');
				}
				else
				{
					break;
				}
				
			}
			} // ( ... )*
			break;
		}
		default:
		{
			throw new antlr.NoViableAltForCharException(cached_LA1, getFilename(), getLine(), getColumn());
		}
		}
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	/// <summary>
	/// Consumes nothing and only stamps the HexLiteral type. Hex literals that callers see are
	/// typed inside mNumber when it reads "0x".
	/// </summary>
	protected void mHexLiteral(bool _createToken) {
		_nestingDepth++;
		if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
		int _ttype; antlr.IToken _token=null; int _begin=text.Length;
		_ttype = HexLiteral;
		if (_createToken && _token == null && _ttype != antlr.Token.SKIP) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
			_nestingDepth--;
		
	}
	
	
	}
}
