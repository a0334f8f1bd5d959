/*
 * Adapts the drawing abstraction to SkiaSharp by creating every Skia-backed object the rest of the
 * library asks for: bitmaps, brushes, pens, paths, regions, matrices, string formats and font
 * families. The constructor preloads the native HarfBuzz library before anything else runs. The
 * shared font cache and the brush and pen sets are created once per factory and handed out as they
 * are. Images from streams go first through a Skia codec, then through an external converter as a
 * fallback, and unreadable input ends in an exception rather than a null result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using log4net;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	[DoNotUseOutsideAssembly]
	internal class SkiaGraphicsFactory : IGraphicsFactory
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SkiaGraphicsFactory));
		/// <summary>
		/// Created once in the constructor and returned by the properties below, so every caller of
		/// one factory gets the same brush and pen sets.
		/// </summary>
		private readonly BrushesImpl brushes;
		private readonly SkiaFontCache fontCache;
		private readonly PensImpl pens;

		static class NativeMethods
		{
			[DllImport("Kernel32.dll")]
			static extern IntPtr LoadLibrary(string path);

			/// <summary>
			/// Loads the library only when it exists under "x64" relative to the current directory;
			/// otherwise nothing happens and no error is raised.
			/// </summary>
			public static void LoadHarfBuzz()
			{
				if (!File.Exists(Path.Combine("x64", "libHarfBuzzSharp.dll")))
					return;

				LoadLibrary("x64/libHarfBuzzSharp.dll");
			}
		}

		public SkiaGraphicsFactory()
		{
			// Runs first so the native HarfBuzz library is already in the process before any Skia
			// text object is created.
			NativeMethods.LoadHarfBuzz();

			// The font cache is the process-wide singleton, so all factories share one set of
			// loaded fonts.
			fontCache = SkiaFontCache.Instance;
			brushes = new SkiaBrushes();
			pens = new SkiaPens();
		}

		public GraphicsBackend Backend => GraphicsBackend.Skia;

		public IBrushesImpl Brushes => brushes;

		public IStringFormatImpl StringFormatGenericDefault { get; } = SkiaStringFormat.GenericDefault;

		public IFontCache FontCache => fontCache;

		public IPensImpl Pens => pens;

		/// <summary>
		/// Only JPEG and PNG are reported; the sequence is produced lazily on each enumeration.
		/// </summary>
		public IEnumerable<SfImageFormat> SupportedSaveFormats
		{
			get
			{
				yield return SfImageFormat.Jpeg;
				yield return SfImageFormat.Png;
			}
		}

		public IBitmapImpl CreateBitmap(int width, int height, SfPixelFormat pixelFormat)
		{
			return new SkiaBitmap(width, height, pixelFormat);
		}

		public IBitmapImpl CreateBitmap(int width, int height, int stride, SfPixelFormat pixelFormat, IntPtr intPtr)
		{
			return new SkiaBitmap(width, height, stride, pixelFormat, intPtr);
		}

		public IBitmapImpl CreateBitmap(Stream stream)
		{
			return SkiaBitmap.FromStream(stream);
		}

		public IBitmapImpl CreateBitmap(SfImage original)
		{
			switch (original)
			{
				// A metafile is rendered to a new bitmap at its own width and height; only Windows
				// is accepted.
				case SfMetafile metafile:
					if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
						throw new InvalidOperationException("Metafiles is only supported on windows");
					var skiaMetafile = Internals.Get<IMetafileImpl>(metafile) as SkiaMetafile;
					return skiaMetafile.Render(skiaMetafile.Width, skiaMetafile.Height);
				default:
					return new SkiaBitmap(original);
			}
		}

		public IColorMatrixImpl CreateColorMatrix(float[][] matrix)
		{
			return new SkiaColorMatrix(matrix);
		}

		public IFontFamilyImpl CreateFontFamily(SfFontFamily.Generic genericFont)
		{
			// On Windows the generic family is resolved by name through System.Drawing, so the
			// platform's own serif or sans-serif font is used.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return Internals.Get<IFontFamilyImpl>(SfFontFamily.GetFamily(GetWindowsFont(genericFont)));

			switch (genericFont)
			{
				case SfFontFamily.Generic.Serif:
					return Internals.Get<IFontFamilyImpl>(FontGlobals.TimesNewRoman);

				case SfFontFamily.Generic.SansSerif:
					return Internals.Get<IFontFamilyImpl>(FontGlobals.Arial);

				// Any generic family other than Serif or SansSerif, such as Monospace, is rejected
				// off Windows.
				default:
					throw new ArgumentOutOfRangeException(nameof(genericFont), genericFont, null);
			}
		}

		static string GetWindowsFont(SfFontFamily.Generic genericFont)
		{
			// Every value other than Serif, Monospace included, maps to the sans-serif family.
			return (genericFont == SfFontFamily.Generic.Serif ? FontFamily.GenericSerif : FontFamily.GenericSansSerif).Name;
		}

		public IGraphicsImpl CreateGraphics(SfImage image)
		{
			return new SkiaGraphics(image.CastToSkia());
		}

		public IImageAttributesImpl CreateImageAttributes()
		{
			return new SkiaImageAttributes();
		}

        public ILinearGradientBrushImpl CreateLinearGradientBrush(PointF point1, PointF point2, Color color1, Color color2)
        {
            return CreateLinearGradientBrush(point1.ToSkia(), point2.ToSkia(), color1, color2);
		}

		public IBrushImpl CreateLinearGradientBrush(Rectangle rect, Color color1, Color color2, SfLinearGradientMode linearGradientMode)
		{
			// The integer rectangle is widened to floats so both overloads share one mapping to
			// end points.
			return CreateLinearGradientBrush(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), color1, color2, linearGradientMode);
		}

		public IBrushImpl CreateLinearGradientBrush(RectangleF rect, Color color1, Color color2, SfLinearGradientMode linearGradientMode)
		{
			// Each mode picks two end points on the rectangle; e.g. Horizontal with rect (10, 20,
			// 100, 50) gives (10, 20) to (110, 20).
			SKPoint point1, point2;
			(point1, point2) = linearGradientMode switch
			{
				SfLinearGradientMode.ForwardDiagonal => (new SKPoint(rect.Left, rect.Top), new SKPoint(rect.Right, rect.Bottom)),
				SfLinearGradientMode.BackwardDiagonal => (new SKPoint(rect.Right, rect.Top), new SKPoint(rect.Left, rect.Bottom)),
				SfLinearGradientMode.Horizontal => (new SKPoint(rect.Left, rect.Top), new SKPoint(rect.Right, rect.Top)),
				SfLinearGradientMode.Vertical => (new SKPoint(rect.Right, rect.Top), new SKPoint(rect.Right, rect.Bottom)),
				_ => throw new NotImplementedException()
			};

			return CreateLinearGradientBrush(point1, point2, color1, color2);
		}

        private static ILinearGradientBrushImpl CreateLinearGradientBrush(SKPoint point1, SKPoint point2, Color color1, Color color2)
        {
            return SkiaLinearGradientBrush.Create(point1, point2, color1, color2);
        }

		public IMatrixImpl CreateMatrix()
		{
			return new SkiaMatrix();
		}

		public IMatrixImpl CreateMatrix(float m11, float m12, float m21, float m22, float dx, float dy)
		{
			return new SkiaMatrix(m11, m12, m21, m22, dx, dy);
		}

		public IMetafileImpl CreateMetafile(string filename)
		{
			throw new NotImplementedException();
		}

		public IMetafileImpl CreateMetafile(string filename, IntPtr referenceHdc, Rectangle frameRect, SfEmfType type, string description)
		{
			throw new NotImplementedException();
		}

		public IMetafileImpl CreateMetafile(Stream stream, IntPtr referenceHdc, Rectangle frameRect, SfEmfType type, string description)
		{
			throw new NotImplementedException();
		}

		public IGraphicsPathImpl CreatePath()
		{
			return new SkiaGraphicsPath(new SKPath());
		}

		public IPenImpl CreatePen(Color color, float width)
		{
			// Pens are stroke-only paints whose stroke width is the requested width.
			return new SkiaPen(new SKPaint { Color = color.ToSkia(), StrokeWidth = width, Style = SKPaintStyle.Stroke });
		}

		public IRegionImpl CreateRegion(Rectangle rectangle)
		{
			return new SkiaRegion(rectangle.ToSkia());
		}

		public IRegionImpl CreateRegion(SfGraphicsPath path)
		{
			return new SkiaRegion(new SKPath(path.CastToSkia()));
		}

		public IRegionImpl CreateRegion(RectangleF rectangle)
		{
			// Location is rounded up and size to nearest; e.g. (1.2, 3.7, 4.4, 2.6) gives the
			// integer rectangle (2, 4, 4, 3).
			return new SkiaRegion(new Rectangle(Point.Ceiling(rectangle.Location), Size.Round(rectangle.Size)).ToSkia());
		}

		public ISolidBrushImpl CreateSolidBrush(Color color)
		{
			return new SkiaSolidBrush(new SKPaint { Color = color.ToSkia(), Style = SKPaintStyle.Fill });
		}

		public IStringFormatImpl CreateStringFormat()
		{
			return new SkiaStringFormat();
		}

		public IStringFormatImpl CreateStringFormat(SfStringFormat format)
		{
			// Only the flags, alignment, line alignment and trimming are copied from the given
			// format.
			var result = CreateStringFormat(format.FormatFlags);

			result.Alignment = format.Alignment;
			result.LineAlignment = format.LineAlignment;
			result.Trimming = format.Trimming;

			return result;
		}

		public IStringFormatImpl CreateStringFormat(SfStringFormatFlags formatFlags)
		{
			var result = CreateStringFormat();
			result.FormatFlags = formatFlags;

			return result;
		}

		public SfFontFamily GetFamily(string name)
		{
			// A missing family is turned into an exception, so callers never get null.
			var result = FontCache.GetFamily(name);

			if (result == null)
				throw new ArgumentException("Cannot find font family: " + name);

			return result;
		}

		public IImageImpl ImageFromStream(Stream stream)
		{
			// Rewinds and decodes from the start of the stream, whatever its current position.
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			using (var disposable = new Disposable())
			{
				if (!stream.CanSeek)
					stream = new SeekableStream(stream, false).DisposeUsing(disposable);

				stream.Seek(0, SeekOrigin.Begin);

				// The managed stream is told not to dispose the caller's stream, which stays open
				// after decoding.
				using (var managedStream = new SKManagedStream(stream, false))
				using (var codec = SKCodec.Create(managedStream))
				{
					if (codec == null)
					{
						// When Skia has no codec, the external converter is tried; TIFF is the
						// only format that is expected to land here without a debug message.
						if (SkiaExternalImageConverter.TryDecode(stream, out var format, out var img))
						{
							if (!SfImageFormat.Tiff.Equals(format))
								Log.Debug($"Expected format {format} to be opened by Skia, but it was opened by fallback.");
							return img;
						}

						// If the bytes still look like a known format, a format-specific exception
						// is thrown rather than the generic one.
						if (SfImageFormat.TryGuessFromStream(stream, out format))
							throw new UnsupportedImageFormatException(format);

						throw new ArgumentException("Failed to open image. Unsupported format");
					}

					// A format Skia can read but the library cannot represent is rejected before
					// decoding.
					var skiaFormat = codec.EncodedFormat.ToSf();
					if (skiaFormat.Equals(SfImageFormat.NotSupported))
						throw new ArgumentException("Failed to open image. Unsupported format '" +
						                            (codec.EncodedFormat).ToString() + "'.");

					var bmp = SKBitmap.Decode(codec);
					if (bmp == null)
						throw new ArgumentException("Failed to open image. Image decoding failed.");

					return new SkiaBitmap(bmp, skiaFormat);
				}
			}
		}
	}
}
