using System;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// Extension methods for strings to make the intended string comparisons clear
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// As GetHashCode, except that the semantic of the method is clear and it is not overridden
        /// </summary>
        public static int GetHashCodeOrdinal(this string input)
        {
            // Relies on string.GetHashCode being ordinal, so equal strings always hash equally
            // regardless of culture.
            return input.GetHashCode();
        }

        /// <summary>
        /// As string.Replace, except that the semantic of the method is clear and it is not overridden
        /// </summary>
        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            // string.Replace(string, string) compares ordinally, which is what the name promises.
            return value.Replace(oldValue, newValue);
        }

        /// <summary>
        /// As string.Contains, but works with StringComparison
        /// </summary>
        public static bool Contains(this string value, string searchValue, StringComparison cmp)
        {
            // Null value throws here; an empty searchValue yields true because IndexOf returns 0.
            return value.IndexOf(searchValue, cmp) >= 0;
        }

        /// <summary>
        /// As string.Contains, except that the semantic of the method is clear and it is not overridden
        /// </summary>
        public static bool ContainsOrdinal(this string value, string searchValue)
        {
            return value.Contains(searchValue);
        }

        /// <summary>
        /// As string.Contains, except that the semantic of the method is clear and it is not overridden
        /// </summary>
        public static bool ContainsOrdinal(this string value, char searchValue)
        {
            // Wraps the char in a one-character string so the ordinal string Contains overload is
            // used.
            return value.Contains($"{searchValue}");
        }

        /// <summary>
        /// As string.IndexOf, except that the semantic of the method is clear and it is not overridden
        /// </summary>
        public static int IndexOfOrdinal(this string value, char charValue)
        {
            return value.IndexOf(charValue);
        }
    }
}
