using Elteno.Dxp.Shared;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Defines a helper class to parse search expressions.
    /// </summary>
    internal static class ColumnSearchExpressionParser
    {
        /// <summary>
        /// The regular expression that matches characters that need to be escaped
        /// </summary>
        private static readonly Regex escapeCharacters = new Regex(@"([\.\$\^\{\[\(\|\)\]\*\+\?\\])", RegexOptions.Compiled);

        /// <summary>
        /// The regular expression that matches characters that need to be escaped (es described by escapeCharacters) but not including the star character (*).
        /// </summary>
        private static readonly Regex escapeCharactersExeceptStar = new Regex(@"([\.\$\^\{\[\(\|\)\]\+\?\\])", RegexOptions.Compiled);

        /// <summary>
        /// The regular expression that matches one or more repeated "*" characters
        /// </summary>
        private static readonly Regex removeDuplicateStars = new Regex(@"\*+", RegexOptions.Compiled);

        /// <summary>
        /// The regular expression that matches the "*" character
        /// </summary>
        private static readonly Regex convertStar = new Regex(@"(\*)", RegexOptions.Compiled);

        /// <summary>
        /// Unescapes escaped quotes and returns the unescaped result.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The unescaped result.</returns>
        internal static string UnescapeQuotes(string value)
        {
            // Only doubled quotes are collapsed, so "a""b" becomes a"b. Surrounding quotes, if
            // present, are kept.
            return value.ReplaceOrdinal("\"\"", "\"");
        }

        /// <summary>
        /// Creates the regular expression that matches items.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="exactMatch">if set to <c>true</c> [exact match].</param>
        /// <param name="isQuoted">if set to <c>true</c> [is quoted].</param>
        /// <returns>A string representing the regular expression.</returns>
        internal static string CreateMatchingRegex(string value, bool exactMatch, bool isQuoted)
        {
            if (exactMatch)
            {
                // Exact match escapes every metacharacter, including '*', and anchors both ends.
                // For example, "a*" becomes "^a\*$", so a star is literal here.
                value = "^" + escapeCharacters.Replace(value, @"\$1") + "$";
            }
            else
            {
                value = escapeCharactersExeceptStar.Replace(value, @"\$1");
                value = removeDuplicateStars.Replace(value, @"*");
                // After escaping, each run of stars becomes one ".*". For example, "ab**c" becomes
                // "ab.*c".
                value = convertStar.Replace(value, ".$1");
                // A bare "*" stays ".*" and matches everything.
                if (!".*".EqualsOrdinal(value))
                {
                    if (value.StartsWithOrdinal(".*") && value.EndsWithOrdinal(".*"))
                    {
                        // A pattern with a leading and a trailing star is stripped to a plain
                        // substring search. For example, "*ab*" becomes "ab".
                        value = value.Substring(2, value.Length - 4);
                    }
                    else if (value.StartsWithOrdinal(".*"))
                    {
                        // A leading star means the text must end a word. For example, "*ab"
                        // becomes "ab\b".
                        value = value.Substring(2, value.Length - 2) + @"\b";
                    }
                    else if (value.EndsWithOrdinal(".*"))
                    {
                        var yippie = value.Substring(0, value.Length - 2);
                        // A trailing star means the text must start a word or the string. For
                        // example, "ab*" becomes "(\b|^)ab".
                        value = @"(\b|^)" + yippie;
                    }
                    else if (isQuoted)
                    {
                        // Quoted text with no stars must be a whole word. For example, "ab"
                        // becomes "(\b|^)ab\b".
                        value = @"(\b|^)" + value + @"\b";
                    }
                    else
                    {
                        // Unquoted text with no stars matches at the start of any word. For
                        // example, "ab" matches "xab ab" at the second word, and it also matches
                        // "abc".
                        value = @"(\b|^)" + value;
                    }
                }
            }

            return value;
        }
    }
}
