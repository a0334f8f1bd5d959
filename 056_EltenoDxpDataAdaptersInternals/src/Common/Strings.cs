using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// These are string helpers that pin culture or comparison so results do not depend on the
    /// thread's current culture.
    /// </summary>
    static class Strings
    {
        /// <summary>
        /// Formats the specified format string with the arguments using the invariant culture.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        internal static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Generates a unique string witin a collection.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="taken">The taken.</param>
        internal static string GenerateUnique(this string instance, ICollection<string> taken)
        {
            // The name is returned unchanged when it is free. Otherwise numeric suffixes are tried
            // from 1 upward, so "col" with "col" and "col1" taken yields "col2".
            if(! taken.Contains(instance)) return instance;
            int i = 1;
            // The loop only ends once a free suffix is found. The result is not added to taken, so
            // callers must add it themselves to keep later names unique.
            while(taken.Contains(instance + i))
                i++;
            return instance + i;
        }

        /// <summary>
        /// Returns 'length' chars from the beginning of 'this'.
        /// </summary>
        internal static string Left(this string instance, int length)
        {
            // A length at or above the string's length returns the whole string, not a padded one.
            return length < instance.Length ? instance.Substring(0, length) : instance;
        }

        /// <summary>
        /// Returns 'length' chars from the end of 'this'.
        /// </summary>
        internal static string Right(this string instance, int length)
        {
            // This mirrors Left. It keeps the last length chars, for example "abcdef".Right(2)
            // gives "ef".
            return length < instance.Length ? instance.Substring(instance.Length - length) : instance;
        }

        /// <summary>
        /// Pads or chops the instance to make it the specified length. If the string needs to be
        /// chopped and ellipsis is requested, an ellipse (" ..." or "... ") is used.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="length">The final length.</param>
        /// <param name="isLeftAligned">if set to <c>true</c> [is left aligned].</param>
        /// <param name="paddingChar">The padding char.</param>
        /// <param name="useEllipsis">if set to <c>true</c> an ellipse is used when chopping.</param>
        internal static string EnforceLength(this string instance, int length, bool isLeftAligned, char paddingChar, bool useEllipsis)
        {
            // The three outcomes are: equal length is returned as is, shorter is padded, and
            // longer is chopped.
            if (instance.Length == length)
                return instance;
            // Left-aligned text is padded on the right, and right-aligned text is padded on the
            // left.
            if (instance.Length < length)
                return isLeftAligned ? instance.PadRight(length, paddingChar) : instance.PadLeft(length, paddingChar);
            // The ellipsis is used only when length exceeds 5. Shorter targets are chopped with no
            // marker, so the ellipsis never takes up most of the result.
            string ellipsis = useEllipsis && length > 5 ? (isLeftAligned ? " ..." : "... ") : string.Empty;
            // The ellipsis counts toward the final length. For example, "abcdefghij" at length 8,
            // left-aligned, gives "abcd" plus " ..." for 8 chars.
            length -= ellipsis.Length;
            // Left alignment keeps the head with the ellipsis after it, and right alignment keeps
            // the tail with the ellipsis before it.
            return isLeftAligned ? Left(instance, length) + ellipsis : ellipsis + Right(instance, length);
        }

        /// <summary>
        /// Pads or chops the instance to make it the specified length.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="length">The length.</param>
        internal static string EnforceLength(this string instance, int length)
        {
            // The default is left-aligned, space-padded, and with an ellipsis.
            return EnforceLength(instance, length, true);
        }

        /// <summary>
        /// Pads or chops the instance to make it the specified length. If the string needs to be
        /// chopped, an ellipse (" ..." or "... ") is used.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="finalLength">Length of the final.</param>
        /// <param name="isLeftAligned">if set to <c>true</c> [is left aligned].</param>
        internal static string EnforceLength(this string instance, int finalLength, bool isLeftAligned)
        {
            return EnforceLength(instance, finalLength, isLeftAligned, ' ', true);
        }

        /// <summary>
        /// Append-formats the string using InvariantCulture.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        internal static StringBuilder AppendFormatInvariant(this StringBuilder instance, string format, params object[] args)
        {
            return instance.AppendFormat(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Gets the ordinal hash code. Ordinal hash codes not supported in .NET 1.0. In .NET 2.0
        /// and above, these should be regarded as obsolete.
        /// </summary>
        /// <param name="input">The input.</param>
        internal static int GetHashCodeOrdinal(this string input)
        {
            return input.GetHashCode();
        }

        /// <summary>
        /// Gets the case-insensitive hash code.
        /// </summary>
        /// <param name="input">The input.</param>
        internal static int GetHashCodeIgnoreCase(this string input)
        {
            // Uppercasing with the invariant culture first makes strings that differ only in case
            // hash the same, for example "abc" and "ABC".
            return input.ToUpperInvariant().GetHashCode();
        }

        /// <summary>
        /// Replaces the specified string using ordinal.
        /// Ordinal hash codes not supported in .NET 1.0. In .NET 2.0 and above, these should be
        /// regarded as obsolete.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        internal static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            // string.Replace with string arguments compares ordinally.
            return value.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Determines whether this instance contains the specified searched value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="searchValue">The searched value.</param>
        /// <returns>
        /// <c>true</c> if [contains] searchValue; otherwise, <c>false</c>.
        /// </returns>
        internal static bool Contains(this string value, string searchValue, System.StringComparison cmp)
        {
            // The caller's comparison decides case and culture sensitivity. An empty searchValue
            // returns 0, so the result is true.
            return value.IndexOf(searchValue, cmp) >= 0;
        }

        /// <summary>
        /// Determines whether this instance contains the specified character.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="searchValue">The searched value.</param>
        /// <returns>
        /// <c>true</c> if [contains] searchValue; otherwise, <c>false</c>.
        /// </returns>
        internal static bool Contains(this string value, char searchValue)
        {
            return value.IndexOf(searchValue) >= 0;
        }

        /// <summary>
        /// Determines whether this instance contains the specified character.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="searchValue">The searched value.</param>
        /// <returns>
        /// <c>true</c> if [contains] searchValue; otherwise, <c>false</c>.
        /// </returns>
        internal static bool Contains(this string value, char searchValue, System.StringComparison cmp)
        {
            // The char is turned into a one-char string so the comparison-aware overload can be
            // used.
            return value.Contains(searchValue.ToString(), cmp);
        }

        internal static bool StartsWith(this string value, char searchValue)
        {
            // Ordinal comparison makes this a plain first-char check. An empty value returns
            // false.
            return value.StartsWith(searchValue.ToString(), System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether this instance contains the specified searched value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="searchValue">The searched value.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] searchValue; otherwise, <c>false</c>.
        /// </returns>
        internal static bool ContainsOrdinal(this string value, string searchValue)
        {
            // string.Contains is ordinal and case-sensitive.
            return value.Contains(searchValue);
        }

        /// <summary>
        /// Determines whether this instance contains the specified searched value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="searchValue">The searched value.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] searchValue; otherwise, <c>false</c>.
        /// </returns>
        internal static bool ContainsOrdinal(this string value, char searchValue)
        {
            // Formatting a char with "{0}" yields that single char, so this is an ordinal one-char
            // search.
            return value.Contains(string.Format("{0}", searchValue));
        }

        /// <summary>
        /// Indexes the of a char and parameter is a char variable.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="charValue">The char value.</param>
        internal static int IndexOfOrdinal(this string value, char charValue)
        {
            // IndexOf(char) is ordinal and returns -1 when the char is absent.
            return value.IndexOf(charValue);
        }
    }
}
