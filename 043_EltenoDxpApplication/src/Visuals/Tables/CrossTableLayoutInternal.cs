/*
 * Lays out a cross table plot as a grid of TableCell objects. The constructor copies the plot's
 * cell map, sizes, fonts and flags into readonly fields, and the geometry queries (row heights,
 * row offsets, pixel-to-row mapping, covered ranges, markable area) are answered from those
 * copies. Cells are produced lazily by GetCellsImplementation, which runs each raw plot cell
 * through CreateCell. CreateCell classifies the cell with GetCellClassFlag, takes a locked style
 * box from the shared cache through GetCellBox, and applies text, tooltip, colours, sort modes and
 * images. Highlight, navigation and context menu helpers translate between pixels, data view row
 * indexes and cell positions.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Json;
using System.Drawing;
using System.Linq;
using SdDrawing = System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// Provides layout functionality for CrossTable.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CrossTableLayoutInternal : TableLayoutInternalFromVisualization<CrossTablePlot>
	{
		/// <summary>
		/// Maps layout positions to header, value and total regions. It supplies header counts,
		/// covered ranges, hidden counts and value cell lookups throughout the layout.
		/// </summary>
		private readonly CrossTableCellMap cellMap;
		/// <summary>
		/// Fallback width used by GetModelColumnWidthDoNotUse when neither a row header width nor a
		/// per-column width is stored.
		/// </summary>
		private readonly int cellWidth;
		/// <summary>
		/// Starts as CellMargins.Default and is rebuilt in the constructor so the vertical value
		/// cell margins are at least the frozen row margins.
		/// </summary>
		private readonly CellMargins cellMargins;
		/// <summary>
		/// Set through Visualization.AssignColumnCountButIfAlteredRenderingAssignZero from the cell
		/// map's ColCount.
		/// </summary>
		private readonly int columnCount;
		private readonly int rowCount;
		/// <summary>
		/// Height of every row at or past HeaderRowCount, and of header rows with no
		/// ColumnHeaderHeights entry. It is never below minimumCellHeight.
		/// </summary>
		private readonly int rowHeight;
		private readonly FontInfo? tableFont;
		/// <summary>
		/// True when either axis has a non-default value renderer. CreateCell only builds header
		/// image producers when this is set.
		/// </summary>
		private readonly bool hasImagesOnAxis;
		/// <summary>
		/// Cache supplied by the caller. GetCellBox reads and writes it only while holding its
		/// CacheLock.
		/// </summary>
		private readonly TableBoxCache styleBoxCache;
		private readonly bool showGridlines;
		/// <summary>
		/// Text shown in void cells that are not value cell headers. A null value is shown as an
		/// empty string.
		/// </summary>
		private readonly string emptyCellText;
		/// <summary>
		/// True only when a row sort category is set and SortRowsMode is Global. CreateCell uses it
		/// to suppress vertical text orientation on row header cells.
		/// </summary>
		private readonly bool isGlobalSortMode;
		/// <summary>
		/// Passed unchanged into every TableCell that CreateCell builds.
		/// </summary>
		private readonly bool useSeparateColorForMarkedItems;

		/// <summary>
		/// Looked up by cell matrix indexes for per-column widths and column header style strings.
		/// </summary>
		private readonly ColumnHeaderRuntimeProperty columnHeaderRtp;
		/// <summary>
		/// Looked up by cell matrix indexes for row header style strings.
		/// </summary>
		private readonly RowHeaderRuntimeProperty rowHeaderRtp;
		/// <summary>
		/// Font height plus vertical value margin. It serves as the floor for row heights and for
		/// individually sized header rows.
		/// </summary>
		private readonly int minimumCellHeight;

		/// <summary>
		/// Initializes a new instance of the CrossTableLayoutInternal class.
		/// </summary>
		public CrossTableLayoutInternal(CrossTablePlot plot, Styles.Box containerBox, TableLayoutOptions options, TableBoxCache cellStyleBoxCache)
			: base(options, plot, containerBox)
		{
			cellMargins = CellMargins.Default;
			styleBoxCache = cellStyleBoxCache;
			columnHeaderRtp = Plot.ColumnHeader;
			rowHeaderRtp = Plot.RowHeader;
			showGridlines = plot.ShowGridlines;
			cellMap = plot.CellMap;
			tableFont = Plot.TableFontInfo;
			cellWidth = Plot.CellWidth;
			rowCount = cellMap.RowCount;
			emptyCellText = Plot.EmptyCellText;

			// The column count is not copied from the cell map directly but assigned by this
			// helper from the cell map's ColCount.
			Visualization.AssignColumnCountButIfAlteredRenderingAssignZero(plot, arg => arg.CellMap.ColCount, out columnCount);

			// Rows must fit the taller of the table font and the header font, so both rendered
			// heights are measured.
			var tableFontRenderHeight = FontHeightCache.GetHeight(FontPropertyNameExtensions.GetCachedFontValue(plot, CrossTablePlot.PropertyNames.TableFont, containerBox));
			var tableHeaderFontRenderHeight = FontHeightCache.GetHeight(FontPropertyNameExtensions.GetCachedFontValue(plot, CrossTablePlot.PropertyNames.TableHeaderFont, containerBox));
			var fontHeight = Math.Max(tableFontRenderHeight, tableHeaderFontRenderHeight);

			// We always use the totals font height if there are totals of some sort, because we don't
			// know how wide the column or row headers are (they could be much narrower than something in the totals headers).
			if ((Plot.ShowColumnGrandTotal || Plot.ShowRowGrandTotal || Plot.ColumnSubtotals.GetVisibleSubtotalsCount() > 0))
			{
				fontHeight = Math.Max(fontHeight, FontHeightCache.GetHeight(Plot.TableTotalsFontInternal));
			}

			// The value margin takes the larger top and bottom of the value and frozen row
			// margins, so frozen and value rows can share one height. For example, a value top of
			// 2 and a frozen top of 3 gives a top of 3.
			Margins valueCellMargin = cellMargins.ValueCellMargin;
			valueCellMargin.Top = Math.Max(cellMargins.ValueCellMargin.Top, cellMargins.FrozenRowMargin.Top);
			valueCellMargin.Bottom = Math.Max(cellMargins.ValueCellMargin.Bottom, cellMargins.FrozenRowMargin.Bottom);
			cellMargins = new CellMargins(cellMargins.FrozenRowMargin, valueCellMargin);
			// For example, a font height of 14 with vertical margins of 3 and 3 gives a minimum of
			// 20.
			minimumCellHeight = fontHeight + cellMargins.ValueCellMargin.Vertical;
			// A plot cell height is used only when it is strictly larger than the minimum. Equal
			// or smaller values give the minimum, because the else branch computes the same sum.
			if (Plot.CellHeight > minimumCellHeight)
			{
				rowHeight = Plot.CellHeight;
			}
			else
			{
				rowHeight = fontHeight + cellMargins.ValueCellMargin.Vertical;
			}

			// Only the presence of non-default renderers is checked here, not which labels use
			// them.
			hasImagesOnAxis = (Plot.RowAxis.Labels.AllNonDefaultValueRenderers().Count > 0 || Plot.ColumnAxis.Labels.AllNonDefaultValueRenderers().Count > 0);

			isGlobalSortMode = (Plot.SortRowsCategory != null && Plot.SortRowsMode == CrossTablePlot.SortMode.Global);
			useSeparateColorForMarkedItems = Plot.UseSeparateColorForMarkedItems;
		}

		#region Public interface

		/// <summary>
		/// Gets the height in pixels one cell should have to show all text in a table with one row.
		/// </summary>
		public int MinimumCellHeight { get { return minimumCellHeight; } }

		/// <summary>
		/// Gets the number of columns.
		/// </summary>
		public override int ColumnCount { get { return columnCount; } }

		/// <summary>
		/// Gets the font used in the cells.
		/// </summary>
		public override FontInfo? Font { get { return this.tableFont; } }

		/// <summary>
		/// Gets the index of the first row not part of a column header.
		/// </summary>
		public override int HeaderColumnCount { get { return cellMap.HeaderColumnCount; } }

		/// <summary>
		/// Gets the index of the first columns not part of a row header.
		/// </summary>
		public override int HeaderRowCount { get { return cellMap.HeaderRowCount; } }

		/// <summary>
		/// Gets the number of rows.
		/// </summary>
		public override int RowCount { get { return rowCount; } }

		/// <summary>
		/// The position of the table content relative to the container.
		/// </summary>
		public override PixelPoint ScrollPosition { get { return Plot.InternalScrollPosition; } }

		/// <summary>
		/// Covers only value and subtotal cells. It starts right after the row and column headers,
		/// and its width and height stop before the grand total columns and rows. For example, with
		/// ColumnCount 10, HeaderColumnCount 2 and one grand total column, the width spans columns
		/// 2 through 8.
		/// </summary>
		internal override PixelRectangle MarkableArea
		{
			get
			{
				return new PixelRectangle(
					RowHeadersWidth, ColumnHeadersHeight, GetColumnRangeWidth(HeaderColumnCount, ColumnCount - 1 - cellMap.GrandTotalColumnCount), GetRowRangeHeight(HeaderRowCount, RowCount - 1 - cellMap.GrandTotalRowCount));
			}
		}

		internal override int RowHeight { get { return rowHeight; } }

		/// <summary>
		/// Forwards to the static overload using this layout's copied cell map, column header
		/// property and default cell width.
		/// </summary>
		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			return GetModelColumnWidthDoNotUse(columnIndex, Plot, cellMap, columnHeaderRtp, cellWidth);
		}

		/// <summary>
		/// Resolution order: a stored RowHeaderWidths entry for columns inside the row header
		/// region, then a width from columnHeaderRtp keyed by the cell matrix column index, then
		/// defaultCellWidth. Header columns beyond the RowHeaderWidths list fall through to the
		/// columnHeaderRtp lookup.
		/// </summary>
		internal static int GetModelColumnWidthDoNotUse(int columnIndex, CrossTablePlot plot, CrossTableCellMap cellMap, ColumnHeaderRuntimeProperty columnHeaderRtp, int defaultCellWidth)
		{
			if (columnIndex < cellMap.HeaderColumnCount && columnIndex >= 0 && columnIndex < plot.RowHeaderWidths.Count)
			{
				return plot.RowHeaderWidths[columnIndex];
			}

			int width;
			if (columnHeaderRtp.TryGetWidth(cellMap.GetCellMatrixColIndex(columnIndex), out width))
			{
				return width;
			}

			return defaultCellWidth;
		}

		/// <summary>
		/// Non-header rows always get RowHeight. Header rows use their ColumnHeaderHeights entry,
		/// where -1 or a missing entry means the row has no height of its own.
		/// </summary>
		public override int GetRowHeight(int rowIndex)
		{
			if (rowIndex >= HeaderRowCount)
			{
				return RowHeight;
			}
			else
			{
				int height = rowIndex < Plot.ColumnHeaderHeights.Count ? Plot.ColumnHeaderHeights[rowIndex] : -1;
				if (height != -1)
				{
					return height;
				}
				else
				{
					// Default from top level
					return RowHeight;
				}
			}
		}

		/// <summary>
		/// For row 0 the range is 0 to -1: the header loop does not run and the non-header term is
		/// skipped, so the offset is 0.
		/// </summary>
		public override long GetRowOffset(int rowIndex)
		{
			// Sums the heights of all rows before this one, so header rows with their own
			// ColumnHeaderHeights entry are placed the same way as in GetRowRangeHeight.
			return GetRowRangeHeight(0, rowIndex - 1);
		}

		/// <summary>
		/// The position is normalized to the top-left of its covered range, so every position
		/// inside a merged span produces the same cell id.
		/// </summary>
		internal override CellId<CrossTablePlot> CreateCellId(CellPosition position)
		{
			var cellRange = CellRange.FromRectangle(GetCoveredRange(position.RowIndex, position.ColIndex));
			return new CrossTableCellId(this, new CellPosition(cellRange.FirstRowIndex, cellRange.FirstColumnIndex));
		}

		internal override Rectangle GetCoveredRange(int row, int col)
		{
			// A span with any nonzero width or height is returned exactly as the cell map reports
			// it.
			var coveredRange = cellMap.GetCoveredRange(row, col);
			if (coveredRange.Height > 0 || coveredRange.Width > 0)
			{
				return coveredRange;
			}

			// We explicitly return width = 0 and height = 0, since we know we are in a collapsed subtotal row or such.
			// This is sometimes nicer - for example, it causes the cell to be cleared when it is hit tested.
			return new Rectangle(col, row, 0, 0);
		}

		/// <summary>
		/// Yields one rectangle per highlighted value cell. Each rectangle is the bounds of a
		/// single-cell range, not a merged span.
		/// </summary>
		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
		{
			foreach (var cellTuple in GetHighlightedCellTuples(visibleBounds, highlight))
			{
				int rowIndex = cellTuple.Item1, colIndex = cellTuple.Item2;
				var bounds = GetCellsBounds(new CellRange(rowIndex, colIndex));
				yield return bounds;
			}
		}

		/// <summary>
		/// Converts each position to the bounds of its one-cell range, lazily and in input order.
		/// </summary>
		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(IEnumerable<CellPosition> cells)
		{
			foreach (var cell in cells)
			{
				yield return GetCellsBounds(new CellRange(cell));
			}
		}

		/// <summary>
		/// Positions outside the value cell range yield nothing. With a single measure, the
		/// position itself is yielded. With several measures, the result is every value cell that
		/// maps to the same data view row index, meaning the same data row shown under each
		/// measure.
		/// </summary>
		internal override IEnumerable<CellPosition> GetHighlightedCells(CellPosition cellPosition)
		{
			if (!cellMap.ValueCellRange.Contains(cellPosition.RowIndex, cellPosition.ColIndex))
			{
				yield break;
			}

			int expressionsCount = Plot.MeasureAxis.PlotExpression.AxisExpressions.Count;
			if (expressionsCount > 1)
			{
				int dataViewRowIndex;
				bool isValueCell;
				cellMap.GetValueCellInfo(cellPosition.RowIndex, cellPosition.ColIndex, out dataViewRowIndex, out isValueCell);
				// A position inside the value range that is not a value cell yields nothing in the
				// multi-measure case.
				if (isValueCell)
				{
					// Matches are collected into a list first because the callback lambda cannot
					// yield. The scan covers the whole value cell range, not only the visible
					// part.
					var cells = new List<CellPosition>(expressionsCount);
					cellMap.ForEachValueCellInfo(
						cellMap.ValueCellRange, (row, col, index) =>
						{
							if (index == dataViewRowIndex)
							{
								cells.Add(new CellPosition(row, col));
							}
						});

					foreach (var cell in cells)
					{
						yield return cell;
					}
				}
				yield break;
			}

			yield return cellPosition;
		}


		internal override IEnumerable<CellPosition> GetHighlightedCells(PixelRectangle visibleBounds, object highlight)
		{
			foreach (var cellTuple in GetHighlightedCellTuples(visibleBounds, highlight))
			{
				int rowIndex = cellTuple.Item1, colIndex = cellTuple.Item2;
				yield return new CellPosition(rowIndex, colIndex);
			}
		}

		/// <summary>
		/// Goes through CreateCellId, so all positions of a merged cell share one tuple id.
		/// </summary>
		internal override string GetTupleId(int rowIndex, int columnIndex)
		{
			return CreateCellId(new CellPosition(rowIndex, columnIndex)).GetTupleId();
		}

		/// <summary>
		/// Only an IndexSet highlight produces results; any other object, including null, yields
		/// nothing. Item1 and Item2 of each tuple are the row and column, and Item3 is the data
		/// view row index that is tested against the set.
		/// </summary>
		private IEnumerable<Tuple<int, int, int>> GetHighlightedCellTuples(PixelRectangle visibleBounds, object highlight)
		{
			var highlightedRows = highlight as IndexSet;
			if (highlightedRows != null)
			{
				if (highlightedRows.Count == 0)
				{
					// Early exit, no reason to start iterating
					yield break;
				}

				// A degenerate visible rectangle is passed on as CellRange.Empty rather than being
				// converted by GetCellRange.
				var cellRange = visibleBounds.Height == 0 || visibleBounds.Width == 0 ? CellRange.Empty : GetCellRange(visibleBounds);

				foreach (var tuple in cellMap.GetValuCellsInfos(cellRange))
				{
					int rowViewIndex = tuple.Item3;
					if (highlightedRows.HasIndex(rowViewIndex))
					{
						yield return tuple;
					}
				}
			}
		}

		/// <summary>
		/// Both ends of the range are inclusive. Header rows are summed one by one, and non-header
		/// rows are added as a block of RowHeight each. For example, with HeaderRowCount 2,
		/// RowHeight 20 and no header entries, rows 0 to 5 give 2·20 + 20·(5+1−2) = 120.
		/// </summary>
		internal override long GetRowRangeHeight(int fromRow, int toRow)
		{
			int regularCellsHeight = 0;

			int limitRow = HeaderRowCount;
			for (int row = fromRow; row < limitRow && row <= toRow; row++)
			{
				// A header row with a ColumnHeaderHeights entry larger than MinimumCellHeight
				// contributes the entry plus the vertical value margin. An entry at or below the
				// minimum contributes the minimum.
				if (row < Plot.ColumnHeaderHeights.Count && Plot.ColumnHeaderHeights[row] != -1)
				{
					// If individually set minimum height is smaller than minimum height we use that. Otherwise we add margins.
					int minimumTableCellHeight = MinimumCellHeight;

					if (Plot.ColumnHeaderHeights[row] > minimumTableCellHeight)
					{
						regularCellsHeight += Plot.ColumnHeaderHeights[row] + cellMargins.ValueCellMargin.Vertical;
					}
					else
					{
						regularCellsHeight += minimumTableCellHeight;
					}
				}
				else
				{
					regularCellsHeight += RowHeight;
				}
			}

			int totalCellsHeight = 0;
			if (toRow >= limitRow)
			{
				// Math.Max ensures that header rows already summed above are not counted again
				// when fromRow lies inside the header.
				totalCellsHeight = RowHeight * (toRow + 1 - Math.Max(fromRow, limitRow));
			}

			return regularCellsHeight + totalCellsHeight;
		}

		/// <summary>
		/// Header rows are walked with their individual heights. The remaining offset is divided by
		/// the uniform RowHeight. For example, headers of 20 and 30, RowHeight 20 and y = 95 give 2
		/// + (95−50)/20 = 4, which is then passed through LimitToRowRange.
		/// </summary>
		internal override int MapPixelToRow(long y)
		{
			long val = 0;

			for (int i = 0; i < HeaderRowCount; i++)
			{
				long currHeight = GetRowRangeHeight(i, i);
				val += currHeight;
				if (y < val)
				{
					return i;
				}
			}

			return LimitToRowRange(HeaderRowCount + (int)((y - val) / RowHeight));
		}

		/// <summary>
		/// A CrossTableNavigate seeded with the start cell performs the move. When the move leaves
		/// the position unchanged, such as at an edge, endCell is CellPosition.Empty.
		/// </summary>
		internal override bool TryGetNavigateHighlight(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			var rowIndex = startCell.RowIndex;
			var colIndex = startCell.ColIndex;
			var navigate = new CrossTableNavigate(Plot);
			navigate.Set(rowIndex, colIndex);
			navigate.Move(direction);

			// Only returns false if no movement.
			if (rowIndex == navigate.RowIndex && colIndex == navigate.ColIndex)
			{
				endCell = CellPosition.Empty;
				return false;
			}

			endCell = new CellPosition(navigate.RowIndex, navigate.ColIndex);
			return true;
		}

		/// <summary>
		/// Uses the same movement and no-movement rule as TryGetNavigateHighlight, and endCell is
		/// the navigator's new position.
		/// </summary>
		internal override bool TryGetNavigateMarking(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			var rowIndex = startCell.RowIndex;
			var colIndex = startCell.ColIndex;
			var navigate = new CrossTableNavigate(Plot);
			navigate.Set(rowIndex, colIndex);
			navigate.Move(direction);

			// Only returns false if no movement.
			if (rowIndex == navigate.RowIndex && colIndex == navigate.ColIndex)
			{
				endCell = CellPosition.Empty;
				return false;
			}

			endCell = new CellPosition(navigate.RowIndex, navigate.ColIndex);

			// Add offsetting that only exist in CrossTable.
			var bounds = GetCellLocation(navigate.RowIndex, navigate.ColIndex);
			bounds.Offset(1, 1);

			return true;
		}

		/// <summary>
		/// Non-header cells get the base bundle unchanged. Header cells are first put into a
		/// category (top-left, column header, totals column, row header, totals row or subtotal),
		/// and that category decides which sort, width, header type and, in author mode, style keys
		/// are added.
		/// </summary>
		internal override JsonBundle GetContextMenuOptions(int rowIndex, int columnIndex, bool isInAuthorMode)
		{
			JsonBundle result = base.GetContextMenuOptions(rowIndex, columnIndex, isInAuthorMode);

			if (!cellMap.IsHeader(rowIndex, columnIndex))
			{
				return result;
			}

			// The rows/columns are all clustered so there will be only 1 range in all cases for header cells
			TableCell mainCell = GetCells(new CellRange(rowIndex, columnIndex)).First();

			bool headerTopLeft = false;
			bool headerRow = false;
			bool headerColumn = false;
			bool totalsHeaderColumn = false;
			bool totalsHeaderRow = false;
			bool isLastLevel = false;
			// A subtotal is recognized only by the "sub-total" class on the cell's style box. Such
			// a cell is kept out of headerRow.
			bool isRowSubtotalCell = mainCell.StyleBox.EnumerateClasses().Any(s => s == "sub-total");

			// Categorize the cell.
			if (rowIndex < cellMap.HeaderRowCount && columnIndex < cellMap.HeaderColumnCount)
			{
				headerTopLeft = true;
			}
			else if (rowIndex < cellMap.HeaderRowCount)
			{
				// isLastLevel marks the innermost header level: the last header row for column
				// headers, or the last header column for row headers.
				isLastLevel = rowIndex == cellMap.HeaderRowCount - 1;
				// Column header cells to the right of the last value column belong to the grand
				// total columns.
				if (columnIndex > cellMap.ValueCellRange.LastColumnIndex)
				{
					totalsHeaderColumn = true;
				}
				else
				{
					headerColumn = true;
				}
			}
			else if (columnIndex < cellMap.HeaderColumnCount)
			{
				isLastLevel = columnIndex == cellMap.HeaderColumnCount - 1;
				if (rowIndex > cellMap.ValueCellRange.LastRowIndex)
				{
					totalsHeaderRow = true;
				}
				else if (!isRowSubtotalCell)
				{
					headerRow = true;
				}
			}

			Styles.Box normalCellBox = mainCell.StyleBox;
			result["enabled"] = true;

			if (headerColumn)
			{
				result["markValuesVertical"] = false;
			}
			else if (headerRow)
			{
				result["markValuesHorizontal"] = false;
			}
			// Row-type headers report the cell's horizontal sort mode; any mode other than
			// ascending or descending reports "None".
			if ((headerRow && isLastLevel) || totalsHeaderRow || isRowSubtotalCell)
			{
				string actualSortMode = "None";
				switch (mainCell.HorizontalSortMode)
				{
					case TableCell.ColumnSortMode.Ascending:
						actualSortMode = "Ascending";
						break;

					case TableCell.ColumnSortMode.Descending:
						actualSortMode = "Descending";
						break;
				}
				result["columnSorting"] = actualSortMode;
			}

			// columnSorting and globalSorting always receive the same string. It is taken from the
			// cell's SortMode only when SortRowsMode is Global; in every other mode both keys get
			// "None".
			if ((headerColumn && isLastLevel) || totalsHeaderColumn)
			{
				string actualSortMode = "None";
				if (Plot.SortRowsMode == CrossTablePlot.SortMode.Global)
				{
					switch (mainCell.SortMode)
					{
						case TableCell.ColumnSortMode.Ascending:
							actualSortMode = "Ascending";
							break;

						case TableCell.ColumnSortMode.Descending:
							actualSortMode = "Descending";
							break;
					}
				}
				else if (Plot.SortRowsMode == CrossTablePlot.SortMode.Global)
				{
					switch (mainCell.SortMode)
					{
						case TableCell.ColumnSortMode.Ascending:
							actualSortMode = "GlobalAscending";
							break;

						case TableCell.ColumnSortMode.Descending:
							actualSortMode = "GlobalDescending";
							break;
					}
				}
				result["columnSorting"] = actualSortMode;
				result["globalSorting"] = actualSortMode;
			}

			// The first matching category wins, starting with subtotal. "unknown" remains when no
			// flag was set.
			string headerType = "unknown";

			if (isRowSubtotalCell)
				headerType = "SubTotalRowHeader";
			else if (headerTopLeft)
				headerType = "TopLeftHeader";
			else if (totalsHeaderColumn)
				headerType = "GrandTotalColumnHeader";
			else if (totalsHeaderRow)
				headerType = "GrandTotalRowHeader";
			else if (headerColumn)
				headerType = "ColumnHeader";
			else if (headerRow)
				headerType = "RowHeader";

			result["headerType"] = headerType;

			// Width options are only offered for column-type and top-left headers. sizeToFit is
			// added only at the innermost level or on the top-left cell.
			if (headerColumn || headerTopLeft || totalsHeaderColumn)
			{
				result["columnWidth"] = false;
				result["columnWidthValue"] = mainCell.Size.Width;

				if (isLastLevel || headerTopLeft)
					result["sizeToFit"] = false;
			}

			// Outside author mode the bundle stops here, so all header style keys below are
			// author-only.
			if (!isInAuthorMode)
			{
				return result;
			}

			// Add information about header style
			var hasOverride = new TableStyling(rowIndex, columnIndex, Plot.StyleOverridesJson, Plot.GetOverrideStyleSheet, this, mainCell, GetContainerBoxWithoutOverrides());
			bool canApplyLevelStyle = hasOverride.CanApplyLevelStyle;
			bool hasIndividualStyle = hasOverride.HasIndividualHeaderStyle;
			result["individualHeaderStyle"] = !canApplyLevelStyle || hasIndividualStyle;
			result["individualHeaderStyleEnabled"] = canApplyLevelStyle;

			TableContextualMenu.SetHeaderStyleParameters(result, normalCellBox);

			if ((headerColumn && isLastLevel) || totalsHeaderColumn)
			{
				TableContextualMenu.SetColumnValueStyleParameters(result, hasOverride);
			}

			if ((headerRow && isLastLevel) || totalsHeaderRow || isRowSubtotalCell)
			{
				TableContextualMenu.SetRowValueStyleParameters(result, hasOverride);
			}

			// The hide toggles are added with the value false and only for the matching total or
			// subtotal header.
			if (totalsHeaderColumn)
			{
				result["hideGrandTotalForRows"] = false;
			}

			if (totalsHeaderRow)
			{
				result["hideGrandTotalForColumns"] = false;
			}

			if (isRowSubtotalCell)
			{
				result["hideSubtotals"] = false;
			}

			return result;
		}
		#endregion

		/// <summary>
		/// Because this is an iterator, an empty range yields nothing, and ValidateValidRange runs
		/// only when enumeration starts, not when the method is called.
		/// </summary>
		protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
			if (range.IsEmpty)
			{
				yield break;
			}
			ValidateValidRange(range);
			foreach (CrossTableCellStruct cell in Plot.GetCells(range))
			{
				TableCell resultCell = CreateCell(cell.Row, cell.Column, cell.CrossTableCell, sizeProvider);
				// Each cell gets the plot's row and column indexes after creation.
				resultCell.SetRowIndex(cell.Row);
				resultCell.SetColIndex(cell.Column);

				yield return resultCell;
			}
		}

		/// <summary>
		/// Only the first cell of the range under the point is used, because the loop returns on
		/// its first iteration. When totals are computed as a sum of cell values, a note and a
		/// newline are put before the base tooltip.
		/// </summary>
		internal override string GetToolTip(PixelPoint point, out PixelRectangle cellRectangle, out string tupleId)
		{
			tupleId = string.Empty;
			CellRange range = GetCellRange(point);
			IEnumerable<CrossTableCellStruct> cells = Plot.GetCells(range);
			foreach (CrossTableCellStruct cell in cells)
			{
				string sumOfCellValuesTooltip = (cellMap.GetTotalsCalculationMode(cell) == CrossTableTotals.CalculationMode.SumOfCellValues) ? Properties.Resources.CellToolTipSumOfCellValues + "\n" : string.Empty;
				return sumOfCellValuesTooltip + base.GetToolTip(point, out cellRectangle, out tupleId);
			}

			// No special cells need empty string
			cellRectangle = PixelRectangle.Empty;
			return string.Empty;
		}

		/// <summary>
		/// Marking needs both a marking and a data table reference, and the table must be external
		/// or contain at least one row.
		/// </summary>
		private static bool AllowMarking(Visualization plot)
		{
			return plot.Data.MarkingReference != null && plot.Data.DataTableReference != null && (plot.Data.DataTableReference.IsExternal || plot.Data.DataTableReference.RowCount > 0);
		}

		/// <summary>
		/// Cross tables always use cell selection and allow column resizing, but never
		/// resize-to-fit or moving headers.
		/// </summary>
		internal static TableLayoutOptions CreateDefaultLayoutOptions(Visualization plot, bool repeatColumnHeaders = true, bool repeatRowHeaders = true, int maxColumnWidth = 10000)
		{
			return new TableLayoutOptions(
				selectionIndicationMode: TableLayoutInternal.TableSelectionIndicationMode.Cell,
				allowMarking: AllowMarking(plot),
				allowResizeColumns: true,
				allowResizeToFit: false,
				allowMoveHeaders: false,
				repeatColumnHeaders: repeatColumnHeaders,
				repeatRowHeaders: repeatRowHeaders,
				maxColumnWidth: maxColumnWidth);
		}

		/// <summary>
		/// DataType alignment puts void cells and numeric cells on the far side and non-numeric
		/// cells on the near side. Any enum value not listed throws.
		/// </summary>
		private static SfStringAlignment GetAlignment(TableTextAlign tableTextAlign, CrossTableCell plotCell)
		{
			switch (tableTextAlign)
			{
				case TableTextAlign.Left:
					return SfStringAlignment.Near;
				case TableTextAlign.Center:
					return SfStringAlignment.Center;
				case TableTextAlign.Right:
					return SfStringAlignment.Far;
				case TableTextAlign.DataType:
					if (plotCell.Void)
						return SfStringAlignment.Far;

					// Aggregated values are right aligned unless text.
					else if (!plotCell.IsNumeric)
						return SfStringAlignment.Near;
					else
						return SfStringAlignment.Far;
				default:
					throw new ArgumentOutOfRangeException("tableTextAlign", "Invalid value.");
			}
		}

		/// <summary>
		/// Returns String.Empty when no style is stored for the cell's matrix position. GetCellBox
		/// relies on empty strings both for the cache key and for its "no custom sheet" checks.
		/// </summary>
		private string GetIndividualStyleStringForColumnHeader(int rowIndex, int colIndex)
		{
			string styleString;
			if (columnHeaderRtp.TryGetStyle(cellMap.GetCellMatrixRowIndex(rowIndex), cellMap.GetCellMatrixColIndex(colIndex), out styleString))
			{
				return styleString;
			}
			return String.Empty;
		}

		private string GetIndividualStyleStringForRowHeader(int rowIndex, int colIndex)
		{
			string styleString;
			if (rowHeaderRtp.TryGetStyle(cellMap.GetCellMatrixRowIndex(rowIndex), cellMap.GetCellMatrixColIndex(colIndex), out styleString))
			{
				return styleString;
			}

			return String.Empty;
		}

		/// <summary>
		/// Builds a box with no custom style sheet, so only the class flags style it.
		/// </summary>
		private Styles.Box GetCellBoxWithClassStyling(CellClassFlag cellTypes)
		{
			Styles.Box toReturn = new Styles.Box(ContainmentModel.TableCell, ContainerBox, null);
			TableStyling.AssignClassesToBox(cellTypes, toReturn);
			return toReturn;
		}

		/// <summary>
		/// Chooses style strings by region. Column header cells use column header styles, row
		/// header cells use row header styles, and value cells combine the innermost column header
		/// level with the innermost row header level. The resulting box is cached by class flags
		/// plus the concatenated style strings.
		/// </summary>
		private Styles.Box GetCellBox(CellClassFlag cellTypes, int rowIndex, int colIndex)
		{
			string colStyleString = string.Empty;
			string rowStyleString = string.Empty;

			if (rowIndex < cellMap.HeaderRowCount)
			{
				// Column header cell, column height style
				colStyleString = GetIndividualStyleStringForColumnHeader(rowIndex, colIndex);
			}
			else if (colIndex < cellMap.HeaderColumnCount)
			{
				rowStyleString = GetIndividualStyleStringForRowHeader(rowIndex, colIndex);
			}
			else
			{
				// Cell value, make sure we always get the styles for the last level
				colStyleString = GetIndividualStyleStringForColumnHeader(Math.Max(HeaderRowCount - 1, 0), colIndex);
				rowStyleString = GetIndividualStyleStringForRowHeader(rowIndex, Math.Max(HeaderColumnCount - 1, 0));
			}

			string key = colStyleString + rowStyleString;

			// The lookup and the insert happen under one lock, so concurrent callers cannot both
			// miss the cache and add duplicate boxes for the same key.
			lock (styleBoxCache.CacheLock)
			{
				// For efficiency we will cache all matching boxes and return a box with the correct ID.
				Styles.Box box;
				if (styleBoxCache.TryGetBox(out box, cellTypes, key))
				{
					return box;
				}

				// Create a new box and add it to the style cache
				Styles.Box newBox = null;
				// Header cells without a style string leave newBox null and fall back to a
				// class-only box below.
				if (rowIndex < cellMap.HeaderRowCount)
				{
					if (!string.IsNullOrEmpty(colStyleString))
					{
						var customStyleSheet = TableStyling.GetCustomStyleSheet(JsonBundle.Deserialize(colStyleString));
						newBox = new Styles.Box(ContainmentModel.TableCell, ContainerBox, customStyleSheet);
					}
				}
				else if (colIndex < cellMap.HeaderColumnCount)
				{
					if (!string.IsNullOrEmpty(rowStyleString))
					{
						var customStyleSheet = TableStyling.GetCustomStyleSheet(JsonBundle.Deserialize(rowStyleString));
						newBox = new Styles.Box(ContainmentModel.TableCell, ContainerBox, customStyleSheet);
					}
				}
				else
				{
					StyleSheet customStyleSheet = null;
					if (colStyleString.Length > 0)
						customStyleSheet = TableStyling.GetCustomStyleSheet(JsonBundle.Deserialize(colStyleString));
					if (rowStyleString.Length > 0)
					{
						StyleSheet customStyleSheet2 = TableStyling.GetCustomStyleSheet(JsonBundle.Deserialize(rowStyleString));
						// The row header sheet is applied as an override on top of the column
						// header sheet. Either sheet alone is used when the other is missing.
						customStyleSheet = customStyleSheet != null ? customStyleSheet.AddOverride(customStyleSheet2) : customStyleSheet2;
					}
					// Value cells always get a box here, even when both sheets are null, and their
					// classes are then assigned in the else branch below.
					newBox = new Styles.Box(ContainmentModel.TableCell, ContainerBox, customStyleSheet);
				}

				if (newBox == null)
				{
					newBox = GetCellBoxWithClassStyling(cellTypes);
				}
				else
				{
					TableStyling.AssignClassesToBox(cellTypes, newBox);
				}
				// Boxes are locked before being cached and handed out, because the same box
				// instance is returned for every cell with the same flags and key.
				newBox.Lock();

				styleBoxCache.AddBox(newBox, cellTypes, key);

				return newBox;
			}
		}

		/// <summary>
		/// Throws for non-header cells. The row index decides first, so a cell in the top header
		/// rows uses the column header style dictionary. Returns null when there is no category key
		/// or no stored style for it.
		/// </summary>
		internal override JsonBundle GetIndividualStyleBundle(int rowIndex, int columnIndex)
		{
			if (!cellMap.IsHeader(rowIndex, columnIndex))
			{
				throw new ArgumentException("This is not a header cell: " + rowIndex + ", " + columnIndex);
			}

			CategoryKey categoryKey = null;
			JsonBundle bundle = null;
			IDictionary<CategoryKey, string> headerStyle = null;

			if (rowIndex < cellMap.HeaderRowCount)
			{
				headerStyle = Plot.ColumnHeaderStyle;
				categoryKey = CrossTableRowMapper.GetCategoryKeyForLevel(cellMap.GetColumnCategoryKey(columnIndex), rowIndex);
			}
			else if (columnIndex < cellMap.HeaderColumnCount)
			{
				headerStyle = Plot.RowHeaderStyle;
				categoryKey = CrossTableRowMapper.GetCategoryKeyForLevel(cellMap.GetRowCategoryKey(rowIndex), columnIndex);
			}

			string bundleString = null;
			if (categoryKey != null && headerStyle.TryGetValue(categoryKey, out bundleString))
			{
				bundle = JsonBundle.Deserialize(bundleString);
			}

			return bundle;
		}

		/// <summary>
		/// Translates the plot cell type into style class flags. Totals located past the value
		/// range count as grand totals, and totals inside it count as subtotals. OddRow is added
		/// for any type.
		/// </summary>
		private CellClassFlag GetCellClassFlag(int rowIndex, int colIndex, CrossTableCell.Type cellType,
			bool isSubTotalValue, bool isOddRow)
		{
			CellClassFlag cellTypes = CellClassFlag.None;

			switch (cellType)
			{
				case CrossTableCell.Type.TopLeftCorner:

					cellTypes |= CellClassFlag.RowHeader | CellClassFlag.ColumnHeader | CellClassFlag.TopLeftHeader;

					break;

				case CrossTableCell.Type.RowHeader:
					cellTypes |= CellClassFlag.RowHeader;

					cellTypes |= TableStyling.GetClassFlagsForLevel(colIndex, cellMap.HeaderColumnCount);
					break;

				case CrossTableCell.Type.TotalsRowHeader:
					Rectangle coveredRange = cellMap.GetCoveredRange(rowIndex, colIndex);

					cellTypes |= CellClassFlag.RowHeader;
					cellTypes |= rowIndex > cellMap.ValueCellRange.LastRowIndex ? CellClassFlag.GrandTotalRow : CellClassFlag.Subtotal;
					// Level flags are added only to subtotal row headers inside the value rows
					// whose covered range has zero width.
					cellTypes |= (rowIndex <= cellMap.ValueCellRange.LastRowIndex && coveredRange.Width == 0) ? TableStyling.GetClassFlagsForLevel(colIndex, cellMap.HeaderColumnCount) : 0;

					break;

				case CrossTableCell.Type.ColumnHeader:
					cellTypes |= CellClassFlag.ColumnHeader;

					cellTypes |= TableStyling.GetClassFlagsForLevel(rowIndex, cellMap.HeaderRowCount);
					break;

				case CrossTableCell.Type.TotalsColumnHeader:
					cellTypes |= CellClassFlag.ColumnHeader;
					cellTypes |= colIndex > cellMap.ValueCellRange.LastColumnIndex ? CellClassFlag.GrandTotalColumn : CellClassFlag.Subtotal;
					break;

				case CrossTableCell.Type.ValueCell:
					cellTypes |= CellClassFlag.ValueCell;
					// Plain value cells carry both ValueCell and PseudoValueCell.
					cellTypes |= CellClassFlag.PseudoValueCell;
					break;

				case CrossTableCell.Type.TotalsValue:
					cellTypes |= CellClassFlag.ValueCell;
					cellTypes |= CellClassFlag.TotalCell;

					// A totals value can carry both GrandTotalRow and GrandTotalColumn at the
					// corner where the two grand totals meet.
					if (rowIndex > cellMap.ValueCellRange.LastRowIndex)
					{
						cellTypes |= CellClassFlag.GrandTotalRow;
					}

					if (colIndex > cellMap.ValueCellRange.LastColumnIndex)
					{
						cellTypes |= CellClassFlag.GrandTotalColumn;
					}

					if (isSubTotalValue)
					{
						cellTypes |= CellClassFlag.Subtotal;
					}
					break;

				case CrossTableCell.Type.HiddenHeader:
					// A hidden header in the top-left region can carry both ColumnHeader and
					// RowHeader.
					if (rowIndex < cellMap.HeaderRowCount)
					{
						// Column header cell, column height style
						cellTypes |= CellClassFlag.ColumnHeader;
					}
					if (colIndex < cellMap.HeaderColumnCount)
					{
						cellTypes |= CellClassFlag.RowHeader;
					}

					break;

				case CrossTableCell.Type.HiddenRowValue:
				case CrossTableCell.Type.HiddenColumnValue:
					cellTypes |= CellClassFlag.ValueCell;
					break;

				default:
					break;
			}

			if (isOddRow)
			{
				cellTypes |= CellClassFlag.OddRow;
			}

			return cellTypes;
		}


		/// <summary>
		/// Builds one rendered cell. It chooses the cell type and the image axis, computes flags
		/// and a style box, then sets text and tooltip, margins, bounds over the covered range,
		/// colours, orientation, wrapping, borders, sort modes, image size and header images.
		/// </summary>
		private TableCell CreateCell(int rowIndex, int colIndex, CrossTableCell plotCell, TableCellImageSizeProvider sizeProvider)
		{
			// Not sure why all cells of the table are considered header cells, but otherwise we see a weird rendering artefact where the unmarkedColorEffect
			// (which is set only for non-header cells) will be mixed into the cell values.
			var result = TableCellType.Header;
			int borderStyleValue;
			// With gridlines shown the border style value is 0, and otherwise it is 1. The value
			// is then cast to TableCellBorderStyle.
			if (showGridlines)
				borderStyleValue = 0;
			else
				borderStyleValue = 1;

			var borderStyle = (TableCellBorderStyle)borderStyleValue;

			IImageAxis imageAxis = null;
			int imageIndex = 0;

			switch (plotCell.CellType)
			{
				case CrossTableCell.Type.TopLeftCorner:
					result = TableCellType.Header;
					break;

				case CrossTableCell.Type.RowHeader:
					result = TableCellType.Header;
					imageAxis = hasImagesOnAxis ? Plot.RowAxis : null;
					// For row headers the image index is the header level, which is the column
					// index.
					imageIndex = colIndex;
					break;

				case CrossTableCell.Type.TotalsRowHeader:
					result = TableCellType.Header;
					break;

				case CrossTableCell.Type.ColumnHeader:
					result = TableCellType.Header;
					imageAxis = hasImagesOnAxis ? Plot.ColumnAxis : null;
					// For column headers the image index is the header level, which is the row
					// index.
					imageIndex = rowIndex;
					break;

				case CrossTableCell.Type.TotalsColumnHeader:
					result = TableCellType.Header;
					break;

				case CrossTableCell.Type.ValueCell:
					result = TableCellType.Value;
					break;

				case CrossTableCell.Type.TotalsValue:
					result = TableCellType.Value;
					break;

				case CrossTableCell.Type.HiddenHeader:
					result = TableCellType.Header;
					break;

				case CrossTableCell.Type.HiddenRowValue:
				case CrossTableCell.Type.HiddenColumnValue:
					// Not sure why these are value cells. But since they are just a bunch of hyphen no major problem.
					result = TableCellType.Value;
					break;

				default:
					break;
			}

			var cellTypes = GetCellClassFlag(rowIndex, colIndex, plotCell.CellType, plotCell.IsSubTotalValue, plotCell.IsOddRow);

			var normalCellBox = GetCellBox(cellTypes, rowIndex, colIndex);
			// Alignment comes from the resolved style box, so individual header styles can change
			// it.
			SfStringAlignment tableTextAlign = GetAlignment(normalCellBox.TableTextAlign, plotCell);

			string toolTip = null;
			string cellText;
			if (!plotCell.Void)
			{
				cellText = plotCell.Value;

				if (plotCell.CellType == CrossTableCell.Type.HiddenRowValue)
				{
					// A hidden count of -1 selects the "all hidden" tooltip instead of a formatted
					// count.
					int hiddenRowCount = cellMap.GetHiddenRowCount(rowIndex);
					toolTip = hiddenRowCount != -1 ? Localization.FormatInvariant(Properties.Resources.CrossTableHiddenRowsTooltip, hiddenRowCount) : Properties.Resources.CrossTableCellAllHiddenRowsTooltip;
				}
				else if (plotCell.CellType == CrossTableCell.Type.HiddenColumnValue)
				{
					int hiddenColumnCount = cellMap.GetHiddenColumnCount(colIndex);
					toolTip = hiddenColumnCount != -1 ? Localization.FormatInvariant(Properties.Resources.CrossTableHiddenColumnsTooltip, hiddenColumnCount) : Properties.Resources.CrossTableCellAllHiddenColumnsTooltip;
				}
			}
			else
			{
				cellText = String.Empty;

				// Some cells per definition doesn't have a value header e.g. columnheader to the left for
				// the first level of row header, and there is no additional value rows in the cross table.
				// Those cells gets a prefix, and tooltip explaining why the cell is empty.
				if (!plotCell.IsValueCellHeader)
				{
					cellText = emptyCellText ?? String.Empty;
					toolTip = Properties.Resources.DisabledCellTipText;
				}
			}

			Margins margins;
			// Only cells outside both header regions use value margins. All header cells use the
			// frozen row margins.
			if (rowIndex >= HeaderRowCount && colIndex >= HeaderColumnCount)
				margins = cellMargins.ValueCellMargin;
			else
				margins = cellMargins.FrozenRowMargin;

			var coveredRange = CellRange.FromRectangle(GetCoveredRange(rowIndex, colIndex));

			ColorEffect unmarkedColorEffect = ColorEffect.None;
			ColorEffect markedColorEffect = ColorEffect.None;

			// Marked and unmarked colour effects are applied only to plain value cells, not to
			// totals or hidden value cells.
			if (plotCell.CellType == CrossTableCell.Type.ValueCell)
			{
				unmarkedColorEffect = UnmarkedColorEffect;
				markedColorEffect = MarkedColorEffect;
			}

			// Bounds span the whole covered range, so a merged header is drawn across its full
			// extent.
			var bounds = GetCellsBounds(coveredRange);
			var resultingCell = new TableCell(result, cellText, tableTextAlign, bounds, margins, rowIndex, colIndex, coveredRange,
				plotCell.IsMarked, unmarkedColorEffect, markedColorEffect, ContainerBox.Color, ContainerBox.SecondaryColor, normalCellBox, ContainerBox, useSeparateColorForMarkedItems);
			resultingCell.SetDataValue(plotCell.DataValue, plotCell.DataType, plotCell.Formatter);

			// Set cell tool tip.
			resultingCell.SetTooltip(toolTip);
			resultingCell.CellClassFlag = cellTypes;

			// Some text transforms makes no sense to have in the rowheader cells in sortedByglobal mode
			if (normalCellBox.TextOrientation != null &&
				(!isGlobalSortMode ||
				(resultingCell.CellClassFlag & CellClassFlag.RowHeader) == 0 ||
				normalCellBox.TextOrientation.Orientation != Textorientation.OrientationEnum.Vertical))
			{
				resultingCell.TextOrientation = normalCellBox.TextOrientation.Orientation;
			}

			// Headers and non-numeric cells wrap only when the cell is taller than two lines of
			// its font. For example, with a font height of 14 the bounds must be taller than 28.
			resultingCell.SetWordWrap((resultingCell.CellType.Equals(TableCellType.Header) || !plotCell.IsNumeric) && resultingCell.Bounds.Height > 2 * FontHeightCache.GetHeight(resultingCell.FontInternal));

			ColorInfo backgroundColor = plotCell.BackgroundColor;

			// A transparent plot colour leaves the cell's background unset here.
			if (!backgroundColor.IsTransparent)
			{
				resultingCell.SetBackgroundColor(plotCell.BackgroundColor);
			}

			if (plotCell.TextColor != null)
			{
				// The same plot text colour is passed for both colour arguments.
				resultingCell.SetTextColor((ColorInfo)plotCell.TextColor, (ColorInfo)plotCell.TextColor);
			}

			resultingCell.SetBorderStyle(borderStyle);

			// Vertical sort
			switch (plotCell.Sort)
			{
				case CrossTableCell.SortMode.Ascending:
					resultingCell.SortMode = TableCell.ColumnSortMode.Ascending;
					break;

				case CrossTableCell.SortMode.Descending:
					resultingCell.SortMode = TableCell.ColumnSortMode.Descending;
					break;

				case CrossTableCell.SortMode.None:
					resultingCell.SortMode = TableCell.ColumnSortMode.None;
					break;
			}

			// Horizontal sort
			switch (plotCell.HorizontalSort)
			{
				case CrossTableCell.SortMode.Ascending:
					resultingCell.HorizontalSortMode = TableCell.ColumnSortMode.Ascending;
					break;

				case CrossTableCell.SortMode.Descending:
					resultingCell.HorizontalSortMode = TableCell.ColumnSortMode.Descending;
					break;

				case CrossTableCell.SortMode.None:
					resultingCell.HorizontalSortMode = TableCell.ColumnSortMode.None;
					break;
			}

			// The image size is set before the producer is created, because the producer reads
			// resultingCell.ImageSize.
			if (sizeProvider != null)
			{
				var sizeForCell = sizeProvider(resultingCell);
				resultingCell.SetImageSize(sizeForCell);
			}

			if (hasImagesOnAxis && imageAxis != null)
			{
				var producer = CrossTableHeaderImageProducer.Create(imageIndex, resultingCell.DataValue, resultingCell.Text, imageAxis, resultingCell.ImageSize, normalCellBox);
				// Create may return null, in which case no producer is attached.
				if (producer != null)
				{
					resultingCell.SetCrossTableHeaderImageProducer(producer);
				}
			}

			return resultingCell;
		}
	}
}
