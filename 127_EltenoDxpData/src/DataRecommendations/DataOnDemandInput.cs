/*
 * Presents an on-demand data source as an add-data input backed by the on-demand node's data
 * function implementation. It keeps a loading view created from that implementation. When the view
 * is rebuilt, the transformations of the previous view are cloned and stacked on top. Editing the
 * on-demand settings rebuilds the view at once, and a callback later either keeps the new view or
 * rolls back. CreateProducer builds a column producer and installs its output mapping on the
 * implementation. It then reports the result to the DataFunctionContextProvider before attaching.
 * Subclasses supply the distinct-values loader, the on-demand warning and import-mode switching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal abstract class DataOnDemandInput : AddDataInput, IDataFunctionAddDataInput
	{
		private readonly Elteno.Dxp.Framework.DocumentModel.DocumentNodeHandle<Elteno.Dxp.Data.OnDemand.DataOnDemand> dataOnDemand;
		private Elteno.Dxp.Data.AsyncImport.LoadingView loadingView;
		private DataTableRefreshMode refreshMode;
		private readonly DataOnDemandMetadata metadata;

		protected abstract IDataOnDemandDistinctValuesLoader CreateDistinctValuesLoader();

		public abstract override bool TryGetOnDemandWarning(out string warning);

		protected abstract override AddDataInput CreateWithNewImportModeCore(AddDataInput.ImportMode newImportMode, bool isRestart);

		protected DataOnDemandInput(DataOnDemand dataOnDemand, DataOnDemandMetadata metadata, DataTableRefreshMode refreshMode, string displayName, string suggestedTableName, DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, SupportedImportCapabilities supportedImportCapabilities)
			: base(suggestedTableName, new HashSet<AddDataOutputType>
			{
				AddDataOutputType.Table,
				AddDataOutputType.Columns,
				AddDataOutputType.Rows
			},
supportedImportCapabilities, AddDataInput.ImportMode.OnDemand, dataManager, session, globalMethodRegistry, AddDataInput.CircularReferenceBehavior.ManualRefresh)
		{
			DisplayName = displayName;
			this.dataOnDemand = new DocumentNodeHandle<DataOnDemand>(dataOnDemand);
			this.metadata = metadata;
			this.refreshMode = refreshMode;
			// No earlier view exists at this point, so the first view carries no copied
			// transformations.
			this.SetNewLoadingView();
		}

		/// <summary>
		/// DataFunctionContextProvider turns this into the function's Automatic or Manual update
		/// behavior.
		/// </summary>
		public bool UpdateAutomatically => RefreshMode == DataTableRefreshMode.Automatic;

		/// <summary>
		/// Exclusion needs no action for on-demand inputs, so the call does nothing.
		/// </summary>
		void IDataFunctionAddDataInput.RemoveExcludedParameters(IEnumerable<OutputParameter> excludedParameters)
		{
		}

		public override bool TryGetSuggestedPropertyName(out string name)
		{
			name = null;
			return false;
		}

		/// <summary>
		/// Replaces the current view with a fresh auto-started one. If the old view had
		/// transformations, each is cloned and wrapped around the result so far, in order. For
		/// example, an old filter then rename gives base, then filter clone, then rename clone. The
		/// old view is not disposed here, so the caller must keep and release it.
		/// </summary>
		private void SetNewLoadingView()
		{
			Elteno.Dxp.Data.AsyncImport.LoadingView loadingView = this.loadingView;
			this.loadingView = Elteno.Dxp.Data.AsyncImport.DataOnDemandLoadingView.CreateWithAutomaticStart(DataOnDemand.Implementation, DisplayName);
			if (loadingView != null)
			{
				List<TransformationLoadingView> transformations = loadingView.GetTransformations();
				if (transformations.Any())
				{
					LoadingView loadingView2 = this.loadingView;
					SnapshotSafeImportContext context = new SnapshotSafeImportContext(this.DataManager);
					foreach (TransformationLoadingView transformationLoadingView in transformations)
					{
						loadingView2 = transformationLoadingView.Transformation.Clone().CreateLoadingView(loadingView2, context);
					}
					this.loadingView = loadingView2;
				}
			}
			UpdateLoadingViewExceptionCallback();
		}

		/// <summary>
		/// Uses the function's first output parameter as this input's output.
		/// </summary>
		public OutputParameter OutputParameter => Implementation.FunctionDefinition.OutputParameters[0];

		public DataFunctionImpl Implementation => DataOnDemand.Implementation;

		protected DataOnDemand DataOnDemand => dataOnDemand.Node;

		protected DataOnDemandMetadata Metadata => metadata;

		protected DataTableRefreshMode RefreshMode => refreshMode;

		/// <summary>
		/// On a successful edit the new view is built at once and the old one is kept.
		/// onFinished(true) disposes the old view, while onFinished(false) rolls back the settings,
		/// disposes the new view and restores the old one. When nothing was edited, calling
		/// onFinished throws.
		/// </summary>
		public sealed override bool EditOnDemandSettings(AddDataController addDataController, out Action<bool> onFinished)
		{
			System.Action rollbackEdit;
			bool settingsEdited = addDataController.EditOnDemandSettings(DataOnDemand, DataManager, refreshMode, delegate(DataTableRefreshMode newRefreshMode)
			{
				refreshMode = newRefreshMode;
			}, CreateDistinctValuesLoader(), metadata, out rollbackEdit);
			if (settingsEdited)
			{
				LoadingView oldLoadingView = this.loadingView;
				SetNewLoadingView();
				onFinished = delegate(bool edited)
				{
					if (edited)
					{
						oldLoadingView.DisposeAllLoadingViews();
						return;
					}
					rollbackEdit();
					loadingView.DisposeAllLoadingViews();
					loadingView = oldLoadingView;
				};
			}
			else
			{
				onFinished = delegate(bool _)
				{
					throw new InvalidOperationException("Unexpected onFinished called for unedited on-demand");
				};
			}
			return settingsEdited;
		}

		/// <summary>
		/// Replaces the view without disposing the previous one.
		/// </summary>
		public override void SetLoadingView(Elteno.Dxp.Data.AsyncImport.LoadingView view)
		{
			loadingView = view;
		}

		public sealed override ICollection<IDependentComponent> GetHardDependencies()
		{
			return new ImmutableList<IDependentComponent>(new IDependentComponent[]
			{
				DataOnDemand.Implementation
			});
		}

		public sealed override ICollection<IDependentComponent> GetSoftDependencies()
		{
			return DataFunctionAddDataInput.GetSoftDependencies(DataOnDemand.Implementation);
		}

		public sealed override string DisplayName { get; }

		public sealed override LoadingView GetLoadingView()
		{
			return loadingView;
		}

		/// <summary>
		/// Removes the on-demand node from the data manager.
		/// </summary>
		public sealed override void RemoveUnused()
		{
			DataManager.DataOnDemand.Remove(DataOnDemand);
		}

		protected sealed override void DisposeCore()
		{
			LoadingView value = loadingView;
			if (value != null)
			{
				value.DisposeAllLoadingViews();
			}
			loadingView = null;
		}

		protected sealed override void CreateProducer(DocumentNode attachedNode, CxxViewResult viewResult, Action<DataColumnProducer, ProducerReadyResult> attachProducer, DataFunctionContextProvider dataFunctionContextProvider)
		{
			// The transaction is flagged for commit only after every step has run.
			using (TransactionHandle transactionHandle = attachedNode.BeginTransaction())
			{
				ProducerReadyResult producerReadyResult = ProducerReadyResult.CreateForDataFunctionWithRegisteredProperties(DataOnDemand.Implementation, viewResult, loadingView, DataManager);
				DataOnDemandColumnProducer dataOnDemandColumnProducer = new DataOnDemandColumnProducer(producerReadyResult.GetView(), DataOnDemand.Implementation);
				DataOnDemandOutputMapping outputMapping = new DataOnDemandOutputMapping(dataOnDemandColumnProducer, null);
				// The mapping is installed before HandleResults, which reads the mapping's
				// transformation notifications and updates its transformations.
				DataOnDemand.Implementation.SetOutputMapping(outputMapping);
				dataFunctionContextProvider.HandleResults(this, producerReadyResult, outputMapping);
				attachProducer(dataOnDemandColumnProducer, producerReadyResult);
				dataOnDemandColumnProducer.ReportIssuesForAttachedProducer(producerReadyResult.NotificationServiceInformation);
				transactionHandle.FlagForCommit();
			}
		}
	}
}
