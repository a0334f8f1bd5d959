/*
 * Turns expression text into parsed syntax objects for column, plot, axis, hierarchy, relation,
 * query, create-view and search expressions, and builds simple column expressions directly. Most
 * SQL-style paths run the same pipeline: an optional Preprocessor pass, a SqlLexer, then a
 * SqlParser that keeps whitespace as hidden tokens, then a SqlTreeParser. After that come a
 * tree-height check, visitors that validate or rewrite, and the result object. Every parse body
 * runs inside HandleAntlrExceptions, which turns ANTLR and depth errors into
 * ExpressionParseException with a short excerpt of the source. Methods without "WithException"
 * mostly catch that exception and return it inside the result object, while the other methods let
 * it propagate. Comment and whitespace layout is recovered by walking the AST's hidden-token
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using antlr;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Search.Parser;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Data.Properties;
using SearchParser = Elteno.Dxp.Internal.Search.Parser.SearchParser;
using ExpressionTooDeepException = Elteno.Dxp.Data.Exceptions.ExpressionTooDeepException;
namespace Elteno.Dxp.Data.Expressions
{
	internal static class ExpressionParser
	{
		/// <summary>
		/// Width in characters of the source excerpt attached to parse errors, centred on the error
		/// position by GetExpressionContextString.
		/// </summary>
		private const int ExpressionContextLength = 40;

		#region Instance fields

		/// <summary>
		/// Nesting limit given to the SQL lexer and parser. It is read once from application
		/// settings when the class is first used.
		/// </summary>
		private static readonly int MaxNestingDepth = Elteno.Dxp.Data.Properties.Settings.Default.ExpressionParser_MaxNestingDepth;
		/// <summary>
		/// Limit on the Height of the built syntax tree. Each parse path checks it after tree
		/// parsing, and CreateTreeParser doubles it to set the tree parser's own nesting limit.
		/// </summary>
		private static readonly int MaxTreeHeight = Elteno.Dxp.Data.Properties.Settings.Default.ExpressionParser_MaxTreeHeight; 
		/// <summary>
		/// Nesting limit shared by the search and column-search lexers, parsers and tree parsers.
		/// </summary>
		private static readonly int MaxSearchNestingDepth = Elteno.Dxp.Data.Properties.Settings.Default.SearchExpressionParser_MaxNestingDepth;

		#endregion

		#region Instance Methods

		/// <summary>
		/// Builds a call to methodName with a single column argument and no alias.
		/// </summary>
		public static ColumnExpressionParsed BuildColumnExpression(string methodName, string columnName)
		{
			return ExpressionParser.BuildColumnExpression(methodName, columnName, null);
		}

		/// <summary>
		/// Builds methodName(columnName) without lexing or parsing. The column name becomes a
		/// QualifiedName as it stands, and a null or empty alias means no alias node.
		/// </summary>
		public static ColumnExpressionParsed BuildColumnExpression(string methodName, string columnName, String alias)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);
			ParsedColumnObject column = ParsedSelectItem.Column(new QualifiedName(columnName, null));
			ParsedAlias parsedAlias = null;

			if (!String.IsNullOrEmpty(alias))
				parsedAlias = new ParsedAlias(alias);

			return ExpressionParser.BuildColumnExpression(methodName, new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { column }), parsedAlias);
		}

		/// <summary>
		/// Builds a call to methodName with no arguments, for example a zero-argument function.
		/// </summary>
		public static ColumnExpressionParsed BuildColumnExpression(string methodName)
		{
			return ExpressionParser.BuildColumnExpression(methodName, ParsedSelectItem.EmptyList, null);
		}

		/// <summary>
		/// Wraps a bare column reference without calling any function. Unlike the other builders,
		/// it does not validate the column name here.
		/// </summary>
		public static ColumnExpressionParsed BuildColumnNameExpression(string columnName)
		{
			return new ColumnExpressionParsed(ParsedSelectItem.Column(new QualifiedName(columnName, null)));
		}

		/// <summary>
		/// Returns the longest prefix of expression that parses as a column search expression, or
		/// an empty string when none does. After each failed try it drops the last character, and
		/// if that character was a letter or digit it drops the whole run of letters and digits
		/// before it too. So a trailing partial word is removed at once. Example: if "foo bar"
		/// fails, the next try is "foo ".
		/// </summary>
		public static string FixColumnSearchExpression(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return string.Empty;
			}

			// Despite its name, charsToRemove holds the length of the prefix being tried. It
			// shrinks from the full length to 1, and the loop ends without returning once it
			// reaches 0.
			for (int charsToRemove = expression.Length; charsToRemove > 0; )
			{
				string testExpression = expression.Substring(0, charsToRemove);

				try
				{
					// Only success matters here. The parsed result is thrown away, and
					// ParseColumnSearchExpression returns null for a prefix that is exactly "*".
					ExpressionParser.ParseColumnSearchExpression(testExpression);
					return testExpression;
				}
				catch (ExpressionParseException)
				{
					// remove last character
					charsToRemove--;

					// charsToRemove now indexes the character just dropped. The loop walks left
					// over its word, so each step indexes the next dropped character, until the
					// character before it is not a letter or digit or the start is reached.
					bool isLetterOrDigit = char.IsLetterOrDigit(expression[charsToRemove]);
					while (isLetterOrDigit && charsToRemove > 0 && char.IsLetterOrDigit(expression[charsToRemove - 1]))
					{
						charsToRemove--;
						isLetterOrDigit = char.IsLetterOrDigit(expression[charsToRemove]);
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Same prefix-trimming search as FixColumnSearchExpression, but it tests each prefix with
		/// ParseSearchExpression. That method throws on a parse failure instead of returning an
		/// error object, which is what drives the trimming.
		/// </summary>
		public static string FixSearchExpression(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return string.Empty;
			}

			for (int charsToRemove = expression.Length; charsToRemove > 0; )
			{
				string testExpression = expression.Substring(0, charsToRemove);

				try
				{
					ExpressionParser.ParseSearchExpression(testExpression);
					return testExpression;
				}
				catch (ExpressionParseException)
				{
					// remove last character
					charsToRemove--;

					bool isLetterOrDigit = char.IsLetterOrDigit(expression[charsToRemove]);
					while (isLetterOrDigit && charsToRemove > 0 && char.IsLetterOrDigit(expression[charsToRemove - 1]))
					{
						charsToRemove--;
						isLetterOrDigit = char.IsLetterOrDigit(expression[charsToRemove]);
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Parses a single column expression and never throws ExpressionParseException.
		/// Preprocessor errors, empty input and parse failures all come back as error
		/// ColumnExpressionParsed objects that still carry the variables used.
		/// </summary>
		public static ColumnExpressionParsed ParseColumnExpression(string expression, PreprocessorContext ctx)
		{
			// A null expression is preprocessed as an empty string. The preprocessor is disposed
			// when parsing finishes, after its variable list has been captured in the result.
			using (var preprocessor = new Preprocessor(expression??string.Empty, ctx))
			{
				var preprocessedExpression = preprocessor.Preprocess();

				// Only the first preprocessor error is reported. Parsing is not tried once any
				// error exists.
				if (preprocessor.Errors.Count > 0)
				{
					return new ColumnExpressionParsed(expression, preprocessor.UsedPreprocessorVariables,
					                                  preprocessor.Errors[0]);
				}

				// Text that is empty after preprocessing, for example input that only contains
				// whitespace, is reported with an empty source string rather than the original
				// expression.
				if (string.IsNullOrWhiteSpace(preprocessedExpression))
				{
					return new ColumnExpressionParsed(string.Empty, preprocessor.UsedPreprocessorVariables,
					                                  ExpressionEmptyException.Create());
				}

				SqlLexer lexer = CreateLexer(new System.IO.StringReader(preprocessedExpression));
				var parser = CreateParser(lexer);
				try
				{
					return HandleAntlrExceptions(expression, preprocessedExpression, parser, () =>
						{
							// ncfeExpression is the parser rule for one column expression. Its AST
							// root is then fed to the tree parser's selectItem rule.
							parser.ncfeExpression();
							ParsedSelectItem ast = ExpressionParser.CreateTreeParser().selectItem(parser.getAST());
							if (ast.Height > MaxTreeHeight)
							{
								throw new ExpressionTooDeepException();
							}
							// Layout (comments and whitespace with line and column) is taken from
							// the raw parser AST before rewriting, so it matches the source text.
							var layout = ExpressionParser.Enumerate(parser.getAST()).GetComments();
							var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
							ast.Accept(rewriter);
							ast = (ParsedSelectItem) rewriter.Result;
							// The source text is passed lazily through a closure rather than as a
							// string.
							return new ColumnExpressionParsed(() => expression, ast, preprocessor.UsedPreprocessorVariables, layout);
						});
				}
				catch (ExpressionParseException exp)
				{
					return new ColumnExpressionParsed(expression, preprocessor.UsedPreprocessorVariables, exp);
				}
			}
		}

		/// <summary>
		/// Flattens the hidden tokens of all nodes into layout records, trimming trailing
		/// whitespace from each token's text. Distinct removes repeats, since one hidden token can
		/// be reached from more than one node, for example as hidden-after of one node and
		/// hidden-before of the next.
		/// </summary>
		private static IEnumerable<ASTLayoutInformation> GetComments(this IEnumerable<AnnotatedAST> roots)
		{
			return roots.SelectMany(GetHidden).Distinct().Select(t => new ASTLayoutInformation(t.getLine(), t.getColumn(), t.getText().TrimEnd()));
		}

		/// <summary>
		/// Yields a node's hidden tokens in source order. The hidden-before chain is linked
		/// backwards from the node, so it is collected first and then emitted in reverse. The
		/// hidden-after chain already runs forwards.
		/// </summary>
		private static IEnumerable<IHiddenStreamToken> GetHidden(this AnnotatedAST node)
		{
			IHiddenStreamToken before = node.getHiddenBefore();
			if (before != null)
			{
				var befores = new List<IHiddenStreamToken>(100);
				do
				{
					befores.Add(before);
					var next = before.getHiddenBefore();
					before = next;
				} while (before != null);
				for (int i = befores.Count - 1; i >= 0; i--)
				{
					yield return befores[i];
				}
			}
			var hiddenAfter = node.getHiddenAfter();
			while (hiddenAfter != null)
			{
				yield return hiddenAfter;
				hiddenAfter = hiddenAfter.getHiddenAfter();
			}
		}

		/// <summary>
		/// Preorder depth-first walk using an explicit stack instead of recursion, which avoids
		/// deep recursion on large trees. Siblings are pushed in reverse so they pop in source
		/// order. Example: root A with sibling B and children C, D gives A, C, D, B. With
		/// includeTopLevelSiblings false, only root's own subtree is walked.
		/// </summary>
		private static IEnumerable<AnnotatedAST> Enumerate(antlr.collections.AST root, bool includeTopLevelSiblings = true)
		{
			var stack = new Stack<antlr.collections.AST>();
			Action<antlr.collections.AST> pushSelfAndSiblings = node =>
			{
				if (node == null) return;
				if (node.getNextSibling() == null)
				{
					stack.Push(node);
					return;
				}
				// More than one node, we must reverse the nodes by first copying them to a temporary container
				var siblings =new List<antlr.collections.AST>();
				for (; node != null; node = node.getNextSibling()) siblings.Add(node);
				for (int i = siblings.Count - 1; i >= 0; i--) stack.Push(siblings[i]);
			};
			if (includeTopLevelSiblings) pushSelfAndSiblings(root);
			else if (root != null) stack.Push(root);
			var ret = new List<AnnotatedAST>();
			while (stack.Count > 0)
			{
				var node = stack.Pop();
				// The cast relies on the parser's AST factory having been set to
				// AnnotatedASTNodeCreator in CreateParser.
				ret.Add((AnnotatedAST)node);
				pushSelfAndSiblings(node.getFirstChild());
			}
			return ret;
		}


		/// <summary>
		/// Throwing variant that uses the default preprocessor context.
		/// </summary>
		public static ColumnExpressionParsed ParseColumnExpressionWithException(string expression)
		{
			return ParseColumnExpressionWithException(expression, PreprocessorContext.Default);
		}

		/// <summary>
		/// Throwing variant whose preprocessor context is built from the given table.
		/// </summary>
		public static ColumnExpressionParsed ParseColumnExpressionWithException(string expression, IDataTable table)
		{
			return ParseColumnExpressionWithException(expression, PreprocessorContext.FromTable(table));
		}

		//ncfe will not recognize a lone ident as a valid expression.
		public static bool IsValidNonQuotedIdentifier(string value, out bool multipleTokens)
		{
			// Reads at most two tokens straight from the lexer, with no hidden-token filter, so
			// leading or trailing whitespace counts as an extra token and sets multipleTokens.
			// Empty input gives false with multipleTokens false. A lexer error is also treated as
			// not valid.
			try
			{
				SqlLexer lexer = CreateLexer(new System.IO.StringReader(value));
				IToken first = lexer.nextToken();
				if (first.Type == Token.EOF_TYPE)
				{
					multipleTokens = false;
					return false;
				}

				var second = lexer.nextToken();
				multipleTokens = second.Type != Token.EOF_TYPE;

				return !multipleTokens && first.Type == SqlParser.NonQuotedIdentifier;
			}
			catch (antlr.ANTLRException)
			{
				multipleTokens = false;
				return false;
			}
		}


		/// <summary>
		/// Optimizes the resulting search expression by default.
		/// </summary>
		public static SearchExpression ParseColumnSearchExpression(string expression)
		{
			return ParseColumnSearchExpression(expression, true);
		}

		public static SearchExpression ParseColumnSearchExpression(string expression, bool optimize)
		{
			// Null, empty and the lone "*" all mean no search and return null, not an error.
			if (string.IsNullOrEmpty(expression) || expression.EqualsOrdinal("*"))
			{
				return null;
			}
			var lexer = new ColumnSearchLexer(new System.IO.StringReader(expression))
			{
				MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth
			};
			var parser = new ColumnSearchParser(lexer) {MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth};
			try
			{
				// The same text is passed as both source and preprocessed text, because search
				// expressions are not preprocessed.
				return ExpressionParser.HandleAntlrExceptions(expression, expression, parser, () =>
					{
					    parser.startExpr();
					    return new SearchExpression(new ColumnSearchTreeParser(){MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth}.startExpr(parser.getAST()), optimize);	
					});
			}
			catch (ExpressionParseException e)
			{
				// Parse failures are not thrown. They are returned inside a SearchExpression that
				// carries both the invariant message and the user-facing message.
				string localizedMessage = ExceptionHelper.GetUserMessage(e);
				return new SearchExpression(expression, e.Message, localizedMessage);
			}
		}

		/// <summary>
		/// Parses a create-view statement and throws on any failure. Input that is null or only
		/// whitespace fails at once with ExpressionEmptyException. The call is timed under the
		/// "ParseCreateViewExpression" block.
		/// </summary>
		public static CreateViewExpressionParsed ParseCreateViewExpression(string query)
		{
			using (Timing.BeginBlock("ParseCreateViewExpression"))
			{
				if (query == null || string.IsNullOrEmpty(query.Trim()))
					throw ExpressionEmptyException.Create();
				var lexer = ExpressionParser.CreateLexer(new System.IO.StringReader(query));
				var parser = ExpressionParser.CreateParser(lexer);

				return ExpressionParser.HandleAntlrExceptions(query, query, parser, () =>
					{
						parser.createView();
						var ast = ExpressionParser.CreateTreeParser().createView(parser.getAST());
						if (ast.Height > ExpressionParser.MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}
						var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
						ast.Accept(rewriter);
						// The cast assumes the rewriter returns the same node kind that the
						// createView tree rule produced.
						return new CreateViewExpressionParsed((ParsedCreateViewExpression)rewriter.Result);
					});
				
			}
		}

		/// <summary>
		/// Non-throwing hierarchy parse for input that is not empty. Empty or whitespace-only input
		/// still throws, because ValidateNotEmptyExpression runs outside the try. Parse and
		/// validation failures come back inside an error HierarchyExpressionParsed.
		/// </summary>
		public static HierarchyExpressionParsed ParseHierarchyExpression(string expression)
		{
			ValidateNotEmptyExpression(expression);
			var lexer = CreateLexer(new System.IO.StringReader(expression));
			var parser = CreateParser(lexer);
			try
			{
				return HandleAntlrExceptions(expression, expression, parser, () =>
					{
						parser.hierarchyExpression();
						var ast = CreateTreeParser().hierarchyExpression(parser.getAST());
						if (ast.Height > MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}

						// Validation visitor. Any exception it raises is converted by
						// HandleAntlrExceptions or caught below when it is an
						// ExpressionParseException.
						ast.Accept(new ValidateSelectionObjectUsage());

						return new HierarchyExpressionParsed(ast);
					});
			}
			catch (ExpressionParseException exp)
			{
				return new HierarchyExpressionParsed(() => expression, exp);
			}
		}

		/// <summary>
		/// Same steps as ParseHierarchyExpression, but parse and validation errors propagate to the
		/// caller.
		/// </summary>
		public static HierarchyExpressionParsed ParseHierarchyExpressionWithException(string expression)
		{
			ValidateNotEmptyExpression(expression);
			var lexer = CreateLexer(new System.IO.StringReader(expression));
			var parser = CreateParser(lexer);
			return HandleAntlrExceptions(expression, expression, parser, () =>
			{
				parser.hierarchyExpression();
				var ast = CreateTreeParser().hierarchyExpression(parser.getAST());
				if (ast.Height > MaxTreeHeight)
				{
					throw new ExpressionTooDeepException();
				}

				ast.Accept(new ValidateSelectionObjectUsage());

				return new HierarchyExpressionParsed(ast);
			});
		}

		/// <summary>
		/// Convenience overload that builds the preprocessor context from a document node.
		/// </summary>
		public static PlotExpressionParsed ParsePlotExpression(string expression, DocumentNode nodeContext)
		{
			return ParsePlotExpression(expression, PreprocessorContext.From(nodeContext));
		}

		/// <summary>
		/// Parses a plot expression and never throws ExpressionParseException. The categorical flag
		/// decides which error object is returned on failure. It starts from a "&lt;" prefix in the
		/// preprocessed text, is set when the parser's AST root text is "&lt;", and ends up as
		/// whether the tree parser produced a categorical expression.
		/// </summary>
		public static PlotExpressionParsed ParsePlotExpression(string expression, PreprocessorContext ctx)
		{
			using (var preprocessor = new Preprocessor(expression??string.Empty, ctx))
			{
				var strippedExprImage = preprocessor.Preprocess();

				if (preprocessor.Errors.Count > 0)
				{
					// Preprocessor errors are always reported as continuous, because categorical
					// detection has not happened yet.
					return PlotExpressionParsed.CreateContinuousErrorExpression(() => expression,
					                                                            preprocessor.UsedPreprocessorVariables,
					                                                            preprocessor.Errors[0]);
				}

				var lexer = CreateLexer(new System.IO.StringReader(strippedExprImage));
				var parser = CreateParser(lexer);
				bool categorical = strippedExprImage.StartsWith("<", StringComparison.Ordinal);

				try
				{
					return HandleAntlrExceptions(expression, strippedExprImage, parser, () =>
						{
							parser.plotExpression();

							if (parser.getAST() != null && parser.getAST().getText() == "<")
								categorical = true;
							
							var result = ExpressionParser.CreateTreeParser().plotExpression(parser.getAST());
							categorical = result is ParsedCategoricalPlotExpression;

							if (result.Height > MaxTreeHeight)
							{
								throw new ExpressionTooDeepException();
							}
							// When the parse leaves no AST, layout comes from re-lexing the
							// preprocessed text, with each token becoming one layout record.
							// Otherwise layout comes from the hidden tokens around the AST nodes.
							var layout = parser.getAST() == null ?
								ExpressionParser.EnumerateTokens(strippedExprImage).Select(token => new ASTLayoutInformation(token.getLine(), token.getColumn(), token.getText().Trim()))
								: ExpressionParser.Enumerate(parser.getAST()).GetComments();


							result.Accept(new ValidateSelectionObjectUsage());
							var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
							result.Accept(rewriter);
							// The rewritten result picks the constructor: a categorical result
							// uses the categorical overload, and anything else is cast to the
							// continuous form.
							var categoricalResult = rewriter.Result as ParsedCategoricalPlotExpression;
							if (categoricalResult != null)
								return new PlotExpressionParsed(categoricalResult, () => expression, preprocessor.UsedPreprocessorVariables, layout); 
							else
								return new PlotExpressionParsed((ParsedContinuousPlotExpression)rewriter.Result, () => expression, preprocessor.UsedPreprocessorVariables, layout); 
						});
				}
				catch (ExpressionParseException exp)
				{
					if (categorical)
						return PlotExpressionParsed.CreateCategoricalErrorExpression(() => expression,
						                                                              preprocessor.UsedPreprocessorVariables,
						                                                              exp);
					else
						return PlotExpressionParsed.CreateContinuousErrorExpression(() => expression,
						                                                            preprocessor.UsedPreprocessorVariables,
						                                                            exp);
				}
			}
		}

		/// <summary>
		/// Parses a full statement and throws on failure, including empty input. The rewritten tree
		/// is cast to ParsedSelectStatement, so the statement rule is expected to produce a select.
		/// </summary>
		public static QueryExpressionParsed ParseQuery(string query)
		{
			using (Timing.BeginBlock("ParseQuery"))
			{
				ValidateNotEmptyExpression(query);
			    var lexer = ExpressionParser.CreateLexer(new System.IO.StringReader(query));
				var parser = ExpressionParser.CreateParser(lexer);

				return ExpressionParser.HandleAntlrExceptions(query, query, parser, () =>
					{
						parser.statement();
						var ast = ExpressionParser.CreateTreeParser().statement(parser.getAST());
						if (ast.Height > ExpressionParser.MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}
						var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
						ast.Accept(rewriter);
						ParsedSelectStatement parsedSelectStatement = (ParsedSelectStatement)rewriter.Result;
						return new QueryExpressionParsed(parsedSelectStatement, null);
					});
			}
		}

		/// <summary>
		/// Parses a join-style relation and returns errors in the result instead of throwing. It
		/// needs exactly two distinct tables across the whole expression and an AND-tree of '='
		/// comparisons checked by ValidateRelationExpression. Example: "A.x = B.y AND A.z = B.w"
		/// finds tables A and B.
		/// </summary>
		public static RelationExpressionParsed ParseRelationExpression(string expression)
		{
			if (string.IsNullOrWhiteSpace(expression))
			{
				return new RelationExpressionParsed(() => expression, ExpressionEmptyException.Create());
			}
			var lexer = CreateLexer(new System.IO.StringReader(expression));
			var parser = CreateParser(lexer);
			try
			{
				return HandleAntlrExceptions(expression, expression, parser, () =>
					{
						parser.expression();
						var ast = CreateTreeParser().expression(parser.getAST()).Build();
						if (ast.Height > MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}
						ast.Accept(new ValidateSelectionObjectUsage());

						string table1, table2;

						var assigmentFinder = new AllTablesFinder();
						ast.Accept(assigmentFinder);
						// Any count other than two fails, including one table compared with itself
						// or three tables. RemoveOne takes the two names out in an order the code
						// does not rely on.
						if (assigmentFinder.Tables.Count == 2)
						{
							table1 = assigmentFinder.Tables.RemoveOne();
							table2 = assigmentFinder.Tables.RemoveOne();
						}
						else
						{
							var ex = new ExpressionParseException("A relation expression should only contain references to two tables.");
							ex.SetUserMessage(Localization.Format(Resources.Expression_RelationShouldContainTwoTables, assigmentFinder.Tables.Count), true);
							throw ex;
						}
						ValidateRelationExpression(ast);
						return new RelationExpressionParsed(ast, table1, table2);
					});
			}
			catch (ExpressionParseException exp)
			{
				return new RelationExpressionParsed(() => expression, exp);
			}
		}

		/// <summary>
		/// Throwing counterpart of ParseColumnSearchExpression that uses the general search grammar
		/// and always optimizes. Null, empty and "*" return null.
		/// </summary>
		public static SearchExpression ParseSearchExpression(string expression)
		{
			if ("*".EqualsOrdinal(expression) || string.IsNullOrEmpty(expression))
			{
				return null;
			}
			var lexer = new SearchLexer(new System.IO.StringReader(expression))
				{
					MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth
				};
			var parser = new SearchParser(lexer) {MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth};

			return ExpressionParser.HandleAntlrExceptions(expression, expression, parser, () =>
				{
					parser.startExpr();
					return new SearchExpression(new SearchTreeParser(){MaxNestingDepth = ExpressionParser.MaxSearchNestingDepth}.startExpr(parser.getAST()), true);
				});
		}



		/// <summary>
		/// Parses one axis (plot item) expression and throws on failure. Preprocessor errors are
		/// thrown before anything else, and the empty check then runs on the original text rather
		/// than the preprocessed text.
		/// </summary>
		internal static ColumnExpressionParsed ParseAxisExpressionWithException(string expression, PreprocessorContext context)
		{
			using (var preprocessor = new Preprocessor(expression??string.Empty, context))
			{
				var preprocessed = preprocessor.Preprocess();

				if (preprocessor.Errors.Count > 0)
				{
					throw preprocessor.Errors[0];
				}

				ValidateNotEmptyExpression(expression);
				SqlLexer lexer = CreateLexer(new System.IO.StringReader(preprocessed));
				var parser = CreateParser(lexer);
				return HandleAntlrExceptions(expression, preprocessed, parser, () =>
					{
						// topLevelPlotExpressionItem is the parser rule, and its AST is read by
						// the tree parser's plotExpressionItem rule.
						parser.topLevelPlotExpressionItem();
						ParsedSelectItem ast = ExpressionParser.CreateTreeParser().plotExpressionItem(parser.getAST());
						if (ast.Height > ExpressionParser.MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}
						var layout = ExpressionParser.Enumerate(parser.getAST()).GetComments();


						ast.Accept(new ValidateSelectionObjectUsage());
						var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
						ast.Accept(rewriter);
						ast = (ParsedSelectItem) rewriter.Result;
						return new ColumnExpressionParsed(() => expression, ast, preprocessor.UsedPreprocessorVariables, layout);
					});
			}
		}

		/// <summary>
		/// Throwing column-expression parse. It follows ParseColumnExpression step for step, but
		/// throws preprocessor, empty and parse errors. It also runs ValidateSelectionObjectUsage
		/// on the rewritten tree.
		/// </summary>
		internal static ColumnExpressionParsed ParseColumnExpressionWithException(string expression,
		                                                                          PreprocessorContext ctx)
		{
			using (var preprocessor = new Preprocessor(expression ?? string.Empty, ctx))
			{
				string preprocessedExpression = preprocessor.Preprocess();

				if (preprocessor.Errors.Count > 0)
				{
					throw preprocessor.Errors[0];
				}

				// Here the empty check applies to the preprocessed text, so input that
				// preprocesses to whitespace throws ExpressionEmptyException.
				ValidateNotEmptyExpression(preprocessedExpression);

				SqlLexer lexer = CreateLexer(new System.IO.StringReader(preprocessedExpression));
				var parser = CreateParser(lexer);
				return HandleAntlrExceptions(expression, preprocessedExpression, parser, () =>
					{
						parser.ncfeExpression();
						ParsedSelectItem ast = ExpressionParser.CreateTreeParser().selectItem(parser.getAST());
						if (ast.Height > ExpressionParser.MaxTreeHeight)
						{
							throw new ExpressionTooDeepException();
						}
						var layout = ExpressionParser.Enumerate(parser.getAST()).GetComments();
						var rewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
						ast.Accept(rewriter);
						ast = (ParsedSelectItem) rewriter.Result;
						ast.Accept(new ValidateSelectionObjectUsage());
						return new ColumnExpressionParsed(() => expression, ast, preprocessor.UsedPreprocessorVariables, layout);
					});
			}
		}

		/// <summary>
		/// Renders a lexer character for error messages. Newline, carriage return and tab become
		/// visible escapes like "\n". Vertical tab and form feed fall through to the plain
		/// character.
		/// </summary>
		private static string AntlrCharToString(int c)
		{
			switch (c)
			{
				case '\n':
					return "\\n";
				case '\r':
					return "\\r";
				case '\t':
					return "\\t";
				case '\v':
				case '\f':
					break;
				// 65535 is the value ANTLR's character stream uses at end of input. It is shown as
				// the localized end-of-expression text.
				case 65535:
					// A special antlr char indicating end of translation unit.
					return Elteno.Dxp.Data.Properties.Resources.EndOfExpression;
			}
			// Casts the ANTLR int back to a char.
			return string.Empty + ((char)c);
		}

		/// <summary>
		/// Shared builder for the public BuildColumnExpression overloads. It rejects a null or
		/// empty method name and creates the function-call node directly, with no parsing.
		/// </summary>
		private static ColumnExpressionParsed BuildColumnExpression(string methodName, 
			ImmutableList<ParsedSelectItem> arguments, ParsedAlias alias)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("methodName", methodName);
			ParsedSelectItem callParsed = ParsedSelectItem.FunctionCall(methodName, arguments, alias);
			return new ColumnExpressionParsed(callParsed);
		}

		/// <summary>
		/// Every SQL lexer uses hidden-stream tokens, which is needed for the hidden-token links
		/// that layout extraction and IdentifierNeedsEscaping read.
		/// </summary>
		private static SqlLexer CreateLexer(System.IO.TextReader reader)
		{
			var lexer = new SqlLexer(reader);
			lexer.setTokenCreator(CommonHiddenStreamToken.Creator);
			lexer.MaxNestingDepth= MaxNestingDepth;
			return lexer;
		}

		private static SqlParser CreateParser(SqlLexer lexer)
		{
			// The filter takes Whitespace tokens out of the parser's token stream but keeps them
			// linked to neighbouring tokens as hidden-before and hidden-after. This is how
			// comments and spacing survive into the AST.
			var tokenStreamHiddenTokenFilter = new antlr.TokenStreamHiddenTokenFilter(lexer);
			tokenStreamHiddenTokenFilter.hide(SqlParser.Whitespace);
			var parser = new SqlParser(tokenStreamHiddenTokenFilter) {MaxNestingDepth = MaxNestingDepth};
			// Makes the parser build AnnotatedAST nodes. Enumerate, GetComments and
			// ParseColumnExpressions cast to that type.
			parser.getASTFactory().setASTNodeCreator(AnnotatedASTNodeCreator.Instance);
			return parser;
		}

		/// <summary>
		/// A new tree parser is made for each use. Its nesting limit is twice the allowed tree
		/// height.
		/// </summary>
		private static SqlTreeParser CreateTreeParser() { return new SqlTreeParser() {MaxNestingDepth=MaxTreeHeight*2}; }

		private static string GetExpressionContextString(string expression, int line, int column)
		{
			if (expression.Length == 0)
			{
				return expression;
			}

			// seek the line index.
			int lineBegin = 0;
			if (line != 0)
			{
				for (int i = 0; i < line; i++)
				{
					lineBegin = expression.IndexOf("\n", lineBegin, StringComparison.Ordinal);
					if (lineBegin == -1 || lineBegin >= expression.Length)
					{
						// line not found.
						return string.Empty;
					}
				}
			}

			// Seek the column index
			int errorCharacterIndex = lineBegin + column;
			if (errorCharacterIndex >= expression.Length)
			{
				return string.Empty;
			}

			int contextBegin = errorCharacterIndex - ExpressionContextLength/2;
			if (contextBegin < 0)
			{
				contextBegin = 0;
			}

			int contextLength = (expression.Length - contextBegin);
			if (contextLength > ExpressionContextLength)
			{
				contextLength = ExpressionContextLength;
			}

			return expression.Substring(contextBegin, contextLength);
		}

		/// <summary>
		/// Lazily re-lexes text into its tokens, stopping before EOF. Whitespace tokens are
		/// included because no filter is applied.
		/// </summary>
		private static IEnumerable<IToken> EnumerateTokens(string preprocessedExpression)
		{
			var lexer = CreateLexer(new System.IO.StringReader(preprocessedExpression));
			var token = lexer.nextToken();
			while (token.Type != Token.EOF_TYPE)
			{
				yield return token;
				token = lexer.nextToken();
			}
		}

		/// <summary>
		/// Runs a parse body and maps every known failure to ExpressionParseException with
		/// invariant and localized messages, line, column and a context excerpt. The excerpt is cut
		/// from the original expression, while the empty-input test uses the preprocessed text.
		/// ExpressionParseException raised by the body passes through unchanged because no clause
		/// matches it.
		/// </summary>
		private static T HandleAntlrExceptions<T>(string expression, string preprocessedExpression, antlr.Parser parser, [InstantHandle]Func<T> method)
		{
			try
			{
				// The inner try unwraps a lexer error that reached the parser wrapped as
				// TokenStreamRecognitionException. The outer clauses can then classify the
				// underlying recognition exception by its real type.
				try
				{
					return method();
				}
				catch (antlr.TokenStreamRecognitionException ce)
				{
					// Re-throw downright exceptions.
					throw ce.recog;
				}
			}
			catch (antlr.NoViableAltException noViableAltException)
			{
				int line = noViableAltException.getLine();
				int column = noViableAltException.getColumn();
				// Running into EOF with no viable alternative in the SQL parser, when the text
				// lexes only to Whitespace tokens, counts as empty input. ExpressionEmptyException
				// is thrown instead of a syntax error. The exception comes from a catch clause, so
				// the sibling clauses do not see it.
				if (parser is SqlParser && noViableAltException.token != null && noViableAltException.token.Type == Token.EOF_TYPE &&
				    EnumerateTokens(preprocessedExpression).All(token => token.Type == SqlParser.Whitespace))
				{
					throw ExpressionEmptyException.Create();
				}
				string context = GetExpressionContextString(expression, line, column);
				var e = new ExpressionParseException(
					Localization.FormatInvariant("The expression is not valid after '{0}' on line {1} character {2}.", noViableAltException.token != null ? noViableAltException.token.getText() : string.Empty,
					                      line, column), noViableAltException, line, column, context);
				string localizedMessage = Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_InvalidAfter,
				                                              noViableAltException.token == null ? string.Empty : noViableAltException.token.getText(), line, column);
				e.SetUserMessage(localizedMessage, true);
				throw e;
			}
			catch (antlr.NoViableAltForCharException catchException)
			{
				const string UnexpectedCharacterMessage = @"Invalid character '{0}' on line {1} character {2}.";
				int line = catchException.getLine();
				int column = catchException.getColumn();
				string context = GetExpressionContextString(expression, line, column);
				var ex = new ExpressionParseException(
					Localization.FormatInvariant(UnexpectedCharacterMessage, catchException.foundChar, line,
					                      column), catchException, line, column, context);
				string localizedMessage = Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_InvalidCharacter, catchException.foundChar, line, column);
				ex.SetUserMessage(localizedMessage, true);
				throw ex;
			}
			catch (antlr.MismatchedTokenException x)
			{
				int line = x.getLine();
				int column = x.getColumn();
				string context = ExpressionParser.GetExpressionContextString(expression, line, column);
				string target = ((x.token != null) ? x.token.getText() : string.Empty);
				// Without a parser the token names cannot be looked up, so the raw exception text
				// is used and no localized message is set.
				if (parser == null)
				{
					throw new ExpressionParseException(x.ToString(), x, line, column, context);
				}
				// Builds the expected-token text. A quoted literal name such as "\"AS\"" loses its
				// quotes, which needs more than two characters, and symbolic names like RPAREN
				// become ")" through PrettyPrintToken.
				string expected = parser.getTokenName(x.expecting);
				if (expected != null && expected.Length > 2 &&
				    expected.StartsWith("\"", StringComparison.Ordinal) &&
				    expected.EndsWith("\"", StringComparison.Ordinal))
				{
					expected = expected.Substring(1, expected.Length - 2);
				}
				expected = ExpressionParser.PrettyPrintToken(expected);
				var ex = new ExpressionParseException(
					Localization.FormatInvariant(@"Expected '{0}' but found '{1}' on line {2} character {3}.", expected, target,
					                      line, column), x,line, column, context);
				string localizedMessage = Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_NonExpectedToken, expected ?? string.Empty, target ?? string.Empty, line, column);
				ex.SetUserMessage(localizedMessage, true);
				throw ex;
			}
			catch (antlr.MismatchedCharException catchException)
			{
				int line = catchException.getLine();
				int column = catchException.getColumn();
				string context = ExpressionParser.GetExpressionContextString(expression, line, column);
				string target = ExpressionParser.AntlrCharToString(catchException.foundChar);
				string expected = ExpressionParser.AntlrCharToString(catchException.expecting);
				var ex = new ExpressionParseException(
					Localization.FormatInvariant(@"Expected '{0}' but found '{1}' on line {2} character {3}.", expected, target,
					                      line, column), catchException, line, column, context);
				string localizedMessage;
				// When either character cannot be rendered, the user sees a generic
				// incomplete-expression message instead of "expected X but found Y".
				if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(target))
					localizedMessage = Resources.Expression_ExpressionIsNotComplete;
				else
					localizedMessage = Localization.Format(Resources.Expression_NonExpectedToken, expected, target, line, column);
				ex.SetUserMessage(localizedMessage, true);
				throw ex;
			}
			catch (ArgumentException ae)
			{
				throw new ExpressionParseException(ae.Message, ae);
			}
			catch (antlr.ANTLRException ae)
			{
				throw new ExpressionParseException(ae.ToString(), ae);
			}
			catch (ExpressionTooDeepException etde)
			{
				throw new ExpressionParseException("Expression too complex", etde).SetUserMessage(Resources.Expression_TooComplex, true);
			}
			catch (Elteno.Dxp.Internal.Search.Parser.ExpressionTooDeepException etde)
			{
				throw new ExpressionParseException("Expression too complex", etde).SetUserMessage(Resources.Expression_TooComplex, true);
			}
		}

		/// <summary>
		/// Parses a comma-separated list of column expressions and returns errors as a one-element
		/// list instead of throwing. Each item gets its own layout by walking the parser's
		/// top-level sibling nodes in step with the list's separators.
		/// </summary>
		internal static ColumnExpressionList ParseColumnExpressions(string expression, PreprocessorContext ctx)
		{
			string localExpression = expression;
			using (var preprocessor = new Preprocessor(expression ?? string.Empty, ctx))
			{
				// One lazily created source-text closure is shared by every item in the list.
				Func<string> builder = null;

				var preprocessResult = preprocessor.Preprocess();

				if (preprocessor.Errors.Count > 0)
				{
					var error = new ColumnExpressionParsed(localExpression, preprocessor.UsedPreprocessorVariables,
					                                       preprocessor.Errors[0]);
					return ColumnExpressionList.FromList(new[] { error });
				}

				if (string.IsNullOrWhiteSpace(preprocessResult))
				{
					var error = new ColumnExpressionParsed(string.Empty, preprocessor.UsedPreprocessorVariables,
					                                       ExpressionEmptyException.Create());
					return ColumnExpressionList.FromList(new[] { error });
				}

				SqlLexer lexer = CreateLexer(new System.IO.StringReader(preprocessResult));
				var parser = CreateParser(lexer);

				try
				{
					return HandleAntlrExceptions(expression, preprocessResult, parser, () =>
						{
							parser.selectList();
							var treeParser = ExpressionParser.CreateTreeParser();
							var node = (AnnotatedAST) parser.getAST();
							var selectStatement = treeParser.selectList(node);
							var results = new List<ColumnExpressionParsed>();
							int index = 0;
							foreach (var selectItem in selectStatement)
							{
								if (selectItem.Height > MaxTreeHeight)
								{
									throw new ExpressionTooDeepException();
								}
								// Starts this item's layout with the current top-level node's
								// subtree only, not its siblings.
								var layout = ExpressionParser.Enumerate(node, false);
								node = (AnnotatedAST) node.getNextSibling();

								// The item at index is followed by separator index, if any. The
								// last item has no separator, so it takes every remaining sibling.
								ASTLayoutInformation separator = index < selectStatement.Separators.Count ? selectStatement.Separators[index] : null;
								// Adds following siblings to this item until the node whose Layout
								// is the separator is reached. That separator node is then skipped
								// so the next item starts after it.
								while (node != null && (separator == null || node.Layout != separator))
								{
									layout=layout.Concat(ExpressionParser.Enumerate(node,false));
									node = (AnnotatedAST) node.getNextSibling();
								}
								node = node == null ? null : (AnnotatedAST) node.getNextSibling();
								var lay = layout.GetComments();
								selectItem.Accept(new ValidateSelectionObjectUsage());
								var tableHierarchiesInThenExpressionsToColumnsRewriter = new TableHierarchiesInThenExpressionsToColumnsRewriter();
								selectItem.Accept(tableHierarchiesInThenExpressionsToColumnsRewriter);
								var newselectItem = (ParsedSelectItem) tableHierarchiesInThenExpressionsToColumnsRewriter.Result;
								results.Add(new ColumnExpressionParsed(builder ?? (builder = () => localExpression), newselectItem,
								                                       preprocessor.UsedPreprocessorVariables, lay));
								// index keeps the item and separator counts aligned. Separators
								// are handed on unchanged to ColumnExpressionList.
								index++;
							}
							return new ColumnExpressionList(results, selectStatement.Separators);
						});
				}
				catch (ExpressionParseException ex)
				{
					var error = new ColumnExpressionParsed(localExpression, preprocessor.UsedPreprocessorVariables, ex);
					return ColumnExpressionList.FromList(new[] { error });
				}
			}
		}

		/// <summary>
		/// Returns false only when name lexes to exactly one non-quoted identifier token followed
		/// by EOF, with no hidden tokens on either. Any lexer error, empty input or extra token
		/// means escaping is needed.
		/// </summary>
		internal static bool IdentifierNeedsEscaping(string name)
		{
			var lexer = CreateLexer(new System.IO.StringReader(name));
			try
			{
				// The cast holds because CreateLexer sets the hidden-stream token creator.
				var t = (CommonHiddenStreamToken) lexer.nextToken();
				if (t.Type != SqlParser.NonQuotedIdentifier || t.getHiddenBefore() != null || t.getHiddenAfter() != null)
					return true;
				t = (CommonHiddenStreamToken)lexer.nextToken();
				if (t.Type != Token.EOF_TYPE || t.getHiddenBefore() != null || t.getHiddenAfter() != null)
					return true;

			}
			catch (antlr.ANTLRException)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region Class Methods

		/// <summary>
		/// Yields root and then each of its following siblings, in order.
		/// </summary>
		private static IEnumerable<antlr.collections.AST> AsList(antlr.collections.AST root)
		{
			antlr.collections.AST node = root;
			while (node != null)
			{
				yield return node;
				node = node.getNextSibling();
			}
		}

		/// <summary>
		/// A root with its own Layout stands for itself. Otherwise its children chain is returned
		/// as the top-level nodes.
		/// </summary>
		private static IEnumerable<AnnotatedAST> GetTopLevelNodes(AnnotatedAST root)
		{
			if (root.Layout != null)
				return new AnnotatedAST[]{root};
			return AsList(root.getFirstChild()).Cast<AnnotatedAST>();
		}

		/// <summary>
		/// Maps grammar token names in mismatch messages to the symbols users type. Both EOF
		/// spellings become the localized end-of-expression text, and unknown names, including
		/// null, are returned unchanged.
		/// </summary>
		private static string PrettyPrintToken(string expected)
		{
			switch (expected)
			{
				case "DOT": return ".";
				case "COMMA": return ",";
				case "ASSIGNEQUAL": return "=";
				case "NOTEQUAL1": return "<>";
				case "NOTEQUAL2": return "!=";
				case "LESSTHANOREQUALTO1": return "<=";
				case "LESSTHAN": return "<";
				case "GREATERTHANOREQUALTO1": return ">=";
				case "RXEQUAL": return "~=";
				case "GREATERTHAN": return ">";
				case "LPAREN": return "(";
				case "RPAREN": return ")";
				case "DIVIDE": return "/";
				case "PLUS": return "+";
				case "MINUS": return "-";
				case "STAR": return "*";
				case "MOD": return "%";
				case "CONCAT": return "&";
				case "EOF":
				case "<EOF>": return Resources.EndOfExpression;
				default: return expected;
			}
		}


		/// <summary>
		/// Always throws. The annotation tells code analysis that control does not return, which
		/// ValidateRelationExpression relies on before it reads assignment.
		/// </summary>
		[TerminatesProgram]
		private static void ThrowUnexpectedExpressionPart(ParsedSqlAst ast)
		{
			throw new ExpressionParseException(Localization.FormatInvariant("Found unexpected expression part {0}", ast))
				.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_UnexpectedExpressionPart, ast), true);
		}

		/// <summary>
		/// Rejects null, empty and whitespace-only text with ExpressionEmptyException.
		/// </summary>
		private static void ValidateNotEmptyExpression(string expression)
		{
			if (!string.IsNullOrWhiteSpace(expression))
				return;
			throw ExpressionEmptyException.Create();
		}

		/// <summary>
		/// Checks one '=' comparison of a relation. Each side must refer to exactly one table, and
		/// the two tables must differ, compared with string equality. Example: "A.x = A.y" fails
		/// with the same-tables error, and "A.x + B.z = C.y" fails on its left side with a count of
		/// 2.
		/// </summary>
		private static void ValidatePart(ParsedSearchComparisonOperator comparisonOperator)
		{
			string table1, table2;
			var assignmentFinder = new AllTablesFinder();
			comparisonOperator.First.Accept(assignmentFinder);

			if (assignmentFinder.Tables.Count != 1)
			{
				var ex = new ExpressionParseException(Localization.FormatInvariant("The relation part '{0}' should only contain one table reference - not {1}",
				                                                                   comparisonOperator.First,
				                                                                   assignmentFinder.Tables.Count));
				ex.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_RelationPartShouldOnlyReferOneTable,
				                                      comparisonOperator.First,
				                                      assignmentFinder.Tables.Count), true);
				throw ex;
			}
			table1 = assignmentFinder.Tables.RemoveOne();
			assignmentFinder = new AllTablesFinder();
			comparisonOperator.Second.Accept(assignmentFinder);


			if (assignmentFinder.Tables.Count != 1)
			{
				var ex = new ExpressionParseException(Localization.FormatInvariant("The relation part '{0}' should only contain one table reference - not {1}",
				                                                                   comparisonOperator.Second,
				                                                                   assignmentFinder.Tables.Count));
				ex.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_RelationPartShouldOnlyReferOneTable,
				                                      comparisonOperator.Second, assignmentFinder.Tables.Count), true);
				throw ex;
			}
			table2 = assignmentFinder.Tables.RemoveOne();
			if (table1 == table2)
			{
				var ex = new ExpressionParseException(Localization.FormatInvariant("The tables {0} and {1} in the expression part {2} should not be the same.",
				                                                                   table1, table2, comparisonOperator));
				ex.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_SameTables, table1, table2, comparisonOperator), true);
				throw ex;
			}
		}

		/// <summary>
		/// Walks the relation tree recursively. Binary operators must be AND, case-insensitive, and
		/// every leaf must be a '=' search comparison validated by ValidatePart. Any other node
		/// kind ends with ThrowUnexpectedExpressionPart.
		/// </summary>
		private static void ValidateRelationExpression(ParsedSqlAst s)
		{
			var op = s as ParsedBinaryOperator;
			if (op != null)
			{
				if (!op.OperatorSymbol.Equals("AND", StringComparison.OrdinalIgnoreCase)) // Do not localize keyword
				{
					var ex = new ExpressionParseException("The only allowed binary operator symbol in relation expressions is AND");
					ex.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_RelationOnlyAllowedBinaryOperatorIsAnd, op.OperatorSymbol), true);
					throw ex;
				}
				ValidateRelationExpression(op.LeftHandSide);
				ValidateRelationExpression(op.RightHandSide);
				return;
			}

			var assignment = s as ParsedSearchComparisonOperator;
			if (assignment == null)
				ThrowUnexpectedExpressionPart(s);

			if (assignment.Operator != "=")
			{
				var ex = new ExpressionParseException("The only allowed comparison in relation expressions is =");
				ex.SetUserMessage(Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_RelationOnlyAllowedComparisonIsEqual, assignment.Operator), true);
				throw ex;
			}

			ValidatePart(assignment);
		}

		#endregion

		#region Helper classes/structs

		/// <summary>
		/// Singleton factory for the parser's AST factory. Every node the SQL parser creates is an
		/// AnnotatedAST, which carries the hidden-token and Layout information read above.
		/// </summary>
		sealed class AnnotatedASTNodeCreator : antlr.ASTNodeCreator
		{
			private AnnotatedASTNodeCreator() { }

			public override string ASTNodeTypeName { get { return typeof(AnnotatedAST).FullName; } }
			public override antlr.collections.AST Create() { return new AnnotatedAST(); }

			public static readonly AnnotatedASTNodeCreator Instance = new AnnotatedASTNodeCreator();
		}

		#endregion
	}
}
