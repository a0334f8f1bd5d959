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
		/// Returns the first <paramref name="maxLength"/> characters of the text, or the whole text
		/// when it is no longer than that.
		/// </summary>
		internal static string Truncate(this string value, int maxLength)
		{
			return value.Length <= maxLength ? value : value.Substring(0, maxLength);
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
		/// Puts a backslash before each single quote, so the text can stand inside a single-quoted
		/// script string.
		/// </summary>
		internal static string AddEscapeCharacterToSingleQuote(this string value)
		{
			return value.Replace("'", "\\'");
		}

		/// <summary>
		/// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
		/// </summary>
		internal static string FormatInvariant(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Splits <paramref name="text"/> into its lines, at "\r\n", "\n" or "\r"; the reverse of
		/// <see cref="UnLines"/>.
		/// </summary>
		internal static string[] Lines(this string text)
		{
			return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
		}

		/// <summary>
		/// Joins <paramref name="lines"/> into one text, one line each, separated by new lines.
		/// </summary>
		internal static string UnLines(this System.Collections.Generic.IEnumerable<string> lines)
		{
			return string.Join(Environment.NewLine, lines);
		}

		/// <summary>
		/// Removes the access key markers of a menu text: a single '&amp;' is dropped and
		/// "&amp;&amp;" becomes one '&amp;'.
		/// </summary>
		internal static string StripAccessKeys(this string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOf('&') < 0)
			{
				return value;
			}

			var result = new System.Text.StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '&')
				{
					if (i + 1 < value.Length && value[i + 1] == '&')
					{
						result.Append('&');
						i++;
					}
					continue;
				}
				result.Append(value[i]);
			}
			return result.ToString();
		}
	}
}
