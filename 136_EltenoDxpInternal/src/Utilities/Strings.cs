using System;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// String helpers in the manner of the Visual Basic string functions.
	/// </summary>
	internal static class Strings
	{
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
	}
}
