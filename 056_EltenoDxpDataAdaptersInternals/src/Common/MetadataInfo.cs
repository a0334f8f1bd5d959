/*
 * Holds one column's metadata: column name, external type name, table name, precision and scale,
 * all fixed at construction and exposed read-only. The DataRow constructor reads a
 * schema-collection row by its COLUMN_NAME, TYPE_NAME, TABLE_NAME, BUFFER_LENGTH and
 * DECIMAL_DIGITS columns, while the other constructors take the values directly.
 */
using System;
using System.Data;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
    using DataRow = System.Data.DataRow;
    [System.ComponentModel.ImmutableObject(true)]
    internal class MetadataInfo {
        private readonly string columnName;
        private readonly string externalDataType;
        private readonly string tableName;
        private readonly int precision;
        private readonly int scale;

        public MetadataInfo(DataRow row) {
            // The string casts throw InvalidCastException if the cell is DBNull or not a string.
            columnName = (string)row["COLUMN_NAME"];
            // Only this constructor upper-cases the type name; the string constructors store it
            // exactly as given.
            externalDataType = ((string)row["TYPE_NAME"]).ToUpperInvariant();
            tableName = (string)row["TABLE_NAME"];
            // BUFFER_LENGTH becomes Precision. DBNull in either numeric column gives 0, and any
            // other value is converted with Convert.ToInt32, which accepts any IConvertible
            // numeric type the provider returns.
            precision = row["BUFFER_LENGTH"] is DBNull ? 0 : Convert.ToInt32(row["BUFFER_LENGTH"], CultureInfo.InvariantCulture);
            scale = row["DECIMAL_DIGITS"] is DBNull ? 0 : Convert.ToInt32(row["DECIMAL_DIGITS"], CultureInfo.InvariantCulture);
        }

        public MetadataInfo(string columnName, string externalTypeName, string tableName)
            : this(columnName, externalTypeName, tableName, 0, 0) {}

        public MetadataInfo(string columnName, string externalTypeName, string tableName, int precision, int scale) {
            this.columnName = columnName;
            this.externalDataType = externalTypeName;
            this.tableName = tableName;
            this.precision = precision;
            this.scale = scale;
        }

        public string ColumnName { get { return columnName; } }
        public string ExternalDataType { get { return externalDataType; } }
        public string TableName { get { return tableName; } }
        public int Precision { get { return precision; } }
        public int Scale { get { return scale; } }
    }
}
