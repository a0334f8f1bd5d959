/*
 * Converts images, fonts and graphics settings between System.Drawing types and the Sf wrappers,
 * in both directions. When the wanted side is already backed by System.Drawing, the underlying
 * object is wrapped or unwrapped. Otherwise the value is rebuilt: fonts from name, size, style and
 * unit, bitmaps by copying pixels, and other images by encoding to a stream and decoding. The
 * takeOwnership flags decide whether the source is disposed once converted.
 */
#nullable enable

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Drawing.SystemDrawing;

using DrawImageFormats = System.Drawing.Imaging.ImageFormat;

namespace Elteno.Dxp.Drawing
{
	internal static class ConversionExtensions
	{
		/// <summary>
		/// Copies compositing, interpolation, smoothing and text settings. It then rebuilds the
		/// transform from its six elements in the order m11, m12, m21, m22, dx, dy, so the target
		/// gets its own matrix.
		/// </summary>
		public static void ApplyPropertiesFrom(this Graphics to, SfGraphics from)
		{
			to.CompositingQuality = from.CompositingQuality.ToCompositingQuality();
			to.CompositingMode = from.CompositingMode.ToCompositingMode();
			to.InterpolationMode = from.InterpolationMode.ToInterpolationMode();
			to.SmoothingMode = from.SmoothingMode.ToSmoothingMode();
			to.TextRenderingHint = from.TextRenderingHint.ToTextRenderingHint();
			float[] elements = from.Transform.Elements;
			var m = new Matrix(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
			to.Transform = m;
		}

		public static void ApplyPropertiesFrom(this SfGraphics to, Graphics from)
		{
			to.CompositingQuality = from.CompositingQuality.ToSfCompositingQuality();
			to.CompositingMode = from.CompositingMode.ToSfCompositingMode();
			to.InterpolationMode = from.InterpolationMode.ToSfInterpolationMode();
			to.SmoothingMode = from.SmoothingMode.ToSfSmoothingMode();
			to.TextRenderingHint = from.TextRenderingHint.ToSfTextRenderingHint();
			var elements = from.Transform.Elements;
			var m = new SfMatrix(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
			to.Transform = m;
		}

		public static SfFont? ConvertToSfFont(this System.Drawing.Font font)
		{
			GraphicsFactory.ValidateSystemDrawingSupported();

			if (font == null)
			{
				return null;
			}

			// Under the System.Drawing backend the font is wrapped as it is. Under any other
			// backend a new SfFont is looked up by family name, size, style and unit, so that font
			// belongs to the current backend.
			if (GraphicsFactory.IsRunning(GraphicsBackend.SystemDrawing))
			{
				return SfFont.WrapFontImpl(new SystemDrawingFont(font));
			}

			return SfFont.GetFont(SfFontFamily.GetFamily(font.Name), font.Size, font.Style.ToSfFontStyle(),
				font.Unit.ToSfGraphicsUnit());
		}

		public static SfImage? ConvertToSfImage(this System.Drawing.Image? image, bool takeOwnership = false)
		{
			GraphicsFactory.ValidateSystemDrawingSupported();

			if (image == null)
			{
				return null;
			}

			// Under System.Drawing the image is wrapped and takeOwnership passes to the wrapper.
			// The other two paths build a separate image and, when takeOwnership is set, dispose
			// the source in finally, even if the conversion throws.
			if (GraphicsFactory.IsRunning(GraphicsBackend.SystemDrawing))
			{
				return SfImage.WrapImageImpl(SystemDrawingImage.WrapImage(image), takeOwnership);
			}

			if (image is Bitmap bitmap)
			{
				try
				{
					return ConvertToSfBitmap(bitmap);
				}
				finally
				{
					if (takeOwnership)
					{
						bitmap.Dispose();
					}
				}
			}

			// An image that is not a bitmap is encoded to a stream in its own format, or in PNG
			// when that format is not supported. The stream is rewound before decoding.
			var format = SfImageFormat.FromSystemDrawing(image.RawFormat).FallbackToPngIfNotSupported();

			try
			{
				using (var stream = GraphicsFactory.CreateMemoryStream())
				{
					image.Save(stream, new DrawImageFormats(format.Guid));
					stream.Position = 0;
					return SfImage.FromStream(stream);
				}
			}
			finally
			{
				if (takeOwnership)
				{
					image.Dispose();
				}
			}
		}

		/// <summary>
		/// Encodes the image as PNG into a new byte array; null when the image cannot be encoded
		/// (as a metafile may fail to).
		/// </summary>
		public static byte[]? UnsafeGetPngBytes(this SfImage image)
		{
			using (var stream = image.UnsafeGetPngBytesAsStream())
			{
				return stream?.ToArray();
			}
		}

		/// <summary>
		/// Encodes the image as PNG into a new chunked memory stream, rewound to the start; the
		/// caller owns it. Returns null when the image cannot be encoded (as a metafile may fail
		/// to), so no broken data is passed on.
		/// </summary>
		public static Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream? UnsafeGetPngBytesAsStream(this SfImage image)
		{
			var stream = new Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream();
			try
			{
				image.Save(stream, SfImageFormat.Png);
			}
			catch (ExternalException)
			{
				// Only ExternalException, the exception type GDI+ throws, becomes null, and the
				// partial stream is disposed first. Other exceptions propagate.
				stream.Dispose();
				return null;
			}
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Encodes the image in the given format into a new memory stream, rewound to the start.
		/// The caller owns the stream.
		/// </summary>
		public static MemoryStream ToMemoryStream(this SfImage image, SfImageFormat format)
		{
			var stream = new MemoryStream();
			image.Save(stream, format);
			stream.Position = 0;
			return stream;
		}

		public static System.Drawing.Image? ConvertToSystemDrawing(this SfImage? image, bool takeOwnership = false)
		{
			GraphicsFactory.ValidateSystemDrawingSupported();
			if (image == null)
			{
				return null;
			}

			try
			{
				// An image already backed by System.Drawing yields its underlying image. With
				// takeOwnership the wrapper is detached before the finally block disposes the
				// SfImage.
				if (Internals.Get<IImageImpl>(image) is SystemDrawingImage systemDrawingImage)
				{
					var i = Internals.Get<System.Drawing.Image>(systemDrawingImage);
					if (takeOwnership)
					{
						systemDrawingImage.DetachImpl();
					}

					return i;
				}

				// Otherwise the image is encoded, rewound and decoded while System.Drawing is the
				// thread's backend. The result is then converted again with takeOwnership true, so
				// that second call takes the branch above. A failed decode gives null.
				var imageStream = new MemoryStream();
				image.Save(imageStream, image.RawFormat.FallbackToPngIfNotSupported());
				imageStream.Position = 0;

				// Ensure the Image we create is backed by System.Drawing
				return GraphicsFactory.ExecuteWith(GraphicsBackend.SystemDrawing,
					() => SfImage.FromStreamSafe(imageStream)?.ConvertToSystemDrawing(true));
			}
			finally
			{
				if (takeOwnership)
				{
					image.Dispose();
				}
			}
		}

		public static System.Drawing.Font? ConvertToSystemDrawing(this SfFont font)
		{
			GraphicsFactory.ValidateSystemDrawingSupported();
			if (font == null)
			{
				return null;
			}

			// A font backed by System.Drawing is unwrapped. Any other font is recreated by name,
			// size, style and unit with System.Drawing as the thread's backend, then cast.
			if (Internals.Get<IFontImpl>(font) is SystemDrawingFont systemDrawingFont)
			{
				return Internals.Get<System.Drawing.Font>(systemDrawingFont);
			}

			using (GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing))
			{
				return SfFont.GetFont(SfFontFamily.GetFamily(font.Name), font.Size, font.Style, font.Unit).CastToSystemDrawing();
			}
		}

		public static SfGraphicsWrapper CreateCompatibilityGraphics(this SfGraphics graphics, Rectangle bounds) =>
			new(graphics, bounds);

		public static SystemDrawingGraphicsWrapper CreateCompatibilityGraphics(this Graphics graphics,
			Rectangle bounds) => new(graphics, bounds);

		/// <summary>
		/// Copies pixels row by row because the source and destination strides may differ. Each row
		/// moves as 4 * width bytes through one managed buffer; for example, a bitmap 10 pixels
		/// wide copies 40 bytes per row, starting at i * stride on each side. Both sides are locked
		/// as 32bpp ARGB, so GDI+ converts other source formats on read. Both locks are released in
		/// finally.
		/// </summary>
		private static SfBitmap ConvertToSfBitmap(Bitmap bitmap)
		{
			var systemData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
				System.Drawing.Imaging.ImageLockMode.ReadOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			var sfBitmap = new SfBitmap(bitmap.Width, bitmap.Height);
			var sfData = sfBitmap.LockBits(SfImageLockMode.WriteOnly, SfPixelFormat.Format32bppArgb);
			try
			{
				var arraySize = 4 * systemData.Width;
				var buffer = new byte[arraySize];
				for (var i = 0; i < systemData.Height; i++)
				{
					Marshal.Copy(systemData.Scan0 + (i * systemData.Stride), buffer, 0, buffer.Length);
					Marshal.Copy(buffer, 0, sfData.Scan0 + (i * sfData.Stride), buffer.Length);
				}

				return sfBitmap;
			}
			finally
			{
				bitmap.UnlockBits(systemData);
				sfBitmap.UnlockBits(sfData);
			}
		}
	}
}
