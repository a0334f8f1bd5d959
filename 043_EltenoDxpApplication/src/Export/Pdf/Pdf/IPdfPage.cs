using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Export.Pdf.Pdf
{
	/// <summary>
	/// Single PDF page; PageWidth and PageHeight are in the same coordinates as the draw calls.
	/// </summary>
	internal interface IPdfPage
	{
		int PageHeight
		{
			get;
		}

		int PageWidth
		{
			get;
		}

		/// <summary>
		/// Draws an image at bounds given in page coordinates.
		/// <remarks>The PDF exporter draws the image at the specified bounds regardless of the dpi settings.</remarks>
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="location"></param>
		/// <param name="size"></param>
		void AddBitmap(SfBitmap bitmap, System.Drawing.Point location, System.Drawing.Size size);

		/// <summary>
		/// Places vector graphics at the given location and size in page coordinates.
		/// </summary>
		void AddVectorGraphics(VectorGraphics vectorGraphics, System.Drawing.Point location, System.Drawing.Size size);
		/// <summary>
		/// Text is laid out inside bounds using the given font.
		/// </summary>
		void AddText(string text, SfFont font, System.Drawing.Rectangle bounds);

		void SetHeader(PdfHeaderFooter header);
		void SetFooter(PdfHeaderFooter footer);
	}
}
