using System;
using Shape = Elteno.Dxp.Application.Visuals.Components.Shape;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
namespace Elteno.Dxp.Application.Visuals {
/// <summary>
/// Persistence version 31 and the two field-added markers (version 21 for DrawingOrder, 31 for
/// MarkerRotation) match the version branches in the deserialization constructor, which create
/// default axes when an older document lacks those fields.
/// </summary>
[Serializable]
[PersistenceVersion(31, 0)]
[PersistenceCompatibilityFieldAddedAttribute(21, 0, "DrawingOrder", typeof(OrderByAxis))]
[PersistenceCompatibilityFieldAddedAttribute(31, 0, "MarkerRotation", typeof(MarkerRotationAxis))]
internal sealed class ScatterLayer : DocumentNode
{
    /// <summary>
    /// Property keys that other code uses to read, trigger on or persist this layer's settings; the
    /// class is abstract with a protected constructor, so it only serves as a container of static
    /// keys.
    /// </summary>
    public new abstract class PropertyNames : DocumentNode.PropertyNames {
        protected PropertyNames() {
        }
        public static readonly PropertyName LabelFont = new FontPropertyName(nameof (LabelFont), FontCategory.OtherLabels);
        public static readonly PropertyName LabelImageSize = CreatePropertyName(nameof (LabelImageSize));
        public static readonly PropertyName LabelVisibility = CreatePropertyName(nameof (LabelVisibility));
        public static readonly PropertyName MarkerClass = CreatePropertyName(nameof (MarkerClass));
        public static readonly PropertyName MarkerLabelLayout = CreatePropertyName(nameof (MarkerLabelLayout));
        public static readonly PropertyName MarkerSize = CreatePropertyName(nameof (MarkerSize));
        public static readonly PropertyName AdjustMarkerSizeToZoomLevel = CreatePropertyName(nameof (AdjustMarkerSizeToZoomLevel));
        public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName(nameof (MaxNumberOfLabels));
        public static readonly PropertyName ShowEmptyLabels = CreatePropertyName(nameof (ShowEmptyLabels));
        public static readonly PropertyName ShowStraightLineFit = CreatePropertyName(nameof (ShowStraightLineFit));
        public static readonly PropertyName XJitter = CreatePropertyName(nameof (XJitter));
        public static readonly PropertyName YJitter = CreatePropertyName(nameof (YJitter));
        internal static readonly PropertyName MovedLabels = CreatePropertyName(nameof (MovedLabels));
        /// <summary>
        /// The persisted and looked-up key is the string "ValueRenderer", not the member name, so
        /// renaming the member does not change what documents store.
        /// </summary>
        internal static readonly PropertyName ValueRendererSettings = CreatePropertyName("ValueRenderer");
    }
    /// <summary>
    /// Keys for the sub-nodes (axes, label column, line connection, pie marker, reference lines)
    /// that are exposed only through read-only properties and are serialized under these names.
    /// </summary>
    private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
        protected PrivatePropertyNames() {
        }
        public static readonly PropertyName Color = CreatePropertyName(nameof (Color));
        public static readonly PropertyName LabelColumn = CreatePropertyName(nameof (LabelColumn));
        public static readonly PropertyName LineConnection = CreatePropertyName(nameof (LineConnection));
        public static readonly PropertyName Marker = CreatePropertyName(nameof (Marker));
        public static readonly PropertyName PieMarker = CreatePropertyName(nameof (PieMarker));
        public static readonly PropertyName ReferenceLines = CreatePropertyName(nameof (ReferenceLines));
        public static readonly PropertyName Shape = CreatePropertyName(nameof (Shape));
        public static readonly PropertyName Size = CreatePropertyName(nameof (Size));
        public static readonly PropertyName X = CreatePropertyName(nameof (X));
        public static readonly PropertyName Y = CreatePropertyName(nameof (Y));
        public static readonly PropertyName DrawingOrder = CreatePropertyName(nameof (DrawingOrder));
        public static readonly PropertyName MarkerRotation = CreatePropertyName(nameof (MarkerRotation));
    }
    /// <summary>
    /// Cap on MaxNumberOfLabels while FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels is on.
    /// </summary>
    public const int MaxNumberOfLabelsUpperLimit = 3000;
    /// <summary>
    /// Lower cap used while that toggle is off, and also the value written for MaxNumberOfLabels
    /// when persisting to a version below 33.
    /// </summary>
    public const int MaxNumberOfLabelsUpperLimitPre712 = 200;
    /// <summary>
    /// Each UndoableProperty here is registered through CreateProperty in the constructor or
    /// restored through DeserializeProperty; the public wrappers validate input and then write
    /// .Value.
    /// </summary>
    private readonly UndoableProperty<float> markerSize;
    private readonly UndoableProperty<bool> adjustMarkerSizeToZoomLevel;
    private readonly UndoableProperty<double> xJitter;
    private readonly UndoableProperty<double> yJitter;
    private readonly UndoableProperty<MarkerClass> markerClass;
    private readonly UndoableProperty<int> maxNumberOfLabels;
    private readonly UndoableProperty<LabelVisibility> labelVisibility;
    /// <summary>
    /// Holds the label expression; ClearDataReferences empties it by setting its Expression to an
    /// empty string.
    /// </summary>
    private readonly LabelColumn labelColumn;
    /// <summary>
    /// Label positions passed to PerformLayout in OnLayoutPanelLabels; an internal event handler
    /// clears them when the axes or trellis change, and they are not persisted for fragment or
    /// persistence serialization.
    /// </summary>
    private readonly MovedLabelCollection movedLabels;
    private readonly UndoableProperty<float> labelImageSize;
    private readonly UndoableProperty<MarkerLabelLayout> labelLayout;
    private readonly UndoableProperty<bool> showEmptyLabels;
    private readonly ScaleAxis xAxis;
    private readonly ScaleAxis yAxis;
    private readonly OrderByAxis drawingOrderAxis;
    /// <summary>
    /// Own color axis, used only for Simple and Tile markers; Chart markers color through
    /// pieMarker.ColorAxis, which is why callers go through the ColorAxis property and RawColorAxis
    /// exists for direct access.
    /// </summary>
    private readonly ColorAxis colorAxis;
    private readonly SizeAxis sizeAxis;
    private readonly GroupByAxis markerByAxis;
    private readonly ShapeAxis markerShapeAxis;
    private readonly MarkerRotationAxis markerRotationAxis;
    private readonly LineConnection lineConnection;
    private readonly PieMarker pieMarker;
    private readonly UndoableProperty<bool> showStraightLineFit;
    private readonly ReferenceLines referenceLines;
    /// <summary>
    /// Settings of the renderer that turns label values into text, links or images;
    /// OnLayoutPanelLabels picks its code path from the concrete type stored here.
    /// </summary>
    private readonly UndoableProperty<ValueRendererSettings> labelRendererSettings;
    /// <summary>
    /// Creates a layer whose X and Y axes have no error bar configuration.
    /// </summary>
    internal ScatterLayer()
        : this(ErrorBarConfiguration.None, ErrorBarConfiguration.None)
    {
    }

