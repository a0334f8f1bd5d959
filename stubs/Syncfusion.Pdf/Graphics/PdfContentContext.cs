// Part of the stand-in for Syncfusion.Pdf: turns recorded drawing into the content stream of one
// page (PDF operators; PDF's origin is the bottom left corner, the callers' the top left).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>
	/// Builds one page's content stream from replayed drawing calls: images become a q/cm/Do/Q
	/// group scaled to their box, and text becomes a BT/Tf/rg/Td/Tj/ET block. Each y is flipped
	/// against the page height and shifted by Origin, and numbers are written with at most three
	/// decimals in the invariant culture.
	/// </summary>
	internal sealed class PdfContentContext
	{
		private const float Ascent = 0.718f;
		private const float Descent = 0.207f;
		private readonly StringBuilder content = new StringBuilder();
		private readonly float pageHeight;
		private readonly Func<PdfImageData, string> imageName;
		private readonly Func<PdfFont, string> fontName;

		public PdfContentContext(float pageHeight, int pageNumber, Func<PdfImageData, string> imageName, Func<PdfFont, string> fontName)
		{
			this.pageHeight = pageHeight;
			PageNumber = pageNumber;
			this.imageName = imageName;
			this.fontName = fontName;
		}

		/// <summary>The number (1-based) of the page being written, within the document.</summary>
		public int PageNumber { get; }

		/// <summary>Where the top left corner of the graphics being replayed lies on the page.</summary>
		public PointF Origin { get; set; }

		public string Content => content.ToString();

		public void WriteImage(PdfImageData data, float x, float y, float width, float height)
		{
			float left = Origin.X + x;
			float bottom = pageHeight - (Origin.Y + y + height);
			content.Append("q ").Append(Number(width)).Append(" 0 0 ").Append(Number(height)).Append(' ')
				.Append(Number(left)).Append(' ').Append(Number(bottom)).Append(" cm /")
				.Append(imageName(data)).Append(" Do Q\n");
		}

		public void WriteText(string text, PdfFont font, PdfBrush brush, RectangleF bounds, PdfStringFormat format)
		{
			if (string.IsNullOrEmpty(text) || font == null) return;
			float width = font.MeasureString(text).Width;
			float x = bounds.X;
			var alignment = format?.Alignment ?? PdfTextAlignment.Left;
			if (alignment == PdfTextAlignment.Center) x += (bounds.Width - width) / 2;
			else if (alignment == PdfTextAlignment.Right) x += bounds.Width - width;
			float baseline;
			switch (format?.LineAlignment ?? PdfVerticalAlignment.Top)
			{
				case PdfVerticalAlignment.Middle:
					baseline = bounds.Y + (bounds.Height - (Ascent + Descent) * font.Size) / 2 + Ascent * font.Size;
					break;
				case PdfVerticalAlignment.Bottom:
					baseline = bounds.Bottom - Descent * font.Size;
					break;
				default:
					baseline = bounds.Y + Ascent * font.Size;
					break;
			}
			var color = (brush ?? new PdfSolidBrush(Color.Black)).FillColor;
			content.Append("BT /").Append(fontName(font)).Append(' ').Append(Number(font.Size)).Append(" Tf ")
				.Append(Number(color.R / 255f)).Append(' ').Append(Number(color.G / 255f)).Append(' ').Append(Number(color.B / 255f)).Append(" rg ")
				.Append(Number(Origin.X + x)).Append(' ').Append(Number(pageHeight - (Origin.Y + baseline))).Append(" Td (")
				.Append(Escape(text)).Append(") Tj ET\n");
		}

		internal static string Number(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

		/// <summary>A PDF literal string body; characters beyond Latin-1 become '?'.</summary>
		private static string Escape(string text)
		{
			var result = new StringBuilder(text.Length);
			foreach (var c in text)
			{
				if (c == '(' || c == ')' || c == '\\') result.Append('\\').Append(c);
				else if (c == '\n' || c == '\r') result.Append(' ');
				else if (c > 255) result.Append('?');
				else if (c < 32 || c > 126) result.Append('\\').Append(Convert.ToString(c, 8).PadLeft(3, '0'));
				else result.Append(c);
			}
			return result.ToString();
		}
	}
}
