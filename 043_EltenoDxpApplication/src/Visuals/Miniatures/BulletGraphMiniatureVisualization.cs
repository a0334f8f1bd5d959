/*
 * Defines a bullet-graph miniature visualization. It is a document node that holds a value axis, a
 * comparative-value expression column, a collection of color-range expressions, detail items and
 * two styled colors, and it persists them through the serialization constructor and GetObjectData.
 * ConfigurePlotData registers the comparative and color-range expression columns with the plot
 * data view. ComputeCells then walks that view with one row cursor, maps each row's value,
 * comparative value and color-range boundaries to pixel positions through a DeviceMapper, and
 * stores a BulletGraphCell per hierarchy leaf index. The nested CellProducer calls ComputeCells
 * and orders leaf indices by their cells. PopulateTableCellCore and CreateSimpleCells read those
 * cells to fill table cells or build a single rendered cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Represents a bullet graph configuration.
    /// </summary>
    [Serializable(), ApiVersion("4.5.0"), PersistenceVersion(57, 0)]
	public sealed class BulletGraphMiniatureVisualization : MiniatureVisualization
	{
        #region Property names

        /// <summary>
        /// Property names for the <see cref="BulletGraphMiniatureVisualization"/> class. Note that this class may be extended with additional property names at any time so you should not depend on the number
        /// of properties when using reflection.
        /// </summary>
        [ApiVersion("4.5.0")]
        public new abstract class PropertyNames : MiniatureVisualization.PropertyNames
        {
            /// <summary>
            /// Default constructor.
            /// </summary>
            protected PropertyNames() : base() { }

            /// <summary>
            /// <para>
            /// Gets a property name representing the value color property of the miniature visualization core.
            /// </para>
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName ValueColor = DocumentNode.PropertyNames.CreateStyledPropertyName<ColorInfo>("ValueColor", ColorInfo.Black, false);

            /// <summary>
            /// <para>
            /// Gets a property name representing the comparative value color property of the miniature visualization core.
            /// </para>
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName ComparativeValueColor = DocumentNode.PropertyNames.CreateStyledPropertyName<ColorInfo>("ComparativeValueColor", ColorInfo.Black, false);

            /// <summary>
            /// <para>
            /// Gets a property name representing whether the color ranges should be shown or not.
            /// </para>
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName ShowColorRanges = DocumentNode.PropertyNames.CreatePropertyName("ShowColorRanges");

            /// <summary>
            /// Typed views of the two public color property names. The casts hold because both
            /// names were created by CreateStyledPropertyName&lt;ColorInfo&gt;. The typed forms are
            /// what the serialization helpers and the nullable property accessors below take.
            /// </summary>
            internal static readonly StyledPropertyName<ColorInfo> ValueColorInfo = (StyledPropertyName<ColorInfo>)ValueColor;
            internal static readonly StyledPropertyName<ColorInfo> ComparativeValueColorInfo = (StyledPropertyName<ColorInfo>)ComparativeValueColor;
        }

        /// <summary>
        /// Names for properties kept private to this class. Each is bound to a read-only property
        /// in the constructor and persisted under the same name.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() : base() { }

            public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
            public static readonly PropertyName ValueAxis = DocumentNode.PropertyNames.CreatePropertyName("ValueAxis");
            public static readonly PropertyName ComparativeValueExpressionColumn = DocumentNode.PropertyNames.CreatePropertyName("ComparativeValueExpressionColumn");
            public static readonly PropertyName ColorRanges = DocumentNode.PropertyNames.CreatePropertyName("ColorRanges");
        }

        #endregion Property names

        /// <summary>
        /// Pixel inset at each end of the horizontal range when the scale is shown. ComputeCells
        /// adds the extended margin to it, so with a 100-pixel-wide image the mapped range runs
        /// from 10 to 90.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal const int HorizontalScaleMargin = 4;
        /// <summary>
        /// Used only in sum with HorizontalScaleMargin, giving a combined inset of 10 pixels per
        /// side.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal const int HorizontalExtendedScaleMargin = 6;

        /// <summary>
        /// Creates a new instance of <see cref="BulletGraphMiniatureVisualization"/>
        /// </summary>
        private BulletGraphMiniatureVisualization()
            : base()
        {
            // The read-only children are created once here and bound to the readonly fields
            // through the out parameters. The deserialization constructor binds the same fields
            // from stored data instead.
            CreateReadOnlyProperty(PrivatePropertyNames.ValueAxis, new BulletGraphScaleAxis("Value"), out valueAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.ComparativeValueExpressionColumn, new BulletGraphExpressionColumn(string.Empty), out comparativeValueExpressionColumn);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new BulletGraphMiniatureVisualizationDetails(), out details);
            CreateReadOnlyProperty(PrivatePropertyNames.ColorRanges, new BulletGraphColorRangeCollection(), out colorRanges);
            // Unlike the read-only children, ShowColorRanges is an undoable value property, and it
            // starts as false.
            CreateProperty(PropertyNames.ShowColorRanges, out this.showColorRanges, false);

            // The details node is registered first, before the default items are added to it
            // through the Details property.
            AddDetails(details);
            // Default initialization.
            Details.Items.AddNamedItem(new BulletGraphValueClassificationDetailItem());
            // The axis detail item is given the same valueAxis instance that the ValueAxis
            // property exposes.
            Details.Items.AddNamedItem(new AxisDetailItem(this.valueAxis));
        }

        #region Serialization / Deserialization
        /// <summary>
        /// Restores the same set of properties that GetObjectData writes. The readonly fields can
        /// be assigned only here because this is a constructor.
        /// </summary>
        private BulletGraphMiniatureVisualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty<ColorInfo>(info, context, PropertyNames.ValueColorInfo);
            DeserializeProperty<ColorInfo>(info, context, PropertyNames.ComparativeValueColorInfo);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueAxis, out valueAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ComparativeValueExpressionColumn, out comparativeValueExpressionColumn);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorRanges, out colorRanges);
            DeserializeProperty<bool>(info, context, PropertyNames.ShowColorRanges, out showColorRanges);
            var persistedVersion = GetPersistedVersion(info, context, typeof(BulletGraphMiniatureVisualization));
            // Documents persisted before version 57.0 get a HandleVerticalScale compatibility
            // item, which ResolveCompatibility consumes once the axis has been deserialized.
            if (persistedVersion.IsLessThan(57, 0)) { AddCompatibilityItem(context, "HandleVerticalScale", true); }
        }

        /// <summary>
        /// Implements <see cref="ISerializable"/>.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base state is written before this class's properties, mirroring the base(info,
            // context) call in the deserialization constructor.
            base.GetObjectData(info, context);
            SerializeProperty<ColorInfo>(info, context, PropertyNames.ValueColorInfo);
            SerializeProperty<ColorInfo>(info, context, PropertyNames.ComparativeValueColorInfo);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueAxis, this.valueAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ComparativeValueExpressionColumn, this.comparativeValueExpressionColumn);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, this.details);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorRanges, this.colorRanges);
            // The undoable flag is passed directly, whereas the two colors are written through
            // their typed property names.
            SerializeProperty(info, context, showColorRanges);
        }
        #endregion Serialization / Deserialization

        /// <summary>
        /// Base resolution runs first, then this class handles its own HandleVerticalScale item.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Only a bullet graph flagged during deserialization carries this item. When none is
            // found, the axis is left unchanged.
            var handleVerticalScaleItem = compatibilityItems.Get(this, "HandleVerticalScale");
            if (handleVerticalScaleItem != null)
            {
                // In 8.4, bullet graph scale labels could be displayed vertically. In 8.5 and later versions, this is not allowed.
                // To migrate existing bullet graphs with this setting, the label orientation is changed to be horizontal.
                if (valueAxis.Scale.LabelOrientation == LabelOrientation.Vertical)
                {
                    // Only a vertical orientation is rewritten, using CategoryKey.Empty as the
                    // category. Horizontal labels are left as they are.
                    valueAxis.Scale.SetLabelOrientation(CategoryKey.Empty, LabelOrientation.Horizontal);
                }
            }
        }

        #region IBulletGraphMiniatureVisualization Members

        /// <summary>
        /// Gets the details of this miniature visualization, which is made up of detail items.
        /// </summary>
        public new BulletGraphMiniatureVisualizationDetails Details
        {
            // Hides the base Details to return the bullet-graph type. It is the same instance that
            // GetDetails returns.
            [ApiVersion("4.5.0")]
            get { return details; }
        }

        /// <summary>
        /// Gets or sets the value color.
        /// </summary>
        public Color ValueColor
        {
            // Reads through the styled property name together with this node. The property was
            // declared with ColorInfo.Black as its default.
            [ApiVersion("4.5.0")]
            get { return ColorInfo.GetColor(this, PropertyNames.ValueColorInfo); }
            // An empty Color stores null rather than an empty ColorInfo, which removes the locally
            // set value.
            [ApiVersion("4.5.0")]
            set { ValueColorInfo = value.IsEmpty ? (ColorInfo?)null : ColorInfo.FromColor(value); }
        }

        /// <summary>
        /// Gets or sets the comparitive value color.
        /// </summary>
        public Color ComparativeValueColor
        {
            [ApiVersion("4.5.0")]
            get { return ColorInfo.GetColor(this, PropertyNames.ComparativeValueColorInfo); }
            // As with ValueColor, Color.Empty is stored as null.
            [ApiVersion("4.5.0")]
            set { ComparativeValueColorInfo = value.IsEmpty ? (ColorInfo?)null : ColorInfo.FromColor(value); }
        }

        /// <summary>
        /// Gets the value axis.
        /// </summary>
        public BulletGraphScaleAxis ValueAxis
        {
            [ApiVersion("4.5.0")]
            get { return valueAxis; }
        }

        /// <summary>
        /// Gets or sets the comparative value expression.
        /// </summary>
        public string ComparativeValueExpression
        {
            // The expression text is held by the comparative expression column; no separate field
            // stores it.
            [ApiVersion("4.5.0")]
            get { return comparativeValueExpressionColumn.Expression; }
            [ApiVersion("4.5.0")]
            set
            {
                // Null is rejected. An empty string is how the comparative value is removed, as
                // ClearDataReferencesCore and ApplyDataColumn do.
                Robustness.ValidateArgumentNotNull("value", value);
                comparativeValueExpressionColumn.Expression = value;
            }
        }

        /// <summary>
        /// Gets the color ranges.
        /// </summary>
        public BulletGraphColorRangeCollection ColorRanges
        {
            [ApiVersion("4.5.0")]
            get { return this.colorRanges; }
        }

        /// <summary>
        /// Gets or sets whether the color ranges should be displayed.
        /// </summary>
        public bool ShowColorRanges
        {
            [ApiVersion("4.5.0")]
            get { return this.showColorRanges.Value; }
            [ApiVersion("4.5.0")]
            set { this.showColorRanges.Value = value; }
        }

        /// <summary>
        /// True only when the scale labels are enabled and the visualization is in a text area.
        /// ComputeCells uses it to decide whether to inset the horizontal pixel range.
        /// </summary>
        internal bool ShowScale
        {
            [DoNotUseOutsideAssembly]
            get { return ValueAxis.Scale.ShowLabels && IsInTextArea; }
        }

        internal BulletGraphExpressionColumn ComparativeValueExpressionColumn
        {
            get { return comparativeValueExpressionColumn; }
        }

        /// <summary>
        /// Nullable form behind the public ValueColor setter. A null value means no color has been
        /// set through it.
        /// </summary>
        internal ColorInfo? ValueColorInfo
        {
            get { return GetNullableProperty<ColorInfo>(PropertyNames.ValueColorInfo); }
            set { SetNullableProperty(PropertyNames.ValueColorInfo, value); }
        }

        internal ColorInfo? ComparativeValueColorInfo
        {
            get { return GetNullableProperty<ColorInfo>(PropertyNames.ComparativeValueColorInfo); }
            set { SetNullableProperty(PropertyNames.ComparativeValueColorInfo, value); }
        }

        #endregion

        #region Visualization Members

        internal override MiniatureVisualizationType MiniatureVisualizationType
        {
            get { return MiniatureVisualizationType.BulletGraph; }
        }

        /// <summary>
        /// Double dispatch: the visitor overload for this concrete type is selected.
        /// </summary>
        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();

            var dataTable = Data.DataTableReference;
            // Without a data table nothing is configured, and no color range is added either.
            if (dataTable == null) return;

            // Reference equality matches columns by instance. The same set is shared by both
            // numeric-column lookups so that the value axis column can be taken into account when
            // the comparative column is chosen.
            var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

            // Value axis
            var valueAxisColumn = ColumnCategories.FindNumericColumn(dataTable, usedColumns);
            AutoConfigureAggregatingAxis(ValueAxis, valueAxisColumn, dataTable, usedColumns);

            // Comparative value column
            var comparativeValueAxisColumn = ColumnCategories.FindNumericColumn(dataTable, usedColumns);
            var comparativeValueExpression = GetAutoConfigureAggregatingExpression(comparativeValueAxisColumn, dataTable, ValueAxis);
            // The comparative expression is set only when it has at least one axis expression;
            // otherwise it keeps its current value.
            if (!comparativeValueExpression.AxisExpressions.IsEmpty)
                ComparativeValueExpressionColumn.PlotExpressionParsed = comparativeValueExpression;

            // One initial color range is added, with an empty second argument.
            ColorRanges.AddNew(BulletGraphColorRangeCollection.InitialRangeColor, string.Empty);

            // Default formatting is applied to the value axis scale after its expression has been
            // configured.
            SetDefaultFormatting(ValueAxis.Scale);
        }

        /// <summary>
        /// The single continuous dimension is named Y, the same name InitFrom looks up on a source
        /// visualization.
        /// </summary>
        internal override DimensionDescription GetDimension()
        {
            return new DimensionDescription("Y", ValueAxis);
        }

        internal override DimensionDescriptionCollection GetDimensions()
        {
            var dimensions = new DimensionDescriptionCollection(Title);
            dimensions.AddDimension(new DimensionDescription("Y", ValueAxis));

            return dimensions;
        }

        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();

            // Remove references to data
            ValueAxis.ClearDataReferences();

            // Assigned through the property so that the null check runs and the expression column
            // is updated. An empty string is required here because null would be rejected.
            ComparativeValueExpression = String.Empty;

            // With every color range removed, ConfigurePlotData registers no color-range columns
            // until new ranges are added.
            this.colorRanges.Clear();
        }

        /// <summary>
        /// Returns false only when the source exposes no dimensions. If it has dimensions but no
        /// continuous Y dimension, the value axis is left unchanged and true is still returned.
        /// </summary>
        internal override bool InitFrom(Visualization sourceVisualization)
        {
            base.InitFrom(sourceVisualization);

            var dimensions = sourceVisualization.GetDimensions();
            if (dimensions.Count == 0) return false;

            var hierarchicalDimensions = new List<DimensionDescription>();
            // The same hierarchicalDimensions list is passed to the lookup and then to
            // InitAxisFromDimension.
            var source = dimensions.GetContinuousDimension("Y", hierarchicalDimensions);
            if (source != null)
                InitAxisFromDimension(ValueAxis, source, true, hierarchicalDimensions);

            return true;
        }

        internal override string GetExpression()
        {
            return ValueAxis.Expression;
        }

        /// <summary>
        /// Adds the value axis data configuration to the base list. The comparative and color-range
        /// columns are not included here; ConfigurePlotData registers them instead.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            var axes = base.GetAxes();
            axes.Add(ValueAxis.DataConfiguration);
            return axes;
        }

        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            // A fresh GUID suffix gives each configuration a distinct view name: "BulletGraph"
            // followed by 32 hex digits in hyphenated groups.
            conf.ViewName = "BulletGraph" + Guid.NewGuid();

            // The comparative column is registered unconditionally, even when its expression is
            // empty. ComputeCells handles a missing row mapper for it.
            conf.AddExpressionColumn(ComparativeValueExpressionColumn.DataConfiguration);

            // Each color range adds its own expression column. ColorRanges.GetCursors reads these
            // back in ComputeCells.
            foreach (var range in this.ColorRanges)
                conf.AddExpressionColumn(range.ExpressionColumn.DataConfiguration);

            var valueAxisFeatureMap = ValueAxis.FeatureMapDefinition;
            // The feature map definition is optional. ComputeCells consults ValueAxis.FeatureMap
            // when per-category scaling is enabled.
            if (valueAxisFeatureMap != null) conf.AddFeatureMapDefinition(valueAxisFeatureMap);
        }

        /// <summary>
        /// Plot data is rebuilt when a feature map changes on any axis under this node, and when a
        /// color-range expression column changes its data configuration.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);

            // Include trigger on FeatureMapDefinition
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.FeatureMapDefinition));

            // Include trigger on the data configuration for the color range expressions.
            triggers.Add(Trigger.CreateSubTreeTrigger(this.ColorRanges, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
        }

        /// <summary>
        /// The callbacks and isStatic are passed through unchanged to the producer base class.
        /// </summary>
        internal override MiniatureVisualizationCellProducer CreateCellProducer(Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
        {
            return new CellProducer(this, modelChangedCallback, jobCompletedCallback, isStatic);
        }

        internal override MiniatureVisualizationDetails GetDetails()
        {
            return this.details;
        }

        /// <summary>
        /// Watches only the two color properties, not the axis or the expressions.
        /// </summary>
        internal Trigger GetSettingsTrigger()
        {
            return Trigger.CreatePropertyTrigger(this,
                PropertyNames.ValueColor,
                PropertyNames.ComparativeValueColor);
        }

        internal override int GetSubColumnCountCore()
        {
            return 1; // Bullet graph cells are simple and do not need to be split into series
        }

        /// <summary>
        /// With a single sub-column, each sub-column gets the full grid column width regardless of
        /// the index.
        /// </summary>
        internal override int GetSubColumnWidth(int gridColumnWidth, int subColumnIndex)
        {
            return gridColumnWidth;
        }

        /// <summary>
        /// Yields exactly one pair. When no cells are computed, it holds an empty pending cell.
        /// Otherwise it holds a cell built from the first computed entry, and the box is used only
        /// to build that entry's render bundle.
        /// </summary>
        [Protected]
        internal override IEnumerable<CellValuePair> CreateSimpleCells(MiniatureVisualizationRenderingContext renderContext, Box box)
        {
            var pendingCell = new PendingCell();
            var cells = ComputeCells(renderContext);
            if (cells.Count == 0)
            {
                yield return new CellValuePair(pendingCell, null);
                yield break;
            }

            // Simple rendering shows a single cell, so only the first entry of the computed map is
            // used.
            BulletGraphCell cell = cells.First().Value;

            // Extract data
            var actionEnabled = Actions.SingleClickAction.Enabled;

            pendingCell.ActionEnabled = actionEnabled;
            pendingCell.Tooltip = cell.ToolTipValue;
            pendingCell.RenderBundle = cell.GetRenderBundle(this, box);
            
            yield return new CellValuePair(pendingCell, null);
        }

        /// <summary>
        /// Decides what a table cell shows from the producer's current cell map: a cell drawn by
        /// the producer, blank text, or a loading placeholder. It returns the found cell, or null.
        /// </summary>
        internal override MiniatureVisualizationCell PopulateTableCellCore(TableCell tableCell, MiniatureVisualizationCellProducer cellProducer, int subColumnIndex)
        {
            var producer = (CellProducer)cellProducer;

            MiniatureVisualizationCellMap<BulletGraphMiniatureVisualization, BulletGraphCell> cellMap;
            BulletGraphCell cell = null;
            // jobFinished stays false when there is no current cell map, and that leads to the
            // placeholder branch below.
            bool jobFinished = false;

            // If there is a current cell map,
            //   check if has a cell for specfied <see cref="TableCell"/>.
            // else,
            //   check if job is finished to determine whether the producer should be assigned.
            if (producer.TryGetCurrentCellMap(out cellMap) && cellMap.IsJobFinished(out jobFinished))
                cellMap.TryGetCell(tableCell.HierarchyNodeIndex, out cell);

            if (cell != null)
            {
                // Assign producer to cell because producer has a cell for specified <see cref="TableCell"/>.
                tableCell.SetMiniatureVisualizationCellProducer(cellProducer);
            }
            else if (jobFinished)
            {
                // Clear cell because producer doesn't have a cell for specified <see cref="TableCell"/>.
                tableCell.SetText(string.Empty);
            }
            else
            {
                // When there is neither a cell nor a finished job, a centered ellipsis marks the
                // row as still loading.
                tableCell.SetText("...");
                tableCell.SetHorizontalAlignment(SfStringAlignment.Center);
            }

            return cell;
        }

        /// <summary>
        /// Sorting is supported; CellProducer.GetComparisonCore supplies the ordering.
        /// </summary>
        internal override bool SupportsSortingCore()
        {
            return true;
        }

        /// <summary>
        /// Builds one cell per row of the plot data view, keyed by the row's hierarchy leaf index.
        /// An empty dictionary is returned when the view is missing, the model has errors, the view
        /// reports evaluation errors, or no numeric value cursor can be created.
        /// </summary>
        private Dictionary<HierarchyNodeIndex, BulletGraphCell> ComputeCells(MiniatureVisualizationRenderingContext context)
        {
            var miniatures = new Dictionary<HierarchyNodeIndex, BulletGraphCell>();

            var dataView = PlotDataModel.View;
            if (dataView == null || PlotDataModel.HasErrors)
                return miniatures;

            List<ViewHandleError> errors = new List<ViewHandleError>();
            dataView.GetViewEvaluationErrors(errors);
            if (errors.Any())
                return miniatures;

            // The render counter is incremented only after all the early exits above have passed.
            CorePerformanceCounters.Visualization.IncreaseBulletGraphRenderCount();

            var layoutElement = Context.GetService<IMiniatureVisualizationLayoutElement>();
            // Sub-column 0 spans the whole layout width, because there is only one sub-column.
            int subColumnWidth = GetSubColumnWidth(layoutElement.Width, 0);
            var imageSize = context.GetImageSize(subColumnWidth);

            var formatter = Formatting.GetFormatter(ValueAxis.Scale, ValueAxis.Column);
            // The row axis mapper must be a CategoricalRowMapper; the direct cast throws
            // InvalidCastException if it is not.
            var categoricalMapper = (CategoricalRowMapper)RowAxis.RowMapper;

            // Create objects needed in this scope

            var builder = new DataRowCursorBuilder(dataView);
            // All cursors are created from one builder before Build is called, so they advance
            // together with the single cursor in the loop below.
            var markingCursor = builder.Create<bool>(dataView.GetColumn(PlotDataModel.MarkingColumnName));
            var leafIndexCursor = new HierarchyNodeIndex.Cursor(builder, dataView, RowAxis.Name, RowAxis.PlotExpression.AxisExpressions.Count, 0);
            var categoryCursor = categoricalMapper.CreateCategoryIndicesCursor(builder);
            var continuousMapper = (ContinuousRowMapper)ValueAxis.RowMapper;

            ExpressionCursorBuilder<double> valueColumn;
            // If there is no value mapper or no numeric cursor, no value can be drawn, so no cells
            // are produced.
            if (continuousMapper == null || !continuousMapper.TryCreateTransformedNumericCursor(out valueColumn))
                return miniatures;

            var valueCursor = builder.Create<double>(valueColumn);

            var comparativeValueContinuousMapper = ComparativeValueExpressionColumn.RowMapper;

            ExpressionCursorBuilder<double> comparativeValueColumn;
            ExpressionCursor<double> comparativeValueCursor;
            // The comparative value is optional. Without a mapper or a cursor, every row gets NaN
            // for it.
            if (comparativeValueContinuousMapper == null || !comparativeValueContinuousMapper.TryCreateTransformedNumericCursor(out comparativeValueColumn))
                comparativeValueCursor = null;
            else
                comparativeValueCursor = builder.Create<double>(comparativeValueColumn);

            var colorRanges = ColorRanges.GetCursors(builder);
            var detailsCursor = new DetailsCursor(this, builder);

            var valueRange = continuousMapper.NumericRange;
            // Without a comparative mapper the value range is passed for both arguments, so
            // ComputeRange effectively sees only the value range.
            var comparativeValueRange = comparativeValueContinuousMapper == null ? valueRange : comparativeValueContinuousMapper.NumericRange;
            var actualRange = ComputeRange(valueRange, comparativeValueRange, ValueAxis.IncludeZeroInAutoZoom);

            // Example: with the scale shown and an image 100 pixels wide, values map into 10..90.
            // Without the scale, they map into 0..100.
            var paddedRange = ShowScale ? new RangeF(HorizontalScaleMargin + HorizontalExtendedScaleMargin, imageSize.Width - (HorizontalScaleMargin + HorizontalExtendedScaleMargin))
                                        : new RangeF(0, imageSize.Width);

            var deviceMapper = new DeviceMapper(actualRange, paddedRange);

            using (var cursor = builder.Build())
            {
                while (cursor.MoveNext())
                {
                    bool mark = markingCursor.CurrentValue;
                    HierarchyNodeIndex leafIndex = leafIndexCursor.CurrentLeaf;
                    // Invalid cells become NaN, which later produces empty value text.
                    double value = valueCursor.IsCurrentValueValid ? valueCursor.CurrentValue : double.NaN;
                    double comparativeValue = comparativeValueCursor == null ? double.NaN : comparativeValueCursor.IsCurrentValueValid ? comparativeValueCursor.CurrentValue : double.NaN;
                    // Both texts use the value axis formatter. With no comparative mapper, the
                    // comparative text is empty.
                    string comparativeValueText = comparativeValueContinuousMapper == null ? string.Empty : comparativeValueContinuousMapper.GetFormattedValue(comparativeValue, formatter, null);

                    // With a feature map and individual scaling, each row gets the active range of
                    // its category. Its comparative value alone forms the comparative range, or
                    // the value range is reused when that value is NaN. Zero is always included in
                    // this case, and a new DeviceMapper is built for the row.
                    if (ValueAxis.FeatureMap != null && ValueAxis.IndividualScaling)
                    {
                        valueRange = ValueAxis.Continuous.GetActiveRange(categoryCursor.CurrentValue);
                        comparativeValueRange = double.IsNaN(comparativeValue) ? valueRange : new Range(comparativeValue, comparativeValue);
                        actualRange = ComputeRange(valueRange, comparativeValueRange, true);
                        deviceMapper = new DeviceMapper(actualRange, paddedRange);
                    }

                    string valueText = double.IsNaN(value) ? string.Empty : continuousMapper.GetFormattedValue(value, formatter, null);

                    var colorRangeValues = new List<float>();
                    foreach (var r in colorRanges)
                    {
                        float item;
                        // A null entry in the color-range cursor list maps to one end of the
                        // device range: Low when the axis is reversed, High otherwise.
                        if (r == null)
                        {
                            item = valueAxis.Reversed
                                    ? deviceMapper.DeviceRange.Low
                                    : deviceMapper.DeviceRange.High;
                        }
                        else
                        {
                            double colorRangeValue = r.IsCurrentValueValid ? r.CurrentValue : double.NaN;
                            // A missing color-range value stays float.NaN. Any other value is
                            // mapped through MapToRawDevice to a pixel position.
                            item = double.IsNaN(colorRangeValue)
                                    ? float.NaN
                                    : deviceMapper.MapToRawDevice(colorRangeValue);
                        }

                        colorRangeValues.Add(item);
                    }

                    // The tooltip is taken from the details cursor at the current row.
                    string currentTooltip = detailsCursor.GetCurrentTooltip();

                    var cell = new BulletGraphCell(imageSize,
                                          deviceMapper,
                                          value,
                                          valueText,
                                          comparativeValue,
                                          comparativeValueText,
                                          colorRangeValues,
                                          currentTooltip,
                                          mark);

                    // Dictionary.Add throws on a duplicate key, so every row of the view needs a
                    // distinct leaf index.
                    miniatures.Add(leafIndex, cell);
                }
            }

            return miniatures;
        }

        /// <summary>
        /// Compute the full miniature range from the given value range, comparative value range and potentiall including zero.
        /// </summary>
        /// <param name="valueRange">The value range.</param>
        /// <param name="comparativeValueRange">The comparative value range.</param>
        /// <param name="includeOrigo">Should zero be included in the range.</param>
        /// <returns></returns>
        private Range ComputeRange(Range valueRange, Range comparativeValueRange, bool includeOrigo)
        {
            // An explicitly set Low or High axis bound keeps the value range's end. Only an unset
            // bound is widened to cover the comparative range. Example: value 10..50, comparative
            // 5..60, no fixed bounds, includeOrigo true: low becomes min(5, 0) = 0 and high
            // becomes 60, giving 0..60.
            var low = valueAxis.Range.Low == null
                            ? Math.Min(valueRange.Low, comparativeValueRange.Low)
                            : valueRange.Low;

            var high = valueAxis.Range.High == null
                            ? Math.Max(valueRange.High, comparativeValueRange.High)
                            : valueRange.High;

            // Zero is pulled in only when it lies outside the range. For example, -3..-1 becomes
            // -3..0, while 2..8 becomes 0..8.
            if (includeOrigo)
            {
                low = Math.Min(low, 0);
                high = Math.Max(high, 0);
            }

            // When the axis is reversed the ends are swapped, so the example above becomes
            // Range(60, 0) for the device mapper.
            return ValueAxis.Reversed
                        ? new Range(high, low)
                        : new Range(low, high);
        }

        #endregion

        /// <summary>
        /// Dropping a column replaces the value axis expression with an auto-aggregated one and
        /// clears the comparative expression.
        /// </summary>
        internal override void ApplyDataColumn(DataColumn dataColumn)
        {
            ValueAxis.PlotExpression = CreateAutoAggregatedExpressionFromDraggedColumn(dataColumn, ValueAxis);
            ComparativeValueExpression = string.Empty;
        }

        /// <summary>
        /// A missing data type defers to the base class. Non-numeric types get First or Count
        /// depending on preferFirstToCount, and every numeric type gets Sum.
        /// </summary>
        internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
        {
            if (dataType == null) return base.GetDefaultAggregationMethodCore(null, preferFirstToCount, axis);
            if (!dataType.IsNumeric) return preferFirstToCount ? "First" : "Count";
            return "Sum";
        }

        /// <summary>
        /// Computes cells through the owning model's ComputeCells and supplies sort comparisons
        /// over the resulting cell map.
        /// </summary>
        private class CellProducer : MiniatureVisualizationCellProducer<BulletGraphMiniatureVisualization, BulletGraphCell>
        {
            public CellProducer(BulletGraphMiniatureVisualization sparklineMiniatureVisualization, Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
                : base(sparklineMiniatureVisualization, modelChangedCallback, jobCompletedCallback, isStatic)
            {
            }

            protected override Dictionary<HierarchyNodeIndex, BulletGraphCell> ComputeCellsCore(BulletGraphMiniatureVisualization model, MiniatureVisualizationRenderingContext context)
            {
                return model.ComputeCells(context);
            }

            protected override Comparison<HierarchyNodeIndex> GetComparisonCore(MiniatureVisualizationCellMap<BulletGraphMiniatureVisualization, BulletGraphCell> cellMap, TablePlotColumnSortMode sortMode)
            {
                // Rows with a cell sort before rows without one, and two rows without cells
                // compare equal. For example, A with a cell and B without gives -1. Only when both
                // rows have cells is the sort mode used.
                return (leafIndexA, leafIndexB) =>
                {
                    BulletGraphCell a, b;
                    if (cellMap.TryGetCell(leafIndexA, out a))
                    {
                        if (cellMap.TryGetCell(leafIndexB, out b))
                            return a.CompareTo(b, sortMode);
                        else
                            return -1;
                    }
                    else
                    {
                        return cellMap.TryGetCell(leafIndexB, out b) ? +1 : 0;
                    }
                };
            }
        }

        #region Private fields
        #region Properties
        /// <summary>
        /// Each read-only child is bound once, in either constructor, through the out parameter of
        /// CreateReadOnlyProperty or DeserializeReadOnlyProperty.
        /// </summary>
        private readonly BulletGraphMiniatureVisualizationDetails details;
        private readonly BulletGraphScaleAxis valueAxis;
        private readonly BulletGraphExpressionColumn comparativeValueExpressionColumn;
        private readonly BulletGraphColorRangeCollection colorRanges;
        /// <summary>
        /// Backs ShowColorRanges; it is read and written through its Value.
        /// </summary>
        private readonly UndoableProperty<bool> showColorRanges;
        #endregion Properties
        #endregion
    }
}
