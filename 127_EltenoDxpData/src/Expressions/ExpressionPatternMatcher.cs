/*
 * Matches parsed expression syntax trees against a fixed pattern tree, in which placeholder
 * columns act as wildcards or capture variables, and reports what each variable captured. The
 * pattern is parsed and normalized once, when the matcher is created. Every TryMatch overload
 * funnels into the syntax-tree overload, which normalizes the candidate in the same way and walks
 * both trees in step with a fresh MatchVisitor. The visitor keeps the current pattern node in a
 * field that Match swaps in before dispatching and restores afterwards, so each Visit overload can
 * cast that field to its own node type. Any mismatch clears a sticky success flag, and the
 * bindings, collected by variable name, are handed to ExpressionPatternMatch only on success.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using SyntaxTree_Parsed = Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions
{
	#region Class: ExpressionPatternMatcher

	/// <summary>
	/// Represents a pattern matcher for text expressions.
	/// </summary>
	internal class ExpressionPatternMatcher
	{
		#region Methods

		#region Constructors

		/// <summary>
		/// Creates a pattern matcher for the given pattern.
		/// </summary>
		public static ExpressionPatternMatcher Create(string pattern)
		{
			// Empty strings are rejected here as well as null, so the parser never receives an
			// empty pattern.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("pattern", pattern);

			// The pattern is parsed with the same axis-expression parser and default preprocessing
			// as the candidates in TryMatch(string), so equal text produces equally shaped trees.
			ColumnExpressionParsed patternExpression = ExpressionParser.ParseAxisExpressionWithException(pattern, Preprocessing.PreprocessorContext.Default);
			return new ExpressionPatternMatcher(patternExpression.SyntaxTree);
		}

		/// <summary>
		/// Creates a pattern matcher.
		/// </summary>
		public static ExpressionPatternMatcher Create(SyntaxTree_Parsed.ParsedSelectItem pattern)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("pattern", pattern);

			return new ExpressionPatternMatcher(pattern);
		}
		private ExpressionPatternMatcher(SyntaxTree_Parsed.ParsedSelectItem pattern)
		{
			// Applies the same two normalization steps, in the same order, that TryMatch applies
			// to each candidate, so both sides are compared in the same form.
			pattern = StripEmptyPostAggregates(pattern);
			pattern = NormalizeIfStatements(pattern);
			this.pattern = pattern;
		}
		#endregion

		#region Match
		/// <summary>
		/// Gets the template pattern.
		/// </summary>
		public ExpressionPatternMatch GetTemplate()
		{
			ExpressionPatternMatch match;
			// Matches the pattern against itself, so each capture variable is bound to its own
			// placeholder node. The result is null when the pattern contains a node kind whose
			// Visit always fails, such as a unary operator or a subquery.
			this.TryMatch(this.pattern, out match);
			return match;
		}

		/// <summary>
		/// Tries to match the expression script to the predefined pattern.
		/// </summary>
		public bool TryMatch(string expression, out ExpressionPatternMatch match)
		{
			ColumnExpressionParsed parsedExpression = ExpressionParser.ParseAxisExpressionWithException(expression, Preprocessing.PreprocessorContext.Default);
			// A null parse result is reported as no match rather than passed on, and match is
			// always null when false is returned.
			if (parsedExpression == null)
			{
				match = null;
				return false;
			}

			return this.TryMatch(parsedExpression, out match);
		}

		/// <summary>
		/// Tries to match the parsed expression to the predefined pattern.
		/// </summary>
		public bool TryMatch(ColumnExpressionParsed expression, out ExpressionPatternMatch match)
		{
			// An expression that parsed with errors never matches.
			if (expression == null || !expression.IsValid)
			{
				match = null;
				return false;
			}

			return this.TryMatch(expression.SyntaxTree, out match);
		}

		/// <summary>
		/// Tries to match the parsed expression to the predefined pattern.
		/// </summary>
		public bool TryMatch(AxisExpressionParsed expression, out ExpressionPatternMatch match)
		{
			if (expression == null)
			{
				match = null;
				return false;
			}

			return this.TryMatch(expression.SyntaxTree, out match);
		}

		/// <summary>
		/// Tries to match the given pattern.
		/// </summary>
		public bool TryMatch(SyntaxTree_Parsed.ParsedSelectItem syntaxTree, out ExpressionPatternMatch match)
		{
			// The returned match holds this normalized tree, not the caller's original tree.
			syntaxTree = StripEmptyPostAggregates(syntaxTree);
			syntaxTree = NormalizeIfStatements(syntaxTree);
			// A new visitor for every call keeps bindings and the failure flag from leaking
			// between matches, so the matcher itself holds no per-match state.
			MatchVisitor visitor = new MatchVisitor();
			visitor.Match(syntaxTree, this.pattern);
			if (visitor.MatchSuccessful)
			{
				match = new ExpressionPatternMatch(syntaxTree, visitor.BoundVariables);
				return true;
			}
			match = null;
			return false;
		}

		/// <summary>
		/// Runs the tree through the RewriteSearchedCase visitor and takes its result. The cast
		/// assumes the rewriter returns a select item for a select-item root.
		/// </summary>
		private static SyntaxTree_Parsed.ParsedSelectItem NormalizeIfStatements(ParsedSqlAst syntaxTree)
		{
			RewriteSearchedCase rewriter = new RewriteSearchedCase();
			syntaxTree.Accept(rewriter);
			return (SyntaxTree_Parsed.ParsedSelectItem)rewriter.Result;
		}

		private static SyntaxTree_Parsed.ParsedSelectItem StripEmptyPostAggregates(SyntaxTree_Parsed.ParsedSelectItem syntaxTree)
		{
			// Only the root is inspected. For example, a post-aggregating wrapper around Sum([X])
			// with no post-aggregation expressions becomes plain Sum([X]). A wrapper that has any
			// post-aggregation expressions, or any other node, is returned unchanged.
			SyntaxTree_Parsed.ParsedPostAggregatingExpression postAggregatingExpression = syntaxTree as SyntaxTree_Parsed.ParsedPostAggregatingExpression;
			if (postAggregatingExpression == null)
			{
				return syntaxTree;
			}
			if (postAggregatingExpression.PostAggregationExpressions.Count == 0)
			{
				return postAggregatingExpression.Expression;
			}
			return syntaxTree;
		}

		#endregion
		#endregion

		#region Fields

		/// <summary>
		/// The normalized pattern tree, shared read-only by every TryMatch call.
		/// </summary>
		private readonly SyntaxTree_Parsed.ParsedSelectItem pattern;

		#endregion

		#region MatchVisitor
		/// <summary>
		/// Walks a candidate tree and a pattern tree in parallel. Children are compared only after
		/// a parent node passes its own checks.
		/// </summary>
		private class MatchVisitor : IParsedSqlAstVisitor
		{
			/// <summary>
			/// Maps each capture variable name to every subtree it captured, in visit order. The
			/// first entry is the reference that later captures of the same name must match.
			/// </summary>
			private readonly Dictionary<string, List<SyntaxTree_Parsed.ParsedSelectItem>> boundVariables;
			/// <summary>
			/// Starts true and is only ever set to false. One mismatch anywhere therefore fails the
			/// whole match, even though traversal usually continues.
			/// </summary>
			private bool matchSuccessful = true;
			/// <summary>
			/// The pattern node paired with the expression currently being visited. It is null
			/// outside Match.
			/// </summary>
			private SyntaxTree_Parsed.ParsedSelectItem pattern;

			public MatchVisitor()
			{
				this.boundVariables = new Dictionary<string, List<SyntaxTree_Parsed.ParsedSelectItem>>();
			}

			public Dictionary<string, List<SyntaxTree_Parsed.ParsedSelectItem>> BoundVariables
			{
				get { return this.boundVariables; }
			}

			public bool MatchSuccessful
			{
				get { return this.matchSuccessful; }
			}

			public void Match(SyntaxTree_Parsed.ParsedSelectItem expression, SyntaxTree_Parsed.ParsedSelectItem patternExpression)
			{
				// Two nulls match, for example two absent ELSE clauses. Exactly one null is a
				// mismatch.
				if (expression == null || patternExpression == null)
				{
					if (expression != null || patternExpression != null)
					{
						this.MatchFailed();
					}
					return;
				}

				string variableName;
				// The placeholder test runs before the type test, so a placeholder column matches
				// a node of any type, including whole function calls.
				if (IsWildCardOrVariable(patternExpression, out variableName))
				{
					this.BindVariable(variableName, expression);
				}
				else if (expression.GetType() != patternExpression.GetType())
				{
					// Runtime types must be identical, which lets every Visit overload cast the
					// pattern node to its own type.
					this.MatchFailed();
				}
				else
				{
					// The field is saved and restored because Visit overloads call Match
					// recursively on child nodes, which overwrite it.
					SyntaxTree_Parsed.ParsedSelectItem previousPattern = this.pattern;
					this.pattern = patternExpression;
					expression.Accept(this);
					this.pattern = previousPattern;
				}
			}

			#region Visitor Methods

			public void Visit(SyntaxTree_Parsed.ParsedSelectStatement selectStatement)
			{
				// Node kinds whose Visit only calls MatchFailed never match, even against an
				// identical pattern node.
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedGroupByClause groupByClause)
			{
				this.MatchFailed();
			}

			public void Visit<T>(SyntaxTree_Parsed.ParsedConstant<T> constant)
			{
				// Values are compared with Equals, so string constants compare case-sensitively,
				// unlike the operator and name checks elsewhere in the visitor.
				if (!((SyntaxTree_Parsed.ParsedConstant<T>)this.pattern).Value.Equals(constant.Value))
				{
					this.MatchFailed();
				}
			}

			public void Visit(SyntaxTree_Parsed.ParsedFromClause fromClause)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedBinaryOperator op)
			{
				SyntaxTree_Parsed.ParsedBinaryOperator patternOperator = (SyntaxTree_Parsed.ParsedBinaryOperator)this.pattern;
				// Operator symbols compare case-insensitively, so "and" matches "AND".
				if (!op.OperatorSymbol.Equals(patternOperator.OperatorSymbol, StringComparison.OrdinalIgnoreCase))
				{
					this.MatchFailed();
					return;
				}
				this.Match(op.LeftHandSide, patternOperator.LeftHandSide);
				this.Match(op.RightHandSide, patternOperator.RightHandSide);
			}

			public void Visit(SyntaxTree_Parsed.ParsedUnaryOperator op)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedFunctionCall fc)
			{
				SyntaxTree_Parsed.ParsedFunctionCall patternFunction = (SyntaxTree_Parsed.ParsedFunctionCall)this.pattern;
				// A pattern function literally named "_" with no namespace matches any function
				// name. A pattern namespace of "_" makes the pattern function's name a capture
				// variable bound to the whole call, with no name check. Otherwise the names must
				// match case-insensitively. In every case, the arguments and OVER expressions are
				// still matched.
				if (!string.IsNullOrEmpty(patternFunction.Namespace) || !"_".Equals(patternFunction.FunctionName, StringComparison.OrdinalIgnoreCase))
				{
					if ("_".Equals(patternFunction.Namespace, StringComparison.OrdinalIgnoreCase))
					{
						this.BindVariable(patternFunction.FunctionName, fc);
					}
					else if (!fc.FunctionName.Equals(patternFunction.FunctionName, StringComparison.OrdinalIgnoreCase))
					{
						this.MatchFailed();
						return;
					}
				}

				List<SyntaxTree_Parsed.ParsedSelectItem> patternArguments = new List<SyntaxTree_Parsed.ParsedSelectItem>(patternFunction.Arguments);

				//In NavigatePeriod, the final argument is editable and optional.  If it is missing in the pattern, it must still match.
				if ("NavigatePeriod".Equals(fc.FunctionName, StringComparison.OrdinalIgnoreCase) && fc.Arguments.Count - patternArguments.Count == 1)
					patternArguments.Add(SyntaxTree_Parsed.ParsedSelectItem.Column(new QualifiedName("_", null)));

				this.Match(fc.Arguments.Expressions, patternArguments);
				this.Match(fc.OverExpressions, patternFunction.OverExpressions);
			}

			public void Visit(SyntaxTree_Parsed.ParsedSelectClause selectClause)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedSearchComparisonOperator comparisonOperator)
			{
				var patternOperator = (SyntaxTree_Parsed.ParsedSearchComparisonOperator)this.pattern;
				// Operators compare case-insensitively before the two operands are matched in
				// order.
				if (!comparisonOperator.Operator.Equals(patternOperator.Operator, StringComparison.OrdinalIgnoreCase))
				{
					this.MatchFailed();
					return;
				}
				this.Match(comparisonOperator.First, patternOperator.First);
				this.Match(comparisonOperator.Second, patternOperator.Second);
			}

			public void Visit(SyntaxTree_Parsed.ParsedWhereClause whereClause)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedNullComparison comp)
			{
				SyntaxTree_Parsed.ParsedNullComparison patternComparison = (SyntaxTree_Parsed.ParsedNullComparison)this.pattern;
				// Only the tested operand is compared.
				this.Match(comp.Expression, patternComparison.Expression);
			}

			public void Visit(SyntaxTree_Parsed.ParsedCast cast)
			{
				SyntaxTree_Parsed.ParsedCast patternCast = (SyntaxTree_Parsed.ParsedCast)this.pattern;
				this.Match(cast.Expression, patternCast.Expression);
				// The operand is matched first, then the target data types must be equal.
				if (!cast.ResultingDataType.Equals(patternCast.ResultingDataType))
				{
					this.MatchFailed();
				}
			}

			public void Visit(SyntaxTree_Parsed.ParsedWhenClause whenClause)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedSimpleCase sc)
			{
				SyntaxTree_Parsed.ParsedSimpleCase patternCase = (SyntaxTree_Parsed.ParsedSimpleCase)this.pattern;
				// The case operand, the WHEN clauses pairwise and in order, and the ELSE clause
				// must all match.
				this.Match(sc.Expression, patternCase.Expression);
				this.Match(sc.WhenClauses, patternCase.WhenClauses);
				this.Match(sc.ElseClause, patternCase.ElseClause);
			}

			public void Visit(SyntaxTree_Parsed.ParsedSearchedCase sc)
			{
				SyntaxTree_Parsed.ParsedSearchedCase patternCase = (SyntaxTree_Parsed.ParsedSearchedCase)this.pattern;
				// The same as the simple case, without a case operand.
				this.Match(sc.WhenClauses, patternCase.WhenClauses);
				this.Match(sc.ElseClause, patternCase.ElseClause);
			}

			public void Visit(SyntaxTree_Parsed.ParsedColumnObject columnObject)
			{
				QualifiedName patternName = ((SyntaxTree_Parsed.ParsedColumnObject)this.pattern).QualifiedColumnName;
				QualifiedName name = columnObject.QualifiedColumnName;
				// The column name is compared case-insensitively. The table part must be present
				// on both sides or on neither, and when present it must also match.
				if (!patternName.Name.Equals(name.Name, StringComparison.OrdinalIgnoreCase))
				{
					this.MatchFailed();
					return;
				}
				if (patternName.HasTableName != name.HasTableName)
				{
					this.MatchFailed();
					return;
				}
				if (!patternName.TableName.Equals(name.TableName, StringComparison.OrdinalIgnoreCase))
				{
					this.MatchFailed();
				}
			}

			/// <summary>
			/// Nodes of this kind match once their types agree; their content is not compared.
			/// </summary>
			public void Visit(SyntaxTree_Parsed.ParsedColumnNames columnNames)
			{
			}

			/// <summary>
			/// Nodes of this kind match once their types agree; their content is not compared.
			/// </summary>
			public void Visit(SyntaxTree_Parsed.ParsedSubsets subsets)
			{
			}

			public void Visit(SyntaxTree_Parsed.ParsedHierarchyObject hierachyObject)
			{
				SyntaxTree_Parsed.ParsedHierarchyObject patternHierarchyObject = (SyntaxTree_Parsed.ParsedHierarchyObject)this.pattern;
				// The namespace, the name and the table name must all match case-insensitively.
				if (!patternHierarchyObject.Namespace.Equals(hierachyObject.Namespace, StringComparison.OrdinalIgnoreCase) ||
                    !patternHierarchyObject.Name.Name.Equals(hierachyObject.Name.Name, StringComparison.OrdinalIgnoreCase) ||
					!patternHierarchyObject.Name.TableName.Equals(hierachyObject.Name.TableName, StringComparison.OrdinalIgnoreCase))
				{
					this.MatchFailed();
				}
			}

			public void Visit(SyntaxTree_Parsed.ParsedViewObject viewObject)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedHierarchyStatement hierarchy)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedSelectionObject selectionObject)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedAlias alias)
			{
				//Not evaluated
			}

			public void Visit(SyntaxTree_Parsed.ParsedUnpivotExpression unpivot)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedContinuousPlotExpression continuousPlotExpression)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedCategoricalPlotExpression categoricalPlotExpression)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedOrderByClause orderByClause)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedSortSpecification sortSpecification)
			{
				this.MatchFailed();
			}

			/// <summary>
			/// Two null constants always match, because there is no value to compare.
			/// </summary>
			public void Visit(SyntaxTree_Parsed.ParsedNullConstant nullConstant)
			{
			}

			public void Visit(SyntaxTree_Parsed.ParsedJoinDefinition joinDefinition)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedUnionDefinition unionDefinition)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedInlineTableDefinition inlineTableDefinition)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedSubQuery subQuery)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedCreateViewExpression createViewExpression)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedScalarSubQuery subQuery)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedInComparison inComparison)
			{
				SyntaxTree_Parsed.ParsedInComparison patternComparison = (SyntaxTree_Parsed.ParsedInComparison)this.pattern;
				// The tested operand and the right-hand side are matched independently.
				this.Match(inComparison.LeftHandSide, patternComparison.LeftHandSide);
				this.Match(inComparison.RightHandSide, patternComparison.RightHandSide);
			}

			public void Visit(SyntaxTree_Parsed.ParsedSelectTupleComparison comparison)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedTuplesComparison comparison)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedLowLevelColumnExpression lowLevelExpression)
			{
				this.MatchFailed();
			}

			public void Visit(SyntaxTree_Parsed.ParsedPostAggregatingExpression postAggregatingExpression)
			{
				SyntaxTree_Parsed.ParsedPostAggregatingExpression patternPostAggregatingExpression = (SyntaxTree_Parsed.ParsedPostAggregatingExpression)this.pattern;
				// The inner expression is matched first, then the post-aggregation lists element
				// by element with equal counts.
				this.Match(postAggregatingExpression.Expression, patternPostAggregatingExpression.Expression);
				Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<SyntaxTree_Parsed.ParsedSelectItem> expressions = postAggregatingExpression.PostAggregationExpressions;
				Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<SyntaxTree_Parsed.ParsedSelectItem> patternExpressions = patternPostAggregatingExpression.PostAggregationExpressions;
				this.Match(expressions, patternExpressions);
			}

			#endregion

			private static bool IsWildCardOrVariable(SyntaxTree_Parsed.ParsedSelectItem patternExpression, out string variableName)
			{
				variableName = null;
				var column = patternExpression as SyntaxTree_Parsed.ParsedColumnObject;
				if (column != null)
				{
					QualifiedName name = column.QualifiedColumnName;
					if (!name.HasTableName && "_".Equals(name.Name, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
					if (name.HasTableName && "_".Equals(name.TableName, StringComparison.OrdinalIgnoreCase))
					{
						variableName = name.Name;
						return true;
					}
				}
				return false;
			}

			private void BindVariable(string variableName, SyntaxTree_Parsed.ParsedSelectItem expression)
			{
				// Anonymous wildcards and unnamed function captures match without recording
				// anything.
				if (string.IsNullOrEmpty(variableName))
				{
					return;
				}

				List<SyntaxTree_Parsed.ParsedSelectItem> existingBindings;
				if (!this.boundVariables.TryGetValue(variableName, out existingBindings))
				{
					existingBindings = new List<SyntaxTree_Parsed.ParsedSelectItem>();
					this.boundVariables.Add(variableName, existingBindings);
				}
				else
				{
					// A repeated variable must capture an equal subtree. The first capture serves
					// as the pattern for a separate visitor, so "_.x + _.x" matches "[A] + [A]"
					// but not "[A] + [B]".
					MatchVisitor matchVisitor = new MatchVisitor();
					matchVisitor.Match(expression, existingBindings[0]);
					if (!matchVisitor.MatchSuccessful)
					{
						this.MatchFailed();
					}
				}
				// The expression is recorded even after a mismatch, because the failure flag
				// already rejects the overall result.
				existingBindings.Add(expression);
			}
			private void Match(IList<SyntaxTree_Parsed.ParsedWhenClause> whenClauses, IList<SyntaxTree_Parsed.ParsedWhenClause> patternWhenClauses)
			{
				// WHEN clauses are compared positionally, so the counts must be equal and the
				// order matters.
				if (whenClauses.Count != patternWhenClauses.Count)
				{
					this.MatchFailed();
					return;
				}

				for (int i = 0; i < whenClauses.Count; i++)
				{
					SyntaxTree_Parsed.ParsedWhenClause whenClause = whenClauses[i];
					SyntaxTree_Parsed.ParsedWhenClause patternWhenClause = patternWhenClauses[i];
					this.Match(whenClause.IfExpression, patternWhenClause.IfExpression);
					this.Match(whenClause.ResultExpression, patternWhenClause.ResultExpression);
				}
			}

			private void Match(IList<SyntaxTree_Parsed.ParsedSelectItem> expressions, IList<SyntaxTree_Parsed.ParsedSelectItem> patternExpressions)
			{
				// The lists are compared positionally, so differing lengths fail without any
				// element being compared.
				if (expressions.Count != patternExpressions.Count)
				{
					this.MatchFailed();
					return;
				}

				for (int i = 0; i < expressions.Count; i++)
				{
					SyntaxTree_Parsed.ParsedSelectItem expression = expressions[i];
					SyntaxTree_Parsed.ParsedSelectItem patternExpression = patternExpressions[i];
					this.Match(expression, patternExpression);
				}
			}
			private void MatchFailed()
			{
				// Only this method sets the flag to false, and nothing sets it back to true.
				this.matchSuccessful = false;
			}
		}

		#endregion
	}

	#endregion
}
