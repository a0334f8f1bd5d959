// Part of the stand-in for Syncfusion.Pdf: the pixels of an image as the PDF file holds them
// (8-bit RGB and, when the image is not fully opaque, an 8-bit alpha mask), zlib-compressed.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Syncfusion.Pdf.Graphics
{
	internal sealed class PdfImageData
	{
		private PdfImageData(int width, int height, byte[] rgb, byte[] alpha)
		{
			PixelWidth = width;
			PixelHeight = height;
			CompressedRgb = rgb;
			CompressedAlpha = alpha;
		}

		public int PixelWidth { get; }

		public int PixelHeight { get; }

		/// <summary>The RGB samples, zlib-compressed (FlateDecode).</summary>
		public byte[] CompressedRgb { get; }

		/// <summary>The alpha samples, zlib-compressed; null when every pixel is opaque.</summary>
		public byte[] CompressedAlpha { get; }

		public static PdfImageData FromBitmap(Bitmap bitmap)
		{
			int width = bitmap.Width, height = bitmap.Height;
			var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			var row = new byte[width * 4];
			var rgb = new byte[width * height * 3];
			var alpha = new byte[width * height];
			bool opaque = true;
			try
			{
				for (int y = 0; y < height; y++)
				{
					Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
					for (int x = 0; x < width; x++)
					{
						// Format32bppArgb is stored as B, G, R, A.
						int i = y * width + x;
						rgb[i * 3] = row[x * 4 + 2];
						rgb[i * 3 + 1] = row[x * 4 + 1];
						rgb[i * 3 + 2] = row[x * 4];
						alpha[i] = row[x * 4 + 3];
						opaque &= alpha[i] == 255;
					}
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
			return new PdfImageData(width, height, Zlib.Compress(rgb), opaque ? null : Zlib.Compress(alpha));
		}
	}
}
