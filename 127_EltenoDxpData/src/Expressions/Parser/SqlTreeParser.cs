/*
 * Walks an ANTLR 2 syntax tree for the expression language and builds the Parsed* object model
 * from it: SELECT statements, CREATE VIEW and CREATE HIERARCHY statements, plot axis expressions,
 * and the scalar expressions inside all of them. Each rule method takes the current node and
 * checks its type, either with match or with a switch on Type. It then calls child rules and
 * stores the node that follows everything it consumed in the inherited retTree_ field. The caller
 * must read retTree_ right after the call, before the next rule call overwrites it. Subtrees
 * rooted at a keyword are entered with getFirstChild and left by stepping from the saved root to
 * its next sibling. Every rule raises the shared _nestingDepth counter on entry and lowers it
 * before returning, and it throws ExpressionTooDeepException once the counter passes
 * MaxNestingDepth.
 */
using System;
using ParsedInlineTableDefinition = Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedInlineTableDefinition;
using antlr;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Parser
{
    /// <summary>
    /// Keeps per-walk state in mutable fields (_nestingDepth and the inherited retTree_), so an
    /// instance must not run two walks at once. Callers start at the rule that matches the tree's
    /// root. createView, plotExpression and hierarchyExpression are called by no rule in this
    /// class, and statement is both a start rule and a nested rule.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SqlTreeParser : antlr.TreeParser
    {
        /// <summary>
        /// Upper bound on how many rule calls may be active at once, not on SQL nesting levels. The
        /// default of int.MaxValue means the check never fires unless a caller lowers it. Example:
        /// the select item "a" inside a statement reaches statement, selectClause, selectList,
        /// selectItem, expression, subExpression, columnOrHierarchy, dbObjectWorker, identifier and
        /// nonQuotedIdentifier, which is ten frames, so a limit of 9 makes that plain query throw.
        /// </summary>
        public int MaxNestingDepth = int.MaxValue;
        /// <summary>
        /// Number of rule calls currently active. It is raised at the top of every rule and lowered
        /// just before that rule returns, so after a successful walk it is back to its starting
        /// value.
        /// </summary>
        private int _nestingDepth = 0;
        /// <summary>
        /// Token type numbers that must agree with the types stored in the trees handed to this
        /// walker. Each value is also the index of its display name in tokenNames_: ASC = 4 pairs
        /// with "asc" at index 4. Some switches use the bare numbers 3, 4 and 7, which equal
        /// NULL_TREE_LOOKAHEAD, ASC and BY. Renumbering these constants therefore also changes what
        /// those cases match.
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
        public const int BIOP = 117;
        public const int COMP = 118;
        public const int ISNULL = 119;
        public const int ISERROR = 120;
        public const int INEXPR = 121;
        public const int FUNCTION = 122;
        public const int SIMPLECASE = 123;
        public const int SEARCHEDCASE = 124;
        /// <summary>
        /// Display names indexed by token type, used by the base parser when it reports a node type
        /// in an error. Indexes 0 and 2 have no constant and hold placeholder entries so that later
        /// positions still line up. Any constant that is added or moved must move its entry here
        /// too.
        /// </summary>
        public static readonly string[] tokenNames_ = new string[] {
            "\"<0>\"",
            "\"EOF\"",
            "\"<2>\"",
            "\"NULL_TREE_LOOKAHEAD\"",
            "\"asc\"",
            "\"and\"",
            "\"as\"",
            "\"by\"",
            "\"case\"",
            "\"cast\"",
            "\"create\"",
            "\"distinct\"",
            "\"desc\"",
            "\"else\"",
            "\"end\"",
            "\"error\"",
            "\"false\"",
            "\"for\"",
            "\"from\"",
            "\"full\"",
            "\"group\"",
            "\"if\"",
            "\"in\"",
            "\"inner\"",
            "\"is\"",
            "\"join\"",
            "\"left\"",
            "\"not\"",
            "\"notaggregated\"",
            "\"null\"",
            "\"on\"",
            "\"or\"",
            "\"order\"",
            "\"outer\"",
            "\"over\"",
            "\"right\"",
            "\"select\"",
            "\"selection\"",
            "\"then\"",
            "\"true\"",
            "\"unpivot\"",
            "\"view\"",
            "\"when\"",
            "\"where\"",
            "\"xor\"",
            "\"pivot\"",
            "\"table\"",
            "\"like\"",
            "\"between\"",
            "\"constraint\"",
            "\"foreign\"",
            "\"EXCEPT\"",
            "\"natural\"",
            "\"having\"",
            "\"key\"",
            "\"leading\"",
            "\"limit\"",
            "\"while\"",
            "\"set\"",
            "\"to\"",
            "\"unionall\"",
            "\"union\"",
            "\"inlinetable\"",
            "\"unique\"",
            "\"with\"",
            "\"without\"",
            "\"hierarchy\"",
            "\"level\"",
            "\"nested\"",
            "\"nest\"",
            "\"cross\"",
            "\"dot\"",
            "\"derived\"",
            "\"cached\"",
            "\"top\"",
            "\"single\"",
            "\"match\"",
            "\"DOT\"",
            "\"COMMA\"",
            "\"ASSIGNEQUAL\"",
            "\"NOTEQUAL1\"",
            "\"NOTEQUAL2\"",
            "\"NULLEQUAL\"",
            "\"LESSTHANOREQUALTO\"",
            "\"LESSTHAN\"",
            "\"GREATERTHANOREQUALTO\"",
            "\"RXEQUAL\"",
            "\"GREATERTHAN\"",
            "\"HASH\"",
            "\"POW\"",
            "\"NAMESPACE\"",
            "\"LPAREN\"",
            "\"RPAREN\"",
            "\"LANGULARBRACKET\"",
            "\"RANGULARBRACKET\"",
            "\"DIVIDE\"",
            "\"PLUS\"",
            "\"MINUS\"",
            "\"STAR\"",
            "\"MOD\"",
            "\"CONCAT\"",
            "\"CommentSlash\"",
            "\"Whitespace\"",
            "\"NewLine\"",
            "\"Letter\"",
            "\"Digit\"",
            "\"Integer\"",
            "\"Real\"",
            "\"Float\"",
            "\"Decimal\"",
            "\"Long\"",
            "\"Exponent\"",
            "\"Number\"",
            "\"NonQuotedIdentifier\"",
            "\"QuotedIdentifier\"",
            "\"StringLiteral\"",
            "\"HexLiteral\"",
            "\"BIOP\"",
            "\"COMP\"",
            "\"ISNULL\"",
            "\"ISERROR\"",
            "\"INEXPR\"",
            "\"FUNCTION\"",
            "\"SIMPLECASE\"",
            "\"SEARCHEDCASE\""
        };
        /// <summary>
        /// Hands the name table to the base TreeParser so that mismatch and no-viable-alternative
        /// errors can name token types instead of printing bare numbers.
        /// </summary>
        public SqlTreeParser()
        {
            tokenNames = tokenNames_;
        }
        /// <summary>
        /// Expects a CREATE root whose children are VIEW, an identifier, AS and a SELECT statement,
        /// and pairs the view name with the parsed statement. The root is saved first so that,
        /// after the children are consumed, the walk can jump back and continue with the root's
        /// next sibling. The caller then resumes after the whole CREATE subtree, whatever node the
        /// child rules stopped on.
        /// </summary>
        public ParsedCreateViewExpression createView(AST _t)
        {
            _nestingDepth++;
            // The counter is raised before the comparison, so a limit of 5 lets five rule calls be
            // active and makes the sixth throw. The same guard opens every rule in the class.
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectStatement selectStatement;

            AST __t17 = _t;
            match(_t, CREATE);
            _t = _t.getFirstChild();
            match(_t, VIEW);
            _t = _t.getNextSibling();
            string name = identifier(_t);
            _t = retTree_;
            match(_t, AS);
            _t = _t.getNextSibling();
            selectStatement = statement(_t);
            _t = retTree_;
            // Returns to the saved CREATE node and then to its sibling. Without this step retTree_
            // would point inside the subtree and the caller would misread the following nodes.
            _t = __t17;
            _t = _t.getNextSibling();
            ParsedCreateViewExpression ret = new ParsedCreateViewExpression(name, selectStatement);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Accepts a single NonQuotedIdentifier or QuotedIdentifier node and returns its text.
        /// Quoted names are unescaped by quotedIdentifier, and unquoted names are returned exactly
        /// as written. A null node is replaced by ASTNULL first, so a missing identifier and any
        /// other node type both end in NoViableAltException instead of a null dereference.
        /// </summary>
        public string identifier(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            string text;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NonQuotedIdentifier:
                    {
                        text = nonQuotedIdentifier(_t);
                        _t = retTree_;
                        break;
                    }
                case QuotedIdentifier:
                    {
                        text = quotedIdentifier(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return text;
        }

        /// <summary>
        /// Parses SELECT and FROM, both required, followed by optional WHERE, GROUP BY and ORDER BY
        /// clauses in that fixed order. Clauses that are absent stay null in the result. Example:
        /// for SELECT, FROM, ORDER the first two switches see ORDER and skip, and the third parses
        /// the ORDER BY clause. A WHERE that comes after GROUP would reach the second switch and
        /// throw NoViableAltException.
        /// </summary>
        public ParsedSelectStatement statement(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectClause selectClause = null;
            ParsedFromClause fromClause = null;
            ParsedWhereClause whereClause = null;
            ParsedGroupByClause groupByClause = null;
            ParsedOrderByClause orderByClause = null;

            selectClause = this.selectClause(_t);
            _t = retTree_;
            fromClause = this.fromClause(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            // Each optional clause is decided by looking at one node. Case 3 is the type ASTNULL
            // reports, meaning the sibling list has ended. RPAREN lets a statement stop before a
            // closing parenthesis, as it must when called from exprOrSubQuery or tuplesComparison.
            switch (_t.Type)
            {
                case WHERE:
                    {
                        whereClause = this.whereClause(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case GROUP:
                case ORDER:
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case GROUP:
                    {
                        groupByClause = this.groupByClause(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case ORDER:
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case ORDER:
                    {
                        orderByClause = this.orderByClause(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            ParsedSelectStatement ret = new ParsedSelectStatement(selectClause, fromClause, whereClause, groupByClause, orderByClause);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Chooses among three kinds of axis expression from the first node. A lone NOTEQUAL1 node
        /// becomes an empty categorical expression that keeps that node for layout. LESSTHAN starts
        /// a categorical list. Everything that can begin an expression, a THEN, or the end of input
        /// (case 3) goes to the continuous form, and the end-of-input case yields an empty
        /// continuous list.
        /// </summary>
        public ParsedPlotExpression plotExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedPlotExpression expression = null;

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NOTEQUAL1:
                    {
                        AST tmp12_AST_in = _t;
                        match(_t, NOTEQUAL1);
                        _t = _t.getNextSibling();
                        // The NOTEQUAL1 node is kept so that the empty categorical expression
                        // still carries its source position, although there are no items to
                        // record.
                        expression = ParsedCategoricalPlotExpression.Empty(tmp12_AST_in);
                        break;
                    }
                case LESSTHAN:
                    {
                        expression = categoricalPlotExpression(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        expression = continuousPlotExpression(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return expression;
        }

        /// <summary>
        /// Reads LESSTHAN, an optional list of select items joined by nesting keywords, and
        /// GREATERTHAN. Each entry pairs the nesting mode that preceded the item with the item
        /// itself, and every keyword node is also recorded as a separator. Example: a, NEST, b,
        /// CROSS, c gives (null, a), a NEST separator, (Nested, b), a CROSS separator, (Cross, c).
        /// If GREATERTHAN follows straight away, the list is empty. The start and end nodes are
        /// passed on for layout.
        /// </summary>
        public ParsedCategoricalPlotExpression categoricalPlotExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST start = null;
            AST first = null;
            AST second = null;
            AST end = null;
            var list = new ParsedExpressionListBuilder<(NestingMode?, ParsedSelectItem)>();
            ParsedSelectItem an_expressionAST = null;
            NestingMode? mode = null;

            start = _t;
            match(_t, LESSTHAN);
            _t = _t.getNextSibling();
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        if (_t == null)
                            _t = ASTNULL;
                        // Only the first item may come without a nesting keyword, and then its
                        // mode stays null. If a keyword is present it is recorded as a separator
                        // placed before the first item.
                        switch (_t.Type)
                        {
                            case NEST:
                            case CROSS:
                            case DOTTED:
                                {
                                    first = _t == ASTNULL ? null : _t;
                                    mode = nestingMode(_t);
                                    _t = retTree_;
                                    list.AddSeparator(first);
                                    break;
                                }
                            case CAST:
                            case FALSE:
                            case IF:
                            case NOT:
                            case NULL:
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
                            case BIOP:
                            case COMP:
                            case ISNULL:
                            case ISERROR:
                            case INEXPR:
                            case FUNCTION:
                            case SIMPLECASE:
                            case SEARCHEDCASE:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        an_expressionAST = selectItem(_t);
                        _t = retTree_;
                        list.Add((mode, an_expressionAST));
                        for (; ; )
                        {
                            if (_t == null)
                                _t = ASTNULL;
                            // NEST = 69, CROSS = 70 and DOTTED = 71 are consecutive, so this range
                            // test accepts exactly the three nesting keywords. Any other node ends
                            // the list, and the closing GREATERTHAN is then required. Renumbering
                            // those constants would break this shortcut.
                            if (!((_t.Type >= NEST && _t.Type <= DOTTED)))
                            {
                                break;
                            }

                            second = _t == ASTNULL ? null : _t;
                            mode = nestingMode(_t);
                            _t = retTree_;
                            list.AddSeparator(second);
                            an_expressionAST = selectItem(_t);
                            _t = retTree_;
                            list.Add((mode, an_expressionAST));

                        }
                        break;
                    }
                case GREATERTHAN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            end = _t;
            match(_t, GREATERTHAN);
            _t = _t.getNextSibling();
            ParsedCategoricalPlotExpression ret = new ParsedCategoricalPlotExpression(start, list.Build(), end);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Wraps a comma-separated list of post-aggregating items. When the input has ended (case
        /// 3) it keeps the preset empty list, so an empty axis produces a valid object rather than
        /// an error.
        /// </summary>
        public ParsedContinuousPlotExpression continuousPlotExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedExpressionList<ParsedPostAggregatingExpression> expressions = ParsedExpressionList<ParsedPostAggregatingExpression>.Empty;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        expressions = plotExpressionItemList(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            ParsedContinuousPlotExpression ret = new ParsedContinuousPlotExpression(expressions);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one plot item followed by any number of COMMA item pairs. Each comma node is added
        /// as a separator between the items it divides, so the built list keeps the layout
        /// information. Example: x, y, z gives the items x, y and z with two separators. Parsing
        /// stops at the first node that is not a COMMA.
        /// </summary>
        public ParsedExpressionList<ParsedPostAggregatingExpression> plotExpressionItemList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST self = null;
            var builder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
            ParsedPostAggregatingExpression plotExpressionItemAST = null;
            ParsedPostAggregatingExpression itemTail = null;

            plotExpressionItemAST = plotExpressionItem(_t);
            _t = retTree_;
            builder.Add(plotExpressionItemAST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                self = _t;
                match(_t, COMMA);
                _t = _t.getNextSibling();
                builder.AddSeparator(self);
                itemTail = plotExpressionItem(_t);
                _t = retTree_;
                builder.Add(itemTail);

            }
            var ret = builder.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Converts a NEST, CROSS or DOTTED keyword into its NestingMode and consumes it. Every
        /// path either assigns a value or throws, so the starting value Derived only satisfies
        /// definite assignment and is never returned.
        /// </summary>
        public NestingMode nestingMode(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            NestingMode retval = NestingMode.Derived;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case DOTTED:
                    {
                        match(_t, DOTTED);
                        _t = _t.getNextSibling();
                        retval = NestingMode.Dot;
                        break;
                    }
                case NEST:
                    {
                        match(_t, NEST);
                        _t = _t.getNextSibling();
                        retval = NestingMode.Nested;
                        break;
                    }
                case CROSS:
                    {
                        match(_t, CROSS);
                        _t = _t.getNextSibling();
                        retval = NestingMode.Cross;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return retval;
        }

        /// <summary>
        /// Parses an expression and then an optional AS alias, attaches the alias (null when there
        /// is none) to the builder, and builds the item. The follow set lists every token that may
        /// legally come after an item in its callers: the nesting keywords and GREATERTHAN for
        /// categorical lists, COMMA, RPAREN, RANGULARBRACKET for tuples, and end of input. Any
        /// other node throws.
        /// </summary>
        public ParsedSelectItem selectItem(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder expressionAST = null;
            ParsedAlias aliasAST = null;

            expressionAST = expression(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case AS:
                    {
                        aliasAST = alias(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case NEST:
                case CROSS:
                case DOTTED:
                case COMMA:
                case GREATERTHAN:
                case RPAREN:
                case RANGULARBRACKET:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            expressionAST.Alias = aliasAST;
            ParsedSelectItem ret = expressionAST.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a SELECT root whose children are four optional modifiers, CACHED, NOTAGGREGATED,
        /// DISTINCT and TOP, followed by the select list. The modifiers must appear in that order
        /// and each may appear at most once. Example: DISTINCT then TOP ( 5 ) sets isDistinct and a
        /// top count of 5, and the other flags stay false. A modifier out of order, such as CACHED
        /// after DISTINCT, reaches a switch that does not list it and throws.
        /// </summary>
        public ParsedSelectClause selectClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            bool isCached = false;
            bool isDistinct = false;
            bool isNotAggregated = false;
            int? topClauseAST = null;

            AST __t28 = _t;
            match(_t, SELECT);
            _t = _t.getFirstChild();
            if (_t == null)
                _t = ASTNULL;
            // Each switch lists the later modifiers and every token that can begin an expression
            // as valid follow nodes. That is why NOTAGGREGATED, DISTINCT and TOP pass through this
            // one without being consumed.
            switch (_t.Type)
            {
                case CACHED:
                    {
                        isCached = cached(_t);
                        _t = retTree_;
                        break;
                    }
                case CAST:
                case DISTINCT:
                case FALSE:
                case IF:
                case NOT:
                case NOTAGGREGATED:
                case NULL:
                case SELECTION:
                case TRUE:
                case TOP:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NOTAGGREGATED:
                    {
                        isNotAggregated = notaggregated(_t);
                        _t = retTree_;
                        break;
                    }
                case CAST:
                case DISTINCT:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
                case SELECTION:
                case TRUE:
                case TOP:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case DISTINCT:
                    {
                        isDistinct = distinct(_t);
                        _t = retTree_;
                        break;
                    }
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
                case SELECTION:
                case TRUE:
                case TOP:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case TOP:
                    {
                        topClauseAST = topClause(_t);
                        _t = retTree_;
                        break;
                    }
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            // The separators collected by selectList are dropped, because only its Expressions go
            // into the clause.
            var selectItems = selectList(_t);
            _t = retTree_;
            _t = __t28;
            _t = _t.getNextSibling();
            ParsedSelectClause ret = new ParsedSelectClause(selectItems.Expressions, isCached, isNotAggregated, isDistinct, topClauseAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a FROM root whose children are a table definition and an optional run of UNPIVOT
        /// subtrees. When there is no UNPIVOT the list passed on is null, not empty, so code that
        /// reads ParsedFromClause has to handle both.
        /// </summary>
        public ParsedFromClause fromClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedTableDefinition tableDefinition = null;
            System.Collections.Generic.List<ParsedUnpivotExpression> unpivotExpAST = null;

            AST __t36 = _t;
            match(_t, FROM);
            _t = _t.getFirstChild();
            tableDefinition = this.tableDefinition(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case 3:
                    {
                        break;
                    }
                case UNPIVOT:
                    {
                        unpivotExpAST = unpivotExpressions(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            _t = __t36;
            _t = _t.getNextSibling();
            ParsedFromClause ret = new ParsedFromClause(tableDefinition, unpivotExpAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a WHERE root whose single child is an expression, builds it, and resumes after the
        /// WHERE subtree.
        /// </summary>
        public ParsedWhereClause whereClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST __t40 = _t;
            match(_t, WHERE);
            _t = _t.getFirstChild();
            var expAST = expression(_t);
            _t = retTree_;
            _t = __t40;
            _t = _t.getNextSibling();
            ParsedWhereClause ret = new ParsedWhereClause(expAST.Build());
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a GROUP root whose children are BY and a comma-separated expression list. Only the
        /// list's expressions are kept, and items here cannot carry aliases, because expressionList
        /// calls expression rather than selectItem.
        /// </summary>
        public ParsedGroupByClause groupByClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST __t42 = _t;
            match(_t, GROUP);
            _t = _t.getFirstChild();
            // 7 is the value of BY, so the GROUP node must be followed by BY inside the subtree.
            match(_t, 7);
            _t = _t.getNextSibling();
            var expListAST = expressionList(_t);
            _t = retTree_;
            _t = __t42;
            _t = _t.getNextSibling();
            ParsedGroupByClause ret = new ParsedGroupByClause(expListAST.Expressions);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads an ORDER root whose children are BY (type 7) and a list of sort specifications,
        /// each of which requires an explicit ASC or DESC.
        /// </summary>
        public ParsedOrderByClause orderByClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST __t45 = _t;
            match(_t, ORDER);
            _t = _t.getFirstChild();
            match(_t, 7);
            _t = _t.getNextSibling();
            var sortSpecList = sortSpecificationList(_t);
            _t = retTree_;
            _t = __t45;
            _t = _t.getNextSibling();
            ParsedOrderByClause ret = new ParsedOrderByClause(sortSpecList);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Consumes the NOTAGGREGATED keyword and returns true. When the keyword is absent the
        /// caller never calls this rule and keeps its own false default.
        /// </summary>
        public bool notaggregated(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            match(_t, NOTAGGREGATED);
            _t = _t.getNextSibling();
            bool ret = true;
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Consumes DISTINCT and returns true. Absence is shown by the caller's false default.
        /// </summary>
        public bool distinct(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            match(_t, DISTINCT);
            _t = _t.getNextSibling();
            bool ret = true;
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Consumes CACHED and returns true. Absence is shown by the caller's false default.
        /// </summary>
        public bool cached(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            match(_t, CACHED);
            _t = _t.getNextSibling();
            bool ret = true;
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Expects the sequence TOP, LPAREN, Integer, RPAREN and returns the integer's value. If
        /// the integer text fails to parse, the result stays null, the same value a SELECT without
        /// TOP produces. Example: TOP ( 10 ) returns 10.
        /// </summary>
        public int? topClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            int? ret = null;
            match(_t, TOP);
            _t = _t.getNextSibling();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            AST i_t = _t;
            match(_t, Integer);
            _t = _t.getNextSibling();
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            if (ParserUtilities.TryParseInteger(i_t.getText(), out var value)) ret = value;
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a select item followed by any number of COMMA item pairs. Each comma node is kept
        /// as a separator between neighbouring items. The separator is added after the next item
        /// has been parsed but before that item is added, so the list order remains item,
        /// separator, item.
        /// </summary>
        public ParsedExpressionList<ParsedSelectItem> selectList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST self = null;
            var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            ParsedSelectItem exprAST = null;
            ParsedSelectItem nextExprAST = null;

            exprAST = selectItem(_t);
            _t = retTree_;
            builder.Add(exprAST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                self = _t;
                match(_t, COMMA);
                _t = _t.getNextSibling();
                nextExprAST = selectItem(_t);
                _t = retTree_;
                builder.AddSeparator(self);
                builder.Add(nextExprAST);

            }
            var ret = builder.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one table source and an optional AS alias, then sets the alias on the chosen
        /// builder and builds it. A source is an inline table, a view name, or a parenthesised
        /// group. Inside the parentheses comes either a subquery or a table definition followed by
        /// exactly one join or union. Example: a join of a and b inside parentheses joined with c
        /// is accepted. Three tables joined inside a single pair of parentheses throw, because each
        /// parenthesis level holds one join or union.
        /// </summary>
        public ParsedTableDefinition tableDefinition(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedAlias right = null;
            if (_t == null)
                _t = ASTNULL;

            ParsedTableDefinitionBuilder left; ParsedTableDefinition subQueryTable;
            switch (_t.Type)
            {
                case INLINETABLE:
                    {
                        left = inlineTableDefinition(_t);
                        _t = retTree_;
                        break;
                    }
                case LPAREN:
                    {
                        // Inside the parentheses, a leading SELECT means a subquery. Any other
                        // valid start is parsed recursively as the left operand of a join or
                        // union, and that join or union is then required before the closing
                        // RPAREN.
                        match(_t, LPAREN);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case INLINETABLE:
                            case LPAREN:
                            case NonQuotedIdentifier:
                            case QuotedIdentifier:
                                {
                                    subQueryTable = tableDefinition(_t);
                                    _t = retTree_;
                                    if (_t == null)
                                        _t = ASTNULL;
                                    switch (_t.Type)
                                    {
                                        case FULL:
                                        case INNER:
                                        case LEFT:
                                        case RIGHT:
                                        case CROSS:
                                            {
                                                {
                                                    left = joinDefinition(_t, subQueryTable);
                                                    _t = retTree_;
                                                }
                                                break;
                                            }
                                        case UNIONALL:
                                        case UNION:
                                            {
                                                {
                                                    left = unionDefinition(_t, subQueryTable);
                                                    _t = retTree_;
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                throw new NoViableAltException(_t);
                                            }

                                    }
                                    break;
                                }
                            case SELECT:
                                {
                                    left = subQuery(_t);
                                    _t = retTree_;
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        match(_t, RPAREN);
                        _t = _t.getNextSibling();
                        break;
                    }
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                    {
                        left = viewObject(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            // The alias is optional. The follow set covers the tokens that may come after a table:
            // join and union keywords, ON inside a join, UNPIVOT, RPAREN and end of input.
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case AS:
                    {
                        right = alias(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case FULL:
                case INNER:
                case LEFT:
                case ON:
                case RIGHT:
                case UNPIVOT:
                case UNIONALL:
                case UNION:
                case CROSS:
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            // Assigning null here is deliberate when no AS was present, because the builder's
            // Alias then shows that the table has no alias.
            left.Alias = right;
            ParsedTableDefinition ret = left.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Collects one or more consecutive UNPIVOT subtrees in source order and stops at the first
        /// node of another type.
        /// </summary>
        public System.Collections.Generic.List<ParsedUnpivotExpression> unpivotExpressions(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var list = new System.Collections.Generic.List<ParsedUnpivotExpression>();
            ParsedUnpivotExpression unpivotExpAST = null;
            ParsedUnpivotExpression nextUnpivotExpAST = null;

            unpivotExpAST = unpivotExpression(_t);
            _t = retTree_;
            list.Add(unpivotExpAST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == UNPIVOT))
                {
                    break;
                }

                nextUnpivotExpAST = unpivotExpression(_t);
                _t = retTree_;
                list.Add(nextUnpivotExpAST);

            }
            retTree_ = _t;
            _nestingDepth--;
            return list;
        }

        /// <summary>
        /// Reads an UNPIVOT root whose children are a value column, FOR, a name column, IN and a
        /// column list. Both single columns are built and cast to ParsedColumnObject, and the cast
        /// throws InvalidCastException if Build returns some other type. The list of unpivoted
        /// columns may give each column its own alias.
        /// </summary>
        public ParsedUnpivotExpression unpivotExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedColumnObjectBuilder colObjectAST = null;
            System.Collections.Generic.List<ParsedColumnObject> unpivotExpAST = null;

            AST __t52 = _t;
            match(_t, UNPIVOT);
            _t = _t.getFirstChild();
            var valueExpAST = columnObject(_t);
            _t = retTree_;
            match(_t, FOR);
            _t = _t.getNextSibling();
            colObjectAST = columnObject(_t);
            _t = retTree_;
            match(_t, IN);
            _t = _t.getNextSibling();
            unpivotExpAST = unpivotParsedColumnObjectList(_t);
            _t = retTree_;
            _t = __t52;
            _t = _t.getNextSibling();
            ParsedUnpivotExpression ret = new ParsedUnpivotExpression((ParsedColumnObject)valueExpAST.Build(),
                (ParsedColumnObject)colObjectAST.Build(), unpivotExpAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Dispatches on the node type and returns an unbuilt builder, so that selectItem can still
        /// attach an alias before building. The operator forms BIOP, COMP, ISNULL, ISERROR and
        /// INEXPR are subtrees whose first child is the left operand. NOT wraps a single operand.
        /// SELECTION and the plain operand tokens are handed to selectionObject and subExpression.
        /// Operator precedence comes from the tree shape alone: a BIOP whose left child is another
        /// BIOP is evaluated as a nested left operand.
        /// </summary>
        public ParsedSelectItemBuilder expression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder exprAST = null;
            AST biopAST = null;
            AST notopAST = null;
            AST compopAST = null;
            AST isTmpAST = null;
            AST isTmpAST2 = null;
            AST isnTmpAST = null;
            AST isTmpAST3 = null;
            AST isTmpAST4 = null;
            AST inTmpAST1 = null;
            AST inTmpAST2 = null;
            ParsedSelectItemBuilder lhsAST = null;
            ParsedSelectItemBuilder rhsAST = null;
            ParsedExpressionList<ParsedSelectItem> rhsExpListAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case BIOP:
                    {
                        AST __t57 = _t;
                        match(_t, BIOP);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        // The operator node is captured before binaryOperator consumes it. That
                        // rule only validates the node, so this captured reference is the only
                        // source of the operator text and position given to the builder.
                        biopAST = _t == ASTNULL ? null : _t;
                        binaryOperator(_t);
                        _t = retTree_;
                        rhsAST = expression(_t);
                        _t = retTree_;
                        _t = __t57;
                        _t = _t.getNextSibling();
                        exprAST = new ParsedBinaryOperatorBuilder(biopAST.getText(), lhsAST.Build(), rhsAST.Build(), biopAST);
                        break;
                    }
                case NOT:
                    {
                        AST __t58 = _t;
                        notopAST = ASTNULL == _t ? null : _t;
                        match(_t, NOT);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        _t = __t58;
                        _t = _t.getNextSibling();
                        // The operator name is the fixed string "not", not the node text, and the
                        // node is kept only for layout.
                        exprAST = new ParsedUnaryOperatorBuilder("not", lhsAST.Build(), notopAST);
                        break;
                    }
                case COMP:
                    {
                        AST __t59 = _t;
                        match(_t, COMP);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        compopAST = _t == ASTNULL ? null : _t;
                        comparisonOperator(_t);
                        _t = retTree_;
                        rhsAST = expression(_t);
                        _t = retTree_;
                        _t = __t59;
                        _t = _t.getNextSibling();
                        // Same pattern as BIOP: the comparison node's text names the operator, and
                        // the node itself is stored for layout.
                        exprAST = new ParsedSearchComparisonOperatorBuilder(compopAST.getText(), lhsAST.Build(), rhsAST.Build(), compopAST);
                        break;
                    }
                case ISNULL:
                    {
                        // Form: operand, IS, optional NOT, NULL. isnTmpAST stays null for IS NULL
                        // and holds the NOT node for IS NOT NULL, which is how the builder tells
                        // the two apart. The IS and NULL nodes are kept for layout.
                        AST __t60 = _t;
                        match(_t, ISNULL);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        isTmpAST = _t;
                        match(_t, IS);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case NOT:
                                {
                                    isnTmpAST = _t;
                                    match(_t, NOT);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            case NULL:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        isTmpAST2 = _t;
                        match(_t, NULL);
                        _t = _t.getNextSibling();
                        _t = __t60;
                        _t = _t.getNextSibling();
                        exprAST = new ParsedNullComparisonBuilder(lhsAST.Build(), isTmpAST, isnTmpAST, isTmpAST2);
                        break;
                    }
                case ISERROR:
                    {
                        // Form: operand, IS, optional NOT, ERROR. It reuses the null-comparison
                        // builder and passes the ERROR node where the NULL node would go.
                        // isTmpAST4 is null unless NOT is present.
                        AST __t62 = _t;
                        match(_t, ISERROR);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        isTmpAST3 = _t;
                        match(_t, IS);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case ERROR:
                                {
                                    break;
                                }
                            case NOT:
                                {
                                    isTmpAST4 = _t;
                                    match(_t, NOT);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        isTmpAST = _t;
                        match(_t, ERROR);
                        _t = _t.getNextSibling();
                        _t = __t62;
                        _t = _t.getNextSibling();
                        exprAST = new ParsedNullComparisonBuilder(lhsAST.Build(), isTmpAST3, isTmpAST4, isTmpAST);
                        break;
                    }
                case INEXPR:
                    {
                        // Form: operand, optional NOT, IN, LPAREN, select list, RPAREN. inTmpAST2
                        // is the NOT node or null, and it marks negation. Because the right-hand
                        // values are parsed by selectList, they may carry aliases, although only
                        // their expressions are passed on.
                        AST __t63 = _t;
                        match(_t, INEXPR);
                        _t = _t.getFirstChild();
                        lhsAST = expression(_t);
                        _t = retTree_;
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case IN:
                                {
                                    break;
                                }
                            case NOT:
                                {
                                    inTmpAST2 = _t;
                                    match(_t, NOT);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        inTmpAST1 = _t;
                        match(_t, IN);
                        _t = _t.getNextSibling();
                        match(_t, LPAREN);
                        _t = _t.getNextSibling();
                        rhsExpListAST = selectList(_t);
                        _t = retTree_;
                        match(_t, RPAREN);
                        _t = _t.getNextSibling();
                        _t = __t63;
                        _t = _t.getNextSibling();
                        exprAST = new ParsedInComparisonBuilder(lhsAST.Build(), rhsExpListAST.Expressions, inTmpAST2, inTmpAST1);
                        break;
                    }
                case SELECTION:
                    {
                        exprAST = selectionObject(_t);
                        _t = retTree_;
                        break;
                    }
                // Literals, identifiers, functions, casts, IF, CASE, signs, tuples, parentheses
                // and HASH low-level references are all handled by subExpression.
                case CAST:
                case FALSE:
                case IF:
                case NULL:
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
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        exprAST = subExpression(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return exprAST;
        }

        /// <summary>
        /// Like selectList, but it calls expression instead of selectItem, so items cannot take an
        /// AS alias. It builds each expression at once and keeps the comma nodes as separators
        /// between neighbouring items.
        /// </summary>
        public ParsedExpressionList<ParsedSelectItem> expressionList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST self = null;
            var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            var expressionAST = expression(_t);
            _t = retTree_;
            builder.Add(expressionAST.Build());
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                self = _t;
                match(_t, COMMA);
                _t = _t.getNextSibling();
                var nextExpressionAST = expression(_t);
                _t = retTree_;
                builder.AddSeparator(self);
                builder.Add(nextExpressionAST.Build());

            }
            var ret = builder.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one sort specification followed by any number of COMMA specification pairs. Comma
        /// nodes are consumed without being recorded, so the result holds only the specifications,
        /// in source order.
        /// </summary>
        public System.Collections.Generic.List<ParsedSortSpecification> sortSpecificationList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var list = new System.Collections.Generic.List<ParsedSortSpecification>();
            ParsedSortSpecification specAST = null;
            ParsedSortSpecification nextSpecAST = null;

            specAST = sortSpecification(_t);
            _t = retTree_;
            list.Add(specAST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                nextSpecAST = sortSpecification(_t);
                _t = retTree_;
                list.Add(nextSpecAST);

            }
            retTree_ = _t;
            _nestingDepth--;
            return list;
        }

        /// <summary>
        /// Reads a possibly dotted column name through dbObjectWorker and wraps it in an unbuilt
        /// column builder, so that callers can still add an alias or read its Name.
        /// </summary>
        public ParsedColumnObjectBuilder columnObject(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            DbObject dbObjectAST = dbObjectWorker(_t);
            _t = retTree_;
            ParsedColumnObjectBuilder ret = new ParsedColumnObjectBuilder(dbObjectAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one or more unpivot columns separated by commas. Each column may carry its own
        /// alias, and separator nodes are not kept.
        /// </summary>
        public System.Collections.Generic.List<ParsedColumnObject> unpivotParsedColumnObjectList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var list = new System.Collections.Generic.List<ParsedColumnObject>();
            ParsedColumnObject unPivCol = null;

            unPivCol = unpivotColumn(_t);
            _t = retTree_;
            list.Add(unPivCol);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                unPivCol = unpivotColumn(_t);
                _t = retTree_;
                list.Add(unPivCol);

            }
            retTree_ = _t;
            _nestingDepth--;
            return list;
        }

        /// <summary>
        /// Reads LANGULARBRACKET, one or more comma-separated select items and RANGULARBRACKET, and
        /// returns the items as an immutable list. Items may carry aliases. Unlike selectList, it
        /// records no separator nodes, and at least one item is required.
        /// </summary>
        public ImmutableList<ParsedSelectItem> tuple(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItem item = null, itemTail = null;
            ImmutableListBuilder<ParsedSelectItem> builder = new ImmutableListBuilder<ParsedSelectItem>();
            match(_t, LANGULARBRACKET);
            _t = _t.getNextSibling();
            item = selectItem(_t);
            _t = retTree_;
            builder.Add(item);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                itemTail = selectItem(_t);
                _t = retTree_;
                builder.Add(itemTail);

            }
            match(_t, RANGULARBRACKET);
            _t = _t.getNextSibling();
            ImmutableList<ParsedSelectItem> actionAST = builder.Build();
            retTree_ = _t;
            _nestingDepth--;

            return actionAST;
        }

        /// <summary>
        /// Reads AS followed by an identifier and keeps both nodes for layout, together with the
        /// unescaped name. Every caller that reaches this rule requires the AS keyword, so a bare
        /// name after an expression is not taken as an alias.
        /// </summary>
        public ParsedAlias alias(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST asTmp_AST = null;
            AST nonQIdentTmp1_AST = null;
            asTmp_AST = _t;
            match(_t, AS);
            _t = _t.getNextSibling();
            nonQIdentTmp1_AST = _t == ASTNULL ? null : _t;
            string nonQIdentTmpAST = identifier(_t);
            _t = retTree_;
            ParsedAlias ret = new ParsedAlias(nonQIdentTmpAST, asTmp_AST, nonQIdentTmp1_AST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Parses one continuous-axis item in one of two forms. The first is an expression followed
        /// by any number of THEN expression pairs. The second has no leading expression and one or
        /// more THEN expression pairs. Either form may end with an alias. Example: x, THEN y, THEN
        /// z, AS n gives first x, the list [y, z], two THEN layout entries and the alias n. The
        /// second form passes null as the first expression.
        /// </summary>
        public ParsedPostAggregatingExpression plotExpressionItem(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedPostAggregatingExpression expAST = null;
            AST thenTmp_AST = null;
            AST noCaseThenTmp_AST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        ParsedSelectItemBuilder firstExpAST = null;
                        ParsedSelectItemBuilder whenExpAST = null;
                        var whenThenExpListAST = new ImmutableListBuilder<ParsedSelectItem>();
                        var keywordLoc = new ImmutableListBuilder<ASTLayoutInformation>();
                        ParsedAlias aliasTmpAST = null;

                        firstExpAST = expression(_t);
                        _t = retTree_;
                        {
                            for (; ; )
                            {
                                if (_t == null)
                                    _t = ASTNULL;
                                if (!(_t.Type == THEN))
                                {
                                    break;
                                }

                                thenTmp_AST = _t;
                                match(_t, THEN);
                                _t = _t.getNextSibling();
                                whenExpAST = expression(_t);
                                _t = retTree_;
                                whenThenExpListAST.Add(whenExpAST.Build());
                                // The THEN node's layout is recorded in the same order as its
                                // expression, so index i of keywordLoc describes the keyword in
                                // front of item i of the list.
                                keywordLoc.Add(ASTLayoutInformation.Create(thenTmp_AST));

                            }
                        }
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case AS:
                                {
                                    aliasTmpAST = alias(_t);
                                    _t = retTree_;
                                    break;
                                }
                            // Only end of input or COMMA may follow an item, matching the
                            // separator that plotExpressionItemList looks for.
                            case 3:
                            case COMMA:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        expAST = new ParsedPostAggregatingExpression(firstExpAST?.Build(), keywordLoc.Build(), whenThenExpListAST.Build(), aliasTmpAST);
                        break;
                    }

                // This form needs at least one THEN. The counter lets the loop leave only after
                // one pair has been read, and a non-THEN node on the first pass throws.
                case THEN:
                    {
                        ParsedSelectItemBuilder whenExpAST = null;
                        var whenThenExpListAST = new ImmutableListBuilder<ParsedSelectItem>();
                        var keywordLoc = new ImmutableListBuilder<ASTLayoutInformation>();
                        int _cnt272 = 0;
                        for (; ; )
                        {
                            if (_t == null)
                                _t = ASTNULL;
                            if (_t.Type == THEN)
                            {
                                noCaseThenTmp_AST = _t;
                                match(_t, THEN);
                                _t = _t.getNextSibling();
                                whenExpAST = expression(_t);
                                _t = retTree_;
                                whenThenExpListAST.Add(whenExpAST.Build());
                                keywordLoc.Add(ASTLayoutInformation.Create(noCaseThenTmp_AST));

                            }
                            else
                            {
                                // On the first pass _cnt272 is 0, so a missing THEN is an error.
                                // On later passes it is at least 1, so the loop ends normally.
                                if (_cnt272 >= 1)
                                {
                                    break;
                                }
                                else
                                {
                                    throw new NoViableAltException(_t);
                                }

                            }

                            _cnt272++;
                        }
                        ParsedAlias aliasTmpAST = null;
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case AS:
                                {
                                    aliasTmpAST = alias(_t);
                                    _t = retTree_;
                                    break;
                                }
                            case 3:
                            case COMMA:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        expAST = new ParsedPostAggregatingExpression(null, keywordLoc.Build(), whenThenExpListAST.Build(), aliasTmpAST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return expAST;
        }

        /// <summary>
        /// Pairs a column name with a sort direction that must be given. Because sortOrder throws
        /// on anything other than ASC or DESC, a column without a direction is rejected rather than
        /// sorted ascending by default. Only the column builder's Name is kept.
        /// </summary>
        public ParsedSortSpecification sortSpecification(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var columnObjectAST = columnObject(_t);
            _t = retTree_;
            var sortOrderAST = sortOrder(_t);
            _t = retTree_;
            ParsedSortSpecification ret = new ParsedSortSpecification(columnObjectAST.Name, sortOrderAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Accepts ASC (type 4) or DESC. Every path assigns or throws, so the starting Ascending
        /// value only satisfies definite assignment.
        /// </summary>
        public SortOrder sortOrder(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var order = SortOrder.Ascending;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case 4:
                    {
                        match(_t, 4);
                        _t = _t.getNextSibling();
                        order = SortOrder.Ascending;
                        break;
                    }
                case DESC:
                    {
                        match(_t, DESC);
                        _t = _t.getNextSibling();
                        order = SortOrder.Descending;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return order;
        }
        /// <summary>
        /// Start rule for hierarchy definitions. It delegates to hierarchyStatement and passes the
        /// following node on through retTree_ unchanged.
        /// </summary>
        public ParsedHierarchyStatement hierarchyExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedHierarchyStatement ret = hierarchyStatement(_t);
            _t = retTree_;
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a CREATE root whose children are a hierarchy kind keyword, HIERARCHY, a name, and
        /// then either a select list or a FROM source. The kind is passed as the keyword node's
        /// text, which hierarchyType has already checked. Exactly one of the two bodies is filled:
        /// the select-list form leaves fromObject null, and the FROM form falls back to an empty
        /// item list.
        /// </summary>
        public ParsedHierarchyStatement hierarchyStatement(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST hierarchyTypeAST = null;
            string identifierAST = null;
            ParsedExpressionList<ParsedSelectItem> selectItemList = null;
            ParsedHierarchyObject fromObject = null;
            AST __t19 = _t;
            match(_t, CREATE);
            _t = _t.getFirstChild();
            // The kind node is captured before hierarchyType consumes it, because that rule
            // returns nothing and its text is needed for the result.
            hierarchyTypeAST = _t == ASTNULL ? null : _t;
            hierarchyType(_t);
            _t = retTree_;
            match(_t, HIERARCHY);
            _t = _t.getNextSibling();
            identifierAST = identifier(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        selectItemList = selectList(_t);
                        _t = retTree_;
                        break;
                    }
                case FROM:
                    {
                        fromObject = fromStatement(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            _t = __t19;
            _t = _t.getNextSibling();
            ParsedHierarchyStatement ret = new ParsedHierarchyStatement(identifierAST, hierarchyTypeAST.getText(), selectItemList?.Expressions ?? ImmutableList<ParsedSelectItem>.Empty, fromObject);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Checks that the node is NESTED, CROSS, DOTTED or DERIVED and steps past it. It returns
        /// no value, so callers must keep the node themselves if they need the kind.
        /// </summary>
        public void hierarchyType(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NESTED:
                    {
                        match(_t, NESTED);
                        _t = _t.getNextSibling();
                        break;
                    }
                case CROSS:
                    {
                        match(_t, CROSS);
                        _t = _t.getNextSibling();
                        break;
                    }
                case DOTTED:
                    {
                        match(_t, DOTTED);
                        _t = _t.getNextSibling();
                        break;
                    }
                case DERIVED:
                    {
                        match(_t, DERIVED);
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
        }

        /// <summary>
        /// Reads a FROM root whose child is a single hierarchy object, and resumes after the FROM
        /// subtree.
        /// </summary>
        public ParsedHierarchyObject fromStatement(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedHierarchyObject columnOrHier = null;
            AST __t22 = _t;
            match(_t, FROM);
            _t = _t.getFirstChild();
            columnOrHier = hierarchyObject(_t);
            _t = retTree_;
            _t = __t22;
            _t = _t.getNextSibling();
            retTree_ = _t;
            _nestingDepth--;
            return columnOrHier;
        }

        /// <summary>
        /// Reads a possibly dotted name and builds it as a hierarchy object. The cast throws
        /// InvalidCastException if the builder produces another type.
        /// </summary>
        public ParsedHierarchyObject hierarchyObject(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            DbObject dbObjectAST = dbObjectWorker(_t);
            _t = retTree_;
            ParsedHierarchyObject ret = (ParsedHierarchyObject)new ParsedHierarchyObjectBuilder(dbObjectAST).Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Only validates and consumes an operator node: logical, concatenation, arithmetic or
        /// power. PLUS and MINUS go through plusMinusOperator. Callers read the operator text from
        /// the node they captured before the call.
        /// </summary>
        public void binaryOperator(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case AND:
                    {
                        match(_t, AND);
                        _t = _t.getNextSibling();
                        break;
                    }
                case OR:
                    {
                        match(_t, OR);
                        _t = _t.getNextSibling();
                        break;
                    }
                case XOR:
                    {
                        match(_t, XOR);
                        _t = _t.getNextSibling();
                        break;
                    }
                case CONCAT:
                    {
                        match(_t, CONCAT);
                        _t = _t.getNextSibling();
                        break;
                    }
                case PLUS:
                case MINUS:
                    {
                        plusMinusOperator(_t);
                        _t = retTree_;
                        break;
                    }
                case STAR:
                    {
                        match(_t, STAR);
                        _t = _t.getNextSibling();
                        break;
                    }
                case DIVIDE:
                    {
                        match(_t, DIVIDE);
                        _t = _t.getNextSibling();
                        break;
                    }
                case MOD:
                    {
                        match(_t, MOD);
                        _t = _t.getNextSibling();
                        break;
                    }
                case POW:
                    {
                        match(_t, POW);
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
        }

        /// <summary>
        /// Only validates and consumes one of the nine comparison operator nodes. The text the
        /// builder uses comes from the node the caller captured before calling.
        /// </summary>
        public void comparisonOperator(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case ASSIGNEQUAL:
                    {
                        match(_t, ASSIGNEQUAL);
                        _t = _t.getNextSibling();
                        break;
                    }
                case NOTEQUAL1:
                    {
                        match(_t, NOTEQUAL1);
                        _t = _t.getNextSibling();
                        break;
                    }
                case NOTEQUAL2:
                    {
                        match(_t, NOTEQUAL2);
                        _t = _t.getNextSibling();
                        break;
                    }
                case NULLEQUAL:
                    {
                        match(_t, NULLEQUAL);
                        _t = _t.getNextSibling();
                        break;
                    }
                case LESSTHANOREQUALTO:
                    {
                        match(_t, LESSTHANOREQUALTO);
                        _t = _t.getNextSibling();
                        break;
                    }
                case LESSTHAN:
                    {
                        match(_t, LESSTHAN);
                        _t = _t.getNextSibling();
                        break;
                    }
                case GREATERTHANOREQUALTO:
                    {
                        match(_t, GREATERTHANOREQUALTO);
                        _t = _t.getNextSibling();
                        break;
                    }
                case GREATERTHAN:
                    {
                        match(_t, GREATERTHAN);
                        _t = _t.getNextSibling();
                        break;
                    }
                case RXEQUAL:
                    {
                        match(_t, RXEQUAL);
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
        }

        /// <summary>
        /// Reads SELECTION, LPAREN, a table name, an optional COMMA with a second name, and RPAREN.
        /// Without the second name, filternameAST stays null. Example: two names give both strings,
        /// and one name gives the table name and null. Both names pass through identifier, so
        /// quoted names are unescaped.
        /// </summary>
        public ParsedSelectItemBuilder selectionObject(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            string datatableTmpAST = null;
            string filternameAST = null;
            match(_t, SELECTION);
            _t = _t.getNextSibling();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            datatableTmpAST = identifier(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case COMMA:
                    {
                        match(_t, COMMA);
                        _t = _t.getNextSibling();
                        filternameAST = identifier(_t);
                        _t = retTree_;
                        break;
                    }
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            ParsedSelectItemBuilder ret = new ParsedSelectionObjectBuilder(datatableTmpAST, filternameAST, null);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Dispatches an operand on its first node: literals, booleans, function calls, casts, IF,
        /// CASE, a leading sign, tuple comparisons, parenthesised expressions or scalar subqueries,
        /// column or hierarchy names, and HASH low-level column references. It returns an unbuilt
        /// builder so that selectItem can still attach an alias.
        /// </summary>
        public ParsedSelectItemBuilder subExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret = null;
            AST plusmn_AST = null;
            ParsedSelectItemBuilder plmyAST = null;
            string lexIdentTmpAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case Integer:
                case Real:
                case Float:
                case Decimal:
                case Long:
                case NULL:
                case StringLiteral:
                case HexLiteral:
                    {
                        ret = constant(_t);
                        _t = retTree_;
                        break;
                    }
                case FALSE:
                case TRUE:
                    {
                        ret = booleanExpressionConstant(_t);
                        _t = retTree_;
                        break;
                    }
                case FUNCTION:
                    {
                        ret = function(_t);
                        _t = retTree_;
                        break;
                    }
                case CAST:
                    {
                        ret = castSpecification(_t);
                        _t = retTree_;
                        break;
                    }
                case IF:
                    {
                        ret = ifExpression(_t);
                        _t = retTree_;
                        break;
                    }
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        ret = caseExpression(_t);
                        _t = retTree_;
                        break;
                    }
                case PLUS:
                case MINUS:
                    {
                        // A sign applies to the following operand through recursion, so a sign
                        // repeated twice, as in MINUS MINUS 5, makes two nested
                        // HandleUnaryOperator calls. The sign node is captured first because
                        // plusMinusOperator returns nothing.
                        plusmn_AST = _t == ASTNULL ? null : _t;
                        plusMinusOperator(_t);
                        _t = retTree_;
                        plmyAST = subExpression(_t);
                        _t = retTree_;
                        ret = ParserUtilities.HandleUnaryOperator(plusmn_AST.getText(), plmyAST, plusmn_AST);
                        break;
                    }
                case LANGULARBRACKET:
                    {
                        ret = tuplesComparison(_t);
                        _t = retTree_;
                        break;
                    }
                // Parentheses either group an expression or hold a scalar subquery, and
                // exprOrSubQuery decides which. Both require the closing RPAREN.
                case LPAREN:
                    {
                        match(_t, LPAREN);
                        _t = _t.getNextSibling();
                        ret = exprOrSubQuery(_t);
                        _t = retTree_;
                        match(_t, RPAREN);
                        _t = _t.getNextSibling();
                        break;
                    }
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                    {
                        ret = columnOrHierarchy(_t);
                        _t = retTree_;
                        break;
                    }
                // Form: HASH, StringLiteral, HASH, identifier. The string literal is unescaped
                // before use, and the first HASH node is kept for layout.
                case HASH:
                    {
                        AST hashTmp_AST = _t;
                        match(_t, HASH);
                        _t = _t.getNextSibling();
                        AST strTmp_AST = _t;
                        match(_t, StringLiteral);
                        _t = _t.getNextSibling();
                        match(_t, HASH);
                        _t = _t.getNextSibling();
                        lexIdentTmpAST = identifier(_t);
                        _t = retTree_;
                        ret = new ParsedLowLevelColumnExpressionBuilder(ExpressionUtilities.UnescapeStringLiteral(strTmp_AST.getText()),
                            lexIdentTmpAST, hashTmp_AST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Converts a literal node into a typed constant builder. Numeric text is passed on
        /// unparsed, tagged with a type by token: Integer as Integer, Long as LongInteger, Real as
        /// Real, Float as SingleReal, and Decimal as Currency. String literals are unescaped. Hex
        /// literals are parsed into an int and typed Integer. NULL becomes a null constant.
        /// </summary>
        public ParsedSelectItemBuilder constant(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret = null;
            AST intTmpAST = null;
            AST lngTmpAST = null;
            AST dblTmpAST = null;
            AST sglTmpAST = null;
            AST curTmpAST = null;
            AST strTmpAST = null;
            AST hexTmpAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case Integer:
                    {
                        intTmpAST = _t;
                        match(_t, Integer);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(intTmpAST.getText(), DataType.Integer, intTmpAST);
                        break;
                    }
                case Long:
                    {
                        lngTmpAST = _t;
                        match(_t, Long);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(lngTmpAST.getText(), DataType.LongInteger, lngTmpAST);
                        break;
                    }
                case Real:
                    {
                        dblTmpAST = _t;
                        match(_t, Real);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(dblTmpAST.getText(), DataType.Real, dblTmpAST);
                        break;
                    }
                case Float:
                    {
                        sglTmpAST = _t;
                        match(_t, Float);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(sglTmpAST.getText(), DataType.SingleReal, sglTmpAST);
                        break;
                    }
                case Decimal:
                    {
                        curTmpAST = _t;
                        match(_t, Decimal);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(curTmpAST.getText(), DataType.Currency, curTmpAST);
                        break;
                    }
                case NULL:
                    {
                        AST nullTmpAST = _t;
                        match(_t, NULL);
                        _t = _t.getNextSibling();
                        ret = new ParsedNullConstantBuilder(nullTmpAST);
                        break;
                    }
                case StringLiteral:
                    {
                        strTmpAST = _t;
                        match(_t, StringLiteral);
                        _t = _t.getNextSibling();
                        ret = new ParsedConstantBuilder<string>(ExpressionUtilities.UnescapeStringLiteral(strTmpAST.getText()), DataType.String, strTmpAST);
                        break;
                    }
                case HexLiteral:
                    {
                        hexTmpAST = _t;
                        match(_t, HexLiteral);
                        _t = _t.getNextSibling();
                        ret = new ParsedConstantBuilder<int>(ParserUtilities.ParseHexadecimal(hexTmpAST.getText()), DataType.Integer, hexTmpAST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Turns TRUE or FALSE into a Boolean constant builder and keeps the keyword node for
        /// layout.
        /// </summary>
        public ParsedSelectItemBuilder booleanExpressionConstant(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret = null;
            AST trueTmpAST = null;
            AST falseTmpAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case TRUE:
                    {
                        trueTmpAST = _t;
                        match(_t, TRUE);
                        _t = _t.getNextSibling();
                        ret = new ParsedConstantBuilder<bool>(true, DataType.Boolean, trueTmpAST);
                        break;
                    }
                case FALSE:
                    {
                        falseTmpAST = _t;
                        match(_t, FALSE);
                        _t = _t.getNextSibling();
                        ret = new ParsedConstantBuilder<bool>(false, DataType.Boolean, falseTmpAST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a FUNCTION root whose children are, in order: a name, which is LEFT, RIGHT or a
        /// non-quoted identifier; an optional NAMESPACE and second name; an optional HASH-delimited
        /// identifier list; a parenthesised argument list that may start with DISTINCT and may be
        /// empty; and an optional OVER clause. Every node that matters for layout is captured
        /// before it is consumed. When there are no arguments, paramList stays null, and without
        /// OVER the window clause stays empty.
        /// </summary>
        public ParsedFunctionCallBuilder function(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST numPrefixTmp_AST = null;
            AST distinctTmp_AST = null;
            AST numLParenTmp_AST = null;
            AST numRParenTmp_AST = null;
            AST numOverTmp_AST = null;
            string functionNameAST = null;
            string prefixAST = null;
            System.Collections.Generic.List<string> hashTableList = null;
            ParsedExpressionList<ParsedSelectItem> paramList = null;
            System.Collections.Generic.IList<ParsedSelectItem> windowClause = new System.Collections.Generic.List<ParsedSelectItem>();
            AST __t84 = _t;
            match(_t, FUNCTION);
            _t = _t.getFirstChild();
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case RIGHT:
                case LEFT:
                    {
                        // LEFT and RIGHT are keyword tokens, so they need their own rule to be
                        // used as function names. numPrefixTmp_AST stays null for them.
                        functionNameAST = leftRightFunctionName(_t);
                        _t = retTree_;
                        break;
                    }
                case NonQuotedIdentifier:
                    {
                        numPrefixTmp_AST = _t == ASTNULL ? null : _t;
                        functionNameAST = nonQuotedIdentifier(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                // With a namespace, the first name becomes the prefix and the second becomes the
                // function name. Example: a, NAMESPACE, b gives prefix "a" and function name "b",
                // while numPrefixTmp_AST still points at the node for a.
                case NAMESPACE:
                    {
                        match(_t, NAMESPACE);
                        _t = _t.getNextSibling();
                        string tmp = nonQuotedIdentifier(_t);
                        _t = retTree_;
                        prefixAST = functionNameAST;
                        functionNameAST = tmp;
                        break;
                    }
                case HASH:
                case LPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                // The identifier list between the two HASH nodes may be empty, in which case
                // identifierList returns an empty list instead of null.
                case HASH:
                    {
                        match(_t, HASH);
                        _t = _t.getNextSibling();
                        hashTableList = identifierList(_t);
                        _t = retTree_;
                        match(_t, HASH);
                        _t = _t.getNextSibling();
                        break;
                    }
                case LPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            numLParenTmp_AST = _t;
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            if (_t == null)
                _t = ASTNULL;
            // DISTINCT may only come first inside the parentheses. RPAREN is listed here so that a
            // DISTINCT with no arguments still reaches the argument switch, which then leaves
            // paramList null.
            switch (_t.Type)
            {
                case DISTINCT:
                    {
                        distinctTmp_AST = _t;
                        match(_t, DISTINCT);
                        _t = _t.getNextSibling();
                        break;
                    }
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
                case SELECTION:
                case TRUE:
                case HASH:
                case LPAREN:
                case RPAREN:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        paramList = expressionList(_t);
                        _t = retTree_;
                        break;
                    }
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            numRParenTmp_AST = _t;
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case OVER:
                    {
                        // After OVER there may be an LPAREN and, after the over list, an RPAREN.
                        // Each is checked on its own, and the window items come from over.
                        numOverTmp_AST = _t;
                        match(_t, OVER);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;

                        switch (_t.Type)
                        {
                            case LPAREN:
                                {
                                    match(_t, LPAREN);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            case NonQuotedIdentifier:
                            case QuotedIdentifier:
                            case FUNCTION:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        windowClause = over(_t);
                        _t = retTree_;
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case 3:
                                {
                                    break;
                                }
                            case RPAREN:
                                {
                                    match(_t, RPAREN);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        break;
                    }
                case 3:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            _t = __t84;
            _t = _t.getNextSibling();
            ParsedFunctionCallBuilder ret = new ParsedFunctionCallBuilder(prefixAST, functionNameAST, numLParenTmp_AST, distinctTmp_AST, paramList, numRParenTmp_AST, windowClause, hashTableList, numOverTmp_AST, numPrefixTmp_AST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Consumes a single PLUS or MINUS node and returns nothing. Callers capture the node
        /// beforehand to read the sign.
        /// </summary>
        public void plusMinusOperator(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case PLUS:
                    {
                        match(_t, PLUS);
                        _t = _t.getNextSibling();
                        break;
                    }
                case MINUS:
                    {
                        match(_t, MINUS);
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
        }

        /// <summary>
        /// Decides what a parenthesised operand holds. A SELECT node makes a scalar subquery that
        /// keeps that node for layout, and any expression start is parsed as an ordinary
        /// expression. The subquery is parsed by statement, which allows it to stop at the closing
        /// RPAREN that subExpression matches next.
        /// </summary>
        public ParsedSelectItemBuilder exprOrSubQuery(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret = null;
            AST tmpSelectAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case CAST:
                case FALSE:
                case IF:
                case NOT:
                case NULL:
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
                case BIOP:
                case COMP:
                case ISNULL:
                case ISERROR:
                case INEXPR:
                case FUNCTION:
                case SIMPLECASE:
                case SEARCHEDCASE:
                    {
                        ret = expression(_t);
                        _t = retTree_;
                        break;
                    }
                case SELECT:
                    {
                        tmpSelectAST = _t == ASTNULL ? null : _t;
                        ParsedSelectStatement innerRet = statement(_t);
                        _t = retTree_;
                        ret = new ParsedScalarSubQueryBuilder(innerRet, tmpSelectAST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a possibly dotted name and lets CreateColumnOrHierarchy decide which builder kind
        /// it becomes.
        /// </summary>
        public ParsedSelectItemBuilder columnOrHierarchy(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret;
            DbObject dbObjectAST = dbObjectWorker(_t);
            _t = retTree_;
            ret = ParserUtilities.CreateColumnOrHierarchy(dbObjectAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a CAST root whose children are LPAREN, an expression, AS, a type name and RPAREN.
        /// The type name goes through identifier, so it may be quoted. The CAST and AS nodes are
        /// kept for layout.
        /// </summary>
        public ParsedSelectItemBuilder castSpecification(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST castTmp_AST = null;
            AST asTmp_AST = null;
            string nonQTmpAST = null;
            AST __t105 = _t;
            castTmp_AST = _t == ASTNULL ? null : _t;
            match(_t, CAST);
            _t = _t.getFirstChild();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            var exprAST = expression(_t);
            _t = retTree_;
            asTmp_AST = _t;
            match(_t, AS);
            _t = _t.getNextSibling();
            nonQTmpAST = identifier(_t);
            _t = retTree_;
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            _t = __t105;
            _t = _t.getNextSibling();
            ParsedSelectItemBuilder ret = new ParsedCastBuilder(exprAST.Build(), nonQTmpAST, castTmp_AST, asTmp_AST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads an IF root whose children are LPAREN, a condition, a value, an optional else value
        /// and RPAREN, and rewrites it as a searched CASE with one WHEN clause. That clause has no
        /// WHEN or THEN nodes, so its layout entries are null. A true flag is passed to the
        /// builder, and the IF node stands in for the CASE keyword. Example: a condition and a
        /// value with no third argument give one clause and a null else.
        /// </summary>
        public ParsedSelectItemBuilder ifExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST ifTmp_AST = null;
            ParsedSelectItemBuilder expr1AST = null;
            ParsedSelectItemBuilder expr2AST = null;
            ParsedSelectItemBuilder expr3AST = null;
            AST __t98 = _t;
            ifTmp_AST = _t == ASTNULL ? null : _t;
            match(_t, IF);
            _t = _t.getFirstChild();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            expr1AST = expression(_t);
            _t = retTree_;
            match(_t, COMMA);
            _t = _t.getNextSibling();
            expr2AST = expression(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case COMMA:
                    {
                        match(_t, COMMA);
                        _t = _t.getNextSibling();
                        expr3AST = expression(_t);
                        _t = retTree_;
                        break;
                    }
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            _t = __t98;
            _t = _t.getNextSibling();
            var whenClausesList = new ImmutableListBuilder<ParsedWhenClause>
            {
new ParsedWhenClause(expr1AST.Build(), expr2AST.Build(), (ASTLayoutInformation)null, null)
            }.Build();
            ParsedSelectItemBuilder ret = new ParsedSearchedCaseBuilder(whenClausesList, expr3AST?.Build(), true, null, null, ifTmp_AST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Handles both CASE forms. In SIMPLECASE an input expression follows CASE and is then
        /// compared by the WHEN clauses. In SEARCHEDCASE the WHEN clauses come straight after CASE.
        /// Both need at least one WHEN, accept an optional ELSE and require END. The else tuple's
        /// Item1 is the ELSE node for layout and Item2 is its built expression, and both are null
        /// when ELSE is absent.
        /// </summary>
        public ParsedSelectItemBuilder caseExpression(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder ret = null;
            AST simpleTmp_AST = null;
            AST searchTmp_AST = null;
            AST caseEndTmp_AST = null;
            AST endTmp_AST = null;

            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case SIMPLECASE:
                    {
                        System.Tuple<AST, ParsedSelectItem> elseClauseAST = null;
                        AST __t92 = _t;
                        match(_t, SIMPLECASE);
                        _t = _t.getFirstChild();
                        simpleTmp_AST = _t;
                        match(_t, CASE);
                        _t = _t.getNextSibling();
                        var inputExpressionAST = expression(_t);
                        _t = retTree_;
                        var conditionsListAST = whenClauses(_t);
                        _t = retTree_;
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case ELSE:
                                {
                                    elseClauseAST = elseClause(_t);
                                    _t = retTree_;
                                    break;
                                }
                            case END:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        caseEndTmp_AST = _t;
                        match(_t, END);
                        _t = _t.getNextSibling();
                        _t = __t92;
                        _t = _t.getNextSibling();
                        ret = new ParsedSimpleCaseBuilder(inputExpressionAST.Build(), conditionsListAST, elseClauseAST?.Item2, elseClauseAST?.Item1, caseEndTmp_AST, simpleTmp_AST);
                        break;
                    }
                case SEARCHEDCASE:
                    {
                        System.Tuple<AST, ParsedSelectItem> elseClauseSearchedAST = null;
                        AST __t94 = _t;
                        match(_t, SEARCHEDCASE);
                        _t = _t.getFirstChild();
                        searchTmp_AST = _t;
                        match(_t, CASE);
                        _t = _t.getNextSibling();
                        var whenList = whenClauses(_t);
                        _t = retTree_;
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case ELSE:
                                {
                                    elseClauseSearchedAST = elseClause(_t);
                                    _t = retTree_;
                                    break;
                                }
                            case END:
                                {
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        endTmp_AST = _t;
                        match(_t, END);
                        _t = _t.getNextSibling();
                        _t = __t94;
                        _t = _t.getNextSibling();
                        ret = new ParsedSearchedCaseBuilder(whenList, elseClauseSearchedAST?.Item2, elseClauseSearchedAST?.Item1, endTmp_AST, searchTmp_AST);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a left tuple, an optional NOT, IN and LPAREN, then either a SELECT statement or
        /// one or more comma-separated tuples, and finally RPAREN. Example: a two-item tuple, NOT
        /// IN, and two two-item tuples give a left list of 2 items, a right list of 2 tuples and
        /// negation true. Negation is passed as a bool, so the NOT node itself is not kept.
        /// </summary>
        public ParsedTuplesComparisonBuilder tuplesComparison(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedTuplesComparisonBuilder tccAST = null;
            AST notTmp_AST = null;
            AST inTmp_AST = null;
            ImmutableList<ParsedSelectItem> lhsTupleListAST = null;
            ImmutableListBuilder<ImmutableList<ParsedSelectItem>> rhsTupleListAST = new ImmutableListBuilder<ImmutableList<ParsedSelectItem>>();
            ImmutableList<ParsedSelectItem> firstRhsTupleListAST = null;
            ImmutableList<ParsedSelectItem> nextRhsTupleListAST = null;
            ParsedSelectStatement innerSelectAST = null;
            lhsTupleListAST = tuple(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NOT:
                    {
                        notTmp_AST = _t;
                        match(_t, NOT);
                        _t = _t.getNextSibling();
                        break;
                    }
                case IN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            inTmp_AST = _t;
            match(_t, IN);
            _t = _t.getNextSibling();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case SELECT:
                    {
                        innerSelectAST = statement(_t);
                        _t = retTree_;
                        break;
                    }
                case LANGULARBRACKET:
                    {
                        firstRhsTupleListAST = tuple(_t);
                        _t = retTree_;
                        rhsTupleListAST.Add(firstRhsTupleListAST);
                        for (; ; )
                        {
                            if (_t == null)
                                _t = ASTNULL;
                            if (!(_t.Type == COMMA))
                            {
                                break;
                            }

                            match(_t, COMMA);
                            _t = _t.getNextSibling();
                            nextRhsTupleListAST = tuple(_t);
                            _t = retTree_;
                            rhsTupleListAST.Add(nextRhsTupleListAST);

                        }
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            match(_t, RPAREN);
            _t = _t.getNextSibling();

            // A non-null inner statement means the subquery form was parsed. Otherwise the
            // collected tuples are used, and there is always at least one, because the tuple
            // branch reads one before its loop.
            if (innerSelectAST != null)
                tccAST = new ParsedTuplesComparisonBuilder(lhsTupleListAST, innerSelectAST, notTmp_AST != null, inTmp_AST);
            else tccAST = new ParsedTuplesComparisonBuilder(lhsTupleListAST, rhsTupleListAST.Build(), notTmp_AST != null, inTmp_AST);
            retTree_ = _t;
            _nestingDepth--;
            return tccAST;
        }

        /// <summary>
        /// Reads an identifier followed by any number of DOT identifier pairs. It keeps the nodes
        /// rather than the returned text: the first name node starts the DbObject, and each later
        /// pair adds the DOT node and the name node. Example: a, DOT, b, DOT, c makes one DbObject
        /// from a and calls AddToken twice.
        /// </summary>
        public DbObject dbObjectWorker(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            DbObject ret;
            AST dot_AST = null;
            AST dotTmp_AST = null;
            AST t1_AST = _t == ASTNULL ? null : _t;
            identifier(_t);
            _t = retTree_;
            ret = new DbObject(t1_AST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == DOT))
                {
                    break;
                }

                dot_AST = _t;
                match(_t, DOT);
                _t = _t.getNextSibling();
                dotTmp_AST = _t == ASTNULL ? null : _t;
                identifier(_t);
                _t = retTree_;
                ret.AddToken(dot_AST, dotTmp_AST);

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Returns the node's text exactly as written. No unescaping is needed here, unlike
        /// quotedIdentifier.
        /// </summary>
        public string nonQuotedIdentifier(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST t = _t;
            match(_t, NonQuotedIdentifier);
            _t = _t.getNextSibling();
            string s = t.getText();
            retTree_ = _t;
            _nestingDepth--;
            return s;
        }

        /// <summary>
        /// Maps the LEFT or RIGHT keyword to the fixed lowercase names "left" and "right", whatever
        /// text the node holds.
        /// </summary>
        public string leftRightFunctionName(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            string result = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case LEFT:
                    {
                        match(_t, LEFT);
                        _t = _t.getNextSibling();
                        result = "left";
                        break;
                    }
                case RIGHT:
                    {
                        match(_t, RIGHT);
                        _t = _t.getNextSibling();
                        result = "right";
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

        /// <summary>
        /// Returns an empty list when the next node is HASH, which is how the closing delimiter in
        /// function allows an empty list. Otherwise it reads one or more comma-separated names and
        /// drops the comma nodes.
        /// </summary>
        public System.Collections.Generic.List<string> identifierList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            System.Collections.Generic.List<string> ret = new System.Collections.Generic.List<string>();
            string tmp74_AST = null;
            string tmp75_AST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case HASH:
                    {
                        break;
                    }
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                    {
                        tmp74_AST = identifier(_t);
                        _t = retTree_;
                        ret.Add(tmp74_AST);
                        for (; ; )
                        {
                            if (_t == null)
                                _t = ASTNULL;
                            if (!(_t.Type == COMMA))
                            {
                                break;
                            }

                            match(_t, COMMA);
                            _t = _t.getNextSibling();
                            tmp75_AST = identifier(_t);
                            _t = retTree_;
                            ret.Add(tmp75_AST);

                        }
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Builds the window items after OVER. A list of names becomes column or hierarchy items,
        /// and a FUNCTION node becomes a single function call item. The result is a fresh list in
        /// either case.
        /// </summary>
        public System.Collections.Generic.List<ParsedSelectItem> over(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            System.Collections.Generic.List<ParsedSelectItem> overClause = new System.Collections.Generic.List<ParsedSelectItem>();
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                    {
                        System.Collections.Generic.List<DbObject> colList = null;
                        colList = dbObjectList(_t);
                        _t = retTree_;
                        // A single object that reports extra tokens goes through
                        // RewriteNavigationObject. In every other case each object, dotted or not,
                        // goes through CreateColumnOrHierarchy. Example: one dotted name alone is
                        // rewritten, but the same dotted name followed by another name is not.
                        if (colList.Count == 1 && colList[0].ExtraTokens.Count > 0)
                        {
                            overClause.Add(ParserUtilities.RewriteNavigationObject(colList[0]));
                        }
                        else
                        {
                            foreach (var col in colList)
                            {
                                overClause.Add(ParserUtilities.CreateColumnOrHierarchy(col).Build());
                            }
                        }
                        break;
                    }
                case FUNCTION:
                    {
                        ParsedSelectItem tmp = null;
                        tmp = overFunctionCall(_t);
                        _t = retTree_;
                        overClause.Add(tmp);
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return overClause;
        }

        /// <summary>
        /// Reads one or more comma-separated, possibly dotted names in source order. Comma nodes
        /// are not kept.
        /// </summary>
        public System.Collections.Generic.List<DbObject> dbObjectList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            System.Collections.Generic.List<DbObject> result = new System.Collections.Generic.List<DbObject>();
            DbObject tmp78_AST = null;
            tmp78_AST = dbObjectWorker(_t);
            _t = retTree_;
            result.Add(tmp78_AST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                tmp78_AST = dbObjectWorker(_t);
                _t = retTree_;
                result.Add(tmp78_AST);

            }
            retTree_ = _t;
            _nestingDepth--;
            return result;
        }

        /// <summary>
        /// A restricted function call used inside OVER. The name must be a non-quoted identifier,
        /// with no namespace, HASH list, DISTINCT or window of its own. The arguments come from
        /// overFunctionArgumentList or are absent. The call is built at once with an empty window
        /// array and null for the omitted parts.
        /// </summary>
        public ParsedFunctionCall overFunctionCall(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST numPrefixTmp_AST = null;
            AST numLParenTmp_AST = null;
            AST numRParenTmp_AST = null;
            string functionNameAST = null;
            ParsedExpressionList<ParsedSelectItem> paramList = null;
            AST __t80 = _t;
            match(_t, FUNCTION);
            _t = _t.getFirstChild();
            numPrefixTmp_AST = _t == ASTNULL ? null : _t;
            functionNameAST = nonQuotedIdentifier(_t);
            _t = retTree_;
            numLParenTmp_AST = _t;
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            if (_t == null)
                _t = ASTNULL;
            // The accepted argument starts match exactly what overFunctionArgument handles, and
            // RPAREN allows an empty list.
            switch (_t.Type)
            {
                case MINUS:
                case Integer:
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                case StringLiteral:
                case PLUS:
                case FUNCTION:
                    {
                        paramList = overFunctionArgumentList(_t);
                        _t = retTree_;
                        break;
                    }
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            numRParenTmp_AST = _t;
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            _t = __t80;
            _t = _t.getNextSibling();
            ParsedFunctionCall ret = (ParsedFunctionCall)new ParsedFunctionCallBuilder(null, functionNameAST, numLParenTmp_AST, null, paramList, numRParenTmp_AST, new ParsedSelectItem[0], null, null, numPrefixTmp_AST).Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one or more comma-separated OVER arguments and keeps each comma as a separator
        /// between neighbouring items, in the same order as selectList.
        /// </summary>
        public ParsedExpressionList<ParsedSelectItem> overFunctionArgumentList(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST self = null;
            ParsedExpressionListBuilder<ParsedSelectItem> builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            ParsedSelectItem exprAST = null;
            ParsedSelectItem nextExprAST = null;

            exprAST = overFunctionArgument(_t);
            _t = retTree_;
            builder.Add(exprAST);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                self = _t;
                match(_t, COMMA);
                _t = _t.getNextSibling();
                nextExprAST = overFunctionArgument(_t);
                _t = retTree_;
                builder.AddSeparator(self);
                builder.Add(nextExprAST);

            }
            var ret = builder.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Accepts a limited set of argument forms and returns them already built: a nested OVER
        /// function call, a dotted name rewritten as a navigation object, a string or integer
        /// literal, or a signed operand. The signed case calls the general subExpression, so the
        /// signed operand may be any operand form, not just a number.
        /// </summary>
        public ParsedSelectItem overFunctionArgument(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItem ret = null;
            AST strTmp_AST = null;
            AST intTmp_AST = null;
            AST plusMinusOperatorAST = null;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case FUNCTION:
                    {
                        ret = overFunctionCall(_t);
                        _t = retTree_;
                        break;
                    }
                case NonQuotedIdentifier:
                case QuotedIdentifier:
                    {
                        DbObject overArgAST = dbObjectWorker(_t);
                        _t = retTree_;
                        ret = ParserUtilities.RewriteNavigationObject(overArgAST);
                        break;
                    }
                case StringLiteral:
                    {
                        strTmp_AST = _t;
                        match(_t, StringLiteral);
                        _t = _t.getNextSibling();
                        ret = new ParsedConstantBuilder<string>(ExpressionUtilities.UnescapeStringLiteral(strTmp_AST.getText()), DataType.String, strTmp_AST).Build();
                        break;
                    }
                case Integer:
                    {
                        intTmp_AST = _t;
                        match(_t, Integer);
                        _t = _t.getNextSibling();
                        ret = new NumericConstantBuilder(intTmp_AST.getText(), DataType.Integer, intTmp_AST).Build();
                        break;
                    }
                case PLUS:
                case MINUS:
                    {
                        ParsedSelectItemBuilder numberTmpAST = null;
                        plusMinusOperatorAST = _t == ASTNULL ? null : _t;
                        plusMinusOperator(_t);
                        _t = retTree_;
                        numberTmpAST = subExpression(_t);
                        _t = retTree_;
                        ret = ParserUtilities.HandleUnaryOperator(plusMinusOperatorAST.getText(), numberTmpAST, plusMinusOperatorAST).Build();
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads one or more WHEN subtrees and stops at the first node of another type. The counter
        /// makes a missing first WHEN throw NoViableAltException instead of returning an empty
        /// list.
        /// </summary>
        public ImmutableList<ParsedWhenClause> whenClauses(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            var listBuilder = new ImmutableListBuilder<ParsedWhenClause>();
            ParsedWhenClause whenClauseAST = null;
            int _cnt316 = 0;
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (_t.Type == WHEN)
                {
                    whenClauseAST = whenClause(_t);
                    _t = retTree_;
                    listBuilder.Add(whenClauseAST);
                }
                else
                {
                    if (_cnt316 >= 1)
                    {
                        break;
                    }
                    else
                    {
                        throw new NoViableAltException(_t);
                    }

                }

                _cnt316++;
            }
            ImmutableList<ParsedWhenClause> expAST = listBuilder.Build();
            retTree_ = _t;
            _nestingDepth--;
            return expAST;
        }

        /// <summary>
        /// Reads an ELSE root whose child is an expression. It returns the ELSE node, or null if
        /// the walk was at ASTNULL, together with the built expression, so that the caller can use
        /// both the layout and the value.
        /// </summary>
        public System.Tuple<AST, ParsedSelectItem> elseClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder expAST;
            AST __t102 = _t;
            AST elseTmp_AST = _t == ASTNULL ? null : _t;
            match(_t, ELSE);
            _t = _t.getFirstChild();
            expAST = expression(_t);
            _t = retTree_;
            _t = __t102;
            _t = _t.getNextSibling();
            System.Tuple<AST, ParsedSelectItem> ret = new System.Tuple<AST, ParsedSelectItem>(elseTmp_AST, expAST.Build());
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a WHEN root whose children are a condition, THEN and a result. Both expressions
        /// are built, and both keyword nodes are kept for layout.
        /// </summary>
        public ParsedWhenClause whenClause(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST whenTmp_AST = null;
            AST thenTmp_AST = null;
            ParsedSelectItemBuilder expAST = null;
            ParsedSelectItemBuilder expAST2 = null;
            AST __t107 = _t;
            whenTmp_AST = _t == ASTNULL ? null : _t;
            match(_t, WHEN);
            _t = _t.getFirstChild();
            expAST = expression(_t);
            _t = retTree_;
            thenTmp_AST = _t;
            match(_t, THEN);
            _t = _t.getNextSibling();
            expAST2 = expression(_t);
            _t = retTree_;
            _t = __t107;
            _t = _t.getNextSibling();
            ParsedWhenClause ret = new ParsedWhenClause(expAST.Build(), expAST2.Build(), whenTmp_AST, thenTmp_AST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads a column name and an optional AS alias, attaches the alias (null when absent) and
        /// builds the column. The cast throws InvalidCastException if the builder yields another
        /// type. Only end of input or COMMA may follow.
        /// </summary>
        public ParsedColumnObject unpivotColumn(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedColumnObjectBuilder result = null;
            ParsedAlias alias = null;
            result = columnObject(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case AS:
                    {
                        alias = this.alias(_t);
                        _t = retTree_;
                        break;
                    }
                case 3:
                case COMMA:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            result.Alias = alias;
            ParsedColumnObject ret = (ParsedColumnObject)result.Build();
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Turns a table or view name into a table reference builder. The alias is attached
        /// afterwards by tableDefinition, which is why the builder is returned unbuilt.
        /// </summary>
        public ParsedTableDefinitionBuilder viewObject(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            string lTmpAST = identifier(_t);
            _t = retTree_;
            ParsedTableReferenceBuilder ret = new ParsedTableReferenceBuilder(lTmpAST);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Maps the join keywords to an InternalJoinType and consumes them. CROSS and INNER take
        /// JOIN directly, FULL needs OUTER before JOIN, and LEFT and RIGHT need either OUTER or
        /// SINGLE MATCH before JOIN. A bare LEFT JOIN therefore throws, because OUTER is not
        /// optional here. Example: LEFT SINGLE MATCH JOIN gives LeftSingleMatchJoin.
        /// </summary>
        public InternalJoinType joinType(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            InternalJoinType joinType;
            switch (_t.Type)
            {
                case CROSS:
                    {
                        match(_t, CROSS);
                        _t = _t.getNextSibling();
                        match(_t, JOIN);
                        _t = _t.getNextSibling();
                        joinType = InternalJoinType.CrossJoin;
                        break;
                    }
                case INNER:
                    {
                        match(_t, INNER);
                        _t = _t.getNextSibling();
                        match(_t, JOIN);
                        _t = _t.getNextSibling();
                        joinType = InternalJoinType.InnerJoin;
                        break;
                    }
                case LEFT:
                    {
                        bool isSingle = false;
                        match(_t, LEFT);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case OUTER:
                                {
                                    match(_t, OUTER);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            case SINGLE:
                                {
                                    match(_t, SINGLE);
                                    _t = _t.getNextSibling();
                                    match(_t, MATCH);
                                    _t = _t.getNextSibling();
                                    isSingle = true;
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        match(_t, JOIN);
                        _t = _t.getNextSibling();
                        joinType = isSingle ? InternalJoinType.LeftSingleMatchJoin : InternalJoinType.LeftOuterJoin;
                        break;
                    }
                case RIGHT:
                    {
                        bool isSingle2 = false;
                        match(_t, RIGHT);
                        _t = _t.getNextSibling();
                        if (_t == null)
                            _t = ASTNULL;
                        switch (_t.Type)
                        {
                            case OUTER:
                                {
                                    match(_t, OUTER);
                                    _t = _t.getNextSibling();
                                    break;
                                }
                            case SINGLE:
                                {
                                    match(_t, SINGLE);
                                    _t = _t.getNextSibling();
                                    match(_t, MATCH);
                                    _t = _t.getNextSibling();
                                    isSingle2 = true;
                                    break;
                                }
                            default:
                                {
                                    throw new NoViableAltException(_t);
                                }

                        }
                        match(_t, JOIN);
                        _t = _t.getNextSibling();
                        joinType = isSingle2 ? InternalJoinType.RightSingleMatchJoin : InternalJoinType.RightOuterJoin;
                        break;
                    }
                case FULL:
                    {
                        match(_t, FULL);
                        _t = _t.getNextSibling();
                        match(_t, OUTER);
                        _t = _t.getNextSibling();
                        match(_t, JOIN);
                        _t = _t.getNextSibling();
                        joinType = InternalJoinType.FullOuterJoin;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return joinType;
        }

        /// <summary>
        /// Maps UNIONALL or UNION to the matching InternalUnionType and consumes the node.
        /// </summary>
        public InternalUnionType unionType(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            if (_t == null)
                _t = ASTNULL;
            InternalUnionType unionType;
            switch (_t.Type)
            {
                case UNIONALL:
                    {
                        match(_t, UNIONALL);
                        _t = _t.getNextSibling();
                        unionType = InternalUnionType.UnionAll;
                        break;
                    }
                case UNION:
                    {
                        match(_t, UNION);
                        _t = _t.getNextSibling();
                        unionType = InternalUnionType.Union;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            retTree_ = _t;
            _nestingDepth--;
            return unionType;
        }

        /// <summary>
        /// Reads INLINETABLE, LPAREN, one or more comma-separated columns and RPAREN. Each column
        /// is a bracketed list of constants followed by a required alias, and the columns are kept
        /// in source order.
        /// </summary>
        public ParsedInlineTableDefinitionBuilder inlineTableDefinition(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedInlineTableDefinition.Column c = null;
            ImmutableListBuilder<ParsedInlineTableDefinition.Column> columns = new ImmutableListBuilder<ParsedInlineTableDefinition.Column>();

            match(_t, INLINETABLE);
            _t = _t.getNextSibling();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            c = inlineTableColumn(_t);
            _t = retTree_;
            columns.Add(c);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                c = inlineTableColumn(_t);
                _t = retTree_;
                columns.Add(c);

            }
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            ParsedInlineTableDefinitionBuilder ret = new ParsedInlineTableDefinitionBuilder(columns.Build());
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Builds a join whose left side the caller has already parsed. It reads the join type and
        /// the right table, which may be parenthesised and so nest another join. An ON condition is
        /// optional only when RPAREN follows straight away. A CROSS join may still have an ON.
        /// Without ON, the condition passed on is null.
        /// </summary>
        public ParsedJoinDefinitionBuilder joinDefinition(AST _t, ParsedTableDefinition left)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedTableDefinition rt;
            InternalJoinType jt;
            ParsedSelectItemBuilder expAST = null;
            jt = joinType(_t);
            _t = retTree_;
            rt = tableDefinition(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case RPAREN:
                    {
                        break;
                    }
                case ON:
                    {
                        match(_t, ON);
                        _t = _t.getNextSibling();
                        expAST = expression(_t);
                        _t = retTree_;
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            ParsedJoinDefinitionBuilder ret = new ParsedJoinDefinitionBuilder(left, rt, jt, expAST?.Build());
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Builds a union whose left side the caller has already parsed. It reads the union type,
        /// the right table, ON, and then one or more column-pair groups separated by commas. Each
        /// group is LPAREN, left column, COMMA, right column, RPAREN and a required alias. The
        /// three lists grow together, so index i of lhs, rhs and alias comes from the same group.
        /// Example: two groups give three lists of length 2.
        /// </summary>
        public ParsedUnionDefinitionBuilder unionDefinition(AST _t, ParsedTableDefinition left)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedTableDefinition rt;
            InternalUnionType ut;
            ParsedColumnObjectBuilder l1 = null;
            ParsedColumnObjectBuilder r1 = null;
            ParsedAlias a1 = null;
            ImmutableListBuilder<ParsedSelectItem> lhs = new ImmutableListBuilder<ParsedSelectItem>();
            ImmutableListBuilder<ParsedSelectItem> rhs = new ImmutableListBuilder<ParsedSelectItem>();
            ImmutableListBuilder<ParsedAlias> alias = new ImmutableListBuilder<ParsedAlias>();

            ut = unionType(_t);
            _t = retTree_;
            rt = tableDefinition(_t);
            _t = retTree_;
            match(_t, ON);
            _t = _t.getNextSibling();
            match(_t, LPAREN);
            _t = _t.getNextSibling();
            l1 = columnObject(_t);
            _t = retTree_;
            match(_t, COMMA);
            _t = _t.getNextSibling();
            r1 = columnObject(_t);
            _t = retTree_;
            match(_t, RPAREN);
            _t = _t.getNextSibling();
            a1 = this.alias(_t);
            _t = retTree_;
            lhs.Add(l1.Build());
            rhs.Add(r1.Build());
            alias.Add(a1);
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                match(_t, LPAREN);
                _t = _t.getNextSibling();
                l1 = columnObject(_t);
                _t = retTree_;
                match(_t, COMMA);
                _t = _t.getNextSibling();
                r1 = columnObject(_t);
                _t = retTree_;
                match(_t, RPAREN);
                _t = _t.getNextSibling();
                a1 = this.alias(_t);
                _t = retTree_;
                lhs.Add(l1.Build());
                rhs.Add(r1.Build());
                alias.Add(a1);
            }
            ParsedUnionDefinitionBuilder ret = new ParsedUnionDefinitionBuilder(left, rt, ut, lhs.Build(), rhs.Build(), alias.Build());
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Parses the same clauses as statement, but for a subquery inside parentheses. The clause
        /// switches have no end-of-input case, so the subquery must be followed by RPAREN, which
        /// tableDefinition then matches. The statement is wrapped in a table builder so that the
        /// caller can attach an alias.
        /// </summary>
        public ParsedSubQueryBuilder subQuery(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectClause selAST = null;
            ParsedFromClause fromAST = null;
            ParsedWhereClause whereAST = null;
            ParsedGroupByClause groupByAST = null;
            ParsedOrderByClause orderByAST = null;

            selAST = selectClause(_t);
            _t = retTree_;
            fromAST = fromClause(_t);
            _t = retTree_;
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case WHERE:
                    {
                        whereAST = whereClause(_t);
                        _t = retTree_;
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
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case GROUP:
                    {
                        groupByAST = groupByClause(_t);
                        _t = retTree_;
                        break;
                    }
                case ORDER:
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            if (_t == null)
                _t = ASTNULL;
            switch (_t.Type)
            {
                case ORDER:
                    {
                        orderByAST = orderByClause(_t);
                        _t = retTree_;
                        break;
                    }
                case RPAREN:
                    {
                        break;
                    }
                default:
                    {
                        throw new NoViableAltException(_t);
                    }

            }
            ParsedSubQueryBuilder ret = new ParsedSubQueryBuilder(new ParsedSelectStatement(selAST, fromAST, whereAST, groupByAST, orderByAST));
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Reads LANGULARBRACKET, one or more comma-separated constants, RANGULARBRACKET and an AS
        /// alias. The values must be literals, because constant accepts nothing else, and each is
        /// built before it is stored.
        /// </summary>
        public ParsedInlineTableDefinition.Column inlineTableColumn(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            ParsedSelectItemBuilder val = null;
            ImmutableListBuilder<ParsedSelectItem> vals = new ImmutableListBuilder<ParsedSelectItem>();
            ParsedAlias alias = null;
            match(_t, LANGULARBRACKET);
            _t = _t.getNextSibling();
            val = constant(_t);
            _t = retTree_;
            vals.Add(val.Build());
            for (; ; )
            {
                if (_t == null)
                    _t = ASTNULL;
                if (!(_t.Type == COMMA))
                {
                    break;
                }

                match(_t, COMMA);
                _t = _t.getNextSibling();
                val = constant(_t);
                _t = retTree_;
                vals.Add(val.Build());

            }
            match(_t, RANGULARBRACKET);
            _t = _t.getNextSibling();
            alias = this.alias(_t);
            _t = retTree_;
            ParsedInlineTableDefinition.Column ret = new ParsedInlineTableDefinition.Column(vals.Build(), alias);
            retTree_ = _t;
            _nestingDepth--;
            return ret;
        }

        /// <summary>
        /// Consumes a QuotedIdentifier node and returns its text after UnescapeIdentifier, so
        /// callers get the name without its quoting.
        /// </summary>
        public string quotedIdentifier(AST _t)
        {
            _nestingDepth++;
            if (_nestingDepth > MaxNestingDepth)
            {
                throw new ExpressionTooDeepException();
            }

            AST t = _t;
            match(_t, QuotedIdentifier);
            _t = _t.getNextSibling();
            string s = ExpressionUtilities.UnescapeIdentifier(t.getText());
            retTree_ = _t;
            _nestingDepth--;
            return s;
        }
    }
}
