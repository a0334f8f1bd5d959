using System.Drawing;
using Elteno.Dxp.Application.Export;
using ExportSettings = Elteno.Dxp.Web.Export.ExportSettings;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The export settings: kept as a bundle (each With... goes through it) and deciding the size
	/// of the visualization area on the sheet.
	/// </summary>
	public class ExportSettingsTests
	{
		[Fact]
		public void SettingsSurviveTheBundleAndSizeTheAreaAsOnScreen()
		{
			var settings = new ExportSettings()
				.WithVisualizationAreaSizeUI(new Size(1024, 768))
				.WithProportions(Proportions.AsOnScreen)
				.WithPaperSize(PaperSize.A3);

			var copy = new ExportSettings(settings.ToBundle());
			Assert.Equal(new Size(1024, 768), copy.VisualizationAreaSizeUI);
			Assert.Equal(Proportions.AsOnScreen, copy.Proportions);
			Assert.Equal(PaperSize.A3, copy.Paper);

			// A wider area fills the content width and keeps the on-screen ratio.
			var size = copy.GetVisualizationAreaSize(new Size(700, 900), out float scale);
			Assert.Equal(new Size(700, 525), size);
			Assert.Equal(1024f / 700f, scale, 4);
		}

		[Fact]
		public void ProportionsDecideTheAreaSize()
		{
			var content = new Size(700, 900);

			// A taller area fills the content height instead.
			var tall = new ExportSettings().WithVisualizationAreaSizeUI(new Size(400, 800)).WithProportions(Proportions.AsOnScreen);
			Assert.Equal(new Size(450, 900), tall.GetVisualizationAreaSize(content, out float tallScale));
			Assert.Equal(800f / 900f, tallScale, 4);

			// Fit to sheet takes the whole content area.
			var sheet = new ExportSettings().WithVisualizationAreaSizeUI(new Size(400, 800)).WithProportions(Proportions.FitToSheet);
			Assert.Equal(content, sheet.GetVisualizationAreaSize(content, out _));
		}
	}
}
