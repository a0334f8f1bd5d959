using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using SkiaSharp;

using Topten.RichTextKit;
using IEltenoImage = Elteno.Dxp.Drawing.SfImage;
using IEltenoMetaFile = Elteno.Dxp.Drawing.SfMetafile;

namespace Elteno.Dxp.Drawing.Skia
{
    /// <summary>
    /// Contains the harness for connecting between the IGraphicsImpl interface
    /// specification in Elteno, and the implementation in SkiaSharp.
    /// </summary>
    /// <remarks>
    /// NOTE: This is double-wrapped; in addition to the Graphics object that is itself
    /// a wrapper operating on top of this class, this is also a wrapper around the
    /// SkiaSharp SKCanvas class, which performs the underlying work. In order to have 
    /// some level of control over the canvas, we're doing our transform and clip handling
    /// ourselves in the class below.
    ///
    /// SkiaSharp.SKMatrix.CreateScaleTranslation(1, 1, 0.5f, 0.5f) is used to handle the
    /// "off by a half pixel" locations where the Skia implementation draws the canvas
    /// differently than the GDI+ implementation the plots were originally designed to be
    /// rendered with.
    /// </remarks>
    [DoNotUseOutsideAssembly]
    internal sealed partial class SkiaGraphics : IGraphicsImpl, IDisposable, IGraphicsBackendAware
    {
        private const float LineHeightMultiplier = 1.2f;
        private const float PartialLineCutoff = 0.5f;

        /// <summary>
        /// Shifting everything by half a pixel places strokes on pixel centres, matching GDI+ pixel
        /// placement.
        /// </summary>
        private static readonly SKMatrix halfPixelMatrix = SKMatrix.CreateScaleTranslation(1f, 1f, 0.5f, 0.5f);
        private readonly SKCanvas impl;
        private readonly SKSurface surface;
        private readonly List<SkiaGraphicsState> savedStates = new List<SkiaGraphicsState>();
        private SKMatrix transform = SKMatrix.Identity;
        private bool? isOffset;
        private SKSamplingOptions samplingOptions = SamplingOptions.MediumQuality;
        private SfInterpolationMode interpolationMode = SfInterpolationMode.Bilinear;

        private static class SamplingOptions
        {
            public static readonly SKSamplingOptions HighQuality = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
            public static readonly SKSamplingOptions MediumQuality = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest);
            public static readonly SKSamplingOptions NearestNeighbor = new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
        }

        public float PageScale { get; set; } = 1;

        public SfGraphicsUnit PageUnit { get; set; } = SfGraphicsUnit.Display;

        public SfSmoothingMode SmoothingMode {get; set; } = SfSmoothingMode.None;

        public SkiaGraphics(SKBitmap bitmap)
        {
            // The surface draws straight into the bitmap's pixel memory, so the bitmap has to
            // outlive this object. Dispose only releases the surface.
            surface = SKSurface.Create(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes, new SKSurfaceProperties(SKPixelGeometry.RgbHorizontal));
            if (surface == null)
            {
                throw new ArgumentException($"Unable to create SKSurface from bitmap configuration.");
            }
            impl = surface.Canvas;
            // This base Save is the level that ResetClip and Restore go back to. Every clip change
            // restores to it and saves again, so the save stack never grows beyond it.
            impl.Save(); // save the current transform and clip.  Transform will always be set in UpdateTransform.  Clip will be reset upwards of the client to the original size of the bitmap.

            DpiX = 96;
            DpiY = 96;
            AddTextPadding = true;
        }

        public SfRegion Clip
        {
            get
            {
                UpdateTransform(TransformMode.NoOffset);
                // The region is rounded to whole pixels, so a fractional clip does not survive a
                // read followed by a write.
                return new SfRegion(new SkiaRegion(System.Drawing.Rectangle.Round(ClipBounds).ToSkia()));
            }
            set
            {
                UpdateTransform(TransformMode.NoOffset);
                SetClipRegion(value.CastToSkia());
            }
        }

        public RectangleF ClipBounds
        {
            get
            {
                UpdateTransform(TransformMode.NoOffset);
                var result = impl.LocalClipBounds.ToSf();
                // One pixel is taken off each side, so the reported bounds come out 2 pixels
                // narrower and shorter than the canvas clip.
                result.Inflate(-1, -1);
                return result;
            }
        }

        public SfCompositingMode CompositingMode { get; set; }

        public SfCompositingQuality CompositingQuality { get; set; }

        public float DpiX { get; }

        public float DpiY { get; }

