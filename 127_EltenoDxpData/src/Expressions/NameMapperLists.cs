/*
 * Keeps two separate lists, one for tables and one for columns, each created empty and returned
 * live by its property, so callers add items in place.
 */
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Expressions
{
    internal sealed class NameMapperLists<TItem>
    {
        private readonly List<TItem> tables;
        private readonly List<TItem> columns;

        public NameMapperLists()
        {
            tables = new List<TItem>();
            columns = new List<TItem>();
        }

        public List<TItem> Tables
        {
            get { return tables; }
        }

        public List<TItem> Columns
        {
            get { return columns; }
        }
    }
}
