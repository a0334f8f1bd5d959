using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;


using Elteno.Dxp.Application.Visuals.Tables;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// Represents an abstract ID that should be unique across renderings for each cell.
	/// <para> You cannot inherit from this type and it can only be constructed via CreateCellIdDoNotUse.</para>
	/// 
	/// </summary>
	internal class CellId<TVisualization> where TVisualization : TableBase
	{
		readonly CellPosition position;

		/// <summary>
		/// Protected constructor: instances come from CreateCellIdDoNotUse or from derived cell-id
		/// types.
		/// </summary>
		protected CellId(CellPosition position)
		{
			this.position = position;
		}

		internal static CellId<TVisualization> CreateCellIdDoNotUse(CellPosition position)
		{
			return new CellId<TVisualization>(position);
		}

		/// <summary>
		/// The base id keeps only the position it was created with, so it always resolves to that
		/// same position.
		/// </summary>
		public virtual bool TryGetCellPosition(TableLayoutInternalFromVisualization<TVisualization> layout, out CellPosition position)
		{
			position = this.position;
			return true;
		}

		public virtual string GetTupleId()
		{
			return string.Empty;
		}

		/// <summary>
		/// Only continuously streaming tables need key-based ids, because their rows can move
		/// between renderings.
		/// </summary>
		protected static bool IsStreaming(DataTable table)
		{
			return table != null && table.IsContinuousStreaming;
		}

		protected CellPosition Position => position;
	}

	/// <summary>
	/// Base class for TablePlot and DetailsOnDemandTablePlot
	/// </summary>
	internal class TablePlotBaseCellId<TTable> : CellId<TTable> where TTable : TablePlotBase
	{
		private readonly List<object> keyValues = new List<object>();

		/// <summary>
		/// Key values are captured only for streaming data rows that have a plot view. In every
		/// other case keyValues stays empty and the id falls back to its fixed position.
		/// </summary>
		public TablePlotBaseCellId(TableLayoutInternalFromVisualization<TTable> layout, CellPosition position) : base(position)
		{
			DataView2WithHierarchies plotView = layout.Plot.PlotDataModel.View;
			if (plotView == null)
			{
				return;
			}

			if (!IsStreaming(layout.Plot.Data.DataTableReference))
			{
				return;
			}

			if (position.RowIndex < layout.HeaderRowCount)
			{
				//This is a header row or blank row above in table headers.
				return;
			}

			IList<DataColumn> keyColumns = GetExternalKeyColumns(layout.Plot);
			// Cell row 0 is the header, so data view row = cell row - 1. For example, cell row 5
			// reads data view row 4.
			if (TryGetKeyColumnValues(plotView, position.RowIndex - 1, keyColumns, out var tempList))
			{
				keyValues = tempList;
			}
		}

		public override bool TryGetCellPosition(TableLayoutInternalFromVisualization<TTable> layout, out CellPosition position)
		{
			if (Position.RowIndex < layout.HeaderRowCount)
			{
				//This is a header row or blank row above in table headers.
				position = Position;
				return true;
			}

			if (IsStreaming(layout.Plot.Data.DataTableReference) && keyValues.Count > 0)
			{
				//Find the current row index for the cell according to the key values for the current row index
				int rowIndex;
				// Looks up the row's current index by its stored key values. If the row has left
				// the data, the cell has no position.
				if (TryGetDataRowIndexForKeyValues(layout.Plot, keyValues, out rowIndex))
				{
					//Do +1 here because the data view row index is offset by one compared to the cell position (first row in the table layout are table headers)
					position = new CellPosition(rowIndex + 1, Position.ColIndex);
					return true;
				}
				position = CellPosition.Empty;
				return false;
			}
			else
				return base.TryGetCellPosition(layout, out position);
		}

		/// <summary>
		/// An empty key list gives the base empty tuple id; otherwise the id is a hash of the key
		/// values, so it stays the same when the row moves.
		/// </summary>
		public override string GetTupleId()
		{
			if (keyValues.Count > 0)
			{
				return HashValueBuilder.CreateHashValueForDataValues(keyValues.ToArray()).AsHexString();
			}
			return base.GetTupleId();
		}

		/// <summary>
		/// Fails when any key column is missing from the view. With no key columns it succeeds with
		/// an empty list.
		/// </summary>
		private static bool TryGetKeyColumnValues(DataView2WithHierarchies plotView, int dataViewRowIndex, IList<DataColumn> keyColumns, out List<object> keyColumnValues)
		{
			var rtnValue = new List<object>();
			foreach (DataColumn keyColum in keyColumns)
			{
				IDataColumn dataViewKeyColumn;
				if (!plotView.TryGetColumn(keyColum.Name, out dataViewKeyColumn))
				{
					keyColumnValues = null;
					return false;
				}
			}

			if (keyColumns.Count > 0)
			{
				DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(plotView);
				dataRowCursorBuilder.WhereRow(dataViewRowIndex);
				List<IDataRowCompatibleCursor> keyValueCursors = new List<IDataRowCompatibleCursor>();

				foreach (DataColumn dataColumn in keyColumns)
				{
					keyValueCursors.Add(dataRowCursorBuilder.Create(dataColumn));
				}

				using (DataRowCursor2 rowEnum = dataRowCursorBuilder.Build())
				{
					while (rowEnum.MoveNext())
					{
						foreach (IDataRowCompatibleCursor cursor in keyValueCursors)
						{
							// Invalid values are stored as null so that they compare equal to
							// invalid values again when the row is searched for later.
							rtnValue.Add(cursor.IsCurrentValueValid ? cursor.CurrentValueAsObject : null);
						}
					}
				}
			}
			keyColumnValues = rtnValue;
			return true;
		}

		/// <summary>
		/// Key columns exist only for external tables that declare primary key columns; otherwise
		/// the list is empty and no key-based tracking happens.
		/// </summary>
		private static IList<DataColumn> GetExternalKeyColumns(TTable model)
		{
			DataTable dataTable = model.Data.DataTableReference;
			IList<DataColumn> externalKeyDataColumns = new List<DataColumn>();
			if (dataTable != null && dataTable.IsExternal && dataTable.ExternalPrimaryKeyColumns != null)
			{
				foreach (DataColumnSignature keyColumn in dataTable.ExternalPrimaryKeyColumns)
				{
					externalKeyDataColumns.Add(dataTable.Columns[keyColumn.Name]);
				}
			}
			return externalKeyDataColumns;
		}

		/// <summary>
		/// Linear scan over all view rows. The first row whose key values all match wins, so
		/// duplicate keys resolve to the earliest row.
		/// </summary>
		private static bool TryGetDataRowIndexForKeyValues(TTable model, List<object> keyValues, out int dataViewRowIndex)
		{
			dataViewRowIndex = -1;

			DataView2WithHierarchies plotView = model.PlotDataModel.View;
			if (plotView == null)
			{
				return false;
			}

			//Find the keys for this row
			IList<DataColumn> keyDataColumns = GetExternalKeyColumns(model);
			if (keyDataColumns.Count == 0)
			{
				return false;
			}
			foreach (DataColumn keyDataColumn in keyDataColumns)
			{
				IDataColumn dataViewKeyColumn;
				if (!plotView.TryGetColumn(keyDataColumn.Name, out dataViewKeyColumn))
				{
					return false;
				}
			}

			//Build cursors for the key columns
			DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(plotView);
			List<IDataRowCompatibleCursor> keyValueCursors = new List<IDataRowCompatibleCursor>();
			foreach (DataColumn dataColumn in keyDataColumns)
			{
				keyValueCursors.Add(dataRowCursorBuilder.Create(dataColumn));
			}

			//Go through all the rows and find a row with the key values
			int counter = 0;
			using (DataRowCursor2 rowEnum = dataRowCursorBuilder.Build())
			{
				while (rowEnum.MoveNext())
				{
					int colIndex = 0;
					foreach (IDataRowCompatibleCursor keyValueCursor in keyValueCursors)
					{
						object dataKeyValue = keyValueCursor.IsCurrentValueValid ? keyValueCursor.CurrentValueAsObject : null;
						object tempKeyValue = keyValues[colIndex];
						// Two nulls count as a match; any other pair is compared with Equals on
						// the current data value.
						if (!((dataKeyValue == null && tempKeyValue == null) || (dataKeyValue != null && dataKeyValue.Equals(tempKeyValue))))
						{
							break;
						}
						colIndex++;

						if (colIndex == keyValues.Count)
						{
							dataViewRowIndex = counter;
							return true;
						}
					}
					counter++;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// This is used for normal table cells
	/// </summary>
	internal class TablePlotCellId : TablePlotBaseCellId<TablePlot>
	{
		public TablePlotCellId(TableLayoutInternalFromVisualization<TablePlot> layout, CellPosition position) : base(layout, position) { }
	}

	/// <summary>
	/// This is used for details-on-demand table cells
	/// </summary>
	internal class DetailsOnDemandCellId : TablePlotBaseCellId<DetailsOnDemandTablePlot>
	{
		public DetailsOnDemandCellId(TableLayoutInternalFromVisualization<DetailsOnDemandTablePlot> layout, CellPosition position) : base(layout, position) { }
	}

	/// <summary>
	/// Cell ID for the CrossTablePlot
	/// </summary>
	internal class CrossTableCellId : CellId<CrossTablePlot>
	{
		public CrossTableCellId(TableLayoutInternalFromVisualization<CrossTablePlot> layout, CellPosition position) :
			this(layout, position, IsStreaming(layout.Plot.Data.DataTableReference))
		{ }

		readonly object[] rowHeaderValues = { };
		readonly object[] columnHeaderValues = { };

		/// <summary>
		/// Non-streaming cells keep their plain position. Streaming cells store the header category
		/// values of their row and/or column so they can be found again after the data changes.
		/// </summary>
		internal CrossTableCellId(TableLayoutInternalFromVisualization<CrossTablePlot> layout, CellPosition position,
			bool isStreaming)
			: base(position)
		{
			if (!isStreaming)
			{
				//We just use row/col index for non-streaming
				return;
			}

			CrossTablePlot model = layout.Plot;
			
			// Cells in the top-left corner region, where row and column headers overlap, have no
			// categories and stay fixed by index.
			if (position.RowIndex < layout.HeaderRowCount && position.ColIndex < layout.HeaderColumnCount)
			{
				//This is a cell region (in the upper left corner of the cross table), just use row/col index
				return;
			}

			if (position.ColIndex >= layout.HeaderColumnCount && layout.HeaderRowCount > 0)
			{
				//Below the column header area (but not on a cell region) - we need to determine which column these values belong to, and save those values as identifiers for the cell
				CellRange colHeaderRange = CellRange.SafeCreate(0, position.ColIndex, layout.HeaderRowCount - 1, position.ColIndex);
				List<object> colCatVals = new List<object>();
				foreach (CrossTableCellStruct cell in model.CellMap.GetCells(colHeaderRange))
				{
					colCatVals.Add(cell.CrossTableCell.Value);
				}
				columnHeaderValues = colCatVals.ToArray();
			}

			if (position.RowIndex >= layout.HeaderRowCount && layout.HeaderColumnCount > 0)
			{
				//To the right of the leftmost row header area (but not on a cell region) - we need to determine which row these values belong to, and save those values as identifiers for the cell
				CellRange rowHeaderRange = CellRange.SafeCreate(position.RowIndex, 0, position.RowIndex, layout.HeaderColumnCount - 1);
				List<object> rowCatVals = new List<object>();
				foreach (CrossTableCellStruct cell in model.CellMap.GetCells(rowHeaderRange))
				{
					rowCatVals.Add(cell.CrossTableCell.Value);
				}
				rowHeaderValues = rowCatVals.ToArray();
			}
		}

		public override bool TryGetCellPosition(TableLayoutInternalFromVisualization<CrossTablePlot> layout, out CellPosition position)
		{
			int rowIndex;
			// If the header area has vanished or the categories are no longer present, the cell
			// cannot be placed and Empty is returned.
			if (rowHeaderValues.Length > 0)
			{
				if (layout.HeaderColumnCount == 0)
				{
					position = CellPosition.Empty;
					return false;
				}
				int counter;
				if (TryFindRowHeaderCategories(layout, rowHeaderValues, out counter))
					rowIndex = counter + layout.HeaderRowCount;
				else
				{
					position = CellPosition.Empty;
					return false;
				}
			}
			else
			{
				rowIndex = this.Position.RowIndex;
			}

			int colIndex;
			if (columnHeaderValues.Length > 0)
			{
				if (layout.HeaderRowCount == 0)
				{
					position = CellPosition.Empty;
					return false;
				}
				int counter;
				if (TryFindColumnHeaderCategories(layout, columnHeaderValues, out counter))
					colIndex = counter + layout.HeaderColumnCount;
				else
				{
					position = CellPosition.Empty;
					return false;
				}
			}
			else
			{
				colIndex = this.Position.ColIndex;
			}

			position = new CellPosition(rowIndex, colIndex);
			return true;
		}

		/// <summary>
		/// Each half is either the plain index or a hash of the header values, joined by a colon,
		/// for example "3:ab12".
		/// </summary>
		public override string GetTupleId()
		{
			string rowStr;
			if (rowHeaderValues.Length == 0)
			{
				rowStr = this.Position.RowIndex.ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				rowStr = HashValueBuilder.CreateHashValueForDataValues(rowHeaderValues).AsHexString();
			}

			var colStr = columnHeaderValues.Length == 0
							 ? this.Position.ColIndex.ToString(CultureInfo.InvariantCulture)
							 : HashValueBuilder.CreateHashValueForDataValues(columnHeaderValues).AsHexString();
			return rowStr + ":" + colStr;
		}

		/// <summary>
		/// Cells are read row by row over the row-header block, so every HeaderColumnCount values
		/// form one row's categories. counter is the data-row offset below the headers.
		/// </summary>
		private static bool TryFindRowHeaderCategories(TableLayoutInternalFromVisualization<CrossTablePlot> layout, object[] categories, out int counter)
		{
			int index = 0;
			counter = 0;
			object[] currentValues = new object[categories.Length];
			CrossTablePlot model = layout.Plot;


			CellRange checkRange = CellRange.SafeCreate(layout.HeaderRowCount, 0, layout.RowCount - 1, layout.HeaderColumnCount - 1);
			foreach (CrossTableCellStruct cell in model.CellMap.GetCells(checkRange))
			{
				currentValues[index] = cell.CrossTableCell.Value;
				index++;
				if (index == categories.Length)
				{

					index = 0;
					if (AreEqual(currentValues, categories))
					{
						return true;
					}
					counter++;
				}
			}
			counter = -1;

			return false;
		}

		/// <summary>
		/// Compares each column's header values, top to bottom, against the stored categories. The
		/// match offset counts from the first non-header column.
		/// </summary>
		private static bool TryFindColumnHeaderCategories(TableLayoutInternalFromVisualization<CrossTablePlot> layout, object[] categories, out int counter)
		{
			counter = 0;
			var currentValues = new object[categories.Length];
			var headerRange = CellRange.SafeCreate(0,
					layout.HeaderColumnCount, layout.HeaderRowCount - 1, layout.ColumnCount - 1);

			var headerRows = GetHeaderRows(layout);

			for (int c = 0; c < headerRange.ColumnCount; ++c)
			{
				for (int r = 0; r < headerRange.RowCount; ++r)
				{
					currentValues[r] = headerRows[r][c];
				}
				if (AreEqual(categories, currentValues))
				{
					counter = c;
					return true;
				}
			}
			counter = -1;

			return false;
		}

		/// <summary>
		/// Transposes the header block into one list per header row, filling in cell-map order with
		/// columns wrapping into the next row.
		/// </summary>
		private static ChunkedList<object>[] GetHeaderRows(TableLayoutInternalFromVisualization<CrossTablePlot> layout)
		{
			var range = CellRange.SafeCreate(0, layout.HeaderColumnCount,
										layout.HeaderRowCount - 1, layout.ColumnCount - 1);

			ChunkedList<object>[] rows = new ChunkedList<object>[range.RowCount];
			for (int r = 0; r < rows.Length; r++)
			{
				rows[r] = new ChunkedList<object>(range.ColumnCount);
			}

			int c = 0;
			int r2 = 0;
			foreach (var cell in layout.Plot.CellMap.GetCells(range))
			{
				rows[r2].Add(cell.CrossTableCell.Value);

				c++;
				if (c == range.ColumnCount)
				{
					c = 0;
					r2++;
				}
			}
			return rows;
		}

		/// <summary>
		/// Element-wise comparison with object.Equals, so two nulls compare equal.
		/// </summary>
		private static bool AreEqual(object[] a, object[] b)
		{
			if (a.Length != b.Length)
			{
				return false;
			}

			for (int i = 0; i < a.Length; i++)
			{
				if (!Equals(a[i], b[i]))
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Contains the "Cell margins" used for the different types of cells in the various tables.
	/// For example, the frozen row has a 1px wider cell margin than other rows in a table plot since the frozon row margin should have a slightly darker color than other rows
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CellMargins
	{
		/// <summary>
		/// The frozen row's bottom margin is 9 instead of 8, which leaves room for its darker
		/// separator.
		/// </summary>
		public static readonly CellMargins Default = new CellMargins(
																		new Components.Margins(2, 2, 8, 9),
																		new Components.Margins(2, 2, 8, 8));

		private readonly Components.Margins frozenRowMargin;
		private readonly Components.Margins valueCellMargin;

		public CellMargins(Components.Margins frozenRowMargin, Components.Margins valueCellMargin)
		{
			this.frozenRowMargin = frozenRowMargin;
			this.valueCellMargin = valueCellMargin;
		}

		/// <summary>
		/// The frozen row has 1px wider cell margin than other rows in a table plot because the frozon row margin
		/// should have a slightly darker background color than other rows.
		/// </summary>
		public Components.Margins FrozenRowMargin => frozenRowMargin;

		public Components.Margins ValueCellMargin => valueCellMargin;

		public static bool operator ==(CellMargins left, CellMargins right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(CellMargins left, CellMargins right)
		{
			return !Equals(left, right);
		}

		public bool Equals(CellMargins other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			return other.frozenRowMargin.Equals(frozenRowMargin) && other.valueCellMargin.Equals(valueCellMargin);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != typeof(CellMargins)) return false;
			return Equals((CellMargins)obj);
		}

		public override int GetHashCode()
		{
			// Multiplying by 397 mixes the two hashes, so swapping the frozen and value margins
			// usually changes the result.
			return frozenRowMargin.GetHashCode() * 397 + valueCellMargin.GetHashCode();
		}
	}
}
