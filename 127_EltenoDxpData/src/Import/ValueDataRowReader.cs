/*
 * Exposes a single value as a data source with one column and one row: the column is named "Value"
 * and reads from a cursor that holds the given value.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Import
{
    internal class ValueDataRowReader<T> : DataRowReader
    {
        private readonly DataRowReaderColumn column;
        /// <summary>
        /// Lets MoveNextCore return true once after construction or Reset, and false after that.
        /// </summary>
        private bool first = true;

        public ValueDataRowReader(DataType dataType, T value, ColumnOrigin origin)
        {
            var cursor = new MutableValueCursor<T>(dataType);
            this.column = new DataRowReaderColumn("Value", dataType, new DataColumnProperties(), cursor, origin);
            // The value lives in the cursor, which the column reads, rather than in the reader
            // itself.
            cursor.MutableDataValue.ValidValue = value;
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return new[] { this.column };
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            if (this.first) {
             this.first = false;
             return true;
            }

            return false;
        }

        protected override void ResetCore()
        {
            this.first = true;
        }
    }
}
