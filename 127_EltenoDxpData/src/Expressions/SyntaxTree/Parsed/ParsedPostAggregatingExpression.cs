/*
 * Represents an expression followed by a chain of THEN steps applied after aggregation, each step
 * paired with the layout of its THEN keyword. Convert wraps a plain select item in this node, and
 * As and AsWithNoPostAggregate let callers look through the wrapper at the inner expression. The
 * leading expression may be null only when at least one THEN step follows. Printing relies on the
 * layout list holding an entry for every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	internal class ParsedPostAggregatingExpression: ParsedSelectItem
	{
		private readonly ParsedSelectItem expression;
		private readonly ImmutableList<ASTLayoutInformation> thenTokens;
		private readonly ImmutableList<ParsedSelectItem> postAggregationExpressions;


		public ParsedPostAggregatingExpression(ParsedSelectItem expression, ImmutableList<ASTLayoutInformation> thenTokens,
		                                       ImmutableList<ParsedSelectItem> postAggregationExpressions, ParsedAlias alias)
			: base(alias, null, CalcHeight(expression, postAggregationExpressions))
		{
			Robustness.ValidateArgumentNotNull("thenTokens", thenTokens);
			Robustness.ValidateArgumentNotNull("postAggregationExpressions", postAggregationExpressions);
			// A null leading expression with no steps would leave an empty node, so that
			// combination is rejected.
			Robustness.Validate(expression != null || postAggregationExpressions.Count > 0,
			                    "The expression can only be null if followed by a post aggregating expression.");
			this.expression = expression;
			this.thenTokens = thenTokens;
			this.postAggregationExpressions = postAggregationExpressions;
		}


		/// <summary>
		/// Heights are summed rather than taking the maximum: an expression of height 2 with steps
		/// of heights 1 and 3 gives 1 + 2 + 4 = 7.
		/// </summary>
		private static Int32 CalcHeight(ParsedSelectItem expression, IEnumerable<ParsedSelectItem> postAggregationExpressions)
		{
			return 1 + (expression != null ? expression.Height : 0) +
			       postAggregationExpressions.Aggregate(0, (h, node) => h + node.Height);
		}


		public ParsedSelectItem Expression
		{
			get { return expression; }
		}


		public ImmutableList<ParsedSelectItem> PostAggregationExpressions
		{
			get { return postAggregationExpressions; }
		}


		public ImmutableList<ASTLayoutInformation> ThenTokens
		{
			get { return thenTokens; }
		}


		public override Boolean Composite
		{
			get { return false; }
		}


		public static ParsedPostAggregatingExpression Convert(ParsedSelectItem expression)
		{
			ParsedPostAggregatingExpression postAggregatingExpression = expression as ParsedPostAggregatingExpression;
			if (postAggregatingExpression != null)
				return postAggregatingExpression;
			// An existing wrapper is returned unchanged; otherwise the alias is read off the item,
			// the item is visited by a TopLevelAliasReplacer built with null, and the new wrapper
			// with no steps takes that alias.
			ParsedAlias alias = expression.Alias;
			return new ParsedPostAggregatingExpression(
				expression.Accept(new TopLevelAliasReplacer(null)),
				ImmutableList<ASTLayoutInformation>.Empty,
				ImmutableList<ParsedSelectItem>.Empty,
				alias);
		}


		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		public override T As<T>()
		{
			if (typeof (T) == typeof (ParsedPostAggregatingExpression))
				return this as T;
			// For any other T the request goes to the inner expression, and a null inner
			// expression yields null.
			return expression != null ? expression.As<T>() : null;
		}


		public override T AsWithNoPostAggregate<T>()
		{
			if (typeof (T) == typeof (ParsedPostAggregatingExpression))
				return this as T;
			// Returns the inner expression only when there are no THEN steps, so a node with any
			// post-aggregation step gives null.
			return (expression != null) && (PostAggregationExpressions.Count == 0) ? expression.As<T>() : null;
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			if (Expression != null)
				Expression.PrettyPrint(context, resultStringBuilder);
			for (int index = 0; index < postAggregationExpressions.Count; index++)
			{
				ASTLayoutInformation thenLayoutInformation = thenTokens[index];
				ParsedSelectItem thenExpression = postAggregationExpressions[index];
				// When the THEN keyword's layout adds no line break, a space separates it from
				// what came before. A first step with no leading expression gets no space and
				// starts the output directly.
				if (!context.AddNewLines(thenLayoutInformation, resultStringBuilder))
				{
					if (Expression != null || index > 0)
						resultStringBuilder.Append(' ');
				}
				resultStringBuilder.Append(GetKeyword(thenLayoutInformation, "THEN"));
				resultStringBuilder.Append(' ');
				thenExpression.PrettyPrint(context, resultStringBuilder);
			}
		}
	}
}
