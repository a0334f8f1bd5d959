using System;
using System.Drawing;
using System.IO;

using log4net;

using Drawing_ = System.Drawing;


namespace Elteno.Dxp.Forms.Application.Library
{
    using Elteno.Dxp.Framework.Library;
    

    /// <summary>
    /// Forms-specific previews.
    /// </summary>
    internal static class FormsLibraryPreviews
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormsLibraryPreviews));

        /// <summary>
        /// Returns a standard, full sized preview image.
        /// </summary>
        /// <param name="entry">The library entry to get preview image for.</param>
        /// <returns>A preview image</returns>
        public static Image GetLibraryPropertyPreviewImage(LibraryEntry entry)
        {
            // Returns null when the entry has no preview.
            Elteno.Dxp.Drawing.SfImage image = Elteno.Dxp.Application.LibraryPreviews.GetLibraryPropertyPreviewImage(entry);
            if (image == null)
            {
                return null;
            }
            return Elteno.Dxp.Drawing.ConversionExtensions.ConvertToSystemDrawing(image, true);
        }
        
        /// <summary>
        /// Resizes an image on disk and returns a bitmap in from that image.
        /// </summary>
        /// <param name="fileName">File to open</param>
        /// <returns>returns a resized bitmap that looks good as a thumbnail</returns>
        public static Drawing_.Image ScaleToPreview(string fileName)
        {
            // The output always has the fixed preview size. The source is scaled to fit inside it
            // and centred, leaving transparent bands.
            Drawing_.Size previewSize = Elteno.Dxp.Application.LibraryPreviews.GetPreviewSize();
            int previewWidth = previewSize.Width;
            int previewHeight = previewSize.Height;
            Bitmap output = null;
            try
            {
                // Invalid sizes, a missing file or data that is not an image throw. The catch
                // below turns all of these into a null result.
                output = new Drawing_.Bitmap(previewWidth, previewHeight);

                // Using a file stream because Image.FromFile locks the file
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                using (Image source = Drawing_.Image.FromStream(fs))
                {
                    // Copying the source DPI keeps DrawImage from rescaling by resolution. The
                    // destination rectangle alone sets the size.
                    output.SetResolution(source.HorizontalResolution, source.VerticalResolution);

                    // Find the correct scale factor (so that the longest side fits) and use it for both dimesions.
                    // This preserves aspect ratio and resizes the image as large as possible within
                    // the constraints.

                    int x = 0;
                    int y = 0;

                    // Compare the ratios to figure out which side is longer.
                    float scaleFactor;
                    // Example: preview 160x120 and source 400x200 give widthRatio 0.4 and
                    // heightRatio 0.6. The smaller ratio, 0.4, is used, so the image becomes
                    // 160x80 with y = (120 - 80) / 2 = 20.
                    float widthRatio = (float) previewWidth / (float) source.Width;
                    float heightRatio = (float) previewHeight / (float) source.Height;
                    if (heightRatio < widthRatio)
                    {
                        // Use the height factor
                        scaleFactor = heightRatio;
                        // Convert.ToInt16 rounds to the nearest value and throws outside the Int16
                        // range. That exception is handled by the catch below.
                        x = (Convert.ToInt16((previewWidth - (source.Width * scaleFactor)) / (2.0f)));
                    }
                    else
                    {
                        // Use the width factor
                        scaleFactor = widthRatio;
                        y = (Convert.ToInt16((previewHeight - (source.Height * scaleFactor)) / (2.0f)));
                    }

                    // Apply the scaling
                    int scaledWidth = (int) (source.Width * scaleFactor);
                    int scaledHeight = (int) (source.Height * scaleFactor);

                    // Draw the new, scaled image (and high quality rendering)
                    using (Graphics graph = Drawing_.Graphics.FromImage(output))
                    {
                        graph.Clear(Color.Transparent);
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graph.DrawImage(source,
                            new Rectangle(x, y, (int) (scaledWidth), (int) (scaledHeight)),
                            new Rectangle(0, 0, source.Width, source.Height),
                            GraphicsUnit.Pixel);
                    }
                }

                // The caller owns the returned bitmap and must dispose it.
                return output;
            }
            catch(Exception ex)
            {
                // The partly built bitmap is released on any failure. The method logs and returns
                // null instead of throwing.
                if (output != null)
                {
                    output.Dispose();
                }

                Log.Error("Failed to scale image to preview.", ex);

                return null;
            }
        }

    }
}
