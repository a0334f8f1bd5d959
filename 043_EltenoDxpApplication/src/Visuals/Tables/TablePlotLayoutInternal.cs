/*
 * Concrete internal layout for TablePlot that creates cell identifiers, default layout options,
 * header context-menu state and class-styled cell boxes. GetContextMenuOptions extends the base
 * options only for the header row. It fills sorting state from the plot's SortInfos and, in author
 * mode, adds styling parameters from a TableStyling built on the clicked cell.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    [DoNotUseOutsideAssembly]
    internal sealed class TablePlotLayoutInternal : TablePlotBaseLayoutInternal<TablePlot>
    {
        public TablePlotLayoutInternal(TablePlot plot, AsyncRenderingHelper asyncRenderingHelper, Box containerBox, TableLayoutOptions layoutOptions, TableBoxCache cellStyleBoxCache) :
            base(layoutOptions, plot, asyncRenderingHelper, containerBox, cellStyleBoxCache)
        {
        }

        internal override CellId<TablePlot> CreateCellId(CellPosition position)
        {
            return new TablePlotCellId(this, position);
        }

        internal static TableLayoutOptions CreateDefaultLayoutOptions(Visualization plot, bool repeatColumnHeaders = true, bool repeatRowHeaders = true, int maxColumnWidth = 10000)
        {
            // Most options are fixed to true. The marking flag is set only when the plot's data
            // has a MarkingReference, and the last argument reflects CanReplaceValues for this
            // plot.
            return new TableLayoutOptions(TableLayoutInternal.TableSelectionIndicationMode.Row, true, plot.Data.MarkingReference != null, true, true, true, true, true, true, true, repeatColumnHeaders, repeatRowHeaders, true, maxColumnWidth, CanReplaceValues(plot));
        }

        internal override JsonBundle GetContextMenuOptions(int rowIndex, int columnIndex, bool isInAuthorMode)
        {
            JsonBundle options = base.GetContextMenuOptions(rowIndex, columnIndex, isInAuthorMode);

            // everything after this point is only for headers
            if (rowIndex != 0)
            {
                return options;
            }
            // A header request for a column outside TableColumns throws instead of returning
            // options.
            if (columnIndex < 0 || columnIndex >= Plot.TableColumns.Count)
            {
                throw new ArgumentOutOfRangeException("Invalid parameter columnIndex: " + columnIndex);
            }

            var cell = GetCells(new CellRange(rowIndex, columnIndex)).First();
            var styleBox = cell.StyleBox;

            options["enabled"] = true;
            if (TableSortInfoCollection.SortingSupported(cell.TableColumn.DataColumn))
            {
                options["sortingSupported"] = true;
                // These are the defaults for a sortable column that is not currently sorted, and
                // they are overwritten below when it is.
                options["columnSorting"] = "None";
                options["columnSortingAddEnabled"] = false;
                if (Plot.SortInfos.Count > 0)
                {
                    // When the column is the primary sort column, its state is reported as plain
                    // Ascending or Descending. For any other column, while some sort exists,
                    // adding to the sort is enabled, and a cell sorted ascending or descending
                    // reports AscendingAdd or DescendingAdd. Example: if the plot is sorted by A
                    // then B, and B sorts descending, the menu on B shows DescendingAdd.
                    if (Plot.SortInfos[0].DataColumn == cell.TableColumn.DataColumn)
                    {
                        switch (cell.SortMode)
                        {
                            case TableCell.ColumnSortMode.Ascending: options["columnSorting"] = "Ascending"; break;
                            case TableCell.ColumnSortMode.Descending: options["columnSorting"] = "Descending"; break;
                        }
                    }
                    else
                    {
                        options["columnSortingAddEnabled"] = true;
                        switch (cell.SortMode)
                        {
                            case TableCell.ColumnSortMode.Ascending: options["columnSorting"] = "AscendingAdd"; break;
                            case TableCell.ColumnSortMode.Descending: options["columnSorting"] = "DescendingAdd"; break;
                        }
                    }
                }
            }
            else
            {
                options["sortingSupported"] = false;
            }

            options["headerType"] = "ColumnHeader";
            // These entries start unchecked, and the header cell's current pixel width is included
            // with the width entry.
            options["columnWidth"] = false;
            options["columnWidthValue"] = cell.Size.Width;
            options["sizeToFit"] = false;
            options["moveColumnFirst"] = false;
            options["moveColumnLast"] = false;
            options["hideColumn"] = false;

            // Outside author mode only the sorting and column entries are returned. Header and
            // value styling entries are added in author mode only.
            if (!isInAuthorMode)
            {
                return options;
            }

            // The styling object combines the plot's style overrides with the container box
            // stripped of overrides. From these it reports whether this column has its own header
            // style.
            TableStyling styling = new TableStyling
            (
                rowIndex,
                columnIndex,
                Plot.StyleOverridesJson,
                Plot.GetOverrideStyleSheet,
                this,
                cell,
                GetContainerBoxWithoutOverrides()
            );
            var hasIndividualHeaderStyle = styling.HasIndividualHeaderStyle;
            options["individualHeaderStyle"] = hasIndividualHeaderStyle;
            options["individualHeaderStyleEnabled"] = true;

            TableContextualMenu.SetHeaderStyleParameters(options, styleBox);
            TableContextualMenu.SetColumnValueStyleParameters(options, styling);

            return options;
        }

        /// <summary>
        /// The header test comes first, so a flag carrying both header and value bits takes the
        /// header branch. Both branches build the same locked box under the container, differing
        /// only in the classes the flag assigns. A flag with neither bit throws.
        /// </summary>
        internal override Box GetCellBoxWithClassStyling(CellClassFlag classFlag)
        {
            if ((classFlag & CellClassFlag.ColumnHeader) != 0)
            {
                // There's at least one bit flag for a header cell type being set.
                Box box = new Box(ContainmentModel.TableCell, ContainerBox, null);
                TableStyling.AssignClassesToBox(classFlag, box);
                box.Lock();
                return box;
            }
            else if ((classFlag & CellClassFlag.ValueCell) != 0)
            {
                Box box = new Box(ContainmentModel.TableCell, ContainerBox, null);
                TableStyling.AssignClassesToBox(classFlag, box);
                box.Lock();
                return box;
            }
            else
            {
                throw new ArgumentException("Unknown cell type.");
            }
        }
    }
}
