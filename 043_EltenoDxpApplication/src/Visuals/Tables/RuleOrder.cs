/*
 * Reorders the "rules" array of a JSON style bundle by the specificity of each rule's containment
 * selector. Each containmentNode is reduced to its last pseudo-class or class and ranked through
 * the selectors table, with unknown selectors ranked 0. LINQ orderby is stable, so rules of equal
 * rank keep their original order. A null bundle is left as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	[DoNotUseOutsideAssembly]
	internal sealed class RuleOrder
	{
		public static void Sort(JsonBundle jsonStyleBundle)
		{
			if (jsonStyleBundle == null)
			{
				return;
			}

			List<JsonBundle> jsonRules = jsonStyleBundle.GetBundles("rules").ToList();

			jsonStyleBundle["rules"] = Sort(jsonRules).ToArray();
		}

		private static int GetOrder(string selector)
		{
			// The CSS selectors for a given rule may look complex but
			// we can strip everything except the last class or pseudo-class
			string GetLastClass(string cssSelector)
			{
				// pseudo?
				int pseudoIndex = cssSelector.LastIndexOf(':');
				if (pseudoIndex != -1)
				{
					return cssSelector.Substring(pseudoIndex);
				}

				// else no pseudo, maybe class selector?
				int classIndexStart = cssSelector.LastIndexOf('.');
				if (classIndexStart != -1)
				{
					return cssSelector.Substring(classIndexStart);
				}

				// else no desired selectors exist
				return cssSelector;
			}

			var lastClass = GetLastClass(selector);

			// For example, "x .value-cell:level-2" reduces to ":level-2" and gets rank 2.
			return selectors.TryGetValue(lastClass, out int order)
				? order : 0;
		}

		private static IEnumerable<JsonBundle> Sort(List<JsonBundle> rules)
		{
			return
				from rule in rules
				let ordered = GetOrder(rule.GetString("containmentNode", defaultValue: null))
				orderby ordered
				select rule;
		}

		/// <summary>
		/// Ranks run from level 1 to level 9, then the last level, then the totals, so later rules
		/// come after earlier ones in the rules array.
		/// </summary>
		private static readonly Dictionary<string, int> selectors = new Dictionary<string, int>
		{
			{ ":level-1",   1 },
			{ ":level-2",   2 },
			{ ":level-3",   3 },
			{ ":level-4",   4 },
			{ ":level-5",   5 },
			{ ":level-6",   6 },
			{ ":level-7",   7 },
			{ ":level-8",   8 },
			{ ":level-9",   9 },
			{ ":level-last",  10 },
			{ ".grand-total-column", 11},
			{ ".grand-total-row", 12},
			{ ".sub-total", 13}
		};
	}
}
