using System.Drawing;
using System.IO;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// The bar chart exported to a PNG of a given size, as File > Export > Image's
		/// ExportPlotImageTool renders it behind its licence check (the browser stand-in plays the
		/// web client's page and draws nothing, so the image is blank).
		/// </summary>
		private static void ExportImage(BarChart bar, string folder)
		{
			Job("export png", () =>
			{
				RenderResult image = bar.Visual.RenderSync(new RenderResultSettings(new Size(320, 200)) { Resolution = ImageResolution.Normal }, new VisualRenderSettings());
				if (!image.IsValid)
					return "error: " + image.Error;
				string png = Path.Combine(folder, "bars.png");
				using (Stream stream = File.Create(png))
					image.WriteTo(stream);
				return new FileInfo(png).Length + " bytes";
			});
		}
	}
}
