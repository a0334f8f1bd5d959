/*
 * Represents a connector-backed data source in import mode as an AddDataInput. It is built from a
 * managed data connection, a virtual join view id, a table schema and a prompt collection id. The
 * constructor builds a loading view up front, which callers may replace and which CreateProducer
 * feeds into the ProducerReadyResult. Switching mode hands the same connection state to an
 * on-demand or in-db input, while a restart rebuilds an import input from it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataRecommendations
{
    [DoNotUseOutsideAssembly]
	internal sealed class ConnectorImportInput : AddDataInput
	{
		private readonly ManagedDataConnection dataConnection;
		private readonly Guid promptCollectionId;
		/// <summary>
		/// Not readonly because SetLoadingView replaces it; CreateProducer and DisposeCore act on
		/// whichever view is current when they run.
		/// </summary>
		private LoadingView loadingView;
		private readonly Guid virtualJoinViewId;
		private readonly DataTableSchema tableSchema;

		/// <summary>
		/// Import mode lets the result become a new table, added columns or added rows, unlike the
		/// in-db input, which allows only a table.
		/// </summary>
		public ConnectorImportInput(Guid virtualJoinViewId, DataTableSchema tableSchema, Guid promptCollectionId, DataManager dataManager, string displayName,
			string suggestedTableName, ManagedDataConnection dataConnection, CxxSession session, GlobalMethodRegistry globalMethodRegistry, SupportedImportCapabilities supportedImportCapabilities)
			: base(suggestedTableName, new HashSet<AddDataOutputType> { AddDataOutputType.Table, AddDataOutputType.Columns, AddDataOutputType.Rows }, supportedImportCapabilities, ImportMode.Import, dataManager, session, globalMethodRegistry, CircularReferenceBehavior.NotApplicable)
		{
			this.virtualJoinViewId = virtualJoinViewId;
			this.tableSchema = tableSchema;
			this.promptCollectionId = promptCollectionId;
			this.dataConnection = dataConnection;
			this.DisplayName = displayName;

			// Built eagerly in the constructor, so a restart copy made by
			// CreateWithNewImportModeCore gets its own fresh loading view instead of sharing this
			// one.
			loadingView = ConnectorImportColumnProducer.CreateLoadingView(dataManager, this.dataConnection, this.virtualJoinViewId, this.tableSchema, this.promptCollectionId, session, globalMethodRegistry, this.DisplayName);
		}

		public override bool TryGetSuggestedPropertyName(out string name)
		{
			// No need for a name suggestion, we always configure after creating.
			name = null;
			return false;
		}

		public override string DisplayName { get; }

		public override ICollection<IDependentComponent> GetHardDependencies()
		{
			return ImmutableList<IDependentComponent>.Empty;
		}

		public override ICollection<IDependentComponent> GetSoftDependencies()
		{
			return ImmutableList<IDependentComponent>.Empty;
		}

		public override LoadingView GetLoadingView()
		{
			return loadingView;
		}

		protected override AddDataInput CreateWithNewImportModeCore(ImportMode newImportMode, bool isRestart)
		{
			if (isRestart)
			{
				// A restart keeps the mode, so it rebuilds the same input from the stored fields;
				// a loading view set through SetLoadingView is not carried over to the new
				// instance.
				Robustness.Validate(newImportMode == this.CurrentImportMode, "Expected current import mode for restart");
				return new ConnectorImportInput(virtualJoinViewId, tableSchema, promptCollectionId, DataManager, DisplayName, SuggestedTableName, dataConnection, Session, GlobalMethodRegistry, SupportedImportCapabilities);
			}

			// Only on-demand and in-db targets are handled; any other mode, including Import
			// without a restart, throws NotImplementedException.
			switch (newImportMode)
			{
				case ImportMode.OnDemand:
					return ConnectorDataOnDemandInput.Create(dataConnection, virtualJoinViewId, tableSchema, promptCollectionId, DataManager, Session, GlobalMethodRegistry, DisplayName, SuggestedTableName, SupportedImportCapabilities);
				case ImportMode.InDb:
					return new ConnectorInDbInput(virtualJoinViewId, tableSchema, promptCollectionId, DataManager, Session, GlobalMethodRegistry, DisplayName, SuggestedTableName, dataConnection, SupportedImportCapabilities);
				default:
					throw new NotImplementedException();
			}
		}

		public override void SetLoadingView(LoadingView view)
		{
			this.loadingView = view;
		}

		protected override void CreateProducer(DocumentNode attachedNode, CxxViewResult view, Action<DataColumnProducer, ProducerReadyResult> attachProducer,
			DataFunctionContextProvider dataFunctionContextProvider)
		{
			using var tx = attachedNode.BeginTransaction();
			// The result registers the view's properties against the current loading view; the
			// producer then takes the result's cloned transformations, a cloned view placed in the
			// data pool and the execution info.
			var result = ProducerReadyResult.CreateWithRegisteredProperties(view, this.loadingView, this.DataManager);
			var producer = new ConnectorImportColumnProducer(
				dataConnection,
				this.virtualJoinViewId,
				this.tableSchema,
				result.GetClonedTransformations(),
				result.AddClonedViewToDataPool(),
				result.TransformationExecutionInfo);

			// Prompting information is copied from this input's prompt collection to the
			// producer's own collection before the producer is attached.
			dataConnection.CopyPromptingInformation(promptCollectionId, producer.PromptCollectionId);

			attachProducer(producer, result);

			// Issues are reported only after attachment, and FlagForCommit comes last, so an
			// exception in any earlier step leaves the transaction unflagged when it is disposed.
			producer.ReportIssuesForAttachedProducer(result.NotificationServiceInformation);
			tx.FlagForCommit();
		}

		protected override void DisposeCore()
		{
			loadingView.DisposeAllLoadingViews();
		}
	}
}
