// A stand-in for Syncfusion.Pdf's PdfPageBase and PdfPage, written from their callers
// (Elteno.Dxp.Application's SyncfusionPdfPage): a page whose Graphics draws into the area inside
// the section's margins.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
	/// <summary>A page: its graphics, with the origin at the top left corner inside the margins.</summary>
	public abstract class PdfPageBase
	{
		protected PdfPageBase()
		{
			Graphics = new PdfGraphics();
		}

		/// <summary>Draws on the page; units are points.</summary>
		public PdfGraphics Graphics { get; }
	}

	/// <summary>A page of a section.</summary>
	public class PdfPage : PdfPageBase
	{
		internal PdfPage(PdfSection section)
		{
			Section = section;
		}

		/// <summary>The section the page belongs to.</summary>
		public PdfSection Section { get; }
	}
}
