/*
 * Opens the chart.pptx written by the "export pptx" job and checks that it has exactly one slide.
 * That slide must hold a title placeholder reading Chart and exactly one embedded picture that is
 * not blank.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		[Fact]
		public void PptxExport_OfABarChartPage_HoldsOneSlideWithThePageTitleAndAPictureOfTheChart()
		{
			Assert.EndsWith(" bytes", run.Result("export pptx"));
			using (var pptx = PresentationDocument.Open(Path.Combine(run.Folder, "chart.pptx"), false))
			{
				SlidePart slide = pptx.PresentationPart.SlideParts.Single();
				P.Shape title = slide.Slide.Descendants<P.Shape>().Single(s => s.Descendants<P.PlaceholderShape>().Any(p => p.Type == P.PlaceholderValues.Title));
				Assert.Equal("Chart", title.TextBody.InnerText);
				A.Blip blip = slide.Slide.Descendants<A.Blip>().Single();
				// The picture's bytes are found by following the blip's relationship id to the
				// slide's image part.
				using (var image = new Bitmap(slide.GetPartById(blip.Embed).GetStream()))
				{
					// Not blank: more than a hundredth of the pixels differ from the background,
					// the commonest colour (a blank render may still hold a few marker pixels).
					var pixels = Enumerable.Range(0, image.Width * image.Height).Select(i => image.GetPixel(i % image.Width, i / image.Width).ToArgb()).ToList();
					// Index i maps to column i % width and row i / width; the most frequent colour
					// is taken as background, so a 100 by 100 picture needs over 100 differing
					// pixels.
					int background = pixels.GroupBy(p => p).OrderByDescending(g => g.Count()).First().Key;
					Assert.True(pixels.Count(p => p != background) > pixels.Count / 100, "the chart's picture is blank");
				}
			}
		}
	}
}
