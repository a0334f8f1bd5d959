using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Culture access and formatting helpers, plus a natural-order string comparison.
	/// </summary>
	internal static class Localization
	{
		internal static CultureInfo CurrentCulture
		{
			get { return Thread.CurrentThread.CurrentCulture; }
		}

		internal static CultureInfo CurrentUICulture
		{
			get { return Thread.CurrentThread.CurrentUICulture; }
		}

		internal static CultureInfo InvariantCulture
		{
			get { return CultureInfo.InvariantCulture; }
		}

		internal static CultureInfo NeutralCulture
		{
			// Returns null when the executing assembly has no NeutralResourcesLanguage attribute.
			get { return AssemblyInformation.GetNeutralResourcesLanguage(Assembly.GetExecutingAssembly()); }
		}

		[StringFormatMethod("spec")]
		internal static string Format(string spec, params object[] args)
		{
			return string.Format(CurrentCulture, spec, args);
		}

		[StringFormatMethod("format")]
		internal static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(InvariantCulture, format, args);
		}

		internal static string FormatInvariant(double number, int decimals)
		{
			// Fixes the number of decimals. FormatInvariant(3.14159, 2) gives "3.14", and 0 or a
			// negative count rounds to a whole number, so 2.5 gives "3".
			return FormatInvariant(decimals > 0 ? "{0:0." + new string('0', decimals) + "}" : "{0:0}", number);
		}

		public static string StripAccessKey(string resource)
		{
			// A parenthesized access key such as "(&F)" is removed as a whole. Only when none was
			// found is a bare "&x" reduced to "x", so "&File" becomes "File".
			string s = Regex.Replace(resource, @"\(&.\)", string.Empty);
			if (s.Length != resource.Length)
			{
				return s;
			}
			return  Regex.Replace(resource, @"&(.)", "$1");
		}

		#region CompareNumericStrings

		/// <summary>
		/// Natural-order comparison: runs of digits compare by numeric value, so "a2" sorts before
		/// "a10". Null sorts before empty, and empty sorts before any non-empty string.
		/// </summary>
		internal static int CompareNumericStrings(string strA, string strB)
		{
			if (strA == null && strB == null)
			{
				return 0;
			}
			if (strA == null)
			{
				return -1;
			}
			if (strB == null)
			{
				return 1;
			}
			if (strA.Length == 0 && strB.Length == 0)
			{
				return 0;
			}
			if (strA.Length == 0)
			{
				return -1;
			}
			if (strB.Length == 0)
			{
				return 1;
			}

			// sort punctuation and symbols before letters and digits
			bool aIsLetterOrDigit = char.IsLetterOrDigit(strA, 0);
			bool bIsLetterOrDigit = char.IsLetterOrDigit(strB, 0);
			if (aIsLetterOrDigit && !bIsLetterOrDigit)
			{
				return 1;
			}
			if (!aIsLetterOrDigit && bIsLetterOrDigit)
			{
				return -1;
			}

			int iA = 0;
			int iB = 0;
			int compareResult = 0;
			
			do
			{
				bool isNumA = char.IsDigit(strA, iA);
				bool isNumB = char.IsDigit(strB, iB);
				if (!isNumA && !isNumB)
				{
					// no numerals at current index - compare non-numeric substrings
					bool letterA = char.IsLetter(strA, iA);
					bool letterB = char.IsLetter(strB, iB);
					// compare carefully if one char is a letter and the other is not
					if ((letterA && letterB) || (!letterA && !letterB))
					{
						if (letterA && letterB)
						{
							// both are letters -> compare using current culture
							string spA = strA[iA] + "";
							string spB = strB[iB] + "";
							compareResult = string.Compare(spA, spB, StringComparison.CurrentCulture);
						}
						else
						{
							// neither are letters -> direct comparison
							compareResult = strA[iA].CompareTo(strB[iB]);
						}
						if (compareResult != 0)
						{
							return compareResult;
						}
					}
					else if (!letterA && letterB)
					{
						// non-letter argument is smaller than letter argument
						return -1;
					}
					else if (letterA && !letterB)
					{
						// non-letter argument is smaller than letter argument
						return 1;
					}
				}
				else if (isNumA && isNumB)
				{
					// both strings have a numeral at the current index - compare numerals
					compareResult = CompareNum(strA, ref iA, strB, ref iB);
					if (compareResult != 0)
					{
						return compareResult;
					}
				}
				else
				{
					// Numeral is smaller than other symbols
					if (isNumA)
					{
						return -1;
					}
					if (isNumB)
					{
						return 1;
					}
				}

				// Both indexes move forward in step. After a numeric run, CompareNum has left each
				// index on the last digit of its own run, so the runs may differ in length between
				// the two strings.
				iA++;
				iB++;

				if (iA >= strA.Length)
				{
					// A is entirely compared to B
					if (iB >= strB.Length)
					{
						// B is entirely compared to A - equal
						return 0;
					}
					// A is entirely compared to B, but B is not - A is smaller
					return -1;
				}
			} 
			while (iB < strB.Length);

			// B is entirely compared to A, but A is not - B is smaller
			return 1;
		}

		/// <summary>
		/// Called only when both indexes are on a digit. Leading zeros are skipped for the
		/// magnitude test, so "007" and "7" both have length 1. When the values are equal, the run
		/// with more leading zeros sorts first, so "007" &lt; "7".
		/// </summary>
		private static int CompareNum(string sA, ref int iA, string sB, ref int iB)
		{
			// only call this if char is decimal
			// account for 0s padding the start of the number
			int nzStartA = iA, nzStartB = iB;
			int endA = iA, endB = iB;
			ScanNumEnd(sA, iA, out endA, out nzStartA);
			ScanNumEnd(sB, iB, out endB, out nzStartB);

			int start = iA;
			// The index is left on the last digit, because the caller's loop adds one more step.
			iA = endA - 1;
			int startB = iB;
			iB = endB - 1;

			int lenA = endA - nzStartA;
			int lenB = endB - nzStartB;
			if (lenA < lenB)
			{
				return -1;
			}
			else if (lenA > lenB)
			{
				return 1;
			}

			// numbers are same length in string - compare char by char
			for (int iC = nzStartA, iD = nzStartB; iC <= iA; iC++, iD++)
			{
				int charComp = sA[iC].CompareTo(sB[iD]);
				if (charComp != 0)
				{
					return charComp;
				}
			}

			// numbers are same length and all characters are the same
			// the number with more leading zeros sorts first
			int numLeadingZerosA = endA - start;
			int numLeadingZerosB = endB - startB;
			if (numLeadingZerosA == numLeadingZerosB)
			{
				// numbers are equal
				return 0;
			}
			else if (numLeadingZerosA > numLeadingZerosB)
			{
				// a has more leading zeros - a is smaller
				return -1;
			}
			else
			{
				// b has more leading zeros - b is smaller
				return 1;
			}
		}

		/// <summary>
		/// end is the index just past the digit run. nzStart is the first non-zero digit, or equals
		/// end when the run is all zeros, which gives "000" a length of 0.
		/// </summary>
		private static void ScanNumEnd(string s, int start, out int end, out int nzStart)
		{
			nzStart = start;
			end = start;
			bool countNZ = true;
			while (char.IsDigit(s, end))
			{
				if (countNZ)
				{
					if (s[end].Equals('0'))
					{
						nzStart++;
					}
					else
					{
						countNZ = false;
					}
				}

				end++;
				if (end >= s.Length)
				{
					break;
				}
			}
		}

		#endregion
	}
}
