/*
 * Wraps a DataSource as an add-data input. CreateFromDataSource picks the starting import mode
 * from the source's capabilities. On demand hands off to an information-link on-demand input;
 * otherwise it starts a loading view on the application thread and builds this input around it.
 * Mode changes either restart through the same factory or go to the on-demand path, and any other
 * change throws. When a producer is created, the source, its view and the loading view feed a
 * source column producer that goes to the caller's attach callback.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal sealed class DataSourceInput : AddDataInput
	{
		private readonly DataSource input;
		private LoadingView loadingView;

		/// <summary>
		/// The base always receives the Table, Columns and Rows output types. Circular references
		/// are embedded only when the input is a DataTableDataSource and are otherwise not
		/// applicable.
		/// </summary>
		private DataSourceInput(DataManager dataManager, DataSource input, string suggestedTableName, CxxSession session, GlobalMethodRegistry globalMethodRegistry, LoadingView loadingView, string displayName, Data.Access.AddData.SupportedImportCapabilities supportedImportCapabilities, ImportMode initialImportMode)
			: base(suggestedTableName, new HashSet<AddDataOutputType> { AddDataOutputType.Table, AddDataOutputType.Columns, AddDataOutputType.Rows }, supportedImportCapabilities, initialImportMode,
				  dataManager, session, globalMethodRegistry, input is DataTableDataSource ? CircularReferenceBehavior.Embed : CircularReferenceBehavior.NotApplicable)
		{
			this.input = input;
			this.DisplayName = displayName;
			this.loadingView = loadingView;
		}

		public static AddDataInput CreateFromDataSource(DataManager dataManager, DataSource input, string suggestedTableName, CxxSession session, GlobalMethodRegistry globalMethodRegistry)
		{
			var initialImportMode = GetInitialImportMode(input);

			// The on-demand path creates no loading view, so it skips the application-thread check
			// below.
			if (initialImportMode == ImportMode.OnDemand)
			{
				return CreateWithOnDemandImportMode(dataManager, session, globalMethodRegistry, input, suggestedTableName);
			}

			// The loading view is created and started here with the application thread's settings,
			// which requires running on that thread.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			ApplicationThreadSettings appThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			var displayName = input.GetDataOverviewDataSourceNode().DisplayName;
			var loadingView = input.CreateLoadingViewWithAutomaticStart(dataManager, session, globalMethodRegistry, displayName, appThreadSettings);
			return new DataSourceInput(dataManager, input, suggestedTableName, session, globalMethodRegistry, loadingView, displayName, input.SupportedImportCapabilities, initialImportMode);
		}

		private static ImportMode GetInitialImportMode(DataSource input)
		{
			// The check order sets the preference Import, then OnDemand, then InDb. A source
			// flagging both Import and OnDemand starts as Import, and one flagging neither starts
			// as InDb.
			if (input.SupportedImportCapabilities.HasFlag(Access.AddData.SupportedImportCapabilities.Import))
				return ImportMode.Import;
			if (input.SupportedImportCapabilities.HasFlag(Access.AddData.SupportedImportCapabilities.OnDemand))
				return ImportMode.OnDemand; // Prefer On demand over InDb
			return ImportMode.InDb;
		}

		public override bool TryGetSuggestedPropertyName(out string name)
		{
			name = null;
			return false;
		}

		public override string DisplayName { get; }

		public override LoadingView GetLoadingView()
		{
			return loadingView;
		}

		public override ICollection<IDependentComponent> GetHardDependencies()
		{
			// Looks through a DataFlow wrapper to its inner source. Only data-table sources report
			// hard dependencies, resolved against the table with that source's DataTableId.
			var dataTableDataSource = (input as DataTableDataSource) ?? (input as DataFlow)?.DataSource as DataTableDataSource;
			if (dataTableDataSource == null) return ImmutableList<IDependentComponent>.Empty;
			return DataTableDataSourceColumnProducer.GetHardDependencies(this.DataManager.Tables[dataTableDataSource.DataTableId], input);
		}

		public override ICollection<IDependentComponent> GetSoftDependencies()
		{
			return ImmutableList<IDependentComponent>.Empty;
		}

		public override void SetLoadingView(LoadingView view)
		{
			this.loadingView = view;
		}

		protected override AddDataInput CreateWithNewImportModeCore(ImportMode newImportMode, bool isRestart)
		{
			if (isRestart)
			{
				// A restart must keep the current mode, and it rebuilds from the same source,
				// which yields a fresh loading view or on-demand input.
				Robustness.Validate(newImportMode == this.CurrentImportMode, "Expected current import mode for restart");
				return CreateFromDataSource(this.DataManager, input, SuggestedTableName, this.Session, this.GlobalMethodRegistry);
			}

			if (newImportMode == ImportMode.OnDemand)
			{
				return CreateWithOnDemandImportMode(this.DataManager, this.Session, this.GlobalMethodRegistry, this.input, this.SuggestedTableName);
			}

			// Switching this input to Import or InDb without a restart is rejected.
			throw ExceptionHelper.InvalidOperation("Attempt to switch from Imported Data Source to {0}", newImportMode.ToString());
		}

		private static AddDataInput CreateWithOnDemandImportMode(DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataSource input, string suggestedTableName)
		{
			// Accepts an InformationLinkDataSource either directly or wrapped in a DataFlow; any
			// other source throws.
			var informationLinkDataSource = (input as InformationLinkDataSource) ?? (input as DataFlow)?.DataSource as InformationLinkDataSource;

			if (informationLinkDataSource == null)
			{
				throw ExceptionHelper.InvalidOperation("Expected an InformationLinkDataSource");
			}
			
			return InformationLinkDataOnDemandInput.Create(informationLinkDataSource, dataManager, session, globalMethodRegistry, suggestedTableName);
		}

		protected override void CreateProducer(DocumentNode attachedNode, CxxViewResult view, Action<DataColumnProducer, ProducerReadyResult> attachProducer, DataFunctionContextProvider dataFunctionContextProvider)
		{
			// The ready result supplies the cloned transformations and the cache name for the new
			// DataFlow. The producer is timestamped before it is attached, and issues are reported
			// only after attachment.
			var sourceColumnProducerReadyModel = ProducerReadyResult.CreateForDataSourceWithRegisteredProperties(input, view, loadingView, this.DataManager, out var returnedProducerCacheName);
			var preparedProducer = SourceColumnProducerFactory.Create(new DataFlow(input, sourceColumnProducerReadyModel.GetClonedTransformations(), returnedProducerCacheName), sourceColumnProducerReadyModel.AddClonedViewToDataPool(), sourceColumnProducerReadyModel.TransformationExecutionInfo);
			preparedProducer.UpdateTimeStamp();

			attachProducer((DataColumnProducer)preparedProducer, sourceColumnProducerReadyModel);
			preparedProducer.ReportIssuesForAttachedProducer(sourceColumnProducerReadyModel.NotificationServiceInformation);
		}

		protected override void DisposeCore()
		{
			// Releases the loading views held by the view this input currently references.
			this.loadingView.DisposeAllLoadingViews();
		}
	}
}
