using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Matches columns by computing Levenshtein distance between names and selecting
	/// the pair with the least distance. Two columns are considered a match if the 
	/// Levenshtein distance is less than 15%.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FuzzyNameMatcher : RowsMatcher
	{
		/// <summary>
		/// Greedy matching: each target column takes the closest still unmatched input column, so
		/// earlier target columns get first pick.
		/// </summary>
		public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
		{
			var finalMatches = new Dictionary<DataColumnSignature, DataColumnSignature>();
			var unmatchedTargetCopy = new HashSet<DataColumnSignature>(context.NonMatchingInput);
			// Align names by Levenshtein distance
			foreach (var match in context.NonMatchingTarget)
			{
				var differenceCharacters = int.MaxValue;
				DataColumnSignature semiMatchedColumn = null;
				foreach (var nameMatch in unmatchedTargetCopy)
				{
					// Only equal-length names with compatible data and content types are compared.
					if (nameMatch.Name.Length == match.Name.Length &&
						context.RelaxedDataTypeMatcher(match.DataType, nameMatch.DataType) &&
						ContentTypeMatch(match, nameMatch))
					{
						var nameCertainty = StringMatching.LevenShtein(match.Name, nameMatch.Name);
						if (nameCertainty < differenceCharacters)
						{
							semiMatchedColumn = nameMatch;
							differenceCharacters = nameCertainty;
						}
					}
				}
				if (semiMatchedColumn != null)
				{
					var translatedDifference = Math.Max(match.Name.Length,
						semiMatchedColumn.Name.Length);
					// Match needs distance below 15% of the name length, e.g. 1 edit on a
					// 10-character name (0.10) passes, 2 edits on 10 characters (0.20) fails.
					if ((double)differenceCharacters / (double)translatedDifference < 0.15)
					{
						unmatchedTargetCopy.Remove(semiMatchedColumn);
						finalMatches.Add(match, semiMatchedColumn);
					}
				}
			}
			return finalMatches;
		}
	}
}
