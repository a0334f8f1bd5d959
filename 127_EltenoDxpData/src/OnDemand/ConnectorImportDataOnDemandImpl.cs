/*
 * Implements data on demand whose data comes from a managed data connection and one of its virtual
 * join views, and persists the connection, view id and prompt collection id as undoable document
 * properties. Settings changes rebuild the function definition through
 * DataOnDemandFunctionDefinitionBuilder. Result producers are built from an empty-column source of
 * the view's schema, run through the first output's transformations. Editing, editability and
 * library dependencies go through ConnectorDataOnDemandSharedFunctions, and virtual-join-view
 * remapping updates the view id and queues a settings rebuild for later.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.OnDemand {
    /// <summary>
    /// Streams persisted before version 21.100 lack the PromptCollectionId field, and the
    /// deserialization constructor handles that case.
    /// </summary>
    [PersistenceVersion(21, 100)]
    [Serializable]
    [PersistenceCompatibilityFieldAdded(21, 100, nameof(PromptCollectionId), typeof(Guid))]
    internal sealed class ConnectorImportDataOnDemandImpl : BaseDataOnDemandImpl {
        public new abstract class PropertyNames : BaseDataOnDemandImpl.PropertyNames { }
        /// <summary>
        /// These names key the three persisted properties and must match between CreateProperty,
        /// DeserializeProperty and SerializeProperty.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
            public static readonly PropertyName DataConnection = CreatePropertyName("DataConnection");
            public static readonly PropertyName VirtualJoinViewId = CreatePropertyName("VirtualJoinViewId");
            public static readonly PropertyName PromptCollectionId = CreatePropertyName("PromptCollectionId");
        }

        private readonly UndoableCrossReferenceProperty<ManagedDataConnection> dataConnection;
        private readonly UndoableProperty<Guid> virtualJoinViewId;
        private readonly UndoableProperty<Guid> promptCollectionId;

        [DoNotUseOutsideAssembly]
        internal ConnectorImportDataOnDemandImpl(DataOnDemandMetadata metaData, ManagedDataConnection dataConnection,
            Guid virtualJoinViewId, IEnumerable<DataOnDemandFunctionInputReference> inputReferences, DataFunctionDefinition functionDefinition, Guid promptCollectionId)
                : base(metaData, inputReferences, functionDefinition) {
            CreateProperty(PrivatePropertyNames.DataConnection, out this.dataConnection, dataConnection);
            CreateProperty(PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId, virtualJoinViewId);
            CreateProperty(PrivatePropertyNames.PromptCollectionId, out this.promptCollectionId, promptCollectionId);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">The data.</param>
        /// <param name="context">The streaming context for the deserialization.</param>
        private ConnectorImportDataOnDemandImpl(SerializationInfo info, StreamingContext context) : base(info, context) {
            // For streams older than 21.100 a fresh random prompt collection id is created instead
            // of being read.
            DeserializeProperty(info, context, PrivatePropertyNames.DataConnection, out dataConnection);
            DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViewId, out virtualJoinViewId);
            if (GetPersistedVersion(info, context, typeof(ConnectorImportDataOnDemandImpl)).GreaterThanOrEqual(21, 100)) {
                DeserializeProperty(info, context, PrivatePropertyNames.PromptCollectionId, out promptCollectionId);
            } else {
                CreateProperty(PrivatePropertyNames.PromptCollectionId, out promptCollectionId, Guid.NewGuid());
            }
        }

        public override DataPoolReferenceType DataPoolReferenceType {
            get { return DataPoolReferenceType.OnDemandConnectorImport; }
        }

        /// <summary>
        /// Diagnostic name, for example "DataOnDemand-" followed by the converted connection id, or
        /// "DataOnDemand-(null)" when there is no connection.
        /// </summary>
        internal override string Name {
            get {
                var dc = DataConnection == null ? "(null)" : GuidConverter.Convert(DataConnection.Id);
                return $"DataOnDemand-{dc}";
            }
        }

        internal override bool HasResultProducer {
            get { return GetResultProducer() != null; }
        }

        internal override Guid PromptCollectionId => promptCollectionId.Value;

        internal ManagedDataConnection DataConnection {
            get { return dataConnection.Value; }
        }

        internal Guid VirtualJoinViewId {
            get { return virtualJoinViewId.Value; }
            private set { virtualJoinViewId.Value = value; }
        }

        /// <summary>
        /// Reads the transformations of the first output parameter only, and gives null when that
        /// output has no registered implementation.
        /// </summary>
        protected override IList<DataTransformation> Transformations {
            get {
                DataFunctionOutputImpl foi;
                return OutputsImpl.TryGetValue(FunctionDefinition.OutputParameters[0], out foi) ? foi.Transformations
                    : null;
            }
        }

        protected override IDictionary<Guid, DataExecutionInfo> TransformationNotifications {
            get {
                DataFunctionOutputImpl foi;
                return OutputsImpl.TryGetValue(FunctionDefinition.OutputParameters[0], out foi) ? foi.TransformationNotifications
                    : null;
            }
        }

        protected override bool IsEditable {
            get {
                return ConnectorDataOnDemandSharedFunctions.IsEditable(VirtualJoinViewId, DataConnection, GetResultProducer());
            }
        }

        /// <summary>
        /// With a connection, prompt requests come from it using the view's schema, the current
        /// settings, the prompt collection id and the connection's named parameter values for this
        /// view; without one, the base implementation is used.
        /// </summary>
        public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId,
            DataLoadSettings loadSettings) {
            var dataConnection = DataConnection;
            return  dataConnection != null 
                ? dataConnection.GetAllPromptRequests(loadSettings, promptCollectionId.Value, tableName,
                     CreateSchema(), Settings, dataConnection.GetConnectionNamedParameterValues(VirtualJoinViewId), tableId)
                : base.GetAllDataConnectionPromptRequests(tableName, tableId, loadSettings);
        }

        /// <summary>
        /// Lets the connection drop stored prompt values for this prompt collection that the
        /// current schema no longer uses; it does nothing without a connection.
        /// </summary>
        public void RemoveUnusedPromptValues() {
            if (DataConnection != null) {
                DataConnection.RemoveUnusedPromptValues(PromptCollectionId, CreateSchema());
            }
        }

        /// <summary>
        /// An existing result producer is returned as is and the transformations argument is
        /// ignored. Otherwise a reader over an empty-columns source for the schema is opened
        /// without prompting, each transformation wraps the previous reader, and the last reader
        /// feeds column creation.
        /// </summary>
        public override DataColumnProducer CreateProducer(IList<DataTransformation> transformations) {
            {
                DataColumnProducer existingProducer = GetResultProducer();
                if (existingProducer != null) {
                    return existingProducer;
                }
            }

            var dataManager = Context.GetService<DataManager>();
            var cxxSession = Context.GetService<CxxSession>();
            var regs = Context.GetService<GlobalMethodRegistry>();

            using (var disposableCollection = new DisposableCollection()) {
                var source = EmptyColumnsDataSource.Create(CreateSchema(), DataConnection).Connect(dataManager, DataSourcePromptMode.None);
                disposableCollection.Add(source);
                var sourceReader = source.ExecuteQuery2();
                disposableCollection.Add(sourceReader);

                if (transformations != null) {
                    var context = new ImportContext(dataManager);
                    foreach (var transformation in transformations) {
                        DataTransformationConnection transformationConnection = transformation.Connect(context, sourceReader);
                        disposableCollection.Add(transformationConnection);
                        sourceReader = transformationConnection.ExecuteTransformation();
                        disposableCollection.Add(sourceReader);
                    }
                }
                // Reset is disabled on the final reader before columns are created from it.
                sourceReader.DisableReset();
                CxxViewResult viewResult = ColumnFactory.CreateColumns(
                    sourceReader,
                    "DataOnDemand",
                    dataManager.Properties.GetStandardProperties(),
                    dataManager.Properties,
                    regs,
                    cxxSession,
                    false,
                    new PartialDataLoadReport(), sourceReader.ResultProperties.Clone(), null, false);
                disposableCollection.Add(viewResult);
                var producer = new DataOnDemandColumnProducer(viewResult, this);
                // Records the producer together with the transformations that were applied to its
                // source.
                SetOutputMapping(new DataOnDemandOutputMapping(producer, transformations));
                return producer;
            }
        }

        /// <summary>
        /// Rebuilds the function definition from the settings, current Metadata, connection, view
        /// id and prompt collection id. Inputs are cleared and then refilled by argument name, all
        /// within one internal transaction that is flagged for commit only after every step
        /// succeeds.
        /// </summary>
        public override void SetSettings(DataOnDemandSettings settings, bool allowCaching) {
            using (TransactionHandle transactionHandle = BeginInternalTransaction()) {
                var builder = DataOnDemandFunctionDefinitionBuilder.CreateFromConnectorImport(Context.GetService<DataManager>(),
                    settings, Metadata, DataConnection, VirtualJoinViewId, promptCollectionId.Value, allowCaching);

                builder.Build();
                InputsImpl.Clear();
                SetFunctionDefinition(builder.FunctionDefinition);
                InputReferences = builder.InputReferences;
                foreach (var argument in builder.Arguments) {
                    InputsImpl[argument.Key.Name] = argument.Value;
                }

                transactionHandle.FlagForCommit();
            }
        }

        public override void Validate() {
            // Do nothing.
        }

        /// <summary>
        /// Returns false only when this object belongs to a different connection; otherwise it
        /// returns true whether or not the id was remapped. For a mapping A to B with view id A,
        /// the id becomes B and a deferred SetSettings call is queued so that the definition is
        /// rebuilt against B.
        /// </summary>
        internal override bool TryUpdateVirtualJoinViewId(ManagedDataConnection dataConnection, 
            Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, List<Action> actionsToPerformBeforeLoadingOnDemand) {
            if (DataConnection != dataConnection) {
                return false;
            }
            if (virtualJoinViewsIdsToUpdate.TryGetValue(VirtualJoinViewId, out var updatedVirtualJoinViewId)) {
                VirtualJoinViewId = updatedVirtualJoinViewId;
                actionsToPerformBeforeLoadingOnDemand.Add(() => SetSettings(Settings, FunctionDefinition.AllowCaching));
                return true;
            }
            return true;
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds) {
            return virtualJoinViewsIds.Contains(VirtualJoinViewId);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection) {
            return DataConnection == dataConnection;
        }

        /// <summary>
        /// Returns null without a connection; otherwise the connection builds the context from the
        /// function definition, settings, prompt collection id and view id.
        /// </summary>
        protected override DataFunctionContext CreateDataConnectionContext() {
            var dataConnection = DataConnection;
            if (dataConnection == null) {
                return null;
            }
            return dataConnection.CreateDataFunctionContext(FunctionDefinition, Settings, PromptCollectionId, VirtualJoinViewId);
        }

        /// <summary>
        /// The producer getter used by the full-load path creates a ConnectorImportColumnProducer
        /// with the current transformations and copies this object's prompting information onto it.
        /// </summary>
        protected override bool EditCore(PromptService promptService) {
            return ConnectorDataOnDemandSharedFunctions.EditCore(promptService, this, DataConnection, VirtualJoinViewId,
                FunctionDefinition, ResultTable, GetResultProducer(),
                (table, schema) => {
                    var newProducer = new ConnectorImportColumnProducer(DataConnection, VirtualJoinViewId, schema, Transformations, null, null);
                    DataConnection?.CopyPromptingInformation(newProducer, this, false);
                    return newProducer;
                });
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, dataConnection);
            SerializeProperty(info, context, virtualJoinViewId);
            SerializeProperty(info, context, promptCollectionId);
        }


        protected override HashSet<Guid> GetLibraryDependenciesCore() {
            return ConnectorDataOnDemandSharedFunctions.GetLibraryDependenciesCore(DataConnection);
        }

        /// <summary>
        /// Without a connection, a generic node with the connection icon and Name is shown.
        /// </summary>
        protected override DataSourceNode GetDataSourceNodeCore() {
            if (DataConnection == null) {
                return DataSourceNode.Create("DataConnection.svg", Name);
            }

            return DataConnection.GetDataSourceNode(VirtualJoinViewId, false);
        }

        /// <summary>
        /// History entries are generated from the connection and view, under the imported-connector
        /// menu path, with this object's prompt collection id.
        /// </summary>
        protected override DataHistoryBuilder GenerateInitialImplementationSpecificHistoryBuilder() {
            var registry = Context.GetService<GlobalDataAdapterRegistry>();
            return DataConnection.GenerateDataHistory(VirtualJoinViewId, registry,
                Properties.Resources.ImportedConnectorHistory_MenuPath, PromptCollectionId);
        }

        /// <summary>
        /// Precondition: a connection must be set. Prompt requests, prompt-value cleanup and
        /// producer creation all reach the schema through this method.
        /// </summary>
        private DataTableSchema CreateSchema() {
            var dataConnection = DataConnection;
            Robustness.Validate(dataConnection != null, "Cannot create a schema when there is no data connection.");

            return dataConnection.CreateDataTableSchema(VirtualJoinViewId);
        }
    }
}
