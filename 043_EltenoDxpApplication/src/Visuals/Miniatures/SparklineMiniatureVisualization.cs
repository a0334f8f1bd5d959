/*
 * Draws a sparkline miniature: one small line per row-axis leaf inside a table column, optionally
 * flanked by sub-columns that show the first and last y values as text. Its settings live in
 * undoable document properties and three read-only child nodes (x axis, y axis and details), which
 * GetObjectData writes and the deserialization constructor reads back under matching names.
 * Rendering runs through ComputeCells, which walks the plot data view once to group consecutive
 * rows by leaf, maps each valid point to image pixels and thins the points with LineSampler. It
 * then walks the first row of each group again to fetch its tooltip and build a SparklineCell. The
 * cell producer, the simple-cell builders and table-cell population all split a grid column by the
 * same start/image/stop layout in GetSubColumnWidth, IsFirstValueColumn and IsLastValueColumn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.LineColor;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Representation of a SparklineMiniatureVisualization
    /// </summary>
    [Serializable]
    [PersistenceVersion(17, 0)]
    [ApiVersion("4.0.0")]
    public sealed class SparklineMiniatureVisualization : MiniatureVisualization
    {
        /// <summary>
        /// Defines the property names for SparklineMiniatureVisualization.
        /// </summary>
        [ApiVersion("4.0.0")]
        new public abstract class PropertyNames : MiniatureVisualization.PropertyNames
        {
            /// <summary>
            /// A Boolean in the range [true<span ativersion="4.0.0"/>,false<span ativersion="4.0.0"/>] indicating the
            /// show startvalue<span ativersion="4.0.0"/> property.
            /// </summary>
            [ApiVersion("4.0.0")] public static readonly PropertyName ShowStartValue = DocumentNode.PropertyNames.CreatePropertyName("ShowStartValue");

            /// <summary>
            /// A boolean in the range [true, false] indicating the show stopvalue<span ativersion="4.0.0"/> property.
            /// </summary>
            [ApiVersion("4.0.0")] public static readonly PropertyName ShowStopValue = DocumentNode.PropertyNames.CreatePropertyName("ShowStopValue");

            /// <summary>
            /// An integer in the range [0<span ativersion="4.0.0"/>,âˆž) indicating the valuecolumnwidth<span ativersion="4.0.0"/> property.
            /// </summary>
            [ApiVersion("4.0.0")] public static readonly PropertyName ValueColumnWidth = DocumentNode.PropertyNames.CreatePropertyName("ValueColumnWidth");

            /// <summary>
            /// An Integer in the range [1<span ativersion="4.5.0"/>,256] indicating the <span autype="attribute" asname="Line Width" aslabel="Line Width"/> property of the
            /// SparklineMiniatureVisualization.
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName LineWidth = DocumentNode.PropertyNames.CreatePropertyName("LineWidth");

            /// <summary>
            /// A color in the range [black<span ativersion="4.5.0"/>,empty) indicating the linecolor<span autype="property" asname="Line Color"/> property.
            /// black<span ativersion="4.5.0"/> indicates the default value black<span ativersion="4.5.0"/>.
            /// empty<span ativersion="4.5.0"/> indicates that no color is specified and that it will be inherited.
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName LineColor = DocumentNode.PropertyNames.CreateStyledPropertyName<ColorInfo>("LineColor", ColorInfo.Black);

            /// <summary>
            /// Typed view of the same LineColor name, so the nullable property helpers and
            /// ColorInfo.GetColor can take a StyledPropertyName&lt;ColorInfo&gt;; the cast holds
            /// because LineColor is created by CreateStyledPropertyName&lt;ColorInfo&gt;.
            /// </summary>
            internal static readonly StyledPropertyName<ColorInfo> LineColorInfo = (StyledPropertyName<ColorInfo>)LineColor;
        }

        /// <summary>
        /// Names for the child nodes that are reachable only through read-only properties; they are
        /// kept out of the public PropertyNames set but still serve as keys for serialization.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
            public static readonly PropertyName XAxis = DocumentNode.PropertyNames.CreatePropertyName("XAxis");
            public static readonly PropertyName YAxis = DocumentNode.PropertyNames.CreatePropertyName("YAxis");
        }

        private SparklineMiniatureVisualization()
        {
            // Defaults for a new sparkline: no start or stop value text, a value column width of
            // 45 pixels and a line width of 1. LineColor gets no CreateProperty call here, because
            // its name is created as a styled property with ColorInfo.Black as the default.
            CreateProperty(PropertyNames.ShowStartValue, out showStartValue, false);
            CreateProperty(PropertyNames.ShowStopValue, out showStopValue, false);
            CreateProperty(PropertyNames.ValueColumnWidth, out valueColumnWidth, 45);
            CreateProperty(PropertyNames.LineWidth, out lineWidth, 1); 

            // The axes and details are created once and held in readonly fields, so these
            // instances last for the life of the object.
            CreateReadOnlyProperty(PrivatePropertyNames.XAxis, new SparklineXAxis(), out xAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.YAxis, new SparklineYAxis(), out yAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new SparklineMiniatureVisualizationDetails(), out details);

            // Registers the details node with the base miniature visualization, which requires
            // details to be assigned first.
            AddDetails(details);
        }

        // Deserialization constructor
        private SparklineMiniatureVisualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the values that GetObjectData writes under the same property names; the
            // names must stay identical in both places, or documents will not round-trip.
            DeserializeProperty(info, context, PropertyNames.ShowStartValue, out showStartValue);
            DeserializeProperty(info, context, PropertyNames.ShowStopValue, out showStopValue);
            DeserializeProperty(info, context, PropertyNames.ValueColumnWidth, out valueColumnWidth);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.XAxis, out xAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.YAxis, out yAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);

            // LineWidth and LineColor are read only from documents persisted at version 10.10 or
            // later. Older documents get the line width of 1 that the regular constructor uses,
            // and the line color is left without a stored value.
            if (context.GetPersistedVersion(info, typeof(SparklineMiniatureVisualization)).GreaterThanOrEqual(10, 10))
            {
                DeserializeProperty(info, context, PropertyNames.LineWidth, out lineWidth);
                DeserializeProperty(info, context, PropertyNames.LineColorInfo);
            }
            else
            {
                CreateProperty(PropertyNames.LineWidth, out lineWidth, 1);
            }
        }

        /// <summary>
        /// Gets the SparklineMiniatureVisualizationDetails<span ativersion="4.0.0"/> for this SparklineMiniatureVisualization. This property is read-only.
        /// </summary>
        [ApiVersion("4.0.0")]
        public SparklineMiniatureVisualizationDetails Details
        {
            get { return details; }
        }

        /// <summary>
        /// Gets or sets a boolean in the range [true, false] indicating the show startvalue property.
        /// </summary>
        [ApiVersion("4.0.0")]
        public bool ShowStartValue
        {
            get { return showStartValue.Value; }
            set { showStartValue.Value = value; }
        }

        /// <summary>
        /// Gets or sets a Boolean in the range [true<span ativersion="4.0.0"/>,false<span ativersion="4.0.0"/>] indicating the endvalue<span ativersion="4.0.0"/> property.
        /// </summary>
        [ApiVersion("4.0.0")]
        public bool ShowStopValue
        {
            get { return showStopValue.Value; }
            set { showStopValue.Value = value; }
        }

        /// <summary>
        /// Gets or sets the valuecolumnwidth<span ativersion="4.0.0"/> property.
        /// </summary>
        /// <remarks>
        /// valuecolumnwidth<span ativersion="4.0.0"/> is an integer in the range [0<span ativersion="4.0.0"/>,∞), indicating the width setting for the
        /// start and stop value sub-columns, in pixels.
        /// </remarks>
        [ApiVersion("4.0.0")]
        public int ValueColumnWidth
        {
            // The stored value is an upper bound: GetSubColumnWidth uses the smaller of this value
            // and the grid width divided by the number of visible value columns.
            get { return valueColumnWidth.Value; }
            set { valueColumnWidth.Value = value; }
        }

        /// <summary>
        /// Gets or sets the <span autype="attribute" asname="Line Width"/> property.
        /// </summary>
        /// <remarks>
        /// <span autype="attribute" asname="Line Width"/> is an Integer in the range [1,256], indicating the Width of
        /// the line, denoted in device pixels. Unlike regular plots Sparklines will rendered with anti-aliasing.
        /// </remarks>
        [ApiVersion("4.5.0")]
        public int LineWidth
        {
            get { return lineWidth.Value; }
            set { lineWidth.Value = value; }
        }

        /// <summary>
        /// Gets or sets the line color of the SparklineMiniatureVisualization in the range
        /// [black<span ativersion="4.5.0"/>,empty). This may not be the he actual line<span ativersion="4.5.0"/> color but rather the
        /// line color setting of this SparklineMiniatureVisualization.
        /// </summary>
        [ApiVersion("4.5.0")]
        public Color LineColor
        {
            // The getter goes through ColorInfo.GetColor with the styled name, so it can report a
            // color that is not stored on this node. The setter stores an empty Color as null,
            // which clears the setting rather than storing an empty color.
            get { return ColorInfo.GetColor(this, PropertyNames.LineColorInfo); }
            set { LineColorInfo = value.IsEmpty ? (ColorInfo?)null : ColorInfo.FromColor(value); }
        }

        /// <summary>
        /// Gets the x<span ativersion="4.0.0"/> axis of the SparklineMiniatureVisualization model. This property is read-only.
        /// </summary>
        [ApiVersion("4.0.0")]
        public SparklineXAxis XAxis
        {
            get { return xAxis; }
        }

        /// <summary>
        /// Gets the y<span ativersion="4.0.0"/> axis of the SparklineMiniatureVisualization model. This property is read-only.
        /// </summary>
        [ApiVersion("4.0.0")]
        public SparklineYAxis YAxis
        {
            get { return yAxis; }
        }

        /// <summary>
        /// Raw nullable setting behind LineColor; null means no color is stored on this node.
        /// </summary>
        internal ColorInfo? LineColorInfo
        {
            get { return GetNullableProperty(PropertyNames.LineColorInfo); }
            set { SetNullableProperty(PropertyNames.LineColorInfo, value); }
        }

        internal override MiniatureVisualizationType MiniatureVisualizationType
        {
            get { return MiniatureVisualizationType.Sparkline; }
        }

        private readonly SparklineMiniatureVisualizationDetails details;

        /// <summary>
        /// A Boolean in the range [true<span ativersion="4.0.0"/>,false<span ativersion="4.0.0"/>] indicating the show startvalue<span ativersion="4.0.0"/> property.
        /// </summary>
        private readonly UndoableProperty<bool> showStartValue;

        /// <summary>
        /// A boolean in the range [true, false] indicating the show stopvalue<span ativersion="4.0.0"/> property.
        /// </summary>
        private readonly UndoableProperty<bool> showStopValue;

        /// <summary>
        /// An integer in the range [0<span ativersion="4.0.0"/>,âˆž) indicating the valuecolumnwidth<span ativersion="4.0.0"/> property.
        /// </summary>
        private readonly UndoableProperty<int> valueColumnWidth;

        /// <summary>
        /// An Integer in the range [1<span ativersion="4.5.0"/>,256] indicating the linewidth<span ativersion="4.5.0"/> property.
        /// </summary>
        private readonly UndoableProperty<int> lineWidth;

        /// <summary>
        /// Child axes that are created in the constructor or read back during deserialization, and
        /// exposed as XAxis and YAxis.
        /// </summary>
        private readonly SparklineXAxis xAxis;
        private readonly SparklineYAxis yAxis;

        /// <summary>
        /// The image subcolumn of a sparkline is the subcolumn that actually renders the sparkline plot,
        /// as opposed to the sub-columns that render the value text.
        /// </summary>
        private int ImageSubColumnIndex
        {
            // With the start value shown, the layout is start, image, stop, so the image sits at
            // index 1; otherwise the image is the first sub-column.
            get { return ShowStartValue ? 1 : 0; }
        }

        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();

            // A reference-equality set, so a column referenced by several row-axis expressions, or
            // both as a column name and as a hierarchy name, is passed on only once.
            HashSet<DataColumn> columns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            // Without a data table reference the set stays empty, and the axes are configured with
            // no candidate columns.
            if (Data.DataTableReference != null)
            {
                DataColumnCollection dataColumns = Data.DataTableReference.Columns;

                foreach (AxisExpressionParsed axisExpressionParsed in this.RowAxis.PlotExpression.AxisExpressions)
                {
                    foreach (QualifiedName qualifiedName in axisExpressionParsed.ColumnNamesQualified)
                    {
                        DataColumn dataColumn;
                        // Names that do not resolve to a column in the current table are skipped
                        // without error.
                        if (dataColumns.TryGetValue(qualifiedName.Name, out dataColumn))
                            columns.Add(dataColumn);
                    }
                    foreach (QualifiedName qualifiedName in axisExpressionParsed.DataTableHierarchyNames)
                    {
                        DataColumn dataColumn;
                        if (dataColumns.TryGetValue(qualifiedName.Name, out dataColumn))
                            columns.Add(dataColumn);
                    }
                }
            }

            // Lets the line chart logic choose the X and Y axis expressions from the collected
            // row-axis columns, then applies default formatting to the y axis, whose values are
            // also shown as start and stop text.
            LineChart.AutoConfigureXandYAxes(this, columns, xAxis, yAxis, true);
            SetDefaultFormatting(YAxis);
        }

        internal override void AutoConfigureForTextArea()
        {
            base.AutoConfigureForTextArea();
            // A zero width makes GetSubColumnWidth return 0 for the start and stop sub-columns,
            // because it takes the minimum with this value, so the whole grid width goes to the
            // sparkline image.
            ValueColumnWidth = 0;
        }

        internal override DimensionDescription GetDimension()
        {
            // The y axis alone describes this miniature here; GetDimensions reports the x axis as
            // well.
            return new DimensionDescription("Y", YAxis);
        }

        internal override DimensionDescriptionCollection GetDimensions()
        {
            DimensionDescriptionCollection collection = new DimensionDescriptionCollection(Title);

            collection.AddDimension(new DimensionDescription("X", XAxis));
            collection.AddDimension(new DimensionDescription("Y", YAxis));

            return collection;
        }

        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();
            // Both child axes hold their own data references, so they are cleared in addition to
            // whatever the base clears.
            XAxis.ClearDataReferences();
            YAxis.ClearDataReferences();
        }

        internal override bool InitFrom(Visualization sourceVisualization)
        {
            // The base result is ignored; the return value depends only on whether the source has
            // any dimensions.
            base.InitFrom(sourceVisualization);

            DimensionDescriptionCollection dimensionDescriptions = sourceVisualization.GetDimensions();
            // A source with no dimensions has nothing to copy, so false is returned after the base
            // initialization has already run.
            if (dimensionDescriptions.Count == 0)
                return false;

            List<DimensionDescription> dimensions = new List<DimensionDescription>();

            // The same list is passed to both lookups and to both InitAxisFromDimension calls. Y
            // is taken from a continuous dimension and X from a categorical one, and an axis is
            // left unchanged when no matching dimension is found.
            DimensionDescription dimensionDescription = dimensionDescriptions.GetContinuousDimension("Y", dimensions);
            if (dimensionDescription != null)
                InitAxisFromDimension(YAxis, dimensionDescription, true, dimensions);

            dimensionDescription = dimensionDescriptions.GetCategoricalDimension("X", dimensions);
            if (null != dimensionDescription)
                InitAxisFromDimension(XAxis, dimensionDescription, false, dimensions);

            return true;
        }

        internal override string GetExpression()
        {
            // The y axis expression stands for the whole miniature, in line with GetDimension.
            return YAxis.Expression;
        }

        internal override IList<IDataAxis> GetAxes()
        {
            // Extends the base axis list, so the x and y data configurations come after any axes
            // the base contributes.
            IList<IDataAxis> axes = base.GetAxes();
            axes.Add(xAxis.DataConfiguration);
            axes.Add(yAxis.DataConfiguration);
            return axes;
        }

        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            // A new Guid is appended on every call, so each configuration gets a distinct view
            // name, even for the same sparkline.
            conf.ViewName = "Sparkline" + System.Guid.NewGuid();

            // The y axis feature map definition is passed to the plot data only when it is set;
            // ConfigurePlotDataTriggers watches this same property, so a change to it reconfigures
            // the data.
            FeatureMapDefinition featureMapDefinition = YAxis.FeatureMapDefinition;
            if (featureMapDefinition != null)
                conf.AddFeatureMapDefinition(featureMapDefinition);
        }

        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);

            // Fires on FeatureMapDefinition changes in any Axis node under this visualization,
            // which covers the y axis read in ConfigurePlotData.
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (Axis),
                                                      new PropertyName[] {Axis.PropertyNames.FeatureMapDefinition}));
        }

        internal override MiniatureVisualizationCellProducer CreateCellProducer(Action modelChangedCallback,
                                                                                Action<bool> jobCompletedCallback,
                                                                                bool isStatic)
        {
            // PopulateTableCellCore casts the producer it receives back to CellProducer, so
            // producers for this visualization must come from this method.
            return new CellProducer(this, modelChangedCallback, jobCompletedCallback, isStatic);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Names must match the deserialization constructor. LineWidth and LineColorInfo are
            // always written, but the reader looks for them only in documents at version 10.10 or
            // later.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, showStartValue);
            SerializeProperty(info, context, showStopValue);
            SerializeProperty(info, context, valueColumnWidth);
            SerializeProperty(info, context, lineWidth);
            SerializeProperty(info, context, PropertyNames.LineColorInfo);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.XAxis, xAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.YAxis, yAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
        }

        internal override MiniatureVisualizationDetails GetDetails()
        {
            return details;
        }

        internal override int MinNumberOfBinsWhenTimeBinning
        {
            get { return 10; }
        }

        internal Trigger GetSettingsTrigger()
        {
            // Covers only the three properties that change the sub-column layout and the value
            // text: ShowStartValue, ShowStopValue and ValueColumnWidth.
            return Trigger.CreatePropertyTrigger(this,
                                                 new PropertyName[]
                                                     {
                                                         PropertyNames.ShowStartValue, PropertyNames.ShowStopValue,
                                                         PropertyNames.ValueColumnWidth
                                                     });
        }

        /// <summary>
        /// Computes the cells given a rendering.
        /// </summary>
        private class CellProducer : MiniatureVisualizationCellProducer<SparklineMiniatureVisualization, SparklineCell>
        {
            public CellProducer(SparklineMiniatureVisualization sparklineMiniatureVisualization,
                                Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
                : base(sparklineMiniatureVisualization, modelChangedCallback, jobCompletedCallback, isStatic)
            {
            }

            protected override Dictionary<HierarchyNodeIndex, SparklineCell> ComputeCellsCore(
                SparklineMiniatureVisualization model, MiniatureVisualizationRenderingContext context)
            {
                // Delegates to the model's ComputeCells, so every job recomputes all cells from
                // the current plot data view.
                return model.ComputeCells(context);
            }
        }

        internal override int GetSubColumnCountCore()
        {
            // The result is 1 to 3: the image sub-column always exists, plus one sub-column for
            // each value that is shown.
            int nofSubColumns = 1;

            if (ShowStartValue)
                nofSubColumns++;

            if (ShowStopValue)
                nofSubColumns++;

            return nofSubColumns;
        }

        internal override int GetSubColumnWidth(int gridColumnWidth, int subColumnIndex)
        {
            //investigate the width of the subcolumns
            int nofValueColumns = (ShowStartValue ? 1 : 0) + (ShowStopValue ? 1 : 0);

            // Each value column may take at most an equal share of the grid width. Example: a grid
            // of 200 with both values shown and ValueColumnWidth 45 gives a share of 100, a value
            // width of 45 and an image width of 200 − 45 − 45 = 110. A grid of 60 gives a share of
            // 30, so each value column is 30 wide and the image is 0. With no value columns shown,
            // the image gets the full grid width.
            int desiredValueColumnWidth = nofValueColumns > 0 ? gridColumnWidth / nofValueColumns : 0;

            int valueColumnWidth = Math.Min(ValueColumnWidth, desiredValueColumnWidth);

            // Start and stop sub-columns have the same width; every other index is treated as the
            // image sub-column and gets the remainder.
            if (IsFirstValueColumn(subColumnIndex) || IsLastValueColumn(subColumnIndex))
                return valueColumnWidth;

            int sparkColumnWidth = gridColumnWidth;
            if (ShowStartValue)
                sparkColumnWidth -= valueColumnWidth;

            if (ShowStopValue)
                sparkColumnWidth -= valueColumnWidth;
            return sparkColumnWidth;
        }

        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (IConfigurableProperty configurableProperty in base.GetConfigurableProperties())
                yield return configurableProperty;

            // Adds the line color setting after the inherited configurable properties; the
            // enumeration is lazy, so the base list is read only when the caller iterates.
            yield return new LineColorConfiguration(this);
        }

        /// <summary>
        /// This is an iterator method, so nothing runs, not even ComputeCells, until the caller
        /// starts enumerating. Only the first entry of the computed dictionary is used, and one
        /// PendingCell is yielded per sub-column; the image sub-column receives a base64 image.
        /// </summary>
        internal IEnumerable<CellValuePair> CreateSimpleCellsImage(MiniatureVisualizationRenderingContext renderContext, Box box)
        {
            int subColumnCount = SubColumnCount;
            Dictionary<HierarchyNodeIndex, SparklineCell> cells = ComputeCells(renderContext);

            // With no cells (no view, evaluation errors or a numeric cursor that could not be
            // created), one empty PendingCell is still yielded per sub-column, so the caller
            // always receives SubColumnCount pairs.
            if (cells.Count == 0)
            {
                for (int subColumnIndex = 0; subColumnIndex < subColumnCount; subColumnIndex++)
                    yield return new CellValuePair(new PendingCell(), null);
                yield break;
            }

            SparklineCell cell = cells.First().Value;
            for (int subColumnIndex = 0; subColumnIndex < subColumnCount; subColumnIndex++)
            {
                PendingCell pendingCell = new PendingCell();
                pendingCell.Tooltip = cell.ToolTipValue;
                pendingCell.ActionEnabled = Actions.SingleClickAction.Enabled;

                // Start text is right-aligned and stop text left-aligned, so both sit against the
                // image between them.
                if (IsFirstValueColumn(subColumnIndex))
                {
                    pendingCell.Text = cell.FormattedStartValue;
                    pendingCell.HorizontalAlignment = SfStringAlignment.Far;
                }
                else if (IsLastValueColumn(subColumnIndex))
                {
                    pendingCell.Text = cell.FormattedStopValue;
                    pendingCell.HorizontalAlignment = SfStringAlignment.Near;
                }
                else
                {
                    pendingCell.ImageSize = cell.Size;
                    pendingCell.ImageBase64 = cell.GetImageBase64(this, box);
                }

                yield return new CellValuePair(pendingCell, null);
            }
        }

        /// <summary>
        /// Same flow as CreateSimpleCellsImage, except that the image sub-column receives a render
        /// bundle instead of a base64 image.
        /// </summary>
        internal override IEnumerable<CellValuePair> CreateSimpleCells(MiniatureVisualizationRenderingContext renderContext, Box box)
        {
            int subColumnCount = SubColumnCount;
            Dictionary<HierarchyNodeIndex, SparklineCell> cells = ComputeCells(renderContext);

            if (cells.Count == 0)
            {
                for (int subColumnIndex = 0; subColumnIndex < subColumnCount; subColumnIndex++)
                    yield return new CellValuePair(new PendingCell(), null);
                yield break;
            }

            SparklineCell cell = cells.First().Value;
            for (int subColumnIndex = 0; subColumnIndex < subColumnCount; subColumnIndex++)
            {
                PendingCell pendingCell = new PendingCell();
                pendingCell.Tooltip = cell.ToolTipValue;
                pendingCell.ActionEnabled = Actions.SingleClickAction.Enabled;

                if (IsFirstValueColumn(subColumnIndex))
                {
                    pendingCell.Text = cell.FormattedStartValue;
                    pendingCell.HorizontalAlignment = SfStringAlignment.Far;
                }
                else if (IsLastValueColumn(subColumnIndex))
                {
                    pendingCell.Text = cell.FormattedStopValue;
                    pendingCell.HorizontalAlignment = SfStringAlignment.Near;
                }
                else
                {
                    pendingCell.RenderBundle = cell.GetRenderBundle(this, box);
                }

                yield return new CellValuePair(pendingCell, null);
            }
        }

        /// <summary>
        /// Fills one table cell for one sub-column. The cast requires the producer created by
        /// CreateCellProducer. Value columns get their text set directly; the image sub-column is
        /// given the producer to draw from.
        /// </summary>
        internal override MiniatureVisualizationCell PopulateTableCellCore(TableCell tableCell,
                                                                           MiniatureVisualizationCellProducer cellProducer,
                                                                           int subColumnIndex)
        {
            MiniatureVisualizationCellMap<SparklineMiniatureVisualization, SparklineCell> cellMap;
            bool jobOutcome;
            // Cells are read only after the current job has finished; the job outcome flag is not
            // consulted here.
            if (((CellProducer)cellProducer).TryGetCurrentCellMap(out cellMap) && cellMap.IsJobFinished(out jobOutcome))
            {
                SparklineCell cell;
                // The TryGetCell result is ignored. A leaf without a cell leaves the table cell
                // untouched and returns null, like an unfinished job does, but without the
                // placeholder text.
                cellMap.TryGetCell(tableCell.HierarchyNodeIndex, out cell);
                if (cell != null)
                {
                    if (IsFirstValueColumn(subColumnIndex))
                    {
                        tableCell.SetText(cell.FormattedStartValue);
                        tableCell.SetHorizontalAlignment(SfStringAlignment.Far);
                    }
                    else if (IsLastValueColumn(subColumnIndex))
                    {
                        tableCell.SetText(cell.FormattedStopValue);
                        tableCell.SetHorizontalAlignment(SfStringAlignment.Near);
                    }
                    else
                    {
                        tableCell.SetMiniatureVisualizationCellProducer(cellProducer);
                    }
                }
                return cell;
            }

            // If the job is still running or there is no cell map yet, an ellipsis placeholder is
            // shown with the alignment the final content will use, centered for the image
            // sub-column.
            tableCell.SetText("...");
            if (IsFirstValueColumn(subColumnIndex))
                tableCell.SetHorizontalAlignment(SfStringAlignment.Far);
            else if (IsLastValueColumn(subColumnIndex))
                tableCell.SetHorizontalAlignment(SfStringAlignment.Near);
            else
                tableCell.SetHorizontalAlignment(SfStringAlignment.Center);

            return null;
        }

        internal override void ApplyDataColumn(DataColumn dataColumn)
        {
            // Time columns become the continuous x axis, and other simple columns become an
            // aggregated y expression. The time test comes first, so a column that passes both
            // goes to the x axis; columns that pass neither are ignored.
            if (dataColumn.Properties.DataType.IsTime)
            {
                XAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(dataColumn.QualifiedName);
            }
            else if (dataColumn.Properties.DataType.IsSimple)
            {
                YAxis.PlotExpression = CreateAutoAggregatedExpressionFromDraggedColumn(dataColumn, YAxis);
            }
        }

        /// <summary>
        /// Builds one SparklineCell per row-axis leaf in two passes over the plot data view. The
        /// first pass groups consecutive rows that share a leaf, samples their points into image
        /// coordinates and records the first valid row of each group. The second pass visits only
        /// those recorded rows to fetch tooltips and completes the cells. A missing view, an
        /// evaluation error or a failed numeric cursor returns an empty dictionary.
        /// </summary>
        private Dictionary<HierarchyNodeIndex, SparklineCell> ComputeCells(MiniatureVisualizationRenderingContext context)
        {
            Dictionary<HierarchyNodeIndex, SparklineCell> result = new Dictionary<HierarchyNodeIndex, SparklineCell>();

            DataView2WithHierarchies view = PlotDataModel.View;
            // An empty result tells callers that nothing can be drawn yet; CreateSimpleCells then
            // yields placeholders.
            if (null == view || PlotDataModel.HasErrors)
            {
                return result;
            }

            var errors = new List<ViewHandleError>();
            view.GetViewEvaluationErrors(errors);

            if (errors.Any())
            {
                //This should ideally have been reported by the plot data model
                return result;
            }

            // Counted only after the early returns, so it records only passes that actually walk
            // the data.
            CorePerformanceCounters.Visualization.IncreaseSparklineRenderCount();

            IMiniatureVisualizationLayoutElement layoutElement =
                Context.GetService<IMiniatureVisualizationLayoutElement>();

            // The image size comes from the width of the image sub-column, not the whole grid
            // column, so showing start or stop values narrows the sparkline.
            int imageSubColumnIndex = this.ImageSubColumnIndex;

            int gridColumnWidth = layoutElement.Width;

            int subColumnWidth = GetSubColumnWidth(gridColumnWidth, imageSubColumnIndex);

            Size imageSize = context.GetImageSize(subColumnWidth);

            IFormattingHost formatting = YAxis;
            IDataFormatter yAxisFormatter = Formatting.GetFormatter(formatting, YAxis.Column);
            // These casts expect a categorical mapper on the row axis and a continuous mapper on
            // the y axis; any other mapper type throws InvalidCastException.
            CategoricalRowMapper xRowMapper = (CategoricalRowMapper) RowAxis.RowMapper;
            INumericRowMapper xAxisRowMapper = XAxis.RowMapper;
            ContinuousRowMapper yAxisRowMapper = (ContinuousRowMapper) YAxis.RowMapper;
            // All the cursors below are created from this one builder, so each of them tracks the
            // current row of the sparklinesCursor it builds.
            DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(view);

            ExpressionCursor<bool> markingCursor =
                dataRowCursorBuilder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));

            // Reports the row-axis leaf of the current row; a change in its value marks where the
            // next sparkline begins.
            HierarchyNodeIndex.Cursor leafNodeCursor = new HierarchyNodeIndex.Cursor(dataRowCursorBuilder, view,
                                                                                     RowAxis.Name,
                                                                                     RowAxis.PlotExpression.
                                                                                         AxisExpressions.Count, 0);
            IDataRowCompatibleCursor<int> categoryIndicesCursor =
                xRowMapper.CreateCategoryIndicesCursor(dataRowCursorBuilder);
            ExpressionCursorBuilder<double> xAxisNumericCursorBuilder;
            // If either axis cannot supply a transformed numeric cursor, no points can be placed,
            // so no cells are produced.
            if (!xAxisRowMapper.TryCreateTransformedNumericCursor(out xAxisNumericCursorBuilder))
                return result;

            ExpressionCursor<double> xAxisNumericCursor = dataRowCursorBuilder.Create(xAxisNumericCursorBuilder);

            ExpressionCursorBuilder<double> yAxisNumericCursorBuilder;
            if (!yAxisRowMapper.TryCreateTransformedNumericCursor(out yAxisNumericCursorBuilder))
                return result;

            ExpressionCursor<double> yAxisNumericCursor = dataRowCursorBuilder.Create(yAxisNumericCursorBuilder);


            // X maps to 1..Width−1 and Y to Height−1..1, which keeps a one-pixel margin; the y
            // range is reversed so that larger values land nearer the top. Example: a 100×20 image
            // maps the y range minimum to 19 and the maximum to 1.
            DeviceMapper xMapper = new DeviceMapper(xAxisRowMapper.NumericRange,
                                                    new RangeF(1f, imageSize.Width - 1));

            DeviceMapper yMapper = new DeviceMapper(yAxisRowMapper.NumericRange,
                                                    new RangeF(imageSize.Height - 1, 1f));

            ExpressionCursor<int> rowIndexCursor = dataRowCursorBuilder.CreateRowIndex();
            // One flag per view row. It is set for the first valid row of each group and later
            // used as the filter for the second pass.
            IndexSet markingIndexSet = new IndexSet(view.GetRowCount());

            Dictionary<int, IncompleteCellData> cellData = new Dictionary<int, IncompleteCellData>();
            using (Timing.BeginBlock("SparklineMiniatureVisualization.ComputeCells"))
            {
                using (DataRowCursor2 sparklinesCursor = dataRowCursorBuilder.Build())
                {
                    // moved carries the cursor state between the outer and inner loops, because
                    // the inner do-while advances the cursor past the group it consumes.
                    bool moved = sparklinesCursor.MoveNext();
                    while (moved)
                    {
                        // Rows without a valid x or y value ahead of a group's first valid row are
                        // skipped, so each group starts at its first plottable row.
                        if (!xAxisNumericCursor.IsCurrentValueValid || !yAxisNumericCursor.IsCurrentValueValid)
                        {
                            moved = sparklinesCursor.MoveNext();
                            continue;
                        }
                        // The first valid y of the group is formatted as the start value.
                        // endYValue is then overwritten inside the group and ends as the last
                        // valid y, so a group with a single valid row shows the same start and
                        // stop text.
                        double endYValue = yAxisNumericCursor.CurrentValue;
                        string formattedStartValue = yAxisRowMapper.GetFormattedValue(endYValue, yAxisFormatter, null);

                        int rowIndex = rowIndexCursor.CurrentValue;
                        // This row index is the key for the group in cellData and selects the row
                        // for the tooltip pass.
                        markingIndexSet[rowIndex] = true;

                        LineSampler lineSampler =
                            new LineSampler();

                        // Leaf and marking state of the group's first row. isMarked is then ORed
                        // with every later row, so one marked row marks the whole sparkline.
                        HierarchyNodeIndex oldLeaf = leafNodeCursor.CurrentLeaf;
                        bool isMarked = markingCursor.CurrentValue;
                        // With individual scaling, each group gets a y mapper built from the
                        // active range of its category index, read from the group's first row.
                        // Otherwise the mapper built over the full y range applies; once yMapper
                        // has been replaced, it is not reset for later groups.
                        if (YAxis.FeatureMap != null && YAxis.IndividualScaling)
                        {
                            int scaleIndex = categoryIndicesCursor.CurrentValue;
                            Range deviceRange = YAxis.Continuous.GetActiveRange(scaleIndex);
                            yMapper = new DeviceMapper(deviceRange, new RangeF(imageSize.Height - 1, 1f));
                        }

                        string formattedStopValue;
                        using (Timing.BeginBlock("SparklineMiniatureVisualization.ComputeCells.AccumulatePoints"))
                        {
                            // Consumes rows until the cursor ends or the leaf changes, so all rows
                            // of one leaf must be adjacent in the view. A leaf whose rows were
                            // split would form two groups, and result.Add in the second pass would
                            // throw on the duplicate leaf key. Invalid rows inside a group add no
                            // point but still count toward marking.
                            do
                            {
                                if (xAxisNumericCursor.IsCurrentValueValid && yAxisNumericCursor.IsCurrentValueValid)
                                {
                                    double xValue = xAxisNumericCursor.CurrentValue;
                                    endYValue = yAxisNumericCursor.CurrentValue;
                                    PointF xy = new PointF(xMapper.MapToDevice(xValue),
                                                           yMapper.MapToDevice(endYValue));
                                    lineSampler.AddPoint(xy);
                                }
                                isMarked |= markingCursor.CurrentValue;
                                moved = sparklinesCursor.MoveNext();
                            } while (moved && oldLeaf == leafNodeCursor.CurrentLeaf);
                        }
                        // The stop value uses the last valid y in the group. The cursor now rests
                        // on the first row of the next group, which the outer loop handles without
                        // moving again.
                        formattedStopValue = yAxisRowMapper.GetFormattedValue(endYValue, yAxisFormatter, null);

                        // Line points are final pixel coordinates already thinned by LineSampler.
                        // The tooltip is not known yet, so the group is held as
                        // IncompleteCellData.
                        IncompleteCellData data =
                            new IncompleteCellData
                            {
                                LinePoints = lineSampler.GetPoints(),
                                FormattedStartValue = formattedStartValue,
                                FormattedStopValue = formattedStopValue,
                                LeafNodeIndex = oldLeaf,
                                IsMarked = isMarked,
                            };

                        // Each group starts on a different row, so no row index is added twice.
                        cellData.Add(rowIndex, data);
                    }
                }
                // A second builder over the same view, filtered to the rows flagged in
                // markingIndexSet, so the details cursor evaluates a tooltip only for each group's
                // first row.
                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);

                DetailsCursor detailsCursor = new DetailsCursor(this, cursorBuilder);

                rowIndexCursor = cursorBuilder.CreateRowIndex();

                cursorBuilder.Where(markingIndexSet);

                using (DataRowCursor2 cursor = cursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        string tooltip = detailsCursor.GetCurrentTooltip();

                        // Every filtered row has an entry, because markingIndexSet and cellData
                        // are written together for the same row index.
                        IncompleteCellData incompleteCellData = cellData[rowIndexCursor.CurrentValue];
                        SparklineCell sparklineCell = new SparklineCell(incompleteCellData.LinePoints, imageSize,
                                                                        incompleteCellData.FormattedStartValue,
                                                                        incompleteCellData.FormattedStopValue,
                                                                        tooltip,
                                                                        incompleteCellData.IsMarked);

                        // Keyed by leaf, so table cells can look up their sparkline by hierarchy
                        // node index.
                        result.Add(incompleteCellData.LeafNodeIndex, sparklineCell);
                    }
                }
            }
            return result;
        }

        private bool IsFirstValueColumn(int subColumnIndex)
        {
            // The start value column is always index 0 when it is shown.
            return ShowStartValue && subColumnIndex == 0;
        }

        private bool IsLastValueColumn(int subColumnIndex)
        {
            // The stop column comes after the image: index 2 with a start column, index 1 without.
            // Example: with the start hidden and the stop shown, the sub-columns are image at 0
            // and stop at 1.
            int lastValueColumnIndex = ShowStartValue ? 2 : 1;
            return ShowStopValue && subColumnIndex == lastValueColumnIndex;
        }

        /// <summary>
        /// Represents a sampler that only include points that are extremes in the plot.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class LineSampler
        {
            /// <summary>
            /// points and formattedPoints are null before the first AddPoint and again after
            /// GetPoints or GetPointsAndFormattedPoints; null marks the sampler as empty.
            /// </summary>
            private List<PointF> points;
            /// <summary>
            /// State of the current bin: its first, highest-Y, lowest-Y and last points, each
            /// paired with its formatted labels.
            /// </summary>
            private PointF firstPoint;
            private FormattedPointF formattedFirstPoint;

            private PointF minPoint;
            private FormattedPointF formattedMinPoint;

            private PointF maxPoint;
            private FormattedPointF formattedMaxPoint;

            private PointF lastPoint;
            private FormattedPointF formattedLastPoint;

            /// <summary>
            /// The bin number is the rounded X pixel; pointsInBin counts the points added to the
            /// current bin, starting at 1.
            /// </summary>
            private int currentBin;
            private int pointsInBin;

            private List<FormattedPointF> formattedPoints;

            /// <summary>
            /// Sampling code for when all points are already made available.
            /// </summary>
            public static List<PointF> Sample(IList<PointF> points)
            {
                // Two or fewer points are copied unchanged.
                if (points.Count <= 2)
                    return new List<PointF>(points);

                // Applies the same binning as the incremental AddPoint and Flush path to a ready
                // list. Points are grouped by rounded X, and each run of points in one bin is
                // reduced to at most four: first, highest Y, lowest Y and last. Each point is
                // compared only with the bin of the run before it, so a bin that is revisited
                // later starts a new run.
                PointF firstPoint = points[0];
                PointF min = firstPoint;
                PointF max = firstPoint;
                PointF last = firstPoint;
                int currBin = Bin(firstPoint);
                int pointsInBin = 1;

                List<PointF> pointsList = new List<PointF>();

                for (int i = 1; i < points.Count; i++)
                {
                    PointF nextPoint = points[i];
                    int nextBin = Bin(nextPoint);
                    // Within a bin at most one of max or min changes per point, because the first
                    // point starts as both.
                    if (nextBin == currBin)
                    {
                        if (nextPoint.Y > max.Y)
                            max = nextPoint;
                        else if (nextPoint.Y < min.Y)
                            min = nextPoint;

                        last = nextPoint;
                        pointsInBin++;
                        continue;
                    }

                    // Leaving a bin emits its first point. With two points the second is kept as
                    // is; with more, each extreme is kept only if it differs from the first, and
                    // the last only if its Y differs from the point emitted just before it.
                    // Example: (5.1,10), (5.2,3), (4.8,12), (5.3,7) all round to 5 and are emitted
                    // as (5.1,10), (4.8,12), (5.2,3), (5.3,7), with max before min whatever their
                    // order.
                    pointsList.Add(firstPoint);
                    if (pointsInBin == 2)
                        pointsList.Add(last);
                    else if (pointsInBin > 2)
                    {
                        if (max.Y > firstPoint.Y)
                            pointsList.Add(max);
                        if (min.Y < firstPoint.Y)
                            pointsList.Add(min);

                        if (last.Y != pointsList[pointsList.Count - 1].Y)
                            pointsList.Add(last);
                    }

                    firstPoint = nextPoint;
                    min = firstPoint;
                    max = firstPoint;
                    last = firstPoint;
                    currBin = nextBin;
                    pointsInBin = 1;
                }

                // The final bin has no next point to trigger its output, so it is emitted after
                // the loop by the same rules.
                pointsList.Add(firstPoint);
                if (pointsInBin == 2)
                    pointsList.Add(last);
                else if (pointsInBin > 2)
                {
                    if (max.Y > firstPoint.Y)
                        pointsList.Add(max);
                    if (min.Y < firstPoint.Y)
                        pointsList.Add(min);

                    if (last.Y != pointsList[pointsList.Count - 1].Y)
                        pointsList.Add(last);
                }

                return pointsList;
            }

            /// <summary>
            /// Adds the specified point to the sampling algorithm.
            /// </summary>
            public void AddPoint(PointF point)
            {
                // A point without labels; its formatted entry holds empty strings.
                AddPoint(point, new FormattedPointF());
            }

            public void AddPoint(PointF point, string formattedX, string formattedY)
            {
                AddPoint(point, new FormattedPointF(formattedX, formattedY));
            }

            private void AddPoint(PointF point, FormattedPointF formattedPoint)
            {
                // The first point allocates both lists and opens its bin without emitting
                // anything; points are emitted only when a bin is flushed.
                if (points == null)
                {
                    points = new List<PointF>();
                    formattedPoints = new List<FormattedPointF>();

                    NextBin(point, formattedPoint, Bin(point));
                    return;
                }

                int nextBin = Bin(point);
                // Points in the current bin only update the extremes and the last point, so the
                // number of emitted points stays bounded per pixel column.
                if (nextBin == currentBin)
                {
                    if (point.Y > maxPoint.Y)
                    {
                        maxPoint = point;
                        formattedMaxPoint = formattedPoint;
                    }
                    else if (point.Y < minPoint.Y)
                    {
                        minPoint = point;
                        formattedMinPoint = formattedPoint;
                    }

                    lastPoint = point;
                    formattedLastPoint = formattedPoint;
                    pointsInBin++;
                    return;
                }

                // A new bin flushes the previous one first, so bins are emitted in the order they
                // were entered.
                Flush();
                NextBin(point, formattedPoint, nextBin);
            }

            /// <summary>
            /// Gets the points sampled for the specified points data. Any point that is not returned by this method
            /// should not affect the plot rendering in any way.
            /// </summary>
            public List<PointF> GetPoints()
            {
                // If nothing was added, or the points were already read, an empty list is returned
                // rather than null.
                if (points == null)
                    return new List<PointF>();

                // Flushes the still-open last bin. Clear then drops the lists, so a second call
                // returns an empty list and the next AddPoint starts fresh; the caller owns the
                // returned list.
                Flush();

                List<PointF> result = points;
                Clear();
                return result;
            }

            public PointsAndFormattedPoints GetPointsAndFormattedPoints()
            {
                PointsAndFormattedPoints pointsAndFormattedPoints = new PointsAndFormattedPoints();
                // Before the first point, or after an earlier read, the result holds two empty
                // lists.
                if (formattedPoints == null || points == null)
                    return pointsAndFormattedPoints;

                Flush();

                pointsAndFormattedPoints.Points = points;
                // formattedPoints gets an entry for every emitted point, so it lines up index by
                // index with points.
                pointsAndFormattedPoints.FormattedPoints = formattedPoints.Select(fp => new Pair<string, string>(fp.X, fp.Y))
                                          .ToList();

                Clear();
                return pointsAndFormattedPoints;
            }

            private void Clear()
            {
                points = null;
                formattedPoints = null;
            }

            private static int Bin(PointF point)
            {
                // Bins are one device pixel wide around integer X. Math.Round rounds half to even
                // by default, so X 4.5 falls into bin 4 and X 5.5 into bin 6.
                return (int)Math.Round(point.X);
            }

            private void NextBin(PointF point, FormattedPointF formattedPoint, int bin)
            {
                // Opens a bin with the point as its first, min, max and last point and a count of
                // 1.
                firstPoint = point;
                formattedFirstPoint = formattedPoint;

                minPoint = point;
                formattedMinPoint = formattedPoint;

                maxPoint = point;
                formattedLastPoint = formattedPoint;

                lastPoint = point;
                formattedLastPoint = formattedPoint;

                currentBin = bin;
                pointsInBin = 1;
            }

            private void Flush()
            {
                // Both callers reach this point only with points already allocated. Example: a bin
                // holding (3,5) and (3.2,8) has a count of 2, so both points are emitted without
                // checking extremes.
                points.Add(firstPoint);
                formattedPoints.Add(formattedFirstPoint);

                if (pointsInBin == 2)
                {
                    points.Add(lastPoint);
                    formattedPoints.Add(formattedLastPoint);
                }
                else if (pointsInBin > 2)
                {
                    if (maxPoint.Y > firstPoint.Y)
                    {
                        points.Add(maxPoint);
                        formattedPoints.Add(formattedMaxPoint);
                    }

                    if (minPoint.Y < firstPoint.Y)
                    {
                        points.Add(minPoint);
                        formattedPoints.Add(formattedMinPoint);
                    }

                    if (lastPoint.Y != points[points.Count - 1].Y)
                    {
                        points.Add(lastPoint);
                        formattedPoints.Add(formattedLastPoint);
                    }
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal class PointsAndFormattedPoints
        {
            public PointsAndFormattedPoints()
            {
                // Lists start empty, so GetPointsAndFormattedPoints can return a new instance for
                // no data without null lists.
                this.Points = new List<PointF>();
                this.FormattedPoints = new List<Pair<string, string>>();
            }

            internal List<PointF> Points
            {
                get; set;
            }
            internal List<Pair<string, string>> FormattedPoints
            {
                get; set;
            }
        }

        private class FormattedPointF
        {
            public FormattedPointF()
            {
                // Default for unlabeled points: both strings are empty rather than null.
                x = String.Empty;
                y = String.Empty;
            }

            public FormattedPointF(string formattedX, string formattedY)
            {
                x = formattedX;
                y = formattedY;
            }

            private readonly string x;
            public string X { get { return x; } }

            private readonly string y;
            public string Y { get { return y; } }
        }

        /// <summary>
        /// This class is used incrementally when the Sparklines are being computed. Since sparklines are created before
        /// they know enough about their aggregations it's hard to apply transformations directly on this data.
        /// </summary>
        private class IncompleteCellData
        {
            /// <summary>
            /// Filled by the first pass of ComputeCells and turned into a SparklineCell once the
            /// tooltip of the group's first row is known.
            /// </summary>
            public List<PointF> LinePoints { get; set; }
            public string FormattedStartValue { get; set; }
            public string FormattedStopValue { get; set; }
            public bool IsMarked { get; set; }
            public HierarchyNodeIndex LeafNodeIndex { get; set; }
        }
    }
}
