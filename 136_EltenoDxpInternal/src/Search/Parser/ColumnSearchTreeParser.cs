/*
 * Walks the tree built by ColumnSearchParser and turns it into IColumnSearchExpression objects.
 * startExpr passes the root to searchExpr, which turns BIOP into a binary operation and SOP into
 * its single term. expr turns COP into a comparison, a literal into a column name, a bracket node
 * into its inner expression, and not into a negation of the next node. Each rule takes the node to
 * start at and stores the node after what it consumed in retTree_, which the caller reads at once
 * to continue. Literals become pairs of text and a flag that is true for quoted input.
 */
using System;
namespace Elteno.Dxp.Internal.Search.Parser
{
	using Pair = Elteno.Dxp.Internal.Utilities.Collections.Pair<string, bool>;
	

	using antlr;
	
	using AST = antlr.collections.AST;
	using NoViableAltException = antlr.NoViableAltException;
	using SemanticException = antlr.SemanticException;
	
	internal class ColumnSearchTreeParser : antlr.TreeParser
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
		public const int LESSTHANOREQUALTO = 15;
		public const int GREATERTHANOREQUALTO = 16;
		public const int CONTAINS = 17;
		public const int EXACTMATCH = 18;
		
		/// <summary>
		/// Limit for _nestingDepth, which every rule here raises on entry; the default sets no
		/// practical limit.
		/// </summary>
		public int MaxNestingDepth = System.Int32.MaxValue;
		public ColumnSearchTreeParser() {
			tokenNames = tokenNames_;
		}
		
