/*
 * Holds the state of a table selection for one data source: the execution context, the link, the
 * credentials it was created with, the tables available and the tables chosen. Everything is fixed
 * at construction except the selection, which code in the same assembly can replace.
 */
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class GenericTableSelectionViewModel : ITableSelectionViewModel
    {
        private readonly DataAdapterExecutionContext executionContext;
        private readonly DataAccessDataSourceLink dataSourceLink;
        private readonly AdapterCredentials transientCredentials;
        private readonly ReadOnlyCollection<TableIdentity> sourceTables;
        private ReadOnlyCollection<TableIdentity> selectedTables;

        internal GenericTableSelectionViewModel(
            DataAdapterExecutionContext executionContext,
            DataAccessDataSourceLink dataSourceLink,
            AdapterCredentials transientCredentials,
            ReadOnlyCollection<TableIdentity> sourceTables,
            ReadOnlyCollection<TableIdentity> selectedTables)
        {
            this.executionContext = executionContext;
            this.dataSourceLink = dataSourceLink;
            this.transientCredentials = transientCredentials;
            this.sourceTables = sourceTables;
            this.selectedTables = selectedTables;
        }

        public ReadOnlyCollection<TableIdentity> SelectedTables
        {
            get { return this.selectedTables; }
            // The setter swaps in a whole new read-only collection. Nothing here requires the
            // selected tables to be among SourceTables, and null is accepted as it is.
            internal set { this.selectedTables = value; }
        }

        internal DataAdapterExecutionContext ExecutionContext
        {
            get { return this.executionContext; }
        }

        internal DataAccessDataSourceLink DataSourceLink
        {
            get { return this.dataSourceLink; }
        }

        internal AdapterCredentials TransientCredentials
        {
            get { return this.transientCredentials; }
        }

        internal ReadOnlyCollection<TableIdentity> SourceTables
        {
            get { return this.sourceTables; }
        }
    }
}
