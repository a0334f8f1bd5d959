/*
 * Turns a token stream into an ANTLR abstract syntax tree by recursive descent with two tokens of
 * lookahead, covering select statements with joins, unions, unpivots and inline tables, view and
 * hierarchy definitions, and plot expressions built from boolean, comparison, arithmetic, CASE,
 * IF, CAST and function-call terms. Each grammar rule is a public method; the rules statement,
 * plotExpression, topLevelPlotExpressionItem, ncfeExpression and hierarchyExpression each finish
 * by requiring EOF. Every rule starts its own ASTPair, calls subrules and, right after each call,
 * appends the subtree that the subrule left in the shared returnAST field, so no other rule may
 * run between a call and that append. Operator rules regroup what they have built under created
 * BIOP, COMP, ISNULL, ISERROR, INEXPR, FUNCTION, SIMPLECASE or SEARCHEDCASE nodes. All rules share
 * the _nestingDepth counter, which each one raises on entry, checks against MaxNestingDepth and
 * lowers when it returns normally.
 */
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using System;

namespace Elteno.Dxp.Data.Expressions.Parser
{
	/// <summary>
	/// This class performs syntactic analysis of an expression source input.
	/// Its output is an abstract syntax tree (AST).
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class SqlParser : antlr.LLkParser       {
    /// <summary>
    /// Number of grammar-rule methods now active on this parser instance. Every rule adds one as
    /// its first statement and subtracts one as its last, so the counter measures call depth
    /// through rules, not the number of parentheses in the text; one literal operand alone already
    /// costs ten levels, as the worked numbers in plotExpression show.
    /// </summary>
    private int _nestingDepth = 0;
    /// <summary>
    /// Upper bound on _nestingDepth, read by every rule on entry; assign it before starting a
    /// parse. The test is depth greater than this value, so a limit of 12 still admits a depth of
    /// exactly 12. At the default int.MaxValue the test can never be true, because an int cannot
    /// exceed int.MaxValue, so no ExpressionTooDeepException is thrown.
    /// </summary>
    public int MaxNestingDepth = int.MaxValue;
		/// <summary>
		/// Token type numbers shared with whatever produces the token stream; rules switch on these
		/// values and match consumes tokens by them. No constant is declared for 0 or 2. Range
		/// tests below and the tokenSet bit sets depend on these exact numbers, so renumbering a
		/// constant changes which tokens those tests accept.
		/// </summary>
		public const int EOF = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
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
		/// <summary>
		/// NEST, CROSS and DOTTED are the consecutive values 69, 70 and 71, and categorical
		/// recognises all three separators with one range test from NEST to DOTTED; a constant
		/// numbered between them would also pass that test.
		/// </summary>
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
		/// <summary>
		/// ASSIGNEQUAL through GREATERTHAN are the nine consecutive values 79 to 87. boolExp_
		/// detects a comparison operator with a single range test over them, and comparisonOperator
		/// has one case for each of the nine, so the two have to be changed together.
		/// </summary>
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
		public const int CommentSlash = 101;
		public const int Whitespace = 102;
		public const int NewLine = 103;
		public const int Letter = 104;
		public const int Digit = 105;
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
		/// <summary>
		/// BIOP up to SEARCHEDCASE (117 to 124) are never passed to match here; the parser uses
		/// them only as types for nodes it creates to group operands, for example a BIOP node with
		/// text Expression. 124 is the largest type, and initializeASTFactory passes it to the
		/// factory.
		/// </summary>
		public const int BIOP = 117;
		public const int COMP = 118;
		public const int ISNULL = 119;
		public const int ISERROR = 120;
		public const int INEXPR = 121;
		public const int FUNCTION = 122;
		public const int SIMPLECASE = 123;
		public const int SEARCHEDCASE = 124;

		/// <summary>
		/// Called by each constructor that goes straight to a base constructor: it installs
		/// tokenNames_ as the name table and prepares the AST factory, which every rule needs
		/// before it can create its first node.
		/// </summary>
		protected void initialize()
		{
			tokenNames = tokenNames_;
			initializeFactory();
		}
		
	
		/// <summary>
		/// Builds a parser over a token buffer with an explicit lookahead depth k. No rule here
		/// looks more than two tokens ahead, and the public overloads pass 2.
		/// </summary>
		protected SqlParser(antlr.TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
		{
			initialize();
		}
		
		/// <summary>
		/// Public overload for a token buffer; it forwards k = 2, enough for every LA(2) decision
		/// in the rules.
		/// </summary>
		public SqlParser(antlr.TokenBuffer tokenBuf) : this(tokenBuf,2)
		{
		}
		
		/// <summary>
		/// Builds a parser that reads tokens directly from a token stream, with an explicit
		/// lookahead depth k.
		/// </summary>
		protected SqlParser(antlr.TokenStream lexer, int k) : base(lexer,k)
		{
			initialize();
		}
		
		/// <summary>
		/// Public overload for a token stream; it forwards k = 2 like the token-buffer overload.
		/// </summary>
		public SqlParser(antlr.TokenStream lexer) : this(lexer,2)
		{
		}
		
		/// <summary>
		/// Builds a parser over input state shared with another parser. It passes k = 2 to the base
		/// itself rather than chaining to another constructor, so it must call initialize on its
		/// own.
		/// </summary>
		public SqlParser(antlr.ParserSharedInputState state) : base(state,2)
		{
			initialize();
		}
		


/// <summary>
/// Entry rule for a plot expression. Exactly one form is accepted before EOF: a lone NOTEQUAL1, a
/// categorical enclosed by LESSTHAN and GREATERTHAN (which may be empty), or a comma-separated list
/// of plot expression items, which may also be absent. The chosen tokens become siblings in
/// returnAST; this rule makes no root node.
/// </summary>
public void plotExpression() //throws RecognitionException, TokenStreamException
{
  // Every rule opens with this step. Parsing the literal 1 through expression passes expression,
  // boolExp, boolExp_in_, boolExp_, concat, additive, term, power, subExpression and constant,
  // reaching depth 10; each parenthesised level adds those nine operand rules again, so (1)
  // reaches 19. The check runs before the rule consumes any token.
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		// Cleared so that a rule that adds nothing leaves null in returnAST instead of the subtree
		// of an earlier call. currentAST is local to this call: root is the first node added (or
		// the node made root) and child is where the next addASTChild attaches.
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST plotExpression_AST = null;
		
		// The alternative is chosen from the next token alone. Each case list holds every token
		// that can begin that alternative, and any other token ends the parse with
		// NoViableAltException.
		switch ( LA(1) )
		{
		// The whole plot expression is this one token; only EOF may follow it.
		case NOTEQUAL1:
		{
			antlr.collections.AST tmp290_AST = null;
			tmp290_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp290_AST);
			match(NOTEQUAL1);
			break;
		}
		// Angle-bracket form. Inside, a GREATERTHAN could either start a comparison or close the
		// bracket; boolExp_ decides which from the token after it, and this branch then expects
		// the closing token.
		case LESSTHAN:
		{
			antlr.collections.AST tmp291_AST = null;
			tmp291_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp291_AST);
			match(LESSTHAN);
			{
			switch ( LA(1) )
			{
			case CASE:
			case CAST:
			case FALSE:
			case IF:
			case LEFT:
			case NOT:
			case NULL:
			case RIGHT:
			case SELECTION:
			case TRUE:
			case NEST:
			case CROSS:
			case DOTTED:
			case HASH:
			case LPAREN:
			case LANGULARBRACKET:
			case PLUS:
			case MINUS:
			case Integer:
			case Real:
			case Float:
			case Decimal:
			case Long:
			case NonQuotedIdentifier:
			case QuotedIdentifier:
			case StringLiteral:
			case HexLiteral:
			{
				categorical();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			// LESSTHAN directly followed by GREATERTHAN is allowed and yields just those two
			// sibling nodes.
			case GREATERTHAN:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			 }
			}
			// The closing GREATERTHAN is kept as a node, so the tree holds both brackets around
			// the categorical.
			antlr.collections.AST tmp292_AST = null;
			tmp292_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp292_AST);
			match(GREATERTHAN);
			break;
		}
		// Tokens that can begin a plot expression item, together with EOF for an input that has no
		// items at all.
		case EOF:
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case THEN:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			switch ( LA(1) )
			{
			// Empty input: nothing is added, so currentAST.root stays null and the rule returns
			// null in returnAST.
			case EOF:
			{
				break;
			}
			case CASE:
			case CAST:
			case FALSE:
			case IF:
			case LEFT:
			case NOT:
			case NULL:
			case RIGHT:
			case SELECTION:
			case THEN:
			case TRUE:
			case HASH:
			case LPAREN:
			case LANGULARBRACKET:
			case PLUS:
			case MINUS:
			case Integer:
			case Real:
			case Float:
			case Decimal:
			case Long:
			case NonQuotedIdentifier:
			case QuotedIdentifier:
			case StringLiteral:
			case HexLiteral:
			{
				plotExpressionItemList();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		// The next token must be EOF, so a complete form followed by more text is rejected;
		// NOTEQUAL1 followed by an identifier fails here.
		match(EOF);
		plotExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = plotExpression_AST;
		// Lowered on the normal return path, matching the increment at entry, so the next rule the
		// caller invokes starts from the caller's depth.
		_nestingDepth--;
	}
	
	/// <summary>
	/// A categorical is an optional leading DOTTED, NEST or CROSS, then one or more select items
	/// joined by those same tokens, all kept as siblings. For example NEST a CROSS b AS x yields
	/// NEST, a, CROSS, b, AS, x.
	/// </summary>
	public void categorical() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST categorical_AST = null;
		
		switch ( LA(1) )
		{
		// A leading separator is kept as the first node of the result.
		case DOTTED:
		{
			antlr.collections.AST tmp293_AST = null;
			tmp293_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp293_AST);
			match(DOTTED);
			break;
		}
		case NEST:
		{
			antlr.collections.AST tmp294_AST = null;
			tmp294_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp294_AST);
			match(NEST);
			break;
		}
		case CROSS:
		{
			antlr.collections.AST tmp295_AST = null;
			tmp295_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp295_AST);
			match(CROSS);
			break;
		}
		// No leading separator; the token must be one that can begin an expression, since
		// selectItem is called next.
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		// At least one select item is required after the optional prefix.
		selectItem();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				// Range test over NEST (69), CROSS (70) and DOTTED (71); each of these starts
				// another separator and select item pair, and any other token ends the loop.
				if ((LA(1) >= NEST && LA(1) <= DOTTED))
				{
					{
					switch ( LA(1) )
					{
					case DOTTED:
					{
						antlr.collections.AST tmp296_AST = null;
						tmp296_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp296_AST);
						match(DOTTED);
						break;
					}
					case NEST:
					{
						antlr.collections.AST tmp297_AST = null;
						tmp297_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp297_AST);
						match(NEST);
						break;
					}
					case CROSS:
					{
						antlr.collections.AST tmp298_AST = null;
						tmp298_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp298_AST);
						match(CROSS);
						break;
					}
					default:
					{
						throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					}
					}
					selectItem();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop184_breakloop;
				}
				
			}
			_loop184_breakloop:			;
		}    // ( ... )*
		categorical_AST = (antlr.collections.AST)currentAST.root;
		returnAST = categorical_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Comma-separated plot expression items; each COMMA is kept as a node, so a, b yields a,
	/// COMMA, b.
	/// </summary>
	public void plotExpressionItemList() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST plotExpressionItemList_AST = null;
		
		plotExpressionItem();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				// A COMMA commits to another item; a trailing COMMA therefore fails in
				// plotExpressionItem.
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp299_AST = null;
					tmp299_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp299_AST);
					match(COMMA);
					plotExpressionItem();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop195_breakloop;
				}
				
			}
			_loop195_breakloop:			;
		}    // ( ... )*
		plotExpressionItemList_AST = (antlr.collections.AST)currentAST.root;
		returnAST = plotExpressionItemList_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A select item is one expression with an optional AS alias, returned as siblings without a
	/// root. For example a + b AS c yields BIOP(a PLUS b), AS, c.
	/// </summary>
	public void selectItem() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST selectItem_AST = null;
		
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		// The alias must be a single identifier, quoted or not.
		case AS:
		{
			antlr.collections.AST tmp300_AST = null;
			tmp300_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp300_AST);
			match(AS);
			identifier();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// Tokens that can end a select item: EOF for ncfeExpression, FROM after a select list, the
		// categorical separators, COMMA in lists, GREATERTHAN in plotExpression and
		// RANGULARBRACKET in tuple. Any other next token, RPAREN included, raises
		// NoViableAltException.
		case EOF:
		case FROM:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case GREATERTHAN:
		case RANGULARBRACKET:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		selectItem_AST = (antlr.collections.AST)currentAST.root;
		returnAST = selectItem_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Entry rule for a complete select statement; the whole input must be one statement followed
	/// by EOF.
	/// </summary>
	public void statement() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST statement_AST = null;
		
		selectStatement();
		astFactory.addASTChild(ref currentAST, returnAST);
		match(EOF);
		statement_AST = (antlr.collections.AST)currentAST.root;
		returnAST = statement_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// SELECT clause and FROM clause are required, then optional WHERE, GROUP BY and ORDER BY in
	/// that fixed order. The parts are returned as siblings, each with its own keyword root. A
	/// WHERE placed after ORDER BY is rejected, because after ORDER BY only EOF or RPAREN may
	/// follow.
	/// </summary>
	public void selectStatement() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST selectStatement_AST = null;
		
		selectClause();
		astFactory.addASTChild(ref currentAST, returnAST);
		fromClause();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		// RPAREN appears in these end sets because subExpression and tuplesComparison parse a
		// select statement inside parentheses.
		switch ( LA(1) )
		{
		case WHERE:
		{
			whereClause();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case EOF:
		case GROUP:
		case ORDER:
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		switch ( LA(1) )
		{
		case GROUP:
		{
			groupByClause();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case EOF:
		case ORDER:
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		switch ( LA(1) )
		{
		case ORDER:
		{
			orderByClause();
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
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		selectStatement_AST = (antlr.collections.AST)currentAST.root;
		returnAST = selectStatement_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// SELECT becomes the root, then optional CACHED, NOTAGGREGATED, DISTINCT and TOP, each at most
	/// once and only in that order, then the select list. SELECT CACHED DISTINCT a is accepted;
	/// SELECT DISTINCT CACHED a is rejected, because the switch after DISTINCT does not list
	/// CACHED.
	/// </summary>
	public void selectClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST selectClause_AST = null;
		antlr.collections.AST tmp301_AST = null;
		tmp301_AST = astFactory.create(LT(1));
		// makeASTRoot makes SELECT the parent of every node added later in this rule, so the
		// options and items are its children.
		astFactory.makeASTRoot(ref currentAST, tmp301_AST);
		match(SELECT);
		{
		// CACHED is only recognised as the first option.
		switch ( LA(1) )
		{
		case CACHED:
		{
			antlr.collections.AST tmp302_AST = null;
			tmp302_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp302_AST);
			match(CACHED);
			break;
		}
		case CASE:
		case CAST:
		case DISTINCT:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NOTAGGREGATED:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TOP:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		// NOTAGGREGATED may follow CACHED but must come before DISTINCT and TOP.
		switch ( LA(1) )
		{
		case NOTAGGREGATED:
		{
			antlr.collections.AST tmp303_AST = null;
			tmp303_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp303_AST);
			match(NOTAGGREGATED);
			break;
		}
		case CASE:
		case CAST:
		case DISTINCT:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TOP:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		// DISTINCT may appear after CACHED and NOTAGGREGATED but not after TOP.
		switch ( LA(1) )
		{
		case DISTINCT:
		{
			antlr.collections.AST tmp304_AST = null;
			tmp304_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp304_AST);
			match(DISTINCT);
			break;
		}
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TOP:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		// TOP is the last option; the select list follows directly.
		switch ( LA(1) )
		{
		case TOP:
		{
			topClause();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		selectList();
		astFactory.addASTChild(ref currentAST, returnAST);
		selectClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = selectClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// FROM becomes the root over one table definition and an optional run of UNPIVOT expressions.
	/// </summary>
	public void fromClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST fromClause_AST = null;
		antlr.collections.AST tmp305_AST = null;
		tmp305_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp305_AST);
		match(FROM);
		tableDefinition();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		// UNPIVOT must come directly after the table definition, so it precedes any WHERE; the
		// empty case lists what may follow a FROM clause in selectStatement and in the
		// parenthesised select of tableDefinition.
		switch ( LA(1) )
		{
		case UNPIVOT:
		{
			unpivotExpressions();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case EOF:
		case GROUP:
		case ORDER:
		case RPAREN:
		case WHERE:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		fromClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = fromClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// WHERE becomes the root over exactly one expression; AND, OR and XOR combinations come from
	/// expression itself.
	/// </summary>
	public void whereClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST whereClause_AST = null;
		antlr.collections.AST tmp306_AST = null;
		tmp306_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp306_AST);
		match(WHERE);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		whereClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = whereClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// GROUP becomes the root; BY and the comma-separated expressions are its children, so GROUP BY
	/// a, b yields GROUP(BY, a, COMMA, b).
	/// </summary>
	public void groupByClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST groupByClause_AST = null;
		antlr.collections.AST tmp307_AST = null;
		tmp307_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp307_AST);
		match(GROUP);
		antlr.collections.AST tmp308_AST = null;
		tmp308_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp308_AST);
		match(BY);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			// Each COMMA commits to another full expression.
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp309_AST = null;
					tmp309_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp309_AST);
					match(COMMA);
					expression();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop220_breakloop;
				}
				
			}
			_loop220_breakloop:			;
		}    // ( ... )*
		groupByClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = groupByClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// ORDER becomes the root over BY and the sort specifications. Each item is a dotted name with
	/// a required direction, so ORDER BY a is rejected for the missing ASC or DESC, and ORDER BY a
	/// + b ASC is rejected because an expression is not a name.
	/// </summary>
	public void orderByClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST orderByClause_AST = null;
		antlr.collections.AST tmp310_AST = null;
		tmp310_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp310_AST);
		match(ORDER);
		antlr.collections.AST tmp311_AST = null;
		tmp311_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp311_AST);
		match(BY);
		sortSpecification();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp312_AST = null;
					tmp312_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp312_AST);
					match(COMMA);
					sortSpecification();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop223_breakloop;
				}
				
			}
			_loop223_breakloop:			;
		}    // ( ... )*
		orderByClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = orderByClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// TOP, LPAREN, an integer literal and RPAREN are added as flat siblings, which end up under
	/// the SELECT root. Only a literal integer is accepted: TOP (1 + 1) fails when match expects
	/// RPAREN and finds PLUS.
	/// </summary>
	public void topClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST topClause_AST = null;
		antlr.collections.AST tmp313_AST = null;
		tmp313_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp313_AST);
		match(TOP);
		antlr.collections.AST tmp314_AST = null;
		tmp314_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp314_AST);
		match(LPAREN);
		antlr.collections.AST tmp315_AST = null;
		tmp315_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp315_AST);
		match(Integer);
		antlr.collections.AST tmp316_AST = null;
		tmp316_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp316_AST);
		match(RPAREN);
		topClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = topClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// One or more select items separated by COMMA, with the commas kept as nodes.
	/// </summary>
	public void selectList() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST selectList_AST = null;
		
		selectItem();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp317_AST = null;
					tmp317_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp317_AST);
					match(COMMA);
					selectItem();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop192_breakloop;
				}
				
			}
			_loop192_breakloop:			;
		}    // ( ... )*
		selectList_AST = (antlr.collections.AST)currentAST.root;
		returnAST = selectList_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A table definition is an inline table, one or more comma-separated names, or a parenthesised
	/// form, in each case followed by an optional AS alias. No root is made.
	/// </summary>
	public void tableDefinition() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST tableDefinition_AST = null;
		
		switch ( LA(1) )
		{
		// INLINETABLE begins a literal table built by inlineTableDefinition.
		case INLINETABLE:
		{
			inlineTableDefinition();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// An identifier begins a comma-separated list of dotted names.
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		{
			tableReference();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// Parentheses hold either a table definition followed by one join or union, or a whole
		// select. Because joinSpec must be followed by RPAREN, a chain of joins needs nesting: ((a
		// INNER JOIN b ON x) LEFT OUTER JOIN c ON y).
		case LPAREN:
		{
			{
			antlr.collections.AST tmp318_AST = null;
			tmp318_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp318_AST);
			match(LPAREN);
			{
			// A plain table definition inside parentheses must be followed by a join or a union;
			// (a) alone is rejected.
			switch ( LA(1) )
			{
			case INLINETABLE:
			case LPAREN:
			case NonQuotedIdentifier:
			case QuotedIdentifier:
			{
				tableDefinition();
				astFactory.addASTChild(ref currentAST, returnAST);
				{
				switch ( LA(1) )
				{
				case FULL:
				case INNER:
				case LEFT:
				case RIGHT:
				case CROSS:
				{
					joinSpec();
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				case UNIONALL:
				case UNION:
				{
					unionSpec();
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
				break;
			}
			// Mirrors selectStatement clause by clause, except that EOF is absent from each end
			// set since RPAREN must close the group; a change to clause order in selectStatement
			// has to be repeated here.
			case SELECT:
			{
				selectClause();
				astFactory.addASTChild(ref currentAST, returnAST);
				fromClause();
				astFactory.addASTChild(ref currentAST, returnAST);
				{
				switch ( LA(1) )
				{
				case WHERE:
				{
					whereClause();
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				case GROUP:
				case ORDER:
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
				{
				switch ( LA(1) )
				{
				case GROUP:
				{
					groupByClause();
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				case ORDER:
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
				{
				switch ( LA(1) )
				{
				case ORDER:
				{
					orderByClause();
					astFactory.addASTChild(ref currentAST, returnAST);
					break;
				}
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			// The closing RPAREN is kept as a node, like the LPAREN.
			antlr.collections.AST tmp319_AST = null;
			tmp319_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp319_AST);
			match(RPAREN);
			}
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		{
		// The alias applies to the whole definition just parsed. The empty case lists every token
		// that may follow a table definition in FROM, join, union and parenthesised contexts.
		switch ( LA(1) )
		{
		case AS:
		{
			antlr.collections.AST tmp320_AST = null;
			tmp320_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp320_AST);
			match(AS);
			identifier();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case EOF:
		case FULL:
		case GROUP:
		case INNER:
		case LEFT:
		case ON:
		case ORDER:
		case RIGHT:
		case UNPIVOT:
		case WHERE:
		case UNIONALL:
		case UNION:
		case CROSS:
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		tableDefinition_AST = (antlr.collections.AST)currentAST.root;
		returnAST = tableDefinition_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// One or more UNPIVOT expressions in a row; each one is its own UNPIVOT-rooted sibling.
	/// </summary>
	public void unpivotExpressions() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unpivotExpressions_AST = null;
		
		unpivotExpression();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				// Another UNPIVOT keyword starts another expression; anything else ends the run.
				if ((LA(1) == UNPIVOT))
				{
					unpivotExpression();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop214_breakloop;
				}
				
			}
			_loop214_breakloop:			;
		}    // ( ... )*
		unpivotExpressions_AST = (antlr.collections.AST)currentAST.root;
		returnAST = unpivotExpressions_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// An expression is a boolean term optionally followed by AND, OR or XOR and another
	/// expression. The recursion groups to the right with no precedence among the three: x AND y OR
	/// z yields BIOP(x, AND, BIOP(y, OR, z)).
	/// </summary>
	public void expression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST expression_AST = null;
		
		boolExp();
		antlr.collections.AST tmp321_AST = null;
		tmp321_AST = returnAST;
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case AND:
		case OR:
		case XOR:
		{
			// The operator token is added between the two operands, so it stays a middle child of
			// the BIOP node.
			boolLogicOp();
			antlr.collections.AST tmp322_AST = null;
			tmp322_AST = returnAST;
			astFactory.addASTChild(ref currentAST, returnAST);
			expression();
			antlr.collections.AST tmp323_AST = null;
			tmp323_AST = returnAST;
			astFactory.addASTChild(ref currentAST, returnAST);
			expression_AST = (antlr.collections.AST)currentAST.root;
			// make builds a new BIOP node with text Expression and hangs the whole sibling chain
			// built so far (left operand, operator, right operand) under it as children.
			expression_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(BIOP,"Expression")).add(expression_AST));
			currentAST.root = expression_AST;
			// child is reset to the last child of the new node so any later addASTChild would
			// append inside it; without this the next node would attach to the old chain position.
			// The same sequence is used in every rule that regroups under a created node.
			if (expression_AST != null && expression_AST.getFirstChild() != null)
				currentAST.child = expression_AST.getFirstChild();
			else
				currentAST.child = expression_AST;
			currentAST.advanceChildToEnd();
			break;
		}
		// Tokens that may end an expression without an operator: case keywords, AS for aliases and
		// CAST, clause keywords, separators and closing brackets. A comparison operator is absent
		// because boolExp_ consumes it first.
		case EOF:
		case AS:
		case ELSE:
		case END:
		case FROM:
		case GROUP:
		case ORDER:
		case THEN:
		case WHEN:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case RPAREN:
		case GREATERTHAN:
		case RANGULARBRACKET:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		expression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = expression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// One dotted name followed by a required sort direction, as siblings.
	/// </summary>
	public void sortSpecification() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST sortSpecification_AST = null;
		
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		sortOrder();
		astFactory.addASTChild(ref currentAST, returnAST);
		sortSpecification_AST = (antlr.collections.AST)currentAST.root;
		returnAST = sortSpecification_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// CREATE becomes the root over VIEW, the view name, AS and the parts of a select statement.
	/// This rule does not match EOF itself, so tokens after the statement are left for the caller.
	/// </summary>
	public void createView() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST createView_AST = null;
		antlr.collections.AST tmp324_AST = null;
		tmp324_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp324_AST);
		match(CREATE);
		antlr.collections.AST tmp325_AST = null;
		tmp325_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp325_AST);
		match(VIEW);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp326_AST = null;
		tmp326_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp326_AST);
		match(AS);
		selectStatement();
		astFactory.addASTChild(ref currentAST, returnAST);
		createView_AST = (antlr.collections.AST)currentAST.root;
		returnAST = createView_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A single NonQuotedIdentifier or QuotedIdentifier token; keywords are rejected here.
	/// </summary>
	public void identifier() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST identifier_AST = null;
		
		switch ( LA(1) )
		{
		case NonQuotedIdentifier:
		{
			antlr.collections.AST tmp327_AST = null;
			tmp327_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp327_AST);
			match(NonQuotedIdentifier);
			identifier_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case QuotedIdentifier:
		{
			antlr.collections.AST tmp328_AST = null;
			tmp328_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp328_AST);
			match(QuotedIdentifier);
			identifier_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = identifier_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Entry rule: one hierarchy statement and then EOF.
	/// </summary>
	public void hierarchyExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST hierarchyExpression_AST = null;
		
		hierarchyStatement();
		astFactory.addASTChild(ref currentAST, returnAST);
		match(EOF);
		hierarchyExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = hierarchyExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// CREATE becomes the root over the hierarchy type, HIERARCHY, the hierarchy name and then
	/// either a select list or a FROM statement.
	/// </summary>
	public void hierarchyStatement() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST hierarchyStatement_AST = null;
		antlr.collections.AST tmp329_AST = null;
		tmp329_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp329_AST);
		match(CREATE);
		hierarchyType();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp330_AST = null;
		tmp330_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp330_AST);
		match(HIERARCHY);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		// The choice is made on one token: FROM selects fromStatement, and any token that can
		// begin an expression selects a select list.
		switch ( LA(1) )
		{
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			selectList();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case FROM:
		{
			fromStatement();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		hierarchyStatement_AST = (antlr.collections.AST)currentAST.root;
		returnAST = hierarchyStatement_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one of NESTED, CROSS, DOTTED or DERIVED, returned as a single node.
	/// </summary>
	public void hierarchyType() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST hierarchyType_AST = null;
		
		switch ( LA(1) )
		{
		case NESTED:
		{
			antlr.collections.AST tmp331_AST = null;
			tmp331_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp331_AST);
			match(NESTED);
			hierarchyType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case CROSS:
		{
			antlr.collections.AST tmp332_AST = null;
			tmp332_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp332_AST);
			match(CROSS);
			hierarchyType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case DOTTED:
		{
			antlr.collections.AST tmp333_AST = null;
			tmp333_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp333_AST);
			match(DOTTED);
			hierarchyType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case DERIVED:
		{
			antlr.collections.AST tmp334_AST = null;
			tmp334_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp334_AST);
			match(DERIVED);
			hierarchyType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = hierarchyType_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// FROM becomes the root over a single dotted name; unlike fromClause there are no joins,
	/// unions, aliases or unpivots here.
	/// </summary>
	public void fromStatement() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST fromStatement_AST = null;
		antlr.collections.AST tmp335_AST = null;
		tmp335_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp335_AST);
		match(FROM);
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		fromStatement_AST = (antlr.collections.AST)currentAST.root;
		returnAST = fromStatement_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Identifiers joined by DOT, with each DOT kept: a.b.c yields a, DOT, b, DOT, c. No root is
	/// made, so consumers see the parts as siblings.
	/// </summary>
	public void dbObject() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST dbObject_AST = null;
		
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				// Only DOT continues the name; the loop ends on any other token without checking
				// it.
				if ((LA(1) == DOT))
				{
					antlr.collections.AST tmp336_AST = null;
					tmp336_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp336_AST);
					match(DOT);
					identifier();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop158_breakloop;
				}
				
			}
			_loop158_breakloop:			;
		}    // ( ... )*
		dbObject_AST = (antlr.collections.AST)currentAST.root;
		returnAST = dbObject_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one of ASC or DESC; there is no default direction.
	/// </summary>
	public void sortOrder() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST sortOrder_AST = null;
		
		switch ( LA(1) )
		{
		case ASC:
		{
			antlr.collections.AST tmp337_AST = null;
			tmp337_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp337_AST);
			match(ASC);
			sortOrder_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case DESC:
		{
			antlr.collections.AST tmp338_AST = null;
			tmp338_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp338_AST);
			match(DESC);
			sortOrder_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = sortOrder_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Dotted names separated by COMMA, as in FROM a, b.c; the commas are kept as nodes.
	/// </summary>
	public void tableReference() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST tableReference_AST = null;
		
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp339_AST = null;
					tmp339_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp339_AST);
					match(COMMA);
					dbObject();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop164_breakloop;
				}
				
			}
			_loop164_breakloop:			;
		}    // ( ... )*
		tableReference_AST = (antlr.collections.AST)currentAST.root;
		returnAST = tableReference_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// INLINETABLE, LPAREN, one or more comma-separated columns and RPAREN, as flat siblings. An
	/// empty column list is rejected because inlineTableColumn is called at least once.
	/// </summary>
	public void inlineTableDefinition() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST inlineTableDefinition_AST = null;
		antlr.collections.AST tmp340_AST = null;
		tmp340_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp340_AST);
		match(INLINETABLE);
		antlr.collections.AST tmp341_AST = null;
		tmp341_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp341_AST);
		match(LPAREN);
		inlineTableColumn();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp342_AST = null;
					tmp342_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp342_AST);
					match(COMMA);
					inlineTableColumn();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop168_breakloop;
				}
				
			}
			_loop168_breakloop:			;
		}    // ( ... )*
		antlr.collections.AST tmp343_AST = null;
		tmp343_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp343_AST);
		match(RPAREN);
		inlineTableDefinition_AST = (antlr.collections.AST)currentAST.root;
		returnAST = inlineTableDefinition_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A join type, the right-hand table definition and an optional ON expression. ON is optional
	/// for every join type, and only RPAREN may follow, which is why the surrounding parenthesised
	/// form holds one join.
	/// </summary>
	public void joinSpec() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST joinSpec_AST = null;
		
		joinType();
		astFactory.addASTChild(ref currentAST, returnAST);
		tableDefinition();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		// Without ON the next token must be RPAREN; (a CROSS JOIN b) is accepted.
		switch ( LA(1) )
		{
		case ON:
		{
			antlr.collections.AST tmp344_AST = null;
			tmp344_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp344_AST);
			match(ON);
			expression();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		joinSpec_AST = (antlr.collections.AST)currentAST.root;
		returnAST = joinSpec_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A union type, the other table definition, then ON and one or more column pairs separated by
	/// COMMA. Unlike a join, ON is required here.
	/// </summary>
	public void unionSpec() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unionSpec_AST = null;
		
		unionType();
		astFactory.addASTChild(ref currentAST, returnAST);
		tableDefinition();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp345_AST = null;
		tmp345_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp345_AST);
		match(ON);
		unionColumnPair();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp346_AST = null;
					tmp346_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp346_AST);
					match(COMMA);
					unionColumnPair();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop181_breakloop;
				}
				
			}
			_loop181_breakloop:			;
		}    // ( ... )*
		unionSpec_AST = (antlr.collections.AST)currentAST.root;
		returnAST = unionSpec_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A column of a literal table: LANGULARBRACKET, one or more comma-separated constants,
	/// RANGULARBRACKET, AS and a column name. Constants carry no sign, so &lt;-1&gt; AS c is
	/// rejected at the MINUS.
	/// </summary>
	public void inlineTableColumn() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST inlineTableColumn_AST = null;
		antlr.collections.AST tmp347_AST = null;
		tmp347_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp347_AST);
		match(LANGULARBRACKET);
		constant();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp348_AST = null;
					tmp348_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp348_AST);
					match(COMMA);
					constant();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop200_breakloop;
				}
				
			}
			_loop200_breakloop:			;
		}    // ( ... )*
		antlr.collections.AST tmp349_AST = null;
		tmp349_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp349_AST);
		match(RANGULARBRACKET);
		antlr.collections.AST tmp350_AST = null;
		tmp350_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp350_AST);
		match(AS);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		inlineTableColumn_AST = (antlr.collections.AST)currentAST.root;
		returnAST = inlineTableColumn_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A single literal token: Integer, StringLiteral, Real, Float, Decimal, Long, HexLiteral,
	/// NULL, or TRUE or FALSE through booleanConstant. A sign is not part of a constant.
	/// </summary>
	public void constant() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST constant_AST = null;
		
		switch ( LA(1) )
		{
		case Integer:
		{
			antlr.collections.AST tmp351_AST = null;
			tmp351_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp351_AST);
			match(Integer);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case StringLiteral:
		{
			antlr.collections.AST tmp352_AST = null;
			tmp352_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp352_AST);
			match(StringLiteral);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case FALSE:
		case TRUE:
		{
			booleanConstant();
			astFactory.addASTChild(ref currentAST, returnAST);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case Real:
		{
			antlr.collections.AST tmp353_AST = null;
			tmp353_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp353_AST);
			match(Real);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case Float:
		{
			antlr.collections.AST tmp354_AST = null;
			tmp354_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp354_AST);
			match(Float);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case Decimal:
		{
			antlr.collections.AST tmp355_AST = null;
			tmp355_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp355_AST);
			match(Decimal);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case NULL:
		{
			antlr.collections.AST tmp356_AST = null;
			tmp356_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp356_AST);
			match(NULL);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case HexLiteral:
		{
			antlr.collections.AST tmp357_AST = null;
			tmp357_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp357_AST);
			match(HexLiteral);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case Long:
		{
			antlr.collections.AST tmp358_AST = null;
			tmp358_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp358_AST);
			match(Long);
			constant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = constant_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Two- or three-token join keyword sequences, added as siblings in order.
	/// </summary>
	public void joinType() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST joinType_AST = null;
		
		switch ( LA(1) )
		{
		case CROSS:
		{
			antlr.collections.AST tmp359_AST = null;
			tmp359_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp359_AST);
			match(CROSS);
			antlr.collections.AST tmp360_AST = null;
			tmp360_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp360_AST);
			match(JOIN);
			joinType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case INNER:
		{
			antlr.collections.AST tmp361_AST = null;
			tmp361_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp361_AST);
			match(INNER);
			antlr.collections.AST tmp362_AST = null;
			tmp362_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp362_AST);
			match(JOIN);
			joinType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// After LEFT either OUTER or SINGLE MATCH is required before JOIN; LEFT JOIN alone is
		// rejected.
		case LEFT:
		{
			antlr.collections.AST tmp363_AST = null;
			tmp363_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp363_AST);
			match(LEFT);
			{
			switch ( LA(1) )
			{
			case OUTER:
			{
				antlr.collections.AST tmp364_AST = null;
				tmp364_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp364_AST);
				match(OUTER);
				break;
			}
			case SINGLE:
			{
				antlr.collections.AST tmp365_AST = null;
				tmp365_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp365_AST);
				match(SINGLE);
				antlr.collections.AST tmp366_AST = null;
				tmp366_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp366_AST);
				match(MATCH);
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			 }
			}
			antlr.collections.AST tmp367_AST = null;
			tmp367_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp367_AST);
			match(JOIN);
			joinType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// Same shape as LEFT: RIGHT OUTER JOIN or RIGHT SINGLE MATCH JOIN.
		case RIGHT:
		{
			antlr.collections.AST tmp368_AST = null;
			tmp368_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp368_AST);
			match(RIGHT);
			{
			switch ( LA(1) )
			{
			case OUTER:
			{
				antlr.collections.AST tmp369_AST = null;
				tmp369_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp369_AST);
				match(OUTER);
				break;
			}
			case SINGLE:
			{
				antlr.collections.AST tmp370_AST = null;
				tmp370_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp370_AST);
				match(SINGLE);
				antlr.collections.AST tmp371_AST = null;
				tmp371_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp371_AST);
				match(MATCH);
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			 }
			}
			antlr.collections.AST tmp372_AST = null;
			tmp372_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp372_AST);
			match(JOIN);
			joinType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// FULL must be followed by OUTER and then JOIN.
		case FULL:
		{
			antlr.collections.AST tmp373_AST = null;
			tmp373_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp373_AST);
			match(FULL);
			antlr.collections.AST tmp374_AST = null;
			tmp374_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp374_AST);
			match(OUTER);
			antlr.collections.AST tmp375_AST = null;
			tmp375_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp375_AST);
			match(JOIN);
			joinType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = joinType_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// UNIONALL or UNION, each a single token.
	/// </summary>
	public void unionType() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unionType_AST = null;
		
		switch ( LA(1) )
		{
		case UNIONALL:
		{
			antlr.collections.AST tmp376_AST = null;
			tmp376_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp376_AST);
			match(UNIONALL);
			unionType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case UNION:
		{
			antlr.collections.AST tmp377_AST = null;
			tmp377_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp377_AST);
			match(UNION);
			unionType_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = unionType_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Two dotted names in parentheses separated by COMMA, then AS and a result column name, for
	/// example (t1.a, t2.a) AS a; all tokens are kept as siblings.
	/// </summary>
	public void unionColumnPair() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unionColumnPair_AST = null;
		antlr.collections.AST tmp378_AST = null;
		tmp378_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp378_AST);
		match(LPAREN);
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp379_AST = null;
		tmp379_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp379_AST);
		match(COMMA);
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp380_AST = null;
		tmp380_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp380_AST);
		match(RPAREN);
		antlr.collections.AST tmp381_AST = null;
		tmp381_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp381_AST);
		match(AS);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		unionColumnPair_AST = (antlr.collections.AST)currentAST.root;
		returnAST = unionColumnPair_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// UNPIVOT becomes the root over a dotted name, FOR, another dotted name, IN and one or more
	/// comma-separated columns. The column list is not enclosed in parentheses.
	/// </summary>
	public void unpivotExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unpivotExpression_AST = null;
		antlr.collections.AST tmp382_AST = null;
		tmp382_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp382_AST);
		match(UNPIVOT);
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp383_AST = null;
		tmp383_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp383_AST);
		match(FOR);
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp384_AST = null;
		tmp384_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp384_AST);
		match(IN);
		unpivotColumn();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					antlr.collections.AST tmp385_AST = null;
					tmp385_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp385_AST);
					match(COMMA);
					unpivotColumn();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop228_breakloop;
				}
				
			}
			_loop228_breakloop:			;
		}    // ( ... )*
		unpivotExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = unpivotExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A dotted column name with an optional AS alias.
	/// </summary>
	public void unpivotColumn() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST unpivotColumn_AST = null;
		
		dbObject();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case AS:
		{
			antlr.collections.AST tmp386_AST = null;
			tmp386_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp386_AST);
			match(AS);
			identifier();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// Tokens that may end an unpivot column: another column, another UNPIVOT, the clauses that
		// follow FROM, or the end of input or of a group.
		case EOF:
		case COMMA:
		case GROUP:
		case ORDER:
		case RPAREN:
		case UNPIVOT:
		case WHERE:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		unpivotColumn_AST = (antlr.collections.AST)currentAST.root;
		returnAST = unpivotColumn_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A plot item is an expression followed by zero or more THEN expressions, or one or more THEN
	/// expressions with no leading expression, each with an optional AS alias. Everything is kept
	/// as flat siblings, so a THEN b AS c yields a, THEN, b, AS, c.
	/// </summary>
	public void plotExpressionItem() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST plotExpressionItem_AST = null;
		
		switch ( LA(1) )
		{
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			expression();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					// Each THEN commits to another expression.
					if ((LA(1) == THEN))
					{
						antlr.collections.AST tmp387_AST = null;
						tmp387_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp387_AST);
						match(THEN);
						expression();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop188_breakloop;
					}
					
				}
				_loop188_breakloop:				;
			}    // ( ... )*
			{
			// Only EOF or COMMA may end an item, so plot items can appear only at top level or in
			// plotExpressionItemList.
			switch ( LA(1) )
			{
			case AS:
			{
				antlr.collections.AST tmp388_AST = null;
				tmp388_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp388_AST);
				match(AS);
				identifier();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			case EOF:
			case COMMA:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			break;
		}
		// Form with no leading expression, such as THEN a THEN b.
		case THEN:
		{
			{ // ( ... )+
			int _cnt191=0;
			for (;;)
			{
				if ((LA(1) == THEN))
				{
					antlr.collections.AST tmp389_AST = null;
					tmp389_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp389_AST);
					match(THEN);
					expression();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					// _cnt191 counts completed THEN pairs; leaving the loop before the first one
					// throws, which enforces at least one.
					if (_cnt191 >= 1) { goto _loop191_breakloop; } else { throw new antlr.NoViableAltException(LT(1), getFilename());; }
				}
				
				_cnt191++;
			}
			_loop191_breakloop:			;
			}    // ( ... )+
			{
			switch ( LA(1) )
			{
			case AS:
			{
				antlr.collections.AST tmp390_AST = null;
				tmp390_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp390_AST);
				match(AS);
				identifier();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			case EOF:
			case COMMA:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		plotExpressionItem_AST = (antlr.collections.AST)currentAST.root;
		returnAST = plotExpressionItem_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Entry rule: one plot expression item and then EOF, without the list or bracket forms of
	/// plotExpression.
	/// </summary>
	public void topLevelPlotExpressionItem() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST topLevelPlotExpressionItem_AST = null;
		
		plotExpressionItem();
		astFactory.addASTChild(ref currentAST, returnAST);
		match(EOF);
		topLevelPlotExpressionItem_AST = (antlr.collections.AST)currentAST.root;
		returnAST = topLevelPlotExpressionItem_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Entry rule: one select item, so an optional alias is allowed, and then EOF. Parsing the
	/// literal 1 here reaches a depth of 12, so a MaxNestingDepth of 11 rejects it.
	/// </summary>
	public void ncfeExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST ncfeExpression_AST = null;
		
		selectItem();
		astFactory.addASTChild(ref currentAST, returnAST);
		match(EOF);
		ncfeExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = ncfeExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// An optional leading NOT, then one operand possibly tested with IN. Only one NOT is taken:
	/// NOT NOT a is rejected because boolExp_ cannot start with NOT, while NOT (NOT a) is accepted.
	/// </summary>
	public void boolExp() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolExp_AST = null;
		
		switch ( LA(1) )
		{
		case NOT:
		{
			antlr.collections.AST tmp391_AST = null;
			tmp391_AST = astFactory.create(LT(1));
			// NOT is made root, so the operand that follows becomes its child: NOT a = b yields
			// NOT(COMP(a, ASSIGNEQUAL, b)).
			astFactory.makeASTRoot(ref currentAST, tmp391_AST);
			match(NOT);
			break;
		}
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		boolExp_in_();
		astFactory.addASTChild(ref currentAST, returnAST);
		boolExp_AST = (antlr.collections.AST)currentAST.root;
		returnAST = boolExp_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one of AND, OR or XOR, returned as a single node.
	/// </summary>
	public void boolLogicOp() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolLogicOp_AST = null;
		
		switch ( LA(1) )
		{
		case AND:
		{
			antlr.collections.AST tmp392_AST = null;
			tmp392_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp392_AST);
			match(AND);
			boolLogicOp_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case OR:
		{
			antlr.collections.AST tmp393_AST = null;
			tmp393_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp393_AST);
			match(OR);
			boolLogicOp_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case XOR:
		{
			antlr.collections.AST tmp394_AST = null;
			tmp394_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp394_AST);
			match(XOR);
			boolLogicOp_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = boolLogicOp_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// An operand optionally followed by [NOT] IN and a parenthesised list, regrouped under an
	/// INEXPR node.
	/// </summary>
	public void boolExp_in_() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolExp__in__AST = null;
		
		boolExp_();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case EOF:
		case AND:
		case AS:
		case ELSE:
		case END:
		case FROM:
		case GROUP:
		case OR:
		case ORDER:
		case THEN:
		case WHEN:
		case XOR:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case RPAREN:
		case GREATERTHAN:
		case RANGULARBRACKET:
		{
			break;
		}
		// NOT after an operand here can only mean NOT IN, because NOT is absent from the end set
		// above; the NOT node stays a child of INEXPR.
		case IN:
		case NOT:
		{
			{
			switch ( LA(1) )
			{
			case NOT:
			{
				antlr.collections.AST tmp395_AST = null;
				tmp395_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp395_AST);
				match(NOT);
				break;
			}
			case IN:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			antlr.collections.AST tmp396_AST = null;
			tmp396_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp396_AST);
			match(IN);
			antlr.collections.AST tmp397_AST = null;
			tmp397_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp397_AST);
			match(LPAREN);
			// List entries are subExpressions, not full expressions, so x IN (1 + 2) is rejected
			// when RPAREN is expected at the PLUS, while x IN ((1 + 2)) is accepted.
			subExpression();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						antlr.collections.AST tmp398_AST = null;
						tmp398_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp398_AST);
						match(COMMA);
						subExpression();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop151_breakloop;
					}
					
				}
				_loop151_breakloop:				;
			}    // ( ... )*
			antlr.collections.AST tmp399_AST = null;
			tmp399_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp399_AST);
			match(RPAREN);
			boolExp__in__AST = (antlr.collections.AST)currentAST.root;
			// Regroups operand, optional NOT, IN, the brackets and the list under a node of type
			// INEXPR with text In: x IN (1, 2) yields INEXPR(x, IN, LPAREN, 1, COMMA, 2, RPAREN).
			boolExp__in__AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(INEXPR,"In")).add(boolExp__in__AST));
			currentAST.root = boolExp__in__AST;
			if (boolExp__in__AST != null && boolExp__in__AST.getFirstChild() != null)
				currentAST.child = boolExp__in__AST.getFirstChild();
			else
				currentAST.child = boolExp__in__AST;
			currentAST.advanceChildToEnd();
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		boolExp__in__AST = (antlr.collections.AST)currentAST.root;
		returnAST = boolExp__in__AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// An operand made of concatenation with an optional comparison or IS test, or a SELECTION
	/// object on its own.
	/// </summary>
	public void boolExp_() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolExp__AST = null;
		
		switch ( LA(1) )
		{
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NULL:
		case RIGHT:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			concat();
			astFactory.addASTChild(ref currentAST, returnAST);
			{
			// A comparison is taken only when the next token is one of the nine operators (79 to
			// 87) and the token after it is in tokenSet_0_. The second-token test is what
			// separates a GREATERTHAN that compares from one that closes the brackets in
			// plotExpression.
			if ((LA(1) >= ASSIGNEQUAL && LA(1) <= GREATERTHAN) && (tokenSet_0_.member(LA(2))))
			{
				comparisonOperator();
				astFactory.addASTChild(ref currentAST, returnAST);
				concat();
				astFactory.addASTChild(ref currentAST, returnAST);
				boolExp__AST = (antlr.collections.AST)currentAST.root;
				// Regroups left operand, operator and right operand under a COMP node with text
				// Comparison. Comparisons do not chain: after a = b, boolExp_in_ finds ASSIGNEQUAL
				// outside its end set and rejects a = b = c.
				boolExp__AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(COMP,"Comparison")).add(boolExp__AST));
				currentAST.root = boolExp__AST;
				if (boolExp__AST != null && boolExp__AST.getFirstChild() != null)
					currentAST.child = boolExp__AST.getFirstChild();
				else
					currentAST.child = boolExp__AST;
				currentAST.advanceChildToEnd();
			}
			else if (LA(1) == IS)
			{
				// IS, an optional NOT and then ERROR or NULL; every one of these tokens is kept as
				// a child of the node created below.
				antlr.collections.AST tmp400_AST = null;
				tmp400_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp400_AST);
				match(IS);
				{
				switch ( LA(1) )
				{
				case NOT:
				{
					antlr.collections.AST tmp401_AST = null;
					tmp401_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp401_AST);
					match(NOT);
					break;
				}
				case ERROR:
				case NULL:
				{
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
				{
				// The final keyword picks the created node type: ERROR gives ISERROR, NULL gives
				// ISNULL.
				switch ( LA(1) )
				{
				case ERROR:
				{
					antlr.collections.AST tmp402_AST = null;
					tmp402_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp402_AST);
					match(ERROR);
					boolExp__AST = (antlr.collections.AST)currentAST.root;
					// x IS ERROR yields ISERROR(x, IS, ERROR), with text IsError on the new node.
					boolExp__AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(ISERROR,"IsError")).add(boolExp__AST));
					currentAST.root = boolExp__AST;
					if (boolExp__AST != null && boolExp__AST.getFirstChild() != null)
						currentAST.child = boolExp__AST.getFirstChild();
					else
						currentAST.child = boolExp__AST;
					currentAST.advanceChildToEnd();
					break;
				}
				case NULL:
				{
					antlr.collections.AST tmp403_AST = null;
					tmp403_AST = astFactory.create(LT(1));
					astFactory.addASTChild(ref currentAST, tmp403_AST);
					match(NULL);
					boolExp__AST = (antlr.collections.AST)currentAST.root;
					// x IS NOT NULL yields ISNULL(x, IS, NOT, NULL), with text IsNull on the new
					// node.
					boolExp__AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(ISNULL,"IsNull")).add(boolExp__AST));
					currentAST.root = boolExp__AST;
					if (boolExp__AST != null && boolExp__AST.getFirstChild() != null)
						currentAST.child = boolExp__AST.getFirstChild();
					else
						currentAST.child = boolExp__AST;
					currentAST.advanceChildToEnd();
					break;
				}
				default:
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				}
				}
			}
			else if ((tokenSet_1_.member(LA(1))) && (tokenSet_2_.member(LA(2)))) {
			}
			else
			{
				// Reached when the next pair of tokens fits neither a comparison, IS, nor the
				// empty branch above, which keeps the operand alone when the first token is in
				// tokenSet_1_ and the second in tokenSet_2_.
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			
			}
			boolExp__AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// A SELECTION object is a complete operand by itself and cannot be compared: SELECTION(a)
		// = b is rejected in boolExp_in_.
		case SELECTION:
		{
			selectionObject();
			astFactory.addASTChild(ref currentAST, returnAST);
			boolExp__AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = boolExp__AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// The smallest operand: a constant, a signed operand, CAST, IF, CASE, a parenthesised
	/// expression or select, a HASH-quoted literal with a name, a tuple comparison, a function call
	/// or a dotted name. The last two share a first token and are told apart by the second.
	/// </summary>
	public void subExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST subExpression_AST = null;
		
		switch ( LA(1) )
		{
		// Literal tokens go to constant.
		case FALSE:
		case NULL:
		case TRUE:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case StringLiteral:
		case HexLiteral:
		{
			constant();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// A sign applies only to the subExpression after it and may repeat, as in - - 1. The sign
		// and operand are returned as siblings with no node of their own, so -a POW b groups as
		// BIOP(MINUS, a, POW, b).
		case PLUS:
		case MINUS:
		{
			plusMinusOperator();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// CAST, IF and CASE each begin with their own keyword, so one token suffices to choose
		// them.
		case CAST:
		{
			castSpecification();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case IF:
		{
			ifExpression();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case CASE:
		{
			caseExpression();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// The parentheses stay in the tree as LPAREN and RPAREN nodes around either an expression
		// or a select statement. In term, (a + b) * c yields BIOP(LPAREN, BIOP(a, PLUS, b),
		// RPAREN, STAR, c).
		case LPAREN:
		{
			antlr.collections.AST tmp404_AST = null;
			tmp404_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp404_AST);
			match(LPAREN);
			{
			switch ( LA(1) )
			{
			case CASE:
			case CAST:
			case FALSE:
			case IF:
			case LEFT:
			case NOT:
			case NULL:
			case RIGHT:
			case SELECTION:
			case TRUE:
			case HASH:
			case LPAREN:
			case LANGULARBRACKET:
			case PLUS:
			case MINUS:
			case Integer:
			case Real:
			case Float:
			case Decimal:
			case Long:
			case NonQuotedIdentifier:
			case QuotedIdentifier:
			case StringLiteral:
			case HexLiteral:
			{
				expression();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			case SELECT:
			{
				selectStatement();
				astFactory.addASTChild(ref currentAST, returnAST);
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			antlr.collections.AST tmp405_AST = null;
			tmp405_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp405_AST);
			match(RPAREN);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// HASH, a StringLiteral, HASH and then an identifier, all kept as siblings.
		case HASH:
		{
			antlr.collections.AST tmp406_AST = null;
			tmp406_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp406_AST);
			match(HASH);
			antlr.collections.AST tmp407_AST = null;
			tmp407_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp407_AST);
			match(StringLiteral);
			antlr.collections.AST tmp408_AST = null;
			tmp408_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp408_AST);
			match(HASH);
			identifier();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		// LANGULARBRACKET always starts a tuple comparison, so a tuple is accepted as an operand
		// only when an IN test follows it.
		case LANGULARBRACKET:
		{
			tuplesComparison();
			astFactory.addASTChild(ref currentAST, returnAST);
			subExpression_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			// LEFT, RIGHT or a plain identifier followed by HASH, NAMESPACE or LPAREN is a
			// function call. LEFT and RIGHT are accepted only in this form, so either word alone
			// as a column name is rejected.
			if ((LA(1) == LEFT || LA(1) == RIGHT || LA(1) == NonQuotedIdentifier) && (LA(2) == HASH || LA(2) == NAMESPACE || LA(2) == LPAREN))
			{
				function();
				astFactory.addASTChild(ref currentAST, returnAST);
				subExpression_AST = (antlr.collections.AST)currentAST.root;
			}
			else if ((LA(1) == NonQuotedIdentifier || LA(1) == QuotedIdentifier) && (tokenSet_3_.member(LA(2))))
			{
				// An identifier whose following token is in tokenSet_3_ is read as a dotted name.
				dbObject();
				astFactory.addASTChild(ref currentAST, returnAST);
				subExpression_AST = (antlr.collections.AST)currentAST.root;
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			break;
		}
		returnAST = subExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Additive operands joined by CONCAT, grouped to the right: a CONCAT b CONCAT c yields BIOP(a,
	/// CONCAT, BIOP(b, CONCAT, c)).
	/// </summary>
	public void concat() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST concat_AST = null;
		
		additive();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case CONCAT:
		{
			concat_AST = (antlr.collections.AST)currentAST.root;
			// The left operand is regrouped under a new BIOP node before the operator is added,
			// and the recursive call's result then becomes its last child.
			concat_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(BIOP,"Expression")).add(concat_AST));
			currentAST.root = concat_AST;
			if (concat_AST != null && concat_AST.getFirstChild() != null)
				currentAST.child = concat_AST.getFirstChild();
			else
				currentAST.child = concat_AST;
			currentAST.advanceChildToEnd();
			concatOperator();
			astFactory.addASTChild(ref currentAST, returnAST);
			concat();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// Tokens that may follow a concatenation: comparison operators, IS, IN and NOT for
		// boolExp_ and boolExp_in_, logical operators and every token that can end an expression.
		case EOF:
		case AND:
		case AS:
		case ASSIGNEQUAL:
		case ELSE:
		case END:
		case FROM:
		case GREATERTHAN:
		case GREATERTHANOREQUALTO:
		case GROUP:
		case IN:
		case IS:
		case LESSTHAN:
		case LESSTHANOREQUALTO:
		case NOT:
		case NOTEQUAL1:
		case NOTEQUAL2:
		case NULLEQUAL:
		case OR:
		case ORDER:
		case RXEQUAL:
		case THEN:
		case WHEN:
		case XOR:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case RPAREN:
		case RANGULARBRACKET:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		concat_AST = (antlr.collections.AST)currentAST.root;
		returnAST = concat_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one of the nine comparison tokens (79 to 87), returned as a single node; boolExp_
	/// calls it only after its range test has passed.
	/// </summary>
	public void comparisonOperator() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST comparisonOperator_AST = null;
		
		switch ( LA(1) )
		{
		case ASSIGNEQUAL:
		{
			antlr.collections.AST tmp409_AST = null;
			tmp409_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp409_AST);
			match(ASSIGNEQUAL);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case NOTEQUAL1:
		{
			antlr.collections.AST tmp410_AST = null;
			tmp410_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp410_AST);
			match(NOTEQUAL1);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case NOTEQUAL2:
		{
			antlr.collections.AST tmp411_AST = null;
			tmp411_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp411_AST);
			match(NOTEQUAL2);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case NULLEQUAL:
		{
			antlr.collections.AST tmp412_AST = null;
			tmp412_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp412_AST);
			match(NULLEQUAL);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case LESSTHANOREQUALTO:
		{
			antlr.collections.AST tmp413_AST = null;
			tmp413_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp413_AST);
			match(LESSTHANOREQUALTO);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case LESSTHAN:
		{
			antlr.collections.AST tmp414_AST = null;
			tmp414_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp414_AST);
			match(LESSTHAN);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case GREATERTHANOREQUALTO:
		{
			antlr.collections.AST tmp415_AST = null;
			tmp415_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp415_AST);
			match(GREATERTHANOREQUALTO);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case GREATERTHAN:
		{
			antlr.collections.AST tmp416_AST = null;
			tmp416_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp416_AST);
			match(GREATERTHAN);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case RXEQUAL:
		{
			antlr.collections.AST tmp417_AST = null;
			tmp417_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp417_AST);
			match(RXEQUAL);
			comparisonOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = comparisonOperator_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// SELECTION, LPAREN, one identifier, an optional COMMA and second identifier, then RPAREN, all
	/// as siblings; a third name is rejected.
	/// </summary>
	public void selectionObject() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST selectionObject_AST = null;
		antlr.collections.AST tmp418_AST = null;
		tmp418_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp418_AST);
		match(SELECTION);
		antlr.collections.AST tmp419_AST = null;
		tmp419_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp419_AST);
		match(LPAREN);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case COMMA:
		{
			antlr.collections.AST tmp420_AST = null;
			tmp420_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp420_AST);
			match(COMMA);
			identifier();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp421_AST = null;
		tmp421_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp421_AST);
		match(RPAREN);
		selectionObject_AST = (antlr.collections.AST)currentAST.root;
		returnAST = selectionObject_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Terms joined by PLUS or MINUS, grouped to the left. For a + b - c the first pass makes
	/// BIOP(a, PLUS, b); the second pass wraps that node before adding MINUS and c, giving
	/// BIOP(BIOP(a, PLUS, b), MINUS, c).
	/// </summary>
	public void additive() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST additive_AST = null;
		
		term();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == PLUS || LA(1) == MINUS))
				{
					additive_AST = (antlr.collections.AST)currentAST.root;
					// Wrapping inside the loop, before each operator is added, is what produces
					// the left grouping; wrapping once after the loop would give one flat node a,
					// PLUS, b, MINUS, c.
					additive_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(BIOP,"Expression")).add(additive_AST));
					currentAST.root = additive_AST;
					if (additive_AST != null && additive_AST.getFirstChild() != null)
						currentAST.child = additive_AST.getFirstChild();
					else
						currentAST.child = additive_AST;
					currentAST.advanceChildToEnd();
					plusMinusOperator();
					astFactory.addASTChild(ref currentAST, returnAST);
					term();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop156_breakloop;
				}
				
			}
			_loop156_breakloop:			;
		}    // ( ... )*
		additive_AST = (antlr.collections.AST)currentAST.root;
		returnAST = additive_AST;
		_nestingDepth--;
	}
	
	public void concatOperator() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST concatOperator_AST = null;
		antlr.collections.AST tmp422_AST = null;
		tmp422_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp422_AST);
		match(CONCAT);
		concatOperator_AST = (antlr.collections.AST)currentAST.root;
		returnAST = concatOperator_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Powers joined by STAR, DIVIDE or MOD, grouped to the left by the same wrap-then-append loop
	/// as additive, and binding tighter than PLUS and MINUS: a + b * c groups the product first.
	/// </summary>
	public void term() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST term_AST = null;
		
		power();
		astFactory.addASTChild(ref currentAST, returnAST);
		{ // ( ... )*
			for (;;)
			{
				// Any of the three multiplicative tokens continues the loop; timesDivideOperator
				// then consumes that same token.
				if ((LA(1) == DIVIDE || LA(1) == STAR || LA(1) == MOD))
				{
					term_AST = (antlr.collections.AST)currentAST.root;
					term_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(BIOP,"Expression")).add(term_AST));
					currentAST.root = term_AST;
					if (term_AST != null && term_AST.getFirstChild() != null)
						currentAST.child = term_AST.getFirstChild();
					else
						currentAST.child = term_AST;
					currentAST.advanceChildToEnd();
					timesDivideOperator();
					astFactory.addASTChild(ref currentAST, returnAST);
					power();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					goto _loop160_breakloop;
				}
				
			}
			_loop160_breakloop:			;
		}    // ( ... )*
		term_AST = (antlr.collections.AST)currentAST.root;
		returnAST = term_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one PLUS or MINUS; used as the binary operator in additive and as the prefix sign in
	/// subExpression.
	/// </summary>
	public void plusMinusOperator() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST plusMinusOperator_AST = null;
		
		switch ( LA(1) )
		{
		case PLUS:
		{
			antlr.collections.AST tmp423_AST = null;
			tmp423_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp423_AST);
			match(PLUS);
			plusMinusOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case MINUS:
		{
			antlr.collections.AST tmp424_AST = null;
			tmp424_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp424_AST);
			match(MINUS);
			plusMinusOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = plusMinusOperator_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A subExpression optionally followed by POW and another power, grouped to the right: a POW b
	/// POW c yields BIOP(a, POW, BIOP(b, POW, c)).
	/// </summary>
	public void power() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST power_AST = null;
		
		subExpression();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case POW:
		{
			power_AST = (antlr.collections.AST)currentAST.root;
			power_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(BIOP,"Expression")).add(power_AST));
			currentAST.root = power_AST;
			if (power_AST != null && power_AST.getFirstChild() != null)
				currentAST.child = power_AST.getFirstChild();
			else
				currentAST.child = power_AST;
			currentAST.advanceChildToEnd();
			powerOperator();
			astFactory.addASTChild(ref currentAST, returnAST);
			power();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		// Tokens that may follow a power: arithmetic and concatenation operators for the enclosing
		// rules, comparisons and everything that can end an expression.
		case EOF:
		case AND:
		case AS:
		case ASSIGNEQUAL:
		case DIVIDE:
		case ELSE:
		case END:
		case FROM:
		case GREATERTHAN:
		case GREATERTHANOREQUALTO:
		case GROUP:
		case IN:
		case IS:
		case LESSTHAN:
		case LESSTHANOREQUALTO:
		case MINUS:
		case MOD:
		case NOT:
		case NOTEQUAL1:
		case NOTEQUAL2:
		case NULLEQUAL:
		case OR:
		case ORDER:
		case PLUS:
		case RXEQUAL:
		case STAR:
		case THEN:
		case WHEN:
		case XOR:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case RPAREN:
		case CONCAT:
		case RANGULARBRACKET:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		power_AST = (antlr.collections.AST)currentAST.root;
		returnAST = power_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one of STAR, DIVIDE or MOD, returned as a single node.
	/// </summary>
	public void timesDivideOperator() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST timesDivideOperator_AST = null;
		
		switch ( LA(1) )
		{
		case STAR:
		{
			antlr.collections.AST tmp425_AST = null;
			tmp425_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp425_AST);
			match(STAR);
			timesDivideOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case DIVIDE:
		{
			antlr.collections.AST tmp426_AST = null;
			tmp426_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp426_AST);
			match(DIVIDE);
			timesDivideOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case MOD:
		{
			antlr.collections.AST tmp427_AST = null;
			tmp427_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp427_AST);
			match(MOD);
			timesDivideOperator_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = timesDivideOperator_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Consumes the POW token that power has already seen.
	/// </summary>
	public void powerOperator() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST powerOperator_AST = null;
		antlr.collections.AST tmp428_AST = null;
		tmp428_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp428_AST);
		match(POW);
		powerOperator_AST = (antlr.collections.AST)currentAST.root;
		returnAST = powerOperator_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A function call: a name, an optional HASH-delimited list of plain identifiers, a
	/// parenthesised argument list that may be empty, and an optional OVER part. Everything is
	/// regrouped under a FUNCTION node, so f(x, y) yields FUNCTION(f, LPAREN, x, COMMA, y, RPAREN).
	/// </summary>
	public void function() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST function_AST = null;
		
		// The name is LEFT, RIGHT or a plain identifier. Only a plain identifier may take a
		// NAMESPACE part, so LEFT NAMESPACE x( is rejected even though subExpression chose this
		// rule.
		switch ( LA(1) )
		{
		case LEFT:
		{
			antlr.collections.AST tmp429_AST = null;
			tmp429_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp429_AST);
			match(LEFT);
			break;
		}
		case RIGHT:
		{
			antlr.collections.AST tmp430_AST = null;
			tmp430_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp430_AST);
			match(RIGHT);
			break;
		}
		case NonQuotedIdentifier:
		{
			antlr.collections.AST tmp431_AST = null;
			tmp431_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp431_AST);
			match(NonQuotedIdentifier);
			{
			// NAMESPACE and a second plain identifier qualify the name; both are kept as nodes.
			switch ( LA(1) )
			{
			case NAMESPACE:
			{
				antlr.collections.AST tmp475_AST = null;
				tmp475_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp475_AST);
				match(NAMESPACE);
				antlr.collections.AST tmp476_AST = null;
				tmp476_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp476_AST);
				match(NonQuotedIdentifier);
				break;
			}
			case HASH:
			case LPAREN:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		{
		// Optional HASH-delimited part holding zero or more comma-separated plain identifiers;
		// f##(x) is accepted with an empty list.
		switch ( LA(1) )
		{
		case HASH:
		{
			antlr.collections.AST tmp432_AST = null;
			tmp432_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp432_AST);
			match(HASH);
			{
			switch ( LA(1) )
			{
			case NonQuotedIdentifier:
			{
				antlr.collections.AST tmp433_AST = null;
				tmp433_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp433_AST);
				match(NonQuotedIdentifier);
				{ // ( ... )*
					for (;;)
					{
						if ((LA(1) == COMMA))
						{
							antlr.collections.AST tmp434_AST = null;
							tmp434_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp434_AST);
							match(COMMA);
							antlr.collections.AST tmp435_AST = null;
							tmp435_AST = astFactory.create(LT(1));
							astFactory.addASTChild(ref currentAST, tmp435_AST);
							match(NonQuotedIdentifier);
						}
						else
						{
							goto _loop172_breakloop;
						}
						
					}
					_loop172_breakloop:					;
				}    // ( ... )*
				break;
			}
			case HASH:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			antlr.collections.AST tmp436_AST = null;
			tmp436_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp436_AST);
			match(HASH);
			break;
		}
		case LPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp437_AST = null;
		tmp437_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp437_AST);
		match(LPAREN);
		{
		// RPAREN right after LPAREN allows a call with no arguments.
		switch ( LA(1) )
		{
		case CASE:
		case CAST:
		case DISTINCT:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			{
			switch ( LA(1) )
			{
			// DISTINCT is allowed only before the first argument: f(DISTINCT a, b) is accepted,
			// f(a, DISTINCT b) is not.
			case DISTINCT:
			{
				antlr.collections.AST tmp438_AST = null;
				tmp438_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp438_AST);
				match(DISTINCT);
				break;
			}
			case CASE:
			case CAST:
			case FALSE:
			case IF:
			case LEFT:
			case NOT:
			case NULL:
			case RIGHT:
			case SELECTION:
			case TRUE:
			case HASH:
			case LPAREN:
			case LANGULARBRACKET:
			case PLUS:
			case MINUS:
			case Integer:
			case Real:
			case Float:
			case Decimal:
			case Long:
			case NonQuotedIdentifier:
			case QuotedIdentifier:
			case StringLiteral:
			case HexLiteral:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			expression();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						antlr.collections.AST tmp439_AST = null;
						tmp439_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp439_AST);
						match(COMMA);
						expression();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop178_breakloop;
					}
					
				}
				_loop178_breakloop:				;
			}    // ( ... )*
			break;
		}
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp440_AST = null;
		tmp440_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp440_AST);
		match(RPAREN);
		{
		// OVER may follow the closing parenthesis; the empty case lists every token that can
		// follow an operand.
		switch ( LA(1) )
		{
		case OVER:
		{
			antlr.collections.AST tmp441_AST = null;
			tmp441_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp441_AST);
			match(OVER);
			{
			// After OVER, a parenthesised over clause is checked first, then an unparenthesised
			// call such as g(x), then a dotted name.
			if (LA(1) == LPAREN)
			{
				antlr.collections.AST tmp442_AST = null;
				tmp442_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp442_AST);
				match(LPAREN);
				over();
				astFactory.addASTChild(ref currentAST, returnAST);
				antlr.collections.AST tmp443_AST = null;
				tmp443_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp443_AST);
				match(RPAREN);
			}
			else if ((LA(1) == NonQuotedIdentifier) && (LA(2) == LPAREN)) {
				// A plain identifier followed by LPAREN is read as a call here, not as the start
				// of a dotted name.
				overFunctionCall();
				astFactory.addASTChild(ref currentAST, returnAST);
			}
			else if ((LA(1) == NonQuotedIdentifier || LA(1) == QuotedIdentifier) && (tokenSet_3_.member(LA(2)))) {
				// A dotted name after OVER is taken when the second token is in tokenSet_3_, the
				// same test subExpression uses.
				dbObject();
				astFactory.addASTChild(ref currentAST, returnAST);
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			
			}
			break;
		}
		case EOF:
		case AND:
		case AS:
		case ASSIGNEQUAL:
		case DIVIDE:
		case ELSE:
		case END:
		case FROM:
		case GREATERTHAN:
		case GREATERTHANOREQUALTO:
		case GROUP:
		case IN:
		case IS:
		case LESSTHAN:
		case LESSTHANOREQUALTO:
		case MINUS:
		case MOD:
		case NOT:
		case NOTEQUAL1:
		case NOTEQUAL2:
		case NULLEQUAL:
		case OR:
		case ORDER:
		case PLUS:
		case POW:
		case RXEQUAL:
		case STAR:
		case THEN:
		case WHEN:
		case XOR:
		case NEST:
		case CROSS:
		case DOTTED:
		case COMMA:
		case RPAREN:
		case CONCAT:
		case RANGULARBRACKET:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		function_AST = (antlr.collections.AST)currentAST.root;
		// The FUNCTION node with text function is created after the OVER part is parsed, so OVER
		// and its contents are also children of the call.
		function_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(FUNCTION,"function")).add(function_AST));
		currentAST.root = function_AST;
		if (function_AST != null && function_AST.getFirstChild() != null)
			currentAST.child = function_AST.getFirstChild();
		else
			currentAST.child = function_AST;
		currentAST.advanceChildToEnd();
		function_AST = (antlr.collections.AST)currentAST.root;
		returnAST = function_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// CAST becomes the root over LPAREN, the expression, AS, a type name and RPAREN. The type is
	/// parsed as one identifier, so a type with extra tokens after its name is rejected.
	/// </summary>
	public void castSpecification() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST castSpecification_AST = null;
		antlr.collections.AST tmp444_AST = null;
		tmp444_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp444_AST);
		match(CAST);
		antlr.collections.AST tmp445_AST = null;
		tmp445_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp445_AST);
		match(LPAREN);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp446_AST = null;
		tmp446_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp446_AST);
		match(AS);
		identifier();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp447_AST = null;
		tmp447_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp447_AST);
		match(RPAREN);
		castSpecification_AST = (antlr.collections.AST)currentAST.root;
		returnAST = castSpecification_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// IF becomes the root over LPAREN, the condition, COMMA, a second expression, an optional
	/// COMMA and third expression, and RPAREN; two or three arguments are accepted, and a fourth is
	/// rejected at RPAREN.
	/// </summary>
	public void ifExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST ifExpression_AST = null;
		antlr.collections.AST tmp448_AST = null;
		tmp448_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp448_AST);
		match(IF);
		antlr.collections.AST tmp449_AST = null;
		tmp449_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp449_AST);
		match(LPAREN);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp450_AST = null;
		tmp450_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp450_AST);
		match(COMMA);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		// A second COMMA adds the optional third argument; otherwise RPAREN must follow.
		switch ( LA(1) )
		{
		case COMMA:
		{
			antlr.collections.AST tmp451_AST = null;
			tmp451_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp451_AST);
			match(COMMA);
			expression();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp452_AST = null;
		tmp452_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp452_AST);
		match(RPAREN);
		ifExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = ifExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// CASE, then either an operand and one or more WHEN clauses (simple form) or WHEN clauses
	/// directly (searched form), then an optional ELSE and END. CASE x WHEN 1 THEN 2 ELSE 3 END
	/// yields SIMPLECASE(CASE, x, WHEN(1, THEN, 2), ELSE(3), END).
	/// </summary>
	public void caseExpression() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST caseExpression_AST = null;
		antlr.collections.AST tmp453_AST = null;
		tmp453_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp453_AST);
		match(CASE);
		{
		// The form is decided by one token: WHEN picks the searched form, and any token that can
		// begin an expression picks the simple form, whose operand then ends at WHEN.
		switch ( LA(1) )
		{
		case CASE:
		case CAST:
		case FALSE:
		case IF:
		case LEFT:
		case NOT:
		case NULL:
		case RIGHT:
		case SELECTION:
		case TRUE:
		case HASH:
		case LPAREN:
		case LANGULARBRACKET:
		case PLUS:
		case MINUS:
		case Integer:
		case Real:
		case Float:
		case Decimal:
		case Long:
		case NonQuotedIdentifier:
		case QuotedIdentifier:
		case StringLiteral:
		case HexLiteral:
		{
			expression();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )+
			// _cnt210 counts WHEN clauses; leaving the loop before the first one throws, so a
			// simple CASE needs at least one WHEN.
			int _cnt210=0;
			for (;;)
			{
				if ((LA(1) == WHEN))
				{
					whenClause();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					if (_cnt210 >= 1) { goto _loop210_breakloop; } else { throw new antlr.NoViableAltException(LT(1), getFilename());; }
				}
				
				_cnt210++;
			}
			_loop210_breakloop:			;
			}    // ( ... )+
			caseExpression_AST = (antlr.collections.AST)currentAST.root;
			// The SIMPLECASE node is created without text. Because it wraps before ELSE and END
			// are parsed, advanceChildToEnd makes those two become its last children.
			caseExpression_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(SIMPLECASE)).add(caseExpression_AST));
			currentAST.root = caseExpression_AST;
			if (caseExpression_AST != null && caseExpression_AST.getFirstChild() != null)
				currentAST.child = caseExpression_AST.getFirstChild();
			else
				currentAST.child = caseExpression_AST;
			currentAST.advanceChildToEnd();
			break;
		}
		case WHEN:
		{
			{ // ( ... )+
			int _cnt213=0;
			for (;;)
			{
				if ((LA(1) == WHEN))
				{
					whenClause();
					astFactory.addASTChild(ref currentAST, returnAST);
				}
				else
				{
					if (_cnt213 >= 1) { goto _loop213_breakloop; } else { throw new antlr.NoViableAltException(LT(1), getFilename());; }
				}
				
				_cnt213++;
			}
			_loop213_breakloop:			;
			}    // ( ... )+
			caseExpression_AST = (antlr.collections.AST)currentAST.root;
			// Same regrouping for the searched form under a SEARCHEDCASE node; the loop above
			// likewise requires at least one WHEN.
			caseExpression_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(SEARCHEDCASE)).add(caseExpression_AST));
			currentAST.root = caseExpression_AST;
			if (caseExpression_AST != null && caseExpression_AST.getFirstChild() != null)
				currentAST.child = caseExpression_AST.getFirstChild();
			else
				currentAST.child = caseExpression_AST;
			currentAST.advanceChildToEnd();
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		{
		// At most one ELSE, and END is always required.
		switch ( LA(1) )
		{
		case ELSE:
		{
			elseClause();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case END:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp454_AST = null;
		tmp454_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp454_AST);
		match(END);
		caseExpression_AST = (antlr.collections.AST)currentAST.root;
		returnAST = caseExpression_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A tuple, an optional NOT, IN and a parenthesised select statement or comma-separated tuples,
	/// for example &lt;a, b&gt; IN (&lt;1, 2&gt;, &lt;3, 4&gt;). Unlike boolExp_in_, no INEXPR node
	/// is created; the parts stay siblings.
	/// </summary>
	public void tuplesComparison() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST tuplesComparison_AST = null;
		
		tuple();
		astFactory.addASTChild(ref currentAST, returnAST);
		{
		switch ( LA(1) )
		{
		case IN:
		{
			break;
		}
		case NOT:
		{
			antlr.collections.AST tmp455_AST = null;
			tmp455_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp455_AST);
			match(NOT);
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp456_AST = null;
		tmp456_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp456_AST);
		match(IN);
		antlr.collections.AST tmp457_AST = null;
		tmp457_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp457_AST);
		match(LPAREN);
		{
		// The list after IN is either one select statement or tuples; plain expressions are
		// rejected.
		switch ( LA(1) )
		{
		case SELECT:
		{
			selectStatement();
			astFactory.addASTChild(ref currentAST, returnAST);
			break;
		}
		case LANGULARBRACKET:
		{
			tuple();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						antlr.collections.AST tmp458_AST = null;
						tmp458_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp458_AST);
						match(COMMA);
						tuple();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop227_breakloop;
					}
					
				}
				_loop227_breakloop:				;
			}    // ( ... )*
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp459_AST = null;
		tmp459_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp459_AST);
		match(RPAREN);
		tuplesComparison_AST = (antlr.collections.AST)currentAST.root;
		returnAST = tuplesComparison_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// LANGULARBRACKET, a select list and RANGULARBRACKET, so each element may carry an AS alias.
	/// </summary>
	public void tuple() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST tuple_AST = null;
		antlr.collections.AST tmp460_AST = null;
		tmp460_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp460_AST);
		match(LANGULARBRACKET);
		selectList();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp461_AST = null;
		tmp461_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp461_AST);
		match(RANGULARBRACKET);
		tuple_AST = (antlr.collections.AST)currentAST.root;
		returnAST = tuple_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Contents of OVER parentheses: a single call such as g(x), or one or more comma-separated
	/// dotted names. A call cannot be followed by more entries, so (g(x), a) is rejected at the
	/// COMMA.
	/// </summary>
	public void over() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST over_AST = null;
		
		// A plain identifier followed by LPAREN is a call; an identifier followed by DOT, COMMA or
		// RPAREN begins a name list.
		if ((LA(1) == NonQuotedIdentifier) && (LA(2) == LPAREN))
		{
			overFunctionCall();
			astFactory.addASTChild(ref currentAST, returnAST);
			over_AST = (antlr.collections.AST)currentAST.root;
		}
		else if ((LA(1) == NonQuotedIdentifier || LA(1) == QuotedIdentifier) && (LA(2) == DOT || LA(2) == COMMA || LA(2) == RPAREN)) {
			dbObject();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						antlr.collections.AST tmp462_AST = null;
						tmp462_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp462_AST);
						match(COMMA);
						dbObject();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop221_breakloop;
					}
					
				}
				_loop221_breakloop:				;
			}    // ( ... )*
			over_AST = (antlr.collections.AST)currentAST.root;
		}
		else
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		
		returnAST = over_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// A plain identifier, LPAREN, zero or more comma-separated arguments and RPAREN, regrouped
	/// under a FUNCTION node with text function like a normal call, but with simpler arguments.
	/// </summary>
	public void overFunctionCall() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST overFunctionCall_AST = null;
		antlr.collections.AST tmp463_AST = null;
		tmp463_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp463_AST);
		match(NonQuotedIdentifier);
		antlr.collections.AST tmp464_AST = null;
		tmp464_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp464_AST);
		match(LPAREN);
		{
		// The case list holds every token that can begin an argument; RPAREN allows an empty
		// argument list.
		switch ( LA(1) )
		{
		case NonQuotedIdentifier:
		case MINUS:
		case Integer:
		case QuotedIdentifier:
		case StringLiteral:
		{
			overFunctionArgument();
			astFactory.addASTChild(ref currentAST, returnAST);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						antlr.collections.AST tmp465_AST = null;
						tmp465_AST = astFactory.create(LT(1));
						astFactory.addASTChild(ref currentAST, tmp465_AST);
						match(COMMA);
						overFunctionArgument();
						astFactory.addASTChild(ref currentAST, returnAST);
					}
					else
					{
						goto _loop229_breakloop;
					}
					
				}
				_loop229_breakloop:				;
			}    // ( ... )*
			break;
		}
		case RPAREN:
		{
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		}
		antlr.collections.AST tmp466_AST = null;
		tmp466_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp466_AST);
		match(RPAREN);
		overFunctionCall_AST = (antlr.collections.AST)currentAST.root;
		// The same regrouping as in function; since nothing follows RPAREN here, the FUNCTION node
		// covers the whole call.
		overFunctionCall_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.ASTArray(2)).add(astFactory.create(FUNCTION,"function")).add(overFunctionCall_AST));
		currentAST.root = overFunctionCall_AST;
		if (overFunctionCall_AST != null && overFunctionCall_AST.getFirstChild() != null)
			currentAST.child = overFunctionCall_AST.getFirstChild();
		else
			currentAST.child = overFunctionCall_AST;
		currentAST.advanceChildToEnd();
		overFunctionCall_AST = (antlr.collections.AST)currentAST.root;
		returnAST = overFunctionCall_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// One argument: an Integer with an optional MINUS, a StringLiteral, a nested call, or a dotted
	/// name. The MINUS is kept as its own node, so -1 yields MINUS, 1.
	/// </summary>
	public void overFunctionArgument() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST overFunctionArgument_AST = null;
		
		switch ( LA(1) )
		{
		// Only a literal integer may be negated; a minus before a name or string is rejected.
		case Integer:
		case MINUS:
		{
			{
			switch ( LA(1) )
			{
			case MINUS:
			{
				antlr.collections.AST tmp467_AST = null;
				tmp467_AST = astFactory.create(LT(1));
				astFactory.addASTChild(ref currentAST, tmp467_AST);
				match(MINUS);
				break;
			}
			case Integer:
			{
				break;
			}
			default:
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			}
			antlr.collections.AST tmp468_AST = null;
			tmp468_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp468_AST);
			match(Integer);
			overFunctionArgument_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case StringLiteral:
		{
			antlr.collections.AST tmp469_AST = null;
			tmp469_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp469_AST);
			match(StringLiteral);
			overFunctionArgument_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			// Calls nest to any depth through overFunctionCall, each level adding to
			// _nestingDepth.
			if ((LA(1) == NonQuotedIdentifier) && (LA(2) == LPAREN))
			{
				overFunctionCall();
				astFactory.addASTChild(ref currentAST, returnAST);
				overFunctionArgument_AST = (antlr.collections.AST)currentAST.root;
			}
			else if ((LA(1) == NonQuotedIdentifier || LA(1) == QuotedIdentifier) && (LA(2) == DOT || LA(2) == COMMA || LA(2) == RPAREN)) {
				dbObject();
				astFactory.addASTChild(ref currentAST, returnAST);
				overFunctionArgument_AST = (antlr.collections.AST)currentAST.root;
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			}
			break;
		}
		returnAST = overFunctionArgument_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// WHEN becomes the root over the condition, THEN and the result: WHEN(cond, THEN, result).
	/// </summary>
	public void whenClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST whenClause_AST = null;
		antlr.collections.AST tmp470_AST = null;
		tmp470_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp470_AST);
		match(WHEN);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		antlr.collections.AST tmp471_AST = null;
		tmp471_AST = astFactory.create(LT(1));
		astFactory.addASTChild(ref currentAST, tmp471_AST);
		match(THEN);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		whenClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = whenClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// ELSE becomes the root over one result expression.
	/// </summary>
	public void elseClause() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST elseClause_AST = null;
		antlr.collections.AST tmp472_AST = null;
		tmp472_AST = astFactory.create(LT(1));
		astFactory.makeASTRoot(ref currentAST, tmp472_AST);
		match(ELSE);
		expression();
		astFactory.addASTChild(ref currentAST, returnAST);
		elseClause_AST = (antlr.collections.AST)currentAST.root;
		returnAST = elseClause_AST;
		_nestingDepth--;
	}
	
	/// <summary>
	/// Exactly one TRUE or FALSE token, returned as a single node.
	/// </summary>
	public void booleanConstant() //throws RecognitionException, TokenStreamException
{
  _nestingDepth++;
  if (_nestingDepth > MaxNestingDepth)
  {
    throw new ExpressionTooDeepException();
  }
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST booleanConstant_AST = null;
		
		switch ( LA(1) )
		{
		case TRUE:
		{
			antlr.collections.AST tmp473_AST = null;
			tmp473_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp473_AST);
			match(TRUE);
			booleanConstant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		case FALSE:
		{
			antlr.collections.AST tmp474_AST = null;
			tmp474_AST = astFactory.create(LT(1));
			astFactory.addASTChild(ref currentAST, tmp474_AST);
			match(FALSE);
			booleanConstant_AST = (antlr.collections.AST)currentAST.root;
			break;
		}
		default:
		{
			throw new antlr.NoViableAltException(LT(1), getFilename());
		}
		}
		returnAST = booleanConstant_AST;
		_nestingDepth--;
	}
	
	
	/// <summary>
	/// Creates a factory only when none is assigned yet, then applies the node type limit to
	/// whichever factory is used.
	/// </summary>
	private void initializeFactory()
	{
		if (astFactory == null)
		{
			astFactory = new antlr.ASTFactory();
		}
		initializeASTFactory( astFactory );
	}
	/// <summary>
	/// Tells the factory the highest node type this parser uses, 124, which is SEARCHEDCASE.
	/// </summary>
	public static void initializeASTFactory( antlr.ASTFactory factory )
	{
		factory.setMaxNodeType(124);
	}
	
	
	/// <summary>
	/// Display names indexed by token type: entry i names the constant with value i, from 0 to
	/// SEARCHEDCASE at 124. Positions 0 and 2, which have no constant, hold placeholder names.
	/// </summary>
	public static readonly string[] tokenNames_ = new string[] {
		@"""<0>""",
		@"""EOF""",
		@"""<2>""",
		@"""NULL_TREE_LOOKAHEAD""",
		@"""asc""",
		@"""and""",
		@"""as""",
		@"""by""",
		@"""case""",
		@"""cast""",
		@"""create""",
		@"""distinct""",
		@"""desc""",
		@"""else""",
		@"""end""",
		@"""error""",
		@"""false""",
		@"""for""",
		@"""from""",
		@"""full""",
		@"""group""",
		@"""if""",
		@"""in""",
		@"""inner""",
		@"""is""",
		@"""join""",
		@"""left""",
		@"""not""",
		@"""notaggregated""",
		@"""null""",
		@"""on""",
		@"""or""",
		@"""order""",
		@"""outer""",
		@"""over""",
		@"""right""",
		@"""select""",
		@"""selection""",
		@"""then""",
		@"""true""",
		@"""unpivot""",
		@"""view""",
		@"""when""",
		@"""where""",
		@"""xor""",
		@"""pivot""",
		@"""table""",
		@"""like""",
		@"""between""",
		@"""constraint""",
		@"""foreign""",
		@"""EXCEPT""",
		@"""natural""",
		@"""having""",
		@"""key""",
		@"""leading""",
		@"""limit""",
		@"""while""",
		@"""set""",
		@"""to""",
		@"""unionall""",
		@"""union""",
		@"""inlinetable""",
		@"""unique""",
		@"""with""",
		@"""without""",
		@"""hierarchy""",
		@"""level""",
		@"""nested""",
		@"""nest""",
		@"""cross""",
		@"""dot""",
		@"""derived""",
		@"""cached""",
		@"""top""",
		@"""single""",
		@"""match""",
		@"""DOT""",
		@"""COMMA""",
		@"""ASSIGNEQUAL""",
		@"""NOTEQUAL1""",
		@"""NOTEQUAL2""",
		@"""NULLEQUAL""",
		@"""LESSTHANOREQUALTO""",
		@"""LESSTHAN""",
		@"""GREATERTHANOREQUALTO""",
		@"""RXEQUAL""",
		@"""GREATERTHAN""",
		@"""HASH""",
		@"""POW""",
		@"""NAMESPACE""",
		@"""LPAREN""",
		@"""RPAREN""",
		@"""LANGULARBRACKET""",
		@"""RANGULARBRACKET""",
		@"""DIVIDE""",
		@"""PLUS""",
		@"""MINUS""",
		@"""STAR""",
		@"""MOD""",
		@"""CONCAT""",
		@"""CommentSlash""",
		@"""Whitespace""",
		@"""NewLine""",
		@"""Letter""",
		@"""Digit""",
		@"""Integer""",
		@"""Real""",
		@"""Float""",
		@"""Decimal""",
		@"""Long""",
		@"""Exponent""",
		@"""Number""",
		@"""NonQuotedIdentifier""",
		@"""QuotedIdentifier""",
		@"""StringLiteral""",
		@"""HexLiteral""",
		@"""BIOP""",
		@"""COMP""",
		@"""ISNULL""",
		@"""ISERROR""",
		@"""INEXPR""",
		@"""FUNCTION""",
		@"""SIMPLECASE""",
		@"""SEARCHEDCASE"""
	};
	
	/// <summary>
	/// Raw 64-bit words of a token set; bit n of the combined words stands for token type n.
	/// </summary>
	private static long[] mk_tokenSet_0_()
	{
		long[] data = {584721695488L, 8580602315931648L, 0L, 0L};
		return data;
	}
	/// <summary>
	/// Set tested against the second token in boolExp_ before a comparison operator is taken.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_0_ = new antlr.collections.impl.BitSet(mk_tokenSet_0_());
	private static long[] mk_tokenSet_1_()
	{
		long[] data = {22271692660834L, 1350582496L, 0L, 0L};
		return data;
	}
	/// <summary>
	/// Set tested against the first token in boolExp_'s branch that leaves an operand without a
	/// comparison.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_1_ = new antlr.collections.impl.BitSet(mk_tokenSet_1_());
	private static long[] mk_tokenSet_2_()
	{
		long[] data = {8070483439985189858L, 8580726114992352L, 0L, 0L};
		return data;
	}
	/// <summary>
	/// Set tested against the second token in that same branch, paired with tokenSet_1_.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_2_ = new antlr.collections.impl.BitSet(mk_tokenSet_2_());
	private static long[] mk_tokenSet_3_()
	{
		long[] data = {22271709438050L, 136683970784L, 0L, 0L};
		return data;
	}
	/// <summary>
	/// Set of second tokens that let an identifier be read as a dotted name, used in subExpression
	/// and after OVER in function.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_3_ = new antlr.collections.impl.BitSet(mk_tokenSet_3_());
	
}
}
