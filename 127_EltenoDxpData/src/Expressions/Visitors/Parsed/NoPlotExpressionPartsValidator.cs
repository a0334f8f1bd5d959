/*
 * Walks a parsed expression and throws an ExpressionParseException carrying a user message at the
 * first construct not allowed in this context: categorical or continuous plot expressions,
 * subsets, column-names lists, post-aggregation parts and PruneHierarchy calls. Nothing is
 * returned; completing the walk without an exception is the validation result.
 */
using System;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class NoPlotExpressionPartsValidator : ParsedSqlAstVisitor
	{
		public override void Visit(ParsedCategoricalPlotExpression categoricalPlotExpression)
		{
			throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Categorical plot expression is not useable in this context"), Resources.CategoricalPlotExpressionNotAllowed, true);
		}

		public override void Visit(ParsedContinuousPlotExpression continuousPlotExpression)
		{
			throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Continuous plot expression is not useable in this context"), Resources.ContinuousPlotExpressionNotAllowed, true);
		}

		/// <summary>
		/// A post-aggregating wrapper with no post-aggregation expressions is accepted, and its
		/// inner expression is walked by this same visitor, so a forbidden part nested inside it
		/// still throws.
		/// </summary>
		public override void Visit(ParsedPostAggregatingExpression postAggregatingExpression)
		{
			if (postAggregatingExpression.PostAggregationExpressions.Count > 0)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Post aggregating expressions are not useable in this context"), Resources.PostAggregatingExpressionsNotAllowed, true);
			}

			postAggregatingExpression.Expression.Accept(this);
		}

		public override void Visit(ParsedSubsets subsets)
		{
			throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Subsets are not useable in this context"), Resources.SubsetsAreNotUsableInThisContext, true);
		}

		public override void Visit(ParsedColumnNames columnNames)
		{
			throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Columnnames are not useable in this context"), Resources.ColumnNamesIsNotUsableInThisContext, true);
		}

		/// <summary>
		/// Only PruneHierarchy is rejected; arguments of other calls are visited by the base
		/// visitor.
		/// </summary>
		public override void Visit(ParsedFunctionCall fc)
		{
			// The name comparison ignores case, so "pruneHierarchy" is rejected too.
			if (fc.FunctionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase))
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionParseException("PruneHierarchy is not useable in this context"), Resources.PruneHierarchyIsNotUsableInThisContext, true);
			}

			base.Visit(fc);
		}
	}
}
