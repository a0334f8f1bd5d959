/*
 * Carries the rejected SfImageFormat in an ArgumentException whose Message is fixed English text.
 * LocalizedMessage formats the resource text with the same format using FormatInvariant.
 * CreateFormatNotSupportedImage returns the ImageFormatNotSupported resource as an SfImage.
 */
using Elteno.Dxp.Drawing.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Drawing
{
    internal sealed class UnsupportedImageFormatException : System.ArgumentException
    {
        public UnsupportedImageFormatException(SfImageFormat imageFormat) : base($"Unsupported image format: {imageFormat}")
        {
            ImageFormat = imageFormat;
        }

        public SfImageFormat ImageFormat { get; }

        public string LocalizedMessage
        {
            get { return Localization.FormatInvariant(Resources.UnsupportedImageFormatMessage, ImageFormat); }
        }
        
        public static SfImage CreateFormatNotSupportedImage()
        {
            return Resources.ImageFormatNotSupported.ToImage();
        }
    }
}
