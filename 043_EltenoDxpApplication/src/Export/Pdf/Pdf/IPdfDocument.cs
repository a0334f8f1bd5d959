/*
 * PDF document model in which pages are created one at a time from paper size, orientation and
 * margins, and GetPdfPageSize computes a page size from the same inputs. The header and footer are
 * set on the document, while pages have their own setters. Save writes the result to a stream.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Web;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Export;

namespace Elteno.Dxp.Application.Export.Pdf.Pdf
{
	internal interface IPdfDocument
	{
		ReadOnlyCollection<IPdfPage> Pages
		{
			get;
		}

		void Save(Stream stream);
		IPdfPage CreateNewPage(PaperSize paperSize, PageOrientation pageOrientation, Margins margins);
		System.Drawing.Size GetPdfPageSize(PaperSize paperSize, PageOrientation pageOrientation, Margins margins);
		void SetHeader(PdfHeaderFooter header);
		void SetFooter(PdfHeaderFooter footer);
	}
}
