/*
 * Presents one binary value as a data source with one column and one row. The constructor puts the
 * blob into a cursor bound to a column named "Value". MoveNextCore reports a single row, and
 * ResetCore rearms it so the row can be read again.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Extension
{
    internal class BlobDataRowReader: CustomDataRowReader
    {
        private readonly DataRowReaderColumn column;
        private readonly MutableValueCursor<BinaryLargeObject> cursor;
        
        /// <summary>
        /// True until the first MoveNextCore call hands out the single row.
        /// </summary>
        private bool first = true;

        public BlobDataRowReader(BinaryLargeObject blob, ColumnOrigin origin)
        {
            const string columnName = "Value";
            cursor = new MutableValueCursor<BinaryLargeObject>(DataType.Binary);
            column = new DataRowReaderColumn(columnName, DataType.Binary, new DataColumnProperties(), cursor, origin);
            // The value is set once, so every read of the row sees this same blob.
            cursor.MutableDataValue.ValidValue = blob;
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return new DataRowReaderColumn[] {column};
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            if (first)
            {
                first = false;
                return true;
            }
            
            return false;
        }

        protected override void ResetCore()
        {
            first = true;
        }
    }
}