		public Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  expr(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  stmt;
			
			AST lessThanOrEqualTo_AST_in = null;
			AST greaterThanOrEqualTo_AST_in = null;
			AST contains_AST_in = null;
			AST exactMatch_AST_in = null;
			stmt = null;
			
			// A missing node is replaced by the ASTNULL sentinel, whose type matches no case here,
			// so running out of nodes ends in NoViableAltException.
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type )
			{
			case COP:
			{
				// COP is kept so that, after its children are read, the walk resumes at COP's next
				// sibling instead of inside the subtree.
				AST __t243 = _t;
				match(_t,COP);
				_t = _t.getFirstChild();
				Pair leftStr = str(_t);
				_t = retTree_;
				
				if (_t == null) _t = ASTNULL;
				switch ( _t.Type )
				{
				case LESSTHANOREQUALTO:
				{
					lessThanOrEqualTo_AST_in = (AST)_t;
					match(_t,LESSTHANOREQUALTO);
					_t = _t.getNextSibling();
					break;
				}
				case GREATERTHANOREQUALTO:
				{
					greaterThanOrEqualTo_AST_in = (AST)_t;
					match(_t,GREATERTHANOREQUALTO);
					_t = _t.getNextSibling();
					break;
				}
				case CONTAINS:
				{
					contains_AST_in = (AST)_t;
					match(_t,CONTAINS);
					_t = _t.getNextSibling();
					break;
				}
				case EXACTMATCH:
				{
					exactMatch_AST_in = (AST)_t;
					match(_t,EXACTMATCH);
					_t = _t.getNextSibling();
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				}
				Pair rightStr = str(_t);
				_t = retTree_;
				_t = __t243;
				_t = _t.getNextSibling();
				// Only one of the four captured nodes is set; its text becomes the operator,
				// passed with the left and right string pairs.
				stmt =  new SyntaxTree.ColumnSearchComparisonOperator(((lessThanOrEqualTo_AST_in != null) ? lessThanOrEqualTo_AST_in : ((greaterThanOrEqualTo_AST_in != null) ? greaterThanOrEqualTo_AST_in : ((contains_AST_in != null) ? contains_AST_in : exactMatch_AST_in))).getText(), leftStr, rightStr);
				break;
			}
			case ASCIINonQuotedStringLiteral:
			case ASCIIQuotedStringLiteral:
			{
				Pair str_35 = str(_t);
				_t = retTree_;
				stmt =  new SyntaxTree.ColumnSearchName(str_35);
				break;
			}
			case LPAREN:
			{
				AST __t245 = _t;
				match(_t,LPAREN);
				_t = _t.getFirstChild();
				// Brackets add no object of their own: the result is the inner searchExpr result.
				stmt = searchExpr(_t);
				_t = retTree_;
				_t = __t245;
				_t = _t.getNextSibling();
				break;
			}
			case NOT:
			{
				// not is a flat node whose operand is its next sibling, matching how
				// ColumnSearchParser builds it.
				match(_t,NOT);
				_t = _t.getNextSibling();
				Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  e_49 = expr(_t);
				_t = retTree_;
				stmt =  new SyntaxTree.ColumnSearchNotExpression(e_49);
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			}
			retTree_ = _t;
			_nestingDepth--;
			return stmt;
		}
		
		public Pair  str(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			Pair p;
			
			
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type )
			{
			case ASCIINonQuotedStringLiteral:
			{
				string nonQuotedStr = nonQuotedString(_t);
				_t = retTree_;
				// false marks unquoted text; the quoted branch below uses true.
				p =  new Pair(nonQuotedStr, false);
				break;
			}
			case ASCIIQuotedStringLiteral:
			{
				string quotedStr = quotedString(_t);
				_t = retTree_;
				p =  new Pair(quotedStr, true);
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			}
			retTree_ = _t;
			_nestingDepth--;
			return p;
		}
		
		public Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  searchExpr(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  exp;
			
			AST op = null;
			exp = null;
			
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type )
			{
			case BIOP:
			{
				AST __t241 = _t;
				match(_t,BIOP);
				_t = _t.getFirstChild();
				Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  lhs = expr(_t);
				_t = retTree_;
				
				if (_t == null) _t = ASTNULL;
				// Only OR is remembered in op; AND, or no operator at all (the right side begins
				// directly with BIOP or SOP), gives an AND operation.
				switch ( _t.Type )
				{
				case AND:
				{
					match(_t,AND);
					_t = _t.getNextSibling();
					break;
				}
				case OR:
				{
					op = (AST)_t;
					match(_t,OR);
					_t = _t.getNextSibling();
					break;
				}
				case BIOP:
				case SOP:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				}
				// The right side is always a whole searchExpr subtree, so chains come out
				// right-nested.
				Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  rhs = searchExpr(_t);
				_t = retTree_;
				_t = __t241;
				_t = _t.getNextSibling();
				exp =  new SyntaxTree.ColumnSearchBinaryOperation((op != null) ? "OR" : "AND", lhs, rhs);
				break;
			}
			case SOP:
			{
				AST __t242 = _t;
				match(_t,SOP);
				_t = _t.getFirstChild();
				exp =  expr(_t);
				_t = retTree_;
				_t = __t242;
				_t = _t.getNextSibling();
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			}
			retTree_ = _t;
			_nestingDepth--;
			return exp;
		}
		
		public Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  startExpr(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			Elteno.Dxp.Internal.Search.SyntaxTree.IColumnSearchExpression  stmt;
			
			stmt = searchExpr(_t);
			_t = retTree_;
			retTree_ = _t;
			_nestingDepth--;
			return stmt;
		}
		
		public string  nonQuotedString(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			string text;
			
			AST s = null;
			
			s = (AST)_t;
			match(_t,ASCIINonQuotedStringLiteral);
			_t = _t.getNextSibling();
			text = s.getText();
			retTree_ = _t;
			_nestingDepth--;
			return text;
		}
		
		public string  quotedString(AST _t) 			{
			_nestingDepth++;
			if (_nestingDepth > MaxNestingDepth) throw new ExpressionTooDeepException();
			
			string text;
			
			AST s = null;
			
			s = (AST)_t;
			match(_t,ASCIIQuotedStringLiteral);
			_t = _t.getNextSibling();
			// Drops the first and last characters, the quotes: text "abc" (5 characters) gives
			// Substring(1, 3) = abc, and "a""b" gives a""b with the inner quotes kept.
			text = s.getText().Substring(1, s.getText().Length - 2);
			retTree_ = _t;
			_nestingDepth--;
			return text;
		}
		
		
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
