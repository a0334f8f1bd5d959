// A stand-in for Syncfusion.Pdf's PdfPageTemplateElement, written from its callers
// (Elteno.Dxp.Application's SyncfusionHelper): a header or footer drawn on every page of a section.
using System.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
	/// <summary>A header or footer: what its Graphics records is drawn again on each page.</summary>
	public class PdfPageTemplateElement
	{
		public PdfPageTemplateElement(RectangleF bounds)
		{
			Bounds = bounds;
			Graphics = new PdfGraphics();
		}

		/// <summary>The size of the template in points (the location is decided by the page).</summary>
		public RectangleF Bounds { get; }

		public float Height => Bounds.Height;

		public float Width => Bounds.Width;

		/// <summary>Draws on the template; the origin is the template's top left corner.</summary>
		public PdfGraphics Graphics { get; }
	}
}
