/*
 * Thin string helpers that forward to framework string methods, so callers use one set of names
 * for hashing, replacing and searching.
 */
namespace Elteno.Dxp.Shared
{
    using System;
    using System.Globalization;

    internal static class StringExtensions
    {
        public static int GetHashCodeOrdinal(this string input)
        {
            return input.GetHashCode();
        }

        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            return value.Replace(oldValue, newValue);
        }

        public static bool Contains(this string value, string searchValue, StringComparison cmp)
        {
            // IndexOf returns 0 for an empty searchValue, so this returns true for any empty
            // search.
            return value.IndexOf(searchValue, cmp) >= 0;
        }

        public static bool ContainsOrdinal(this string value, string searchValue)
        {
            return value.Contains(searchValue);
        }

        public static bool ContainsOrdinal(this string value, char searchValue)
        {
            // The char is first formatted with invariant culture into a one-character string,
            // which is then searched for as a substring.
            return value.Contains(string.Format(CultureInfo.InvariantCulture, "{0}", searchValue));
        }

        public static int IndexOfOrdinal(this string value, char charValue)
        {
            return value.IndexOf(charValue);
        }
    }
}
