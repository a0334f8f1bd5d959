using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Ordinal string helpers called as static methods (<c>StringExtensions.EqualsOrdinal(a, b)</c>).
	/// They are the methods of <see cref="StringExtensionMethods"/> and of
	/// Elteno.Dxp.Shared.StringExtensions under the name callers use; they are not extension
	/// methods, so that calls like <c>a.ContainsOrdinal(b)</c> stay unambiguous.
	/// </summary>
	internal static class StringExtensions
	{
		internal static bool EqualsOrdinal(string value, string other)
		{
			return value.EqualsOrdinal(other);
		}

		internal static bool StartsWithOrdinal(string value, string prefix)
		{
			return value.StartsWithOrdinal(prefix);
		}

		internal static bool ContainsOrdinal(string value, string searchValue)
		{
			return Elteno.Dxp.Shared.StringExtensions.ContainsOrdinal(value, searchValue);
		}

		internal static int GetHashCodeOrdinal(string input)
		{
			return Elteno.Dxp.Shared.StringExtensions.GetHashCodeOrdinal(input);
		}

		/// <summary>
		/// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
		/// </summary>
		internal static string Printf(string format, params object[] args)
		{
			return format.Printf(args);
		}

		/// <summary>
		/// Joins <paramref name="lines"/> into one text, one line each.
		/// </summary>
		internal static string UnLines(IEnumerable<string> lines)
		{
			return lines.UnLines();
		}

		/// <summary>
		/// Removes the access key markers of a menu text.
		/// </summary>
		internal static string StripAccessKeys(string value)
		{
			return value.StripAccessKeys();
		}

		/// <summary>
		/// Joins the distinct <paramref name="values"/>, in the order they first occur, with
		/// <paramref name="separator"/>; duplicates are compared ordinally.
		/// </summary>
		internal static string JoinWithoutDuplicates(IEnumerable<string> values, string separator)
		{
			return string.Join(separator, values.Distinct(System.StringComparer.Ordinal));
		}
	}
}