    /// <summary>
    /// Registers every property with its default value: marker size 3.5, no jitter, Simple markers,
    /// at most 100 labels, labels for all rows and a label image size of 10 percent.
    /// </summary>
    internal ScatterLayer(ErrorBarConfiguration errorBarsX, ErrorBarConfiguration errorBarsY
    ) {
        CreateProperty(PropertyNames.MarkerSize, out markerSize, 3.5f);
        CreateProperty(PropertyNames.AdjustMarkerSizeToZoomLevel, out adjustMarkerSizeToZoomLevel, false);
        CreateProperty(PropertyNames.XJitter, out xJitter, 0.0);
        CreateProperty(PropertyNames.YJitter, out yJitter, 0.0);

        // X is a single-scaling axis drawn at the bottom; the error bar configuration passed in
        // decides whether XAxis.HasErrorBars is true.
        CreateReadOnlyProperty(PrivatePropertyNames.X,
                               new ScaleAxis("X", AxisConfiguration.GeneralSingleAxis(true), Alignment.Bottom, errorBarsX), out xAxis);

        // Y differs from X in allowing multiple scalings and being drawn on the left.
        CreateReadOnlyProperty(PrivatePropertyNames.Y,
                               new ScaleAxis("Y", AxisConfiguration.GeneralMultipleScalingsAxis(true),  Alignment.Left, errorBarsY), out yAxis);
        
        CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out colorAxis);
        CreateReadOnlyProperty(PrivatePropertyNames.Size, new SizeAxis("Size"), out sizeAxis);
        CreateReadOnlyProperty(PrivatePropertyNames.Marker, new GroupByAxis("Marker"), out markerByAxis);
        // The marker-by axis shows its legend item by default; Init later sets its localized
        // title.
        markerByAxis.LegendItem.Visible = true;
        CreateReadOnlyProperty(PrivatePropertyNames.Shape, new ShapeAxis("Shape"), out markerShapeAxis);
        CreateReadOnlyProperty(PrivatePropertyNames.DrawingOrder, new OrderByAxis("DrawingOrder"), out drawingOrderAxis);
        CreateReadOnlyProperty(PrivatePropertyNames.MarkerRotation, new MarkerRotationAxis("Rotation"), out markerRotationAxis);
        CreateReadOnlyProperty(PrivatePropertyNames.LineConnection, new LineConnection(), out lineConnection);
        CreateReadOnlyProperty(PrivatePropertyNames.PieMarker, new PieMarker(), out pieMarker);
        CreateProperty(PropertyNames.MarkerClass, out markerClass, Elteno.Dxp.Application.Visuals.MarkerClass.Simple);
        CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
        CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Elteno.Dxp.Application.Visuals.LabelVisibility.All);
        // An empty label expression means LabelColumn.Column is null until one is set, and
        // OnLayoutPanelLabels then produces no labels.
        CreateReadOnlyProperty(PrivatePropertyNames.LabelColumn, new LabelColumn(string.Empty), out labelColumn);
        CreateProperty(PropertyNames.ShowStraightLineFit, out showStraightLineFit, false);
        CreateReadOnlyProperty(PrivatePropertyNames.ReferenceLines, new ReferenceLines(), out referenceLines);
        CreateReadOnlyProperty(PropertyNames.MovedLabels, new MovedLabelCollection(), out movedLabels);
        // Labels start with the default text renderer settings, so OnLayoutPanelLabels takes its
        // plain-text path until SetLabelRenderer changes them.
        CreateProperty(PropertyNames.ValueRendererSettings, out labelRendererSettings,
                       new DefaultValueRendererFactory().CreateRendererSettings());
        CreateProperty(PropertyNames.LabelImageSize, out labelImageSize, 10f);
        CreateProperty(PropertyNames.MarkerLabelLayout, out labelLayout, MarkerLabelLayout.Auto);
        CreateProperty(PropertyNames.ShowEmptyLabels, out showEmptyLabels, false);
    }

    /// <summary>
    /// Hands both scale axes and the owning trellis to ScaleAreaBase so the view context can set up
    /// the coordinate mapping for this layer.
    /// </summary>
    internal void InitViewContext(Plot2dViewContext viewContext) {
        ScaleAreaBase.InitViewContext(viewContext, xAxis, yAxis, TrellisVisualization.Trellis);
    }

    internal void Init() {
        // Sets the legend title of the marker-by axis from localized resources.
        markerByAxis.LegendItem.SetTitle(Resources.DisplayName_Marker);
    }

    /// <summary>
    /// Registers the document changes after which the plot data built by ConfigurePlotData, AddAxes
    /// and AddExpressionColumns must be rebuilt.
    /// </summary>
    internal void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
        triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.MarkerClass));
        // Subtree triggers react to a data-configuration change on any Axis or ExpressionColumn
        // below this node, which covers the X, Y, color, size, shape and pie axes without listing
        // them.
        triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (Axis), Axis.PropertyNames.DataConfiguration));
        triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
        triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (ScaleAxis), Axis.PropertyNames.FeatureMapDefinition));
        triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));
        triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.LabelVisibility));
        // Reversing the drawing order changes the sort direction chosen in ConfigurePlotData, so
        // it also rebuilds the data.
        triggers.Add(Trigger.CreatePropertyTrigger(DrawingOrderAxis, OrderByAxis.PropertyNames.Reversed));
        PieMarker.Details.ConfigurePlotDataTriggers(triggers);
        // Error bar triggers are added only for axes that have an error bar configuration,
        // matching the conditions in AddAxes.
        if (XAxis.HasErrorBars) {
            XAxis.ErrorBars.ConfigurePlotDataTriggers(triggers);
        }
        if (YAxis.HasErrorBars) {
            YAxis.ErrorBars.ConfigurePlotDataTriggers(triggers);
        }
        // Y may carry several individually scaled expressions, whose settings also reshape the
        // plot data.
        YAxis.ConfigureMultipleScalesPlotDataTriggers(triggers);
    }

    /// <summary>
    /// Fills the plot data builder for this layer: streaming support, the Y feature map and indexed
    /// scalings, inner-row aggregation for pie markers, and sorting by drawing order.
    /// </summary>
    internal void ConfigurePlotData(TrellisVisualization owner, PlotDataConfigurationBuilder conf, bool useCoordinateAxes) {
        // Pie markers need inner rows, so unless streaming is allowed everywhere they either make
        // the configuration an error (streaming table) or turn streaming support off.
        if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Chart && !FeatureToggles.AllowStreamingEverywhere) {
            var dataTable = owner.Data.DataTableReference;
            if (dataTable != null && dataTable.IsContinuousStreaming) {
                // The error text differs depending on whether the layer sits inside a PieChart
                // visualization.
                bool inPieChart = Context.GetAncestor<Visualization>() is PieChart;
                conf.Error = inPieChart ? Resources.ConfigurationError_Streaming_PieChartNotSupported : Resources.ConfigurationError_Streaming_PiesNotSupported;
                // Returning here leaves the builder with only the error, with no feature map,
                // inner aggregation or sorting configured.
                return;
            } else {
                // On a table that does not stream, Chart markers still disable streaming support
                // and configuration goes on.
                conf.SupportsStreaming = false;
            }
        }
        // The feature map and indexed scaling properties apply only when X and Y are used as
        // coordinate axes.
        if (useCoordinateAxes) {
            var featureMapDefinition = YAxis.FeatureMapDefinition;
            if (featureMapDefinition != null) {
                conf.AddFeatureMapDefinition(featureMapDefinition);
            }
            var scalingAxes = new List<IDataAxis>();
            // Collects the axes that need individual Y scalings, including the color axis that
            // matches the current marker class and the trellis axes.
            YAxis.AddIndividualScalingAxes(scalingAxes, ColorAxis, owner.Trellis);
            YAxis.ConfigureIndexedProperties(conf, scalingAxes);
        }
        var mc = MarkerClass;
        // chart markers shows color per row, so we must aggregate inner rows to have some effect when switching between simple and chart.
        if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
            // HasInner provides the inner view that FindPieRows reads to find which inner rows
            // form each pie.
            conf.HasInner = true;
            conf.AggregateInner = true;
        }
        // With Chart markers the rows are sorted by color first, so the drawing-order sort only
        // orders rows that share a color.
        if (IsDrawingOrderOn) {
            if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
                conf.AddSorting(ColorAxis, SortOrder.Ascending);
            }
            // Ascending by the drawing-order expression, or descending when that axis is Reversed.
            conf.AddSorting(DrawingOrderAxis.DataConfiguration, DrawingOrderAxis.Reversed ? SortOrder.Descending : SortOrder.Ascending);
        }

    }

    /// <summary>
    /// Returns false only for the marker-by axis, so that axis gets no generated category column;
    /// every other axis gets one.
    /// </summary>
    internal bool GenerateCategoryColumn(IDataAxis axis) {
        if (axis == MarkerByAxis) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The label expression column is always requested, even when empty; pie detail columns are
    /// requested only for Chart markers.
    /// </summary>
    internal void AddExpressionColumns(IList<IExpressionColumn> columns) {
        columns.Add(LabelColumn.DataConfiguration);
        if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
            PieMarker.Details.AddExpressionColumns(columns);
        }
    }

    /// <summary>
    /// Lists the axes whose expressions become columns of the plot data; the set depends on
    /// coordinate-axis use, tile mode and marker class.
    /// </summary>
    internal void AddAxes(IList<IDataAxis> axes, bool useCoordinateAxes) {
        if (useCoordinateAxes) {
            axes.Add(XAxis.DataConfiguration);
            axes.Add(YAxis.DataConfiguration);
        }
        // Tiles have no size dimension, so the size axis is left out in Tile mode.
        if (!IsTiledMarkersOn) {
            axes.Add(SizeAxis.DataConfiguration);
        }
        axes.Add(MarkerByAxis.DataConfiguration);
        axes.Add(drawingOrderAxis.DataConfiguration);
        axes.Add(LineConnection.ConnectionAxis);
        axes.Add(LineConnection.OrderAxis);
        
        // Simple markers use color, shape and rotation; Tile markers use only color; Chart and any
        // other value use the pie's color and sector-size axes instead of the layer's own color
        // axis.
        switch (MarkerClass) {
            case Elteno.Dxp.Application.Visuals.MarkerClass.Simple:
                axes.Add(ColorAxis.DataConfiguration);
                axes.Add(ShapeAxis.DataConfiguration);
                axes.Add(MarkerRotationAxis.DataConfiguration);
                break;
            case Elteno.Dxp.Application.Visuals.MarkerClass.Tile:
                axes.Add(ColorAxis.DataConfiguration);
                break;
            default:
                axes.Add(PieMarker.ColorAxis.DataConfiguration);
                axes.Add(PieMarker.SectorSizeAxis.DataConfiguration);
                break;
        }

        // Error bar expressions are added only when the axis has an error bar configuration.
        if (XAxis.HasErrorBars) {
            XAxis.ErrorBars.AddAxes(axes);
        }

        if (YAxis.HasErrorBars) {
            YAxis.ErrorBars.AddAxes(axes);
        }
    }

    /// <summary>
    /// Rule-definition data depends on the marker class because ColorAxis switches between the
    /// layer's and the pie's color axis.
    /// </summary>
    internal void ConfigureDerivedPlotDataTriggers(IList<Trigger> triggers) {
        triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.MarkerClass));
        ColorAxis.ConfigureRuleDefinitionTriggers(triggers);
    }

    /// <summary>
    /// Builds the color rule definitions of whichever color axis the current marker class uses, per
    /// trellis.
    /// </summary>
    internal void ConfigureDerivedPlotData(RuleDefinitionConfigurationBuilder conf, Trellis trellis) {
        ColorAxis.ConfigureRuleDefinitions(conf, trellis);
    }

    /// <summary>
    /// Adds one axis detail item each for marker-by, shape, color, size, rotation, X and Y; the
    /// color item wraps the raw color axis even for Chart markers.
    /// </summary>
    internal void AddDetails(TrellisVisualization plot) {
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(markerByAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(markerShapeAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(colorAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(sizeAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(markerRotationAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(xAxis));
        plot.GetDetails().Items.AddNamedItem(new AxisDetailItem(yAxis));
    }

    [DoNotUseOutsideAssembly]
    internal void ClearDataReferences() {
        XAxis.ClearDataReferences();
        YAxis.ClearDataReferences();
        DrawingOrderAxis.ClearDataReferences();
        MarkerRotationAxis.ClearDataReferences();
        SizeAxis.ClearDataReferences();
        MarkerByAxis.ClearDataReferences();
        LabelColumn.Expression = string.Empty;
        ColorAxis.ClearDataReferences();
        ShapeAxis.ClearDataReferences();
        PieMarker.ColorAxis.ClearDataReferences();
        PieMarker.SectorSizeAxis.ClearDataReferences();
        PieMarker.Details.ClearDataReferences();
        LineConnection.ConnectionAxis.ClearDataReferences();
        LineConnection.OrderAxis.ClearDataReferences();
    }

    /// <summary>
    /// Gets or sets the default marker size, between 0 and 100.
    /// </summary>
    public float MarkerSize {
        // Both the marker size and the zoom adjustment feed CalculateSizeRange, which gives the
        // pixel size range used for drawing, culling and margins.
        get { return markerSize.Value; }

        set {
            // Rejects values outside 0 to 100 before storing.
            Robustness.ValidateArgumentRange("value", 0.0, 100.0, value);
            markerSize.Value = value;
        }
    }

    /// <summary>
    /// Gets or sets whether the marker sizes should be scaled according to the zoom-level or not. This property is only used for
    /// scatter plots with geographic coordinate reference systems.
    /// </summary>
    public bool AdjustMarkerSizeToZoomLevel {
        // Read by CalculateSizeRange, which applies it only when a map chart view context with a
        // non-negative scale step exists.
        get { return adjustMarkerSizeToZoomLevel.Value; }

        set {
            adjustMarkerSizeToZoomLevel.Value = value;
        }
    }

    /// <summary>
    /// Gets or sets XJitter value (0 &lt;= X &lt;= 0.5)
    /// </summary>
    public double XJitter {
        // Used as a fraction of the panel: 0.1 on a 400-pixel-wide panel widens culling and pick
        // rectangles by 40 pixels on each side, and the jitter table spreads markers within the
        // inner bounds.
        get { return xJitter.Value; }

        set {
            // Rejects values outside 0 to 0.5; the error names the argument "XJitter".
            Robustness.ValidateArgumentRange("XJitter", 0.0, 0.5, value);
            xJitter.Value = value;
        }
    }

    /// <summary>
    /// Gets or sets YJitter value (0 &lt;= Y &lt;= 0.5)
    /// </summary>
    public double YJitter {
        // Same as XJitter but vertical; the culling rectangles grow by YJitter times the panel
        // height.
        get { return yJitter.Value; }

        set {
            Robustness.ValidateArgumentRange("YJitter", 0.0, 0.5, value);
            yJitter.Value = value;
        }
    }

    /// <summary>
    /// Gets the X axis.
    /// </summary>
    public ScaleAxis XAxis {
        // Created once in the constructor and never replaced, so callers may keep the reference.
        get { return xAxis; }
    }

    /// <summary>
    /// Gets the Y axis.
    /// </summary>
    public ScaleAxis YAxis {
        get { return yAxis; }
    }

    /// <summary>
    /// Gets the drawing order axis.
    /// </summary>
    public OrderByAxis DrawingOrderAxis {
        get { return drawingOrderAxis; }
    }

    /// <summary>
    /// Gets the marker rotation axis.
    /// </summary>
    public MarkerRotationAxis MarkerRotationAxis {
        get { return markerRotationAxis; }
    }

    /// <summary>
    /// Gets the color axis.
    /// </summary>
    public ColorAxis ColorAxis {
        // Chooses the color axis by marker class, so AddAxes, color cursors, rule definitions and
        // GetService all follow a marker class change without further code.
        get {
            switch (MarkerClass) {
                case Elteno.Dxp.Application.Visuals.MarkerClass.Simple:
                case Elteno.Dxp.Application.Visuals.MarkerClass.Tile:
                    // Simple markers and tiles color themselves through the layer's own axis.
                    return colorAxis;
                case Elteno.Dxp.Application.Visuals.MarkerClass.Chart:
                default:
                    // Chart, and any value not listed, uses the pie marker's color axis.
                    return pieMarker.ColorAxis;
            }
        }
    }

    /// <summary>
    /// The plot axis of this visualization that configures coloring.
    /// </summary>
    [DoNotUseOutsideAssembly()]
    internal ColorAxis RawColorAxis {
        // Returns the layer's own color axis whatever the marker class is.
        get { return colorAxis; }
    }

    /// <summary>
    /// Gets the size axis.
    /// </summary>
    public SizeAxis SizeAxis {
        // For Simple and Chart markers this axis sizes them when enabled; Tile markers ignore it.
        get { return sizeAxis; }
    }

    /// <summary>
    /// Gets the marker by axis.
    /// </summary>
    /// <value>The marker by axis.</value>
    public GroupByAxis MarkerByAxis {
        // When its expression contains a row number, AggregationEnabled is false for non-pie
        // markers.
        get { return markerByAxis; }
    }

    /// <summary>
    /// Gets the marker shape axis.
    /// </summary>
    public ShapeAxis ShapeAxis {
        get { return markerShapeAxis; }
    }

    /// <summary>
    /// Gets the line connection.
    /// </summary>
    public LineConnection LineConnection {
        get { return lineConnection; }
    }

    /// <summary>
    /// Gets or sets the marker class for the Scatter plot
    /// </summary>
    public MarkerClass MarkerClass {
        // Changing it fires MarkerClassChanged, which enables or disables the pie marker and
        // copies a categorical color expression to it.
        get { return markerClass.Value; }

        set {
            // Rejects values that are not defined members of the MarkerClass enum.
            Robustness.ValidateEnum("MarkerClass", typeof(MarkerClass), value);
            markerClass.Value = value;
        }
    }

    /// <summary>
    /// Gets the pie marker
    /// </summary>
    public PieMarker PieMarker {
        get { return pieMarker; }
    }

    /// <summary>
    /// Gets or sets the maximum number of labels to be displayed in the plot. 
    /// By default, this property has the value 100. 
    /// If this value is set to zero, then no labels are displayed at all.
    /// The value is limited to <see cref="ScatterLayer.MaxNumberOfLabelsUpperLimit"/>.
    /// </summary>
    public int MaxNumberOfLabels {
        // With the toggle off the getter clamps even a stored value: a stored 3000 reads back as
        // 200.
        get {
            if (FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels == false) {
                return Math.Min(ScatterLayer.MaxNumberOfLabelsUpperLimitPre712, maxNumberOfLabels.Value);
            } else {
                return maxNumberOfLabels.Value;
            }
        }

        set {
            // Negative counts are rejected; zero is stored and makes the label loops add nothing.
            Robustness.ValidateArgumentNotNegative("MaxNumberOfLabels", value);
            var upperLimit = FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels
                                 ? ScatterLayer.MaxNumberOfLabelsUpperLimit
                                 : ScatterLayer.MaxNumberOfLabelsUpperLimitPre712;
            // Example: setting 5000 with the toggle on stores 3000, and with it off stores 200.
            maxNumberOfLabels.Value = Math.Min(upperLimit, value);
        }
    }

    /// <summary>
    /// Gets or sets whether to show straight line fit information or not
    /// </summary>
    public bool ShowStraightLineFit {
        // Plain flag; it only decides whether straight-line fit information is shown.
        get { return showStraightLineFit.Value; }

        set {
            showStraightLineFit.Value = value;
        }
    }

    /// <summary>
    /// Gets or sets the label visibility.
    /// </summary>
    public LabelVisibility LabelVisibility {
        // OnLayoutPanelLabels reads this: All labels every panel row, Marked labels only marked
        // rows, and any other value produces no labels.
        get { return labelVisibility.Value; }

        set {
            // Rejects values that are not defined members of the LabelVisibility enum.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateEnum("LabelVisibility", typeof(LabelVisibility), value);
            labelVisibility.Value = value;
        }
    }
    
    /// <summary>
    /// Gets or sets the font information used to render labels.
    /// </summary>
    public FontInfo? LabelFontInfo {
        get {
            // Returns the stored nullable font of this node itself, unlike LabelFontMetadata,
            // which resolves it through the trellis panel content model.
            return GetNullableProperty((FontPropertyName)PropertyNames.LabelFont);
        }

        set {
            Robustness.ValidateArgumentNotNull("value", value);
            // Both fonts are set inside one transaction, so the layer and its pie labels change
            // together.
            Transactions.ExecuteTransaction(delegate {
                SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, value);
                pieMarker.VisualAttributes.SetNullableProperty((FontPropertyName)PieChartVisualAttributes.PropertyNames.LabelFont, value);
            });
        }
    }

    /// <summary>
    /// Gets or sets the font used to render labels.
    /// </summary>
    public SfFont LabelFont {
        // Goes through LabelFontMetadata, so the font used for drawing is the one resolved for
        // trellis panel content.
        get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
        set {
            Robustness.ValidateArgumentNotNull("value", value);
            // Converting to metadata and using the LabelFontMetadata setter also updates the pie
            // marker's label font.
            LabelFontMetadata = new FontInfo(value).ToMetadata();
        }
    }
    
    /// <summary>
    /// Gets or sets the label font as font metadata. Setting it also updates the label font of the pie markers.
    ///</summary>
    public FontMetadata LabelFontMetadata {
        get {
            // Resolves the label font through the TrellisPanelContent containment model and
            // returns its metadata.
            return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata();
        }
        set {
            Robustness.ValidateArgumentNotNull("value", value);
            // The layer font and the pie marker's label font metadata are written in one
            // transaction.
            Transactions.ExecuteTransaction(delegate {
                this.SetFont(PropertyNames.LabelFont, value.ToFontInfo());
                pieMarker.VisualAttributes.LabelFontMetadata = value;
            });
        }
    }

    /// <summary>
    /// Gets the label column.
    /// </summary>
    public LabelColumn LabelColumn {
        get { return labelColumn; }
    }

    /// <summary>
    /// Gets the reference lines.
    /// </summary>
    public ReferenceLines ReferenceLines {
        get { return referenceLines; }
    }

    /// <summary>
    /// Gets or sets if empty labels are to be shown.
    /// </summary>
    internal bool ShowEmptyLabels {
        // When true, OnLayoutPanelLabels also adds labels whose value is null or an empty string.
        get {
            return showEmptyLabels.Value;
        }

        set {
            showEmptyLabels.Value = value;
        }
    }

    /// <summary>
    /// Gets the moved labels.
    /// </summary>
    internal MovedLabelCollection MovedLabels {
        get {
            // Cleared by the event handler declared in DeclareInternalEventHandlers when axis or
            // trellis settings change.
            return movedLabels;
        }
    }

    /// <summary>
    /// Null is rejected; OnLayoutPanelLabels treats VirtualValueRendererSettings,
    /// DefaultValueRendererSettings and LinkValueRendererSettings differently.
    /// </summary>
    internal ValueRendererSettings LabelRendererSettings {
        get { return labelRendererSettings.Value; }
        set {
            Robustness.ValidateArgumentNotNull("value", value);
            labelRendererSettings.Value = value;
        }
    }

    /// <summary>
    /// Replaces the label renderer settings with fresh ones for the given type and returns the
    /// stored result.
    /// </summary>
    internal ValueRendererSettings SetLabelRenderer(TypeIdentifier typeId) {
        Robustness.ValidateArgumentNotNull("typeId", typeId);
        // The virtual renderer type gets new VirtualValueRendererSettings directly, without asking
        // the renderer registry.
        if (typeId == ValueRendererTypeIdentifiers.VirtualValueRenderer) {
            LabelRendererSettings = new VirtualValueRendererSettings();
        } else {
            // Other types are looked up in the ValueRendererRegistry service; an unknown type
            // fails validation with a message naming the identifier.
            var renderer = Context.GetService<ValueRendererRegistry>().FindFactory(typeId);
            Robustness.ValidateArgumentSatisfiesCondition(renderer != null, "typeId", "No registered ValueRendererFactory with type identifier '{0}'.", typeId);
            LabelRendererSettings = renderer.CreateRendererSettings();
        }
        return LabelRendererSettings;
    }

    /// <summary>
    /// Gets or sets the size of the label image (percent).
    /// </summary>
    internal float LabelImageSize {
        get {
            // ComputeRelativeLabelSize maps this percentage onto a pixel range from 15 to the
            // smaller panel side.
            return labelImageSize.Value;
        }

        set {
            // Rejects values outside 0 to 100 before storing.
            Robustness.ValidateArgumentRange("LabelImageSize", 0.0, 100.0, value);
            labelImageSize.Value = value;
        }
    }

    internal MarkerLabelLayout MarkerLabelLayout {
        // Center makes OnLayoutPanelLabels use the centered layout; Auto also controls which
        // labels OnPickPanel turns into a picked marker label.
        get { return labelLayout.Value; }
        set { labelLayout.Value = value; }
    }

    /// <summary>
    /// Gets whether aggregation is allowed or not.
    /// </summary>
    public bool AggregationEnabled {
        // Tells whether rows may be aggregated into markers.
        get {
            if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
                // Chart markers always allow aggregation; otherwise it is disallowed when the
                // marker-by expression contains a row number, since then each row is its own
                // marker.
                return true; // Pie charts always aggregates to handle Color by Categorical.
            }
            return markerByAxis.PlotExpression.ContainsRowNumber() == false;
        }
    }

    /// <summary>
    /// Mutable state of one marker being drawn, hit-tested or labeled. EnumerateMarkers reuses a
    /// single instance and overwrites it for each row, so a caller must copy what it needs before
    /// asking for the next marker. With a batch MarkerRenderer the Size, Rotation and SetShape
    /// setters forward to it and Draw only queues a marker.
    /// </summary>
    internal class Marker
    {
        private readonly LineRenderer lineRenderer;

        private readonly MarkerRenderer markerRenderer;

        /// <summary>
        /// Snap tolerance passed to MarkerShape.HitTest, also added to the error bar end-cap size.
        /// </summary>
        private const float LineShapeSnapDistance = 2f;
        private Elteno.Dxp.Framework.Styles.ColorInfo color;
        private ColorInfo? outlineColor;
        /// <summary>
        /// NaN means no error bar on that side; DrawErrorBars skips NaN values and ClearError
        /// resets all four to NaN.
        /// </summary>
        private float xLowerError = Single.NaN;
        private float xUpperError = Single.NaN;
        private ColorInfo colorErrorX;
        private float yLowerError = Single.NaN;
        private float yUpperError = Single.NaN;
        private ColorInfo colorErrorY;
        private MarkerShape markerShape;
        private int rowIndex;
        private int shapeIndex;
        private bool showEndCapsX;
        private bool showEndCapsY;
        private float size;
        private float x;
        private float xUnjittered;
        private float y;
        private float yUnjittered;
        private bool marked;
        private bool interactive = true;
        private string labelText;
        private DataValue labelValue;
        private float rotation;
        /// <summary>
        /// Either renderer may be null: without a marker renderer Draw renders each marker on its
        /// own, and without a line renderer error bars go straight to the render context.
        /// </summary>
        public Marker(MarkerRenderer markerRenderer, LineRenderer lineRenderer) {
            this.markerRenderer = markerRenderer;
            this.lineRenderer = lineRenderer;
        }

        /// <summary>
        /// Gets or sets the color of the marker.
        /// </summary>
        public Elteno.Dxp.Framework.Styles.ColorInfo Color {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets or sets the color of the error bars on the x axis.
        /// </summary>
        public ColorInfo ColorErrorX {
            get { return colorErrorX; }
            set { colorErrorX = value; }
        }

        /// <summary>
        /// Gets or sets the color of the error bars on the y axis
        /// </summary>
        public ColorInfo ColorErrorY {
            get { return colorErrorY; }
            set { colorErrorY = value; }
        }

        /// <summary>
        /// Gets or sets the row index for the marker.
        /// </summary>
        public int RowIndex {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        /// <summary>
        /// Gets the marker shape.
        /// </summary>
        public MarkerShape Shape {
            get { return markerShape; }
        }

        /// <summary>
        /// Gets or sets the marker shape index.
        /// </summary>
        public int ShapeIndex {
            get { return shapeIndex; }
            set { shapeIndex = value; }
        }

        /// <summary>
        /// Gets or sets whether end caps should be shown for the marker on the x axis (left and right).
        /// </summary>
        public bool ShowEndCapsX {
            get { return showEndCapsX; }
            set { showEndCapsX = value; }
        }

        /// <summary>
        /// Gets or sets whether end caps should be shown for the marker on the y axis (top and bottom).
        /// </summary>
        public bool ShowEndCapsY {
            get { return showEndCapsY; }
            set { showEndCapsY = value; }
        }

        /// <summary>
        /// Gets or sets the marker size.
        /// </summary>
        public float Size {
            get { return size; }
            set {
                // Forwarding keeps a batch renderer's size in step, since it draws queued markers
                // at the size current when AddMarker is called.
                size = value;
                if (markerRenderer != null) {
                    markerRenderer.Size = new SizeF(size, size);
                }
            }
        }

        /// <summary>
        /// Gets or sets the jittered marker position on the x axis.
        /// </summary>
        public float X {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Gets or sets the x position of the lower error end-cap, relative to x.
        /// </summary>
        public float XLowerError {
            get { return xLowerError; }
            set { xLowerError = value; }
        }

        /// <summary>
        /// Gets or sets the unjittered marker position on the x axis. This coordinate is used for detecting if multiple markers in a tile-plot should be merged. 
        /// </summary>
        public float XUnjittered {
            get { return xUnjittered; }
            set { xUnjittered = value; }
        }

        /// <summary>
        /// Gets or sets the x position of the upper error end-cap, relative to x.
        /// </summary>
        public float XUpperError {
            get { return xUpperError; }
            set { xUpperError = value; }
        }

        /// <summary>
        /// Gets or sets the jittered marker position on the y axis.
        /// </summary>
        public float Y {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Gets or sets the y position of the lower error end-cap, relative to y.
        /// </summary>
        public float YLowerError {
            get { return yLowerError; }
            set { yLowerError = value; }
        }

        /// <summary>
        /// Gets or sets the unjittered marker position on the y axis. This coordinate is used for detecting if multiple markers in a tile-plot should be merged. 
        /// </summary>
        public float YUnjittered {
            get { return yUnjittered; }
            set { yUnjittered = value; }
        }

        /// <summary>
        /// Gets or sets the y position of the upper error end-cap, relative to y.
        /// </summary>
        public float YUpperError {
            get { return yUpperError; }

            set { yUpperError = value; }
        }

        /// <summary>
        /// Gets or sets if this marker is marked.
        /// </summary>
        public bool Marked {
            get { return marked; }

            set { marked = value; }
        }

        /// <summary>
        /// Gets or sets the outline color of the marker
        /// </summary>
        public ColorInfo? OutlineColor {
            get { return outlineColor; }

            set { outlineColor = value; }
        }

        /// <summary>
        /// The plain text to be displayed on this marker
        /// </summary>
        public string LabelText {
            get { return labelText; }
            set { labelText = value; }
        }

        /// <summary>
        /// Object giving access to the text to be displayed on the marker with possibly abbreviated text to fit the constraints of the graphical marker
        /// </summary>
        public DataValue LabelValue {
            get { return labelValue; }
            // Stores a clone of the value because the marker object is reused for the next row.
            set { labelValue = value != null ? value.Clone() : null; }
        }

        public bool Interactive {
            get { return interactive; }
            set { interactive = value; }
        }

        /// <summary>
        /// Gets or sets the rotation angle of the marker, degrees clockwise from the default angle.
        /// </summary>
        public float Rotation {
            get { return rotation; }
            set {
                rotation = value;
                // The renderer gets the angle in degrees; EnumerateMarkers has already reduced it
                // modulo 360 and applied the clockwise or counterclockwise sign.
                if (markerRenderer != null) {
                    markerRenderer.RotationAngleInDegrees = value;
                }
            }
        }

        /// <summary>
        /// Clears the upper/lower error end cap offset
        /// </summary>
        public void ClearError() {
            // EnumerateMarkers calls this before each row's error values are set, so an end from a
            // previous row does not remain when the current row has no valid value.
            xLowerError = Single.NaN;
            xUpperError = Single.NaN;
            yLowerError = Single.NaN;
            yUpperError = Single.NaN;
        }

        /// <summary>
        /// Draws the marker.
        /// </summary>
        /// <param name="ctx">The render context.</param>
        public virtual void Draw(RenderContext ctx) {
            // With a batch renderer only the colors change and the position is queued; the
            // renderer's shape, size and rotation were set earlier through SetShape, Size and
            // Rotation.
            if (markerRenderer != null) {
                markerRenderer.Color = Color;
                markerRenderer.OutlineColor = OutlineColor;
                markerRenderer.AddMarker(x, y);
            } else {
                // Without a batch renderer a one-marker renderer is built from the current shape
                // at the current size, rotation is enabled only for a non-zero angle, and it is
                // disposed right after the marker is added.
                using (var r = ctx.CreateMarkerRenderer(1, MapMarkerShapesToShapes(new List<MarkerShape> {markerShape}, size),
                                     new RangeF(size, size), null, rotation != 0)) {
                    r.Color = Color;
                    r.OutlineColor = OutlineColor;
                    r.Size = new SizeF(size, size);
                    r.RotationAngleInDegrees = rotation;
                    r.AddMarker(x, y);
                }
            }
        }

        /// <summary>
        /// Draws the error bars.
        /// </summary>
        /// <param name="ctx">The render context.</param>
        public void DrawErrorBars(RenderContext ctx) {
            // Markers that carry a batch marker renderer draw no error bars; the layer's
            // DrawErrorBars enumerates markers with only a line renderer so that this path runs.
            if (markerRenderer != null) return;

            // Half-length of an end cap: size 10 gives 10 × 0.3 + 2 = 5, so each cap spans 10
            // pixels across the bar.
            var endCapSize = size * 0.3f + ScatterLayer.Marker.LineShapeSnapDistance;
            if (!Single.IsNaN(xLowerError)) {
                // Each bar runs from the error end to the marker center, so lower and upper bars
                // together form one line through the marker.
                DrawLineHelper(ctx, colorErrorX, xLowerError, y, x, y);
                if (showEndCapsX) {
                    DrawLineHelper(ctx, colorErrorX, xLowerError, y - endCapSize, xLowerError, y + endCapSize);
                }
            }
            if (!Single.IsNaN(xUpperError)) {
                DrawLineHelper(ctx, colorErrorX, xUpperError, y, x, y);
                if (showEndCapsX) {
                    DrawLineHelper(ctx, colorErrorX, xUpperError, y - endCapSize, xUpperError, y + endCapSize);
                }
            }
            if (!Single.IsNaN(yLowerError)) {
                DrawLineHelper(ctx, colorErrorY, x, yLowerError, x, y);
                if (showEndCapsY) {
                    DrawLineHelper(ctx, colorErrorY, x - endCapSize, yLowerError, x + endCapSize, yLowerError);
                }
            }
            if (!Single.IsNaN(yUpperError)) {
                DrawLineHelper(ctx, colorErrorY, x, yUpperError, x, y);
                if (showEndCapsY) {
                    DrawLineHelper(ctx, colorErrorY, x - endCapSize, yUpperError, x + endCapSize, yUpperError);
                }
            }
        }

        /// <summary>
        /// Gets a rectangle containing the marker bounds.
        /// </summary>
        public RectangleF GetBounds() {
            // A negative size is used by its absolute value, so size -8 at (100, 50) gives the
            // square (96, 46, 8, 8).
            float truesize = size;
            if (size < 0) {
                truesize = -size;
            }
            return new RectangleF(x - truesize / 2, y - truesize / 2, truesize, truesize);
        }

        /// <summary>
        /// Checks if this shape intersects with a point.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>0 if there is an intersection, otherwise the square of the shortest distance.</returns>
        public virtual float HitTest(PointF point) {
            // Delegates to MarkerShape.HitTest with the shape, center, size, snap distance and
            // rotation; Pick compares the returned squared distance with the squared snap
            // distance.
            return MarkerShape.HitTest(point, markerShape, new PointF(x, y), size, LineShapeSnapDistance, rotation);
        }

        /// <summary>
        /// Tests if the marker is intersected by a rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <returns>True if the marker intersects the rectangle, false otherwise.</returns>
        public virtual bool HitTest(RectangleF rectangle) {
            // Only the marker's center is tested, not its extent; TileMarker overrides this to
            // test its whole rectangle.
            return rectangle.Contains(X, Y);
        }

        /// <summary>
        /// Tests if the marker is intersected by an quad defined by four coordinates
        /// </summary>
        /// <param name="bounds">A list of four points that define the quad</param>
        /// <returns>True if marker is inside the quad</returns>
        public virtual bool HitTest(IList<PointF> bounds) {
            // Center-in-polygon test, used for lasso marking in OnMarkPanel.
            return PolygonCalculations.Contains(new PointF(X, Y), bounds);
        }

        /// <summary>
        /// Records the shape index for the batch renderer and the shape itself for hit tests,
        /// radius and stand-alone drawing.
        /// </summary>
        public void SetShape(int shapeIndex, MarkerShape markerShape) {
            this.shapeIndex = shapeIndex;
            this.markerShape = markerShape;
            if (markerRenderer != null) {
                markerRenderer.ShapeIndex = shapeIndex;
            }
        }

        /// <summary>
        /// Lines go to the batch line renderer at width 1 when one exists, otherwise they are drawn
        /// at once.
        /// </summary>
        private void DrawLineHelper(RenderContext ctx, ColorInfo color, float x1, float y1, float x2, float y2) {
            if (lineRenderer != null) {
                lineRenderer.AddLine(color, 1, new PointF(x1, y1), new PointF(x2, y2));
            } else {
                ctx.DrawLine(color, x1, y1, x2, y2);
            }
        }

        public float GetRadius() {
            // Radius of the current shape at the current size; the highlight rings in
            // OnRenderPanelHighlight are built around it.
            return markerShape.GetRadius(size);
        }
    }

    /// <summary>
    /// A Tile-marker-based implementation of the <see cref="ScatterLayer.Marker"/> class.
    /// </summary>
    public class TileMarker : Marker
    {
        /// <summary>
        /// Tile markers are rectangles whose bounds EnumerateMarkers computes from the tile size or
        /// the bin range; drawing and hit tests use those bounds instead of the center point.
        /// </summary>
        private readonly TileRenderer tileRenderer;
        private PointF tilePosition;
        private SizeF tileSize;

        /// <summary>
        /// Creates a <see cref="ScatterLayer.TileMarker"/>.
        /// </summary>
        /// <param name="markerRenderer">The marker renderer responsible for the drawing of tile-specific marker.</param>
        /// <param name="lineRenderer">The line renderer used for drawing error bars.</param>
        /// <param name="tileRenderer">The tile renderer responsible of the actual tile marker drawing.</param>
        /// <param name="tileSize">The size of the Tile.</param>
        public TileMarker(MarkerRenderer markerRenderer, LineRenderer lineRenderer, TileRenderer tileRenderer, SizeF tileSize) : 
            base(markerRenderer, lineRenderer) {
                this.tileRenderer = tileRenderer;
                this.tileSize = tileSize;
        }

        /// <summary>
        /// Gets or sets the bounds of this tile marker. Setting this will also update the <see cref="ScatterLayer.TileMarker.TileSize"/> and the tile position.
        /// </summary>
        public RectangleF TileBounds {
            get { return new RectangleF(tilePosition, tileSize); }
            set {
                // Goes through TileSize so that the tile renderer also receives the new size.
                TileSize = value.Size;
                tilePosition = value.Location;
            }
        }

        /// <summary>
        /// Gets or sets the size of the of the tile.
        /// </summary>
        public SizeF TileSize {
            get { return tileSize; }
            set {
                tileSize = value;
                if (tileRenderer != null) {
                    tileRenderer.TileSize = tileSize;
                }
            }
        }   
     
        /// <summary>
        /// Draws the tile marker based on the <see cref="ScatterLayer.TileMarker.TileBounds"/>.
        /// </summary>
        /// <param name="ctx">The render context.</param>
        public override void Draw(RenderContext ctx) {
            // Outlines default to white when no outline color is set.
            var outlineColor = OutlineColor.HasValue ? OutlineColor.Value : Elteno.Dxp.Framework.Styles.ColorInfo.White;
            if (tileRenderer != null) {
                // A tile renderer created for outlines only draws outlines, any other draws fills
                // only; DrawTiles uses one renderer of each kind in separate passes.
                if (tileRenderer.RenderOutlinesOnly) {
                    DrawOutline(ctx, outlineColor);
                } else {
                    Fill(ctx);
                }
            } else {
                // Without a tile renderer the tile is filled and outlined at once.
                Fill(ctx);
                DrawOutline(ctx, outlineColor);
            }
        }

        private void DrawOutline(RenderContext ctx, ColorInfo color) {
            if (tileRenderer != null) {
                tileRenderer.AddTileOutline(TileBounds, color);
            } else {
                // Empty bounds are skipped, and the rectangle is rounded to whole pixels before
                // drawing.
                if (!TileBounds.IsEmpty) {
                    ctx.DrawRectangle(color, Rectangle.Round(TileBounds));
                }
            }
        }

        /// <summary>
        /// Draws the "filled" tile marker.
        /// </summary>
        /// <param name="ctx">The render context.</param>
        public void Fill(RenderContext ctx) {
            if (tileRenderer != null) {
                tileRenderer.AddTile(TileBounds, Color);
            } else {
                if (!TileBounds.IsEmpty) {
                    ctx.FillRectangle(Color, Rectangle.Round(TileBounds));
                }
            }
        }

        /// <summary>
        /// Checks if this shape intersects with a point.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>0 if there is an intersection, otherwise float.MaxValue.</returns>
        public override float HitTest(PointF point) {
            // There is no distance for a miss: float.MaxValue is returned, so Pick never snaps to
            // a tile that does not contain the point.
            if (!TileBounds.IsEmpty) {
                if (TileBounds.Contains(point)) {
                    return 0;
                }
            }
            return float.MaxValue;
        }

        /// <summary>
        /// Tests if the marker is intersected by a rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <returns>True if the <see cref="ScatterLayer.TileMarker.TileBounds"/> marker bounds intersects with the rectangle.</returns>
        public override bool HitTest(RectangleF rectangle) {
            // Tiles are marked when any part of them overlaps the rectangle, unlike base markers,
            // which need their center inside.
            return rectangle.IntersectsWith(TileBounds);
        }

        /// <summary>
        /// Tests if the marker is intersected by an quad defined by four coordinates
        /// </summary>
        /// <param name="bounds">A list of four points that define the quad</param>
        /// <returns>True if the <see cref="ScatterLayer.TileMarker.TileBounds"/> marker bounds intersects with the provided quad.</returns>
        public override bool HitTest(IList<PointF> bounds) {
            // Lasso marking of tiles tests overlap of the whole tile with the polygon.
            return PolygonCalculations.Intersects(TileBounds, bounds);
        }
    }

    /// <summary>
    /// Draws polylines that can be built point after point.
    /// </summary>
    internal class LineDrawer : IDisposable
    {
        /// <summary>
        /// Builds polylines point by point and flushes them into a line renderer that it owns and
        /// disposes. A point in a different color ends the current run and joins it to the new run
        /// with a segment in the mixed color. With DrawArrows each segment carries an arrowhead at
        /// its midpoint.
        /// </summary>
        private bool drawArrows;
        private LineRenderer lineRenderer;
        /// <summary>
        /// Points of the current run, cleared by EndLine.
        /// </summary>
        private readonly List<PointF> points = new List<PointF>(100);
        private readonly Arrow arrow = new Arrow();
        private ColorInfo color = ColorInfo.Black;
        private readonly float width = 1f;

        public LineDrawer(RenderContext ctx, float width) {
            this.width = width;
            // Renderer capacity of 1000 and 1000, with every line drawn at the given width.
            lineRenderer = ctx.CreateLineRenderer(1000, 1000, new RangeF(width, width), false);
        }

        /// <summary>
        /// Creates no line renderer, so Dispose has nothing to release.
        /// </summary>
        protected LineDrawer() {
        }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        public ColorInfo Color {
            get {
                return color;
            }

            set {
                color = value;
            }
        }

        /// <summary>
        /// Gets or sets whether arrows should be drawn or not.
        /// </summary>
        public bool DrawArrows {
            get { return drawArrows; }
            set { drawArrows = value; }
        }

        /// <summary>
        /// Ends the line.
        /// </summary>
        public void EndLine() {
            // Draws the points gathered so far and starts a new run; a run of fewer than two
            // points draws nothing but is still cleared.
            DrawLine();
            points.Clear();
        }

        /// <summary>
        /// Adds a point.
        /// </summary>
        /// <param name="point">The point.</param>
        public void AddPoint(PointF point) {
            points.Add(point);
        }

        /// <summary>
        /// Adds a point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="pointColor">The point color.</param>
        public void AddPoint(PointF point, ColorInfo pointColor) {
            // Example: point A in red, then point B in blue: EndLine flushes the red run (only A,
            // so nothing is drawn), A–B is drawn in the 50/50 mix of red and blue, and B starts a
            // new blue run.
            if (points.Count > 0) {
                if (pointColor != color) {
                    PointF previousPoint = points[points.Count - 1];
                    EndLine();
                    ColorInfo halfColor = ColorInfo.Interpolate(color, pointColor, 0.5);
                    // The connecting segment gets an arrow too when arrows are on.
                    DrawLine(previousPoint, point, halfColor, drawArrows);
                }
            }
            points.Add(point);
            // The point's color becomes the run color, so the first point of a line only sets the
            // color without drawing a joining segment.
            color = pointColor;
        }

        /// <summary>
        /// Draws the line.
        /// </summary>
        protected virtual void DrawLine() {
            // A single point draws nothing.
            if (points.Count < 2) return;

            if (!drawArrows) {
                // Without arrows the whole run is one polyline call.
                lineRenderer.AddPolyLine(color, width, points);
            } else {
                int count = points.Count;
                var p0 = points[0];
                // With arrows each segment is drawn on its own so that each gets an arrowhead.
                for (int i = 1; i < count; ++i) {
                    var p1 = points[i];
                    DrawLine(p0, p1, color, true);
                    p0 = p1;
                }
            }
        }

        private void DrawLine(PointF p0, PointF p1, ColorInfo color, bool arrow) {
            // The segment is split at the apex: start to apex, the two wings from the apex, then
            // apex to end; a segment too short for an arrow is drawn plain.
            if (arrow && CalculateArrow(p0, p1, this.arrow)) {
                lineRenderer.AddLine(color, width, p0, this.arrow.arrowApex);
                lineRenderer.AddLine(color, width, this.arrow.arrowApex, this.arrow.arrowRight);
                lineRenderer.AddLine(color, width, this.arrow.arrowApex, this.arrow.arrowLeft);
                lineRenderer.AddLine(color, width, this.arrow.arrowApex, p1);
            } else {
                lineRenderer.AddLine(color, width, p0, p1);
            }
        }

        /// <summary>
        /// Computes an arrowhead 5 units long centered on the segment's midpoint and pointing
        /// toward lineEnd, returning false for short segments.
        /// </summary>
        private static bool CalculateArrow(PointF lineStart, PointF lineEnd, Arrow arrow) {
            float dx = lineEnd.X - lineStart.X;
            float dy = lineEnd.Y - lineStart.Y;

            // arrow should be at least 10 pixels
            const double minLengthSquare = 10.0 * 10.0;
            const double arrowSide = 5.0;
            double lengthSquare = Math.Pow(dx, 2) + Math.Pow(dy, 2);

            // Lengths are compared as squares, so segments 10 units long or shorter get no arrow.
            if (lengthSquare <= minLengthSquare) return false;

            // Example: (0,0) to (20,0): factor 5/20 = 0.25, side (5,0), midpoint (10,0), apex
            // (15,0), wings (5,5) and (5,-5).
            double arrowFactor = arrowSide / Math.Sqrt(lengthSquare);
            float sidex = (float)(arrowFactor * dx);
            float sidey = (float)(arrowFactor * dy);
            float midx = (lineEnd.X + lineStart.X) / 2;
            float midy = (lineEnd.Y + lineStart.Y) / 2;

            arrow.arrowLeft.X = midx - sidex - sidey;
            arrow.arrowLeft.Y = midy - sidey + sidex;

            arrow.arrowApex.X = midx + sidex;
            arrow.arrowApex.Y = midy + sidey;

            arrow.arrowRight.X = midx - sidex + sidey;
            arrow.arrowRight.Y = midy - sidey - sidex;

            return true;
        }

        /// <summary>
        /// Scratch points overwritten by each CalculateArrow call; only DrawLine reads them, right
        /// after they are calculated.
        /// </summary>
        private class Arrow
        {
            public PointF arrowApex = PointF.Empty;
            public PointF arrowLeft = PointF.Empty;
            public PointF arrowRight = PointF.Empty;
        }
        public void Dispose() {
            // Nulling the renderer makes a second Dispose do nothing.
            if (lineRenderer != null) {
                lineRenderer.Dispose();
                lineRenderer = null;
            }
        }
    }
    /// <summary>
    /// Adjusts the colors of a marker for its marking state; EnumerateMarkers applies it to each
    /// yielded marker.
    /// </summary>
    internal class MarkerEffect
    {
        /// <summary>
        /// The color effect to apply to the color of the markers
        /// </summary>
        public ColorEffect ColorEffect { get; set; }

        /// <summary>
        /// The color effect to apply to the outline color of the markers
        /// </summary>
        public ColorEffect OutlineColorEffect { get; set; }

        /// <summary>
        /// The fill effect runs first, and the outline color is computed from that adjusted fill
        /// color rather than from any existing outline.
        /// </summary>
        public void ApplyEffect(Marker marker) {
            if (ColorEffect != null) {
                marker.Color = ColorEffect.ApplyEffect(marker.Color);
            }
            if (OutlineColorEffect != null) {
                marker.OutlineColor = OutlineColorEffect.ApplyEffect(marker.Color);
            }
        }
    }

    /// <summary>
    /// Any adds no marking filter, while Marked and Unmarked keep only rows whose "__Marking__"
    /// column is true or false.
    /// </summary>
    private enum MarkingState
    {
        Any,
        Marked,
        Unmarked
    }

    [DoNotUseOutsideAssembly()]
    internal class PrintHelper
    {
        readonly int initialHeight;
        readonly int initialWidth;

        /// <summary>
        /// Scales the screen label size to the printer's resolution relative to 96 DPI: a 50-pixel
        /// label on a 300 DPI printer becomes (int)(50 × 3.125) = 156.
        /// </summary>
        public PrintHelper(SfGraphics printGraphics, int initialScreenLabelSize) {
            float factorx = printGraphics.DpiX / 96;
            float factory = printGraphics.DpiY / 96;

            initialWidth = (int)(initialScreenLabelSize * factorx);
            initialHeight = (int)(initialScreenLabelSize * factory);
        }

        public int InitialHeight {
            get { return initialHeight; }
        }

        public int InitialWidth {
            get { return initialWidth; }
        }
    }

    /// <summary>
    /// Flags telling EnumerateMarkers which per-row extras to fill. Any value other than None
    /// enables the block that sets error ends, label value and text, and the interactive flag. Only
    /// LabelTextAndValue and Interactivity are also checked on their own, to create their cursors.
    /// The row index is set whatever the flags are.
    /// </summary>
    [Flags]
    private enum OptionalMarkerProperties
    {
        None = 0,
        RowId = 1,
        ErrorBars = 2,
        LabelTextAndValue = 4,
        Interactivity = 8,
        All = RowId | ErrorBars | LabelTextAndValue | Interactivity
    }

    /// <summary>
    /// Restores the layer from a stream; properties added in later persistence versions are created
    /// with defaults when the stored version is older.
    /// </summary>
    private ScatterLayer(SerializationInfo info, StreamingContext context)
        : base(info, context) {
        DeserializeProperty(info, context, PropertyNames.MarkerSize, out markerSize);
        DeserializeProperty(info, context, PropertyNames.XJitter, out xJitter);
        DeserializeProperty(info, context, PropertyNames.YJitter, out yJitter);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, out sizeAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Marker, out markerByAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Shape, out markerShapeAxis);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LineConnection, out lineConnection);
        DeserializeProperty(info, context, PropertyNames.MarkerClass, out markerClass);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PieMarker, out pieMarker);
        DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
        DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
        // The label font is restored through its FontPropertyName rather than into a field.
        this.DeserializeProperty(info, context, (FontPropertyName)ScatterLayer.PropertyNames.LabelFont);
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, out labelColumn);
        DeserializeProperty(info, context, PropertyNames.ShowStraightLineFit, out showStraightLineFit);
        // The stored version decides below which optional properties are read and which are
        // created fresh.
        PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(ScatterLayer));
        // Moved labels are not read for fragment or persistence serialization, matching
        // GetObjectData, which does not write them in those cases.
        if (context.IsFragmentOrPersistenceSerialization()) {
            CreateReadOnlyProperty(PropertyNames.MovedLabels, new MovedLabelCollection(), out movedLabels);
        } else {
            DeserializeReadOnlyProperty(info, context, PropertyNames.MovedLabels, out movedLabels);
        }
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferenceLines, out referenceLines);
        // Documents before version 8 get default label settings; their label image size is 0, not
        // the 10 used by the normal constructor.
        if (version.MajorVersion >= 8) {
            DeserializeProperty(info, context, PropertyNames.ValueRendererSettings, out labelRendererSettings);
            DeserializeProperty(info, context, PropertyNames.LabelImageSize, out labelImageSize);
            DeserializeProperty(info, context, PropertyNames.MarkerLabelLayout, out labelLayout);
            DeserializeProperty(info, context, PropertyNames.ShowEmptyLabels, out showEmptyLabels);
        } else {
            CreateProperty(PropertyNames.ValueRendererSettings, out labelRendererSettings,
                new DefaultValueRendererFactory().CreateRendererSettings());
            CreateProperty(PropertyNames.LabelImageSize, out labelImageSize, 0f);
            CreateProperty(PropertyNames.MarkerLabelLayout, out labelLayout, MarkerLabelLayout.Auto);
            CreateProperty(PropertyNames.ShowEmptyLabels, out showEmptyLabels, false);
        }
        // Zoom-dependent marker size exists from version 14; older documents get false.
        if (version.MajorVersion >= 14) {
            DeserializeProperty(info, context, PropertyNames.AdjustMarkerSizeToZoomLevel, out adjustMarkerSizeToZoomLevel);
        } else {
            CreateProperty(PropertyNames.AdjustMarkerSizeToZoomLevel, out adjustMarkerSizeToZoomLevel, false);
        }
        // Older documents get an empty drawing-order axis, as declared by the field-added
        // attribute for version 21.
        if (version.MajorVersion >= 21) {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DrawingOrder, out drawingOrderAxis);
        } else {
            CreateReadOnlyProperty(PrivatePropertyNames.DrawingOrder, new OrderByAxis("DrawingOrder"), out drawingOrderAxis);
        }
        // Same for the rotation axis, added in version 31.
        if ( version.MajorVersion >= 31) {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.MarkerRotation, out markerRotationAxis);
        } else {
            CreateReadOnlyProperty(PrivatePropertyNames.MarkerRotation, new MarkerRotationAxis("Rotation"), out markerRotationAxis);
        }
    }

    /// <summary>
    /// Writes every property; the names must match those read by the deserialization constructor.
    /// </summary>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
        base.GetObjectData(info, context);
        var persistingVersion = context.GetPersistingVersion();
        SerializeProperty(info, context, markerSize);
        SerializeProperty(info, context, adjustMarkerSizeToZoomLevel);
        SerializeProperty(info, context, xJitter);
        SerializeProperty(info, context, yJitter);
        SerializeProperty(info, context, markerClass);
        // For targets below version 33 the label count is written under the same name but clamped
        // to 200: a stored 1500 is saved as 200.
        if (persistingVersion.IsLessThan(33, 0)) {
            info.AddValue(PropertyNames.MaxNumberOfLabels.Internals.Name, Math.Min(MaxNumberOfLabelsUpperLimitPre712, maxNumberOfLabels.Value));
        } else {
            SerializeProperty(info, context, maxNumberOfLabels);
        }
        SerializeProperty(info, context, labelVisibility);
        this.SerializeProperty(info, context, (FontPropertyName)ScatterLayer.PropertyNames.LabelFont);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, labelColumn);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.X, xAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, yAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, colorAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, sizeAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Marker, markerByAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Shape, markerShapeAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LineConnection, lineConnection);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PieMarker, pieMarker);
        SerializeProperty(info, context, showStraightLineFit);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferenceLines, referenceLines);

        // Moved labels are skipped for fragment or persistence serialization.
        if (!context.IsFragmentOrPersistenceSerialization()) {
            SerializeReadOnlyProperty(info, context, PropertyNames.MovedLabels, movedLabels);
        }
        SerializeProperty(info, context, labelRendererSettings);
        SerializeProperty(info, context, labelImageSize);
        SerializeProperty(info, context, labelLayout);
        SerializeProperty(info, context, showEmptyLabels);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DrawingOrder, drawingOrderAxis);
        SerializeReadOnlyProperty(info, context, PrivatePropertyNames.MarkerRotation, markerRotationAxis);
    }

    internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
                                                CompatibilityCallbackCollection compatibilityCallbacks) {
        // After the base resolution the Y axis is made to support multiple scalings and both axes
        // to support complex values, whatever the loaded document held.
        base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
        
        YAxis.Configuration.SupportsMultipleScalings = true;
        XAxis.Configuration.SupportsComplex = true;
        YAxis.Configuration.SupportsComplex = true;
    }

    /// <summary>
    /// Finds the marker of one row in a panel, with all optional properties filled, or null when
    /// the row is not in the panel or yields no marker.
    /// </summary>
    private Marker GetMarker(Plot2dViewContext viewContext, int rowIndex, Plot2dPanel panel) {
        using (Timing.BeginBlock("ScatterLayer.GetMarker")) {
            IndexSet panelRows = GetPanelRows(panel);
            // Checking membership first avoids building cursors for a row the panel does not show.
            if (!panelRows.HasIndex(rowIndex)) {
                return null;
            }
            // A one-row set with the panel's capacity keeps the set compatible with panelRows in
            // the And inside EnumerateMarkersByMarking.
            var rowIndexSet = new IndexSet(panelRows.Capacity, false);
            rowIndexSet.AddIndex(rowIndex);
            foreach (Marker mark in EnumerateMarkersByMarking(viewContext, panel, rowIndexSet, null, null, null, null,
                OptionalMarkerProperties.All)) {
                // Returning at once ends the enumeration, so the reused marker is not overwritten
                // afterwards.
                return mark;
            }
            return null;
        }
    }
    
    #region EnumerateMarkers

    /// <summary>
    /// Enumerates the requested panel rows in two passes, unmarked first and marked second, so
    /// marked markers come last and are drawn over the others. The effects are created once per
    /// call and are skipped when includeColorsAndEffects is false.
    /// </summary>
    private IEnumerable<Marker> EnumerateMarkersByMarking(Plot2dViewContext viewContext, Plot2dPanel panel, IndexSet rows,
        RectangleF? limitingPanelRectangle = null, MarkerRenderer markerRenderer = null,
        LineRenderer lineRenderer = null, TileRenderer tileRenderer = null,
        OptionalMarkerProperties optionalMarkerProperties = OptionalMarkerProperties.None,
        bool interactiveShapesOnly = false, bool includeColorsAndEffects = true) {
        IndexSet panelRows = GetPanelRows(panel);
        // When the panel shows all rows, rows is used as it is; otherwise only rows that are both
        // requested and in the panel remain.
        panelRows = panelRows.IsFull ? rows : IndexSet.And(rows, panelRows);
        MarkerEffect markedEffect = includeColorsAndEffects ? CreateMarkedEffect(viewContext) : null;
        MarkerEffect unmarkedEffect = includeColorsAndEffects ? CreateUnmarkedEffect(viewContext) : null;
        
        foreach (Marker mark in EnumerateMarkers(viewContext, panel, panelRows, MarkingState.Unmarked,
            limitingPanelRectangle, markerRenderer, lineRenderer, tileRenderer, optionalMarkerProperties, unmarkedEffect,
            interactiveShapesOnly, includeColorsAndEffects)) {
            yield return mark;
        }
        foreach (Marker mark in EnumerateMarkers(viewContext, panel, panelRows, MarkingState.Marked, limitingPanelRectangle,
            markerRenderer, lineRenderer, tileRenderer, optionalMarkerProperties, markedEffect,
            interactiveShapesOnly, includeColorsAndEffects)) {
            yield return mark;
        }
    }

    /// <summary>
    /// Builds one data-row cursor with all filters and value cursors needed by the arguments, then
    /// for each surviving row fills the reused marker and yields it. Rows with an invalid shape or
    /// position, and rows outside the cull rectangle after jitter, are skipped.
    /// </summary>
    private IEnumerable<Marker> EnumerateMarkers(Plot2dViewContext viewContext, Plot2dPanel panel, IndexSet rows, MarkingState markingState,
        RectangleF? limitingPanelRectangle = null, MarkerRenderer markerRenderer = null, 
        LineRenderer lineRenderer = null, TileRenderer tileRenderer = null, 
        OptionalMarkerProperties optionalMarkerProperties = OptionalMarkerProperties.None, MarkerEffect effect = null,
        bool interactiveShapesOnly = false, bool includeColors = true) {
        // Nothing is enumerated for an empty row set, before any cursor is built.
        if (rows.IsEmpty) yield break;

        PlotDataModel dataModel = Visualization.PlotDataModel;
        var scatterView = dataModel.View;
        var baseDataView = dataModel.BaseTable;
        var mapChartDataLayer = Context.GetAncestor<MapChartDataLayer>();
        // unmarked stays true when the base table has no marking at all; then the Marked pass
        // yields nothing and the marked flag is a constant false.
        bool unmarked = true;
        Elteno.Dxp.Data.DataSelection marking = dataModel.Marking;
        if (marking != null && baseDataView != null) {
            if (!marking.GetSelection2(baseDataView).IsEmpty()) {
                unmarked = false;
            }
        }
        if ((markingState == MarkingState.Marked) && unmarked) {
            yield break;
        }
        
        // One marker object for the whole enumeration; a TileMarker in Tile mode.
        bool isTileMarker = IsTiledMarkersOn;
        SizeF tileSize = SizeF.Empty;
        Marker marker;
        
        if (!isTileMarker) {
            marker = new Marker(markerRenderer, lineRenderer);
                       
        } else {
            // Tiles are sized by the smallest tile size computed for the panel.
            tileSize = GetTileMinMaxSize(panel, viewContext).First ; // for in-Tile usage
            marker = new TileMarker(markerRenderer, lineRenderer, tileRenderer, tileSize);
        }

        // Defaults used when no shape or color cursor overrides them for a row.
        marker.SetShape(0, GetFixedMarkerShape());
        marker.Color = ColorInfo.Blue;

        // All cursors and filters are registered on this builder, and Build later creates the row
        // cursor that drives them, so every value cursor must be created before Build.
        var cursorBuilder = new DataRowCursorBuilder(scatterView);
        var layerViewContext = viewContext != null && mapChartDataLayer != null
            ? viewContext.Items.GetMapChartLayerViewContext(mapChartDataLayer, panel) as MarkerLayerViewContext
            : null;
        // Yields the device x and y of each row, handling map layers through the layer view
        // context when one exists.
        var cursor = Plot2dPanelCursor.CreateCursor(panel, isTileMarker, cursorBuilder, layerViewContext, scatterView, this);

        // jitter
        var xJitterTable = CreateJitterTable(XJitter, JitterDirection.X, panel.InnerBounds.Left, panel.InnerBounds.Right);
        var yJitterTable = CreateJitterTable(YJitter, JitterDirection.Y, panel.InnerBounds.Top, panel.InnerBounds.Bottom);
        List<IDataRowCompatibleCursor> jitterCursors = null;
        // The jitter key cursors read the grouping dimensions of the visualization; their values,
        // not the row index, form the jitter key.
        if (xJitterTable != null || yJitterTable != null) {
            jitterCursors =
                Visualization.EnumerateGroupingDimensions()
                    .Select(column => cursorBuilder.Create(column))
                    .ToList();
        }

        // marker shape
        var mapper = CreateShapeMapper();
        IDataRowCompatibleCursor<Pair<MarkerShape, int>> shapeCursor = null;
        if (mapper != null) {
            shapeCursor = mapper.CreateCursor(cursorBuilder);
        }

        // marker color
        IDataRowCompatibleCursor<ColorInfo> colorCursor = null;
        var mc = MarkerClass;
        // Per-row color is read only for Simple and Tile markers, since pie markers color their
        // sectors themselves.
        if (includeColors && (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Simple || mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile)) {
            int trellisFeatureIndex = panel.TrellisFeatureIndex;
            bool isTrellising = panel.IsTrellising;
            // handle marking by color
            if (mapChartDataLayer != null) {
                // In a map chart data layer the trellis feature index for coloring comes from the
                // map visualization, using the first requested row; -1 means no trellising.
                trellisFeatureIndex = mapChartDataLayer.Visualization.GetTrellisFeatureIndexForColoring(rows.First,
                    ColorAxis);
                isTrellising = trellisFeatureIndex != -1;
            }
            colorCursor = ColorAxis.CreateColorCursor(isTrellising, trellisFeatureIndex, cursorBuilder);
        }

        // marker size
        ExpressionCursor<float> sizeCursor = null;
        // Per-row sizes are read only when sizing is enabled and markers are not tiles.
        if (IsMarkerSizeByOn() && !IsTiledMarkersOn) {
            SizeAxis.SizeMapper sizeMapper = SizeAxis.CreateSizeMapper(viewContext);
            if (sizeMapper == null) {
                // Without a size mapper the enumeration yields nothing.
                yield break;
            }
            sizeCursor = sizeMapper.CreateCursor(cursorBuilder);
            // Rows with an invalid size value are filtered out.
            cursorBuilder.WhereAllValid(sizeCursor);
            // Size sorting is skipped when a drawing order is set, so the drawing-order sort of
            // the plot data decides the order.
            if (IsDrawingOrderOn == false) {
                var sortCursor = sizeMapper.CreateSortCursor(cursorBuilder);
                if (sortCursor != null) {
                    cursorBuilder.AddOrderBy(sortCursor, SortOrder.Descending); // descending order ensures large markers are drawn first.
                }
            }
        } else {
            // Without per-row sizes every marker gets the top of the size range computed for the
            // panel.
            marker.Size = (float)CalculateSizeRange(panel.OuterBounds.Size, viewContext).High;
        }

        // marker rotation
        ExpressionCursor<double> markerRotationCursor = null;
        var rotationFactor = 1f;
        if (MarkerRotationAxis.Column != null) {
            MarkerRotationAxis.FilterContinuousNulls(cursorBuilder);
            markerRotationCursor = cursorBuilder.CreateNumeric(MarkerRotationAxis.Column);
            // Rotation values are reduced modulo 360 in the loop and negated when the axis does
            // not rotate clockwise.
            rotationFactor = MarkerRotationAxis.RotateClockwise ? 1 : -1;
        }

        // Drops rows with a null drawing-order value; OnRenderPanel reports a notification when
        // such values exist.
        DrawingOrderAxis.FilterContinuousNulls(cursorBuilder);

        // Restricts the cursor to the requested rows.
        cursorBuilder.Where(rows);

        RectangleF? cullRectangle = null;
        // Culling applies only to a non-empty limiting rectangle; callers pass an empty one to
        // draw every row, for example when a line connection is in use.
        if (limitingPanelRectangle != null) {
            if (!limitingPanelRectangle.Value.IsEmpty) {
                RectangleF rect = limitingPanelRectangle.Value;
                // Jitter can move a marker by up to the jitter fraction of the panel, so the
                // rectangle is widened first: XJitter 0.1 on a 400-pixel panel adds 40 pixels on
                // each side.
                if (XJitter > 0 || YJitter > 0) {
                    float jitterX = (float)(XJitter * panel.OuterBounds.Width);
                    float jitterY = (float)(YJitter * panel.OuterBounds.Height);
                    rect.Inflate(jitterX, jitterY);
                }
                if (mapChartDataLayer == null) {
                    // Filters the cursor by the numeric X and Y ranges behind the rectangle, or by
                    // coordinate ranges in a map chart data layer.
                    panel.LimitNumericXYRange(cursorBuilder, scatterView, rect);
                } else {
                    panel.LimitCoordinateRanges(cursorBuilder, scatterView, rect, mapChartDataLayer, viewContext);
                }
                // The same rectangle is checked again after jitter, in the loop.
                cullRectangle = rect;
            }
        }

        // marking
        ExpressionCursor<bool> markedCursor;
        if (unmarked) {
            markedCursor = cursorBuilder.CreateValidConstant(false, DataType.Boolean);
        } else {
            // The marking state comes from the plot view's "__Marking__" column, which is also
            // filtered on for the Marked and Unmarked passes.
            var markingColumn = scatterView.GetColumn("__Marking__");
            markedCursor = cursorBuilder.Create<bool>(markingColumn);

            if (markingState != MarkingState.Any) {
                cursorBuilder.WhereColumnIs(markingColumn, markingState == MarkingState.Marked);
            }
        }

        // error bars
        bool xErrorBarsVisible = XAxis.HasErrorBars && XAxis.ErrorBars.IsVisible &&
                                 XAxis.AxisMode == AxisMode.Continuous;
        IDataRowCompatibleCursor<float> upperXErrorCursor = null;
        IDataRowCompatibleCursor<float> lowerXErrorCursor = null;
        if (xErrorBarsVisible) {
            var cur = XAxis.ErrorBars.CreateUpperErrorCursor(cursorBuilder);
            if (cur != null) {
                upperXErrorCursor = Plot2dPanelCursor.CreateXErrorCursor(panel, cur, cursorBuilder);
            }
            cur = XAxis.ErrorBars.CreateLowerErrorCursor(cursorBuilder);
            if (cur != null) {
                lowerXErrorCursor = Plot2dPanelCursor.CreateXErrorCursor(panel, cur, cursorBuilder);
            }
        }

        bool yErrorBarsVisible = YAxis.HasErrorBars && YAxis.ErrorBars.IsVisible &&
                                 YAxis.AxisMode == AxisMode.Continuous;
        IDataRowCompatibleCursor<float> upperYErrorCursor = null;
        IDataRowCompatibleCursor<float> lowerYErrorCursor = null;
        if (yErrorBarsVisible) {
            var cur = YAxis.ErrorBars.CreateUpperErrorCursor(cursorBuilder);
            if (cur != null) {
                upperYErrorCursor = Plot2dPanelCursor.CreateYErrorCursor(panel, cur, cursorBuilder);
            }
            cur = YAxis.ErrorBars.CreateLowerErrorCursor(cursorBuilder);
            if (cur != null) {
                lowerYErrorCursor = Plot2dPanelCursor.CreateYErrorCursor(panel, cur, cursorBuilder);
            }
        }

        // label value
        IDataRowCompatibleCursor labelValueCursor = null;
        ExpressionCursor<string> labelTextCursor = null;
        // Label value and formatted text are read only when asked for and when a label column
        // exists.
        if ((optionalMarkerProperties & OptionalMarkerProperties.LabelTextAndValue) != 0 && LabelColumn.Column != null) {
            labelValueCursor = cursorBuilder.Create(LabelColumn.Column);
            labelTextCursor = cursorBuilder.CreateFormatted(LabelColumn.Column);
        }
        
        // tile color
        ExpressionCursor<double> xTileMinCursor = null, xTileMaxCursor = null;
        // For tiles on a continuously binned X axis, the bin's lower and upper bounds per row give
        // the tile's horizontal extent.
        if (isTileMarker && XAxis.IsContinuousBinnedAxis) {
            ExpressionCursorBuilder<double> xMin, xMax;
            panel.XRowMapper.TryCreateTransformedNumericRangeCursor(out xMin, out xMax);
            xTileMinCursor = cursorBuilder.Create(xMin);
            xTileMaxCursor = cursorBuilder.Create(xMax);
        }

        ExpressionCursor<double> yTileMinCursor = null, yTileMaxCursor = null;
        if (isTileMarker && YAxis.IsContinuousBinnedAxis) {
            ExpressionCursorBuilder<double> yMin, yMax;
            panel.YRowMapper.TryCreateTransformedNumericRangeCursor(out yMin, out yMax);
            yTileMinCursor = cursorBuilder.Create(yMin);
            yTileMaxCursor = cursorBuilder.Create(yMax);
        }
      
        // interactive marker
        ExpressionCursor<bool> interactiveCursor = null;
        // Without the Interactivity flag no cursor is made and every marker counts as interactive.
        if ((optionalMarkerProperties & OptionalMarkerProperties.Interactivity) != 0) {
            interactiveCursor = VisualizationData.CreateInteractiveCursor(cursorBuilder, scatterView, false);
        }
      
        // Non-interactive rows are filtered out for Simple and Tile markers only; for Chart
        // markers the filter is not applied.
        if (interactiveShapesOnly && mc != Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
            VisualizationData.WhereInteractive(cursorBuilder, scatterView);
        }

        var rowIndexCursor = cursorBuilder.CreateRowIndex();
        
        using (var rowCursor = cursorBuilder.Build()) {
            while (rowCursor.MoveNext()) {
                if (shapeCursor != null) {
                    // A row whose shape value is invalid is skipped before its position is read.
                    if (!shapeCursor.IsCurrentValueValid) continue;

                    marker.SetShape(shapeCursor.CurrentValue.Second, shapeCursor.CurrentValue.First);
                }
                // Rows without a valid position are skipped silently.
                if (cursor.IsCurrentValueValid) {
                    float x = cursor.CurrentValue.First;
                    float y = cursor.CurrentValue.Second;
                    
                    // The unjittered position is kept for tile overlap detection and
                    // one-label-per-tile deduplication, which must not depend on jitter.
                    marker.XUnjittered = x;
                    marker.YUnjittered = y;
                    float jitteredX = 0f;
                    float jitteredY = 0f;

                    // jitter
                    if (xJitterTable != null || yJitterTable != null) {
                        int key = 0;
                        foreach (var column in jitterCursors) {
                            // The key combines the grouping values as key × 37 + hash, with 0 for
                            // null, so rows with the same grouping values get the same key.
                            key = key * 37 + (column.CurrentValueAsObject?.GetHashCode() ?? 0);
                        }
                        if (xJitterTable != null) {
                            jitteredX = x;
                            x = xJitterTable.Jitter(key, x);
                            // Stores the offset jitter added, used below to move tile bounds and
                            // error ends with the marker: x 100 jittered to 107 gives an offset of
                            // 7.
                            jitteredX = x - jitteredX;
                        }
                        if (yJitterTable != null) {
                            jitteredY = y;
                            y = yJitterTable.Jitter(key, y);
                            jitteredY = y - jitteredY;
                        }
                    }

                    if (cullRectangle != null) {
                        // The cull test uses the jittered position, which is where the marker is
                        // drawn.
                        if (!cullRectangle.Value.Contains(x, y)) continue;
                    }

                    marker.X = x;
                    marker.Y = y;
                    
                    if (sizeCursor != null) {
                        marker.Size = sizeCursor.CurrentValue;
                    }

                    marker.Marked = markedCursor.CurrentValue;

                    if (colorCursor != null) {
                        marker.Color = colorCursor.CurrentValue;
                    }

                    if (markerRotationCursor != null) {
                        // C# keeps the sign of the dividend: 450 becomes 90 and -390 becomes -30;
                        // with counterclockwise rotation 90 becomes -90.
                        var rotation = markerRotationCursor.CurrentValue % 360.0;
                        marker.Rotation = (float)rotation * rotationFactor;
                    }

                    // set tile-bounds
                    if (isTileMarker) {
                        var tileMarker =  marker as TileMarker;
                        // Default bounds center the tile on the marker: at (50, 80) with tile size
                        // 10 × 6 they run from (45, 77) to (55, 83).
                        float sizeX = tileSize.Width / 2;
                        float sizeY = tileSize.Height / 2;
                        float lowx = x - sizeX;
                        float lowy = y - sizeY;
                        float higx = x + sizeX;
                        float higy = y + sizeY;

                        // The map-CRS branch needs both bin bounds on both axes plus a layer view
                        // context; the bin corners are transformed and shifted by the jitter
                        // offset.
                        if (xTileMinCursor != null && xTileMaxCursor != null && xTileMinCursor.IsCurrentValueValid &&
                            xTileMaxCursor.IsCurrentValueValid && yTileMinCursor != null && yTileMaxCursor != null &&
                            yTileMinCursor.IsCurrentValueValid && yTileMaxCursor.IsCurrentValueValid && layerViewContext != null) {
                            PointD p0, p1;
                            // assume crs transform, otherwise use else part of this 'if'
                            layerViewContext.CrsTransformation.Transform(new PointD(xTileMinCursor.CurrentValue, yTileMinCursor.CurrentValue), out p0);
                            layerViewContext.CrsTransformation.Transform(new PointD(xTileMaxCursor.CurrentValue, yTileMaxCursor.CurrentValue), out p1);

                            lowx = (float)p0.X + jitteredX;
                            higx = (float)p1.X + jitteredX;
                            lowy = (float)p0.Y + jitteredY;
                            higy = (float)p1.Y + jitteredY;
                        } else {
                             // Set's use line positions as bounds, note this works for all coordinate axis types
                            if (xTileMinCursor != null && xTileMaxCursor != null &&
                                xTileMinCursor.IsCurrentValueValid && xTileMaxCursor.IsCurrentValueValid) {
                                var xRangeF = panel.XDeviceMapper.MapToRawDevice(new Range(xTileMinCursor.CurrentValue, xTileMaxCursor.CurrentValue));
                                float lowX = xRangeF.Low + jitteredX;
                                float higX = xRangeF.High + jitteredX;
                                lowx = lowX;
                                higx = higX;
                            }
                            if ( yTileMinCursor != null && yTileMaxCursor != null &&
                                 yTileMinCursor.IsCurrentValueValid && yTileMaxCursor.IsCurrentValueValid) {
                                var yRangeF = panel.YDeviceMapper.MapToRawDevice(new Range(yTileMinCursor.CurrentValue, yTileMaxCursor.CurrentValue));
                                float lowY = yRangeF.Low + jitteredY;
                                float higY = yRangeF.High + jitteredY;
                                lowy = lowY;
                                higy = higY;
                            }                            
                        }
                                              
                        // Min and max put the edges in order when an axis is reversed, and the
                        // edges are rounded to whole pixels.
                        var tileBounds = RectangleF.FromLTRB((float)Math.Round(Math.Min(lowx, higx)), (float)Math.Round(Math.Min(lowy, higy)),
                                                              (float)Math.Round(Math.Max(lowx, higx)), (float)Math.Round(Math.Max(lowy, higy)));
                        tileMarker.TileBounds = tileBounds;
                    }
              
                    // Everything in this block is skipped when no optional properties were
                    // requested.
                    if (optionalMarkerProperties != OptionalMarkerProperties.None) {


                        // Clears all error ends left from the previous row before this row's valid
                        // ones are set.
                        if (xErrorBarsVisible || yErrorBarsVisible) {
                            marker.ClearError();
                        }

                        if (xErrorBarsVisible) {
                            if (upperXErrorCursor != null && upperXErrorCursor.IsCurrentValueValid) {
                                // Error ends are moved by the jitter offset so bars stay attached
                                // to the jittered marker.
                                marker.XUpperError = upperXErrorCursor.CurrentValue + jitteredX;
                            }
                            if (lowerXErrorCursor != null && lowerXErrorCursor.IsCurrentValueValid) {
                                marker.XLowerError = lowerXErrorCursor.CurrentValue + jitteredX;
                            }
                        }
                        if (yErrorBarsVisible) {   
                            if (upperYErrorCursor != null && upperYErrorCursor.IsCurrentValueValid) {
                                marker.YUpperError = upperYErrorCursor.CurrentValue + jitteredY;
                            }
                            if (lowerYErrorCursor != null && lowerYErrorCursor.IsCurrentValueValid) {
                                marker.YLowerError = lowerYErrorCursor.CurrentValue + jitteredY;
                            }
                        }
                        
                        if (labelValueCursor != null) {
                            marker.LabelValue = labelValueCursor.CurrentDataValueDoNotUse;
                        }
                        
                        // A marker counts as interactive when no interactive cursor exists.
                        marker.Interactive = interactiveCursor == null || interactiveCursor.CurrentValue;

                        if ( labelTextCursor != null) {
                            marker.LabelText = labelTextCursor.CurrentValue;
                        }
                    }
                    
                    marker.RowIndex = rowIndexCursor.CurrentValue;

                    // The effect runs after this row's color is set, so for Simple and Tile
                    // markers it changes the row's own color.
                    if (effect != null) {
                        effect.ApplyEffect(marker);
                    }
                    
                    // The same marker object is yielded for every row.
                    yield return marker;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a factor of 0 or less, which callers treat as no jitter in that direction;
    /// otherwise jitter is limited to the given panel range.
    /// </summary>
    private static JitterTable CreateJitterTable(double jitterFactor, JitterDirection direction, float lowerLimit, float upperLimit) {
        if (jitterFactor <= 0) {
            return null;
        } 
        return new JitterTable((float)jitterFactor, direction) {
             LowerLimit = lowerLimit,
            UpperLimit = upperLimit
        };
        
    }

    private MarkerShapeMapper CreateShapeMapper() {
        // Shape mapping applies only to Simple markers with a shape expression; null tells callers
        // to use the fixed default shape.
        if (MarkerClass != Elteno.Dxp.Application.Visuals.MarkerClass.Simple) {
            return null;
        }
        var expr = markerShapeAxis.PlotExpression;
        return expr.IsEmpty ? null : ShapeAxis.CreateShapeMapper();
    }

    private MarkerShape GetFixedMarkerShape() {
        return markerShapeAxis.DefaultShape;
    }
    #endregion
    
    #region Drawing

    /// <summary>
    /// Draws the line connecting markers in one of two passes: OnRenderPanel calls it before the
    /// markers with isBackground true and after the error bars with false, and only the pass
    /// matching LineConnection.IsBackground draws. Rows are ordered by category and then by the
    /// order axis, a new line starts for each category, and the same jitter as the markers is
    /// applied.
    /// </summary>
    private void DrawLineConnection(RenderContext ctx, Plot2dPanel panel, bool isBackground, VisualViewContext viewContext) {
        if (LineConnection.IsBackground != isBackground) return;

        var categoryMapper = LineConnection.ConnectionAxis.Categorical.RowMapper;
        var orderMapper = LineConnection.OrderAxis.Continuous.RowMapper;
        // Nothing is drawn when neither a connection category nor an order expression is set.
        if (categoryMapper.IsEmpty && orderMapper.IsEmpty) return;

        var line = new LineDrawer(ctx, LineConnection.Width);
        using (line) {
            line.DrawArrows = LineConnection.ShowArrows;
            // The fixed line color takes the layer's transparency into account.
            line.Color = GetColorAdjustedForTransparency(ColorInfo.FromColor(LineConnection.Color));

            DataRowCursorBuilder cursorBuilder;
            ExpressionCursor<int> categoryIndexCursor = null;
            ExpressionCursor<double> orderCursor = null;
            JitterTable jitterX, jitterY;
            List<IDataRowCompatibleCursor> jitterCursors = null;
            IDataRowCompatibleCursor<ColorInfo> colorCursor = null;
            IDataRowCompatibleCursor<Pair<float, float>> cursor;
            using (Timing.BeginBlock("ScatterLayer.DrawLineConnection.SetupIterator")) {
                cursorBuilder = new DataRowCursorBuilder(Visualization.PlotDataModel.View);
                if (!categoryMapper.IsEmpty) {
                    var column = Visualization.PlotDataModel.View.GetColumn(PlotDataModelNames.GetAxisIndexColumnName(LineConnection.ConnectionAxis.Name));
                    categoryIndexCursor = cursorBuilder.Create<int>(column);
                    // The category sort is added first, so it is the primary key and the order
                    // value only sorts within a category.
                    cursorBuilder.AddOrderBy(categoryIndexCursor, SortOrder.Ascending);
                }

                jitterX = CreateJitterTable(XJitter, JitterDirection.X, panel.InnerBounds.Left, panel.InnerBounds.Right);
                jitterY = CreateJitterTable(YJitter, JitterDirection.Y, panel.InnerBounds.Top, panel.InnerBounds.Bottom);

                var mapChartDataLayer = Context.GetAncestor<MapChartDataLayer>();
                var layerViewContext = viewContext != null && mapChartDataLayer != null
                    ? viewContext.Items.GetMapChartLayerViewContext(mapChartDataLayer, panel) as MarkerLayerViewContext
                    : null;
                cursor = Plot2dPanelCursor.CreateCursor(
                    panel, false, cursorBuilder, layerViewContext, Visualization.PlotDataModel.View, this);

                if (jitterX != null || jitterY != null) {
                    jitterCursors = new List<IDataRowCompatibleCursor>();
                    foreach (var column in Visualization.EnumerateGroupingDimensions()) {
                        jitterCursors.Add(cursorBuilder.Create(column));
                    }
                }

                var panelRows = GetPanelRows(panel);
                // Returning here still disposes the line drawer through the using block.
                if (panelRows.Count == 0) {
                    return;
                }
                cursorBuilder.Where(panelRows);
               
                var mc = MarkerClass;
                // Lines take the per-point marker color only for Simple and Tile markers; pie
                // markers keep the fixed color.
                if (LineConnection.UseMarkerColor)
                {
                    if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Simple || mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
                        int trellisFeatureIndex = panel.TrellisFeatureIndex;
                        bool isTrellising = panel.IsTrellising;
                        var mapChartDataLayer1 = Context.GetAncestor<MapChartDataLayer>();
                        // handle marking by color
                        if (mapChartDataLayer1 != null) {
                            trellisFeatureIndex = mapChartDataLayer1.Visualization.GetTrellisFeatureIndexForColoring(panelRows.First,
                                ColorAxis);
                            isTrellising = trellisFeatureIndex != -1;
                        }
                        colorCursor = ColorAxis.CreateColorCursor(isTrellising, trellisFeatureIndex, cursorBuilder);
                    }
                }

                if (orderMapper != null && !orderMapper.IsEmpty) {
                    ExpressionCursorBuilder<double> orderBuilder;
                    orderMapper.TryCreateTransformedNumericCursor(out orderBuilder);
                    orderCursor = cursorBuilder.Create(orderBuilder);
                    cursorBuilder.AddOrderBy(orderCursor, SortOrder.Ascending);
                }
            }

            float x = 0, y = 0;
            // Starts at 0, so the first category, when it has index 0, does not end a line that
            // holds no points yet.
            int lastCategoryIndex = 0;
            using (var rowCursor = cursorBuilder.Build()) {
                while (rowCursor.MoveNext()) {
                    if (!cursor.IsCurrentValueValid) continue;
                    // Rows without a valid position or order value add no point to the line.
                    if (orderCursor != null && !orderCursor.IsCurrentValueValid) continue;

                    // A change of category ends the current line so separate categories are not
                    // joined.
                    if (categoryIndexCursor != null && lastCategoryIndex != categoryIndexCursor.CurrentValue) {
                        line.EndLine();
                        lastCategoryIndex = categoryIndexCursor.CurrentValue;
                    }
                                      
                    x = cursor.CurrentValue.First;
                    y = cursor.CurrentValue.Second;
                    
                    // jitter
                    if (jitterCursors != null) {
                        int key = 0;
                        foreach (var column in jitterCursors) {
                            key = key * 37 + (column.CurrentValueAsObject?.GetHashCode() ?? 0);
                        }
                        if (jitterX != null) {
                            x = jitterX.Jitter(key, x);
                        }
                        if (jitterY != null) {
                            y = jitterY.Jitter(key, y);
                        }
                    }

                    if (colorCursor != null) {
                        line.AddPoint(new PointF(x, y), colorCursor.CurrentValue);
                    } else {
                        line.AddPoint(new PointF(x, y));
                    }
                }
            }
            // Flushes the points of the last category.
            line.EndLine();
        }
    }

    /// <summary>
    /// Renders the pie at one marker's position over its inner rows, then draws the labels the pie
    /// renderer produced and appends them to the shared list read later by OnPickPanel.
    /// </summary>
    private void DrawPie(RenderContext ctx, Plot2dViewContext viewContext, Marker shape, IList<RenderedLabel> renderedPieLabels,
        Plot2dPanel panel, LabelVisibility currentVisibility, ColorEffect markedOutlineEffect) {
        var dataAttributes = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
        PieChartVisualAttributes visualAttributes = pieMarker.VisualAttributes;
        // The marker's row index is the outer row, and FindPieRows turns it into the inner rows
        // that become this pie's sectors.
        IndexSet pieRows = FindPieRows(viewContext, shape.RowIndex);
        dataAttributes.Panel.Rows = pieRows;
        if (pieRows != null && !pieRows.IsEmpty) {
            IList<RenderedLabel> newRenderedPieLabels = new List<RenderedLabel>();
            PieChartRenderer.Render(panel, viewContext, dataAttributes, visualAttributes, newRenderedPieLabels,
                markedOutlineEffect);
            RenderContext pieCtx = dataAttributes.RenderContext;
            using (pieCtx.UseFont(visualAttributes.LabelFontInternal)) {
                var labelsToBeShown = new List<RenderedLabel>();
                foreach (RenderedLabel label in newRenderedPieLabels) {
                    // The limit is checked against labels from earlier pies only, since the shared
                    // list grows after the loop: with a limit of 100 and 98 drawn, a pie with five
                    // labels brings the total to 103.
                    bool reachedLabelLimit = renderedPieLabels.Count >= MaxNumberOfLabels;
                    bool unmarkedLabelToBeDisplayed = currentVisibility == LabelVisibility.All;
                    // Marked-only labels appear only for marked markers, and not at all when
                    // SkipMarkedAppearance is true.
                    bool markedLabelToBeDisplayed = currentVisibility == LabelVisibility.Marked && !SkipMarkedAppearance && shape.Marked;
                    if (!reachedLabelLimit && (unmarkedLabelToBeDisplayed || markedLabelToBeDisplayed)) {
                        labelsToBeShown.Add(label);
                    }
                }

                if (visualAttributes.LabelPosition == LabelPosition.Outside) {
                    // Outside labels use plain text in the container's color unless the layer is
                    // inside a map chart, where they get a glow.
                    bool simpleOutsideStyle = Context.GetAncestor<MapChart>() == null &&
                                              Context.GetAncestor<Elteno.Dxp.Application.Visuals.Maps.MapChart>() == null;
                    foreach (RenderedLabel label in labelsToBeShown) {
                        if (simpleOutsideStyle) {
                            pieCtx.DrawString(viewContext.ContainerBox.Color, label.Label, label.Bounds, false);
                        } else {
                            pieCtx.DrawStringWithSimpleGlow(GlobalColors.DefaultTextColor, ColorInfo.White,
                                                            label.Label, Rectangle.Ceiling(label.Bounds));
                        }
                        renderedPieLabels.Add(label);
                    }
                } else {
                    PieChartLayout layout = PieChartRenderer.GetPieChartLayout(panel, viewContext, dataAttributes,
                                                                               visualAttributes);
                    bool labelsAreAllInsideSector = AreAllLabelsCompletelyInside(labelsToBeShown, layout, dataAttributes,
                                                                                 visualAttributes);

                    // Inside labels go to the front layer only when the context is not already
                    // drawing there and the layer is not inside a MapChart.
                    bool doDrawToFrontLayer = !pieCtx.IsDrawingToFrontLayer;
                    doDrawToFrontLayer &= Context.GetAncestor<MapChart>() == null;
                    bool hasTransparency = false;
                    var vis = Context.GetAncestor<Visualization>();
                    if (vis != null && vis.SupportsTransparency) {
                        hasTransparency = vis.Transparency > 0;
                    }

                    foreach (RenderedLabel label in labelsToBeShown) {
                        // The best-readability color against the sector is used only when every
                        // label fits inside its sector and the visualization has no transparency;
                        // otherwise labels get a glow.
                        if (labelsAreAllInsideSector && !hasTransparency) {
                            ColorInfo readabilityColor = ColorInfo.GetBestReadabilityColor(
                                GetSectorInfo(label, layout).SectorColor, viewContext.ContainerBox.Color,
                                viewContext.ContainerBox.SecondaryColor);
                            pieCtx.DrawString(readabilityColor, label.Label, label.Bounds, doDrawToFrontLayer);
                        } else {
                            pieCtx.DrawStringWithSimpleGlow(viewContext.ContainerBox.Color, viewContext.ContainerBox.SecondaryColor, 
                                label.Label, Rectangle.Round(label.Bounds));
                        }
                        renderedPieLabels.Add(label);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when each label's four corners lie inside its sector; sectors with a NaN value are not
    /// checked, and an empty label list gives true.
    /// </summary>
    private static bool AreAllLabelsCompletelyInside(IEnumerable<RenderedLabel> labels, PieChartLayout pieChartLayout,
                                                     PieChartDataAttributes dataAttributes,
                                                     PieChartVisualAttributes visualAttributes)
    {
        foreach (RenderedLabel label in labels) {
            PieChartSectorInformation sectorInfo = GetSectorInfo(label, pieChartLayout);
            if (!double.IsNaN(sectorInfo.Value)) {
                RectangleF r = label.Bounds;
                using (SfRegion sector = sectorInfo.GetPieSector(dataAttributes, visualAttributes)) {
                    if (!(sector.IsVisible(new PointF(r.Left, r.Top)) &&
                          sector.IsVisible(new PointF(r.Right, r.Top)) &&
                          sector.IsVisible(new PointF(r.Right, r.Bottom)) && 
                          sector.IsVisible(new PointF(r.Left, r.Bottom)))) { return false; }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Finds the sector whose Index equals the label's integer Tag; returns null when no sector
    /// matches or the Tag is not an int.
    /// </summary>
    private static PieChartSectorInformation GetSectorInfo(RenderedLabel label, PieChartLayout pieChartLayout)
    {
        foreach (PieChartSectorInformation sectorInfo in pieChartLayout) {
            if (label.Tag is int && sectorInfo.Index == (int) label.Tag) {
                return sectorInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Draws the highlight of the pie whose inner rows overlap the highlighted inner rows and
    /// returns the marker's row index, so its label can be highlighted too; returns -1 when nothing
    /// overlaps.
    /// </summary>
    private int DrawPieHighlight(RenderContext ctx, Plot2dViewContext viewContext, Marker shape, Plot2dPanel panel,
        IndexSet highlightedInnerRows) {
        if (highlightedInnerRows.IsEmpty) {
            return -1;
        }
        var chartAttr = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
        PieChartVisualAttributes visAttrs = pieMarker.VisualAttributes;
        IndexSet pieRows = FindPieRows(viewContext, shape.RowIndex);
        chartAttr.Panel.Rows = pieRows;
        if (pieRows != null && !pieRows.IsEmpty) {
            IndexSet foundRows = IndexSet.And(highlightedInnerRows, pieRows);
            if (!foundRows.IsEmpty) {
                PieChartRenderer.RenderPanelHighlight(panel, viewContext, chartAttr, visAttrs, foundRows);
                return shape.RowIndex;
            }
        }
        return -1;
    }

    /// <summary>
    /// For internal use. Do not rely on this method in your code.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal IndexSet FindPieRows(Plot2dViewContext viewContext, int pieIndex) {
        // Maps an outer row of the plot view to the range of inner rows that forms its pie. The
        // first and last inner row of every outer row are cached in the view context's layout
        // items and built on first use by one scan of the inner view. Returns null when a view or
        // the layout items are missing.
        DataView2WithHierarchies view = Visualization.PlotDataModel.View, innerview = Visualization.PlotDataModel.InnerView;
        if (view == null || innerview == null) return null;
        using (DisposeHandle<VisualViewContextLayoutItems> layoutItemHandle = viewContext.LayoutItemsHandle) {
            if (layoutItemHandle == null) return null;
            IList<int> innerrowsfirst = layoutItemHandle.Value.GetScatterLayerInnerRowsFirst(Visualization);
            IList<int> innerrowslast = layoutItemHandle.Value.GetScatterLayerInnerRowsLast(Visualization);
            // Cache miss: builds arrays indexed by outer row id, filled with -1 for outer rows
            // that have no inner rows.
            if ((innerrowsfirst == null) || (innerrowslast == null)) {
                int viewRowCount = Visualization.PlotDataModel.View.GetRowCount();
                int innerRowCount = Visualization.PlotDataModel.InnerView.GetRowCount();
                innerrowsfirst = new ChunkedArray<int>(-1, viewRowCount);
                innerrowslast = new ChunkedArray<int>(-1, viewRowCount);
                for (int i = 0; i < viewRowCount; i++) {
                    innerrowsfirst[i] = -1;
                    innerrowslast[i] = -1;
                }
                IDataColumn outerIdColumn = Visualization.PlotDataModel.InnerView.GetColumn(PlotDataModel.OuterRowIdColumnName);
                // The outer-id column must have one value per inner row.
                Robustness.Validate(outerIdColumn.RowValues.Count == innerRowCount, "Wrong column lengths?");
                var innerDataRowCursorBuilder = new DataRowCursorBuilder(Visualization.PlotDataModel.InnerView);
                var outeridcursor = innerDataRowCursorBuilder.Create<int>(outerIdColumn);
                var rowindexcursor = innerDataRowCursorBuilder.CreateRowIndex();
                using (var innerRowCursor = innerDataRowCursorBuilder.Build()) {
                    int lastid = -1;
                    while (innerRowCursor.MoveNext()) {
                        // The scan needs inner rows grouped by ascending outer id; if an id
                        // decreases, an empty set is returned and nothing is cached.
                        if (outeridcursor.CurrentValue < lastid) {
                            // this makes code failsafe, but slows down first operation a bit
                            return new IndexSet(TrellisVisualization.PlotDataModel.InnerView.GetRowCount(), false); // prevent infinite loop
                        } else {
                            lastid = outeridcursor.CurrentValue;
                        }
                        // Example: outer ids 0,0,1,1,1,3 give first/last of 0/1 for id 0, 2/4 for
                        // id 1 and 5/5 for id 3, while id 2 stays at -1.
                        if (innerrowsfirst[(lastid)] < 0) {
                            innerrowsfirst[(lastid)] = rowindexcursor.CurrentValue;
                        }
                        innerrowslast[(lastid)] = rowindexcursor.CurrentValue;
                    }
                }
                layoutItemHandle.Value.SetScatterLayerInnerRowsFirst(innerrowsfirst, Visualization);
                layoutItemHandle.Value.SetScatterLayerInnerRowsLast(innerrowslast, Visualization);
            }
            var foundrows = new IndexSet(TrellisVisualization.PlotDataModel.InnerView.GetRowCount(), false);
            // The inner rows of one pie are contiguous, so the range is added as a start and a
            // count: for id 1 above, rows 2 to 4.
            if (innerrowsfirst.Count != 0 && innerrowsfirst[(pieIndex)] >= 0) {
                foundrows.AddIndexes(innerrowsfirst[(pieIndex)],
                    innerrowslast[(pieIndex)] - innerrowsfirst[(pieIndex)] + 1);
            }
            return foundrows;
        }
    }

    /// <summary>
    /// Replaces how some tooltip details are computed: returns a retriever for the override, or
    /// null to keep the default.
    /// </summary>
    internal DetailsRetriever GetPlotDetailOverride(DetailItem detailItem) {
        switch (MarkerClass) {
            case Elteno.Dxp.Application.Visuals.MarkerClass.Chart:
                var named = detailItem as NamedDetailItem;
                // For pie markers, a visible detail named "Ratio" is computed from the sector's
                // arc.
                if (named != null && named.Name == "Ratio" && detailItem.Visible) {
                    return new DetailsRetriever(theSector => {
                        if (theSector == null) {
                            return null;
                        }
                        var formatter =
                            (NumberFormatter) DataType.Real.CreateLocalizedFormatter();
                        formatter.Category = NumberFormatCategory.Percentage;
                        formatter.DecimalDigits = pieMarker.VisualAttributes.LabelPercentageDecimalDigits;
                        // The arc is in degrees, so a 90-degree sector is 0.25, shown as a
                        // percentage with the pie's configured decimal digits.
                        var strpercent = formatter.Format(theSector.ArcRaw / 360.0);
                        if (detailItem.IncludeValueName) {
                            return new TextPlotDetail(Resources.PieChartMarkerDetailRatio,
                                strpercent,
                                100);
                        }
                        return new TextPlotDetail(strpercent, 100);


                    });
                }
                break;

            // Tiles have no size or shape, so those detail items get an empty retriever.
            case Elteno.Dxp.Application.Visuals.MarkerClass.Tile: // in tile there are no sizes or shapes
                var axisDetailItem = detailItem as AxisDetailItem;
                if (axisDetailItem != null &&
                    (axisDetailItem.Axis == SizeAxis || axisDetailItem.Axis == ShapeAxis)) {
                    return new DetailsRetriever();
                }
                break;
        }
        return null;
    }

    #endregion

    #region GeneratePlotMessages

    /// <summary>
    /// Adds configuration errors for tile mode: an axis that cannot be tiled, or a transformed (for
    /// example log) axis.
    /// </summary>
    internal void GeneratePlotMessages(IList<PlotMessage> messages) {
        bool xCanBeTiled = GetAxisCanBeTiled(XAxis);
        bool yCanBeTiled = GetAxisCanBeTiled(YAxis);
        
        if (IsTiledMarkersOn) {
            if (!xCanBeTiled || !yCanBeTiled) {
                messages.Add(PlotMessage.Error(Resources.ConfigurationError_Tiles_CombinedWithDateTimeValues));
            }
        }

        #region Tiled Markers Range Errors

        if (IsTiledMarkersOn) {
            if ((XAxis.TransformType != AxisTransformType.None) || (YAxis.TransformType != AxisTransformType.None)) {
                messages.Add(PlotMessage.Error(Resources.ConfigurationError_Tiles_CombinedWithLogScale));
            }
        }

        #endregion
    }

    /// <summary>
    /// An axis without a data type cannot be tiled; a time axis can only when it is continuously
    /// binned.
    /// </summary>
    private static bool GetAxisCanBeTiled(ScaleAxis scaleAxis) {
        return scaleAxis.DataType != null && (scaleAxis.DataType.IsTime == false || scaleAxis.IsContinuousBinnedAxis);
    }

    #endregion
    
    #region Label helpers

    /// <summary>
    /// Measures a text label and adds it to the accumulator at the marker's position; null text
    /// adds nothing.
    /// </summary>
    private static void TryAddLabel(string labelText, ScatterLabelAccumulator scatterLabelAccumulator, RenderContext ctx, SizeF layoutSize, Marker shape,
                             LabelledMarkerIdentifier markerIdentifier, MarkerLabelLayout markerLabelLayout, SizeF lastTiledMarkerSize) {
        if (labelText == null) return;
        labelText = labelText.Trim();
        var size = ctx.MeasureString(labelText, 0f);
        float sw = size.Width;
        // Width is the text width plus 6 pixels, capped by the layout size; height is at least the
        // font height, also capped.
        float w = Math.Min(layoutSize.Width, sw + 6);
        float h = Math.Min(layoutSize.Height, Math.Max(ctx.FontHeight, size.Height));
        // True when the text is wider than the capped box plus 2: text 120 wide in an 80-wide
        // layout gives w = 80, and 120 > 82.
        bool needleftmargin = sw > w + 2;
        scatterLabelAccumulator.AddTextMarkerLabel(shape.X, shape.Y, shape.Size, shape.RowIndex, shape.Interactive, labelText,
                                    new SizeF((float) Math.Ceiling(w), (float) Math.Ceiling(h)), markerIdentifier,
                                    needleftmargin, shape.Color, markerLabelLayout, lastTiledMarkerSize);
    }
    

    /// <summary>
    /// Computes the largest size an individual label can have and have all the necessary labels still be visible.
    /// </summary>
    private SizeF ComputeRelativeLabelSize(Plot2dPanel panel, RenderContext ctx, int markedRows,
                                           bool hasTransform, bool renderImages, bool isPrinting,
                                           out PrintHelper printHelper) {
        // Chooses the maximum size of one label, in three ways: image labels, plain text, or text
        // for the virtual renderer.
        printHelper = null;
        SizeF relativeLabelSize;
        if (renderImages) {
            // Image labels get LabelImageSize percent denormalized onto a range from 15 pixels to
            // the smaller panel side, rounded to an int.
            double panelSize =  Math.Min(panel.OuterBounds.Size.Width, panel.OuterBounds.Size.Height);
            // Control max size
            var range = new Range(15, panelSize);
            int newLabelSize =
                Convert.ToInt32(Range.Denormalize(new Range(0, (double) LabelImageSize/100), range).High);
            relativeLabelSize = new SizeF(newLabelSize, newLabelSize);
            // When printing, a PrintHelper rescales this size to printer DPI for the renderer
            // results.
            if (isPrinting) {
                printHelper = new PrintHelper(ctx.Graphics, newLabelSize);
            }
        } else if (!hasTransform) {
            // Plain text labels may use 40 percent of the panel width and 20 percent of its
            // height: 500 × 300 gives 200 × 60.
            float width = 0.4f*panel.OuterBounds.Width;
            float height = 0.2f*panel.OuterBounds.Height;

            relativeLabelSize = new SizeF((float)Math.Ceiling(width), (float)Math.Ceiling(height));
        } else {
            // The caller passes the virtual-renderer flag as hasTransform; the label count is
            // capped by MaxNumberOfLabels before sizing.
            relativeLabelSize = ComputeLabelSizeForTextWithTransform(Math.Min(markedRows, MaxNumberOfLabels), ctx.FontHeight,
                panel.OuterBounds.Width, panel.OuterBounds.Height);
        }
        return relativeLabelSize;
    }

    #endregion

    /// <summary>
    /// Collects the labels of one panel, lays them out and stores the layout in the panel's custom
    /// properties. OnRenderPanelLabels, OnRenderPanelHighlight and OnPickPanel read that stored
    /// layout. Returns without storing anything when there is no label column, no rows to label, no
    /// virtual column producer, or no image factory from an existing manager.
    /// </summary>
    internal void OnLayoutPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        IDataColumn labelDataColumn = LabelColumn.Column;
        if (labelDataColumn == null) {
            return;
        }
        IndexSet panelRows = GetPanelRows(panel);
        IndexSet labelRows = null;
        // All labels every panel row; Marked labels marked rows in the panel unless
        // SkipMarkedAppearance; any other visibility yields null and no labels.
        if (LabelVisibility == Elteno.Dxp.Application.Visuals.LabelVisibility.All) {
            labelRows = panelRows;
        } else if (LabelVisibility == Elteno.Dxp.Application.Visuals.LabelVisibility.Marked && !SkipMarkedAppearance) {
            IndexSet markedRows = Visualization.GetMarkedRows_DoNotUseForNewCode();
            if (markedRows != null) {
                labelRows = IndexSet.And(markedRows, panelRows);
            }
        }
        if (labelRows == null) {
            return;
        }

        bool isVirtualRenderer = LabelRendererSettings is VirtualValueRendererSettings;
        bool isDefaultTextRenderer = !isVirtualRenderer && LabelRendererSettings is DefaultValueRendererSettings;
        // A virtual renderer without a column producer cannot produce values.
        if (isVirtualRenderer && ((VirtualValueRendererSettings)LabelRendererSettings).VirtualColumnProducer == null) {
            return;
        }
        // For the virtual renderer the wrapped renderer decides whether text, link or image labels
        // are made.
        ValueRendererSettings rendererSettings = isVirtualRenderer
            ? ((VirtualValueRendererSettings)LabelRendererSettings).ValueRenderer
            : LabelRendererSettings;
        // Everything except default text and link renderers produces image labels.
        bool renderImages = !(rendererSettings is DefaultValueRendererSettings) && !(rendererSettings is LinkValueRendererSettings);
        ImageFactoryManager imageFactoryManager = viewContext.LabelImageFactoryManager;
        ImageFactory imageFactory = null;
        // When a manager exists but has no factory for these settings, no layout is produced.
        if (imageFactoryManager != null && !imageFactoryManager.TryGetImageFactory(LabelRendererSettings, out imageFactory)) {
            return;
        }
        bool isPrinting = ctx.RenderPurpose == RenderPurpose.Export;
        bool ownsImageFactory = false;
        // Without a manager, non-text renderers get their own factory for this call; the call is
        // then treated as printing so results are awaited, and the factory is disposed at the end.
        if (!isDefaultTextRenderer && imageFactory == null) {
            isPrinting = true;
            imageFactory = new ImageFactory(LabelRendererSettings, 10000);
            ownsImageFactory = true;
        }

        using (ctx.UseFont(LabelFont)) {
            int maxLabels = MaxNumberOfLabels;
            var accumulator = new ScatterLabelAccumulator();
            PrintHelper printHelper;
            SizeF labelSize = ComputeRelativeLabelSize(panel, ctx, labelRows.Count, isVirtualRenderer, renderImages, isPrinting, out printHelper);
            const OptionalMarkerProperties markerProperties = OptionalMarkerProperties.RowId | OptionalMarkerProperties.LabelTextAndValue | OptionalMarkerProperties.Interactivity;
            // Enumerates labeled rows in both marking states, with row ids, label data and
            // interactivity filled.
            IEnumerable<Marker> markers = EnumerateMarkers(viewContext, panel, labelRows, MarkingState.Any, optionalMarkerProperties: markerProperties);
            bool isTiled = IsTiledMarkersOn;
            // In tile mode only one label per tile position is kept: for each unjittered position
            // the last row seen wins.
            if (isTiled) {
                // only one label per tile position
                var usedCoordinates = new Dictionary<PointF, int>();
                SizeF maxTileSize = GetTileMinMaxSize(panel, viewContext).Second;
                // When the largest tile is shorter than the font, no positions are collected, so
                // the row set below is empty and no tile labels appear.
                if (maxTileSize.Height >= ctx.FontHeight) {
                    foreach (Marker marker in markers) {
                        usedCoordinates[new PointF(marker.XUnjittered, marker.YUnjittered)] = marker.RowIndex;
                    }
                }
                var tileRows = new IndexSet(labelRows.Capacity, usedCoordinates.Values);
                markers = EnumerateMarkers(viewContext, panel, tileRows, MarkingState.Any, optionalMarkerProperties: markerProperties);
            }

            var categoryIdentifierColumns = new List<CxxDataColumn>();
            foreach (IDataColumn column in Visualization.EnumerateGroupingDimensions()) {
                categoryIdentifierColumns.Add(DataColumn.GetImplementationColumn(column));
            }

            foreach (Marker marker in markers) {
                // Non-tiled layers stop once the accumulator holds MaxNumberOfLabels labels; tiled
                // layers have no such cap.
                if (!isTiled && accumulator.Count >= maxLabels) {
                    break;
                }
                // Markers whose bounds miss the panel get no label.
                if (!panel.OuterBounds.IntersectsWith(marker.GetBounds())) {
                    continue;
                }
                int rowIndex = marker.RowIndex;
                // The identifier is built from the grouping-dimension values of the marker's row.
                var markerIdentifier = new Lazy<LabelledMarkerIdentifier>(() => {
                    var categoryValues = new object[categoryIdentifierColumns.Count];
                    for (int i = 0; i < categoryIdentifierColumns.Count; i++) {
                        categoryValues[i] = categoryIdentifierColumns[i].InternalRowValues[rowIndex];
                    }
                    return new LabelledMarkerIdentifier(categoryValues);
                });
                DataValue labelValue = marker.LabelValue;
                bool isEmptyString = labelValue.DataType == DataType.String && string.IsNullOrEmpty((string)labelValue.ValidValue);
                string labelText = marker.LabelText;
                if (isDefaultTextRenderer) {
                    // Reads as (not empty and not null) or ShowEmptyLabels, so empty and null
                    // values are labeled only when ShowEmptyLabels is set.
                    if (!isEmptyString && !labelValue.IsNullValue || ShowEmptyLabels) {
                        TryAddLabel(labelText, accumulator, ctx, labelSize, marker, markerIdentifier.Value, MarkerLabelLayout, GetTileMarkerSize(marker));
                    }
                } else {
                    var valueProperties = new DataValueProperties(labelDataColumn.Properties);
                    // Printing uses the DPI-scaled size from PrintHelper; otherwise the label size
                    // is truncated to ints.
                    int width = printHelper != null ? printHelper.InitialWidth : (int)labelSize.Width;
                    int height = printHelper != null ? printHelper.InitialHeight : (int)labelSize.Height;
                    AsyncValueRendererResult rendererResult = imageFactory.CreateRendererResult(width, height, valueProperties, labelValue, labelText,
                        viewContext.ContainerBox.GetImageScaleFactor());
                    if (renderImages) {
                        // Image labels skip only null values; an empty string still gets an image.
                        if (!labelValue.IsNullValue || ShowEmptyLabels) {
                            accumulator.AddImageMarkerLabel(marker.X, marker.Y, marker.Size, marker.RowIndex, marker.Interactive, labelSize,
                                rendererResult, markerIdentifier.Value, MarkerLabelLayout, GetTileMarkerSize(marker));
                        }
                    } else if (!isEmptyString && !labelValue.IsNullValue || ShowEmptyLabels) {
                        if (rendererSettings is DefaultValueRendererSettings) {
                            accumulator.AddTextMarkerLabel(marker.X, marker.Y, marker.Size, marker.RowIndex, marker.Interactive, rendererResult,
                                labelSize, markerIdentifier.Value, marker.Color, MarkerLabelLayout, GetTileMarkerSize(marker), ctx);
                        } else if (rendererSettings is LinkValueRendererSettings) {
                            accumulator.AddLinkMarkerLabel(marker.X, marker.Y, marker.Size, marker.RowIndex, marker.Interactive, rendererResult,
                                labelSize, !isVirtualRenderer, markerIdentifier.Value, MarkerLabelLayout, GetTileMarkerSize(marker), ctx);
                        }
                    }
                }
            }

            // When printing, all image results are awaited before layout, so the layout has the
            // final images.
            if (isPrinting && imageFactory != null) {
                imageFactory.WaitAllCaution();
            }

            ScatterLabelLayout layout;
            // Centered labels, and all tile labels, use the centered layout; otherwise labels are
            // placed around markers using the panel's placement bitmap and the moved labels.
            if (MarkerLabelLayout == Elteno.Dxp.Application.Visuals.MarkerLabelLayout.Center || IsTiledMarkersOn) {
                layout = accumulator.PerformCenterLayout();
            } else {
                layout = accumulator.PerformLayout(panel.LabelPlacementBitmap, MovedLabels);
            }
            // Any layout from an earlier pass is replaced under the key that the render, highlight
            // and pick methods look up.
            string layoutKey = "LabelLayout" + Visualization.DocumentNodeId;
            if (panel.CustomProperties.ContainsKey(layoutKey)) {
                panel.CustomProperties.Remove(layoutKey);
            }
            panel.CustomProperties.Add(layoutKey, layout);
        }
        if (ownsImageFactory) {
            imageFactory?.Dispose();
        }
    }

    /// <summary>
    /// Draws the label layout stored by OnLayoutPanelLabels; nothing is drawn when no layout is
    /// stored for this visualization.
    /// </summary>
    internal void OnRenderPanelLabels(RenderContext ctx, Plot2dPanel panel, bool isMovedLabels) {
        object obj;
        ScatterLabelLayout layout = null;
        if (panel.CustomProperties.TryGetValue("LabelLayout" + Visualization.DocumentNodeId, out obj)) {
            layout = (ScatterLabelLayout) obj;
            using (ctx.UseFont(LabelFont)) {
                layout.Render(ctx, panel.ViewContext.ContainerBox, MarkerClass, isMovedLabels);
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal Pair<SizeF, SizeF> GetTileMinMaxSize(Plot2dPanel panel, Plot2dViewContext viewContext) {
        object obj;
        if (panel.CustomProperties.TryGetValue("TileSizes", out obj))
            return (Pair<SizeF, SizeF>) obj;

        // Each axis counts one data unit as one tile, so panelWidth and panelHeight of 1 give the
        // pixels per unit.
        float panelWidth = 1, panelHeight = 1; // this is in device-range, but needs to be converted

        double resW = panel.XDeviceMapper.NumericRange.Span;
        double resH = panel.YDeviceMapper.NumericRange.Span;
        double devW = panel.XDeviceMapper.DeviceRange.Span;
        double devH = panel.YDeviceMapper.DeviceRange.Span;
        Pair<SizeF, SizeF> sizes;
        // In a map chart the GDI span of the whole map extent is divided by the extent's span to
        // get pixels per map unit, then passed through the map chart transform; a zero map span
        // falls back to the whole device span.
        if (viewContext.Items.MapChartViewContext != null) {
            var mapChart = Context.GetAncestor<Maps.MapChart>();
            Range xrange = viewContext.Items.MapChartViewContext.ActualViewExtent.XRange;
            Range yrange = viewContext.Items.MapChartViewContext.ActualViewExtent.YRange;
            double mapW = xrange.Span;
            double mapH = yrange.Span;
            PointF lowPoint =
                viewContext.Items.MapChartViewContext.MapCrsToGdiTransform.TransformPointF(xrange.Low, yrange.Low);
            PointF highPoint =
                viewContext.Items.MapChartViewContext.MapCrsToGdiTransform.TransformPointF(xrange.High, yrange.High);
            float xTotMapSpan = highPoint.X - lowPoint.X;
            float yTotMapSpan = highPoint.Y - lowPoint.Y;

            xTotMapSpan = mapW == 0 ? Math.Abs((float) devW) : Math.Abs((float)(panelWidth * xTotMapSpan / mapW));
            yTotMapSpan = mapH == 0 ? Math.Abs((float) devH) : Math.Abs((float)(panelHeight * yTotMapSpan / mapH));
            PointF transPointMin= mapChart.Transform.TransformPoint(new SizeF(xTotMapSpan, yTotMapSpan).ToPointF());
            var minMarkerSize = new SizeF(transPointMin);
            // Map and image-background tiles have one size, so min and max are equal.
            sizes = new Pair<SizeF, SizeF>(minMarkerSize, minMarkerSize);
        } else if (panel.MapLayer != null && panel.MapLayer is ImageBackground &&
                   panel.MapLayer.IsActive) {
            // On an active image background the numeric range corners are mapped into the image
            // and then to the screen, giving pixels per data unit.
            var background = (ImageBackground) panel.MapLayer;
            PointF p0 = background.ImageLayer.TransformPoint(panel.XDeviceMapper.NumericRange.Low,
                                                             panel.YDeviceMapper.NumericRange.Low);
            PointF p1 = background.ImageLayer.TransformPoint(panel.XDeviceMapper.NumericRange.High,
                                                             panel.YDeviceMapper.NumericRange.High);

            float xTotImageSpan, yTotImageSpan;
            PointF p0s, p1s;
            p0s = ImageBackground.MapImageToScreen(p0, viewContext);
            p1s = ImageBackground.MapImageToScreen(p1, viewContext);
            xTotImageSpan = p1s.X - p0s.X;
            yTotImageSpan = p1s.Y - p0s.Y;

            xTotImageSpan = resW == 0
                                ? Math.Abs((float) devW)
                                : Math.Abs((float)(panelWidth*xTotImageSpan/resW));
            yTotImageSpan = resH == 0
                                ? Math.Abs((float) devH)
                                : Math.Abs((float)(panelHeight*yTotImageSpan/resH));

            var minMarkerSize = new SizeF(xTotImageSpan, yTotImageSpan);
            sizes = new Pair<SizeF, SizeF>(minMarkerSize, minMarkerSize);

        } else {
            SizeF mins = SizeF.Empty;
            SizeF maxs = SizeF.Empty;
            // A binned axis gives its smallest and largest bin width in pixels, measured from the
            // range's low end.
            if (XAxis.IsContinuousBinnedAxis) {
                var xLengths = XAxis.Continuous.RowMapper.GetSizeOfSmallestAndLargetNumericalRange();
                DeviceMapper xMapper = panel.XDeviceMapper;
                mins.Width = xMapper.MapToDevice(new Range(xMapper.NumericRange.Low, xMapper.NumericRange.Low + xLengths.Low)).Span;
                maxs.Width = xMapper.MapToDevice(new Range(xMapper.NumericRange.Low, xMapper.NumericRange.Low + xLengths.High)).Span;
            } else {
                // An unbinned axis gives pixels per data unit: 0 to 50 over 400 pixels gives
                // 8-pixel tiles; a zero numeric span gives the whole device span.
                float totalXSpan = resW == 0
                                       ? Math.Abs((float) devW)
                                       : Math.Abs((float)(panelWidth*devW/resW));
                mins.Width = totalXSpan;
                maxs.Width = totalXSpan;
            }
            if (YAxis.IsContinuousBinnedAxis) {
                var yLengths = YAxis.Continuous.RowMapper.GetSizeOfSmallestAndLargetNumericalRange();
                var yMapper = panel.YDeviceMapper;
                mins.Height = yMapper.MapToDevice(new Range(yMapper.NumericRange.Low, yMapper.NumericRange.Low + yLengths.Low)).Span;
                maxs.Height = yMapper.MapToDevice(new Range(yMapper.NumericRange.Low, yMapper.NumericRange.Low + yLengths.High)).Span;
            } else {
                float totalYSpan = resH == 0
                                       ? Math.Abs((float) devH)
                                       : Math.Abs((float)(panelHeight*devH/resH));
                mins.Height = totalYSpan;
                maxs.Height = totalYSpan;
            }
            sizes = new Pair<SizeF, SizeF>(mins, maxs);
        }
        panel.CustomProperties["TileSizes"] = sizes;
        return sizes;
    }

    /// <summary>
    /// Adds half the largest marker size to every panel margin so markers at the edges are not cut;
    /// Tile mode adds none.
    /// </summary>
    internal void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) {
        Robustness.ValidateArgumentNotNull("layoutInfo", layoutInfo);
        if (IsTiledMarkersOn) {
            return;
        }
        var sizeRange = CalculateSizeRange(layoutInfo.PanelSize, viewContext);
        // Truncated to whole pixels: a largest size of 15 gives a margin of 7 on each side.
        float margin = (int)(sizeRange.High / 2);
        layoutInfo.Margins.Left += margin;
        layoutInfo.Margins.Top += margin;
        layoutInfo.Margins.Right += margin;
        layoutInfo.Margins.Bottom += margin;
        // With per-row sizes, the same range becomes the size axis's pixel range, for the marker
        // layer when the layer sits in one.
        if (IsMarkerSizeByOn()) {
            var markerLayer = Context.GetAncestor<MarkerLayerVisualization>();
            if (markerLayer != null) {
                SizeAxis.SetMarkerSizeRangeForLayer(viewContext, sizeRange, markerLayer);
                return;
            }
            SizeAxis.SetMarkerSizeRangeInPixels(viewContext, sizeRange);
        }
    }

    /// <summary>
    /// Draws one panel in a fixed order: background line connection, markers for the current class,
    /// issue reports, error bars, foreground line connection, then geocoding warnings. Error bars
    /// are drawn after the markers, so they appear on top.
    /// </summary>
    internal void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        ctx.AntiAlias = ctx.DefaultAntiAlias;
        DrawLineConnection(ctx, panel, true, viewContext);

        using (ctx.UseFont(LabelFont)) {
            using (Timing.BeginBlock("ScatterLayer.OnRenderPanel.DrawMarkers")) {
                switch (MarkerClass) {
                    case Elteno.Dxp.Application.Visuals.MarkerClass.Simple:
                        DrawMarkers(viewContext, ctx, panel);
                        break;
                    case Elteno.Dxp.Application.Visuals.MarkerClass.Tile:
                        DrawTiles(viewContext, ctx, panel);
                        break;
                    case Elteno.Dxp.Application.Visuals.MarkerClass.Chart:
                        DrawPies(viewContext, ctx, panel);
                        break;
                }
            }
        }
        // Rows with empty drawing-order values were filtered out in EnumerateMarkers, and this
        // tells the user about it.
        if (DrawingOrderAxis.HasContinuousNullValues) {
            viewContext.PlotIssues.Report(Resources.ScatterPlotEmptyValuesInDrawingOrderIssueTitle,
                Resources.ScatterPlotEmptyValuesInDrawingOrderIssueMessage, SeverityRank.Notification);
        }
        if (PieMarkersSplitOnColumnNames()) {
            viewContext.PlotIssues.Report(Resources.ScatterPlot_SplittingPieMarkers_IssueTitle,
                Resources.ScatterPlot_SplittingPieMarkers_IssueMessage, SeverityRank.Warning);
        }

        DrawErrorBars(viewContext, ctx, panel);
        DrawLineConnection(ctx, panel, false, viewContext);

        var groupingAxis = MarkerByAxis;
        var dataView = Visualization.PlotDataModel.View;
        var layerViz = Context.GetAncestor<LayerVisualization>();
        // Geocoding warnings apply only to layer visualizations with a marker-by expression, and
        // are checked on the first panel only.
        if (layerViz != null && dataView != null && groupingAxis.PlotExpression.IsEmpty == false) {
            if ( panel.IsFirstPanel) {
                var mapChart = Context.GetAncestor<Maps.MapChart>();
                if (mapChart.ShowGeocodingWarnings) {
                    FeatureLayerVisualization.WarnIfMultipleGeocodingMatches(viewContext, dataView, groupingAxis,
                        layerViz.GeocodingConfiguration.UsedGeocodingTable);
                }
                FeatureLayerVisualization.WarnIfNonMatchingGeocoding(layerViz, viewContext, dataView,
                    groupingAxis, layerViz.GeocodingConfiguration.UsedGeocodingTable,
                    new[] {"__Longitude__", "__Latitude__"});
            }
        }
    }

    /// <summary>
    /// Draws Simple markers in two batched passes: unmarked rows with the unmarked effect, then
    /// marked rows with the marked effect and marked outline, so marked markers end up on top.
    /// </summary>
    private void DrawMarkers(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        IndexSet panelRows = GetPanelRows(panel);
        // The panel's row count is only the capacity hint for the batch renderers.
        int markedRows = panelRows.Count;
        var markedEffect = CreateMarkedEffect(viewContext);
        var unmarkedEffect = CreateUnmarkedEffect(viewContext);

        IList<MarkerShape> shapes;
        MarkerShapeMapper mapper = CreateShapeMapper();
        if (mapper == null) {
            shapes = new[] {GetFixedMarkerShape()};
        } else {
            shapes = mapper.MarkerShapes;
            // A mapper with no shapes falls back to the fixed shape, so the renderer always gets
            // at least one shape.
            if (shapes.Count == 0) {
                shapes = new[] {GetFixedMarkerShape()};
            }
        }

        RectangleF limitingRect = RectangleF.Empty;
        
        // With a line connection every row is drawn; otherwise rows are culled to twice the panel
        // area.
        if (!LineConnectionInUse()) {
            limitingRect = GetLimitingRectangleForPanel(panel);
        }
        
        var sizeRange = CalculateSizeRange(panel.OuterBounds.Size, viewContext);

        using (var markerRenderer = ctx.CreateMarkerRenderer(markedRows, MapMarkerShapesToShapes(shapes, (float) sizeRange.High),
                   new RangeF((float) sizeRange.Low, (float) sizeRange.High), null,
                   IsMarkerRotationOn)) {
            foreach (Marker mark in EnumerateMarkers(viewContext, panel, panelRows, MarkingState.Unmarked,
                                                             limitingRect, markerRenderer, null, null, OptionalMarkerProperties.None, unmarkedEffect)) {
                mark.Draw(ctx);
            }
        }
        using (var markerRenderer = ctx.CreateMarkerRenderer(markedRows, MapMarkerShapesToShapes(shapes, (float) sizeRange.High),
                   new RangeF((float) sizeRange.Low, (float) sizeRange.High), Visualization.GetMarkedOutlineColorEffect(viewContext.ContainerBox),
                   IsMarkerRotationOn)) {
            foreach (Marker mark in EnumerateMarkers(viewContext, panel, panelRows, MarkingState.Marked, limitingRect, markerRenderer, null, null, OptionalMarkerProperties.None, markedEffect)) {
                mark.Draw(ctx);
            }
        }
    }

    private bool LineConnectionInUse() {
        var catMapper = LineConnection.ConnectionAxis.Categorical.RowMapper;
        var contMapper = LineConnection.OrderAxis.Continuous.RowMapper;
        return !catMapper.IsEmpty || !contMapper.IsEmpty;
    }

    /// <summary>
    /// Draws tiles in a fill pass and, for large enough unjittered tiles, an outline pass over one
    /// tile per position, with marked tiles outlined on top; overlapping positions and tiles under
    /// 1 pixel are reported as notifications.
    /// </summary>
    private void DrawTiles(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        bool anyJittering = XJitter > 0 || YJitter > 0;
        var panelRows = GetPanelRows(panel);

        var usedCoordinates = new Dictionary<PointF, int>();
        bool tilesOverlap = false;

        var minMaxMarkerSize = GetTileMinMaxSize(panel, viewContext); 
        var minMarkerSize = minMaxMarkerSize.First;
                           
        if (minMarkerSize.Width < 1 || minMarkerSize.Height < 1) {
            viewContext.PlotIssues.Report(Resources.ScatterPlotSmallTiledMarkersIssueTitle,
                Resources.ScatterPlotSmallTiledMarkersIssueMessage, SeverityRank.Notification);
        }
        bool renderTileOutlines = RenderTileOutlines(minMarkerSize);
        var markedRows = panelRows.Count;

        try {
            using (ctx.UseAntiAlias(false)) {
                // Anti-aliasing is off for tiles, and the renderer gets the smallest tile size
                // rounded to whole pixels.
                using (var tileRenderer = new TileRenderer(ctx, markedRows, anyJittering, Size.Round(minMarkerSize), false)) {
                    foreach (TileMarker marker in EnumerateMarkersByMarking(viewContext, panel, panelRows, tileRenderer: tileRenderer)) {
                        marker.Draw(ctx);
                        var markerPosition = new PointF(marker.XUnjittered, marker.YUnjittered);
                        // Several rows at the same unjittered position mean overlapping tiles, and
                        // the last row drawn there becomes the position's entry.
                        if (usedCoordinates.ContainsKey(markerPosition)) {
                            tilesOverlap = true;
                            usedCoordinates[markerPosition] = marker.RowIndex;
                        } else {
                            usedCoordinates.Add(markerPosition, marker.RowIndex);
                        }
                    }
                }

                // Outlines are drawn only without jitter and when the smallest tile exceeds 10
                // pixels each way.
                if (!anyJittering && renderTileOutlines) {
                    var row2 = new IndexSet(panelRows.Capacity, usedCoordinates.Values);
                    using (var outlineRenderer = new TileRenderer(ctx, row2.Count, anyJittering, Size.Round(minMarkerSize), true)) {
                        foreach (TileMarker marker in EnumerateMarkers(viewContext, panel, row2, MarkingState.Any, 
                            tileRenderer: outlineRenderer)) {
                            // Plain outlines use the background color, which separates adjacent
                            // tiles.
                            marker.OutlineColor = viewContext.ContainerBox.GetBackgroundColorInHierarchy();
                            marker.Draw(ctx);
                        }
                        var effect = Visualization.GetMarkedOutlineColorEffect(viewContext.ContainerBox);
                        if (effect != null) {
                            foreach (TileMarker marker in EnumerateMarkers(viewContext, panel, row2, MarkingState.Marked, 
                                tileRenderer: outlineRenderer)) {
                                
                                var bounds = marker.TileBounds;
                                // Marked outlines are drawn one pixel inside the tile, in the
                                // marked outline effect applied to the tile color.
                                bounds.Inflate(-1, -1);
                                marker.TileBounds = bounds;
                                                                                              
                                marker.OutlineColor = effect.ApplyEffect(marker.Color);
                                marker.Draw(ctx);
                            }
                        }
                    }
                }
            }
        } catch (OverflowException) {
            // Ignore internal slack
        }
        if (tilesOverlap) {
            viewContext.PlotIssues.Report(Resources.ScatterPlotOverlappingTiledMarkersIssueTitle,
                Resources.ScatterPlotOverlappingTiledMarkersIssueMessage, SeverityRank.Notification);
        }
    }

    private void DrawPies(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        // Replaces the shared list of rendered pie labels, which DrawPie fills and OnPickPanel
        // reads, so labels from the previous render are dropped.
        SetRenderedPieLabels(viewContext, new List<RenderedLabel>());
        LabelVisibility currentVisibility = LabelVisibility;
        RectangleF limitingRect = RectangleF.Empty;
        if (!LineConnectionInUse()) {
            limitingRect = GetLimitingRectangleForPanel(panel);
        }
        ColorEffect markedOutlineEffect = Visualization.GetMarkedOutlineColorEffect(viewContext.ContainerBox);
        IndexSet panelRows = GetPanelRows(panel);
        // Unmarked pies come first and marked pies last, so marked pies are drawn on top.
        foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows, limitingRect)) {
            DrawPie(ctx, viewContext, shape, GetRenderedPieLabels(viewContext), panel, currentVisibility, markedOutlineEffect);
        }
    }

    /// <summary>
    /// Draws error bars for all panel rows through one batched line renderer; nothing happens
    /// unless an axis has visible error bars.
    /// </summary>
    private void DrawErrorBars(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
        bool xshowendcaps = XAxis.HasErrorBars ? XAxis.ErrorBars.ShowEndCaps : false;
        bool yshowendcaps = YAxis.HasErrorBars ? YAxis.ErrorBars.ShowEndCaps : false;
        // Fixed colors take the layer's transparency into account; without a configuration the
        // marker color is used.
        var errorXcolor = xAxis.HasErrorBars ? GetColorAdjustedForTransparency(ColorInfo.FromColor(xAxis.ErrorBars.FixedColor)) : default(ColorInfo);
        var errorYcolor = yAxis.HasErrorBars ? GetColorAdjustedForTransparency(ColorInfo.FromColor(yAxis.ErrorBars.FixedColor)) : default(ColorInfo);
        bool usemarkercolorforx = xAxis.HasErrorBars ? xAxis.ErrorBars.UseMarkerColor : true;
        bool usemarkercolorfory = yAxis.HasErrorBars ? yAxis.ErrorBars.UseMarkerColor : true;

        IndexSet panelRows = GetPanelRows(panel);
        if (xAxis.HasErrorBars && xAxis.ErrorBars.IsVisible
            || yAxis.HasErrorBars && yAxis.ErrorBars.IsVisible) {
            using (var lineRenderer = ctx.CreateLineRenderer(1024, 2048,
                new RangeF(1, 1), false)) {
                using (Timing.BeginBlock("ScatterLayer.OnRenderPanel.DrawMarkersErrorBars")) {
                    // Markers are enumerated with a line renderer but no marker renderer, which is
                    // what lets Marker.DrawErrorBars draw.
                    foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows,
                        null, null, lineRenderer, null, OptionalMarkerProperties.ErrorBars)) {
                        shape.ShowEndCapsX = xshowendcaps;
                        shape.ShowEndCapsY = yshowendcaps;
                        shape.ColorErrorX = usemarkercolorforx ? shape.Color : errorXcolor;
                        shape.ColorErrorY = usemarkercolorfory ? shape.Color : errorYcolor;
                        shape.DrawErrorBars(ctx);
                    }
                }
            }
        }
    }

    private ColorInfo GetColorAdjustedForTransparency(ColorInfo color) {
        // Multiplies the color's transparency by the visualization's transparency for this node.
        return color.MultiplyTransparency(Elteno.Dxp.Application.Visuals.Visualization.GetTransparency(this));
    }

    private static bool RenderTileOutlines(SizeF tileSize) {
        // Both sides must exceed 10 pixels.
        return tileSize.Width > 10 && tileSize.Height > 10;
    }

    internal ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle) {
        // Zooming uses the X device mapper and the Y mapper chosen by ZoomUtilities for the Y
        // axis.
        Robustness.ValidateArgumentNotNull("panel", panel);
        DeviceMapper yZoomDeviceMapper = ZoomUtilities.GetYZoomDeviceMapper(yAxis, panel);
        return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, xAxis, yZoomDeviceMapper, yAxis);
    }

    internal void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, Plot2dPanel panel, PointF point, double zoomFactor) {
        ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, XAxis, YAxis);
    }

    /// <summary>
    /// Draws the hover highlight: a Chart needs highlighted inner rows, other classes exactly one
    /// highlighted panel row. It redraws the marker with its error bars, adds highlight rings or
    /// frames, and highlights the matching labels from the stored layout.
    /// </summary>
    internal void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows
        , IndexSet highlightedInnerRows) {
        var mc = MarkerClass;
        if ((mc == Elteno.Dxp.Application.Visuals.MarkerClass.Chart && highlightedInnerRows.Count == 0)
            || (mc != Elteno.Dxp.Application.Visuals.MarkerClass.Chart && highlightedPanelRows.Count != 1)) {
            return;
        }
        object obj;
        ScatterLabelLayout layout = null;
        if (panel.CustomProperties.TryGetValue("LabelLayout" + Visualization.DocumentNodeId, out obj)) {
            layout = (ScatterLabelLayout) obj;
        }
        bool xshowendcaps = XAxis.HasErrorBars ? XAxis.ErrorBars.ShowEndCaps : false;
        bool yshowendcaps = YAxis.HasErrorBars ? YAxis.ErrorBars.ShowEndCaps : false;
        ColorInfo errorXcolor = xAxis.HasErrorBars ? ColorInfo.FromColor(xAxis.ErrorBars.FixedColor) : default(ColorInfo);
        ColorInfo errorYcolor = yAxis.HasErrorBars ? ColorInfo.FromColor(yAxis.ErrorBars.FixedColor) : default(ColorInfo);
        bool usemarkercolorforx = xAxis.HasErrorBars ? xAxis.ErrorBars.UseMarkerColor : true;
        bool usemarkercolorfory = yAxis.HasErrorBars ? yAxis.ErrorBars.UseMarkerColor : true;
        RectangleF limitingRect = RectangleF.Empty;
        if (!LineConnectionInUse()) {
            limitingRect = GetLimitingRectangleForPanel(panel);
        }

        var labelsForMarkers = new IndexSetBuilder(highlightedPanelRows.Capacity);

        try {
            SfPen outerThickPen;
            SfPen thinArc;
            // A 3-pixel pen in the secondary color is drawn first and a thin pen in the primary
            // color over it, giving a two-tone ring.
            using (outerThickPen = new SfPen(viewContext.ContainerBox.SecondaryColor.ToColor(), 3)) {
                using (thinArc = new SfPen(viewContext.ContainerBox.Color.ToColor())) {
                    foreach (Marker shape in
                        EnumerateMarkersByMarking(viewContext, panel, highlightedPanelRows, limitingPanelRectangle: limitingRect,
                                         optionalMarkerProperties: OptionalMarkerProperties.ErrorBars)) {
                        if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Simple) {
                            shape.Draw(ctx);
                            float rad = shape.GetRadius();
                            // Two rings around the marker at radius plus 3: radius 5 at (100, 100)
                            // gives (92, 92, 16, 16).
                            var r = new RectangleF(shape.X - rad, shape.Y - rad, 2 * rad, 2 * rad);
                            r.Inflate(3, 3);
                            ctx.DrawEllipse(outerThickPen, r);
                            ctx.DrawEllipse(thinArc, r);

                            labelsForMarkers.AddIndex(shape.RowIndex);
                        } else if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
                            var markerTile = (TileMarker) shape;
                            // Small tiles are only filled, matching DrawTiles, which outlines
                            // tiles only above 10 pixels.
                            var renderTileOutlines = RenderTileOutlines(markerTile.TileSize);
                            if (renderTileOutlines) {
                                markerTile.Draw(ctx);
                            } else {
                                markerTile.Fill(ctx);
                            }
                            var r = (RectangleF) Rectangle.Round(markerTile.TileBounds);
                            r.Inflate(2, 2);
                            ctx.DrawRectangle(outerThickPen, r);
                            ctx.DrawRectangle(thinArc, r);

                            labelsForMarkers.AddIndex(shape.RowIndex);
                        } else {
                            // For pies the label highlight uses the row returned by
                            // DrawPieHighlight, if any.
                            int foundIndex = DrawPieHighlight(ctx, viewContext, shape, panel, highlightedInnerRows);
                            if (foundIndex > -1) {
                                labelsForMarkers.AddIndex(foundIndex);
                            }
                        }
                        shape.ShowEndCapsX = xshowendcaps;
                        // Here the fixed error bar colors are used without the transparency
                        // adjustment that DrawErrorBars applies.
                        shape.ColorErrorX = shape.Color;
                        if (!usemarkercolorforx) {
                            shape.ColorErrorX = errorXcolor;
                        }
                        shape.ShowEndCapsY = yshowendcaps;
                        shape.ColorErrorY = shape.Color;
                        if (!usemarkercolorfory) {
                            shape.ColorErrorY = errorYcolor;
                        }
                        shape.DrawErrorBars(ctx);
                    }

                    // label highlight             
                    if (layout != null) {
                        using (ctx.UseFont(LabelFont)) {
                            layout.RenderHighlight(ctx, panel.ViewContext.ContainerBox, mc, labelsForMarkers.Build());
                        }
                    }
                }
            }
        } catch (OverflowException) {
            // Ignore internal slack
        }
    }

    /// <summary>
    /// Marks rows under a rectangle or lasso: markers are culled to the bounding box inflated by 2
    /// pixels, plus the largest tile size in Tile mode, and only interactive markers are
    /// considered.
    /// </summary>
    internal void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo) {
        IndexSet panelRows = GetPanelRows(panel);
        var innerView = Visualization.PlotDataModel.InnerView;
        RectangleF inflatedBounds = markInfo.BoundingBox;
        inflatedBounds.Inflate(2, 2);
        switch (MarkerClass) {
            case Elteno.Dxp.Application.Visuals.MarkerClass.Simple:
            case Elteno.Dxp.Application.Visuals.MarkerClass.Tile:
                if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
                    var pair = GetTileMinMaxSize(panel, viewContext);
                    inflatedBounds.Inflate(pair.Second.Width, pair.Second.Height);
                }
                foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows, limitingPanelRectangle: inflatedBounds, 
                    optionalMarkerProperties: OptionalMarkerProperties.None, interactiveShapesOnly: true, includeColorsAndEffects: false)) {
                    // The marker must hit the bounding box, and for lasso marking also the lasso
                    // polygon.
                    if (shape.HitTest(markInfo.BoundingBox)) {
                        if (markInfo.IsRectangleMarking || shape.HitTest(markInfo.Bounds)) {
                            markInfo.MarkIndex(shape.RowIndex);
                        }
                    }
                }
                break;
            case Elteno.Dxp.Application.Visuals.MarkerClass.Chart:
                if (innerView == null) break;
                RectangleF limitingRect = GetLimitingRectangleForPanel(panel);
                foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows, limitingPanelRectangle: limitingRect, interactiveShapesOnly: true, includeColorsAndEffects: false)) {
                    PieChartDataAttributes chartAttributes = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
                    PieChartVisualAttributes visAttributes = pieMarker.VisualAttributes;
                    IndexSet pieRows = FindPieRows(viewContext, shape.RowIndex);
                    chartAttributes.Panel.Rows = pieRows;
                    if (pieRows != null && !pieRows.IsEmpty) {
                        // Pie marking selects inner rows, so the selection is first switched to an
                        // empty set on the inner view.
                        if (markInfo.View != innerView) {
                            markInfo.SetSelection(innerView, new IndexSet(innerView.GetRowCount(), false));
                        }
                        PieChartRenderer.MarkPanel(panel, viewContext, chartAttributes, visAttributes, markInfo);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sizes text labels for the virtual renderer from the label count: the more labels, the
    /// smaller each, within at most 40 percent of the width and 20 percent of the height and at
    /// least 15 pixels wide and one font height tall.
    /// </summary>
    private static SizeF ComputeLabelSizeForTextWithTransform(int numberOfLabels, float fontHeight, float panelWidth, float panelHeight) {
        // width = 0.9, height = 0.35
        var labelWidth = 0.9f*panelWidth;
        var labelHeight = 0.35f*panelHeight;

        float w = labelWidth;
        float h = labelHeight;
        float resH = Math.Min(labelHeight, fontHeight);

        // test "area" vs the number of labels
        double area = Math.Log(numberOfLabels, 2)*Math.Sqrt(2);
        // This function is slow changing only when the are of the label * number of items is very small o rbig  
        if (area > 1) {
            w = (float) (labelWidth/area);
            h = (float) (labelHeight/area);
        }

        // Math.Min caps the width at 40 percent of the panel and the height at 20 percent.
        w = Math.Min(0.4f*panelWidth, w); // Wont go smaller than 40% of panel
        h = Math.Min(0.2f*panelHeight, h); // Wont go smaller than 20% of panel

        w = Math.Max(w, 15); // Wont be smaller than 15 pixels
        h = Math.Max(h, resH); // Wont be smaller than fontheight

        return new SizeF((float) Math.Ceiling(w), (float) Math.Ceiling(h));
    }

    /// <summary>
    /// Doubles the panel's outer bounds around their center: (0, 0, 400, 300) becomes (-200, -150,
    /// 800, 600).
    /// </summary>
    private static RectangleF GetLimitingRectangleForPanel(Plot2dPanel panel) {
        var limitingRectangle = panel.OuterBounds;
        limitingRectangle.X -= limitingRectangle.Width/2;
        limitingRectangle.Width *= 2;

        limitingRectangle.Y -= limitingRectangle.Height/2;
        limitingRectangle.Height *= 2;
        return limitingRectangle;
    }

    /// <summary>
    /// Finds the row of the marker at a point. It culls candidates to a box around the point, then
    /// tracks the interactive marker with the smallest hit distance and the last non-interactive
    /// marker that contains the point. Returns -1 when nothing qualifies, and reports through
    /// interactive which kind was picked.
    /// </summary>
    private int Pick(Plot2dViewContext viewContext, Plot2dPanel panel, PointF p, float snapDistance, out bool interactive
        ) {
        RectangleF limitingRect;
        var mc = MarkerClass;
        // Tiles in a map chart on a binned axis search the whole inner panel.
        if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile && viewContext.Items.MapChartViewContext != null &&
            (XAxis.IsContinuousBinnedAxis  || YAxis.IsContinuousBinnedAxis)) {  
            limitingRect = panel.InnerBounds;
        } else if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
            // Other tiles search a box of the largest tile size centered on the point.
            var minMaxSizePair =
                GetTileMinMaxSize(panel, viewContext);

            float tileWidth = minMaxSizePair.Second.Width;
            float tileHeight = minMaxSizePair.Second.Height;
            limitingRect = new RectangleF(p.X - tileWidth / 2, p.Y - tileHeight / 2, tileWidth, tileHeight);
        } else {
            float r = (float) CalculateSizeRange(panel.OuterBounds.Size, viewContext).High;
            if (IsMarkerRotationOn) {
                // we have to use the diagonal of the marker when calculating the limiting rect, just wont work otherwise. In theory we should only
                // do it when we rotating the marker but since we ignore bounds fully when a marker has rotation its safer to always so it for simplicity
                r *= (float)Math.Sqrt(2);
            }
            limitingRect = new RectangleF(p.X - r / 2, p.Y - r / 2, r, r);
        }
        limitingRect.Inflate(snapDistance, snapDistance);

        // Jittered markers may be far from their data position, so the box grows by the jitter
        // fraction of the panel.
        if (XJitter > 0 || YJitter > 0) {
            float jitterX = (float)(XJitter * panel.OuterBounds.Width);
            float jitterY = (float)(YJitter * panel.OuterBounds.Height);
            limitingRect.Inflate(jitterX, jitterY);
        }

        var mapChartDataLayer = Context.GetAncestor<MapChartDataLayer>();
        var pickrows = panel.CullMarkers(limitingRect, Visualization.PlotDataModel.View, mapChartDataLayer);
        // A null result from CullMarkers means no culling, and all panel rows are searched; an
        // empty result means nothing is near.
        if (pickrows != null && pickrows.IsEmpty) {
            interactive = false;
            return -1;
        }
        int min = -1, mininteractive = -1;
        float mindist = float.MaxValue;

        foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, pickrows ?? GetPanelRows(panel),
                         optionalMarkerProperties: OptionalMarkerProperties.Interactivity)) {
            float currdist = shape.HitTest(p);
            if (shape.Interactive) {
                // With <=, equal distances go to the marker enumerated later, so marked markers
                // win ties over unmarked ones.
                if (currdist <= mindist) {
                    min = shape.RowIndex;
                    mindist = currdist;
                }
            } else {
                if (currdist <= 0) {
                    mininteractive = shape.RowIndex;
                }
            }
        }
        // Compares row indexes of the two candidates: the non-interactive hit is returned when its
        // row index is at least the interactive one's, and when neither exists -1 is returned as
        // interactive.
        if (mininteractive >= min) {
            if (mininteractive >= 0) {
                interactive = false;
                return mininteractive;
            }
            interactive = true;
            return -1;
        }

        // Hit distances are squared, so the snap distance is squared too: with a snap of 5,
        // distance 30 exceeds 25 and the interactive candidate is dropped.
        if (mindist > snapDistance*snapDistance) {
            if (mininteractive >= 0) {
                interactive = false;
                return mininteractive;
            }
            min = -1;
        }

        interactive = true;
        return min;
    }

    /// <summary>
    /// Resolves a pick at a position. An interactive label in Auto layout, or a centered link
    /// label, picked from the stored layout becomes a PickedMarkerLabel. Otherwise the marker found
    /// by label or by Pick becomes a tooltip marker with details (Simple and Tile) or goes to the
    /// pie renderer (Chart). When the pick distance is positive, a rendered pie label containing
    /// the point finally takes over the result.
    /// </summary>
    internal void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) {

        using (Timing.BeginBlock("ScatterLayer.OnPickPanel")) {
            bool interactive = false;
            object obj;
            int pickedIndex = -1;
            var view = Visualization.PlotDataModel.View;

            using (Timing.BeginBlock("ScatterLayer.OnPickPanel.ComputeHitIndex")) {
                if (panel.CustomProperties.TryGetValue("LabelLayout" + Visualization.DocumentNodeId, out obj)) {
                    var layout = (ScatterLabelLayout) obj;
                    ScatterMarkerLabel pickedLabel = layout.Pick(pickInfo.Position);
                    if (pickedLabel != null) {
                        pickedIndex = pickedLabel.MarkerRowIndex;
                        interactive = pickedLabel.Interactive;
                        if (interactive) {
                            // Other labels only give their row index, which is then handled like a
                            // marker pick below.
                            if (pickedLabel.MarkerLabelLayout == MarkerLabelLayout.Auto ||
                                (pickedLabel.MarkerLabelLayout == MarkerLabelLayout.Center &&
                                 pickedLabel is ScatterMarkerLabelLink)) {
                                var shape = GetMarker(viewContext, pickedLabel.MarkerRowIndex, panel);
                                if (shape == null) {
                                    return;
                                }
                                var tupleId = Visualization.PlotDataModel.GetTupleId(pickedIndex, Array.Empty<string>());
                                Elteno.Dxp.Application.Visuals.Marker marker;
                                var innerView = Visualization.PlotDataModel.InnerView;
                                // With an inner view the picked label stands for the pie's inner
                                // rows; otherwise for the single outer row.
                                if (innerView != null) {
                                    IndexSet pieRows = FindPieRows(viewContext, pickedLabel.MarkerRowIndex);
                                    if (pieRows == null) {
                                        return;
                                    }
                                    marker = new Elteno.Dxp.Application.Visuals.Marker(innerView, pieRows, shape.GetBounds(), tupleId);
                                } else {
                                    marker = new Elteno.Dxp.Application.Visuals.Marker(view, pickedLabel.MarkerRowIndex, shape.GetBounds(), tupleId);
                                }

                                var retval = new PickedMarkerLabel(marker, pickedLabel, panel.OuterBounds);
                                
                                pickInfo.SetResult(retval);
                                return;
                            }
                        }
                    }
                }
            }
            // Pick is used only when no label gave a row.
            if (pickedIndex == -1) {
                pickedIndex = Pick(viewContext, panel, pickInfo.Position, pickInfo.Distance, out interactive);
            }
            if (pickedIndex >= 0) {
                using (Timing.BeginBlock("ScatterLayer.OnPickPanel.TooltipCursors")) {
                    Marker shape = GetMarker(viewContext, pickedIndex, panel);
                    if (shape != null) {
                        var mc = this.MarkerClass;
                        if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Simple || mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
                            var tupleId = Visualization.PlotDataModel.GetTupleId(pickedIndex, Array.Empty<string>());

                            // Non-interactive picks give an empty marker with the same bounds and
                            // tuple id.
                            Elteno.Dxp.Application.Visuals.Marker marker = interactive
                                                ? new Elteno.Dxp.Application.Visuals.Marker(view, pickedIndex, shape.GetBounds(), tupleId)
                                                : Elteno.Dxp.Application.Visuals.Marker.CreateEmpty(view, shape.GetBounds(), tupleId);

                            var dataRowCursorBuilder = new DataRowCursorBuilder(view);
                            // The tooltip details cursor reads only the picked row.
                            dataRowCursorBuilder.WhereRow(shape.RowIndex);
                            DetailsCursor detailsCursor = null;
                            var viz = this.Visualization;
                            if (viz is TrellisVisualization) {
                                detailsCursor = new DetailsCursor((TrellisVisualization) viz, dataRowCursorBuilder);
                            }
                            if (detailsCursor != null) {
                                detailsCursor.ViewContext = viewContext;
                                detailsCursor.ForAll(dataRowCursorBuilder, marker.Details.Add);
                            }
                            pickInfo.SetResult(marker);
                            return;
                        } else {
                            var dataAttributes = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
                            PieChartVisualAttributes visualAttributes = pieMarker.VisualAttributes;
                            IndexSet pickedIndexSet = FindPieRows(viewContext, pickedIndex);
                            dataAttributes.Panel.Rows = pickedIndexSet;

                            if (pickedIndexSet != null && !pickedIndexSet.IsEmpty) {
                                PieChartRenderer.PickPanel(panel, viewContext, dataAttributes, visualAttributes, pickInfo);
                            }
                        }
                    }
                }
            }
            
            IList<RenderedLabel> pieLabels = GetRenderedPieLabels(viewContext);
            // Pie labels are checked only for a positive pick distance, and after them the method
            // returns.
            if (pickInfo.Distance > 0 && pieLabels != null) {
                foreach (RenderedLabel label in pieLabels) {
                    if (label.Bounds.Contains(pickInfo.Position)) {
                        pickInfo.SetResult(label);
                        break;
                    }
                }
                return;
            }
        }
    }

    /// <summary>
    /// Activates the marker under a point with a 5-pixel snap; non-interactive picks clear the
    /// current row, and for pies the sector under the point becomes the pie's current sector.
    /// </summary>
    internal void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point) {
        bool interactive;
        int index = Pick(viewContext, panel, point, 5, out interactive);
        if (!interactive) {
            index = -1;
        }

        // Stores the current row that OnPickNextPanel navigates from; -1 means none.
        viewContext.Items.VisualViewContextPickItems.CurrentRowIndex = index;
        if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Chart && index != -1) {
            Marker shape = GetMarker(viewContext, index, panel);
            var dataAttributes = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
            PieChartVisualAttributes visualAttributes = pieMarker.VisualAttributes;
            IndexSet pickedIndexSet = FindPieRows(viewContext, index);
            dataAttributes.Panel.Rows = pickedIndexSet;

            if (pickedIndexSet != null && !pickedIndexSet.IsEmpty) {
                pieMarker.CurrentSector = PieChartRenderer.ActivatePanel(panel, viewContext, dataAttributes,
                                                                         visualAttributes, point);
            }
        }
    }

    /// <summary>
    /// Moves the keyboard selection. For Simple and Tile markers it goes to the nearest interactive
    /// marker in the asked direction; for pies it lets the pie renderer move between sectors of the
    /// current pie.
    /// </summary>
    internal void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo) {
        IndexSet panelRows = GetPanelRows(panel);
        var mc = MarkerClass;
        if (mc == Elteno.Dxp.Application.Visuals.MarkerClass.Simple || mc == Elteno.Dxp.Application.Visuals.MarkerClass.Tile) {
            int curr = -1;
            float mindist = float.MaxValue;

            var vviewContext = viewContext.Items.VisualViewContextPickItems.CurrentRowIndex;
            int cumpinIndex = vviewContext == null ? -1 : (int)vviewContext;
            // With no current row, or one outside the panel's rows, the first interactive marker
            // enumerated (unmarked first) is selected.
            if (cumpinIndex == -1 || cumpinIndex >= panelRows.Capacity) {
                foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows, optionalMarkerProperties: OptionalMarkerProperties.None, interactiveShapesOnly: true, includeColorsAndEffects: false)) {
                    curr = shape.RowIndex;
                    break;
                }
                if (curr >= 0) {
                    cumpinIndex = curr;
                    viewContext.Items.VisualViewContextPickItems.CurrentRowIndex = cumpinIndex;
                    var foundrows = new IndexSet(Visualization.PlotDataModel.View.GetRowCount(), false);
                    foundrows.AddIndex(cumpinIndex);
                    pickInfo.Result = new PickResult(foundrows);
                }
                return;
            }

            Marker thisShape = GetMarker(viewContext, cumpinIndex, panel);
            if (thisShape == null) {
                return;
            }
            var currX = thisShape.X;
            var currY = thisShape.Y;

            foreach (Marker shape in EnumerateMarkersByMarking(viewContext, panel, panelRows, optionalMarkerProperties: OptionalMarkerProperties.None, interactiveShapesOnly: true, includeColorsAndEffects: false)) {
                // Only markers strictly on the asked side count; device Y grows downward, so Up
                // means a smaller Y, and the current marker itself never qualifies.
                if ((pickInfo.Direction == PickDirection.Right && shape.X > currX) ||
                    (pickInfo.Direction == PickDirection.Left && shape.X < currX) ||
                    (pickInfo.Direction == PickDirection.Up && shape.Y < currY) ||
                    (pickInfo.Direction == PickDirection.Down && shape.Y > currY)) {
                    float dx = shape.X - currX;
                    float dy = shape.Y - currY;
                    // Squared distance is enough to compare; ties go to the later marker.
                    float dist = dx * dx + dy * dy;
                    if (dist <= mindist) {
                        curr = shape.RowIndex;
                        mindist = dist;
                    }
                }
            }
            // When nothing lies in that direction, the selection stays on the current row.
            if (curr < 0) {
                curr = cumpinIndex;
            }
            if (curr >= 0) {
                cumpinIndex = curr;
                viewContext.Items.VisualViewContextPickItems.CurrentRowIndex = cumpinIndex;
                var foundrows = new IndexSet(Visualization.PlotDataModel.View.GetRowCount(), false);
                foundrows.AddIndex(cumpinIndex);
                pickInfo.Result = new PickResult(foundrows);
                return;
            }
        } else {
         
            var vviewContext = viewContext.Items.VisualViewContextPickItems.CurrentRowIndex;
            int cumpinIndex = vviewContext == null ? -1 : (int)vviewContext;

            // Pie navigation needs a current row from activation or picking.
            if (cumpinIndex == -1) {
                return;
            }
            Marker shape = GetMarker(viewContext, cumpinIndex, panel);
            if (shape == null) {
                return;
            }
            var dataAttributes = pieMarker.CreatePieChartDataAttributes(ctx, shape.X, shape.Y, shape.Size, panel);
            PieChartVisualAttributes visualAttributes = pieMarker.VisualAttributes;
            IndexSet pickedIndexSet = FindPieRows(viewContext, cumpinIndex);
            dataAttributes.Panel.Rows = pickedIndexSet;

            if (pickedIndexSet != null && !pickedIndexSet.IsEmpty) {
                PieChartSectorInformation info = PieChartRenderer.PickNextPanel(panel, viewContext, dataAttributes, visualAttributes, pickInfo);
                if (info == null) {
                    return;
                }
                pieMarker.CurrentSector = info;
                var view = Visualization.PlotDataModel.InnerView;
                if (view != null) {
                    // The result points at the new sector's inner row.
                    var tupleId = Visualization.PlotDataModel.GetTupleId(info.RowIndex, true, Array.Empty<string>());
                    var marker = new Elteno.Dxp.Application.Visuals.Marker(view, info.RowIndex, shape.GetBounds(), tupleId);
                    pickInfo.Result = new PickResult(marker);
                }
            }
        }
    }
    #region Marker Methods

    /// <summary>
    /// Panel rows for the nearest layer visualization ancestor, or for the plain visualization when
    /// there is none.
    /// </summary>
    private IndexSet GetPanelRows(Plot2dPanel panel) {
        var layerViz = Context.GetAncestor<LayerVisualization>();
        IndexSet panelRows = panel.GetPanelRows(layerViz);
        return panelRows;
    }

    /// <summary>
    /// Gives the marker size range in pixels for a panel size; on maps with zoom adjustment, the
    /// base size is scaled by 2 to the scale step, divided by 10 and clamped to 0–100.
    /// </summary>
    private Range CalculateSizeRange(SizeF panelSize, Plot2dViewContext viewContext) {
        float realSize = MarkerSize;
        if (AdjustMarkerSizeToZoomLevel && viewContext.Items.MapChartViewContext != null && viewContext.Items.MapChartViewContext.ScaleStepIndex >= 0) {
            double geoZoomLevel = Math.Pow(2, viewContext.Items.MapChartViewContext.ScaleStepIndex);
            // Example: size 3.5 at scale step 5 gives 3.5 × 32 / 10 = 11.2; at step 10 it gives
            // 358.4, clamped to 100.
            realSize = realSize * (float)geoZoomLevel / 10;
            realSize = (float)Math.Min(Math.Max(0, realSize), 100);
        }
        // An interval-scale size axis changes how the range is calculated.
        return SizeUtilities.CalculateSizeRange(realSize, panelSize, SizeAxis.ScaleType == ContinuousScaleType.IntervalScale);
    }

    /// <summary>
    /// Tiles report their rounded bounds' size to the label accumulator; other markers report an
    /// empty size.
    /// </summary>
    private static SizeF GetTileMarkerSize(Marker marker) {
        if (marker is TileMarker) {
            return ((TileMarker) marker).TileBounds.Size;
        }
        return SizeF.Empty;
    }

    #endregion

    private MarkerEffect CreateMarkedEffect(Plot2dViewContext viewContext) {
        // Marked markers get the marked color effect and the marked outline effect.
        var markedEffect = new MarkerEffect {
                                                ColorEffect = Visualization.MarkedColorEffect,
                                                OutlineColorEffect = Visualization.GetMarkedOutlineColorEffect(viewContext.ContainerBox)
                                            };
        return markedEffect;
    }

    private MarkerEffect CreateUnmarkedEffect(Plot2dViewContext viewContext) {
        // Unmarked markers only get a color effect, typically dimming when something is marked.
        var unmarkedEffect = new MarkerEffect {ColorEffect = Visualization.GetUnmarkedColorEffect(viewContext.ContainerBox)};
        return unmarkedEffect;
    }

    /// <summary>
    /// Looked up through the document tree on every access, not cached.
    /// </summary>
    private TrellisVisualization TrellisVisualization {
        get { return Context.GetAncestor<TrellisVisualization>(); }
    }

    private Visualization Visualization {
        get { return Context.GetAncestor<Visualization>(); }
    }

    /// <summary>
    /// Serves the marker shape, color axis and virtual column input provider to descendants and
    /// other callers.
    /// </summary>
    protected override object GetService(Type serviceType) {
        if (serviceType == typeof(MarkerShape)) {
            // The configured default shape is served only for Simple markers without a shape
            // expression; otherwise a circle.
            if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Simple && markerShapeAxis.PlotExpression.IsEmpty) {
                return markerShapeAxis.DefaultShape;
            }
            return new MarkerShape(MarkerType.Circle);
        }
        if (serviceType == typeof(ColorAxis)) {
            return ColorAxis;
        }
        if (serviceType == typeof(IVirtualColumnInputProvider)) {
            // A new provider is created for each request.
            return new ScatterLayerVirtualColumnInputProvider(this);
        }
        return base.GetService(serviceType);
    }

    private bool IsMarkerSizeByOn() {
        return sizeAxis.Enabled;
    }

    /// <summary>
    /// Connects MarkerClassChanged to marker class changes, and clears moved labels when axis data,
    /// transforms, reversal, range or Y scaling change, or when the trellis axes or trellis mode
    /// change.
    /// </summary>
    protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
    {
        base.DeclareInternalEventHandlers(eventManager);

        eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, MarkerClassChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.MarkerClass));

        var triggers = new List<Trigger>();
        if (xAxis != null) {
            triggers.Add(Trigger.CreatePropertyTrigger(xAxis,
                Axis.PropertyNames.DataConfiguration,
                ScaleAxisBase.PropertyNames.TransformType,
                ScaleAxisBase.PropertyNames.Reversed,
                ScaleAxisBase.PropertyNames.Range));
        }
        if (yAxis != null) {
            triggers.Add(Trigger.CreatePropertyTrigger(yAxis,
                Axis.PropertyNames.DataConfiguration,
                ScaleAxisBase.PropertyNames.TransformType,
                ScaleAxisBase.PropertyNames.IndividualScaling,
                ScaleAxisBase.PropertyNames.IndividualScalingMode,
                ScaleAxisBase.PropertyNames.Reversed,
                ScaleAxisBase.PropertyNames.Range
                ));
        }
        if (TrellisVisualization.Trellis != null) {
            triggers.Add(Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(TrellisVisualization.Trellis, typeof (TrellisAxis), Axis.PropertyNames.DataConfiguration),
                Trigger.CreatePropertyTrigger(TrellisVisualization.Trellis, Trellis.PropertyNames.TrellisMode)
                ));
          
        }
        // All these triggers share one handler that empties MovedLabels, so the next label layout
        // starts without the stored positions.
        eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, delegate { MovedLabels.Clear(); }, Trigger.CreateCompositeTrigger(triggers.ToArray()));
    }

    internal bool IsTiledMarkersOn {
        get { return MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Tile; }
    }

    internal bool IsDrawingOrderOn {
        // A drawing order is on only when its expression is valid and not empty.
        get { return DrawingOrderAxis.PlotExpression.IsValid && !DrawingOrderAxis.PlotExpression.IsEmpty; }
    }

    internal bool IsMarkerRotationOn {
        get {
            return MarkerRotationAxis.PlotExpression.IsValid && !MarkerRotationAxis.PlotExpression.IsEmpty;
        }
    }

    internal Trigger GetIsTiledMarkersOnTrigger()
    {
        return Trigger.CreatePropertyTrigger(this, ScatterLayer.PropertyNames.MarkerClass);
    }

    [DoNotUseOutsideAssembly]
    internal Range GetActiveRanges(Axis target, Range range, bool allowIntegerMargin) {
        if (!IsTiledMarkersOn) {     // for now, only adjust in tile mode
            return range;
        }
        var axis = target as ScaleAxis;
        if (axis != null && axis.AxisMode == AxisMode.Continuous && !axis.IsContinuousBinnedAxis && range.IsValidRange) {
            double p = axis.DataType == DataType.Integer && allowIntegerMargin ? 1 : 0.5;
            range = new Range(range.Low - p, range.High + p);
        }
        return range;
    }
    
    [DoNotUseOutsideAssembly]
    internal void GetActiveRangesTriggers(IList<Trigger> triggers) {            
        triggers.Add(Trigger.CreatePropertyTrigger(this, ScatterLayer.PropertyNames.MarkerClass));
    }
    
    /// <summary>
    /// Keeps the pie marker in step with the marker class: entering Chart enables it and copies a
    /// non-empty categorical color expression from the layer's color axis; any other class disables
    /// it.
    /// </summary>
    private void MarkerClassChanged(DocumentNode changedNode, PropertyName propertyName) {
        if (MarkerClass == Elteno.Dxp.Application.Visuals.MarkerClass.Chart) {
            PieMarker.Enabled = true;
            if (colorAxis.AxisMode == AxisMode.Categorical && !colorAxis.PlotExpression.IsEmpty) {
                pieMarker.ColorAxis.AxisMode = AxisMode.Categorical;
                pieMarker.ColorAxis.PlotExpression = colorAxis.PlotExpression;
            } else {
                // empty expression with other axis mode may cause issue.
                pieMarker.ColorAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
            }
        } else {
            PieMarker.Enabled = false;
        }
    }

    /// <summary>
    /// Turns marker shapes into renderer shapes of the given size, colored blue: circle and square
    /// types map directly, Custom becomes a square, and any other type is built from its points.
    /// </summary>
    internal static IList<Shape> MapMarkerShapesToShapes(IList<MarkerShape> markerShapes, float defaultSize) {
         var retval = new List<Shape>(markerShapes.Count);
         foreach (var markerShape in markerShapes) {
             Shape s;
             var type = markerShape.MarkerType.ToString();
             var filled = markerShape.IsFilled;
             switch (markerShape.MarkerType) {
                 case MarkerType.Circle:
                 case MarkerType.CircleOutline:
                     s = new CircleShape(type, filled);
                     break;
                 case MarkerType.Square:
                 case MarkerType.SquareOutline:
                     s = new SquareShape(type, filled);
                     break;
                 case MarkerType.Custom:
                     s = new SquareShape(type, filled);
                     break;
                 default:
                     // Types without built-in geometry must supply points, or validation fails.
                     Robustness.Validate(markerShape.Points != null, "Missing marker type.");
                     var lp = markerShape.Points;
                     var p = new PointF[lp.Length];
                     for (int i = 0; i < lp.Length; i++) {
                         // Y is negated because the shape points use Y pointing up while device
                         // coordinates grow downward.
                         p[i] = new PointF(lp[i].X, -lp[i].Y);
                     }
                     if (markerShape.IsPolygon) {
                         s = new PolygonShape(type, filled, p);
                     } else {
                         s = new LineShape(type, p);
                     }
                     break;
             }
             s.Color = ColorInfo.Blue;
             s.Size = new SizeF(defaultSize, defaultSize);

             retval.Add(s);
         }
         return retval;
     }

    #region Pie Chart Highlight Help Methods

    /// <summary>
    /// The view context holds the list that DrawPies replaces, DrawPie fills and OnPickPanel
    /// searches.
    /// </summary>
    internal static IList<RenderedLabel> GetRenderedPieLabels(Plot2dViewContext viewContext) {
        return viewContext.Items.RenderedPieLabels;
    }

    private static void SetRenderedPieLabels(Plot2dViewContext viewContext, IList<RenderedLabel> value) {
        viewContext.Items.RenderedPieLabels = value;
    }

    #endregion
    /// <summary>
    /// True only when the layer sits in a map chart data layer that is not the map's interactive
    /// layer; then marked-only labels are not shown.
    /// </summary>
    private bool SkipMarkedAppearance {
        get {
            var mapChart = Context.GetAncestor<Maps.MapChart>();
            var mapLayer = Context.GetAncestor<MapChartDataLayer>();

            if (mapChart == null || mapLayer == null) {
                return false;
            }

            return mapChart.InteractiveLayerReference != mapLayer;
        }
    }
    
    /// <summary>
    /// True when pie markers would be split by the column-names level: pies are on, Y has several
    /// expressions, the color axis uses the column-names level, and no other non-empty categorical
    /// axis of the scatter plot uses it. Without a scatter plot ancestor the comparison with false
    /// fails, so the result is false.
    /// </summary>
    internal bool PieMarkersSplitOnColumnNames() {
        if (PieMarker.Enabled && 
            (YAxis.PlotExpression.IsMultiple && ColorAxis.PlotExpression.ContainsColumnNamesLevel()) 
            && (Context.GetAncestor<ScatterPlot>()?.DataConfiguration?.CategoricalNonEmptyAxisConfigurations.Any(a => 
                !a.Name.EqualsOrdinal(ColorAxis.Name) && a.ContainsColumnNamesLevel) == false)) { 
            return true;
        }
        return false;
    }
}
}
