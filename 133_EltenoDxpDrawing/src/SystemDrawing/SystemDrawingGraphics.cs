/*
 * Adapts a System.Drawing Graphics to the library's graphics interface. Each member unwraps Sf
 * arguments with CastToSystemDrawing, calls the matching Graphics member, and converts enums in
 * both directions. Clip, Transform and Save wrap a new object on every call.
 * DrawHighQualityResizedImage changes quality settings only for the duration of one draw and
 * restores them afterwards. Dispose releases the Graphics only when the wrapper owns it.
 */
namespace Elteno.Dxp.Drawing.SystemDrawing
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Drawing.Interfaces;
    using Elteno.Dxp.Drawing.Internal;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingGraphics : IGraphicsImpl, IImplOwner<Graphics>
    {
        private readonly Graphics impl;
        /// <summary>
        /// When false, Dispose leaves the Graphics open for whoever created it.
        /// </summary>
        private readonly bool ownsImpl;

        public SystemDrawingGraphics(Graphics impl, bool ownsImpl = true)
        {
            this.ownsImpl = ownsImpl;
            this.impl = impl;
        }

        public SfRegion Clip
        {
            // GDI+ returns a copy of the clip region, so editing the returned region changes
            // nothing until it is assigned back.
            get => new SfRegion(new SystemDrawingRegion(this.impl.Clip));
            set => this.impl.Clip = value.CastToSystemDrawing();
        }

        public RectangleF ClipBounds => this.impl.ClipBounds;

        public SfCompositingMode CompositingMode
        {
            get => this.impl.CompositingMode.ToSfCompositingMode();
            set => this.impl.CompositingMode = value.ToCompositingMode();
        }

        public SfCompositingQuality CompositingQuality
        {
            get => this.impl.CompositingQuality.ToSfCompositingQuality();
            set => this.impl.CompositingQuality = value.ToCompositingQuality();
        }

        public float DpiX => this.impl.DpiX;

        public float DpiY => this.impl.DpiY;

        public SfInterpolationMode InterpolationMode
        {
            get => this.impl.InterpolationMode.ToSfInterpolationMode();
            set => this.impl.InterpolationMode = value.ToInterpolationMode();
        }

        public float PageScale
        {
            get => this.impl.PageScale;
            set => this.impl.PageScale = value;
        }

        public SfGraphicsUnit PageUnit
        {
            get => this.impl.PageUnit.ToSfGraphicsUnit();
            set => this.impl.PageUnit = value.ToGraphicsUnit();
        }

        public SfSmoothingMode SmoothingMode
        {
            get => this.impl.SmoothingMode.ToSfSmoothingMode();
            set => this.impl.SmoothingMode = value.ToSmoothingMode();
        }

        public SfTextRenderingHint TextRenderingHint
        {
            get => this.impl.TextRenderingHint.ToSfTextRenderingHint();
            set => this.impl.TextRenderingHint = value.ToTextRenderingHint();
        }

        public SfMatrix Transform
        {
            // Reading gives a copy of the matrix, so changes take effect only when assigned back
            // through the setter.
            get => new SfMatrix(new SystemDrawingMatrix(this.impl.Transform));
            set => this.impl.Transform = value.CastToSystemDrawing();
        }

        public RectangleF VisibleClipBounds => this.impl.VisibleClipBounds;

        Graphics IImplOwner<Graphics>.Impl => this.impl;

        /// <summary>
        /// Identifies this implementation as the System.Drawing backend.
        /// </summary>
        GraphicsBackend IGraphicsBackendAware.ImplBackend => GraphicsBackend.SystemDrawing;

        public void Clear(Color color)
        {
            this.impl.Clear(color);
        }

        public void Dispose()
        {
            if (this.ownsImpl)
            {
                this.impl.Dispose();
            }
        }

        public void DrawArc(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            this.impl.DrawArc(pen.CastToSystemDrawing(), x, y, width, height, startAngle, sweepAngle);
        }

        public void DrawEllipse(SfPen pen, float x, float y, float width, float height)
        {
            this.impl.DrawEllipse(pen.CastToSystemDrawing(), x, y, width, height);
        }

        /// <summary>
        /// Saves compositing quality, interpolation and pixel offset, applies high-quality
        /// settings, and draws through the float DrawImage overload with attributes. The settings
        /// are restored in finally even if drawing throws. A caller-supplied imageAttr keeps the
        /// TileFlipXY wrap mode after the call.
        /// </summary>
        public void DrawHighQualityResizedImage(
            SfImage image,
            RectangleF destRect,
            RectangleF srcRect,
            SfImageAttributes imageAttr,
            SfInterpolationMode interpolationMode,
            SfCompositingQuality? quality)
        {
                SfImageAttributes temporaryImageAttributes = null;
                var storedCompositingQuality = this.impl.CompositingQuality;
                var storedInterpolationMode = this.impl.InterpolationMode;
                var storedPixelOffsetMode = this.impl.PixelOffsetMode;
                try
                {
                    // A null quality falls back to GammaCorrected.
                    this.impl.CompositingQuality = quality.HasValue ? quality.Value.ToCompositingQuality() : System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;
                    this.impl.InterpolationMode = interpolationMode.ToInterpolationMode();
                    // Half offset puts pixel centres at .5 coordinates, which keeps scaled output
                    // from shifting by half a pixel.
                    this.impl.PixelOffsetMode = PixelOffsetMode.Half;

                    if (imageAttr == null)
                    {
                        // Attributes are needed to set the wrap mode. When the caller passes none,
                        // a temporary set is created and tracked for disposal.
                        imageAttr = temporaryImageAttributes = new SfImageAttributes();
                    }

                    // TileFlipXY makes samples taken past the source edge come from mirrored
                    // pixels, so resampled borders do not blend with empty space.
                    imageAttr.CastToSystemDrawing().SetWrapMode(WrapMode.TileFlipXY);

                    this.DrawImage(image, destRect, srcRect, imageAttr);
                }
                finally
                {
                    // Only the attributes created here are disposed; the caller's are left alone.
                    temporaryImageAttributes?.Dispose();

                    this.impl.CompositingQuality = storedCompositingQuality;
                    this.impl.InterpolationMode = storedInterpolationMode;
                    this.impl.PixelOffsetMode = storedPixelOffsetMode;
                }
        }

        /// <summary>
        /// The source rectangle is given in pixels of the image.
        /// </summary>
        public void DrawImage(SfImage image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, SfImageAttributes imageAttr)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), destRect, srcX, srcY, srcWidth, srcHeight, GraphicsUnit.Pixel, imageAttr.CastToSystemDrawing());
        }

        public void DrawImage(SfImage image, float x, float y)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), x, y);
        }

        /// <summary>
        /// Both rectangles are integers and the source is in pixels; the image is scaled to fill
        /// destRect.
        /// </summary>
        public void DrawImage(SfImage image, Rectangle destRect, Rectangle srcRect)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), destRect, srcRect, GraphicsUnit.Pixel);
        }

        public void DrawImage(SfImage image, RectangleF destRect, RectangleF srcRect)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), destRect, srcRect, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// GDI+ takes the destination as three points: upper-left, upper-right and lower-left, with
        /// the fourth implied. For destRectangle (10, 20, 100, 50) the points are (10,20), (110,20)
        /// and (10,70).
        /// </summary>
        public void DrawImage(SfImage image, RectangleF destRectangle, RectangleF srcRect, SfImageAttributes imageAttr)
        {
            var destPointsNormalized = new[]
            {
                new PointF(destRectangle.Left, destRectangle.Top),
                new PointF(destRectangle.Right, destRectangle.Top),
                new PointF(destRectangle.Left, destRectangle.Bottom)
            };

            this.impl.DrawImage(image.CastToSystemDrawingImage(), destPointsNormalized, srcRect, GraphicsUnit.Pixel, imageAttr.CastToSystemDrawing());
        }

        /// <summary>
        /// Scales the whole image to the given width and height.
        /// </summary>
        public void DrawImage(SfImage image, int x, int y, int width, int height)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), x, y, width, height);
        }

        public void DrawImage(SfImage image, float x, float y, float width, float height)
        {
            this.impl.DrawImage(image.CastToSystemDrawingImage(), x, y, width, height);
        }

        public void DrawImage(SfImage image, Point point)
        {
            // Without a size, GDI+ draws the image at its physical size, which depends on the
            // image's resolution, so pixel dimensions may not match.
            this.impl.DrawImage(image.CastToSystemDrawingImage(), point);
        }

        public void DrawLine(SfPen pen, int x1, int y1, int x2, int y2)
        {
            this.impl.DrawLine(pen.CastToSystemDrawing(), x1, y1, x2, y2);
        }

        public void DrawLine(SfPen pen, float x1, float y1, float x2, float y2)
        {
            this.impl.DrawLine(pen.CastToSystemDrawing(), x1, y1, x2, y2);
        }

        public void DrawLines(SfPen pen, PointF[] points)
        {
            this.impl.DrawLines(pen.CastToSystemDrawing(), points);
        }

        public void DrawLines(SfPen pen, Point[] points)
        {
            this.impl.DrawLines(pen.CastToSystemDrawing(), points);
        }

        public void DrawPath(SfPen pen, SfGraphicsPath path)
        {
            this.impl.DrawPath(pen.CastToSystemDrawing(), path.CastToSystemDrawing());
        }

        public void DrawPie(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            this.impl.DrawPie(pen.CastToSystemDrawing(), x, y, width, height, startAngle, sweepAngle);
        }

        public void DrawPolygon(SfPen pen, PointF[] points)
        {
            this.impl.DrawPolygon(pen.CastToSystemDrawing(), points);
        }

        public void DrawRectangle(SfPen pen, float x, float y, float width, float height)
        {
            this.impl.DrawRectangle(pen.CastToSystemDrawing(), x, y, width, height);
        }

        public void DrawRectangle(SfPen pen, Rectangle rect)
        {
            this.impl.DrawRectangle(pen.CastToSystemDrawing(), rect);
        }

        public void DrawString(string s, SfFont font, SfBrush brush, RectangleF layoutRectangle, SfStringFormat format)
        {
            this.impl.DrawString(s, font.CastToSystemDrawing(), brush.CastToSystemDrawing(), layoutRectangle, format.CastToSystemDrawing());
        }

        public void FillEllipse(SfBrush brush, float x, float y, float width, float height)
        {
            this.impl.FillEllipse(brush.CastToSystemDrawing(), x, y, width, height);
        }

        public void FillPath(SfBrush brush, SfGraphicsPath path)
        {
            this.impl.FillPath(brush.CastToSystemDrawing(), path.CastToSystemDrawing());
        }

        public void FillPie(SfBrush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            this.impl.FillPie(brush.CastToSystemDrawing(), x, y, width, height, startAngle, sweepAngle);
        }

        public void FillPolygon(SfBrush brush, PointF[] points)
        {
            this.impl.FillPolygon(brush.CastToSystemDrawing(), points);
        }

        public void FillRectangle(SfBrush brush, float x, float y, float width, float height)
        {
            this.impl.FillRectangle(brush.CastToSystemDrawing(), x, y, width, height);
        }

        public void Flush()
        {
            this.impl.Flush();
        }

        /// <summary>
        /// While the device context is held, the Graphics must not be used; ReleaseHdc must be
        /// called with this handle first.
        /// </summary>
        public IntPtr GetHdc()
        {
            return this.impl.GetHdc();
        }

        public SizeF MeasureString(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat)
        {
            return this.impl.MeasureString(text, font.CastToSystemDrawing(), layoutArea, stringFormat.CastToSystemDrawing());
        }

        public SizeF MeasureString(string text, SfFont font, PointF origin, SfStringFormat stringFormat)
        {
            return this.impl.MeasureString(text, font.CastToSystemDrawing(), origin, stringFormat.CastToSystemDrawing());
        }

        /// <summary>
        /// The out values report how many characters and lines fit within the proposed size.
        /// </summary>
        public SizeF MeasureString(string text, SfFont font, SizeF proposedSizeWidth, SfStringFormat ctxStringFormat, out int fittedCharacters, out int fittedLines)
        {
            return this.impl.MeasureString(text, font.CastToSystemDrawing(), proposedSizeWidth, ctxStringFormat.CastToSystemDrawing(), out fittedCharacters, out fittedLines);
        }

        /// <summary>
        /// GDI+ prepends the matrix to the current transform by default, so it applies before the
        /// existing transform.
        /// </summary>
        public void MultiplyTransform(SfMatrix matrix)
        {
            this.impl.MultiplyTransform(matrix.CastToSystemDrawing());
        }

        public void ReleaseHdc(IntPtr handle)
        {
            this.impl.ReleaseHdc(handle);
        }

        public void ResetTransform()
        {
            this.impl.ResetTransform();
        }

        /// <summary>
        /// Returns to a state from Save; states saved after it are discarded as well.
        /// </summary>
        public void Restore(SfGraphicsState sfState)
        {
            this.impl.Restore(sfState.CastToSystemDrawing());
        }

        /// <summary>
        /// Angle is in degrees and is prepended to the current transform.
        /// </summary>
        public void RotateTransform(float angle)
        {
            this.impl.RotateTransform(angle);
        }

        /// <summary>
        /// Wraps the GraphicsState token GDI+ returns, for use with Restore.
        /// </summary>
        public SfGraphicsState Save()
        {
            return new SfGraphicsState(new SystemDrawingGraphicsState(this.impl.Save()));
        }

        public void ScaleTransform(float sx, float sy)
        {
            this.impl.ScaleTransform(sx, sy);
        }

        /// <summary>
        /// Replaces the current clip with the rectangle rather than intersecting them.
        /// </summary>
        public void SetClip(RectangleF clip)
        {
            this.impl.SetClip(clip);
        }

        public void TranslateTransform(float dx, float dy)
        {
            this.impl.TranslateTransform(dx, dy);
        }
    }
}
