/*
 * Turns the lexer's tokens into an ANTLR syntax tree for column search expressions, starting from
 * startExpr, which expects one search expression followed by end of input. searchExpr reads one
 * expr and, if more terms follow, an optional and/or token and another searchExpr. The result is a
 * right-nested chain of BIOP nodes whose last term is wrapped in SOP. expr handles not, bracketed
 * groups and bare or compared strings, and str reads one quoted or unquoted literal. Each rule
 * hands its subtree back through the inherited returnAST field, which the caller reads right after
 * the call. All rules share the _nestingDepth counter, which is checked against MaxNestingDepth.
 */
using System;
namespace Elteno.Dxp.Internal.Search.Parser
{
	using antlr;
	using AST = antlr.collections.AST;
	using ASTPair = antlr.ASTPair;
	using ASTFactory = antlr.ASTFactory;
	using ASTArray = antlr.collections.impl.ASTArray;
	using BitSet = antlr.collections.impl.BitSet;
	internal class ColumnSearchParser : antlr.LLkParser
	{
		/// <summary>
		/// Number of rule calls active on the current call chain; each rule raises it on entry and
		/// lowers it at its normal end.
		/// </summary>
		private int _nestingDepth = 0;
		/// <summary>
		/// These codes must equal those in ColumnSearchTreeParser and SearchLexer and the positions
		/// in tokenNames_, because the lexer's literals table and the tree parser's switches use
		/// the same numbers.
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
		
		
		protected void initialize() {
		tokenNames = tokenNames_;
		initializeFactory();
	}
		
		/// <summary>
		/// Depth counts every rule, not just brackets: input (a) runs startExpr, searchExpr, expr,
		/// searchExpr, expr, str and peaks at 6, so a limit of 5 rejects it with
		/// ExpressionTooDeepException; the default sets no practical limit.
		/// </summary>
		public int MaxNestingDepth = System.Int32.MaxValue;
		
		protected ColumnSearchParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
		{
			initialize();
		}
		
		public ColumnSearchParser(TokenBuffer tokenBuf) : this(tokenBuf, 2)
		{
		}
		
		protected ColumnSearchParser(TokenStream lexer, int k) : base(lexer, k)
		{
			initialize();
		}
		
		public ColumnSearchParser(TokenStream lexer) : this(lexer, 2)
		{
		}
		
		public ColumnSearchParser(ParserSharedInputState state) : base(state, 2)
		{
			initialize();
		}
		
	/*********************
	 * RECURSIVE PRODUCTIONS
	 ********************/	public void expr() 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			returnAST = null;
			ASTPair currentAST = new ASTPair();
			AST expr_AST = null;
			AST search_exprAST = null;
			AST leftStr_AST = null;
			AST rightStr_AST = null;

			
			// The branch is chosen from the next token alone; a closing bracket, end of input or
			// any other token here fails with NoViableAltException.
			switch ( LA(1) )
			{
			case NOT:
			{
				AST tmp1_AST = null;
				tmp1_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp1_AST);
				match(NOT);
				expr();
				// The operand becomes the next sibling of the not node, not its child, and the
				// tree parser reads it that way.
				astFactory.addASTChild(ref currentAST, returnAST);
				expr_AST = currentAST.root;
				break;
			}
			case LPAREN:
			{
				AST tmp2_AST = null;
				tmp2_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp2_AST);
				match(LPAREN);
				searchExpr();
				search_exprAST = returnAST;
				astFactory.addASTChild(ref currentAST, returnAST);
				AST tmp3_AST = null;
				tmp3_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp3_AST);
				match(RPAREN);
				expr_AST = currentAST.root;
				// Cutting the link after the inner expression drops the RPAREN node, so the
				// rebuilt bracket node holds only the inner tree.
				search_exprAST.setNextSibling(null);
				
				// A fresh copy of the LPAREN node becomes the root, free of the old sibling chain;
				// for (a) the result is LPAREN with one SOP child.
				expr_AST = (AST)astFactory.make( (new ASTArray(2)).add(astFactory.create(tmp2_AST)).add(search_exprAST));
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
				leftStr_AST = returnAST;
				astFactory.addASTChild(ref currentAST, returnAST);
				
