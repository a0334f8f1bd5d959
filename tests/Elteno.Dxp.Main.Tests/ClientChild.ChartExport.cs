using System.IO;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// Exports a page with a chart to a PDF: a page made as the page menu makes it, holding a bar
		/// chart of Sum([Sales]) by Category, exported as the active page with the page's graphics
		/// mode set to Raster as the export dialog sets it (under Mono the default Vector mode's
		/// metafile records nothing: see README).
		/// </summary>
		private static void ExportChartPage(Document document, DataTable table, string folder)
		{
			Job("export chart pdf", () =>
			{
				Page page = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					page = document.Pages.AddNewAutoConfigured();
					page.Title = "Chart";
					BarChart bar = page.Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = table;
					bar.XAxis.Expression = "<[Category]>";
					bar.YAxis.Expression = "Sum([Sales])";
					document.ActivePageReference = page;
				});
				string pdf = Path.Combine(folder, "chart.pdf");
				var settings = new PdfExportSettings2 { PdfFileName = pdf, OpenPdfAfterExport = false };
				settings.GraphicsModes[page.Id] = GraphicsMode.Raster;
#pragma warning disable CS0618 // the export the main window's File > Export > PDF runs
				document.Export(settings);
#pragma warning restore CS0618
				return new FileInfo(pdf).Length + " bytes";
			});
		}
	}
}
