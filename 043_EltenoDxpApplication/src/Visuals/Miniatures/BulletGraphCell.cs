/*
 * Draws one bullet-graph cell: a bar from zero to a value, a thin marker at a comparative value,
 * optional colored range bands behind them and an optional numeric scale underneath. The
 * constructor maps the value, the comparative value and zero into clamped device coordinates once,
 * and every drawing step reads those fields. DrawBulletGraph sets the layout and issues all shape
 * calls through IDrawer. Render passes it an ImageDrawer that paints onto a graphics surface,
 * while GetRenderBundle passes an SvgDrawer that records shapes as JSON for the client. CompareTo
 * gives the sort order for the cell's column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using static Elteno.Dxp.Application.Visuals.Components.ContinuousTickList;
using static Elteno.Dxp.Application.Visuals.Visualization;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    internal sealed class BulletGraphCell : MiniatureVisualizationCell<BulletGraphMiniatureVisualization>
    {
        private readonly string formattedValue;
        private readonly double numericValue;
        private readonly double numericComparativeValue;
        private readonly string formattedComparativeValue;
        /// <summary>
        /// Device-space x position of the value; NaN when the value is NaN, which turns off the
        /// value bar.
        /// </summary>
        private readonly float numericDeviceValue;
        /// <summary>
        /// Device-space x position of the comparative value; NaN turns off the comparative marker.
        /// </summary>
        private readonly float numericDeviceComparativeValue;
        /// <summary>
        /// Upper stops of the color ranges, already in device space, matched by index to the
        /// model's ColorRanges; null means no ranges are drawn.
        /// </summary>
        private readonly List<float> numericDeviceRangeValues;
        private readonly DeviceMapper deviceMapper;
        /// <summary>
        /// Device-space x position of numeric zero, the fixed end of the value bar and the place of
        /// the origin line.
        /// </summary>
        private readonly float numericOrigo;

        public BulletGraphCell(Size size, DeviceMapper deviceMapper, double numericValue, string formattedValue, double numericComparativeValue, string formattedComparativeValue, List<float> numericDeviceRangeValues, string toolTipValue, bool isMarked)
            : base(toolTipValue, isMarked, size)
        {
            this.deviceMapper = deviceMapper;

            this.numericValue = numericValue;
            this.formattedValue = formattedValue;
            this.numericComparativeValue = numericComparativeValue;
            this.formattedComparativeValue = formattedComparativeValue;
            // One NaN stop drops the whole list rather than drawing a partial set of bands;
            // DrawBulletGraph checks for null before drawing ranges.
            this.numericDeviceRangeValues = numericDeviceRangeValues.Any(float.IsNaN) ? null : numericDeviceRangeValues;

            // The projections are made once here because every drawing method reads them; the
            // DeviceMapper must already hold its final ranges when the cell is built.
            numericOrigo = DeviceCoordinateProjection(0);
            numericDeviceValue = DeviceCoordinateProjection(numericValue);
            numericDeviceComparativeValue = DeviceCoordinateProjection(numericComparativeValue);
        }

        public string FormattedValue
        {
            get { return formattedValue; }
        }

        public string FormattedComparativeValue
        {
            get { return formattedComparativeValue; }
        }

        /// <summary>
        /// Cells with a NaN value return before the sort direction is applied, so they come last in
        /// both ascending and descending order. Cells with a comparative value come before cells
        /// without one, again in both directions.
        /// </summary>
        public int CompareTo(BulletGraphCell other, TablePlotColumnSortMode sortMode)
        {
            if (double.IsNaN(numericValue))
            {
                return double.IsNaN(other.numericValue) ? 0 : 1;
            }
            if (double.IsNaN(other.numericValue))
            {
                return -1;
            }
            int result;
            if (double.IsNaN(numericComparativeValue))
            {
                if (double.IsNaN(other.numericComparativeValue))
                {
                    // When neither cell has a comparative value, only the plain values are
                    // compared.
                    result = numericValue.CompareTo(other.numericValue);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (double.IsNaN(other.numericComparativeValue))
                {
                    return -1;
                }
                // Cells are ranked by how far the value lies from its comparative value. For
                // example, 10 against 8 gives 2 and 5 against 4 gives 1, so in ascending order the
                // second cell comes first. Equal gaps fall back to the raw value.
                double difference = numericValue - numericComparativeValue;
                double otherDifference = other.numericValue - other.numericComparativeValue;
                result = difference.CompareTo(otherDifference);
                if (result == 0)
                {
                    result = numericValue.CompareTo(other.numericValue);
                }
            }
            // Only the computed result is negated for descending order; the early NaN returns
            // above are not.
            return (sortMode == TablePlotColumnSortMode.Ascending) ? result : (-result);
        }

        public override string GetDetails()
        {
            return formattedValue + " - " + formattedComparativeValue;
        }

        protected override bool HasImageCore()
        {
            // The cell counts as having an image when at least one of the two positions is a
            // number. GetRenderBundle reports the opposite case as "empty".
            return !float.IsNaN(numericDeviceValue) || !float.IsNaN(numericDeviceComparativeValue);
        }

        /// <summary>
        /// Builds the client-side form of the cell. The same layout code runs as in Render, but it
        /// writes rectangles, lines and scale data into a JSON bundle instead of pixels.
        /// </summary>
        public override JsonBundle GetRenderBundle(MiniatureVisualization renderinfo, Box containerBox)
        {
            var objectModel = renderinfo as BulletGraphMiniatureVisualization;
            // The scale's own font is used when one is set and is not the null font; otherwise the
            // container box supplies a cached font. Render chooses its font the same way.
            SfFont font = objectModel.ValueAxis.Scale.FontInfo.HasValue && !objectModel.ValueAxis.Scale.FontInfo.Value.IsNull
                ? objectModel.ValueAxis.Scale.FontInternal
                : containerBox.CreateCachedFont();
            var renderBundle = new JsonBundle();

            // The 1×1 bitmap only gives a graphics object, so that the RenderContext can measure
            // text for the scale-bar layout. Nothing drawn on it is kept.
            using (SfBitmap bitmap = new SfBitmap(1, 1))
            using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
            using (var ctx = new RenderContext(graphics, false, RectangleF.Empty, font, RenderPurpose.Display))
            {
                // Set up an svg/css based "drawer"
                var drawer = new SvgDrawer(ctx, renderBundle);

                bool showScale = objectModel.ShowScale;
                (Rectangle scaleBarBounds, Rectangle bulletGraphBounds) = DrawBulletGraph(objectModel, drawer, containerBox);

                // Finalization of render bundle
                drawer.FinalizeBundle();

                // Add client side rendered scale
                if (showScale)
                {
                    // On the client the scale is drawn from tick data, so only its bounds and tick
                    // list go into the bundle.
                    ClientRenderScale(objectModel, renderBundle, scaleBarBounds);
                }

                renderBundle["type"] = "bulletGraph";
                renderBundle["bulletGraphBounds"] = bulletGraphBounds.ToBundle();
                renderBundle["bounds"] = this.Size.ToBundle();
                renderBundle["showScale"] = showScale;
                renderBundle["empty"] = float.IsNaN(numericDeviceValue) && float.IsNaN(numericDeviceComparativeValue);
                return renderBundle;
            }
        }

        protected override void Render(BulletGraphMiniatureVisualization model, RenderContext ctx, SfMatrix transform, Box containerBox)
        {
            // Anti-aliasing is off for the whole cell, so bar edges fall on whole pixels.
            using (ctx.UseAntiAlias(false))
            {
                SfFont font = model.ValueAxis.Scale.FontInfo.HasValue && !model.ValueAxis.Scale.FontInfo.Value.IsNull
                    ? model.ValueAxis.Scale.FontInternal
                    : containerBox.CreateCachedFont();
                using (ctx.UseFont(font))
                {
                    // Set up an image graphics "drawer"
                    var drawer = new ImageDrawer(ctx, transform);
                    // Item1 of the returned tuple is the scale-bar rectangle below the graph, and
                    // RenderScale uses it as its drawing area.
                    var bulletGraphBounds = DrawBulletGraph(model, drawer, containerBox).Item1;

                    // Scale
                    if (model.ShowScale)
                    {
                        RenderScale(model, ctx, transform, bulletGraphBounds);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the graph and scale-bar rectangles, then draws in a fixed order: background,
        /// ranges, value bar, comparative marker, origin line. Each later shape paints over the
        /// earlier ones. The second rectangle returned is unset (default) when the scale is hidden.
        /// </summary>
        private (Rectangle scaleBarBounds, Rectangle bulletGraphBounds) DrawBulletGraph(BulletGraphMiniatureVisualization model, IDrawer drawer, Box containerBox)
        {
            // Marking is never shown for cells placed in a text area.
            bool renderCellAsMarked = IsMarked && !model.IsInTextArea;

            Rectangle bulletGraphBounds = new Rectangle(0, 0, Size.Width, Size.Height);
            bool showScale = model.ShowScale;

            Rectangle scaleBarBounds = default;
            if (showScale)
            {
                // We need to adjust the width of the bullet graph area based on the size and position of the scale bar:
                int scaleBarHeight = Math.Min(12, bulletGraphBounds.Height);
                // With a scale, the graph shrinks by the text height plus 4 px of padding, but it
                // always keeps at least min(12, height) rows. For example, height 30 and text 14
                // high gives a cut of min(18, 18) = 18, so the graph keeps 12 rows and the scale
                // gets the lower 18. Horizontally the graph then covers only the mapper's device
                // range, not the whole cell.
                int bulletGraphHeight = bulletGraphBounds.Height - scaleBarHeight;
              
                const float scaleBarPadding = 4;

                float textHeight = drawer.MeasureString(FormattedValue + FormattedComparativeValue).Height;
                int bulletGraphHeightDecrement = Math.Min((int)Math.Ceiling(scaleBarPadding + textHeight), bulletGraphHeight);
                bulletGraphBounds = new Rectangle((int)deviceMapper.DeviceRange.Low, 0, (int)deviceMapper.DeviceRange.Span, Size.Height - bulletGraphHeightDecrement);
                scaleBarBounds = new Rectangle(0, bulletGraphBounds.Bottom, Size.Width, bulletGraphHeightDecrement);
            }

            // Prepare colors
            ColorInfo? valueColorInfo = model.ValueColorInfo;
            ColorInfo? comparativeValueColorInfo = model.ComparativeValueColorInfo;
            var backgroundColor = containerBox.GetBackgroundColorInHierarchy();
            var containerBoxColor = containerBox.Color;
            var containerBoxSecondaryColor = containerBox.SecondaryColor;

            ColorInfo valueColor = valueColorInfo ?? containerBoxColor;
            ColorInfo comparativeValueColor = comparativeValueColorInfo ?? containerBoxColor;
            // For a marked cell, the marked effect is applied to the inherited background color.
            ColorInfo backgroundColorEffect = renderCellAsMarked ? model.MarkedColorEffect.ApplyEffect(backgroundColor) : backgroundColor;
            // Starts as the background color and is replaced by the band color under the origin
            // when ranges are drawn. It is used only to pick a readable origin line color.
            ColorInfo colorRangeEffectRendered = backgroundColorEffect;

            drawer.Clear(backgroundColorEffect.ToColor());

            // Ranges are drawn only when the marked effect left the background unchanged. In
            // particular, an unmarked cell always qualifies.
            bool backgroundColorEffectDefaultValue = backgroundColorEffect == backgroundColor;

            // Render ranges
            if (numericDeviceRangeValues != null && model.ShowColorRanges && backgroundColorEffectDefaultValue)
            {
                colorRangeEffectRendered = RenderColorRanges(model, renderCellAsMarked, bulletGraphBounds, drawer, containerBox);
            }

            // Render value bar
            if (!float.IsNaN(numericDeviceValue))
            {
                // For a marked cell, GetBestReadabilityColor chooses between the secondary color
                // and the value color against the marked background. For an unmarked cell, the
                // unmarked effect is applied to the value color instead.
                ColorInfo valueBarColorEffect = renderCellAsMarked ? ColorInfo.GetBestReadabilityColor(backgroundColorEffect, containerBoxSecondaryColor, valueColor) : model.GetUnmarkedColorEffect(containerBox).ApplyEffect(valueColor);
                RenderValueBar(valueBarColorEffect, bulletGraphBounds, drawer);
            }

            // Render comparative value bar
            if (!float.IsNaN(numericDeviceComparativeValue))
            {
                ColorInfo comparativeValueBarColorEffect = renderCellAsMarked ? ColorInfo.GetBestReadabilityColor(backgroundColorEffect, containerBoxSecondaryColor, comparativeValueColor) : model.GetUnmarkedColorEffect(containerBox).ApplyEffect(comparativeValueColor);
                RenderComparativeValueBar(comparativeValueBarColorEffect, bulletGraphBounds, drawer);
            }

            // Render origo
            int origoPosition = (int)Math.Round(numericOrigo);
            // When zero falls at or to the left of the graph's left edge, no origin line is drawn.
            if (origoPosition > bulletGraphBounds.Left)
            {
                ColorInfo origoColor = ColorInfo.GetBestReadabilityColor(colorRangeEffectRendered, containerBoxSecondaryColor, containerBoxColor);
                ColorInfo origoColorEffect = renderCellAsMarked ? origoColor : model.GetUnmarkedColorEffect(containerBox).ApplyEffect(origoColor);
                RenderOrigo(origoPosition, bulletGraphBounds, drawer, origoColorEffect);
            }

            return (scaleBarBounds, bulletGraphBounds);
        }

        private static Rectangle ConvertToGraphicsCoordinates(SfMatrix transform, Rectangle rectangle)
        {
            if (transform == null)
            {
                return rectangle;
            }

            // The top-left and bottom-right corners are transformed, and the rectangle is rebuilt
            // from their difference. For example, a translation by (5, 10) turns (0, 0, 20, 8)
            // into (5, 10, 20, 8). A null transform returns the rectangle unchanged.
            var points = new[] { rectangle.Location, rectangle.Location };
            points[1].Offset(rectangle.Size.Width, rectangle.Size.Height);
            transform.TransformPoints(points);
            return new Rectangle(points[0], new Size(points[1].X - points[0].X, points[1].Y - points[0].Y));
        }

        private static void RenderOrigo(int origoPosition, Rectangle bulletGraphBounds, IDrawer drawer, ColorInfo origoColor)
        {
            using(SfPen pen = new SfPen(origoColor.ToColor()))
            {
                // The line runs from y = 0 to one pixel short of the graph height. The graph
                // rectangle always starts at y = 0 in DrawBulletGraph.
                Point[] points = new Point[] { new Point(origoPosition, 0), new Point(origoPosition, bulletGraphBounds.Height-1) };
                drawer.DrawLine(pen, points[0], points[1]);
            }
        }

        // Iterate ranges in reverse order starting with the innermost range (i.e. the last one)
        // The bar is rendered as the last item, using the appropriate resulting background color
        // Returns remaining background colorEffectrendered
        private ColorInfo RenderColorRanges(BulletGraphMiniatureVisualization model, bool renderCellAsMarked, Rectangle bulletGraphBounds, IDrawer drawer, Box box)
        {
            // Stays white when no stop lies to the right of the origin.
            Color colorCandidate = Color.White;
            ColorEffect markedColorEffect = model.MarkedColorEffect;
            ColorEffect unmarkedColorEffect = model.GetUnmarkedColorEffect(box);
            // The loop goes from the last stop to the first, so lower-index bands are painted over
            // higher-index ones. model.ColorRanges is read with the same index, so it needs at
            // least as many entries as the stop list.
            for (int i = numericDeviceRangeValues.Count - 1; i >= 0; i--)
            {
                BulletGraphColorRange range = model.ColorRanges[i];

                // NOTE: Ignoring the lower boundary (e.g. using "Low" instead of numericDeviceRangeValues.Low).
                // Otherwise the background colorEffect will be underneath the Origo (numericOrigo)
                double deviceValueHighStop = numericDeviceRangeValues[i];
                Color argbColor = renderCellAsMarked ? markedColorEffect.ApplyEffect(range.Color) : unmarkedColorEffect.ApplyEffect(range.Color);
                // Because the loop runs downward, the value that remains is the color of the
                // lowest-index band whose stop lies past the origin.
                if (deviceValueHighStop > numericOrigo)
                {
                    colorCandidate = argbColor;
                }

                using (SfSolidBrush rangeBrush = new SfSolidBrush(argbColor))
                {
                    int highStop = (int)Math.Round(deviceValueHighStop);

                    // Without reversal, a band fills from the graph's left edge to its stop. For
                    // example, left 10 and stop 50.4 give x 10 and width 40. With a reversed axis,
                    // it fills from the stop to the right edge. The Intersect clips stops that lie
                    // outside the graph, and a stop left of the edge gives an empty rectangle.
                    Rectangle rangeBounds = model.ValueAxis.Reversed
                        ? new Rectangle(highStop, bulletGraphBounds.Y, bulletGraphBounds.Right - highStop, bulletGraphBounds.Height)
                        : new Rectangle(bulletGraphBounds.Location, new Size(highStop - bulletGraphBounds.Left, bulletGraphBounds.Height));
                    rangeBounds.Intersect(bulletGraphBounds);
                    drawer.FillRectangle(rangeBrush, rangeBounds);
                }
            }

            return ColorInfo.FromColor(colorCandidate);
        }

        /// <summary>
        /// Draws a bar one third of the graph's height, centered vertically and running between the
        /// origin and the value. For example, height 30 gives top 10 and height 10. Origin 20 and
        /// value 60.6 give x 20 to 61. Where the bar runs past a graph edge, that end becomes a
        /// fade-out gradient instead of a hard cut.
        /// </summary>
        private void RenderValueBar(ColorInfo valueColor, Rectangle bulletGraphBounds, IDrawer drawer)
        {
            using(SfSolidBrush valueBrush = new SfSolidBrush(valueColor.ToColor()))
            {
                const int borderTransitionWidth = 10;

                float middle = bulletGraphBounds.Height / 2f;
                float barHeight = bulletGraphBounds.Height / 3f;
                float valueStart = Math.Min(numericOrigo, numericDeviceValue);
                float valueWidth = Math.Abs(numericDeviceValue - numericOrigo);
                float valueEnd = valueStart + valueWidth;
                int leftPosition = (int)Math.Round(valueStart);
                int rightPosition = (int)Math.Round(valueEnd);
                int top = (int)Math.Round(middle - barHeight / 2f);
                int width = rightPosition - leftPosition;
                int height = (int)Math.Round(barHeight);
                Color transparentColor = Color.FromArgb(0, valueColor.ToColor());

                // The fade is 10 px long, or half the graph width when the graph is under 20 px
                // wide.
                int borderTransitionLength = bulletGraphBounds.Width < 20 ? (int)Math.Floor(bulletGraphBounds.Width / 2f) : borderTransitionWidth;

                // Check if value is starting to the left of the visible bullet graph
                if (valueStart < bulletGraphBounds.Left && rightPosition > bulletGraphBounds.Left)
                {
                    // The fade is at most half the bar and never passes the bar's right end. For
                    // example, left edge 10, bar from 0 to 70: min(35, 10, 60) = 10 gives a
                    // gradient from 10 that is 9 px wide, and the solid part starts at 19.
                    int transitionLength = Math.Min(width / 2, borderTransitionLength);
                    transitionLength = Math.Min(transitionLength, rightPosition - bulletGraphBounds.Left); // Make sure we don't transition further than to the right hand border of the value
                    Rectangle drawBounds = new Rectangle(bulletGraphBounds.Left, top, transitionLength - 1, height);

                    if (drawBounds.Width > 0)
                    {
                        using(SfLinearGradientBrush gradient = new SfLinearGradientBrush(drawBounds, transparentColor, valueColor.ToColor(), SfLinearGradientMode.Horizontal))
                        {
                            // Whether gamma correction is used in the gradient's color blend
                            // depends on a feature toggle.
                            gradient.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
                            drawer.FillRectangle(gradient, drawBounds);
                        }
                    }

                    // Move the starting point to the right
                    leftPosition = drawBounds.Right;
                    width = rightPosition - leftPosition;
                }

                // Check if value is continuing past the end of the visible bullet graph
                if (valueEnd > bulletGraphBounds.Right && leftPosition < bulletGraphBounds.Right)
                {
                    int transitionLength = Math.Min(width / 2, borderTransitionLength);
                    transitionLength = Math.Min(transitionLength, bulletGraphBounds.Right - leftPosition); // Make sure we don't transition further than to the left-hand border of the value
                    // For example, right edge 90 with a 10 px fade gives a gradient at x 80 that
                    // is 9 px wide. The solid part then ends at 81, overlapping the gradient's
                    // first column.
                    Rectangle drawBounds = new Rectangle(bulletGraphBounds.Right - transitionLength, top, transitionLength - 1, height);

                    if (drawBounds.Width > 0)
                    {
                        using (SfLinearGradientBrush gradient = new SfLinearGradientBrush(drawBounds, valueColor.ToColor(), transparentColor, SfLinearGradientMode.Horizontal))
                        {
                            gradient.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
                            drawer.FillRectangle(gradient, drawBounds);
                        }
                    }

                    // Move the ending point to the left
                    rightPosition = drawBounds.Left + 1; // NOTE: Compensate for 1 pixel shrink of transparent rectangle
                    width = rightPosition - leftPosition;
                }

                // Render the valueColor bar
                Rectangle barBounds = new Rectangle(leftPosition, top, width, height);
                drawer.FillRectangle(valueBrush, barBounds);
            }
        }

        private void RenderComparativeValueBar(ColorInfo comparativeValueColor, Rectangle bulletGraphBounds, IDrawer drawer)
        {
            // A marker outside the graph is skipped. NaN is filtered by the caller, because NaN
            // fails both of these tests.
            if (numericDeviceComparativeValue < bulletGraphBounds.Left || numericDeviceComparativeValue > bulletGraphBounds.Right)
            {
                return;
            }

            using(SfSolidBrush comparativeValueBrush = new SfSolidBrush(comparativeValueColor.ToColor()))
            {
                // The marker is 3 px wide around the value. For example, value 50 gives
                // Math.Round(48.5) = 48 under round-half-to-even, so columns 48 to 50. It is then
                // clamped to stay inside the graph.
                int left = (int)Math.Round(numericDeviceComparativeValue - 1.5f);

                int barHeight = bulletGraphBounds.Height - 4; // 2 pixels padding on top and bottom
                left = Math.Min(left, bulletGraphBounds.Right - 3); // 3 is the width of the rectangle
                left = Math.Max(left, bulletGraphBounds.Left);
                Rectangle barBounds = new Rectangle(left, 2, 3, barHeight);
                drawer.FillRectangle(comparativeValueBrush, barBounds);
            }
        }

        private void RenderScale(BulletGraphMiniatureVisualization model, RenderContext ctx, SfMatrix transform, Rectangle scaleBounds)
        {
            // An empty area, such as a scale bar with no room, draws nothing.
            if (scaleBounds.Width <= 0 || scaleBounds.Height <= 0)
            {
                return;
            }

            // NOTE: Convert to graphics coordinates
            scaleBounds = ConvertToGraphicsCoordinates(transform, scaleBounds);

            var newDrawArea = new RectangleF(scaleBounds.X, scaleBounds.Y, scaleBounds.Width, scaleBounds.Height);
            var scale = model.ValueAxis.Scale;
            var box = Box.CreatePath(ContainmentModel.ScaleArea[ContainmentModel.VisualContent], model);
            var drawArea = new DrawArea(newDrawArea, new MarginsF(0, 4), new MarginsF(0, 6), box);

            using (var viewContext = new Plot2dViewContext(box))
            {
                // BeginRender is called before Render each time. The cell's own DeviceMapper is
                // passed so that the ticks line up with the bars.
                scale.BeginRender(0, viewContext);
                scale.Render(ctx, null, drawArea, deviceMapper, viewContext, scale.CreateSingleScaleRenderSettings());
            }
        }

        /// <summary>
        /// Collects the data a client needs to draw the scale: estimated tick positions and labels,
        /// text and tick colors, the numeric domain and font CSS. The result is stored under
        /// "scaleBundle".
        /// </summary>
        private void ClientRenderScale(BulletGraphMiniatureVisualization model, JsonBundle renderBundle, Rectangle scaleBounds)
        {
            if (scaleBounds.Width <= 0 || scaleBounds.Height <= 0)
            {
                return;
            }

            var scale = model.ValueAxis.Scale;
            var settings = model.ValueAxis.Scale.CreateSingleScaleRenderSettings();
            var newDrawArea = new RectangleF(scaleBounds.X, scaleBounds.Y, scaleBounds.Width, scaleBounds.Height);
            var box = Box.CreatePath(ContainmentModel.ScaleArea[ContainmentModel.VisualContent], model);
            var drawArea = new DrawArea(newDrawArea, new MarginsF(0, 4), new MarginsF(0, 6), box);
            var tickShape = new Styles.Shape(ContainmentModel.ScaleTick, drawArea.Box, null);
            // Ticks are laid out with the same DeviceMapper as the bars, so tick positions share
            // their device coordinates.
            IList<RenderableTick> ticks = scale.GetEstimatedTickList(settings, drawArea, deviceMapper);
            
            var scaleBundle = new JsonBundle();
            scaleBundle["bounds"] = scaleBounds.ToBundle();
            scaleBundle["tickList"] = ticks.Select(tick => new JsonBundle() { ["position"] = tick.Position, ["labelOffset"] = tick.LabelOffset, ["label"] = tick.Tick.Label, ["value"] = tick.Tick.Value }).ToList();
            scaleBundle["tickMarkSize"] = settings.TickMarkSize;
            scaleBundle["color"] = drawArea.Box.Color.ToCssRgba();
            scaleBundle["tickColor"] = tickShape.Stroke.Color.ToCssRgba();
            scaleBundle["domainMax"] = deviceMapper.NumericRange.High;
            scaleBundle["domainMin"] = deviceMapper.NumericRange.Low;

            var fontInfoBundle = new JsonBundle();
            // A set font info is copied as its own CSS pairs. Otherwise the CSS is built from the
            // concrete font, and "text-decoration" becomes an empty string when the font is
            // neither struck out nor underlined.
            if (settings.FontInfo.HasValue)
            {
                foreach (var kvp in settings.FontInfo.Value.ToCss())
                {
                    fontInfoBundle[kvp.Key] = kvp.Value;
                }
            }
            else
            {
                fontInfoBundle["font-size"] = $"{settings.Font.Size}px";
                fontInfoBundle["font-family"] = settings.Font.FontFamily.Name;
                fontInfoBundle["font-weight"] = settings.Font.Bold ? "bold" : "normal";
                fontInfoBundle["font-style"] = settings.Font.Italic ? "italic" : "normal";
                var textDecorations = new List<string>();
                if (settings.Font.Strikeout) textDecorations.Add("line-through");
                if (settings.Font.Underline) textDecorations.Add("underline");
                fontInfoBundle["text-decoration"] = string.Join(" ", textDecorations);
            }
            scaleBundle["fontInfo"] = fontInfoBundle;
            
            renderBundle["scaleBundle"] = scaleBundle;
        }

        // Avoid loss of precision (doesn't cause problem in R11 since we don't use JS)
        private float DeviceCoordinateProjection(double value)
        {
            // NaN passes through unchanged so later checks can skip missing values. Other values
            // are mapped and then clamped into the mapper's maximum device range, which can be
            // wider than the graph rectangle; RenderValueBar fades the part that runs past the
            // edges.
            return !double.IsNaN(value)
                ? deviceMapper.MaxDeviceRange.Clamp(deviceMapper.MapToRawDevice(value)) // Needs range double->float
                : float.NaN;
        }

        /// <summary>
        /// Paints onto the context's graphics. Rectangles and line endpoints go through the
        /// transform from cell coordinates, and a null transform draws them as given.
        /// </summary>
        public class ImageDrawer : IDrawer
        {
            private readonly SfGraphics graphics;
            private readonly RenderContext ctx;
            private readonly SfMatrix transform; // Transforms bullets graph coordinates into graphics coordinates

            public ImageDrawer(RenderContext ctx, SfMatrix transform)
            {
                this.ctx = ctx;
                graphics = ctx.Graphics;
                this.transform = transform;
            }

            public void FillRectangle(SfBrush brush, Rectangle rectangle)
            {
                graphics.FillRectangle(brush, ConvertToGraphicsCoordinates(transform, rectangle));
            }

            public void DrawLine(SfPen pen, Point start, Point end)
            {
                var points = new PointF[] { start, end };
                transform?.TransformPoints(points);
                graphics.DrawLine(pen, points[0], points[1]);
            }

            public void Clear(Color color)
            {
                // Clear goes straight to the graphics object without the transform.
                graphics.Clear(color);
            }

            public SizeF MeasureString(string s)
            {
                return ctx.MeasureString(s);
            }
        }

        /// <summary>
        /// Records shapes instead of drawing them. Rectangles and lines are kept in lists, the
        /// background color is written straight into the bundle, and nothing reaches the bundle's
        /// shape keys until FinalizeBundle.
        /// </summary>
        public class SvgDrawer : IDrawer
        {
            private readonly RenderContext ctx;
            JsonBundle renderBundle;
            List<JsonBundle> rectBundles;
            List<JsonBundle> lineBundles;

            public SvgDrawer(RenderContext ctx, JsonBundle renderBundle)
            {
                this.renderBundle = renderBundle;
                this.rectBundles = new List<JsonBundle>();
                this.lineBundles = new List<JsonBundle>();
                this.ctx = ctx;
            }

            public void FillRectangle(SfBrush brush, Rectangle rectangle)
            {
                // Each rectangle gets a new GUID as its gradient id, so gradient references in one
                // client document do not collide.
                Guid id = Guid.NewGuid();
                FillRectangle(brush, rectangle, id.ToString());
            }

            public void FillRectangle(SfBrush brush, Rectangle rectangle, string gradientId)
            {
                var rectBundle = new JsonBundle();
                rectBundle["rect"] = rectangle.ToBundle();
                // A gradient stores its first two colors and is referenced by id as the fill. A
                // solid brush stores its color. Any other brush type records only the rectangle,
                // with no fill.
                if (brush is SfLinearGradientBrush)
                {
                    var linearGradientBrush = (SfLinearGradientBrush)brush;
                    var gradientBundle = new JsonBundle();
                    gradientBundle["color1"] = ColorInfo.FromColor(linearGradientBrush.LinearColors[0]).ToCssColor();
                    gradientBundle["color2"] = ColorInfo.FromColor(linearGradientBrush.LinearColors[1]).ToCssColor();
                    gradientBundle["id"] = gradientId;
                    gradientBundle["rect"] = rectangle.ToBundle();
                    rectBundle["gradient"] = gradientBundle;
                    rectBundle["fill"] = $"url(#{gradientId})";
                }
                else if (brush is SfSolidBrush)
                {
                    var solidBrush = (SfSolidBrush)brush;
                    rectBundle["fill"] = ColorInfo.FromColor(solidBrush.Color).ToCssColor();
                }
                rectBundles.Add(rectBundle);
            }

            public void DrawLine(SfPen pen, Point start, Point end)
            {
                // Coordinates are stored in cell space, unlike ImageDrawer, which transforms them.
                var lineBundle = new JsonBundle
                {
                    ["x1"] = start.X,
                    ["y1"] = start.Y,
                    ["x2"] = end.X,
                    ["y2"] = end.Y,
                    ["stroke"] = ColorInfo.FromColor(pen.Color).ToCssColor()
                };
                lineBundles.Add(lineBundle);
            }

            public void Clear(Color color)
            {
                // Clear only sets the background color; shapes already recorded are kept.
                renderBundle["backgroundColor"] = ColorInfo.FromColor(color).ToCssColor();
            }

            public SizeF MeasureString(string text)
            {
                return ctx.MeasureString(text);
            }

            public void FinalizeBundle()
            {
                // GetRenderBundle calls this once, after DrawBulletGraph has issued every shape.
                renderBundle["rectBundles"] = rectBundles;
                renderBundle["lineBundles"] = lineBundles;
            }
        }

        /// <summary>
        /// Lets DrawBulletGraph and its helpers run unchanged for both bitmap output and JSON
        /// output.
        /// </summary>
        private interface IDrawer
        {
            void FillRectangle(SfBrush brush, Rectangle rectangle);
            void DrawLine(SfPen pen, Point start, Point end);
            void Clear(Color color);
            SizeF MeasureString(string s);
        }
    }
}
