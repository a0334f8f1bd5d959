/*
 * Groups the items collected under one calculation results identifier with their table name and
 * whether they define a new table. The constructor copies the given items into its own list, which
 * callers then extend through Items.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
    [DoNotUseOutsideAssembly]
    internal class ResultAccumulatorResult<T>
    {
        readonly string tableName;
        readonly bool tableDefining;
        readonly List<T> items;
        readonly CalculationResultsIdentifier id;
        public ResultAccumulatorResult(CalculationResultsIdentifier id, string tableName, bool tableDefining, IEnumerable<T> items)
        {
            this.id = id;
            this.tableName = tableName;
            this.tableDefining = tableDefining;
            this.items = new List<T>(items);
        }
        public CalculationResultsIdentifier Id { get { return id; } }
        public List<T> Items { get { return items; } }
        public string TableName { get { return tableName; } }
        public bool TableDefining { get { return tableDefining; } }
    }
}
