using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A DataRowReader that enumerates data in a table plots cell map.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TablePlotDataRowReader : DataRowReader
    {
        /// <summary>
        /// The plot that contains the data.
        /// </summary>
        private readonly TablePlotBase plot;

        /// <summary>
        /// Column names of the columns to enumerate.
        /// </summary>
        private readonly IEnumerable<string> columnNames;

        /// <summary>
        /// True if only marked data values are to be enumerated.
        /// </summary>
        private readonly bool onlyMarked;

        /// <summary>
        /// The plot's cell map.
        /// </summary>
        private readonly TablePlotCellMap cellMap;

        /// <summary>
        /// The row number of the current row.
        /// </summary>
        private int rowNumber;

        /// <summary>
        /// A set of all marked visible rows. Filled when onlyMarked is true and reset after each Reset() call.
        /// </summary>
        private IndexSet markedRows;

        /// <summary>
        /// Values cached by retrieval. The size of the cache may vary through the lifetime of this object.
        /// </summary>
        private List<DataValue[]> cachedColumnValues;

        /// <summary>
        /// The first row number (inclusive) cached in cachedColumnValues.
        /// </summary>
        private int firstCachedRow = -1;

        /// <summary>
        /// The last row number (inclusive) cached in cachedColumnValues.
        /// </summary>
        private int lastCachedRow = -1;

        /// <summary>
        /// Properties of the result.
        /// </summary>
        private readonly ResultProperties properties = new ResultProperties();

        /// <summary>
        /// Creates a new instance of TablePlotDataRowReader. This instance will be set
        /// to the initial state until MoveNext is called.
        /// </summary>
        /// <param name="plot">The plot containing the data.</param>
        /// <param name="columnNames">Column names of columns to enumerate.</param>
        /// <param name="onlyMarked">True if only marked rows should be enumerated.</param>
        public TablePlotDataRowReader(TablePlotBase plot, IEnumerable<string> columnNames, bool onlyMarked)
        {
            // Keeps the plot so that columns and marked rows are read from it on each call, while
            // the cell map is captured once here.
            this.plot = plot;
            this.cellMap = plot.CellMap;
            this.columnNames = columnNames;
            this.onlyMarked = onlyMarked;
            // Starts before the first row so that the first MoveNext moves to row 0; Reset sets
            // the same state again.
            this.rowNumber = -1;
            this.Reset();
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            // Columns are looked up by name in the plot's current table columns, so the subset
            // follows the plot's column order and not the order of the names.
            IEnumerable<TableColumn> columnSubset = this.plot.TableColumns.ColumnsFromNames(this.columnNames);

            // Maps each column name to its position among all table columns, because the cache
            // holds one array per table column and not only for the requested subset.
            Dictionary<string, int> columnToIndex = new Dictionary<string, int>();
            for (int c = 0; c < this.plot.TableColumns.Count; c++)
                columnToIndex[this.plot.TableColumns[c].Name] = c;

            foreach (TableColumn tableColumn in columnSubset)
            {
                string name = tableColumn.Name;
                DataType dataType = tableColumn.DataType;
                yield return new DataRowReaderColumn(name, dataType, tableColumn.Properties, dataType.Accept(new CursorCreator(this, columnToIndex[name])), tableColumn.Origin);
            }
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return this.properties;
        }

        protected override bool MoveNextCore()
        {
            // A plot with no columns has no rows to read, and this check also keeps the batch-size
            // division below from dividing by zero.
            if (this.cellMap.ColCount == 0)
                return false;

            do
            {
                this.rowNumber++;
                // The row count is read again on every step, so a cell map that shrinks ends the
                // enumeration instead of reading past its end.
                int rowCount = this.cellMap.RowCount;
                if (this.rowNumber >= rowCount)
                    return false;
                else if (!this.onlyMarked)
                    break;
                else if (this.markedRows == null || this.markedRows.Capacity != rowCount)
                    this.markedRows = this.plot.GetMarkedRows_DoNotUseForNewCode();
            }
            while (!this.markedRows[this.rowNumber]);

            // Fetch 100k cells at a time
            int rowCountPerFetch = Math.Max(Math.Min(100000 / this.cellMap.ColCount, 5000), 100);

            if (this.cachedColumnValues == null)
            {
                // Create the cache for the first time
                this.cachedColumnValues = new List<DataValue[]>();
                // One array per table column, sized once from the column count at the time of this
                // first move; later batches reuse these arrays.
                foreach (TableColumn tableColumn in this.plot.TableColumns)
                    this.cachedColumnValues.Add(new DataValue[rowCountPerFetch]);
            }

            // A batch is fetched only when the current row falls outside the cached range. In
            // marked-only mode a skip past the end starts a new batch at the current row.
            if (this.rowNumber < this.firstCachedRow || this.rowNumber > this.lastCachedRow)
            {
                // Example: at row 4900 with 5000 rows per fetch, this asks for rows 4900 through
                // 9899, then clips to the last row of the cell map.
                int lastCountToFetch = this.rowNumber + rowCountPerFetch - 1;
                lastCountToFetch = Math.Min(lastCountToFetch, this.cellMap.RowCount - 1);

                TablePlotCellMap.GetCellValues(this.plot, this.rowNumber, lastCountToFetch, this.cachedColumnValues);
                this.firstCachedRow = this.rowNumber;
                this.lastCachedRow = lastCountToFetch;
            }

            return true;
        }

        protected override void ResetCore()
        {
            // Clearing the cached range makes the next move refetch, even though the cache arrays
            // are kept.
            this.markedRows = null;
            this.rowNumber = -1;
            this.firstCachedRow = -1;
            this.lastCachedRow = -1;
        }

        private class CursorCreator : DataTypeVisitorAdapter<DataValueCursor>
        {
            private readonly TablePlotDataRowReader owner;
            private readonly int columnIndex;

            public CursorCreator(TablePlotDataRowReader owner, int columnIndex)
            {
                this.owner = owner;
                this.columnIndex = columnIndex;
            }

            protected override DataValueCursor Visit<T>(DataType dataType)
            {
                return new CellMapDataValueCursor<T>(this.owner, dataType, this.columnIndex);
            }
        }

        /// <summary>
        /// DataValueCursor that wraps a table plot's value cursor.
        /// </summary>
        /// <typeparam name="T">Type of cursor value.</typeparam>
        private class CellMapDataValueCursor<T> : DataValueCursor<T>
        {
            private readonly DataType dataType;
            private readonly TablePlotDataRowReader owner;
            private readonly int columnIndex;

            public CellMapDataValueCursor(TablePlotDataRowReader owner, DataType dataType, int columnIndex)
            {
                this.owner = owner;
                this.columnIndex = columnIndex;
                this.dataType = dataType;
            }

            public override T CurrentValue
            {
                // The cast assumes the cell value has a valid value of type T; check
                // IsCurrentValueValid first for missing values.
                get { return (T) this.CurrentDataValue.ValidValue; }
            }

            public override DataValue CurrentDataValue
            {
                get
                {
                    // The position within the batch is valid only after a successful MoveNext;
                    // before that the row number is -1, which gives an index outside the array.
                    int index = owner.rowNumber - owner.firstCachedRow;
                    return owner.cachedColumnValues[this.columnIndex][index];
                }
            }

            public override bool IsCurrentValueValid
            {
                get { return this.CurrentDataValue.HasValidValue; }
            }

            internal override DataType DataType
            {
                get { return this.dataType; }
            }
        }
    }
}
