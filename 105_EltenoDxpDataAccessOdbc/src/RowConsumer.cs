/*
 * Reads one result row into a DataRow through an array of cell consumers, one per column, built
 * from the column descriptors.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Data;

    internal class RowConsumer
    {
        private readonly CellConsumer[] consumers;

        public RowConsumer(CellConsumer[] consumers)
        {
            this.consumers = consumers;
        }

        public static RowConsumer TableBuilder(IOdbcDriverManager driverManager, ColDesc[] descriptors)
        {
            // Consumer index i matches descriptor i and DataRow column i, so ReadRow can use the
            // column number for both.
            var result = new CellConsumer[descriptors.Length];
            for (var i = 0; i < descriptors.Length; i++)
            {
                var columnType = descriptors[i].OdbcType;
                if (columnType == OdbcTypeCode.SqlWLongVarChar || columnType == OdbcTypeCode.SqlWChar)
                {
                    result[i] = new DataTableStringConsumer(driverManager, i, descriptors[i]);
                }
                else
                {
                    result[i] = new DataTableStringConsumer(driverManager, i, descriptors[i]);
                }
            }

            return new RowConsumer(result);
        }

        public void ReadRow(DataRow row, Handle connectionHandle)
        {
            // First cell is an internal bookmark
            for (var column = 1; column < this.consumers.Length; column++)
            {
                // Starting at 1 leaves the bookmark column untouched; every other cell is read in
                // ascending column order with the handle passed in.
                row[column] = this.consumers[column].Read(connectionHandle);
            }
        }
    }
}
