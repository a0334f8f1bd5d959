// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// Where layout turns for characters missing from a typeface.
	/// </summary>
	public static class FontFallback
	{
		/// <summary>
		/// Asks the default font manager unless replaced.
		/// </summary>
		public static ICharacterMatcher CharacterMatcher { get; set; } = new DefaultCharacterMatcher();

		private sealed class DefaultCharacterMatcher : ICharacterMatcher
		{
			public SKTypeface MatchCharacter(string familyName, int weight, int width, SKFontStyleSlant slant, string[] bcp47, int character)
			{
				return SKFontManager.Default.MatchCharacter(familyName, weight, width, slant, bcp47, character);
			}
		}
	}
}