				{
				
				// A comparison token after the string starts a comparison; a token that may follow
				// a finished expr leaves a bare string, and anything else fails.
				switch ( LA(1) )
				{
				case LESSTHANOREQUALTO:
				case GREATERTHANOREQUALTO:
				case CONTAINS:
				case EXACTMATCH:
				{
					{
						switch ( LA(1) )
						{
						case LESSTHANOREQUALTO:
						{
							AST tmp6_AST = null;
							tmp6_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp6_AST);
							match(LESSTHANOREQUALTO);
							break;
						}
						case GREATERTHANOREQUALTO:
						{
							AST tmp7_AST = null;
							tmp7_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp7_AST);
							match(GREATERTHANOREQUALTO);
							break;
						}
						case CONTAINS:
						{
							AST tmp8_AST = null;
							tmp8_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp8_AST);
							match(CONTAINS);
							break;
						}
						case EXACTMATCH:
						{
							AST tmp9_AST = null;
							tmp9_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp9_AST);
							match(EXACTMATCH);
							break;
						}
						default:
						{
							throw new NoViableAltException(LT(1), getFilename());
						}
						}
					}
					str();
					rightStr_AST = returnAST;
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				// This follow set includes literals, not and an opening bracket, so two terms may
				// stand side by side with no operator.
				case EOF:
				case AND:
				case OR:
				case LPAREN:
				case NOT:
				case ASCIINonQuotedStringLiteral:
				case ASCIIQuotedStringLiteral:
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				}
				}
				
				
				expr_AST = currentAST.root;
				
				// A bare string is returned as its own node; a comparison gets a new COP node over
				// the chain of left string, operator and right string.
				if (rightStr_AST==null)
				{
				expr_AST = leftStr_AST;
				}
				
				else
				{
				expr_AST = (AST)astFactory.make( (new ASTArray(2)).add(astFactory.create(COP)).add(expr_AST));
				}
				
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
		
		public void searchExpr() 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			returnAST = null;
			ASTPair currentAST = new ASTPair();
			AST searchExpr_AST = null;
			AST expr_exprAST = null;
			IToken  and = null;
			AST and_AST = null;
			IToken  or = null;
			AST or_AST = null;
			AST searchExpr_searchExprAST = null;
			
			expr();
			expr_exprAST = returnAST;
			astFactory.addASTChild(ref currentAST, returnAST);
			
			// Another term follows on and, or, or any token that can begin an expr; end of input
			// or a closing bracket ends the chain.
			switch ( LA(1) )
			{
			case AND:
			case OR:
			case NOT:
			case LPAREN:
			case ASCIINonQuotedStringLiteral:
			case ASCIIQuotedStringLiteral:
			{
				
						{
					// The operator is optional: with none the next term is still read, and the
					// tree parser treats that as AND.
					switch ( LA(1) )
					{
					case AND:
					{
						and = LT(1);
						and_AST = astFactory.create(and);
						astFactory.addASTChild(ref currentAST, and_AST);
						match(AND);
						break;
					}
					case OR:
					{
						or = LT(1);
						or_AST = astFactory.create(or);
						astFactory.addASTChild(ref currentAST, or_AST);
						match(OR);
						break;
					}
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
				}
				// Because the rest is parsed recursively, a or b and c becomes BIOP(a, or, BIOP(b,
				// and, SOP(c))): terms group to the right, and and binds no tighter than or.
				searchExpr();
				searchExpr_searchExprAST = returnAST;
				astFactory.addASTChild(ref currentAST, returnAST);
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
			
			// BIOP goes over the whole chain of first term, optional operator node and rest; a
			// lone term gets SOP, so the tree parser always meets one of the two here.
			if (searchExpr_searchExprAST != null)
				searchExpr_AST = (AST)astFactory.make( (new ASTArray(2)).add(astFactory.create(BIOP)).add(searchExpr_AST));
			else
			searchExpr_AST = (AST)astFactory.make( (new ASTArray(2)).add(astFactory.create(SOP)).add(expr_exprAST));
			
			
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
		
		public void str() 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			returnAST = null;
			ASTPair currentAST = new ASTPair();
			AST str_AST = null;
			
			switch ( LA(1) )
			{
			case ASCIINonQuotedStringLiteral:
			{
				AST tmp13_AST = null;
				tmp13_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp13_AST);
				match(ASCIINonQuotedStringLiteral);
				str_AST = currentAST.root;
				break;
			}
			case ASCIIQuotedStringLiteral:
			{
				AST tmp14_AST = null;
				tmp14_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp14_AST);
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
		
		/// <summary>
		/// Matching EOF after the top expression turns leftover input, such as a stray closing
		/// bracket, into an error.
		/// </summary>
		public void startExpr() 		{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			returnAST = null;
			ASTPair currentAST = new ASTPair();
			AST startExpr_AST = null;
			
			searchExpr();
			astFactory.addASTChild(ref currentAST, returnAST);
			match(EOF);
			startExpr_AST = currentAST.root;
			returnAST = startExpr_AST;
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
		static public void initializeASTFactory( ASTFactory factory )
		{
			// 18 is the EXACTMATCH code, the highest token type above.
			factory.setMaxNodeType(18);
		}
		/// <summary>
		/// Indexed by token type; entries 0 and 2 are placeholders, since no constant above uses
		/// those codes.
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
			@"""WS""",
			@"""LESSTHANOREQUALTO""",
			@"""GREATERTHANOREQUALTO""",
			@"""CONTAINS""",
			@"""EXACTMATCH"""
		};
		
		}
}
