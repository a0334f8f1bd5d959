/*
 * Cuts a table layout into page-sized cell ranges for export. Each range covers the scrollable
 * rows and columns that fit the viewport once the frozen rows and columns are subtracted. Ranges
 * are yielded lazily, rows-first or columns-first. With hierarchy page breaks on, a page's last
 * row can be pulled back so that a row group is not split.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class TableExporter
	{
		private readonly IReadonlyTableLayout layout;
		private readonly Size viewportSize;
		private readonly bool pageBreakHierarchies;
		private readonly OrderOfRowsAndColumns orderOfRowsAndColumns;

		public TableExporter(IReadonlyTableLayout layout, Size viewportSize,
			OrderOfRowsAndColumns orderOfRowsAndColumns, bool pageBreakHierarchies)
		{
			this.layout = layout;
			this.viewportSize = viewportSize;
			this.pageBreakHierarchies = pageBreakHierarchies;
			this.orderOfRowsAndColumns = orderOfRowsAndColumns;
		}

		/// <summary>
		/// Used only when every row and column is frozen: one range from the origin to the last row
		/// and column that fit the whole viewport.
		/// </summary>
		private IEnumerable<CellRange> GetTopLeftCornerRange()
		{
			var lastRowIndex = GetLastFullyVisibleRowIndex(0, viewportSize.Height);
			var lastColumnIndex = GetLastFullyVisibleColumnIndex(0, viewportSize.Width);
			yield return new CellRange(0, 0, lastRowIndex, lastColumnIndex);
		}

		/// <summary>
		/// The outer loop walks bands of rows and the inner loop walks across columns, so pages go
		/// across before down. If every row is frozen, the frozen rows form the only band; with no
		/// rows, nothing is yielded.
		/// </summary>
		private IEnumerable<CellRange> GetRangesColumnsFirst()
		{
			if (layout.RowCount == layout.FrozenRowCount && layout.FrozenRowCount > 0)
			{
				var ranges = LoopColumns(0, layout.FrozenRowCount - 1);
				foreach (var cellRange in ranges)
				{
					yield return cellRange;
				}
			}
			else
			{
				var rowIndex = layout.FrozenRowCount;
				while (rowIndex < layout.RowCount)
				{
					var lastRow = GetLastFullyVisibleRowIndex(rowIndex, viewportSize.Height - layout.FrozenRowsHeight);

					if (pageBreakHierarchies)
					{
						var newLastRow = FindPageBreak(rowIndex, lastRow);
						if (newLastRow != -1)
						{
							lastRow = newLastRow;
						}
					}

					var ranges = LoopColumns(rowIndex, lastRow);
					foreach (var cellRange in ranges)
					{
						yield return cellRange;
					}

					// Any page break found lies at or after rowIndex, so each new band starts past
					// the previous one.
					rowIndex = lastRow + 1;
				}
			}
		}

		/// <summary>
		/// Yields one range per strip of unfrozen columns for the given row band. When unfrozen
		/// rows exist and the first unfrozen cell already starts beyond the viewport width, the
		/// loop stops after the first strip.
		/// </summary>
		private IEnumerable<CellRange> LoopColumns(int firstRow, int lastRow)
		{
			var columnIndex = layout.FrozenColumnCount;
			while (columnIndex < layout.ColumnCount)
			{
				var loopLastColumn =
					GetLastFullyVisibleColumnIndex(columnIndex, viewportSize.Width - layout.FrozenColumnsWidth);
				yield return new CellRange(firstRow, columnIndex, lastRow, loopLastColumn);
				if (layout.RowCount > layout.FrozenRowCount)
				{
					// If we are currently on the first unfrozen row
					if (layout.GetCellsBounds(new CellRange(layout.FrozenRowCount, layout.FrozenColumnCount)).Location.X >
						viewportSize.Width)
					{
						// There is not enough room for this column (we've scrolled beyond the view port)
						break;
					}
				}

				columnIndex = loopLastColumn + 1;
			}
		}

		/// <summary>
		/// Columns are the outer loop and rows the inner one, so every page of a column strip comes
		/// before the next strip. The frozen-row and viewport-width checks are the same as in the
		/// columns-first order.
		/// </summary>
		private IEnumerable<CellRange> GetRangesRowsFirst()
		{
			var firstColumn = layout.FrozenColumnCount;
			while (firstColumn < layout.ColumnCount)
			{
				var lastColumn = GetLastFullyVisibleColumnIndex(firstColumn, viewportSize.Width - layout.FrozenColumnsWidth);
				if (layout.RowCount == layout.FrozenRowCount && layout.FrozenRowCount > 0)
				{
					// There is no scrollable rows, so we will only have one row of ranges to return
					yield return new CellRange(0, firstColumn, layout.FrozenRowCount - 1, lastColumn);
				}
				else
				{
					var rowIndex = layout.FrozenRowCount;
					while (rowIndex < layout.RowCount)
					{
						var lastRow = GetLastFullyVisibleRowIndex(rowIndex, viewportSize.Height - layout.FrozenRowsHeight);
						if (pageBreakHierarchies)
						{
							var newLastRow = FindPageBreak(rowIndex, lastRow);
							if (newLastRow != -1)
							{
								lastRow = newLastRow;
							}
						}

						yield return new CellRange(rowIndex, firstColumn, lastRow, lastColumn);
						rowIndex = lastRow + 1;
					}
				}

				if (layout.RowCount > layout.FrozenRowCount)
				{
					// If we are currently on the first unfrozen row
					if (layout.GetCellsBounds(new CellRange(layout.FrozenRowCount, layout.FrozenColumnCount)).Location.X >
						viewportSize.Width)
					{
						// There is not enough room for this column (we've scrolled beyond the view port)
						break;
					}
				}

				firstColumn = lastColumn + 1;
			}
		}

		public IEnumerable<PixelRectangle> GetValueCellBounds()
		{
			return GetValueCellRanges().Select(cellRange => layout.GetCellsBounds(cellRange));
		}

		internal IEnumerable<CellRange> GetValueCellRanges()
		{
			IEnumerable<CellRange> cellRanges;
			if (layout.RowCount == layout.FrozenRowCount && layout.FrozenRowCount > 0 &&
				layout.ColumnCount == layout.FrozenColumnCount && layout.FrozenColumnCount > 0)
			{
				// There are no scrollable rows nor columns
				cellRanges = GetTopLeftCornerRange();
			}
			else if (orderOfRowsAndColumns == OrderOfRowsAndColumns.ColumnsFirstThenRows)
			{
				cellRanges = GetRangesColumnsFirst();
			}
			else
			{
				cellRanges = GetRangesRowsFirst();
			}

			return cellRanges;
		}

		/// <summary>
		/// Converts a layout position to a scroll offset by removing the frozen area and clamping
		/// at zero: with frozen columns 120 px wide, X 300 becomes 180 and X 50 becomes 0.
		/// </summary>
		public PixelPoint GetScrollPosition(PixelPoint layoutPosition)
		{
			return new PixelPoint(Math.Max(0L, layoutPosition.X - layout.FrozenColumnsWidth),
				Math.Max(0L, layoutPosition.Y - layout.FrozenRowsHeight));
		}

		/// <summary>
		/// Adds the frozen area back to a value-cell size and caps each side at the viewport: a
		/// value area of 400x200 with a 100x30 frozen area and a 450x600 viewport gives 450x230.
		/// </summary>
		public Size GetAdaptedViewportSize(Size valueCellSize)
		{
			var adjustedSize = new Size(valueCellSize.Width + layout.FrozenColumnsWidth,
				valueCellSize.Height + layout.FrozenRowsHeight);
			return new Size(Math.Min(viewportSize.Width, adjustedSize.Width), Math.Min(viewportSize.Height, adjustedSize.Height));
		}

		/// <summary>
		/// Sums row heights from startRowIndex and returns the last row whose running total stays
		/// within heightAvailable. The result is never before startRowIndex, even when that row
		/// alone is too tall, and never past the last row. Heights 20, 20, 20 with 50 available
		/// give startRowIndex + 1.
		/// </summary>
		private int GetLastFullyVisibleRowIndex(int startRowIndex, int heightAvailable)
		{
			var index = startRowIndex;
			var width = layout.GetRowHeight(startRowIndex);
			do
			{
				index++;
				if (index == layout.RowCount)
				{
					index--;
					return index;
				}

				width = width + layout.GetRowHeight(index);
			} while (width <= heightAvailable);

			index--;
			return index;
		}

		/// <summary>
		/// Returns the row the page should end on, or -1 to keep the computed last row. Tables
		/// without row header columns break on total cells in column 0; the others break on the row
		/// hierarchy.
		/// </summary>
		private int FindPageBreak(int firstRow, int lastFullyVisibleRowIndex)
		{
			if (layout.HeaderColumnCount <= 0)
			{
				return FindPageBreakForHeaderLabels(firstRow, lastFullyVisibleRowIndex);
			}

			return FindPageBreakForRowHierarchy(firstRow, lastFullyVisibleRowIndex);
		}

		/// <summary>
		/// Checks the second-to-last header column at the last visible row. If that cell ends on
		/// this row, the page ends there. If it starts at or before the page's first row, it spans
		/// the whole page and no break is made. Otherwise the page ends just before the cell: for a
		/// page of rows 5 to 12 with a cell spanning 10 to 14, the result is 9.
		/// </summary>
		private int FindPageBreakForRowHierarchy(int firstRow, int lastFullyVisibleRowIndex)
		{
			if (layout.HeaderColumnCount <= 1)
			{
				return -1;
			}

			if (firstRow < layout.HeaderRowCount)
			{
				firstRow = layout.HeaderRowCount;
			}

			var columnHeaderIndex = layout.HeaderColumnCount > 1 ? layout.HeaderColumnCount - 2 : 0;
			var cell = layout.GetCells(new CellRange(lastFullyVisibleRowIndex, columnHeaderIndex,
				lastFullyVisibleRowIndex, columnHeaderIndex)).First();
			if (cell.Range.LastRowIndex == lastFullyVisibleRowIndex)
			{
				return lastFullyVisibleRowIndex;
			}

			if (cell.Range.FirstRowIndex <= firstRow)
			{
				return -1;
			}

			return cell.Range.FirstRowIndex - 1;
		}

		/// <summary>
		/// Scans the column-0 cells from the bottom, skipping position 0, for the last cell flagged
		/// as a total, and returns firstRow + position - 1. For example, firstRow 10 with a total
		/// at position 4 gives 13. A result not above the frozen row count becomes -1.
		/// </summary>
		private int FindPageBreakForHeaderLabels(int firstRow, int lastFullyVisibleRowIndex)
		{
			var cells =
				new List<TableCell>(layout.GetCells(new CellRange(firstRow, 0, lastFullyVisibleRowIndex,
					0)));
			for (var index = cells.Count - 1; index > 0; index--)
			{
				var cell = cells[index];
				if ((cell.CellClassFlag & CellClassFlag.TotalCell) > 0)
				{
					var rowIndex = firstRow + index - 1;
					if (rowIndex > layout.FrozenRowCount)
					{
						return rowIndex;
					}

					return -1;
				}
			}

			return -1;
		}

		private int GetLastFullyVisibleColumnIndex(int startColumnIndex, int widthAvailable)
		{
			var index = startColumnIndex;
			var width = layout.GetColumnWidth(startColumnIndex);
			do
			{
				index++;
				if (index == layout.ColumnCount)
				{
					index--;
					return index;
				}

				width = width + layout.GetColumnWidth(index);
			} while (width <= widthAvailable);

			index--;
			return index;
		}
	}
}
