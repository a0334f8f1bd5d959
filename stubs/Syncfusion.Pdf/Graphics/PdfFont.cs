// A stand-in for Syncfusion.Pdf.Graphics' PdfFont and PdfTrueTypeFont, written from their callers
// (Elteno.Dxp.Application's SyncfusionHelper). The TrueType font is not embedded: text is written
// in the standard PDF font Helvetica (regular, bold, oblique or bold oblique after the font's style)
// at the font's size in points.
using System;
using System.Drawing;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>A font for PDF text.</summary>
	public abstract class PdfFont
	{
		protected PdfFont(float size, bool bold, bool italic)
		{
			Size = size;
			Bold = bold;
			Italic = italic;
		}

		/// <summary>The size in points.</summary>
		public float Size { get; }

		public bool Bold { get; }

		public bool Italic { get; }

		/// <summary>The name of the standard PDF font the text is written in.</summary>
		internal string BaseFont => Bold ? (Italic ? "Helvetica-BoldOblique" : "Helvetica-Bold") : (Italic ? "Helvetica-Oblique" : "Helvetica");

		/// <summary>The width of the text in points, from the Helvetica metrics.</summary>
		public SizeF MeasureString(string text)
		{
			float width = 0;
			foreach (var c in text ?? string.Empty)
			{
				width += HelveticaMetrics.CharWidth(c, Bold);
			}
			return new SizeF(width * Size / 1000f, Size * 1.15f);
		}
	}

	/// <summary>A font given as a System.Drawing font.</summary>
	public class PdfTrueTypeFont : PdfFont
	{
		public PdfTrueTypeFont(Font font)
			: base((font ?? throw new ArgumentNullException(nameof(font))).SizeInPoints, font.Bold, font.Italic)
		{
			Name = font.Name;
		}

		/// <summary>The name of the font it was made from.</summary>
		public string Name { get; }
	}
}
