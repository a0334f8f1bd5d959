// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

namespace Topten.RichTextKit
{
	/// <summary>
	/// Vertical metrics of a font at a size, in pixels: ascent is negative (above the baseline),
	/// descent positive, line gap the extra space between lines.
	/// </summary>
	public readonly struct VerticalFontMetrics
	{
		public VerticalFontMetrics(float ascent, float descent, float lineGap)
		{
			Ascent = ascent;
			Descent = descent;
			LineGap = lineGap;
		}

		public float Ascent { get; }
		public float Descent { get; }
		public float LineGap { get; }

		/// <summary>
		/// The distance from one baseline to the next.
		/// </summary>
		public float LineHeight => -Ascent + Descent + LineGap;
	}
}
