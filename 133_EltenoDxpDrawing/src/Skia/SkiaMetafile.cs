using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A metafile for the Skia backend. Skia can't play metafiles, so GDI+ plays it into a bitmap
	/// that Skia then draws; that only works where GDI+ plays metafiles (Windows). The encoded
	/// bytes are kept so Save can write the metafile back as it came.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaMetafile : IMetafileImpl, IImplOwner<Metafile>
	{
		private readonly byte[] data;
		private Metafile impl;

		public SkiaMetafile(byte[] data)
		{
			this.data = data;
			impl = new Metafile(new MemoryStream(data));
			RawFormat = SfImageFormat.FromSystemDrawing(impl.RawFormat);
		}

		public int Height => impl.Height;

		public GraphicsBackend ImplBackend => GraphicsBackend.Skia;

		public SfImageFormat RawFormat { get; }

		public Size Size => impl.Size;

		public int Width => impl.Width;

		Metafile IImplOwner<Metafile>.Impl => impl;

		public IImageImpl Clone() => new SkiaMetafile(data);

		public void Dispose()
		{
			impl?.Dispose();
			impl = null;
		}

		public RectangleF GetPixelBounds()
		{
			var unit = GraphicsUnit.Pixel;
			return impl.GetBounds(ref unit);
		}

		/// <summary>
		/// Plays the whole metafile into a new bitmap of the given size.
		/// </summary>
		public SkiaBitmap Render(int width, int height)
		{
			return new SkiaBitmap(Play(new RectangleF(0, 0, width, height), GetPixelBounds(), width, height), SfImageFormat.Png);
		}

		/// <summary>
		/// Plays the source part of the metafile into the destination of the canvas. The bitmap in
		/// between is made at scale times the destination size, so it is sharp on the device; an
		/// empty destination takes the size of the source.
		/// </summary>
		public void Render(SKCanvas canvas, SKPaint paint, RectangleF srcRect, RectangleF destRect, float scale)
		{
			if (destRect.Width <= 0 || destRect.Height <= 0)
			{
				destRect = new RectangleF(destRect.Location, srcRect.Size);
			}

			var width = Math.Max(1, (int)Math.Ceiling(destRect.Width * scale));
			var height = Math.Max(1, (int)Math.Ceiling(destRect.Height * scale));
			using var bitmap = Play(new RectangleF(0, 0, width, height), srcRect, width, height);
			using var image = SKImage.FromBitmap(bitmap);
			canvas.DrawImage(image, destRect.ToSkia(), new SKSamplingOptions(SKFilterMode.Linear), paint);
		}

		public void RotateCounterClockwise()
		{
			throw new NotSupportedException("Metafiles can't be rotated.");
		}

		/// <summary>
		/// The metafile's own format writes the bytes it was read from; Png and Jpeg write a
		/// picture of it at its own size.
		/// </summary>
		public void Save(Stream stream, SfImageFormat imageFormat)
		{
			if (imageFormat.Equals(RawFormat))
			{
				stream.Write(data, 0, data.Length);
				return;
			}

			using var bitmap = Render(Width, Height);
			bitmap.Save(stream, imageFormat);
		}

		private SKBitmap Play(RectangleF destRect, RectangleF srcRect, int width, int height)
		{
			using var gdiBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (var graphics = Graphics.FromImage(gdiBitmap))
			{
				graphics.Clear(Color.Transparent);
				graphics.DrawImage(impl, destRect, srcRect, GraphicsUnit.Pixel);
			}

			return SkiaExternalImageConverter.ToSkia(gdiBitmap);
		}
	}
}
