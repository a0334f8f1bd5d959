/*
 * Draws a styled text box from an IBoxStyle: it measures preferred heights, fills a possibly
 * rounded background, paints the borders as a band between an outer and an inner outline, and
 * draws the text inside the content rectangle. Bounds and Text are plain settable state that the
 * caller sets before measuring or drawing. Render draws the box and then the text through the
 * RenderContext. DrawBox and DrawText can also be called on a bare SfGraphics without a
 * RenderContext.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// This is a private class for the Elteno Platform. Use at own risk!
    /// </summary>
    internal class StyledTextBox
    {
        /// <summary>
        /// Pairs one side's border width with its color so the four sides can be passed to the
        /// static DrawBox as values.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal struct Border
        {
            public int Width { get; set; }
            public ColorInfo Color { get; set; }
        }

        /// <summary>
        /// Every measurement, color, font and radius used in this class is read from this style
        /// each time it is needed.
        /// </summary>
        private readonly IBoxStyle style;
        private string text;
        private Rectangle bounds;

        /// <summary>
        /// Constructs a StyledTextBox manually.
        /// Does not require a RenderContext.
        /// Follow the construction with Render or DrawBox/DrawText.
        /// For a better look, don't forget to use: graphics.SetOptions();
        /// </summary>
        /// <param name="style">Style to use.</param>
        public StyledTextBox(IBoxStyle style)
        {
            this.style = style;
        }

        /// <summary>
        /// Gets or sets the bounds.
        /// </summary>
        public Rectangle Bounds { get => bounds; set => bounds = value; }

        /// <summary>
        /// Gets or sets the text of the box.
        /// </summary>
        public string Text { get => text; set => text = value; }

        /// <summary>
        /// Gets preferred height.
        /// </summary>
        public float GetPreferredHeight(RenderContext ctx, int rowCount)
        {
            // Height is padding plus border plus margin, plus one font line per row; e.g. a
            // decoration height of 10 and a font height of 14 with 2 rows gives 10 + 2 * 14 = 38.
            return style.GetPaddingBorderMargin().Height + rowCount * FontHeightCache.GetHeight(style.ToFontQuery());
        }

        /// <summary>
        /// Gets preferred height.
        /// </summary>
        public float GetPreferredHeight(RenderContext ctx)
        {
            return GetPreferredHeight(ctx, 1);
        }

        /// <summary>
        /// Gets preferred height.
        /// </summary>
        public float GetPreferredHeight(int width, RenderContext ctx)
        {
            // Wraps at the content width rather than the full width; e.g. width 200 with a
            // decoration width of 20 measures the text in 180.
            int maxWidth = width - this.style.GetPaddingBorderMargin().Width;

            var font = style.CreateCachedFont();
            using (ctx.UseFont(font))
            using (ctx.UseNewStringFormat(true))
            {
                // Applies the same alignment, NoClip and ellipsis settings that
                // DrawText(RenderContext) uses, so the measurement matches what is drawn.
                this.SetStringFormat(ctx);
                SizeF size = ctx.Graphics.MeasureString(this.Text, ctx.Font, maxWidth, ctx.StringFormat);

                // The measured text height covers only the content, so the vertical decoration is
                // added back on.
                return size.Height + style.GetPaddingBorderMargin().Height;
            }
        }

        /// <summary>
        /// Draws the box.
        /// </summary>
        public void DrawBox(SfGraphics graphics)
        {
            var box = style;

            Rectangle borderRectangle = box.GetBorderRectangle(Bounds);

            // Shifted up and left by half a pixel, matching the -0.5 offset that AddArc and
            // AddPoint apply to the path the brush fills.
            RectangleF fillRectangle = new RectangleF(borderRectangle.X - .5f,
                                                borderRectangle.Y - .5f,
                                                borderRectangle.Width,
                                                borderRectangle.Height);
            // The style may return a null brush; the static DrawBox then skips the fill and still
            // draws the borders.
            using (var fillBrush = box.CreateFillBrush(fillRectangle))
            {
                Border top = new Border { Width = box.BorderTopWidth, Color = box.BorderTopColor };
                Border right = new Border { Width = box.BorderRightWidth, Color = box.BorderRightColor };
                Border bottom = new Border { Width = box.BorderBottomWidth, Color = box.BorderBottomColor };
                Border left = new Border { Width = box.BorderLeftWidth, Color = box.BorderLeftColor };

                DrawBox(graphics, borderRectangle, fillBrush, top, right, bottom, left,
                    box.BorderTopLeftRadius, box.BorderTopRightRadius, box.BorderBottomRightRadius, box.BorderBottomLeftRadius);
            }
        }

        /// <summary>
        /// Draws the text.
        /// </summary>
        public void DrawText(SfGraphics graphics)
        {
            // Unlike the RenderContext overload, alignment is fixed to near on both axes whatever
            // the style's TextAlign is, and long text is ellipsed.
            Rectangle contentRectangle = style.GetContentRectangle(Rectangle.Round(Bounds));

            var font = style.CreateCachedFont();

            using (var textBrush = new SfSolidBrush(style.Color.ToColor()))
            using (var format = EltenoStringFormat.CreateEltenoEllipsedText())
            {
                format.Alignment = SfStringAlignment.Near;
                format.LineAlignment = SfStringAlignment.Near;

                graphics.DrawString(Text, font, textBrush, contentRectangle, format);
            }
        }


        /// <summary>
        /// Renders the box.
        /// </summary>
        public void Render(RenderContext ctx)
        {
            DrawBox(ctx.Graphics);
            // Resolves to the private RenderContext overload, which uses the style's TextAlign and
            // draws with the context's font and string format.
            this.DrawText(ctx);
        }

        /// <summary>
        /// Moves each edge inward by its own border width; e.g. X 0 to Right 100 with left width 2
        /// and right width 3 gives 2 to 97. The radii are ref parameters, so the caller's values
        /// are replaced by the inner radii.
        /// </summary>
        private static Rectangle DeflateBorders(Rectangle borderRectangle, Border topBorder, Border rightBorder, Border bottomBorder, Border leftBorder,
            ref BorderRadius topLeft, ref BorderRadius topRight, ref BorderRadius bottomRight, ref BorderRadius bottomLeft)
        {
            int top = borderRectangle.Y + topBorder.Width;
            int right = borderRectangle.Right - rightBorder.Width;
            int bottom = borderRectangle.Bottom - bottomBorder.Width;
            int left = borderRectangle.X + leftBorder.Width;

            topLeft = DeflateCorner(topLeft, leftBorder.Width, topBorder.Width);
            topRight = DeflateCorner(topRight, rightBorder.Width, topBorder.Width);
            bottomRight = DeflateCorner(bottomRight, rightBorder.Width, bottomBorder.Width);
            bottomLeft = DeflateCorner(bottomLeft, leftBorder.Width, bottomBorder.Width);

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static BorderRadius DeflateCorner(BorderRadius borderRadius, int xDiff, int yDiff)
        {
            // Each axis shrinks by the adjoining border width and is clamped at zero; e.g. a
            // radius X of 4 next to a 6-wide border becomes 0.
            return new BorderRadius(Math.Max(0, borderRadius.X - xDiff), Math.Max(0, borderRadius.Y - yDiff));
        }

        /// <summary>
        /// Traces the outline clockwise from top-left through top-right, bottom-right and
        /// bottom-left, using a 90-degree arc for rounded corners and a single point for square
        /// ones, then closes the figure.
        /// </summary>
        private static void CreateBoxPath(SfGraphicsPath path, Rectangle borderRectangle,
            BorderRadius topLeft, BorderRadius topRight, BorderRadius bottomRight, BorderRadius bottomLeft)
        {
            if (topLeft.IsRounded)
            {
                AddArc(path, borderRectangle.Left, borderRectangle.Top, topLeft, 180f, 90f);
            }
            else
            {
                AddPoint(path, borderRectangle.Left, borderRectangle.Top);
            }

            if (topRight.IsRounded)
            {
                // The arc's bounding box starts one diameter left of the right edge so that the
                // arc ends on that edge.
                AddArc(path, borderRectangle.Right - topRight.XDiameter, borderRectangle.Top, topRight, 270f, 90f);
            }
            else
            {
                AddPoint(path, borderRectangle.Right, borderRectangle.Top);
            }

            if (bottomRight.IsRounded)
            {
                AddArc(path, borderRectangle.Right - bottomRight.XDiameter, borderRectangle.Bottom - bottomRight.YDiameter, bottomRight, 0f, 90f);
            }
            else
            {
                AddPoint(path, borderRectangle.Right, borderRectangle.Bottom);
            }

            if (bottomLeft.IsRounded)
            {
                AddArc(path, borderRectangle.Left, borderRectangle.Bottom - bottomLeft.YDiameter, bottomLeft, 90f, 90f);
            }
            else
            {
                AddPoint(path, borderRectangle.Left, borderRectangle.Bottom);
            }

            path.CloseFigure();
        }

        private static void AddArc(SfGraphicsPath path, int x, int y,
             BorderRadius borderRadius, float startAngle, float sweepAngle)
        {
            path.AddArc(x - 0.5f, y - 0.5f, borderRadius.XDiameter, borderRadius.YDiameter, startAngle, sweepAngle);
        }

        private static void AddPoint(SfGraphicsPath path, int x, int y)
        {
            // A zero-length line puts a corner point into the path so the next segment connects to
            // it.
            path.AddLine(x - 0.5f, y - 0.5f, x - 0.5f, y - 0.5f);
        }

        private static void DrawBox(SfGraphics g, Rectangle borderRectangle, SfBrush fillBrush, Border top, Border right, Border bottom, Border left,
                                  BorderRadius topLeft, BorderRadius topRight, BorderRadius bottomRight, BorderRadius bottomLeft)
        {
            if (fillBrush != null)
            {
                using (var path = new SfGraphicsPath())
                {
                    CreateBoxPath(path, borderRectangle, topLeft, topRight, bottomRight, bottomLeft);

                    g.SmoothingMode = SfSmoothingMode.AntiAlias;
                    g.FillPath(fillBrush, path);
                }
            }

            // With no border width on any side, only the fill is drawn.
            if (top.Width == 0 && right.Width == 0 && bottom.Width == 0 && left.Width == 0)
            {
                return;
            }

            var broderColor = top.Color;
            if (broderColor.A == 0)
            {
                // Don't draw borders if the color is transparent since:
                // a) These are almost always borders, haven't seen a fill yet.
                // b) PDF export represents this by drawing a black border through.
                return;
            }
            using (var path = new SfGraphicsPath())
            {
                // The outer outline is built before DeflateBorders runs, because that call
                // overwrites the radii with the inner ones.
                CreateBoxPath(path, borderRectangle, topLeft, topRight, bottomRight, bottomLeft);

                Rectangle innerRectangle = DeflateBorders(borderRectangle, top, right, bottom, left,
                    ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                // The outer and inner outlines go into one path as two closed figures, so the fill
                // paints the band between them.
                CreateBoxPath(path, innerRectangle, topLeft, topRight, bottomRight, bottomLeft);

                // A single brush built from the top color paints all four sides.
                using (var topBrush = new SfSolidBrush(top.Color.ToColor()))
                {
                    g.SmoothingMode = SfSmoothingMode.AntiAlias;
                    g.FillPath(topBrush, path);
                }
            }
        }


        private static SfStringAlignment GetStringAlignment(TextAlign textAlign)
        {
            // Values other than Left, Right and Center fall back to Near.
            switch (textAlign)
            {
                case TextAlign.Left:
                    return SfStringAlignment.Near;

                case TextAlign.Right:
                    return SfStringAlignment.Far;

                case TextAlign.Center:
                    return SfStringAlignment.Center;

                default:
                    return SfStringAlignment.Near;
            }
        }

        private void DrawText(RenderContext ctx)
        {
            Rectangle contentRectangle = style.GetContentRectangle(Rectangle.Round(Bounds));

            var font = style.CreateCachedFont();
            using (ctx.UseFont(font))
            using (ctx.UseNewStringFormat(true))
            {
                this.SetStringFormat(ctx);
                // The text is drawn in the style's color within the content rectangle, using the
                // font and string format scoped by the using blocks above.
                ctx.DrawString(style.Color, Text, contentRectangle);
            }
        }

        private void SetStringFormat(RenderContext ctx)
        {
            ctx.StringFormat.Alignment = GetStringAlignment(style.TextAlign);
            // NoClip lets glyphs extend past the layout rectangle, and EllipsisCharacter ends
            // overflowing text with an ellipsis.
            ctx.StringFormat.FormatFlags |= SfStringFormatFlags.NoClip;
            ctx.StringFormat.Trimming = SfStringTrimming.EllipsisCharacter;
        }
    }
}
