/*
 * Lays out evenly spaced tick positions along a Plot2dPanel's value axis (the inner height, or the
 * width when transposed) and builds, at each tick, a stack of labels, one per feature, for several
 * scales that share one axis. CalculateTicks fills the shared ticks field, and both GetTickList
 * and GetRenderableScale call it first, so each call rebuilds the list for the panel's current
 * size. GetRenderableScale turns each position into a RenderableMultipleTick and sets one
 * dimension of each label's bounds. RenderableScale.Render later fills in the other dimension from
 * the draw area, draws the labels and tick marks, and then draws an axis line along one edge. It
 * returns every drawn label except the "..." markers as RenderedLabel entries.
 */
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Instances of this class encapsulates a list of ticks appropriate for rendering muliple
    /// scales on a plot axis.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class MultipleScaleTickList
    {
        /// <summary>
        /// Tick positions in device coordinates from the last CalculateTicks call. Each call
        /// replaces this with a new list, so a list returned earlier by GetTickList keeps its old
        /// values.
        /// </summary>
        private IList<float> ticks;

        public MultipleScaleTickList()
        {
            ticks = new List<float>();
        }

        /// <summary>
        /// Decides how many ticks fit and spaces them from the start edge to the far edge, both
        /// included. The count is floor(size / (numberScales × labelHeight × 1.5)) + 1, capped by
        /// the scale's maximum and raised to at least 2. Example: a 300-pixel height, 2 scales and
        /// 10-pixel labels give floor(300/30) + 1 = 11 ticks, 30 pixels apart, running from Top to
        /// Top+300.
        /// </summary>
        private void CalculateTicks(IScale scale, Plot2dPanel panel, int numberScales)
        {
            List<float> tempTicks = new List<float>();
            float labelHeight = FontHeightCache.GetHeight(scale.Font);
            int actualTicksGoal;
            float startPoint, tickInterval;
            float size;
            if (!panel.IsTransposed)
            {
                size = panel.InnerBounds.Height;
            }
            else
            {
                size = panel.InnerBounds.Width;
            }

            actualTicksGoal = (int)System.Math.Min(System.Math.Floor(size / (numberScales * labelHeight * 1.5)) + 1, ScaleBase.GetMaximumNumberOfTicks(scale));
            if (actualTicksGoal < 2)
                actualTicksGoal = 2;
            
            // When a scale has a single marker, use an odd number of ticks so that
            // there is a middle tick to put its label on.
            if (CheckForSingleMarkerScales(panel) && actualTicksGoal % 2 == 0)
            {
                // An even goal of at least 2 drops by one. Only a goal of 2 falls below 2 here,
                // and it becomes 3 rather than 1, so the middle index (3-1)/2 = 1 still exists.
                actualTicksGoal = actualTicksGoal - 1;
                if (actualTicksGoal < 2)
                {
                    actualTicksGoal = 3;
                }
            }

            if (!panel.IsTransposed)
            {
                startPoint = panel.InnerBounds.Top;
            }
            else
            {
                startPoint = panel.InnerBounds.Left;
            }
            // With N ticks there are N-1 intervals, so the last tick lands exactly on the far
            // edge. The Max keeps the divisor at 1 or more, although the goal is already at least
            // 2 here.
            tickInterval = size / System.Math.Max(1, (actualTicksGoal - 1));

            for (int i = 0; i < actualTicksGoal; i++)
            {
                float tickPosition = startPoint + i * tickInterval;
                tempTicks.Add(tickPosition);
            }
            ticks = tempTicks;
        }

        /// <summary>
        /// Turns a tick's device position into the data value shown in its label. The position and
        /// the pixels one before and one after are mapped back through the device mapper and, when
        /// the row mapper has a transformer, inverse-transformed. If the centre fails, the result
        /// is null and the caller keeps the dash; if a neighbour fails, it falls back to the centre
        /// value. ScaleBase.FindRoundValueInRange then receives the centre value and the window
        /// spanned by the two neighbours.
        /// </summary>
        private static double? FindMultipleScaleTickValue(float position, ContinuousRowMapper rowMapper, DeviceMapper deviceMapper)
        {
            IValueTransformer t = rowMapper.Transformer;
            double val = deviceMapper.MapFromDevice(position);
            double high = deviceMapper.MapFromDevice(position + 1);
            double low = deviceMapper.MapFromDevice(position - 1);
            double invOrigVal = val;
            double invOrigHigh = high;
            double invOrigLow = low;
            if (t != null)
            {
                if (!t.TryInverseTransform(val, out invOrigVal))
                {
                    return null;
                }
                if (!t.TryInverseTransform(high, out invOrigHigh))
                {
                    invOrigHigh = invOrigVal;
                }
                if (!t.TryInverseTransform(low, out invOrigLow))
                {
                    invOrigLow = invOrigVal;
                }
            }
            return ScaleBase.FindRoundValueInRange(invOrigVal, new Range(invOrigHigh, invOrigLow));
        }

        /// <summary>
        /// True when any Y device mapper has High equal to Low. It checks every mapper on the
        /// panel, not only the features later passed to GetRenderableScale.
        /// </summary>
        private static bool CheckForSingleMarkerScales(Plot2dPanel panel)
        {
            foreach (DeviceMapper m in panel.YDeviceMappers)
            {
                if (m.NumericRange.High == m.NumericRange.Low)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the ticks and labels for one multi-scale axis. It recomputes the tick list and
        /// then, at each tick, stacks one label per visible feature in the order given by features,
        /// centred on the tick. Returns null when features is empty.
        /// </summary>
        public RenderableScale GetRenderableScale(ScaleAxis scaleAxis, IScale scale, Plot2dPanel panel, IList<int> features, int numberScales)
        {
            FeatureMap fm = panel.YFeatureMap;
            CalculateTicks(scale, panel, numberScales);
            float labelHeight = FontHeightCache.GetHeight(scale.Font);
            bool isTransposed = panel.IsTransposed;
            float actualSize;
            if (!isTransposed)
            {
                actualSize = panel.InnerBounds.Height;
            }
            else
            {
                actualSize = panel.InnerBounds.Width;
            }
            int numberOfVisibleFeatures = features.Count, maxLabelsOnOneLine = int.MaxValue;
            if (numberOfVisibleFeatures == 0)
            {
                return null;
            }

            // Full height of one tick's label stack. When it is larger than the space between
            // ticks, it is cut down to that space and only the labels that fit are kept.
            float gapForLabels = numberOfVisibleFeatures * labelHeight;
            int actualTicksGoal = ticks.Count;
            if (numberOfVisibleFeatures * labelHeight > actualSize / actualTicksGoal)
            {
                // Compensate for you did not have resulations to show all labels
                // Instead of showing all labels, show a sub-set e.g. "6 ...".
                gapForLabels = actualSize / actualTicksGoal;
                // Example: 6 features at 10 pixels need 60 pixels, but 300 pixels over 11 ticks
                // leaves 27.27. The gap becomes 27.27, floor(27.27/10) = 2 labels fit, and the
                // second one becomes "...". A result of 0 adds no labels at all. The spacing here
                // divides by the tick count, not by the count minus one.
                maxLabelsOnOneLine = (int)System.Math.Floor(gapForLabels / labelHeight);
            }

            // Labels get a per-feature colour only when the colour axis maps rows by category;
            // otherwise they use the container box colour.
            ColorAxis cAxis = (ColorAxis)scaleAxis.Context.GetService<ColorAxis>();
            CategoryMapper categoryMapper = cAxis.RowMapper as CategoryMapper;
            float tickSize = scale.TickMarkSize;

            List<RenderableMultipleTick> renderableTicks = new List<RenderableMultipleTick>();
            int index = 0;
            ColorInfo defaultColor = panel.ViewContext.ContainerBox.Color;
            foreach (float position in ticks)
            {
                RenderableMultipleTick rTick = new RenderableMultipleTick(position);

                // Adjust labels near edges, aligning first label to the bottom and the last to the
                // top of the plot window, regardless of spacing or location of the tick sequence
                // (which is roughly centered at the corresponding Y value)
                float labelTopY = position - gapForLabels / 2;
                // The first and last ticks pull their stack inward when the margin on that side is
                // smaller than half the stack. Every other tick keeps the centred start.
                float minWindowEdgeDistance = 0.0f;
                float yAdjustSign = 0.0f;
                if (index == 0)
                {
                    if (isTransposed)
                    {
                        minWindowEdgeDistance = panel.Margins.Left;
                        yAdjustSign = -1.0f;
                    }
                    else
                    {
                        minWindowEdgeDistance = panel.Margins.Top;
                        yAdjustSign = -1.0f;
                    }
                }
                else if (index == (actualTicksGoal - 1))
                {
                    if (isTransposed)
                    {
                        minWindowEdgeDistance = panel.Margins.Right;
                        yAdjustSign = 1.0f;
                    }
                    else
                    {
                        minWindowEdgeDistance = panel.Margins.Bottom;
                        yAdjustSign = 1.0f;
                    }
                }
                // min(0, margin - gap/2) is zero when the margin is wide enough and negative
                // otherwise. Example: a margin of 5 and a gap of 27.27 give -8.64. The first
                // tick's sign of -1 moves its stack by +8.64, and the last tick's sign of +1 moves
                // it by -8.64.
                float yAdjust = yAdjustSign * System.Math.Min(0f, minWindowEdgeDistance - gapForLabels / 2);
                labelTopY += yAdjust;

                // Tick length comes from the scale's TickMarkSize. Without this call the tick
                // would draw with length zero.
                rTick.AddTick(position, tickSize);
                // Counts the labels added to this tick. It sets each label's offset within the
                // stack and is compared against maxLabelsOnOneLine.
                int labelsDisplayed = 0;

                foreach (int feature in features)
                {
                    bool singleMarker = false;
                    // Features beyond the label limit add no label, but they still mark the tick
                    // renderable, so a tick whose stack was cut is still drawn.
                    if ((maxLabelsOnOneLine > labelsDisplayed))
                    {
                        DeviceMapper dm = panel.YDeviceMappers[feature];
                        if (dm.NumericRange.High == dm.NumericRange.Low)
                            singleMarker = true;
                        ColorInfo color = defaultColor;
                        // The offset is taken before the increment, so the first label starts at
                        // labelTopY and each later one starts one label height further on.
                        float bottomY = labelTopY + labelsDisplayed * labelHeight;
                        float diff = labelHeight;
                        labelsDisplayed++;

                        if (categoryMapper != null)
                        {
                            int leaf = fm.GetAxisLeafIndex("Color", feature);
                            color = cAxis.GetColorForLeafIndex(leaf);
                        }
                        Label l;
                        // With the default limit of int.MaxValue this never matches. With a limit
                        // of 2, the second label becomes "..." and later features take the else
                        // branch below.
                        if (labelsDisplayed == maxLabelsOnOneLine)
                        {
                            // Add a "...","cut here" line "hidden after label id
                            l = new Label("...", defaultColor);
                        }
                        else
                        {                           
                            string label = "—"; // Em dash (&#8212;)  
                            // For a feature whose range is empty, only the middle tick gets a
                            // value. Example: 11 ticks give index (11-1)/2 = 5. CalculateTicks
                            // keeps the count odd in that case, so this index is the exact middle.
                            if (!singleMarker || index == ((actualTicksGoal - 1) / 2)) //This check prevents scales with one marker from printing out a line of labels
                            {
                                ContinuousRowMapper crm = panel.YRowMappers[feature];
                                double? value = FindMultipleScaleTickValue(position, crm, dm);
                                if (value != null)
                                {
                                    CategoryKey key = CategoryKey.Create(fm.GetKey(feature));
                                    IDataFormatter formatter = scale.Formatting.GetFormatter(crm.DataType, key);
                                    label = crm.GetFormattedValue(value.Value, formatter, scale.DefaultFormatting);
                                    // A tick becomes renderable once any of its labels gets a real
                                    // value. A tick whose labels all stay dashes, and whose stack
                                    // was not cut, is skipped at render time.
                                    rTick.Renderable = true;
                                }
                            }
                            l = new Label(label, color);
                        }
                        // Save the label bounds in the rendered tick
                        if (isTransposed)
                            l.SetHorizontalBounds(bottomY, diff);
                        else
                            l.SetVerticalBounds(bottomY, diff);

                        // Only one axis of the label rectangle is set here: vertical for a normal
                        // panel, horizontal when transposed. RenderableMultipleTick.Render fills
                        // in the other axis from the draw area.
                        rTick.AddLabel(l);
                    }
                    else
                    {
                        rTick.Renderable = true;
                    }
                }
                renderableTicks.Add(rTick);
                index++;
            }

          return new RenderableScale(renderableTicks);
        }

        /// <summary>
        /// Gets a list of positions for ticks to appear at if doing evenly spaced ticks.
        /// </summary>
        /// <param name="scale">The representation details of what the axis should look like.</param>
        /// <param name="panel">The panel to evenly space out the ticks for.</param>
        /// <param name="numberScales">The number of scales that will be drawn.</param>
        /// <returns>A collection of ticks that can be rendered.</returns>
        public IList<float> GetTickList(IScale scale, Plot2dPanel panel, int numberScales)
        {
            // Recomputes the ticks rather than reading the stored list, so the result matches the
            // panel's current bounds. The list returned is the same object as the field.
            CalculateTicks(scale, panel, numberScales);
            return ticks;
        }

        /// <summary>
        /// Class to hold the renderable ticks of a multiple scale.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal class RenderableScale
        {
            /// <summary>
            /// A read-only wrapper over the caller's list; the list itself is not copied.
            /// </summary>
            private readonly IList<RenderableMultipleTick> renderableTicks;

            public RenderableScale(List<RenderableMultipleTick> renderableTicks)
            {
                this.renderableTicks = renderableTicks.AsReadOnly();
            }

            /// <summary>
            /// Renders every tick in order into one label list, then draws the axis line on the
            /// outer bounds. It uses the right edge for Left alignment, the left edge for Right,
            /// the top edge for Top, and one pixel above the bottom edge otherwise.
            /// </summary>
            public List<RenderedLabel> Render(RenderContext ctx, DrawArea drawArea, Alignment alignment)
            {
                List<RenderedLabel> renderedLabels = new List<RenderedLabel>();
                foreach (RenderableMultipleTick rTick in renderableTicks)
                {
                    rTick.Render(ctx, drawArea, alignment, renderedLabels);
                }

                Box a0 = drawArea.Box;
                Styles.Shape s = (a0 != null && a0.Name.Equals("scale-area")) ? new Styles.Shape(ContainmentModel.ScaleLine, a0, null) : null;
                // The stroke comes from the "scale-area" style when the box has that name, and
                // from the box color otherwise, or black if there is no box.
                ColorInfo c = a0?.Color ?? ColorInfo.Black;
                using (SfPen p = s != null ? s.CreateStrokePen() : new SfPen(c.ToColor()))
                {
                    if (p != null)
                    {
                        if (alignment == Alignment.Left)
                        {
                            ctx.DrawLine(p,
                                (float)drawArea.OuterBounds.Right,
                                (float)drawArea.OuterBounds.Top,
                                (float)drawArea.OuterBounds.Right,
                                (float)drawArea.OuterBounds.Bottom);
                        }
                        else if (alignment == Alignment.Right)
                        {
                            ctx.DrawLine(p,
                                (float)drawArea.OuterBounds.Left,
                                (float)drawArea.OuterBounds.Top,
                                (float)drawArea.OuterBounds.Left,
                                (float)drawArea.OuterBounds.Bottom);
                        }
                        else if (alignment == Alignment.Top)
                        {
                            ctx.DrawLine(p,
                                (float)drawArea.OuterBounds.Left,
                                (float)drawArea.OuterBounds.Top,
                                (float)drawArea.OuterBounds.Right,
                                (float)drawArea.OuterBounds.Top);
                        }
                        else
                        {
                            // Require a 1-pixel wide background here, to make the scales stand out from
                            // the plot region (if positioned overlapping the plot graph).
                            ctx.DrawLine(p,
                                (float)drawArea.OuterBounds.Left,
                                (float)drawArea.OuterBounds.Bottom - 1,
                                (float)drawArea.OuterBounds.Right,
                                (float)drawArea.OuterBounds.Bottom - 1);
                        }
                    }
                }
                return renderedLabels;
            }
        }

        /// <summary>
        /// Class to hold collections of multi-scale category labels, with information about the label and tick positioning
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal class RenderableMultipleTick
        {
            private readonly List<Label> labels;
            /// <summary>
            /// Stays false unless GetRenderableScale finds a label value or runs out of room. A
            /// tick that is not renderable draws neither its labels nor its tick mark.
            /// </summary>
            private bool renderable;
            private float tickPosition;
            /// <summary>
            /// Set only by AddTick; it is zero until then.
            /// </summary>
            private float tickLength;

            public RenderableMultipleTick(float tickPosition)
            {
                labels = new List<Label>();
                renderable = false;
                this.tickPosition = tickPosition;
            }

            public bool Renderable
            {
                get
                {
                    return renderable;
                }
                set
                {
                    renderable = value;
                }
            }

            public void AddLabel(Label label)
            {
                labels.Add(label);
            }

            public void AddTick(float position, float length)
            {
                tickPosition = position;
                tickLength = length;
            }
            /// <summary>
            /// When renderable, draws this tick's labels and tick mark and appends every label
            /// except "..." to renderedLabels. Each label's bounds are completed here across the
            /// scale area. For Left, they run from the inner left edge to two pixels short of the
            /// tick at the outer right edge. For Right, they run from two pixels past the tick to
            /// the outer right edge. Top and the remaining case do the same vertically and draw the
            /// text vertically.
            /// </summary>
            public void Render(RenderContext ctx, DrawArea drawArea, Alignment alignment, List<RenderedLabel> renderedLabels)
            {
                if (renderable)
                {
                    using (ctx.UseNewStringFormat(false))
                    {
                        EltenoStringFormat.SetEltenoEllipsedFlags(ctx.StringFormat);

                        // Left-aligned scales push text to the far end of the label box, next to
                        // the tick on the right edge. Right-aligned scales keep text at the near
                        // end, next to the tick on the left edge.
                        ctx.StringFormat.Alignment =
                           (alignment == Alignment.Left || alignment == Alignment.Top) ?
                               SfStringAlignment.Far : SfStringAlignment.Near;
                        foreach (Label l in labels)
                        {
                            bool isHorizontal = true;
                            if (alignment == Alignment.Left)
                            {
                                float labelLeftX = drawArea.InnerBounds.Left;
                                l.SetHorizontalBounds(
                                  labelLeftX,
                                  (float)drawArea.OuterBounds.Right - tickLength - 2 - labelLeftX);
                            }
                            else if (alignment == Alignment.Right)
                            {
                                float labelLeftX = drawArea.InnerBounds.Left + tickLength + 2f;
                                l.SetHorizontalBounds(
                                  labelLeftX,
                                  (float)drawArea.OuterBounds.Right - labelLeftX);
                            }
                            else if (alignment == Alignment.Top)
                            {
                                float labelLeftY = drawArea.OuterBounds.Top + tickLength + 2f;
                                l.SetVerticalBounds(labelLeftY, (float)drawArea.InnerBounds.Bottom - labelLeftY);
                                isHorizontal = false;
                            }
                            else
                            {
                                float labelLeftY = drawArea.InnerBounds.Top;
                                l.SetVerticalBounds(
                                  labelLeftY,
                                  (float)drawArea.OuterBounds.Bottom - tickLength - 2f - labelLeftY);

                                isHorizontal = false;
                            }

                            if (isHorizontal)
                            {
                                ctx.DrawString(l.Color, l.Text, l.Bounds);
                            }
                            else
                            {
                                ctx.DrawVerticalString(l.Color, l.Text, l.Bounds, true);
                            }

                            // Only add non-ellipsed labels to the rendered label list
                            if (l.Text != "...")
                            {
                                renderedLabels.Add(new RenderedLabel(l.Bounds, l.Text));
                            }
                        }
                    }
                    // Draw scale ticks
                    Box a0 = drawArea.Box;
                    // The tick pen comes from the ScaleTick style of a box named "scale-area",
                    // otherwise from the box colour, otherwise black.
                    Styles.Shape s = (a0 != null && a0.Name.Equals("scale-area")) ? new Styles.Shape(ContainmentModel.ScaleTick, a0, null) : null;
                    ColorInfo c = a0?.Color ?? ColorInfo.Black;
                    using (SfPen p = s != null ? s.CreateStrokePen() : new SfPen(c.ToColor()))
                    {
                        // A null pen ends the method; the labels have already been drawn by this
                        // point.
                        if (p == null)
                        {
                            return;
                        }

                        // Each tick runs tickLength pixels inward from the outer edge that carries
                        // the axis line, placed at tickPosition along that edge.
                        if (alignment == Alignment.Left)
                        {
                            float x1 = (float)drawArea.OuterBounds.Right - tickLength;
                            float x2 = (float)drawArea.OuterBounds.Right;
                            ctx.DrawLine(p, x1, tickPosition, x2, tickPosition);
                        }
                        else if (alignment == Alignment.Right)
                        {
                            float x1 = (float)drawArea.OuterBounds.Left;
                            float x2 = (float)drawArea.OuterBounds.Left + tickLength;
                            ctx.DrawLine(p, x1, tickPosition, x2, tickPosition);
                        }
                        else if (alignment == Alignment.Top)
                        {
                            ctx.DrawLine(p,
                                tickPosition,
                                (float)drawArea.OuterBounds.Top,
                                tickPosition,
                                (float)drawArea.OuterBounds.Top + tickLength);
                        }
                        else
                        {
                            ctx.DrawLine(p,
                                tickPosition,
                                (float)drawArea.OuterBounds.Bottom - tickLength,
                                tickPosition,
                                (float)drawArea.OuterBounds.Bottom);
                        }
                    }
                } // end if (renderable)
            }
        }

        /// <summary>
        /// A category label of a multiple scale tick, with its text, color and bounds.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal class Label
        {
            /// <summary>
            /// Kept as a struct field so SetVerticalBounds and SetHorizontalBounds can each change
            /// one axis in place and leave the other as it was.
            /// </summary>
            private RectangleF bounds;
            private string text;
            private ColorInfo color;

            public Label(string text, ColorInfo color)
            {
                this.text = text;
                this.color = color;
            }

            /// <summary>
            /// Get the bounds of this label after the scales have been arranged.
            /// </summary>
            public RectangleF Bounds
            {
                get
                {
                    return bounds;
                }
                set
                {
                    bounds = value;
                }
            }

            public void SetVerticalBounds(float top, float height)
            {
                bounds.Y = top;
                bounds.Height = height;
            }

            public void SetHorizontalBounds(float left, float width)
            {
                bounds.X = left;
                bounds.Width = width;
            }

            /// <summary>
            /// The text rendered at the label.
            /// </summary>
            public string Text
            {
                get
                {
                    return text;
                }

                set
                {
                    text = value;
                }
            }

            public ColorInfo Color
            {
                get
                {
                    return color;
                }

                set
                {
                    color = value;
                }
            }

        }
    }
}
