/*
 * Lays out a graphical table, in which each column shows a miniature visualization, as a grid of
 * cells for the table rendering machinery. The constructor flattens the table's columns into grid
 * columns, one per header column and one per sub-column of each visualization. It starts a
 * rendering job on each column's cell producer and defers building the row map until the first
 * access. The row map gives each row's kind, height, offset and hierarchy node. Cell creation,
 * tooltips, keyboard navigation, highlight rectangles and marking selections then translate
 * between grid positions, row-map rows and the row axis's leaf nodes through that array and that
 * map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Table layout implementation for graphical table visualizations.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class GraphicalTableLayout : TableLayoutInternalFromVisualization<GraphicalTable>
	{
		/// <summary>
		/// Holds two margins: the frozen-row margin read from a "column-header" styled box and the
		/// value-cell margin read from a "value-cell" styled box. CreateCell picks between them per
		/// cell.
		/// </summary>
		private readonly CellMargins cellMargins;

		/// <summary>
		/// Producers for each visualization in the plot.
		/// </summary>
		private readonly MiniatureVisualizationCellProducerCollection cellProducers;

		/// <summary>
		/// One entry per grid column, in display order. Key is the index into Plot.Columns, or -1
		/// for a header column, and Value is the sub-column index within that column's
		/// visualization. Header entries, when present, come first.
		/// </summary>
		private readonly KeyValuePair<int, int>[] gridColumnIndices;
		private readonly int columnHeaderLineCount;
		/// <summary>
		/// Built on first access to RowMap, after the constructor has started every producer's job.
		/// ExecutionAndPublication lets only one thread run the build, and the others wait for its
		/// result.
		/// </summary>
		private readonly Lazy<GraphicalTableRowMap> rowMap;
		private readonly int valueRowHeight;
		private readonly int headerFontHeight;
		private readonly bool useRowMarking;
		/// <summary>
		/// Filled on first use by StyleBoxCache; null until then.
		/// </summary>
		private Dictionary<CellClassFlag, Box> styleBoxCache;

		public GraphicalTableLayout(GraphicalTable graphicalTable, MiniatureVisualizationCellProducerCollection cellProducers, Box containerBox, TableLayoutOptions layoutOptions)
			: base(layoutOptions, graphicalTable, containerBox)
		{
			// These two boxes exist only so their CSS-derived margins can be read for cellMargins.
			// They are locked once their class is set.
			Box headerContainerBox = new Box(ContainmentModel.TableCell, containerBox, null);
			headerContainerBox.AddClass("column-header");
			headerContainerBox.Lock();

			Box valueCellContainerBox = new Box(ContainmentModel.TableCell, containerBox, null);
			valueCellContainerBox.AddClass("value-cell");
			valueCellContainerBox.Lock();

			this.cellMargins = new CellMargins(TableCell.CreateCellMargins(headerContainerBox), TableCell.CreateCellMargins(valueCellContainerBox));

			this.cellProducers = cellProducers;

			int valueHeight = FontHeightCache.GetHeight(graphicalTable.TableFontInternal);
			int sectionHeaderHeight = FontHeightCache.GetHeight(graphicalTable.TableSectionHeaderFontInternal);
			headerFontHeight = FontHeightCache.GetHeight(graphicalTable.TableHeaderFontInternal);
			columnHeaderLineCount = graphicalTable.ColumnHeaderLineCount;
			// Example: a 14 px header font, 2 header lines and a frozen margin whose vertical
			// total is 6 give 14 * 2 + 6 = 34 px.
			int headerRowHeight = headerFontHeight * columnHeaderLineCount + this.cellMargins.FrozenRowMargin.Vertical;
			// Value rows use the larger of the value and header fonts, because header-column cells
			// in value rows show row names in the header font. Example: fonts of 12 and 14, 4
			// extra pixels and a 4 px vertical margin give 14 + 4 + 4 = 22 px.
			valueRowHeight = Math.Max(valueHeight, headerFontHeight) + graphicalTable.AdditionalValueRowHeight + this.cellMargins.ValueCellMargin.Vertical;
			// Section header rows get a fixed 8 px more than value rows on top of their own font
			// and the frozen margin.
			int sectionHeaderRowHeight = sectionHeaderHeight + graphicalTable.AdditionalValueRowHeight + 8 + this.cellMargins.FrozenRowMargin.Vertical;

			List<KeyValuePair<int, int>> indices = new List<KeyValuePair<int, int>>();
			int columnCount;
			// The header-column entries are added inside the delegate, so they exist only when the
			// delegate runs. In that case columnCount receives Columns.Count; under altered
			// rendering it is zero and no sub-column entries follow.
			Visualization.AssignColumnCountButIfAlteredRenderingAssignZero(graphicalTable, delegate(GraphicalTable arg) { for (int i = 0; i < graphicalTable.HeaderColumnCount; i++) indices.Add(new KeyValuePair<int, int>(-1, i)); return arg.Columns.Count; }, out columnCount);

			// Example: one header column, column 0 with two sub-columns and column 1 with one give
			// [(-1,0), (0,0), (0,1), (1,0)], so ColumnCount is 4.
			for (int i = 0; i < columnCount; i++)
			{
				GraphicalTableColumn column = graphicalTable.Columns[i];

				for (int j = 0; j < column.Visualization.SubColumnCount; j++)
					indices.Add(new KeyValuePair<int, int>(i, j));
			}

			gridColumnIndices = indices.ToArray();

			// Holds the sort columns in SortInfos order, each paired with its sort mode. A sort
			// column with no registered producer is left out, so the row map does not sort by it.
			List<KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>> sortByProviders = new List<KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>>();

			foreach (GraphicalTableColumnSortInfo sortInfo in graphicalTable.SortInfos)
			{
				GraphicalTableColumn column = sortInfo.ColumnReference;
				MiniatureVisualizationCellProducer producer;

				// Sort columns have their jobs started first, in sort order. The loop below starts
				// jobs for every column with a producer, including these.
				if (cellProducers.TryGetProvider(column.Visualization.DocumentNodeId, out producer))
				{
					sortByProviders.Add(new KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>(producer, sortInfo.SortMode));

					// Uses the whole column width and RowHeight, which reads valueRowHeight.
					// valueRowHeight was assigned above, so this must stay after it.
					Size blockSize = new Size(column.Width, RowHeight);
					producer.StartJob(new MiniatureVisualizationRenderingContext(blockSize, this.cellMargins.ValueCellMargin));
				}
			}

			// Starts a rendering job for every column whose visualization has a producer. Columns
			// without one get no job and later show empty value cells.
			foreach (GraphicalTableColumn column in graphicalTable.Columns)
			{
				MiniatureVisualizationCellProducer producer;

				if (cellProducers.TryGetProvider(column.Visualization.DocumentNodeId, out producer))
				{
					Size blockSize = new Size(column.Width, RowHeight);
					producer.StartJob(new MiniatureVisualizationRenderingContext(blockSize, this.cellMargins.ValueCellMargin));
				}
			}

			// The lambda captures sortByProviders and the three row heights computed above.
			// Building is deferred so the map is made only when rows are first asked for.
			this.rowMap = new Lazy<GraphicalTableRowMap>(() => GraphicalTableRowMap.Build(sortByProviders, Plot, headerRowHeight, sectionHeaderRowHeight, valueRowHeight), LazyThreadSafetyMode.ExecutionAndPublication);

			this.useRowMarking = graphicalTable.UseRowMarking;
		}

		/// <summary>
		/// Gets the column count in the plot.
		/// </summary>
		public override int ColumnCount
		{
			get
			{
				// Includes the header columns, because gridColumnIndices holds their entries.
				return gridColumnIndices.Length;
			}
		}

		/// <summary>
		/// Gets the font used for values in the table.
		/// </summary>
		public override FontInfo? Font
		{
			get
			{
				return Plot.TableFontInfo;
			}
		}

		/// <summary>
		/// Gets the number of columns that is to be treated as header columns and displayed in a recurrent position when the containing view is scrolled.
		/// </summary>
		public override int HeaderColumnCount
		{
			// The base layout sees no frozen columns. Code inside this class uses
			// HeaderColumnCountPrivate for the real number of header columns.
			get { return 0; }
		}

		/// <summary>
		/// Gets the number of rows that is to be treated as header rows and displayed in a recurrent position when the containing view is scrolled.
		/// </summary>
		public override int HeaderRowCount
		{
			// Reading this builds the row map if it has not been built yet.
			get { return RowMap.HeaderRowCount; }
		}

		/// <summary>
		/// Gets the font used for values in the header
		/// </summary>
		public FontInfo? HeaderFont
		{
			get
			{
				return Plot.TableHeaderFontInfo;
			}
		}

		/// <summary>
		/// Gets the width in pixels of the columns that are fixed and visible.
		/// </summary>
		/// <returns>
		/// Non-movable columns width.
		/// </returns>
		public override int NonMovableColumnsWidth
		{
			get
			{
				int width = 0;

				// Sums the widths of the header columns as counted by HeaderColumnCountPrivate, so
				// the result is 0 under altered rendering.
				for (int i = 0; i < HeaderColumnCountPrivate; ++i)
				{
					width += GetColumnWidth(i);
				}

				return width;
			}
		}

		/// <summary>
		/// Gets the row count in the plot.
		/// </summary>
		public override int RowCount
		{
			get
			{
				return this.RowMap.Count;
			}
		}

		/// <summary>
		/// Returns the current scroll position.
		/// </summary>
		public override PixelPoint ScrollPosition
		{
			get { return Plot.InternalScrollPosition; }
		}

		internal override PixelRectangle MarkableArea
		{
			get
			{
				// Despite the name, this is the number of header columns.
				int columnRowCount = this.HeaderColumnCountPrivate;
				int rowHeaderCount = this.HeaderRowCount;

				// The area starts right of the header columns and below the header rows. When
				// either no value column or no value row remains, it is empty.
				if (columnRowCount < this.ColumnCount && rowHeaderCount < this.RowCount)
				{
					int x = this.GetColumnOffset(columnRowCount);
					long y = this.GetRowOffset(rowHeaderCount);
					int width = this.GetColumnRangeWidth(columnRowCount, this.ColumnCount - 1);
					long height = this.GetRowRangeHeight(rowHeaderCount, this.RowCount - 1);

					return new PixelRectangle(x, y, width, height);
				}

				return PixelRectangle.Empty;
			}
		}

		/// <summary>
		/// Gets a value indicating the height of value rows in the table
		/// </summary>
		internal override int RowHeight
		{
			get
			{
				return valueRowHeight;
			}
		}

		/// <summary>
		/// Retrieves the header column count considering if altered rendering is happening.
		/// If so then 0 is returned.
		/// </summary>
		private int HeaderColumnCountPrivate
		{
			get
			{
				int headerColumnCount;
				// Evaluated on every call, so it reflects the plot's current header column count
				// and rendering state rather than a value stored at construction.
				Visualization.AssignColumnCountButIfAlteredRenderingAssignZero(Plot, arg => arg.HeaderColumnCount, out headerColumnCount);
				return headerColumnCount;
			}
		}

		/// <summary>
		/// Gets the map between row index to row in the row axis hierarchy.
		/// </summary>
		internal GraphicalTableRowMap RowMap
		{
			get
			{
				return this.rowMap.Value;
			}
		}

		private Dictionary<CellClassFlag, Box> StyleBoxCache
		{
			get
			{
				// Built on first use with six entries. These cover every flag combination
				// CreateCell can produce, so its dictionary lookup finds a box for each cell.
				if (this.styleBoxCache == null)
				{
					this.styleBoxCache = new Dictionary<CellClassFlag, Box>();

					CellClassFlag cellClassFlag = CellClassFlag.ColumnHeader;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableHeaderFontInfo));

					cellClassFlag = CellClassFlag.RowHeader;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableHeaderFontInfo));

					cellClassFlag = CellClassFlag.SectionHeader;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableSectionHeaderFontInfo));

					// Row header cells in value rows of a multi-level hierarchy carry
					// SectionContent as well, so they get a separate box.
					cellClassFlag = CellClassFlag.RowHeader | CellClassFlag.SectionContent;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableHeaderFontInfo));

					cellClassFlag = CellClassFlag.RowHeader | CellClassFlag.ColumnHeader;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableHeaderFontInfo));

					cellClassFlag = CellClassFlag.ValueCell;
					this.styleBoxCache.Add(cellClassFlag, CreateStyleBox(cellClassFlag, Plot.TableFontInfo));
				}

				return this.styleBoxCache;
			}
		}

		/// <summary>
		/// Returns the indices of all visible rows in the given graphical table.
		/// </summary>
		public static IEnumerable<HierarchyNodeIndex> GetLeafIndicesOfAllVisibleRows(GraphicalTable graphicalTable, Dictionary<GraphicalTableColumn, MiniatureVisualizationCellProducer> cellProducers)
		{
			// Indexing the dictionary throws when a sort column has no producer in it. The
			// constructor instead skips such columns.
			List<KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>> sortByProviders = new List<KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>>();

			foreach (GraphicalTableColumnSortInfo sortInfo in graphicalTable.SortInfos)
			{
				sortByProviders.Add(new KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>(cellProducers[sortInfo.ColumnReference], sortInfo.SortMode));
			}

			// Only each row's Kind and NodeIndex are read below, so the height arguments do not
			// affect the result. Being an iterator, this builds the map when enumeration starts.
			GraphicalTableRowMap rowMap = GraphicalTableRowMap.Build(sortByProviders, graphicalTable, 10, 10, 10);

			for (int row = 0; row < rowMap.Count; row++)
			{
				GraphicalTableRowMap.GraphicalTableRow gtRow = rowMap[row];

				// Header, section header and ellipsis rows are skipped, so only leaf nodes shown
				// as value rows are returned, in row order.
				if (gtRow.Kind == GraphicalTableRowMap.GraphicalTableRowKind.Value)
				{
					yield return gtRow.NodeIndex;
				}
			}
		}

		internal static TableLayoutOptions CreateDefaultLayoutOptions(Visualization plot, bool repeatColumnHeaders = true,
			bool repeatRowHeaders = true, bool snapToRow = true, int maxColumnWidth = 10000)
		{
			// The table layout options hold marking, column resizing, header repetition, row
			// snapping and the column width; the graphical table's other display choices (dashed
			// selected-cell border, no header row or row headers, pixel scrolling) have no option.
			return new TableLayoutOptions(
				TableLayoutInternal.TableSelectionIndicationMode.Cell,
				allowMarking: plot.Data.MarkingReference != null,
				allowResizeColumns: true,
				repeatColumnHeaders: repeatColumnHeaders,
				repeatRowHeaders: repeatRowHeaders,
				snapToRow: snapToRow,
				maxColumnWidth: maxColumnWidth);
		}

		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			// All header columns share the plot's HeaderColumnWidth. Other grid columns ask their
			// visualization how it divides the column's width among its sub-columns.
			if (columnIndex < HeaderColumnCountPrivate)
				return Plot.HeaderColumnWidth;

			KeyValuePair<int, int> indices = gridColumnIndices[columnIndex];
			int column = indices.Key;
			int subColumn = indices.Value;
			GraphicalTableColumn columnObject = Plot.Columns[column];

			return columnObject.Visualization.GetSubColumnWidth(columnObject.Width, subColumn);
		}

		/// <summary>
		/// Returns the height of the specified row.
		/// </summary>
		public override int GetRowHeight(int rowIndex)
		{
			// Heights come from the row map, so header, section header and value rows can differ
			// in height.
			return this.RowMap[rowIndex].Height;
		}

		/// <summary>
		/// Retrieve the row offset. I.e. the vertical distance from the top of the visuualization
		/// to the top of the selected overtabulated row.
		/// </summary>
		/// <param name="rowIndex">Index of the row specified.</param>
		public override long GetRowOffset(int rowIndex)
		{
			// Offsets are the cumulative top positions stored in the row map, as long to allow
			// very tall tables.
			return this.RowMap[rowIndex].Offset;
		}

		/// <summary>
		/// Returns the value of the miniature visualization in the specified plot cell.
		/// </summary>
		public string GetToolTip(int rowIndex, int columnIndex)
		{
			// Header cells have no producer result, so their tooltip is the text the cell itself
			// would show. Building that cell runs the full CreateCell path.
			if (rowIndex < HeaderRowCount || columnIndex < HeaderColumnCountPrivate)
			{
				return this.CreateCell(rowIndex, columnIndex).Text;
			}

			GraphicalTableRowMap.GraphicalTableRow gtRow = RowMap[rowIndex];

			// Section header and ellipsis rows have no node to ask a producer about, so they get
			// no tooltip.
			if (!gtRow.IsValueRow)
			{
				return null;
			}

			HierarchyNodeIndex nodeIndex = gtRow.NodeIndex;

			KeyValuePair<int, int> indices = gridColumnIndices[columnIndex];
			int graphicalTableColumnIndex = indices.Key;
			int subColumnIndex = indices.Value;

			// Guards against the -1 key of header columns and any key outside the current column
			// list.
			if (graphicalTableColumnIndex < 0 || graphicalTableColumnIndex >= Plot.Columns.Count)
			{
				return null;
			}

			Guid graphicalColumnDocumentNodeId = Plot.Columns[graphicalTableColumnIndex].Visualization.DocumentNodeId;

			MiniatureVisualizationCellProducer producer;

			if (cellProducers.TryGetProvider(graphicalColumnDocumentNodeId, out producer))
			{
				return producer.GetToolTip(nodeIndex, subColumnIndex);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Marking and highlight navigation share the same movement rules in TryNavigateCells. On
		/// failure the end cell is CellPosition.Empty.
		/// </summary>
		internal override bool TryGetNavigateMarking(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			int rowIndex = startCell.RowIndex;
			int columnIndex = startCell.ColIndex;

			if (!this.TryNavigateCells(ref rowIndex, ref columnIndex, direction))
			{
				endCell = CellPosition.Empty;
				return false;
			}

			endCell = new CellPosition(rowIndex, columnIndex);
			return true;
		}

		internal override bool TryGetNavigateHighlight(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
		{
			int rowIndex = startCell.RowIndex;
			int columnIndex = startCell.ColIndex;

			if (!this.TryNavigateCells(ref rowIndex, ref columnIndex, direction))
			{
				endCell = CellPosition.Empty;
				return false;
			}

			endCell = new CellPosition(rowIndex, columnIndex);
			return true;
		}

		internal override long GetRowRangeHeight(int fromRow, int toRow)
		{
			GraphicalTableRowMap rowMap = RowMap;

			int height = 0;

			// Both bounds are inclusive. If fromRow is greater than toRow the loop does not run
			// and the height is 0.
			for (int i = fromRow; i <= toRow; ++i)
			{
				height += rowMap[i].Height;
			}

			return height;
		}

		internal override int MapPixelToRow(long y)
		{
			GraphicalTableRowMap rowMap = RowMap;
			int row = 0;

			// Linear scan that keeps the last row whose offset is at or above y. Example: offsets
			// 0, 34 and 56 with y = 40 give row 1. A y above the first row or an empty map gives
			// 0, and a y below the last row gives the last row.
			for (int i = 0; i < rowMap.Count; ++i)
			{
				if (rowMap[i].Offset > y)
				{
					break;
				}

				row = i;
			}

			return row;
		}

		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
		{
			foreach (Tuple<PixelRectangle, CellPosition> tuple in GetHighlightedCellInfos(visibleBounds, highlight))
			{
				yield return tuple.Item1;
			}
		}

		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(IEnumerable<CellPosition> cells)
		{
			foreach (CellPosition cell in cells)
			{
				// Each rectangle keeps the cell's own X, Y and height but takes the combined width
				// of all non-header columns, so a highlight reads as a row band.
				PixelRectangle area = GetCellsBounds(new CellRange(cell));
				int width = GetColumnRangeWidth(HeaderColumnCountPrivate, ColumnCount - 1);

				yield return new PixelRectangle(area.X, area.Y, width, area.Height);
			}
		}

		/// <summary>
		/// Results are only the highlighted value cells within visibleBounds, each with its
		/// rectangle. Any other highlight type, a table with no columns or a missing row mapper
		/// yields an empty list.
		/// </summary>
		private IEnumerable<Tuple<PixelRectangle, CellPosition>> GetHighlightedCellInfos(PixelRectangle visibleBounds, object highlight)
		{
			List<Tuple<PixelRectangle, CellPosition>> cellAndBounds = new List<Tuple<PixelRectangle, CellPosition>>();

			if (Plot.Columns.Count == 0)
			{
				return cellAndBounds;
			}

			GraphicalTableHighlight tableHighlight = highlight as GraphicalTableHighlight;

			if (tableHighlight == null)
			{
				return cellAndBounds;
			}

			CategoryMapper rowMapper = Plot.RowAxis.Categorical.RowMapper;

			if (rowMapper == null)
			{
				return cellAndBounds;
			}

			CellRange cellRange = GetCellRange(visibleBounds);
			// Both sets are sized by leaf-node capacity and indexed by leaf node, so they can be
			// intersected directly below.
			IndexSet visibleLeafNodes = new IndexSet(rowMapper.LeafNodes.Capacity, false);

			for (int row = cellRange.FirstRowIndex; row <= cellRange.LastRowIndex; row++)
			{
				GraphicalTableRowMap.GraphicalTableRow r = RowMap[row];

				if (r.IsValueRow)
				{
					visibleLeafNodes[r.NodeIndex.Value] = true;
				}
			}

			IndexSet markedLeafNodes = new IndexSet(rowMapper.LeafNodes.Capacity, false);

			// Plot highlight entries are row-axis rows; MapRowToLeaf turns each into the leaf node
			// whose value row it affects.
			foreach (int plotHighlight in tableHighlight.PlotHighlight)
			{
				int l = rowMapper.MapRowToLeaf(plotHighlight);
				markedLeafNodes[l] = true;
			}

			IndexSet destinationLeafNodes = IndexSet.And(visibleLeafNodes, markedLeafNodes);
			// NodeToRowMap goes from leaf node back to row-map row, to locate the rectangle of
			// each highlighted leaf.
			int[] rowMap = this.rowMap.Value.NodeToRowMap;

			if (useRowMarking)
			{
				// With row marking, each highlighted visible leaf gets one rectangle spanning all
				// non-header columns. Its cell position points at the first non-header column.
				int x = GetColumnOffset(HeaderColumnCountPrivate);
				int w = GetColumnRangeWidth(HeaderColumnCountPrivate, ColumnCount - 1);

				foreach (int leafNode in destinationLeafNodes)
				{
					int row = rowMap[leafNode];
					long y = GetRowOffset(row);
					int h = GetRowHeight(row);
					PixelRectangle bounds = new PixelRectangle(x, y, w, h);

					cellAndBounds.Add(Tuple.Create(bounds, new CellPosition(row, HeaderColumnCountPrivate)));
				}
			}
			else
			{
				// Starting at -1 also skips the header columns, whose key is -1, so only
				// miniature-visualization columns are processed.
				int prevGraphicalTableColumnIndex = -1;

				for (int i = cellRange.FirstColumnIndex; i <= cellRange.LastColumnIndex; i++)
				{
					KeyValuePair<int, int> indices = gridColumnIndices[i];
					int graphicalTableColumnIndex = indices.Key;

					// Consecutive sub-columns of one graphical table column are handled once, by
					// the first of them inside the visible range.
					if (graphicalTableColumnIndex == prevGraphicalTableColumnIndex)
						continue;

					prevGraphicalTableColumnIndex = graphicalTableColumnIndex;

					int subColumnIndex = indices.Value;
					MiniatureVisualization graphicalTableColumn = Plot.Columns[graphicalTableColumnIndex].Visualization;
					// Example: grid column 3 holding sub-column 1 of a three-sub-column
					// visualization gives first 2 and last 4. The rectangle then covers all
					// sub-columns even when the range starts mid-column.
					int firstSubColumnIndex = i - subColumnIndex;
					int lastSubColumnIndex = firstSubColumnIndex + graphicalTableColumn.SubColumnCount - 1;
					int x = GetColumnOffset(firstSubColumnIndex);
					int width = GetColumnRangeWidth(firstSubColumnIndex, lastSubColumnIndex);

					// Columns that inherit filtering are highlighted with the plot-level
					// highlight.
					if (graphicalTableColumn.InheritFiltering)
					{
						foreach (int leafNode in destinationLeafNodes)
						{
							int row = rowMap[leafNode];
							long y = GetRowOffset(row);
							int height = GetRowHeight(row);
							PixelRectangle bounds = new PixelRectangle(x, y, width, height);

							cellAndBounds.Add(Tuple.Create(bounds, new CellPosition(row, i)));
						}
					}
					else
					{
						IndexSet subColumnHighlights;

						// Columns that do not inherit filtering use their own per-column highlight
						// set, keyed by graphical table column index. A column with no entry gets
						// no rectangles.
						if (tableHighlight.MiniVisHighlight.TryGetValue(graphicalTableColumnIndex, out subColumnHighlights))
						{
							IndexSet subColumnSpecificDestinationLeafNodes = IndexSet.And(visibleLeafNodes, subColumnHighlights);

							foreach (int leafNode in subColumnSpecificDestinationLeafNodes)
							{
								int row = rowMap[leafNode];
								long y = GetRowOffset(row);
								int height = GetRowHeight(row);
								PixelRectangle bounds = new PixelRectangle(x, y, width, height);

								cellAndBounds.Add(Tuple.Create(bounds, new CellPosition(row, i)));
							}
						}
					}
				}
			}

			return cellAndBounds;
		}

		internal override IEnumerable<CellPosition> GetHighlightedCells(PixelRectangle visibleBounds, object highlight)
		{
			foreach (Tuple<PixelRectangle, CellPosition> tuple in GetHighlightedCellInfos(visibleBounds, highlight))
			{
				yield return tuple.Item2;
			}
		}

		internal CellRange GetColumnCells(int graphicalTableColumnIndex)
		{
			// An empty table has no cells to report for any column.
			if (RowCount == 0)
			{
				return CellRange.Empty;
			}

			int firstColumnIndex = -1;
			int lastColumnIndex = -1;

			// Scans forward for the grid columns whose key equals the given column and stops at
			// the first larger key. Header entries have key -1 and are passed over. The result
			// spans every row.
			for (int i = graphicalTableColumnIndex + HeaderColumnCount; i < gridColumnIndices.Length; ++i)
			{
				if (gridColumnIndices[i].Key == graphicalTableColumnIndex)
				{
					if (firstColumnIndex < 0)
					{
						firstColumnIndex = i;
					}

					lastColumnIndex = i;
				}
				else if (gridColumnIndices[i].Key > graphicalTableColumnIndex)
				{
					break;
				}
			}

			if (firstColumnIndex < 0)
			{
				return CellRange.Empty;
			}

			return new CellRange(0, firstColumnIndex, RowCount - 1, lastColumnIndex);
		}

		/// <summary>
		/// Retrieves the cells (and styling) inside the specified range.
		/// </summary>
		/// <param name="range">The range (in cells) to retrieve cells for. Must not be empty.</param>
		/// <param name="sizeProvider">A callback that implements cell image sizes (can be null). It is only valid until the callback method returns.</param>
		/// <returns>The cells in the range.</returns>
		protected override IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
		{
			// Being an iterator, none of this runs until enumeration starts, including the
			// validation.
			if (range.IsEmpty)
				yield break;

			ValidateValidRange(range);

			for (int row = range.FirstRowIndex; row <= range.LastRowIndex; ++row)
			{
				for (int column = range.FirstColumnIndex; column <= range.LastColumnIndex; ++column)
				{
					// Cells come out row by row, left to right within a row. Each cell's own range
					// can be wider than the position requested, as with spanned headers.
					TableCell cell = CreateCell(row, column);

					if (sizeProvider != null)
					{
						// The size provider may look at the cell only during this call, so the
						// size is applied to the cell straight away.
						Size imageSize = sizeProvider(cell);
						cell.SetImageSize(imageSize);
					}

					// Records the requested position, even for a header or section cell whose
					// range starts at an earlier column.
					cell.SetRowIndex(row);
					cell.SetColIndex(column);
					yield return cell;
				}
			}
		}

		protected override string GetTextForMissingImageCore()
		{
			// A missing miniature image shows no replacement text.
			return string.Empty;
		}

		/// <summary>
		/// Returns the value in the specified point and the tool tip of an MV at that point
		/// </summary>
		internal override string GetToolTip(PixelPoint point, out PixelRectangle cellRectangle, out string tupleId)
		{
			// Uses the first row and column of the cell range at the point, so a point inside a
			// spanned header cell resolves to that cell's top-left position.
			CellRange cellRange = GetCellRange(point);
			cellRectangle = GetCellsBounds(cellRange);
			int columnIndex = cellRange.FirstColumnIndex;
			int rowIndex = cellRange.FirstRowIndex;

			tupleId = GetTupleId(rowIndex, columnIndex);

			return GetToolTip(rowIndex, columnIndex);
		}

		/// <summary>
		/// Returns the layout's own array, not a copy, so callers see the same mapping the layout
		/// uses.
		/// </summary>
		internal KeyValuePair<int, int>[] GridColumnIndices
		{
			get
			{
				return gridColumnIndices;
			}
		}

		internal MiniatureVisualizationCellProducerCollection CellProducers
		{
			get
			{
				return cellProducers;
			}
		}

		/// <summary>
		/// Each style box is a locked table-cell box with the given font override and the CSS
		/// classes for the flag. Colors and shapes for that cell class come from the stylesheet.
		/// </summary>
		private Box CreateStyleBox(CellClassFlag cssFlag, FontInfo? fontInfo)
		{
			// Initialize the box used to apply CSS styles
			FontOverrideBox box = new FontOverrideBox(ContainmentModel.TableCell, ContainerBox, null, fontInfo);

			// Assign various CSS classes to allow changes to other aspects of the box (color, shapes, etc.)
			TableStyling.AssignClassesToBox(cssFlag, box);

			box.Lock();
			return box;
		}

		/// <summary>
		/// Returns false with every output null when the plot has no data table or view. Otherwise
		/// it returns true. resultSelection is then empty when the range holds no value row, null
		/// when the selection cannot be expressed within limits, and otherwise the OR of each
		/// marked visualization's filtered rows limited to the range's rows.
		/// </summary>
		internal bool TryGetSelectionForCellRange(CellRange cellRange, out Selection resultSelection, out DataTable dataTable, out IndexSet leafNodesInRange, out List<MiniatureVisualization> markedVisualizations, out List<int> markedVisualizationIndices)
		{
			dataTable = Plot.Data.DataTableReference;
			DataView2WithHierarchies view = Plot.PlotDataModel.View;

			if (dataTable == null || view == null)
			{
				leafNodesInRange = null;
				markedVisualizations = null;
				markedVisualizationIndices = null;
				resultSelection = null;

				return false;
			}

			markedVisualizations = new List<MiniatureVisualization>();
			markedVisualizationIndices = new List<int>();
			MiniatureVisualization filteringVisualization = null;

			for (int graphicalTableColumnIndex = cellRange.FirstColumnIndex; graphicalTableColumnIndex <= cellRange.LastColumnIndex; graphicalTableColumnIndex++)
			{
				// Header grid columns have key -1 and are skipped, as is any key outside the
				// current column list.
				int column = gridColumnIndices[graphicalTableColumnIndex].Key;

				if (column < 0 || column >= Plot.Columns.Count)
					continue;

				var gtColumn = Plot.Columns[column].Visualization;

				// for filtering columns, only checking the first (=filtering) one as we do not support
				// other columns inheriting filtering
				if (markedVisualizations.Count == 0 || markedVisualizations[markedVisualizations.Count - 1] != gtColumn)
				{
					// Only the first filtering-inheriting visualization with a view is kept, and
					// it is appended after the loop. Its column index is recorded now, in grid
					// order, so the two lists need not line up position by position.
					if (gtColumn.InheritFiltering && gtColumn.PlotDataModel.View != null && filteringVisualization == null)
					{
						filteringVisualization = gtColumn;
						markedVisualizationIndices.Add(column);
					}
					else if (!gtColumn.InheritFiltering)
					{
						markedVisualizations.Add(gtColumn);
						markedVisualizationIndices.Add(column);
					}
				}
			}

			if (filteringVisualization != null)
				markedVisualizations.Add(filteringVisualization);

			CategoryMapper rowMapper = Plot.RowAxis.Categorical.RowMapper;
			leafNodesInRange = new IndexSet(rowMapper.LeafNodes.Capacity, false);
			// Sized by the row axis category count, because it is indexed by each node's RowIndex
			// rather than by leaf node.
			IndexSet rowsInRange = new IndexSet(rowMapper.CategoryCount, false);

			for (int rowIndex = cellRange.FirstRowIndex; rowIndex <= cellRange.LastRowIndex; ++rowIndex)
			{
				var row = RowMap[rowIndex];

				if (row.IsValueRow)
				{
					leafNodesInRange[row.NodeIndex.Value] = true;

					int firstAboveBranchIndex = row.NodeIndex.RowIndex;

					// Only value rows with a non-negative RowIndex add a row-axis category. A
					// range of value rows all without one leaves rowsInRange empty, and the
					// selection stays empty.
					if (firstAboveBranchIndex >= 0)
						rowsInRange[firstAboveBranchIndex] = true;
				}
			}

			resultSelection = Selection.CreateEmpty();
			// Date-time binned row axes always make a non-empty range produce a null selection,
			// through the check below.
			bool needsWhereClauseLimit = Plot.RowAxis.PlotExpression.AxisExpressions.Any(expression => expression.IsBinByDateTime);

			if (!leafNodesInRange.IsEmpty && !rowsInRange.IsEmpty)
			{
				bool tooComplex = false;

				if (!needsWhereClauseLimit)
				{
					PlotDataConfiguration dataConfiguration = Plot.DataConfiguration;

					foreach (var markedVis in markedVisualizations)
					{
						foreach (var configuration in dataConfiguration.SelectionConfigurations)
						{
							// Skip selection configurations that don't generate row selections but only works
							// on ranged selections on the data table. For graphical tables, these selection configurations 
							// are invisible in the user interface and cannot be modified. This optimization allows
							// functionality such as that "Add rows where" which only works on row selections to work even when such
							// functionality isn't explicitly used. In other selection configratuions are used then all bets are off anyway
							// and we cannot know how (and how efficiently) "Add rows where" even makes sense.
							if (markedVis.InheritFiltering && !configuration.Interactive)
								continue;

							// A filtering-inheriting visualization takes the plot's filtered rows
							// for each selection configuration. Any other visualization takes its
							// own filtered rows.
							Selection filteringMarking = markedVis.InheritFiltering ? Plot.Data.GetFilteredRows(configuration) : markedVis.Data.GetFilteredRows();

							if (filteringMarking != null)
							{
								Selection combined = filteringMarking;

								// When every leaf node is in range, the filtered rows are used as
								// they are, with no restriction to the range's rows.
								if (!leafNodesInRange.IsFull)
								{
									IndexSet mappedRows = configuration.GetSelectionRows(view, rowsInRange);
									Selection temp = view.CreateSymbolicSelectionForRowsInAggregatedView(mappedRows, dataConfiguration, filteringMarking);

									if (temp == null || temp.Validity == SelectionValidity.TooComplex)
									{
										tooComplex = true;
										// The break leaves only the configuration loop. The outer
										// loop goes on, but tooComplex forces a null result
										// afterwards.
										break; // from foreach
									}
									else
									{
										combined = combined.And(temp);
									}
								}

								resultSelection = resultSelection.Or(combined);

								// Complexity is checked after each OR, so the selection is dropped
								// as soon as it reaches the data table's marking where-clause
								// limit.
								if (resultSelection.SelectionComplexity >= dataTable.Capabilites.MarkingWhereClauseLimit)
								{
									tooComplex = true;
									break; // from foreach
								}
							}
						}
					}
				}

				if (tooComplex || needsWhereClauseLimit)
				{
					resultSelection = null;
				}
			}

			return true;
		}

		private TableCell CreateCell(int rowIndex, int colIndex)
		{
			// Header grid columns give -1 here, which is only used to index Plot.Columns in
			// branches that require a non-header column.
			KeyValuePair<int, int> indices = gridColumnIndices[colIndex];
			int graphicalTableColumnIndex = indices.Key;
			int subColumnIndex = indices.Value;

			CategoryMapper rowMapper = Plot.RowAxis.Categorical.RowMapper;

			// Create the cell to be returned
			TableCell tableCell = null;
			string cellText = string.Empty;
			TableCellType cellType = TableCellType.Value;
			CellClassFlag cellClassFlag = CellClassFlag.None;
			CellRange cellRange = new CellRange(rowIndex, colIndex);
			SfStringAlignment textAlignment = SfStringAlignment.Near;
			GraphicalTableColumnSortInfo sortInfo = null;
			CxxDataHierarchy rowHierarchy = rowMapper.Hierarchy;
			GraphicalTableRowMap.GraphicalTableRow gtRow = RowMap[rowIndex];

			bool isHeaderColumn = colIndex < HeaderColumnCountPrivate;
			// Header columns and header rows use the frozen-row margin. All other cells use the
			// value-cell margin.
			Margins cellMargin = isHeaderColumn || gtRow.IsHeaderRow ? cellMargins.FrozenRowMargin : cellMargins.ValueCellMargin;

			MiniatureVisualization visualization = null;

			if (gtRow.IsHeaderRow)
			{
				cellType = TableCellType.Header;
				cellClassFlag |= CellClassFlag.ColumnHeader;

				if (isHeaderColumn)
				{
					cellClassFlag |= CellClassFlag.RowHeader;

					ImmutableList<AxisExpressionParsed> expressions = Plot.RowAxis.PlotExpression.AxisExpressions;

					if (Plot.ShowHeaderColumnHeader && expressions.Count > 0)
					{
						// The header column's title is the display name of the last row axis
						// expression, shown only when that option is on.
						cellText = expressions[expressions.Count - 1].GetDisplayName(Plot.Data.DataTableReference);
					}
				}
				else
				{
					GraphicalTableColumn gtColumn = Plot.Columns[graphicalTableColumnIndex];
					visualization = gtColumn.Visualization;
					cellText = gtColumn.ShowTitle ? gtColumn.Title : string.Empty;
					// Column headers span every sub-column of their visualization. Example: grid
					// column 3 as sub-column 1 of three gives the range 2 to 4.
					int lastSubColumnIndex = colIndex - subColumnIndex + visualization.SubColumnCount - 1;
					cellRange = new CellRange(rowIndex, colIndex - subColumnIndex, rowIndex, lastSubColumnIndex);
					textAlignment = visualization.GetAlignment();
					Plot.SortInfos.TryGetSortInfo(gtColumn, out sortInfo);
				}
			}
			else if (gtRow.IsSectionHeaderRow)
			{
				cellClassFlag |= CellClassFlag.SectionHeader;
				cellType = TableCellType.Header;
				// Section headers span the whole row, header columns included, and get a fixed 12
				// px top margin.
				cellRange = new CellRange(rowIndex, 0, rowIndex, ColumnCount - 1);
				cellMargin.Top = 12;
				cellText = gtRow.DisplayName;
			}
			else if (gtRow.IsEllipsisRow)
			{
				if (isHeaderColumn)
				{
					cellType = TableCellType.Header;
					cellClassFlag |= CellClassFlag.RowHeader;
				}
				else
				{
					// Ellipsis rows show "..." right-aligned in value columns and an empty row
					// header in header columns.
					cellText = "...";
					textAlignment = SfStringAlignment.Far;
					cellClassFlag |= CellClassFlag.ValueCell;
				}
			}
			else if (gtRow.IsValueRow)
			{
				if (isHeaderColumn)
				{
					cellType = TableCellType.Header;
					cellText = gtRow.DisplayName;
					// With more than one hierarchy level, row names are indented 20 px and styled
					// as section content under their section header.
					bool isSortable = rowHierarchy != null && rowHierarchy.LevelCount > 1;
					cellClassFlag |= CellClassFlag.RowHeader;

					if (isSortable)
					{
						cellClassFlag |= CellClassFlag.SectionContent;
						cellMargin.Left = 20;
					}
				}
				else
				{
					visualization = Plot.Columns[graphicalTableColumnIndex].Visualization;
					textAlignment = visualization.GetAlignment();
					cellClassFlag |= CellClassFlag.ValueCell;
				}
			}
			else
			{
				// Every row kind the row map produces must match one of the branches above.
				// Otherwise rendering stops here.
				throw ExceptionHelper.InvalidOperation("Attempt to render row of unknown kind: '{0}'.", gtRow.Kind);
			}

			PixelRectangle area = GetCellsBounds(cellRange);

			// Get data row index and test to see if this row indetifier is in the current marking
			bool isMarked = false;
			ColorEffect unmarkedColorEffect = ColorEffect.None;
			ColorEffect markedColorEffect = ColorEffect.None;

			if (gtRow.IsValueRow && !isHeaderColumn)
			{
				// Marking is shown per cell only in row-marking mode and only on value cells.
				isMarked = useRowMarking && gtRow.IsMarked;
				visualization = Plot.Columns[graphicalTableColumnIndex].Visualization;
				unmarkedColorEffect = visualization.GetUnmarkedColorEffect(ContainerBox);
				markedColorEffect = visualization.MarkedColorEffect;
			}

			// cellClassFlag always matches one of the combinations pre-built in StyleBoxCache, so
			// this lookup succeeds.
			Box styleBox = StyleBoxCache[cellClassFlag];

			tableCell = new TableCell(cellType, cellText, textAlignment, area, cellMargin, rowIndex, colIndex, cellRange, isMarked, unmarkedColorEffect, markedColorEffect, this.ContainerBox.Color, this.ContainerBox.SecondaryColor, styleBox, ContainerBox, false);
			tableCell.CellClassFlag = cellClassFlag;
			tableCell.GraphicalTableColumnIndex = graphicalTableColumnIndex;
			tableCell.VerticalTextAlignmentInternal = VerticalTextAlign.Middle;
			tableCell.SetBorderStyle(Plot.ShowCellBorders ? TableCellBorderStyle.Solid : TableCellBorderStyle.None);

			if (gtRow.IsHeaderRow)
			{
				// Column headers wrap only when more than one header line was configured.
				tableCell.SetWordWrap(columnHeaderLineCount > 1);
			}
			else if (gtRow.IsValueRow && colIndex == 0)
			{
				// Column 0 of a value row wraps when its content height exceeds two header-font
				// lines. Example: a 40 px row with 4 px of vertical margin and a 14 px font gives
				// 36 > 28, so it wraps.
				bool allowWordWrap = (gtRow.Height - cellMargins.ValueCellMargin.Vertical) > (2 * headerFontHeight);
				tableCell.SetWordWrap(allowWordWrap);
			}

			if (sortInfo != null)
			{
				// Any sort mode other than Ascending is shown as Descending.
				tableCell.SortMode = sortInfo.SortMode == TablePlotColumnSortMode.Ascending ? TableCell.ColumnSortMode.Ascending : TableCell.ColumnSortMode.Descending;
			}

			if (gtRow.IsValueRow && !isHeaderColumn)
			{
				HierarchyNodeIndex nodeIndex = gtRow.NodeIndex;
				visualization = Plot.Columns[graphicalTableColumnIndex].Visualization;
				// Value cells record the leaf node index, and the producer then fills the cell's
				// content for this sub-column.
				tableCell.SetSortedDataRowIndex(nodeIndex.Value);
				Guid graphicalColumnDocumentNodeId = visualization.DocumentNodeId;

				MiniatureVisualizationCellProducer producer;

				if (cellProducers.TryGetProvider(graphicalColumnDocumentNodeId, out producer))
				{
					visualization.PopulateTableCell(tableCell, producer, subColumnIndex);
				}
			}

			tableCell.MiniatureVisualization = visualization;
			return tableCell;
		}

		private bool TryNavigateCells(ref int rowIndex, ref int columnIndex, NavigateDirection direction)
		{
			// With row marking, a horizontal step would not change which row is highlighted, so it
			// is refused outright.
			if ((direction == NavigateDirection.Left || direction == NavigateDirection.Right) && useRowMarking)
			{
				// Do not navigate in horizontal direction if we map highlights to the whole row (leaf nodes). Otherwise
				// we could report a navigate target (cell position) not related to any change in highlight.
				return false;
			}

			// Steps repeatedly in the given direction past cells that are not valid. Example:
			// moving down from row 5 when row 6 is a section header and row 7 a value row ends on
			// row 7.
			do
			{
				switch (direction)
				{
					case NavigateDirection.Left:
						--columnIndex;
						break;
					case NavigateDirection.Right:
						++columnIndex;
						break;
					case NavigateDirection.Up:
						--rowIndex;
						break;
					case NavigateDirection.Down:
						++rowIndex;
						break;
				}

				// Leaving the value area, above the header rows or left of the header columns,
				// ends navigation with no target.
				if ((rowIndex < HeaderRowCount || rowIndex >= RowCount) || (columnIndex < HeaderColumnCountPrivate || columnIndex >= ColumnCount))
				{
					return false;
				}
			}
			while (!this.IsValid(rowIndex, columnIndex));

			return true;
		}

		private bool IsValid(int rowIndex, int columnIndex)
		{
			GraphicalTableRowMap.GraphicalTableRow gtRow = RowMap[rowIndex];

			// Only value rows can be navigated to. Section headers and ellipsis rows are skipped.
			if (!gtRow.IsValueRow)
			{
				return false;
			}

			HierarchyNodeIndex nodeIndex = gtRow.NodeIndex;

			KeyValuePair<int, int> indices = gridColumnIndices[columnIndex];
			int graphicalTableColumnIndex = indices.Key;
			int subColumnIndex = indices.Value;

			if (graphicalTableColumnIndex < 0 || graphicalTableColumnIndex >= Plot.Columns.Count)
			{
				return false;
			}

			Guid graphicalColumnDocumentNodeId = Plot.Columns[graphicalTableColumnIndex].Visualization.DocumentNodeId;

			MiniatureVisualizationCellProducer producer;
			// A cell is valid only when its column's producer exists and holds a valid result for
			// this node and sub-column.
			return cellProducers.TryGetProvider(graphicalColumnDocumentNodeId, out producer) && producer.HasValidResult(nodeIndex, subColumnIndex);
		}

		private void ObjectInvariant()
		{
		}
	}
}
