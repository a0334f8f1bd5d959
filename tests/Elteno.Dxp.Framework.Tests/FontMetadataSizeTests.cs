using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A font's metadata turned into the font info that visuals store, whose size is in pixels.
	/// </summary>
	public class FontMetadataSizeTests
	{
		[Fact]
		public void APixelSizeStaysTheSameAndAPointSizeBecomesPixels()
		{
			Assert.Equal(16f, new FontMetadata("Arial", 16, FontStyleFlags.Regular, FontUnit.Pixel).ToFontInfo().Size);
			Assert.Equal(16f, new FontMetadata("Arial", 12, FontStyleFlags.Regular, FontUnit.Point).ToFontInfo().Size);
		}

		[Fact]
		public void AFontReadAndWrittenBackKeepsItsSize()
		{
			var stored = new FontInfo("Arial", 11f, bold: false);

			Assert.Equal(11f, stored.ToMetadata().WithStyle(FontStyleFlags.Bold).ToFontInfo().Size);
		}
	}
}
