/*
 * Implements the bar chart as a document node. The constructor, or the serialization constructor,
 * creates its undoable settings and its X, Y and Color axes, details, fitting models and
 * error-bars legend item, then calls InitRuntimeProperties. Changes to axes, stacking, shadow bars
 * or segment sorting invalidate the plot data. ConfigurePlotData and ConfigurePlotDataSorting then
 * set the view, stacking, shadow view and segment order. Layout, rendering, picking, marking and
 * tooltip details all go through a new BarChartLayer built for each call. Y-axis ranges come from
 * the continuous scale table and may be widened by error bars, shadow bars and fitting models.
 * Shadow rows are matched to main rows by ShadowLeafToMainLeafMapping and
 * ShadowYFeatureToMainYFeature. StackMode is the only stored stacking state: HundredPercentBars is
 * derived from it, and setting it also updates the Y scale model in one transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.BarLayout;
using Elteno.Dxp.Application.Visuals.Configuration.BarOrientation;
using Elteno.Dxp.Application.Visuals.Configuration.BarWidth;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.ShadowIndication;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.ValueRenderers;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A bar chart visualization for comparison and trends.
    /// </summary>
    [Serializable]
    [PersistenceVersion(21, 0)]
    [PersistenceCompatibilityFieldAdded(21, 0, "ReverseSegmentOrder", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(21, 0, "SortSegementsBySize", typeof(bool))]
    [ApiVersion("2.0")]
    [ToolContext]
    public sealed class BarChart : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IScaleAxisHost, IBarChart, IColorAxis, IXyPlot, IXyAxes, ITransposable
    {
        /// <summary>
        /// Defines the names of the publicly mutable properties of <see cref="BarChart"/>,
        /// that are unique to it and not defined in base classes.
        /// </summary>
        [ApiVersion("2.0")]
        // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
        public abstract new class PropertyNames : TrellisVisualization.PropertyNames
        {

            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Defines the number of decimal digits to be displayed in Label which are a percentage.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelPercentageDecimalDigits = DocumentNode.PropertyNames.CreatePropertyName("LabelPercentageDecimalDigits");

            /// <summary>
            /// Defines the width the bars will occupy in the visualization.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName BarWidth = DocumentNode.PropertyNames.CreatePropertyName("BarWidth");

            /// <summary>
            /// Defines whether the bars should be ordered by size.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName SortedBars = DocumentNode.PropertyNames.CreatePropertyName("SortedBars");

            /// <summary>
            /// Defines whether hundred percent bars should be used.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName HundredPercentBars = DocumentNode.PropertyNames.CreatePropertyName("HundredPercentBars");

            /// <summary>
            /// Defines whether the shadow bars, when available, should be shown.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName ShowShadowBars = DocumentNode.PropertyNames.CreatePropertyName("ShowShadowBars");

            /// <summary>
            /// Defines the maximum number of labels to be displayed in the visualization.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName MaxNumberOfLabels = DocumentNode.PropertyNames.CreatePropertyName("MaxNumberOfLabels");

            /// <summary>
            /// Defines the visibility of the labels.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelVisibility = DocumentNode.PropertyNames.CreatePropertyName("LabelVisibility");

            /// <summary>
            /// Defines the font of the labels.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);

            /// <summary>
            /// Defines the orientation of the labels.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelOrientation = DocumentNode.PropertyNames.CreatePropertyName("LabelOrientation");

            /// <summary>
            /// Defines the point where the labels should be placed. If true the label will be
            /// placed on the end of the whole bar used when stacking, otherwise the label is placed
            /// by each segment.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelCompleteBar = DocumentNode.PropertyNames.CreatePropertyName("LabelCompleteBar");

            /// <summary>
            /// The segment(s) on which the labels should be shown.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelSegments = DocumentNode.PropertyNames.CreatePropertyName("LabelSegments");

            /// <summary>
            /// Defines information the segment label should show.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName SegmentLabelInformationType = DocumentNode.PropertyNames.CreatePropertyName("SegmentLabelInformationType");

            /// <summary>
            /// Defines how the bars of the BarChart should be stacked.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName StackMode = DocumentNode.PropertyNames.CreatePropertyName("StackMode");

            /// <summary>
            /// Defines the orientation of the bar chart (horizontal or vertical).
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName Orientation = DocumentNode.PropertyNames.CreatePropertyName("Orientation");

            /// <summary>
            /// Defines whether this visualization should compensate for missing time series values.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName CompensateForMissingTimeSeriesValues = DocumentNode.PropertyNames.CreatePropertyName("CompensateForMissingTimeSeriesValues");

            /// <summary>
            /// The string passed here matches the field name in the class-level
            /// PersistenceCompatibilityFieldAdded attribute for version 21, so keep the two in step
            /// if either changes.
            /// </summary>
            internal static readonly PropertyName SortSegmentsBySize = DocumentNode.PropertyNames.CreatePropertyName("SortSegementsBySize");

            /// <summary>
            /// Like SortSegmentsBySize, this name is registered by the class-level version 21
            /// compatibility attribute and is read back only for documents persisted at version 21
            /// or later.
            /// </summary>
            internal static readonly PropertyName ReverseSegmentOrder = DocumentNode.PropertyNames.CreatePropertyName("ReverseSegmentOrder");
        }


        /// <summary>
        /// Names of the read-only child nodes. The constructor uses them with
        /// CreateReadOnlyProperty and the serialization constructor uses them with
        /// DeserializeReadOnlyProperty, so renaming one changes how stored documents are read.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// GetObjectData writes the X axis with the literal key "X" rather than through this
            /// name, so the two strings must stay equal for a saved chart to load again.
            /// </summary>
            public static readonly PropertyName X = DocumentNode.PropertyNames.CreatePropertyName("X");
            public static readonly PropertyName Y = DocumentNode.PropertyNames.CreatePropertyName("Y");
            public static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("Color");
            public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
            /// <summary>
            /// Backs the ReferenceLines node, which is still created, serialized and deserialized
            /// even though its public accessor points callers to FittingModels.
            /// </summary>
            public static readonly PropertyName ReferenceLines = DocumentNode.PropertyNames.CreatePropertyName("ReferenceLines");
            public static readonly PropertyName FittingModels = DocumentNode.PropertyNames.CreatePropertyName("FittingModels");
            /// <summary>
            /// The legend item stored under this name wraps yAxis.ErrorBars, so it is deserialized
            /// after the Y axis in the serialization constructor.
            /// </summary>
            public static readonly PropertyName ErrorBarsLegendItem = DocumentNode.PropertyNames.CreatePropertyName("ErrorBarsLegendItem");
        }


        private static readonly ILog Logger = LogManager.GetLogger(typeof(BarChart));

        #region State
        /// <summary>
        /// Vertical by default, and documents older than persisted version 8.0 get Vertical as
        /// well; IsTransposed is true for any other value.
        /// </summary>
        private readonly UndoableProperty<BarChartOrientation> orientation;
        /// <summary>
        /// Percentage of the available slot a bar fills; it defaults to 80, and the BarWidth setter
        /// checks it against 0 and 100 before storing.
        /// </summary>
        private readonly UndoableProperty<float> barWidth;
        private readonly UndoableProperty<bool> sortedBars;
        /// <summary>
        /// Defaults to 100; the public setter checks it against 0 and 200, and the public
        /// documentation treats 0 as no limit.
        /// </summary>
        private readonly UndoableProperty<int> maxNumberOfLabels;
        private readonly UndoableProperty<LabelVisibility> labelVisibility;
        private readonly UndoableProperty<LabelOrientation> labelOrientation;
        /// <summary>
        /// Defaults to one decimal digit; the setter checks the value against 0 and 6.
        /// </summary>
        private readonly UndoableProperty<int> labelPercentageDecimalDigits;
        private readonly UndoableProperty<bool> showShadowBars;
        /// <summary>
        /// The single stored stacking state: HundredPercentBars reads and writes it, and documents
        /// older than version 6.0 derive it from a stored boolean.
        /// </summary>
        private readonly UndoableProperty<StackMode> stackMode;
        /// <summary>
        /// Read only by ConfigurePlotDataSorting, which orders segments by Y value when this is
        /// true and the color axis is categorical and non-empty.
        /// </summary>
        private readonly UndoableProperty<bool> sortSegmentsBySize;
        /// <summary>
        /// Defaults to true. In ConfigurePlotDataSorting it flips the Y and Color sort direction
        /// when sorting by size. When not sorting by size, a true value means no sorting is added
        /// at all.
        /// </summary>
        private readonly UndoableProperty<bool> reverseSegmentOrder;

        /// <summary>
        /// Read-only child node created once in the constructor as a categorical splitting axis
        /// along the bottom edge; AutoConfigureCore reverses it for horizontal charts.
        /// </summary>
        private readonly ScaleAxis xAxis;
        /// <summary>
        /// Read-only continuous axis on the left edge that supports multiple scalings and error
        /// bars with a fixed color; all range, stacking and scale-model logic in this class targets
        /// it.
        /// </summary>
        private readonly ScaleAxis yAxis;
        /// <summary>
        /// Supplies the segment split. Stacking tests, segment sorting, coloring rules and the
        /// legend all read its plot expression and row mapper.
        /// </summary>
        private readonly ColorAxis colorAxis;
        /// <summary>
        /// Holds the BarChartDetails node; the constructor adds one AxisDetailItem for each of the
        /// three axes to its items.
        /// </summary>
        private BarChartDetails details;

        /// <summary>
        /// Defaults to true, so labels go at the end of the whole stacked bar unless changed.
        /// </summary>
        private readonly UndoableProperty<bool> labelCompleteBar;
        private readonly UndoableProperty<bool> labelSegments;
        private readonly UndoableProperty<LabelInformationType> segmentLabelInformationType;

        /// <summary>
        /// Created and persisted alongside the fitting models; the public accessor is hidden from
        /// editors and marked obsolete in favor of FittingModels.
        /// </summary>
        private readonly ReferenceLines referenceLines;

        /// <summary>
        /// Fitting models add their own plot data settings, data triggers, active-range widening
        /// and a legend item to the chart.
        /// </summary>
        private readonly FittingModelCollection fittingModels;
        /// <summary>
        /// Shares yAxis.ErrorBars; after creation the error bars hold a reference back to this
        /// item, so the two always point at each other.
        /// </summary>
        private readonly LegendErrorBarsItem errorBarsLegendItem;
        #endregion

        /// <summary>
        /// Builds a new chart with default settings. The serialization constructor creates or
        /// restores the same fields, and both end in InitRuntimeProperties.
        /// </summary>
        private BarChart()
        {
            // Undoable properties come first with their defaults: vertical orientation, 80 percent
            // bar width, labels hidden, segment labels showing values and normal stacking.
            CreateProperty(PropertyNames.Orientation, out orientation, BarChartOrientation.Vertical);
            CreateProperty(PropertyNames.BarWidth, out barWidth, 80f);
            CreateProperty(PropertyNames.SortedBars, out sortedBars, false);

            CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);

            CreateProperty(PropertyNames.ShowShadowBars, out showShadowBars, false);
            CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Visuals.LabelVisibility.None);
            CreateProperty(PropertyNames.LabelOrientation, out labelOrientation, Visuals.LabelOrientation.Horizontal);
            CreateProperty(PropertyNames.LabelPercentageDecimalDigits, out labelPercentageDecimalDigits, 1);
            CreateProperty(PropertyNames.LabelCompleteBar, out labelCompleteBar, true);
            CreateProperty(PropertyNames.LabelSegments, out labelSegments, true);
            CreateProperty(PropertyNames.SegmentLabelInformationType, out segmentLabelInformationType, LabelInformationType.Value);
            CreateProperty(PropertyNames.StackMode, out stackMode, Visuals.StackMode.Stack);
            CreateProperty(PropertyNames.SortSegmentsBySize, out sortSegmentsBySize, false);
            // With SortSegmentsBySize false and this true, ConfigurePlotDataSorting adds no sort
            // order for a new chart.
            CreateProperty(PropertyNames.ReverseSegmentOrder, out reverseSegmentOrder, true);

            // The X axis is a categorical splitting axis; the boolean passed to SplittingAxis is
            // forwarded unchanged.
            CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis("X", AxisConfiguration.SplittingAxis(AxisMode.Categorical, true), Visuals.Components.Alignment.Bottom), out xAxis);
            // The Y axis supports multiple scalings. Its error bars are configured with
            // CreateWithFixedColor, and yAxis.ErrorBars is read by the legend item created below.
            CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis("Y", AxisConfiguration.NumericAndTimeSpanMultipleAxis(false, true, false, supportsMultipleScalings: true), Visuals.Components.Alignment.Left, Elteno.Dxp.Application.Visuals.Components.ErrorBarConfiguration.CreateWithFixedColor), out yAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out colorAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new BarChartDetails(), out details);

            CreateReadOnlyProperty(PrivatePropertyNames.ReferenceLines, new ReferenceLines(), out referenceLines);
            CreateReadOnlyProperty(PrivatePropertyNames.FittingModels, new FittingModelCollection(), out fittingModels);
            // Must run after the Y axis exists because the legend item wraps yAxis.ErrorBars; the
            // next line then sets the reverse link.
            CreateReadOnlyProperty(PrivatePropertyNames.ErrorBarsLegendItem, new LegendErrorBarsItem(true, null, yAxis.ErrorBars), out errorBarsLegendItem);
            yAxis.ErrorBars.LegendItemReference = errorBarsLegendItem;


            // Bars sit between category ticks rather than on them, and the X axis starts without
            // gridlines.
            xAxis.Scale.TicksOnMidpoint = false;
            xAxis.Scale.ShowGridlines = false;

            // Each axis gets a detail item so the details node can describe its current
            // expression.
            details.Items.AddNamedItem(new AxisDetailItem(xAxis));
            details.Items.AddNamedItem(new AxisDetailItem(yAxis));
            details.Items.AddNamedItem(new AxisDetailItem(colorAxis));

            // Legend items and event relays come last because they read the child nodes created
            // above.
            InitLegendItems();
            InitRuntimeProperties();
        }

        /// <summary>
        /// Sets up relays that are not persisted, so both constructors must call this after all
        /// fields are set.
        /// </summary>
        private void InitRuntimeProperties()
        {
            // HundredPercentBars has no storage of its own, so its change notification is relayed
            // from changes to StackMode.
            CreateEventRelay(PropertyNames.HundredPercentBars, document => Trigger.CreatePropertyTrigger(this, PropertyNames.StackMode));
            // CompensateForMissingTimeSeriesValues only wraps the base FillTimeSeriesGaps flag, so
            // it reuses that flag's trigger.
            CreateEventRelay(PropertyNames.CompensateForMissingTimeSeriesValues, Visualization.FillTimeSeriesGapsTrigger);
        }

        /// <summary>
        /// Tooltip details are produced by the static BarChartLayer helper using a layer built over
        /// this chart.
        /// </summary>
        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            BarChartLayer.GeneratePlotDetails(toolTips, this, CreateBarChartLayer());
        }

        /// <summary>
        /// After the base and axis setup, reports notifications when visible error bars cannot be
        /// drawn with the current stacking. GetActiveRanges skips error-bar ranges under the same
        /// conditions.
        /// </summary>
        internal override void InitViewContext(Plot2dViewContext viewContext)
        {
            base.InitViewContext(viewContext);
            ScaleAreaBase.InitViewContext(viewContext, xAxis, yAxis, Trellis);

            if (yAxis.ErrorBars.IsVisible)
            {
                // Checked first, so a hundred-percent chart reports only the hundred-percent
                // message and never the stacked one as well.
                if (HundredPercentBars)
                {
                    viewContext.PlotIssues.Report(Resources.ErrorBarsConfigurationErrorTitleBarChart,
                                                  Resources.ErrorBarsConfigurationErrorHundredPercentBars,
                                                  SeverityRank.Notification);
                }
                else if (IsPotentiallyStacked(DataConfiguration))
                {
                    viewContext.PlotIssues.Report(Resources.ErrorBarsConfigurationErrorTitleBarChart,
                                                  Resources.ErrorBarsConfigurationErrorStackedBars,
                                                  SeverityRank.Notification);
                }
            }
        }

        /// <summary>
        /// Collects the changes that make the plot data stale. Settings not listed here, such as
        /// bar width, sorted bars and label options, do not invalidate data through this list.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);
            // Any axis anywhere under the chart changing its data configuration invalidates the
            // data, including the trellis axes.
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ScaleAxis), Axis.PropertyNames.FeatureMapDefinition));
            // Shadow bars change GenerateShadowView, stack mode changes stacking and
            // normalization, and the two segment flags change ConfigurePlotDataSorting, so each
            // one needs new data.
            triggers.Add(Trigger.CreatePropertyTrigger(this,
                PropertyNames.ShowShadowBars,
                PropertyNames.StackMode,
                PropertyNames.SortSegmentsBySize,
                PropertyNames.ReverseSegmentOrder));
            // Toggling whether the color column appears in the plot view changes the columns
            // requested, so it is watched on the color axis subtree.
            triggers.Add(Trigger.CreateSubTreeTrigger(colorAxis, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));
            Details.ConfigurePlotDataTriggers(triggers);
            FittingModels.ConfigurePlotDataTriggers(triggers);
            YAxis.ErrorBars.ConfigurePlotDataTriggers(triggers);
            YAxis.ConfigureMultipleScalesPlotDataTriggers(triggers);
        }

        /// <summary>
        /// Fills the builder for the plot data view in a fixed order. Stacking is tested on a
        /// partial build before stacking, individual scaling, normalization and sorting are added.
        /// </summary>
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            // A fresh Guid is appended on every call, so each configuration pass asks for a
            // distinct view name.
            conf.ViewName = "BarChart" + Guid.NewGuid();
            conf.ColumnNamesNotUsedMessage = Resources.BarChartConfigurationError_ColumnNamesNotUsed;
            // When true, the data model produces a shadow view, which GetActiveRanges then passes
            // to CalculateActiveShadowRanges.
            conf.GenerateShadowView = ShowShadowBars;
            // True when any axis, including error-bar axes from GetAxes, has a valid parsed
            // expression that contains the column names level.
            conf.HACK_YAxisSupportsUnderTheHoodSplit = GetAxes().Any(axis => axis.PlotExpressionParsed.IsValid && axis.PlotExpressionParsed.ContainsColumnNamesLevel());

            // Set by FittingModels.ConfigurePlotData; when it is true and the bars may stack, the
            // bar statistics view is aggregated by the Color column below.
            bool sMeansForFittingModels;
            FittingModels.ConfigurePlotData(conf, out sMeansForFittingModels);

            var fmDef = YAxis.FeatureMapDefinition;
            // The feature map definition is added only when the Y axis supplies one.
            if (fmDef != null)
            {
                conf.AddFeatureMapDefinition(fmDef);
            }

            // conf.Build() builds a snapshot of the settings made so far; IsPotentiallyStacked
            // returns false for an invalid snapshot, and then no aggregating columns are set.
            if (sMeansForFittingModels && IsPotentiallyStacked(conf.Build()))
            {
                conf.AggregatingColumnsForBarStatisticsView = new[] { "Color" };
            }
            // Stacking columns are always generated, even with StackMode.None; only the stacking
            // modes below change how Color takes part.
            conf.GenerateStackingColumns = true;
            if (StackMode != StackMode.None)
            {
                // With any stacking mode, Color is left out of the stacking key so segments of
                // different colors pile onto the same bar.
                conf.AxesToIgnoreForStacking = new[] { "Color" };
            }

            // Collects the axes that split the Y scale into individual scales so the indexed
            // properties match those scales.
            var axesUsingIndividualScaling = new List<IDataAxis>();
            YAxis.AddIndividualScalingAxes(axesUsingIndividualScaling, ColorAxis, Trellis);
            YAxis.ConfigureIndexedProperties(conf, axesUsingIndividualScaling);

            // Hundred-percent stacking normalizes each stack; IsNormalizedAxis reports the Y axis
            // as normalized in the same mode.
            if (StackMode == StackMode.Stack100Percent)
            {
                conf.StackingModifier = StackingModifier.Normalized;
            }

            // Sorting goes last, and only through the shared static method, so any IBarChart gets
            // the same ordering rules.
            ConfigurePlotDataSorting(this, conf, GetAxes());
        }

        /// <summary>
        /// Adds sort orders that decide the segment order inside each bar. Nothing is added when
        /// stacking is off or the color axis is not categorical, is invalid or is empty.
        /// </summary>
        internal static void ConfigurePlotDataSorting(IBarChart barChart, PlotDataConfigurationBuilder conf, IList<IDataAxis> axes)
        {
            if (barChart.StackMode == StackMode.None || barChart.ColorAxis.AxisMode != AxisMode.Categorical || !barChart.ColorAxis.PlotExpression.IsValid || barChart.ColorAxis.PlotExpression.IsEmpty)
            {
                return;
            }

            // Sorting by size: every axis other than Color and Y is sorted ascending, then Y is
            // sorted with the "Abs" argument, then Color. ReverseSegmentOrder picks ascending for
            // both, otherwise descending.
            if (barChart.SortSegmentsBySize)
            {
                // This includes X, the trellis axes and any error-bar axes returned by GetAxes,
                // all in ascending order so bars and panels keep a stable order.
                foreach (var a in axes.Where(a => a.Name != barChart.ColorAxis.Name && a.Name != barChart.YAxis.Name))
                {
                    conf.AddSorting(a, SortOrder.Ascending);
                }
                conf.AddSorting(barChart.YAxis, barChart.ReverseSegmentOrder ? SortOrder.Ascending : SortOrder.Descending, "Abs");
                // Color is added after Y, with the same direction, so segments with equal Y values
                // still come out in a fixed color order.
                foreach (var a in axes.Where(a => a.Name == barChart.ColorAxis.Name))
                {
                    conf.AddSorting(a, barChart.ReverseSegmentOrder ? SortOrder.Ascending : SortOrder.Descending);
                }

                return;
            }
            else if (!barChart.ReverseSegmentOrder)
            {

                // Without size sorting and without reversal, every categorical axis sorts
                // ascending except Color, which sorts descending. For example, categories A, B, C
                // on Color would be added as C, B, A.
                foreach (var a in axes.Where(a => a.AxisMode == AxisMode.Categorical))
                {
                    conf.AddSorting(a, a.Name == barChart.ColorAxis.Name ? SortOrder.Descending : SortOrder.Ascending);
                }
                // A continuous X is not matched by the categorical filter above, so it is sorted
                // ascending here.
                if (barChart.XAxis.AxisMode == AxisMode.Continuous)
                {
                    conf.AddSorting(barChart.XAxis, SortOrder.Ascending);
                }
            }
        }

        /// <summary>
        /// Adds the details' expression columns to the list from the base class and returns that
        /// same list.
        /// </summary>
        internal override IList<IExpressionColumn> GetExpressionColumns()
        {
            IList<IExpressionColumn> axes = base.GetExpressionColumns();
            Details.AddExpressionColumns(axes);

            return axes;
        }

        /// <summary>
        /// The list here feeds ConfigurePlotData, the under-the-hood split test and segment
        /// sorting; error-bar axes are appended after X, Y and Color.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            IList<IDataAxis> axes = base.GetAxes();
            axes.Add(XAxis.DataConfiguration);
            axes.Add(YAxis.DataConfiguration);
            axes.Add(ColorAxis.DataConfiguration);
            YAxis.ErrorBars.AddAxes(axes);
            return axes;
        }

        /// <summary>
        /// Only X and Y can be zoomed; the color axis is not offered.
        /// </summary>
        internal override IZoomable[] GetAxesForZoom()
        {
            return new IZoomable[] { XAxis, YAxis };
        }

        /// <summary>
        /// Only X and Y get chart-specific display names; other axis names are not in the map
        /// passed here.
        /// </summary>
        internal override IDictionary<string, string> GetAxisNameMap()
        {
            AxisNameMap mapper = new AxisNameMap(new Dictionary<string, string> { { "X", Resources.DisplayName_X_BarChart }, { "Y", Resources.DisplayName_Y_BarChart } });
            return mapper.Map;
        }

        /// <summary>
        /// Coloring rules depend on the color axis, so its triggers are added after the base ones.
        /// </summary>
        internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
        {
            base.ConfigureRuleDefinitionTriggers(triggers);
            colorAxis.ConfigureRuleDefinitionTriggers(triggers);
        }

        /// <summary>
        /// The color axis builds its rule definitions per trellis, using the chart's Trellis.
        /// </summary>
        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
        {
            base.ConfigureRuleDefinitions(configurationBuilder);
            colorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
        }

        /// <summary>
        /// True only when stacking is on, the configuration is valid, the color axis splits, and
        /// not every color expression also appears on a categorical axis. For example, coloring by
        /// the same column as X gives one color per bar and is not stacked.
        /// </summary>
        internal bool IsPotentiallyStacked(PlotDataConfiguration configuration)
        {
            if (StackMode == StackMode.None)
            {
                return false;
            }
            if (!configuration.IsValid)
            {
                return false;
            }
            return BarChartLayer.ColorAxisIsSplitting(ColorAxis) && !BarChartLayer.AllColorExpressionsFoundOnCategoricalAxes(configuration, ColorAxis);
        }

        /// <summary>
        /// The stacking-off counterpart of IsPotentiallyStacked: color splits and every color
        /// expression is also on a categorical axis. The two can never both be true because they
        /// need opposite StackMode values.
        /// </summary>
        internal bool OneSegmentPerBar(PlotDataConfiguration configuration)
        {
            if (StackMode != StackMode.None)
            {
                return false;
            }
            if (!configuration.IsValid)
            {
                return false;
            }
            return BarChartLayer.ColorAxisIsSplitting(ColorAxis) && BarChartLayer.AllColorExpressionsFoundOnCategoricalAxes(configuration, ColorAxis);
        }

        internal override Details GetDetails()
        {
            return details;
        }


        /// <summary>
        /// Tooltips are also refreshed when the X scale label renderer settings change, not only on
        /// the base triggers.
        /// </summary>
        internal override Trigger CreateTooltipTrigger()
        {
            var xAxisSettingsChanged = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(XAxis);
            return Trigger.CreateCompositeTrigger(xAxisSettingsChanged, base.CreateTooltipTrigger());
        }

        /// <summary>
        /// X scale label renderers that are not at their defaults come first, followed by the base
        /// renderers.
        /// </summary>
        internal override IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
        {
            return XAxis.ScaleLabels.AllNonDefaultValueRenderers().Concat(base.GetTooltipRendererSettings());
        }

        /// <summary>
        /// The legend order is base items, then color, then fitting models, then error bars.
        /// </summary>
        internal override void GetDefaultLegendItems(IList<LegendItem> items)
        {
            base.GetDefaultLegendItems(items);
            items.Add(colorAxis.LegendItem);
            items.Add(fittingModels.LegendItem);
            items.Add(errorBarsLegendItem);
        }

        /// <summary>
        /// Keeps individual Y scaling and hundred-percent stacking apart in both directions: the
        /// StackMode setter clears individual scaling, and this handler clears hundred-percent
        /// bars.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate
                {
                    // The handler reads the current value, so turning individual scaling off
                    // leaves the stack mode unchanged; turning it on moves Stack100Percent to
                    // Stack.
                    if (yAxis.IndividualScaling)
                    {
                        HundredPercentBars = false;
                    }
                },
                Trigger.CreatePropertyTrigger(yAxis, ScaleAxisBase.PropertyNames.IndividualScaling));
        }

        /// <summary>
        /// Defines the orientation of the BarChart (horizontal or vertical).
        /// </summary>
        [ApiVersion("3.3.0")]
        public BarChartOrientation Orientation
        {
            get { return orientation.Value; }
            set { orientation.Value = value; }
        }

        /// <summary>
        /// Defines the number of decimal digits shown when label percentage is in use.
        /// </summary>
        [ApiVersion("2.0")]
        public int LabelPercentageDecimalDigits
        {
            get { return labelPercentageDecimalDigits.Value; }
            set
            {
                // The range check runs before storing, so an out-of-range value leaves the stored
                // digits unchanged.
                Robustness.ValidateArgumentRange("value", 0, 6, value);
                labelPercentageDecimalDigits.Value = value;
            }
        }

        /// <summary>
        /// Defines the width the bars will occupy in the visualization, an integer between 0 and 100.
        /// </summary>
        [ApiVersion("2.0")]
        public float BarWidth
        {
            get { return barWidth.Value; }
            set
            {
                // The bounds are doubles, while the property stores a float; the default of 80
                // comes from the constructor.
                Robustness.ValidateArgumentRange("value", 0.0, 100.0, value);
                barWidth.Value = value;
            }
        }

        /// <summary>
        /// Defines whether the bars should be ordered by size.
        /// </summary>
        [ApiVersion("2.0")]
        public bool SortedBars
        {
            get { return sortedBars.Value; }

            set
            {
                sortedBars.Value = value;
            }
        }

        /// <summary>
        /// Defines whether hundred percent bars should be used. This will set the scale model of the y-axis, enable stacking and disable individual scaling
        /// if they are unsuitable for hundred percent bars, otherwise this is just a property.
        /// </summary>
        [ApiVersion("2.0")]
        public bool HundredPercentBars
        {
            // Derived from stackMode only: Stack and None both read as false.
            get { return stackMode.Value == StackMode.Stack100Percent; }

            set
            {
                // Returning early on equal values keeps StackMode unchanged. For example, with
                // StackMode.None, setting false returns at once and stays None, while setting true
                // moves to Stack100Percent.
                if (HundredPercentBars == value)
                {
                    return;
                }

                // Clearing hundred-percent bars always moves to Stack, never to None.
                var mode = value ? StackMode.Stack100Percent : StackMode.Stack;

                StackMode = mode;
            }
        }

        /// <summary>
        /// Defines whether the shadow bars, when available, should be shown.
        /// </summary>
        [ApiVersion("2.0")]
        public bool ShowShadowBars
        {
            get { return showShadowBars.Value; }

            set
            {
                showShadowBars.Value = value;
            }
        }

        /// <summary>
        /// Defines the maximum number of labels to be displayed in the visualization, an integer between 0 and 200.
        /// 0 indicates no label limit.
        /// </summary>
        [ApiVersion("2.0")]
        public int MaxNumberOfLabels
        {
            get { return maxNumberOfLabels.Value; }

            set
            {
                // Values are checked against 0 and 200 before storing.
                Robustness.ValidateArgumentRange("value", 0, 200, value);
                maxNumberOfLabels.Value = value;
            }
        }

        /// <summary>
        /// Defines the visibility of the labels.
        /// </summary>
        [ApiVersion("2.0")]
        public LabelVisibility LabelVisibility
        {
            get { return labelVisibility.Value; }

            set
            {
                // Rejects values that are not defined members of LabelVisibility before storing.
                Robustness.ValidateEnum("value", typeof (LabelVisibility), value);
                labelVisibility.Value = value;
            }
        }

        /// <summary>
        /// Defines the font of the labels.
        /// </summary>
        [ApiVersion("2.0")]
        [Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
        public System.Drawing.Font LabelFont
        {
            // Converts the internal font to a System.Drawing font; all font accessors end up
            // reading and writing LabelFontInfo.
            get { return LabelFontInternal.ConvertToSystemDrawing(); }
            // The value is converted and then passed through LabelFontInternal and
            // LabelFontMetadata to LabelFontInfo.
            set { LabelFontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// Defines the font of labels
        /// </summary>
        [ApiVersion("12.5.0")]
        public FontMetadata LabelFontMetadata
        {
            // The font is resolved through GetFontInfo with the TrellisPanelContent containment
            // model, so it is computed for the panel content rather than read raw.
            get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
            set
            {
                // A null value is rejected before conversion; a valid value is stored through
                // LabelFontInfo as a FontInfo.
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                LabelFontInfo = value.ToFontInfo();
            }
        }

        /// <summary>
        /// Defines the font of the labels.
        /// </summary>
        SfFont IBarChart.LabelFont => this.LabelFontInternal;
        /// <summary>
        /// Bridges the platform font type to the metadata form used for storage; both directions
        /// pass through LabelFontMetadata.
        /// </summary>
        internal SfFont LabelFontInternal
        {
            // Each read resolves the metadata, converts it back to FontInfo and asks for a cached
            // font.
            get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                LabelFontMetadata = new FontInfo(value).ToMetadata();
            }
        }

        /// <summary>
        /// The single stored font value behind all the label font accessors, kept under the
        /// LabelFont font property name created with FontCategory.OtherLabels.
        /// </summary>
        internal FontInfo? LabelFontInfo
        {
            get => GetNullableProperty((FontPropertyName) PropertyNames.LabelFont);
            set => SetNullableProperty((FontPropertyName) PropertyNames.LabelFont, value);
        }

        /// <summary>
        /// Defines the orientation of the labels.
        /// </summary>
        [ApiVersion("2.0")]
        public LabelOrientation LabelOrientation
        {
            get { return labelOrientation.Value; }

            set
            {
                // Rejects values that are not defined members of LabelOrientation.
                Robustness.ValidateEnum("value", typeof (LabelOrientation), value);
                labelOrientation.Value = value;
            }
        }

        /// <summary>
        /// Defines the point where the labels should be placed. If true the label will be
        /// placed on the end of the whole bar used when stacking, otherwise the label is placed
        /// by each segment. Defaults to <c>true</c>.
        /// </summary>
        [ApiVersion("2.0")]
        public bool LabelCompleteBar
        {
            get { return labelCompleteBar.Value; }

            set
            {
                labelCompleteBar.Value = value;
            }
        }

        /// <summary>
        /// The segment(s) on which the labels should be shown.
        /// </summary>
        [ApiVersion("2.0")]
        public bool LabelSegments
        {
            get { return labelSegments.Value; }

            set
            {
                labelSegments.Value = value;
            }
        }

        /// <summary>
        /// Defines information the segment label should show.
        /// </summary>
        [ApiVersion("2.0")]
        public LabelInformationType SegmentLabelInformationType
        {
            get { return segmentLabelInformationType.Value; }

            set
            {
                // Rejects values that are not defined members of LabelInformationType.
                Robustness.ValidateEnum("value", typeof (LabelInformationType), value);
                segmentLabelInformationType.Value = value;
            }
        }

        /// <summary>
        /// Whether to sort segments by size.
        /// </summary>
        [ApiVersion("7.5.0")]
        public bool SortSegmentsBySize
        {
            get { return sortSegmentsBySize.Value; }

            set
            {
                sortSegmentsBySize.Value = value;
            }
        }
        /// <summary>
        /// Whether to sort bar segments in reverse order.
        /// </summary>
        [ApiVersion("7.5.0")]
        public bool ReverseSegmentOrder
        {
            get { return reverseSegmentOrder.Value; }

            set
            {
                reverseSegmentOrder.Value = value;
            }
        }

        /// <summary>
        /// The header for the x-axis
        /// </summary>
        [ApiVersion("2.0")]
        public ScaleAxis XAxis { get { return xAxis; } }

        /// <summary>
        /// The header for the y-axis
        /// </summary>
        [ApiVersion("2.0")]
        public ScaleAxis YAxis { get { return yAxis; } }

        /// <summary>
        /// The color axis of the BarChart
        /// </summary>
        [ApiVersion("2.0")]
        public ColorAxis ColorAxis { get { return colorAxis; } }

        /// <summary>
        /// Holds the details of the BarChart
        /// </summary>
        [ApiVersion("2.0")]
        public BarChartDetails Details { get { return details; } }

        /// <summary>
        /// Holds the reference lines.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ApiVersion("2.0")]
        public ReferenceLines ReferenceLines { get { return referenceLines; } }

        /// <summary>
        /// Holds the fitting models.
        /// </summary>
        [ApiVersion("2.1.0")]
        public FittingModelCollection FittingModels { get { return fittingModels; } }

        /// <summary>
        /// How the bars of the BarChart should be stacked.
        /// </summary>
        [ApiVersion("3.1.0")]
        public StackMode StackMode
        {
            // Reads and writes the same field that HundredPercentBars is derived from.
            get { return stackMode.Value; }
            set
            {
                // An unchanged value returns before the transaction, so the Y ranges and scale
                // model are not reset.
                if (stackMode.Value == value)
                {
                    return;
                }

                // The new mode, individual scaling, range reset and scale model are changed in one
                // transaction.
                Transactions.ExecuteTransaction(delegate
                {
                    stackMode.Value = value;
                    if (value == Visuals.StackMode.Stack100Percent)
                    {
                        // Hundred-percent stacking turns off individual Y scaling; the handler in
                        // DeclareInternalEventHandlers does the reverse.
                        yAxis.IndividualScaling = false;
                    }
                    // Ranges are reset on every mode change because stacked, side-by-side and
                    // normalized bars give different extents.
                    YAxis.ResetRanges();
                    if (value == StackMode.Stack100Percent)
                    {
                        // Any mode other than Stack100Percent sets the model back to Automatic, so
                        // leaving hundred percent discards the Percent model.
                        YAxis.Scale.Model = ScaleModel.Percent;
                    }
                    else
                    {
                        YAxis.Scale.Model = ScaleModel.Automatic;
                    }
                });
            }
        }

        /// <summary>
        /// Defines whether this visualization should compensate for missing time series values.
        /// </summary>
        [ApiVersion("3.3.0")]
        public bool CompensateForMissingTimeSeriesValues
        {
            // Wraps the base FillTimeSeriesGaps flag; SupportsFillTimeSeriesGaps returns true for
            // this chart.
            get { return FillTimeSeriesGaps; }
            set { FillTimeSeriesGaps = value; }
        }

        StackMode IBarChart.StackMode => this.StackMode;
        [DoNotUseOutsideAssembly]
        internal LegendErrorBarsItem LegendErrorBarsItem => errorBarsLegendItem;

        /// <summary>
        /// Any orientation other than Vertical counts as transposed; the zoom rectangle and the
        /// interface properties below use this flag.
        /// </summary>
        internal bool IsTransposed => orientation.Value != BarChartOrientation.Vertical;
        bool ITransposable.IsTransposed => IsTransposed;

        internal override bool SupportsFillTimeSeriesGaps => true;

        /// <summary>
        /// The chart's own class name is yielded first, followed by every class from the base.
        /// </summary>
        internal override IEnumerable<string> EnumerateClassesCore()
        {
            yield return "bar-chart";
            foreach (var cls in base.EnumerateClassesCore())
            {
                yield return cls;
            }
        }

        [DoNotUseOutsideAssembly]
        internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			var table = Data.DataTableReference;
            // Reference equality keeps the same column object from being chosen for both Y and X.
            var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			YAxis.AxisMode = AxisMode.Continuous;

            // Horizontal charts get a reversed X axis; GetDimensions checks for this same
            // combination when it adds its swap delegate.
            XAxis.Reversed = Orientation == BarChartOrientation.Horizontal;

            // A row count is preferred. Otherwise, with implicit aggregation, the first numeric
            // column is used. If neither applies, the Y expression is left as it was.
            if (table.Capabilites.SupportsExpression(PlotExpressionParsed.RowCountContinuous))
			{
				YAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
			}
			else if (table.Capabilites.PerformsImplicitAggregation)
			{
                DataColumn column = ColumnCategories.FindNumericColumn(table, usedColumns, null);
			    if (column != null)
			    {
                    usedColumns.Add(column);
			        YAxis.PlotExpression = PlotExpressionParsed.DefaultContinuousUnqualified(column);
			    }
			}

            // The categorical search skips any column already used for Y; if none is found, X
            // keeps its current mode and expression.
            DataColumn column2 = ColumnCategories.FindCategoricalColumn(table, usedColumns, true);
            if (column2 != null)
            {
                usedColumns.Add(column2);
                XAxis.AxisMode = AxisMode.Categorical;
                XAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(column2);
            }
            
            // The default average line is added only when no fitting models exist yet, so existing
            // models are kept.
            if (FittingModels.Count == 0)
            {
                AddDefaultReferenceLines();
            }

			// Default formatting is applied to both scales before their label layouts are set to
			// automatic.
			SetDefaultFormatting(new IFormattingHost[] { XAxis.Scale, YAxis.Scale });
            XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

        /// <summary>
        /// Data references are cleared on each axis and the details in addition to the base, so no
        /// child keeps a stale column.
        /// </summary>
        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();
            XAxis.ClearDataReferences();
            YAxis.ClearDataReferences();
            ColorAxis.ClearDataReferences();
            Details.ClearDataReferences();
        }

        /// <summary>
        /// Returns the specified service.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>The service, or null if the service could not be found.</returns>
        protected override object GetService(Type serviceType)
        {
            // The chart serves itself for the fitting-model, scale-axis-host and color-rule
            // services, and its color axis for ColorAxis, IColoringHost and IRuleHost. Any other
            // type goes to the base.
            if (serviceType == typeof(IFittingModelHost))
            {
                return this;
            }
            if (serviceType == typeof(ColorAxis))
            {
                return ColorAxis;
            }
            if (serviceType == typeof(IScaleAxisHost))
            {
                return this;
            }
            if (serviceType == typeof(IColorRuleVisualization))
            {
                return this;
            }
            if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
            {
                return ColorAxis;
            }

            return base.GetService(serviceType);
        }

        #region Auto title

        /// <summary>
        /// The first match wins. A row-count Y over a single binned X gives the histogram title. A
        /// row-count Y over any other single X gives the distribution title. Non-empty Y and X,
        /// where X is not just the default column names level, give the X-and-Y title. Otherwise
        /// the default title is used.
        /// </summary>
        protected override string GenerateAutoTitleCore()
        {
            bool singleRowCount = YAxis.PlotExpression.IsSingle && YAxis.PlotExpression.AxisExpressions[0].IsRowCount;

            if (singleRowCount && XAxis.PlotExpression.IsSingle && XAxis.PlotExpression.AxisExpressions[0].IsBinning)
            {
                return Resources.BarChartAutoTitleHistogram;
            }

            if (singleRowCount && XAxis.PlotExpression.IsSingle)
            {
                return Resources.BarChartAutoTitleDistribution;
            }

            if (!YAxis.PlotExpression.IsEmpty && !XAxis.PlotExpression.IsEmpty && !XAxis.PlotExpression.IsSingleDefaultColumnNamesLevel)
            {
                return Resources.BarChartAutoTitleXandY;
            }

            return Resources.BarChartDefaultTitle;
        }
        #endregion

        /// <summary>
        /// Listeners that depend on transposition are notified through the Orientation property.
        /// </summary>
        Trigger ITransposable.GetOrientationTrigger()
        {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.Orientation);
        }

        #region Rescaling

        /// <summary>
        /// Y ranges also depend on stack mode, Y reversal and range, and error bars. Fitting-model
        /// triggers are added for every target.
        /// </summary>
        protected override void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers)
        {
            base.GetActiveRangesTrigger(target, triggers);
            if (ReferenceEquals(target, YAxis))
            {
                triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.StackMode));
                triggers.Add(Trigger.CreatePropertyTrigger(YAxis, ScaleAxisBase.PropertyNames.Reversed, ScaleAxisBase.PropertyNames.Range));
                yAxis.ErrorBars.GetActiveRangesTriggers(target, triggers);
            }
            FittingModels.GetActiveRangesTriggers(target, triggers);
        }

        /// <summary>
        /// Fills rangePerFeature with one range per Y feature. Each later step widens the ranges
        /// already there.
        /// </summary>
        protected override void GetActiveRanges(Axis target,
                                                IList<Range> rangePerFeature,
                                                bool usingFeatures,
                                                IList<bool> forcePositives)
        {
            // Axes other than Y use the base calculation followed by fitting models.
            if (!ReferenceEquals(target, YAxis))
            {
                base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
                FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
                return;
            }

            // The main bar extents come from the Y continuous scale table, computed by the layer
            // helper.
            var scaleTable = PlotDataModel.GetContinuousScaleTable(YAxis);
            BarChartLayer.CalculateActiveRanges(scaleTable, rangePerFeature, YAxis);
            // Error bars widen the range only for unstacked bars that are not hundred percent,
            // matching the cases where InitViewContext reports nothing.
            if (yAxis.ErrorBars.IsVisible && !HundredPercentBars && !IsPotentiallyStacked(DataConfiguration))
            {
                yAxis.ErrorBars.GetActiveRanges(rangePerFeature, forcePositives);
            }

            // A shadow view exists only when one was generated, as requested from ShowShadowBars
            // in ConfigurePlotData.
            if (PlotDataModel.ShadowView != null)
            {
                CalculateActiveShadowRanges(PlotDataModel.ShadowView, rangePerFeature);
            }
            // Fitting models are applied last so their lines fit inside the final Y range.
            FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
        }

        /// <summary>
        /// True only for the Y axis in hundred-percent mode.
        /// </summary>
        internal override bool IsNormalizedAxis(Axis target)
        {
            return Equals(YAxis, target) && StackMode == StackMode.Stack100Percent;
        }

        /// <summary>
        /// Widens each Y feature's range so shadow bars fit. Categorical X uses both shadow segment
        /// ends Y_0 and Y_1; continuous X spans from zero to Y_1.
        /// </summary>
        private void CalculateActiveShadowRanges(DataView2 dataView, IList<Range> rangePerFeature)
        {
            // No Y column or an empty shadow view leaves the ranges unchanged.
            if (YAxis.Column == null || dataView.GetRowCount() == 0)
            {
                return;
            }
            // May be null; rows are then placed by the shadow feature index itself, or in feature
            // 0 when there is no feature column.
            var shadowToMainFeatureMap = ShadowYFeatureToMainYFeature(PlotDataModel, YAxis);
            var categoryMapper = XAxis.Categorical.RowMapper;
            // A categorical row mapper on X selects the categorical branch; otherwise X is treated
            // as continuous.
            if (categoryMapper != null)
            {
                // Each shadow column is optional and becomes null when the shadow view lacks it.
                var shadowXColumn = dataView.ContainsColumn("X")                             ? dataView.GetColumn("X") : null;
                var shadowXCatColumn = dataView.ContainsColumn("X_Category")                 ? dataView.GetColumn("X_Category") : null;
                var shadowXLeafNodeIndexColumn = dataView.ContainsColumn("XLeafNodeIndex")   ? dataView.GetColumn("XLeafNodeIndex") : null;

                // The mapper covers every shadow row, using nested categories and keeping filtered
                // categories.
                var shadowCategoryMap = new CategoricalRowMapper(
                    shadowXColumn != null ? DataColumn.GetImplementationHierarchy(shadowXColumn) : null, 
                    DataColumn.GetImplementationColumn(shadowXCatColumn),
                    DataColumn.GetImplementationColumn(shadowXLeafNodeIndexColumn),
                    PlotExpressionNestingMode.Nest,
                    InternalCategoryMode.ShowFiltered,
                    new IndexSet(dataView.GetRowCount(), true));

                // Null when either view lacks an X hierarchy, in which case shadow leaf ids are
                // used as main leaf ids.
                var shadowLeafIndexToMainLeafIndexMap = ShadowLeafToMainLeafMapping();
                var builder = new DataRowCursorBuilder(dataView);
                var shadowCategoryCursor = shadowCategoryMap.CreateCategoryIndicesCursor(builder);
                var yFeature0Cursor = builder.Create<double>(dataView.GetColumn("Y_0"));
                var yFeature1Cursor = builder.Create<double>(dataView.GetColumn("Y_1"));
                ExpressionCursor<int> yFeatureCursor = null;
                // The feature column is optional; without it every row lands in feature 0.
                if (dataView.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(yAxis.Name), out IDataColumn yFeatureColumn))
                {
                    yFeatureCursor = builder.Create<int>(yFeatureColumn);
                }
                // Only rows where both segment ends are valid are read.
                builder.WhereAllValid(yFeature0Cursor, yFeature1Cursor);
                using (var reader = builder.Build())
                {
                    while (reader.MoveNext())
                    {
                        // Rows without a valid shadow category are skipped.
                        if (shadowCategoryCursor.IsCurrentValueValid)
                        {
                            var shadowCategoryId = shadowCategoryCursor.CurrentValue;
                            var yFeature0 = yFeature0Cursor.CurrentValue;
                            var yFeature1 = yFeature1Cursor.CurrentValue;
                            var shadowLeafId = shadowCategoryMap.MapCategoryToLeaf(shadowCategoryId);
                            // A leaf mapped to -1 has no matching main X leaf and is dropped by
                            // the check that follows.
                            var leafIndex = shadowLeafIndexToMainLeafIndexMap != null ? shadowLeafIndexToMainLeafIndexMap[shadowLeafId] : shadowLeafId;
                            // A negative index means the shadow bar has no main category, so it
                            // does not affect the range.
                            var shadowCategoryIndex = leafIndex != -1 ? categoryMapper.MapLeafToCategory(leafIndex) : -1; // find the index of the main categorical row mapper
                            if (shadowCategoryIndex >= 0)
                            {
                                // Segment ends may come in either order; for example, Y_0 = 5 and
                                // Y_1 = 2 give the range 2 to 5.
                                var maxY = Math.Max(yFeature0, yFeature1);
                                var minY = Math.Min(yFeature0, yFeature1);
                                var row = -1;
                                // With a feature map, unmapped shadow features stay at -1 and are
                                // skipped. Without one, the shadow feature is used directly as the
                                // row.
                                if (yFeatureCursor != null)
                                {
                                    var shadowYFeature = yFeatureCursor.CurrentValue;
                                    if (shadowToMainFeatureMap == null)
                                    {
                                        row = shadowYFeature;
                                    }
                                    else if (shadowToMainFeatureMap.ContainsKey(shadowYFeature))
                                    {
                                        row = shadowToMainFeatureMap[shadowYFeature];
                                    }
                                }
                                else
                                {
                                    row = 0;
                                }
                                if (row >= 0)
                                {
                                    // The new range is the union of the feature's current range,
                                    // an empty range and the shadow span, so NaN ends leave it
                                    // unchanged.
                                    var newRanges = new List<Range>();
                                    newRanges.Add(rangePerFeature[row]);
                                    newRanges.Add(Range.EmptyRange);
                                    if (!double.IsNaN(minY) && !double.IsNaN(maxY))
                                    {
                                        newRanges.Add(new Range(minY, maxY));
                                    }
                                    rangePerFeature[row] = Range.Union(newRanges);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Continuous X branch: the shadow X column is mapped with the main X transformer
                // and numeric ranges.
                var builder = new DataRowCursorBuilder(dataView);
                var xValueColumn = dataView.GetColumn("X");
                var yFeature = dataView.GetColumn("Y_1");
                // The cast assumes any non-categorical X uses a ContinuousRowMapper.
                var rowMapper = (ContinuousRowMapper) XAxis.RowMapper;
                // The lower and upper cursors give the transformed bar edges; here they only serve
                // to drop rows where either edge is invalid.
                ContinuousRowMapper.Create(xValueColumn, rowMapper.Transformer, rowMapper.NumericRange, rowMapper.RawNumericRange, null)
                    .TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> lowerCursor, out ExpressionCursorBuilder<double> upperCursor);
                var lowerNumericCursor = builder.Create(lowerCursor);
                var upperNumericCursor = builder.Create(upperCursor);
                var yFeatureCursor = builder.CreateNumeric(yFeature);
                ExpressionCursor<int> rowCursor = null;
                if (dataView.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(yAxis.Name), out IDataColumn column))
                {
                    rowCursor = builder.Create<int>(column);
                }
                builder.WhereAllValid(yFeatureCursor, lowerNumericCursor, upperNumericCursor);
                using (var reader = builder.Build())
                {
                    while (reader.MoveNext())
                    {
                        // Each shadow bar spans from zero to its Y_1 value; for example, -3 gives
                        // -3 to 0 and 7 gives 0 to 7.
                        var y = yFeatureCursor.CurrentValue;
                        var row = -1;
                        // Feature selection follows the categorical branch: map when a map exists,
                        // skip unmapped features, and use feature 0 when there is no feature
                        // column.
                        if (rowCursor != null)
                        {
                            var mainRow = rowCursor.CurrentValue;
                            if (shadowToMainFeatureMap == null)
                            {
                                row = mainRow;
                            }
                            else if (shadowToMainFeatureMap.ContainsKey(mainRow))
                            {
                                row = shadowToMainFeatureMap[mainRow];
                            }
                        }
                        else
                        {
                            row = 0;
                        }
                        if (row >= 0)
                        {
                            var newRanges = new List<Range>();
                            newRanges.Add(rangePerFeature[row]);
                            newRanges.Add(Range.EmptyRange);
                            if (!double.IsNaN(y))
                            {
                                var minY = Math.Min(0, y);
                                var maxY = Math.Max(0, y);
                                newRanges.Add(new Range(minY, maxY));
                            }
                            rangePerFeature[row] = Range.Union(newRanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compute a dictionary to map row numbers in the leaf level shadow data view to row numbers in the main data view.
        /// </summary>
        /// <returns>A dictionary.</returns>
        [DoNotUseOutsideAssembly]
        internal Dictionary<int, int> ShadowLeafToMainLeafMapping()
        {
            // Maps each shadow X leaf row to the main X leaf row with equal keys at every X level,
            // or to -1 if none matches. Returns null if either view lacks an X hierarchy.
            var deterministicDepth = DataConfiguration.GetAxisLevelCount("X");
            if (!PlotDataModel.View.ContainsHierarchy("X") || !PlotDataModel.ShadowView.ContainsHierarchy("X"))
            {
                return null;
            }

            var view = PlotDataModel.View.GetHierarchyTable("X");
            // The shadow view is cast to a view with hierarchies to reach its X hierarchy table.
            var shadowView = ((DataView2WithHierarchies) PlotDataModel.ShadowView).GetHierarchyTable("X");

            var colNamesShadow = new StringBuilder();
            var colNamesOriginal = new StringBuilder();
            var joinCondition = new StringBuilder();
            var separator = String.Empty;
            var cond = String.Empty;
            // Builds one column and one equality term for each X level. With two levels, the join
            // reads level 0 AND level 1 using the <=> operator.
            for (var level = 0; level < deterministicDepth; ++level)
            {
                var keyOrLevelName = "Key" + level;
                // Key columns are preferred when the shadow table has them, otherwise Level
                // columns; the same name is used on the main table.
                var shadowLevelName = shadowView.ContainsColumn(keyOrLevelName) ? keyOrLevelName : "Level" + level;
                var shadowColumn = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(shadowLevelName, shadowView.GetName()));
                var originalColumn = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(shadowLevelName, view.GetName()));
                // The separator and condition strings are empty on the first level and set
                // afterwards, so no leading comma or AND is written.
                colNamesShadow.Append(separator);
                colNamesOriginal.Append(separator);
                separator = ", ";
                colNamesShadow.Append(shadowColumn);
                colNamesOriginal.Append(originalColumn);
                joinCondition.Append(cond);
                cond = " AND ";
                joinCondition.AppendFormat("{0} <=> {1}", shadowColumn, originalColumn);
            }

            var shadowExpr = ExpressionUtilities.EscapeIdentifier(shadowView.GetName());
            var origExpr = ExpressionUtilities.EscapeIdentifier(view.GetName());

            // A left outer join from shadow to main, so every shadow row comes back; an unmatched
            // row carries an invalid main Index.
            var sql = new StringBuilder();
            sql.AppendFormat("SELECT {0}.[ShadowIndex] as [ShadowIndex], {1}.[Index] as [Index] ", shadowExpr, origExpr);
            sql.AppendFormat("FROM ((SELECT {0}, {1}.[Index] AS [ShadowIndex] FROM {1}) AS {1} ", colNamesShadow, shadowExpr);
            sql.Append("LEFT OUTER JOIN ");
            sql.AppendFormat("(SELECT {0}, {1}.[Index] AS [Index] FROM {1}) AS {1} ", colNamesOriginal, origExpr);
            sql.AppendFormat("ON {0})", joinCondition);

            // The query is type-checked and given metadata for both hierarchy tables, because it
            // reads columns from each.
            var context = QualifiedTypeCheckContext.Create(view, shadowView);
            var metadataBuilder = new MetadataBuilder(((DocumentNode) view).Context.GetService<IDataPropertyRegistry>());
            metadataBuilder.Add(view);
            metadataBuilder.Add(shadowView);
            var map = new Dictionary<int, int>();
            using (var reader = new DataRowCursor2(sql.ToString(), context, metadataBuilder.Build(), shadowView.GetName()))
            {
                // Cursor positions follow the select list: ShadowIndex first, then Index.
                var shadowIndexCursor = (IDataRowCompatibleCursor<int>) reader.Cursors[0];
                var indexCursor = (IDataRowCompatibleCursor<int>) reader.Cursors[1];
                while (reader.MoveNext())
                {
                    // A shadow leaf with no main match is stored as -1, which
                    // CalculateActiveShadowRanges treats as having no category.
                    map.Add(shadowIndexCursor.CurrentValue, indexCursor.IsCurrentValueValid ? indexCursor.CurrentValue : -1);
                }
            }

            return map;
        }
        #endregion

        /// <summary>
        /// X category order depends on SortedBars, so that property is watched only when the X axis
        /// is the target.
        /// </summary>
        internal override void GetSortOrderTrigger(DocumentNode target, IList<Trigger> triggers)
        {
            if (ReferenceEquals(target, XAxis))
            {
                triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.SortedBars));
            }
        }

        /// <summary>
        /// When SortedBars is on, sorts the X categories using the Y axis's raw row mapper over the
        /// current view. Other targets, or a Y axis without a data column, leave the order
        /// unchanged.
        /// </summary>
        internal override void SetSortOrder(DocumentNode target, CategoryMapper rowMapper)
        {
            if (!ReferenceEquals(target, XAxis) || !SortedBars)
            {
                return;
            }

            // The raw Y row mapper is cast to ContinuousRowMapper, since Y here is a continuous
            // axis.
            var mapper = (ContinuousRowMapper) yAxis.RawRowMapper;
            if (mapper.DataColumn == null)
            {
                return;
            }
            RowMapperSorter.SortRowMapper(rowMapper, mapper, null, PlotDataModel.View);
        }

        internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
        {
            return preferenceManager.GetPreference<Elteno.Dxp.Application.UserPreferences.BarChartPreferences>();
        }

        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Chooses where the column names level goes, in priority order. An empty color axis comes
        /// first, then a categorical X without parameters. Otherwise, if no trellis is active,
        /// trellising switches to panels and the panel axis is used. If all of these fail, nothing
        /// changes.
        /// </summary>
        internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
        {
            if (ColorAxis.PlotExpression.IsEmpty)
            {
                ApplyColumnNamesOnAxis(ColorAxis);
                return;
            }
            if (XAxis.AxisMode == AxisMode.Categorical && !XAxis.IsParameterized)
            {
                ApplyColumnNamesOnAxis(XAxis);
                return;
            }
            if (!Trellis.IsTrellising)
            {
                Trellis.TrellisMode = TrellisMode.Panels;
                ApplyColumnNamesOnAxis(Trellis.PanelAxis);
            }
        }

        /// <summary>
        /// Uses the same priority as OnApplyColumnNamesLevel to decide which axis receives multiple
        /// selections.
        /// </summary>
        internal override void HandleMultipleSelectionsCore()
        {
            if (ColorAxis.PlotExpression.IsEmpty)
            {
                ApplySelectionsOnAxis(ColorAxis);
            }
            else if (XAxis.AxisMode == AxisMode.Categorical && !XAxis.IsParameterized)
            {
                ApplySelectionsOnAxis(XAxis);
            }
            else if (!Trellis.IsTrellising)
            {
                Trellis.TrellisMode = TrellisMode.Panels;
                ApplySelectionsOnAxis(Trellis.PanelAxis);
            }
        }

        /// <summary>
        /// Each panel callback builds its own layer, so no layer state carries over from one call
        /// to the next.
        /// </summary>
        internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanelLayoutInfo layoutInfo)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnLayoutPanel(viewContext, ctx, layoutInfo);
        }

        internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnRenderPanel(viewContext, ctx, panel, null);
        }

        internal override void LogRendering()
        {
            CorePerformanceCounters.Visualization.IncreaseBarChartRenderCount();
        }

        internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel, bool movedLabels)
        {
            // Labels are drawn only in the pass without moved labels.
            if (movedLabels)
            {
                return;
            }
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnRenderPanelLabels(viewContext, ctx, panel, null);
        }

        internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows, null);
        }

        internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel, Plot2dPickInfo pickInfo)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnPickPanel(viewContext, ctx, panel, pickInfo, null);
        }

        internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel,
            PointF point)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnActivatePanel(viewContext, ctx, panel, point, null);
        }

        internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();
            barChartLayer.OnPickNextPanel(viewContext, ctx, panel, pickInfo, null);
        }

        internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx,
            Plot2dPanel panel, Plot2dMarkInfo markInfo)
        {
            BarChartLayer barChartLayer = CreateBarChartLayer();

            barChartLayer.OnMarkPanel(viewContext, ctx, panel, markInfo, null);
        }

        /// <summary>
        /// The override comes only from the layer; the cursor builder argument is not passed on.
        /// </summary>
        internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
        {
            return CreateBarChartLayer().GetPlotDetailOverride(detailItem);
        }

        private BarChartLayer CreateBarChartLayer()
        {
            return new BarChartLayer(this);
        }

        #region Zoom
        /// <summary>
        /// Zoom is possible only when ZoomUtilities allows it for both X and Y.
        /// </summary>
        internal override bool CanZoom
        {
            get
            {
                return ZoomUtilities.CanZoom(xAxis, yAxis);
            }
        }

        internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
        {
            // If we are transposed we need to transpose the rectangle, since it is given from "outside" BarChartLayer we need to reverse the rectangle we get so that it is in the correct orientation.
            if (IsTransposed)
            {
                // Swapping coordinates and sizes maps a device rectangle to axis order; for
                // example, x 10, y 20, width 30, height 40 becomes x 20, y 10, width 40, height
                // 30.
                rectangle = new RectangleF(rectangle.Y, rectangle.X, rectangle.Height, rectangle.Width);
            }
            return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, xAxis, panel.YDeviceMapper, yAxis);
        }

        internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
        {
            // The point and factor are passed to ZoomUtilities together with both axes.
            ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, XAxis, YAxis);
        }
        #endregion

        #region IFittingModelHost Members

        /// <summary>
        /// Add or replace reference lines based on statistics
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void AddDefaultReferenceLines()
        {
            // Adds a default average line on the Y axis through the fitting model collection.
            fittingModels.AddDefaultAverageLine(yAxis);
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Adds error messages for Y scaling that clashes with stacking or shadow bars. Dual scales
        /// with stacked bars return at once, so no shadow-bar checks follow.
        /// </summary>
        internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
        {
            base.GeneratePlotMessagesCore(messages);

            var configuration = DataConfiguration;
            if (YAxis.IsDualScalesEnabled && IsPotentiallyStacked(configuration))
            {
                messages.Add(PlotMessage.Error(Resources.BarChartConfigurationError_DualScalesAndStackedBars));
                return;
            }
            // Individual scaling by color cannot be combined with stacked segments, since each
            // stack would mix scales.
            if (yAxis.IndividualScaling && IsPotentiallyStacked(configuration) && YAxis.IndividualScalingMode == IndividualScalingMode.Color)
            {
                messages.Add(PlotMessage.Error(Resources.BarChartConfigurationError_MultipleScalesAndStackedBars));
            }
            // With shadow bars, dual scales are reported first. Otherwise individual color scaling
            // is reported only for side-by-side bars.
            if (ShowShadowBars)
            {
                if (YAxis.IsDualScalesEnabled)
                {
                    messages.Add(PlotMessage.Error(Resources.BarChartConfigurationError_DualScalesAndShadowbars));
                }
                else if (yAxis.IndividualScaling && yAxis.IndividualScalingMode == IndividualScalingMode.Color && StackMode == StackMode.None)
                {
                    messages.Add(PlotMessage.Error(Resources.BarChartConfigurationError_MultipleScalesAndSideBySideBarsAndShadowbars));
                }
            }
        }

        [Protected]
        internal override bool OnConfigurePlot(PlotHeuristics heuristics)
        {
            heuristics.SetProperty("ColoringAvailable", !IsPotentiallyStacked(DataConfiguration));
            ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, Data, XAxis);
            return base.OnConfigurePlot(heuristics);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Describes the chart as X, Y and Color dimensions plus Labels and Stack flags, which
        /// InitFrom on another visualization can read.
        /// </summary>
        internal override DimensionDescriptionCollection GetDimensions()
        {
            var dimensions = new DimensionDescriptionCollection(Title);

            Action<Axis> swap = null;

            // The X dimension gets a delegate that flips Reversed on any ScaleAxis passed to it,
            // only for horizontal charts with a reversed X. Other axis types are ignored.
            if (Orientation == BarChartOrientation.Horizontal && XAxis.Reversed)
            {
                swap = delegate(Axis axis) { var a = axis as ScaleAxis; if (a != null) { a.Reversed = !a.Reversed; } };
            }

            var xDim = new DimensionDescription("X", XAxis, swap);
            dimensions.AddDimension(xDim);
            var yDim = new DimensionDescription("Y", YAxis);
            dimensions.AddDimension(yDim);
            var cDim = new DimensionDescription("Color", ColorAxis);
            dimensions.AddDimension(cDim);

            // Labels is true only for LabelVisibility.All; Stack is true for any mode other than
            // None.
            dimensions.AddFlag(new FlagDescription("Labels", LabelVisibility == LabelVisibility.All));
            dimensions.AddFlag(new FlagDescription("Stack", StackMode != StackMode.None));
            return dimensions;
        }

        /// <summary>
        /// Copies axes and flags from another visualization's dimensions. Returns false if the
        /// source describes none.
        /// </summary>
        internal override bool InitFrom(Visualization sourceVisualization)
        {
            base.InitFrom(sourceVisualization);

            var dimensions = sourceVisualization.GetDimensions();
            if (dimensions.Count == 0)
            {
                return false;
            }

            // Dimensions are recorded here as they are used, so later lookups do not hand the same
            // one out twice.
            var used = new List<DimensionDescription>();

            DimensionDescription xCatDim = null;

            // A continuous dimension named Measures goes to Y, and X then shows column names;
            // otherwise X takes a categorical dimension and Y a continuous one.
            var measuresDim = dimensions.GetContinuousDimension("Measures", used);
            if (measuresDim != null && measuresDim.Name == "Measures")
            {
                InitAxisFromDimension(YAxis, measuresDim, true, used);
                XAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
            }
            else
            {
                xCatDim = dimensions.GetCategoricalDimension("X", used);
                InitAxisFromDimension(XAxis, xCatDim, false, used);
                var yCatDim = dimensions.GetContinuousDimension("Y", used);
                InitAxisFromDimension(YAxis, yCatDim, true, used);
            }

            var colorDim = dimensions.GetDimension("Color", used);

            // If no Color dimension applies but X was taken from a dimension named Color, that
            // dimension is reused for color with an empty used list.
            if (!InitAxisFromDimension(ColorAxis, colorDim, false, used) && xCatDim != null && xCatDim.Name == "Color")
            {
                InitAxisFromDimension(ColorAxis, xCatDim, false, new List<DimensionDescription>());
            }

            var stackFlag = dimensions.GetFlag("Stack");
            if (stackFlag != null)
            {
                // A stack flag maps to Stack or None, never to hundred percent.
                StackMode = stackFlag.Flag ? Visuals.StackMode.Stack : Visuals.StackMode.None;
            }

            var labelsFlag = dimensions.GetFlag("Labels");
            if (labelsFlag != null)
            {
                LabelVisibility = labelsFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
            }

            // After multiple-scale settings are copied, individual scaling with dual scales or
            // color forces StackMode.None.
            ScaleAxis.TryCopyMultipleScaleSettings(sourceVisualization, this);
            if (YAxis.IndividualScaling && YAxis.IsDualScalesOrColor)
            {
                StackMode = StackMode.None;
            }
            return true;
        }
        #endregion

        #region Orientation conversions

        /// <summary>
        /// Change the orientation and perform heuristics updating the title, label settings etcs.
        /// </summary>
        /// <param name="newOrientation">The new orientation.</param>
        internal void ChangeOrientationAndPerformHeuristics(BarChartOrientation newOrientation)
        {
            // Changing orientation and resetting labels happen in one transaction; an equal
            // orientation does nothing.
            if (Orientation == newOrientation)
            {
                return;
            }

            Transactions.ExecuteTransaction(() =>
            {
                Orientation = newOrientation;
                BarChartLayer.ResetLabelsAfterOrientationChange(this);
            });
        }
        #endregion

        #region Transparency support
        [DoNotUseOutsideAssembly]
        internal override bool SupportsTransparencyCore()
        {
            // Transparency is always supported by this chart.
            return true;
        }
        #endregion

        internal override bool SupportsFilterRulesCore()
        {
            return true;
        }

        [DoNotUseOutsideAssembly]
        internal static Dictionary<int, int> ShadowYFeatureToMainYFeature(PlotDataModel plotDataModel, IDataAxis yAxis)
        {
            var yScaleTable = plotDataModel.GetContinuousScaleTable(yAxis);
            var yScaleShadowTable = plotDataModel.GetContinuousScaleShadowTable(yAxis);
            if (yScaleTable == null || yScaleShadowTable == null)
            {
                return null;
            }

            // The comparer keys arrays by content, so index tuples with equal values find each
            // other.
            var keyToRowMap = new Dictionary<int[], int>(new ArrayComparer<int>());
            var shadowToMainFeatureMap = new Dictionary<int, int>();

            var yScaleTableCursorBuilder = new DataRowCursorBuilder(yScaleTable);
            var yScaleShadowTableCursorBuilder = new DataRowCursorBuilder(yScaleShadowTable);
            var cursors = new List<ExpressionCursor<int>>();
            var shadowCursors = new List<ExpressionCursor<int>>();
            // A column pair is added only when the main table has the column; the shadow table is
            // then expected to have it too.
            Action<string> addCursors = columnName =>
            {
                if (!yScaleTable.TryGetColumn(columnName, out var table)) { return; }
                var shadowTable = yScaleShadowTable.GetColumn(columnName);
                cursors.Add(yScaleTableCursorBuilder.Create<int>(table));
                shadowCursors.Add(yScaleShadowTableCursorBuilder.Create<int>(shadowTable));
            };
            // Both cursor lists are filled in the same fixed order, so position j in a main key
            // matches position j in a shadow key.
            addCursors("Color_Index");
            addCursors("Panels_Index");
            addCursors("Pages_Index");
            addCursors("Rows_Index");
            addCursors("Columns_Index");

            if (cursors.Count != shadowCursors.Count)
            {
                return null;
            }

            // With no index columns there is nothing to match, and callers fall back to the raw
            // feature index.
            if (cursors.Count == 0) return null;

            using (var reader = yScaleTableCursorBuilder.Build())
            {
                var i = 0;
                while (reader.MoveNext())
                {
                    // A new array is made for each main row because it becomes a dictionary key;
                    // the shadow loop reuses one array since it is used only for lookup.
                    var indices = new int[cursors.Count];
                    for (var j = 0; j < cursors.Count; j++)
                    {
                        indices[j] = cursors[j].CurrentValue;
                    }
                    
                    keyToRowMap.Add(indices, i);
                    ++i;
                }
            }
            
            using (var reader = yScaleShadowTableCursorBuilder.Build())
            {
                var indices = new int[shadowCursors.Count];
                var i = 0;
                while (reader.MoveNext())
                {
                    for (var j = 0; j < shadowCursors.Count; j++)
                    {
                        indices[j] = shadowCursors[j].CurrentValue;
                    }

                    int mainFeature;
                    // Shadow rows without a main match are left out of the map, and callers skip
                    // them with ContainsKey.
                    if (keyToRowMap.TryGetValue(indices, out mainFeature))
                    {
                        shadowToMainFeatureMap.Add(i, mainFeature);
                    }
                    ++i;
                }
            }

            return shadowToMainFeatureMap;
        }

        /// <summary>
        /// Restores properties and child nodes, then fills stack mode, orientation and the segment
        /// flags by persisted version, before recreating the runtime relays.
        /// </summary>
        private BarChart(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.BarWidth, out barWidth);
            DeserializeProperty(info, context, PropertyNames.SortedBars, out sortedBars);
            DeserializeProperty(info, context, PropertyNames.ShowShadowBars, out showShadowBars);
            DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
            DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
            DeserializeProperty(info, context, (FontPropertyName) PropertyNames.LabelFont);
            DeserializeProperty(info, context, PropertyNames.LabelPercentageDecimalDigits, out labelPercentageDecimalDigits);

            // The persisted version is read once and picks the path for each property that was
            // added after the first format.
            var persistedVersion = GetPersistedVersion(info, context, typeof(BarChart));

            DeserializeProperty(info, context, PropertyNames.LabelCompleteBar, out labelCompleteBar);
            DeserializeProperty(info, context, PropertyNames.LabelSegments, out labelSegments);
            DeserializeProperty(info, context, PropertyNames.SegmentLabelInformationType, out segmentLabelInformationType);

            DeserializeProperty(info, context, PropertyNames.LabelOrientation, out labelOrientation);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferenceLines, out referenceLines);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, out fittingModels);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ErrorBarsLegendItem, out errorBarsLegendItem);

            // Before version 6.0 only a boolean was stored: true gives Stack100Percent and false
            // gives Stack.
            if (persistedVersion.IsLessThan(6, 0))
            {
                var hundredPercentBars = info.GetBoolean("HundredPercentBars");
                var stackOption = hundredPercentBars ? StackMode.Stack100Percent : StackMode.Stack;
                CreateProperty(PropertyNames.StackMode, out stackMode, stackOption);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.StackMode, out stackMode);
            }   

            // Documents older than version 8.0 have no orientation and get Vertical.
            if (persistedVersion.IsLessThan(8, 0))
            {
                CreateProperty(PropertyNames.Orientation, out orientation, BarChartOrientation.Vertical);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.Orientation, out orientation);
            }

            if (persistedVersion.IsLessThan(21, 0))
            {
                // These properties were introduced after some versions were released,
                // so they will be un-initialized on loading of older documents.
                // They should be set to the default values.
                CreateProperty(PropertyNames.SortSegmentsBySize, out sortSegmentsBySize, false);
                CreateProperty(PropertyNames.ReverseSegmentOrder, out reverseSegmentOrder, true);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.SortSegmentsBySize, out sortSegmentsBySize);
                DeserializeProperty(info, context, PropertyNames.ReverseSegmentOrder, out reverseSegmentOrder);
            }
            // Relays are not persisted, so they are rebuilt after every field is restored.
            InitRuntimeProperties();
        }

        /// <summary>
        /// After the base, forces the Y axis to support multiple scalings and time spans and the X
        /// axis to support complex values, whatever the loaded version.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            yAxis.Configuration.SupportsMultipleScalings = true;
            yAxis.Configuration.SupportsTimeSpan = true;
            xAxis.Configuration.SupportsComplex = true;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Scalar properties are written through SerializeProperty; the four axis and detail
            // nodes go in by literal keys that must match PrivatePropertyNames for loading.
            SerializeProperty(info, context, barWidth);
            SerializeProperty(info, context, sortedBars);
            SerializeProperty(info, context, showShadowBars);
            SerializeProperty(info, context, maxNumberOfLabels);
            SerializeProperty(info, context, labelVisibility);
            SerializeProperty(info, context, (FontPropertyName) PropertyNames.LabelFont);
            SerializeProperty(info, context, labelOrientation);
            SerializeProperty(info, context, labelPercentageDecimalDigits);
            SerializeProperty(info, context, sortSegmentsBySize);
            SerializeProperty(info, context, reverseSegmentOrder);

            info.AddValue("X", xAxis, typeof(ScaleAxis));
            info.AddValue("Y", yAxis, typeof(ScaleAxis));
            info.AddValue("Color", colorAxis, typeof(ColorAxis));
            info.AddValue("Details", details, typeof(BarChartDetails));

            SerializeProperty(info, context, labelCompleteBar);
            SerializeProperty(info, context, labelSegments);
            SerializeProperty(info, context, segmentLabelInformationType);

            // Reference lines go in under a literal key too, while fitting models and the
            // error-bars legend item use the read-only property helpers.
            info.AddValue("ReferenceLines", referenceLines);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, fittingModels);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ErrorBarsLegendItem, errorBarsLegendItem);
            // Stack mode and orientation are always written, so documents saved here load through
            // the newer branches of the serialization constructor.
            SerializeProperty(info, context, stackMode);
            SerializeProperty(info, context, orientation);
        }

        #region IFittingModelVisualization Members

        /// <summary>
        /// Bar charts provide no shape axis and no line features to fitting models.
        /// </summary>
        ShapeAxis IFittingModelHost.ShapeAxis => null;
        IEnumerable<string> IFittingModelHost.LineFeatures => null;
        bool IFittingModelHost.IsTransposed => IsTransposed;

        #endregion

        #region IColorRuleVisualization Members
        /// <summary>
        /// Color rules are evaluated per trellis panel and may use multiple color scales, but not
        /// per column and not on text.
        /// </summary>
        bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn => false;

        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis => true;

        bool IColorRuleVisualization.SupportsSetColorOnText => false;

        bool IColorRuleVisualization.SupportsMultipleColorScales => true;

        /// <summary>
        /// The color axis coloring is the only coloring offered for rules.
        /// </summary>
        IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
        {
            yield return colorAxis.Coloring;
        }
        #endregion
        #region IBarChart Members
        ColorEffect IBarChart.MarkedEffect => MarkedColorEffect;

        ColorEffect IBarChart.GetUnmarkedEffect(Box box)
        {
            return GetUnmarkedColorEffect(box);
        }

        ColorEffect IBarChart.GetMarkedOutlineEffect(Box box)
        {
            return GetMarkedOutlineColorEffect(box);
        }
        /// <summary>
        /// Evaluated against the current DataConfiguration on every access, so results follow the
        /// latest axis changes.
        /// </summary>
        bool IBarChart.IsPotentiallyStacked => IsPotentiallyStacked(DataConfiguration);

        bool IBarChart.OneSegmentPerBar => OneSegmentPerBar(DataConfiguration);

        bool IBarChart.IsHorizontal => Orientation == BarChartOrientation.Horizontal;

        Details IBarChart.Details => Details;
        PlotDataModel IBarChart.PlotDataModel => PlotDataModel;
        ColorAxis IBarChart.ColorAxis => ColorAxis;
        /// <summary>
        /// Null when the color axis row mapper is not a CategoryMapper.
        /// </summary>
        ICategoricalRowMapper IBarChart.SeriesMapper => ColorAxis.RowMapper as CategoryMapper;
        #endregion

        #region IScaleAxisHost implementation
        /// <summary>
        /// Only the Y axis aligns the origin of automatic ranges, with no features excluded.
        /// </summary>
        bool IScaleAxisHost.GetAlignOriginOfAutomaticRanges(ScaleAxisBase scaleAxisBase, out IndexSet featuresToExclude)
        {
            featuresToExclude = null;
            return YAxis.Equals(scaleAxisBase);
        }

        bool IScaleAxisHost.IsTransposed => IsTransposed;
        #endregion

        /// <summary>
        /// Delegates to the layer helper, which decides from this chart's settings.
        /// </summary>
        internal bool SupportsBarWidthWithCurrentSettings => BarChartLayer.SupportsBarWidthWithCurrentSettings(this);

        /// <summary>
        /// Base properties come first, then gridlines, zoom, transparency, orientation, layout, bar
        /// width and shadow indication, in that order.
        /// </summary>
        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (var item in base.GetConfigurableProperties())
            {
                yield return item;
            }

            yield return XyPlotGridlinesConfiguration<BarChart>.Create(this);

            yield return XyPlotZoomConfiguration<BarChart>.Create(this);

            yield return VisualizationTransparencyConfiguration.Create(this);

            yield return BarChartOrientationConfiguration.Create(this);

            yield return BarChartLayoutConfiguration.Create(this);

            yield return BarChartBarWidthConfiguration.Create(this);

            yield return ShadowIndicationConfiguration.Create(this);
        }
    }
}
