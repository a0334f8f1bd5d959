/*
 * Builds a logo twice as tall and four times as wide as the default banner, saves it with a
 * cobranding resource in a temporary folder, and checks that the service's base64 PNG is the
 * default height, keeps the logo's proportions and shows both colour halves.
 */
using System;
using System.IO;
using Elteno.Dxp.Framework.ApplicationModel;
using SkiaSharp;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The logo banner of a cobranding folder, as the OAuth answer page shows it.
	/// </summary>
	public class CobrandingLogoTests
	{
		[Fact]
		public void ALogoTallerThanTheDefaultIsScaledDownWhole()
		{
			int height;
			using (SKBitmap defaultLogo = SKBitmap.Decode(Properties.Resources.LogoBannerImage))
			{
				height = defaultLogo.Height;
			}

			// Twice as tall and four times as wide as the default: red on the left, blue on the right.
			string folder = Path.Combine(Path.GetTempPath(), "CobrandingLogoTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var logo = new SKBitmap(4 * height, 2 * height))
				using (var canvas = new SKCanvas(logo))
				using (var red = new SKPaint { Color = SKColors.Red })
				using (var blue = new SKPaint { Color = SKColors.Blue })
				{
					// The red half fills the left 2h by 2h square of the 4h-wide logo; the blue
					// half starts at x = 2h.
					canvas.DrawRect(0, 0, 2 * height, 2 * height, red);
					canvas.DrawRect(2 * height, 0, 2 * height, 2 * height, blue);
					canvas.Flush();
					using (SKData png = logo.Encode(SKEncodedImageFormat.Png, 100))
					{
						File.WriteAllBytes(Path.Combine(folder, "logo.png"), png.ToArray());
					}
				}
				File.WriteAllText(Path.Combine(folder, CobrandingService.ResourceName), "<cobranding><logoBanner>logo.png</logoBanner></cobranding>");

				// The result is a base64 string of PNG bytes, decoded below.
				string shown = new CobrandingService(Path.Combine(folder, CobrandingService.ResourceName)).CustomizedLogoBannerImageAsPngOrNull;

				using (SKBitmap banner = SKBitmap.Decode(Convert.FromBase64String(shown)))
				{
					Assert.Equal(height, banner.Height);
					Assert.Equal(2 * height, banner.Width);
					// For a default height of 50: the 200 by 100 logo halves to 100 by 50, so (25,
					// 25) lies in red and (75, 25) lies in blue.
					Assert.Equal(SKColors.Red, banner.GetPixel(height / 2, height / 2));
					Assert.Equal(SKColors.Blue, banner.GetPixel(3 * height / 2, height / 2));
				}
			}
			finally
			{
				// A recursive delete also removes the logo and resource files.
				Directory.Delete(folder, true);
			}
		}
	}
}
