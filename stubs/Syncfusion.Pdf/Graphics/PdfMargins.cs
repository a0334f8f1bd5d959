// A stand-in for Syncfusion.Pdf.Graphics' PdfMargins, written from its callers
// (Elteno.Dxp.Application's SyncfusionPdfDocument and SyncfusionPdfPage): page margins in points.
namespace Syncfusion.Pdf.Graphics
{
	/// <summary>Page margins in points.</summary>
	public class PdfMargins
	{
		public float Left { get; set; }

		public float Top { get; set; }

		public float Right { get; set; }

		public float Bottom { get; set; }
	}
}
