using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Producers;

namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// A model class containing all the information needed for the EditDataOnDemand dialog
    /// </summary>
    internal sealed class EditDataOnDemandPromptModel
    {
        /// <summary>
        /// Used for column producers that have not been loaded on demand yet. It takes the table
        /// from the producer's ancestors and starts with default settings, manual refresh, caching
        /// on and load-all on.
        /// </summary>
        private EditDataOnDemandPromptModel(DataColumnProducer columnProducer, DataManager dataManager, DataOnDemandMetadata metadata, IDataOnDemandDistinctValuesLoader distinctValuesLoader, string sourcePath)
            : this(columnProducer.Context.GetAncestor<DataTable>()!, dataManager, metadata, new DataOnDemandSettings(), DataTableRefreshMode.Manual, true, distinctValuesLoader, true, sourcePath)
        {
        }

        private EditDataOnDemandPromptModel(DataTable dataTableReference, DataManager dataManager, DataOnDemandMetadata metadata, DataOnDemandSettings settings, DataTableRefreshMode refreshMode, bool allowCaching, IDataOnDemandDistinctValuesLoader distinctValuesLoader, bool loadAllDataAtOnce, string sourcePath)
        {
            DataTableReference = dataTableReference;
            DataManager = dataManager;
            Metadata = metadata;
            Settings = settings;
            RefreshMode = refreshMode;
            AllowCaching = allowCaching;
            DistinctValuesLoader = distinctValuesLoader;
            LoadAllDataAtOnce = loadAllDataAtOnce;
            SourcePath = sourcePath;
            // A no-op default, so Execute can be invoked before a caller assigns its own action.
            Execute = delegate { };
        }

        /// <summary>
        /// The DataTable we intend to refresh.
        /// </summary>
        public DataTable DataTableReference { get; private set; }

        /// <summary>
        /// The <see cref="DataManager"/> for the <see cref="DataTable"/> in <see cref="DataTableReference"/>.
        /// </summary>
        public DataManager DataManager { get; private set; }

        /// <summary>
        /// The DataOnDemandMetadata for this DataOnDemand.
        /// </summary>
        public DataOnDemandMetadata Metadata { get; private set; }

        /// <summary>
        /// Interface for loading Distinct values of parameter columns.
        /// </summary>
        public IDataOnDemandDistinctValuesLoader DistinctValuesLoader { get; private set; }

        /// <summary>
        /// Contains path do be displayed in dialog title.
        /// </summary>
        public string SourcePath { get; private set; }

        /// <summary>
        /// The selected DataOnDemandSettings
        /// </summary>
        public DataOnDemandSettings Settings { get; set; }

        /// <summary>
        /// Selected refresh mode
        /// </summary>
        public DataTableRefreshMode RefreshMode { get; set; }

        /// <summary>
        /// Should caching be allowed
        /// </summary>
        public bool AllowCaching { get; set; }

        /// <summary>
        /// If true the Initiate on-demand command is used, otherwise the Configure on-demand command.
        /// </summary>
        public bool LoadAllDataAtOnce { get; set; }

        /// <summary>
        /// Gets or sets the Execute method used when calling Apply
        /// </summary>
        public Action Execute { get; set; }

        /// <summary>
        /// Creates a EditDataOnDemandPromptModel from a DataOnDemand
        /// </summary>
        public static EditDataOnDemandPromptModel CreateFromDataOnDemand(DataOnDemand dataOnDemand, DataOnDemandMetadata metadata, DataOnDemandSettings settings, IDataOnDemandDistinctValuesLoader distinctValuesLoader, bool caching, string sourcePath)
        {
            // Assumes the on-demand source already has a result table and a DataManager ancestor.
            // The null-forgiving operators do not check this.
            var dataTable = dataOnDemand.ResultTable!;
            var dataManager = dataOnDemand.Context.GetAncestor<DataManager>()!;
            var refreshMode = dataOnDemand.RefreshMode;
            // Editing an existing on-demand source passes loadAllDataAtOnce as false, which
            // selects the Configure command instead of Initiate.
            return new EditDataOnDemandPromptModel(dataTable, dataManager, metadata, settings, refreshMode, caching, distinctValuesLoader, false, sourcePath);
        }

        /// <summary>
        /// Creates a EditDataOnDemandPromptModel from a SourceColumnProducer
        /// </summary>
        public static EditDataOnDemandPromptModel CreateFromInformationLink(SourceColumnProducer columnProducer, InformationLinkElement informationLink, DataManager dataManager)
        {
            var metadata = DataOnDemandMetadata.CreateFromInformationLink(informationLink);
            var distinctValuesLoader = new InformationLinkDistinctValuesLoader(informationLink);
            string sourcePath = informationLink.Path;
            return new EditDataOnDemandPromptModel(columnProducer, dataManager, metadata, distinctValuesLoader, sourcePath);
        }

        /// <summary>
        /// Creates a EditDataOnDemandPromptModel from a ConnectorImportColumnProducer
        /// </summary>
        public static EditDataOnDemandPromptModel CreateFromConnectorImportColumnProducer(ConnectorImportColumnProducer columnProducer, DataManager dataManager)
        {
            return CreateFromConnector(columnProducer, columnProducer.DataConnectionReference, columnProducer.TableSchema, dataManager);
        }

        /// <summary>
        /// Creates a EditDataOnDemandPromptModel from a DataAccessColumnProducer
        /// </summary>
        public static EditDataOnDemandPromptModel CreateFromDataAccessColumnProducer(DataAccessColumnProducer columnProducer, DataManager dataManager)
        {
            return CreateFromConnector(columnProducer, columnProducer.DataConnectionReference, columnProducer.TableSchema, dataManager);
        }

        private static EditDataOnDemandPromptModel CreateFromConnector(DataColumnProducer columnProducer, ManagedDataConnection dataConnectionReference, DataTableSchema tableSchema, DataManager dataManager)
        {
            var metadata = DataOnDemandMetadata.CreateFromConnector(tableSchema);
            var distinctValuesLoader = new ConnectorDistinctValuesLoader(dataConnectionReference, tableSchema);
            // Shown as "connection/table" in the dialog title.
            string sourcePath = dataConnectionReference.Name + "/" + tableSchema.DisplayName;
            return new EditDataOnDemandPromptModel(columnProducer, dataManager, metadata, distinctValuesLoader, sourcePath);
        }
    }
}
