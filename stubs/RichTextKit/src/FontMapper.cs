// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// Turns a style into a typeface; replace Default to resolve families another way.
	/// </summary>
	public class FontMapper
	{
		public static FontMapper Default { get; set; } = new FontMapper();

		/// <summary>
		/// The font manager's best match for the family, weight, width and slant.
		/// </summary>
		public virtual SKTypeface TypefaceFromStyle(IStyle style, bool ignoreFontVariants)
		{
			var slant = style.FontItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
			return SKTypeface.FromFamilyName(style.FontFamily, style.FontWeight, (int)style.FontWidth, slant) ?? SKTypeface.Default;
		}
	}
}
