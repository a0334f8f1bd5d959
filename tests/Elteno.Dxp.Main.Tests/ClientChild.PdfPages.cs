using System.IO;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.Pdf.Settings;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// Exports the active page (the table of the text export) to PDF as the export dialog does
		/// when the page's graphics mode is set to Raster: the page is drawn into a bitmap, where the
		/// default Vector mode records it into a metafile.
		/// </summary>
		private static void RunPdfPageJobs(Document document, string folder)
		{
			Job("export pdf raster", () =>
			{
				string pdf = Path.Combine(folder, "raster.pdf");
				var settings = new PdfExportSettings2 { PdfFileName = pdf, OpenPdfAfterExport = false };
				settings.GraphicsModes[document.ActivePageReference.Id] = GraphicsMode.Raster;
#pragma warning disable CS0618 // the export the main window's File > Export > PDF runs
				document.Export(settings);
#pragma warning restore CS0618
				return new FileInfo(pdf).Length + " bytes";
			});
		}
	}
}