        public SfInterpolationMode InterpolationMode
        {
            get => interpolationMode;
            set
            {
                interpolationMode = value;
                // Any interpolation mode outside this mapping throws. In that case the stored mode
                // has already changed, but the sampling options keep their previous value.
                samplingOptions = interpolationMode switch
                {
                    SfInterpolationMode.HighQualityBicubic => SamplingOptions.HighQuality,
                    SfInterpolationMode.HighQualityBilinear => SamplingOptions.MediumQuality,
                    SfInterpolationMode.NearestNeighbor => SamplingOptions.NearestNeighbor,
                    SfInterpolationMode.Default => SamplingOptions.MediumQuality,
                    SfInterpolationMode.Bilinear => SamplingOptions.MediumQuality,
                    _ => throw new NotImplementedException(),
                };
            }
        }

        internal bool AddTextPadding { get; set; }

        public SfTextRenderingHint TextRenderingHint { get; set; }

        public SfMatrix Transform
        {
            get => new SfMatrix(new SkiaMatrix(this.transform));
            set
            {
                this.transform = value.CastToSkia();
                TransformChanged();
            }
        }

        public RectangleF VisibleClipBounds => ClipBounds;

        internal SKCanvas Impl => impl;

        internal bool IsAntialias => SmoothingMode is SfSmoothingMode.AntiAlias or SfSmoothingMode.HighQuality;

        GraphicsBackend IGraphicsBackendAware.ImplBackend
        {
            get { return GraphicsBackend.Skia; }
        }

        public void Clear(Color color)
        {
            impl.Clear(color.ToSkia());
        }

        public void Dispose()
        {
            surface.Dispose();
        }

        public void DrawArc(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            var rect = SKRect.Create(x, y, width, height);
            var paint = MergePaint(pen.CastToSkia());
            impl.DrawArc(rect, startAngle, sweepAngle, false, paint);
        }

