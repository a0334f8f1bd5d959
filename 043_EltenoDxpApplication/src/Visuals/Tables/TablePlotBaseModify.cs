/*
 * Base for table plot edit operations that turn pointer input into changes on the live plot. Each
 * method first reads a snapshot through Snapshot.Read and builds a layout with CreateLayout to
 * resolve pixels, indices and current sizes. It copies what it needs into locals and only then
 * writes to LiveVisualization. Computed widths and heights pass through EnforceMinMax or
 * ForceRange before they are written, and multi-column changes run inside one transaction.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    [DoNotUseOutsideAssembly]
    internal abstract class TablePlotBaseModify<TTablePlot> : TableModify<TTablePlot> where
        TTablePlot : TablePlotBase
    {
        public TablePlotBaseModify(TTablePlot liveVisualization, Func<TTablePlot, TableLayoutInternalFromVisualization<TTablePlot>> createLayout, Snapshot<TTablePlot> snapshot) : base(liveVisualization, createLayout, snapshot)
        {
        }

        /// <summary>
        /// A click on a header cell of a column that has a DataColumn sorts by that column. Holding
        /// Shift and Ctrl together adds the column to the existing sort instead of replacing it.
        /// Clicks outside the header change nothing here.
        /// </summary>
        public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
        {
            int rowIndex;
            bool isHeader = false;

            bool addSortColumn = false;
            bool sortByColumn = false;
            int columnIndex = 0;

            Snapshot.Read((tablePlot =>
            {
                var layout = CreateLayout(tablePlot);
                if (layout.TryGetCellIndices(position, out rowIndex, out columnIndex))
                {
                    isHeader = rowIndex < layout.HeaderRowCount;
                    if (isHeader && columnIndex >= 0 && columnIndex < tablePlot.TableColumns.Count)
                    {
                        // no sorting if the column is a non-existing column
                        if (tablePlot.TableColumns[columnIndex].DataColumn != null)
                        {
                            // Stays false for a column without a DataColumn, and the sort below
                            // then does not run.
                            addSortColumn = shiftKey && ctrlKey;
                            sortByColumn = true;
                        }
                    }
                }
            }));

            if (sortByColumn)
            {
                // Only a header hit on an existing column with a DataColumn reaches this point.
                var col = LiveVisualization.TableColumns[columnIndex];
                LiveVisualization.SetSortByColumn(col, addSortColumn);
            }
        }

        /// <summary>
        /// All target widths are computed from the same snapshot before anything is written, so
        /// each delta applies to the width the column had before this call. The arrays are read
        /// pairwise by index, so deltaWidths must be at least as long as columnIndeces or the
        /// indexer throws.
        /// </summary>
        internal override void SetColumnWidths(int[] columnIndeces, int[] deltaWidths)
        {
            var columnWidths = new List<int>();

            Snapshot.Read((tablePlot =>
            {
                var layout = CreateLayout(tablePlot);
                for (int i = 0; i < columnIndeces.Length; i++)
                {
                    int columnIndex = columnIndeces[i];
                    int deltaWidth = deltaWidths[i];

                    // Example: a 120 pixel column with delta -30 gives 90, and EnforceMinMax then
                    // keeps it within the allowed width range.
                    int width = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(columnIndex) + deltaWidth);
                    columnWidths.Add(width);
                }
            }));

            // A single transaction wraps every column write, and passing false limits each call to
            // its own column.
            LiveVisualization.Transactions.ExecuteTransaction(() =>
            {
                for (int i = 0; i < columnIndeces.Length; i++)
                {
                    int columnIndex = columnIndeces[i];
                    int width = columnWidths[i];
                    SetColumnWidth(columnIndex, width, false);
                }
            });
        }

        /// <summary>
        /// The delta is added to the column's current width as the snapshot layout reports it, and
        /// the result is clamped before it is written. With applyToAllColumns, every column
        /// receives that same resulting width.
        /// </summary>
        internal override void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns)
        {
            int width = 0;
            Snapshot.Read(tablePlot =>
            {
                var layout = CreateLayout(tablePlot);
                width = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(cell.ColIndex) + deltaWidth);
            });
            SetColumnWidth(cell.ColIndex, width, applyToAllColumns);
        }

        protected void SetColumnWidth(int columnIndex, int width, bool applyToAllColumns)
        {
            // Every column gets the same absolute width inside a single transaction.
            if (applyToAllColumns)
            {
                LiveVisualization.Transactions.ExecuteTransaction(() =>
                {
                    foreach (TableColumn column in LiveVisualization.TableColumns)
                    {
                        column.Width = width;
                    }
                });
            }
            else
            {
                LiveVisualization.TableColumns[columnIndex].Width = width;
            }
        }

        internal override void MoveColumn(int fromIndex, int toIndex)
        {
            LiveVisualization.TableColumns.Move(fromIndex, toIndex);
        }

        public override void ClearHighlight()
        {
            LiveVisualization.ClearHighlight();
        }

        /// <summary>
        /// Resizes either the header height or the data row height, depending on which row the
        /// pixel y falls in. Heights are stored in lines, so the pixel delta is converted with a
        /// pixels-per-line factor read from the snapshot layout.
        /// </summary>
        internal override void SetRowHeight(long y, int deltaHeight)
        {
            int rowIndex = 0;
            int headerRowCount = 0;
            int headerLineHeight = 0;
            int lineHeight = 0;
            bool allowResizeRows = false;
            bool allowResizeFrozenRows = false;

            if (deltaHeight == 0)
            {
                return;
            }

            Snapshot.Read(plot =>
            {
                var layout = (TableLayoutInternalFromVisualization<TTablePlot>)CreateLayout(plot);
                allowResizeFrozenRows = layout.Options.AllowResizeFrozenRows;
                allowResizeRows = layout.Options.AllowResizeRows;
                rowIndex = layout.MapPixelToRow(y);
                headerRowCount = layout.HeaderRowCount;
                // Pixels per header line are the first row's pixel height divided by the plot's
                // header height in lines. For example, 60 pixels over 3 lines gives 20.
                headerLineHeight = layout.GetRowHeight(0) / plot.HeaderHeight; //Using layout.HeaderHeight will return uncertain result
                // Pixels per data line are computed the same way. For example, a 40 pixel row over
                // 2 lines gives 20.
                lineHeight = layout.RowHeight / plot.RowHeight;
            });
            // Rows above HeaderRowCount are header rows and obey the frozen-row resize option. All
            // other rows obey the general row resize option.
            if (rowIndex < headerRowCount)
            {
                if (!allowResizeFrozenRows)
                {
                    return;
                }

                LiveVisualization.HeaderHeight = ForceRange(LiveVisualization.HeaderHeight + ConvertToLines(headerLineHeight, deltaHeight));
            }
            else
            {
                if (!allowResizeRows)
                {
                    return;
                }

                LiveVisualization.RowHeight = ForceRange(LiveVisualization.RowHeight + ConvertToLines(lineHeight, deltaHeight));
            }
        }
    }
}
