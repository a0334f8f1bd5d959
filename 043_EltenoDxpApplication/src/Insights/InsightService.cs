/*
 * Produces insights for a document's data by running insight modules over one input per column.
 * Start builds modules from the registered creators: one per valid table for each single-table
 * creator, and one per all-tables creator over the whole table collection. EnqueueModules filters
 * the modules into pendingModules, and StartNewWorker then schedules, on the application thread,
 * an InsightWorker that runs the modules on its own lowest-priority thread against a document
 * snapshot. Restart triggers and table changes enqueue fresh modules, and a new worker replaces
 * the running one. The new worker inherits the old worker's priority queue and clones of any
 * modules that were not replaced. workerLock guards the hand-off of currentWorker, pendingModules
 * and prioritizedInputs, while workerCount tracks live workers so that Idle fires when the last
 * one is released.
 */
using log4net;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Elteno.Dxp.Application.Insights
{

	using DataCorrelation;

	using DataRelation;

	/// <summary>
	/// Service providing Insight Recommendations to embedding applications.
	/// </summary>
	internal class InsightService : IDisposableService
	{
		/// <summary>
		/// Event arguments for an event signaling that an input has been processed.
		/// </summary>
		public class InputProcessedEventArgs : EventArgs
		{
			/// <summary>
			/// Gets the input that was processed.
			/// </summary>
			public InsightInput Input { get; }

			/// <summary>
			/// Gets a list of <see cref="Insight"/>s for the processed input, or null if no Insight was found.
			/// </summary>
			public Insight[] Insights { get; }

			/// <summary>
			/// Returns true if the processing of the input caused new insights to be found, otherwise false.
			/// </summary>
			public bool ContainsNewInsights { get; }

			/// <summary>
			/// A null insights sequence stays null. OnInputProcessed passes GetInsights, which
			/// returns an empty sequence rather than null, so events raised by the service carry an
			/// array.
			/// </summary>
			public InputProcessedEventArgs(InsightInput input, IEnumerable<Insight> insights, bool containsNewInsights)
			{
				Input = input;
				ContainsNewInsights = containsNewInsights;
				Insights = insights?.ToArray();
			}
		}

		/// <summary>
		/// A handler for the InputProcessedEventArgs event.
		/// </summary>
		public delegate void InputProcessedHandler(object sender, InputProcessedEventArgs eventArgs);

		/// <summary>
		/// The event handler that's called each time an input is processed.
		/// </summary>
		public event InputProcessedHandler InputProcessed;

		/// <summary>
		/// The event handler that's called every time a new insight worker thread is started.
		/// </summary>
		public event EventHandler WorkerStarted;

		/// <summary>
		/// The event handler that's called every time the InsightService stops running.
		/// </summary>
		public event EventHandler Idle;

		/// <summary>
		/// Modules waiting for the next worker, at most one per Key as EnqueueModules enforces.
		/// StartNewWorker moves them into the new worker and clears the list.
		/// </summary>
		private readonly List<InsightModuleBase> pendingModules = new List<InsightModuleBase>();
		/// <summary>
		/// Inputs to hand to the next worker as its priority queue: Prioritize adds requests that
		/// no running worker took, and StartNewWorker adds the replaced worker's queue.
		/// </summary>
		private readonly List<InsightInput> prioritizedInputs = new List<InsightInput>();
		private readonly object workerLock = new object();
		/// <summary>
		/// Keys are compared with table DocumentNodeId values in HandleTableCollectionChanged, so
		/// each entry holds the trigger managers of one table, with one manager per single-table
		/// creator.
		/// </summary>
		private readonly Dictionary<Guid, DisposableCollection> singleTableEventManagers = new Dictionary<Guid, DisposableCollection>();
		private readonly DisposableCollection allTablesEventManagers = new DisposableCollection();
		private readonly ExternalEventManager eventManager = new ExternalEventManager();
		private readonly InsightCache insights = new InsightCache();
		/// <summary>
		/// Module Key mapped to its conditional restart state, recorded when a worker starts.
		/// EnqueueModules drops a module whose current state equals the stored one unless
		/// clearState is set.
		/// </summary>
		private readonly Dictionary<string, object> lastModuleState = new Dictionary<string, object>();
		private readonly ApplicationPreferences applicationPreferences;
		private static readonly log4net.ILog serviceLog = LogManager.GetLogger(typeof(InsightService));
		private InsightWorker currentWorker;
		/// <summary>
		/// Incremented by each worker constructor and decremented by each worker's Dispose;
		/// reaching zero raises Idle.
		/// </summary>
		private int workerCount;
		/// <summary>
		/// True from the moment a start task is scheduled until it runs on the application thread.
		/// Further StartNewWorker calls return early, so modules enqueued meanwhile go into that
		/// pending start.
		/// </summary>
		private bool workerIsStarting;

		/// <summary>
		/// Order in which each table's columns become inputs; the final predicate catches every
		/// remaining column. Example: a table with Name (string), Date (time) and Sales (numeric)
		/// yields Sales, Date, Name.
		/// </summary>
		private static readonly Func<DataColumn, bool>[] PriorityPredicates = {
			column => column.DataType.IsNumeric,
			column => column.DataType.IsTime,
			column => column.DataType == DataType.String,
			column => true,
		};

		private readonly IEnumerable<InsightModuleCreator> moduleFactories;

		private readonly Document document;
		private readonly ApplicationThread applicationThread;
		private bool isDisposed;
		private bool started;
		private DisposeTracker disposeTracker;

		/// <summary>
		/// Creates an InsightService instance
		/// </summary>
		/// <param name="document">A Elteno document to create insights for</param>
		public InsightService(Document document)
		{
			disposeTracker = DisposeTrackerLog<InsightService>.CreateDisposeTracker();

			this.document = document;
			applicationThread = document.RequireService<ApplicationThread>();
			moduleFactories = GetModules(document);
			applicationPreferences = document.RequireService<PreferenceManager>().GetPreference<ApplicationPreferences>().ValidateNotNull();
		}

		private static IEnumerable<InsightModuleCreator> GetModules(IServiceProvider serviceProvider)
		{
			var registry = serviceProvider.GetService<InsightModuleRegistry>();
			// Without a registry the service has no creators, so Start enqueues nothing and no
			// worker runs.
			return registry?.InsightModuleCreators ?? Enumerable.Empty<InsightModuleCreator>();
		}

		/// <summary>
		/// Creates an InsightService instance, based on provided analysis modules.
		/// </summary>
		/// <param name="document">A Elteno document to create insights for.</param>
		/// <param name="applicationThread">An application thread to perform analyses.</param>
		/// <param name="moduleFactories">The analysis modules from which to produce insights.</param>
		public InsightService(Document document, ApplicationThread applicationThread, IEnumerable<InsightModuleCreator> moduleFactories)
		{
			disposeTracker = DisposeTrackerLog<InsightService>.CreateDisposeTracker();

			this.moduleFactories = moduleFactories;

			this.document = document;
			this.applicationThread = applicationThread;
			applicationPreferences = document.RequireService<PreferenceManager>().GetPreference<ApplicationPreferences>().ValidateNotNull();
		}

		/// <summary>
		/// Gets or sets the <see cref="InsightServiceExecutionMode"/>.
		/// </summary>
		/// <remarks>Higher execution modes may have worse performance.</remarks>
		/// <value>The <see cref="InsightServiceExecutionMode"/>.</value>
		public InsightServiceExecutionMode ExecutionMode
		{
			// Reads come from the application preference. The setter does not store the value here
			// but forwards it to the running worker.
			private get { return applicationPreferences.InsightServiceExecutionMode; }
			set
			{
				lock (workerLock)
				{
					if (currentWorker != null)
					{
						currentWorker.ExecutionMode = value;
					}
				}

				// Switching to Off leaves the worker in place; it only stops at its next sleep
				// check. Start returns at once if it has already run.
				if (value != InsightServiceExecutionMode.Off)
				{
					Start();
				}
			}
		}

		/// <summary>
		/// Returns true if the column is suitable to predict rows in the table, otherwise false.
		/// </summary>
		/// <param name="column">The column to check</param>
		/// <returns>True if the column is suitable to predict rows in the table, otherwise false.</returns>
		public static bool IsValidInsightPredictor(DataColumn column)
		{
			// Detached columns are rejected before any property lookup.
			if (column is null || column.InternalNodeState == InternalNodeState.Detached)
			{
				return false;
			}

			// if there's no property set, revert to default value.
			if (column.Properties.HasPropertyValue("ValidInsightPredictor"))
			{
				if (column.Properties.GetProperty("ValidInsightPredictor").Equals(false))
				{
					return false;
				}
			}
			else if (!DefaultValidInsightPredictorValue(column))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns if a column, based on categorization and name, can be used in Insight analysis.
		/// </summary>
		/// <param name="column"> A data column to check the insight applicability of.</param>
		/// <returns> True if the column should be considered as an insight predictor </returns>
		public static bool DefaultValidInsightPredictorValue(DataColumn column)
		{
			// Don't use generated columns.
			if (ColumnCategories.GetCategory(column) == ColumnCategory.Binary)
			{

				return false;
			}

			return true;
		}

		internal bool Prioritize(InsightInput input)
		{
			// Only single-column inputs can be prioritized.
			if (input.Columns.Length != 1)
			{
				return false;
			}
			
			lock (workerLock)
			{
				// The running worker gets the first chance. Otherwise the input is queued for the
				// next worker when some pending module accepts it and it is not already queued.
				bool prioritized = currentWorker?.Prioritize(input) ?? false;

				if (!prioritized && pendingModules.Any(m => m.AcceptsInput(input)))
				{
					if (!prioritizedInputs.Contains(input))
					{
						prioritizedInputs.Add(input);
						prioritized = true;
					}
				}

				// Even a queued input reports false while the mode is Off.
				return ExecutionMode != InsightServiceExecutionMode.Off && prioritized;
			}
		}

		/// <summary>
		/// Called from the worker thread with the module's result, which may be null, for caching
		/// under the input and module.
		/// </summary>
		private void OnInsightsFound(InsightModuleBase module, InsightInput input, Insight[] insights)
		{
			this.insights.AddInsights(input, module, insights);
		}

		private void OnInputProcessed(InsightWorker worker, InsightInput input, bool hasNewInsights)
		{
			lock (workerLock)
			{
				// Reports from a worker that has already been replaced are dropped, so a cancelled
				// worker raises no events.
				if (currentWorker != worker)
				{
					return;
				}
			}

			// Reads the cache again, so the event carries the combined insights of all modules for
			// the input.
			InputProcessed?.Invoke(this, new InputProcessedEventArgs(input, GetInsights(input), hasNewInsights));
		}

		/// <summary>
		/// Runs on the worker thread after DoWork ends. Disposing first releases the worker's
		/// modules and its count before currentWorker is cleared, and only if no newer worker has
		/// taken its place.
		/// </summary>
		private void OnWorkerDone(InsightWorker worker)
		{
			worker.Dispose();
			lock (workerLock)
			{
				if (worker == currentWorker)
				{
					currentWorker = null;
				}
			}

			applicationThread.Invoke(insights.ClearInvalidEntries);
		}

		private HashSet<Guid> GetValidTableIds()
		{
			return new HashSet<Guid>(GetValidTables().Select(t => t.DocumentNodeId));
		}

		/// <summary>
		/// A table is valid when it is shown in axis controls and is not a hidden geocoding table.
		/// </summary>
		private static IEnumerable<DataTable> GetValidTables(Document document)
		{
			return document.Data.Tables.Where(t => t.IncludeInAxisControls && !t.IsHiddenGeocodingTable);
		}

		private IEnumerable<DataTable> GetValidTables()
		{
			return GetValidTables(document);
		}

		/// <summary>
		/// Tables are sorted by ascending column count, so a 3-column table's inputs all come
		/// before a 10-column table's. List.Sort is unstable, so tables with equal counts keep no
		/// fixed order.
		/// </summary>
		private static List<InsightInput> GetInputs(Document document)
		{
			List<InsightInput> analysisInputs = new List<InsightInput>();

			var addedColumns = new HashSet<DataColumn>();

			List<DataTable> tables = GetValidTables(document).ToList();
			tables.Sort((t1, t2) => t1.Columns.Count.CompareTo(t2.Columns.Count));
			foreach (var table in tables)
			{
				foreach (var predicate in PriorityPredicates)
				{
					// scalarize and filter
					foreach (var column in table.Columns.Where(c => !addedColumns.Contains(c)).Where(predicate))
					{
						analysisInputs.Add(new InsightInput(column));
						addedColumns.Add(column);
					}
				}
			}

			return analysisInputs;
		}

		/// <summary>
		/// Runs once. It registers the table-collection and selected-table handlers, then enqueues
		/// the initial modules without clearing any stored state.
		/// </summary>
		internal void Start()
		{
			if (started || ExecutionMode == InsightServiceExecutionMode.Off)
			{
				return;
			}

			started = true;

			eventManager.AddEventHandlerWithoutView(HandleTableCollectionChanged, Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items));
			eventManager.AddEventHandler(PrioritizeActiveDataTable, Trigger.CreatePropertyTrigger(document.DataPanel, DataPanel.PropertyNames.SelectedTable));

			List<InsightModuleBase> modules = new List<InsightModuleBase>();

			modules.AddRange(moduleFactories.OfType<SingleTableInsightModuleCreator>().SelectMany(
				factory => GetValidTables().Select(table => CreateModuleAndAddEventManager(factory, table))));

			modules.AddRange(moduleFactories.OfType<AllTablesInsightModuleCreator>()
				.Select(factory => CreateModuleAndAddEventManager(factory, document.Data.Tables)));

			EnqueueModules(modules.ToArray(), false);
		}

		/// <summary>
		/// Has no effect when no worker is running; it reorders only that worker's regular queue.
		/// </summary>
		private void PrioritizeActiveDataTable()
		{
			currentWorker?.PrioritizeTable(document.DataPanel.SelectedTable);
		}

		/// <summary>
		/// Returns the first module instance; its triggers then create a fresh module from the same
		/// creator and table each time they fire. The absolute trigger clears the stored state, so
		/// the new module always runs. The conditional trigger keeps it, so the module runs only
		/// when its conditional restart state has changed.
		/// </summary>
		private InsightModuleBase CreateModuleAndAddEventManager(SingleTableInsightModuleCreator singleTableInsightModuleCreator, DataTable table)
		{
			SingleTableInsightModule module = singleTableInsightModuleCreator.Create(table);

			if (!singleTableEventManagers.TryGetValue(module.ModelId, out var tableEventManagers))
			{
				tableEventManagers = new DisposableCollection();
				singleTableEventManagers.Add(module.ModelId, tableEventManagers);
			}

			var tableEventManager = new ExternalEventManager();
			tableEventManagers.Add(tableEventManager);

			tableEventManager.AddEventHandlerWithoutView(() => EnqueueModule(singleTableInsightModuleCreator.Create(table), true), module.GetAbsoluteRestartTrigger());
			tableEventManager.AddEventHandlerWithoutView(() => EnqueueModule(singleTableInsightModuleCreator.Create(table), false), module.GetConditionalRestartTrigger());
			return module;
		}

		/// <summary>
		/// Unlike single-table managers, these go into one shared collection and are removed only
		/// when the service is disposed.
		/// </summary>
		private InsightModuleBase CreateModuleAndAddEventManager(AllTablesInsightModuleCreator allTablesInsightModuleCreator, DataTableCollection model)
		{
			AllTablesInsightModule module = allTablesInsightModuleCreator.Create(model);

			var tableEventManager = new ExternalEventManager();
			allTablesEventManagers.Add(tableEventManager);

			tableEventManager.AddEventHandlerWithoutView(() => EnqueueModule(allTablesInsightModuleCreator.Create(model), true), module.GetAbsoluteRestartTrigger());
			tableEventManager.AddEventHandlerWithoutView(() => EnqueueModule(allTablesInsightModuleCreator.Create(model), false), module.GetConditionalRestartTrigger());
			return module;
		}

		/// <summary>
		/// Disposes trigger managers of tables that are no longer valid, then creates modules only
		/// for valid tables not yet tracked. Example: with tracked {A, B} and valid {B, C}, A's
		/// managers are disposed and only C gets new modules, enqueued with cleared state.
		/// </summary>
		private void HandleTableCollectionChanged()
		{
			HashSet<Guid> validTableIds = GetValidTableIds();

			Guid[] currentTablesIds = singleTableEventManagers.Keys.ToArray();
			foreach (var id in currentTablesIds.Where(id => !validTableIds.Contains(id)))
			{
				if (singleTableEventManagers.TryGetValue(id, out var tableEventManager))
				{
					tableEventManager.Dispose();
					singleTableEventManagers.Remove(id);
				}
			}

			var insightModules = moduleFactories.OfType<SingleTableInsightModuleCreator>()
				.SelectMany(factory => GetValidTables()
					.Where(table => !currentTablesIds.Contains(table.DocumentNodeId))
					.Select(table => CreateModuleAndAddEventManager(factory, table))).ToArray();

			EnqueueModules(insightModules, true);
		}

		private void EnqueueModule(InsightModuleBase module, bool clearState)
		{
			EnqueueModules(new[] { module }, clearState);
		}

		/// <summary>
		/// Every module passed in is either kept in pendingModules or disposed, so callers give up
		/// ownership.
		/// </summary>
		private void EnqueueModules(InsightModuleBase[] modules, bool clearState)
		{
			if (isDisposed || !modules.Any())
			{
				foreach (var m in modules)
				{
					m.Dispose();
				}

				return;
			}

			LicenseManager licenseManager = document.Context.GetService<LicenseManager>();
			var dataActionRecommendationsAreEnabled = licenseManager.IsEnabled(LicensedFeatures.DataActionRecommendations);

			// Correlation and relation modules are always enabled; the others require the
			// DataActionRecommendations license feature.
			bool ModuleIsEnabled(InsightModuleBase module)
			{
				// These modules provide a pared down set of recommendations
				if (module is DataCorrelationInsightModule|| module is DataRelationInsightModule)
				{
					return true;
				}
				return dataActionRecommendationsAreEnabled;
			}

			foreach (var newModule in modules)
			{
				object oldState = null;
				if (clearState)
				{
					// Removing the stored state leaves oldState null, so the state comparison
					// below cannot reject the module.
					lastModuleState.Remove(newModule.Key);
				}
				else
				{
					lastModuleState.TryGetValue(newModule.Key, out oldState);
				}

				// A module is kept only if enabled, not already pending under the same Key, and
				// either without stored state or with a conditional restart state that differs
				// from the stored one.
				if (ModuleIsEnabled(newModule) && pendingModules.All(m => m.Key != newModule.Key) && (oldState == null || !oldState.Equals(newModule.GetConditionalRestartState())))
				{
					pendingModules.Add(newModule);
				}
				else
				{
					newModule.Dispose();
				}
			}

			// Called even if nothing was added; StartNewWorker returns when pendingModules is
			// empty.
			StartNewWorker();
		}

		private void AddWorkerRef()
		{
			Interlocked.Increment(ref workerCount);
		}

		/// <summary>
		/// Idle is raised on whichever thread disposes the last worker.
		/// </summary>
		private void ReleaseWorker()
		{
			// release and invoke idle if we're the last one
			if (Interlocked.Decrement(ref workerCount) == 0)
			{
				Idle?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns early when a start is already scheduled, the service is disposed or nothing is
		/// pending. Otherwise it raises WorkerStarted and queues the hand-off to the application
		/// thread, which waits out modal operations.
		/// </summary>
		private void StartNewWorker()
		{
			lock (workerLock)
			{
				if (workerIsStarting || isDisposed || !pendingModules.Any())
				{
					return;
				}
			}

			// any module enqueued prior to this point will be executed in the new worker, so set the flag prior to scheduling the rest of the code
			workerIsStarting = true;
			WorkerStarted?.Invoke(this, EventArgs.Empty);

			Task task = new Task(() => applicationThread.InvokeButWaitIfModalOperationIsRunning(new ApplicationInvocation(() =>
			{
				if (document == null || !document.IsAttached)
				{
					return;
				}

				// Cleared before taking the lock so that enqueues from here on schedule a further
				// start.
				workerIsStarting = false;

				lock (workerLock)
				{
					serviceLog.DebugIfEnabled(() => "Starting enqueued modules " + string.Join(", ", pendingModules.Select(m => m.GetType().Name)) + ".");

					if (currentWorker != null)
					{
						// The replaced worker's in-flight input comes first in its cloned queue,
						// so the new worker redoes it first.
						prioritizedInputs.AddRange(currentWorker.ClonePriorityQueue());

						currentWorker.CancelAsync();

						// Running modules that no pending module replaces by Key are carried over
						// as clones; a null clone is dropped.
						foreach (var currentModule in currentWorker.Modules)
						{
							if (pendingModules.FirstOrDefault(m => m.Key == currentModule.Key) == null)
							{
								var cloneModule = currentModule.Clone();
								if (cloneModule != null)
								{
									serviceLog.DebugIfEnabled(() => "Cloning module " + currentModule.GetType().Name + ".");
									pendingModules.Add(cloneModule);
								}
								else
								{
									serviceLog.DebugIfEnabled(() => "Discarding invalid module " + currentModule.GetType().Name + ".");
								}
							}
						}
					}

					// Invalid modules are disposed rather than run. The valid modules' states are
					// recorded so that a later conditional trigger with an unchanged state is
					// ignored.
					var validModules = pendingModules.Where(m => m.IsValid).ToArray();
					
					foreach (var invalidModule in pendingModules.Where(m => !m.IsValid))
					{
						invalidModule.Dispose();
					}

					foreach (var validModule in validModules)
					{
						lastModuleState[validModule.Key] = validModule.GetConditionalRestartState();
					}

					// The new worker's thread starts immediately, while the cancelled worker winds
					// down on its own and later calls OnWorkerDone.
					currentWorker = InsightWorker.Create(document, this, validModules, ExecutionMode, prioritizedInputs.ToArray());
					pendingModules.Clear();
					prioritizedInputs.Clear();
				}
			})));

			task.Start();
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Setting isDisposed makes later EnqueueModules calls dispose their modules and
		/// StartNewWorker return early. Disposing the worker can block for up to 10 seconds while
		/// its thread finishes.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}

			DisposeTracker.DisposeAndClear(ref disposeTracker);

			isDisposed = true;
			if (disposing)
			{
				currentWorker?.Dispose();

				lock (workerLock)
				{
					pendingModules.ForEach(m => m.Dispose());
				}

				foreach (var tableEventManager in singleTableEventManagers.Values)
				{
					tableEventManager.Dispose();
				}

				singleTableEventManagers.Clear();

				eventManager.Dispose();
				allTablesEventManagers.Dispose();

				insights.Clear();
			}
		}

		/// <summary>
		/// While Off, cached insights are hidden but kept. A null cache result becomes an empty
		/// sequence.
		/// </summary>
		internal IEnumerable<Insight> GetInsights(InsightInput input)
		{
			if (ExecutionMode == InsightServiceExecutionMode.Off)
			{
				return Array.Empty<Insight>();
			}
			return insights.GetInsights(input) ?? Enumerable.Empty<Insight>();
		}

		internal IEnumerable<T> GetInsights<T>(InsightInput input) where T : Insight
		{
			return GetInsights(input).OfType<T>();
		}

		/// <summary>
		/// True only when the mode is not Off and a DataCorrelationInsightModuleCreator is
		/// registered.
		/// </summary>
		internal bool CanContainContextualInsights()
		{
			var result = ExecutionMode != InsightServiceExecutionMode.Off && moduleFactories.Any(f => f is DataCorrelationInsightModuleCreator);

			return result;
		}

		/// <summary>
		/// Runs its owned modules over a regular input queue and a priority queue, draining the
		/// priority queue first. inputQueueLock guards both queues and currentInput, resumeLock
		/// guards executionMode and the sleep and wake handshake, and finishedLock guards the
		/// finished flag that Dispose waits on.
		/// </summary>
		private sealed class InsightWorker : IDisposable
		{
			private static readonly log4net.ILog workerLog = LogManager.GetLogger(typeof(InsightWorker));
			private readonly ApplicationThread applicationThread;
			internal InsightModuleBase[] Modules
			{
				// Returns a copy, so callers can enumerate it without holding inputQueueLock.
				get { return insightModules.ToArray(); }
			}
			private readonly List<InsightModuleBase> insightModules;
			private readonly List<InsightInput> inputQueue;

			/// <summary> Gets all queued inputs, including the one currently executed above these.
			/// The evaluation is considered complete at the start of its call.</summary>
			public IEnumerable<InsightInput> ClonePriorityQueue()
			{
				lock (inputQueueLock)
				{
					var result = new List<InsightInput>(priorityInputQueue);
					if (currentInput != null)
					{
						result.Insert(0, currentInput);
					}

					return result;
				}
			}

			private readonly List<InsightInput> priorityInputQueue;
			private readonly InsightService insightService;
			private readonly MonitorableProgress workerProgress;
			private readonly object inputQueueLock = new object();
			private readonly object resumeLock = new object();
			private readonly object finishedLock = new object();
			private bool finished;
			private DisposeTracker disposeTracker;
			private bool isDisposed;
			private InsightServiceExecutionMode executionMode;

			/// <summary>
			/// Used in OnDemandForWideData mode to extend processing for this many minutes after
			/// the first input.
			/// </summary>
			const int AutoTimeout = 2; // Number of minutes inactive.

			private InsightInput currentInput;

			private InsightWorker(InsightService insightService, IEnumerable<InsightInput> inputs,
				IEnumerable<InsightModuleBase> insightModules, InsightServiceExecutionMode executionMode, IEnumerable<InsightInput> priorityQueue)
			{
				disposeTracker = DisposeTrackerLog<InsightWorker>.CreateDisposeTracker();

				this.insightModules = insightModules.ToList();
				this.insightService = insightService;
				this.applicationThread = insightService.applicationThread;
				workerProgress = new MonitorableProgress("Insight Service", "Executing Insight Service Worker");

				inputQueue = inputs.ToList();
				this.priorityInputQueue = new List<InsightInput>(priorityQueue ?? Array.Empty<InsightInput>());
				this.executionMode = executionMode;

				// Paired with ReleaseWorker in Dispose(true); the finalizer path does not release
				// the count.
				this.insightService.AddWorkerRef();
			}

			/// <summary>
			/// Builds the inputs from the live document, snapshots it, and starts a named
			/// lowest-priority thread that reads only the snapshot.
			/// </summary>
			internal static InsightWorker Create(Document document, InsightService insightService,
				IEnumerable<InsightModuleBase> insightModules, InsightServiceExecutionMode executionMode, IEnumerable<InsightInput> priorityQueue)
			{
				var modules = insightModules.ToArray();
				var worker = new InsightWorker(insightService, InsightService.GetInputs(document), modules, executionMode, priorityQueue);
				var snapshot = Snapshot<Document>.Create(document);

				workerLog.DebugIfEnabled(() => "Starting Insight Worker for modules " + string.Join(", ", modules.Select(m => m.GetType().Name)) + ".");
				new Thread(() => worker.DoWork(snapshot)) { Priority = ThreadPriority.Lowest, Name = "Insight worker thread" }.Start();

				return worker;
			}

			private void DoWork(Snapshot<Document> snapshot)
			{
				workerLog.DebugIfEnabled(() => $"Starting insight modules: {String.Join(", ", Modules.Select(m => m.GetType().Name))}. ");

				applicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(() =>
				{
					using (snapshot)
					{
						snapshot.Read(document =>
						{
							var initialProgress = ProgressService.CurrentProgress;

							try
							{
								// Installing workerProgress lets CheckCancel observe CancelAsync;
								// the finally block restores the previous progress.
								ProgressService.CurrentProgress = workerProgress;

								lock (resumeLock)
								{
									if (executionMode == InsightServiceExecutionMode.Off)
									{
										// A worker created while Off waits for a pulse, from a
										// mode change, a prioritized input or a cancel, and then
										// checks for cancellation.
										Monitor.Wait(resumeLock);
										ProgressService.CurrentProgress.CheckCancel();
									}
								}

								// MaxValue means no input has finished yet. After the first one it
								// becomes now plus AutoTimeout; for example, a first input done at
								// 10:00 UTC keeps OnDemandForWideData processing regular inputs
								// until 10:02.
								var lastActive = DateTime.MaxValue;

								for (;;)
								{
									Insight[] oldInsights;
									bool hasPriorityItems;

									// handle next input to process
									lock (inputQueueLock)
									{
										hasPriorityItems = priorityInputQueue.Any();
										if (!hasPriorityItems && !inputQueue.Any())
										{
											workerLog.Debug("All insight inputs processed.");
											return;
										}
									}

									// check sleep state
									lock (resumeLock)
									{
										// With only regular inputs left, every mode except
										// AlwaysOn sleeps, except OnDemandForWideData before
										// lastActive passes. A pulse wakes the loop for at least
										// one more input.
										if (!hasPriorityItems && executionMode != InsightServiceExecutionMode.AlwaysOn)
										{
											if (executionMode != InsightServiceExecutionMode.OnDemandForWideData || DateTime.UtcNow > lastActive)
											{
												workerLog.Debug("Insight worker going to sleep.");
												ProgressService.CurrentProgress.CheckCancel();
												Monitor.Wait(resumeLock);
											}
										}
									}

									ProgressService.CurrentProgress.CheckCancel();

									lock (inputQueueLock)
									{
										// The priority queue is drained first, from its front,
										// where Prioritize inserts the latest request.
										var queue = priorityInputQueue.Any() ? priorityInputQueue : inputQueue;
										currentInput = queue[0];
										queue.RemoveAt(0);
									}

									// Inputs that are no longer valid in the live document are
									// skipped without running modules or raising events.
									if (!currentInput.ValidInLive)
									{
										ProgressService.CurrentProgress.CheckCancel();
										continue;
									}
									
									oldInsights = insightService.GetInsights(currentInput).ToArray();

									bool processed = false;

									workerLog.DebugIfEnabled(() => $"Processing insight input {currentInput}");

									// run through all modules for this input
									foreach (var insightModule in insightModules)
									{
										// Each accepting module runs, and even a null result is
										// passed on to the cache.
										if (insightModule.AcceptsInput(currentInput))
										{
											ProgressService.CurrentProgress.CheckCancel();
											var insights = insightModule.Execute(currentInput);
											if (insights != null)
											{
												workerLog.DebugIfEnabled(() => $"Found {insights.Length} insights for {currentInput}.");
											}
											insightService.OnInsightsFound(insightModule, currentInput, insights);
											processed = true;
										}
									}

									bool changed = false;

									if (processed)
									{
										var newInsights = insightService.GetInsights(currentInput).ToArray();

										// The comparison depends on order: old [a, b] and new [b,
										// a] count as changed, as does any length difference.
										if (newInsights.Length == oldInsights.Length)
										{
											if (newInsights.Where((t, i) => !t.SameAs(oldInsights[i])).Any())
											{
												changed = true;
											}
										}
										else
										{
											changed = true;
										}
									}

									var processedInput = currentInput;
									// Cleared under the lock, so ClonePriorityQueue and Prioritize
									// no longer see a finished input as current.
									lock (inputQueueLock)
									{
										currentInput = null;
									}

									if (processed)
									{
										insightService.OnInputProcessed(this, processedInput, changed);
									}

									if (lastActive == DateTime.MaxValue)
									{
										lastActive = DateTime.UtcNow.AddMinutes(AutoTimeout);
									}
								}
							}
							catch (ProgressCanceledException)
							{
								workerLog.Debug("Insight module was cancelled.");
								return;
							}
							catch (Exception e)
							{
								workerLog.Error("Insight module crashed.", e);
								return;
							}
							finally
							{
								ProgressService.CurrentProgress = initialProgress;
								lock (finishedLock)
								{
									finished = true;
									Monitor.Pulse(finishedLock);
								}
							}
						});
					}
				});

				// Runs on the worker thread once the snapshot is released, whether the loop
				// completed, was cancelled or failed.
				insightService.OnWorkerDone(this);
			}

			/// <summary>
			/// Only the regular queue is reordered. Positions of inputs with any column in the
			/// table are handed to CollectionUtilities.MoveItems with destination index 0.
			/// </summary>
			public void PrioritizeTable(DataTable dataTable)
			{
				if (dataTable is null)
				{
					return;
				}

				lock (inputQueueLock)
				{
					var indices = new List<int>();
					for (int i = 0; i < inputQueue.Count; i++)
					{
						var input = inputQueue[i];
						if (input.Columns.Any(h => dataTable.Equals(h.Node?.GetAncestor<DataTable>())))
						{
							indices.Add(i);
						}
					}

					CollectionUtilities.MoveItems(inputQueue, indices, 0);
				}
			}

			/// <summary>
			/// Returns true when the input is the one in progress. Otherwise, if a module accepts
			/// it and it is still queued in either queue, it moves to the front of the priority
			/// queue. Inputs already processed return false, letting the service queue them for the
			/// next worker.
			/// </summary>
			internal bool Prioritize(InsightInput input)
			{
				bool prioritized = false;
				lock (inputQueueLock)
				{
					if (currentInput?.Equals(input) == true)
					{
						return true;
					}

					if (Modules.Any(m => m.AcceptsInput(input) && (inputQueue.Remove(input) || priorityInputQueue.Remove(input))))
					{
						priorityInputQueue.Insert(0, input);
						prioritized = true;
					}
				}

				if (prioritized)
				{
					// The pulse wakes a sleeping loop unless the mode is Off, in which case the
					// request waits for the next wake-up.
					lock (resumeLock)
					{
						if (executionMode != InsightServiceExecutionMode.Off)
						{
							Monitor.Pulse(resumeLock);
						}
					}
				}

				return prioritized;
			}

			public void Dispose()
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			}

			~InsightWorker()
			{
				Dispose(false);
			}

			/// <summary>
			/// Dispose(true) cancels the loop, waits up to 10000 ms for it to finish, disposes the
			/// modules and releases the service's worker count. Called from OnWorkerDone, finished
			/// is already set, so it does not wait.
			/// </summary>
			private void Dispose(bool disposing)
			{
				if (isDisposed)
				{
					return;
				}

				isDisposed = true;

				if (disposing)
				{
					CancelAsync();
					DisposeTracker.DisposeAndClear(ref disposeTracker);

					lock (finishedLock)
					{
						if (!finished)
						{
							Monitor.Wait(finishedLock, 10000);
						}
					}

					lock (inputQueueLock)
					{
						insightModules.ForEach(m => m.Dispose());
					}

					insightService.ReleaseWorker();
				}
			}


			/// <summary>
			/// The pulse wakes a sleeping loop so that it reaches CheckCancel and exits.
			/// </summary>
			public void CancelAsync()
			{
				workerProgress.Cancel();
				lock (resumeLock)
				{
					Monitor.Pulse(resumeLock);
				}
			}

			public InsightServiceExecutionMode ExecutionMode
			{
				set
				{
					lock (resumeLock)
					{
						// A non-Off value wakes the loop. Off is only stored and takes effect at
						// the next sleep check.
						if (value != InsightServiceExecutionMode.Off)
						{
							executionMode = value;
							Monitor.Pulse(resumeLock);
						}
						else
						{
							executionMode = value;
						}
					}
				}
			}
		}
	}
}
