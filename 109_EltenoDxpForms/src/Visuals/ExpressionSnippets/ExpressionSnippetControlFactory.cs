/*
 * Chooses the editor control for an expression snippet by the snippet's runtime type. Each
 * CreateIf entry builds its control only when the snippet is of that entry's type, and the first
 * non-null entry in the listed order is returned. Controls that open property pages receive the
 * caller's callback; the cumulative-sum, year-to-date-total and top-category controls do not.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssembly]
	internal static partial class ExpressionSnippetControlFactory
	{
		// Will return null if no control can be created.

		public static IExpressionSnippetControl CreateControl(ExpressionSnippet snippet, Action<string, DocumentNode> showPropertyPageCallback)
		{
			// Both percent-of-total snippet kinds share one control type. Every entry is evaluated
			// before FirstOrDefault runs, so the order decides only when a snippet is an instance
			// of more than one listed type.
			return new IExpressionSnippetControl[]
				{
					CreateIf<CumulativeSum>(snippet, s => new CumulativeSumSnippetControl(s)),
					CreateIf<MovingAverage>(snippet, s => new MovingAverageSnippetControl(s, showPropertyPageCallback)),
					CreateIf<Difference>(snippet, s => new DifferenceSnippetControl(s, showPropertyPageCallback)),
					CreateIf<DifferencePercent>(snippet, s => new DifferencePercentSnippetControl(s, showPropertyPageCallback)),
					CreateIf<PercentOfTotal>(snippet, s => new PercentOfTotalSnippetControl(s, showPropertyPageCallback)),
					CreateIf<PercentOfTotalCount>(snippet, s => new PercentOfTotalSnippetControl(s, showPropertyPageCallback)),
					CreateIf<YearToDateTotal>(snippet, s => new YearToDateTotalSnippetControl(s)),
					CreateIf<YearToDateGrowth>(snippet, s => new YearToDateGrowthSnippetControl(s, showPropertyPageCallback)),
					CreateIf<ChangeRelativeToStart>(snippet, s => new ChangeRelativeToStartSnippetControl(s, showPropertyPageCallback)),
					CreateIf<ChangeRelativeToFixedPoint>(snippet, s => new ChangeRelativeToFixedPointSnippetControl(s, showPropertyPageCallback)),
					CreateIf<CompoundAnnualGrowthRate>(snippet, s => new CompoundAnnualGrowthRateSnippetControl(s, showPropertyPageCallback)),
					CreateIf<TopCategory>(snippet, s => new TopCategorySnippetControl(s))
				}
			.FirstOrDefault(c => c != null);
		}

		// Builds the control when the snippet is of type T; null otherwise.
		private static IExpressionSnippetControl CreateIf<T>(ExpressionSnippet snippet, Func<T, IExpressionSnippetControl> create)
			where T : ExpressionSnippet
		{
			// The as cast yields null both for other snippet types and for a null snippet, so
			// create runs only on a matching instance.
			T typedSnippet = snippet as T;
			return typedSnippet == null ? null : create(typedSnippet);
		}
	}
}
