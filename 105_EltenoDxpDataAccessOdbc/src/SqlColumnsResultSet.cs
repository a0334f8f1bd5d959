namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    internal class SqlColumnsResultSet : IEnumerable<SqlColumnsResultSet.SqlColumn>
    {
        private readonly List<SqlColumn> rows = new List<SqlColumn>();

        internal SqlColumnsResultSet()
        {
        }

        /// <summary>
        /// Copies the sequence, so later changes to the source do not affect this set.
        /// </summary>
        internal SqlColumnsResultSet(IEnumerable<SqlColumn> columns)
        {
            this.rows = columns.ToList();
        }

        public void Load(DataTable dataTable)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                this.rows.Add(SqlColumn.Load(row));
            }
        }

        /// <summary>
        /// Both enumerators walk the same list, and the generic one is the public one.
        /// </summary>
        public IEnumerator<SqlColumn> GetEnumerator()
        {
            return this.rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.rows.GetEnumerator();
        }

        /// <summary>
        /// Builds SqlColumn values from bound buffers using the first twelve catalog column
        /// ordinals. Column 0 is never read.
        /// </summary>
        internal class ResultConsumer : BufferBindingResultConsumer
        {
            private const int TABLE_CAT = 1;

            private const int TABLE_SCHEM = 2;

            private const int TABLE_NAME = 3;

            private const int COLUMN_NAME = 4;

            private const int DATA_TYPE = 5;

            private const int TYPE_NAME = 6;

            private const int COLUMN_SIZE = 7;

            private const int BUFFER_LENGTH = 8;

            private const int DECIMAL_DIGITS = 9;

            private const int NUM_PREC_RADIX = 10;

            private const int NULLABLE = 11;

            private const int REMARKS = 12;

            private readonly List<SqlColumn> rows = new List<SqlColumn>();

            internal SqlColumnsResultSet Result()
            {
                return new SqlColumnsResultSet(this.rows);
            }

            /// <summary>
            /// Called once per fetched row. NULLABLE is read as a short and cast to Nullable, and
            /// the nullable readers handle DECIMAL_DIGITS and NUM_PREC_RADIX, which can be absent.
            /// </summary>
            protected override void ConsumeBuffers()
            {
                var column = new SqlColumn(
                    this.ReadString(TABLE_CAT),
                    this.ReadString(TABLE_SCHEM),
                    this.ReadString(TABLE_NAME),
                    this.ReadString(COLUMN_NAME),
                    this.ReadShort(DATA_TYPE),
                    this.ReadString(TYPE_NAME),
                    this.ReadInt(COLUMN_SIZE),
                    this.ReadInt(BUFFER_LENGTH),
                    this.ReadNullableShort(DECIMAL_DIGITS),
                    this.ReadNullableShort(NUM_PREC_RADIX),
                    (Nullable)this.ReadShort(NULLABLE),
                    this.ReadString(REMARKS));

                this.rows.Add(column);
            }
        }

        internal class SqlColumn : ResultSetRow
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SqlColumn"/> class.
            /// </summary>
            /// <param name="tableCatalog">
            /// Catalog name. NULL if not applicable to the data source,
            /// or if the catalog name cannot be returned by an underlying API call.
            /// </param>
            /// <param name="tableSchema">
            /// Schema name. NULL if not applicable to the data source,
            /// or if the schema name cannot be returned by an underlying API call.
            /// </param>
            /// <param name="tableName">Table name.</param>
            /// <param name="columnName">Column name. This cannot be a null value.
            /// If this is a data source-specific, nonconformant column,
            /// the driver returns a zero-length string.</param>
            /// <param name="dataType">SQL data type. This cannot return a null value;
            /// if the data type cannot be determined, the driver returns SQL_UNKNOWN_TYPE.</param>
            /// <param name="typeName">Data source-dependent data-type name.</param>
            /// <param name="columnSize">
            /// Column size of the corresponding data type in the data source, based on the server data type,
            /// not the driver data type. If the data type does not have a column size attribute, NULL is returned.
            /// </param>
            /// <param name="bufferLength">
            /// The length, in bytes, of data transferred on
            /// <see cref="OdbcApi.SqlGetData"/> or <see cref="OdbcApi.SqlBindCol"/> if SQL_C_DEFAULT is specified.
            /// </param>
            /// <param name="decimalDigits">The decimal digits of the column size. NULL if not applicable to the data type.</param>
            /// <param name="numericPrecisionRadix">
            /// The number base of the column size. If the column size is in number of digits, the number base is 10 and the
            /// NumPrecRadix is either 10 or NULL.
            /// If the column size is in number of bits, the number base is 2 and the NumPrecRadix is 2.
            /// NULL if base is not applicable to the data type.
            /// </param>
            /// <param name="nullable">Indicates whether the data type accepts a NULL value.</param>
            /// <param name="remarks">Descriptive information about the column. This field is always a zero-length string.</param>
            [OdbcVersion("1.0", "3.0")]
            public SqlColumn(
                string tableCatalog,
                string tableSchema,
                string tableName,
                string columnName,
                short dataType,
                string typeName,
                int columnSize,
                int bufferLength,
                short? decimalDigits,
                short? numericPrecisionRadix,
                Nullable nullable,
                string remarks)
            {
                this.TableCatalog = tableCatalog;
                this.TableSchema = tableSchema;
                this.TableName = tableName;
                this.ColumnName = columnName;
                this.DataType = dataType;
                this.TypeName = typeName;
                this.ColumnSize = columnSize;
                this.BufferLength = bufferLength;
                this.DecimalDigits = decimalDigits;
                this.NumericPrecisionRadix = numericPrecisionRadix;
                this.Nullable = nullable;
                this.Remarks = remarks;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SqlColumn"/> class.
            /// </summary>
            /// <param name="tableCatalog">
            /// Catalog name. NULL if not applicable to the data source,
            /// or if the catalog name cannot be returned by an underlying API call.
            /// </param>
            /// <param name="tableSchema">
            /// Schema name. NULL if not applicable to the data source,
            /// or if the schema name cannot be returned by an underlying API call.
            /// </param>
            /// <param name="tableName">Table name.</param>
            /// <param name="columnName">Column name. This cannot be a null value.
            /// If this is a data source-specific, nonconformant column,
            /// the driver returns a zero-length string.</param>
            /// <param name="dataType">SQL data type. This cannot return a null value;
            /// if the data type cannot be determined, the driver returns SQL_UNKNOWN_TYPE.</param>
            /// <param name="typeName">Data source-dependent data-type name.</param>
            /// <param name="columnSize">
            /// Column size of the corresponding data type in the data source, based on the server data type,
            /// not the driver data type. If the data type does not have a column size attribute, NULL is returned.
            /// </param>
            /// <param name="bufferLength">
            /// The length, in bytes, of data transferred on
            /// <see cref="OdbcApi.SqlGetData"/> or <see cref="OdbcApi.SqlBindCol"/> if SQL_C_DEFAULT is specified.
            /// </param>
            /// <param name="decimalDigits">The decimal digits of the column size. NULL if not applicable to the data type.</param>
            /// <param name="numericPrecisionRadix">
            /// The number base of the column size. If the column size is in number of digits, the number base is 10 and the
            /// NumPrecRadix is either 10 or NULL.
            /// If the column size is in number of bits, the number base is 2 and the NumPrecRadix is 2.
            /// NULL if base is not applicable to the data type.
            /// </param>
            /// <param name="nullable">Indicates whether the data type accepts a NULL value.</param>
            /// <param name="remarks">Descriptive information about the column. This field is always a zero-length string.</param>
            /// <param name="columnDefault">
            /// String value of the default value for the column. NULL if the default value is not applicable.
            /// </param>
            /// <param name="sqlDataType">The SQL data type as defined in ODBC 3.x.</param>
            /// <param name="sqlDateTimeSubtype">
            /// The subtype code for datetime and interval data types. For other data types, this field returns NULL.
            /// </param>
            /// <param name="charOctetLength">
            /// Maximum length, in bytes, of a character or binary data type column. For all other data types,
            /// this field returns NULL.
            /// </param>
            /// <param name="ordinalPosition">The ordinal position of the column in the table.</param>
            /// <param name="isNullable">
            /// Indicates whether the data type accepts a NULL value. Returns one of the following values:
            /// YES if the column can include NULLs. NO if the column cannot include NULLs. zero-length string if nullability is unknown.
            /// </param>
            [OdbcVersion("3.0")]
            public SqlColumn(
                string tableCatalog,
                string tableSchema,
                string tableName,
                string columnName,
                short dataType,
                string typeName,
                int columnSize,
                int bufferLength,
                short? decimalDigits,
                short? numericPrecisionRadix,
                Nullable nullable,
                string remarks,
                string columnDefault,
                short sqlDataType,
                short sqlDateTimeSubtype,
                int? charOctetLength,
                int ordinalPosition,
                string isNullable)
            {
                this.TableCatalog = tableCatalog;
                this.TableSchema = tableSchema;
                this.TableName = tableName;
                this.ColumnName = columnName;
                this.DataType = dataType;
                this.TypeName = typeName;
                this.ColumnSize = columnSize;
                this.BufferLength = bufferLength;
                this.DecimalDigits = decimalDigits;
                this.NumericPrecisionRadix = numericPrecisionRadix;
                this.Nullable = nullable;
                this.Remarks = remarks;
                this.ColumnDefault = columnDefault;
                this.SqlDataType = sqlDataType;
                this.SqlDateTimeSubtype = sqlDateTimeSubtype;
                this.CharOctetLength = charOctetLength;
                this.OrdinalPosition = ordinalPosition;
                this.IsNullable = isNullable;
            }

            /// <summary>
            /// Gets the catalog name. NULL if not applicable to the data source,
            /// or if the catalog name cannot be returned by an underlying API call.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string TableCatalog { get; }

            /// <summary>
            /// Gets the schema name. NULL if not applicable to the data source,
            /// or if the schema name cannot be returned by an underlying API call.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string TableSchema { get; }

            /// <summary>
            /// Gets the table name.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string TableName { get; }

            /// <summary>
            /// Gets the column name. This cannot be a null value.
            /// If this is a data source-specific, nonconformant column,
            /// the driver returns a zero-length string.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string ColumnName { get; }

            /// <summary>
            /// Gets the SQL data type. This cannot return a null value;
            /// if the data type cannot be determined, the driver returns SQL_UNKNOWN_TYPE.
            /// </summary>
            [OdbcVersion("1.0")]
            internal short DataType { get; }

            /// <summary>
            /// Gets the data source-dependent data-type name.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string TypeName { get; }

            /// <summary>
            /// Gets the column size of the corresponding data type in the data source, based on the server data type,
            /// not the driver data type. If the data type does not have a column size attribute, NULL is returned.
            /// </summary>
            [OdbcVersion("1.0")]
            internal int ColumnSize { get; }

            /// <summary>
            /// Gets the length, in bytes, of data transferred on
            /// <see cref="OdbcApi.SqlGetData"/> or <see cref="OdbcApi.SqlBindCol"/> if SQL_C_DEFAULT is specified.
            /// </summary>
            [OdbcVersion("1.0")]
            internal int BufferLength { get; }

            /// <summary>
            /// Gets the decimal digits of the column size. NULL if not applicable to the data type.
            /// </summary>
            [OdbcVersion("1.0")]
            internal short? DecimalDigits { get; }

            /// <summary>
            /// Gets the number base of the column size. If the column size is in number of digits, the number base is 10 and the
            /// NumPrecRadix is either 10 or NULL.
            /// If the column size is in number of bits, the number base is 2 and the NumPrecRadix is 2.
            /// NULL if base is not applicable to the data type.
            /// </summary>
            [OdbcVersion("1.0")]
            internal short? NumericPrecisionRadix { get; }

            /// <summary>
            /// Gets a value indicating whether the data type accepts a NULL value.
            /// </summary>
            [OdbcVersion("1.0")]
            internal Nullable Nullable { get; }

            /// <summary>
            /// Gets descriptive information about the column. This field is always a zero-length string.
            /// </summary>
            [OdbcVersion("1.0")]
            internal string Remarks { get; }

            /// <summary>
            /// String value of the default value for the column. NULL if the default value is not applicable.
            /// </summary>
            [OdbcVersion("3.0")]
            internal string ColumnDefault { get; }

            /// <summary>
            /// The SQL data type as defined in ODBC 3.x.
            /// </summary>
            [OdbcVersion("3.0")]
            internal short SqlDataType { get; }

            /// <summary>
            /// The subtype code for datetime and interval data types. For other data types, this field returns NULL.
            /// </summary>
            [OdbcVersion("3.0")]
            internal short SqlDateTimeSubtype { get; }

            /// <summary>
            /// Maximum length, in bytes, of a character or binary data type column. For all other data types,
            /// this field returns NULL.
            /// </summary>
            [OdbcVersion("3.0")]
            internal int? CharOctetLength { get; }

            /// <summary>
            /// Gets the ordinal position of the column in the table.
            /// </summary>
            [OdbcVersion("3.0")]
            internal int OrdinalPosition { get; }

            /// <summary>
            /// Gets a value indicating whether the data type accepts a NULL value.
            /// Returns one of the following values:
            /// YES if the column can include NULLs. NO if the column cannot include NULLs. zero-length string if nullability is unknown.
            /// </summary>
            [OdbcVersion("3.0")]
            internal string IsNullable { get; }

            /// <summary>
            /// Reads only columns 1 to 12, so the 3.0 fields stay at their defaults even when the
            /// DataTable has them. COLUMN_SIZE and BUFFER_LENGTH are parsed as non-nullable and
            /// throw on a database NULL.
            /// </summary>
            public static SqlColumn Load(DataRow r)
            {
                return new SqlColumn(
                    ReadAsString(r[1]),
                    ReadAsString(r[2]),
                    ReadAsString(r[3]),
                    ReadAsString(r[4]),
                    ReadAsShort(r[5]),
                    ReadAsString(r[6]),
                    ReadAsInteger(r[7]),
                    ReadAsInteger(r[8]),
                    ReadAsNullableShort(r[9]),
                    ReadAsNullableShort(r[10]),
                    (Nullable)ReadAsInteger(r[11]),
                    ReadAsString(r[12]));
            }
        }

        /// <summary>
        /// Ordinals of the 3.0 catalog columns. They match the ResultConsumer constants for 1 to 12
        /// and extend them up to 18.
        /// </summary>
        private static class Col
        {
            internal const int TABLE_CAT = 1;

            internal const int TABLE_SCHEM = 2;

            internal const int TABLE_NAME = 3;

            internal const int COLUMN_NAME = 4;

            internal const int DATA_TYPE = 5;

            internal const int TYPE_NAME = 6;

            internal const int COLUMN_SIZE = 7;

            internal const int BUFFER_LENGTH = 8;

            internal const int DECIMAL_DIGITS = 9;

            internal const int NUM_PREC_RADIX = 10;

            internal const int NULLABLE = 11;

            internal const int REMARKS = 12;

            internal const int COLUMN_DEF = 13;

            internal const int SQL_DATA_TYPE = 14;

            internal const int SQL_DATETIME_SUB = 15;

            internal const int CHAR_OCTET_LENGTH = 16;

            internal const int ORDINAL_POSITION = 17;

            internal const int IS_NULLABLE = 18;
        }
    }
}
