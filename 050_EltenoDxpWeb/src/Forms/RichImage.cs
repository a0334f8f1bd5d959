/*
 * Wraps an image that is either an SfImage, a raw memory stream, or the shared empty-GIF instance,
 * and writes it to an output stream. The instance owns whichever source it holds and releases it
 * on Dispose.
 */
using System;
using System.IO;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms
{
    [DoNotUseOutsideAssembly]
    internal sealed class RichImage : IDisposable
    {
        /// <summary>
        /// Fixed bytes written unchanged when the shared empty instance is saved.
        /// </summary>
        static readonly byte[] EmptyGifData = new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0x21, 0xf9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2c, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x40, 0x02, 0x01, 0x44, 0x00, 0x3b, 0x00 };
        /// <summary>
        /// The empty case is recognized by reference, so other parameterless instances are invalid
        /// and save nothing.
        /// </summary>
        static readonly RichImage EmptyGifImage = new RichImage();

        SfImage image;
        MemoryStream rawDataStream;

        public static RichImage EmptyImage => EmptyGifImage;

        public RichImage(SfImage image)
        {
            Robustness.ValidateArgumentNotNull("image", image);
            this.image = image;
        }

        public RichImage()
        {
        }

        /// <summary>
        /// Takes the stream for disposal and rewinds it to the start.
        /// </summary>
        public RichImage(MemoryStream imageStream)
        {
            Robustness.ValidateArgumentNotNull("imageStream", imageStream);
            rawDataStream = imageStream;
            rawDataStream.Position = 0;
        }

        /// <summary>
        /// Everything except the empty GIF reports PNG. This includes raw streams, whose bytes are
        /// copied without conversion.
        /// </summary>
        public string ContentType => IsEmptyGifImage ? "image/gif" : "image/png";

        public bool IsValid => image != null || rawDataStream != null || IsEmptyGifImage;

        private bool IsEmptyGifImage => ReferenceEquals(EmptyGifImage, this);

        /// <summary>
        /// Precedence is empty GIF, then SfImage, then raw stream. Invalid or disposed instances
        /// write nothing.
        /// </summary>
        public void Save(Stream stream)
        {
            if (!IsValid)
                return;
            if (IsEmptyGifImage)
            {
                stream.Write(EmptyGifData, 0, EmptyGifData.Length);
                return;
            }
            if (image != null)
            {
                image.Save(stream, SfImageFormat.Png);
            }
            else if (rawDataStream != null)
            {
                // Rewinding lets every Save write the whole content.
                rawDataStream.Position = 0;
                rawDataStream.CopyTo(stream, ChunkedMemoryStream.DefaultBlockSize);
            }
        }

        /// <summary>
        /// Fields are nulled so a second Dispose does nothing. Disposing the shared empty instance
        /// has no effect.
        /// </summary>
        public void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
            if (rawDataStream != null)
            {
                rawDataStream.Dispose();
                rawDataStream = null;
            }
        }
    }
}
