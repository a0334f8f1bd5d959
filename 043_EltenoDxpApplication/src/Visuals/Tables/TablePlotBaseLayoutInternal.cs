/*
 * Lays out a plot-driven table as one header row followed by the plot's cell-map rows, and turns
 * plot cells into styled TableCell objects for drawing. Row geometry is fixed at construction from
 * the plot's line counts, font heights and cell margins, so row offsets and pixel-to-row mapping
 * are plain arithmetic. GetCellsBase builds header cells for layout row 0 and content cells from
 * the plot's cell map shifted down by one row. It can first post value and image requests, so
 * virtual columns and custom renderers are filled in by worker threads. Style boxes come from a
 * shared, lock-guarded cache keyed by class flags and column style text, and the highlight and
 * navigation members step between marked rows of the plot's data view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// Subclass of TableLayoutInternal to use for all TablePlots and the CategoryMedia Table. 
	/// Assumes that ColumnCount is equal to tablePlot.TableColumns.Count.
    /// </summary>
    internal class TablePlotBaseLayoutInternal<TTable> : TableLayoutInternalFromVisualization<TTable>
        where TTable : TablePlotBase
    {
        #region Variables and constructor.
        /// <summary>
        /// Supplies the dispatchers that hand virtual-column value requests and custom renderer
        /// work to worker threads.
        /// </summary>
        private AsyncRenderingHelper asyncRenderingHelper;

        /// <summary>
        /// Always CellMargins.Default; the value-cell and frozen-row margins used for every cell
        /// are read from it.
        /// </summary>
        private CellMargins cellMargins;

        /// <summary>
        /// Set through the visualization helper with a selector over TableColumns.Count;
        /// ColumnCount returns it unchanged.
        /// </summary>
        private int columnCount;        // Immutable.

        /// <summary>
        /// The plot's frozen column count: content columns below it get the RowHeader flag, and the
        /// last of them gets a solid border.
        /// </summary>
        private int frozenColumnCount;  // Immutable.

        private FontInfo? tableFont;        // Immutable.

        private FontInfo? headerFont;       // Immutable. 

        /// <summary>
        /// Pixel height of layout row 0: header line count times header font height, plus the
        /// frozen-row vertical margin.
        /// </summary>
        private int headerRowHeight;    // Immutable.

        private TableCellBorderStyle plotCellBorderStyle; // Immutable.

        /// <summary>
        /// Header height in lines, not pixels; header text only wraps when this is greater than
        /// one.
        /// </summary>
        private int plotHeaderRowHeight; // Immutable.

        /// <summary>
        /// Row height in lines, not pixels; value text only wraps when this is greater than one.
        /// </summary>
        private int plotRowHeight;      // Immutable.

        /// <summary>
        /// Pixel height of every content row, for example 2 lines at a 14 px font plus a 6 px
        /// vertical margin gives 34.
        /// </summary>
        private int rowHeight;          // Immutable.

        private bool wrapCellText;     // Immutable.

        private bool wrapHeaderText;   // Immutable.

        private int headerFontHeight;  // Immutable.

        /// <summary>
        /// Passed to every TableCell built here, header cells included.
        /// </summary>
        private bool useSeparateColorForMarkedItems;   // Immutable.

        // Holds box and it's string representation.
        private readonly TableBoxCache styleBoxCache;

        /// <summary>
        /// Row geometry, fonts, wrapping and frozen columns are copied from the plot once here, so
        /// all later layout calls work from the same values; only RowCount and navigation read the
        /// plot's cell map live.
        /// </summary>
        public TablePlotBaseLayoutInternal(TableLayoutOptions layoutOptions, TTable plot,
            AsyncRenderingHelper asyncRenderingHelper, Box containerBox, TableBoxCache cellStyleBoxCache)
            : base(layoutOptions, plot, containerBox)
        {
            cellMargins = CellMargins.Default;
            tableFont = plot.TableFontInfo;
            headerFont = plot.TableHeaderFontInfo;

            // Fonts are resolved against the container box so their pixel line heights can be
            // measured.
            SfFont tableSfFont = plot.GetCachedFontValue(TablePlotBase.PropertyNames.TableFont, containerBox);
            SfFont headerSfFont = plot.GetCachedFontValue(TablePlotBase.PropertyNames.TableHeaderFont, containerBox); 

            // Pixel height of the text area of a value cell: the configured line count times one
            // line of the table font.
            int valueCellHeight = plot.RowHeight * FontHeightCache.GetHeight(tableSfFont);
            Margins valueCellMargin = CellMargins.ValueCellMargin;
            rowHeight = valueCellHeight + valueCellMargin.Vertical;

            headerFontHeight = FontHeightCache.GetHeight(headerSfFont);
            // HeaderFontHeight reads the field assigned on the line above, so these two steps must
            // stay in this order.
            int frozenCellHeight = plot.HeaderHeight * HeaderFontHeight;
            Margins frozenRowMargin = CellMargins.FrozenRowMargin;
            headerRowHeight = frozenCellHeight + frozenRowMargin.Vertical;

            plotHeaderRowHeight = plot.HeaderHeight;
            plotRowHeight = plot.RowHeight;
            plotCellBorderStyle = (TableCellBorderStyle)plot.CellBorderStyle;
            frozenColumnCount = plot.FrozenCount;
            // ColumnCount is whatever this helper writes to columnCount; the selector itself
            // yields TableColumns.Count.
            Visualization.AssignColumnCountButIfAlteredRenderingAssignZero(plot, tableWorker => tableWorker.TableColumns.Count, out columnCount);

            this.asyncRenderingHelper = asyncRenderingHelper;

            wrapCellText = plot.WrapCellText;
            wrapHeaderText = plot.WrapHeaderText;

            useSeparateColorForMarkedItems = plot.UseSeparateColorForMarkedItems;
            styleBoxCache = cellStyleBoxCache;
        }
        #endregion

        #region TableLayoutInternal Overrides

        public override int ColumnCount
        {
            get { return columnCount; }
        }

        public override FontInfo? Font
        {
            get { return tableFont; }
        }

        public override int HeaderColumnCount
        {
            get { return frozenColumnCount; }
        }

        public override int HeaderRowCount
        {
            get { return 1; }
        }

        public override int RowCount
        {
            // Layout row 0 is the header, so content rows are the cell-map rows shifted by one: a
            // cell map of 10 rows gives a RowCount of 11.
            get { return HeaderRowCount + Plot.CellMap.RowCount; }
        }

        public override PixelPoint ScrollPosition
        {
            get { return Plot.InternalScrollPosition; }
        }

        /// <summary>
		/// Creates the value cell of a TableBase to be rendered, unless its renderer is a builtin renderer, and returns it as a TableImage.
		/// Also sets the dispatchers that let the value and the image be fetched by a worker thread.
		/// </summary>
		/// <param name = "tableColumnIndex"></param>
		/// <param name = "sortedDataRowIndex"></param>
		/// <param name = "viewRowIndex">row index of the view.</param>
		/// <param name = "cellWidth"></param>
		/// <param name = "sizeProvider"></param>
		/// <returns>an empty TableImage if the position is out of range or the renderer is builtin.</returns>
        internal TableImage RenderCellImage(int tableColumnIndex, int sortedDataRowIndex, int viewRowIndex, int cellWidth, TableCellImageSizeProvider? sizeProvider)
        {
            TablePlotBase plot = Plot;
            DataTable dataTable = plot.Data.DataTableReference;

            // External tables are bounded by the view row against the cell map, in-memory tables
            // by the sorted data row against the data table; a missing table, a bad column or a
            // row outside these bounds yields a TableImage with no cell.
            if (dataTable == null
                || tableColumnIndex < 0 || tableColumnIndex >= plot.TableColumns.Count
                || (dataTable.IsExternal && (viewRowIndex < 0 || viewRowIndex >= plot.CellMap.RowCount)
                    || !dataTable.IsExternal && (sortedDataRowIndex < 0 || sortedDataRowIndex >= dataTable.RowCount)))
            {
                return new TableImage();
            }

            TableColumn tableColumn = plot.TableColumns[tableColumnIndex];
            VirtualColumn virtualColumn = tableColumn.VirtualColumn;
            ValueRendererSettings valueRendererSettings = tableColumn.ValueRendererSettings;
            DataType dataType = tableColumn.DataType;

            // Default and link renderers draw no image, so no cell is built for them.
            if (IsBuiltInRenderer(valueRendererSettings))
            {
                return new TableImage();
            }

            // The bounds sit at the origin because this cell is only used to produce an image, not
            // to be placed in the grid; its height is one full content row.
            PixelRectangle cellBounds = new PixelRectangle(0, 0, cellWidth, RowHeight);
            Margins cellMargins = CellMargins.ValueCellMargin;
            // The image is always for a value cell; in-memory tables send a view row of -1.
            CellClassFlag cellClassFlags = CellClassFlag.ValueCell;
            Box cellBox = GetCellBox(tableColumn.HeaderStyle, cellClassFlags);

            TableCell tableCell = new TableCell(TableCellType.Value, string.Empty,
                TableCell.GetTextAlign(dataType, cellBox.TableTextAlign),
                cellBounds, cellMargins, -1, -1, new CellRange(-1, -1), false, UnmarkedColorEffect, MarkedColorEffect, ContainerBox.Color, ContainerBox.SecondaryColor, cellBox, ContainerBox, useSeparateColorForMarkedItems)
            {
                TableColumn = tableColumn
            };
            
			// Virtual columns carry their own value properties; other columns use the properties
			// of the underlying data column.
			tableCell.SetDataValueProperties(virtualColumn == null
				? new DataValueProperties(tableColumn.DataColumn.Properties)
				: new DataValueProperties(virtualColumn.Properties));
			tableCell.SetSortedDataRowIndex(sortedDataRowIndex);
			tableCell.ViewRowIndex = viewRowIndex;

			// The size provider is called once the data properties and row indices are set, so it
			// can base the image size on them.
			if (sizeProvider != null)
			{
				Size size = sizeProvider(tableCell);
				tableCell.SetImageSize(size);
			}

			if (virtualColumn == null)
			{
				DataValue cellValue;
				// External tables are read through the plot's cell map at the view row; in-memory
				// tables are read directly by sorted data row.
				if (dataTable.IsExternal)
				{
					// NOTE: This code is an obviously unsatisfactory hack.
					cellValue = plot.GetCells(new CellRange(viewRowIndex, tableColumnIndex, viewRowIndex, tableColumnIndex), AdditionalCellInformation.All).Single().GetDataValue();
				}
				else
				{
					cellValue = tableColumn.DataColumn.RowValues.GetValue_POOR_PERFORMANCE(sortedDataRowIndex);
				}
				tableCell.SetDataValue(cellValue);
				tableCell.SetText(TableCell.Format(cellValue, tableColumn.DataColumn.Properties.Formatter));
			}
			else
			{
				// Virtual values are not known here; the cell gets a dispatcher so the value can
				// be requested later, and its text stays empty.
				tableCell.SetVirtualValueRequestDispatcher(AsyncRenderingHelper.GetVirtualValueRequestDispatcher(virtualColumn));
			}

            if (!IsBuiltInRenderer(valueRendererSettings))
            {
                // Hooks the cell to the column's custom renderer work, which produces the image on
                // a worker thread.
                tableCell.SetValueRendererWorkDispatcher(AsyncRenderingHelper.GetValueRendererWorkDispatcher(tableColumn));
            }

            // The TableImage copies the cell's current image, margin and size at construction
            // time.
            return new TableImage(tableCell);
        }

        /// <summary>
        /// Compares exact runtime types, so only DefaultValueRendererSettings and
        /// LinkValueRendererSettings themselves count as built-in; a type derived from either is
        /// treated as a custom renderer.
        /// </summary>
        protected static bool IsBuiltInRenderer(ValueRendererSettings valueRendererSettings)
        {
            Type valueRendererSettingsType = valueRendererSettings.GetType();

            if (valueRendererSettingsType == typeof (DefaultValueRendererSettings))
            {
                return true;
            }

            if (valueRendererSettingsType == typeof (LinkValueRendererSettings))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// All cell requests go through GetCellsBase, which handles header and content rows alike.
        /// </summary>
        protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider? sizeProvider, bool postWorkerRequests)
        {
            return GetCellsBase(range, sizeProvider, postWorkerRequests);
        }

        #region Locals

        [Protected]
        internal AsyncRenderingHelper AsyncRenderingHelper
        {
            get { return asyncRenderingHelper; }
        }

        internal CellMargins CellMargins
        {
            get { return cellMargins; }
        }

        [Protected]
        internal FontInfo? HeaderFont
        {
            get { return headerFont; }
        }

        protected int HeaderFontHeight
        {
            get { return headerFontHeight; }
        }

        internal override bool IndicateFrozenColumns
        {
            get { return true; }
        }

        /// <summary>
        /// Starts below the frozen header row at x = 0 and spans the frozen and content columns, so
        /// row headers can be marked too.
        /// </summary>
        internal override PixelRectangle MarkableArea
        {
            get
            {
                return new PixelRectangle(0, FrozenRowsHeight,
                    FrozenColumnsWidth + ContentCellsWidth, ContentCellsHeight);
            }
        }

        internal override int RowHeight
        {
            get { return rowHeight; }
        }

        [Protected]
        internal FontInfo? TableFont
        {
            get { return tableFont; }
        }
        #endregion

        /// <summary>
        /// Requires both a data table and the licensed replace-values feature from the plot's
        /// LicenseManager service.
        /// </summary>
        protected static bool CanReplaceValues(Visualization plot)
        {
            return plot.Data.DataTableReference != null && plot.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ReplaceValuesInVisualizations);
		}

        /// <summary>
        /// Reads the configured width straight from the plot's column at the same index, which
        /// relies on layout columns matching TableColumns one to one.
        /// </summary>
        protected override int GetModelColumnWidthDoNotUse(int columnIndex)
        {
            return Plot.TableColumns[columnIndex].Width;
        }

        /// <summary>
        /// A one-row range gives headerRowHeight for row 0 and RowHeight for any other row; a
        /// single row fits in an int.
        /// </summary>
        public override int GetRowHeight(int rowIndex)
        {
            return (int)GetRowRangeHeight(rowIndex, rowIndex);
        }

        /// <summary>
        /// The column is ignored; layout row 1 maps to view row 0, and the header row maps to -1.
        /// </summary>
        public override int GetViewRowIndex(int rowIndex, int columnIndex)
        {
            return rowIndex - HeaderRowCount;
        }

        /// <summary>
        /// Every cell reports itself editable, header cells included.
        /// </summary>
        public override bool IsCellEditable(int rowIndex, int columnIndex)
        {
            return true;
        }

        /// <summary>
        /// The offset of a row is the height of all rows above it, for example with a 40 px header
        /// and 34 px rows, row 3 starts at 40 + 2 × 34 = 108.
        /// </summary>
        public override long GetRowOffset(int rowIndex)
        {
            if (rowIndex == 0)
            {
                return 0;
            }

            return GetRowRangeHeight(0, rowIndex - 1);
        }

        /// <summary>
        /// Only the upper row bound is checked here, so any row index below HeaderRowCount passes;
        /// the column must lie in 0..ColumnCount-1.
        /// </summary>
        private void AssertIsHeader(int rowIndex, int columnIndex)
        {
            if (rowIndex >= HeaderRowCount)
            {
                throw new ArgumentException("This is not a header cell: " + rowIndex + ", " + columnIndex);
            }

            if (columnIndex < 0 || columnIndex >= ColumnCount)
            {
                throw new ArgumentException("Column not in range: " + columnIndex, nameof(columnIndex));
            }
        }

        /// <summary>
        /// Individual styles exist only for header cells and are stored as JSON on the column's
        /// HeaderStyle.
        /// </summary>
        internal override JsonBundle GetIndividualStyleBundle(int rowIndex, int columnIndex)
        {
            AssertIsHeader(rowIndex, columnIndex);
            return JsonBundle.Deserialize(Plot.TableColumns[columnIndex].HeaderStyle);
        }

        /// <summary>
        /// The header flag is checked first, so a flag set carrying both header and value bits gets
        /// the header font; a flag set carrying neither throws.
        /// </summary>
        internal virtual Box GetCellBoxWithClassStyling(CellClassFlag classFlag)
        {
            if ((classFlag & CellClassFlag.ColumnHeader) != 0)
            {
                FontOverrideBox ret = new FontOverrideBox(ContainmentModel.TableCell, ContainerBox, null, Plot.TableHeaderFontInfo);
                TableStyling.AssignClassesToBox(classFlag, ret);
                ret.Lock();
                return ret;
            }

            if ((classFlag & CellClassFlag.ValueCell) != 0)
            {
                FontOverrideBox ret = new FontOverrideBox(ContainmentModel.TableCell, ContainerBox, null, Plot.TableFontInfo);
                TableStyling.AssignClassesToBox(classFlag, ret);
                ret.Lock();
                return ret;
            }

            throw new ArgumentException("Unknown cell type.");
        }

		/// <summary>
		/// Fetch cells by base measures.
		/// Also post a request for their values to be fetched by a worker thread.
		/// </summary>
        internal IEnumerable<TableCell> GetCellsBase(CellRange range, TableCellImageSizeProvider? sizeProvider, bool postWorkerRequests)
        {
			// Because this method is an iterator, range validation and request posting only run
			// when enumeration starts, and an empty range yields nothing without validation.
			if (range.IsEmpty)
			{
				yield break;
			}

			TablePlotBase plot = Plot;
			ValidateValidRange(range);

			CellRange cellMapRange;
			// Translates layout rows to cell-map rows by subtracting the header: layout rows 0..3
			// become map rows 0..2 and rows 2..5 become 1..4; a range covering only the header has
			// no content rows at all.
			if (range.FirstRowIndex == 0 && range.LastRowIndex == 0)
			{
				cellMapRange = CellRange.Empty;
			}
			else
			{
				cellMapRange = new CellRange(Math.Max(0, range.FirstRowIndex - 1), range.FirstColumnIndex, Math.Max(0, range.LastRowIndex - 1), range.LastColumnIndex);
			}

			// Requests are posted for the whole content range before any cell is yielded, so
			// worker threads can start on values and images early.
			if (postWorkerRequests)
			{
				PostVirtualDataValueRequests(cellMapRange);
			}

			// Header cells are built only when the range includes layout row 0; their height is
			// the header row height and their offset is zero.
			if (range.FirstRowIndex == 0)
			{
				long rowOffset = GetRowOffset(0);
				long rowRangeHeight = GetRowRangeHeight(0, 0);

				for (int colIndex = range.FirstColumnIndex; colIndex <= range.LastColumnIndex; colIndex++) 
				{
					TableColumn tablePlotColumn = plot.TableColumns[colIndex];

					PixelRectangle cellBounds = new PixelRectangle(GetColumnOffset(colIndex), rowOffset, GetColumnWidth(colIndex), rowRangeHeight);
					TableCell subCell = GetHeaderCellBase(0, colIndex, Plot, tablePlotColumn, cellBounds);
					// The class flag is assigned rather than merged here, replacing whatever
					// GetHeaderCellBase set, and then column pseudo-classes are added on top.
					subCell.CellClassFlag = GetCellClassFlag(0, colIndex);
                    subCell.CellClassFlag = AddColumnStylingPseudoClasses(colIndex, subCell.CellClassFlag);

                    if (sizeProvider != null)
                    {
                        Size size = sizeProvider(subCell);
                        subCell.SetImageSize(size);
                    }

					yield return subCell;
				}
			}

			// Content cells exist only if the range reaches past the header row; their bounds,
			// flags and image sizes are built per plot cell.
			if (range.LastRowIndex > 0)
			{
				// Both text colours are read once from the container box and shared by every
				// content cell in this call.
				ColorInfo primaryTextColor = ContainerBox.Color;
				ColorInfo secondaryTextColor = ContainerBox.SecondaryColor;

				foreach (TablePlotCell plotCell in plot.GetCells(cellMapRange, AdditionalCellInformation.All))
				{
					PixelRectangle bounds = GetCellBounds(plotCell);
					TableCell cell = GetContentCell(plotCell.RowIndex, plotCell.ColIndex, plotCell, plotCell.TablePlotColumn, plotCell.DataType, bounds, primaryTextColor, secondaryTextColor, plotCell.RendererSettings);
                    // Merged with |= so flags set inside GetContentCell, such as RowHeader and
                    // LevelLast for frozen columns, are kept.
                    cell.CellClassFlag |= GetCellClassFlag(plotCell.RowIndex, plotCell.ColIndex);

                    cell.CellClassFlag = AddColumnStylingPseudoClasses(plotCell.ColIndex, cell.CellClassFlag);
                    cell.CellClassFlag = AddRowStylingPseudoClasses(plotCell.RowIndex, cell.CellClassFlag);

                    if (sizeProvider != null)
                    {
                        Size size = sizeProvider(cell);
                        cell.SetImageSize(size);
                    }

					yield return cell;
				}
			}
		}

		/// <summary>
		/// The plot cell's row index is used as a layout row, so the header row's height is already
		/// counted in its offset.
		/// </summary>
		internal virtual PixelRectangle GetCellBounds(TablePlotCell tableCell) 
		{
			return new PixelRectangle(GetColumnOffset(tableCell.ColIndex), GetRowOffset(tableCell.RowIndex), GetColumnWidth(tableCell.ColIndex), GetRowHeight(tableCell.RowIndex));
		}

		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
		{
			foreach (TableCell cell in GetHighlightedTableCells(visibleBounds, highlight))
			{
				// The highlight starts at the cell's X and is widened to the row headers plus all
				// content columns, so the whole row is highlighted.
				long width = RowHeadersWidth + ContentCellsWidth; // Draw a highlight that is larger thant the content cells when highlighting rows.

				yield return new PixelRectangle(cell.Bounds.X, cell.Bounds.Y, width, cell.Bounds.Height);
			}
		}

		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(IEnumerable<CellPosition> cells)
		{
			foreach (CellPosition cellPosition in cells)
			{
				PixelRectangle cellBounds = GetCellsBounds(new CellRange(cellPosition));
				// Same full-row widening as above, starting from the bounds of the single given
				// cell.
				long width = RowHeadersWidth + ContentCellsWidth; // Draw a highlight that is larger thant the content cells when highlighting rows.

				yield return new PixelRectangle(cellBounds.X, cellBounds.Y, width, cellBounds.Height);
			}
		}

		internal override IEnumerable<CellPosition> GetHighlightedCells(CellPosition cellPosition)
		{
			// Positions outside the table yield nothing; any in-range position, header included,
			// is returned unchanged.
			if(cellPosition.ColIndex < 0 || cellPosition.ColIndex > ColumnCount -1 || cellPosition.RowIndex < 0 || cellPosition.RowIndex > RowCount -1)
			{
				yield break;
			}

			yield return cellPosition;
		}

		private IEnumerable<TableCell> GetHighlightedTableCells(PixelRectangle visibleBounds, object highlight)
		{
			// Only an IndexSet with exactly one marked row produces a highlight; any other object
			// or count yields nothing.
			IndexSet? markingIndexSet = highlight as IndexSet;
			if (markingIndexSet == null || markingIndexSet.Count != 1)
			{
				// No or multi marking 
				yield break;
			}

			int markedSortedDataRowIndex = markingIndexSet.First;
			// For example, marked sorted row 4 becomes layout row 5, because layout row 0 is the
			// header.
			int rowIndex = markedSortedDataRowIndex + 1; // Transforming the sorted data row index to a view row index.
			if(rowIndex < 1)
			{
				yield break;
			}

			// A zero-width or zero-height view gives an empty visible range instead of calling
			// GetCellRange.
			CellRange cellRange = visibleBounds.Height == 0 || visibleBounds.Width == 0 ? CellRange.Empty : GetCellRange(visibleBounds);

			// We are not showing the marked row as it is not visible.
			if (rowIndex < cellRange.FirstRowIndex || rowIndex > cellRange.LastRowIndex)
			{
				yield break;
			}

			// Only the cell in column 0 of the marked row is returned; callers widen it to the
			// full row.
			TableCell tableCell = GetCells(new CellRange(rowIndex, 0)).First();
			yield return tableCell;
		}

		internal override IEnumerable<CellPosition> GetHighlightedCells(PixelRectangle visibleBounds, object highlight)
		{
			foreach(TableCell tableCell in GetHighlightedTableCells(visibleBounds, highlight))
			{
				yield return new CellPosition(tableCell.RowIndex, tableCell.ColumnIndex);
			}
		}

		internal override string GetTupleId(int rowIndex, int columnIndex)
		{
			// The tuple id comes from the cell id built for this position.
			return CreateCellId(new CellPosition(rowIndex, columnIndex)).GetTupleId();
		}

		/// <summary>
		/// Gets the height of the specified range in pixels.
		/// </summary>
		/// <remarks>
		/// Note that 'GetRowRangeHeight(X, X+1) != GetRowRangeHeight(X, X) + GetRowRangeHeight(X+1, X+1)', since
		/// margins exist between cells.
		/// </remarks>
        internal override long GetRowRangeHeight(int fromRow, int toRow)
        {
            long height = 0;
            // Starting at row 0 adds the header height once and then counts from row 1, so
            // GetRowRangeHeight(0, 2) with a 40 px header and 34 px rows is 40 + 2 × 34 = 108.
            if (fromRow == 0)
            {
                height += headerRowHeight;
                ++fromRow;
            }

            // Widened to long before multiplying so very tall tables do not overflow an int.
            height += ((long)RowHeight * (toRow + 1 - fromRow));

            return height;
        }

        /// <summary>
        /// Maps a pixel y-coordinate to a row index.
        /// </summary>
        /// <param name="y">The pixel y-coordinate.</param>
        /// <returns>A row index, 0 <= X < RowCount.</returns>
        internal override int MapPixelToRow(long y)
        {
            // Any y inside the header band maps to row 0.
            long headerHeight = GetRowRangeHeight(0, 0);
            if (y < headerHeight)
            {
                return 0;
            }

            // Below the header each RowHeight band is one row, for example y = 100 with a 40 px
            // header and 34 px rows gives 1 + 60 / 34 = 2, then clamped to the row range.
            return LimitToRowRange((int) (1 + ((y - headerHeight) / RowHeight)));
        }

		internal override bool TryGetNavigateHighlight(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
        {
            // Highlight navigation moves one row up or down and keeps the column.
            return TryNavigateRow(startCell, direction, out endCell);
        }

		internal override bool TryGetNextMarkedCell(object? highlightObject, PixelRectangle visibleBounds, NavigateDirection direction, out CellPosition endCell)
        {

			// With a current highlight the search starts next to it; without one it starts from
			// the edge of the visible range in the direction of travel.
			if (TryGetFirstHighlightedCell(highlightObject, visibleBounds, this, out CellPosition startCell))
            {
				// The search starts one row above or below the highlighted row. A highlight on the
				// header has no row-relative start and yields false.
				if (startCell.RowIndex >= HeaderRowCount)
				{
					// Converts the highlighted layout row to a data view row and steps once, for
					// example layout row 5 moving down starts the search at view row 5.
					int rowIndex = startCell.RowIndex - HeaderRowCount;
					rowIndex += direction == NavigateDirection.Up ? -1 : 1;

					var dataView = Plot.DataView;
					if (dataView != null && TryFindFirstMarkedRow(dataView, rowIndex, direction == NavigateDirection.Up, out var markedItemRow))
					{
						// The found data view row is shifted back by the header row to give a
						// layout row.
						endCell = new CellPosition(markedItemRow + HeaderRowCount, startCell.ColIndex);
						return true;
					}
				}
			}
            else
            {
                // With no highlight, moving down searches from the last visible row and moving up
                // searches from the first visible row.
                CellRange cells = GetCellRange(visibleBounds);

				var dataView = Plot.DataView;
				if (direction == NavigateDirection.Down)
				{
					if (dataView != null && TryFindFirstMarkedRow(dataView, cells.LastRowIndex, false, out var nextMarkedIndex))
					{
						endCell = new CellPosition(nextMarkedIndex + HeaderRowCount, startCell.ColIndex);
						return true;
					}
				}
				else
				{
					if (direction == NavigateDirection.Up && dataView != null && TryFindFirstMarkedRow(dataView, cells.FirstRowIndex, true, out int markedItemRow))
					{
						endCell = new CellPosition(markedItemRow + HeaderRowCount, startCell.ColIndex);
						return true;
					}
				}
			}

            // On failure the out cell is the start cell, and the caller receives false.
            endCell = startCell;
            return false;
        }

		private static bool TryFindFirstMarkedRow(DataView2WithHierarchies view, int startIndex, bool directionUp, out int markedRowIndex)
		{
			// -1 is the not-found marker tested by the return statement.
			markedRowIndex = -1;

			if(view == null)
			{
				return false;
			}

			int dataViewRowCount = view.GetRowCount();
			if (dataViewRowCount == 0)
			{
				return false;
			}

			// A start index outside the view gives false rather than being clamped.
			if (startIndex < 0 || startIndex >= dataViewRowCount)
			{
				return false;
			}

			// Rows are marked through a boolean column that must exist in the view under
			// PlotDataModel.MarkingColumnName.
			if (!view.TryGetColumn(PlotDataModel.MarkingColumnName, out IDataColumn markingColumn))
			{
				return false;
			}

			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			ExpressionCursor<bool> markingColumnCursor = builder.Create<bool>(markingColumn);
			// The cursor is limited to marked rows and to a window from the start towards the top
			// of the view, or from the start to the last row.
			builder.WhereColumnIs(markingColumn, true);

			if (directionUp)
			{
				builder.WhereWindow(0, startIndex);
			}
			else
			{
				builder.WhereWindow(startIndex, dataViewRowCount - 1);
			}

			var rowIndexCursor = builder.CreateRowIndex();
			using (DataRowCursor2 cursor = builder.Build())
			{
				// Moving down stops at the first marked row visited; moving up visits every marked
				// row in the window and keeps the last one visited.
				while (cursor.MoveNext())
				{
					if (markingColumnCursor.CurrentValue)
					{
						if (directionUp && rowIndexCursor.CurrentValue > markedRowIndex)
						{
							markedRowIndex = rowIndexCursor.CurrentValue;
						}
						else
						{
							markedRowIndex = rowIndexCursor.CurrentValue;
						}

						if (!directionUp)
						{
							break;
						}
					}
				}
			}

			// True only when some marked row was assigned.
			return markedRowIndex != -1;
		}

		private bool TryNavigateRow(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			int rowIndex = startCell.RowIndex;
			int colIndex = startCell.ColIndex;

			// Only Up and Down move; any other direction fails with CellPosition.Empty.
			if (direction == NavigateDirection.Up)
			{
				--rowIndex;
			}
			else if (direction == NavigateDirection.Down)
			{
				++rowIndex;
			}
			else
			{
				endCell = CellPosition.Empty;
				return false;
			}

			// The target must be a content row: with 10 cell-map rows, valid rows are 1..10, so
			// row 1 cannot move up and row 10 cannot move down.
			if (rowIndex < HeaderRowCount || rowIndex > Plot.CellMap.RowCount)
			{
				endCell = CellPosition.Empty;
				return false;
			}

			endCell = new CellPosition(rowIndex, colIndex);
			return true;
		}

		internal override bool TryGetNavigateMarking(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			return TryNavigateRow(startCell, direction, out endCell);
		}
		#endregion

		/// <summary>
		/// Only the row decides the flags: row 0 is a column header at both the first and last
		/// level, every other row is a value cell.
		/// </summary>
		internal static CellClassFlag GetCellClassFlag(int row, int column)
        {
            TableCellType cellType = row == 0 ? TableCellType.Header : TableCellType.Value;
            CellClassFlag ret = CellClassFlag.None;
            switch (cellType)
            {
                case TableCellType.Value:
                    ret |= CellClassFlag.ValueCell;
                    break;
                case TableCellType.Header:
                    ret |= CellClassFlag.ColumnHeader;
                    ret |= CellClassFlag.Level1;
                    ret |= CellClassFlag.LevelLast;
                    break;
            }
           
            return ret;
        }
		/// <summary>
		/// Snapshot of a rendered cell: the image, margins and size are copied once at
		/// construction, and the parameterless form leaves the image and cell null and the margins
		/// and size at their defaults.
		/// </summary>
		internal class TableImage
		{
            private readonly TableCell? tableCell;

			public TableImage()
			{
			}

			public TableImage(TableCell tableCell)
			{
                this.tableCell = tableCell;

				Image = tableCell.GetImageInternal();
                Margins = tableCell.Margin;
                Size = tableCell.Size;
			}

			public SfImage? Image { get; private set; }
			public Margins Margins { get; private set; }
			public Size Size { get; private set; }
            public TableCell? TableCell
            {
                get { return tableCell; }
            }
		}
		#region Private and Protected stuff

		/// <summary>
		/// Gets a content (nonheader) dataValueCell for the specified cell position. 
		/// </summary>
		/// <param name = "row">row index of the rendered cell, for a TableBase row=0 is assumed to be the header</param>
		/// <param name="col"></param>
		/// <param name="tablePlotCell"></param>
		/// <param name="tablePlotColumn"></param>
		/// <param name="columnDataType"></param>
        /// <param name="bounds"></param>
		/// <param name="primaryTextColor"></param>
		/// <param name="secondaryTextColor"></param>
		/// <param name="valueRendererSettings"></param>
		/// <returns>the renderer tablecell</returns>
		// ReSharper disable once SuggestBaseTypeForParameter
		protected TableCell GetContentCell(int row, int col, TablePlotCell tablePlotCell, TableColumn tablePlotColumn, DataType columnDataType, PixelRectangle bounds, ColorInfo primaryTextColor, ColorInfo secondaryTextColor, ValueRendererSettings valueRendererSettings)
		{
            // With FrozenCount 2 the last frozen column is column 1; with FrozenCount 0 no column
            // matches, because col is never -1.
            bool isLastHeaderColumn = col == HeaderColumnCount - 1;
            Margins cellMargin = CellMargins.ValueCellMargin;
            if (isLastHeaderColumn)
            {
                // The extra pixel of right margin on the last frozen column makes room for the
                // solid border set below.
                cellMargin.Right += 1;
            }

            CellClassFlag cellClassFlags = GetCellClassFlag(row, col);
            Box cellBox = GetCellBox(tablePlotColumn.HeaderStyle, cellClassFlags);
            SfStringAlignment textAlign = TableCell.GetTextAlign(columnDataType, cellBox.TableTextAlign);
            

			TableCell cell = new TableCell(TableCellType.Value, string.Empty,
                textAlign,
                bounds, cellMargin, row, col, new CellRange(row, col),
				tablePlotCell.Marked, UnmarkedColorEffect, MarkedColorEffect, primaryTextColor, secondaryTextColor,
                cellBox,
                ContainerBox, useSeparateColorForMarkedItems)
			{
				TableColumn = tablePlotColumn
			};
            // The plot's border style applies first, so the last frozen column's solid border can
            // replace it.
            cell.SetBorderStyle(plotCellBorderStyle);

			if (col < HeaderColumnCount)
			{
				cell.CellClassFlag |= CellClassFlag.RowHeader;
			}

            if (isLastHeaderColumn)
            {
                cell.CellClassFlag |= CellClassFlag.LevelLast;
                cell.SetBorderStyle(TableCellBorderStyle.Solid);
            }

			// Numeric values never wrap; other types wrap only when wrapping is enabled and rows
			// are taller than one line.
			bool wrapValueCellText = !columnDataType.IsNumeric && WrapCellText(cell.CellType);

			// A transparent plot colour leaves the cell's own background in place.
			if (!tablePlotCell.BackgroundColor.IsTransparent)
			{
				cell.SetBackgroundColor(tablePlotCell.BackgroundColor);
			}
			if (tablePlotCell.TextColor != null)
			{
				// The plot's text colour replaces both the primary and the secondary text colour.
				cell.SetTextColor(tablePlotCell.TextColor.Value, tablePlotCell.TextColor.Value);
			}

			cell.SetWordWrap(wrapValueCellText);
			cell.SetDataValueProperties(tablePlotCell.DataValueProperties);
			cell.SetSortedDataRowIndex(tablePlotCell.BaseDataRowIndex);
			// Same header shift as GetViewRowIndex: layout row r is view row r - 1.
			cell.ViewRowIndex = tablePlotCell.RowIndex - 1;

			// Non-virtual cells get their value and formatted text now; virtual cells only get a
			// dispatcher to fetch the value later.
			if (!(tablePlotCell is VirtualColumnTablePlotCell))
			{
				cell.SetDataValue(tablePlotCell.GetDataValue(), tablePlotCell.DataType, tablePlotCell.Formatter);
				cell.SetText(tablePlotCell.GetFormattedValue());
			}
			else
			{
                cell.SetVirtualValueRequestDispatcher(AsyncRenderingHelper.GetVirtualValueRequestDispatcher(tablePlotColumn.VirtualColumn));
			}

            // Built-in renderers are applied right here on the calling thread; other renderers are
            // handed to worker threads through a dispatcher.
            if (IsBuiltInRenderer(valueRendererSettings))
            {
                cell = RenderUsingBuiltinRenderer(cell, valueRendererSettings);
            }
            else
            {
                cell.SetValueRendererWorkDispatcher(AsyncRenderingHelper.GetValueRendererWorkDispatcher(tablePlotColumn));
            }

			return cell;
		}

        protected Box GetCellBox(string individualStyleString, CellClassFlag classFlag)
        {
            Box? ret;

            // Lookup and insertion happen under one lock, so two threads missing on the same key
            // cannot both add a box.
            lock (styleBoxCache.CacheLock)
            {
                if (!styleBoxCache.TryGetBox(out ret, classFlag, individualStyleString))
                {
                    // A column's individual style takes precedence; without one the box is styled
                    // only by the class flags. The box is locked before being cached and shared.
                    ret = GetIndividualStyleBox(individualStyleString, classFlag) ?? GetCellBoxWithClassStyling(classFlag);
                    ret.Lock();
                    styleBoxCache.AddBox(ret, classFlag, individualStyleString);
                }
            }
            return ret;
        }

		/// <summary>
		/// Subclasses may override this method to change the value (column name) rendered in the header. 
		/// </summary>
		/// <param name="columnName"></param>
		/// <returns>
		/// an alternate columnName to render in the table, default implementation returns the input argument unchanged.
		/// </returns>
		protected virtual string GetPlotColumnName(string columnName)
		{
			return columnName; //no default mapping, implemented in HDT subclass. 
		}

        /// <summary>
        /// Empty hook, called after sort mode and word wrap are set on a header cell but before
        /// text orientation is copied from its style box.
        /// </summary>
        protected virtual void PostprocessHeaderCell(TableCell cell)
        {

        }


		/// <summary>
		/// "Called when a HeaderCell needs to be rendered.
		/// Also post a request for the headerCell's values to be fetched by a worker thread."
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <param name="plot"></param>
		/// <param name="plotColumn"></param>
		/// <param name="bounds"></param>
		/// <returns></returns>
		protected TableCell GetHeaderCellBase(int row, int col, TablePlotBase plot, TableColumn plotColumn, PixelRectangle bounds)
		{
            // Header cells take the header's class flags and the column's individual style, so
            // they share cached boxes with other header cells of that style.
            CellClassFlag cellClassFlags = GetCellClassFlag(row, col);
            Box cellBox = GetCellBox(plotColumn.HeaderStyle, cellClassFlags);
	
			// The header text is the column name, passed through GetPlotColumnName.
			TableCell cell = new TableCell(TableCellType.Header, GetPlotColumnName(plotColumn.Name),
                TableCell.GetTextAlign(plotColumn.DataType, cellBox.TableTextAlign),
                bounds, CellMargins.FrozenRowMargin, row, col,
				new CellRange(0, col), false, ColorEffect.None, ColorEffect.None, ContainerBox.Color,
                ContainerBox.SecondaryColor, cellBox, ContainerBox, useSeparateColorForMarkedItems)
			{
                TableColumn = plotColumn
            };

            cell.SetBorderStyle(plotCellBorderStyle);

			TableSortInfo sortInfo;
			DataColumn dataColumn = plotColumn.DataColumn;

			// Columns without a data column, or that the plot's sort infos do not list, keep the
			// cell's default sort mode.
			if (dataColumn != null && plot.SortInfos.TryGetSortInfo(dataColumn, out sortInfo))
			{
				cell.SortMode = GetSortMode(sortInfo.SortMode);
			}

			bool wrapHeadercellText = WrapCellText(cell.CellType);
			cell.SetWordWrap(wrapHeadercellText);
			PostprocessHeaderCell(cell);

		    // Orientation is copied only when the style box defines one.
		    if (cellBox.TextOrientation != null)
		    {
                cell.TextOrientation = cellBox.TextOrientation.Orientation;
		    }

			return cell;
		}
		private bool WrapCellText(TableCellType cellType)
		{
            // Header text wraps only if header wrapping is on and the header is more than one line
            // tall; value text follows the same rule with the row settings; any other cell type
            // never wraps.
            if (cellType == TableCellType.Header)
                return wrapHeaderText && plotHeaderRowHeight > 1;
            else if (cellType == TableCellType.Value)
                return wrapCellText && plotRowHeight > 1;
            else
                return false;
		}

		private static TableCell.ColumnSortMode GetSortMode(TablePlotColumnSortMode sortMode)
		{
			// Any sort mode other than ascending or descending maps to None.
			switch (sortMode)
			{
				case TablePlotColumnSortMode.Ascending:
					return TableCell.ColumnSortMode.Ascending;
				case TablePlotColumnSortMode.Descending:
					return TableCell.ColumnSortMode.Descending;
				default:
					return TableCell.ColumnSortMode.None;
			}
		}

		private Box? GetIndividualStyleBox(string individualStyleString, CellClassFlag cellClassFlag)
		{
			Box? box = null;

			// A null or empty style string returns null, so GetCellBox falls back to class-based
			// styling.
			if (!string.IsNullOrEmpty(individualStyleString))
			{
				JsonBundle individualStyleBundle = JsonBundle.Deserialize(individualStyleString);
				StringBuilder styleSheet = new StringBuilder();
				// The JSON bundle is turned into style sheet text by the document, then parsed
				// into the style for a box that has the container box as its parent.
				Document.GetCustomStylesAsStyleSheet(individualStyleBundle, styleSheet);
				var parsedStyle = StyleSheet.Parse(styleSheet.ToString());
				box = new Box(ContainmentModel.TableCell, ContainerBox, parsedStyle);
                TableStyling.AssignClassesToBox(cellClassFlag, box);
            }

			return box;
		}

		private static TableCell RenderUsingBuiltinRenderer(TableCell cell, ValueRendererSettings rendererSettings)
		{
			// Binary values cannot be shown as text, so the cell gets a centred placeholder and a
			// tooltip saying no renderer is available.
			if (cell.DataValueProperties.DataType.Equals(DataType.Binary))
			{
				cell.SetText("[...]");
				cell.SetHorizontalAlignment(SfStringAlignment.Center);
				cell.SetTooltip(Resources.ValueRendererNotAvailable);
			}
			else if (rendererSettings is LinkValueRendererSettings)
			{
				// The link renderer is created for this one cell and disposed by the using block
				// once its result is read.
				using (LinkValueRenderer renderer = (LinkValueRenderer)new LinkValueRendererFactory().CreateRenderer())
				{
					// The renderer receives the cell's image size, value, text and the style box's
					// image scale factor.
					ValueRendererArgs args = new ValueRendererArgs(cell.ImageSize.Width, cell.ImageSize.Height, cell.DataValueProperties, cell.DataValue, cell.Text, cell.StyleBox.GetImageScaleFactor());
					ValueRendererResult result = renderer.RenderValue(rendererSettings, args);

					// Only a link or tooltip that the result actually holds is copied to the cell;
					// default renderers leave the cell unchanged.
					if (result.HasHref)
					{
						cell.SetLink(result.Href);
					}
					if (result.HasToolTip)
					{
						cell.SetTooltip(result.ToolTip);
					}
				}
			}

			return cell;
		}

        /// <summary>
		/// Posts a value request and an image request for each cell in the CellRange valueCellRange
		/// that belongs to a virtual column or uses a non-builtin renderer.
		/// </summary>
		/// <param name = "valueCellRange"></param>
		private void PostVirtualDataValueRequests(CellRange valueCellRange)
		{
			TablePlotBase plot = Plot;

			// An empty range, such as a request covering only the header row, posts nothing.
			if (valueCellRange.IsEmpty)
			{
				return;
			}

			ColorInfo primaryTextColor = ContainerBox.Color;
			ColorInfo secondaryTextColor = ContainerBox.SecondaryColor;

			for (int columnIndex = valueCellRange.FirstColumnIndex; columnIndex <= valueCellRange.LastColumnIndex;
				columnIndex++)
			{
				TableColumn tableColumn = plot.TableColumns[columnIndex];
				VirtualColumn virtualColumn = tableColumn.VirtualColumn;
				ValueRendererSettings valueRendererSettings = tableColumn.ValueRendererSettings;

				// Columns that are not virtual and use a built-in renderer need no worker requests
				// and are skipped.
				if (virtualColumn != null || !IsBuiltInRenderer(valueRendererSettings))
				{
					// Find the cells that may need to be rendered.
					CellRange columnCellRange = new CellRange(valueCellRange.FirstRowIndex, columnIndex,
						valueCellRange.LastRowIndex, columnIndex);

					// The width is read once per column, since every cell in the column shares it.
					int columnWidth = GetColumnWidth(columnIndex);
					foreach (TablePlotCell plotCell in plot.GetCells(columnCellRange, AdditionalCellInformation.All))
					{
						PixelRectangle bounds = new PixelRectangle(GetColumnOffset(plotCell.ColIndex),
							GetRowOffset(plotCell.RowIndex), columnWidth, GetRowHeight(plotCell.RowIndex));

						// Cells are built exactly as GetContentCell builds them for drawing, so
						// the posted requests carry the same bounds, styles and dispatchers.
						TableCell cell = GetContentCell(plotCell.RowIndex, plotCell.ColIndex, plotCell, tableColumn,
							tableColumn.DataType, bounds, primaryTextColor, secondaryTextColor, valueRendererSettings);

						// Once the requests are posted these cells are dropped; the results are
						// picked up through the dispatchers.
						cell.PostDataValueRequestIfNeeded();
						cell.PostImageRequestIfPossible();
					}
				}
			}
		}
        #endregion
    }
}
