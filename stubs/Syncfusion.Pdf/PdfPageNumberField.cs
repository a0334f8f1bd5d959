// A stand-in for Syncfusion.Pdf's PdfPageNumberField, written from its callers
// (Elteno.Dxp.Application's SyncfusionHelper): a field that shows, on each page, that page's number
// in the document.
using System.Drawing;
using System.Globalization;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
	/// <summary>The number (1-based) of the page it is drawn on, within the whole document.</summary>
	public class PdfPageNumberField
	{
		public PdfPageNumberField(PdfFont font, PdfBrush brush)
		{
			Font = font;
			Brush = brush;
		}

		public PdfFont Font { get; set; }

		public PdfBrush Brush { get; set; }

		/// <summary>Where the number is laid out.</summary>
		public RectangleF Bounds { get; set; }

		/// <summary>How the number is aligned within <see cref="Bounds"/>; null is top left.</summary>
		public PdfStringFormat StringFormat { get; set; }

		/// <summary>Draws the field; the text is decided when each page is written.</summary>
		public void Draw(PdfGraphics graphics)
		{
			var font = Font;
			var brush = Brush;
			var bounds = Bounds;
			var format = StringFormat;
			graphics.AddOperation(context =>
				context.WriteText(context.PageNumber.ToString(CultureInfo.InvariantCulture), font, brush, bounds, format));
		}
	}
}
