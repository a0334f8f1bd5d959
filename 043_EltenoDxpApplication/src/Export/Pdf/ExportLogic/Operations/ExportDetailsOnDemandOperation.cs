using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
	/// <summary>
	/// The export details-on-demand operation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportDetailsOnDemandOperation : ExportVisualOperation
	{
		/// <summary>
		/// Creates a new instance of the <see cref="ExportDetailsOnDemandOperation"/> class.
		/// </summary>
		/// <param name="eltenoPage">The page whose details-on-demand visual should be exported.</param>
		/// <param name="pdfDocument">The pdf document to render to.</param>
		/// <param name="bookmark">The bookmark.</param>
		/// <param name="exportSettings">The pdf export settings.</param>
		/// <param name="visualizationAreaSize">The size of the areas used for visualization</param>
		internal ExportDetailsOnDemandOperation(IEltenoPage eltenoPage, Pdf.IPdfDocument pdfDocument, ExportableBookmark bookmark, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
			: base(eltenoPage.DetailsOnDemandVisual, pdfDocument, bookmark, exportSettings, visualizationAreaSize)
		{
			// Keeps the page that owns the details-on-demand visual, since the visual passed to
			// the base class is the page's DetailsOnDemandVisual rather than the page itself.
			this.OwnerPage = eltenoPage;
		}

		/// <summary>
		/// Gets the visual size.
		/// </summary>
		/// <returns>The visual size.</returns>
		protected override Size GetVisualSize()
		{
			// The visual fills the whole printable area of the PDF page, meaning paper size and
			// orientation minus margins, rather than keeping its on-screen size.
			return this.PdfDocument.GetPdfPageSize(this.PaperSize, this.PageOrientation, this.Margins);
		}
	}
}
