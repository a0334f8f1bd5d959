/*
 * Produces new bitmaps from existing images with GDI+: either a faded copy of one image, or a base
 * image with a second image drawn over it at one of nine alignment positions. MakeTransparent
 * draws the source through an ImageAttributes from CreateTransparencyAdjustment, whose color
 * matrix scales only the alpha channel. OverlayImage draws the base at the origin and then the
 * overlay at an offset worked out from the alignment. Both return a new Bitmap that the caller
 * owns and must dispose, and neither changes its input images.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Stateless helpers that keep no reference to the images they are given and never dispose
    /// them.
    /// </summary>
    internal static class ImageUtility
    {
        /// <summary>
        /// Returns a bitmap of the same pixel size with every pixel's alpha multiplied by alpha, so
        /// 1 keeps the image as it is and 0 makes it fully transparent; for example, an opaque
        /// pixel (alpha 255) drawn with alpha 0.25 comes out with alpha of about 64.
        /// </summary>
        public static Image MakeTransparent(Image image, float alpha)
        {
            Robustness.ValidateArgumentNotNull("image", image);
            Robustness.ValidateArgumentRange("alpha", 0.0, 1.0, alpha);

            // A new Bitmap starts fully transparent, so the faded source is drawn onto an empty
            // surface rather than blended over existing pixels.
            var result = new Bitmap(image.Width, image.Height);
            result.SetResolution(image.VerticalResolution, image.HorizontalResolution);
            // The ImageAttributes and the Graphics are disposed as soon as drawing ends, and only
            // the result bitmap outlives the call.
            using (var imgAttributes = CreateTransparencyAdjustment(alpha))
                using (var graphics = Graphics.FromImage(result))
                    graphics.DrawImage(
                        image,
                        new Rectangle(0, 0, image.Width, image.Height),
                        0,
                        0,
                        image.Width,
                        image.Height,
                        GraphicsUnit.Pixel,
                        imgAttributes);
            return result;
        }

        /// <summary>
        /// The result is as large as the larger of the two images in each dimension; the overlay is
        /// placed relative to the base image's size, and any area covered by neither image stays
        /// transparent.
        /// </summary>
        public static Image OverlayImage(Image baseImage, Image imageToOverlay, ContentAlignment alignment = ContentAlignment.TopLeft)
        {
            Robustness.ValidateArgumentNotNull("baseImage", baseImage);
            Robustness.ValidateArgumentNotNull("imageToOverlay", imageToOverlay);

            using (ImageAttributes imgAttributes = new ImageAttributes())
            {
                var result = new Bitmap(Math.Max(baseImage.Width, imageToOverlay.Width), Math.Max(baseImage.Height, imageToOverlay.Height));

                result.SetResolution(baseImage.VerticalResolution, baseImage.HorizontalResolution);

                using (Graphics graphics = Graphics.FromImage(result))
                {
                    float yTop = 0;
                    // Offsets for all three rows and columns are computed up front and the switch
                    // picks one of each; for example, a 17x9 base with a 10x4 overlay gives
                    // xCenter 3.5, xRight 7, yMiddle 2.5 and yBottom 5.
                    float yMiddle = baseImage.Height / 2.0f - imageToOverlay.Height / 2.0f;
                    float yBottom = baseImage.Height - imageToOverlay.Height;
                    float xLeft = 0;
                    float xCenter = baseImage.Width / 2.0f - imageToOverlay.Width / 2.0f;
                    float xRight = baseImage.Width - imageToOverlay.Width;

                    // An alignment value that matches no case leaves both offsets at zero, so the
                    // overlay lands in the top-left corner.
                    float x = 0.0f;
                    float y = 0.0f;
                    switch (alignment)
                    {
                        case ContentAlignment.BottomCenter:
                            y = yBottom;
                            x = xCenter;
                            break;
                        case ContentAlignment.BottomLeft:
                            y = yBottom;
                            x = xLeft;
                            break;
                        case ContentAlignment.BottomRight:
                            y = yBottom;
                            x = xRight;
                            break;
                        case ContentAlignment.MiddleCenter:
                            y = yMiddle;
                            x = xCenter;
                            break;
                        case ContentAlignment.MiddleLeft:
                            y = yMiddle;
                            x = xLeft;
                            break;
                        case ContentAlignment.MiddleRight:
                            y = yMiddle;
                            x = xRight;
                            break;
                        case ContentAlignment.TopCenter:
                            y = yTop;
                            x = xCenter;
                            break;
                        case ContentAlignment.TopLeft:
                            y = yTop;
                            x = xLeft;
                            break;
                        case ContentAlignment.TopRight:
                            y = yTop;
                            x = xRight;
                            break;
                    }

                    // The int casts truncate toward zero, so the centered example's 3.5 and 2.5
                    // become pixel offsets 3 and 2.
                    Rectangle rectangle = new Rectangle((int)(x + 0.0f), (int)(y + 0.0f), imageToOverlay.Width, imageToOverlay.Height);
                    graphics.DrawImage(baseImage, 0.0f, 0.0f);
                    graphics.DrawImage(
                        imageToOverlay,
                        rectangle,
                        0,
                        0,
                        imageToOverlay.Width,
                        imageToOverlay.Height,
                        GraphicsUnit.Pixel,
                        imgAttributes);

                    return result;
                }
            }
        }

        /// <summary>
        /// Builds a 5x5 color matrix that is the identity except for the alpha-to-alpha entry, so
        /// red, green and blue pass through unchanged and only opacity is scaled; the caller must
        /// dispose the returned ImageAttributes.
        /// </summary>
        private static ImageAttributes CreateTransparencyAdjustment(float alpha)
        {
            float[][] matrix = new float[][]
            {
                new float[] {1, 0, 0, 0, 0},
                new float[] {0, 1, 0, 0, 0},
                new float[] {0, 0, 1, 0, 0},
                new float[] {0, 0, 0, alpha, 0},
                new float[] {0, 0, 0, 0, 1}
            };

            var result = new ImageAttributes();
            result.SetColorMatrix(new ColorMatrix(matrix), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            return result;
        }
    }
}
