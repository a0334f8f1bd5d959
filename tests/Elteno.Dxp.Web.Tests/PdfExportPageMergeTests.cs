/*
 * Builds small PDF files in memory and feeds them to the export's PdfDocument reader and
 * PdfMerger. The first test uses a page with hex strings holding spaces, null and empty entries,
 * escaped parentheses and stream data, and checks that it loads and merges. The second checks that
 * a source without an /Info entry gets an Info dictionary in the merged file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Web.Export.Tools;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The PDF export reads each rendered sheet as a one-page PDF and merges the pages into one
	/// document (Export/Tools): the page PDF's syntax and a source without an /Info entry.
	/// </summary>
	public class PdfExportPageMergeTests
	{
		/// <summary>A PDF 1.4 file of the given objects (numbered from 1), its xref and trailer.</summary>
		private static MemoryStream Pdf(string trailer, params string[] objects)
		{
			// The text is encoded as ISO-8859-1, one byte per character, so StringBuilder lengths
			// are the byte offsets the xref table needs.
			var text = new StringBuilder("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
			var offsets = new List<int>();
			for (int i = 0; i < objects.Length; i++)
			{
				offsets.Add(text.Length);
				text.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			int xref = text.Length;
			// Entry 0 is the head of the free list; with three objects the subsection header reads
			// "0 4", followed by one ten-digit offset line per object.
			text.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
			foreach (int offset in offsets)
			{
				text.Append(offset.ToString("D10")).Append(" 00000 n \n");
			}
			text.Append("trailer\n").Append(trailer).Append("\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			return new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes(text.ToString()));
		}

		/// <summary>
		/// Copies page 0 of the source into a new merger, writes the result and parses it again, so
		/// the tests check what a reader of the merged file sees.
		/// </summary>
		private static PdfDocument Merge(PdfDocument page)
		{
			var merger = new PdfMerger();
			var merged = new MemoryStream();
			merger.CopyPage(merged, page, 0);
			merger.WritePDf(merged);
			return new PdfDocument(new MemoryStream(merged.ToArray()));
		}

		[Fact]
		public void PageWithEmptyAndNullEntriesEscapesHexSpacesAndStreamDataLoads()
		{
			PdfDocument page = new PdfDocument(Pdf(
				"<< /Size 6 /Root 1 0 R /Info 5 0 R /ID [<0A1B 2C3D> <0A1B2C3D>] >>",
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Resources << >> /Annots null /Contents 4 0 R >>",
				"<< /Length 6 >>\nstream\n  q Q\n\nendstream",
				"<< /Title (Q1 \\(draft\\)) /Subject (C:\\\\) >>"));

			Assert.Equal(1, page.PageCount);
			Assert.Equal(1, Merge(page).PageCount);
		}

		[Fact]
		public void PageWithoutInfoMergesWithAnEmptyInfo()
		{
			PdfDocument page = new PdfDocument(Pdf(
				"<< /Size 4 /Root 1 0 R >>",
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>"));

			PdfDocument merged = Merge(page);

			Assert.Equal(1, merged.PageCount);
			// The merged trailer must refer to an Info object, and that object must be a
			// dictionary.
			Assert.True(merged.Trailer.TryGetValue("Info", out PdfObjectRef info));
			Assert.NotNull(merged.GetObject(info.Id).As<PdfDictionary>());
		}
	}
}
