using System;
using System.Collections.Generic;
using System.Data;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// The column descriptions of a result, as the server sends them: one metadata row per
    /// column, holding the column name, its CompositeDbType code and, where sent, its size,
    /// precision, scale and whether it allows nulls.
    /// </summary>
    internal sealed class CompositeDataReaderMetaData
    {
        private const int NameField = 0;
        private const int TypeField = 1;
        private const int SizeField = 2;
        private const int PrecisionField = 3;
        private const int ScaleField = 4;
        private const int NullableField = 5;

        private readonly object[][] rows;
        private readonly Logger logger;
        private readonly Dictionary<string, int> ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public CompositeDataReaderMetaData(object[][] rows, Logger logger)
        {
            this.rows = rows ?? new object[0][];
            this.logger = logger;
            // The first column of a name wins when names repeat.
            for (int i = this.rows.Length - 1; i >= 0; i--)
            {
                ordinals[GetColumnName(i)] = i;
            }
        }

        public int GetColumnCount()
        {
            return rows.Length;
        }

        public string GetColumnName(int ordinal)
        {
            return Convert.ToString(Field(ordinal, NameField));
        }

        /// <summary>
        /// The column's CompositeDbType code.
        /// </summary>
        public int GetColumnType(int ordinal)
        {
            object type = Field(ordinal, TypeField);
            return type == null ? (int) CompositeDbType.OTHER : Convert.ToInt32(type);
        }

        /// <summary>
        /// The 0-based position of the named column (compared without case).
        /// </summary>
        public int GetOrdinal(string name)
        {
            int ordinal;
            if (name == null || !ordinals.TryGetValue(name, out ordinal))
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        /// <summary>
        /// One row per column with the usual schema table columns.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            DataTable table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("ColumnSize", typeof(int));
            table.Columns.Add("NumericPrecision", typeof(int));
            table.Columns.Add("NumericScale", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            table.Columns.Add("ProviderType", typeof(int));
            table.Columns.Add("DataTypeName", typeof(string));
            table.Columns.Add("AllowDBNull", typeof(bool));

            for (int i = 0; i < rows.Length; i++)
            {
                CompositeDbType type = (CompositeDbType) GetColumnType(i);
                DataRow row = table.NewRow();
                row["ColumnName"] = GetColumnName(i);
                row["ColumnOrdinal"] = i;
                row["ColumnSize"] = IntField(i, SizeField);
                row["NumericPrecision"] = IntField(i, PrecisionField);
                row["NumericScale"] = IntField(i, ScaleField);
                row["DataType"] = CompositeDbTypeHelper.GetCSharpType(type);
                row["ProviderType"] = (int) type;
                row["DataTypeName"] = CompositeDbTypeHelper.GetTypeName(type);
                object nullable = Field(i, NullableField);
                row["AllowDBNull"] = nullable == null || Convert.ToBoolean(nullable);
                table.Rows.Add(row);
            }
            if (logger != null && logger.IsDebugEnabled)
            {
                logger.debug("CompositeDataReaderMetaData.GetSchemaTable() " + rows.Length + " columns");
            }
            return table;
        }

        private object Field(int ordinal, int field)
        {
            if (ordinal < 0 || ordinal >= rows.Length)
            {
                throw new IndexOutOfRangeException(ordinal.ToString());
            }
            object[] row = rows[ordinal];
            return row != null && field < row.Length ? row[field] : null;
        }

        private object IntField(int ordinal, int field)
        {
            object value = Field(ordinal, field);
            return value == null ? (object) DBNull.Value : Convert.ToInt32(value);
        }
    }
}
