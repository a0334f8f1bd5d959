using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

using log4net;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Drawing;

/// <summary>
/// Utilities that deal with System.Drawing.Image objects.
/// </summary>
[FriendVisible(true)]
static class ImageUtility
{
  // An empty PNG consisting of only the signature, IHDR, tRNS, IDAT and IEND chunks
  public static readonly byte[] EmptyPngData =
  {
      0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
      0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0x3A, 0x7E, 0x9B,
      0x55, 0x00, 0x00, 0x00, 0x02, 0x74, 0x52, 0x4E, 0x53, 0x00, 0x00, 0x76, 0x93, 0xCD, 0x38, 0x00,
      0x00, 0x00, 0x0A, 0x49, 0x44, 0x41, 0x54, 0x08, 0x1D, 0x63, 0x60, 0x00, 0x00, 0x00, 0x02, 0x00,
      0x01, 0xCF, 0xC8, 0x35, 0xE5, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60,
      0x82
  };

  // A 1x2 pixel PNG image
  public static readonly byte[] CancellationTokenPngData =
  {
      0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
      0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02, 0x08, 0x06, 0x00, 0x00, 0x00, 0x99, 0x81, 0xB6,
      0x27, 0x00, 0x00, 0x00, 0x09, 0x70, 0x48, 0x59, 0x73, 0x00, 0x00, 0x0E, 0xC3, 0x00, 0x00, 0x0E,
      0xC3, 0x01, 0xC7, 0x6F, 0xA8, 0x64, 0x00, 0x00, 0x00, 0x0C, 0x49, 0x44, 0x41, 0x54, 0x18, 0x57,
      0x63, 0x80, 0x02, 0x06, 0x06, 0x00, 0x00, 0x0A, 0x00, 0x01, 0xC0, 0x94, 0x6E, 0x8C, 0x00, 0x00,
      0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82
  };

  // An instance class that is used to mark images as error images
  class ErrorImageTag
  {
    public ErrorImageTag()
    {
    }
  }

  /// <summary>
  /// Loaded once on first use and shared; every error image decodes from these same bytes.
  /// </summary>
  static readonly Lazy<byte[]> errorImageBytes = new Lazy<byte[]>(() => ImageUtility.UnsafeGetPngBytes(Properties.Resources.ImageFormatNotSupported), LazyThreadSafetyMode.ExecutionAndPublication);

  #region Color matrixes

