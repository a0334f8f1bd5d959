/*
 * Builds an ExportResult holding an HTML part and a stylesheet part under a subfolder, and writes
 * each part through its stream. It checks that a path cannot be added twice, that the first part
 * added is the main part, and that parts keep the order they were added in. It then saves to a
 * fresh temporary folder and reads both files back from their relative paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mime;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Tools;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The HTML, PowerPoint and PDF export tools hand their files over in an ExportResult.
	/// </summary>
	public class ExportTests
	{
		[Fact]
		public void ExportResult_SavesItsPartsIntoTheirFolders()
		{
			// The GUID makes the folder unique to this run, and the finally block deletes it
			// whether or not the asserts pass.
			string folder = Path.Combine(Path.GetTempPath(), "a4-export-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (var result = new ExportResult())
				{
					ExportResultPart html = result.AddPart("index.html", new ContentType("text/html"));
					ExportResultPart css = result.AddPart("index_files/style.css", new ContentType("text/css"));
					using (var writer = new StreamWriter(html.GetStream()))
					{
						// The page links the stylesheet through css.Uri, and the saved file must
						// read index_files/style.css, so the part's Uri is its relative path.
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
