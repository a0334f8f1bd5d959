// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// Options for painting a laid out block.
	/// </summary>
	public class TextPaintOptions
	{
		public SKFontEdging Edging { get; set; } = SKFontEdging.Antialias;
	}
}
