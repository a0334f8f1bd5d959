using System;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;
using log4net;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// An image of either backend. The backend object is chosen when the image is made, by the
	/// factory active then; disposing the image releases it when the image owns it.
	/// </summary>
	internal abstract class SfImage : SfDisposableObject<SfImage>, IImplOwner<IImageImpl>, IGraphicsBackendAware
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SfImage));

		private readonly bool ownsImpl;

		[DoNotUseOutsideAssembly]
		protected SfImage(IImageImpl impl, bool ownsImpl)
		{
			Impl = impl ?? throw new ArgumentNullException(nameof(impl));
			this.ownsImpl = ownsImpl;
		}

		public int Height => Impl.Height;

		public SfImageFormat RawFormat => Impl.RawFormat;

		public Size Size => Impl.Size;

		public int Width => Impl.Width;

		IImageImpl IImplOwner<IImageImpl>.Impl => Impl;

		GraphicsBackend IGraphicsBackendAware.ImplBackend => Impl.ImplBackend;

		protected IImageImpl Impl { get; }

		/// <summary>
		/// Decodes the stream with the current backend; an unreadable stream throws.
		/// </summary>
		public static SfImage FromStream(Stream stream)
		{
			return WrapImageImpl(GraphicsFactory.Current.ImageFromStream(stream), true);
		}

		/// <summary>
		/// Like FromStream, but a stream that can't be decoded gives null instead of an exception.
		/// </summary>
		public static SfImage FromStreamSafe(Stream stream)
		{
			return TryCreateFromStream(stream, out var image, out _) ? image : null;
		}

		public static bool TryCreateFromStream(Stream stream, out SfImage image, out Exception exception)
		{
			try
			{
				image = FromStream(stream);
				exception = null;
				return image != null;
			}
			catch (Exception e) when (e is ArgumentException || e is IOException || e is InvalidOperationException || e is NotSupportedException || e is OutOfMemoryException)
			{
				Log.Debug("Failed to read image from stream", e);
				image = null;
				exception = e;
				return false;
			}
		}

		public static bool TryCreateFromFile(string path, out SfImage image, out Exception exception)
		{
			try
			{
				using (var stream = File.OpenRead(path))
				{
					return TryCreateFromStream(stream, out image, out exception);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				image = null;
				exception = e;
				return false;
			}
		}

		/// <summary>
		/// A new stream holding a 1 by 1 transparent PNG, positioned at its start.
		/// </summary>
		public static Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream GetEmptyPngData()
		{
			var stream = new Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream();
			using (var bitmap = new SfBitmap(1, 1))
			{
				bitmap.Save(stream, SfImageFormat.Png);
			}

			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Wraps a backend image in the matching wrapper class; null gives null. With ownsImpl
		/// false, disposing the wrapper leaves the backend image alive.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static SfImage WrapImageImpl(IImageImpl impl, bool ownsImpl)
		{
			switch (impl)
			{
				case null:
					return null;
				case IBitmapImpl bitmap:
					return SfBitmap.WrapImpl(bitmap, ownsImpl);
				case IMetafileImpl metafile:
					return SfMetafile.WrapImpl(metafile, ownsImpl);
				default:
					throw new NotSupportedException("Unsupported image type: " + impl.GetType().FullName);
			}
		}

		/// <summary>
		/// A copy that owns its own backend image.
		/// </summary>
		public SfImage Clone()
		{
			ValidateNotDisposed();
			return WrapImageImpl(Impl.Clone(), true);
		}

		public RectangleF GetPixelBounds() => Impl.GetPixelBounds();

		/// <summary>
		/// Turns this image a quarter turn counter clockwise in place.
		/// </summary>
		public void RotateCounterClockwise() => Impl.RotateCounterClockwise();

		/// <summary>
		/// The image encoded as PNG, in base 64 (as for a "data:image/png;base64," URL).
		/// </summary>
		public string ToPngBase64String()
		{
			using (var stream = new MemoryStream())
			{
				Save(stream, SfImageFormat.Png);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// The image as a PNG data URL, "data:image/png;base64,..."; wrapped as
		/// "url(data:image/png;base64,...)" for CSS when <paramref name="includeUrl"/> is true.
		/// </summary>
		public string ToEmbeddedImageUrl(bool includeUrl)
		{
			string data = ToPngBase64String();
			if (includeUrl)
			{
				return "url(data:image/png;base64," + data + ")";
			}

			return "data:image/png;base64," + data;
		}

		public void Save(Stream stream, SfImageFormat format)
		{
			ValidateNotDisposed();
			Impl.Save(stream, format);
		}

		public void Save(string filename, SfImageFormat format)
		{
			using (var stream = File.Create(filename))
			{
				Save(stream, format);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && ownsImpl && !IsDisposed)
			{
				Impl.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
