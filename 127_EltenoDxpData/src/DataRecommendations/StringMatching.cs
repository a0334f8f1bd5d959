using System;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Measures how much two strings differ.
	/// </summary>
	internal static class StringMatching
	{
		/// <summary>
		/// Gets the Levenshtein distance of the two strings: the least number of single
		/// character insertions, deletions and substitutions that turn one into the other.
		/// Characters are compared exactly, so case counts.
		/// </summary>
		/// <param name="first">The first string.</param>
		/// <param name="second">The second string.</param>
		/// <returns>The distance; 0 for equal strings.</returns>
		public static int LevenShtein(string first, string second)
		{
			first = first ?? string.Empty;
			second = second ?? string.Empty;
			int[] previous = new int[second.Length + 1];
			int[] current = new int[second.Length + 1];
			for (int j = 0; j <= second.Length; j++)
			{
				previous[j] = j;
			}

			for (int i = 1; i <= first.Length; i++)
			{
				current[0] = i;
				for (int j = 1; j <= second.Length; j++)
				{
					int substitution = previous[j - 1] + (first[i - 1] == second[j - 1] ? 0 : 1);
					current[j] = Math.Min(Math.Min(previous[j] + 1, current[j - 1] + 1), substitution);
				}

				int[] swap = previous;
				previous = current;
				current = swap;
			}

			return previous[second.Length];
		}
	}
}