        public void DrawEllipse(SfPen pen, float x, float y, float width, float height)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            var paint = MergePaint(pen.CastToSkia());
            impl.DrawOval(SKRect.Create(x, y, width, height), paint);
        }

        public void DrawImage(IEltenoImage image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, SfImageAttributes imageAttr)
        {
            UpdateTransform(TransformMode.NoOffset);
            var srcRect = new SKRect(srcX, srcY, srcX + srcWidth, srcY + srcHeight);
            using var colorFilter = imageAttr?.CastToSkia().CreateColorFilter();
            using var paint = CreateBitmapPaint(colorFilter);

            if (image is IEltenoMetaFile metaFile)
            {
                RenderMetaFile(destRect, srcRect.ToSf(), metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), srcRect, destRect.ToSkia(), paint);
            }
        }

        public void DrawImage(IEltenoImage image, float x, float y)
        {
            UpdateTransform(TransformMode.NoOffset);

            using var paint = CreateBitmapPaint();
            if (image is IEltenoMetaFile metaFile)
            {
                // A zero-size destination is passed along with the metafile's own pixel bounds.
                RenderMetaFile(new RectangleF(x: x, y: y, width: 0, height: 0), metaFile.GetPixelBounds(), metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), new SKPoint(x, y), paint);
            }
        }

        public void DrawImage(IEltenoImage image, Rectangle destRect, Rectangle srcRect)
        {
            UpdateTransform(TransformMode.NoOffset);
            using var paint = CreateBitmapPaint();

            if (image is IEltenoMetaFile metaFile)
            {
                RenderMetaFile(destRect, srcRect, metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), srcRect.ToSkia(), destRect.ToSkia(), paint);
            }
        }

        public void DrawImage(IEltenoImage image, RectangleF destRect, RectangleF srcRect)
        {
            UpdateTransform(TransformMode.NoOffset);
            using var paint = CreateBitmapPaint();

            if (image is IEltenoMetaFile metaFile)
            {
                RenderMetaFile(destRect, srcRect, metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), srcRect.ToSkia(), destRect.ToSkia(), paint);
            }
        }

        public void DrawImage(IEltenoImage image, RectangleF destRect, RectangleF srcRect, SfImageAttributes imageAttr)
        {
            UpdateTransform(TransformMode.NoOffset);
            using var colorFilter = imageAttr?.CastToSkia().CreateColorFilter();
            using var paint = CreateBitmapPaint(colorFilter);
            if (image is IEltenoMetaFile metaFile)
            {
                RenderMetaFile(destRect, srcRect, metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), srcRect.ToSkia(), destRect.ToSkia(), paint);
            }
        }

        private void RenderMetaFile(RectangleF destRect, RectangleF srcRect, IEltenoMetaFile meta, SKPaint paint)
        {
            // Only Windows is supported here; on any other platform this throws before the
            // metafile is touched.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new InvalidOperationException("Metafiles is only supported on windows");
            }

            var implMeta = Internals.Get<IMetafileImpl>(meta) as SkiaMetafile;

            // The metafile is rendered at the current device scale, taken from the canvas matrix
            // that UpdateTransform set just above.
            float scale = GetScaleFromTransform();
            implMeta.Render(Impl, paint, srcRect, destRect, scale);
        }

        public void DrawImage(IEltenoImage image, int x, int y, int width, int height)
        {
            DrawImage(image, (float)x, (float)y, (float)width, (float)height);
        }

        public void DrawImage(IEltenoImage image, float x, float y, float width, float height)
        {
            UpdateTransform(TransformMode.NoOffset);
            using var paint = CreateBitmapPaint();
            var rect = new SKRect(x, y, x + width, y + height);

            if (image is IEltenoMetaFile img)
            {
                RenderMetaFile(rect.ToSf(), img.GetPixelBounds(), img, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), rect, paint);
            }
        }

        public void DrawImage(IEltenoImage image, System.Drawing.Point point)
        {
            UpdateTransform(TransformMode.NoOffset);
            using var paint = CreateBitmapPaint();
            if (image is IEltenoMetaFile metaFile)
            {
                RenderMetaFile(new RectangleF(point, new SizeF(0, 0)), metaFile.GetPixelBounds(), metaFile, paint);
            }
            else
            {
                DrawSkBitmap(image.CastToSkia(), point.ToSkia(), paint);
            }
        }

        public void DrawHighQualityResizedImage(IEltenoImage image, RectangleF destRect, RectangleF srcRect, SfImageAttributes imageAttr, SfInterpolationMode interpolationMode, SfCompositingQuality? compositingQuality)
        {
            UpdateTransform(TransformMode.NoOffset);
            // InterpolationMode and CompositingQuality are set only for this one draw. The finally
            // block restores them even if drawing throws.
            var initialImpl = this.InterpolationMode;
            var initCompositingQuality = this.CompositingQuality;
            try
            {
                this.InterpolationMode = interpolationMode;
                this.CompositingQuality = compositingQuality ?? SfCompositingQuality.HighQuality;

                this.DrawImage(image, destRect, srcRect, imageAttr);
            }
            finally
            {
                this.InterpolationMode = initialImpl;
                this.CompositingQuality = initCompositingQuality;
            }
        }

        public void DrawLine(SfPen pen, int x1, int y1, int x2, int y2)
        {
            DrawLineImpl(pen, x1, y1, x2, y2);
        }

        public void DrawLine(SfPen pen, float x1, float y1, float x2, float y2)
        {
            DrawLineImpl(pen, x1, y1, x2, y2);
        }

        public void DrawLines(SfPen pen, PointF[] points)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            using var skPath = new SKPath();
            var paint = MergePaint(pen.CastToSkia());
            skPath.AddPoly(points.ToSkia(), false);
            impl.DrawPath(skPath, paint);
        }

        public void DrawLines(SfPen pen, System.Drawing.Point[] points)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            using var skPath = new SKPath();
            var paint = MergePaint(pen.CastToSkia());
            skPath.AddPoly(points.ToSkia(), false);
            impl.DrawPath(skPath, paint);
        }

        public void DrawPath(SfPen pen, SfGraphicsPath path)
        {
            UpdateTransform(TransformMode.Offset);
            impl.DrawPath(path.CastToSkia(), MergePaint(pen.CastToSkia()));
        }

        public void DrawPie(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            UpdateTransform(TransformMode.Offset);
            impl.DrawArc(SKRect.Create(x, y, width, height), startAngle, sweepAngle, true, MergePaint(pen.CastToSkia()));
        }

        public void DrawPolygon(SfPen pen, PointF[] points)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            using var skPath = new SKPath();
            var paint = MergePaint(pen.CastToSkia());
            skPath.AddPoly(points.ToSkia(), true);
            impl.DrawPath(skPath, paint);
        }

        public void DrawRectangle(SfPen pen, float x, float y, float width, float height)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            var paint = MergePaint(pen.CastToSkia());

            if (IsAntialias)
            {
                impl.DrawRect(x, y, width, height, paint);
            }
            else
            {
                //Rectangle position when drawing without anti-aliasing is complicated because of we need to make sure that
                //the rendered Rectangle has the pen stroke width taken into account, which affects the drawing much
                //to prevent "one pixel off" errors.
                float scale = GetScaleFromTransform();

                //Inverted scale is used when we need to draw a "half pixel" above or before the Rectangle
                float invScale = 1f / scale;

                // The rectangle's edges are snapped to device pixels, and the width and height
                // come from the snapped far edges. That keeps adjacent rectangles sharing a border
                // without gaps or overlaps.
                float xr = Round(scale * x) * invScale;
                float yr = Round(scale * y) * invScale;
                float wr = Round(scale * (x + width)) * invScale - xr;
                float hr = Round(scale * (y + height)) * invScale - yr;
                ExecuteWithPatchedStrokeWidth(paint, scale, invScale, () => impl.DrawRect(xr, yr, wr, hr, paint));
            }
        }

        public void DrawRectangle(SfPen pen, Rectangle rect)
        {
            DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        private struct Padding
        {
            public Padding()
            {
                Left = Right = 0;
            }

            public float Left { get; set; }
            public float Right { get; set; }

            public float Total => Left + Right;

            public static Padding Empty => new Padding();
        }

        public void DrawString(string s, SfFont font, SfBrush brush, RectangleF layoutRectangle, SfStringFormat format)
        {
            UpdateTransform(TransformMode.NoOffset);

            var rectangle = new RectangleF(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height);

            int? state = null;
            try
            {
                var padding = GetPadding(font.Size);
                // A zero or negative width means the width is unlimited, so no padding is taken
                // off. If padding uses up the whole width, nothing is drawn.
                if (rectangle.Width > 0)
                {
                    rectangle.Width -= padding.Total;
                    rectangle.Width = Math.Max(0, rectangle.Width);
                    if (rectangle.Width == 0)
                    {
                        return;
                    }
                }

                // The extra one-pixel downward shift is applied only when the transform has no x
                // skew.
                if (FloatingPoint.AlmostEqual2(this.transform.SkewX, 0.0f))
                {
                    // Wunderbar there's a secret padding
                    rectangle.Y += 1;
                }

                rectangle.X += padding.Left;
                var block = PrepareTextBlock(s, font, brush, format, in rectangle, out var needsClipping);

                // A truncated block showing at most one character has no room for an ellipsis, and
                // RichTextKit throws if ellipsis stays enabled in that case.
                if (block.EllipsisEnabled && block.Truncated && block.MeasuredLength <= 1)
                {
                    // RichTextKit will throw an exception if ellipsis are enabled. If only a character is shown, then we do not have space for ellipses.
                    block.EllipsisEnabled = false;
                }

                // Let's measure to get the positioning vertically.
                float height = Math.Min(rectangle.Height, block.MeasuredHeight);

                if (format?.LineAlignment == SfStringAlignment.Center)
                {
                    rectangle.Y += (rectangle.Height - height) / 2f;
                }
                else if (format?.LineAlignment == SfStringAlignment.Far)
                {
                    rectangle.Y += rectangle.Height - height;
                }

                if (needsClipping)
                {
                    // The canvas is saved only when clipping, and the finally block restores only
                    // in that case, so the text clip never leaks into later drawing.
                    state = state ?? impl.Save();
                    var clipRect = layoutRectangle.ToSkia();
                    
                    // A zero-width layout rectangle means the text was laid out without a width
                    // limit, so the clip is widened to the right and only the top, bottom and left
                    // edges still clip.
                    if (clipRect.Width == 0)
                    {
                        clipRect = new SKRect(clipRect.Left, clipRect.Top, 999999, clipRect.Bottom);
                    }
                    impl.ClipRect(clipRect, antialias:false);
                }

                var options = new TextPaintOptions
                {
                    Edging = TextRenderingHint switch
                    {
                        SfTextRenderingHint.ClearTypeGridFit => SKFontEdging.SubpixelAntialias,
                        SfTextRenderingHint.AntiAliasGridFit => SKFontEdging.Antialias,
                        SfTextRenderingHint.AntiAlias => SKFontEdging.Antialias,
                        SfTextRenderingHint.SystemDefault => SKFontEdging.SubpixelAntialias,
                        _ => throw new ArgumentOutOfRangeException(),
                    },
                };

                block.Paint(this.impl, new SKPoint(rectangle.X, rectangle.Y), options);
            }
            finally
            {
                if (state != null)
                {
                    impl.Restore();
                }
            }
        }

        private Padding GetPadding(float fontSizeInPixels)
        {
            if (!AddTextPadding)
            {
                return Padding.Empty;
            }

            // Padding on each side is 17.5% of the font size. Example: size 10 gives 1.75 on the
            // left and 1.75 on the right, 3.5 in total.
            var horizontal = fontSizeInPixels * 0.35f / 2;
            return new Padding
            {
                Left = horizontal,
                Right = horizontal,
            };
        }

        public void FillEllipse(SfBrush brush, float x, float y, float width, float height)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            var paint = MergePaint(brush.CastToSkia());
            Impl.DrawOval(SKRect.Create(x, y, width, height), paint);
        }

        public void FillPath(SfBrush brush, SfGraphicsPath path)
        {
            UpdateTransform(TransformMode.Offset);
            Impl.DrawPath(path.CastToSkia(), MergePaint(brush.CastToSkia()));
        }

        public void FillPie(SfBrush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            impl.DrawArc(SKRect.Create(x, y, width, height), startAngle, sweepAngle, true, MergePaint(brush.CastToSkia()));
        }

        public void FillPolygon(SfBrush brush, PointF[] points)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            using var skPath = new SKPath();
            var paint = MergePaint(brush.CastToSkia());
            skPath.AddPoly(points.ToSkia(), true);
            impl.DrawPath(skPath, paint);
        }

        public void FillRectangle(SfBrush brush, float x, float y, float width, float height)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);

            var paint = MergePaint(brush.CastToSkia());
            // This checks the merged paint, whose antialias flag comes from SmoothingMode through
            // MergePaint.
            if (!paint.IsAntialias)
            {
                //Apply a 1/2 offset (based on pixel size), this ensures that drawing without anti-aliasing
                //is stable, using this in addition to DrawRectangle is much faster than drawing with anti-aliasing
                float invScale = 1.0f / GetScaleFromTransform();
                // The offset is a little under half a device pixel, so an exact .5 coordinate is
                // not pushed across a pixel boundary.
                x += 0.499f * invScale;
                y += 0.499f * invScale;
            }

            impl.DrawRect(x, y, width, height, paint);
        }

        public void Flush()
        {
            Impl.Flush();
        }

        public IntPtr GetHdc()
        {
            throw new NotImplementedException();
        }

        public SizeF MeasureString(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat)
        {
            return this.MeasureStringImpl(text, font, layoutArea, stringFormat).Item1;
        }

        public SizeF MeasureString(string text, SfFont font, PointF origin, SfStringFormat stringFormat)
        {
            return MeasureString(text, font, new SizeF(0, 0), stringFormat);
        }

        public SizeF MeasureString(string text, SfFont font, SizeF proposedSizeWidth, SfStringFormat ctxStringFormat, out int fittedCharacters, out int fittedLines)
        {
            var result = MeasureStringImpl(text, font, proposedSizeWidth, ctxStringFormat);
            fittedCharacters = result.Item2;
            fittedLines = result.Item3;
            return result.Item1;
        }

        [DoNotUseOutsideAssembly]
        internal (SizeF, int, int) MeasureStringImpl(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat)
        {
            UpdateTransform(TransformMode.NoOffset);

            //We need helper layout area size that is not taking padding in count, this is used at multiple places in method and
            //returned values should still use layoutArea as they used to
            var helperLayoutArea = layoutArea;

            var padding = GetPadding(font.Size);
            if (layoutArea.Width > 0)
            {
                helperLayoutArea.Width -= padding.Total;
                // Measuring uses a floor of 0.1 instead of 0, so the width stays positive and
                // still limits wrapping. A width of 0 would mean unlimited.
                helperLayoutArea.Width = Math.Max(0.1f, helperLayoutArea.Width);
            }

            var preparedLayout = new RectangleF(new PointF(0, 0), helperLayoutArea);
            var block = PrepareTextBlock(text, font, null, stringFormat, preparedLayout, out var _);
            var width = block.MeasuredWidth;

            // Empty text measures as 0 wide and gets no padding added.
            if (width > 0)
            {
                // This is special case, where it is 0, there _never_ should be any padding
                width += padding.Total;
            }

            var height = block.MeasuredHeight;
            if (height > 0)
            {
                // 11% of the font size is added to the measured height. Example: size 10 adds 1.1.
                var add = font.Size * 0.11f; // RichTextKit is off by some value, but it's always about the same percentage so..
                height += add;
            }

            var result = new SizeF(width, height);

            // Without NoClip, the result is capped at any positive layout dimension.
            if (!(stringFormat?.FormatFlags.HasFlag(SfStringFormatFlags.NoClip) ?? false))
            {
                if (layoutArea.Width > 0)
                {
                    result.Width = Math.Min(layoutArea.Width, result.Width);
                }

                if (layoutArea.Height > 0)
                {
                    result.Height = Math.Min(layoutArea.Height, result.Height);
                }
            }

            // Fitted characters and lines are taken from the block as laid out within the padded
            // width.
            return (result, block.MeasuredLength, block.LineCount);
        }

        /// <summary>
        /// NOTE: Ownership of the paint is moved to the caller.
        /// </summary>
        public SKPaint MergePaint(SKPaint paint)
        {
            paint.IsAntialias = IsAntialias;
            paint.BlendMode = CompositingMode.ToSkia();
            return paint;
        }

        public void MultiplyTransform(SfMatrix matrix)
        {
            this.transform = this.transform.PreConcat(matrix.CastToSkia());
            TransformChanged();
        }

        public void ReleaseHdc(IntPtr handle)
        {
            throw new NotImplementedException();
        }

        public void ResetTransform()
        {
            transform = SKMatrix.CreateIdentity();
            TransformChanged();
        }

        public void Restore(SfGraphicsState sfState)
        {
            var st = sfState.CastToSkia();
            int index = savedStates.IndexOf(st);

            if (index < 0)
            {
                return; //Not possible to find state, ignore restore
            }

            // Restoring and re-saving the canvas clears the clip back to the bitmap bounds. The
            // saved clip is then set again below.
            impl.Restore(); // Restore clip and re-save state.
            impl.Save();

            // This drops the restored state and every state saved after it, so restoring an outer
            // state also discards nested ones. A state not in the list, for example one already
            // discarded, is ignored.
            savedStates.RemoveRange(index, savedStates.Count - index); //Shorten list by removing all states up from given index.

            //The impl.restore above but we need to update drawing flags also.
            this.Transform = st.Transform;
            this.SmoothingMode = st.SmoothingMode;
            this.Clip = st.Clip; // Impl-restore doesn't reset clip.
            this.CompositingMode = st.CompositingMode;
            this.CompositingQuality = st.CompositingQuality;
            this.InterpolationMode = st.InterpolationMode;
            this.PageScale = st.PageScale;
            this.PageUnit = st.PageUnit;
            this.TextRenderingHint = st.TextRenderingHint;
        }


        public void RotateTransform(float angle)
        {
            // The angle is in degrees and converted to radians. PreConcat applies the rotation
            // before the existing transform, so it acts in local coordinates.
            transform = transform.PreConcat(SKMatrix.CreateRotation(angle * (float)Math.PI / 180f));
            TransformChanged();
        }

        public SfGraphicsState Save()
        {
            UpdateTransform(TransformMode.NoOffset);
            var state = new SkiaGraphicsState
            {
                Transform = Transform,
                SmoothingMode = SmoothingMode,
                Clip = Clip,
                CompositingMode = CompositingMode,
                CompositingQuality = CompositingQuality,
                InterpolationMode = InterpolationMode,
                PageScale = PageScale,
                PageUnit = PageUnit,
                TextRenderingHint = TextRenderingHint,
            };

            savedStates.Add(state);
            return new SfGraphicsState(state);
        }

        public void ScaleTransform(float sx, float sy)
        {
            transform = transform.PreConcat(SKMatrix.CreateScale(sx, sy));
            TransformChanged();
        }

        public void SetClip(RectangleF clip)
        {
            SetClip(clip.ToSkia());
        }

        public void TranslateTransform(float dx, float dy)
        {
            transform = transform.PreConcat(SKMatrix.CreateScaleTranslation(1f, 1f, dx, dy));
            TransformChanged();
        }

        /// <summary>
        /// Rounds halves down rather than to even: Round(2.5) = 2, Round(2.6) = 3, Round(-0.5) =
        /// -1.
        /// </summary>
        private static float Round(float value)
        {
            return (float)Math.Ceiling(value - 0.5f);
        }

        /// <summary>
        /// This is the length of the matrix's first column, which is the x-axis scale, so it still
        /// holds under rotation. It reads the canvas total matrix, so UpdateTransform must have run
        /// first, otherwise a stale matrix is used.
        /// </summary>
        private float GetScaleFromTransform()
        {
            var matrix = impl.TotalMatrix;
            return (float)Math.Sqrt(matrix.ScaleX * matrix.ScaleX + matrix.SkewX * matrix.SkewX);
        }

        private static void ExecuteWithPatchedStrokeWidth(
            SKPaint paint,
            float scale,
            float invScale, Action action)
        {
            var initialImpl = paint.StrokeWidth;
            bool patchWidth = !FloatingPoint.AlmostEqual2(scale, 1f);
            try
            {
                if (patchWidth)
                {
                    // The stroke width is rounded in device pixels. Example: a 1 px pen at scale
                    // 1.5 gives Round(1.5) = 2 device px, which becomes 2 / 1.5 = 1.33 in user
                    // units.
                    float scaledWidth = Round(paint.StrokeWidth * scale);

                    //Skia will implicitly snap a scaled width of 1.0f (or close) to a device pixel,
                    //so we need to bypass this
                    if (FloatingPoint.AlmostEqual2(scaledWidth, 1.0f) || scaledWidth < 1.0f)
                    {
                        paint.StrokeWidth = 0f;
                    }
                    else
                    {
                        paint.StrokeWidth = (float)(scaledWidth * invScale);
                    }
                }

                action();
            }
            finally
            {
                // The paint is shared with the caller, so its original width has to be put back
                // even if the draw throws.
                if (patchWidth)
                {
                    paint.StrokeWidth = initialImpl;
                }
            }
        }

        /// <summary>
        /// NoOffset never applies the half-pixel shift and Offset always does.
        /// OffsetWhenAntiAliased applies it only while SmoothingMode turns antialiasing on.
        /// </summary>
        internal void UpdateTransform(TransformMode mode)
        {
            bool offset = mode switch
            {
                TransformMode.NoOffset => false,
                TransformMode.OffsetWhenAntiAliased => IsAntialias,
                TransformMode.Offset => true,
                _ => false,
            };

            UpdateTransformCore(offset);
        }

        /// <summary>
        /// Puts the transform on the canvas, moved by half a pixel when offset is asked, and only
        /// when the offset mode differs from what the canvas has.
        /// </summary>
        private void UpdateTransformCore(bool offset)
        {
            if (isOffset == offset)
            {
                return;
            }

            isOffset = offset;
            impl.SetMatrix(offset ? transform.PostConcat(halfPixelMatrix) : transform);
        }

        private void ResetClip()
        {
            impl.Restore();
            impl.Save();

            // restore the transform after restoring the save (TransformChanged does not get called with RestoreToCount calls)
            TransformChanged();
        }

        private void SetClip(SKRect clip)
        {
            ResetClip();
            impl.ClipRect(clip, antialias:false);
        }

        private void SetClipRegion(SKPath path)
        {
            ResetClip();
            impl.ClipPath(path, antialias: false);
        }

        private void TransformChanged()
        {
            // Clearing the cached offset flag makes the next UpdateTransformCore push the new
            // matrix, even when the offset mode has not changed.
            isOffset = null;
            // update the transform right away. This will allow the .net graphics object
            // to directly call into this class to perform actions with the transform after
            // the call to set the transform matrix
            UpdateTransform(TransformMode.NoOffset);
        }

        private SKPaint CreateBitmapPaint(SKColorFilter colorFilter = default)
        {
            var paint = new SKPaint();
            // A null filter, from null image attributes, leaves the paint without a color filter.
            if (colorFilter != null)
            {
                paint.ColorFilter = colorFilter;
            }
            paint.BlendMode = CompositingMode.ToSkia();

            return paint;
        }

        private void DrawLineImpl(SfPen pen, float x1, float y1, float x2, float y2)
        {
            UpdateTransform(TransformMode.OffsetWhenAntiAliased);
            var paint = MergePaint(pen.CastToSkia());

            if (IsAntialias)
            {
                impl.DrawLine(x1, y1, x2, y2, paint);
            }
            else
            {
                //The pen thickness with two decimals is taken into account here and this is critical
                //for the drawing to be sharp (done in for example DrawRectangle which uses DrawLineImpl also)
                float scale = GetScaleFromTransform();

                //Scaled value needed to wrap logic for "stable" drawing, sometimes it needs to draw a part of it
                //a bit up or to left and for that we use the scale, if we get line that is going from right to left or
                //down to up the direction is different and it needs to go down or to right instead
                float diffScale = 1f / scale;

                //The alignment correction is only applied when the scale is very close to 1
                bool applyAlignmentCorrection = FloatingPoint.AlmostEqual2(1f, diffScale);

                // meant to remap the line to the "nearest device pixel".  I haven't found a way
                // to do that with SkiaSharp, using the default Antialias=false.  Apparently 
                // SkiaSharp uses  1.4 for a scaling default, so perhaps this is a remapping of
                // the line from non-antialiased space to antialiased space, where the scale adjusts
                // the value to better fit the 1.4 default scale.
                x1 = Round(scale * x1) * diffScale;
                x2 = Round(scale * x2) * diffScale;
                y1 = Round(scale * y1) * diffScale;
                y2 = Round(scale * y2) * diffScale;

                bool horizontalLine = FloatingPoint.AlmostEqual2(y1, y2);
                bool verticalLine = FloatingPoint.AlmostEqual2(x1, x2);

                float offsetX = 0;
                float offsetY = 0;
                float x1Offset = 0;
                float y1Offset = 0;

                if (applyAlignmentCorrection)
                {
                    // With the scale near 1, a line pointing right or down gets its end pushed one
                    // device pixel further. A non-vertical or non-horizontal line pointing left or
                    // up has its start pushed instead. Either way the line covers the same pixels
                    // whichever direction it is drawn in.
                    offsetX = !verticalLine && x1 < x2 ? diffScale : 0;
                    offsetY = !horizontalLine && y1 < y2 ? diffScale : 0;

                    //Better to always apply offset inspite of when actually needed since it's very cheap operation
                    //and the code is more readable this way 
                    x1Offset = !verticalLine ? diffScale - offsetX : 0;
                    y1Offset = !horizontalLine ? diffScale - offsetY : 0;
                }

                ExecuteWithPatchedStrokeWidth(paint, scale, diffScale, () => impl.DrawLine(x1 + x1Offset, y1 + y1Offset, x2 + offsetX, y2 + offsetY, paint));
            }
        }

        private void DrawSkBitmap(SKBitmap bitmap, SKRect source, SKRect dest, SKPaint paint)
        {
            // Each draw wraps the bitmap in a new SKImage, which is disposed once the draw
            // returns.
            using var image = SKImage.FromBitmap(bitmap);
            Impl.DrawImage(image, source, dest, this.samplingOptions, paint);
        }

        private void DrawSkBitmap(SKBitmap bitmap, SKPoint p, SKPaint paint)
        {
            using var image = SKImage.FromBitmap(bitmap);
            Impl.DrawImage(image, p.X, p.Y, this.samplingOptions, paint);
        }

        private void DrawSkBitmap(SKBitmap bitmap, SKRect dest, SKPaint paint)
        {
            using var image = SKImage.FromBitmap(bitmap);
            Impl.DrawImage(image, dest, this.samplingOptions, paint);
        }

        private static TextBlock PrepareTextBlock(string s, SfFont font, SfBrush brush, SfStringFormat format, in RectangleF layoutRectangle, out bool needsClipping)
        {
            needsClipping = false;
            var skFont = font.CastToSkia();
            var hasEllipsis = format != null && (format.Trimming == SfStringTrimming.EllipsisCharacter
                || format.Trimming == SfStringTrimming.EllipsisWord
                || format.Trimming == SfStringTrimming.EllipsisPath);

            var textBlock = new TextBlock
            {
                Alignment = format?.Alignment.ToSkia() ?? SfStringAlignment.Near.ToSkia(),
                LineLimit = format?.FormatFlags.HasFlag(SfStringFormatFlags.LineLimit) ?? false,
                EllipsisEnabled = hasEllipsis,
            };

            if (layoutRectangle.Width > 0)
            {
                textBlock.MaxWidth = layoutRectangle.Width;
            }

            if (layoutRectangle.Height > 0)
            {
                float lineHeight = font.GetHeight();
                // Calculate the exact number of rows, based on the available space. However,
                // as it's point values, we expect that _some_ rows will be cut off. In that case,
                // we want to allow the row height to be stretched to fit the available space (including
                // the last, potentially cut off row) _unless_ we're told to not clip.
                //
                // So, what we do is:
                // - Calculate the number of lines, based on the available space. We will not allow RichTextKit to exceed this number.
                //   If a line is cut off predominantly (over 50%) we add yet another line - this is to compensate for
                //   cut off numbers in the data grid. In cases where we want to make sure that only complete lines are drawn,
                //   set LineLimit on the SfStringFormatFlags - this will force the block to never exeed the available height
                //   of available drawing text.
                // - Calculate the MaxHeight property to be _at least_ as much as necessary to  fit the available space for drawn lines + one line (if one is included).
                //   This is to ensure that we'll get the last line drawn _and_ that we do not get "too tight" rows. Setting LineLimit will again
                //   force the line height to be respected while still guaranteeing that drawn lines are not cut off in the draw rectangle.
                var numberOfLines = layoutRectangle.Height / lineHeight;
                var numberOfLinesAsInt = (int)Math.Floor(numberOfLines);

                if (hasEllipsis)
                {
                    textBlock.MaxLines = numberOfLinesAsInt;
                }

                if (format?.FormatFlags.HasFlag(SfStringFormatFlags.LineLimit) ?? false)
                {
                    textBlock.MaxHeight = layoutRectangle.Height;
                }
                else
                {
                    // Height of the draw area is truncated to a whole number of rows. If we go over a certain threshold, we allow
                    // an extra row, and let the "length" of the desired block inflate. Otherwise it will be too low.
                    var rowsIncludingNonCut = numberOfLines - numberOfLinesAsInt > PartialLineCutoff
                        ? numberOfLinesAsInt + 1
                        : numberOfLinesAsInt;

                    // MaxHeight is at least the box height, and may be taller so the allowed rows
                    // fit at 1.2 times the font height. Example: 5 rows of 12 px give 1.2 * 5 * 12
                    // = 72, which beats a 50 px box. Clipping to the layout rectangle then trims
                    // the overflow.
                    textBlock.MaxHeight = Math.Max(layoutRectangle.Height, LineHeightMultiplier * rowsIncludingNonCut * lineHeight);
                    textBlock.MaxLines = rowsIncludingNonCut;

                    if (format == null || !format.FormatFlags.HasFlag(SfStringFormatFlags.NoClip))
                    {
                        needsClipping = true;
                    }
                }
            }

            // NoWrap is applied after the height rules, so it overrides any MaxLines they set.
            if (format != null && format.FormatFlags.HasFlag(SfStringFormatFlags.NoWrap))
            {
                textBlock.MaxLines = 1;
            }

            // Trailing whitespace is dropped so it never adds to the measured width. A null string
            // is drawn and measured as empty text.
            s = s?.TrimEnd() ?? string.Empty;
            textBlock.AddText(s, style: new Style
            {
                FontFamily = skFont.Typeface.FamilyName,
                FontSize = SkiaFont.ToPixel(font.Unit, font.Size),
                TextColor = ((brush as SfSolidBrush)?.Color ?? Color.Black).ToSkia(),
                StrikeThrough = font.Strikeout ? StrikeThroughStyle.Solid : StrikeThroughStyle.None,
                Underline = font.Underline ? UnderlineStyle.Solid : UnderlineStyle.None,
                FontItalic = font.Italic,
                FontWeight = skFont.Typeface.FontWeight,
                FontWidth = (SKFontStyleWidth)skFont.Typeface.FontWidth,
            });

            return textBlock;
        }

        internal enum TransformMode
        {
            NoOffset,
            OffsetWhenAntiAliased,
            Offset,
        }
    }
}