  // Creates the opacity factor ColorMatrix
  public static ImageAttributes CreateTransparencyAdjustment(float alpha)
  {
    // Only the alpha diagonal entry is scaled, so colour channels stay unchanged and each pixel's
    // opacity is multiplied by alpha.
    var values = new[]
    {
      new[] {1F, 0F, 0F, 0F, 0F},
      new[] {0F, 1F, 0F, 0F, 0F},
      new[] {0F, 0F, 1F, 0F, 0F},
      new[] {0F, 0F, 0F, alpha, 0F},
      new[] {0F, 0F, 0F, 0F, 1F}
    };

    var imageAtt = new ImageAttributes();
    imageAtt.SetColorMatrix(new ColorMatrix(values), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
    return imageAtt;
  }

  /// <summary>
  /// Make image transparent.
  /// </summary>
  /// <param name="image">Base image.</param>
  /// <param name="alpha">Alpha value.</param>
  /// <returns>Transparent image.</returns>
  public static Image MakeTransparent(Image image, float alpha)
  {
    Robustness.ValidateArgumentNotNull(nameof(image), image);
    // Alpha must lie between 0 and 1, where 0 gives a fully transparent copy.
    Robustness.ValidateArgumentRange(nameof(alpha), 0, 1, alpha);

    // Returns a new bitmap owned by the caller; the source image is left unchanged.
    var bitmap = new Bitmap(image.Width, image.Height);
    bitmap.SetResolution(image.VerticalResolution, image.HorizontalResolution);

    using (var imageAttributes = CreateTransparencyAdjustment(alpha))
    using (Graphics g = Graphics.FromImage(bitmap)) {
      g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
    }

    return bitmap;
  }
  #endregion

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <returns>A new image, consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay)
  {
    return OverlayImage(baseImage, imageToOverlay, Color.Empty, ContentAlignment.TopLeft, 0, 0);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="transparencyColorKey">A color key that is transparent in the overlayed image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, Color transparencyColorKey)
  {
    return OverlayImage(baseImage, imageToOverlay, transparencyColorKey, ContentAlignment.TopLeft, 0, 0);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="offsetX">The horizontal offset for overlay image.</param>
  /// <param name="offsetY">The vertical offset for overlay image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, int offsetX, int offsetY)
  {
    return OverlayImage(baseImage, imageToOverlay, Color.Empty, ContentAlignment.TopLeft, offsetX, offsetY);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="offsetX">The horizontal offset for overlay image.</param>
  /// <param name="offsetY">The vertical offset for overlay image.</param>
  /// <param name="transparencyColorKey">A color key that is transparent in the overlayed image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, int offsetX, int offsetY, Color transparencyColorKey)
  {
    return OverlayImage(baseImage, imageToOverlay, transparencyColorKey, ContentAlignment.TopLeft, offsetX, offsetY);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="alignment">Indicates where to position the overlayed image relative to the base image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, ContentAlignment alignment)
  {
    return OverlayImage(baseImage, imageToOverlay, Color.Empty, alignment, 0, 0);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="alignment">Indicates where to position the overlayed image relative to the base image.</param>
  /// <param name="offsetX">The horizontal offset for overlay image.</param>
  /// <param name="offsetY">The vertical offset for overlay image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, ContentAlignment alignment, int offsetX, int offsetY)
  {
    return OverlayImage(baseImage, imageToOverlay, Color.Empty, alignment, offsetX, offsetY);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="alignment">Indicates where to position the overlayed image relative to the base image.</param>
  /// <param name="transparencyColorKey">A color key that is transparent in the overlayed image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, ContentAlignment alignment, Color transparencyColorKey)
  {
    return OverlayImage(baseImage, imageToOverlay, transparencyColorKey, alignment, 0, 0);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="alignment">Indicates where to position the overlayed image relative to the base image.</param>
  /// <param name="offsetX">The horizontal offset for overlay image.</param>
  /// <param name="offsetY">The vertical offset for overlay image.</param>
  /// <param name="transparencyColorKey">A color key that is transparent in the overlayed image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, ContentAlignment alignment, int offsetX, int offsetY, Color transparencyColorKey)
  {
    return OverlayImage(baseImage, imageToOverlay, transparencyColorKey, alignment, offsetX, offsetY);
  }

  /// <summary>
  /// Overlays an image on top of another image, creating a single image.
  /// </summary>
  /// <param name="baseImage">The image, which is overlayed.</param>
  /// <param name="imageToOverlay">The image, which overlays.</param>
  /// <param name="overlayImageDestinationSize">The size that the overlay image should be scaled to.</param>
  /// <param name="alignment">Indicates where to position the overlayed image relative to the base image.</param>
  /// <param name="offsetX">The horizontal offset for overlay image.</param>
  /// <param name="offsetY">The vertical offset for overlay image.</param>
  /// <param name="transparencyColorKey">A color key that is transparent in the overlayed image.</param>
  /// <returns>An image consisting of the overlayed image on top of the base image.</returns>
  public static Image OverlayImage(Image baseImage, Image imageToOverlay, Size overlayImageDestinationSize, ContentAlignment alignment, int offsetX, int offsetY, Color transparencyColorKey)
  {
    // The resized copy is only needed for drawing, because the result is a new bitmap with its own
    // pixels.
    using (var resizedOverlay = new Bitmap(imageToOverlay, overlayImageDestinationSize)) {
      return OverlayImage(baseImage, resizedOverlay, transparencyColorKey, alignment, offsetX, offsetY);
    }
  }

  // The underlying image create/overlay method that does the work of creating the image after color key and alignment have been explicitly given.
  private static Image OverlayImage(Image baseImage, Image overlayImage, Color transparencyColorKey, ContentAlignment alignment, int offsetX, int offsetY)
  {
    Robustness.ValidateArgumentNotNull("baseImage", baseImage);
    Robustness.ValidateArgumentNotNull("overlayImage", overlayImage);

    using (var imageAttributes = new ImageAttributes()) {
      // The canvas grows to fit whichever image is larger in each direction, so an overlay wider
      // than the base is not clipped at offset zero.
      var finalImage = new Bitmap(Math.Max(baseImage.Width, overlayImage.Width), Math.Max(baseImage.Height, overlayImage.Height));
      finalImage.SetResolution(baseImage.VerticalResolution, baseImage.HorizontalResolution);

      using (Graphics graphics = Graphics.FromImage(finalImage)) {

        const float overlayPositionTopLeft = 0;
        const float overlayPositionTopRight = 0;
        // Positions may be negative when the overlay is larger than the base, such as a 20-pixel
        // overlay centered on a 10-pixel base giving -5.
        float overlayPositionVerCentered = baseImage.Height / 2f - overlayImage.Height / 2f;
        float overlayPositionVerBottom = (baseImage.Height - overlayImage.Height);

        const float overlayPosHorFarLeft = 0;
        float overlayPositionHorCentered = baseImage.Width / 2f - overlayImage.Width / 2f;
        float overlayPositionHorFarRight = (baseImage.Width - overlayImage.Width);

        var x = 0f;
        var y = 0f;

        switch (alignment) {
          case ContentAlignment.BottomCenter:
            y = overlayPositionVerBottom;
            x = overlayPositionHorCentered;
            break;

          case ContentAlignment.BottomLeft:
            y = overlayPositionVerBottom;
            x = overlayPosHorFarLeft;
            break;

          case ContentAlignment.BottomRight:
            y = overlayPositionVerBottom;
            x = overlayPositionHorFarRight;
            break;

          case ContentAlignment.MiddleCenter:
            y = overlayPositionVerCentered;
            x = overlayPositionHorCentered;
            break;

          case ContentAlignment.MiddleLeft:
            y = overlayPositionVerCentered;
            x = overlayPosHorFarLeft;
            break;

          case ContentAlignment.MiddleRight:
            y = overlayPositionVerCentered;
            x = overlayPositionHorFarRight;
            break;

          case ContentAlignment.TopCenter:
            y = overlayPositionTopLeft;
            x = overlayPositionHorCentered;
            break;

          case ContentAlignment.TopLeft:
            y = overlayPositionTopLeft;
            x = overlayPosHorFarLeft;
            break;

          case ContentAlignment.TopRight:
            y = overlayPositionTopRight;
            x = overlayPositionHorFarRight;
            break;
        }

        // Color.Empty means no colour key, so the overlay is drawn with all its pixels.
        if (!transparencyColorKey.IsEmpty) {
          imageAttributes.SetColorKey(transparencyColorKey, transparencyColorKey);
        }

        // Offsets are added after alignment, and the sum is truncated toward zero, so -2.5 becomes
        // -2.
        var destRectangle = new Rectangle((int)(x + offsetX), (int)(y + offsetY), overlayImage.Width, overlayImage.Height);

        // The base is drawn first so the overlay ends up on top.
        graphics.DrawImage(baseImage, 0, 0);
        graphics.DrawImage(overlayImage, destRectangle, 0, 0, overlayImage.Width, overlayImage.Height, GraphicsUnit.Pixel, imageAttributes);

        return finalImage;
      }
    }
  }

  /// <summary>
  /// Returns a copy of the image in a thread-safe way.
  /// </summary>
  public static Image SafeCloneImage(Image image)
  {
    // Cloning locks on the image itself, so it only excludes other code that locks on the same
    // image instance.
    lock (image) {
      return image.Clone() as Image;
    }
  }

  /// <summary>
  /// Draws an image at a specified location.
  /// </summary>
  /// <remarks>The width and height of the image is used when drawing the image.</remarks>
  public static void DrawImageAtLocation(this Graphics graphics, Image image, Point location)
  {
    graphics.DrawImage(image, location.X, location.Y, image.Width, image.Height);
  }

  /// <summary>
  /// Extracts the PNG data as a byte array from the specified image. If a GDI+ operation fails, for instance if the image is a metafile, the method will return null.
  /// </summary>
  /// <remarks>As the name implies this method is unsafe to use with arbitrary images, and will cause issues with Runtime Callable Wrapper lifetimes that result in the app domain unloading exception.</remarks>
  public static byte[] UnsafeGetPngBytes(Image image)
  {
    if (image == null) {
      return null;
    }

    using (var ms = new ChunkedMemoryStream()) {
      try {
        // Metafiles can fail here; returning null keeps a partial or broken PNG from being passed
        // on.
        image.Save(ms, ImageFormat.Png);
      } catch (ExternalException) {
        // This exception may happen when saving metafiles to PNG, in that case we should return null to avoid dataloss further down in the code
        return null;
      }
      ms.Position = 0;
      // The stream is rewound so the stripper reads from the PNG signature.
      using (var strippedPng = StripPngColorProfileAndGamma(ms)) {
        return strippedPng.ToArray();
      }
    }
  }

  /// <summary>
  /// Extracts the PNG data as a byte array from the specified image. If a GDI+ operation fails, for instance if the image is a metafile, the method will return null.
  /// </summary>
  /// <remarks>As the name implies this method is unsafe to use with arbitrary images, and will cause issues with Runtime Callable Wrapper lifetimes that result in the app domain unloading exception.</remarks>
  public static ChunkedMemoryStream UnsafeGetPngBytesAsStream(Image image)
  {
    if (image == null) {
      return null;
    }

    // On success the caller owns the returned stream; this input stream is disposed inside the
    // stripper.
    var ms = new ChunkedMemoryStream();
    try {
      image.Save(ms, ImageFormat.Png);
    } catch (ExternalException) {
      // This exception may happen when saving metafiles to PNG, in that case we should return null to avoid dataloss further down in the code
      return null;
    }

    return StripPngColorProfileAndGamma(ms);
  }

  // Strip the image of color profile and gamma info. It makes GDI+ PNG image 
  // load time comparable to a non-color-managed application load.
  static ChunkedMemoryStream StripPngColorProfileAndGamma(ChunkedMemoryStream ms)
  {
    ms.Seek(0, SeekOrigin.Begin);

    var strippedPng = new ChunkedMemoryStream();
    // Code page 1252 maps every byte to one char, so ReadChars and Write copy chunk bytes through
    // unchanged.
    var encoding = EncodingExtension.GetEncoding(1252);

    var reader = new BinaryReader(ms, encoding);
    var writer = new BinaryWriter(strippedPng, encoding);

    // Write PNG header
    writer.Write(reader.ReadBytes(8));

    while (reader.BaseStream.Position < reader.BaseStream.Length) {

      // Following PNG chunks are 4 bytes aligned:
      //  4 bytes for chunk size
      //  4 bytes for chunk name
      //  n bytes for data
      //  4 bytes for cyclic redundancy check
      var chunkSizeBytes = reader.ReadBytes(4);
      // The chunk name is read as four chars, which is four bytes under this single-byte encoding.
      var chunkNameBytes = reader.ReadChars(4);

      // In PNG, the size of chunks  is specified in big-endian, and BitConverter assumes little-endian on a little-endian machine.
      // In order to convert reliably, we have to clone the array and do the reversion.
      var littleEndianSizeBytes = (byte[])chunkSizeBytes.Clone();
      if (BitConverter.IsLittleEndian) {
        Array.Reverse(littleEndianSizeBytes);
      }
      // A size of 0x0000000D in big-endian reads as 13 after the reversal.
      var chunkSize = (int)BitConverter.ToUInt32(littleEndianSizeBytes, 0);

      // The size of the chunk does not include the 4 byte chunk CRC so it must be skipped explicitly
      var chunkNameStr = new string(chunkNameBytes);
      // Only sRGB and gAMA chunks are dropped; every other chunk, IEND included, is copied with
      // its length, name, data and CRC.
      if ("sRGB".Equals(chunkNameStr, StringComparison.InvariantCulture) || "gAMA".Equals(chunkNameStr, StringComparison.InvariantCulture)) {
        // Skips the data plus the 4-byte CRC, for example 5 bytes for a one-byte sRGB chunk.
        reader.ReadChars(4 + chunkSize);
      } else {
        writer.Write(chunkSizeBytes);
        writer.Write(chunkNameBytes);
        writer.Write(reader.ReadChars(4 + chunkSize));
      }
    }

    // The input stream is disposed here, so callers must not use it after this call.
    ms.Dispose();
    strippedPng.Position = 0;
    return strippedPng;
  }

  /// <summary>
  /// Returns a string of the form "url(data:image/png;base64,...)" where the ... is the base-64 encoded version of the PNG bytes in an image.
  /// </summary>
  public static string ToEmbeddedImageUrl(this Image image, bool includeUrl)
  {
    string data = ToPngBase64String(image);
    if (includeUrl)
      return "url(" + "data:image/png;base64," + data + ")";

    return "data:image/png;base64," + data;
  }

  /// <summary>
  /// Returns a string of the base-64 encoded version of the PNG bytes in an image.
  /// </summary>
  public static string ToPngBase64String(this Image image)
  {
    using (var imageStream = UnsafeGetPngBytesAsStream(image)) {
      // A failed save or an empty stream yields null, so the data URL built from it has an empty
      // payload.
      if (imageStream == null || imageStream.Length <= 0) return null;

      return imageStream.AsBase64String();
    }
  }

  /// <summary>
  /// Returns a string of the form "url(data:image/png;base64,...)" where the ... is the base-64 encoded version of the PNG bytes in an image.
  /// </summary>
  public static string ToEmbeddedImageUrl(this Image image)
  {
    string data = ToPngBase64String(image);
    return "url(" + "data:image/png;base64," + data + ")";
  }

  /// <summary>
  /// Creates an image from a stream, but unlike System.Drawing.Image.FromStream it will return an error image if and only if the loaded format is unsupported according to <see cref="IsUnsupportedFormat"/> (i.e. the format is not supported but the stream data is not corrupt).
  /// </summary>
  public static Image ImageFromStream(Stream stream)
  {
    var image = Image.FromStream(stream);
    // Only formats rejected by IsUnsupportedFormat are swapped for the error image; a corrupt
    // stream still throws from FromStream.
    if (IsUnsupportedFormat(image.RawFormat)) {
      image.Dispose();
      return CreateErrorImage();
    }

    return image;
  }

  /// <summary>
  /// Checks whether an iamge is the error image returned by <see cref="ImageFromStream(Stream)"/>.
  /// </summary>
  public static bool IsErrorImage(Image image) => image.Tag is ErrorImageTag;

  /// <summary>
  /// Returns an image that represents a failure of loading the original image with a more specific reason. The resulting image has a tag that indicates that it is not the same as the original, while still drawing the same thing. So a store cache will cache the error-ish image as the image for this particular image path until restarted.
  /// </summary>
  public static Bitmap CreateErrorImage()
  {
    // The stream stays open because the bitmap reads from it for as long as the bitmap lives.
    var ms = new MemoryStream(errorImageBytes.Value);
    // The bitmap is tagged so that IsErrorImage can tell it apart from an image that only looks
    // the same.
    var image = (Bitmap)Image.FromStream(ms);
    image.Tag = new ErrorImageTag();
    return image;
  }

  /// <summary>
  /// Checks if the provided image format is a Windows metafile format while <see cref="FeatureToggles.SupportWindowsMetaFiles"/> is off.
  /// </summary>
  public static bool IsUnsupportedFormat(System.Drawing.Imaging.ImageFormat format) => !FeatureToggles.SupportWindowsMetaFiles && (format.Equals(ImageFormat.Emf) || format.Equals(ImageFormat.Wmf));

  /// <summary>
  /// Detects whether <paramref name="from"/> is an error image and marks <paramref name="to"/> with that state.
  /// </summary>
  public static void PropagateErrorImageStatus(Image from, Image to) => to.Tag = from.Tag;
}
