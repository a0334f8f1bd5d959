// A stand-in for Syncfusion.Pdf.Graphics' PdfStringFormat, PdfTextAlignment and
// PdfVerticalAlignment, written from their callers (Elteno.Dxp.Application's SyncfusionHelper).
namespace Syncfusion.Pdf.Graphics
{
	/// <summary>Horizontal alignment of text within its bounds.</summary>
	public enum PdfTextAlignment
	{
		Left,
		Center,
		Right,
		Justify
	}

	/// <summary>Vertical alignment of text within its bounds.</summary>
	public enum PdfVerticalAlignment
	{
		Top,
		Middle,
		Bottom
	}

	/// <summary>How text is laid out in its bounds.</summary>
	public class PdfStringFormat
	{
		public PdfStringFormat()
		{
		}

		public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment)
		{
			Alignment = alignment;
			LineAlignment = lineAlignment;
		}

		public PdfTextAlignment Alignment { get; set; }

		public PdfVerticalAlignment LineAlignment { get; set; }
	}
}
