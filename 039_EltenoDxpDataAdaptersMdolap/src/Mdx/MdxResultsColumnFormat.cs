using System.Data;

using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    /// <summary>
    /// Class that describes the result format and is also used for converting the column values to the correct datatype.
    /// </summary>
    internal class MdxResultsColumnFormat {
        private readonly string columnName;

        /// <summary>
        /// Stays 0 until PrepareMetadata runs, so before that GetValue reads column 0 instead of
        /// failing.
        /// </summary>
        private int columnIndex;

        public MdxResultsColumnFormat(string columnName) {
            this.columnName = columnName;
        }

        /// <summary>
        /// Gets the index of the column, returns -1 if not found.
        /// </summary>
        /// <value>The index.</value>
        public int ColumnIndex {
            get {
                return columnIndex;
            }
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName {
            get {
                return columnName;
            }
        }

        /// <summary>
        /// Prepares the meta data for column descriptions.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        public virtual void PrepareMetadata(DataTable dataTable) {
            // A null table or an unknown name gives -1, which makes GetValue throw.
            columnIndex = dataTable == null ? -1 : dataTable.Columns.IndexOf(columnName);
        }

        /// <summary>
        /// Gets the value for the specified column.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The value for column</returns>
        public virtual object GetValue(DataRow row) {
            if (ColumnIndex == -1) {
                throw ExceptionHelper.InvalidOperation(
                    "Index is not valid. PrepareMetadata was probably not called.");
            }

            // ItemArray builds a new array of all values on every call.
            return row.ItemArray[ColumnIndex];
        }
    }
}
