using System;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Same as <see cref="string"/>.GetHashCode() but has a specific impact in generic code.
        /// </summary>
        /// <param name="input">String instance.</param>
        /// <returns>Hashcode for string instance.</returns>
        public static int GetHashCodeOrdinal(this string input)
        {
            // A null input throws NullReferenceException in every method here.
            return input.GetHashCode();
        }

        /// <summary>
        /// Same as <see cref="string.Replace(string, string)"/> but has a specific impact in generic code.
        /// </summary>
        /// <param name="value">String instance.</param>
        /// <param name="oldValue">Value to replace.</param>
        /// <param name="newValue">New value.</param>
        /// <returns>String with the new value.</returns>
        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            // On .NET Framework this Replace overload is already ordinal.
            return value.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Same as <see cref="string.Contains(string)"/> but has a specific impact in generic code.
        /// </summary>
        /// <param name="value">String instance.</param>
        /// <param name="searchValue">Value to search for.</param>
        /// <param name="cmp"><see cref="StringComparison"/> instance.</param>
        /// <returns>True if string instance contains the search value. False otherwise.</returns>
        public static bool Contains(this string value, string searchValue, StringComparison cmp) 
        { 
            return value.IndexOf(searchValue, cmp) >= 0; 
        }

        /// <summary>
        /// Same as <see cref="string.Contains(string)"/> but has a specific impact in generic code.
        /// </summary>
        /// <param name="value">String instance.</param>
        /// <param name="searchValue">Value to search for.</param>
        /// <returns>True if string instance contains the search value. False otherwise.</returns>
        public static bool ContainsOrdinal(this string value, string searchValue)
        {
            return value.Contains(searchValue);
        }

        /// <summary>
        /// Same as <see cref="string.Contains(string)"/> but has a specific impact in generic code.
        /// </summary>
        /// <param name="value">String instance.</param>
        /// <param name="searchValue">Value to search for.</param>
        /// <returns>True if string instance contains the search value. False otherwise.</returns>
        public static bool ContainsOrdinal(this string value, char searchValue)
        {
            // Uses the string overload because .NET Framework has no Contains(char).
            return value.Contains($"{searchValue}");
        }

        /// <summary>
        /// Same as <see cref="string.IndexOf(char)"/> but has a specific impact in generic code.
        /// </summary>
        /// <param name="value">String instance.</param>
        /// <returns>String index for provided character; -1 otherwise.</returns>
        public static int IndexOfOrdinal(this string value, char charValue)
        {
            return value.IndexOf(charValue);
        }
    }
}
