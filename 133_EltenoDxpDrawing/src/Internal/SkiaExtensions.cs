/*
 * Translates between this library's Sf drawing types and SkiaSharp or RichTextKit types. The
 * CastToSkia overloads call Internals.Get to fetch the Skia object behind an Sf object; the type
 * arguments name the implementation interface, the Skia class and the object returned. Most of
 * these go through Convert, so a null argument yields null. The matrix, region, image attribute,
 * color matrix and bitmap data overloads call Internals.Get directly instead. The ToSf and ToSkia
 * overloads map enums, colors, rectangles and points, and most enum maps throw
 * NotImplementedException for values they do not list.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Skia;
using Elteno.Dxp.Internal;
using SkiaSharp;
using Topten.RichTextKit;

namespace Elteno.Dxp.Drawing.Internal
{
    [DoNotUseOutsideAssembly]
    internal static class SkiaExtensions
    {
        public static SkiaGraphicsState CastToSkia(this SfGraphicsState state)
        {
            return Convert(state, Internals.Get<IGraphicsStateImpl, SkiaGraphicsState, SkiaGraphicsState>);
        }

        public static SKBitmap CastToSkia(this SfImage bitmap)
        {
            // The lambda casts the SfImage to SfBitmap, so a non-null image of another SfImage
            // type throws InvalidCastException; null never reaches the cast because Convert
            // returns first.
            return Convert(bitmap, b => Internals.Get<IBitmapImpl, SkiaBitmap, SKBitmap>((SfBitmap)b));
        }

        public static SKTypeface CastToSkia(this SfFontFamily family)
        {
            return Convert(family, Internals.Get<IFontFamilyImpl, SkiaFontFamily, SKTypeface>);
        }

        public static SKFont CastToSkia(this SfFont font)
        {
            return Convert(font, Internals.Get<IFontImpl, SkiaFont, SKFont>);
        }

        public static SKPath CastToSkia(this SfGraphicsPath path)
        {
            return Convert(path, Internals.Get<IGraphicsPathImpl, SkiaGraphicsPath, SKPath>);
        }

        public static SKPaint CastToSkia(this SfPen pen)
        {
            return Convert(pen, Internals.Get<IPenImpl, SkiaPen, SKPaint>);
        }

        public static SKPaint CastToSkia(this SfBrush pen)
        {
            return Convert(pen, Internals.Get<IBrushImpl, SkiaBrush, SKPaint>);
        }

        public static SKMatrix CastToSkia(this SfMatrix matrix)
        {
            // SKMatrix is a struct, so this cannot go through Convert, whose result type must be a
            // class.
            return Internals.Get<IMatrixImpl, SkiaMatrix, SKMatrix>(matrix);
        }

        public static SKPath CastToSkia(this SfRegion region)
        {
            // There is no Convert step here, so a null region is passed on to Internals.Get as is.
            return Internals.Get<IRegionImpl, SkiaRegion, SKPath>(region);
        }

        public static SkiaImageAttributes CastToSkia(this SfImageAttributes imageAttributes)
        {
            return Internals.Get<IImageAttributesImpl, SkiaImageAttributes, SkiaImageAttributes>(imageAttributes);
        }

        public static float[] CastToSkia(this SfColorMatrix matrix)
        {
            return Internals.Get<IColorMatrixImpl, SkiaColorMatrix, float[]>(matrix);
        }

        public static SkiaBitmapData CastToSkia(this SfBitmapData data)
        {
            return Internals.Get<IBitmapDataImpl, SkiaBitmapData, SkiaBitmapData>(data);
        }

        public static Color ToSf(this SKColor color)
        {
            // Color.FromArgb takes alpha first, while the reverse map in ToSkia passes alpha last
            // to the SKColor constructor.
            return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
        }

        public static RectangleF ToSf(this SKRect rect)
        {
            // SKRect stores edges, while RectangleF stores origin and size: SKRect(10, 20, 50, 80)
            // becomes RectangleF(10, 20, 40, 60).
            return new RectangleF(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public static SfLineJoin ToSf(this SKStrokeJoin join)
        {
            switch (join)
            {
                case SKStrokeJoin.Bevel:
                    return SfLineJoin.Bevel;
                case SKStrokeJoin.Round:
                    return SfLineJoin.Round;
                case SKStrokeJoin.Miter:
                    return SfLineJoin.Miter;
            }

            // Reached only for a join value outside the three cases above.
            throw new NotImplementedException();
        }

        public static SfLineCap ToSf(this SKStrokeCap join)
        {
            switch (join)
            {
                // Skia's Butt cap ends the stroke at the endpoint, which is what Flat means for
                // the Sf cap.
                case SKStrokeCap.Butt:
                    return SfLineCap.Flat;
                case SKStrokeCap.Round:
                    return SfLineCap.Round;
                case SKStrokeCap.Square:
                    return SfLineCap.Square;
            }

            throw new NotImplementedException();
        }

        public static SfImageFormat ToSf(this SKEncodedImageFormat skFormat)
        {
            switch (skFormat)
            {
                case SKEncodedImageFormat.Bmp:
                    return SfImageFormat.Bmp;
                case SKEncodedImageFormat.Gif:
                    return SfImageFormat.Gif;
                case SKEncodedImageFormat.Png:
                    return SfImageFormat.Png;
                case SKEncodedImageFormat.Jpeg:
                    return SfImageFormat.Jpeg;
                case SKEncodedImageFormat.Ico:
                    return SfImageFormat.Icon;
                // Formats other than the five listed map to NotSupported rather than throwing,
                // unlike the other enum maps here.
                default:
                    return SfImageFormat.NotSupported;
            }
        }

        /// <summary>
        /// Converts to skia.
        /// </summary>
        /// <param name="alignment">Alignment</param>
        /// <returns>Result</returns>
        public static Topten.RichTextKit.TextAlignment ToSkia(this SfStringAlignment alignment)
        {
            // Near and Far become Left and Right; any value not listed throws
            // NotImplementedException naming the value.
            switch (alignment)
            {
                case SfStringAlignment.Near:
                    return Topten.RichTextKit.TextAlignment.Left;
                case SfStringAlignment.Far:
                    return Topten.RichTextKit.TextAlignment.Right;
                case SfStringAlignment.Center:
                    return Topten.RichTextKit.TextAlignment.Center;
                default:
                    throw new NotImplementedException($"{nameof(alignment)} {alignment}");
            }
        }

        public static SKStrokeJoin ToSkia(this SfLineJoin join)
        {
            switch (join)
            {
                case SfLineJoin.Bevel:
                    return SKStrokeJoin.Bevel;
                case SfLineJoin.Round:
                    return SKStrokeJoin.Round;
                case SfLineJoin.Miter:
                    return SKStrokeJoin.Miter;
            }

            throw new NotImplementedException();
        }

        public static SKStrokeCap ToSkia(this SfLineCap join)
        {
            switch (join)
            {
                case SfLineCap.Flat:
                    return SKStrokeCap.Butt;
                case SfLineCap.Round:
                    return SKStrokeCap.Round;
                case SfLineCap.Square:
                    return SKStrokeCap.Square;
            }

            throw new NotImplementedException();
        }

        public static SKColor ToSkia(this Color color)
        {
            return new SKColor(color.R, color.G, color.B, color.A);
        }

        public static SKRect ToSkia(this RectangleF rect)
        {
            // SKRect takes left, top, right and bottom, so size turns back into edges:
            // RectangleF(10, 20, 40, 60) becomes SKRect(10, 20, 50, 80).
            return new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public static SKPoint ToSkia(this PointF point)
        {
            return new SKPoint(point.X, point.Y);
        }

        public static SKRectI ToSkia(this Rectangle rect)
        {
            return new SKRectI(rect.X, rect.Y, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Returns true with the matching Skia format for Jpeg and Png only. Any other format
        /// returns false with skiaFormat set to Bmp, so callers must check the result.
        /// </summary>
        public static bool ToSkiaSaveFormat(this SfImageFormat format, out SKEncodedImageFormat skiaFormat)
        {
            if (Equals(format, SfImageFormat.Jpeg))
            {
                skiaFormat = SKEncodedImageFormat.Jpeg;
                return true;
            }

            if (Equals(format, SfImageFormat.Png))
            {
                skiaFormat = SKEncodedImageFormat.Png;
                return true;
            }

            skiaFormat = SKEncodedImageFormat.Bmp;
            return false;
        }

        public static SKPoint[] ToSkia(this PointF[] points)
        {
            // The output keeps the input's length and order, and an empty array yields an empty
            // array.
            SKPoint[] result = new SKPoint[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                PointF point = points[i];
                result[i] = new SKPoint(point.X, point.Y);
            }

            return result;
        }

        public static SKPoint[] ToSkia(this Point[] points)
        {
            SKPoint[] result = new SKPoint[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                Point point = points[i];
                // Integer coordinates widen to float for SKPoint.
                result[i] = new SKPoint(point.X, point.Y);
            }

            return result;
        }

        public static SKPoint ToSkia(this Point point)
        {
            return new SKPoint(point.X, point.Y);
        }

        public static (SKColorType, SKAlphaType) ToSkia(this SfPixelFormat pixelFormat)
        {
            // Both Sf formats are 32-bit BGRA in memory; they differ only in whether color is
            // premultiplied by alpha, which the Skia alpha type records.
            switch (pixelFormat)
            {
                case SfPixelFormat.Format32bppArgb:
                    return (SKColorType.Bgra8888, SKAlphaType.Unpremul);
                case SfPixelFormat.Format32bppPArgb:
                    return (SKColorType.Bgra8888, SKAlphaType.Premul);
            }

            throw new NotImplementedException();
        }

        public static SKBlendMode ToSkia(this SfCompositingMode compositingMode)
        {
            switch (compositingMode)
            {
                case SfCompositingMode.SourceOver:
                    return SKBlendMode.SrcOver;
                case SfCompositingMode.SourceCopy:
                    // SourceCopy overwrites the destination, which Skia calls Src, while
                    // SourceOver blends as SrcOver.
                    return SKBlendMode.Src;
                default:
                    throw new NotImplementedException();
            }
        }

        public static SKFontStyle ToSkFontStyle(this SfFontStyle fontStyle)
        {
            // Only Bold and Italic carry over; Underline and Strikeout are dropped, so Bold |
            // Underline yields Bold.
            SKFontStyle style = SKFontStyle.Normal;

            // The combined case is tested first; otherwise Bold | Italic would stop at the Italic
            // branch and lose the weight.
            if (fontStyle.HasFlag(SfFontStyle.Italic) && fontStyle.HasFlag(SfFontStyle.Bold))
            {
                style = SKFontStyle.BoldItalic;
            }
            else if (fontStyle.HasFlag(SfFontStyle.Italic))
            {
                style = SKFontStyle.Italic;
            }
            else if (fontStyle.HasFlag(SfFontStyle.Bold))
            {
                style = SKFontStyle.Bold;
            }

            return style;
        }

        public static SfFontStyle ToSfFontStyle(this SKFontStyle fontStyle)
        {
            SfFontStyle style = SfFontStyle.Regular;

            // Any non-upright slant, including oblique, counts as italic.
            if (fontStyle.Slant != SKFontStyleSlant.Upright)
            {
                style |= SfFontStyle.Italic;
            }

            // Weight must exceed Normal (400): Medium at 500 becomes Bold, while Normal or lighter
            // stays Regular.
            if (fontStyle.Weight > (int)SKFontStyleWeight.Normal)
            {
                style |= SfFontStyle.Bold;
            }

            return style;
        }

        private static TTo Convert<TTo, TFrom>(TFrom value, Func<TFrom, TTo> converter)
            where TTo : class
        {
            // Null input returns null without calling the converter; the class constraint on TTo
            // is what allows returning null.
            if (value == null)
            {
                return null;
            }

            return converter(value);
        }
    }
}
