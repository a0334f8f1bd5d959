using System;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Text;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The PDF export writes its pages through SyncfusionPdfDocument; the HTML, PowerPoint and
	/// PDF export tools hand their files over in an ExportResult.
	/// </summary>
	public class ExportTests
	{
		[Fact]
		public void PdfDocument_WritesAPdfWithPagesOfTheChosenPaper()
		{
			var document = new SyncfusionPdfDocument();
			var margins = new Margins(36);
			IPdfPage portrait = document.CreateNewPage(PaperSize.A4, PageOrientation.Portrait, margins);
			IPdfPage landscape = document.CreateNewPage(PaperSize.Letter, PageOrientation.Landscape, margins);

			// The usable area is the paper less the margins, truncated to whole points.
			Assert.Equal(523, portrait.PageWidth);    // 595.28 - 72
			Assert.Equal(769, portrait.PageHeight);   // 841.89 - 72
			Assert.Equal(720, landscape.PageWidth);   // 792 - 72
			Assert.Equal(540, landscape.PageHeight);  // 612 - 72
			Assert.Equal(2, document.Pages.Count);

			using (var stream = new MemoryStream())
			{
				document.Save(stream);
				string text = Encoding.GetEncoding("iso-8859-1").GetString(stream.ToArray());
				Assert.StartsWith("%PDF-", text);
				Assert.Contains("/Count 2", text);
				Assert.Contains("/MediaBox [0 0 792 612]", text);
				Assert.EndsWith("%%EOF\n", text);
			}
		}

		[Fact]
		public void PdfDocument_PageSizeIsCachedPerPaperAndOrientation_AndUnsupportedPaperIsRefused()
		{
			var document = new SyncfusionPdfDocument();
			var size = document.GetPdfPageSize(PaperSize.A3, PageOrientation.Landscape, new Margins(0));
			Assert.Equal(new System.Drawing.Size(1190, 841), size);

			// The cache key holds only paper and orientation, so other margins give the first size.
			Assert.Equal(size, document.GetPdfPageSize(PaperSize.A3, PageOrientation.Landscape, new Margins(100)));
			Assert.NotEqual(size, document.GetPdfPageSize(PaperSize.A3, PageOrientation.Portrait, new Margins(0)));
			// Measuring adds no page to the document.
			Assert.Empty(document.Pages);

			Assert.Throws<ArgumentOutOfRangeException>(() => document.CreateNewPage(PaperSize.Legal, PageOrientation.Portrait, new Margins(0)));
		}

		[Fact]
		public void ExportResult_SavesItsPartsIntoTheirFolders()
		{
			string folder = Path.Combine(Path.GetTempPath(), "a4-export-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (var result = new ExportResult())
				{
					ExportResultPart html = result.AddPart("index.html", new ContentType("text/html"));
					ExportResultPart css = result.AddPart("index_files/style.css", new ContentType("text/css"));
					using (var writer = new StreamWriter(html.GetStream()))
					{
						writer.Write("<link href=\"" + css.Uri + "\" />");
					}
					using (var writer = new StreamWriter(css.GetStream()))
					{
						writer.Write("body { }");
					}

					// A path can be taken only once; the first part is the main part.
					Assert.Null(result.AddPart("index.html", new ContentType("text/html")));
					Assert.Same(html, result.MainPart);
					Assert.Equal(new[] { "index.html", "index_files/style.css" }, result.Select(p => p.RelativePath));

					result.Save(folder);
				}

				Assert.Equal("<link href=\"index_files/style.css\" />", File.ReadAllText(Path.Combine(folder, "index.html")));
				Assert.Equal("body { }", File.ReadAllText(Path.Combine(folder, "index_files", "style.css")));
			}
			finally
			{
				if (Directory.Exists(folder))
				{
					Directory.Delete(folder, true);
				}
			}
		}
	}
}
