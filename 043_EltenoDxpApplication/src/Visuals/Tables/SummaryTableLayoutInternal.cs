/*
 * Computes cell geometry and builds renderable cells for a summary table, whose header rows and
 * columns come from the plot's cell map and whose value cells hold aggregated results. Three
 * locked style boxes, for column headers, row headers and value cells, are made once in the
 * constructor and shared by every cell created. All rows share one height taken from the larger of
 * the table and header font heights plus the value-cell margin, except that the first row may have
 * its own height set on the plot. Column widths come from a SummaryTableColumnWidthLayout computed
 * on first access and then reused for the life of the instance. GetCellsImplementation walks a
 * range and calls CreateCell for each position.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	[DoNotUseOutsideAssembly]
	internal class SummaryTableLayoutInternal : TableLayoutInternalFromVisualization<SummaryTable>
	{
		private readonly CellMargins cellMargins = CellMargins.Default;
		private readonly bool enablePendingValues;
		private readonly FontInfo? headerFont;
		/// <summary>
		/// Pixel height of the taller of the plot's table and header fonts, the basis of RowHeight.
		/// </summary>
		private readonly int largestFontHeight;
		private readonly FontInfo? tableFont;

		private readonly Box columnHeaderStyle;
		private readonly Box rowHeaderStyle;
		private readonly Box valueCellStyle;

		private SummaryTableColumnWidthLayout colWidthLayout;

		/// <summary>
		/// Starts true so the first read of ColumnWidthLayout runs CalculateLayout; nothing in this
		/// class sets it back to true.
		/// </summary>
		private bool invalidLayout = true;

		public SummaryTableLayoutInternal(SummaryTable plot, Box containerBox, TableLayoutOptions layoutOptions) : base(layoutOptions, plot, containerBox)
		{
			// Header boxes use the plot's header font and the value box its table font; each is
			// locked after its class is added so shared cells cannot change it.
			columnHeaderStyle = new FontOverrideBox(Framework.Styles.ContainmentModel.TableCell, containerBox, null, Plot.TableHeaderFontInfo);
			columnHeaderStyle.AddClass("column-header");
			columnHeaderStyle.Lock();

			rowHeaderStyle = new FontOverrideBox(Framework.Styles.ContainmentModel.TableCell, containerBox, null, Plot.TableHeaderFontInfo);
			rowHeaderStyle.AddClass("row-header");
			rowHeaderStyle.Lock();

			valueCellStyle = new FontOverrideBox(Framework.Styles.ContainmentModel.TableCell, containerBox, null, Plot.TableFontInfo);
			valueCellStyle.AddClass("value-cell");
			valueCellStyle.Lock();

			tableFont = Plot.TableFontInfo;
			headerFont = Plot.TableHeaderFontInfo;

			var plotTableFont = plot.GetCachedFontValue(SummaryTable.PropertyNames.TableFont, containerBox);
			var plotHeaderFont = plot.GetCachedFontValue(SummaryTable.PropertyNames.TableHeaderFont, containerBox);
			// Example: table font height 14 and header font height 16 give 16.
			this.largestFontHeight = Math.Max(FontHeightCache.GetHeight(plotTableFont), FontHeightCache.GetHeight(plotHeaderFont));
		}
		/// <summary>
		/// The other constructor leaves enablePendingValues false, so only this overload can turn
		/// placeholder cells on.
		/// </summary>
		public SummaryTableLayoutInternal(SummaryTable plot, bool enablePendingValues, Box containerBox, TableLayoutOptions layoutOptions) : this(plot, containerBox, layoutOptions)
		{
			this.enablePendingValues = enablePendingValues;
		}

		public override int ColumnCount
		{
			get
			{
				int columnCount;
				// Unlike RowCount, the column count goes through the Visualization helper instead
				// of reading Plot.Cells directly.
				Visualization.AssignColumnCountButIfAlteredRenderingAssignZero(Plot, arg => arg.Cells.ColumnCount, out columnCount);
				return columnCount;
			}
		}

		public override FontInfo? Font
		{
			get {return tableFont;}
		}

		public override int HeaderColumnCount
		{
			get { return Plot.Cells.ColumnHeaderCount; }
		}

		public override int HeaderRowCount
		{
			get { return Plot.Cells.RowHeaderCount; }
		}

		public override int NonMovableColumnsWidth
		{
			get { return FrozenColumnsWidth; }
		}

		public override int RowCount
		{
			get { return Plot.Cells.RowCount; }
		}

		public override PixelPoint ScrollPosition
		{
			get { return Plot.InternalScrollPosition; }
		}

		internal override PixelRectangle MarkableArea
		{
			// Summary tables allow no marking, so there is no markable area.
			get { return PixelRectangle.Empty; }
		}

		internal override int RowHeight
		{
			// Example: largest font height 16 with a vertical value-cell margin of 4 gives 20 for
			// every row after the first.
			get { return largestFontHeight + cellMargins.ValueCellMargin.Vertical; }
		}

		private SummaryTableColumnWidthLayout ColumnWidthLayout
		{
			get
			{
				if (colWidthLayout == null)
				{
					colWidthLayout = new SummaryTableColumnWidthLayout(true);
				}

				if (invalidLayout)
				{
					invalidLayout = false;
					// The flag is cleared before the calculation, so the widths are calculated
					// once per instance.
					colWidthLayout.CalculateLayout(Plot);
				}

				return colWidthLayout;
			}
		}

		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			return ColumnWidthLayout.GetWidth(columnIndex, Plot);
		}

		public override int GetRowHeight(int rowIndex)
		{
			return RowHeight;
		}

		public override long GetRowOffset(int rowIndex)
		{
			if (rowIndex == 0)
			{
				return 0;
			}

			// The offset of a row is the height of all rows above it; row 0 starts at 0.
			return GetRowRangeHeight(0, rowIndex - 1);
		}

		internal static TableLayoutOptions CreateDefaultLayoutOptions(bool repeatColumnHeaders = true, bool repeatRowHeaders = true, int maxColumnWidth = 10000)
		{
			return new TableLayoutOptions(
				TableLayoutInternal.TableSelectionIndicationMode.None,
				allowMarking: false,
				allowResizeToFit: true,
				repeatColumnHeaders: repeatColumnHeaders,
				repeatRowHeaders: repeatRowHeaders,
				maxColumnWidth: maxColumnWidth
				);
		}

		internal override Rectangle GetCoveredRange(int row, int col)
		{
			if (row < HeaderRowCount || col < HeaderColumnCount)
			{
				return Plot.Cells.GetCoveredRange(row, col);
			}
			else
			{
				return new Rectangle(col, row, 0, 0);
			}
		}

		internal override long GetRowRangeHeight(int fromRow, int toRow)
		{
			int firstRowHeight = 0;
			if (fromRow == 0)
			{
				// A FirstRowHeight of -1 means the plot sets no custom first-row height, so row 0
				// uses the shared RowHeight.
				if (Plot.FirstRowHeight != -1)
				{
					firstRowHeight = Plot.FirstRowHeight + cellMargins.FrozenRowMargin.Vertical;
				}
				else
				{
					firstRowHeight += RowHeight;
				}
			}

			// Math.Max(1, fromRow) stops row 0 from being counted twice when it was already added
			// as firstRowHeight. Example: RowHeight 20, FirstRowHeight 30, frozen-row vertical
			// margin 4: range 0..2 gives 34 + 20 * 2 = 74, and range 2..4 gives 0 + 20 * 3 = 60.
			long otherRowHeight = RowHeight * (toRow + 1 - Math.Max(1, fromRow));
			return firstRowHeight + otherRowHeight;
		}

		internal override int MapPixelToRow(long y)
		{
			// With no custom first row every row has the same height, so the base mapping applies.
			if (Plot.FirstRowHeight == -1)
			{
				return base.MapPixelToRow(y);
			}

			long firstRowHeight = GetRowRangeHeight(0, 0);
			if (y < firstRowHeight)
			{
				return 0;
			}

			// Example: first row 34 and RowHeight 20: y = 60 gives 1 + 26 / 20 = 2, clamped to the
			// existing rows by LimitToRowRange.
			return LimitToRowRange((int)(1 + (y - firstRowHeight) / RowHeight));
		}

		protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
			// Being an iterator, nothing runs until enumeration starts; an empty range yields no
			// cells before the range is validated.
			if (range.IsEmpty)
				yield break;

			ValidateValidRange(range);

			for (int row = range.FirstRowIndex; row <= range.LastRowIndex; ++row)
			{
				for (int column = range.FirstColumnIndex; column <= range.LastColumnIndex; ++column)
				{
					SummaryTableCell cell = Plot.Cells[row, column];

					TableCell tableCell = CreateCell(row, column, cell);

					// The size provider is optional; without it no image size is set on the cell.
					if (sizeProvider != null)
					{
						Size size = sizeProvider(tableCell);
						tableCell.SetImageSize(size);
					}

					tableCell.SetRowIndex(row);
					tableCell.SetColIndex(column);

					yield return tableCell;
				}
			}
		}

		private TableCell CreateCell(int rowIndex, int colIndex, SummaryTableCell plotCell)
		{
			SfStringAlignment alignment = SfStringAlignment.Near;
			var type = TableCellType.Header;
			var classFlag = CellClassFlag.None;
			TableCell.ColumnSortMode sortMode = TableCell.ColumnSortMode.None;
			// Gridline visibility picks one border style that is applied to every cell near the
			// end of CreateCell.
			TableCellBorderStyle borderStyle = Plot.ShowGridlines
				? TableCellBorderStyle.None
				: TableCellBorderStyle.Solid;

			// HeaderCol cells mark row headers and stay near-aligned; HeaderRow cells mark column
			// headers, are far-aligned and may carry a sort indicator.
			switch (plotCell.CellType)
			{
				case SummaryTableCell.Type.HeaderCol:
					type = TableCellType.Header;
					classFlag = CellClassFlag.RowHeader;
					alignment = SfStringAlignment.Near;
					break;
				case SummaryTableCell.Type.HeaderRow:
					type = TableCellType.Header;
					classFlag = CellClassFlag.ColumnHeader;
					alignment = SfStringAlignment.Far;
					sortMode = SetSortMode(plotCell.Index);
					break;
				case SummaryTableCell.Type.ValueCell:
					type = TableCellType.Value;
					break;
			}

			// Cells in the top-left corner, inside both header row and header column ranges, are
			// always near-aligned.
			if (rowIndex < HeaderRowCount && colIndex < HeaderColumnCount)
			{
				alignment = SfStringAlignment.Near;
			}

			Margins margin;
			if (plotCell.CellType == SummaryTableCell.Type.HeaderRow || plotCell.CellType == SummaryTableCell.Type.HeaderCol)
			{
				margin = cellMargins.FrozenRowMargin;
			}
			else
			{
				margin = cellMargins.ValueCellMargin;
			}

			string text;
			String pendingValueKey = null;
			Box box;
			if (plotCell.CellType == SummaryTableCell.Type.ValueCell)
			{
				box = valueCellStyle;
				// Text is shown when pending values are off or the value is already evaluated;
				// numeric values are then far-aligned and other values near-aligned.
				if (!enablePendingValues || plotCell.IsEvaluated)
				{
					text = TableLayoutInternal.TruncateString(plotCell.FormattedValue, TextMaxLength);
					alignment = plotCell.IsNumeric ? SfStringAlignment.Far : SfStringAlignment.Near;
				}
				else
				{
					// An unevaluated value shows a placeholder and gets a key built from its row
					// and column, which is attached to the cell further down.
					text = "...";
					pendingValueKey = SummaryTableWebView.CreatePendingValueArguments(rowIndex, colIndex);
					alignment = SfStringAlignment.Far;
				}
			}
			else if (plotCell.CellType == SummaryTableCell.Type.HeaderRow)
			{
				box = columnHeaderStyle;
				text = TableLayoutInternal.TruncateString(plotCell.FormattedValue, TextMaxLength);
			}
			else
			{
				box = rowHeaderStyle;
				text = TableLayoutInternal.TruncateString(plotCell.FormattedValue, TextMaxLength);
			}
			CellRange coveredRange = CellRange.FromRectangle(GetCoveredRange(rowIndex, colIndex));
			PixelRectangle rectangle = GetCellsBounds(coveredRange);
			TableCell tableCell = new TableCell(
				type,
				text,
				alignment,
				rectangle,
				margin,
				rowIndex,
				colIndex,
				coveredRange,
				false,
				ColorEffect.None,
				ColorEffect.None,
				ContainerBox.Color,
				ContainerBox.SecondaryColor,
				box,
				ContainerBox,
				true)
			{ SortMode = sortMode };

			// A typed data value is attached only when the cell is evaluated, has a defined data
			// type and has a formatter.
			if (plotCell.IsEvaluated && plotCell.DataType != DataType.Undefined && plotCell.Formatter != null)
			{
				DataValue value = DataValue.Create(plotCell.DataType, plotCell.Value);
				tableCell.SetDataValue(value, plotCell.DataType, plotCell.Formatter);
			}
			tableCell.SetBorderStyle(borderStyle);
			tableCell.CellClassFlag = classFlag;

			if (!String.IsNullOrEmpty(pendingValueKey))
			{
				tableCell.PendingValueKey = pendingValueKey;
			}
			Rectangle cellRange = Plot.Cells.GetCoveredRange(rowIndex, colIndex);
			// Wrapping is on when the plot's covered range for the cell has a nonzero height, as
			// opposed to the zero-size rectangle of a single cell, or for row 0 when the plot sets
			// a custom first-row height.
			tableCell.SetWordWrap(cellRange.Height >= 1 || tableCell.RowIndex == 0 && Plot.FirstRowHeight != -1);
			return tableCell;
		}

		private TableCell.ColumnSortMode SetSortMode(int methodIndex)
		{
			TableCell.ColumnSortMode sortMode = TableCell.ColumnSortMode.None;
			// A column header shows a sort direction only when its index is a valid aggregation
			// index and that aggregation's method name equals the method of the first sort column;
			// otherwise it stays unsorted.
			if (methodIndex >= 0 && methodIndex < Plot.Aggregations.Count && Plot.SortColumns.Count > 0 && Plot.Aggregations[methodIndex].MethodName == Plot.SortColumns[0].SortColumn.MethodName)
			{
				sortMode = Plot.SortColumns[0].SortOrder == SortOrder.Ascending ? TableCell.ColumnSortMode.Ascending : TableCell.ColumnSortMode.Descending;
			}
			return sortMode;
		}
	}
}
