/*
 * A plot expression made of a comma-separated list of post-aggregating expressions. Its height is
 * one above the tallest expression as computed by ParsedSqlAst.MaxHeight. Printing writes the
 * items with ", " between them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	internal sealed class ParsedContinuousPlotExpression : ParsedPlotExpression
	{
		private readonly ParsedExpressionList<ParsedPostAggregatingExpression> expressions;

		public override int Height => 1 + ParsedSqlAst.MaxHeight(expressions);

		public ParsedExpressionList<ParsedPostAggregatingExpression> Expressions => expressions;

		public ParsedContinuousPlotExpression(ParsedExpressionList<ParsedPostAggregatingExpression> continuousExpressions)
		{
			expressions = continuousExpressions;
		}

		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			bool isFirst = true;
			// Separator layouts are walked in step with the items, so the separator before item n
			// is the (n-1)th one. If there are fewer separators than gaps, the remaining commas
			// are still printed, just without source line breaks.
			using (IEnumerator<Parser.ASTLayoutInformation> enumerator = Expressions.Separators.GetEnumerator())
			{
				foreach (ParsedPostAggregatingExpression expression in Expressions)
				{
					if (isFirst)
					{
						isFirst = false;
					}
					else
					{
						if (enumerator.MoveNext())
						{
							context.AddNewLines(enumerator.Current, resultStringBuilder);
						}
						resultStringBuilder.Append(", ");
					}
					expression.PrettyPrint(context, resultStringBuilder);
				}
			}
		}

		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
