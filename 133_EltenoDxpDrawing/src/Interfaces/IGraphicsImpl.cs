/*
 * Backend drawing surface modelled on System.Drawing's Graphics. Its state properties (clip,
 * transform, page unit and scale, smoothing, interpolation, compositing and text hints) govern how
 * later Draw, Fill and MeasureString calls render and measure. Save captures that state as an
 * SfGraphicsState, and Restore returns to it. GetHdc hands out a native device handle that
 * ReleaseHdc takes back.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
    [DoNotUseOutsideAssembly]
    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    internal interface IGraphicsImpl : IDisposable, IGraphicsBackendAware
    {
        SfRegion Clip { get; set; }

        RectangleF ClipBounds { get; }

        SfCompositingMode CompositingMode { get; set; }

        SfCompositingQuality CompositingQuality { get; set; }

        float DpiX { get; }

        float DpiY { get; }

        SfInterpolationMode InterpolationMode { get; set; }

        float PageScale { get; set; }

        SfGraphicsUnit PageUnit { get; set; }

        SfSmoothingMode SmoothingMode { get; set; }

        SfTextRenderingHint TextRenderingHint { get; set; }

        SfMatrix Transform { get; set; }

        RectangleF VisibleClipBounds { get; }

        void Clear(Color color);

        void DrawArc(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle);

        void DrawEllipse(SfPen pen, float x, float y, float width, float height);

        /// <summary>
        /// This overload takes the source area as four ints, with attributes such as a colour
        /// matrix applied while drawing.
        /// </summary>
        void DrawImage(SfImage image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, SfImageAttributes imageAttr);

        void DrawImage(SfImage image, float x, float y);

        void DrawImage(SfImage image, Rectangle destRect, Rectangle srcRect);
        void DrawImage(SfImage image, RectangleF destRect, RectangleF srcRect);

        void DrawImage(SfImage image, RectangleF destRect, RectangleF srcRect, SfImageAttributes imageAttr);

        void DrawImage(SfImage image, int x, int y, int width, int height);

        void DrawImage(SfImage image, float x, float y, float width, float height);

        void DrawImage(SfImage image, Point point);

        /// <summary>
        /// Interpolation and compositing quality are given per call here instead of through the
        /// properties; a null compositingQuality passes no quality choice.
        /// </summary>
        void DrawHighQualityResizedImage(SfImage image, RectangleF destRect, RectangleF srcRect, SfImageAttributes imageAttr, SfInterpolationMode interpolationMode, SfCompositingQuality? compositingQuality);

        void DrawLine(SfPen pen, int x1, int y1, int x2, int y2);

        void DrawLine(SfPen pen, float x1, float y1, float x2, float y2);

        void DrawLines(SfPen pen, Point[] points);

        void DrawLines(SfPen pen, PointF[] points);

        void DrawPath(SfPen pen, SfGraphicsPath path);

        void DrawPie(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle);

        void DrawPolygon(SfPen pen, PointF[] points);

        void DrawRectangle(SfPen pen, float x, float y, float width, float height);
        void DrawRectangle(SfPen pen, Rectangle rect);

        /// <summary>
        /// Lays the text out inside layoutRectangle, following the format's alignment, trimming and
        /// flags.
        /// </summary>
        void DrawString(string s, SfFont font, SfBrush brush, RectangleF layoutRectangle, SfStringFormat format);

        void FillEllipse(SfBrush brush, float x, float y, float width, float height);

        void FillPath(SfBrush brush, SfGraphicsPath path);

        void FillPie(SfBrush brush, float x, float y, float width, float height, float startAngle, float sweepAngle);

        void FillPolygon(SfBrush brush, PointF[] points);

        void FillRectangle(SfBrush brush, float x, float y, float width, float height);

        void Flush();

        nint GetHdc();

        /// <summary>
        /// Measures text within a bounded layout size, while the next overload measures from a
        /// starting point with no bounds.
        /// </summary>
        SizeF MeasureString(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat);
        
        SizeF MeasureString(string text, SfFont font, PointF origin, SfStringFormat stringFormat);

        /// <summary>
        /// Also returns, through out parameters, how many characters and lines fit in the proposed
        /// size, which lets a caller find where the text must be cut.
        /// </summary>
        SizeF MeasureString(string text, SfFont font, SizeF proposedSizeWidth, SfStringFormat ctxStringFormat, out int fittedCharacters, out int fittedLines);

        /// <summary>
        /// MultiplyTransform, ResetTransform, RotateTransform, ScaleTransform and
        /// TranslateTransform change the same matrix that Transform gets and sets.
        /// </summary>
        void MultiplyTransform(SfMatrix matrix);

        void ReleaseHdc(nint handle);

        void ResetTransform();

        void Restore(SfGraphicsState sfState);

        void RotateTransform(float angle);

        /// <summary>
        /// The returned state is what Restore takes back, so any clip or transform changes made
        /// between the two calls can be undone.
        /// </summary>
        SfGraphicsState Save();

        void ScaleTransform(float sx, float sy);

        void SetClip(RectangleF clip);

        void TranslateTransform(float dx, float dy);
    }
}
