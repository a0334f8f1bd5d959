// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

using SkiaSharp;

namespace Topten.RichTextKit
{
	/// <summary>
	/// Gives the vertical metrics that line heights come from; replace Default to change them.
	/// </summary>
	public class FontMetricsMapper
	{
		public static FontMetricsMapper Default { get; set; } = new FontMetricsMapper();

		/// <summary>
		/// Skia's own metrics of the typeface at the size.
		/// </summary>
		public virtual VerticalFontMetrics GetVerticalMetrics(SKTypeface typeface, float fontSize)
		{
			using (var font = new SKFont(typeface, fontSize))
			{
				var metrics = font.Metrics;
				return new VerticalFontMetrics(metrics.Ascent, metrics.Descent, metrics.Leading);
			}
		}
	}
}
