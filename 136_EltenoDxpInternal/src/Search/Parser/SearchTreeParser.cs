/*
 * Walks the tree built by SearchParser and turns it into IColumnSearchExpression objects. BIOP
 * nodes become ColumnSearchBinaryOperation, NOT becomes ColumnSearchNotExpression and string
 * literals become ColumnSearchName, while SOP and LPAREN nodes pass their inner result through.
 * Each rule takes the node to match and, before returning, stores the node after what it consumed
 * in retTree_, so the caller carries on from there. Like the parser, each rule counts its call
 * depth against MaxNestingDepth.
 */
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Search.SyntaxTree;

using System;
using antlr;
using antlr.collections;

namespace Elteno.Dxp.Internal.Search.Parser {
	internal  class SearchTreeParser : antlr.TreeParser
	{
        /// <summary>
        /// Counted like the parser's depth, but this walk goes one level deeper per literal because
        /// str calls nonQuotedString or quotedString. "(a)" reaches 7 here against 6 in
        /// SearchParser, so a shared limit trips here first.
        /// </summary>
        private int _nestingDepth;
        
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
		/// The default int.MaxValue leaves depth unchecked in practice.
		/// </summary>
		public int MaxNestingDepth = int.MaxValue;
		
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
		
	public SearchTreeParser()
	{
		tokenNames = tokenNames_;
	}

	public IColumnSearchExpression  startExpr(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		IColumnSearchExpression result;
		
		
		// Expects the root SOP or BIOP node that SearchParser.startExpr returns.
		result = searchExpr(_t);
		_t = retTree_;
		retTree_ = _t;
		
		_nestingDepth--;
		return result;
	}
	
	public IColumnSearchExpression  searchExpr(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		IColumnSearchExpression result = null;
		
		AST o = null;
		
			// Swapping null for ASTNULL sends an empty or used-up tree to the default case, which
			// throws NoViableAltException.
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type ) {
			case BIOP:
			{
				IColumnSearchExpression first = null;
				IColumnSearchExpression second = null;
				
				AST biopNode = _t;
				match(_t,BIOP);
				_t = _t.getFirstChild();
				// A BIOP node's children are the first term, an optional operator, then a nested
				// SOP or BIOP tree.
				first = expr(_t);
				_t = retTree_;
				
				if (_t == null) _t = ASTNULL;
				switch ( _t.Type ) {
				case AND:
				{
					match(_t,AND);
					_t = _t.getNextSibling();
					break;
				}
				case OR:
				{
					// Only OR is recorded. When o stays null, for an explicit and or for two
					// adjacent terms, the operation below becomes "AND".
					o = (AST)_t;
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
				second = searchExpr(_t);
				_t = retTree_;
				// Moving on from the BIOP node's sibling returns control to the level above, past
				// the whole subtree.
				_t = biopNode;
				_t = _t.getNextSibling();
				result = new ColumnSearchBinaryOperation(o != null ? "OR" : "AND", first, second);
				break;
			}
			case SOP:
			{
				AST sopNode = _t;
				match(_t,SOP);
				_t = _t.getFirstChild();
				result = expr(_t);
				_t = retTree_;
				_t = sopNode;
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
		return result;
	}
	
	public IColumnSearchExpression  expr(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		IColumnSearchExpression result = null;
		
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type ) {
			case ASCIINonQuotedStringLiteral:
			case ASCIIQuotedStringLiteral:
			{
				Pair<string, bool> name = null;
				
				name = str(_t);
				_t = retTree_;
				// The pair holds the term text and whether it was quoted.
				result = new ColumnSearchName(name);
				break;
			}
			case LPAREN:
			{
				AST lparenNode = _t;
				match(_t,LPAREN);
				_t = _t.getFirstChild();
				// Parentheses add no expression object of their own; the inner result is returned
				// as it is.
				result = searchExpr(_t);
				_t = retTree_;
				_t = lparenNode;
				_t = _t.getNextSibling();
				break;
			}
			case NOT:
			{
				IColumnSearchExpression expr1 = null;
				match(_t,NOT);
				// The operand is NOT's next sibling, not its child, matching how SearchParser
				// built it.
				_t = _t.getNextSibling();
				expr1 = expr(_t);
				_t = retTree_;
				result = new ColumnSearchNotExpression(expr1);
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			 }
		retTree_ = _t;
		_nestingDepth--;
		return result;
	}
	
	public Pair<string, bool>  str(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		Pair<string, bool> result = null;
		
			if (_t == null) _t = ASTNULL;
			switch ( _t.Type ) {
			case ASCIINonQuotedStringLiteral:
			{
				string nonQuotedString1 = null;
				
				nonQuotedString1 = nonQuotedString(_t);
				_t = retTree_;
				result = new Pair<string, bool>(nonQuotedString1, false);
				break;
			}
			case ASCIIQuotedStringLiteral:
			{
				string quotedString1 = null;
				
				quotedString1 = quotedString(_t);
				_t = retTree_;
				result = new Pair<string, bool>(quotedString1, true);
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			 }
		retTree_ = _t;
		_nestingDepth--;
		return result;
	}
	
	public string  nonQuotedString(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		string result;
		
		AST nonQuotedString = null;
		
		nonQuotedString = _t;
		match(_t,ASCIINonQuotedStringLiteral);
		_t = _t.getNextSibling();
		// Non-quoted text is used unchanged.
		result = nonQuotedString.getText();
		retTree_ = _t;
		_nestingDepth--;
		return result;
	}
	
	public string  quotedString(AST _t) //throws RecognitionException
{
              _nestingDepth++;
              if (_nestingDepth > MaxNestingDepth)
              {
              	throw new ExpressionTooDeepException();
              }
              
		string result;
		
		AST qs = null;
		
		qs = _t;
		match(_t,ASCIIQuotedStringLiteral);
		_t = _t.getNextSibling();
		// Drops the first and last character of the token text, e.g. a five-character quoted
		// literal yields its middle three. The text must be at least two characters long, or
		// Substring throws.
		result = qs.getText().Substring(1, qs.getText().Length - 2);
		retTree_ = _t;
		_nestingDepth--;
		return result;
	}
	
}
}
