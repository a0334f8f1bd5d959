/*
 * Pairs target columns with input columns whose normalized names are equal. Each name is
 * lowercased with the current thread culture and stripped of characters in the ignored Unicode
 * categories. Input names are indexed by length and then first character, so a target is compared
 * only with candidates sharing both. A pair also needs relaxed data type and content type
 * agreement. A matched input leaves the index, so it pairs with at most one target.
 */
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Matches columns with the same name based on ordinal value comparison, case insensitive and ignoring whitespaces, hyphens and underscores
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class IgnoreWhitespaceHyphenUnderscoreMatcher : RowsMatcher
	{
		/// <summary>
		/// Lookup table indexed by the integer value of UnicodeCategory; true marks a category
		/// whose characters are dropped from names.
		/// </summary>
		public static readonly bool[] IgnoredCategories = CreateIgnored();

		private static HashSet<UnicodeCategory> GetIgnoredCategories()
		{
			return new HashSet<UnicodeCategory>
			{
				UnicodeCategory.ClosePunctuation,
				UnicodeCategory.ConnectorPunctuation,
				UnicodeCategory.Control,
				UnicodeCategory.DashPunctuation,
				UnicodeCategory.FinalQuotePunctuation,
				UnicodeCategory.Format,
				UnicodeCategory.InitialQuotePunctuation,
				UnicodeCategory.LineSeparator,
				UnicodeCategory.OpenPunctuation,
				UnicodeCategory.OtherPunctuation,
				UnicodeCategory.ParagraphSeparator,
				UnicodeCategory.SpaceSeparator
			};
		}

		private static bool[] CreateIgnored()
		{
			HashSet<UnicodeCategory> toIgnoreSet = GetIgnoredCategories();
			// Sizing by the enum's value count fits because UnicodeCategory values run
			// consecutively from zero.
			bool[] ignoredArray = new bool[Enum.GetValues(typeof(UnicodeCategory)).Length];
			foreach (UnicodeCategory t in toIgnoreSet)
			{
				ignoredArray[(int)t] = true;
			}
			return ignoredArray;
		}

		public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
		{
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;
			int index = 0;
			var xLink = context.NonMatchingTarget;
			string[] leftData = new string[xLink.Count];
			DataColumnSignature[] leftColumns = new DataColumnSignature[xLink.Count];
			// Prepare data for search: target
			foreach (var target in xLink)
			{
				// For example, "Order_Id " and "order-id" both normalize to "orderid", since
				// underscore, space and hyphen fall in ignored categories.
				var name = target.Name.ToLower(ci);
				// Remove whitespace, underscores and hyphens
				var sb = new StringBuilder();
				foreach (var c in name)
				{
					if (!IgnoredCategories[(int)char.GetUnicodeCategory(c)])
					{
						sb.Append(c);
					}
				}
				name = sb.ToString();
				leftData[index] = name;
				leftColumns[index] = target;
				index++;
			}

			var loadData = context.NonMatchingInput;
			string[] rightData = new string[loadData.Count];
			DataColumnSignature[] rightColumns = new DataColumnSignature[loadData.Count];
			var searchTree = new Dictionary<int, Dictionary<char, List<int>>>();
			index = 0;
			// Prepare data for search: Input
			foreach (var input in loadData)
			{
				var name = input.Name.ToLower(ci);
				// Remove whitespace, underscores and hyphens
				var sb = new StringBuilder();
				foreach (var c in name)
				{
					if (!IgnoredCategories[(int)char.GetUnicodeCategory(c)])
					{
						sb.Append(c);
					}
				}
				name = sb.ToString();
				// Names that normalize to empty are not indexed, and index advances only for kept
				// names. The right arrays are therefore filled densely from zero, with unused
				// trailing slots left null.
				if (!string.IsNullOrEmpty(name))
				{
					if (!searchTree.TryGetValue(name.Length, out var children))
					{
						children = new Dictionary<char, List<int>>();
						searchTree.Add(name.Length, children);
					}
					if (!children.TryGetValue(name[0], out var candidates))
					{
						candidates = new List<int>();
						children.Add(name[0], candidates);
					}
					candidates.Add(index);
					rightData[index] = name;
					rightColumns[index] = input;
					index++;
				}
			}

			var result = new Dictionary<DataColumnSignature, DataColumnSignature>();
			// Search for all target columns
			for (int i = 0; i < xLink.Count; i++)
			{
				var leftColumnName = leftData[i];
				// Adhere to the fast path - do not allow searching on empty data
				if (!string.IsNullOrWhiteSpace(leftColumnName) && searchTree.TryGetValue(leftColumnName.Length, out var lengthCheck) && lengthCheck.TryGetValue(leftColumnName[0], out var candidatesIndices))
				{
					var matchIndex = -1;
					foreach (var index2 in candidatesIndices)
					{
						var rightColumnName = rightData[index2];
						var equalColumnNames = true;
						for (int charIndex = 0; charIndex < leftColumnName.Length; charIndex++)
						{
							if (leftColumnName[charIndex] != rightColumnName[charIndex])
							{
								equalColumnNames = false;
								break;
							}
						}
						if (equalColumnNames && context.RelaxedDataTypeMatcher(leftColumns[i].DataType, rightColumns[index2].DataType) &&
							ContentTypeMatch(leftColumns[i], rightColumns[index2]))
						{
							matchIndex = index2;
							result.Add(leftColumns[i], rightColumns[index2]);
							// The first candidate that qualifies is taken; later ones with the
							// same normalized name are no better.
							break; // When a match is found, all other candidates can be ignored, as they are just as valid and no better.
						}
					}

					if (matchIndex > -1)
					{
						// Removing the used index stops a later target from pairing with the same
						// input column.
						candidatesIndices.Remove(matchIndex);
					}
				}
			}
			return result;
		}
	}
}
