using System;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// These helpers forward to the default String overloads; each comment below states what
    /// comparison that overload performs.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Returns the case-sensitive hash code for the input string.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public static int GetHashCodeOrdinal(this string input)
        {
            // On .NET Framework string hashes are per-process and may differ between runs, so this
            // value must not be persisted.
            return input.GetHashCode();
        }

        /// <summary>
        /// Returns a new string in which all occurrences of a specified string in the current instance
        /// are replaced with another specified string. Uses an ordinal comparison (culture unaware).
        /// </summary>
        /// <remarks>
        /// Mimics <see cref="String.Replace(String,String,StringComparison)"/>. Uses the ordinal
        /// comparison(culture unaware).
        /// <para>
        /// This method is most useful when the all strings that need this explicit explicitly
        /// know that they want ordinal comparison.
        /// </para>
        /// </remarks>
        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            // String.Replace(string, string) compares ordinally; an empty oldValue throws and a
            // null newValue removes matches.
            return value.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Determines whether the given compare mode searchValue occurs within value. Uses the
        /// given comparison mode(culture).
        /// </summary>
        public static bool Contains(this string value, string searchValue, StringComparison cmp)
        {
            // An empty searchValue always matches, because IndexOf returns 0 for it.
            return value.IndexOf(searchValue, cmp) >= 0;
        }

        /// <summary>
        /// Returns a value indicating whether a specified string occurs within this string. Uses
        /// an ordinal comparison (culture unaware).
        /// </summary>
        /// <remarks>
        /// Mimics <see cref="String.Contains(String,StringComparison)"/>. Uses the ordinal
        /// comparison (culture unaware).
        /// <para>
        /// This method is most useful when the all strings that need this explicit explicitly
        /// know that they want ordinal comparison.
        /// </para>
        /// </remarks>
        public static bool ContainsOrdinal(this string value, string searchValue)
        {
            // String.Contains(string) is ordinal and throws on a null searchValue.
            return value.Contains(searchValue);
        }

        /// <summary>
        /// Returns a value indicating whether a specified string occurs within this string. Uses
        /// an ordinal comparison (culture unaware).
        /// </summary>
        /// <remarks>
        /// Mimics <see cref="String.Contains(String,StringComparison)"/>. Uses the ordinal
        /// comparison (culture unaware).
        /// <para>
        /// This method is most useful when the all strings that need this explicit explicitly
        /// know that they want ordinal comparison.
        /// </para>
        /// </remarks>
        public static bool ContainsOrdinal(this string value, char searchValue)
        {
            // The char is turned into a one-character string because this framework has no
            // Contains(char) overload.
            return value.Contains($"{searchValue}");
        }

        /// <summary>
        /// Returns the zero-based index of the first occurrence of a character in this instance. Uses
        /// an ordinal comparison (culture unaware).
        /// </summary>
        /// <remarks>
        /// Mimics <see cref="String.IndexOf(String,StringComparison)"/>. Uses the ordinal
        /// comparison (culture unaware).
        /// <para>
        /// This method is most useful when the all strings that need this explicit explicitly
        /// know that they want ordinal comparison.
        /// </para>
        /// </remarks>
        public static int IndexOfOrdinal(this string value, char charValue)
        {
            // IndexOf(char) is ordinal and returns -1 when the character is absent.
            return value.IndexOf(charValue);
        }
    }
}
