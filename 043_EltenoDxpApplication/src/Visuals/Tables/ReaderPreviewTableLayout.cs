/*
 * Lays out a read-only preview table taken from an ITableCellMap. Every row has the same height,
 * which is the table font's height plus vertical value-cell margins. Column widths start at a
 * default value, and there is no scroll offset or markable area. GetCellsPrivate builds one
 * TableCell per mapped cell, choosing its alignment, area, margins and one of two locked styles.
 * GetCellsImplementation then adds image size, indices, row-styling pseudo-classes and the cell
 * map's own styling before yielding each cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	[DoNotUseOutsideAssembly]
	internal sealed class ReaderPreviewTableLayout : TableLayoutInternal
	{
		/// <summary>
		/// A shared root box with an empty style sheet; both cell styles use it as their parent.
		/// </summary>
		private static readonly Box PreviewBox = Box.CreatePath(ContainmentModel.TabularContent, new StyleSheet(Array.Empty<StyleStatement>()));

		private readonly ITableCellMap cellMap;
		private readonly CellMargins cellMargins;

		private readonly int[] columnWidths;
		private readonly FontInfo? tableFont;
		/// <summary>
		/// When true, headers stay near-aligned even above numeric columns.
		/// </summary>
		private readonly bool headerAlignmentAlwaysNear;

		private readonly Box headerStyle;
		private readonly Box valueCellStyle;

		public ReaderPreviewTableLayout(SfFont tableFont, SfFont headerFont, ITableCellMap cellMap, int defaultColumnWidth, bool headerAlignmentAlwaysNear) : base(new TableLayoutOptions(TableSelectionIndicationMode.None, false, false, false, true, true, false, false, true, false, true, true, true, 10000, false), ColorEffect.None, ColorEffect.None, PreviewBox)
		{
			FontInfo headerFontInfo = new FontInfo(headerFont);
			this.tableFont = new FontInfo(tableFont);

			this.cellMap = cellMap;
			this.cellMargins = CellMargins.Default;

			// The width array is sized once from the cell map's column count and indexed by
			// column.
			this.columnWidths = new int[cellMap.ColumnCount];
			this.headerAlignmentAlwaysNear = headerAlignmentAlwaysNear;

			for (int columnIndex = 0; columnIndex < this.columnWidths.Length; columnIndex++)
			{
				this.columnWidths[columnIndex] = defaultColumnWidth;
			}

			// Each style gets its class name before Lock is called and is then reused for every
			// cell of that kind.
			this.headerStyle = new FontOverrideBox(ContainmentModel.TableCell, ReaderPreviewTableLayout.PreviewBox, null, headerFontInfo);
			this.headerStyle.AddClass("column-header");
			this.headerStyle.Lock();

			this.valueCellStyle = new FontOverrideBox(ContainmentModel.TableCell, ReaderPreviewTableLayout.PreviewBox, null, this.tableFont);
			this.valueCellStyle.AddClass("value-cell");
			this.valueCellStyle.Lock();
		}

		public override int ColumnCount
		{
			get { return this.cellMap.ColumnCount; }

		}
		public override FontInfo? Font
		{
			get { return this.tableFont; }
		}
		public override int HeaderColumnCount
		{
			get { return this.cellMap.FrozenColumnCount; }
		}

		public override int HeaderRowCount
		{
			get { return this.cellMap.RowHeaderCount; }
		}

		public override int RowCount
		{
			get { return this.cellMap.RowCount; }
		}

		public override PixelPoint ScrollPosition
		{
			get { return PixelPoint.Empty; }
		}

		internal override PixelRectangle MarkableArea
		{
			get { return PixelRectangle.Empty; }
		}

		internal override int RowHeight
		{
			get { return GetRowHeight(rowIndex: 0); }
		}

		internal int[] ModelColumnWidths
		{
			get { return this.columnWidths; }
		}

		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			return this.columnWidths[columnIndex];
		}

		/// <summary>
		/// Header and value rows alike use this height, whatever the row index.
		/// </summary>
		public override int GetRowHeight(int rowIndex)
		{
			return FontHeightCache.GetHeight(this.Font) + cellMargins.ValueCellMargin.Vertical;
		}

		public override long GetRowOffset(int rowIndex)
		{
			// all rows have the same height
			return rowIndex * (long)GetRowHeight(rowIndex: 0);
		}

		internal override long GetRowRangeHeight(int fromRow, int toRow)
		{
			// Both ends are inclusive, so rows 2 to 4 count as 3 rows.
			return RowHeight * (long)(toRow + 1 - fromRow);
		}

		/// <summary>
		/// Clamps the new width through EnforceMinMax and stores it for this single column.
		/// </summary>
		internal void SetColumnWidth(int rowIndex, int columnIndex, int deltaWidth, bool applyToAllColumns)
		{
			int newWidth = EnforceMinMax(GetColumnWidth(columnIndex) + deltaWidth);

			this.columnWidths[columnIndex] = newWidth;
		}

		protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
			// An empty range yields no cells before the range is validated.
			if (range.IsEmpty)
			{
				yield break;
			}

			this.ValidateValidRange(range);

			foreach (var item in this.GetCellsPrivate(range))
			{
				int columnIndex = item.Item1;
				int rowIndex = item.Item2;
				var cell = item.Item3;
				if (sizeProvider != null)
				{
					var imageSize = sizeProvider(cell);
					cell.SetImageSize(imageSize);
				}
				cell.SetRowIndex(rowIndex);
				cell.SetColIndex(columnIndex);

				// Row-styling pseudo-classes apply only to value rows, which are rows at or after
				// RowHeaderCount.
				if (rowIndex >= cellMap.RowHeaderCount)
				{
					cell.CellClassFlag = AddRowStylingPseudoClasses(rowIndex, cell.CellClassFlag);
				}

				// Get cell style from file that has specific styling regardless of data
				cellMap.Styling.TryApplyStyling(cell, cellMap.RowHeaderCount);

				yield return cell;
			}
		}

		private IEnumerable<System.Tuple<int, int, TableCell>> GetCellsPrivate(CellRange cellRange)
		{
			// Numeric detection reads only the first value row across the requested columns. If
			// there are no value rows, every entry stays false and headers keep near alignment.
			var hasValueCells = cellMap.RowCount > cellMap.RowHeaderCount;
			var numericColumns = new bool[cellRange.ColumnCount];
			if (hasValueCells)
			{
				numericColumns = cellMap.GetCells(new CellRange(cellMap.RowHeaderCount, cellRange.FirstColumnIndex, cellMap.RowHeaderCount, cellRange.LastColumnIndex))
					.Select(t => t.Item3.IsNumeric).ToArray();
			}

			foreach (var item in cellMap.GetCells(cellRange))
			{
				int colIndex = item.Item1;
				int rowIndex = item.Item2;
				ReaderPreviewTableCell previewTableCell = item.Item3;
				SfStringAlignment alignment = default;
				switch (previewTableCell.CellType)
				{
					case ReaderPreviewTableCell.Type.ValueCell:
						alignment = previewTableCell.IsNumeric ? SfStringAlignment.Far : SfStringAlignment.Near;
						break;
					case ReaderPreviewTableCell.Type.HeaderCol:
						alignment = default;

						// The flags are indexed relative to the range's first column; for example,
						// with a range starting at column 3, column 5 reads index 2.
						if (!headerAlignmentAlwaysNear && numericColumns[colIndex - cellRange.FirstColumnIndex])
						{
							alignment = SfStringAlignment.Far;
						}
						break;
				}

				PixelRectangle cellArea = new PixelRectangle(GetColumnOffset(colIndex), GetRowOffset(rowIndex), GetColumnWidth(colIndex), GetRowHeight(rowIndex));
				// Header cells use the frozen-row margin, and every other cell uses the value-cell
				// margin.
				var margins = previewTableCell.CellType == ReaderPreviewTableCell.Type.HeaderCol ? cellMargins.FrozenRowMargin : cellMargins.ValueCellMargin;
				TableCellType cellType;
				CellClassFlag cellClassFlag;
				if (previewTableCell.CellType == ReaderPreviewTableCell.Type.HeaderCol)
				{
					cellType = TableCellType.Header;
					cellClassFlag = CellClassFlag.ColumnHeader;
				}
				else
				{
					cellType = TableCellType.Value;
					cellClassFlag = CellClassFlag.ValueCell;
				}
				var cellStyle = previewTableCell.CellType == ReaderPreviewTableCell.Type.HeaderCol ? this.headerStyle : this.valueCellStyle;
				var cell = new TableCell(cellType, previewTableCell.Value, alignment, cellArea, margins, rowIndex, colIndex, new CellRange(rowIndex, colIndex), false, UnmarkedColorEffect, MarkedColorEffect, PreviewBox.Color, PreviewBox.SecondaryColor, cellStyle, ContainerBox, true)
				{
					CellClassFlag = cellClassFlag
				};
				// Word wrapping is turned off for every preview cell.
				cell.SetWordWrap(false);
				yield return new System.Tuple<int, int, TableCell>(colIndex, rowIndex, cell);
			}
		}
	}
}
