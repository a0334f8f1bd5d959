/*
 * Counterpart of the Skia casts for the System.Drawing backend. Each CastToSystemDrawing overload
 * fetches the GDI+ object behind an Sf object through Internals.Get, naming the SystemDrawing
 * implementation class and the System.Drawing type returned. Every overload goes through Convert,
 * so a null argument yields null and Internals.Get is never called with null. Images use the
 * separately named CastToSystemDrawingImage.
 */
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Internal
{
    [DoNotUseOutsideAssembly]
    internal static class SystemDrawingExtensions
    {
        public static System.Drawing.Imaging.ColorMatrix CastToSystemDrawing(this SfColorMatrix state)
        {
            return Convert(state,
                Internals.Get<IColorMatrixImpl, SystemDrawingColorMatrix, System.Drawing.Imaging.ColorMatrix>);
        }

        public static System.Drawing.Imaging.ImageAttributes CastToSystemDrawing(this SfImageAttributes attributes)
        {
            return Convert(attributes,
                Internals.Get<IImageAttributesImpl, SystemDrawingImageAttributes,
                    System.Drawing.Imaging.ImageAttributes>);
        }

        public static System.Drawing.Drawing2D.GraphicsState CastToSystemDrawing(this SfGraphicsState state)
        {
            return Convert(state, Internals
                .Get<IGraphicsStateImpl, SystemDrawingGraphicsState, System.Drawing.Drawing2D.GraphicsState>);
        }

        public static System.Drawing.Drawing2D.GraphicsPath CastToSystemDrawing(this SfGraphicsPath path)
        {
            return Convert(path,
                Internals.Get<IGraphicsPathImpl, SystemDrawingGraphicsPath, System.Drawing.Drawing2D.GraphicsPath>);
        }

        public static System.Drawing.Brush CastToSystemDrawing(this SfBrush brush)
        {
            return Convert(brush,
                Internals.Get<IBrushImpl, SystemDrawingBrush, System.Drawing.Brush>);
        }

        public static System.Drawing.Pen CastToSystemDrawing(this SfPen pen)
        {
            return Convert(pen,
                Internals.Get<IPenImpl, SystemDrawingPen, System.Drawing.Pen>);
        }

        public static System.Drawing.Graphics CastToSystemDrawing(this SfGraphics graphics)
        {
            return Convert(graphics,
                Internals.Get<IGraphicsImpl, SystemDrawingGraphics, System.Drawing.Graphics>);
        }

        public static System.Drawing.Font CastToSystemDrawing(this SfFont font)
        {
            return Convert(font,
                Internals.Get<IFontImpl, SystemDrawingFont, System.Drawing.Font>);
        }

        public static System.Drawing.StringFormat CastToSystemDrawing(this SfStringFormat format)
        {
            return Convert(format,
                Internals.Get<IStringFormatImpl, SystemDrawingStringFormat, System.Drawing.StringFormat>);
        }

        /// <summary>
        /// System.Drawing's Matrix is a class, so unlike the struct SKMatrix on the Skia side it
        /// can go through Convert and pass null through.
        /// </summary>
        public static System.Drawing.Drawing2D.Matrix CastToSystemDrawing(this SfMatrix matrix)
        {
            return Convert(matrix,
                Internals.Get<IMatrixImpl, SystemDrawingMatrix, System.Drawing.Drawing2D.Matrix>);
        }

        public static System.Drawing.FontFamily CastToSystemDrawing(this SfFontFamily family)
        {
            return Convert(family,
                Internals.Get<IFontFamilyImpl, SystemDrawingFontFamily, System.Drawing.FontFamily>);
        }

        /// <summary>
        /// Region is also routed through Convert here, whereas the Skia region cast calls
        /// Internals.Get directly.
        /// </summary>
        public static System.Drawing.Region CastToSystemDrawing(this SfRegion region)
        {
            return Convert(region,
                Internals.Get<IRegionImpl, SystemDrawingRegion, System.Drawing.Region>);
        }

        /// <summary>
        /// Works on any SfImage through IImageImpl rather than requiring an SfBitmap as the Skia
        /// image cast does.
        /// </summary>
        public static System.Drawing.Image CastToSystemDrawingImage(this SfImage image)
        {
            return Convert(image,
                Internals.Get<IImageImpl, SystemDrawingImage, System.Drawing.Image>);
        }

        /// <summary>
        /// Same null rule as the Skia Convert: null in means null out, with the converter skipped.
        /// </summary>
        private static TTo Convert<TTo, TFrom>(TFrom value, Func<TFrom, TTo> converter)
            where TTo : class
        {
            if (value == null)
            {
                return null;
            }

            return converter(value);
        }
    }
}
