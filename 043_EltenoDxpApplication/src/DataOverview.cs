/*
 * Keeps per-view state for a data panel's single-column overview and runs the queries that
 * describe that column's values. The table plot and the hierarchy expansion state are stored in
 * dictionaries keyed by the id of DocumentView.Current, so each view has its own copy, while the
 * values mode is one shared undoable property. Static helpers query the column's table: for an
 * external table they go through ExecuteViewQuery and wrap the view handle in cursors, otherwise
 * they run a DataRowCursor2 over the query text. These helpers return category counts, formatted
 * aggregate measures and histogram bin counts. Event handlers registered in
 * DeclareInternalEventHandlers call SyncTablePlot when the selection, the columns or the values
 * mode change, and they clear the expansion state when hierarchies change. Nearly everything acts
 * only when exactly one visible column is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// The data for the data panel.
    /// </summary>
    /// <remarks>
    /// The data that the data panel displays is either a histogram (for numeric columns) 
    /// or categorical data.
    /// 
    /// Only one column is displayed at a time - the column that is currently selected in the
    /// data panel.
    /// </remarks>
    /// <see cref="Elteno.Dxp.Application.DataPanel"/>
    [Serializable]
    [PersistenceVersion(38, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
    [PersistenceCompatibilityFieldAdded(24, 0, "EditTableModeWidth", typeof(int))]
    [PersistenceCompatibilityFieldRemoved(36, 0, "EditTableModeWidth", typeof(int))]
    [PersistenceCompatibilityFieldRemoved(36, 0, "ColumnModeWidth", typeof(int))]
    [PersistenceCompatibilityFieldRemoved(36, 0, "TableModeWidth", typeof(int))]
    [PersistenceCompatibilityFieldRemoved(38, 0, "TablePlot", typeof(TablePlot))]
    [PersistenceCompatibilityFieldAdded(38, 0, "TablePlots", typeof(DataOverviewTablePlots))]
    [ExcludeSubtreeFromState]
    internal sealed class DataOverview : DocumentNode
    {
        /// <summary>
        /// Chooses whether the overview table shows every row or only distinct rows; SyncTablePlot
        /// turns Unique into the plot's Distinct flag.
        /// </summary>
        [NotPersisted]
        internal enum ColumnValuesMode
        {
            All = 0,
            Unique = 1
        }

        /// <summary>
        /// Starts as All; GetTablePlotTrigger watches it, so changing it re-runs SyncTablePlot.
        /// </summary>
        private readonly UndoableViewProperty<ColumnValuesMode> valuesMode;
        /// <summary>
        /// Maps a document view id to that view's table plot; read and written only through the
        /// TablePlot property.
        /// </summary>
        private readonly DataOverviewTablePlots tablePlots;
        /// <summary>
        /// Maps a document view id to that view's expanded-node state; read and written only
        /// through DataOverviewHierarchy.
        /// </summary>
        private readonly DataOverviewHierarchies dataOverviewHierarchies;

        /// <summary>
        /// Creates empty per-view dictionaries and sets the values mode to All.
        /// </summary>
        internal DataOverview()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.TablePlots, new DataOverviewTablePlots(), out tablePlots);
            CreateReadOnlyProperty(PrivatePropertyNames.DataOverviewHierarchies, new DataOverviewHierarchies(), out dataOverviewHierarchies);
            CreateProperty(PrivatePropertyNames.ValuesMode, out valuesMode, ColumnValuesMode.All);
        }

        /// <summary>
        /// The two branches mirror GetObjectData: stored state is read back only for
        /// non-persistence serialization, and for persistence serialization the node starts with
        /// the same defaults as a new instance.
        /// </summary>
        private DataOverview(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (!context.IsPersistenceSerialization())
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TablePlots, out tablePlots);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataOverviewHierarchies, out dataOverviewHierarchies);
                DeserializeProperty(info, context, PrivatePropertyNames.ValuesMode, out valuesMode);
            }
            else
            {
                CreateReadOnlyProperty(PrivatePropertyNames.TablePlots, new DataOverviewTablePlots(), out tablePlots);
                CreateReadOnlyProperty(PrivatePropertyNames.DataOverviewHierarchies, new DataOverviewHierarchies(), out dataOverviewHierarchies);
                CreateProperty(PrivatePropertyNames.ValuesMode, out valuesMode, ColumnValuesMode.All);
            }
        }

        /// <summary>
        /// Returns null when there is no current view or that view has no entry yet; the setter
        /// silently does nothing when there is no current view.
        /// </summary>
        public ExpandedHierarchyNodeCollection DataOverviewHierarchy
        {
            get
            {
                ExpandedHierarchyNodeCollection hierarchy = null;
                if (DocumentView.Current != null)
                {
                    dataOverviewHierarchies.TryGetValue(DocumentView.Current.Id, out hierarchy);
                }

                return hierarchy;
            }
            set
            {
                if (DocumentView.Current != null)
                {
                    dataOverviewHierarchies[DocumentView.Current.Id] = value;
                }
            }
        }

        /// <summary>
        /// Returns the current view's plot, or null if none exists; only SyncTablePlot assigns it.
        /// </summary>
        public TablePlot TablePlot
        {
            get
            {
                TablePlot plot = null;
                if (DocumentView.Current != null)
                {
                    tablePlots.TryGetValue(DocumentView.Current.Id, out plot);
                }

                return plot;
            }
            private set
            {
                if (DocumentView.Current != null)
                {
                    tablePlots[DocumentView.Current.Id] = value;
                }
            }
        }

        /// <summary>
        /// Returns every non-null distinct value with its count, in descending count order as
        /// produced by GetCategoriesCursor; Item1 is formatted text and Item2 is the raw count
        /// object.
        /// </summary>
        internal static List<Tuple<string, object>> GetAllCategories(DataColumn column)
        {
            var result = new List<Tuple<string, object>>();

            IDataFormatter formatter = column.Properties.Formatter;

            // Disposes the external view handle, if one was created, after the cursor built on it
            // has been disposed.
            using (var toDispose = new DisposableCollection())
            {
                using (DataRowCursor2 reader = GetCategoriesCursor(column, toDispose))
                {
                    // Index 0 is the Col column and index 1 is the Cnt column, matching the select
                    // list and the Create order in GetCategoriesCursor.
                    IDataRowCompatibleCursor colCursor = reader.Cursors[0];
                    IDataRowCompatibleCursor cntCursor = reader.Cursors[1];

                    while (reader.MoveNext())
                    {
                        var entry = Tuple.Create(formatter.Format(colCursor.CurrentValueAsObject), cntCursor.CurrentValueAsObject);
                        result.Add(entry);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one select with an aggregate per measure name, spliced in as a function name, and
        /// fills formattedMeasures in the order of measures. Failures of the adapter check or of
        /// the external query come back as a returned error with formattedMeasures set to null;
        /// null means success.
        /// </summary>
        internal static ViewHandleError GetFormattedMeasures(DataColumn column, IEnumerable<string> measures, out IList<string> formattedMeasures)
        {
            var dataTable = column.Context.GetAncestor<DataTable>();
            using (var toDispose = new DisposableCollection())
            {
                DataRowCursor2 cursor;
                if (dataTable.IsExternal)
                {
                    // Checks adapter availability before any query is sent.
                    DataAdapterNotAvailableError error = dataTable.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.CheckIfAdapterIsAvailable();
                    if (error != null)
                    {
                        formattedMeasures = null;
                        return new DataAdapterViewHandleError(error);
                    }

                    var builder = new System.Text.StringBuilder();
                    builder.Append("SELECT ");
                    string sep = string.Empty;
                    foreach (string measure in measures)
                    {
                        builder.Append(sep);
                        sep = ", ";
                        // With measures Min and Max over column X in table T this gives SELECT
                        // Min(X) AS [Min], Max(X) AS [Max] FROM T, so each result column is named
                        // after its measure.
                        builder.AppendFormat("{0}({1}) AS [{0}]", measure, column.EscapedQualifiedName);
                    }

                    builder.AppendFormat(" FROM {0}", dataTable.NameEscapedForExpression);
                    var cxxSession = dataTable.Context.GetService<CxxSession>();
                    var dataPropertyRegistry = dataTable.Context.GetService<IDataPropertyRegistry>();
                    var globalMethodRegistry = dataTable.Context.GetService<GlobalMethodRegistry>();
                    ViewHandle viewHandle = ExternalQueryExecutionUtilities.ExecuteViewQuery(builder.ToString(), dataTable, "GetFormattedMeasures");
                    toDispose.Add(viewHandle);

                    if (viewHandle.Error != null)
                    {
                        formattedMeasures = null;

                        return viewHandle.Error;
                    }

                    // On the external path an empty result yields an empty list and no error
                    // instead of the exception below.
                    if (viewHandle.GetRowCount() == 0)
                    {
                        formattedMeasures = Array.Empty<string>();
                        return null;
                    }

                    // Each result column is created formatted, which lets the cast to a string
                    // cursor further down succeed on this path.
                    var builder2 = new DataRowCursorBuilder(viewHandle.ViewResult, new ResultProperties(), dataPropertyRegistry, globalMethodRegistry, cxxSession);

                    for (int i = 0; i < viewHandle.ColumnCount; i++)
                        builder2.CreateFormatted(viewHandle[i], false, false);
                    cursor = builder2.Build();
                }
                else
                {
                    var builder = new System.Text.StringBuilder();
                    builder.Append("SELECT ");
                    string sep = string.Empty;
                    foreach (string measure in measures)
                    {
                        builder.Append(sep);
                        sep = ", ";
                        // On the in-memory path each aggregate is wrapped as
                        // _InternalFormatValidOnly(Measure(X)), and the engine returns that
                        // output; the string cursor cast below relies on it.
                        builder.AppendFormat("{0}({1}({2}))", "_InternalFormatValidOnly", measure, column.EscapedQualifiedName);
                    }

                    builder.AppendFormat(" FROM {0}", dataTable.NameEscapedForExpression);
                    cursor = new DataRowCursor2(builder.ToString(), dataTable);
                }
                // Added after any view handle, so the cursor ends up in the same collection as the
                // handle it reads.
                toDispose.Add(cursor);

                // An aggregate query without GROUP BY is expected to give exactly one row; having
                // none is treated as an invalid state.
                if (!cursor.MoveNext())
                    throw ExceptionHelper.InvalidOperation("Should be exactly one row");

                // Reads the single row column by column, so the list order follows the select
                // order and therefore the order of measures.
                formattedMeasures = cursor.Cursors.Select(c => ((IDataRowCompatibleCursor<string>)c).CurrentValue).ToList();

                // Verify, but no need for error handling here since the previous ones ignore extra rows.. :(
                if (cursor.MoveNext())
                    throw ExceptionHelper.InvalidOperation("Should be exactly one row");

                return null;
            }
        }

        // Only called for numeric types.
        internal static List<int> GetHistogram(DataColumn column, int binCount)
        {
            // The query bins non-null values into binCount even intervals and counts each bin. It
            // then right-joins those counts onto the full list of bin names, numbered by rowid, so
            // a bin with no values still appears with SN turning its missing count into 0. Rows
            // are ordered by that numbering, and the result holds one count per bin in bin order.
            var dataTable = column.Context.GetAncestor<DataTable>();

            // The cursors have an internal cache, so we don't need to build it here.
            using (DataRowCursor2 reader = new DataRowCursor2(
                Localization.FormatInvariant(
@"SELECT SN(Main.Cnt, 0), HT.SortOrder AS SortOrder FROM (
  (SELECT Count() AS Cnt, T.Bin AS Bin FROM (SELECT BinByEvenIntervals({0}, {1}) AS Bin FROM (SELECT {0} FROM {2} WHERE {0} IS NOT NULL) as {2}) AS T GROUP BY T.Bin) AS Main
  RIGHT SINGLE MATCH JOIN
  (SELECT rowid() AS SortOrder, [HT].[Bin] as Bin FROM (SELECT BinByEvenIntervals_Hierarchy_BinName({0}, {1}) AS Bin FROM (SELECT {0} FROM {2} WHERE {0} IS NOT NULL) as {2}) AS HT) AS HT
  ON (Main.Bin = HT.Bin)
) ORDER BY SortOrder ASC",
                        column.EscapedQualifiedName, binCount, dataTable.NameEscapedForExpression), dataTable))
            {
                // Column 0 is the SN(Main.Cnt, 0) count, read as an int.
                var cursor = (IDataRowCompatibleCursor<int>) reader.Cursors[0];

                var histogramValues = new List<int>();
                while (reader.MoveNext())
                {
                    histogramValues.Add(cursor.CurrentValue);
                }

                return histogramValues;
            }
        }

        /// <summary>
        /// Makes one pass over the categories in descending count order. The first categoryCount
        /// rows become mostCommon, and a queue keeps the last categoryCount rows for leastCommon,
        /// in the same descending order. With counts A5 B4 C3 D2 E1 and categoryCount 2, the queue
        /// goes [A], [A,B], [B,C], [C,D], [D,E], so mostCommon is A,B and leastCommon is D,E. When
        /// there are fewer rows than categoryCount, both lists hold all of them.
        /// </summary>
        internal static void GetMostAndLeastCommonCategories(DataColumn column,
            int categoryCount,
            out List<Tuple<string, object>> mostCommon,
            out List<Tuple<string, object>> leastCommon)
        {
            mostCommon = new List<Tuple<string, object>>();
            var buffer = new Queue<Tuple<object, object>>();

            // Keep count of how many rows we have read.
            int count = 0;

            IDataFormatter formatter = column.Properties.Formatter;

            using (var toDispose = new DisposableCollection())
            {
                using (DataRowCursor2 reader = GetCategoriesCursor(column, toDispose))
                {
                    IDataRowCompatibleCursor colCursor = reader.Cursors[0];
                    IDataRowCompatibleCursor cntCursor = reader.Cursors[1];

                    while (reader.MoveNext())
                    {
                        object colValue = colCursor.CurrentValueAsObject;
                        object cntValue = cntCursor.CurrentValueAsObject;

                        if (count < categoryCount)
                        {
                            mostCommon.Add(Tuple.Create(formatter.Format(colValue), cntValue));
                        }

                        // The buffer keeps raw values, so rows that are later dequeued are never
                        // formatted.
                        buffer.Enqueue(Tuple.Create(colValue, cntValue));
                        // We keep only categoryCount in the buffer to keep memory usage down.
                        if (count >= categoryCount)
                            buffer.Dequeue();

                        count++;
                    }
                }
            }

            // Formatting happens after the cursors are disposed; only the retained raw objects are
            // needed.
            leastCommon = new List<Tuple<string, object>>(buffer.Select(tpl => Tuple.Create(formatter.Format(tpl.Item1), tpl.Item2)));
        }

        /// <summary>
        /// Succeeds only when exactly one visible column is selected. It returns false as soon as a
        /// second column appears, and then the out value holds the first column, so callers must
        /// ignore it.
        /// </summary>
        private bool TryGetSelectedColumn(out DataColumn column)
        {
            column = null;
            foreach (DataColumn c in Context.GetAncestor<DataPanel>().GetVisibleSelectedDataColumns())
            {
                if (column != null)
                    return false;

                column = c;
            }

            return column != null;
        }


        /// <summary>
        /// Flips the expanded state of one node in the current view's hierarchy state. The node id
        /// is first mapped to its path of distinct values through the column's hierarchy
        /// implementation. Nothing happens when no single hierarchy column is selected, when the
        /// metadata is missing or invalid, or when the id has no path.
        /// </summary>
        internal void ToggleExpandHierarchyNode(HierarchyNodeId nodeId)
        {
            if (!TryGetSelectedColumn(out DataColumn column) || !column.IsHierarchyColumn)
            {
                return;
            }
            IHierarchyColumnImpl impl = column.AsHierarchyColumnImpl();
            IDataHierarchyMetaData metaData = impl.MetaData;
            if (metaData == null || !metaData.IsValid)
            {
                return;
            }
            var toFind = new HashSet<HierarchyNodeId> { nodeId };
            if (impl.BuildNodeIdToPathMapping(toFind).TryGetValue(nodeId, out List<DistinctDataValue> path))
            {
                Transactions.ExecuteInvisibleTransaction(() =>
                {
                    if (DataOverviewHierarchy.IsExpanded(path, 0))
                    {
                        DataOverviewHierarchy.Collapse(path, 0);
                    }
                    else
                    {
                        DataOverviewHierarchy.Expand(path, 0);
                    }
                });
            }
        }
        /// <summary>
        /// Writes this node's properties only for non-persistence serialization, which keeps it
        /// symmetric with the deserialization constructor.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (!context.IsPersistenceSerialization())
            {
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TablePlots, tablePlots);
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataOverviewHierarchies, dataOverviewHierarchies);
                SerializeProperty(info, context, valuesMode);
                
            }
        }

        /// <summary>
        /// Both handlers run in the current view. Table plot changes resync the plot and also clear
        /// the current view's expansion state; hierarchy implementation changes only clear the
        /// expansion state.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            var panel = Context.GetAncestor<DataPanel>();

            Trigger tablePlotTrigger = GetTablePlotTrigger(panel);
            Trigger hierarchiesChangedTrigger = GetHierarchiesChangedTrigger(panel);

            eventManager.AddEventHandler(
                InternalEventExecutionMode.ExecuteInCurrentView,
                ((node, name) =>
                {
                    SyncTablePlot();
                }),
                tablePlotTrigger);

            eventManager.AddEventHandler(
                InternalEventExecutionMode.ExecuteInCurrentView,
                ((node,name) => 
                {
                    // No entry may exist for the current view yet, so the expansion state is
                    // cleared only when present.
                    if (DataOverviewHierarchy != null)
                        DataOverviewHierarchy.Clear();
                }),
                tablePlotTrigger,
                hierarchiesChangedTrigger);
        }

        /// <summary>
        /// Both branches use the same grouped, count-descending query over non-null values. On the
        /// external path the view handle is added to the caller's toDispose collection, so that
        /// collection must outlive the returned cursor.
        /// </summary>
        private static DataRowCursor2 GetCategoriesCursor(DataColumn column, DisposableCollection toDispose)
        {
            var dataTable = column.Context.GetAncestor<DataTable>();

            if (dataTable.IsExternal)
            {
                ViewHandle viewHandle = ExternalQueryExecutionUtilities.ExecuteViewQuery(
                    Localization.FormatInvariant("SELECT {0} as Col, {2}({0}) as Cnt FROM {1} WHERE {0} IS NOT Null GROUP BY {0} ORDER BY Cnt DESC",
                    column.EscapedQualifiedName, dataTable.NameEscapedForExpression, "Count"), dataTable, "GetCategories");
                toDispose.Add(viewHandle);

                var cxxSession = dataTable.Context.GetService<CxxSession>();
                var dataPropertyRegistry = dataTable.Context.GetService<IDataPropertyRegistry>();
                var globalMethodRegistry = dataTable.Context.GetService<GlobalMethodRegistry>();
                var builder = new DataRowCursorBuilder(viewHandle.ViewResult, new ResultProperties(), dataPropertyRegistry, globalMethodRegistry, cxxSession);
                // The order of these calls fixes Cursors[0] as the value and Cursors[1] as the
                // count.
                builder.Create(viewHandle[0]);
                builder.Create(viewHandle[1]);

                return builder.Build();
            }
            else
            {
                var query = Localization.FormatInvariant("SELECT {0} as Col, {2}({0}) as Cnt FROM {1} WHERE {0} IS NOT Null GROUP BY {0} ORDER BY Cnt DESC",
                    column.EscapedQualifiedName, dataTable.NameEscapedForExpression, "Count");

                // Count does not broadcast, so no need to guard against broadcast
                return new DataRowCursor2(query, dataTable);
            }
        }

        /// <summary>
        /// Combines the sources that ComputeHierarchyView reads: hierarchy implementations in the
        /// selected table, the panel's column selection, and the items and Expanded flags of the
        /// expansion collections under this node.
        /// </summary>
        public Trigger GetHierarchyViewTrigger()
        {
            var panel = Context.GetAncestor<DataPanel>();
            Trigger hierarchiesChangedTrigger = GetHierarchiesChangedTrigger(panel);
            Trigger selectedColumnsTrigger = Trigger.CreatePropertyTrigger(panel, DataPanel.PropertyNames.SelectedColumns);

            Trigger dataOverviewHierarchies = Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(this, typeof(ExpandedHierarchyNodeCollection), ExpandedHierarchyNodeCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(this, typeof(ExpandedHierarchyNode), ExpandedHierarchyNode.PropertyNames.Expanded));

            return Trigger.CreateCompositeTrigger(
                hierarchiesChangedTrigger, selectedColumnsTrigger, dataOverviewHierarchies);

        }

        /// <summary>
        /// Returns an empty view unless exactly one hierarchy column with valid metadata is
        /// selected. Otherwise it builds the formatted and key cursors and passes a dictionary copy
        /// of the current view's expansion state, so the view gets a snapshot.
        /// </summary>
        public HierarchyFilterView ComputeHierarchyView()
        {
            if (!TryGetSelectedColumn(out DataColumn column) || !column.IsHierarchyColumn)
            {
                return new HierarchyFilterView();
            }

            var impl = column.AsHierarchyColumnImpl();
            var metaData = impl.MetaData;
            if (metaData == null || !metaData.IsValid)
            {
                return new HierarchyFilterView();
            }

            // The formatted and key cursors must be requested before Build so the built cursor
            // supplies both.
            var cursors = impl.CreateHierarchyCursorBuilder();
            var data = cursors.CreateFormatted();
            var keys = cursors.CreateKeys();
            using (var subCursor = cursors.Build())
            {
                var expandedItems = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>(DataOverviewHierarchy);
                return ExpandedHierarchyNodeCollection.CreateView(subCursor, data, keys, true, false, expandedItems);
            }
        }


        /// <summary>
        /// The mutable trigger moves to a newly selected table, watching the hierarchy
        /// implementation of every column in whichever table the panel currently selects.
        /// </summary>
        private static Trigger GetHierarchiesChangedTrigger(DataPanel panel)
        {
            return Trigger.CreateMutablePropertyTrigger<DataTable>(panel, DataPanel.PropertyNames.SelectedTable,
                dt => Trigger.CreateSubTreeTrigger(dt, typeof(DataColumn), DataColumn.PropertyNames.ImplementationHierarchy));
        }

        /// <summary>
        /// Fires on panel visibility, column selection or table selection changes, on this node's
        /// values mode, on a data type change of any column known to the DataManager, and on adds
        /// or removes in any column collection.
        /// </summary>
        private Trigger GetTablePlotTrigger(DataPanel panel)
        {
            Trigger panelTriggers = Trigger.CreatePropertyTrigger(panel, Panel.PropertyNames.Visible,
                DataPanel.PropertyNames.SelectedColumns, DataPanel.PropertyNames.SelectedTable);
            Trigger columnTypeTriggers = Trigger.CreateSubTreeTrigger(Context.GetService<DataManager>(),
                typeof(DataColumn), DataColumn.PropertyNames.DataType);
            Trigger collectionTriggers = Trigger.CreateSubTreeTrigger(Context.GetService<DataManager>(),
                typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);

            Trigger ownTriggers = Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ValuesMode);

            return Trigger.CreateCompositeTrigger(panelTriggers, ownTriggers, columnTypeTriggers, collectionTriggers);
        }

        /// <summary>
        /// The setter wraps the change in an invisible transaction, and the change then reaches
        /// SyncTablePlot through the ValuesMode trigger.
        /// </summary>
        public ColumnValuesMode ValuesMode {
            get { return valuesMode.Value; }
            set { Transactions.ExecuteInvisibleTransaction(() => valuesMode.Value = value); }
        }

        /// <summary>
        /// Leaves the current view with an empty expansion collection, creating one on first use;
        /// with no current view the assignment does nothing.
        /// </summary>
        public void UpdateHierarchyViews()
        {
            Transactions.ExecuteInvisibleTransaction(() =>
            {
                if (DataOverviewHierarchy == null)
                    DataOverviewHierarchy = new ExpandedHierarchyNodeCollection();
                else
                    DataOverviewHierarchy.Clear();
            })
            ;
        }

        /// <summary>
        /// Does nothing unless exactly one column is selected and its table is neither an external
        /// cube nor, without the streaming feature toggle, continuously streaming. The first call
        /// in a view creates and configures the plot once. Later calls refresh the table reference
        /// and rebuild columns only when the shown column differs.
        /// </summary>
        internal void SyncTablePlot()
        {
            DataColumn column;
            if (!TryGetSelectedColumn(out column))
            {
                return;
            }

            DataTable table = column.Context.GetAncestor<DataTable>();

            if (table.IsExternalCube || (table.IsContinuousStreaming && !FeatureToggles.AllowStreamingEverywhere))
            {
                return;
            }

            Transactions.ExecuteTransaction(
                () =>
                {
                    TablePlot tablePlot = this.TablePlot;

                    // An existing plot is assumed to show the right column until the check below
                    // proves otherwise; a new plot always gets its columns built.
                    bool sameColumn = tablePlot != null;

                    if (tablePlot == null)
                    {
                        tablePlot = (TablePlot)Context.GetService<VisualRegistry>().LookupFactory(VisualTypeIdentifiers.DataOverviewTable).Create(this);

                        // Do not show legend
                        tablePlot.Legend.Visible = false;

                        // The plot reads the selected table without marking and without active
                        // filtering, and new table columns are not added automatically.
                        tablePlot.Data.DataTableReference = table;
                        tablePlot.Data.MarkingReference = null;
                        tablePlot.Data.UseActiveFiltering = false;
                        tablePlot.AutoAddNewColumns = false;

                        // Ugly way to get the bars to the absolute bottom.
                        tablePlot.HeaderHeight = 2;

                        TablePlot = tablePlot;
                    }
                    else
                    {
                        // Table might differ, make sure we have a reference that is not stale.
                        tablePlot.Data.DataTableReference = table;

                        // The plot must hold exactly this one column; otherwise sort settings made
                        // for the previous column are dropped before the rebuild.
                        if (tablePlot.TableColumns.Count != 1 || tablePlot.TableColumns[0].DataColumn != column)
                        {
                            tablePlot.SortInfos.Clear();
                            sameColumn = false;
                        }
                    }

                    if (!sameColumn)
                    {
                        // Replaces all columns with just the selected one, using the row height
                        // from the table preferences.
                        tablePlot.TableColumns.Clear();

                        var valueRenderers = Context.GetService<ValueRendererRegistry>();

                        var preferenceManager = Context.GetService<PreferenceManager>();
                        var preferences = preferenceManager.GetPreference<TablePreferences>();

                        tablePlot.RowHeight = preferences.DataRowHeight;
                        tablePlot.AddAndConfigureColumns(
                            valueRenderers,
                            preferenceManager,
                            new[] { column });
                    }

                    // Recomputed on every call, so switching the values mode takes effect without
                    // rebuilding the columns.
                    tablePlot.Distinct = tablePlot.TableColumns.Count == 1 && valuesMode.Value == ColumnValuesMode.Unique;
                });
        }

        /// <summary>
        /// These names key the created properties, the serialization entries and the ValuesMode
        /// trigger.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName ValuesMode = CreatePropertyName("ValuesMode");
            public static readonly PropertyName TablePlots = CreatePropertyName("TablePlots");
            public static readonly PropertyName DataOverviewHierarchies = CreatePropertyName("DataOverviewHierarchies");
        }
    }
}
