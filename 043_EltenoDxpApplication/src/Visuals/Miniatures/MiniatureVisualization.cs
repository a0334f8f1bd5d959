/*
 * Base class for small plots embedded in a host, such as a graphical table cell or a text area.
 * Its plot data either uses the host's data configuration, including filtering, or uses its own
 * data configuration. It keeps its row expression, data table and marking in step with the host:
 * it copies them when configured and again whenever the host's triggers fire. It keeps a runtime
 * set of marked leaf nodes and maps leaf indexes back to data rows for selections. Drawing each
 * table cell is left to subclasses through the abstract cell members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Abstract base class for miniature visualizations.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [ApiVersion("4.0.0")]
    public abstract class MiniatureVisualization : Visualization
    {
        private readonly PlotActions actions;
        private readonly CategoricalAxis rowAxis;
        /// <summary>
        /// Persisted, undoable setting that both constructors set up: created with default true, or
        /// read back when deserializing. It chooses which branch ConfigurePlotData takes.
        /// </summary>
        private readonly UndoableProperty<bool> inheritFiltering;
        /// <summary>
        /// Runtime value that is never serialized. It is recomputed by MarkedLeafsCompute whenever
        /// MarkedLeafsTrigger fires, and it is null when there is no row mapper or view.
        /// </summary>
        private readonly RuntimeProperty<ImmutableIndexSet> markedLeafs;

        internal MiniatureVisualization()
        {
            // The row axis and actions are read-only child properties, so they are created once
            // here and never replaced.
            CreateReadOnlyProperty(PrivatePropertyNames.RowAxis, new CategoricalAxis("Rows"), out this.rowAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Actions, new PlotActions(), out this.actions);

            CreateProperty(PropertyNames.InheritFiltering, out this.inheritFiltering, true);

            // Runtime properties are not part of the serialized state, so both constructors must
            // create them.
            InitRuntimeProperties(out this.markedLeafs);
        }

        [Protected]
        internal MiniatureVisualization(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Names and order must match GetObjectData, which writes the same three properties.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, out this.rowAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, out this.actions);

            DeserializeProperty(info, context, PropertyNames.InheritFiltering, out this.inheritFiltering);

            InitRuntimeProperties(out this.markedLeafs);


        }

        /// <summary>
        /// Gets a value indicating whether or not the visualization supports sorting.
        /// </summary>
        public bool SupportsSorting
        {
            [ApiVersion("4.0.0")]
            get => SupportsSortingCore();
        }

        /// <summary>
        /// Gets or sets whether or not the miniature should perform filtering relative to its host visualization.
        /// </summary>
        public bool InheritFiltering
        {
            [ApiVersion("4.0.0")]
            get => inheritFiltering.Value;
            [ApiVersion("4.0.0")]
            set => inheritFiltering.Value = value;
        }

        /// <summary>
        /// Gets the actions for the given visualization.
        /// </summary>
        internal PlotActions Actions => actions;

        internal CategoricalAxis RowAxis => rowAxis;

        internal int SubColumnCount => GetSubColumnCountCore();

        internal Trigger ValuesTrigger => Trigger.CreatePropertyTrigger(this, PropertyNames.Values);

        /// <summary>
        /// Fires when the relayed values change, when appearance changes, or when the layout
        /// element hosting the miniature changes size.
        /// </summary>
        internal Trigger RealRenderTrigger
        {
            get
            {
                var layoutElement = Context.GetService<IMiniatureVisualizationLayoutElement>();
                var sizeTrigger = layoutElement.SizeTrigger;
                return Trigger.CreateCompositeTrigger(ValuesTrigger, GetRenderTrigger(), sizeTrigger);
            }
        }

        /// <summary>
        /// True when any ancestor in the context is the text area's miniature control, whatever the
        /// host service reports.
        /// </summary>
        internal bool IsInTextArea => Context.GetAncestor<HtmlTextAreaControls.MiniatureVisualizationControl>() != null;

        /// <summary>
        /// Inside a text area no marking color effect is applied, so marked items are not
        /// highlighted there.
        /// </summary>
        internal override ColorEffect MarkedColorEffect
        {
            get
            {
                if (IsInTextArea)
                {
                    return ColorEffect.None;
                }
                return base.MarkedColorEffect;
            }
        }

        /// <summary>
        /// Mirrors MarkedColorEffect: inside a text area unmarked items are not dimmed either.
        /// </summary>
        internal override ColorEffect GetUnmarkedColorEffect(Box box)
        {
            if (IsInTextArea)
            {
                return ColorEffect.None;
            }
            return base.GetUnmarkedColorEffect(box);
        }

        internal void AddDetails(MiniatureVisualizationDetails details)
        {
            details.Items.AddNamedItem(new ActionDetailItem("Action", Actions.SingleClickAction));
        }

        internal abstract MiniatureVisualizationType MiniatureVisualizationType { get; }

        /// <summary>
        /// After base auto-configuration, the title becomes the type's display name. Row, data
        /// table and marking settings are then pulled from the host, so host values replace
        /// whatever defaults the base set.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();
            
            Title = TypeId.DisplayName;

            SyncFromHost();
        }

        [Protected]
        internal virtual void AutoConfigureForTextArea()
        {
            AutoConfigure();
        }

        /// <summary>
        /// Adds the row axis so the plot data is grouped by the same categories as the host rows.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            var axes = base.GetAxes();
            axes.Add(this.rowAxis.DataConfiguration);
            return axes;
        }

        /// <summary>
        /// With no host service, this falls back to the base configuration. Otherwise it adds every
        /// axis and expression column, then takes filtering and data either from the host or from
        /// its own Data. In the second case, two conditions stop configuration early: an error is
        /// set and aggregation and syncing are skipped.
        /// </summary>
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            IMiniatureVisualizationHost host = Context.GetService<IMiniatureVisualizationHost>();
            if (host == null)
            {
                // Design-time
                base.ConfigurePlotData(conf);
                return;
            }

            conf.SupportsStreaming = FeatureToggles.AllowStreamingEverywhere;

            foreach (IDataAxis axis in GetAxes())
            {
                conf.AddAxis(axis);
            }

            foreach (IExpressionColumn exprCol in GetExpressionColumns())
            {
                conf.AddExpressionColumn(exprCol);
            }

            if (this.InheritFiltering)
            {
                // Inheriting means the host's data configuration, including its filtering, drives
                // this plot's data.
                host.VisualizationData.ConfigurePlotData(conf);
            }
            else
            {
                // With its own data, the miniature cannot follow a host row axis that is evaluated
                // after filtering, so an error is reported instead.
                if (host.HasRowAxisEvaluatedAfterFiltering)
                {
                    conf.Error = Resources.MiniatureVisualizationSeparateDataLimitingOnlyForRowsEvaluatedOnAllData;
                    return;
                }
                // The other host data will not be synchronized with the PlotDataModel we are about to configure.
                // Until then, we do not allow setting subsets when config data in this way.
                if (!host.VisualizationData.Subsets.IsDefaultConfiguration)
                {
                    conf.Error = Resources.MiniatureVisualizationSubsetsRequireInheritedFiltering;
                    return;
                }
                // Reached only when the host uses the default subset configuration.
                this.Data.ConfigurePlotData(conf);
            }

            conf.AggregateOuter = IsAggregationEnabled();

            // Marks the row axis as synced with the host.
            conf.MarkAxisSyncedWithHost(RowAxis);
        }

        /// <summary>
        /// Plot data is reconfigured when any axis data configuration in this subtree changes, when
        /// InheritFiltering toggles, when the details change, or when the host's data configuration
        /// changes. The host trigger is added only when a host service exists.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);

            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));

            triggers.Add(
                Trigger.CreatePropertyTrigger(
                    this,
                    PropertyNames.InheritFiltering));

            GetDetails().ConfigurePlotDataTriggers(triggers);

            IMiniatureVisualizationHost host = Context.GetService<IMiniatureVisualizationHost>();
            host?.VisualizationData.ConfigurePlotDataTriggers(triggers);
        }

        /// <summary>
        /// Default width, in whatever unit the graphical table uses, that subclasses may override.
        /// </summary>
        internal virtual int GetDefaultGrapicalTableColumnSize() => 150;

        /// <summary>
        /// The marked leaf set depends on how rows map to categories and on the marking, so a
        /// change to either recomputes it.
        /// </summary>
        private static Trigger MarkedLeafsTrigger(DocumentNode node)
        {
            MiniatureVisualization mini = (MiniatureVisualization)node;
            Trigger rowMapperTrigger = Trigger.CreatePropertyTrigger(mini.RowAxis, Axis.PropertyNames.RowMapper);
            Trigger markingTrigger = mini.PlotDataModel.MarkingTrigger;
            return Trigger.CreateCompositeTrigger(rowMapperTrigger, markingTrigger);
        }

        /// <summary>
        /// Walks every row of the plot view. For each row whose boolean marking column is true, it
        /// adds the leaf node that row maps to at the row axis's deepest level. Example: rows 0 to
        /// 3 map to leaves 0, 0, 1, 2 and rows 1 and 3 are marked, giving the set {0, 2}. Adding
        /// the same leaf twice has no effect. It returns null when there is no row mapper or no
        /// view.
        /// </summary>
        private static ImmutableIndexSet MarkedLeafsCompute(DocumentNode node)
        {
            MiniatureVisualization mini = (MiniatureVisualization)node;
            DataView2WithHierarchies view = mini.PlotDataModel.View;
            CategoricalRowMapper rowMapper = (CategoricalRowMapper)mini.RowAxis.RowMapper;

            if (rowMapper == null || view == null)
            {
                return null;
            }

            DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
            // The leaf cursor and the marking cursor come from the same builder, so both advance
            // together with the single row cursor built below.
            HierarchyNodeIndex.Cursor leafCursor = new HierarchyNodeIndex.Cursor(builder, view, 
                mini.RowAxis.Name, rowMapper.LevelCount, 0);
            var markingCol = view.GetColumn("__Marking__");
            var markingCursor = builder.Create<bool>(markingCol);
            // Sized by the leaf node capacity, so every leaf index the row mapper can produce
            // fits.
            var indexSetBuilder = new IndexSetBuilder(rowMapper.LeafNodes.Capacity);
            using (DataRowCursor2 cursor = builder.Build())
            {
                while (cursor.MoveNext())
                {
                    if (markingCursor.CurrentValue)
                    {
                        indexSetBuilder.AddIndex(leafCursor.CurrentLeaf.Value);
                    }
                }
            }

            // The set is frozen read-only before being exposed as the runtime property value.
            return new ImmutableIndexSet(indexSetBuilder.Build().SetReadOnly());
        }

        /// <summary>
        /// Shared by both constructors. Besides MarkedLeafs, it relays the plot data model's values
        /// trigger as this node's Values property, which ValuesTrigger listens to.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<ImmutableIndexSet> markedLeafs)
        {
            CreateRuntimeProperty(PropertyNames.MarkedLeafs, out markedLeafs, MarkedLeafsTrigger, MarkedLeafsCompute);

            CreateEventRelay(PropertyNames.Values, node => ((MiniatureVisualization)node).PlotDataModel.ValuesTrigger);
        }

        /// <summary>
        /// Event handler adapter. The changed node and property are ignored, and the data table
        /// reference is always re-read from the host.
        /// </summary>
        private void SyncDataTableReference(DocumentNode changednode, PropertyName propertyname)
        {
            SyncDataTableReferenceFromHost();
        }

        /// <summary>
        /// Without a host, the current data table reference is left unchanged.
        /// </summary>
        private void SyncDataTableReferenceFromHost()
        {
            IMiniatureVisualizationHost host = Context.GetService<IMiniatureVisualizationHost>();
            if (host != null)
            {
                Data.DataTableReference = host.DataTableReference;
            }
        }

        /// <summary>
        /// Event handler adapter for host marking changes.
        /// </summary>
        private void SyncMarkingReference(DocumentNode changednode, PropertyName propertyname)
        {
            SyncMarkingReferenceFromHost();
        }

        /// <summary>
        /// Unlike the data table reference, the marking reference is cleared when there is no host,
        /// so the miniature then uses no marking.
        /// </summary>
        private void SyncMarkingReferenceFromHost()
        {
            IMiniatureVisualizationHost host = Context.GetService<IMiniatureVisualizationHost>();
            if (host != null)
            {
                Data.MarkingReference = host.MarkingReference;
            }
            else
            {
                Data.MarkingReference = null;
            }
        }

        /// <summary>
        /// Event handler adapter for host property changes.
        /// </summary>
        private void SyncProperties(DocumentNode changednode, PropertyName propertyname)
        {
            SyncPropertiesFromHost();
        }

        /// <summary>
        /// Copies the row expression, evaluation mode and separate marked color setting from the
        /// nearest graphical table ancestor, so miniature rows line up with table rows. Without
        /// such an ancestor nothing is copied.
        /// </summary>
        private void SyncPropertiesFromHost()
        {
            GraphicalTable host = Context.GetAncestor<GraphicalTable>();
            if (host != null)
            {
                this.RowAxis.Expression = host.RowAxis.Expression;
                this.RowAxis.EvaluationMode = host.RowAxis.EvaluationMode;
                this.UseSeparateColorForMarkedItems = host.UseSeparateColorForMarkedItems;
            }
        }

        /// <summary>
        /// Applies all three host synchronizations. It is used by both AutoConfigureCore and
        /// OnConfigure.
        /// </summary>
        private void SyncFromHost()
        {
            SyncPropertiesFromHost();
            SyncDataTableReferenceFromHost();
            SyncMarkingReferenceFromHost();
        }

        /// <summary>
        /// Returns null when there is no view. When the row mapper has no hierarchy, it returns
        /// every row of the view, whatever leaf indexes are passed. Otherwise the hierarchy
        /// resolves the leaves to their rows.
        /// </summary>
        private IndexSet GetRowsForNodes(IndexSet leafIndexes)
        {
            DataView2WithHierarchies view = PlotDataModel.View;
            if (view == null)
            {
                return null;
            }
            CategoryMapper rowMapper = RowAxis.Categorical.RowMapper;
            if (rowMapper.Hierarchy == null)
            {
                return new IndexSet(view.GetRowCount(), true);
            }
            return rowMapper.Hierarchy.GetRowsForNodes(leafIndexes);
        }

        [Protected]
        internal bool IsMarked(int leafIndex)
        {
            // A null marked set, meaning it could not be computed, is treated as nothing marked.
            ImmutableIndexSet markedLeafs = this.markedLeafs.Value;
            if (markedLeafs == null)
            {
                return false;
            }
            return markedLeafs.IndexSet[leafIndex];
        }

        internal bool AllIsMarked(IndexSet leafIndexes)
        {
            // Returns false when the marked set is null. Otherwise it returns the result of asking
            // the marked set whether it contains the given leaf indexes.
            ImmutableIndexSet markedLeafs = this.markedLeafs.Value;
            if (markedLeafs == null)
            {
                return false;
            }
            return markedLeafs.IndexSet.Contains(leafIndexes);
        }

        /// <summary>
        /// Gets a selection of rows based on the passed FlatLeafIndexes. The FlatLeafIndexes should be
        /// in the same leaf "coordinate system" as the host. Typically leaf indexes used for cell value lookup,
        /// highlighting or similar contexts.
        /// </summary>
        /// <param name="leafIndexes">The flat leaf indexes to get a selection for.</param>
        internal Selection GetBaseRows(IndexSet leafIndexes)
        {
            // A null row set, meaning there is no view, becomes an empty selection rather than
            // null.
            IndexSet rows = GetRowsForNodes(leafIndexes);
            return rows == null ? Selection.CreateEmpty() : CreateIndexSetSelection(PlotDataModel.View, rows, DataConfiguration);
        }

        /// <summary>
        /// Does nothing when the single click action is disabled. Otherwise it passes the clicked
        /// item's hierarchy path and value to the action through a new context.
        /// </summary>
        internal void PerformAction(object[] hierarchyPathValues, object value)
        {
            if (Actions.SingleClickAction.Enabled)
            {
                MiniatureVisualizationActionContext ctx = new MiniatureVisualizationActionContext(this, hierarchyPathValues, value);
                Actions.SingleClickAction.Execute(ctx);
            }
        }

        /// <summary>
        /// Write cell data into the table cell object. Meant to be called from the graphical table.
        /// </summary>
        internal virtual MiniatureVisualizationCell PopulateTableCell(TableCell tableCell, MiniatureVisualizationCellProducer cellProducer, int subColumnIndex)
        {
            // Action availability and alignment are set on the cell before the subclass fills it,
            // so a subclass can still override them in PopulateTableCellCore.
            tableCell.ActionEnabled = Actions.SingleClickAction.Enabled;
            tableCell.SetHorizontalAlignment(GetAlignment());
            return PopulateTableCellCore(tableCell, cellProducer, subColumnIndex);
        }

        internal abstract MiniatureVisualizationCellProducer CreateCellProducer(Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic);

        internal abstract MiniatureVisualizationDetails GetDetails();

        [Protected]
        internal virtual bool SupportsSortingCore() => false;

        [Protected]
        internal abstract int GetSubColumnCountCore();

        internal abstract int GetSubColumnWidth(int gridColumnWidth, int subColumnIndex);

        [Protected]
        internal abstract MiniatureVisualizationCell PopulateTableCellCore(TableCell tableCell, MiniatureVisualizationCellProducer cellProducer, int subColumnIndex);

        [Protected]
        internal abstract IEnumerable<CellValuePair> CreateSimpleCells(MiniatureVisualizationRenderingContext renderContext, Box box);

        internal abstract DimensionDescription GetDimension();

        internal abstract string GetExpression();

        internal virtual void ApplyDataColumn(DataColumn dataColumn)
        {
            // No op
        }

        [Protected]
        internal virtual object GetCellValue(MiniatureVisualizationCellProducer cellProducer, HierarchyNodeIndex leafIndex, int subColumnIndex)
        {
            // For visualizations that are sortable, this method must be overridden. Otherwise "Sort on this value" will not work as expected.
            return null;
        }

        /// <summary>
        /// Builds a bit set over all leaf nodes with a bit set for each leaf that has at least one
        /// highlighted row. Highlighted rows are resolved against the host's filtered rows when
        /// filtering is inherited and a host visualization exists, and against this miniature's own
        /// filtered rows otherwise. Example: highlighted rows 5 and 7 both map to leaf 2, so only
        /// bit 2 is set. It returns null when there is no row mapper or view.
        /// </summary>
        internal IndexSet GetAllHighlightedNodes()
        {
            CategoryMapper rowMapper = this.RowAxis.Categorical.RowMapper;
            if (rowMapper == null)
            {
                return null;
            }
            if (this.PlotDataModel.View == null)
            {
                return null;
            }
            IndexSet res = new IndexSet((int)rowMapper.LeafNodes.Capacity, false);
            Selection highlight = this.PlotDataModel.GetHighlightedRows();
            Visualization host = this.Context.GetAncestor<Visualization>();
            Selection hostSel = InheritFiltering && host != null ? host.Data.GetFilteredRows() : Data.GetFilteredRows();
            foreach (int highlightedRow in highlight.GetIndexSet(this.PlotDataModel.View, this.DataConfiguration, hostSel))
            {
                int glyphLeaf = rowMapper.MapRowToLeaf(highlightedRow);
                res[glyphLeaf] = true;
            }
            return res;
        }

        /// <summary>
        /// Builds an aggregated continuous expression for a column dragged onto the given axis,
        /// using the aggregation method suggested for that column. The column name is left
        /// unqualified when the column's table is this miniature's data table, and is qualified
        /// with its table name otherwise.
        /// </summary>
        [Protected]
        internal PlotExpressionParsed CreateAutoAggregatedExpressionFromDraggedColumn(DataColumn dataColumn, IDataAxis axis)
        {
            DataTable sourceDataTable = dataColumn.Context.GetAncestor<DataTable>();
            string suggestedAggregationMethod = ColumnCategories.GetSuggestedAggregationMethod(dataColumn, string.Empty, axis, false);
            if (sourceDataTable.Equals(Data.DataTableReference))
            {
                return PlotExpressionParsed.SingleColumnMethodContinuousUnqualified(suggestedAggregationMethod, dataColumn.Name);
            }
            return PlotExpressionParsed.SingleColumnMethodContinuous(suggestedAggregationMethod, new QualifiedName(dataColumn.Name, sourceDataTable.Name), null);
        }

        /// <summary>
        /// With no host service, no handlers are registered. Otherwise three handlers re-sync
        /// properties, marking and data table from the host whenever the corresponding host trigger
        /// fires, executing even without a view.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            IMiniatureVisualizationHost host = Context.GetService<IMiniatureVisualizationHost>();

            // Design-time
            if (host == null)
            {
                return;
            }

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, SyncProperties, host.GetPropertiesTrigger());

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, SyncMarkingReference, host.GetMarkingReferenceTrigger());

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, SyncDataTableReference, host.GetDataTableReferenceTrigger());
        }

        /// <summary>
        /// Only appearance changes request a re-render here. RealRenderTrigger adds value and size
        /// changes on top of this.
        /// </summary>
        protected override Trigger GetRenderTriggerCore()
        {
            return AppearanceTrigger;
        }

        /// <summary>
        /// Writes what the deserializing constructor reads back. The marked leaf set is runtime
        /// state and is not written.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, this.rowAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, this.actions);
            SerializeProperty(info, context, this.inheritFiltering);
        }

        /// <summary>
        /// Re-syncs from the host on every configure, so host changes made while no handlers were
        /// active are picked up.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();

            SyncFromHost();
        }

        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            // Not used
        }

        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            // Not used
        }

        /// <summary>
        /// Cells are centered unless a subclass overrides this. PopulateTableCell applies the value
        /// to each cell.
        /// </summary>
        internal virtual SfStringAlignment GetAlignment() => SfStringAlignment.Center;

        /// <summary>
        /// A MiniatureVisualization property names.
        /// </summary>
        [ApiVersion("4.0.0")]
        public abstract class PropertyNames : Visualization.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Gets the propery name of whether or not the miniature inherits filtering.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName InheritFiltering =
                CreatePropertyName(nameof(InheritFiltering));

            /// <summary>
            /// Internal name of the relayed values event, used by ValuesTrigger.
            /// </summary>
            internal static readonly PropertyName Values = CreatePropertyName(nameof(Values));

            /// <summary>
            /// Internal name of the runtime marked leaf set.
            /// </summary>
            internal static readonly PropertyName MarkedLeafs = CreatePropertyName(nameof(MarkedLeafs));
        }

        /// <summary>
        /// Pairs a pending cell with an optional value. CreateSimpleCells returns a sequence of
        /// these.
        /// </summary>
        internal class CellValuePair
        {
            public CellValuePair(PendingCell cell, object value = null)
            {
                this.Cell = cell;
                this.Value = value;
            }

            public PendingCell Cell { get; }
            public object Value { get; }
        }

        /// <summary>
        /// Names of the read-only child nodes. They are used as serialization keys, so renaming
        /// them changes the persisted names.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName Actions = CreatePropertyName(nameof(Actions));

            public static readonly PropertyName RowAxis = CreatePropertyName(nameof(RowAxis));
        }
    }
}
