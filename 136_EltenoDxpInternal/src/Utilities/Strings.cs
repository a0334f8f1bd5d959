using System;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// String helpers in the manner of the Visual Basic string functions.
	/// </summary>
	internal static class Strings
	{
		/// <summary>
		/// Cuts a string to at most <paramref name="maxLength"/> characters; a shorter string (or null)
		/// is given back as it is.
		/// </summary>
		/// <param name="text">The string to cut.</param>
		/// <param name="maxLength">The greatest number of characters to keep.</param>
		/// <returns>The first characters of <paramref name="text"/>.</returns>
		public static string Truncate(string text, int maxLength)
		{
			if (maxLength < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(maxLength));
			}

			if (text == null || text.Length <= maxLength)
			{
				return text;
			}

			return text.Substring(0, maxLength);
		}

		/// <summary>
		/// Cuts a string that is longer than <paramref name="maxLength"/> characters; a shorter
		/// string (or null) is given back as it is.
		/// </summary>
		/// <param name="text">The string to cut.</param>
		/// <param name="maxLength">The greatest number of characters to keep.</param>
		/// <param name="appendEllipsis">Whether "..." is added to a string that was cut.</param>
		/// <param name="ellipsisWithinMaxLength">Whether the added "..." counts in
		/// <paramref name="maxLength"/>, so that the result is never longer than it.</param>
		/// <returns>The string, cut when it was too long.</returns>
		public static string EnforceMaxLength(this string text, int maxLength, bool appendEllipsis = false, bool ellipsisWithinMaxLength = false)
		{
			if (text == null || text.Length <= maxLength)
			{
				return text;
			}

			if (!appendEllipsis)
			{
				return Truncate(text, maxLength);
			}

			const string Ellipsis = "...";
			int keep = ellipsisWithinMaxLength ? Math.Max(0, maxLength - Ellipsis.Length) : maxLength;
			return Truncate(text, keep) + Ellipsis;
		}

		/// <summary>
		/// Gets the last <paramref name="length"/> characters of a string, or the whole string
		/// when it is not that long.
		/// </summary>
		/// <param name="text">The string to take the characters from.</param>
		/// <param name="length">The number of characters to take.</param>
		/// <returns>The rightmost characters of <paramref name="text"/>.</returns>
		public static string Right(string text, int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}

			if (text == null || text.Length <= length)
			{
				return text;
			}

			return text.Substring(text.Length - length);
		}

		/// <summary>
		/// Replaces the line breaks ("\r\n", "\r" or "\n") of a string with <paramref name="replacement"/>.
		/// </summary>
		/// <param name="text">The string; null gives null.</param>
		/// <param name="collapse">Whether a run of several line breaks is replaced only once.</param>
		/// <param name="replacement">The text that takes the place of a line break.</param>
		/// <returns>The string without line breaks.</returns>
		public static string RemoveLineBreaks(this string text, bool collapse, string replacement)
		{
			if (text == null)
			{
				return null;
			}

			var result = new System.Text.StringBuilder(text.Length);
			bool inBreak = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					if (!collapse || !inBreak)
					{
						result.Append(replacement);
					}
					inBreak = true;
				}
				else
				{
					result.Append(c);
					inBreak = false;
				}
			}
			return result.ToString();
		}
	}
}
