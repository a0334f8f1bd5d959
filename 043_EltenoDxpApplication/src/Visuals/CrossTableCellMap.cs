/*
 * Turns a cross table plot's categories, measures, totals and top-N settings into a grid of cells
 * that callers enumerate by visible row and column. The nested builder reads the plot's data views
 * once. It records in a sparse matrix which header node, or which data view row and measure
 * position, sits at each matrix slot. Build on that matrix must run after every SetValueCell and
 * before any GetValueCell. The outer map holds that snapshot: index mappers translate visible
 * positions to matrix positions, with -1 for slots that have none, and GetCells walks a range in
 * row chunks, rereading measure values, totals, labels and formatters to yield finished cells.
 * Sorting, marking, tooltips and header merging all go through the same visible-to-matrix mapping.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Visuals.Tables;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Read side of a built cell map. It holds settings copied from the plot at construction and
	/// answers queries in visible coordinates by mapping them through rowIndexMapper and
	/// columnIndexMapper onto the shared CrossTableCellMatrix. Nothing is cached between calls, so
	/// each GetCells call reads values from the plot's data views again.
	/// </summary>
	internal sealed class CrossTableCellMap
	{
		/// <summary>
		/// Chunk of 10 000 cells make the debugger grind to a halt, this is already suspect.
		/// </summary>
		private const int CellChunkSize = 10000;
		/// <summary>
		/// Text shown in value cells that stand in for rows or columns hidden by a top-N limit.
		/// </summary>
		private const string HiddenValueCellText = "...";
		/// <summary>
		/// True when the column axis expression is empty. The builder then adds one extra header
		/// row above the value columns, and the label methods fill it with a measure caption.
		/// </summary>
		private readonly bool addHeaderRow;
		/// <summary>
		/// Built snapshot that supplies every count, range, category map, top-N map and shading
		/// flag this class reads.
		/// </summary>
		private readonly CrossTableCellMapRtp cellMapRtp;

		/// <summary>
		/// Indexed by matrix positions, not visible ones, so every lookup first goes through one of
		/// the index mappers.
		/// </summary>
		private readonly CrossTableCellMatrix cellMatrix;

		/// <summary>
		/// Copies of the plot's hidden row and column indicator flags. GetHiddenValuesCellType
		/// needs an indicator together with the matching top-N flag before it treats a -1 mapping
		/// as a hidden slot to draw.
		/// </summary>
		private readonly bool indicateHiddenColumns;
		private readonly bool indicateHiddenRows;

		private readonly CrossTablePlot plot;
		private readonly bool showTopNColumns;
		private readonly bool showTopNRows;
		/// <summary>
		/// The sort maps decide which header cell shows a sort arrow: SetCellSortOrderIndicator
		/// compares their RowIndex and ColIndex with the matrix position of each header cell.
		/// </summary>
		private readonly CrossTableSortMap sortColumnsMap;
		private readonly SortOrder sortColumnsOrder;
		private readonly CrossTableSortMap sortRowsMap;
		private readonly SortOrder sortRowsOrder;
		/// <summary>
		/// One display name per leading header column, used as the top-left corner labels and
		/// indexed by matrix column.
		/// </summary>
		private readonly List<string> topLeftCornerDisplayNames;
		private readonly int topNColumnCount;
		private readonly int topNRowCount;

		/// <summary>
		/// Map visible indices to matrix indices. Callers treat -1 as a slot with no matrix
		/// counterpart, such as a row hidden by top-N.
		/// </summary>
		private readonly CrossTableIndexMapper rowIndexMapper;
		private readonly CrossTableIndexMapper columnIndexMapper;

		/// <summary>
		/// When set, row headers are never merged: GetHeaderCoveredRange returns a single-cell
		/// rectangle for every cell in the row header area.
		/// </summary>
		private readonly bool doNotMergeRowHeaders;
		/// <summary>
		/// Translates between kinds of totals, calculation modes and data view indices. It is used
		/// whenever totals or subtotals are read.
		/// </summary>
		private readonly CrossTableDataViewMap dataViewMap;
		/// <summary>
		/// Header column whose node changes drive alternating row shading. A negative value turns
		/// shading off.
		/// </summary>
		private readonly int stripedLevel;

		/// <summary>
		/// Copies sort, top-N and hidden-indicator settings from the plot and builds both index
		/// mappers from the snapshot. Value lookups made later go to cellMapRtp's matrix, which
		/// throws if it is still in its build phase.
		/// </summary>
		internal CrossTableCellMap(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			this.cellMapRtp = cellMapRtp;
			this.plot = plot;
			dataViewMap = new CrossTableDataViewMap(plot);

			cellMatrix = this.cellMapRtp.CellMatrix;

			sortRowsMap = plot.SortRowsMap;
			sortColumnsMap = plot.SortColumnsMap;

			showTopNRows = plot.ShowTopNRows;
			showTopNColumns = plot.ShowTopNColumns;

			topNRowCount = plot.TopNRowCount;
			topNColumnCount = plot.TopNColumnCount;

			indicateHiddenRows = plot.ShowHiddenRows;
			indicateHiddenColumns = plot.IndicateHiddenColumns;

			sortColumnsOrder = plot.SortColumnsOrder;
			sortRowsOrder = plot.SortRowsOrder;

			// Computed once so that label lookups do not walk the row axis expressions again for
			// every corner cell.
			topLeftCornerDisplayNames = GetTopLeftCornerDisplayNames();
			addHeaderRow = this.plot.ColumnDataAxis.PlotExpressionParsed.IsEmpty;
			// Row headers are left unmerged only when rows are sorted by a category in Global
			// mode. Leaf mode, or having no row sort category, keeps merging.
			doNotMergeRowHeaders = plot.SortRowsCategory != null && plot.SortRowsMode == CrossTablePlot.SortMode.Global;

			rowIndexMapper = CrossTableIndexMapper.CreateRowIndexMapper(plot, cellMapRtp);
			columnIndexMapper = CrossTableIndexMapper.CreateColumnIndexMapper(plot, cellMapRtp);
			
			// GetStripedLevelHierarchy returns -1, so IsOddCategory reports false for every cell
			// of this map.
			stripedLevel = GetStripedLevelHierarchy();
		}

		#region Properties

		/// <summary>
		/// The counts and ranges below pass straight through to the snapshot without any caching.
		/// </summary>
		internal int ColCount
		{
			get { return cellMapRtp.ColCount; }
		}

		internal int GrandTotalColumnCount
		{
			get { return cellMapRtp.GrandTotalColumnCount; }
		}

		internal int HeaderColumnCount
		{
			get { return cellMapRtp.HeaderColumnCount; }
		}

		internal int RowCount
		{
			get { return cellMapRtp.RowCount; }
		}

		internal int GrandTotalRowCount
		{
			get { return cellMapRtp.GrandTotalRowCount; }
		}

		internal int HeaderRowCount
		{
			get { return cellMapRtp.HeaderRowCount; }
		}

		internal CellRange ValueCellRange
		{
			get { return cellMapRtp.ValueCellRange; }
		}

		internal CellRange ColumnHeaderRange
		{
			get { return cellMapRtp.ColumnHeaderRange; }
		}

		internal CellRange RowHeaderRange
		{
			get { return cellMapRtp.RowHeaderRange; }
		}

		internal CellRange TopLeftCornerRange
		{
			get { return cellMapRtp.TopLeftCornerRange; }
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Fills toolTips with the plot details of the header rows and of the rows and columns that contain marked value cells.
		/// </summary>
		public void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			// Visits every cell of the grid in row-major order. Header columns are kept in each
			// row; a value column survives only if at least one of its cells is marked.
			int headerColumnCount = HeaderColumnCount;
			// Bits are offsets from the first value column. Example: with 2 header columns, grid
			// column 5 is bit 3.
			IndexSetBuilder indicesBuilder = new IndexSetBuilder(ColCount - headerColumnCount); // The max number of cols marked

			// Unmarked value cells still get an entry, this shared blank detail. That way each row
			// list holds exactly one item per grid column, and the later RemoveAt by column index
			// hits the right slot.
			TextPlotDetail defaultToolTip = new TextPlotDetail(string.Empty, 100);

			bool foundMarkedValues = false;
			int previousRowIndex = 0;
			int lastRow = 0;

			var currentRow = new List<IPlotDetail>();
			bool addRow = false;

			// Rows before this index are header rows and are always kept, whether marked or not.
			int stopRow = HeaderRowCount;

			foreach (CrossTableCellStruct crossTableCellStruct in GetCells(new CellRange(0, 0, RowCount - 1, ColCount - 1)))
			{
				lastRow = crossTableCellStruct.Row;
				// A change of row flushes the finished row. It is kept if it had a marked cell or
				// is a header row.
				if (crossTableCellStruct.Row != previousRowIndex)
				{
					if (addRow || previousRowIndex < stopRow)
					{
						toolTips.Add(currentRow);
					}
					addRow = false;
					currentRow = new List<IPlotDetail>();
					previousRowIndex = crossTableCellStruct.Row;
					// Gives the running progress a chance to cancel once per row, so a large table
					// stops within one row.
					ProgressService.CurrentProgress.CheckCancel();
				}

				CrossTableCell value = crossTableCellStruct.CrossTableCell;
				if (value.IsValueCell)
				{
					if (value.IsMarked)
					{
						indicesBuilder.AddIndex(crossTableCellStruct.Column - headerColumnCount);
						addRow = true;
						foundMarkedValues = true;
						currentRow.Add(new TextPlotDetail(value.Value, 100));
					}
					else
					{
						currentRow.Add(defaultToolTip);
					}
				}
				else
				{
					currentRow.Add(new TextPlotDetail(value.Value, 100));
				}
			}
			// Handle header rows without any value cells.
			if (addRow || lastRow < stopRow)
			{
				// The loop only flushes when the row changes, so the final row is added here under
				// the same keep rule.
				toolTips.Add(currentRow);
			}
			// With no marked cell anywhere the result is emptied, header rows included.
			if (!foundMarkedValues)
			{
				toolTips.Clear();
				return;
			}
			
			var allColsMask = indicesBuilder.Build();
			// After Not the set lists the value-column offsets that had no marked cell.
			allColsMask.Not();
			var unmarkedCols = new List<int>(allColsMask);
			// Removing from the highest index down keeps the lower indices valid. Example: with 1
			// header column, unmarked offsets 0 and 2 remove slot 3 first and then slot 1.
			unmarkedCols.Reverse();
			foreach (var row in toolTips)
			{
				foreach (int colIndex in unmarkedCols)
				{
					row.RemoveAt(colIndex + headerColumnCount);
				}
				ProgressService.CurrentProgress.CheckCancel();
			}
		}

		public int GetCellMatrixColIndex(int col)
		{
			return columnIndexMapper.Map(col);
		}

		public ChunkedArray<CrossTableHeaderCellItem>[] GetCellMatrixRowHeaders()
		{
			return cellMatrix.GetRowHeaders();
		}

		public int GetCellMatrixRowIndex(int row)
		{
			return rowIndexMapper.Map(row);
		}

		#endregion Public Methods

		#region Internal Methods
		/// <summary>
		/// Lists one key per matrix column, in order. First comes a synthetic top-left key for each
		/// header column, then the column category map's keys, then one key per grand total column.
		/// A key's position in this sequence therefore equals its matrix column index, which
		/// GetMatrixIndexOfSortedCategory relies on.
		/// </summary>
		internal static IEnumerable<CategoryKey> GetColumnCategories(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			for (int col = 0; col < cellMapRtp.HeaderColumnCount; col++)
			{
				// Invariant formatting keeps the key text the same under any UI culture, so it
				// compares equal to the keys built in GetColumnCategoryKey.
				string strKey = "<TOPLEFTHEADER>" + col.ToString(Localization.InvariantCulture);
				yield return new CategoryKey(strKey);
			}

			foreach (var categoryKey in AddCategoryKeys(plot, cellMapRtp.ColCategoryMap, cellMapRtp.GrandTotalColumnCount))
			{
				yield return categoryKey;
			}
		}

		/// <summary>
		/// Builds the map that orders columns by the values in one row. It returns null when no
		/// column sort category is set, there are no row headers or measures, the category is not
		/// found, or that row has no value cells.
		/// </summary>
		internal static CrossTableSortMap BuildSortColumnsMap(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			IList<DataValueItem> indexList = null;
			int rowIndex = 0;
			int colStartIndex = 0;

			if (plot.SortColumnsCategory != null && cellMapRtp.ColCategoryMap != null && cellMapRtp.HeaderColumnCount > 0 && plot.MeasureAxis.PlotExpression.AxisExpressions.Count > 0)
			{
				int indexOfSortedCategory = -1;
				var sortColumnCategory = plot.SortColumnsCategory;
				int i = 0;
				// Row categories list the category rows followed by the grand total rows. The
				// position found plus HeaderRowCount is therefore the matrix row.
				foreach (var rowCategory in GetRowCategories(plot, cellMapRtp))
				{
					if (sortColumnCategory.Equals(rowCategory))
					{
						indexOfSortedCategory = i;
						break;
					}
					i++;
				}

				if (indexOfSortedCategory >= 0)
				{
					rowIndex = indexOfSortedCategory + cellMapRtp.HeaderRowCount;
					string columnType = string.Empty;
					if (!plot.SortColumnsCategory.IsEmpty && plot.SortColumnsCategory.LastPart is string)
						columnType = (string)plot.SortColumnsCategory.LastPart;

					// colStartIndex is the header column that carries the sort arrow. It is 0 for
					// a grand total row below the value cells, the key's last part index for a
					// subtotal key, and otherwise the last header column. Example: a subtotal key
					// of length 2 gives column 1.
					if (rowIndex > cellMapRtp.CellMatrix.ValueCellRange.LastRowIndex)
						colStartIndex = 0;
					else if (columnType.StartsWith("<SUBTOTAL>", StringComparison.Ordinal))
						colStartIndex = plot.SortColumnsCategory.Length -1;
					else
						colStartIndex = cellMapRtp.HeaderColumnCount - 1;

					// The row's values are read in matrix column order and passed to
					// CrossTableSortMap.Sort with the column category map, always in Leaf mode.
					IList<DataValueItem> dataValues = CrossTableCellMapBuilder.GetDataValuesForRow(plot, cellMapRtp.CellMatrix, rowIndex);
					if (dataValues.Count != 0)
					{
						indexList = CrossTableSortMap.Sort(dataValues, cellMapRtp.ColCategoryMap, plot.SortColumnsOrder, CrossTablePlot.SortMode.Leaf);
					}
				}
			}

			// Store a collection of index numbers in the RTP. The ValueCell-parts of the index numbers are RowIndex offset aware (FirstRowIndex is added).
			return indexList != null ? new CrossTableSortMap(indexList, rowIndex, colStartIndex) : null;
		}

		/// <summary>
		/// Always returns -1, so no header column is chosen for shading. IsOddCategory and
		/// PopulateOddCategories both treat a negative level as no shading.
		/// </summary>
		internal static int GetStripedLevelHierarchy()
		{
			return -1;
		}

		/// <summary>
		/// Returns the key's position in GetColumnCategories, or -1 when it is absent. Because that
		/// sequence starts with one key per header column, the position is also the matrix column
		/// index. Example: with two header columns, the first column category is found at 2.
		/// </summary>
		private static int GetMatrixIndexOfSortedCategory(CategoryKey sortRowsCategory, CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			int indexOfSortedCategory = -1;
			using (Timing.BeginBlock("CrossTableCellMap.GetColumnCategories"))
			{
				int i = 0;
				foreach (var colCategory in GetColumnCategories(plot, cellMapRtp))
				{
					if (sortRowsCategory.Equals(colCategory))
					{
						indexOfSortedCategory = i;
						break;
					}
					i++;
				}
			}
			return indexOfSortedCategory;
		}

		/// <summary>
		/// Picks the row where the arrow for a row sort sits. It is 0 for grand total columns and
		/// otherwise the last header row just above the value cells. Example: value rows starting
		/// at 3 give row 2.
		/// </summary>
		private static int GetRowIndexForLeaf(int columnIndex, CellRange valueCellRange)
		{
			if (columnIndex > valueCellRange.LastColumnIndex)
				return 0;
			return valueCellRange.FirstRowIndex - 1;
		}

		/// <summary>
		/// Builds the map that orders rows by the values in one matrix column, using the caller's
		/// sortMode. It returns null when a precondition fails, the category is not found, or the
		/// column holds no value cells.
		/// </summary>
		internal static CrossTableSortMap BuildSortRowsMap(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp, CrossTableIndexMapper rowIndexMapper, CrossTablePlot.SortMode sortMode)
		{
			CrossTableSortMap sortMap = null;
			if (plot.SortRowsCategory != null && cellMapRtp.RowCategoryMap != null && cellMapRtp.HeaderRowCount > 0 && plot.MeasureAxis.PlotExpression.AxisExpressions.Count > 0)
			{
				int columnIndex = GetMatrixIndexOfSortedCategory(plot.SortRowsCategory, plot, cellMapRtp);

				if (columnIndex >= 0)
				{
					// Values are collected per visible row through rowIndexMapper, so rows that
					// map to -1 are skipped.
					IList<DataValueItem> dataValues = CrossTableCellMapBuilder.GetDataValuesForColumn(rowIndexMapper, columnIndex, plot, cellMapRtp.CellMatrix);
					IList<DataValueItem> indexList = null;
					if (dataValues.Count != 0)
					{
						indexList = CrossTableSortMap.Sort(dataValues, cellMapRtp.RowCategoryMap, plot.SortRowsOrder, sortMode);
					}

					if (indexList != null)
					{
						int rowIndex = GetRowIndexForLeaf(columnIndex, cellMapRtp.CellMatrix.ValueCellRange);
						// The row index comes from GetRowIndexForLeaf; the column index is the
						// matrix column found above.
						sortMap = new CrossTableSortMap(new ReadOnlyCollection<DataValueItem>(indexList), rowIndex, columnIndex);
					}
				}
			}
			return sortMap;
		}

		// Debug help.
		[ExcludeFromCodeCoverage]
		private static void VerifyList(IList<DataValueItem> indexList)
		{
			// Collects each item's Index and passes the list to CrossTableSortMap.VerifyRange.
			var junk = new List<int>();
			foreach (DataValueItem next in indexList)
			{
				junk.Add(next.Index);
			}
			CrossTableSortMap.VerifyRange(junk);
		}
		#endregion Internal Methods

		#region Private Methods

		/// <summary>
		/// Converts a selection given by two corner positions into the set of data view rows behind
		/// the interactive value cells it covers.
		/// </summary>
		internal IndexSet CellRangeToIndexSet(CellPosition currentCellPos, CellPosition anchorCellPos)
		{
			return CellRangeToIndexSet(CrossTablePlot.ConvertPositionToRectangle(currentCellPos, anchorCellPos));
		}

		internal IndexSet CellRangeToIndexSet(Rectangle range)
		{
			var cellRange = CellRange.FromRectangle(range);
			return CellRangeToIndexSet(cellRange);
		}

		internal IndexSet CellRangeToIndexSet(CellRange range)
		{
			// The capacity is the snapshot's data row count, because each bit is a data view row
			// index rather than a cell position.
			var maskBuilder = new IndexSetBuilder(cellMapRtp.DataRowCount);

			ForEachValueCellInfo(range, (row, col, dataViewRowIndex) => maskBuilder.AddIndex(dataViewRowIndex));
			return maskBuilder.Build();
		}

		/// <summary>
		/// Calls cellAction for each interactive value cell that lies inside both range and the
		/// value area, passing visible row, visible column and data view row. Hidden slots and
		/// empty cells are skipped, because GetValueCellInfo leaves isInteractive false for them.
		/// </summary>
		internal void ForEachValueCellInfo(CellRange range, ValueCellInfoAction cellAction)
		{
			// Build a valueCellrange based upon the intersectaction between the parameter range and the ValueCellRange.
			range.Intersect(ValueCellRange).ForEach((row, col) =>
				{
					int dataViewRowIndex;
					bool isInteractive;
					GetValueCellInfo(row, col, out dataViewRowIndex, out isInteractive);

					if (isInteractive)
					{
						cellAction(row, col, dataViewRowIndex);
					}
				});
		}

		/// <summary>
		/// Lazy counterpart of ForEachValueCellInfo. It yields (visible row, visible column, data
		/// view row) for the same cells, row by row, so a caller can stop early.
		/// </summary>
		internal IEnumerable<Tuple<int, int, int>> GetValuCellsInfos(CellRange range)
		{
			var valueCells = range.Intersect(ValueCellRange);
			if (valueCells.IsEmpty)
			{
				yield break;
			}

			for (int row = valueCells.FirstRowIndex; row <= valueCells.LastRowIndex; row++)
			{
				for (int col = valueCells.FirstColumnIndex; col <= valueCells.LastColumnIndex; col++)
				{
					int dataViewRowIndex;
					bool isInteractive;
					GetValueCellInfo(row, col, out dataViewRowIndex, out isInteractive);
					if (isInteractive)
					{
						yield return Tuple.Create(row, col, dataViewRowIndex);
					}
				}
			}
		}

		[ExcludeFromCodeCoverage]
		internal IEnumerable<CrossTableCellStruct> GetCellChunk(CellRange visibleCellRange)
		{
			// A chunk of more than CellChunkSize cells is accepted only as a single row; GetCells
			// sizes its chunks to meet this.
			if (visibleCellRange.ColumnCount * visibleCellRange.RowCount > CellChunkSize && visibleCellRange.RowCount > 1)
			{
				throw new ArgumentException("The cell range is to big!");
			}
			// Slots start null. The value and total passes below fill them by position, and the
			// final loop turns any slot still null into a header, hidden or empty cell.
			var cells = new CellChunk(visibleCellRange);

			CellRange visibleValueCellRange = cellMapRtp.ValueCellRange;

			// Grand total rows sit directly below the value area and share its columns; grand
			// total columns sit directly to its right and share its rows. The grand-grand block is
			// their corner. A count of zero marks the range as empty.
			var rowGrandtotalCellRange = new CellRange(visibleValueCellRange.LastRowIndex + 1, visibleValueCellRange.FirstColumnIndex,
				visibleValueCellRange.LastRowIndex + 1 + cellMapRtp.GrandTotalRowCount, visibleValueCellRange.LastColumnIndex, cellMapRtp.GrandTotalRowCount == 0, visibleValueCellRange.IsEmptyColumns);
			var colGrandtotalCellRange = new CellRange(visibleValueCellRange.FirstRowIndex, visibleValueCellRange.LastColumnIndex + 1,
				visibleValueCellRange.LastRowIndex, visibleValueCellRange.LastColumnIndex + 1 + cellMapRtp.GrandTotalColumnCount, visibleValueCellRange.IsEmptyRows, cellMapRtp.GrandTotalColumnCount == 0);
			var grandGrandTotalCellRange = new CellRange(rowGrandtotalCellRange.FirstRowIndex, colGrandtotalCellRange.FirstColumnIndex,
				rowGrandtotalCellRange.LastRowIndex, colGrandtotalCellRange.LastColumnIndex, rowGrandtotalCellRange.IsEmptyRows, colGrandtotalCellRange.IsEmptyColumns);

			// Header data values are fetched only when some header on that axis has a non-default
			// value renderer; otherwise DataValue on header cells is left untouched.
			bool imagesOnRowHeaders = plot.RowAxis.Labels.AllNonDefaultValueRenderers().Count > 0;
			bool imagesOnColumnHeaders = plot.ColumnAxis.Labels.AllNonDefaultValueRenderers().Count > 0;
			IDictionary<int, DataValue> rowHeaderDataValues = null;
			IDictionary<int, DataValue> colHeaderDataValues = null;

			CellRange rowHeaderRange = cellMapRtp.RowHeaderRange;
			CellRange colHeaderRange = cellMapRtp.ColumnHeaderRange;

			// The node set covers only the visible part of the row header area, so values are read
			// just for the nodes shown in this chunk.
			CellRange rangeToIndexSet = visibleCellRange.Intersect(rowHeaderRange);
			if (!rangeToIndexSet.IsEmpty & imagesOnRowHeaders)
			{
				var rowMapper = cellMapRtp.RowCategoryMap;
				if (rowMapper != null)
				{
					IndexSet nodes = GetIndexSetForRange(rangeToIndexSet, rowMapper.CategoryNodes.Capacity);
					rowHeaderDataValues = rowMapper.GetDataValues(nodes);
				}
			}

			rangeToIndexSet = visibleCellRange.Intersect(colHeaderRange);
			if (!rangeToIndexSet.IsEmpty & imagesOnColumnHeaders)
			{
				var colMapper = cellMapRtp.ColCategoryMap;
				if (colMapper != null)
				{
					IndexSet nodes = GetIndexSetForRange(rangeToIndexSet, colMapper.CategoryNodes.Capacity);
					colHeaderDataValues = colMapper.GetDataValues(nodes);
				}
			}

			// Main value cells are filled first, from the plot's own view.
			CellRange intersection = visibleCellRange.Intersect(visibleValueCellRange);
			if (!intersection.IsEmpty)
			{
				GetValueCells(intersection, cells);
			}

			// Each entry pairs a data view index with the visible part of a total area.
			// GetRowsForRange later fills only the cells stored under that same index.
			var totalsRanges = new List<TotalParameters>();

			// The grand total parts must be initiated before the total parts since we calculate the grand grand totals from the Tvalues in the grand total cells.
			totalsRanges.Add(new TotalParameters(1, visibleCellRange.Intersect(rowGrandtotalCellRange)));
			totalsRanges.Add(new TotalParameters(2, visibleCellRange.Intersect(colGrandtotalCellRange)));
			totalsRanges.Add(new TotalParameters(3, visibleCellRange.Intersect(grandGrandTotalCellRange)));

			IDictionary<int, string> rowHeaderLabels = null;
			intersection = visibleCellRange.Intersect(rowHeaderRange);
			if (!intersection.IsEmpty)
			{
				rowHeaderLabels = GetHierarchyHeaderLabels(cellMapRtp.RowCategoryMap, intersection);
			}

			IDictionary<int, string> colHeaderLabels = null;
			intersection = visibleCellRange.Intersect(colHeaderRange);
			if (!intersection.IsEmpty)
			{
				colHeaderLabels = GetHierarchyHeaderLabels(cellMapRtp.ColCategoryMap, intersection);
			}

			// Each visible subtotal level has its own view. Its cells lie among the ordinary value
			// rows, so the whole visible value area is scanned, and only the cells stored under
			// that view's index are filled.
			IndexSet subtotalsIndices = plot.ColumnSubtotals.GetVisibleSubtotalsIndexSet(plot.RowAxis.PlotExpression, plot.Data.DataTableReference, plot.ColumnSubtotals.Count);
			if (subtotalsIndices.Count > 0)
			{
				foreach (int index in subtotalsIndices)
				{
					totalsRanges.Add(new TotalParameters(dataViewMap.SubtotalsDataViewIndex(index, CrossTableTotals.CalculationMode.UnderlyingRowValues),
						visibleCellRange.Intersect(visibleValueCellRange)));
				}

				// Grand subtotal cells sit in the grand total columns, so they get their own pass
				// only when such columns exist.
				if (!colGrandtotalCellRange.IsEmpty)
				{
					foreach (int index in subtotalsIndices)
					{
						totalsRanges.Add(new TotalParameters(dataViewMap.GrandSubtotalsDataViewIndex(index, CrossTableTotals.CalculationMode.UnderlyingRowValues),
							visibleCellRange.Intersect(colGrandtotalCellRange)));
					}
				}
			}

			// Each range is read twice, once per calculation mode.
			// GetUseSumOfCellValuesDataViewIndex gives the view index for the second mode, and
			// cells stored under the other index are ignored in each pass.
			foreach (TotalParameters total in totalsRanges)
			{
				CellRange cellRange = total.CellRange;
				if (!cellRange.IsEmpty)
				{
					// Add original values
					GetTotalCells(CrossTableTotals.CalculationMode.UnderlyingRowValues, total.DataViewIndex, cellRange, cells);

					// Add sum of cell values
					GetTotalCells(CrossTableTotals.CalculationMode.SumOfCellValues, dataViewMap.GetUseSumOfCellValuesDataViewIndex(total.DataViewIndex), cellRange, cells);
				}
			}

			// Category formatters are applied only after all values exist, because they overwrite
			// the formatter on cells already in the chunk.
			SetAxisFormatters(cells);

			// The enumeration is row-major, like CellChunk's storage, so the visible position
			// advances one column per slot and wraps at the range's last column. This stays
			// aligned only if every slot is enumerated, whether it is null or not.
			int currentVisibleRow = visibleCellRange.FirstRowIndex;
			int currentVisibleCol = visibleCellRange.FirstColumnIndex;

			foreach (CrossTableCell valueCell in cells)
			{
				if (rowIndexMapper.Map(currentVisibleRow) == -1 || columnIndexMapper.Map(currentVisibleCol) == -1)
				{
					CrossTableCell.Type hiddenValuesCellType = GetHiddenValuesCellType(currentVisibleRow, currentVisibleCol, out int mergeHeaderRow, out int mergeHeaderCol);

					CrossTableCell hiddenCell = null;
					switch (hiddenValuesCellType)
					{
						case CrossTableCell.Type.None:
							hiddenCell = GetHeaderCell(currentVisibleRow, currentVisibleCol, rowHeaderLabels, colHeaderLabels);
							break;
						case CrossTableCell.Type.HiddenRowValue:
							hiddenCell = CrossTableCell.CreateHiddenRowValueCell(HiddenValueCellText, IsOddCategory(currentVisibleRow, currentVisibleCol));
							break;
						case CrossTableCell.Type.HiddenColumnValue:
							hiddenCell = CrossTableCell.CreateHiddenColumnValueCell(HiddenValueCellText);
							break;
						case CrossTableCell.Type.HiddenHeader:
							hiddenCell = CrossTableCell.CreateHiddenHeaderCell(HiddenHeaderCellText, IsOddCategory(currentVisibleRow, currentVisibleCol));
							break;
					}
					yield return new CrossTableCellStruct(currentVisibleRow, currentVisibleCol, hiddenCell);
				} 
				else if (IsHeader(currentVisibleRow, currentVisibleCol))
				{
					CrossTableCell headerCell = GetHeaderCell(currentVisibleRow, currentVisibleCol, rowHeaderLabels, colHeaderLabels);

					// Header data values are looked up by hierarchy node. A node missing from the
					// dictionary leaves DataValue null.
					if (imagesOnRowHeaders | imagesOnColumnHeaders)
					{
						DataValue dataValue = null;
						if (rowHeaderRange.Contains(currentVisibleRow, currentVisibleCol) && rowHeaderDataValues != null)
						{
							rowHeaderDataValues.TryGetValue(headerCell.HierarchyNodeIndex, out dataValue);
						}
						else if (colHeaderRange.Contains(currentVisibleRow, currentVisibleCol) && colHeaderDataValues != null)
						{
							colHeaderDataValues.TryGetValue(headerCell.HierarchyNodeIndex, out dataValue);
						}
						headerCell.DataValue = dataValue;
					}

					yield return new CrossTableCellStruct(currentVisibleRow, currentVisibleCol, headerCell);
				} 
				else if (valueCell != null)
				{
					yield return new CrossTableCellStruct(currentVisibleRow, currentVisibleCol, valueCell);
				}
				else
				{
					// For an empty slot inside the value area, an empty value cell is created, or
					// an empty total cell on a subtotal row. Outside the value area, in the grand
					// total areas, the slot always becomes an empty total cell.
					bool oddCategory = IsOddCategory(currentVisibleRow, currentVisibleCol);
					bool isSubtotalValue = IsSubtotalValue(currentVisibleRow, currentVisibleCol);
					CrossTableCell emptyCell;
					if (visibleValueCellRange.Contains(currentVisibleRow, currentVisibleCol))
						emptyCell = isSubtotalValue ? CrossTableCell.CreateEmptyTotalsValueCell(isSubtotalValue, oddCategory) : CrossTableCell.CreateEmptyValueCell(oddCategory);
					else
						emptyCell = CrossTableCell.CreateEmptyTotalsValueCell(isSubtotalValue, oddCategory);

					yield return new CrossTableCellStruct(currentVisibleRow, currentVisibleCol, emptyCell);
				}
				if (++currentVisibleCol > visibleCellRange.LastColumnIndex)
				{
					currentVisibleRow++;
					currentVisibleCol = visibleCellRange.FirstColumnIndex;
				}
			}
		}

		/// <summary>
		/// Decides the shading of one cell from the shading level. A cell left of the shading
		/// column counts only if it merges with that column's header, and total rows are never
		/// shaded. At the leaf level rows alternate by position: with 2 header rows, row 2 is
		/// shaded and row 3 is not. Above the leaf level the precomputed OddCategory flags are
		/// used.
		/// </summary>
		private bool IsOddCategory(int visibleRowIndex, int visibleColumnIndex)
		{
			if (stripedLevel < 0)
				return false;

			if (visibleColumnIndex < stripedLevel && !BelongsToSameRange(visibleRowIndex, visibleColumnIndex, visibleRowIndex, stripedLevel))
				return false;

			if (visibleRowIndex > cellMatrix.ValueCellRange.LastRowIndex) // Total row
				return false;
			if (stripedLevel == HeaderColumnCount - 1)
				return ((visibleRowIndex - HeaderRowCount) % 2) == 0;
			int i = rowIndexMapper.Map(visibleRowIndex);
			// A row hidden by top-N takes the shading of the row above it. If that row is hidden
			// too, or lies above the value area, the cell is not shaded.
			if (i == -1) // Hidden row, use the previous row.
			{
				int previousRow = visibleRowIndex - 1;
				if (previousRow >= cellMatrix.ValueCellRange.FirstRowIndex)
				{
					i = rowIndexMapper.Map(previousRow);
					if (i == -1)
						return false;  
				}
				else
				{
					return false;  
				}
			}

			// OddCategory is indexed by matrix row; when it is missing, the cell is not shaded.
			return cellMapRtp.OddCategory != null && cellMapRtp.OddCategory[i];
		}

		/// <summary>
		/// Enumerates the whole grid. A grid with no rows or no columns yields nothing.
		/// </summary>
		internal IEnumerable<CrossTableCellStruct> GetCells()
		{
			if (RowCount != 0)
			{
				if (ColCount == 0)
				{
					yield break;
				}

				foreach (var cell in GetCells(new CellRange(0, 0, RowCount - 1, ColCount - 1)))
					yield return cell;
			}
		}

		/// <summary>
		/// Splits range into blocks of whole rows holding at most CellChunkSize cells and
		/// enumerates them in order. Example: 500 rows by 100 columns is 50 000 cells, so blocks of
		/// 100 rows (0-99 up to 400-499). With 250 rows the blocks are 0-99, 100-199 and a clamped
		/// 200-249.
		/// </summary>
		[ExcludeFromCodeCoverage]
		internal IEnumerable<CrossTableCellStruct> GetCells(CellRange range)
		{
			if (!range.IsEmpty)
			{
				int cellCount = range.RowCount * range.ColumnCount;
				int rowsInChunk = range.RowCount;
				if (cellCount > CellChunkSize)
				{
					// More than CellChunkSize columns would give 0 rows per chunk. Forcing 1 gives
					// single-row chunks, the only oversized shape GetCellChunk accepts.
					rowsInChunk = CellChunkSize / range.ColumnCount;
					rowsInChunk = rowsInChunk == 0 ? 1 : rowsInChunk;
				}

				int firstRow = 0;
				bool exit = false;
				int lastRow = rowsInChunk - 1;
				while (!exit)
				{
					// firstRow and lastRow are offsets from range.FirstRowIndex.
					var cr = new CellRange(
						firstRow + range.FirstRowIndex,
						range.FirstColumnIndex,
						lastRow + range.FirstRowIndex,
						range.LastColumnIndex);

					foreach (var cell in GetCellChunk(cr))
						yield return cell;

					// The exit is decided after yielding, so the chunk that reaches the last row
					// is still returned.
					if (lastRow == range.RowCount - 1)
						exit = true;

					firstRow = lastRow + 1;
					lastRow += rowsInChunk;
					if (lastRow >= range.RowCount)
						lastRow = range.RowCount - 1;
				}
			}
		}
		/// <summary>
		/// Returns the merged extent of a header cell as a rectangle, with X the column and Y the
		/// row. Non-header cells give an empty rectangle.
		/// </summary>
		internal Rectangle GetCoveredRange(int row, int col)
		{
			if (!IsHeader(row, col))
			{
				return Rectangle.Empty;
			}
			return GetHeaderCoveredRange(row, col);
		}

		/// <summary>
		/// Returns the row category map's formatted keys followed by the grand total row keys. The
		/// list is empty when the plot view is empty or there is no row map.
		/// </summary>
		internal ReadOnlyCollection<CrossTableFormattedCategoryKey> GetFormattedColumnCategories()
		{
			if (plot.PlotDataModel.HasEmptyView || cellMapRtp.RowCategoryMap == null)
				return new ReadOnlyCollection<CrossTableFormattedCategoryKey>(new List<CrossTableFormattedCategoryKey>());

			return GetFormattedCategoryKeys(cellMapRtp.RowCategoryMap, cellMapRtp.GrandTotalRowCount);
		}

		/// <summary>
		/// Gets the category key for the given visible column index.
		/// </summary>
		/// <param name="columnIndex">The visible column index.</param>
		/// <returns>A new category key.</returns>
		internal CategoryKey GetColumnCategoryKey(int columnIndex)
		{
			// The visible column is first mapped to a matrix column and then classified. Before
			// the value area it gets a synthetic top-left key, after it a grand total key chosen
			// by offset, and inside it the key of the category node at that position.
			using (Timing.BeginBlock("CrossTableCellMap.GetColumnCategoryKey"))
			{
				// Determine if ViewIndex or Value cell.
				columnIndex = GetCellMatrixColIndex(columnIndex);
				if (columnIndex < ValueCellRange.FirstColumnIndex)
				{
					string strKey = "<TOPLEFTHEADER>" + columnIndex.ToString(Localization.InvariantCulture);
					return new CategoryKey(strKey);
				}
				else if (columnIndex > ValueCellRange.LastColumnIndex)
				{
					// The offset past the last value column picks the grand total. Example: last
					// value column 8 and column 10 give grand total index 1.
					return GetGrandTotalCategoryKey(plot, columnIndex - ValueCellRange.LastColumnIndex - 1, GrandTotalColumnCount);
				}
				else
				{
					// Work against the categorical mapper, need to translate column indeces to category indeces.
					if (cellMapRtp.ColCategoryMap != null)
					{
						// NthSmallestIndex takes a 1-based rank, hence the + 1: the first value
						// column asks for the smallest node index.
						int index = cellMapRtp.ColCategoryMap.CategoryNodes.NthSmallestIndex(columnIndex - ValueCellRange.FirstColumnIndex + 1);
						// A mask with a single bit asks the map for the key of that one node.
						IndexSet mask = new IndexSet(cellMapRtp.ColCategoryMap.CategoryNodes.Capacity, false);
						mask.AddIndex(index); // selection will not contain column
						return cellMapRtp.ColCategoryMap.GetCategoryKeys(mask).First();
					}
					else
					{
						return null;
					}
				}
			}
		}

		/// <summary>
		/// Gets the category key for the given visible row index.
		/// </summary>
		/// <param name="rowIndex">The visible row index.</param>
		/// <returns>A new category key.</returns>
		internal CategoryKey GetRowCategoryKey(int rowIndex)
		{
			using (Timing.BeginBlock("CrossTableCellMap.GetRowCategoryKey"))
			{
				// Determine if ViewIndex or Value cell.
				rowIndex = GetCellMatrixRowIndex(rowIndex);
				if (rowIndex < ValueCellRange.FirstRowIndex)
				{
					string strKey = "<TOPLEFTHEADER>" + rowIndex.ToString(Localization.InvariantCulture);
					return new CategoryKey(strKey);
				}
				else if (rowIndex > ValueCellRange.LastRowIndex)
				{
					return GetGrandTotalCategoryKey(plot, rowIndex - ValueCellRange.LastRowIndex - 1, GrandTotalRowCount);
				}
				else
				{
					// Work against the categorical mapper, need to translate row indices to category indices.
					if (cellMapRtp.RowCategoryMap != null)
					{
						// Uses the same 1-based rank as for columns, counted from the first value
						// row.
						int index = cellMapRtp.RowCategoryMap.CategoryNodes.NthSmallestIndex(rowIndex - ValueCellRange.FirstRowIndex + 1);
						IndexSet mask = new IndexSet(cellMapRtp.RowCategoryMap.CategoryNodes.Capacity, false);
						mask.AddIndex(index); // selection will not contain row
						return cellMapRtp.RowCategoryMap.GetCategoryKeys(mask).First();
					}
					else
					{
						return null;
					}
				}
			}
		}

		internal IEnumerable<CategoryKey> GetColumnCategories()
		{
			return GetColumnCategories(plot, cellMapRtp);
		}

		internal IEnumerable<CategoryKey> GetRowCategories()
		{
			return GetRowCategories(plot, cellMapRtp);
		}

		internal ReadOnlyCollection<CrossTableFormattedCategoryKey> GetFormattedRowCategories()
		{
			if (plot.PlotDataModel.HasEmptyView || cellMapRtp.ColCategoryMap == null)
				return new ReadOnlyCollection<CrossTableFormattedCategoryKey>(new List<CrossTableFormattedCategoryKey>());

			return GetFormattedCategoryKeys(cellMapRtp.ColCategoryMap, cellMapRtp.GrandTotalColumnCount);
		}

		/// <summary>
		/// Returns 0 when there is no top-N column map or no hidden counts. It returns -1 when the
		/// column hides cells while the top-N count is 0, and otherwise the hidden count recorded
		/// at colIndex.
		/// </summary>
		internal int GetHiddenColumnCount(int colIndex)
		{
			if (cellMapRtp.TopNColumnsMap == null || cellMapRtp.TopNColumnsMap.HiddenCellCount == null)
			{
				return 0;
			}

			if (cellMapRtp.TopNColumnsMap.HiddenCellCount[colIndex] > 0 && topNColumnCount == 0)
			{
				return -1;
			}

			return cellMapRtp.TopNColumnsMap.HiddenCellCount[colIndex];
		}

		/// <summary>
		/// Row counterpart of GetHiddenColumnCount, with the same 0 and -1 rules.
		/// </summary>
		internal int GetHiddenRowCount(int rowIndex)
		{
			if (cellMapRtp.TopNRowsMap == null || cellMapRtp.TopNRowsMap.HiddenCellCount == null)
			{
				return 0;
			}

			if (cellMapRtp.TopNRowsMap.HiddenCellCount[rowIndex] > 0 && topNRowCount == 0)
			{
				return -1;
			}
			return cellMapRtp.TopNRowsMap.HiddenCellCount[rowIndex];
		}

		/// <summary>
		/// Marks the hierarchy node of each header cell in range, in a set of the given capacity.
		/// Cells whose node id is negative are skipped.
		/// </summary>
		internal IndexSet GetIndexSetForRange(CellRange range, int count)
		{
			var result = new IndexSet(count, false);

			range.ForEach((row, col) =>
				{
					CrossTableCell.Type headerCellType;
					int nodeId = GetHeaderCellInfo(row, col, out headerCellType);

					if (nodeId >= 0)
					{
						result[nodeId] = true;
					}
				});
			return result;
		}

		/// <summary>
		/// Outputs -1 and false for a hidden slot or an empty matrix cell. Otherwise it outputs the
		/// data view row and interactivity stored in the matrix.
		/// </summary>
		internal void GetValueCellInfo(int visibleRow, int visibleCol, out int dataViewRowIndex, out bool isInteractive)
		{
			dataViewRowIndex = -1;
			isInteractive = false;

			int matrixRowIndex = rowIndexMapper.Map(visibleRow);
			int matrixColumnIndex = columnIndexMapper.Map(visibleCol);

			if (matrixRowIndex == -1 || matrixColumnIndex == -1)
			{
				return;
			}
			int dataViewColumnIndex;
			short dataViewIndex;
			dataViewRowIndex = cellMatrix.GetValueCell(matrixRowIndex, matrixColumnIndex, out dataViewColumnIndex, out dataViewIndex, out isInteractive);
		}

		/// <summary>
		/// Reads measure values for the visible main value cells in range and stores one value cell
		/// per slot. The positions are sorted by data view row, and a cursor limited to those rows
		/// is walked in step with them. Each cursor row consumes every position that points at it,
		/// since several cells, one per measure, can share a data view row.
		/// </summary>
		private void GetValueCells(CellRange range, CellChunk cells)
		{
			using (Timing.BeginBlock("CrossTableCellMap.PopulateValueCells"))
			{
				var dataView = plot.PlotDataModel.View;
				if (dataView == null)
				{
					return;
				}

				int colCount = plot.MeasureAxis.PlotExpression.AxisExpressions.Count;

				// Track the measure indexes...
				List<CrossTableCellMapBuilder.CrossCellPos> cellPositions;
				// View index 0 is the one PopulateValueCellIndeces stores main value cells under,
				// so cells stored for totals are left out here.
				IndexSet rows = GetRowsForRange(dataView, 0, range, out cellPositions);

				bool useEmptyMeasures = false;
				// With no measures and no column-names level, a single placeholder measure is
				// used. Each category pair still gets a cell, holding a null value.
				if (colCount == 0 && !plot.RowDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel() && !plot.ColumnDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel())
				{
					colCount = 1;
					useEmptyMeasures = true;
				}

				var rowBuilder = new DataRowCursorBuilder(dataView);
				rowBuilder.Where(rows);
				var rowIndexCursor = rowBuilder.CreateRowIndex();
				var measureColumn = new IDataColumn[colCount];
				var measureCursors = new IDataRowCompatibleCursor[colCount];
				var formatters = new IDataFormatter[colCount];
				var measureTypes = new DataType[colCount];

				CrossTableColorCursor colorCursor = null;
				IList<IDataColumn> measureColumnsFromView = plot.GetMeasureColumns();
				for (int i = 0; i < colCount; i++)
				{
					if (!useEmptyMeasures)
					{
						var dataColumn = measureColumnsFromView[i];
						measureColumn[i] = dataColumn;
						measureCursors[i] = rowBuilder.Create(dataColumn);
						measureTypes[i] = dataColumn.Properties.DataType;
                        formatters[i] = GetMeasureFormatter(dataColumn, CreateMeasureKey(i));
					}
				}

				// Marking and interactivity come from the same row builder, so they refer to the
				// same data view row as the measure values.
				ExpressionCursor<bool> markingCursor = rowBuilder.Create<bool>(dataView.GetColumn("__Marking__"));
				ExpressionCursor<bool> interactivityCursor = VisualizationData.CreateInteractiveCursor(rowBuilder, dataView, false);

				// If the builder is not valid, the chunk's value slots stay null and are later
				// drawn as empty cells.
				if (!rowBuilder.IsValid)
				{
					return;
				}

				using (Timing.BeginBlock("CrossTableCellMap.PopulateValueCells.Iterate"))
				{
					if (!useEmptyMeasures)
					{
						colorCursor = CrossTableColorCursor.Create(plot, rowBuilder);
					}

					int index = 0;
					using (DataRowCursor2 cursor = rowBuilder.Build())
					{
						while (cursor.MoveNext())
						{
							int currentRow = rowIndexCursor.CurrentValue;
							var cellPos = cellPositions[index];
							// Each matched position is consumed once and index never moves back.
							// This relies on the cursor returning rows in the same ascending order
							// as the sorted positions.
							while (currentRow == cellPos.DataViewRowIndex)
							{
								DataValue dataValue;
								var bgColor = CrossTableCell.DefaultBackgroundColor;
								ColorInfo? textColor = null;
								bool isNumeric = false;
								bool isMarked = markingCursor.CurrentValue;
								bool isInteractive = interactivityCursor == null || interactivityCursor.CurrentValue;
								IDataFormatter formatter = null; 
								if (!useEmptyMeasures)
								{
									dataValue = measureCursors[cellPos.DataViewColumnIndex].CurrentDataValueDoNotUse;

									formatter = formatters[cellPos.DataViewColumnIndex];

									bgColor = colorCursor.CurrentBackGroundColor(cellPos.DataViewColumnIndex);
									ColorInfo currentTextColor = colorCursor.CurrentTextColor(cellPos.DataViewColumnIndex);
									if (!currentTextColor.IsTransparent)
									{
										textColor = currentTextColor;
									}
									isNumeric = measureTypes[cellPos.DataViewColumnIndex].IsNumeric;
								}
								else
								{
									dataValue = DataValue.CreateNullValue();
								}
								var measureType = measureTypes[cellPos.DataViewColumnIndex];
								var value = CrossTableCell.CreateValueCell(currentRow, isNumeric, bgColor, dataValue, measureType, isMarked,
									isInteractive, formatter, IsOddCategory(cellPos.Row, cellPos.Col), textColor);
								cells[cellPos.Row, cellPos.Col] = value;
								index++;
								// Stops once every position has been used.
								if (index >= cellPositions.Count)
								{
									break;
								}
								cellPos = cellPositions[index];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the value area under a header as a rectangle with X the column and Y the row. It
		/// covers the whole area for the top-left corner, the covered row band for a row header and
		/// the covered column band for a column header, and is empty otherwise.
		/// </summary>
		[ExcludeFromCodeCoverage]
		internal Rectangle HeaderToValueCellRange(int row, int col)
		{
			CrossTableCell.Type headerCellType;
			GetHeaderCellInfo(row, col, out headerCellType);
			switch (headerCellType)
			{
				case CrossTableCell.Type.TopLeftCorner:
					return new Rectangle(cellMatrix.ValueCellRange.FirstColumnIndex, cellMatrix.ValueCellRange.FirstRowIndex,
						cellMatrix.ValueCellRange.ColumnCount, cellMatrix.ValueCellRange.RowCount);
				case CrossTableCell.Type.RowHeader:
					{
						Rectangle headerRange = GetHeaderCoveredRange(row, col);
						return new Rectangle(cellMatrix.ValueCellRange.FirstColumnIndex, headerRange.Y, cellMatrix.ValueCellRange.ColumnCount, headerRange.Height);
					}
				case CrossTableCell.Type.ColumnHeader:
					{
						Rectangle headerRange = GetHeaderCoveredRange(row, col);
						return new Rectangle(headerRange.X, cellMatrix.ValueCellRange.FirstRowIndex, headerRange.Width, cellMatrix.ValueCellRange.RowCount);
					}
				default:
					return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Is the cell in the original table header range?
		/// </summary>
		/// <param name="row"> row of raw cell value </param>
		/// <param name="col"> column of raw cell value </param>
		/// <returns> true if in header</returns>
		internal bool IsHeader(int row, int col)
		{
			// Uses the snapshot's header counts, so any cell in the header band of either axis
			// counts, the top-left corner included.
			return row < cellMapRtp.HeaderRowCount || col < cellMapRtp.HeaderColumnCount;
		}

		/// <summary>
		/// Interprets a click on a header. The last column-header row, or a grand total column
		/// header, sorts rows by that column. The last row-header column, or a totals row header,
		/// sorts columns by that row. With order null the current sort is cycled; otherwise order
		/// names the sort to apply.
		/// </summary>
		internal bool TryGetSortInfo(out SortSettings sortSettings, int row, int col, CrossTablePlot.SortMode sortMode, string order = null)
		{
			CrossTableCell.Type headerCellType;
			GetHeaderCellInfo(row, col, out headerCellType);

			if (((headerCellType == CrossTableCell.Type.ColumnHeader && row == HeaderRowCount - 1) || IsGrandTotalRowHeader(row, col)))
			{
				if (order != null)
				{
					return TryGetSortRowsBy(out sortSettings, col, sortMode, order);
				}
				return TryGetSortRows(col, out sortSettings);
			}

			if ((headerCellType == CrossTableCell.Type.RowHeader && col == HeaderColumnCount - 1) || headerCellType == CrossTableCell.Type.TotalsRowHeader)
			{
				if (order != null)
				{
					return TryGetSortColumnsBy(out sortSettings, row, order);
				}
				return TryGetSortColumns(out sortSettings, row);
			}

			sortSettings = null;
			return false;
		}
		#endregion Private Methods

		#region Private and internal static methods

		/// <summary>
		/// A null map yields nothing, not even the grand total keys.
		/// </summary>
		private static IEnumerable<CategoryKey> AddCategoryKeys(CrossTablePlot plot, CrossTableRowMapper map, int grandTotalCount)
		{
			if (map != null)
			{
				foreach (var rowKey in map.GetCategoryKeys(map.CategoryNodes))
				{
					yield return rowKey;
				}

				for (int i = 0; i < grandTotalCount; i++)
				{
					var grandTotalKey = GetGrandTotalCategoryKey(plot, i, grandTotalCount);
					yield return grandTotalKey;
				}
			}
		}

		/// <summary>
		/// The key is the grand total marker alone when there is one grand total. When there are
		/// several, the measure's display name follows the marker, so each per-measure grand total
		/// gets a distinct key.
		/// </summary>
		private static CategoryKey GetGrandTotalCategoryKey(CrossTablePlot plot, int expressionIndex, int grandTotalCount)
		{
			string grandTotalText = "<GRAND TOTAL>";
			if (grandTotalCount > 1)
				grandTotalText += " " + plot.MeasureAxis.PlotExpression.AxisExpressions[expressionIndex]
                    .GetDisplayName(null, false, false, null);
			return new CategoryKey(grandTotalText);
		}

		private static IEnumerable<CategoryKey> GetRowCategories(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			return AddCategoryKeys(plot, cellMapRtp.RowCategoryMap, cellMapRtp.GrandTotalRowCount);
		}

		#endregion Private and internal static methods

		#region Methods from CrossTableImplementation
		
		/// <summary>
		/// Positions that are out of range or not headers give a None cell instead of throwing.
		/// </summary>
		private CrossTableCell GetHeaderCell(int visibleRow, int visibleCol, IDictionary<int, string> rowHeaderLabels, IDictionary<int, string> colHeaderLabels)
		{
			if (visibleRow < 0 || visibleCol < 0 || cellMatrix == null || !IsHeader(visibleRow, visibleCol))
			{
				return CrossTableCell.CreateNoneCell();
			}
			CrossTableCell.Type headerCellType;
			int nodeId = GetHeaderCellInfo(visibleRow, visibleCol, out headerCellType);
			return CreateHeaderCell(visibleRow, visibleCol, nodeId, headerCellType, rowHeaderLabels, colHeaderLabels);
		}

		/// <summary>Determines whether the given cell is a grand total header.</summary>
		/// <param name="row">The row.</param>
		/// <param name="col">The column.</param>
		/// <returns><c>true</c> if the cell is a grand total header, <c>false</c> otherwise.</returns>
		private bool IsGrandTotalRowHeader(int row, int col)
		{
			CrossTableCellMatrix cellMatrix = cellMapRtp.CellMatrix;
			if (cellMatrix == null)
			{
				return false;
			}

			// True only for cells right of the value columns and above the value rows, which is
			// the band of grand total column headers.
			if (col > cellMatrix.ValueCellRange.LastColumnIndex)
			{
				return row < cellMatrix.ValueCellRange.FirstRowIndex;
			}
			return false;
		}

		/// <summary>
		/// True for a visible cell in a value row, outside the header columns, whose matrix row is
		/// a subtotal row. Hidden slots give false.
		/// </summary>
		private bool IsSubtotalValue(int visibleRow, int visibleCol)
		{
			if (!ValueCellRange.ContainsRow(visibleRow) || visibleCol < cellMapRtp.HeaderColumnCount)
			{
				return false;
			}
			int matrixRowIndex = rowIndexMapper.Map(visibleRow);
			int matrixColumnIndex = columnIndexMapper.Map(visibleCol);

			if (matrixRowIndex == -1 || matrixColumnIndex == -1)
			{
				return false;
			}
			return cellMatrix.IsSubtotalsRow(matrixRowIndex);
		}

		/// <summary>
		/// Two cells belong to one merged header when their header type and node id both match.
		/// GetHeaderCellInfo resolves hidden slots first, so a hidden slot can merge with a
		/// neighbour.
		/// </summary>
		private bool BelongsToSameRange(int cell1Row, int cell1Column, int cell2Row, int cell2Column)
		{
			CrossTableCell.Type type1;
			int index1 = GetHeaderCellInfo(cell1Row, cell1Column, out type1);

			CrossTableCell.Type type2;
			int index2 = GetHeaderCellInfo(cell2Row, cell2Column, out type2);

			return type1 == type2 && index1 == index2;
		}

		/// <summary>
		/// Collects the node ids of the header cells in range and returns their formatted labels
		/// keyed by node id. It returns null when there is no hierarchy or no node; the label
		/// methods then leave the text blank.
		/// </summary>
		private IDictionary<int, string> GetHierarchyHeaderLabels(CrossTableRowMapper hierarchy, CellRange range)
		{
			if (hierarchy == null || hierarchy.NodeCount == 0)
			{
				return null;
			}

			IndexSet nodes = new IndexSet(hierarchy.NodeCount, false);
			range.ForEach((row, col) =>
				{
					CrossTableCell.Type headerCellType;
					int nodeId = GetHeaderCellInfo(row, col, out headerCellType);

					if (nodeId >= 0)
					{
						nodes.AddIndex(nodeId);
					}
				});

			return hierarchy.GetFormattedValues(nodes);
		}

		/// <summary>
		/// Create a new header cell.
		/// </summary>
		private CrossTableCell CreateHeaderCell(int visibleRowIndex, int visibleColIndex, int hierarchyNodeIndex, CrossTableCell.Type cellType,
			IDictionary<int, string> rowHeaderLabels, IDictionary<int, string> colHeaderLabels)
		{
			// A hidden header has no node and no sort arrow, so it returns before any index
			// mapping.
			if (cellType == CrossTableCell.Type.HiddenHeader)
			{
				return CrossTableCell.CreateHiddenHeaderCell(HiddenHeaderCellText, IsOddCategory(visibleRowIndex, visibleColIndex));
			}

			int matrixRowIndex = rowIndexMapper.Map(visibleRowIndex);
			int matrixColumnIndex = columnIndexMapper.Map(visibleColIndex);

			CrossTableCell cell = null;
			switch (cellType)
			{
				case CrossTableCell.Type.RowHeader:
					cell = CrossTableCell.CreateRowHeaderCell(GetRowHeaderLabel(matrixRowIndex, matrixColumnIndex, cellType, hierarchyNodeIndex, rowHeaderLabels),
						hierarchyNodeIndex, IsOddCategory(visibleRowIndex, visibleColIndex));
					break;
				case CrossTableCell.Type.ColumnHeader:
					cell = CrossTableCell.CreateColumnHeaderCell(GetColHeaderLabel(matrixRowIndex, matrixColumnIndex, cellType, hierarchyNodeIndex, colHeaderLabels),
						hierarchyNodeIndex);
					break;
				case CrossTableCell.Type.TotalsRowHeader:
					cell = CrossTableCell.CreateTotalsRowHeaderCell(GetRowHeaderLabel(matrixRowIndex, matrixColumnIndex, cellType, hierarchyNodeIndex, rowHeaderLabels),
						hierarchyNodeIndex, IsOddCategory(visibleRowIndex, visibleColIndex));
					// The sort arrow of a totals row header is tested as if the cell were in the
					// last header column, so a subtotal row can show a column-sort arrow.
					matrixColumnIndex = HeaderColumnCount - 1;
					break;
				case CrossTableCell.Type.TotalsColumnHeader:
					cell = CrossTableCell.CreateTotalsColumnHeaderCell(GetColHeaderLabel(matrixRowIndex, matrixColumnIndex, cellType, hierarchyNodeIndex, colHeaderLabels),
						hierarchyNodeIndex);
					// Likewise, a totals column header is tested as if it were in the last header
					// row.
					matrixRowIndex = HeaderRowCount - 1;
					break;
				case CrossTableCell.Type.TopLeftCorner:
					cell = CrossTableCell.CreateTopLeftCornerCell(GetRowHeaderLabel(matrixRowIndex, matrixColumnIndex, cellType, hierarchyNodeIndex, rowHeaderLabels));
					break;
			}
			// Any cell type not handled above, such as None, is rejected here.
			if (cell == null)
			{
				throw new ArgumentException("Invalid cell type: " + cellType.ToString(), "cellType");
			}

			SetCellSortOrderIndicator(cell, matrixRowIndex, matrixColumnIndex);
			return cell;
		}

		/// <summary>
		/// Builds a key from the measure's display name, used to look up measure-specific
		/// formatting. It returns null when there is no measure expression.
		/// </summary>
		private CategoryKey CreateMeasureKey(int columnIndex)
		{
			if (plot.MeasureAxis.PlotExpression.IsEmpty)
			{
				return null;
			}
			return new CategoryKey(plot.MeasureAxis.PlotExpression.AxisExpressions[columnIndex].GetDisplayName(null, false, false, null));
		}

		/// <summary>
		/// Puts the category map's keys first, then one key per grand total. The display text is
		/// the single grand total caption, or the prefix plus the measure name when there are
		/// several grand totals.
		/// </summary>
		private ReadOnlyCollection<CrossTableFormattedCategoryKey> GetFormattedCategoryKeys(CrossTableRowMapper map, int grandTotalCount)
		{
			List<CrossTableFormattedCategoryKey> result = new List<CrossTableFormattedCategoryKey>();
			result.AddRange(map.GetFormattedCategoryKeys());

			//add grandtotal formatted categories
			for (int index = 0; index < grandTotalCount; index++)
			{
				string grandTotalDisplayText;
				if (grandTotalCount > 1)
				{

					grandTotalDisplayText = Properties.Resources.GrandTotalPrefixText + " " +
						(plot.MeasureAxis.PlotExpression.AxisExpressions[index].GetDisplayName(null, false, false, null));
				}
				else
				{
					grandTotalDisplayText = Properties.Resources.GrandTotalHeaderText;
				}
				CrossTableFormattedCategoryKey grandTotalFormattedCategory = new CrossTableFormattedCategoryKey(GetGrandTotalCategoryKey(plot, index, grandTotalCount),
					grandTotalDisplayText);
				result.Add(grandTotalFormattedCategory);
			}
			return new ReadOnlyCollection<CrossTableFormattedCategoryKey>(result);
		}

		/// <summary>
		/// Cells that are not totals always report UnderlyingRowValues. Total cells report the mode
		/// tied to the data view index stored in the matrix, and fall back to UnderlyingRowValues
		/// when that index is -1 (an empty cell).
		/// </summary>
		internal CrossTableTotals.CalculationMode GetTotalsCalculationMode(CrossTableCellStruct cell)
		{
			int rowIndex = rowIndexMapper.Map(cell.Row);
			int columnIndex = columnIndexMapper.Map(cell.Column);
			if (!cell.CrossTableCell.IsSubTotalValue && cell.CrossTableCell.CellType != CrossTableCell.Type.TotalsValue)
			{
				return CrossTableTotals.CalculationMode.UnderlyingRowValues;
			}
			int dataViewColumnIndex;
			short dataViewIndex;
			bool isInteractive;
			cellMatrix.GetValueCell(rowIndex, columnIndex, out dataViewColumnIndex, out dataViewIndex, out isInteractive);
			if (dataViewIndex == -1)
			{
				return CrossTableTotals.CalculationMode.UnderlyingRowValues;
			}
			return dataViewMap.GetTotalsCalculationMode(dataViewIndex);
		}

		/// <summary>
		/// Returns the hierarchy node of the header at a visible position, together with its type.
		/// A hidden slot is redirected to the header it merges with, or is reported as HiddenHeader
		/// with node -1.
		/// </summary>
		internal int GetHeaderCellInfo(int visibleRow, int visibleCol, out CrossTableCell.Type headerCellType)
		{
			int matrixRowIndex = rowIndexMapper.Map(visibleRow);
			int matrixColIndex = columnIndexMapper.Map(visibleCol);

			if (matrixRowIndex == -1 || matrixColIndex == -1)
			{
				var type = GetHiddenValuesCellType(visibleRow, visibleCol, out int mergeHeaderRow, out int mergeHeaderCol);
				switch (type)
				{
					case CrossTableCell.Type.None:
						return cellMatrix.GetHeader(mergeHeaderRow, mergeHeaderCol, out headerCellType);
					case CrossTableCell.Type.HiddenHeader:
						headerCellType = CrossTableCell.Type.HiddenHeader;
						return -1;
				}
			}
			return cellMatrix.GetHeader(matrixRowIndex, matrixColIndex, out headerCellType);
		}

		/// <summary>
		/// Gets the column range covered by the specified visible header cell.
		/// </summary>
		/// <param name="row">The visible row index.</param>
		/// <param name="col">The visible column index.</param>
		/// <param name="low">The visible column index of the first column covered by the header cell.</param>
		/// <param name="high">The visible column index of the last column covered by the header cell.</param>
		private void GetHeaderCoveredColRange(int row, int col, out int low, out int high)
		{
			// Cells below the header rows (row headers) span only header columns, while cells in
			// the header rows can span up to the last grid column. The search limit therefore
			// depends on which band the row is in.
			int maxColIndex = (row >= HeaderRowCount ? HeaderColumnCount : ColCount);

			if (col == maxColIndex - 1)
			{
				high = col;
			}
			else if (BelongsToSameRange(row, col, row, (col + 1)))
			{
				// The right edge is found by binary search, which assumes a merged header occupies
				// one unbroken run of cells.
				high = GetHorizontalRange(col + 1, maxColIndex - 1, row, row, col);
			}
			else
			{
				high = col;
			}
			if (col == 0)
			{
				low = 0;
			}
			else if (BelongsToSameRange(row, col, row, (col - 1)))
			{
				low = GetHorizontalRange(col - 1, 0, row, row, col);
			}
			else
			{
				low = col;
			}
		}

		/// <summary>
		/// Width and height are the last index minus the first, so a single cell gives 0 by 0.
		/// Example: a header spanning columns 2 to 4 in row 0 gives X 2 and Width 2.
		/// </summary>
		private Rectangle GetHeaderCoveredRange(int row, int col)
		{
			if (doNotMergeRowHeaders)
			{
				if (RowHeaderRange.Contains(row, col))
					return new Rectangle(col, row, 0, 0);
			}

			int lowRow, highRow;
			GetHeaderCoveredRowRange(row, col, out lowRow, out highRow);
			int lowCol, highCol;
			GetHeaderCoveredColRange(row, col, out lowCol, out highCol);
			return (new Rectangle(lowCol, lowRow, highCol - lowCol, highRow - lowRow));
		}

		/// <summary>
		/// Gets the row range covered by the specified visible header cell.
		/// </summary>
		/// <param name="row">The visible row index.</param>
		/// <param name="col">The visible column index.</param>
		/// <param name="low">The visible row index of the first row covered by the header cell.</param>
		/// <param name="high">The visible row index of the last row covered by the header cell.</param>
		private void GetHeaderCoveredRowRange(int row, int col, out int low, out int high)
		{
			// Cells right of the header columns span only header rows; cells in the header columns
			// can span down to the last grid row.
			int maxRowIndex = (col >= HeaderColumnCount ? HeaderRowCount : RowCount);

			if (row == maxRowIndex - 1)
			{
				high = row;
			}
			else if (BelongsToSameRange(row, col, row + 1, col))
			{
				high = GetVerticalRange(row + 1, maxRowIndex - 1, col, row, col);
			}
			else
			{
				high = row;
			}
			if (row == 0)
			{
				low = 0;
			}
			else if (BelongsToSameRange(row, col, row - 1, col))
			{
				low = GetVerticalRange(row - 1, 0, col, row, col);
			}
			else
			{
				low = row;
			}
		}

		/// <summary>
		/// Get the label for a row header specific cell.
		/// </summary>
		private string GetRowHeaderLabel(int matrixRowIndex, int matrixColIndex, CrossTableCell.Type headerCellType, int nodeId,
			IDictionary<int, string> rowHeaderLabels)
		{
			CellRange valueCellRange = cellMatrix.ValueCellRange;
			// Below the value rows and left of the value columns is a grand total row header. When
			// there are several grand total rows, each takes the measure at its offset. Example:
			// last value row 10 and matrix row 12 use measure index 1.
			if (matrixRowIndex > valueCellRange.LastRowIndex && matrixColIndex < valueCellRange.FirstColumnIndex)
			{
				string grandTotalText;
				if (GrandTotalRowCount == 1)
					grandTotalText = Properties.Resources.GrandTotalHeaderText;
				else
					grandTotalText = Properties.Resources.GrandTotalPrefixText + " " + plot.MeasureAxis.PlotExpression
                        .AxisExpressions[matrixRowIndex - (valueCellRange.LastRowIndex + 1)].GetDisplayName(null, false, false, null);

				return grandTotalText;
			}
			// The extra header row exists only when addHeaderRow is set. It shows the values
			// caption when the row axis has a column-names level, and otherwise the first
			// measure's name.
			if (addHeaderRow && matrixRowIndex < valueCellRange.FirstRowIndex && matrixColIndex >= valueCellRange.FirstColumnIndex)
			{
				string measureLabel = string.Empty;
				if (!plot.MeasureAxis.PlotExpression.IsEmpty)
				{
					if (plot.RowAxis.PlotExpression.AxisExpressions.Any(e => e.IsColumnNamesLevel))
                    {
						measureLabel = Properties.Resources.CrossTableValuesRowHeader;
					}
					else
					{
						measureLabel = plot.MeasureAxis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false, null);
					}
				}
				return measureLabel;
			}

			string value = string.Empty;
			switch (headerCellType)
			{
				case CrossTableCell.Type.RowHeader:
					if (rowHeaderLabels != null)
					{
						value = rowHeaderLabels[nodeId];
					}
					break;
				case CrossTableCell.Type.TotalsRowHeader:
					if (rowHeaderLabels != null)
					{
						value = rowHeaderLabels[nodeId];
					}
					break;
				case CrossTableCell.Type.TopLeftCorner:
					// The matrix column selects the display name; columns beyond the end of the
					// list stay blank.
					if (matrixColIndex < topLeftCornerDisplayNames.Count) // total row/col
						value = topLeftCornerDisplayNames[matrixColIndex];
					break;
			}
			return value;
		}

		/// <summary>
		/// Get the label for a column header specific cell.
		/// </summary>
		private string GetColHeaderLabel(int matrixRowIndex, int matrixColIndex, CrossTableCell.Type headerCellType, int nodeId,
			IDictionary<int, string> colHeaderLabels)
		{
			// Mirror of GetRowHeaderLabel for the column axis. Grand total column headers are
			// those above the value rows and right of the value columns.
			CellRange valueCellRange = cellMatrix.ValueCellRange;
			if (matrixRowIndex < valueCellRange.FirstRowIndex && matrixColIndex > valueCellRange.LastColumnIndex)
			{
				string grandTotalText;
				if (GrandTotalColumnCount == 1)
					grandTotalText = Properties.Resources.GrandTotalHeaderText;
				else
					grandTotalText = Properties.Resources.GrandTotalPrefixText + " " + plot.MeasureAxis.PlotExpression
                        .AxisExpressions[matrixColIndex - (valueCellRange.LastColumnIndex + 1)].GetDisplayName(null, false, false, null);

				return grandTotalText;
			}
			if (addHeaderRow && matrixRowIndex < valueCellRange.FirstRowIndex && matrixColIndex >= valueCellRange.FirstColumnIndex)
			{
				string measureLabel = string.Empty;
				if (!plot.MeasureAxis.PlotExpression.IsEmpty)
				{
					if (plot.RowAxis.PlotExpression.AxisExpressions.Any(e => e.IsColumnNamesLevel))
                    {
						measureLabel = Properties.Resources.CrossTableValuesRowHeader;
					}
					else
                    {
						measureLabel = plot.MeasureAxis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false, null);
					}
				}
				return measureLabel;
			}

			string value = string.Empty;
			switch (headerCellType)
			{
				case CrossTableCell.Type.ColumnHeader:
					if (colHeaderLabels != null)
					{
						value = colHeaderLabels[nodeId];
					}
					break;
				case CrossTableCell.Type.TopLeftCorner:
					if (matrixColIndex < topLeftCornerDisplayNames.Count) // total row/col
						value = topLeftCornerDisplayNames[matrixColIndex];
					break;
			}
			return value;
		}

		/// <summary>
		/// Classifies a slot that maps to -1 on one or both axes. For a hidden row, a header column
		/// left of the last one merges with a neighbouring row's header (None plus merge
		/// coordinates) unless that neighbour is a totals header. The last header column gives
		/// HiddenHeader, and value columns give HiddenRowValue. Hidden columns are treated the same
		/// way along the header rows. The method throws when the indicator settings do not mark the
		/// slot as hidden.
		/// </summary>
		private CrossTableCell.Type GetHiddenValuesCellType(int row, int col, out int mergeHeaderRow, out int mergeHeaderCol)
		{
			int matrixRowIndex = rowIndexMapper.Map(row);
			int matrixColIndex = columnIndexMapper.Map(col);

			bool topNModelrows = indicateHiddenRows && showTopNRows;
			bool topNModelcols = indicateHiddenColumns && showTopNColumns;

			if (topNModelrows && matrixRowIndex == -1 && matrixColIndex >= 0)
			{
				if (matrixColIndex < cellMapRtp.HeaderColumnCount - 1)
				{
					int matrixRow = rowIndexMapper.Map(row);

					// Chooses the neighbour to merge with. When the top-N count is 0 and subtotals
					// are visible, the layout decides: the next row for After, the previous row
					// otherwise. With no visible subtotals the header is blank. With a nonzero
					// count the previous row is used.
					if (plot.TopNRowCount == 0)
					{
						int visibleSubtotalsCount = plot.ColumnSubtotals.GetVisibleSubtotalsCount();
						if (visibleSubtotalsCount == 0)
						{
							mergeHeaderRow = -1;
							mergeHeaderCol = -1;
							return CrossTableCell.Type.HiddenHeader;
						}
						else if (visibleSubtotalsCount > 0)
						{
							if (plot.ColumnSubtotalsLayout == CrossTableSubtotalsLayout.After)
							{
								matrixRow = rowIndexMapper.Map(row + 1);
							}
							else
							{
								matrixRow = rowIndexMapper.Map(row - 1);
							}
						}
					}
					else
					{
						matrixRow = rowIndexMapper.Map(row - 1);
					}
					cellMatrix.GetHeader(matrixRow, col, out CrossTableCell.Type headerCellType);

					// A totals header next to the hidden row is not extended into it.
					if (headerCellType == CrossTableCell.Type.TotalsRowHeader)
					{
						mergeHeaderRow = -1;
						mergeHeaderCol = -1;
						return CrossTableCell.Type.HiddenHeader;
					}

					mergeHeaderRow = matrixRow;
					mergeHeaderCol = col;
					return CrossTableCell.Type.None;
				}
				else if (matrixColIndex == cellMapRtp.HeaderColumnCount - 1)
				{
					mergeHeaderRow = -1;
					mergeHeaderCol = -1;
					return CrossTableCell.Type.HiddenHeader;
				}
				else
				{
					mergeHeaderRow = -1;
					mergeHeaderCol = -1;
					return CrossTableCell.Type.HiddenRowValue;
				}
			}

			if (topNModelcols && matrixColIndex == -1 && matrixRowIndex >= 0)
			{
				// With a column top-N count of 0, the header-band cells of hidden columns are
				// blank.
				if (plot.TopNColumnCount == 0 && matrixRowIndex < cellMapRtp.HeaderRowCount)
				{
					mergeHeaderRow = -1;
					mergeHeaderCol = -1;
					return CrossTableCell.Type.HiddenHeader;
				}

				if (matrixRowIndex < cellMapRtp.HeaderRowCount - 1)
				{
					// Header rows above the last one merge with the previous column's header.
					int matrixCol = columnIndexMapper.Map(col - 1);
					mergeHeaderRow = row;
					mergeHeaderCol = matrixCol;
					return CrossTableCell.Type.None;
				}
				else if (matrixRowIndex == cellMapRtp.HeaderRowCount - 1)
				{
					mergeHeaderRow = -1;
					mergeHeaderCol = -1;
					return CrossTableCell.Type.HiddenHeader;
				}
				mergeHeaderRow = -1;
				mergeHeaderCol = -1;
				return CrossTableCell.Type.HiddenColumnValue;
			}

			// A slot hidden on both axes, with both indicators and both top-N flags on, shows as a
			// hidden row value.
			if (indicateHiddenRows && indicateHiddenColumns && matrixRowIndex == -1 && matrixColIndex == -1
				&& showTopNColumns && showTopNRows)
			{
				mergeHeaderRow = -1;
				mergeHeaderCol = -1;
				return CrossTableCell.Type.HiddenRowValue;
			}
			throw new ArgumentException("Not a hidden cell at row: " + row.ToString() + " column: " + col.ToString());
		}

		/// <summary>
		/// Binary search for the farthest column from startCol toward endCol, in either direction,
		/// that still merges with the original cell. The midpoint rounds toward endCol, so every
		/// step shrinks the range. Example: start 3 and end 4 test column 4 and return 4 or 3;
		/// start 5 and end 0 test column 2 first.
		/// </summary>
		private int GetHorizontalRange(int startCol, int endCol, int row, int originalRow, int originalCol)
		{
			if (startCol == endCol)
			{
				return startCol;
			}
			int adjust = ((endCol - startCol) % 2);
			int middle = startCol + ((endCol - startCol) / 2) + adjust;
			if (BelongsToSameRange(row, middle, originalRow, originalCol))
			{
				return GetHorizontalRange(middle, endCol, row, originalRow, originalCol);
			}
			int sign = (startCol < endCol ? 1 : -1);
			return GetHorizontalRange(startCol, middle - sign, row, originalRow, originalCol);
		}

        /// <summary>
        /// Tries five sources and returns the first one found. These are: plot formatting for the
        /// data type and measure key, plot formatting for the data type, the column's own formatter
        /// if it differs from the type default, the plot's default formatting, and finally the data
        /// type's formatter.
        /// </summary>
        private IDataFormatter GetMeasureFormatter(IDataColumn column, CategoryKey key)
		{
			DataType columnDataType = column.Properties.DataType;
			if (key != null)
			{
                IDataFormatter formatter = plot.Formatting.GetFormatter(columnDataType, key);
				if (formatter != null)
				{
					return formatter;
				}
			}
            IDataFormatter formatterByType = plot.Formatting.GetFormatter(columnDataType);
			if (formatterByType != null)
			{
				return formatterByType;
			}
			IDataFormatter dataFormatter = column.RowValues.Formatter;
			if (!Formatting.EqualsDefaultFormatter(dataFormatter, columnDataType))
			{
				return dataFormatter;
			}
            IDataFormatter formatterForType = plot.DefaultFormatting.GetFormatter(columnDataType);
            if (formatterForType != null)
            {
                return formatterForType;
            }
			return columnDataType.Formatter;
		}

		/// <summary>
		/// Collects the value cells in visibleRange that were stored under dataViewIndex. It
		/// returns them as a row filter over the view and as positions sorted by data view row, so
		/// a filtered cursor and the positions can be walked together.
		/// </summary>
		private IndexSet GetRowsForRange(DataView2 dataView, short dataViewIndex, CellRange visibleRange, out List<CrossTableCellMapBuilder.CrossCellPos> cellPositions)
		{
			var rows = new IndexSet(dataView.GetRowCount(), false);
			cellPositions = new List<CrossTableCellMapBuilder.CrossCellPos>(visibleRange.RowCount * visibleRange.ColumnCount);
			var positions = cellPositions;
			visibleRange.ForEach((row, col) =>
				{
					int matrixRow = rowIndexMapper.Map(row);
					int matrixCol = columnIndexMapper.Map(col);
					// Hidden slots, empty cells and cells with a stored column position of -1 are
					// all skipped.
					if (matrixRow != -1 && matrixCol != -1)
					{
						int dataViewColumnIndex;
						short cellDataViewIndex;
						bool isInteractive;
						int index = cellMapRtp.CellMatrix.GetValueCell(matrixRow, matrixCol, out dataViewColumnIndex, out cellDataViewIndex, out isInteractive);
						if (index != -1 && dataViewColumnIndex != -1 && cellDataViewIndex == dataViewIndex)
						{
							rows.AddIndex(index);
							positions.Add(new CrossTableCellMapBuilder.CrossCellPos(index, dataViewColumnIndex, row, col));
						}
					}
				});

			// Positions that share a data view row end up next to each other, which is what the
			// callers' inner loops consume.
			cellPositions.Sort((a, b) => a.DataViewRowIndex - b.DataViewRowIndex); 

			return rows;
		}

		/// <summary>
		/// Returns one name per row header column, in order. A pruned hierarchy adds its level
		/// names up to and including the prune level, and a date-time binning adds its level names
		/// the same way; any other expression adds its display name. Example: prune level 1 on a
		/// three-level hierarchy adds levels 0 and 1. Without a data table the list is empty.
		/// </summary>
		private List<string> GetTopLeftCornerDisplayNames()
		{
			var dataTable = plot.Data.DataTableReference;
			List<string> result = new List<string>();
			if (dataTable != null)
			{
				foreach (var axisExpression in plot.RowAxis.PlotExpression.AxisExpressions)
				{
					if (axisExpression.IsSimplePrunedHierarchyLevel)
					{
						DataColumn column;
						if (dataTable.Columns.TryGetValue(axisExpression.FirstHierarchyName, out column))
						{
							var metaData = column.GetMetadataHierarchy();
							int prunelevel = axisExpression.PruneLevel;
							if (metaData != null)
							{
								for (int i = 0; i < metaData.LevelCount; i++)
								{
									string levelName = metaData.GetLevelDisplayName(i);
									result.Add(levelName);
									if (i >= prunelevel)
									{
										break;
									}
								}
							}
						}
					}
					else if (axisExpression.IsBinByDateTime)
					{
						var dateTimeParams = axisExpression.BinByDateTimeParameters;
						int prunelevel = dateTimeParams.PruneLevel;
						for (int i = 0; i < dateTimeParams.Levels.Levels.Count; i++)
						{
							string levelName = dateTimeParams.Levels.Levels[i].ToString();
							result.Add(levelName);
							if (i >= prunelevel)
							{
								break;
							}
						}
					}
					else
					{
						result.Add(axisExpression.GetDisplayName(dataTable, false, false, null));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fills total cells for one data view and one calculation mode. Only the measure parts
		/// configured for that mode are read, and each cell's stored column position picks among
		/// them. The cursor walk is the same as in GetValueCells.
		/// </summary>
		private void GetTotalCells(CrossTableTotals.CalculationMode calculationMode, short dataViewIndex, CellRange range, CellChunk cells)
		{
			// Subtotal cells are flagged as such when they are created.
			bool isSubtotalsIndex = dataViewMap.IsSubtotalsViewIndex(dataViewIndex);
			var expressionPartIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);
			var dataView = plot.PlotDataModel.GetGrandTotalView(dataViewMap.GetTotalsDataViewName(dataViewIndex));
			// With no view or no configured measure parts, these slots stay null and later become
			// empty total cells.
			if (dataView == null || expressionPartIndeces.Count == 0)
			{
				return;
			}

			// Track the measure indexes...
			List<CrossTableCellMapBuilder.CrossCellPos> cellPositions;
			var rows = GetRowsForRange(dataView, dataViewIndex, range, out cellPositions);

			int colCount = expressionPartIndeces.Count;
			bool useEmptyMeasures = false;
			if (colCount == 0 && !plot.RowDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel() && !plot.ColumnDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel())
			{
				colCount = 1;
				useEmptyMeasures = true;
			}

			var rowBuilder = new DataRowCursorBuilder(dataView);
			rowBuilder.Where(rows);
			var rowIndexCursor = rowBuilder.CreateRowIndex();
			var measureCursors = new IDataRowCompatibleCursor[colCount];
			var measureTypes = new DataType[colCount];
			var formatters = new IDataFormatter[colCount];

			for (int i = 0; i < colCount; i++)
			{
				if (!useEmptyMeasures)
				{
					int partIndex = expressionPartIndeces[i];
					// Measure columns in a totals view are named by expression part index, so
					// column i reads part expressionPartIndeces[i].
					IDataColumn dataColumn = dataView.GetColumn(PlotDataModelNames.GetMeasureColumnNameByIndex(partIndex));
					measureCursors[i] = rowBuilder.Create(dataColumn);
					formatters[i] = GetMeasureFormatter(dataColumn, CreateMeasureKey(partIndex));
					measureTypes[i] = dataColumn.Properties.DataType;
				}
			}

			int index = 0;
			using (DataRowCursor2 cursor = rowBuilder.Build())
			{
				while (cursor.MoveNext())
				{
					int currentRow = rowIndexCursor.CurrentValue;
					var cellPos = cellPositions[index];
					while (currentRow == cellPos.DataViewRowIndex)
					{
						DataValue dataValue;
						IDataFormatter formatter = null;
						bool isNumeric;
						if (!useEmptyMeasures)
						{
							dataValue = measureCursors[cellPos.DataViewColumnIndex].CurrentDataValueDoNotUse;
							formatter = formatters[cellPos.DataViewColumnIndex];
							isNumeric = measureTypes[cellPos.DataViewColumnIndex].IsNumeric;
						}
						else
						{
							dataValue = DataValue.CreateNullValue();
							isNumeric = false;
						}

						var totalCell = CrossTableCell.CreateTotalsValueCell(isNumeric, dataValue, measureTypes[cellPos.DataViewColumnIndex],
							formatter, isSubtotalsIndex, IsOddCategory(cellPos.Row, cellPos.Col));
						cells[cellPos.Row, cellPos.Col] = totalCell;
						index++;
						if (index >= cellPositions.Count)
						{
							break;
						}
						cellPos = cellPositions[index];
					}
				}
			}
		}

		/// <summary>
		/// Row-wise twin of GetHorizontalRange, with the same rounding toward endRow.
		/// </summary>
		private int GetVerticalRange(int startRow, int endRow, int col, int originalRow, int originalCol)
		{
			if (startRow == endRow)
			{
				return startRow;
			}
			int adjust = ((endRow - startRow) % 2);
			int middle = startRow + ((endRow - startRow) / 2) + adjust;
			if (BelongsToSameRange(middle, col, originalRow, originalCol))
			{
				return GetVerticalRange(middle, endRow, col, originalRow, originalCol);
			}
			int sign = (startRow < endRow ? 1 : -1);
			return GetVerticalRange(startRow, middle - sign, col, originalRow, originalCol);
		}

		/// <summary>
		/// Category-based formatting is applied only when there is exactly one measure, the plot
		/// has formatting for its data type, and nothing is set for the measure's own key. Row-axis
		/// formatters go first and column-axis ones second, so on a cell both match, the column
		/// category wins.
		/// </summary>
		private void SetAxisFormatters(CellChunk cells)
		{
			if (plot.MeasureAxis.PlotExpression.AxisExpressions.Count != 1)
			{
				return;
			}
			IList<IDataColumn> table1Columns = plot.GetMeasureColumns();
			DataType columnValueType = table1Columns[0].Properties.DataType;

			Formatting formatting = plot.Formatting;
			if (formatting.Count(columnValueType) <= 0)
			{
				return;
			}
			CategoryKey key = CreateMeasureKey(0);
			if (!formatting.IsEmpty(columnValueType, key))
			{
				return;
			}
			SetRowAxisFormatters(cells, columnValueType);
			SetColAxisFormatters(cells, columnValueType);
		}

		/// <summary>
		/// Clears both arrows first. It then sets the horizontal arrow on the last header column of
		/// the column-sort row, and the vertical arrow on the last header row of the row-sort
		/// column. Row and col are matrix indices.
		/// </summary>
		private void SetCellSortOrderIndicator(CrossTableCell cell, int row, int col)
		{
			cell.HorizontalSort = CrossTableCell.SortMode.None;
			cell.Sort = CrossTableCell.SortMode.None;
			if (sortColumnsMap != null && sortColumnsMap.RowIndex == row && HeaderColumnCount - 1 == col)
			{
				cell.HorizontalSort = sortColumnsOrder == SortOrder.Ascending ? CrossTableCell.SortMode.Ascending : CrossTableCell.SortMode.Descending;
			}
			if (sortRowsMap != null && (HeaderRowCount - 1 == row) && sortRowsMap.ColIndex == col)
			{
				cell.Sort = sortRowsOrder == SortOrder.Ascending ? CrossTableCell.SortMode.Ascending : CrossTableCell.SortMode.Descending;
			}
		}

		private void SetColAxisFormatters(CellChunk cells, DataType dataType)
		{
			Formatting format = plot.Formatting;
			if (format.IsEmpty(dataType))
			{
				return;
			}
			// The area reaches down through the grand total rows, so those rows get column
			// formatting too.
			CellRange valueCellRange = new CellRange(cellMapRtp.ValueCellRange.FirstRowIndex, cellMapRtp.ValueCellRange.FirstColumnIndex,
				cellMapRtp.ValueCellRange.LastRowIndex + cellMapRtp.GrandTotalRowCount, cellMapRtp.ValueCellRange.LastColumnIndex);
			CellRange intersection = cells.Range.Intersect(valueCellRange);
			if (intersection.IsEmpty)
			{
				return;
			}
			var columnHeaderRange = new CellRange(cellMapRtp.ColumnHeaderRange.FirstRowIndex,
				intersection.FirstColumnIndex,
				cellMapRtp.ColumnHeaderRange.LastRowIndex,
				intersection.LastColumnIndex, cellMapRtp.HeaderRowCount == 0, intersection.IsEmptyColumns);

			IDictionary<int, string> colHeaderLabels = null;
			if (!columnHeaderRange.IsEmpty)
			{
				colHeaderLabels = GetHierarchyHeaderLabels(cellMapRtp.ColCategoryMap, columnHeaderRange);
			}

			// Header rows are scanned from the bottom up. Each matching category overwrites the
			// previous formatter, so the topmost match wins for the column.
			for (int currentCol = intersection.FirstColumnIndex; currentCol <= intersection.LastColumnIndex; currentCol++)
			{
				int matrixCol = GetCellMatrixColIndex(currentCol);
				if (matrixCol != -1)
				{
					for (int headerRow = cellMapRtp.HeaderRowCount - 1; headerRow >= 0; headerRow--)
					{//middle to top
						CrossTableCell.Type headerCellType;
						int nodeId = GetHeaderCellInfo(headerRow, currentCol, out headerCellType);

						string currentCategory = GetColHeaderLabel(headerRow, matrixCol, headerCellType, nodeId, colHeaderLabels);

						CategoryKey key = new CategoryKey(currentCategory);
						if (!format.IsEmpty(dataType, key))
						{
						    IDataFormatter formatter = format.GetFormatter(dataType, key);
							int colLocal = currentCol;
							intersection.ForEachRow((rowIndex) =>
							{
								var value = cells[rowIndex, colLocal];
								if (value != null)
								{
									value.Formatter = formatter;
								}
							});
						}
					}
				}
			}
		}

		private void SetRowAxisFormatters(CellChunk cells, DataType dataType)
		{
			Formatting format = plot.Formatting;
			if (format.IsEmpty(dataType))
			{
				return;
			}
			// The area reaches right through the grand total columns, so those columns get row
			// formatting too.
			CellRange valueCellRange = new CellRange(cellMapRtp.ValueCellRange.FirstRowIndex, cellMapRtp.ValueCellRange.FirstColumnIndex,
                cellMapRtp.ValueCellRange.LastRowIndex, cellMapRtp.ValueCellRange.LastColumnIndex + cellMapRtp.GrandTotalColumnCount);
			CellRange intersection = cells.Range.Intersect(valueCellRange);
			if (intersection.IsEmpty)
			{
				return;
			}
			var rowHeaderRange = new CellRange(intersection.FirstRowIndex, cellMapRtp.RowHeaderRange.FirstColumnIndex, intersection.LastRowIndex,
				cellMapRtp.RowHeaderRange.LastColumnIndex, intersection.IsEmptyRows, cellMapRtp.HeaderColumnCount == 0);

			IDictionary<int, string> rowHeaderLabels = null;
			if (!rowHeaderRange.IsEmpty)
			{
				rowHeaderLabels = GetHierarchyHeaderLabels(cellMapRtp.RowCategoryMap, rowHeaderRange);
			}

			for (int currentRow = intersection.FirstRowIndex; currentRow <= intersection.LastRowIndex; currentRow++)
			{
				int matrixRow = GetCellMatrixRowIndex(currentRow);
				if (matrixRow != -1)
				{
					// Scanned from the last header column leftwards, so the outermost matching
					// category wins for the row.
					for (int headerCol = cellMapRtp.HeaderColumnCount - 1; headerCol >= 0; headerCol--)
					{
						CrossTableCell.Type headerCellType;
						int nodeId = GetHeaderCellInfo(currentRow, headerCol, out headerCellType);

						string currentCategory = GetRowHeaderLabel(matrixRow, headerCol, headerCellType, nodeId, rowHeaderLabels);

						CategoryKey key = new CategoryKey(currentCategory);
						if (!format.IsEmpty(dataType, key))
						{
						    IDataFormatter formatter = format.GetFormatter(dataType, key);
							for (int currentCol = intersection.FirstColumnIndex; currentCol <= intersection.LastColumnIndex; currentCol++)
							{
								CrossTableCell cell = cells[currentRow, currentCol];
								if (cell != null)
								{
									cell.Formatter = formatter;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cycles the column sort for a clicked row. Another row starts ascending on its own
		/// category; the current ascending row turns descending; the current descending row clears
		/// the category, leaving columns unsorted. A row with no key gives no sort.
		/// </summary>
		private bool TryGetSortColumns(out SortSettings sortSettings, int row)
		{
			CategoryKey category = GetRowCategoryKey(row);
			if (category != null)
			{
				if (plot.SortColumnsCategory != null && (category.CompareTo(plot.SortColumnsCategory) == 0))
				{
					if (plot.SortColumnsOrder == SortOrder.Ascending)
					{
						sortSettings = SortSettings.CreateColumnsSortSettings(SortOrder.Descending, plot.SortColumnsCategory);
						return true;
					}
					else if (plot.SortColumnsOrder == SortOrder.Descending)
					{
						sortSettings = SortSettings.CreateColumnsSortSettings(SortOrder.Ascending, null);
						return true;
					}
				}
				else
				{
					sortSettings = SortSettings.CreateColumnsSortSettings(SortOrder.Ascending, category);
					return true;
				}
			}

			sortSettings = null;
			return false;
		}

		/// <summary>
		/// Applies an explicit order for a row. None keeps the current order but clears the
		/// category; any unknown order returns false.
		/// </summary>
		private bool TryGetSortColumnsBy(out SortSettings sortSettings, int row, string order)
		{
			CategoryKey category = GetRowCategoryKey(row);

			if (category != null)
			{
				switch (order)
				{
					case "None":
						sortSettings = SortSettings.CreateColumnsSortSettings(plot.SortColumnsOrder, null);
						return true;
					case "Ascending":
						sortSettings = SortSettings.CreateColumnsSortSettings(SortOrder.Ascending, category);
						return true;
					case "Descending":
						sortSettings = SortSettings.CreateColumnsSortSettings(SortOrder.Descending, category);
						return true;
				}
			}
			sortSettings = null;
			return false;
		}

		/// <summary>
		/// None clears the row sort only when this column is the current sort category. Ascending
		/// and Descending use the caller's sort mode.
		/// </summary>
		private bool TryGetSortRowsBy(out SortSettings sortSettings, int column, CrossTablePlot.SortMode sortMode, string order)
		{
			CategoryKey category = GetColumnCategoryKey(column);

			switch (order)
			{
				case "None":
					if (plot.SortRowsCategory != null && plot.SortRowsCategory.Equals(category))
					{
						sortSettings = SortSettings.CreateRowsSortSettings(plot.SortRowsOrder, null, plot.SortRowsMode);
						return true;
					}
					break;
				case "Ascending":
					sortSettings = SortSettings.CreateRowsSortSettings(SortOrder.Ascending, category, sortMode);
					return true;
				case "Descending":
					sortSettings = SortSettings.CreateRowsSortSettings(SortOrder.Descending, category, sortMode);
					return true;
			}
			sortSettings = null;
			return false;
		}

		/// <summary>
		/// Cycles like TryGetSortColumns. Starting a new sort and the clearing step both reset the
		/// mode to Leaf, while turning descending keeps the plot's current mode.
		/// </summary>
		private bool TryGetSortRows(int column, out SortSettings sortSettings)
		{
			CategoryKey category = GetColumnCategoryKey(column);
			if (category == null)
			{
				sortSettings = null;
				return false;
			}
			if (plot.SortRowsCategory != null && (category.CompareTo(plot.SortRowsCategory) == 0))
			{
				if (plot.SortRowsOrder == SortOrder.Ascending)
				{
					sortSettings = SortSettings.CreateRowsSortSettings(SortOrder.Descending, plot.SortRowsCategory, plot.SortRowsMode);
					return true;
				}
				else if (plot.SortRowsOrder == SortOrder.Descending)
				{
					sortSettings = SortSettings.CreateRowsSortSettings(SortOrder.Ascending, null, CrossTablePlot.SortMode.Leaf);
					return true;
				}
			}
			else
			{
				sortSettings = SortSettings.CreateRowsSortSettings(SortOrder.Ascending, category, CrossTablePlot.SortMode.Leaf);
				return true;
			}
			sortSettings = null;
			return false;
		}
		#endregion

		#region Structs & inner classes
		/// <summary>
		/// Immutable description of a sort change. SetSort writes it to the plot; a column sort
		/// ignores SortMode.
		/// </summary>
		internal class SortSettings
		{
			public SortOrder SortOrder { get; }

			public CategoryKey SortCategory { get; }

			public CrossTablePlot.SortMode SortMode { get; }

			public RowsOrCols RowsOrColumns { get; }

			private SortSettings(RowsOrCols rowsOrColumns, SortOrder sortOrder, CategoryKey sortCategory, CrossTablePlot.SortMode sortMode)
			{
				this.RowsOrColumns = rowsOrColumns;
				this.SortOrder = sortOrder;
				this.SortCategory = sortCategory;
				this.SortMode = sortMode;
			}

			/// <summary>
			/// One transaction, so all sort properties of the plot change together.
			/// </summary>
			public void SetSort(CrossTablePlot plot)
			{
				plot.Transactions.ExecuteTransaction(() =>
				{
					switch (RowsOrColumns)
					{
						case RowsOrCols.Rows:
							plot.SortRowsCategory = SortCategory;
							plot.SortRowsMode = SortMode;
							plot.SortRowsOrder = SortOrder;
							break;
						case RowsOrCols.Columns:
							plot.SortColumnsCategory = SortCategory;
							plot.SortColumnsOrder = SortOrder;
							break;
					}
				});
			}

			public enum RowsOrCols
			{
				Rows,
				Columns,
			}

			public static SortSettings CreateRowsSortSettings(SortOrder sortOrder, CategoryKey sortCategory, CrossTablePlot.SortMode sortMode)
			{
				return new SortSettings(RowsOrCols.Rows, sortOrder, sortCategory, sortMode);
			}

			public static SortSettings CreateColumnsSortSettings(SortOrder sortOrder, CategoryKey sortCategory)
			{
				return new SortSettings(RowsOrCols.Columns, sortOrder, sortCategory, CrossTablePlot.SortMode.Leaf);
			}
		}
		#endregion

		private static readonly string HiddenHeaderCellText = string.Empty;

		/// <summary>
		/// Pairs a data view index with the visible cell range whose cells were stored under it.
		/// </summary>
		private class TotalParameters
		{
			private readonly byte dataViewIndex;
			private readonly CellRange cellRange;

			public TotalParameters(byte dataViewIndex, CellRange range)
			{
				this.cellRange = range;
				this.dataViewIndex = dataViewIndex;
			}

			public byte DataViewIndex
			{
				get { return this.dataViewIndex; }
			}

			public CellRange CellRange
			{
				get { return this.cellRange; }
			}
		}

		/// <summary>
		/// Flat row-major buffer for the cells of one range, addressed by absolute row and column.
		/// Example: in a range starting at row 10, column 3 and five columns wide, cell (12, 5) is
		/// at 2 * 5 + 2 = 12.
		/// </summary>
		internal class CellChunk : IEnumerable<CrossTableCell>
		{
			private readonly int columnCount;
			private readonly ChunkedArray<CrossTableCell> crossTableCells;
			private readonly CellRange range;

			public CellChunk(CellRange range)
			{
				this.range = range;
				this.crossTableCells = new ChunkedArray<CrossTableCell>(default(CrossTableCell), range.RowCount * range.ColumnCount);
				columnCount = range.ColumnCount;
			}
			public CellRange Range
			{
				get
				{
					return range;
				}
			}
			public CrossTableCell this[int row, int col]
			{
				get { return crossTableCells[GetIndex(row, col)]; }
				set { crossTableCells[GetIndex(row, col)] = value; }
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}
			public IEnumerator<CrossTableCell> GetEnumerator()
			{
				return crossTableCells.GetEnumerator();
			}
			private int GetIndex(int row, int col)
			{
				int rowLocal = row - range.FirstRowIndex;
				int colLocal = col - range.FirstColumnIndex;
				return rowLocal * columnCount + colLocal;
			}
		}

		/// <summary>
		/// Stores the hierarchy node index and cell type of one header slot.
		/// </summary>
		internal struct CrossTableHeaderCellItem
		{
			private readonly int hierarchyNodeIndex;
			private readonly CrossTableCell.Type headerCellType;

			public CrossTableHeaderCellItem(int hierarchyNodeIndex, CrossTableCell.Type headerCellType)
			{
				this.hierarchyNodeIndex = hierarchyNodeIndex;
				this.headerCellType = headerCellType;
			}

			public int HierarchyNodeIndex
			{
				get { return this.hierarchyNodeIndex; }
			}

			public CrossTableCell.Type HeaderCellType
			{
				get { return this.headerCellType; }
			}
		}

		/// <summary>
		/// Records where a value cell's data lives. The column position is narrowed to short and
		/// the view index is kept as a byte.
		/// </summary>
		private struct CrossTableValueCellItem
		{
			private readonly int dataViewRowIndex;
			private readonly short dataViewColumnIndex;
			private readonly byte dataViewIndex;
			private readonly bool isInteractive;

			public CrossTableValueCellItem(int dataViewRowIndex, int dataViewColumnIndex, byte dataViewIndex, bool isInteractive)
			{
				this.dataViewRowIndex = dataViewRowIndex;
				this.dataViewColumnIndex = (short)dataViewColumnIndex;
				this.dataViewIndex = dataViewIndex;
				this.isInteractive = isInteractive;
			}

			public int DataViewRowIndex
			{
				get { return this.dataViewRowIndex; }
			}

			public int DataViewColumnIndex
			{
				get { return this.dataViewColumnIndex; }
			}

			public short DataViewIndex
			{
				get { return this.dataViewIndex; }
			}

			public bool IsInteractive
			{
				get { return this.isInteractive; }
			}
		}

		/// <summary>
		/// Stores what sits at each matrix position. Header slots go in dense arrays: one per
		/// header column, indexed by row, and one per header row, indexed by non-header column.
		/// Value slots are sparse: while building, each storage row collects column offsets and
		/// items; Build sorts and freezes them, and after that GetValueCell uses binary search.
		/// Values may only be set before Build and read after it.
		/// </summary>
		internal sealed class CrossTableCellMatrix : IDisposable
		{
			private readonly int rowCount;
			private readonly int colCount;
			private readonly CellRange valueCellRange;
			private readonly bool swapRowsAndColumns;

			// Header cells are stored in the row and col header arrays below.
			private readonly ChunkedArray<CrossTableHeaderCellItem>[] rowHeaders;
			private readonly ChunkedArray<CrossTableHeaderCellItem>[] columnHeaders;
			private readonly int headerColumnCount;
			private readonly int headerRowCount;

			// The rest of the cells are stored in these fields...
			private readonly IndexSet[] validCells;
			/// <summary>
			/// Build drops these builder lists; indexMapping and cellValues replace them.
			/// </summary>
			private List<int>[] indexMappingBuilders;
			private List<CrossTableValueCellItem>[] cellValuesBuilders;

			#region Value Cell storage after Build() have been called.

			private PageableList<int>[] indexMapping;
			private ChunkedList<CrossTableValueCellItem>[] cellValues;

			#endregion Value Cell storage after Build() have been called.

			private bool building;
			private DisposeTracker disposeTracker;

			public CrossTableCellMatrix(int rowCount, int colCount, int headerColumnCount, int headerRowCount, CellRange valueCells)
			{
				this.rowCount = rowCount;
				this.colCount = colCount;
				this.headerColumnCount = headerColumnCount;
				this.headerRowCount = headerRowCount;

				this.valueCellRange = valueCells;

				rowHeaders = new ChunkedArray<CrossTableHeaderCellItem>[headerColumnCount];
				for (int i = 0; i < headerColumnCount; i++)
				{
					rowHeaders[i] = new ChunkedArray<CrossTableHeaderCellItem>(default(CrossTableHeaderCellItem), rowCount);
				}

				columnHeaders = new ChunkedArray<CrossTableHeaderCellItem>[headerRowCount];
				for (int i = 0; i < headerRowCount; i++)
				{
					// Column header arrays hold only the non-header columns, hence the header
					// column offset on access.
					columnHeaders[i] = new ChunkedArray<CrossTableHeaderCellItem>(default(CrossTableHeaderCellItem), colCount - this.headerColumnCount);
				}

				// Use a transposed matrix for better memory footprint (if rows are less than columns)
				// in order to get rid of an empty list for each row without values
				rowCount -= headerRowCount;
				colCount -= headerColumnCount;
				// Storage is transposed when value rows outnumber value columns, so the outer
				// arrays are sized by the smaller count. GetStorageIndexes applies the same swap
				// on every access. Example: 1000 value rows by 3 value columns keeps 3 outer
				// entries of 1000 bits each.
				if (rowCount > colCount)
				{
					swapRowsAndColumns = true;
				}
				GetStorageIndexes(ref rowCount, ref colCount);
				validCells = new IndexSet[rowCount];
				indexMappingBuilders = new List<int>[rowCount];
				cellValuesBuilders = new List<CrossTableValueCellItem>[rowCount];
				for (int i = 0; i < rowCount; i++)
				{
					validCells[i] = new IndexSet(colCount, false);
					indexMappingBuilders[i] = new List<int>();
					cellValuesBuilders[i] = new List<CrossTableValueCellItem>();
				}
				building = true;
				disposeTracker = DisposeTrackerLog<CrossTableCellMatrix>.CreateDisposeTracker();
			}

			#region Properties

			internal int RowCount
			{
				get { return this.rowCount; }
			}

			internal int ColCount
			{
				get { return this.colCount; }
			}

			internal CellRange ValueCellRange
			{
				get { return this.valueCellRange; }
			}

			#endregion Properties

			#region Public Methods

			/// <summary>
			/// Header column slots take precedence over header row slots, so the top-left corner is
			/// stored in the row header arrays. A position outside both bands throws.
			/// </summary>
			public void SetHeader(int rowIndex, int colIndex, int hierarchyNodeIndex, CrossTableCell.Type headerCellType)
			{
				CrossTableHeaderCellItem headerCellItem = new CrossTableHeaderCellItem(hierarchyNodeIndex, headerCellType);
				if (colIndex < headerColumnCount)
				{
					rowHeaders[colIndex][rowIndex] = headerCellItem;
				}
				else if (rowIndex < headerRowCount)
				{
					columnHeaders[rowIndex][colIndex - headerColumnCount] = headerCellItem;
				}
				else
				{
					throw new ArgumentException("Not a header cell at row: " + rowIndex.ToString() + " column: " + colIndex.ToString());
				}
			}

			/// <summary>
			/// Reads the same slots that SetHeader writes; a slot never set returns the default
			/// item.
			/// </summary>
			public int GetHeader(int rowIndex, int colIndex, out CrossTableCell.Type headerCellType)
			{
				if (colIndex < headerColumnCount)
				{
					CrossTableHeaderCellItem headerCell = rowHeaders[colIndex][rowIndex];
					headerCellType = headerCell.HeaderCellType;
					return headerCell.HierarchyNodeIndex;
				}
				else if (rowIndex < headerRowCount)
				{
					CrossTableHeaderCellItem headerCell = columnHeaders[rowIndex][colIndex - headerColumnCount];
					headerCellType = headerCell.HeaderCellType;
					return headerCell.HierarchyNodeIndex;
				}
				throw new ArgumentException("Not a header cell at row: " + rowIndex.ToString() + " column: " + colIndex.ToString());
			}

			/// <summary>
			/// Records a value slot during the build phase. A header position, a call after Build
			/// and a second value for the same slot all throw.
			/// </summary>
			public void SetValueCell(int rowIndex, int colIndex, int dataViewRowIndex, int dataViewColumnIndex, byte dataViewIndex, bool isInteractive)
			{
				if (colIndex < headerColumnCount || rowIndex < headerRowCount)
				{
					throw new System.ArgumentException("Not a value cell at row: " + rowIndex.ToString() + " column: " + colIndex.ToString());
				}
				if (!building)
				{
					throw new System.InvalidOperationException("Attempt to set a value for CrossTableCellMatrix when not in build phase".FormatInvariant());
				}
				if (!IsEmpty(rowIndex, colIndex))
				{
					throw new System.InvalidOperationException("Attempt to set a duplicate value for CrossTableCellMatrix".FormatInvariant());
				}
				colIndex -= headerColumnCount;
				rowIndex -= headerRowCount;
				// Can occur if crash in datalayer or plot js execution incorrectly report CellType as
				// NumberDataValue when there is no value to report. Here we assume that its better to
				// discard the invalid row data, than to have a crash-loop in the client.
				if (dataViewRowIndex == -1 && dataViewColumnIndex == -1)
				{
					return;
				}
				// The offsets are made relative to the value area and swapped if storage is
				// transposed. The column offset goes into the row's list unsorted until Build.
				GetStorageIndexes(ref rowIndex, ref colIndex);
				validCells[rowIndex][colIndex] = true;
				cellValuesBuilders[rowIndex].Add(new CrossTableValueCellItem(dataViewRowIndex, dataViewColumnIndex, dataViewIndex, isInteractive));
				indexMappingBuilders[rowIndex].Add(colIndex);
			}

			/// <summary>
			/// Returns the data view row of a value slot, or -1 when it is empty; in that case the
			/// out values stay -1 and false.
			/// </summary>
			public int GetValueCell(int rowIndex, int colIndex, out int dataViewColumnIndex, out short dataViewIndex, out bool isInteractive)
			{
				dataViewColumnIndex = -1;
				dataViewIndex = -1;
				isInteractive = false;

				if (colIndex < headerColumnCount || rowIndex < headerRowCount)
				{
					throw new System.ArgumentException("Not a value cell at row: " + rowIndex.ToString() + " column: " + colIndex.ToString());
				}
				if (building)
				{
					throw new System.InvalidOperationException("Attempt to get a value from a CrossTableCellMatrix during build-phase");
				}
				if (IsEmpty(rowIndex, colIndex))
				{
					return -1;
				}
				colIndex -= headerColumnCount;
				rowIndex -= headerRowCount;
				GetStorageIndexes(ref rowIndex, ref colIndex);

				// Build sorted indexMapping, so a binary search finds the item's position in
				// cellValues.
				int index = FindIndex(colIndex, indexMapping[rowIndex]);
				var valueItem = cellValues[rowIndex][index];
				dataViewIndex = valueItem.DataViewIndex;
				dataViewColumnIndex = valueItem.DataViewColumnIndex;
				isInteractive = valueItem.IsInteractive;
				return valueItem.DataViewRowIndex;
			}

			/// <summary>
			/// Header positions count as not empty. A matrix with no value storage rows is empty
			/// everywhere.
			/// </summary>
			public bool IsEmpty(int rowIndex, int colIndex)
			{
				if (colIndex < headerColumnCount || rowIndex < headerRowCount)
				{
					return false;
				}
				colIndex -= headerColumnCount;
				rowIndex -= headerRowCount;
				GetStorageIndexes(ref rowIndex, ref colIndex);

				return validCells.Length == 0 || !validCells[rowIndex].HasIndex(colIndex);
			}

			/// <summary>
			/// A value row is a subtotal row when its last header column holds a totals row header.
			/// Without header columns, no row is.
			/// </summary>
			public bool IsSubtotalsRow(int rowIndex)
			{
				bool result = false;
				if (headerColumnCount > 0)
				{
					if (rowIndex >= valueCellRange.FirstRowIndex && rowIndex <= valueCellRange.LastRowIndex)
					{
						GetHeader(rowIndex, headerColumnCount - 1, out CrossTableCell.Type cellType);
						if (cellType == CrossTableCell.Type.TotalsRowHeader)
						{
							result = true;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Counts the header columns before the first totals row header. Example: RowHeader,
			/// TotalsRowHeader, TotalsRowHeader gives level 1.
			/// </summary>
			public int GetSubtotalHierarchyLevel(int rowIndex)
			{
				Robustness.Validate(IsSubtotalsRow(rowIndex), "Not a sub total");
				int level = 0;
				for (int i = 0; i < this.headerColumnCount; i++)
				{
					CrossTableCell.Type currentCellType;
					GetHeader(rowIndex, i, out currentCellType);
					if (currentCellType == CrossTableCell.Type.TotalsRowHeader)
					{
						break;
					}
					level++;
				}
				return level;
			}

			/// <summary>
			/// Runs only once; later calls return at once.
			/// </summary>
			public void Build()
			{
				if (!building)
				{
					return;
				}
				indexMapping = new PageableList<int>[indexMappingBuilders.Length];
				cellValues = new ChunkedList<CrossTableValueCellItem>[indexMappingBuilders.Length];
				for (int i = 0; i < indexMappingBuilders.Length; i++)
				{
					int[] indexMappingArray = indexMappingBuilders[i].ToArray();
					CrossTableValueCellItem[] cellValuesArray = cellValuesBuilders[i].ToArray();
					// Enable GC of the Lists
					indexMappingBuilders[i] = null;
					cellValuesBuilders[i] = null;
					// Sorts each row's column offsets and reorders the value items with them,
					// keeping both arrays aligned for FindIndex.
					Array.Sort(indexMappingArray, cellValuesArray);
					var list = new PageableList<int>(new PageableListSettings(), indexMappingArray);
					indexMapping[i] = list;
					list.SetReadOnly();
					cellValues[i] = new ChunkedList<CrossTableValueCellItem>(cellValuesArray);
				}
				indexMappingBuilders = null;
				cellValuesBuilders = null;
				building = false;
			}

			public ChunkedArray<CrossTableHeaderCellItem>[] GetRowHeaders()
			{
				return this.rowHeaders;
			}

			#endregion Public Methods

			#region Private Methods

			/// <summary>
			/// Binary search over the sorted column offsets of one storage row. It returns -1 when
			/// the value is absent.
			/// </summary>
			private static int FindIndex(int value, PageableList<int> valueList)
			{
				int lowerIndex = 0;
				int upperIndex = valueList.Count - 1;
				while (lowerIndex <= upperIndex)
				{
					int midIndex = (lowerIndex + upperIndex) / 2;
					int midValue = valueList[midIndex];
					if (value == midValue)
					{
						return midIndex;
					}
					if (value < midValue)
					{
						upperIndex = midIndex - 1;
					}
					else
					{
						lowerIndex = midIndex + 1;
					}
				}

				// This should not not be able to happen
				return -1;
			}

			private void GetStorageIndexes(ref int rowIndex, ref int colIndex)
			{
				if (this.swapRowsAndColumns)
				{
					int swapTemp = rowIndex;
					rowIndex = colIndex;
					colIndex = swapTemp;
				}
			}

			#endregion Private Methods

			/// <summary>
			/// Releases the paged index lists created by Build; a matrix that was never built has
			/// none.
			/// </summary>
			public void Dispose()
			{
				if (indexMapping != null)
				{
					foreach (var list in indexMapping)
					{
						if (list != null)
							list.Dispose();
					}
				}
				DisposeTracker.DisposeAndClear(ref disposeTracker);
			}
		}

		/// <summary>
		/// Utility delegate that allows the caller to handle visible value cells.
		/// </summary>
		/// <param name="row">Visible row index of value cell.</param>
		/// <param name="col">Visible column index of value cell.</param>
		/// <param name="dataViewRowIndex">data view index of cell</param>
		internal delegate void ValueCellInfoAction(int row, int col, int dataViewRowIndex);

        /// <summary>
        /// One-shot builder: the static Build creates it, fills the matrix and ranges from the
        /// plot's data views, hands the result to a CrossTableCellMapRtp and disposes it. Order
        /// inside BuildMap matters. Headers and every value, total and subtotal slot are set before
        /// cellMatrix.Build, and the top-N maps and shading flags are computed after it.
        /// </summary>
        internal sealed class CrossTableCellMapBuilder : IDisposable
        {
            private readonly CrossTablePlot plot;
            private CrossTableTopBottomMap topNColumnsMap;
            private CrossTableTopBottomMap topNRowsMap;
            private CrossTableCellMatrix cellMatrix;
            private CrossTableRowMapper colCategoryMap;
            private int colCount;
            private int grandTotalColumnCount;
            private CellRange rowHeaderRange;
            private int headerColumnCount;
            private int dataRowCount;
            private CrossTableRowMapper rowCategoryMap;
            private int rowCount;
            private int grandTotalRowCount;
            private CellRange columnHeaderRange;
            private int headerRowCount;
            private CellRange topLeftCornerRange;
            private CellRange valueCellRange;
            private readonly CrossTableDataViewMap dataViewMap;
            private DisposeTracker disposeTracker;
            /// <summary>
            /// Shading flags per matrix row; left null when shading is off or handled at the leaf
            /// level.
            /// </summary>
            private IndexSet oddCategories;

            #region Constructors
            private CrossTableCellMapBuilder(CrossTablePlot plot)
            {
                this.plot = plot;
                dataViewMap = new CrossTableDataViewMap(plot);
                disposeTracker = DisposeTrackerLog<CrossTableCellMapBuilder>.CreateDisposeTracker();
            }
            #endregion Constructors

            #region Internal methods

            /// <summary>
            /// Hands the matrix to the caller. Clearing the field means the builder's Dispose no
            /// longer disposes it, so the caller owns it from here on.
            /// </summary>
            internal CrossTableCellMatrix ExtractCellMatrix()
            {
                CrossTableCellMatrix matrix = cellMatrix;
                cellMatrix = null; // Prevent CellMatrix.Dispose.
                return matrix;
            }
            #endregion Internal methods

            #region Private methods
            /// <summary>
            /// Builds only when the plot has a view and there are no pending non-streaming messages
            /// and no awaited non-marking streaming data. Otherwise all counts stay 0 and the maps
            /// stay null.
            /// </summary>
            private void Build()
            {
                CrossTableTopBottomMap topMapRows = null, topMapCols = null;
                var plotDataView = plot.PlotDataModel.View;
                if (plotDataView != null)
                {
                    plotDataView.GetRowCount();
                    if (!plot.HasNonStreamingPlotMessages() && !plot.IsAwaitingNonMarkingStreamingData())
                        BuildMap(plotDataView, out topMapRows, out topMapCols);
                }
                topNRowsMap = topMapRows;
                topNColumnsMap = topMapCols;
            }
            #endregion Private methods

            #region Internal properties

            internal CrossTableRowMapper ColCategoryMap
            {
                get { return this.colCategoryMap; }
            }

            internal int ColCount
            {
                get { return this.colCount; }
            }

            internal int GrandTotalColumnCount
            {
                get { return this.grandTotalColumnCount; }
            }

            internal int HeaderColumnCount
            {
                get { return this.headerColumnCount; }
            }

            internal IndexSet OddCategories
            {
                get { return this.oddCategories; }
            }

            internal int DataRowCount
            {
                get { return this.dataRowCount; }
            }

            internal CrossTableRowMapper RowCategoryMap
            {
                get { return this.rowCategoryMap; }
            }

            internal int RowCount
            {
                get { return this.rowCount; }
            }

            internal int GrandTotalRowCount
            {
                get { return this.grandTotalRowCount; }
            }

            internal int HeaderRowCount
            {
                get { return this.headerRowCount; }
            }

            internal CrossTableTopBottomMap TopNColumnsMap
            {
                get { return this.topNColumnsMap; }
            }

            internal CrossTableTopBottomMap TopNRowsMap
            {
                get { return this.topNRowsMap; }
            }

            internal CellRange ValueCellRange
            {
                get { return this.valueCellRange; }
            }

            internal CellRange ColumnHeaderRange
            {
                get { return this.columnHeaderRange; }
            }

            internal CellRange RowHeaderRange
            {
                get { return this.rowHeaderRange; }
            }

            internal CellRange TopLeftCornerRange
            {
                get { return this.topLeftCornerRange; }
            }

            /// <summary>
            /// Returns the capacity, not the count, of the visible subtotal index set; BuildMap
            /// only tests whether it is above 0.
            /// </summary>
            private int RowSubTotalLevelCount
            {
                get
                {
                    int subtotalsCount = plot.ColumnSubtotals.Count;
                    return this.plot.ColumnSubtotals.GetVisibleSubtotalsIndexSet(plot.RowAxis.PlotExpression, this.plot.Data.DataTableReference, subtotalsCount).Capacity;
                }
            }
            #endregion Internal properties


            #region IDisposable Members

            /// <summary>
            /// Disposes the matrix unless ExtractCellMatrix has already taken it.
            /// </summary>
            public void Dispose()
            {
                if (cellMatrix != null)
                    cellMatrix.Dispose();
                cellMatrix = null;
                DisposeTracker.DisposeAndClear(ref disposeTracker);
            }
            #endregion
            #region Static methods

            /// <summary>
            /// The using block disposes the builder once CrossTableCellMapRtp has been constructed
            /// from it.
            /// </summary>
            internal static CrossTableCellMapRtp Build(CrossTablePlot plot)
            {
                using (var builder = new CrossTableCellMapBuilder(plot))
                {
                    builder.Build();
                    return new CrossTableCellMapRtp(builder);
                }
            }

            /// <summary>
            /// Reads one value per visible value row of a matrix column, for row sorting. Cells are
            /// grouped by the data view index they were stored under, and each group is read from
            /// its own view. Rows without a value get an item with a null value that still records
            /// the subtotal flag and level.
            /// </summary>
            internal static IList<DataValueItem> GetDataValuesForColumn(CrossTableIndexMapper rowIndexMapper, int matrixColumnIndex, CrossTablePlot plot, CrossTableCellMatrix cellMatrix)
            {
                var cursorMatches = new Dictionary<int, List<CrossCellPos>>();
                rowIndexMapper.ValueCellRange.ForEachRow((visibleRowIndex) =>
                {
                    int matrixRowIndex = rowIndexMapper.Map(visibleRowIndex);
                    if (matrixRowIndex == -1)
                    {
                        return;
                    }
                    bool isInteractive;
                    int dataViewRowIndex, dataViewColIndex;
                    short dataViewIndex;
                    dataViewRowIndex = cellMatrix.GetValueCell(matrixRowIndex, matrixColumnIndex, out dataViewColIndex, out dataViewIndex, out isInteractive);

                    if (dataViewRowIndex != -1)
                    {
                        if (!cursorMatches.ContainsKey(dataViewIndex))
                        {
                            cursorMatches.Add(dataViewIndex, new List<CrossCellPos>());
                        }
                        cursorMatches[dataViewIndex].Add(new CrossCellPos(dataViewRowIndex, dataViewColIndex, visibleRowIndex, matrixColumnIndex));
                    }
                });

                IList<DataValueItem> dataValues = GetDataValueItems(cursorMatches, plot, rowIndexMapper, cellMatrix, true);

                // The list is indexed relative to the first value row. Example: with value rows
                // starting at 3, slot 0 is visible row 3.
                for (int visibleRowRelative = 0; visibleRowRelative < dataValues.Count; visibleRowRelative++)
                {
                    int visibleRow = visibleRowRelative + rowIndexMapper.ValueCellRange.FirstRowIndex;
                    int matrixRow = rowIndexMapper.Map(visibleRow);
                    if (dataValues[visibleRowRelative] == null)
                    {
                        if (cellMatrix.IsSubtotalsRow(matrixRow))
                        {
                            dataValues[visibleRowRelative] = new DataValueItem(null, DataType.Undefined, visibleRow, true, cellMatrix.GetSubtotalHierarchyLevel(matrixRow));
                        }
                        else
                        {
                            dataValues[visibleRowRelative] = new DataValueItem(null, DataType.Undefined, visibleRow, false, 0);
                        }
                    }
                }
                return dataValues;
            }

            /// <summary>
            /// Row counterpart for column sorting, indexed by matrix column relative to the first
            /// value column. A dummy mapper over the value range stands in for the row mapper.
            /// </summary>
            internal static IList<DataValueItem> GetDataValuesForRow(CrossTablePlot plot, CrossTableCellMatrix cellMatrix, int matrixRowIndex)
            {
                var cursorMatches = new Dictionary<int, List<CrossCellPos>>();
                cellMatrix.ValueCellRange.ForEachColumn((matrixColIndex) =>
                {
                    int dataViewColIndex;
                    short dataViewIndex;
                    bool isInteractive;
                    int dataViewRowIndex = cellMatrix.GetValueCell(matrixRowIndex, matrixColIndex, out dataViewColIndex, out dataViewIndex, out isInteractive);
                    if (dataViewRowIndex != -1)
                    {
                        if (!cursorMatches.ContainsKey(dataViewIndex))
                        {
                            cursorMatches.Add(dataViewIndex, new List<CrossCellPos>());
                        }
                        cursorMatches[dataViewIndex].Add(new CrossCellPos(dataViewRowIndex, dataViewColIndex, matrixRowIndex, matrixColIndex));
                    }
                });
                IList<DataValueItem> dataValues = GetDataValueItems(cursorMatches, plot, CrossTableIndexMapper.CreateDummyMapper(cellMatrix.ValueCellRange), cellMatrix, false);
                // Every empty slot gets the row's subtotal flag and level.
                bool isSubtotalsRow = cellMatrix.IsSubtotalsRow(matrixRowIndex);
                int level = isSubtotalsRow ? cellMatrix.GetSubtotalHierarchyLevel(matrixRowIndex) : 0;

                for (int visibleColRelative = 0; visibleColRelative < dataValues.Count; visibleColRelative++)
                {
                    if (dataValues[visibleColRelative] == null)
                    {
                        int visibleCol = visibleColRelative + cellMatrix.ValueCellRange.FirstColumnIndex;
                        dataValues[visibleColRelative] = new DataValueItem(null, DataType.Undefined, visibleCol, isSubtotalsRow, level);
                    }
                }
                return dataValues;
            }

            private static IndexSet GetColumnSubTotalsIndexSet(CrossTablePlot plot)
            {
                int subtotalsCount = plot.ColumnSubtotals.Count;
                return plot.ColumnSubtotals.GetVisibleSubtotalsIndexSet(plot.RowAxis.PlotExpression, plot.Data.DataTableReference, subtotalsCount);
            }

            private static IList<IDataColumn> GetMeasureColumns(DataView2 dataView, List<int> expressionIndeces, string measureColumnName)
            {
                var result = new List<IDataColumn>();
                if (dataView == null)
                {
                    return result;
                }
                for (int i = 0; i < expressionIndeces.Count; i++)
                {
                    string measureColumn = PlotDataModel.GenerateColumnName(measureColumnName, expressionIndeces[i]);
                    result.Add(dataView.GetColumn(measureColumn));
                }
                return result;
            }

            /// <summary>
            /// The result has one slot per value row when getRowIndeces is set, or per value column
            /// otherwise. Each group is sorted by data view row before its view is read.
            /// </summary>
            private static IList<DataValueItem> GetDataValueItems(Dictionary<int, List<CrossCellPos>> cellPosLists,
                CrossTablePlot plot, CrossTableIndexMapper rowIndexMapper, CrossTableCellMatrix cellMatrix, bool getRowIndeces)
            {
                int count = getRowIndeces ? rowIndexMapper.ValueCellRange.RowCount : rowIndexMapper.ValueCellRange.ColumnCount;
                int index = getRowIndeces ? rowIndexMapper.ValueCellRange.FirstRowIndex : rowIndexMapper.ValueCellRange.FirstColumnIndex;
                var dataValues = new ChunkedArray<DataValueItem>(null, count);
                foreach (KeyValuePair<int, List<CrossCellPos>> next in cellPosLists)
                {
                    List<CrossCellPos> positionList = next.Value;
                    int dataViewIndex = next.Key;
                    positionList.Sort((a, b) => a.DataViewRowIndex - b.DataViewRowIndex);
                    GetDataValues(dataValues, plot, rowIndexMapper, cellMatrix, dataViewIndex, positionList, index, getRowIndeces);
                }
                return dataValues;
            }

            /// <summary>
            /// Reads measure values for one view's positions. For a totals view only the parts
            /// configured for its calculation mode are read; otherwise every measure is. A
            /// position's stored column index picks the cursor, and the value goes into the slot at
            /// row or column minus startIndex.
            /// </summary>
            private static void GetDataValues(IList<DataValueItem> dataValues, CrossTablePlot plot, CrossTableIndexMapper rowIndexMapper,
                CrossTableCellMatrix cellMatrix, int dataViewIndex, IList<CrossCellPos> cellPositions, int startIndex, bool getRowIndeces)
            {
                var dataViewMap = new CrossTableDataViewMap(plot);
                var dataView = dataViewMap.GetDataView(plot, dataViewIndex);
                if (dataView == null)
                {
                    return;
                }
                var mask = new IndexSet(dataView.GetRowCount(), false);
                foreach (CrossCellPos iter in cellPositions)
                {
                    mask.AddIndex(iter.DataViewRowIndex);
                }

                int expressionCount = plot.MeasureAxis.PlotExpression.AxisExpressions.Count;

                List<int> partIndeces;
                if (dataViewMap.IsTotalsViewIndex(dataViewIndex))
                {
                    CrossTableTotals.CalculationMode calculationMode = dataViewMap.GetTotalsCalculationMode(dataViewIndex);
                    partIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);
                    expressionCount = partIndeces.Count;
                }
                else
                {
                    partIndeces = new List<int>(expressionCount);
                    for (int i = 0; i < expressionCount; i++)
                    {
                        partIndeces.Add(i);
                    }
                }
                if (expressionCount == 0)
                {
                    return;
                }

                var rowBuilder = new DataRowCursorBuilder(dataView);
                rowBuilder.Where(mask);
                var rowIndexCursor = rowBuilder.CreateRowIndex();
                var measureColumns = new IDataColumn[expressionCount];
                IDataRowCompatibleCursor[] measureCursors = new IDataRowCompatibleCursor[expressionCount];
                var columns = GetMeasureColumns(dataView, partIndeces, plot.MeasureAxis.Name);

                for (int i = 0; i < expressionCount; i++)
                {
                    var dataColumn = columns[i];
                    measureColumns[i] = dataColumn;
                    measureCursors[i] = rowBuilder.Create(dataColumn);
                }

                int index = 0;
                using (DataRowCursor2 cursor = rowBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        int currentRow = rowIndexCursor.CurrentValue;
                        var cellPos = cellPositions[index];
                        while (currentRow == cellPos.DataViewRowIndex)
                        {
                            bool isSubtotals = dataViewMap.IsSubtotalsViewIndex(dataViewIndex);
                            int visibleRow = rowIndexMapper.Map(cellPos.Row);
                            int subtotalLevel = isSubtotals ? cellMatrix.GetSubtotalHierarchyLevel(visibleRow) : 0;

                            DataValue dataValue = measureCursors[cellPos.DataViewColumnIndex].CurrentDataValueDoNotUse;
                            // Values that are not valid are stored as null.
                            object measureValue = dataValue.HasValidValue ? dataValue.ValidValue : null;
                            int dataValuesIndex = getRowIndeces ? cellPos.Row : cellPos.Col;

                            dataValues[dataValuesIndex - startIndex] = new DataValueItem(measureValue, dataValue.DataType, dataValuesIndex, isSubtotals, subtotalLevel);
                            index++;
                            if (index >= cellPositions.Count)
                            {
                                break;
                            }
                            cellPos = cellPositions[index];
                        }
                    }
                }
            }

            #endregion Static methods

            #region Private methods

            /// <summary>
            /// Zero unless row grand totals are shown and there are column categories. Then it is
            /// one per measure when there are several measures and the column axis has a
            /// column-names level, and otherwise one, or zero with no measure. Example: 3 measures
            /// with a column-names level on columns give 3.
            /// </summary>
            private int GetGrandTotalColumnCount()
            {
                int grandTotalColumnCount = 0;

                if (plot.ShowRowGrandTotal && colCategoryMap.CategoryCount > 0)
                {
                    if (plot.MeasureAxis.PlotExpression.AxisExpressions.Count > 1
                        && plot.ColumnDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel())
                    {
                        grandTotalColumnCount = plot.MeasureAxis.PlotExpression.AxisExpressions.Count;
                    }
                    else
                    {
                        grandTotalColumnCount = plot.MeasureAxis.PlotExpression.IsEmpty ? 0 : 1;
                    }
                }
                return grandTotalColumnCount;
            }

            /// <summary>
            /// Mirror of GetGrandTotalColumnCount for grand total rows, driven by the column grand
            /// total setting and the row axis.
            /// </summary>
            private int GetGrandTotalRowCount()
            {
                int grandTotalRowCount = 0;
                if (plot.ShowColumnGrandTotal && rowCategoryMap.CategoryCount > 0)
                {
                    if (plot.MeasureAxis.PlotExpression.AxisExpressions.Count > 1
                        && plot.RowDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel())
                    {
                        grandTotalRowCount = plot.MeasureAxis.PlotExpression.AxisExpressions.Count;
                    }
                    else
                    {
                        grandTotalRowCount = plot.MeasureAxis.PlotExpression.IsEmpty ? 0 : 1;
                    }
                }
                return grandTotalRowCount;
            }

            /// <summary>
            /// Marks the header cells associated with the given subtotal leaf, for all levels.
            /// </summary>
            /// <param name="leaf">The subtotal node.</param>
            /// <param name="rowIndex">The matrix row of the subtotal.</param>
            /// <param name="colIndex">The last row header column.</param>
            private void AddSubtotalHeaderCells(int leaf, int rowIndex, int colIndex)
            {
                var sub = leaf;
                int rowLevelCount = rowCategoryMap.LevelCount;

                int parentLevelCount = 0;
                cellMatrix.SetHeader(rowIndex, colIndex, leaf, CrossTableCell.Type.TotalsRowHeader);
                // Counts the nodes from the leaf up to the root, the leaf included. Example: with
                // three row levels and a leaf whose parent is a root node, the count is 2. One
                // blank totals header then sits left of the subtotal cell, and the parent fills
                // the first column.
                while (sub != -1)
                {
                    sub = rowCategoryMap.GetParent(sub);
                    parentLevelCount++;
                }

                int blankHeaderCount = rowLevelCount - parentLevelCount;
                for (int i = 1; i <= blankHeaderCount; i++)
                {
                    cellMatrix.SetHeader(rowIndex, colIndex - i, leaf, CrossTableCell.Type.TotalsRowHeader);
                }

                sub = leaf;
                for (int leftindex = blankHeaderCount + 1; leftindex < rowLevelCount; leftindex++)
                {
                    sub = rowCategoryMap.GetParent(sub);
                    cellMatrix.SetHeader(rowIndex, colIndex - leftindex, sub, CrossTableCell.Type.RowHeader);
                }
            }

            /// <summary>
            /// Example of the sizes: 4 column categories on 1 level, 5 row categories on 2 levels,
            /// 1 grand total each way and a non-empty column axis. This gives 7 columns (4 + 2 + 1)
            /// and 7 rows (5 + 1 + 1), with values starting at row 1, column 2.
            /// </summary>
            private void BuildMap(DataView2 plotView, out CrossTableTopBottomMap rowMap, out CrossTableTopBottomMap colMap)
            {
                using (Timing.BeginBlock("CrossTableCellMap.BuildMap"))
                {
                    dataRowCount = plotView.GetRowCount();

                    // Column categories get an empty subtotal set; only the rows carry subtotal
                    // nodes.
                    colCategoryMap = new CrossTableRowMapper(plot.ColumnDataAxis.Categorical.RowMapper, new IndexSet(),
                        plot.ColumnSubtotalsLayout, plot.ColumnDataAxis.PlotExpressionParsed, plot.MeasureAxis.PlotExpression);
                    rowCategoryMap = new CrossTableRowMapper(plot.RowDataAxis.Categorical.RowMapper, GetColumnSubTotalsIndexSet(plot), plot.ColumnSubtotalsLayout,
                        plot.RowDataAxis.PlotExpressionParsed, plot.MeasureAxis.PlotExpression);

                    grandTotalRowCount = GetGrandTotalRowCount();
                    grandTotalColumnCount = GetGrandTotalColumnCount();
                    IndexSet colCategories = colCategoryMap.CategoryNodes;
                    IndexSet rowCategories = rowCategoryMap.CategoryNodes;
                    
                    // An empty column axis still gets one header row, for measure labels.
                    int addHeaderRow = plot.ColumnDataAxis.PlotExpressionParsed.IsEmpty ? 1 : 0;

                    colCount = colCategories.Count + rowCategoryMap.LevelCount + grandTotalColumnCount;
                    rowCount = rowCategories.Count + colCategoryMap.LevelCount + grandTotalRowCount + addHeaderRow;
                    headerRowCount = colCategoryMap.LevelCount + addHeaderRow;
                    // RowLevelCount is the same as the number of levels in the hierarchy
                    headerColumnCount = rowCategoryMap.LevelCount;

                    // The value area starts after the header rows and header columns; its width is
                    // the number of column categories and its height the number of row categories.
                    valueCellRange = CellRange.FromRowColWidthHeight(colCategoryMap.LevelCount + addHeaderRow, rowCategoryMap.LevelCount, colCategories.Count, rowCategories.Count);

                    cellMatrix = new CrossTableCellMatrix(rowCount, colCount, headerColumnCount, headerRowCount, valueCellRange);
                    columnHeaderRange = CellRange.FromRowColWidthHeight(0, valueCellRange.FirstColumnIndex, valueCellRange.ColumnCount, colCategoryMap.LevelCount + addHeaderRow);
                    rowHeaderRange = CellRange.FromRowColWidthHeight(valueCellRange.FirstRowIndex, 0, rowCategoryMap.LevelCount, valueCellRange.RowCount);
                    topLeftCornerRange = CellRange.FromRowColWidthHeight(0, 0, rowCategoryMap.LevelCount, colCategoryMap.LevelCount + addHeaderRow);

                    PopulateTopLeftCorner(topLeftCornerRange);
                    PopulateColumnHeaderCells(addHeaderRow > 0);
                    PopulateRowHeaderCells();


                    // Value, subtotal and grand total slots are read only from a data table that
                    // is external or has rows; headers are laid out either way.
                    bool dataTableCanHaveCategoriesBeforeValueIsAdded = plot.Data.DataTableReference != null &&
                        (plot.Data.DataTableReference.IsExternal || plot.Data.DataTableReference.RowCount > 0);


                    if (dataTableCanHaveCategoriesBeforeValueIsAdded && !valueCellRange.IsEmpty)
                        PopulateValueCellIndeces(plot.PlotDataModel.View);
                            

                    PopulateGrandTotals();

                    if (this.RowSubTotalLevelCount > 0 && dataTableCanHaveCategoriesBeforeValueIsAdded)
                    {
                        PopulateSubTotals(CrossTableTotals.CalculationMode.UnderlyingRowValues);
                        PopulateSubTotals(CrossTableTotals.CalculationMode.SumOfCellValues);
                    }
                    // Every SetValueCell call must happen before this point. From here on
                    // GetValueCell works and SetValueCell throws.
                    cellMatrix.Build();

                    // The top-N maps may shrink rowCount, colCount and the ranges, so they run
                    // after the full matrix has been laid out.
                    BuildTopBottomMaps(out rowMap, out colMap);
                    PopulateOddCategories();
                }
            }

            /// <summary>
            /// Walks the value rows and flips the shading flag each time the node at the shading
            /// column changes. Totals rows are skipped and stay unshaded. Example: nodes A, A, B, C
            /// give shaded, shaded, unshaded, shaded.
            /// </summary>
            private void PopulateOddCategories()
            {
                int stripedLevel = CrossTableCellMap.GetStripedLevelHierarchy();
                if (stripedLevel < 0)
                    return;
                if (stripedLevel == headerColumnCount - 1)
                    return; // Leaf alternating already handled

                oddCategories = new IndexSet(cellMatrix.RowCount, false);
                int currentNode = -1;
                bool oddNode = false;
                for (int row = cellMatrix.ValueCellRange.FirstRowIndex; row <= cellMatrix.ValueCellRange.LastRowIndex; row++)
                {
                    CrossTableCell.Type cellType;
                    int node = cellMatrix.GetHeader(row, stripedLevel, out cellType);
                    if (cellType == CrossTableCell.Type.TotalsRowHeader)
                    {
                        oddCategories[row] = false; // No striping for totals
                        continue;
                    }

                    if (node != currentNode)
                    {
                        currentNode = node;
                        oddNode = !oddNode;
                    }
                    oddCategories[row] = oddNode;
                }
            }

            /// <summary>
            /// Each map lists, in visible order, the matrix indices to show: the header indices,
            /// then the entries PopulateMap keeps, then the grand totals. The value count is the
            /// map length minus these fixed entries, and the ranges are rebuilt from it.
            /// </summary>
            private void BuildTopBottomMaps(out CrossTableTopBottomMap rowMap, out CrossTableTopBottomMap columnMap)
            {
                rowMap = null;
                columnMap = null;

                if (!plot.ShowTopNRows && !plot.ShowTopNColumns)
                {
                    return;
                }

                // The header offsets handed to the top-bottom maps are zero when the view has no
                // rows.
                int extraCols = dataRowCount > 0 ? headerRowCount : 0;
                int extraRows = dataRowCount > 0 ? headerColumnCount : 0;

                int columnCount = valueCellRange.ColumnCount;
                if (plot.ShowTopNColumns)
                {
                    int[] hiddenColumnCount;
                    List<int> map = GetTopBottomColumnMap(out hiddenColumnCount);
                    colCount = map.Count;
                    // Example: a map of 12 entries with 2 header columns and 1 grand total column
                    // leaves 9 value columns.
                    columnCount = map.Count - rowCategoryMap.LevelCount - grandTotalColumnCount;
                    columnMap = new CrossTableTopBottomMap(new ReadOnlyCollection<int>(map), extraCols, extraRows, hiddenColumnCount);
                }

                // based on topN columns or original column number
                int rowCount = valueCellRange.RowCount;
                int addHeaderRow = plot.ColumnDataAxis.PlotExpressionParsed.IsEmpty ? 1 : 0;

                if (plot.ShowTopNRows)
                {
                    int[] hiddenRowCount;
                    List<int> map = GetTopBottomRowMap(addHeaderRow, out hiddenRowCount);
                    this.rowCount = map.Count;
                    rowCount = map.Count - colCategoryMap.LevelCount - addHeaderRow - grandTotalRowCount;
                    rowMap = new CrossTableTopBottomMap(new ReadOnlyCollection<int>(map), extraCols, extraRows, hiddenRowCount);
                }

                valueCellRange = CellRange.FromRowColWidthHeight(colCategoryMap.LevelCount + addHeaderRow, rowCategoryMap.LevelCount, columnCount, rowCount);
                columnHeaderRange = CellRange.FromRowColWidthHeight(0, valueCellRange.FirstColumnIndex, valueCellRange.ColumnCount, colCategoryMap.LevelCount + addHeaderRow);
                rowHeaderRange = CellRange.FromRowColWidthHeight(valueCellRange.FirstRowIndex, 0, rowCategoryMap.LevelCount, valueCellRange.RowCount);
            }

            /// <summary>
            /// Runs query against the total and main views and returns the integers from its first
            /// result column, as a set sized to the total view's rows. With no data table the set
            /// is empty.
            /// </summary>
            private IndexSet CreateIndexsetFromJoinQuery(DataView2 totalView, DataView2WithHierarchies mainView, string query)
            {
                var dataTable = plot.Data.DataTableReference;
                var rowCount = totalView.GetRowCount();
                if (dataTable == null)
                {
                    return new IndexSet(totalView.GetRowCount(), false);
                }

                var methodRegistry = totalView.Context.GetService<GlobalMethodRegistry>();
                var propertyRegistry = totalView.Context.GetService<IDataPropertyRegistry>();
                var cxxSession = totalView.Context.GetService<CxxSession>();

                var qualifiedTypeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, cxxSession);
                qualifiedTypeCheckContext.Add(totalView);
                qualifiedTypeCheckContext.Add(mainView);

                var indexBuilder = new IndexSetBuilder(rowCount);
                var metadataBuilder = new Elteno.Dxp.Data.Hub.MetadataBuilder(propertyRegistry);
                metadataBuilder.Add(totalView);
                metadataBuilder.Add(mainView);
                using (var dataCursor = new DataRowCursor2(query, qualifiedTypeCheckContext, metadataBuilder.Build(), dataTable.Name))
                {
                    var firstValueCursor = (IDataRowCompatibleCursor<int>)dataCursor.Cursors[0];
                    while (dataCursor.MoveNext())
                    {
                        indexBuilder.AddIndex(firstValueCursor.CurrentValue);
                    }
                }
                return indexBuilder.Build();
            }

            /// <summary>
            /// Keeps only the subtotal rows whose row index columns match some row of the main
            /// view, joining level by level. With no filter rules, no main view or a missing
            /// hierarchy, every row is kept. The column names carry the level number except for the
            /// last level. Example: three levels use Rows_Index0, Rows_Index1 and Rows_Index.
            /// </summary>
            private IndexSet GetSubTotalRowsFilteredRows(DataView2 subTotalView, CxxDataHierarchy subTotalHierarchy, CxxDataHierarchy rowHierarchy)
            {
                if (!plot.HasFilterRules || plot.PlotDataModel.View == null || subTotalHierarchy == null || rowHierarchy == null)
                {
                    return new IndexSet(subTotalView.GetRowCount(), true);
                }
                DataView2WithHierarchies mainView = plot.PlotDataModel.View;

                string viewName = ExpressionUtilities.EscapeIdentifier(mainView.Name);
                string subTotalViewName = ExpressionUtilities.EscapeIdentifier(subTotalView.Name);
                string selectColumnSubTotal = string.Empty, selectColumnMain = string.Empty, whereClause = string.Empty;
                var selectClauseBuilder = new System.Text.StringBuilder();
                var selectClauseMainBuilder = new System.Text.StringBuilder();
                var whereClauseBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < subTotalHierarchy.LevelCount; i++)
                {
                    // Each side drops the suffix for its own last level, so the two hierarchies
                    // are matched by level index.
                    string leafIndexColumnName = ExpressionUtilities.EscapeIdentifier("Rows_Index" + (i != subTotalHierarchy.LevelCount - 1 ? i.ToString() : string.Empty));
                    string leafIndexColumnNameMain = ExpressionUtilities.EscapeIdentifier("Rows_Index" + (i != rowHierarchy.LevelCount - 1 ? i.ToString() : string.Empty));
                    selectClauseBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}.{2} AS {2}", selectColumnSubTotal, subTotalViewName, leafIndexColumnName);
                    selectClauseMainBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}.{2} AS {2}", selectColumnSubTotal, viewName, leafIndexColumnNameMain);
                    selectColumnSubTotal = ", ";
                    whereClauseBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}.{2} <=> {3}.{4}", whereClause, subTotalViewName, leafIndexColumnName, viewName, leafIndexColumnNameMain);
                    whereClause = " AND ";
                }
                string joinQuery = Localization.FormatInvariant("SELECT {1}.[RowId] AS [RowId] FROM ((SELECT _InternalRowIndex() AS [RowId], {2}" +
                    "        from {1}) as {1}" +
                    "       inner join" +
                    "        (select {3}" +
                    "         from {0}) as {0}" +
                    "       on {4})", viewName, subTotalViewName, selectClauseBuilder, selectClauseMainBuilder, whereClauseBuilder);

                return CreateIndexsetFromJoinQuery(subTotalView, mainView, joinQuery);
            }

            /// <summary>
            /// Header columns map to themselves. PopulateMap then appends the kept value columns
            /// and returns the hidden counts, and the grand total columns follow the last value
            /// column.
            /// </summary>
            private List<int> GetTopBottomColumnMap(out int[] hiddenColumnCount)
            {
                List<int> map = new List<int>();
                for (int i = 0; i < rowCategoryMap.LevelCount; i++)
                {
                    map.Add(i);
                }
                hiddenColumnCount = CrossTableTopBottomMap.PopulateMap(map, cellMatrix.ValueCellRange.FirstColumnIndex,
                        colCategoryMap, plot.TopNColumnCount, plot.IndicateHiddenColumns, 0);
                if (this.grandTotalColumnCount > 0)
                {
                    for (int i = 0; i < grandTotalColumnCount; i++)
                    {
                        map.Add(cellMatrix.ValueCellRange.LastColumnIndex + 1 + i);
                    }
                }
                return map;
            }

            /// <summary>
            /// Header rows come first, including the extra header row. The visible subtotal count
            /// goes to PopulateMap, and the grand total rows follow the last value row.
            /// </summary>
            private List<int> GetTopBottomRowMap(int addHeaderRow, out int[] hiddenRowCount)
            {
                var map = new List<int>();
                // Add header rows...
                for (int i = 0; i < colCategoryMap.LevelCount + addHeaderRow; i++)
                {
                    map.Add(i);
                }

                // when not showing distinct add the subtotal rows (for case N)
                int visibleSubtotalsCount = plot.ColumnSubtotals.GetVisibleSubtotalsCount();
                hiddenRowCount = CrossTableTopBottomMap.PopulateMap(map, cellMatrix.ValueCellRange.FirstRowIndex, rowCategoryMap,
                        plot.TopNRowCount, plot.ShowHiddenRows, visibleSubtotalsCount);

                if (this.grandTotalRowCount > 0)
                {
                    for (int i = 0; i < grandTotalRowCount; i++)
                    {
                        map.Add(cellMatrix.ValueCellRange.LastRowIndex + 1 + i);
                    }
                }
                return map;
            }

            /// <summary>
            /// Keeps the total view rows whose leaf node index on the given axis appears in the
            /// main view. All rows are kept when there are no filter rules or no main view.
            /// </summary>
            private IndexSet GetTotalFilteredRows(DataView2 totalView, bool columns)
            {
                string viewName = columns ? "Columns" : "Rows";
                if (!plot.HasFilterRules || plot.PlotDataModel.View == null)
                {
                    return new IndexSet(totalView.GetRowCount(), true);
                }

                DataView2WithHierarchies mainView = plot.PlotDataModel.View;
                string joinQuery = Localization.FormatInvariant("SELECT {1}.[RowId] AS [RowId] FROM ((SELECT _InternalRowIndex() AS [RowId], {1}.[{2}LeafNodeIndex] AS [LeafInd]" +
                    "        from {1}) as {1}" +
                    "       inner join" +
                    "        (select {0}.[{2}LeafNodeIndex] AS [LeafInd]" +
                    "        from {0}) as {0}" +
                    "       on {1}.[LeafInd] <=> {0}.[LeafInd])", ExpressionUtilities.EscapeIdentifier(mainView.Name), ExpressionUtilities.EscapeIdentifier(totalView.Name), viewName);

                return CreateIndexsetFromJoinQuery(totalView, mainView, joinQuery);
            }

            /// <summary>
            /// Writes one matrix row per row category node, in node order. The node goes in the
            /// last header column and each ancestor one column further left, stopping at the root.
            /// Subtotal nodes use AddSubtotalHeaderCells instead.
            /// </summary>
            private void PopulateRowHeaderCells()
            {
                using (Timing.BeginBlock("CrossTableCellMap.PopulateColHeaderCells"))
                {
                    int localRowHeaderLevel = rowCategoryMap.LevelCount;
                    int rowIndex = rowHeaderRange.FirstRowIndex;
                    int colIndex = rowHeaderRange.LastColumnIndex;

                    if (localRowHeaderLevel > 0)
                    {
                        foreach (int index in rowCategoryMap.CategoryNodes)
                        {
                            int current = index;

                            if (rowCategoryMap.IsSubTotalNode(index))
                            {
                                AddSubtotalHeaderCells(index, rowIndex, colIndex);
                            }
                            else
                            {
                                cellMatrix.SetHeader(rowIndex, colIndex, index, CrossTableCell.Type.RowHeader);
                                for (int level = 1; level < localRowHeaderLevel; level++)
                                {
                                    current = rowCategoryMap.GetParent(current);
                                    if (current == -1)
                                    {
                                        break;
                                    }
                                    cellMatrix.SetHeader(rowIndex, colIndex - level, current, CrossTableCell.Type.RowHeader);
                                }
                            }

                            ProgressService.CurrentProgress.CheckCancel();
                            rowIndex++;
                        }
                    }
                }
            }

            /// <summary>
            /// Fills the corner below and to the right of the value area. Without a column-names
            /// level it sets one cell at the corner. With column names on columns it sets one cell
            /// per measure part along that row; with them on rows, one per part down that column,
            /// skipping slots already set.
            /// </summary>
            private void PopulateGrandGrandTotalIndeces(CrossTableTotals.CalculationMode calculationMode)
            {
                using (Timing.BeginBlock("CrossTableCellMap.PopulateGrandGrandTotals"))
                {
                    byte dataViewIndex = dataViewMap.GetGrandGrandTotalViewIndex(calculationMode);
                    DataView2 dataView = dataViewMap.GetDataView(plot, dataViewIndex);
                    List<int> partIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);

                    bool rowHeaderContainsColumnNames = plot.RowAxis.PlotExpression.ContainsColumnNamesLevel();
                    bool columnsHeaderContainsColumnNames = plot.ColumnDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel();
                    bool hasColumnNamesLevel = columnsHeaderContainsColumnNames || rowHeaderContainsColumnNames;

                    if (dataView == null || cellMatrix.ValueCellRange.IsEmpty || partIndeces.Count == 0)
                    {
                        return;
                    }
                    if (!hasColumnNamesLevel && !plot.MeasureAxis.PlotExpression.IsEmpty)
                    {
                        // Each corner cell points at data view row 0 of the grand-grand view, with
                        // its part's position as the stored column position.
                        cellMatrix.SetValueCell(cellMatrix.ValueCellRange.FirstRowIndex + cellMatrix.ValueCellRange.RowCount,
                            cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount, 0, 0, dataViewIndex, false);
                    }
                    if (columnsHeaderContainsColumnNames)
                    {
                        for (int row = 0; row < partIndeces.Count; row++)
                        {
                            int partIndex = partIndeces[row];
                            cellMatrix.SetValueCell(cellMatrix.ValueCellRange.FirstRowIndex + cellMatrix.ValueCellRange.RowCount,
                                cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount + partIndex, 0, row, dataViewIndex, false);
                        }
                    }
                    if (rowHeaderContainsColumnNames)
                    {
                        for (int col = 0; col < partIndeces.Count; col++)
                        {
                            int partIndex = partIndeces[col];
                            int row = cellMatrix.ValueCellRange.FirstRowIndex + cellMatrix.ValueCellRange.RowCount + partIndex;
                            int column = cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount;
                            // SetValueCell throws on a duplicate. When both axes carry column
                            // names, the columns pass has already set the slot for part 0.
                            if (cellMatrix.IsEmpty(row, column))
                            {
                                cellMatrix.SetValueCell(row, column, 0, col, dataViewIndex, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Fills the grand total column cells of subtotal rows for one level. Each view row is
            /// mapped to a value row by a subtotal category cursor, or by a value category cursor
            /// when the level is -1. The column is the grand total column for the part, or the
            /// first grand total column when the row axis carries column names.
            /// </summary>
            private void PopulateGrandSubTotalColumns(CrossTableTotals.CalculationMode calculationMode, int subtotalLevel)
            {
                byte dataViewIndex = dataViewMap.GrandSubtotalsDataViewIndex(subtotalLevel, calculationMode);
                DataView2 dataView = dataViewMap.GetDataView(plot, dataViewIndex);
                List<int> expressionPartIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);
                if (dataView == null || expressionPartIndeces.Count == 0)
                {
                    return;
                }
                CategoricalRowMapper subTotalCategoricalRowMapper = CreateSubTotalsCategoricalRowMapper(dataView);
                if (grandTotalColumnCount <= 0 || expressionPartIndeces.Count <= 0)
                {
                    return;
                }
                bool dataRowsContainsColumnNamesLevel = plot.RowAxis.PlotExpression.AxisExpressions.Any(e => e.IsColumnNamesLevel);
                var builder = new DataRowCursorBuilder(dataView);
                var rowCursor = builder.CreateRowIndex();
                var columnMapper = new IDataRowCompatibleCursor<int>[expressionPartIndeces.Count];
                for (int j = 0; j < expressionPartIndeces.Count; j++)
                {
                    int columnIndex = expressionPartIndeces[j];

                    if (subtotalLevel == -1)
                        columnMapper[j] = rowCategoryMap.CreateValueCategoriesCursor(builder, subTotalCategoricalRowMapper, columnIndex);
                    else
                        columnMapper[j] = this.rowCategoryMap.CreateSubTotalCategoriesCursor(builder, subTotalCategoricalRowMapper, columnIndex, subtotalLevel);
                }
                using (DataRowCursor2 cursor = builder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        for (int i = 0; i < expressionPartIndeces.Count; i++)
                        {
                            if (columnMapper[i].CurrentValue != -1)
                            {
                                int row, column;
                                if (dataRowsContainsColumnNamesLevel)
                                {
                                    row = columnMapper[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                    column = cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount;
                                }
                                else
                                {
                                    int partIndex = expressionPartIndeces[i];
                                    row = columnMapper[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                    column = partIndex + cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount;
                                }
                                // The stored column position is the loop position i, which
                                // GetTotalCells uses to pick among the parts of this calculation
                                // mode.
                                cellMatrix.SetValueCell(row, column, rowCursor.CurrentValue, i, dataViewIndex, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Fills row grand total cells, the extra columns, from one view. Each view row is
            /// placed at the value row its category cursor reports, in the grand total column of
            /// its part, or in the first grand total column when the row axis carries column names.
            /// </summary>
            private void PopulateRowGrandTotalIndeces(byte dataViewIndex, CategoricalRowMapper grandTotalMapper, int subtotalLevel, List<int> expressionPartIndeces)
            {
                DataView2 dataView = dataViewMap.GetDataView(plot, dataViewIndex);
                if (grandTotalColumnCount <= 0 || dataView == null)
                {
                    return;
                }

                bool dataRowsContainsColumnNamesLevel =
                    plot.RowAxis.PlotExpression.AxisExpressions.Any(e => e.IsColumnNamesLevel);

                var builder = new DataRowCursorBuilder(dataView);
                var rowCursor = builder.CreateRowIndex();
                var columnMapper = new IDataRowCompatibleCursor<int>[expressionPartIndeces.Count];
                for (int j = 0; j < expressionPartIndeces.Count; j++)
                {
                    int index = expressionPartIndeces[j];
                    if (subtotalLevel == -1)
                        columnMapper[j] = rowCategoryMap.CreateValueCategoriesCursor(builder, grandTotalMapper, index);
                    else
                        columnMapper[j] = rowCategoryMap.CreateSubTotalCategoriesCursor(builder, grandTotalMapper, index, subtotalLevel);
                }
                using (DataRowCursor2 cursor = builder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        for (int i = 0; i < expressionPartIndeces.Count; i++)
                        {
                            if (columnMapper[i].CurrentValue != -1)
                            {
                                int row, column;
                                if (dataRowsContainsColumnNamesLevel)
                                {
                                    row = columnMapper[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                    column = cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount;
                                }
                                else
                                {
                                    var index = expressionPartIndeces[i];
                                    row = columnMapper[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                    column = index + cellMatrix.ValueCellRange.FirstColumnIndex + cellMatrix.ValueCellRange.ColumnCount;
                                }
                                var id = rowCursor.CurrentValue;
                                cellMatrix.SetValueCell(row, column, id, i, dataViewIndex, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Grand total row headers span every row header column, and grand total column headers
            /// every column header row. Each uses the grand total's index as its node id, so
            /// BelongsToSameRange merges them across the band.
            /// </summary>
            private void PopulateGrandTotalHeaders()
            {
                for (int i = 0; i < grandTotalRowCount; i++)
                {
                    int current = i;
                    rowHeaderRange.ForEachColumn((col) =>
                    {
                        cellMatrix.SetHeader(
                            rowHeaderRange.FirstRowIndex + rowHeaderRange.RowCount + current,
                            col, current, CrossTableCell.Type.TotalsRowHeader);
                    });
                }
                for (int i = 0; i < grandTotalColumnCount; i++)
                {
                    int current = i;
                    columnHeaderRange.ForEachRow((row) =>
                    {
                        cellMatrix.SetHeader(row, columnHeaderRange.FirstColumnIndex + columnHeaderRange.ColumnCount + current, current,
                            CrossTableCell.Type.TotalsColumnHeader);
                    });
                }
            }

            /// <summary>
            /// Builds a row mapper over a totals view from its Columns or Rows hierarchy, category
            /// column and leaf index column when present, using the axis's nesting and category
            /// modes. Rows are filtered through GetTotalFilteredRows only when a leaf index column
            /// exists.
            /// </summary>
            private CategoricalRowMapper CreateTotalsCategoricalRowMapper(DataView2 totalView, bool columns)
            {
                string viewName = columns ? "Columns" : "Rows";
                CxxDataHierarchy totalHierarchy = null;
                CxxDataColumn totalCategory = null;
                CxxDataColumn totalLeafIndex = null;
                IndexSet filterSet = new IndexSet(totalView.GetRowCount(), true);
                if (totalView.ContainsColumn(viewName))
                {
                    totalHierarchy = DataColumn.GetImplementationHierarchy(totalView.GetColumn(viewName));
                    IDataColumn totalCategoryColumn;
                    if (totalView.TryGetColumn(viewName + "_Category", out totalCategoryColumn))
                    {
                        totalCategory = DataColumn.GetImplementationColumn(totalCategoryColumn);
                    }
                    IDataColumn totalLeafIndexColumn;
                    if (totalView.TryGetColumn(viewName + "LeafNodeIndex", out totalLeafIndexColumn))
                    {
                        totalLeafIndex = DataColumn.GetImplementationColumn(totalLeafIndexColumn);
                        filterSet = GetTotalFilteredRows(totalView, columns);
                    }
                }
                IDataAxis correctAxis = columns ? plot.ColumnDataAxis : plot.RowDataAxis;
                return new CategoricalRowMapper(totalHierarchy, totalCategory, totalLeafIndex, correctAxis.Categorical.RowMapper.NestingMode,
                    correctAxis.Categorical.RowMapper.CategoryMode, filterSet);
            }

            /// <summary>
            /// Builds the row mapper for a subtotal view from its Rows columns. Its rows are
            /// filtered against the main view through GetSubTotalRowsFilteredRows.
            /// </summary>
            private CategoricalRowMapper CreateSubTotalsCategoricalRowMapper(DataView2 totalView)
            {
                CxxDataHierarchy totalHierarchy = null;
                CxxDataColumn totalCategory = null;
                CxxDataColumn totalLeafIndex = null;
                if (totalView.ContainsColumn("Rows"))
                {
                    totalHierarchy = DataColumn.GetImplementationHierarchy(totalView.GetColumn("Rows"));
                    IDataColumn totalCategoryColumn;
                    if (totalView.TryGetColumn("Rows_Category", out totalCategoryColumn))
                    {
                        totalCategory = DataColumn.GetImplementationColumn(totalCategoryColumn);
                    }
                    IDataColumn totalLeafIndexColumn;
                    if (totalView.TryGetColumn("RowsLeafNodeIndex", out totalLeafIndexColumn))
                    {
                        totalLeafIndex = DataColumn.GetImplementationColumn(totalLeafIndexColumn);
                    }
                }
                var correctNestingMode = plot.RowDataAxis.Categorical.RowMapper.NestingMode;
                var correctInternalCategoryMode = plot.RowDataAxis.Categorical.RowMapper.CategoryMode;
                
                // If only subtotals on rows, the hierarchy mode of the partition must be none, and the categorymode none
                // since there are no categories on rows. Correct that here.
                if (correctNestingMode == PlotExpressionNestingMode.Cross && plot.RowDataAxis.Categorical.RowMapper.CategoryMode == InternalCategoryMode.ShowFilteredRange)
                    correctInternalCategoryMode = InternalCategoryMode.ShowAll;
                var filterSet = GetSubTotalRowsFilteredRows(totalView, totalHierarchy, plot.RowDataAxis.Categorical.RowMapper.Hierarchy);
                return new CategoricalRowMapper(totalHierarchy, totalCategory, totalLeafIndex, correctNestingMode, correctInternalCategoryMode, filterSet);
            }

            /// <summary>
            /// Fills grand total row cells: each view row is mapped to a value column by the column
            /// category cursor. The cells go in the row just below the value area, or one row per
            /// part when the row axis carries column names.
            /// </summary>
            private void PopulateGrandTotalRows(CrossTableTotals.CalculationMode calculationMode)
            {
                byte dataViewIndex = dataViewMap.GetColGrandTotalViewIndex(calculationMode);
                DataView2 dataView = dataViewMap.GetDataView(plot, dataViewIndex);
                List<int> expressionPartIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);
                if (grandTotalRowCount <= 0 || dataView == null || expressionPartIndeces.Count <= 0)
                {
                    return;
                }
                bool dataColumnsHierarchyContainsColumnNamesLevel = plot.RowAxis.PlotExpression.AxisExpressions.Any(e => e.IsColumnNamesLevel);
                CategoricalRowMapper totalRowGrandTotalCategoricalRowMapper = CreateTotalsCategoricalRowMapper(dataView, true);
                var builder = new DataRowCursorBuilder(dataView);
                var rowCursor = builder.CreateRowIndex();
                var columnMapper = new IDataRowCompatibleCursor<int>[expressionPartIndeces.Count];
                for (int h = 0; h < expressionPartIndeces.Count; h++)
                {
                    int index = expressionPartIndeces[h];
                    columnMapper[h] = colCategoryMap.CreateValueCategoriesCursor(builder, totalRowGrandTotalCategoricalRowMapper, index);
                }
                using (DataRowCursor2 cursor = builder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        for (int index = 0; index < expressionPartIndeces.Count; index++)
                        {
                            int currentValue = columnMapper[index].CurrentValue;
                            if (currentValue != -1)
                            {
                                int row, column;
                                if (dataColumnsHierarchyContainsColumnNamesLevel)
                                {
                                    var partIndex = expressionPartIndeces[index];
                                    column = currentValue + cellMatrix.ValueCellRange.FirstColumnIndex;
                                    row = cellMatrix.ValueCellRange.FirstRowIndex + cellMatrix.ValueCellRange.RowCount + partIndex;
                                }
                                else
                                {
                                    column = currentValue + cellMatrix.ValueCellRange.FirstColumnIndex;
                                    row = cellMatrix.ValueCellRange.FirstRowIndex + cellMatrix.ValueCellRange.RowCount;
                                }

                                int resultId = rowCursor.CurrentValue;
                                cellMatrix.SetValueCell(row, column, resultId, index, dataViewIndex, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Headers are always written; values only for a data table that is external or has
            /// rows. Grand-grand totals need both kinds of grand total to be shown.
            /// </summary>
            private void PopulateGrandTotals()
            {
                PopulateGrandTotalHeaders();

                if (plot.Data.DataTableReference == null || (!plot.Data.DataTableReference.IsExternal
                    && plot.Data.DataTableReference.RowCount == 0))
                    return;

                PopulateGrandTotalColumns(CrossTableTotals.CalculationMode.UnderlyingRowValues);
                PopulateGrandTotalColumns(CrossTableTotals.CalculationMode.SumOfCellValues);

                PopulateGrandTotalRows(CrossTableTotals.CalculationMode.UnderlyingRowValues);
                PopulateGrandTotalRows(CrossTableTotals.CalculationMode.SumOfCellValues);
                if (plot.ShowColumnGrandTotal && plot.ShowRowGrandTotal)
                {
                    PopulateGrandGrandTotalIndeces(CrossTableTotals.CalculationMode.UnderlyingRowValues);
                    PopulateGrandGrandTotalIndeces(CrossTableTotals.CalculationMode.SumOfCellValues);
                }
            }

            /// <summary>
            /// Row grand totals, the extra columns, for one calculation mode. The level passed is
            /// -1, so value category cursors are used.
            /// </summary>
            private void PopulateGrandTotalColumns(CrossTableTotals.CalculationMode calculationMode)
            {
                byte viewIndex = dataViewMap.GetRowGrandTotalViewIndex(calculationMode);
                DataView2 grandTotalColumnView = dataViewMap.GetDataView(plot, viewIndex);
                List<int> partIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);

                if (grandTotalColumnView != null && partIndeces.Count > 0)
                {
                    CategoricalRowMapper rowCategoricalRowMapper = CreateTotalsCategoricalRowMapper(grandTotalColumnView, false);
                    PopulateRowGrandTotalIndeces(viewIndex, rowCategoricalRowMapper, -1, partIndeces);
                }
            }

            /// <summary>
            /// Writes one matrix column per column category node: the node in the bottom header row
            /// it starts from, and its ancestors upward. When the extra header row is needed, row 0
            /// of the first value column gets node -1.
            /// </summary>
            private void PopulateColumnHeaderCells(bool addHeaderRow)
            {
                using (Timing.BeginBlock("CrossTableCellMap.PopulateRowHeaderCells"))
                {
                    IndexSet colIndexSet = colCategoryMap.CategoryNodes;
                    int localColumnLevel = colCategoryMap.LevelCount;

                    int row = columnHeaderRange.LastRowIndex;
                    int col = columnHeaderRange.FirstColumnIndex;

                    if (addHeaderRow)
                    {
                        cellMatrix.SetHeader(0, col, -1, CrossTableCell.Type.ColumnHeader);
                        row = row + 1;
                    }

                    if (localColumnLevel > 0)
                    {
                        foreach (int index in colIndexSet)
                        {
                            cellMatrix.SetHeader(row, col, index, CrossTableCell.Type.ColumnHeader);

                            int current = index;
                            for (int level = 1; level < localColumnLevel; level++)
                            {
                                current = colCategoryMap.GetParent(current);
                                if (current == -1)
                                {
                                    break;
                                }
                                cellMatrix.SetHeader(row - level, col, current, CrossTableCell.Type.ColumnHeader);
                            }

                            col++;
                        }
                    }
                }
            }

            /// <summary>
            /// For each visible subtotal level, fills the subtotal cells in the value area and
            /// then, when row grand totals are shown, their grand total column cells.
            /// </summary>
            private void PopulateSubTotals(CrossTableTotals.CalculationMode calculationMode)
            {
                int subtotalsCount = plot.ColumnSubtotals.Count;
                var visibleSubtotalsIndexSet = plot.ColumnSubtotals.GetVisibleSubtotalsIndexSet(plot.RowAxis.PlotExpression, plot.Data.DataTableReference, subtotalsCount);
                foreach (int index in visibleSubtotalsIndexSet)
                {
                    PopulateSubTotalsValueCells(calculationMode, index);
                }
                if (plot.ShowRowGrandTotal)
                {
                    foreach (int index in visibleSubtotalsIndexSet)
                    {
                        PopulateGrandSubTotalColumns(calculationMode, index);
                    }
                }
            }

            /// <summary>
            /// Places each subtotal view row where its column category meets its subtotal row
            /// category, once per measure part. If parts are configured but the view is missing, it
            /// throws.
            /// </summary>
            private void PopulateSubTotalsValueCells(CrossTableTotals.CalculationMode calculationMode, int subTotalLevel)
            {
                byte viewIndex = dataViewMap.SubtotalsDataViewIndex(subTotalLevel, calculationMode);
                DataView2 dataView = dataViewMap.GetDataView(plot, viewIndex);
                var expressionIndeces = dataViewMap.GetExpressionPartIndeces(calculationMode);
                if (expressionIndeces.Count == 0)
                {
                    return;
                }
                if (dataView == null)
                {
                    throw ExceptionHelper.InvalidOperation("The subtotal view should not be null.");
                }
                CategoricalRowMapper rowMapper = CreateSubTotalsCategoricalRowMapper(dataView);
                CategoricalRowMapper colMapper = CreateTotalsCategoricalRowMapper(dataView, true);
                var builder = new DataRowCursorBuilder(dataView);
                var rowIndexCursor = builder.CreateRowIndex();
                var colCategoryCursors = new IDataRowCompatibleCursor<int>[expressionIndeces.Count];
                var rowCategoryCursors = new IDataRowCompatibleCursor<int>[expressionIndeces.Count];
                for (int i = 0; i < expressionIndeces.Count; i++)
                {
                    var partIndex = expressionIndeces[i];
                    colCategoryCursors[i] = colCategoryMap.CreateValueCategoriesCursor(builder, colMapper, partIndex);
                    rowCategoryCursors[i] = rowCategoryMap.CreateSubTotalCategoriesCursor(builder, rowMapper, partIndex, subTotalLevel);
                }
                using (DataRowCursor2 rowCursor = builder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        int index = rowIndexCursor.CurrentValue;
                        for (int i = 0; i < expressionIndeces.Count; i++)
                        {
                            if (colCategoryCursors[i].CurrentValue != -1 && rowCategoryCursors[i].CurrentValue != -1)
                            {
                                int col = colCategoryCursors[i].CurrentValue + cellMatrix.ValueCellRange.FirstColumnIndex;
                                int row = rowCategoryCursors[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                cellMatrix.SetValueCell(row, col, index, i, viewIndex, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Corner cells get their column index as node id, so each corner column merges only
            /// with cells in the same column.
            /// </summary>
            private void PopulateTopLeftCorner(CellRange bounds)
            {
                using (Timing.BeginBlock("CrossTableCellMap.PopulateTopLeftCorner"))
                {
                    bounds.ForEach((row, col) => { cellMatrix.SetHeader(row, col, col, CrossTableCell.Type.TopLeftCorner); });
                }
            }

            /// <summary>
            /// Stores every main view row at the cell given by its column and row categories, once
            /// per measure, with view index 0 and the measure as its column position. GetValueCells
            /// later reads exactly these cells.
            /// </summary>
            private void PopulateValueCellIndeces(DataView2 dataView)
            {
                using (Timing.BeginBlock("CrossTableCellMap.PopulateValueCells"))
                {
                    int expressionCount = plot.MeasureAxis.PlotExpression.AxisExpressions.Count;

                    if (expressionCount == 0 && !plot.RowDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel()
                        && !plot.ColumnDataAxis.PlotExpressionParsed.ContainsColumnNamesLevel())
                    {
                        expressionCount = 1;
                    }

                    var builder = new DataRowCursorBuilder(plot.PlotDataModel.View);
                    var rowIndexCursor = builder.CreateRowIndex();
                    var columnCursors = new IDataRowCompatibleCursor<int>[expressionCount];
                    var rowCursors = new IDataRowCompatibleCursor<int>[expressionCount];

                    var interactiveCursor = VisualizationData.CreateInteractiveCursor(builder, dataView, false);
                    for (int i = 0; i < expressionCount; i++)
                    {
                        columnCursors[i] = colCategoryMap.CreateValueCategoriesCursor(builder, colCategoryMap.CategoricalRowMapper, i);
                        rowCursors[i] = rowCategoryMap.CreateValueCategoriesCursor(builder, rowCategoryMap.CategoricalRowMapper, i);
                    }

                    if (!builder.IsValid)
                    {
                        return;
                    }

                    using (Timing.BeginBlock("CrossTableCellMap.PopulateValueCells.Iterate"))
                    {
                        using (DataRowCursor2 cursor = builder.Build())
                        {
                            while (cursor.MoveNext())
                            {
                                int resultId = rowIndexCursor.CurrentValue;
                                bool isInteractive = interactiveCursor == null || interactiveCursor.CurrentValue;

                                for (int i = 0; i < expressionCount; i++)
                                {
                                    int col = columnCursors[i].CurrentValue + cellMatrix.ValueCellRange.FirstColumnIndex;
                                    int row = rowCursors[i].CurrentValue + cellMatrix.ValueCellRange.FirstRowIndex;
                                    cellMatrix.SetValueCell(row, col, resultId, i, 0, isInteractive);
                                }
                            }
                        }
                    }
                }
            }
            #endregion Private methods

            #region structs

            /// <summary>
            /// Links a data view row and a measure position to the cell they fill. Row and Col are
            /// in whatever coordinates the caller works with.
            /// </summary>
            internal struct CrossCellPos
            {
                public readonly int DataViewRowIndex;
                public readonly int DataViewColumnIndex;
                public readonly int Row;
                public readonly int Col;
                public CrossCellPos(int dataViewRowIndex, int dataViewColumnIndex, int row, int col)
                {
                    this.DataViewRowIndex = dataViewRowIndex;
                    this.DataViewColumnIndex = dataViewColumnIndex;
                    this.Row = row;
                    this.Col = col;
                }
            }
            #endregion
        }
    }
}
