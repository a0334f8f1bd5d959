// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// How a run of text looks.
	/// </summary>
	public interface IStyle
	{
		string FontFamily { get; }
		float FontSize { get; }
		int FontWeight { get; }
		SKFontStyleWidth FontWidth { get; }
		bool FontItalic { get; }
		SKColor TextColor { get; }
		UnderlineStyle Underline { get; }
		StrikeThroughStyle StrikeThrough { get; }
	}
}
