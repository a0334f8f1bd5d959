/*
 * Turns a token stream of search terms into a tree that SearchTreeParser then walks to build
 * search expressions. startExpr is the entry point. It calls searchExpr, which reads one term
 * through expr and, if more input follows, an optional and/or token and then a further searchExpr,
 * so a chain of terms nests to the right. Each rule leaves its subtree in the inherited returnAST
 * field, and the caller reads it right after the call. Every rule counts itself in _nestingDepth
 * and throws ExpressionTooDeepException once the count passes MaxNestingDepth.
 */
using antlr;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Internal.Search.Parser {
	internal class SearchParser : antlr.LLkParser
	    {
	        /// <summary>
	        /// Number of rule calls now active. Each rule adds one on entry and removes it on
	        /// return, so this tracks recursion depth across startExpr, searchExpr, expr and str.
	        /// </summary>
	        private int _nestingDepth;

	        /// <summary>
	        /// Token type numbers. SearchTreeParser declares the same values and dispatches on
	        /// them, so both lists must stay in step.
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

		/// <summary>
		/// Display names indexed by token type, e.g. index 5 is the AND token; the 15 entries cover
		/// types 0 to 14.
		/// </summary>
		public static readonly string[] tokenNames_ = new string[] {
			@"""<0>""",
			@"""EOF""",
			@"""<2>""",
			@"""NULL_TREE_LOOKAHEAD""",
			@"""BIOP""",
			@"""and""",
			@"""or""",
			@"""SOP""",
			@"""LPAREN""",
			@"""not""",
			@"""ASCIINonQuotedStringLiteral""",
			@"""ASCIIQuotedStringLiteral""",
			@"""RPAREN""",
			@"""COP""",
			@"""WS"""
		};
		
		/// <summary>
		/// Called by every constructor, so the token names and the AST factory are always set
		/// before any rule runs.
		/// </summary>
		protected void initialize()
		{
			tokenNames = tokenNames_;
			initializeFactory();
		}

		/// <summary>
		/// Limit for _nestingDepth; the default int.MaxValue leaves depth unchecked in practice.
		/// Depth counts rule calls, not parentheses: input "(a)" reaches 6 (startExpr, searchExpr,
		/// expr, searchExpr, expr, str), and each extra term in "a b c" adds another searchExpr
		/// level.
		/// </summary>
		public int MaxNestingDepth = int.MaxValue;

		protected SearchParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
		{
			initialize();
		}
		
		/// <summary>
		/// Public constructors fix lookahead at 2, though the rules here only inspect LA(1).
		/// </summary>
		public SearchParser(TokenBuffer tokenBuf) :  this(tokenBuf,2)
		{
		}
		
		protected SearchParser(TokenStream lexer, int k) : base(lexer,k)
		{
			initialize();
		}
		
		public SearchParser(TokenStream lexer) : this(lexer,2)
		{
		}
		
		public SearchParser(ParserSharedInputState state) : base(state,2)
		{
			initialize();
		}
		
	public void startExpr() //throws RecognitionException, TokenStreamException
{
		_nestingDepth++;
				if (_nestingDepth > MaxNestingDepth)
				{
					throw new ExpressionTooDeepException();
				}
		
		returnAST = null;
		ASTPair currentAST = new ASTPair();
		antlr.collections.AST startExpr_AST = null;
		
		searchExpr();
		astFactory.addASTChild(ref currentAST, returnAST);
		// Requiring EOF makes leftover input an error. For example, searchExpr stops before the
		// stray closing parenthesis in "a)", and the parse then fails here.
		match(Token.EOF_TYPE);
		startExpr_AST = currentAST.root;
		returnAST = startExpr_AST;
		_nestingDepth--;
	}

	public void searchExpr() //throws RecognitionException, TokenStreamException
{
		_nestingDepth++;
				if (_nestingDepth > MaxNestingDepth)
				{
					throw new ExpressionTooDeepException();
				}
		
		returnAST = null;
		ASTPair currentAST = new ASTPair();
		antlr.collections.AST searchExpr_AST = null;
		antlr.collections.AST first_AST = null;
		antlr.IToken  andToken = null;
		antlr.collections.AST andToken_AST = null;
		antlr.IToken  orToken = null;
		antlr.collections.AST orToken_AST = null;
		antlr.collections.AST second_AST = null;
		
		expr();
		first_AST = returnAST;

		astFactory.addASTChild(ref currentAST,returnAST);
		
		
		// After a term, an and/or token or the start of another term means the expression goes on.
		// EOF or RPAREN ends it, which leaves an enclosing expr free to match its closing
		// parenthesis.
		switch (LA(1)) {
			case AND:
			case OR:
			case LPAREN:
			case NOT:
			case ASCIINonQuotedStringLiteral:
			case ASCIIQuotedStringLiteral:
			{
				switch (LA(1)) {
					case AND:
					{
						andToken = LT(1);
						andToken_AST = (antlr.collections.AST)astFactory.create(andToken);
						astFactory.addASTChild(ref currentAST, andToken_AST);
						match(AND);
						break;
					}
					case OR:
					{
						orToken = LT(1);
						orToken_AST = (antlr.collections.AST)astFactory.create(orToken);
						astFactory.addASTChild(ref currentAST, orToken_AST);
						match(OR);
						break;
					}
					// A term right after another, as in "a b", adds no operator node;
					// SearchTreeParser treats the missing operator as AND.
					case LPAREN:
					case NOT:
					case ASCIINonQuotedStringLiteral:
					case ASCIIQuotedStringLiteral:
					{
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
				}
				// Recursing on the rest makes chains nest to the right with no precedence, so "a
				// or b and c" groups as a or (b and c).
				searchExpr();
				second_AST = returnAST;
				astFactory.addASTChild(ref currentAST,returnAST);
				break;
			}
			case EOF:
			case RPAREN:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
		 }
		
		searchExpr_AST = currentAST.root;
		
		// With a second part, the result is a BIOP node whose children are the first term, the
		// operator if present and the nested searchExpr tree. Otherwise it is an SOP node wrapping
		// the lone term.
		if (second_AST != null)
		{
			searchExpr_AST = (antlr.collections.AST)astFactory.make( (new antlr.ASTArray(2)).add(astFactory.create(BIOP)).add(searchExpr_AST));
		}
		else
		{
			searchExpr_AST = (antlr.collections.AST)astFactory.make( (new antlr.ASTArray(2)).add(astFactory.create(SOP)).add(first_AST));
		}
		currentAST.root = searchExpr_AST;
		if ( (null != searchExpr_AST) && (null != searchExpr_AST.getFirstChild()) )
			currentAST.child = searchExpr_AST.getFirstChild();
		else
			currentAST.child = searchExpr_AST;
		currentAST.advanceChildToEnd();
		searchExpr_AST = currentAST.root;
		
		returnAST = searchExpr_AST;
		_nestingDepth--;
	}

	public void expr() //throws RecognitionException, TokenStreamException
{
		_nestingDepth++;
				if (_nestingDepth > MaxNestingDepth)
				{
					throw new ExpressionTooDeepException();
				}
		
		returnAST = null;
		ASTPair currentAST = new ASTPair();
		antlr.collections.AST expr_AST = null;
		antlr.collections.AST n_AST = null;
		antlr.collections.AST searchExpr_AST = null;
		
		switch (LA(1)) {
			// NOT and its operand are added as siblings, not as parent and child, which is why
			// SearchTreeParser moves to the next sibling after NOT.
			case NOT:
			{
				antlr.collections.AST tmp2_AST = null;
				tmp2_AST = (antlr.collections.AST)astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST,tmp2_AST);
				match(NOT);
				expr();
				astFactory.addASTChild(ref currentAST, returnAST);
				expr_AST = currentAST.root;
				break;
			}
			case LPAREN:
			{
				antlr.collections.AST tmp3_AST = null;
				tmp3_AST = (antlr.collections.AST)astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST,tmp3_AST);
				match(LPAREN);
				searchExpr();
				searchExpr_AST = returnAST;

				astFactory.addASTChild(ref currentAST,returnAST);
				antlr.collections.AST tmp4_AST = null;
				tmp4_AST = (antlr.collections.AST)astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST,tmp4_AST);
				match(RPAREN);
				expr_AST = currentAST.root;
				// Cutting the RPAREN sibling off leaves the LPAREN copy with the inner expression
				// as its only child, so the closing parenthesis does not appear in the tree.
				searchExpr_AST.setNextSibling(null);
				
				expr_AST = (antlr.collections.AST)astFactory.make( (new antlr.ASTArray(2)).add(astFactory.create(tmp3_AST)).add(searchExpr_AST));
				currentAST.root = expr_AST;
				if ( (null != expr_AST) && (null != expr_AST.getFirstChild()) )
					currentAST.child = expr_AST.getFirstChild();
				else
					currentAST.child = expr_AST;
				currentAST.advanceChildToEnd();
				expr_AST = currentAST.root;
				
				break;
			}
			case ASCIINonQuotedStringLiteral:
			case ASCIIQuotedStringLiteral:
			{
				str();
				n_AST = returnAST;

				astFactory.addASTChild(ref currentAST, returnAST);
				expr_AST = currentAST.root;
				
				// A string term is returned as its bare literal node, with no wrapper.
				expr_AST = n_AST;
				currentAST.root = expr_AST;
				if ( (null != expr_AST) && (null != expr_AST.getFirstChild()) )
					currentAST.child = expr_AST.getFirstChild();
				else
					currentAST.child = expr_AST;
				currentAST.advanceChildToEnd();
				expr_AST = currentAST.root;
				
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
		 }
		returnAST = expr_AST;
		_nestingDepth--;
	}
	
	public void str() //throws RecognitionException, TokenStreamException
{
		_nestingDepth++;
				if (_nestingDepth > MaxNestingDepth)
				{
					throw new ExpressionTooDeepException();
				}
		
		returnAST = null;
		ASTPair currentAST = new ASTPair();
		antlr.collections.AST str_AST = null;
		
		switch (LA(1)) {
			case ASCIINonQuotedStringLiteral:
			{
				antlr.collections.AST tmp7_AST = null;
				tmp7_AST = (antlr.collections.AST)astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp7_AST);
				match(ASCIINonQuotedStringLiteral);
				str_AST = currentAST.root;
				break;
			}
			case ASCIIQuotedStringLiteral:
			{
				antlr.collections.AST tmp8_AST = null;
				tmp8_AST = (antlr.collections.AST)astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp8_AST);
				match(ASCIIQuotedStringLiteral);
				str_AST = currentAST.root;
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
		 }
		returnAST = str_AST;
		_nestingDepth--;
	}
	
	private void initializeFactory()
	{
		if (astFactory == null)
		{
			astFactory = new antlr.ASTFactory();
		}
		initializeASTFactory( astFactory );
	}

public static void initializeASTFactory( antlr.ASTFactory factory )
{
	// 14 is the highest token type, WS.
	factory.setMaxNodeType(14);
}
}
}
