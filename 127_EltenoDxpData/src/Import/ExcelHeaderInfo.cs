/*
 * Stores the row layout of an Excel import: the optional type row, the range of column-name rows,
 * the first data row and row counts. -1 marks the type row and the name rows as absent.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    [Serializable, NotPersisted]
    internal sealed class ExcelHeaderInfo
    {
        private int startDataRow;
        private int rowCount;
        private int excelFirstRow;
        private int excelLastRow;

        /// <summary>
        /// -1 means there is no such row. HasTypeRow and HasColumnNameRow test for exactly this
        /// value.
        /// </summary>
        private int typeRow = -1;
        private int columnNameRowStart = -1;
        private int columnNameRowEnd = -1;


        [DoNotUseOutsideAssembly]
        internal ExcelHeaderInfo() { }

        public bool HasTypeRow
        {
            get
            {
                return typeRow != -1;
            }
        }

        /// <summary>
        /// Only the start row is checked, so a set start with an end left at -1 still reports a
        /// name row.
        /// </summary>
        public bool HasColumnNameRow
        {
            get
            {
                return columnNameRowStart != -1;
            }
        }

        public int ColumnNameRowStart
        {
            get { return columnNameRowStart; }
            set { columnNameRowStart = value; }
        }

        public int ColumnNameRowEnd
        {
            get { return columnNameRowEnd; }
            set { columnNameRowEnd = value; }
        }

        public int TypeRow
        {
            get { return typeRow; }
            set { typeRow = value; }
        }

        public int StartDataRow
        {
            get { return startDataRow; }
            set { startDataRow = value; }
        }

        public int RowCount
        {
            get { return rowCount; }
            set { rowCount = value; }
        }

        public int ExcelLastRow
        {
            get { return excelLastRow; }
            set { excelLastRow = value; }
        }

        public int ExcelFirstRow
        {
            get { return excelFirstRow; }
            set { excelFirstRow = value; }
        }

        /// <summary>
        /// Creates a shallow copy of the Header info
        /// </summary>
        public ExcelHeaderInfo Clone()
        {
            // Every field is an int, so the shallow copy shares nothing with the original.
            return (ExcelHeaderInfo)this.MemberwiseClone();
        }
    }
}
