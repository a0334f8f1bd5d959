/*
 * Exposes a heat map data source's flat cell array as a row-by-row reader. The constructor creates
 * one real-valued column named "column" plus its index for each matrix column, and pairs it with a
 * setter. Each successful MoveNextCore advances the shared row number, then every setter copies
 * its cell for that row into its column's mutable cursor.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[DoNotUseOutsideAssembly]
	internal class HeatMapDataRowReader : DataRowReader
	{

		private readonly ResultProperties resultProperties;
		private readonly List<DataRowReaderColumn> columns;
		private readonly HeatMapCursorSetter[] setters;
		private readonly HeatMapDataSource dataSource;

		/// <summary>
		/// Starts at -1 so the first MoveNextCore lands on row 0; ResetCore restores it.
		/// </summary>
		private int rowNumber = -1;

		public HeatMapDataRowReader(HeatMapDataSource dataSource)
		{
			this.resultProperties = new ResultProperties();
			this.columns = new List<DataRowReaderColumn>();
			this.rowNumber = -1;
			this.dataSource = dataSource;

			List<HeatMapCursorSetter> setters = new List<HeatMapCursorSetter>();

			for (int i = 0; i < dataSource.ColumnCount; i++)
			{
				DataRowReaderColumn column = new DataRowReaderColumn("column" + i, DataType.Real, new DataColumnProperties(), DataValueCursor.CreateMutableCursor(DataType.Real), this.dataSource.AllDataOrigin);
				this.columns.Add(column);
				setters.Add(new HeatMapCursorSetter(column, i, dataSource, this));
			}

			this.setters = setters.ToArray();
		}

		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return this.columns;
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			return this.resultProperties;
		}

		protected override bool MoveNextCore()
		{
			this.rowNumber++;
			// Compares after incrementing, so rows 0 to RowCount - 1 are read; with zero rows the
			// first call already returns false.
			if (this.rowNumber == this.dataSource.RowCount)
			{
				return false;
			}
			for (int i = 0; i < this.setters.Length; i++)
			{
				this.setters[i].MoveNext();
			}
			return true;
		}

		protected override void ResetCore()
		{
			this.rowNumber = -1;
		}

		private class HeatMapCursorSetter
		{
			private readonly int columnId;
			private readonly DataValue<double> result;
			private readonly HeatMapDataSource dataSource;
			private readonly HeatMapDataRowReader rowReader;

			public HeatMapCursorSetter(DataRowReaderColumn column, int columnId, HeatMapDataSource dataSource, HeatMapDataRowReader rowReader)
			{
				this.columnId = columnId;
				this.dataSource = dataSource;
				this.rowReader = rowReader;
				// Keeps the column's own mutable value, so writing it changes what the column's
				// cursor reports.
				this.result = ((MutableValueCursor<double>)column.Cursor).MutableDataValue;
			}

			public void MoveNext()
			{
				// Cells are stored row by row: with 3 columns, row 2 and column 1 read index 2 * 3
				// + 1 = 7.
				this.result.ValidValue = this.dataSource.CellValues[(this.rowReader.rowNumber * this.dataSource.ColumnCount) + this.columnId];
			}
		}
	}
}
