using System;
using System.Globalization;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Ordinal string comparisons and invariant formatting as extension methods. ContainsOrdinal,
	/// ReplaceOrdinal and IndexOfOrdinal are in Elteno.Dxp.Shared.StringExtensions.
	/// </summary>
	internal static class StringExtensionMethods
	{
		internal static bool EqualsOrdinal(this string value, string other)
		{
			return string.Equals(value, other, StringComparison.Ordinal);
		}

		/// <summary>
		/// Compares the two strings by their character codes, as <see cref="string.CompareOrdinal(string, string)"/>.
		/// </summary>
		internal static int CompareToOrdinal(this string value, string other)
		{
			return string.CompareOrdinal(value, other);
		}

		internal static bool StartsWithOrdinal(this string value, string prefix)
		{
			return value.StartsWith(prefix, StringComparison.Ordinal);
		}

		internal static bool EndsWithOrdinal(this string value, string suffix)
		{
			return value.EndsWith(suffix, StringComparison.Ordinal);
		}

		/// <summary>
		/// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
		/// </summary>
		internal static string Printf(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Formats the localized <paramref name="format"/> with <paramref name="args"/> in the current culture.
		/// </summary>
		internal static string Format(this string format, params object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}

		/// <summary>
		/// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
		/// </summary>
		internal static string FormatInvariant(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
