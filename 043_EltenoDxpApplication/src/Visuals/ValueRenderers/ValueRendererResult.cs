/*
 * Collects the output of one rendering call: an image kept as PNG bytes together with its size,
 * plus text, tooltip, href and an error message. Image, text, tooltip and href can each be set
 * only once, and a second set fails the Robustness check. Each getter first validates its matching
 * Has flag, so callers must test HasImage, HasText and the others before reading. The error can be
 * overwritten, and when it is non-empty it makes HasToolTip true and is put in front of the
 * tooltip text. The size reported to the data cache is an estimate built from the string lengths
 * and the blob's own size.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using log4net;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Specifies a result from a <see cref="ValueRenderer"/>.
    /// </summary>
    [ApiVersion("2.2.0")]
    public sealed class ValueRendererResult : IDataCacheValueType
    {
        internal static readonly ILog Log = log4net.LogManager.GetLogger(typeof(ValueRendererResult));
        /// <summary>
        /// The image is stored as encoded bytes, not as a live image, and GetImage decodes a new
        /// SfImage from them on every call.
        /// </summary>
        private BinaryLargeObject imageBlob;
        private Size imageSize;
        private string text;
        private string tooltip;
        private string href;
        private string error;
        /// <summary>
        /// These set-once flags are set by the matching setters and never cleared.
        /// </summary>
        private bool hasImage;
        private bool hasText;
        private bool hasToolTip;
        private bool hasHref;

        [DoNotUseOutsideAssembly]
        internal ValueRendererResult()
        {
        }


        /// <summary>
        /// Sets the image to be rendered.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <remarks>Note that this method takes ownership of <paramref name="image"/> and
        /// will dispose it.</remarks>
        [ApiVersion("2.2.0")]
        [Obsolete("This API will not work on Linux. Please use SetImageData instead.")]
        public void SetImage(Image image)
        {
            SetImageInternal(image.ConvertToSfImage(false));
        }

        /// <summary>
        /// Sets the image to be rendered.
        /// </summary>
        /// <param name="imageData">The image as a stream.</param>
        [ApiVersion("12.5.0")]
        public void SetImageData(Stream imageData)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("imageData", imageData);
            // If the data cannot be decoded, this throws an ArgumentException that wraps the
            // decode exception. The stream itself is left for the caller to dispose.
            if (!SfImage.TryCreateFromStream(imageData, out SfImage image, out Exception exception))
            {
                throw new ArgumentException("Failed to read image. The data may damaged or in an unsupported format.", exception);
            }
            using (image)
            {
                SetImageInternal(image);
            }
        }

        /// <summary>
        /// Sets the image to be rendered.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <remarks>Note that this method takes ownership of <paramref name="image"/> and
        /// will dispose it.</remarks>
        internal void SetImageInternal(SfImage image)
        {
            Robustness.ValidateArgumentNotNull("image", image);
            Robustness.Validate(!hasImage, Localization.FormatInvariant(Resources.ValueRendererResultPropertyAlreadySet, "Image"));
            
            // The image is disposed when this block ends, whether storing it succeeds or throws.
            using (image)
            {
                // The image is encoded as PNG. If saving fails, the blob is null and this throws,
                // and hasImage stays false, so a later call may still set an image.
                this.imageBlob = GetBlobFromImage(image);

                if (this.imageBlob == null)
                {
                    throw new ArgumentException("Could not get blob from image", "image");
                }

                // The size is read here, before the using block disposes the image.
                this.imageSize = image.Size;
                this.hasImage = true;
            }
        }

        /// <summary>
        /// Sets the tooltip to be displayed.
        /// </summary>
        /// <param name="tooltip">The tooltip.</param>
        [ApiVersion("2.2.0")]
        public void SetTooltip(string tooltip)
        {
            // A null tooltip is rejected, but an empty string is accepted and still marks the
            // tooltip as set.
            Robustness.ValidateArgumentNotNull("toolTip", tooltip);
            Robustness.Validate(
                !hasToolTip,
                Localization.FormatInvariant(Resources.ValueRendererResultPropertyAlreadySet, "ToolTip"));

            this.tooltip = tooltip;
            this.hasToolTip = true;
        }

        private static BinaryLargeObject GetBlobFromImage(SfImage image)
        {
            using (var builder = new BinaryLargeObjectBuilder())
            {
                try
                {
                    // An ExternalException while saving returns null instead of propagating, and
                    // SetImageInternal turns that null into an ArgumentException.
                    image.Save(builder, SfImageFormat.Png);
                }
                catch (ExternalException)
                {
                    //Can occur, for example, after a connection reconnect.
                    return null;
                }
                // Build is called inside the using block, so the blob is complete before the
                // builder is disposed.
                return builder.Build();
            }
        }

        /// <summary>
        /// Sets the text to be rendered.
        /// </summary>
        /// <param name="text">The text.</param>
        internal void SetText(string text)
        {
            Robustness.ValidateArgumentNotNull("text", text);
            Robustness.Validate(
                !hasText,
                Localization.FormatInvariant(Resources.ValueRendererResultPropertyAlreadySet, "Text"));

            this.text = text;
            this.hasText = true;
        }

        /// <summary>
        /// Sets the href to be rendered.
        /// </summary>
        /// <param name="href">The href.</param>
        internal void SetHref(string href)
        {
            Robustness.ValidateArgumentNotNull("hRef", href);
            Robustness.Validate(
                !hasHref,
                Localization.FormatInvariant(Resources.ValueRendererResultPropertyAlreadySet, "Href"));

            this.href = href;
            this.hasHref = true;
        }

        /// <summary>
        /// There is no set-once or null check here. A later call replaces the message, and null or
        /// "" turns HasError back to false.
        /// </summary>
        internal void SetError(string message)
        {
            this.error = message;
        }

        internal bool HasImage
        {
            get { return this.hasImage; }
        }

        internal bool HasText
        {
            get { return this.hasText; }
        }

        internal bool HasToolTip
        {
            // An error on its own counts as a tooltip, so the ToolTip getter succeeds even when
            // SetTooltip was never called.
            get { return this.hasToolTip || this.HasError; }
        }

        internal bool HasHref
        {
            get { return this.hasHref; }
        }

        internal bool HasError
        {
            get { return !string.IsNullOrEmpty(error); }
        }

        internal Size ImageSize
        {
            get
            {
                Robustness.Validate(hasImage, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasImage", "ImageSize"));
                return imageSize;
            }
        }

        internal SfImage GetImage()
        {
            Robustness.Validate(hasImage, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasImage", "Image"));

            // Each call decodes the stored bytes anew. If decoding fails, this returns a
            // placeholder image instead of throwing, so rendering can continue.
            using (Stream stream = imageBlob.GetByteStream())
            {
                if(!SfImage.TryCreateFromStream(stream, out SfImage result, out Exception ex))
                {
                    // A disposed blob is logged separately, since its stream cannot give valid
                    // data.
                    if (imageBlob.Disposed)
                    {
                        Log.Error("Failed to create the image object from stream. The imageBlob object is disposed!", ex);
                    }
                    else
                    {
                        Log.Error("Failed to create the image object from stream." + imageBlob?.ToString(), ex);
                    }

                    //Fallback, render something that can be used to troubleshoot this.
                    
                    var image = new SfBitmap(50,20);
                    using (SfGraphics graph = SfGraphics.FromImage(image))
                    {
                        var font = FontCache.GetFont(FontGlobals.Arial, 12);
                        graph.DrawString("Error, the stream is invalid!", font, SfBrushes.Red, new RectangleF(0,0,50,20));
                    }
                    return image;
                }
                return result;
            }
        }

        internal string Href
        {
            get
            {
                Robustness.Validate(this.HasHref, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasHref", "Href"));
                return this.href;
            }
        }

        internal string ToolTip
        {
            get
            {
                Robustness.Validate(this.HasToolTip, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasToolTip", "ToolTip"));

                // The error comes first, then a line break, then the tooltip. For example, error
                // "E" and tooltip "T" give "E", a newline, "T"; with only one of them set, just
                // that one is returned.
                var tt = new StringBuilder();
                if (this.HasError)
                {
                    tt.Append(this.error);
                }
                if (this.hasToolTip)
                {
                    if (tt.Length > 0)
                    {
                        tt.AppendLine();
                    }
                    tt.Append(this.tooltip);
                }
                return tt.ToString();
            }
        }

        internal string Text
        {
            get
            {
                Robustness.Validate(hasText, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasText", "Text"));

                return text;
            }
        }

        internal string Error
        {
            get
            {
                Robustness.Validate(HasError, Localization.FormatInvariant(Resources.ValueRendererResultCheckHasProperty, "HasError", "Error"));

                return error;
            }
        }

        int IDataCacheValueType.ByteSize
        {
            get
            {
                return this.CalcSize();
            }
        }

        bool IDataCacheValueType.Immutable
        {
            get
            {
                return true;
            }
        }

        int IDataCacheValueType.SizeWithChildren
        {
            get
            {
                // The blob is counted only here through its own SizeWithChildren, so ByteSize
                // covers the strings alone.
                var blobSize = this.imageBlob == null ? 0 : ((IDataCacheValueType)this.imageBlob).SizeWithChildren;
                return this.CalcSize() + blobSize;
            }
        }

        private int CalcSize()
        {
            // Only text, tooltip and href are counted, and the error message is left out.
            int texts = (string.IsNullOrEmpty(this.text) ? 0 : this.text.Length) +
                (string.IsNullOrEmpty(this.tooltip) ? 0 : this.tooltip.Length) +
                (string.IsNullOrEmpty(this.href) ? 0 : this.href.Length);
            // Each character counts as 2 bytes. For example, text "abc", tooltip "abc" and no href
            // give texts = 6, so 32 + 12 + 60 = 104.
            int a = 32 + 2 * texts + 60;
            return a;

        }
    }
}
