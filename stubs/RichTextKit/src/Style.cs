// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// A settable style; defaults are 16 pixel upright normal Arial in black.
	/// </summary>
	public class Style : IStyle
	{
		public string FontFamily { get; set; } = "Arial";
		public float FontSize { get; set; } = 16;
		public int FontWeight { get; set; } = 400;
		public SKFontStyleWidth FontWidth { get; set; } = SKFontStyleWidth.Normal;
		public bool FontItalic { get; set; }
		public SKColor TextColor { get; set; } = SKColors.Black;
		public UnderlineStyle Underline { get; set; }
		public StrikeThroughStyle StrikeThrough { get; set; }
	}
}
