/*
 * Holds one column's catalog metadata: its catalog, schema and table, its name and type, and its
 * size, decimal-digit and datetime-precision values.
 */
namespace Elteno.Dxp.Data.Adapters.Netezza
{
    internal sealed class ColumnModel
    {
        public string TABLE_CAT { get; set; }
        public string TABLE_SCHEM { get; set; }
        public string TABLE_NAME { get; set; }
        public string COLUMN_NAME { get; set; }
        public string COLUMN_TYPE { get; set; }
        public int COLUMN_SIZE { get; set; }
        public short DECIMAL_DIGITS { get; set; }
        public short DATETIME_PRECISION { get; set; }
    }
}
