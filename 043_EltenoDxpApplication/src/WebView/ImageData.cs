using System;
using System.Diagnostics;
using System.IO;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// This is a wrapper class for data that will be read by an ImageHttpContent object.
	/// </summary>
	internal sealed class ImageData
	{
		public bool AllowCaching => allowCaching;

		/// <summary>
		/// The memory stream containing image data.
		/// </summary>
		public MemoryStream RawStream => rawDataStream;

		private readonly bool allowCaching;
		private readonly MemoryStream rawDataStream;

		private ImageData(byte[] rawData, bool allowCaching)
		{
			Robustness.ValidateArgumentNotNull(nameof(rawData), rawData);
			// The array is wrapped in a stream positioned at the start.
			rawDataStream = new ChunkedMemoryStream(rawData);
			rawDataStream.Position = 0;
			this.allowCaching = allowCaching;
		}

		private ImageData(MemoryStream rawDataStream, bool allowCaching)
		{
			Robustness.ValidateArgumentNotNull(nameof(rawDataStream), rawDataStream);
			this.rawDataStream = rawDataStream;
			// The caller's stream is kept, not copied, and rewound to position 0, so data written
			// before this call is read from the start.
			this.rawDataStream.Position = 0;
			this.allowCaching = allowCaching;
		}

		/// <summary>
		/// Factory method that will create an image data instance from the specified array.
		/// </summary>
		/// <param name="rawData">The raw image data.</param>
		/// <param name="allowCaching">Specifies to the HTTP client whether or not
		/// the image may be cached or not.</param>
		/// <returns>An image data instance or null if rawData is null.</returns>
		public static ImageData Create(byte[] rawData, bool allowCaching = false)
		{
			return rawData == null ? null : new ImageData(rawData, allowCaching);
		}

		/// <summary>
		/// Factory method that will create an image data instance from the specified memory stream.
		/// </summary>
		/// <param name="rawDataStream">A stream containing the raw data.</param>
		/// <param name="allowCaching">Specifies to the HTTP client whether or not
		/// the image may be cached or not.</param>
		/// <returns>An image data instance or null if rawDataStream is null.</returns>
		public static ImageData Create(MemoryStream rawDataStream, bool allowCaching = false)
		{
			return rawDataStream == null ? null : new ImageData(rawDataStream, allowCaching);
		}

		/// <summary>
		/// Create and image data instance from the given SfImage.
		/// </summary>
		/// <param name="image">The image to store.</param>
		/// <param name="allowCaching">Specifies to the HTTP client whether or not
		/// the image may be cached or not.</param>
		/// <returns>An image data instance or null if image is null.</returns>
		public static ImageData Create(SfImage image, bool allowCaching = false)
		{
			// A null image yields null. The stream from UnsafeGetPngBytesAsStream is cast to
			// MemoryStream, so it must be a MemoryStream or the cast throws.
			return ImageData.Create((MemoryStream)image?.UnsafeGetPngBytesAsStream(), allowCaching);
		}

		/// <summary>
		/// Create an image data from an image representing that the operation has been canceled.
		/// </summary>
		public static ImageData CreateWithCancellationHandling(Func<MemoryStream> render, bool allowCaching = false)
		{
			try
			{
				return Create(render(), allowCaching);
			}
			catch(CanceledException)
			{
				return Create(CancellationTokenPngData, false);
			}
		}

		/// <summary>
		/// Create a hypothetical png image instance from the MemoryStream.
		/// </summary>
		public SfImage ToImage()
		{
			return SfImage.FromStream(rawDataStream);
		}

		/// <summary>
		/// Calls exist only in UNIT_TEST builds; elsewhere the compiler removes them.
		/// </summary>
		[Conditional("UNIT_TEST")]
		private static void CallSpy(string methodName)
		{
		}

		/// <summary>
		/// Fixed PNG bytes used as the image for a canceled render.
		/// </summary>
		private static readonly byte[] CancellationTokenPngData = 
		{
			0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
			0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02, 0x08, 0x06, 0x00, 0x00, 0x00, 0x99, 0x81, 0xB6,
			0x27, 0x00, 0x00, 0x00, 0x09, 0x70, 0x48, 0x59, 0x73, 0x00, 0x00, 0x0E, 0xC3, 0x00, 0x00, 0x0E,
			0xC3, 0x01, 0xC7, 0x6F, 0xA8, 0x64, 0x00, 0x00, 0x00, 0x0C, 0x49, 0x44, 0x41, 0x54, 0x18, 0x57,
			0x63, 0x80, 0x02, 0x06, 0x06, 0x00, 0x00, 0x0A, 0x00, 0x01, 0xC0, 0x94, 0x6E, 0x8C, 0x00, 0x00,
			0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82
		};
	}
}
