// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// Finds a typeface that has a glyph for a character the style's typeface lacks.
	/// </summary>
	public interface ICharacterMatcher
	{
		SKTypeface MatchCharacter(string familyName, int weight, int width, SKFontStyleSlant slant, string[] bcp47, int character);
	}
}
