using System;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A bitmap held in a Skia bitmap, 32 bits a pixel in blue, green, red, alpha byte order.
	/// RawFormat is the format it was decoded from, Png for one made in memory.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaBitmap : IBitmapImpl, IImplOwner<SKBitmap>
	{
		private const int JpegQuality = 95;

		private SKBitmap impl;

		public SkiaBitmap(int width, int height, SfPixelFormat pixelFormat)
		{
			var (colorType, alphaType) = pixelFormat.ToSkia();
			impl = new SKBitmap(new SKImageInfo(width, height, colorType, alphaType));
			// New GDI+ bitmaps start fully transparent; Skia leaves the memory as it finds it.
			impl.Erase(SKColors.Transparent);
			RawFormat = SfImageFormat.Png;
		}

		/// <summary>
		/// Draws straight on the caller's memory, which has to outlive this bitmap.
		/// </summary>
		public SkiaBitmap(int width, int height, int stride, SfPixelFormat pixelFormat, nint intPtr)
		{
			var (colorType, alphaType) = pixelFormat.ToSkia();
			impl = new SKBitmap();
			if (!impl.InstallPixels(new SKImageInfo(width, height, colorType, alphaType), intPtr, stride))
			{
				impl.Dispose();
				throw new ArgumentException("Unable to use the given memory as bitmap pixels.");
			}

			RawFormat = SfImageFormat.Png;
		}

		/// <summary>
		/// A copy of another Skia image's pixels.
		/// </summary>
		public SkiaBitmap(SfImage original)
		{
			impl = original.CastToSkia().Copy() ?? throw new ArgumentException("Unable to copy the bitmap.");
			RawFormat = original.RawFormat;
		}

		public SkiaBitmap(SKBitmap bitmap, SfImageFormat rawFormat)
		{
			impl = bitmap;
			RawFormat = rawFormat;
		}

		public int Height => impl.Height;

		public GraphicsBackend ImplBackend => GraphicsBackend.Skia;

		public SfImageFormat RawFormat { get; }

		public Size Size => new Size(impl.Width, impl.Height);

		public int Width => impl.Width;

		SKBitmap IImplOwner<SKBitmap>.Impl => impl;

		/// <summary>
		/// Decodes the stream through the Skia factory, which also tries the fallback decoder;
		/// anything but a bitmap is refused.
		/// </summary>
		public static SkiaBitmap FromStream(Stream stream)
		{
			var image = GraphicsFactory.ExecuteWith(GraphicsBackend.Skia, () => GraphicsFactory.Current.ImageFromStream(stream));
			if (image is SkiaBitmap bitmap)
			{
				return bitmap;
			}

			image?.Dispose();
			throw new ArgumentException("The stream does not hold a bitmap.");
		}

		public IImageImpl Clone()
		{
			return new SkiaBitmap(impl.Copy(), RawFormat);
		}

		public void Dispose()
		{
			impl?.Dispose();
			impl = null;
		}

		public Color GetPixel(int x, int y)
		{
			ValidateInside(x, y);
			return impl.GetPixel(x, y).ToSf();
		}

		public RectangleF GetPixelBounds()
		{
			return new RectangleF(0, 0, impl.Width, impl.Height);
		}

		public SfBitmapData LockBits(SfImageLockMode readOnly, SfPixelFormat format)
		{
			var (colorType, alphaType) = format.ToSkia();
			var data = new SkiaBitmapData(new SKImageInfo(impl.Width, impl.Height, colorType, alphaType), readOnly);
			if (readOnly != SfImageLockMode.WriteOnly)
			{
				using var pixmap = impl.PeekPixels();
				if (!pixmap.ReadPixels(data.Info, data.Scan0, data.Stride))
				{
					data.Release();
					throw new InvalidOperationException("Unable to read the bitmap's pixels.");
				}
			}

			return new SfBitmapData(data);
		}

		/// <summary>
		/// Every pixel of exactly that colour becomes transparent black.
		/// </summary>
		public void MakeTransparent(Color transparentColor)
		{
			var target = transparentColor.ToSkia();
			for (var y = 0; y < impl.Height; y++)
			{
				for (var x = 0; x < impl.Width; x++)
				{
					if (impl.GetPixel(x, y) == target)
					{
						impl.SetPixel(x, y, SKColors.Transparent);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the pixels by the same picture turned a quarter turn to the left, so width and
		/// height swap.
		/// </summary>
		public void RotateCounterClockwise()
		{
			var rotated = new SKBitmap(new SKImageInfo(impl.Height, impl.Width, impl.ColorType, impl.AlphaType));
			using (var canvas = new SKCanvas(rotated))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.Translate(0, impl.Width);
				canvas.RotateDegrees(-90);
				using var paint = new SKPaint { BlendMode = SKBlendMode.Src };
				canvas.DrawBitmap(impl, 0, 0, paint);
			}

			impl.Dispose();
			impl = rotated;
		}

		/// <summary>
		/// Only the formats Skia writes (Png and Jpeg) are accepted; any other throws
		/// UnsupportedImageFormatException.
		/// </summary>
		public void Save(Stream stream, SfImageFormat imageFormat)
		{
			if (!imageFormat.ToSkiaSaveFormat(out var skiaFormat))
			{
				throw new UnsupportedImageFormatException(imageFormat);
			}

			using var image = SKImage.FromBitmap(impl);
			using var data = image.Encode(skiaFormat, skiaFormat == SKEncodedImageFormat.Jpeg ? JpegQuality : 100);
			if (data == null)
			{
				throw new InvalidOperationException($"Unable to encode the bitmap as {imageFormat}.");
			}

			data.SaveTo(stream);
		}

		public void SetPixel(int x, int y, Color color)
		{
			ValidateInside(x, y);
			impl.SetPixel(x, y, color.ToSkia());
		}

		public void UnlockBits(SfBitmapData bitmapData)
		{
			var data = bitmapData.CastToSkia();
			try
			{
				if (data.LockMode != SfImageLockMode.ReadOnly && data.Scan0 != IntPtr.Zero)
				{
					using var source = new SKPixmap(data.Info, data.Scan0, data.Stride);
					if (!source.ReadPixels(impl.Info, impl.GetPixels(), impl.RowBytes))
					{
						throw new InvalidOperationException("Unable to write the bitmap's pixels.");
					}

					impl.NotifyPixelsChanged();
				}
			}
			finally
			{
				data.Release();
			}
		}

		private void ValidateInside(int x, int y)
		{
			if (x < 0 || y < 0 || x >= impl.Width || y >= impl.Height)
			{
				throw new ArgumentOutOfRangeException(x < 0 || x >= impl.Width ? nameof(x) : nameof(y));
			}
		}
	}
}
