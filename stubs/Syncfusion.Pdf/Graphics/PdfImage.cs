// A stand-in for Syncfusion.Pdf.Graphics' PdfImage, PdfBitmap and PdfMetafile, written from their
// callers (Elteno.Dxp.Application's SyncfusionPdfPage and SyncfusionHelper). Images are decoded with
// System.Drawing and written into the PDF as compressed RGB pixels (with an alpha mask where
// needed). A metafile is not turned into PDF vector drawing: it is played onto a bitmap at twice its
// pixel size and placed as an image. Under Mono that image is blank, as libgdiplus records nothing
// into a metafile (README tells how this was checked).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>An image that can be drawn on a page.</summary>
	public abstract class PdfImage : IDisposable
	{
		internal PdfImageData Data { get; private protected set; }

		/// <summary>The width in pixels.</summary>
		public int Width => Data.PixelWidth;

		/// <summary>The height in pixels.</summary>
		public int Height => Data.PixelHeight;

		/// <summary>The size at which the image is drawn when no size is given, in points.</summary>
		public SizeF PhysicalDimension { get; private protected set; }

		/// <summary>Reads an image (PNG, JPEG, BMP, GIF, ...) from the stream.</summary>
		public static PdfImage FromStream(Stream stream) => new PdfBitmap(stream);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>A raster image.</summary>
	public class PdfBitmap : PdfImage
	{
		public PdfBitmap(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			using (var bitmap = new Bitmap(stream))
			{
				Data = PdfImageData.FromBitmap(bitmap);
				var dpiX = bitmap.HorizontalResolution > 0 ? bitmap.HorizontalResolution : 96f;
				var dpiY = bitmap.VerticalResolution > 0 ? bitmap.VerticalResolution : 96f;
				PhysicalDimension = new SizeF(bitmap.Width * 72f / dpiX, bitmap.Height * 72f / dpiY);
			}
		}
	}

	/// <summary>A metafile; its natural size is its pixel size at 96 pixels an inch.</summary>
	public class PdfMetafile : PdfImage
	{
		private const int Oversampling = 2;

		public PdfMetafile(Metafile metafile)
		{
			if (metafile == null) throw new ArgumentNullException(nameof(metafile));
			int width = Math.Max(1, metafile.Width);
			int height = Math.Max(1, metafile.Height);
			using (var bitmap = new Bitmap(width * Oversampling, height * Oversampling, PixelFormat.Format32bppArgb))
			{
				using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.Transparent);
					graphics.DrawImage(metafile, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				}
				Data = PdfImageData.FromBitmap(bitmap);
			}
			PhysicalDimension = new SizeF(width * 0.75f, height * 0.75f);
		}
	}
}
