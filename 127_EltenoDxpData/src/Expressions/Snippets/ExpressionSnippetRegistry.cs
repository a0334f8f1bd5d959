using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	internal static class ExpressionSnippetRegistry
	{
		/// <summary>
		/// Order matters: TryGetDisplayName uses the first snippet that matches, so a more general
		/// pattern placed earlier would hide a later one.
		/// </summary>
		static readonly ExpressionSnippet[] allSnippets = new ExpressionSnippet[]
        {
			new CumulativeSum(),
			new MovingAverage(),
			new Difference(false),
			new DifferencePercent(false),
			new Difference(true),
			new DifferencePercent(true),
			new PercentOfTotal(),
			new PercentOfTotalCount(),
			new YearToDateTotal(),
			new YearToDateGrowth(),
			new ChangeRelativeToStart(),
			new ChangeRelativeToFixedPoint(),
			new CompoundAnnualGrowthRate(),
            new TopCategory(),
		};

		/// <summary>
		/// Gets a snippet by its Id.
		/// </summary>
		/// <param name="typeId">The type Id of the snippet to get.</param>
		public static ExpressionSnippet GetSnippet(string typeId)
		{
			// First throws when no snippet has the id, so an unknown persisted id is an error
			// rather than a null.
			return GetSnippets().First(s => s.TypeId.EqualsOrdinal(typeId));
		}

		/// <summary>
		/// Gets all snippets.
		/// </summary>
		public static IEnumerable<ExpressionSnippet> GetSnippets()
		{
			return allSnippets;
		}

		/// <summary>
		/// Gets the display name for a given expression, if it matches an expression snippet.
		/// </summary>
		/// <param name="expression">The plot expression.</param>
		/// <param name="displayName">The calculated display name for the expression, if snippet was detected.</param>
		/// <returns>Whether an expression snippet was detected.</returns>
		public static bool TryGetDisplayName(Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem expression, out string displayName)
		{
			foreach (ExpressionSnippet snippet in GetSnippets())
			{
				ExpressionPatternMatch match;
				if (snippet.TryMatch(expression, out match))
				{
					// A snippet's own naming wins; the generic name is built only when the
					// override declines.
					if (!snippet.TryGetDisplayNameOverride(match, out displayName))
					{
						//// Append column name to snippet display name.
						QualifiedName columnName;
						if (match.TryGetColumnName("ColumnName", out columnName))
						{
							// For example a moving average over Sales becomes the snippet name
							// followed by "(Sales)".
							displayName = Internal.Utilities.Localization.Format("{0} ({1})", snippet.DisplayName, columnName.Name);
						}
						else
						{
							displayName = snippet.DisplayName;
						}
					}

					return true;
				}
			}

			// No snippet matched, so callers get null and false.
			displayName = null;
			return false;
		}
	}
}
