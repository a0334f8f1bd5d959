/*
 * Holds data table schemas as a named read-only collection. Once the base collection is built, it
 * precomputes the sub-list of schemas that carry a custom query, keeping their enumeration order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Contains a number of data table schemas.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataTableSchemaCollection : NamedObjectReadOnlyCollection<DataTableSchema>
    {
        internal DataTableSchemaCollection(IEnumerable<DataTableSchema> tables)
            : base(tables)
        {
            List<DataTableSchema> queries = new List<DataTableSchema>();
            foreach(DataTableSchema table in this)
            {
                // CustomQuery is non-null exactly when the CustomQuery attribute key is present,
                // so a schema with an empty query string still counts.
                if(table.CustomQuery!=null)
                    queries.Add(table);
            }
            CustomQueries = queries.AsReadOnly();
        }

        internal IReadOnlyList<DataTableSchema> CustomQueries { get; private set; }
    }
}
