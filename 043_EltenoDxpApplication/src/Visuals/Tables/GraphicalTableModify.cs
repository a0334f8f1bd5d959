/*
 * Turns pointer gestures on a graphical table into changes on the live visualization. Clicks on
 * header rows set sorting, clicks on value rows mark data and may run a miniature's single-click
 * action, hovering sets highlighting, and drags resize rows and columns or move columns. Each
 * entry point builds a GraphicalTableLayout, either from the live plot or inside Snapshot.Read,
 * and maps layout column indices to grid columns through GridColumnIndices, where a negative grid
 * index stands for the header column. All marking goes through the static MarkCellRange, which
 * uses a snapshot that its caller creates and disposes around the call.
 */
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    internal sealed class GraphicalTableModify :
        TableModify<GraphicalTable>
    {
        public GraphicalTableModify(GraphicalTable liveVisualization, Func<GraphicalTable, TableLayoutInternalFromVisualization<GraphicalTable>> createLayout, Snapshot<GraphicalTable> snapshot)
            : base(liveVisualization, createLayout, snapshot)
        {
        }

        /// <summary>
        /// Hit-tests the pixel against a fresh layout of the live plot, and ignores a click that
        /// lands outside every cell.
        /// </summary>
        public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
        {
            GraphicalTableLayout layout = (GraphicalTableLayout)CreateLayout(LiveVisualization);
            if (layout.TryGetCellIndices(position, out int rowIndex, out int columnIndex))
            {
                CellClicked(LiveVisualization, layout, rowIndex, columnIndex, shiftKey, ctrlKey);
            }
        }

        /// <summary>
        /// The method is static so that callers holding their own plot and layout can reuse it.
        /// Shift on a header click is passed on to SetSortByColumn, and ctrl on a value click
        /// toggles the marking instead of replacing it.
        /// </summary>
        internal static void CellClicked(GraphicalTable plot, GraphicalTableLayout layout, int rowIndex, int columnIndex, bool shiftKey, bool ctrlKey)
        {
            KeyValuePair<int, int> pair = layout.GridColumnIndices[columnIndex];
            int gridColumnIndex = pair.Key;
            int subColumnIndex = pair.Value;

            // A negative grid index is the header column, which has no GraphicalTableColumn behind
            // it, so the click has no effect.
            if (gridColumnIndex < 0)
            {
                return;
            }

            GraphicalTableColumn column = plot.Columns[gridColumnIndex];
            GraphicalTableRowMap.GraphicalTableRow row = layout.RowMap[rowIndex];

            if (row.IsHeaderRow)
            {
                plot.SetSortByColumn(column, shiftKey);
            }
            else if (row.IsValueRow)
            {
                // The snapshot lives for the whole click so that MarkCellRange can hand it to a
                // lazy selection computer.
                using (Snapshot<GraphicalTable> snapshot = Snapshot<GraphicalTable>.Create(plot))
                {
                    // Collects the cell's context at click time and returns a no-op when the
                    // action is disabled or no miniature cell producer exists for this column, so
                    // callers can always invoke the result.
                    Action CreateSingleClickAction()
                    {
                        if (!column.Visualization.Actions.SingleClickAction.Enabled || !layout.CellProducers.TryGetProvider(column.Visualization.DocumentNodeId, out MiniatureVisualizationCellProducer provider))
                        {
                            return () => { };
                        }
                        HierarchyNodeIndex leafNodeIndex = row.NodeIndex;
                        CxxDataHierarchy hierarchy = plot.RowAxis.Categorical.RowMapper.Hierarchy;
                        // Without a row hierarchy the action receives an empty node path instead
                        // of null.
                        object[] nodePath = hierarchy != null ? (object[])hierarchy.GetNodePathValues(leafNodeIndex.Value) : Array.Empty<object>();
                        object value = column.Visualization.GetCellValue(provider, leafNodeIndex, subColumnIndex);

                        var context = new MiniatureVisualizationActionContext(column.Visualization, nodePath, value);
                        return () => { column.Visualization.Actions.SingleClickAction.Execute(context); };
                    }

                    // Marks only the clicked cell, using both its row and its column index.
                    void Select()
                    {
                        DataSelectionOperation markMode = ctrlKey ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
                        CellRange cellRange = new CellRange(rowIndex, columnIndex);
                        MarkCellRange(plot, layout, cellRange, markMode, snapshot);
                    }

                    Action singleClickAction = CreateSingleClickAction();
                    ManagedScript script = column.Visualization.Actions.SingleClickAction.ScriptApplication;
                    // When the action's script asks not to be wrapped in a transaction, marking
                    // commits in its own transaction first and the script runs afterwards outside
                    // it. Otherwise both run together inside a single transaction.
                    if (column.Visualization.Actions.SingleClickAction.Enabled && script != null && !script.ManagedScriptReference.ScriptDefinition.WrapInTransaction)
                    {
                        // Select first, then do the script without transaction.
                        column.Transactions.ExecuteTransaction(new Executor(Select));
                        singleClickAction();
                    }
                    else
                    {
                        // Select and do the script with transaction.
                        column.Transactions.ExecuteTransaction(new Executor(() => { Select(); singleClickAction(); }));
                    }
                }
            }
        }

        /// <summary>
        /// The layout is read from the snapshot, and the lambda stores its results in locals.
        /// Highlighting is then applied to the live data after the read ends. The method returns
        /// false and clears the highlight when the pointer is over a non-value row or when the
        /// range produces no selection.
        /// </summary>
        public override bool TrySetHighlight(PixelPoint position, out CellId<GraphicalTable> cellId)
        {
            CellRange cellRange = CellRange.Empty;
            bool clearHighlight = false;
            Selection selection = null;
            DataTable dataTable = null;
            CellId<GraphicalTable> tmpId = null;
            Snapshot.Read(tablePlot =>
            {
                GraphicalTableLayout layout = (GraphicalTableLayout)CreateLayout(tablePlot);
                cellRange = layout.GetCellRange(position);
                // Header rows never highlight, so the selection lookup is skipped for them.
                if (!layout.RowMap[cellRange.FirstRowIndex].IsValueRow)
                {
                    clearHighlight = true;
                    return;
                }
                // A successful lookup can still give a null selection, which is the case
                // MarkCellRange computes lazily. Hover treats it as nothing to highlight.
                if (!layout.TryGetSelectionForCellRange(cellRange, out selection, out dataTable, out _, out _, out _) || selection == null)
                {
                    clearHighlight = true;
                }
                if (!clearHighlight)
                {
                    // Only the first cell of the range identifies the highlight.
                    tmpId = layout.CreateCellId(cellRange.First);
                }
            });
            if (clearHighlight)
            {
                ClearHighlight();
                cellId = null;
                return false;
            }
            LiveVisualization.Data.Highlighting.SetSelection(selection, dataTable);
            cellId = tmpId;
            return true;
        }

        /// <summary>
        /// Wraps the static MarkCellRange in a snapshot of the live plot that is disposed once the
        /// marking is set.
        /// </summary>
        public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
        {
            DataSelectionOperation mode = toggleSelection ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
            GraphicalTable plot = LiveVisualization;
            GraphicalTableLayout layout = (GraphicalTableLayout)CreateLayout(plot);
            using (Snapshot<GraphicalTable> snapshot = Snapshot<GraphicalTable>.Create(plot))
            {
                MarkCellRange(plot, layout, cellRange, mode, snapshot);
            }
        }

        public override void Mark(PixelRectangle rect, DataSelectionOperation markMode)
        {
            var plot = LiveVisualization;
            var layout = (GraphicalTableLayout)CreateLayout(plot);
            Mark(plot, layout, rect, markMode);
        }

        /// <summary>
        /// A rectangle entirely outside the markable area clears the marked rows instead of leaving
        /// the previous marking in place.
        /// </summary>
        internal static void Mark(GraphicalTable plot, GraphicalTableLayout layout, PixelRectangle rect, DataSelectionOperation markMode)
        {
            PixelRectangle markableArea = layout.MarkableArea;

            if (!markableArea.IntersectsWith(rect))
            {
                plot.ClearMarkedRows();
                return;
            }

            // Clips the rectangle so that GetCellRange covers only markable cells.
            rect.Intersect(markableArea);

            // ensure at least one pixel is selected in case of new mode (rasterizing issue)
            if (rect.Width == 0 || rect.Height == 0)
            {
                // For example, a plain click clipped to 0×0 becomes 1×1 at the same corner, so it
                // still resolves to a cell.
                rect = new PixelRectangle(rect.X, rect.Y, Math.Max(1, rect.Width), Math.Max(1, rect.Height));
            }

            using (Snapshot<GraphicalTable> snapshot = Snapshot<GraphicalTable>.Create(plot))
            {
                MarkCellRange(plot, layout, layout.GetCellRange(rect), markMode, snapshot);
            }
        }

        /// <summary>
        /// Returns without changing anything when the plot has no marking reference or the range
        /// yields no selection.
        /// </summary>
        private static void MarkCellRange(GraphicalTable plot, GraphicalTableLayout layout, CellRange cellRange, DataSelectionOperation markMode, Snapshot<GraphicalTable> snapshotPlot)
        {
            using (Timing.BeginBlock("GraphicalTableLayout.Mark"))
            {
                IndexSet leafNodesInRange;
                Selection selectionEarly;
                DataMarkingSelection markingSelection; DataSelectionOperation selectionOperation; DataTable dataTable; List<int> columnsForVisuals;
                using (Timing.BeginBlock("GraphicalTableLayout.Mark_ComputeMarking"))
                {
                    markingSelection = plot.Data.MarkingReference;
                    if (markingSelection == null)
                    {
                        return;
                    }
                    if (!layout.TryGetSelectionForCellRange(cellRange, out selectionEarly, out dataTable, out leafNodesInRange, out List<MiniatureVisualization> miniatureVisualizations, out columnsForVisuals))
                    {
                        return;
                    }
                    selectionOperation = markMode;
                    // Toggling a range subtracts only when every miniature in it already marks all
                    // of the range's leaf nodes. Otherwise it adds, so toggling a partly marked
                    // range marks all of it.
                    if (markMode == DataSelectionOperation.Toggle)
                    {
                        selectionOperation = miniatureVisualizations.All(miniVis => miniVis.AllIsMarked(leafNodesInRange)) ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
                    }
                }

                if (selectionEarly == null)
                {
                    // With no ready selection, the computation is deferred to a computer over the
                    // snapshot, the leaf nodes and the columns. It is applied against the plot's
                    // own data table reference.
                    var selectionComputer = new LazyIndexSetSelectionComputer<GraphicalTable>(snapshotPlot, leafNodesInRange, columnsForVisuals);
                    markingSelection.SetSelection(selectionComputer, plot.Data.DataTableReference, selectionOperation);
                }
                else
                {
                    markingSelection.SetSelection(selectionEarly, dataTable, selectionOperation);
                }
            }
        }

        /// <summary>
        /// Does nothing when the plot has no data table.
        /// </summary>
        public override void ClearHighlight()
        {
            var dataTable = LiveVisualization.Data.DataTableReference;
            if (dataTable == null)
            {
                return;
            }
            LiveVisualization.Data.Highlighting.ClearHighlight(dataTable);
        }

        internal override void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns)
        {
            GraphicalTable plot = LiveVisualization;
            GraphicalTableLayout layout = (GraphicalTableLayout)CreateLayout(plot);
            // The new width is the layout's current width of that column plus the delta, clamped
            // by EnforceMinMax; for example, 120 with a delta of -20 gives 100 before clamping.
            int newWidth = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(cell.ColIndex) + deltaWidth);
            // This sets the header column and every data column to the same width, not each one
            // relative to its own width.
            if (applyToAllColumns)
            {
                plot.HeaderColumnWidth = newWidth;
                foreach (GraphicalTableColumn column in plot.Columns)
                {
                    column.Width = newWidth;
                }
            }
            else
            {
                int gridColumnIndex = layout.GridColumnIndices[cell.ColIndex].Key;
                if (gridColumnIndex < 0)
                {
                    plot.HeaderColumnWidth = newWidth;
                }
                else
                {
                    plot.Columns[gridColumnIndex].Width = newWidth;
                }
            }
        }

        /// <summary>
        /// The row under y is found through a layout of the snapshot. snapHeight is the height of
        /// header row 0 divided by its line count, so a drag in the header is turned into whole
        /// header lines. A drag in a value row adds pixels to the extra height of all value rows.
        /// </summary>
        internal override void SetRowHeight(long y, int deltaHeight)
        {
            int rowIndex = 0;
            int headerRowCount = 0;
            int snapHeight = 0;

            Snapshot.Read(plot =>
            {
                var layout = CreateLayout(plot);
                rowIndex = layout.MapPixelToRow(y);
                headerRowCount = layout.HeaderRowCount;
                snapHeight = layout.GetRowHeight(0) / plot.ColumnHeaderLineCount;
            });

            if (rowIndex < headerRowCount)
            {
                var snapLines = LiveVisualization.ColumnHeaderLineCount;
                LiveVisualization.ColumnHeaderLineCount = ForceRange(snapLines + ConvertToLines(snapHeight, deltaHeight));
            }
            else
            {
                var snapHeight2 = LiveVisualization.AdditionalValueRowHeight;
                LiveVisualization.AdditionalValueRowHeight = ForceAdditionalRowHeightRange(snapHeight2 + deltaHeight);
            }
        }

        /// <summary>
        /// All resizes run in one transaction, with the two arrays paired by index. Row 0 is passed
        /// because SetColumnWidth uses only the column index.
        /// </summary>
        internal override void SetColumnWidths(int[] columnIndeces, int[] deltaWidths)
        {
            LiveVisualization.Transactions.ExecuteTransaction(new Executor(() =>
            {
                for (int i = 0; i < columnIndeces.Length; i++)
                {
                    int columnIndex = columnIndeces[i];
                    int deltaWidth = deltaWidths[i];
                    SetColumnWidth(new CellPosition(0, columnIndex), deltaWidth, false);
                }
            }));
        }

        internal override void MoveColumn(int fromIndex, int toIndex)
        {
            int fromGridIndex = 0, toGridIndex = 0;
            Snapshot.Read(plot =>
            {
                var layout = (GraphicalTableLayout)CreateLayout(plot);
                fromGridIndex = layout.GridColumnIndices[fromIndex].Key;
                toGridIndex = layout.GridColumnIndices[toIndex].Key;
            });

            // The header column maps to grid index 0, so a move from or to it acts on the first
            // data column.
            fromGridIndex = Math.Max(0, fromGridIndex);
            toGridIndex = Math.Max(0, toGridIndex);

            LiveVisualization.Columns.Move(fromGridIndex, toGridIndex);
        }

        /// <summary>
        /// Clamps to the range 0–200; for example, 250 becomes 200 and -15 becomes 0.
        /// </summary>
        private static int ForceAdditionalRowHeightRange(int additionalHeight)
        {
            int newHeight = additionalHeight;
            newHeight = newHeight > 200 ? 200 : newHeight;
            newHeight = newHeight > 0 ? newHeight : 0;
            return newHeight;
        }
    }
}
