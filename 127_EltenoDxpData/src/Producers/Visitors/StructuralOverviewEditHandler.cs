/*
 * Handles edits started from a structural overview of a data table's producer chain, choosing the
 * action by producer type and by edit type (Node, DataSource or Transformations). Most edits
 * return a lazy sequence of PromptRequest: the caller enumerates it, fills in each prompt's result
 * and resumes enumeration, and the edit continues from there. Changes to a producer go through
 * EditSingleProducerCore, which applies them inside an internal transaction and then refreshes the
 * affected producers. When useProgress is set, the prompts are answered inside a progress
 * operation through PromptService, so the caller receives no prompts. ProducerRemoved reports
 * whether a transformations edit removed the producer instead of changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.OnDemand;
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// One instance serves one edit: editType picks the branch in each Visit, and the shared
	/// dataTable supplies services and receives the refresh.
	/// </summary>
	internal class StructuralOverviewEditHandler : IDataColumnProducerVisitor<IEnumerable<PromptRequest>>
	{
		readonly StructuralOverviewEditType editType;
		readonly bool useProgress;
		/// <summary>
		/// Set only in EditTransformations, and only after that sequence has been enumerated past
		/// its prompt, so callers should read ProducerRemoved after enumeration ends.
		/// </summary>
		bool producerRemoved;
		readonly DataTable dataTable;

		internal StructuralOverviewEditHandler(StructuralOverviewEditType editType, bool useProgress, DataTable dataTable)
		{
			this.editType = editType;
			this.useProgress = useProgress;
			this.producerRemoved = false;
			this.dataTable = dataTable;
		}

		public bool ProducerRemoved { get { return producerRemoved; } }

		/// <summary>
		/// Routes the core edit through RunInProgressIfNeeded, so with useProgress set the prompts
		/// are answered there and none reach the caller.
		/// </summary>
		IEnumerable<PromptRequest> EditSingleProducer<T>(T producer, Func<T, DataLoadSettings, IEnumerable<PromptRequest>> producerOperation, bool refreshProducer) where T : DataColumnProducer
		{
			return RunInProgressIfNeeded(() =>
			{
				return EditSingleProducerCore(this.dataTable, producer, producerOperation, refreshProducer);
			});
		}

		/// <summary>
		/// Applies producerOperation and refreshes within one transaction. A leaf producer being
		/// refreshed is refreshed alone. Otherwise every producer on the path to it is refreshed
		/// one by one in topological order, and then AfterRefresh runs. FlagForCommit is reached
		/// only if the caller enumerates to the end without an exception; abandoning enumeration
		/// disposes the transaction without it.
		/// </summary>
		internal static IEnumerable<PromptRequest> EditSingleProducerCore<T>(DataTable dataTable, T producer,
			Func<T, DataLoadSettings, IEnumerable<PromptRequest>> producerOperation, bool refreshProducer) where T : DataColumnProducer
		{
			var loadSettings = new DataLoadSettings(false, false, false, dataTable.GetService<IDocumentManager>(), dataTable.GetService<PromptService>(),
				dataTable.GetService<IPromptUserService>(), false, new HashSet<Guid>(), false);

			ExternalColumnProducer externalColumnProducer = producer as ExternalColumnProducer;
			if (externalColumnProducer != null)
			{
				// External producers are refreshed through RefreshSynchronously in the leaf
				// branch, so this call requires refreshProducer to be true for them.
				Robustness.Validate(refreshProducer, "refreshProducer must always be true for ExternalColumnProducer");
			}
			using (var transaction = dataTable.BeginInternalTransaction())
			using (dataTable.BeginEnsureNoForcedPrompting())
			{
				if (producer.IsLeafProducer && refreshProducer)
				{
					foreach (var prompt in producerOperation(producer, loadSettings)) yield return prompt;
					if (externalColumnProducer != null)
					{
						foreach (var prompt in externalColumnProducer.RefreshSynchronously(loadSettings)) yield return prompt;
					}
					else
					{
						// The predicate limits the table refresh to this one producer.
						foreach (var prompt in dataTable.RefreshWithReturnedPrompts(false, dcp => dcp == producer, false, loadSettings)) yield return prompt;
					}
				}
				else
				{
					var producersInPath = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
					dataTable.Producer.GetAllProducersInPathTo(producer, producersInPath);
					if (!refreshProducer) producersInPath.Remove(producer); // We won't be refreshing this transformation, so we can't just rerun parts of it

					// The primary key table is taken before producerOperation runs and is passed
					// to AfterRefresh afterwards. It is disposed once all of AfterRefresh's
					// prompts have been yielded.
					using (var primaryKeyTable = dataTable.GetPrimaryKeyForRefresh())
					{
						foreach (var prompt in producerOperation(producer, loadSettings)) yield return prompt;
						foreach (var p in DataTable.SortProducersTopologically(producersInPath.ToList(), false))
						{
							p.RefreshThisProducerOnly();
						}
						// The error callback rethrows any exception it is given, so a failure
						// during AfterRefresh ends enumeration before FlagForCommit.
						foreach (var prompt in dataTable.AfterRefresh(null, true, primaryKeyTable, null, false, DataValue.Create<bool>(), e =>
						{
							if (e != null) throw e;
						})) yield return prompt;
					}
				}

				transaction.FlagForCommit();
			}
		}

		/// <summary>
		/// Node edits only. The method yields an add-columns prompt, validates the answer once the
		/// caller resumes, then copies the prompt's settings onto the producer and refreshes it.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(AddColumnsColumnProducer producer)
		{
			if (editType != StructuralOverviewEditType.Node) throw new NotImplementedException();
			var promptModel = new AddColumnsPromptModel(producer, producer.Context.GetAncestor<DataManager>(), Resources.AddColumnsPrompt_EditTitle);
			var pr = new PromptRequest(promptModel);
			yield return pr;
			// Runs after the caller resumes enumeration, so pr.PromptResult must be set by then.
			pr.ValidateAndThrowExceptionIfNecessary();
			foreach (var prompt in EditSingleProducer(producer, (p, loadSettings) => { p.Settings = promptModel.Settings; return Array.Empty<PromptRequest>(); }, true)) yield return prompt;
		}
		/// <summary>
		/// Same flow as the add-columns edit, using the add-rows prompt model and its settings.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(AddRowsColumnProducer producer)
		{
			if (editType != StructuralOverviewEditType.Node) throw new NotImplementedException();
			var promptModel = new AddRowsPromptModel(producer, producer.Context.GetAncestor<DataManager>(), Resources.AddRowsPrompt_EditTitle);
			var pr = new PromptRequest(promptModel);
			yield return pr;
			pr.ValidateAndThrowExceptionIfNecessary();
			foreach (var prompt in EditSingleProducer(producer, (p, loadSettings) => { p.Settings = promptModel.Settings; return Array.Empty<PromptRequest>(); }, true)) yield return prompt;
		}

		public IEnumerable<PromptRequest> Visit(CalculatedColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		public IEnumerable<PromptRequest> Visit(CalculationColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Node edits the data connection for this producer's virtual join view. DataSource opens
		/// the producer's own settings and yields nothing. Transformations edits the chain from a
		/// new loading view and computes the full view before storing the result.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(ConnectorImportColumnProducer producer)
		{
			switch (editType)
			{
				case StructuralOverviewEditType.Node:
					foreach (var prompt in EditDataConnection(producer.DataConnectionReference, producer.VirtualJoinViewId)) yield return prompt;
					break;
				case StructuralOverviewEditType.DataSource:
					producer.EditSettings(false);
					break;
				case StructuralOverviewEditType.Transformations:
					foreach (var prompt in EditTransformations(producer, producer.CreateLoadingView(), producer.ImmutableTransformations, producer.TransformationNotifications, true, false, (p, view, resultLoadingView) =>
					 {
						 var result = ProducerReadyResult.CreateWithRegisteredProperties(view, resultLoadingView, producer.Context.GetAncestor<DataManager>());
						 p.SetNewData(result);
					 }))
					{
						yield return prompt;
					}
					break;
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Supports Node and DataSource only. For any other edit type the exception surfaces on the
		/// first MoveNext, because this is an iterator.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			switch (editType)
			{
				case StructuralOverviewEditType.Node:
					foreach (var prompt in EditDataConnection(producer.DataConnectionReference, producer.VirtualJoinViewId)) yield return prompt;
					break;
				case StructuralOverviewEditType.DataSource:
					producer.EditSettings(false);
					break;
				default:
					throw new NotImplementedException();
			}
		}
		public IEnumerable<PromptRequest> Visit(DataAccessColumnProducer producer)
		{
			switch (editType)
			{
				case StructuralOverviewEditType.Node:
					foreach (var prompt in EditDataConnection(producer.DataConnectionReference, producer.VirtualJoinViewId)) yield return prompt;
					break;
				case StructuralOverviewEditType.DataSource:
					producer.EditSettings(false);
					break;
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// For Node, nothing happens when there is no connector-import data-on-demand or when its
		/// DataConnection is null; the sequence is simply empty.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(DataOnDemandColumnProducer producer)
		{
			switch (editType)
			{
				case StructuralOverviewEditType.Node:
					if (producer.ConnectorImportDataOnDemand != null)
					{
						if (producer.ConnectorImportDataOnDemand.DataConnection == null) break;
						foreach (var prompt in EditDataConnection(producer.ConnectorImportDataOnDemand.DataConnection, producer.ConnectorImportDataOnDemand.VirtualJoinViewId)) yield return prompt;
						break;
					}
					break;
				case StructuralOverviewEditType.Transformations:
					foreach (var prompt in EditExternalColumnProducerTransformations(producer)) yield return prompt;
					break;
				case StructuralOverviewEditType.DataSource:
					producer.EditSettings(false);
					break;
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// The DataSource branch passes refreshProducer as false. EditSingleProducerCore therefore
		/// drops this producer from the refresh path and refreshes only the producers around it.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(DataTableDataSourceColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Transformations)
			{
				foreach (var prompt in EditSourceTransformations(producer)) yield return prompt;
			}
			else if (editType == StructuralOverviewEditType.DataSource)
			{
				foreach (var prompt in EditSingleProducer(producer, (p, loadSettings) => EditDataTableDataSource(p, loadSettings), false)) yield return prompt;
			}
			else throw new NotImplementedException();
		}
		/// <summary>
		/// This method is not an iterator, so an unsupported edit type throws when it is called,
		/// not when the result is enumerated.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(DataTransformationColumnProducer producer)
		{
			if (editType != StructuralOverviewEditType.Transformations) throw new NotImplementedException();
			// The input view comes from the producer's OriginalData. With isEditingSource false,
			// an edit that leaves no transformation removes the producer.
			return EditTransformations(producer, ExistingViewLoadingView.CreateFromProducerWithAutomaticStart(producer.OriginalData), producer.ImmutableTransformations, producer.TransformationNotifications, false, false, (p, view, resultLoadingView) =>
			{
				var result = ProducerReadyResult.CreateWithRegisteredProperties(view, resultLoadingView, producer.Context.GetAncestor<DataManager>());
				p.SetNewData(result);
			});
		}
		public IEnumerable<PromptRequest> Visit(DataViewColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Only Transformations edits are supported; any other edit type throws at call time,
		/// because this method returns directly.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(ExternalColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Transformations)
			{
				return EditExternalColumnProducerTransformations(producer);
			}
			throw new NotImplementedException();
		}
		public IEnumerable<PromptRequest> Visit(FrozenColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		public IEnumerable<PromptRequest> Visit(HierarchyColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		public IEnumerable<PromptRequest> Visit(RemoveColumnsColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		public IEnumerable<PromptRequest> Visit(RemoveRowsColumnProducer producer)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Not an iterator, so EditSettings runs as soon as Visit is called, and the empty array is
		/// returned afterwards.
		/// </summary>
		public IEnumerable<PromptRequest> Visit(SourceColumnProducer producer)
		{
			switch (editType)
			{
				case StructuralOverviewEditType.Transformations:
					return EditSourceTransformations(producer);
				case StructuralOverviewEditType.DataSource:
					producer.EditSettings(false);
					return Array.Empty<PromptRequest>();
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Because refreshProducerInsteadOfCalculatingView is true, no full view is computed. The
		/// callback gets a null view and copies clones of the edited transformations into the
		/// producer, and EditSingleProducerCore then refreshes it.
		/// </summary>
		IEnumerable<PromptRequest> EditExternalColumnProducerTransformations(ExternalColumnProducer producer)
		{
			return EditTransformations(producer, producer.CreateLoadingView(), producer.ImmutableTransformations, producer.TransformationNotifications, true, true, (p, view, resultLoadingView) =>
			{
				Robustness.Validate(view == null, "Should not have calculated a view");
				p.ReplaceTransformations(resultLoadingView.GetTransformations().Select(t => t.Transformation.Clone()), false);
			});
		}
		/// <summary>
		/// Starts a loading view from the data flow's data source, labelled with that source's
		/// overview display name. After the edit, the computed view is turned into a result for
		/// that data source, and any error message is passed on to SetNewData.
		/// </summary>
		IEnumerable<PromptRequest> EditSourceTransformations(SourceColumnProducer producer)
		{
			DataManager dataManager = producer.Context.GetAncestor<DataManager>();
			var ds = producer.DataFlow.DataSource;
			var loadingView = ds.CreateLoadingViewWithAutomaticStart(dataManager, producer.GetService<CxxSession>(), producer.Context.GetService<GlobalMethodRegistry>(),
				producer.DataFlow.DataSource.GetDataOverviewDataSourceNode().DisplayName, ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings);
			return EditTransformations(producer, loadingView, producer.DataFlow.ImmutableTransformations, producer.TransformationNotifications, true, false, (p, view, resultLoadingView) =>
			{
				var result = ProducerReadyResult.CreateForDataSourceWithRegisteredProperties(ds, view, resultLoadingView, dataManager,
					out string errorMessage);
				p.SetNewData(result, ds, errorMessage);
			});
		}

		/// <summary>
		/// Rebuilds the existing chain as nested loading views, each cloned transformation wrapping
		/// the previous view. For example, a source with transformations A and B becomes source to
		/// A to B, and B's view is what the edit model receives. After the prompt, the callback
		/// stores the result, using either a computed full view or the raw loading view.
		/// </summary>
		IEnumerable<PromptRequest> EditTransformations<T>(T producer, LoadingView inputData, IEnumerable<DataTransformation> immutableTransformations,
			IDictionary<Guid, DataExecutionInfo> transformationNotifications,
			bool isEditingSource, bool refreshProducerInsteadOfCalculatingView, Action<T, CxxViewResult, LoadingView> replaceTransformations)
			where T : DataColumnProducer
		{
			var snapshotSafeContext = new SnapshotSafeImportContext(producer);
			foreach (var transformation in immutableTransformations)
			{
				var loadingView = transformation.Clone().CreateLoadingView(inputData, snapshotSafeContext);
				// Seeds each rebuilt view with the execution info recorded for that transformation
				// id, when there is one.
				if (transformationNotifications.TryGetValue(transformation.Id, out var notificationInfo))
				{
					loadingView.SetInitialDataExecutionInfo(notificationInfo);
				}
				inputData = loadingView;
			}
			var editModel = EditTransformationsModel.Create(inputData, snapshotSafeContext, isEditingSource);
			try
			{
				var prompt = new PromptRequest(editModel);
				yield return prompt;
				prompt.ValidateAndThrowExceptionIfNecessary();

				// When not editing a source and the edited view is no longer a transformation, the
				// producer is removed instead of updated, and enumeration ends.
				if (!isEditingSource && !editModel.LoadingView.IsTransformation)
				{
					RunInProgressIfNeeded(() => producer.Accept(new StructuralOverviewRemoveProducerVisitor()));
					producerRemoved = true;
					yield break;
				}

				// The refresh flag matches the view mode: producers that keep only their
				// transformations are refreshed, while those given a computed view are not.
				foreach (var p in EditSingleProducer(producer, (p, loadSettings) =>
				{
					if (refreshProducerInsteadOfCalculatingView)
					{
						replaceTransformations(p, null, editModel.LoadingView);
					}
					else
					{
						ProgressService.CurrentProgress.ForceTextLayout();
						// Computes the full view through AsyncExecutor before handing it to
						// replaceTransformations, so the callback receives a materialized view.
						AsyncExecutor.Execute(dataTable.Context.GetService<PromptService>(), tree => editModel.LoadingView.GetFullView(tree));
						replaceTransformations(p, editModel.LoadingView.FullView, editModel.LoadingView);
					}
					return Array.Empty<PromptRequest>();
				}, refreshProducerInsteadOfCalculatingView)) yield return p;
			}
			finally
			{
				// Runs whether enumeration finishes, throws or is abandoned, because disposing an
				// iterator executes its finally block.
				editModel.LoadingView?.DisposeAllLoadingViews();
			}
		}

		/// <summary>
		/// With useProgress set, the whole inner sequence is consumed inside ExecuteWithProgress:
		/// each prompt is answered by PromptService and validated before the inner iterator
		/// resumes. Nothing is yielded to the caller. Being an iterator, neither path starts until
		/// the result is enumerated.
		/// </summary>
		IEnumerable<PromptRequest> RunInProgressIfNeeded(Func<IEnumerable<PromptRequest>> action)
		{
			if (useProgress)
			{
				var progressService = dataTable.GetService<ProgressService>();
				var promptService = dataTable.GetService<PromptService>();
				progressService.ExecuteWithProgress(Resources.EditProducerProgressTitle, Resources.EditProducerProgressDescription,
					() =>
					{
						foreach (var prompt in action())
						{
							prompt.PromptResult = promptService.Prompt(prompt.PromptModel);
							prompt.ValidateAndThrowExceptionIfNecessary();
						}
					});
			}
			else
			{
				foreach (var prompt in action()) yield return prompt;
			}
		}
		/// <summary>
		/// This overload runs immediately, wrapping the action in a progress operation when
		/// useProgress is set.
		/// </summary>
		void RunInProgressIfNeeded(Action action)
		{
			if (useProgress)
			{
				dataTable.GetService<ProgressService>().ExecuteWithProgress(Resources.EditProducerProgressTitle,
					Resources.EditProducerProgressDescription, () => action());
			}
			else action();
		}

		IEnumerable<PromptRequest> EditDataConnection(ManagedDataConnection dataConnection, Guid selectedView)
		{
			return RunInProgressIfNeeded(() =>
			{
				return EditDataConnectionCore(dataConnection, selectedView);
			});
		}

		/// <summary>
		/// The aggregated transaction is committed only after every settings prompt has been
		/// yielded and resumed; leaving enumeration early disposes it without Commit.
		/// </summary>
		static IEnumerable<PromptRequest> EditDataConnectionCore(ManagedDataConnection dataConnection, Guid selectedView)
		{
			using (var transactionHandle = dataConnection.Transactions.BeginAggregatedTransaction())
			{
				foreach (var prompt in dataConnection.EditSettings(selectedView)) yield return prompt;
				transactionHandle.Commit();
			}
		}

		/// <summary>
		/// Yields the data source's settings prompts first. It then records this table in the
		/// transaction context under the TablesQueuedForRefresh key, and replaces the data flow
		/// with one built on the same source and the existing transformations.
		/// </summary>
		IEnumerable<PromptRequest> EditDataTableDataSource(DataTableDataSourceColumnProducer p, DataLoadSettings loadSettings)
		{
			DataTableDataSource dataSource = p.DataSource;
			DataManager dataManager = this.dataTable.Context.GetAncestor<DataManager>();
			foreach (var prompt in dataSource.EditSettings(dataManager, p))
			{
				yield return prompt;
			}
			var tablesQueuedForRefresh = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default) { dataTable };
			TransactionContext.SetInfo(dataManager.Tables, "TablesQueuedForRefresh", tablesQueuedForRefresh);
			foreach (var prompt in p.ReplaceDataFlowAndLoadData(new DataFlow(dataSource, p.DataFlow.Transformations, dataSource.DocumentTitle), loadSettings, false)) yield return prompt;
		}
	}
}
