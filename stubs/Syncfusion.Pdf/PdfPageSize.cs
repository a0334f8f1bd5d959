// A stand-in for Syncfusion.Pdf's PdfPageSize, written from its callers (Elteno.Dxp.Application's
// SyncfusionPdfDocument): the standard paper sizes in points (1/72 inch), portrait, as the
// callers' PaperSize documents them (A4 is 595.28 by 841.89 points).
using System.Drawing;

namespace Syncfusion.Pdf
{
	/// <summary>Standard paper sizes in points.</summary>
	public static class PdfPageSize
	{
		public static readonly SizeF A0 = new SizeF(2383.94f, 3370.39f);
		public static readonly SizeF A1 = new SizeF(1683.78f, 2381.10f);
		public static readonly SizeF A2 = new SizeF(1190.55f, 1683.78f);
		public static readonly SizeF A3 = new SizeF(841.89f, 1190.55f);
		public static readonly SizeF A4 = new SizeF(595.28f, 841.89f);
		public static readonly SizeF A5 = new SizeF(419.53f, 595.28f);
		public static readonly SizeF Letter = new SizeF(612, 792);
	}
}
