/*
 * Turns a token stream into a StyleSheet object model by recursive descent, using two tokens of
 * lookahead. styleSheet loops over statement, which either hands a selector group to ruleSets or
 * parses a variable assignment. Declarations then descend through expr, product and term to build
 * StyleExpression trees. Whitespace-prefixed token variants (WSIDENT, WSDOT, WSSTAR, WSCOLON) let
 * the selector rules tell a descendant step apart from a class or pseudo-class suffix on the same
 * simple selector. Every rule method increments the shared _nestingDepth on entry and decrements
 * it on normal return, so the counter tracks the current call chain and MaxNestingDepth caps how
 * deep any input can drive the recursion.
 */
using System;
using System.Collections.Generic;
using antlr;
using antlr.collections;
using antlr.debug;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	using TokenBuffer              = antlr.TokenBuffer;
	using TokenStreamException     = antlr.TokenStreamException;
	using TokenStreamIOException   = antlr.TokenStreamIOException;
	using ANTLRException           = antlr.ANTLRException;
	using LLkParser                = antlr.LLkParser;
	using Token                    = antlr.Token;
	using IToken                   = antlr.IToken;
	using TokenStream              = antlr.TokenStream;
	using RecognitionException     = antlr.RecognitionException;
	using NoViableAltException     = antlr.NoViableAltException;
	using MismatchedTokenException = antlr.MismatchedTokenException;
	using SemanticException        = antlr.SemanticException;
	using ParserSharedInputState   = antlr.ParserSharedInputState;
	using BitSet                   = antlr.collections.impl.BitSet;

    ///<summary>
    /// A parser for style sheets. The style sheet grammar is informally specified as below, where variable
    /// references are indicated with a $ prefix:
    ///
    /// 
    ///<css> :
    ///   (<variableDecl> | <ruleSet>)* EOF!
    /// ;
    /// 
    ///<variableDecl>: VARIABLE '=' <cssExpression> ';' ;
    /// 
    ///<ruleSet> : 
    ///   <selector> (',' <selector>)* 
    ///   '{'
    ///     (<property> ':' <cssExpression> (',' <cssExpression>)* ';')*
    ///   '}'
    /// ;
    /// 
    ///<selector>: 
    ///   [IDENT | STAR] ( '.' IDENT | ':' IDENT )*
    /// ;
    /// 
    ///<property>: IDENT ;
    /// 
    ///<cssExpression> : <product> ((PLUS|MINUS) <product>)* ;
    /// 
    ///<product> : <term> ((STAR|SLASH) <term>)* ;
    /// 
    ///<term> :
    ///    (PLUS|MINUS)? NUMBER IDENT? 
    ///  | STRING 
    ///  | LPAREN <cssExpression> RPAREN
    ///  | IDENT 
    ///  | IDENT LPAREN <cssExpression> (COMMA <cssExpression>)* RPAREN 
    ///  | HEXNUMBER 
    ///  | VARIABLE
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StyleSheetParser : antlr.LLkParser
	{
        /// <summary>
        /// Number of rule methods active on the current call path. Inside an expression, each
        /// nested parenthesis adds three to it (expr, product and term).
        /// </summary>
        private int _nestingDepth = 0;
        /// <summary>
        /// Checked right after each increment of _nestingDepth, and exceeding it throws
        /// ExpressionTooDeepException. With the default Int32.MaxValue the check can never fire, so
        /// a caller must lower it to get a real limit.
        /// </summary>
        public int MaxNestingDepth = Int32.MaxValue;

		/// <summary>
		/// Token type numbers shared with the lexer; each value is also the index of that token's
		/// name in tokenNames_.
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
		
		
		protected void initialize()
		{
			tokenNames = tokenNames_;
		}


		protected StyleSheetParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
		{
			initialize();
		}
		
		/// <summary>
		/// The public constructors fix the lookahead depth at 2, while the protected ones let a
		/// subclass pass its own k.
		/// </summary>
		public StyleSheetParser(TokenBuffer tokenBuf) : this(tokenBuf,2)
		{
		}
		
		protected StyleSheetParser(TokenStream lexer, int k) : base(lexer,k)
		{
			initialize();
		}
		
		public StyleSheetParser(TokenStream lexer) : this(lexer,2)
		{
		}
		
		public StyleSheetParser(ParserSharedInputState state) : base(state,2)
		{
			initialize();
		}

	/// <summary>
	/// Parses statements until the next token is outside tokenSet_0_, then requires end of input. A
	/// leftover token that cannot start a statement therefore raises a recognition error instead of
	/// being ignored. Empty input yields a StyleSheet with an empty statement list. Example depth:
	/// "a { w: (1); }" reaches 10 at the inner term (styleSheet, statement, ruleSets, declaration,
	/// expr, product, term, then expr, product, term again).
	/// </summary>
	public StyleSheet  styleSheet() /*throws RecognitionException, TokenStreamException*/
{
		StyleSheet css;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		List<StyleStatement> stmts = new List<StyleStatement>();
		
		
		{ // ( ... )*
		for (;;)
		{
			// tokenSet_0_ is the set of token types that may begin a statement, so the loop never
			// calls statement on a token it would reject.
			if ((tokenSet_0_.member(LA(1))))
			{
				statement(stmts);
			}
			else
			{
				break;
			}
		}
		}    // ( ... )*
		css = new StyleSheet(stmts);
		match(Token.EOF_TYPE);
		_nestingDepth--;
		return css;
	}

	/// <summary>
	/// Appends to ss whatever statements the current position produces: for a rule set, everything
	/// RuleStatement.Create yields; for a variable declaration, one StyleVariableAssignment.
	/// Statements therefore keep their source order.
	/// </summary>
	public void statement(List<StyleStatement> ss) /*throws RecognitionException, TokenStreamException*/
{
		
		string varName;
		StyleExpression varExpr;
		StyleStatement ret = null;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IEnumerable<RuleStatement> enumerator = null;
		
		
		switch (LA(1))
		{
		case IDENT:
		case WSIDENT:
		case DOT:
		case WSDOT:
		case STAR:
		case WSSTAR:
		{
			enumerator = ruleSets();
			ss.AddRange(enumerator);
			break;
		}
		// For "$w = 10px;", variable returns "w", then EQUALS, one expression and SEMI must follow
		// in that order.
		case VARIABLE:
		{
			varName = variable();
			match(EQUALS);
			varExpr = expr();
			match(SEMI);
			ret = new StyleVariableAssignment(varName, varExpr);
			ss.Add(ret);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
	}

	/// <summary>
	/// Parses one comma-separated selector group and its brace block. All selectors in the group
	/// share the same declaration list, and RuleStatement.Create decides how the group and
	/// declarations become statements.
	/// </summary>
	public IEnumerable<RuleStatement>  ruleSets() /*throws RecognitionException, TokenStreamException*/
{
		IEnumerable<RuleStatement> r;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		Selector sel = null;
		List<Selector> selGrp = new List<Selector>();
		List<StyleDeclaration> decls = new List<StyleDeclaration>();
		
		
		sel = selector();
		selGrp.Add(sel);
		{ // ( ... )*
		for (;;)
		{
			if ((LA(1) == COMMA))
			{
				match(COMMA);
				sel = selector();
				selGrp.Add(sel);
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		match(LBRACE);
		{ // ( ... )*
		// Only IDENT or WSIDENT can start a declaration; any other token ends the loop and must
		// then be the closing brace.
		for (;;)
		{
			if ((LA(1) == IDENT || LA(1) == WSIDENT))
			{
				declaration(decls);
				// Every declaration needs its own semicolon, including the last one before the
				// closing brace. For "a { color: red }", the match fails at RBRACE.
				match(SEMI);
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		match(RBRACE);
		r = RuleStatement.Create(selGrp, decls);
		_nestingDepth--;
		return r;
	}

	public string  variable() /*throws RecognitionException, TokenStreamException*/
{
		string name;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  varIT = null;
		
		varIT = LT(1);
		match(VARIABLE);
		// Drops the first character of the token text, so "$width" yields "width".
		name = varIT.getText().Substring(1);
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Builds a left-associative sum: "1 - 2 + 3" becomes ((1 - 2) + 3). Because product binds
	/// tighter, "1 + 2 * 3" becomes 1 + (2 * 3).
	/// </summary>
	public StyleExpression  expr() /*throws RecognitionException, TokenStreamException*/
{
		StyleExpression expr;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		StyleExpression l,l2;
		string op; 
		
		
		l = product();
		{ // ( ... )*
		for (;;)
		{
			if ((LA(1) == MINUS || LA(1) == PLUS))
			{
				op=addOperator();
				l2=product();
				l = new BinaryOperatorExpression(l,op,l2);
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		expr = l;
		_nestingDepth--;
		
		return expr;
	}

	/// <summary>
	/// Returns the sign token's own text, which term prefixes onto the number text.
	/// </summary>
	public string  unaryOperator() /*throws RecognitionException, TokenStreamException*/
{
		string op;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  m = null;
		IToken  p = null;
		
		switch (LA(1))
		{
		case MINUS:
		{
			m = LT(1);
			match(MINUS);
			op = m.getText();
			break;
		}
		case PLUS:
		{
			p = LT(1);
			match(PLUS);
			op=p.getText();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return op;
	}

	/// <summary>
	/// Trim strips the leading whitespace carried by a WSIDENT token, so the declaration gets the
	/// bare property name.
	/// </summary>
	public string  property() /*throws RecognitionException, TokenStreamException*/
{
		string name;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  id1 = null;
		IToken  id2 = null;
		
		switch (LA(1))
		{
		case IDENT:
		{
			id1 = LT(1);
			match(IDENT);
			name = id1.getText();
			break;
		}
		case WSIDENT:
		{
			id2 = LT(1);
			match(WSIDENT);
			name = id2.getText().Trim();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Handles IDENT and WSIDENT the same way property does; term uses it for plain identifiers and
	/// function names.
	/// </summary>
	public string  identifier() /*throws RecognitionException, TokenStreamException*/
{
		string name;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken i1 = null, i2 = null;
		
		switch (LA(1))
		{
		case IDENT:
		{
			i1 = LT(1);
			match(IDENT);
			name = i1.getText();
			break;
		}
		case WSIDENT:
		{
			i2 = LT(1);
			match(WSIDENT);
			name = i2.getText().Trim();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Chains descendant selectors left to right with " " as the combinator. For a simple selector
	/// followed by two whitespace-prefixed steps, the result is Combine(Combine(first, " ",
	/// second), " ", third).
	/// </summary>
	public Selector  selector() /*throws RecognitionException, TokenStreamException*/
{
		Selector sel = null;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		Selector sel2 = null;
		
		
		sel = simpleSelector();
		{ // ( ... )*
		for (;;)
		{
			// Only a whitespace-prefixed token starts another descendant step. An unspaced DOT or
			// COLON was already consumed by simpleSelector as a suffix.
			if ((LA(1) == WSIDENT || LA(1) == WSDOT || LA(1) == WSSTAR))
			{
				sel2 = wsSimpleSelector();
				sel = Selector.Combine(sel, " ", sel2);
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		_nestingDepth--;
		return sel;
	}

	/// <summary>
	/// Parses "name: value[, value...]" without its semicolon, which ruleSets matches.
	/// StyleDeclaration.Create may turn one name and its values into several declarations, hence
	/// AddRange.
	/// </summary>
	public void declaration(List<StyleDeclaration> decls) /*throws RecognitionException, TokenStreamException*/
{
		
		string name;
		StyleExpression e;
		List<StyleExpression>  exprs = new List<StyleExpression>();
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		
		
		name = property();
		// The separator may arrive as either COLON or WSCOLON, and both are accepted.
		switch (LA(1))
		{
		case COLON:
		{
			match(COLON);
			break;
		}
		case WSCOLON:
		{
			match(WSCOLON);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		e = expr();
		exprs.Add(e);
		{ // ( ... )*
		for (;;)
		{
			if ((LA(1) == COMMA))
			{
				match(COMMA);
				e = expr();
				exprs.Add(e);
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		decls.AddRange(StyleDeclaration.Create(name, exprs));
		_nestingDepth--;
	}

	/// <summary>
	/// The element form starts with a name or star. The class form starts with a dot and leaves the
	/// element as "*". For example, "button.primary:hover" gives TypeSelector("button", [primary],
	/// [hover]), and ".a.b" gives ("*", [a, b], []).
	/// </summary>
	public Selector  simpleSelector() /*throws RecognitionException, TokenStreamException*/
{
		Selector sel;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		sel = null;
		IToken  id = null;
		
		string elem = "*";
		
		List<string> classNames = new List<string>();
		List<string> pclassNames = new List<string>();
		
		string cname, pcname;
		
		
		switch (LA(1))
		{
		case STAR:
		case WSSTAR:
		case IDENT:
		case WSIDENT:
		{
			elem=elementName();
			{ // ( ... )*
			for (;;)
			{
				// Only unspaced DOT and COLON extend this selector; any other token ends it and is
				// left for selector to examine.
				switch (LA(1))
				{
				case DOT:
				{
					cname=classSuffix();
					classNames.Add(cname);
					continue;
				}
				case COLON:
				{
					pcname=pseudoClassSuffix();
					pclassNames.Add(pcname);
					continue;
				}
				 }
				break;
			}
			} // ( ... )*
			sel = new TypeSelector(elem,classNames,pclassNames);
			break;
		}
		case DOT:
		case WSDOT:
		{
			switch (LA(1))
			{
			case DOT:
			{
				match(DOT);
				break;
			}
			case WSDOT:
			{
				match(WSDOT);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			// The class name after the leading dot must be a plain IDENT.
			id = LT(1);
			match(IDENT);
			classNames.Add(id.getText());
			{ // ( ... )*
			for (;;)
			{
				switch (LA(1))
				{
				case DOT:
				{
					cname=classSuffix();
					classNames.Add(cname);
					continue;
				}
				case COLON:
				{
					pcname=pseudoClassSuffix();
					pclassNames.Add(pcname);
					continue;
				}
				 }
				break;
			}
			} // ( ... )*
			sel = new TypeSelector(elem,classNames,pclassNames);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return sel;
	}

	/// <summary>
	/// Mirrors simpleSelector for a descendant step: the first token must be a whitespace-prefixed
	/// variant, while later suffixes are the unspaced DOT and COLON.
	/// </summary>
	public Selector  wsSimpleSelector() /*throws RecognitionException, TokenStreamException*/
{
		Selector sel;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		sel = null;
		IToken  id = null;
		
		string elem = "*";
		
		List<string> classNames = new List<string>();
		List<string> pclassNames = new List<string>();
		
		string cname, pcname;
		
		
		switch (LA(1))
		{
		case WSIDENT:
		case WSSTAR:
		{
			elem=wsElementName();
			{ // ( ... )*
			for (;;)
			{
				switch (LA(1))
				{
				case DOT:
				{
					cname=classSuffix();
					classNames.Add(cname);
					continue;
				}
				case COLON:
				{
					pcname=pseudoClassSuffix();
					pclassNames.Add(pcname);
					continue;
				}
				 }
				break;
			}
			} // ( ... )*
			sel = new TypeSelector(elem,classNames,pclassNames);
			break;
		}
		case WSDOT:
		{
			match(WSDOT);
			id = LT(1);
			match(IDENT);
			classNames.Add(id.getText());
			{ // ( ... )*
			for (;;)
			{
				switch (LA(1))
				{
				case DOT:
				{
					cname=classSuffix();
					classNames.Add(cname);
					continue;
				}
				case COLON:
				{
					pcname=pseudoClassSuffix();
					pclassNames.Add(pcname);
					continue;
				}
				 }
				break;
			}
			} // ( ... )*
			sel = new TypeSelector(elem,classNames,pclassNames);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return sel;
	}

	/// <summary>
	/// Returns the token text, trimmed for the whitespace-prefixed forms. TypeSelector later treats
	/// an element name of "*" as matching any element.
	/// </summary>
	public string  elementName() /*throws RecognitionException, TokenStreamException*/
{
		string name;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  id1 = null;
		IToken  id2 = null;
		IToken  s = null;
		IToken  ws = null;
		
		switch (LA(1))
		{
		case IDENT:
		{
			id1 = LT(1);
			match(IDENT);
			name = id1.getText();
			break;
		}
		case WSIDENT:
		{
			id2 = LT(1);
			match(WSIDENT);
			name = id2.getText().Trim();
			break;
		}
		case STAR:
		{
			s = LT(1);
			match(STAR);
			name = s.getText();
			break;
		}
		case WSSTAR:
		{
			ws = LT(1);
			match(WSSTAR);
			name = ws.getText().Trim();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Consumes ".name" and returns only the name.
	/// </summary>
	public string  classSuffix() /*throws RecognitionException, TokenStreamException*/
{
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  id1 = null;
		string name;
		
		match(DOT);
		id1 = LT(1);
		match(IDENT);
		name = id1.getText();
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Consumes ":name" and returns only the name. COLON is the same token used in declarations;
	/// which rule is active decides what it means.
	/// </summary>
	public string  pseudoClassSuffix() /*throws RecognitionException, TokenStreamException*/
{
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  id1 = null;
		string name;
		
		match(COLON);
		id1 = LT(1);
		match(IDENT);
		name = id1.getText();
		_nestingDepth--;
		return name;
	}

	public string  wsElementName() /*throws RecognitionException, TokenStreamException*/
{
		string name;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  id1 = null;
		IToken  s = null;
		
		switch (LA(1))
		{
		case WSIDENT:
		{
			id1 = LT(1);
			match(WSIDENT);
			name = id1.getText().Trim();
			break;
		}
		case WSSTAR:
		{
			s = LT(1);
			match(WSSTAR);
			name = s.getText().Trim();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return name;
	}

	/// <summary>
	/// Builds a left-associative product: "2 * 3 / 4" becomes ((2 * 3) / 4), and each operand is a
	/// term.
	/// </summary>
	public StyleExpression  product() /*throws RecognitionException, TokenStreamException*/
{
		StyleExpression expr;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		StyleExpression l,l2; 
        string op;
		
		
        l = term(); 
		{ // ( ... )*
		for (;;)
		{
			// WSSTAR also counts as multiplication, so a star preceded by whitespace still
			// multiplies instead of being read as a selector token.
			if ((LA(1) == WSSTAR || LA(1) == SLASH || LA(1) == STAR))
			{
				op=multOperator();
				l2=term();
				l = new BinaryOperatorExpression(l,op,l2); 
			}
			else
			{
				break;
			}
			
		}
		} // ( ... )*
		expr = l; 
		_nestingDepth--;
		return expr;
	}

	/// <summary>
	/// Unlike unaryOperator, returns fixed "+" or "-" strings rather than the token text.
	/// </summary>
	public string  addOperator() /*throws RecognitionException, TokenStreamException*/
{
		string ret;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		
		switch (LA(1))
		{
		case MINUS:
		{
			match(MINUS);
			ret = "-" ;
			break;
		}
		case PLUS:
		{
			match(PLUS);
			ret = "+" ;
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return ret;
	}

	public StyleExpression  term() /*throws RecognitionException, TokenStreamException*/
{
		StyleExpression ret;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		ret = null; 
		IToken  n = null;
		IToken  ws = null;
		IToken  s = null;
		StyleExpression e;
		List<StyleExpression>  exprs = new List<StyleExpression>();
		
		string unaryMod = string.Empty;
		string name;
		string unitText=string.Empty; 
		
		
		switch (LA(1))
		{
		case MINUS:
		case PLUS:
		case NUMBER:
		{
			// The sign is optional, but a NUMBER must follow it, so a sign in front of anything
			// else fails.
			switch (LA(1))
			{
			case MINUS:
			case PLUS:
			{
				unaryMod=unaryOperator();
				break;
			}
			case NUMBER:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			n = LT(1);
			match(NUMBER);
			// The token after the number must be one of these follow tokens, and an IDENT among
			// them is read as the unit. For example, "-12px" gives NumberExpression("-12", "px"),
			// and "3" gives ("3", "").
			switch ( LA(1) )
			{
			case IDENT:
			case SEMI:
			case PLUS:
			case MINUS:
			case COMMA:
			case SLASH:
			case STAR:
			case WSSTAR:
			case RPAREN:
			{
				if (LA(1) == IDENT)
				{
					unitText = unit();
				}
				ret = new NumberExpression(unaryMod + n.getText(), unitText);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			break;
		}
		case STRING:
		{
			IToken  s2 = null;
			s2 = LT(1);
			match(STRING);
			ret = new StringExpression(s2.getText());
			break;
		}
		// Returns the inner expression with no wrapper node, so parentheses only change grouping.
		// Each level costs three units of nesting depth.
		case LPAREN:
		{
			{
			match(LPAREN);
			ret = expr();
			match(RPAREN);
			}
			break;
		}
		case IDENT:
		case WSIDENT:
		{
            name = identifier();
            // A bare identifier such as "red" also becomes a FunctionCallExpression, with an empty
            // argument list. When followed by LPAREN, at least one argument is required, so "f()"
            // is rejected.
            switch (LA(1))
            {
                case RPAREN:
                case COMMA:
                case SEMI:
                case PLUS:
                case WSSTAR:
                case SLASH:
                case STAR:
                case MINUS:
                    {
                        ret = new FunctionCallExpression(name, exprs);
                        break;
                    }
                case LPAREN:
                    {
                        match(LPAREN);
                        e = expr();
                        exprs.Add(e);
                        {
                            for (;;)
                            {
                                if ((LA(1) == COMMA))
                                {
                                    match(COMMA);
                                    e = expr();
                                    exprs.Add(e);
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                        match(RPAREN);
                        ret = new FunctionCallExpression(name, exprs);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(LT(1), getFilename());
                    }

            }
            break;
		}
		case HEXNUMBER:
		{
			ret = hexColor();
			break;
		}
		case VARIABLE:
		{
			name = variable();
			ret = new VariableReferenceExpression(name);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return ret;
	}

	/// <summary>
	/// Both star forms normalise to "*", so later code never sees the whitespace distinction.
	/// </summary>
	public string  multOperator() /*throws RecognitionException, TokenStreamException*/
{
		string ret;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		
		switch (LA(1))
		{
		case STAR:
		{
			match(STAR);
			ret="*";
			break;
		}
		case WSSTAR:
		{
			match(WSSTAR);
			ret="*";
			break;
		}
		case SLASH:
		{
			match(SLASH);
			ret="/";
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		_nestingDepth--;
		return ret;
	}

	public string  unit() /*throws RecognitionException, TokenStreamException*/
{
		string u;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  i = null;
		
		i = LT(1);
		match(IDENT);
		u=i.getText();
		_nestingDepth--;
		return u;
	}

	/// <summary>
	/// Passes the whole HEXNUMBER token text to HexColorExpression without inspecting it here.
	/// </summary>
	public StyleExpression  hexColor() /*throws RecognitionException, TokenStreamException*/
{
		StyleExpression h;
		_nestingDepth++;
		
		if (_nestingDepth > MaxNestingDepth)
		{
			throw new ExpressionTooDeepException(); 
		}
		
		IToken  hex = null;
		
		hex = LT(1);
		match(HEXNUMBER);
		h = new HexColorExpression(hex.getText());
		_nestingDepth--;
		return h;
	}
	
	
	private void initializeFactory()
	{
	}
	
	/// <summary>
	/// Indexed by token type, so index i names the constant whose value is i (index 8 is IDENT).
	/// initialize hands the array to the base parser for naming tokens, and each entry keeps its
	/// literal quote characters.
	/// </summary>
	public static readonly string[] tokenNames_ = new string[] {
		@"""<0>""",
		@"""EOF""",
		@"""<2>""",
		@"""NULL_TREE_LOOKAHEAD""",
		@"""EQUALS""",
		@"""SEMI""",
		@"""MINUS""",
		@"""PLUS""",
		@"""IDENT""",
		@"""WSIDENT""",
		@"""VARIABLE""",
		@"""COMMA""",
		@"""LBRACE""",
		@"""RBRACE""",
		@"""DOT""",
		@"""WSDOT""",
		@"""COLON""",
		@"""STAR""",
		@"""WSSTAR""",
		@"""WSCOLON""",
		@"""SLASH""",
		@"""NUMBER""",
		@"""STRING""",
		@"""LPAREN""",
		@"""RPAREN""",
		@"""HEXNUMBER""",
		@"""HEXCHAR""",
		@"""NMSTART""",
		@"""NMCHAR""",
		@"""COMMENT""",
		@"""INCLUDES""",
		@"""DASHMATCH""",
		@"""GREATER""",
		@"""LBRACKET""",
		@"""RBRACKET""",
		@"""PERCENT""",
		@"""HASH""",
		@"""DOLLAR""",
		@"""WHITESPACE"""
	};
	
	
	/// <summary>
	/// Consulted by styleSheet to decide whether another statement follows.
	/// </summary>
	public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
	private static long[] mk_tokenSet_0_()
	{
		long[] data = { 444160L, 0L};
		return data;
	}
	
}
}
