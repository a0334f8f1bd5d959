/*
 * Table plot edit operations for marking rows, highlighting, header clicks and the header context
 * menu. As in the base, each operation resolves pixels or cell ids against a layout built from the
 * snapshot, then applies the result to the live plot. Menu sorting is mapped onto the plot's
 * SortInfos list, whose first entry is the primary sort column. All sort changes for one request
 * run in a single transaction. Style menu actions are applied to a TableStyling built from the
 * snapshot and then written back in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    [DoNotUseOutsideAssembly]
    internal sealed class TablePlotModify : TablePlotBaseModify<TablePlot>
    {
        public TablePlotModify(TablePlot liveVisualization, Func<TablePlot, TableLayoutInternalFromVisualization<TablePlot>> createLayout, Snapshot<TablePlot> snapshot) : base(liveVisualization, createLayout, snapshot)
        {
        }

        /// <summary>
        /// Marks the data rows covered by a dragged rectangle. The rectangle is first clipped to
        /// the markable area, so a drag that starts over the header still maps only to data rows.
        /// </summary>
        public override void Mark(PixelRectangle rectangle, DataSelectionOperation markMode)
        {
            int topRow = 0;
            int bottomRow = 0;
            bool hasMarkingRectangle = false;
            Snapshot.Read((tablePlot =>
            {
                var layout = CreateLayout(tablePlot);

                //The pixel rectangle may start on the header cells (y coordinate < 0), need only refer to the rows.
                var markableRegion = layout.MarkableArea;
                rectangle.Intersect(markableRegion);

                // A clip that leaves neither height nor width is treated as a click outside the
                // data and clears the marking below.
                if (rectangle.Height > 0 || rectangle.Width > 0)
                {
                    topRow = layout.MapPixelToRow(rectangle.Top);
                    bottomRow = layout.MapPixelToRow(rectangle.Bottom);
                    hasMarkingRectangle = true;
                }
            }));

            if (hasMarkingRectangle)
            {
                // With a rectangle present, modes other than Replace, Add and Toggle leave the
                // marking unchanged.
                if (markMode == DataSelectionOperation.Replace || markMode == DataSelectionOperation.Add || markMode == DataSelectionOperation.Toggle)
                {
                    //Server index is zero based
                    //MapPixelToRow returns a 1 based row index
                    LiveVisualization.MarkDataRows(topRow - 1, bottomRow - 1, markMode, Snapshot);
                }
            }
            else
            {
                LiveVisualization.ClearMarkedRows();
            }
        }

        public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
        {
            // Cell range rows are one greater than server data rows, as in Mark. For example, rows
            // 1 to 1 mark data row 0.
            const int adjustRowIndexToServerIndex = 1;
            // Toggle flips the marking state of the range, while Replace makes the range the whole
            // marking.
            DataSelectionOperation markMode = toggleSelection ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
            LiveVisualization.MarkDataRows(cellRange.FirstRowIndex - adjustRowIndexToServerIndex, cellRange.LastRowIndex - adjustRowIndexToServerIndex, markMode, Snapshot);
        }

        /// <summary>
        /// Highlights the data row under the pointer and returns the id of the cell found there. A
        /// position outside any cell clears the highlight and returns false with a null id.
        /// </summary>
        public override bool TrySetHighlight(PixelPoint position, out CellId<TablePlot> cellId)
        {
            int headerRowCount = 0;
            int rowIndex = 0;
            int columnIndex = 0;
            bool validPosition = false;
            CellId<TablePlot> tmpId = null;
            Snapshot.Read(tablePlot =>
            {
                TableLayoutInternalFromVisualization<TablePlot> layout = CreateLayout(tablePlot);
                headerRowCount = layout.HeaderRowCount;
                validPosition = layout.TryGetCellIndices(position, out rowIndex, out columnIndex);
                if (validPosition)
                {
                    tmpId = layout.CreateCellId(new CellPosition(rowIndex, columnIndex));
                }
            });

            if (!validPosition)
            {
                LiveVisualization.ClearHighlight();
                cellId = null;
                return false;
            }

            // start count from 0 to number of data rows, without headers.
            int markedDataRowIndex = rowIndex - headerRowCount;
            LiveVisualization.SetHighlight(markedDataRowIndex, Snapshot);
            cellId = tmpId;
            return true;
        }

        /// <summary>
        /// Unlike the base handler, a header click sorts only while Shift is held. Shift alone
        /// makes the column the sort, and Shift with Ctrl adds it to the sort. A click on a data
        /// cell marks that cell's row, toggling when Ctrl is held.
        /// </summary>
        public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
        {
            bool isHeader = false;
            bool validCell = false;
            bool addSortColumn = false;
            bool sortOnColumn = false;

            int rowIndex = 0;
            int columnIndex = 0;

            Snapshot.Read((tablePlot =>
            {
                var layout = CreateLayout(tablePlot);
                validCell = layout.TryGetCellIndices(position, out rowIndex, out columnIndex);
                if (validCell)
                {
                    isHeader = rowIndex < layout.HeaderRowCount;
                    if (isHeader && columnIndex >= 0 && columnIndex < tablePlot.TableColumns.Count)
                    {
                        // no sorting if the column is a non-existing column
                        if (tablePlot.TableColumns[columnIndex].DataColumn != null)
                        {
                            addSortColumn = shiftKey && ctrlKey;
                            sortOnColumn = shiftKey;
                        }
                    }
                }
            }));

            // A header click never marks rows, even when it does not sort.
            if (isHeader)
            {
                if (addSortColumn || sortOnColumn)
                {
                    var col = LiveVisualization.TableColumns[columnIndex];
                    LiveVisualization.SetSortByColumn(col, addSortColumn);
                }
            }
            else if (validCell)
            {
                MarkCellRange(new CellRange(rowIndex, columnIndex, rowIndex, columnIndex), ctrlKey);
            }
        }

        /// <summary>
        /// Applies a header context-menu choice to the column of cellId. If the id no longer
        /// resolves to a cell in the snapshot layout, the call does nothing. A resolved cell
        /// outside the header row or outside TableColumns throws.
        /// </summary>
        internal override void SetContextMenuOption(CellId<TablePlot> cellId, JsonBundle args)
        {
            int rowIndex;
            int columnIndex = 0;
            bool findCell = false;
            this.Snapshot.Read((TablePlot plot) =>
            {
                TableLayoutInternalFromVisualization<TablePlot> layout = this.CreateLayout(plot);
                CellPosition position;
                findCell = cellId.TryGetCellPosition(layout, out position);
                if (!findCell)
                {
                    return;
                }
                rowIndex = position.RowIndex;
                columnIndex = position.ColIndex;
                if (rowIndex != 0)
                {
                    throw new ArgumentOutOfRangeException("Invalid parameter rowIndex: " + rowIndex);
                }
                if (columnIndex < 0 || columnIndex >= plot.TableColumns.Count)
                {
                    throw new ArgumentOutOfRangeException("Invalid parameter columnIndex: " + columnIndex);
                }
            });

            if (!findCell)
            {
                return;
            }

            string method = args.GetString("method");
            string value = args.GetString("value");
            // The column index comes from the snapshot and is applied to the live columns.
            TableColumn tableColumn = this.LiveVisualization.TableColumns[columnIndex];

            switch (method)
            {
                case "columnWidth":
                    {
                        int width;
                        // A value that does not parse as an integer is ignored. A parsed width is
                        // written as given, without passing through EnforceMinMax.
                        if (int.TryParse(value, out width))
                        {
                            this.SetColumnWidth(columnIndex, width, false);
                        }
                        break;
                    }
                case "columnSorting":
                    TablePlotModify.SetSortOrder(this.LiveVisualization, tableColumn.DataColumn, value);
                    break;
                case "moveColumnFirst":
                    this.LiveVisualization.TableColumns.Move(columnIndex, 0);
                    break;
                case "moveColumnLast":
                    this.LiveVisualization.TableColumns.Move(columnIndex, this.LiveVisualization.TableColumns.Count - 1);
                    break;
                case "hideColumn":
                    this.LiveVisualization.TableColumns.RemoveAt(columnIndex);
                    break;
                default:
                    // Any other method name is offered to the style handler, and the call throws
                    // only when that handler returns false.
                    if (!this.HandleStyleMenuOptions(cellId, args))
                    {
                        throw new ArgumentException("Invalid method name: " + method);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs a style menu action against a TableStyling built from the snapshot. Only when the
        /// action reports success does it write the resulting overrides to the live plot. It
        /// returns false without changes when the cell id does not resolve or is not in the header
        /// row.
        /// </summary>
        private bool HandleStyleMenuOptions(CellId<TablePlot> cellId, JsonBundle args)
        {
            // Perform all the formatting operations on the standin styling object
            bool success = false;
            TableStyling styling = null;
            int columnIndex = 0;

            Snapshot.Read(plot =>
            {
                TableLayoutInternalFromVisualization<TablePlot> layout = CreateLayout(plot);
                CellPosition position;
                if (!cellId.TryGetCellPosition(layout, out position))
                {
                    return;
                }

                if (position.RowIndex != 0)
                {
                    return;
                }

                TableCell cell = layout.GetCells(new CellRange(position.RowIndex, position.ColIndex)).First();
                styling = new TableStyling
                (
                    position.RowIndex,
                    position.ColIndex,
                    plot.StyleOverridesJson,
                    plot.GetOverrideStyleSheet,
                    layout,
                    cell,
                    layout.GetContainerBoxWithoutOverrides()
                );
                columnIndex = position.ColIndex;

                success = TableContextualMenu.HandleStyleMenuOptions(args, styling);
            });

            // Propagate the outcome out of the read lambda
            if (success)
            {
                var visualization = LiveVisualization;
               // The whole override document and the column's header style are replaced in one
               // transaction. The header style is set to null when the individual bundle has no
               // Bundle.
               visualization.Transactions.ExecuteTransaction(() =>
               {
                   visualization.StyleOverridesJson = styling.StyleOverridesJson; // Switch out the entire value document
                   StyleBundle header = styling.IndividualStyleBundle;
                   visualization.TableColumns[columnIndex].HeaderStyle = header.Bundle != null ? header.ToJson() : null;
               });
            }
            return success;
        }

        /// <summary>
        /// Maps a menu sort value onto SortInfos inside one transaction, and an unknown value
        /// throws.
        /// </summary>
        private static void SetSortOrder(TablePlot plot, DataColumn dataColumn, string sortOrder)
        {
            plot.Transactions.ExecuteTransaction(() =>
            {
                switch (sortOrder)
                {
                    case "None":
                        // None on the primary column drops all sorting, including the secondary
                        // columns. On a secondary column only that entry is removed, and on an
                        // unsorted column nothing changes. Example: if sorted by A then B, None on
                        // B leaves A, and None on A leaves nothing.
                        if (plot.SortInfos.Contains(dataColumn))
                        {
                            if (plot.SortInfos[0].DataColumn == dataColumn)
                            {
                                plot.SortInfos.Clear();
                            }
                            else
                            {
                                plot.SortInfos.Remove(dataColumn);
                            }
                        }
                        break;
                    case "Ascending": SetPrimarySortColumn(plot, dataColumn, TablePlotColumnSortMode.Ascending); break;
                    case "Descending": SetPrimarySortColumn(plot, dataColumn, TablePlotColumnSortMode.Descending); break;
                    case "AscendingAdd": AddColumnToSortBy(plot, dataColumn, TablePlotColumnSortMode.Ascending); break;
                    case "DescendingAdd": AddColumnToSortBy(plot, dataColumn, TablePlotColumnSortMode.Descending); break;
                    default: throw new ArgumentException("Parameter sortOrder has invalid value: " + sortOrder);
                }
            });
        }

        /// <summary>
        /// Makes the column the only sort column unless it is already the primary one. In that case
        /// only its direction changes and the secondary columns stay. Example: if sorted by A then
        /// B, Ascending on B leaves just B ascending, while Descending on A keeps B as secondary.
        /// </summary>
        private static void SetPrimarySortColumn(TablePlot plot, DataColumn dataColumn, TablePlotColumnSortMode sortMode)
        {
            TableSortInfo sortInfo;
            bool columnFoundInSortInfos = plot.SortInfos.TryGetSortInfo(dataColumn, out sortInfo);
            bool columnIsPrimarySortColumn = columnFoundInSortInfos && plot.SortInfos[0].DataColumn == dataColumn;
            if (columnIsPrimarySortColumn)
            {
                // If the column to sort is already the primary sort column, just update its sort mode.
                sortInfo.SortMode = sortMode;
            }
            else
            {
                plot.SortInfos.Clear();
                plot.SortInfos.Add(dataColumn, sortMode);
            }
        }

        /// <summary>
        /// A column already in the sort gets its direction changed in place and keeps its position.
        /// Any other column is appended after the existing sort columns.
        /// </summary>
        private static void AddColumnToSortBy(TablePlot plot, DataColumn dataColumn, TablePlotColumnSortMode sortMode)
        {
            TableSortInfo sortInfo;
            bool columnFoundInSortInfos = plot.SortInfos.TryGetSortInfo(dataColumn, out sortInfo);
            if (columnFoundInSortInfos)
            {
                sortInfo.SortMode = sortMode; // Just set the new sort mode.
            }
            else
            {
                plot.SortInfos.Add(dataColumn, sortMode); // Secondary, not primary!
            }
        }
    }
}
