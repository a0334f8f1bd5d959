using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Orders strings naturally without the data engine: runs of digits compare by their number
	/// ("item 2" before "item 10"), the text between them by the given comparer.
	/// </summary>
	internal sealed class NaturalStringNonDataComparer : IComparer<string>
	{
		private readonly StringComparer textComparer;

		/// <summary>
		/// Creates a comparer that compares the text parts with <paramref name="textComparer"/>.
		/// </summary>
		public NaturalStringNonDataComparer(StringComparer textComparer)
		{
			Robustness.ValidateArgumentNotNull(nameof(textComparer), textComparer);
			this.textComparer = textComparer;
		}

		/// <summary>
		/// Compares two strings part by part; null sorts first. Equal numbers with different
		/// leading zeros are ordered by the shorter run first.
		/// </summary>
		public int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y))
			{
				return 0;
			}
			if (x == null)
			{
				return -1;
			}
			if (y == null)
			{
				return 1;
			}

			int i = 0;
			int j = 0;
			while (i < x.Length && j < y.Length)
			{
				bool xDigit = char.IsDigit(x[i]);
				bool yDigit = char.IsDigit(y[j]);
				int iEnd = NextRunEnd(x, i, xDigit);
				int jEnd = NextRunEnd(y, j, yDigit);
				int result;
				if (xDigit && yDigit)
				{
					result = CompareNumbers(x, i, iEnd, y, j, jEnd);
				}
				else
				{
					result = this.textComparer.Compare(x.Substring(i, iEnd - i), y.Substring(j, jEnd - j));
				}
				if (result != 0)
				{
					return result;
				}
				i = iEnd;
				j = jEnd;
			}

			return (x.Length - i).CompareTo(y.Length - j);
		}

		private static int NextRunEnd(string s, int start, bool digits)
		{
			int end = start;
			while (end < s.Length && char.IsDigit(s[end]) == digits)
			{
				end++;
			}
			return end;
		}

		private static int CompareNumbers(string x, int i, int iEnd, string y, int j, int jEnd)
		{
			int xStart = SkipZeros(x, i, iEnd);
			int yStart = SkipZeros(y, j, jEnd);
			int lengthResult = (iEnd - xStart).CompareTo(jEnd - yStart);
			if (lengthResult != 0)
			{
				return lengthResult;
			}
			int digitsResult = string.CompareOrdinal(x, xStart, y, yStart, iEnd - xStart);
			if (digitsResult != 0)
			{
				return Math.Sign(digitsResult);
			}
			return (iEnd - i).CompareTo(jEnd - j);
		}

		private static int SkipZeros(string s, int start, int end)
		{
			while (start < end - 1 && s[start] == '0')
			{
				start++;
			}
			return start;
		}
	}
}
