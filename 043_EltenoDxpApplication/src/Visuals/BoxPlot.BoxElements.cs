/*
 * Holds the box plot's axis sorting, property names and configuration, and the per-box geometry,
 * drawing, picking and marking. GetSortedXRowMapper builds the category mapping for the x axis
 * from the aggregated view and can also return a sort order taken from a measure column. Each
 * BoxElement holds the statistics, row counts and outliers for one box. Its constructor maps every
 * outlier to device coordinates, so drawing, highlighting and marking can use the stored positions
 * and hit bounds. The static computer at the end lists the measure names the box data needs, or
 * null when the Y expression cannot be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.Configuration.Jittering;
using Elteno.Dxp.Application.Visuals.Configuration.ShowDistribution;
using Elteno.Dxp.Application.Visuals.Configuration.ConfidenceInterval;
using Elteno.Dxp.Application.Visuals.Configuration.BoxWidth;
using Elteno.Dxp.Application.Visuals.Configuration.MarkerSize;
using Elteno.Dxp.Application.Visuals.Configuration.StatisticalMeasures;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using static Elteno.Dxp.Application.Visuals.TukeyKramerCircles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Visualization that shows the distribution of a measure, grouped in different categories
	/// </summary>
    public sealed partial class BoxPlot : TrellisVisualization, IColorAxis, IXyAxes, FittingModels.IFittingModelHost, ConditionalColoring.IColorRuleVisualization
	{
        /// <summary>
        /// Builds a categorical mapper over every row of the aggregated view from its "X",
        /// "X_Category" and "XLeafNodeIndex" columns, using the x axis nesting and category modes.
        /// When the view has a column named by tableArea.SortMeasure, RowMapperSorter orders the
        /// categories by that column, ascending or descending as tableArea.SortMode says, and
        /// applies rowFilteringCallback. Otherwise sortOrder is null, so callers must accept a null
        /// order.
        /// </summary>
        private CategoricalRowMapper GetSortedXRowMapper(Func<DataRowCursorBuilder, ExpressionCursorBuilder<bool>> rowFilteringCallback, out int[] sortOrder)
        {
            var view = BoxPlotAggregatedView;

            IDataColumn xView;
            // The Try results are ignored; the null checks in the mapper call below decide whether
            // each column is used, and a missing one is passed as null.
            view.TryGetColumn("X", out xView);

            IDataColumn xCategoryView;
            view.TryGetColumn("X_Category", out xCategoryView);

            IDataColumn xLeafNodeIndex;
            view.TryGetColumn("XLeafNodeIndex", out xLeafNodeIndex);

            var sortMode = XAxis.NestingMode;
            var axisMode = XAxis.DataCategoryMode;

            // The true argument covers all rows of the view, unlike the set built with false and
            // then filled index by index in Outlier.Rows.
            var rowMapperIndexSet = new IndexSet(view.GetRowCount(), true);

            var catMapper = new CategoricalRowMapper(
                xView != null ? DataColumn.GetImplementationHierarchy(xView) : null,
                xCategoryView != null ? DataColumn.GetImplementationColumn(xCategoryView) : null,
                xLeafNodeIndex != null ? DataColumn.GetImplementationColumn(xLeafNodeIndex) : null,
                sortMode, axisMode, rowMapperIndexSet);

            IDataColumn sortColumn;
            if (view.TryGetColumn(tableArea.SortMeasure, out sortColumn))
            {
                // The continuous mapper over the sort column supplies the values the sorter
                // compares for each category.
                var contMapper = ContinuousRowMapper.Create(sortColumn, Range.EmptyRange);

                sortOrder = Components.RowMapperSorter.SortRowMapper(
                    catMapper, contMapper, rowFilteringCallback,
                    tableArea.SortMode == BoxPlotSortMode.Ascending, view);
            }
            else
            {
                sortOrder = null;
            }

            return catMapper;
        }

        /// <summary>
        /// Class that defines the property names for <see cref="BoxPlot"/>.
        /// </summary>
		[ApiVersion("2.0")]
        public abstract new class PropertyNames : TrellisVisualization.PropertyNames
        {
            /// <summary>
            /// Prevents a default instance of the <see cref="PropertyNames"/> class from being created.
            /// </summary>
            protected PropertyNames()
            { /* Readonly class. */ }

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.BoxWidth"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName BoxWidth = CreatePropertyName("BoxWidth");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.MarkerSize"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.ReferencePoints"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName ReferencePoints = CreatePropertyName("ReferencePoints");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.Show95PercentConfidenceInterval"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Show95PercentConfidenceInterval = CreatePropertyName("Show95PercentConfidenceInterval");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.ShowDistribution"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName ShowDistribution = CreatePropertyName("ShowDistribution");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.UseRelativeScale"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName UseRelativeScale = CreatePropertyName("UseRelativeScale");

            /// <summary>
            /// PropertyName for property <see cref="BoxPlot.XJitter"/>.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName XJitter = CreatePropertyName("XJitter");

            /// <summary>
            /// Unlike the public names above, it carries no ApiVersion attribute and is marked for
            /// use only inside this assembly.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName BoxDataConfiguration = CreatePropertyName("BoxDataConfiguration");
        }

        /// <summary>
        /// Yields the inherited properties first, then the box plot's own ones in a fixed order:
        /// gridlines, zoom, transparency, jittering, distribution, confidence interval, box width,
        /// marker size and statistical measures.
        /// </summary>
        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (var c in base.GetConfigurableProperties())
                yield return c;
            yield return BoxPlotGridlinesConfiguration.Create(this);
			yield return XyPlotZoomConfiguration<BoxPlot>.Create(this);
			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return new BoxPlotJitteringConfig(this);
			yield return ShowDistributionConfiguration.Create(this);
			yield return ConfidenceIntervalConfiguration.Create(this);
			yield return BoxWidthConfiguration.Create(this);
			yield return new BoxPlotMarkerSizeConfig(this);
			yield return BoxPlotStatisticalMeasuresConfig.Create(this);
        }
        
        /// <summary>
        /// The box plot reports itself to fitting models as never transposed.
        /// </summary>
        bool FittingModels.IFittingModelHost.IsTransposed
        {
            get { return false; }
        }
        
        /// <summary>
        /// It also offers fitting models no line features and no shape axis; both members return
        /// null.
        /// </summary>
        IEnumerable<string> FittingModels.IFittingModelHost.LineFeatures
        {
            get { return null; }
        }
        
        ShapeAxis FittingModels.IFittingModelHost.ShapeAxis
        {
            get { return null; }
        }
		
		/// <summary>
		/// Color rules can be evaluated per trellis panel but not per column, cannot color text,
		/// and may use more than one color scale.
		/// </summary>
		bool ConditionalColoring.IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return false; }
		}
		
		bool ConditionalColoring.IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return true; }
		}
		
		bool ConditionalColoring.IColorRuleVisualization.SupportsSetColorOnText
		{
			get { return false; }
		}

        bool ConditionalColoring.IColorRuleVisualization.SupportsMultipleColorScales
        {
            get { return true; }
        }

        /// <summary>
        /// The only coloring handed to conditional coloring is the one owned by the color axis.
        /// </summary>
        IEnumerable<ConditionalColoring.Coloring> ConditionalColoring.IColorRuleVisualization.GetColoring()
		{
            yield return colorAxis.Coloring;
		}

        /// <summary>
        /// Picks the adapter by axis name: the axis named "X" gets BoxPlotScaleAdapter, and every
        /// other axis gets BoxPlotYAxisScaleAdapter. Both receive the same formatting callbacks.
        /// </summary>
        internal override Configuration.Axes.ScaleAdapters.BaseScaleAdapter<ScaleAxis> CreateScaleAdapter(ScaleAxis axis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode,
            IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer, IScalesComputer<CategoryKey> colorComputer)
        {
            if (axis.Name == "X")
                return new BoxPlotScaleAdapter(axis, handleFormattingAction, getFormattingNode);
            else
                return new BoxPlotYAxisScaleAdapter(axis, handleFormattingAction, getFormattingNode);
        }
        
        /// <summary>
        /// One outlier row of the scatter view. Its y value, marking state and row index are fixed
        /// at construction. Its device position is set later by MapToDevice. As a selection
        /// provider it exposes the data view as the markable table and only its own row.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class Outlier : IVisualizationTableSelectionProvider
        {
            private readonly double yValue;
            private readonly bool marked;
            private readonly int scatterViewRowIndex;
            private readonly DataView2WithHierarchies dataView;

            /// <summary>
            /// These stay at zero until MapToDevice runs; the BoxElement constructor calls it for
            /// each outlier it receives.
            /// </summary>
            private float deviceX;
            private float deviceY;
            private RectangleF hitBounds;

            public Outlier(double yValue, bool marked, int scatterViewRowIndex, DataView2WithHierarchies dataView)
            {
                this.yValue = yValue;
                this.marked = marked;
                this.scatterViewRowIndex = scatterViewRowIndex;
                this.dataView = dataView;
            }

            public RectangleF HitBounds
            {
                get { return hitBounds; }
            }

            public bool Marked
            {
                get { return marked; }
            }

            public double YValue
            {
                get { return yValue; }
            }

            public int ScatterViewRowIndex
            {
                get { return scatterViewRowIndex; }
            }

            public float DeviceX
            {
                get { return deviceX; }
            }

            public float DeviceY
            {
                get { return deviceY; }
            }

            public IMarkableTable MarkableTable
            {
                get
                {
                    return this.dataView;
                }
            }

            /// <summary>
            /// Builds a new set on each call, sized to the view's row count and holding only this
            /// outlier's row. For example, row 7 of a 100-row view gives a 100-slot set with only
            /// index 7 present.
            /// </summary>
            public IndexSet Rows
            {
                get
                {
                    IndexSet rows = new IndexSet(this.dataView.GetRowCount(), false);
                    rows.AddIndex(scatterViewRowIndex);
                    return rows;
                }
            }

            public void MapToDevice(float x, float y, float markerSize)
            {
                deviceX = x;
                deviceY = y;

                // The hit area is a square of side markerSize centered on the point. For example,
                // x = 50, y = 20 and size 8 give the rectangle (46, 16, 8, 8).
                hitBounds = new RectangleF(
                    x - (markerSize / 2),
                    y - (markerSize / 2),
                    markerSize,
                    markerSize);
            }

            /// <summary>
            /// Draws a square one pixel outside the marker. The corner is floored to whole pixels
            /// and the size rounded up with Rectangle.Ceiling. For example, deviceX 50.5 and size 8
            /// give left edge floor(46.5) - 1 = 45 and width 10.
            /// </summary>
            public void RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx, float markerSize)
            {
                float x = (float)Math.Floor(deviceX - (markerSize / 2)) - 1;
                float y = (float)Math.Floor(deviceY - (markerSize / 2)) - 1;
                RectangleF highlightBounds = Rectangle.Ceiling(new RectangleF(x, y, markerSize + 2, markerSize + 2));
                var style = viewContext.ContainerBox;
                // The 3-wide pen in the secondary color is drawn first, and the plain pen in the
                // main color over it, so the outline shows both colors.
                using (var secondaryPen = new SfPen(style.SecondaryColor.ToColor(), 3))
                using (var pen = new SfPen(style.Color.ToColor()))
                {
                    ctx.DrawRectangle(secondaryPen, highlightBounds);
                    ctx.DrawRectangle(pen, highlightBounds);
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal partial class BoxElement
        {
            /// <summary>
            /// Caps the confidence strip at 10 device units, and also serves as the divisor that
            /// ties the strip to one tenth of the box width.
            /// </summary>
            private const int MaximumConfidenceIntervallWidth = 10;
            
            /// <summary>
            /// Every field except color and comparisonCircle is set once in the constructor and
            /// never changes.
            /// </summary>
            private readonly PanelLayout boxPlotPanelLayout;
            private readonly int aggregatedViewRowIndex;
            private readonly int xCategoryIndex;
            private readonly int xHierarchyLeafIndex;
            private readonly BoxMeasures measures;
            private readonly bool marked;
            private readonly AxisExpressionParsed yExpression;
            private readonly DeviceMapper yDeviceMapper;
            private readonly RowCountInfo rowCountInfo;
            /// <summary>
            /// Outliers are grouped by the box area they belong to. Outliers flattens the groups,
            /// and GetMarkedSelection looks a group up by area.
            /// </summary>
            private readonly Dictionary<BoxAreaDefinition, IList<Outlier>> outliers;
            private readonly RangeF xDeviceRangeBox;
            private readonly Histogram histogram;
            private readonly string unpivotCategory;
            private readonly bool interactive;

            private ColorInfo color;
            private ComparisonCircle comparisonCircle;

            public BoxElement(
                PanelLayout boxPlotPanelLayout,
                BoxMeasures measures,
                RowCountInfo rowCountInfo,
                Dictionary<BoxAreaDefinition, IList<Outlier>> outliers,
                int aggregatedViewRowIndex,
                int xCategoryIndex,
                int xHeriarchyLeafIndex,
                ColorInfo color,
                DeviceMapper yDeviceMapper,
                RangeF xDeviceRangeBox,
                Histogram histogram,
                bool marked,
                bool interactive,
                AxisExpressionParsed yExpression,
                string unpivotCategory)
            {
                this.boxPlotPanelLayout = boxPlotPanelLayout;
                this.measures = measures;
                this.rowCountInfo = rowCountInfo;
                this.outliers = outliers;
                this.aggregatedViewRowIndex = aggregatedViewRowIndex;
                this.xCategoryIndex = xCategoryIndex;
                xHierarchyLeafIndex = xHeriarchyLeafIndex;
                this.color = color;
                this.yDeviceMapper = yDeviceMapper;
                this.marked = marked;
                this.interactive = interactive;
                this.yExpression = yExpression;
                this.unpivotCategory = unpivotCategory;
                this.xDeviceRangeBox = xDeviceRangeBox;
                this.histogram = histogram;

                // Every outlier is placed at the box's horizontal midpoint, with its vertical
                // position from yDeviceMapper, so its DeviceX, DeviceY and HitBounds are ready
                // before any drawing or marking. This changes the Outlier objects themselves, so
                // the latest element built with them sets their position.
                float xValue = this.xDeviceRangeBox.Midpoint;
                float markerSize = boxPlotPanelLayout.MarkerSize;
                foreach (var outlier in Outliers)
                {
                    float deviceX, deviceY;
                    this.boxPlotPanelLayout.MapMarkerToDevice(outlier, xValue, yDeviceMapper, out deviceX, out deviceY);
                    outlier.MapToDevice(deviceX, deviceY, markerSize);
                }
            }

            public string UnpivotCategory
            {
                get { return unpivotCategory; }
            }

            public AxisExpressionParsed YExpression
            {
                get { return yExpression; }
            }

            public DataView2 AggregatedView
            {
                get { return this.boxPlotPanelLayout.AggregatedView; }
            }

            public int AggregatedViewRowIndex
            {
                get { return aggregatedViewRowIndex; }
            }

            /// <summary>
            /// Gets a value indicating if this Box Element is interactive,
            /// i.e. can receive user input.
            /// </summary>
            public bool Interactive
            {
                get { return interactive; }
            }

            /// <summary>
            /// A box counts as empty when its Full area has no rows.
            /// </summary>
            public bool IsEmpty
            {
                get { return rowCountInfo.IsEmpty(BoxAreaDefinition.Full); }
            }

            /// <summary>
            /// Depends only on whether the plot's x axis has an expression, so it is the same for
            /// every element of a plot.
            /// </summary>
            public bool HasXCategories
            {
                get { return !boxPlotPanelLayout.Plot.XAxis.PlotExpression.IsEmpty; }
            }

            public int XCategoryIndex
            {
                get { return this.xCategoryIndex; }
            }

            public int XHierarchyLeafIndex
            {
                get { return this.xHierarchyLeafIndex; }
            }

            public ColorInfo Color
            {
                get { return this.color; }
                set { this.color = value; }
            }
            
            public ComparisonCircle ComparisonCircle
            {
                get { return this.comparisonCircle; }
                set { this.comparisonCircle = value; }
            }

            public bool Marked
            {
                get { return this.marked; }
            }

            public BoxMeasures Measures
            {
                get { return this.measures; }
            }

            public IEnumerable<Outlier> Outliers
            {
                // Yields the outliers of all areas in one sequence; the order follows the
                // dictionary's enumeration of the areas.
                get { return this.outliers.Values.SelectMany(collection => collection); }
            }

            public Dictionary<BoxAreaDefinition, IList<Outlier>> RawOutliers
            {
                get { return this.outliers; }
            }

            public Histogram Histogram
            {
                get { return this.histogram; }
            }

            public RowCountInfo RowCountInfo
            {
                get { return this.rowCountInfo; }
            }

            public DeviceMapper YDeviceMapper
            {
                get { return this.yDeviceMapper; }
            }

            public RangeF XDeviceRangeBox
            {
                get { return this.xDeviceRangeBox; }
            }

            /// <summary>
            /// The strip sits just right of the box: from the box's right edge to that edge plus
            /// ConfidenceIntervallWidth. Vertically it runs between the device positions of the
            /// "L95" and "U95" measures, which BoxDataConfigurationCompute requests only when the
            /// 95 percent interval is shown.
            /// </summary>
            private RectangleF ConfidenceInterval
            {
                get
                {
                    return CreateValidRectangle(
                        this.xDeviceRangeBox.High,
                        this.xDeviceRangeBox.High + this.ConfidenceIntervallWidth,
                        this.MapToDevice("L95"),
                        this.MapToDevice("U95"));
                }
            }

            /// <summary>
            /// Takes the smallest of the whisker width, a tenth of the box width, and 10. With a
            /// box 60 wide, the whisker width is 6.67 and a tenth is 6, giving 6. With a box 200
            /// wide, the whisker width is 22.2 and a tenth is 20, so the cap gives 10.
            /// </summary>
            private float ConfidenceIntervallWidth
            {
                get
                {
                    return Math.Min(
                        this.WhiskerWidth,
                        Math.Min(
                            this.xDeviceRangeBox.Width / MaximumConfidenceIntervallWidth,
                            MaximumConfidenceIntervallWidth));
                }
            }

            /// <summary>
            /// A ninth of the box width, raised to at least 3 but never wider than the box itself.
            /// A box 18 wide gives max(3, 2) = 3. A box 2 wide gives min(2, 3) = 2.
            /// </summary>
            private float WhiskerWidth
            {
                get
                {
                    return Math.Min(
                        this.xDeviceRangeBox.Width,
                        Math.Max(
                            3,
                            this.xDeviceRangeBox.Width / 9));
                }
            }

            /// <summary>
            /// Draws the two box halves and then both whiskers in this order, so where areas
            /// overlap the later ones paint over the earlier ones; showHistogram is passed to each.
            /// </summary>
            public void DrawBoxAndWhiskers(RenderContext renderContext, bool showHistogram)
            {
                this.DrawBoxArea(renderContext, showHistogram, BoxAreaDefinition.Q2);
                this.DrawBoxArea(renderContext, showHistogram, BoxAreaDefinition.Q3);
                this.DrawBoxArea(renderContext, showHistogram, BoxAreaDefinition.UpperWhisker);
                this.DrawBoxArea(renderContext, showHistogram, BoxAreaDefinition.LowerWhisker);
            }

            public void DrawConfidenceInterval(RenderContext ctx, ColorInfo color)
            {
                // The rectangle from ConfidenceInterval is filled with the given color after the
                // transparency adjustment.
                ctx.FillRectangle(this.GetColorAdjustedForTransparency(color), this.ConfidenceInterval);
            }

            public void DrawHistogram(RenderContext renderContext)
            {
                // The histogram always gets the unmarked effect applied to the element's color,
                // whether or not the box is marked.
                ColorInfo histogramColor = this.boxPlotPanelLayout.UnmarkedEffect.ApplyEffect(this.color);
                histogram.Draw(renderContext, histogramColor);
            }

            /// <summary>
            /// Draws only the outliers whose marking state equals drawMarkedOutliers, so drawing
            /// all of them takes one call with each value. Markers go at the device positions
            /// stored by MapToDevice.
            /// </summary>
            public void DrawOutValues(MarkerRenderer markerRenderer, bool drawMarkedOutliers)
            {
                foreach (Outlier outlier in this.Outliers.Where(outlier => outlier.Marked == drawMarkedOutliers))
                {
                    markerRenderer.AddMarker(outlier.DeviceX, outlier.DeviceY);
                }
            }

            /// <summary>
            /// Places the point at the box midpoint, at the device position of the measure named by
            /// the reference point's MethodName, and draws nothing when that position is NaN.
            /// </summary>
            public void DrawReferencePoint(RenderContext ctx, BoxPlotReferencePoint referencePoint, Box containerBox)
            {
                float xValue = this.XDeviceRangeBox.Midpoint;
                float yValue = this.MapToDevice(referencePoint.MethodName);
                if (float.IsNaN(yValue))
                {
                    return;
                }

                var backgroundColor = containerBox.GetBackgroundColorInHierarchy();

                ColorInfo? configuredColor = referencePoint.ColorInfo;
                // With no configured color, the box color is used when the point lies above or
                // below the box rectangle, and the background color when it lies within. A point
                // exactly on Top or Bottom meets neither test and gets the background color.
                ColorInfo referenceColor = configuredColor ?? 
                    (yValue > this.GetRectangle(BoxAreaDefinition.Box).Bottom || yValue < this.GetRectangle(BoxAreaDefinition.Box).Top
                        ? this.color
                        : backgroundColor);
                // A configured color equal to the box color is replaced by the background only
                // when the point lies strictly inside the box. For example, a point with y between
                // Top and Bottom in the box's own color is drawn in the background color instead.
                if (configuredColor.HasValue && referenceColor == this.color)
                {
                    RectangleF boxRectangle = this.GetRectangle(BoxAreaDefinition.Box);
                    if (yValue < boxRectangle.Bottom && yValue > boxRectangle.Top)
                    {
                        referenceColor = backgroundColor;
                    }
                }
                var markerSize = this.boxPlotPanelLayout.MarkerSize;
                var xRange = this.XDeviceRangeBox.Width;

                referencePoint.Render(ctx, xValue, yValue, markerSize, xRange, referenceColor, containerBox);
            }

            /// <summary>
            /// Draws an 8-unit vertical line at the box midpoint whose lower end sits
            /// tukeyKramerIndicatorMargin above the panel's outer bottom. When selected, it also
            /// draws a 4 by 4 square centered on that lower end, filled with the background color
            /// and outlined in the foreground color. Returns the midpoint x.
            /// </summary>
            public float DrawTukeyKramerIndicator(RenderContext ctx, float tukeyKramerIndicatorMargin, 
                bool selected, ColorInfo foregroundColor, ColorInfo backgroundColor)
            {
                float xValue = this.xDeviceRangeBox.Midpoint;
                float yValue = this.boxPlotPanelLayout.Panel.OuterBounds.Bottom - tukeyKramerIndicatorMargin;
                float yValue2 = yValue - 8;

                using (SfPen pen = new SfPen(foregroundColor.ToColor(), 1))
                {
                    ctx.DrawLine(pen, xValue, yValue, xValue, yValue2);
                }
                if (selected)
                {
                    ctx.FillRectangle(this.GetColorAdjustedForTransparency(backgroundColor),
                        new RectangleF(xValue - 2, yValue - 2, 4, 4));
                    ctx.DrawRectangle(this.GetColorAdjustedForTransparency(foregroundColor),
                        new RectangleF(xValue - 2, yValue - 2, 4, 4));
                }
                return xValue;
            }

            /// <summary>
            /// Starts from the marker built by GetBoxAreaPickMarker and adds rows for each visible
            /// detail item. The statistical measures item adds the area's upper and lower measure
            /// values, plus the inner quartile bounds for BoxAndWhiskers, and then the area's row
            /// count. Axis details other than the one named as Y add values read from this
            /// element's aggregated row. Any other item adds nothing.
            /// </summary>
            public BoxAreaPickMarker GeneratePickMarker(BoxPlot boxplot, Plot2dViewContext viewContext, BoxAreaDefinition boxAreaDefinition, bool baseSelectionsOnScatterPlotView, DataView2WithHierarchies scatterView)
            {
                BoxAreaPickMarker pickMarker = GetBoxAreaPickMarker(boxplot, boxAreaDefinition, scatterView, baseSelectionsOnScatterPlotView);

                foreach (DetailItem detail in boxPlotPanelLayout.Plot.GetDetails().Items)
                {
                    if(!detail.Visible)
                        continue;

                    AxisDetailItem axisDetail = detail as AxisDetailItem;
                    if (detail is BoxPlotStatisticalMeasuresDetailItem)
                    {
                        Formatting formatting = ((IFormattingHost)boxplot.Table).Formatting;
                        var xYStatsView = boxplot.PlotDataModel.GetAdditionalView(0);

                        // The rows are added from top to bottom: upper measure, then for
                        // BoxAndWhiskers the Q3 upper, Q3 lower and Q2 lower bounds, and last the
                        // lower measure.
                        AddDetail(pickMarker, boxAreaDefinition.UpperMeasure, formatting, xYStatsView);

                        if (boxAreaDefinition == BoxAreaDefinition.BoxAndWhiskers)
                        {
                            AddDetail(pickMarker, BoxAreaDefinition.Q3.UpperMeasure, formatting, xYStatsView);
                            AddDetail(pickMarker, BoxAreaDefinition.Q3.LowerMeasure, formatting, xYStatsView);
                            AddDetail(pickMarker, BoxAreaDefinition.Q2.LowerMeasure, formatting, xYStatsView);
                        }

                        AddDetail(pickMarker, boxAreaDefinition.LowerMeasure, formatting, xYStatsView);

                        // The count comes from rowCountInfo for the same area and is formatted as
                        // a localized integer.
                        var integerFormatter = (NumberFormatter)DataType.Integer.CreateLocalizedFormatter();
                        pickMarker.Details.Add(new TextPlotDetail(
                             Resources.DetailsToolTipBoxPlotCount,
                             integerFormatter.Format(this.rowCountInfo.GetRowCount(boxAreaDefinition)),
                             100));
                    }
                    else if (axisDetail != null && (detail.DisplayName != Resources.DisplayName_Y))
                    {
                        // The cursor is limited to this element's single aggregated row, so the
                        // details show the values for this box only.
                        DataRowCursorBuilder builder = new DataRowCursorBuilder(AggregatedView);
                        builder.WhereRow(aggregatedViewRowIndex);
                        DetailsCursor col = new DetailsCursor(axisDetail.GetDetailGenerators(builder, AggregatedView, -1)) { ViewContext = viewContext };

                        col.ForAll(builder, pickMarker.Details.Add);
                    }
                }
                return pickMarker;
            }

            /// <summary>
            /// Builds a 1 by 1 pick area at the given position for a scatter-view row. An
            /// interactive element gets a marker bound to that row. Otherwise the marker is empty
            /// but keeps the same view, bounds and tuple id. Either way, the detail rows come from
            /// that scatter row.
            /// </summary>
            public Marker GeneratePickMarkerForOutlier(Plot2dViewContext viewContext, int scatterViewRowIndex, PointF position)
            {
                BoxPlot boxPlot = this.boxPlotPanelLayout.Plot;
                DataView2WithHierarchies dv2wh = boxPlot.PlotDataModel.View;

                RectangleF bounds = new RectangleF(position, new SizeF(1.0F, 1.0F));
                string tupleId = boxPlot.PlotDataModel.GetTupleId(scatterViewRowIndex);
                Marker pickMarker = this.interactive ?
                    new Marker(dv2wh, scatterViewRowIndex, bounds, tupleId) :
                    Marker.CreateEmpty(dv2wh, bounds, tupleId);

                DataRowCursorBuilder builder = new DataRowCursorBuilder(dv2wh);
                builder.WhereRow(scatterViewRowIndex);
                DetailsCursor col = new DetailsCursor(boxPlot, builder) { ViewContext = viewContext };

                col.ForAll(builder, pickMarker.Details.Add);
                return pickMarker;
            }

            /// <summary>
            /// Checks each non-composite area and skips those with no rows, those whose rectangle
            /// misses the marking's bounding box, and, for non-rectangle marking, those that do not
            /// meet the marking outline. The bounding box test comes first, so the outline test
            /// runs only for areas that already pass it.
            /// </summary>
            public MarkContext GetMarkedSelection(Plot2dMarkInfo markInfo, DataView2WithHierarchies scatterView)
            {
                MarkContext rowsToMark = new MarkContext(
                    true, scatterView, this);
                foreach (BoxAreaDefinition boxAreaDefinition in BoxAreaDefinition.NonCompositeAreas)
                {
                    if (rowCountInfo.IsEmpty(boxAreaDefinition))
                    {
                        continue;
                    }

                    RectangleF rectangle = GetRectangle(boxAreaDefinition);
                    if (!rectangle.IntersectsWith(markInfo.BoundingBox))
                    {
                        continue;
                    }

                    if (!markInfo.IsRectangleMarking && !PolygonCalculations.Intersects(rectangle, markInfo.Bounds))
                    {
                        continue;
                    }

                    // Areas that hold markers are marked outlier by outlier, with the same two hit
                    // tests applied to each outlier's HitBounds. Every other area is marked as a
                    // whole.
                    if (boxAreaDefinition.ContainsMarkers)
                    {
                        // The lookup requires the dictionary to hold a list for each non-empty
                        // area that contains markers; a missing key makes the indexer throw.
                        foreach (Outlier outlier in outliers[boxAreaDefinition])
                        {
                            if (!outlier.HitBounds.IntersectsWith(markInfo.BoundingBox))
                            {
                                continue;
                            }
                            if (!markInfo.IsRectangleMarking && !PolygonCalculations.Intersects(outlier.HitBounds, markInfo.Bounds))
                            {
                                continue;
                            }
                            rowsToMark.AddOutlierToMarking(outlier);
                        }
                    }
                    else
                    {
                        rowsToMark.AddAreaToMarking(boxAreaDefinition);
                    }
                }
                return rowsToMark;
            }
        }

        /// <summary>
        /// Returns null when the Y axis has no expression, when its type check fails, or when any Y
        /// expression has a data type the axis configuration does not support. Otherwise it returns
        /// the fixed statistics names, then "L95" and "U95" when the confidence interval is shown,
        /// then the method names of reference points that are both available and visible, and last
        /// the table's measures.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutableList<string>> BoxDataConfigurationCompute = (DocumentNode node) =>
        {
            BoxPlot plot = (BoxPlot)node;
            if (plot.YAxis.PlotExpression.IsEmpty)
            {
                return null;
            }

            plot.Context.GetService<CxxSession>();
            if (!plot.YAxis.PlotExpressionTypeChecked.IsValid)
            {
                return null;
            }
            foreach (AxisExpressionTypeChecked exAux2 in plot.YAxis.PlotExpressionTypeChecked.Expression.AxisExpressions)
            {
                if (!plot.YAxis.Configuration.IsSupportedDataType(exAux2.DataType))
                {
                    return null;
                }
            }

            Set<string> list = new Set<string>();
            list.AddRange(new string[]
            {
                    "LAV",
                    "LIF",
                    "LOF",
                    "Max",
                    "Median",
                    "Min",
                    "Q1",
                    "Q3",
                    "UAV",
                    "UIF",
                    "UOF",
                    "Avg",
                    "Count",
                    "StdDev",
                    "Outliers",
            });

            if (plot.Show95PercentConfidenceInterval)
            {
                list.AddRange(new string[] { "L95", "U95" });
            }

            // Hidden or unavailable reference points add no name, so their measure is not
            // requested and DrawReferencePoint can get NaN for them and skip them.
            foreach (BoxPlotReferencePoint referencePoint in plot.referencePoints)
            {
                if (referencePoint.Available && referencePoint.Visible)
                {
                    list.Add(referencePoint.MethodName);
                }
            }
            list.AddRange(plot.Table.Measures);

            return new ImmutableList<string>(list);
        };

        /// <summary>
        /// Pairs the computer above with BoxDataConfigurationTrigger, stored as a stateless
        /// dependency declarer.
        /// </summary>
        private static readonly StatelessDependencyDeclarer BoxDataConfigurationTriggerDeclarer = BoxDataConfigurationTrigger;
	}
}
