/*
 * Turns the rows of a bar or waterfall chart's plot data view into pixel layouts, one per panel,
 * and draws, picks, marks, highlights and labels them. GetBarChartLayout reads cursors over the
 * view and builds one BarSegment per valid row. It groups the segments into Bar objects by x
 * category, adds waterfall total bars, shadow bars and border and stretch hints, and caches the
 * resulting BarChartLayout in the panel's CustomData. The overrides for activating, marking,
 * picking, rendering and labelling all read that cached layout, and OnRenderPanel clears it first
 * so each render rebuilds it from current data. Bar coordinates are computed with the value axis
 * vertical and swapped afterwards when the chart is transposed.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using Shape = Elteno.Dxp.Application.Visuals.Styles.Shape;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Internal class containing logic for rendering bar charts.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class BarChartLayer : ChartLayer
    {
        /// <summary>
        /// Added to 20 percent of the bar thickness to get the half-length of an error bar end cap.
        /// For a bar 10 pixels wide the cap reaches 10 * 0.2 + 2 = 4 pixels to each side of the bar
        /// centre.
        /// </summary>
        private const float errorBarEndCapAdditionalPixels = 2f;

        /// <summary>
        /// The info for one row shadow for a bar chart.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal struct ShadowBarInformation
        {
            /// <summary>
            /// The pixel bounds of the shadow shape for one row.
            /// </summary>
            public RectangleF Bounds;

            /// <summary>
            /// The value range of the shadow for one row.
            /// </summary>
            public Range Range;

            /// <summary>
            /// Instantiates an instance of <see cref="ShadowBarInformation"/>.
            /// </summary>
            /// <param name="bounds">The pixel bounds of the bar shape.</param>
            /// <param name="range">The value range of the shadow.</param>
            public ShadowBarInformation(RectangleF bounds, Range range)
            {
                // This is a struct, so code that changes Bounds on a copy taken from a list must
                // write the copy back into the list, as Transpose does.
                Bounds = bounds;
                Range = range;
            }
        }

        /// <summary>
        /// Stretching direction for a bar segment.
        /// </summary>
        [Flags]
        internal enum SegmentStretch : byte
        {
            /// <summary>
            /// No stretch.
            /// </summary>
            None = 0,

            /// <summary>
            /// Stretch only horizontally.
            /// </summary>
            Width = 1,

            /// <summary>
            /// Stretch only vertically.
            /// </summary>
            Height = 2,
        }

        /// <summary>
        /// The information for how to draw one segment.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class BarSegment
        {
            /// <summary>
            /// Orders segments largest first, so that labels for the biggest bars are placed before
            /// smaller ones can crowd them out.
            /// </summary>
            public class SizeComparer : IComparer<BarSegment>
            {
                /// <summary>
                /// Null segments are not handled; callers pass only segments taken from a layout.
                /// </summary>
                public int Compare(BarSegment x, BarSegment y)
                {
                    // Absolute heights are used, so a negative-extent rectangle and a positive one
                    // of the same size compare equal on this key.
                    float xHeight = Math.Abs(x.bounds.Height);
                    float yHeight = Math.Abs(y.bounds.Height);

                    // The arguments are swapped (y before x), which sorts in descending order: a
                    // segment 50 pixels tall comes before one 20 pixels tall.
                    int heightCompare = yHeight.CompareTo(xHeight);

                    if (heightCompare != 0)
                    {
                        return heightCompare;
                    }

                    // Ties on pixel height fall back to the data value, also descending, so for
                    // two 30-pixel bars the one with value 7 comes before the one with value 3.
                    return y.value.CompareTo(x.value);
                }
            }

            /// <summary>
            /// Already has the marked or unmarked colour effect applied by the code that creates
            /// the segment.
            /// </summary>
            private readonly ColorInfo color;
            /// <summary>
            /// Shown in tooltips and percentage labels. GetBarChartLayout fills it with the stacked
            /// end value for waterfalls, the share (y1 - y0) for 100 percent stacks, and the raw y
            /// value otherwise.
            /// </summary>
            private readonly double displayValue;

            /// <summary>
            /// Pixel coordinate on the value axis where error lines start; NaN when the rectangle
            /// builder could not place the bar.
            /// </summary>
            private readonly float errorStart;
            private readonly bool interactive;
            private readonly bool isMarked;
            private readonly string label;
            /// <summary>
            /// A device coordinate on the value axis, not a data value; NaN means no lower error
            /// line is drawn.
            /// </summary>
            private readonly float lowerError;
            /// <summary>
            /// Row in the plot data view. Total bars use -1, which is what IsTotalBar tests.
            /// </summary>
            private readonly int rowIndex;
            /// <summary>
            /// Null for ordinary segments built in GetBarChartLayout. Total bars carry every row
            /// gathered for their waterfall level.
            /// </summary>
            private readonly IndexSet rows;
            /// <summary>
            /// For total bars this is the subset of Rows that passed the interactive filter.
            /// Marking and picking a total bar use this set instead of RowIndex.
            /// </summary>
            private readonly IndexSet interactiveRows;
            /// <summary>
            /// Device coordinate like lowerError; NaN disables the upper error line.
            /// </summary>
            private readonly float upperError;
            /// <summary>
            /// Signed y value of the row. Its sign decides whether Bar.AddSegment files the segment
            /// as positive or negative; zero counts as positive.
            /// </summary>
            private readonly double value;
            /// <summary>
            /// Running end of the segment on the value axis. Bar.AddSegment keeps the largest and
            /// smallest of these as the positive and negative bar heights.
            /// </summary>
            private readonly double y1;
            private readonly bool yAxisIsReversed;
            /// <summary>
            /// Series category for ordinary segments, or the series loop index for total bars.
            /// Waterfall neighbour search and connecting-line keys match on it.
            /// </summary>
            private readonly int segmentIndex;
            /// <summary>
            /// Category index on the x axis, which is also the index of the owning Bar in the
            /// layout.
            /// </summary>
            private readonly int barIndex;

            /// <summary>
            /// Mutable because BarChartLayout.Transpose swaps its axes after the layout is built.
            /// </summary>
            private RectangleF bounds;
            /// <summary>
            /// Set by UpdateSegmentFillBounds. It chooses the one-pixel strip that BorderFillBounds
            /// returns and FillBounds leaves out.
            /// </summary>
            private SegmentBorder border;
            /// <summary>
            /// Flags that grow the fill by one pixel in width or height. UpdateSegmentFillBounds
            /// combines them with the initial value from GetBarChartLayout.
            /// </summary>
            private SegmentStretch stretch;

            /// <summary>
            /// Create a new bar segment.
            /// </summary>
            /// <param name="bounds">The bounds in screen pixel of the bar.</param>
            /// <param name="yAxisIsReversed">Whether this bar should be drawn like the segment should be drawn when y axis is reversed.</param>
            /// <param name="errorStart">The starting position of the error bar (if present).</param>
            /// <param name="upperError">The upper error bar position (if present).</param>
            /// <param name="lowerError">The lower error position (if present).</param>
            /// <param name="rowIndex">The row index to which this segment belongs.</param>
            /// <param name="value">The bar segment value.</param>
            /// <param name="rows">The row this bar represents.</param>
            /// <param name="interactiveRows">The rows that are interactive for this segment. Will usually be the same as rows, but in total bar in a waterfall chart they differ.</param>
            /// <param name="y1">The other bar end value.</param>
            /// <param name="displayValue">The value to be displayed on mouse clicks and in tooltips.</param>
            /// <param name="isMarked">Is the bar marked?</param>
            /// <param name="color">The color for the bar.</param>
            /// <param name="label">The label for the bar.</param>
            /// <param name="interactive">Is this segment interactive?</param>
            /// <param name="barIndex">The index of the bar, left to right, in thebar chart.</param>
            /// <param name="segmentIndex">The index of this segment from bottom to top, within this (possible stacked) bar</param>
            /// <param name="segmentStretch">Stretching of the segment.</param>
            public BarSegment(RectangleF bounds, bool yAxisIsReversed, float errorStart, float upperError, float lowerError, int rowIndex, IndexSet rows, IndexSet interactiveRows, double value, double y1, double displayValue, bool isMarked, ColorInfo color, string label, bool interactive, int barIndex, int segmentIndex, SegmentStretch segmentStretch)
            {
                // Only stores the arguments; no argument is checked, and null row sets are allowed
                // for ordinary segments.
                this.bounds = bounds;
                this.yAxisIsReversed = yAxisIsReversed;
                this.errorStart = errorStart;
                this.upperError = upperError;
                this.lowerError = lowerError;
                this.rowIndex = rowIndex;
                this.rows = rows;
                this.interactiveRows = interactiveRows;
                this.displayValue = displayValue;
                this.value = value;
                this.y1 = y1;
                this.isMarked = isMarked;
                this.color = color;
                this.label = label;
                this.interactive = interactive;
                this.barIndex = barIndex;
                this.segmentIndex = segmentIndex;
                stretch = segmentStretch;
            }

            /// <summary>
            /// Gets or sets the bounds in screen pixel of the bar.
            /// </summary>
            /// <value>The bounds.</value>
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

            /// <summary>
            /// The rectangle actually filled with the segment colour: the bounds grown by the
            /// stretch flags, minus the one-pixel border strip on the side named by Border.
            /// </summary>
            public RectangleF FillBounds
            {
                get
                {
                    RectangleF fillBounds = Bounds;
                    // A one-pixel stretch closes sub-pixel gaps between adjacent stacked segments
                    // that would otherwise show background.
                    if (Stretch.HasFlag(SegmentStretch.Width)) fillBounds.Width += 1;
                    if (Stretch.HasFlag(SegmentStretch.Height)) fillBounds.Height += 1;
                    // Example: bounds (10, 20, 30, 40) with Height stretch become (10, 20, 30,
                    // 41); with Border Bottom the fill is (10, 20, 30, 40), leaving row 60 for the
                    // border.
                    switch (Border)
                    {
                        case SegmentBorder.Left: return new RectangleF(fillBounds.X + 1, fillBounds.Y, fillBounds.Width - 1, fillBounds.Height);
                        case SegmentBorder.Top: return new RectangleF(fillBounds.X, fillBounds.Y + 1, fillBounds.Width, fillBounds.Height - 1);
                        case SegmentBorder.Right: return new RectangleF(fillBounds.X, fillBounds.Y, fillBounds.Width - 1, fillBounds.Height);
                        case SegmentBorder.Bottom: return new RectangleF(fillBounds.X, fillBounds.Y, fillBounds.Width, fillBounds.Height - 1);
                        default: return fillBounds;
                    }
                }
            }
            /// <summary>
            /// The one-pixel strip that FillBounds leaves out, filled with the outline colour by
            /// OnRenderPanel. It uses the same stretched rectangle, so the two always tile the
            /// stretched bounds exactly.
            /// </summary>
            public RectangleF BorderFillBounds
            {
                get
                {
                    RectangleF fillBounds = Bounds;
                    if (Stretch.HasFlag(SegmentStretch.Width)) fillBounds.Width += 1;
                    if (Stretch.HasFlag(SegmentStretch.Height)) fillBounds.Height += 1;
                    switch (Border)
                    {
                        case SegmentBorder.Left: return new RectangleF(fillBounds.X, fillBounds.Y, 1, fillBounds.Height);
                        case SegmentBorder.Top: return new RectangleF(fillBounds.X, fillBounds.Y, fillBounds.Width, 1);
                        // Right and Bottom strips sit on the last pixel inside the stretched
                        // rectangle, hence the minus one.
                        case SegmentBorder.Right: return new RectangleF(fillBounds.Right - 1, fillBounds.Y, 1, fillBounds.Height);
                        case SegmentBorder.Bottom: return new RectangleF(fillBounds.X, fillBounds.Bottom - 1, fillBounds.Width, 1);
                        // An empty rectangle tells OnRenderPanel not to draw a border for this
                        // segment.
                        default: return RectangleF.Empty;
                    }
                }
            }

            /// <summary>
            /// Gets the color for the bar.
            /// </summary>
            /// <value>The color.</value>
            public ColorInfo Color
            {
                get
                {
                    return color;
                }
            }

            /// <summary>
            /// Gets the value to be displayed in tooltips (and on selection).
            /// </summary>
            public double DisplayValue
            {
                get
                {
                    return displayValue;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this segment is interactive.
            /// </summary>
            /// <value><see langword="true"/> if interactive; otherwise, <see langword="false"/>.</value>
            public bool Interactive
            {
                get
                {
                    return interactive;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the bar is marked.
            /// </summary>
            /// <value><see langword="true"/> if marked; otherwise, <see langword="false"/>.</value>
            public bool IsMarked
            {
                get
                {
                    return isMarked;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the bar value is negative.
            /// </summary>
            /// <value><see langword="true"/> if negative; otherwise, <see langword="false"/>.</value>
            public bool IsNegative
            {
                get
                {
                    // A zero value counts as positive here, matching how Bar.AddSegment and
                    // AdjustZeroAreaRectangle treat zero-height bars.
                    return value < 0;
                }
            }

            /// <summary>
            /// Get whether this bar should be drawn like the segment should be drawn when y axis is reversed.
            /// </summary>
            /// <value><see langword="true"/> if yAxisIsReversed; otherwise, <see langword="false"/>.</value>
            public bool IsYAxisReversed
            {
                get
                {
                    return yAxisIsReversed;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is a total bar.
            /// </summary>
            /// <value><see langword="true"/> if this instance is a total bar; otherwise, <see langword="false"/>.</value>
            public bool IsTotalBar
            {
                get
                {
                    // Only total bars made by AddTotalBars are built with row index -1.
                    return RowIndex == -1;
                }
            }

            /// <summary>
            /// Gets the label for the bar.
            /// </summary>
            /// <value>The label.</value>
            public string Label
            {
                get
                {
                    return label;
                }
            }

            /// <summary>
            /// Gets the row index to which this segment belongs.
            /// </summary>
            /// <value>The row index.</value>
            public int RowIndex
            {
                get
                {
                    return rowIndex;
                }
            }

            /// <summary>
            /// Gets the starting position of the error bar (if present).
            /// </summary>
            public float ErrorStart
            {
                get { return errorStart; }
            }

            /// <summary>
            /// Gets the lower error position (if present).
            /// </summary>
            public float LowerError
            {
                get { return lowerError; }
            }

            /// <summary>
            /// Gets the upper error position (if present).
            /// </summary>
            public float UpperError
            {
                get { return upperError; }
            }

            /// <summary>
            /// Gets the bar segment value.
            /// </summary>
            public double Value
            {
                get
                {
                    return value;
                }
            }

            /// <summary>
            /// Gets the other bar end value.
            /// </summary>
            public double Y1
            {
                get
                {
                    return y1;
                }
            }

            /// <summary>
            /// Gets the index of the bar, left to right, in thebar chart.
            /// </summary>
            public int BarIndex
            {
                get
                {
                    return barIndex;
                }
            }

            /// <summary>
            /// Gets the index of this segment from bottom to top, within this (possible stacked) bar.
            /// </summary>
            public int SegmentIndex
            {
                get
                {
                    return segmentIndex;
                }
            }

            /// <summary>
            /// Gets the rows this bar represents.
            /// </summary>
            public IndexSet Rows
            {
                get
                {
                    return rows;
                }
            }

            /// <summary>
            /// Gets the rows that are interactive for this segment. Will usually be the same as rows, but in total bar in a waterfall chart they differ.
            /// </summary>
            public IndexSet InteractiveRows
            {
                get
                {
                    return interactiveRows;
                }
            }

            /// <summary>
            /// Gets or sets which border to draw at this segment.
            /// </summary>
            public SegmentBorder Border
            {
                get
                {
                    return border;
                }

                set
                {
                    border = value;
                }
            }

            /// <summary>
            /// Gets or sets the stretching of this segment, to compensate for dithering.
            /// </summary>
            public SegmentStretch Stretch
            {
                get
                {
                    return stretch;
                }

                set
                {
                    stretch = value;
                }
            }
        }

        /// <summary>
        /// The information for how to draw one bar.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class Bar
        {
            /// <summary>
            /// Null when the bar was built in mixed mode; then every segment goes into
            /// allMixedSegments instead.
            /// </summary>
            private readonly IList<BarSegment> negativeSegments;
            private readonly IList<BarSegment> positiveSegments;

            /// <summary>
            /// Used for waterfall charts, where positive and negative steps must keep their data
            /// order within one bar instead of being split by sign.
            /// </summary>
            private readonly IList<BarSegment> allMixedSegments;
            private bool isMarked;
            /// <summary>
            /// Lowest Y1 among negative segments, starting at 0, so it is never above zero; stays 0
            /// in mixed mode.
            /// </summary>
            private double negativeHeight;
            /// <summary>
            /// Highest Y1 among positive segments, starting at 0, so it is never below zero; stays
            /// 0 in mixed mode.
            /// </summary>
            private double positiveHeight;

            /// <summary>
            /// Create a bar.
            /// </summary>
            public Bar(bool mixPositiveAndNegativeSegments)
            {
                // Exactly one storage mode is set up. Code that reads PositiveSegments or
                // NegativeSegments gets null in mixed mode and must go through AllSegments or
                // MixedSegments instead.
                if (mixPositiveAndNegativeSegments)
                {
                    allMixedSegments = new List<BarSegment>();
                }
                else
                {
                    negativeSegments = new List<BarSegment>();
                    positiveSegments = new List<BarSegment>();
                }
            }

            /// <summary>
            /// Filters AllSegments lazily, so the order is the same: positive before negative, or
            /// insertion order in mixed mode.
            /// </summary>
            public IEnumerable<BarSegment> AllInteractiveSegments
            {
                get
                {
                    return AllSegments.Where(s => s.Interactive);
                }
            }

            /// <summary>
            /// Null unless the bar was created in mixed mode. FindBar and FindLevel test this on
            /// the first bar to pick the search strategy.
            /// </summary>
            public IList<BarSegment> MixedSegments
            {
                get
                {
                    return allMixedSegments;
                }
            }

            /// <summary>
            /// Iterator, so every enumeration walks the live lists; segments added later show up in
            /// enumerations started afterwards.
            /// </summary>
            public IEnumerable<BarSegment> AllSegments
            {
                get
                {
                    if (allMixedSegments != null)
                    {
                        foreach (BarSegment segment in allMixedSegments)
                        {
                            yield return segment;
                        }
                    }
                    else
                    {
                        foreach (BarSegment segment in positiveSegments)
                        {
                            yield return segment;
                        }

                        foreach (BarSegment segment in negativeSegments)
                        {
                            yield return segment;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets whether this bar is marked or not.
            /// </summary>
            public bool IsMarked
            {
                get
                {
                    return isMarked;
                }
            }

            public double PositiveHeight
            {
                get
                {
                    return positiveHeight;
                }
            }

            public double NegativeHeight
            {
                get
                {
                    return negativeHeight;
                }
            }

            /// <summary>
            /// Null in mixed mode. Index 0 is the segment added first, which GenerateBarLabel uses
            /// for the category key.
            /// </summary>
            public IList<BarSegment> PositiveSegments
            {
                get
                {
                    return positiveSegments;
                }
            }

            public IList<BarSegment> NegativeSegments
            {
                get
                {
                    return negativeSegments;
                }
            }

            /// <summary>
            /// Adds the segment to this bar.
            /// </summary>
            /// <param name="segment">The segment.</param>
            public void AddSegment(BarSegment segment)
            {
                // A bar counts as marked as soon as any of its segments is marked; the flag never
                // goes back to false.
                isMarked |= segment.IsMarked;
                if (allMixedSegments != null)
                {
                    allMixedSegments.Add(segment);
                }
                else
                {
                    // Zero values are filed as positive.
                    if (segment.Value < 0)
                    {
                        negativeSegments.Add(segment);
                        // Example: adding negative segments with Y1 of -3 and then -7 leaves
                        // negativeHeight at -7.
                        negativeHeight = Math.Min(negativeHeight, segment.Y1);
                    }
                    else
                    {
                        positiveSegments.Add(segment);
                        // Example: positive segments with Y1 of 4 and then 9 leave positiveHeight
                        // at 9, the top of the stack.
                        positiveHeight = Math.Max(positiveHeight, segment.Y1);
                    }
                }
            }

            /// <summary>
            /// Gets the complete bounds of the negative parts of the bar, including all segments.
            /// </summary>
            /// <returns>The complete bounds of the negative parts of the bar.</returns>
            public RectangleF GetNegativeBounds()
            {
                return GetBounds(negativeSegments);
            }

            /// <summary>
            /// Gets the complete bounds of the positive parts of the bar, including all segments.
            /// </summary>
            /// <returns>The complete bounds of the positive parts of the bar.</returns>
            public RectangleF GetPositiveBounds()
            {
                return GetBounds(positiveSegments);
            }

            /// <summary>
            /// Determines whether this is the last segment in this bar.
            /// </summary>
            /// <param name="segment">The segment to test.</param>
            /// <returns>
            ///    <see langword="true"/> if [is last segment] [the specified segment]; otherwise, <see langword="false"/>.
            /// </returns>
            public bool IsLastSegment(BarSegment segment)
            {
                // Compares by reference, so only the exact segment instance stored last in a list
                // matches.
                if (allMixedSegments != null)
                {
                    return allMixedSegments.Count > 0 && allMixedSegments[allMixedSegments.Count - 1] == segment;
                }
                else
                {
                    // In split mode, a segment is last if it ends either the positive or the
                    // negative list, so each side of a bar has its own last segment.
                    if (positiveSegments.Count > 0 && positiveSegments[positiveSegments.Count - 1] == segment)
                    {
                        return true;
                    }

                    if (negativeSegments.Count > 0 && negativeSegments[negativeSegments.Count - 1] == segment)
                    {
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Only the first and last segments are united, so the result covers the whole stack
            /// when the segments in between lie between those two.
            /// </summary>
            private static RectangleF GetBounds(IList<BarSegment> segments)
            {
                int count = segments.Count;
                if (count > 0)
                {
                    // Example: first segment (10, 80, 20, 20) and last (10, 40, 20, 20) give (10,
                    // 40, 20, 60).
                    return RectangleF.Union(segments[0].Bounds, segments[count - 1].Bounds);
                }
                else
                {
                    // An empty result makes GenerateBarLabel skip the label for that side of the
                    // bar.
                    return RectangleF.Empty;
                }
            }
        }

        /// <summary>
        /// Represents the complete data for how the bar chart renders bars and segments.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class BarChartLayout
        {
            /// <summary>
            /// Pre-filled with one Bar per x category, so a category index can be used directly as
            /// a list index even for categories without rows.
            /// </summary>
            private readonly IList<Bar> bars;
            /// <summary>
            /// Set from the marking cursor in GetBarChartLayout. Label generation reads it to skip
            /// work when only marked labels are wanted.
            /// </summary>
            private bool hasMarkedBars;
            /// <summary>
            /// Null when the chart has no shadow view rows; BuildShadows fills it, and rendering
            /// and Transpose test it for null.
            /// </summary>
            private IList<ShadowBarInformation> shadowBars;
            /// <summary>
            /// Largest bar thickness across the category axis, measured before transposition.
            /// OnRenderPanelLabels compares it with the label font height to decide whether segment
            /// labels fit.
            /// </summary>
            private float standardBarWidth;

            /// <summary>
            /// Create the layout.
            /// </summary>
            public BarChartLayout(int barCount, bool mixNegativeAndPositiveSegments)
            {
                // Every bar gets the same storage mode. FindBar and FindLevel rely on this when
                // they test only bars[0] for mixed mode.
                bars = new ChunkedList<Bar>(barCount);
                for (int i = 0; i < barCount; i++)
                {
                    bars.Add(new Bar(mixNegativeAndPositiveSegments));
                }
            }

            /// <summary>
            /// Gets the bars of this chart.
            /// </summary>
            public IList<Bar> Bars
            {
                get
                {
                    return bars;
                }
            }

            /// <summary>
            /// Gets or sets if the chart has marked bars.
            /// </summary>
            public bool HasMarkedBars
            {
                get
                {
                    return hasMarkedBars;
                }

                set
                {
                    hasMarkedBars = value;
                }
            }

            /// <summary>
            /// Gets the segments of the chart ordered from unmarked to marked.
            /// </summary>
            /// <value>The segments.</value>
            public IEnumerable<BarSegment> SegmentsOrderedByMarking
            {
                get
                {
                    // We don't want to do a ToList of the enumeration below because that would be really expensive for large charts
                    // (this property is used for each redraw).
                    IList<BarSegment> markedSegments = new List<BarSegment>();
                    // One pass: unmarked segments are yielded straight away and marked ones are
                    // held back and yielded at the end, so marked bars are drawn on top.
                    foreach (BarSegment segment in GetAllSegments())
                    {
                        if (segment.IsMarked)
                        {
                            markedSegments.Add(segment);
                        }
                        else
                        {
                            yield return segment;
                        }
                    }

                    // Marked segments keep their relative order from GetAllSegments.
                    foreach (BarSegment segment in markedSegments)
                    {
                        yield return segment;
                    }
                }
            }

            public IList<ShadowBarInformation> ShadowBars
            {
                get
                {
                    return shadowBars;
                }

                set
                {
                    shadowBars = value;
                }
            }

            /// <summary>
            /// Written with Math.Max for each new rectangle, so it only grows while the layout is
            /// built.
            /// </summary>
            public float StandardBarWidth
            {
                get
                {
                    return standardBarWidth;
                }
                set
                {
                    standardBarWidth = value;
                }
            }

            /// <summary>
            /// Finds the interactive segment next to the given one in the pick direction, wrapping
            /// around the ends. Returns null when the segment is not in this layout. Waterfall
            /// charts use a separate walk through the mixed lists.
            /// </summary>
            public BarSegment FindNeighbor(IWaterfallChart waterfallChart, BarSegment segment, PickDirection pickDirection)
            {
                // The returned index is encoded: values below Bars.Count mean a positive segment,
                // and values from Bars.Count up mean a negative segment of bar (index -
                // Bars.Count).
                int bar = FindBar(segment);

                if (bar == -1)
                {
                    // The bar is no bar actually.
                    return null;
                }

                int level = FindLevel(bar, segment);

                if (level == -1)
                {
                    // The level is no bar actually.
                    return null;
                }

                if (waterfallChart != null)
                {
                    return FindNeighborForWaterfall(waterfallChart, bar, level, pickDirection);
                }

                bool positiveBar = false;
                int barCount = bars.Count;

                // Decodes FindBar's result. Example: with 5 bars, 7 means negative side of bar 2,
                // so positiveBar becomes false and bar becomes 2.
                positiveBar = bar < barCount;
                bar %= barCount;

                bool notInteractive;
                switch (pickDirection)
                {
                    // Left and right moves stay on the same sign side and try to keep the stack
                    // level, using the nearest interactive level in the target bar.
                    case PickDirection.Right:
                        {
                            do
                            {
                                bar++;
                                // Adding barCount before the modulo makes the step wrap at both
                                // ends: from bar 4 of 5, moving right reaches bar 0.
                                bar = (bar + barCount) % barCount;

                                IList<BarSegment> segments = positiveBar ? bars[bar].PositiveSegments : bars[bar].NegativeSegments;
                                // Bars with nothing on this sign side are skipped and the walk
                                // moves on.
                                notInteractive = segments.Count == 0;

                                if (!notInteractive)
                                {
                                    // The level is passed by ref, so it becomes the level actually
                                    // chosen in the target bar and later moves start from there.
                                    notInteractive = !BarChartLayer.FindInteractiveSegmentNearLevel(segments, ref level);
                                }
                            }
                            while (notInteractive);

                            break;
                        }

                    case PickDirection.Left:
                        {
                            do
                            {
                                bar--;
                                bar = (bar + barCount) % barCount;

                                IList<BarSegment> segments = positiveBar ? bars[bar].PositiveSegments : bars[bar].NegativeSegments;
                                notInteractive = segments.Count == 0;

                                if (!notInteractive)
                                {
                                    notInteractive = !BarChartLayer.FindInteractiveSegmentNearLevel(segments, ref level);
                                }
                            }
                            while (notInteractive);

                            break;
                        }

                    // Up walks the whole bar as one cycle: positive segments upward, then the
                    // negative list from its far end back toward zero, then positive again.
                    // Non-interactive segments are stepped over.
                    case PickDirection.Up:
                        {
                            BarSegment segment1;
                            do
                            {
                                if (positiveBar)
                                {
                                    level++;
                                    if (level >= bars[bar].PositiveSegments.Count)
                                    {
                                        // Past the top of the positive stack the walk jumps to the
                                        // last negative segment, which is the bottom of the bar,
                                        // and works back up toward the axis.
                                        if (bars[bar].NegativeSegments.Count > 0)
                                        {
                                            positiveBar = false;
                                            level = bars[bar].NegativeSegments.Count - 1;
                                        }
                                        else
                                        {
                                            // With no negative segments, stepping past the top
                                            // wraps to the first positive segment.
                                            level = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // Negative lists are ordered away from zero, so moving up
                                    // means a lower index.
                                    level--;
                                    if (level < 0)
                                    {
                                        // There's no positive segments or we're above them in the negative segments
                                        if (bars[bar].PositiveSegments.Count > 0)
                                        {
                                            positiveBar = true;
                                            level = 0;
                                        }
                                        else
                                        {
                                            level = bars[bar].NegativeSegments.Count - 1;
                                        }
                                    }
                                }

                                //// This will not crash due to bars always being added to empty segment lists if they dont exist.
                                //// e.g. a bar will always have a positive or a negative list, even if they are empty.
                                segment1 = positiveBar ? bars[bar].PositiveSegments[level] : bars[bar].NegativeSegments[level];
                            }
                            while (!segment1.Interactive);

                            break;
                        }

                    // Covers Down: the mirror of the Up cycle, walking positive segments downward
                    // into the negative list and from its far end back to the top of the positive
                    // stack.
                    default:
                        {
                            BarSegment segment2;
                            do
                            {
                                if (positiveBar)
                                {
                                    level--;
                                    if (level < 0)
                                    {
                                        // There is negative segments
                                        if (bars[bar].NegativeSegments.Count > 0)
                                        {
                                            positiveBar = false;
                                            level = 0;
                                        }
                                        else
                                        {
                                            level = bars[bar].PositiveSegments.Count - 1;
                                        }
                                    }
                                }
                                else
                                {
                                    level++;
                                    if (level >= bars[bar].NegativeSegments.Count)
                                    {
                                        // There is positive segments
                                        if (bars[bar].PositiveSegments.Count > 0)
                                        {
                                            positiveBar = true;
                                            level = bars[bar].PositiveSegments.Count - 1;
                                        }
                                        else
                                        {
                                            level = 0;
                                        }
                                    }
                                }

                                //// This will not crash due to bars always being added to empty segment lists if they dont exist.
                                //// e.g. a bar will always have a positive or a negative list, even if they are empty.
                                segment2 = positiveBar ? bars[bar].PositiveSegments[level] : bars[bar].NegativeSegments[level];
                            }
                            while (!segment2.Interactive);

                            break;
                        }
                }

                // Reaching here means a segment was found. After Up or Down the level always
                // indexes the chosen list, because the loops above end on a valid segment.
                if (positiveBar)
                {
                    return bars[bar].PositiveSegments[level];
                }
                else
                {
                    return bars[bar].NegativeSegments[level];
                }
            }

            /// <summary>
            /// Gets all the segments in the chart in all bars.
            /// </summary>
            public IEnumerable<BarSegment> GetAllSegments()
            {
                // Lazy, bar by bar, so callers that stop early avoid walking the rest of the
                // layout.
                foreach (Bar bar in Bars)
                {
                    foreach (BarSegment segment in bar.AllSegments)
                    {
                        yield return segment;
                    }
                }
            }

            /// <summary>
            /// Same order as GetAllSegments with non-interactive segments left out. Marking,
            /// highlighting and side-by-side labels use this.
            /// </summary>
            public IEnumerable<BarSegment> GetInteractiveSegments()
            {
                foreach (Bar bar in Bars)
                {
                    foreach (BarSegment segment in bar.AllSegments)
                    {
                        if (segment.Interactive)
                        {
                            yield return segment;
                        }
                    }
                }
            }

            /// <summary>
            /// Swaps x and y of every segment and shadow rectangle. Applied once after a transposed
            /// layout has been built with the value axis vertical; calling it twice restores the
            /// first coordinates.
            /// </summary>
            public void Transpose()
            {
                foreach (BarSegment segment in GetAllSegments())
                {
                    segment.Bounds = TransposeRect(segment.Bounds);
                }

                if (ShadowBars != null)
                {
                    for (int i = 0; i < ShadowBars.Count; i++)
                    {
                        // ShadowBarInformation is a struct, so the list element is copied, changed
                        // and written back; changing the copy alone would not alter the list.
                        ShadowBarInformation shadowBar = ShadowBars[i];
                        shadowBar.Bounds = TransposeRect(shadowBar.Bounds);
                        ShadowBars[i] = shadowBar;
                    }
                }
            }

            /// <summary>
            /// Swaps position and size together. Example: (10, 20, 30, 40) becomes (20, 10, 40,
            /// 30).
            /// </summary>
            private static RectangleF TransposeRect(RectangleF rectangle)
            {
                return new RectangleF(rectangle.Y, rectangle.X, rectangle.Height, rectangle.Width);
            }

            /// <summary>
            /// Decides whether a total bar in the layout matches the searched segment by
            /// overlapping row sets. When the row sets were built with different capacities,
            /// indices above the smaller capacity are shifted down by the difference first.
            /// </summary>
            private static bool MatchingTotalBarSegment(BarSegment segment, BarSegment seg)
            {
                IndexSet left = segment.Rows;
                int diff = left.Capacity - seg.Rows.Capacity;

                if (diff != 0)
                {
                    // Example: capacities 10 and 8 give diff 2. Index 9 maps to 7, index 8 to 6,
                    // and index 3 stays 3; indices that would become negative are dropped.
                    left = new IndexSet(seg.Rows.Capacity, left.Select(i => i >= seg.Rows.Capacity ? i - diff : i).Where(i => i >= 0));
                }

                return left.Intersects(seg.Rows);
            }

            /// <summary>
            /// Returns the bar index, offset by Bars.Count for negative segments in split mode, or
            /// -1 when no segment with the same row index is found.
            /// </summary>
            private int FindBar(BarSegment segment)
            {
                for (int x = 0; x < Bars.Count; x++)
                {
                    // Checks only the first bar's mode, relying on the constructor giving every
                    // bar the same mode.
                    if (bars[0].MixedSegments != null)
                    {
                        foreach (BarSegment seg in Bars[x].AllSegments)
                        {
                            if (seg.RowIndex == segment.RowIndex)
                            {
                                // All total bars share row index -1, so among total bars only one
                                // whose rows overlap the searched segment's rows counts as a
                                // match.
                                if (!seg.IsTotalBar || MatchingTotalBarSegment(segment, seg))
                                {
                                    return x;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (BarSegment seg in Bars[x].PositiveSegments)
                        {
                            if (seg.RowIndex == segment.RowIndex)
                            {
                                return x;
                            }
                        }

                        foreach (BarSegment seg in Bars[x].NegativeSegments)
                        {
                            if (seg.RowIndex == segment.RowIndex)
                            {
                                // Negative hits are encoded above the positive range so that one
                                // int can carry both the bar and the side.
                                return Bars.Count + x;
                            }
                        }
                    }
                }

                return -1;
            }

            /// <summary>
            /// Returns the position of the segment within the list chosen by FindBar, or -1. In
            /// mixed mode the level is the position in AllSegments.
            /// </summary>
            private int FindLevel(int bar, BarSegment segment)
            {
                if (bars[0].MixedSegments != null)
                {
                    int level = 0;
                    foreach (BarSegment seg in Bars[bar].AllSegments)
                    {
                        if (seg.RowIndex == segment.RowIndex)
                        {
                            if (!seg.IsTotalBar || MatchingTotalBarSegment(segment, seg))
                            {
                                return level;
                            }
                        }

                        // Every segment advances the level, so the level is an index into the
                        // mixed list and FindNeighborForWaterfall can use it directly.
                        level++;
                    }

                    return -1;
                }
                else
                {
                    // Decodes FindBar's offset: indices at or above Bars.Count refer to the
                    // negative list of bar (index - Bars.Count).
                    if (bar < Bars.Count)
                    {
                        for (int i = 0; i < Bars[bar].PositiveSegments.Count; i++)
                        {
                            if (Bars[bar].PositiveSegments[i].RowIndex == segment.RowIndex)
                            {
                                return i;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Bars[bar - Bars.Count].NegativeSegments.Count; i++)
                        {
                            if (Bars[bar - Bars.Count].NegativeSegments[i].RowIndex == segment.RowIndex)
                            {
                                return i;
                            }
                        }
                    }
                }

                return -1;
            }

            /// <summary>
            /// Neighbour search over the mixed segment lists of a waterfall. How it moves depends
            /// on which of the Color and X flags are set. Up and Right share one branch, as do Down
            /// and Left; the direction then decides whether the walk stays inside a bar or crosses
            /// to the next bar.
            /// </summary>
            private BarSegment FindNeighborForWaterfall(IWaterfallChart waterfallChart, int currentBar, int currentLevel, PickDirection pickDirection)
            {
                // Exactly the X flag set among Color and X. With both set or neither set, both
                // flags here are false.
                bool waterfallOverBars = (waterfallChart.WaterfallOver & (WaterfallOver.Color | WaterfallOver.X)) == WaterfallOver.X;
                // Exactly the Color flag set among Color and X.
                bool waterfallOverColor = (waterfallChart.WaterfallOver & (WaterfallOver.Color | WaterfallOver.X)) == WaterfallOver.Color;
                bool foundSegment = false;

                int barCount = bars.Count;
                BarSegment currentSegment = null;

                switch (pickDirection)
                {
                    case PickDirection.Up:
                    case PickDirection.Right:
                        {
                            IList<BarSegment> segments = bars[currentBar].MixedSegments;
                            currentSegment = segments[currentLevel];

                            do
                            {
                                // With neither single mode, Up and Right both step through all
                                // segments in order, bar after bar. Up in the other modes stays
                                // inside the current bar.
                                if ((!waterfallOverBars && !waterfallOverColor) || pickDirection == PickDirection.Up)
                                {
                                    currentLevel++;
                                    // A loop instead of an if, so bars with empty mixed lists are
                                    // skipped until one with segments is found.
                                    while (currentLevel >= segments.Count)
                                    {
                                        currentLevel = 0;

                                        // In the single modes the level only wraps to 0 within the
                                        // same bar.
                                        if (!waterfallOverBars && !waterfallOverColor)
                                        {
                                            currentBar++;
                                            currentBar = (currentBar + barCount) % barCount;

                                            segments = bars[currentBar].MixedSegments;
                                        }
                                    }
                                }
                                else
                                {
                                    // Right in a single mode moves one bar over and then picks a
                                    // level in that bar.
                                    currentBar++;
                                    currentBar = (currentBar + barCount) % barCount;

                                    segments = bars[currentBar].MixedSegments;

                                    if (waterfallOverColor)
                                    {
                                        // A continue in a do-while jumps to the loop test;
                                        // foundSegment is still false there, so the walk moves on
                                        // to the next bar.
                                        if (!BarChartLayer.FindInteractiveSegmentNearLevel(segments, ref currentLevel))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // For waterfalls over X, the matching segment in the next
                                        // bar is the one with the same SegmentIndex, i.e. the same
                                        // series.
                                        currentLevel = 0;
                                        while (currentLevel < segments.Count)
                                        {
                                            if (segments[currentLevel].SegmentIndex == currentSegment.SegmentIndex)
                                            {
                                                break;
                                            }

                                            currentLevel++;
                                        }

                                        if (currentLevel >= segments.Count)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // Reached only with a valid level, so the next loop pass starts
                                // from this segment even when it is not interactive.
                                currentSegment = segments[currentLevel];

                                if (currentSegment.Interactive)
                                {
                                    foundSegment = true;
                                }
                            }
                            while (!foundSegment);

                            break;
                        }

                    case PickDirection.Down:
                    case PickDirection.Left:
                        {
                            IList<BarSegment> segments = bars[currentBar].MixedSegments;
                            currentSegment = segments[currentLevel];

                            do
                            {
                                // The mirror of the Up and Right branch: the level decreases, and
                                // bars are stepped backward when neither single mode applies.
                                if ((!waterfallOverBars && !waterfallOverColor) || pickDirection == PickDirection.Down)
                                {
                                    currentLevel--;
                                    while (currentLevel < 0)
                                    {
                                        if (!waterfallOverBars && !waterfallOverColor)
                                        {
                                            currentBar--;
                                            currentBar = (currentBar + barCount) % barCount;

                                            segments = bars[currentBar].MixedSegments;
                                        }

                                        // Set after any bar change so the walk enters the previous
                                        // bar at its last segment; in single modes it wraps inside
                                        // the same bar.
                                        currentLevel = segments.Count - 1;
                                    }
                                }
                                else
                                {
                                    currentBar--;
                                    currentBar = (currentBar + barCount) % barCount;

                                    segments = bars[currentBar].MixedSegments;

                                    if (waterfallOverColor)
                                    {
                                        if (!BarChartLayer.FindInteractiveSegmentNearLevel(segments, ref currentLevel))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Searches from the top down, but still stops at the
                                        // segment whose SegmentIndex matches the starting segment.
                                        currentLevel = segments.Count - 1;
                                        while (currentLevel >= 0)
                                        {
                                            if (segments[currentLevel].SegmentIndex == currentSegment.SegmentIndex)
                                            {
                                                break;
                                            }

                                            currentLevel--;
                                        }

                                        if (currentLevel < 0)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                currentSegment = segments[currentLevel];

                                if (currentSegment.Interactive)
                                {
                                    foundSegment = true;
                                }
                            }
                            while (!foundSegment);

                            break;
                        }
                }

                return currentSegment;
            }
        }

        /// <summary>
        /// Pairs a bar index with one of its heights. GenerateBarLabels puts both the positive and
        /// the negative height of every bar into one list and sorts it.
        /// </summary>
        private class BarIndexValuePair
        {
            public BarIndexValuePair(int index, double value, bool positive)
            {
                Index = index;
                Value = value;
                Positive = positive;
            }

            public int Index { get; private set; }

            public bool Positive { get; private set; }

            public double Value { get; private set; }
        }

        /// <summary>
        /// Compares positive heights as they are and negative heights by magnitude, so after
        /// sorting and reversing the tallest bars on either side come first.
        /// </summary>
        private class BarIndexComparer : IComparer<BarIndexValuePair>
        {
            public int Compare(BarIndexValuePair x, BarIndexValuePair y)
            {
                // Example: a negative entry of -8 sorts as 8 and so above a positive entry of 5.
                double value1 = x.Positive ? x.Value : Math.Abs(x.Value);
                double value2 = y.Positive ? y.Value : Math.Abs(y.Value);
                return value1.CompareTo(value2);
            }
        }

        /// <summary>
        /// Collects the rows and the running end value of one waterfall level until a total bar is added.
        /// </summary>
        private class WaterfallInfo
        {
            /// <summary>
            /// Capacity for the row set builders. It is the row capacity of the panel's selection,
            /// so the built sets line up with view row indices.
            /// </summary>
            private readonly int capacity;
            /// <summary>
            /// True until Y1 is set. AddTotalBars skips levels that are still empty, so no total
            /// bar is made for a level without rows.
            /// </summary>
            private bool isEmpty;
            /// <summary>
            /// Starts true and is ANDed with the marking of each interactive row. A total bar
            /// counts as marked only when all its interactive rows are marked.
            /// </summary>
            private bool allMarked;
            /// <summary>
            /// The running end value of the level. AddTotalBars draws the total bar from it down to
            /// zero.
            /// </summary>
            private double y1;
            private IndexSetBuilder rows;
            private IndexSetBuilder interactiveRows;
            /// <summary>
            /// Taken from the first row that creates the level and used for the total bar's
            /// orientation.
            /// </summary>
            private bool reversed;

            /// <summary>
            /// Reset fills the builders and flags, so a new instance starts empty.
            /// </summary>
            public WaterfallInfo(int capacity)
            {
                this.capacity = capacity;
                Reset();
            }

            /// <summary>
            /// Gets or sets the latest end value. Setting it makes the info non-empty.
            /// </summary>
            public double Y1
            {
                get
                {
                    return y1;
                }

                // Any write marks the level as holding data, even when the value is the same as
                // before.
                set
                {
                    y1 = value;
                    isEmpty = false;
                }
            }

            public bool AllMarked
            {
                get
                {
                    return allMarked;
                }

                set
                {
                    allMarked = value;
                }
            }

            public IndexSetBuilder Rows
            {
                get
                {
                    return rows;
                }
            }

            public bool IsEmpty
            {
                get
                {
                    return isEmpty;
                }
            }

            public IndexSetBuilder InteractiveRows
            {
                get
                {
                    return interactiveRows;
                }
            }

            public bool Reversed
            {
                get
                {
                    return reversed;
                }

                set
                {
                    reversed = value;
                }
            }

            /// <summary>
            /// Clears the collected rows and marks the info as empty.
            /// </summary>
            public void Reset()
            {
                // New builders are created instead of cleared, so IndexSets already built from the
                // old builders are not affected.
                isEmpty = true;
                rows = new IndexSetBuilder(capacity);
                interactiveRows = new IndexSetBuilder(capacity);
                // Starts true so that the AND over marked rows works; AddTotalBars also requires
                // interactive rows before it treats the bar as marked.
                allMarked = true;
            }
        }

        /// <summary>
        /// Names the side of a segment that gets the one-pixel outline strip; None gives no strip.
        /// </summary>
        internal enum SegmentBorder : byte
        {
            None = 0,
            Left,
            Top,
            Right,
            Bottom,
        }

        /// <summary>
        /// Folds waterfall charts into the stack mode switch as their own case, next to the three
        /// public StackMode values.
        /// </summary>
        private enum InternalStackMode
        {
            None,
            Stack,
            Stack100Percent,
            StackWaterfall
        }

        /// <summary>
        /// Holds every setting the layer reads: axes, labels, error bars, effects and the plot data
        /// model.
        /// </summary>
        private readonly IBarChart barChart;

        /// <summary>
        /// Create a new BarChartLayer.
        /// </summary>
        /// <param name="barChart">The bar chart to base this layer on.</param>
        public BarChartLayer(IBarChart barChart)
        {
            this.barChart = barChart;
        }

        /// <summary>
        /// Fraction of each category width left empty on both sides of a bar.
        /// </summary>
        private float BarMargin
        {
            get
            {
                float barMargin = 0;

                ScaleAxis xAxis = barChart.XAxis;
                if (SupportsBarWidthWithCurrentSettings(barChart))
                {
                    // Uses the chart's BarWidth setting whenever
                    // SupportsBarWidthWithCurrentSettings allows it.
                    barMargin = (1 - barChart.BarWidth / 100) / 2;
                }
                else
                {
                    if (xAxis.AxisMode == AxisMode.Continuous)
                    {
                        // Continuous, non-binned x axes use 0.5. CreateBarRectangle treats a
                        // margin of 0.5 or more as a request for a thin two-pixel bar at the range
                        // midpoint.
                        barMargin = xAxis.IsContinuousBinnedAxis ? 0 : 0.5F;
                    }
                }

                return barMargin;
            }
        }

        /// <summary>
        /// Computed on each read from the current chart settings, so callers that need it several
        /// times keep a local copy.
        /// </summary>
        private InternalStackMode StackModeInternal
        {
            get
            {
                // A waterfall chart ignores its StackMode setting.
                if (barChart is IWaterfallChart)
                {
                    return InternalStackMode.StackWaterfall;
                }

                switch (barChart.StackMode)
                {
                    case StackMode.None:
                        return InternalStackMode.None;

                    case StackMode.Stack:
                        return InternalStackMode.Stack;

                    case StackMode.Stack100Percent:
                        return InternalStackMode.Stack100Percent;

                    default:
                        // Any StackMode value not listed here throws instead of falling back to a
                        // default.
                        throw ExceptionHelper.NotSupported("StackMode {0} is not supported.", barChart.StackMode);
                }
            }
        }

        /// <summary>
        /// True for categorical x axes, and for continuous ones with a single date-time binned
        /// expression that builds a dot hierarchy. Otherwise BarMargin ignores the BarWidth
        /// setting.
        /// </summary>
        public static bool SupportsBarWidthWithCurrentSettings(IBarChart barChart)
        {
            ScaleAxis xAxis = barChart.XAxis;
            if (xAxis.AxisMode == AxisMode.Categorical)
            {
                return true;
            }

            // The IsSingle test comes before indexing AxisExpressions[0], so the index is not read
            // for axes with several expressions.
            if (xAxis.AxisMode == AxisMode.Continuous && xAxis.HasColumn && xAxis.PlotExpression.IsSingle && xAxis.PlotExpression.AxisExpressions[0].IsBinByDateTime
                && xAxis.PlotExpression.AxisExpressions[0].BinByDateTimeParameters.ShouldCreateDotHierarchy)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this color axis is splits the data in any way.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the color axis is splitting the data; otherwise, <see langword="false"/>.
        /// </returns>
        [DoNotUseOutsideAssembly]
        internal static bool ColorAxisIsSplitting(ColorAxis axis)
        {
            // The colour axis splits bars when it is categorical, or continuous with a single,
            // type-checked, non-aggregating expression. An empty plot expression never counts as
            // splitting.
            bool isSplitting = false;

            if (axis.AxisMode == AxisMode.Categorical)
            {
                isSplitting = true;
            }
            else
            {
                PlotExpressionTypeChecked plotExpressionTypeChecked;
                if (axis.PlotExpression.IsSingle
                    && axis.PlotExpressionTypeChecked.TryGetExpression(out plotExpressionTypeChecked))
                {
                    // Only the first expression is inspected, which the IsSingle test above makes
                    // the only one.
                    isSplitting = !plotExpressionTypeChecked.AxisExpressions[0].IsAggregating;
                }
            }

            // Checked last, so an empty categorical colour axis is still reported as not
            // splitting.
            if (!isSplitting || axis.PlotExpression.IsEmpty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether all color expressions are found as categorical expressions.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if all color expressions are found as categorical expressions; otherwise, <see langword="false"/>.
        /// </returns>
        [DoNotUseOutsideAssembly]
        internal static bool AllColorExpressionsFoundOnCategoricalAxes(PlotDataConfiguration configuration, ColorAxis colorAxis)
        {
            // Each colour expression must equal some expression on another non-empty categorical
            // axis. An axis with no colour expressions passes at once.
            foreach (AxisExpressionParsed expression in colorAxis.PlotExpression.AxisExpressions)
            {
                bool isFound = false;

                foreach (PlotDataAxisConfiguration categoricalAxisConfiguration in
                         configuration.CategoricalNonEmptyAxisConfigurations)
                {
                    // The colour axis itself may appear among the categorical configurations and
                    // is skipped, so it cannot match its own expressions.
                    if (categoricalAxisConfiguration.Name == colorAxis.Name)
                        continue;
                    
                    foreach (AxisExpressionParsed categoricalExpression in categoricalAxisConfiguration.Expressions)
                    {
                        if (categoricalExpression.IsEqualTo(expression, true, false))
                        {
                            isFound = true;
                            break;
                        }
                    }

                    if (isFound)
                    {
                        break;
                    }
                }

                // One unmatched expression is enough to return false.
                if (!isFound)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills toolTips with one detail list per marked, interactive, non-total segment of the
        /// visualization. The visualization is laid out and rendered off screen first so that every
        /// panel caches its bar layout. Entries are appended to toolTips, so existing content is
        /// kept and new lists start at its current count.
        /// </summary>
        internal static void GeneratePlotDetails(IList<IList<IPlotDetail>> toolTips, TrellisVisualization trellisVisualization, BarChartLayer layer)
        {
            DataView2 dataView = trellisVisualization.PlotDataModel.View;
            if (dataView == null)
            {
                return;
            }

            // The box is locked before it is used to build the plot view context.
            StyleSheet styles = trellisVisualization.Context.GetService<StyleManager>().StyleSheet;
            Box box = Box.CreatePath(ContainmentModel.VisualContent, styles);
            box.Lock();

            // A 1x1 bitmap is enough because only the layout side effects of Layout and Render are
            // needed, not the image.
            using (Plot2dViewContext vc = (Plot2dViewContext)trellisVisualization.CreatePlotViewContext(box))
            using (SfImage image = new SfBitmap(1, 1))
            using (SfGraphics sfGraphics = SfGraphics.FromImage(image))
            using (RenderContext renderContext = new RenderContext(sfGraphics, false, new RectangleF(0, 0, image.Width, image.Height), FontGlobals.DefaultFont, RenderPurpose.Export))
            {
                // Render has to run after Layout; OnRenderPanel rebuilds and caches each panel's
                // BarChartLayout, which GetBarChartLayout below then reads back.
                trellisVisualization.Layout(vc, renderContext, renderContext.Bounds, trellisVisualization.Trellis.ActivePageIndexRuntime, true);
                trellisVisualization.Render(vc, renderContext);

                // Starts with no rows set and collects the rows of the marked segments. It later
                // narrows the cursor to those rows.
                IndexSet markings = new IndexSet(dataView.GetRowCount(), false);
                Dictionary<int, int> rowIndexToToolTipMap = new Dictionary<int, int>();
                Dictionary<int, BarSegment> rowIndexToRenderedSegmentMap = new Dictionary<int, BarSegment>();

                foreach (Plot2dPanel panel in vc.PlotLayout.Panels)
                {
                    // Only marked, interactive segments get a tooltip slot; the maps record which
                    // rendered segment and which slot each row belongs to.
                    foreach (BarSegment barSegment in layer.GetBarChartLayout(panel).GetInteractiveSegments().Where(s => s.IsMarked))
                    {
                        int rowIndex = barSegment.RowIndex;

                        // Total bars have row index -1 and are skipped, since they have no single
                        // data row to index.
                        if(barSegment.IsTotalBar)
                            continue;

                        markings[rowIndex] = true;
                        rowIndexToRenderedSegmentMap.Add(rowIndex, barSegment);
                        rowIndexToToolTipMap.Add(rowIndex, toolTips.Count);
                        // The slot is created here and filled in the cursor pass below, so slot
                        // order follows panel and segment order, not row order.
                        toolTips.Add(new List<IPlotDetail>());
                    }

                    // Checked once per panel, so a cancelled operation stops between panels.
                    ProgressService.CurrentProgress.CheckCancel();
                    ProgressService.CurrentProgress.TryReportProgress();
                }

                // The cursor visits only the rows collected above.
                var cursorBuilder = new DataRowCursorBuilder(dataView);
                cursorBuilder.Where(markings);

                // The details cursor uses the plot view context, so detail generators can see the
                // rendered layout.
                DetailsCursor detailsCursor = new DetailsCursor(trellisVisualization.GetDetails().GetDetailGenerators(cursorBuilder)) { ViewContext = vc};

                var rowIndexCursor = cursorBuilder.CreateRowIndex();

                using (DataRowCursor2 cursor = cursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        int rowIndex = rowIndexCursor.CurrentValue;
                        // Every row visited was added to the map above, since the cursor is
                        // restricted to exactly those rows.
                        BarSegment barSegment = rowIndexToRenderedSegmentMap[rowIndex];
                        
                        detailsCursor.BarSegmentInformation = barSegment;
                        
                       int toolTipIndex = rowIndexToToolTipMap[rowIndex];
                        IList<IPlotDetail> toolTip = toolTips[toolTipIndex];
                        // The segment is set on the details cursor first, so detail generators can
                        // read the bar being described.
                        detailsCursor.ForCurrent(toolTip.Add);

                        ProgressService.CurrentProgress.CheckCancel();
                        ProgressService.CurrentProgress.TryReportProgress();
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the active ranges used for this bar chart.
        /// </summary>
        /// <param name="dataView">The scale dataview.</param>
        /// <param name="rangePerFeature">The mutable collection for ranges.</param>
        /// <param name="yAxis">The axis.</param>
        internal static void CalculateActiveRanges(DataView2 dataView, IList<Range> rangePerFeature, Axis yAxis)
        {
            // Nothing is changed when the y axis has no column or the scale view has no rows.
            if (yAxis.Column == null || dataView.GetRowCount() == 0)
            {
                return;
            }

            // The scale view must have exactly one row per entry of rangePerFeature, because the
            // row index is used as the list index.
            Robustness.Validate(dataView.GetRowCount() == rangePerFeature.Count, "Scale table has wrong length");

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataView);
            ExpressionCursor<double> minCursor = cursorBuilder.Create<double>(dataView.GetColumn("Min"));
            ExpressionCursor<double> maxCursor = cursorBuilder.Create<double>(dataView.GetColumn("Max"));
            ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();

            using (DataRowCursor2 cursor = cursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    // Invalid cursor values become NaN, and a NaN on either end keeps that row's
                    // Min..Max out of the union.
                    double minValue = minCursor.IsCurrentValueValid ? minCursor.CurrentValue : double.NaN;
                    double maxValue = maxCursor.IsCurrentValueValid ? maxCursor.CurrentValue : double.NaN;
                    int rowIndex = rowIndexCursor.CurrentValue;

                    List<Range> ranges = new List<Range>();
                    // The existing range for the feature is kept and widened, never replaced.
                    ranges.Add(rangePerFeature[rowIndex]);
                    // The empty range is added on every row; the Min..Max range joins the union
                    // only when both ends are valid numbers.
                    ranges.Add(Elteno.Dxp.Data.Range.EmptyRange);

                    if (!double.IsNaN(minValue) && !double.IsNaN(maxValue))
                    {
                        ranges.Add(new Range(minValue, maxValue));
                    }

                    // Example: an existing range 0..10 with Min -2 and Max 8 becomes -2..10.
                    rangePerFeature[rowIndex] = Range.Union(ranges);
                }
            }
        }

        /// <summary>
        /// Sets labels and axis scale labels to horizontal, sets the spans to -1 and flips the x
        /// axis Reversed flag. Calling it twice therefore restores the flag.
        /// </summary>
        internal static void ResetLabelsAfterOrientationChange(IBarChart barChart)
        {
            barChart.LabelOrientation = LabelOrientation.Horizontal;
            barChart.XAxis.Scale.LabelOrientation = LabelOrientation.Horizontal;
            barChart.XAxis.Scale.NearSpan = -1;
            barChart.YAxis.Scale.LabelOrientation = LabelOrientation.Horizontal;
            barChart.YAxis.Scale.NearSpan = -1;
            barChart.YAxis.Scale.FarSpan = -1;

            barChart.XAxis.Reversed = !barChart.XAxis.Reversed;
        }

        /// <summary>
        /// Returns the list of rendered complete-bar labels kept under a fixed key in the panel's
        /// custom properties. The list is created on first use and the same instance comes back on
        /// later calls, so labels added during rendering are still there when picking hit-tests
        /// them.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static IList<RenderedLabel> GetRenderedLabels(Plot2dPanel panel)
        {
            object labels;
            // The stored value is cast without a check, so anything else under this key would make
            // the cast below throw.
            if (!panel.CustomProperties.TryGetValue("BarChartRenderedLabels", out labels))
            {
                labels = new List<RenderedLabel>();
                panel.CustomProperties["BarChartRenderedLabels"] = labels;
            }

            return (IList<RenderedLabel>)labels;
        }

        /// <summary>
        /// Same as GetRenderedLabels but under a separate key, so segment labels and complete-bar
        /// labels are kept and read back apart.
        /// </summary>
        internal static IList<RenderedLabel> GetRenderedSegmentLabels(Plot2dPanel panel)
        {
            object labels;
            if (!panel.CustomProperties.TryGetValue("BarChartRenderedSegmentLabels", out labels))
            {
                labels = new List<RenderedLabel>();
                panel.CustomProperties["BarChartRenderedSegmentLabels"] = labels;
            }

            return (IList<RenderedLabel>)labels;
        }

        /// <summary>
        /// Builds the layout for one panel or returns the one cached in panel.CustomData. While a
        /// layout is cached, barRows is ignored; OnRenderPanel clears the cache before each render.
        /// The rows are read in cursor order, each valid row becomes a segment of the bar at its x
        /// category, and waterfall totals, shadows, transposition and fill hints are applied before
        /// caching.
        /// </summary>
        internal BarChartLayout GetBarChartLayout(Plot2dPanel panel, IndexSet barRows = null)
        {
            // The cached layout is returned without checking barRows or settings; callers that
            // need a fresh layout clear CustomData first.
            if (panel.CustomData != null)
            {
                return (BarChartLayout)panel.CustomData;
            }

            // With no y column an empty layout is returned, and it is not cached.
            if (barChart.YAxis.Column == null)
            {
                return new BarChartLayout(0, false);
            }

            DataView2WithHierarchies view = barChart.PlotDataModel.View;
            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);

            // The marking column gives each row's marked state; it drives the colour effect,
            // HasMarkedBars and the waterfall AllMarked flag.
            ExpressionCursor<bool> markingCursor = cursorBuilder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
            // May be null, in which case every row counts as interactive.
            ExpressionCursor<bool> interactiveCursor = VisualizationData.CreateInteractiveCursor(cursorBuilder, view, false);
            // The colour cursor depends on the trellis feature of the panel, so the same row can
            // get different colours in different panels.
            IDataRowCompatibleCursor<ColorInfo> colorCursor = barChart.ColorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, cursorBuilder);
            IDataRowCompatibleCursor<float> upperErrorCursor = null;
            IDataRowCompatibleCursor<float> lowerErrorCursor = null;

            ScaleAxis yAxis = barChart.YAxis;
            // Error bars are read only for plain, non-100-percent charts that cannot be stacked;
            // otherwise both error cursors stay null and every segment gets NaN errors.
            if (yAxis.HasErrorBars && yAxis.ErrorBars.IsVisible && !barChart.HundredPercentBars && !barChart.IsPotentiallyStacked)
            {
                ExpressionCursor<double> upperErrorCursor2 = barChart.YAxis.ErrorBars.CreateUpperErrorCursor(cursorBuilder);
                if (upperErrorCursor2 != null)
                {
                    upperErrorCursor = Plot2dPanelCursor.CreateYErrorCursor(panel, upperErrorCursor2, cursorBuilder);
                }

                ExpressionCursor<double> lowerErrorCursor2 = barChart.YAxis.ErrorBars.CreateLowerErrorCursor(cursorBuilder);
                if (lowerErrorCursor2 != null)
                {
                    lowerErrorCursor = Plot2dPanelCursor.CreateYErrorCursor(panel, lowerErrorCursor2, cursorBuilder);
                }
            }

            IWaterfallChart waterfallChart = barChart as IWaterfallChart;
            
            ScaleAxis xAxis = barChart.XAxis;
            // The cast requires a categorical row mapper; its category count sets how many bars
            // the layout holds.
            ICategoricalRowMapper xRowMapper = (ICategoricalRowMapper)xAxis.RowMapper;
            // Waterfall charts use mixed segment lists, so steps keep their data order within a
            // bar.
            BarChartLayout layout = new BarChartLayout(xRowMapper.CategoryCount, waterfallChart != null);

            // Read once, because BarMargin recomputes from chart settings on each access.
            float marginBetweenBars = BarMargin;
            bool anySegmentIsMarked = false;

            var yCursor = cursorBuilder.CreateNumeric(yAxis.Column);
            // The Y_0 and Y_1 columns give each row's start and end on the value axis; for stacks
            // these are the cumulative bounds.
            var yOrigin0Cursor = cursorBuilder.Create<double>(view.GetColumn("Y_0"));
            var yOrigin1Cursor = cursorBuilder.Create<double>(view.GetColumn("Y_1"));
            ExpressionCursor<int> reversedCursor = null;
            ExpressionCursor<int> axisFeatureIndexCursor = null;

            IDataColumn reversedColumn;
            // Per-row reversal is optional; without the column the y axis Reversed setting is used
            // for every row.
            if (view.TryGetColumn("Reversed", out reversedColumn))
            {
                reversedCursor = cursorBuilder.Create<int>(reversedColumn);
            }

            IDataColumn axisFeatureIndexColumn;
            // The feature map column, when present, selects a per-feature y device mapper for
            // individually scaled axes.
            if (view.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(yAxis.Name), out axisFeatureIndexColumn))
            {
                axisFeatureIndexCursor = cursorBuilder.Create<int>(axisFeatureIndexColumn);
            }

            var rowIndexCursor = xRowMapper.CreateCategoryIndicesCursor(cursorBuilder);
            
            ExpressionCursorBuilder<double> xLowCursor;
            ExpressionCursorBuilder<double> xHighCursor;

            // Without a numeric range cursor on the x axis no bar can be placed, so an empty,
            // uncached layout is returned.
            if (!xAxis.RowMapper.TryCreateTransformedNumericRangeCursor(out xLowCursor, out xHighCursor))
            {
                return new BarChartLayout(0, false);
            }

            var xLowClamped = cursorBuilder.Create<double>(xLowCursor);
            var xHighClamped = cursorBuilder.Create<double>(xHighCursor);
            // All rectangles are built as if the chart were vertical; this flag only affects
            // stretch direction and waterfall ordering until Transpose runs at the end.
            bool transposeXYAxes = barChart.YAxis.IsTransposed;

            ICategoricalRowMapper seriesMapper = barChart.SeriesMapper;
            IDataRowCompatibleCursor<int> seriesCursor = seriesMapper?.CreateCategoryIndicesCursor(cursorBuilder);
            // Without a series mapper every row is in series 0 of 1, which gives one bar per
            // category in side-by-side mode.
            int seriesCategoryCount = seriesMapper?.CategoryCount ?? 1;

            IDataRowCompatibleCursor<string> formattedYScaleCursor = null;
            // Formatted text is prepared only when labels can be shown at all; otherwise each
            // segment's label is an empty string.
            if (barChart.LabelVisibility != LabelVisibility.None && !barChart.YAxis.PlotExpression.IsEmpty)
            {
                formattedYScaleCursor = barChart.YAxis.CreateFormattedCursor(cursorBuilder);
            }

            // The panel's own rows, narrowed further by barRows when given.
            IndexSet rowsAsSelection = panel.GetRowsAsSelection(view);

            if (barRows != null)
            {
                rowsAsSelection = IndexSet.And(rowsAsSelection, barRows);
            }

            // The cursor is restricted to the selected rows before any further filters are added.
            cursorBuilder.Where(rowsAsSelection);

            var rowIndexCursorExpression = cursorBuilder.CreateRowIndex();

            // -1 means no bar has been seen yet. The first waterfall row then adds totals starting
            // from index -1.
            int lastBarIndex = -1;
            // Position of the next waterfall step within its category. It is reset for each new
            // category and counts up or down depending on the x reversal and transposition.
            int nextWaterfallBarIndex = -1;
            // One accumulator per waterfall line key. Each collects rows and the running end value
            // until a total bar is emitted for it.
            Dictionary<int, WaterfallInfo> levels = new Dictionary<int, WaterfallInfo>();

            ColorEffect markedEffect = barChart.MarkedEffect;
            // The unmarked effect depends on the container box, so the same chart can dim unmarked
            // bars differently in different containers.
            ColorEffect unmarkedEffect = barChart.GetUnmarkedEffect(panel.ViewContext.ContainerBox);

            bool isOneSegmentPerBar = barChart.OneSegmentPerBar;

            SegmentStretch stretch = SegmentStretch.None;
            InternalStackMode stackMode = StackModeInternal;
            // Only regular and 100 percent stacks start with a stretch, along the category axis,
            // so neighbouring stacked bars close sub-pixel gaps; side-by-side and waterfall bars
            // start with none.
            switch (stackMode)
            {
                case InternalStackMode.None:
                case InternalStackMode.StackWaterfall:
                    break;
                default:
                    stretch = transposeXYAxes ? SegmentStretch.Height : SegmentStretch.Width;
                    break;
            }

            // Rows missing y, either origin or either x bound are filtered out by the cursor and
            // never produce a segment.
            cursorBuilder.WhereAllValid(yCursor, yOrigin0Cursor, yOrigin1Cursor, xLowClamped, xHighClamped);

            using (DataRowCursor2 cursor = cursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    // Rows whose x category index is invalid are passed over, although they are
                    // still read from the cursor.
                    if (rowIndexCursor.IsCurrentValueValid)
                    {
                        int currentBarIndex = rowIndexCursor.CurrentValue;

                        // Tracks marking across all visited rows, including ones whose rectangles
                        // end up empty.
                        anySegmentIsMarked |= markingCursor.CurrentValue;

                        // For each bar we need to step outside of the current category
                        // and add a bar which represent the total bar for all the values
                        // in between these. Unless we are looking at the first bar in which
                        // case we add all the sub categories.
                        if (waterfallChart != null)
                        {
                            // When the category changes, total bars for any gap categories between
                            // the last one and this one are added first, so they sit between the
                            // bars they summarise.
                            if (currentBarIndex != lastBarIndex)
                            {
                                AddTotalBarsForRange(waterfallChart, panel, lastBarIndex, currentBarIndex, layout, levels, xRowMapper, seriesMapper, xAxis, transposeXYAxes, isOneSegmentPerBar, marginBetweenBars, markedEffect, unmarkedEffect);

                                // Waterfall steps are numbered from the far end when exactly one
                                // of transposition and x reversal is set and there is a series
                                // mapper, so steps still progress in reading direction.
                                nextWaterfallBarIndex = transposeXYAxes ^ xAxis.Reversed && seriesMapper != null ? seriesMapper.CategoryCount - 1 : 0;
                                lastBarIndex = currentBarIndex;
                            }
                        }

                        double yAxisValue = yCursor.CurrentValue;
                        double yOrigin0 = yOrigin0Cursor.CurrentValue;

                        // Main segment value
                        double yOrigin1 = yOrigin1Cursor.CurrentValue;

                        DeviceMapper yDeviceMapper;
                        // -1 when there is no feature map column; the panel's single y device
                        // mapper is then used.
                        var yAxisFeatureIndex = axisFeatureIndexCursor != null ? axisFeatureIndexCursor.CurrentValue : -1;

                        // A per-feature mapper is used only when the panel has a mapper array;
                        // otherwise every row is mapped with the shared mapper.
                        if (yAxisFeatureIndex >= 0 && panel.YDeviceMappers != null)
                        {
                            yDeviceMapper = panel.YDeviceMappers[yAxisFeatureIndex];
                        }
                        else
                        {
                            yDeviceMapper = panel.YDeviceMapper;
                        }

                        // The per-row Reversed column, when present, takes precedence over the
                        // axis setting.
                        bool isReversed = reversedCursor != null ? reversedCursor.CurrentValue != 0 : yAxis.Reversed;

                        // The low and high x values of the row's category are mapped to device
                        // pixels as one range.
                        Range xRange = new Range(xLowClamped.CurrentValue, xHighClamped.CurrentValue);
                        RangeF xDeviceRange = panel.XDeviceMapper.MapToDevice(xRange);

                        // Series 0 when there is no series mapper.
                        int seriesCategory = seriesCursor != null ? seriesCursor.CurrentValue : 0;

                        if (waterfallChart != null)
                        {
                            // The key groups rows onto one connecting line. It depends on the
                            // waterfall mode and is -1 when neither Color nor X is set, in which
                            // case no accumulator is touched.
                            int key = GetKeyForPreviousSegmentForWaterfallLines(waterfallChart.WaterfallOver, currentBarIndex, seriesCategory);
                            if (key != -1)
                            {
                                WaterfallInfo info;
                                // A level is created on first use and takes its reversal from that
                                // first row.
                                if (!levels.TryGetValue(key, out info))
                                {
                                    info = new WaterfallInfo(rowsAsSelection.Capacity);
                                    levels.Add(key, info);
                                    // Later rows for the same key do not change the reversal.
                                    info.Reversed = isReversed;
                                }

                                // Each row overwrites Y1, so after the last row of a level it
                                // holds that level's running end value, which the next total bar
                                // starts from.
                                info.Y1 = yOrigin1;
                                info.Rows.AddIndex(rowIndexCursorExpression.CurrentValue);
                                // Only interactive rows count toward the total bar's interactive
                                // rows and its all-marked flag; non-interactive rows still join
                                // Rows.
                                if (interactiveCursor == null || interactiveCursor.CurrentValue)
                                {
                                    info.InteractiveRows.AddIndex(rowIndexCursorExpression.CurrentValue);
                                    info.AllMarked &= markingCursor.CurrentValue;
                                }
                            }
                        }

                        float errorStart;
                        // Waterfall steps are placed side by side by their running step position,
                        // others by series category.
                        RectangleF barRect = CreateBarRectangle(stackMode, transposeXYAxes, isReversed, xDeviceRange, marginBetweenBars, yDeviceMapper, yOrigin0, yOrigin1, waterfallChart != null ? nextWaterfallBarIndex : seriesCategory, seriesCategoryCount, isOneSegmentPerBar, out errorStart);

                        // The step counter moves on for every row, including rows of charts that
                        // are not waterfalls, where it is not used.
                        if (xAxis.Reversed ^ transposeXYAxes)
                        {
                            nextWaterfallBarIndex--;
                        }
                        else
                        {
                            nextWaterfallBarIndex++;
                        }

                        // Uses the width before any transposition, so it always measures thickness
                        // across the category axis.
                        layout.StandardBarWidth = Math.Max(barRect.Width, layout.StandardBarWidth);

                        float upperError = float.NaN;
                        float lowerError = float.NaN;
                        // An error position is kept only when the bar rectangle gave a valid
                        // errorStart, so lines never start at NaN.
                        if (upperErrorCursor != null && upperErrorCursor.IsCurrentValueValid && !float.IsNaN(errorStart))
                        {
                            upperError = upperErrorCursor.CurrentValue;
                        }
                        if (lowerErrorCursor != null && lowerErrorCursor.IsCurrentValueValid && !float.IsNaN(errorStart))
                        {
                            lowerError = lowerErrorCursor.CurrentValue;
                        }

                        double displayValue;
                        // Chooses what tooltips and labels show for the segment.
                        switch (stackMode)
                        {
                            case InternalStackMode.StackWaterfall:
                                // For waterfalls, the running total at the end of the step.
                                displayValue = yOrigin1;
                                break;
                            case InternalStackMode.Stack100Percent:
                                // For 100 percent stacks the displayed value is the share.
                                // Example: Y_0 0.25 and Y_1 0.75 give 0.5.
                                displayValue = yOrigin1 - yOrigin0;
                                break;
                            default:
                                displayValue = yAxisValue;
                                break;
                        }

                        string text = formattedYScaleCursor == null ? string.Empty : formattedYScaleCursor.CurrentValue;
                        // Ordinary segments get null row sets; the colour effect is chosen here
                        // from the marking, so BarSegment.Color is already final.
                        var bar = new BarSegment(barRect, isReversed, errorStart, upperError, lowerError, rowIndexCursorExpression.CurrentValue, null, null, /*which value*/yAxisValue, /*the other*/yOrigin1, displayValue, markingCursor.CurrentValue, markingCursor.CurrentValue ? markedEffect.ApplyEffect(colorCursor.CurrentValue) : unmarkedEffect.ApplyEffect(colorCursor.CurrentValue), text, (interactiveCursor == null) || interactiveCursor.CurrentValue, currentBarIndex, seriesCategory, stretch);

                        // currentBarIndex comes from the categorical mapper, so it stays below the
                        // bar count the layout was created with.
                        layout.Bars[currentBarIndex].AddSegment(bar);
                    }
                }
            }

            // After the last row, total bars are added for the remaining categories up to the
            // category count, so trailing gaps get totals too.
            if (waterfallChart != null)
            {
                AddTotalBarsForRange(waterfallChart, panel, lastBarIndex, xRowMapper.CategoryCount, layout, levels, xRowMapper, seriesMapper, xAxis, transposeXYAxes, isOneSegmentPerBar, marginBetweenBars, markedEffect, unmarkedEffect);
            }

            layout.HasMarkedBars = anySegmentIsMarked;

            // Shadows are built in vertical coordinates like the segments, so Transpose below
            // moves both together.
            BuildShadows(panel, layout);

            if (transposeXYAxes)
            {
                //// We have calculated everything using the x-axis horisontal and y-axis vertical.
                layout.Transpose();
            }

            // Borders and stretch are set after transposition, since they depend on the final
            // orientation.
            UpdateSegmentFillBounds(layout, panel);

            // Cached for later calls with this panel until CustomData is cleared.
            panel.CustomData = layout;

            return (BarChartLayout)panel.CustomData;
        }

        /// <summary>
        /// Sets each segment's Border and adds to its Stretch flags according to stack mode,
        /// orientation and segment sizes. Runs after transposition, when Bounds are final.
        /// </summary>
        private void UpdateSegmentFillBounds(BarChartLayout layout, Plot2dPanel panel)
        {
            InternalStackMode stackMode = StackModeInternal;
            bool isTransposed = panel.IsTransposed;

            // Adds a one-pixel stretch along the value axis to segments thicker than one pixel
            // there; null is allowed because the callers pass FirstOrDefault results.
            Action<BarSegment> applyFillMax = delegate (BarSegment segment)
            {
                if (segment == null) return;
                RectangleF bounds = segment.Bounds;
                if (isTransposed && bounds.Width > 1) segment.Stretch |= SegmentStretch.Width;
                if (!isTransposed && bounds.Height > 1) segment.Stretch |= SegmentStretch.Height;
                segment.Bounds = bounds;
            };

            // For stacks, a border marks each boundary between stacked segments and the stretch
            // goes to the end segments of each bar.
            if (stackMode == InternalStackMode.Stack || stackMode == InternalStackMode.Stack100Percent)
            {
                foreach (Bar bar in layout.Bars)
                {
                    // Segment borders can be turned off as a whole by a feature toggle.
                    if (!FeatureToggles.BarChartsCollapseSegmentBorders)
                    {
                        // The first segment on each side gets no border because it touches the
                        // axis. Only segments more than one pixel tall along the value axis get
                        // one, so a one-pixel segment is not lost to its border.
                        foreach (BarSegment segment in bar.PositiveSegments.Skip(1).Where(s => isTransposed ? (s.Bounds.Width > 1) : (s.Bounds.Height > 1)))
                        {
                            // The border goes on the side facing the previous segment: the bottom
                            // for upward positive stacks, the top when the y axis is reversed, and
                            // left or right when transposed.
                            if (!segment.IsYAxisReversed) segment.Border = isTransposed ? SegmentBorder.Left : SegmentBorder.Bottom;
                            else segment.Border = isTransposed ? SegmentBorder.Right : SegmentBorder.Top;
                        }
                        // Negative stacks grow the other way, so the sides are the mirror of the
                        // positive case.
                        foreach (BarSegment segment in bar.NegativeSegments.Skip(1).Where(s => isTransposed ? (s.Bounds.Width > 1) : (s.Bounds.Height > 1)))
                        {
                            if (!segment.IsYAxisReversed) segment.Border = isTransposed ? SegmentBorder.Right : SegmentBorder.Top;
                            else segment.Border = isTransposed ? SegmentBorder.Left : SegmentBorder.Bottom;
                        }
                    }

                    // In transposed charts the first negative and last positive segments get the
                    // stretch; in vertical charts the first positive and last negative.
                    if (isTransposed)
                    {
                        applyFillMax(bar.NegativeSegments.FirstOrDefault());
                        applyFillMax(bar.PositiveSegments.LastOrDefault());
                    }
                    else
                    {
                        applyFillMax(bar.PositiveSegments.FirstOrDefault());
                        applyFillMax(bar.NegativeSegments.LastOrDefault());
                    }
                }
            }
            else
            {
                // For side-by-side and waterfall bars, a left or top border is added to every
                // segment, but only when all segments are more than 2 pixels thick, so narrow bars
                // keep their full colour.
                if (!FeatureToggles.BarChartsCollapseSegmentBorders)
                {
                    // Starts at the largest float, so with no segments the test below passes and
                    // the loop over the empty set does nothing.
                    float minSegmentWidth = float.MaxValue;
                    foreach (BarSegment segment in layout.GetAllSegments())
                    {
                        minSegmentWidth = Math.Min(minSegmentWidth, isTransposed ? segment.Bounds.Height : segment.Bounds.Width);
                    }
                    if (minSegmentWidth > 2)
                    {
                        foreach (BarSegment segment in layout.GetAllSegments())
                        {
                            segment.Border = isTransposed ? SegmentBorder.Top : SegmentBorder.Left;
                        }
                    }
                }
                // Every side-by-side or waterfall segment is considered for the value-axis
                // stretch.
                foreach (BarSegment segment in layout.GetAllSegments())
                {
                    applyFillMax(segment);
                }
            }
        }

        /// <summary>
        /// Overrides the default detail retriever.
        /// </summary>
        /// <param name="detailItem">The detail item.</param>
        /// <returns>If not <see langword="null"/>, this detail retriever should replace the one generated by the detail item.</returns>
        internal DetailsRetriever GetPlotDetailOverride(DetailItem detailItem)
        {
            // Returns a replacement retriever for the "Y" detail when the chart uses hundred
            // percent bars, and null in all other cases so that the default retriever is used.
            NamedDetailItem namedDetailItem = detailItem as NamedDetailItem;
            if (namedDetailItem != null)
            {
                if (namedDetailItem.Name == "Y")
                {
                    // A hidden Y detail keeps the default retriever.
                    if (detailItem.Visible && barChart.HundredPercentBars)
                    {
                        //// Special case needed as the default would use the data table and show proportions.
                        return new DetailsRetriever(theBar =>
                                                    {
                                                        if (theBar == null)
                                                        {
                                                            return null;
                                                        }

                                                        // A new percentage formatter is created each time
                                                        // the retriever runs, using the chart's current
                                                        // decimal digit setting.
                                                        NumberFormatter percentFormatter = (NumberFormatter)Elteno.Dxp.Data.DataType.Real.CreateLocalizedFormatter();
                                                        percentFormatter.Category = NumberFormatCategory.Percentage;
                                                        percentFormatter.DecimalDigits = barChart.LabelPercentageDecimalDigits;

                                                        // DisplayValue is formatted as a percentage. For 100
                                                        // percent stacks GetBarChartLayout fills it with the
                                                        // share y1 - y0.
                                                        string formattedValue = percentFormatter.Format(theBar.DisplayValue);
                                                        return new TextPlotDetail(Resources.BarChartMarkerDetailValue, formattedValue, 100);
                                                    });
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This method is called when the plot view needs to do a panel activation.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to activate.</param>
        /// <param name="point">A hint about where the user last pressed the mouse.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point, IndexSet barRows = null)
        {
            // Takes the first interactive segment in layout order whose rectangle contains the
            // point; overlapping later segments are not considered.
            IEnumerable<BarSegment> interactiveSegments = GetBarChartLayout(panel, barRows).GetInteractiveSegments();
            foreach (BarSegment segment in interactiveSegments)
            {
                // Find the first segment containing the point.
                if (segment.Bounds.Contains(point))
                {
                    viewContext.Items.VisualViewContextPickItems.CurrentBar = segment;
                    return;
                }
            }

            // No hit clears the current bar, so keyboard picking has no start segment until one is
            // activated.
            viewContext.Items.VisualViewContextPickItems.CurrentBar = null;
        }

        /// <summary>
        /// This method is called when the plot view is preparing the panel layout.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="layoutInfo">The layout information to change.</param>
        internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
        {
            // Reserves room on the bar-end side of the plot for labels and clears the opposite
            // margin, then widens that margin again when any y scale extends away from zero.
            bool transposeXYAxes = barChart.YAxis.IsTransposed;

            float requiredHeaderHeight;
            // Without complete-bar labels only one font height of header space is kept.
            if (barChart.LabelVisibility == LabelVisibility.None || !barChart.LabelCompleteBar)
            {
                requiredHeaderHeight = ctx.FontHeight;
            }
            else if ((barChart.LabelOrientation == LabelOrientation.Horizontal && !transposeXYAxes) || (barChart.LabelOrientation == LabelOrientation.Vertical && transposeXYAxes) || !barChart.LabelSegments)
            {
                // Labels that run along the bar end, or any labels when segment labels are off,
                // need room for two lines of the label font.
                requiredHeaderHeight = 2 * ctx.HeightOfFont(barChart.LabelFont);
            }
            else
            {
                // Labels turned across the bar end need room for the longest percentage text, so
                // the formatted value -1 is measured as a sample.
                NumberFormatter percentFormatter = (NumberFormatter)Elteno.Dxp.Data.DataType.Real.CreateLocalizedFormatter();
                percentFormatter.Category = NumberFormatCategory.Percentage;
                percentFormatter.DecimalDigits = barChart.LabelPercentageDecimalDigits;

                string text = percentFormatter.Format(-1);
                using (ctx.UseFont(barChart.LabelFont))
                {
                    // Measured with the label font in effect; the trailing font height is taken
                    // from that same font scope.
                    requiredHeaderHeight = ctx.MeasureString(text).Width + ctx.FontHeight;
                }
            }

            // The header sits at the right of a transposed chart and at the top of a vertical one,
            // the side positive bars grow toward.
            if (transposeXYAxes)
            {
                layoutInfo.Margins.Right = requiredHeaderHeight;
            }
            else
            {
                layoutInfo.Margins.Top = requiredHeaderHeight;
            }

            // The opposite margin starts at zero and is only raised by
            // IncreaseMarginsIfThereAreNegativeBars.
            if (transposeXYAxes)
            {
                layoutInfo.Margins.Left = 0;
            }
            else
            {
                layoutInfo.Margins.Bottom = 0;
            }

            ScaleAxis yAxis = barChart.YAxis;
            // Run for both the main and the shadow scale tables, so shadow bars extending below
            // zero also make room for labels.
            IncreaseMarginsIfThereAreNegativeBars(yAxis, layoutInfo, transposeXYAxes, requiredHeaderHeight, barChart.PlotDataModel.GetContinuousScaleTable(yAxis), barChart.PlotDataModel, false, barChart.YAxis.IsIndividualScaling);
            IncreaseMarginsIfThereAreNegativeBars(yAxis, layoutInfo, transposeXYAxes, requiredHeaderHeight, barChart.PlotDataModel.GetContinuousScaleShadowTable(yAxis), barChart.PlotDataModel, true, barChart.YAxis.IsIndividualScaling);
        }

        /// <summary>
        /// This method is called when the plot view needs to MarkPanel.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to mark.</param>
        /// <param name="markInfo">Marking information.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo, IndexSet barRows = null)
        {
            // Marks rows of the segments hit by the marking shape and sets CurrentBar to the last
            // segment hit. Total bars are only marked when no ordinary segment was hit, so a drag
            // over bars and totals marks the bars only.
            InternalStackMode stackMode = StackModeInternal;

            BarChartLayout barChartLayout = GetBarChartLayout(panel, barRows);

            bool isStacked = stackMode == InternalStackMode.Stack || stackMode == InternalStackMode.Stack100Percent;
            bool isTransposed = barChart.YAxis.IsTransposed;

            // Cleared first, so a marking that hits nothing leaves no current bar.
            viewContext.Items.VisualViewContextPickItems.CurrentBar = null;

            // Total bars are held back until all bars are checked, since they are marked only when
            // nothing else was.
            List<BarSegment> pendingTotalBars = new List<BarSegment>();

            bool hasPickedIndividualSegments = false;

            foreach (Bar bar in barChartLayout.Bars)
            {
                List<BarSegment> rowSegments = new List<BarSegment>();

                // Only interactive segments take part in marking.
                foreach (BarSegment segment in bar.AllInteractiveSegments)
                {
                    RectangleF barRect = segment.Bounds;
                    // Zero-size segments get a one-pixel rectangle, so bars with value 0 can still
                    // be hit.
                    if (barRect.IsEmpty)
                    {
                        barRect = AdjustZeroAreaRectangle(segment, isTransposed);
                    }

                    // The bounding box test comes first, and the exact test follows only for
                    // segments inside it.
                    if (barRect.IntersectsWith(markInfo.BoundingBox))
                    {
                        bool markingContainsSegment = false;
                        // Rectangle marking either takes any intersecting segment or, in
                        // along-axis mode, only segments whose end the marking rectangle crosses.
                        if (markInfo.IsRectangleMarking)
                        {
                            if (markInfo.AlongAxisMarking)
                            {
                                // Along-axis marking looks at the outer end of the bar; in stacks
                                // only the last segment on each side can pass.
                                markingContainsSegment = IsAlongAxisMarked(bar, segment, markInfo.BoundingBox, barRect, segment.IsYAxisReversed, isStacked, isTransposed);
                            }
                            else
                            {
                                markingContainsSegment = true;
                            }
                        }
                        else if (PolygonCalculations.Intersects(barRect, markInfo.Bounds))
                        {
                            // Free-form marking uses an exact polygon intersection test.
                            markingContainsSegment = true;
                        }

                        if (markingContainsSegment)
                        {
                            if (segment.IsTotalBar)
                            {
                                pendingTotalBars.Add(segment);
                            }
                            else
                            {
                                // Along-axis marking of a stack marks the whole bar, taking every
                                // interactive segment of it, not just the one hit.
                                if (markInfo.AlongAxisMarking && isStacked)
                                {
                                    foreach (BarSegment seg in bar.AllInteractiveSegments)
                                    {
                                        rowSegments.Add(seg);
                                    }
                                }
                                else
                                {
                                    rowSegments.Add(segment);
                                }

                                viewContext.Items.VisualViewContextPickItems.CurrentBar = segment;
                                // Any ordinary hit suppresses the pending total bars after the
                                // loop.
                                hasPickedIndividualSegments = true;
                            }

                            // Set for total bars too, so a total bar can still become current even
                            // when it is not marked.
                            viewContext.Items.VisualViewContextPickItems.CurrentBar = segment;
                        }
                    }
                }

                // Rows are marked per bar after all its segments are checked; a bar whose segments
                // are added several times marks the same row again.
                foreach (BarSegment barSegment in rowSegments)
                {
                    markInfo.MarkIndex(barSegment.RowIndex);
                }
            }

            // Total bars mark all their interactive rows, and CurrentBar ends on the last one.
            if (!hasPickedIndividualSegments && pendingTotalBars.Count > 0)
            {
                foreach (BarSegment totalBarSegment in pendingTotalBars)
                {
                    markInfo.Union(totalBarSegment.InteractiveRows);
                    viewContext.Items.VisualViewContextPickItems.CurrentBar = totalBarSegment;
                }
            }
        }

        /// <summary>
        /// This method is called when the plot view is doing the panel pick next.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to pick next in.</param>
        /// <param name="pickInfo">Information about the pick.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo, IndexSet barRows = null)
        {
            // Moves CurrentBar to the neighbouring segment in the direction of the key press and
            // sets the pick result to its rows. Does nothing without a current bar.
            BarChartLayout barChartLayout = GetBarChartLayout(panel, barRows);

            BarSegment currentSegment = viewContext.Items.VisualViewContextPickItems.CurrentBar;
            if (currentSegment != null)
            {
                //// We need to flip the pick directions if the bar chart is flipped horisontally.
                PickDirection direction = pickInfo.Direction;
                // Horizontal charts rotate the arrow keys: Up becomes Right and Left becomes Down,
                // so screen directions map onto the vertical layout model.
                if (barChart.IsHorizontal)
                {
                    switch (direction)
                    {
                        case PickDirection.Up:
                            direction = PickDirection.Right;
                            break;

                        case PickDirection.Down:
                            direction = PickDirection.Left;
                            break;

                        case PickDirection.Left:
                            direction = PickDirection.Down;
                            break;

                        case PickDirection.Right:
                            direction = PickDirection.Up;
                            break;
                    }
                }

                // Applied after the rotation, so in a horizontal chart a reversed x axis flips
                // what the user pressed as Up and Down.
                if (barChart.XAxis.Reversed)
                {
                    //// In the next round, the left/right directions need to be flipped (and not the up/down directions)
                    //// whenever the x-axis is reversed.
                    if (direction == PickDirection.Right)
                    {
                        direction = PickDirection.Left;
                    }
                    else if (direction == PickDirection.Left)
                    {
                        direction = PickDirection.Right;
                    }
                }

                // Example: a vertical chart with a reversed y axis turns Up into Down, so the
                // visually higher segment is chosen.
                if (barChart.YAxis.Reversed)
                {
                    //// In the next round, the up/down directions need to be flipped (and not the left/right directions)
                    //// whenever the y-axis is reversed.
                    if (direction == PickDirection.Up)
                    {
                        direction = PickDirection.Down;
                    }
                    else if (direction == PickDirection.Down)
                    {
                        direction = PickDirection.Up;
                    }
                }

                // Null when the current segment is no longer in the layout; CurrentBar is then
                // cleared.
                BarSegment newSegment = barChartLayout.FindNeighbor(barChart as IWaterfallChart, currentSegment, direction);

                viewContext.Items.VisualViewContextPickItems.CurrentBar = newSegment;
                if (newSegment != null)
                {
                    IndexSet rows;
                    // Total bars pick all their interactive rows; ordinary segments pick a one-row
                    // set sized to the view.
                    if (newSegment.IsTotalBar)
                    {
                        rows = newSegment.InteractiveRows;
                    }
                    else
                    {
                        rows = new IndexSet(barChart.PlotDataModel.View.GetRowCount(), false);
                        rows.AddIndex(newSegment.RowIndex);
                    }

                    pickInfo.Result = new PickResult(rows);
                }
            }
        }

        /// <summary>
        /// This method is called when the plot view needs to do a PickPanel.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to pick in.</param>
        /// <param name="pickInfo">Picking information.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo, IndexSet barRows = null)
        {
            // Pick from the back so we are always picking the top most bar.
            IEnumerable<BarSegment> allSegments = GetBarChartLayout(panel, barRows).GetAllSegments();

            // Walks segments from the last to the first in layout order so that, where rectangles
            // overlap, the one drawn last wins. Returns a marker with details for the first hit;
            // without a hit it tries the rendered complete-bar labels.
            BarSegment bar;

            // LINQ Reverse buffers the whole sequence before yielding, so every segment is
            // enumerated once for each pick.
            foreach (BarSegment b in allSegments.Reverse())
            {
                if (b.Bounds.Contains(pickInfo.Position))
                {
                    bar = b;

                    Marker marker;

                    DataView2WithHierarchies view = barChart.PlotDataModel.View;
                    if (bar.Interactive)
                    {
                        string id;
                        // Total bars get a fixed id and a marker over all their interactive rows;
                        // ordinary segments use the tuple id of their row.
                        if (bar.IsTotalBar)
                        {
                            id = "TotalBar";
                            marker = new Marker(view, bar.InteractiveRows, bar.Bounds, id);
                        }
                        else
                        {
                            id = barChart.PlotDataModel.GetTupleId(bar.RowIndex);
                            marker = new Marker(view, bar.RowIndex, bar.Bounds, id);
                        }
                    }
                    else
                    {
                        // Non-interactive segments still produce an empty marker, so tooltips can
                        // appear over them without making them pickable.
                        string id = barChart.PlotDataModel.GetTupleId(bar.RowIndex);
                        marker = Marker.CreateEmpty(view, bar.Bounds, id);
                    }

                    DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);
                    DetailsCursor detailsCursor;

                    // Details for a total bar are read from the last row in its row set, through
                    // retrievers that replace values which make no sense for a total.
                    if (bar.IsTotalBar)
                    {
                        cursorBuilder.WhereRow(bar.Rows.Last);
                        detailsCursor = new DetailsCursor(this.GetTotalBarDetailsRetrievers(cursorBuilder, view));
                    }
                    else
                    {
                        cursorBuilder.WhereRow(bar.RowIndex);
                        detailsCursor = new DetailsCursor(barChart.Details.GetDetailGenerators(cursorBuilder));
                    }
                    
                    // The segment is given to the details cursor so retrievers such as the total
                    // bar label one can use it.
                    detailsCursor.BarSegmentInformation = bar;
                    detailsCursor.ViewContext = viewContext;
                    // Details are added straight to the marker before it becomes the result.
                    detailsCursor.ForAll(cursorBuilder, marker.Details.Add);

                    pickInfo.SetResult(marker);

                    return;
                }
            }

            //// Let's try and hit test against the labels.
            foreach (RenderedLabel label in GetRenderedLabels(panel).Reverse())
            {
                // Labels are hit-tested in reverse order, so the label added last wins on overlap.
                if (label.Bounds.Contains(pickInfo.Position))
                {
                    RenderedBarLabel barLabel = label as RenderedBarLabel;
                    // The id is set once, on first pick, and kept afterwards.
                    if (barLabel != null && String.IsNullOrEmpty(barLabel.Id))
                    {
                        BarSegment segment = barLabel.Segment;
                        if (segment.IsTotalBar)
                        {
                            barLabel.Id = "BarLabel_TotalBar";
                        }
                        else
                        {
                            barLabel.Id = "BarLabel_" + barChart.PlotDataModel.GetTupleId(segment.RowIndex);
                        }
                    }
                    
                    // Labels that are not bar labels are returned too, without an id change.
                    pickInfo.SetResult(label);

                    return;
                }
            }
        }

        /// <summary>
        /// This method is called when the plot panel is to be rendered.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to render.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet barRows = null)
        {
            // Draws one panel in this order: split axis lines, waterfall baseline, shadows,
            // connecting lines by category, segment fills and borders, marked outlines, error
            // bars, the non-waterfall baseline, edge fades and connecting lines by colour. Later
            // steps paint over earlier ones, so the order sets what is visible.
            InternalStackMode stackMode = StackModeInternal;

            using (ctx.UseAntiAlias(false))
            {
                bool transposeXYAxes = panel.IsTransposed;
                // Clearing the cache makes GetBarChartLayout rebuild the layout with the current
                // data, barRows and device mappers.
                panel.CustomData = null;
                BarChartLayout layout = GetBarChartLayout(panel, barRows);

                Box box = viewContext.ContainerBox;
                ColorInfo baselineColor = box.Color;
                // At an image scale factor above 1, fills are moved up and left by half a pixel.
                float dodge = box.GetImageScaleFactor() > 1f ? -0.5f : 0f;

                // Individually scaled y features each get a faint zero line, one per device
                // mapper.
                if (panel.YDeviceMappers != null && panel.YDeviceMappers.Length > 0)
                {
                    ColorInfo background = box.GetBackgroundColorInHierarchy();

                    //// Dividing with 6 is quite near to the gridlines applied for bar- and line charts.
                    ColorInfo color = new ColorInfo(
                        (byte)((baselineColor.R + background.R * 5) / 6),
                        (byte)((baselineColor.G + background.G * 5) / 6),
                        (byte)((baselineColor.B + background.B * 5) / 6),
                        (byte)((baselineColor.A + background.A * 5) / 6));
                    // The line colour is one sixth baseline and five sixths background. Example:
                    // baseline 0 on background 255 gives 1275 / 6 = 212 per channel.
                    DrawHorizontalXAxes(ctx, panel, transposeXYAxes, color, panel.YDeviceMappers);
                }

                // For waterfalls the shared baseline is drawn before the bars, so the bars cover
                // it.
                if (stackMode == InternalStackMode.StackWaterfall)
                {
                    if (panel.YDeviceMappers == null || panel.YDeviceMappers.Length == 0)
                    {
                        // If there are any bars, the axis lines for no split data will be taken care of below.
                        if (panel.YDeviceMapper != null)
                        {
                            DrawHorizontalXAxes(ctx, panel, transposeXYAxes, baselineColor, new[]
                            {
                                panel.YDeviceMapper
                            });
                        }
                    }
                }

                // For bar charts we have a ShadowBars list which we in this case populate with the calculated shadows.
                if (layout.ShadowBars != null)
                {
                    // Shadows are 15 percent of the way from the background toward the baseline
                    // colour, and are drawn before the bars so the bars lie on top.
                    ColorInfo shadowColor = ColorInfo.Interpolate(box.GetBackgroundColorInHierarchy(), baselineColor, 0.15);
                    foreach (ShadowBarInformation shadowBar in layout.ShadowBars)
                    {
                        ctx.DrawRectangle(shadowColor, shadowBar.Bounds);
                        ctx.FillRectangle(shadowColor, shadowBar.Bounds);
                    }
                }

                ScaleAxis yAxis = barChart.YAxis;
                bool ErrorBars = yAxis.HasErrorBars;
                // An empty colour stands in when there are no error bars; error lines are not
                // drawn then, because every segment's error values are NaN.
                ColorInfo customErrorColor = ColorInfo.FromColor(ErrorBars ? yAxis.ErrorBars.FixedColor : Color.Empty);
                bool drawErrorBarEndCaps = ErrorBars && yAxis.ErrorBars.ShowEndCaps;
                bool hasMarkerColoredBars = ErrorBars && yAxis.ErrorBars.UseMarkerColor;

                ColorEffect markedOutlineEffect = barChart.GetMarkedOutlineEffect(viewContext.ContainerBox);
                // A list is created only when there is a marked outline effect. Outlines are
                // collected during the fill pass and drawn after it, so no later fill covers them.
                IList<Pair<RectangleF, ColorInfo>> markedDrawList = markedOutlineEffect != null ? new List<Pair<RectangleF, ColorInfo>>() : null;

                IWaterfallChart waterfallChart = barChart as IWaterfallChart;
                // When waterfall lines connect categories, they are drawn before the segments so
                // the bars cover their ends.
                bool drawWaterfallLinesOnCategories = waterfallChart != null && waterfallChart.ShowConnectingLines && (waterfallChart.WaterfallOver & (WaterfallOver.Color | WaterfallOver.X)) == WaterfallOver.X;
                if  (drawWaterfallLinesOnCategories)
                {
                    DrawWaterfallLines(ctx, waterfallChart, layout, panel.Box);
                }

                // Stacked segments may get transparent borders through a feature toggle. Otherwise
                // borders use the background colour, which shows as a gap between segments.
                ColorInfo segmentOutline = (this.StackModeInternal == InternalStackMode.Stack || this.StackModeInternal == InternalStackMode.Stack100Percent) && FeatureToggles.BarChartsTransparentSegmentBorders ? ColorInfo.Transparent : viewContext.ContainerBox.GetBackgroundColorInHierarchy();

                foreach (BarSegment segment in layout.SegmentsOrderedByMarking)
                {
                    // FillBounds excludes the border strip and includes the stretch; empty fills
                    // skip the border, outline and error bar too.
                    RectangleF bounds = segment.FillBounds;
                    if (!bounds.IsEmpty)
                    {
                        RectangleF offsetBounds = bounds;
                        // The dodge is applied only to the drawn copy, so the stored bounds used
                        // for picking stay unchanged.
                        offsetBounds.Offset(dodge, dodge);
                        ctx.FillRectangle(segment.Color, offsetBounds);

                        if (!segmentOutline.IsTransparent)
                        {
                            // An empty border strip means the segment has Border None.
                            RectangleF borderBounds = segment.BorderFillBounds;
                            if (!borderBounds.IsEmpty)
                            {
                                borderBounds.Offset(dodge, dodge);
                                ctx.FillRectangle(segmentOutline, borderBounds);
                            }
                        }

                        // Outlines use the rectangle before the dodge, shrunk by a pixel in each
                        // direction that has size.
                        if (segment.IsMarked && markedDrawList != null)
                        {
                            // Need to shrink by 1 as DrawRectangle on SfGraphics draws differently from G2D.
                            RectangleF outlineBounds = bounds;
                            // Example: a 20x40 fill is outlined as 19x39; zero sizes are left at
                            // zero.
                            if (outlineBounds.Width > 0)
                            {
                                outlineBounds.Width -= 1;
                            }

                            if (outlineBounds.Height > 0)
                            {
                                outlineBounds.Height -= 1;
                            }

                            markedDrawList.Add(new Pair<RectangleF, ColorInfo>(outlineBounds, markedOutlineEffect.ApplyEffect(segment.Color)));
                        }

                        // Error bars take the segment colour when the chart asks for
                        // marker-coloured error bars and the fixed colour otherwise; they are
                        // drawn in the same pass so marked bars cover unmarked error lines.
                        DrawErrorBar(ctx, segment, bounds, hasMarkerColoredBars ? segment.Color : customErrorColor, drawErrorBarEndCaps, transposeXYAxes);
                    }
                }

                if (markedDrawList != null)
                {
                    foreach (Pair<RectangleF, ColorInfo> markedRow in markedDrawList)
                    {
                        ctx.DrawRectangle(markedRow.Second, markedRow.First);
                    }
                }

                // Charts that are not waterfalls draw the shared zero line after the bars, so it
                // stays visible over them.
                if (stackMode != InternalStackMode.StackWaterfall)
                {
                    if (panel.YDeviceMappers == null || panel.YDeviceMappers.Length == 0)
                    {
                        // If there are any bars, the axis lines for no split data will be taken care of below.
                        if (panel.YDeviceMapper != null)
                        {
                            DrawHorizontalXAxes(ctx, panel, transposeXYAxes, baselineColor, new[]
                            {
                                panel.YDeviceMapper
                            });
                        }
                    }
                }

                // Alpha is forced to full, so the fades blend from a solid background colour to
                // transparent.
                using (SfSolidBrush borderColor = new SfSolidBrush(Color.FromArgb(box.GetBackgroundColorInHierarchy().ToArgb() | unchecked((int)0xFF000000))))
                {
                    if (borderColor != null)
                    {
                        Color opaque = borderColor.Color;
                        // Same colour with zero alpha, so the gradients fade only in opacity.
                        Color transparent = Color.FromArgb(0, opaque);

                        // The fades cover the strips between the inner and outer panel bounds at
                        // both ends of the value axis, so bars drawn past the inner bounds fade
                        // out.
                        if (transposeXYAxes)
                        {
                            // Left
                            FillGradient(ctx, new RectangleF(panel.OuterBounds.Left + dodge, panel.InnerBounds.Top + dodge, panel.InnerBounds.Left - panel.OuterBounds.Left, panel.InnerBounds.Height), opaque, transparent, SfLinearGradientMode.Horizontal);

                            // Right
                            FillGradient(ctx, new RectangleF(panel.InnerBounds.Right + dodge, panel.InnerBounds.Top + dodge, panel.OuterBounds.Right - panel.InnerBounds.Right, panel.InnerBounds.Height), transparent, opaque, SfLinearGradientMode.Horizontal);
                        }
                        else
                        {
                            // Top
                            FillGradient(ctx, new RectangleF(panel.InnerBounds.Left + dodge, panel.OuterBounds.Top + dodge, panel.InnerBounds.Width, panel.InnerBounds.Top - panel.OuterBounds.Top), opaque, transparent, SfLinearGradientMode.Vertical);

                            // Bottom
                            FillGradient(ctx, new RectangleF(panel.InnerBounds.Left + dodge, panel.InnerBounds.Bottom + dodge, panel.InnerBounds.Width, panel.OuterBounds.Bottom - panel.InnerBounds.Bottom), transparent, opaque, SfLinearGradientMode.Vertical);
                        }
                    }
                }

                // When lines connect series colours, they are drawn last, over the bars, as the
                // comments below say.
                if (waterfallChart != null && waterfallChart.ShowConnectingLines && !drawWaterfallLinesOnCategories)
                {
                    //// We draw the waterfall lines here when we are drawing them over the colors to connect colors. 
                    //// If they were drawn first here the lines would have been drawn over the colored segments.
                    DrawWaterfallLines(ctx, waterfallChart, layout, panel.Box);
                }
            }
        }

        /// <summary>
        /// Fills a rectangle with a linear gradient from c1 to c2. The brush is set up on a
        /// rectangle one pixel larger on every side than the area filled. Inputs whose width or
        /// height is -2 or less draw nothing.
        /// </summary>
        private static void FillGradient(RenderContext ctx, RectangleF bounds, Color c1, Color c2, SfLinearGradientMode mode)
        {
            // Grows the rectangle by 1 on every side for the brush. Example: width -2 becomes 0
            // and is skipped, width 0 becomes 2 and goes on.
            bounds.Inflate(1, 1);
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            using (SfBrush gradient = new SfLinearGradientBrush(bounds, c1, c2, mode))
            {
                // Back to the requested size for the fill, inside the larger gradient area.
                bounds.Inflate(-1, -1);

                ctx.FillRectangle(gradient, bounds);
            }
        }

        /// <summary>
        /// This method is called when the plot panel highlight is to be rendered.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to render the highlight in.</param>
        /// <param name="highlightedPanelRows">A selection of rows in the visualization view for the panel.</param>
        /// <param name="highlightedInnerViewRows">A selection of rows in the inner view for the panel.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows, IndexSet barRows = null)
        {
            //// Draw pixel outline around the bars higlighted
            //// The step 1 algorithm checks if bars of marked rows have the same left coordinate and bottom 
            //// if the do they are joined to one continuous rectangle.
            //// This is done to make sure that there is no outlines inside stacked bars.

            InternalStackMode stackMode = StackModeInternal;

            // Merges the rectangles of highlighted segments that touch or overlap, as the step
            // comments above describe, and outlines each merged rectangle once.
            BarChartLayout layout = GetBarChartLayout(panel, barRows);
            IList<RectangleF> highlightedRectangles = new List<RectangleF>();

            // Holds the rectangle being grown. It is flushed to the list whenever a highlighted
            // segment does not join it.
            RectangleF? prevRect = null;
            foreach (BarSegment segment in layout.GetInteractiveSegments())
            {
                int rowIndex = segment.RowIndex;
                bool isHighlighted;
                // A total bar is highlighted only when every one of its interactive rows is
                // highlighted; with no interactive rows it counts as highlighted.
                if (segment.IsTotalBar)
                {
                    isHighlighted = true;
                    foreach (int i in segment.InteractiveRows)
                    {
                        isHighlighted &= highlightedPanelRows[i];
                    }
                }
                else
                {
                    isHighlighted = highlightedPanelRows[rowIndex];
                }

                RectangleF rect = segment.Bounds;
                //// Instead of comparing the current rect to the previous, we can compare it to all highlighted rects.
                //// Any rect that intersects or extrapolate along the bars axis from highlighted rects can be combined.
                //// This way we both make the image smaller as well as removing unneeded borders around bars.
                if (isHighlighted)
                {
                    if (prevRect.HasValue)
                    {
                        // Joins when the left edges match and the rectangles touch on top or
                        // bottom, or when they overlap at all. Comparisons allow for floating
                        // point error.
                        if ((FloatingPoint.AlmostEqual(rect.Left, prevRect.Value.Left) && FloatingPoint.AlmostEqual(rect.Bottom, prevRect.Value.Top))
                            || (FloatingPoint.AlmostEqual(rect.Left, prevRect.Value.Left) && FloatingPoint.AlmostEqual(prevRect.Value.Bottom, rect.Top))
                            || rect.IntersectsWith(prevRect.Value))
                        {
                            // Example: (10, 40, 20, 20) after (10, 60, 20, 20) shares left 10 and
                            // touches at y 60, so they merge to (10, 40, 20, 40).
                            prevRect = RectangleF.Union(prevRect.Value, rect);
                            continue; //// continue will enter the next bar in the foreach loop.
                        }
                    }

                    //// Add outline around last bar
                    if (prevRect != null)
                    {
                        // A non-joining highlighted segment closes the current group and starts a
                        // new one.
                        highlightedRectangles.Add(prevRect.Value);
                    }

                    //// Save current rect as prevRect
                    prevRect = rect;
                }
            }

            //// Save last rect in the list
            if (prevRect.HasValue)
            {
                // The last open group would otherwise be lost.
                highlightedRectangles.Add(prevRect.Value);
            }

            bool isStacked = stackMode == InternalStackMode.Stack || stackMode == InternalStackMode.Stack100Percent;
            // Vertical padding: 3 pixels except for side-by-side horizontal charts, which use 2.
            int e = !barChart.IsHorizontal || isStacked ? 3 : 2;
            // Horizontal padding: 3 pixels except for side-by-side vertical charts, which use 2.
            int f = barChart.IsHorizontal || isStacked ? 3 : 2;

            ColorInfo highlightOuterColor = viewContext.ContainerBox.Color;

            //// Step 2. Draw outline of the one big bar
            foreach (RectangleF rect in highlightedRectangles)
            {
                RectangleF highlightedRect = rect;
                // Example: rectangle (10, 20, 30, 40) with f 2 and e 3 becomes (8, 17, 34, 46).
                highlightedRect.Location = new PointF(rect.Left - f, rect.Top - e);
                highlightedRect.Size = new SizeF(rect.Size.Width + 2 * f, rect.Size.Height + 2 * e);
                ctx.DrawRectangle(highlightOuterColor, highlightedRect);
            }
        }

        /// <summary>
        /// This method is called when the plot panel labels are to be rendered.
        /// </summary>
        /// <param name="viewContext">The view context for this visualization.</param>
        /// <param name="ctx">The render context for this visualization.</param>
        /// <param name="panel">The panel to render the labels in.</param>
        /// <param name="barRows">Alternative row set argument (for bar chart only).</param>
        internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet barRows = null)
        {
            // Draws complete-bar labels and then, for stacked charts, segment labels; nothing is
            // drawn without a y column or with label visibility None.
            InternalStackMode stackMode = StackModeInternal;
            BarChartLayout layout = GetBarChartLayout(panel, barRows);

            ScaleAxis yAxis = barChart.YAxis;
            FeatureMap yAxisFeatureMap = barChart.YAxis.FeatureMap;

            if (yAxis.Column != null && barChart.LabelVisibility != LabelVisibility.None)
            {
                // Complete-bar labels are generated and drawn only when bar totals are labelled
                // and at least one label is allowed.
                if (barChart.LabelCompleteBar && barChart.MaxNumberOfLabels > 0)
                {
                    using (ctx.UseFont(barChart.LabelFont))
                    {
                        this.GenerateBarLabels(ctx, panel, yAxis.Column.Properties.DataType, layout, yAxisFeatureMap);
                        this.RenderLabels(ctx, panel);
                    }
                }

                // Segment labels need a stack mode other than None and bars at least as thick as
                // the label font is high.
                if (barChart.LabelSegments && stackMode != InternalStackMode.None && layout.StandardBarWidth >= ctx.HeightOfFont(barChart.LabelFont))
                {
                    this.GenerateAndRenderSegmentLabels(ctx, panel, layout);
                }
            }
        }

        /// <summary>
        /// Appends the label unless dropIfIntersectsOthers is set and it overlaps a label already
        /// in the list; returns whether it was added, so the first label in wins.
        /// </summary>
        private static bool AddRenderedLabel(IList<RenderedLabel> labels, RenderedLabel label, bool dropIfIntersectsOthers)
        {
            if (dropIfIntersectsOthers)
            {
                foreach (RenderedLabel existingLabel in labels)
                {
                    if (label.Bounds.IntersectsWith(existingLabel.Bounds))
                    {
                        return false;
                    }
                }
            }

            labels.Add(label);

            return true;
        }

        /// <summary>
        /// Adjusts the zero area rectangle if it already exists in the barchart.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="isHorizontal">is the charttype horizontal</param>
        /// <returns>The adjusted segment</returns>
        private static RectangleF AdjustZeroAreaRectangle(BarSegment segment, bool isHorizontal)
        {
            // Copies the bounds and gives the zero-size side one pixel, so marking can hit bars
            // whose rectangle is empty. The isHorizontal argument is given the transposed flag by
            // its caller.
            RectangleF adjustedRect = new RectangleF(segment.Bounds.Location, segment.Bounds.Size);

            if (isHorizontal)
            {
                adjustedRect.Width = 1;
            }
            else
            {
                adjustedRect.Height = 1;

                // This will put zero-bars into the positive spot.
                if (!segment.IsNegative)
                {
                    // Non-negative zero bars in vertical charts move up one pixel, above the axis
                    // line, where positive bars start.
                    adjustedRect.Offset(0, -1);
                }
            }

            return adjustedRect;
        }

        /// <summary>
        /// Maps a row's x range and y0..y1 data values to a pixel rectangle with the value axis
        /// vertical. The x range is narrowed for side-by-side or single bars, the y values are
        /// mapped to device pixels, and the second overload sets sizes and the error bar start. An
        /// invalid x range gives an empty rectangle and a NaN error start.
        /// </summary>
        private static RectangleF CreateBarRectangle(InternalStackMode stackMode, bool isTransposed, bool reversedAxis, RangeF xRange, float xMargin, DeviceMapper yMapper, double y0, double y1, int segmentIndex, int segmentCount, bool isOneSegmentPerBar, out float errorStartDevice)
        {
            errorStartDevice = float.NaN;
            // The error start stays NaN for invalid ranges, which also keeps error values off the
            // segment.
            if (!xRange.IsValidRange)
            {
                return RectangleF.Empty;
            }

            // Side-by-side placement applies when segments are not merged into one per bar and the
            // mode is None or waterfall; stacks use the full bar range.
            if (!isOneSegmentPerBar && (stackMode == InternalStackMode.None || stackMode == InternalStackMode.StackWaterfall))
            {
                // Side-by-side bar mode is active.
                if (xMargin >= 0.5f)
                {
                    // With a margin of 0.5 or more nothing of the category would remain, so a
                    // two-pixel bar is placed at the midpoint instead. Example: range 40..60 gives
                    // 50..52.
                    float center = xRange.Midpoint;
                    xRange = new RangeF(center, center + 2);
                }
                else
                {
                    // Splits the margin-reduced category among the series and takes slot
                    // segmentIndex.
                    xRange = GetSideBySideBarXRange(xRange, segmentIndex, segmentCount, xMargin);
                }
            }
            else
            {
                xRange = GetBarXRange(xRange, xMargin);
            }

            // Zero is mapped too, so bars that start at the origin can be kept clear of the axis
            // line.
            float deviceOrigin = yMapper.MapToDevice(0);
            float devicePosition0 = yMapper.MapToDevice(y0);
            float devicePosition1 = yMapper.MapToDevice(y1);

            // The sign comes from the data values, not the pixels; equal values give neither and
            // are treated as positive in the overload.
            bool isPositive = y1 > y0;
            bool isNegative = y1 < y0;

            return CreateBarRectangle(isTransposed, reversedAxis, xRange, deviceOrigin, devicePosition0, devicePosition1, isPositive, isNegative, out errorStartDevice);
        }

        /// <summary>
        /// Builds a rectangle of at least one pixel on the value axis between y0 and y1. A start
        /// within one pixel past the origin is moved off the axis line, and the error start is set
        /// to the outer end of the bar. In transposed mode the y values are device x positions
        /// stored in the Y slot, which Transpose swaps later.
        /// </summary>
        private static RectangleF CreateBarRectangle(bool isTransposed, bool isReversedAxis, RangeF barXRange, float yOrigin, float y0, float y1, bool isPositive, bool isNegative, out float errorStartDevice)
        {
            // A zero-length bar is drawn as positive, so it gets a one-pixel rectangle on the
            // positive side.
            if (!isPositive && !isNegative)
            {
                isPositive = true;
            }

            // A reversed axis flips which way the bar grows on screen, so the two flags swap.
            if (isReversedAxis)
            {
                bool temp = isPositive;
                isPositive = isNegative;
                isNegative = temp;
            }

            // Distance of the bar start from the origin in pixels, used to pull bars off the axis
            // line.
            float distanceFromOrigin = y0 - yOrigin;
            if (isTransposed)
            {
                if (isPositive)
                {
                    // Prevent that the bar will be rendered between the shape of the positives the minimum size of the bar chart rendering mode.
                    if (distanceFromOrigin >= 0 && distanceFromOrigin < 1)
                    {
                        // Transposed positive bars grow to the right; a start just right of the
                        // origin moves to origin + 1. Example: origin 100 and y0 100.4 give y0
                        // 101.
                        y0 = Math.Max(yOrigin + 1, y0);
                    }

                    // At least one pixel long. Example: y0 101 and y1 101.3 give y1 102.
                    y1 = Math.Max(y0 + 1, y1);
                    errorStartDevice = y1 - 1;
                    return new RectangleF(barXRange.Low, y0, barXRange.Width, y1 - y0);
                }
                else
                {
                    // Prevent that the bar will be rendered between the shape of the negatives of the minimum size of the bar chart rendering mode.
                    if (distanceFromOrigin >= 0 && distanceFromOrigin < 1)
                    {
                        // A start at or just past the origin snaps back to the origin itself.
                        y0 = Math.Min(yOrigin, y0);
                    }

                    // Negative transposed bars grow left, and the rectangle is built from y1 to
                    // y0.
                    y1 = Math.Min(y0 - 1, y1);
                    errorStartDevice = y1;
                    return new RectangleF(barXRange.Low, y1, barXRange.Width, y0 - y1);
                }
            }
            else
            {
                if (isPositive)
                {
                    // Prevent that the bar will be rendered between the shape of the positives the minimum size of the bar chart rendering mode.
                    if (distanceFromOrigin >= 0 && distanceFromOrigin < 1)
                    {
                        // Vertical positive bars grow upward on screen, which is toward smaller
                        // device y. Example: origin 200 and y0 200.4 snap to 200.
                        y0 = Math.Min(yOrigin, y0);
                    }

                    // Example: y0 200 and y1 150 give the rectangle (x, 150, w, 50) with errors
                    // starting at 150; y1 199.6 would give height 1.
                    y1 = Math.Min(y0 - 1, y1);
                    errorStartDevice = y1;
                    return new RectangleF(barXRange.Low, y1, barXRange.Width, y0 - y1);
                }
                else
                {
                    // Prevent that the bar will be rendered between the shape of the negatives of the minimum size of the bar chart rendering mode.
                    if (distanceFromOrigin >= 0 && distanceFromOrigin < 1)
                    {
                        // Vertical negative bars grow downward. A start just below the origin
                        // moves to origin + 1, leaving the axis line clear.
                        y0 = Math.Max(yOrigin + 1, y0);
                    }

                    // The error start is the bottom pixel row inside the rectangle.
                    y1 = Math.Max(y0 + 1, y1);
                    errorStartDevice = y1 - 1;
                    return new RectangleF(barXRange.Low, y0, barXRange.Width, y1 - y0);
                }
            }
        }

        /// <summary>
        /// Draws the upper and lower error lines from the segment's error start along the bar
        /// centre, with optional end caps across the bar. Error values that are NaN are skipped, so
        /// bars without error data draw nothing.
        /// </summary>
        private static void DrawErrorBar(RenderContext ctx, BarSegment segment, RectangleF barRect, ColorInfo color, bool drawErrorBarEndCaps, bool isTransposed)
        {
            //// Draw error bar
            float errorStart = segment.ErrorStart;
            float upperError = segment.UpperError;
            float lowerError = segment.LowerError;
            if (isTransposed)
            {
                // End caps span 20 percent of the bar thickness plus a fixed pixel count on each
                // side of the centre line. Example: a 10-pixel bar gives caps 4 pixels each way.
                float errorBarEndCapSpan = (barRect.Height * 0.2F) + errorBarEndCapAdditionalPixels;
                float barCenterY = barRect.Y + barRect.Height / 2;

                if (!float.IsNaN(upperError))
                {
                    // In transposed charts the error positions are x coordinates along the bar's
                    // centre row.
                    ctx.DrawLine(color, errorStart, barCenterY, upperError, barCenterY);
                    if (drawErrorBarEndCaps)
                    {
                        ctx.DrawLine(color, upperError, barCenterY - errorBarEndCapSpan, upperError, barCenterY + errorBarEndCapSpan);
                    }
                }

                if (!float.IsNaN(lowerError))
                {
                    ctx.DrawLine(color, errorStart, barCenterY, lowerError, barCenterY);
                    if (drawErrorBarEndCaps)
                    {
                        ctx.DrawLine(color, lowerError, barCenterY - errorBarEndCapSpan, lowerError, barCenterY + errorBarEndCapSpan);
                    }
                }
            }
            else
            {
                float errorBarEndCapSpan = (barRect.Width * 0.2F) + errorBarEndCapAdditionalPixels;
                float barCenterX = barRect.X + barRect.Width / 2;

                if (!float.IsNaN(upperError))
                {
                    ctx.DrawLine(color, barCenterX, errorStart, barCenterX, upperError);
                    if (drawErrorBarEndCaps)
                    {
                        ctx.DrawLine(color, barCenterX - errorBarEndCapSpan, upperError, barCenterX + errorBarEndCapSpan, upperError);
                    }
                }

                if (!float.IsNaN(lowerError))
                {
                    ctx.DrawLine(color, barCenterX, errorStart, barCenterX, lowerError);
                    if (drawErrorBarEndCaps)
                    {
                        ctx.DrawLine(color, barCenterX - errorBarEndCapSpan, lowerError, barCenterX + errorBarEndCapSpan, lowerError);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a zero line for each device mapper across the full outer panel. A line within a
        /// quarter pixel of the panel's bottom edge, or its left edge when transposed, is skipped.
        /// </summary>
        private static void DrawHorizontalXAxes(RenderContext ctx, Plot2dPanel panel, bool isTransposed, ColorInfo color, IEnumerable<DeviceMapper> deviceMappers)
        {
            // A quarter-pixel tolerance treats positions that differ only by rounding as equal.
            Func<float, float, bool> nearlyEqual = (v1, v2) => Math.Abs(v1 - v2) < 0.25f;
            foreach (DeviceMapper deviceMapper in deviceMappers)
            {
                // The zero value of each mapper gives the axis line position.
                float axisStartPosition = deviceMapper.MapToDevice(0);
                if (isTransposed)
                {
                    // Don't bother to draw axis line if it falls onto the panel border because that looks weird in most cases.
                    if (nearlyEqual(axisStartPosition, panel.OuterBounds.Left))
                    {
                        continue;
                    }

                    ctx.DrawLine(color, axisStartPosition, panel.OuterBounds.Top, axisStartPosition, panel.OuterBounds.Bottom);
                }
                else
                {
                    // Don't bother to draw axis line if it falls onto the panel border because that looks weird in most cases.
                    if (nearlyEqual(axisStartPosition, panel.OuterBounds.Bottom))
                    {
                        continue;
                    }

                    ctx.DrawLine(color, panel.OuterBounds.Left, axisStartPosition, panel.OuterBounds.Right, axisStartPosition);
                }
            }
        }

        /// <summary>
        /// Builds the background shadow rectangle for one category. It extends the bar range by a
        /// margin on each side, kept within the category, and spans min..max on the value axis in
        /// device pixels.
        /// </summary>
        private static RectangleF GetShadowRectangle(DeviceMapper yDeviceMapper, RangeF categoryRange, RangeF barXRange, double max, double min)
        {
            // Normally Y shadow range is calculated by MainViewFilter for ContinuousByTableFilter case when AxisIsIndividuallyScaled.
            // But when we have a numerical filter expression on axis level, the shadow range is calculated so that it is not outside the
            // main feature range. This works fine for scatter plots, but for a bar chart we need to create a shadow outside the main range
            // for the main data, because top and bottom of each shadow bar are missing.

            // Offsetting a bar like this 'shadow X' somewhat compensates for the outside marks.
            int barShadowMargin = Math.Max(2, (int)(barXRange.Width / 10.0f));
            // The margin is a tenth of the bar width, but at least 2 pixels. Example: a 35-pixel
            // bar gives (int)3.5 = 3.
            float innerMargin = categoryRange.Clamp(barXRange.Low - barShadowMargin);
            float outerMargin = categoryRange.Clamp(barXRange.High + barShadowMargin);

            float minYScale = yDeviceMapper.MapToDevice(min);
            float maxYScale = yDeviceMapper.MapToDevice(max);

            // Mapping can invert the order on screen, so the two device values are sorted to keep
            // the height non-negative.
            if (minYScale > maxYScale)
            {
                float temp = minYScale;
                minYScale = maxYScale;
                maxYScale = temp;
            }

            // Built from edges, so both the clamped x margins and the sorted y values are used
            // directly.
            return RectangleF.FromLTRB(innerMargin, minYScale, outerMargin, maxYScale);
        }

        /// <summary>
        /// Gives the pixel range of series slot barIndex out of barCount inside a category whose
        /// margins were removed, rounded to whole pixels and at least one pixel wide.
        /// </summary>
        private static RangeF GetSideBySideBarXRange(RangeF xRange, int barIndex, int barCount, float barMargin)
        {
            // Accepts ranges in either direction by sorting the ends first.
            float low = Math.Min(xRange.Low, xRange.High);
            float high = Math.Max(xRange.Low, xRange.High);
            float width = Math.Abs(xRange.Width);

            float barAreaStart = low + width * barMargin;
            float barAreaEnd = high - width * barMargin;

            // Example: category 0..100 with margin 0.1 leaves 10..90, and 4 series give 20 pixels
            // each.
            float barAreaWidth = (barAreaEnd - barAreaStart) / barCount;

            // Continuing the example, slot 1 starts at 10 + 20 = 30 and ends at 50.
            barAreaStart += barAreaWidth * barIndex;
            barAreaEnd = barAreaStart + barAreaWidth;

            // Side by side bars should be aligned to pixel margins as long as no bars are missing. Otherwise, margins between categories will vary.
            barAreaStart = (float)Math.Round(barAreaStart);
            // Both ends are rounded on their own, so neighbouring slots share an edge and never
            // overlap. The end is kept at least one pixel past the start.
            barAreaEnd = Math.Max((float)Math.Round(barAreaEnd), barAreaStart + 1); //// Avoids bars being made 0 width

            return new RangeF(barAreaStart, barAreaEnd);
        }

        /// <summary>
        /// Increases the margins for the labels if there are negative bars.
        /// </summary>
        private static void IncreaseMarginsIfThereAreNegativeBars(IDataAxis yAxis, Plot2dPanelLayoutInfo layoutInfo, bool isTransposed, float labelHeight, DataView2 yScaleDataView, PlotDataModel plotDataModel, bool shadowMapping, bool isIndividualScaling)
        {
            // Raises the bottom margin (left when transposed) to the label height as soon as one
            // scale row has a range whose start is not zero (or end, when reversed). Shadow tables
            // have their features mapped to main y features first, and shadow features with no
            // main feature are skipped.
            Dictionary<int, int> shadowFeatureToMain = null;
            if (shadowMapping)
            {
                shadowFeatureToMain = BarChart.ShadowYFeatureToMainYFeature(plotDataModel, yAxis);
            }
            
            // Display range should consider shadows to make sure bar top/bottom are extended over the main data range.
            
            if (yScaleDataView == null)
            {
                // Also returns when the shadow mapping was computed but there is no table to read.
                return;
            }

            int rowCount = yScaleDataView.GetRowCount();
            if (rowCount <= 0)
            {
                return;
            }

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(yScaleDataView);
            ExpressionCursor<int> reversedCursor = cursorBuilder.Create<int>(yScaleDataView.GetColumn("Reversed"));
            ExpressionCursor<int> scaleFeatureCursor = cursorBuilder.CreateRowIndex();

            using (DataRowCursor2 cursor = cursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    Range scaleRange;
                    // Because && binds tighter than ||, the shared numeric range is used either
                    // when there is one row without individual scaling or when the axis is not a
                    // ScaleAxis.
                    if (rowCount == 1 && !isIndividualScaling || !(yAxis is ScaleAxis))
                    {
                        // Individual scaling is not active, or no feature-axis means that there is just one range.
                        scaleRange = yAxis.Continuous.RowMapper.NumericRange;
                    }
                    else
                    {
                        // Individual features, where active scaling if active
                        int scaleFeatureIndex = scaleFeatureCursor.CurrentValue;
                        // For shadow tables the row index is a shadow feature and is turned into
                        // the main feature index.
                        if (shadowFeatureToMain != null)
                        {
                            if (shadowFeatureToMain.ContainsKey(scaleFeatureIndex))
                            {
                                scaleFeatureIndex = shadowFeatureToMain[scaleFeatureIndex];
                            }
                            else
                            {
                                scaleFeatureIndex = -1; // Not on view, cannot use
                            }
                        }

                        // Rows whose feature is not on the view are skipped.
                        if (scaleFeatureIndex < 0)
                        {
                            continue;
                        }

                        // Each feature's active range is checked separately when scaling is
                        // individual.
                        scaleRange = ((ScaleAxis)yAxis).Continuous.GetActiveRange(scaleFeatureIndex);
                    }

                    bool isReversed = reversedCursor.CurrentValue != 0;
                    // For a normal axis a low end other than zero means bars can go below the
                    // axis; reversed axes check the high end instead. Returns on the first such
                    // row.
                    if ((!isReversed && scaleRange.Low != 0) || (isReversed && scaleRange.High != 0))
                    {
                        // We have found a row with negative values, so increase margins and quit.
                        if (isTransposed)
                        {
                            layoutInfo.Margins.Left = labelHeight;
                            return;
                        }
                        else
                        {
                            layoutInfo.Margins.Bottom = labelHeight;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Along-axis test for one segment. In stacks only the outermost segment on each side can
        /// qualify, and then the marking must cross the bar's far end.
        /// </summary>
        private static bool IsAlongAxisMarked(Bar bar, BarSegment segment, RectangleF markRect, RectangleF barRect, bool isYAxisReversed, bool isStacked, bool isTransposed)
        {
            if (isStacked && !bar.IsLastSegment(segment))
            {
                return false;
            }

            // On a reversed y axis a positive value is drawn like a negative one, so the sign is
            // flipped before checking the screen-side end.
            bool isNegativeBar = isYAxisReversed ? !segment.IsNegative : segment.IsNegative;

            return MarkingContainsBarEnd(barRect, markRect, isNegativeBar, isTransposed);
        }

        /// <summary>
        /// True when the marking rectangle strictly straddles the bar's outer edge: left edge for
        /// negative and right edge for positive transposed bars, and bottom or top edge for
        /// vertical ones.
        /// </summary>
        private static bool MarkingContainsBarEnd(RectangleF barRect, RectangleF markRect, bool isNegativeBar, bool isTransposed)
        {
            if (isTransposed)
            {
                if (isNegativeBar)
                {
                    return markRect.Left < barRect.Left && markRect.Right > barRect.Left;
                }
                else
                {
                    return markRect.Left < barRect.Right && markRect.Right > barRect.Right;
                }
            }
            else
            {
                //// y axis goes down so negative values are positioned at big y coordinates
                if (isNegativeBar)
                {
                    // Example: a negative bar with bottom 300 is hit by a marking from 290 to 310
                    // but not by one from 300 to 310.
                    return markRect.Top < barRect.Bottom && markRect.Bottom > barRect.Bottom;
                }
                else
                {
                    return markRect.Top < barRect.Top && markRect.Bottom > barRect.Top;
                }
            }
        }

        /// <summary>
        /// Labels fully inside their segment get a light or dark background type based on the
        /// segment colour. Labels that stick out are Mixed, which RenderLabels draws on the panel
        /// background.
        /// </summary>
        private static void SetLabelBackground(RenderedLabel renderedLabel, BarSegment segment)
        {
            if (segment.Bounds.Contains(renderedLabel.Bounds))
            {
                renderedLabel.Background = ColorInfo.UseDarkTextColor(segment.Color, ColorInfo.White, GlobalColors.DefaultTextColor) ? RenderedLabel.LabelBackgroundType.Light : RenderedLabel.LabelBackgroundType.Dark;
            }
            else
            {
                renderedLabel.Background = RenderedLabel.LabelBackgroundType.Mixed;
            }
        }

        /// <summary>
        /// Draws the horizontal connecting lines between successive waterfall segments that share a
        /// line key. For each key it keeps the last segment's far edge and marking, and draws from
        /// that edge to the next segment's near edge at the next segment's start level. Bounds are
        /// rotated and flipped first so that Left and Right always run in step order.
        /// </summary>
        private static void DrawWaterfallLines(RenderContext ctx, IWaterfallChart waterfallChart, BarChartLayout barChartLayout, Box box)
        {
            ColorEffect markedEffect = waterfallChart.MarkedEffect;
            ColorEffect unmarked = waterfallChart.GetUnmarkedEffect(box);

            ColorInfo waterfallLineColor;
            // A fixed line colour from the chart wins; otherwise the stroke colour of the
            // waterfall line style is used, or the box colour when the style has none.
            if (waterfallChart.ConnectingLinesColor.HasValue)
            {
                waterfallLineColor = waterfallChart.ConnectingLinesColor.Value;
            }
            else
            {
                Shape sh = new Shape(ContainmentModel.WaterfallLine, box);
                waterfallLineColor = sh.StrokeColor.GetValueOrDefault(box.Color);
            }

            // The chart's transparency setting is applied to the line colour as well as the bars.
            waterfallLineColor = waterfallLineColor.MultiplyTransparency(waterfallChart.Transparancy);

            WaterfallOver mode = waterfallChart.WaterfallOver;
            bool isHorizontal = waterfallChart.IsHorizontal;

            // The waterfall lines are always drawn one level back, i.e. the y1 value of the level where the bar
            // is. They are then drawn so we have one horizontal segment for each level of the split.
            // To do this we need to keep the previous segments coordinate for each level.

            // The current state of the line for each level, so this keeps a segment continuous.
            Dictionary<int, Tuple<ColorInfo, float, bool>> levelToStateMap = new Dictionary<int, Tuple<ColorInfo, float, bool>>();

            // Segments are visited in layout order, which in mixed mode is the order the steps
            // were added.
            foreach (BarSegment currentSegment in barChartLayout.GetAllSegments())
            {
                RectangleF waterfallBounds = currentSegment.Bounds;
                if (isHorizontal)
                {
                    // Horizontal charts have their bounds rotated into vertical terms, so the same
                    // left-to-right logic applies.
                    waterfallBounds = RectangleF.FromLTRB(waterfallBounds.Top, waterfallBounds.Right, waterfallBounds.Bottom, waterfallBounds.Left);
                }

                // The edges are swapped when exactly one of x reversal and horizontal is set, so
                // Left is always where the step begins.
                if (waterfallChart.XAxis.Reversed ^ isHorizontal)
                {
                    waterfallBounds = RectangleF.FromLTRB(waterfallBounds.Right, waterfallBounds.Top, waterfallBounds.Left, waterfallBounds.Bottom);
                }

                // A reversed y axis swaps top and bottom, so Bottom stays on the start side of a
                // rising step.
                if (currentSegment.IsYAxisReversed)
                {
                    waterfallBounds = RectangleF.FromLTRB(waterfallBounds.Left, waterfallBounds.Bottom, waterfallBounds.Right, waterfallBounds.Top);
                }

                int key = GetKeyForPreviousSegmentForWaterfallLines(mode, currentSegment.BarIndex, currentSegment.SegmentIndex);

                if (key == -1)
                {
                    // A mode with neither flag returns from the method at the first segment, so no
                    // lines are drawn at all.
                    return;
                }

                Tuple<ColorInfo, float, bool> current;
                // The first segment for a key only records state; lines start from the second.
                if (levelToStateMap.TryGetValue(key, out current))
                {
                    // Ordinary positive steps start at their bottom edge and negative ones at
                    // their top. Total bars use the opposite edges, because they run from the
                    // running value down to zero.
                    float y1 = (currentSegment.Value > 0) ^ currentSegment.IsTotalBar ? waterfallBounds.Bottom : waterfallBounds.Top;
                    float left = waterfallBounds.Left;
                    float previousRgith = current.Item2;

                    // Lines shorter than one pixel are not drawn.
                    if (Math.Abs(left - previousRgith) >= 1)
                    {
                        if (!isHorizontal)
                        {
                            // The marked line effect needs both the previous and the current
                            // segment marked.
                            ColorInfo inner = current.Item3 && currentSegment.IsMarked ? markedEffect.ApplyEffect(waterfallLineColor) : unmarked.ApplyEffect(waterfallLineColor);
                            ctx.DrawLine(inner, left, y1, previousRgith, y1);
                        }
                        else
                        {
                            ColorInfo inner = current.Item3 && currentSegment.IsMarked ? markedEffect.ApplyEffect(waterfallLineColor) : unmarked.ApplyEffect(waterfallLineColor);
                            ctx.DrawLine(inner, y1, left, y1, previousRgith);
                        }
                    }

                    // The state is replaced with this segment's right edge and marking for the
                    // next step; the stored colour is not read when drawing.
                    levelToStateMap[key] = new Tuple<ColorInfo, float, bool>(currentSegment.Color, waterfallBounds.Right, currentSegment.IsMarked);
                }
                else
                {
                    levelToStateMap.Add(key, new Tuple<ColorInfo, float, bool>(currentSegment.Color, waterfallBounds.Right, currentSegment.IsMarked));
                }
            }
        }

        /// <summary>
        /// Turns the waterfall mode into a line key. With both Color and X the key is 0 (one line
        /// for everything); with Color only it is the bar index; with X only it is the segment
        /// (series) index; with neither it is -1.
        /// </summary>
        private static int GetKeyForPreviousSegmentForWaterfallLines(WaterfallOver mode, int barIndex, int segmentIndex)
        {
            if (mode.HasFlag(WaterfallOver.Color))
            {
                if(mode.HasFlag(WaterfallOver.X))
                {
                    return 0; // Only one line at all levels
                }

                return barIndex; // One line at each level potentially shared across all bars
            }

            if(mode.HasFlag(WaterfallOver.X))
            {
                return segmentIndex;
            }

            return -1; // No waterfall chart, should not be used.
        }

        /// <summary>
        /// Moves currentLevel to the nearest interactive segment at or below it, and failing that
        /// above it; returns false and leaves currentLevel as it was when none is interactive.
        /// </summary>
        private static bool FindInteractiveSegmentNearLevel(IList<BarSegment> segments, ref int currentLevel)
        {
            int findLevel = currentLevel;
            // A level past the end is clamped to the last segment. Example: level 5 on 4 segments
            // starts the search at 3.
            if (findLevel >= segments.Count)
            {
                findLevel = segments.Count - 1;
            }

            bool foundSegment = false;
            // Downward first. Example: interactive pattern [yes, no, no, yes] from level 2 checks
            // 2, 1 and 0 and settles on 0.
            for (int i = findLevel; i >= 0 && !foundSegment; i--)
            {
                if (segments[i].Interactive)
                {
                    currentLevel = i;
                    foundSegment = true;
                }
            }

            // Upward search starts above the clamped start level, so levels already checked are
            // not checked again.
            for (int i = findLevel + 1; !foundSegment && i < segments.Count; i++)
            {
                if (segments[i].Interactive)
                {
                    currentLevel = i;
                    foundSegment = true;
                }
            }

            return foundSegment;
        }

        /// <summary>
        /// Adds total bars for the categories from previousBarIndex up to but not including
        /// barIndex. This happens only when the x or series mapper includes gap categories and some
        /// waterfall level exists.
        /// </summary>
        private void AddTotalBarsForRange(IWaterfallChart waterfallChart, Plot2dPanel panel, int previousBarIndex, int barIndex, BarChartLayout barChartLayout, Dictionary<int, WaterfallInfo> dictionary, ICategoricalRowMapper xRowMapper, ICategoricalRowMapper seriesMapper, ScaleAxis xAxis, bool isTransposed, bool isOneSegmentPerBar, float barMargin, ColorEffect markEffect, ColorEffect unmarkEffect)
        {
            CategoricalRowMapper xMapper = xRowMapper as CategoricalRowMapper;
            CategoricalRowMapper seriesCatMapper = seriesMapper as CategoricalRowMapper;

            bool xIncludesGaps = xMapper != null && xMapper.IncludesGaps;
            bool seriesIncludesGaps = seriesCatMapper != null && seriesCatMapper.IncludesGaps;

            // Without gap categories there is nowhere to place total bars, so nothing is added.
            if (!xIncludesGaps && !seriesIncludesGaps)
            {
                // No gaps are mapped on this axis.
                return;
            }

            // No levels means no rows were gathered yet; this also ends the first call, which
            // starts at -1.
            if (dictionary.Count == 0)
            {
                return;
            }

            // Each category in the range is checked in turn; AddTotalBars skips the ones that hold
            // real data.
            for (int i = previousBarIndex; i < barIndex; i++)
            {
                this.AddTotalBars(waterfallChart, panel, barChartLayout, dictionary, xMapper, seriesCatMapper, i, xAxis.Reversed, isTransposed, isOneSegmentPerBar, barMargin, markEffect, unmarkEffect);
            }
        }

        /// <summary>
        /// Adds total bars at one gap category. For each series level that has data, a bar is built
        /// from the level's running value down to zero; then the level is reset so the next steps
        /// start a new run.
        /// </summary>
        private void AddTotalBars(IWaterfallChart waterfallChart, Plot2dPanel panel, BarChartLayout barChartLayout, Dictionary<int, WaterfallInfo> dictionary, CategoricalRowMapper xRowMapper, CategoricalRowMapper seriesMapper, int barIndex, bool xReversed, bool isTransposed, bool isOneSegmentPerBar, float barMargin, ColorEffect markedEffect, ColorEffect unmarkedEffect)
        {
            bool includesXGaps = xRowMapper != null && xRowMapper.IncludesGaps;
            bool includesSeriesGaps = seriesMapper != null && seriesMapper.IncludesGaps;

            // Waterfalls over colour with a series mapper add only one total, for the last series.
            bool isAddingTotalSeries = waterfallChart.WaterfallOver.HasFlag(WaterfallOver.Color) && seriesMapper != null;

            DeviceMapper yDevice = panel.YDeviceMapper;

            // The category spans barIndex ± 0.5 in category units, mapped to device pixels.
            Range range = new Range(barIndex - 0.5, barIndex + 0.5);
            RangeF drawRange = panel.XDeviceMapper.MapToDevice(range);
            
            // Categories that map to a leaf hold data, not gaps, so they get no total bar.
            if (includesXGaps && xRowMapper.IsLeafNode(xRowMapper.MapCategoryToLeaf(barIndex)))
            {
                return;
            }

            // Since we may have multiple y-cursors, the last yCursor will contain the last series bar.
            int seriesCount = seriesMapper != null ? seriesMapper.CategoryCount : 1;
            // Starting at seriesCount - 1 gives a single pass when only the last series is
            // totalled.
            for (int i = isAddingTotalSeries ? seriesCount - 1 : 0; i < seriesCount; i++)
            {
                int seriesIndex = i;
                // When exactly one of x reversal and transposition is set, the drawing slot is
                // mirrored, while i keeps indexing the series and line key.
                if ((xReversed ^ isTransposed) && seriesMapper != null)
                {
                    seriesIndex = seriesCount - 1 - i;
                }

                // Series categories that are real leaves are skipped, leaving total bars only in
                // series gap slots.
                if (includesSeriesGaps && seriesMapper.IsLeafNode(seriesMapper.MapCategoryToLeaf(i)))
                {
                    continue;
                }

                int key = GetKeyForPreviousSegmentForWaterfallLines(waterfallChart.WaterfallOver, barIndex, i);

                WaterfallInfo info;
                // Levels that were reset and got no new rows since then stay empty and produce no
                // bar.
                if (key != -1 && dictionary.TryGetValue(key, out info) && !info.IsEmpty)
                {
                    // The builders are turned into sets before Reset replaces them, so the total
                    // bar keeps its rows.
                    IndexSet rows = info.Rows.Build();
                    IndexSet interactiveRows = info.InteractiveRows.Build();

                    // The total bar runs from the level's running end value to zero.
                    double originalY0 = info.Y1;
                    double y0 = info.Y1;
                    double y1 = 0;

                    float errorStart;
                    // Built in waterfall mode, so it takes a side-by-side slot unless bars are
                    // merged into one segment per bar.
                    RectangleF barRect = CreateBarRectangle(InternalStackMode.StackWaterfall, isTransposed, info.Reversed, drawRange, barMargin, yDevice, y0, y1, seriesIndex, seriesCount, isOneSegmentPerBar, out errorStart);

                    double value = originalY0;
                    // A total bar is interactive only if some row at its level was.
                    bool interactive = !interactiveRows.IsEmpty;
                    // Marked only if interactive and every interactive row at the level was
                    // marked.
                    bool marked = interactive && info.AllMarked;

                    // The first gathered row chooses the y feature whose formatter is used for the
                    // label.
                    CategoryKey categoryKey = CategoryKey.GetCategoryKeyForRowIndex(rows.First, barChart.YAxis.FeatureMap);
                    string label = GetFormattedLabelText(value, barChart.YAxis.DataType, categoryKey);

                    // Total bars all share the chart's total bar colour with the chart's
                    // transparency, not the row colours.
                    ColorInfo color = waterfallChart.TotalBarColor.MultiplyTransparency(waterfallChart.Transparancy);

                    // Row index -1 makes this a total bar. The running value is both its value and
                    // its display value, with an error start of 0 and no error lines.
                    BarSegment totalSegment = new BarSegment(barRect, info.Reversed, 0, float.NaN, float.NaN, -1, rows, interactiveRows, originalY0, y1, value, marked, marked ? markedEffect.ApplyEffect(color) : unmarkedEffect.ApplyEffect(color), label, interactive, barIndex, i, SegmentStretch.None);

                    // Clearing here starts the next run of steps for this level after the total.
                    info.Reset();

                    barChartLayout.Bars[barIndex].AddSegment(totalSegment);
                }
            }
        }

        /// <summary>
        /// Builds detail retrievers for a total bar from the chart's axis detail items: Y shows the
        /// segment label, Color shows data only when waterfalls go over X with a non-empty
        /// categorical colour axis, and other axes get gap-aware x details.
        /// </summary>
        private IEnumerable<DetailsRetriever> GetTotalBarDetailsRetrievers(DataRowCursorBuilder cursorBuilder, DataView2WithHierarchies view)
        {
            // Items that are not axis detail items become null in the Select and yield an empty
            // retriever list.
            return barChart.Details.Items.Select(i => i as AxisDetailItem).SelectMany(i =>
            {
                if (i != null)
                {
                    // The Y detail shows the total bar's formatted label, not a value read from
                    // data.
                    if (i.Name == "Y")
                    {
                    return new[]{ new DetailsRetriever((BarSegment seg) =>
                         {
                             if (i.Visible)
                             {
                                 string value = seg.Label;
                                    return new TextPlotDetail(Resources.BarChartMarkerDetailValue, value, 100);
                             }

                             return null;
                         })};
                    }
                    else if (i.Name == "Color")
                    {
                        // Colour details are dropped unless the mode is exactly X among Color and
                        // X and the colour axis is categorical and non-empty.
                        if (((barChart as IWaterfallChart).WaterfallOver & (WaterfallOver.Color | WaterfallOver.X)) != WaterfallOver.X ||
                            barChart.ColorAxis.AxisMode != AxisMode.Categorical || barChart.ColorAxis.PlotExpression.IsEmpty)
                        {
                            // No color details in that case as there is no bar rendered.
                            return new DetailsRetriever[] { };
                        }

                        // Otherwise the normal colour details of the row chosen by the cursor are
                        // used.
                        return i.GetDetailGenerators(cursorBuilder);
                    }
                    else
                    {
                        // The details for x axis needs special adaption if gaps are included.
                        CategoricalRowMapper xMapper = barChart.XAxis.RowMapper as CategoricalRowMapper;

                        bool xIncludesGaps = xMapper != null && xMapper.IncludesGaps;

                        // With gaps at the root level, the x detail shows the root level name,
                        // since the total bar sits outside any data category.
                        if (xIncludesGaps && xMapper.GapLevel == 0)
                        {
                            // Simulate for each gap mapping instead of the actual data view of the underlying data.
                            return new[] {new DetailsRetriever((BarSegment seg) =>
                            {
                                if(i.Visible)
                                {
                                    return new TextPlotDetail(Resources.DisplayName_X_BarChart, xMapper.RootLevelName, 100);
                                }

                                return null;
                            })};
                        }

                        // Deeper gap levels pass the gap level on, so details are read from that
                        // level of the hierarchy.
                        return i.GetDetailGenerators(cursorBuilder, view, xIncludesGaps ? xMapper.GapLevel : -1);
                    }
                }

                // Null items contribute nothing.
                return new DetailsRetriever[] { };
            });
        }

        /// <summary>
        /// Builds the shadow rectangles drawn behind bars from the shadow view, or leaves
        /// ShadowBars null when there is no shadow data. Categorical x axes merge shadow rows into
        /// one shadow per main category. Continuous x axes give each shadow row its own bar from
        /// zero.
        /// </summary>
        private void BuildShadows(Plot2dPanel panel, BarChartLayout barChartLayout)
        {
            // Cleared first, so a layout with no shadow data never keeps shadows from an earlier
            // build.
            barChartLayout.ShadowBars = null;

            DataView2 dataView = barChart.PlotDataModel.ShadowView;
            if (dataView == null || dataView.GetRowCount() == 0)
            {
                return;
            }

            IList<ShadowBarInformation> shadowBars = null;

            // A categorical row mapper selects the per-category path; without one the continuous
            // path is used.
            CategoryMapper xRowMapper = barChart.XAxis.Categorical.RowMapper;

            ScaleAxis yAxis = barChart.YAxis;
            float barMargin = BarMargin;

            // The shadow view has its own x columns, so a separate categorical mapper over them
            // decodes shadow categories.
            if (xRowMapper != null)
            {
                IDataColumn xColumn = dataView.ContainsColumn("X") ? dataView.GetColumn("X") : null;
                IDataColumn xCategoryColumn = dataView.ContainsColumn("X_Category") ? dataView.GetColumn("X_Category") : null;
                IDataColumn xLeafColumn = dataView.ContainsColumn("XLeafNodeIndex") ? dataView.GetColumn("XLeafNodeIndex") : null;
                // The X_Category and leaf index columns are read without a null check, unlike the
                // X column.
                var shadowXRowMapper = new CategoricalRowMapper(
                    xColumn != null ? xColumn.GetImplementationHierarchy() : null,
                    xCategoryColumn.GetImplementationColumn(),
                    xLeafColumn.GetImplementationColumn(),
                    PlotExpressionNestingMode.Nest,
                    InternalCategoryMode.ShowAll,
                    new IndexSet(dataView.GetRowCount(), true));

                // Maps main categories to device ranges, the ranges that shadows are clamped to.
                CategoricalRangeDeviceMapper xRangeDeviceMapper = new CategoricalRangeDeviceMapper(xRowMapper, panel.XDeviceMapper);
                // Keyed by main category index. Several shadow rows in one category widen a single
                // shadow.
                var shadowIterators = new Dictionary<int, ShadowBarInformation>();
                var bar = barChart as BarChart;
                // Only a concrete BarChart provides a shadow-to-main leaf mapping; otherwise
                // shadow leaves are used as main leaves directly.
                Dictionary<int, int> shadowLeafToMainLeaf = null;
                if (bar != null)
                {
                    shadowLeafToMainLeaf = bar.ShadowLeafToMainLeafMapping();
                }

                // Maps shadow y features to main y features, so each shadow is scaled with its
                // main feature's mapper.
                var shadowFeatureToMainFeature = BarChart.ShadowYFeatureToMainYFeature(barChart.PlotDataModel, barChart.YAxis);

                var cursorBuilder = new DataRowCursorBuilder(dataView);
                var shadowXCursor = shadowXRowMapper.CreateCategoryIndicesCursor(cursorBuilder);
                var yEndCursor = cursorBuilder.Create<double>(dataView.GetColumn("Y_0"));
                var yMaxCursor = cursorBuilder.Create<double>(dataView.GetColumn("Y_1"));
                ExpressionCursor<int> axisFeatureIndexCursor = null;
                IDataColumn axisFeatureIndexColumn;
                if (dataView.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(yAxis.Name), out axisFeatureIndexColumn))
                {
                    axisFeatureIndexCursor = cursorBuilder.Create<int>(axisFeatureIndexColumn);
                }

                ColumnOrigin unused;
                // Limited to rows that belong to this panel.
                cursorBuilder.Where(ColumnExpressionParsed.Create(panel.GetPanelWhereClause(dataView, out unused), dataView));
                // Rows without both y values are dropped by the cursor.
                cursorBuilder.WhereAllValid(yEndCursor, yMaxCursor);

                using (DataRowCursor2 cursor = cursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        // Rows outside any shadow category are skipped.
                        if (!shadowXCursor.IsCurrentValueValid)
                        {
                            continue;
                        }

                        int shadowXIndex = shadowXCursor.CurrentValue;
                        var yEnd = yEndCursor.CurrentValue;
                        var yMax = yMaxCursor.CurrentValue;

                        // Shadow category to shadow leaf, then through the leaf mapping to a main
                        // leaf, then to a main category.
                        int mainXLeaf = shadowXRowMapper.MapCategoryToLeaf(shadowXIndex);
                        if (shadowLeafToMainLeaf != null)
                        {
                            // The dictionary lookup expects every shadow leaf to have an entry in
                            // the mapping.
                            mainXLeaf = shadowLeafToMainLeaf[mainXLeaf];
                        }

                        // A leaf of -1 has no main counterpart, so the row is skipped.
                        var mainXIndex = mainXLeaf != -1 ? xRowMapper.MapLeafToCategory(mainXLeaf) : -1;
                        if (mainXIndex < 0)
                        {
                            // No relevant x value
                            continue;
                        }

                        // Categories with no device range, such as ones scrolled out, get no
                        // shadow.
                        var categoryRange = xRangeDeviceMapper.MapCategoryToDeviceRange(mainXIndex);
                        if (!categoryRange.IsValidRange)
                        {
                            continue; // No bar
                        }

                        if (double.IsNaN(yEnd) || double.IsNaN(yMax))
                        {
                            continue;
                        }

                        // The shadow covers both y values regardless of order.
                        double max = Math.Max(yEnd, yMax);
                        double min = Math.Min(yEnd, yMax);

                        // Example: a category with rows spanning 2..5 and then 1..3 ends with a
                        // shadow over 1..5.
                        if (shadowIterators.ContainsKey(mainXIndex))
                        {
                            max = Math.Max(max, shadowIterators[mainXIndex].Range.High);
                            min = Math.Min(min, shadowIterators[mainXIndex].Range.Low);
                        }

                        // The bar range uses the same margin as real bars, so the shadow margin is
                        // measured from the bar edges.
                        RangeF barXRange = GetBarXRange(categoryRange, barMargin);

                        // -1 selects the panel's shared mapper; a feature index without a main
                        // counterpart also stays -1.
                        int scaleFeatureIndex = -1;
                        if (axisFeatureIndexCursor != null)
                        {
                            int axisFeatureIndex = axisFeatureIndexCursor.CurrentValue;
                            if (shadowFeatureToMainFeature == null)
                            {
                                scaleFeatureIndex = axisFeatureIndex;
                            }
                            else if (shadowFeatureToMainFeature.ContainsKey(axisFeatureIndex))
                            {
                                scaleFeatureIndex = shadowFeatureToMainFeature[axisFeatureIndex];
                            }
                        }

                        // A per-feature mapper is used only when the panel has a mapper array.
                        var yDeviceMapper = scaleFeatureIndex >= 0 && panel.YDeviceMappers != null ? panel.YDeviceMappers[scaleFeatureIndex] : panel.YDeviceMapper;
                        if (yDeviceMapper != null)
                        {
                            RectangleF shadowBarRect = GetShadowRectangle(yDeviceMapper, categoryRange, barXRange, max, min);

                            // Without a y mapper the row is ignored and the category's merged
                            // range is not stored.
                            if (!shadowIterators.ContainsKey(mainXIndex))
                            {
                                shadowIterators.Add(mainXIndex, new ShadowBarInformation(shadowBarRect, new Range(min, max)));
                            }
                            else
                            {
                                shadowIterators[mainXIndex] = new ShadowBarInformation(shadowBarRect, new Range(min, max));
                            }
                        }
                    }
                }

                // The bars are a collection that always fills all categories and ranges with empty values that
                // we do not want to use. This is to eliminate useless complicated logic. E.g. "Did I add the empty bar already"
                shadowBars = new ChunkedList<ShadowBarInformation>(xRowMapper.CategoryCount);
                foreach (ShadowBarInformation shadowData in shadowIterators.Values)
                {
                    shadowBars.Add(shadowData);
                }
            }
            else
            {
                // Continuous x axes need the panel's y mapper; without it ShadowBars stays null.
                if (panel.YDeviceMapper != null)
                {
                    // Every shadow row becomes its own bar, with no merging by position.
                    shadowBars = new ChunkedList<ShadowBarInformation>();

                    var cursorBuilder = new DataRowCursorBuilder(dataView);
                    ColumnOrigin unused;
                    cursorBuilder.Where(ColumnExpressionParsed.Create(panel.GetPanelWhereClause(dataView, out unused), dataView));

                    IDataColumn xColumn = dataView.GetColumn("X");
                    IDataColumn yMaxColumn = dataView.GetColumn("Y_1");

                    var xHierarchy = ((ContinuousRowMapper)barChart.XAxis.RowMapper);
                    ExpressionCursorBuilder<double> xLowBuilder;
                    ExpressionCursorBuilder<double> xHighBuilder;
                    // A continuous row mapper is rebuilt over the shadow X column using the main
                    // axis transformer and ranges, so shadows line up with the main bars.
                    ContinuousRowMapper.Create(xColumn, xHierarchy.Transformer, xHierarchy.NumericRange, xHierarchy.RawNumericRange, null).TryCreateTransformedNumericRangeCursor(out xLowBuilder, out xHighBuilder);

                    var xLow = cursorBuilder.Create<double>(xLowBuilder);
                    var xHigh = cursorBuilder.Create<double>(xHighBuilder);
                    var yMaxCursor = cursorBuilder.CreateNumeric(yMaxColumn);
                    cursorBuilder.WhereAllValid(yMaxCursor, xLow, xHigh);

                    DeviceMapper yDeviceMapper = panel.YDeviceMapper;
                    using (DataRowCursor2 cursor = cursorBuilder.Build())
                    {
                        while (cursor.MoveNext())
                        {
                            double value = yMaxCursor.CurrentValue;
                            // The range runs from 0 to the row's Y_1 value, in whichever order
                            // keeps it positive.
                            Range range = Range.CreatePositive(0, value);

                            RangeF xDeviceRange = panel.XDeviceMapper.MapToDevice(new Range(xLow.CurrentValue, xHigh.CurrentValue));

                            RangeF barXRange = GetBarXRange(xDeviceRange, barMargin);
                            // The shadow spans from zero to Y_1, widened by the shadow margin
                            // within the row's x range.
                            RectangleF barRect = GetShadowRectangle(yDeviceMapper, xDeviceRange, barXRange, yMaxCursor.CurrentValue, 0);
                            shadowBars.Add(new ShadowBarInformation(barRect, range));
                        }
                    }
                }
            }

            barChartLayout.ShadowBars = shadowBars;
        }

        /// <summary>
        /// False only for continuous x axes whose first expression bins in a way that is not simple
        /// binning, or bins under an axis transform; all other axes count as equally wide.
        /// </summary>
        internal static bool AreBarsEquallyWide(ScaleAxis xAxis)
        {
            if (xAxis.AxisMode == AxisMode.Continuous)
            {
                var plotExpression = xAxis.PlotExpression;
                if (plotExpression.IsValid && plotExpression.AxisExpressions.Count > 0)
                {
                    if ((plotExpression.AxisExpressions[0].IsBinning && !plotExpression.AxisExpressions[0].IsSimpleBinning) ||
                        (plotExpression.AxisExpressions[0].IsBinning && xAxis.TransformType != AxisTransformType.None))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Draws labels inside stacked segments and adds the ones that fit to the panel's segment
        /// label list. Only marked segments get a label unless visibility is All. When all bars are
        /// equally wide, label boxes use the narrowest bar thickness so every bar gets the same
        /// label space.
        /// </summary>
        private void GenerateAndRenderSegmentLabels(RenderContext ctx, Plot2dPanel panel, BarChartLayout barChartLayout)
        {
            LabelVisibility labelVisibility = barChart.LabelVisibility;
            NumberFormatter percentFormatter = (NumberFormatter)Elteno.Dxp.Data.DataType.Real.CreateLocalizedFormatter();
            percentFormatter.Category = NumberFormatCategory.Percentage;
            percentFormatter.DecimalDigits = barChart.LabelPercentageDecimalDigits;
            LabelOrientation labelOrientation = barChart.LabelOrientation;
            LabelInformationType segmentLabelInformationType = barChart.SegmentLabelInformationType;
            InternalStackMode internalStackMode = this.StackModeInternal;
            bool isTransposed = barChart.YAxis.IsTransposed;

            // Finds the narrowest first segment that lies fully inside the panel across the
            // category axis; null when bars are not equally wide or the orientation pair does not
            // call for it.
            float? GetEquallySizedBarWidth()
            {
                if (!BarChartLayer.AreBarsEquallyWide(barChart.XAxis))
                {
                    return null;
                }

                var viewSpace = panel.OuterBounds;
                var segmentWidth = float.MaxValue;

                // Vertical labels on vertical bars are limited by bar width.
                if (labelOrientation == LabelOrientation.Vertical && !isTransposed)
                {
                    foreach (var bar in barChartLayout.Bars)
                    {
                        var barSegment = bar.AllSegments.FirstOrDefault();
                        if (barSegment != null && barSegment.Bounds.Width < segmentWidth 
                            && barSegment.Bounds.Left >= viewSpace.Left && barSegment.Bounds.Right <= viewSpace.Right)
                        {
                            segmentWidth = barSegment.Bounds.Width;
                        }
                    }
                    // Stays float.MaxValue when no bar lies fully inside the panel.
                    return segmentWidth;
                }

                // Horizontal labels on horizontal bars are limited by bar height.
                if (labelOrientation == LabelOrientation.Horizontal && isTransposed)
                {
                    foreach (var bar in barChartLayout.Bars)
                    {
                        var barSegment = bar.AllSegments.FirstOrDefault();
                        if (barSegment != null && barSegment.Bounds.Height < segmentWidth
                            && barSegment.Bounds.Top >= viewSpace.Top && barSegment.Bounds.Bottom <= viewSpace.Bottom)
                        {
                            segmentWidth = barSegment.Bounds.Height;
                        }
                    }

                    return segmentWidth;
                }

                // For other orientation pairs, each segment's own bounds are used as they are.
                return null;
            }

            IList<RenderedLabel> renderedLabels = GetRenderedSegmentLabels(panel);
            float? equallySizedBarWidth = GetEquallySizedBarWidth();

            using (ctx.UseFont(barChart.LabelFont))
            {
                using (ctx.UseNewStringFormat(true))
                {
                    ctx.StringFormat.Alignment = SfStringAlignment.Center;

                    // On the libgdiplus runtime clipping is turned off for these strings.
                    if (GraphicsFactory.IsRunningLibGdiPlus)
                    {
                        ctx.StringFormat.FormatFlags |= SfStringFormatFlags.NoClip;
                    }

                    foreach (Bar bar in barChartLayout.Bars)
                    {
                        // Total length of the bar, positive plus negative, used as the base for
                        // percentage labels. Example: heights 80 and -20 give 100.
                        var barHeight = Math.Abs(bar.PositiveHeight) + Math.Abs(bar.NegativeHeight);

                        foreach (BarSegment segment in bar.AllSegments)
                        {
                            var segmentLabelBounds = segment.Bounds;

                            // Only the size across the category axis is replaced; the position and
                            // the value-axis extent stay the segment's own.
                            if (equallySizedBarWidth.HasValue)
                            {
                                segmentLabelBounds = isTransposed
                                    ? new RectangleF(segment.Bounds.Location, new SizeF(segment.Bounds.Width, equallySizedBarWidth.Value))
                                    : new RectangleF(segment.Bounds.Location, new SizeF(equallySizedBarWidth.Value, segment.Bounds.Height));
                            }

                            // With visibility Marked only marked segments are labelled; visibility
                            // None never gets here.
                            if (labelVisibility == LabelVisibility.All || segment.IsMarked)
                            {
                                RenderedLabel label = GenerateAndRenderSegmentLabel(ctx, segment, segmentLabelBounds, barHeight, percentFormatter, labelOrientation, segmentLabelInformationType, internalStackMode, isTransposed, panel.Box);
                                if (label != null)
                                {
                                    renderedLabels.Add(label);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats and centres one segment label and draws it only when it fits inside the segment
        /// shrunk by 2 pixels on the value axis; returns the label's bounds, or null when it was
        /// not drawn.
        /// </summary>
        private static RenderedLabel GenerateAndRenderSegmentLabel(RenderContext ctx, BarSegment segment, RectangleF segmentLabelBounds, double totalBarValue, NumberFormatter percentFormatter, LabelOrientation labelOrientation, LabelInformationType labelInformationType, InternalStackMode stackMode, bool isTransposed, Box box)
        {
            ColorInfo darkText = box.Color;
            ColorInfo lightText = box.SecondaryColor;

            string label;
            // Percentage labels in 100 percent stacks show the share directly. Otherwise the value
            // is divided by the whole bar length, e.g. 20 / 100 gives 0.2.
            if (labelInformationType == LabelInformationType.Percentage)
            {
                label = stackMode == InternalStackMode.Stack100Percent
                    ? percentFormatter.Format(Math.Abs(segment.DisplayValue))
                    : percentFormatter.Format(Math.Abs(segment.Value) / totalBarValue);
            }
            else
            {
                label = segment.Label;
            }

            // The size is measured unrotated; for vertical labels width and height are swapped
            // below.
            SizeF textSize = ctx.MeasureString(label);

            PointF point;
            RectangleF textBounds;
            // The fit test uses the segment bounds shrunk by 2 pixels on each end along the value
            // axis.
            var drawBounds = new RectangleF(segmentLabelBounds.Location, segmentLabelBounds.Size);
            if (isTransposed){ drawBounds.Inflate(-2, 0); }
            else { drawBounds.Inflate(0, -2); }

            // Horizontal text is centred on the segment's midpoint.
            if (labelOrientation == LabelOrientation.Horizontal)
            {
                point = new PointF(segmentLabelBounds.Left + segmentLabelBounds.Width / 2 - textSize.Width / 2,
                                   segmentLabelBounds.Top + segmentLabelBounds.Height / 2 - textSize.Height / 2);

                textBounds = new RectangleF(point, textSize);
                if (isTransposed) { textBounds.Inflate(0, 2); }
            }
            else
            {
                // Vertical text is centred with its dimensions swapped, since it is drawn rotated.
                point = new PointF(segmentLabelBounds.Left + segmentLabelBounds.Width / 2 - textSize.Height / 2,
                                   segmentLabelBounds.Top + segmentLabelBounds.Height / 2 - textSize.Width / 2);

                textBounds = new RectangleF(point, new SizeF(textSize.Height, textSize.Width));
                if (!isTransposed) { textBounds.Inflate(2, 0); }
            }

            // Labels that do not fit are dropped, not clipped.
            if (drawBounds.Contains(textBounds))
            {
                // Picks between the box's primary and secondary colours, whichever reads better on
                // the segment colour.
                ColorInfo textColor = ColorInfo.GetBestReadabilityColor(segment.Color, darkText, lightText);
            
                if (labelOrientation == LabelOrientation.Horizontal)
                {
                    var drawPoint = new RectangleF(textBounds.Location, textBounds.Size);
                    
                    // The normal mode in Ui stays visually in the .35 pixel above the boundary point due to weird distortions between matrix offsets.
                    if (isTransposed)
                    {
                        // The padding added above is removed and the rectangle moved down a pixel
                        // before drawing, so the text sits centred.
                        drawPoint.Inflate(0, -2);
                        drawPoint.Offset(0, 1);
                    }
                    ctx.DrawString(textColor, label, drawPoint);
                }
                else
                {
                    // The normal mode in Ui stays visually in the .35 pixel right of the boundary point due to weird distortions between matrix offsets
                    var drawPoint = new RectangleF(textBounds.Location, textBounds.Size);
                    if (!isTransposed)
                    {
                        drawPoint.Inflate(-2, 0);
                        drawPoint.Offset(1, 0);
                    }

                    ctx.DrawVerticalString(textColor, label, drawPoint, true);
                }

                // The returned bounds include the padding, which is what the caller stores.
                return new RenderedLabel(textBounds, label);
            }

            return null;
        }

        /// <summary>
        /// Removes the margin fraction from both ends of a category range and rounds to whole
        /// pixels. The result is always at least one pixel wide and runs low to high even when the
        /// input is reversed.
        /// </summary>
        private static RangeF GetBarXRange(RangeF xRange, float barMargin)
        {
            // Reversed ranges are flipped first, so the margin arithmetic sees a positive width.
            if (xRange.Width < 0)
            {
                xRange = xRange.MakePositive();
            }

            // Example: range 10..60 with margin 0.1 gives low = round(10 + 5) = 15.
            float low = (float)Math.Round(xRange.Low + xRange.Width * barMargin);
            // Continuing the example, high = round(60 - 5) = 55; a one-pixel minimum keeps thin
            // categories visible.
            float high = Math.Max((float)Math.Round(xRange.High - xRange.Width * barMargin), low + 1); //// Avoid the bar being 0 width
            return new RangeF(low, high);
        }

        /// <summary>
        /// Builds the complete-bar label for the positive or negative side of a bar from that
        /// side's height. Returns null when the side has no segments or no area. The background
        /// follows the outermost segment.
        /// </summary>
        private RenderedLabel GenerateBarLabel(RenderContext ctx, Plot2dPanel panel, NumberFormatter percentFormatter, FeatureMap featureMap, Bar bar, bool positiveBar, DataType dataType)
        {
            RectangleF barRect = positiveBar ? bar.GetPositiveBounds() : bar.GetNegativeBounds();
            IList<BarSegment> segments = positiveBar ? bar.PositiveSegments : bar.NegativeSegments;
            // Sides without segments or with an empty union get no label.
            if (barRect.IsEmpty || segments.Count == 0)
            {
                return null;
            }

            // The stacked end value on that side, not the sum of the segment values.
            double value = positiveBar ? bar.PositiveHeight : bar.NegativeHeight;
            string label;
            // The percentage case formats the raw height with the percent formatter.
            if (barChart.HundredPercentBars)
            {
                // Special case as this only works with the (0, value) range.
                // For other cases the text might look wrong, showing 0 %, but
                // that is a limitation you will have to live with.
                label = percentFormatter.Format(value);
            }
            else
            {
                // The first segment's row chooses the y feature, so its formatter applies to the
                // whole bar.
                CategoryKey categoryKey = CategoryKey.GetCategoryKeyForRowIndex(segments[0].RowIndex, featureMap);

                label = GetFormattedLabelText(value, dataType, categoryKey);
            }

            // Positioning is done by the string overload, anchored on the union of the side's
            // segments.
            RenderedLabel renderedLabel = this.GenerateBarLabel(ctx, panel, label, barRect, positiveBar, segments[0]);

            BarSegment lastSegment = segments[segments.Count - 1];
            // The last segment on the side is the outermost one, next to where the label is
            // placed.
            SetLabelBackground(renderedLabel, lastSegment);

            return renderedLabel;
        }

        /// <summary>
        /// Places a label just beyond the bar's outer end in the chart's label orientation, centred
        /// across the bar. Some cases move it back inside or shrink it to fit the panel. Returns
        /// the label with its segment attached; nothing is drawn here.
        /// </summary>
        private RenderedLabel GenerateBarLabel(RenderContext ctx, Plot2dPanel panel, string label, RectangleF barRect, bool positiveBar, BarSegment segment)
        {
            InternalStackMode stackMode = StackModeInternal;
            bool areValuesReversedOnAxis = segment.IsYAxisReversed;

            SizeF size = ctx.MeasureString(label);

            // The local named stacked is true when the stack mode is None or segment labels are
            // off. Only then may a label that overflows the inner bounds be pulled back over the
            // bar end.
            bool stacked = stackMode == InternalStackMode.None || !barChart.LabelSegments;

            RectangleF newPosition;
            bool isTransposed = barChart.YAxis.IsTransposed;
            // Bars growing toward larger values on screen (positive, or negative on a reversed
            // axis) get their label after the end; the others before it.
            if ((positiveBar && !areValuesReversedOnAxis) || (!positiveBar && areValuesReversedOnAxis))
            {
                if (barChart.LabelOrientation == LabelOrientation.Horizontal)
                {
                    if (isTransposed)
                    {
                        // The gap from the bar end is a quarter of the text height.
                        newPosition = new RectangleF(barRect.Right + (size.Height * 0.25f), barRect.Top + (barRect.Height / 2) - (size.Height / 2), size.Width, size.Height);

                        // Uses the non-short-circuit & operator, so both sides are evaluated. The
                        // label moves left to end one gap plus a pixel inside the bar end.
                        if (newPosition.Right > panel.InnerBounds.Right & stacked)
                        {
                            newPosition.Offset(barRect.Right - newPosition.Right - 1 - (size.Height * 0.25f), 0);
                        }
                        else if (newPosition.Right > panel.OuterBounds.Right - 6)
                        {
                            // Otherwise, when labels may not move into the bar and there is room
                            // in the outer margin, the label is fitted between the bar end and the
                            // panel edge, at least 4 pixels wide.
                            if (barRect.Right < panel.OuterBounds.Right - 12 && !stacked)
                            {
                                newPosition = new RectangleF(barRect.Right + 6, newPosition.Y, Math.Max(4, panel.OuterBounds.Right - barRect.Right - 12), newPosition.Height);
                            }
                        }
                    }
                    else
                    {
                        // Example: a bar from x 100 to 120 with top 50 and a 30x10 label gives
                        // (95, 37.5, 30, 10), centred and a quarter height above the bar.
                        newPosition = new RectangleF(barRect.Left + (barRect.Width / 2) - (size.Width / 2), barRect.Top - (size.Height * 1.25f), size.Width, size.Height);
                    }
                }
                else
                {
                    if (isTransposed)
                    {
                        // Rotated labels swap width and height, so their size across the bar is
                        // the text height.
                        newPosition = new RectangleF(barRect.Right + (size.Height * 0.25f), barRect.Top + (barRect.Height / 2) - (size.Width / 2), size.Height, size.Width);
                    }
                    else
                    {
                        // Above the bar, rotated: the text length runs upward from a
                        // quarter-height gap.
                        newPosition = new RectangleF(barRect.Left + (barRect.Width / 2) - (size.Height / 2), barRect.Top - (size.Height * 0.25f) - size.Width, size.Height, size.Width);
                        // Moves the label down over the bar end when it would cross the inner top
                        // and moving back is allowed.
                        if (newPosition.Top < panel.InnerBounds.Top & stacked)
                        {
                            newPosition.Offset(0, barRect.Top - newPosition.Top + 1 + (size.Height * 0.25f));
                        }
                        else if (newPosition.Top < panel.OuterBounds.Top + 6)
                        {
                            if (barRect.Top > panel.OuterBounds.Top + 12 && !stacked)
                            {
                                newPosition = new RectangleF(newPosition.X, panel.OuterBounds.Top + 6, newPosition.Width, Math.Max(4, barRect.Top - panel.OuterBounds.Top - 12));
                            }
                        }
                    }
                }
            }
            else
            {
                if (barChart.LabelOrientation == LabelOrientation.Horizontal)
                {
                    if (isTransposed)
                    {
                        // Before the bar's left end, at a quarter-height gap, for bars that grow
                        // toward smaller values.
                        newPosition = new RectangleF(barRect.Left - size.Width - (size.Height * 0.25f), barRect.Top + (barRect.Height / 2) - (size.Height / 2), size.Width, size.Height);
                        if (panel.InnerBounds.Left > newPosition.Left & stacked)
                        {
                            newPosition.Offset(barRect.Left - newPosition.Left + (size.Height * 0.25f), 0);
                        }
                        else if (newPosition.Left < panel.OuterBounds.Left + 12)
                        {
                            if (barRect.Left > panel.OuterBounds.Left && !stacked)
                            {
                                newPosition = new RectangleF(panel.OuterBounds.Left + 6, newPosition.Y, Math.Max(4, barRect.Left - panel.OuterBounds.Left - 12), newPosition.Height);
                            }
                        }
                    }
                    else
                    {
                        // Horizontal labels below a downward bar start a quarter height below its
                        // bottom.
                        newPosition = new RectangleF(barRect.Left + (barRect.Width / 2) - (size.Width / 2), barRect.Bottom + (size.Height * 0.25f), size.Width, size.Height);
                    }
                }
                else
                {
                    if (isTransposed)
                    {
                        // Rotated labels left of a leftward bar are placed 1.25 text heights
                        // before its end.
                        newPosition = new RectangleF(barRect.Left - (size.Height * 1.25f), barRect.Top + (barRect.Height / 2) - (size.Width / 2), size.Height, size.Width);
                    }
                    else
                    {
                        // Rotated labels below a downward bar start a quarter height below its
                        // bottom.
                        newPosition = new RectangleF(barRect.Left + (barRect.Width / 2) - (size.Height / 2), barRect.Bottom + (size.Height * 0.25f), size.Height, size.Width);

                        // Moves the label up over the bar end when it would cross the inner bottom
                        // and moving back is allowed.
                        if (panel.InnerBounds.Bottom < newPosition.Bottom & stacked)
                        {
                            newPosition.Offset(0, barRect.Bottom - newPosition.Bottom - (size.Height * 0.25f));
                        }
                        else if (newPosition.Bottom > panel.OuterBounds.Bottom - ctx.FontHeight)
                        {
                            if (barRect.Bottom < panel.OuterBounds.Bottom && !stacked)
                            {
                                newPosition = new RectangleF(newPosition.X, barRect.Bottom + ctx.FontHeight / 2, newPosition.Width, Math.Max(4, panel.OuterBounds.Bottom - barRect.Bottom - 12));
                            }
                        }
                    }
                }
            }

            // The segment is attached so picking can give the label an id based on its row.
            return new RenderedBarLabel(newPosition, label, segment);
        }

        /// <summary>
        /// A rendered label that also remembers the segment it belongs to, so picking can build an
        /// id from the segment's row.
        /// </summary>
        private class RenderedBarLabel : RenderedLabel
        {
            public RenderedBarLabel(RectangleF bounds, string label, BarSegment segment) : base(bounds, label, label, null, null)
            {
                this.Segment = segment;
                // An empty id marks the label as not yet picked; OnPickPanel sets it on the first
                // hit.
                Id = string.Empty;
            }

            public BarSegment Segment { get; private set; }
        }

        /// <summary>
        /// Chooses how complete-bar labels are spread. Side-by-side and waterfall charts label
        /// segments largest first. 100 percent or sorted stacks and stacks whose bars all have the
        /// same heights use even spreading. Other stacks label the tallest bar sides first, up to
        /// the label limit, dropping overlaps.
        /// </summary>
        private void GenerateBarLabels(RenderContext ctx, Plot2dPanel panel, DataType dataType, BarChartLayout barChartLayout, FeatureMap yAxisFeatureMap)
        {
            bool labelMarkedOnly = barChart.LabelVisibility == LabelVisibility.Marked;
            // Nothing to do when labels are off, or when only marked labels are wanted and no bar
            // is marked.
            if (barChart.LabelVisibility == LabelVisibility.None || (labelMarkedOnly && !barChartLayout.HasMarkedBars))
            {
                return;
            }

            using (Timing.BeginBlock("BarChart.GenerateBarLabels"))
            {
                InternalStackMode stackMode = this.StackModeInternal;
            
                // These modes label individual segments, not stacks.
                if (stackMode == InternalStackMode.None || stackMode == InternalStackMode.StackWaterfall)
                {
                    this.GenerateSideBySideBarLabels(ctx, panel, barChartLayout, yAxisFeatureMap, dataType);
                    return;
                }

                NumberFormatter percentFormatter = (NumberFormatter)Elteno.Dxp.Data.DataType.Real.CreateLocalizedFormatter();
                percentFormatter.Category = NumberFormatCategory.Percentage;
                percentFormatter.DecimalDigits = barChart.LabelPercentageDecimalDigits;

                // Bars in 100 percent stacks all reach the same height, and sorted bars already
                // run in height order, so spacing labels evenly gives a readable result.
                if (stackMode == InternalStackMode.Stack100Percent || barChart.SortedBars)
                {
                    this.GenerateEvenlySpreadLabels(ctx, panel, barChartLayout, percentFormatter, yAxisFeatureMap, dataType);
                    return;
                }

                // The minimum and maximum of both sides are tracked to detect charts where all
                // heights are equal.
                double maxPositive = double.MinValue;
                double minPositive = double.MaxValue;
                double maxNegative = double.MaxValue;
                double minNegative = double.MinValue;

                List<BarIndexValuePair> sortedBars = new List<BarIndexValuePair>();

                // Each bar is added twice, once per side, so the loop below runs over twice the
                // bar count.
                for (int i = 0; i < barChartLayout.Bars.Count; i++)
                {
                    double positiveHeight = barChartLayout.Bars[i].PositiveHeight;
                    sortedBars.Add(new BarIndexValuePair(i, positiveHeight, true));

                    maxPositive = Math.Max(positiveHeight, maxPositive);
                    minPositive = Math.Min(positiveHeight, minPositive);
                }

                for (int i = 0; i < barChartLayout.Bars.Count; i++)
                {
                    double negativeHeight = barChartLayout.Bars[i].NegativeHeight;
                    sortedBars.Add(new BarIndexValuePair(i, negativeHeight, false));

                    minNegative = Math.Min(negativeHeight, minNegative);
                    maxNegative = Math.Max(negativeHeight, maxNegative);
                }

                double heightForPositive = maxPositive - minPositive;
                // Zero when all negative heights are equal, like heightForPositive for the
                // positive side.
                double heightForNegative = minNegative - maxNegative;

                int labelCounter = 0;
                // When every bar has the same positive and the same negative height, height order
                // means nothing, so labels are spread evenly.
                if (heightForPositive == 0 && heightForNegative == 0)
                {
                    this.GenerateEvenlySpreadLabels(ctx, panel, barChartLayout, percentFormatter, yAxisFeatureMap, dataType);
                    return;
                }

                // The comparer uses magnitudes for negative sides. After reversing, the tallest
                // side of any bar comes first.
                sortedBars.Sort(new BarIndexComparer());
                // Turns the ascending sort into descending order.
                sortedBars.Reverse();

                IList<RenderedLabel> renderedLabels = GetRenderedLabels(panel);

                int checkCount = this.barChart.MaxNumberOfLabels;
                // Stops at the label limit. The counter is the size of the shared label list,
                // which may already hold labels from earlier calls.
                for (int i = 0; i < barChartLayout.Bars.Count * 2 && labelCounter < checkCount; i++)
                {
                    int barIndex = sortedBars[i].Index;
                    Bar bar = barChartLayout.Bars[barIndex];

                    // Unmarked bars are skipped when only marked labels are wanted.
                    if (!bar.IsMarked && labelMarkedOnly)
                    {
                        continue;
                    }

                    RenderedLabel label = this.GenerateBarLabel(ctx, panel, percentFormatter, yAxisFeatureMap, bar, sortedBars[i].Positive, dataType);
                    if (label != null)
                    {
                        // Labels that stick out of the panel are dropped, and so are labels
                        // overlapping ones already placed.
                        if (panel.OuterBounds.Contains(label.Bounds))
                        {
                            // We may get labels that are not visible (outside the bars). Important to only draw visible labels,
                            // and preferably drawing many bars when they are missing.
                            AddRenderedLabel(renderedLabels, label, true);

                            // Read back from the list, since AddRenderedLabel may have refused the
                            // label.
                            labelCounter = renderedLabels.Count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Labels bars at even intervals up to the label limit, both sides of each chosen bar. The
        /// newer algorithm spreads labels over the bars that lie fully inside the panel and only
        /// counts a bar once a label was actually added. The older one steps through all bars by a
        /// fixed fractional stride.
        /// </summary>
        private void GenerateEvenlySpreadLabels(RenderContext ctx, Plot2dPanel panel, BarChartLayout barChartLayout, NumberFormatter percentFormatter, FeatureMap featureMap, DataType dataType)
        {
            bool labelMarkedOnly = barChart.LabelVisibility == LabelVisibility.Marked;
            // Returning when the limit is 0 or there are no bars also keeps the stride division
            // below from dividing by zero.
            if (barChartLayout.Bars.Count == 0
                || barChart.MaxNumberOfLabels == 0
                || barChart.LabelVisibility == LabelVisibility.None
                || (labelMarkedOnly && !barChartLayout.HasMarkedBars))
            {
                return;
            }

            //// Using a O(n) version of the step algorithm vs old algorithm which brings up to O(2n + max Labels) complexity.
            //// ImprovedEvenlySpacedLabelAlgorithm uses the core labeling logic from the step calculation.
            //// Since the old algorithm labeled based on number of bars and steps over as many bars as we have as max labels
            //// this led to O(2n + maxlabels) complexity, O(n) search through bars + max labels O(n) for drawing labels.
            //// The ImprovedEvenlySpacedLabelAlgorithm binds the complexity to atmost O(n) since thats the maximum labels possible.
            if (FeatureToggles.ImprovedEvenlySpacedLabelAlgorithm)
            {
                var panelBounds = panel.OuterBounds;
                // Candidates are bars whose first segment lies inside the panel across the
                // category axis; with none, first and last are -1 and -2, so the loop below does
                // not run.
                int nNumberOfLabelCandidates = FindLabelCandidates(barChartLayout, panel.IsTransposed, labelMarkedOnly, panelBounds, out var firstLabelCandidate, out var lastLabelCandidate);

                //// Initial labeling, which is less labels required than candidates.
                //// This will ensure we always atleast have the minimum required labels
                //// Prime the initial position, so we will mark the first candidate as well.
                double subtractLen = (double)Math.Min(nNumberOfLabelCandidates, barChart.MaxNumberOfLabels) / (double)nNumberOfLabelCandidates;
                // Starting at 1 - fraction makes the first candidate reach 1 at once, so it always
                // gets a label.
                double step = 1.0 - subtractLen;

                // Labels may reach up to 2 pixels past the panel and still count as inside.
                panelBounds.Inflate(2, 2);
                var labels = GetRenderedLabels(panel);
                int renderedLabelCount = 0;
                // Example: 10 candidates and a limit of 4 give steps of 0.4, so candidates 0, 3, 5
                // and 8 reach 1 and get labels when they fit.
                for (int i = firstLabelCandidate; i <= lastLabelCandidate; ++i)
                {
                    var value = barChartLayout.Bars[i];
                    if (!labelMarkedOnly || value.IsMarked)
                    {
                        // Only bars that may be labelled advance the accumulator, so skipped
                        // unmarked bars do not use up spacing.
                        step += subtractLen;
                        // A tolerant comparison, so sums such as 0.6 + 0.4 that fall just short of
                        // 1 still count.
                        if (FloatingPoint.GreaterOrEqual(step, 1))
                        {
                            bool added = false;
                            var positiveBarLabel = this.GenerateBarLabel(ctx, panel, percentFormatter, featureMap, value, true, dataType);
                            if (positiveBarLabel != null && panelBounds.Contains(positiveBarLabel.Bounds))
                            {
                                added = AddRenderedLabel(labels, positiveBarLabel, true);
                            }

                            // The negative side is tried even if the positive side failed.
                            var negativeBarLabel = this.GenerateBarLabel(ctx, panel, percentFormatter, featureMap, value, false, dataType);
                            if (negativeBarLabel != null && panelBounds.Contains(negativeBarLabel.Bounds))
                            {
                                //// We want either of them to have value and return true if we added a label. No reason to evaluate the rest of the expressions if the first is true.
                                added |= AddRenderedLabel(labels, negativeBarLabel, true);
                            }

                            //// We'll only decrease the step if we could generate and do show any of them.
                            if (added)
                            {
                                // The accumulator drops only after a success, so a bar whose
                                // labels all collide hands its turn to the next candidate.
                                step -= 1;
                                if (++renderedLabelCount >= this.barChart.MaxNumberOfLabels)
                                {
                                    //// We are done. Quit this iteration.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //// Which labels we show depend on the size of the window so take that into account.
                //// We use delta between labels and total number of bars to always positions labels since barsize
                //// might be less than originally estimated, might cause a label underflow.
                double deltaBetweenLabels = (double)barChartLayout.Bars.Count / (double)Math.Min(barChartLayout.Bars.Count, this.barChart.MaxNumberOfLabels);
                int i = 0;
                double position = 0;

                IList<RenderedLabel> labels = GetRenderedLabels(panel);

                // Example: 10 bars and a limit of 4 give a stride of 2.5, visiting bars 0, 3, 5
                // and 8 through the ceiling of 0, 2.5, 5 and 7.5.
                while (i < barChartLayout.Bars.Count)
                {
                    Bar bar = barChartLayout.Bars[i];
                    if (!labelMarkedOnly || bar.IsMarked)
                    {
                        RenderedLabel renderedLabel = this.GenerateBarLabel(ctx, panel, percentFormatter, featureMap, bar, true, dataType);
                        if (renderedLabel != null)
                        {
                            labels.Add(renderedLabel);
                        }

                        RenderedLabel renderedLabel2 = this.GenerateBarLabel(ctx, panel, percentFormatter, featureMap, bar, false, dataType);
                        if (renderedLabel2 != null)
                        {
                            labels.Add(renderedLabel2);
                        }
                    }

                    position += deltaBetweenLabels;
                    // Rounding up keeps the index moving forward, since the stride is never below
                    // 1.
                    i = (int)Math.Ceiling(position);
                }
            }
        }

        /// <summary>
        /// Counts the bars that may be labelled and whose first segment lies fully inside the panel
        /// bounds across the category axis, and reports the first and last such bar index. With no
        /// candidates first is -1 and last is -2, so a loop from first to last does not run.
        /// </summary>
        internal static int FindLabelCandidates(BarChartLayout barChartLayout, bool isTransposed, bool labelMarkedOnly, RectangleF panelOuterBounds, out int firstLabelCandidate, out int lastLabelCandidate)
        {
            //// Initial labeling, but recalculate until labels fail or all labels are done.
            firstLabelCandidate = -1;
            // -2 is one below the -1 start, so a loop from first to last runs zero times when
            // nothing is found.
            lastLabelCandidate = -2;
            int nNumberOfLabelCandidates = 0;
            for (int i = 0; i < barChartLayout.Bars.Count; ++i)
            {
                var bar = barChartLayout.Bars[i];
                if (!labelMarkedOnly || bar.IsMarked)
                {
                    var segment = (bar?.AllSegments)?.FirstOrDefault();
                    if (segment != null)
                    {
                        // Transposed bars are tested on their vertical extent and vertical ones on
                        // their horizontal extent, edges included.
                        if (isTransposed ?
                            (panelOuterBounds.Top <= segment.Bounds.Top && segment.Bounds.Bottom <= panelOuterBounds.Bottom) :
                            (panelOuterBounds.Left <= segment.Bounds.Left && panelOuterBounds.Right >= segment.Bounds.Right))
                        {
                            if (firstLabelCandidate == -1)
                            {
                                firstLabelCandidate = i;
                            }

                            lastLabelCandidate = i;
                            ++nNumberOfLabelCandidates;
                        }
                    }
                }
            }

            return nNumberOfLabelCandidates;
        }

        /// <summary>
        /// Labels each interactive segment with its own value, largest segments first. Labels
        /// overlapping earlier ones are dropped, and it stops when the shared label list reaches
        /// the limit.
        /// </summary>
        private void GenerateSideBySideBarLabels(RenderContext ctx, Plot2dPanel panel, BarChartLayout barChartLayout, FeatureMap featureMap, DataType dataType)
        {
            bool labelMarkedOnly = barChart.LabelVisibility == LabelVisibility.Marked;

            List<BarSegment> orderedSegments = new List<BarSegment>();
            foreach (BarSegment segment in barChartLayout.GetInteractiveSegments())
            {
                if (labelMarkedOnly && !segment.IsMarked)
                {
                    continue;
                }

                orderedSegments.Add(segment);
            }

            // Largest segments get their labels first and so win overlaps.
            orderedSegments.Sort(new BarSegment.SizeComparer());

            IList<RenderedLabel> renderedLabels = GetRenderedLabels(panel);

            int labelMax = barChart.MaxNumberOfLabels;

            foreach (BarSegment segment in orderedSegments)
            {
                string textValue;
                // Total bars reuse the label formatted when they were built.
                if (segment.IsTotalBar)
                {
                    // Special case for total bar label.
                    textValue = segment.Label;
                }
                else
                {
                    CategoryKey categoryKey = CategoryKey.GetCategoryKeyForRowIndex(segment.RowIndex, featureMap);

                    double value = segment.DisplayValue;

                    textValue = GetFormattedLabelText(value, dataType, categoryKey);
                }

                // Non-negative segments are labelled as positive bars, beyond their upper end.
                RenderedLabel renderedLabel = this.GenerateBarLabel(ctx, panel, textValue, segment.Bounds, !segment.IsNegative, segment);

                SetLabelBackground(renderedLabel, segment);

                // The result is not checked; the count test below reads the list size.
                AddRenderedLabel(renderedLabels, renderedLabel, true);

                // The list may already hold labels from earlier, so the limit covers all labels in
                // the panel.
                if (renderedLabels.Count >= labelMax)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Formats a label value with the y feature's scale formatter, or with the y column's own
        /// formatter when the feature has none. Values that cannot be converted to the data type
        /// are formatted as invalid.
        /// </summary>
        private string GetFormattedLabelText(double value, DataType dataType, CategoryKey categoryKey)
        {
            ScaleAxis yAxis = barChart.YAxis;

            // The category key chooses the formatter of the row's y feature.
            IDataFormatter dataFormatter = yAxis.GetScaleFormatterForFeature(categoryKey, dataType);
            if (dataFormatter == null)
            {
                dataFormatter = yAxis.Column.GetImplementationColumn().Properties.Formatter;
            }

            object formattedValue;
            // Conversion failure calls FormatInvalid with null.
            return DataType.TryConvertFromNumeric(value, out formattedValue, dataType) ? dataFormatter.Format(formattedValue) : dataFormatter.FormatInvalid(null);
        }

        /// <summary>
        /// Draws every stored complete-bar label with the label font and an ellipsis string format.
        /// The text colour and backdrop come from each label's background type.
        /// </summary>
        private void RenderLabels(RenderContext ctx, Plot2dPanel panel)
        {
            using (ctx.UseFont(barChart.LabelFont))
            using (SfStringFormat stringFormat = EltenoStringFormat.CreateEltenoEllipsedText())
            using (ctx.UseStringFormat(stringFormat))
            {
                foreach (RenderedLabel label in BarChartLayer.GetRenderedLabels(panel))
                {
                    ColorInfo textColor = GlobalColors.DefaultTextColor;

                    // Mixed labels get a filled backdrop in the panel background colour and are
                    // drawn in the box colour, so they read over both bar and background.
                    if (label.Background == RenderedLabel.LabelBackgroundType.Mixed)
                    {
                        textColor = panel.ViewContext.ContainerBox.Color;

                        ctx.FillRectangle(panel.ViewContext.ContainerBox.GetBackgroundColorInHierarchy(), label.Bounds);
                    }
                    else if (label.Background == RenderedLabel.LabelBackgroundType.Dark)
                    {
                        // Dark backgrounds get white text; light ones keep the default text
                        // colour.
                        textColor = ColorInfo.White;
                    }

                    // The chart's label orientation applies to all labels at draw time, whatever
                    // orientation they were placed with.
                    if (barChart.LabelOrientation == LabelOrientation.Horizontal)
                    {
                        ctx.DrawString(textColor, label.Label, label.Bounds, false);
                    }
                    else
                    {
                        ctx.DrawVerticalString(textColor, label.Label, label.Bounds, true, false);
                    }
                }
            }
        }
    }
}
