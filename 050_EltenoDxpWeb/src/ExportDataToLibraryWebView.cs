/*
 * Web view behind the dialog for exporting data to the library from a Document. Initialize pushes
 * the initialization script, which starts the client control with this view's Id. The client reads
 * "GetDialogData" to get the non-external tables, the active filtering's row counts and the
 * markings, each list with an initial index to preselect. It reads "GetNumberOfMarkedRows" to get
 * counts per marking for a named table. "CloseDialog" calls the owner's removal callback.
 * OnUpdateRequired is empty, so model changes push nothing to the client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Web
{
    internal class ExportDataToLibraryWebView : WebView<Document>
    {
        /// <summary>
        /// Callback supplied by the owner, called with this view when the client closes the dialog.
        /// </summary>
        private readonly Action<ExportDataToLibraryWebView> removeFromParent;
        /// <summary>
        /// Fixed at construction; when true, the data canvas's active table overrides the
        /// visualization's table in GetActiveTable.
        /// </summary>
        private readonly bool isDataCanvasVisible;

        public ExportDataToLibraryWebView(Document model, Action<ExportDataToLibraryWebView> removeFromParent, bool isDataCanvasVisible) : base(model)
        {
            this.removeFromParent = removeFromParent;
            this.isDataCanvasVisible = isDataCanvasVisible;
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
        {
            scriptBuilder.AppendFormat("Elteno.Application.ExportDataToLibraryControl.initialize('{0}');", Id);
        }

        public void Initialize()
        {
            Update(GetInitializationScripts());
        }

        /// <summary>
        /// Left empty, so document updates do not refresh the dialog; data is fetched only through
        /// read calls.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            if (method.EqualsOrdinal("CloseDialog"))
            {
                removeFromParent(this);
            }
            // Runs for every method, including "CloseDialog" after the callback.
            base.InvokeModifyImpl(method, args);
        }

        protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
        {
            JsonBundle bundle = new JsonBundle();

            if (method.EqualsOrdinal("GetDialogData"))
            {
                // The active table is resolved first because PopulateDataTables needs it to choose
                // the preselected index and the marked-row counts. Each Populate step adds keys to
                // the same bundle and returns it.
                DataTable activeTable = GetActiveTable(snapshotNode, isDataCanvasVisible);
                bundle = PopulateDataTables(snapshotNode, activeTable, bundle);
                bundle = PopulateActiveFiltering(snapshotNode, bundle);
                DataSelection activeMarkingSelection = GetActiveMarkingSelection(snapshotNode);
                bundle = PopulateDataMarkings(snapshotNode, activeMarkingSelection, bundle);
                return bundle.AsReadResult();
            }
            if (method.EqualsOrdinal("GetNumberOfMarkedRows"))
            {
                // The args string is used directly as the table name.
                var numberOfRowsMarked = GetNumberOfMarkedRows(args, snapshotNode);
                bundle["numberOfMarkedRows"] = numberOfRowsMarked;
                return bundle.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// Returns one count per marking, in the order of snapshotNode.Data.Markings, which matches
        /// the indexes sent by PopulateDataMarkings. An external table gets 0 for every marking
        /// instead of a count; with three markings that gives [0, 0, 0].
        /// </summary>
        private static List<int> GetNumberOfMarkedRows(string activeTableName, Document snapshotNode)
        {
            DataTable table = snapshotNode.Data.Tables[activeTableName];
            var numberOfRowsMarked = new List<int>();
            snapshotNode.Data.Markings.ForEach(item =>
            {
                Elteno.Dxp.Data.Selections.Selection selection = item.GetSelection2(table);
                numberOfRowsMarked.Add(table.IsExternal ? 0 : selection.CalculateNumberOfIncludedRows(table));
            });
            return numberOfRowsMarked;
        }

        // Returns active marking selection from the active visualization, if any
        private static DataSelection GetActiveMarkingSelection(Document snapshotNode)
        {
            Page activePage = snapshotNode.PageManager.ActivePage;
            // If we have visualization, we should return markingreference
            DataSelection dataMarkingSelection = null;
            // Null is returned when there is no active page or active visual, or when the active
            // visual is not a Visualization.
            if (activePage != null && activePage.ActiveVisualReference != null)
            {
                var visualization = activePage.ActiveVisualReference.As<Visualization>();
                if (visualization != null)
                {
                    dataMarkingSelection = visualization.Data.MarkingReference;
                }
            }
            return dataMarkingSelection;
        }

        // Returns active table from either active visualization or document
        private static DataTable GetActiveTable(Document snapshotNode, bool isDataCanvasVisible)
        {
            Page activePage = snapshotNode.PageManager.ActivePage;
            // If we have visualization, we should return selected visualization's datatable
            DataTable activeDataTable = null;
            // Precedence: the active visualization's table first, then the canvas's active table
            // when the canvas is visible, then the default table if the result is still null.
            if (activePage != null && activePage.ActiveVisualReference != null)
            {
                var visualization = activePage.ActiveVisualReference.As<Visualization>();
                if (visualization != null)
                {
                    activeDataTable = visualization.Data.DataTableReference;
                }
            }
            // User can select active data table from data canvas. User can do it though visualization is selected.
            if (isDataCanvasVisible)
            {
                // This overwrites the visualization's table even with null; a null then falls
                // through to the default table.
                activeDataTable = snapshotNode.Data.Canvas.ActiveTable;
            }
            if (activeDataTable == null)
            {
                activeDataTable = snapshotNode.Data.Tables.DefaultTableReference;
            }
            return activeDataTable;
        }

        private static JsonBundle PopulateDataMarkings(Document snapshotNode, DataSelection activeMarkingSelection, JsonBundle bundle)
        {
            List<JsonBundle> dataMarkings = new List<JsonBundle>();
            int? activeIndex = null;
            int index = 0;
            foreach (var item in snapshotNode.Data.Markings)
            {
                JsonBundle dataMarkingBundle = new JsonBundle();
                dataMarkingBundle["text"] = item.Name;
                dataMarkingBundle["color"] = Utilities.ColorTranslator.ConvertToJavaScriptColor(item.Color);
                // The border color is the marking color with each channel scaled to three quarters
                // by integer division. For example, (200, 100, 51) becomes (150, 75, 38). FromArgb
                // with three channels makes the border fully opaque.
                dataMarkingBundle["bordercolor"] = Utilities.ColorTranslator.ConvertToJavaScriptColor(Color.FromArgb(item.Color.R * 3 / 4, item.Color.G * 3 / 4, item.Color.B * 3 / 4));
                dataMarkingBundle["index"] = index;
                dataMarkings.Add(dataMarkingBundle);
                // The marking that matches the active visualization's selection gives the initial
                // index. If none matches, the first marking is chosen; with no markings the key is
                // left out.
                if (item == activeMarkingSelection)
                {
                    activeIndex = index;
                }
                index++;
            }
            if (activeIndex.HasValue)
            {
                bundle["dataMarkingInitialIndex"] = activeIndex;
            }
            else if (dataMarkings.Count > 0)
            {
                bundle["dataMarkingInitialIndex"] = 0;
            }
            bundle["dataMarkings"] = dataMarkings;
            return bundle;
        }

        private static JsonBundle PopulateDataTables(Document snapshotNode, DataTable activeTable, JsonBundle bundle)
        {
            int? activeIndex = null;
            int index = 0;
            List<JsonBundle> dataTables = new List<JsonBundle>();
            foreach (var dataTable in snapshotNode.Data.Tables)
            {
                // External tables are skipped and index counts only listed tables, so it matches
                // the position in the sent list. With tables A (external) and B, B gets index 0.
                if (!dataTable.IsExternal)
                {
                    JsonBundle dataTableBundle = new JsonBundle();
                    dataTableBundle["text"] = dataTable.Name;
                    dataTableBundle["index"] = index;
                    dataTableBundle["rowCount"] = dataTable.RowCount;
                    dataTables.Add(dataTableBundle);
                    if (dataTable == activeTable)
                    {
                        activeIndex = index;
                    }
                    index++;
                }
            }
            if (activeIndex.HasValue)
            {
                bundle["dataTableInitialIndex"] = activeIndex;
            }
            else if (dataTables.Count > 0) // activetable not found from canvas, fallback: select first from list
            {
                bundle["dataTableInitialIndex"] = 0;
            }
            // Counts marked rows for the preselected table, falling back to the document's active
            // table when no table is listed. dataTables[0] assumes at least one non-external table exists.
            bundle["numberOfMarkedRows"] = GetNumberOfMarkedRows(activeIndex.HasValue ? activeTable.Name : dataTables.Count > 0 ? dataTables[0]["text"].ToString() : snapshotNode.ActiveDataTableReference != null ? snapshotNode.ActiveDataTableReference.Name : dataTables[0]["text"].ToString(), snapshotNode);
            bundle["dataTables"] = dataTables;
            return bundle;
        }

        private static JsonBundle PopulateActiveFiltering(Document snapshotNode, JsonBundle bundle)
        {
            Page activePage = snapshotNode.PageManager.ActivePage;
            JsonBundle activeFilter = new JsonBundle();
            List<int> numberOfRows = new List<int>();
            // The name of the active page's filtering selection; with no active page the text is
            // null.
            activeFilter["text"] = activePage?.ActiveFilteringSelectionReference.Name;
            foreach (var dataTable in snapshotNode.Data.Tables)
            {
                if (!dataTable.IsExternal)
                {
                    var selection = activePage?.ActiveFilteringSelectionReference.GetSelection2(dataTable);
                    // One row count per non-external table, in the same order as the "dataTables"
                    // list.
                    numberOfRows.Add(selection.CalculateNumberOfIncludedRows(dataTable));
                }
            }
            activeFilter["numberOfRows"] = numberOfRows;
            bundle["activeFiltering"] = activeFilter;
            return bundle;
        }
    }
}
