/*
 * Turns each row of a buffer-bound result set into a table record with five string columns, and
 * hands the collected records back as a TablesResultSet.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Odbc
{
    internal class TablesResultReader : BufferBindingResultConsumer
    {
        private readonly List<TablesResultSet.Table> tables = new List<TablesResultSet.Table>();

        /// <summary>
        /// Result wraps the live list rather than a copy, so rows consumed after this call also
        /// appear in a set returned earlier.
        /// </summary>
        public TablesResultSet Result()
        {
            return new TablesResultSet(tables);
        }

        /// <summary>
        /// These column numbers are 1-based and follow the order the Table constructor takes.
        /// </summary>
        private const int TableCatalogIndex = 1;
        private const int SchemaNameIndex = 2;
        private const int TableNameIndex = 3;
        private const int TableTypeIndex = 4;
        private const int TableDescriptionIndex = 5;

        protected override void ConsumeBuffers()
        {
            var table = new TablesResultSet.Table(
                ReadString(TableCatalogIndex),
                ReadString(SchemaNameIndex),
                ReadString(TableNameIndex),
                ReadString(TableTypeIndex),
                ReadString(TableDescriptionIndex));
            tables.Add(table);
        }
    }
}
