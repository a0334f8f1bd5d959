/*
 * Describes a named link from columns of a foreign table to columns of a primary table. The column
 * pairs are materialized into a list at construction, and each tuple holds the foreign column
 * first and the primary column second.
 */
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal sealed class ForeignKey
    {
        public ForeignKey(string name, TableIdentifier foreignTable, TableIdentifier primaryTable, IEnumerable<(string foreignColumn, string primaryColumn)> columnPairs)
        {
            Name = name;
            ForeignTable = foreignTable;
            PrimaryTable = primaryTable;
            Columns = columnPairs.ToList();
        }

        public string Name { get; }

        public TableIdentifier ForeignTable { get; }

        public TableIdentifier PrimaryTable { get; }

        public IReadOnlyList<(string foreignColumn, string primaryColumn)> Columns { get; }
    }
}
