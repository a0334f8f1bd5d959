/*
 * Exercises the Sf drawing types end to end on the Skia backend. Shapes, transforms and clips are
 * drawn on small bitmaps and checked by reading single pixels. A bitmap is saved as PNG and
 * decoded again, and a gradient's midpoint is compared with and without gamma correction. Locked
 * bits are read and written as raw memory, and text is drawn and measured. Pixel positions sit
 * well inside or well outside each shape, so antialiasing at the edges cannot change the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Xunit;

namespace Elteno.Dxp.Drawing.Tests
{
	/// <summary>
	/// The drawing layer as the program uses it: bitmaps and graphics made through the factory of
	/// the running backend (Skia on Linux), drawn on, read back pixel by pixel.
	/// </summary>
	public class DrawingTests
	{
		private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);
		private static readonly Color White = Color.FromArgb(255, 255, 255, 255);
		private static readonly Color Blue = Color.FromArgb(255, 0, 0, 255);

		[Fact]
		public void FilledAndStrokedShapesLandOnTheirPixels()
		{
			// The other tests draw on the default backend; the last test asserts that Skia is the
			// backend again after a switch.
			Assert.Equal(GraphicsBackend.Skia, GraphicsFactory.CurrentBackend);

			using var bitmap = new SfBitmap(40, 40);
			using (var graphics = SfGraphics.FromImage(bitmap))
			using (var brush = new SfSolidBrush(Red))
			using (var pen = new SfPen(Blue, 3))
			{
				graphics.Clear(White);
				// The square covers x and y from 5 to 14, so (5,5) and (10,10) are red and (16,10)
				// lies outside it.
				graphics.FillRectangle(brush, 5, 5, 10, 10);
				// A 3 pixel pen centred on y = 30 covers about 28.5 to 31.5, so (20,30) is blue
				// and y = 35 stays white.
				graphics.DrawLine(pen, 0, 30, 39, 30);
			}

			Assert.Equal(Red, bitmap.GetPixel(10, 10));
			Assert.Equal(Red, bitmap.GetPixel(5, 5));
			Assert.Equal(White, bitmap.GetPixel(16, 10));
			Assert.Equal(White, bitmap.GetPixel(2, 2));
			Assert.Equal(Blue, bitmap.GetPixel(20, 30));
			Assert.Equal(White, bitmap.GetPixel(20, 35));
		}

		[Fact]
		public void TransformAndClipMoveAndBoundTheFill()
		{
			using var bitmap = new SfBitmap(40, 40);
			using (var graphics = SfGraphics.FromImage(bitmap))
			using (var brush = new SfSolidBrush(Red))
			{
				graphics.Clear(White);
				// The translation moves the 10 by 10 square to x 20 to 29, so (25,5) is red and
				// (5,5) stays white.
				graphics.TranslateTransform(20, 0);
				graphics.FillRectangle(brush, 0, 0, 10, 10);

				graphics.ResetTransform();
				// Save is called before SetClip, so Restore drops the clip again. The 40 by 20
				// fill is cut down to x 0 to 9 and y 20 to 29, which leaves (20,25) and (5,35)
				// white.
				var state = graphics.Save();
				graphics.SetClip(new RectangleF(0, 20, 10, 10));
				graphics.FillRectangle(brush, 0, 20, 40, 20);
				graphics.Restore(state);
			}

			Assert.Equal(White, bitmap.GetPixel(5, 5));
			Assert.Equal(Red, bitmap.GetPixel(25, 5));
			Assert.Equal(Red, bitmap.GetPixel(5, 25));
			Assert.Equal(White, bitmap.GetPixel(20, 25));
			Assert.Equal(White, bitmap.GetPixel(5, 35));
		}

		[Fact]
		public void PngRoundTripKeepsPixelsAndUnwritableFormatsAreRefused()
		{
			using var bitmap = new SfBitmap(8, 6);
			bitmap.SetPixel(1, 2, Red);
			bitmap.SetPixel(7, 5, Blue);

			using var stream = new MemoryStream();
			bitmap.Save(stream, SfImageFormat.Png);
			stream.Position = 0;

			// The guess must leave the stream at position 0, as the next assertion checks, so that
			// FromStream decodes from the start.
			Assert.True(SfImageFormat.TryGuessFromStream(stream, out var guessed));
			Assert.Equal(SfImageFormat.Png, guessed);
			Assert.Equal(0, stream.Position);

			using (var copy = (SfBitmap)SfImage.FromStream(stream))
			{
				Assert.Equal(new Size(8, 6), copy.Size);
				Assert.Equal(SfImageFormat.Png, copy.RawFormat);
				Assert.Equal(Red, copy.GetPixel(1, 2));
				Assert.Equal(Blue, copy.GetPixel(7, 5));
				// Pixels that were never set stay fully transparent through the PNG round trip.
				Assert.Equal(0, copy.GetPixel(0, 0).A);
			}

			using (var fromBase64 = (SfBitmap)SfImage.FromStream(new MemoryStream(Convert.FromBase64String(bitmap.ToPngBase64String()))))
			{
				Assert.Equal(Red, fromBase64.GetPixel(1, 2));
			}

			// Bmp cannot be written, so Save throws an exception that names the format.
			// FromStreamSafe returns null for four bytes that form no image, instead of throwing.
			var error = Assert.Throws<UnsupportedImageFormatException>(() => bitmap.Save(new MemoryStream(), SfImageFormat.Bmp));
			Assert.Equal(SfImageFormat.Bmp, error.ImageFormat);
			Assert.Contains("Bmp", error.LocalizedMessage);
			Assert.Null(SfImage.FromStreamSafe(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
		}

		[Fact]
		public void LinearGradientRunsBetweenItsColorsAndGammaCorrectionBrightensTheMiddle()
		{
			// Fills a strip 101 pixels wide with a black-to-white gradient running from x 0 to x
			// 100, checks that both ends are near black and near white, and returns the pixel at x
			// 50.
			Color Middle(bool gammaCorrection)
			{
				using var bitmap = new SfBitmap(101, 4);
				using (var graphics = SfGraphics.FromImage(bitmap))
				using (var brush = new SfLinearGradientBrush(new PointF(0, 0), new PointF(100, 0), Color.Black, White) { GammaCorrection = gammaCorrection })
				{
					Assert.Equal(gammaCorrection, brush.GammaCorrection);
					graphics.FillRectangle(brush, 0, 0, 101, 4);
				}

				Assert.True(bitmap.GetPixel(1, 2).R < 32);
				Assert.True(bitmap.GetPixel(99, 2).R > 240);
				return bitmap.GetPixel(50, 2);
			}

			var plain = Middle(false);
			var corrected = Middle(true);
			// Without correction the colour values are mixed directly, so the middle lands near
			// 128 of 255.
			Assert.InRange(plain.R, 112, 144);
			// Half way in linear light is 0.5^(1/2.2) of full brightness, about 186 of 255.
			Assert.InRange(corrected.R, 175, 197);
		}

		[Fact]
		public void LockedBitsReadAndWriteThePixels()
		{
			using var bitmap = new SfBitmap(4, 3);
			bitmap.SetPixel(2, 1, Red);

			var data = bitmap.LockBits(SfImageLockMode.ReadWrite, SfPixelFormat.Format32bppArgb);
			// Stride is the byte length of one row, at least 16 for four 4-byte pixels. Scan0 plus
			// Stride is the start of row 1, where pixel 2 begins at byte 8.
			var row = new byte[data.Stride];
			Marshal.Copy(data.Scan0 + data.Stride, row, 0, row.Length);
			// Blue, green, red, alpha in memory.
			Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { row[8], row[9], row[10], row[11] });

			// Writes 255, 0, 0, 255 over pixel (0,0), which in blue-green-red-alpha order is
			// opaque blue. GetPixel reads it back after UnlockBits.
			Marshal.Copy(new byte[] { 255, 0, 0, 255 }, 0, data.Scan0, 4);
			bitmap.UnlockBits(data);

			Assert.Equal(Blue, bitmap.GetPixel(0, 0));
			Assert.Equal(Red, bitmap.GetPixel(2, 1));
		}

		[Fact]
		public void TextIsDrawnAndMeasuredAndWrapsAtTheWidth()
		{
			var font = SfFont.GetFont(SfFontFamily.GetFamily("DejaVu Sans"), 12);

			using var bitmap = new SfBitmap(120, 40);
			using (var graphics = SfGraphics.FromImage(bitmap))
			{
				graphics.Clear(White);
				graphics.DrawString("Hello", font, SfBrushes.Black, new RectangleF(0, 0, 120, 40));

				// Counts pixels whose red is below 128. A count between 10 and 2000 of the 4800
				// pixels shows that some text was drawn without filling the bitmap.
				var dark = 0;
				for (var y = 0; y < 40; y++)
				for (var x = 0; x < 120; x++)
					if (bitmap.GetPixel(x, y).R < 128)
						dark++;
				Assert.InRange(dark, 10, 2000);
				Assert.Equal(White, bitmap.GetPixel(110, 35));

				var shortSize = graphics.MeasureString("Hi", font);
				var longSize = graphics.MeasureString("Hi there, a longer line", font);
				Assert.True(longSize.Width > shortSize.Width * 3);

				// At a width of 60 the text must break into more than one line, and all 27 of its
				// characters must fit in the 1000 high area.
				graphics.MeasureString("one two three four five six", font, new SizeF(60, 1000), null, out var characters, out var lines);
				Assert.True(lines > 1);
				Assert.Equal("one two three four five six".Length, characters);
			}
		}

		[Fact]
		public void SystemDrawingBackendIsUsedOnlyWhereSystemDrawingRuns()
		{
			// Windows, or Mono (libgdiplus) on any platform; elsewhere it is refused and Skia stays.
			bool runs = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) || Type.GetType("Mono.Runtime") != null;
			Assert.Equal(runs, GraphicsFactory.IsBackendSupported(GraphicsBackend.SystemDrawing));
			if (runs)
			{
				// Disposing the returned scope restores the previous backend; the final assertion
				// checks this after both branches.
				using (GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing))
					Assert.Equal(GraphicsBackend.SystemDrawing, GraphicsFactory.CurrentBackend);
			}
			else
			{
				Assert.Throws<InvalidOperationException>(() => GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing));
			}
			Assert.Equal(GraphicsBackend.Skia, GraphicsFactory.CurrentBackend);
		}
	}
}
