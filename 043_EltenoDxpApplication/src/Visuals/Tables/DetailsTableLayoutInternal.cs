/*
 * Lays out the details-on-demand table in one of two orientations, picked from the plot's display
 * orientation. With horizontal headers each overridden member defers to the base table layout.
 * With vertical headers the grid is transposed: each table column becomes a view row, records run
 * along the view columns, row 0 carries the name and value captions, and column 0 carries the
 * column names. The counts, widths, cell generation, editability, highlighting and row-index
 * mapping test IsHorizontalHeaders on every call, so an orientation change on the plot is picked
 * up on the next call.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using System;
using Elteno.Dxp.Application.Extension;
using System.Linq;
using System.Web;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data;
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal class DetailsTableLayoutInternal : TablePlotBaseLayoutInternal<DetailsOnDemandTablePlot>
	{
		#region CONSTANTS

		#endregion

		#region CONSTRUCTORS

		public DetailsTableLayoutInternal(DetailsOnDemandTablePlot plot, AsyncRenderingHelper asyncRenderingHelper, Box containerBox, TableLayoutOptions layoutOptions, TableBoxCache cellStyleBoxCache)
			: base(layoutOptions, plot, asyncRenderingHelper, containerBox, cellStyleBoxCache)
		{

		}

		#endregion
		#region METHODS

		/// <summary>
		/// Automatic mode uses vertical headers only when the cell map has exactly one row, so a
		/// single record reads as a name/value list. For example, 1 row gives false, while 0 or 3
		/// rows give true. Any orientation value not listed falls back to horizontal.
		/// </summary>
		public static bool HasHorizontalHeaders(DetailsOnDemandTablePlot plot)
		{
			switch (plot.DisplayOrientationMode)
			{
				case DetailsOnDemandTablePlot.DisplayOrientation.Automatic:
					return plot.CellMap.RowCount != 1;
				case DetailsOnDemandTablePlot.DisplayOrientation.HorizontalHeaders:
					return true;
				case DetailsOnDemandTablePlot.DisplayOrientation.VerticalHeaders:
					return false;
				default:
					return true;
			}
		}

		#endregion
		#region PROPERTIES

		private DetailsOnDemandTablePlot DetailsPlot
		{
			get
			{
				return this.Plot;
			}
		}

		/// <summary>
		/// Vertical mode swaps the axes, so the view column count is the base row count.
		/// </summary>
		public override int ColumnCount
		{
			get
			{
				if (IsHorizontalHeaders)
				{
					return base.ColumnCount;
				}
				else
				{
					return base.RowCount;
				}
			}
		}

		/// <summary>
		/// Vertically there is one view row per table column plus the caption row. For example, 5
		/// table columns give 6 rows: row 0 holds the captions and rows 1 to 5 hold one column
		/// each.
		/// </summary>
		public override int RowCount
		{
			get
			{
				if (IsHorizontalHeaders)
				{
					return base.RowCount;
				}
				else
				{
					return base.ColumnCount + 1;
				}
			}
		}

		/// <summary>
		/// Vertical mode always has exactly one header row (the captions) and one header column
		/// (the column names).
		/// </summary>
		public override int HeaderRowCount
		{
			get
			{
				if (IsHorizontalHeaders)
				{
					return base.HeaderRowCount;
				}
				else
				{
					return 1;
				}
			}
		}

		public override int HeaderColumnCount
		{
			get
			{
				if (IsHorizontalHeaders)
				{
					return base.HeaderColumnCount;
				}
				else
				{
					return 1;
				}
			}
		}

		public bool IsHorizontalHeaders
		{
			get
			{
				return HasHorizontalHeaders(this.Plot);
			}
		}

		#endregion

		#region Layout implementation
		internal override CellId<DetailsOnDemandTablePlot> CreateCellId(CellPosition position)
		{
			return new DetailsOnDemandCellId(this, position);
		}

		/// <summary>
		/// Highlight rectangles exist only in horizontal mode. Vertical mode returns an empty list,
		/// in line with DetailsTableModify, which also skips highlighting there.
		/// </summary>
		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
		{
			if (this.IsHorizontalHeaders)
			{
				var cells = this.GetHighlightedCells(visibleBounds, highlight);
				return base.GetHighlightedCellRectangles(cells);
			}

			return new List<PixelRectangle>();
		}

		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(IEnumerable<CellPosition> cells)
		{
			if (this.IsHorizontalHeaders)
			{
				return base.GetHighlightedCellRectangles(cells);
			}

			return new List<PixelRectangle>();
		}

		/// <summary>
		/// Horizontal mode uses the base cell generation, and vertical mode builds the transposed
		/// cells.
		/// </summary>
		protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
			if (IsHorizontalHeaders)
			{
				return GetCellsBase(range, sizeProvider, postWorkerRequests);
			}

			return GetTiltedCells(range, sizeProvider, postWorkerRequests);
		}

		/// <summary>
		/// In vertical mode column 0 shows column names rather than data, so it is never editable.
		/// Every other cell reports editable here.
		/// </summary>
		public override bool IsCellEditable(int rowIndex, int columnIndex)
		{
			if (!IsHorizontalHeaders && columnIndex == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Maps a view cell to its record index. Vertically the records run along the columns, so
		/// the column index minus the one header is used. For example, view column 2 gives record
		/// 1.
		/// </summary>
		public override int GetViewRowIndex(int rowIndex, int columnIndex)
		{
			if (IsHorizontalHeaders)
			{
				return rowIndex - this.HeaderRowCount;
			}
			else
			{
				return columnIndex - this.HeaderRowCount;
			}
		}

		/// <summary>
		/// Selection is shown by row. The orientation flag is fixed from the plot when the options
		/// are created, and value replacement follows CanReplaceValues(plot).
		/// </summary>
		internal static TableLayoutOptions CreateDefaultLayoutOptions(DetailsOnDemandTablePlot plot, bool repeatColumnHeaders = true, bool repeatRowHeaders = true, int maxColumnWidth = 10000)
		{
			return new TableLayoutOptions(TableLayoutInternal.TableSelectionIndicationMode.Row, HasHorizontalHeaders(plot), false, true, true, true, true, true, true, true, repeatColumnHeaders, repeatRowHeaders, true, maxColumnWidth, CanReplaceValues(plot));
		}

		/// <summary>
		/// Vertical-mode widths: column 0 is the name column, and every other column gets the value
		/// width.
		/// </summary>
		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			if (IsHorizontalHeaders)
			{
				return base.GetModelColumnWidthDoNotUse(columnIndex);
			}
			else
			{
				int nameWidth = 0;
				int valueWidth = 0;

				// To calcluate this in a good way, we base it on the size of the actual control.
				// However, before sizes are set, SuggestedSize is set to 0
				const int DEFAULT_WIDTH = 200;

				// With a single record the widths are fitted to SuggestedSize, which counts as 200
				// while it is zero or below. A negative stored width counts as not stored.
				if (this.DetailsPlot.CellMap.RowCount == 1)
				{
					int totalWidth = this.SuggestedSize.Width <= 0 ? 200 : this.SuggestedSize.Width;

					const int PREFERED_MIN_NAME_WIDTH = 250;
					const int ABOSLUTE_MIN_NAME_WIDTH = 30;

					if (this.DetailsPlot.NameColumnWidth < 0 && this.DetailsPlot.ValueColumnWidth < 0)
					{
						// The special case: The details control does not have a width stored.
						// Names are usually rather small, so the name gets SuggestedSize / 2 but at most
						// PREFERED_MIN_NAME_WIDTH, and the value gets the rest.

						nameWidth = Math.Min(totalWidth / 2, PREFERED_MIN_NAME_WIDTH);
						// For example, with a total of 800 and nothing stored, the name gets
						// min(400, 250) = 250 and the value gets 550. A total of 200 gives 100 and
						// 100.
						valueWidth = totalWidth - nameWidth;
					}
					else if (this.DetailsPlot.NameColumnWidth < 0 && this.DetailsPlot.ValueColumnWidth >= 0)
					{
						// Only the value width is stored, so the name takes what remains, capped
						// at 250. For example, a total of 800 with a value of 300 gives a name of
						// 250.
						valueWidth = this.DetailsPlot.ValueColumnWidth;
						nameWidth = Math.Min(totalWidth - valueWidth, PREFERED_MIN_NAME_WIDTH);
					}
					else if (this.DetailsPlot.NameColumnWidth >= 0 && this.DetailsPlot.ValueColumnWidth < 0)
					{
						// Only the name width is stored, so the value takes what remains, capped
						// by the same 250 constant. For example, a total of 800 with a name of 400
						// gives a value of 250.
						nameWidth = this.DetailsPlot.NameColumnWidth;
						valueWidth = Math.Min(totalWidth - nameWidth, PREFERED_MIN_NAME_WIDTH);
					}
					else if (this.DetailsPlot.NameColumnWidth >= 0 && this.DetailsPlot.ValueColumnWidth >= 0)
					{
						// Both widths are set
						nameWidth = this.DetailsPlot.NameColumnWidth;
						valueWidth = this.DetailsPlot.ValueColumnWidth;
					}

					// Make sure both sizes are good (even if they might be 0)
					nameWidth = Math.Max(ABOSLUTE_MIN_NAME_WIDTH, (Math.Min(nameWidth, totalWidth - ABOSLUTE_MIN_NAME_WIDTH)));
					// The name width has just been clamped to the range 30 to total minus 30, and
					// 30 wins when the total is under 60. The value width is only raised to at
					// least 30. For example, a total of 200 with a stored name of 190 gives a name
					// of 170.
					valueWidth = Math.Max(ABOSLUTE_MIN_NAME_WIDTH, valueWidth);
				}
				else
				{
					// With several records no fitting is done: each width is its stored value, or
					// 100 when the stored value is exactly -1.
					nameWidth = DEFAULT_WIDTH / 2;
					if (this.DetailsPlot.NameColumnWidth != -1)
					{
						nameWidth = this.DetailsPlot.NameColumnWidth;
					}

					valueWidth = DEFAULT_WIDTH / 2;
					if (this.DetailsPlot.ValueColumnWidth != -1)
					{
						valueWidth = this.DetailsPlot.ValueColumnWidth;
					}
				}

				const int NAME_COLUMN_INDEX = 0;

				return columnIndex == NAME_COLUMN_INDEX ? nameWidth : valueWidth;
			}
		}

		/// <summary>
		/// Builds a row-0 caption cell for vertical mode. Column 0 reads the name caption, any
		/// higher column reads the value caption, and a negative column gets empty text. Bounds
		/// come from the column's offset and width and the height of row 0, and the cell is flagged
		/// as a column header.
		/// </summary>
		private TableCell GetHeaderCell(int col)
		{
			PixelRectangle bounds = new PixelRectangle(
				this.GetColumnOffset(col),
				this.GetRowOffset(0),
				this.GetColumnWidth(col),
				GetRowRangeHeight(0, 0));

			string text;
			if (0 == col)
			{
				text = Elteno.Dxp.Application.Properties.Resources.DetailsOnDemandNameColumnHeader;
			}
			else if (1 <= col)
			{
				text = Elteno.Dxp.Application.Properties.Resources.DetailsOnDemandValueColumnHeader;
			}
			else
			{
				text = String.Empty;
			}

			var cellClassFlag = GetCellClassFlag(0, col);

			var boxAndColor = GetCellBox(String.Empty, cellClassFlag);
			TableCell cell = new TableCell(
				TableCellType.Header,
				text,
				SfStringAlignment.Near,
				bounds,
				this.CellMargins.FrozenRowMargin,
				0,
				col,
				new CellRange(0, col),
				false,
				UnmarkedColorEffect,
				MarkedColorEffect,
				ContainerBox.Color,
				ContainerBox.SecondaryColor,
				boxAndColor,
				this.ContainerBox,
				true);
			cell.CellClassFlag |= CellClassFlag.ColumnHeader;
			return cell;
		}

		/// <summary>
		/// This is an iterator, so nothing runs until the caller enumerates, including the posting
		/// of data requests. It yields the caption cells, name cells and value cells of the
		/// transposed view that fall in the range. An empty range yields nothing.
		/// </summary>
		private IEnumerable<TableCell> GetTiltedCells(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
				if (range.IsEmpty)
				{

				}
				else
				{
					CellRange valueCellRange = CellRange.Empty;
					// Converts the view range to a model range by swapping the axes and dropping
					// the caption row and name column. For example, view rows 0 to 3 and columns 0
					// to 2 become model rows 0 to 1 and columns 0 to 2. The result stays empty
					// unless the range reaches past both row 0 and column 0.
					if (range.LastRowIndex > 0 && range.LastColumnIndex > 0)
					{
						valueCellRange = new CellRange(
							Math.Max(0, range.FirstColumnIndex - 1),
							Math.Max(0, range.FirstRowIndex - 1),
							Math.Max(0, range.LastColumnIndex - 1),
							Math.Max(0, range.LastRowIndex - 1));
					}
					// Requests for the whole model range go out before the first cell is yielded.
					if (postWorkerRequests)
					{
						this.PostVirtualDataValueRequests(valueCellRange);
					}

					if (range.FirstRowIndex == 0)
					{
						for (int col = range.FirstColumnIndex; col <= range.LastColumnIndex; col++)
						{
							TableCell column = this.GetHeaderCell(col);
							column.SetBorderStyle((TableCellBorderStyle)DetailsPlot.CellBorderStyle);
							if (sizeProvider != null)
							{
								Size size = sizeProvider.Invoke(column);
								column.SetImageSize(size);
							}
							yield return column;
						}
					}

					// Row 0 holds only captions, so name and value cells exist only when the range
					// reaches row 1 or beyond.
					if (range.LastRowIndex > 0)
					{
						if (range.FirstColumnIndex == 0)
						{
							int width = GetColumnWidth(0);
							int columnOffset = GetColumnOffset(0);
							for (int row = range.FirstRowIndex; row <= range.LastRowIndex; row++)
							{
								if (row != 0)
								{
									// View row r shows table column r - 1, because row 0 is the
									// caption row. The cell is built as a header cell and then
									// recast as a near-aligned value cell flagged LevelLast.
									var tableColumn = DetailsPlot.TableColumns[row - 1];
									PixelRectangle bounds = new PixelRectangle(columnOffset, GetRowOffset(row), width, GetRowRangeHeight(row, row));
									TableCell cell = this.GetHeaderCellBase(row, 0, this.Plot, tableColumn, bounds);
									cell.SetHorizontalAlignment(SfStringAlignment.Near);
									cell.SetCellType(TableCellType.Value);
									cell.SetBorderStyle((TableCellBorderStyle)DetailsPlot.CellBorderStyle);
									cell.CellClassFlag |= CellClassFlag.ValueCell;

									cell.CellClassFlag |= CellClassFlag.LevelLast;

									if (sizeProvider != null)
									{
										Size size = sizeProvider.Invoke(cell);
										cell.SetImageSize(size);
									}

									yield return cell;
								}
							}
						}

						if (!valueCellRange.IsEmpty)
						{
							ColorInfo primaryTextColor = this.ContainerBox.Color;
							ColorInfo secondaryTextColor = this.ContainerBox.SecondaryColor;
							foreach (TablePlotCell tablePlotCell in TablePlotCellMap.GetCells(this.DetailsPlot, valueCellRange, AdditionalCellInformation.All))
							{
								// The cell's model column plus one gives its view row. Its model
								// row index is the value passed for the column width and offset.
								int viewColumnIndex = tablePlotCell.ColIndex + 1;
								int modelColumnIndex = tablePlotCell.RowIndex;

								int width = GetColumnWidth(modelColumnIndex);
								int columnOffset = GetColumnOffset(modelColumnIndex);

								PixelRectangle bounds = new PixelRectangle(columnOffset, GetRowOffset(viewColumnIndex), width, GetRowRangeHeight(viewColumnIndex, viewColumnIndex));
								TableCell cell = GetContentCell(viewColumnIndex, modelColumnIndex, tablePlotCell, tablePlotCell.TablePlotColumn, tablePlotCell.DataType, bounds, primaryTextColor, secondaryTextColor, tablePlotCell.RendererSettings);
								cell.CellClassFlag |= CellClassFlag.ValueCell;
								cell.SetBorderStyle((TableCellBorderStyle)DetailsPlot.CellBorderStyle);

								if (sizeProvider != null)
								{
									Size size = sizeProvider.Invoke(cell);
									cell.SetImageSize(size);
								}

								yield return cell;
							}
						}
					}
				}
		}

		/// <summary>
		/// Starts data and image requests for the model range, one table column at a time. Only
		/// columns backed by a virtual column or using a renderer that is not built in are handled.
		/// For those, each cell is built only to post its data value and image requests, and is
		/// then discarded.
		/// </summary>
		private void PostVirtualDataValueRequests(CellRange valueCellRange)
		{
			// Post requests for data image/text.
			TablePlotBase plot = this.Plot;
			if (!valueCellRange.IsEmpty)
			{
				// Request optimized rendering depending on the called method and 
				// text requests for cells.

				ColorInfo primaryTextColor = this.ContainerBox.Color;
				ColorInfo secondaryTextColor = this.ContainerBox.SecondaryColor;

				for (int tableLevel = valueCellRange.FirstColumnIndex; tableLevel <= valueCellRange.LastColumnIndex; tableLevel++)
				{
					var tableColumn = plot.TableColumns[tableLevel];
					VirtualColumn virtualColumn = tableColumn.VirtualColumn;
					ValueRendererSettings settings = tableColumn.ValueRendererSettings;
					if (virtualColumn != null ||
						!IsBuiltInRenderer(settings))
					{
						CellRange onlyThisTableLevel = new CellRange(valueCellRange.FirstRowIndex, tableLevel, valueCellRange.LastRowIndex, tableLevel);

						foreach (TablePlotCell tablePlotCell in TablePlotCellMap.GetCells(plot, onlyThisTableLevel, AdditionalCellInformation.All))
						{
							int viewColumnIndex = tablePlotCell.ColIndex + 1;
							int modelColumnIndex = tablePlotCell.RowIndex;

							int width = GetColumnWidth(modelColumnIndex);

							PixelRectangle bounds = new PixelRectangle(GetColumnOffset(modelColumnIndex), GetRowOffset(viewColumnIndex), width, GetRowHeight(viewColumnIndex));
							TableCell cell = this.GetContentCell(tablePlotCell.RowIndex, tablePlotCell.ColIndex, tablePlotCell, tableColumn, tableColumn.DataType, bounds, primaryTextColor, secondaryTextColor, settings);

							cell.PostDataValueRequestIfNeeded();
							cell.PostImageRequestIfPossible();
						}
					}
				}
			}
		}
		#endregion
	}
}
