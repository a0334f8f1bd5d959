/*
 * Translates pointer input, context-menu commands and resize gestures on a cross table into
 * changes on the live plot. Each entry point first reads a snapshot of the plot, builds a layout
 * from it, and collects indices, ranges, category keys or sort settings into local variables. Only
 * after Snapshot.Read returns does it change the live visualization, either directly or inside a
 * transaction. The layout turns pixel positions into cell indices, while the plot's cell map turns
 * cell ranges into row index sets for marking and header cells into category keys for widths and
 * header styles. Every value-column width write ends in one helper that stores a width per
 * category key, or drops the entry when it equals the default cell width.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal sealed class CrossTableModify : TableModify<CrossTablePlot>
	{
		/// <summary>
		/// Bounds applied by SetRowHeight to a dragged row height before the layout's minimum cell
		/// height is enforced.
		/// </summary>
		internal const int MaxFrozenRowHeight = 1000;
		internal const int MinFrozenRowHeight = 10;
		public CrossTableModify(CrossTablePlot liveVisualization, Func<CrossTablePlot, TableLayoutInternalFromVisualization<CrossTablePlot>> createLayout, Snapshot<CrossTablePlot> snapshot):base(liveVisualization, createLayout, snapshot)
		{
		}
		/// <summary>
		/// Clips the drag rectangle to the layout's markable area and marks the rows behind the
		/// covered cells with the given operation; when nothing remains after clipping, the marking
		/// is cleared rather than left as it was.
		/// </summary>
		public override void Mark(PixelRectangle rectangle, DataSelectionOperation markMode)
		{
			bool hasMarkingRectangle = false;
			IndexSet indexSet = null;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> layout = base.CreateLayout(plot);
				PixelRectangle markableArea = layout.MarkableArea;
				rectangle.Intersect(markableArea);
				if (rectangle.Height > 0L || rectangle.Width > 0L)
				{
					CellRange cellRange = layout.GetCellRange(rectangle);
					indexSet = plot.CellMap.CellRangeToIndexSet(cellRange);
					hasMarkingRectangle = true;
				}
			});
			if (hasMarkingRectangle)
			{
				// The index set comes from the snapshot, but the marking is applied to the live
				// plot outside the read delegate.
				this.LiveVisualization.MarkIndexSet(indexSet, markMode, base.Snapshot);
				return;
			}
			this.LiveVisualization.ClearMarkedRows();
		}
		/// <summary>
		/// Highlights the first cell of the range under the pointer and returns its id from the
		/// snapshot layout; when no cell is hit, the highlight is cleared, cellId is null and the
		/// result is false.
		/// </summary>
		public override bool TrySetHighlight(PixelPoint position, out CellId<CrossTablePlot> cellId)
		{
			CellRange emptyCellRange = CellRange.Empty;
			CellId<CrossTablePlot> tmpId = null;
			base.Snapshot.Read(delegate(CrossTablePlot tablePlot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> tableLayoutInternalFromVisualization = base.CreateLayout(tablePlot);
				emptyCellRange = tableLayoutInternalFromVisualization.GetCellRange(position);
				if (!emptyCellRange.IsEmpty)
				{
					tmpId = tableLayoutInternalFromVisualization.CreateCellId(emptyCellRange.First);
				}
			});
			if (emptyCellRange.IsEmpty)
			{
				this.LiveVisualization.ClearHighlight();
				cellId = null;
				return false;
			}
			this.LiveVisualization.SetHighlight(emptyCellRange.FirstRowIndex, emptyCellRange.FirstColumnIndex, base.Snapshot);
			cellId = tmpId;
			return true;
		}
		public override void ClearHighlight()
		{
			this.LiveVisualization.ClearHighlight();
		}
		/// <summary>
		/// A header click with Ctrl or Alt marks every value cell under that header. A plain header
		/// click applies leaf sorting when the cell map offers sort info, and otherwise does
		/// nothing. A value-cell click marks that single cell. When the click misses every cell,
		/// isHeader stays false and indexSet stays null, and that null set is what reaches
		/// MarkIndexSet.
		/// </summary>
		public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
		{
			bool isHeader = false;
			CrossTableCellMap.SortSettings sortSettings = null;
			bool isSort = false;
			IndexSet indexSet = null;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> tableLayoutInternalFromVisualization = base.CreateLayout(plot);
				int rowIndex;
				int columnIndex;
				if (!tableLayoutInternalFromVisualization.TryGetCellIndices(position, out rowIndex, out columnIndex))
				{
					return;
				}
				isHeader = (rowIndex < tableLayoutInternalFromVisualization.HeaderRowCount || columnIndex < tableLayoutInternalFromVisualization.HeaderColumnCount);
				if (isHeader)
				{
					if (!altKey && !ctrlKey)
					{
						isSort = plot.CellMap.TryGetSortInfo(out sortSettings, rowIndex, columnIndex, CrossTablePlot.SortMode.Leaf, null);
						return;
					}
					Rectangle rectangle = plot.CellMap.HeaderToValueCellRange(rowIndex, columnIndex);
					indexSet = plot.CellMap.CellRangeToIndexSet(rectangle);
					return;
				}
				else
				{
					CellRange cellRange = new CellRange(rowIndex, columnIndex);
					indexSet = plot.CellMap.CellRangeToIndexSet(cellRange);
				}
			});
			if (isHeader)
			{
				if (altKey || ctrlKey)
				{
					// Ctrl takes precedence over Alt, so with both held the header's cells are
					// toggled; Alt alone replaces the marking.
					DataSelectionOperation markMode = ctrlKey ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
					this.LiveVisualization.MarkIndexSet(indexSet, markMode, base.Snapshot);
					return;
				}
				if (isSort)
				{
					sortSettings.SetSort(this.LiveVisualization);
					return;
				}
			}
			else
			{
				DataSelectionOperation markMode2 = ctrlKey ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
				this.LiveVisualization.MarkIndexSet(indexSet, markMode2, base.Snapshot);
			}
		}
		/// <summary>
		/// Same marking as a value-cell click, but for a range already in cell coordinates, so no
		/// layout is built.
		/// </summary>
		public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
		{
			IndexSet indexSet = null;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				indexSet = plot.CellMap.CellRangeToIndexSet(cellRange);
			});
			DataSelectionOperation markMode = toggleSelection ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
			this.LiveVisualization.MarkIndexSet(indexSet, markMode, base.Snapshot);
		}
		/// <summary>
		/// Applies a drag of deltaWidth to the column at cell. With applyToAllColumns, the new
		/// width becomes the default cell width and every row header width, and all per-column
		/// overrides are dropped. On a row header column, only that header's width changes. On a
		/// value cell whose covered range is one column wide, the width is stored under that
		/// column's category key; on a spanning header, the delta is shared out across the spanned
		/// columns' keys.
		/// </summary>
		internal override void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns)
		{
			int width = 0;
			int headerColumnCount = 0;
			CategoryKey headerKey = null;
			Rectangle headerRange = Rectangle.Empty;
			Dictionary<CategoryKey, int> widths = null;
			bool isColumnHeader = false;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> layout = base.CreateLayout(plot);
				// The dragged column's current layout width plus the delta, clamped by
				// EnforceMinMax; used by the all-columns, row-header and single-column cases.
				width = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(cell.ColIndex) + deltaWidth);
				headerColumnCount = layout.HeaderColumnCount;
				headerKey = plot.CellMap.GetColumnCategoryKey(cell.ColIndex);
				headerRange = plot.CellMap.GetCoveredRange(cell.RowIndex, cell.ColIndex);
				isColumnHeader = (cell.ColIndex < headerColumnCount);
				if (!applyToAllColumns && !isColumnHeader)
				{
					// Worked split: a deltaWidth of 7 over a covered range of Width 2 (three
					// columns) gives 2 per column with remainder 1, so the first key gets 3. A
					// delta of -7 gives -2 by truncating division and a remainder of -1, handed
					// out as steps of -1. Columns with a null key, or a key already seen, get no
					// share.
					int deltaPerColumn = deltaWidth / (headerRange.Width + 1);
					int remainder = deltaWidth % (headerRange.Width + 1);
					widths = new Dictionary<CategoryKey, int>();
					for (int i = headerRange.Left; i <= headerRange.Right; i++)
					{
						CategoryKey columnCategoryKey = plot.CellMap.GetColumnCategoryKey(i);
						if (columnCategoryKey != null && !widths.ContainsKey(columnCategoryKey))
						{
							widths.Add(columnCategoryKey, layout.GetColumnWidth(i) + deltaPerColumn);
						}
					}
					if (Math.Abs(remainder) > 0)
					{
						int step = (remainder > 0) ? 1 : -1;
						// Steps are written to a copy so the dictionary being enumerated stays
						// unchanged; each key takes at most one step, in the dictionary's
						// enumeration order.
						Dictionary<CategoryKey, int> adjustedWidths = new Dictionary<CategoryKey, int>(widths);
						foreach (KeyValuePair<CategoryKey, int> current in widths)
						{
							adjustedWidths[current.Key] = current.Value + step;
							remainder -= step;
							if (remainder == 0)
							{
								break;
							}
						}
						widths = adjustedWidths;
					}
				}
			});
			// All writes to the live plot happen in one transaction, after the snapshot read has
			// gathered everything they need.
			this.LiveVisualization.Transactions.ExecuteTransaction(new Executor(delegate
			{
				if (applyToAllColumns)
				{
					this.LiveVisualization.CellWidth = width;
					for (int i = 0; i < headerColumnCount; i++)
					{
						this.LiveVisualization.RowHeaderWidths[i] = width;
					}
					this.LiveVisualization.ColumnWidths.Clear();
					return;
				}
				if (isColumnHeader)
				{
					// An index beyond the stored row header widths changes nothing.
					if (cell.ColIndex < this.LiveVisualization.RowHeaderWidths.Count)
					{
						this.LiveVisualization.RowHeaderWidths[cell.ColIndex] = width;
					}
					return;
				}
				if (headerRange.Width == 0)
				{
					this.SetColumnWidth(headerKey, width);
					return;
				}
				foreach (KeyValuePair<CategoryKey, int> current in widths)
				{
					// Each share is clamped again, because adding a per-column share can push a
					// column past limits that only the dragged column was checked against.
					this.SetColumnWidth(current.Key, TableLayoutInternal.EnforceMinMax(current.Value));
				}
			}));
		}
		/// <summary>
		/// Batch form of the drag resize: each index pairs with the delta at the same position, so
		/// both arrays need the same length. Indices below the plot's row header width count are
		/// treated as row header columns; every other index is stored under its category key
		/// without splitting across spanned columns.
		/// </summary>
		internal override void SetColumnWidths(int[] columnIndeces, int[] deltaWidths)
		{
			List<Pair<int, int>> headerColumns = new List<Pair<int, int>>();
			List<Pair<CategoryKey, int>> valueColumns = new List<Pair<CategoryKey, int>>();
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> layout = base.CreateLayout(plot);
				for (int i = 0; i < columnIndeces.Length; i++)
				{
					int columnIndex = columnIndeces[i];
					int deltaWidth = deltaWidths[i];
					int newWidth = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(columnIndex) + deltaWidth);
					if (columnIndex < plot.RowHeaderWidths.Count)
					{
						headerColumns.Add(new Pair<int, int>(columnIndex, newWidth));
					}
					else
					{
						CategoryKey columnCategoryKey = plot.CellMap.GetColumnCategoryKey(columnIndex);
						valueColumns.Add(new Pair<CategoryKey, int>(columnCategoryKey, newWidth));
					}
				}
			});
			this.LiveVisualization.Transactions.ExecuteTransaction(new Executor(delegate
			{
				foreach (Pair<int, int> current in headerColumns)
				{
					this.LiveVisualization.RowHeaderWidths[current.First] = current.Second;
				}
				foreach (Pair<CategoryKey, int> current2 in valueColumns)
				{
					this.SetColumnWidth(current2.First, current2.Second);
				}
			}));
		}
		/// <summary>
		/// Maps pixel y to a row and resizes it by deltaHeight. All rows at or past the header row
		/// count share one CellHeight, so dragging any value row resizes every value row; header
		/// rows have their own entries in ColumnHeaderHeights. Example: a 20-pixel row dragged by
		/// -15 gives 5, which is raised to 10 by the frozen minimum and then to MinimumCellHeight
		/// if that is larger, for example 14.
		/// </summary>
		internal override void SetRowHeight(long y, int deltaHeight)
		{
			int height = 0;
			int minimumCellHeight = 0;
			int rowIndex = 0;
			int headerRowCount = 0;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				CrossTableLayoutInternal crossTableLayoutInternal = (CrossTableLayoutInternal)base.CreateLayout(plot);
				rowIndex = crossTableLayoutInternal.MapPixelToRow(y);
				height = crossTableLayoutInternal.GetRowHeight(rowIndex) + deltaHeight;
				height = Math.Max(height, CrossTableModify.MinFrozenRowHeight);
				height = Math.Min(height, CrossTableModify.MaxFrozenRowHeight);
				minimumCellHeight = crossTableLayoutInternal.MinimumCellHeight;
				headerRowCount = crossTableLayoutInternal.HeaderRowCount;
			});
			if (rowIndex >= headerRowCount)
			{
				this.LiveVisualization.CellHeight = ((height > minimumCellHeight) ? height : minimumCellHeight);
				return;
			}
			this.LiveVisualization.ColumnHeaderHeights[rowIndex] = ((height > minimumCellHeight) ? height : minimumCellHeight);
		}
		internal override void MoveColumn(int fromIndex, int toIndex)
		{
		}
		/// <summary>
		/// Turns an absolute width from the context menu into a delta over the header's covered
		/// range and reuses the drag path. The target is clamped to 30..10000 and compared with the
		/// sum of the covered columns: 300 requested over columns of 100 and 120 gives a delta of
		/// 80, which the drag path then splits across the spanned keys.
		/// </summary>
		private void SetColumnWidth(int rowIndex, int columnIndex, int width)
		{
			int deltaWidth = 0;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				CrossTableLayoutInternal crossTableLayoutInternal = (CrossTableLayoutInternal)base.CreateLayout(plot);
				width = Math.Min(width, 10000);
				width = Math.Max(width, 30);
				Rectangle coveredRange = plot.CellMap.GetCoveredRange(rowIndex, columnIndex);
				int currentWidth = 0;
				for (int i = coveredRange.Left; i <= coveredRange.Right; i++)
				{
					currentWidth += crossTableLayoutInternal.GetColumnWidth(i);
				}
				deltaWidth = width - currentWidth;
			});
			this.SetColumnWidth(new CellPosition(rowIndex, columnIndex), deltaWidth, false);
		}
		/// <summary>
		/// Replaces the marking with the rows behind every value cell under the header; both the
		/// horizontal and the vertical menu command arrive here.
		/// </summary>
		private void MarkHeader(int rowIndex, int columnIndex)
		{
			IndexSet indexSet = null;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				Rectangle rectangle = plot.CellMap.HeaderToValueCellRange(rowIndex, columnIndex);
				indexSet = plot.CellMap.CellRangeToIndexSet(rectangle);
			});
			this.LiveVisualization.MarkIndexSet(indexSet, DataSelectionOperation.Replace, base.Snapshot);
		}
		/// <summary>
		/// sortOrder is passed to the cell map unchanged; when the map yields no sort settings, the
		/// live plot is left as it is.
		/// </summary>
		private void Sort(int rowIndex, int columnIndex, CrossTablePlot.SortMode sortMode, string sortOrder)
		{
			CrossTableCellMap.SortSettings sortSettings = null;
			bool hasSortSettings = false;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				hasSortSettings = plot.CellMap.TryGetSortInfo(out sortSettings, rowIndex, columnIndex, sortMode, sortOrder);
			});
			if (hasSortSettings)
			{
				sortSettings.SetSort(this.LiveVisualization);
			}
		}
		/// <summary>
		/// Dispatches a header context-menu command from the "method" and "value" entries of args.
		/// The cell id is resolved against a fresh layout. An id that no longer resolves makes the
		/// call do nothing, while one that resolves to a non-header cell throws ArgumentException
		/// from inside the read. Methods outside the switch go to the style handler, and any method
		/// that handler also rejects ends in a debug-only failure.
		/// </summary>
		internal override void SetContextMenuOption(CellId<CrossTablePlot> cellId, JsonBundle args)
		{
			int rowIndex = 0;
			int columnIndex = 0;
			bool findCell = false;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> tableLayoutInternal = base.CreateLayout(plot);
				CellPosition cellPosition;
				findCell = cellId.TryGetCellPosition(tableLayoutInternal, out cellPosition);
				if (!findCell)
				{
					return;
				}
				rowIndex = cellPosition.RowIndex;
				columnIndex = cellPosition.ColIndex;
				if (!plot.CellMap.IsHeader(rowIndex, columnIndex))
				{
					throw new ArgumentException("This is not a header cell: " + rowIndex + ", " + columnIndex);
				}
			});
			if (!findCell)
			{
				return;
			}
			string method = args.GetString("method", null);
			string value = args.GetString("value", null);
			switch (method)
			{
			case "columnWidth":
			{
				int width;
				// A value that does not parse as an integer is ignored.
				if (int.TryParse(value, out width))
				{
					this.SetColumnWidth(rowIndex, columnIndex, width);
				}
				return;
			}
			case "markValuesHorizontal":
			case "markValuesVertical":
				this.MarkHeader(rowIndex, columnIndex);
				return;
			case "columnSorting":
				this.Sort(rowIndex, columnIndex, CrossTablePlot.SortMode.Leaf, value);
				return;
			case "globalSorting":
				// Only the two global values are accepted; any other value reaches the debug
				// failure and changes nothing.
				if (value == "GlobalAscending")
				{
					this.Sort(rowIndex, columnIndex, CrossTablePlot.SortMode.Global, "Ascending");
					return;
				}
				if (value == "GlobalDescending")
				{
					this.Sort(rowIndex, columnIndex, CrossTablePlot.SortMode.Global, "Descending");
					return;
				}
				CrossTableModify.ThrowArgumentExceptionInDebug("Parameter value has invalid value: " + value);
				return;
			// These three commands ignore the clicked cell and the value, and switch totals off
			// for the whole table.
			case "hideSubtotals":
				this.LiveVisualization.ColumnSubtotals.HideAll();
				return;
			case "hideGrandTotalForRows":
				this.LiveVisualization.ShowRowGrandTotal = false;
				return;
			case "hideGrandTotalForColumns":
				this.LiveVisualization.ShowColumnGrandTotal = false;
				return;
			}
			if (this.HandleStyleMenuOptions(new CellPosition(rowIndex, columnIndex), args))
			{
				return;
			}
			CrossTableModify.ThrowArgumentExceptionInDebug("Parameter method has invalid value: " + method);
		}
		/// <summary>
		/// Lets the shared contextual menu apply a style command to a TableStyling built for the
		/// header cell. It then copies the resulting table-wide style overrides, and the header's
		/// individual style bundle, back to the live plot in one transaction. Returns false, with
		/// no change, for a non-header cell or a command the menu does not handle.
		/// </summary>
		private bool HandleStyleMenuOptions(CellPosition cellPosition, JsonBundle args)
		{
			bool success = false;
			TableStyling tableStyling = null;
			bool isColumnHeader = false;
			CategoryKey headerKey = null;
			base.Snapshot.Read(delegate(CrossTablePlot plot)
			{
				TableLayoutInternalFromVisualization<CrossTablePlot> tableLayoutInternalFromVisualization = base.CreateLayout(plot);
				if (!plot.CellMap.IsHeader(cellPosition.RowIndex, cellPosition.ColIndex))
				{
					return;
				}
				TableCell cell = tableLayoutInternalFromVisualization.GetCells(new CellRange(cellPosition.RowIndex, cellPosition.ColIndex)).First<TableCell>();
				tableStyling = new TableStyling(cellPosition.RowIndex, cellPosition.ColIndex, plot.StyleOverridesJson, new TableStyling.GetOverrideStyleSheet(plot.GetOverrideStyleSheet), tableLayoutInternalFromVisualization, cell, tableLayoutInternalFromVisualization.GetContainerBoxWithoutOverrides());
				headerKey = CrossTableModify.GetHeaderCategoryKey(cellPosition.RowIndex, cellPosition.ColIndex, plot, out isColumnHeader);
				success = TableContextualMenu.HandleStyleMenuOptions(args, tableStyling);
			});
			if (success)
			{
				this.LiveVisualization.Transactions.ExecuteTransaction(new Executor(delegate
				{
					this.LiveVisualization.StyleOverridesJson = tableStyling.StyleOverridesJson;
					CrossTableModify.SetIndividualStyleBundle(isColumnHeader, headerKey, this.LiveVisualization, tableStyling.IndividualStyleBundle.Bundle);
				}));
			}
			return success;
		}
		/// <summary>
		/// The bundle goes into the column-header or row-header style map under the header's
		/// category key; a null bundle, or one with no "rules" entries, removes that key instead of
		/// storing an empty entry.
		/// </summary>
		private static void SetIndividualStyleBundle(bool isColumnHeader, CategoryKey headerKey, CrossTablePlot plot, JsonBundle styleBundle)
		{
			IDictionary<CategoryKey, string> dictionary = isColumnHeader ? plot.ColumnHeaderStyle : plot.RowHeaderStyle;
			if (styleBundle == null)
			{
				if (dictionary.ContainsKey(headerKey))
				{
					dictionary.Remove(headerKey);
				}
				return;
			}
			if (!styleBundle.GetBundles("rules").Any<JsonBundle>())
			{
				if (dictionary.ContainsKey(headerKey))
				{
					dictionary.Remove(headerKey);
				}
				return;
			}
			dictionary[headerKey] = styleBundle.ToJson();
		}
		/// <summary>
		/// Cells in the header rows are column headers, keyed by the column's category key at level
		/// rowIndex. Any other cell must lie in the header columns and is keyed by the row's
		/// category key at level columnIndex; a value cell throws ArgumentException.
		/// </summary>
		private static CategoryKey GetHeaderCategoryKey(int rowIndex, int columnIndex, CrossTablePlot plot, out bool isColumnHeader)
		{
			CrossTableCellMap cellMap = plot.CellMap;
			CategoryKey result;
			if (rowIndex < cellMap.HeaderRowCount)
			{
				result = CrossTableRowMapper.GetCategoryKeyForLevel(cellMap.GetColumnCategoryKey(columnIndex), rowIndex);
				isColumnHeader = true;
			}
			else
			{
				if (columnIndex >= cellMap.HeaderColumnCount)
				{
					throw new ArgumentException("This is not a header cell: " + rowIndex + ", " + columnIndex);
				}
				result = CrossTableRowMapper.GetCategoryKeyForLevel(cellMap.GetRowCategoryKey(rowIndex), columnIndex);
				isColumnHeader = false;
			}
			return result;
		}
		/// <summary>
		/// Debug.Fail reports the message only in debug builds; release builds compile the call
		/// away, so callers carry on and return.
		/// </summary>
		private static void ThrowArgumentExceptionInDebug(string message)
		{
			Debug.Fail(message);
		}
		/// <summary>
		/// A width equal to the default CellWidth is stored as no entry, which keeps ColumnWidths
		/// limited to columns that differ from the default.
		/// </summary>
		private void SetColumnWidth(CategoryKey key, int width)
		{
			if (width == this.LiveVisualization.CellWidth)
			{
				this.LiveVisualization.ColumnWidths.Remove(key);
				return;
			}
			this.LiveVisualization.ColumnWidths[key] = width;
		}
	}
}
