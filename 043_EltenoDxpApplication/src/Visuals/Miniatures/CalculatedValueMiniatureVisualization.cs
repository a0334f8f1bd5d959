using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// A miniature visualization that calculates a value for each cell in a crosstable.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [ApiVersion("4.0.0")]
    public sealed class CalculatedValueMiniatureVisualization : MiniatureVisualization, IColorRuleVisualization
    {
        private const string UndefinedValueText = "-";

        #region Nested types

        /// <summary>
        /// The property name list for this type.
        /// </summary>
        [ApiVersion("4.0.0")]
        public new abstract class PropertyNames : MiniatureVisualization.PropertyNames
        {
            #region Construction

            protected PropertyNames() { }

            #endregion
        }

        #endregion

        #region Construction, serialization

        /// <summary>
        /// Constructs a new <see cref="CalculatedValueMiniatureVisualization"/>.
        /// </summary>
        private CalculatedValueMiniatureVisualization()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.ValueAxis, new CalculatedValueAxis("Value"), out this.valueAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new CalculatedValueMiniatureVisualizationDetails(), out this.details);
            // The details must be registered before the axis detail item is added, and the item's
            // name lets the Value property of the details find it.
            AddDetails(Details);
            Details.Items.AddNamedItem(new AxisDetailItem(ValueAxis));
        }

        /// <summary>
        /// Deserializes an instance
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private CalculatedValueMiniatureVisualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueAxis, out this.valueAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out this.details);
        }

        #endregion

        #region Public interface

        /// <summary>
        /// The details of this miniature visualization.
        /// </summary>
        /// <value>
        /// The <see cref="CalculatedValueMiniatureVisualizationDetails"/> for this miniature visualization.
        /// </value>
        public CalculatedValueMiniatureVisualizationDetails Details
        {
            [ApiVersion("4.0.0")]
            get { return this.details; }
        }

        /// <summary>
        /// The axis that defines how to calculate the value of each cell.
        /// </summary>
        /// <value>The value axis.</value>
        public CalculatedValueAxis ValueAxis
        {
            [ApiVersion("4.0.0")]
            get { return this.valueAxis; }
        }

        #endregion

        #region IColorRuleVisualization Members

        /// <summary>
        /// This cell type supports none of the optional color-rule features and returns no
        /// colorings, so color rules only apply through its value axis rules.
        /// </summary>
        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsSetColorOnText
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsMultipleColorScales
        {
            get { return false; }
        }

        IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
        {
            yield break;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the type of this miniature visualization.
        /// </summary>
        internal override MiniatureVisualizationType MiniatureVisualizationType
        {
            get { return MiniatureVisualizationType.CalculatedValue; }
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Initializes a newly added miniature visualization based on examination of the data.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();

            DataTable table = Data.DataTableReference;
            if (table != null)
            {
                DataColumn firstNumericColumn = null;
                // Only the first numeric column is used; if there is none, null is passed and the
                // axis is auto-configured without a column.
                foreach (DataColumn column in table.Columns)
                {
                    if (column.Properties.DataType.IsNumeric)
                    {
                        firstNumericColumn = column;
                        break;
                    }
                }
                AutoConfigureAggregatingAxis(ValueAxis, firstNumericColumn, table, new HashSet<DataColumn>());
            }

            // Default formatting runs even without a data table so the value axis always has
            // formatting.
            var formattingHosts = new IFormattingHost[] { ValueAxis };
            SetDefaultFormatting(formattingHosts);
        }

        /// <summary>
        /// Get the axes for this visualization.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            IList<IDataAxis> axes = base.GetAxes();
            axes.Add(ValueAxis.DataConfiguration);
            return axes;
        }

        /// <summary>
        /// Configure which axes to use in the plot data models.
        /// </summary>
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            // A new GUID per call gives each configuration a distinct view name, so views from
            // separate calls never share a name.
            conf.ViewName = "CalculatedValue" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Populates the <paramref name="triggers"/> list with custom triggers.
        /// </summary>
        internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
        {
            base.ConfigureRuleDefinitionTriggers(triggers);
            ValueAxis.ConfigureRuleDefinitionTriggers(triggers);
        }

        /// <summary>
        /// Configure the rule definition tables.
        /// </summary>
        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
        {
            base.ConfigureRuleDefinitions(configurationBuilder);
            ValueAxis.ConfigureRuleDefinitions(configurationBuilder);
        }

        internal override MiniatureVisualizationCellProducer CreateCellProducer(Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
        {
            return new CellProducer(this, modelChangedCallback, jobCompletedCallback, isStatic);
        }

        internal override SfStringAlignment GetAlignment()
        {
            DataType dataType = ValueAxis.DataType;
            // Undefined types are centered, numbers and time spans are right-aligned, and text and
            // other types are left-aligned.
            if (dataType == null || dataType == DataType.Undefined)
                return SfStringAlignment.Center;
            else if (!dataType.IsNumeric && dataType != DataType.TimeSpan)
                return SfStringAlignment.Near;
            else
                return SfStringAlignment.Far;
        }

        /// <summary>
        /// Gets a specified cell value.
        /// </summary>
        /// <param name="cellProducer">The cell producer</param>
        /// <param name="leafIndex">The leaf index of the cell to get.</param>
        /// <param name="subColumnIndex">The sub column index of the cell to get.</param>
        internal override object GetCellValue(MiniatureVisualizationCellProducer cellProducer, HierarchyNodeIndex leafIndex, int subColumnIndex)
        {
            CellProducer realCellProducer = cellProducer as CellProducer;
            if (realCellProducer == null)
                return null;

            MiniatureVisualizationCellMap<CalculatedValueMiniatureVisualization, CalculatedValueCell> realCellMap;
            if (!realCellProducer.TryGetCurrentCellMap(out realCellMap))
                return null;

            CalculatedValueCell calculatedValueCell;
            if (!realCellMap.TryGetCell(leafIndex, out calculatedValueCell))
                return null;

            return calculatedValueCell.Value;
        }

        /// <summary>
        /// Gets the visualization's details for the details panel.
        /// </summary>
        /// <returns>Details</returns>
        internal override MiniatureVisualizationDetails GetDetails()
        {
            return Details;
        }

        /// <summary>
        /// Returns a description of the Y axis dimension of this visualization.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Y",
            Justification = "Y is a valid dimension name.")]
        internal override DimensionDescription GetDimension()
        {
            return new DimensionDescription("Y", ValueAxis);
        }

        /// <summary>
        /// Returns a description of the X and Y axis dimensions of this visualization.
        /// </summary>
        internal override DimensionDescriptionCollection GetDimensions()
        {
            DimensionDescriptionCollection dimensions = new DimensionDescriptionCollection(Title);
            dimensions.AddDimension(GetDimension());
            return dimensions;
        }

        /// <summary>
        /// Clears all data references from the model, usually due to their data table being removed.
        /// </summary>
        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();
            ValueAxis.ClearDataReferences();
            // Rules are cleared with the data references because their conditions refer to the
            // removed data.
            ValueAxis.Rules.Clear();
        }

        /// <summary>
        /// Initializes this visualization from a tableplot, or other visualization of a compatible type.
        /// For example, Initializing this visualization with a XYVisualization will use the expression
        /// on the Y axis.
        /// </summary>
        /// <param name="sourceVisualization"></param>
        /// <returns>True, if the initialization was allowable, otherwise false.</returns>
        internal override bool InitFrom(Visualization sourceVisualization)
        {
            base.InitFrom(sourceVisualization);

            DimensionDescriptionCollection dims = sourceVisualization.GetDimensions();
            // A source with no dimensions cannot supply an expression, so initialization is
            // refused.
            if (dims.Count == 0)
                return false;

            var y = dims.GetContinuousDimension("Y", new List<DimensionDescription>());
            // Only a continuous Y dimension is copied; without one the value axis keeps its
            // defaults but the result is still true.
            if (y != null)
                InitAxisFromDimension(ValueAxis, y, true, new List<DimensionDescription>());
            return true;
        }

        internal override string GetExpression()
        {
            return ValueAxis.Expression;
        }

        internal override int GetSubColumnCountCore()
        {
            return 1;
        }

        internal override int GetSubColumnWidth(int gridColumnWidth, int subColumnIndex)
        {
            return gridColumnWidth;
        }

        /// <summary>
        /// Creates the cells for the miniature visualization summary.
        /// </summary>
        /// <param name="renderContext">The render context.</param>
        /// <param name="box">The box in which the cells are supposed to be rendered.</param>
        internal override IEnumerable<CellValuePair> CreateSimpleCells(MiniatureVisualizationRenderingContext renderContext, Box box)
        {
            // With no computed values the summary shows the undefined marker with no marking value
            // instead of an empty cell.
            PendingCell headerCell = new PendingCell();

            var values = ComputeCells();
            if (values.Count == 0)
            {
                headerCell.Text = UndefinedValueText;
                yield return new CellValuePair(headerCell, null);
                yield break;
            }
            // Only the first computed cell is shown in the summary, so the summary is meaningful
            // when the view yields a single row.
            CalculatedValueCell cell = values.First().Value;

            // The cell value is passed for marking only when single-click actions are enabled;
            // otherwise null is passed.
            bool supportsMarking = Actions.SingleClickAction.Enabled;
            headerCell.ActionEnabled = supportsMarking;
            var markingValue = supportsMarking ? cell.Value : null;
            headerCell.HorizontalAlignment = GetAlignment();
            headerCell.Text = cell.FormattedValue;
            headerCell.Tooltip = cell.ToolTipValue;
            headerCell.FontStyle = cell.FontStyle;
            headerCell.Color = ColorInfo.FromColor(cell.TextColor);
            yield return new CellValuePair(headerCell, markingValue);
        }

        /// <summary>
        /// Method that populates a <see cref="TableCell"/> with a properly-rendered value for the given
        /// <see cref="TableCell.HierarchyNodeIndex"/>.
        /// </summary>
        /// <param name="tableCell">The <see cref="TableCell"/> to populate.</param>
        /// <param name="cellProducer">The <see cref="MiniatureVisualizationCellProducer"/> that may be used for
        /// values.</param>
        /// <param name="subColumnIndex">The sub-column of this <see cref="TableCell"/> relative to the
        /// <see cref="MiniatureVisualizationColumn"/>.</param>
        /// <returns>The <see cref="MiniatureVisualizationCell"/> used to populate the <see cref="TableCell"/>, or
        /// <see langword="null"/> if the cell is still being computed.</returns>
        internal override MiniatureVisualizationCell PopulateTableCellCore(TableCell tableCell, MiniatureVisualizationCellProducer cellProducer, int subColumnIndex)
        {
            CellProducer realCellProducer = (CellProducer)cellProducer;

            MiniatureVisualizationCellMap<CalculatedValueMiniatureVisualization, CalculatedValueCell> cellMap;
            CalculatedValueCell cell = null;
            bool hasEvaluated = false;
            bool hasTimedOut = false;

            // A cell counts as evaluated only once the job is finished; until then the cell shows
            // "..." and null is returned so the caller knows it is still being computed.
            if (realCellProducer.TryGetCurrentCellMap(out cellMap))
            {
                // Attempt to get the cell value.
                hasEvaluated = cellMap.IsJobFinished(out hasTimedOut);
                if (hasEvaluated)
                    cellMap.TryGetCell(tableCell.HierarchyNodeIndex, out cell);
            }

            if (hasEvaluated)
            {
                if (cell != null)
                {
                    tableCell.SetDataValue(cell.DataValue, cell.DataType, cell.Formatter);
                    tableCell.SetText(cell.FormattedValue);
                    tableCell.SetTextColor(cell.TextColor, cell.TextColorSecondary);
                    tableCell.IsMarked = cell.IsMarked;
                    // Italic and bold are only switched on here, never reset, so styling from an
                    // earlier state stays unless the table cell is cleared elsewhere.
                    if ((cell.FontStyle & SfFontStyle.Italic) != 0)
                        tableCell.FontItalic = true;
                    if ((cell.FontStyle & SfFontStyle.Bold) != 0)
                        tableCell.FontBold = true;
                }
                else if (hasTimedOut)
                {
                    tableCell.SetText(UndefinedValueText);
                }
            }
            else
            {
                tableCell.SetText("...");
            }

            return cell;
        }

        internal override bool SupportsSortingCore()
        {
            return true;
        }

        internal override void ApplyDataColumn(DataColumn dataColumn)
        {
            this.ValueAxis.PlotExpression = CreateAutoAggregatedExpressionFromDraggedColumn(dataColumn, this.ValueAxis);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueAxis, this.valueAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, this.details);
        }

        protected override object GetService(Type serviceType)
        {
            // The visualization is its own color-rule service; all other service types go to the
            // base class.
            if (serviceType == typeof(IColorRuleVisualization))
                return this;
            else
                return base.GetService(serviceType);
        }

        #endregion

        #region Worker class

        private class CellProducer : MiniatureVisualizationCellProducer<CalculatedValueMiniatureVisualization, CalculatedValueCell>
        {
            public CellProducer(CalculatedValueMiniatureVisualization model, Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
                : base(model, modelChangedCallback, jobCompletedCallback, isStatic)
            {
            }

            /// <summary>
            /// Cells are computed by the model itself, so the producer and CreateSimpleCells share
            /// one calculation path.
            /// </summary>
            protected override Dictionary<HierarchyNodeIndex, CalculatedValueCell> ComputeCellsCore(CalculatedValueMiniatureVisualization model, MiniatureVisualizationRenderingContext context)
            {
                return model.ComputeCells();
            }

            /// <summary>
            /// Missing cells and NaN values are placed last in both sort directions; only the
            /// comparison of two real numbers is negated for descending order.
            /// </summary>
            protected override Comparison<HierarchyNodeIndex> GetComparisonCore(MiniatureVisualizationCellMap<CalculatedValueMiniatureVisualization, CalculatedValueCell> cellMap, TablePlotColumnSortMode sortMode)
            {
                return (leafIndexA, leafIndexB) =>
                {
                    CalculatedValueCell cellA;
                    if (!cellMap.TryGetCell(leafIndexA, out cellA))
                    {
                        // If A does not have the cell, but B does, sort B first.
                        // If neither A nor B has the cell, return 0 to leave their order unchanged and avoid sorting them against each other.
                        return cellMap.TryGetCell(leafIndexB, out _) ? 1 : 0;
                    }

                    if (!cellMap.TryGetCell(leafIndexB, out CalculatedValueCell cellB))
                    {
                        // If A has the cell, but B does not, sort A first.
                        return -1;
                    }

                    // Undefined or otherwise uncomparable values are first/last regardless of direction for consistency.
                    if (double.IsNaN(cellA.NumericValue))
                        return !double.IsNaN(cellB.NumericValue) ? 1 : 0;
                    else if (double.IsNaN(cellB.NumericValue))
                        return -1;

                    int compareResult = cellA.NumericValue.CompareTo(cellB.NumericValue);
                    if (sortMode != TablePlotColumnSortMode.Descending)
                        return compareResult;
                    else
                        return -(compareResult);
                };
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Creates a dictionary of the cells, mapped from each leaf node of the wrap expression in the x-axis.
        /// </summary>
        internal Dictionary<HierarchyNodeIndex, CalculatedValueCell> ComputeCells()
        {
            // An empty dictionary is returned for every early exit, so callers treat a missing
            // view, view errors or an invalid expression as no data rather than as a failure.
            var cells = new Dictionary<HierarchyNodeIndex, CalculatedValueCell>();

            var view = PlotDataModel.View;
            if (view == null || PlotDataModel.HasErrors)
                return cells;

            var errors = new List<ViewHandleError>();
            view.GetViewEvaluationErrors(errors);
            if (errors.Any())
                return cells;

            CorePerformanceCounters.Visualization.IncreaseCalculatedValueRenderCount();

            // Create cursors.
            bool hasRules = ValueAxis.Rules.Count > 0;
            var dataAxis = ValueAxis.GetContinuousAxis();
            var rowMapper = dataAxis.RowMapper;
            var formatter = Formatting.GetFormatter(ValueAxis, ValueAxis.Column);
            var cb = new DataRowCursorBuilder(view);
            // The cursor builder is only created from a valid transformed expression; without one
            // nothing can be shown.
            if (!rowMapper.TryCreateTransformedNumericCursor(out var valueExpressionBuilder))
            {
                // An invalid expression will not give any data to display.
                return cells;
            }

            var valueCursor = cb.Create(valueExpressionBuilder);
            var markedCursor = cb.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
            var leafIndexCursor = new HierarchyNodeIndex.Cursor(cb, view, RowAxis.Name, RowAxis.PlotExpression.AxisExpressions.Count, 0);
            var ruleIndexCursor = hasRules ? cb.Create<int>(view.GetColumn(PlotDataModelNames.GetRuleIndexColumnName("Value"))) : null;

            // The raw column value is read alongside the transformed number so a cell keeps both
            // the sortable double and the original object for marking and data values.
            var actualColumn = valueAxis.Column;

            var actualValueCursor = cb.Create(actualColumn);
            var tooltipCursor = new DetailsCursor(this, cb);

            var dataType = actualColumn.Properties.DataType;

            var rules = new List<CalculatedValueRule>(ValueAxis.Rules);
            var contentFormatter = rowMapper.GetFormatter(formatter, ((IFormattingHost)ValueAxis).DefaultFormatting);

            using (var rows = cb.Build())
            {
                while (rows.MoveNext())
                {
                    var leafIndex = leafIndexCursor.CurrentLeaf;
                    // Invalid or missing values become NaN so the sort comparison can group them
                    // apart from real numbers.
                    double numericValue = valueCursor.IsCurrentValueValid ? valueCursor.CurrentValue : double.NaN;
                    object actualValue = actualValueCursor.CurrentValueAsObject;
                    var formattedValue = rowMapper.GetFormattedValue(numericValue, formatter, ((IFormattingHost)ValueAxis).DefaultFormatting);
                    var ruleIndex = hasRules ? ruleIndexCursor.CurrentValue : 0;
                    bool isMarked = markedCursor.CurrentValue;

                    var toolTip = tooltipCursor.GetCurrentTooltip();

                    Color color;
                    Color colorSecondary;
                    SfFontStyle fontStyle = SfFontStyle.Regular;
                    // Rule indexes are 1-based with 0 meaning no rule matched; for example index 2
                    // selects rules[1].
                    if (ruleIndex > 0)
                    {
                        var rule = rules[ruleIndex - 1];
                        color = rule.Color;
                        // A rule has one color, so it is also used as the secondary color.
                        colorSecondary = color;
                        fontStyle = rule.FontStyleInternal;
                    }
                    else
                    {
                        var innerBox = Box.CreatePath(ContainmentModel.VisualContent, this);
                        color = innerBox.Color.ToColor();
                        colorSecondary = innerBox.SecondaryColor.ToColor();
                    }

                    // Dictionary.Add throws on a duplicate key, so the view must yield at most one
                    // row per leaf index.
                    cells.Add(leafIndex, new CalculatedValueCell(formattedValue, color, colorSecondary, numericValue, actualValue, fontStyle, toolTip, isMarked, dataType, contentFormatter));
                }
            }

            return cells;
        }

        #endregion

        #region Member variables
        #pragma warning disable 649
        // "Field is declared as readonly and is always null because it is initialized in the deserialization constructor."
        private readonly CalculatedValueMiniatureVisualizationDetails details;
        private readonly CalculatedValueAxis valueAxis;
        #pragma warning restore

        #endregion

        #region Private property names

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Details = CreatePropertyName("Details");
            public static readonly PropertyName ValueAxis = CreatePropertyName("ValueAxis");
        }

        #endregion
    }
}
