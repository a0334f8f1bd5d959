using Elteno.Dxp.Drawing.Skia;
using SkiaSharp;
using Xunit;

namespace Elteno.Dxp.Drawing.Tests
{
	/// <summary>
	/// The vertical metrics the Skia backend lays text out with, read from a font's own tables.
	/// </summary>
	public class FontMetricsTests
	{
		private static int ReadInt16(byte[] data, int offset) => (short)((data[offset] << 8) | data[offset + 1]);

		[Fact]
		public void AFontThatAsksForItsTypoMetricsGetsThem()
		{
			// The system's default font, with the OS/2 flag USE_TYPO_METRICS (fsSelection bit 7) set.
			byte[] font;
			using (SKStreamAsset stream = SKTypeface.Default.OpenStream())
			{
				font = new byte[stream.Length];
				stream.Read(font, font.Length);
			}
			int os2 = -1;
			for (int record = 12; os2 < 0; record += 16)
			{
				if (font[record] == 'O' && font[record + 1] == 'S' && font[record + 2] == '/' && font[record + 3] == '2')
					os2 = (font[record + 8] << 24) | (font[record + 9] << 16) | (font[record + 10] << 8) | font[record + 11];
			}
			font[os2 + 63] |= 0x80;

			using (SKTypeface typeface = SKTypeface.FromData(SKData.CreateCopy(font)))
			{
				Assert.True(FontTableReader.TryReadFontMetrics(typeface, out var metrics));
				Assert.Equal((ReadInt16(font, os2 + 68), -ReadInt16(font, os2 + 70), ReadInt16(font, os2 + 72)), metrics);
			}
		}
	}
}
