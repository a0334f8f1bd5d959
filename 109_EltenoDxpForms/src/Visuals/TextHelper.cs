/*
 * String helpers for single-line UI text; each one returns null or empty input unchanged.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal static class TextHelper
	{
		public static string EscapeAmpersands(string text)
		{
			if (String.IsNullOrEmpty(text))
			{
				return text;
			}

			// replace & with &&, so that the labels no longer act as key accelerators.
			text = text.Replace("&", "&&");

			return text;
		}

		public static string EscapeNewlines(String text)
		{
			if (String.IsNullOrEmpty(text))
			{
				return text;
			}

			var newlineIndex = text.IndexOfAny(new[] { '\r', '\n' });
			if (newlineIndex >= 0)
			{
				// For "first" followed by a line break and "second", the result is "first...".
				return text.Substring(0, newlineIndex) + "...";
			}

			return text;
		}

		public static string LimitLength(String text, int length)
		{
			if (String.IsNullOrEmpty(text))
			{
				return text;
			}

			if (text.Length > length)
			{
				// Example: "abcdef" with length 3 gives "abc...", so the result can be three
				// characters longer than length; a negative length makes Substring throw.
				return text.Substring(0, length) + "...";
			}

			return text;
		}
	}
}
