using System;
using System.IO;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    using SystemImage = System.Drawing.Image;
    using Image = Drawing.SfImage;
    using ImageFormat = Drawing.SfImageFormat;

    /// <summary>
    /// Represents an icon for an <see cref="IExtensionFactory"/>.
    /// </summary>
    /// <since>12.5.0</since>
    [ApiVersion("12.5.0")]
    public sealed class ExtensionIcon
        : IDisposable
    {
        readonly Image image;

        /// <summary>
        /// The constructor is private so that every icon goes through a validating or null-aware
        /// factory method.
        /// </summary>
        ExtensionIcon(Image image)
        {
            this.image = image;
        }

        internal Image Image
        {
            get { return image; }
        }

        /// <summary>
        /// Converts a byte stream of a PNG file to an icon.
        /// </summary>
        /// <param name="bytes">A byte stream of a PNG file.</param>
        /// <returns>A new icon.</returns>
        /// <exception cref="ArgumentNullException">The bytes array is null.</exception>
        /// <exception cref="ArgumentException">
        /// Failed to decode the stream into an image object. The format is not supported or the file may be corrupt.
        /// </exception>
        /// <since>12.5.0</since>
        [ApiVersion("12.5.0")]
        public static ExtensionIcon FromBytes(byte[] bytes)
        {
            Robustness.ValidateArgumentNotNull("bytes", bytes);

            // The bytes are wrapped in a stream that is disposed after decoding. FromStream
            // applies the same PNG check.
            using (var stream = new MemoryStream(bytes))
                return FromStream(stream);
        }

        /// <summary>
        /// Converts a stream to an icon.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <returns>A new icon created from the stream.</returns>
        /// <exception cref="ArgumentNullException">The stream is null.</exception>
        /// <exception cref="ArgumentException">
        /// Failed to decode the stream into an image object. The format is not supported or the file may be corrupt.
        /// </exception>
        /// <since>12.5.0</since>
        [ApiVersion("12.5.0")]
        public static ExtensionIcon FromStream(Stream stream)
        {
            Robustness.ValidateArgumentNotNull("stream", stream);

            // Any image that decodes but is not PNG is rejected. In that case the inner exception
            // is null, because decoding itself succeeded.
            if (!Image.TryCreateFromStream(stream, out var image, out var exception) || !image.RawFormat.Equals(ImageFormat.Png))
                throw new ArgumentException("Failed to read image. The data may damaged or in an unsupported format.", exception);

            return new ExtensionIcon(image);
        }

        /// <summary>
        /// Disposes the icon.
        /// </summary>
        /// <since>12.5.0</since>
        [ApiVersion("12.5.0")]
        public void Dispose()
        {
            // The icon owns its image, so disposing the icon disposes the image too.
            image?.Dispose();
        }

        /// <summary>
        /// A null image gives a null icon instead of throwing. Callers must handle that.
        /// </summary>
        static internal ExtensionIcon FromImage(Image image)
        {
            if (image is null)
                return null;
            return new ExtensionIcon(image);
        }

        static internal ExtensionIcon FromSystemDrawingImage(SystemImage image)
        {
            if (image is null)
                return null;
            // The System.Drawing image is converted, and the caller keeps ownership of the
            // original.
            return new ExtensionIcon(image.ConvertToSfImage(false));
        }
    }
}
