/*
 * Holds table metadata rows as a read-only list, each row keeping catalog, schema, name, type and
 * remarks strings.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Odbc
{
    internal class TablesResultSet
    {
        internal class Table : ResultSetRow
        {
            public Table(string catalog, string schema, string name, string type, string remarks)
            {
                Catalog = catalog;
                Schema = schema;
                Name = name;
                Type = type;
                Remarks = remarks;
            }

            internal string Catalog { get; }
            internal string Schema { get; }
            internal string Name { get; }
            internal string Type { get; }
            internal string Remarks { get; }

            /// <summary>
            /// Writes every field as a labelled pair, and a null field prints as empty text because
            /// string concatenation treats null as empty.
            /// </summary>
            public override string ToString()
            {
                return @"Catalog: " + Catalog + @", Schema: " + Schema + @", Name: " + Name + @", Type: " + Type + @", Remarks: " + Remarks;
            }
        }

        /// <summary>
        /// The list is stored as given without copying, so later changes to the caller's list show
        /// through Tables.
        /// </summary>
        public TablesResultSet(IReadOnlyList<Table> tables)
        {
            Tables = tables;
        }

        internal IReadOnlyList<Table> Tables { get; }
    }
}
