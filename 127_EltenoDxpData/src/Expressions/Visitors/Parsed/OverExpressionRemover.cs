using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Removes the over expressions from the query expression tree.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class OverExpressionRemover : ParsedCreator
	{
		/// <summary>
		/// A delegate for converting the over expressions.
		/// </summary>
		/// <param name="oldExprs">The old expressions.</param>
		/// <returns>The converted expression</returns>
		public delegate ImmutableList<ParsedSelectItem> Transformation(ImmutableList<ParsedSelectItem> oldExprs);

		private readonly Transformation transformation;
		private readonly string columnToReplaceWithInPostAggregation;
		private bool insidePostAggregatingExpression;


		/// <summary>
		/// Initializes a new instance of the <see cref="OverExpressionRemover"/> class.
		/// </summary>
		/// <param name="transformation">The transformation to apply to the over expression.</param>
		/// <param name="columnToReplaceWithInPostAggregation">The column used for postaggregations in inner over expressions.
		/// </param>
		public OverExpressionRemover(Transformation transformation, string columnToReplaceWithInPostAggregation)
			: this(transformation, columnToReplaceWithInPostAggregation, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OverExpressionRemover"/> class.
		/// </summary>
		/// <param name="transformation">The transformation to apply to the over expression.</param>
		/// <param name="columnToReplaceWithInPostAggregation">The column used for postaggregations in inner over expressions.
		/// </param>
		/// <param name="insidePostAggregatingExpression">if set to <c>true</c> [inside post aggregating expression].</param>
		private OverExpressionRemover(Transformation transformation, string columnToReplaceWithInPostAggregation,
		                              bool insidePostAggregatingExpression)
		{
			this.transformation = transformation;
			this.columnToReplaceWithInPostAggregation = columnToReplaceWithInPostAggregation;
			this.insidePostAggregatingExpression = insidePostAggregatingExpression;
		}

		/// <summary>
		/// Gets the new creator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator()
		{
			// Children are visited by a fresh creator that copies the current flag, so function
			// calls nested inside a post-aggregation part also see it as set.
			return new OverExpressionRemover(transformation, columnToReplaceWithInPostAggregation,
			                               insidePostAggregatingExpression);
		}

		/// <summary>
		/// Visits the post aggregating expression.
		/// </summary>
		/// <param name="postAggregatingExpression">The post aggregating expression.</param>
		public override void Visit(ParsedPostAggregatingExpression postAggregatingExpression)
		{
			ParsedSelectItem exp = VisitChild(postAggregatingExpression.Expression);
			// The flag is set only after the main expression is visited, so only the
			// post-aggregation parts get the placeholder column; the main expression keeps
			// whatever the transformation returns, even an empty list.
			insidePostAggregatingExpression = true;
			var postAggBuilder = new ImmutableListBuilder<ParsedSelectItem>();
			foreach (ParsedSelectItem item in postAggregatingExpression.PostAggregationExpressions)
			{
				postAggBuilder.Add(VisitChild(item));
			}
			// Reset before the alias is visited so the flag does not leak into it or into later
			// siblings handled by this same instance.
			insidePostAggregatingExpression = false;
			ParsedAlias alias = VisitChild(postAggregatingExpression.Alias);
			if (ChildCreated)
			{
				postAggregatingExpression = new ParsedPostAggregatingExpression(exp, postAggregatingExpression.ThenTokens,
				                                                          postAggBuilder.Build(), alias);
			}
			Result = Replace(postAggregatingExpression);
		}

		/// <summary>
		/// Replaces the specified old.
		/// </summary>
		/// <param name="old">The old.</param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedFunctionCall old)
		{
			// Calls without an over clause are returned unchanged and the transformation is never
			// invoked for them.
			if (old.OverExpressions.Count == 0)
			{
				return old;
			}
			ImmutableList<ParsedSelectItem> newExprs = transformation(old.OverExpressions);
			ImmutableList<ParsedSelectItem> newOver;
			// When the transformation removes every over item inside a post-aggregation part, a
			// single column reference to the configured name is substituted so the call keeps a
			// non-empty over clause.
			if (insidePostAggregatingExpression && newExprs.Count == 0)
			{
				newOver = new ImmutableList<ParsedSelectItem>(new []
					{ParsedSelectItem.Column(new QualifiedName(this.columnToReplaceWithInPostAggregation))});
			}
			else
			{
				newOver = newExprs;
			}
			// Only the over list changes; every other part, including layout, cache and alias, is
			// carried over from the original call.
			return new ParsedFunctionCall(old.Namespace,
			                               old.FunctionName,
			                               old.LeftParenLayout,
			                               old.DistinctLayout,
			                               old.Arguments,
			                               old.RightParenLayout,
			                               newOver,
			                               old.OverLayout,
			                               old.Alias,
			                               old.LayoutInformation,
			                               old.Cache,
			                               old.DisableOverOptimizations
				);
		}
	}
}
