using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// An internal class used during serialization and deserialization of <see cref="DataTableSchema"/> instances.
    /// It keeps references to certain immutable objects so that they can be reused during deserialization rather
    /// than doing a new instantiations for each object.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataTableSchemaDeserializationContext
    {
        private readonly Dictionary<string, DataColumnSchema> columns;

        /// <summary>
        /// Constructs a new context.
        /// </summary>
        public DataTableSchemaDeserializationContext()
        {
            this.columns = new Dictionary<string, DataColumnSchema>();
        }

        /// <summary>
        /// Adds a column schema to the context.
        /// </summary>
        public void Add(DataColumnSchema column)
        {
            // Keys are column names with the dictionary's default ordinal comparison, so names
            // differing only by case are separate entries; an exact duplicate throws.
            this.columns.Add(column.Name, column);
        }

        /// <summary>
        /// Attempts to retrieve a certain column schema from the context.
        /// </summary>
        public bool TryGetColumn(string columnName, out DataColumnSchema column)
        {
            return this.columns.TryGetValue(columnName, out column);
        }
    }
}
