/*
 * Turns a font's family, point size, bold, italic, strikeout and underline into CSS property
 * pairs, or into one inline style string. Family and size are always present; other properties
 * appear only when set.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System.Collections.Generic;
	using System.Text;

	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Helper class to extract CSS information from the object structures within Elteno.
	/// </summary>
	internal static class CssHelper
	{
		public static string GetCssStyleStringFromFont(SfFont font)
		{
			StringBuilder result = new StringBuilder();
			foreach (var pair in GetFontInfo(font))
			{
				// Each pair ends with a semicolon and a space, so the result keeps a trailing
				// space.
				result.Append(Localization.FormatInvariant("{0}: {1}; ", pair.Key, pair.Value));
			}

			return result.ToString();
		}

		public static IEnumerable<KeyValuePair<string, string>> GetFontInfo(SfFont font)
		{
			var output = new Dictionary<string, string>();
			output.Add("font-family", font.FontFamily.Name);
			output.Add("font-size", Localization.FormatInvariant("{0}pt", font.SizeInPoints));
			if (font.Bold)
			{
				output.Add("font-weight", "bold");
			}
			if (font.Italic)
			{
				output.Add("font-style", "italic");
			}

			string decoration;
			if (TryGetDecoration(font, out decoration))
			{
				output.Add("text-decoration", decoration);
			}

			return output;
		}

		/// <summary>
		/// Strikeout and underline combine into one value separated by a space, such as
		/// "line-through underline"; with neither set, this returns false and the property is left
		/// out.
		/// </summary>
		private static bool TryGetDecoration(SfFont font, out string decoration)
		{
			decoration = string.Empty;
			if (font.Strikeout)
			{
				decoration = "line-through";
			}

			if (font.Underline)
			{
				if (!string.IsNullOrEmpty(decoration))
				{
					decoration += " ";
				}

				decoration += "underline";
			}

			return !string.IsNullOrEmpty(decoration);
		}
	}
}
