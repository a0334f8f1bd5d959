// A stand-in for Syncfusion.Pdf.Graphics' PdfBrush and PdfSolidBrush, written from their callers
// (Elteno.Dxp.Application's SyncfusionHelper): the colour text is filled with.
using System.Drawing;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>Fills shapes and text.</summary>
	public abstract class PdfBrush
	{
		internal abstract Color FillColor { get; }
	}

	/// <summary>Fills with one colour.</summary>
	public class PdfSolidBrush : PdfBrush
	{
		public PdfSolidBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		internal override Color FillColor => Color;
	}
}
