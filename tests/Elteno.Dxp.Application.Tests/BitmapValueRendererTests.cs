using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The image renderer's scaling of a picture blob into a cell.
	/// </summary>
	public class BitmapValueRendererTests
	{
		/// <summary>
		/// The gamma-correct scaling of a small red picture gives a bitmap that still holds red
		/// pixels after the garbage collector has run and the memory has been used again.
		/// </summary>
		[Fact]
		public void GammaCorrectScaling_KeepsItsPixelsAfterACollection()
		{
			var drawing = Assembly.Load("Elteno.Dxp.Drawing");
			Type bitmapType = drawing.GetType("Elteno.Dxp.Drawing.SfBitmap", true);
			var png = new MemoryStream();
			using (var picture = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
			{
				using (var graphics = Graphics.FromImage(picture))
				{
					graphics.Clear(Color.Red);
				}
				picture.Save(png, ImageFormat.Png);
			}
			png.Position = 0;
			var source = (IDisposable)Activator.CreateInstance(bitmapType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { png }, null);
			MethodInfo scale = typeof(BitmapValueRenderer).GetMethod("ScaleImageGammaCorrect", BindingFlags.NonPublic | BindingFlags.Static);

			using (source)
			using (var scaled = (IDisposable)scale.Invoke(null, new object[] { source, 2, 2 }))
			{
				// Collections move or free what is no longer pinned; the small arrays after them
				// take the memory that was freed.
				for (int round = 0; round < 3; round++)
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
					var filler = new byte[400000][];
					for (int i = 0; i < filler.Length; i++)
					{
						filler[i] = new byte[16];
					}
				}

				var pixel = (Color)bitmapType.GetMethod("GetPixel").Invoke(scaled, new object[] { 1, 1 });
				Assert.Equal(Color.Red.ToArgb(), pixel.ToArgb());
			}
		}
	}
}
