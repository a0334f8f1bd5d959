/*
 * Implements the System.Drawing backend's factory: each Create method builds the matching
 * System.Drawing object and returns it inside the wrapper type the rest of the library works with.
 * Library-side inputs such as SfImage, SfGraphicsPath and the Sf enums are unwrapped or converted
 * first. The factory holds three pieces of shared state that outlive single calls: the
 * process-wide font cache, a brush set and a pen set. Font family lookups made through this
 * factory go to that shared cache.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A factory for creating System.Drawing objects.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingGraphicsFactory : IGraphicsFactory
    {
        /// <summary>
        /// Created once per factory in the constructor and returned as-is by the Brushes property,
        /// so repeated reads give the same object.
        /// </summary>
        private readonly BrushesImpl brushes;
        /// <summary>
        /// Points at the singleton cache, so every factory instance shares the same font families.
        /// </summary>
        private readonly SystemDrawingFontCache fontCache;
        /// <summary>
        /// Every SystemDrawingPens instance reads the same per-thread static dictionary. Pens
        /// cached on one thread are therefore shared by all factories on that thread, but not with
        /// other threads.
        /// </summary>
        private readonly PensImpl pens;

        public SystemDrawingGraphicsFactory()
        {
            // Uses the shared Instance rather than a new cache, so families looked up through one
            // factory are seen by all of them.
            this.fontCache = SystemDrawingFontCache.Instance;
            this.brushes = new SystemDrawingBrushes();
            this.pens = new SystemDrawingPens();
        }

        /// <summary>
        /// This is an iterator, so the platform check runs again on every enumeration rather than
        /// once. On Windows it yields five formats (Gif, Jpeg, Png, Bmp, Tiff); on any other OS it
        /// yields only the first three.
        /// </summary>
        public IEnumerable<SfImageFormat> SupportedSaveFormats
        {
            get
            {
                yield return SfImageFormat.Gif;
                yield return SfImageFormat.Jpeg;
                yield return SfImageFormat.Png;
                // Bmp and Tiff are offered as save formats only when the process runs on Windows.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    yield return SfImageFormat.Bmp;
                    yield return SfImageFormat.Tiff;
                }
            }
        }

        /// <inheritdoc />
        public GraphicsBackend Backend => GraphicsBackend.SystemDrawing;

        /// <inheritdoc />
        public IBrushesImpl Brushes => this.brushes;

        /// <inheritdoc />
        public IFontCache FontCache => this.fontCache;

        /// <inheritdoc />
        public IPensImpl Pens => this.pens;

        /// <inheritdoc />
        public IStringFormatImpl StringFormatGenericDefault => SystemDrawingStringFormat.GenericDefault;

        /// <inheritdoc />
        public IBitmapImpl CreateBitmap(int width, int height, SfPixelFormat pixelFormat)
        {
            return new SystemDrawingBitmap(width, height, pixelFormat);
        }

        /// <inheritdoc />
        public IBitmapImpl CreateBitmap(
            int width,
            int height,
            int stride,
            SfPixelFormat pixelFormat,
            nint intPtr)
        {
            return new SystemDrawingBitmap(width, height, stride, pixelFormat, intPtr);
        }

        /// <inheritdoc />
        public IBitmapImpl CreateBitmap(Stream stream)
        {
            return new SystemDrawingBitmap(stream);
        }

        /// <inheritdoc />
        public IBitmapImpl CreateBitmap(SfImage original)
        {
            return new SystemDrawingBitmap(original);
        }

        /// <inheritdoc />
        public IColorMatrixImpl CreateColorMatrix(float[][] matrix)
        {
            return new SystemDrawingColorMatrix(matrix);
        }

        /// <inheritdoc />
        public IFontFamilyImpl CreateFontFamily(SfFontFamily.Generic genericFont)
        {
            // Only the Serif and SansSerif generic families are mapped to GDI+ generic families.
            switch (genericFont)
            {
                case SfFontFamily.Generic.Serif:
                    return new SystemDrawingFontFamily(System.Drawing.FontFamily.GenericSerif);
                case SfFontFamily.Generic.SansSerif:
                    return new SystemDrawingFontFamily(System.Drawing.FontFamily.GenericSansSerif);
                // Any other Generic value throws, and the exception carries the rejected value.
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(genericFont), genericFont, null);
            }
        }

        /// <inheritdoc />
        public IGraphicsImpl CreateGraphics(SfImage image)
        {
            // The Graphics object is created from the underlying System.Drawing image, so drawing
            // through it changes that image directly. GDI+ refuses to create a Graphics for images
            // with an indexed pixel format, and in that case this call throws.
            return new SystemDrawingGraphics(
                System.Drawing.Graphics.FromImage(image.CastToSystemDrawingImage()),
                true);
        }

        /// <inheritdoc />
        public IImageAttributesImpl CreateImageAttributes()
        {
            return new SystemDrawingImageAttributes();
        }

        /// <inheritdoc />
        public ILinearGradientBrushImpl CreateLinearGradientBrush(
            PointF point1,
            PointF point2,
            Color color1,
            Color color2)
        {
            // The point overload returns the richer ILinearGradientBrushImpl, while the two
            // rectangle overloads below return only IBrushImpl. All three wrap the same brush
            // type.
            return new SystemDrawingLinearGradientBrush(new LinearGradientBrush(point1, point2, color1, color2));
        }

        /// <inheritdoc />
        public IBrushImpl CreateLinearGradientBrush(
            Rectangle rect,
            Color color1,
            Color color2,
            SfLinearGradientMode linearGradientMode)
        {
            return new SystemDrawingLinearGradientBrush(
                new LinearGradientBrush(rect, color1, color2, SystemDrawingEnumConverter.ToLinearGradientMode(linearGradientMode)));
        }
        
        /// <inheritdoc />
        public IBrushImpl CreateLinearGradientBrush(RectangleF rect, Color color1, Color color2, SfLinearGradientMode linearGradientMode)
        {
            return new SystemDrawingLinearGradientBrush(new LinearGradientBrush(rect, color1, color2, SystemDrawingEnumConverter.ToLinearGradientMode(linearGradientMode)));
        }

        /// <inheritdoc />
        public IMatrixImpl CreateMatrix()
        {
            // A parameterless GDI+ Matrix is the identity, so transforming (3, 4) with it gives
            // (3, 4).
            return new SystemDrawingMatrix(new Matrix());
        }

        /// <inheritdoc />
        public IMatrixImpl CreateMatrix(float m11, float m12, float m21, float m22, float dx, float dy)
        {
            // Arguments follow GDI+ element order. For example, (1, 0, 0, 1, 10, 5) leaves scale
            // and rotation unchanged and moves (0, 0) to (10, 5).
            return new SystemDrawingMatrix(new Matrix(m11, m12, m21, m22, dx, dy));
        }

        /// <inheritdoc />
        public IMetafileImpl CreateMetafile(string filename)
        {
            return new SystemDrawingMetafile(filename);
        }

        /// <inheritdoc />
        public IMetafileImpl CreateMetafile(string filename, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description)
        {
            return new SystemDrawingMetafile(filename, referenceHdc, frameRect, type, description);
        }

        /// <inheritdoc />
        public IMetafileImpl CreateMetafile(Stream stream, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description)
        {
            return new SystemDrawingMetafile(stream, referenceHdc, frameRect, type, description);
        }

        /// <inheritdoc />
        public IGraphicsPathImpl CreatePath()
        {
            return new SystemDrawingGraphicsPath();
        }

        /// <inheritdoc />
        public IPenImpl CreatePen(Color color, float width)
        {
            return new SystemDrawingPen(color, width);
        }

        /// <inheritdoc />
        public IRegionImpl CreateRegion(Rectangle rectangle)
        {
            return new SystemDrawingRegion(new Region(rectangle));
        }

        /// <inheritdoc />
        public IRegionImpl CreateRegion(SfGraphicsPath path)
        {
            // The region is built from the GraphicsPath held inside the SfGraphicsPath wrapper.
            return new SystemDrawingRegion(new Region(path.CastToSystemDrawing()));
        }

        /// <inheritdoc />
        public IRegionImpl CreateRegion(RectangleF rectangle)
        {
            return new SystemDrawingRegion(new Region(rectangle));
        }

        /// <inheritdoc />
        public ISolidBrushImpl CreateSolidBrush(Color color)
        {
            return new SystemDrawingSolidBrush(color);
        }

        /// <inheritdoc />
        public IStringFormatImpl CreateStringFormat()
        {
            return new SystemDrawingStringFormat();
        }

        /// <inheritdoc />
        public IStringFormatImpl CreateStringFormat(SfStringFormat format)
        {
            return new SystemDrawingStringFormat(format);
        }

        /// <inheritdoc />
        public IStringFormatImpl CreateStringFormat(SfStringFormatFlags formatFlags)
        {
            return new SystemDrawingStringFormat(formatFlags);
        }

        /// <inheritdoc />
        public SfFontFamily GetFamily(string name)
        {
            // Delegates to the shared singleton cache, so the result matches what any other
            // factory returns for the same name.
            return this.fontCache.GetFamily(name);
        }

        /// <inheritdoc />
        public IImageImpl ImageFromStream(Stream stream)
        {
            // GDI+ keeps reading from the source stream for the lifetime of an image loaded this
            // way, so the caller must keep the stream open until the image is disposed. WrapImage
            // turns a Bitmap into a bitmap wrapper and a Metafile into a metafile wrapper, and
            // throws NotSupportedException for any other Image type.
            return SystemDrawingImage.WrapImage(Image.FromStream(stream));
        }
    }
}
