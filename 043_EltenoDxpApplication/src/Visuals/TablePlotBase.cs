/*
 * Holds the shared model behind tabular visualizations. This covers undoable layout settings, the
 * table column and sort collections, the Distinct flag and the virtual column producers. The
 * triggers declared here decide when three things go stale: the lazily computed cell map, the plot
 * data query and the rendered output. ConfigurePlotData turns columns, sort infos and Distinct
 * into the query configuration, and adds implicit ordering for external and streaming tables.
 * Internal event handlers add columns as data or virtual columns get attached, and clear columns
 * and sorts when the data table is swapped. Auto-configure, text and data export, and highlighting
 * all read the same two collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.HeaderHeight;
using Elteno.Dxp.Application.Visuals.Configuration.ShowCellBorders;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Base class for all plot types that produce a tabular output such as a table and a pivot grid (a.k.a. cross tabulation).
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(36)]
    [PersistenceCompatibilityFieldAdded(20, 0, "Distinct", typeof(bool))]
    public abstract class TablePlotBase : TableBase, IVirtualColumnInputProvider, IExportableTabularVisualization
    {
        #region fields

        /// <summary>
        /// Undoable store behind FrozenCount; it starts at 0 and the public setter rejects negative
        /// values but sets no upper bound.
        /// </summary>
        private readonly UndoableProperty<int> frozenCount;
        /// <summary>
        /// Undoable store behind CellBorderStyle; it starts as Solid, and the setter validates
        /// against the BorderStyle enum before storing.
        /// </summary>
        private readonly UndoableProperty<BorderStyle> cellBorderStyle;
        private readonly UndoableProperty<bool> wrapHeaderText;
        private readonly UndoableProperty<bool> wrapCellText;
        /// <summary>
        /// Row height starts at 1; the setter accepts only 1 to 100, and AddAndConfigureColumns
        /// raises it to 4 when an image-generating renderer is configured while it is still 1.
        /// </summary>
        private readonly UndoableProperty<int> rowHeight;
        /// <summary>
        /// Header height starts at 1 and, like RowHeight, its setter accepts only values from 1 to
        /// 100.
        /// </summary>
        private readonly UndoableProperty<int> headerHeight;
        /// <summary>
        /// Read by OnDataColumnAdded and OnVirtualColumnAdded to decide whether newly attached
        /// columns join the table; AutoConfigureCore does not consult it.
        /// </summary>
        private readonly UndoableProperty<bool> autoAddNewColumns;
        /// <summary>
        /// Columns shown by the table, read by the cell map, export, auto title and plot-data
        /// configuration; registered as a read-only property, so callers change its items, never
        /// the instance.
        /// </summary>
        private readonly TableColumnCollection columns;
        /// <summary>
        /// Sort order as a collection of sort infos; its items and sort modes feed the cell map
        /// trigger, the plot-data triggers and the query sort built in ConfigurePlotData.
        /// </summary>
        private readonly TableSortInfoCollection sortedColumns;
        /// <summary>
        /// Backing collection of the obsolete Columns property; it is still created, serialized and
        /// deserialized with the newer collections.
        /// </summary>
        private readonly TablePlotVisibleColumnCollection oldApiVisibleColumns;
        /// <summary>
        /// Backing collection of the obsolete SortedColumns property, persisted under its own
        /// private property name.
        /// </summary>
        private readonly TablePlotSortColumnCollection oldApiSortedColumns;
        /// <summary>
        /// Producers whose virtual columns can appear in TableColumns; their column properties, row
        /// values and items are watched by the cell map, image and render triggers.
        /// </summary>
        private readonly VirtualColumnProducerCollection virtualColumnProducers;
        /// <summary>
        /// Export switch; EnableDataExport also requires at least one table column.
        /// </summary>
        private readonly UndoableProperty<bool> exportDataEnabled;
        /// <summary>
        /// Stored scroll offset; changes to it are excluded from subtree invalidation and negative
        /// coordinates are rejected by InternalScrollPosition.
        /// </summary>
        private readonly UndoableProperty<PixelPoint> scrollbarPosition;
        /// <summary>
        /// Distinct flag; defaults to false and is created with that default when older documents
        /// lack it.
        /// </summary>
        private readonly UndoableProperty<bool> distinct;

        // Runtime properties
        [NonSerialized] private readonly RuntimeProperty<TablePlotCellMap> cellMap;

        #endregion

        #region abstract members

        /// <summary>
        /// Parent style node used to build the table-cell style path when the table and header
        /// fonts are resolved.
        /// </summary>
        internal abstract Elteno.Dxp.Framework.Styles.ContainmentModel.INode StyleNodeParent { get; }

        /// <summary>
        /// Subclass hook returning the details-on-demand trigger or a never trigger; reached
        /// through GetDetailsOnDemandTriggerOrNeverTrigger from the image seed and render triggers.
        /// </summary>
        [ProtectedAttribute]
        internal abstract Trigger GetDetailsOnDemandTriggerOrNeverTriggerCore();

        /// <summary>
        /// Creates the layout of the table.
        /// </summary>
        [ApiVersion("3.0.0")]
        public abstract TableLayout CreateLayout();

        /// <summary>
        /// Subclass hook building the internal layout; DrawVisualizationCore calls it with its own
        /// AsyncRenderingHelper and no options.
        /// </summary>
        internal abstract TableLayoutInternal CreateLayoutInternalCore(AsyncRenderingHelper asyncRenderingHelper,
            TableLayoutOptions layoutOptions = null);

        #endregion

        #region constructor

        /// <summary>
        /// Creates every undoable and read-only property with its default value, then registers the
        /// runtime cell map last, which matches the order used by the deserializing constructor.
        /// </summary>
        internal TablePlotBase()
        {
            CreateProperty(PropertyNames.FrozenCount, out frozenCount, 0);
            CreateProperty(PropertyNames.CellBorderStyle, out cellBorderStyle, BorderStyle.Solid);
            CreateProperty(PropertyNames.WrapHeaderText, out wrapHeaderText, true);
            CreateProperty(PropertyNames.WrapCellText, out wrapCellText, true);
            CreateProperty(PropertyNames.RowHeight, out rowHeight, 1);
            CreateProperty(PropertyNames.HeaderHeight, out headerHeight, 1);
            CreateProperty(PropertyNames.AutoAddNewColumns, out autoAddNewColumns, true);
            // Read-only properties take ownership of a freshly created collection; later code
            // mutates that instance and never replaces it.
            CreateReadOnlyProperty(PrivatePropertyNames.TableColumns, new TableColumnCollection(), out columns);
            CreateReadOnlyProperty(PrivatePropertyNames.SortInfos, new TableSortInfoCollection(), out sortedColumns);
            CreateReadOnlyProperty(PrivatePropertyNames.Columns, new TablePlotVisibleColumnCollection(),
                out oldApiVisibleColumns);
            CreateReadOnlyProperty(PrivatePropertyNames.SortedColumns, new TablePlotSortColumnCollection(),
                out oldApiSortedColumns);
            CreateReadOnlyProperty(PrivatePropertyNames.VirtualColumnProducers, new VirtualColumnProducerCollection(),
                out virtualColumnProducers);
            CreateProperty(PropertyNames.ExportDataEnabled, out exportDataEnabled, true);
            CreateProperty(PropertyNames.ScrollbarPosition, out scrollbarPosition, PixelPoint.Empty);
            CreateProperty(PropertyNames.Distinct, out distinct, false);

            // Registered only after all collections exist, which is the same point the
            // deserializing constructor reaches before calling this.
            InitRuntimeProperties(out cellMap);
        }

        #endregion

        #region trigger handling

        /// <summary>
        /// Shared by both constructors so a new plot and a deserialized plot wire the cell map
        /// identically: CellMapTrigger says when it is stale and CellMapCompute rebuilds it on next
        /// read.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<TablePlotCellMap> cellMap)
        {
            CreateRuntimeProperty(PropertyNames.CellMap, out cellMap, CellMapTrigger, CellMapCompute);
        }

        /// <summary>
        /// Stored as a static delegate so every plot instance shares one dependency declarer and
        /// the per-node state comes only from the node argument.
        /// </summary>
        private static readonly StatelessDependencyDeclarer CellMapTrigger = CellMapTrigger_;

        /// <summary>
        /// Lists everything the cell map reads. That covers column items, renderers and widths,
        /// plus column names, row values and row count of whichever table is currently referenced.
        /// It also covers virtual column properties, sort items and modes, filtering, marking and
        /// marking color, the Distinct flag, the plot data view's columns and, for a TablePlot
        /// only, the colorings' appearance trigger.
        /// </summary>
        private static Trigger CellMapTrigger_(DocumentNode node)
        {
            var plot = (TablePlotBase) node;
            // Subclasses other than TablePlot contribute NeverTrigger here, so coloring changes do
            // not rebuild their cell map.
            var plotAteAderenceTrigger = plot is TablePlot tablePlot
                ? tablePlot.Colorings.AppearanceTrigger
                : Trigger.NeverTrigger;
            return Trigger.CreateCompositeTrigger(
                // Picks up all changes that can invalidate the cell map
                Trigger.CreatePropertyTrigger(plot.TableColumns,
                    TableColumnCollection.PropertyNames.Items, TableColumnCollection.PropertyNames.ValueRenderers,
                    TableColumnCollection.PropertyNames.Widths),
                // DataTable.Columns
                // We need to trigger on virtuals also, since they are in 
                // the columns collection after a swap of the table..
                Trigger.CreateMutablePropertyTrigger<DataTable>(plot.Data, VisualizationData.PropertyNames.DataTableReference,
                    dt => Trigger.CreateCompositeTrigger(
                           // Listen to changes in the name.
                           Trigger.CreatePropertyTrigger(dt.Columns,
                               DataColumnCollection.PropertyNames.ColumnNames),
                           // Listen to changes in the values.
                           Trigger.CreateSubTreeTrigger(dt.Columns, typeof(DataColumn),
                               DataColumn.PropertyNames.RowValues),
                           // Listen to changes in the row count since that affects the row values
                           Trigger.CreatePropertyTrigger(dt,
                               DataTable.PropertyNames.RowCount))),
                Trigger.CreateSubTreeTrigger(plot.VirtualColumnProducers, typeof(VirtualColumn),
                    VirtualColumn.PropertyNames.Properties),
                // Sort
                Trigger.CreatePropertyTrigger(plot.SortInfos,
                    TableSortInfoCollection.PropertyNames.Items,
                    TableSortInfoCollection.PropertyNames.SortModes),
                // Listen to filter changes
                plot.Data.FilteringTrigger,
                // Listen to marking index changes
                plot.Data.MarkingTrigger,
                // Listen to marking color changes..
                Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(plot.Data, VisualizationData.PropertyNames.MarkingReference,
                    DataMarkingSelection.PropertyNames.Color),
                // The column collection is located under DataConfiguration so I need this one also
                Trigger.CreatePropertyTrigger(plot, Visualization.PropertyNames.DataConfiguration,
                    TablePlotBase.PropertyNames.Distinct),
                Trigger.CreateSubTreeTrigger(plot.PlotDataModel, typeof(DataView2), DataView2.PropertyNames.Columns),
                // Check if appearance trigger is not never. In that case the cell map is dependent on 
                // the plot subtree to determine the cell colors.
                plotAteAderenceTrigger);
        }

        /// <summary>
        /// This visualization works against a single data table.
        /// </summary>
        internal override bool SupportsMultipleTables
        {
            get { return false; }
        }

        /// <summary>
        /// Adds the triggers that change the fetched data itself. These are sort items and modes,
        /// column items, Distinct, and table-level changes to column names, column name or data
        /// type, table name and external primary key. Widths and renderers are not listed here;
        /// they appear only in the cell map, image and render triggers.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);
            triggers.Add(Trigger.CreatePropertyTrigger(SortInfos, TableSortInfoCollection.PropertyNames.Items,
                TableSortInfoCollection.PropertyNames.SortModes));
            triggers.Add(Trigger.CreatePropertyTrigger(TableColumns, TableColumnCollection.PropertyNames.Items));
            // Changing distinct will change the plot data
            triggers.Add(Trigger.CreatePropertyTrigger(this, TablePlotBase.PropertyNames.Distinct));
            // Listen to changes in the name
            triggers.Add(Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference,
                dt => Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(dt.Columns, DataColumnCollection.PropertyNames.ColumnNames),
                    Trigger.CreateSubTreeTrigger(dt, typeof(DataColumn), DataColumn.PropertyNames.Name,
                        DataColumn.PropertyNames.DataType),
                    Trigger.CreatePropertyTrigger(dt, DataTable.PropertyNames.Name),
                    Trigger.CreatePropertyTrigger(dt, DataTable.PropertyNames.ExternalPrimaryKey))));
        }

        /// <summary>
        /// Wires three internal handlers. One runs when a data column is attached to the referenced
        /// table, with the trigger re-targeted whenever the reference changes. One runs when a
        /// virtual column is attached in any producer. One runs when the data table reference
        /// itself changes.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Listen to data columns added
            eventManager.AddEventHandler(default(InternalEventExecutionMode), OnDataColumnAdded,
                Trigger.CreateMutablePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference,
                    OnDataColumnAddedReferenceTrigger));
            eventManager.AddEventHandler(default(InternalEventExecutionMode), OnVirtualColumnAdded,
                Trigger.CreateSubTreeTrigger(VirtualColumnProducers, typeof(VirtualColumn),
                    VirtualColumn.PropertyNames.IsAttached));
            eventManager.AddEventHandler(default(InternalEventExecutionMode), OnDataTableReferenceChanged,
                Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference));
        }

        /// <summary>
        /// Scroll position changes on this node return false so scrolling alone does not mark the
        /// visual and its descendants dirty; every other change goes through the base handling.
        /// </summary>
        internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(
            InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty,
            bool isUndoableProperty)
        {
            // Both the node and the property name must match; a ScrollbarPosition change on a
            // child node still takes the base path.
            if (ReferenceEquals(changedProperty.Node, this) &&
                changedProperty.PropertyName == PropertyNames.ScrollbarPosition)
            {
                return false; //not relevant to set Visual and its denations dirty
            }

            return
                base.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(invalidationLevel, invalidationReason,
                    changedProperty, isUndoableProperty);
        }

        /// <summary>
        /// Static delegate mapping the current table to the trigger used by OnDataColumnAdded.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<DataTable> OnDataColumnAddedReferenceTrigger =
            OnDataColumnAddedReferenceTrigger_;

        /// <summary>
        /// Fires on IsAttached of any DataColumn in the table's subtree, so adding a column to the
        /// table reaches OnDataColumnAdded.
        /// </summary>
        private static Trigger OnDataColumnAddedReferenceTrigger_(DataTable dataTable)
        {
            return Trigger.CreateSubTreeTrigger(dataTable, typeof(DataColumn), DocumentNode.PropertyNames.IsAttached);
        }

        /// <summary>
        /// Runs after the data table reference changes and checks whether any sort info or table
        /// column still belongs to another table. A virtual table column counts as invalid
        /// outright. One mismatch empties both SortInfos and TableColumns together. Example: a sort
        /// on column A of table T1 after switching to T2 makes columnsValid false, and both
        /// collections end up empty.
        /// </summary>
        private void OnDataTableReferenceChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            var dataTable = Data.DataTableReference;

            bool columnsValid = true;
            foreach (var info in SortInfos)
            {
                var dataColumn = info.DataColumn;
                // Sort infos with a null data column are skipped; membership is decided by
                // comparing the column's owning DataTable with the new reference.
                if (dataColumn != null && dataColumn.Context.GetAncestor<DataTable>() != dataTable)
                {
                    columnsValid = false;
                    break;
                }
            }

            foreach (var tableColumn in TableColumns)
            {
                if (tableColumn.VirtualColumn != null)
                {
                    // Virtual columns belong to the producer, and the producer belongs to this particular table plot,
                    // so when the data table changes they will anyway not be valid.
                    columnsValid = false;
                    break;
                }

                var dataColumn = tableColumn.DataColumn;
                // The same ownership test as for sort infos, applied to each non-virtual table
                // column.
                if (dataColumn != null && dataColumn.Context.GetAncestor<DataTable>() != dataTable)
                {
                    columnsValid = false;
                    break;
                }
            }

            // In some cases we need to clear this to avoid errors
            if (!columnsValid)
            {
                // Both collections are cleared even if only one held a stale column, so no sort is
                // left pointing at a removed column.
                SortInfos.Clear();
                TableColumns.Clear();
            }
        }


        /// <summary>
        /// Acts only when AutoAddNewColumns is true. The changed node must be a DataColumn that is
        /// not already listed, not a Mask column, and whose ColumnType does not have the integer
        /// value 128. Such a column is appended through AddAndConfigureColumn, which picks its
        /// renderer.
        /// </summary>
        private void OnDataColumnAdded(DocumentNode changedNode, PropertyName propertyName)
        {
            if (AutoAddNewColumns)
            {
                // Nodes of any other type are ignored through the null check below.
                DataColumn column = changedNode as DataColumn;
                // Chances are a virtual column is successfully created already..
                if (column != null && !(TableColumns.Contains(column)) &&
                    column.Properties.ColumnType != DataColumnType.Mask &&
                    (int) column.Properties.ColumnType != 128)
                {
                    // Registry and preferences are fetched from the context on each event rather
                    // than cached.
                    AddAndConfigureColumn(Context.GetService<ValueRendererRegistry>(),
                        Context.GetService<PreferenceManager>(), column);
                }
            }
        }

        /// <summary>
        /// Virtual-column counterpart of OnDataColumnAdded, fired by IsAttached inside the
        /// producers; no column-type filter applies, only the AutoAddNewColumns flag and the
        /// duplicate check.
        /// </summary>
        private void OnVirtualColumnAdded(DocumentNode changedNode, PropertyName propertyName)
        {
            if (AutoAddNewColumns)
            {
                var column = changedNode as VirtualColumn;
                
                // Chances are a virtual column is successfully created already..
                if (column != null && !TableColumns.Contains(column))
                {
                    AddAndConfigureColumn(Context.GetService<ValueRendererRegistry>(),
                        Context.GetService<PreferenceManager>(), column);
                }
            }
        }

        #endregion

        #region internal api

        /// <summary>
        /// Export flag used through EnableDataExport, which additionally requires at least one
        /// table column.
        /// </summary>
        internal bool ExportDataEnabledInternal
        {
            get => exportDataEnabled.Value;
            set => exportDataEnabled.Value = value;
        }

        /// <summary>
        /// When true, ConfigurePlotData requests distinct rows over all table columns; changes
        /// invalidate the plot data and the cell map through the triggers above.
        /// </summary>
        internal bool Distinct
        {
            get => distinct.Value;
            set => distinct.Value = value;
        }

        /// <summary>
        /// Shortcut to the hierarchical view of the plot data model.
        /// </summary>
        internal DataView2WithHierarchies DataView => PlotDataModel.View;
        #endregion

        #region public api

        /// <summary>
        /// Gets an interface to access data in this visualization.
        /// </summary>
        /// <remarks>This should not be used. It is not part of the official API.</remarks>
        /// <value>The interface to access data.</value>
        [DoNotUseOutsideAssembly]
        internal DataManager DataManager => Context.GetService<DataManager>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the style of the cell borders.
        /// </summary>
        [ApiVersion("2.0")]
        public BorderStyle CellBorderStyle
        {
            // Getter returns the stored style without any style-sheet resolution.
            [ApiVersion("2.0")]
            get { return cellBorderStyle.Value; }
            [ApiVersion("2.0")]
            set
            {
                // Out-of-range enum values throw here, before the undoable value changes.
                Robustness.ValidateEnum("CellBorderStyle", typeof(BorderStyle), value);
                cellBorderStyle.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the font used in the table plot.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use TableFontMetadata instead.")]
        public Font TableFont
        {
            // Converts the internally resolved font into a System.Drawing font.
            [ApiVersion("2.0")]
            get { return TableFontInternal.ConvertToSystemDrawing(); }

            // Converts the given System.Drawing font into the internal font type and stores it as
            // the explicit table font.
            [ApiVersion("2.0")]
            set { TableFontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// Gets or sets the font used in the table plot.
        /// <seealso cref="FontMetadata"/>
        /// </summary>
        public FontMetadata TableFontMetadata
        {
            // Resolves the font through GetFontInfo for the TableFont property at the table-cell
            // style node under StyleNodeParent, rather than returning TableFontInfo directly.
            [ApiVersion("12.5.0")]
            get { return this.GetFontInfo(TablePlotBase.PropertyNames.TableFont, Elteno.Dxp.Framework.Styles.ContainmentModel.TableCell[this.StyleNodeParent]).ToMetadata(); }
            [ApiVersion("12.5.0")]
            set
            {
                // Null is rejected; the metadata is stored as an explicit FontInfo on the
                // TableFont property.
                Robustness.ValidateArgumentNotNull("value", value);
                TableFontInfo = value.ToFontInfo();
            }
        }

        internal SfFont TableFontInternal
        {
            // Reads through TableFontMetadata and back into a cached font, so it resolves the same
            // style path as the public getter.
            get { return TableFontMetadata.ToFontInfo().ToCachedFont(); }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // Wraps the font in a FontInfo and stores it through TableFontInfo.
                TableFontInfo = new FontInfo(value);
            }
        }

        /// <summary>
        /// Gets or sets the font used to draw header texts.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use TableHeaderFontMetadata instead.")]
        public Font TableHeaderFont
        {
            [ApiVersion("4.0.0")]
            get { return TableHeaderFontInternal.ConvertToSystemDrawing(); }

            [ApiVersion("4.0.0")]
            set { TableHeaderFontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// Gets or sets the font used in the table plot.
        /// <seealso cref="FontMetadata"/>
        /// </summary>
        public FontMetadata TableHeaderFontMetadata
        {
            [ApiVersion("12.5.0")]
            get
            {
                // Uses the same table-cell path as the body font but adds the column-header class,
                // so header-specific style rules apply only to this lookup.
                Box box = Box.CreatePath(Elteno.Dxp.Framework.Styles.ContainmentModel.TableCell[this.StyleNodeParent], this);
                box.AddClass("column-header");
                // The resolved FontInfo is converted to metadata for the public API.
                return this.GetFontInfo(TablePlotBase.PropertyNames.TableHeaderFont, box).ToMetadata();
            }
            [ApiVersion("12.5.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // Null is rejected, and the metadata is converted and stored through
                // TableHeaderFontInfo.
                TableHeaderFontInfo = value.ToFontInfo();
            }
        }

        internal SfFont TableHeaderFontInternal
        {
            get
            {
                // Must build the same styled path as TableHeaderFontMetadata, or the internal and
                // public header fonts would resolve differently.
                Box box = Box.CreatePath(Elteno.Dxp.Framework.Styles.ContainmentModel.TableCell[StyleNodeParent], this);
                box.AddClass("column-header");
                // Returns the cached font for the header path.
                return this.GetCachedFontValue(TablePlotBase.PropertyNames.TableHeaderFont, box);
            }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // Wraps the font in a FontInfo before storing it through TableHeaderFontInfo.
                TableHeaderFontInfo = new FontInfo(value);
            }
        }

        /// <summary>
        /// Nullable store behind the TableFont property; the public and internal getters resolve
        /// through styles instead of reading it.
        /// </summary>
        internal FontInfo? TableFontInfo
        {
            get => GetNullableProperty((FontPropertyName) PropertyNames.TableFont);
            set => SetNullableProperty((FontPropertyName) PropertyNames.TableFont, value);
        }

        /// <summary>
        /// Nullable store behind the TableHeaderFont property, read and written with the font
        /// property cast.
        /// </summary>
        internal FontInfo? TableHeaderFontInfo
        {
            get => GetNullableProperty((FontPropertyName) PropertyNames.TableHeaderFont);
            set => SetNullableProperty((FontPropertyName) PropertyNames.TableHeaderFont, value);
        }

        /// <summary>
        /// Gets or sets the number of frozen columns.
        /// </summary>
        public int FrozenCount
        {
            [ApiVersion("2.0")]
            get { return frozenCount.Value; }
            [ApiVersion("2.0")]
            set
            {
                // Zero is allowed; there is no check against the current column count.
                Robustness.ValidateArgumentNotNegative("frozenCount", value);
                frozenCount.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the header text is wrapped.
        /// </summary>
        [ApiVersion("2.0")]
        public bool WrapHeaderText
        {
            [ApiVersion("2.0")]
            get { return wrapHeaderText.Value; }
            [ApiVersion("2.0")]
            set { wrapHeaderText.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the cell text is wrapped.
        /// </summary>
        public bool WrapCellText
        {
            [ApiVersion("2.0")]
            get { return wrapCellText.Value; }
            [ApiVersion("2.0")]
            set { wrapCellText.Value = value; }
        }

        /// <summary>
        /// Gets or sets the row height.
        /// </summary>
        public int RowHeight
        {
            [ApiVersion("2.0")]
            get { return rowHeight.Value; }
            [ApiVersion("2.0")]
            set
            {
                // Values outside 1 to 100 are rejected before the undoable value changes.
                Robustness.ValidateArgumentRange("headerHeight", 1, 100, value);
                rowHeight.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the header height.
        /// </summary>
        public int HeaderHeight
        {
            [ApiVersion("2.0")]
            get { return headerHeight.Value; }
            [ApiVersion("2.0")]
            set
            {
                // Same 1 to 100 range as RowHeight.
                Robustness.ValidateArgumentRange("headerHeight", 1, 100, value);
                headerHeight.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets whether new columns are automatically added to the table or pivot grid.
        /// </summary>
        public bool AutoAddNewColumns
        {
            [ApiVersion("2.0")]
            get { return autoAddNewColumns.Value; }
            [ApiVersion("2.0")]
            set { autoAddNewColumns.Value = value; }
        }

        /// <summary>
        /// Gets the visible columns.
        /// </summary>
        [Obsolete("Use TableColumns instead"), EditorBrowsable(EditorBrowsableState.Never)]
        public TablePlotVisibleColumnCollection Columns
        {
            // Returns the obsolete backing collection, which is still persisted.
            [ApiVersion("2.0")]
            get { return oldApiVisibleColumns; }
        }

        /// <summary>
        /// Gets the collection of columns in the pivot grid and table.
        /// </summary>
        public TableColumnCollection TableColumns
        {
            // Returns the owned collection instance; its reference never changes.
            [ApiVersion("2.2.0")]
            get { return columns; }
        }

        /// <summary>
        /// Gets the collection of sort information for the pivot grid and table.
        /// </summary>
        public TableSortInfoCollection SortInfos
        {
            // Returns the owned sort collection; SetSortByColumn, ChangeDataTableCore and the
            // event handlers modify it in place.
            [ApiVersion("2.2.0")]
            get { return sortedColumns; }
        }

        /// <summary>
        /// Gets the sorted columns.
        /// </summary>
        /// <value>Collection of sorted columns.</value>
        [Obsolete("Use SortInfos instead"), EditorBrowsable(EditorBrowsableState.Never)]
        public TablePlotSortColumnCollection SortedColumns
        {
            [ApiVersion("2.0")]
            get { return oldApiSortedColumns; }
        }

        /// <summary>
        /// Gets the collection of producers of virtual columns used by this table plot.
        /// </summary>
        [ApiVersion("2.2.0")]
        public VirtualColumnProducerCollection VirtualColumnProducers
        {
            // Returns the owned producer collection; its virtual columns are the ones
            // AutoConfigureCore and OnVirtualColumnAdded append.
            [ApiVersion("2.2.0")]
            get { return virtualColumnProducers; }
        }

        /// <summary>
        /// Overrides the base scroll position with the persisted undoable value; writes are
        /// excluded from invalidation by the override above.
        /// </summary>
        internal override PixelPoint InternalScrollPosition
        {
            get => scrollbarPosition.Value;
            set
            {
                // Either coordinate below zero throws, and the stored value is left unchanged.
                if (value.X < 0 || value.Y < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        "The scrollbar position cannot be negative.");
                }

                scrollbarPosition.Value = value;
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the TablePlotBase class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        [DoNotUseOutsideAssembly]
        internal TablePlotBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the persisted version first because three properties are read conditionally.
            // The scroll position was a Point before 11.0. Distinct is absent before 20.0. The
            // header font is absent before 9.0.
            var persistedVersion = GetPersistedVersion(info, context, typeof (TablePlotBase));
            DeserializeProperty(info, context, PropertyNames.CellBorderStyle, out cellBorderStyle);
            DeserializeProperty(info, context, PropertyNames.AutoAddNewColumns, out autoAddNewColumns);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SortInfos, out sortedColumns);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TableColumns, out columns);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VirtualColumnProducers,
                out virtualColumnProducers);
            if (persistedVersion.IsLessThan(11, 0))
            {
                // Older documents stored a System.Drawing Point; converting it here gives the
                // field the same PixelPoint type as newer documents.
                var point = (Point) info.GetValue(PropertyNames.ScrollbarPosition.Internals.Name, typeof(Point));
                CreateProperty(PropertyNames.ScrollbarPosition, out scrollbarPosition,
                    new PixelPoint(point));
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ScrollbarPosition, out scrollbarPosition);
            }

            DeserializeProperty(info, context, PropertyNames.WrapCellText, out wrapCellText);
            // The table font has no field; it is restored into the node's property store under the
            // font property name.
            DeserializeProperty(info, context, (FontPropertyName) PropertyNames.TableFont);
            DeserializeProperty(info, context, PropertyNames.FrozenCount, out frozenCount);
            DeserializeProperty(info, context, PropertyNames.WrapHeaderText, out wrapHeaderText);
            DeserializeProperty(info, context, PropertyNames.RowHeight, out rowHeight);
            DeserializeProperty(info, context, PropertyNames.HeaderHeight, out headerHeight);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, out oldApiVisibleColumns);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SortedColumns, out oldApiSortedColumns);

            // Matches the PersistenceCompatibilityFieldAdded attribute on the class: documents
            // older than 20.0 get Distinct created as false.
            if (persistedVersion.IsLessThan(20, 0))
            {
                CreateProperty(PropertyNames.Distinct, out distinct, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.Distinct, out distinct);
            }

            if (persistedVersion.IsLessThan(9, 0))
            {
                // Documents before 9.0 have no header font, so the body font (or a default
                // FontInfo when none is stored) is copied and made bold. Example: a stored regular
                // table font yields the same font in bold for headers. TableFont must already be
                // deserialized above this point, or the default FontInfo is used.
                var fontInfo = GetNullableProperty((FontPropertyName) PropertyNames.TableFont) ?? new FontInfo();
                fontInfo = fontInfo.SetBold(true);
                CreateProperty(PropertyNames.TableHeaderFont, out UndoableProperty<FontInfo> headerFont, fontInfo);
            }
            else
            {
                // Newer documents carry their own header font, read under the header font property
                // name.
                DeserializeProperty(info, context, (FontPropertyName) PropertyNames.TableHeaderFont);
            }

            DeserializeProperty(info, context, PropertyNames.ExportDataEnabled, out exportDataEnabled);
            // Runtime properties are never serialized, so the cell map is recreated after all
            // persisted state has been restored.
            InitRuntimeProperties(out cellMap);
        }

        /// <summary>
        /// Populates the provided SerializationInfo with the data needed to serialize the TablePlotBase.
        /// </summary>
        /// <param name="info">The object to be populated with serialization information.</param>
        /// <param name="context">The destination context of the serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes every property that the deserializing constructor reads; SerializationInfo is
            // keyed by name, so the write order does not have to match the read order.
            base.GetObjectData(info, context);

            // Fonts are written by property name because they live in the property store rather
            // than in fields.
            SerializeProperty(info, context, (FontPropertyName) PropertyNames.TableFont);
            SerializeProperty(info, context, (FontPropertyName) PropertyNames.TableHeaderFont);
            SerializeProperty(info, context, frozenCount);
            SerializeProperty(info, context, cellBorderStyle);
            SerializeProperty(info, context, wrapHeaderText);
            SerializeProperty(info, context, wrapCellText);
            SerializeProperty(info, context, rowHeight);
            SerializeProperty(info, context, headerHeight);
            SerializeProperty(info, context, autoAddNewColumns);
            SerializeProperty(info, context, exportDataEnabled);
            SerializeProperty(info, context, scrollbarPosition);
            SerializeProperty(info, context, distinct);

            // Obsolete collections are still written so the deserializing constructor can always
            // read them back.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, oldApiVisibleColumns);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SortedColumns, oldApiSortedColumns);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TableColumns, columns);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SortInfos, sortedColumns);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.VirtualColumnProducers,
                virtualColumnProducers);
        }

        #endregion

        /// <summary>
        /// Configures VisualizationPlotData according to the tables plot settings.
        /// </summary>
        /// <param name="conf">The VisualizationPlotData configuration.</param>
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            // Builds the query for the plot data from the columns, sort infos and the Distinct
            // flag. Outer aggregation is always turned off, and with no data table nothing else is
            // set. Errors go into conf.Error; most error paths return at once.
            base.ConfigurePlotData(conf);
            conf.AggregateOuter = false;
            if (conf.DataTable == null) return;

            // Computed once and reused by both the Distinct check and the external-table check
            // below.
            bool hasVirtualColumn = TableColumns.Any(c => c.VirtualColumn != null);
            // Distinct cannot be combined with virtual columns, nor with sorting on a column that
            // is not shown. Either case sets an error and returns before distinct or sort columns
            // are added. Example: Distinct on, columns A and B, sorting by C gives the
            // sort-by-others error.
            if (hasVirtualColumn && Distinct)
            {
                conf.Error = Resources.TablePlot_VirtualColumnsWithDistinctError;
                return;
            }
            else if (Distinct && SortInfos.Any(c => !TableColumns.Contains(c.DataColumn)))
            {
                conf.Error = Resources.TablePlot_SortByOthersWithDistinctError;
                return;
            }

            if (Distinct)
            {
                // We need to loop through the table columns because it is not necessarily in the same order as the distinct columns.
                foreach (var col in TableColumns)
                {
                    // The earlier return for virtual columns means every table column here has a
                    // DataColumn. Distinct columns follow the order of TableColumns.
                    conf.DistinctColumns.Add(col.DataColumn.QualifiedName); //qualified name needed supoport of rows with null in lists.
                }
            }

            // For external tables, an empty column list on a source that needs manually added
            // columns sets an error without returning. The virtual-column branch below can then
            // replace that error.
            if (conf.DataTable.IsExternal)
            {
                // External tables are only configured from here if they do not have specific table plot automatic configuration.
                if(conf.DataTable.Capabilites.ManuallyAddTablePlotColumns && TableColumns.Count == 0)
                {
                    // Can't add no columns.
                    conf.Error = Resources.Resources_ConfigurationError_NoColumns;
                }
                if (hasVirtualColumn)
                {
                    // We can't support virtual columns in this case because we are dependent on the sort order from the queries.
                    conf.Error = Resources.ConfigurationError_ExternalTableVirtualColumns;
                    return;
                }

                // The external row limit applies only when the source supports a top clause.
                if (conf.DataTable.Capabilites.SupportsTopClause)
                {
                    // show that the user looks at a subset
                    conf.MaxNumberOfRows = GetMaxNumberOfRowsForExternalData(conf.DataTable);
                }

                // A generated row id column is requested only for in-memory tables.
                conf.GenerateRowIdColumn = false;
            }
            else
            {
                conf.GenerateRowIdColumn = true;
            }

            // User sorts are added first, in SortInfos order, before any of the implicit sorts
            // added below.
            foreach (var s in SortInfos)
                conf.AddSorting(s.DataColumn.Name, s.SortMode == TablePlotColumnSortMode.Ascending
                    ? SortOrder.Ascending
                    : SortOrder.Descending);

            if (conf.DataTable.IsExternal)
            {
                // In the case of aggregated tables, table plot should always sort by the distinct columns if the data souce.
                // supports that it conserves the order in aggregated query results.
                // For a simple (not aggregated) queries, it should sort by the distinct columns first. 
                // This is because the visualization may request aggregated data for join selections,
                // and that needs to be done with an aggregated query.
                // Stat function sometimes sort internally, and sometimes not, which could then cause issues..
                if (Distinct)
                {
                    // For distinct queries on sources that keep order in aggregated results, each
                    // distinct column the user does not already sort by is added ascending.
                    // Example: distinct A, B, C with a user sort on B adds A and C ascending after
                    // B.
                    if (conf.DataTable.Capabilites.SupportsOrderedAggregatedQueries)
                    {
                        foreach (var qualifiedName in conf.DistinctColumns.Where(c =>
                            SortInfos.All(si => si.DataColumn.Name != c.Name)))
                        {
                            conf.AddSorting(qualifiedName.Name, SortOrder.Ascending);
                        }
                    }
                }
                else
                {
                    // Streaming data.
                    // Always sort by the time column, but if the data is not already sorted then sort descending.
                    if (conf.DataTable.IsContinuousStreaming)
                    {
                        // Find the source columns of type time
                        var timeColumn = conf.DataTable.Columns.FirstOrDefault(c =>
                            c.Source.IsSourceColumn && c.DataType.IsTime);
                        if (timeColumn != null && !SortInfos.Contains(timeColumn))
                        {
                            conf.AddSorting(timeColumn.Name, SortOrder.Descending);
                        }
                    }

                    // Primary keys 
                    if (conf.DataTable.ExternalPrimaryKeyColumns != null)
                    {
                        // Primary key columns not already sorted by name are added descending for
                        // streaming tables and ascending otherwise. Example: keys Id and Region
                        // with a user sort on Region adds only Id.
                        var sortOrder = conf.DataTable.IsContinuousStreaming ? SortOrder.Descending : SortOrder.Ascending;
                        foreach (var c in conf.DataTable.ExternalPrimaryKeyColumns.Where(c =>
                            SortInfos.All(si => si.DataColumn.Name != c.Name)))
                        {
                            conf.AddSorting(c.Name, sortOrder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// User control column filterings
        /// </summary>
        /// <returns></returns>
        internal override bool SupportsFilterRulesCore()
        {
            return true;
        }

        /// <summary>
        /// Override to be able to support the action.
        /// </summary>
        /// <param name="newDataTable"></param>
        /// <returns></returns>
        protected override bool SupportsChangeDataTableByCheckingAxesAndExpressionColumns(DataTable newDataTable)
        {
            // We need to be able to replace the table also if the ax columns are not present
            // so we overridde the default behavior with always returning false.
            // The check for which columns that can be replaced is then done in ChangeDataTableCore.
            return false;
        }

        /// <summary>
        /// Replaces the table columns and the sort columns with the columns of the same names in the new data table.
        /// </summary>
        /// <param name="newDataTable"></param>
        /// <returns>false if a column cannot be found in the new data table.</returns>
        protected override bool ChangeDataTableCore(DataTable newDataTable)
        {
            // Update table columns
            if (TableColumns.Count == 0)
            {
                return false;
            }
            // Check that we can find all columns and replace them.
            var newTableColumns = new List<DataColumn>();
            for (int i = 0; i < TableColumns.Count; i++)
            {
                var dataColumn = TableColumns[i].DataColumn;
                // If it is a virtual column it cannot be changed.
                if (dataColumn == null) return false;

                // Matching is by column name only; a same-named column of a different type is
                // still accepted here.
                if (!newDataTable.Columns.TryGetValue(dataColumn.Name, out var newDataColumn))
                {
                    return false;
                }

                newTableColumns.Add(newDataColumn);
            }

            // Replace sort columns
            int oldSortInfosCount = SortInfos.Count;
            var columnsToReplace = new List<DataColumn>();
            foreach (var sortInfo in SortInfos)
            {
                var dataColumn = sortInfo.DataColumn;
                // If it is a virtual column it cannot be changed
                if (dataColumn == null) return false;

                if (!newDataTable.Columns.TryGetValue(dataColumn.Name, out var newDataColumn))
                {
                    return false;
                }

                columnsToReplace.Add(newDataColumn);
            }

            for (int i = 0; i < newTableColumns.Count; i++)
            {
                // Replacing by index keeps the column order and the position of each column.
                TableColumns.ReplaceInternal(i, newTableColumns[i]);
            }

            if (columnsToReplace.Count != 0)
            {
                SortInfos.Replace(columnsToReplace);
            }

            // The reference is switched before the sort count comparison below, so a false result
            // from that comparison comes after the change has been made.
            Data.DataTableReference = newDataTable; // This works both for local and external tables.

            // Did we successfully remove any columns/expression columns?
            if (SortInfos.Count != oldSortInfosCount)
            {
                // The data table does not contain the expected columns.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns all expression columns in this TablePlot.
        /// </summary>
        /// <returns></returns>
        internal override IList<IExpressionColumn> GetExpressionColumns()
        {
            if (Data.DataTableReference == null)
            {
                return new List<IExpressionColumn>(); // no need to do any work
            }

            var columns = base.GetExpressionColumns();

            // Keyed by column name; only the first table column with a given name is kept.
            var visibleCols = new Dictionary<string, TableColumn>(TableColumns.Count);
            foreach (var col in TableColumns)
            {
                if (!visibleCols.ContainsKey(col.Name))
                {
                    // if two columns have the same name, only the first one gets counted..
                    visibleCols.Add(col.Name, col);
                }
            }

            var tcc = new QualifiedTypeCheckContext(Data.DataTableReference, null);
            var addedColumns = new HashSet<QualifiedName>();
            foreach (var info in SortInfos)
            {
                // Lookup is by name, so sorting on a column that is not shown adds nothing here,
                // and virtual matches are skipped below.
                if (visibleCols.ContainsKey(info.DataColumn.Name))
                {
                    TableColumn col = visibleCols[info.DataColumn.Name];
                    if (col.DataColumn == null) continue;
                    var qualifiedName = col.DataColumn.QualifiedName;
                    columns.Add(new TablePlotExpressionColumn(qualifiedName, tcc));
                    addedColumns.Add(qualifiedName);
                }
            }

            foreach (var dataColumn in GetAdditionalExpressionColumns(addedColumns))
            {
                columns.Add(dataColumn);
            }

            return columns;
        }

        /// <summary>
        /// Yields external primary key columns only for external tables that have primary keys and
        /// are not in Distinct mode. It adds each yielded name to includedColumns, so the caller's
        /// set is updated as enumeration proceeds, and only as far as the caller iterates.
        /// </summary>
        internal virtual IEnumerable<IExpressionColumn> GetAdditionalExpressionColumns(
            HashSet<QualifiedName> includedColumns)
        {
            if (Data.DataTableReference == null)
            {
                yield break;
            }

            if (Data.DataTableReference.IsExternal && Data.DataTableReference.ExternalPrimaryKeyColumns != null &&
                !Distinct)
            {
                var tcc = new QualifiedTypeCheckContext(Data.DataTableReference, null);

                foreach (var c in Data.DataTableReference.ExternalPrimaryKeyColumns)
                {
                    // Names are qualified with the current table's name so they compare equal to
                    // the qualified names added by GetExpressionColumns.
                    var qualifiedName = new QualifiedName(c.Name, Data.DataTableReference.Name);

                    if (!includedColumns.Contains(qualifiedName))
                    {
                        includedColumns.Add(qualifiedName);
                        yield return new TablePlotExpressionColumn(qualifiedName, tcc);
                    }
                }
            }
        }

        /// <summary>
        /// Covers changes that can alter cell images. These are column items, renderers, widths and
        /// renderer settings, plus the table's implementation columns, column names and row count.
        /// It also covers virtual column properties, producer row values and producer items, the
        /// Distinct, RowHeight and TableFont properties, primary key validity and the
        /// details-on-demand trigger. Filtering and marking are not part of it.
        /// </summary>
        internal Trigger GetImageSeedTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                // Picks up all changes that can invalidate the cell map
                Trigger.CreatePropertyTrigger(TableColumns,
                    TableColumnCollection.PropertyNames.Items, TableColumnCollection.PropertyNames.ValueRenderers,
                    TableColumnCollection.PropertyNames.Widths),
                Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference,
                    dt => Trigger.CreateCompositeTrigger(
                        Trigger.CreateSubTreeTrigger(dt, typeof(DataColumn),
                            DataColumn.PropertyNames.ImplementationColumn),
                        Trigger.CreatePropertyTrigger(dt.Columns,
                            DataColumnCollection.PropertyNames.ColumnNames),
                        Trigger.CreatePropertyTrigger(dt, DataTable.PropertyNames.RowCount)
                    )
                ),
                // Virtual columns
                Trigger.CreateSubTreeTrigger(VirtualColumnProducers, typeof(VirtualColumn),
                    VirtualColumn.PropertyNames.Properties),
                // Virtual column rows
                Trigger.CreateSubTreeTrigger(VirtualColumnProducers, typeof(VirtualColumnProducer),
                    VirtualColumnProducer.PropertyNames.RowValues),
                // Add and remove from producer
                Trigger.CreatePropertyTrigger(VirtualColumnProducers,
                    VirtualColumnProducerCollection.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(this,
                    Visualization.PropertyNames.DataConfiguration, TablePlotBase.PropertyNames.RowHeight,
                    TablePlotBase.PropertyNames.TableFont),
                Trigger.CreateSubTreeTrigger(TableColumns, typeof(ValueRendererSettings),
                    ValueRendererSettings.PropertyNames.Changes),
                GetTablePropertyChangedTriggersChangingImages(this),
                GetDetailsOnDemandTriggerOrNeverTrigger()
            );
        }

        /// <summary>
        /// Forwards to the subclass hook so callers do not depend on the protected core member.
        /// </summary>
        internal Trigger GetDetailsOnDemandTriggerOrNeverTrigger()
        {
            return GetDetailsOnDemandTriggerOrNeverTriggerCore();
        }

        /// <summary>
        /// Cycles sort state for a column header. With addSortColumn, a new column is appended, an
        /// ascending one turns descending and a descending one is removed. Without it, a new or
        /// ascending column becomes the only sort (ascending, then descending), and a descending
        /// one clears all sorting. Example: three single clicks on A give ascending, descending,
        /// none. Virtual columns throw.
        /// </summary>
        internal void SetSortByColumn(TableColumn tableColumn, bool addSortColumn)
        {
            if (tableColumn.DataColumn == null)
            {
                throw ExceptionHelper.Argument("The tableColumn is virtual.");
            }

            TableSortInfo sortInfo;
            if (SortInfos.TryGetSortInfo(tableColumn.DataColumn, out sortInfo))
            {
                if (addSortColumn)
                {
                    // Remove
                    if (sortInfo.SortMode == TablePlotColumnSortMode.Descending)
                    {
                        SortInfos.Remove(sortInfo);
                    }
                    else
                    {
                        // Changes only this sort info, so other columns in a multi-column sort
                        // keep their modes.
                        sortInfo.SortMode = TablePlotColumnSortMode.Descending;
                    }
                }
                else
                {
                    if (sortInfo.SortMode == TablePlotColumnSortMode.Descending)
                    {
                        // Clears every sort, not just this column's.
                        SortInfos.Clear();
                    }
                    // Reverse
                    else
                    {
                        // Set makes this column the only sort and flips it to descending.
                        SortInfos.Set(tableColumn.DataColumn, TablePlotColumnSortMode.Descending);
                    }
                }
            }
            else
            {
                if (addSortColumn)
                {
                    SortInfos.Add(tableColumn.DataColumn);
                }
                else
                {
                    // Only sort by this column
                    SortInfos.Set(tableColumn.DataColumn, TablePlotColumnSortMode.Ascending);
                }
            }
        }

        /// <summary>
        /// Gets the default visualization name for this visualization.
        /// </summary>
        /// <returns>The default visualization name.</returns>
        protected override string GenerateAutoTitleCore()
        {
            bool isSubSetOfColumns = false;
            if (Data.DataTableReference != null)
            {
                isSubSetOfColumns = (Data.DataTableReference.Columns.Count > TableColumns.Count);
            }

            if (isSubSetOfColumns == false)
            {
                //currently not adding row identifier to titles so everything looks as this..
                return Resources.TableDefaultDynamicTitle;
            }
            else if (TableColumns.Count == 1)
            {
                return Resources.TablePlotBaseAutoTitleSingleColumn;
            }
            else
            {
                // The count is formatted with the current culture.
                return String.Format(CultureInfo.CurrentCulture, Resources.TablePlotBaseAutoTitleSubsetOfColumns,
                    TableColumns.Count);
            }
        }

        /// <summary>
        /// Adds the auto title trigger for the Visualization.
        /// </summary>
        protected override void AddAutoTitleTrigger(Collection<Trigger> triggers)
        {
            // The auto title is recomputed when items in the table column collection change.
            triggers.Add(Trigger.CreateSubTreeTrigger(TableColumns, typeof(TableColumnCollection),
                TableColumnCollection.PropertyNames.Items));
        }

        /// <summary>
        /// Gets the render trigger for the visualization.
        /// </summary>
        /// <returns>The render trigger for the visualization.</returns>
        protected override Trigger GetRenderTriggerCore()
        {
            Trigger appearanceTrigger = AppearanceTrigger;
            Trigger filteringTrigger = Data.FilteringTrigger;
            Trigger markingTrigger = Data.MarkingTrigger;
            
            // Listens to the CellMap runtime property itself, so whatever invalidates the cell map
            // also triggers a render.
            Trigger cellMapTrigger =
                Trigger.CreatePropertyTrigger(this, PropertyNames.CellMap);

            Trigger virtualColumnsTrigger =
                Trigger.CreatePropertyTrigger(VirtualColumnProducers,
                    VirtualColumnProducerCollection.PropertyNames.Items);

            // We also need to listen to similar changes as the cell map because we use the settings also
            // for sizing
            Trigger imageSizeHintTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(TableColumns,
                    TableColumnCollection.PropertyNames.ValueRenderers),
                Trigger.CreateSubTreeTrigger(TableColumns, typeof(ValueRendererSettings),
                    ValueRendererSettings.PropertyNames.Changes)
            );
            Trigger tablePropertyChangedTriggersChangingImages = GetTablePropertyChangedTriggersChangingImages((TablePlotBase) this);
            Trigger detailsOnDemandTriggerOrNeverTrigger = GetDetailsOnDemandTriggerOrNeverTrigger();
            Trigger dataTableReferenceTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(Data,
                VisualizationData.PropertyNames.DataTableReference, node =>
                    Trigger.CreatePropertyTrigger(node, DataTable.PropertyNames.RowCount));

            Trigger rendering = Trigger.CreateCompositeTrigger(appearanceTrigger, cellMapTrigger,
                virtualColumnsTrigger, imageSizeHintTrigger, detailsOnDemandTriggerOrNeverTrigger,
                tablePropertyChangedTriggersChangingImages, dataTableReferenceTrigger);
            
            // Changed selections, filters
            Trigger tablePropertyChangedTriggerNotChangingImages = GetTablePropertyChangedTriggerNotChangingImages((TablePlotBase) this);
            Trigger markingFilteringDocumentTrigger = Trigger.CreateCompositeTrigger(
                tablePropertyChangedTriggerNotChangingImages, markingTrigger, filteringTrigger);
            
            // For adherence
            Trigger plotDataModelColumns = Trigger.CreateSubTreeTrigger(
                PlotDataModel, typeof(DataView2), DataView2.PropertyNames.Columns);
            return Trigger.CreateCompositeTrigger(rendering, markingFilteringDocumentTrigger, plotDataModelColumns);
        }

        /// <summary>
        /// Performs auto configure of column headers and settings.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            using (Timing.BeginBlock("TablePlotBase.AutoConfigureCore"))
            {
                using (Timing.BeginBlock("First part"))
                {
                    if (TypeId == VisualTypeIdentifiers.DetailsOnDemandTable)
                    {
                        this.Data.UseActiveFiltering = false;
                        if (this.Data.Filterings.Count == 0)
                        {
                            //add default marking
                            this.Data.Filterings.Add(DataManager.Markings.DefaultMarkingReference);
                            // Cleared only in the branch that just added the default marking as a
                            // filtering.
                            this.Data.MarkingReference = null;
                        }
                    }
                }

                base.AutoConfigureCore();
                //remove user defined filtering rules...
                FilterRuleCollection filterRules;
                // Filter rules are cleared only when the plot has a rule collection.
                if (TryGetFilterRules(out filterRules))
                {
                    filterRules.Clear();
                }

                using (Timing.BeginBlock("Second part"))
                {
                    var dataView = Data.DataTableReference;
                    if (dataView != null)
                    {
                        // The subtask is sized by the table's column count.
                        ProgressService.CurrentProgress.ExecuteSubtask(
                            Resources.ProgressTitle_TablePlotAutoConfigure, dataView.Columns.Count,
                            new SimpleDeterminateProgressFormatter(Resources.Progress_TablePlotAutoConfigure),
                            () => InternalTransaction(() =>
                                {
                                    using (Timing.BeginBlock("Add column to visible collection."))
                                    {
                                        // Remove columns not belonging to the current table
                                        TableColumns.Clear();
                                        SortInfos.Clear();
                                        var columnsToRemove = new List<TableColumn>();
                                        foreach (var tableColumn in TableColumns)
                                        {
                                            DataColumn col = tableColumn.DataColumn;
                                            // If it is a virtual column it cannot be deleted
                                            if (col != null &&
                                                col.Context.GetAncestor<DataTable>() != dataView)
                                            {
                                                columnsToRemove.Add(tableColumn);
                                            }
                                        }

                                        foreach (TableColumn tableColumn in columnsToRemove)
                                        {
                                            TableColumns.Remove(tableColumn);
                                        }

                                        // Sources that need manually added columns are left with
                                        // no table columns after the clear above.
                                        if (!dataView.Capabilites.ManuallyAddTablePlotColumns)
                                        {
                                            ValueRendererRegistry valueRendererRegistry =
                                                Context.GetService<ValueRendererRegistry>();
                                            var preferenceManager = Context.GetService<PreferenceManager>();
                                            // Passing false excludes Mask columns, and hierarchy
                                            // or invisible columns are always skipped by
                                            // AddAndConfigureColumns.
                                            AddAndConfigureColumns(valueRendererRegistry, preferenceManager,
                                                dataView.Columns.ToList(), false);

                                            // Virtual columns are appended after all data columns,
                                            // one at a time.
                                            var virtualColumns = VirtualColumnProducers.GetVirtualColums();
                                            foreach (var virtualColumn in virtualColumns)
                                            {
                                                AddAndConfigureColumn(valueRendererRegistry, preferenceManager, virtualColumn);
                                            }
                                        }
                                    }
                                }
                            )
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Adds the column with the link renderer, then reads back the column at the last index as
        /// the one just added and lets its link settings configure themselves from it.
        /// </summary>
        private void AddColumnWithLinkTemplate(DataColumn column)
        {
            TableColumns.AddInternal(column, ValueRendererTypeIdentifiers.LinkRenderer);
            var tableColumn = TableColumns[TableColumns.Count - 1];
            var linkSettings = tableColumn.ValueRendererSettings as LinkValueRendererSettings;
            if (linkSettings != null)
            {
                linkSettings.AutoConfigure(tableColumn);
            }
        }

        /// <summary>
        /// Asks the registry for a renderer factory from the column's properties. A found default
        /// renderer combined with a non-empty LinkTemplate property becomes a link column;
        /// otherwise the found renderer is used. With no factory, a link template still gives a
        /// link column, and anything else is added plain.
        /// </summary>
        internal void AddAndConfigureColumn(ValueRendererRegistry registry, PreferenceManager preferenceManager,
            DataColumn column)
        {
            ValueRendererSettings settings;
            var renderer = registry.FindFactory(new DataValueProperties(column.Properties), preferenceManager,
                out settings); //try to find based on external properties .. hehe external hook
            if (renderer != null)
            {
                var linkTemplate = column.Properties.GetProperty("LinkTemplate") as string;
                if (!string.IsNullOrEmpty(linkTemplate) &&
                    renderer.TypeId == ValueRendererTypeIdentifiers.DefaultRenderer)
                {
                    //renderer is rather the default one - and there is a link template so lets use the LinkValueRenderer
                    AddColumnWithLinkTemplate(column);
                }
                else
                {
                    TableColumns.AddInternal(column, renderer.TypeId);
                }

                // This runs on the link path too, so non-null registry settings are set after
                // AddColumnWithLinkTemplate has configured the link settings.
                if (settings != null)
                {
                    TableColumns.SetValueRendererSettings(column, settings);
                }
            }
            
            
            else
            {
                // add a default
                var linkTemplate = column.Properties.GetProperty("LinkTemplate") as string;
                if (!string.IsNullOrEmpty(linkTemplate))
                {
                    AddColumnWithLinkTemplate(column);
                }
                else
                {
                    TableColumns.AddInternal(column);
                }
            }
        }

        /// <summary>
        /// Virtual-column variant: the same registry lookup, without any link template handling.
        /// </summary>
        internal void AddAndConfigureColumn(ValueRendererRegistry registry, PreferenceManager preferenceManager,
            VirtualColumn column)
        {
            ValueRendererSettings settings;
            var renderer = registry.FindFactory(new DataValueProperties(column.Properties), preferenceManager,
                out settings); //try to find based on external properties .. hehe external hook
            if (renderer != null)
            {
                TableColumns.AddInternal(column, renderer.TypeId);
                if (settings != null)
                {
                    TableColumns.SetValueRendererSettings(column, settings);
                }
            }
            else
            {
                TableColumns.AddInternal(column);
            }
        }

        /// <summary>
        /// Re-add columns of a table to support value renderers. This requires table column re-configuration.
        /// Used also when we swap table so that value renderer registried explicitly made per column is taken care of.
        /// </summary>
        /// <param name="registry"></param>
        /// <param name="preferenceManager"></param>
        /// <param name="columns"></param>
        /// <param name="allowMaskColumnType"></param>
        internal void AddAndConfigureColumns(ValueRendererRegistry registry, PreferenceManager preferenceManager,
            IList<DataColumn> columns, bool allowMaskColumnType = false)
        {
            var tableColSettings = new List<Pair<DataColumn, ValueRendererSettings>>();
            var links = new List<Pair<LinkValueRendererSettings, string>>();
            var linkFactory = new LinkValueRendererFactory();
            bool atLeastOneGeneratesImages = false;
            var processedColumns = new ChunkedList<DataColumn>();
            foreach (var column in columns)
            {
                const DataColumnType maskingIdColumn = DataColumnType.Mask;
                // Hierarchy columns, Mask columns (unless allowMaskColumnType) and invisible
                // columns are skipped and never reach processedColumns.
                if (column.IsHierarchyColumn) continue;
                if (!allowMaskColumnType && column.Properties.ColumnType == maskingIdColumn) continue;
                if (!column.Visible) continue;

                processedColumns.Add(column);

                string linkTemplate = column.Properties.GetProperty("LinkTemplate") as string;
                LinkValueRendererSettings linkSettings = null;

                ValueRendererSettings settings;
                var renderer = registry.FindFactory(new DataValueProperties(column.Properties), preferenceManager,
                    out settings); //try to find based on external properties ..
                if (renderer != null)
                {
                    // Registry-supplied settings are stored as a duplicate rather than as the
                    // returned instance, and only when they are not default settings.
                    if (settings != null)
                    {
                        // We don't need to store default settings, but it also doesn't hurt
                        if (!(settings is DefaultValueRendererSettings))
                        {
                            tableColSettings.Add(new Pair<DataColumn, ValueRendererSettings>(column, settings.Duplicate()));
                        }
                    }
                    else
                    {
                        // Without registry settings, the default renderer plus a link template
                        // becomes link settings; any other renderer creates its own settings.
                        if (renderer.TypeId.Equals(ValueRendererTypeIdentifiers.DefaultRenderer) &&
                            !string.IsNullOrEmpty(linkTemplate))
                        {
                            // renderer is the default one and there is a link template so lets use the LinkValueRenderer.
                            // Duplicate method in LinkValueRenderer.AddAndConfigureColumn.
                            linkSettings = (LinkValueRendererSettings) linkFactory.CreateRendererSettings();
                            tableColSettings.Add(
                                new Pair<DataColumn, ValueRendererSettings>(column, (LinkValueRendererSettings) linkSettings));
                            links.Add(new Pair<LinkValueRendererSettings, string>(linkSettings, linkTemplate));
                        }
                        else
                        {
                            settings = renderer.CreateRendererSettings();
                            if (!(settings is DefaultValueRendererSettings))
                            {
                                tableColSettings.Add(new Pair<DataColumn, ValueRendererSettings>(column, settings));
                            }

                            // When a renderer's own settings are link settings, they are queued
                            // with whatever template the column has.
                            if (settings is LinkValueRendererSettings linkSettings2)
                            {
                                links.Add(new Pair<LinkValueRendererSettings, string>(linkSettings2, linkTemplate));
                            }
                        }

                        // Only settings created in this no-registry-settings branch are checked
                        // for GeneratesImages.
                        if (settings != null && settings.GeneratesImages)
                        {
                            atLeastOneGeneratesImages = true;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(linkTemplate))
                {
                    // renderer is the default one and there is a link template so lets use the LinkValueRenderer
                    // Duplicate method in LinkValueRenderer.AddAndConfigureColumn
                    linkSettings = (LinkValueRendererSettings) linkFactory.CreateRendererSettings();
                    tableColSettings.Add(new Pair<DataColumn, ValueRendererSettings>(column, linkSettings));
                    links.Add(new Pair<LinkValueRendererSettings, string>(linkSettings, linkTemplate));
                }
            }

            // Store value renderer settings separately to avoid "change others" updates to sync in ValueRendererMenuItem
            TableColumns.AddRangeInternal(processedColumns, tableColSettings);
            // Only the default height of 1 is raised; any height the user already changed is left
            // alone. Example: one image column at height 1 gives height 4.
            if (atLeastOneGeneratesImages && RowHeight == 1)
            {
                // The default value 1 generates too small pixel rows, then increase the height instead of the separate rendering of each image.
                RowHeight = 4;
            }

            // Templates are assigned only after AddRangeInternal has placed the settings in the
            // collection.
            foreach (var pair in links)
            {
                pair.First.LinkTemplate = pair.Second;
            }
        }

        /// <summary>
        /// Reading this computes the cell map through CellMapCompute when it is stale and returns
        /// the cached map otherwise.
        /// </summary>
        internal TablePlotCellMap CellMap => cellMap.Value;

        /// <summary>
        /// Gets the value cells of <paramref name="range"/> (cell rows counted from 0), row by row.
        /// </summary>
        internal IEnumerable<TablePlotCell> GetCells(CellRange range, AdditionalCellInformation additionalCellInformation)
        {
            // Delegates to the cell map type, which enumerates the range row by row.
            return TablePlotCellMap.GetCells(this, range, additionalCellInformation);
        }

        /// <summary>
        /// Draws cell contents to a char TAB text stream.
        /// </summary>
        /// <param name="writer">TextWriter</param>
        /// <remarks>Only the currently visible rows are exported by default.</remarks>
        [ApiVersion("2.0.3")]
        public void ExportText(TextWriter writer)
        {
            Robustness.ValidateArgumentNotNull("writer", writer);
            // Column and row counts come from the cell map, which computes it if needed.
            int colCount = CellMap.ColCount;
            int rowCount = CellMap.RowCount;

            var formatter = new ExcelFormatter(DataType.String.InvariantFormatter, '\t');

            for (int i = 0; i < colCount; i++)
            {
                writer.Write(TableColumns[i].Name);
                if (i + 1 < colCount)
                    writer.Write('\t');
            }

            writer.Write("\r\n");

            if (rowCount > 0 && colCount > 0)
            {
                // The range corners are inclusive, from cell 0,0 to the last row and column.
                var range = new CellRange(0, 0, rowCount - 1, colCount - 1);
                foreach (var cell in TablePlotCellMap.GetCells(this, range, AdditionalCellInformation.FormattedValue))
                {
                    string value = cell.GetFormattedValue();
                    var formatted = formatter.Format(value);
                    writer.Write(formatted);
                    // Row ends are detected from each cell's column index, so the cells must
                    // arrive row by row as GetCells yields them.
                    if (cell.ColIndex + 1 < colCount)
                        writer.Write('\t');
                    else
                        writer.Write("\r\n");
                }
            }

            // The writer is flushed but not closed; the caller keeps ownership.
            writer.Flush();
        }


        /// <summary>
        /// Does nothing when there is no table or no marking; otherwise clears that marking for the
        /// current table.
        /// </summary>
        internal void ClearMarkedRows()
        {
            DataTable dt = Data.DataTableReference;
            DataMarkingSelection selection = Data.MarkingReference;
            if (dt == null || selection == null)
            {
                return;
            }

            selection.ClearMarking(dt);
        }

        /// <summary>
        /// Does nothing without a table; otherwise clears the highlight for it.
        /// </summary>
        internal void ClearHighlight()
        {
            DataTable dt = Data.DataTableReference;
            if (dt == null) return;
            Data.Highlighting.ClearHighlight(dt);
        }

        /// <summary>
        /// Builds a one-row highlight: an IndexSet sized to the view's row count with only that row
        /// set, made read-only, then turned into a symbolic selection. A missing view or an
        /// out-of-range row gives null. Example: row 5 in a 3-row view returns null.
        /// </summary>
        private static Visualization.HighlightOperation CreatHiglightOperation(Visualization plot, int row)
        {
            var view = plot.PlotDataModel.View;
            if (view == null) return null;

            int rowCount = view.GetRowCount();
            if (row < 0 || row >= rowCount) return null;

            var indexSet = new IndexSet(rowCount, false);
            indexSet[row] = true;
            indexSet.SetReadOnly();

            var selection = plot.CreateSymbolicSelectionForHighlight(view, indexSet, plot.DataConfiguration);
            return new Visualization.HighlightOperation(plot.Data.DataTableReference, selection);
        }

        /// <summary>
        /// Builds the operation while reading either the snapshot or the live document, then
        /// applies it with whichever one was used; a null operation leaves the highlight unchanged.
        /// </summary>
        internal void SetHighlight(int row, Snapshot<DetailsOnDemandTablePlot> snapshot)
        {
            Visualization.HighlightOperation operation = null;
            var snapshotUsed = ReadSnapshotOrLive(snapshot, vis =>
            {
                operation = CreatHiglightOperation(vis, row);
            });
            operation?.Apply(this, snapshotUsed);
        }

        /// <summary>
        /// Same as the details-on-demand overload, for TablePlot snapshots.
        /// </summary>
        internal void SetHighlight(int row, Snapshot<TablePlot> snapshot)
        {
            Visualization.HighlightOperation operation = null;
            var snapshotUsed = ReadSnapshotOrLive(snapshot, vis =>
            {
                operation = CreatHiglightOperation(vis, row);
            });
            operation?.Apply(this, snapshotUsed);
        }

        /// <summary>
        /// Preview rendering fills the rectangle white first, even when there is no ancestor
        /// Visual. Without a Visual nothing else is drawn. Otherwise a layout is built and rendered
        /// through a TableExporter at the rounded bounds.
        /// </summary>
        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle,
            RenderPurpose renderPurpose)
        {
            var visual = Context.GetAncestor<Visual>();

            if (renderPurpose == RenderPurpose.Preview)
            {
                // Use some other color that indicates that it has no visual?
                graphics.FillRectangle(SfBrushes.White, layoutRectangle);
            }

            if (visual == null)
            {
                return;
            }

            using (var asyncRenderingHelper = new AsyncRenderingHelper())
            {
                var tableLayout = CreateLayoutInternalCore(asyncRenderingHelper);
                Export.PrintAndExportHelper.GraphicsExportContext graphicsExportContext =
                    new Export.PrintAndExportHelper.GraphicsExportContext(graphics);
                // Rectangle.Round rounds each coordinate and size to the nearest integer.
                Rectangle bounds = Rectangle.Round(layoutRectangle);
                using (var tableExporter = new Export.PrintAndExportHelper.TableExporter(graphicsExportContext, visual,
                           tableLayout, bounds.Size, Legend, false, asyncRenderingHelper, tableLayout.PlotMessages))
                {
                    // Rendering happens inside both using blocks, so the exporter and the async
                    // helper are disposed only after drawing finishes.
                    tableExporter.Render(graphics, bounds, 0, false);
                }
            }
        }

        /// <summary>
        /// No plot details are generated for tabular visualizations.
        /// </summary>
        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            //raw data plot does not need any plot details... yet :)
        }

        /// <summary>
        /// Yields the base configurable properties first, then header height and cell borders.
        /// </summary>
        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (var item in base.GetConfigurableProperties())
            {
                yield return item;
            }

            yield return HeaderHeightConfiguration.Create(this);
            yield return TablePlotCellBordersConfiguration.Create(this);
        }

        /// <summary>
        /// Answers IVirtualColumnInputProvider requests with this plot; all other service types go
        /// to the base.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IVirtualColumnInputProvider))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        #region IVirtualColumnInputProvider Members

        /// <summary>
        /// Yields the current table's columns first, then the virtual columns of producers that do
        /// not depend on the given producer, skipping the producer itself. Because this is an
        /// iterator, a dependency cycle throws during enumeration, after the table columns have
        /// been yielded.
        /// </summary>
        IEnumerable<IRowValueProvider> IVirtualColumnInputProvider.GetAvailableColumns(VirtualColumnProducer producer)
        {
            //Columns that belong to the datatable
            if (Data != null && Data.DataTableReference != null)
            {
                foreach (var column in Data.DataTableReference.Columns)
                {
                    yield return column;
                }
            }

            var producers = VirtualColumnProducers;
            //All virtual columns that are before the one where the click took place.
            // First cross reference
            List<VirtualColumnProducer> sortedProducers = null;
            // Only producers that do not depend on the given producer, directly or through
            // others, are offered as inputs. A cycle throws instead of returning a partial list.
            if (!TopologicalSort.GetNonDependents(producer, producers, vp => vp.GetDependencies(),
                    ref sortedProducers))
            {
                throw ExceptionHelper.InvalidOperation("There is a circular reference in the virtual column producers");
            }

            // The order follows the topological sort, so each producer comes after those it
            // depends on.
            foreach (var p in sortedProducers)
            {
                if (p.Equals(producer))
                    continue;
                foreach (var virtualColumn in p.Columns)
                {
                    yield return virtualColumn;
                }
            }
        }

        /// <summary>
        /// Filters the available columns by signature, so the same dependency rules and cycle
        /// exception apply.
        /// </summary>
        IEnumerable<IRowValueProvider> IVirtualColumnInputProvider.GetSelectedProviders(VirtualColumnProducer producer,
            IImmutableSet<DataColumnSignature> selectedSignatures)
        {
            foreach (var col in ((IVirtualColumnInputProvider) this).GetAvailableColumns(producer))
                if (VirtualColumnProducer.Contains(selectedSignatures, col.DataColumnSignature))
                    yield return col;
        }

        /// <summary>
        /// Fires when the table's column items, the producer collection or any producer's column
        /// collection changes, which are the inputs of GetAvailableColumns.
        /// </summary>
        Trigger IVirtualColumnInputProvider.AvailableColumnsTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                //The data column collection
                Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference,
                    dt => Trigger.CreatePropertyTrigger(dt.Columns, DataColumnCollection.PropertyNames.Items)),
                //Change of the collection
                Trigger.CreatePropertyTrigger(VirtualColumnProducers,
                    VirtualColumnProducerCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(VirtualColumnProducers, typeof(VirtualColumnCollection),
                    VirtualColumnCollection.PropertyNames.Items)
            );
        }

        /// <summary>
        /// Collects names case-insensitively from the table and from every other producer, ignoring
        /// dependencies, unlike GetAvailableColumns. Example: Sales and SALES count once.
        /// </summary>
        IEnumerable<string> IVirtualColumnInputProvider.GetColumnNames(VirtualColumnProducer producer)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Data != null && Data.DataTableReference != null)
            {
                foreach (var columnName in Data.DataTableReference.Columns.ColumnNames)
                {
                    names.Add(columnName);
                }
            }

            foreach (VirtualColumnProducer p in VirtualColumnProducers)
            {
                if (p.Equals(producer))
                    continue;
                foreach (VirtualColumn column in p.Columns)
                {
                    names.Add(column.Name);
                }
            }

            return names;
        }

        #endregion

        /// <summary>
        /// Returns a reader over the named columns, optionally limited to marked rows.
        /// </summary>
        internal DataRowReader CreateRowReaderForExport(IEnumerable<string> columnNames, bool onlyMarked)
        {
            return new TablePlotDataRowReader(this, columnNames, onlyMarked);
        }

        /// <summary>
        /// Exports through a data writer that must support writing from a reader, or NotSupported
        /// is thrown. Data view evaluation on the application thread is suppressed while the reader
        /// over the table column names is consumed. Invariant formatting is accepted only for the
        /// spreadsheet writer.
        /// </summary>
        void IExportableTabularVisualization.ExportDataByTypeIdentifier(TypeIdentifier typeIdentifier,
            Stream outputStream, bool useInvariantFormatter, bool onlyMarked)
        {
            var writer = Context.GetService<DataManager>().CreateDataWriter(typeIdentifier);
            if (writer == null || !writer.CanWriteFromReader)
                throw ExceptionHelper.NotSupported(
                    "The writer with typeidentifier {0} cannot write from reader.",
                    new object[] {typeIdentifier.DisplayName});

            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                using (var reader = CreateRowReaderForExport(GetColumnNames(), onlyMarked))
                {
                    if (useInvariantFormatter)
                    {
                        // Temporary implementation.
                        // We can't set the formatters via the ReaderInfo built-in the writer due to a bug.
                        // To avoid changing APIs and configurations of the writers, for now the TablePlot (the only client that requested
                        // this functionality as of now) handles this via the extended "invariant formatter" API.
                        var formattedExcelWriter = writer as SpreadsheetDataWriter;
                        if (formattedExcelWriter == null)
                            throw ExceptionHelper.NotSupported(
                                "For invariantForatter, only {0} is supported. The method was called with type identifier: {1}",
                                new object[]
                                {
                                    DataWriterTypeIdentifiers.SpreadsheetDataWriter, typeIdentifier.DisplayName
                                });
                        var formatters = new Dictionary<string, IDataFormatter>();
                        foreach (var col in TableColumns)
                        {
                            // Formatter keys are column names, and Dictionary.Add throws if two
                            // table columns share a name.
                            formatters.Add(col.Name,
                                col
                                    .DataType
                                    .Formatter);
                        }

                        formattedExcelWriter.DefinedFormatters = formatters;
                    }

                    // The writer consumes the reader inside the using block, so the reader is
                    // disposed only after writing ends.
                    writer.Write(outputStream, reader);
                }
            }
        }

        /// <summary>
        /// Export is offered only when enabled and at least one table column exists.
        /// </summary>
        bool IExportableTabularVisualization.EnableDataExport => ExportDataEnabledInternal && TableColumns.Count > 0;

        /// <summary>
        /// Invariant-formatted export is always advertised for this visualization.
        /// </summary>
        bool IExportableTabularVisualization.SupportInvariantFormattedExport => true;

        /// <summary>
        /// Lazily yields table column names in display order for the export reader.
        /// </summary>
        private IEnumerable<string> GetColumnNames()
        {
            foreach (var tableColumn in TableColumns)
            {
                yield return tableColumn.Name;
            }
        }

        /// <summary>
        /// Reports whether the cell map has a computed value, without triggering a computation.
        /// </summary>
        internal bool IsCellMapEvaluated()
        {
            return cellMap.IsEvaluated;
        }

        /// <summary>
        /// Reports whether the cell map is computed and still valid for the live document.
        /// </summary>
        internal bool IsCellMapEvaluatedAndValidInLive()
        {
            return cellMap.IsEvaluatedAndValidInLive;
        }

        /// <summary>
        ///  Gets the maximum number of rows of data to be extracted from an external data.
        /// </summary>
        [ProtectedAttribute]
        internal virtual int GetMaxNumberOfRowsForExternalData(DataTable dataTable)
        {
            return Context.GetService<DataImportSettings>().GetExternalDataTablePlotLimit(dataTable);
        }

        /// <summary>
        /// Layout flags and marking color that change the drawn table without changing cell images.
        /// </summary>
        private static Trigger GetTablePropertyChangedTriggerNotChangingImages<TModel>(TModel model) where TModel : TablePlotBase
        {
            List<Trigger> triggerList = new List<Trigger>();
            triggerList.Add(Trigger.CreatePropertyTrigger(model, PropertyNames.FrozenCount, PropertyNames.HeaderHeight,
                PropertyNames.WrapCellText, PropertyNames.WrapHeaderText, PropertyNames.CellBorderStyle));
            triggerList.Add(Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(model.Data,
                VisualizationData.PropertyNames.MarkingReference, DataMarkingSelection.PropertyNames.Color));
            return Trigger.CreateCompositeTrigger(triggerList.ToArray());
        }

        /// <summary>
        /// Font, row height and the current table's primary key validity, which do change cell
        /// images.
        /// </summary>
        private static Trigger GetTablePropertyChangedTriggersChangingImages<TModel>(TModel model) where TModel : TablePlotBase
        {
            List<Trigger> triggerList = new List<Trigger>();
            triggerList.Add(Trigger.CreatePropertyTrigger(model, PropertyNames.TableFont, PropertyNames.RowHeight));
            // A never trigger is used when there is no table reference.
            Trigger dataTableReferenceTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(model.Data, VisualizationData.PropertyNames.DataTableReference, table => model.Data.DataTableReference != null ? Trigger.CreatePropertyTrigger(model.Data.DataTableReference, (PropertyName) DataTable.PropertyNames.HasValidPrimaryKey) : Trigger.NeverTrigger);
            triggerList.Add(dataTableReferenceTrigger);
            return Trigger.CreateCompositeTrigger(triggerList.ToArray());
        }

        #region Performance

        /// <summary>
        /// Each rebuild increments the table cell map performance counter and then constructs a
        /// fresh map for the node.
        /// </summary>
        private static readonly StatelessPropertyComputer<TablePlotCellMap> CellMapCompute =
            node =>
            {
                CorePerformanceCounters.Visualization.IncreaseTablePlotCellMapCount();
                return new TablePlotCellMap((TablePlotBase) node);
            };

        #endregion

        /// <summary>
        /// Contains the property names of <see cref="TablePlotBase"/> undoable properties.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : Visualization.PropertyNames
        {
            [ApiVersion("2.0")]
            public static readonly PropertyName FrozenCount = CreatePropertyName("FrozenCount");

            [ApiVersion("2.0")]
            public static readonly PropertyName HeaderHeight = CreatePropertyName("HeaderHeight");

            [ApiVersion("2.0")]
            public static readonly PropertyName RowHeight = CreatePropertyName("RowHeight");

            [ApiVersion("2.0")]
            public static readonly PropertyName CellBorderStyle = CreatePropertyName("CellBorderStyle");

            /// <summary>
            /// Obsolete public name kept for compatibility; the persisted collection uses the
            /// private SortedColumns name.
            /// </summary>
            [ApiVersion("2.0")]
            [Obsolete("This property will never change"), EditorBrowsable(EditorBrowsableState.Never)]
            public static readonly PropertyName SortedColumns = CreatePropertyName("SortedColumns");

            [ApiVersion("2.0")]
            public static readonly PropertyName TableFont = new FontPropertyName("TableFont", FontCategory.TableText);

            [ApiVersion("4.0.0")]
            public static readonly PropertyName TableHeaderFont =
                new FontPropertyName("TableHeaderFont", FontCategory.TableHeader);

            [ApiVersion("2.0")]
            public static readonly PropertyName WrapCellText = CreatePropertyName("WrapCellText");

            [ApiVersion("2.0")]
            public static readonly PropertyName WrapHeaderText = CreatePropertyName("WrapHeaderText");

            [ApiVersion("2.0")]
            public static readonly PropertyName AutoAddNewColumns = CreatePropertyName("AutoAddNewColumns");
       
            /// <summary>
            /// Internal name of the Distinct flag, also watched by the cell map and plot-data
            /// triggers.
            /// </summary>
            internal static readonly PropertyName Distinct = CreatePropertyName("Distinct");

            internal static readonly PropertyName HideGeneralPropertyPage =
                CreatePropertyName("HideGeneralPropertyPage");

            /// <summary>
            /// Name of the runtime cell map property, watched by the render trigger.
            /// </summary>
            internal static readonly PropertyName CellMap = CreatePropertyName("CellMap");

            internal static readonly PropertyName ExportDataEnabled = CreatePropertyName("ExportDataEnabled");

            /// <summary>
            /// Compared directly in the invalidation override to skip scroll-only changes.
            /// </summary>
            internal static readonly PropertyName ScrollbarPosition = CreatePropertyName("ScrollbarPosition");
        }

        /// <summary>
        /// Defines the border style of the table/pivot grid cells.
        /// </summary>
        [Serializable]
        [ApiVersion("2.0")]
        [PersistenceVersion(2)]
        public enum BorderStyle
        {
            /// <summary>
            /// Solid borders
            /// </summary>
            [ApiVersion("2.0")] Solid = 0,

            /// <summary>
            /// No borders
            /// </summary>
            [ApiVersion("2.0")] None = 1
        }

        /// <summary>
        /// Contains additional hidden property names use internally
        /// </summary>
        private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Names under which the read-only collections are registered and persisted; Columns
            /// and SortedColumns back the obsolete collections.
            /// </summary>
            public static readonly PropertyName SortedColumns = CreatePropertyName("SortedColumns");

            public static readonly PropertyName Columns = CreatePropertyName("Columns");
            public static readonly PropertyName TableColumns = CreatePropertyName("TableColumns");
            public static readonly PropertyName SortInfos = CreatePropertyName("SortInfos");

            public static readonly PropertyName VirtualColumnProducers = CreatePropertyName("VirtualColumnProducers");
        }
    }
}
