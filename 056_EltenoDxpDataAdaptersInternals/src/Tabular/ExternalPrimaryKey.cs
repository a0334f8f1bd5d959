/*
 * Holds a named key and its column names; the given column sequence is read once at construction
 * and kept as a list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal sealed class ExternalPrimaryKey
    {
        public ExternalPrimaryKey(string name, IEnumerable<string> columns)
        {
            Name = name;
            Columns = columns.ToList();
        }

        public string Name { get; }

        public IReadOnlyList<string> Columns { get; }
    }
}
