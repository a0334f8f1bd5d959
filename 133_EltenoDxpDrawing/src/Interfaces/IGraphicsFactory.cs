/*
 * A factory for one graphics backend. Each Create method builds a backend implementation object,
 * such as a bitmap, brush, pen, path, region, matrix, metafile, string format or graphics, from
 * plain values or from an existing Sf wrapper. Its properties supply the stock brushes and pens,
 * the font cache and the default string format. Backend names the backend, and
 * SupportedSaveFormats lists the image formats it can write. A drawing surface comes from
 * CreateGraphics(SfImage), so an image or bitmap has to exist before anything can be drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IGraphicsFactory
	{
		GraphicsBackend Backend { get; }
		IBrushesImpl Brushes { get; }
		IFontCache FontCache { get; }
		IPensImpl Pens { get; }
		IStringFormatImpl StringFormatGenericDefault { get; }
		IEnumerable<SfImageFormat> SupportedSaveFormats { get; }

		IBitmapImpl CreateBitmap(int width, int height, SfPixelFormat pixelFormat);
		/// <summary>
		/// Takes pixel memory at intPtr described by width, height, row stride in bytes and format.
		/// For example, a 100-pixel-wide row at 4 bytes per pixel needs a stride of at least 400.
		/// </summary>
		IBitmapImpl CreateBitmap(int width, int height, int stride, SfPixelFormat pixelFormat, nint intPtr);
		IBitmapImpl CreateBitmap(Stream stream);
		IBitmapImpl CreateBitmap(SfImage original);
		IColorMatrixImpl CreateColorMatrix(float[][] matrix);
		IFontFamilyImpl CreateFontFamily(SfFontFamily.Generic genericFont);
		IGraphicsImpl CreateGraphics(SfImage image);
		IImageAttributesImpl CreateImageAttributes();
		/// <summary>
		/// The two-point form returns the richer ILinearGradientBrushImpl, while the rectangle
		/// forms with a gradient mode return only IBrushImpl.
		/// </summary>
		ILinearGradientBrushImpl CreateLinearGradientBrush(PointF point1, PointF point2, Color color1, Color color2);
		IBrushImpl CreateLinearGradientBrush(Rectangle rect, Color color1, Color color2, SfLinearGradientMode linearGradientMode);
		IBrushImpl CreateLinearGradientBrush(RectangleF rect, Color color1, Color color2, SfLinearGradientMode linearGradientMode);
		IMatrixImpl CreateMatrix();
		IMatrixImpl CreateMatrix(float m11, float m12, float m21, float m22, float dx, float dy);
		IMetafileImpl CreateMetafile(string filename);
		/// <summary>
		/// The two longer overloads take a reference device handle, a frame rectangle, an EMF type
		/// and a description, and write to either a file name or a stream.
		/// </summary>
		IMetafileImpl CreateMetafile(string filename, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description);
		IMetafileImpl CreateMetafile(Stream stream, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description);
		IGraphicsPathImpl CreatePath();
		IPenImpl CreatePen(Color color, float width);
		IRegionImpl CreateRegion(Rectangle rectangle);
		IRegionImpl CreateRegion(SfGraphicsPath path);
		IRegionImpl CreateRegion(RectangleF rectangle);
		ISolidBrushImpl CreateSolidBrush(Color color);
		IStringFormatImpl CreateStringFormat();
		IStringFormatImpl CreateStringFormat(SfStringFormat format);
		IStringFormatImpl CreateStringFormat(SfStringFormatFlags formatFlags);
		SfFontFamily GetFamily(string name);
		IImageImpl ImageFromStream(Stream stream);
	}
}
