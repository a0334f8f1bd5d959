/*
 * Starts a data function on a background task and returns one loading view per requested output;
 * the views fill in as the function produces results. All views share one progress object, and
 * each has its own PendingViewRequestsManager; the function runs once with the whole map of
 * managers. A view's cancel callback removes its output from a shared set, and when the last
 * output is removed the shared progress is cancelled. Errors from the function reach every view as
 * ImportException, and failures outside that path are only logged. The caller must run on the
 * application thread and dispose the returned views.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// A data function output loader for all outputs of a data function.
	/// </summary>
	internal class DataFunctionLoader
	{
		/// <summary>
		/// Finds the named output among the definition's outputs and runs the function for that
		/// output alone; throws InvalidOperationException if no output has that name. The resulting
		/// map has one entry, and its view is returned.
		/// </summary>
		public static DataFunctionOutputLoadingView CreateSpecificLoadingViewAndExecuteFunction(DataFunction dataFunction, string outputParameterName)
		{
			OutputParameter output;
			var outputParameterDictionary = from o in dataFunction.DataFunctionDefinition.OutputParameters
											select new KeyValuePair<string, OutputParameter>(o.Name, o);
			var outputParameterLookup = CollectionUtilities.ToDictionaryEx(outputParameterDictionary);

			if (outputParameterLookup.TryGetValue(outputParameterName, out output) == false)
				throw new System.InvalidOperationException($"Output parameter '{outputParameterName}' was not found.");

			return CreateRequestedLoadingViewsAndExecuteFunction(dataFunction, new List<OutputParameter> { output }).Values.First();
		}

		/// <summary>
		/// Returns an immutable dictionary, mapping output parameters to loading views.
		/// Note: this result does not have to be disposed, but the contained loading views have to be
		/// disposed.
		/// </summary>
		public static ImmutableDictionary<OutputParameter, DataFunctionOutputLoadingView> CreateLoadingViewsAndExecuteFunction(DataFunction dataFunction)
		{
			// Requests every output parameter of the definition.
			return CreateRequestedLoadingViewsAndExecuteFunction(dataFunction, dataFunction.DataFunctionDefinition.OutputParameters.ToList());
		}

		private static ImmutableDictionary<OutputParameter, DataFunctionOutputLoadingView> CreateRequestedLoadingViewsAndExecuteFunction(DataFunction dataFunction, List<OutputParameter> requestedLoadingViews)
		{
			// Required because the current thread's ApplicationThreadSettings and the context
			// services are read here.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			// Create all necessary infrastructure.
			var globalMethodRegistry = dataFunction.Context.GetService<GlobalMethodRegistry>();
			var session = dataFunction.Context.GetService<CxxSession>();
			var pendingViewRequestsTrackerService = dataFunction.Context.GetService<IPendingViewRequestsTrackerService>();
			var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			// One manager per output, each built with the function's MangleColumnNames setting;
			// the whole map is later passed to the execution.
			var pendingViewRequestsManagers = new Dictionary<OutputParameter, PendingViewRequestsManager>();
			foreach (var requestedLoadingView in requestedLoadingViews)
			{
				var pendingViewRequestsManager = new PendingViewRequestsManager(globalMethodRegistry, session, pendingViewRequestsTrackerService, applicationThreadSettings, dataFunction.ImplementationFunction.MangleColumnNames);
								
				pendingViewRequestsManagers.Add(requestedLoadingView, pendingViewRequestsManager);
			}
			var progress = new MonitorableProgress(dataFunction.Name, string.Empty);
			var builder = new ImmutableDictionaryBuilder<OutputParameter, DataFunctionOutputLoadingView>();
			// Outputs whose views have not cancelled yet; all cancel callbacks share it, so access
			// is locked.
			var aliveOutputs = new HashSet<OutputParameter>(requestedLoadingViews);
			foreach (var output in requestedLoadingViews)
			{
				var loadingView = new DataFunctionOutputLoadingView(
					output.DisplayName + " (" + dataFunction.Name + ")",
					progress,
					() =>
					{
						bool cancelAll;
						lock (aliveOutputs)
						{
							aliveOutputs.Remove(output);
							// With three outputs, the first two cancels only shrink the set; the
							// third leaves it empty and cancels the shared progress.
							cancelAll = aliveOutputs.Count == 0;
						}
						if (cancelAll)
						{
							progress.Cancel();
						}
					},
					pendingViewRequestsManagers[output],
					pendingViewRequestsTrackerService,
					session);
				builder.Add(output, loadingView);
			}
			var loadingViews = builder.Build();

			// Execute the data function.
			var dataFunctionName = dataFunction.Name; // Copy the text (some but not all objects are thread-safe).
			// Get a snapshot to use from the async task.
			var dataFunctionImplSnapshot = Snapshot<DataFunctionImpl>.Create(dataFunction.ImplementationFunction);
			// The function runs on a thread-pool task, so the views are returned at once; the task
			// works only through the snapshot, the copied name and the other captured values.
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					// Runs the work with the captured application thread settings and the shared
					// progress set for this task.
					progress.SetCurrentProgressAndApplicationThreadSettings(applicationThreadSettings, () =>
					{
						using (dataFunctionImplSnapshot)// dispose same snapshot, don't create new one
						{
							progress.Start(() =>
							{
								dataFunctionImplSnapshot.Read((dataFunctionImpl) =>
								{
									using (var state = new DataFunctionImpl.DataFunctionWorkItemState(dataFunctionImpl, true))
									{
										try
										{
											ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Data.Properties.Resources.ExecuteDataFunction, dataFunctionName), () =>
											{
												state.ExecuteWithPendingViewRequestsManagers(pendingViewRequestsManagers);
											});
											// Raises any error recorded during execution, so it
											// reaches the handlers below.
											state.ThrowIfExceptionOrInvalid();
										}
										catch (ImportException e)
										{
											// An ImportException is passed unchanged to every
											// view; any other exception is wrapped in one first.
											foreach (var cur in loadingViews)
												cur.Value.OnDataLoadingException(e);
										}
										catch (System.Exception e)
										{
											foreach (var cur in loadingViews)
												cur.Value.OnDataLoadingException(new ImportException("Failed to execute data function", e));
										}
									}
								});
							});
						}
					});
				}
				catch (System.Exception e)
				{
					// Only failures outside the per-view handlers end up here; they are logged and
					// not reported to the views.
					log.Error(Localization.FormatInvariant("Import task failed for data function '{0}'", dataFunctionName), e);
				}
			});

			return loadingViews;
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataFunctionLoader));
	}
}
