/*
 * Defines the labels drawn next to scatter markers: a shared base, plus one variant that shows a
 * rendered image and one that shows link text. The base keeps the marker's position and size and a
 * layout size used during placement. It also keeps the corner position set by LayOut, and it draws
 * the connector line from the marker's edge to that corner. Each variant pulls its content from an
 * async renderer result the first time a size or render is requested, and it caches the outcome.
 * Width and height are then derived from that content within the given layout size. Tile labels
 * are drawn centered inside the tile and get no connector line.
 */
using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Labels
{
    /// <summary>
    /// Stays unplaced until LayOut is called; LabelBounds and the line rendering both rely on the
    /// corner set there.
    /// </summary>
    internal abstract class ScatterMarkerLabel
    {
        private readonly float markerX;
        private readonly float markerY;
        private readonly float markerSize;
        private readonly int markerRowIndex;
        private readonly bool useActualSizeForLayout;
        /// <summary>
        /// Box handed in by the caller. It is used for placement unless actual sizing is chosen,
        /// and subclasses read it as the limit for their content.
        /// </summary>
        private readonly SizeF labelSizeForLayout;
        private readonly LabelledMarkerIdentifier markerIdentifier;
        /// <summary>
        /// Point where the chosen corner of the label sits, rounded to whole pixels.
        /// </summary>
        private PointF labelCornerPosition;
        private LabelCorner labelCorner;
        private readonly MarkerLabelLayout markerLabelLayout;
        private readonly SizeF lastTiledMarkerSize;
        /// <summary>
        /// When set, this overrides LabelBounds for hit testing; tile link labels set it to the
        /// text rectangle they draw.
        /// </summary>
        private RectangleF? labelBoundsForPicking;
        private bool layedOutSuccesfully;
        private bool interactive;

        public abstract float LabelWidth { get; }
        public abstract float LabelHeight { get; }
        public abstract void Render(RenderContext ctx, Box box);
        internal abstract void RenderHighlight(RenderContext ctx, Box box);

        protected ScatterMarkerLabel(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, SizeF layoutSize, bool useActualSizeForLayout,
            LabelledMarkerIdentifier markerIdentifier, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize)
        {
            this.useActualSizeForLayout = useActualSizeForLayout;
            labelSizeForLayout = layoutSize;
            this.markerX = markerX;
            this.markerY = markerY;
            this.markerSize = markerSize;
            this.markerRowIndex = markerRowIndex;
            this.interactive = interactive;
            this.markerIdentifier = markerIdentifier;
            this.markerLabelLayout = markerLabelLayout;
            this.lastTiledMarkerSize = lastTiledMarkerSize;
        }

        public PointF LabelCornerPosition
        {
            get { return labelCornerPosition; }
        }

        public LabelCorner LabelCorner
        {
            get { return labelCorner; }
        }

        public RectangleF LabelBounds
        {
            // Derived from the corner, the corner point and the actual size, so it can differ from
            // the layout box used in placement.
            get { return LabelCalculationHelper.DetermineRectangle(labelCorner, LabelCornerPosition, LabelWidth, LabelHeight); }
        }

        /// <summary>
        /// With actual sizing, this reads LabelWidth, which in the subclasses triggers fetching the
        /// renderer result.
        /// </summary>
        public float LayoutWidth
        {
            get
            {
                return useActualSizeForLayout ? LabelWidth : labelSizeForLayout.Width;
            }
        }

        public float LayoutHeight
        {
            get
            {
                return useActualSizeForLayout ? LabelHeight : labelSizeForLayout.Height;
            }
        }

        public PointF MarkerCenter
        {
            get { return new PointF(markerX, markerY); }
        }
        public float MarkerSize
        {
            get { return markerSize; }
        }
        public bool LayedOutSuccesfully
        {
            get { return layedOutSuccesfully; }
        }
        public int MarkerRowIndex
        {
            get { return markerRowIndex; }
        }

        public LabelledMarkerIdentifier MarkerIdentifier
        {
            get { return markerIdentifier; }
        }

        public MarkerLabelLayout MarkerLabelLayout
        {
            get { return markerLabelLayout; }
        }

        public SizeF LastTiledMarkerSize
        {
            get { return lastTiledMarkerSize; }
        }

        /// <summary>
        /// Falls back to LabelBounds until a subclass assigns a picking rectangle.
        /// </summary>
        public RectangleF LabelBoundsForPicking
        {
            get { return labelBoundsForPicking ?? LabelBounds; }
            protected set { labelBoundsForPicking = value; }
        }

        /// <summary>
        /// A non-empty tiled marker size marks this label as one drawn inside a tile marker.
        /// </summary>
        public bool IsTileMarkerLabel
        {
            get { return !LastTiledMarkerSize.IsEmpty; }
        }

        public bool Interactive
        {
            get { return interactive; }
        }

        /// <summary>
        /// Returns the point on the marker outline where the connector line starts, aimed at
        /// labelPosition. Tile markers and unknown marker classes return PointF.Empty, which
        /// callers treat as "draw no line".
        /// </summary>
        public PointF MarkerConnectionPoint(bool isHighlight, MarkerClass markerClass, PointF labelPosition)
        {
            switch (markerClass)
            {
                case MarkerClass.Simple:
                    // Square marker bounds, grown by 1 pixel on each side (2 when highlighted) so
                    // the line stops just outside the marker.
                    var markerRect = new RectangleF(markerX - (markerSize / 2), markerY - (markerSize / 2), markerSize, markerSize);
                    if (isHighlight)
                        markerRect.Inflate(2,2);
                    else
                        markerRect.Inflate(1, 1);
                    return LabelCalculationHelper.PointOnRectangleBorder(markerRect, labelPosition);
                case MarkerClass.Tile:
                    return PointF.Empty;
                case MarkerClass.Chart:
                    var center = MarkerCenter;
                    // Circle radius with a 2-pixel gap (3 when highlighted); a 10-pixel marker
                    // gives radius 7 normally.
                    float radius = MarkerSize/2;
                    if (isHighlight)
                        radius += 3;
                    else
                        radius += 2;

                    return LabelCalculationHelper.PointOnCircleBorder(center, radius, labelPosition);
                default:
                    return PointF.Empty;
            }
 
        }

        private PointF MarkerConnectionPoint(bool isHighlight, MarkerClass markerClass)
        {
            return MarkerConnectionPoint(isHighlight, markerClass, LabelCornerPosition);
        }


        /// <summary>
        /// Draws a thin connector from the marker outline to the label's corner point.
        /// </summary>
        public void RenderLine(RenderContext ctx, Box box, MarkerClass markerClass)
        {
            // Tile labels and labels centered on the marker get no connector.
            if (IsTileMarkerLabel || this.MarkerLabelLayout == MarkerLabelLayout.Center)
                return;

            PointF connectionPoint = MarkerConnectionPoint(false, markerClass);
            if (connectionPoint != PointF.Empty)
            {
                var bg = box.GetBackgroundColorInHierarchy();
                ColorInfo markerColor = box.Color;
                // Blends the background and marker colors with a factor of 0.8 for a softened line
                // color.
                var color = ColorInfo.Interpolate(bg, markerColor, 0.8);
                ctx.DrawLine(color, connectionPoint.X, connectionPoint.Y, LabelCornerPosition.X, LabelCornerPosition.Y);
            }
        }
 
        /// <summary>
        /// Called by the placer on success. It stores the corner point and which label corner sits
        /// there, and marks the label as laid out.
        /// </summary>
        public void LayOut(LabelCorner corner, PointF labelCornerPos)
        {
            // Math.Round uses banker's rounding by default, so 10.5 becomes 10 and 11.5 becomes
            // 12.
            labelCornerPosition = new PointF((float)Math.Round((double)labelCornerPos.X),
                                             (float)Math.Round((double)labelCornerPos.Y));
            labelCorner = corner;
            layedOutSuccesfully = true;
        }

        internal void RenderLineHighlight(RenderContext ctx, Box box, MarkerClass markerClass)
        {
            if (IsTileMarkerLabel || this.MarkerLabelLayout == MarkerLabelLayout.Center)
                return;

            // Same as RenderLine, except the connection point has a wider gap and the line is 2
            // pixels thick.
            PointF connectionPoint = MarkerConnectionPoint(true, markerClass);
            if (connectionPoint != PointF.Empty)
            {
                var bg = box.GetBackgroundColorInHierarchy();
                ColorInfo markerColor = box.Color;
                var color = ColorInfo.Interpolate(bg, markerColor, 0.8);

                using (var pen = new SfPen(color.ToColor(), 2))
                {
                    ctx.DrawLine(pen, connectionPoint.X, connectionPoint.Y, LabelCornerPosition.X, LabelCornerPosition.Y);
                }
            }
        }

        protected SizeF OriginalLabelLayoutSize
        {
            get { return labelSizeForLayout; }
        }
    }

	/// <summary>
	/// Image label: the rendered image is scaled to fit inside the layout box while keeping its
	/// aspect ratio. The image snapshot and tooltip are fetched once, the first time they are
	/// needed.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
    internal class ScatterMarkerLabelImage : ScatterMarkerLabel
    {
        private readonly AsyncValueRendererResult rendererResult;
		/// <summary>
		/// Stays null until EnsureImageResultReady fills it; every size and render path calls that
		/// method first.
		/// </summary>
		private AsyncValueRendererResult.ImageSnapshot imageSnapshot;
        private readonly object imageLock = new object();
		private string tooltip = string.Empty;

        /// <summary>
        /// Passes false for actual sizing, so placement uses the full layout box while drawing uses
        /// the fitted image size.
        /// </summary>
        public ScatterMarkerLabelImage(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, SizeF layoutSize, LabelledMarkerIdentifier markerIdentifier, AsyncValueRendererResult rendererResult, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize) : base (markerX, markerY, markerSize, markerRowIndex, interactive, layoutSize, false, markerIdentifier, markerLabelLayout, lastTiledMarkerSize){
            this.rendererResult = rendererResult;
        }

        public override float LabelWidth
        {
            get
            {
                EnsureImageResultReady();
                // A wider image fills the layout width. For example, a 100x50 box (ratio 2) with a
                // 300x100 image (ratio 3) gives width 100 and height 100/3 ≈ 33.3. A square image
                // in the same box is limited by height instead, giving width 50 and height 50.
                if (this.ImageAspectRatio >= this.AvailableAspectRatio)
                    return OriginalLabelLayoutSize.Width;
                else
                {
                    return OriginalLabelLayoutSize.Height*this.ImageAspectRatio;
                }
            }
        }
        public override float LabelHeight
        {
            get
            {
                EnsureImageResultReady();
                if (this.ImageAspectRatio >= this.AvailableAspectRatio)
                {
                    return OriginalLabelLayoutSize.Width / this.ImageAspectRatio;
                }
                else
                    return OriginalLabelLayoutSize.Height;
            }
        }

        /// <summary>
        /// Snapshot image created without a box, exposed for tests.
        /// </summary>
        public SfImage Image_OnlyForUnitTest
        {
            get
            {
                EnsureImageResultReady();

                return imageSnapshot.CreateImage(null);
            }
        }

        public string Tooltip
        {
            get { return tooltip; }
        }

        /// <summary>
        /// Width over height of the snapshot, used to decide which side of the layout box limits
        /// the image.
        /// </summary>
        private float ImageAspectRatio
        {
            get { return (float)imageSnapshot.Size.Width / (float)imageSnapshot.Size.Height; }
        }

        private float AvailableAspectRatio
        {
            get { return OriginalLabelLayoutSize.Width / OriginalLabelLayoutSize.Height; }
        }

        /// <summary>
        /// Draws the image on a white fill inside a border whose color is a blend of background and
        /// marker color.
        /// </summary>
        public override void Render(RenderContext ctx, Box box)
        {
            EnsureImageResultReady();
            var bg = box.GetBackgroundColorInHierarchy();
            ColorInfo markerColor = box.Color;
            var color = ColorInfo.Interpolate(bg, markerColor, 0.6);
            using (var pen = new SfPen(color.ToColor()))
            {
                var rect = GetActualRectangle();

                using (ctx.UseAntiAlias(true))
                {
                    using (var resultImage = this.imageSnapshot.CreateImage(box))
                    {
                        ctx.FillRectangle(ColorInfo.White, rect);
                        ctx.DrawImage(resultImage, rect, new RectangleF(PointF.Empty, imageSnapshot.Size));
                        ctx.DrawRectangle(pen, rect);
                    }
                }
            }
        }

        /// <summary>
        /// Highlight variant: the fill is the background color and the border is the marker color
        /// at 2 pixels.
        /// </summary>
        internal override void RenderHighlight(RenderContext ctx, Box box)
        {
            EnsureImageResultReady();

            var pen = new SfPen(box.Color.ToColor(), 2);
            try
            {
                var rect = GetActualRectangle();
                using (ctx.UseAntiAlias(true))
                {
                    using (var resultImage = this.imageSnapshot.CreateImage(box))
                    {
                        ctx.FillRectangle(box.GetBackgroundColorInHierarchy(), rect);
                        ctx.DrawImage(resultImage, rect, new RectangleF(PointF.Empty, imageSnapshot.Size));
                        ctx.DrawRectangle(pen, rect);
                    }
                }

            }
            finally
            {
                pen?.Dispose();
            }
        }

        /// <summary>
        /// Double-checked locking, so the snapshot and tooltip are created once even if several
        /// threads ask at the same time.
        /// </summary>
        private void EnsureImageResultReady()
        {
            if (imageSnapshot != null) return;
            lock (imageLock)
            {
                // The second check is needed because another thread may have finished the work
                // while this one waited on the lock.
                if (imageSnapshot != null) return;
                imageSnapshot = rendererResult.CreateImageSnapshot();
                tooltip = rendererResult.GetTooltipText(true);
            }
        }

        /// <summary>
        /// Turns the corner point into a top-left rectangle of the fitted image size. For example,
        /// UpperRight at (200, 50) with width 80 gives a left edge of 120.
        /// </summary>
        private RectangleF GetActualRectangle()
        {
            EnsureImageResultReady();

            var imageSize = new SizeF(LabelWidth, LabelHeight);
            PointF position;
            switch (LabelCorner)
            {
                case LabelCorner.UpperLeft:
                    position = LabelCornerPosition;
                    break;
                case LabelCorner.UpperRight:
                    position = new PointF(LabelCornerPosition.X - imageSize.Width, LabelCornerPosition.Y);
                    break;
                case LabelCorner.LowerLeft:
                    position = new PointF(LabelCornerPosition.X, LabelCornerPosition.Y - imageSize.Height);
                    break;
                case LabelCorner.LowerRight:
                    position = new PointF(LabelCornerPosition.X - imageSize.Width, LabelCornerPosition.Y - imageSize.Height);
                    break;
                default:
                    // Throws for any corner value other than the four handled above.
                    throw new EnumNotImplementedException<LabelCorner>(LabelCorner);
            }
            return new RectangleF(position, imageSize);
        }
    }

    /// <summary>
    /// Link label: shows underlined, centered text and keeps the renderer result's href. Its text,
    /// link and size are fetched lazily from the renderer result and measured with the stored
    /// render context.
    /// </summary>
    internal class ScatterMarkerLabelLink : ScatterMarkerLabel
    {
        private readonly AsyncValueRendererResult rendererResult;
        private string text;
        private bool truncated;
        private readonly RenderContext renderContext;
        private string link;
        private SizeF labelSize;
        public ScatterMarkerLabelLink(float markerX, float markerY, float markerSize, int markerRowIndex, bool interactive, AsyncValueRendererResult rendererResult, SizeF layoutSize, bool useActualSizeForLayout, LabelledMarkerIdentifier markerIdentifier, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize, RenderContext renderContext)
            : base(markerX, markerY, markerSize, markerRowIndex, interactive, layoutSize, useActualSizeForLayout, markerIdentifier, markerLabelLayout, lastTiledMarkerSize)
        {
            this.rendererResult = rendererResult;
            this.renderContext = renderContext;
        }

        /// <summary>
        /// Each accessor here fetches and measures the renderer result on first use.
        /// </summary>
        public bool Truncated
        {
            get
            {
                AssertRendererResultFetched();
                return truncated;
            }
        }

        public string Text
        {
            get
            {
                AssertRendererResultFetched();
                return text;
            }
        }

        public string Link
        {
            get
            {
                AssertRendererResultFetched();
                return link;
            }
        }

        public override float LabelWidth
        {
            get
            {
                AssertRendererResultFetched();
                return labelSize.Width;
            }
        }
        public override float LabelHeight
        {
            get
            {
                AssertRendererResultFetched();
                return labelSize.Height;
            }
        }

        /// <summary>
        /// Normal rendering uses a 1-pixel border in a 0.6 blend of background and marker color.
        /// </summary>
        public override void Render(RenderContext ctx, Box box)
        {
            var bg = box.GetBackgroundColorInHierarchy();
            ColorInfo markerColor = box.Color;
            var color = ColorInfo.Interpolate(bg, markerColor, 0.6);
            DrawLabel(ctx, color, 1f, box);
        }

        /// <summary>
        /// Highlight rendering uses the marker color with a 2-pixel border.
        /// </summary>
        internal override void RenderHighlight(RenderContext ctx, Box box)
        {
            DrawLabel(ctx, box.Color, 2f, box);
        }

        /// <summary>
        /// Draws the text centered and word-trimmed, limited to whole lines, inside either the
        /// placed bounds or a rectangle fitted inside the tile.
        /// </summary>
        private void DrawLabel(RenderContext ctx, ColorInfo borderColor, float borderWidth, Box box)
        {
            // The current font with underline added, so the label reads as a link.
            var font = ctx.Font.WithStyle(null, ctx.Font.Style | SfFontStyle.Underline);
            using (ctx.UseFont(font))
            using (ctx.UseAntiAlias(true))
            using (var pen = new SfPen(borderColor.ToColor(), borderWidth))
            using (ctx.UseNewStringFormat(false))
            {
                ctx.StringFormat.Alignment = SfStringAlignment.Center;
                ctx.StringFormat.LineAlignment = SfStringAlignment.Center;
                ctx.StringFormat.Trimming = SfStringTrimming.Word;
                ctx.StringFormat.FormatFlags = SfStringFormatFlags.LineLimit;

                var text = Text;

                RectangleF textRect;
                if (!IsTileMarkerLabel)
                {
                    textRect = LabelBounds;
                }
                else
                {
                    // Leaves a 2-pixel inset on each side of the tile.
                    var width = LastTiledMarkerSize.Width - 4;
                    var height = LastTiledMarkerSize.Height - 4;

                    // Nothing is drawn if the tile is too narrow for the first character or
                    // shorter than one line of text.
                    var firstCharSize = ctx.MeasureString(text.Substring(0, 1), 0);
                    if (width <= firstCharSize.Width || height < ctx.FontHeight)
                        return; // Label does not fit in marker

                    // Shrinks the box first to the text's single-row size, then to its wrapped
                    // size within that box, so short text gets a tight rectangle.
                    var sizeTextOneRow = ctx.MeasureString(text, 0);
                    width = Math.Min(width, sizeTextOneRow.Width);
                    height = Math.Min(height, sizeTextOneRow.Height);
                    var sizeTextMultipleRows = ctx.MeasureString(text, new SizeF(width, height), 0);
                    width = Math.Min(width, sizeTextMultipleRows.Width);
                    height = Math.Min(height, sizeTextMultipleRows.Height);

                    // Centered on the marker.
                    textRect = new RectangleF(MarkerCenter.X - (width / 2), MarkerCenter.Y - (height / 2), width, height);
                    // Picking then hits the rectangle actually drawn rather than LabelBounds.
                    LabelBoundsForPicking = textRect;
                }

                ctx.FillRectangle(box.GetBackgroundColorInHierarchy(), textRect);
                ctx.DrawRectangle(pen, textRect);
                var textColor = ColorInfo.Blue;
                // On dark backgrounds (brightness below 0.5), the blue text switches to light sky
                // blue.
                if (box.GetBackgroundColorInHierarchy().BrightnessWithoutAlpha < 0.5)
                    textColor = ColorInfo.FromColor(System.Drawing.Color.LightSkyBlue);
                ctx.DrawString(textColor, text, textRect);
            }
        }

        /// <summary>
        /// Fetches the renderer result once; after text is set, later calls return at once.
        /// </summary>
        private void AssertRendererResultFetched()
        {
            if (text != null)
                return;

            var result = rendererResult.Result;
            link = result.HasHref ? result.Href : string.Empty;
            // Text falls back in order: the result's text, then its tooltip, then the
            // missing-renderer resource string.
            text = Resources.RendererMissing;
            if (result.HasText)
                text = result.Text;
            else if (result.HasToolTip)
                text = result.ToolTip;

            var textSize = renderContext.MeasureString(text, 0);
            var textWidth = textSize.Width;
            // Adds 6 pixels of padding, caps the width at the layout width and rounds up. For
            // example, text 80 wide in a 100-wide box gives 86.
            var width = (float)(Math.Ceiling(Math.Min(this.OriginalLabelLayoutSize.Width, textWidth + 6)));

            // The height is at least one font line, capped at the layout height and rounded up.
            var height = (float)(Math.Ceiling(Math.Min(this.OriginalLabelLayoutSize.Height, Math.Max(renderContext.FontHeight, textSize.Height))));
            // Marked truncated when the text is more than 2 pixels wider than the box; for
            // example, text 150 wide in a 100-wide box gives 150 > 102.
            truncated = textWidth > width + 2;
            labelSize = new SizeF(width, height);
        }
    }
}
