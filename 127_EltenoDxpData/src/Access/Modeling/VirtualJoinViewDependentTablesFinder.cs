/*
 * Builds a map from each virtual join view id to the names of the data tables whose column
 * producers read from it. BuildMapping walks each table's producer tree with a new visitor that
 * shares one dictionary. Add-columns, add-rows, transformation and remove producers recurse into
 * their inputs. Connector import, in-database on-demand and data access producers record their
 * VirtualJoinViewId. On-demand producers record one only when they have a connector import, and
 * every other producer ends the walk on its branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Builds a mapping from virtual join views to data tables.
    /// </summary>
    internal sealed class VirtualJoinViewDependentTablesFinder :
        IDataColumnProducerVisitor
    {
        /// <summary>
        /// The table whose producer tree is being walked; Add records its name.
        /// </summary>
        private readonly DataTable dataTable;

        /// <summary>
        /// Shared by all visitors created in one BuildMapping call, so entries accumulate across
        /// tables.
        /// </summary>
        private readonly IDictionary<Guid, SortedSet<string>> vjvToDataTableNames;
        
        // Private constructor to enforce usage of static method!
        private VirtualJoinViewDependentTablesFinder(DataTable dataTable, IDictionary<Guid, SortedSet<string>> vjvToDataTables)
        {
            this.dataTable = dataTable;
            this.vjvToDataTableNames = vjvToDataTables;
        }

        /// <summary>
        /// Builds the mapping.
        /// </summary>
        /// <param name="dataManager">The DXP data manager.</param>
        /// <returns>A mapping of data tables to virtual join views.</returns>
        public static IDictionary<Guid, SortedSet<string>> BuildMapping(DataManager dataManager)
        {
            // Keys are virtual join view ids, and values are the sorted names of the tables that
            // use them.
            IDictionary<Guid, SortedSet<string>> map = new Dictionary<Guid, SortedSet<string>>();

            foreach (DataTable dataTable in dataManager.Tables)
            {
                // A visitor per table, because dataTable is fixed for each instance while the map
                // is passed on.
                var visitor = new VirtualJoinViewDependentTablesFinder(dataTable, map);
                dataTable.Producer.Accept(visitor);
            }

            return map;
        }

        /// <inheritdoc/>
        public void Visit(AddColumnsColumnProducer producer)
        {
            // Both inputs are walked, so a view used on either side is recorded for this table.
            producer.OriginalData.Accept(this);
            producer.AddedData.Accept(this);
        }

        /// <inheritdoc/>
        public void Visit(AddRowsColumnProducer producer)
        {
            producer.OriginalData.Accept(this);
            producer.AddedData.Accept(this);
        }

        /// <inheritdoc/>
        public void Visit(CalculatedColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(CalculationColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(ConnectorImportColumnProducer producer)
        {
            Add(producer.VirtualJoinViewId);
        }

        /// <inheritdoc/>
        public void Visit(ConnectorInDbDataOnDemandColumnProducer producer)
        {
            Add(producer.VirtualJoinViewId);
        }

        /// <inheritdoc/>
        public void Visit(DataAccessColumnProducer producer)
        {
            Add(producer.VirtualJoinViewId);
        }

        /// <inheritdoc/>
        public void Visit(DataOnDemandColumnProducer producer)
        {
            // An on-demand producer without a connector import records nothing.
            ConnectorImportDataOnDemandImpl connectorImport = producer.ConnectorImportDataOnDemand;
            if (connectorImport != null)
                Add(connectorImport.VirtualJoinViewId);
        }

        /// <inheritdoc/>
        public void Visit(DataTableDataSourceColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(DataTransformationColumnProducer producer)
        {
            producer.OriginalData.Accept(this);
        }

        /// <inheritdoc/>
        public void Visit(DataViewColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(ExternalColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(FrozenColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(HierarchyColumnProducer producer)
        {
            // Do nothing
        }

        /// <inheritdoc/>
        public void Visit(RemoveColumnsColumnProducer producer)
        {
            // Follows the wrapped producer, so views behind a removal step are still found.
            producer.Producer.Accept(this);
        }

        /// <inheritdoc/>
        public void Visit(RemoveRowsColumnProducer producer)
        {
            producer.OriginalData.Accept(this);
        }

        /// <inheritdoc/>
        public void Visit(SourceColumnProducer producer)
        {
            // Do nothing
        }
        
        /// <summary>
        /// Creates the set on first use for an id. The SortedSet ignores repeats, so a table that
        /// adds rows from two imports of the same view is listed once under that id.
        /// </summary>
        private void Add(Guid id)
        {
            if (!vjvToDataTableNames.TryGetValue(id, out SortedSet<string> dataTableNames))
            {
                vjvToDataTableNames[id] = dataTableNames = new SortedSet<string>();
            }
            dataTableNames.Add(dataTable.Name);
        }
    }
}
