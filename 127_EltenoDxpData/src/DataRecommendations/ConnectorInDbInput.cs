/*
 * Represents a connector-backed data source in in-database mode as an AddDataInput, built from the
 * same connection, virtual join view id, table schema and prompt collection id as the import
 * input. The constructor decides once whether the virtual join view has required parameters; that
 * flag both selects the producer CreateProducer builds and turns on the info message. Only a whole
 * table can be produced: adding rows or columns, replacing a data source, restarting and setting a
 * loading view all throw, and ReplaceTableCore is the one table path, going through
 * CreateProducer. Mode changes return an import or on-demand input built from the stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using static Elteno.Dxp.Data.AsyncImport.AsyncTree;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataRecommendations
{
    [DoNotUseOutsideAssembly]
    internal sealed class ConnectorInDbInput : AddDataInput
    {
        private readonly ManagedDataConnection dataConnection;
        private readonly Guid promptCollectionId;
        private readonly Guid virtualJoinViewId;
        private readonly DataTableSchema tableSchema;
        private LoadingView loadingView;
        /// <summary>
        /// Fixed at construction against the connection's extended data schema; later changes to
        /// the view's parameters are not seen by this instance.
        /// </summary>
        private readonly bool hasRequiredParameters;

        /// <summary>
        /// Only the Table output type is allowed, matching the Add*Core and ReplaceDataSourceCore
        /// overrides below that throw.
        /// </summary>
        public ConnectorInDbInput(Guid virtualJoinViewId, DataTableSchema tableSchema, Guid promptCollectionId, DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, string displayName,
            string suggestedTableName, ManagedDataConnection dataConnection, SupportedImportCapabilities supportedImportCapabilities)
            : base(suggestedTableName, new HashSet<AddDataOutputType> { AddDataOutputType.Table }, supportedImportCapabilities, ImportMode.InDb, dataManager, session, globalMethodRegistry, CircularReferenceBehavior.NotApplicable)
        {
            this.virtualJoinViewId = virtualJoinViewId;
            this.tableSchema = tableSchema;
            this.promptCollectionId = promptCollectionId;
            this.dataConnection = dataConnection;
            this.DisplayName = displayName;

            var virtualJoinView = this.dataConnection.GetVirtualJoinView(this.virtualJoinViewId);
            this.hasRequiredParameters = virtualJoinView.HasRequiredParameters(this.dataConnection.ManagedDataConnectionLink.ExtendedDataSchema);
            // The placeholder view is created here and never replaced, since SetLoadingView throws
            // for this input.
            this.loadingView = new ConnectorInDbLoadingView(dataConnection.Context.GetService<IPendingViewRequestsTrackerService>());
        }

        public override bool TryGetSuggestedPropertyName(out string name)
        {
            // No need for a name suggestion, we always configure after creating.
            name = null;
            return false;
        }

        public override LoadingView GetLoadingView()
        {
            return loadingView;
        }

        public override ICollection<IDependentComponent> GetHardDependencies()
        { 
            return ImmutableList<IDependentComponent>.Empty;
        }

        public override ICollection<IDependentComponent> GetSoftDependencies()
        {
            return ImmutableList<IDependentComponent>.Empty;
        }

        protected override void DisposeCore()
        {
            // The null-conditional call plus clearing the field make a second dispose a no-op.
            loadingView?.DisposeAllLoadingViews();
            loadingView = null;
        }

        public override string DisplayName { get; }

        /// <summary>
        /// Always reports the connection's consolidated capabilities and returns true.
        /// </summary>
        public override bool TryGetExternalCapabilities(out DataAdapterCapabilities capabilities)
        {
            capabilities = this.dataConnection.ConsolidatedCapabilities;
            return true;
        }

        public override bool TryGetInfoMessage(out string message)
        {
            // The user is told configuration is required whenever the view has required
            // parameters, the same case in which CreateProducer goes through data on demand.
            if (this.hasRequiredParameters)
            {
                message = Properties.Resources.OnDemandConfigurationRequiredMessage;
                return true;
            }
            message = null;
            return false;
        }

        protected override AddDataInput CreateWithNewImportModeCore(ImportMode newImportMode, bool isRestart)
        {
            // In-db inputs cannot restart; only switches to Import or OnDemand are handled, and
            // any other target, including InDb itself, throws NotImplementedException.
            if (isRestart) throw new InvalidOperationException("Cannot restart an in-db input");

            switch (newImportMode)
            {
                case ImportMode.Import:
                    return new ConnectorImportInput(this.virtualJoinViewId, this.tableSchema, this.promptCollectionId, DataManager, DisplayName, SuggestedTableName, dataConnection, Session, GlobalMethodRegistry, this.SupportedImportCapabilities);
                case ImportMode.OnDemand:
                    return ConnectorDataOnDemandInput.Create(dataConnection, this.virtualJoinViewId, this.tableSchema, this.promptCollectionId, DataManager, Session, GlobalMethodRegistry, DisplayName, SuggestedTableName, this.SupportedImportCapabilities);
                default:
                    throw new NotImplementedException();
            }
        }

        public override void SetLoadingView(LoadingView view)
        {
            throw ExceptionHelper.InvalidOperation("Unexpected attempt to set loading view on in db input");
        }

        protected override DataColumnProducer AddRowsCore(DataTable table, DataColumnProducer target, CxxViewResult inputView, AddRowsSettings settings, DataFunctionContextProvider dataFunctionContextProvider, ResultViewGetter getResultView)
        {
            // Rows, columns and data-source replacement are rejected with an invalid-operation
            // exception, so callers must pick the Table output for this input.
            throw ExceptionHelper.InvalidOperation("Adding rows to an in db table is not supported");
        }

        protected override DataColumnProducer AddColumnsCore(DataTable table, DataColumnProducer target, CxxViewResult inputView, AddColumnsSettings settings, DataFunctionContextProvider dataFunctionContextProvider, ResultViewGetter getResultView)
        {
            throw ExceptionHelper.InvalidOperation("Adding columns to an in db table is not supported");
        }

        protected override DataColumnProducer ReplaceDataSourceCore(DataTable target, DataOperation operationToReplace, CxxViewResult inputView, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw ExceptionHelper.InvalidOperation("Replacing a data source in an in db table is not supported");
        }

        protected override void ReplaceTableCore(DataTable target, CxxViewResult viewResult, DataFunctionContextProvider dataFunctionContextProvider)
        {
            // The attach callback ignores the ProducerReadyResult, which CreateProducer passes as
            // null for this input.
            CreateProducer(target, viewResult, (p, _) => target.ReplaceWithExternal(p), dataFunctionContextProvider);
        }

        protected override void CreateProducer(DocumentNode attachedNode, CxxViewResult view, Action<DataColumnProducer, ProducerReadyResult> attachProducer, DataFunctionContextProvider dataFunctionContextProvider)
        {
            using (var tx = attachedNode.BeginTransaction())
            {
                DataColumnProducer producer;
                // With required parameters the table goes through data on demand, using metadata
                // built from the schema and default DataOnDemandSettings; without them a
                // DataAccessColumnProducer is built from the connection, view id and schema.
                if (this.hasRequiredParameters)
                {
                    var metadata = DataOnDemandMetadata.CreateFromConnector(this.tableSchema);

                    var settings = new DataOnDemandSettings();
                    producer = DataManager.DataOnDemand.AddConnectorInDbVirtualJoinView(metadata, dataConnection, this.virtualJoinViewId, settings, true).CreateProducer();
                }
                else
                {
                    producer = new DataAccessColumnProducer(dataConnection, this.virtualJoinViewId, this.tableSchema);
                }
                // In both branches, prompting information moves to the producer's own prompt
                // collection before attachment.
                dataConnection.CopyPromptingInformation(this.promptCollectionId, producer.PromptCollectionId);
                // No ProducerReadyResult is built here, so callbacks receive null; FlagForCommit
                // runs only if attachment returns without throwing.
                attachProducer(producer, null);
                tx.FlagForCommit();
            }
        }

        /// <summary>
        /// We should never need a loading view for the InDb input, but we need to return something.
        /// </summary>
        private class ConnectorInDbLoadingView : LoadingView
        {
            public ConnectorInDbLoadingView(IPendingViewRequestsTrackerService trackerService) : base(trackerService)
            {
            }

            /// <summary>
            /// There is no full view, and any row request throws, so data is never read through
            /// this loading view.
            /// </summary>
            public override CxxViewResult FullView => null;

            public override AsyncResult<CxxViewResult> GetAtLeastFirstNRowsView(
                ProgressHandler currentSubTree,
                ulong minimumRows, LoadingViewRequestOptions options)
            {
                throw new InvalidOperationException("Attempt to read data from an in-db view.");
            }

            public override string SuggestedOriginColumnName => null;

            /// <summary>
            /// No origin column is offered for adding rows, in line with AddRowsCore throwing for
            /// this input.
            /// </summary>
            public override bool TryGetAddRowsOriginColumn(out string columnName)
            {
                columnName = null;
                return false;
            }

            protected override void Dispose(bool disposing)
            {
                // Nothing to do here
            }

            /// <summary>
            /// Always reports that no child replacement took place.
            /// </summary>
            internal override bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild)
            {
                return false;
            }
        }
    }
}
